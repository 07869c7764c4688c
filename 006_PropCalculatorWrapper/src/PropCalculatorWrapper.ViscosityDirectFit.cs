/*
 * Fits kinematic viscosity curves across an assay's microcuts, one curve per reference
 * temperature, and writes them into the microcut property table. PopulateViscosityDirectFit drives
 * the work. It reads the input viscosities, lets AddAnchorPointToViscData rebuild them around each
 * input cut's own curve, and fits or generates an index curve for each temperature.
 * GenerateViscosityCurve supplies the fallback curves. SetViscosityIndexToMicroCut stores the
 * curves. The stored curves are then shifted toward the input data and, when bulk matching is
 * requested, adjusted over five passes. All steps share the assay's microcut table, so each pass
 * reads what the previous one wrote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region DirectFit

        /// <summary>
        /// Order matters here: input data is gathered and anchored first, then curves are built,
        /// stored, shifted to the inputs, re-read from the microcut table and stored again, and
        /// only then matched to bulk values.
        /// </summary>
        private void PopulateViscosityDirectFit(IAfamAssay assay)
        {
            Dictionary<IAfamCutDescription, Dictionary<double, double>> oriInputViscValues;
            // ViscValues maps each temperature to the cuts that have a viscosity there.
            // oriInputViscValues holds the same data grouped by cut. If the first read finds
            // nothing at all, the read is repeated with the flag set to true.
            Dictionary<double, Dictionary<IAfamCutDescription, double>> ViscValues = GetInputSummaryViscosityData(assay, false, out oriInputViscValues);
            if (ViscValues.Count == 0 && oriInputViscValues.Count == 0) ViscValues = GetInputSummaryViscosityData(assay, true, out oriInputViscValues);
            // Modify ViscValues to incorporate whole crude Anchor point
            AddAnchorPointToViscData(ViscValues, oriInputViscValues);
            // Sorted by reference temperature; each list holds one index value per microcut, in
            // cut order, which SetViscosityIndexToMicroCut relies on when indexing by cut
            // position.
            SortedList<double, List<double>> AllMCViscData = new SortedList<double, List<double>>();
            // Start at extreme values so that the first recorded cut replaces both; despite the Y
            // names, they track the smallest and largest centroid temperature of the usable input
            // cuts.
            double MaxY = -1e+35;
            double MinY = 1e+35;
            IAfamPropertyInstance CentroidBoilTemp = assay.CreatePropertyInstance("CentroidBoilTemp");
            foreach (double ViscTemp in ViscValues.Keys.ToList())
            {
                Dictionary<IAfamCutDescription, double> CutProp = ViscValues[ViscTemp];
                if (CutProp.Count() == 0) continue;
                List<double> XList = new List<double>();
                List<double> YList = new List<double>();
                List<double> AllMCXList = new List<double>();
                List<double> AllMCYList = new List<double>();

                for (int iCutIndex = 0; iCutIndex < CutProp.Count; iCutIndex++)
                {
                    IAfamCutDescription cut = CutProp.Keys.ElementAt(iCutIndex);
                    // The cut's centroid boiling temperature is the X value; cuts for which
                    // ReCutProperty returns FEMPTY are skipped before either list grows, so XList
                    // and YList stay paired.
                    double XValue = ReCutProperty(assay, CentroidBoilTemp, cut);
                    if (XValue == FEMPTY) continue;
                    XList.Add(XValue);
                    double YValue = CutProp[cut];
                    double YValueI = PC_ViscosityIndex3(YValue);
                    YList.Add(YValueI);
                    // Remember min and max
                    MaxY = Math.Max(MaxY, XValue);
                    MinY = Math.Min(MinY, XValue);
                }

                // The mid-temperature of every microcut is the X at which the fitted curve is
                // evaluated. Placeholder IBP/FBP bounds are replaced by the assay's own boiling
                // points, so for example a cut from 200 to 250 gives 225.
                for (int iCutIndex = 0; iCutIndex < assay.MicroCuts.Cuts.Cuts.Count(); iCutIndex++)
                {
                    IAfamCutDescription cut = assay.MicroCuts.Cuts.Cuts.ElementAt(iCutIndex);
                    double LowerTemp = cut.LowerTemperature.ValueSI;
                    if (Math.Abs(LowerTemp - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol)
                        LowerTemp = assay.InitialBoilingPoint.ValueSI;
                    double UpperTemp = cut.UpperTemperature.ValueSI;
                    if (Math.Abs(UpperTemp - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                        UpperTemp = assay.FinalBoilingPoint.ValueSI;
                    double MidTemp = (LowerTemp + UpperTemp) / 2;
                    AllMCXList.Add(MidTemp);
                }

                bool FitCurve = false;
                // A curve is fitted only from three or more usable points; with two or fewer, the
                // index is interpolated in temperature between the generated 100F and 210F curves
                // instead.
                if (XList.Count() > 2) FitCurve = true;
                if (FitCurve)
                {
                    // Fit this curve
                    GenerateLinearCurveViscosity(assay, XList, YList, AllMCXList, out AllMCYList);
                    if (!AllMCViscData.Keys.Contains(ViscTemp))
                        AllMCViscData.Add(ViscTemp, AllMCYList);
                }
                else // point <= 2
                {
                    // some kinematic data point are less than 2 in the entire column. Need to generate all points across
                    //Generate ViscIndex curve analytically for 100F and 210F.
                    // Then do linear interpolation to generate the ViscIndex for the current array of MicroCuts.

                    // Calculate the  ViscIndex analytically from kinematic viscosity of 100F and 210F
                    List<double> ViscIndex_100F = new List<double>();
                    List<double> ViscIndex_210F = new List<double>();
                    GenerateViscosityCurve(assay, out ViscIndex_100F, out ViscIndex_210F);
                    
                    // Generate the viscosity for the microcuts
                    List<double> All_ViscIndex = new List<double>();
                    double Temp1 = 37.78; // Celsius
                    double Temp2 = 98.89;
                    for (int i = 0; i < ViscIndex_100F.Count(); i++)
                    {
                        double ViscIndex1 = ViscIndex_100F[i];
                        double ViscIndex2 = ViscIndex_210F[i];
                        // Linear in temperature between the two reference curves, for example at
                        // 50 C with indices 1.0 at 100F and 0.5 at 210F: 1.0 + 12.22 × (−0.5) /
                        // 61.11 ≈ 0.9.
                        double ViscIndex = ViscIndex1 + ((ViscTemp - Temp1) * (ViscIndex2 - ViscIndex1) / (Temp2 - Temp1));
                        All_ViscIndex.Add(ViscIndex);
                    }
                    if (!AllMCViscData.Keys.Contains(ViscTemp))
                        AllMCViscData.Add(ViscTemp, All_ViscIndex);
                }
            }
            // At least two temperature curves are needed. When none were built, both generated
            // curves are added; when one was built, the generated curve farther from its
            // temperature is added.
            if (AllMCViscData.Count < 2)
            {
                List<double> ViscIndex_100F = new List<double>(); 
                List<double> ViscIndex_210F = new List<double>();
                GenerateViscosityCurve(assay, out ViscIndex_100F, out ViscIndex_210F);
                if (AllMCViscData.Count == 0)
                {
                    if (!AllMCViscData.Keys.Contains(98.89)) // Celsius for 210F
                        AllMCViscData.Add(98.89, ViscIndex_210F);
                    if (!AllMCViscData.Keys.Contains(37.78)) // Celsius for 100F
                        AllMCViscData.Add(37.78, ViscIndex_100F);
                }
                else if (AllMCViscData.Count == 1)
                {
                    // Midpoint is 68.335 C; an existing curve at 40 C lies below it, so the 210F
                    // curve is added, while one at 80 C gets the 100F curve.
                    double MidPoint100F210F = (37.78 + 98.89) / 2;
                    double OrigKeyValue = ViscValues.Keys.ElementAt(0);
                    if (OrigKeyValue < MidPoint100F210F)
                    {
                        if (!AllMCViscData.Keys.Contains(98.89)) // Celsius
                            AllMCViscData.Add(98.89, ViscIndex_210F);
                    }
                    else
                    {
                        if (!AllMCViscData.Keys.Contains(37.78)) // Celsius
                            AllMCViscData.Add(37.78, ViscIndex_100F);
                    }
                }
            }
            PreventViscosityCurveCrossing(assay, AllMCViscData, MinY, MaxY);
            Dictionary<double, IAfamPropertyInstance> ViscosityInstance = new Dictionary<double, IAfamPropertyInstance>();
            // Stores the first set of curves and fills ViscosityInstance, which maps each
            // reference temperature to its microcut property instance and is used by every later
            // shift.
            SetViscosityIndexToMicroCut(assay, AllMCViscData, ViscosityInstance);
            PureViscosity(assay);

            // Temperatures at which a whole-crude value is added from the bulk output are recorded
            // here, so that the second pass can drop them from the data it matches against.
            List<double> BlockedViscTemp = new List<double>();
            if (assay.AdvSetting.ViscosityOption == ViscosityFitOption.DirectFit)
            {
                if (ViscValues.Count() > 0)
                {
                    // if kv is the bulk output, add the bulk output to Viscosity Data and do the project
                    if (assay.PropertyBulkOptions.GetPropertyOption("KinematicViscosity") == BulkOption.OutputOnly) // KV is the bulk output
                    {
                        Dictionary<IAfamCutDescription, Dictionary<double, double>> originalViscData;
                        Dictionary<double, Dictionary<IAfamCutDescription, double>> newviscValues = GetInputSummaryViscosityData(assay, true, out originalViscData);
                        foreach (var kvp in newviscValues)
                        {
                            IAfamCutDescription inputCutKey = null; double inputviscValue = FEMPTY;
                            foreach (var IAfamCutDescript in kvp.Value)
                                if (IsWholeCrude(IAfamCutDescript.Key))
                                {
                                    inputCutKey = IAfamCutDescript.Key; inputviscValue = IAfamCutDescript.Value;
                                }
                            // A temperature with no whole-crude entry, or with an empty value,
                            // contributes nothing.
                            if (inputCutKey == null || inputviscValue == FEMPTY) continue;
                            if (ViscValues.ContainsKey(kvp.Key))
                            {
                                if (ViscValues[kvp.Key].ContainsKey(inputCutKey)) continue;
                                ViscValues[kvp.Key].Add(inputCutKey, inputviscValue);
                                // to remember which one we add as kv is the bulk output
                                BlockedViscTemp.Add(kvp.Key);
                            }
                        }
                    }
                    DoShiftViscDirectFit(assay, ViscValues, ViscosityInstance);
                }
            }
            // move all MCViscData temperatures to match the normalized curve above
            SortedList<double, List<double>> NewMCViscData = new SortedList<double, List<double>>();
            // The shift changes values in the microcut table, so the curves are rebuilt from the
            // table, keyed by each instance's reference temperature, before crossings are checked
            // again.
            for (int ViscMCIndex = 0; ViscMCIndex < ViscosityInstance.Count(); ViscMCIndex++)
            {
                IAfamPropertyInstance viscSystemKey = ViscosityInstance.Values.ElementAt(ViscMCIndex);
                int index = assay.MicroCuts.Properties.IndexOf(viscSystemKey);
                List<double> valueByViscIndex = new List<double>();

                for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                {
                    valueByViscIndex.Add(assay.MicroCuts[i, index].ValueSI);
                }
                NewMCViscData.Add(viscSystemKey.Parameter.ValueSI, valueByViscIndex);
            }
            PreventViscosityCurveCrossing(assay, NewMCViscData, MinY, MaxY);
            Dictionary<double, IAfamPropertyInstance> ViscosityInstance2 = new Dictionary<double, IAfamPropertyInstance>();
            SetViscosityIndexToMicroCut(assay, NewMCViscData, ViscosityInstance2);

            // Second pass
            IAfamProperty kinematicViscosityProperty = _propTable.Find("KinematicViscosity");
            // Bulk matching runs when the option is direct fit on reference or output only, or
            // when the property itself asks for its bulk value to be adjusted.
            if ((assay.PropertyBulkOptions.GetPropertyOption("KinematicViscosity") == BulkOption.DirectFitOnReference ||
                assay.PropertyBulkOptions.GetPropertyOption("KinematicViscosity") == BulkOption.OutputOnly) ||
                (kinematicViscosityProperty != null && kinematicViscosityProperty.AdjustBulkValue))
            {
                Dictionary<IAfamCutDescription, Dictionary<double, double>> OriginalViscData;
                Dictionary<double, Dictionary<IAfamCutDescription, double>> NewViscValues = GetInputSummaryViscosityData(assay, true, out OriginalViscData);
                // For output-only bulk, temperatures whose whole-crude value was already used in
                // the shift above are removed, so they are not used a second time as bulk targets.
                if (assay.PropertyBulkOptions.GetPropertyOption("KinematicViscosity") == BulkOption.OutputOnly)
                {
                    foreach (double value in BlockedViscTemp)
                    {
                        if (NewViscValues.ContainsKey(value)) NewViscValues.Remove(value);
                    }
                }
              
                

                if (NewViscValues.Count() > 0)
                {
                    // KV is the bulk --> Adjust the MC curves until predicting to KV Bulk values
                    int Idx = 0;
                    // Exactly five rounds. Each shifts toward the bulk values, re-reads the table,
                    // checks crossings again and rewrites the curves, so each round starts from
                    // the previous round's output.
                    while (Idx < 5)
                    {
                        // Shift the MC curves with the bulk values as reference, always 5 iterations
                        DoShiftViscDirectFitMatchBulk(assay, NewViscValues, ViscosityInstance);
                        //Do the first shifts, and then change all the MC plots
                        NewMCViscData.Clear();
                        for (int ViscMCIndex = 0; ViscMCIndex < ViscosityInstance.Count(); ViscMCIndex++)
                        {
                            IAfamPropertyInstance viscSystemKey = ViscosityInstance.Values.ElementAt(ViscMCIndex);
                            int index = assay.MicroCuts.Properties.IndexOf(viscSystemKey);
                            List<double> valueByViscIndex = new List<double>();

                            for (int iCutIndex = 0; iCutIndex < assay.MicroCuts.Cuts.Cuts.Count(); iCutIndex++)
                            {
                                valueByViscIndex.Add(assay.MicroCuts[iCutIndex, index].ValueSI);
                            }
                            NewMCViscData.Add(viscSystemKey.Parameter.ValueSI, valueByViscIndex);
                        }
                        //Prevent there being any crossing again
                        PreventViscosityCurveCrossing(assay, NewMCViscData);
                        //ReSet the viscosity Instances
                        ViscosityInstance2.Clear();
                        SetViscosityIndexToMicroCut(assay, NewMCViscData, ViscosityInstance2);
                        Idx++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds fallback index curves at 100F and 210F for every microcut, estimated from each
        /// cut's standard liquid density and centroid boiling temperature, and then interpolated
        /// over all cut temperatures.
        /// </summary>
        private void GenerateViscosityCurve(IAfamAssay assay, out List<double> GenValue100F, out List<double> GenValue210F)
        {
            double[] Density_Camus = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            double[] WTAVT_cut = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
            GenValue100F = new List<double>();
            GenValue210F = new List<double>();

            List<double> ViscIndex_100F_X = new List<double>();
            List<double> ViscIndex_100F_Y = new List<double>();
            List<double> TempX = new List<double>();
            List<double> All_X = new List<double>();

            //--- Calculate Kinematic viscosities using Twu correlation
            int imax = Density_Camus.Count();
            for (int i = 0; i < imax; i++)
            {
                // Every cut's temperature goes into All_X, so both output lists have one entry per
                // microcut. Cuts above 923.15 are left out of the fitting points and get their
                // values only from GenerateLinearCurve.
                All_X.Add(WTAVT_cut[i]);
                if (WTAVT_cut[i] > 923.15)
                    continue;
                TempX.Add(WTAVT_cut[i]);
                double ViscSUS100 = FEMPTY;
                double ViscSUS210 = FEMPTY;
                // Cuts below 300 use fixed viscosities instead of the correlation.
                if (WTAVT_cut[i] < 300.0)
                {
                    ViscSUS100 = 0.4;
                    ViscSUS210 = 0.3;
                }
                else
                {
                    PC_Blend_TwuVisc(Density_Camus[i], WTAVT_cut[i], ref ViscSUS100, ref ViscSUS210);
                }
                // A negative, infinite or NaN correlation result is replaced by a fixed value, so
                // the index conversion always gets a finite input of zero or more.
                if (ViscSUS100 < 0.0 || Double.IsInfinity(ViscSUS100) || Double.IsNaN(ViscSUS100))
                    ViscSUS100 = 4.785;  // Can't allow <=0.0!!
                if (ViscSUS210 < 0.0 || Double.IsInfinity(ViscSUS210) || Double.IsNaN(ViscSUS210))
                    ViscSUS210 = 3.276;

                double ViscV1 = PC_ViscosityIndex3(ViscSUS100);
                double ViscV2 = PC_ViscosityIndex3(ViscSUS210);

                ViscIndex_100F_X.Add(ViscV1);
                // Despite the _X/_Y names, this list holds the 210F indices, paired with the 100F
                // indices in the other list.
                ViscIndex_100F_Y.Add(ViscV2);
            }
            //now interpolate points
            GenerateLinearCurve(TempX, ViscIndex_100F_X, All_X, out GenValue100F, true, true);
            GenerateLinearCurve(TempX, ViscIndex_100F_Y, All_X, out GenValue210F, true, true);
        }
      
        /// <summary>
        /// Copies both axes into stack buffers and asks Blend_spline for the value at one X. FEMPTY
        /// is returned when Blend_spline leaves the output unchanged.
        /// </summary>
        private unsafe double InterpolateSplineCurve(List<double> Xaxis,List<double> Yaxis, double GivenX)
        {
            double FinalValue = FEMPTY;
            int datasize = Xaxis.Count;
            double* pDataX = stackalloc double[datasize];
            for (int i = 0; i < datasize; i++)
                pDataX[i] = Xaxis[i];
            double* pDataY = stackalloc double[datasize];
            for (int i = 0; i < datasize; i++)
                pDataY[i] = Yaxis[i];
            double* pValueX = stackalloc double[1];
            double* pValueY = stackalloc double[1];
            *pValueX = GivenX;
            *pValueY = FEMPTY;
            Blend_spline(datasize, pDataX, pDataY, 1, pValueX, pValueY);
            if (*pValueY != FEMPTY)
                FinalValue = *pValueY;
            return FinalValue;
        }

        /// <summary>
        /// Gives each input cut its own index curve, evaluated at every temperature in ViscValues.
        /// It then rebuilds ViscValues column by column from those curves, converting back to
        /// viscosity. ViscTempList is captured before ViscValues is cleared, so the same
        /// temperatures are rebuilt.
        /// </summary>
        private void AddAnchorPointToViscData(Dictionary<double, Dictionary<IAfamCutDescription, double>> ViscValues, Dictionary<IAfamCutDescription, Dictionary<double, double>> viscvaluesByCut)
        {
            Dictionary<IAfamCutDescription, Dictionary<double, double>> AnchorData =
                new Dictionary<IAfamCutDescription, Dictionary<double, double>>();
            List<double> ViscTempList = ViscValues.Keys.ToList();
            foreach (IAfamCutDescription InputViscCut in viscvaluesByCut.Keys.ToList())
            {
                // For a given IF, split xdata and ydata pair into two temporary arrays.
                Dictionary<double, double> InputPair = viscvaluesByCut[InputViscCut];
                if (InputPair.Count() < 1) continue;
                List<double> InputXList = InputPair.Keys.ToList();
                List<double> InputYList = InputPair.Values.ToList();
                for (int i = 0; i < InputYList.Count(); i++)
                {
                    // Curves are built in index space; values are converted back only when the
                    // table is rebuilt.
                    InputYList[i] = PC_ViscosityIndex3(InputYList[i]);
                }
                List<double> yData = new List<double>();
                
                // '2. Do cubic - spline of these TBP data of two points(or linear fit)
                Dictionary<double, double> ViscDict = new Dictionary<double, double>();
                // for some crudes, a cut have more than 2 kv data
                if (InputXList.Count() > 2) // Valdivia crude
                {
                    // GenerateCurve evaluates the fit at every temperature in ViscTempList, and
                    // yData is read at the same positions.
                    GenerateCurve(InputXList, InputYList, ViscTempList, out yData);
                    for (int i = 0; i < ViscTempList.Count(); i++)
                    {
                        ViscDict.Add(ViscTempList[i], yData[i]);
                    }
                }
                else if (InputXList.Count() == 2) // most crudes have 2 kv data per cut
                {
                    // A straight line through the two points that reproduces both inputs. With
                    // points (20, 2) and (40, 1), a temperature of 30 gives 2 + 1 × (−10) / 20 =
                    // 1.5.
                    double TP2 = InputXList[0];
                    double TP1 = InputXList[1];
                    double KV60F = InputYList[0];
                    double KV210F = InputYList[1];

                    for (int i = 0; i < ViscTempList.Count(); i++)
                    {
                        double ViscValue = KV60F + (KV60F - KV210F) * (TP2 - ViscTempList[i]) / (TP1 - TP2);
                        ViscDict.Add(ViscTempList[i], ViscValue);
                    }
                }
                else if (InputXList.Count() == 1) // cut have 1 kv data 
                {
                    // For this cut, inputpair only have one element, don't need to do anything ; leave this loop
                    ViscDict.Add(InputXList[0], InputYList[0]);
                }
                else // there is no data in this cut
                {
                    continue;
                }

                if(!AnchorData.ContainsKey(InputViscCut))
                    AnchorData.Add(InputViscCut, ViscDict);
            }
            // With no usable cut data, ViscValues is left exactly as it was read.
            if (AnchorData.Count() == 0) return;
            // Now that we have the winning curve, rebuild kinematic viscosity input table with 'WC Data
            ViscValues.Clear();

            // for every temperatures
            for (int iScl = 0; iScl < ViscTempList.Count(); iScl++)
            {
                double Rtemp = ViscTempList[iScl];
                // get original list then update this list
                Dictionary<IAfamCutDescription, double> SummaryCol = new Dictionary<IAfamCutDescription, double>();
                // create new kv data for temperature
                for (int iTempKey = 0; iTempKey < AnchorData.Count(); iTempKey++)
                {
                    IAfamCutDescription InputCutKey = AnchorData.ElementAt(iTempKey).Key;
                    Dictionary<double, double> tempPair = AnchorData[InputCutKey];
                    for (int iTemp = 0; iTemp < tempPair.Count(); iTemp++)
                    {
                        //Replace this key value pair
                        double temp = tempPair.ElementAt(iTemp).Key;
                        // Temperatures match within 0.1, and each cut contributes at most one
                        // value per temperature. A temperature that matches nothing still gets an
                        // empty column, which the caller skips.
                        if (Math.Abs(temp - Rtemp) < 0.1)
                        {
                            double viscIndx = tempPair.Values.ElementAt(iTemp);
                            double ViscReal = PC_ViscosityFromIndex3Mix(viscIndx);
                            // only keep viscosities within the valid range
                            if (!SummaryCol.ContainsKey(InputCutKey) && ViscReal > 0.2 && ViscReal < 1e+10)
                                SummaryCol.Add(InputCutKey, ViscReal);
                        }
                    }
                }

                ViscValues.Add(Rtemp, SummaryCol);
            }
        }

        /// <summary>
        /// For each reference temperature, finds the kinematic viscosity instance whose parameter
        /// is within tolerance of it, or creates one. It sets the parameter and records the pair in
        /// ViscosityInstance, then writes the curve into every microcut after _pureIndex.
        /// ViscosityInstance must not already hold these temperatures, because Add throws on a
        /// duplicate.
        /// </summary>
        private void SetViscosityIndexToMicroCut(IAfamAssay assay, SortedList<double, List<double>> AllMCViscIndxData, Dictionary<double, IAfamPropertyInstance> ViscosityInstance)
        {
            // Visc index data is in AllMCViscData which contains one set of ViscIndex for each Ref Temp
            // 1st key Ref Temp, 2ed key ViscIndx
            foreach (double refTemp in AllMCViscIndxData.Keys.ToList())
            {
                IAfamPropertyInstance ViscSysKey = null;
                // Create Viscosity properties in _xlIface
                // Add it to assay.MicroCuts
                IEnumerable<IAfamPropertyInstance> Viscs = assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");
                if (Viscs.Any())
                {
                    bool exist = false;
                    foreach (var visc in Viscs)
                    {
                        if (Math.Abs(visc.Parameter.ValueSI - refTemp) < AFAMPreDefineValue.Tol)
                        {
                            exist = true;
                            ViscSysKey = visc;
                            break;
                        }
                    }
                    if (!exist)
                        ViscSysKey = assay.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                }
                else
                {
                    ViscSysKey = assay.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                }
                ViscSysKey.Parameter.ValueSI = refTemp;
                int index = assay.MicroCuts.Properties.IndexOf(ViscSysKey);
                ViscosityInstance.Add(refTemp, ViscSysKey);

                double UpperLimit = ViscSysKey.Property.UpperLimit;

                // Cuts up to and including _pureIndex are never written here. Entries equal to
                // FEMPTY leave the existing cell unchanged.
                for (int iCutIndex = _pureIndex + 1; iCutIndex < assay.MicroCuts.Cuts.Length; iCutIndex++)
                {
                    if (AllMCViscIndxData[refTemp][iCutIndex] == FEMPTY) continue;
                    if (assay.MicroCuts[iCutIndex, index] == null)
                    {
                        IAfamPropertyValue newValue = assay.MicroCuts.CreateAt(iCutIndex, index);
                        newValue.VType = AfamValueType.NULL;
                        {
                            { //make sure viscosity don't goto too high
                                // When the viscosity converted from the index exceeds the
                                // property's upper limit, a fixed capped value is stored instead
                                // of the curve value. A missing cell is created first, with its
                                // value type set to NULL.
                                if (PC_ViscosityFromIndex3Mix(AllMCViscIndxData[refTemp][iCutIndex]) > UpperLimit)
                                    newValue.ValueSI = Math.Log(Math.Log(9.9e+34));
                                else
                                    newValue.ValueSI = AllMCViscIndxData[refTemp][iCutIndex];
                            }
                        }
                    }
                    else
                    {
                        //make sure viscosity don't goto too high
                        if (PC_ViscosityFromIndex3Mix(AllMCViscIndxData[refTemp][iCutIndex]) > UpperLimit)
                            assay.MicroCuts[iCutIndex, index].ValueSI = Math.Log(Math.Log(9.9e+34));
                        else
                            assay.MicroCuts[iCutIndex, index].ValueSI = AllMCViscIndxData[refTemp][iCutIndex];
                    }
                }
            }
        }

        #endregion
    }
}
