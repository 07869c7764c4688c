/*
 * Prepares assay micro-cut data for native property routines and builds temperature cuts and
 * guide-point values from it. Light ends are chosen by boiling point below the first micro-cut's
 * upper temperature, then written as normalized fractions into that first micro-cut; SetLightEnds
 * reads names by the same index as its composition values, which is the shape
 * PureComponentsForDistillation returns. Distillation curves become incremental fractions through
 * native blend calls, and a native viscosity handler is filled with one hypothetical component per
 * micro-cut. Other methods add fixed-band full-range cuts, find the whole-crude cut, and fill
 * guide-point tables by recutting micro-cut values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Wrap non-managed code to AFAM control.
    /// </summary>
    public partial class PropCalculatorWrapper : Infrastructure.IAfamCalculateAssay
    {
        #region IAfamCalculateAssay Members

        /// <summary>
        /// Returns the light ends found in ComponentList that boil below the first micro-cut's
        /// upper temperature, as (name, boiling point) pairs ordered from lowest to highest boiling
        /// point. When the assay has no olefin input, components with a positive OlefinsByVol are
        /// left out.
        /// </summary>
        private List<Tuple<string, double>> PureComponentsForDistillation(IAfamAssay assay)
        {
            // Only the first micro-cut sets the limit. First() throws if the micro-cut table has
            // no cuts.
            double upperTemp = assay.MicroCuts.Cuts.Cuts.First().UpperTemperature.ValueSI;
            bool bOlefinInput = HasOlefinInput(assay);
            List<Tuple<string, double>> sortedCompsBP = new List<Tuple<string, double>>();
            // The order of this list does not matter, because the result is sorted by boiling
            // point at the end.
            List<string> lightEndsList = new List<string>(){"METHANE","ETHANE","PROPYLENE","PROPANE","ISOBUTANE","ISOBUTYLENE","1-BUTENE","1,3-BUTADIENE","N-BUTANE",
                    "TRANS-2-BUTENE","ISOPENTANE","1-PENTENE","2-METHYL-1-BUTENE","N-PENTANE","3-METHYL-1-BUTENE",
                    "2-METHYL-2-BUTENE","2-METHYL-1,3-BUTADIENE","TRANS-2-PENTENE","CIS-2-PENTENE","CYCLOPENTANE",
                    "CYCLOPENTENE","2,2-DIMETHYL-PROPANE","3,3-DIMETHYL-1-BUTENE"};

            for (int i = 0; i < lightEndsList.Count; i++)
            {
                // Names that ComponentList cannot resolve are skipped silently, so the result can
                // be shorter than this list or empty.
                IAfamComponent comp = ComponentList.FindComponent(lightEndsList[i]);
                if (comp == null)
                    continue;
                // A component counts as an olefin only when its OlefinsByVol property holds a
                // valid value above zero, so components with no such property are kept.
                if (!bOlefinInput)
                {
                    // remove olefins if assay properties doesn't contain olefins
                    if (IsValidPropertyValue(comp.GetPropertyByName("OlefinsByVol")) && comp.GetPropertyByName("OlefinsByVol").ValueSI > 0.0) continue;
                }
                // The comparison is strict, so a component boiling exactly at upperTemp is
                // excluded.
                if (comp.BoilingPoint.ValueSI < upperTemp) sortedCompsBP.Add(new Tuple<string, double>(lightEndsList[i], comp.BoilingPoint.ValueSI));
            }
            // List.Sort is not stable, so two light ends with equal boiling points may come out in
            // either order.
            sortedCompsBP.Sort((x, y) => x.Item2.CompareTo(y.Item2));
            return sortedCompsBP;
        }

        /// <summary>
        /// Pairs each boiling point with the composition at the same index, then sorts the pairs by
        /// boiling point. lendcomposition needs at least as many entries as lendbp, and any extra
        /// entries are ignored. For example, bp {300, 250} with composition {0.2, 0.8} gives [(250,
        /// 0.8), (300, 0.2)].
        /// </summary>
        private List<Tuple<double, double>> SortedPureComponents(List<double> lendbp, List<double> lendcomposition)
        {
            List<Tuple<double, double>> sorted = new List<Tuple<double, double>>();
            for (int i = 0; i < lendbp.Count; i++)
            {
                sorted.Add(new Tuple<double, double>(lendbp[i], lendcomposition[i]));
            }
            sorted.Sort((x, y) => x.Item1.CompareTo(y.Item1));
            return sorted;
        }


        /// <summary>
        /// Clear lightend values of a property in the cut and add missing lightend instances
        /// </summary>
        /// <param name="assay">Assay where cuts are present</param>
        /// <param name="cut">Microlight cut</param>
        /// <param name="prop">Property</param>
        /// <param name="lightEnds">Lightend names</param>
        private void CheckAndClearPure(IAfamAssay assay, IAfamCutDescription cut, String prop, List<Tuple<string, double>> lightEnds)
        {
            // Holds the names that already have an instance of prop, so the second loop only
            // creates instances for names not yet present.
            List<string> newLightEnds = new List<string>();
            // Each existing instance of prop has its value in the given cut reset to zero, so
            // fractions left from an earlier run do not stay behind when new ones are written.
            IEnumerable<IAfamPropertyInstance> volcomps = assay.MicroCuts.Properties.PropertyInstancesForProperty(prop);
            foreach (IAfamPropertyInstance iapi in volcomps)
            {
                if (assay.MicroCuts[cut, iapi] != null)
                {
                    if (assay.MicroCuts[cut, iapi].VType != AfamValueType.avNone)
                        assay.MicroCuts[cut, iapi].SetValueSI(0.0, false);
                }
                
                // Instances whose parameter has no value carry no name and are not counted as
                // present.
                if (iapi.Parameter.VType != AfamValueType.avNone)
                    newLightEnds.Add(iapi.Parameter.StringValue);
            }
            foreach (Tuple<string,double> pure in lightEnds)
            {
                // A new instance gets only its name here and no value in the cut. SetLightEnds
                // creates the cell value later, for the property it fills.
                if (!newLightEnds.Contains(pure.Item1))
                {
                    IAfamPropertyInstance iapi_new = assay.MicroCuts.Properties.CreatePropertyInstance(prop);
                    iapi_new.Parameter.StringValue = pure.Item1;
                }
            }
        }
        /// <summary>
        /// Set ML cut values
        /// </summary>
        /// <param name="assay">Assay where cuts are present</param>
        /// <param name="sortedLightEnds">Sorted lightend names</param>
        /// <param name="pureComposition">Lightend values</param>
        /// <param name="byVol">By Volume or Weight</param>
        private void SetLightEnds(IAfamAssay assay, List<Tuple<string,double>> sortedLightEnds, List<double> pureComposition, bool byVol)
        {
            // The total is used to normalize, so the fractions written below add up to 1.
            double pureSum = 0.0;
            for(int i=0;i<pureComposition.Count;i++)
                pureSum += pureComposition[i];
            // An empty or all-zero composition returns before any clearing, which leaves the
            // existing micro-cut values unchanged.
            if (pureSum == 0.0)
                return;
            string prop;
            // byVol picks the single composition property that receives values. The other two are
            // cleared but not refilled.
            if (byVol)
                prop = "VolumeComposition";
            else
                prop = "MassComposition";
            // The lookup below reuses an instance whose parameter matches the light-end name and
            // creates a new one only when none matches.
            IEnumerable<IAfamPropertyInstance> validInstances = assay.MicroCuts.Properties.PropertyInstancesForProperty(prop);
            // Only the first micro-cut is written. First() throws if there are no cuts.
            IAfamCutDescription cut = assay.MicroCuts.Cuts.Cuts.First();
            // All three composition properties are zeroed and given instances for every light end,
            // whichever basis byVol selects.
            CheckAndClearPure(assay,cut,"VolumeComposition",sortedLightEnds);
            CheckAndClearPure(assay, cut, "MassComposition", sortedLightEnds);
            CheckAndClearPure(assay, cut, "MoleComposition", sortedLightEnds);
            // pureComposition is read in parallel with sortedLightEnds, so sortedLightEnds must
            // have at least as many entries.
            for (int i = 0; i < pureComposition.Count; i++)
            {
                string pureName = sortedLightEnds[i].Item1;
                IAfamPropertyInstance LigId = null;
                if (validInstances.Any())
                {
                    bool alreadypresent = false;
                    foreach (IAfamPropertyInstance inst in validInstances)
                    {
                        // Instances with an unset parameter are passed over before their
                        // StringValue is compared.
                        if (inst.Parameter.VType == AfamValueType.avNone)
                        {
                            continue;
                        }
                        // string.Equals compares ordinally and is case-sensitive, so names must
                        // match the light-end list exactly.
                        if (inst.Parameter.StringValue.Equals(pureName))
                        {
                            alreadypresent = true;
                            LigId = inst;
                            break;
                        }
                    }
                    if (!alreadypresent)
                    {
                        LigId = assay.MicroCuts.Properties.CreatePropertyInstance(prop);
                        LigId.Parameter.StringValue = pureName;
                    }
                }
                else
                {
                    LigId = assay.MicroCuts.Properties.CreatePropertyInstance(prop);
                    LigId.Parameter.StringValue = pureName;
                }
                // A missing cell is created, and an existing one is overwritten. Each value is its
                // share of pureSum; for example, compositions {2, 6, 2} give 0.2, 0.6 and 0.2.
                if (assay.MicroCuts[cut, LigId] == null)
                {
                    IAfamPropertyValue iap = assay.MicroCuts.CreateAt(cut, LigId);
                    iap.SetValueSI(pureComposition[i]/pureSum, false);
                }
                else
                    assay.MicroCuts[cut, LigId].SetValueSI(pureComposition[i] / pureSum, false);
            }
        }

        /// <summary>
        /// Wrapper function calling function to compute composition from SD curve.
        /// </summary>
        static unsafe void AfamBlend_GetD2887Comp(IAfamAssay assay, int refD2887Size, double* refD2887Yield, double* refD2887,
            double* nbp, double* retComp, int CompSize)
        {
            // Eight-entry stack buffers, released when the method returns, receive the converted
            // curve. newRet, the count returned by BlendD2887toTBP, is the number of points passed
            // on to Blend_spline.
            double* outTBP = stackalloc double[8];
            double* outYield = stackalloc double[8];
            // With D2887Option 0 the input curve is first converted and the spline runs on the
            // converted points. Otherwise the input curve goes to Blend_GetCompFromTBP and then
            // Blend_spline, and both calls are given retComp.
            if (assay.D2887Option == 0)
            {
                int newRet = BlendD2887toTBP(refD2887Size, refD2887Yield, refD2887, outTBP, outYield);
                Blend_spline(newRet, outTBP, outYield, CompSize, nbp, retComp);
            }
            else
            {
                Blend_GetCompFromTBP(refD2887, refD2887Yield, refD2887Size, nbp, retComp, CompSize);
                Blend_spline(refD2887Size, refD2887, refD2887Yield, CompSize, nbp, retComp);
            }

            // The native result is treated as cumulative fractions at each nbp and turned into
            // increments in place. For example, {0.1, 0.4, 0.9} becomes 0.1, 0.3, 0.5, and sum
            // ends at 0.9.
            double sum = 0;
            bool bMaxOut = false;
            for (int i = 0; i < CompSize; i++)
            {
                // Negative values are set to zero and do not change the running sum.
                if (retComp[i] < 0)
                    retComp[i] = 0;
                else if (retComp[i] > 1)
                {
                    // The first value above 1 takes the remainder 1 - sum, which brings the total
                    // to 1, and every later value above 1 becomes zero. For example, {0.3, 1.2,
                    // 1.5} becomes 0.3, 0.7, 0.
                    if (!bMaxOut)
                    {
                        retComp[i] = 1 - sum;
                        bMaxOut = true;
                    }
                    else
                        retComp[i] = 0;
                }
                else
                {
                    retComp[i] = retComp[i] - sum;
                    sum += retComp[i];
                }
            }
        }

        /// <summary>
        /// Sorts the list in place. The order comes from CompareCutDescription, which reads the
        /// assay and the weight-or-volume basis.
        /// </summary>
        private void ArrangeValidCuts(List<IAfamCutDescription> cuts, bool byWt, IAfamAssay assay)
        {
            CompareCutDescription comparer = new CompareCutDescription();
            comparer.Assay = assay;
            comparer.ByWt = byWt;
            cuts.Sort(comparer);
            
        }
        /// <summary>
        /// Sorts the list in place with CompareShiftCutDescription, which also gets the properties
        /// table and this wrapper.
        /// </summary>
        private void ArrangeShiftValidCuts(List<IAfamCutDescription> cuts, bool byWt, IAfamAssay assay, IAfamPropertiesForCutsTable table)
        {
            CompareShiftCutDescription comparer = new CompareShiftCutDescription();
            comparer.Assay = assay;
            comparer.ByWt = byWt;
            comparer.Table = table;
            comparer.Wrapper = this;
            cuts.Sort(comparer);

        }
        #endregion

        /// <summary>
        /// Creates a native viscosity handler with one hypothetical hydrocarbon component per
        /// micro-cut and copies per-cut properties into it as floats. Returns the handle.
        /// Exceptions are rethrown, so a handle is returned only when every step succeeds.
        /// </summary>
        public int MakeViscHandler(IAfamAssay myAssay)
        {
            int ptrViscHandler = -1;
            try
            {
                // The cut count sets both the component and hypothetical-component counts, and
                // every array below is indexed by cut.
                int cutSize = myAssay.MicroCuts.Cuts.Length;
                //Create the Viscosity handler from user defined properties
                ptrViscHandler = (int)PC_CreateViscHandler();
                //Initialize number of components and hypothetical components
                PC_SetNumbComp(ptrViscHandler, cutSize);
                PC_SetNumbHypoComp(ptrViscHandler, cutSize);

                // Each property array is read per cut. In the loop below, a setter is skipped when
                // its array is null.
                double[] OmegaSRKprop = GetAfamProps(myAssay.MicroCuts, "OmegaSRK");
                double[] PCprop = GetAfamProps(myAssay.MicroCuts, "CriticalPressure");
                double[] TCprop = GetAfamProps(myAssay.MicroCuts, "CriticalTemperature");
                double[] VCprop = GetAfamProps(myAssay.MicroCuts, "CriticalVolume");
                double[] ThetaAprop = GetAfamProps(myAssay.MicroCuts, "ThetaA");
                double[] ThetaBprop = GetAfamProps(myAssay.MicroCuts, "ThetaB");
                double[] VcharProp = GetAfamProps(myAssay.MicroCuts, "CharacteristicVolume");
                double[] boilProp = GetAfamProps(myAssay.MicroCuts, "CentroidBoilTemp");
                double[] molWtProp = GetAfamProps(myAssay.MicroCuts, "MolecularWeight");
                // omegaProp reads the same OmegaSRK property as OmegaSRKprop but feeds PC_SetOmega
                // instead of PC_SetWsrk.
                double[] omegaProp = GetAfamProps(myAssay.MicroCuts, "OmegaSRK");
                double[] cutYieldWtProp = GetAfamProps(myAssay.MicroCuts, "CutYieldByWt");
                double[] cutRatioProp = new double[cutSize];
                // CutYieldByWt is a percentage, so it is divided by 100 to give a weight fraction.
                for (int i = 0; i < cutSize; i++)
                    cutRatioProp[i] = cutYieldWtProp[i] / 100.0;

                // Weight fraction divided by molecular weight, normalized to sum 1, gives mole
                // fractions. For example, two cuts at 50 % each with MW 100 and 200 give 0.005 and
                // 0.0025, which normalize to 2/3 and 1/3.
                double vsCutSum = 0;
                double[] vsProdCutProp = new double[cutSize];
                for (int i = 0; i < cutSize; i++)
                {
                    vsProdCutProp[i] = cutRatioProp[i] / molWtProp[i];
                    vsCutSum += vsProdCutProp[i];
                }
                for (int i = 0; i < cutSize; i++)
                    vsProdCutProp[i] = vsProdCutProp[i] / vsCutSum;

                double[] StdLiqDensProp = GetAfamProps(myAssay.MicroCuts, "StdLiquidDensity");
                for (int i = 0; i < cutSize; i++)
                {
                    // The native setters take single precision, so each double is narrowed to
                    // float.
                    if (OmegaSRKprop != null) PC_SetWsrk(ptrViscHandler, i, (float)OmegaSRKprop[i]);
                    if (PCprop != null) PC_SetPc(ptrViscHandler, i, (float)PCprop[i]);
                    if (TCprop != null) PC_SetTc(ptrViscHandler, i, (float)TCprop[i]);
                    if (VCprop != null) PC_SetVc(ptrViscHandler, i, (float)VCprop[i]);
                    if (ThetaAprop != null) PC_SetThetaA(ptrViscHandler, i, (float)ThetaAprop[i]);
                    if (ThetaBprop != null) PC_SetThetaB(ptrViscHandler, i, (float)ThetaBprop[i]);
                    if (VcharProp != null) PC_SetVchar(ptrViscHandler, i, (float)VcharProp[i]);
                    if (boilProp != null) PC_SetBoil(ptrViscHandler, i, (float)boilProp[i]);
                    // Every cut is flagged hypothetical and hydrocarbon, and its centroid boiling
                    // point is passed a second time through PC_SetDCompBPs.
                    PC_SetIsHypo(ptrViscHandler, i, 1);
                    if (boilProp != null) PC_SetDCompBPs(ptrViscHandler, i, (float)boilProp[i]);
                    if (molWtProp != null) PC_SetMw(ptrViscHandler, i, (float)molWtProp[i]);
                    if (vsProdCutProp != null) PC_SetVsdata(ptrViscHandler, i, (float)vsProdCutProp[i]);
                    PC_SetTypeHc(ptrViscHandler, i, true);
                    if (StdLiqDensProp != null) PC_SetLiqDen(ptrViscHandler, i, (float)StdLiqDensProp[i]);
                    if (omegaProp != null) PC_SetOmega(ptrViscHandler, i, (float)omegaProp[i]);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return ptrViscHandler;
        }
        /// <summary>
        /// Returns true as soon as any micro-cut lying wholly inside the property's range holds a
        /// value that is unset or equal to FEMPTY. Cells with no value object are not counted.
        /// </summary>
        bool AllMicroCutsEmpty(IAfamAssay assay, IAfamPropertyInstance iapi_)
        {
            int iapiIndex = assay.MicroCuts.Properties.IndexOf(iapi_);
            double RangeMax = iapi_.Property.RangeMax;
            double RangeMin = iapi_.Property.RangeMin;
            // Discrete properties get an effectively unbounded range, so every micro-cut is
            // checked for them.
            if (iapi_.Property.RangeType == AfamPropertyRange.rtDiscrete)
            {
                RangeMax = 1e+20;
                RangeMin = -1e+20;
            }
            for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
            {
                IAfamCutDescription cut = assay.MicroCuts.Cuts[i];
                // A cut qualifies only if both its lower and upper temperatures fall within
                // [RangeMin, RangeMax].
                if (RangeMin <= cut.LowerTemperature.ValueSI && cut.UpperTemperature.ValueSI <= RangeMax)
                {
                    IAfamPropertyValue iap = assay.MicroCuts[i, iapiIndex];
                    if (iap != null && (iap.VType == AfamValueType.avNone || iap.ValueSI == FEMPTY))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates cuts on the assay from fixed Celsius boundaries between the assay's IBP and FBP
        /// and returns them. When fewer than three are made, it fills in cuts so that at least
        /// three result, with one exception for zero.
        /// </summary>
        List<IAfamCutDescription> AddFullRangeCuts(IAfamAssay assay)
        {
            // Cut boundaries below are set in degrees Celsius through this unit.
            IAfamUnitValue unit_C = _unitTable.FindDimension("Temperature").FindValue("C");

            double totalIBP = assay.InitialBoilingPoint.ValueSI;
            double totalFBP = assay.FinalBoilingPoint.ValueSI;
            bool bIBP2FBP = false;
            double[] dIBP2FBP = new double[3];
            // When FBP is below 150, the span from 40 to FBP is split into three equal parts. For
            // example, FBP 130 gives the top edges 70, 100 and 130.
            if (totalFBP < 150)
            {
                bIBP2FBP = true;
                for (int i = 0; i < dIBP2FBP.Count(); i++)
                    dIBP2FBP[i] = 40 + (i + 1) * (totalFBP - 40) / dIBP2FBP.Count();
            }

            IAfamCutDescription iacd_;
            List<IAfamCutDescription> retCuts = new List<IAfamCutDescription>();

            // The first cut runs from -273 C up to 40 and is added only when the IBP-to-FBP range
            // crosses 40.
            if (totalIBP < 40 && totalFBP > 40)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "IBPto40";
                iacd_.LowerTemperature.SetValueInUnits(-273.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(40.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (bIBP2FBP)
            {
                for (int i = 0; i < dIBP2FBP.Count(); i++)
                {
                    iacd_ = assay.CreateCut();
                    iacd_.Name = "cut" + i.ToString();
                    double bottom = 40.0;
                    if (i >= 1)
                        bottom = dIBP2FBP[i - 1];
                    double top = dIBP2FBP[i];
                    iacd_.LowerTemperature.SetValueInUnits(bottom, unit_C);
                    iacd_.UpperTemperature.SetValueInUnits(top, unit_C);
                    retCuts.Add(iacd_);
                }
                // The early return skips all of the fixed bands and the padding below.
                return retCuts;
            }
            // Each fixed band is added when the range crosses that band's upper boundary, and its
            // edges are not trimmed to IBP. For example, IBP 120 and FBP 320 give 100to150,
            // 150to200, 200to250 and 250to300.
            if (totalIBP < 100 && totalFBP > 100)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "40to100";
                iacd_.LowerTemperature.SetValueInUnits(40.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(100.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (totalIBP < 150 && totalFBP > 150)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "100to150";
                iacd_.LowerTemperature.SetValueInUnits(100.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(150.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (totalIBP < 200 && totalFBP > 200)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "150to200";
                iacd_.LowerTemperature.SetValueInUnits(150.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(200.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (totalIBP < 250 && totalFBP > 250)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "200to250";
                iacd_.LowerTemperature.SetValueInUnits(200.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(250.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (totalIBP < 300 && totalFBP > 300)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "250to300";
                iacd_.LowerTemperature.SetValueInUnits(250.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(300.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (totalIBP < 350 && totalFBP > 350)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "300to350";
                iacd_.LowerTemperature.SetValueInUnits(300.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(350.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (totalIBP < 400 && totalFBP > 400)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "350to400";
                iacd_.LowerTemperature.SetValueInUnits(350.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(400.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (totalIBP < 500 && totalFBP > 500)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "400to500";
                iacd_.LowerTemperature.SetValueInUnits(400.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(500.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (totalIBP < 600 && totalFBP > 600)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "500to600";
                iacd_.LowerTemperature.SetValueInUnits(500.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(600.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (totalIBP < 700 && totalFBP > 700)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "600to700";
                iacd_.LowerTemperature.SetValueInUnits(600.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(700.0, unit_C);
                retCuts.Add(iacd_);
            }
            if (totalIBP < 800 && totalFBP > 800)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "700to800";
                iacd_.LowerTemperature.SetValueInUnits(700.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(800.0, unit_C);
                retCuts.Add(iacd_);
            }
            // The last band ends at FBP itself rather than at a fixed boundary.
            if (totalFBP > 800)
            {
                iacd_ = assay.CreateCut();
                iacd_.Name = "800toFBP";
                iacd_.LowerTemperature.SetValueInUnits(800.0, unit_C);
                iacd_.UpperTemperature.SetValueInUnits(totalFBP, unit_C);
                retCuts.Add(iacd_);
            }

            // Padding applies only for one or two cuts. A range that crosses no boundary, such as
            // IBP 210 with FBP 240, returns an empty list.
            if (retCuts.Count < 3)
            {
                if (retCuts.Count == 2)
                {
                    // With two cuts, a third is added from the last cut's top up to FBP. Its lower
                    // edge is copied in SI from the other cut, so no unit conversion is needed.
                    if (retCuts.Last().UpperTemperature.ValueSI < totalFBP)
                    {
                        double middleT = retCuts.Last().UpperTemperature.ValueSI;
                        iacd_ = assay.CreateCut();
                        iacd_.Name = middleT.ToString() + "to" + totalFBP.ToString();
                        iacd_.LowerTemperature.SetValueSI(middleT, false);
                        iacd_.UpperTemperature.SetValueInUnits(totalFBP, unit_C);
                        retCuts.Add(iacd_);
                    }
                    else if (retCuts.First().LowerTemperature.ValueSI > totalIBP)
                    {
                        double middleT = retCuts.First().LowerTemperature.ValueSI;
                        iacd_ = assay.CreateCut();
                        iacd_.Name = totalIBP.ToString() + "to" + middleT.ToString();
                        iacd_.LowerTemperature.SetValueInUnits(totalIBP, unit_C);
                        iacd_.UpperTemperature.SetValueSI(middleT, false);
                        retCuts.Add(iacd_);
                    }
                    else
                    {
                        // When neither end leaves a gap, the two cuts are replaced by three equal
                        // thirds of the IBP-to-FBP span.
                        retCuts = new List<IAfamCutDescription>();
                        double t1 = (totalFBP - totalIBP) / 3.0 + totalIBP;
                        double t2 = (totalFBP - totalIBP) * 2.0 / 3.0 + totalIBP;
                        iacd_ = assay.CreateCut();
                        iacd_.Name = "Cut1";
                        iacd_.LowerTemperature.SetValueInUnits(totalIBP, unit_C);
                        iacd_.UpperTemperature.SetValueSI(t1, false);
                        retCuts.Add(iacd_);
                        iacd_ = assay.CreateCut();
                        iacd_.Name = "Cut2" ;
                        iacd_.LowerTemperature.SetValueSI(t1, false);
                        iacd_.UpperTemperature.SetValueSI(t2, false);
                        retCuts.Add(iacd_);
                        iacd_ = assay.CreateCut();
                        iacd_.Name = "Cut3";
                        iacd_.LowerTemperature.SetValueSI(t2, false);
                        iacd_.UpperTemperature.SetValueInUnits(totalFBP, unit_C);
                        retCuts.Add(iacd_);
                    }
                }
                // Reached only when a single cut was made, since the two-cut branch always ends
                // with three. For example, IBP 210 and FBP 280 make only 200to250, which is
                // replaced by thirds split at about 233.33 and 256.67.
                if (retCuts.Count == 1)
                {
                     retCuts = new List<IAfamCutDescription>();
                     double t1 = (totalFBP - totalIBP) / 3.0 + totalIBP;
                     double t2 = (totalFBP - totalIBP) * 2.0 / 3.0 + totalIBP;
                     iacd_ = assay.CreateCut();
                     iacd_.Name = "Cut1" ;
                     iacd_.LowerTemperature.SetValueInUnits(totalIBP, unit_C);
                     iacd_.UpperTemperature.SetValueSI(t1, false);
                     retCuts.Add(iacd_);
                     iacd_ = assay.CreateCut();
                     iacd_.Name = "Cut2" ;
                     iacd_.LowerTemperature.SetValueSI(t1, false);
                     iacd_.UpperTemperature.SetValueSI(t2, false);
                     retCuts.Add(iacd_);
                     iacd_ = assay.CreateCut();
                     iacd_.Name = "Cut3";
                     iacd_.LowerTemperature.SetValueSI(t2, false);
                     iacd_.UpperTemperature.SetValueInUnits(totalFBP, unit_C);
                     retCuts.Add(iacd_);
                }
            }

            return retCuts;
        }

        #region Private Functions

        /// <summary>
        /// Returns the merged raw-data cut whose bounds are implicitly tied to IBP and FBP. The
        /// loop does not break, so the last such cut wins. If there is none, it falls back to a cut
        /// whose bounds equal IBP and FBP exactly, and it returns null if neither test matches.
        /// </summary>
        public IAfamCutDescription GetWholeCrude(IAfamAssay assay)
        {
            //Take care of names changing e.g. if the range changes. 
            //Better to use the definition of an exact whole crude cut instead of the name
            IAfamCutDescription wholeCrude = null;
            for (int i = 0; i < assay.MergedRawData.Cuts.Length; i++)
            {
                IAfamCutDescription cut = assay.MergedRawData.Cuts[i];
                if (cut.LowerTemperature.VType == AfamValueType.avImplicit && cut.LowerTemperature.Relationship == AfamRelative.rlInitialBoilingPoint && cut.UpperTemperature.VType == AfamValueType.avImplicit && cut.UpperTemperature.Relationship == AfamRelative.rlFinalBoilingPoint)
                    wholeCrude = cut;
            }
            if (wholeCrude == null)
            {
                for (int i = 0; i < assay.MergedRawData.Cuts.Length; i++)
                {
                    IAfamCutDescription cut = assay.MergedRawData.Cuts[i];
                    if (cut.LowerTemperature.ValueSI == IBP && cut.UpperTemperature.ValueSI == FBP)
                        wholeCrude = cut;
                }                
            }
            return wholeCrude;
        }

        /// <summary>
        /// Applies the same two tests as GetWholeCrude to a single cut: implicit IBP/FBP
        /// relationships first, then exact equality with IBP and FBP. Null gives false.
        /// </summary>
        public bool IsWholeCrude(IAfamCutDescription wc)
        {
            if (wc == null) return false;
            if (wc.LowerTemperature.VType == AfamValueType.avImplicit && wc.LowerTemperature.Relationship == AfamRelative.rlInitialBoilingPoint && wc.UpperTemperature.VType == AfamValueType.avImplicit && wc.UpperTemperature.Relationship == AfamRelative.rlFinalBoilingPoint)
                return true;
            else if (wc.LowerTemperature.ValueSI == IBP && wc.UpperTemperature.ValueSI == FBP)
                return true;
            else
                return false;
        }

        #endregion
        #region IAfamCalculateAssay Members

        public bool bMolBased()
        {
            return IsMolBased;
        }

        /// <summary>
        /// Builds midpoint temperatures and values from the guide-point specifications of the first
        /// micro-cut instance of propName, creating that instance if none exists. These are passed
        /// to PopulateMCPropForGuidePtTable, and afterwards the table's calculated values are
        /// recut.
        /// </summary>
        public void CharacterizeProperty(IAfamAssay assay, string propName)
        {
            try
            {
                IAfamUnitValue unit_C = _unitTable.FindDimension("Temperature").FindValue("C");
                IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> specs = null;
                IAfamPropertyInstance iapiExperiment = null;
                IEnumerable<IAfamPropertyInstance> experiments = assay.MicroCuts.Properties.PropertyInstancesForProperty(propName);
                // Only the first existing instance is used when several exist.
                if (experiments != null && experiments.Count() > 0)
                    iapiExperiment = experiments.First();
                else
                    iapiExperiment = assay.MicroCuts.Properties.CreatePropertyInstance(propName);

                List<double> midTList = new List<double>();
                List<double> valueList = new List<double>();

                if (iapiExperiment != null)
                {
                    IAfamGuidePointTable tab = assay.GuidePointForProperty(iapiExperiment);
                    if (tab != null)
                        specs = tab.Specifications;
                    if (specs != null && specs.Count() > 0)
                    {
                        foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> kvPair in specs)
                        {
                            IAfamCutDescription cut = kvPair.Key;
                            // Whole-crude specifications are left out, so they do not add a point
                            // spanning the full boiling range.
                            if (IsWholeCrude(cut))
                                continue;
                            IAfamPropertyValue pv = kvPair.Value;
                            // midTList and valueList are appended under the same condition, so
                            // they stay aligned by index.
                            if (pv.VType != AfamValueType.avNone)
                            {
                                valueList.Add(pv.ValueSI);
                                //for special cut, there're IBP, 0%, FBP and 100%, use around temperature
                                double LT = 0, UT = 0;
                                // A bound within Tol of the predefined IBP or FBP marker is
                                // replaced by the assay's own value. For example, a spec cut from
                                // the IBP marker to 200 C with an assay IBP value of 30 gives midT
                                // 115.
                                if (Math.Abs(cut.LowerTemperature.GetValueInUnits(unit_C) - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol)
                                    LT = assay.InitialBoilingPoint.ValueSI;
                                else
                                    LT = cut.LowerTemperature.GetValueInUnits(unit_C);
                                if (Math.Abs(cut.UpperTemperature.GetValueInUnits(unit_C) - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                                    UT = assay.FinalBoilingPoint.ValueSI;
                                else
                                    UT = cut.UpperTemperature.GetValueInUnits(unit_C);
                                double midT = (LT + UT) / 2.0;
                                midTList.Add(midT);
                            }
                        }

                        // Runs even when every specification was skipped, in which case both lists
                        // are empty.
                        PopulateMCPropForGuidePtTable(assay, midTList, valueList, propName);

                        // Runs after the micro-cut property has been filled, so the recut values
                        // reflect the new data.
                        PopulateCalculatedValuesInGuidePointTable(assay, iapiExperiment);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return;
        }

        /// <summary>
        /// Overwrites every estimated value in the property's guide-point table with the value
        /// recut from the micro-cuts for that entry's cut. A table that is missing is skipped.
        /// </summary>
        private void PopulateEstimatedValuesInGuidePointTable(IAfamAssay assay, IAfamPropertyInstance propInst)
        {
            try
            {
                IAfamGuidePointTable gt = assay.GuidePointForProperty(propInst);
                if (gt != null)
                {
                    foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> estimated in gt.EstimatedValues)
                    {
                        IAfamCutDescription cut = estimated.Key;
                        IAfamPropertyValue pv = estimated.Value;
                        // The FEMPTY start value is always replaced by the ReCutProperty result on
                        // the next line.
                        double reCutValue = FEMPTY;
                        reCutValue = ReCutProperty(assay, propInst, cut);
                        pv.ValueSI = reCutValue;
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return;
        }

        /// <summary>
        /// Overwrites every calculated value in the guide-point table with the value recut from the
        /// micro-cuts. Zero-width cuts are first widened slightly when a micro-cut starts exactly
        /// at their temperature.
        /// </summary>
        private void PopulateCalculatedValuesInGuidePointTable(IAfamAssay assay, IAfamPropertyInstance propInst)
        {
            try
            {
                IAfamGuidePointTable gt = assay.GuidePointForProperty(propInst);
                if (gt != null)
                {
                    foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> calculated in gt.CalculatedValues)
                    {
                        IAfamCutDescription cut = calculated.Key;
                        IAfamPropertyValue pv = calculated.Value;
                        double reCutValue = FEMPTY;
                        // Only cuts whose lower and upper temperatures are equal go through the
                        // widening search.
                        if (cut.LowerTemperature.ValueSI == cut.UpperTemperature.ValueSI)
                        {
                            foreach (IAfamCutDescription iac in assay.MicroCuts.Cuts.Cuts)
                            {
                                // The early break assumes micro-cuts are ordered by rising lower
                                // temperature, so the search stops once it has passed the point.
                                if (iac.LowerTemperature.ValueSI > cut.LowerTemperature.ValueSI)
                                {
                                    break;
                                }
                                if (iac.LowerTemperature.ValueSI == cut.LowerTemperature.ValueSI)
                                {
                                    // The guide-point cut itself is changed, so the extra 1e-6 in
                                    // its upper temperature stays after this call.
                                    cut.UpperTemperature.ValueSI = cut.UpperTemperature.ValueSI + 0.000001;
                                    break;
                                }
                            }
                        }
                        reCutValue = ReCutProperty(assay, propInst, cut);
                        pv.ValueSI = reCutValue;
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return;
        }
        #endregion
    }


}
