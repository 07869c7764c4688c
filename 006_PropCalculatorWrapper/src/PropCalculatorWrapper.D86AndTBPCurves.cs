/*
 * Derives distillation-curve points, and cold-flow and ignition properties, for an assay cut from
 * its per-micro-cut data. The curve methods take the cut's volume, mass or mole fractions and
 * normalise them to sum to one. They pair those fractions with micro-cut boiling temperatures in
 * Kelvin and hand both to PC_Blend_D86 or Blend_TBP, then convert the Kelvin result to Celsius.
 * D86_xPlot and TBP_xPlot can first splice light-end yield data in ahead of the micro-cut points.
 * Flash point, cetane index and distillation yield build on these curve methods, while aniline
 * point and pour point blend component values directly and fall back to bulk correlations when the
 * blend gives nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Returns the flash point in °C, or FEMPTY. Only iMethod 0 is handled, so any other method
        /// returns FEMPTY. The volume-weighted index blend is tried first, and a correlation on the
        /// D86 10% point is the fallback.
        /// </summary>
        private unsafe double ABMLFlashPoint(int phase, CutInfo cutinf, int iMethod, double param1, double param2, double param3, double param4)
        {
            double retVal = FEMPTY;
            double sum = 0;
            double fpIndex = 0;
            double fp;
            double secsum = FEMPTY;
            double[] CBTs = GetAfamMicroCutProps("CentroidBoilTemp");
            double[] Fps = GetAfamMicroCutProps("FlashPoint");
            double Rhos = FEMPTY;
            if (iMethod == 0)                                                   //ABML Index method
            {
                for (int i = 0; i < Fps.Count(); i++)
                {
                    if (Fps[i] < 0.001) continue;                     //skip flash point 0K or 32767
                    if (Fps[i] == FEMPTY) continue;
                    // sum tracks the volume fraction that has a usable flash point, so the 0.95
                    // test below asks that valid components cover more than 95% of the cut.
                    sum += cutinf.myVolcomposition[i];
                    // Each component flash point is turned into an additive index and weighted by
                    // volume. FlashPointFromIndex1Mix turns the mixed index back into Kelvin.
                    fp = FlashPointIndex1(Fps[i]);
                    fpIndex += cutinf.myVolcomposition[i] * fp;
                }
                // The index result is used only when the index is positive and valid components
                // cover over 95% of the volume. For example, a cut with 10% of its volume lacking
                // flash points falls through to the D86 correlation.
                if (fpIndex > 1e-06 && sum > 0.95)
                {
                    retVal = FlashPointFromIndex1Mix(fpIndex) - 273.15;
                }
                else
                {
                    // Seven slots receive from API6TBPtoD86 the D86 temperatures in °C at 1, 10,
                    // 30, 50, 70, 90 and 100% distilled. Slot 1 is the 10% point.
                    double* D86_6 = stackalloc double[7];
                    if (API6TBPtoD86(phase, cutinf, D86_6))            //if flash point index method does not work, try D86 mehotd
                    {
                        if (D86_6[1] != FEMPTY)
                        {
                            // Clamps to 1 K so that st stays positive for both the division and
                            // the logarithm.
                            if (D86_6[1] < -273.15) D86_6[1] = -272.15;
                            double st = D86_6[1] + 273.15;
                            // Gives the reciprocal flash temperature in Kelvin from the 10% D86
                            // point in Kelvin. Example: st = 400 K gives -0.024209 + 0.0071237 +
                            // 0.0205232 = 0.0034379, so 1/0.0034379 = 290.9 K, which is 17.7 °C.
                            retVal = -0.024209 + 2.84947 / st + 0.0034254 * Math.Log(st);
                            retVal = 1.0 / retVal;
                            retVal -= 273.15;
                            // Results outside -25 to 600 °C are reported as missing rather than
                            // returned.
                            if (retVal < -25 || retVal > 600)
                            {
                                retVal = FEMPTY;
                            }
                        }

                        else
                        {
                            retVal = FEMPTY;
                        }
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Computes a cetane index from the D86 10, 50 and 90% temperatures and the standard liquid
        /// density. method 1 uses the D976 blend and method 2 the D4737 blend; any other value
        /// returns FEMPTY. The curve points are taken with phase 4 on a volume basis.
        /// </summary>
        private unsafe double CetaneIndex(CutInfo cutinf, int phase, int method)
        {
            double retVal = FEMPTY;
            double[] D86_6 = new double[7];
            double D86Prop10 = FEMPTY, D86Prop50 = FEMPTY, D86Prop90 = FEMPTY;
            D86_xPlot(4, cutinf, 10, &D86Prop10, 0);
            D86_xPlot(4, cutinf, 50, &D86Prop50, 0);
            D86_xPlot(4, cutinf, 90, &D86Prop90, 0);
            // If any curve point is missing, the index is undefined.
            if (D86Prop10 == FEMPTY || D86Prop50 == FEMPTY || D86Prop90 == FEMPTY) return FEMPTY;

            double StdLiqDensity = ReCutStdLiquidDensity(cutinf);
            if (StdLiqDensity == FEMPTY) return FEMPTY;
            // Dividing by NBS_RO60 turns the density into the specific gravity that both branches
            // expect.
            StdLiqDensity /= NBS_RO60;

            if (method == 1)
            {
                // Converts specific gravity to API gravity: SG 0.85 gives 141.5 / 0.85 - 131.5 =
                // 34.97.
                double st = 141.5 / StdLiqDensity - 131.5;
                // The blend routines take temperatures in Kelvin, while D86_xPlot returns Celsius.
                D86Prop50 += 273.15;
                retVal = Blend_CetaneIndexD976(st, D86Prop50);   // method D976
            }
            else if (method == 2)
            {
                // D4737 takes the specific gravity itself, not API gravity, plus the three points
                // in Kelvin.
                D86Prop10 += 273.15;
                D86Prop50 += 273.15;
                D86Prop90 += 273.15;
                retVal = Blend_CetaneIndexD4737(StdLiqDensity, D86Prop10, D86Prop50, D86Prop90);  // method D4737
            }
            return retVal;
        }
        /// <summary>
        /// Returns the aniline point in °C. Component aniline points in Kelvin are weighted by
        /// volume. The sum is not divided by the covered fraction, so a component without a value
        /// counts as zero.
        /// </summary>
        private double AnilinPoint(int phase, CutInfo cutinf, int iMethod)
        {
            double retVal = FEMPTY;
            double Sum = 0;
            double[] APs = GetAfamMicroCutProps("AnilinePoint");
            for (int i = 0; i < cutinf.myVolcomposition.Length; i++)
            {
                if (APs[i] == FEMPTY) continue;
                Sum += cutinf.myVolcomposition[i] * APs[i];
            }
            // A sum at or below 1e-08 means no component supplied a value, which triggers the
            // correlation below.
            if (Sum > 1e-08) Sum -= 273.15;
            else Sum = FEMPTY;
            retVal = Sum;
            if (retVal == FEMPTY)
            {
                double StdLiqDensity = ReCutStdLiquidDensity(cutinf);
                // Dividing by 998.995 gives the specific gravity from which the API gravity st is
                // formed.
                StdLiqDensity /= 998.995;
                double st = 141.5 / StdLiqDensity - 131.5;
                double CBT = ReCutCentroidBoilTemp(cutinf);
                // Converts the centroid boiling temperature from °C to Rankine: 200 °C gives
                // 473.15 × 1.8 = 851.67 °R.
                double R = (CBT + 273.15) * 1.8;
                // Gives the aniline point in °F from API gravity and the Rankine boiling point.
                // Math.Pow(R, 0) is 1, so the first term is 0.4 × API. With API 35 and R 851.67:
                // 14 + 269.98 - 298 = -14.02 °F.
                double rval = 0.4 * st * Math.Pow(R, 0) + 0.317 * R - 298.0;
                // Converts °F to °C, so -14.02 °F becomes -25.6 °C.
                retVal = (rval - 32) / (1.8);
            }
            return retVal;
        }
        /// <summary>
        /// Returns the aniline point in °F multiplied by the API gravity. Returns FEMPTY when
        /// either the aniline point or the density is missing. The aniline point is taken with
        /// phase 4 and method 0.
        /// </summary>
        private double AnilineGravityPoint(CutInfo cutinf)
        {
            double retVal = AnilinPoint(4, cutinf, 0);
            double StdLiqDensity = FEMPTY;
            StdLiqDensity = ReCutStdLiquidDensity(cutinf);
            if (StdLiqDensity != FEMPTY) StdLiqDensity /= NBS_RO60;
            if (StdLiqDensity != FEMPTY && retVal != FEMPTY)
            {
                // AnilinPoint returns °C, but the product is formed in °F, so 60 °C becomes 140
                // °F.
                retVal = (retVal * 9.0 / 5.0 + 32);
                // Scales the specific gravity back to a density by 998.995. Then 141500 over that
                // density equals 141.5 over the density in thousands, which gives API gravity.
                StdLiqDensity *= 998.995;
                double st = 141500.0 / StdLiqDensity - 131.5;
                retVal = st * retVal;
            }
            else retVal = FEMPTY;
            return retVal;
        }
        /// <summary>
        /// Returns the pour point in °C. Each component's pour point in Kelvin is turned into the
        /// blending index exp(0.03 × °F), weighted by volume, and the sum is inverted. When no
        /// component has a value, a correlation on density, molecular weight and viscosity at 38 °C
        /// is used instead.
        /// </summary>
        private double RecutPourPoint(CutInfo cutinf)
        {
            double[] pps = GetAfamMicroCutProps("PourPoint");
            double Sum = 0;
            for (int i = 0; i < cutinf.myVolcomposition.Length; i++)
            {
                if (pps[i] == FEMPTY) continue;
                // Converts Kelvin to °F before forming the blending index.
                double ppsFT = (pps[i] - 273.15) * 1.8 + 32.0;
                double exp = Math.Exp(ppsFT * 0.03);
                // Example: equal volumes at 0 °F and 20 °F give 0.5 × 1 + 0.5 × 1.8221 = 1.4111.
                // Then ln(1.4111) / 0.03 = 11.5 °F, which is above the plain average of 10 °F.
                Sum += cutinf.myVolcomposition[i] * exp;
            }
            if (Sum > 1e-10)
            {
                Sum = Math.Log(Sum) / 0.03;
                // Converts back from °F to Kelvin, so both branches below hold Kelvin until the
                // final subtraction.
                Sum = (Sum - 32.0) / 1.8 + 273.15;
            }
            else Sum = FEMPTY;
            double retVal = Sum;
            double kv = ReCutKinematicViscosity(38.0, cutinf);                        //Cut kinematic viscosity at 38C


            // The correlation runs only when the blend gave nothing and a viscosity exists.
            // Otherwise a missing blend result stays FEMPTY.
            if (retVal == FEMPTY && kv != FEMPTY)
            {
                double vist = kv;
                // The standard liquid density divided by 1000 serves as specific gravity in the
                // correlation.
                double stdldt = EvaluateProp(null, cutinf, "StdLiquidDensity", null, FEMPTY, -1) / 1000.0;
                double mwt = EvaluateProp(null, cutinf, "MolecularWeight", null, FEMPTY, -1);
                // The correlation result is in Kelvin, hence the 273.15 subtraction that follows.
                retVal = 130.47 * Math.Pow(stdldt, 2.970566)
                       * Math.Pow(mwt, 0.61235 - 0.47357 * stdldt)
                       * Math.Pow(vist, 0.310331 - 0.32834 * stdldt);
                retVal -= 273.15;
            }

            else if (retVal != FEMPTY) retVal -= 273.15;                             //K to C
            return retVal;
        }
        /// <summary>
        /// Fills D86_6 with seven D86 temperatures, at 1, 10, 30, 50, 70, 90 and 100% distilled.
        /// The blend runs on normalised fractions and the micro-cut FBPSI temperatures. An entry is
        /// converted to Celsius only when PC_Blend_D86 succeeds and the entry is not FEMPTY.
        /// </summary>
        private unsafe bool API6TBPtoD86(int phase, CutInfo cutinf, double* D86_6)
        {
            // DP_SUB fixes the fraction basis: 0 is volume, 1 is mass, any other value is mole.
            // With 0, the volume branch is taken.
            int DP_SUB = 0;
            // These are the fractions distilled at which D86 temperatures are requested.
            // ABMLFlashPoint reads index 1, the 10% point.
            double[] m_Percentages = { 0.01, 0.10, 0.30, 0.50, 0.70, 0.90, 1.0 };
            double* mp = stackalloc double[7];
            for (int i = 0; i < 7; i++)
            {
                mp[i] = m_Percentages[i];
            }
            // The flag tells PC_Blend_D86 whether every micro-cut has a centroid boiling
            // temperature. A null array or any FEMPTY entry clears it.
            bool normalOrRawBoilingPoint = true;
            double[] CBTs = GetAfamMicroCutProps("CentroidBoilTemp");
            if (CBTs == null) normalOrRawBoilingPoint = false;
            if (normalOrRawBoilingPoint)
            {
                for (int loop = 0; loop < CBTs.Count(); loop++)
                {
                    if (CBTs[loop] == FEMPTY)
                    {
                        normalOrRawBoilingPoint = false;
                        break;
                    }
                }
            }

            double[] Tbp2FBPpoints = GetAfamMicroCutFBPSI();
            double* tbp2FBPpoints = stackalloc double[Tbp2FBPpoints.Length];
            for (int loop = 0; loop < Tbp2FBPpoints.Length; loop++)
            {
                // FBPSI values are shifted by 273.15 into Kelvin, the unit the blend works in.
                tbp2FBPpoints[loop] = Tbp2FBPpoints[loop] + 273.15;
            }
            double* Xb = stackalloc double[cutinf.myVolcomposition.Count()];
            double Sum = 0;
            if (DP_SUB == 0)
            {
                for (int i = 0; i < cutinf.myVolcomposition.Count(); i++)
                {
                    Xb[i] = cutinf.myVolcomposition[i];
                    Sum += cutinf.myVolcomposition[i];
                }
            }
            else if (DP_SUB == 1)
            {
                for (int i = 0; i < cutinf.myMasscomposition.Count(); i++)
                {
                    Xb[i] = cutinf.myMasscomposition[i];
                    Sum += cutinf.myMasscomposition[i];
                }
            }

            else
            {
                for (int i = 0; i < cutinf.myMolcomposition.Count(); i++)
                {
                    Xb[i] = cutinf.myMolcomposition[i];
                    Sum += cutinf.myMolcomposition[i];
                }
            }

            // Normalising makes the fractions sum to one; for example, fractions 0.2 and 0.3
            // become 0.4 and 0.6. A total at or below 1e-06 is left unscaled.
            if (Sum > 1e-06)
            {
                for (int i = 0; i < cutinf.myVolcomposition.Length; i++)
                    Xb[i] /= Sum;
            }

            int* extrapolatedFlags = stackalloc int[cutinf.myVolcomposition.Count()];
            bool retVal = false;
            // The blend writes one result in Kelvin into D86_6 for each of the seven entries of
            // mp.
            retVal = PC_Blend_D86(Xb, tbp2FBPpoints, cutinf.myVolcomposition.Count(), D86_6, mp, 7, normalOrRawBoilingPoint);
            for (int i = 0; i < 7; i++)                                            // Kelvin converion to Centigrade
            {
                // Entries are converted only on success, so FEMPTY markers are never shifted by
                // 273.15.
                if (retVal == true && D86_6[i] != FEMPTY)
                {
                    D86_6[i] = D86_6[i] - 273.15;
                }
            }
            return true;
        }
        /// <summary>
        /// Inverts a distillation curve. Given a temperature inD86 in °C, it returns the percent
        /// distilled at which the curve chosen by curveType (TBP, D86, D2887 or D1160) reaches that
        /// temperature, or FEMPTY. Nine tabulated points bracket the answer, and a false-position
        /// search then refines it with the same curve routine.
        /// </summary>
        private unsafe double DistillationYield(CutInfo cutinf, int phase, double inD86, int curveType, int CompType = 0)
        {
            double tmp, dx, tmp2, tmp3, slope, testVal, hi, retVal = FEMPTY;
            try
            {
                double yield;
                // This array holds the temperatures of whichever curve curveType selects, one for
                // each percentage in m_Percentages.
                double[] D86_6 = new double[9];
                double[] m_Percentages = new double[9];
                double D86Val = FEMPTY;
                m_Percentages[0] = 0;
                m_Percentages[1] = 5;
                m_Percentages[2] = 10;
                m_Percentages[3] = 30;
                m_Percentages[4] = 50;
                m_Percentages[5] = 70;
                m_Percentages[6] = 90;
                m_Percentages[7] = 95;
                m_Percentages[8] = 100;
                dx = 0;
                hi = 100;
                double lowTemp = FEMPTY;
                double highTemp = FEMPTY;

                if (curveType == (int)NIT_XDATAOPTYPE.TBP)
                {
                    D86_6[0] = TBP_xPlot(phase, cutinf, 0, CompType);
                    D86_6[1] = TBP_xPlot(phase, cutinf, 5, CompType);
                    D86_6[2] = TBP_xPlot(phase, cutinf, 10, CompType);
                    D86_6[3] = TBP_xPlot(phase, cutinf, 30, CompType);
                    D86_6[4] = TBP_xPlot(phase, cutinf, 50, CompType);
                    D86_6[5] = TBP_xPlot(phase, cutinf, 70, CompType);
                    D86_6[6] = TBP_xPlot(phase, cutinf, 90, CompType);
                    D86_6[7] = TBP_xPlot(phase, cutinf, 95, CompType);
                    D86_6[8] = TBP_xPlot(phase, cutinf, 100, CompType);
                }
                else if (curveType == (int)NIT_XDATAOPTYPE.D86)
                {
                    // D86_xPlot writes through a pointer, so each point is copied out of D86Val
                    // before the next call overwrites it.
                    D86_xPlot(phase, cutinf, 0.0, &D86Val, CompType);
                    D86_6[0] = D86Val;
                    D86_xPlot(phase, cutinf, 5.0, &D86Val, CompType);
                    D86_6[1] = D86Val;
                    D86_xPlot(phase, cutinf, 10.0, &D86Val, CompType);
                    D86_6[2] = D86Val;
                    D86_xPlot(phase, cutinf, 30.0, &D86Val, CompType);
                    D86_6[3] = D86Val;
                    D86_xPlot(phase, cutinf, 50.0, &D86Val, CompType);
                    D86_6[4] = D86Val;
                    D86_xPlot(phase, cutinf, 70.0, &D86Val, CompType);
                    D86_6[5] = D86Val;
                    D86_xPlot(phase, cutinf, 90.0, &D86Val, CompType);
                    D86_6[6] = D86Val;
                    D86_xPlot(phase, cutinf, 95.0, &D86Val, CompType);
                    D86_6[7] = D86Val;
                    D86_xPlot(phase, cutinf, 100.0, &D86Val, CompType);
                    D86_6[8] = D86Val;
                }
                else if (curveType == (int)NIT_XDATAOPTYPE.D2887)
                {
                    D86_6[0] = D2887_xPlot(phase, cutinf, 0);
                    D86_6[1] = D2887_xPlot(phase, cutinf, 5);
                    D86_6[2] = D2887_xPlot(phase, cutinf, 10);
                    D86_6[3] = D2887_xPlot(phase, cutinf, 30);
                    D86_6[4] = D2887_xPlot(phase, cutinf, 50);
                    D86_6[5] = D2887_xPlot(phase, cutinf, 70);
                    D86_6[6] = D2887_xPlot(phase, cutinf, 90);
                    D86_6[7] = D2887_xPlot(phase, cutinf, 95);
                    D86_6[8] = D2887_xPlot(phase, cutinf, 100);
                }
                else if (curveType == (int)NIT_XDATAOPTYPE.D1160)
                {
                    D86_6[0] = D1160_xPlot(cutinf, phase, 0, CompType);
                    D86_6[1] = D1160_xPlot(cutinf, phase, 5, CompType);
                    D86_6[2] = D1160_xPlot(cutinf, phase, 10, CompType);
                    D86_6[3] = D1160_xPlot(cutinf, phase, 30, CompType);
                    D86_6[4] = D1160_xPlot(cutinf, phase, 50, CompType);
                    D86_6[5] = D1160_xPlot(cutinf, phase, 70, CompType);
                    D86_6[6] = D1160_xPlot(cutinf, phase, 90, CompType);
                    D86_6[7] = D1160_xPlot(cutinf, phase, 95, CompType);
                    D86_6[8] = D1160_xPlot(cutinf, phase, 100, CompType);
                }
                else
                {
                    return retVal;                           // If the curve type is something other then TBP D86 D2887 D1160, return
                }

                // The forward scan keeps the last valid point below inD86, which is the highest
                // percentage still cooler. Points at or below -273.15 are skipped. For example,
                // with 180 °C at 30% and 220 °C at 50%, inD86 = 200 gives lowTemp 180 and dx 30.
                for (int loop = 0; loop < 9; loop++)
                {
                    if (D86_6[loop] > -273.15 && inD86 > D86_6[loop])
                    {
                        lowTemp = D86_6[loop];
                        dx = m_Percentages[loop];
                    }
                }
                // The backward scan keeps the lowest-percentage point hotter than inD86. In the
                // example that is 220 °C at 50%, so hi = 50. A point exactly equal to inD86 sets
                // neither bound.
                for (int loop = 8; loop >= 0; loop--)
                {
                    if (D86_6[loop] > -273.15 && inD86 < D86_6[loop])
                    {
                        highTemp = D86_6[loop];
                        hi = m_Percentages[loop];
                    }
                }
                // No hotter point but a valid 100% point means inD86 is at or beyond the end of
                // the curve. This test runs before the 0% test.
                if (highTemp == FEMPTY && D86_6[8] > -273.15)
                {
                    retVal = 100.0;                                   // If input distillation temperature is larger than 100% cut, retrun 100%
                    return retVal;
                }
                // No cooler point but a valid 0% point means inD86 is at or below the start of the
                // curve.
                if (lowTemp == FEMPTY && D86_6[0] > -273.15)
                {
                    retVal = 0.0;                                    // If input distillation temperature is smaller than 0% cut, retrun 0%
                    return retVal;
                }
                // A missing bound with no valid end point leaves nothing to interpolate between.
                if (lowTemp == FEMPTY || highTemp == FEMPTY)
                {
                    retVal = FEMPTY;
                    return retVal;
                }
                // tmp is positive and tmp2 is negative; they are the temperature gaps from each
                // bracket end to the target.
                tmp = inD86 - lowTemp;
                tmp2 = inD86 - highTemp;
                slope = hi - dx;
                // The false-position search is capped at 200 steps. If no step converges, retVal
                // stays FEMPTY.
                for (int ic = 0; ic < 200; ic++)
                {

                    // Interpolates linearly within the bracket. In the example: 30 + 20 × 20 / (20
                    // + 20) = 40%.
                    yield = dx + slope * (tmp / (tmp - tmp2));
                    if (curveType == (int)NIT_XDATAOPTYPE.TBP)
                    {
                        D86Val = TBP_xPlot(phase, cutinf, yield, CompType);
                    }
                    else if (curveType == (int)NIT_XDATAOPTYPE.D86)
                    {
                        D86_xPlot(phase, cutinf, yield, &D86Val, CompType);
                    }
                    else if (curveType == (int)NIT_XDATAOPTYPE.D2887)
                    {
                        D86Val = D2887_xPlot(phase, cutinf, yield);
                    }
                    else if (curveType == (int)NIT_XDATAOPTYPE.D1160)
                    {
                        D86Val = D1160_xPlot(cutinf, phase, yield, CompType);
                    }
                    tmp3 = inD86 - D86Val;
                    // A failed curve evaluation ends the search with FEMPTY.
                    if (D86Val == FEMPTY)
                    {
                        return retVal;
                    }
                    // If the curve is still below the target at this yield, the yield becomes the
                    // new lower end; otherwise it becomes the upper end. testVal holds how far the
                    // moved end shifted.
                    if (tmp3 > 0)
                    {
                        testVal = dx - yield;
                        dx = yield;
                        tmp = tmp3;

                    }
                    else
                    {
                        testVal = hi - yield;
                        hi = yield;
                        tmp2 = tmp3;
                    }
                    slope = hi - dx;
                    // The search has converged when a bracket end moved by less than 0.001
                    // percentage points, or when the temperature misses the target by at most
                    // 0.0001 °C.
                    if (Math.Abs(testVal) < 0.001 || Math.Abs(tmp3) <= 0.0001)
                    {
                        retVal = yield;
                        break;
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }

            return retVal;
        }
        /// <summary>
        /// Builds a CutInfo sized to the assay's micro-cut count, fills its compositions from the
        /// assay, and delegates to the CutInfo overload.
        /// </summary>
        private unsafe bool D86_x(IAfamAssay assay, IAfamCutDescription cut, int phase, double perc, double* retD86, int CompType = 0)
        {
            CutInfo cutinf = new CutInfo(cut, assay.MicroCuts.Cuts.Cuts.Count());
            getCutComposition(assay, cut, cutinf);

            return D86_x(phase, cutinf, perc, retD86, CompType);
        }
        /// <summary>
        /// Writes through retD86 the D86 temperature in °C at perc percent distilled. Returns false
        /// when perc is outside 0 to 100, or when there are no centroid boiling temperatures. If
        /// the blend fails, retD86 keeps whatever value the caller set. The micro-cut centroid
        /// boiling temperatures are passed to the blend unchanged.
        /// </summary>
        private unsafe bool D86_x(int phase, CutInfo cutinf, double perc, double* retD86, int CompType)

        {
            if (perc < 0.0 || perc > 100.0) return false;
            double* mplus = stackalloc double[1];
            double* mpow = stackalloc double[1];
            *mplus = perc / 100.0;

            double[] CBTs = GetAfamMicroCutProps("CentroidBoilTemp");
            bool normalOrRawBoilingPoint = true;
            if (CBTs == null) normalOrRawBoilingPoint = false;
            if (normalOrRawBoilingPoint)
            {
                for (int loop = 0; loop < CBTs.Length; loop++)
                {
                    if (CBTs[loop] == FEMPTY)
                    {
                        normalOrRawBoilingPoint = false;
                        break;
                    }
                }
            }
            double[] Tbp2FBPpoints = GetAfamMicroCutProps("CentroidBoilTemp");
            // Without centroid boiling temperatures there is nothing to blend, so false is
            // returned.
            if (Tbp2FBPpoints == null) return false;
            double* tbp2FBPpoints = stackalloc double[Tbp2FBPpoints.Length];
            for (int loop = 0; loop < Tbp2FBPpoints.Length; loop++)
            {
                tbp2FBPpoints[loop] = Tbp2FBPpoints[loop];
            }

            double* Xb = stackalloc double[cutinf.myVolcomposition.Length];
            double Sum = 0;
            // CompType selects the fraction basis: 0 is volume, 1 is mass, any other value is
            // mole.
            if (CompType == 0)
            {
                for (int i = 0; i < cutinf.myVolcomposition.Count(); i++)
                {
                    Xb[i] = cutinf.myVolcomposition[i];
                    Sum += Xb[i];
                }
            }
            else if (CompType == 1)
            {
                for (int i = 0; i < cutinf.myMasscomposition.Count(); i++)
                {
                    Xb[i] = cutinf.myMasscomposition[i];
                    Sum += Xb[i];
                }
            }

            else
            {
                for (int i = 0; i < cutinf.myMolcomposition.Count(); i++)
                {
                    Xb[i] = cutinf.myMolcomposition[i];
                    Sum += Xb[i];
                }
            }

            if (Sum > 1e-06)
            {
                for (int i = 0; i < cutinf.myVolcomposition.Length; i++)
                    Xb[i] /= Sum;
            }
            int* extrapolatedFlags = stackalloc int[cutinf.myVolcomposition.Length];
            bool retVal = false;
            // The one target fraction in mplus produces one temperature in mpow. An all-zero
            // composition marks the result as missing instead.
            if (Sum > 0) retVal = PC_Blend_D86(Xb, tbp2FBPpoints, cutinf.myVolcomposition.Count(), mpow, mplus, 1, normalOrRawBoilingPoint);
            else *mpow = FEMPTY;
            // Only a successful, non-missing blend result is written out, converted from Kelvin.
            if (retVal == true && *mpow != FEMPTY) *retD86 = *mpow - 273.15;
            return true;
        }
        /// <summary>
        /// Writes through retD86 the D86 temperature in °C at perc percent distilled, or FEMPTY
        /// when the blend fails. Returns false only for perc outside 0 to 100. When an assay is
        /// loaded and the first micro-cut has a positive fraction, light-end yield data may replace
        /// that micro-cut with several finer points before blending.
        /// </summary>
        private unsafe bool D86_xPlot(int phase, CutInfo cutinf, double perc, double* retD86, int CompType)

        {
            if (perc < 0.0 || perc > 100.0) return false;
            double* mplus = stackalloc double[1];
            double* mpow = stackalloc double[1];
            *mplus = perc / 100.0;

            double[] CBTs = GetAfamMicroCutProps("CentroidBoilTemp");
            bool normalOrRawBoilingPoint = true;
            if (CBTs == null) normalOrRawBoilingPoint = false;
            if (normalOrRawBoilingPoint)
            {
                for (int loop = 0; loop < CBTs.Length; loop++)
                {
                    if (CBTs[loop] == FEMPTY)
                    {
                        normalOrRawBoilingPoint = false;
                        break;
                    }
                }
            }

            List<double> TBPDataTemps = new List<double>();
            List<double> TBPDataYields = new List<double>();
            bool DataOption = false;
            // Light-end data are looked up only for a cut that actually contains the first
            // micro-cut.
            if (_myAssay != null && cutinf.myVolcomposition[0] > 0)
            {
                // stringID names the yield column and stringID0 the composition column on the
                // chosen basis. propVal is the first micro-cut's fraction on that basis.
                string stringID0, stringID;
                double propVal = 0;
                if (CompType == 0)
                {
                    stringID = "CutYieldByVol";
                    stringID0 = "VolumeComposition";
                    propVal = cutinf.myVolcomposition[0];
                }
                else if (CompType == 1)
                {
                    stringID = "CutYieldByWt";
                    stringID0 = "MassComposition";
                    propVal = cutinf.myMasscomposition[0];
                }

                else
                {
                    stringID = "CutYieldByMol";
                    stringID0 = "MoleComposition";
                    propVal = cutinf.myMolcomposition[0];
                }

                List<string> cols = new List<string>();

                // On success, TBPDataTemps (in °C) and TBPDataYields are filled with matching
                // light-end points.
                DataOption = LightEndCompByYield(_myAssay, stringID, stringID0, cols, TBPDataTemps, TBPDataYields, propVal);
            }

            if (DataOption)
            {
                double[] FBPs2 = GetAfamMicroCutFBP();
                // The light-end points take the place of micro-cut 0, hence the -1. For example, 3
                // light-end points and 5 micro-cut points give 7 slots: slots 0-2 hold light ends
                // and slots 3-6 hold micro-cuts 1-4.
                int numPts = FBPs2.Length + TBPDataTemps.Count - 1;
                double* tbp2FBPpoints = stackalloc double[numPts];
                int i = 0;
                for (; i < TBPDataTemps.Count; i++)
                {
                    tbp2FBPpoints[i] = TBPDataTemps[i] + 273.15;
                }

                // i becomes the last light-end slot, so micro-cut loop lands at loop + i, and
                // micro-cut 0 is dropped.
                i--;
                for (int loop = 1; loop < FBPs2.Length; loop++)
                {
                    tbp2FBPpoints[loop + i] = FBPs2[loop];
                }

                double* Xb = stackalloc double[numPts];
                double Sum = 0;
                i = 0;
                // Yields fill the same leading slots as the light-end temperatures, which keeps
                // fractions and temperatures aligned.
                for (; i < TBPDataYields.Count; i++)
                {
                    Sum += TBPDataYields[i];
                    Xb[i] = TBPDataYields[i];
                }
                i--;
                // The remaining micro-cut fractions follow the light-end yields, skipping
                // micro-cut 0 just as the temperatures did.
                if (CompType == 0)
                {
                    for (int loop = 1; loop < cutinf.myVolcomposition.Count(); loop++)
                    {
                        Xb[loop + i] = cutinf.myVolcomposition[loop];
                        Sum += cutinf.myVolcomposition[loop];
                    }
                }
                else if (CompType == 1)
                {
                    for (int loop = 1; loop < cutinf.myMasscomposition.Count(); loop++)
                    {
                        Xb[loop + i] = cutinf.myMasscomposition[loop];
                        Sum += cutinf.myMasscomposition[loop];
                    }
                }

                else
                {
                    for (int loop = 1; loop < cutinf.myMolcomposition.Count(); loop++)
                    {
                        Xb[loop + i] = cutinf.myMolcomposition[loop];
                        Sum += cutinf.myMolcomposition[loop];
                    }
                }

                // Normalisation runs over all merged slots, so the light-end yields and the
                // remaining fractions together sum to one.
                if (Sum > 1e-06)
                {
                    for (i = 0; i < numPts; i++)
                        Xb[i] /= Sum;
                }
                int* extrapolatedFlags = stackalloc int[cutinf.myVolcomposition.Length];
                bool retVal = false;
                if (Sum > 0) retVal = PC_Blend_D86(Xb, tbp2FBPpoints, numPts, mpow, mplus, 1, normalOrRawBoilingPoint);
                else *mpow = FEMPTY;
                // On failure this writes FEMPTY, so retD86 never keeps the caller's earlier value.
                if (retVal == true && *mpow != FEMPTY) *retD86 = *mpow - 273.15;
                else *retD86 = FEMPTY;
                return true;


            }


            else
            {

                // Without light-end data, the micro-cut FBP temperatures are passed unchanged,
                // without the 273.15 offset that API6TBPtoD86 applies to the FBPSI values.
                double[] FBPs = GetAfamMicroCutFBP();
                double* tbp2FBPpoints = stackalloc double[FBPs.Length];
                for (int loop = 0; loop < FBPs.Length; loop++)
                {
                    tbp2FBPpoints[loop] = FBPs[loop];
                }

                double* Xb = stackalloc double[cutinf.myVolcomposition.Length];
                double Sum = 0;
                if (CompType == 0)
                {
                    for (int i = 0; i < cutinf.myVolcomposition.Count(); i++)
                    {
                        Xb[i] = cutinf.myVolcomposition[i];
                        Sum += Xb[i];
                    }
                }
                else if (CompType == 1)
                {
                    for (int i = 0; i < cutinf.myMasscomposition.Count(); i++)
                    {
                        Xb[i] = cutinf.myMasscomposition[i];
                        Sum += Xb[i];
                    }
                }

                else
                {
                    for (int i = 0; i < cutinf.myMolcomposition.Count(); i++)
                    {
                        Xb[i] = cutinf.myMolcomposition[i];
                        Sum += Xb[i];
                    }
                }

                if (Sum > 1e-06)
                {
                    for (int i = 0; i < cutinf.myVolcomposition.Length; i++)
                        Xb[i] /= Sum;
                }
                int* extrapolatedFlags = stackalloc int[cutinf.myVolcomposition.Length];
                bool retVal = false;
                // The composition length sets the point count, so the fractions and FBP
                // temperatures are matched index by index.
                if (Sum > 0) retVal = PC_Blend_D86(Xb, tbp2FBPpoints, cutinf.myVolcomposition.Count(), mpow, mplus, 1, normalOrRawBoilingPoint);
                else *mpow = FEMPTY;
                if (retVal == true && *mpow != FEMPTY) *retD86 = *mpow - 273.15;
                else *retD86 = FEMPTY;
                return true;
            }

        }
        /// <summary>
        /// Returns the TBP temperature in °C at perc percent distilled, or FEMPTY for an
        /// out-of-range perc or a failed blend. It follows the same steps as D86_xPlot, including
        /// the light-end splice, but blends with Blend_TBP and returns the value directly.
        /// </summary>
        private unsafe double TBP_xPlot(int phase, CutInfo cutinf, double perc, int CompType)

        {
            double retTBPL = FEMPTY;
            if (perc < 0.0 || perc > 100.0)
            {
                retTBPL = FEMPTY;
                return retTBPL;
            }
            double* mplus = stackalloc double[1];
            double* mpow = stackalloc double[1];
            *mplus = perc / 100.0;
            *mpow = FEMPTY;

            double[] CBTs = GetAfamMicroCutProps("CentroidBoilTemp");
            bool normalOrRawBoilingPoint = true;
            if (CBTs == null) normalOrRawBoilingPoint = false;
            if (normalOrRawBoilingPoint)
            {
                for (int loop = 0; loop < CBTs.Length; loop++)
                {
                    if (CBTs[loop] == FEMPTY)
                    {
                        normalOrRawBoilingPoint = false;
                        break;
                    }
                }
            }

            List<double> TBPDataTemps = new List<double>();
            List<double> TBPDataYields = new List<double>();
            bool DataOption = false;
            // Uses the same light-end condition as D86_xPlot: an assay is loaded and micro-cut 0
            // is present in the cut.
            if (_myAssay != null && cutinf.myVolcomposition[0] > 0)
            {
                string stringID, stringID0;
                double propVal = 0;
                if (CompType == 0)
                {
                    stringID = "CutYieldByVol";
                    stringID0 = "VolumeComposition";
                    propVal = cutinf.myVolcomposition[0];
                }
                else if (CompType == 1)
                {
                    stringID = "CutYieldByWt";
                    stringID0 = "MassComposition";
                    propVal = cutinf.myMasscomposition[0];
                }

                else
                {
                    stringID = "CutYieldByMol";
                    stringID0 = "MoleComposition";
                    propVal = cutinf.myMolcomposition[0];
                }

                List<string> cols = new List<string>();

                DataOption = LightEndCompByYield(_myAssay, stringID, stringID0, cols, TBPDataTemps, TBPDataYields, propVal);
            }
            if (DataOption)
            {
                double[] FBPs2 = GetAfamMicroCutFBP();
                // Light-end points replace micro-cut 0, so the merged length is one less than the
                // two counts combined.
                int numPts = FBPs2.Length + TBPDataTemps.Count - 1;
                double* tbp2FBPpoints = stackalloc double[numPts];
                int i = 0;
                for (; i < TBPDataTemps.Count; i++)
                {
                    tbp2FBPpoints[i] = TBPDataTemps[i] + 273.15;
                }

                // Micro-cut loop goes to slot loop + i, directly after the last light-end slot.
                i--;
                for (int loop = 1; loop < FBPs2.Length; loop++)
                {
                    tbp2FBPpoints[loop + i] = FBPs2[loop];
                }

                double* Xb = stackalloc double[numPts];
                double Sum = 0;
                i = 0;
                for (; i < TBPDataYields.Count; i++)
                {
                    Sum += TBPDataYields[i];
                    Xb[i] = TBPDataYields[i];
                }
                i--;
                if (CompType == 0)
                {
                    for (int loop = 1; loop < cutinf.myVolcomposition.Count(); loop++)
                    {
                        Xb[loop + i] = cutinf.myVolcomposition[loop];
                        Sum += cutinf.myVolcomposition[loop];
                    }
                }
                else if (CompType == 1)
                {
                    for (int loop = 1; loop < cutinf.myMasscomposition.Count(); loop++)
                    {
                        Xb[loop + i] = cutinf.myMasscomposition[loop];
                        Sum += cutinf.myMasscomposition[loop];
                    }
                }

                else
                {
                    for (int loop = 1; loop < cutinf.myMolcomposition.Count(); loop++)
                    {
                        Xb[loop + i] = cutinf.myMolcomposition[loop];
                        Sum += cutinf.myMolcomposition[loop];
                    }
                }

                if (Sum > 1e-06)
                {
                    for (i = 0; i < numPts; i++)
                        Xb[i] /= Sum;
                }
                bool retVal = false;
                // Blend_TBP writes the Kelvin temperature for the single fraction in mplus into
                // mpow. mpow starts as FEMPTY, so a blend that leaves it untouched yields FEMPTY.
                retVal = Blend_TBP(Xb, tbp2FBPpoints, numPts, mpow, mplus, 1, normalOrRawBoilingPoint);
                if (retVal == true && *mpow != FEMPTY)
                {
                    retTBPL = *mpow - 273.15;
                }
                return retTBPL;
            }

            else
            {
                double[] FBPs = GetAfamMicroCutFBP();
                double* tbp2FBPpoints = stackalloc double[FBPs.Length];
                for (int loop = 0; loop < FBPs.Length; loop++)
                {
                    tbp2FBPpoints[loop] = FBPs[loop];
                }

                double* Xb = stackalloc double[cutinf.myVolcomposition.Length];
                double Sum = 0;
                if (CompType == 0)
                {
                    for (int i = 0; i < cutinf.myVolcomposition.Count(); i++)
                    {
                        Xb[i] = cutinf.myVolcomposition[i];
                        Sum += Xb[i];
                    }
                }
                else if (CompType == 1)
                {
                    for (int i = 0; i < cutinf.myMasscomposition.Count(); i++)
                    {
                        Xb[i] = cutinf.myMasscomposition[i];
                        Sum += Xb[i];
                    }
                }

                else
                {
                    for (int i = 0; i < cutinf.myMolcomposition.Count(); i++)
                    {
                        Xb[i] = cutinf.myMolcomposition[i];
                        Sum += Xb[i];
                    }
                }

                if (Sum > 1e-06)
                {
                    for (int i = 0; i < cutinf.myVolcomposition.Length; i++)
                        Xb[i] /= Sum;
                }
                bool retVal = false;
                // This fallback call passes two trailing FEMPTY arguments that the light-end call
                // omits.
                retVal = Blend_TBP(Xb, tbp2FBPpoints, cutinf.myVolcomposition.Count(), mpow, mplus, 1, normalOrRawBoilingPoint, FEMPTY, FEMPTY);
                if (retVal == true && *mpow != FEMPTY)
                {
                    retTBPL = *mpow - 273.15;
                }

                return retTBPL;
            }
        }
    }
}
