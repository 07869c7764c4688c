/*
 * Prepares microcut viscosity data for an assay and fits per-microcut viscosity parameters through
 * the native PC_ routines. GetInputSummaryViscosityData collects valid kinematic viscosity values
 * from the assay's raw data, keyed both by reference temperature and by cut, and re-admits
 * overlapping cuts that fill temperature gaps. The two PreventViscosityCurveCrossing overloads
 * edit, in place, lists of per-microcut viscosities keyed by reference temperature so that curves
 * at different temperatures do not cross. CallGetMicroCutViscosity splines two given viscosity
 * curves onto the microcut boiling points, writes the fitted ThetaA and ThetaB values into each
 * microcut, and then recomputes the raw-data viscosities into CalculatedValues. The fit reads the
 * CharacteristicVolume values that PopulateCharacteristicVolume writes, and several steps depend
 * on the shared fields _pureIndex, IBP, FBP and FEMPTY.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Wrapper class to invoke the PropCalculator.dll from AFAM, The class name is repeated due to dll name
    /// and MonoBuild copies the dll to the new project and fails to locate the dll 
    /// </summary>
    public partial class PropCalculatorWrapper: IAfamCalculateAssay
    {
        #region PropertyManagerHelperMethods
        /// <summary>
        /// Adjusts the microcut viscosity data of a given assay object so that the curves do not cross.
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="AllMCViscIndxData"></param>
        /// <param name="theLowestCutTemp"></param>
        /// <param name="theHighestCutTemp"></param>
        private void PreventViscosityCurveCrossing(IAfamAssay assay, SortedList<double, List<double>> AllMCViscIndxData,
            double theLowestCutTemp, double theHighestCutTemp)
        {
            // Set when some reference temperature's list has a larger value than the previous
            // reference temperature's list at the last index (first flag) or at the first index
            // (second flag); the lists are ordered by ascending key.
            bool bNeedRehandleLowestCutTemp = false;
            bool bNeedRehandleHighestCutTemp = false;

            // Seeds both running comparisons with the first (lowest) reference temperature's list,
            // which is why the scan below skips index 0.
            double tempLastLowestCutViscs = AllMCViscIndxData.ElementAt(0).Value.Last();
            double tempFisrstHighestCutViscs = AllMCViscIndxData.ElementAt(0).Value.First();

            // Keys are copied to a list and each position is found with IndexOf, so every key
            // after the first is compared with its predecessor. For example, last values 2.0, 1.5
            // and 1.7 across three keys raise the first flag, because 1.7 > 1.5.
            foreach (double TrefKey in AllMCViscIndxData.Keys.ToList())
            {
                int curTrefIndex = AllMCViscIndxData.Keys.IndexOf(TrefKey);
                if (curTrefIndex == 0)
                    continue;

                double theCurLastLowestCutViscs = AllMCViscIndxData[TrefKey].Last();
                if (theCurLastLowestCutViscs > tempLastLowestCutViscs)
                    bNeedRehandleLowestCutTemp = true;
                tempLastLowestCutViscs = theCurLastLowestCutViscs;

                double theCurFirstHighestCutViscs = AllMCViscIndxData[TrefKey].First();
                if (theCurFirstHighestCutViscs > tempFisrstHighestCutViscs)
                    bNeedRehandleHighestCutTemp = true;
                tempFisrstHighestCutViscs = theCurFirstHighestCutViscs;

            }

            // Nothing is changed unless the scan found an increase; the adjustments below only
            // rewrite list elements, so keys and list lengths stay the same.
            if (bNeedRehandleLowestCutTemp || bNeedRehandleHighestCutTemp)
            {
                //find the cut with thetheLowestCutTemp
                int theLastLowestIndx = 0;
                int theFirstHighestIndx = 0;
                // Walks the microcuts in order. theFirstHighestIndx ends at the last cut whose
                // upper bound lies below theLowestCutTemp. theLastLowestIndx is the first cut
                // whose lower bound lies above theHighestCutTemp. Either index stays 0 if no cut
                // matches, and 0 disables the matching fix below.
                for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                {
                    IAfamCutDescription tempCut = assay.MicroCuts.Cuts.Cuts.ElementAt(i);
                    double lowerTemp = tempCut.LowerTemperature.ValueSI;
                    double upperTemp = tempCut.UpperTemperature.ValueSI;

                    // Not followed by a break, so later matches overwrite earlier ones and the
                    // highest such index is kept.
                    if (upperTemp < theLowestCutTemp)
                        theFirstHighestIndx = i;

                    // The break stops the walk, so the first such index is kept and
                    // theFirstHighestIndx only reflects the cuts seen before it.
                    if (lowerTemp > theHighestCutTemp)
                    {
                        theLastLowestIndx = i;
                        break;
                    }
                }

                //Laster lowest temp cut visscosity need be changed
                if (bNeedRehandleLowestCutTemp && theLastLowestIndx > 0)
                {
                    // The reference value is taken from the last (highest) reference temperature's
                    // list, which is itself never modified here.
                    double tempLowestViscos_LastValue = AllMCViscIndxData.Last().Value.ElementAt(theLastLowestIndx);
                    foreach (double TrefKey in AllMCViscIndxData.Keys.ToList())
                    {
                        if (TrefKey == AllMCViscIndxData.Keys.Last())
                            continue;

                        // A positive delta makes this list's tail, from theLastLowestIndx to the
                        // end, a copy of the last list shifted up by delta. For example, reference
                        // 1.2 and this value 1.5 give delta 0.3, so each later element becomes
                        // last[i] + 0.3.
                        double deltaViscValue = AllMCViscIndxData[TrefKey].ElementAt(theLastLowestIndx) - tempLowestViscos_LastValue;
                        if (deltaViscValue > 0)
                        {
                            //hight cut tref viscosity are strictly higher than lower cut tref viscosity
                            //so set hight cut tref viscosity = hight cut tref viscosity + difference
                            //for example for cutC water HT(Tref=327.6) with -0.013 (116.0-128.9)
                            //for cutB water HT(Tref=255.4) need set = 1.387-0.013=1.374
                            for (int i = theLastLowestIndx; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                                AllMCViscIndxData[TrefKey][i] = AllMCViscIndxData.Last().Value.ElementAt(i) + deltaViscValue;
                        }
                        else
                        {
                            // If the list is not above the reference at theLastLowestIndx, this
                            // searches backwards for the nearest index where it is above the last
                            // list. It then shifts the tail from that index using the gap found
                            // there.
                            int curTheLastLowestIndx = 0;
                            double tempNew_deltaViscValue = 0;
                            // The search stops at the first positive gap. A gap found only at
                            // index 0 leaves curTheLastLowestIndx at 0, so the guard below skips
                            // the update.
                            for (int i = theLastLowestIndx; i >= 0; i--)
                            {
                                double cur_Lowest_last_value = AllMCViscIndxData.Last().Value.ElementAt(i);
                                double tempNew_LowestViscos_LastValue = AllMCViscIndxData[TrefKey].ElementAt(i) - cur_Lowest_last_value;
                                if (tempNew_LowestViscos_LastValue > 0)
                                {
                                    curTheLastLowestIndx = i;
                                    tempNew_deltaViscValue = tempNew_LowestViscos_LastValue;
                                    break;
                                }
                            }
                            // For example, at index 7 this list holds 3.0 and the last list 2.6.
                            // The gap of 0.4 is found at index 7, so elements 7 onward become
                            // last[i] + 0.4.
                            if (curTheLastLowestIndx > 0 && tempNew_deltaViscValue > 0)
                            {
                                for (int i = curTheLastLowestIndx; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                                    AllMCViscIndxData[TrefKey][i] = AllMCViscIndxData.Last().Value.ElementAt(i) + tempNew_deltaViscValue;
                            }
                        }
                    }
                }

                //First highest temp cut visscosity need be changed
                if (bNeedRehandleHighestCutTemp && theFirstHighestIndx > 0)
                {
                    // Mirror of the fix above, anchored on the first (lowest) reference
                    // temperature's list, which is skipped and left unchanged.
                    double tempHighestViscos_FirstValue = AllMCViscIndxData.First().Value.ElementAt(theFirstHighestIndx);
                    foreach (double TrefKey in AllMCViscIndxData.Keys.ToList())
                    {
                        if (TrefKey == AllMCViscIndxData.Keys.First())
                            continue;

                        // Only a negative delta triggers a change. Elements from
                        // theFirstHighestIndx down to 0 become first[i] + delta. For example,
                        // first 5.0 and this 4.2 give delta -0.8, so each earlier element becomes
                        // first[i] - 0.8.
                        double deltaViscValue = AllMCViscIndxData[TrefKey].ElementAt(theFirstHighestIndx) - tempHighestViscos_FirstValue;
                        if (deltaViscValue < 0)
                        {
                            //hight cut tref viscosity are strictly higher than lower cut tref viscosity
                            //so set hight cut tref viscosity = hight cut tref viscosity + difference
                            //for example cut2, water HT(Tref=124.4) need set = 134.9-0.019=129.78
                            for (int i = theFirstHighestIndx; i >=0; i--)
                                AllMCViscIndxData[TrefKey][i] = AllMCViscIndxData.First().Value.ElementAt(i) + deltaViscValue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adjusts the microcut viscosity data of a given assay object so that the value
        /// at a reference temperature never exceeds the value at the previous reference temperature.
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="AllMCViscIndxData"></param>
        private void PreventViscosityCurveCrossing(IAfamAssay assay, SortedList<double, List<double>> AllMCViscIndxData)
        {
            // The microcut count comes from the first list; every other list must be at least as
            // long, or indexing below throws.
            int numIndxOfMCs = AllMCViscIndxData.First().Value.Count();

            for (int i = 0; i < numIndxOfMCs; i++)
            {
                // Keys are visited in ascending order and each value is clamped in place to its
                // predecessor's value, so the clamp carries forward. For example, 10, 12, 11 at
                // one index become 10, 10, 10, and the result never increases with reference
                // temperature.
                foreach (double TrefKey in AllMCViscIndxData.Keys.ToList())
                {
                    int curTrefIndex = AllMCViscIndxData.Keys.IndexOf(TrefKey);
                    if (curTrefIndex == 0)
                        continue;

                    double theCurMCViscs = AllMCViscIndxData[TrefKey][i];
                    double thePrevTref = AllMCViscIndxData.Keys[curTrefIndex - 1];
                    double thePrevMCViscs = AllMCViscIndxData[thePrevTref][i];
                    if (theCurMCViscs > thePrevMCViscs)
                        AllMCViscIndxData[TrefKey][i] = thePrevMCViscs;

                }
            }
        }
        private List<IAfamCutDescription> GetOverlappingViscosityCuts(IAfamAssay assay, IAfamPropertiesForCutsTable mergedTable)
        {
            // Collects the merged raw-data cuts that are not whole crude and are absent from the
            // given table, meaning the cuts that the overlap removal dropped from it.
            List<IAfamCutDescription> overlappingCuts = new List<IAfamCutDescription>();
            foreach (IAfamCutDescription cut in assay.MergedRawData.Cuts.Cuts)
            {
                if (IsWholeCrude(cut)) continue;
                // Membership is checked with List.Contains on the cut descriptions, so it relies
                // on their equality.
                if (mergedTable.Cuts.Cuts.Contains(cut)) continue;
                overlappingCuts.Add(cut);
            }
            return overlappingCuts;
        }
        private bool CheckViscosityOverlappingCutRange(IAfamCutDescription cut, List<(double,double)> emptyRanges)
        {
            // Tolerance applied to both range ends so that boundaries that match only to rounding
            // still count as inside.
            double range = 0.0001;
            foreach(var v in emptyRanges)
            {
                // Ranges are checked in the order given. If the cut ends before the current range
                // starts, the answer is false right away. If the cut lies wholly inside the range,
                // the answer is true. Otherwise the next range is tried. For example, with ranges
                // (300,350) and (400,450), a cut 310–340 fits the first, while 290–340 fails on
                // the second.
                if (cut.UpperTemperature.ValueSI < v.Item1 - range)
                    return false;
                else if (cut.LowerTemperature.ValueSI >= v.Item1 - range &&  
                         cut.UpperTemperature.ValueSI <= v.Item2 + range)
                    return true;
            }
            // Also reached when emptyRanges is empty, so no range means no fit.
            return false;
        }
        private List<(double, double)> GetEmptyRange(List<IAfamCutDescription> cuts)
        {
            List<(double, double)> ret = new List<(double, double)>();
            // Sorted by upper temperature, so the gaps come out in ascending order, as
            // CheckViscosityOverlappingCutRange expects.
            List<IAfamCutDescription> nonOverlappingtempCuts = cuts.OrderBy(cut => cut.UpperTemperature.ValueSI).ToList();
            // The walk starts at IBP and ends at FBP, so the gaps cover the whole span between
            // those two fields that the cuts leave uncovered.
            double lastValidT = IBP;
            foreach(var v in nonOverlappingtempCuts)
            {
                // A gap is recorded whenever a cut's lower bound differs from the previous upper
                // bound by more than TempTol, compared as an absolute difference. For example,
                // with IBP 30, cuts 30–100 and 150–200, and FBP 500, the result is (100,150) and
                // (200,500).
                if (Math.Abs(v.LowerTemperature.ValueSI - lastValidT)> AFAMPreDefineValue.TempTol)
                    ret.Add(new(lastValidT, v.LowerTemperature.ValueSI));
                lastValidT = v.UpperTemperature.ValueSI;
            }
            // With no cuts at all, this yields the single range (IBP, FBP) unless the two are
            // within TempTol.
            if (Math.Abs(FBP - lastValidT) > AFAMPreDefineValue.TempTol)
                ret.Add(new(lastValidT, FBP));
            return ret;
        }
        private Dictionary<double, Dictionary<IAfamCutDescription, double>> GetInputSummaryViscosityData(IAfamAssay assay, bool NeedBulk, out Dictionary<IAfamCutDescription, Dictionary<double, double>> viscvaluesByCut)
        {
            // retValues maps reference temperature to the value per cut, and viscvaluesByCut maps
            // cut to the value per reference temperature. Both are filled from the same filtered
            // table.
            Dictionary<double, Dictionary<IAfamCutDescription, double>> retValues = new Dictionary<double, Dictionary<IAfamCutDescription, double>>();
            viscvaluesByCut = new Dictionary<IAfamCutDescription, Dictionary<double, double>>();
            string nonOverlappingKey = "NonOverLappingCuts";
            IAfamPropertiesForCutsTable namedTable = null;
            // Reuses the named table if the assay already has it and creates it otherwise; either
            // way its contents are overwritten from MergedRawData below.
            if (assay.namedRawDataCuts.ContainsKey(nonOverlappingKey))
                namedTable = assay.namedRawDataCuts[nonOverlappingKey];
            else
                namedTable = assay.CreatePropertiesForCutsTable(nonOverlappingKey);

            if (namedTable == null)
                return retValues;
            // The merge copies the raw data first, so the overlap removal that follows works on
            // the full set of cuts.
            namedTable.MergeAndOverwrite(assay.MergedRawData);
            // Only in the non-bulk case are overlapping cuts removed. They are re-admitted later
            // if they fill a temperature gap.
            if (!NeedBulk)
                RemoveOverlappingCuts(namedTable);

            if (namedTable == null)
                return retValues;

            // Computed after the removal, so these are exactly the cuts that the table lost.
            var overlappingCuts = GetOverlappingViscosityCuts(assay, namedTable);
            // Cuts whose upper temperature is less than 5.0 above the lower temperature of the
            // microcut after _pureIndex are skipped in both loops below.
            double minExistingCutLowerTemperature = assay.MicroCuts.Cuts.Cuts.ElementAt(_pureIndex+1).LowerTemperature.ValueSI;
            List<IAfamPropertyInstance> a = namedTable.Properties.PropertyInstances.ToList();
            foreach ( IAfamPropertyInstance v in a)
            {
                var name = v.Property.Name;
                // Name matching is by substring here, so any property whose name contains
                // KinematicViscosity counts. Only instances parameterised by a temperature are
                // used, and that temperature is the key.
                if (!v.Property.Name.Contains("KinematicViscosity")) continue;
                if (v.Parameter.VType != AfamValueType.Temperature) continue;
                double theTrefTemperature = v.Parameter.ValueSI;
                var temp = new Dictionary<IAfamCutDescription, double>();
                var t = namedTable.ValuesForProperty(v);
                // A reference temperature is keyed even when no cut passes the filters. Such empty
                // entries are dropped by RemoveBlanks at the end.
                if (t.Count() > 0)
                {
                    foreach (var w in t)
                    {
                        var theCurCut = w.Key;
                        // In bulk mode only whole-crude cuts are kept; otherwise whole crude
                        // remains if the table holds it.
                        if ((theCurCut.UpperTemperature.ValueSI - minExistingCutLowerTemperature) < 5.0) continue;
                        if (NeedBulk)
                        {
                            if (!IsWholeCrude(theCurCut)) continue;
                        }
                        var pv = w.Value;
                        // A value is accepted only if it is non-empty, not the FEMPTY marker,
                        // above 0.2, and no higher than the property's UpperLimit.
                        if (pv.VType != AfamValueType.EmptyValue
                            && pv.ValueSI != FEMPTY
                            && pv.ValueSI > 0.2
                            && pv.ValueSI <= v.Property.UpperLimit)
                        {
                            // The first accepted value per cut wins. Likewise, the first property
                            // instance for a reference temperature wins below.
                            if (!temp.Keys.Contains(theCurCut))
                            {
                                temp.Add(theCurCut, pv.ValueSI);
                            }
                        }
                    }
                    if (!retValues.Keys.Contains(theTrefTemperature))
                    {
                        retValues.Add(theTrefTemperature, temp);

                    }
                }


            }
            // Builds the by-cut view with the same filters. Unlike the loop above, it does not
            // check that the parameter's value type is a temperature.
            foreach (var it in namedTable.Cuts.Cuts)
            {
                if ((it.UpperTemperature.ValueSI - minExistingCutLowerTemperature) < 5.0) continue;
                var tmp = new Dictionary<double, double>();
                if (NeedBulk)
                {
                    if (!IsWholeCrude(it)) continue;
                }
                var t2 = namedTable.ValuesForCut(it);
                if (t2.Count() > 0)
                {
                    foreach (var w in t2)
                    {
                        var pp = w.Key;
                        // The same substring rule for the property name applies as above.
                        if (!pp.Property.Name.Contains("KinematicViscosity")) continue;
                        double theTrefTemperature = pp.Parameter.ValueSI;
                        var pv = w.Value;
                        if (pv.VType != AfamValueType.EmptyValue
                            && pv.ValueSI != FEMPTY
                            && pv.ValueSI > 0.2
                            && pv.ValueSI <= pp.Property.UpperLimit)
                        {
                            if (!tmp.Keys.Contains(theTrefTemperature))
                            {
                                tmp.Add(theTrefTemperature, pv.ValueSI);
                            }
                        }
                    }
                    // Only cuts that have at least one accepted value get an entry.
                    if (!viscvaluesByCut.Keys.Contains(it))
                    {
                        if (tmp.Count != 0)
                        {
                            viscvaluesByCut.Add(it, tmp);
                        }
                    }

                }

            }


            // Gap filling applies only to non-bulk data. For each reference temperature,
            // overlapping cuts that fit entirely inside a gap between the cuts that already have
            // values are re-admitted.
            if (!NeedBulk)
            {
                foreach (var trefKey in retValues)
                {
                    List<IAfamCutDescription> candidateCuts = trefKey.Value.Keys.ToList();
                    // The gaps are computed from the cuts that currently have a value at this
                    // reference temperature.
                    List<(double, double)> emptyRanges = GetEmptyRange(candidateCuts);
                    Dictionary<IAfamCutDescription, double> tmp = new Dictionary<IAfamCutDescription, double>();
                    // The exact name KinematicViscosity is required here, with a parameter equal
                    // to this reference temperature, and the value must pass IsPropValueValid.
                    foreach (var v in overlappingCuts) // check if overlapping cut will fill empty range, then re-add
                    {
                        if (CheckViscosityOverlappingCutRange(v, emptyRanges))
                        {
                            var propVals = assay.MergedRawData.ValuesForCut(v);
                            foreach (var p in propVals)
                            {
                                if (p.Key.Property.Name == "KinematicViscosity" &&
                                    p.Key.Parameter.ValueSI == trefKey.Key)
                                {
                                    if (IsPropValueValid(p.Value))
                                    {
                                        tmp.Add(v, p.Value.ValueSI); // if the overlapping cut's provides the valid properties, then keep it
                                    }
                                }
                            }
                        }
                    }
                    if (tmp.Count == 0)
                        continue;
                    // The re-admitted cuts may overlap one another, so RemoveOverlappingCutsList
                    // selects which of them to drop.
                    List<IAfamCutDescription> overlappingCutsToRemove = RemoveOverlappingCutsList(tmp.Keys);
                    // Repeats until no dropped cut fits a gap. Each round adds the kept cuts to
                    // candidateCuts, recomputes the gaps, and asks RemoveOverlappingCutsList again
                    // about the dropped cuts that still fit.
                    while(overlappingCutsToRemove.Count>0)
                    {
                        List<IAfamCutDescription> tmpCandiateCuts = new List<IAfamCutDescription>();
                        // candidateCuts grows across rounds, so later gaps are narrower than
                        // earlier ones and the loop cannot keep re-admitting the same cuts.
                        foreach (var v in tmp.Keys)
                        {
                            if (!overlappingCutsToRemove.Contains(v))
                                candidateCuts.Add(v);
                        }
                        // Gaps are recomputed from the grown list, so a dropped cut counts only if
                        // it fits the space that is still uncovered.
                        emptyRanges = GetEmptyRange(candidateCuts);
                        foreach (var v in overlappingCutsToRemove)
                        {
                            if (CheckViscosityOverlappingCutRange(v, emptyRanges)) // try to add more cuts
                                tmpCandiateCuts.Add(v);
                        }
                        // When no dropped cut fits, the loop ends with the last removal list,
                        // which still excludes those cuts below.
                        if (tmpCandiateCuts.Count == 0)
                        {
                            break; // nothing added, then break
                        }
                        overlappingCutsToRemove = RemoveOverlappingCutsList(tmpCandiateCuts);
                    }
                    // The surviving cuts are written into both result maps. Since trefKey already
                    // exists in retValues, only the inner dictionary grows, which does not disturb
                    // the enumeration of the outer one.
                    foreach (var v in tmp.Keys)
                    {
                        if (overlappingCutsToRemove.Contains(v))
                            continue;
                        if (!viscvaluesByCut.ContainsKey(v))
                            viscvaluesByCut.Add(v, new Dictionary<double, double>());
                        viscvaluesByCut[v].Add(trefKey.Key, tmp[v]);
                        if (!retValues.ContainsKey(trefKey.Key))
                            retValues.Add(trefKey.Key, new Dictionary<IAfamCutDescription, double>());
                        retValues[trefKey.Key].Add(v, tmp[v]);
                    }
                }
            }
            // Removes the reference temperatures that ended up with no cuts.
            RemoveBlanks(retValues);
            return retValues;

        }
        private void RemoveBlanks(Dictionary<double, Dictionary<IAfamCutDescription, double>> viscvalues)
        {
            // Enumerates a copy of the keys so that entries can be removed during the loop.
            foreach (double var in viscvalues.Keys.ToList() )
            {
                if (viscvalues[var].Count == 0) viscvalues.Remove(var);
            }
        }
        private unsafe void UpdateMicroCutViscosityWithGivenValues(IAfamAssay assay, double tref0, double tref1,
            double[] midTTab, double[,] viscNow)
        {
            try
            {
                // Each array holds one value per microcut, read by property name through
                // GetAfamProps.
                double[] mw = GetAfamProps(assay.MicroCuts, "MolecularWeight");
                double[] tb = GetAfamProps(assay.MicroCuts, "CriticalTemperature");
                double[] pc = GetAfamProps(assay.MicroCuts, "CriticalPressure");
                double[] vc = GetAfamProps(assay.MicroCuts, "CriticalVolume");
                double[] cb = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
                double[] af = GetAfamProps(assay.MicroCuts, "Accentricity");
                double[] or = GetAfamProps(assay.MicroCuts, "OmegaSRK");
                double[] cv = GetAfamProps(assay.MicroCuts, "CharacteristicVolume");
                // The microcut count is taken from the CentroidBoilTemp array, and the other
                // property arrays are indexed with it.
                int npnts = cb.Count();
                double* cb_in_deg_c = stackalloc double[npnts];
                for (int i = 0; i < npnts; i++)
                {
                    // Converts the SI temperature from kelvin to degrees Celsius, the scale the
                    // spline is evaluated on.
                    cb_in_deg_c[i] = cb[i] - 273.15;
                }
                double* viscs_spl0 = stackalloc double[npnts];
                double* viscs_spl1 = stackalloc double[npnts];
                int ndata = midTTab.Length;
                double* midTTab_ptr = stackalloc double[ndata];
                double* viscNow_ptr = stackalloc double[ndata];
                // Rows 0 and 1 of viscNow are copied into stack buffers, because Simple_spline
                // takes pointers. Each row is passed with midTTab and the microcut temperatures in
                // Celsius, producing viscs_spl0 and viscs_spl1 respectively.
                for (int iprop = 0; iprop < 2; iprop++)
                {
                    for (int index = 0; index < ndata; index++)
                    {
                        midTTab_ptr[index] = midTTab[index];
                        viscNow_ptr[index] = viscNow[iprop, index];
                    }
                    if (iprop == 0)
                        Simple_spline(ndata, midTTab_ptr, viscNow_ptr, npnts, cb_in_deg_c, viscs_spl0);
                    else
                        Simple_spline(ndata, midTTab_ptr, viscNow_ptr, npnts, cb_in_deg_c, viscs_spl1);

                }

                // The two reference temperatures are received in Celsius and converted back to
                // kelvin for PC_fitvisc.
                double* temface = stackalloc double[2];
                temface[0] = tref0 + 273.15;
                temface[1] = tref1 + 273.15;
                double* ptarget = stackalloc double[2];
                // Takes the first ThetaA and ThetaB instances and their column indices, so the fit
                // results can be written into the microcut table.
                IAfamPropertyInstance thetaATempInstance =
                        assay.MicroCuts.Properties.PropertyInstancesForProperty("ThetaA").First();
                IAfamPropertyInstance thetaBTempInstance =
                    assay.MicroCuts.Properties.PropertyInstancesForProperty("ThetaB").First();
                int thetaAIndex = assay.MicroCuts.Properties.IndexOf(thetaATempInstance);
                int thetaBIndex = assay.MicroCuts.Properties.IndexOf(thetaBTempInstance);
                double[] val0 = new double[npnts];
                double[] val1 = new double[npnts];
                for (int i = 0; i < npnts; i++)
                {
                    // Microcuts up to and including _pureIndex keep their existing ThetaA and
                    // ThetaB values.
                    if (i <= _pureIndex) continue; // Does not need to re-evaluate PseudoComonents
                    // just use original value
                    float afit = (float)FEMPTY, bfit = (float)FEMPTY;
                    var theCurCut = assay.MicroCuts.Cuts[i];
                    // The spline values are exponentiated to give the two target values. The
                    // exponent is capped with Math.Min so that Math.Exp cannot overflow.
                    ptarget[0] = Math.Exp(Math.Min(viscs_spl0[i], 80.59048));
                    ptarget[1] = Math.Exp(Math.Min(viscs_spl1[i], 80.59048));
                    // PC_fitvisc writes the two fitted parameters through the float pointers. They
                    // start as FEMPTY before the call.
                    PC_fitvisc(2, 0, 101.35, mw[i], tb[i], pc[i], vc[i],
                                 2, temface, ptarget, cv[i], or[i], &afit, &bfit, af[i]);
                    // Results are written straight into the assay's microcut table, one row per
                    // microcut.
                    assay.MicroCuts[i, thetaAIndex].ValueSI = afit;
                    assay.MicroCuts[i, thetaBIndex].ValueSI = bfit;
                    val0[i] = afit; val1[i] = bfit;

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void ReEvaluateViscosityValues(IAfamAssay assay)
        {
            // Each entry is appended in the order cuts are enumerated, and then properties within
            // each cut.
            List<double> retValues = new List<double>();
            for (int i = 0; i < assay.MergedRawData.Cuts.Length; i++)
            {
                IAfamCutDescription theCutforProp = assay.MergedRawData.Cuts[i];
                var allcuts = assay.MergedRawData.ValuesForCut(theCutforProp);
                foreach (var prop in allcuts)
                {
                    var pn = prop.Key.Property.Name;
                    if (!pn.Equals("DynamicViscosity") &&
                        !pn.Equals("KinematicViscosity"))
                        continue;
                    // Skips empty or non-positive values and properties with a missing, empty or
                    // non-positive parameter, so every result comes from a usable value and
                    // reference temperature.
                    if (prop.Value.VType == AfamValueType.EmptyValue ||
                        prop.Value.ValueSI <= 0)
                        continue;
                    if (prop.Key.Parameter == null ||
                        prop.Key.Parameter.VType == AfamValueType.EmptyValue ||
                        prop.Key.Parameter.ValueSI <= 0)
                        continue;
                    double theTref = prop.Key.Parameter.ValueSI;
                    double calculateVal = FEMPTY;
                    // Back-blend assays are recomputed through RecutBackblendProperty; all others
                    // go through ReCutProperty.
                    if (assay.IsBackBlend)
                        calculateVal = RecutBackblendProperty(assay, prop.Key, theCutforProp);
                    else
                        calculateVal = ReCutProperty(assay, prop.Key, theCutforProp);
                    retValues.Add(calculateVal);
                }
            }
            // CalculatedValues is replaced rather than appended to on each call.
            CalculatedValues = retValues;
        }

        public void CallGetMicroCutViscosity(IAfamAssay assay, double tref0, double tref1,
            double[] midTTab, double[,] viscNow)
        {
            // The theta update runs first and the recalculation second, so CalculatedValues is
            // rebuilt after ThetaA and ThetaB have been rewritten.
            UpdateMicroCutViscosityWithGivenValues(assay, tref0, tref1, midTTab, viscNow);
            ReEvaluateViscosityValues(assay);
        }

        /// <summary>
        /// Populates the characteristic volume value using routine provided in PropCalculator.
        /// </summary>
        /// <param name="assay">Assay whose microcuts' characteristic volume property needs
        /// to be populated.</param>
        public void PopulateCharacteristicVolume(IAfamAssay assay)
        {
            double[] rho = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            double[] mw = GetAfamProps(assay.MicroCuts, "MolecularWeight");
            double[] tb = GetAfamProps(assay.MicroCuts, "CriticalTemperature");
            double[] pc = GetAfamProps(assay.MicroCuts, "CriticalPressure");
            double[] vc = GetAfamProps(assay.MicroCuts, "CriticalVolume");
            double[] cb = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
            double[] af = GetAfamProps(assay.MicroCuts, "Accentricity");
            double[] or = GetAfamProps(assay.MicroCuts, "OmegaSRK");
            int npnts = assay.MicroCuts.Cuts.Length;

            // If the assay has no CharacteristicVolume property, the index is -1 and nothing is
            // written.
            int charVolIndex = FindPropertyIndex(assay.MicroCuts.Properties, "CharacteristicVolume");
            if (charVolIndex > -1)
            {
                for (int i = 0; i < npnts; i++)
                {
                    // The computation runs for every microcut, including the pure components.
                    double retValue = PC_fitvchar(rho[i], af[i], mw[i], tb[i], pc[i],
                                                    cb[i], af[i]);
                    // The first microcut's result is replaced by a fixed constant instead of the
                    // PC_fitvchar result.
                    if (i == 0)
                        retValue = 0.1847;
                    assay.MicroCuts[i, charVolIndex].ValueSI = retValue;
                }
            }
        }
        #endregion
    }
}
