/*
 * Shifts an assay's micro-cut property profiles so that recutting them reproduces the measured raw
 * cut values. PrepareShifting builds or refreshes the "NonOverLappingCuts" table and a per-cut
 * centroid boiling temperature map. DoShiftingDirectFit, DoShifting and FitInputDirect take that
 * table and map as input, so PrepareShifting has to run before them. DoShifting gathers
 * temperature-ordered points, corrects them against recut values and runs an AMOS nonlinear
 * solver: either over spline points or over the existing profile. RenormalizeMissingPNA separately
 * rebalances three micro-cut columns so they sum to 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using AMOS;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// For each micro cut, rescales columns idxRenorm1 and idxRenorm2 so that together they
        /// fill what idxIn leaves of 100, keeping their ratio. If any index is negative, nothing is
        /// done. Example: cells 30, 20, 30 give a total of 70, so the two become 20*70/50 = 28 and
        /// 30*70/50 = 42.
        /// </summary>
        private void RenormalizeMissingPNA(IAfamAssay assay, int idxIn, int idxRenorm1, int idxRenorm2)
        {
            if (idxIn < 0 || idxRenorm1 < 0 || idxRenorm2 < 0)
                return;

            // A cut is left untouched when any of its three cells is null or Empty.
            for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); ++i)
            {
                if (
                    assay.MicroCuts[i, idxIn] == null || assay.MicroCuts[i, idxIn].VType == AfamValueType.Empty ||
                    assay.MicroCuts[i, idxRenorm1] == null || assay.MicroCuts[i, idxRenorm1].VType == AfamValueType.Empty ||
                    assay.MicroCuts[i, idxRenorm2] == null || assay.MicroCuts[i, idxRenorm2].VType == AfamValueType.Empty
                   )
                    continue;

                double value1 = assay.MicroCuts[i, idxIn].ValueSI;
                double value2 = assay.MicroCuts[i, idxRenorm1].ValueSI;
                double value3 = assay.MicroCuts[i, idxRenorm2].ValueSI;

                // The three columns are treated as percentages, so total is the share left for the
                // other two.
                double total = 100.0 - value1;

                // When idxIn already reaches or passes 100, it is clamped to 100 and the other two
                // are zeroed. For example, 104, 3, 2 becomes 100, 0, 0.
                if (total <= 0)
                {
                    assay.MicroCuts[i, idxIn].SetValueSI(100, false);
                    assay.MicroCuts[i, idxRenorm1].SetValueSI(0, false);
                    assay.MicroCuts[i, idxRenorm2].SetValueSI(0, false);
                    continue;
                }

                // With no positive sum there is no ratio to keep, so one is borrowed from recuts
                // of the whole assay over windows wider than this cut.
                if (value2 + value3 <= 0)
                {
                    double LTemp = assay.MicroCuts.Cuts.Cuts.ElementAt(i).LowerTemperature.ValueSI;
                    double UTemp = assay.MicroCuts.Cuts.Cuts.ElementAt(i).UpperTemperature.ValueSI;

                    IAfamPropertyInstance nonPNAProp = assay.MicroCuts.Properties.PropertyInstances.ElementAt(idxRenorm1);
                    IAfamPropertyInstance nonPNAOp = assay.MicroCuts.Properties.PropertyInstances.ElementAt(idxRenorm2);

                    double prop1 = 0, prop2 = 0;
                    // The window grows by 20 on each side per try, up to 100 on the fifth. For a
                    // cut of 200–250 the tries are 180–270, 160–290 and so on. The first window
                    // whose two Flt values have a positive sum fixes the split.
                    for (int j = 1; j <= 5; j++)
                    {
                        IAfamPropertyValue nonPNAPropValue = assay.CutProperty(nonPNAProp, LTemp - j * 20, UTemp + j * 20);
                        IAfamPropertyValue nonPNAOpValue = assay.CutProperty(nonPNAOp, LTemp - j * 20, UTemp + j * 20);

                        double propVal1 = 0;
                        // A null or non-Flt recut counts as zero, so it cannot end the search on
                        // its own.
                        if (nonPNAPropValue != null && nonPNAPropValue.VType == AfamValueType.Flt)
                            propVal1 = nonPNAPropValue.ValueSI;

                        double propVal2 = 0;
                        if (nonPNAOpValue != null && nonPNAOpValue.VType == AfamValueType.Flt)
                            propVal2 = nonPNAOpValue.ValueSI;

                        if (propVal1 + propVal2 > 0)
                        {
                            prop1 = propVal1 / (propVal1 + propVal2);
                            prop2 = propVal2 / (propVal1 + propVal2);
                            break;
                        }
                    }
                    // If no window produced a positive sum, the remaining share is split evenly
                    // between the two columns.
                    if (prop1 + prop2 > 0)
                    {
                        assay.MicroCuts[i, idxRenorm1].SetValueSI(total * prop1, false);
                        assay.MicroCuts[i, idxRenorm2].SetValueSI(total * prop2, false);
                    }
                    else
                    {
                        assay.MicroCuts[i, idxRenorm1].SetValueSI(total / 2.0, false);
                        assay.MicroCuts[i, idxRenorm2].SetValueSI(total / 2.0, false);
                    }
                    continue;
                }

                // This is the normal case: value2:value3 is kept while their sum is scaled to
                // total.
                assay.MicroCuts[i, idxRenorm1].SetValueSI(value2 * total / (value2 + value3), false);
                assay.MicroCuts[i, idxRenorm2].SetValueSI(value3 * total / (value2 + value3), false);
            }
        }

        /// <summary>
        /// merged ends up null only if the table cannot be found or created. MergedCutCBP is always
        /// a new dictionary and may come back empty. Whole crude cuts and cuts whose recut centroid
        /// is FEMPTY have no entry, and DoShifting then falls back to mid boiling temperatures for
        /// them.
        /// </summary>
        private void PrepareShifting(IAfamAssay assay, out IAfamPropertiesForCutsTable merged, out Dictionary<IAfamCutDescription, double> MergedCutCBP, bool isNonOverLapping)
        {
            merged = null;
            MergedCutCBP = new Dictionary<IAfamCutDescription, double>();
            string mergedname = "NonOverLappingCuts";
            // An existing table of this name is reused and overwritten, so repeated calls do not
            // add further tables.
            if (assay.namedRawDataCuts.ContainsKey(mergedname))
                merged = assay.namedRawDataCuts[mergedname];
            else
                merged = assay.CreatePropertiesForCutsTable(mergedname);

            if (merged == null)
                return;

            // A back blend assay takes its data from the back blend heavy stream raw table instead
            // of the merged raw data.
            if (!assay.IsBackBlend)
                merged.MergeAndOverwrite(assay.MergedRawData);
            else
                merged.MergeAndOverwrite(assay.BackBlend.HeavyStreamRaw);
            // Overlapping cuts are removed only for an assay that is not a back blend, even when
            // isNonOverLapping is set.
            if (isNonOverLapping)
                if (!assay.IsBackBlend)
                    RemoveOverlappingCuts(merged);

            if (merged == null || merged.Cuts.Cuts.Count() == 0)
                return;

            // MergedCutCBP - the assay average boiling temperature of the cut
            IAfamPropertyInstance parmCBT = assay.CreatePropertyInstance("CentroidBoilTemp");
            for (int i = 0; i < merged.Cuts.Cuts.Count(); ++i)
            {
                IAfamCutDescription Cut = merged.Cuts.Cuts.ElementAt(i);

                if (IsWholeCrudeForTheCut(Cut))
                {
                    // whole crude cuts are skipped
                }
                else
                {
                    double val = ReCutProperty(assay, parmCBT, Cut);
                    // The ContainsKey check keeps the first centroid when a cut appears twice.
                    if (val != FEMPTY && !MergedCutCBP.ContainsKey(Cut))
                        MergedCutCBP.Add(Cut, val);
                }
            }
        }

        /// <summary>
        /// Returns true only when the property is present in merged, its index is valid and more
        /// than 40 usable points exist; FitInputDirect has then written the micro-cut column. A
        /// false result means nothing was written. The x values collected here are cut upper
        /// temperatures, not centroids.
        /// </summary>
        private bool DoShiftingDirectFit(IAfamAssay assay, string propName, IAfamPropertiesForCutsTable merged, Dictionary<IAfamCutDescription, double> MergedCutCBP)
        {
            IEnumerable<IAfamPropertyInstance> parmIn = merged.Properties.PropertyInstancesForProperty(propName);
            if (parmIn.Any())
            {
                IAfamPropertyInstance Prop = parmIn.First();
                int PropIdx = merged.Properties.IndexOf(Prop);
                if (PropIdx < 0) return false;

                List<double> CutCBT = new List<double>();
                List<double> CutProp = new List<double>();

                for (int cutInd = 0; cutInd < merged.Cuts.Cuts.Count(); ++cutInd)
                {
                    IAfamCutDescription Cut = merged.Cuts.Cuts.ElementAt(cutInd);
                    // A cut spanning exactly IBP to FBP covers the whole range and gives no point.
                    if (Cut != null && Cut.UpperTemperature.VType == AfamValueType.Flt && Cut.UpperTemperature.ValueSI == FBP
                        && Cut.LowerTemperature.VType == AfamValueType.Flt && Cut.LowerTemperature.ValueSI == IBP)
                        continue;

                    // Cells that are null, Empty or FEMPTY are skipped, so the two lists stay
                    // index-aligned.
                    if (merged[cutInd, PropIdx] == null || merged[cutInd, PropIdx].VType == AfamValueType.Empty || merged[cutInd, PropIdx].ValueSI == FEMPTY)
                        continue;

                    double val = Cut.UpperTemperature.ValueSI;
                    CutCBT.Add(val);

                    CutProp.Add(merged[cutInd, PropIdx].ValueSI);
                }

                // At least 41 points are needed; 40 or fewer leave the fit to the caller's other
                // path.
                if (CutProp.Count() <= 40)
                    return false;

                FitInputDirect(assay, merged, CutCBT, CutProp, propName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the points into stack buffers and evaluates Simple_spline at each micro cut's
        /// upper temperature. The results go into the micro-cut column for propName. If that
        /// property instance does not exist it is created, with its parameter set to 20 when it has
        /// one.
        /// </summary>
        private unsafe static void FitInputDirect(IAfamAssay assay, IAfamPropertiesForCutsTable table, List<double> CutCBT, List<double> CutProp, string propName)
        {
            // define arrays
            int valueCount = CutCBT.Count;
            int cutsCount = assay.MicroCuts.Cuts.Cuts.Count();
            double* x = stackalloc double[valueCount];
            int i = 0;
            foreach (double d in CutCBT)
            {
                x[i++] = d;
            }

            // xnew follows micro-cut order, so ynew[i] belongs to micro cut i when the values are
            // written back.
            double* xnew = stackalloc double[cutsCount];
            i = 0;
            foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
            {
                xnew[i++] = cut.UpperTemperature.ValueSI;
            }

            double* y = stackalloc double[valueCount];
            i = 0;
            foreach (double d in CutProp)
            {
                y[i++] = d;
            }

            double* ynew = stackalloc double[cutsCount];
            // Simple_spline receives the valueCount raw points in x and y and fills ynew at the
            // cutsCount positions in xnew.
            Simple_spline(valueCount, x, y, cutsCount, xnew, ynew);

            int internalId = -1;
            // find property
            IAfamPropertyInstance property = null;

            IEnumerable<IAfamPropertyInstance> parmIn = assay.MicroCuts.Properties.PropertyInstancesForProperty(propName);
            if (parmIn.Any())
                property = parmIn.First();
            else
            {
                property = assay.MicroCuts.Properties.CreatePropertyInstance(propName);
                if (property.Parameter != null)
                    property.Parameter.ValueSI = 20;
            }

            int propIdx = assay.MicroCuts.Properties.IndexOf(property);
            // Only an index above zero is accepted. Otherwise internalId stays -1 and no value is
            // written.
            if (propIdx > 0)
                internalId = propIdx;

            // save calculated values
            if (internalId >= 0)
            {
                i = 0;
                // Each micro cut's cell is fetched or created through CreateAt, and i walks
                // alongside ci through ynew.
                for (int ci = 0; ci < assay.MicroCuts.Cuts.Cuts.Count(); ++ci)
                {
                    IAfamPropertyValue valProp = assay.MicroCuts.CreateAt(ci, internalId);
                    valProp.SetValueSI(ynew[i++], false);
                }
            }
        }

        /// <summary>
        /// Fits one property's micro-cut profile to the raw cut data. First it gathers
        /// temperature-ordered points from merged and from the raw cuts, dropping points closer
        /// than 15 to one already taken. It then derives raw/recut correction factors and checks
        /// contaminants for a residue spike. Finally it solves with FitShiftPointNLA over the
        /// points, or with FitShiftProfNLA over the existing profile, and extrapolates. Early
        /// returns skip the extrapolation.
        /// </summary>
        private void DoShifting(IAfamAssay assay, string propName, IAfamPropertiesForCutsTable merged, Dictionary<IAfamCutDescription, double> MergedCutCBP)
        {
            if (merged == null)
                return;

            // Nothing is done unless the property exists in the merged raw data.
            IEnumerable<IAfamPropertyInstance> parmIn = assay.MergedRawData.Properties.PropertyInstancesForProperty(propName);
            if (!parmIn.Any())
                return;

            // get temperature as X axis
            IAfamUnitValue tempC = _unitTable.FindDimension("Temperature").FindValue("C");

            // counters
            int numCuts = 0;
            int calcCuts = 0;

            // data lists
            List<double> Cutpro = new List<double>();
            List<double> CutCBT = new List<double>();
            List<double> CutLowTSI = new List<double>();
            List<double> CutUpTSI = new List<double>();
            List<double> CutPropNoExt = new List<double>();
            List<double> NotRecutCutCBT = new List<double>();
            List<double> NotRecutCutpro = new List<double>();

            IAfamPropertyInstance parm = parmIn.First();
            // Properties in the Contaminants group, apart from ConradsonCarbonByWt, get the spike
            // check and the gamma profile path.
            bool isContaminant = parm.Property.GroupName == "Contaminants" && parm.Property.Name != "ConradsonCarbonByWt";
            // PNA properties are recognised only by these substrings in propName, and their
            // missing cells are derived from the other cuts.
            bool isPNAProperty = propName.Contains("ParaffinsBy") || propName.Contains("NaphthenesBy") || propName.Contains("AromBy");

            // overall T limits
            double CutBPMin = FBP;
            // The limits start inverted, FBP for the minimum and IBP for the maximum, so the first
            // accepted point sets both.
            double CutBPMax = IBP;

            // collect the non-overlapping cuts sorted by boiling temperature
            foreach (IAfamCutDescription cut in merged.Cuts.Cuts)
            {
                if (IsWholeCrudeForTheCut(cut))
                    continue;

                // The mid boiling temperature is the default; the centroid recorded by
                // PrepareShifting replaces it when present.
                double CBT = GetMidBoilingTemp(tempC, cut, assay);
                if (MergedCutCBP.ContainsKey(cut) && MergedCutCBP[cut] != FEMPTY)
                    CBT = MergedCutCBP[cut];

                IAfamPropertyValue value = merged[cut, parm];
                double val = FEMPTY;
                if (value != null && value.VType != AfamValueType.Empty)
                {
                    val = value.ValueSI;
                }
                else if (isPNAProperty)
                {
                    // PNA may not be given for all cuts, calculate from the others
                    if (propName.Contains("Vol"))
                        val = CalulatePNARawInput(assay, merged, cut, propName, false);
                    else
                        val = CalulatePNARawInput(assay, merged, cut, propName, true);
                }

                if (val == FEMPTY)
                    continue;

                // Insertion into the list kept sorted by CBT. The scan stops at the first point at
                // or above CBT, and because the list is sorted that point or its predecessor is
                // the nearest. Example: with points 200 and 260, a CBT of 230 is 30 from each and
                // is inserted at index 1, while 250 is only 10 from 260 and is dropped.
                double CBTDist = 1000.0;
                int cbti = 0;
                for (; cbti < CutCBT.Count; cbti++)
                {
                    CBTDist = Math.Min(CBTDist, Math.Abs(CBT - CutCBT[cbti]));
                    if (CBT <= CutCBT[cbti])
                        break;
                }

                if (CBTDist >= 15)
                {
                    CutCBT.Insert(cbti, CBT);
                    Cutpro.Insert(cbti, val);
                    CutLowTSI.Insert(cbti, cut.LowerTemperature.ValueSI);
                    CutUpTSI.Insert(cbti, cut.UpperTemperature.ValueSI);

                    numCuts++;
                    CutBPMin = Math.Min(CutBPMin, CBT);
                    CutBPMax = Math.Max(CutBPMax, CBT);
                }
            }

            // An ABML object that is not yet initialized is initialized here, and wasInitialized
            // makes sure it is uninitialized again after the raw-cut pass.
            bool wasInitialized = false;
            bool canUseABML = false;
            if (myABML != null)
            {
                canUseABML = myABML.ABML_IsInitialized();

                if (!canUseABML)
                {
                    myABML.ABML_Initialization();
                    wasInitialized = true;
                }
            }

            double lowerLimit = parm.Property.LowerLimit;
            double upperLimit = parm.Property.UpperLimit;

            // multiplicative correction unless the property may be negative
            bool multiply = true;
            // A negative lower limit switches the corrections from ratios to differences. A lower
            // limit of FEMPTY counts as no limit.
            if (lowerLimit != FEMPTY && lowerLimit < 0)
                multiply = false;

            // The sums cover only cuts that have both a raw and a recut value. The min/max entries
            // keep the raw and recut values at the lowest and highest centroid seen.
            int awCutCount = 0;
            double rawPropSum = 0.0;
            double recutPropSum = 0.0;
            double minCBP = FBP;
            double maxCBP = IBP;
            double rawAtMinCBP = 0.0;
            double recutAtMinCBP = 0.0;
            double rawAtMaxCBP = 0.0;
            double recutAtMaxCBP = 0.0;

            IAfamPropertyInstance parmCBT = assay.CreatePropertyInstance("CentroidBoilTemp");

            bool useWholeCrude = false;

            // The second pass covers every merged raw cut, including overlapping ones. A whole
            // crude cut is used only when the bulk option of the property is Shift.
            for (int ci = 0; ci < assay.MergedRawData.Cuts.Length; ci++)
            {
                IAfamCutDescription cut = assay.MergedRawData.Cuts[ci];
                IAfamPropertyValue value = assay.MergedRawData[cut, parm];

                if (IsWholeCrude(cut))
                {
                    if (assay.PropertyBulkOptions.GetPropertyOption(parm.Property.Name) != BulkOption.Shift)
                        continue;

                    useWholeCrude = true;
                }

                double val = FEMPTY;
                if (value != null && value.VType != AfamValueType.Empty)
                {
                    val = value.ValueSI;
                }
                else if (isPNAProperty)
                {
                    if (propName.Contains("Vol"))
                        val = CalulatePNARawInput(assay, merged, cut, propName, false);
                    else
                        val = CalulatePNARawInput(assay, merged, cut, propName, true);
                }

                if (val == FEMPTY) // no raw data for this cut
                    continue;

                calcCuts++;

                double recutVal = ReCutProperty(assay, parm, cut);

                double CBT = GetMidBoilingTemp(tempC, cut, assay);
                double centroid = ReCutProperty(assay, parmCBT, cut);
                if (centroid != FEMPTY)
                    CBT = centroid;

                // These three lists get one entry per raw cut that has a value, even when its
                // recut is FEMPTY, so they share indices with CalculatedValues and with the
                // solver's lists.
                CutPropNoExt.Add(recutVal);
                NotRecutCutpro.Add(val);
                NotRecutCutCBT.Add(CBT);

                // Without a recut value the cut cannot enter the averages or the end-point
                // factors.
                if (recutVal == FEMPTY)
                    continue;

                awCutCount++;
                recutPropSum += recutVal;
                rawPropSum += val;

                if (CBT < minCBP)
                {
                    minCBP = CBT;
                    recutAtMinCBP = recutVal;
                    rawAtMinCBP = val;
                }

                if (CBT > maxCBP)
                {
                    maxCBP = CBT;
                    recutAtMaxCBP = recutVal;
                    rawAtMaxCBP = val;
                }

                // Lowering both bounds by 0.1 means a raw cut covers an existing point when it
                // starts no later than that point's cut and ends at least 0.1 beyond its upper
                // temperature. Such a point forces CBTDist to 0, so the raw cut is not added.
                double oldLower = cut.LowerTemperature.ValueSI - 0.1;
                double oldUpper = cut.UpperTemperature.ValueSI - 0.1;

                double CBTDist = 1000.0;
                int insertAt = -1;
                // Unlike the first pass, all points are scanned. insertAt is the first point at or
                // above CBT, or the end of the list.
                for (int k = 0; k < CutCBT.Count; k++)
                {
                    CBTDist = Math.Min(CBTDist, Math.Abs(CBT - CutCBT[k]));

                    if (insertAt == -1 && CBT <= CutCBT[k])
                        insertAt = k;

                    // a cut that covers an existing point is not added
                    if (oldLower <= CutLowTSI[k] && oldUpper >= CutUpTSI[k])
                        CBTDist = 0;
                }

                if (insertAt == -1)
                    insertAt = CutCBT.Count;

                if (CBTDist >= 15.0)
                {
                    CutCBT.Insert(insertAt, CBT);
                    Cutpro.Insert(insertAt, val);
                    CutLowTSI.Insert(insertAt, cut.LowerTemperature.ValueSI);
                    CutUpTSI.Insert(insertAt, cut.UpperTemperature.ValueSI);

                    numCuts++;
                    CutBPMin = Math.Min(CutBPMin, CBT);
                    CutBPMax = Math.Max(CutBPMax, CBT);
                }
            }

            // CalculatedValues starts as the recut values and is read after the solves, indexed
            // like NotRecutCutpro. The solver classes are given this wrapper instance.
            CalculatedValues = CutPropNoExt;

            // check for a spike in the last (residue) cut of contaminants
            bool processProfile = false;
            double valSpikeProp = 0.0;
            // Looks for a residue spike: the second largest value is under 10% of the largest, and
            // the last point equals the largest within 0.01%. In addition, the last cut must
            // adjoin the previous one within 1 and end at FBP. If so, an extra point is inserted
            // just inside the last cut (lower temperature + 5, width 10) carrying the previous
            // point's value. Example: cuts ending at 540, then 540–FBP, give a point at 545.
            if (isContaminant && numCuts > 1)
            {
                double maxProp = 0.0;
                double secondProp = 0.0;
                double pt = 0.0;
                for (int k = 0; k < Cutpro.Count; k++)
                {
                    pt = Cutpro[k];
                    if (pt > maxProp)
                    {
                        secondProp = Math.Max(maxProp, secondProp);
                        maxProp = pt;
                    }
                    else
                    {
                        secondProp = Math.Max(pt, secondProp);
                    }
                }

                int last = Cutpro.Count - 1;
                if (secondProp < 0.1 * maxProp && Math.Abs(maxProp - pt) < 0.0001 * maxProp &&
                    Math.Abs(CutUpTSI[last - 1] - CutLowTSI[last]) < 1.0 && CutUpTSI[last] == FBP)
                {
                    double newPoint = CutLowTSI[last];
                    CutCBT.Insert(last, newPoint + 5);
                    Cutpro.Insert(last, Cutpro[last - 1]);
                    CutLowTSI.Insert(last, newPoint);
                    CutUpTSI.Insert(last, newPoint + 10);

                    numCuts++;

                    processProfile = true;
                    valSpikeProp = maxProp;
                }
            }

            if (wasInitialized && myABML != null)
            {
                myABML.ABML_Uninitialization();
            }

            // With no cut having both values, only contaminants that have raw values go on; every
            // other property stops here.
            if (awCutCount == 0)
            {
                if (NotRecutCutpro.Count == 0 || !isContaminant)
                    return;
            }
            else
            {
                // take the average
                rawPropSum /= awCutCount;
                recutPropSum /= awCutCount;
            }

            double corrFactor;
            double corrFactorLow;
            double corrFactorHigh;
            // Multiplicative factors are raw/recut, and a zero recut leaves the factor at 1.
            // Example: raw average 2.0 against recut average 1.6 gives 1.25. Additive factors are
            // raw minus recut.
            if (multiply)
            {
                corrFactor = 1.0;
                corrFactorLow = 1.0;
                corrFactorHigh = 1.0;
                if (recutPropSum != 0)
                    corrFactor = rawPropSum / recutPropSum;
                if (recutAtMinCBP != 0)
                    corrFactorLow = rawAtMinCBP / recutAtMinCBP;
                if (recutAtMaxCBP != 0)
                    corrFactorHigh = rawAtMaxCBP / recutAtMaxCBP;
            }
            else
            {
                corrFactor = rawPropSum - recutPropSum;
                corrFactorLow = rawAtMinCBP - recutAtMinCBP;
                corrFactorHigh = rawAtMaxCBP - recutAtMaxCBP;
            }

            // The point fit needs at least 3 points spanning more than 100, or 20 for PNA
            // properties. PNA properties always use it, and WaxContent needs only one point.
            double minCutBPDiffForSpline = 100.0;
            if (isPNAProperty)
                minCutBPDiffForSpline = 20.0;

            bool runShift = false;
            if (numCuts >= 3 && CutBPMax > CutBPMin + minCutBPDiffForSpline)
                runShift = true;

            if (isPNAProperty)
                runShift = true;

            if (propName.Contains("WaxContent") && numCuts >= 1)
                runShift = true;

            // for wholecrude, we should check if we have calculated empty cuts
            if (useWholeCrude && !CheckForCutInput(merged, parm))
                return;

            if (runShift)
            {
                // Builds a new point list in temperature order from full-range recuts lying
                // outside the measured span, corrected by the low or high end factor. The measured
                // points are placed once the full-range centroids pass CutBPMin.
                if (AddShiftPoints)
                {
                    // extend the spline points outside the measured range
                    List<IAfamCutDescription> fullRangeCuts = AddFullRangeCuts(assay);
                    List<double> shiftProp = new List<double>();
                    List<double> shiftCBT = new List<double>();
                    bool inputAdded = false;
                    double lastCBT = IBP;

                    for (int k = 0; k < fullRangeCuts.Count; k++)
                    {
                        IAfamCutDescription cut = fullRangeCuts[k];
                        double CBT = GetMidBoilingTemp(tempC, cut, assay);
                        double centroid = ReCutProperty(assay, parmCBT, cut);
                        if (centroid != FEMPTY)
                            CBT = centroid;

                        double val = ReCutProperty(assay, parm, cut);

                        // The measured points go in before the first full-range cut above
                        // CutBPMin, and lastCBT then becomes the highest measured temperature.
                        if (CBT > CutBPMin && !inputAdded)
                        {
                            for (int m = 0; m < CutCBT.Count; m++)
                            {
                                shiftCBT.Add(CutCBT[m]);
                                shiftProp.Add(Cutpro[m]);
                                lastCBT = Math.Max(lastCBT, CutCBT[m]);
                            }
                            inputAdded = true;
                        }

                        // Full-range points are kept only more than 50 outside the measured span
                        // and at least 50 past the last point added. Example: measured 200–400 and
                        // lastCBT 400, so a cut at 440 is skipped while one at 460 is kept.
                        if (CBT >= CutBPMin - 50 && CBT <= CutBPMax + 50)
                            continue;

                        if (CBT < lastCBT + 50)
                            continue;

                        // NaN values, FEMPTY values and values not strictly inside the property
                        // limits are dropped.
                        if (val == FEMPTY || double.IsNaN(val) || val <= lowerLimit || val >= upperLimit)
                            continue;

                        if (CBT > CutBPMax)
                            corrFactor = corrFactorHigh;
                        else
                            corrFactor = corrFactorLow;

                        // StdLiquidDensity points below the measured range keep their recut value;
                        // all other extra points are corrected and capped at the upper limit.
                        if (CBT > CutBPMax || parm.Property.Name != "StdLiquidDensity")
                        {
                            if (multiply)
                            {
                                val *= corrFactor;
                                val = Math.Min(val, upperLimit);
                            }
                            else
                            {
                                val += corrFactor;
                                val = Math.Min(val, upperLimit);
                            }

                            // For MercaptanSulfurByWt the corrected value is replaced by 10% of
                            // the previously added point.
                            if (parm.Property.Name == "MercaptanSulfurByWt" && shiftProp.Count > 0)
                                val = shiftProp.Last() * 0.1;
                        }

                        shiftCBT.Add(CBT);
                        shiftProp.Add(val);
                        lastCBT = CBT;
                    }

                    // WaxContent and TotalAcidNumber get an extra zero point at the assay's final
                    // boiling point.
                    if (parm.Property.Name == "WaxContent" && shiftProp.Count > 0)
                    {
                        shiftCBT.Add(assay.FinalBoilingPoint.ValueSI);
                        shiftProp.Add(0);
                    }

                    if (parm.Property.Name == "TotalAcidNumber" && shiftProp.Count > 0)
                    {
                        shiftCBT.Add(assay.FinalBoilingPoint.ValueSI);
                        shiftProp.Add(0);
                    }

                    // If no full-range centroid passed CutBPMin, the measured points are appended
                    // at the end.
                    if (!inputAdded)
                    {
                        for (int m = 0; m < CutCBT.Count; m++)
                        {
                            shiftCBT.Add(CutCBT[m]);
                            shiftProp.Add(Cutpro[m]);
                        }
                    }

                    CutCBT = shiftCBT;
                    Cutpro = shiftProp;
                }

                IAMOSNonLinearEquationSolverFactory eqSolverFactory = null;
                IAMOSMessagesHandler msgOutput = null;

                StartNl2sol(out eqSolverFactory, out msgOutput);
                // Without a solver factory the method returns before extrapolating.
                if (eqSolverFactory == null) return;

                int spikeIdx = -1;
                if (processProfile)
                {
                    // spikeIdx ends at the last raw value within 0.1% of the spike. If none
                    // matches, spike handling is dropped.
                    for (int k = 0; k < NotRecutCutpro.Count; ++k)
                        if (Math.Abs(NotRecutCutpro[k] - valSpikeProp) < 0.001 * valSpikeProp)
                            spikeIdx = k;
                    if (spikeIdx < 0)
                        processProfile = false;
                }

                AMOSretcode solveret = AMOSretcode.Success;

                FitShiftPointNLA eqn = null;
                // repeat the fit until the spike value is matched
                for (int k = 0; k < 5; ++k)
                {
                    eqn = new FitShiftPointNLA(this, assay, propName, parm, CutCBT, Cutpro, NotRecutCutpro, processProfile, msgOutput);

                    IAMOSNonLinearEquationSolver solver;
                    eqSolverFactory.CreateSolver(eqn, msgOutput, out solver);

                    eqn.SetSolver(solver);

                    int solvenumits;
                    solveret = solver.SolveStep(AMOSSolverDirective.Start, out solvenumits);
                    // SolveStep is repeated while it returns Continue, and the last return code is
                    // kept for the check below.
                    while (solveret == AMOSretcode.Continue)
                    {
                        solveret = solver.SolveStep(AMOSSolverDirective.Continue, out solvenumits);
                    }
                    (solver as IDisposable).Dispose();

                    if (!processProfile || CalculatedValues[spikeIdx] <= 0.0)
                        break;

                    if (Math.Abs(CalculatedValues[spikeIdx] - valSpikeProp) <= 0.01 * valSpikeProp)
                        break;

                    NotRecutCutpro[spikeIdx] *= valSpikeProp / CalculatedValues[spikeIdx];
                    Cutpro[Cutpro.Count - 1] *= valSpikeProp / CalculatedValues[spikeIdx];
                }
                (eqSolverFactory as IDisposable).Dispose();

                // A failed solve is only reported; the values are still used and extrapolation
                // still runs.
                if (solveret != AMOSretcode.Success)
                    msgOutput.WriteToOutputDevice(string.Format(" DoShift {0}: failed to convrge\n", propName));
                // The table lists the points with their final values first, then each raw cut with
                // its initial and final calculated values.
                if (eqn.calcList0 != null)
                {
                    msgOutput.WriteToOutputDevice("\n  MidT     Spec Value      Init Calc     Final Calc\n");
                    for (int k = 0; k < CutCBT.Count; ++k)
                    {
                        msgOutput.WriteToOutputDevice(string.Format("{0,8:F} {1,14} {2,14:E} {3,14:E}\n", CutCBT[k], "Spline Point",
                            Cutpro[k], eqn.valsArr[k]));
                    }

                    for (int k = 0; k < NotRecutCutCBT.Count; ++k)
                    {
                        msgOutput.WriteToOutputDevice(string.Format("{0,8:F} {1,14:E} {2,14:E} {3,14:E}\n", NotRecutCutCBT[k],
                            NotRecutCutpro[k], eqn.calcList0[k], CalculatedValues[k]));
                    }
                }

                msgOutput.FlushOutputDevice();
            }
            else
            {
                // fit the existing profile to the raw input
                GammaGenInfo gamma_info = null;

                // PropCArray holds the current micro-cut profile of the property. A null result
                // ends the method.
                double[] PropCArray = GetAfamPropsInC(assay.MicroCuts, parm.Property.Name);

                if (PropCArray == null) return;

                // if this property starts off at zero, a new profile has to be generated
                bool shouldReplace = true;
                // shouldReplace stays true only when every value is FEMPTY or zero.
                for (int k = 0; k < PropCArray.Length; k++)
                    if (PropCArray[k] != FEMPTY && PropCArray[k] != 0) shouldReplace = false;

                // Contaminants get gamma parameters. An all-empty profile is regenerated with Mult
                // 0.01 and written to the micro cuts, and Mult is then scaled by raw sum over
                // calculated sum, counting only cuts with a calculated value. Example: raw 12
                // against calculated 3 turns 0.01 into 0.04.
                if (isContaminant)
                {
                    GetGammaInfo(assay, parm, out gamma_info);
                    if (shouldReplace)
                    {
                        gamma_info.Mult = 0.01;

                        List<double> PropList;
                        GenGammaProf(assay, parm, gamma_info, out PropList);

                        CallPutMicroCutProperty(assay, PropList, propName);
                        // Mismatched list lengths would break the index pairing, so the method
                        // stops.
                        if (NotRecutCutpro.Count != CalculatedValues.Count) return;

                        double CutPropTotal = 0.0;
                        double propTotal = 0.0;
                        for (int k = 0; k < NotRecutCutpro.Count; k++)
                        {
                            if (CalculatedValues[k] != FEMPTY && !double.IsNaN(CalculatedValues[k]))
                            {
                                CutPropTotal += CalculatedValues[k];
                                propTotal += NotRecutCutpro[k];
                            }
                        }
                        if (CutPropTotal == 0)
                            return;

                        gamma_info.Mult *= propTotal / CutPropTotal;
                    }
                    else
                        gamma_info.Mult *= corrFactor;
                }
                else
                {
                    // Other properties with an all-empty profile have nothing to fit and stop
                    // here. The profile is then read again.
                    if (shouldReplace)
                        return;
                    PropCArray = GetAfamPropsInC(assay.MicroCuts, parm.Property.Name);
                }

                IAMOSNonLinearEquationSolverFactory eqSolverFactory = null;
                IAMOSMessagesHandler msgOutput = null;

                StartNl2sol(out eqSolverFactory, out msgOutput);
                if (eqSolverFactory == null) return;

                FitShiftProfNLA eqn;
                // If the equation object cannot be built, the factory is disposed and the method
                // returns without extrapolating.
                try
                {
                    if (gamma_info != null)
                        eqn = new FitShiftProfNLA(this, assay, propName, parm, gamma_info, NotRecutCutpro, msgOutput);
                    else
                        eqn = new FitShiftProfNLA(this, assay, propName, parm, PropCArray, NotRecutCutpro, msgOutput);
                }
                catch (Exception)
                {
                    (eqSolverFactory as IDisposable).Dispose();
                    return;
                }

                IAMOSNonLinearEquationSolver solver;
                eqSolverFactory.CreateSolver(eqn, msgOutput, out solver);

                eqn.SetSolver(solver);

                int solvenumits;
                AMOSretcode solveret = solver.SolveStep(AMOSSolverDirective.Start, out solvenumits);
                while (solveret == AMOSretcode.Continue)
                {
                    solveret = solver.SolveStep(AMOSSolverDirective.Continue, out solvenumits);
                }

                (solver as IDisposable).Dispose();
                (eqSolverFactory as IDisposable).Dispose();

                if (solveret != AMOSretcode.Success)
                    msgOutput.WriteToOutputDevice(string.Format(" DoShift {0}: failed to convrge\n", propName));
                if (eqn.calcList0 != null)
                {
                    msgOutput.WriteToOutputDevice("\n  MidT     Spec Value      Init Calc     Final Calc      Fit Param\n");
                    for (int k = 0; k < NotRecutCutCBT.Count; ++k)
                    {
                        msgOutput.WriteToOutputDevice(string.Format("{0,8:F} {1,14:E} {2,14:E} {3,14:E}\n", NotRecutCutCBT[k],
                            NotRecutCutpro[k], eqn.calcList0[k], CalculatedValues[k]));
                    }
                }
                msgOutput.FlushOutputDevice();
            }

            // Runs after either fit branch; every early return above skips it.
            FillExtrapolationInMicroCuts(assay, propName);
        }
    }
}
