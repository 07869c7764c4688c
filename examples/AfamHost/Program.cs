// The shell's part, as the assay manager's shell does it at start: creates the Unity container and the event
// aggregator, the case manager with a current case and the document, registers the engine (PropCalculatorWrapper)
// as IAfamCalculateAssay and what the modules ask of the shell (its view models, the property manager, the import of an
// assay file), and loads the DataTest, PIMS support and HYSYS plug-in modules through the module manager (Start).
// Without arguments, as a user of the test data would, builds the sample assay (IAfamTestData.Assay), then an assay with
// its own cuts (SampleCrude), characterizes them and prints their micro-cuts and characterized tables in the case's current units.
// With a fluid-package XML file and an assay CSV file, runs as in HYSYS: the plug-in manager starts the HYSYS plug-in
// (HysysHostAgent.Initialize), then, as the HYSYS adaptor does, creates the fluid package (named after its file) and the
// assay from the files, switches the assay to auto-characterization and prints the property table the plug-in sends back
// (GetCharacterizeData). With an assay XML file and a third file, the property table HYSYS saved with its case, the assay
// is restored from both (RestoreHYSYSAssay) instead.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelneLia.TorroRex;
using BelneLia.TorroRex.AfamPIMSSupport;
using BelneLia.TorroRex.HysysHostWrapper;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PropCalculatorWrapper;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure.DataType;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Commands;
using Unity;
using Unity.Lifetime;

