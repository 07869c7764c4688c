using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex;
using BelneLia.TorroRex.Infrastructure;
using Xunit;

namespace PropCalculatorWrapper.Tests
{
    /// <summary>
    /// Characterize, validate, recut and plot on the made-up crude of EngineHost, through the assay
    /// model and the engine registered as AfamHost registers it; then the rules and error paths those jobs rest on.
    /// Values in the model's SI: C, %, kg/m3, cSt.
    /// </summary>
    public class AssayJobTests
    {
        private static readonly string[] CutNames = { "cut0", "cut1", "cut2", "cut3", "cut4" };

        private static double Value(IAfamPropertiesForCutsTable table, string cutName, string propertyName, double parameter = double.NaN)
        {
            IAfamCutDescription cut = table.Cuts.Cuts.Single(c => c.Name == cutName);
            IAfamPropertyInstance instance = table.Properties.PropertyInstancesForProperty(propertyName)
                .First(p => double.IsNaN(parameter) || p.Parameter.ValueSI == parameter);
            return table[cut, instance].ValueSI;
        }

        private static double[] Column(IAfamPropertiesForCutsTable table, string propertyName)
        {
            IAfamPropertyInstance instance = table.Properties.PropertyInstancesForProperty(propertyName).First();
            return table.Cuts.Cuts.Select(c => table[c, instance].ValueSI).ToArray();
        }

        private static void AssertRising(IList<double> values)
        {
            for (int i = 1; i < values.Count; i++)
                Assert.True(values[i] > values[i - 1], $"not rising at {i}: {string.Join(", ", values)}");
        }

        private static IAfamCutDescription AddCut(IAfamPropertiesForCutsTable table, double lower, double upper)
        {
            IAfamCutDescription cut = table.Cuts.CreateCut();
            cut.Name = lower + "-" + upper;
            cut.LowerTemperature.ValueSI = lower;
            cut.UpperTemperature.ValueSI = upper;
            return cut;
        }

        // The crude goes into micro-cuts whose yields make up the whole and whose densities rise with boiling point
        // above the first cut point (below it the light ends and the fit to the lightest cut meet);
        // recut into the input cuts they give back the input yields, densities between their neighbours' and the bulk
        // density, and sulfur in every cut rising with boiling point. Both ways to the yields: from the TBP curve, and
        // from the cut yields alone.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CharacterizeSplitsTheCrudeIntoMicroCutsAndRecutsItsInput(bool withTbp)
        {
            IAfamAssay assay = EngineHost.CrudeAssay();
            if (!withTbp)
                assay.DistillationData.Reset();

            Assert.True(assay.Characterize());

            double[] wt = Column(assay.MicroCuts, "CutYieldByWt");
            Assert.Equal(100, wt.Sum(), 3);
            Assert.Equal(100, Column(assay.MicroCuts, "CutYieldByVol").Sum(), 3);
            double[] microDensity = Column(assay.MicroCuts, "StdLiquidDensity");
            AssertRising(microDensity.Where((d, i) => wt[i] > 0 && assay.MicroCuts.Cuts[i].LowerTemperature.ValueSI >= EngineHost.CutUpper[0]).ToList());
            Assert.InRange(assay.InitialBoilingPoint.ValueSI, -50, EngineHost.CutUpper[0]);
            Assert.InRange(assay.FinalBoilingPoint.ValueSI, EngineHost.CutLower.Last(), 1350);

            IAfamPropertiesForCutsTable table = assay.Characterization;
            double[] density = CutNames.Select(c => Value(table, c, "StdLiquidDensity")).ToArray();
            for (int i = 0; i < CutNames.Length; i++)
            {
                Assert.Equal(EngineHost.CutYields[i], Value(table, CutNames[i], "CutYieldByWt"), 0.1);
                Assert.Equal(EngineHost.CutDensities[i], density[i], EngineHost.CutDensities[i] * 0.02);
            }
            AssertRising(density);
            Assert.Equal(100, CutNames.Sum(c => Value(table, c, "CutYieldByWt")), 3);
            Assert.Equal(EngineHost.CrudeDensity, Value(table, "Whole crude", "StdLiquidDensity"), 0.5);
            AssertRising(CutNames.Select(c => Value(table, c, "SulfurByWt")).ToList());
            Assert.Equal(EngineHost.CrudeSulfur, Value(table, "Whole crude", "SulfurByWt"), 0.01);
        }

