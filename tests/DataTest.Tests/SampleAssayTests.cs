/*
 * Starts the DataTest module in a Unity container set up the way the shell starts it, then checks
 * the sample assay the module produces. The tests cover where the assay lands, its raw cut table
 * and values, how values read in other unit sets, how alias names are looked up, what
 * characterization reports, the micro-cut slate, and the bulk property. Each test calls
 * StartTestData, so each works on its own container, case and assay. No state passes between
 * tests.
 */
using System.Linq;
using BelneLia.TorroRex.DataTest;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PropCalculatorWrapper;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace DataTest.Tests
{
    public class SampleAssayTests
    {
        /// <summary>
        /// A minimal IAfamDocument whose current case is the public Case field. The tests keep a
        /// reference to it so they can compare and change the case that the module sees.
        /// </summary>
        private class CaseDocument : IAfamDocument
        {
            public AfamCase Case;

            public IAfamCase GetCurrentCase()
            {
                return Case;
            }
        }

        // The shell's start as examples/AfamHost does it: case manager, current case, document, engine, DataTest module.
        private static IAfamTestData StartTestData(out CaseDocument document)
        {
            IUnityContainer container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IScreenFactoryCatalog>(new ScreenFactoryCatalog());
            container.RegisterInstance<ICommonShellViewRegistry>(new CommonShellViewRegistry());
            // The case manager is registered before the unit table taken from it. The document's
            // case is built from the same manager.
            AfamCaseManager manager = new AfamCaseManager(container);
            container.RegisterInstance<IAfamCaseManager>(manager);
            container.RegisterInstance<IAfamUnitTable>(manager.UnitTable(true));
            document = new CaseDocument { Case = new AfamCase(manager) };
            container.RegisterInstance<IAfamDocument>(document);
            // ContainerControlledLifetimeManager keeps one PropCalculatorWrapper per container.
            // That wrapper is the engine that Characterize later reaches.
            container.RegisterType<IAfamCalculateAssay, PropCalculatorWrapper>(new ContainerControlledLifetimeManager());
            // Run comes after every registration, so whatever the module resolves while starting
            // is already in the container.
            new ModuleManager(container, new ModuleCatalog().AddModule(typeof(Module))).Run();
            return container.Resolve<IAfamTestData>();
        }

        // The sample assay lands in the current case with its cuts and values, read back in the unit set it creates.
        [Fact]
        public void SampleAssayLandsInCurrentCaseWithItsCutsAndValues()
        {
            CaseDocument document;
            IAfamTestData testData = StartTestData(out document);

            IAfamAssay assay = testData.Assay;

            // This is an identity check: the test data works on the document's current case, not
            // on a copy.
            Assert.Same(document.Case, testData.AfamCase);
            Assert.Same(assay, document.Case.Assays.Single());
            Assert.Equal("Naphthas", assay.Description.Name);
            // The case's current units end up as the unit set "MySet" from the test data's unit
            // table. Values read below in current units are MySet values.
            Assert.Same(testData.AfamUnitTable.FindUnitSet("MySet"), document.Case.CurrentUnits);

            IAfamPropertiesForCutsTable table = assay.namedRawDataCuts["Table 7"];
            // "Table 7" holds seven cuts, named cut0 to cut6 in order.
            Assert.Equal(new[] { "cut0", "cut1", "cut2", "cut3", "cut4", "cut5", "cut6" }, table.Cuts.Cuts.Select(c => c.Name).ToArray());
            Assert.Equal(135.0, table.Cuts[5].LowerTemperature.ValueInCurrentUnits, 6);
            Assert.Equal(205.0, table.Cuts[5].UpperTemperature.ValueInCurrentUnits, 6);

            IAfamPropertyInstance smoke = table.Properties.PropertyInstancesForProperty("SmokePt").Single();
            Assert.Equal(47.7, table[table.Cuts[1], smoke].ValueInCurrentUnits, 6);
            // The same cell reads 47.7 in MySet units and 0.0477 in SI, so MySet's unit for smoke
            // point is 1000 times smaller than SI's.
            Assert.Equal(0.0477, table[table.Cuts[1], smoke].ValueSI, 9);
            // cut0 has no smoke point value. The indexer gives null there, not a value of type
            // Empty.
            Assert.Null(table[table.Cuts[0], smoke]);

            IAfamPropertyInstance[] viscosities = table.Properties.PropertyInstancesForProperty("KinematicViscosity").ToArray();
            // The four viscosity instances come back in ascending parameter order: 40, 60, 82,
            // 100.
            Assert.Equal(new[] { 40.0, 60.0, 82.0, 100.0 }, viscosities.Select(v => v.Parameter.ValueInCurrentUnits).ToArray());
            Assert.Equal(0.33, table[table.Cuts[0], viscosities[0]].ValueInCurrentUnits, 6);
            Assert.Equal(72.0, table[table.Cuts[0], table.Properties.PropertyInstancesForProperty("RVP").Single()].ValueInCurrentUnits, 6);
        }

        // Values are kept in SI and read in any unit set through the unit table.
        [Fact]
        public void ValuesReadInAnotherUnitSetConvertThroughTheUnitTable()
        {
            CaseDocument document;
            IAfamTestData testData = StartTestData(out document);
            IAfamPropertiesForCutsTable table = testData.Assay.namedRawDataCuts["Table 7"];
            // "Field" starts as a copy of the SI set. Only temperature and pressure are then
            // switched, to F and psia.
            IValvariaUnitSet field = testData.AfamUnitTable.CreateUnitSet("Field", testData.AfamUnitTable.SISet);
            field.SetUnitValueForDimension("F", "Temperature");
            field.SetUnitValueForDimension("psia", "Pressure");

            document.Case.CurrentUnits = field;

            // SI temperatures are in Celsius (see -273.15 below). cut0's upper bound of 70 C reads
            // as 70 × 9/5 + 32 = 158 F.
            Assert.Equal(158.0, table.Cuts[0].UpperTemperature.ValueInCurrentUnits, 6);
            // RVP stored as 72 in MySet reads as 72 / 6.894757293168 ≈ 10.443 psia. So MySet's
            // pressure unit is kPa, since one psi is 6.894757293168 kPa.
            Assert.Equal(72.0 / 6.894757293168, table[table.Cuts[0], table.Properties.PropertyInstancesForProperty("RVP").Single()].ValueInCurrentUnits, 6);
            // Smoke point's dimension is not overridden in Field, so it reads in its SI value of
            // 0.0477.
            Assert.Equal(0.0477, table[table.Cuts[1], table.Properties.PropertyInstancesForProperty("SmokePt").Single()].ValueInCurrentUnits, 9);
        }

        // A name the catalogue gives as an alias finds its property: "Sulfur" is SulfurByWt; it takes no parameter.
        [Fact]
        public void AliasNamesFindTheCatalogueProperty()
        {
            CaseDocument document;
            IAfamTestData testData = StartTestData(out document);

            IAfamPropertiesForCutsTable table = testData.Assay.namedRawDataCuts["Table 7"];

            // Each name on the second line finds the catalogue name on the first line at the same
            // position. "NapthenesByWt" differs from the catalogue's spelling and still finds
            // NaphthenesByWt.
            Assert.Equal(new[] { "SulfurByWt", "NaphthenesByWt", "ConradsonCarbonByWt", "KinematicViscosity" },
                new[] { "Sulfur", "NapthenesByWt", "ConradsonCarbon", "Kinematic Viscosity" }.Select(n => testData.Assay.ReferencedProperties.Find(n).Name).ToArray());
            // An unknown property name gives null here rather than an exception.
            Assert.Null(table.Properties.CreatePropertyInstance("NoSuchProperty"));
            // SulfurByWt takes no parameter, so its single instance has a null Parameter.
            Assert.Null(table.Properties.PropertyInstancesForProperty("SulfurByWt").Single().Parameter);
        }

        // Characterize merges the raw data and hands the assay to the registered engine; the engine's validation finds
        // no cut yields in the sample and says so in the assay's errors.
        [Fact]
        public void CharacterizeHandsTheMergedSampleToTheEngine()
        {
            CaseDocument document;
            IAfamAssay assay = StartTestData(out document).Assay;

            bool characterized = assay.Characterize();

            // The sample holds no cut yields. Characterize is therefore expected to return false.
            Assert.False(characterized);
            // The merged data keeps all seven cuts of Table 7.
            Assert.Equal(7, assay.MergedRawData.Cuts.Length);
            // Assert.Equal on the two collections compares them element by element. The
            // characterization must carry exactly the merged property instances, in the same
            // order.
            Assert.Equal(assay.MergedRawData.Properties.PropertyInstances, assay.Characterization.Properties.PropertyInstances);
            // The error is expected to start with "Error@" and to name CutYieldByWt, the property
            // the validation found missing.
            Assert.Contains(assay.Errors, e => e.StartsWith("Error@") && e.Contains("CutYieldByWt"));
        }

        // The micro-cut slate: light ends from absolute zero to 36 C, then contiguous cuts up to 1350 C, with a column
        // for each parameterless property that generates micro-cuts, an empty value in each cell.
        [Fact]
        public void NewAssayHoldsTheMicroCutSlate()
        {
            CaseDocument document;
            IAfamAssay assay = StartTestData(out document).Assay;

            IAfamCutDescription[] cuts = assay.MicroCuts.Cuts.Cuts.ToArray();

            // -273.15 is absolute zero in Celsius, which confirms that SI temperatures are in
            // Celsius.
            Assert.Equal(-273.15, cuts[0].LowerTemperature.ValueSI);
            Assert.Equal(36.0, cuts[0].UpperTemperature.ValueSI);
            Assert.Equal(1350.0, cuts.Last().UpperTemperature.ValueSI);
            // The Select index i pairs cut i + 1 with cut i. Every lower bound must equal the
            // previous upper bound exactly (double ==), leaving no gap or overlap.
            Assert.True(cuts.Skip(1).Select((c, i) => c.LowerTemperature.ValueSI == cuts[i].UpperTemperature.ValueSI).All(b => b));
            IAfamPropertyInstance density = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").Single();
            // Every density cell exists with VType Empty. This differs from the raw table, where a
            // missing value reads as null.
            Assert.All(cuts, c => Assert.Equal(AfamValueType.Empty, assay.MicroCuts[c, density].VType));
            // KinematicViscosity takes a parameter, so it gets no micro-cut column. Watson K gets
            // none either.
            Assert.Empty(assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity"));
            Assert.Empty(assay.MicroCuts.Properties.PropertyInstancesForProperty("Watson K"));
        }

        // A bound holding the IBP/FBP marker relates to the assay's IBP/FBP; the bulk value is the whole crude's.
        [Fact]
        public void BulkPropertyIsTheWholeCrudeValueOfTheInput()
        {
            CaseDocument document;
            IAfamAssay assay = StartTestData(out document).Assay;
            IAfamPropertiesForCutsTable table = assay.CreateRawDataTable("Whole crude");
            IAfamPropertyInstance density = table.Properties.CreatePropertyInstance("StdLiquidDensity");
            IAfamCutDescription wholeCrude = table.Cuts.CreateCut();
            // The IBP and FBP marker values are written into the bounds. They stand for the
            // assay's initial and final boiling points, not for real temperatures.
            wholeCrude.LowerTemperature.ValueSI = BelneLia.TorroRex.AFAMPreDefineValue.IBP;
            wholeCrude.UpperTemperature.ValueSI = BelneLia.TorroRex.AFAMPreDefineValue.FBP;
            table.CreateAt(wholeCrude, density).ValueSI = 850.0;

            // The relationships and the bulk value are only expected after RefreshSummaryAndBulk.
            assay.RefreshSummaryAndBulk();

            Assert.Equal(AfamRelative.rlInitialBoilingPoint, wholeCrude.LowerTemperature.Relationship);
            Assert.Equal(AfamRelative.rlFinalBoilingPoint, wholeCrude.UpperTemperature.Relationship);
            // The bulk density is the whole-crude cell, 850. SulfurByWt has no whole-crude value,
            // so its bulk value has VType Empty rather than being null.
            Assert.Equal(850.0, assay.BulkProperty(assay.CreatePropertyInstance("StdLiquidDensity")).ValueSI);
            Assert.Equal(AfamValueType.Empty, assay.BulkProperty(assay.CreatePropertyInstance("SulfurByWt")).VType);
        }
    }
}