namespace AfamHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IUnityContainer container = Start();
            Console.WriteLine("Modules: " + string.Join(", ", container.Resolve<IModuleCatalog>().Modules.Select(m => m.ModuleName)));

            return args.Length == 2 || args.Length == 3 ? RunInHysys(container, args[0], args[1], args.Length == 3 ? args[2] : null) : RunSample(container);
        }

        /// <summary>
        /// The shell's start: the container with the shell's parts, the case manager's catalogues, the document over a
        /// current case, the engine, the shell's view models and its import of an assay file, then the modules loaded.
        /// </summary>
        public static IUnityContainer Start()
        {
            IUnityContainer container = new UnityContainer();
            IEventAggregator eventAggregator = new EventAggregator();
            container.RegisterInstance<IEventAggregator>(eventAggregator);
            container.RegisterInstance<IScreenFactoryCatalog>(new ScreenFactoryCatalog());
            container.RegisterInstance<ICommonShellViewRegistry>(new CommonShellViewRegistry());
            container.RegisterInstance<IShellApplication>(new ShellApplication(eventAggregator));
            container.RegisterInstance<IValvariaOptions>(new ValvariaOptions());
            container.RegisterInstance<IValvariaNavigatorTreeNode>(new ValvariaNavigatorTreeNode());

            AfamCaseManager manager = new AfamCaseManager(container);
            container.RegisterInstance<IAfamCaseManager>(manager);
            container.RegisterInstance<IAfamUnitTable>(manager.UnitTable(true));
            container.RegisterInstance<IAfamPropertyList>(manager.PropertyTable(true));
            container.RegisterInstance<IAfamComponentList>(manager.ComponentTable());
            ValvariaDocument document = new ValvariaDocument(new AfamCase(manager));
            container.RegisterInstance<IAfamDocument>(document);
            container.RegisterInstance<IValvariaDocument>(document);
            container.RegisterType<IValvariaViewModel, VALVARIAAssayViewModel>("VALVARIAAssayViewModel");
            container.RegisterType<IValvariaViewModel, HysysBackBlendingAssayViewModel>("HysysBackBlendingAssayViewModel");
            container.RegisterType<IValvariaViewModel, VALVARIAPropertyManagerViewModel>("VALVARIAPropertyManagerViewModel", new ContainerControlledLifetimeManager());
            document.ResetCommand("ImportAssayFromExcel", new DelegateCommand<List<object>>(parameters => ImportAssay(container, parameters)));
            container.RegisterType<IAfamCalculateAssay, PropCalculatorWrapper>(new ContainerControlledLifetimeManager());

            ModuleCatalog catalog = new ModuleCatalog()
                .AddModule(typeof(BelneLia.TorroRex.DataTest.Module))
                .AddModule(typeof(AfamPIMSSupportModule))
                .AddModule(typeof(BelneLia.TorroRex.HysysHostWrapper.Module));
            ModuleManager moduleManager = new ModuleManager(container, catalog);
            container.RegisterInstance<IModuleCatalog>(catalog);
            container.RegisterInstance<IModuleManager>(moduleManager);
            moduleManager.Run();
            return container;
        }

        /// <summary>
        /// The shell's import of an assay file: its file dialog asks for the file's path on the console (an empty line cancels);
        /// the file is read as HYSYS's CSV into the current case with the options' fluid package (the shell cannot reach the
        /// plug-in's reader, so the host gives it), the case tree is brought up to date and the new assay's id goes back
        /// after the options.
        /// </summary>
        private static void ImportAssay(IUnityContainer container, List<object> parameters)
        {
            Console.Write("Assay file to import: ");
            string file = Console.ReadLine();
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            var options = (VALVARIANewAssaysOptions)parameters[0];
            Guid id = HYSYSUtility.CreateAssayFromCSVFile(options.AssociatedFluidPackageName, File.ReadAllText(file), container, container.Resolve<IEventAggregator>());
            container.Resolve<IValvariaDocument>().GetCurrentCaseModel().UpdateChildren();
            parameters.Add(id);
        }

        /// <summary>
        /// The HYSYS plug-in started by the plug-in manager, then called as the HYSYS adaptor calls it; HYSYS's side of the
        /// events is answered here. With a result file (the property table HYSYS saved with its case), the assay file is the
        /// assay's XML and the assay is restored as HYSYS does when it opens the case. Exit code 0 when the plug-in sends a
        /// property table back, 1 when it sends none or creates no fluid package or assay.
        /// </summary>
        private static int RunInHysys(IUnityContainer container, string fluidPackageFile, string assayFile, string resultFile)
        {
            IEventAggregator eventAggregator = container.Resolve<IEventAggregator>();
            IAfamCase afamCase = container.Resolve<IValvariaDocument>().GetCurrentCase();
            // HYSYS can use a fluid package that holds at least three hypothetical components, the rule the plug-in applies
            // itself when HYSYS updates a fluid package; HYSYS shows the plug-in's messages.
            eventAggregator.GetEvent<VALVARIAConfirmFluidPackageIsValidEvent>().Subscribe(e =>
                e.IsValid = afamCase.FindFluidPackage(e.FluidPackageId).Complist.Count(c => c.IsHypo) >= 3);
            eventAggregator.GetEvent<VALVARIAPublishMessageToHYSYSEvent>().Subscribe(e => Console.WriteLine("Message to HYSYS: " + e.Message));

            IHysysHostAgent agent = container.Resolve<IHysysHostAgent>();
            Console.WriteLine("HYSYS plug-in started: " + agent.Initialize(null) + ", run mode " + container.Resolve<IValvariaOptions>().RunMode);

            // HYSYS names its fluid package; here it is named after its file
            IHysysPropertyTableHelper helper = new HysysPropertyTableHelper(container, eventAggregator);
            string fluidPackageName = Path.GetFileNameWithoutExtension(fluidPackageFile);
            Guid fluidPackageId = helper.CreateFluidPackage(fluidPackageName, File.ReadAllText(fluidPackageFile));
            if (fluidPackageId == Guid.Empty)
            {
                Console.WriteLine("No fluid package was created from " + fluidPackageFile);
                return 1;
            }
            IAfamAssayRefsys fluidPackage = afamCase.FindFluidPackage(fluidPackageId);
            Console.WriteLine("Fluid package: " + fluidPackage.FluidPackageName + ", valid " + fluidPackage.IsValid + ", components "
                + string.Join(", ", fluidPackage.Complist.Select(c => c.RefsysName + (c.IsHypo ? "" : " = " + c.AfamName))));

            Guid assayId = resultFile == null ? helper.CreateAssayFromCSVFile(fluidPackageName, File.ReadAllText(assayFile))
                : helper.RestoreHYSYSAssay(fluidPackageName, File.ReadAllText(assayFile), File.ReadAllText(resultFile));
            if (assayId == Guid.Empty)
            {
                Console.WriteLine("No assay was created from " + assayFile);
                return 1;
            }
            IAfamAssay assay = afamCase.Assays.First(a => a.uuid == assayId);
            Console.WriteLine("Assay: " + assay.Name + ", fluid package " + assay.FluidPackageName);
            helper.SetAutocharacterizationForAssays(new List<Guid> { assayId }, true);

            string table = helper.GetCharacterizeData(assayId);
            Console.WriteLine("Characterized: " + (assay.Description.Status == ValvariaAssayStatus.Characterized));
            foreach (string error in assay.Errors)
            {
                Console.WriteLine("  " + error);
            }
            Console.Write(table);
            return string.IsNullOrEmpty(table) ? 1 : 0;
        }

        /// <summary>
        /// The sample assay of the test data, then the made-up crude built with its own cuts (SampleCrude) in the current
        /// case, characterized. Exit code 0 when the engine answered for both, 1 when it threw.
        /// </summary>
        private static int RunSample(IUnityContainer container)
        {
            IAfamTestData testData = container.Resolve<IAfamTestData>();
            IAfamAssay assay = testData.Assay;
            Console.WriteLine("Assay: " + assay.Name + " in case " + testData.AfamCase.uuid + ", units " + testData.AfamCase.CurrentUnits.Name);
            bool answered = Characterize(assay, testData.AfamCase.CurrentUnits);

            IAfamCase afamCase = container.Resolve<IValvariaDocument>().GetCurrentCase();
            IAfamAssay crude = SampleCrude.CrudeAssay(afamCase);
            Console.WriteLine();
            Console.WriteLine("Assay: " + crude.Name + " in case " + afamCase.uuid + ", units " + afamCase.CurrentUnits.Name);
            return Characterize(crude, afamCase.CurrentUnits) && answered ? 0 : 1;
        }

        /// <summary>
        /// Characterizes the assay and prints the result, its errors, its micro-cuts and its characterized table.
        /// True when the engine answered, false when it threw.
        /// </summary>
        private static bool Characterize(IAfamAssay assay, IValvariaUnitSet units)
        {
            // The engine answers with the result and the assay's errors (input validation); it throws when it fails.
            bool characterized = false;
            bool answered = true;
            try
            {
                characterized = assay.Characterize();
            }
            catch (Exception e)
            {
                answered = false;
                Console.WriteLine("Characterize failed: " + e.GetType().Name + ": " + e.Message + (e.InnerException == null ? "" : " (" + e.InnerException.Message + ")"));
            }
            Console.WriteLine("Characterized: " + characterized);
            foreach (string error in assay.Errors)
            {
                Console.WriteLine("  " + error);
            }

            // the micro-cuts of the properties given in the input
            Console.WriteLine("Micro-cuts:");
            Print(assay.MicroCuts, units, assay.MergedRawData.Properties.PropertyInstances.Select(p => p.Property.Name).ToList());
            Console.WriteLine("Characterized table:");
            Print(assay.Characterization, units);
            return answered;
        }

        /// <summary>
        /// One line for the cuts, then one line for each property (of those named, if given) with its value in each cut
        /// ("-": none); a property with no value in any cut is left out.
        /// </summary>
        private static void Print(IAfamPropertiesForCutsTable table, IValvariaUnitSet units, ICollection<string> properties = null)
        {
            IAfamUnitValue temperature = units.GetUnitValueForDimension("Temperature");
            List<string> labels = table.Cuts.Cuts.Select(cut =>
                cut.Name + " " + Bound(cut.LowerTemperature, temperature) + "-" + Bound(cut.UpperTemperature, temperature)).ToList();
            int width = Math.Max(14, labels.Select(l => l.Length + 1).DefaultIfEmpty().Max());
            Console.Write("{0,-34}", "Cut [" + temperature.Name + "]");
            Console.WriteLine(string.Concat(labels.Select(l => l.PadLeft(width))));
            foreach (IAfamPropertyInstance instance in table.Properties.PropertyInstances.Where(p =>
                (properties == null || properties.Contains(p.Property.Name)) && table.Cuts.Cuts.Any(c => !IsEmpty(table[c, p]))))
            {
                IAfamUnitValue unit = units.GetUnitValueForDimension(instance.UnitDimensionName);
                Console.Write("{0,-34}", instance.Description + " [" + unit.Name + "]");
                foreach (IAfamCutDescription cut in table.Cuts.Cuts)
                {
                    IAfamPropertyValue value = table[cut, instance];
                    Console.Write((IsEmpty(value) ? "-" : value.ValueInCurrentUnits.ToString("G6", CultureInfo.InvariantCulture)).PadLeft(width));
                }
                Console.WriteLine();
            }
        }

        private static bool IsEmpty(IAfamPropertyValue value)
        {
            return value == null || value.VType == AfamValueType.Empty || value.ValueSI == VALVARIAPreDefineValue.FEMPTY;
        }

        private static string Bound(IAfamPropertyValue value, IAfamUnitValue unit)
        {
            if (value.Relationship == AfamRelative.rlInitialBoilingPoint)
            {
                return "IBP";
            }
            if (value.Relationship == AfamRelative.rlFinalBoilingPoint)
            {
                return "FBP";
            }
            return value.GetValueInUnits(unit).ToString("0.#", CultureInfo.InvariantCulture);
        }
    }
}