        // Rule: a crude with fewer than three carbon residue cuts takes the fallback curve, which rises with boiling
        // point; from 340 C, below which the micro-cuts have none, to 450 C they lie between its values at 278.7 C
        // (0.054 %) and 455.1 C (0.93 %).
        [Fact]
        public void CarbonResidueWithoutCutDataFollowsTheRisingFallbackCurve()
        {
            IAfamAssay assay = EngineHost.CharacterizedCrude();

            double[] ccr = Column(assay.MicroCuts, "ConradsonCarbonByWt");
            IAfamCutDescription[] cuts = assay.MicroCuts.Cuts.Cuts.ToArray();
            Assert.All(Enumerable.Range(0, ccr.Length).Where(i => cuts[i].LowerTemperature.ValueSI >= 340 && cuts[i].UpperTemperature.ValueSI <= 450),
                i => Assert.InRange(ccr[i], 0.054, 0.93));
        }

        // The characterized TBP rises through the input points.
        [Fact]
        public void CharacterizedTbpRisesThroughTheInputPoints()
        {
            IAfamAssay assay = EngineHost.CharacterizedCrude();

            IAfamPropertiesForCutsTable tbp = assay.CharacterizedDistillation;
            IAfamCutDescription crude = tbp.Cuts.Cuts.Single();
            double[] temperatures = tbp.Properties.PropertyInstances.Select(p => tbp[crude, p].ValueSI).ToArray();

            AssertRising(temperatures);
            for (int i = 0; i < temperatures.Length; i++)
                Assert.Equal(EngineHost.TbpTemperatures[i], temperatures[i], 2.0);
        }

        // Viscosities at two temperatures come back for the input cuts, lower at the higher temperature and rising
        // with boiling point.
        [Fact]
        public void CharacterizedViscositiesFallWithTemperatureAndRiseWithBoilingPoint()
        {
            IAfamAssay assay = EngineHost.CharacterizedCrude();

            IAfamPropertiesForCutsTable table = assay.Characterization;
            double[] visc40 = CutNames.Select(c => Value(table, c, "KinematicViscosity", 40)).ToArray();
            double[] visc100 = CutNames.Select(c => Value(table, c, "KinematicViscosity", 100)).ToArray();

            AssertRising(visc40);
            AssertRising(visc100);
            Assert.All(Enumerable.Range(0, visc40.Length), i => Assert.True(visc100[i] < visc40[i]));
            Assert.Equal(EngineHost.CutVisc40[2], visc40[2], EngineHost.CutVisc40[2] * 0.1);
        }

        // Three true vapour pressures that give no falling line (all equal) leave the micro-cuts' TVP to the recut,
        // and the characterization goes through.
        [Fact]
        public void CharacterizeTakesThreeFlatVapourPressures()
        {
            IAfamAssay assay = EngineHost.CrudeAssay();
            IAfamPropertiesForCutsTable table = assay.namedRawDataCuts["Cuts"];
            IAfamPropertyInstance tvp = table.Properties.CreatePropertyInstance("TVP");
            foreach (string name in CutNames.Take(3))
                table.CreateAt(table.Cuts.Cuts.Single(c => c.Name == name), tvp).ValueSI = 10;

            Assert.True(assay.Characterize(), string.Join("\n", assay.Errors));
        }

        // Overwrite: data taken as characterized (OverWriteType 1, a table "Input" of contiguous cuts with molecular
        // weights and centroid temperatures): those cuts are the micro-cuts, the characterized table holds the input, and
        // a cut spanning two of them blends them (yields add, density by volume).
        [Fact]
        public void CharacterizeOverWriteTakesTheInputCutsAsMicroCuts()
        {
            IAfamAssay assay = EngineHost.StartCase().CreateAssay("Overwrite");
            assay.OverWriteType = 1;
            IAfamPropertiesForCutsTable input = assay.CreateRawDataTable("Input");
            IAfamPropertyInstance yield = input.Properties.CreatePropertyInstance("CutYieldByWt");
            IAfamPropertyInstance density = input.Properties.CreatePropertyInstance("StdLiquidDensity");
            IAfamPropertyInstance mw = input.Properties.CreatePropertyInstance("MolecularWeight");
            IAfamPropertyInstance centroid = input.Properties.CreatePropertyInstance("CentroidBoilTemp");
            double[] bounds = { 36, 70, 180, 350, 550, 800 }, weights = { 80, 120, 200, 350, 600 };
            for (int i = 0; i < CutNames.Length; i++)
            {
                IAfamCutDescription cut = AddCut(input, bounds[i], bounds[i + 1]);
                cut.Name = CutNames[i];
                input.CreateAt(cut, yield).ValueSI = EngineHost.CutYields[i];
                input.CreateAt(cut, density).ValueSI = EngineHost.CutDensities[i];
                input.CreateAt(cut, mw).ValueSI = weights[i];
                input.CreateAt(cut, centroid).ValueSI = (bounds[i] + bounds[i + 1]) / 2;
            }

            Assert.True(assay.Characterize());

            Assert.Equal(CutNames, assay.MicroCuts.Cuts.Cuts.Select(c => c.Name).ToArray());
            Assert.Equal(EngineHost.CutDensities, CutNames.Select(c => Value(assay.Characterization, c, "StdLiquidDensity")).ToArray());
            Assert.Equal(EngineHost.CutYields[1] + EngineHost.CutYields[2], assay.CutProperty(yield, 70, 350).ValueSI, 6);
            Assert.Equal((EngineHost.CutYields[1] + EngineHost.CutYields[2]) / (EngineHost.CutYields[1] / EngineHost.CutDensities[1] + EngineHost.CutYields[2] / EngineHost.CutDensities[2]),
                assay.CutProperty(density, 70, 350).ValueSI, 0.5);
        }

