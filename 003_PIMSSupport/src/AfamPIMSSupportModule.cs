/*
 * When the module is initialized, it builds one AfamPIMSSupport object and registers it in the
 * injected Unity container as the IAfamPIMSSupport implementation, so later resolves of that
 * interface get this object. The module also keeps the view registry and screen factory catalog
 * that it receives.
 */
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;


using BelneLia.Visualisation.CommonShell;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.AfamPIMSSupport
{
    [Module(ModuleName = "AFAM.AfamPIMSSupport")]
    public class AfamPIMSSupportModule : IModule
    {
        private IUnityContainer _container; 
        private ICommonShellViewRegistry _viewRegistry;
        private IScreenFactoryCatalog _screenFactoryCatalog;
        private IAfamPIMSSupport myPIMSSupport;

        public AfamPIMSSupportModule(IUnityContainer container, ICommonShellViewRegistry viewRegistry,  IScreenFactoryCatalog screenFactoryCatalog)
        {
            _container = container;
            _viewRegistry = viewRegistry;
            _screenFactoryCatalog = screenFactoryCatalog;
        }

        public void Initialize ()
        {
            AfamPIMSSupport myPIMSSupport_ = new AfamPIMSSupport(this._container);
            this.myPIMSSupport = myPIMSSupport_;
            // ContainerControlledLifetimeManager makes the container return this same instance for
            // every later resolve of IAfamPIMSSupport.
            _container.RegisterInstance<IAfamPIMSSupport>(myPIMSSupport, new ContainerControlledLifetimeManager());
        }
    }
}
