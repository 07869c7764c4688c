/*
 * Fills the pour, cloud and freeze point of each microcut of an assay. It first estimates each one
 * from the microcut density, molecular weight, viscosity and paraffin, naphthene and aromatic
 * weights, then passes them through the shifting and spline routines against any measured values
 * in the merged raw data. Last, it keeps the three points apart by a minimum temperature gap. The
 * two PopulateColdProperty overloads drive this: they read the measured values per cut through
 * GetInputSummaryDataWithNonOverlappingCutInfo and call EstimateThreeColdProperty. They then take
 * as base the property with the most measured cuts, which is handled first, and the other two are
 * ordered around it. AdjustColdPropertyMicroCut keeps pour below cloud below freeze, using the gap
 * from ColdPropertyTempDiff, and acts only when the assay's cold property consistency setting is
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    ///  Assay calculator to calculate like viscosities, SARA analysis, molecular weight, etc.
    /// </summary>

    public partial class PropCalculatorWrapper: IAfamCalculateAssay
    {

        


        /// <summary>
        /// Takes a bool byWt that is only passed on to DoShiftMatchInput. For each property with an
        /// instance in the merged raw data, it first tries the lighter route: PrepareShiftingLight
        /// builds a table for that one instance and DoShiftMatchInput tries to match it. Only when
        /// the table is null or the match returns false does it fall back to DoShifting, with the
        /// shared table and bottom temperatures from PrepareShifting. A property with no instance
        /// goes straight to DoShifting.
        /// </summary>
        private void PopulateColdProperty(IAfamAssay assay, bool byWt)
        {
            // One slot per microcut for each estimated property; EstimateThreeColdProperty fills
            // these and also writes them into the microcut table.
            double[] MicroCutFreezePt = new double[assay.MicroCuts.Cuts.Cuts.Count()];
            double[] MicroCutPourPt = new double[assay.MicroCuts.Cuts.Cuts.Count()];
            double[] MicroCutCloudPt = new double[assay.MicroCuts.Cuts.Cuts.Count()];

            // Each PrintOutTime pair brackets one step, called with true before it and false after
            // it.
            PrintOutTime("in populate : adjust Cold property : get input", true);
            // Measured values keyed by cut, holding only non-empty entries; an empty dictionary
            // means that property has no measurement.
            Dictionary<IAfamCutDescription, double> inputPourData = GetInputSummaryDataWithNonOverlappingCutInfo(assay, "PourPoint");
            Dictionary<IAfamCutDescription, double> inputCloudData = GetInputSummaryDataWithNonOverlappingCutInfo(assay, "CloudPoint");
            Dictionary<IAfamCutDescription, double> inputFreezeData = GetInputSummaryDataWithNonOverlappingCutInfo(assay, "FreezePoint");
            PrintOutTime("in populate : adjust Cold property : get input", false);

            PrintOutTime("in populate : adjust Cold property : get curve", true);
            // Runs before the counts and the shifting so the microcut table already holds
            // estimates that the later shifting and ordering steps start from.
            EstimateThreeColdProperty(assay, MicroCutPourPt, MicroCutCloudPt, MicroCutFreezePt);
            PrintOutTime("in populate : adjust Cold property : get curve", false);

            // These counts decide which property becomes the base further down.
            int inputPourDataCount = inputPourData.Count();
            int inputCloudDataCount = inputCloudData.Count();
            int inputFreezeDataCount = inputFreezeData.Count();

            PrintOutTime("in populate : adjust Cold property : shift1", true);
            IAfamPropertiesForCutsTable NonoverlapMergedRawDataWithCold = null;
            Dictionary<IAfamCutDescription, double> pourpointBottomTemperatures = new Dictionary<IAfamCutDescription, double>();
            // True whenever at least one count is positive. With no measurements the shared
            // shifting inputs stay null and empty, which the early return below relies on, since
            // it then skips every DoShifting call.
            if (!(inputPourDataCount <= 0 && inputCloudDataCount <= 0) || inputFreezeDataCount > 0)
                PrepareShifting(assay, out NonoverlapMergedRawDataWithCold, out pourpointBottomTemperatures, true);
            PrintOutTime("in populate : adjust Cold property : shift1", false);

            // With nothing measured only the estimates remain, and they are ordered: cloud pushed
            // at least the gap above pour, then freeze at least the gap above cloud.
            if (inputPourDataCount == 0 && inputCloudDataCount == 0 && inputFreezeDataCount == 0)
            {
                PrintOutTime("in populate : adjust Cold property : shift2", true);
                AdjustColdPropertyMicroCut(assay, "PourPoint", "CloudPoint");
                AdjustColdPropertyMicroCut(assay, "CloudPoint", "FreezePoint");
                PrintOutTime("in populate : adjust Cold property : shift2", false);
                return;
            }
            // Only the first instance of each property is used; null when the merged raw data has
            // none, which sends that property straight to DoShifting below.
            IAfamPropertyInstance PourPointInstance = null;
            if (assay.MergedRawData.Properties.PropertyInstancesForProperty("PourPoint").Count() > 0 )
                PourPointInstance = assay.MergedRawData.Properties.PropertyInstancesForProperty("PourPoint").First();
            IAfamPropertyInstance CloudPointInstance = null;
            if (assay.MergedRawData.Properties.PropertyInstancesForProperty("CloudPoint").Count() > 0)
                CloudPointInstance = assay.MergedRawData.Properties.PropertyInstancesForProperty("CloudPoint").First();
            IAfamPropertyInstance FreezePointInstance = null;
            if (assay.MergedRawData.Properties.PropertyInstancesForProperty("FreezePoint").Count() > 0)
                FreezePointInstance = assay.MergedRawData.Properties.PropertyInstancesForProperty("FreezePoint").First();

            // Base selection: the property with the most measured cuts wins, and ties go to pour,
            // then cloud, then freeze. Example: counts pour 3, cloud 3, freeze 1 pick pour; pour
            // 1, cloud 2, freeze 2 pick cloud.
            if (inputPourDataCount!= 0 && inputPourDataCount >= inputCloudDataCount && !(inputPourDataCount < inputFreezeDataCount))
            {
                PrintOutTime("in populate : adjust Cold property : shift3", true);
                var basePropName = "PourPoint";
                if (PourPointInstance!=null)
                {
                    IAfamPropertiesForCutsTable PourPointTable = PrepareShiftingLight(assay, PourPointInstance, false);
                    // A null table or a failed match falls back to the full DoShifting for this
                    // property.
                    if (PourPointTable == null || !DoShiftMatchInput(assay, PourPointInstance, PourPointTable, byWt))
                    {
                        DoShifting(assay, "PourPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                    }
                }
                else
                    DoShifting(assay, "PourPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);

                if (CloudPointInstance != null)
                {
                    IAfamPropertiesForCutsTable CloudPointTable = PrepareShiftingLight(assay, CloudPointInstance, false);
                    if (CloudPointTable == null || !DoShiftMatchInput(assay, CloudPointInstance, CloudPointTable, byWt))
                    {
                        DoShifting(assay, "CloudPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                    }
                }
                else
                    DoShifting(assay, "CloudPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);

                // Ordering runs only after both pour and cloud are shifted; pour stays as shifted
                // and only cloud is raised to at least pour plus the gap.
                AdjustColdPropertyMicroCut(assay, basePropName, "CloudPoint");
                
                if (FreezePointInstance != null)
                {
                    IAfamPropertiesForCutsTable FreezePointTable = PrepareShiftingLight(assay, FreezePointInstance, false);
                    if (FreezePointTable == null || !DoShiftMatchInput(assay, FreezePointInstance, FreezePointTable, byWt))
                    {
                        DoShifting(assay, "FreezePoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                    }
                }
                else
                    DoShifting(assay, "FreezePoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);

                // Freeze is ordered against cloud rather than pour, so the chain pour < cloud <
                // freeze is built one link at a time.
                AdjustColdPropertyMicroCut(assay, "CloudPoint", "FreezePoint");
                PrintOutTime("in populate : adjust Cold property : shift3", false);
            }
            else if (inputCloudDataCount != 0 && inputCloudDataCount >= inputPourDataCount && !(inputCloudDataCount < inputFreezeDataCount))
            {
                PrintOutTime("in populate : adjust Cold property : shift4", true);
                var basePropName = "CloudPoint";

                if (CloudPointInstance != null)
                {
                    IAfamPropertiesForCutsTable CloudPointTable = PrepareShiftingLight(assay, CloudPointInstance, false);
                    if (CloudPointTable == null || !DoShiftMatchInput(assay, CloudPointInstance, CloudPointTable, byWt))
                    {
                        DoShifting(assay, "CloudPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                    }
                }
                else
                    DoShifting(assay, "CloudPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);


                if (PourPointInstance != null)
                {
                    IAfamPropertiesForCutsTable PourPointTable = PrepareShiftingLight(assay, PourPointInstance, false);
                    if (PourPointTable == null || !DoShiftMatchInput(assay, PourPointInstance, PourPointTable, byWt))
                    {
                        DoShifting(assay, "PourPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                    }
                }
                else
                    DoShifting(assay, "PourPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);



                // With cloud as base, pour is capped at cloud minus the gap and cloud itself is
                // not moved.
                AdjustColdPropertyMicroCut(assay, basePropName, "PourPoint");



                if (FreezePointInstance != null)
                {
                    IAfamPropertiesForCutsTable FreezePointTable = PrepareShiftingLight(assay, FreezePointInstance, false);
                    if (FreezePointTable == null || !DoShiftMatchInput(assay, FreezePointInstance, FreezePointTable, byWt))
                    {
                        DoShifting(assay, "FreezePoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                    }
                }
                else
                    DoShifting(assay, "FreezePoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);


                // Freeze is raised to at least cloud plus the gap.
                AdjustColdPropertyMicroCut(assay, basePropName, "FreezePoint");

                PrintOutTime("in populate : adjust Cold property : shift4", false);


            }
            else if (inputFreezeDataCount != 0 && inputFreezeDataCount >= inputPourDataCount && !(inputFreezeDataCount < inputCloudDataCount))
            {
                PrintOutTime("in populate : adjust Cold property : shift5", true);
                var basePropName = "FreezePoint";

                if (FreezePointInstance != null)
                {
                    IAfamPropertiesForCutsTable FreezePointTable = PrepareShiftingLight(assay, FreezePointInstance, false);
                    if (FreezePointTable == null || !DoShiftMatchInput(assay, FreezePointInstance, FreezePointTable, byWt))
                    {
                        DoShifting(assay, "FreezePoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                    }
                }
                else
                    DoShifting(assay, "FreezePoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);



                if (CloudPointInstance != null)
                {
                    IAfamPropertiesForCutsTable CloudPointTable = PrepareShiftingLight(assay, CloudPointInstance, false);
                    if (CloudPointTable == null || !DoShiftMatchInput(assay, CloudPointInstance, CloudPointTable, byWt))
                    {
                        DoShifting(assay, "CloudPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                    }
                }
                else
                    DoShifting(assay, "CloudPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);



                // With freeze as base, cloud is capped at freeze minus the gap.
                AdjustColdPropertyMicroCut(assay, basePropName, "CloudPoint");




                if (PourPointInstance != null)
                {
                    IAfamPropertiesForCutsTable PourPointTable = PrepareShiftingLight(assay, PourPointInstance, false);
                    if (PourPointTable == null || !DoShiftMatchInput(assay, PourPointInstance, PourPointTable, byWt))
                    {
                        DoShifting(assay, "PourPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                    }
                }
                else
                    DoShifting(assay, "PourPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);


                // Pour is ordered against cloud, which has already been capped below freeze, so
                // pour ends up at most cloud minus the gap.
                AdjustColdPropertyMicroCut(assay, "CloudPoint", "PourPoint");
                PrintOutTime("in populate : adjust Cold property : shift5", false);

            }
            else
            {
                // Orders both cloud and freeze above pour, freeze by twice the gap.
                PrintOutTime("in populate : adjust Cold property : shift6", true);
                AdjustColdPropertyMicroCut(assay, "PourPoint", "CloudPoint");
                AdjustColdPropertyMicroCut(assay, "PourPoint", "FreezePoint");
                PrintOutTime("in populate : adjust Cold property : shift6", false);
            }
        }
        /// <summary>
        /// Follows the same base selection and overall flow as the overload taking byWt. Here,
        /// though, each property with at least three measured cuts is first passed with its
        /// measured data and its estimated array to SplineOneColdProperty, and every property then
        /// goes through DoShifting with no light attempt. Each dependent property is ordered
        /// against its reference both before and after its shift, so the shift starts from ordered
        /// values and its result is ordered again.
        /// </summary>
        private void PopulateColdProperty(IAfamAssay assay)
        {
            double[] MicroCutFreezePt = new double[assay.MicroCuts.Cuts.Cuts.Count()];
            double[] MicroCutPourPt = new double[assay.MicroCuts.Cuts.Cuts.Count()];
            double[] MicroCutCloudPt = new double[assay.MicroCuts.Cuts.Cuts.Count()];

            PrintOutTime("in populate : adjust Cold property : get input", true);
            Dictionary<IAfamCutDescription, double> inputPourData = GetInputSummaryDataWithNonOverlappingCutInfo(assay, "PourPoint");
            Dictionary<IAfamCutDescription, double> inputCloudData = GetInputSummaryDataWithNonOverlappingCutInfo(assay, "CloudPoint");
            Dictionary<IAfamCutDescription, double> inputFreezeData = GetInputSummaryDataWithNonOverlappingCutInfo(assay, "FreezePoint");
            PrintOutTime("in populate : adjust Cold property : get input", false);

            PrintOutTime("in populate : adjust Cold property : get curve", true);
            // The arrays filled here are the same ones later handed to SplineOneColdProperty.
            EstimateThreeColdProperty(assay, MicroCutPourPt, MicroCutCloudPt, MicroCutFreezePt);
            PrintOutTime("in populate : adjust Cold property : get curve", false);

            int inputPourDataCount = inputPourData.Count();
            int inputCloudDataCount = inputCloudData.Count();
            int inputFreezeDataCount = inputFreezeData.Count();

            PrintOutTime("in populate : adjust Cold property : shift1", true);
            IAfamPropertiesForCutsTable NonoverlapMergedRawDataWithCold = null;
            Dictionary< IAfamCutDescription, double> pourpointBottomTemperatures = new Dictionary<IAfamCutDescription, double>();
            if (!(inputPourDataCount <= 0 && inputCloudDataCount <= 0) || inputFreezeDataCount > 0)
                PrepareShifting(assay, out NonoverlapMergedRawDataWithCold, out pourpointBottomTemperatures, true);
            PrintOutTime("in populate : adjust Cold property : shift1", false);

            if (inputPourDataCount == 0 && inputCloudDataCount == 0 && inputFreezeDataCount == 0)
            {
                PrintOutTime("in populate : adjust Cold property : shift2", true);
                AdjustColdPropertyMicroCut(assay, "PourPoint", "CloudPoint");
                AdjustColdPropertyMicroCut(assay, "CloudPoint", "FreezePoint");
                PrintOutTime("in populate : adjust Cold property : shift2", false);
                return;
            }

            if (inputPourDataCount != 0 && inputPourDataCount >= inputCloudDataCount && !(inputPourDataCount < inputFreezeDataCount))
            {
                PrintOutTime("in populate : adjust Cold property : shift3", true);
                var basePropName = "PourPoint";
                // More than two points, so at least three measured cuts, are needed before
                // SplineOneColdProperty runs; with fewer the property goes to DoShifting without
                // it.
                if (inputPourDataCount > 2) SplineOneColdProperty(assay, inputPourData, MicroCutPourPt, basePropName);
                DoShifting(assay, basePropName, NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);

                if (inputCloudDataCount > 2) SplineOneColdProperty(assay, inputCloudData, MicroCutCloudPt, "CloudPoint");
                // Example: with a gap of 5 and pour -12, a cloud of -14 becomes -7 before
                // shifting; the call after DoShifting repeats the check on the shifted cloud.
                AdjustColdPropertyMicroCut(assay, basePropName, "CloudPoint");
                DoShifting(assay, "CloudPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                AdjustColdPropertyMicroCut(assay, basePropName, "CloudPoint");

                if (inputFreezeDataCount > 2) SplineOneColdProperty(assay, inputFreezeData, MicroCutFreezePt, "FreezePoint");
                // Freeze is ordered against cloud, which was just ordered against pour.
                AdjustColdPropertyMicroCut(assay, "CloudPoint", "FreezePoint");
                DoShifting(assay, "FreezePoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                AdjustColdPropertyMicroCut(assay, "CloudPoint", "FreezePoint");
                PrintOutTime("in populate : adjust Cold property : shift3", false);
            }
            else if (inputCloudDataCount != 0 && inputCloudDataCount >= inputPourDataCount && !(inputCloudDataCount < inputFreezeDataCount))
            {
                PrintOutTime("in populate : adjust Cold property : shift4", true);
                var basePropName = "CloudPoint";
                if (inputCloudDataCount > 2) SplineOneColdProperty(assay, inputCloudData, MicroCutCloudPt, basePropName);
                DoShifting(assay, basePropName, NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);

                if (inputPourDataCount > 2) SplineOneColdProperty(assay, inputPourData, MicroCutPourPt, "PourPoint");
                AdjustColdPropertyMicroCut(assay, basePropName, "PourPoint");
                DoShifting(assay, "PourPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                AdjustColdPropertyMicroCut(assay, basePropName, "PourPoint");

                if (inputFreezeDataCount > 2) SplineOneColdProperty(assay, inputFreezeData, MicroCutFreezePt, "FreezePoint");
                // With cloud as base both pour and freeze are ordered directly against cloud.
                AdjustColdPropertyMicroCut(assay, basePropName, "FreezePoint");
                DoShifting(assay, "FreezePoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                AdjustColdPropertyMicroCut(assay, basePropName, "FreezePoint");
                PrintOutTime("in populate : adjust Cold property : shift4", false);


            }
            else if (inputFreezeDataCount != 0 && inputFreezeDataCount >= inputPourDataCount && !(inputFreezeDataCount < inputCloudDataCount))
            {
                PrintOutTime("in populate : adjust Cold property : shift5", true);
                var basePropName = "FreezePoint";
                if (inputFreezeDataCount > 2) SplineOneColdProperty(assay, inputFreezeData, MicroCutFreezePt, basePropName);
                DoShifting(assay, basePropName, NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);

                if (inputCloudDataCount > 2) SplineOneColdProperty(assay, inputCloudData, MicroCutCloudPt, "CloudPoint");
                AdjustColdPropertyMicroCut(assay, basePropName, "CloudPoint");
                DoShifting(assay, "CloudPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                AdjustColdPropertyMicroCut(assay, basePropName, "CloudPoint");

                if (inputPourDataCount > 2) SplineOneColdProperty(assay, inputPourData, MicroCutPourPt, "PourPoint");
                // In the freeze-based branch pour is ordered against cloud, which has already been
                // capped below freeze.
                AdjustColdPropertyMicroCut(assay, "CloudPoint", "PourPoint");
                DoShifting(assay, "PourPoint", NonoverlapMergedRawDataWithCold, pourpointBottomTemperatures);
                AdjustColdPropertyMicroCut(assay, "CloudPoint", "PourPoint");
                PrintOutTime("in populate : adjust Cold property : shift5", false);

            }
            else
            {
                PrintOutTime("in populate : adjust Cold property : shift6", true);
                AdjustColdPropertyMicroCut(assay, "PourPoint", "CloudPoint");
                AdjustColdPropertyMicroCut(assay, "PourPoint", "FreezePoint");
                PrintOutTime("in populate : adjust Cold property : shift6", false);
            }
        }


        /// <summary>
        /// Collects the measured values of one property, one per cut, in SI units. With
        /// ShiftingMethod 0 it reads the shared NonoverlapMergedRawData table. Otherwise it builds
        /// a table for the first instance of the property through PrepareShiftingLight, and it
        /// returns an empty dictionary when there is no instance or the table is null. Only entries
        /// whose property name matches exactly and case-sensitively and whose value is not empty
        /// are kept; if a cut holds several matching entries the first one wins.
        /// </summary>
        private Dictionary<IAfamCutDescription, double> GetInputSummaryDataWithNonOverlappingCutInfo(IAfamAssay assay, string propname)
        {
            IAfamPropertiesForCutsTable nonoverlapMergeRawdata = null;
            if (assay.AdvSetting.ShiftingMethod == 0)
                nonoverlapMergeRawdata = NonoverlapMergedRawData;
            else
            {
                if (assay.MergedRawData.Properties.PropertyInstancesForProperty(propname).Count() == 0)
                    return new Dictionary<IAfamCutDescription, double>();

                IAfamPropertyInstance propinstance = assay.MergedRawData.Properties.PropertyInstancesForProperty(propname).First();
                nonoverlapMergeRawdata = PrepareShiftingLight(assay, propinstance, false);
            }
            if (nonoverlapMergeRawdata == null)
                return new Dictionary<IAfamCutDescription, double>();

            Dictionary<IAfamCutDescription, double> data = new Dictionary<IAfamCutDescription, double>(); //cut description and property value
            if (nonoverlapMergeRawdata == null) return data;

            foreach (IAfamCutDescription cutdescription in nonoverlapMergeRawdata.Cuts.Cuts)
            {
                var propvalues = nonoverlapMergeRawdata.ValuesForCut(cutdescription);
                foreach (var pv in propvalues)
                {
                    // get property name
                    string instname = pv.Key.Property.Name;

                    // continue if it's a different property
                    if (!instname.Equals(propname))
                        continue;

                    // get property value
                    double value = FEMPTY;
                    // Empty values are skipped, so a cut without a measurement is absent from the
                    // dictionary rather than mapped to FEMPTY.
                    if (pv.Value.VType != AfamValueType.AfamEmpty)
                    {
                        value = pv.Value.ValueSI;
                        if (!data.ContainsKey(cutdescription))
                            data.Add(cutdescription, value);
                    }

                }
            }
            return data;
        }
        /// <summary>
        /// Estimates the three properties per microcut from correlations and stores them twice: in
        /// the caller's arrays for every microcut, and in microcut property instances only for
        /// microcuts past _pureIndex. An estimate is only attempted when its inputs are present;
        /// otherwise it stays FEMPTY. Pour needs viscosity, density and molecular weight, cloud
        /// needs density, and freeze needs molecular weight and all three class weights.
        /// </summary>
        private void EstimateThreeColdProperty(IAfamAssay assay, double[] MicroCutPourPt, double[] MicroCutCloudPt, double[] MicroCutFreezePt)
        {
            var MicroStdLiquidDensity = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            var MicroMW = GetAfamProps(assay.MicroCuts, "MolecularWeight");
            var MicroWtP = GetAfamProps(assay.MicroCuts, "ParaffinsByWt");
            var MicroWtN = GetAfamProps(assay.MicroCuts, "NaphthenesByWt");
            var MicroWtA = GetAfamProps(assay.MicroCuts, "AromByWt");

            // A viscosity instance whose parameter is set to 38.0 in SI; ReCutProperty evaluates
            // it for each microcut.
            var KVisc = assay.CreatePropertyInstance("KinematicViscosity");
            KVisc.Parameter.ValueSI = 38.0;

            for (int c = 0; c < assay.MicroCuts.Cuts.Length; c++)
            {
                IAfamCutDescription cut = assay.MicroCuts.Cuts[c];
                double PourPt = FEMPTY;
                double CloudPt = FEMPTY;
                double FreezePt = FEMPTY;
                double StdLiqDen = MicroStdLiquidDensity[c];
                double MolWt = MicroMW[c];
                double WtPar = MicroWtP[c];
                double WtNap = MicroWtN[c];
                double WtAro = MicroWtA[c];
                double UpperTemp = cut.UpperTemperature.ValueSI;
                // Density divided by the NBS_RO60 constant; this ratio is what the cloud point
                // correlation receives.
                double CLight = StdLiqDen / NBS_RO60;

                double ReKVisc = ReCutProperty(assay, KVisc, cut);

                if (ReKVisc != FEMPTY && StdLiqDen != FEMPTY && MolWt != FEMPTY)
                {
                    // Density is passed divided by 1000, and the result is shifted by 273.15, the
                    // kelvin to Celsius offset.
                    PourPt = PC_Aspen_estimatePourPoint(ReKVisc, StdLiqDen / 1000.0, MolWt);
                    PourPt -= 273.15;
                }

                if (StdLiqDen != FEMPTY)
                {
                    PC_Blend_EstimateCloudPt(UpperTemp, CLight, ref CloudPt);
                }

                if (MolWt != FEMPTY && WtPar != FEMPTY && WtNap != FEMPTY && WtAro != FEMPTY)
                {
                    // Each hydrocarbon class has its own correlation in molecular weight, offset
                    // by 273.15 like the pour point. For molecular weight 200 the paraffin term is
                    // 397 - exp(6.5096 - 0.14187 * 12.06) - 273.15, about 2.6.
                    double PourPtPar = 397 - Math.Exp(6.5096 - (0.14187 *
                           Math.Pow(MolWt, 0.47))) - 273.15;

                    double PourPtNap = 370 - Math.Exp(6.52504 - (0.04945 *
                           Math.Pow(MolWt, (1.0 / 1.5)))) - 273.15;

                    double PourPtAro = 375 - Math.Exp(6.53599 - (0.04912 *
                           Math.Pow(MolWt, (1.0 / 1.5)))) - 273.15;

                    // A weight-percent average of the three class values: with 60, 30 and 10
                    // percent it is 0.6, 0.3 and 0.1 times the paraffin, naphthene and aromatic
                    // values. Weights that do not sum to 100 are not renormalised.
                    FreezePt = (WtPar * PourPtPar + WtNap * PourPtNap + WtAro * PourPtAro) / 100.0;
                }
                MicroCutPourPt[c] = PourPt;
                MicroCutCloudPt[c] = CloudPt;
                MicroCutFreezePt[c] = FreezePt;
            }

            // Column indices of the three microcut properties, used with CreateAt below.
            int mcPourIdx = CreateMicroCutPropertyInstance(assay, "PourPoint");
            int mcCloudIdx = CreateMicroCutPropertyInstance(assay, "CloudPoint");
            int mcFreezeIdx = CreateMicroCutPropertyInstance(assay, "FreezePoint");

            for (int c = 0; c < assay.MicroCuts.Cuts.Length; c++)
            {
                // Microcuts up to and including _pureIndex keep the values they already have; only
                // later microcuts receive estimates.
                if (c <= _pureIndex) continue;

                // SetValueSI is called with the estimate even when it is FEMPTY.
                IAfamPropertyValue pv = assay.MicroCuts.CreateAt(c, mcPourIdx);
                pv.SetValueSI(MicroCutPourPt[c], false);

                pv = assay.MicroCuts.CreateAt(c, mcCloudIdx);
                pv.SetValueSI(MicroCutCloudPt[c], false);

                pv = assay.MicroCuts.CreateAt(c, mcFreezeIdx);
                pv.SetValueSI(MicroCutFreezePt[c], false);
            }
        }
        /// <summary>
        /// Moves adjProp away from baseProp in each microcut past _pureIndex where both hold a
        /// valid real value. This keeps pour &lt; cloud &lt; freeze with at least the gap from
        /// ColdPropertyTempDiff, or twice that gap between pour and freeze. Only adjProp is ever
        /// changed, and the base value is the anchor. Nothing happens when the assay's
        /// IsColdPropertyConsistency setting is off.
        /// </summary>
        private void AdjustColdPropertyMicroCut(IAfamAssay assay, string baseProp, string adjProp)
        {
            if (!assay.AdvSetting.IsColdPropertyConsistency)
                return;

            int baseIdx = CreateMicroCutPropertyInstance(assay, baseProp);
            int adjIdx = CreateMicroCutPropertyInstance(assay, adjProp);

            // Computed once per call from the merged raw data and used for every microcut.
            double tempDiff = ColdPropertyTempDiff(assay);
            for (int c = 0; c < assay.MicroCuts.Cuts.Length; c++)
            {
                if (c <= _pureIndex)
                    continue;

                if (IsPropValueValid(assay.MicroCuts[c, baseIdx]) && IsPropValueValid(assay.MicroCuts[c, adjIdx]))
                {
                    // With pour as base the other property may only be raised. Example: gap 5 and
                    // pour -10 give freeze a limit of 0, so a freeze of -3 becomes 0, while a
                    // cloud of -8 would become -5.
                    if (baseProp == "PourPoint")
                    {
                        double minDiff = tempDiff;
                        if (adjProp == "CloudPoint")
                            minDiff = tempDiff;
                        if (adjProp == "FreezePoint")
                            minDiff = 2.0 * tempDiff;

                        double limit = assay.MicroCuts[c, baseIdx].ValueSI + minDiff;
                        if (assay.MicroCuts[c, adjIdx].ValueSI < limit)
                            assay.MicroCuts[c, adjIdx].ValueSI = limit;
                    }
                    // With cloud as base, pour may only be lowered to cloud minus the gap and
                    // freeze only raised to cloud plus the gap; any other adjProp is left alone.
                    if (baseProp == "CloudPoint")
                    {
                        double minDiff = tempDiff;
                        if (adjProp == "PourPoint")
                        {
                            double limit = assay.MicroCuts[c, baseIdx].ValueSI - minDiff;
                            if (assay.MicroCuts[c, adjIdx].ValueSI > limit)
                                assay.MicroCuts[c, adjIdx].ValueSI = limit;
                        }
                        if (adjProp == "FreezePoint")
                        {
                            double limit = assay.MicroCuts[c, baseIdx].ValueSI + minDiff;
                            if (assay.MicroCuts[c, adjIdx].ValueSI < limit)
                                assay.MicroCuts[c, adjIdx].ValueSI = limit;
                        }
                    }
                    // With freeze as base the other property may only be lowered, to freeze minus
                    // the gap for cloud or minus twice the gap for pour. Example: gap 4 and freeze
                    // -20 cap a pour of -25 at -28.
                    if (baseProp == "FreezePoint")
                    {
                        double minDiff = tempDiff;
                        if (adjProp == "CloudPoint")
                            minDiff = tempDiff;
                        if (adjProp == "PourPoint")
                            minDiff = 2.0 * tempDiff;

                        double limit = assay.MicroCuts[c, baseIdx].ValueSI - minDiff;
                        if (assay.MicroCuts[c, adjIdx].ValueSI > limit)
                            assay.MicroCuts[c, adjIdx].ValueSI = limit;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the smallest absolute difference between any two of pour, cloud and freeze
        /// measured on the same merged raw cut, and never more than 5.0. Only the first instance of
        /// each property is read and only real-number values count; cuts with fewer than two such
        /// values are skipped, and with no qualifying cut the result is 5.0. Example: a cut with
        /// pour -20, cloud -17 and no freeze gives 3. Two equal measurements give 0, which leaves
        /// the ordering with no gap.
        /// </summary>
        private double ColdPropertyTempDiff(IAfamAssay assay)
        {
            double minDiff = 5.0;
            IAfamPropertyInstanceList propList = assay.MergedRawData.Properties;
            var PourPointInstances = propList.PropertyInstancesForProperty("PourPoint");
            // -1 marks a property missing from the merged raw data; its values are then never
            // read.
            int PourPointIndex = -1;

            if (PourPointInstances.Any())
                PourPointIndex = propList.IndexOf(PourPointInstances.First());
            var CloudPointInstances = propList.PropertyInstancesForProperty("CloudPoint");
            int CloudPointIndex = -1;
            if (CloudPointInstances.Any())
                CloudPointIndex = propList.IndexOf(CloudPointInstances.First());
            var FreezePointInstances = propList.PropertyInstancesForProperty("FreezePoint");
            int FreezePointIndex = -1;
            if (FreezePointInstances.Any())
                FreezePointIndex = propList.IndexOf(FreezePointInstances.First());

            for (int i = 0; i < assay.MergedRawData.Cuts.Cuts.Count(); ++i)
            {
                int propValueCount = 0;
                double PourPointValue = FEMPTY;
                if (PourPointIndex >= 0)
                {
                    IAfamPropertyValue pv = assay.MergedRawData[i, PourPointIndex];
                    if (pv != null && pv.VType == AfamValueType.AfamRealNr)
                    {
                        PourPointValue = pv.ValueSI;
                        propValueCount++;
                    }
                }

                double CloudPointValue = FEMPTY;
                if (CloudPointIndex >= 0)
                {
                    IAfamPropertyValue pv = assay.MergedRawData[i, CloudPointIndex];
                    if (pv != null && pv.VType == AfamValueType.AfamRealNr)
                    {
                        CloudPointValue = pv.ValueSI;
                        propValueCount++;
                    }
                }

                double FreezePointValue = FEMPTY;
                if (FreezePointIndex >= 0)
                {
                    IAfamPropertyValue pv = assay.MergedRawData[i, FreezePointIndex];
                    if (pv != null && pv.VType == AfamValueType.AfamRealNr)
                    {
                        FreezePointValue = pv.ValueSI;
                        propValueCount++;
                    }
                }

                if (propValueCount < 2)
                    continue;


                // With exactly two values present, the absent one is FEMPTY and only the
                // difference between the other two is taken.
                if (PourPointValue == FEMPTY)
                    minDiff = Math.Min(minDiff, Math.Abs(FreezePointValue - CloudPointValue));

                if (CloudPointValue == FEMPTY)
                    minDiff = Math.Min(minDiff, Math.Abs(FreezePointValue - PourPointValue));

                if (FreezePointValue == FEMPTY)
                    minDiff = Math.Min(minDiff, Math.Abs(CloudPointValue - PourPointValue));

                // With all three present, the smallest of the three pairwise differences is taken.
                if (PourPointValue != FEMPTY && CloudPointValue != FEMPTY && FreezePointValue != FEMPTY)
                    minDiff = Math.Min(minDiff, Math.Min(Math.Abs(FreezePointValue - CloudPointValue),
                        Math.Min(Math.Abs(CloudPointValue - PourPointValue),
                        Math.Abs(FreezePointValue - PourPointValue))));

            }
            return minDiff;
        }

        /// <summary>
        /// A value counts as valid only when it exists, is a real number and is not the FEMPTY
        /// marker; AdjustColdPropertyMicroCut uses this to skip microcuts with a missing estimate.
        /// </summary>
        private bool IsPropValueValid(IAfamPropertyValue pv)
        {
            bool valid = true;

            if (pv == null)
                return false;

            if (pv.VType != AfamValueType.AfamRealNr)
                return false;

            if (pv.ValueSI == FEMPTY)
                return false;

            return valid;
        }
    }
}
