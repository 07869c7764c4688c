using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex;
using BelneLia.TorroRex.Infrastructure;
using Unity;
using Xunit;
using Engine = BelneLia.TorroRex.PropCalculatorWrapper.PropCalculatorWrapper;

namespace PropCalculatorWrapper.Tests
{
    /// <summary>
    /// RefSYS tables, composition conversions, the hide-raw-data calculator and naphtha GC components
    /// through the engine the case manager's container holds, on the made-up crude of EngineHost; then the rules
    /// and error paths they rest on. Temperatures in C unless said, yields and compositions in %.
    /// </summary>
    public class RefsysGcTests
    {
        /// <summary>Upper temperatures of the RefSYS cuts the host asks for (the last one ends at the FBP).</summary>
        private static readonly double[] RefsysUppers = { 100, 200, 300, 400, 500, 600, AFAMPreDefineValue.FBP };

        private static Engine EngineOf(AfamCase afamCase)
        {
            return (Engine)afamCase.Manager.Container.Resolve<IAfamCalculateAssay>();
        }

        private static void AddRefsysCuts(IAfamAssay assay, double[] uppers)
        {
            // Each cut starts where the last one ended, the first at the IBP, so the cuts are
            // contiguous. They are named after their upper bound, such as "R100".
            double lower = AFAMPreDefineValue.IBP;
            foreach (double upper in uppers)
            {
                IAfamCutDescription cut = assay.RefSYSPropertyTable.Cuts.CreateCut();
                cut.Name = "R" + upper;
                cut.LowerTemperature.ValueSI = lower;
                cut.UpperTemperature.ValueSI = upper;
                lower = upper;
            }
        }

        /// <summary>
        /// A fluid package of the case with a hypothetical component for each RefSYS cut (IBP to the first upper
        /// temperature, and so on), given to the assay as the HYSYS host does.
        /// </summary>
        private static void AddFluidPackage(AfamCase afamCase, IAfamAssay assay, double[] uppers)
        {
            IAfamAssayRefsys fluidPackage = afamCase.CreateFluidPackage("FP-1");
            double lower = AFAMPreDefineValue.IBP;
            foreach (double upper in uppers)
            {
                // The fourth argument names the hypothetical. The RefSYS table names its cuts
                // after it, so uppers {150, 350, 800} give cuts NBP_150*, NBP_350* and NBP_800*.
                fluidPackage.AddComponent("NBP_" + upper, lower, upper, "NBP_" + upper + "*", true);
                lower = upper;
            }
            assay.RefsysFluidPkg = fluidPackage;
        }

        private static bool HasValue(IAfamPropertyValue value)
        {
            // A value counts as missing when it is null, typed Empty, or holds the FEMPTY marker.
            return value != null && value.VType != AfamValueType.Empty && value.ValueSI != EngineHost.FEMPTY;
        }

        /// <summary>Lumps of GC components the engine adds beside the components (AfamCalculateNaphthaGCcomponents.PopulateGCLump).</summary>
        private static readonly string[] GCLumps =
        {
            "TOTAL-BUTANES", "C5-PARAFFINS", "C5-ISOPARAFFINS", "TOTAL-PENTANES", "C6-ISOPARAFFINS", "MULTI-BRANCH-BUTANES",
            "SINGLE-BRANCH-PENTANES", "C6-PARAFFINS", "C6-NAPHTHENES", "C7-NPARAFFINS", "C7-ISOPARAFFINS",
            "MULTI-BRANCH-7-CARBON-PARAFFINS", "SINGLE-BRANCH-7-CARBON-PARAFFINS", "C7-PARAFFINS", "C7-NAPHTHENES",
            "BRANCHED-7-CARBON-CYCLOPENTANES", "C8-NPARAFFINS", "C8-ISOPARAFFINS", "C8-PARAFFINS", "C8-NAPHTHENES",
            "8-CARBON-AROMATICS", "C9-NPARAFFINS", "C9-PARAFFINS", "C9-NAPHTHENES", "C10-NPARAFFINS", "C10-PARAFFINS",
            "C10-NAPHTHENES", "11-CARBON-NAPHTHENES"
        };

        /// <summary>Upper end (C) of the naphtha GC: the boiling point of the heaviest carbon-number lump plus 1.</summary>
        private const double GCRangeEnd = 269.33;

