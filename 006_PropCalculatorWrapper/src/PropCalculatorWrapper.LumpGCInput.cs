/*
 * Finds which advanced mass-characterization data an assay holds and writes lump GC cut values
 * into the assay's per-component mass fractions. The GCFIDO and NOISE identify methods both call
 * OrganizeRawAdvDataByCut, which merges the used data entries into one record per cut name. They
 * then allocate an empty 100 by 50 composite array for each data key, plus a zero class weight for
 * keys in a cut spanning exactly IBP to FBP. ReadLumpGCInput walks the component data cut by cut,
 * matches each LUMP-mapped value against the model-gen component arrays and writes mass fractions
 * marked AfamFixedByUser. It then splits each lump equally over its matches, posts warnings to the
 * assay and returns the matched index lists.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PropCalculatorWrapper.Properties;

/// <summary>
/// BelneLia.TorroRex.PropCalculatorWrapper Namespace
/// </summary>
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// PropCalculatorWrapper class: 1) implements MC condensation mapping method
    ///  and 2) executes MC property calculation in the FAM managed code environment
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Identifies if GCFIDOCRDCS data exists
        /// </summary>
        /// <param name="assay">afam assay object</param>
        /// <param name="computedCompositeDistribution">returns GCFIDO data structure
        /// double[100,50] containing all the composite distribution during ID computation
        /// </param>
        /// <param name="computedClassWeightPercents">returns GCFIDO weight percentages
        /// per correpsonding class [PS, NA, AR] used in single cut mapping assays during ID computation</param>
        /// <returns>
        /// boolean - indicator for valid GCFIDO data
        /// TRUE  - if the GCFIDO data is valid
        /// FALSE - if the GCFIDO data is not valid
        /// </returns>
        private bool IdentifyGCFIToFInput(IAfamAssay assay, 
                                          ref Dictionary<string, double[,]> computedCompositeDistribution, 
                                          ref Dictionary<string, double> computedClassWeightPercents)
        {
            // Set true as soon as any ToF key is seen in any cut that has CutInfo, so the result
            // reports that entries exist rather than checking their numbers.
            bool bGCFIDOIDEnabled = false;

            // Both dictionaries are ref parameters, so a null argument is replaced by a new
            // dictionary the caller receives; entries already in a non-null dictionary are kept
            // and never overwritten.
            if (computedCompositeDistribution == null)
                computedCompositeDistribution = new Dictionary<string, double[,]>();
            if (computedClassWeightPercents == null)
                computedClassWeightPercents = new Dictionary<string, double>();

            IAfamPropertiesForCutsTable assayRawData = assay.MergedRawData;
            // Grouping by cut name gives one assembled record per unique cut, so each cut's ToF
            // dictionary is visited once here.
            List<IAfamAssayMCAdvData> sortedAssayGCFIData = OrganizeRawAdvDataByCut(assay);

            for (int iCut = 0; iCut < sortedAssayGCFIData.Count; iCut++)
            {

                // A record without cut bounds cannot be compared with IBP and FBP, so it is
                // skipped entirely and adds no keys.
                if (sortedAssayGCFIData[iCut].CutInfo == null)
                    continue;

                // The SI bounds are compared below by exact double equality against IBP and FBP,
                // not with a tolerance.
                double dCutTempLo = sortedAssayGCFIData[iCut].CutInfo.LowerTemperature.ValueSI;
                double dCutTempHi = sortedAssayGCFIData[iCut].CutInfo.UpperTemperature.ValueSI;

                foreach (KeyValuePair<string, double[,]> GCFIEntry in sortedAssayGCFIData[iCut].AdvToFData)
                {
                    if (!computedCompositeDistribution.ContainsKey(GCFIEntry.Key))
                    {
                        // Only allocated here, zero-filled; this method writes no values into it,
                        // and a key seen in several cuts still gets one array.
                        double[,] tFMass = new double[100, 50];
                        computedCompositeDistribution.Add(GCFIEntry.Key, tFMass);
                    }

                    // Only a cut whose bounds equal IBP and FBP exactly gets a class weight entry;
                    // a cut of, say, 300 to 500 still gets a composite array but no weight key.
                    if (dCutTempLo == IBP && dCutTempHi == FBP)
                    {
                        if (!computedClassWeightPercents.ContainsKey(GCFIEntry.Key))
                        {
                            // The weight starts at 0.0, and an existing entry for the same key
                            // keeps its value because of the ContainsKey check.
                            double wtPercent = 0.0;
                            computedClassWeightPercents.Add(GCFIEntry.Key, wtPercent);
                        }
                    }

                    bGCFIDOIDEnabled = true;
                }
            }

            // False when no cut has CutInfo or no cut's ToF dictionary has entries.
            return bGCFIDOIDEnabled;
        }
        /// <summary>
        /// Identifies if NOISE data exists
        /// </summary>
        /// <param name="assay">afam assay object</param>
        /// <param name="computedCompositeDistribution">returns NOISE data structure
        /// double[100,50] containing all the composite distribution during ID computation
        /// </param>
        /// <param name="computedClassWeightPercents">returns NOISE weight percentages
        /// per correpsonding class [PS, NA, AR] used in single cut mapping assays during ID computation</param>
        /// <returns>
        /// boolean - indicator for valid NOISE data
        /// TRUE  - if the NOISE data is valid
        /// FALSE - if the NOISE data is not valid
        /// </returns>
        private bool IdentifyNOISEInput(IAfamAssay assay,
                                        ref Dictionary<string, double[,]> computedCompositeDistribution,
                                        ref Dictionary<string, double> computedClassWeightPercents)
        {
            // Same flow as the GCFIDO method, but it reads NOISEToFVolData from each assembled cut
            // record instead of AdvToFData.
            bool bNoiseDataEnabled = false;

            // A null argument is replaced through the ref parameter; existing entries in a
            // supplied dictionary are left alone.
            if (computedCompositeDistribution == null)
                computedCompositeDistribution = new Dictionary<string, double[,]>();
            if (computedClassWeightPercents == null)
                computedClassWeightPercents = new Dictionary<string, double>();

            IAfamPropertiesForCutsTable assayRawData = assay.MergedRawData;
            // One merged record per cut name, built from the same filtered entries as the GCFIDO
            // path.
            List<IAfamAssayMCAdvData> sortedAssayNOISEData = OrganizeRawAdvDataByCut(assay);

            for (int iCut = 0; iCut < sortedAssayNOISEData.Count; iCut++)
            {

                if (sortedAssayNOISEData[iCut].CutInfo == null)
                    continue;

                double dCutTempLo = sortedAssayNOISEData[iCut].CutInfo.LowerTemperature.ValueSI;
                double dCutTempHi = sortedAssayNOISEData[iCut].CutInfo.UpperTemperature.ValueSI;

                // Each NOISE key gets one composite array across all cuts, created the first time
                // the key appears.
                foreach (KeyValuePair<string, double[,]> NOISEEntry in sortedAssayNOISEData[iCut].NOISEToFVolData)
                {
                    if (!computedCompositeDistribution.ContainsKey(NOISEEntry.Key))
                    {
                        double[,] tFMass = new double[100, 50];
                        computedCompositeDistribution.Add(NOISEEntry.Key, tFMass);
                    }

                    // As in the GCFIDO method, exact equality with IBP and FBP decides whether a
                    // zero weight entry is added.
                    if (dCutTempLo == IBP && dCutTempHi == FBP)
                    {
                        if (!computedClassWeightPercents.ContainsKey(NOISEEntry.Key))
                        {
                            double wtPercent = 0.0;
                            computedClassWeightPercents.Add(NOISEEntry.Key, wtPercent);
                        }
                    }

                    // True means at least one NOISE key was found in a cut with CutInfo.
                    bNoiseDataEnabled = true;
                }
            }

            return bNoiseDataEnabled;
        }
        /// <summary>
        /// Organizes the advanced Mass Characterization VTM Data
        /// by matching the cut names to the data types
        /// </summary>
        /// <param name="assay">afam assay object</param>
        /// <returns>
        /// Sorted data list by cut name across data types [APPI, ESI+, ESI-, FIM, GCFIDO-Crorded, NOISE-Crorded]
        /// </returns>
        public List<IAfamAssayMCAdvData> OrganizeRawAdvDataByCut(IAfamAssay assay)
        {
            // One record is added per distinct cut name, in the order the names first appear in
            // ListMCAdvData.
            List<IAfamAssayMCAdvData> SortedRawAdvData = new List<IAfamAssayMCAdvData>();
            List<IAfamAssayMCAdvData> AllAssayMCAdvData = assay.MolChar.ListMCAdvData;

            //calculate list of only unique names present in the MCAdvDataWindow
            List<string> CutNames = new List<string>();
            // First pass: entries with no file name or with isUseData false are ignored, and of
            // the rest only non-empty, not-yet-seen cut names are kept.
            for (int i=0; i < AllAssayMCAdvData.Count(); i++)
            {
                IAfamAssayMCAdvData mcAdvData = AllAssayMCAdvData.ElementAt(i);
                if (string.IsNullOrEmpty(mcAdvData.FileName))
                    continue;
                if (!mcAdvData.isUseData)
                    continue;
                // Names are compared with List.Contains, so two names differing only in case
                // become two separate cuts.
                if ((mcAdvData.CutInfo != null) 
                 && (!string.IsNullOrEmpty(mcAdvData.CutInfo.Name))
                    && !CutNames.Contains(mcAdvData.CutInfo.Name))
                    CutNames.Add(mcAdvData.CutInfo.Name); 
            }
            //get the data for each cut name
            for (int k = 0; k < CutNames.Count(); k++)
            {
                string cutName = CutNames[k];
                // A fresh record from the MolChar factory collects every data type for this one
                // cut.
                IAfamAssayMCAdvData assembledCutData = assay.MolChar.CreateMCAdvData();

                for (int i=0; i < AllAssayMCAdvData.Count(); i++)
                {
                    IAfamAssayMCAdvData mcAdvData = AllAssayMCAdvData[i];

                    // The same two filters as the first pass, so only entries that could have
                    // produced this cut name are merged.
                    if (string.IsNullOrEmpty(mcAdvData.FileName))
                        continue;

                    if (!mcAdvData.isUseData)
                        continue;

                    // Case-sensitive Equals on the cut name; CutInfo is taken from whichever
                    // matching entry comes last.
                    if ((mcAdvData.CutInfo != null) && (cutName.Equals(mcAdvData.CutInfo.Name)))
                    {
                        assembledCutData.CutInfo = mcAdvData.CutInfo;
                        // DataType is tested by substring in this fixed order and the first hit
                        // wins, so a type text holding both "APPI" and "Pos" fills only APPI;
                        // "All" also fills the APPI slot, and a later entry of the same type for
                        // this cut overwrites an earlier one.
                        if (mcAdvData.DataType.Contains("APPI"))
                            assembledCutData.APPI = mcAdvData.APPI;
                        else if (mcAdvData.DataType.Contains("All"))
                            assembledCutData.APPI = mcAdvData.APPI;
                        else if (mcAdvData.DataType.Contains("Pos"))
                            assembledCutData.ESIPos = mcAdvData.ESIPos;
                        else if (mcAdvData.DataType.Contains("Neg"))
                            assembledCutData.ESINeg = mcAdvData.ESINeg;
                        else if (mcAdvData.DataType.Contains("ToF"))
                            assembledCutData.AdvToFData = mcAdvData.AdvToFData;
                        else if (mcAdvData.DataType.Contains("NOISE"))
                            assembledCutData.NOISEToFVolData = mcAdvData.NOISEToFVolData;
                    }
                }
                
                // Every collected name came from an entry that passes the same filters, so each
                // added record has its CutInfo set by at least one match.
                SortedRawAdvData.Add(assembledCutData);

            }
            
            return SortedRawAdvData;
        }
        /// <summary>
        /// Reads Lump GC Input 
        /// </summary>
        /// <param name="assay">afam assay object</param>
        /// <param name="molAssay">MolModelAssay object</param>
        /// <returns>
        /// List<string> - matched component indices per lump GC component
        /// </returns>
        private List<string> ReadLumpGCInput(ref IAfamAssay assay, ref MolModelAssay molAssay)
        {
            // Reads the assay's ComponentData, not MergedRawData; each cut's property values are
            // lump GC percentages keyed by component name.
            IAfamPropertiesForCutsTable assayRawData = assay.ComponentData;
            // Warnings are pushed into the assay as errors at the end; the early returns below
            // hand back this list while it is still empty.
            List<string> warnings = new List<string>();
            // Holds one "i:j:k:" string per lump that matched model components in a cut; this, not
            // the warnings, is the normal return value.
            List<string> componentsContributionSumAbove100 = new List<string>();

            // Summary values keyed by cut description; later looked up by temperature range, and a
            // NaN lookup result falls back to ReCutProperty for that cut.
            Dictionary<IAfamCutDescription, double> cutYieldByWtPercent = GetInputSummaryDataWithCutInfo(assay, "CutYieldByWt");
            Dictionary<IAfamCutDescription, double> cutStandardDensityKGPerM3 = GetInputSummaryDataWithCutInfo(assay, "StdLiquidDensity");
            Dictionary<IAfamCutDescription, double> cutMWKGPerKGMOL = GetInputSummaryDataWithCutInfo(assay, "MolecularWeight");
            Dictionary<IAfamCutDescription, double> cutYieldByVolPercent = GetInputSummaryDataWithCutInfo(assay, "CutYieldByVol");

            // Maps a lump component name to the model component indices it matched in the current
            // cut; cleared after each cut so divisions only apply within that cut.
            Dictionary<string, List<int>> lumpIDNum = new Dictionary<string, List<int>>();

            //Extract Parametric Info
            double[] DataMW = MolModelSignal.MW();
            double[] DataStdDen = MolModelSignal.StdDen();
            // These arrays are parallel: index i in each describes the same model-gen component,
            // and DataComp's length sizes every per-component array below.
            string[] DataComp = MolModelSignal.Comp();
            int[] DataMolType = MolModelSignal.MolType();
            int[] DataNumCarbon = MolModelSignal.NumCarbon();
            int[] DataParaffinBranchCount = MolModelSignal.ParaffinBranchCount();
            string[] DataParaffinBranchType = MolModelSignal.ParaffinBranchType();
            string[] DataSpecialClassType = MolModelSignal.SpecialClassType();
            double[] DataTemperature = MolModelSignal.Tbk();

            Dictionary<string, string> dummyCompIDExcludedFromMolModelGenDictionary;

            // Any model component whose Comp ID is a key in this dictionary is skipped by both
            // searches; with no exclusion list, a one-entry placeholder dictionary keeps the
            // lookup working.
            if (MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary != null)
                dummyCompIDExcludedFromMolModelGenDictionary = MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary;
            else
            {
                dummyCompIDExcludedFromMolModelGenDictionary = new Dictionary<string, string>();
                dummyCompIDExcludedFromMolModelGenDictionary.Add("NO COMPONENTS EXCLUDED", "NO COMPONENTS EXCLUDED");
            }

            // These molAssay arrays are updated alongside assay.MolChar, so a component fixed in
            // either one is not matched again.
            DataQuality[] lumpGCMassFractionDataQuality = molAssay.MassFracDataQuality();
            double[] lumpGCMassFractionModifiedValue = molAssay.FixedMassFracValue();

            // Starts from molAssay's current adjustment and collects the volume fractions the
            // lumps set in this run.
            double specialTreatFixedVolFrac = molAssay.FixedVolumeFractionAdjustment();

            bool lumpGCDataExist = false;
            // Returns an empty list when there is no component data, no cut or no property, before
            // any MolChar array is allocated.
            if (assayRawData == null || assayRawData.Cuts.Cuts.Count() == 0 || assayRawData.Properties.PropertyInstances.Count()== 0)
                return warnings;

            // declare array for holding the lump GC fraction
            double[] lumpGCComponentMassFraction = new double[DataComp.Count()];
            // Per component: the running mass sum over matches, and (in
            // lumpGCComponentMassFraction) the largest sFactor applied so far; the filled flags
            // are set only by the whole crude branch and stop the per-cut branch from touching
            // those components.
            double[] lumpGCComponentWeightFraction = new double[DataComp.Count()];
            bool[] lumpGCComponentWeightFractionFilled = new bool[DataComp.Count()];

            // verify that the model gen component names are matched with the referenced lump GC properties
            // else return empty warnings  
            if (assay.MolChar.MassFracDataQuality == null)
                assay.MolChar.MassFracDataQuality = new DataQuality[DataComp.Count()];
            // Existing MolChar arrays are kept and updated in place; only missing ones are
            // created, sized to the model component count.
            if (assay.MolChar.MassFrac == null)
                assay.MolChar.MassFrac = new double[DataComp.Count()];
            // The search indexes molAssay and the signal arrays with the same index, so a length
            // mismatch ends the method with no changes to mass fractions.
            if (molAssay.MassFrac().Count() != DataComp.Count())
                return warnings;

            // Once a component is marked AfamFixedByUser, no later property or cut can match it,
            // so the first value processed for a component decides it.
            foreach (IAfamCutDescription cuts in assayRawData.Cuts.Cuts)
            {
                // If Whole Crude special treatment is checked
                if (IsWholeCrude(cuts)) 
                {
                    // Whole crude branch: each property percentage applies to the whole crude, so
                    // no cut yield scaling is used.
                    bool specialTreatmentMassStatus = false;
                    int cutPropertyCount = assayRawData.ValuesForCut(cuts).Count();

                    // assayRawData has no defined data points
                    if (cutPropertyCount < 1)
                        continue;

                    // hack to capture the wholecude StdLiquidDensity
                    IAfamPropertyInstance cutWholeCrudePropertyInstance = assay.CreatePropertyInstance("StdLiquidDensity");
                    // Whole crude standard liquid density, the denominator that turns a volume
                    // fraction into a mass fraction below.
                    double cutWholeCrudeValue = ReCutProperty(assay, cutWholeCrudePropertyInstance, cuts);

                    foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> propertyPair in assayRawData.ValuesForCut(cuts))
                    {
                        // A property counts as mass-based when its description contains "Mass";
                        // any other property is treated as a volume fraction.
                        specialTreatmentMassStatus = propertyPair.Key.Description.Contains("Mass");
                        double thisPropertyValueInFraction = FEMPTY;        //value is going to be in Fraction
                        double componentMolFrac = FEMPTY;

                        // Stored values are percents, so 2.5 becomes 0.025; null, FEMPTY-typed or
                        // FEMPTY-valued entries skip to the next property.
                        if (propertyPair.Value != null && 
                            propertyPair.Value.VType != AfamValueType.AfamFEMPTY && 
                           !propertyPair.Value.ValueSI.Equals(FEMPTY))
                            thisPropertyValueInFraction = propertyPair.Value.ValueSI / 100;
                        else
                            continue;

                        // skip negative import value and move on to next lump GC properties
                        if (thisPropertyValueInFraction < 0)
                            continue;

                        string propertyName = propertyPair.Key.Parameter.StringValue;
                        // The property parameter string names the component in _compTable; the
                        // display name is used only in the missing-match warning.
                        IAfamComponent lumpGCComp = _compTable.FindComponent(propertyName);
                        string lumpGCComponentDisplayName = _compTable.GetDisplayNameByComponentName(propertyName);

                        // move on to the next lumpGC component
                        if (lumpGCComp == null)
                            continue;

                        // validate the component has a mapping - move on to the next lumpGC component
                        if (String.IsNullOrEmpty(lumpGCComp.MCCompMappingID))
                            continue;
                        
                        // look for only Lump Type lump GC components
                        if (!lumpGCComp.MCCompMappingID.Equals("LUMP"))
                            continue;

                        // searchClass of -1 matches any molecular class; otherwise the class text
                        // is turned into a class number by MolModelSignal.FindClass.
                        bool foundMatch = false;
                        int searchClass;
                        string compMCClass = lumpGCComp.MCClassMapping;
                        if (compMCClass == null)
                            searchClass = -1;
                        else
                        {
                            // Make sure the class is valid - Force on to PNA if it is invalid
                            searchClass = MolModelSignal.FindClass(compMCClass);
                        }

                        // A carbon number of 0 matches any carbon count.
                        int searchCarbon = lumpGCComp.MCCarbonNumber;
                        int searchBranchCount = lumpGCComp.MCBranchCount;
                        int searchBranchCountLow = 0;
                        int searchBranchCountHigh = 0;
                        string searchBranchType = lumpGCComp.MCBranchType;
                        // Branch keywords widen one range: None gives 0..0, Single 1..1, Multiple
                        // 2..99; e.g., "None,Multiple" gives low 0 then high 99, so 0..99, while
                        // text without any keyword or a null type gives 0..99.
                        if (searchBranchType != null)
                        {
                            searchBranchCountLow = -1;
                            searchBranchCountHigh = -1;

                            if (searchBranchType.Contains("None"))
                            {
                                searchBranchCountLow = 0;
                                searchBranchCountHigh = 0;
                            }
                            if (searchBranchType.Contains("Single"))
                            {
                                if (searchBranchCountLow == -1)
                                    searchBranchCountLow = 1;
                                searchBranchCountHigh = 1;
                            }
                            if (searchBranchType.Contains("Multiple"))
                            {
                                if (searchBranchCountLow == -1)
                                    searchBranchCountLow = 2;
                                searchBranchCountHigh = 99;
                            }

                            if (searchBranchCountLow == -1)
                                searchBranchCountLow = 0;
                            if (searchBranchCountHigh == -1)
                                searchBranchCountHigh = 99;
                        }
                        else
                        {
                            searchBranchCountLow = 0;
                            searchBranchCountHigh = 99;
                        }

                        string searchSpecialClassType;
                        // Upper-cased and compared to DataSpecialClassType with ==, so the signal
                        // values only match if they are stored in upper case; null matches every
                        // special class.
                        if (lumpGCComp.MCSpecialClassType == null)
                            searchSpecialClassType = null;
                        else
                            searchSpecialClassType = lumpGCComp.MCSpecialClassType.ToUpperInvariant();

                        List<int> lumpGCSearchResults = new List<int>();
                        // Every model component is checked, so one lump can match many components;
                        // their values are split equally after the cut.
                        for (int cList = 0; cList < molAssay.MassFrac().Count(); cList++)
                        {
                            string excludedComp;
                            // Excluded model-gen components are never matched or written.
                            if (dummyCompIDExcludedFromMolModelGenDictionary.TryGetValue(DataComp[cList], out excludedComp)) continue;

                            if (searchSpecialClassType == DataSpecialClassType[cList] ||
                                searchSpecialClassType == null)
                            {
                                if (DataMolType[cList] == searchClass ||
                                    searchClass == -1)
                                {
                                    if (DataNumCarbon[cList] == searchCarbon ||
                                        searchCarbon == 0)
                                    {
                                        if ((DataParaffinBranchCount[cList] >= searchBranchCountLow) &&
                                            (DataParaffinBranchCount[cList] <= searchBranchCountHigh))
                                        {
                                            // Components already fixed, by an earlier lump or
                                            // beforehand by the user, are left alone and do not
                                            // count as a match.
                                            if (assay.MolChar.MassFracDataQuality[cList] != DataQuality.AfamFixedByUser &&
                                                lumpGCMassFractionDataQuality[cList] != DataQuality.AfamFixedByUser)
                                            {
                                                foundMatch = true;
                                                lumpGCSearchResults.Add(cList);
                                                // Mass-based: the fraction is written directly,
                                                // e.g., 0.03 to every matched component before the
                                                // equal split, and the filled flag shields it from
                                                // later per-cut matching.
                                                if (specialTreatmentMassStatus)
                                                {
                                                    assay.MolChar.MassFrac[cList] = thisPropertyValueInFraction;
                                                    lumpGCMassFractionModifiedValue[cList] = assay.MolChar.MassFrac[cList];
                                                    assay.MolChar.MassFracDataQuality[cList] = DataQuality.AfamFixedByUser;
                                                    lumpGCMassFractionDataQuality[cList] = DataQuality.AfamFixedByUser;
                                                    lumpGCDataExist = true;
                                                    lumpGCComponentWeightFractionFilled[cList] = true;
                                                }
                                                else
                                                {
                                                    // After the Add the count is 1 only for the first
                                                    // match, so the lump's volume fraction enters both
                                                    // totals once, however many components match.
                                                    if (lumpGCSearchResults.Count < 2)
                                                        specialTreatFixedVolFrac += thisPropertyValueInFraction;

                                                    if (lumpGCSearchResults.Count < 2)
                                                        assay.MolChar.FixedVolumeFraction += thisPropertyValueInFraction;

                                                    // Volume to mass by density ratio: 0.02 by volume
                                                    // with component density 700 and crude density 875
                                                    // gives 0.02 * 700 / 875 = 0.016.
                                                    assay.MolChar.MassFrac[cList] = thisPropertyValueInFraction * DataStdDen[cList] / cutWholeCrudeValue;
                                                    lumpGCMassFractionModifiedValue[cList] = assay.MolChar.MassFrac[cList];
                                                    assay.MolChar.MassFracDataQuality[cList] = DataQuality.AfamFixedByUser;
                                                    lumpGCMassFractionDataQuality[cList] = DataQuality.AfamFixedByUser;
                                                    lumpGCDataExist = true;
                                                    lumpGCComponentWeightFractionFilled[cList] = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Raised only when no model component matched; the excluded amount is
                        // shown as a percent again, e.g., 0.025 shows as 2.5.
                        if (!foundMatch)                            
                            warnings.Add(lumpGCComponentDisplayName +
                                         AFAMMCPropCalculatorResources.Warning_MissingLumpComponent +
                                         (thisPropertyValueInFraction * 100.0).ToString() +
                                         AFAMMCPropCalculatorResources.Warning_PercentExcluded);

                        // The first property with a given component name in a cut keeps its
                        // matches for the split; matches from a later one with the same name are
                        // not divided.
                        if (!lumpIDNum.ContainsKey(lumpGCComp.Name))
                        {
                            lumpIDNum.Add(lumpGCComp.Name, lumpGCSearchResults);
                        }
                        else
                        {
                            string propertyOfSameNameFound = lumpGCComp.Name;
                        }
                    }
                }
                else
                {
                    // Per-cut branch: percentages are relative to the cut, so they are scaled by
                    // the cut's weight or volume yield.
                    bool specialTreatmentMassStatus = false;
                    int cutPropertyCount = assayRawData.ValuesForCut(cuts).Count();

                    // assayRawData has no defined data points
                    if (cutPropertyCount < 1)
                        continue;

                    // These two locals receive the cut's lower and upper temperature, which key
                    // the summary lookups and the sloppy range below.
                    double thisLumpGCCutyieldByWt = 0.0;
                    double thisLumpGCCutyieldByVol = 0.0;
                    
                    // get the temperature range of the lump GC
                    thisLumpGCCutyieldByWt = cuts.LowerTemperature.ValueSI;
                    thisLumpGCCutyieldByVol = cuts.UpperTemperature.ValueSI;
                    
                    // Cut weight yield in percent from the summary data, or recomputed for this
                    // cut when the range lookup gives NaN.
                    double thisInputCutYeildWt = FindCutTemperatureRangeInInputSummaryData(cutYieldByWtPercent, thisLumpGCCutyieldByWt, thisLumpGCCutyieldByVol);

                    if (double.IsNaN(thisInputCutYeildWt))
                    {
                        IAfamPropertyInstance additionalPropertyInstance = assay.CreatePropertyInstance("CutYieldByWt");
                        thisInputCutYeildWt = ReCutProperty(assay, additionalPropertyInstance, cuts); //wtdpercent
                   }
                    // Percent to fraction, e.g., 25 becomes 0.25.
                    thisInputCutYeildWt = thisInputCutYeildWt / 100;

                    // Cut density divides the component density when a volume fraction is turned
                    // into mass below.
                    double thisInputCutDensity = FindCutTemperatureRangeInInputSummaryData(cutStandardDensityKGPerM3, thisLumpGCCutyieldByWt, thisLumpGCCutyieldByVol);
                    if (double.IsNaN(thisInputCutDensity))
                    {
                        IAfamPropertyInstance additionalPropertyInstance = assay.CreatePropertyInstance("StdLiquidDensity");
                        thisInputCutDensity = ReCutProperty(assay, additionalPropertyInstance, cuts);
                    }

                    
                    double thisInputCutMW = FindCutTemperatureRangeInInputSummaryData(cutMWKGPerKGMOL, thisLumpGCCutyieldByWt, thisLumpGCCutyieldByVol);
                    if (double.IsNaN(thisInputCutMW))
                    {
                        IAfamPropertyInstance additionalPropertyInstance = assay.CreatePropertyInstance("MolecularWeight");
                        thisInputCutMW = ReCutProperty(assay, additionalPropertyInstance, cuts);
                    }

                    // Same lookup-then-recompute pattern for the volume yield, which scales
                    // volume-based properties.
                    double thisInputCutYeildVol = FindCutTemperatureRangeInInputSummaryData(cutYieldByVolPercent, thisLumpGCCutyieldByWt, thisLumpGCCutyieldByVol);
                    if (double.IsNaN(thisInputCutYeildVol))
                    {
                        IAfamPropertyInstance additionalPropertyInstance = assay.CreatePropertyInstance("CutYieldByVol");
                        thisInputCutYeildVol = ReCutProperty(assay, additionalPropertyInstance, cuts); //volpercent
                    }
                    thisInputCutYeildVol = thisInputCutYeildVol / 100;
                    
                    foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> propertyPair in assayRawData.ValuesForCut(cuts))
                    {
                        // Same mass or volume test as in the whole crude branch.
                        specialTreatmentMassStatus = propertyPair.Key.Description.Contains("Mass");
                        double thisPropertyValueInFraction = FEMPTY;        //value is going to be in Fraction
                        double componentVolFrac = FEMPTY;
                        double componentMassFrac = FEMPTY;
                        double componentMassFracAdjusted = FEMPTY;



                        // Percent to fraction; empty values are skipped.
                        if (propertyPair.Value != null &&
                            propertyPair.Value.VType != AfamValueType.AfamFEMPTY &&
                            !propertyPair.Value.ValueSI.Equals(FEMPTY))
                            thisPropertyValueInFraction = propertyPair.Value.ValueSI / 100;
                        else
                            continue;

                        // skip negative import value and move on to next lump GC properties
                        if (thisPropertyValueInFraction < 0)
                            continue;

                        // Component lookup and the LUMP filters below match the whole crude
                        // branch.
                        string propertyName = propertyPair.Key.Parameter.StringValue;
                        IAfamComponent lumpGCComp = _compTable.FindComponent(propertyName);
                        string lumpGCComponentDisplayName = _compTable.GetDisplayNameByComponentName(propertyName);

                        // move on to the next lumpGC component
                        if (lumpGCComp == null)
                            continue;

                        // validate the component has a mapping - move on to the next lumpGC component
                        if (String.IsNullOrEmpty(lumpGCComp.MCCompMappingID))
                            continue;
                                                
                        // look for only Lump Type lump GC components
                        if (!lumpGCComp.MCCompMappingID.Equals("LUMP"))
                            continue;

                        // searchClass of -1 matches any class.
                        bool foundMatch = false;
                        int searchClass;
                        string compMCClass = lumpGCComp.MCClassMapping;
                        if (compMCClass == null)
                            searchClass = -1;
                        else
                        {
                            // Make sure the class is valid - Force on to PNA if it is invalid
                            searchClass = MolModelSignal.FindClass(compMCClass);
                        }

                        int searchCarbon = lumpGCComp.MCCarbonNumber;
                        int searchBranchCount = lumpGCComp.MCBranchCount;
                        int searchBranchCountLow = 0;
                        int searchBranchCountHigh = 0;
                        string searchBranchType = lumpGCComp.MCBranchType;
                        // Same branch keyword mapping as the whole crude branch; null gives 0..99.
                        if (searchBranchType != null)
                        {
                            searchBranchCountLow = -1;
                            searchBranchCountHigh = -1;

                            if (searchBranchType.Contains("None"))
                            {
                                searchBranchCountLow = 0;
                                searchBranchCountHigh = 0;
                            }
                            if (searchBranchType.Contains("Single"))
                            {
                                if (searchBranchCountLow == -1)
                                    searchBranchCountLow = 1;
                                searchBranchCountHigh = 1;
                            }
                            if (searchBranchType.Contains("Multiple"))
                            {
                                if (searchBranchCountLow == -1)
                                    searchBranchCountLow = 2;
                                searchBranchCountHigh = 99;
                            }

                            if (searchBranchCountLow == -1)
                                searchBranchCountLow = 0;
                            if (searchBranchCountHigh == -1)
                                searchBranchCountHigh = 99;
                        }
                        else
                        {
                            searchBranchCountLow = 0;
                            searchBranchCountHigh = 99;
                        }

                        string searchSpecialClassType;
                        // Null matches any special class; otherwise an upper-cased exact
                        // comparison.
                        if (lumpGCComp.MCSpecialClassType == null)
                            searchSpecialClassType = null;
                        else
                            searchSpecialClassType = lumpGCComp.MCSpecialClassType.ToUpperInvariant();

                        List<int> lumpGCSearchResults = new List<int>();
                        // Each model component is tested against the lump's class, carbon, branch
                        // and special class criteria.
                        for (int compCounter = 0; compCounter < molAssay.MassFrac().Count(); compCounter++)
                        {
                            string excludedComp;
                            // Excluded components are skipped before any sloppy data is computed.
                            if (dummyCompIDExcludedFromMolModelGenDictionary.TryGetValue(DataComp[compCounter], out excludedComp)) continue;


                            SloppyInfo sloppyinfo;
                            // Called again for every component with the same cut bounds; only
                            // sFactor at the current index is read afterwards.
                            molAssay.SetExtendedSloppyMCTemperatureRange(thisLumpGCCutyieldByWt, thisLumpGCCutyieldByVol, out sloppyinfo);
                            
                            // Components fixed by a whole crude value are never overwritten by a
                            // per-cut value.
                            if (!lumpGCComponentWeightFractionFilled[compCounter])
                            {
                                if (searchSpecialClassType == DataSpecialClassType[compCounter] ||
                                    searchSpecialClassType == null)
                                {
                                    if (DataMolType[compCounter] == searchClass ||
                                        searchClass == -1)
                                    {
                                        if (DataNumCarbon[compCounter] == searchCarbon ||
                                            searchCarbon == 0)
                                        {
                                            if ((DataParaffinBranchCount[compCounter] >= searchBranchCountLow) &&
                                                (DataParaffinBranchCount[compCounter] <= searchBranchCountHigh))
                                            {
                                                if (assay.MolChar.MassFracDataQuality[compCounter] != DataQuality.AfamFixedByUser &&
                                                    lumpGCMassFractionDataQuality[compCounter] != DataQuality.AfamFixedByUser)
                                                {
                                                    foundMatch = true;
                                                    lumpGCSearchResults.Add(compCounter);
                                                    // Mass-based: cut weight yield times value, e.g.,
                                                    // 0.25 * 0.04 = 0.01, and the adjusted value divides
                                                    // by sFactor, e.g., 0.01 / 0.5 = 0.02.
                                                    if (specialTreatmentMassStatus)
                                                    {
                                                        componentMassFrac = thisInputCutYeildWt * thisPropertyValueInFraction;
                                                        componentMassFracAdjusted = (thisInputCutYeildWt * thisPropertyValueInFraction) / sloppyinfo.sFactor[compCounter];

                                                        // The adjusted value is written only when sFactor
                                                        // lies in (0, 1] and exceeds the largest sFactor
                                                        // already applied to this component, which is then
                                                        // stored.
                                                        if (sloppyinfo.sFactor[compCounter] > 0.0 && sloppyinfo.sFactor[compCounter] <= 1.0 && lumpGCComponentMassFraction[compCounter] < sloppyinfo.sFactor[compCounter])
                                                        {
                                                            assay.MolChar.MassFrac[compCounter] = componentMassFracAdjusted;
                                                            lumpGCMassFractionModifiedValue[compCounter] = assay.MolChar.MassFrac[compCounter];
                                                            lumpGCComponentMassFraction[compCounter] = sloppyinfo.sFactor[compCounter];
                                                            assay.MolChar.MassFracDataQuality[compCounter] = DataQuality.AfamFixedByUser;
                                                            lumpGCMassFractionDataQuality[compCounter] = DataQuality.AfamFixedByUser;
                                                            lumpGCDataExist = true;
                                                        }

                                                        // The unadjusted amount also adds to the running
                                                        // sum, which replaces MassFrac whenever it is at
                                                        // least the current value; with 0.02 written above,
                                                        // a sum of 0.01 leaves 0.02 in place.
                                                        lumpGCComponentWeightFraction[compCounter] = lumpGCComponentWeightFraction[compCounter] + componentMassFrac;

                                                        if (lumpGCComponentWeightFraction[compCounter] >= assay.MolChar.MassFrac[compCounter])
                                                        {
                                                            assay.MolChar.MassFrac[compCounter] = lumpGCComponentWeightFraction[compCounter];
                                                            lumpGCMassFractionModifiedValue[compCounter] = assay.MolChar.MassFrac[compCounter];
                                                            assay.MolChar.MassFracDataQuality[compCounter] = DataQuality.AfamFixedByUser;
                                                            lumpGCMassFractionDataQuality[compCounter] = DataQuality.AfamFixedByUser;
                                                            lumpGCDataExist = true;
                                                            
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Volume-based: cut volume yield times value, e.g.,
                                                        // 0.3 * 0.1 = 0.03, divided by sFactor 0.6 gives
                                                        // 0.05, and density 800 over cut density 850 gives
                                                        // about 0.0471 by mass.
                                                        if (!specialTreatmentMassStatus)
                                                        {
                                                            //otherwise they are volume based!
                                                            componentVolFrac = thisInputCutYeildVol * thisPropertyValueInFraction;
                                                            componentMassFracAdjusted = (thisInputCutYeildVol * thisPropertyValueInFraction) / sloppyinfo.sFactor[compCounter];

                                                            if (sloppyinfo.sFactor[compCounter] > 0.0 && sloppyinfo.sFactor[compCounter] <= 1.0 && lumpGCComponentMassFraction[compCounter] < sloppyinfo.sFactor[compCounter])
                                                            {
                                                                // Only the first matched component adds the lump's
                                                                // raw fraction to the two volume totals.
                                                                if (lumpGCSearchResults.Count < 2)
                                                                    specialTreatFixedVolFrac += thisPropertyValueInFraction;

                                                                if (lumpGCSearchResults.Count < 2)
                                                                    assay.MolChar.FixedVolumeFraction += thisPropertyValueInFraction;

                                                                assay.MolChar.MassFrac[compCounter] = componentMassFracAdjusted * DataStdDen[compCounter] / thisInputCutDensity;
                                                                lumpGCMassFractionModifiedValue[compCounter] = assay.MolChar.MassFrac[compCounter];
                                                                lumpGCComponentMassFraction[compCounter] = sloppyinfo.sFactor[compCounter];
                                                                assay.MolChar.MassFracDataQuality[compCounter] = DataQuality.AfamFixedByUser;
                                                                lumpGCMassFractionDataQuality[compCounter] = DataQuality.AfamFixedByUser;
                                                                lumpGCDataExist = true;
                                                            }

                                                            // The running sum adds the unadjusted volume
                                                            // converted by the same density ratio, e.g., 0.03 *
                                                            // 800 / 850 is about 0.0282.
                                                            lumpGCComponentWeightFraction[compCounter] = lumpGCComponentWeightFraction[compCounter] + (componentVolFrac * DataStdDen[compCounter] / thisInputCutDensity);

                                                            if (lumpGCComponentWeightFraction[compCounter] >= assay.MolChar.MassFrac[compCounter])
                                                            {
                                                                // When the sum replaces MassFrac, the cut-scaled
                                                                // volume fraction is added to the totals as well,
                                                                // again only for the first match.
                                                                if (lumpGCSearchResults.Count < 2)
                                                                    specialTreatFixedVolFrac += componentVolFrac;

                                                                if (lumpGCSearchResults.Count < 2)
                                                                    assay.MolChar.FixedVolumeFraction += componentVolFrac;
                                                                assay.MolChar.MassFrac[compCounter] = lumpGCComponentWeightFraction[compCounter];
                                                                lumpGCMassFractionModifiedValue[compCounter] = assay.MolChar.MassFrac[compCounter];
                                                                assay.MolChar.MassFracDataQuality[compCounter] = DataQuality.AfamFixedByUser;
                                                                lumpGCMassFractionDataQuality[compCounter] = DataQuality.AfamFixedByUser;
                                                                lumpGCDataExist = true;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The warning reports the lump's cut-relative percent, not scaled by cut
                        // yield.
                        if (!foundMatch)
                            warnings.Add(lumpGCComponentDisplayName +
                                         AFAMMCPropCalculatorResources.Warning_MissingLumpComponent +
                                         (thisPropertyValueInFraction * 100.0).ToString() +
                                         AFAMMCPropCalculatorResources.Warning_PercentExcluded);

                        // Only the first same-named lump in this cut records its matches for the
                        // equal split.
                        if (!lumpIDNum.ContainsKey(lumpGCComp.Name))
                        {
                            lumpIDNum.Add(lumpGCComp.Name, lumpGCSearchResults);
                        }
                        else
                        {
                            string propertyOfSameNameFound = lumpGCComp.Name;
                        }
                        
                    } //foreach loop for pairs
                }

                // if the lump components matched to multiple FAM components , 
                // divide them equally
                foreach (KeyValuePair<string, List<int>> GCList in lumpIDNum)
                {
                    // Each lump's matched components are divided by the match count, e.g., 0.06
                    // over 3 matches gives 0.02 each, and "3:7:12:" style strings of their indices
                    // are returned.
                    string checkStr = "";
                    // divide all mass fractions evenly!
                    foreach (int compCount in GCList.Value)
                    {
                        assay.MolChar.MassFrac[compCount] /= GCList.Value.Count();
                        lumpGCMassFractionModifiedValue[compCount] /= GCList.Value.Count();
                        checkStr += compCount.ToString() + ":";
                    }

                    // A lump with no matches builds an empty string and adds nothing to the
                    // returned list.
                    if (checkStr != "")
                    {
                        componentsContributionSumAbove100.Add(checkStr);
                    }
                }
                // Cleared so that the next cut splits only its own matches and does not divide
                // this cut's components again.
                lumpIDNum.Clear();
            }

            if (lumpGCDataExist)
            {
                double purefixedVol = assay.MolChar.FixedVolumeFraction;
                double setVolFracAdjustment = specialTreatFixedVolFrac;
            }
            else
            {
                lumpGCMassFractionModifiedValue = null;
                lumpGCMassFractionDataQuality = null;
            }
            
            // Each collected warning goes to the assay as an error text prefixed with "Warning@ ";
            // the caller gets the index strings instead.
            foreach(string current in warnings)
            {
                assay.AddError("Warning@ " + current);
            }
            
            return componentsContributionSumAbove100;
        }
    }
}
