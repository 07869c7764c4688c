/*
 * Defines a change payload, a change kind plus free-form string data, and a composite event whose
 * constructor sets broadcasting routing for every instance.
 */
using System;
using BelneLia.Visualisation.CommonShell;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class RefsysChangedEventArgs : EventArgs
    {
        public RefsysChangeTypes ChangeType { get; set; }
        public string ChangeData { get; set; }
    }

    public class RefsysChangedEvent : RoutedCompositePresentationEvent<RefsysChangedEventArgs>
    {
        public RefsysChangedEvent()
        {
            RoutingStrategy = CompositeEventRoutingStrategy.Broadcasting;
        }
    }
}