        /// <summary>The crude with whole-crude GC input by mass (%).</summary>
        private static IAfamAssay CrudeWithGC(AfamCase afamCase, params (string Name, double Percent)[] gc)
        {
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            IAfamPropertiesForCutsTable components = assay.ComponentData;
            IAfamCutDescription crude = EngineHost.WholeCrude(components);
            foreach (var c in gc)
            {
                // One MassComposition column per component, told apart by its parameter string.
                // Each value sits in the whole-crude row.
                IAfamPropertyInstance column = components.Properties.CreatePropertyInstance("MassComposition");
                column.Parameter.StringValue = c.Name;
                components.CreateAt(crude, column).ValueSI = c.Percent;
            }
            return assay;
        }

        /// <summary>The amount (% of the crude) of a GC component or lump: its share of each micro-cut times the cut's yield.</summary>
        private static double MassInCrude(IAfamAssay assay, Engine engine, string component)
        {
            double[] yields = engine.GetAfamProps(assay.MicroCuts, "CutYieldByWt");
            // First throws when the micro-cuts have no column for the component.
            IAfamPropertyInstance column = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition").First(p => p.Parameter.StringValue == component);
            IAfamCutDescription[] cuts = assay.MicroCuts.Cuts.Cuts.ToArray();
            // The share is a fraction of the cut and the yield is % of the crude. A share of 0.2
            // in a cut of 2.5 % gives 0.5 %. Cuts without a value add nothing.
            return Enumerable.Range(0, cuts.Length).Where(i => HasValue(assay.MicroCuts[cuts[i], column])).Sum(i => assay.MicroCuts[cuts[i], column].ValueSI * yields[i]);
        }

        // Mole fractions to weight fractions and back, and volume fractions to mole fractions: a pure component
        // takes its molecular weight and density from the component list, a hypothetical ("*") its estimates from its
        // boiling point (K); the fractions are x M / sum(x M), and w / M, v rho / M normalized.
        [Fact]
        public void CompositionsConvertAndConvertBack()
        {
            Engine engine = EngineOf(EngineHost.StartCase());
            // Boiling points in K.
            var boiling = new Dictionary<string, double> { { "N-HEXANE", 341.9 }, { "BENZENE", 353.2 }, { "NBP_180*", 453.15 } };
            var moles = new Dictionary<string, double> { { "N-HEXANE", 0.5 }, { "BENZENE", 0.3 }, { "NBP_180*", 0.2 } };
            // Passed as null; the engine fills them, as the asserts below read.
            Dictionary<string, double> mw = null, density = null;

            Dictionary<string, double> weights = engine.ConvertMoltoWt(boiling, ref mw, moles, ref density);

            Assert.Equal(86.177, mw["N-HEXANE"], 6);
            Assert.Equal(883.5, density["BENZENE"], 6);
            Assert.InRange(mw["NBP_180*"], 100, 200);
            // For example, N-HEXANE: 0.5 × 86.177 = 43.09 of the total x M.
            double total = moles.Sum(m => m.Value * mw[m.Key]);
            foreach (var m in moles)
                Assert.Equal(m.Value * mw[m.Key] / total, weights[m.Key], 12);

            // The dictionaries filled by the first call are passed on, so the round trip uses the
            // same molecular weights and densities.
            Dictionary<string, double> mw2 = mw, density2 = density;
            Dictionary<string, double> back = engine.ConvertWtToMolDic(boiling, ref mw2, weights, ref density2);
            foreach (var m in moles)
                Assert.Equal(m.Value, back[m.Key], 12);

            // Volume fraction = x M / rho normalized. Converting it back must give the mole
            // fractions again.
            double volume = moles.Sum(m => m.Value * mw[m.Key] / density[m.Key]);
            var volumes = moles.ToDictionary(m => m.Key, m => m.Value * mw[m.Key] / density[m.Key] / volume);
            Dictionary<string, double> mw3 = null, density3 = null;
            Dictionary<string, double> fromVolume = engine.ConvertVolToMolDic(boiling, ref mw3, volumes, ref density3);
            foreach (var m in moles)
                Assert.Equal(m.Value, fromVolume[m.Key], 10);
        }