        // Overwrite, then the RefSYS table the HYSYS host asks for: the engine works out the molar yields of the
        // micro-cuts from their mass yields and molecular weights.
        [Fact]
        public void CharacterizeOverWriteGivesMolarYieldsForTheRefsysTable()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = afamCase.CreateAssay("Overwrite");
            assay.OverWriteType = 1;
            IAfamPropertiesForCutsTable input = assay.CreateRawDataTable("Input");
            IAfamPropertyInstance yield = input.Properties.CreatePropertyInstance("CutYieldByWt");
            IAfamPropertyInstance density = input.Properties.CreatePropertyInstance("StdLiquidDensity");
            IAfamPropertyInstance mw = input.Properties.CreatePropertyInstance("MolecularWeight");
            double[] bounds = { 36, 70, 180, 350, 550, 800 }, weights = { 80, 120, 200, 350, 600 };
            for (int i = 0; i < CutNames.Length; i++)
            {
                IAfamCutDescription cut = AddCut(input, bounds[i], bounds[i + 1]);
                cut.Name = CutNames[i];
                input.CreateAt(cut, yield).ValueSI = EngineHost.CutYields[i];
                input.CreateAt(cut, density).ValueSI = EngineHost.CutDensities[i];
                input.CreateAt(cut, mw).ValueSI = weights[i];
            }
            Assert.True(assay.Characterize());
            IAfamAssayRefsys fluidPackage = afamCase.CreateFluidPackage("FP-1");
            fluidPackage.AddComponent("NBP_200", AFAMPreDefineValue.IBP, 200, "NBP_200*", true);
            fluidPackage.AddComponent("NBP_800", 200, AFAMPreDefineValue.FBP, "NBP_800*", true);
            assay.RefsysFluidPkg = fluidPackage;

            assay.ReCutRefSYSPropertyTable();

            double moles = CutNames.Select((c, i) => EngineHost.CutYields[i] / weights[i]).Sum();
            Assert.Equal(CutNames.Select((c, i) => Math.Round(EngineHost.CutYields[i] / weights[i] / moles * 100, 6)),
                CutNames.Select(c => Math.Round(Value(assay.MicroCuts, c, "CutYieldByMol"), 6)));
        }

        // Overwrite of input without molecular weights and centroid temperatures: the engine estimates them into the
        // merged input; the characterized table takes them (centroid at the middle of each cut, weights rising with it).
        [Fact]
        public void CharacterizeOverWriteEstimatesMissingWeightsAndCentroids()
        {
            IAfamAssay assay = EngineHost.StartCase().CreateAssay("Overwrite");
            assay.OverWriteType = 1;
            IAfamPropertiesForCutsTable input = assay.CreateRawDataTable("Input");
            IAfamPropertyInstance yield = input.Properties.CreatePropertyInstance("CutYieldByWt");
            IAfamPropertyInstance density = input.Properties.CreatePropertyInstance("StdLiquidDensity");
            double[] bounds = { 36, 70, 180, 350, 550, 800 };
            for (int i = 0; i < CutNames.Length; i++)
            {
                IAfamCutDescription cut = AddCut(input, bounds[i], bounds[i + 1]);
                cut.Name = CutNames[i];
                input.CreateAt(cut, yield).ValueSI = EngineHost.CutYields[i];
                input.CreateAt(cut, density).ValueSI = EngineHost.CutDensities[i];
            }

            Assert.True(assay.Characterize());

            Assert.Equal(CutNames, assay.MicroCuts.Cuts.Cuts.Select(c => c.Name).ToArray());
            Assert.Equal(CutNames.Select((c, i) => (bounds[i] + bounds[i + 1]) / 2), CutNames.Select(c => Value(assay.Characterization, c, "CentroidBoilTemp")));
            AssertRising(CutNames.Select(c => Value(assay.Characterization, c, "MolecularWeight")).ToList());
            Assert.Equal(EngineHost.CutDensities, CutNames.Select(c => Value(assay.Characterization, c, "StdLiquidDensity")).ToArray());
        }

