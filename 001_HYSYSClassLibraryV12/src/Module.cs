/*
 * Module that, when initialized, registers this assembly's view models, screen factory, assay
 * watcher, host commands and host agent with the container. The constructor only stores the
 * injected services, and Initialize does the registrations in one pass.
 */
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    [Module(ModuleName = "VALVARIA.HysysHostWrapper")]
    public class Module : IModule
    {
        public Module(
            IUnityContainer container,
            IScreenFactoryCatalog screenFactoryCatalog,
            ICommonShellViewRegistry viewRegistry)
        {
            _container = container;
            _screenFactoryCatalog = screenFactoryCatalog;
            _viewRegistry = viewRegistry;
        }

        public void Initialize()
        {
            // Named registrations let callers resolve this view model by the string key while
            // other IValvariaViewModel types use their own names.
            _container.RegisterType<IValvariaViewModel, VALVARIAAssayWatcherViewModel>("AFAMAssayWatcherViewModel");
            _screenFactoryCatalog.RegisterScreenFactory(VALVARIAAssayWatcherScreen.FactoryKey, typeof(VALVARIAAssayWatcherScreen));
            // ContainerControlledLifetimeManager makes the watcher manager a single shared
            // instance per container, and the same holds for the host agent below.
            _container.RegisterType<IValvariaAssayWatcher, VALVARIAAssayWatcherManager>(new ContainerControlledLifetimeManager());
            // Registered without a lifetime manager, so each resolve builds a new
            // HysysHostCommands, and each one rewrites the static helper fields.
            _container.RegisterType<IHysysHostCommand, HysysHostCommands>();
            _container.RegisterType<IHysysHostAgent, HysysHostAgent>(new ContainerControlledLifetimeManager());
            _container.RegisterType<IValvariaViewModel, VALVARIAPropertyTableViewModel>("VALVARIAPropertyTableViewModel");
        }

        #region Private Fields

        private IUnityContainer _container;
        private IScreenFactoryCatalog _screenFactoryCatalog;
        private ICommonShellViewRegistry _viewRegistry;

        #endregion
    }
}
