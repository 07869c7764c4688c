/*
 * Runs molecular characterization for an assay. Each profile method reads fit settings and
 * distribution data from the assay and builds a MolModelProf. It can fold advanced analytical
 * input into that profile, then writes mass fractions, signal lists and composite data back into
 * assay.MolChar. RunMC consumes what those methods stored: when a composite distribution and a
 * user-selected class list exist, it first calls LoadMCSegmentProfile. It then restores stored
 * quality and fractions, fits, fine tunes, maps to MB reactor data and records the residual. Every
 * profile method can overwrite the shared MolModelOption.CutoffFBP.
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
        // For each microcut, gets indicated properties that map to model/assay properties
        // such that: (i) we get the main model/assay property from the microcut indicated; 
        // (ii) we apportion the main model/assay property using the sub-class properties indicated

        public double[] GetSubClassPropertyValuesWithMC(IAfamAssay assay, string MainProp, int microcutidx, double tc1, double tc2, string[] SubClassProp, int[] SubClassPropIdx)
        {
            // Get specific property values for incoming arguments
            double[] vals = new double[SubClassPropIdx.Count()];
            // The result has one slot per SubClassPropIdx entry, and each slot starts at 0.
            // valmain keeps FEMPTY unless the main property exists in the microcut property list
            // and the cell at microcutidx holds a double.
            double valmain = FEMPTY;

            // Get Value of main microcut property
            IAfamPropertyInstance propmain = assay.MicroCuts.Properties.PropertyInstancesForProperty(MainProp).FirstOrDefault();
            // Only the first instance of MainProp is used, and the mainidx >= 0 check keeps a
            // property that is not in the list from indexing the microcut table.
            var mainidx = assay.MicroCuts.Properties.IndexOf(propmain);
            if (mainidx >= 0 && assay.MicroCuts[microcutidx, mainidx].VType == AfamValueType.AfamValueTypeDouble)
                valmain = assay.MicroCuts[microcutidx, mainidx].ValueSI;

            // Get Value of microcut propertoes selected
            for (var i = 0; i < SubClassPropIdx.Count(); i++)
            {
                // A negative index marks a slot with no sub-class property. It keeps 0, adds
                // nothing to the sum and stays 0 after proportional scaling, though the even split
                // further down still gives it a share.
                if (SubClassPropIdx[i] < 0) continue;

                // SubClassPropIdx values are positions in PropertyInstances, not column indexes of
                // the microcut table.
                var prop = assay.MicroCuts.Properties.PropertyInstances.ElementAt(SubClassPropIdx[i]);
                // EvaluatePropMC is given the tc1 to tc2 bounds rather than microcutidx, and an
                // FEMPTY result counts as 0 so it adds nothing to the sum.
                var val = EvaluatePropMC(prop, tc1, tc2);
                if (val != FEMPTY)
                    vals[i] = val;
                else
                    vals[i] = 0;
            }

            // Sum assay microcut properties
            var sum = vals.Sum();
            // The proportional split preserves the main value: valmain 10 with vals {1, 3} gives
            // sum 4 and results {2.5, 7.5}, which again total 10. If sum is negative, neither this
            // branch nor the next runs and the raw values are returned.
            if (valmain >= 0 && sum > 0)                
            {
                for (var i = 0; i < vals.Count(); i++)
                    vals[i] = valmain * vals[i] / sum;
            }

            if (valmain >= 0 && sum == 0)   // guess at more appropriate cut needed
            {
                // When valmain is exactly 0 the widening is skipped, sum stays 0, and the even
                // split below puts 0 in every slot.
                if (valmain > 0)
                {
                    // Retries with the upper bound pushed out in steps of 50, from tc2 + 50 up to
                    // tc2 + 950 over 19 passes, and stops at the first pass whose values sum above
                    // zero. Each pass overwrites vals, so only the last evaluated pass is kept.
                    for (var j = 1; j < 20; j++)
                    {
                        for (var i = 0; i < SubClassPropIdx.Count(); i++)
                        {
                            if (SubClassPropIdx[i] < 0) continue;

                            var prop = assay.MicroCuts.Properties.PropertyInstances.ElementAt(SubClassPropIdx[i]);
                            var val = EvaluatePropMC(prop, tc1, tc2 + 50 * j);
                            if (val != FEMPTY)
                                vals[i] = val;
                            else
                                vals[i] = 0;
                        }

                        // Sum assay microcut properties
                        sum = vals.Sum();
                        if (sum > 0) { break; }
                    }
                }

                // Scales the widened-range values in the same way as the proportional case above,
                // so they again total valmain.
                if (sum > 0)
                {
                    for (var i = 0; i < vals.Count(); i++)
                        vals[i] = valmain * vals[i] / sum;
                }
                else
                {
                    // No range gave a positive sum, so valmain is split evenly over all slots,
                    // including those with a negative index: valmain 6 over 3 slots gives 2 each.
                    for (var i = 0; i < vals.Count(); i++)
                        vals[i] = valmain /vals.Count();
                }
            }

            // The returned array always has exactly SubClassPropIdx.Count() entries, in the same
            // order as the indexes.
            return vals;
        }

        /// <summary>
        /// Detects which advanced analytical inputs (FTICR, GC FI ToF, NOISE) the assay carries and
        /// records the classes they cover in advClassesFoundList through the Identify calls,
        /// building a profile and a MolModelAssay along the way. It returns false only when
        /// Comp_Update comes back false. With molecular characterization off, or no molecular basis
        /// available, it does nothing and returns true, and it assigns nothing to assay.MolChar
        /// itself.
        /// </summary>
        private bool IdentMCSegmentProfile(IAfamAssay assay, Dictionary<string, string> advClassesFoundList)
        {
            bool doIdentMCSegmentProfile = true;
            bool doMapRawDataToMolModelParameters = false;
            bool doReadFTICRInput = false;
            bool doReadGCFIToFInput = false;
            bool doReadNOISEToFInput = false;
            bool doProcessInput = false;

            doProcessInput = assay.MolecularCharacterization;
            // GetMolecularBased returning null disables processing, so the method falls through to
            // return true without touching the assay.
            if (doProcessInput && GetMolecularBased() == null) doProcessInput = false;

            if (doProcessInput)
            {
                bool MFit_Signals, Comp_Update;
                bool[] FitOptions;
                double[] FittingCriteria;
                GetMolFitFromAssay(assay, out MFit_Signals, out Comp_Update, out FitOptions, out FittingCriteria);
                if (!Comp_Update) return false;  // assay not initialized correctly

                bool MolecularFit = MFit_Signals && (FitOptions[1] || FitOptions[2]);
                MolecularFit = true;  // Later should not Identify only with cuts

                MolModelDist[] ListMolDist;
                double[] ListClassWt, SignalData;
                GetMolDataFromAssay(assay, out ListMolDist, out ListClassWt, out SignalData);

                // Unless CutoffFBP holds 9999, it is replaced by the assay's final boiling point
                // when that is a positive double. The new value stays in MolModelOption after this
                // method returns, so later profiles see it.
                if (MolModelOption.CutoffFBP != 9999 &&
                    assay.FinalBoilingPoint.VType == AfamValueType.AfamValueTypeDouble && assay.FinalBoilingPoint.ValueSI > 0)
                            MolModelOption.CutoffFBP = assay.FinalBoilingPoint.ValueSI;
                MolModelProf ModProf;
                // Only the exact version string V12.0.0.CustomLib selects the constructor without
                // a version argument; any other value, null included, is passed through to
                // MolModelProf.
                if (assay.MolChar.MCAssayVersion == "V12.0.0.CustomLib")
                    ModProf = new MolModelProf(assay.Name, ListMolDist, ListClassWt, SignalData);
                else
                    ModProf = new MolModelProf(assay.Name, ListMolDist, ListClassWt, SignalData, assay.MolChar.MCAssayVersion);

                if (doIdentMCSegmentProfile)
                {
                    // The FTICR call creates both dictionaries through out parameters, so it has
                    // to run first; the GC FI ToF and NOISE calls then add to the same
                    // dictionaries by ref.
                    doReadFTICRInput = IdentifyFTICRInput(assay, out Dictionary<string, double[,]> AdvAnalCompInput, out Dictionary<string, double> AdvAnalCompWt);
                    doReadGCFIToFInput = IdentifyGCFIToFInput(assay, ref AdvAnalCompInput, ref AdvAnalCompWt);
                    doReadNOISEToFInput = IdentifyNOISEInput(assay, ref AdvAnalCompInput, ref AdvAnalCompWt);
                    // Class mapping runs if any one of the three inputs was found.
                    if (doReadFTICRInput || doReadGCFIToFInput || doReadNOISEToFInput)
                    {
                        doMapRawDataToMolModelParameters = IdentifyRawDataToMolModelParameters(AdvAnalCompInput, ref ListMolDist, ref advClassesFoundList);
                        // Both calls update advClassesFoundList by ref, one from the composite
                        // input and one from the weight-percent input, and the flag keeps only the
                        // second result.
                        doMapRawDataToMolModelParameters = IdentifyRawDataToClassByWtPercentParameters(AdvAnalCompWt, MolTypeToRawDataClassMapping, ref advClassesFoundList);
                    }
                }

                var desc = assay.Description;
                // The MolModelAssay is built from the assay, this calculator and the profile, with
                // region, country and well taken from the assay description.
                var newAssay = new MolModelAssay(assay, this, desc.Region, desc.Country, desc.Well, assay.Name, ModProf);
            }

            return true;
        }

        /// <summary>
        /// Reads raw advanced analytical input, normalises and maps it onto the distribution
        /// functions, derives data-quality signals and stores the results in assay.MolChar. The
        /// stored ComputedCompositeDistribution and AdvClassesUserSelectedList are what RunMC needs
        /// to replay this later through LoadMCSegmentProfile. Like IdentMCSegmentProfile, it
        /// returns false only when Comp_Update is false.
        /// </summary>
        private bool GenerateMCSegmentProfile(IAfamAssay assay, Dictionary<string, string> advClassesUserSelectedList)
        {
            bool doGenerateMCSegmentProfile = true;
            bool doMapRawDataToMolModelParameters = false;
            bool doReadFTICRInput = false;
            bool doReadGCFIToFInput = false;
            bool doNormalizeComposite = false;
            bool doProcessInput = false;
            Dictionary<string, double[,]> AdvAnalCompInput = null;
            Dictionary<string, double> AdvAnalCompWt = null;
            List<string> AssaySignalList = null;
            DataQuality[] Signal = null;

            doProcessInput = assay.MolecularCharacterization;
            if (doProcessInput && GetMolecularBased() == null) doProcessInput = false;

            if (doProcessInput)
            {
                bool MFit_Signals, Comp_Update;
                bool[] FitOptions;
                double[] FittingCriteria;
                GetMolFitFromAssay(assay, out MFit_Signals, out Comp_Update, out FitOptions, out FittingCriteria);
                if (!Comp_Update) return false;  // assay not initialized correctly

                bool MolecularFit = MFit_Signals && (FitOptions[1] || FitOptions[2]);
                MolecularFit = true;  // Later should not Identify only with cuts

                MolModelDist[] ListMolDist;
                double[] ListClassWt, SignalData;
                GetMolDataFromAssay(assay, out ListMolDist, out ListClassWt, out SignalData);

                if (MolModelOption.CutoffFBP != 9999 &&
                    assay.FinalBoilingPoint.VType == AfamValueType.AfamValueTypeDouble && assay.FinalBoilingPoint.ValueSI > 0)
                            MolModelOption.CutoffFBP = assay.FinalBoilingPoint.ValueSI;
                MolModelProf ModProf;
                if (assay.MolChar.MCAssayVersion == "V12.0.0.CustomLib")
                    ModProf = new MolModelProf(assay.Name, ListMolDist, ListClassWt, SignalData);
                else
                    ModProf = new MolModelProf(assay.Name, ListMolDist, ListClassWt, SignalData, assay.MolChar.MCAssayVersion);

                if (doGenerateMCSegmentProfile)
                {
                    // ReadFTICRWtInput assigns AdvAnalCompWt through out, so whatever
                    // ReadFTICRInput put there is replaced. The GC FI ToF and NOISE reads then
                    // extend both dictionaries by ref, which is why they must follow.
                    doReadFTICRInput = ReadFTICRInput(assay, out AdvAnalCompInput, out AdvAnalCompWt);
                    bool doReadFTICRWtInput0 = ReadFTICRWtInput(assay, out AdvAnalCompWt);
                    doReadGCFIToFInput = ReadGCFIToFInput(assay, ref AdvAnalCompInput, ref AdvAnalCompWt);
                    bool doReadNoiseToFInput0 = ReadNOISEToFInput(assay, ref AdvAnalCompInput, ref AdvAnalCompWt);
                    // Any one successful read is enough to run the whole chain below.
                    if (doReadFTICRInput || doReadGCFIToFInput || doReadFTICRWtInput0 || doReadNoiseToFInput0)
                    {
                        // Normalisation happens before mapping and takes the dictionary by ref, so
                        // the mapped and stored composite is the normalised one.
                        doNormalizeComposite = NormalizeCompositeDistribution(ref AdvAnalCompInput);
                        doMapRawDataToMolModelParameters = MapRawDataToMolModelParameters(AdvAnalCompInput, ref ListMolDist, ref advClassesUserSelectedList);
                        // Both save steps run after mapping so they receive the mapped ListMolDist
                        // and the updated user-selected list; the second also takes AdvAnalCompWt
                        // by ref, and the flag keeps only its result.
                        bool doSaveRawDataCompositeToDiscreteFunction = SaveRawDataCompositeToDiscreteFunction(assay.MolChar.ListMolDistribution, ListMolDist, ref advClassesUserSelectedList);
                        doSaveRawDataCompositeToDiscreteFunction = SaveRawDataCompositeToByWtPercentFunction(assay.MolChar.ListClassWeight, ListClassWt, ref advClassesUserSelectedList, ref AdvAnalCompWt);

                        // The profile is computed only after normalisation, mapping and saving.
                        // DataDrivenProf then derives Signal from it, and ComputeAssaySignals
                        // turns Signal and the composite input into AssaySignalList.
                        ModProf.ComputeAssayProf();

                        Signal = ModProf.DataDrivenProf(SegmentToRawDataClassMapping, advClassesUserSelectedList, MolTypeToRawDataClassMapping);
                                                
                        ModProf.ComputeAssaySignals(Signal, AdvAnalCompInput, MolTypeToRawDataClassMapping, out AssaySignalList);
                    }
                }

                // Save results
                var desc = assay.Description;
                var newAssay = new MolModelAssay(assay, this, desc.Region, desc.Country, desc.Well, assay.Name, ModProf);
                // The three MolChar arrays are created, one entry per Signal element, only if they
                // are missing and Signal exists. When no input was read, Signal stays null and the
                // composition update is skipped.
                if (Signal != null && assay.MolChar.MassFracDataQuality == null)
                    assay.MolChar.MassFracDataQuality = new DataQuality[Signal.Length];
                if (Signal != null && assay.MolChar.MassFrac == null)
                    assay.MolChar.MassFrac = new double[Signal.Length];
                if (Signal != null && assay.MolChar.StoredProfMassFrac == null)
                    assay.MolChar.StoredProfMassFrac = new double[Signal.Length];

                if (Signal != null)
                    newAssay.UpdateCompositionWithSignalComponents(newAssay.MassFracDataQuality(), Signal, newAssay.MassFrac(), ModProf.MassFrac());
                // These writes happen even when no input was read. StoredProfMassFrac and
                // MassFracDataQuality are what RunMC later feeds back through SetAssaySignals and
                // CheckFunctionsChosenByUser.
                assay.MolChar.MassFracDataQuality = newAssay.MassFracDataQuality();
                assay.MolChar.StoredProfMassFrac = ModProf.MassFrac();
                assay.MolChar.MassFrac = newAssay.MassFrac();
                assay.MolChar.StoredSignalList = AssaySignalList;
                assay.MolChar.ComputedCompositeDistribution = AdvAnalCompInput;
                assay.MolChar.AdvClassesUserSelectedList = advClassesUserSelectedList;
            }

            return true;
        }

        /// <summary>
        /// Replays the Generate pipeline from the composite distribution already stored in
        /// assay.MolChar instead of raw input, so it skips class-weight saving and leaves
        /// ComputedCompositeDistribution unassigned. RunMC calls it before fitting whenever that
        /// distribution and the user-selected class list are both stored.
        /// </summary>
        private bool LoadMCSegmentProfile(IAfamAssay assay, Dictionary<string, string> advClassesUserSelectedList)
        {
            bool doLoadMCSegmentProfile = true;
            bool doMapRawDataToMolModelParameters = false;
            bool doNormalizeComposite = false;
            bool doProcessInput = false;
            Dictionary<string, double[,]> AdvAnalCompInput = null;
            List<string> AssaySignalList = null;
            DataQuality[] Signal = null;

            doProcessInput = assay.MolecularCharacterization;
            if (doProcessInput && GetMolecularBased() == null) doProcessInput = false;

            if (doProcessInput)
            {
                bool MFit_Signals, Comp_Update;
                bool[] FitOptions;
                double[] FittingCriteria;
                GetMolFitFromAssay(assay, out MFit_Signals, out Comp_Update, out FitOptions, out FittingCriteria);
                if (!Comp_Update) return false;  // assay not initialized correctly

                bool MolecularFit = MFit_Signals && (FitOptions[1] || FitOptions[2]);
                MolecularFit = true;  // Later should not Identify only with cuts

                MolModelDist[] ListMolDist;
                double[] ListClassWt, SignalData;
                GetMolDataFromAssay(assay, out ListMolDist, out ListClassWt, out SignalData);

                if (MolModelOption.CutoffFBP != 9999 &&
                    assay.FinalBoilingPoint.VType == AfamValueType.AfamValueTypeDouble && assay.FinalBoilingPoint.ValueSI > 0)
                            MolModelOption.CutoffFBP = assay.FinalBoilingPoint.ValueSI;
                MolModelProf ModProf;
                if (assay.MolChar.MCAssayVersion == "V12.0.0.CustomLib")
                    ModProf = new MolModelProf(assay.Name, ListMolDist, ListClassWt, SignalData);
                else
                    ModProf = new MolModelProf(assay.Name, ListMolDist, ListClassWt, SignalData, assay.MolChar.MCAssayVersion);


                if (doLoadMCSegmentProfile)
                {
                    // Without a stored distribution, AdvAnalCompInput stays null, no signals are
                    // derived, and only the write-back below runs, with Signal null.
                    if (assay.MolChar.ComputedCompositeDistribution != null)
                        AdvAnalCompInput = assay.MolChar.ComputedCompositeDistribution;
                    if (AdvAnalCompInput != null)
                    {
                        doNormalizeComposite = NormalizeCompositeDistribution(ref AdvAnalCompInput);
                        // Mapping may change the caller's advClassesUserSelectedList through ref,
                        // and that changed list is what DataDrivenProf and the final write-back
                        // use.
                        doMapRawDataToMolModelParameters = MapRawDataToMolModelParameters(AdvAnalCompInput, ref ListMolDist, ref advClassesUserSelectedList);
                        bool doSaveRawDataCompositeToDiscreteFunction = SaveRawDataCompositeToDiscreteFunction(assay.MolChar.ListMolDistribution, ListMolDist, ref advClassesUserSelectedList);
                        
                        ModProf.ComputeAssayProf();

                        Signal = ModProf.DataDrivenProf(SegmentToRawDataClassMapping, advClassesUserSelectedList, MolTypeToRawDataClassMapping);

                        ModProf.ComputeAssaySignals(Signal, AdvAnalCompInput, MolTypeToRawDataClassMapping, out AssaySignalList);
                    }
                }

                // Save results
                var desc = assay.Description;
                var newAssay = new MolModelAssay(assay, this, desc.Region, desc.Country, desc.Well, assay.Name, ModProf);
                if (Signal != null && assay.MolChar.MassFracDataQuality == null)
                    assay.MolChar.MassFracDataQuality = new DataQuality[Signal.Length];
                if (Signal != null && assay.MolChar.MassFrac == null)
                    assay.MolChar.MassFrac = new double[Signal.Length];
                if (Signal != null && assay.MolChar.StoredProfMassFrac == null)
                    assay.MolChar.StoredProfMassFrac = new double[Signal.Length];

                if (Signal != null)
                    newAssay.UpdateCompositionWithSignalComponents(newAssay.MassFracDataQuality(), Signal, newAssay.MassFrac(), ModProf.MassFrac());
                assay.MolChar.MassFracDataQuality = newAssay.MassFracDataQuality();
                assay.MolChar.StoredProfMassFrac = ModProf.MassFrac();
                assay.MolChar.MassFrac = newAssay.MassFrac();
                assay.MolChar.StoredSignalList = AssaySignalList;
                // AdvClassesUserSelectedList is written back after the mapping call may have
                // changed it.
                assay.MolChar.AdvClassesUserSelectedList = advClassesUserSelectedList;
            }

            return true;
        }

        /// <summary>
        /// Recomputes the profile from a composite distribution supplied by the caller rather than
        /// read from the assay, with no mapping or save steps, so ListMolDist is used exactly as
        /// read from the assay. The normalised distribution is stored back as
        /// ComputedCompositeDistribution; AdvClassesUserSelectedList is read but not written back.
        /// </summary>
        private bool UpdateMCSegmentProfile(IAfamAssay assay, Dictionary<string, string> advClassesUserSelectedList,
             Dictionary<string, double[,]> computedCompositeDistribution, Dictionary<string, double> computedClassWeightPercents)
        {
            bool doGenerateMCSegmentProfile = true;
            bool doNormalizeComposite = false;
            bool doProcessInput = false;
            List<string> AssaySignalList = null;
            DataQuality[] Signal = null;

            doProcessInput = assay.MolecularCharacterization;
            if (doProcessInput && GetMolecularBased() == null) doProcessInput = false;

            if (doProcessInput)
            {
                bool MFit_Signals, Comp_Update;
                bool[] FitOptions;
                double[] FittingCriteria;
                GetMolFitFromAssay(assay, out MFit_Signals, out Comp_Update, out FitOptions, out FittingCriteria);
                if (!Comp_Update) return false;  // assay not initialized correctly

                bool MolecularFit = MFit_Signals && (FitOptions[1] || FitOptions[2]);
                MolecularFit = true;  // Later should not Identify only with cuts

                MolModelDist[] ListMolDist;
                double[] ListClassWt, SignalData;
                GetMolDataFromAssay(assay, out ListMolDist, out ListClassWt, out SignalData);

                if (MolModelOption.CutoffFBP != 9999 &&
                    assay.FinalBoilingPoint.VType == AfamValueType.AfamValueTypeDouble && assay.FinalBoilingPoint.ValueSI > 0)
                    MolModelOption.CutoffFBP = assay.FinalBoilingPoint.ValueSI;
                MolModelProf ModProf;
                if (assay.MolChar.MCAssayVersion == "V12.0.0.CustomLib")
                    ModProf = new MolModelProf(assay.Name, ListMolDist, ListClassWt, SignalData);
                else
                    ModProf = new MolModelProf(assay.Name, ListMolDist, ListClassWt, SignalData, assay.MolChar.MCAssayVersion);


                if (doGenerateMCSegmentProfile)
                {
                    // Normalised by ref, so the dictionary stored at the end and passed to
                    // ComputeAssaySignals is the normalised one.
                    doNormalizeComposite = NormalizeCompositeDistribution(ref computedCompositeDistribution);

                    ModProf.ComputeAssayProf();

                    Signal = ModProf.DataDrivenProf(SegmentToRawDataClassMapping, advClassesUserSelectedList, MolTypeToRawDataClassMapping);

                    ModProf.ComputeAssaySignals(Signal, computedCompositeDistribution, MolTypeToRawDataClassMapping, out AssaySignalList);
                }

                // Save results
                var desc = assay.Description;
                var newAssay = new MolModelAssay(assay, this, desc.Region, desc.Country, desc.Well, assay.Name, ModProf);
                if (assay.MolChar.MassFracDataQuality == null)
                    assay.MolChar.MassFracDataQuality = new DataQuality[Signal.Length];
                if (assay.MolChar.MassFrac == null)
                    assay.MolChar.MassFrac = new double[Signal.Length];
                if (assay.MolChar.StoredProfMassFrac == null)
                    assay.MolChar.StoredProfMassFrac = new double[Signal.Length];

                // The composition update runs only when DataDrivenProf produced signals, and it
                // works on newAssay's quality and mass fractions before they are copied into
                // MolChar.
                if (Signal != null)
                    newAssay.UpdateCompositionWithSignalComponents(newAssay.MassFracDataQuality(), Signal, newAssay.MassFrac(), ModProf.MassFrac());
                assay.MolChar.MassFracDataQuality = newAssay.MassFracDataQuality();
                assay.MolChar.StoredProfMassFrac = ModProf.MassFrac();
                assay.MolChar.MassFrac = newAssay.MassFrac();
                assay.MolChar.StoredSignalList = AssaySignalList;
                assay.MolChar.ComputedCompositeDistribution = computedCompositeDistribution;
            }

            return true;
        }

        /// <summary>
        /// Fits and fine tunes the molecular profile of one assay, then stores its mass fractions,
        /// MB reactor results, residual and status. It returns false only when Comp_Update is
        /// false, and true otherwise, including when molecular characterization is off.
        /// </summary>
        private bool RunMC(IAfamAssay assay)
        {
            bool doRunMCNLSolver = false;
            bool doProcessInput = false;
            doProcessInput = assay.MolecularCharacterization;
            if (doProcessInput && GetMolecularBased() == null) doProcessInput = false;

            if (doProcessInput)
            {
                // call load and generate if we have newAssay.MolChar.AdvClassesSelectedList != null
                if (assay.MolChar.ComputedCompositeDistribution != null && assay.MolChar.AdvClassesUserSelectedList != null)
                    LoadMCSegmentProfile(assay, assay.MolChar.AdvClassesUserSelectedList);

                // GetMolFitFromAssay runs after the optional reload, so it sees any MolChar values
                // LoadMCSegmentProfile just wrote; the reload's own return value is not checked.
                bool MFit_Signals, Comp_Update;
                bool[] FitOptions;
                double[] FittingCriteria;
                GetMolFitFromAssay(assay, out MFit_Signals, out Comp_Update, out FitOptions, out FittingCriteria);

                if (!Comp_Update) return false;  // assay not initialized correctly

                bool MolecularFit = MFit_Signals && (FitOptions[1] || FitOptions[2]);
                MolecularFit = true;  // Later should not Identify only with cuts

                MolModelDist[] ListMolDist;
                double[] ListClassWt, MolModelSignalData;
                // ListSegmentProb holds a single CF distribution, which is passed to
                // RunMCRegressionIsomers, SaveCompactnessFactor and the fine-tune isomer dumps.
                MolModelDist[] ListSegmentProb = new MolModelDist[1];
                var SegProb = new MolModelDist("CF");
                SegProb.loc = 0;
                SegProb.lRange = 0;
                SegProb.uRange = 100;
                SegProb.p1 = 20;
                SegProb.p2 = 50;
                // NormalLightHeavyFlag 1 collapses the range to 0..0 with p1 0.01 and p2 0, and
                // flag 2 collapses it to 100..100 with p1 0.01 and p2 50. Any other value keeps
                // the 0..100, 20, 50 defaults set above, and loc is 0 in every case.
                if (MolModelOption.NormalLightHeavyFlag == 1)
                {
                    SegProb.lRange = 0;
                    SegProb.uRange = 0;
                    SegProb.p1 = 0.01;
                    SegProb.p2 = 0;
                }
                else if (MolModelOption.NormalLightHeavyFlag == 2)
                {
                    SegProb.lRange = 100;
                    SegProb.uRange = 100;
                    SegProb.p1 = 0.01;
                    SegProb.p2 = 50;
                }

                // This must run after the flag overrides so the segment probabilities use the
                // final parameters.
                SegProb.ComputeMCSegmentProb();

                ListSegmentProb[0] = SegProb;

                // Read after LoadMCSegmentProfile, so the distributions and class weights include
                // anything it stored.
                GetMolDataFromAssay(assay, out ListMolDist, out ListClassWt, out MolModelSignalData);
                if (MolModelOption.CutoffFBP != 9999 &&
                    assay.FinalBoilingPoint.VType == AfamValueType.AfamValueTypeDouble && assay.FinalBoilingPoint.ValueSI > 0)
                    MolModelOption.CutoffFBP = assay.FinalBoilingPoint.ValueSI;
                MolModelProf ModProf;
                if (assay.MolChar.MCAssayVersion == "V12.0.0.CustomLib")
                    ModProf = new MolModelProf(assay.Name, ListMolDist, ListClassWt, MolModelSignalData);
                else
                    ModProf = new MolModelProf(assay.Name, ListMolDist, ListClassWt, MolModelSignalData, assay.MolChar.MCAssayVersion);

                // Stored data quality and profile mass fractions, written by Load, Generate or
                // Update, are pushed into the new profile before the MolModelAssay is built from
                // it.
                if (assay.MolChar.MassFracDataQuality != null)
                    ModProf.CheckFunctionsChosenByUser(assay.MolChar.MassFracDataQuality);

                if (assay.MolChar.StoredProfMassFrac != null)
                    ModProf.SetAssaySignals(assay.MolChar.StoredProfMassFrac);


                // Save results
                var desc = assay.Description;
                var newAssay = new MolModelAssay(assay, this, desc.Region, desc.Country, desc.Well, assay.Name, ModProf);

                // The GC path is taken if ListRegData has a MassComposition or a VolumeComposition
                // key.
                if (assay.MolChar.ListRegData.ContainsKey("MassComposition")) doRunMCNLSolver = true;
                if (assay.MolChar.ListRegData.ContainsKey("VolumeComposition")) doRunMCNLSolver = true;
                
                // get pure component and lump signals from assay
                List<string> PureComponentSignalList = null;
                List<string> LumpComponentSignalList = null;
                // Only the GC path reads the pure and lump signal lists and recomputes the
                // composition with GC mass data. Otherwise both lists stay null and are passed as
                // null to CreateIsomerSignalList and the isomer dumps.
                if (doRunMCNLSolver)
                {
                    PureComponentSignalList = ReadPureGCInput(ref assay, ref newAssay);
                    LumpComponentSignalList = ReadLumpGCInput(ref assay, ref newAssay);
                    // recompute profile with newly incorporated gc data
                    newAssay.UpdateCompositionWithGCMass(newAssay.MassFracDataQuality(), newAssay.FixedMassFracValue(), MolModelSignalData,
                                assay.MolChar.ListClassWeight, assay.MolChar.FixedVolumeFraction);

                    // hh is the 12-hour hour, so tt appends the AM/PM designator to the timestamp.
                    string timestamp = string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now);
                    if (MolModelOption.PrintMCPureComponentList)
                        DumpMCPureComponentList("", newAssay.MassFracDataQuality(), newAssay.FixedMassFracValue(), newAssay, timestamp);
                }
                // MassFrac is saved before the cut fit data is built and saved again after fine
                // tuning, so MolChar reflects the current newAssay at each stage.
                assay.MolChar.MassFrac = newAssay.MassFrac();

                var CutData = GetCutFitDataFromAssay(assay, FitOptions);

                // MatchFit ties the profile assay to the cut data and fitting criteria, and it
                // serves the solver, the fine-tune calls and the error evaluation below.
                var MatchFit = new AssayFitData(newAssay, CutData, FittingCriteria, assay);
                var RegInfo = new RegressionInfo();
                // The signal fit and the PutMolDataInAssay call after it run only when
                // MFit_Signals is set; GetMolVaryFromAssay fills VaryData and RegInfo before the
                // solver uses them.
                if (MFit_Signals)
                {
                    List<VaryData> VaryData;
                    GetMolVaryFromAssay(assay, out VaryData, ref RegInfo);
                    bool doMolModelSignalFit_NLSolver = true;  // always true in AFAM now
                    bool results = false;
                    if (doMolModelSignalFit_NLSolver)
                        results = FitMolAssay.RunNLESolver(MatchFit, this, assay, VaryData, RegInfo);
                    else
                        results = RunMCRegressionSteps(assay, RegInfo, newAssay, FitOptions, FittingCriteria, ModProf);
                    double fracsum = ModProf.FracSum();
                    PutMolDataInAssay(assay, ModProf, fracsum, 2);
                }

                // Save molecular composition into output file                    
                string timestamp2 = string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now);
                // Signal strings are gathered from the data-quality, advanced-data, pure and lump
                // lists, and segment-probability signals are appended before de-duplication.
                var CreateAssaySignalList =
                    CreateIsomerSignalList(newAssay.MassFracDataQuality(), newAssay.AdvDataSignalList(), PureComponentSignalList, LumpComponentSignalList);

                CreateAssaySignalList = newAssay.AddSegmentProbabilitySignals(assay, CreateAssaySignalList);

                // Ensuring unique signals starts here
                var CreateAssaySignalList2 = RemoveSingleComponentSignals(CreateAssaySignalList);
                // Ensuring unique signals ends here

                // Save Assay Signals
                if (MolModelOption.PrintMCIsomerList.PureComponents)
                    DumpMCIsomerList("Pure Component Signal", PureComponentSignalList, newAssay, timestamp2);
                if (MolModelOption.PrintMCIsomerList.LumpComponents)
                    DumpMCIsomerList("Lump Signal", LumpComponentSignalList, newAssay, timestamp2);
                if (MolModelOption.PrintMCIsomerList.AdvancedAnalyticalDataComponents)
                    DumpMCIsomerList("Advanced Data Signal", newAssay.AdvDataSignalList(), newAssay, timestamp2);
                if (MolModelOption.PrintMCIsomerList.AllAssayComponents)
                    DumpMCIsomerList("All Assay Signal", CreateAssaySignalList, newAssay, timestamp2);
                if (MolModelOption.PrintMCIsomerList.AllUniqueAssayComponents)
                    DumpMCIsomerList("Unique Assay Signal", CreateAssaySignalList2, newAssay, timestamp2);

                // Each signal string is split on ':'. Every field but the last is a component
                // index, and each gets a position percentage of 100*i/(Nfields-2) in integer
                // arithmetic. For 4:7:9:x the indexes are 4, 7 and 9 with 0, 50 and 100; five
                // fields give a divisor of 3 and 0, 33, 66, 100.
                var AssaySignalList = new List<int[]>();
                var AssaySignalProb = new List<int[]>();
                // The hold arrays are sized by MassFrac, so every parsed index must lie within it.
                // Positions start at -1 and group sizes at 1, and a component gets the percentage
                // and group size of the last signal naming it.
                var HoldSignalArray = new int[assay.MolChar.MassFrac.Count()];
                var HoldProbArray = new int[assay.MolChar.MassFrac.Count()];
                for (var j = 0; j < HoldProbArray.Length; j++)
                { HoldProbArray[j] = -1; HoldSignalArray[j] = 1; }
                foreach (var chosenSig in CreateAssaySignalList2)
                {
                    var signalStr = chosenSig.Split(':');
                    var Nfields = signalStr.Length;
                    var Isignal = new int[Nfields - 1];
                    var Iprob = new int[Nfields - 1];
                    for (var i = 0; i < Nfields - 1; i++)
                    {
                        Isignal[i] = Convert.ToInt32(signalStr[i]);
                        Iprob[i] = Convert.ToInt32(Convert.ToDouble(100 * (i) / (Nfields - 2)));
                        HoldProbArray[Isignal[i]] = Iprob[i];
                        HoldSignalArray[Isignal[i]] = Isignal.Length;
                    }
                    AssaySignalList.Add(Isignal);
                    AssaySignalProb.Add(Iprob);
                }

                // Not allowing GCFit anymore
                bool doFineTune = true;
                if (doFineTune)
                {
                    // With MCFineTune set, the parsed groups and the segment distribution go to
                    // RunMCRegressionIsomers. The compactness factor is saved from the same
                    // inputs, and the profile fractions are written back with their new sum.
                    if (assay.MCFineTune)
                    {
                        bool doRunMCRegressionIsomers = false;
                        doRunMCRegressionIsomers = RunMCRegressionIsomers(assay, RegInfo,  newAssay, FitOptions, FittingCriteria,
                             ModProf, ListSegmentProb, AssaySignalList, AssaySignalProb);
                        newAssay.SaveCompactnessFactor(ListSegmentProb, AssaySignalList, AssaySignalProb);
                        double fracsum = ModProf.FracSum();
                        PutMolDataInAssay(assay, ModProf, fracsum, 2);
                    }
                }
                else
                {
                    if (assay.MCFineTune)
                    {
                        if (!doRunMCNLSolver)
                            MatchFit.FineTune(newAssay, this, assay, doFineTune);
                        else
                            MatchFit.FineTuneWithGC(newAssay, this, assay, doFineTune);
                    }
                    else
                    {
                        MatchFit.ResetTbKAndDensity(newAssay, this);
                    }
                }

                assay.MolChar.MassFrac = newAssay.MassFrac();

                // MB Reactor
                var dictMappingReactorToAssay = new Dictionary<string, string>();
                double[] PreMBMassFrac;
                double[] PreMBMolFrac;
                // Builds MB reactor results from the current MolChar data.
                // dictMappingReactorToAssay and the pre-MB fractions feed only the optional dumps.
                assay.MolChar.MBReactorResults =
                    ConvertMCToMBReactorData(assay, out dictMappingReactorToAssay, out PreMBMassFrac, out PreMBMolFrac);

                if (MolModelOption.PrintMCSpecialPRIComposition)
                    DumpMCSpecialPRIComposition("MB_CN_Class_Distribution_" + newAssay.name, PreMBMolFrac, PreMBMassFrac, timestamp2);
                // Dumping Mb Reactors To CSV
                var MBName = assay.MolChar.MBReactorResults.MBComponentName;
                var MBMassFrac = assay.MolChar.MBReactorResults.MBMassFractionComposition;
                var MBMolFrac = assay.MolChar.MBReactorResults.MBMolFractionComposition;
                var MBVolFrac = assay.MolChar.MBReactorResults.MBVolumeFractionComposition;
                if (MolModelOption.PrintMCtoMBReactorArray)
                    DumpMBReactorArray("MBReactors", newAssay, dictMappingReactorToAssay, MBMassFrac, MBMolFrac, MBVolFrac, MBName, timestamp2);

                // Error Evaulation starts Here
                var NumOfData = 1;  // Yield Parameter A is added
                // The error vector has one extra entry plus every fit point of every cut, so cuts
                // with 3 and 4 points give 8. EvaluateErrors fills it from position 0, advancing
                // index as it goes.
                foreach (var cut in MatchFit.cutData) NumOfData += cut.fitData.Count;
                var index = 0;
                var ErrorList = new double[NumOfData];
                MatchFit.EvaluateErrors(newAssay, ref index, ref ErrorList);

                double Norm = 0;
                index = 0;
                // The residual is the sum of squared errors, so errors 0.1 and 0.2 give 0.05.
                for (; index < NumOfData; index++)
                    Norm += ErrorList[index] * ErrorList[index];
                RegInfo.residual = Norm;
                // Error Evaulation ends Here

                if (!assay.IsFromLibrary || assay.IsEditInput)
                {
                    // Saving the properties in the Assay
                    SetupRegressionFitResults(assay);
                    // Regression results go into the assay only when it is not from the library or
                    // is being edited, while status is stored for every assay that reaches this
                    // point.
                    PutRegResultInAssay(assay, MatchFit.cutData);
                }
                PutMolStatusInAssay(assay, MFit_Signals, RegInfo);

                // The fine-tune dumps pass ListSegmentProb along with the signals, and all output
                // here depends only on the MolModelOption print flags.
                if (MolModelOption.PrintMCIsomerList.AllAssayComponentsAfterFineTune)
                    DumpMCIsomerList("Output All Fine Tune Assay Signals", CreateAssaySignalList, newAssay, ListSegmentProb, timestamp2);

                // Ensuring unique signals
                if (MolModelOption.PrintMCIsomerList.AllAssayComponentsAfterCharacterization)
                    DumpMCIsomerList("Fine Tune Assay Signals", CreateAssaySignalList2, newAssay, ListSegmentProb, timestamp2);

                if (MolModelOption.PrintMCGCComposition)
                    DumpGCComposition(newAssay, assay, timestamp2);

                if (MolModelOption.PrintMCComposition)
                    DumpMCComposition(newAssay, assay, timestamp2);

                if (MolModelOption.PrintMCSpecialPRIComposition)
                    DumpMCSpecialPRIComposition(newAssay.name, newAssay.VolFrac(), newAssay.MassFrac(), timestamp2);
            }

            return true;
        }

        /// <summary>
        /// Reloads the MC-to-MB reactor map only when the assay's stored library version differs
        /// and records the new version. It then rebuilds the MB reactor results from the assay's
        /// current composition rather than remapping the old results.
        /// </summary>
        public void RefreshMCtoMBMapToSelectedVersion(IAfamAssay assay, string afamSelectedVersion)
        {
            string timestamp2 = string.Format("{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now);

            // The map is loaded through the static MolModelToMBReactors, so the new map applies to
            // every later caller, not just this assay.
            if (assay.MolChar.MolecularBasedLibraryVersion != afamSelectedVersion)
            {
                MolModelToMBReactors.LoadMolModelToMBReactorMapCSV(afamSelectedVersion);
                assay.MolChar.MolecularBasedLibraryVersion = afamSelectedVersion;
            }

            var dictMappingReactorToAssay = new Dictionary<string, string>();
            double[] PreMBMassFrac;
            double[] PreMBMolFrac;
            assay.MolChar.MBReactorResults =
                ConvertMCToMBReactorData(assay, out dictMappingReactorToAssay, out PreMBMassFrac, out PreMBMolFrac);

            if (MolModelOption.PrintMCSpecialPRIComposition)
                DumpMCSpecialPRIComposition("MB_CN_Class_Distribution_" + assay.Name, PreMBMolFrac, PreMBMassFrac, timestamp2);
        }

        /// <summary>
        /// Converts stored MB reactor results to the component list of another library version
        /// without recomputing them from the composition. When the version already matches, the
        /// stored results come back unchanged; otherwise the map is reloaded and the old fractions
        /// are summed into the new components by name and renormalised.
        /// </summary>
        public static IMCToMBReactorData RemapOldVersionMBReactorDataToSelectedVersion(IAfamAssay assay, string afamSelectedVersion)
        {
            if (assay.MolChar.MolecularBasedLibraryVersion != afamSelectedVersion)
            {
                MolModelToMBReactors.LoadMolModelToMBReactorMapCSV(afamSelectedVersion);
                assay.MolChar.MolecularBasedLibraryVersion = afamSelectedVersion;
            }
            else
                return assay.MolChar.MBReactorResults;

            var oldMBReactorData = assay.MolChar.MBReactorResults;
            var num = oldMBReactorData.NumberOfComponents;
            var name = oldMBReactorData.MBComponentName;
            var specName = oldMBReactorData.SPCComponentName;
            var fwt = oldMBReactorData.MBMassFractionComposition;
            var fmol = oldMBReactorData.MBMolFractionComposition;
            var fvol = oldMBReactorData.MBVolumeFractionComposition;
            var fwt100 = oldMBReactorData.MBMassFractionTotal;
            var fwtexcluded = oldMBReactorData.UnmappedMassFraction;
            var newMBReactorData = assay.MolChar.CreateMCToMBReactorData();
            var totalFracWtExcluded = 0.0;
            var totalFracWtIncluded = 0.0;
            var totalFracVolIncluded = 0.0;

            // The new component names and codes come from the freshly loaded map, and num0 sizes
            // the new arrays.
            var namelist = MolModelToMBReactors.MBRXRName();
            var speclist = MolModelToMBReactors.SPCCode();
            var num0 = MolModelToMBReactors.MBRXRName().Length;
            var fwt0 = new double[num0];
            var fmol0 = new double[num0];
            var fvol0 = new double[num0];

            totalFracWtExcluded += fwtexcluded;
            // This is a name-to-position lookup; if the map lists a name twice, the first position
            // is kept.
            var holdmap = new Dictionary<string, int>();
            for (var i0 = 0; i0 < num0; i0++)
            {
                if (!holdmap.ContainsKey(namelist[i0]))
                    holdmap.Add(namelist[i0], i0);
            }
            // Old components whose names appear in the new map add their fractions to that
            // position, so several old entries with the same name merge; the rest count as
            // excluded mass.
            for (var i = 0; i < num; i++)
            {
                if (holdmap.TryGetValue(name[i], out int i0))
                {
                    fwt0[i0] += fwt[i];
                    fmol0[i0] += fmol[i];
                    fvol0[i0] += fvol[i];
                    totalFracWtIncluded += fwt[i];
                    totalFracVolIncluded += fvol[i];
                }
                else
                    totalFracWtExcluded += fwt[i];
            }
            // A warning is added when at least 0.001 of the mass is excluded, shown as a percent
            // with three decimals, so 0.0125 becomes 1.250.
            if (totalFracWtExcluded >= 0.001)
            {
                var msg = "Warning@ " + (totalFracWtExcluded * 100).ToString("0.000") + AFAMMCPropCalculatorResources.Warning_MBwtPercentExcluded;
                assay.AddError(msg);
            }

            // Renormalize with the imported molar fraction
            for (var i = 0; i < num0; i++)
            {
                // Mass fractions are rescaled by the included mass, so 0.2 with 0.8 included
                // becomes 0.25 and the mapped fractions sum to 1.
                fwt0[i] /= totalFracWtIncluded;
            }

            var sum = 0.0;
            for (var i = 0; i < num0; i++)
            {
                sum += fmol0[i];
            }
            // Mole fractions are normalised by their own total, so 0.1 and 0.3 become 0.25 and
            // 0.75.
            sum = 1.0 / sum;
            for (var i = 0; i < num0; i++)
                fmol0[i] *= sum;

            // Volume fractions are divided by the included volume total, so they too sum to 1.
            for (var i = 0; i < num0; i++)
                fvol0[i] /= totalFracVolIncluded;

            newMBReactorData.NumberOfComponents = num0;
            newMBReactorData.MBComponentName = namelist;
            newMBReactorData.SPCComponentName = speclist;
            newMBReactorData.MBMassFractionComposition = fwt0;
            newMBReactorData.MBMolFractionComposition = fmol0;
            newMBReactorData.MBVolumeFractionComposition = fvol0;
            // The totals record how much mass was mapped and how much was dropped, the dropped
            // share including the old unmapped share.
            newMBReactorData.MBMassFractionTotal = totalFracWtIncluded;
            newMBReactorData.UnmappedMassFraction = totalFracWtExcluded;

            return newMBReactorData;
        }
    }
}
