using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Unity;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    public class HysysGlobalHelper
    {
        public static IUnityContainer UnityContainer;
        public static IEventAggregator EventAggregator;
    }
}
