using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex;
using BelneLia.TorroRex.HysysHostWrapper;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure.DataType;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using Unity.Lifetime;
using Engine = BelneLia.TorroRex.PropCalculatorWrapper.PropCalculatorWrapper;

namespace HysysHostWrapper.Tests
{
    /// <summary>
    /// The plug-in joined to the shell and to HYSYS as examples/AfamHost joins them: the container, event aggregator and
    /// the shell's stand-ins (shell application, options, navigator, document over a current case), the case manager's
    /// catalogues, the engine as IAfamCalculateAssay, the assay and back-blending assay view models, the shell's import of an
    /// assay file (the file the user picks, read as HYSYS's CSV into the current case and shown in the case tree; the shell
    /// cannot reach the plug-in's reader, so the host sets it), the plug-in's module loaded through the module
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

        /// <summary>The file (under data) the user picks in the shell's import dialog.</summary>
        public string ImportFile;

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
            Container.RegisterType<IValvariaViewModel, HysysBackBlendingAssayViewModel>("HysysBackBlendingAssayViewModel");
            Document.ResetCommand("ImportAssayFromExcel", new DelegateCommand<List<object>>(ImportAssay));
            Container.RegisterType<IAfamCalculateAssay, Engine>(new ContainerControlledLifetimeManager());

            ModuleCatalog catalog = new ModuleCatalog().AddModule(typeof(Module));
            ModuleManager moduleManager = new ModuleManager(Container, catalog);
            Container.RegisterInstance<IModuleCatalog>(catalog);
            Container.RegisterInstance<IModuleManager>(moduleManager);
            moduleManager.Run();

            EventAggregator.GetEvent<VALVARIAConfirmFluidPackageIsValidEvent>().Subscribe(e =>
                e.IsValid = Case.FindFluidPackage(e.FluidPackageId).Complist.Count(c => c.IsHypo) >= 3);
        }

        /// <summary>
        /// The shell's import: the new assay's id goes back after the options; the assay's node goes into the case tree.
        /// </summary>
        private void ImportAssay(List<object> parameters)
        {
            var options = (VALVARIANewAssaysOptions)parameters[0];
            Guid id = HYSYSUtility.CreateAssayFromCSVFile(options.AssociatedFluidPackageName, ReadData(ImportFile), Container, EventAggregator);
            IAfamAssay assay = Case.Assays.FirstOrDefault(a => a.uuid == id);
            if (assay != null)
            {
                IValvariaViewModel node = Container.Resolve<IValvariaViewModel>("VALVARIAAssayViewModel");
                node.Name = assay.Name;
                node.SetDataObject(assay);
                node.Parent = Document.GetCurrentCaseModel().Children[0];
                node.Parent.Children.Add(node);
            }
            parameters.Add(id);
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
