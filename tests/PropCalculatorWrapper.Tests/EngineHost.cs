using AfamHost;
using BelneLia.TorroRex.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;
using Unity.Lifetime;
using Engine = BelneLia.TorroRex.PropCalculatorWrapper.PropCalculatorWrapper;

namespace PropCalculatorWrapper.Tests
{
    /// <summary>
    /// The engine joined to the assay model as examples/AfamHost joins them (container, event aggregator, case manager,
    /// current case, engine registered as IAfamCalculateAssay), and a made-up crude assay built through the model's API.
    /// Values are SI of the model: temperatures in C, yields and contents in %, densities in kg/m3, viscosities in cSt.
    /// </summary>
    public static class EngineHost
    {
        // The made-up crude of examples/AfamHost (SampleCrude.cs, linked): its input under the names the tests use.
        public static readonly double[] TbpPercents = SampleCrude.TbpPercents;
        public static readonly double[] TbpTemperatures = SampleCrude.TbpTemperatures;
        public static readonly double[] CutLower = SampleCrude.CutLower;
        public static readonly double[] CutUpper = SampleCrude.CutUpper;
        public static readonly double[] CutYields = SampleCrude.CutYields;
        public static readonly double[] CutDensities = SampleCrude.CutDensities;
        public static readonly double[] CutSulfur = SampleCrude.CutSulfur;
        public static readonly double[] CutVisc40 = SampleCrude.CutVisc40;
        public const double CrudeDensity = SampleCrude.CrudeDensity, CrudeSulfur = SampleCrude.CrudeSulfur;

        /// <summary>
        /// The value the engine and the model use for a number that is not set. Values are compared
        /// against it, not against zero or NaN.
        /// </summary>
        public const double FEMPTY = SampleCrude.FEMPTY;

        /// <summary>
        /// A new current case whose manager's container holds the engine as IAfamCalculateAssay.
        /// </summary>
        public static AfamCase StartCase()
        {
            IUnityContainer container = new UnityContainer();
            // The event aggregator goes in before the manager is built on this container, and the
            // manager goes in before the unit table taken from it.
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            AfamCaseManager manager = new AfamCaseManager(container);
            container.RegisterInstance<IAfamCaseManager>(manager);
            container.RegisterInstance<IAfamUnitTable>(manager.UnitTable(true));
            // One engine per container: the model and EngineOf resolve the same instance. Each
            // StartCase makes a new container, so tests never share an engine.
            container.RegisterType<IAfamCalculateAssay, Engine>(new ContainerControlledLifetimeManager());
            return new AfamCase(manager);
        }

        /// <summary>
        /// The engine registered in the case's container (for the engine's own entry points that the model does not call).
        /// </summary>
        public static Engine EngineOf(IAfamCase afamCase)
        {
            // Throws InvalidCastException for a case that is not an AfamCase.
            return (Engine)((AfamCase)afamCase).Manager.Container.Resolve<IAfamCalculateAssay>();
        }

        /// <summary>
        /// The made-up crude in a new case: its TBP in DistillationData (whole crude), its cuts with yields, densities,
        /// sulfur and viscosities at 40 and 100 C in the raw data table "Cuts", with a whole-crude row.
        /// </summary>
        public static IAfamAssay CrudeAssay()
        {
            // A fresh case each call, so the assay has its own container and engine.
            return CrudeAssay(StartCase());
        }

        public static IAfamAssay CrudeAssay(IAfamCase afamCase)
        {
            return SampleCrude.CrudeAssay(afamCase);
        }

        /// <summary>
        /// The made-up crude, characterized (IAfamAssay.Characterize through the registered engine).
        /// </summary>
        public static IAfamAssay CharacterizedCrude()
        {
            IAfamAssay assay = CrudeAssay();
            assay.Characterize();
            return assay;
        }

        public static IAfamCutDescription WholeCrude(IAfamPropertiesForCutsTable table)
        {
            return SampleCrude.WholeCrude(table);
        }
    }
}
