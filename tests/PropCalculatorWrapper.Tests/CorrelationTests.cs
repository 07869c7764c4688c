using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.PropCalculatorWrapper;
using Xunit;
using Engine = BelneLia.TorroRex.PropCalculatorWrapper.PropCalculatorWrapper;

namespace PropCalculatorWrapper.Tests
{
    /// <summary>
    /// Distillation conversions and the PC_* correlations through the engine's public methods on a
    /// PropCalculatorWrapper made without an assay; then the rules and error paths they rest on.
    /// Temperatures in K unless said, yields as fractions.
    /// </summary>
    public unsafe class CorrelationTests
    {
        /// <summary>
        /// Sentinel for an empty value. Tests compare it exactly, so results must carry it through
        /// unchanged and not merely come back near it.
        /// </summary>
        private const double FEMPTY = -32767;
        private readonly Engine pc = new Engine();

        private static void AssertRising(IList<double> t)
        {
            for (int i = 1; i < t.Count; i++)
                Assert.True(t[i] > t[i - 1], $"not rising at {i}: {string.Join(", ", t)}");
        }

        // A middle-distillate curve (C) to TBP by ConvertDistTypeToTBP, and back by the inverse PC_* conversion.
        // TBP separates more sharply than D86 and D1160 (a wider curve), less sharply than simulated distillation.
        [Theory]
        [InlineData("D86", new[] { 0, .1, .3, .5, .7, .9, 1 }, 1)]
        [InlineData("D2887", new[] { .05, .1, .3, .5, .7, .9, .95, 1 }, -1)]
        [InlineData("D1160", new[] { 0, .1, .5, .9, 1 }, 1)]
        public void DistillationCurveToTbpAndBack(string type, double[] yields, int tbpWider)
        {
            List<double> temps = yields.Select(y => 160 + 160 * y).ToList();
            List<double> tbpYields = new List<double>(), tbp = new List<double>();

            Assert.True(pc.ConvertDistTypeToTBP(type, yields.ToList(), temps, tbpYields, tbp));

            Assert.Equal(yields, tbpYields);
            AssertRising(tbp);
            // Compares spans, not points: +1 means the TBP span from first to last point exceeds
            // the 160-degree input span, -1 means it is narrower.
            Assert.Equal(tbpWider, Math.Sign((tbp.Last() - tbp[0]) - (temps.Last() - temps[0])));
            double[] tbpK = tbp.Select(t => t + 273.15).ToArray(), back = new double[yields.Length];
            // Each type needs its own inverse. A type added to the InlineData list needs a branch
            // here, or it falls through to the D1160 conversion.
            bool ok = type == "D86" ? pc.PC_API3A11_TBPtoD86(tbpK, back)
                : type == "D2887" ? pc.PC_API3A31_TBPtoD2887(tbpK, back) : pc.PC_Blend_TBPtoD1160(tbpK, back);
            Assert.True(ok);
            for (int i = 0; i < yields.Length; i++)
                Assert.Equal(temps[i] + 273.15, back[i], 6);
        }

        // D86_x's call: the D86 of micro-cuts blended by amount rises with the percent distilled and keeps
        // within the cuts' boiling range; a D86 curve split back into the micro-cuts gives yields summing to the whole.
        [Fact]
        public void MicroCutBlendGivesD86AndD86GivesMicroCutYields()
        {
            double[] nbp = { 350, 400, 450, 500, 550, 600, 650, 700 }, vol = { 1, 2, 3, 4, 4, 3, 2, 1 };
            double[] cuts = { .1, .3, .5, .7, .9 }, d86 = new double[5], comp = new double[8];
            // Pinned so the native pointers stay valid for the call. The amounts (total 20) are
            // passed as they stand, not as fractions.
            fixed (double* v = vol, b = nbp, c = cuts, d = d86)
                Assert.True(pc.PC_Blend_D86(v, b, 8, d, c, 5, true));
            AssertRising(d86);
            // Only the 50% point is range-checked against the lowest and highest cut boiling
            // points.
            Assert.InRange(d86[2], nbp[0], nbp[7]);

            fixed (double* y = cuts, d = d86, b = nbp, r = comp)
                pc.PC_Blend_GetD86Comp(5, y, d, b, r, 8);
            Assert.All(comp, x => Assert.True(x >= 0));
            Assert.Equal(1, comp.Sum(), 9);
        }

