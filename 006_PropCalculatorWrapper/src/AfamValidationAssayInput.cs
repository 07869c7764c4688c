/*
 * Checks an assay's input before property calculation, and its component (GC) data after
 * characterization, by running a fixed set of private checks. Each public entry point stores the
 * wrapper it is given in the static _wrapper, then calls each check inside its own try/catch, so a
 * check that throws leaves its flag at the default and the remaining checks still run. Every check
 * reports through assay.AddError with a message starting "Error@" or "Warning@", and returns a
 * flag the entry point combines into one bool. Backblend assays take a separate path over the
 * heavy and light stream raw tables, while other assays are checked through MergedRawData,
 * DistillationData, ComponentData and MicroCuts. The unit and component lookups, and
 * IsWholeCrudeForTheCut, read _wrapper, so they need an entry point to have set it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PropCalculatorWrapper.Properties;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Static helpers only; no instance state is used, and the one shared field, _wrapper, is
    /// overwritten on every call to an entry point.
    /// </summary>
    class AfamValidationAssayInput
    {
        /// <summary>
        /// Compared by exact equality against ValueSI throughout to skip values holding this
        /// marker, and used as the starting "previous value" in the distillation ordering checks.
        /// </summary>
        public const double FEMPTY = -32767; // Missing Float Value

        // pc wrapper
        internal static PropCalculatorWrapper _wrapper { get; set; }

        #region input assay validation
        /// <summary>
        /// Shorter validation that returns false only for the outcomes that stop a calculation. It
        /// omits the yield-order, bound, cut-range, direction, PONA, constituent-cut, viscosity,
        /// description, duplicate and cold-property checks that ValidateAssayInput also runs.
        /// Backblend assays return the AND of six stream checks. Other assays return false when any
        /// of seven checks reports a problem.
        /// </summary>
        public static bool ValidateAssayInputErrorLevel(IAfamAssay assay, bool bMolMethod, PropCalculatorWrapper pcw)
        {
            bool returnValue = true;

            // Must come before the checks, because CheckInputIncomplete, the whole-crude helpers
            // and the component lookups read the static field.
            _wrapper = pcw;

            // Messages from any earlier run are dropped, so after this call the assay holds only
            // what this validation adds.
            assay.ClearErrors();

            // backblend assay validation
            if (assay.IsBackBlend)
            {
                assay.ClearErrors();

                // Backblend flags mean "passed" and start false, so a check that throws counts as
                // failed.
                bool blendnames = false;
                try
                {
                    blendnames = CheckBackblendNames(assay);
                }
                catch (Exception)
                {
                }

                bool blendyields = false;
                try
                {
                    blendyields = CheckDistYield(assay);
                }
                catch (Exception)
                {
                }

                bool blenddist = false;
                try
                {
                    blenddist = CheckDistillationData(assay);
                }
                catch (Exception)
                {
                }
                bool pureyield = false;
                try
                {
                    pureyield = CheckPureYield(assay);
                }
                catch (Exception)
                {
                }

                bool purevalues = false;
                try
                {
                    purevalues = CheckPureValues(assay);
                }
                catch (Exception)
                {
                }

                bool totalyield = false;
                try
                {
                    totalyield = CheckTotalBackblendYield(assay);
                }
                catch (Exception)
                {
                }
                // Every check has already run, so the assay collects all of their messages even
                // when an early one fails. The result is true only if all six pass.
                return blendnames && blenddist && blendyields && pureyield && purevalues && totalyield;
            }
            // whole crude
            {
                // Flags named for a problem start false and flags named for success start true, so
                // a check that throws is treated as finding nothing wrong.
                bool bInputIncomplete = false;
                try
                {
                    bInputIncomplete = CheckInputIncomplete(assay, bMolMethod);
                }
                catch (Exception)
                {
                }

                bool bStdLiquidDensityOutsideBound = false;
                try
                {
                    bStdLiquidDensityOutsideBound = CheckStdLiquidDensityOutsideBound(assay);
                }
                catch (Exception)
                {
                }

                bool bCutsBoilingRangeInconsistent = false;
                try
                {
                    bCutsBoilingRangeInconsistent = CheckCutsBoilingRangeInconsistent(assay);
                }
                catch (Exception)
                {
                }

                bool bMoreThanOneDistillationDataType = false;
                try
                {
                    bMoreThanOneDistillationDataType = CheckMoreThanOneDistillationDataType(assay);
                }
                catch (Exception)
                {
                }

                bool bMoleBaseGCdataAddup = true;
                try
                {
                    bMoleBaseGCdataAddup = CheckMoleBaseGCdataAddup(assay);
                }
                catch (Exception)
                {
                }

                bool bDistOrder = true;
                try
                {
                    bDistOrder = CheckDistOrder(assay);
                }
                catch (Exception)
                {
                }

                bool bDistIncreasing = true;
                try
                {
                    bDistIncreasing = CheckDistDataForSingleStream(assay);
                }
                catch (Exception)
                {
                }

                // Any one problem flag being true, or any one success flag being false, makes the
                // result false. A single failing check is therefore enough.
                if (bInputIncomplete || bStdLiquidDensityOutsideBound ||
                    bCutsBoilingRangeInconsistent || bMoreThanOneDistillationDataType ||
                    bMoleBaseGCdataAddup == false || bDistOrder == false || !bDistIncreasing)
                {
                    returnValue = false;
                }

                return returnValue;
                // end of whole crude
            }
        }



        // Validation at loading time
        public static bool ValidateAssayInput(IAfamAssay assay, bool bMolMethod, PropCalculatorWrapper pcw)
        {
            // Full load-time validation. The backblend branch matches ValidateAssayInputErrorLevel
            // exactly. The whole-crude branch runs fifteen checks, but its return value depends on
            // the same seven flags as the shorter method. The eight extra checks only leave
            // warnings or errors on the assay.
            bool returnValue = true;

            // Set before any check, for the same reason as in ValidateAssayInputErrorLevel.
            _wrapper = pcw;

            // Only this run's messages stay on the assay.
            assay.ClearErrors();

            // backblend assay validation
            if (assay.IsBackBlend)
            {
                assay.ClearErrors();

                // As in the shorter method, a throwing backblend check counts as failed.
                bool blendnames = false;
                try
                {
                    blendnames = CheckBackblendNames(assay);
                }
                catch (Exception)
                {
                }

                bool blendyields = false;
                try
                {
                    blendyields = CheckDistYield(assay);
                }
                catch (Exception)
                {
                }

                bool blenddist = false;
                try
                {
                    blenddist = CheckDistillationData(assay);
                }
                catch (Exception)
                {
                }
                bool pureyield = false;
                try
                {
                    pureyield = CheckPureYield(assay);
                }
                catch (Exception)
                {
                }

                bool purevalues = false;
                try
                {
                    purevalues = CheckPureValues(assay);
                }
                catch (Exception)
                {
                }

                bool totalyield = false;
                try
                {
                    totalyield = CheckTotalBackblendYield(assay);
                }
                catch (Exception)
                {
                }
                // True only when names, heavy yields, distillation, pure yields, pure values and
                // the total yield all pass.
                return blendnames && blenddist && blendyields && pureyield && purevalues && totalyield;
            }
            // whole crude
            {
                // Problem flags default to false and success flags default to true, so an
                // exception never turns into a reported failure.
                bool bInputIncomplete = false;
                try
                {
                    bInputIncomplete = CheckInputIncomplete(assay, bMolMethod);
                }
                catch (Exception)
                {
                }

                // The result of this and the following checks up to the duplicate-cut check is not
                // part of the final condition below. Their messages still reach the assay.
                bool bYieldDataIncorrect = false;
                try
                {
                    bYieldDataIncorrect = CheckYieldDataIncorrect(assay);
                }
                catch (Exception)
                {
                }

                bool bStdLiquidDensityOutsideBound = false;
                try
                {
                    bStdLiquidDensityOutsideBound = CheckStdLiquidDensityOutsideBound(assay);
                }
                catch (Exception)
                {
                }

                bool bCutsBoilingRangeInconsistent = false;
                try
                {
                    bCutsBoilingRangeInconsistent = CheckCutsBoilingRangeInconsistent(assay);
                }
                catch (Exception)
                {
                }

                bool bMoreThanOneDistillationDataType = false;
                try
                {
                    bMoreThanOneDistillationDataType = CheckMoreThanOneDistillationDataType(assay);
                }
                catch (Exception)
                {
                }

                bool bViscosityInconsistentAcrossTemperatureParameter = false;
                try
                {
                    bViscosityInconsistentAcrossTemperatureParameter = CheckViscosityInconsistentAcrossTemperatureParameter(assay);
                }
                catch (Exception)
                {
                }

                bool bPropertyOutsideBound = false;
                try
                {
                    bPropertyOutsideBound = CheckPropertyOutsideBound(assay);
                }
                catch (Exception)
                {
                }

                bool bPropertyNotSupportedInCutRange = false;
                try
                {
                    bPropertyNotSupportedInCutRange = CheckPropertyNotSupportedInCutRange(assay);
                }
                catch (Exception)
                {
                }

                bool bPropertyDirectionIncorrect = false;
                try
                {
                    bPropertyDirectionIncorrect = CheckPropertyDirectionIncorrect(assay);
                }
                catch (Exception)
                {
                }

                bool bPONANotAddingUp = false;
                try
                {
                    bPONANotAddingUp = CheckPONANotAddingUp(assay);
                }
                catch (Exception)
                {
                }

                // These success-style flags start true; a throw leaves them passing.
                bool bPropertyNotAddingUpForConstituentCuts = true;
                try
                {
                    bPropertyNotAddingUpForConstituentCuts = CheckPropertyNotAddingUpForConstituentCuts(assay);
                }
                catch (Exception)
                {
                }

                bool bDescriptionInfoAvailable = true;
                try
                {
                    bDescriptionInfoAvailable = CheckDescriptionInfoAvailable(assay, bMolMethod);
                }
                catch (Exception)
                {
                }

                bool bDuplicateCuts = false;
                try
                {
                    bDuplicateCuts = CheckDuplicateCuts(assay);
                }
                catch (Exception)
                {
                }

                bool bMoleBaseGCdataAddup = true;
                try
                {
                    bMoleBaseGCdataAddup = CheckMoleBaseGCdataAddup(assay);
                }
                catch (Exception)
                {
                }

                bool bColdPropConsistency = true;
                try
                {
                    bColdPropConsistency = CheckColdPropertyConsistency(assay);
                }
                catch (Exception)
                {
                }

                bool bDistOrder = true;
                try
                {
                    bDistOrder = CheckDistOrder(assay);
                }
                catch (Exception)
                {
                }

                bool bDistIncreasing = true;
                try
                {
                    bDistIncreasing = CheckDistDataForSingleStream(assay);
                }
                catch (Exception)
                {
                }

                // Same seven-way condition as ValidateAssayInputErrorLevel, so both methods agree
                // on pass or fail for identical input.
                if (bInputIncomplete || bStdLiquidDensityOutsideBound ||
                    bCutsBoilingRangeInconsistent || bMoreThanOneDistillationDataType ||
                    bMoleBaseGCdataAddup == false || bDistOrder == false || !bDistIncreasing)
                {
                    returnValue = false;
                }

                return returnValue;
                // end of whole crude
            }
        }

        // Input Validations
        private static bool CheckInputIncomplete(IAfamAssay assay, bool bMolMethod)
        {
            // Temperature unit
            IAfamUnitValue pTu = _wrapper.AfamUnitTable.FindDimension("Temperature").FindValue("C");

            // Counts of cuts carrying a non-empty weight or volume yield. Together with the cut
            // count they decide the "input incomplete" error at the end. Returns true when an
            // error that marks the input incomplete was added.
            int nCntCutYieldByWt = 0;
            int nCntCutYieldByVol = 0;
            int nCutCount = 0;

            // Table-building method name passed to CreatePropertiesForCutsTable, and also used by
            // CheckPropertyDirectionIncorrect.
            string calcMethod = "NonOverLappingCuts";

            try
            {
                IAfamPropertiesForCutsTable pPropTableFromUser = null;
                pPropTableFromUser = assay.CreatePropertiesForCutsTable(calcMethod);
                // With no table the check cannot run and reports the input as complete.
                if (pPropTableFromUser == null)
                    return false;

                // An empty cut list is reported at once, so none of the yield sums below are
                // computed.
                if (assay.MergedRawData != null && assay.MergedRawData.Cuts != null
                    && assay.MergedRawData.Cuts.Cuts.Count() == 0)
                {
                    string ErrorMsg = "Error@ There are no cuts defined in Input form, please create cuts first.";
                    assay.AddError(ErrorMsg);
                    return true;
                }

                // Remove overlapping cuts with blend between
                pPropTableFromUser.MergeAndOverwrite(assay.MergedRawData);
                // A fresh wrapper instance is used to strip overlapping cuts; only tables of 40
                // cuts or fewer are reduced. Larger tables keep their overlaps, so their yields
                // may be summed over overlapping ranges.
                PropCalculatorWrapper wrapper = new PropCalculatorWrapper();
                if (pPropTableFromUser.Cuts.Cuts.Count() <= 40)
                    wrapper.RemoveOverlappingCuts(pPropTableFromUser);

                // Counted after overlap removal, so overlapping cuts do not raise the count toward
                // the three-cut minimum.
                nCutCount = pPropTableFromUser.Cuts.Cuts.Count();

                Dictionary<IAfamCutDescription, double> CutYieldByWt = new Dictionary<IAfamCutDescription, double>();
                Dictionary<IAfamCutDescription, double> CutYieldByVol = new Dictionary<IAfamCutDescription, double>();

                double dValue = FEMPTY;
                double wtTotalYield = 0.0;
                double volTotalYield = 0.0;
                // Starts at 12345 and ends as the lowest float lower temperature among the reduced
                // cuts; light components boiling above it are left out of the light-ends total
                // below.
                double lowestTemp = 12345;

                foreach (IAfamCutDescription cutdes in pPropTableFromUser.Cuts.Cuts)
                {
                    if (cutdes.LowerTemperature != null && cutdes.LowerTemperature.VType == AfamValueType.VDT_MT_FLOAT
                        && cutdes.LowerTemperature.ValueSI < lowestTemp)
                        lowestTemp = cutdes.LowerTemperature.ValueSI;

                    // Values are read from MergedRawData for each cut that survived in the reduced
                    // table, so yields of removed overlapping cuts are not summed.
                    IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> vals = assay.MergedRawData.ValuesForCut(cutdes);
                    foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in vals)
                    {
                        string strPropName = kvp.Key.Property.Name;

                        // An empty value adds 0 to the running total but is neither stored nor
                        // counted.
                        if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                            dValue = kvp.Value.ValueSI;
                        else
                            dValue = 0.0;

                        if (strPropName.Equals("CutYieldByWt"))
                        {
                            if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                            {
                                // Dictionary.Add throws if one cut carries two CutYieldByWt
                                // values. The outer catch then returns false.
                                CutYieldByWt.Add(cutdes, dValue);
                                ++nCntCutYieldByWt;
                            }
                            wtTotalYield += dValue;
                        }
                        else if (strPropName.Equals("CutYieldByVol"))
                        {
                            if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                            {
                                CutYieldByVol.Add(cutdes, dValue);
                                ++nCntCutYieldByVol;
                            }
                            volTotalYield += dValue;
                        }
                    }
                }

                double widetotalyield = 0.0;
                double widetotalyieldvol = 0.0;
                // Adds light-end compositions from the whole-crude component row to the yield
                // totals, so the cut yields need not cover the lightest material themselves.
                if (assay.ComponentData != null && assay.ComponentData.Cuts.Cuts.Count() > 0)
                {
                    // Whole Crude Cut
                    int whole = -1;
                    for (int i = 0; i < assay.ComponentData.Cuts.Cuts.Count(); i++)
                    {
                        IAfamCutDescription cutdes = assay.ComponentData.Cuts.Cuts.ElementAt(i);
                        if (IsWholeCrudeForTheCut(cutdes) == true)
                        {
                            whole = i;
                            break;
                        }
                    }

                    // Without a whole-crude row in ComponentData no light ends are added.
                    if (whole >= 0)
                    {
                        IAfamComponentList pCompTable = _wrapper.ComponentList;
                        List<IAfamPropertyInstance> props = assay.ComponentData.Properties.PropertyInstances.ToList();
                        for (int i = 0; i < props.Count(); ++i)
                        {
                            IAfamPropertyInstance pInst = props[i];

                            string strComp = string.Empty;
                            if (pInst.Parameter.VType == AfamValueType.VDT_MT_STRING)
                                strComp = pInst.Parameter.StringValue;

                            IAfamComponent comp = pCompTable.FindComponent(strComp);
                            if (comp == null)
                                continue;

                            // Components with a float boiling point above 36.0 are skipped, as
                            // are, on the next test, those boiling above the lowest cut start.
                            if (comp.BoilingPoint != null && comp.BoilingPoint.VType == AfamValueType.VDT_MT_FLOAT && comp.BoilingPoint.ValueSI > 36.0)
                                continue;

                            if (comp.BoilingPoint.ValueSI > lowestTemp)
                                continue;

                            string pCompPropName = pInst.Property.Name;
                            double dComp = 0.0;
                            if (assay.ComponentData[whole, i] != null && assay.ComponentData[whole, i].VType == AfamValueType.VDT_MT_FLOAT)
                                dComp = assay.ComponentData[whole, i].ValueSI;

                            // VolumeComposition entries count toward the volume total; every other
                            // composition property counts toward the weight total. Example: cuts
                            // summing 97.5 wt% plus 2.5 wt% of light ends give wtTotalYield =
                            // 100.0, so no warning is raised.
                            if(pCompPropName.Contains("VolumeComposition"))
                                widetotalyieldvol += dComp;
                            else
                                widetotalyield += dComp;
                        }
                        wtTotalYield += widetotalyield;
                        volTotalYield += widetotalyieldvol;
                    }
                }

                // Tolerance is 0.1 percentage point. Example: 99.95 passes, 99.8 warns, and 48.0
                // with no volume yields becomes an error that ends the check.
                if (!bMolMethod
                    && CutYieldByWt.Count() > 0
                    && Math.Abs(wtTotalYield - 100.0) > 0.1)
                {
                    string noGoodNames = string.Empty;
                    foreach (IAfamCutDescription ambiguousCutDescription in CutYieldByWt.Keys)
                    {
                        noGoodNames += ambiguousCutDescription.Name + ", ";
                    }
                    string wtTE = wtTotalYield.ToString();
                    string ErrorMsg = "Warning@ CutYieldByWt (" + wtTE + "%) do not add up to 100% for following cuts: " + noGoodNames;
                    // A weight total below 50 is fatal only when no volume yields exist; otherwise
                    // it is only a warning and the volume check still runs.
                    if (wtTotalYield < 50.0 && CutYieldByVol != null && CutYieldByVol.Count() == 0)
                    {
                        ErrorMsg = "Error@ CutYieldByWt (" + wtTE + "%) is less than 50% for following cuts: " + noGoodNames + "please check if there are temperature gap between cuts.";
                        assay.AddError(ErrorMsg);
                        return true;
                    }
                    else
                        assay.AddError(ErrorMsg);

                }
                if (!bMolMethod
                    && CutYieldByVol.Count() > 0 
                    && Math.Abs(volTotalYield - 100.0) > 0.1)
                {
                    string noGoodNames = string.Empty;
                    foreach (IAfamCutDescription ambiguousCutDescription in CutYieldByVol.Keys)
                    {
                        noGoodNames += ambiguousCutDescription.Name + ", ";
                    }
                    string TE = volTotalYield.ToString();
                    string ErrorMsg = "Warning@ CutYieldByVol (" + TE + "%)do not add up to 100% for following cuts: " + noGoodNames;
                    // A volume total below 50 is always fatal, whether or not weight yields are
                    // present.
                    if (volTotalYield < 50.0)
                    {
                        ErrorMsg = "Error@ CutYieldByVol (" + TE + "%) is less than 50% for following cuts: "  +  noGoodNames
                            +  "please check if there are temperature gap between cuts.";
                        assay.AddError(ErrorMsg);
                        return true;
                    }
                    else
                        assay.AddError(ErrorMsg);
                }

                else if (!bMolMethod
                    && CutYieldByWt.Count() == 0 && CutYieldByVol.Count() == 0)
                {
                    // Reached only when the volume test above did not fire. Requires both yield
                    // maps to be empty, so a non-mole assay with no yields at all is an error.
                    string ErrorMsg = "Error@ No yield data. Please enter CutYieldByWt or CutYieldByVol data";
                    assay.AddError(ErrorMsg);
                    return true;
                }
            }
            catch
            {
                // Any exception inside the yield analysis reports the input as complete.
                return false;
            }

            if (assay.IsSingleStream)
            {
                // A single-stream assay with at least one cut or any yield is accepted regardless
                // of the three-item minimum below.
                if (nCutCount >= 1 || nCntCutYieldByVol >= 1 || nCntCutYieldByWt >= 1)
                    return false;
            }


            // The input is incomplete with fewer than three cuts (ignored for the mole method), or
            // with fewer than three yields of both kinds. Example: five cuts with 2 weight and 3
            // volume yields pass; five cuts with 2 of each fail.
            if ((nCutCount < 3 && !bMolMethod) || (nCntCutYieldByVol < 3 && nCntCutYieldByWt < 3))
            {
                // The text of the message comes from the resource class, with an "Error@ " prefix.
                string ErrorMsg = "Error@ " + AFAMPropCalculatorResources.Validation_InputIncomplete;
                assay.AddError(ErrorMsg);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Warns when a cut's yield is smaller than the yield of a cut lying inside its temperature
        /// range. A larger range cannot hold less material than a part of it. Returns true if any
        /// such pair is found. Single-stream assays are skipped.
        /// </summary>
        private static bool CheckYieldDataIncorrect(IAfamAssay assay)
        {
            bool bHasError = false;

            if (assay.IsSingleStream)
                return bHasError;

            Dictionary<IAfamCutDescription, double> CutYieldByWt = new Dictionary<IAfamCutDescription, double>();
            Dictionary<IAfamCutDescription, double> CutYieldByVol = new Dictionary<IAfamCutDescription, double>();

            // Starts at FEMPTY, and entries equal to FEMPTY are skipped in the comparisons below.
            double dValue = FEMPTY;

            foreach (IAfamCutDescription cutdes in assay.MergedRawData.Cuts.Cuts)
            {
                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> vals = assay.MergedRawData.ValuesForCut(cutdes);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in vals)
                {
                    string strPropName = kvp.Key.Property.Name;

                    if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                        dValue = kvp.Value.ValueSI;

                    if (strPropName.Equals("CutYieldByWt"))
                    {
                        // Dictionary.Add throws on a second yield value for the same cut. The
                        // caller's catch then leaves the flag false.
                        CutYieldByWt.Add(cutdes, dValue);
                    }
                    else if (strPropName.Equals("CutYieldByVol"))
                    {
                        CutYieldByVol.Add(cutdes, dValue);
                    }
                }
            }

            // Absence of yields only adds a warning; it does not set bHasError.
            if (CutYieldByWt.Count == 0 && CutYieldByVol.Count == 0)
            {
                string ValidationMsg = "Warning@ " + AFAMPropCalculatorResources.Validation_YieldDataIncorrect_NoYieldData;
                assay.AddError(ValidationMsg);
            }

            // For each cut, collects every other cut whose range lies inside it. Example: 100–300
            // C gathers 100–200 and 200–300, while a cut with the identical range is not treated
            // as a sub-cut.
            foreach (IAfamCutDescription pCutDes1 in assay.MergedRawData.Cuts.Cuts)
            {
                double lowerTemp1 = pCutDes1.LowerTemperature.ValueSI;
                double upperTemp1 = pCutDes1.UpperTemperature.ValueSI;

                List<IAfamCutDescription> subCutVec = new List<IAfamCutDescription>();

                foreach (IAfamCutDescription pCutDes in assay.MergedRawData.Cuts.Cuts)
                {
                    double lowerTemp = pCutDes.LowerTemperature.ValueSI;
                    double upperTemp = pCutDes.UpperTemperature.ValueSI;
                    if (lowerTemp == lowerTemp1 && upperTemp == upperTemp1)
                        continue;

                    if (lowerTemp1 <= lowerTemp && upperTemp <= upperTemp1)
                    {
                        if (!subCutVec.Contains(pCutDes))
                            subCutVec.Add(pCutDes);
                    }
                }

                if (subCutVec.Count == 0)
                    continue;

                // A missing or FEMPTY sub-cut yield counts as 0, which can never exceed the
                // parent. Example: parent 20 wt%, sub-cut 25 wt% produces a warning naming both
                // cuts.
                if (CutYieldByWt.ContainsKey(pCutDes1) && CutYieldByWt[pCutDes1] != FEMPTY)
                {
                    double dValue1 = CutYieldByWt[pCutDes1];

                    foreach (IAfamCutDescription pCutDes2 in subCutVec)
                    {
                        double dValue2 = 0.0;
                        string name = pCutDes2.Name;
                        if (CutYieldByWt.ContainsKey(pCutDes2) && CutYieldByWt[pCutDes2] != FEMPTY)
                            dValue2 = CutYieldByWt[pCutDes2];

                        if (dValue1 < dValue2)
                        {
                            string ValidationMsg =
                                "Warning@ CutYieldByWt" + AFAMPropCalculatorResources.Validation_YieldDataIncorrect_ValueIsSmaller
                                + pCutDes1.Name + AFAMPropCalculatorResources.Validation_YieldDataIncorrect_ThanInItsConstituentCut + name;

                            assay.AddError(ValidationMsg);
                            bHasError = true;
                        }
                    }
                }

                // The volume yields are compared by the same rule, independently of the weight
                // yields.
                if (CutYieldByVol.ContainsKey(pCutDes1) && CutYieldByVol[pCutDes1] != FEMPTY)
                {
                    double dValue1 = CutYieldByVol[pCutDes1];

                    foreach (IAfamCutDescription pCutDes2 in subCutVec)
                    {
                        double dValue2 = 0.0;
                        string name = pCutDes2.Name;
                        if (CutYieldByVol.ContainsKey(pCutDes2) && CutYieldByVol[pCutDes2] != FEMPTY)
                            dValue2 = CutYieldByVol[pCutDes2];

                        if (dValue1 < dValue2)
                        {
                            string ValidationMsg =
                                "Warning@ CutYieldByVol" + AFAMPropCalculatorResources.Validation_YieldDataIncorrect_ValueIsSmaller
                                + pCutDes1.Name + AFAMPropCalculatorResources.Validation_YieldDataIncorrect_ThanInItsConstituentCut + name;

                            assay.AddError(ValidationMsg);
                            bHasError = true;
                        }
                    }
                }
            }

            return bHasError;
        }

        /// <summary>
        /// Flags every non-empty value outside its property's LowerLimit..UpperLimit. Each limit is
        /// widened by AFAMPreDefineValue.Tol. One warning is issued per offending value, and the
        /// check returns true if any was found.
        /// </summary>
        private static bool CheckPropertyOutsideBound(IAfamAssay assay)
        {
            bool bHasError = false;

            double dValue = FEMPTY;

            foreach (IAfamCutDescription pCutDes3 in assay.MergedRawData.Cuts.Cuts)
            {
                string pCutDescriptor = pCutDes3.Name;

                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> vals = assay.MergedRawData.ValuesForCut(pCutDes3);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in vals)
                {
                    string pPropName = kvp.Key.Property.Name;

                    //AFAM property bounds
                    double pPropLowerLimit = kvp.Key.Property.LowerLimit - AFAMPreDefineValue.Tol;
                    double pPropUpperLimit = kvp.Key.Property.UpperLimit + AFAMPreDefineValue.Tol;

                    if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        dValue = kvp.Value.ValueSI;

                        // Example: with limits 0..100 and Tol 0.001, a value of 100.0005 passes
                        // and 100.5 is reported.
                        if (dValue != FEMPTY && (dValue < pPropLowerLimit || dValue > pPropUpperLimit))
                        {
                            // The bounds shown in the message are the widened ones, formatted to
                            // four significant digits.
                            string strBound = (pPropLowerLimit.ToString("G4")) + " ~ " + pPropUpperLimit.ToString("G4");

                            string ValidationMsg =
                                "Warning@ " + AFAMPropCalculatorResources.Validation_OutsideBound_Input + pPropName + AFAMPropCalculatorResources.Validation_OutsideBound_ValueOf + dValue.ToString("G4")
                                + AFAMPropCalculatorResources.Validation_OutsideBound_ForCut + "(" + pCutDescriptor + ")"
                                + AFAMPropCalculatorResources.Validation_OutsideBound_IsOutsideBound + "(" + strBound + ")";

                            assay.AddError(ValidationMsg);
                            bHasError = true;
                        }
                    }
                }
            }

            return bHasError;
        }

        /// <summary>
        /// Warns when a property with a declared range is entered for a cut whose range extends
        /// outside RangeMin..RangeMax. Properties with AFAM_PROPERTY_RANGE_NONE, null properties
        /// and empty values are skipped.
        /// </summary>
        private static bool CheckPropertyNotSupportedInCutRange(IAfamAssay assay)
        {
            bool bHasError = false;

            foreach (IAfamCutDescription pCutDes3 in assay.MergedRawData.Cuts.Cuts)
            {
                string pCutDescriptor = pCutDes3.Name;
                double cutLowerT = pCutDes3.LowerTemperature.ValueSI;
                double cutUpperT = pCutDes3.UpperTemperature.ValueSI;

                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> vals = assay.MergedRawData.ValuesForCut(pCutDes3);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in vals)
                {
                    if (kvp.Key.Property == null)
                        continue;

                    if (kvp.Value.VType == AfamValueType.VDT_MT_EMPTY)
                        continue;

                    if (kvp.Value.ValueSI == FEMPTY)
                        continue;

                    string pPropName = kvp.Key.Property.Name;

                    if (kvp.Key.Property.RangeType == AfamPropertyRange.AFAM_PROPERTY_RANGE_NONE)
                        continue;

                    double lowerLimit = kvp.Key.Property.RangeMin;
                    double upperLimit = kvp.Key.Property.RangeMax;

                    // Both ends of the cut must lie inside the range; cuts starting exactly at IBP
                    // are exempt. Example: range 150–350, cut 300–400 warns, while cut IBP–200
                    // does not.
                    if ((cutLowerT < lowerLimit || cutLowerT > upperLimit || cutUpperT < lowerLimit || cutUpperT > upperLimit) &&
                        (cutLowerT != AFAMPreDefineValue.IBP))
                    {
                        // The message labels the range in C, but the numbers are the raw
                        // RangeMin/RangeMax values.
                        string propShouldRange = (lowerLimit.ToString("G4")) + " ~ " + upperLimit.ToString("G4") + "C";

                        string cutShouldRange = (cutLowerT.ToString("G4")) + " ~ " + cutUpperT.ToString("G4") + "C";
                        string ValidationMsg =
                            "Warning@ " + pPropName + AFAMPropCalculatorResources.Validation_NotSupported_IsApplicalbe + propShouldRange
                            + AFAMPropCalculatorResources.Validation_NotSupported_InputForCut + pCutDescriptor + "(" + cutShouldRange + ")" + AFAMPropCalculatorResources.Validation_NotSupported_IsOutsideThisRange;

                        assay.AddError(ValidationMsg);
                        bHasError = true;
                    }
                }
            }

            return bHasError;
        }

        /// <summary>
        /// Warns when a property with a declared gradient does not rise, or fall, with cut midpoint
        /// temperature. It builds the same non-overlapping table as CheckInputIncomplete so
        /// overlapping cuts do not distort the trend.
        /// </summary>
        private static bool CheckPropertyDirectionIncorrect(IAfamAssay assay)
        {
            bool bHasError = false;

            string calcMethod = "NonOverLappingCuts";

            IAfamPropertiesForCutsTable pWrapperTable = null;
            try
            {
                pWrapperTable = assay.CreatePropertiesForCutsTable(calcMethod);
                if (pWrapperTable == null)
                    return false;

                // Merging fills the new table from MergedRawData before overlaps are removed,
                // which is done only for tables of 40 cuts or fewer.
                pWrapperTable.MergeAndOverwrite(assay.MergedRawData);
                PropCalculatorWrapper wrapper = new PropCalculatorWrapper();
                if (pWrapperTable.Cuts.Cuts.Count() <= 40)
                    wrapper.RemoveOverlappingCuts(pWrapperTable);

                if (pWrapperTable == null)
                    return false;

                // loop through all properties
                List<IAfamPropertyInstance> props = pWrapperTable.Properties.PropertyInstances.ToList();
                // Each property is judged on its own, and produces at most one warning.
                foreach (IAfamPropertyInstance pProp in props)
                {
                    IAfamPropertyDescription propdesc = pProp.Property;
                    AfamGradientType type = propdesc.Gradient;
                    string propname = pProp.Property.Name;
                    if (type == AfamGradientType.AFAM_GRADIENT_NONE)
                        continue;

                    // for a property, get all values
                    IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> vals = pWrapperTable.ValuesForProperty(pProp);
                    if (vals.Count() > 0)
                    {
                        // Arrays are sized for every value. Only the first vecIdx slots are
                        // filled, because empty values are skipped; the loops below still run over
                        // the full array length.
                        double[] vecValue = new double[vals.Count()];
                        double[] vecTavg = new double[vals.Count()];
                        int vecIdx = 0;
                        foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> kvp in vals)
                        {
                            IAfamCutDescription cutdesc = kvp.Key;
                            IAfamPropertyValue val = kvp.Value;
                            double lower = cutdesc.LowerTemperature.ValueSI;
                            double upper = cutdesc.UpperTemperature.ValueSI;
                            // Each cut is represented by its midpoint. Example: 100–200 C becomes
                            // 150.
                            double tavg = (lower + upper) / 2.0;
                            if (val.VType == AfamValueType.VDT_MT_EMPTY || val.ValueSI == FEMPTY)
                                continue;

                            vecValue[vecIdx] = val.ValueSI;
                            vecTavg[vecIdx] = tavg;
                            vecIdx++;
                        }

                        // increasing property w.r.t temperature
                        if (type == AfamGradientType.AFAM_GRADIENT_INCREASING)
                        {
                            bool direCorrect = true;
                            // Every ordered pair is compared. A pair is a violation only when the
                            // hotter point's value is smaller and that smaller value exceeds
                            // 0.001. Example: 5.0 at 150 C and 3.0 at 250 C fails.
                            for (int i = 0; i < vecTavg.Count(); ++i)
                            {
                                double dAvgT = vecTavg[i];
                                double dValue = vecValue[i];
                                // for each pair of points check values against temperature
                                for (int j = 0; j < vecTavg.Count(); ++j)
                                {
                                    if (i == j)
                                        continue;

                                    double dAvgTTemp = vecTavg[j];
                                    double dValueTemp = vecValue[j];
                                    if ((dAvgT > dAvgTTemp && dValue < dValueTemp && dValue > 0.001) ||
                                        (dAvgT < dAvgTTemp && dValue > dValueTemp && dValueTemp > 0.001))
                                    {
                                        direCorrect = false;
                                    }
                                }
                            }
                            if (!direCorrect)
                            {
                                string ValidationMsg = "Warning@ " + AFAMPropCalculatorResources.Validation_DirectionIncorrect_Input + propname + AFAMPropCalculatorResources.Validation_DirectionIncorrect_IsNotAgreedWithIncrease;

                                assay.AddError(ValidationMsg);
                                bHasError = true;
                            }
                        }
                        // decreasing property w.r.t temperature
                        if (type == AfamGradientType.AFAM_GRADIENT_DECREASING)
                        {
                            // Mirror of the increasing case. A hotter point with a larger value is
                            // a violation, provided the smaller of the two values exceeds 0.001.
                            bool direCorrect = true;
                            for (int i = 0; i < vecTavg.Count(); ++i)
                            {
                                double dAvgT = vecTavg[i];
                                double dValue = vecValue[i];
                                // for each pair of points check values against temperature
                                for (int j = 0; j < vecTavg.Count(); ++j)
                                {
                                    if (i == j)
                                        continue;

                                    double dAvgTTemp = vecTavg[j];
                                    double dValueTemp = vecValue[j];
                                    if ((dAvgT > dAvgTTemp && dValue > dValueTemp && dValueTemp > 0.001) ||
                                        (dAvgT < dAvgTTemp && dValue < dValueTemp && dValue > 0.001))
                                    {
                                        direCorrect = false;
                                    }
                                }
                            }

                            if (!direCorrect)
                            {
                                string ValidationMsg = "Warning@ " + AFAMPropCalculatorResources.Validation_DirectionIncorrect_Input + propname + AFAMPropCalculatorResources.Validation_DirectionIncorrect_IsNotAgreedWithDecrease;

                                assay.AddError(ValidationMsg);
                                bHasError = true;
                            }
                        }

                    }

                }
            }
            catch
            {
            }
            return bHasError;
        }

        /// <summary>
        /// Reports an error for each StdLiquidDensity value outside 250..3000 in SI units.
        /// ValidateAssayInput treats any such value as blocking.
        /// </summary>
        private static bool CheckStdLiquidDensityOutsideBound(IAfamAssay assay)
        {
            bool bHasError = false;

            double dValue = FEMPTY;

            foreach (IAfamCutDescription cutdesc in assay.MergedRawData.Cuts.Cuts)
            {
                string pCutDescriptor = cutdesc.Name;

                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> vals = assay.MergedRawData.ValuesForCut(cutdesc);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in vals)
                {
                    string pPropName = kvp.Key.Property.Name;

                    if (pPropName != "StdLiquidDensity")
                        continue;

                    if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        dValue = kvp.Value.ValueSI;

                        // The message shows the SI string form of the value, not the formatted
                        // double.
                        string dValueString = kvp.Value.ValueStringSI;

                        if (dValue != FEMPTY && (dValue < 250 || dValue > 3000))
                        {

                            string ValidationMsg =
                                "Error@ For " + pCutDescriptor + ", input value for " + pPropName + " " + dValueString
                                + AFAMPropCalculatorResources.Validation_DensityOutside_IsOutsideBound;

                            assay.AddError(ValidationMsg);
                            bHasError = true;
                        }
                    }
                }
            }

            return bHasError;
        }

        /// <summary>
        /// Three independent tests per cut: the lower end must be below the upper end, and both
        /// ends must lie within IBP..FBP. One bad cut can therefore add up to three errors.
        /// </summary>
        private static bool CheckCutsBoilingRangeInconsistent(IAfamAssay assay)
        {
            bool bHasError = false;

            foreach (IAfamCutDescription cutdesc in assay.MergedRawData.Cuts.Cuts)
            {
                string pCutDescriptor = cutdesc.Name;
                double lowerTemp = cutdesc.LowerTemperature.ValueSI;
                double upperTemp = cutdesc.UpperTemperature.ValueSI;

                double IBP_Min = AFAMPreDefineValue.IBP;
                double FBP_Max = AFAMPreDefineValue.FBP;

                // Equal ends also fail. Example: a 200–200 cut is reported.
                if (lowerTemp >= upperTemp)
                {
                    string ValidationMsg = "Error@ "
                        + AFAMPropCalculatorResources.Validation_CutsBoilingRange_InvalidTemp
                        + pCutDescriptor
                        + AFAMPropCalculatorResources.Validation_CutsBoilingRange_HigherThanUpper;
                    assay.AddError(ValidationMsg);
                    bHasError = true;
                }

                if (lowerTemp < IBP_Min || lowerTemp > FBP_Max)
                {
                    string ValidationMsg = "Error@ "
                        + AFAMPropCalculatorResources.Validation_CutsBoilingRange_InvalidTemp + pCutDescriptor
                        + AFAMPropCalculatorResources.Validation_CutsBoilingRange_LowerTemp;

                    assay.AddError(ValidationMsg);
                    bHasError = true;
                }

                if (upperTemp < IBP_Min || upperTemp > FBP_Max)
                {
                    string ValidationMsg = "Error@ "
                        + AFAMPropCalculatorResources.Validation_CutsBoilingRange_InvalidTemp + pCutDescriptor
                        + AFAMPropCalculatorResources.Validation_CutsBoilingRange_UpperTemp;

                    assay.AddError(ValidationMsg);
                    bHasError = true;
                }

            }
            return bHasError;
        }

        /// <summary>
        /// Sums paraffins, naphthenes and aromatics per cut, separately by weight and by volume,
        /// and warns when a sum exceeds 100 by more than Tol. Sums below 100 are accepted.
        /// </summary>
        private static bool CheckPONANotAddingUp(IAfamAssay assay)
        {
            bool bHasError = false;

            foreach (IAfamCutDescription pCutDes3 in assay.MergedRawData.Cuts.Cuts)
            {
                string pCutDescriptor = pCutDes3.Name;

                //Loop through all the PONA properties
                double dSumWt = 0.0;
                double dSumVol = 0.0;
                double dParaWt = 0.0;
                double dParaVol = 0.0;
                double dNapWt = 0.0;
                double dNapVol = 0.0;
                double dOlefWt = 0.0;
                double dOlefVol = 0.0;
                double dAromWt = 0.0;
                double dAromVol = 0.0;
                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> vals = assay.MergedRawData.ValuesForCut(pCutDes3);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in vals)
                {
                    string pPropName = kvp.Key.Property.Name;

                    // If a name repeats within a cut, the last non-empty value wins.
                    if (pPropName == "ParaffinsByWt" && kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        dParaWt = kvp.Value.ValueSI;
                    }
                    if (pPropName == "ParaffinsByVol" && kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        dParaVol = kvp.Value.ValueSI;
                    }
                    if (pPropName == "NaphthenesByWt" && kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        dNapWt = kvp.Value.ValueSI;
                    }
                    if (pPropName == "NaphthenesByVol" && kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        dNapVol = kvp.Value.ValueSI;
                    }
                    if (pPropName == "AromByWt" && kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        dAromWt = kvp.Value.ValueSI;
                    }
                    if (pPropName == "AromByVol" && kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        dAromVol = kvp.Value.ValueSI;
                    }
                }

                //FSCN-841: Exclude Normal Paraffin (P+)
                dSumWt = dParaWt + dNapWt + dOlefWt + dAromWt;
                // Example: 60 + 30 + 15 = 105 by weight warns; 55 + 30 + 10 = 95 does not.
                if (dSumWt > 100.0 && Math.Abs(dSumWt - 100.0) > AFAMPreDefineValue.Tol)
                {
                    string ValidationMsg = "Warning@ " + AFAMPropCalculatorResources.Validation_PONANotAddUp_InCut + pCutDescriptor + AFAMPropCalculatorResources.Validation_PONANotAddUp_PONAByWt;

                    assay.AddError(ValidationMsg);
                    bHasError = true;
                }

                dSumVol = dParaVol + dNapVol + dOlefVol + dAromVol;
                if (dSumVol > 100.0 && Math.Abs(dSumVol - 100.0) > AFAMPreDefineValue.Tol)
                {
                    string ValidationMsg = "Warning@ " + AFAMPropCalculatorResources.Validation_PONANotAddUp_InCut + pCutDescriptor + AFAMPropCalculatorResources.Validation_PONANotAddUp_PONAByVol;

                    assay.AddError(ValidationMsg);
                    bHasError = true;
                }
            }

            return bHasError;
        }

        /// <summary>
        /// Reports distillation cuts whose lower and upper temperatures both match within Tol. Such
        /// cuts would give two distillation curves for one range.
        /// </summary>
        private static bool CheckMoreThanOneDistillationDataType(IAfamAssay assay)
        {
            bool bHasError = false;

            int i = 0;
            foreach (IAfamCutDescription cut_i in assay.DistillationData.Cuts.Cuts)
            {
                string pCutDescriptor_i = cut_i.Name;
                double lowerTemp_i = cut_i.LowerTemperature.ValueSI;
                double upperTemp_i = cut_i.UpperTemperature.ValueSI;
                int j = 0;
                foreach (IAfamCutDescription cut_j in assay.DistillationData.Cuts.Cuts)
                {
                    // Because continue skips the j++ below, j stops advancing once it equals i.
                    // Each cut is therefore compared only with the cuts listed before it, and each
                    // matching pair is reported once.
                    if (i == j)
                        continue;

                    string pCutDescriptor_j = cut_j.Name;
                    double lowerTemp_j = cut_j.LowerTemperature.ValueSI;
                    double upperTemp_j = cut_j.UpperTemperature.ValueSI;
                    if (Math.Abs(lowerTemp_i - lowerTemp_j) < AFAMPreDefineValue.Tol && Math.Abs(upperTemp_i - upperTemp_j) < AFAMPreDefineValue.Tol)
                    {
                        string ValidationMsg = "Error@ " + AFAMPropCalculatorResources.Validation_DistDataType_InDistillation + pCutDescriptor_i + AFAMPropCalculatorResources.Validation_DistDataType_And + pCutDescriptor_j + AFAMPropCalculatorResources.Validation_DistDataType_HaveSameTempRange;

                        assay.AddError(ValidationMsg);
                        bHasError = true;
                    }
                    j++;
                }
                i++;
            }

            return bHasError;
        }

        /// <summary>
        /// Reports a property instance that appears more than once with a non-empty value in the
        /// same cut.
        /// </summary>
        private static bool CheckMoreThanOneMeasurementType(IAfamAssay assay)
        {
            bool bHasError = false;

            foreach (IAfamCutDescription pCutDes3 in assay.MergedRawData.Cuts.Cuts)
            {
                string pCutDescriptor = pCutDes3.Name;
                List<IAfamPropertyInstance> CheckedProp = new List<IAfamPropertyInstance>();
                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> vals = assay.MergedRawData.ValuesForCut(pCutDes3);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in vals)
                {
                    string pPropName = kvp.Key.Property.Name;

                    if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        if (!CheckedProp.Contains(kvp.Key))
                            CheckedProp.Add(kvp.Key);
                        else
                        {
                            string ValidationMsg = "Error@ In cut " + pCutDescriptor + " more than one value has been entered for the same property " + pPropName;

                            assay.AddError(ValidationMsg);
                            bHasError = true;
                        }
                    }
                }
            }

            return bHasError;
        }

        /// <summary>
        /// Checks that a property entered for a parent cut agrees with its sub-cuts, with each
        /// value weighted by cut yield. The parent's weighted value is value × yield / 100. The
        /// sub-cuts must tile the parent's range, and their weighted sum must match within 5%. The
        /// property's BulkPropertyCalculation decides whether weight or volume yields are used.
        /// </summary>
        private static bool CheckPropertyNotAddingUpForConstituentCuts(IAfamAssay assay)
        {
            bool hasError = false;

            // find all properties for ledgercut table
            List<IAfamPropertyInstance> props = assay.MergedRawData.Properties.PropertyInstances.ToList();

            bool cut_yield_wt = false;
            bool cut_yield_vol = false;

            // The yield maps fill as the loop reaches the CutYieldByWt and CutYieldByVol
            // properties. A property processed before them finds its yield flag still false and is
            // skipped.
            Dictionary<IAfamCutDescription, double> hashLedgerCutCutYieldWt = new Dictionary<IAfamCutDescription, double>();

            Dictionary<IAfamCutDescription, double> hashLedgerCutCutYieldVol = new Dictionary<IAfamCutDescription, double>();

            Dictionary<IAfamCutDescription, double> hashLedgerCutSelectedCutYield = new Dictionary<IAfamCutDescription, double>();

            foreach (IAfamPropertyInstance ledgerProp in props)
            {
                string ledgerPropName = ledgerProp.Property.Name;

                Dictionary<int, IAfamCutDescription> cutDescriptions = new Dictionary<int, IAfamCutDescription>();
                Dictionary<int, double> yields = new Dictionary<int, double>();

                IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> ledgerCutHidePropVals = assay.MergedRawData.ValuesForProperty(ledgerProp);

                // if has non-empty value
                if (ledgerCutHidePropVals.Count() > 0)
                {
                    int nCutRecordFound = 0;

                    bool hasUnfilledInput = false;
                    // The first empty or FEMPTY value abandons the whole property, so only
                    // properties filled in every listed cut are checked.
                    foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> kvp in ledgerCutHidePropVals)
                    {
                        IAfamCutDescription cutdesc = kvp.Key;
                        string pCutDescriptor = cutdesc.Name;
                        double lowerTemp = cutdesc.LowerTemperature.ValueSI;
                        double upperTemp = cutdesc.UpperTemperature.ValueSI;

                        IAfamPropertyValue val = kvp.Value;
                        if (val.VType != AfamValueType.VDT_MT_EMPTY && val.ValueSI != FEMPTY)
                        {
                            if (ledgerPropName == "CutYieldByWt") // ASTM_METHOD_CUTYIELDWT
                            {
                                cut_yield_wt = true;
                                // FSCN-655: Check if cut property-value is on map, if not then add
                                if (!hashLedgerCutCutYieldWt.ContainsKey(cutdesc))
                                {
                                    hashLedgerCutCutYieldWt.Add(cutdesc, val.ValueSI);
                                }
                            }

                            if (ledgerPropName == "CutYieldByVol") // ASTM_METHOD_CUTYIELDVOL
                            {
                                cut_yield_vol = true;
                                // FSCN-655
                                if (!hashLedgerCutCutYieldVol.ContainsKey(cutdesc))
                                {
                                    hashLedgerCutCutYieldVol.Add(cutdesc, val.ValueSI);
                                }


                            }


                            // put all cuts having input into a vector. At end, if the size is zero, i.e. the property is empty everywhere, skip its check.
                            if (!cutDescriptions.ContainsKey(nCutRecordFound))
                            {
                                cutDescriptions.Add(nCutRecordFound, cutdesc);
                                yields.Add(nCutRecordFound, val.ValueSI);
                                nCutRecordFound++;
                            }
                        }
                        else
                        {
                            hasUnfilledInput = true;
                            break;
                        }
                    }
                    if (hasUnfilledInput) continue; // jump to next property
                }

                // Obtain the BulkPropertyCalculation of this property in the AFAM property definition table
                string blendMethod = ledgerProp.Property.BulkPropertyCalculation;
                if (blendMethod == null) continue;

                // Obtain blend method
                bool isVolumeBase = false;
                // Only "volumeblend" and "massblend" are recognised, case-insensitively; any other
                // method skips the property.
                if (blendMethod.ToLowerInvariant() == "volumeblend")
                    isVolumeBase = true;
                else if (blendMethod.ToLowerInvariant() == "massblend")
                    isVolumeBase = false;
                else
                    continue;


                // The yield basis must match the blend basis. A volume-blended property with only
                // weight yields is skipped, and the reverse also.
                bool useVolumeYield = false;
                if (isVolumeBase && cut_yield_vol == true)
                    useVolumeYield = true;
                else if (!isVolumeBase && cut_yield_wt == true)
                    useVolumeYield = false;
                else  // neither of cut yield found
                    continue;

                // Assigns a reference to the chosen map; the later lookups read it directly.
                if (useVolumeYield)
                    hashLedgerCutSelectedCutYield = hashLedgerCutCutYieldVol;
                else
                    hashLedgerCutSelectedCutYield = hashLedgerCutCutYieldWt;

                for (int id = 0; id < cutDescriptions.Count(); ++id)
                {
                    IAfamCutDescription cutdesc = cutDescriptions[id];
                    string pCutDescriptor = cutdesc.Name;
                    double dlowerTemp = cutdesc.LowerTemperature.ValueSI;
                    double dupperTemp = cutdesc.UpperTemperature.ValueSI;
                    double cutRange = dupperTemp - dlowerTemp;

                    double cutYield = 0.0;
                    // A cut without a yield uses 100 if it is the whole crude; otherwise it cannot
                    // be weighted and is skipped.
                    if (hashLedgerCutSelectedCutYield.ContainsKey(cutdesc))
                        cutYield = hashLedgerCutSelectedCutYield[cutdesc];
                    else if (IsWholeCrudeForTheCut(cutdesc) == true)
                        cutYield = 100.0;
                    else
                        continue;

                    double propAvgExpected = yields[id] * cutYield / 100.0;
                    string propAvg = (yields[id]).ToString("G4");

                    List<int> subCutIdVec = new List<int>();

                    // Sub-cuts are taken only from cuts that carry this property, using the same
                    // containment rule as CheckYieldDataIncorrect.
                    for (int id2 = 0; id2 < cutDescriptions.Count(); ++id2)
                    {
                        IAfamCutDescription cutdesc2 = cutDescriptions[id2];
                        double lowerTemp = cutdesc2.LowerTemperature.ValueSI;
                        double upperTemp = cutdesc2.UpperTemperature.ValueSI;
                        if (lowerTemp == dlowerTemp && upperTemp == dupperTemp)
                            continue;

                        if (dlowerTemp <= lowerTemp && upperTemp <= dupperTemp)
                        {
                            if (!subCutIdVec.Contains(id2))
                                subCutIdVec.Add(id2);
                        }
                    }

                    if (subCutIdVec.Count == 0)
                        continue;

                    double dSubCutPropSum = 0.0;
                    for (int j = 0; j < subCutIdVec.Count(); ++j)
                    {
                        int index = subCutIdVec[j];
                        IAfamCutDescription subcut = cutDescriptions[index];
                        double lowerTemp = subcut.LowerTemperature.ValueSI;
                        double upperTemp = subcut.UpperTemperature.ValueSI;
                        double subCutRange = upperTemp - lowerTemp;

                        dSubCutPropSum += subCutRange;
                    }
                    // Sub-cut widths must add up to the parent width within Tol, relative to that
                    // width. Example: parent 100–300 (200 wide) with 100–200 and 200–300 gives
                    // ratio 0. With only 100–200 the ratio is 0.5 and the parent is skipped.
                    double ratio = Math.Abs((cutRange - dSubCutPropSum) / cutRange);
                    if (ratio > AFAMPreDefineValue.Tol)
                        continue;

                    double CutPropSum = 0.0;
                    for (int j = 0; j < subCutIdVec.Count(); ++j)
                    {
                        int index = subCutIdVec[j];
                        double yield = yields[index];
                        IAfamCutDescription subcut = cutDescriptions[index];
                        // A sub-cut with no entry in the selected yield map makes this indexer
                        // throw KeyNotFoundException. That ends the check.
                        double subCutYield = hashLedgerCutSelectedCutYield[subcut];
                        CutPropSum += yield * subCutYield / 100.0;
                    }

                    // Example: parent value 10 at 40% yield gives 4.0. Sub-cuts 8 at 20% and 12 at
                    // 20% give 1.6 + 2.4 = 4.0, a relative difference of 0, so no warning. A sum
                    // of 3.7 would be 7.5% off and warns.
                    double dRelDiff = Math.Abs((propAvgExpected - CutPropSum) / propAvgExpected);
                    if (dRelDiff > .05)
                    {
                        string ValidationMsg = "Warning@ " + AFAMPropCalculatorResources.Validation_PropertyNotAddUp_Property + ledgerPropName + "(" + propAvg + ")" + AFAMPropCalculatorResources.Validation_PropertyNotAddUp_forcut + pCutDescriptor + AFAMPropCalculatorResources.Validation_PropertyNotAddUp_IsNotConsistent;

                        assay.AddError(ValidationMsg);
                        hasError = true;
                    }
                }
            }
            return hasError;
        }

        /// <summary>
        /// For each cut, LiquidDensity, DynamicViscosity and KinematicViscosity must not rise as
        /// their temperature parameter rises. Each property that breaks this gets one warning per
        /// cut.
        /// </summary>
        private static bool CheckViscosityInconsistentAcrossTemperatureParameter(IAfamAssay assay)
        {
            bool bHasError = false;

            foreach (IAfamCutDescription pCutDes in assay.MergedRawData.Cuts.Cuts)
            {
                string pCutDescriptor = pCutDes.Name;

                Dictionary<double, double> values1 = new Dictionary<double, double>();
                Dictionary<double, double> values2 = new Dictionary<double, double>();
                Dictionary<double, double> values3 = new Dictionary<double, double>();

                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> vals = assay.MergedRawData.ValuesForCut(pCutDes);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in vals)
                {
                    string pPropName = kvp.Key.Property.Name;

                    if (pPropName != "LiquidDensity" &&
                        pPropName != "DynamicViscosity" &&
                        pPropName != "KinematicViscosity")
                        continue;

                    // A parameter that is not a float is keyed as temperature 0.
                    double dTemperature = 0.0;

                    if (kvp.Key.Parameter.VType == AfamValueType.VDT_MT_FLOAT)
                        dTemperature = kvp.Key.Parameter.ValueSI;

                    if (pPropName == "LiquidDensity" && kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        // FSCN-223: Fill into vector only if this value is not present in the vector
                        if (!values1.ContainsKey(dTemperature) && kvp.Value.ValueSI != FEMPTY)
                            values1.Add(dTemperature, kvp.Value.ValueSI);
                    }

                    if (pPropName == "DynamicViscosity" && kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        // FSCN-223: Fill into vector only if this value is not present in the vector
                        if (!values2.ContainsKey(dTemperature) && kvp.Value.ValueSI != FEMPTY)
                            values2.Add(dTemperature, kvp.Value.ValueSI);
                    }

                    if (pPropName == "KinematicViscosity" && kvp.Value.VType != AfamValueType.VDT_MT_EMPTY)
                    {
                        // FSCN-223: Fill into vector only if this value is not present in the vector
                        if (!values3.ContainsKey(dTemperature) && kvp.Value.ValueSI != FEMPTY)
                            values3.Add(dTemperature, kvp.Value.ValueSI);
                    }
                }

                if (values1.Count() > 1)
                {
                    bool bIncreasing = true;
                    // In these loops the pair Key is the temperature and the Value is the property
                    // value. Any pair where the hotter point has the larger value clears the flag.
                    // Example: 850 at 15 C and 870 at 50 C warns; equal values never do.
                    for (int i = 0; i < values1.Count(); ++i)
                    {
                        KeyValuePair<double, double> pair1 = values1.ElementAt(i);
                        double dValue1 = pair1.Key;
                        double dParameter1 = pair1.Value;

                        for (int j = 0; j < values1.Count(); ++j)
                        {
                            if (i == j)
                                continue;

                            KeyValuePair<double, double> pair2 = values1.ElementAt(j);
                            double dValue2 = pair2.Key;
                            double dParameter2 = pair2.Value;

                            if (dValue1 > dValue2 && dParameter1 > dParameter2 || dValue1 < dValue2 && dParameter1 < dParameter2)
                                bIncreasing = false;
                        }
                    }

                    if (!bIncreasing)
                    {
                        string ValidationMsg = "Warning@ " + AFAMPropCalculatorResources.Validation_ViscosityInconsistent_LiquiddensityForCut + pCutDescriptor + AFAMPropCalculatorResources.Validation_ViscosityInconsistent_ShouldDecrease;

                        assay.AddError(ValidationMsg);
                        bHasError = true;
                    }
                }

                // Same pairwise rule applied to dynamic viscosity.
                if (values2.Count() > 1)
                { //Just to be conform with pckwrapper impl
                    bool bDecreasing = true;
                    for (int i = 0; i < values2.Count(); ++i)
                    {
                        KeyValuePair<double, double> pair1 = values2.ElementAt(i);
                        double dValue1 = pair1.Key;
                        double dParameter1 = pair1.Value;

                        for (int j = 0; j < values2.Count(); ++j)
                        {
                            if (i == j)
                                continue;

                            KeyValuePair<double, double> pair2 = values2.ElementAt(j);
                            double dValue2 = pair2.Key;
                            double dParameter2 = pair2.Value;

                            if (dValue1 > dValue2 && dParameter1 > dParameter2 || dValue1 < dValue2 && dParameter1 < dParameter2)
                                bDecreasing = false;
                        }
                    }

                    if (!bDecreasing)
                    {
                        string ValidationMsg = "Warning@ " + AFAMPropCalculatorResources.Validation_ViscosityInconsistent_DynamicViscosityForCut + pCutDescriptor + AFAMPropCalculatorResources.Validation_ViscosityInconsistent_ShouldDecrease;

                        assay.AddError(ValidationMsg);
                        bHasError = true;
                    }
                }

                // Same pairwise rule applied to kinematic viscosity.
                if (values3.Count() > 1)
                { //Just to be conform with pckwrapper impl
                    bool bDecreasing = true;

                    for (int i = 0; i < values3.Count(); ++i)
                    {
                        KeyValuePair<double, double> pair1 = values3.ElementAt(i);
                        double dValue1 = pair1.Key;
                        double dParameter1 = pair1.Value;

                        for (int j = 0; j < values3.Count(); ++j)
                        {
                            if (i == j)
                                continue;

                            KeyValuePair<double, double> pair2 = values3.ElementAt(j);
                            double dValue2 = pair2.Key;
                            double dParameter2 = pair2.Value;

                            if (dValue1 > dValue2 && dParameter1 > dParameter2 || dValue1 < dValue2 && dParameter1 < dParameter2)
                                bDecreasing = false;
                        }
                    }

                    if (!bDecreasing)
                    {
                        string ValidationMsg = "Warning@ " + AFAMPropCalculatorResources.Validation_ViscosityInconsistent_KinematicViscosityForCut + pCutDescriptor + AFAMPropCalculatorResources.Validation_ViscosityInconsistent_ShouldDecrease;

                        assay.AddError(ValidationMsg);
                        bHasError = true;
                    }
                }
            }

            return bHasError;

        }

        /// <summary>
        /// Returns true only when both Country and Region are non-null and non-empty. Otherwise it
        /// adds one warning listing the missing items and returns false.
        /// </summary>
        private static bool CheckDescriptionInfoAvailable(IAfamAssay assay, bool bMolMethod)
        {
            bool bIssueFound = false;

            bool bCountryFound = false;
            bool bRegionFound = false;

            if (assay.Description != null)
            {

                if (assay.Description.Country != null)
                {
                    if (assay.Description.Country != "")
                        bCountryFound = true;
                }
                if (assay.Description.Region != null)
                {
                    if (assay.Description.Region != "")
                        bRegionFound = true;
                }
            }

            if (!bCountryFound || !bRegionFound)
            {
                bIssueFound = false;

                //Create error string
                string NoError = "";
                // Resource texts are concatenated in a fixed order, country first, then region.
                if (!bCountryFound)
                    NoError += AFAMPropCalculatorResources.Validation_DescriptionInfo_Country;
                if (!bRegionFound)
                    NoError += AFAMPropCalculatorResources.Validation_DescriptionInfo_Region;

                string strError = "";
                if (!bMolMethod)
                {
                    strError = "Warning@ " + AFAMPropCalculatorResources.Validation_DescriptionInfo_TheFollowingAreMissing +
                        NoError + AFAMPropCalculatorResources.Validation_DescriptionInfo_BetterCharacterization;
                }
                else
                {
                    strError = "Warning@ " + AFAMPropCalculatorResources.Validation_DescriptionInfo_TheFollowingAreMissing +
                        NoError + AFAMPropCalculatorResources.Validation_DescriptionInfo_BetterCharacterization;
                }

                assay.AddError(strError);
            }
            if (bCountryFound && bRegionFound)
                bIssueFound = true;


            return bIssueFound;
        }

        /// <summary>
        /// Warns once per duplicated temperature range among MergedRawData cuts. Only the warnings
        /// carry the result; bHasError is never changed.
        /// </summary>
        private static bool CheckDuplicateCuts(IAfamAssay assay)
        {
            bool bHasError = false;
            int i = 0, j = 0;
            int nCuts = assay.MergedRawData.Cuts.Cuts.Count();

            List<string> CheckedStrings = new List<string>();

            for (i = 0; i < nCuts; i++)
            {
                IAfamCutDescription pCutDes1 = assay.MergedRawData.Cuts[i];
                double dLower1 = pCutDes1.LowerTemperature.ValueSI;
                double dUpper1 = pCutDes1.UpperTemperature.ValueSI;
                string lower1 = pCutDes1.LowerTemperature.ValueStringSI;
                string upper1 = pCutDes1.UpperTemperature.ValueStringSI;

                bool isDuplicate = false;

                for (j = 0; j < nCuts; j++)
                {
                    IAfamCutDescription pCutDes2 = assay.MergedRawData.Cuts[j];
                    if (i == j)
                        continue;

                    double dLower2 = pCutDes2.LowerTemperature.ValueSI;
                    double dUpper2 = pCutDes2.UpperTemperature.ValueSI;
                    // Ranges match by exact equality of the SI values; no tolerance is applied.
                    if ((dLower2 == dLower1) && (dUpper2 == dUpper1))
                    {
                        isDuplicate = true;
                    }
                }

                // The range string, built from ValueStringSI, also serves as the key that
                // suppresses repeats. Example: three 100–200 cuts each find a duplicate but
                // produce one warning.
                string checkstr = " (" + lower1 + " ~ " + upper1 + "C).";

                if ((isDuplicate == true) && (CheckedStrings.Contains(checkstr) == false))
                {
                    string strError = "Warning @" + AFAMPropCalculatorResources.Validation_CheckDuplicateCuts_There_are_more_than + checkstr + AFAMPropCalculatorResources.Validation_CheckDuplicateCuts_Characterization_result;
                    assay.AddError(strError);
                    CheckedStrings.Add(checkstr);
                }
            }
            return bHasError;
        }

        /// <summary>
        /// Sums the in-range MoleComposition values of each component-data cut and lists cuts whose
        /// nonzero total lies outside 99.9..100.1. The result is an Error, returning false, when at
        /// least one cut overlaps the first microcut. When every cut lies outside the first
        /// microcut's range, it is only a Warning and returns true.
        /// </summary>
        private static bool CheckMoleBaseGCdataAddup(IAfamAssay assay)
        {
            bool bValidationSuccess = true;

            IAfamPropertiesForCutsTable pPropTableFromUser = assay.ComponentData;

            string cutpropmessage = string.Empty;
            bool atleastoneoverlapcut = true;
            int countwholecrudecuts = 0;

            // Tables with more than 40 cuts are not checked and pass.
            if (pPropTableFromUser.Cuts.Cuts.Count() >40)
                return true;

            foreach (IAfamCutDescription cutdesc in pPropTableFromUser.Cuts.Cuts)
            {
                string lowTemp = cutdesc.LowerTemperature.ValueStringSI;
                // Ends equal to IBP or FBP are shown by name in the message.
                if (cutdesc.LowerTemperature.ValueSI == AFAMPreDefineValue.IBP)
                    lowTemp = "IBP";
                string hiTemp = cutdesc.UpperTemperature.ValueStringSI;
                if (cutdesc.UpperTemperature.ValueSI == AFAMPreDefineValue.FBP)
                    hiTemp = "FBP";
                string cutname = cutdesc.Name + " (" + lowTemp + " ~ " + hiTemp + "C)";

                // Counts cuts lying entirely above or entirely below the first microcut's range.
                // ElementAt(0) throws when MicroCuts has no cuts, and the caller's catch then
                // leaves the check passing.
                if (cutdesc.LowerTemperature.ValueSI > assay.MicroCuts.Cuts.Cuts.ElementAt(0).UpperTemperature.ValueSI ||
                    cutdesc.UpperTemperature.ValueSI < assay.MicroCuts.Cuts.Cuts.ElementAt(0).LowerTemperature.ValueSI)

                {
                  ++countwholecrudecuts;
                }
                

                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> microval = pPropTableFromUser.ValuesForCut(cutdesc);
                if (microval.Count() > 0)
                {
                    double dTotal = 0.0;
                    foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in microval)
                    {
                        IAfamPropertyInstance pPropInst = kvp.Key;
                        if (!pPropInst.Property.Name.Contains("MoleComposition"))
                            continue;

                        IAfamPropertyValue mval = kvp.Value;
                        // Only float values within 0..100 are added, so out-of-range entries are
                        // ignored rather than reported.
                        if (mval.VType == AfamValueType.VDT_MT_FLOAT && mval.ValueSI <= 100.0 && mval.ValueSI >= 0.0)
                        {
                            dTotal += mval.ValueSI;
                        }
                    }
                    // A total of 0, meaning no mole data, is not reported. Example: 99.95 passes,
                    // while 98.0 lists the cut.
                    if (dTotal > 0 && (dTotal < 99.9 || dTotal > 100.1))
                    {
                        cutpropmessage += cutname + ",  ";
                        bValidationSuccess = false;
                    }
                }
            }

            // Decides whether failures are errors: false only when every cut was counted as
            // outside the first microcut.
            if (countwholecrudecuts == pPropTableFromUser.Cuts.Cuts.Count())
                atleastoneoverlapcut = false;

            if (bValidationSuccess == false)
            {
                string ValidationMsg = "Warning@ ";

                if (atleastoneoverlapcut)
                {
                    ValidationMsg = "Error@ ";
                }

                ValidationMsg += AFAMPropCalculatorResources.Validation_CheckMoleBaseGCdataAddup_MustAddup + cutpropmessage;

                assay.AddError(ValidationMsg);
            }

            if (bValidationSuccess == false && atleastoneoverlapcut)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Per cut, the freeze point must not be below the cloud or pour point. Without a freeze
        /// point, the cloud point must not be below the pour point. All failing cuts are joined
        /// into one warning, and the result is false if any cut fails.
        /// </summary>
        private static bool CheckColdPropertyConsistency(IAfamAssay assay)
        {
            bool bResult = true;

            bool bHasError = false;
            string errmessage = "Warning@ Cold Properties are not consistent (Freeze > Cloud > Pour) for cut: ";
            foreach (IAfamCutDescription cut in assay.MergedRawData.Cuts.Cuts)
            {
                string strCut = cut.Name;

                bool bIsConsistent = true;

                double dFreeze = FEMPTY;
                // Each value starts at its own distinct marker. A property that is missing or not
                // a float keeps its marker, and the tests below compare against that marker as is.
                double dCloud = -65534;
                double dPour = -98301;

                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> vals = assay.MergedRawData.ValuesForCut(cut);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in vals)
                {
                    string propertyname = kvp.Key.Property.Name;

                    if (propertyname == "FreezePoint")
                    {
                        if (kvp.Value != null && kvp.Value.VType == AfamValueType.VDT_MT_FLOAT)
                            dFreeze = kvp.Value.ValueSI;
                    }
                    if (propertyname == "CloudPoint")
                    {
                        if (kvp.Value != null && kvp.Value.VType == AfamValueType.VDT_MT_FLOAT)
                            dCloud = kvp.Value.ValueSI;
                    }
                    if (propertyname == "PourPoint")
                    {
                        if (kvp.Value != null && kvp.Value.VType == AfamValueType.VDT_MT_FLOAT)
                            dPour = kvp.Value.ValueSI;
                    }
                }

                // Example: freeze -40, cloud -30 gives -40 < -30, so the cut is inconsistent.
                // Freeze -20, cloud -30, pour -35 passes.
                if (dFreeze != FEMPTY)
                {
                    if (dFreeze < dCloud)
                        bIsConsistent = false;
                    if (dFreeze < dPour)
                        bIsConsistent = false;
                }
                else
                {
                    // The cloud-versus-pour test applies only when no freeze point was read and a
                    // cloud point was.
                    if (dCloud != -65534)
                    {
                        if (dCloud < dPour)
                            bIsConsistent = false;
                    }
                }

                if (!bIsConsistent)
                {
                    errmessage += strCut + ", ";
                    bHasError = true;
                    bResult = false;
                }
            }

            // The closing hint is appended whether or not any cut failed, but the message is only
            // added when one did.
            errmessage += "go to Option tab to enforce the consistency if needed.";

            if (bHasError)
                assay.AddError(errmessage);

            return bResult;
        }

        #endregion

        #region assay characterization results validation

        /// <summary>
        /// Sets the shared wrapper and runs the component consistency check. Any problem found is
        /// reported only through the messages added to the assay, because bValidationSuccess stays
        /// true. Errors are not cleared first, so these messages join any already present.
        /// </summary>
        public static bool ValidationAfterCharacterization(IAfamAssay assay, PropCalculatorWrapper pcw)
        {
            bool bValidationSuccess = true;

            _wrapper = pcw;

            bool CheckGCdata = false;
            try
            {
                CheckGCdata = CheckGCdataBetweenTwoCutsInconsistent(assay);
            }
            catch (Exception)
            {
            }

            return bValidationSuccess;
        }

        /// <summary>
        /// For every component composition property, checks two things. First, it warns when the
        /// component's boiling point lies outside a cut the component is entered for. Second, it
        /// rebuilds the whole-crude (IBP–FBP) value from the sub-cuts, weighting each by its recut
        /// yield, and warns when the two differ by more than 0.1%.
        /// </summary>
        private static bool CheckGCdataBetweenTwoCutsInconsistent(IAfamAssay assay)
        {
            bool bHasError = false;

            IAfamComponentList pCompTable = _wrapper.ComponentList;
            List<IAfamPropertyInstance> props = assay.ComponentData.Properties.PropertyInstances.ToList();
            foreach (IAfamPropertyInstance pInst in props)
            {
                string strComp = string.Empty;
                // The property instance's string parameter names the component; instances that do
                // not resolve to a component are skipped.
                if (pInst.Parameter.VType == AfamValueType.VDT_MT_STRING)
                    strComp = pInst.Parameter.StringValue;

                IAfamComponent comp = pCompTable.FindComponent(strComp);
                if (comp == null)
                    continue;

                string pCompPropName = pInst.Property.Name;

                Dictionary<int, IAfamCutDescription> cutDescriptions = new Dictionary<int, IAfamCutDescription>();
                Dictionary<int, double> yields = new Dictionary<int, double>();
                Dictionary<int, string> ledgerPropNames = new Dictionary<int, string>();

                bool bFound = false;
                int nCutRecordFound = 0;

                IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> vals = assay.ComponentData.ValuesForProperty(pInst);
                if (vals.Count() > 0)
                {
                    int i = 0;
                    foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> kvp in vals)
                    {
                        IAfamCutDescription pCutDes = kvp.Key;
                        string pCutDescriptor = pCutDes.Name;
                        double dLowerTemp = pCutDes.LowerTemperature.ValueSI;
                        double dUpperTemp = pCutDes.UpperTemperature.ValueSI;

                        IAfamPropertyValue val = kvp.Value;
                        if (val.VType != AfamValueType.VDT_MT_EMPTY && val.ValueSI != FEMPTY)
                        {

                            if (!cutDescriptions.ContainsKey(i))
                            {
                                // Records which stored index holds the whole-crude cut, matched to
                                // IBP and FBP within Tol.
                                if (Math.Abs(pCutDes.LowerTemperature.ValueSI - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol
                                    && Math.Abs(pCutDes.UpperTemperature.ValueSI - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                                {
                                    bFound = true;
                                    nCutRecordFound = i;
                                }
                                cutDescriptions.Add(i, pCutDes);
                                yields.Add(i, val.ValueSI);
                                ledgerPropNames.Add(i, pCompPropName);

                                i++;
                            }


                            // A component with an empty boiling point is tested with -274.
                            double dBoil = -274;
                            if (comp.BoilingPoint.VType != AfamValueType.VDT_MT_EMPTY)
                                dBoil = comp.BoilingPoint.ValueSI;

                            if (dBoil < dLowerTemp || dBoil > dUpperTemp)
                            {
                                string strCut = " (" + pCutDes.LowerTemperature.ValueStringSI
                                    + " ~ " + pCutDes.UpperTemperature.ValueStringSI
                                    + "C).";

                                string strMsg =
                                    "Warning@ " + AFAMPropCalculatorResources.Validation_GCData_ForPureComponent + strComp
                                    + AFAMPropCalculatorResources.Validation_GCData_itsBoilingTemp + "(" + dBoil.ToString("G4") + "C)"
                                    + AFAMPropCalculatorResources.Validation_GCData_IsNotInTheTempRange + pCutDescriptor + strCut;

                                assay.AddError(strMsg);
                            }
                        }
                    }
                }

                if (!bFound)
                    continue;

                // At least the whole cut plus one other cut are needed for a comparison.
                if (cutDescriptions.Count() < 2)
                    continue;

                IAfamCutDescription entireCut = cutDescriptions[nCutRecordFound];
                double inputpcompVal = yields[nCutRecordFound];
                string propname = ledgerPropNames[nCutRecordFound];
                string cName = "CutYieldByWt";
                // The whole-cut property decides the yield basis. A VolumeComposition property
                // uses CutYieldByVol; any other uses CutYieldByWt, with hasmole true.
                bool hasmole = true;
                if (propname.Contains("VolumeComposition"))
                {
                    cName = "CutYieldByVol";
                    hasmole = false;
                }

                double dLowerT = entireCut.LowerTemperature.ValueSI;
                double dUpperT = entireCut.UpperTemperature.ValueSI;

                List<int> subCutIdVec = new List<int>();

                // Sub-cuts are stored cuts whose range lies inside the whole cut, excluding the
                // whole cut itself.
                for (int id2 = 0; id2 < cutDescriptions.Count(); ++id2)
                {
                    IAfamCutDescription cutdesc = cutDescriptions[id2];
                    double lowerTemp = cutdesc.LowerTemperature.ValueSI;
                    double upperTemp = cutdesc.UpperTemperature.ValueSI;
                    if (lowerTemp == dLowerT && upperTemp == dUpperT)
                        continue;

                    if (dLowerT <= lowerTemp && upperTemp <= dUpperT)
                    {
                        if (!subCutIdVec.Contains(id2))
                            subCutIdVec.Add(id2);
                    }
                }

                if (subCutIdVec.Count() == 0)
                    continue;

                double computedVal = 0.0;
                IAfamUnitTable tbl = _wrapper.AfamUnitTable;
                foreach (int index in subCutIdVec)
                {
                    IAfamCutDescription subcut = cutDescriptions[index];

                    // Yield and StdLiquidDensity for each sub-cut are recut from MicroCuts through
                    // _wrapper.ReCutProperty. A missing property or a FEMPTY result leaves 0.
                    IEnumerable<IAfamPropertyInstance> microInput = assay.MicroCuts.Properties.PropertyInstancesForProperty(cName);

                    double dSubCutCutYield = 0.0;
                    if (microInput.Count() > 0)
                    {
                        IAfamPropertyInstance myprop = microInput.First();
                        double dTypical = _wrapper.ReCutProperty(assay, myprop, subcut);
                        if (dTypical != FEMPTY)
                            dSubCutCutYield = dTypical;
                    }
                    IEnumerable<IAfamPropertyInstance> microCutInput = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity");
                    double dStdVolume = 0.0;
                    if (microCutInput.Count() > 0)
                    {
                        IAfamPropertyInstance myprop = microCutInput.First();
                        double dTypical = _wrapper.ReCutProperty(assay, myprop, subcut);
                        if (dTypical != FEMPTY)
                            dStdVolume = dTypical;
                    }

                    double yield = yields[index];
                    string currentpropname = ledgerPropNames[index];
                    double dCompDensity = 0.0;
                    // A sub-cut value entered under a different composition property than the
                    // whole cut is converted by density ratio. For a non-volume whole cut it is
                    // scaled by component StdLiquidDensity over the recut sub-cut density; for a
                    // volume whole cut by the inverse.
                    if (currentpropname != propname)
                    {
                        IAfamPropertyValue val = comp.GetPropertyByName("StdLiquidDensity");
                        if (val != null && val.VType != AfamValueType.VDT_MT_EMPTY)
                            dCompDensity = val.ValueSI;

                        if (hasmole)
                            yield *= dCompDensity / dStdVolume;
                        else
                            yield *= dStdVolume / dCompDensity;
                    }
                    // Example: whole-cut 2.0%, with sub-cuts 4.0% at 30% yield and 2.0% at 40%
                    // yield, gives 1.2 + 0.8 = 2.0, which matches.
                    computedVal += yield * dSubCutCutYield / 100.0;
                }

                // The tolerance is relative: 0.1% of the whole-crude value.
                if (Math.Abs((inputpcompVal - computedVal) / inputpcompVal) > .001)
                {
                    string strMsg =
                        "Warning@ " + AFAMPropCalculatorResources.Validation_GCData_ForPureComponent + strComp
                        + AFAMPropCalculatorResources.Validation_GCData_InputCompositionInWholeCut + "(" + inputpcompVal.ToString("G4") + "%)"
                        + AFAMPropCalculatorResources.Validation_GCData_IsInConsistentWithTheSum + "(" + computedVal.ToString("G4")
                        + "%).";
                    assay.AddError(strMsg);
                }
            }

            return bHasError;
        }
        #endregion

        #region util methods

        /// <summary>
        /// True when the cut's ends, converted to C through the unit table, are within Tol of IBP
        /// and FBP. Requires _wrapper to be set, which the entry points do first.
        /// </summary>
        public static bool IsWholeCrudeForTheCut(IAfamCutDescription cutdes)
        {
            // Temperature unit
            IAfamUnitTable pTUTbl = _wrapper.AfamUnitTable;
            IAfamUnitValue pTu = pTUTbl.FindDimension("Temperature").FindValue("C");

            if (Math.Abs(cutdes.LowerTemperature.GetValueInUnits(pTu) - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol &&
                Math.Abs(cutdes.UpperTemperature.GetValueInUnits(pTu) - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the first whole-crude cut in table order, or null if none matches.
        /// </summary>
        public static IAfamCutDescription GetWholeCrudeCut(IAfamPropertiesForCutsTable table)
        {
            foreach (IAfamCutDescription cutdes in table.Cuts.Cuts)
            {
                if (IsWholeCrudeForTheCut(cutdes) == true)
                    return cutdes;
            }

            return null;
        }

        #endregion

        #region backblend assay validation

        /// <summary>
        /// For each heavy-stream cut, distillation values sorted by their parameter must strictly
        /// increase, and at least three must be present. The first failing cut adds an error and
        /// ends the check, so later cuts go unchecked.
        /// </summary>
        private static bool CheckDistillationData(IAfamAssay assay)
        {
            // For heavy stream check against blend
            foreach (var cut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
            {
                var vals = new List<(double,double)>();
                foreach (var kvp in assay.BackBlend.HeavyStreamRaw.ValuesForCut(cut))
                {
                    // Values are picked by the instance description containing "Distillation", not
                    // by property name.
                    if (kvp.Key.Description.Contains("Distillation"))
                    {
                        if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY && kvp.Value.ValueSI != FEMPTY)
                        {
                            vals.Add((kvp.Key.Parameter.ValueSI, kvp.Value.ValueSI));
                        }
                    }
                }
                var max_dist_val = FEMPTY;
                foreach (var val in vals.OrderBy(val => val.Item1))
                {
                    // Strict order: equal values also fail. Example: (10, 150), (50, 250), (90,
                    // 240) fails at 240 ≤ 250.
                    if (val.Item2 <= max_dist_val)
                    {
                        string ValidationMsg = "Error@ " +
                            string.Format(AFAMPropCalculatorResources.Validation_Backblend_Distillation_Order, cut.Name);
                        assay.AddError(ValidationMsg);
                        return false;
                    }
                    else
                    {
                        max_dist_val = val.Item2;
                    }
                }
                // Order is tested before count. A cut with two increasing points passes the order
                // test and then fails here.
                if (vals.Count < 3) // not enough
                {
                    string ValidationMsg = "Error@ " +
                            string.Format(AFAMPropCalculatorResources.Validation_Backblend_No_Dist_Value, cut.Name);
                    assay.AddError(ValidationMsg);
                    return false;
                }
            }   // heavy cutloop
            return true;    // finished
        }

        /// <summary>
        /// The heavy stream must have cuts and exactly one yield property, weight or volume. Every
        /// heavy cut must have a value for it, and the light stream must not use the other yield
        /// type. Returns false at the first failing rule, after adding its error.
        /// </summary>
        private static bool CheckDistYield(IAfamAssay assay)
        {
            // how is the heavy yield compared to the lighter stream

            if (assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.Count() < 1)
            {
                string ValidationMsg = "Error@ " +
                    AFAMPropCalculatorResources.Validation_Backblend_Requires_Heavy;
                assay.AddError(ValidationMsg);
                return false;
            }
            else
            {
                // Ensure stream has yield values
                if (assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByVol").Count() < 1
                    && assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByWt").Count() < 1)
                {
                    string ValidationMsg = "Error@ " +
                        AFAMPropCalculatorResources.Validation_Backblend_Missing_Yield_Prop;
                    assay.AddError(ValidationMsg);
                    return false;
                }

                // Having both yield types on the heavy stream is rejected, so at most one of the
                // two blocks below applies.
                if (assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByVol").Count() > 0
                    && assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByWt").Count() > 0)
                {
                    string ValidationMsg = "Error@ " + "Please only use one of CutYieldByWt or CutYieldByVol";
                    assay.AddError(ValidationMsg);
                    return false;
                }

                if (assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByVol").Count() > 0)
                {
                    IAfamPropertyInstance voldesc = assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByVol").First();
                    foreach (var cut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
                    {
                        if (assay.BackBlend.HeavyStreamRaw[cut, voldesc] == null
                            || assay.BackBlend.HeavyStreamRaw[cut, voldesc].VType == AfamValueType.VDT_MT_EMPTY
                            || assay.BackBlend.HeavyStreamRaw[cut, voldesc].ValueSI == FEMPTY)
                        {
                            string ValidationMsg = "Error@ " + string.Format(AFAMPropCalculatorResources.Validation_Backblend_No_Yield_Value, cut.Name);
                            assay.AddError(ValidationMsg);
                            return false;
                        }
                        // values are non-zero
                        if (assay.BackBlend.HeavyStreamRaw[cut, voldesc].ValueSI == 0)
                        {
                            string ValidationMsg = "Error@ " + string.Format(AFAMPropCalculatorResources.Validation_Backblend_Zero_Yield, cut.Name);
                            assay.AddError(ValidationMsg);
                            return false;
                        }
                    }
                    if (assay.BackBlend.LightStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByWt").Count() > 0)
                    {
                        string ValidationMsg = "Error@ " + "Please use matching CutYield(Wt or Vol) property types in Light and Heavy Input";
                        assay.AddError(ValidationMsg);
                        return false;
                    }
                }

                if (assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByWt").Count() > 0)
                {
                    IAfamPropertyInstance voldesc = assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByWt").First();
                    foreach (var cut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
                    {
                        if (assay.BackBlend.HeavyStreamRaw[cut, voldesc] == null
                            || assay.BackBlend.HeavyStreamRaw[cut, voldesc].VType == AfamValueType.VDT_MT_EMPTY
                            || assay.BackBlend.HeavyStreamRaw[cut, voldesc].ValueSI == FEMPTY)
                        {
                            string ValidationMsg = "Error@ " + string.Format(AFAMPropCalculatorResources.Validation_Backblend_No_Yield_Value, cut.Name);
                            assay.AddError(ValidationMsg);
                            return false;
                        }
                    }
                    if (assay.BackBlend.LightStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByVol").Count() > 0)
                    {
                        string ValidationMsg = "Error@ " + "Please use matching CutYield(Wt or Vol) property types in Light and Heavy Input";
                        assay.AddError(ValidationMsg);
                        return false;
                    }
                }
            }
            
            return true;
        }

        /// <summary>
        /// Each light-stream cut with a nonzero composition must also carry a nonzero yield, unless
        /// a heavy cut has the same name. A yield of exactly 0 is an error on its own.
        /// </summary>
        private static bool CheckPureYield(IAfamAssay assay)
        {
            foreach (var cut in assay.BackBlend.LightStreamRaw.Cuts.Cuts)
            {
                bool foundYield = false;
                bool foundPure = false;

                foreach (var kvp in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
                {
                    // Yields and compositions are matched by substring of the instance
                    // description.
                    if (kvp.Key.Description.Contains("CutYield"))
                    {
                        if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY && kvp.Value.ValueSI != FEMPTY)
                        {
                            if (kvp.Value.ValueSI != 0)
                                foundYield = true;
                            else
                            {
                                string ValidationMsg = "Error@ " + string.Format(AFAMPropCalculatorResources.Validation_Backblend_Zero_Yield, cut.Name);
                                assay.AddError(ValidationMsg);
                                return false;
                            }
                        }
                    }   // not cutyield
                    if (kvp.Key.Description.Contains("Composition"))
                    {
                        if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY
                            && kvp.Value.ValueSI != FEMPTY
                            && kvp.Value.ValueSI != 0)
                            foundPure = true;
                    }   // not composition
                }
                if (foundPure && !foundYield)
                {
                    // is cut also in heavy?
                    bool fallback = false;
                    // Heavy and light cuts are linked by name; a shared name means the yield is
                    // supplied by the heavy stream.
                    foreach (var heavycut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
                    {
                        if (cut.Name == heavycut.Name)
                        {
                            fallback = true;
                            break;
                        }
                    }
                    if (fallback)
                    {
                        continue;
                    }
                    string ValidationMsg = "Error@ " + string.Format(AFAMPropCalculatorResources.Validation_Backblend_No_Yield_Value, cut.Name);
                    assay.AddError(ValidationMsg);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Light cuts that have no heavy namesake must have their non-yield property values add up
        /// to 100 within 0.001. Light cuts that do have a heavy namesake go through
        /// CheckHeavyPureValues instead.
        /// </summary>
        private static bool CheckPureValues(IAfamAssay assay)
        {
            foreach (var cut in assay.BackBlend.LightStreamRaw.Cuts.Cuts)
            {
                // if different cut in heavy, dist matric and cutyield only
                bool fallback = false;
                foreach (var heavycut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
                {
                    if (cut.Name == heavycut.Name)
                    {
                        fallback = true;
                        break;
                    }
                }
                if (fallback)
                {
                    // specific validation
                    try
                    {
                        // Only the warning added by CheckHeavyPureValues matters here; its return
                        // value and any exception are ignored, and the loop moves to the next cut.
                        CheckHeavyPureValues(assay, cut);
                    }
                    catch 
                    {
                        
                    }
                    continue;
                }
                var sum_of_matrics = 0.0;
                // Sums every non-yield property set for the cut, not only compositions. Example:
                // 60 + 39.5 = 99.5 fails.
                foreach (var mat in assay.BackBlend.LightStreamRaw.Properties.PropertyInstances)
                {
                    if (mat.Description.Contains("CutYield"))
                        continue;

                    if (assay.BackBlend.LightStreamRaw[cut, mat] != null
                        && assay.BackBlend.LightStreamRaw[cut, mat].VType != AfamValueType.VDT_MT_EMPTY
                        && assay.BackBlend.LightStreamRaw[cut, mat].ValueSI != FEMPTY)
                        sum_of_matrics += assay.BackBlend.LightStreamRaw[cut, mat].ValueSI;
                }
                if (Math.Abs(100.0 - sum_of_matrics) > .001)
                {
                    string ValidationMsg = "Error@ " +
                        string.Format(AFAMPropCalculatorResources.Validation_Backblend_Pure_Sum, cut.Name, sum_of_matrics);
                    assay.AddError(ValidationMsg);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Warns when the composition values of a light cut that shares its name with a heavy cut
        /// add up to more than 50.
        /// </summary>
        private static bool CheckHeavyPureValues(IAfamAssay assay, IAfamCutDescription cut)
        {
            var sum_of_matrics = 0.0;
            foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
            {
                if (kvp.Key.Property.Name.Contains("Composition"))
                {
                    if (kvp.Value != null
                        && kvp.Value.VType != AfamValueType.VDT_MT_EMPTY
                        && kvp.Value.ValueSI != FEMPTY)
                        sum_of_matrics += kvp.Value.ValueSI;
                }
            }
            if (sum_of_matrics > 50.0)
            {
                string ValidationMsg = "Warning@ " +
                    AFAMPropCalculatorResources.Validation_Backblend_Heavy_Pure_Warning;
                assay.AddError(ValidationMsg);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Requires the stream yields to total 100 within 0.1. The total counts nonzero yields of
        /// light cuts that have no heavy namesake, plus nonzero yields of all heavy cuts. Example:
        /// light 30 + heavy 69.95 = 99.95 passes, while 99.8 fails.
        /// </summary>
        private static bool CheckTotalBackblendYield(IAfamAssay assay)
        {
            var sum_of_matrics = 0.0;
            foreach (IAfamCutDescription cut in assay.BackBlend.LightStreamRaw.Cuts.Cuts)
            {
                // cuts that are also in the heavy stream are counted there
                bool inHeavy = false;
                foreach (IAfamCutDescription heavycut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
                {
                    if (cut.Name == heavycut.Name)
                    {
                        inHeavy = true;
                        break;
                    }
                }
                // A shared name means the cut's yield is already counted among the heavy cuts, so
                // the light entry is skipped.
                if (inHeavy)
                    continue;

                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
                {
                    if (kvp.Key.Description.Contains("CutYield"))
                    {
                        if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY
                            && kvp.Value.ValueSI != FEMPTY
                            && kvp.Value.ValueSI != 0.0)
                            sum_of_matrics += kvp.Value.ValueSI;
                    }
                }
            }
            foreach (IAfamCutDescription cut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
            {
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> kvp in assay.BackBlend.HeavyStreamRaw.ValuesForCut(cut))
                {
                    if (kvp.Key.Description.Contains("CutYield"))
                    {
                        if (kvp.Value.VType != AfamValueType.VDT_MT_EMPTY
                            && kvp.Value.ValueSI != FEMPTY
                            && kvp.Value.ValueSI != 0.0)
                            sum_of_matrics += kvp.Value.ValueSI;
                    }
                }
            }
            if (Math.Abs(100.0 - sum_of_matrics) > .1)
            {
                string ValidationMsg = "Error@ " +
                        string.Format(AFAMPropCalculatorResources.Validation_Backblend_Sum_Yield, sum_of_matrics);
                assay.AddError(ValidationMsg);
                return false;
            }

            return true;
        }

        // make sure that names dont collide
        private static bool CheckBackblendNames(IAfamAssay assay)
        {
            // Names must be unique within each stream. The same name may appear once in each
            // stream; the other backblend checks rely on such shared names to link light and heavy
            // cuts.
            List<string> nameCollection = new List<string>();
            foreach (IAfamCutDescription cut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
            {
                if (nameCollection.Contains(cut.Name))
                {
                    string ValidationMsg = "Error@ " + AFAMPropCalculatorResources.Validation_Backblend_Duplicate_Name;
                    assay.AddError(ValidationMsg);
                    return false;
                }
                else
                {
                    nameCollection.Add(cut.Name);
                }
            }
            // The list is reset so that light names are compared only with other light names.
            nameCollection = new List<string>();
            foreach (IAfamCutDescription cut in assay.BackBlend.LightStreamRaw.Cuts.Cuts)
            {
                if (nameCollection.Contains(cut.Name))
                {
                    string ValidationMsg = "Error@ " + AFAMPropCalculatorResources.Validation_Backblend_Duplicate_Name;
                    assay.AddError(ValidationMsg);
                    return false;
                }
                else
                {
                    nameCollection.Add(cut.Name);
                }
            }
            return true;
        }

        #endregion

        #region single input validation

        /// <summary>
        /// For each distillation cut, values sorted by their parameter must not decrease. A drop in
        /// the whole-crude cut is an error that ends the check with false; a drop in any other cut
        /// is a warning, and scanning continues.
        /// </summary>
        private static bool CheckDistOrder(IAfamAssay assay)
        {
            foreach (var cutdesc in assay.DistillationData.Cuts.Cuts)
            {
                Dictionary<double, double> valTemp = new Dictionary<double, double>();
                foreach (IAfamPropertyInstance propInst in assay.DistillationData.Properties.PropertyInstances)
                {
                    double temp = propInst.Parameter.ValueSI;
                    IAfamPropertyValue val = assay.DistillationData[cutdesc, propInst];
                    if ((val == null) || (val.VType == AfamValueType.VDT_MT_EMPTY) || (val.ValueSI == FEMPTY))
                        continue;
                    // Dictionary.Add throws if two instances share a parameter value. The caller
                    // then keeps the check passing.
                    valTemp.Add(temp, val.ValueSI);
                }

                List<double> keys = valTemp.Keys.ToList();
                keys.Sort();
                double prevVal = FEMPTY;

                foreach (double i in keys)
                {
                    // Equal consecutive values are accepted. Example: 150, 150, 200 passes, while
                    // 150, 140 fails.
                    if (prevVal > valTemp[i])
                    {
                        string ValidationMsg = string.Empty;
                        if (IsWholeCrudeForTheCut(cutdesc) == true)
                            ValidationMsg += "Error@ ";
                        else
                            ValidationMsg += "Warning@ ";

                        ValidationMsg += "One or more input temperatures for distillation cut " + cutdesc.Name + " are not increasing";

                        assay.AddError(ValidationMsg);
                        if (IsWholeCrudeForTheCut(cutdesc) == true)
                            return false;
                    }
                    prevVal = valTemp[i];
                }
            }

            return true;
        }

        /// <summary>
        /// Applies only to single-stream assays, which need a whole-crude distillation cut with at
        /// least three non-empty values. Missing either is an error that returns false; missing
        /// coverage of the low or high end only adds warnings and still returns true.
        /// </summary>
        private static bool CheckDistDataForSingleStream(IAfamAssay assay)
        {
            if (!assay.IsSingleStream)
                return true;

            IAfamCutDescription wholeCrude = GetWholeCrudeCut(assay.DistillationData);
            if (wholeCrude == null)
            {
                string ValidationMsg = string.Empty;
                ValidationMsg += "Error@ " + "Single stream assays require a Whole Crude cut for input distillation.";
                assay.AddError(ValidationMsg);
                return false;
            }

            // Collects the parameters, not the values, of the non-empty whole-crude distillation
            // entries.
            var distVals = from propVal in assay.DistillationData.ValuesForCut(wholeCrude)
                           where propVal.Value.VType != AfamValueType.VDT_MT_EMPTY && propVal.Value.ValueSI != FEMPTY
                           select propVal.Key.Parameter.ValueSI;
            if (distVals.Count() < 3)
            {
                string ValidationMsg = string.Empty;
                ValidationMsg += "Error@ " + "Single stream assays require at least 3 distillation input values.";
                assay.AddError(ValidationMsg);
                return false;
            }

            bool foundLowVal = false;
            bool foundHighVal = false;
            foreach (double temp in distVals)
            {
                // Coverage test: at least one parameter below 10 and one above 90. Example:
                // parameters 5, 50, 95 need no warning, while 20, 50, 80 raises both warnings.
                if (temp < 10)
                    foundLowVal = true;
                if (temp > 90)
                    foundHighVal = true;

                if (foundLowVal && foundHighVal)
                {
                    break;
                }
            }

            if (!foundLowVal)
            {
                string ValidationMsg = string.Empty;
                ValidationMsg += "Warning@ " + "There is no distillation input below 10%. This can lead to unreliable results";
                assay.AddError(ValidationMsg);

            }
            if (!foundHighVal)
            {
                string ValidationMsg = string.Empty;
                ValidationMsg += "Warning@ " + "There is no distillation input above 90%. This can lead to unreliable results";
                assay.AddError(ValidationMsg);
            }

            return true;
        }

        #endregion

    }
}