        // A GC read from RefSYS CSV text (ConvertMoltoWt of the text: header rows, a "cpt" row naming the columns,
        // a row a component, mole %) gives the weight fractions the dictionaries give.
        [Fact]
        public void CsvMoleCompositionConvertsAsDictionaries()
        {
            Engine engine = EngineOf(EngineHost.StartCase());
            // Header rows come first, then the "cpt" row naming the columns. Compositions are in
            // mole %, so the dictionaries below also use 50/30/20.
            string csv = "Name,GC\nDescription,made up\ncpt,Boiling Temperature,Composition\nN-HEXANE,341.9,50\nBENZENE,353.2,30\nNBP_180*,453.15,20";
            var boiling = new Dictionary<string, double> { { "N-HEXANE", 341.9 }, { "BENZENE", 353.2 }, { "NBP_180*", 453.15 } };
            var moles = new Dictionary<string, double> { { "N-HEXANE", 50 }, { "BENZENE", 30 }, { "NBP_180*", 20 } };
            Dictionary<string, double> mw = null, density = null;

            Dictionary<string, double> fromCsv = engine.ConvertMoltoWt(csv);

            Dictionary<string, double> expected = engine.ConvertMoltoWt(boiling, ref mw, moles, ref density);
            Assert.Equal(expected.Keys, fromCsv.Keys);
            foreach (var w in expected)
                Assert.Equal(w.Value, fromCsv[w.Key], 12);
            // With no Boiling Temperature column, there is no result.
            Assert.Null(engine.ConvertMoltoWt("cpt,Composition\nN-HEXANE,50"));
        }

        // A blank line between the rows of the CSV text is passed over: the rows after it are read all the same.
        [Fact]
        public void CsvBlankLineBetweenRowsIsSkipped()
        {
            Engine engine = EngineOf(EngineHost.StartCase());
            string csv = "cpt,Boiling Temperature,Composition\nN-HEXANE,341.9,50\nBENZENE,353.2,30\nNBP_180*,453.15,20";

            // The two dictionaries are compared by keys and values.
            Assert.Equal(engine.ConvertMoltoWt(csv), engine.ConvertMoltoWt(csv.Replace("\nBENZENE", "\n\nBENZENE")));
        }

        // A given molecular weight or density is kept, an FEMPTY one is estimated; a component the list does not
        // know and that is not hypothetical has no molecular weight, so the conversion leaves it out.
        [Fact]
        public void ConversionKeepsGivenValuesAndSkipsUnknownComponent()
        {
            Engine engine = EngineOf(EngineHost.StartCase());
            var boiling = new Dictionary<string, double> { { "TOLUENE", 383.8 }, { "NBP_150*", 423.15 } };
            var weights = new Dictionary<string, double> { { "TOLUENE", 0.4 }, { "NBP_150*", 0.6 } };
            // The FEMPTY entries are estimated; the given values are kept as they are.
            var mw = new Dictionary<string, double> { { "TOLUENE", 100.0 }, { "NBP_150*", EngineHost.FEMPTY } };
            var density = new Dictionary<string, double> { { "TOLUENE", EngineHost.FEMPTY }, { "NBP_150*", 760.0 } };

            Dictionary<string, double> moles = engine.ConvertWtToMolDic(boiling, ref mw, weights, ref density);

            Assert.Equal(100.0, mw["TOLUENE"]);
            Assert.Equal(870.9, density["TOLUENE"], 6);
            Assert.Equal(760.0, density["NBP_150*"]);
            // The estimate takes the boiling point in K and the given density 760.
            Assert.Equal(engine.PC_mw(423.15, 760.0, 0), mw["NBP_150*"], 10);
            // Mole fraction = (0.4/100) / (0.4/100 + 0.6/M), with M the estimated molecular
            // weight.
            Assert.Equal(0.4 / 100.0 / (0.4 / 100.0 + 0.6 / mw["NBP_150*"]), moles["TOLUENE"], 12);

            var unknown = new Dictionary<string, double> { { "NO-SUCH-COMPONENT", 1.0 } };
            Dictionary<string, double> mw2 = null, density2 = null;
            // No "*" and not in the component list, so the component has no molecular weight and
            // drops out.
            Assert.Empty(engine.ConvertMoltoWt(unknown, ref mw2, unknown, ref density2));
        }

        // The RefSYS table as the HYSYS host asks for it (IAfamAssay.ReCutRefSYSPropertyTable): each cut of the
        // table holds the engine's recut of the micro-cuts, each RefSYS id and name points at the column of its
        // property, and the sulfur of the cuts weighted by their yields is the crude's.
        [Fact]
        public void RefsysTableHoldsRecutOfMicroCuts()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            Assert.True(assay.Characterize());
            AddFluidPackage(afamCase, assay, RefsysUppers);

