using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PropCalculatorWrapper;
using Unity;
using Xunit;
using Engine = BelneLia.TorroRex.PropCalculatorWrapper.PropCalculatorWrapper;

namespace PropCalculatorWrapper.Tests
{
    /// <summary>
    /// Blends and back-blends, shifts of micro-cut properties to measured data, flash analysis and
    /// TBP adjustment through the engine as the model and the host reach it: IAfamAssay.Characterize (back-blend,
    /// shifting) and the public methods of the engine registered as IAfamCalculateAssay; then the rules and error paths
    /// they rest on. Values are the model's SI (C, %, kg/m3).
    /// </summary>
    public class BlendShiftFlashTests
    {
        /// <summary>The engine the case's container hands out, as the host resolves it.</summary>
        private static Engine EngineOf(AfamCase afamCase)
        {
            // The cast throws InvalidCastException if the container maps the interface to another
            // type.
            return (Engine)afamCase.Manager.Container.Resolve<IAfamCalculateAssay>();
        }

        /// <summary>The whole-crude (IBP to FBP) value of a property, recut from the micro-cuts.</summary>
        private static double Whole(IAfamAssay assay, string property, double parameter = double.NaN)
        {
            // A new instance on each call; the parameter is set only when one is given.
            IAfamPropertyInstance instance = assay.CreatePropertyInstance(property);
            if (!double.IsNaN(parameter))
                instance.Parameter.ValueSI = parameter;
            // IBP to FBP spans the whole crude.
            return assay.CutProperty(instance, AFAMPreDefineValue.IBP, AFAMPreDefineValue.FBP).ValueSI;
        }

        private static double[] MicroCutValues(IAfamAssay assay, string property)
        {
            IAfamPropertyInstance instance = assay.MicroCuts.Properties.PropertyInstancesForProperty(property).First();
            return assay.MicroCuts.Cuts.Cuts.Select(c => assay.MicroCuts[c, instance].ValueSI).ToArray();
        }

        /// <summary>Multiplies every value of a property in the assay's raw data tables.</summary>
        private static void Scale(IAfamAssay assay, string property, double factor)
        {
            // Every raw table, every instance of the property and every cell is scaled, so bulk
            // and cut values stay in proportion.
            foreach (IAfamPropertiesForCutsTable table in assay.namedRawDataCuts.Values)
                foreach (IAfamPropertyInstance instance in table.Properties.PropertyInstancesForProperty(property).ToList())
                    foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> cell in table.ValuesForProperty(instance).ToList())
                        cell.Value.ValueSI *= factor;
        }

        /// <summary>Sets the whole-crude value of a property in the raw data table "Cuts".</summary>
        private static void SetBulk(IAfamAssay assay, string property, double value)
        {
            IAfamPropertiesForCutsTable table = assay.namedRawDataCuts["Cuts"];
            IAfamPropertyInstance instance = table.Properties.PropertyInstancesForProperty(property).First();
            // First throws if the table has no IBP-to-FBP row.
            IAfamCutDescription crude = table.Cuts.Cuts.First(c => c.LowerTemperature.ValueSI == AFAMPreDefineValue.IBP && c.UpperTemperature.ValueSI == AFAMPreDefineValue.FBP);
            table[crude, instance].ValueSI = value;
        }

        // Two characterized crudes blended half and half (by weight or by volume): the blend's sulfur and density lie
        // between its parents' (by weight the sulfur is the plain mean, sulfur blending by mass), its yields make the whole.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void HalfAndHalfBlendLiesBetweenItsParents(bool byWeight)
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay sour = EngineHost.CrudeAssay(afamCase);
            IAfamAssay sweet = EngineHost.CrudeAssay(afamCase);
            sweet.Name = "Sweet";
            // Scaling sulfur by 0.3 and density by 0.97 makes Sweet lower in both, which the
            // InRange checks below rely on, sweet first.
            Scale(sweet, "SulfurByWt", 0.3);
            Scale(sweet, "StdLiquidDensity", 0.97);
            Assert.True(sour.Characterize());
            Assert.True(sweet.Characterize());
            IAfamAssay blend = afamCase.CreateAssay("Blend");

