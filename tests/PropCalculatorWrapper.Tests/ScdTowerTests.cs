using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using Unity;
using Xunit;
using Engine = BelneLia.TorroRex.PropCalculatorWrapper.PropCalculatorWrapper;

namespace PropCalculatorWrapper.Tests
{
    /// <summary>
    /// The SCD tower run and calibration through SCDTower, on the made-up crude characterized by the engine;
    /// the column is solved by the SCD model stand-in through the simulation host stand-in.
    /// </summary>
    public class ScdTowerTests
    {
        private const double FEMPTY = -32767;

        // a directory of its own for the PIMS model path (XLP file and the host's files), with '\' as the engine joins it
        private static string ModelPath()
        {
            // A fresh GUID-named directory per call, so runs and tests never share the XLP file or
            // the host's files.
            string dir = Path.Combine(Path.GetTempPath(), "scdtower_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// The property must have at least one instance on the micro-cuts; First throws otherwise.
        /// </summary>
        private static double[] MicroCutValues(IAfamAssay assay, string property)
        {
            IAfamPropertyInstance instance = assay.MicroCuts.Properties.PropertyInstancesForProperty(property).First();
            // A micro-cut with no value counts as 0.0, so the array always has one entry per
            // micro-cut.
            return assay.MicroCuts.Cuts.Cuts.Select(c => assay.MicroCuts[c, instance]).Select(v => v == null ? 0.0 : v.ValueSI).ToArray();
        }

        private class TowerRun
        {
            public double[] Flows = new double[3], Ecps = new double[3];
            public Dictionary<string, double[]> DistTemp;
            public bool Result;
        }

        // three products by mass, their yields as fractions of the feed: the engine's tower run (simulation mode)
        private static TowerRun RunTower(double[] yields)
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            assay.Characterize();
            Engine engine = (Engine)afamCase.Manager.Container.Resolve<IAfamCalculateAssay>();
            string[] products = { "NAPH", "DIST", "RESID" };
            int nMicroCuts = assay.MicroCuts.Cuts.Length;
            // Each product's composition row has one entry more than there are micro-cuts.
            double[][] composition = products.Select(p => new double[nMicroCuts + 1]).ToArray();
            Dictionary<string, double[]> distTemp = new Dictionary<string, double[]>(), distYield = new Dictionary<string, double[]>();
            Dictionary<string, int> distNum = new Dictionary<string, int>();
            TowerRun run = new TowerRun();
            run.Result = engine.RunOOMFWithSCD_Wrapper(assay, null, null, ModelPath(), "PIMSMODEL", null, 0, 3,
                new string[0], new string[0], products, products,
                new[] { 150.0, 350.0, 600.0 }, new double[3], new[] { 10.0, 20.0, 20.0 }, new[] { 10.0, 20.0, 20.0 },
                new double[0], run.Ecps, run.Flows, yields, composition, 1, false, new bool[3],
                ref distTemp, ref distYield, ref distNum);
            run.DistTemp = distTemp;
            return run;
        }

        [Fact]
        public void TowerRunSplitsTheFeedIntoTheProductYields()
        {
            // A product's flow can only shift by whole micro-cuts, so the largest micro-cut yield
            // is the tolerance, e.g. a 0.2 yield must come out as 20 ± widest.
            double widest = MicroCutValues(EngineHost.CharacterizedCrude(), "CutYieldByWt").Max();
            double[] yields = { 0.2, 0.35, 0.45 };

            TowerRun run = RunTower(yields);

            Assert.True(run.Result);
            Assert.Equal(100.0, run.Flows.Sum(), 3);                     // the products add up to the feed (100)
            for (int i = 0; i < 3; i++)
            {
                Assert.InRange(run.Flows[i], 100 * yields[i] - widest, 100 * yields[i] + widest);
            }
            Assert.True(run.Ecps[0] < run.Ecps[1]);

            // the residue's TBP curve starts at its own material, where DIST's cut point (10 C micro-cuts there) parts them
            double[] resid = run.DistTemp.Single(d => d.Key.EndsWith("RESID")).Value;
            // Only within ±10 C of DIST's cut point, the micro-cut width there.
            Assert.InRange(resid[0], run.Ecps[1] - 10, run.Ecps[1] + 10);
        }

        [Fact]
        public void MoreLightProductMovesTheCutPointUp()
        {
            TowerRun less = RunTower(new[] { 0.15, 0.40, 0.45 });
            // The residue yield is 0.45 in both runs, so only the split between the first two
            // products changes.
            TowerRun more = RunTower(new[] { 0.30, 0.25, 0.45 });

            Assert.True(more.Flows[0] > less.Flows[0]);
            Assert.True(more.Ecps[0] > less.Ecps[0]);
        }

        private class Calibration
        {
            /// <summary>
            /// Nine TBP points per product, matching the 9 passed to the calibration.
            /// </summary>
            public double[] Ecp = new double[3], Offset = new double[3], SiTop = new double[3], SiBot = new double[3], Yields = new double[3];
            public double[][] DistTemp = { new double[9], new double[9], new double[9] };
            public bool Result;
        }

        // the micro-cuts of the assay as the engine's calibration driver passes them (yield as a fraction), three
        // products with initial cut points and bounds; the targets are product yields (percent)
        private static Calibration Calibrate(IAfamAssay assay, double[] ecpIni, double[] targets, double room = 100)
        {
            // CutYieldByWt comes back in percent; it is divided by 100 at the call, while density
            // goes through unchanged.
            double[] yields = MicroCutValues(assay, "CutYieldByWt"), density = MicroCutValues(assay, "StdLiquidDensity");
            // The first micro-cut is skipped here and again for yields and density at the call, so
            // the n names, temperatures, yields and densities stay aligned by index.
            IAfamCutDescription[] cuts = assay.MicroCuts.Cuts.Cuts.Skip(1).ToArray();
            int n = cuts.Length;
            // Names are built from the bounds rounded to whole degrees, e.g. 150.4 and 199.6 give
            // "150_200_".
            string[] names = cuts.Select(c => c.LowerTemperature.ValueSI.ToString("F0") + "_" + c.UpperTemperature.ValueSI.ToString("F0") + "_").ToArray();
            string[] products = { "LIGHT", "MIDDLE", "HEAVY" };
            // The same FEMPTY array is shared by every offset and SI slot the calibration is not
            // given.
            double[] empty = { FEMPTY, FEMPTY, FEMPTY };
            double[][] noDist = products.Select(p => Enumerable.Repeat(FEMPTY, 9).ToArray()).ToArray();
            double[][] noWeight = products.Select(p => new double[9]).ToArray();
            Calibration result = new Calibration();
            Engine.SCDTower tower = new Engine.SCDTower(null);
            result.Result = tower.RunSCDCalibration(ModelPath(), "PIMSMODEL", "T-200", n, names,
                yields.Skip(1).Select(y => y / 100).ToArray(), density.Skip(1).ToArray(),
                cuts.Select(c => c.LowerTemperature.ValueSI).ToArray(), cuts.Select(c => c.UpperTemperature.ValueSI).ToArray(), new bool[n],
                3, products, products,
                ecpIni, new double[3], empty, empty,
                ecpIni.Select(e => e - room).ToArray(), new double[3], empty, empty,
                ecpIni.Select(e => e + room).ToArray(), new double[3], empty, empty,
                targets, new[] { 1.0, 1.0, 1.0 }, 1, noDist, noWeight, 9, false, 1e-4, 100, 1, 0.1, 10,
                result.Ecp, result.Offset, result.SiTop, result.SiBot, result.Yields, result.DistTemp);
            return result;
        }

        [Fact]
        public void CalibrationMovesTheCutPointsToMatchTheTargetYields()
        {
            IAfamAssay assay = EngineHost.CharacterizedCrude();
            double widest = MicroCutValues(assay, "CutYieldByWt").Max();
            double[] targets = { 25, 35, 40 };

            Calibration calibrated = Calibrate(assay, new[] { 150.0, 350.0, 1200.0 }, targets);

            Assert.True(calibrated.Result);
            Assert.Equal(100.0, calibrated.Yields.Sum(), 3);
            for (int i = 0; i < 3; i++)
            {
                Assert.InRange(calibrated.Yields[i], targets[i] - widest, targets[i] + widest);
            }
            Assert.NotEqual(150.0, calibrated.Ecp[0]);
            // A room of 100 around 150 puts the first cut point's bounds at 50..250.
            Assert.InRange(calibrated.Ecp[0], 50, 250);                  // within the bounds given
        }

        [Fact]
        public void CalibrationThatCannotReachItsTargetsIsNotAccepted()
        {
            IAfamAssay assay = EngineHost.CharacterizedCrude();

            // cut points held at their initial values: the weighted yield misfit stays above the engine's limit
            Calibration calibrated = Calibrate(assay, new[] { 150.0, 350.0, 1200.0 }, new[] { 70.0, 20.0, 10.0 }, 0);

            Assert.False(calibrated.Result);
            Assert.Equal(150.0, calibrated.Ecp[0]);
            Assert.Equal(100.0, calibrated.Yields.Sum(), 3);                 // the results are still reported
            Assert.True(calibrated.Yields[0] < 70.0);
        }

        // a tower's products as measured (mass flow, density, TBP at 10, 50 and 90 %), named by PIMS cut code, with no
        // light ends measured (their flow column empty); as the GUI sets them, each product's initial guess (SI 10 at top
        // and bottom, no ECP offset) and a weight on its yield. The crude tower T-200 makes naphtha, diesel and residue;
        // the vacuum tower T-300, fed by the residue, gas oil and vacuum residue.
        private static readonly string[] Products = { "NAP", "DSL", "RES" }, VacuumProducts = { "VGO", "VR" };
        private static readonly double[] Flows = { 25, 35, 40 }, VacuumFlows = { 22, 18 };
        private static readonly double[][] Tbp = { new double[] { 60, 110, 170 }, new double[] { 200, 270, 340 }, new double[] { 380, 520, 760 } };
        private static readonly double[][] VacuumTbp = { new double[] { 400, 450, 530 }, new double[] { 560, 660, 780 } };

        // the towers' tables have one set of columns (the engine reads the crude tower's columns in the other towers' tables)
        private static AfamCutCrudesSCDCalibTower Tower(AfamCase afamCase, string feedStream, string[] products, double[] flows, double[][] tbpValues,
            double[] lower, double[] upper, double[] densities, IAfamCutCrudesSCDCalibTower columnsOf = null)
        {
            AfamAssay holder = (AfamAssay)afamCase.CreateAssay("Tower data");
            IAfamPropertiesForCutsTable heavy = holder.CreatePropertiesForCutsTable("Heavy"), light = holder.CreatePropertiesForCutsTable("Light");
            if (columnsOf == null)
            {
                heavy.Properties.CreatePropertyInstance("MassFlow");
                light.Properties.CreatePropertyInstance("MassFlow");
                heavy.Properties.CreatePropertyInstance("StdLiquidDensity");
                foreach (double p in new[] { 10.0, 50.0, 90.0 })
                {
                    IAfamPropertyInstance instance = heavy.Properties.CreatePropertyInstance("Distillation Mass @ X Pct");
                    instance.Parameter.ValueSI = p;
                    instance.Method = "TBP";
                }
            }
            else
            {
                // The later tower takes over the first tower's property instances, so the lookups
                // below find the same columns in either branch.
                heavy.Properties.Merge(columnsOf.TowerInput.HeavyStreamInput.Properties);
                light.Properties.Merge(columnsOf.TowerInput.LightStreamInput.Properties);
            }
            IAfamPropertyInstance flow = heavy.Properties.PropertyInstancesForProperty("MassFlow").First();
            IAfamPropertyInstance density = heavy.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            // Sorted by percent so tbp[j] matches tbpValues[k][j] at 10, 50 and 90 %.
            IAfamPropertyInstance[] tbp = heavy.Properties.PropertyInstancesForProperty("Distillation Mass @ X Pct").OrderBy(i => i.Parameter.ValueSI).ToArray();
            // A null feed stream marks the first tower.
            AfamCutCrudesSCDCalibTower tower = new AfamCutCrudesSCDCalibTower(feedStream == null, feedStream, heavy, light);
            for (int k = 0; k < products.Length; k++)
            {
                IAfamCutDescription stream = heavy.Cuts.CreateCut();
                stream.Name = products[k];
                stream.LowerTemperature.ValueSI = lower[k];
                stream.UpperTemperature.ValueSI = upper[k];
                heavy.CreateAt(stream, flow).ValueSI = flows[k];
                heavy.CreateAt(stream, density).ValueSI = densities[k];
                for (int j = 0; j < tbp.Length; j++)
                    heavy.CreateAt(stream, tbp[j]).ValueSI = tbpValues[k][j];
                tower.TowerConfiguration.PIMSCutCodes.Add(products[k]);
                tower.TowerConfiguration.CutIsPureComponent.Add(products[k], false);
                tower.TowerCalibConfiguration.InitialGuess.Add(products[k], new double[] { 0, 0, 0, 10, 10, 10, 10, 10, 10, 0, 0, 0 });
                // The key is the cut code plus ":Yield", the same key the results table is read
                // by.
                tower.TowerCalibConfiguration.WeightFactors.Add(products[k] + ":Yield", 1.0);
            }
            return tower;
        }

        private static AfamCutCrudesSCDCalibTower CrudeTower(AfamCase afamCase)
        {
            return Tower(afamCase, null, Products, Flows, Tbp, new double[] { 20, 180, 350 }, new double[] { 180, 350, 800 }, new double[] { 740, 850, 980 });
        }

        // Initial cut points by spline of the back-blended feed's TBP at the products' cumulative yields (method 0),
        // with 30 C room each side: each lies between the mid-points (T50) of the two products it parts, so they rise with
        // the product order; the last one, at 99.5 % of the feed, beyond the heaviest product's T90 (96 % of the feed).
        [Fact]
        public void InitialGuessesPartTheProductsInOrder()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamCutCrudesSCDCalibTower tower = CrudeTower(afamCase);

            Assert.True(EngineHost.EngineOf(afamCase).GenerateSCDCalibInitialGuess(afamCase, tower, 0));

            Dictionary<string, double[]> guess = tower.TowerCalibConfiguration.InitialGuess;
            for (int k = 0; k < Products.Length; k++)
            {
                // After the guess, index 0 holds the cut point and 1 and 2 its bounds.
                double ecp = guess[Products[k]][0];
                // The last product has no next one, so its lower bound is its own T90 and its
                // upper bound open. For NAP the range is 110..270.
                Assert.InRange(ecp, k + 1 < Products.Length ? Tbp[k][1] : Tbp[k][2], k + 1 < Products.Length ? Tbp[k + 1][1] : double.MaxValue);
                Assert.Equal(ecp - 30, guess[Products[k]][1], 6);
                Assert.Equal(ecp + 30, guess[Products[k]][2], 6);
            }
            // The temporary back-blended assay must be gone from the case after the guess.
            Assert.Null(afamCase.FindAssay("SCDCalibBBtemp"));
        }

