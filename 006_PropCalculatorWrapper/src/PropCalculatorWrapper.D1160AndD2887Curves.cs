/*
 * Predicts distillation-curve temperatures and cut yields for an assay cut by blending its
 * micro-cut composition. D1160_xPlot and D2887_xPlot first turn a percent into a fraction. They
 * can replace the first micro cut with light-end components found through LightEndCompByYield,
 * then normalise the composition and pass stack pointer arrays to PC_Blend_D1160 or
 * PC_Blend_ModifiedD2887. A usable result has 273.15 subtracted; otherwise FEMPTY is returned.
 * AFAM_TBPtoD1160 converts a four-point TBP curve to D1160, Blend_ModifiedD2887 builds a D2887
 * point from component boiling points, and AfamCutYield sums micro-cut yields inside a cut's
 * temperature range. The methods share the assay in _myAssay and use FEMPTY to mark a missing
 * value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : BelneLia.TorroRex.Infrastructure.IAfamCalculateAssay
    {
        /// <summary>
        /// Returns the temperature at perc percent on the D1160 blend curve for cutinf. CompType
        /// picks the basis: 0 is volume, 1 is mass, and any other value is mole. The result is the
        /// blend output minus 273.15, or FEMPTY when perc is outside 0–100, the composition total
        /// is zero, or the blend fails.
        /// </summary>
        private unsafe double D1160_xPlot(CutInfo cutinf, int phase, double perc, int CompType)
        {
            double PredD2887 = FEMPTY;
            // Out-of-range percentages return FEMPTY at once; 0 and 100 themselves are accepted.
            if (perc < 0.0 || perc > 100.0)
            {
                return PredD2887;
            }

            double PredD160 = FEMPTY;
            // The blend routine takes a fraction, so 50 percent becomes 0.5; its address is passed
            // below as the single target cut point.
            double percentCutVal = perc / 100.0;

            // Fetches each micro cut's CentroidBoilTemp values. validCutProperty becomes false if
            // the array is missing or any entry is FEMPTY, and that flag is forwarded to the blend
            // call.
            double[] stdLiquidDensity = GetAfamMicroCutProps("CentroidBoilTemp", null);
            bool validCutProperty = true;
            if (stdLiquidDensity == null)
                validCutProperty = false;
            else
            {
                for (int i = 0; i < stdLiquidDensity.Length; ++i)
                    if (stdLiquidDensity[i] == FEMPTY)
                    {
                        validCutProperty = false;
                        break;
                    }
            }

            List<double> lendMolarCutMassLiq = new List<double>();
            List<double> lendMolarCutBoilTemperature = new List<double>();
            bool useLendForFreeze = false;
            // Light ends are only looked up when an assay is loaded and the first micro cut has a
            // positive fraction. The test reads the volume composition's first entry for every
            // CompType.
            if (this._myAssay != null && cutinf.myVolcomposition[0] > 0)
            {
                string yieldProp;
                string compositionProp;
                double yieldVal = 0;
                // Picks the yield and composition property names for the basis and passes the
                // cut's own first fraction as the yield, so LightEndCompByYield scales the
                // light-end fractions by that amount.
                if (CompType == 0)
                {
                    yieldProp = "CutYieldByVol";
                    compositionProp = "VolumeComposition";
                    yieldVal = cutinf.myVolcomposition[0];
                }
                else if (CompType == 1)
                {
                    yieldProp = "CutYieldByWt";
                    compositionProp = "MassComposition";
                    yieldVal = cutinf.myMasscomposition[0];
                }
                else
                {
                    yieldProp = "CutYieldByMol";
                    compositionProp = "MoleComposition";
                    yieldVal = cutinf.myMolcomposition[0];
                }
                List<string> errMsg = new List<string>();
                // On success the boiling-point and fraction lists come back sorted by rising
                // boiling point, and errMsg is filled with the matching component names.
                useLendForFreeze = LightEndCompByYield(this._myAssay, yieldProp, compositionProp, errMsg, lendMolarCutBoilTemperature, lendMolarCutMassLiq, yieldVal);
            }
            if (useLendForFreeze)
            {
                double[] CutsTemperatures = GetAfamMicroCutFBP();
                // The light ends take the place of micro cut 0, so the point count is micro cuts
                // plus light ends minus one; for example, 50 micro cuts and 4 light ends give 53
                // points.
                int Ncuts = CutsTemperatures.Length + lendMolarCutMassLiq.Count - 1;
                double* Tvals = stackalloc double[Ncuts];
                int i = 0;
                for (; i < lendMolarCutBoilTemperature.Count; ++i)
                {
                    // Adds 273.15 to the light-end boiling points, the Celsius-to-Kelvin offset,
                    // before they sit beside the micro-cut FBPs.
                    Tvals[i] = lendMolarCutBoilTemperature[i] + 273.15;
                }
                // Steps i back to the last light-end slot so micro cut c1, starting at 1, lands at
                // c1+i; with 4 light ends, micro cut 1 goes to index 4.
                --i;
                for (int c1 = 1; c1 < CutsTemperatures.Length; c1++)
                {
                    Tvals[c1 + i] = CutsTemperatures[c1];
                }
                double* myVol = stackalloc double[Ncuts];
                double mytotVol = 0;
                // Fractions are copied in the same layout as Tvals, light ends first and then
                // micro cuts from index 1 on, while mytotVol gathers their sum.
                i = 0;
                for (; i < lendMolarCutMassLiq.Count; ++i)
                {
                    mytotVol += lendMolarCutMassLiq[i];
                    myVol[i] = lendMolarCutMassLiq[i];
                }
                --i;
                if (CompType == 0)
                {
                    for (int c1 = 1; c1 < cutinf.myVolcomposition.Count(); c1++)
                    {
                        myVol[c1 + i] = cutinf.myVolcomposition[c1];
                        mytotVol += cutinf.myVolcomposition[c1];
                    }
                }
                else if (CompType == 1)
                {
                    for (int c1 = 1; c1 < cutinf.myMasscomposition.Count(); c1++)
                    {
                        myVol[c1 + i] = cutinf.myMasscomposition[c1];
                        mytotVol += cutinf.myMasscomposition[c1];
                    }
                }
                else
                {
                    for (int c1 = 1; c1 < cutinf.myMolcomposition.Count(); c1++)
                    {
                        myVol[c1 + i] = cutinf.myMolcomposition[c1];
                        mytotVol += cutinf.myMolcomposition[c1];
                    }
                }
                // Normalises to a sum of one only when the total exceeds 1e-6. A positive total at
                // or below that is passed on as it is, and a zero total skips the blend and leaves
                // FEMPTY.
                if (mytotVol > 1e-6)
                    for (int ix = 0; ix < Ncuts; ++ix) myVol[ix] /= mytotVol;
                bool bresult = false;
                // PC_Blend_D1160 gets one target cut point and writes the blended temperature into
                // PredD160 through its pointer; success needs both a true result and a non-FEMPTY
                // value.
                if (mytotVol > 0)
                    bresult = PC_Blend_D1160(myVol, Tvals, Ncuts, &PredD160, &percentCutVal, 1, validCutProperty);
                else
                    PredD160 = FEMPTY;
                if (bresult && PredD160 != FEMPTY)
                {
                    // Subtracts 273.15, the Kelvin-to-Celsius offset, from the blend result.
                    PredD2887 = PredD160 - 273.15;
                }
            }
            else
            {
                // Without light ends the micro cuts are blended as they stand: each FBP and
                // composition entry is copied to stack memory index for index.
                double[] CutsTemperatures = GetAfamMicroCutFBP();
                double* Tvals = stackalloc double[CutsTemperatures.Length];
                for (int ix = 0; ix < CutsTemperatures.Length; ++ix)
                {
                    Tvals[ix] = CutsTemperatures[ix];
                }
                double* myVol = stackalloc double[cutinf.myVolcomposition.Length];
                double mytotVol = 0;
                if (CompType == 0)
                {
                    for (int c1 = 0; c1 < cutinf.myVolcomposition.Count(); c1++)
                    {
                        myVol[c1] = cutinf.myVolcomposition[c1];
                        mytotVol += cutinf.myVolcomposition[c1];
                    }
                }
                else if (CompType == 1)
                {
                    for (int c1 = 0; c1 < cutinf.myMasscomposition.Count(); c1++)
                    {
                        myVol[c1] = cutinf.myMasscomposition[c1];
                        mytotVol += cutinf.myMasscomposition[c1];
                    }
                }
                else
                {
                    for (int c1 = 0; c1 < cutinf.myMolcomposition.Count(); c1++)
                    {
                        myVol[c1] = cutinf.myMolcomposition[c1];
                        mytotVol += cutinf.myMolcomposition[c1];
                    }
                }
                if (mytotVol > 1e-6)
                    for (int ix = 0; ix < cutinf.myVolcomposition.Length; ++ix) myVol[ix] /= mytotVol;
                bool bresult = false;
                if (mytotVol > 0)
                    bresult = PC_Blend_D1160(myVol, Tvals, cutinf.myVolcomposition.Count(), &PredD160, &percentCutVal, 1, validCutProperty);
                else
                    PredD160 = FEMPTY;
                if (bresult && PredD160 != FEMPTY)
                {
                    PredD2887 = PredD160 - 273.15;
                }
            }
            return PredD2887;
        }
        /// <summary>
        /// Converts four TBP temperatures in TBP_4 into four D1160 temperatures written to D1160,
        /// both on the Kelvin scale, and works in Fahrenheit internally. Both arrays need at least
        /// four entries, and false is returned with D1160 untouched unless the TBP points strictly
        /// increase.
        /// </summary>
        public bool AFAM_TBPtoD1160(double[] TBP_4, double[] D1160)
        {
            double[] myTBP = new double[4];
            int i;
            // These four coefficients form a quartic in the TBP gap for the two upper intervals;
            // the lowest interval uses its own coefficients further down.
            double a1 = 0.685678537220348;
            double a2 = 0.0042759265677684;
            double a3 = -2.1124117491544803e-05;
            double a4 = 3.93440177898749e-08;



            // Requires TBP_4[0] < TBP_4[1] < TBP_4[2] < TBP_4[3]. Equal or falling points are
            // rejected, so every gap below is positive.
            if (!(TBP_4[0] < TBP_4[1] && TBP_4[1] < TBP_4[2]) || !(TBP_4[2] < TBP_4[3]))
            {
                return false;
            }

            for (i = 0; i < 4; i++)
                myTBP[i] = 1.8 * (TBP_4[i] - 273.15) + 32.0;
            // The top point is carried over unchanged and the curve is rebuilt downward. Each
            // lower D1160 point is the one above it minus a converted gap.
            D1160[3] = myTBP[3];

            double dT = myTBP[3] - myTBP[2];
            // Gaps above 180 are subtracted as they are, and smaller gaps go through the quartic.
            // For example, a 100 degree gap gives about 68.57 + 42.76 − 21.12 + 3.93 = 94.14, so
            // the D1160 point sits 94.14 below the one above.
            if (dT > 180.0)
                D1160[2] = D1160[3] - dT;
            else
            {
                double dT2 = dT * dT;
                double dT3 = dT2 * dT;
                double dT4 = dT3 * dT;
                double deltaT1583 = a1 * dT + a2 * dT2 + a3 * dT3 + a4 * dT4;
                D1160[2] = D1160[3] - deltaT1583;
            }
            // The gap is measured on the TBP curve but subtracted from the already converted
            // D1160[2], so the conversions stack from the top down.
            dT = myTBP[2] - myTBP[1];
            if (dT > 180.0)
                D1160[1] = D1160[2] - dT;
            else
            {
                double dT2 = dT * dT;
                double dT3 = dT2 * dT;
                double dT4 = dT3 * dT;
                double deltaT1583 = a1 * dT + a2 * dT2 + a3 * dT3 + a4 * dT4;
                D1160[1] = D1160[2] - deltaT1583;
            }
            dT = myTBP[1] - myTBP[0];
            // The lowest interval switches to a 140 threshold and a separate quartic.
            if (dT > 140.0)
                D1160[0] = D1160[1] - dT;
            else
            {
                double dT2 = dT * dT;
                double dT3 = dT2 * dT;
                double dT4 = dT3 * dT;
                double deltaT1583 = 0.508807276 * dT - 1.15574905155e-03 * dT2 + 2.7213726023896403e-05 * dT3 + 2.38213266038673e-08 * dT4;
                D1160[0] = D1160[1] - deltaT1583;
            }

            // Converts all four results back from Fahrenheit to Kelvin before returning true.
            for (i = 0; i < 4; i++)
                D1160[i] = (D1160[i] - 32.0) / 1.8 + 273.15;
            return true;
        }
        /// <summary>
        /// Returns the temperature at perc percent on the modified D2887 blend curve for cutinf,
        /// always on a mass basis. The result is the blend output minus 273.15, or FEMPTY when perc
        /// is outside 0–100 or the blend gives FEMPTY.
        /// </summary>
        private unsafe double D2887_xPlot(int phase, CutInfo cutinf, double perc)
        {
            double PredD2887 = FEMPTY;
            if (perc < 0.0 || perc > 100.0)
            {
                PredD2887 = FEMPTY;
                return PredD2887;
            }

            double percentCutVal = perc / 100.0;
            // Same CentroidBoilTemp check as in D1160_xPlot: validCutProperty becomes false on a
            // missing array or any FEMPTY entry.
            double[] stdLiquidDensity = GetAfamMicroCutProps("CentroidBoilTemp", null);
            bool validCutProperty = true;
            if (stdLiquidDensity == null)
                validCutProperty = false;
            else
            {
                for (int i = 0; i < stdLiquidDensity.Length; ++i)
                    if (stdLiquidDensity[i] == FEMPTY)
                    {
                        validCutProperty = false;
                        break;
                    }
            }
            List<double> lendMolarCutMassLiq = new List<double>();
            List<double> lendMolarCutBoilTemperature = new List<double>();
            List<string> lendCompName = new List<string>();
            bool useLendForFreeze = false;
            // Light ends are requested by weight yield and mass composition, with the cut's first
            // mass fraction as the yield. lendCompName receives the names needed to look up
            // molecular weight and density.
            if (this._myAssay != null && cutinf.myVolcomposition[0] > 0)
            {
                string yieldProp = "CutYieldByWt";
                string compositionProp = "MassComposition";
                useLendForFreeze = LightEndCompByYield(this._myAssay, yieldProp, compositionProp, lendCompName, lendMolarCutBoilTemperature, lendMolarCutMassLiq, cutinf.myMasscomposition[0]);
            }
            if (useLendForFreeze)
            {
                double[] CutsTemperatures = GetAfamMicroCutFBP();
                // Same layout as in D1160_xPlot: light ends replace micro cut 0, giving micro cuts
                // plus light ends minus one points. Molecular weight and density buffers are built
                // alongside the temperatures.
                int Ncuts = CutsTemperatures.Length + lendMolarCutBoilTemperature.Count - 1;
                var lendMW = GetAfamMicroCutProps("MolecularWeight", null);
                var lendDens = GetAfamMicroCutProps("StdLiquidDensity", null);
                double* Tvals = stackalloc double[Ncuts];
                double* mw = stackalloc double[Ncuts];
                double* dens = stackalloc double[Ncuts];

                int i = 0;
                for (; i < lendMolarCutBoilTemperature.Count; ++i)
                {
                    Tvals[i] = lendMolarCutBoilTemperature[i] + 273.15;
                }
                --i;
                for (int c1 = 1; c1 < CutsTemperatures.Length; c1++)
                {
                    Tvals[c1 + i] = CutsTemperatures[c1];
                }

                double* myIVol = stackalloc double[Ncuts];
                double mytotIVol = 0;
                i = 0;
                for (; i < lendMolarCutMassLiq.Count; ++i)
                {
                    // Each light end's molecular weight and standard liquid density are looked up
                    // by name, so FindComponent must find every name returned by
                    // LightEndCompByYield.
                    IAfamComponent comp = ComponentList.FindComponent(lendCompName[i]);
                    mytotIVol += lendMolarCutMassLiq[i];
                    myIVol[i] = lendMolarCutMassLiq[i];
                    mw[i] = comp.GetPropertyByName("MolecularWeight").ValueSI;
                    dens[i] = comp.GetPropertyByName("StdLiquidDensity").ValueSI;
                }
                --i;
                // Micro cuts from index 1 on take the micro-cut MolecularWeight and
                // StdLiquidDensity entries at the same index.
                for (int c1 = 1; c1 < cutinf.myMasscomposition.Count(); c1++)
                {
                    myIVol[c1 + i] = cutinf.myMasscomposition[c1];
                    mytotIVol += cutinf.myMasscomposition[c1];
                    mw[c1 + i] = lendMW[c1];
                    dens[c1 + i] = lendDens[c1];
                }
                // Normalises the combined fractions to sum to one when the total exceeds 1e-6.
                if (mytotIVol > 1e-6)
                    for (int ix = 0; ix < Ncuts; ++ix) myIVol[ix] /= mytotIVol;

                // One-element stack buffers carry the single target fraction in and the blended
                // temperature out.
                double* TargValue = stackalloc double[1];
                double* fraction = stackalloc double[1];
                fraction[0] = percentCutVal;
                PC_Blend_ModifiedD2887(myIVol, Tvals, Ncuts, TargValue, fraction, 1, mw, dens, 1, 1, validCutProperty);
                PredD2887 = TargValue[0];
                // Success is judged from TargValue alone: only a non-FEMPTY result is shifted by
                // 273.15.
                if (PredD2887 != FEMPTY)
                {
                    PredD2887 -= 273.15;
                }
            }
            else
            {
                // Without light ends every micro cut is used, and the cut's mass composition is
                // normalised to sum to one when its total exceeds 1e-6.
                double[] Tvals = GetAfamMicroCutFBP();
                double[] myVols = new double[cutinf.myMasscomposition.Count()];
                double[] mw = new double[cutinf.myMasscomposition.Count()];
                double[] dens = new double[cutinf.myMasscomposition.Count()];
                double[] mytotVol = new double[1];
                mytotVol[0] = 0;
                for (int i = 0; i < cutinf.myMasscomposition.Count(); i++)
                {
                    myVols[i] = cutinf.myMasscomposition[i];
                    mytotVol[0] += myVols[i];
                }
                if (mytotVol[0] > 1e-6)
                    for (int ix = 0; ix < myVols.Length; ++ix) myVols[ix] /= mytotVol[0];


                // Per-micro-cut molecular weight and density replace the arrays allocated above
                // and are copied to stack memory before the blend call.
                mw = GetAfamMicroCutProps("MolecularWeight", null);
                dens = GetAfamMicroCutProps("StdLiquidDensity", null);
                // The normalised mass fractions are rebuilt in stack memory, and this is the
                // buffer passed to the blend.
                double* myVol = stackalloc double[cutinf.myMasscomposition.Count()];
                mytotVol[0] = 0;
                for (int i = 0; i < cutinf.myMasscomposition.Count(); i++)
                {
                    myVol[i] = cutinf.myMasscomposition[i];
                    mytotVol[0] += myVol[i];
                }
                if (mytotVol[0] > 1e-6)
                    for (int ix = 0; ix < myVols.Length; ++ix) myVol[ix] /= mytotVol[0];
                double* Tval = stackalloc double[Tvals.Count()];
                for (int i = 0; i < Tvals.Count(); i++)
                {
                    Tval[i] = Tvals[i];
                }

                double* TargValue = stackalloc double[1];
                double* fraction = stackalloc double[1];
                fraction[0] = percentCutVal;
                double* myMW = stackalloc double[mw.Count()];
                for (int i = 0; i < mw.Count(); i++) myMW[i] = mw[i];
                double* myDens = stackalloc double[dens.Count()];
                for (int i = 0; i < dens.Count(); i++) myDens[i] = dens[i];

                // The point count is the mass composition length, so the FBP, molecular weight and
                // density arrays must hold at least that many entries.
                PC_Blend_ModifiedD2887(myVol, Tval, cutinf.myMasscomposition.Count(), TargValue, fraction, 1, myMW, myDens, 1, 1, validCutProperty);
                PredD2887 = TargValue[0];
                if (PredD2887 != FEMPTY)
                {
                    PredD2887 -= 273.15;
                }
            }
            return PredD2887;
        }
        /// <summary>
        /// Computes a blended D2887 temperature at the fraction cuts from component fractions,
        /// normal boiling points, molecular weights and densities. With D2887Option equal to 1 the
        /// work goes to Blend_D2887fromTBP. Otherwise an eight-point TBP is built, converted to
        /// D2887, and the target TBP is interpolated onto that curve. FEMPTY is returned on any
        /// failed step.
        /// </summary>
        private unsafe double Blend_ModifiedD2887(double[] refVol, double[] NBP, int compCount
            , double cuts, int NumCutPoints, double[] myCompMolWt, double[] myCompDensity, int inBasis, int outBasis, bool isBPendPt)
        {
            double result;
            double* bioptemp = stackalloc double[8];
            double* d2887CutPoints = stackalloc double[8];
            double* bioptarg = stackalloc double[1];
            int i;
            // Work buffers sized by compCount. mass will hold refVol divided by density and molvlt
            // refVol divided by molecular weight, each normalised later.
            double* mass = stackalloc double[compCount];
            double[] molvlt = new double[compCount];
            double* blendIOP = stackalloc double[compCount];
            double* CompIOP = stackalloc double[compCount];
            double* CompNBP = stackalloc double[compCount];
            double* targCut = stackalloc double[1];
            // NBP may hold no more than compCount entries, since it is copied into the
            // compCount-sized CompNBP.
            for (i = 0; i < NBP.Count(); i++)
                CompNBP[i] = NBP[i];
            // targCut holds one value, so the clamping and blending below rely on NumCutPoints
            // being 1.
            targCut[0] = cuts;

            // call point processing depending on cut type

            if (this._myAssay.D2887Option == 1)
            {
                // Copies the fractions, molecular weights and densities to stack memory for
                // Blend_D2887fromTBP, which writes its single result into bioptarg.
                double* rvol = stackalloc double[refVol.Count()];
                for (i = 0; i < refVol.Count(); i++)
                    rvol[i] = refVol[i];

                double* rMWiop = stackalloc double[myCompMolWt.Count()];
                for (i = 0; i < myCompMolWt.Count(); ++i)
                    rMWiop[i] = myCompMolWt[i];

                double* rDENSiop = stackalloc double[myCompDensity.Count()];
                for (i = 0; i < myCompDensity.Count(); ++i)
                    rDENSiop[i] = myCompDensity[i];

                if (!Blend_D2887fromTBP(rvol, CompNBP, compCount, bioptarg
                    , targCut, NumCutPoints, rMWiop, rDENSiop, inBasis, outBasis, isBPendPt))
                {
                    result = FEMPTY;
                }
                else
                {
                    result = bioptarg[0];
                }
                return result;
            }
            else
            {
                double totalVol = 0;
                double totalMol = 0;
                // calculate mole and mass fractions
                for (i = 0; i < compCount; i++)
                {
                    // Divides refVol by density and by molecular weight; for example, refVol 0.2
                    // with density 800 gives 0.00025 before normalisation.
                    mass[i] = refVol[i] / myCompDensity[i];
                    molvlt[i] = refVol[i] / myCompMolWt[i];
                    totalVol += mass[i];
                    totalMol += molvlt[i];
                }
                // Scales both arrays so each sums to one.
                for (i = 0; i < compCount; i++)
                {
                    mass[i] = mass[i] / totalVol;
                    molvlt[i] = molvlt[i] / totalMol;
                }
                // assign valid yields

                D2887ValidYields(d2887CutPoints);

                // calculate 8 point TBP for component blend
                if (!Blend_TBP(mass, CompNBP, compCount, bioptemp, d2887CutPoints, 8, isBPendPt, FEMPTY, FEMPTY))
                {
                    // bioptemp now holds the blend's TBP at the eight fractions set by
                    // D2887ValidYields; a failure ends the method with FEMPTY.
                    return FEMPTY;
                }

                // convert estimated 8 point TBP to 8 point D2887 cut point
                double[] ioptemp = new double[8];
                double[] nbppoints = new double[8];
                // Copies the eight TBP points to a managed array for API3A31_TBPtoD2887, which
                // writes the matching D2887 points into ioptemp.
                for (i = 0; i < nbppoints.Count(); i++) nbppoints[i] = bioptemp[i];
                if (!API3A31_TBPtoD2887(nbppoints, ioptemp))
                {
                    return FEMPTY;
                }

                // calculate TBP at the target cut
                double* iopPoints = stackalloc double[ioptemp.Count()];
                for (i = 0; i < ioptemp.Count(); i++) iopPoints[i] = ioptemp[i];
                // Clamps the target fraction into COMPTOL..0.99999 so Blend_TBP is never asked for
                // the exact end points; for example, 1.0 becomes 0.99999.
                if (targCut[0] < COMPTOL) targCut[0] = COMPTOL;
                if (targCut[NumCutPoints - 1] > 0.99999) targCut[NumCutPoints - 1] = 0.99999;
                // CompIOP receives the blend's TBP at the target fraction.
                if (!Blend_TBP(mass, CompNBP, compCount, CompIOP, targCut, NumCutPoints, isBPendPt, FEMPTY, FEMPTY))
                {
                    return FEMPTY;
                }

                // calculate blend D2887 point
                if (this._myAssay.CurveFitOption == 0)
                {
                    // Interpolates the target TBP against the eight TBP-to-D2887 pairs, by spline
                    // when CurveFitOption is 0 and linearly otherwise, and blendIOP[0] is the
                    // resulting D2887 temperature.
                    if (!Simple_spline(8, bioptemp, iopPoints, NumCutPoints, CompIOP, blendIOP))
                    {
                        return FEMPTY;
                    }
                }
                else
                {
                    if (!Blend_Linear(8, bioptemp, iopPoints, NumCutPoints, CompIOP, blendIOP))
                        return FEMPTY;
                }

                result = blendIOP[0];
                return result;
            }
        }
        /// <summary>
        /// Reads the first micro cut's mass and volume compositions for a fixed list of 28 light
        /// components with tabulated boiling points. Each amount is scaled by the first micro cut's
        /// weight or volume yield divided by 100. The four lists are cleared and then filled with
        /// 28 entries in table order, with zeros for components not found.
        /// </summary>
        private bool lightEndComp(IAfamAssay assay, List<string> lendComp, List<double> lendbp, List<double> lendwt, List<double> lendvol)
        {
            bool bResult = true;
            int myLEndNum = 28;
            // The name and boiling-point arrays are parallel: entry i of one belongs to entry i of
            // the other, and both need myLEndNum entries.
            string[] myLEndComp = new string[] { "METHANE", "ETHANE", "PROPANE", "ISOBUTANE", "N-BUTANE", "ISOPENTANE", "NITROGEN", "CARBON-DIOXIDE", "HYDROGEN-SULFIDE", "HYDROGEN", "CARBON-MONOXIDE", "ETHYLENE", "AMMONIA", "OXYGEN", "PROPYLENE", "1-BUTENE", "1,3-BUTADIENE", "ISOBUTYLENE", "1-PENTENE", "2,2-DIMETHYL-PROPANE", "CIS-2-BUTENE", "TRANS-2-BUTENE", "2-METHYL-1-BUTENE", "3-METHYL-1-BUTENE", "2-METHYL-1,3-BUTADIENE", "HYDROGEN-CHLORIDE", "HYDROGEN-FLUORIDE", "PENTYLENES" };
            double[] myLEndBP = new double[] { -161.525, -88.6, -42.1020, -11.7300, -0.5020, 27.8780, -195.8002, -78.552, -59.652, -252.5952, -191.4504, -103.751, -33.4510, -182.9504, -47.7510, -6.2520, -4.4500, -6.8510, 29.9460, 9.4980, 3.7170, 0.8770, 31.153, 20.0540, 34.0540, -85.050, 19.8500, 29.9610 };
            double[] tmpwt = new double[myLEndNum];
            double[] tmpvol = new double[myLEndNum];
            //Result Vector Cleanups
            lendComp.Clear();
            lendwt.Clear();
            lendvol.Clear();
            lendbp.Clear();

            double tmpMassVol = 0;
            double tmpMassWt = 0;
            double tmpPropMassVol = 0;
            double tmpPropMassWt = 0;

            //Get the total micro cut yield for light end calc
            int yieldWtindex = -1;
            int yieldVolindex = -1;
            IEnumerable<IAfamPropertyInstance> yieldWtPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            IEnumerable<IAfamPropertyInstance> yieldVolPropInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");
            try
            {
                if (yieldWtPropInstances.Count() > 0)
                {
                    yieldWtindex = assay.MicroCuts.Properties.IndexOf(yieldWtPropInstances.First());
                }
                // Yield percentages become fractions by dividing by 100. A VType of 0 leaves the
                // yield at 0, which makes every amount below 0.
                if (assay.MicroCuts[0, yieldWtindex].VType != 0)
                {
                    tmpPropMassWt = assay.MicroCuts[0, yieldWtindex].ValueSI / 100;
                }
                if (yieldVolPropInstances.Count() > 0)
                {
                    yieldVolindex = assay.MicroCuts.Properties.IndexOf(yieldVolPropInstances.First());
                }
                if (yieldVolindex >= 0 && assay.MicroCuts[0, yieldVolindex].VType != 0)
                {
                    tmpPropMassVol = assay.MicroCuts[0, yieldVolindex].ValueSI / 100;
                }
                //Get the light end component compositions from the micro cut base level
                IEnumerable<IAfamPropertyInstance> wpi = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
                IEnumerable<IAfamPropertyInstance> vpi = assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition");
                int indexp;
                int indexv;
                // For each listed component, finds the composition instance whose parameter string
                // equals its upper-cased name and takes the first micro cut's value. Missing,
                // non-value and negative entries count as 0.
                for (int i = 0; i < myLEndNum; i++)
                {
                    if (wpi.Any())
                    {
                        foreach (IAfamPropertyInstance pobject in wpi)
                        {
                            string paramName = myLEndComp[i].ToUpperInvariant();
                            if (pobject.Parameter.StringValue.Equals(paramName))
                            {
                                indexp = assay.MicroCuts.Properties.IndexOf(pobject);
                                if (assay.MicroCuts[0, indexp] != null && assay.MicroCuts[0, indexp].VType == AfamValueType.Value)
                                {
                                    tmpwt[i] = assay.MicroCuts[0, indexp].ValueSI;
                                    if (tmpwt[i] < 0) tmpwt[i] = 0;
                                }
                                else
                                    tmpwt[i] = 0;
                                break;
                            }
                        }
                    }
                    if (vpi.Any())
                    {
                        foreach (IAfamPropertyInstance pobject in vpi)
                        {
                            string paramName = myLEndComp[i].ToUpperInvariant();
                            if (pobject.Parameter.StringValue.Equals(paramName))
                            {
                                indexv = assay.MicroCuts.Properties.IndexOf(pobject);
                                if (assay.MicroCuts[0, indexv] != null && assay.MicroCuts[0, indexv].VType == AfamValueType.Value)
                                {
                                    tmpvol[i] = assay.MicroCuts[0, indexv].ValueSI;
                                    if (tmpvol[i] < 0) tmpvol[i] = 0;
                                }
                                else
                                    tmpvol[i] = 0;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading the assay makes the result false, but the lists are
                // still filled below from whatever was read before it.
                bResult = false;
            }
            for (int i = 0; i < myLEndNum; i++)
            {
                lendComp.Add(myLEndComp[i]);
                lendbp.Add(myLEndBP[i]);
                // Amount = yield fraction × composition; for example, a 5 percent weight yield and
                // a composition of 0.3 give 0.05 × 0.3 = 0.015.
                tmpMassWt = tmpPropMassWt * tmpwt[i];
                if (tmpMassWt < 0) tmpMassWt = 0;
                tmpMassVol = tmpPropMassVol * tmpvol[i];
                if (tmpMassVol < 0) tmpMassVol = 0;
                lendwt.Add(tmpMassWt);
                lendvol.Add(tmpMassVol);
            }
            return bResult;
        }

        /// <summary>
        /// Collects light-end components from the first micro cut's compositionPropName values and
        /// returns them sorted by rising boiling point. Each fraction is scaled by yieldVal and
        /// divided by the sum of the raw compositions. It returns false, with the lists cleared,
        /// when no yield is available, the yield is zero, or no component qualifies.
        /// </summary>
        private bool LightEndCompByYield(IAfamAssay assay, string yieldPropName, string compositionPropName, List<string> lightComponent, List<double> lightBP, List<double> lightComposition, double yieldVal = FEMPTY)
        {
            lightComponent.Clear();
            lightComposition.Clear();
            lightBP.Clear();
            var lightCompMapping = new List<(string, double, double)>();
            // When no yield is passed, the first entry of the yieldPropName micro-cut property is
            // used, converted from percent; for example, 4 becomes 0.04.
            if (yieldVal == FEMPTY)
            {
                var propVal = GetAfamProps(assay.MicroCuts, yieldPropName);
                if (propVal == null || propVal[0] == FEMPTY)
                {
                    return false;
                }
                yieldVal = propVal[0] / 100.0;
            }

            if (yieldVal == 0) return false;
            var cutDesc = assay.MicroCuts.Cuts.Cuts.First();
            double totalWeight = 0;
            foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> pair in assay.MicroCuts.ValuesForCut(cutDesc))
            {
                if (pair.Key.Property.Name != compositionPropName)
                    continue;

                // Only positive, valid values of the requested composition count. Components not
                // found in the list, with a boiling point above 36.0, or mapped as LUMP are
                // skipped.
                if (IsValidPropertyValue(pair.Value) && pair.Value.ValueSI > 0)
                {
                    IAfamComponent comp = ComponentList.FindComponent(pair.Key.Parameter.StringValue);
                    if (comp == null || comp.BoilingPoint.ValueSI > 36.0 || comp.MCCompMappingID == "LUMP")
                        continue;
                    // Stores each fraction already multiplied by yieldVal while totalWeight sums
                    // the unscaled values, so the later division leaves yieldVal times each share.
                    // For example, compositions 0.2 and 0.3 with yield 0.05 give 0.02 and 0.03.
                    lightCompMapping.Add((pair.Key.Parameter.StringValue, pair.Value.ValueSI * yieldVal, comp.BoilingPoint.ValueSI));
                    totalWeight += pair.Value.ValueSI;
                }
            }
            if (totalWeight == 0) return false;
            // Sorting by boiling point puts the lightest component first, which is the order in
            // which the callers place light ends ahead of the micro cuts.
            var orderMapping = lightCompMapping.OrderBy(x => x.Item3).ToList();
            foreach (var comp in orderMapping)
            {
                lightComponent.Add(comp.Item1);
                lightComposition.Add(comp.Item2);
                lightBP.Add(comp.Item3);
            }
            // The division is skipped when the raw values already sum to exactly 1.
            if (totalWeight != 1)
            {
                for (int i = 0; i < lightComposition.Count; ++i)
                    lightComposition[i] = lightComposition[i] / totalWeight;
            }
            return true;
        }

        /// <summary>
        /// Returns the fraction of the assay in cutinf's cut for the yield property propName,
        /// capped at 1, or FEMPTY if the property is missing. With a cut defined, each micro cut
        /// adds its yield scaled by the part of its IBP–FBP range inside the cut's limits. Without
        /// one, the cut's own composition entries are summed.
        /// </summary>
        private double AfamCutYield(string propName, CutInfo cutinf)
        {
            double result = FEMPTY;
            try
            {
                // gather properties
                double[] FBPs = GetAfamMicroCutFBPSI();
                double[] IBPs = GetAfamMicroCutIBPSI();
                double[] PropVal = GetAfamMicroCutProps(propName, null);
                if (PropVal == null) return FEMPTY;
                for (int i = 0; i < PropVal.Length; ++i)
                {
                    // Yields are stored in percent and become fractions here; for example, 12.5
                    // becomes 0.125.
                    PropVal[i] /= 100.0;
                }
                double[] CutFraction = new double[PropVal.Length];
                if (cutinf._myCut != null)
                {
                    double lowerTemp, upperTemp;
                    // Open-ended cut limits fall back to the wrapper's IBP and FBP values.
                    if (cutinf._myCut.LowerTemperature.VType == AfamValueType.Infinity)
                        lowerTemp = IBP;
                    else
                        lowerTemp = cutinf._myCut.LowerTemperature.ValueSI;
                    if (cutinf._myCut.UpperTemperature.VType == AfamValueType.Infinity)
                        upperTemp = FBP;
                    else
                        upperTemp = cutinf._myCut.UpperTemperature.ValueSI;


                    for (int i = 0; i < PropVal.Length; ++i)
                    {
                        // Micro cuts wholly below or above the cut, within a 1e-4 tolerance, give
                        // 0, and wholly inside ones give their full yield. One overlapped at an
                        // end gives its yield times the overlapping share. For example, a micro
                        // cut from 400 to 410 with yield 0.02 and lower limit 405 gives 5 × 0.02 /
                        // 10 = 0.01.
                        if (FBPs[i] <= lowerTemp + 1e-4)
                            CutFraction[i] = 0;
                        else if ((upperTemp - 1e-4) <= IBPs[i])
                            CutFraction[i] = 0;
                        else
                        {
                            if (lowerTemp <= IBPs[i] && FBPs[i] <= upperTemp)
                                CutFraction[i] = PropVal[i];
                            else if (IBPs[i] < lowerTemp && lowerTemp < FBPs[i])
                                CutFraction[i] = (FBPs[i] - lowerTemp) * PropVal[i] / (FBPs[i] - IBPs[i]);
                            else if (IBPs[i] < upperTemp && upperTemp < FBPs[i])
                                CutFraction[i] = (upperTemp - IBPs[i]) * PropVal[i] / (FBPs[i] - IBPs[i]);
                        }
                        // A micro cut that contains the whole cut takes only the share between the
                        // two limits, overriding the branches above.
                        if (IBPs[i] <= lowerTemp && upperTemp <= FBPs[i] && lowerTemp < upperTemp)
                            CutFraction[i] = (upperTemp - lowerTemp) * PropVal[i] / (FBPs[i] - IBPs[i]);
                    }
                    // LEFree gas calculation from GC
                    if (lowerTemp < FBPs[0] && this._myAssay.UseGCDataInRecut)
                    {
                        double myLT = lowerTemp;
                        double myUT = FBPs[0];
                        if (upperTemp <= FBPs[0])
                            myUT = upperTemp;
                        var lendComp = new List<string>();
                        var lendBp = new List<double>();
                        var lendCut = new List<double>();
                        bool bresult = true;
                        try
                        {
                            // Picks the composition property matching the yield basis. Any other
                            // property name leaves the lists empty, so micro cut 0's share becomes
                            // 0.
                            if (propName.CompareTo("CutYieldByMol") == 0)
                            {
                                bresult = LightEndCompByYield(this._myAssay, propName, "MoleComposition", lendComp, lendBp, lendCut, FEMPTY);
                            }
                            else if (propName.CompareTo("CutYieldByVol") == 0)
                            {
                                bresult = LightEndCompByYield(this._myAssay, propName, "VolumeComposition", lendComp, lendBp, lendCut, FEMPTY);
                            }
                            else if (propName.CompareTo("CutYieldByWt") == 0)
                            {
                                bresult = LightEndCompByYield(this._myAssay, propName, "MassComposition", lendComp, lendBp, lendCut, FEMPTY);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Exceptions from the lookup are ignored, so the lists may be partly
                        // filled while bresult keeps its initial true.
                        int n = lendComp.Count();
                        double lendResult = 0;
                        for (int i = 0; i < n; i++)
                        {
                            if (myLT + COMPTOL < lendBp[i] && lendBp[i] <= myUT && lendCut[i] > 0)
                            {
                                lendResult += lendCut[i];
                            }
                        }
                        // The light-end sum only replaces micro cut 0 when the lookup succeeded
                        // and the sum lies between 0 and 1.
                        if (bresult && lendResult >= 0 && lendResult <= 1)
                            CutFraction[0] = lendResult;
                    }
                }
                else
                {
                    // Without a cut definition the cut's composition for the basis is used
                    // directly, and names other than CutYieldByVol and CutYieldByWt select the
                    // mole composition.
                    for (int i = 0; i < CutFraction.Length; ++i)
                        CutFraction[i] = propName == "CutYieldByVol" ? cutinf.myVolcomposition[i] : propName == "CutYieldByWt" ? cutinf.myMasscomposition[i] : cutinf.myMolcomposition[i];
                }
                double total = 0;
                for (int i = 0; i < CutFraction.Length; ++i)
                    total += CutFraction[i];
                // The sum is capped at 1; for example, 1.0003 becomes 1.
                if (total > 1) total = 1;
                result = total;
            }
            catch (Exception e)
            {
                // Any failure is passed on to the caller.
                throw e;
            }
            return result;
        }
    }
}