            int rc = EngineOf(afamCase).Blend_Calculation(new List<IAfamAssay> { sour, sweet }, new List<double> { 0.5, 0.5 }, byWeight, null, blend);

            Assert.Equal(0, rc);
            double sulfur = Whole(blend, "SulfurByWt"), sourSulfur = Whole(sour, "SulfurByWt"), sweetSulfur = Whole(sweet, "SulfurByWt");
            Assert.InRange(sulfur, sweetSulfur, sourSulfur);
            if (byWeight)
                Assert.Equal((sourSulfur + sweetSulfur) / 2, sulfur, 3);
            Assert.InRange(Whole(blend, "StdLiquidDensity"), Whole(sweet, "StdLiquidDensity"), Whole(sour, "StdLiquidDensity"));
            Assert.Equal(100, MicroCutValues(blend, "CutYieldByWt").Sum(), 3);
            Assert.Equal(100, MicroCutValues(blend, "CutYieldByVol").Sum(), 3);
        }

        /// <summary>
        /// The made-up crude characterized as a molecular assay from the library's initial profile, the weight of the
        /// profile's first molecular class moved by <paramref name="shift"/> % to its third.
        /// </summary>
        private static IAfamAssay MolecularCrude(AfamCase afamCase, double shift)
        {
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            assay.MolecularCharacterization = true;
            Assert.True(EngineOf(afamCase).SetSelectedMolecularProfile(assay, "Initial profile.prof", true));
            MolModelDist[] dists = MolModelGenToSignals.CopyDists();
            // Each distribution name is mapped to the assay's distribution at the same index, so
            // CopyDists and ListMolDistribution must be in the same order.
            for (int i = 0; i < dists.Length; i++)
                assay.MolChar.DictionaryMolDist[dists[i].name] = assay.MolChar.ListMolDistribution[i];
            // The shift moves weight from class 0 to class 2, keeping their total; a shift of 0
            // leaves the profile as it is.
            assay.MolChar.ListClassWeight[0].MCParamValue -= shift;
            assay.MolChar.ListClassWeight[2].MCParamValue += shift;
            Assert.True(assay.Characterize());
            return assay;
        }

        // Molecular assays blended half and half by weight (Blend_CalculationMC) into a molecular assay with a
        // profile: its molecules are the mean of its parents' and its density lies between theirs.
        [Fact]
        public void HalfAndHalfMolecularBlendMixesTheMolecules()
        {
            AfamCase afamCase = EngineHost.StartCase();
            // Shifts of 0 and 10 make the two parents differ.
            IAfamAssay first = MolecularCrude(afamCase, 0), second = MolecularCrude(afamCase, 10);
            IAfamAssay blend = afamCase.CreateAssay("Blend");
            Assert.True(EngineOf(afamCase).SetSelectedMolecularProfile(blend, "Initial profile.prof", true));

            int rc = EngineOf(afamCase).Blend_CalculationMC(new List<IAfamAssay> { first, second }, new List<double> { 0.5, 0.5 }, true, null, blend);

            Assert.Equal(0, rc);
            double[] mean = first.MolChar.MassFrac.Zip(second.MolChar.MassFrac, (a, b) => (a + b) / 2).ToArray();
            Assert.Equal(mean.Length, blend.MolChar.MassFrac.Length);
            for (int j = 0; j < mean.Length; j++)
                Assert.Equal(mean[j], blend.MolChar.MassFrac[j], 12);
            double low = Whole(first, "StdLiquidDensity"), high = Whole(second, "StdLiquidDensity");
            Assert.InRange(Whole(blend, "StdLiquidDensity"), Math.Min(low, high), Math.Max(low, high));
        }

        // Rule: a source assay whose data were taken as characterized (an overwrite type) is not blended; no input, no blend.
        [Fact]
        public void BlendRefusesSourcesTheEngineDidNotCharacterize()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay crude = EngineHost.CrudeAssay(afamCase);
            Assert.True(crude.Characterize());
            IAfamAssay taken = EngineHost.CrudeAssay(afamCase);
            taken.OverWriteType = 1;
            IAfamAssay blend = afamCase.CreateAssay("Blend");
            Engine engine = EngineOf(afamCase);

            Assert.Equal(-1, engine.Blend_Calculation(new List<IAfamAssay> { crude, taken }, new List<double> { 0.5, 0.5 }, true, null, blend));
            // A null source list is refused with -1.
            Assert.Equal(-1, engine.Blend_Calculation(null, new List<double>(), true, null, blend));
            // A refused blend leaves the target with no material in any micro-cut.
            Assert.DoesNotContain(MicroCutValues(blend, "CutYieldByWt"), y => y > 0);
        }

        // Rule: a micro-cut value that one parent lacks is blended from the others, whichever parent comes first.
        [Fact]
        public void BlendTakesAMissingValueFromTheOtherParent()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay sour = EngineHost.CrudeAssay(afamCase), sweet = EngineHost.CrudeAssay(afamCase);
            Scale(sweet, "SulfurByWt", 0.3);
            Assert.True(sour.Characterize());
            Assert.True(sweet.Characterize());
            IAfamPropertyInstance sulfur = sour.MicroCuts.Properties.PropertyInstancesForProperty("SulfurByWt").First();
            // Only the first parent loses micro-cut 20's sulfur, so the blend must take it from
            // Sweet alone.
            sour.MicroCuts[sour.MicroCuts.Cuts.Cuts.ElementAt(20), sulfur].ValueSI = EngineHost.FEMPTY;
            IAfamAssay blend = afamCase.CreateAssay("Blend");

            Assert.Equal(0, EngineOf(afamCase).Blend_Calculation(new List<IAfamAssay> { sour, sweet }, new List<double> { 0.5, 0.5 }, true, null, blend));

            // The blend takes Sweet's full value, not half of it.
            Assert.Equal(MicroCutValues(sweet, "SulfurByWt")[20], MicroCutValues(blend, "SulfurByWt")[20], 9);
        }

        /// <summary>The heavy streams' yields by mass; with the light stream's 2 % they make the whole.</summary>
        private static readonly double[] StreamYields = { 18, 14, 28, 38 };

        /// <summary>
        /// A back-blend assay: four heavy streams (light naphtha, kerosene, gas oil, residue) with yields by mass,
        /// densities, sulfur and TBP points by mass, and a light stream (gas) of ethane, propane and isobutane.
        /// </summary>
        private static IAfamAssay BackBlendAssay(AfamCase afamCase, int tbpPoints = 3)
        {
            IAfamAssay assay = afamCase.CreateAssay("Back-blend");
            assay.IsBackBlend = true;
            IAfamPropertiesForCutsTable heavy = assay.BackBlend.HeavyStreamRaw;
            IAfamPropertyInstance yield = heavy.Properties.CreatePropertyInstance("CutYieldByWt");
            IAfamPropertyInstance density = heavy.Properties.CreatePropertyInstance("StdLiquidDensity");
            IAfamPropertyInstance sulfur = heavy.Properties.CreatePropertyInstance("SulfurByWt");
            double[] percents = { 5, 50, 95 };
            // Take keeps the first tbpPoints percents, so 2 drops the 95 % point.
            IAfamPropertyInstance[] tbp = percents.Take(tbpPoints).Select(p =>
            {
                IAfamPropertyInstance instance = heavy.Properties.CreatePropertyInstance("Distillation Mass @ X Pct");
                instance.Parameter.ValueSI = p;
                instance.Method = "TBP";
                return instance;
            }).ToArray();
            string[] names = { "LtNaphtha", "Kero", "Gasoil", "Resid" };
            double[] lower = { 30, 160, 250, 370 }, upper = { 160, 250, 370, 850 }, densities = { 715, 800, 860, 965 }, sulfurs = { 0.01, 0.15, 0.8, 2.5 };
            // Each stream's TBP points lie within its own lower and upper temperatures.
            double[][] temperatures = { new double[] { 45, 100, 155 }, new double[] { 170, 205, 245 }, new double[] { 260, 310, 365 }, new double[] { 390, 520, 780 } };
            for (int k = 0; k < names.Length; k++)
            {
                IAfamCutDescription stream = heavy.Cuts.CreateCut();
                stream.Name = names[k];
                stream.LowerTemperature.ValueSI = lower[k];
                stream.UpperTemperature.ValueSI = upper[k];
                heavy.CreateAt(stream, yield).ValueSI = StreamYields[k];
                heavy.CreateAt(stream, density).ValueSI = densities[k];
                heavy.CreateAt(stream, sulfur).ValueSI = sulfurs[k];
                for (int j = 0; j < tbp.Length; j++)
                    heavy.CreateAt(stream, tbp[j]).ValueSI = temperatures[k][j];
            }

            IAfamPropertiesForCutsTable light = assay.BackBlend.LightStreamRaw;
            IAfamCutDescription gas = light.Cuts.CreateCut();
            gas.Name = "Gas";
            gas.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
            gas.UpperTemperature.ValueSI = 30;
            light.CreateAt(gas, light.Properties.CreatePropertyInstance("CutYieldByWt")).ValueSI = 2;
            // The composition adds to 100: 10 + 40 + 50.
            foreach (var component in new[] { ("ETHANE", 10.0), ("PROPANE", 40.0), ("ISOBUTANE", 50.0) })
            {
                IAfamPropertyInstance composition = light.Properties.CreatePropertyInstance("MassComposition");
                // The component is named in the parameter's string value, one instance per
                // component.
                composition.Parameter.StringValue = component.Item1;
                light.CreateAt(gas, composition).ValueSI = component.Item2;
            }
            return assay;
        }

        // The back-blend of the streams (Characterize -> SolveBlend -> CalculateBlendData, BackblendPure,
        // CharacterizeBBAssay): micro-cut yields make the whole, the light stream's yield is in the light-end
        // micro-cut, the light naphtha's range holds about its yield, the density lies within the streams', the whole
        // crude's sulfur is about the streams' mass average (1.2 %; a little above it, the back-blend reads the
        // micro-cuts off a curve through the streams' values without matching them) and the stream table holds each
        // stream's own yield. Characterized again, or blended again by the engine, the assay comes out the same.
        [Fact]
        public void BackBlendOfHeavyAndLightStreamsKeepsTheirYields()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = BackBlendAssay(afamCase);
            // Characterized twice and then blended again by the engine; every run must give the
            // first run's yields.
            Func<bool>[] characterizations = { assay.Characterize, assay.Characterize, () => EngineOf(afamCase).SolveBlend(assay) };
            double[] first = null;

            foreach (Func<bool> characterize in characterizations)
            {
                Assert.True(characterize(), string.Join("\n", assay.Errors));

                double[] yields = MicroCutValues(assay, "CutYieldByWt");
                first = first ?? yields;
                Assert.Equal(first, yields);
                Assert.Equal(100, yields.Sum(), 3);
                // The gas stream's 2 % sits in micro-cut 0.
                Assert.Equal(2, yields[0], 3);
                // Light naphtha spans 30 to 160 with 18 %, so its recut must be about 18.
                Assert.InRange(assay.CutProperty(assay.CreatePropertyInstance("CutYieldByWt"), 30, 160).ValueSI, 17, 19);
                Assert.InRange(Whole(assay, "StdLiquidDensity"), 715, 965);
                // Mass average: 18·0.01 + 14·0.15 + 28·0.8 + 38·2.5 = 119.68 over 100, about 1.2.
                // The gas carries no sulfur.
                Assert.InRange(Whole(assay, "SulfurByWt"), 1.0, 1.5);
                IAfamPropertiesForCutsTable streams = assay.BackBlend.HeavyStreamTable;
                IAfamPropertyInstance streamYield = streams.Properties.PropertyInstancesForProperty("CutYieldByWt").First();
                for (int k = 0; k < StreamYields.Length; k++)
                    Assert.InRange(streams[streams.Cuts[k], streamYield].ValueSI, StreamYields[k] - 1, StreamYields[k] + 1);
            }
        }

        // Error paths, found by the input validation before the blend: a heavy stream needs three TBP points, and
        // the light and heavy streams one yield basis.
        [Theory]
        [InlineData(2, false, "No valid distillation value available for backblend component")]
        [InlineData(3, true, "Please use matching CutYield(Wt or Vol) property types in Light and Heavy Input")]
        public void BackBlendInputErrorsStopTheBlend(int tbpPoints, bool lightByVolume, string error)
        {
            IAfamAssay assay = BackBlendAssay(EngineHost.StartCase(), tbpPoints);
            if (lightByVolume)
                assay.BackBlend.LightStreamRaw.Properties.CreatePropertyInstance("CutYieldByVol");

            Assert.False(assay.Characterize());

            Assert.Contains(assay.Errors, e => e.StartsWith("Error@") && e.Contains(error));
        }

        // Characterization shifts the micro-cut sulfur to the measured bulk (ShiftBulkPropertyAssay ->
        // ShiftOneProperty) when the bulk is to be adjusted (the default), and leaves it to the cut data when skipped.
        [Theory]
        [InlineData(BulkOption.Adjust, true)]
        [InlineData(BulkOption.Skip, false)]
        public void BulkSulfurIsMatchedWhenAdjusted(BulkOption option, bool matched)
        {
            IAfamAssay assay = EngineHost.CrudeAssay();
            SetBulk(assay, "SulfurByWt", 2.0);
            assay.PropertyBulkOptions.PropertyOptions["SulfurByWt"] = option;

            Assert.True(assay.Characterize());

            double sulfur = Whole(assay, "SulfurByWt");
            if (matched)
                Assert.Equal(2.0, sulfur, 3);
            else
                Assert.InRange(sulfur, 1.0, 1.9);
        }

        // Asked by the host on a characterized assay (ShiftSingleProperty): the micro-cut sulfur is shifted to the
        // bulk when the property's bulk is to be adjusted; otherwise nothing is shifted.
        [Theory]
        [InlineData(BulkOption.Adjust, true)]
        [InlineData(BulkOption.Skip, false)]
        public void SinglePropertyIsShiftedToItsBulkWhenAdjusted(BulkOption option, bool shifted)
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            SetBulk(assay, "SulfurByWt", 2.0);
            // The first characterization skips the bulk, so any shift below comes from the call
            // alone.
            assay.PropertyBulkOptions.PropertyOptions["SulfurByWt"] = BulkOption.Skip;
            Assert.True(assay.Characterize());
            double before = Whole(assay, "SulfurByWt");
            assay.PropertyBulkOptions.PropertyOptions["SulfurByWt"] = option;

            Assert.Equal(shifted, EngineOf(afamCase).ShiftSingleProperty(assay, "SulfurByWt"));

            Assert.Equal(shifted ? 2.0 : before, Whole(assay, "SulfurByWt"), 3);
        }

        // A GC shift of one property (GCModifiedPropertyCalculation): a micro-cut without a GC value keeps its own
        // value, and the later GC values go to their own micro-cuts.
        [Fact]
        public void GcShiftLeavesAMicroCutWithoutGcValue()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            Assert.True(assay.Characterize());
            IAfamPropertyInstance sulfur = assay.MicroCuts.Properties.PropertyInstancesForProperty("SulfurByWt").First();
            double[] before = MicroCutValues(assay, "SulfurByWt");

            // The middle GC value is empty. The values land on micro-cuts 1 to 3, hence
            // Skip(1).Take(3) below.
            EngineOf(afamCase).GCModifiedPropertyCalculation(assay, sulfur, new List<double> { 1, 1, 1 }, new List<double> { 1, 1, 1 }, new List<double> { 0.5, EngineHost.FEMPTY, 0.7 });

            Assert.Equal(new[] { 0.5, before[2], 0.7 }, MicroCutValues(assay, "SulfurByWt").Skip(1).Take(3));
        }

        // Paraffins, naphthenes and aromatics given by cut are shifted onto the micro-cuts by least squares
        // (DoShiftPNA -> DoShifting over the AMOS solver): each cut recuts to its measured PNA.
        [Fact]
        public void PnaOfTheCutsIsMatchedByTheMicroCuts()
        {
            IAfamAssay assay = EngineHost.CrudeAssay();
            IAfamPropertiesForCutsTable table = assay.namedRawDataCuts["Cuts"];
            double[] paraffins = { 70, 55, 45, 35 }, naphthenes = { 25, 30, 30, 30 };
            var pna = new[] { "ParaffinsByWt", "NaphthenesByWt", "AromByWt" }.Select(p => table.Properties.CreatePropertyInstance(p)).ToArray();
            // The first four cuts other than the whole crude.
            List<IAfamCutDescription> cuts = table.Cuts.Cuts.Where(c => c.LowerTemperature.ValueSI != AFAMPreDefineValue.IBP || c.UpperTemperature.ValueSI != AFAMPreDefineValue.FBP).Take(4).ToList();
            for (int i = 0; i < cuts.Count; i++)
            {
                table.CreateAt(cuts[i], pna[0]).ValueSI = paraffins[i];
                table.CreateAt(cuts[i], pna[1]).ValueSI = naphthenes[i];
                // Aromatics make up the rest to 100, e.g. 70 and 25 give 5.
                table.CreateAt(cuts[i], pna[2]).ValueSI = 100 - paraffins[i] - naphthenes[i];
            }

            Assert.True(assay.Characterize());

            for (int i = 0; i < cuts.Count; i++)
            {
                // Precision 0 compares the values rounded to whole percent.
                Assert.Equal(paraffins[i], assay.CutProperty(assay.CreatePropertyInstance("ParaffinsByWt"), cuts[i]).ValueSI, 0);
                Assert.Equal(naphthenes[i], assay.CutProperty(assay.CreatePropertyInstance("NaphthenesByWt"), cuts[i]).ValueSI, 0);
            }
        }

        // PNA by weight are converted to volume on the micro-cuts (ConvertPNABase): a light cut of paraffins alone
        // gives micro-cuts of paraffins alone by volume too.
        [Fact]
        public void PureParaffinCutIsPureByVolumeInTheMicroCuts()
        {
            IAfamAssay assay = EngineHost.CrudeAssay();
            IAfamPropertiesForCutsTable table = assay.namedRawDataCuts["Cuts"];
            // The first cut starting at IBP that is not the whole crude.
            IAfamCutDescription light = table.Cuts.Cuts.First(c => c.LowerTemperature.ValueSI == AFAMPreDefineValue.IBP && c.UpperTemperature.ValueSI != AFAMPreDefineValue.FBP);
            string[] names = { "ParaffinsByWt", "NaphthenesByWt", "AromByWt" };
            double[] pna = { 100, 0, 0 };
            for (int i = 0; i < names.Length; i++)
                table.CreateAt(light, table.Properties.CreatePropertyInstance(names[i])).ValueSI = pna[i];

            Assert.True(assay.Characterize());

            IAfamPropertiesForCutsTable micro = assay.MicroCuts;
            IAfamPropertyInstance byWt = micro.Properties.PropertyInstancesForProperty("ParaffinsByWt").First(), byVol = micro.Properties.PropertyInstancesForProperty("ParaffinsByVol").First();
            // Only micro-cuts over 99.9 % paraffins by weight are checked.
            List<IAfamCutDescription> pure = micro.Cuts.Cuts.Where(c => micro[c, byWt].ValueSI > 99.9).ToList();
            Assert.NotEmpty(pure);
            Assert.All(pure, c => Assert.Equal(100, micro[c, byVol].ValueSI, 6));
        }

        // A whole-crude PNA alone, with the default PONA option: the characterized whole crude matches it.
        [Fact]
        public void BulkPnaIsMatchedByTheWholeCrude()
        {
            IAfamAssay assay = EngineHost.CrudeAssay();
            IAfamPropertiesForCutsTable table = assay.namedRawDataCuts["Cuts"];
            IAfamCutDescription crude = table.Cuts.Cuts.First(c => c.LowerTemperature.ValueSI == AFAMPreDefineValue.IBP && c.UpperTemperature.ValueSI == AFAMPreDefineValue.FBP);
            string[] names = { "ParaffinsByWt", "NaphthenesByWt", "AromByWt" };
            double[] pna = { 40, 32, 28 };
            for (int i = 0; i < names.Length; i++)
                table.CreateAt(crude, table.Properties.CreatePropertyInstance(names[i])).ValueSI = pna[i];

            Assert.True(assay.Characterize());

            // Compared after rounding to 0.1.
            Assert.Equal(pna, names.Select(n => Math.Round(Whole(assay, n), 1)));
        }

        // The micro-cut densities are fitted to the cut densities by least squares (DoShiftMatchInput over the AMOS
        // solver) and the bulk density is then matched (ShiftBulkDensity): each cut recuts to its measured density and
        // the whole crude to its bulk, here set apart from the cuts' own mean.
        [Fact]
        public void MicroCutDensitiesMatchTheCutsAndTheBulk()
        {
            IAfamAssay assay = EngineHost.CrudeAssay();
            SetBulk(assay, "StdLiquidDensity", 880);

            Assert.True(assay.Characterize());

            Assert.Equal(880, Whole(assay, "StdLiquidDensity"), 0);
            IAfamPropertyInstance density = assay.CreatePropertyInstance("StdLiquidDensity");
            // The first and last cuts are left out; only the inner cuts are held to 2 %.
            for (int i = 1; i < EngineHost.CutYields.Length - 1; i++)
            {
                double recut = assay.CutProperty(density, EngineHost.CutLower[i], EngineHost.CutUpper[i]).ValueSI;
                Assert.InRange(recut, EngineHost.CutDensities[i] * 0.98, EngineHost.CutDensities[i] * 1.02);
            }
        }

        // The TBP curve redistributed towards heavier or lighter (AdjustTBPCurve on the yields by mole,
        // AdjustTBPCurve2 on the whole crude's TBP): the yields still make the whole, and the whole crude's mid-boiling
        // point moves the way asked.
        [Theory]
        [InlineData(1, true)]
        [InlineData(1, false)]
        [InlineData(2, true)]
        [InlineData(2, false)]
        public void AdjustedTbpCurveKeepsTheWholeAndMovesTheMidPoint(int method, bool heavier)
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            Assert.True(assay.Characterize());
            // The 50 % TBP point stands for the mid-boiling point.
            double before = Whole(assay, "Distillation Mass @ X Pct", 50);

            if (method == 1)
                EngineOf(afamCase).AdjustTBPCurve(assay, 10, 0.5, heavier);
            else
                EngineOf(afamCase).AdjustTBPCurve2(assay, 10, 0.5, heavier);

            Assert.Equal(100, MicroCutValues(assay, "CutYieldByWt").Sum(), 3);
            Assert.Equal(100, MicroCutValues(assay, "CutYieldByVol").Sum(), 3);
            // The sign of the change must match the direction asked.
            Assert.Equal(heavier ? 1 : -1, Math.Sign(Whole(assay, "Distillation Mass @ X Pct", 50) - before));
        }

        // A flash analysis reconciled with the assay (FlashAssay). A bulk density alone: the TBP curve is shifted by
        // least squares (DoShiftDistillation over AMOS, AdjustTBPCurve2) and the whole crude's density comes nearer the
        // flash's. With a TBP: the assay is characterized again on the flash TBP (heavier here) and its own TBP input is
        // restored. Either way the yields keep the mass balance.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FlashAnalysisIsReconciledWithTheAssay(bool withTbp)
        {
            const double FlashDensity = 900;
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            Assert.True(assay.Characterize());
            double midBefore = Whole(assay, "Distillation Mass @ X Pct", 50), densityBefore = Whole(assay, "StdLiquidDensity");
            IAfamPropertiesForCutsTable bulk = assay.FlashAssay.BulkTable;
            bulk.CreateAt(EngineHost.WholeCrude(bulk), bulk.Properties.CreatePropertyInstance("StdLiquidDensity")).ValueSI = FlashDensity;
            IAfamPropertiesForCutsTable tbp = assay.FlashAssay.DistillationTable;
            IAfamCutDescription crude = EngineHost.WholeCrude(tbp);
            for (int i = 0; withTbp && i < EngineHost.TbpPercents.Length; i++)
            {
                IAfamPropertyInstance point = tbp.Properties.CreatePropertyInstance("Distillation Mass @ X Pct");
                point.Parameter.ValueSI = EngineHost.TbpPercents[i];
                point.Method = "TBP";
                // The flash TBP lies 40 above the assay's own points, so it is heavier.
                tbp.CreateAt(crude, point).ValueSI = EngineHost.TbpTemperatures[i] + 40;
            }

            EngineOf(afamCase).FlashAssay(assay);

            Assert.Equal(100, MicroCutValues(assay, "CutYieldByWt").Sum(), 3);
            Assert.True(Whole(assay, "Distillation Mass @ X Pct", 50) > midBefore);
            if (withTbp)
                Assert.Equal(EngineHost.TbpTemperatures, assay.DistillationData.ValuesForCut(assay.DistillationData.Cuts.Cuts.First()).Select(v => v.Value.ValueSI));
            else
                Assert.True(Math.Abs(Whole(assay, "StdLiquidDensity") - FlashDensity) < Math.Abs(densityBefore - FlashDensity));
        }

        // Rule: with a TBP the flash's bulk values become the whole crude's input and the assay characterized again
        // matches them.
        [Fact]
        public void FlashBulkValuesStayInTheInputOfTheNewCharacterization()
        {
            // 1.5 times the crude's sulfur, so the flash value differs from the input.
            const double FlashSulfur = EngineHost.CrudeSulfur * 1.5;
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            Assert.True(assay.Characterize());
            IAfamPropertiesForCutsTable bulk = assay.FlashAssay.BulkTable;
            bulk.CreateAt(EngineHost.WholeCrude(bulk), bulk.Properties.CreatePropertyInstance("SulfurByWt")).ValueSI = FlashSulfur;
            IAfamPropertiesForCutsTable tbp = assay.FlashAssay.DistillationTable;
            IAfamCutDescription crude = EngineHost.WholeCrude(tbp);
            for (int i = 0; i < EngineHost.TbpPercents.Length; i++)
            {
                IAfamPropertyInstance point = tbp.Properties.CreatePropertyInstance("Distillation Mass @ X Pct");
                point.Parameter.ValueSI = EngineHost.TbpPercents[i];
                point.Method = "TBP";
                tbp.CreateAt(crude, point).ValueSI = EngineHost.TbpTemperatures[i];
            }

            EngineOf(afamCase).FlashAssay(assay);

            // The flash value becomes the bulk input (6 digits), and the recut whole crude matches
            // it to 2 digits.
            Assert.Equal(FlashSulfur, assay.BulkProperty(assay.CreatePropertyInstance("SulfurByWt")).ValueSI, 6);
            Assert.Equal(FlashSulfur, Whole(assay, "SulfurByWt"), 2);
        }

        // Rule: without flash data the assay is left as it is.
        [Fact]
        public void FlashWithoutDataLeavesTheAssay()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            Assert.True(assay.Characterize());
            double[] yields = MicroCutValues(assay, "CutYieldByWt");

            // Nothing has been entered in the flash tables.
            EngineOf(afamCase).FlashAssay(assay);

            Assert.Equal(yields, MicroCutValues(assay, "CutYieldByWt"));
        }
    }
}