        // the widest micro-cut (yield by mass) of the tower's feed: its streams back-blended as the engine blends them
        private static double WidestFeedMicroCut(AfamCase afamCase, IAfamCutCrudesSCDCalibTower tower)
        {
            IAfamAssay feed = afamCase.CreateAssay("Feed");
            feed.IsBackBlend = true;
            IAfamPropertiesForCutsTable heavy = feed.BackBlend.HeavyStreamRaw;
            heavy.MergeAndOverwrite(tower.TowerInput.HeavyStreamInput);
            IAfamPropertyInstance yield = heavy.Properties.CreatePropertyInstance("CutYieldByWt");
            IAfamPropertyInstance flow = heavy.Properties.PropertyInstancesForProperty("MassFlow").First();
            // With flows 25, 35 and 40 the total is 100, so NAP gets a 25 % yield.
            double total = heavy.Cuts.Cuts.Sum(stream => heavy[stream, flow].ValueSI);
            foreach (IAfamCutDescription stream in heavy.Cuts.Cuts)
                heavy.CreateAt(stream, yield).ValueSI = 100 * heavy[stream, flow].ValueSI / total;
            // The light stream needs the yield column too, even with no rows, before
            // characterization.
            feed.BackBlend.LightStreamRaw.Properties.CreatePropertyInstance("CutYieldByWt");
            Assert.True(feed.Characterize());
            return MicroCutValues(feed, "CutYieldByWt").Max();
        }