        // Bad input gives the engine's validation messages in the assay's errors: a yield above 100 % and cuts out of
        // boiling order warn and characterize; a cut whose lower temperature is above its upper one is an error that stops it.
        [Theory]
        [InlineData("yield above 100", true, "Warning@", "120")]
        [InlineData("lower above upper", false, "Error@", "lower temperature higher than upper")]
        [InlineData("out of boiling order", true, "Warning@", "StdLiquidDensity")]
        public void BadInputGivesValidationMessagesInTheAssayErrors(string fault, bool characterized, string level, string text)
        {
            IAfamAssay assay = EngineHost.CrudeAssay();
            IAfamPropertiesForCutsTable table = assay.namedRawDataCuts["Cuts"];
            IAfamCutDescription cut2 = table.Cuts.Cuts.Single(c => c.Name == "cut2");
            IAfamCutDescription cut3 = table.Cuts.Cuts.Single(c => c.Name == "cut3");
            if (fault == "yield above 100")
                table[cut2, table.Properties.PropertyInstancesForProperty("CutYieldByWt").Single()].ValueSI = 120;
            else if (fault == "lower above upper")
                cut3.LowerTemperature.ValueSI = 600;
            else
            {
                cut2.LowerTemperature.ValueSI = 350;
                cut2.UpperTemperature.ValueSI = 550;
                cut3.LowerTemperature.ValueSI = 180;
                cut3.UpperTemperature.ValueSI = 350;
            }

            Assert.Equal(characterized, assay.Characterize());

            Assert.Contains(assay.Errors, e => e.StartsWith(level) && e.Contains(text));
            Assert.Equal(characterized, !assay.Errors.Any(e => e.StartsWith("Error@")));
        }

        // IsInputDataValid passes the good input without errors, and stops at an error, which it leaves in the assay.
        [Fact]
        public void IsInputDataValidPassesGoodInputAndStopsAtAnError()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay good = EngineHost.CrudeAssay(afamCase);
            IAfamAssay bad = EngineHost.CrudeAssay(afamCase);
            bad.namedRawDataCuts["Cuts"].Cuts.Cuts.Single(c => c.Name == "cut1").UpperTemperature.ValueSI = 50;
            good.RefreshSummaryAndBulk();
            bad.RefreshSummaryAndBulk();

            Assert.True(EngineHost.EngineOf(afamCase).IsInputDataValid(good));
            Assert.False(EngineHost.EngineOf(afamCase).IsInputDataValid(bad));