        // Every index blending pair: a value turned into its index and back is itself, and the index of a
        // 50/50 mix of two values, turned back, lies between them.
        public static IEnumerable<object[]> IndexPairs()
        {
            // MemberData runs statically, before any test instance exists. The delegates are
            // therefore bound to their own engine rather than to the pc field.
            Engine e = new Engine();
            Func<double, double>[,] p =
            {
                { e.PC_Blend_ViscosityIndex1, e.PC_Blend_ViscosityFromIndex1Mix }, { e.PC_Blend_ViscosityIndex2, e.PC_Blend_ViscosityFromIndex2Mix },
                { e.PC_ViscosityIndex3, e.PC_ViscosityFromIndex3Mix }, { e.PC_CloudPointIndex1, e.PC_CloudPointFromIndex1Mix },
                { e.PC_CloudPointIndex2, e.PC_CloudPointFromIndex2Mix }, { e.PC_CloudPointIndex3, e.PC_CloudPointFromIndex3Mix },
                { e.PC_PourPointIndex1, e.PC_PourPointFromIndex1Mix }, { e.PC_PourPointIndex2, e.PC_PourPointFromIndex2Mix },
                { e.PC_PourPointIndex3, e.PC_PourPointFromIndex3Mix }, { e.PC_FreezePointIndex1, e.PC_FreezePointFromIndex1Mix },
                { e.PC_FreezePointIndex2, e.PC_FreezePointFromIndex2Mix }, { e.PC_FlashPointIndex1, e.PC_FlashPointFromIndex1Mix },
                { e.PC_RVPIndex1, e.PC_RVPFromIndex1Mix }, { e.PC_AnilinePointIndex1, e.PC_AnilinePointFromIndex1Mix },
                { e.PC_SmokePointIndex, e.PC_SmokePointFromIndexMix },
            };
            // Row i holds the low and high test values for pair i in p. Adding a pair means adding
            // a row in the same place.
            double[][] values = { new[] { 3.0, 300 }, new[] { 3.0, 300 }, new[] { 3.0, 300 }, new[] { 250.0, 280 }, new[] { 250.0, 280 },
                new[] { 250.0, 280 }, new[] { 240.0, 290 }, new[] { 240.0, 290 }, new[] { 240.0, 290 }, new[] { 220.0, 240 },
                new[] { -50.0, -20 }, new[] { 310.0, 360 }, new[] { 30.0, 90 }, new[] { 330.0, 360 }, new[] { 15.0, 30 } };
            for (int i = 0; i < values.Length; i++)
                yield return new object[] { p[i, 0].Method.Name, p[i, 0], p[i, 1], values[i][0], values[i][1] };
        }

        [Theory]
        [MemberData(nameof(IndexPairs))]
        public void IndexBlendLiesBetweenItsComponents(string name, Func<double, double> index, Func<double, double> fromIndex, double low, double high)
        {
            // Indices are blended linearly at equal weights, then turned back.
            double back = fromIndex(index(low)), mix = fromIndex(0.5 * index(low) + 0.5 * index(high));
            Assert.True(Math.Abs(back - low) < 1e-6, $"{name}: {low} comes back as {back}");
            Assert.True(mix > low && mix < high, $"{name}: mix {mix} outside {low}..{high}");
        }

        // The user-property blend rules (mixing equations 1 and 5, parameters a..e): one cut blended alone gives its
        // value back, and so does adjusting a rule-3 blend that holds no pure part.
        [Fact]
        public void UserBlendRulesGiveASingleValueBack()
        {
            Assert.Equal(50, pc.BlendUserRuleA(new[] { 50.0 }, new[] { 1.0 }, 0, new List<double> { 2, 1, 10, 1, 2 }, false), 9);
            Assert.Equal(50, pc.BlendUserRuleE(new[] { 50.0 }, new[] { 1.0 }, 0, new List<double> { 1, 2, 10, 1, 2 }, false), 9);
            Assert.Equal(50, pc.AdjustUserPropC(50, 0, 0, new List<double> { 1, 0.02, 0, 1, 1 }, true, 0), 4);
        }

