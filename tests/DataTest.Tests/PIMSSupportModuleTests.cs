/*
 * Runs AfamPIMSSupportModule through a composite ModuleManager on a fresh Unity container. This
 * setup holds only a screen factory catalogue and a view registry; unlike the DataTest module
 * test, no event aggregator is registered. The test then checks that IAfamPIMSSupport resolves to
 * AfamPIMSSupport, with the same instance on every resolve.
 */
using BelneLia.TorroRex.AfamPIMSSupport;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Xunit;

namespace DataTest.Tests
{
    public class PIMSSupportModuleTests
    {
        // The shell's module manager starts AfamPIMSSupportModule; its service is then one shared instance.
        [Fact]
        public void ModuleStartedByModuleManagerRegistersOneSharedPIMSSupport()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IScreenFactoryCatalog>(new ScreenFactoryCatalog());
            container.RegisterInstance<ICommonShellViewRegistry>(new CommonShellViewRegistry());
            var catalog = new ModuleCatalog().AddModule(typeof(AfamPIMSSupportModule));
            new ModuleManager(container, catalog).Run();

            // Two resolves compared with Same tell a shared registration from a transient one.
            var first = container.Resolve<IAfamPIMSSupport>();
            var second = container.Resolve<IAfamPIMSSupport>();

            Assert.IsType<AfamPIMSSupport>(first);
            Assert.Same(first, second);
        }
    }
}
