// The shell's part, as the assay manager's shell does it at start: creates the Unity container and the event
// aggregator, the case manager with a current case and the document, registers the engine (PropCalculatorWrapper)
// as IAfamCalculateAssay, and loads the DataTest and PIMS support modules through the module manager. Then, as a
// user of the test data would, builds the sample assay (IAfamTestData.Assay), characterizes it and prints the
// characterized table in the case's current units.
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using BelneLia.TorroRex;
using BelneLia.TorroRex.AfamPIMSSupport;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PropCalculatorWrapper;
using BelneLia.TorroRex.UI.Infrastructure;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;

namespace AfamHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IUnityContainer container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IScreenFactoryCatalog>(new ScreenFactoryCatalog());
            container.RegisterInstance<ICommonShellViewRegistry>(new CommonShellViewRegistry());

            AfamCaseManager manager = new AfamCaseManager(container);
            container.RegisterInstance<IAfamCaseManager>(manager);
            container.RegisterInstance<IAfamUnitTable>(manager.UnitTable(true));
            Document document = new Document(new AfamCase(manager));
            container.RegisterInstance<IAfamDocument>(document);
            container.RegisterInstance<IValvariaDocument>(document);
            container.RegisterType<IAfamCalculateAssay, PropCalculatorWrapper>(new ContainerControlledLifetimeManager());

            ModuleCatalog catalog = new ModuleCatalog()
                .AddModule(typeof(BelneLia.TorroRex.DataTest.Module))
                .AddModule(typeof(AfamPIMSSupportModule));
            new ModuleManager(container, catalog).Run();
            Console.WriteLine("Modules: " + string.Join(", ", catalog.Modules.Select(m => m.ModuleName)));

            IAfamTestData testData = container.Resolve<IAfamTestData>();
            IAfamAssay assay = testData.Assay;
            Console.WriteLine("Assay: " + assay.Name + " in case " + testData.AfamCase.uuid + ", units " + testData.AfamCase.CurrentUnits.Name);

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

            Print(assay.Characterization, testData.AfamCase.CurrentUnits);
            return answered ? 0 : 1;
        }

        /// <summary>
        /// One line for the cuts, then one line for each property with its value in each cut ("-": none).
        /// </summary>
        private static void Print(IAfamPropertiesForCutsTable table, IValvariaUnitSet units)
        {
            IAfamUnitValue temperature = units.GetUnitValueForDimension("Temperature");
            Console.Write("{0,-34}", "Cut [" + temperature.Name + "]");
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                Console.Write("{0,14}", cut.Name + " " + Bound(cut.LowerTemperature, temperature) + "-" + Bound(cut.UpperTemperature, temperature));
            }
            Console.WriteLine();
            foreach (IAfamPropertyInstance instance in table.Properties.PropertyInstances)
            {
                IAfamUnitValue unit = units.GetUnitValueForDimension(instance.UnitDimensionName);
                Console.Write("{0,-34}", instance.Description + " [" + unit.Name + "]");
                foreach (IAfamCutDescription cut in table.Cuts.Cuts)
                {
                    IAfamPropertyValue value = table[cut, instance];
                    bool empty = value == null || value.VType == AfamValueType.Empty || value.ValueSI == VALVARIAPreDefineValue.FEMPTY;
                    Console.Write("{0,14}", empty ? "-" : value.ValueInCurrentUnits.ToString("G6", CultureInfo.InvariantCulture));
                }
                Console.WriteLine();
            }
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

    /// <summary>
    /// The shell's document as far as the modules use it: the current case. There are no views here.
    /// </summary>
    public class Document : IValvariaDocument
    {
        private readonly IAfamCase _case;

        public Document(IAfamCase afamCase)
        {
            _case = afamCase;
        }

        public IAfamCase GetCurrentCase()
        {
            return _case;
        }

        public IValvariaViewModel GetCurrentCaseModel()
        {
            return null;
        }

        public IValvariaViewModel GetAssayViewModelByUUID(Guid assayId)
        {
            return null;
        }

        public void RunCommand(string commandName, object args)
        {
        }

        public ICommand GetCommand(string commandName)
        {
            return null;
        }

        public void ResetCommand(string commandName, ICommand command)
        {
        }

        public bool DisplayContextRibbon { get; set; }

        public void SetupHelpEvent()
        {
        }
    }
}