        // ASTM D976 and D4737 cetane indices rise with the D86 mid-boiling point, and with lower density.
        [Fact]
        public void CetaneIndexRisesWithMidBoilingPoint()
        {
            Assert.True(pc.PC_Blend_CetaneIndexD976(35, 560) > pc.PC_Blend_CetaneIndexD976(35, 520));
            Assert.True(pc.PC_Blend_CetaneIndexD976_2(850, 560) > pc.PC_Blend_CetaneIndexD976_2(850, 520));
            Assert.True(pc.PC_Blend_CetaneIndexD4737(850, 480, 560, 620) > pc.PC_Blend_CetaneIndexD4737(850, 480, 520, 620));
            Assert.True(pc.PC_Blend_CetaneIndexD4737(830, 480, 540, 620) > pc.PC_Blend_CetaneIndexD4737(870, 480, 540, 620));
        }

        // Through the decorated entries (_pc_Calc_API_5B1_1@36, mapped in the engine's .dll.config): the RVP
        // of the TVP computed from an RVP is that RVP.
        [Fact]
        public void ReidVapourPressureAndTrueVapourPressureInvertEachOther()
        {
            double tvp, rvp, df;
            bool err;
            // Native text buffers for the message and phase, cast to char* for the call.
            sbyte* msg = stackalloc sbyte[256], phase = stackalloc sbyte[16];
            // 560 and 1.5 go in different argument positions in the two calls. They must be the
            // same values in both for the RVP to come back as 9.0.
            pc.PC_Calc_API_5B1_1TVP(560, 9.0, 1.5, &tvp, &err, &df);
            Assert.False(err);
            Assert.InRange(tvp, 1, 30);
            pc.PC_Calc_API_5B1_1(tvp, &rvp, 1.5, 560, (char*)msg, (char*)phase);
            Assert.Equal(9.0, rvp, 6);
        }

        // Through the C++-mangled NR solver entries and managed callbacks: Newton steps solve x0^2 = 2, x0 x1 = 3.
        [Fact]
        public void NewtonStepsThroughCallbacksReachTheRoot()
        {
            // The callbacks share x. `take` copies the solver's point into x, and `objective`
            // evaluates the residuals at x. Starts at (1,1), the same as X.
            double[] x = { 1, 1 }, f = new double[2];
            NewIndepVars take = v => { x[0] = v[0]; x[1] = v[1]; };
            ObjectiveFunction objective = v => { v[0] = x[0] * x[0] - 2; v[1] = x[0] * x[1] - 3; };
            double* X = stackalloc double[2], F = stackalloc double[2], dx = stackalloc double[2];
            double[][] jac = { new double[2], new double[2] };
            X[0] = 1; X[1] = 1;
            pc.PC_InitializeNRsolver(2, 2, X, F);
            pc.PC_SetCallbacks(take, objective);
            fixed (double* j0 = jac[0], j1 = jac[1])
            {
                // Row pointers into the pinned jac rows, valid only inside this fixed block.
                double** J = stackalloc double*[2];
                J[0] = j0; J[1] = j1;
                // A fixed 30 steps with no convergence check. Newton from (1,1) reaches the root
                // (1.414214, 2.121320) well within that.
                for (int it = 0; it < 30; it++)
                {
                    pc.PC_ComputeRHS(X, F);
                    pc.PC_ComputeJacobian(X, J);
                    Assert.True(pc.PC_ComputeNewDelta(J, F, dx));
                    // The step is subtracted, so dx must be returned as J⁻¹F.
                    X[0] -= dx[0]; X[1] -= dx[1];
                }
            }
            Assert.Equal(Math.Sqrt(2), X[0], 6);
            Assert.Equal(3 / Math.Sqrt(2), X[1], 6);
            // The native side holds only function pointers, which the GC does not see. This keeps
            // both delegates reachable until the last native call has finished.
            GC.KeepAlive(take); GC.KeepAlive(objective);
        }