            Assert.DoesNotContain(good.Errors, e => e.StartsWith("Error@"));
            Assert.Contains(bad.Errors, e => e.StartsWith("Error@") && e.Contains("cut1"));
        }

        // A recut table for cuts the user defines: an input cut gives back its input yield and density, and two
        // neighbouring cuts blend into the cut that spans them (yields add, sulfur by mass, density by volume).
        [Fact]
        public void RecutTableForUserCutsFollowsTheCharacterizedCrude()
        {
            IAfamAssay assay = EngineHost.CharacterizedCrude();
            IAfamPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("Recut");
            IAfamPropertyInstance yield = table.Properties.CreatePropertyInstance("CutYieldByWt");
            IAfamPropertyInstance density = table.Properties.CreatePropertyInstance("StdLiquidDensity");
            IAfamPropertyInstance sulfur = table.Properties.CreatePropertyInstance("SulfurByWt");
            IAfamCutDescription input = AddCut(table, EngineHost.CutLower[2], EngineHost.CutUpper[2]);
            IAfamCutDescription low = AddCut(table, 100, 200), high = AddCut(table, 200, 300), both = AddCut(table, 100, 300);

            assay.ReCut(table);

            Assert.Equal(EngineHost.CutYields[2], table[input, yield].ValueSI, 0.1);
            Assert.Equal(EngineHost.CutDensities[2], table[input, density].ValueSI, EngineHost.CutDensities[2] * 0.01);
            double y1 = table[low, yield].ValueSI, y2 = table[high, yield].ValueSI;
            Assert.Equal(table[both, yield].ValueSI, y1 + y2, 6);
            Assert.Equal(table[both, sulfur].ValueSI, (y1 * table[low, sulfur].ValueSI + y2 * table[high, sulfur].ValueSI) / (y1 + y2), 6);
            Assert.Equal(table[both, density].ValueSI, (y1 + y2) / (y1 / table[low, density].ValueSI + y2 / table[high, density].ValueSI), 0.5);
            Assert.True(table[low, density].ValueSI < table[high, density].ValueSI);
        }

        // CutProperty recuts one property for a cut of the user, as the table does.
        [Fact]
        public void CutPropertyGivesTheValueTheRecutTableGives()
        {
            IAfamAssay assay = EngineHost.CharacterizedCrude();
            IAfamPropertiesForCutsTable table = assay.CreatePropertiesForCutsTable("Recut");
            IAfamPropertyInstance density = table.Properties.CreatePropertyInstance("StdLiquidDensity");
            IAfamCutDescription cut = AddCut(table, 250, 400);
            assay.ReCut(table);

            IAfamPropertyValue value = assay.CutProperty(density, 250, 400);

            Assert.Equal(table[cut, density].ValueSI, value.ValueSI, 9);
            Assert.InRange(value.ValueSI, EngineHost.CutDensities[2], EngineHost.CutDensities[3]);
        }

        // A property with no data in the crude gives an empty value; a cut beyond the crude's final boiling point
        // holds no material.
        [Fact]
        public void RecutOfMissingDataIsEmptyAndBeyondTheCrudeIsNothing()
        {
            IAfamAssay assay = EngineHost.CharacterizedCrude();

            IAfamPropertyValue nitrogen = assay.CutProperty(assay.CreatePropertyInstance("NitrogenByWt"), 180, 350);
            IAfamPropertyValue beyond = assay.CutProperty(assay.CreatePropertyInstance("CutYieldByWt"), 1200, 1300);

            Assert.Equal(AfamValueType.Empty, nitrogen.VType);
            Assert.Equal(0, beyond.ValueSI, 9);
        }

        // A plot of density against temperature over the whole crude: points rise in temperature and in density,
        // within the densities of the micro-cuts that hold material; from the micro-cuts' own column or another instance.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PlotOfDensityRisesWithTemperature(bool microCutColumn)
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            assay.Characterize();
            IAfamPropertyInstance density = microCutColumn
                ? assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").Single()
                : assay.CreatePropertyInstance("StdLiquidDensity");

            IAfamPlot plot = EngineHost.EngineOf(afamCase).PlotProperty(assay, EngineHost.WholeCrude(assay.CreatePropertiesForCutsTable("Plot")), density);

            Assert.True(plot.NumberOfPoints > 10);
            double[] temperatures = plot.Values.Select(p => Point(p, "Temperature")).ToArray();
            double[] values = plot.Values.Select(p => Point(p, "Value")).ToArray();
            AssertRising(temperatures);
            AssertRising(values);
            double[] wt = Column(assay.MicroCuts, "CutYieldByWt");
            double[] micro = Column(assay.MicroCuts, "StdLiquidDensity").Where((d, i) => wt[i] > 0).ToArray();
            Assert.All(values, v => Assert.InRange(v, micro.Min() - 5, micro.Max() + 5));
        }

        // A plot over a cut keeps to the cut's boiling range.
        [Fact]
        public void PlotOverACutKeepsToItsRange()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            assay.Characterize();
            IAfamCutDescription cut = AddCut(assay.CreatePropertiesForCutsTable("Plot"), 180, 350);

            IAfamPlot plot = EngineHost.EngineOf(afamCase).PlotProperty(assay, cut, assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").Single());

            Assert.True(plot.NumberOfPoints > 0);
            Assert.All(plot.Values, p => Assert.InRange(Point(p, "Temperature"), 180, 350));
        }

        // The plot's points are the engine's own (IAfamGuidePoint holds no members): read by name.
        private static double Point(IAfamGuidePoint point, string name)
        {
            return ((IAfamPropertyValue)point.GetType().GetProperty(name).GetValue(point)).ValueSI;
        }
    }
}
