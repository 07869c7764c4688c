using System;
using System.IO;
using System.Linq;
using BelneLia.TorroRex;
using BelneLia.TorroRex.HysysHostWrapper;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;
using Engine = BelneLia.TorroRex.PropCalculatorWrapper.PropCalculatorWrapper;

namespace HysysHostWrapper.Tests
{
    /// <summary>
    /// The plug-in joined to the shell and to HYSYS as examples/AfamHost joins them: the container, event aggregator and
    /// the shell's stand-ins (shell application, options, navigator, document over a current case), the case manager's
    /// catalogues, the engine as IAfamCalculateAssay, the assay view model, the plug-in's module loaded through the module
    /// manager. HYSYS's side: a fluid package is usable with at least three hypothetical components; the adaptor creates
    /// the helper and the object link with new.
    /// </summary>
    public class HysysHost
    {
        public readonly UnityContainer Container = new UnityContainer();
        public readonly EventAggregator EventAggregator = new EventAggregator();
        public readonly ShellApplication Shell;
        public readonly ValvariaOptions Options = new ValvariaOptions();
        public readonly ValvariaDocument Document;
        public readonly AfamCase Case;

        public HysysHost()
        {
            Shell = new ShellApplication(EventAggregator);
            Container.RegisterInstance<IEventAggregator>(EventAggregator);
            Container.RegisterInstance<IScreenFactoryCatalog>(new ScreenFactoryCatalog());
            Container.RegisterInstance<ICommonShellViewRegistry>(new CommonShellViewRegistry());
            Container.RegisterInstance<IShellApplication>(Shell);
            Container.RegisterInstance<IValvariaOptions>(Options);
            Container.RegisterInstance<IValvariaNavigatorTreeNode>(new ValvariaNavigatorTreeNode());

            AfamCaseManager manager = new AfamCaseManager(Container);
            Container.RegisterInstance<IAfamCaseManager>(manager);
            Container.RegisterInstance<IAfamUnitTable>(manager.UnitTable(true));
            Container.RegisterInstance<IAfamPropertyList>(manager.PropertyTable(true));
            Container.RegisterInstance<IAfamComponentList>(manager.ComponentTable());
            Case = new AfamCase(manager);
            Document = new ValvariaDocument(Case);
            Container.RegisterInstance<IAfamDocument>(Document);
            Container.RegisterInstance<IValvariaDocument>(Document);
            Container.RegisterType<IValvariaViewModel, VALVARIAAssayViewModel>("VALVARIAAssayViewModel");
            Container.RegisterType<IAfamCalculateAssay, Engine>(new ContainerControlledLifetimeManager());

            ModuleCatalog catalog = new ModuleCatalog().AddModule(typeof(Module));
            ModuleManager moduleManager = new ModuleManager(Container, catalog);
            Container.RegisterInstance<IModuleCatalog>(catalog);
            Container.RegisterInstance<IModuleManager>(moduleManager);
            moduleManager.Run();

            EventAggregator.GetEvent<VALVARIAConfirmFluidPackageIsValidEvent>().Subscribe(e =>
                e.IsValid = Case.FindFluidPackage(e.FluidPackageId).Complist.Count(c => c.IsHypo) >= 3);
        }

        public HysysPropertyTableHelper Helper()
        {
            return new HysysPropertyTableHelper(Container, EventAggregator);
        }

        public HysysObjectLinkSupport ObjectLink()
        {
            return new HysysObjectLinkSupport(Container, EventAggregator);
        }

        public static string ReadData(string name)
        {
            return File.ReadAllText(Path.Combine(Path.GetDirectoryName(new Uri(typeof(HysysHost).Assembly.CodeBase).LocalPath), "data", name));
        }
    }
}