        // Rule: an empty value (-32767) in gives an empty value out.
        [Fact]
        public void EmptyValueGivesEmptyResult()
        {
            Assert.All(new[]
            {
                pc.PC_Blend_ViscosityIndex1(FEMPTY), pc.PC_Blend_ViscosityFromIndex2Mix(FEMPTY), pc.PC_ViscosityIndex3(FEMPTY),
                pc.PC_CloudPointIndex1(FEMPTY), pc.PC_CloudPointIndex2(FEMPTY), pc.PC_PourPointFromIndex2Mix(FEMPTY),
                pc.PC_FlashPointIndex1(FEMPTY), pc.PC_FreezePointIndex2(FEMPTY), pc.PC_RVPFromIndex1Mix(FEMPTY),
                pc.PC_SmokePointIndex(FEMPTY), pc.PC_Blend_CetaneIndexD976(35, FEMPTY), pc.PC_Blend_CetaneIndexD4737(FEMPTY, 480, 540, 620),
                pc.PC_MonClear(FEMPTY, 750), pc.PC_EstimateRefractIdx(FEMPTY, 850, 200), pc.PC_Aspen_API_RVP(FEMPTY),
            }, v => Assert.Equal(FEMPTY, v));
        }

        // Error paths: an unknown distillation type or a curve too short to convert comes back as given; empty or
        // impossible input gives false.
        [Fact]
        public void BadInputIsRefused()
        {
            // An unknown type, and a one-point curve that is too short to convert. Both still
            // return true and copy the input to the output.
            foreach (var (type, y) in new[] { ("D9999", new List<double> { 0, .5, 1 }), ("D86", new List<double> { .5 }) })
            {
                // Temperatures 100, 200 and 300 for yields 0, .5 and 1.
                List<double> t = y.Select(v => 100 + 200 * v).ToList(), outY = new List<double>(), outT = new List<double>();
                Assert.True(pc.ConvertDistTypeToTBP(type, y, t, outY, outT));
                Assert.Equal(y, outY);
                Assert.Equal(t, outT);
            }

            double v100 = 0, v210 = 0, ch = 0;
            Assert.False(pc.PC_Blend_TwuVisc(850, FEMPTY, ref v100, ref v210));
            Assert.False(pc.PC_Blend_estimateCtoHRatio(FEMPTY, 850, ref ch));

            // All amounts are zero, so the blend is refused and the output point is set to empty.
            double[] nbp = { 400, 500 }, none = { 0, 0 }, cut = { .5 }, d86 = { 0 };
            fixed (double* v = none, b = nbp, c = cut, d = d86)
                Assert.False(pc.PC_Blend_D86(v, b, 2, d, c, 1, true));
            Assert.Equal(FEMPTY, d86[0]);
        }

        // Rules of the managed correlations: the boiling point is capped at 2273.15 K for PC_mw; HYSYS's default
        // takes Bergman's light-end MW below 155 F; an index too large to turn back is empty.
        [Fact]
        public void ManagedCorrelationRules()
        {
            // 3000 K is above the 2273.15 K cap, so both calls see the same boiling point.
            Assert.Equal(pc.PC_mw(2273.15, 950, 0), pc.PC_mw(3000, 950, 0));
            // 155 F is about 341.48 K. 300 K lies below it and must match Bergman; 500 K lies
            // above it and must not.
            Assert.Equal(pc.PC_mw_bergman(300), pc.PC_mw_hysysDefault(300, 650));
            Assert.NotEqual(pc.PC_mw_bergman(500), pc.PC_mw_hysysDefault(500, 850));
            // An index of 10 is too large to turn back.
            Assert.Equal(FEMPTY, pc.PC_ViscosityFromIndex3Mix(10));
        }
    }
}
