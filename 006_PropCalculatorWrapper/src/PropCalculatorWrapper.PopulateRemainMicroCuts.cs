/*
 * Fills in microcut property values from assay cut data by interpolating over boiling temperature,
 * and re-derives per-cut values from the results. PopulateRemainMicroCuts collects raw input
 * values per property, keyed by each cut's centroid temperature. It can first widen the cut set
 * with InsertOverlappingCuts, and it writes the interpolated results into the assay's MicroCuts
 * table. The spline and shift methods interpolate a property onto microcut temperatures, clamp the
 * results to the property limits and write them into existing microcut cells. They then re-cut the
 * property over a list of cuts in parallel and leave the results in CalculatedValues.
 * ReEvaluatePropertyValues and PopulateMCPropForGuidePtTable follow the same pattern of computing
 * values per cut and storing them on CalculatedValues or on the microcut table.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using BelneLia.TorroRex.Infrastructure;


    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region Private Methods Calcualtion Preperation

        /// <summary>
        /// Interpolates every raw-data property not named in the exchange list onto newTemps and
        /// stores the results in assay.MicroCuts, one value per microcut. Properties whose property
        /// definition has GenerateMicrocut off, or that yield no interpolated values, are left
        /// untouched. A property that is missing from the microcut table is created there.
        /// </summary>
        private void PopulateRemainMicroCuts(IAfamAssay assay, bool bMolMethod, IAfamUnitValue uvc, List<double> newTemps, List<IAfamCutDescription> validCuts)
        {
            // Both dictionaries are keyed by property name and kept aligned by position: entry k
            // of the input list is the value measured on the cut whose centroid is entry k of the
            // temp list.
            Dictionary<string, List<double>> iExistingInputList = new Dictionary<string, List<double>>();
            Dictionary<string, List<double>> iExistingTempList = new Dictionary<string, List<double>>();
            // Property names in this list are skipped during collection, so they are never
            // interpolated here.
            List<string> newTempExcgList = new List<string>();
            #region Temp exchange list
            newTempExcgList.Add("APIGravity");
            newTempExcgList.Add("CutYieldByWt");
            newTempExcgList.Add("CutYieldByVol");
            newTempExcgList.Add("MolecularWeight");
            newTempExcgList.Add("StdLiquidDensity");
            newTempExcgList.Add("CriticalTemperature");
            newTempExcgList.Add("CriticalPressure");
            newTempExcgList.Add("CharacteristicVolume");
            newTempExcgList.Add("OmegaSRK");
            newTempExcgList.Add("KinematicViscosity");
            newTempExcgList.Add("DynamicViscosity");
            newTempExcgList.Add("LiquidDensity");
            newTempExcgList.Add("RefractIdx");
            newTempExcgList.Add("TotalAcidNumber");
            newTempExcgList.Add("WaxContent");
            newTempExcgList.Add("ParaffinsByVol");
            newTempExcgList.Add("NaphthenesByVol");
            newTempExcgList.Add("AromByVol");
            newTempExcgList.Add("ParaffinsByWt");
            newTempExcgList.Add("NaphthenesByWt");
            newTempExcgList.Add("AromByWt");
            newTempExcgList.Add("MassComposition");
            newTempExcgList.Add("VolumeComposition");
            newTempExcgList.Add("MoleComposition");
            newTempExcgList.Add("CutYieldByMol");

            // The mol method excludes further properties. A few names repeat entries above, which
            // has no effect because the list is only used with Contains.
            if (bMolMethod)
            {
                newTempExcgList.Add("SulfurByWt");
                newTempExcgList.Add("ThiophenesByWt");
                newTempExcgList.Add("ThiophenesByVol");
                newTempExcgList.Add("TotalAcidNumber");
                newTempExcgList.Add("C5Mass");
                newTempExcgList.Add("C5Vol");
                newTempExcgList.Add("N+2A");
                newTempExcgList.Add("N+A");
                newTempExcgList.Add("SulfideByWt");
                newTempExcgList.Add("nC7ByWt");
                newTempExcgList.Add("NaphthenicAcidByWt");
                newTempExcgList.Add("NaphthenicAcidByVol");
                newTempExcgList.Add("SaturatesByVol");
                newTempExcgList.Add("SaturatesByWt");
                newTempExcgList.Add("RefractIdx");
                newTempExcgList.Add("NaphthalenesByVol");
                newTempExcgList.Add("NaphthalenesByWt");
                newTempExcgList.Add("nParaffinsByVol");
                newTempExcgList.Add("nParaffinsByWt");
                newTempExcgList.Add("isoParaffinsByVol");
                newTempExcgList.Add("isoParaffinsByWt");
                newTempExcgList.Add("AnilineGravityProduct");
                newTempExcgList.Add("DieselIndex");
            }
            #endregion
            IAfamPropertyInstance centroidinst = assay.CreatePropertyInstance("CentroidBoilTemp");
            // The cuts are copied so that overlapping cuts inserted below change only this local
            // list and not the caller's validCuts.
            List<IAfamCutDescription> testCuts = validCuts.ToList();

            // Under aggressive shifting, extra raw-data cuts whose centroids lie at least 5
            // degrees from their neighbours are merged into the list, which gives the
            // interpolation more points.
            if (assay.AdvSetting.ShiftingMethod == ShiftMethod.Aggressive)
                InsertOverlappingCuts(assay, testCuts);

            foreach (IAfamCutDescription cut in testCuts)
            {
                double lowTemp = 0;
                double highTemp = 0;
                // A lower bound equal, within Tol, to the IBP marker value stands for the assay's
                // initial boiling point, so that real temperature is used instead of the marker.
                // The upper bound is handled the same way with FBP.
                if (Math.Abs(cut.LowerTemperature.GetValueInUnits(uvc) - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol)
                    lowTemp = assay.InitialBoilingPoint.ValueSI;
                else
                    lowTemp = cut.LowerTemperature.GetValueInUnits(uvc);
                if (Math.Abs(cut.UpperTemperature.GetValueInUnits(uvc) - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                    highTemp = assay.FinalBoilingPoint.ValueSI;
                else
                    highTemp = cut.UpperTemperature.GetValueInUnits(uvc);
                // Fallback centroid is the midpoint of the bounds; for a cut from 100 to 200 it is
                // 150. It is replaced by the re-cut centroid whenever one can be computed.
                double centroidrecalced = (lowTemp + highTemp) / 2;

                double recutcentroid = ReCutProperty(assay, centroidinst, cut);
                if (recutcentroid != FEMPTY)
                    centroidrecalced = recutcentroid;

                var rawVals = assay.MergedRawData.ValuesForCut(cut);
                // Any exception while reading a cut's values abandons the rest of that cut only;
                // the loop goes on with the next cut, and values already added for the cut stay in
                // the lists.
                try
                {
                    foreach (var val in rawVals)
                    {
                        string propname = val.Key.Property.Name;
                        if (newTempExcgList.Contains(propname))
                            continue;
                        if (iExistingInputList.ContainsKey(propname))
                        {
                            double inprop = FEMPTY;
                            // A value counts only if its type is not Empty and its SI value is not
                            // the FEMPTY marker; otherwise that property gets no point for this
                            // cut.
                            if (val.Value.VType != IAfamVariableType.Empty)
                                inprop = val.Value.ValueSI;
                            if (inprop == FEMPTY)
                                continue;
                            // Value and temperature are appended together so the two lists stay
                            // the same length.
                            iExistingInputList[propname].Add(inprop);
                            iExistingTempList[propname].Add(centroidrecalced);

                        }
                        else
                        {
                            // First usable value for this property, so both lists are created with
                            // one entry each.
                            var l = new List<double>();
                            double inprop = FEMPTY;
                            if (val.Value.VType != IAfamVariableType.Empty)
                                inprop = val.Value.ValueSI;
                            if (inprop == FEMPTY)
                                continue;
                            l.Add(inprop);
                            iExistingInputList.Add(propname, l);
                            var l2 = new List<double>();
                            l2.Add(centroidrecalced);
                            iExistingTempList.Add(propname, l2);

                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            #region Existing inputs
            foreach (var kv in iExistingInputList)
            {
                var e1 = assay.MergedRawData.Properties.PropertyInstancesForProperty(kv.Key);
                // The key was read from this same raw data, so at least one instance is expected;
                // First throws if there is none.
                var pnam = e1.First();
                if (!pnam.Property.GenerateMicrocut)
                    continue;
                var newPropVals = new List<double>();
                // Maps the collected (centroid temperature, value) points onto newTemps and
                // appends the results to newPropVals.
                GetMicroCutProperty(iExistingTempList[kv.Key], kv.Value, newTemps, newPropVals, kv.Key, assay);
                if (newPropVals.Count <= 0)
                    continue;
                var e = assay.MicroCuts.Properties.PropertyInstancesForProperty(kv.Key);
                if (e.Count() > 0)
                {

                    var index = assay.MicroCuts.Properties.IndexOf(e.First());
                    // newPropVals is read by microcut position, so it needs at least as many
                    // entries as there are microcuts.
                    for (int microCut = 0; microCut < assay.MicroCuts.Cuts.Length; ++microCut)
                    {
                        IAfamPropertyValue val = assay.MicroCuts[microCut, index];
                        // Cells that do not exist yet are created before the value is set.
                        if (val == null)
                            val = assay.MicroCuts.CreateAt(microCut, index);
                        val.SetValueSI(newPropVals[microCut], false);
                    }
                }
                else
                {
                    // The property is new to the microcut table, so the instance and every cell
                    // are created here.
                    IAfamPropertyInstance microprop = assay.MicroCuts.Properties.CreatePropertyInstance(kv.Key);
                    var index = assay.MicroCuts.Properties.IndexOf(microprop);
                    for (int microCut = 0; microCut < assay.MicroCuts.Cuts.Length; ++microCut)
                    {
                        var val = assay.MicroCuts.CreateAt(microCut, index);
                        val.SetValueSI(newPropVals[microCut], false);

                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Inserts raw-data cuts into validCuts by centroid temperature, keeping only those at
        /// least bufferTemp away from the neighbours they would sit between. The walk assumes
        /// validCuts is already in ascending centroid order. Each inserted cut becomes a neighbour
        /// for later candidates.
        /// </summary>
        private void InsertOverlappingCuts(IAfamAssay assay, List<IAfamCutDescription> validCuts)
        {
            if (validCuts.Count() <= 0)
                return;
            // Minimum centroid separation, in the units CentroidPoint returns.
            double bufferTemp = 5.0;
            if (validCuts.Count() > 0)
            {
                foreach (IAfamCutDescription cutTest in assay.MergedRawData.Cuts.Cuts)
                {
                    // Cuts already in the list and whole-crude cuts are never inserted.
                    if (validCuts.Contains(cutTest) || IsWholeCrude(cutTest))
                        continue;
                    IAfamPropertyInstance centroidinst = assay.CreatePropertyInstance("CentroidBoilTemp");
                    double centroidvalTest = CentroidPoint(assay, cutTest);

                    IAfamCutDescription cutRef = validCuts[0];
                    double centroidvalRef = CentroidPoint(assay, cutRef);
                    // A candidate more than bufferTemp below the first cut goes to the front; with
                    // a first centroid of 400, a candidate at 390 is inserted and one at 397 is
                    // not.
                    if (centroidvalTest < (centroidvalRef - bufferTemp))
                    {
                        validCuts.Insert(0, cutTest);
                    }
                    else
                    {
                        double centroidvalCur = FEMPTY;
                        int index;
                        // Walks adjacent pairs (ref, cur) until the candidate falls strictly
                        // between them. If no pair matches, ref ends as the last centroid and
                        // index equals the count.
                        for (index = 1; index < validCuts.Count(); ++index)
                        {
                            centroidvalCur = CentroidPoint(assay, validCuts[index]);
                            if (centroidvalTest > centroidvalRef && (centroidvalTest < centroidvalCur))
                            {
                                break;
                            }
                            centroidvalRef = centroidvalCur;
                        }

                        // last bit

                        if (index == validCuts.Count())
                        {
                            // Past the end, the candidate is appended only if it lies more than
                            // bufferTemp above the last centroid.
                            if (centroidvalTest > (centroidvalRef + bufferTemp))
                                validCuts.Add(cutTest);
                        }
                        else
                        {
                            // Example: centroids 400, 450, 500 and candidate 470 stop at index 2
                            // (450 < 470 < 500); 470 > 455 and 470 < 495, so it is inserted at
                            // index 2. A candidate at 452 stops there too but fails the buffer
                            // test and is dropped.
                            if (centroidvalTest > (centroidvalRef + bufferTemp) && (centroidvalTest < (centroidvalCur - bufferTemp)))
                                validCuts.Insert(index, cutTest);


                        }
                    }
                }
            }

        }
        #endregion
        #region Public Methods
        #region Calculate
        /// <summary>
        /// Interpolates inputVal over inputT onto the temperatures in bt with the native
        /// Blend_spline routine. It clamps each result to the property's limits and writes it into
        /// the existing microcut cells of prop, from firstIdx to the last microcut.
        /// </summary>
        private unsafe void SplineProperty(IAfamAssay assay, int firstIdx, IAfamPropertyInstance prop, List<double> bt, List<double> inputT, double[] inputVal)
        {
            int index = assay.MicroCuts.Properties.IndexOf(prop);

            // The native routine takes raw pointers, so the managed lists are copied into stack
            // buffers of matching sizes.
            double* xin = stackalloc double[inputT.Count];
            double* yin = stackalloc double[inputVal.Count()];
            double* xout = stackalloc double[bt.Count];
            double* yout = stackalloc double[bt.Count];

            for (int i = 0; i < inputT.Count(); i++)
            {
                xin[i] = inputT[i];
            }

            for (int i = 0; i < inputVal.Count(); i++)
            {
                yin[i] = inputVal[i];
            }

            for (int i = 0; i < bt.Count(); i++)
            {
                xout[i] = bt[i];
            }

            double lowerLimit = prop.Property.LowerLimit;
            double upperLimit = prop.Property.UpperLimit;

            // Fills yout with one interpolated value per entry of bt.
            Blend_spline(inputT.Count,
                                        xin,
                                        yin,
                                        bt.Count,
                                        xout,
                                        yout);

            int totalMicroCuts = assay.MicroCuts.Cuts.Cuts.Count();
            // yout is read by microcut index, so bt needs at least as many entries as there are
            // microcuts. The cells from firstIdx on must already exist, since they are written
            // without a null check.
            for (int i = firstIdx; i < totalMicroCuts; i++)
            {
                double yOut = yout[i];
                // Clamping example: with limits 0 and 100, a spline value of 103 is stored as 100
                // and -2 as 0.
                if (yOut < lowerLimit)
                    yOut = lowerLimit;
                else if (yOut > upperLimit)
                    yOut = upperLimit;
                assay.MicroCuts[i, index].SetValueSI(yOut, false);
            }
        }

        /// <summary>
        /// Same clamp-and-store as SplineProperty, but the interpolation is done by
        /// GetMicroCutProperty on managed lists instead of the native spline.
        /// </summary>
        private void SplinePropertyFinal(IAfamAssay assay, int firstIdx, IAfamPropertyInstance prop, List<double> bt, List<double> inputT, double[] inputVal)
        {
            int index = assay.MicroCuts.Properties.IndexOf(prop);

            List<double> yin = inputVal.ToList();
            List<double> yout = new List<double>();

            GetMicroCutProperty(inputT, yin, bt, yout, prop, assay);

            double lowerLimit = prop.Property.LowerLimit;
            double upperLimit = prop.Property.UpperLimit;

            int totalMicroCuts = assay.MicroCuts.Cuts.Cuts.Count();
            for (int i = firstIdx; i < totalMicroCuts; i++)
            {
                double yo = yout[i];
                if (yo < lowerLimit)
                    yo = lowerLimit;
                else if (yo > upperLimit)
                    yo = upperLimit;
                assay.MicroCuts[i, index].SetValueSI(yo, false);
            }
        }

        /// <summary>
        /// Variant of SplineProperty for inputs given as base-10 logarithms. The spline runs in log
        /// space, and each result is raised back to a plain value before clamping.
        /// </summary>
        private unsafe void SplinePercentProperty(IAfamAssay assay, int firstIdx, IAfamPropertyInstance prop, List<double> bt, List<double> inputT, double[] inputVal)
        {
            int index = assay.MicroCuts.Properties.IndexOf(prop);

            double* xin = stackalloc double[inputT.Count];
            double* yin = stackalloc double[inputVal.Count()];
            double* xout = stackalloc double[bt.Count];
            double* yout = stackalloc double[bt.Count];

            for (int i = 0; i < inputT.Count(); i++)
            {
                xin[i] = inputT[i];
            }

            for (int i = 0; i < inputVal.Count(); i++)
            {
                yin[i] = inputVal[i];
            }

            for (int i = 0; i < bt.Count(); i++)
            {
                xout[i] = bt[i];
            }

            Blend_spline(inputT.Count,
                                        xin,
                                        yin,
                                        bt.Count,
                                        xout,
                                        yout);

            int totalMicroCuts = assay.MicroCuts.Cuts.Cuts.Count();
            double lowerLimit = prop.Property.LowerLimit;
            double upperLimit = prop.Property.UpperLimit;
            for (int i = firstIdx; i < totalMicroCuts; i++)
            {
                // Converts back from log space; a spline value of 1.5 becomes about 31.6, and the
                // result is always positive before the limits are applied.
                double yOut = Math.Pow(10.0, yout[i]);
                if (yOut < lowerLimit)
                    yOut = lowerLimit;
                else if (yOut > upperLimit)
                    yOut = upperLimit;
                assay.MicroCuts[i, index].SetValueSI(yOut, false);
            }
        }

        /// <summary>
        /// Returns the cut's centroid boiling temperature in SI units, re-cut from the assay when
        /// possible. The re-cut uses the back-blend path when the assay is a back blend.
        /// </summary>
        public double CentroidPoint(IAfamAssay assay, IAfamCutDescription cut)
        {
            IAfamPropertyInstance centroidinst = assay.CreatePropertyInstance("CentroidBoilTemp");
            double recutTryVal = FEMPTY;
            if (!assay.IsBackBlend)
                recutTryVal = ReCutProperty(assay, centroidinst, cut);
            else
                recutTryVal = RecutBackblendProperty(assay, centroidinst, cut);
            // With no re-cut value, the midpoint of the cut's SI bounds is used, with IBP and FBP
            // markers replaced by the assay's real boiling points.
            if (recutTryVal == FEMPTY)
            {
                double lowTemp = 0;
                double highTemp = 0;

                if (Math.Abs(cut.LowerTemperature.ValueSI - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol)
                    lowTemp = assay.InitialBoilingPoint.ValueSI;
                else
                    lowTemp = cut.LowerTemperature.ValueSI;
                if (Math.Abs(cut.UpperTemperature.ValueSI - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                    highTemp = assay.FinalBoilingPoint.ValueSI;
                else
                    highTemp = cut.UpperTemperature.ValueSI;
                recutTryVal = (lowTemp + highTemp) / 2;
            }
            return recutTryVal;
        }

        /// <summary>
        /// Splines the inputs onto the microcuts, then re-cuts inst over each cut in cuts, so that
        /// CalculatedValues holds the shifted per-cut values in the same order as cuts.
        /// </summary>
        public void ShiftInputs(IAfamAssay assay, IAfamPropertyInstance inst, List<IAfamCutDescription> cuts, double[] inputVals,
            List<double> inputT, List<double> bt, IAfamPropertyInstance microInst)
        {
            const double NoValue = -9.999999999e+09;
            // Microcuts up to and including _pureIndex are not written by the spline.
            int firstMicroCutWithData = _pureIndex + 1;

            SplineProperty(assay, firstMicroCutWithData, microInst, bt, inputT, inputVals);

            // For formula properties, FilterUserProps runs after the microcut values change and
            // before the re-cut reads them.
            if (inst.Property.IsFormula)
                FilterUserProps(assay, inst, true);

            List<double> newPropVals = new List<double>();
            // Each slot starts as NoValue so that slots never filled can be told apart from real
            // results. A FEMPTY result is kept and passed on.
            double[] tempList = new double[cuts.Count()];
            for (int i = 0; i < cuts.Count(); i++)
            {
                tempList[i] = NoValue;
            }

            // Each parallel task writes only its own slot of tempList, so no locking is needed,
            // and the sequential pass below keeps the results in cut order.
            Parallel.For(0, cuts.Count(), icut =>
            {
                IAfamCutDescription cDesc = cuts[icut];
                if (assay.IsBackBlend)
                    tempList[icut] = RecutBackblendProperty(assay, inst, cDesc);
                else
                    tempList[icut] = ReCutProperty(assay, inst, cDesc);
            });

            for (int i = 0; i < tempList.Length; ++i)
            {
                if (tempList[i] != NoValue)
                {
                    newPropVals.Add(tempList[i]);
                }

            }
            CalculatedValues = newPropVals;
        }
        /// <summary>
        /// Returns each microcut's upper temperature in SI units, in microcut order.
        /// </summary>
        public List<double> GetMicroTemps(IAfamAssay assay)
        {
            List<double> temps = new List<double>();
            foreach (IAfamCutDescription desc in assay.MicroCuts.Cuts.Cuts)
            {
                temps.Add(desc.UpperTemperature.ValueSI);
            }

            return temps;
        }
        /// <summary>
        /// Same as ShiftInputs but splines in log space through SplinePercentProperty.
        /// </summary>
        public void ShiftPercentInputs(IAfamAssay assay, IAfamPropertyInstance inst, List<IAfamCutDescription> cuts, double[] inputVals,
            List<double> inputT, List<double> bt, IAfamPropertyInstance microInst)
        {
            const double NoValue = -9.999999999e+09;
            int firstMicroCutWithData = _pureIndex + 1;

            SplinePercentProperty(assay, firstMicroCutWithData, microInst, bt, inputT, inputVals);

            if (inst.Property.IsFormula)
                FilterUserProps(assay, inst, true);

            List<double> newPropVals = new List<double>();
            double[] tempList = new double[cuts.Count()];
            for (int i = 0; i < cuts.Count(); i++)
            {
                tempList[i] = NoValue;
            }

            Parallel.For(0, cuts.Count(), icut =>
            {
                IAfamCutDescription cDesc = cuts[icut];
                if (assay.IsBackBlend)
                    tempList[icut] = RecutBackblendProperty(assay, inst, cDesc);
                else
                    tempList[icut] = ReCutProperty(assay, inst, cDesc);
            });

            for (int i = 0; i < tempList.Length; ++i)
            {
                if (tempList[i] != NoValue)
                {
                    // Unlike ShiftInputs, a FEMPTY re-cut result is reported as 0 here.
                    if (tempList[i] == FEMPTY)
                        newPropVals.Add(0);
                    else
                        newPropVals.Add(tempList[i]);
                }

            }
            CalculatedValues = newPropVals;
        }
        #endregion
        #region ReEvaluatePropertyValues
        //************************************************************************
        // Recalculate all values before handing off to the core prop calcs
        // as opposed to Reevaluation with SHIFTING.
        //
        private void ReEvaluatePropertyValues(IAfamAssay assay, string propName)
        {
            const double NoValue = -9.999999999e+09;
            // Re-cuts one property over every merged raw-data cut that has a value for it, before
            // shifting, and stores the results in CalculatedValues in cut order. Only the first
            // instance of the property is used.
            var t = assay.MergedRawData.Properties.PropertyInstancesForProperty(propName);
            var propInst = t.First();
            List<double> newPropVals = new List<double>();
            bool doPNAContam = false;
            bool bABMLInitializedByMe = false;
            // If the ABML object is present but not yet initialized, it is initialized here and
            // uninitialized at the end. An instance that was already initialized is left as it
            // was.
            if (myABML != null)
            {
                doPNAContam = myABML.ABML_IsInitialized();
                if (doPNAContam == false)
                {
                    doPNAContam = myABML.ABML_Initialization();
                    bABMLInitializedByMe = true;
                }
                else
                {
                    doPNAContam = true;
                }
            }
            // One slot per merged cut, starting at NoValue; skipped cuts keep it and are dropped
            // afterwards.
            double[] tempList = new double[assay.MergedRawData.Cuts.Length];
            for (int i = 0; i < tempList.Length; ++i)
            {
                tempList[i] = NoValue;
            }

            Parallel.For(0, assay.MergedRawData.Cuts.Length, icut =>
            {
                IAfamCutDescription cutDesc = assay.MergedRawData.Cuts[icut];
                IAfamPropertyValue iVal = assay.MergedRawData[cutDesc, propInst];
                // Whole-crude cuts take part only when the property's bulk option is
                // UsePropertyInputElseCalc.
                if (IsWholeCrude(cutDesc) && (assay.PropertyBulkOptions.GetPropertyOption(propInst.Property.Name) != BulkOption.UsePropertyInputElseCalc))
                    return;

                double newCalcedValue = FEMPTY;
                if (iVal != null && iVal.VType != IAfamVariableType.Empty)
                {
                    newCalcedValue = iVal.ValueSI;
                }
                else
                {
                    // Without an input, paraffin, naphthene and aromatic properties are computed
                    // from raw PNA data, on a volume basis when the name contains "Vol" and a
                    // weight basis otherwise.
                    if (propName.Contains("ParaffinsBy") || propName.Contains("NaphthenesBy") || propName.Contains("AromBy"))
                    {
                        if (propName.Contains("Vol"))
                            newCalcedValue = CalulatePNARawInput(assay, assay.MergedRawData, cutDesc, propName, false);
                        else
                            newCalcedValue = CalulatePNARawInput(assay, assay.MergedRawData, cutDesc, propName, true);

                    }
                }
                // The input or PNA value only decides whether this cut contributes; what is stored
                // is the re-cut value.
                if (newCalcedValue != FEMPTY)
                {
                    if (assay.IsBackBlend)
                        tempList[icut] = RecutBackblendProperty(assay, propInst, cutDesc);
                    else
                        tempList[icut] = ReCutProperty(assay, propInst, cutDesc);
                }
            });
            // Compacts the results, so CalculatedValues has one entry per contributing cut, in
            // merged-cut order.
            for (int i = 0; i < tempList.Length; ++i)
            {
                if (tempList[i] != NoValue)
                {
                    newPropVals.Add(tempList[i]);
                }
            }

            // Uninitializes only when this method did the initialization.
            if (bABMLInitializedByMe == true && myABML != null)
            {
                myABML.ABML_Uninitialization();
            }

            CalculatedValues = newPropVals;
        }

        /// <summary>
        /// Interpolates newPropVals, given at temperatures bt, onto the microcut centroids in
        /// Celsius and stores the results in the microcut table. If interpolation yields nothing,
        /// existing microcut values are re-estimated instead.
        /// </summary>
        private void PopulateMCPropForGuidePtTable(IAfamAssay assay, List<double> bt, List<double> newPropVals, string propName)
        {
            try
            {
                IAfamUnitValue uc = _unitTable.FindDimension("Temperature").FindValue("C");
                double[] centroidvalues = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
                List<double> microcenter = new List<double>();
                for (int microCut = 0; microCut < assay.MicroCuts.Cuts.Length; ++microCut)
                    microcenter.Add(centroidvalues[microCut] - 273.15);
                List<double> newMCValues = new List<double>();
                GetMicroCutProperty(bt, newPropVals, microcenter, newMCValues, propName, assay);
                // Add to microcut properties for persistence
                var eRange = assay.MicroCuts.Properties.PropertyInstancesForProperty(propName);
                // With no interpolated values, an existing microcut property is refreshed in
                // place; if the property is absent from the microcut table, nothing is written.
                if (newMCValues.Count == 0)
                {
                    if (eRange.Any())
                    {
                        IAfamPropertyInstance inprop = eRange.First();
                        // The group name is compared in lowercase, so any casing of "contaminants"
                        // takes the contaminant-estimation path.
                        if (inprop.Property.GroupName.ToLowerInvariant().CompareTo("contaminants") == 0)
                        {
                            EstimateOneContaminant(assay, inprop);
                        }
                        else
                        {
                            int index_prop = assay.MicroCuts.Properties.IndexOf(inprop);
                            for (int microCut = 0; microCut < assay.MicroCuts.Cuts.Length; ++microCut)
                            {
                                IAfamCutDescription tempCD = assay.MicroCuts.Cuts[microCut];
                                // Each microcut's value comes from re-cutting the assay over that
                                // microcut's own range.
                                double newValue = ReCutProperty(assay, inprop, tempCD);
                                IAfamPropertyValue iVal = assay.MicroCuts[microCut, index_prop];
                                if (iVal != null)
                                {
                                    // Cells that exist but are Empty stay Empty; only missing
                                    // cells are created and filled.
                                    if (iVal.VType != IAfamVariableType.Empty)
                                        iVal.ValueSI = newValue;
                                }
                                else
                                {
                                    IAfamPropertyValue newVal = assay.MicroCuts.CreateAt(microCut, index_prop);
                                    newVal.ValueSI = newValue;
                                }
                            }
                        }
                    }

                }
                else if (newMCValues.Count > 0)
                {
                    // The same rule applies when storing interpolated values: filled cells are
                    // overwritten, Empty cells are kept, and missing cells are created.
                    if (eRange.Count() > 0)
                    {

                        int index_prop = assay.MicroCuts.Properties.IndexOf(eRange.First());
                        for (int microCut = 0; microCut < assay.MicroCuts.Cuts.Length; ++microCut)
                        {
                            IAfamPropertyValue iVal = assay.MicroCuts[microCut, index_prop];
                            if (iVal != null)
                            {
                                if (iVal.VType != IAfamVariableType.Empty)
                                {
                                    iVal.ValueSI = newMCValues[microCut];
                                }
                            }
                            else
                            {
                                IAfamPropertyValue newVal = assay.MicroCuts.CreateAt(microCut, index_prop);
                                newVal.ValueSI = newMCValues[microCut];
                            }
                        }
                    }
                    else
                    {
                        // The property is not yet on the microcuts, so the instance and all cells
                        // are created with the interpolated values.
                        IAfamPropertyInstance microprop = assay.MicroCuts.Properties.CreatePropertyInstance(propName);
                        int index_microprop = assay.MicroCuts.Properties.IndexOf(microprop);
                        for (int microCut = 0; microCut < assay.MicroCuts.Cuts.Length; ++microCut)
                        {
                            IAfamPropertyValue newVal = assay.MicroCuts.CreateAt(microCut, index_microprop);
                            newVal.ValueSI = newMCValues[microCut];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure propagates to the caller, and microcut cells already written stay
                // changed.
                throw e;
            }

        }
        #endregion

        #endregion
    }
}
