/*
 * Orders AFAM properties by name and property instances by name then parameter value, and provides
 * a module that, when initialized, registers the test data implementation in the Unity container
 * as a single shared instance.
 */
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;
using BelneLia.Visualisation.CommonShell;

using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.DataTest
{
    public class AFAMTestSorter : IAfamPropertySort
    {
        public int Compare(IAfamProperty p1, IAfamProperty p2)
        {
            return p1.Name.CompareTo(p2.Name);
        }
        public int CompareInstance(IAfamPropertyInstance pi1, IAfamPropertyInstance pi2)
        {
            // The property name decides first, and the parameter value only breaks ties; if either
            // parameter is null, the instances compare equal.
            int i = Compare(pi1.Property, pi2.Property);
            if (i != 0)
            {
                return i;
            }
            if (pi1.Parameter != null && pi2.Parameter != null)
            {
                IAfamPropertyValue v1 = pi1.Parameter;
                IAfamPropertyValue v2 = pi2.Parameter;
                if (v1.VType == AfamValueType.Null && v2.VType == AfamValueType.Null)
                {
                    return 0;
                }
                else if (v1.VType == AfamValueType.Null)
                {
                    return -1;
                }
                else if (v2.VType == AfamValueType.Null)
                {
                    return 1;
                }
                else if (v1.VType == AfamValueType.String || v2.VType == AfamValueType.String)
                {
                    return string.Compare(v1.StringValue, v2.StringValue);
                }
                else
                {
                    //don't care much we know the actual difference will be very small
                    double d = v1.ValueSI - v2.ValueSI;
                    // The SI difference is scaled by 1000 and rounded to an int. For example,
                    // 1.2345 minus 1.2340 is 0.0005, which scales to 0.5, and Convert.ToInt32
                    // rounds that to even, giving 0, so the values count as equal.
                    return System.Convert.ToInt32(d * 1000.0D);
                }
            }
            return 0;

        }


    }//class AFAMTestSorter

    [Module(ModuleName = "AFAM.DataTest")]
    public class Module : IModule
    {
        private IUnityContainer _container;
        private IScreenFactoryCatalog _screenFactoryCatalog;
        private ICommonShellViewRegistry _viewRegistry;

        public Module(IUnityContainer container, IScreenFactoryCatalog screenFactoryCatalog, ICommonShellViewRegistry viewRegistry)
        {
            _container = container;
            _screenFactoryCatalog = screenFactoryCatalog;
            _viewRegistry = viewRegistry;
        }


        public void Initialize()
        {
            // With the container-controlled lifetime, every resolve of IAfamTestData from this
            // container returns the same AFAMTestData.
            _container.RegisterType<IAfamTestData, AFAMTestData>(new ContainerControlledLifetimeManager());

        }
    }
}
