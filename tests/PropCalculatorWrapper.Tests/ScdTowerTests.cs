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
    /// E13: the SCD tower run and calibration through SCDTower, on the made-up crude characterized by the engine;
    /// the column is solved by the SCD model stand-in through the simulation host stand-in.
    /// </summary>
    public class ScdTowerTests
    {
        private const double FEMPTY = -32767;

        // a directory of its own for the PIMS model path (XLP file and the host's files), with '\' as the engine joins it
        private static string ModelPath()
        {
            string dir = Path.Combine(Path.GetTempPath(), "scdtower_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static double[] MicroCutValues(IAfamAssay assay, string property)
        {
            IAfamPropertyInstance instance = assay.MicroCuts.Properties.PropertyInstancesForProperty(property).First();
            return assay.MicroCuts.Cuts.Cuts.Select(c => assay.MicroCuts[c, instance]).Select(v => v == null ? 0.0 : v.ValueSI).ToArray();
        }

        private class TowerRun
        {
            public double[] Flows = new double[3], Ecps = new double[3];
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
            double[][] composition = products.Select(p => new double[nMicroCuts + 1]).ToArray();
            Dictionary<string, double[]> distTemp = new Dictionary<string, double[]>(), distYield = new Dictionary<string, double[]>();
            Dictionary<string, int> distNum = new Dictionary<string, int>();
            TowerRun run = new TowerRun();
            run.Result = engine.RunOOMFWithSCD_Wrapper(assay, null, null, ModelPath(), "PIMSMODEL", null, 0, 3,
                new string[0], new string[0], products, products,
                new[] { 150.0, 350.0, 600.0 }, new double[3], new[] { 10.0, 20.0, 20.0 }, new[] { 10.0, 20.0, 20.0 },
                new double[0], run.Ecps, run.Flows, yields, composition, 1, false, new bool[3],
                ref distTemp, ref distYield, ref distNum);
            return run;
        }

        [Fact]
        public void TowerRunSplitsTheFeedIntoTheProductYields()
        {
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
        }

        [Fact]
        public void MoreLightProductMovesTheCutPointUp()
        {
            TowerRun less = RunTower(new[] { 0.15, 0.40, 0.45 });
            TowerRun more = RunTower(new[] { 0.30, 0.25, 0.45 });

            Assert.True(more.Flows[0] > less.Flows[0]);
            Assert.True(more.Ecps[0] > less.Ecps[0]);
        }

        private class Calibration
        {
            public double[] Ecp = new double[3], Offset = new double[3], SiTop = new double[3], SiBot = new double[3], Yields = new double[3];
            public double[][] DistTemp = { new double[9], new double[9], new double[9] };
            public bool Result;
        }

        // the micro-cuts of the assay as the engine's calibration driver passes them (yield as a fraction), three
        // products with initial cut points and bounds; the targets are product yields (percent)
        private static Calibration Calibrate(IAfamAssay assay, double[] ecpIni, double[] targets, double room = 100)
        {
            double[] yields = MicroCutValues(assay, "CutYieldByWt"), density = MicroCutValues(assay, "StdLiquidDensity");
            IAfamCutDescription[] cuts = assay.MicroCuts.Cuts.Cuts.Skip(1).ToArray();
            int n = cuts.Length;
            string[] names = cuts.Select(c => c.LowerTemperature.ValueSI.ToString("F0") + "_" + c.UpperTemperature.ValueSI.ToString("F0") + "_").ToArray();
            string[] products = { "LIGHT", "MIDDLE", "HEAVY" };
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
    }
}
