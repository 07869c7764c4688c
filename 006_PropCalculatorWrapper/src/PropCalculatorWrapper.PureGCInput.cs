/*
 * Reads pure-component GC analyses from an assay's component data table and writes them into the
 * molecular model's per-component mass fractions. ReadPureGCInput first clears any fractions an
 * earlier GC read set, then walks every cut. A whole-crude cut gives a component's fraction
 * directly. A boiling-range cut is scaled by the cut's weight or volume yield and by a
 * per-component factor from the molecular assay's sloppy temperature range. Volume-basis values
 * are converted to mass with the ratio of the component's standard density to the cut's density,
 * and are also summed into the assay's fixed volume fraction. Unmatched components become warnings
 * that are added to the assay at the end, and the indices that were set are returned as "j:"
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PropCalculatorWrapper.Properties;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Needs molAssay.MassFrac() to have one entry per model component in
        /// MolModelSignal.Comp(); if the counts differ it returns after only clearing earlier GC
        /// values. The returned list is empty when the table, its cuts or its properties are
        /// missing, and it can name one index several times, once for each write. Neither ref
        /// parameter is reassigned; all changes go through their members.
        /// </summary>
        private List<String> ReadPureGCInput(ref IAfamAssay assay, ref MolModelAssay molAssay)
        {
            // Each value in this table belongs to a cut; its key names a component through the
            // key's parameter string and gives the basis through the key's description.
            IAfamPropertiesForCutsTable propTab = assay.ComponentData;
            List<String> readGCResult = new List<string>();
            // Warnings gathered during the walk; they are added to the assay only after every cut
            // has been read.
            List<String> PureComponentErrorMessages = new List<String>();

            // Summary values of four cut properties, keyed by cut. The boiling-range branches look
            // them up by temperature range and fall back to ReCutProperty when a lookup returns
            // NaN.
            Dictionary<IAfamCutDescription, double> GetInputSummaryDataWithYield = GetInputSummaryDataWithCutInfo(assay, "CutYieldByWt");
            Dictionary<IAfamCutDescription, double> GetInputSummaryDataWithDensity = GetInputSummaryDataWithCutInfo(assay, "StdLiquidDensity");
            Dictionary<IAfamCutDescription, double> GetInputSummaryDataWithMW = GetInputSummaryDataWithCutInfo(assay, "MolecularWeight");
            Dictionary<IAfamCutDescription, double> GetInputSummaryDataWithYieldByVolume = GetInputSummaryDataWithCutInfo(assay, "CutYieldByVol");
            // These arrays are indexed in parallel by model component j. StdDen converts volume
            // fractions to mass, comp is matched when the molecular model signal is off, and
            // isomerComp is matched when it is on.
            double[] MW = MolModelSignal.MW();
            double[] StdDen = MolModelSignal.StdDen();
            String[] comp = MolModelSignal.Comp();
            double[] Tbk = MolModelSignal.Tbk();
            String[] isomerComp = MolModelSignal.IsomerCompList();
            // Quality flags and fixed values from the molecular assay; they are written alongside
            // assay.MolChar for every component that gets a GC value.
            DataQuality[] MoleFracAdjust = molAssay.MassFracDataQuality();
            double[] FixedMoleFracAdjust = molAssay.FixedMassFracValue();
            // The local volume total starts this read at zero and grows by every volume-basis
            // value accepted below, in step with the assay's FixedVolumeFraction.
            double FixedMoleFracAdjustAdjustBeforeAdjustment = molAssay.FixedVolumeFractionAdjustment();
            FixedMoleFracAdjustAdjustBeforeAdjustment = 0.0f;
            // This reset happens before the empty-table checks, so even a read that returns at
            // once leaves FixedVolumeFraction at zero.
            assay.MolChar.FixedVolumeFraction = 0.0f;
            // Set once any component receives a value on either basis.
            bool hasAdjust = false;

            if ((propTab == null) || (propTab.Cuts.Cuts.Count() == 0) ||
                propTab.Properties.PropertyInstances.Count() == 0)
                return readGCResult;

            // Per-component state shared across cuts. MoleFracDiff sums the mass each
            // boiling-range cut contributes, VolFracDiff keeps the largest sloppy factor accepted
            // so far, and HasRead marks components fixed by a whole-crude value so that cut values
            // skip them.
            double[] MoleFracDiff = new double[comp.Count()];
            double[] VolFracDiff = new double[comp.Count()];
            bool[] HasRead = new bool[comp.Count()];

            // A length mismatch replaces the array with a fresh one of default entries, so old
            // flags and fractions are dropped rather than realigned.
            if (assay.MolChar.MassFracDataQuality == null || assay.MolChar.MassFracDataQuality.Length != comp.Count())
                assay.MolChar.MassFracDataQuality = new DataQuality[comp.Count()];
            if (assay.MolChar.MassFrac == null || assay.MolChar.MassFrac.Length != comp.Count())
                assay.MolChar.MassFrac = new double[comp.Count()];

            // Only entries set by an earlier GC read are cleared, going back to Nonadjustable with
            // a zero fraction; entries from other sources keep their quality and value.
            for (int j = 0; j < comp.Count(); j++)
            {
                // if Pure GC mapping is used and already assigned some value to these components
                // Reset value
                if (assay.MolChar.MassFracDataQuality[j] == DataQuality.FromPureGCAssay)
                {
                    assay.MolChar.MassFracDataQuality[j] = DataQuality.Nonadjustable;
                    HasRead[j] = false;
                    assay.MolChar.MassFrac[j] = 0;
                    VolFracDiff[j] = 0;
                    MoleFracDiff[j] = 0;
                    FixedMoleFracAdjust[j] = 0;
                }
            }
            // This check comes after the reset, so a mismatch still leaves earlier GC values
            // cleared. The component loops below index comp, StdDen and isomerComp up to this same
            // count.
            if (molAssay.MassFrac().Count() != comp.Count())
                return readGCResult;

            // Each cut is handled by one of two blocks, chosen by MolModelOption.MolModelSignalOn.
            // The blocks differ only in how a mapping ID is compared with model component names.
            foreach (IAfamCutDescription theCut in propTab.Cuts.Cuts)
            {

                // Signal off: a mapping ID must equal comp[j] exactly, and only the first equal
                // index is set.
                if (!MolModelOption.MolModelSignalOn)
                {
                    // Whole crude: a component's percentage already refers to the whole crude, so
                    // no cut yield or sloppy factor is applied.
                    if (IsWholeCrude(theCut) == true)
                    {
                        bool isMassValue = false;
                        // Cuts without values are skipped before any density recut is done.
                        if (propTab.ValuesForCut(theCut).Count() < 1)
                            continue;
                        IAfamPropertyInstance theDensityProp = assay.CreatePropertyInstance("StdLiquidDensity");
                        // Density of the whole-crude cut; it is the denominator when volume
                        // percentages are turned into mass fractions.
                        double cutDen = ReCutProperty(assay, theDensityProp, theCut);
                        foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> theValue in
                            propTab.ValuesForCut(theCut))
                        {
                            bool hasFound = false;
                            // A description containing the case-sensitive text Mass is taken as
                            // mass basis; every other description is treated as volume basis.
                            isMassValue = theValue.Key.Description.Contains("Mass") ? true : false;
                            double fraction = FEMPTY;
                            double yield = FEMPTY;
                            // Null, empty or FEMPTY values are skipped. A percentage becomes a
                            // fraction, so 12.5 gives 0.125. A zero value passes on, and a
                            // negative one is dropped just below.
                            if (theValue.Value != null && theValue.Value.VType != AfamValueType.EmptyValue && theValue.Value.ValueSI != FEMPTY)
                                fraction = theValue.Value.ValueSI / 100.0;
                            else
                                continue;
                            if (fraction < 0)
                                continue;

                            // The parameter string names the component in the component table.
                            // Warnings use the display name, except when no row exists, where the
                            // raw name is shown.
                            String CompName = theValue.Key.Parameter.StringValue;
                            IAfamComponent afamComp = this._compTable.FindComponent(CompName);
                            String displayName = this._compTable.GetDisplayNameByComponentName(CompName);
                            // Three cases produce a warning that carries the excluded percentage:
                            // no component row, an empty mapping ID, or a mapping ID that no model
                            // component matches.
                            if (afamComp == null)
                            {
                                PureComponentErrorMessages.Add(CompName + AFAMMCPropCalculatorResources.Warning_MissingRowInPureComponent + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                            }
                            else if (String.IsNullOrEmpty(afamComp.MCCompMappingID))
                            {
                                PureComponentErrorMessages.Add(displayName + AFAMMCPropCalculatorResources.Warning_MissingPureMapping + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                            }
                            else
                            {
                                // A LUMP mapping is skipped silently, with neither a warning nor a
                                // value.
                                if (afamComp.MCCompMappingID == "LUMP")
                                    continue;
                                for (int j = 0; j < molAssay.MassFrac().Count(); j++)
                                {
                                    if (comp[j].Equals(afamComp.MCCompMappingID))
                                    {
                                        hasFound = true;
                                        // Mass basis: the fraction is stored unchanged, and
                                        // HasRead stops boiling-range cuts from changing this
                                        // component. A whole-crude value is written without
                                        // checking HasRead, so it also replaces a cut value that
                                        // was read earlier.
                                        if (isMassValue == true)
                                        {
                                            assay.MolChar.MassFrac[j] = fraction;

                                            FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                            assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                            MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                            hasAdjust = true;
                                            HasRead[j] = true;
                                            // Records the component index, so index 7 adds "7:".
                                            readGCResult.Add((j).ToString() + ":");
                                        }
                                        else if (isMassValue == false)
                                        {
                                            // Volume basis: the volume fraction is added to both
                                            // volume totals and converted to mass by the density
                                            // ratio. For 5 % with StdDen[j] = 700 and cutDen = 850
                                            // in the same units, MassFrac[j] becomes 0.05 * 700 /
                                            // 850 ≈ 0.0412.
                                            FixedMoleFracAdjustAdjustBeforeAdjustment
                                                    = FixedMoleFracAdjustAdjustBeforeAdjustment + fraction;
                                            assay.MolChar.FixedVolumeFraction = assay.MolChar.FixedVolumeFraction + fraction;
                                            assay.MolChar.MassFrac[j] = fraction * StdDen[j] / cutDen;

                                            FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                            assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                            MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                            hasAdjust = true;
                                            HasRead[j] = true;
                                            readGCResult.Add((j).ToString() + ":");
                                        }
                                        // Stops at the first comp entry equal to the mapping ID.
                                        break;
                                    }
                                }
                                // hasFound is false only when no model component carries the
                                // mapping ID; the warning reports the percentage read from the
                                // table.
                                if (hasFound == false)
                                    PureComponentErrorMessages.Add(displayName + AFAMMCPropCalculatorResources.Warning_MissingPureComponent + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                            }
                        }
                    }
                    else // Not whole Crude
                    {
                        // Boiling-range cut: its percentages refer to the cut, so the cut's yields
                        // turn them into whole-crude fractions.
                        bool isMassValue = false;
                        if (propTab.ValuesForCut(theCut).Count() < 1)
                            continue;
                        double lowTemp = 0;
                        double highTemp = 0;
                        // The cut's bounds in SI units select both the summary values and the
                        // sloppy range set on the molecular assay.
                        lowTemp = theCut.LowerTemperature.ValueSI;
                        highTemp = theCut.UpperTemperature.ValueSI;
                        IAfamPropertyInstance theCutProp;
                        // Summary data are used when a cut with this range exists. NaN means none
                        // did, and the property is then recut from the assay for this cut. The
                        // yield is in percent and becomes a fraction, so 20 gives 0.2.
                        double cutYield = FindCutTemperatureRangeInInputSummaryData(GetInputSummaryDataWithYield, lowTemp, highTemp);
                        if (Double.IsNaN(cutYield) == true) // Does not know how to do recut
                        {
                            theCutProp = assay.CreatePropertyInstance("CutYieldByWt");
                            cutYield = ReCutProperty(assay, theCutProp, theCut);
                        }
                        cutYield = cutYield / 100;// %->fraction
                        
                        // Cut density; for volume-basis values of this cut it replaces the
                        // whole-crude density used in the whole-crude branch.
                        double cutDen = FindCutTemperatureRangeInInputSummaryData(GetInputSummaryDataWithDensity, lowTemp, highTemp);
                        if (Double.IsNaN(cutDen) == true) // Does not know how to do recut
                        {
                            theCutProp = assay.CreatePropertyInstance("StdLiquidDensity");
                            cutDen = ReCutProperty(assay, theCutProp, theCut);
                        }
                        double cutMW = FindCutTemperatureRangeInInputSummaryData(GetInputSummaryDataWithMW, lowTemp, highTemp);
                        if (Double.IsNaN(cutMW) == true) // Does not know how to do recut
                        {
                            theCutProp = assay.CreatePropertyInstance("MolecularWeight");
                            cutMW = ReCutProperty(assay, theCutProp, theCut);
                        }
                        // Volume yield of the cut; it is applied to volume-basis percentages the
                        // way the weight yield is applied to mass-basis ones.
                        double cutVolumeYield = FindCutTemperatureRangeInInputSummaryData(GetInputSummaryDataWithYieldByVolume, lowTemp, highTemp);
                        if (Double.IsNaN(cutVolumeYield) == true) // Does not know how to do recut
                        {
                            theCutProp = assay.CreatePropertyInstance("CutYieldByVol");
                            cutVolumeYield = ReCutProperty(assay, theCutProp, theCut);
                        }
                        cutVolumeYield = cutVolumeYield / 100.0;// %->fraction

                        foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> theValue in propTab.ValuesForCut(theCut))
                        {
                            bool hasFound = false;
                            // Same basis test, value filters and component lookups as the
                            // whole-crude branch.
                            isMassValue = theValue.Key.Description.Contains("Mass") ? true : false;
                            double fraction = FEMPTY;
                            double yield = FEMPTY;
                            if (theValue.Value != null && theValue.Value.VType != AfamValueType.EmptyValue && theValue.Value.ValueSI != FEMPTY)
                                fraction = theValue.Value.ValueSI / 100.0;
                            else
                                continue;
                            if (fraction < 0) 
                                continue;

                            String CompName = theValue.Key.Parameter.StringValue;
                            IAfamComponent afamComp = this._compTable.FindComponent(CompName);
                            String displayName = this._compTable.GetDisplayNameByComponentName(CompName);
                            if (afamComp == null)
                            {
                                PureComponentErrorMessages.Add(CompName + AFAMMCPropCalculatorResources.Warning_MissingRowInPureComponent + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                            }
                            else if (String.IsNullOrEmpty(afamComp.MCCompMappingID))
                            {
                                PureComponentErrorMessages.Add(displayName + AFAMMCPropCalculatorResources.Warning_MissingPureMapping + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                            }
                            else
                            {
                                if (afamComp.MCCompMappingID == "LUMP")
                                    continue;

                                for (int j = 0; j < molAssay.MassFrac().Count(); j++)
                                {
                                    if (comp[j].Equals(afamComp.MCCompMappingID))
                                    {
                                        hasFound = true;
                                        SloppyInfo sloppyInfo;
                                        // Sets the molecular assay's sloppy range to this cut's
                                        // bounds and returns per-component factors. It runs for
                                        // each matched value before the HasRead test, so it also
                                        // runs for components that a whole-crude value already
                                        // fixed.
                                        molAssay.SetExtendedSloppyMCTemperatureRange(lowTemp, highTemp, out sloppyInfo);
                                        // Components set from whole crude are left untouched by
                                        // cut values.
                                        if (HasRead[j] == false)
                                        {
                                            if (isMassValue == true)
                                            {
                                                // yield is this component's mass fraction of the
                                                // whole crude from this cut alone; dividing it by
                                                // sFactor[j] scales it up. For example, cutYield 0.2
                                                // and 10 % give a yield of 0.02, and sFactor 0.5
                                                // turns that into 0.04.
                                                yield = cutYield * fraction;

                                                fraction = cutYield * fraction / sloppyInfo.sFactor[j];
                                                // The scaled value is taken only for a factor in (0,
                                                // 1] that beats the largest factor accepted earlier
                                                // for this component, so the cut with the biggest
                                                // factor decides it. With equal factors the earlier
                                                // cut is kept.
                                                if (sloppyInfo.sFactor[j] > 0 &&
                                                    sloppyInfo.sFactor[j] <= 1 &&
                                                    (VolFracDiff[j] < sloppyInfo.sFactor[j]))
                                                {
                                                    // The value written here can be replaced in the same
                                                    // pass by the sum test below.
                                                    assay.MolChar.MassFrac[j] = fraction;

                                                    FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                                    VolFracDiff[j] = sloppyInfo.sFactor[j];
                                                    assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                                    MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                                    hasAdjust = true;
                                                    readGCResult.Add((j).ToString() + ":");
                                                }
                                                // MoleFracDiff sums the unscaled yields of all cuts,
                                                // and once that sum reaches the stored value it
                                                // replaces it. After each cut, MassFrac[j] is
                                                // therefore the larger of the best-factor estimate
                                                // and the sum. Continuing the example, a second cut
                                                // with a smaller factor that adds 0.03 raises the
                                                // sum to 0.05, which replaces 0.04.
                                                MoleFracDiff[j] = MoleFracDiff[j] + yield;
                                                if (MoleFracDiff[j] >= assay.MolChar.MassFrac[j])
                                                {
                                                    assay.MolChar.MassFrac[j] = MoleFracDiff[j];

                                                    FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                                    assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                                    MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                                    hasAdjust = true;
                                                    readGCResult.Add((j).ToString() + ":");
                                                }
                                            }
                                            else if (isMassValue == false)
                                            {
                                                // Volume basis follows the same steps with the
                                                // volume yield, and converts each value to mass with
                                                // this cut's StdDen[j] / cutDen.
                                                yield = cutVolumeYield * fraction;

                                                fraction = cutVolumeYield * fraction / sloppyInfo.sFactor[j];
                                                if (sloppyInfo.sFactor[j] > 0 &&
                                                    sloppyInfo.sFactor[j] <= 1 &&
                                                    (VolFracDiff[j] < sloppyInfo.sFactor[j]))
                                                {
                                                    // An accepted scaled volume fraction is added to
                                                    // both volume totals before its mass conversion.
                                                    FixedMoleFracAdjustAdjustBeforeAdjustment
                                                        = FixedMoleFracAdjustAdjustBeforeAdjustment + fraction;
                                                    assay.MolChar.FixedVolumeFraction = assay.MolChar.FixedVolumeFraction + fraction;
                                                    assay.MolChar.MassFrac[j] = fraction * StdDen[j] / cutDen;

                                                    FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                                    VolFracDiff[j] = sloppyInfo.sFactor[j];
                                                    assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                                    MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                                    hasAdjust = true;
                                                    readGCResult.Add((j).ToString() + ":");
                                                }
                                                // The sum grows by the mass equivalent of the
                                                // unscaled volume yield. It replaces the stored
                                                // value only when strictly greater, whereas the mass
                                                // branch also replaces on equality. When it does,
                                                // the unscaled volume yield is added to both volume
                                                // totals as well.
                                                MoleFracDiff[j] = MoleFracDiff[j] + yield * StdDen[j] / cutDen;
                                                if (MoleFracDiff[j] > assay.MolChar.MassFrac[j])
                                                {
                                                    FixedMoleFracAdjustAdjustBeforeAdjustment
                                                        = FixedMoleFracAdjustAdjustBeforeAdjustment + yield;
                                                    assay.MolChar.FixedVolumeFraction = assay.MolChar.FixedVolumeFraction + yield;

                                                    assay.MolChar.MassFrac[j] = MoleFracDiff[j];

                                                    FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                                    assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                                    MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                                    hasAdjust = true;
                                                    readGCResult.Add((j).ToString() + ":");
                                                }
                                            }
                                        }
                                        // Leaves the component loop after the first index equal to
                                        // the mapping ID.
                                        break;
                                    }
                                }
                                if (hasFound == false)
                                {
                                    PureComponentErrorMessages.Add(displayName + AFAMMCPropCalculatorResources.Warning_MissingPureComponent + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                                }
                            }
                        }      
                    }
                }
                // Signal on: a model component can list several names in isomerComp, separated by
                // colons. Spaces are removed, and the mapping ID must equal one of those names.
                if (MolModelOption.MolModelSignalOn)
                {
                    // Whole-crude handling here matches the signal-off block except for the name
                    // matching.
                    if (IsWholeCrude(theCut) == true)
                    {
                        bool isMassValue = false;
                        if (propTab.ValuesForCut(theCut).Count() < 1)
                            continue;
                        IAfamPropertyInstance theDensityProp = assay.CreatePropertyInstance("StdLiquidDensity");
                        double cutDen = ReCutProperty(assay, theDensityProp, theCut);
                        foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> theValue in propTab.ValuesForCut(theCut))
                        {
                            bool hasFound = false;
                            isMassValue = theValue.Key.Description.Contains("Mass") ? true : false;
                            double fraction = FEMPTY;
                            double yield = FEMPTY;
                            if (theValue.Value != null && theValue.Value.VType != AfamValueType.EmptyValue && theValue.Value.ValueSI != FEMPTY)
                                fraction = theValue.Value.ValueSI / 100.0;
                            else
                                continue;
                            if (fraction < 0)
                                continue;

                            String CompName = theValue.Key.Parameter.StringValue;
                            IAfamComponent afamComp = this._compTable.FindComponent(CompName);
                            String displayName = this._compTable.GetDisplayNameByComponentName(CompName);
                            if (afamComp == null)
                            {
                                PureComponentErrorMessages.Add(CompName + AFAMMCPropCalculatorResources.Warning_MissingRowInPureComponent + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                            }
                            else if (String.IsNullOrEmpty(afamComp.MCCompMappingID))
                            {
                                PureComponentErrorMessages.Add(displayName + AFAMMCPropCalculatorResources.Warning_MissingPureMapping + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                            }
                            else
                            {
                                if (afamComp.MCCompMappingID == "LUMP")
                                    continue;
                                for (int j = 0; j < molAssay.MassFrac().Count(); j++)
                                {
                                    // For example, an entry "A : B" splits into A and B. The break
                                    // below leaves only this name loop, so one mapping ID sets
                                    // every model component whose list contains it.
                                    String[] defsplit = isomerComp[j].Replace(" ", "").Split(':');
                                    foreach (String k in defsplit)
                                        if (k.Equals(afamComp.MCCompMappingID))
                                        {
                                            hasFound = true;
                                            // The writes are the same as with the signal off, but
                                            // they repeat for each matching index.
                                            if (isMassValue == true)
                                            {
                                                assay.MolChar.MassFrac[j] = fraction;

                                                FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                                assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                                MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                                hasAdjust = true;
                                                HasRead[j] = true;
                                                readGCResult.Add((j).ToString() + ":");
                                            }
                                            else if (isMassValue == false)
                                            {
                                                FixedMoleFracAdjustAdjustBeforeAdjustment
                                                        = FixedMoleFracAdjustAdjustBeforeAdjustment + fraction;
                                                assay.MolChar.FixedVolumeFraction = assay.MolChar.FixedVolumeFraction + fraction;
                                                assay.MolChar.MassFrac[j] = fraction * StdDen[j] / cutDen;

                                                FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                                assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                                MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                                hasAdjust = true;
                                                HasRead[j] = true;
                                                readGCResult.Add((j).ToString() + ":");
                                            }
                                            break;
                                        }
                                }
                                if (hasFound == false)
                                    PureComponentErrorMessages.Add(displayName + AFAMMCPropCalculatorResources.Warning_MissingPureComponent + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                            }
                        }
                    }
                    else // Not whole Crude
                    {
                        // Boiling-range handling mirrors the signal-off block: summary or recut
                        // yields, density and volume yield, sloppy factors and the running sums.
                        bool isMassValue = false;
                        if (propTab.ValuesForCut(theCut).Count() < 1)
                            continue;
                        double lowTemp = 0;
                        double highTemp = 0;
                        lowTemp = theCut.LowerTemperature.ValueSI;
                        highTemp = theCut.UpperTemperature.ValueSI;
                        IAfamPropertyInstance theCutProp;
                        double cutYield = FindCutTemperatureRangeInInputSummaryData(GetInputSummaryDataWithYield, lowTemp, highTemp);
                        if (Double.IsNaN(cutYield) == true) // Does not know how to do recut
                        {
                            theCutProp = assay.CreatePropertyInstance("CutYieldByWt");
                            cutYield = ReCutProperty(assay, theCutProp, theCut);
                        }
                        cutYield = cutYield / 100;// %->fraction

                        double cutDen = FindCutTemperatureRangeInInputSummaryData(GetInputSummaryDataWithDensity, lowTemp, highTemp);
                        if (Double.IsNaN(cutDen) == true) // Does not know how to do recut
                        {
                            theCutProp = assay.CreatePropertyInstance("StdLiquidDensity");
                            cutDen = ReCutProperty(assay, theCutProp, theCut);
                        }
                        double cutMW = FindCutTemperatureRangeInInputSummaryData(GetInputSummaryDataWithMW, lowTemp, highTemp);
                        if (Double.IsNaN(cutMW) == true) // Does not know how to do recut
                        {
                            theCutProp = assay.CreatePropertyInstance("MolecularWeight");
                            cutMW = ReCutProperty(assay, theCutProp, theCut);
                        }
                        double cutVolumeYield = FindCutTemperatureRangeInInputSummaryData(GetInputSummaryDataWithYieldByVolume, lowTemp, highTemp);
                        if (Double.IsNaN(cutVolumeYield) == true) // Does not know how to do recut
                        {
                            theCutProp = assay.CreatePropertyInstance("CutYieldByVol");
                            cutVolumeYield = ReCutProperty(assay, theCutProp, theCut);
                        }
                        cutVolumeYield = cutVolumeYield / 100.0;// %->fraction

                        foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> theValue in propTab.ValuesForCut(theCut))
                        {
                            bool hasFound = false;
                            isMassValue = theValue.Key.Description.Contains("Mass") ? true : false;
                            double fraction = FEMPTY;
                            double yield = FEMPTY;
                            if (theValue.Value != null && theValue.Value.VType != AfamValueType.EmptyValue && theValue.Value.ValueSI != FEMPTY)
                                fraction = theValue.Value.ValueSI / 100.0;
                            else
                                continue;
                            if (fraction < 0)
                                continue;

                            String CompName = theValue.Key.Parameter.StringValue;
                            IAfamComponent afamComp = this._compTable.FindComponent(CompName);
                            String displayName = this._compTable.GetDisplayNameByComponentName(CompName);
                            if (afamComp == null)
                            {
                                PureComponentErrorMessages.Add(CompName + AFAMMCPropCalculatorResources.Warning_MissingRowInPureComponent + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                            }
                            else if (String.IsNullOrEmpty(afamComp.MCCompMappingID))
                            {
                                PureComponentErrorMessages.Add(displayName + AFAMMCPropCalculatorResources.Warning_MissingPureMapping + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                            }
                            else
                            {
                                if (afamComp.MCCompMappingID == "LUMP")
                                    continue;

                                for (int j = 0; j < molAssay.MassFrac().Count(); j++)
                                {
                                    // As in the whole-crude block, every model component that
                                    // lists the mapping ID is visited, each with its own sloppy
                                    // factor and sums.
                                    String[] defsplit = isomerComp[j].Replace(" ", "").Split(':');
                                    foreach (String k in defsplit)
                                        if (k.Equals(afamComp.MCCompMappingID))
                                        {
                                            hasFound = true;
                                            SloppyInfo sloppyInfo;
                                            // Called once per matched model component, so a single
                                            // table value can call it several times.
                                            molAssay.SetExtendedSloppyMCTemperatureRange(lowTemp, highTemp, out sloppyInfo);
                                            if (HasRead[j] == false)
                                            {
                                                if (isMassValue == true)
                                                {
                                                    // Same scaled and summed estimate as the signal-off
                                                    // mass branch, applied per matching index.
                                                    yield = cutYield * fraction;

                                                    fraction = cutYield * fraction / sloppyInfo.sFactor[j];
                                                    if (sloppyInfo.sFactor[j] > 0 &&
                                                        sloppyInfo.sFactor[j] <= 1 &&
                                                        (VolFracDiff[j] < sloppyInfo.sFactor[j]))
                                                    {
                                                        assay.MolChar.MassFrac[j] = fraction;

                                                        FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                                        VolFracDiff[j] = sloppyInfo.sFactor[j];
                                                        assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                                        MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                                        hasAdjust = true;
                                                        readGCResult.Add((j).ToString() + ":");
                                                    }
                                                    MoleFracDiff[j] = MoleFracDiff[j] + yield;
                                                    if (MoleFracDiff[j] >= assay.MolChar.MassFrac[j])
                                                    {
                                                        assay.MolChar.MassFrac[j] = MoleFracDiff[j];

                                                        FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                                        assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                                        MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                                        hasAdjust = true;
                                                        readGCResult.Add((j).ToString() + ":");
                                                    }
                                                }
                                                else if (isMassValue == false)
                                                {
                                                    // Same as the signal-off volume branch, including
                                                    // the strict comparison before the sum replaces the
                                                    // stored value.
                                                    yield = cutVolumeYield * fraction;

                                                    fraction = cutVolumeYield * fraction / sloppyInfo.sFactor[j];
                                                    if (sloppyInfo.sFactor[j] > 0 &&
                                                        sloppyInfo.sFactor[j] <= 1 &&
                                                        (VolFracDiff[j] < sloppyInfo.sFactor[j]))
                                                    {
                                                        FixedMoleFracAdjustAdjustBeforeAdjustment
                                                            = FixedMoleFracAdjustAdjustBeforeAdjustment + fraction;
                                                        assay.MolChar.FixedVolumeFraction = assay.MolChar.FixedVolumeFraction + fraction;
                                                        assay.MolChar.MassFrac[j] = fraction * StdDen[j] / cutDen;

                                                        FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                                        VolFracDiff[j] = sloppyInfo.sFactor[j];
                                                        assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                                        MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                                        hasAdjust = true;
                                                        readGCResult.Add((j).ToString() + ":");
                                                    }
                                                    MoleFracDiff[j] = MoleFracDiff[j] + yield * StdDen[j] / cutDen;
                                                    if (MoleFracDiff[j] > assay.MolChar.MassFrac[j])
                                                    {
                                                        FixedMoleFracAdjustAdjustBeforeAdjustment
                                                            = FixedMoleFracAdjustAdjustBeforeAdjustment + yield;
                                                        assay.MolChar.FixedVolumeFraction = assay.MolChar.FixedVolumeFraction + 
                                                            yield;

                                                        assay.MolChar.MassFrac[j] = MoleFracDiff[j];

                                                        FixedMoleFracAdjust[j] = assay.MolChar.MassFrac[j];
                                                        assay.MolChar.MassFracDataQuality[j] = DataQuality.FromPureGCAssay;
                                                        MoleFracAdjust[j] = DataQuality.FromPureGCAssay;
                                                        hasAdjust = true;
                                                        readGCResult.Add((j).ToString() + ":");
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                }
                                // No model component's isomer list holds the mapping ID.
                                if (hasFound == false)
                                {
                                    PureComponentErrorMessages.Add(displayName + AFAMMCPropCalculatorResources.Warning_MissingPureComponent + (fraction * 100).ToString() + AFAMMCPropCalculatorResources.Warning_PercentExcluded);
                                }
                            }
                        }
                    }
                }
            }
            if (hasAdjust == true)
            {
                double test = assay.MolChar.FixedVolumeFraction;
                double test2 = FixedMoleFracAdjustAdjustBeforeAdjustment;
            }
            else
            {
                FixedMoleFracAdjust = null;
                MoleFracAdjust = null;
            }
            // Each warning gets the Warning@ prefix and is added to the assay as an error entry,
            // even when other components were read.
            foreach (String component in PureComponentErrorMessages)
                assay.AddError("Warning@ " + component);
            // Holds one "j:" entry per write, so a component can appear more than once.
            return readGCResult;
        }
    }
}
