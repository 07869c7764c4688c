/*
 * Static slots for the container and event aggregator, written by the HysysHostCommands
 * constructor and read by later command bodies.
 */
using Microsoft.Practices.Composite.Events;
using Unity;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class HysysGlobalHelper
    {
        public static IUnityContainer UnityContainer;
        public static IEventAggregator EventAggregator;
    }
}
