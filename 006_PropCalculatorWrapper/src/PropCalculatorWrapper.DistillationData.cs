/*
 * Turns the distillation curves entered on an assay into micro-cut yields.
 * CalculateDistillationDataGetBasis reads each cut's temperature and yield points through
 * GetDistillationDataUserInput. It rejects data whose mid-curve temperatures fall outside the
 * cut's own range, then checks whether the whole-crude cut alone has enough points. If it does,
 * the whole-crude curve is fitted at the micro-cut boundaries; if not,
 * GetMicroCutYieldForWholeCrude blends per-cut results weighted by cut yields and writes them
 * through SetMicroCutYieldResult. Missing values travel as FEMPTY in parallel arrays whose row k
 * matches DistCuts[k], CutsCurveTypes[k] and CutsMethods[k].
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
        /// Pads a boiling-point curve before fitting; tbp and the fractional yield are paired index
        /// by index. The front gets the assay IBP at yield IBPFBPLOWER. With IsFBPCalculated, the
        /// fixed fractions 0.9, 0.95, 0.98 and 0.99 are slotted in with temperatures from
        /// IBPFBPTBP. Otherwise a spline through the existing points gives temperatures for the
        /// standard fractions above the second-to-last yield. Both lists are changed in place, and
        /// nothing happens if either is null.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]

        protected unsafe void InsertIBPandFBP(IAfamAssay assay, List<double> tbp, List<double> yield)
        {
            if (tbp == null || yield == null) return;

            //IBP insertion
            if (yield[0] > IBPFBPLOWER && tbp[0] > assay.InitialBoilingPoint.ValueSI)
            {
                // Prepending happens only when the first point is above IBPFBPLOWER in yield and
                // hotter than the IBP, so both lists stay increasing.
                yield.Insert(0, IBPFBPLOWER);
                tbp.Insert(0, assay.InitialBoilingPoint.ValueSI);
            }

            //FBP
            if (IsFBPCalculated)
            {
                // Fewer than three points, or lists of different length, leave the tail untouched.
                if ((yield.Count() >= 3) && (yield.Count() == tbp.Count()))
                {
                    int startIndex = 0;

                    // startIndex becomes the first point already at 0.9 or higher; if there is
                    // none, or it is the very first point, it stays 0 and no end points are
                    // inserted.
                    for (int i = 0; i < yield.Count(); i++)
                    {
                        if (yield[i] >= 0.9)
                        {
                            startIndex = i;
                            break;
                        }
                    }
                    if (startIndex > 0)
                    {
                        double[] IBPFBPBarrel = new double[] { 0.9, 0.95, 0.98, 0.99 };
                        // Each missing fraction goes just before the first existing yield not
                        // below it, keeping yield sorted, and startIndex then moves past the new
                        // point so the next larger fraction searches from there; a fraction
                        // already present is skipped together with its IBPFBPTBP temperature.
                        for (int j = 0; j < IBPFBPTBP.Count(); j++)
                        {
                            if (!yield.Contains(IBPFBPBarrel[j]))
                            {
                                while (startIndex < yield.Count() && yield[startIndex] < IBPFBPBarrel[j])
                                {
                                    if (yield.Count() > startIndex)
                                        startIndex++;
                                    else
                                        break;

                                }
                                yield.Insert(startIndex, IBPFBPBarrel[j]);
                                tbp.Insert(startIndex, IBPFBPTBP[j]);
                                startIndex++;
                            }
                        }
                    }
                }
            }
            else
            {
                if ((yield.Count() >= 3) && (yield.Count() == tbp.Count()))
                {
                    //spline  //FBP
                    double[] AllYield = { 0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 0.95, 0.99 };
                    // The search starts from the second-to-last yield, so the original last point
                    // stays at the end and new points go in front of it.
                    int curInd = yield.Count();
                    double lastYield = yield[curInd - 2];
                    double tifInd = lastYield;
                    int tgtInd = 0;

                    // tgtInd is one less than the index of the first standard fraction above
                    // lastYield. Example: lastYield 0.72 first falls below 0.8 at j = 7, so tgtInd
                    // = 6 and fitting uses 0.8, 0.9, 0.95 and 0.99.
                    for (int j = 0; j < AllYield.Count(); j++)
                    {
                        if (lastYield < AllYield[j])
                        {
                            tifInd = AllYield[j];
                            tgtInd = j - 1;
                            break;
                        }
                    }

                    // No spline points are added when lastYield is below 0.2 (tgtInd is 0 or -1)
                    // or at least 0.99 (no fraction found, tgtInd stays 0).
                    if (tgtInd > 0 && tgtInd < AllYield.Count() - 1)
                    {
                        // nofittingpoints = 10 - tgtInd, the count of standard fractions from
                        // AllYield[tgtInd + 1] up to 0.99; in the example above that is 4.
                        Int32 nofittingpoints = AllYield.Count() - 1 - tgtInd;
                        double* xvalTemp = stackalloc double[nofittingpoints];
                        double* yvalTemp = stackalloc double[nofittingpoints];

                        for (int i = 0; i < nofittingpoints; i++)
                        {
                            xvalTemp[i] = AllYield[tgtInd + i + 1];  //Percentage
                            // Each output slot is marked FEMPTY before Blend_spline fills it.
                            yvalTemp[i] = FEMPTY; //tbp
                        }
                        // Temperatures go to the spline in kelvin (+273.15) and are converted back
                        // by subtracting 273.15 at insertion; the stack buffers live only for this
                        // call.
                        double* TempTBPC = stackalloc double[tbp.Count];
                        for (int i = 0; i < tbp.Count; i++) TempTBPC[i] = tbp[i] + 273.15;
                        double* TempYield = stackalloc double[yield.Count];
                        for (int i = 0; i < yield.Count; i++) TempYield[i] = yield[i];

                        Blend_spline(tbp.Count(), TempYield, TempTBPC, nofittingpoints, xvalTemp, yvalTemp);
                        for (int i = 0; i < nofittingpoints; i++)
                        {
                            // A fraction already present is not duplicated, but the insert
                            // position still advances with i.
                            if (yield.Contains(xvalTemp[i])) continue;
                            // Inserting at curInd - 1 + i places the fitted points in ascending
                            // order just ahead of the original last point.
                            tbp.Insert(curInd - 1 + i, yvalTemp[i] - 273.15);
                            yield.Insert(curInd - 1 + i, xvalTemp[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calculate the distillation curves - use default assumptions for basis
        /// </summary>
        /// <param name="assay"></param>
        /// <returns></returns>
        public bool CalculateDistillationData(IAfamAssay assay, bool doLightEnds = false)
        {
            // The basis chosen by CalculateDistillationDataGetBasis is dropped here; this initial
            // value is overwritten by the out argument.
            bool outByWt = true;
            return CalculateDistillationDataGetBasis(assay, out outByWt, doLightEnds);
        }

        /// <summary>
        /// Calculate the distillation curves - report the choice for basis by weight
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="outByWt"></param>
        /// <returns></returns>
        public bool CalculateDistillationDataGetBasis(IAfamAssay assay, out bool outByWt, bool doLightEnds = false)
        {
            // Stays true unless the whole-crude path completes, where it takes the mass-basis
            // choice.
            outByWt = true;

            // A stored UseDistInput flag set to false turns the calculation off; an absent flag or
            // dictionary lets it run.
            if (assay.AdvSetting.DicBoolFlag != null && assay.AdvSetting.DicBoolFlag.ContainsKey("UseDistInput"))
            {
                if (!assay.AdvSetting.DicBoolFlag["UseDistInput"])
                    return false;
            }
            
            //Get the original cutdata & distillation data
            if (null == assay.DistillationData)
                return false;

            List<string> CutsCurveTypes = new List<string>();
            List<string> CutsMethods = new List<string>();
            // The arrays get one row per cut in assay.DistillationData, and
            // GetDistillationDataUserInput fills row k for DistCuts[k].
            int nCuts = assay.DistillationData.Cuts.Cuts.Count();
            if (nCuts < 1) return false;
            double[][] CutsDistTempData = new double[nCuts][];
            double[][] CutsDistYieldData = new double[nCuts][];

            // A null result means some cut had no values at all.
            List<IAfamCutDescription> DistCuts = GetDistillationDataUserInput(assay,
                CutsCurveTypes, CutsMethods, CutsDistTempData, CutsDistYieldData);

            if (null == DistCuts)
                return false;

            bool IsDataWithinReasonableRange = true;
            //Show up the information
            for (int k = 0; k < DistCuts.Count(); k++)
            {
                // Check the temperature is within reasonable (different ranges by cut fraction)
                int i = 0;
                // Only points with yield strictly between 0.4 and 0.6 are checked against the
                // cut's temperature range; all other points pass unchecked.
                while (i < CutsDistTempData[k].Count())
                {
                    double yield = CutsDistYieldData[k][i];
                    double lobounds = 0.4;
                    double hibounds = 0.6;
                    if (yield > lobounds && yield < hibounds)
                    {
                        double temp = CutsDistTempData[k][i];
                        string cutname = DistCuts[k].Name;
                        IAfamCutDescription cur_cut = null;
                        // The cut is matched by equal lower and upper temperatures, and the last
                        // match wins; a point whose cut finds no match is skipped.
                        foreach (IAfamCutDescription onecut in assay.DistillationData.Cuts.Cuts)
                        {
                            if (onecut.LowerTemperature.ValueSI == DistCuts[k].LowerTemperature.ValueSI &&
                                onecut.UpperTemperature.ValueSI == DistCuts[k].UpperTemperature.ValueSI)
                                cur_cut = onecut;

                        }
                        if (null == cur_cut)
                        {
                            i++;
                            continue;
                        }
                        // A bound that does not exist is left open, at -273.15 below and
                        // double.MaxValue above.
                        double LB = -273.15;
                        double UB = double.MaxValue;
                        if (cur_cut.LowerTemperature.VType != AfamValueType.NotExist)
                            LB = cur_cut.LowerTemperature.ValueSI;
                        if (cur_cut.UpperTemperature.VType != AfamValueType.NotExist)
                            UB = cur_cut.UpperTemperature.ValueSI;
                        // Every out-of-range point adds its own warning to the assay, and the
                        // loops keep going so all of them are reported before the method returns
                        // false.
                        if ((temp < LB) || (temp > UB))
                        {
                            string CutString = " (" + cur_cut.LowerTemperature.ValueStringSI + "-" + cur_cut.UpperTemperature.ValueStringSI + "C).";
                            string ErrMsg = "Warning@ " + Properties.AFAMPropCalculatorResources.Validation_DistillationYield_TheInputYield + "" + cutname + "(" 
                                + temp.ToString("G4") + " C)" +
                                Properties.AFAMPropCalculatorResources.Validation_DistillationYield_IsOutsideTemp + CutString +
                                Properties.AFAMPropCalculatorResources.Validation_DistillationYield_TheDataWillNotUsed;
                            assay.AddError(ErrMsg);
                            IsDataWithinReasonableRange = false;
                        }
                    }
                    i++;
                }
            }

            if (!IsDataWithinReasonableRange) return false;

            bool DataCheck_WholeCrudeSufficient = false;
            int icut = 0;

            //find whether the whole crude has sufficient data
            for (int k = 0; k < DistCuts.Count(); k++)
            {
                // icut ends as the index of the last whole-crude cut, and the sufficiency flag
                // reflects only that cut.
                if (IsWholeCrudeForTheCut(DistCuts[k]))
                {
                    icut = k; //whether sufficient points 
                    int cnt = 0;
                    for (int j = 0; j < CutsDistTempData[k].Count(); j++)
                    {
                        // The whole-crude curve counts as sufficient only with at least three
                        // non-empty temperatures.
                        if (CutsDistTempData[k][j] != FEMPTY)
                        {
                            DataCheck_WholeCrudeSufficient = true;
                            cnt++;
                        }
                    }
                    if (cnt < 3) DataCheck_WholeCrudeSufficient = false;
                    //maximum yield
                    double CNTWeight = CutsDistYieldData[k].Last();
                    // CNTWeight becomes the yield of the last point that has a temperature, so the
                    // curve must reach at least 50% yield. Example: points reaching only yield
                    // 0.45 give 0.45 < 0.5, and the whole-crude curve is not used.
                    if (CutsDistYieldData[k].Count() == CutsDistTempData[k].Count())
                    {
                        for (int j = 0; j < CutsDistTempData[k].Count(); j++)
                        {
                            if (CutsDistTempData[k][j] != FEMPTY)
                            {
                                CNTWeight = CutsDistYieldData[k][j];
                            }
                        }
                    }
                    if (CNTWeight < 0.5) DataCheck_WholeCrudeSufficient = false;

                }
            }

            //Check, whether the data is sufficient for each DistCut
            int CntForCalculableCuts = 0;
            for (int k = 0; k < DistCuts.Count(); k++)
            {
                int CntForInsufficient = 0;

                // Every other cut needs at least three slots; more than three empty temperatures
                // are tolerated only when the whole-crude curve can be used instead.
                if (IsWholeCrudeForTheCut(DistCuts[k]))
                    continue;
                else
                {
                    if (CutsDistTempData[k].Count() < 3)
                        return false;
                    for (int j = 0; j < CutsDistTempData[k].Count(); j++)
                        if (CutsDistTempData[k][j] == FEMPTY) //there is no data
                            CntForInsufficient++;

                    if (CntForInsufficient > 3 && !DataCheck_WholeCrudeSufficient)
                    {
                        return false;
                    }
                    CntForCalculableCuts++;
                }
            }
            // With no usable cut and no usable whole-crude curve there is nothing to compute.
            if (CntForCalculableCuts == 0 && !DataCheck_WholeCrudeSufficient)
            { 
                return false;
            }
           
            // tBP collects the upper temperature of each micro cut in degrees C; these are the
            // boiling points at which yields are evaluated.
            IAfamUnitValue unit = _unitTable.FindDimension("Temperature").FindValue("C");
            List<double> tBP = new List<double>();
            foreach (IAfamMicroCutDescription cur in assay.MicroCuts.Cuts.Cuts)
            {
                double highercutpoint = cur.UpperTemperature.GetValueInUnits(unit);
                double lowercutpoint = cur.LowerTemperature.GetValueInUnits(unit);
                double bpToCalc = (highercutpoint + lowercutpoint) / 2.0;

                tBP.Add(highercutpoint);
            }
            // A sufficient whole-crude curve is fitted directly; otherwise the per-cut blend runs.
            if (DataCheck_WholeCrudeSufficient)
            {
                // The basis comes from the whole-crude cut's method text, which
                // GetDistillationDataUserInput sets to "By mass" or "By volume"; a D2887 curve
                // with D2887Option 0 is treated as by volume.
                try
                {
                    //By Yield
                    bool UseBarrel = (CutsMethods[icut].Contains("mass") == true) ? true : false;
                    bool UseVol = (CutsMethods[icut].Contains("volume") == true) ? true : false;
                    string CurveType = CutsCurveTypes[icut];
                    if (CurveType == "D2887" && assay.D2887Option == 0)
                    {
                        UseBarrel = false;
                        UseVol = true;
                    }
                    //Check the barrel and volume options
                    List<double> temp = new List<double>();
                    List<double> Yield = new List<double>();
                    int TotalN = CutsDistTempData[icut].Count();
                    // Points missing either temperature or yield are dropped, so temp and Yield
                    // stay the same length.
                    for (int j = 0; j < TotalN; j++)
                    {
                        double bp = CutsDistTempData[icut][j];
                        double bb = CutsDistYieldData[icut][j];
                        if (bp == FEMPTY || bb == FEMPTY) continue;
                        Yield.Add(bb);
                        temp.Add(bp);
                    }
                    //Get micro cut yield
                    if (doLightEnds)
                    {
                        // With light ends, the pure components from PureComponentsForDistillation
                        // are passed into the fit, and their results in ResultComp are written
                        // back by SetLightEnds after DistIBPFBP.
                        List<Tuple<string, double>> LightEnds = PureComponentsForDistillation(assay);
                        List<double> ResultComp = new List<double>();
                        GetMicroCutYield(assay, tBP, UseBarrel, UseVol, temp, Yield, CurveType, LightEnds, ResultComp);
                        DistIBPFBP(assay, UseBarrel);
                        SetLightEnds(assay, LightEnds, ResultComp, UseVol);
                    }
                    else
                    {
                        GetMicroCutYield(assay, tBP, UseBarrel, UseVol, temp, Yield, CurveType, true);
                        DistIBPFBP(assay, UseBarrel);
                    }
                    outByWt = UseBarrel;
                }
                catch (Exception)
                {
                    // Any exception from the fitting steps ends the call with false, keeping
                    // whatever was already written to the assay.
                    return false;
                }
            }
            else
            {
                // The per-cut blend writes micro-cut yields when it succeeds, but its return value
                // is ignored and this path reports false.
                GetMicroCutYieldForWholeCrude(assay, tBP, DistCuts, CutsCurveTypes, CutsMethods, CutsDistTempData, CutsDistYieldData);

                return false;
            }

            int nmicrocuts = CutsDistTempData[nCuts - 1].Length;
            // true is reached only through the whole-crude path.
            return true;
        }

        /// <summary>
        /// True when the cut's lower and upper temperatures in degrees C both lie within
        /// AFAMPreDefineValue.Tol of the predefined IBP and FBP; this is how a whole-crude cut is
        /// recognized by temperature alone.
        /// </summary>
        public bool IsWholeCrudeForTheCut(IAfamCutDescription cutdes)
        {
            IAfamUnitValue Temp_unit = _unitTable.FindDimension("Temperature").FindValue("C");
            double Tol = AFAMPreDefineValue.Tol;
            if (Math.Abs(cutdes.LowerTemperature.GetValueInUnits(Temp_unit) - AFAMPreDefineValue.IBP) < Tol &&
               Math.Abs(cutdes.UpperTemperature.GetValueInUnits(Temp_unit) - AFAMPreDefineValue.FBP) < Tol)
                return true;
            else return false;
        }

        /// <summary>
        /// Gets the user distillation data from the assay.
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="CutsCurveTypes"></param>
        /// <param name="CutsMethods"></param>
        /// <param name="CutsDistTempData"></param>
        /// <param name="CutsDistYieldData"></param>
        /// <returns></returns>
        public List<IAfamCutDescription> GetDistillationDataUserInput(IAfamAssay assay, List<string> CutsCurveTypes,
            List<string> CutsMethods, double[][] CutsDistTempData, double[][] CutsDistYieldData)
        {
            // Fills row n of both arrays for the n-th cut and appends that cut's curve type and
            // method text, keeping all five collections index-aligned. Each row has one slot per
            // property value of the cut, not just the distillation ones. Slots left unfilled stay
            // FEMPTY. Temperatures are read as ValueSI, and yields as the parameter divided by
            // 100.
            List<IAfamCutDescription> DistCuts = new List<IAfamCutDescription>();
            int n = 0;
            IAfamPropertiesForCutsTable PropTable = assay.DistillationData;
            if (null == PropTable) return null;

            try
            {
                foreach (IAfamCutDescription curcut in PropTable.Cuts.Cuts)
                {
                    string cutname = curcut.Name;
                    string method = "";
                    string curvetype = "";
                    DistCuts.Add(curcut);

                    int j = 0;

                    //Get number of values for the cut
                    int N = PropTable.ValuesForCut(curcut).Count();

                    // A cut with no values makes the whole result null, even for cuts already
                    // read.
                    if (N < 1) return null;

                    CutsDistTempData[n] = new double[N];
                    CutsDistYieldData[n] = new double[N];
                    for (int m = 0; m < N; m++)
                    {
                        CutsDistTempData[n][m] = FEMPTY;
                        CutsDistYieldData[n][m] = FEMPTY;
                    }

                    foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> curkey in PropTable.ValuesForCut(curcut))
                    {
                        if (!curkey.Key.Property.Name.Contains("Distillation"))
                            continue;
                        // The method text is "By mass" when the description mentions Mass and "By
                        // volume" otherwise; with several distillation entries, the last one sets
                        // both method and curve type.
                        method = curkey.Key.Description.Contains("Mass") ? "By mass" : "By volume";
                        curvetype = curkey.Key.Method;
                        // For a whole-crude cut with more than ten values, a positive parameter on
                        // the first distillation entry and an IBP above -273.2 puts the assay IBP
                        // at zero yield into slot 0, replacing that entry.
                        if (IsWholeCrude(curcut) && j == 0 && curkey.Key.Parameter.ValueInCurrentUnits > 0.0 && assay.InitialBoilingPoint.ValueSI > -273.2)
                        {
                            if (N > 10)
                            {
                                CutsDistTempData[n][j] = assay.InitialBoilingPoint.ValueSI;
                                CutsDistYieldData[n][j] = 0.0;
                                j++;
                                continue;
                            }
                        }

                        // A value that does not exist still takes a slot, with empty temperature
                        // and yield.
                        if (curkey.Value.VType == AfamValueType.NotExist)
                        {
                            CutsDistTempData[n][j] = FEMPTY;
                            j++;
                        }
                        else
                        {
                            CutsDistTempData[n][j] = curkey.Value.ValueSI;
                            double param_temp = FEMPTY;
                            if (curkey.Key.Parameter.VType != AfamValueType.NotExist)
                            {
                                param_temp = curkey.Key.Parameter.ValueInCurrentUnits;
                            }
                            CutsDistYieldData[n][j] = param_temp / 100.0;
                            j++;
                        }
                    }

                    CutsCurveTypes.Add(curvetype);
                    CutsMethods.Add(method);
                    n++;
                }
            }
            catch (Exception)
            {
            }


            // Exceptions are swallowed and the cuts read so far are returned; rows for cuts not
            // reached stay null, and the name lists can be shorter than DistCuts.
            return DistCuts;
        }

        /// <summary>
        /// Gets the basis the distillation was reported with: by volume or by weight
        /// </summary>
        /// <param name="assay"></param>
        /// <returns></returns>
        public string GetDistillationDataBase(IAfamAssay assay)
        {
            // Returns "By mass", "By volume" or an empty string when no basis can be decided.
            string outBasis = string.Empty;
            IAfamPropertiesForCutsTable PropTable = assay.DistillationData;
            if (null == PropTable) return outBasis;

            int inextcut = -1;
            // The last cut recognized by IsWholeCrude is the one examined.
            for (int i = 0; i < PropTable.Cuts.Cuts.Count(); i++)
            {
                //Find the whole crude cut
                if (IsWholeCrude(PropTable.Cuts.Cuts.ElementAt(i)))
                {
                    inextcut = i;
                }
            }

            if (inextcut < 0)
                return outBasis;

            IAfamCutDescription CwC_cutdes = PropTable.Cuts.Cuts.ElementAt(inextcut);
            int nByWt = 0;
            int nByVol = 0;
            foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> curkey in PropTable.ValuesForCut(CwC_cutdes))
            {
                if (!curkey.Key.Property.Name.Contains("Distillation"))
                    continue;
                bool isyield_byweight = (curkey.Key.Description.Contains("Mass") == true) ? true : false;
                if (isyield_byweight)
                    nByWt++;
                else
                    nByVol++;
            }
            
            // A basis needs at least three distillation entries, and a tie goes to mass. Example:
            // 4 mass and 4 volume entries give "By mass"; 2 and 2 give an empty string.
            if (nByWt >= nByVol && nByWt >= 3)
                outBasis = "By mass";
            else if (nByVol > nByWt && nByVol >= 3)
                outBasis = "By volume";
            
            return outBasis;
        }

        /// <summary>
        /// Obtain "real" assay input data pertinent to this calculation
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="propname"></param>
        /// <returns></returns>
        public List<double> GetInputSummaryData(IAfamAssay assay, string propname)
        {
            // Returns one value per cut of MergedRawData, in cut order: the first entry whose
            // property name equals propname. It is FEMPTY when that value does not exist or when
            // no entry matches.
            List<double> propcon = new List<double>();
            foreach (IAfamCutDescription curcut in assay.MergedRawData.Cuts.Cuts)
            {
                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> value_current = assay.MergedRawData.ValuesForCut(curcut);
                // n counts the entries passed before a match, so it equals the entry count only
                // when nothing matched.
                int n = 0;
                foreach (var item in value_current)
                {
                    string str = item.Key.Property.Name;
                    double value = FEMPTY;
                    if (item.Value.VType != AfamValueType.NotExist)
                        value = item.Value.ValueSI;
                    if (str.Equals(propname))
                    {
                        propcon.Add(value);
                        break;
                    }
                    else n++;
                }
                //If no properties found, then maybe"FEMPTY" required
                if (n == value_current.Count())
                    propcon.Add(FEMPTY);
            }

            return propcon;
        }

        /// <summary>
        /// Obtain the "real" assay input data (not for the whole crude cut) pertinent to this calculation.
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="propname"></param>
        /// <returns></returns>
        public List<double> GetInputSummaryDataCuts(IAfamAssay assay, string propname)
        {
            // Same lookup as GetInputSummaryData, but cuts recognized by IsWholeCrude get no
            // entry, so the list is shorter than the cut list by the number of such cuts.
            List<double> propcon = new List<double>();
            foreach (IAfamCutDescription curcut in assay.MergedRawData.Cuts.Cuts)
            {
                if (IsWholeCrude(curcut))
                    continue;
                IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> value_current = assay.MergedRawData.ValuesForCut(curcut);
                int n = 0;
                foreach (var item in value_current)
                {
                    string str = item.Key.Property.Name;
                    double value = FEMPTY;
                    if (item.Value.VType != AfamValueType.NotExist)
                        value = item.Value.ValueSI;
                    if (str.Equals(propname))
                    {
                        propcon.Add(value);
                        break;
                    }
                    else n++;
                }
                //If no properties found, then there may not be such "yield" information.
                if (n == value_current.Count())
                    propcon.Add(FEMPTY);
            }

            return propcon;
        }

        /// <summary>
        /// Calculates micro cut yield for whole crude.
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="bt"></param>
        /// <param name="DistCuts"></param>
        /// <param name="CutsCurveTypes"></param>
        /// <param name="CutsMethods"></param>
        /// <param name="CutsDistTempData"></param>
        /// <param name="CutsDistYieldData"></param>
        /// <returns></returns>
        public bool GetMicroCutYieldForWholeCrude(IAfamAssay assay, List<double> bt, List<IAfamCutDescription> DistCuts, List<string> CutsCurveTypes, List<string> CutsMethods, double[][] CutsDistTempData, double[][] CutsDistYieldData)
        {
            // Returns false with nothing written when there are no micro-cut boiling points or no
            // cuts.
            if (bt.Count == 0 || DistCuts.Count == 0) return false;

            bool byWt = false;
            bool byVol = false;

            //Check the basis for the overall yield - weight % or volume %
            int cntMssPrcnt = 0;
            // byWt is set when the number of by-mass cuts, whole crude excluded, equals
            // DistCuts.Count() - 1, and byVol is set when it is zero; mixed bases set neither.
            for (int i = 0; i < DistCuts.Count(); i++)
            {
                if (IsWholeCrudeForTheCut(DistCuts[i])) continue;
                if (CutsMethods[i].Contains("mass")) cntMssPrcnt++;
            }
            if (cntMssPrcnt == DistCuts.Count() - 1)
            {
                byWt = true;
            }
            if (cntMssPrcnt == 0)
            {
                byVol = true;
            }

            //Obtain the input yield
            List<double> WtPrcnt = GetInputSummaryData(assay, "CutYieldByWt");
            // Both lists follow the cut order of MergedRawData, and entry i is read as belonging
            // to DistCuts[i].
            List<double> VolPrcnt = GetInputSummaryData(assay, "CutYieldByVol");

            if (WtPrcnt.Count != DistCuts.Count()) return false;

            //Decide whether the cut yield data is sufficient for calculation.
            bool IsYldSufficient_Wt = true;
            bool IsYldSufficient_Vol = true;

            double totalwt = 0.0;
            // Yields of the non-whole-crude cuts are summed, and one missing value marks that
            // basis insufficient. When the basis is sufficient, every entry, whole crude included,
            // is rescaled to a percent of that sum. Example: 10, 10 and 20 become 25, 25 and 50.
            for (int i = 0; i < WtPrcnt.Count(); i++)
            {
                if (IsWholeCrudeForTheCut(DistCuts[i])) continue;
                if (WtPrcnt[i] == FEMPTY) IsYldSufficient_Wt = false;
                totalwt += WtPrcnt[i];
            }
            if (IsYldSufficient_Wt)
            {
                for (int i = 0; i < WtPrcnt.Count(); i++)
                    WtPrcnt[i] = 100.0 * WtPrcnt[i] / totalwt;
            }

            double totalvol = 0.0;
            for (int i = 0; i < VolPrcnt.Count(); i++)
            {
                if (IsWholeCrudeForTheCut(DistCuts[i])) continue;
                if (VolPrcnt[i] == FEMPTY) IsYldSufficient_Vol = false;
                totalvol += VolPrcnt[i];
            }
            if (IsYldSufficient_Vol)
            {
                for (int i = 0; i < VolPrcnt.Count(); i++)
                    VolPrcnt[i] = 100.0 * VolPrcnt[i] / totalvol;
            }

            //yield sufficient for all cuts
            if (assay.IsSingleStream)
            {
                // For a single-stream assay, a complete yield set selects its basis even when the
                // cut methods are mixed.
                if (IsYldSufficient_Wt) byWt = true;
                if (IsYldSufficient_Vol) byVol = true;
            }

            int nDistCuts = DistCuts.Count();
            double[][] CutsResComp = new double[nDistCuts][];
            // CalcMicroCutCompForAllCuts fills CutsResComp[i] with one value per micro cut j,
            // which the branches below weight by each cut's yield.
            CalcMicroCutCompForAllCuts(assay, bt, DistCuts, CutsCurveTypes, CutsMethods, CutsDistTempData, CutsDistYieldData, CutsResComp);

            //calculate overall yield based on distillation cut assay by volume no matter the basis is by weight or by volume.
            double[] ResultComp = new double[bt.Count];
            for (int i = 0; i < bt.Count; i++) ResultComp[i] = 0.0;

            //calculate overall yield based on distillation
            //If there is yield by weight, calculate first.
            //When do the distillation calculation, we need weight yield and volume yield both to do the calculation.
            //  If the distillation cut is either yield by weight or yield by volume, we don't know the other yield.
            //  Therefore, we convert the provided one to the other one,
            if (byWt && IsYldSufficient_Wt) //by weight
            {
                // By weight, micro cut j gets the sum over non-whole-crude cuts of the normalized
                // cut yield times CutsResComp[i][j].
                if (WtPrcnt.Count != nDistCuts) return false;
                for (int i = 0; i < nDistCuts; i++)
                {
                    if (IsWholeCrudeForTheCut(DistCuts[i])) continue;
                    for (int j = 0; j < bt.Count; j++)
                    {
                        ResultComp[j] += WtPrcnt[i] * CutsResComp[i][j];
                    }
                }
            }
            else if (byVol && IsYldSufficient_Vol) //by volume
            {
                // icnt and istop make the loop body run once.
                int icnt = 0;//use it as:if some yield does not have a value, convert weight to volume, calculate it for all and then convert it back
                int istop = 1;
                double _lastSGA = 0.0;
                while (icnt < istop)
                {
                    bool isSGCharacterized = false; //Charactered Std liquid dens for this stream
                    bool isUserProvided = false; //if charactered Std liquid sg for this stream
                    IAfamUnitValue Temp_unit = _unitTable.FindDimension("Temperature").FindValue("C");
                    List<double> sg_std_cuts = GetCharacterizedStdLiqDenForCuts(assay);
                    // The counts of both yield lists and of the characterized densities must equal
                    // the cut count, and any FEMPTY density ends the call with false.
                    if (!(VolPrcnt.Count == nDistCuts && WtPrcnt.Count == nDistCuts
                     && sg_std_cuts.Count == nDistCuts)) return false;

                    //calculate DenStdLiq of the WC, first decide whether sg is avaible for all cuts
                    bool isAllCharacterized = false;
                    for (int j = 0; j < sg_std_cuts.Count(); j++)
                        if (sg_std_cuts[j] == FEMPTY) isAllCharacterized = true;

                    if (isAllCharacterized) return false;

                    //Obtain Std liq density from cut yields
                    double Sum_Yield_dens = 0.0;
                    // Sum_Yield_dens is the sum of VolPrcnt times characterized density over the
                    // non-whole-crude cuts.
                    for (int i = 0; i < nDistCuts; i++)
                    {
                        if (IsWholeCrudeForTheCut(DistCuts[i]))
                            continue;

                        Sum_Yield_dens += VolPrcnt[i] * sg_std_cuts[i];
                    }

                    double[] sg_std_microcuts = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                    ////We need to test whether microcuts yield can give us a consistent density
                    for (int k = 0; k < nDistCuts; k++)
                    {
                        // For each cut, Volumeyield_tmp is its weight percent. Example: volume
                        // yields 40 and 60 with densities 0.8 and 0.9 give 32 + 54 = 86, so the
                        // weight shares are about 37.2% and 62.8%.
                        if (IsWholeCrudeForTheCut(DistCuts[k])) continue;

                        //From the yield (by wt and by yield), we calculate the output yield
                        //First convert volume yield to weight yield
                        double Volumeyield_tmp = 100.0 * VolPrcnt[k] * sg_std_cuts[k] / Sum_Yield_dens;

                        double SG_tmp = VolPrcnt[k] * sg_std_cuts[k];

                        for (int i = 0; i < bt.Count(); i++)
                        {
                            // Each micro-cut value is scaled by the ratio of the micro cut's
                            // density to the cut's density before being weighted.
                            double yield_tmp = CutsResComp[k][i] * sg_std_microcuts[i] / sg_std_cuts[k];  // yield by weight

                            ResultComp[i] += Volumeyield_tmp * yield_tmp;
                        }
                    }

                    // The blended values are renormalized to sum to 100 and written at once, so
                    // they stay on the assay even if the bulk density check below returns false.
                    double ResSum = ResultComp.Sum();
                    for (int i = 0; i < bt.Count(); i++)
                        ResultComp[i] = 100.0 * ResultComp[i] / ResSum;

                    //Set the microcut yield, both volume and weight
                    SetMicroCutYieldResult(assay, bt, byWt, byVol, ResultComp);

                    double _SGA_prop = FEMPTY;
                    IAfamPropertyInstance prop_inst = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
                    // Only a user-provided bulk StdLiquidDensity lets the volume path finish;
                    // otherwise false is returned.
                    if (null != prop_inst)
                    {
                        IAfamParameterizedPropertyValue prop_param = assay.BulkProperty(prop_inst);
                        if (prop_param.VType == AfamValueType.UserProvided)
                            _SGA_prop = assay.BulkProperty(prop_inst).ValueSI;
                    }
                    if (_SGA_prop == FEMPTY) //the SG of the assay is empty
                        return false;
                    _lastSGA = _SGA_prop;
                    icnt++;
                }

            }
            else return false;  //Cannot decide whether yield by weight or volume is sufficient

            //Set the microcut yield, both volume and weight
            SetMicroCutYieldResult(assay, bt, byWt, byVol, ResultComp);
            
            // On reaching here, the weight path has written its result once, and the volume path
            // has written the same values a second time.
            return true;

        }
        /// <summary>
        /// Writes ResultComp[i] into row i of the micro-cut column CutYieldByWt when byWt is set,
        /// or CutYieldByVol when only byVol is set. With neither flag, or no such property, nothing
        /// changes. Rows follow bt's length, and true is returned in every case.
        /// </summary>
        private bool SetMicroCutYieldResult(IAfamAssay assay, List<double> bt, bool byWt, bool byVol, double[] ResultComp)
        {
            // Set the cut yield by weight or volume
            IEnumerable<IAfamPropertyInstance> Props = null;
            if (byWt)
                Props = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            else if (byVol)
                Props = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");

            if (null != Props && Props.Count() > 0)
            {
                int idx = assay.MicroCuts.Properties.IndexOf(Props.First());

                for (int i = 0; i < bt.Count; i++)
                {
                    assay.MicroCuts[i, idx].ValueSI = ResultComp[i];
                }

            }
            return true;
        }

    }
}
