// Stand-in for the CommonShell (BelneLia.Visualisation.CommonShell), events: a composite event with a routing
// strategy, and the event that asks the shell to show a screen.
using Microsoft.Practices.Composite.Events;

namespace BelneLia.Visualisation.CommonShell
{
    public enum CompositeEventRoutingStrategy
    {
        Direct,
        Broadcasting
    }

    public class RoutedCompositePresentationEvent<TPayload> : CompositePresentationEvent<TPayload>
    {
        public CompositeEventRoutingStrategy RoutingStrategy { get; set; }
    }

    public class ShowScreenEvent : RoutedCompositePresentationEvent<ShowScreenEventArgs>
    {
    }
}
