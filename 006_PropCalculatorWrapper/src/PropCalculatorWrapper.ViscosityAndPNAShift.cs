/*
 * Adjusts microcut property values of an assay until they agree with measured data. For viscosity,
 * cells are scaled or offset until recut viscosities match the measured cut values. For paraffin,
 * naphthene and aromatic data, each supplied property is shifted, missing components are completed
 * to 100 percent, and the set is passed to a base conversion. DoShiftViscDirectFit drives the
 * viscosity fit and calls CalculateCutRatio twice over: first for per-cut measured-to-calculated
 * ratios and offsets, then after each adjustment to score the remaining relative error. The
 * flagged DoShiftPNA overload falls back to the parameterless overload when no PNA flag is set,
 * and that overload fits a shift with a nonlinear solver. The viscosity loops and
 * CalculateMissingPNA change assay.MicroCuts cells in place, and the viscosity loops only touch
 * rows after _pureIndex.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;
    using AMOS;

    /// <summary>
    /// Calculates properties in an assay
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region Do shift viscosity

        /// <summary>
        /// using Direct Fit Method shift viscosity 
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="ViscValues"></param>
        /// <param name="ViscosityInstance"></param>
        private void DoShiftViscDirectFit(IAfamAssay assay, Dictionary<double, Dictionary<IAfamCutDescription, double>> ViscValues, Dictionary<double, IAfamPropertyInstance> ViscosityInstance)
        {
            // Per viscosity key, these hold the parallel lists CalculateCutRatio produced. A key
            // is added only when at least one of its cuts was usable, and the second pass relies
            // on that by checking apiCutsCBP.ContainsKey.
            Dictionary<double, List<double>> apiCutsCBP = new Dictionary<double, List<double>>();
            Dictionary<double, List<double>> CutRatio = new Dictionary<double, List<double>>();
            // Because of how the out arguments are bound below, this holds the per-cut index
            // offsets (CalculateCutRatio's CutScale output), not temperatures, while apiCutsCBP
            // holds the boiling temperatures.
            Dictionary<double, List<double>> CutMidTemp = new Dictionary<double, List<double>>();
            // Chooses between the iterative direct fit and the plain shift of every cell by
            // IBPFocus.
            bool DoPMD = false;

            // IBP Focus
            double IBPFocus = -1e+35;
            // IBPFocus starts at the sentinel -1e+35, meaning never set, which both fallback paths
            // test for. -237 seeds the running maximum of boiling temperatures across keys.
            double OldMaxValueOfCutCBP = -237;
            // Counts the keys that have more than two usable cuts. The direct fit needs such keys
            // to interpolate a ratio curve.
            int countTemporary = 0;
            foreach (double apiTemp in ViscValues.Keys.ToList())
            {
                // usebulk is true only when the key's single measured cut is whole crude, so
                // CalculateCutRatio keeps that cut in its lists instead of dropping it. The
                // short-circuit keeps First() from running on an empty dictionary.
                bool usebulk = (ViscValues[apiTemp].Count == 1 && IsWholeCrude(ViscValues[apiTemp].First().Key));
                Dictionary<IAfamCutDescription, double> ApiCut = ViscValues[apiTemp];
                if (ApiCut.Count() == 0)
                    continue;

                // The indexer throws KeyNotFoundException if a ViscValues key is missing from
                // ViscosityInstance. That happens outside the try below, so every key must be
                // present there.
                IAfamPropertyInstance fromApi = ViscosityInstance[apiTemp];
                if (fromApi == null)
                    continue;
                int fromApiID = assay.MicroCuts.Properties.IndexOf(fromApi);

                List<double> outApiCutsCBP = new List<double>();
                List<double> outCutRatio = new List<double>();
                List<double> outCutMidTemp = new List<double>();
                // Out arguments bind by position: the method's CutMidTemp output (boiling
                // temperatures) lands in outApiCutsCBP, and its CutScale output (offsets) lands in
                // outCutMidTemp. The returned error is not used here.
                CalculateCutRatio(assay, _unitTable, fromApi, ApiCut, out outCutRatio, out outApiCutsCBP, out outCutMidTemp, usebulk);
                if (outApiCutsCBP.Count == 0)
                    continue;
                apiCutsCBP.Add(apiTemp, outApiCutsCBP);
                CutRatio.Add(apiTemp, outCutRatio);
                CutMidTemp.Add(apiTemp, outCutMidTemp);

                // Direct Method
                if (outApiCutsCBP.Count > 2)
                    countTemporary += 1;
                // Focus IBP
                if (outApiCutsCBP.Max() > OldMaxValueOfCutCBP)
                {
                    // When this key's highest boiling temperature beats the running maximum, the
                    // offset at that cut replaces IBPFocus only if it is larger. Example: a key
                    // peaking at 600 with offset 0.3, then one peaking at 650 with offset 0.1,
                    // leaves IBPFocus at 0.3.
                    OldMaxValueOfCutCBP = outApiCutsCBP.Max();
                    int index2 = outApiCutsCBP.IndexOf(outApiCutsCBP.Max());
                    if (IBPFocus < outCutMidTemp[index2])
                        IBPFocus = outCutMidTemp[index2];
                }
            }
            // Example: two keys with three and two usable cuts give count 1 with ViscValues.Count
            // 2, so the offset fallback runs. A lone key with three cuts takes the direct fit.
            if (countTemporary > 1)
                DoPMD = true;
            else if (ViscValues.Count == 1 && countTemporary == 1)
                DoPMD = true;
            if (DoPMD)    // Direct Method
            {
                // Adjustments already written before an exception stay in place, and the catch
                // block then adds IBPFocus on top of them.
                try
                {
                    foreach (double apiTemp in ViscValues.Keys.ToList())
                    {
                        List<double> yFromPchip = new List<double>();
                        List<double> cutMidTemp = new List<double>();

                        Dictionary<IAfamCutDescription, double> ApiCut = ViscValues[apiTemp];
                        if (!apiCutsCBP.ContainsKey(apiTemp))
                            continue;
                        List<double> cutIndex = apiCutsCBP[apiTemp];
                        List<double> currCutRatio = CutRatio[apiTemp];
                        List<double> currTemp = CutMidTemp[apiTemp];

                        IAfamPropertyInstance fromViscosity = ViscosityInstance[apiTemp];
                        if (fromViscosity == null)
                            continue;
                        int fromViscosityID = assay.MicroCuts.Properties.IndexOf(fromViscosity);

                        // currTemp holds the offsets, one per usable cut. With fewer than three,
                        // this key is left unchanged while the other keys still proceed.
                        if (currTemp.Count < 3)
                            continue;

                        // Midpoints are collected for every microcut row, so cutMidTemp and the
                        // interpolated yFromPchip are indexed like MicroCuts rows. The
                        // yFromPchip[ii] lookups below rely on this.
                        for (int ii = 0; ii < assay.MicroCuts.Cuts.Cuts.Count(); ii++)
                        {
                            IAfamCutDescription cut = assay.MicroCuts.Cuts.Cuts.ElementAt(ii);
                            double lowerTemp = cut.LowerTemperature.ValueSI;
                            // IBP and FBP sentinel bounds are replaced by the assay's own boiling
                            // points before taking the midpoint.
                            if (Math.Abs(lowerTemp - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol)   // IBP 
                                lowerTemp = assay.InitialBoilingPoint.ValueSI;
                            double upperTemp = cut.UpperTemperature.ValueSI;
                            if (Math.Abs(upperTemp - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)   // FBP 
                                upperTemp = assay.FinalBoilingPoint.ValueSI;

                            double mid = (lowerTemp + upperTemp) / 2.0;

                            cutMidTemp.Add(mid);
                        }

                        List<double> outCorrectRatio = new List<double>();
                        List<double> criCutCBP = new List<double>();
                        List<double> criCutScale = new List<double>();

                        // The average of the initial ratios. It is used only as a last-resort
                        // uniform scale when a recomputation yields a different number of usable
                        // cuts.
                        double targetRatio = currCutRatio.Average();
                        int itRatio = 0;
                        bool wholeCrude = false;
                        IAfamCutDescription srcCut = null;
                        // If any measured cut for this key is whole crude, the first one found
                        // switches the loop from ratio scaling to additive offsets. srcValue is
                        // that cut's measured viscosity in index space.
                        double srcValue = FEMPTY;
                        foreach (IAfamCutDescription keyCut in ApiCut.Keys)
                        {
                            if (IsWholeCrude(keyCut))
                            {
                                srcCut = keyCut;
                                srcValue = PC_ViscosityIndex3(ApiCut[keyCut]);
                                wholeCrude = true;
                                break;
                            }
                        }
                        // At most 20 passes are made. Each pass scales or offsets the cells
                        // already adjusted by earlier passes, so the corrections accumulate rather
                        // than being applied to the original values.
                        while (itRatio < 20)
                        {
                            // Interpolates the current ratios against cutIndex onto the microcut
                            // midpoints. cutIndex is never refreshed inside the loop, so refreshed
                            // ratios are paired with the original temperatures, which is why the
                            // counts are checked before they are accepted.
                            GenerateLinearCurve(cutIndex, currCutRatio, cutMidTemp, out yFromPchip, false, true);
                            if (wholeCrude)
                            {
                                // Recuts viscosity over the whole-crude range from the current
                                // cells and compares it with the measurement in index space.
                                double dummyViscOut = ReCutProperty(assay, fromViscosity, srcCut);
                                double dummyViscOutPC = PC_ViscosityIndex3(dummyViscOut);
                                double ratioDev = srcValue - dummyViscOutPC;
                                double vWeight = currTemp.Average();

                                double speed1 = 0.4;
                                // Blends 40 percent of the whole-crude deviation with 60 percent
                                // of the mean per-cut offset. Example: ratioDev 0.2 and vWeight
                                // 0.1 give 0.08 + 0.06 = 0.14. The interpolated ratios are not
                                // used in this branch.
                                double yOffset = (ratioDev * speed1 + vWeight * (1 - speed1));
                                for (int ii = _pureIndex + 1; ii < assay.MicroCuts.Cuts.Length; ii++)
                                {
                                    IAfamCutDescription cut = assay.MicroCuts.Cuts.Cuts.ElementAt(ii);
                                    double upperTemp = cut.UpperTemperature.ValueSI;

                                    if (assay.MicroCuts[ii, fromViscosityID].ValueSI == FEMPTY)
                                        continue;
                                    // FEMPTY cells are skipped. Results are capped at
                                    // Math.Log(Math.Log(9.9E+34)), about 4.39.
                                    assay.MicroCuts[ii, fromViscosityID].ValueSI = Math.Min(assay.MicroCuts[ii, fromViscosityID].ValueSI + yOffset, Math.Log(Math.Log(9.9E+34)));
                                }
                            }
                            else
                            {
                                for (int ii = _pureIndex + 1; ii < assay.MicroCuts.Cuts.Length; ii++)
                                {
                                    IAfamCutDescription cut = assay.MicroCuts.Cuts.Cuts.ElementAt(ii);
                                    double upperTemp = cut.UpperTemperature.ValueSI;

                                    // Clamps the interpolated ratio into the same 0.9 to 2.5 band
                                    // that CalculateCutRatio uses, so 3.1 becomes 2.5 and 0.7
                                    // becomes 0.9.
                                    yFromPchip[ii] = Math.Max(0.9, Math.Min(yFromPchip[ii], 2.5));
                                    if (assay.MicroCuts[ii, fromViscosityID].ValueSI == FEMPTY)
                                        continue;
                                    assay.MicroCuts[ii, fromViscosityID].ValueSI = Math.Min(assay.MicroCuts[ii, fromViscosityID].ValueSI * yFromPchip[ii], Math.Log(Math.Log(9.9E+34)));
                                }
                            }

                            // Re-scores the adjusted cells as the mean relative error between
                            // measured and recut viscosities. Below 5 percent the fit stops. With
                            // useBulk false, a whole-crude cut adds to the error but not to the
                            // ratio lists.
                            double ratioChange = CalculateCutRatio(assay, _unitTable, fromViscosity, ApiCut, out outCorrectRatio, out criCutCBP, out criCutScale, false);
                            if (ratioChange < 0.05)
                            {
                                break;
                            }

                            // Refreshed ratios and offsets are adopted only when the number of
                            // usable cuts is unchanged, so they stay aligned with cutIndex.
                            // Otherwise every non-empty cell is scaled by targetRatio once and the
                            // loop ends.
                            if (currTemp.Count() == outCorrectRatio.Count())
                            {
                                currCutRatio = outCorrectRatio;
                                currTemp = criCutScale;
                                itRatio++;
                            }
                            else
                            {
                                for (int ii = _pureIndex + 1; ii < assay.MicroCuts.Cuts.Length; ii++)
                                {
                                    if (assay.MicroCuts[ii, fromViscosityID].ValueSI == FEMPTY)
                                        continue;
                                    assay.MicroCuts[ii, fromViscosityID].ValueSI = assay.MicroCuts[ii, fromViscosityID].ValueSI * targetRatio;
                                }
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // If no offset was ever recorded, the exception is swallowed and the assay
                    // keeps whatever partial changes it has.
                    if (IBPFocus == FEMPTY || IBPFocus == -1e+35)
                        return;
                    // Every non-null viscosity instance, not only those with measured data, is
                    // shifted by IBPFocus across the rows after _pureIndex.
                    foreach (double apiTemp in ViscosityInstance.Keys.ToList())
                    {
                        IAfamPropertyInstance Focus = ViscosityInstance[apiTemp];
                        if (Focus == null)
                            continue;
                        int FocusID = assay.MicroCuts.Properties.IndexOf(Focus);
                        for (int ii = _pureIndex + 1; ii < assay.MicroCuts.Cuts.Length; ii++)
                        {
                            assay.MicroCuts[ii, FocusID].ValueSI = assay.MicroCuts[ii, FocusID].ValueSI + IBPFocus;
                        }
                    }
                }
            }
            else
            {
                // Without enough data for the direct fit, only an unset IBPFocus leaves the assay
                // unchanged. Otherwise every non-empty cell after _pureIndex moves by the same
                // offset.
                if (IBPFocus == FEMPTY || IBPFocus == -1e+35)
                    return;
                foreach (double apiTemp in ViscosityInstance.Keys.ToList())
                {
                    IAfamPropertyInstance Focus = ViscosityInstance[apiTemp];
                    if (Focus == null)
                        continue;
                    int FocusID = assay.MicroCuts.Properties.IndexOf(Focus);
                    for (int ii = _pureIndex + 1; ii < assay.MicroCuts.Cuts.Length; ii++)
                    {
                        if (assay.MicroCuts[ii, FocusID].ValueSI == FEMPTY)
                            continue;
                        assay.MicroCuts[ii, FocusID].ValueSI = assay.MicroCuts[ii, FocusID].ValueSI + IBPFocus;
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the cut ratio given the input assay and the second prop input
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="uTable">The u table.</param>
        /// <param name="api"></param>
        /// <param name="viscTemp"></param>
        /// <param name="CutRatio"></param>
        /// <param name="CutMidTemp"></param>
        /// <param name="CutScale"></param>
        /// <param name="useBulk">This is to set single cut instead of MicroCut</param>
        /// <returns></returns>
        private double CalculateCutRatio(IAfamAssay assay, IAfamUnitTable uTable, IAfamPropertyInstance api, Dictionary<IAfamCutDescription, double> viscTemp,
                                        out List<double> CutRatio, out List<double> CutMidTemp, out List<double> CutScale, bool useBulk = false)
        {
            // The three outputs are parallel, with one entry per cut that survives the filters
            // below, in viscTemp's enumeration order. Whole-crude cuts are dropped unless useBulk
            // is set.
            CutRatio = new List<double>();
            CutMidTemp = new List<double>();
            CutScale = new List<double>();
            List<double> ErrorList = new List<double>();

            // A CentroidBoilTemp instance is used to recut each measured cut's boiling temperature
            // alongside the property.
            IAfamPropertyInstance srcInst = assay.CreatePropertyInstance("CentroidBoilTemp");

            for (int ii = 0; ii < viscTemp.Count; ii++)
            {
                IAfamCutDescription cutKey = viscTemp.Keys.ElementAt(ii);

                double propCalcAPIVal = FEMPTY;
                double propCalcBPVal = FEMPTY;

                // Only these two value types trigger a recut. For any other type, propCalcAPIVal
                // stays FEMPTY, every cut is skipped, and the method returns 1e+35.
                if (api.Parameter.VType == AfamValueType.RefinerYield || api.Parameter.VType == AfamValueType.MolecularWeight)
                {
                    // RFY Backblend Recut
                    if (assay.IsBackBlend)
                    {
                        propCalcAPIVal = RecutBackblendProperty(assay, api, cutKey);
                        propCalcBPVal = RecutBackblendProperty(assay, srcInst, cutKey);
                    }
                    else
                    {
                        propCalcAPIVal = ReCutProperty(assay, api, cutKey);                         // Property                       
                        propCalcBPVal = ReCutProperty(assay, srcInst, cutKey);                   // Centoriod Cut Mean
                    }
                }
                // Excluding zero also keeps the ratio division below finite.
                if (propCalcAPIVal == FEMPTY || double.IsNaN(propCalcAPIVal) || propCalcAPIVal == 0.0)
                    continue;

                propCalcAPIVal = PC_ViscosityIndex3(propCalcAPIVal);

                // When no centroid value can be recut, the arithmetic midpoint of the cut bounds
                // is used instead, with IBP and FBP sentinels resolved.
                if (propCalcBPVal == FEMPTY || double.IsNaN(propCalcBPVal) || double.IsInfinity(propCalcBPVal))       // propCalcBPVal
                {
                    // No CentroidBoilTemp
                    double lowerTemp = cutKey.LowerTemperature.ValueSI;
                    if (Math.Abs(lowerTemp - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol)   // IBP 
                        lowerTemp = assay.InitialBoilingPoint.ValueSI;
                    double upperTemp = cutKey.UpperTemperature.ValueSI;
                    if (Math.Abs(upperTemp - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)   // FBP 
                        upperTemp = assay.FinalBoilingPoint.ValueSI;

                    propCalcBPVal = (lowerTemp + upperTemp) / 2.0;
                }

                if (useBulk || !IsWholeCrude(cutKey))
                {
                    CutMidTemp.Add(propCalcBPVal);
                    double viscIndex3 = PC_ViscosityIndex3(viscTemp[cutKey]) ;
                    // Example: measured index 3.0 against calculated 2.0 gives ratio 1.5 and
                    // offset 1.0. Against 1.0, the ratio of 3.0 is clamped to 2.5 while the offset
                    // 2.0 is kept unclamped.
                    double viscRatio = viscIndex3 / propCalcAPIVal;
                    viscRatio = Math.Max(0.9, Math.Min(viscRatio, 2.5));      // Ratio Max is 2.5 Min is 0.9
                    
                    CutRatio.Add(viscRatio);
                    double viscScale = viscIndex3 - propCalcAPIVal;
                    CutScale.Add(viscScale);   // Offset in base
                }
                // Error is relative to the measured viscosity and is recorded for every kept cut,
                // whole crude included. Example: measured 10 against a back-transformed 9 gives
                // 0.1.
                ErrorList.Add(Math.Abs((viscTemp[cutKey] - PC_ViscosityFromIndex3Mix(propCalcAPIVal)) / viscTemp[cutKey]));
            }
            // 1e+35 signals that no cut was usable. It always exceeds the 0.05 stop threshold used
            // by the caller.
            if (ErrorList.Count() == 0)
                return 1e+35;  // No Info
            else
                return ErrorList.Average();
        }

        #endregion

        #region Do PNA Shift

        /// <summary>
        /// Calculates the shift and the cut-by-cut offset to synthesize simulation distillation or similar assay data from a PNA spec
        /// </summary>
        /// <param name="assay">The assay</param>
        private void DoShiftPNA(IAfamAssay assay)
        {
            if (assay == null) return;

            // Mid boiling temperatures are taken in degrees Celsius. They only feed the point
            // count and the printed report; the fit receives just the spec values.
            IAfamUnitValue kCBase = _unitTable.FindDimension("Temperature").FindValue("C");
            // fill lists
            List<double> sideMidBulkTemps = new List<double>();
            List<double> pnaCutVals = new List<double>();
            for (int i = 0; i < assay.MergedRawData.Cuts.Length; ++i)
            {
                IAfamCutDescription cut = assay.MergedRawData.Cuts[i];
                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> upcVals = assay.MergedRawData.ValuesForCut(cut);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in upcVals)
                {
                    string name = kvp.Key.Property.Name;
                    // Paraffin, naphthene and aromatic values from all cuts go into one pooled
                    // list, in cut then property order. Entries with no data or negative values
                    // are dropped.
                    if (!name.StartsWith("NaphthenesBy") && !name.StartsWith("ParaffinsBy") && !name.StartsWith("AromBy")) continue;
                    if (kvp.Value.VType == AfamValueType.NoData || kvp.Value.ValueSI < 0) continue;
                    double midCbp = GetMidBoilingTemp(kCBase, cut, assay);
                    sideMidBulkTemps.Add(midCbp);
                    pnaCutVals.Add(kvp.Value.ValueSI);
                }
            }
            // With fewer than two spec points, the assay is left unmodified.
            if (sideMidBulkTemps.Count < 2) return; // nothing to go by, leave assay unmodified
            // set up GetMicroCuts topology from assay
            MicrocutPnaInfo topo;
            if (!GetMicrocutPnaInfo(assay, out topo)) return;

            IAMOSMessagesHandler msgHandler = null;
            IAMOSNonLinearEquationSolverFactory nlaFactory = null;
            // StartNl2sol supplies the solver factory and message handler. A null factory aborts
            // before anything changes.
            StartNl2sol(out nlaFactory, out msgHandler);
            if (nlaFactory == null) return;

            // The problem object holds the spec values and needs a back reference to the solver it
            // is created for, hence SetSolver right after CreateSolver.
            FitShiftPnaNLA nla = new FitShiftPnaNLA(this, assay, topo, pnaCutVals, msgHandler);
            IAMOSNonLinearEquationSolver nle;
            nlaFactory.CreateSolver(nla, msgHandler, out nle);
            nla.SetSolver(nle);
            // The first step restarts the solver, and later steps continue it for as long as it
            // asks to try again. The iteration count is discarded.
            AMOSretcode retcode = nle.SolveStep(AMOSSolverDirective.SolverRestart, out int _);
            while (retcode == AMOSretcode.TryAgain)
            {
                retcode = nle.SolveStep(AMOSSolverDirective.SolverContinue, out int _);
            }
            (nle as IDisposable).Dispose();
            (nlaFactory as IDisposable).Dispose();
            // Non-convergence is only reported. Whatever the last solver step left in place is
            // kept.
            if (retcode != AMOSretcode.OK)
                msgHandler.WriteToOutputDevice(" DoShift PNA: failed to convrge\n");
            // The report pairs each spec point with its initial and final calculated value.
            // calcList0 and CalculatedValues must have at least as many entries as there are spec
            // points.
            if (nla.calcList0 != null)
            {
                msgHandler.WriteToOutputDevice("\n  MidT     Spec Value      Init Calc     Final Calc\n");
                for (int i = 0; i < sideMidBulkTemps.Count; ++i)
                {
                    msgHandler.WriteToOutputDevice(string.Format("{0,8:F} {1,14:E} {2,14:E} {3,14:E}\n",
                        sideMidBulkTemps[i], pnaCutVals[i], nla.calcList0[i], CalculatedValues[i]));
                }
            }
            msgHandler.FlushOutputDevice();
        }


        /// <summary>
        /// Does the shifting for pna.
        /// </summary>
        /// <param name="assay">The assay.</param>
        private void DoShiftPNA(IAfamAssay assay, bool hasPVol, bool hasNVol, bool hasAVol, bool hasPWt, bool hasNWt, bool hasAWt,
                               Dictionary<int, List<double>> PNAMCval, IAfamPropertiesForCutsTable merged, Dictionary<IAfamCutDescription, double> MergedCutCBP)
        {
            // Any supplied flag takes the per-property path. With no flags at all, the
            // solver-based overload runs instead.
            if (hasPVol | hasNVol | hasAVol | hasPWt | hasNWt | hasAWt)
            {
                if (hasPVol) DoShifting(assay, "ParaffinsByVol", merged, MergedCutCBP);
                if (hasNVol) DoShifting(assay, "NaphthenesByVol", merged, MergedCutCBP);
                if (hasAVol) DoShifting(assay, "AromByVol", merged, MergedCutCBP);
                if (hasPWt) DoShifting(assay, "ParaffinsByWt", merged, MergedCutCBP);
                if (hasNWt) DoShifting(assay, "NaphthenesByWt", merged, MergedCutCBP);
                if (hasAWt) DoShifting(assay, "AromByWt", merged, MergedCutCBP);

                // Recalculate Bulk

                if (assay.PropertyBulkOptions.GetPropertyOption(_ponaString) == BulkOption.UseWtVolBase)
                    DoShiftingBulkPNA(assay);

                // Each of these is true when exactly one component is missing on that basis, so it
                // can be completed from the other two.
                bool HPVol = !hasPVol & hasNVol & hasAVol;
                bool HNVol = hasPVol & !hasNVol & hasAVol;
                bool HAVol = hasPVol & hasNVol & !hasAVol;

                bool HPWt = !hasPWt & hasNWt & hasAWt;
                bool HNWt = hasPWt & !hasNWt & hasAWt;
                bool HAWt = hasPWt & hasNWt & !hasAWt;

                // Only the keys of PNAMCval are used, as MicroCuts column indices. If there are
                // not exactly six non-negative keys, completion and base conversion are skipped,
                // although the shifting above has already run.
                List<int> keys = PNAMCval.Keys.ToList();
                if (keys.Count != 6) 
                    return;
                for (int kk = 0; kk < 6; kk++)
                {
                    if (keys[kk] < 0)
                        return;
                }

                // From the calls below, the keys are taken in order as paraffins, naphthenes and
                // aromatics by volume, then the same three by weight.
                int VN1 = keys[0];
                int VN2 = keys[1];
                int VN3 = keys[2];

                int WN1 = keys[3];
                int WN2 = keys[4];
                int WN3 = keys[5];

                // missing by vol
                if (HPVol) CalculateMissingPNA(assay, VN2, VN3, VN1);
                if (HNVol) CalculateMissingPNA(assay, VN3, VN1, VN2);
                if (HAVol) CalculateMissingPNA(assay, VN1, VN2, VN3);

                // missing by weight
                if (HPWt) CalculateMissingPNA(assay, WN2, WN3, WN1);
                if (HNWt) CalculateMissingPNA(assay, WN3, WN1, WN2);
                if (HAWt) CalculateMissingPNA(assay, WN1, WN2, WN3);

                // only one component given
                bool hasV1P = !hasPVol & !hasNVol & hasAVol;
                bool hasV1N = !hasPVol & hasNVol & !hasAVol;
                bool hasV1A = hasPVol & !hasNVol & !hasAVol;
                // hasV1P is true when only aromatics are flagged, and hasV1A when only paraffins
                // are. Both fill the naphthenes column from the paraffins and aromatics columns,
                // and rows where either input has no data are skipped.
                if (hasV1P | hasV1A)
                    CalculateMissingPNA(assay, VN1, VN3, VN2);
                // With only naphthenes flagged, the aromatics column is filled from paraffins and
                // naphthenes.
                if (hasV1N)
                    CalculateMissingPNA(assay, VN1, VN2, VN3);
                bool hasW1P = !hasPWt & !hasNWt & hasAWt;
                bool hasW1N = !hasPWt & hasNWt & !hasAWt;
                bool hasW1A = hasPWt & !hasNWt & !hasAWt;
                if (hasW1P | hasW1A)
                    CalculateMissingPNA(assay, WN1, WN3, WN2);
                if (hasW1N)
                    CalculateMissingPNA(assay, WN1, WN2, WN3);

                // Base conversion runs with true when the full volume set was supplied. Otherwise
                // it runs with false when the full weight set was. Volume takes precedence when
                // both are complete.
                if (hasPVol & hasNVol & hasAVol) ConvertPNABase(assay, true);
                else if (hasPWt & hasNWt & hasAWt) ConvertPNABase(assay, false);

            }
            else
                DoShiftPNA(assay);
        }


        /// <summary>
        /// Calculates the missing PNA for a cut
        /// </summary>
        /// <param name="assay">The assay.</param>
        /// <param name="idxIn1">The index in1.</param>
        /// <param name="idxIn2">The index in2.</param>
        /// <param name="idxMissing">The index missing.</param>
        private void CalculateMissingPNA(IAfamAssay assay, int idxIn1, int idxIn2, int idxMissing)
        {
            // A negative column index makes the call a no-op.
            if (idxIn1 < 0 || idxIn2 < 0 || idxMissing < 0)
                return;
            for (int kk = 0; kk < assay.MicroCuts.Cuts.Cuts.Count(); kk++)
            {
                // Rows where either input cell is null or has no data are left alone. The missing
                // column's cell is written without a null check.
                if (assay.MicroCuts[kk, idxIn1] == null || assay.MicroCuts[kk, idxIn1].VType == AfamValueType.NoData || assay.MicroCuts[kk, idxIn2] == null ||
                    assay.MicroCuts[kk, idxIn2].VType == AfamValueType.NoData)
                    continue;
                double w1 = assay.MicroCuts[kk, idxIn1].ValueSI;
                double w2 = assay.MicroCuts[kk, idxIn2].ValueSI;

                // The missing component is what remains of 100 percent. Example: 30 and 45 give
                // 25.
                double w3 = 100.0 - w1 - w2;
                // An overshoot is renormalized instead. Example: 60 and 50 become about 54.55 and
                // 45.45, and the missing component is set to 0.
                if (w3 < 0)
                {
                    assay.MicroCuts[kk, idxIn1].ValueSI = 100.0 * w1 / (w1 + w2);
                    assay.MicroCuts[kk, idxIn2].ValueSI = 100.0 * w2 / (w1 + w2);
                    assay.MicroCuts[kk, idxMissing].ValueSI = 0;
                }
                else
                    assay.MicroCuts[kk, idxMissing].ValueSI = w3;
            }
        }


        #endregion
    }
}