            assay.ReCutRefSYSPropertyTable();

            IAfamPropertiesForCutsTable table = assay.RefSYSPropertyTable;
            Assert.Equal("MolecularWeight", assay.RefsysPropIDs[1].Property.Name);
            Assert.Equal("StdLiquidDensity", assay.RefsysPropNames["Standard Liquid Density"].Property.Name);
            // An id and a name lead to the same column object, not a copy.
            Assert.Same(assay.RefsysPropIDs[21], assay.RefsysPropNames["SulfurByWt"]);
            foreach (var id in assay.RefsysPropIDs)
                Assert.Contains(id.Value, table.Properties.PropertyInstances);

            IAfamPropertyInstance sulfur = assay.RefsysPropNames["SulfurByWt"];
            IAfamPropertyInstance yield = assay.CreatePropertyInstance("CutYieldByWt");
            double sum = 0, yields = 0;
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                double s = table[cut, sulfur].ValueSI, y = assay.CutProperty(yield, cut).ValueSI;
                Assert.Equal(assay.CutProperty(sulfur, cut).ValueSI, s, 6);
                sum += s * y;
                yields += y;
            }
            // The RefSYS cuts cover IBP to FBP, so their yields add up to 100.
            Assert.Equal(100, yields, 3);
            // The sulfur weighted by yield over the cuts gives back the crude's bulk sulfur, to 2
            // decimals.
            Assert.Equal(EngineHost.CrudeSulfur, sum / yields, 2);
        }

        // Rules: no assay, no table (-1); a RefSYS property without data in the assay leaves no column and no id;
        // the metals and basic nitrogen are shown in ppm; the user's last boiling point is put back after the recut.
        [Fact]
        public void RefsysTableDropsEmptyColumnsAndKeepsLastCut()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            Assert.True(assay.Characterize());
            // The last upper is 800, not FBP. The recut must keep it (checked below).
            AddFluidPackage(afamCase, assay, new[] { 150, 350, 800.0 });

            // A null assay returns -1 rather than throwing.
            Assert.Equal(-1, EngineOf(afamCase).ReCutRefSYSTable(null));
            assay.ReCutRefSYSPropertyTable();

            IAfamPropertiesForCutsTable table = assay.RefSYSPropertyTable;
            Assert.Equal(new[] { "NBP_150*", "NBP_350*", "NBP_800*" }, table.Cuts.Cuts.Select(c => c.Name));
            Assert.Equal(800.0, table.Cuts.Cuts.Last().UpperTemperature.ValueSI);
            Assert.Empty(table.Properties.PropertyInstancesForProperty("MONLeaded"));
            Assert.False(assay.RefsysPropIDs.ContainsKey(5));
            Assert.False(assay.RefsysPropNames.ContainsKey("MONLeaded"));
            foreach (IAfamPropertyInstance column in table.Properties.PropertyInstances)
                Assert.Contains(table.Cuts.Cuts, cut => HasValue(table[cut, column]));
            foreach (IAfamPropertyInstance copper in table.Properties.PropertyInstancesForProperty("CopperByWt"))
                Assert.Equal("ppm", copper.UnitValue.Name);
        }

        // A RefSYS table read from CSV taken over as it is (RecutOverWrite): the values go to the RefSYS cut
        // with the same upper temperature, whatever the order of the CSV's cuts; each property is mapped to its id.
        [Fact]
        public void RecutOverWriteTakesCsvTableByCutTemperature()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = afamCase.CreateAssay("RefSYS CSV");
            assay.OverWriteType = 1;
            AddRefsysCuts(assay, RefsysUppers);
            IAfamPropertiesForCutsTable csv = assay.CreatePropertiesForCutsTable("CSV");
            IAfamPropertyInstance density = csv.Properties.CreatePropertyInstance("StdLiquidDensity");
            IAfamPropertyInstance sulfur = csv.Properties.CreatePropertyInstance("SulfurByWt");
            // This column is left empty on purpose. It must not show up in the RefSYS table or
            // under an id.
            csv.Properties.CreatePropertyInstance("NitrogenByWt");
            // The CSV cuts are made in reverse order, so a match by position would fail. Only a
            // match by upper temperature puts, say, density 940 (i = 6) in the last cut.
            for (int i = RefsysUppers.Length - 1; i >= 0; i--)
            {
                IAfamCutDescription cut = csv.Cuts.CreateCut();
                cut.Name = "csv" + i;
                cut.LowerTemperature.ValueSI = i == 0 ? AFAMPreDefineValue.IBP : RefsysUppers[i - 1];
                cut.UpperTemperature.ValueSI = RefsysUppers[i];
                csv.CreateAt(cut, density).ValueSI = 700 + 40 * i;
                csv.CreateAt(cut, sulfur).ValueSI = 0.1 + 0.5 * i;
            }

            EngineOf(afamCase).RecutOverWrite(assay, csv);

            IAfamPropertiesForCutsTable table = assay.RefSYSPropertyTable;
            IAfamPropertyInstance refsysDensity = assay.RefsysPropIDs[2], refsysSulfur = assay.RefsysPropNames["SulfurByWt"];
            Assert.Equal("StdLiquidDensity", refsysDensity.Property.Name);
            for (int i = 0; i < RefsysUppers.Length; i++)
            {
                IAfamCutDescription cut = table.Cuts.Cuts.ElementAt(i);
                Assert.Equal(700 + 40 * i, table[cut, refsysDensity].ValueSI);
                // 0.1 + 0.5 i is not exact in binary, so a tolerance is used. The densities are
                // whole numbers and compared exactly.
                Assert.Equal(0.1 + 0.5 * i, table[cut, refsysSulfur].ValueSI, 12);
            }
            Assert.Empty(table.Properties.PropertyInstancesForProperty("NitrogenByWt"));
            Assert.False(assay.RefsysPropIDs.ContainsKey(20));
        }

        // The hide-raw-data preparation of a characterized assay: each micro-cut gets a molecular weight, its
        // mole yield is its mass yield over that weight, normalized to 100, and the IBP and FBP are the recut 0 and
        // 100 % points; mole and volume composition columns stand beside each mass composition one.
        [Fact]
        public void HideRawDataPreparesMolesFromMassYields()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            Assert.True(assay.Characterize());
            Engine engine = EngineOf(afamCase);

            engine.PrepareChevronForHideRawData(assay);

            double[] wt = engine.GetAfamProps(assay.MicroCuts, "CutYieldByWt");
            double[] mw = engine.GetAfamProps(assay.MicroCuts, "MolecularWeight");
            double[] mol = engine.GetAfamProps(assay.MicroCuts, "CutYieldByMol");
            // Mole yield = (w/M) / sum(w/M) × 100. With yields 60 and 40 and weights 100 and 200,
            // that is 0.6/0.8 → 75 and 0.2/0.8 → 25.
            double total = wt.Zip(mw, (w, m) => w / m).Sum();
            for (int i = 0; i < wt.Length; i++)
                Assert.Equal(wt[i] / mw[i] / total * 100.0, mol[i], 9);
            Assert.Equal(100.0, mol.Sum(), 9);
            // This needs at least 41 micro-cuts.
            IAfamCutDescription heavy = assay.MicroCuts.Cuts[40];
            double density = engine.GetAfamProps(assay.MicroCuts, "StdLiquidDensity")[40];
            // Mid boiling point of the cut, converted from C to K for PC_mw.
            double mid = (heavy.LowerTemperature.ValueSI + heavy.UpperTemperature.ValueSI) / 2 + 273.15;
            Assert.Equal(engine.PC_mw(mid, density, 0), mw[40], 9);

            IAfamPropertiesForCutsTable micro = assay.MicroCuts;
            foreach (IAfamPropertyInstance mass in micro.Properties.PropertyInstancesForProperty("MassComposition").ToList())
            {
                Assert.Contains(micro.Properties.PropertyInstancesForProperty("MoleComposition"), m => m.Parameter.StringValue == mass.Parameter.StringValue);
                Assert.Contains(micro.Properties.PropertyInstancesForProperty("VolumeComposition"), m => m.Parameter.StringValue == mass.Parameter.StringValue);
            }
            Assert.True(assay.InitialBoilingPoint.ValueSI < assay.FinalBoilingPoint.ValueSI);
        }

        // A pure component set by the user (ChevronSetPureComponents): in the micro-cut holding its boiling point
        // it is its amount over the cut's yield, the whole cut at most; the component gets a column in the input.
        [Theory]
        [InlineData(true, 0.5)]
        [InlineData(false, 0.5)]
        [InlineData(true, 50.0)]
        public void PureComponentSetByUserFillsItsMicroCut(bool byWt, double amount)
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            Assert.True(assay.Characterize());
            Engine engine = EngineOf(afamCase);
            IAfamComponent benzene = afamCase.Manager.ComponentTable().FindComponent("BENZENE");
            IAfamPropertyInstance column = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition")
                .First(p => p.Parameter.StringValue == "BENZENE");

            engine.ChevronSetPureComponents(assay, column, benzene, amount, byWt);

            // When byWt is false the amount is by volume, so volume yields are used.
            double[] yields = engine.GetAfamProps(assay.MicroCuts, byWt ? "CutYieldByWt" : "CutYieldByVol");
            // 80.09 C is benzene's normal boiling point. The cut must hold it strictly inside its
            // bounds.
            int i = assay.MicroCuts.Cuts.Cuts.ToList().FindIndex(c => c.LowerTemperature.ValueSI < 80.09 && 80.09 < c.UpperTemperature.ValueSI);
            // Amount over yield, capped at the whole cut. Amount 0.5 in a cut of 2 gives 0.25,
            // while 50 exceeds the cut's yield and gives 1.
            Assert.Equal(Math.Min(1.0, amount / yields[i]), assay.MicroCuts[assay.MicroCuts.Cuts[i], column].ValueSI, 12);
            Assert.Contains(assay.ComponentData.Properties.PropertyInstancesForProperty("MassComposition"), p => p.Parameter.StringValue == "BENZENE");
        }

        // The naphtha GC of a characterized crude from its TBP, PNA and GC input (AfamCalculateNaphthaGCcomponents,
        // with GetUserInput): in each micro-cut up to the end of the GC range the components (lumps aside) make up the
        // whole cut, the components the user gave have the amounts given, and a lump is the sum of its members.
        [Fact]
        public void NaphthaGCComponentsMakeUpTheNaphthaCuts()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = CrudeWithGC(afamCase, ("BENZENE", 0.5), ("TOLUENE", 1.0));

            Assert.True(assay.Characterize());

            Engine engine = EngineOf(afamCase);
            IAfamPropertiesForCutsTable micro = assay.MicroCuts;
            var components = micro.Properties.PropertyInstancesForProperty("MassComposition").Where(p => !GCLumps.Contains(p.Parameter.StringValue)).ToList();
            Assert.True(components.Count > 40);
            foreach (IAfamCutDescription cut in micro.Cuts.Cuts.Where(c => c.UpperTemperature.ValueSI <= GCRangeEnd))
                Assert.Equal(1.0, components.Where(p => HasValue(micro[cut, p])).Sum(p => micro[cut, p].ValueSI), 6);
            Assert.Equal(0.5, MassInCrude(assay, engine, "BENZENE"), 6);
            Assert.Equal(1.0, MassInCrude(assay, engine, "TOLUENE"), 6);
            // TOTAL-PENTANES must equal ISOPENTANE plus N-PENTANE; no other member is counted
            // here.
            Assert.Equal(MassInCrude(assay, engine, "ISOPENTANE") + MassInCrude(assay, engine, "N-PENTANE"), MassInCrude(assay, engine, "TOTAL-PENTANES"), 6);
        }

        // A cut of the GC's propane alone has all its paraffins normal and none iso, by weight and by volume.
        [Fact]
        public void CutOfPropaneHasNormalParaffinsOnly()
        {
            IAfamAssay assay = CrudeWithGC(EngineHost.StartCase(), ("PROPANE", 0.5));

            Assert.True(assay.Characterize());

            foreach (string basis in new[] { "Wt", "Vol" })
            {
                // The range -60 to -30 C holds propane (about -42 C) and no heavier paraffin.
                Assert.Equal(0, assay.CutProperty(assay.CreatePropertyInstance("isoParaffinsBy" + basis), -60, -30).ValueSI, 6);
                Assert.Equal(100, assay.CutProperty(assay.CreatePropertyInstance("nParaffinsBy" + basis), -60, -30).ValueSI, 6);
            }
        }

        // Rules: the user's split of a carbon-number lump (GCDistRatio) replaces the default one, so more of the
        // lump goes to the component given a larger ratio; without GC input GetUserInput reports none.
        [Fact]
        public void UserDistributionRatiosShiftTheSplit()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay defaults = CrudeWithGC(afamCase);
            Assert.True(defaults.Characterize());
            IAfamAssay user = CrudeWithGC(afamCase);
            // Equal ratios for ISOPENTANE and N-PENTANE, and a small one for 2-METHYLHEXANE. The
            // asserts below check that ratios change the split in the expected direction.
            user.AdvSetting.GCDistRatio["ISOPENTANE"] = 0.5;
            user.AdvSetting.GCDistRatio["N-PENTANE"] = 0.5;
            user.AdvSetting.GCDistRatio["2-METHYLHEXANE"] = 0.1;
            Assert.True(user.Characterize());
            Engine engine = EngineOf(afamCase);

            Func<IAfamAssay, double> isoShare = a => MassInCrude(a, engine, "ISOPENTANE") / MassInCrude(a, engine, "N-PENTANE");
            Assert.True(isoShare(user) > isoShare(defaults));
            Assert.True(MassInCrude(user, engine, "2-METHYLHEXANE") < MassInCrude(defaults, engine, "2-METHYLHEXANE"));

            double density;
            // No GC input was given, so the call returns false. The density it gives out is not
            // checked.
            Assert.False(engine.GetUserInput(defaults, afamCase.Manager.ComponentTable(), new Dictionary<string, double>(), new Dictionary<string, double>(),
                new Dictionary<string, double>(), afamCase.Manager.UnitTable(true), new List<string>(), out density,
                new Dictionary<int, double[]>(), new Dictionary<int, double[]>(), new Dictionary<int, double[]>()));
        }

        // The spiral tables of an assay with cut yields and light ends by mass (PopulateSpiralTables): what the cuts
        // and light ends leave of 100 % goes to a cut from 40 to 50 C, the mole fractions of light ends and cuts are
        // their masses over their molecular weights, 100 in all, and each cut gets a viscosity at 38 C above the one at 40.
        [Fact]
        public void SpiralTablesShareMolesBetweenLightEndsAndCuts()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = CrudeWithGC(afamCase, ("PROPANE", 0.5), ("N-BUTANE", 1.0), ("ISOPENTANE", 1.5));
            IAfamPropertiesForCutsTable cuts = assay.namedRawDataCuts["Cuts"];
            IAfamPropertyInstance yield = cuts.Properties.PropertyInstancesForProperty("CutYieldByWt").First();
            // After setting cut0 to 1.0, the cut yields add up to 96 (as the later assert takes).
            // RefreshSummaryAndBulk is needed so the bulk sees the change.
            cuts[cuts.Cuts.Cuts.First(c => c.Name == "cut0"), yield].ValueSI = 1.0;
            assay.RefreshSummaryAndBulk();
            Engine engine = EngineOf(afamCase);

            Assert.True(engine.PopulateSpiralTables(assay));

            IAfamPropertiesForCutsTable spiral = assay.RefSYSPropertyTable;
            Assert.Equal("CUT_40_50", spiral.Cuts.Cuts.First().Name);
            double[] wt = engine.GetAfamProps(assay.MicroCuts, "CutYieldByWt");
            // 100 - 96 from the cuts - 3 from the light ends (0.5 + 1 + 1.5) leaves 1 % for
            // CUT_40_50.
            Assert.Equal(100 - 96 - 3, wt[0], 9);
            double[] mw = engine.GetAfamProps(spiral, "MolecularWeight");
            double[] mol = engine.GetAfamProps(spiral, "CutYieldByMol");
            IAfamComponentList list = afamCase.Manager.ComponentTable();
            var pure = new Dictionary<string, double> { { "PROPANE", 0.5 }, { "N-BUTANE", 1.0 }, { "ISOPENTANE", 1.5 } };
            // Total moles include the light ends, with molecular weights from the component list,
            // so cuts and light ends share one 100 % mole basis.
            double total = wt.Zip(mw, (w, m) => w / m).Sum() + pure.Sum(p => p.Value / list.FindComponent(p.Key).GetPropertyByName("MolecularWeight").ValueSI);
            for (int i = 0; i < wt.Length; i++)
                Assert.Equal(wt[i] / mw[i] / total * 100, mol[i], 9);
            foreach (var p in pure)
                Assert.Equal(p.Value / list.FindComponent(p.Key).GetPropertyByName("MolecularWeight").ValueSI / total * 100, assay.PureRefsysCompProps[p.Key], 9);
            Assert.Equal(100, mol.Sum() + assay.PureRefsysCompProps.Values.Sum(), 9);

            IAfamPropertyInstance kv38 = spiral.Properties.PropertyInstancesForProperty("KinematicViscosity").First(p => p.Parameter.ValueSI == 38);
            IAfamPropertyInstance kv40 = spiral.Properties.PropertyInstancesForProperty("KinematicViscosity").First(p => p.Parameter.ValueSI == 40);
            // Only cuts with a 40 C viscosity are checked.
            foreach (IAfamCutDescription cut in spiral.Cuts.Cuts.Where(c => HasValue(spiral[c, kv40])))
                Assert.True(spiral[cut, kv38].ValueSI > spiral[cut, kv40].ValueSI);
        }

        // A RefSYS table read from CSV refitted to other cuts (RefitPropertyTableCSV, by mid boiling points): a
        // property rising with the mid boiling point of the old cuts takes, in each new cut, a value between those of the
        // old cuts around its mid point (the old value where the mid points meet); it is mapped to its id.
        [Fact]
        public void RefitPropertyTableFollowsProfileToNewCuts()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = afamCase.CreateAssay("RefSYS CSV");
            // The FBP is taken as 800, and FBP bounds are capped at 800 for mid points (the
            // Math.Min calls).
            assay.FinalBoilingPoint.ValueSI = 800;
            assay.PureRefsysCompProps = new Dictionary<string, double>();
            // Sulfur rises linearly with the mid point. Mid 50 gives 0.45 and mid 700 gives 3.7.
            Func<double, double> sulfur = mid => 0.2 + 0.005 * mid;
            IAfamPropertiesForCutsTable old = assay.CreatePropertiesForCutsTable("old"), fitted = assay.CreatePropertiesForCutsTable("new");
            IAfamPropertyInstance oldSulfur = old.Properties.CreatePropertyInstance("SulfurByWt");
            // The last cut, 600 to FBP, is the same in both tables. Its mid point of 700 must keep
            // the old value exactly.
            double[] oldBounds = { 0, 100, 200, 300, 400, 500, 600, AFAMPreDefineValue.FBP }, newBounds = { 0, 150, 250, 350, 450, 550, 600, AFAMPreDefineValue.FBP };
            for (int i = 1; i < oldBounds.Length; i++)
            {
                IAfamCutDescription cut = old.Cuts.CreateCut();
                cut.LowerTemperature.ValueSI = oldBounds[i - 1];
                cut.UpperTemperature.ValueSI = oldBounds[i];
                old.CreateAt(cut, oldSulfur).ValueSI = sulfur((oldBounds[i - 1] + Math.Min(oldBounds[i], 800)) / 2);
                IAfamCutDescription newCut = fitted.Cuts.CreateCut();
                newCut.LowerTemperature.ValueSI = newBounds[i - 1];
                newCut.UpperTemperature.ValueSI = newBounds[i];
            }

            Assert.True(EngineOf(afamCase).RefitPropertyTableCSV(assay, old, fitted, 0, false));

            IAfamPropertyInstance newSulfur = assay.RefsysPropNames["SulfurByWt"];
            Assert.Same(newSulfur, fitted.Properties.PropertyInstancesForProperty("SulfurByWt").Single());
            double[] oldMids = Enumerable.Range(1, oldBounds.Length - 1).Select(i => (oldBounds[i - 1] + Math.Min(oldBounds[i], 800)) / 2).ToArray();
            for (int i = 1; i < newBounds.Length; i++)
            {
                double mid = (newBounds[i - 1] + Math.Min(newBounds[i], 800)) / 2, value = fitted[fitted.Cuts.Cuts.ElementAt(i - 1), newSulfur].ValueSI;
                // The new cut 0–150 (mid 75) must lie between the old mids 50 and 150, that is
                // between 0.45 and 0.95. The 1e-9 is slack for rounding.
                Assert.InRange(value, sulfur(oldMids.Last(m => m <= mid)), sulfur(oldMids.First(m => m >= mid)) + 1e-9);
            }
            Assert.Equal(sulfur(700), fitted[fitted.Cuts.Cuts.Last(), newSulfur].ValueSI, 9);
        }
    }
}