        // The case-level calibration of the vacuum tower, then of the crude tower, from their initial guesses: the
        // vacuum tower's feed is its products together (the sum of their flows, its 50 % point between theirs); each
        // tower reports its tuned cut points, rising with the product order, and by yield weight the measured yield (as a
        // percent of the tower's feed) and a calculated one within a micro-cut of it.
        [Fact]
        public void CaseCalibrationReportsEachTower()
        {
            AfamCase afamCase = EngineHost.StartCase();
            AfamCutCrudes cutCrudes = new AfamCutCrudes();
            IAfamCutCrudesSCDCalibTower crudeTower = CrudeTower(afamCase);
            cutCrudes.SCDCalib.Towers.Add("T-200", crudeTower);
            // The vacuum tower is fed by "RES" and reads its columns from the crude tower's
            // tables.
            cutCrudes.SCDCalib.Towers.Add("T-300", Tower(afamCase, "RES", VacuumProducts, VacuumFlows, VacuumTbp,
                new double[] { 350, 550 }, new double[] { 550, 800 }, new double[] { 940, 1020 }, crudeTower));
            Engine engine = EngineHost.EngineOf(afamCase);
            foreach (IAfamCutCrudesSCDCalibTower tower in cutCrudes.SCDCalib.Towers.Values)
                Assert.True(engine.GenerateSCDCalibInitialGuess(afamCase, tower, 0));

            // 0 means every tower was calibrated; a failing tower gives 1, as the last test shows.
            Assert.Equal(0, engine.RunSCDCalibration(afamCase, cutCrudes, ModelPath(), "PIMSMODEL"));

            IAfamCutCrudesSCDCalibTower vacuumTower = cutCrudes.SCDCalib.Towers["T-300"];
            // 22 + 18 = 40.
            Assert.Equal(VacuumFlows.Sum(), vacuumTower.FeedStreamFlow, 6);
            // Between VGO's T50 (450) and VR's T50 (660).
            Assert.InRange(vacuumTower.FeedStreamDist[50], VacuumTbp[0][1], VacuumTbp[1][1]);

            foreach (IAfamCutCrudesSCDCalibTower tower in cutCrudes.SCDCalib.Towers.Values)
            {
                string[] products = tower.IsFirstTower ? Products : VacuumProducts;
                double[] flows = tower.IsFirstTower ? Flows : VacuumFlows;
                double widest = WidestFeedMicroCut(afamCase, tower);
                IAfamCutCrudesSCDCalibResults results = tower.TowerCalibResults;
                Assert.Equal(products, results.PIMSCutCodes);
                for (int k = 0; k < products.Length; k++)
                {
                    if (k > 0)
                        Assert.True(results.TunedParam[products[k - 1]][0] < results.TunedParam[products[k]][0]);
                    double[] row = results.TableResults[products[k] + ":Yield"];
                    // As a percent of this tower's feed, e.g. VGO 100 · 22 / 40 = 55.
                    double measured = 100 * flows[k] / flows.Sum();
                    Assert.Equal(measured, row[0], 6);
                    Assert.InRange(row[2], measured - widest, measured + widest);
                }
            }
            Assert.Null(afamCase.FindAssay("SCDCalibBBtemp"));
        }

        // A tower configured with a PIMS cut code that none of its streams holds is not calibrated: the run says so
        // and leaves no back-blended feed in the case.
        [Fact]
        public void TowerMissingAStreamOfItsCutCodesFails()
        {
            AfamCase afamCase = EngineHost.StartCase();
            AfamCutCrudes cutCrudes = new AfamCutCrudes();
            IAfamCutCrudesSCDCalibTower tower = CrudeTower(afamCase);
            // KER is added to the configuration, but no stream of that name is ever created.
            tower.TowerConfiguration.PIMSCutCodes.Add("KER");
            tower.TowerConfiguration.CutIsPureComponent.Add("KER", false);
            cutCrudes.SCDCalib.Towers.Add("T-200", tower);

            Assert.Equal(1, EngineHost.EngineOf(afamCase).RunSCDCalibration(afamCase, cutCrudes, ModelPath(), "PIMSMODEL"));
            Assert.Null(afamCase.FindAssay("SCDCalibBBtemp"));
        }
    }
}
