/*
 * Fits assay micro-cut data to measured distillation data through pointer-based blend routines
 * that this file calls but does not define. CalcMicroCutCompForAllCuts turns each distillation
 * cut's temperature–yield curve into values at the given boundary temperatures.
 * ConvertDistTypeToTBP maps a D86, D2887 or D1160 curve to TBP points. Both shift temperatures by
 * 273.15 before the pointer calls, and the TBP conversion shifts its results back.
 * GetCharacterizedStdLiqDenForCuts collects one standard liquid density per merged raw-data cut.
 * FineTuneCutYield rescales the micro-cut yield column so that the yield between consecutive input
 * final boiling points matches each target, then writes the column back into the assay.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using BelneLia.TorroRex.Infrastructure;
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Wraps the Calculations that were implmented in AFAMPropCalculator.dll
    /// This implements the IAfamCalculateAssay
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region static functions

        /// <summary>
        /// Fills MicroCutcomp[i] for each distillation cut i from that cut's temperature and yield
        /// arrays, evaluated at the boundary temperatures bt. The routine is chosen by
        /// CutsCurveTypes[i]. CutsDistTempData, CutsDistYieldData, CutsCurveTypes and MicroCutcomp
        /// are all indexed by the same cut position, so they must hold at least DistCuts.Count
        /// entries.
        /// </summary>
        static unsafe private void  CalcMicroCutCompForAllCuts(IAfamAssay assay, List<double> bt,
            List<IAfamCutDescription>  DistCuts, List<string> CutsCurveTypes, List<string> CutsMethods,
            double[][] CutsDistTempData, double[][] CutsDistYieldData, double[][] MicroCutcomp)
        {
            // With no boundary temperatures or no cuts, nothing is computed and MicroCutcomp is
            // left untouched.
            if (bt.Count == 0 || DistCuts.Count == 0) return;
            // Boundary temperatures are converted from Celsius to Kelvin once and shared by every
            // cut's routine call.
            double* BTemp = stackalloc double[bt.Count];
            for (int i = 0; i < bt.Count; i++)
                BTemp[i] = bt[i] + 273.15;
            // The assay's micro-cut count, not bt.Count, is passed to the routines as the size of
            // the result.
            Int32 blendMCSize = assay.MicroCuts.Cuts.Cuts.Count();
            Int32 DCSize = DistCuts.Count;
            for (int i = 0; i < DCSize; i++)
            {
                Int32 nPoint = CutsDistTempData[i].Count();
                // A cut with no temperature points is skipped, and its MicroCutcomp entry keeps
                // whatever it held before.
                if (nPoint <= 0)
                    continue;

                // The two arrays are sorted ascending each on its own and in place, so the
                // caller's arrays are reordered. Temperatures and yields are then paired by rank
                // rather than by their original positions.
                Array.Sort(CutsDistTempData[i]);
                Array.Sort(CutsDistYieldData[i]);

                // Reference temperatures are passed in Kelvin, and yields are copied unchanged
                // into a second buffer.
                double* refCompTemp = stackalloc double[nPoint];
                for (int j = 0; j < nPoint; j++)
                    refCompTemp[j] = CutsDistTempData[i][j] + 273.15;

                double* refCompYield = stackalloc double[nPoint];
                for (int j = 0; j < nPoint; j++)
                    refCompYield[j] = CutsDistYieldData[i][j];

                double* retMicroComp = stackalloc double[bt.Count];

                // A fresh result row of bt.Count values replaces any earlier row for this cut.
                MicroCutcomp[i] = new double[bt.Count];

                // The curve type is compared exactly and is case-sensitive. Any type other than
                // D86, D2887 or D1160, including "TBP" itself, goes through the TBP routine.
                String cc = CutsCurveTypes[i];
                if (cc == "TBP")
                {
                    Blend_GetCompFromTBP(refCompTemp, refCompYield, nPoint, BTemp, retMicroComp, blendMCSize);
                }
                else if (cc == "D86")
                {
                    Blend_GetD86CompOption(nPoint, refCompYield, refCompTemp, BTemp, retMicroComp, blendMCSize);
                }
                else if (cc == "D2887")
                {
                    Blend_GetD2887Comp(nPoint, refCompYield, refCompTemp, BTemp, retMicroComp, blendMCSize);
                }
                else if (cc == "D1160")
                {
                    Blend_GetD1160Comp(nPoint, refCompYield, refCompTemp, BTemp, retMicroComp, blendMCSize);
                }
                else
                {
                    Blend_GetCompFromTBP(refCompTemp, refCompYield, nPoint, BTemp, retMicroComp, blendMCSize);
                }
                // The routine's output is copied into the managed row, one value per boundary
                // temperature.
                for (int k = 0; k < bt.Count; k++)
                    MicroCutcomp[i][k] = retMicroComp[k];
            }
        }

        /// <summary>
        /// Returns one standard liquid density for each merged raw-data cut, in SI units, using the
        /// first StdLiquidDensity property instance found on the micro cuts.
        /// </summary>
        private List<double> GetCharacterizedStdLiqDenForCuts(IAfamAssay assay)
        {
            List<double> returnList = new List<double>();

            IEnumerable<IAfamPropertyInstance> stdLiqDen = null;

            stdLiqDen = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity");
            foreach (IAfamCutDescription rawCut in assay.MergedRawData.Cuts.Cuts)
            {
                // If no StdLiquidDensity instance exists, nothing is added for any cut and the
                // list comes back empty, not filled with FEMPTY.
                if (stdLiqDen != null && stdLiqDen.Count() > 0)
                {
                    IAfamPropertyValue myProp = assay.CutProperty(stdLiqDen.First(), rawCut);           //convert to standard units
                    // A missing value, or one whose VType is 0, is stored as FEMPTY, so the list
                    // stays one-to-one with the raw cuts.
                    if (myProp != null && myProp.VType != 0)
                    {
                        double retDen = myProp.ValueSI;
                        returnList.Add(retDen);
                    }
                    else
                    {
                        returnList.Add(FEMPTY);
                    }
                }
            }
            return returnList;
        }
        #endregion

        #region function to convert distillation to TBP using IK

        /// <summary>
        /// Converts a distillation curve to TBP points. Input yields are fractions, as the 0.5 and
        /// 0.01 checks show, and temperatures are in Celsius. Results are appended to outTBPYield
        /// and outTBPTemp, which are not cleared first.
        /// </summary>
        public unsafe bool ConvertDistTypeToTBP(string DistType, List<double> inDistYield,
            List<double> inDistTemp, List<double> outTBPYield, List<double> outTBPTemp)
        {
            bool ret = true;

            int nSize = inDistYield.Count();
            // Sets how many TBP points the conversion buffers can hold. It is 9 for D86 and for
            // unknown types, and 8 for D2887.
            int blendRefTBPSize = 9;
            if (DistType == "D86")
            {
                blendRefTBPSize = 9;
            }
            else if (DistType == "D2887")
            {
                blendRefTBPSize = 8;
            }
            else if (DistType == "D1160")
            {
                // For D1160 the size is 4 plus one for each yield above 0.5. For example, yields
                // 0.1, 0.3, 0.5, 0.7 and 0.9 give 4 + 3 = 7.
                blendRefTBPSize = 4;
                for (int i = 0; i < inDistYield.Count(); i++)
                    if (inDistYield[i] > 0.4999999)
                        blendRefTBPSize++;
            }

            double* refTBPDistYield = stackalloc double[nSize];
            for (int i = 0; i < nSize; i++)
                refTBPDistYield[i] = inDistYield[i];

            double* refTBPDistTemp = stackalloc double[nSize];
            // Input temperatures go to the conversion routine in Kelvin.
            for (int i = 0; i < nSize; i++)
                refTBPDistTemp[i] = inDistTemp[i] + 273.15;


            double* refTBPTemp = stackalloc double[blendRefTBPSize];
            double* refTBPYield = stackalloc double[blendRefTBPSize];
            int numPoint = 0;
            // Each routine returns the number of TBP points it wrote. Unknown types get -1, which
            // takes the fallback path.
            if (DistType == "D86")
            {
                numPoint = PC_BlendD86toTBP(nSize, refTBPDistYield, refTBPDistTemp, refTBPTemp, refTBPYield);
            }
            else if (DistType == "D2887")
            {
                numPoint = PC_BlendD2887toTBP(nSize, refTBPDistYield, refTBPDistTemp, refTBPTemp, refTBPYield);

            }
            else if (DistType == "D1160")
            {
                numPoint = PC_BlendD1160toTBP(nSize, refTBPDistYield, refTBPDistTemp, refTBPTemp, refTBPYield);
            }
            else
            {
                numPoint = -1;
            }
            // When there is no conversion or no points, the input curve is appended unchanged,
            // with Celsius temperatures and no deduplication.
            if (numPoint <= 0)
            {
                for (int i = 0; i < inDistYield.Count(); i++)
                    outTBPYield.Add(inDistYield[i]);
                for (int i = 0; i < inDistTemp.Count(); i++)
                    outTBPTemp.Add(inDistTemp[i]);
            }
            else
            {
                for (int i = 0; i < numPoint; i++)
                {
                    // A yield already in the output list, matched by exact equality, is not added
                    // again. This keeps earlier points and any duplicates the routine produced out
                    // of the list.
                    if (outTBPYield.Contains(refTBPYield[i]))
                        continue;
                    else
                    {
                        if (DistType == "D86")
                        {
                            // For D86 the point at the initial boiling yield is dropped. That
                            // yield is the assay's IBPOption percent divided by 100, or 0.01 when
                            // no assay is set. For example, an IBPOption of 5 drops the point at
                            // 0.05 within Tol.
                            double IBPPriority = 0.01;
                            if (_myAssay != null)
                                IBPPriority = _myAssay.IBPOption / 100.0;

                            if (Math.Abs(refTBPYield[i] - IBPPriority) < AFAMPreDefineValue.Tol) continue;
                        }
                        if (DistType == "D1160")
                        {
                            // For D1160 the point at the 1% yield is dropped.
                            if (Math.Abs(refTBPYield[i] - 0.01) < AFAMPreDefineValue.Tol) continue;
                        }
                        outTBPYield.Add(refTBPYield[i]);
                        // Converted temperatures are returned in Celsius, matching the input.
                        outTBPTemp.Add(refTBPTemp[i] - 273.15);
                    }
                }
            }

            // The result is always true, even when the input was copied because conversion failed.
            return ret;

        }

        #endregion

        
        #region Fine tune cutyield for TBP
        /// <summary>
        /// FineTuneCutYield
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="inputFBP"></param>
        /// <param name="inputYield"></param>
        /// <param name="byWt"></param>
        public bool FineTuneCutYield(IAfamAssay assay, double[] inputFBP, double[] inputYield, bool byWt, bool byVol, bool fineTuneLight)
        {
            // FineTuneCutYield needs non-empty arrays of equal length. inputFBP[i] is a cut's
            // final boiling point, and inputYield[i] is the target yield of the cut ending there.
            // The first cut starts at the lowest micro cut and the last runs to the end. It
            // returns false without touching the assay when the input is invalid, when a yield
            // would turn negative, or when no yield is left above a cut to absorb the remainder.
            if ((inputFBP == null) || inputFBP.Count() == 0 || inputYield == null || inputYield.Count() == 0)
                return false;
            if (inputFBP.Count() != inputYield.Count())
                return false;

            int nCut = assay.MicroCuts.Cuts.Cuts.Count();
            double[] lowerCutTemp = new double[nCut];
            double[] upperCutTemp = new double[nCut];
            // Micro-cut bounds are read in SI units. A bound that is not valid stays 0.
            for (int i = 0; i < nCut; i++)
            {
                IAfamCutDescription tmpCut = assay.MicroCuts.Cuts.Cuts.ElementAt(i);
                if (tmpCut.UpperTemperature.VType == AfamValueType.valid)
                    upperCutTemp[i] = tmpCut.UpperTemperature.ValueSI;
                if (tmpCut.LowerTemperature.VType == AfamValueType.valid)
                    lowerCutTemp[i] = tmpCut.LowerTemperature.ValueSI;
            }

            // Current micro-cut yields are read by weight when byWt is set, otherwise by volume
            // when byVol is set.
            double[] temCutYield = null;
            if (byWt)
                temCutYield = GetAfamProps(assay.MicroCuts, "CutYieldByWt");
            else if (byVol)
                temCutYield = GetAfamProps(assay.MicroCuts, "CutYieldByVol");

            // Maps each final boiling point to the first micro cut whose range, widened by TempTol
            // on both ends, contains it. A point above every micro cut keeps index 0.
            int[] cutIndex = new int[inputFBP.Count()];
            for (int i = 0; i < inputFBP.Count(); i++)
            {
                double cutValue = inputFBP[i];
                for (int j = 0; j < upperCutTemp.Count(); j++)
                {
                    if (j == 0)
                    {
                        if (cutValue <= upperCutTemp[j] + AFAMPreDefineValue.TempTol)
                        {
                            cutIndex[i] = j;
                            break;
                        }
                    }
                    else
                    {
                        if (upperCutTemp[j - 1] - AFAMPreDefineValue.TempTol <= cutValue
                            && cutValue <= upperCutTemp[j] + AFAMPreDefineValue.TempTol)
                        {
                            cutIndex[i] = j;
                            break;
                        }
                    }
                }
            }

            double totalYield = 0;

            for (int i = 0; i < inputFBP.Count(); i++)
            {
                // With fineTuneLight, points at 36 or below are not fitted. Their yield is folded
                // into the next fitted cut, as handled at the fineTuneLight check below.
                if (inputFBP[i] <= 36 && fineTuneLight)         //turn off fine tuing light
                {
                    continue;
                }
                else
                {
                    bool isFirstCut = ((i == 0) ? true : false);
                    bool isLastCut = ((i == inputFBP.Count() - 1) ? true : false);
                    // An inner point that falls in the same micro cut as the one before it is
                    // skipped. The earlier point already fixed that micro cut's yield when it
                    // handled the shared micro cut.
                    if (!isFirstCut && !isLastCut && cutIndex[i] == cutIndex[i - 1])
                    {
                        continue;
                    }

                    double preUpperTemp = -274.0;
                    double upTemp = inputFBP[i];
                    if (i != 0)
                        preUpperTemp = inputFBP[i - 1];

                    double Yi = inputYield[i];
                    double singleCutYi = 0.0;
                    // Within the containing micro cut, yield is treated as spread linearly over
                    // temperature between its lower and upper bounds.
                    double preLowerTemp = lowerCutTemp[cutIndex[i]];
                    double uuTemp = upperCutTemp[cutIndex[i]];
                    double Yi_1 = temCutYield[cutIndex[i]];

                    if (isFirstCut)
                    {
                        // This is the fraction of the containing micro cut below this boiling
                        // point. For example, with yield 20 and the boiling point halfway through,
                        // it is 10.
                        double yieldToUllTemp = Yi_1 * (upTemp - preLowerTemp) / (uuTemp - preLowerTemp);

                        for (int j = 0; j <= cutIndex[i]; j++)
                        {
                            if (j == cutIndex[i])
                                singleCutYi += yieldToUllTemp;
                            else
                                singleCutYi += temCutYield[j];
                        }
                        double yieldSum = singleCutYi;
                        double deltaTYi = Yi - yieldSum;
                        double deltaTYiByUllTemp = 0.0;
                        double yieldSum1 = 0.0;

                        // Every micro cut up to the boiling point is scaled by the same factor, Yi
                        // over yieldSum. For example, with cuts of 10 and 20, a point halfway into
                        // the second and Yi = 30, the cuts become 15 and 30, and 15 + 30 × 0.5 =
                        // 30.
                        for (int j = 0; j <= cutIndex[i]; j++)
                        {
                            // When nothing lies below the boiling point, the yields are left
                            // unscaled.
                            if (yieldSum <= 0) continue;
                            if (j == cutIndex[i])
                            {
                                double livingCutYield = 0.0;
                                if (upTemp - preLowerTemp > 0.0)
                                    livingCutYield = (uuTemp - preLowerTemp) / (upTemp - preLowerTemp) * deltaTYi * yieldToUllTemp / yieldSum;

                                // A correction that would make a micro cut negative stops the fit.
                                if (temCutYield[j] + livingCutYield < 0.0)
                                    return false;
                                temCutYield[j] = temCutYield[j] + livingCutYield;
                                double tempYield = temCutYield[j] * (upTemp - preLowerTemp) / (uuTemp - preLowerTemp);
                                deltaTYiByUllTemp += tempYield;
                            }
                            else
                            {
                                if (temCutYield[j] + deltaTYi * temCutYield[j] / yieldSum < 0.0)
                                    return false;
                                temCutYield[j] = temCutYield[j] + deltaTYi * temCutYield[j] / yieldSum;
                                deltaTYiByUllTemp += temCutYield[j];
                            }
                            yieldSum1 += temCutYield[j];
                        }
                        // The micro cuts above the boiling point are then rescaled in proportion
                        // so that the whole column sums to 100.
                        double lessYield = 100.0 - yieldSum1;

                        double outsideCutYieldSum = 0.0;
                        for (int j = cutIndex[i] + 1; j < nCut; j++)
                        {
                            outsideCutYieldSum += temCutYield[j];
                        }
                        // If the micro cuts above are all zero, the remainder cannot be placed and
                        // the fit fails.
                        if (outsideCutYieldSum == 0.0) return false;

                        for (int j = cutIndex[i] + 1; j < nCut; j++)
                        {
                            if (outsideCutYieldSum <= 0.0)
                                continue;
                            temCutYield[j] = temCutYield[j] * lessYield / outsideCutYieldSum;
                        }
                    }
                    else if (isLastCut)
                    {
                        // The last cut covers everything above the previous boiling point. It
                        // starts with the part of the previous containing micro cut above that
                        // point and adds all higher micro cuts.
                        double preLlTemp = lowerCutTemp[cutIndex[i - 1]];
                        double preUuTemp = upperCutTemp[cutIndex[i - 1]];

                        double preCutYield = temCutYield[cutIndex[i - 1]];
                        // This is the upper slice of the previous containing micro cut, the part
                        // above the previous boiling point. That slice is left unchanged.
                        double ratioCutYield = preCutYield * (preUuTemp - preUpperTemp) / (preUuTemp - preLlTemp);

                        for (int j = cutIndex[i - 1]; j < nCut; j++)
                        {
                            if (j == cutIndex[i - 1])
                                singleCutYi += ratioCutYield;
                            else
                                singleCutYi += temCutYield[j];
                        }
                        double yieldSum = singleCutYi;
                        double deltaTYi = Yi - yieldSum;

                        double deltaTYiByUllTemp = 0.0;
                        double yieldSum1 = 0.0;

                        for (int j = cutIndex[i - 1]; j < nCut; j++)
                        {
                            if (j == cutIndex[i - 1])
                            {
                                deltaTYiByUllTemp += ratioCutYield;
                            }
                            else
                            {
                                // Only the micro cuts strictly above the previous containing one
                                // absorb the difference, each in proportion to its own yield.
                                if (yieldSum - ratioCutYield > 0.0)
                                {
                                    if (temCutYield[j] + deltaTYi * temCutYield[j] / (yieldSum - ratioCutYield) < 0.0)
                                        return false;
                                    temCutYield[j] = temCutYield[j] + deltaTYi * temCutYield[j] / (yieldSum - ratioCutYield);
                                }
                                deltaTYiByUllTemp += temCutYield[j];
                            }
                            yieldSum1 += temCutYield[j];
                        }
                        // The higher micro cuts are finally rescaled so that, together with the
                        // cuts up to the previous containing one, the column totals 100.
                        double atmosphereCutTotal = 0.0;
                        for (int j = 0; j <= cutIndex[i - 1]; j++)
                        {
                            atmosphereCutTotal += temCutYield[j];
                        }
                        double lessYield = 100.0 - atmosphereCutTotal;

                        double outsideCutYieldSum = 0.0;
                        for (int j = cutIndex[i - 1] + 1; j < nCut; j++)
                        {
                            outsideCutYieldSum += temCutYield[j];
                        }
                        if (outsideCutYieldSum == 0.0) return false;

                        for (int j = cutIndex[i - 1] + 1; j < nCut; j++)
                        {
                            if (outsideCutYieldSum <= 0.0)
                                continue;
                            temCutYield[j] = temCutYield[j] * lessYield / outsideCutYieldSum;
                        }
                    }
                    else
                    {
                        // An inner cut runs from the previous boiling point to this one.
                        bool isTheSameCutIndex = false;
                        // When the next boiling point lies in the same micro cut, that micro cut's
                        // yield is reset so the slice between the two points holds the next
                        // target. For example, with a span of 100, a gap of 40 and a target of 6,
                        // the new yield is 6 × 100 / 40 = 15.
                        if (cutIndex[i] == cutIndex[i + 1])
                        {
                            // make sure we fix transition cut properly
                            isTheSameCutIndex = true;
                            int index = (i + 1);
                            double TYi = inputYield[index];
                            double addCut1 = Yi_1 * (inputFBP[index] - upTemp) / (uuTemp - preLowerTemp);
                            Yi_1 = TYi * (uuTemp - preLowerTemp) / (inputFBP[index] - upTemp);
                            temCutYield[cutIndex[i]] = Yi_1;
                            totalYield += addCut1;
                        }

                        double preLlTemp = lowerCutTemp[cutIndex[i - 1]];
                        double preUuTemp = upperCutTemp[cutIndex[i - 1]];

                        double preCutYield = temCutYield[cutIndex[i - 1]];
                        double ratioCutYield = preCutYield * (preUuTemp - preUpperTemp) / (preUuTemp - preLlTemp);
                        // With fineTuneLight and a previous boiling point below 36, the previous
                        // micro cut's slice becomes whatever that micro cut holds beyond the
                        // skipped light targets already summed.
                        if (fineTuneLight && preUpperTemp < 36.0)   // put all left over in the first cut
                        {
                            double totalUp = 0.0;
                            for (int j = 0; j < i; j++)
                            {
                                totalUp += inputYield[j];
                            }
                            ratioCutYield = preCutYield - totalUp;
                        }
                        // This is the part of the current containing micro cut below this boiling
                        // point, using the yield that may have just been reset.
                        double ratioCutYield1 = Yi_1 * (upTemp - preLowerTemp) / (uuTemp - preLowerTemp);

                        for (int j = cutIndex[i - 1]; j <= cutIndex[i]; j++)
                        {
                            if (j == cutIndex[i - 1])
                                singleCutYi += ratioCutYield;
                            else if (j == cutIndex[i])
                                singleCutYi += ratioCutYield1;
                            else
                                singleCutYi += temCutYield[j];
                        }
                        double yieldSum = singleCutYi;
                        double deltaTYi = Yi - yieldSum;
                        double currentCutchange = 0.0;

                        double deltaTYiByUllTemp = 0.0;
                        double yieldSum1 = 0.0;
                        // This is the yield the correction is spread over. It excludes the fixed
                        // slice of the previous micro cut, and also the current slice when that
                        // micro cut was reset above.
                        double yieldSumWithoutCurrent = yieldSum - ratioCutYield;
                        if (isTheSameCutIndex)
                            yieldSumWithoutCurrent -= ratioCutYield1;
                        for (int j = cutIndex[i - 1]; j <= cutIndex[i]; j++)
                        {
                            if (j == cutIndex[i])
                            {
                                if (!isTheSameCutIndex)
                                {
                                    double livingCutYield = 0.0;
                                    // The containing micro cut grows by the difference times its
                                    // share of yieldSumWithoutCurrent. The slice-to-whole ratio
                                    // cancels against the partial fraction.
                                    if (upTemp - preLowerTemp > 0.0 && yieldSumWithoutCurrent > 0.0)
                                        livingCutYield = (uuTemp - preLowerTemp) / (upTemp - preLowerTemp) * deltaTYi * ratioCutYield1 / (yieldSumWithoutCurrent);
                                    if (temCutYield[j] + livingCutYield < 0.0)
                                        return false;

                                    temCutYield[j] = temCutYield[j] + livingCutYield;
                                    currentCutchange += livingCutYield;
                                    double tempYield = temCutYield[j] * (upTemp - preLowerTemp) / (uuTemp - preLowerTemp);
                                    deltaTYiByUllTemp += tempYield;
                                }
                                else
                                {
                                    deltaTYiByUllTemp += ratioCutYield1;
                                }
                            }
                            else if (j == cutIndex[i - 1])
                            {
                                deltaTYiByUllTemp += ratioCutYield;
                            }
                            else
                            {
                                // Micro cuts strictly between the two boiling points are scaled in
                                // proportion to their own yield.
                                if (yieldSumWithoutCurrent > 0.0)
                                {
                                    if (temCutYield[j] + deltaTYi * temCutYield[j] / yieldSumWithoutCurrent < 0.0)
                                        return false;
                                    temCutYield[j] = temCutYield[j] + deltaTYi * temCutYield[j] / yieldSumWithoutCurrent;
                                    currentCutchange = deltaTYi * temCutYield[j] / yieldSumWithoutCurrent;
                                }

                                deltaTYiByUllTemp += temCutYield[j];
                            }
                            yieldSum1 += temCutYield[j];
                        }

                        double atmosphereCutTotal = 0.0;
                        for (int j = 0; j <= cutIndex[i]; j++)
                        {
                            atmosphereCutTotal += temCutYield[j];
                        }
                        // If the micro cuts up to this boiling point total more than 100, they are
                        // scaled down to exactly 100.
                        if (atmosphereCutTotal > 100.0)
                        {
                            for (int j = 0; j <= cutIndex[i]; j++)
                                temCutYield[j] = 100.0 * temCutYield[j] / atmosphereCutTotal;
                        }
                        atmosphereCutTotal = 0.0;
                        for (int j = 0; j <= cutIndex[i]; j++)
                        {
                            atmosphereCutTotal += temCutYield[j];
                        }
                        // Whatever is left, never below zero, is spread over the higher micro cuts
                        // in proportion to their current yields.
                        double lessYield = Math.Max(100.0 - atmosphereCutTotal, 0.0);

                        double outsideCutYieldSum = 0.0;
                        for (int j = cutIndex[i] + 1; j < nCut; j++)
                        {
                            outsideCutYieldSum += temCutYield[j];
                        }
                        if (outsideCutYieldSum == 0.0) return false;

                        for (int j = cutIndex[i] + 1; j < nCut; j++)
                        {
                            if (outsideCutYieldSum <= 0.0)
                                continue;
                            temCutYield[j] = temCutYield[j] * lessYield / outsideCutYieldSum;
                        }
                    }

                    // Accumulates the fitted cut yields across points.
                    totalYield += singleCutYi;

                }
            }

            // The adjusted yields are written only after every point has succeeded, into the first
            // yield column of the chosen basis.
            IEnumerable<IAfamPropertyInstance> yieldprop = null;
            if (byWt)
                yieldprop = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            else if (byVol)
                yieldprop = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");

            if (yieldprop != null && yieldprop.Count() > 0)
            {
                // The micro-cut property column is found by the instance's position in the
                // property list, and each micro cut row i takes temCutYield[i].
                int propIndex = assay.MicroCuts.Properties.IndexOf(yieldprop.First());
                for (int i = 0; i < nCut; i++)
                {
                    assay.MicroCuts[i, propIndex].ValueSI = temCutYield[i];
                }
            }

            // Success is returned even when no matching yield column exists and nothing was
            // written.
            return true;
        }

        #endregion
    }
}
