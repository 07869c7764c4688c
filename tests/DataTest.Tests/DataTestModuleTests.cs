/*
 * Runs the DataTest Module through a composite ModuleManager over a fresh Unity container. Before
 * Run, the container holds an event aggregator, a screen factory catalogue and a view registry.
 * The test then checks that IAfamTestData resolves to AFAMTestData and that every resolve gives
 * the same instance.
 */
using BelneLia.TorroRex.DataTest;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Xunit;

namespace DataTest.Tests
{
    public class DataTestModuleTests
    {
        // The shell's module manager starts the DataTest module; its test-data service is then one shared instance.
        [Fact]
        public void ModuleStartedByModuleManagerRegistersOneSharedTestData()
        {
            var container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IScreenFactoryCatalog>(new ScreenFactoryCatalog());
            container.RegisterInstance<ICommonShellViewRegistry>(new CommonShellViewRegistry());
            var catalog = new ModuleCatalog().AddModule(typeof(Module));
            new ModuleManager(container, catalog).Run();

            // Resolving twice and asserting Same checks a shared lifetime. A transient
            // registration would give two objects and fail.
            var first = container.Resolve<IAfamTestData>();
            var second = container.Resolve<IAfamTestData>();

            Assert.IsType<AFAMTestData>(first);
            Assert.Same(first, second);
        }
    }
}
