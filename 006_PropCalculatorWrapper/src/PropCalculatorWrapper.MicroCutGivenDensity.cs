/*
 * Fills an assay's microcut table from a list of per-cut densities and derives further properties
 * from them. Both populate methods pass the densities to PopulateMicrocutDensity first. They then
 * estimate molecular weight and centroid boiling temperature from each cut's mid boiling
 * temperature, and convert cut yields between mass and volume basis using the microcut
 * StdLiquidDensity column. Last, they re-cut the raw StdLiquidDensity data into the shared
 * CalculatedValues list. The first method also checks distillation data to choose the yield basis,
 * fills Twu critical properties and the acentric factor, and ends with MatchLightEndDensity; the
 * second skips those steps but can re-cut a given list of merged cuts in parallel. The two check
 * methods count raw values other than FEMPTY, which marks an empty entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region Interface
        
        /// <summary>
        /// Returns true only when more than two entries of the raw property array differ from
        /// FEMPTY. For example, [FEMPTY, 1.2, 3.4, 5.6] counts 3 and gives true, while [1.2, 3.4]
        /// counts 2 and gives false. A null array also gives false.
        /// </summary>
        public bool IsInputDataExist(IAfamAssay assay, string propname)
        {
            bool hasData = false;
            double[] value = GetAfamProps(assay.MergedRawData, propname);
            if (value == null)
                return false;
            int cnt = 0;
            for (int data = 0; data < value.Count(); data++)
            {
                if (value[data] != FEMPTY)
                    cnt++;
            }
            if (cnt > 2)
                hasData = true;
            return hasData;
        }

        /// <summary>
        /// Unlike IsInputDataExist, one entry other than FEMPTY is enough, and the scan stops
        /// there. A null array, or one made only of FEMPTY values, returns false.
        /// </summary>
        public bool HasInputData(IAfamAssay assay, string propName)
        {
            double[] value = GetAfamProps(assay.MergedRawData, propName);
            if (value == null)
                return false;
            for (int data = 0; data < value.Count(); data++)
            {
                if (value[data] != FEMPTY)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// microcutsdensity is indexed by microcut position, and a value of zero or less keeps the
        /// Lee-Kesler estimate for that cut. byWt selects weight yields as the input column,
        /// otherwise volume yields are read. bulkMode picks which group of raw cuts is re-cut at
        /// the end. skipPure suppresses the molecular weight writes and the distillation step.
        /// </summary>
        public void PopulateMicroCutGivenDensity(IAfamAssay assay, List<double> microcutsdensity, bool byWt, bool byVol, bool bulkMode, bool skipPure = false)
        {
            PrintOutTime("in populate : populate density", true);

            // The mid boiling temperatures below are obtained in this Celsius unit, which is why
            // 273.15 is added before each correlation call.
            var tc = _unitTable.FindDimension("Temperature").FindValue("C");

            PrintOutTime("in populate : populate density : initial", true);

            // Cleared first so that CalculatedValues stays null when the raw data has no
            // StdLiquidDensity instance and the re-cut block near the end is skipped.
            CalculatedValues = null;
            // Runs before every loop below that reads the microcut StdLiquidDensity column.
            PopulateMicrocutDensity(assay, microcutsdensity);

            // calculate cut yield by wt
            if (!byWt && byVol)
            {
                // Reached only when byWt is false and byVol is true.
                CalculateCutYieldByWt(assay);
            }
            bool hasDistData = false;
            try
            {
                // Distillation data is evaluated only for assays that are not back blends and only
                // when skipPure is false. Any exception is shown in a message box and hasDistData
                // stays false, so the yield basis then follows byWt.
                if (!assay.IsBackBlend)
                    if (!skipPure)
                        hasDistData = this.CalculateDistillationData(assay, false);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            // These are column positions in the microcut table. The MW and CBP writes below test
            // their positions against -1 before writing.
            var indexCutYieldByWt = FindPropertyIndex(assay.MicroCuts.Properties, "CutYieldByWt");
            var indexCutYieldByVol = FindPropertyIndex(assay.MicroCuts.Properties, "CutYieldByVol");
            var indexStdLiqDensity = FindPropertyIndex(assay.MicroCuts.Properties, "StdLiquidDensity");
            var indexMolecularWeight = FindPropertyIndex(assay.MicroCuts.Properties, "MolecularWeight");
            var indexCBP = FindPropertyIndex(assay.MicroCuts.Properties, "CentroidBoilTemp");

            var PCMM = assay.MicroCuts.Properties[indexMolecularWeight];
            int MM_Flag = 0;
            // MM_Flag selects the molecular weight correlation in PC_mw: 1 for RefSYS_Twu, and 0
            // for RefSYS_Default or any other or missing method, because the switch has no default
            // branch and the flag starts at 0.
            if (PCMM != null)
                if (!string.IsNullOrEmpty(PCMM.Property.EstimationMethod))
                    switch (PCMM.Property.EstimationMethod)
                    {
                        case "RefSYS_Default":
                            MM_Flag = 0;
                            break;
                        case "RefSYS_Twu":
                            MM_Flag = 1;
                            break;
                    }
            // First step evaluate MW cbp and density
            for (int icut = 0; icut < assay.MicroCuts.Cuts.Length; ++icut)
            {
                // Each cut has its own try block. An exception, including an index past the end of
                // microcutsdensity when the list is shorter than the cut array, shows a message
                // box, and the loop moves on to the next cut.
                try
                {
                    var cut = assay.MicroCuts.Cuts[icut];
                    var tbp = GetMidBoilingTemp(tc, cut, assay);

                    // Starts from the Lee-Kesler specific gravity at the mid boiling temperature
                    // in kelvin and replaces it only with a positive supplied density. For
                    // example, a supplied 0.85 is used, while 0 or -1 keeps the estimate.
                    double density = PC_sg_lee_kesler(tbp + 273.15);
                    if (microcutsdensity[icut] > 0)
                        density = microcutsdensity[icut];

                    // Molecular weight is written only when its column exists and skipPure is
                    // false. The boiling temperature goes to CentroidBoilTemp only for cuts after
                    // _pureIndex, so cuts at or before that position keep their existing value.
                    var mw = PC_mw(tbp + 273.15, density, MM_Flag);

                    #region save properties
                    // mw
                    if (indexMolecularWeight > -1 && !skipPure)
                        assay.MicroCuts[icut, indexMolecularWeight].ValueSI = mw;
                    // cbp tc pc by default method
                    if (indexCBP > -1 && icut > _pureIndex)
                        assay.MicroCuts[icut, indexCBP].ValueSI = tbp;
                    #endregion
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }

            // cut yield by weight
            double sumwt = 0, sumvol = 0;
            int index;

            // index is the yield column the caller supplied. On the volume path, sumvol is the sum
            // of density times volume yield over all cuts; for volume yields 50 and 50 with
            // densities 0.8 and 1.0 it is 0.8*50 + 1.0*50 = 90. Empty cells are read as FEMPTY.
            if (byWt)
                index = indexCutYieldByWt;
            else
            {
                index = indexCutYieldByVol;
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    var d4 = FEMPTY;
                    if (assay.MicroCuts[i, indexStdLiqDensity].VType != AfamValueType.Empty)
                        d4 = assay.MicroCuts[i, indexStdLiqDensity].ValueSI;
                    var v1 = FEMPTY;
                    if (assay.MicroCuts[i, index].VType != AfamValueType.Empty)
                        v1 = assay.MicroCuts[i, index].ValueSI;
                    sumvol += d4 * v1;
                }
                sumwt = sumvol;
            }

            IAfamPropertyInstance propInst;
            if (byWt)
                propInst = assay.MicroCuts.Properties[indexCutYieldByWt];
            else
                propInst = assay.MicroCuts.Properties[indexCutYieldByVol];

            IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> listPropInst = assay.MicroCuts.ValuesForProperty(propInst);
            IAfamPropertyInstance propInstRead = null;
            IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> listPropRead = null;

            propInstRead = assay.MicroCuts.Properties[indexStdLiqDensity];
            listPropRead = assay.MicroCuts.ValuesForProperty(propInstRead);

            double totalYield = 0;
            PrintOutTime("in populate : populate density : initial", false);

            PrintOutTime("in populate : populate density : yield", true);

            // Both of these start from the caller's basis and may be overridden by the
            // distillation source below.
            bool microCutByMass = byWt;
            int indexCutYield = index;
            double denorm;

            // When distillation data was computed, its source text decides the basis. Text
            // containing mass switches to weight yields. Text containing volume switches to volume
            // yields and recomputes sumvol from the volume column, which matters because sumvol is
            // still 0 when byWt was true. The Contains checks are case-sensitive and mass is
            // tested first; any other text keeps the caller's basis.
            if (hasDistData)
            {
                var source = this.GetDistillationDataBase(assay);
                if (source.Contains("mass"))
                {
                    microCutByMass = true;
                    indexCutYield = indexCutYieldByWt;
                }
                else if (source.Contains("volume"))
                {
                    microCutByMass = false;
                    indexCutYield = indexCutYieldByVol;

                    double temp = 0;
                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                    {
                        var d4 = FEMPTY;
                        if (assay.MicroCuts[i, indexStdLiqDensity].VType != AfamValueType.Empty)
                            d4 = assay.MicroCuts[i, indexStdLiqDensity].ValueSI;
                        var v1 = FEMPTY;
                        if (assay.MicroCuts[i, indexCutYield].VType != AfamValueType.Empty)
                            v1 = assay.MicroCuts[i, indexCutYield].ValueSI;
                        temp += d4 * v1;
                    }
                    sumvol = temp;
                }
            }

            // This first pass builds the normaliser totalYield. On the mass basis each cut adds
            // yield divided by density, so weights 50 and 50 with densities 0.8 and 1.0 add 62.5 +
            // 50 = 112.5. On the volume basis each cut adds yield times density times sumvol, so
            // the total is sumvol squared: 90 * 90 = 8100 in the example above.
            for (int icut = 0; icut < assay.MicroCuts.Cuts.Length; ++icut)
            {
                if (microCutByMass)
                {
                    var v1 = FEMPTY;
                    if (assay.MicroCuts[icut, indexCutYield].VType != AfamValueType.Empty)
                        v1 = assay.MicroCuts[icut, indexCutYield].ValueSI;
                    var d4 = FEMPTY;
                    if (assay.MicroCuts[icut, indexStdLiqDensity].VType != AfamValueType.Empty)
                        d4 = assay.MicroCuts[icut, indexStdLiqDensity].ValueSI;
                    denorm = v1 / d4;  //denorm stands for denorminator
                    totalYield += denorm;
                }
                else
                {
                    var v1 = FEMPTY;
                    if (assay.MicroCuts[icut, indexCutYield].VType != AfamValueType.Empty)
                        v1 = assay.MicroCuts[icut, indexCutYield].ValueSI;
                    var d4 = FEMPTY;
                    if (assay.MicroCuts[icut, indexStdLiqDensity].VType != AfamValueType.Empty)
                        d4 = assay.MicroCuts[icut, indexStdLiqDensity].ValueSI;
                    // sumvol is the same for every cut, so it scales every term equally and
                    // cancels in the ratio of the next loop.
                    denorm = v1 * d4 * sumvol;
                    totalYield += denorm;
                }
            }

            // This second pass writes the other basis through CreateAt and never writes the input
            // column. Mass basis: volume yield = (w/d) / totalYield * 100, giving 62.5/112.5*100 =
            // 55.6 and 50/112.5*100 = 44.4. Volume basis: weight yield reduces to v*d/sumvol*100,
            // giving 0.8*50/90*100 = 44.4 and 55.6. The written yields add up to 100.
            for (int icut = 0; icut < assay.MicroCuts.Cuts.Length; ++icut)
            {
                if (microCutByMass)
                {
                    var propValue = assay.MicroCuts.CreateAt(icut, indexCutYieldByVol);
                    var v1 = FEMPTY;
                    if (assay.MicroCuts[icut, indexCutYield].VType != AfamValueType.Empty)
                        v1 = assay.MicroCuts[icut, indexCutYield].ValueSI;
                    var d4 = FEMPTY;
                    if (assay.MicroCuts[icut, indexStdLiqDensity].VType != AfamValueType.Empty)
                        d4 = assay.MicroCuts[icut, indexStdLiqDensity].ValueSI;
                    denorm = v1 / d4;
                    propValue.ValueSI = denorm / totalYield * 100;
                }
                else
                {
                    var propValue = assay.MicroCuts.CreateAt(icut, indexCutYieldByWt);
                    var v1 = FEMPTY;
                    if (assay.MicroCuts[icut, indexCutYield].VType != AfamValueType.Empty)
                        v1 = assay.MicroCuts[icut, indexCutYield].ValueSI;
                    var d4 = FEMPTY;
                    if (assay.MicroCuts[icut, indexStdLiqDensity].VType != AfamValueType.Empty)
                        d4 = assay.MicroCuts[icut, indexStdLiqDensity].ValueSI;
                    denorm = v1 * d4 * sumvol;
                    propValue.ValueSI = denorm / totalYield * 100;
                }
            }

            PrintOutTime("in populate : populate density : yield", false);

            PrintOutTime("in populate : populate density : MW CBP TC PC", true);

            // Each write below checks its own column against -1, so a missing column skips only
            // that property.
            var TC_Index = FindPropertyIndex(assay.MicroCuts.Properties, "CriticalTemperature");
            var PC_Index = FindPropertyIndex(assay.MicroCuts.Properties, "CriticalPressure");
            var VC_Index = FindPropertyIndex(assay.MicroCuts.Properties, "CriticalVolume");
            var W_Index = FindPropertyIndex(assay.MicroCuts.Properties, "OmegaSRK");
            var AC_Index = FindPropertyIndex(assay.MicroCuts.Properties, "Accentricity");

            // First step evaluate MW cbp and density
            for (int icut = 0; icut < assay.MicroCuts.Cuts.Length; ++icut)
            {
                // Repeats the tbp, density and molecular weight steps of the first loop, rewriting
                // MW and CBP from the same inputs, because the Twu correlations need tbp and
                // density for each cut.
                try
                {
                    var cut = assay.MicroCuts.Cuts[icut];
                    var tbp = GetMidBoilingTemp(tc, cut, assay);

                    double density = PC_sg_lee_kesler(tbp + 273.15);
                    if (microcutsdensity[icut] > 0)
                        density = microcutsdensity[icut];

                    var mw = PC_mw(tbp + 273.15, density, MM_Flag);

                    #region save properties
                    // mw
                    if (indexMolecularWeight > -1 && !skipPure)
                        assay.MicroCuts[icut, indexMolecularWeight].ValueSI = mw;
                    // cbp tc pc by default method
                    if (indexCBP > -1 && icut > _pureIndex)
                        assay.MicroCuts[icut, indexCBP].ValueSI = tbp;
                    #endregion

                    //standard Twu
                    var TC_ = 152.049005126953;
                    // The Twu critical temperature is used only when the mid boiling temperature
                    // is above 300 K, that is above 26.85 °C; lighter cuts keep the fixed default.
                    // The correlation result has 273.15 subtracted before it is stored.
                    if (tbp + 273.15 > 300)
                    {
                        TC_ = PC_tc_twu(tbp + 273.15, density) - 273.15;
                    }
                    if (TC_Index > -1)
                    {
                        assay.MicroCuts[icut, TC_Index].ValueSI = TC_;
                    }
                    //standard Twu
                    var PC_ = 3796.6201171875;
                    // Critical pressure follows the same 300 K rule and is stored as PC_pc_twu
                    // returns it, with no unit conversion here.
                    if (tbp + 273.15 > 300)
                    {
                        PC_ = PC_pc_twu(tbp + 273.15, density);
                    }
                    if (PC_Index > -1)
                    {
                        assay.MicroCuts[icut, PC_Index].ValueSI = PC_;
                    }
                    // standard Twu
                    var VC_ = 0.254990011453629;
                    // Critical volume uses the same threshold, so cuts at or below 300 K get all
                    // four fixed defaults together.
                    if (tbp + 273.15 > 300)
                        VC_ = PC_vc_twu(tbp + 273.15, density);
                    if (VC_Index > -1)
                    {
                        assay.MicroCuts[icut, VC_Index].ValueSI = VC_;
                    }
                    // standard Twu
                    var W_ = 0.20100000500679;
                    // The acentric factor needs PC_ and TC_ from above, so this step must stay
                    // after them; TC_ is converted back to kelvin for the call. At or below 300 K
                    // the call is not made and W_ keeps its own default.
                    if (tbp + 273.15 > 300)
                        W_ = PC_w_twu(tbp + 273.15, PC_, TC_ + 273.15, density);
                    if (W_Index > -1)
                    {
                        assay.MicroCuts[icut, W_Index].ValueSI = W_;
                    }
                    // The same acentric value is written to both the OmegaSRK and Accentricity
                    // columns.
                    if (AC_Index > -1)
                    {
                        assay.MicroCuts[icut, AC_Index].ValueSI = W_;
                    }

                }
                catch (Exception ex)
                {
                    // If a correlation fails for one cut, that cut's remaining columns are not
                    // written in this pass, and the loop continues with the next cut.
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
            PrintOutTime("in populate : populate density : MW CBP TC PC", false);

            PrintOutTime("in populate : populate density : evaluate density", true);

            string propertyName = "StdLiquidDensity";
            // Only the first raw StdLiquidDensity property instance is re-cut.
            var props_ = assay.MergedRawData.Properties.PropertyInstancesForProperty(propertyName);
            if (props_.Any())
            {
                var propInstance = props_.First();
                List<double> CalculatedValues_ = new List<double>();
                for (int icut = 0; icut < assay.MergedRawData.Cuts.Length; ++icut)
                {
                    var cut = assay.MergedRawData.Cuts[icut];
                    var propValue = assay.MergedRawData[cut, propInstance];
                    // Whole-crude cuts whose property adjusts the bulk value, or whose bulk option
                    // is Automatic, are processed only in bulkMode. Every other cut is processed
                    // only outside bulkMode, so each call re-cuts one of the two groups and never
                    // both.
                    if ((IsWholeCrude(cut) && propInstance.Property.AdjustBulkValue) ||
                        (IsWholeCrude(cut) && assay.PropertyBulkOptions.GetPropertyOption(propInstance.Property.Name) == BulkOption.Automatic))
                    {
                        if (!bulkMode)
                            continue;
                    }
                    else
                        if (bulkMode)
                        continue;

                    // A value must be of type Double and differ from FEMPTY. Each cut that passes
                    // adds one ReCutProperty result, so CalculatedValues follows the raw cut order
                    // and can be shorter than the cut array.
                    if (propValue != null)
                        if (propValue.VType == AfamValueType.Double && propValue.ValueSI != FEMPTY)
                        {
                            double computedValue = ReCutProperty(assay, propInstance, cut);
                            CalculatedValues_.Add(computedValue);
                        }
                }
                CalculatedValues = CalculatedValues_;
            }

            PrintOutTime("in populate : populate density : evaluate density", false);

            #region match to light ends density

            PrintOutTime("in populate : populate density : match light end density", true);

            bool useMatch2LightEndsDensity = true;
            if (useMatch2LightEndsDensity)
            {
                // MatchLightEndDensity runs last, after the critical properties and
                // CalculatedValues are set, with the caller's byWt and byVol flags.
                this.MatchLightEndDensity(assay, byWt, byVol);
            }

            PrintOutTime("in populate : populate density : match light end density", false);
            #endregion

            PrintOutTime("in populate : populate density", false);
        }

        /// <summary>
        /// Omits the distillation and critical property steps, so the yield basis follows byWt
        /// alone. When mergedCuts is given, those cuts are re-cut directly instead of filtering the
        /// raw cuts.
        /// </summary>
        public void PopulateMicroCutGivenDensity2(IAfamAssay assay, List<double> microcutsdensity, bool byWt, bool byVol, bool bulkMode, bool skipPure = false, List<IAfamCutDescription> mergedCuts = null)
        {
            var tc = _unitTable.FindDimension("Temperature").FindValue("C");
            PrintOutTime("in populate : populate density2 : initial", true);

            // Cleared for the same reason as in PopulateMicroCutGivenDensity: the value remains
            // null when no raw StdLiquidDensity instance exists.
            CalculatedValues = null;
            PopulateMicrocutDensity(assay, microcutsdensity);
            PrintOutTime("in populate : populate density2 : initial", false);

            // calculate cut yield by wt
            if (!byWt && byVol)
            {
                CalculateCutYieldByWt(assay);
            }
            var indexCutYieldByWt = FindPropertyIndex(assay.MicroCuts.Properties, "CutYieldByWt");
            var indexCutYieldByVol = FindPropertyIndex(assay.MicroCuts.Properties, "CutYieldByVol");
            var indexStdLiqDensity = FindPropertyIndex(assay.MicroCuts.Properties, "StdLiquidDensity");
            var indexMolecularWeight = FindPropertyIndex(assay.MicroCuts.Properties, "MolecularWeight");
            var indexCBP = FindPropertyIndex(assay.MicroCuts.Properties, "CentroidBoilTemp");

            var PCMM = assay.MicroCuts.Properties[indexMolecularWeight];
            int MM_Flag = 0;
            if (PCMM != null)
                if (!string.IsNullOrEmpty(PCMM.Property.EstimationMethod))
                    switch (PCMM.Property.EstimationMethod)
                    {
                        case "RefSYS_Default":
                            MM_Flag = 0;
                            break;
                        case "RefSYS_Twu":
                            MM_Flag = 1;
                            break;
                    }
            // First step evaluate MW cbp and density

            for (int icut = 0; icut < assay.MicroCuts.Cuts.Length; ++icut)
            {
                // Same per-cut MW and CBP estimate as in the first method, with each cut's errors
                // shown in a message box before the loop moves on.
                try
                {
                    var cut = assay.MicroCuts.Cuts[icut];
                    var tbp = GetMidBoilingTemp(tc, cut, assay);

                    double density = PC_sg_lee_kesler(tbp + 273.15);
                    if (microcutsdensity[icut] > 0)
                        density = microcutsdensity[icut];

                    var mw = PC_mw(tbp + 273.15, density, MM_Flag);

                    #region save properties
                    // mw
                    if (indexMolecularWeight > -1 && !skipPure)
                        assay.MicroCuts[icut, indexMolecularWeight].ValueSI = mw;
                    // cbp tc pc by default method
                    if (indexCBP > -1 && icut > _pureIndex)
                        assay.MicroCuts[icut, indexCBP].ValueSI = tbp;
                    #endregion
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }

            // cut yield by weight
            double sumwt = 0, sumvol = 0;
            int index;

            if (byWt)
                index = indexCutYieldByWt;
            else
            {
                index = indexCutYieldByVol;
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    var d4 = FEMPTY;
                    if (assay.MicroCuts[i, indexStdLiqDensity].VType != AfamValueType.Empty)
                        d4 = assay.MicroCuts[i, indexStdLiqDensity].ValueSI;
                    var v1 = FEMPTY;
                    if (assay.MicroCuts[i, index].VType != AfamValueType.Empty)
                        v1 = assay.MicroCuts[i, index].ValueSI;
                    sumvol += d4 * v1;
                }
                sumwt = sumvol;
            }

            IAfamPropertyInstance propInst;
            if (byWt)
                propInst = assay.MicroCuts.Properties[indexCutYieldByWt];
            else
                propInst = assay.MicroCuts.Properties[indexCutYieldByVol];

            IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> listPropInst = assay.MicroCuts.ValuesForProperty(propInst);
            IAfamPropertyInstance propInstRead = null;
            IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> listPropRead = null;

            propInstRead = assay.MicroCuts.Properties[indexStdLiqDensity];
            listPropRead = assay.MicroCuts.ValuesForProperty(propInstRead);

            double totalYield = 0;
            PrintOutTime("in populate : populate density2 : initial", false);

            PrintOutTime("in populate : populate density2 : yield", true);

            // Same normalisation and worked numbers as the first method, except that index always
            // follows byWt, since no distillation source is consulted here.
            for (int icut = 0; icut < assay.MicroCuts.Cuts.Length; ++icut)
            {
                if (byWt)
                {
                    var v1 = FEMPTY;
                    if (assay.MicroCuts[icut, index].VType != AfamValueType.Empty)
                        v1 = assay.MicroCuts[icut, index].ValueSI;
                    var d4 = FEMPTY;
                    if (assay.MicroCuts[icut, indexStdLiqDensity].VType != AfamValueType.Empty)
                        d4 = assay.MicroCuts[icut, indexStdLiqDensity].ValueSI;
                    var denorm = v1 / d4;
                    totalYield += denorm;
                }
                else
                {
                    var v1 = FEMPTY;
                    if (assay.MicroCuts[icut, index].VType != AfamValueType.Empty)
                        v1 = assay.MicroCuts[icut, index].ValueSI;
                    var d4 = FEMPTY;
                    if (assay.MicroCuts[icut, indexStdLiqDensity].VType != AfamValueType.Empty)
                        d4 = assay.MicroCuts[icut, indexStdLiqDensity].ValueSI;
                    var denorm = v1 * d4 * sumvol;
                    totalYield += denorm;
                }
            }

            for (int icut = 0; icut < assay.MicroCuts.Cuts.Length; ++icut)
            {
                if (byWt)
                {
                    var propValue = assay.MicroCuts.CreateAt(icut, indexCutYieldByVol);
                    var v1 = FEMPTY;
                    if (assay.MicroCuts[icut, index].VType != AfamValueType.Empty)
                        v1 = assay.MicroCuts[icut, index].ValueSI;
                    var d4 = FEMPTY;
                    if (assay.MicroCuts[icut, indexStdLiqDensity].VType != AfamValueType.Empty)
                        d4 = assay.MicroCuts[icut, indexStdLiqDensity].ValueSI;
                    var denorm = v1 / d4;
                    propValue.ValueSI = denorm / totalYield * 100;
                }
                else
                {
                    var propValue = assay.MicroCuts.CreateAt(icut, indexCutYieldByWt);
                    var v1 = FEMPTY;
                    if (assay.MicroCuts[icut, index].VType != AfamValueType.Empty)
                        v1 = assay.MicroCuts[icut, index].ValueSI;
                    var d4 = FEMPTY;
                    if (assay.MicroCuts[icut, indexStdLiqDensity].VType != AfamValueType.Empty)
                        d4 = assay.MicroCuts[icut, indexStdLiqDensity].ValueSI;
                    var denorm = v1 * d4 * sumvol;
                    propValue.ValueSI = denorm / totalYield * 100;
                }
            }

            PrintOutTime("in populate : populate density2 : yield", false);

            PrintOutTime("in populate : populate density2 : MW CBP TC PC", true);

            // First step evaluate MW cbp and density
            for (int icut = 0; icut < assay.MicroCuts.Cuts.Length; ++icut)
            {
                // This pass repeats the MW and CBP writes from the same inputs, with no critical
                // property step after it.
                try
                {
                    var cut = assay.MicroCuts.Cuts[icut];
                    var tbp = GetMidBoilingTemp(tc, cut, assay);

                    double density = PC_sg_lee_kesler(tbp + 273.15);
                    if (microcutsdensity[icut] > 0)
                        density = microcutsdensity[icut];

                    var mw = PC_mw(tbp + 273.15, density, MM_Flag);

                    #region save properties
                    // mw
                    if (indexMolecularWeight > -1 && !skipPure)
                        assay.MicroCuts[icut, indexMolecularWeight].ValueSI = mw;
                    // cbp tc pc by default method
                    if (indexCBP > -1 && icut > _pureIndex)
                        assay.MicroCuts[icut, indexCBP].ValueSI = tbp;
                    #endregion
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }

            PrintOutTime("in populate : populate density2 : MW CBP TC PC", false);

            PrintOutTime("in populate : populate density2 : evaluate density", true);

            string propertyName = "StdLiquidDensity";
            var props_ = assay.MergedRawData.Properties.PropertyInstancesForProperty(propertyName);
            if (props_.Any())
            {
                var propInstance = props_.First();
                List<double> CalculatedValues_ = new List<double>();
                if (mergedCuts == null)
                {
                    for (int icut = 0; icut < assay.MergedRawData.Cuts.Length; ++icut)
                    {
                        var cut = assay.MergedRawData.Cuts[icut];
                        var propValue = assay.MergedRawData[cut, propInstance];
                        // Filters as in the first method, with one extra skip. Outside the
                        // whole-crude group a cut is also skipped when the bulk option is Skip and
                        // the raw data is not only bulk values. Because && binds before ||,
                        // bulkMode alone still skips every such cut.
                        if ((IsWholeCrude(cut) && propInstance.Property.AdjustBulkValue) ||
                            (IsWholeCrude(cut) && assay.PropertyBulkOptions.GetPropertyOption(propInstance.Property.Name) == BulkOption.Automatic))
                        {
                            if (!bulkMode)
                                continue;
                        }
                        else
                            if (bulkMode || assay.PropertyBulkOptions.GetPropertyOption(propInstance.Property.Name) == BulkOption.Skip && !this.OnlyHasBulk(assay.MergedRawData, propInstance))
                            continue;

                        if (propValue != null)
                            if (propValue.VType == AfamValueType.Double && propValue.ValueSI != FEMPTY)
                            {
                                double computedValue = ReCutProperty(assay, propInstance, cut);
                                CalculatedValues_.Add(computedValue);
                            }
                    }
                }
                else
                {
                    // With mergedCuts given, every listed cut is re-cut without the bulk or
                    // value-type filters.
                    var run_par = true;
                    if (!run_par)
                    {
                        foreach (var cut in mergedCuts)
                        {
                            double computedValue = ReCutProperty(assay, propInstance, cut);
                            CalculatedValues_.Add(computedValue);
                        }
                    }
                    else
                    {
                        // Each slot is preset to the marker -9999999999.0 and then overwritten by
                        // the parallel iteration that owns that index, so results keep mergedCuts
                        // order whatever the thread scheduling.
                        double[] tempList = new double[mergedCuts.Count()];
                        for (int icut = 0; icut < mergedCuts.Count(); icut++)
                        {
                            tempList[icut] = -9999999999.0;
                        }
                        // ReCutProperty runs concurrently for all cuts on the same assay and
                        // propInstance. An exception in any iteration leaves Parallel.For as an
                        // AggregateException, which this method does not catch.
                        Parallel.For(0, mergedCuts.Count(),
                            icut =>
                            {
                                var cut = mergedCuts[icut];
                                tempList[icut] = ReCutProperty(assay, propInstance, cut);
                            });
                        // Only entries that differ from the marker are copied, in index order.
                        for (int i = 0; i < tempList.Length; i++)
                        {
                            if (tempList[i] != -9999999999.0)
                            {
                                CalculatedValues_.Add(tempList[i]);
                            }
                        }
                    }
                }
                // Because CalculatedValues is replaced only inside this block, it stays null from
                // the start of the method when no raw StdLiquidDensity instance exists.
                CalculatedValues = CalculatedValues_;
            }

            PrintOutTime("in populate : populate density2 : evaluate density", false);
        }
        #endregion
    }
}
