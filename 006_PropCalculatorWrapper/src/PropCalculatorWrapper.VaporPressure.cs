/*
 * Fills the assay's micro-cut property columns for user formula properties and for the vapor
 * pressures RVP and TVP, and builds a default RVP curve when no micro-cut RVP values exist. Vapor
 * pressure is fitted as lnP = r + r1/T from positive measured values at their cut upper
 * temperatures. When the data cannot support a fit, each cut instead takes its recut value through
 * CalculateMicroCutPropertyFromReCut. Measured values come from NonoverlapMergedRawData or
 * MergedRawData, and results are written into assay.MicroCuts, so a micro-cut property instance
 * must exist before its column index is used. FEMPTY marks a missing number throughout, and
 * shifting steps afterwards move the micro-cut values toward the inputs.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BelneLia.TorroRex.Infrastructure;

    /// <summary>
    /// Wraps PropertyCalculator functions
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region Function Section

        #region Calculation Submodel

        /// <summary>
        /// Writes one micro-cut cell with the recut value of the property over that cut, and
        /// returns without writing if either index is negative. A cell is always created: FEMPTY is
        /// stored when the recut gives FEMPTY, infinity or NaN, so a bad recut never leaves an
        /// earlier value in place.
        /// </summary>
        private void CalculateMicroCutPropertyFromReCut(IAfamAssay assay, int CutIdx, int PropIdx)
        {
            if (PropIdx < 0 || CutIdx < 0)
                return;
            double PropVal = FEMPTY;
            IAfamPropertyInstance prop = assay.MicroCuts.Properties.PropertyInstances.ElementAt(PropIdx);
            IAfamCutDescription cut = assay.MicroCuts.Cuts.Cuts.ElementAt(CutIdx);
            double reCutValue = FEMPTY;
            reCutValue = ReCutProperty(assay, prop, cut);
            if (reCutValue != FEMPTY && !double.IsInfinity(reCutValue) && !double.IsNaN(reCutValue))
                PropVal = reCutValue;
            IAfamPropertyValue val = assay.MicroCuts.CreateAt(CutIdx, PropIdx);
            val.SetValueSI(PropVal, false);
        }

        #endregion

        #region Populate Properties Section
        /// <summary>
        /// Runs two passes over the distinct formula property names found in the merged raw data.
        /// The first pass seeds micro-cut values by matching and filters the user property. The
        /// second pass is skipped when there are no formula properties or the assay is a back
        /// blend; otherwise it prepares one shift table shared by every property and shifts each
        /// one.
        /// </summary>
        private void PopulateUserDefinedProperty(IAfamAssay assay, bool byWt = true)
        {
            IEnumerable<IAfamPropertyInstance> propInstances = assay.MergedRawData.Properties.PropertyInstances;
            // Loop through input data and find formula properties
            List<string> userFormulaProps = new List<string>();
            foreach (var pInstances in propInstances)
            {
                // Names are de-duplicated so that a property with several instances in the raw
                // data is populated only once.
                if (pInstances.Property != null && pInstances.Property.IsFormula && !userFormulaProps.Contains(pInstances.Property.Name))
                    userFormulaProps.Add(pInstances.Property.Name);
            }

            for (int p = 0; p < userFormulaProps.Count(); p++)
            {
                string pName = userFormulaProps[p];

                // Each input cut carries a measured value, and its centroid boiling temperature is
                // found by recutting. boilTemp and limits therefore stay aligned by position when
                // they are passed to PopulateMicroCutPropertyWithGivenValues.
                Dictionary<IAfamCutDescription, double> propValues = GetInputSummaryDataWithCutInfo(assay, pName);
                List<double> boilTemp = new List<double>();
                double[] limits = new double[propValues.Count()];
                int camCutCounts = 0;
                for (int i = 0; i < propValues.Count(); i++)
                {
                    IAfamCutDescription range = propValues.ElementAt(i).Key;
                    IAfamPropertyInstance centroid = assay.CreatePropertyInstance("CentroidBoilTemp");
                    double rBoilTemp = ReCutProperty(assay, centroid, range);
                    boilTemp.Add(rBoilTemp);
                    double rlimit = propValues.ElementAt(i).Value;
                    limits[i] = rlimit;
                    // Only cuts that are not whole crude count toward the three needed for
                    // matching. For example, whole crude plus two narrow cuts gives camCutCounts
                    // 2, so micro cuts are not seeded here and the values come from shifting
                    // alone.
                    if (!IsWholeCrude(range))
                        camCutCounts++;
                }

                if (camCutCounts >= 3)   // Shift method change to matching, keep propValues the same.
                {
                    PopulateMicroCutPropertyWithGivenValues(assay, boilTemp, limits, pName, true);
                }

                // Done populating micro cut property values, now clean up the input raw data
                IEnumerable<IAfamPropertyInstance> setTemps = assay.MicroCuts.Properties.PropertyInstancesForProperty(pName);
                // The micro-cut instance exists only if it was created by the matching step or
                // earlier; otherwise there is nothing to filter.
                if (setTemps != null && setTemps.Any())
                {
                    IAfamPropertyInstance propInstance = assay.MicroCuts.Properties.PropertyInstancesForProperty(pName).First();
                    if (propInstance != null)
                        FilterUserProps(assay, propInstance, false);
                }
            }

            // DMCommon 992873 Fixed shifting on calculation path where we have just distillation data

            //DMCOMMON 995131 fixed shifting when no more microcut generation
            //the only generation only have distillation, we do not have shifting member for the distillation
            //so we could not continue with shifting
            if (userFormulaProps.Count() < 1)
                return;

            // for backout blend, user properties use direct fit mechanism.
            if (assay.IsBackBlend)
                return;

            // PureUserProps runs before PrepareShifting, so the shift table is built from the
            // state it leaves behind.
            PureUserProps(assay);

            IAfamPropertiesForCutsTable shiftTable = null;
            Dictionary<IAfamCutDescription, double> PropValues = new Dictionary<IAfamCutDescription, double>();
            // The shift table and cut values are prepared once, outside the loop. They are reused
            // for every property under the Normal method and as the fallback under the other
            // method.
            PrepareShifting(assay, out shiftTable, out PropValues, false);
            foreach (string pName in userFormulaProps)
            {
                IEnumerable<IAfamPropertyInstance> mergedTemps = assay.MergedRawData.Properties.PropertyInstancesForProperty(pName);
                if (mergedTemps.Any())
                {
                    IAfamPropertyInstance propInstance = mergedTemps.First();
                    if (propInstance != null)
                    {
                        if (assay.AdvSetting.ShiftingMethod == AfamShiftingMethod.Normal)
                            DoShifting(assay, pName, shiftTable, PropValues);
                        else
                        {
                            // Any other shifting method first tries matching against the input.
                            // When no light table can be prepared or the match reports failure,
                            // the property falls back to the normal shift so it is still adjusted.
                            IAfamPropertiesForCutsTable withMatchingValues = PrepareShiftingLight(assay, propInstance, false);
                            if (withMatchingValues == null || !DoShiftMatchInput(assay, propInstance, withMatchingValues, byWt))
                            {
                                DoShifting(assay, pName, shiftTable, PropValues);
                            }
                        }
                    }
                }
            }
        }
        /*RVP_TVP*/
        private void PopulateRVP(IAfamAssay assay, out bool IsMoreThan2Input)
        {
            IsMoreThan2Input = false;
            // RVP and TVP differ only in the property name passed on; the out flag is set by
            // PopulateVaporPressure.
            PopulateVaporPressure(assay, "RVP", out IsMoreThan2Input);
        }
        /*RVP_TVP*/
        private void PopulateTVP(IAfamAssay assay, out bool IsMoreThan2Input)
        {
            IsMoreThan2Input = false;
            PopulateVaporPressure(assay, "TVP", out IsMoreThan2Input);
        }

        /// <summary>
        /// Picks one of three sources for the column. With four or more valid inputs it evaluates a
        /// multi-point curve; with two or three it fits lnP = r + r1/T; when the fit is unusable it
        /// recuts each micro cut. IsMoreThan2Input becomes true once three or more valid points
        /// exist, and direct-fit shifting runs only when it stays false.
        /// </summary>
        private void PopulateVaporPressure(IAfamAssay assay, string propname, out bool IsMoreThan2Input)
        {
            IsMoreThan2Input = false;
            // Reads NonoverlapMergedRawData, which is shared with the rest of the class, rather
            // than assay.MergedRawData; only the first instance of the property is used.
            IAfamPropertiesForCutsTable raw = NonoverlapMergedRawData;
            IAfamPropertyInstance prop = null;
            if (raw.Properties.PropertyInstancesForProperty(propname).Any())
            {
                prop = raw.Properties.PropertyInstancesForProperty(propname).First();
            }
            // The column is created whether or not measured data exist, because every branch below
            // writes into it.
            int TVPIndex = CreateMicroCutPropertyInstance(assay, propname);

            bool HasExperimental = true;
            double r = 0;
            double r1 = 0;
            List<double> initR = new List<double>();
            List<double> InitT = new List<double>();
            if (prop == null)
            {
                HasExperimental = false;
            }
            else
            {
                IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> TVPs = raw.ValuesForProperty(prop);
                List<double> ratio = new List<double>();
                List<double> UpperTemperature = new List<double>();
                if (TVPs.Count() > 0)
                {
                    foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> item in TVPs)
                    {
                        IAfamCutDescription range = item.Key;
                        IAfamPropertyValue val = item.Value;
                        // Keeps only double values above zero whose cut has a numeric upper
                        // temperature, because the fit takes their logarithm. Each kept
                        // temperature is offset by 273.15 before use.
                        if (val.VType == AfamValueType.AfamValueTypeDouble && val.ValueSI > 0 && range.UpperTemperature.VType == AfamValueType.AfamValueTypeDouble)
                        {
                            ratio.Add(val.ValueSI);
                            UpperTemperature.Add(range.UpperTemperature.ValueSI + 273.15);
                        }
                    }
                    // A single point cannot fix both r and r1, so the recut path is taken.
                    if (ratio.Count() == 1) 
                    {
                        HasExperimental = false;
                    }
                    if (ratio.Count() == 2)
                    {
                        double Y1 = Math.Log(ratio[0]);
                        double Y2 = Math.Log(ratio[1]);

                        double X1 = UpperTemperature[0];
                        double X2 = UpperTemperature[1];
                        // Solves Y = r + r1/X through both points. With X1=300, Y1=2, X2=400 and
                        // Y2=1, r1 = 300*400*(2-1)/(400-300) = 1200 and r = (600-400)/(300-400) =
                        // -2; checking, -2 + 1200/300 gives back 2.
                        r = (X1 * Y1 - X2 * Y2) / (X1 - X2);
                        r1 = X1 * X2 * (Y1 - Y2) / (X2 - X1);
                    }


                    if (ratio.Count() == 3)      // If only 3 data points, average up to data point combinations
                    {
                        IsMoreThan2Input = true;

                        List<double> rList = new List<double>();
                        List<double> pList = new List<double>();
                        for (int i = 0; i < ratio.Count(); i++)
                        {
                            for (int j = i + 1; j < ratio.Count(); j++)
                            {
                                // Skips pairs whose temperatures are less than 10 apart, which
                                // keeps the x1-x2 and x2-x1 denominators away from zero.
                                if (Math.Abs(UpperTemperature[i] - UpperTemperature[j]) < 10)
                                    continue;
                                double y1 = Math.Log(ratio[i]);
                                double y2 = Math.Log(ratio[j]);
                                double x1 = UpperTemperature[i];
                                double x2 = UpperTemperature[j];
                                r = (x1 * y1 - x2 * y2) / (x1 - x2);
                                r1 = x1 * x2 * (y1 - y2) / (x2 - x1);
                                // Only pairs giving r1 > 0 are kept, meaning the value is lower at
                                // the higher temperature. The kept r and r1 values are then
                                // averaged separately.
                                if (r1 > 0)
                                {
                                    rList.Add(r);
                                    pList.Add(r1);
                                }
                            }
                        }
                        // If no pair survives, r and r1 both become 0. That makes HasExperimental
                        // false below and sends every cut to the recut path.
                        r = rList.Any() ? rList.Average() : 0;
                        r1 = pList.Any() ? pList.Average() : 0;
                    }
                    if (ratio.Count() > 3)      // If 4 data points or more give a straight line fit
                    {
                        IsMoreThan2Input = true;
                        List<double> temperatures = new List<double>();
                        List<double> lnPs = new List<double>();
                        for (int i = 0; i < ratio.Count(); i++)
                        {
                            temperatures.Add(UpperTemperature[i]);
                            lnPs.Add(Math.Log(ratio[i]));
                        }
                        // Collects one temperature per micro cut, in cut order, so initR[j] later
                        // lines up with micro cut j. An upper temperature at the FBP marker is
                        // replaced by the assay's final boiling point.
                        for (int j = 0; j < assay.MicroCuts.Cuts.Cuts.Count(); j++)
                        {
                            IAfamCutDescription microCut = assay.MicroCuts.Cuts.Cuts.ElementAt(j);
                            double UT = microCut.UpperTemperature.ValueSI;
                            if (Math.Abs(UT - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                                UT = assay.FinalBoilingPoint.ValueSI;
                            InitT.Add(UT + 273.15);
                        }
                        // Takes the measured temperatures and their ln values and fills initR with
                        // one result per InitT entry. Those results are later exponentiated cut by
                        // cut; r and r1 stay 0 on this path.
                        GenerateLinearCurve(temperatures, lnPs, InitT, out initR, false, true);
                    }

                    // Step 2 reset all off the r and r1 based on the LNp curve flag
                    if (r1 <= 0)
                        HasExperimental = false;
                    // With four or more points r1 is still 0, so the check just above cleared
                    // HasExperimental; this line restores it when the curve produced values. With
                    // three points and no surviving pair, initR is empty and HasExperimental stays
                    // false.
                    if (r1 == 0 && initR.Count() > 0)
                        HasExperimental = true;
                }
                else
                {
                    HasExperimental = false;
                }
            }

            if (HasExperimental)
            {
                // Three points set IsMoreThan2Input but leave initR empty, so they fall through to
                // the averaged r and r1 in the else branch.
                if (IsMoreThan2Input && initR.Count() > 0)
                {
                    for (int j = 0; j < assay.MicroCuts.Cuts.Cuts.Count(); j++)
                    {
                        IAfamPropertyValue v = assay.MicroCuts.CreateAt(j, TVPIndex);
                        v.SetValueSI(Math.Exp(initR[j]), false);
                    }
                }
                else
                    for (int j = 0; j < assay.MicroCuts.Cuts.Cuts.Count(); j++)
                    {
                        IAfamCutDescription microCut = assay.MicroCuts.Cuts.Cuts.ElementAt(j);
                        double UT = microCut.UpperTemperature.ValueSI;
                        if (Math.Abs(UT - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                            UT = assay.FinalBoilingPoint.ValueSI;
                        // Evaluates lnP = r + r1/T at each micro cut's upper temperature offset by
                        // 273.15, then stores its exponential. For example, r=-2 and r1=1200 at
                        // T=300 give exp(2), about 7.39.
                        double LNP = r + r1 / (UT + 273.15);
                        LNP = Math.Exp(LNP);
                        IAfamPropertyValue v = assay.MicroCuts.CreateAt(j, TVPIndex);
                        v.SetValueSI(LNP, false);
                    }
            }
            else
            {
                // Without usable data, each micro cut takes its recut value, or FEMPTY when the
                // recut fails.
                for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                {
                    CalculateMicroCutPropertyFromReCut(assay, i, TVPIndex);
                }
            }

            // Direct-fit shifting runs after the two-point fit and after the recut fallback. It is
            // skipped whenever three or more valid points were found, even if they ended in recut.
            if (!IsMoreThan2Input)   // Regular handling
            {
                DoShiftVaporPressureDirectFit(assay, propname);
            }
        }

        /// <summary>
        /// Returns FEMPTY when Tb is FEMPTY, NaN or 1392 and above, a bound that keeps 1393 - Tb
        /// positive; it also returns FEMPTY when the power result is not positive. For example,
        /// Tb=41 makes the fraction 0 and the exponent 3.204, so 10^3.204 is about 1600 and the
        /// result about 160000.
        /// </summary>
        private double EstimateTVP(double Tb)
        {
            double exponent = FEMPTY;
            double pressure = FEMPTY;
            if (Tb != FEMPTY && !double.IsNaN(Tb) && Tb < 1392)  // we shouldn't be trying to estimate TVP for T  > 1000F so check!
            {
                exponent = 3.204 * (1 - ((4 * (Tb - 41)) / (1393 - Tb)));
                pressure = Math.Pow(10, exponent);
                if (pressure != FEMPTY && !double.IsNaN(pressure) && pressure > 0)
                    return pressure * 100;
            }
            return FEMPTY;
        }

        /*RVP_TVP*/
        private void PopulateRVPBaseCurve2(IAfamAssay assay)
        {
            // Reuses the first RVP micro-cut instance or creates one, then overwrites every cell
            // from a correlation. The inputs are each cut's critical temperature, critical
            // pressure, standard liquid density and centroid boiling temperature, and each of
            // those arrays needs an entry for every micro cut.
            IAfamPropertyInstance prop = null;
            IEnumerable<IAfamPropertyInstance> rvp = assay.MicroCuts.Properties.PropertyInstancesForProperty("RVP");
            if (rvp.Any())
                prop = rvp.First();  // only allow 1 RVP propperty in a self.assay
            else
                prop = assay.MicroCuts.Properties.CreatePropertyInstance("RVP");
            int idx = assay.MicroCuts.Properties.IndexOf(prop);
            double[] Tc = GetAfamProps(assay.MicroCuts, "CriticalTemperature");
            double[] Pc = GetAfamProps(assay.MicroCuts, "CriticalPressure");
            double[] Rd = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            double[] Tb = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
            double[] result = new double[assay.MicroCuts.Cuts.Cuts.Count()];

            for (int i = 0; i < result.Count(); i++)
            {
                // Density divided by NBS_RO60 gives the relative density used below, and Tr is 311
                // K over the cut's critical temperature.
                double relDen = Rd[i] / NBS_RO60;
                double Tr = 311 / Tc[i];   // 311K = 100F
                double lnPr = -276.7445 + 0.06444 * Tb[i] + 10.0245 * relDen - 0.129 * Tb[i] * relDen + 9968.8675 / Tb[i] / relDen + 44.6778 * Math.Log(Tb[i]) + 63.6683 * Math.Log(relDen);
                double Psat = -lnPr * (Tb[i] * relDen / Tr) * Math.Pow(1 - Tr, 5);
                // The stored value is critical pressure times exp(Psat), where Psat = -lnPr * (Tb
                // * relDen / Tr) * (1 - Tr)^5.
                result[i] = Pc[i] * Math.Exp(Psat);
            }

            for (int i = 0; i < result.Count(); i++)
            {
                assay.MicroCuts[i, idx].SetValueSI(result[i], false);
            }
        }
        /*RVP_TVP*/
        /*VPFIX*/
        private void PopulateRVPBaseCurve(IAfamAssay assay)
        {
            // Three tables of pressure values, each paired by position with a table of boiling
            // temperatures; which pair is used depends on the bulk standard liquid density.
            double[] arrTBPPub = { 110, 55, 13.72, 5.0, .5, 0.000000001 };
            double[] arrBoilPointPub = { 50, 86.5, 126.6, 173.46, 250, 900 };
            double[] arrRVP = { 110, 85, 70, 50, 28, 15, 5, 0.5, 0.000000001 };
            double[] arrTBPRVP = { 34.5, 45.09, 55.63, 72.8, 96.96, 124.31, 166.95, 250, 900 };

            double[] arrTBPBBL = { 180, 120, 87.03, 65, 50, 35.36, 20, 10, 1.61, 0.5, 0.000000001 };
            double[] arrMid = { 0, 18.42, 37.39, 46.78, 60.83, 77.51, 105.92, 130.33, 177.22, 240.35, 900 };
            IAfamPropertyInstance prop = null;
            IEnumerable<IAfamPropertyInstance> rvp = assay.MicroCuts.Properties.PropertyInstancesForProperty("RVP");
            if (rvp.Any())
                prop = rvp.First();  // only allow 1 RVP propperty in a self.assay
            else
                prop = assay.MicroCuts.Properties.CreatePropertyInstance("RVP");
            int idx = assay.MicroCuts.Properties.IndexOf(prop);
            // The base curve is built only when every RVP micro-cut cell is empty, so existing
            // values are never overwritten.
            if (AllMicroCutsEmpty(assay, prop))
            {
                bool HasExperimental = false;
                int counter = -1;
                // HasExperimental becomes true if any input RVP point is not FEMPTY; it only
                // decides whether the bulk intercept step runs.
                List<double> inputPoints = GetInputSummaryData(assay, "RVP");
                if (inputPoints != null && inputPoints.Count() > 0)
                {
                    for (int i = 0; i < inputPoints.Count(); i++)
                    {
                        if (inputPoints[i] == FEMPTY)
                            continue;
                        HasExperimental = true;
                    }
                }

                IAfamPropertyInstance prop1 = assay.CreatePropertyInstance("StdLiquidDensity");
                IAfamPropertyValue mergedStdDensity = assay.BulkProperty(prop1);       // Merged are ALL points so ok to use them
                if (mergedStdDensity != null && mergedStdDensity.VType == AfamValueType.AfamValueTypeDouble)
                {
                    double stdDenSI =mergedStdDensity.ValueSI ;
                    // Below 870 picks case 0, strictly between 870 and 920 case 1, and strictly
                    // between 920 and 1000 case 2. Exactly 870, exactly 920, 1000 or more, and a
                    // missing density (counter -1) all take the default tables. For example, 850
                    // selects arrTBPBBL with arrMid.
                    if (stdDenSI < 870)
                        counter = 0;
                    else if (stdDenSI > 870 && stdDenSI < 920)
                        counter = 1;
                    else if (stdDenSI > 920 && stdDenSI < 1000)
                        counter = 2;
                    else
                        counter = 3;
                }

                double[] tbp = null;
                double[] boilpoint = null;
                switch (counter)
                {
                    case 0:
                        //light
                        tbp = arrTBPBBL;
                        boilpoint = arrMid;
                        break;
                    case 1:
                        //medium
                        tbp = arrRVP;
                        boilpoint = arrTBPRVP;
                        break;
                    case 2:
                        //heavy
                        tbp = arrTBPPub;
                        boilpoint = arrBoilPointPub;
                        break;
                    default:
                        tbp = arrRVP;
                        boilpoint = arrTBPRVP;
                        break;
                }

                List<double> TEMPTBP = tbp.ToList();
                List<double> TEMPRVP = boilpoint.ToList();

                // Micro-cut upper temperatures from GetAfamMicroCutFBP are lowered by 273.15 to
                // match the table temperatures, and the array must hold an entry for each cut.
                double[] RVPUpperTemp = GetAfamMicroCutFBP();
                List<double> InitXT = new List<double>();
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    InitXT.Add(RVPUpperTemp[i] - 273.15);
                }

                List<double> InitYV = new List<double>();
                // Positive pressures are replaced by their logarithms so that interpolation works
                // on ln pressure. The smallest entries are still positive and become large
                // negative logs.
                for (int i = 0; i < TEMPTBP.Count(); i++)
                {
                    if (TEMPTBP[i] <= 0)
                        continue;
                    TEMPTBP[i] = Math.Log(TEMPTBP[i]);
                }
                // GenerateCurve maps table temperatures to ln pressure at each micro-cut
                // temperature, and exponentiating recovers pressures. These are written cut by
                // cut, one InitYV entry per micro cut.
                GenerateCurve(TEMPRVP, TEMPTBP, InitXT, out InitYV);
                for (int i = 0; i < InitYV.Count(); i++)
                    InitYV[i] = Math.Exp(InitYV[i]);
                for (int i = 0; i < InitYV.Count(); i++)
                {
                    assay.MicroCuts[i, idx].SetValueSI(InitYV[i], false);
                }
                if (!HasExperimental)
                {
                    string country = assay.Description.Country;
                    double density = FEMPTY;
                    double RVPSIfromIntercept = FEMPTY;
                    // With no measured RVP, a bulk value is looked up by the assay's country, with
                    // density left as FEMPTY; only a positive result is used.
                    RVPSIfromIntercept = BulkPropertyValues.GetValue(country, "RVP", density);

                    // facilitate RVP results above the light end curve

                    if (RVPSIfromIntercept > 0)
                    {
                        // A whole-crude cut spanning IBP to FBP is created, and ShiftOneProperty
                        // then shifts the micro-cut RVP curve toward the looked-up bulk value.
                        IAfamCutDescription cut = assay.CreateCut();
                        cut.Name = "WholeCrude";
                        cut.LowerTemperature.ValueSI = IBP;
                        cut.UpperTemperature.ValueSI = FBP;

                        ShiftOneProperty(assay, "RVP", RVPSIfromIntercept);
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
