/*
 * Converts molecular-characterization component mass fractions into mass, mole and volume
 * compositions for a set of batch reactors, and holds the helpers around the regression and
 * raw-data steps of that model. The regression helpers turn a list of property names into an
 * inclusion mask against FitData.fitNames. They gather cut data from the assay and pass it, with
 * variables picked by class name, to FitMolAssay's solvers. The raw-data helpers create
 * zero-filled 100 by 50 grids per raw data class and report which segments and class weights those
 * grids can supply. They reduce each grid to a normalized discrete probability per segment and
 * copy probabilities and weights between MolModelDist segments and the assay's profile objects.
 * Segment names key the distribution entries and index strings key the class weight entries in the
 * found and user-selected dictionaries.
 */
using System;
using System.Collections.Generic;                           // Needed to create the lists
using System.Linq;
using BelneLia.TorroRex.Infrastructure;  // Needed for IAfamAssay

// This DLL is the assay manager calculator COM wrapper.  It houses the IAfamCalculateAssay interface
// which will call the individual classes needed to be run by the COM object.
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region IAfamCalculateAssay Members

        // CONVERT MOL CHAR MASSFRAC TO MB REACTOR MASSFRAC, NOT ASSAY MASSFRAC
        public static IMCToMBReactorData ConvertMCToMBReactorData(IAfamAssay assay, out Dictionary<string, string> logMBComponentInfo, out double[] molAssayMassFracTransferred, out double[] molAssayVolumeFracTransferred)
        {
            // The result object comes from the assay's MolChar; its composition fields are filled
            // only at the end, after every normalization below.
            IMCToMBReactorData mbdata = assay.MolChar.CreateMCToMBReactorData();
            double LostMass = 0;                                                // Mass that did not get assigned to one of the reactors
            // Sum of mass handed to reactors, leaving out aromatic non-core entries, which are
            // zeroed; it equals the sum of MBReactorMassFraction before normalization and later
            // divides it.
            double RetainedMassFraction = 0;
            // Sum of volume (mass fraction over standard density) handed to reactors; used later
            // to scale molAssayVolumeFracTransferred.
            double RetainedVolumeFraction = 0;
            string[] MBReactorNames = MolModelToMBReactors.MBRXRName();                                // Get the names of all the reactors
            string[] MBComponentNames = MolModelToMBReactors.SPCCode();
            // The per-reactor arrays and the IsARMSegment and IsCoreOrSidechainSegment flags are
            // all indexed by reactor number, so they need to share this length.
            int totalReactors = MolModelToMBReactors.MBRXRName().Count();       // Total number of input batch reactor streams
            double[] MBReactorMassFraction = new double[totalReactors];         // Initialize array of Batch Reactor Mass Fraction columns
            double[] MBReactorMolFraction = new double[totalReactors];          //                                              Molar Fraction.
            double[] MBReactorVolumeFraction = new double[totalReactors];
            // One entry per molecular class component, each an array of reactor indices; a
            // negative index marks the component as unmapped. The loop indexes it by component, so
            // it needs at least as many entries as MassFrac.
            List<int[]> MBReactorLumpIndex = MolModelToMBReactors.MBReactorLumpIndex();
            bool[] ARCompSegment = MolModelToMBReactors.IsARMSegment();
            bool[] CoreSidechainSegment = MolModelToMBReactors.IsCoreOrSidechainSegment();
            // Left false here, so components with zero or negative mass fraction are skipped
            // entirely and add nothing to any tally, array or log.
            bool ii_MapFirstNonZeroToMBunmapped = false;
            // Per-component arrays that stay zero for components that are skipped or only
            // unmapped; a component with any mapped reactor entry gets its full mass fraction, and
            // mass over density, below.
            molAssayMassFracTransferred = new double[assay.MolChar.MassFrac.Count()];
            molAssayVolumeFracTransferred = new double[assay.MolChar.MassFrac.Count()];
            // When the option is off the dictionary is null, and every write to it below sits
            // behind the same option check.
            if (MolModelOption.PrintMCtoMBReactorArray)                 // Set option to print log data on MC to Reactor map
                logMBComponentInfo = new Dictionary<string, string>();  // Store the component data in a dictionary as a record
            else
                logMBComponentInfo = null;
            // MW and StdDen are indexed by component: mass fraction over MW gives a mole amount
            // and over density a volume, as in the assigned amounts below.
            double[] MW = MolModelSignal.MW();
            double[] Den = MolModelSignal.StdDen();
            for (int MCComp = 0; MCComp < assay.MolChar.MassFrac.Count(); MCComp++)                     // MOLECULAR CLASS
            {
                // Example: entry {2, 5} with mass fraction 0.06 sends 0.03 to reactor 2 and 0.03
                // to reactor 5, since each entry divides by the entry count.
                int[] BatchRxrIndex = MBReactorLumpIndex[MCComp];                                       // Is component in one or more batch reactors?
                foreach (int BRindex in BatchRxrIndex)                              // Loop through all the reactors the component is part of
                {
                    if (assay.MolChar.MassFrac[MCComp] <= 0 && !ii_MapFirstNonZeroToMBunmapped)    // If molecule has no material and no additional molecules need to be added, then skip to the next molecule.
                        continue;
                    // Example: entry {-1} sends the whole mass fraction to LostMass; entry {-1,
                    // -1} adds half twice, so the full fraction is still counted once. Unmapped
                    // mass reaches no reactor array and no transferred array.
                    if (BRindex < 0)                                            // If index is less than zero, then section component is unmapped and evenly split across all the reactors.
                    {
                        int reactorCount = BatchRxrIndex.Count();               // This temp variable is needed because you cannot modify the for loop iterator.
                        double assignedMassFraction = assay.MolChar.MassFrac[MCComp] / reactorCount;    // Divide the molecular class's mass fraction among all reactors.
                        double assignedMoleFraction = assay.MolChar.MassFrac[MCComp] / MW[MCComp] / reactorCount;
                        double assignedVolumeFraction = assay.MolChar.MassFrac[MCComp] / Den[MCComp] / reactorCount;
                        LostMass += assignedMassFraction;                       // Tally how much mass wound up unassigned due to unmapped in the Molecular Model.
                        if (MolModelOption.PrintMCtoMBReactorArray)
                        {
                            string MBComponentDetails;
                            // The first record for a key creates the entry and later records are
                            // appended on a new line, so each key holds one line per contribution.
                            if (!logMBComponentInfo.TryGetValue("UNMAPPED", out MBComponentDetails))
                            {
                                // Eight semicolon-separated fields: component index, mass
                                // fraction, mass over density, mass over MW, number of reactor
                                // entries, then the assigned mass, volume and mole amounts.
                                string MBrecord = MCComp.ToString() + ";" + assay.MolChar.MassFrac[MCComp].ToString() + ";" + (assay.MolChar.MassFrac[MCComp] / Den[MCComp]).ToString() + ";" + (assay.MolChar.MassFrac[MCComp] / MW[MCComp]).ToString() + ";" + BatchRxrIndex.Count().ToString() + ";" + assignedMassFraction.ToString() + ";" + assignedVolumeFraction.ToString() + ";" + assignedMoleFraction.ToString();
                                logMBComponentInfo.Add("UNMAPPED", MBrecord);
                            }
                            else
                            {
                                string MBrecord = MCComp.ToString() + ";" + assay.MolChar.MassFrac[MCComp].ToString() + ";" + (assay.MolChar.MassFrac[MCComp] / Den[MCComp]).ToString() + ";" + (assay.MolChar.MassFrac[MCComp] / MW[MCComp]).ToString() + ";" + BatchRxrIndex.Count().ToString() + ";" + assignedMassFraction.ToString() + ";" + assignedVolumeFraction.ToString() + ";" + assignedMoleFraction.ToString();
                                logMBComponentInfo["UNMAPPED"] = logMBComponentInfo["UNMAPPED"] + Environment.NewLine + MBrecord;
                            }
                        }
                    }
                    else                                                        // If index is zero or greater, then the section component is assigned to one or more batch reactors.
                    {
                        int reactorCount = BatchRxrIndex.Count();               // This temp variable is needed because you cannot modify the for loop iterator.
                        // The count is reduced only while handling an aromatic reactor entry.
                        // Example: entry {3, 7} with aromatic reactor 3 uses count 1 for reactor 3
                        // and count 2 for non-aromatic reactor 7; entry {3} alone keeps count 1.
                        if (ARCompSegment[BRindex] && reactorCount > 1)         //  If m/q range is split between Aromatic and either naphthenic or paraffinic batch reactors, then ignore the aromatic entries, and then divide the remaining b/w others.
                            reactorCount--;
                        double assignedMassFraction = assay.MolChar.MassFrac[MCComp] / reactorCount;    // Divide the molecular class's mass fraction amond all reactors.
                        double assignedMoleFraction = assay.MolChar.MassFrac[MCComp] / MW[MCComp] / reactorCount;
                        double assignedVolumeFraction = assay.MolChar.MassFrac[MCComp] / Den[MCComp] / reactorCount;
                        // For an aromatic entry that is not core or sidechain, mass and volume
                        // become zero but the mole amount is still added, so such reactors carry
                        // only moles, and they are kept out of RetainedMassFraction.
                        if (ARCompSegment[BRindex] && !CoreSidechainSegment[BRindex])       // Core side chains are used for both volume and mass fraction calculations, but they are excluded for mole fraction calculations because adding them would count CONV_CORE twice.  Core sidechains must also appear in other batch reactors and not just the CONV_CORE, so that also needs to keep account.
                        {
                            assignedMassFraction = 0;                           // Aromatics only contribute to mole fraction calculation.
                            assignedVolumeFraction = 0;
                        }
                        else
                        {
                            RetainedMassFraction += assignedMassFraction;       // Tally how much mass gets assigned among the reactors.
                        }
                        // Reactor arrays accumulate across components, so a reactor's total is the
                        // sum over every component mapped to it.
                        MBReactorMassFraction[BRindex] += assignedMassFraction;
                        MBReactorVolumeFraction[BRindex] += assignedVolumeFraction;
                        // Volume is tallied after the zeroing, so aromatic non-core entries add
                        // nothing here either.
                        RetainedVolumeFraction += assignedVolumeFraction;       // Tally how much volume gets assigned among the reactors.
                        MBReactorMolFraction[BRindex] += assignedMoleFraction;
                        // Set to the full component value on every mapped entry, so repeated
                        // entries leave the same value rather than summing.
                        molAssayMassFracTransferred[MCComp] = assay.MolChar.MassFrac[MCComp];
                        molAssayVolumeFracTransferred[MCComp] = assay.MolChar.MassFrac[MCComp] / Den[MCComp];
                        if (MolModelOption.PrintMCtoMBReactorArray)
                        {
                            string MBComponentDetails;

                            // Log records for mapped entries are keyed by reactor name and use the
                            // same eight fields as the unmapped records.
                            if (!logMBComponentInfo.TryGetValue(MBReactorNames[BRindex], out MBComponentDetails))
                            {
                                string MBrecord = MCComp.ToString() + ";" + assay.MolChar.MassFrac[MCComp].ToString() + ";" + (assay.MolChar.MassFrac[MCComp] / Den[MCComp]).ToString() + ";" + (assay.MolChar.MassFrac[MCComp] /MW[MCComp]).ToString() + ";" + BatchRxrIndex.Count().ToString() + ";" + assignedMassFraction.ToString() + ";" + assignedVolumeFraction.ToString() + ";" + assignedMoleFraction.ToString();
                                logMBComponentInfo.Add(MBReactorNames[BRindex], MBrecord);
                            }
                            else
                            {
                                string MBrecord = MCComp.ToString() + ";" + assay.MolChar.MassFrac[MCComp].ToString() + ";" + (assay.MolChar.MassFrac[MCComp] / Den[MCComp]).ToString() + ";" + (assay.MolChar.MassFrac[MCComp] / MW[MCComp]).ToString() + ";" + BatchRxrIndex.Count().ToString() + ";" + assignedMassFraction.ToString() + ";" + assignedVolumeFraction.ToString() + ";" + assignedMoleFraction.ToString();
                                logMBComponentInfo[MBReactorNames[BRindex]] = logMBComponentInfo[MBReactorNames[BRindex]] + Environment.NewLine + MBrecord;
                            }
                        }
                    }
                }
            }
            // LostMass is a fraction and is shown as a percent with three decimals: 0.0025 gives
            // 0.250 in the warning. Below 0.001 no warning is added.
            if (LostMass >= 0.001)
            {
                string warningMessage = "Warning@ " + (LostMass * 100.0).ToString("0.000") + Properties.AFAMMCPropCalculatorResources.Warning_MBwtPercentExcluded;
                // The warning goes on the assay's error list, but the conversion still finishes
                // and returns data.
                assay.AddError(warningMessage);
            }

            // Dividing by the retained total makes the reactor mass fractions sum to 1. Example:
            // retained 0.98 and a reactor holding 0.49 ends at 0.5.
            for (int bR = 0; bR < totalReactors; bR++)
            {
                MBReactorMassFraction[bR] /= RetainedMassFraction;
            }

            double retainedMF = 0;
            double retainedVF = 0;
            double totalMass = 0;
            double totalVol = 0;

            // Each transferred value is scaled by the retained total of its own kind; retainedMF,
            // retainedVF, totalMass and totalVol are running sums kept alongside.
            for (int i = 0; i < molAssayMassFracTransferred.Length; i++)
            {
                retainedMF += molAssayMassFracTransferred[i];
                molAssayMassFracTransferred[i] *= RetainedMassFraction;
                totalMass += molAssayMassFracTransferred[i];
                retainedVF += molAssayVolumeFracTransferred[i];
                molAssayVolumeFracTransferred[i] *= RetainedVolumeFraction;
                totalVol += molAssayVolumeFracTransferred[i];
            }
            // The mole total leaves out core and sidechain reactors, yet the scale is applied to
            // every reactor, so only the non-core reactors sum to 1. Example: non-core moles 0.2
            // and 0.6 give scale 1.25, ending at 0.25 and 0.75, and a core reactor with 0.4 ends
            // at 0.5.
            double retainedMolFrac = 0;
            for (int bR = 0; bR < totalReactors; bR++)
            {
                if (!CoreSidechainSegment[bR])
                    retainedMolFrac += MBReactorMolFraction[bR];
            }
            retainedMolFrac = 1 / retainedMolFrac;                                         // Now that we know how much mass was assigned to the various reactors, divide out to make sure sum total is 1.
            for (int bR = 0; bR < totalReactors; bR++)
                MBReactorMolFraction[bR] *= retainedMolFrac;

            // The volume total covers every reactor, so the volume fractions sum to 1.
            double retainedVolFrac = 0;
            for (int bR = 0; bR < totalReactors; bR++)
                retainedVolFrac += MBReactorVolumeFraction[bR];
            retainedVolFrac = 1 / retainedVolFrac;
            for (int bR = 0; bR < totalReactors; bR++)
                MBReactorVolumeFraction[bR] *=  retainedVolFrac;
            
            // The arrays are stored as references, so mbdata and this method share the same array
            // objects.
            mbdata.NumberOfComponents = totalReactors;
            mbdata.MBComponentName = MBReactorNames;
            mbdata.SPCComponentName = MBComponentNames;
            mbdata.MBMassFractionComposition = MBReactorMassFraction;           // Save the MC2MB Reactor Mass Fraction input composition
            mbdata.MBMolFractionComposition = MBReactorMolFraction;
            mbdata.MBVolumeFractionComposition = MBReactorVolumeFraction;
            mbdata.MBMassFractionTotal = RetainedMassFraction;                  // Save the amount of mass the MC2MB Reactor Mass Fraction totaled.
            mbdata.UnmappedMassFraction = LostMass;                             // Save the amount of mass the MolChar took that the MB calculator does not support
            return mbdata;
        }

        /// <summary>
        /// Keeps only signal strings that split on ':' into more than two parts. Example: "4:9:"
        /// gives three parts and is kept, while "4:" and "4:9" give two and are dropped.
        /// </summary>
        private List<string> RemoveSingleComponentSignals(List<string> AllSignalList)
        {
            List<string> retSignals = new List<string>();
            foreach (string eachString in AllSignalList)
            {
                string[] array = eachString.Split(':');
                int len = array.Count();
                if (len > 2)
                    retSignals.Add(eachString);
            }
            return retSignals;
        }

        /// <summary>
        /// Builds the isomer signal list from three colon-separated index lists, keeping each index
        /// at most once and only when its data quality matches the list's rule.
        /// </summary>
        private List<string> CreateIsomerSignalList(DataQuality[] userSelectedDataQuality,
                                              List<string> AdvancedData,
                                              List<string> PureComponent,
                                              List<string> LumpComponent)
        {
            // Each output string lists kept signal indices, each followed by a colon, such as
            // "3:7:".
            List<string> isomerSignals = new List<string>();
            // Used as a set of indices already claimed, shared by all three input lists, so the
            // first list to keep an index wins: pure components, then lumps, then advanced data.
            Dictionary<int, string> selectedSignals = new Dictionary<int, string>();
            if (PureComponent != null)
            {
                foreach (string pureStr in PureComponent)
                {
                    string[] array = pureStr.Split(':');
                    string atTherateSignal = string.Empty;
                    foreach (string each in array)
                    {
                        // Empty parts come from a trailing or doubled colon and are skipped.
                        if (each == "")
                            continue;
                        else
                        {
                            // Every other part must be an integer string, or Convert.ToInt32
                            // throws, and must be a valid index into userSelectedDataQuality.
                            if (!selectedSignals.ContainsKey(Convert.ToInt32(each)))
                            {
                                // Pure-component signals are kept only when their quality is
                                // AtTheRate; an index not kept here stays unclaimed and a later
                                // list can still keep it.
                                if (userSelectedDataQuality[Convert.ToInt32(each)] == DataQuality.AtTheRate)
                                {
                                    selectedSignals.Add(Convert.ToInt32(each), "");
                                    atTherateSignal = atTherateSignal + each + ":";
                                }
                            }
                        }
                    }
                    // A source string with no kept index adds nothing, so the output can have
                    // fewer strings than the inputs.
                    if (atTherateSignal != string.Empty)
                        isomerSignals.Add(atTherateSignal);
                }
            }
            if (LumpComponent != null)
            {
                foreach (string lumpStr in LumpComponent)
                {
                    string[] array = lumpStr.Split(':');
                    string atTherateSignal = string.Empty;
                    foreach (string each in array)
                    {
                        if (each == "")
                            continue;
                        else
                        {
                            if (!selectedSignals.ContainsKey(Convert.ToInt32(each)))
                            {
                                // Lump signals follow the same AtTheRate rule as pure components.
                                if (userSelectedDataQuality[Convert.ToInt32(each)] == DataQuality.AtTheRate)
                                {
                                    selectedSignals.Add(Convert.ToInt32(each), "");
                                    atTherateSignal = atTherateSignal + each + ":";
                                }
                            }
                        }
                    }
                    if (atTherateSignal != string.Empty)
                        isomerSignals.Add(atTherateSignal);
                }
            }
            if (AdvancedData != null)
            {
                foreach (string advDataStr in AdvancedData)
                {
                    string[] array = advDataStr.Split(':');
                    string atTherateSignal = string.Empty;
                    foreach (string each in array)
                    {
                        if (each == "")
                            continue;
                        else
                        {
                            if (!selectedSignals.ContainsKey(Convert.ToInt32(each)))
                            {
                                // Advanced data follows a different rule: its signals are kept
                                // only when their quality is Available.
                                if (userSelectedDataQuality[Convert.ToInt32(each)] == DataQuality.Available)
                                {
                                    selectedSignals.Add(Convert.ToInt32(each), "");
                                    atTherateSignal = atTherateSignal + each + ":";
                                }
                            }
                        }
                    }
                    if (atTherateSignal != string.Empty)
                        isomerSignals.Add(atTherateSignal);
                }
            }
            return isomerSignals;
        }

        /// <summary>
        /// Runs five single-property regressions in sequence, each pairing property names with the
        /// molecular classes whose variables vary: nickel and vanadium with NI and VO, sulfur with
        /// SN and T, basic nitrogen, neutral nitrogen, and finally yield, density and PNA content
        /// with P, N and A.
        /// </summary>
        private bool RunMCRegressionSteps(IAfamAssay assay, RegressionInfo regInfo, MolModelAssay molAssay, bool[] propIncl, double[] stdDev, MolModelProf molProf)
        {

            bool foundAlterPt = false;
            string[] StringArray = { "NickelByWt", "VanadiumByWt" };
            string[] className = { "NI", "VO" };
            RunMCRegressionForOneProperty(assay, regInfo, molAssay, propIncl, stdDev, StringArray, className);

            string[] StringArray1 = { "SulfurByWt" };
            string[] className1 = { "SN", "T" };
            RunMCRegressionForOneProperty(assay, regInfo, molAssay, propIncl, stdDev, StringArray1, className1);

            string[] StringArray2 = { "BasicNitrogenByWt" };
            string[] className2 = { "Basic Nitrogen" };
            RunMCRegressionForOneProperty(assay, regInfo, molAssay, propIncl, stdDev, StringArray2, className2);

            string[] StringArray3 = { "NitrogenByWt" };
            string[] className3 = { "Neutral Nitrogen" };
            RunMCRegressionForOneProperty(assay, regInfo, molAssay, propIncl, stdDev, StringArray3, className3);

            string[] StringArray4 = { "CutYieldByWt", "CutYieldByVol", "StdLiquidDensity", "AromByVol", "AromByWt", "NaphthenesByVol", "NaphthenesByWt", "ParaffinsByVol", "ParaffinsByWt" };
            string[] className4 = { "P", "N", "A" };
            RunMCRegressionForOneProperty(assay, regInfo, molAssay, propIncl, stdDev, StringArray4, className4);

            return foundAlterPt;
        }

        /// <summary>
        /// Runs one isomer regression over cut yield by weight and volume and standard liquid
        /// density, passing the isomer distributions and final signal arrays and segments through
        /// to the solver.
        /// </summary>
        private bool RunMCRegressionIsomers(IAfamAssay assay, RegressionInfo regInfo, MolModelAssay molAssay, bool[] propIncl, double[] stdDev, MolModelProf molProf, MolModelDist[] isomerDist, List<int[]> FinalSignalArrays, List<int[]> FinalSignalSegments)
        {
            bool foundAlterPt = false;
            string[] StringArray6 = { "CutYieldByWt", "CutYieldByVol", "StdLiquidDensity" };
            RunMCRegressionForIsomers(assay, regInfo, molAssay, propIncl, stdDev, StringArray6, isomerDist, FinalSignalArrays, FinalSignalSegments);
            return foundAlterPt;
        }

        /// <summary>
        /// Builds a fit mask from property names, gathers cut data for it, picks the variables tied
        /// to MCClassName and runs the nonlinear solver, returning the solver's result.
        /// </summary>
        private bool RunMCRegressionForOneProperty(IAfamAssay assay, RegressionInfo regInfo, MolModelAssay molAssay, bool[] propIncl, double[] stdDev, string[] PropertyName, string[] MCClassName)
        {
            List<int> PropertyNumber = new List<int>();
            // Names are matched exactly against FitData.fitNames; a name with no match adds
            // nothing, and a name found twice in fitNames adds both indices.
            for (int i = 0; i < PropertyName.Count(); i++)
            {
                for (int j = 0; j < FitData.fitNames.Count(); j++)
                {
                    if (PropertyName[i] == FitData.fitNames[j])
                        PropertyNumber.Add(j);
                }
            }
            PropertyNumber.Sort();
            // The mask has one slot per propIncl entry and is true only where the property was
            // named and is also included. Example: naming SulfurByWt at fit index k sets slot k
            // true only if propIncl[k] is true.
            bool[] assayfitProperty = new bool[propIncl.Count()];
            for ( int i = 0; i < propIncl.Count(); i++)
            {
                if (PropertyNumber.Contains(i) && propIncl[i])
                    assayfitProperty[i] = true;
                else
                    assayfitProperty[i] = false;
                    
            }
            // Cut data is gathered only for the properties set in the mask.
            List<CutFitData> CutData = GetCutFitDataFromAssay(assay, assayfitProperty);
            AssayFitData assayData = new AssayFitData(molAssay, CutData, stdDev, assay);
            List<VaryData> varyPropertySpecificVariables;

           // Variables to vary are chosen by the class names, and regInfo is passed by reference
           // so this call may update it before the solver uses it.
           GetMolVaryFromAssay(assay, out varyPropertySpecificVariables, ref regInfo, MCClassName); 

            // The solver also receives this wrapper, along with the fit data, the assay and the
            // chosen variables.
            bool foundAlterPt = FitMolAssay.RunNLESolver(assayData, this, assay, varyPropertySpecificVariables, regInfo);
            return foundAlterPt;
        }

        /// <summary>
        /// Same mask and cut data steps as the single-property run, but variables come from the
        /// isomer set and the isomer solver also takes the distributions and signal lists.
        /// </summary>
        private bool RunMCRegressionForIsomers(IAfamAssay assay, RegressionInfo regInfo, MolModelAssay molAssay, bool[] propIncl, double[] stdDev, string[] PropertyName, MolModelDist[] isomerDist, List<int[]> FinalSignalArrays, List<int[]> FinalSignalSegments)
        {
            List<int> PropertyNumber = new List<int>();
            for (int i = 0; i < PropertyName.Count(); i++)
            {
                for (int j = 0; j < FitData.fitNames.Count(); j++)
                {
                    if (PropertyName[i] == FitData.fitNames[j])
                        PropertyNumber.Add(j);
                }
            }
            PropertyNumber.Sort();
            bool[] assayfitProperty = new bool[propIncl.Count()];
            for (int i = 0; i < propIncl.Count(); i++)
            {
                if (PropertyNumber.Contains(i) && propIncl[i])
                    assayfitProperty[i] = true;
                else
                    assayfitProperty[i] = false;
                    
            }
            List<CutFitData> CutData = GetCutFitDataFromAssay(assay, assayfitProperty);
            AssayFitData assayData = new AssayFitData(molAssay, CutData, stdDev, assay);
            List<VaryData> varyPropertySpecificVariables;

            GetIsomerVaryFromAssay(assay, out varyPropertySpecificVariables, ref regInfo);
            bool foundAlterPt = FitMolAssay.RunNLESolverIsomer(assayData, this, assay, varyPropertySpecificVariables, regInfo, isomerDist, FinalSignalArrays, FinalSignalSegments);
            return foundAlterPt;
        }

        /// <summary>
        /// Builds the same mask and fit data as the regression runs but returns the data without
        /// calling a solver.
        /// </summary>
        private AssayFitData GetAssayFitDataByProperty(IAfamAssay assay, MolModelAssay molAssay, bool[] propIncl, double[] stdDev, string[] properties)
        {
            List<int> PropertyNumber = new List<int>();
            for (int i = 0; i < properties.Count(); i++)
            {
                for (int j = 0; j < FitData.fitNames.Count(); j++)
                {
                    if (properties[i] == FitData.fitNames[j])
                        PropertyNumber.Add(j);
                }
            }
            PropertyNumber.Sort();
            bool[] assayfitProperty = new bool[propIncl.Count()];
            for (int i = 0; i < propIncl.Count(); i++)
            {
                if (PropertyNumber.Contains(i) && propIncl[i])
                    assayfitProperty[i] = true;
                else
                    assayfitProperty[i] = false;

            }
            List<CutFitData> cutData1 = GetCutFitDataFromAssay(assay, assayfitProperty);
            AssayFitData assayData = new AssayFitData(molAssay, cutData1, stdDev, assay);
            return assayData;
        }

        /// <summary>
        /// Reduces a 100 by 50 grid to one probability per ring-number bin: columns are read in
        /// groups of three starting at dbeOfAromatic, and each group adds all 100 rows into one
        /// bin.
        /// </summary>
        private double[] ComputeDiscreteDistributionForAromaticNumberClass(double[,] classDistribution, int lowerRange, int upperRange, double[] DiscreteSegmentProbability, int dbeOfAromatic)
        {
            double TotalProbabilityValue = 0.0;
            for (int i = 0; i < DiscreteSegmentProbability.Length; i++)
            {
                // The passed array is cleared and refilled and the same array is returned, so the
                // caller's array holds the result too.
                DiscreteSegmentProbability[i] = 0;
            }
            int startForAromatic = dbeOfAromatic;
            // Example: dbeOfAromatic 4, lowerRange 1, upperRange 3 gives end 10; columns 4 to 6 go
            // to bin 4/3-1 = 0 and columns 7 to 9 to bin 1.
            int endForAromatic = upperRange * 3 - 3 + dbeOfAromatic;
            // With lowerRange 0 every column below dbeOfAromatic goes into bin 0; with
            // dbeOfAromatic 4 and upperRange 3, columns 0 to 3 fill bin 0, 4 to 6 bin 1 and 7 to 9
            // bin 2.
            if (lowerRange < 1)
            {
                for (int i = 0; i < dbeOfAromatic; i++)
                {
                    for (int j = 0; j < 100; j++)
                    {
                        DiscreteSegmentProbability[lowerRange] += classDistribution[j, i];
                    }
                }
            }
            // Integer division maps each group's first column to its bin, so dbeOfAromatic and
            // lowerRange together fix where each group lands; every bin reached must lie within
            // the array.
            for (int i = dbeOfAromatic; i < endForAromatic; i += 3)
            {
                for (int j = 0; j < 100; j++)
                {
                    DiscreteSegmentProbability[i / 3 - lowerRange] += classDistribution[j, i];
                    DiscreteSegmentProbability[i / 3 - lowerRange] += classDistribution[j, i + 1];
                    DiscreteSegmentProbability[i / 3 - lowerRange] += classDistribution[j, i + 2];
                }
            }
            // Normalizing makes the bins sum to 1; if every summed cell is zero, the division
            // leaves NaN in each bin.
            for (int i = 0; i < DiscreteSegmentProbability.Length; i++)
            {
                TotalProbabilityValue += DiscreteSegmentProbability[i];
            }
            for (int i = 0; i < DiscreteSegmentProbability.Length; i++)
            {
                DiscreteSegmentProbability[i] /= TotalProbabilityValue;
            }
            return DiscreteSegmentProbability;
        }

        /// <summary>
        /// Reduces the grid to one probability per ring number from lowerRange to upperRange, where
        /// ring number k collects column k and then column i + k for i starting at dbeOfAromatic in
        /// steps of 3.
        /// </summary>
        private double[] ComputeDiscreteDistributionForNaphthenicClass(double[,] classDistribution, int lowerRange, int upperRange, double[] DiscreteSegmentProbability, int dbeOfAromatic)
        {
            double TotalProbabilityValue = 0.0;
            for (int i = 0; i < DiscreteSegmentProbability.Length; i++)
            {
                DiscreteSegmentProbability[i] = 0;
            }
            int startForAromatic = dbeOfAromatic;
            int endForAromatic = upperRange * 3 - 3 + dbeOfAromatic;

            // Runs once with i = 0 when dbeOfAromatic is positive and not at all when it is zero;
            // it adds columns lowerRange to upperRange straight into their bins.
            for (int i = 0; i < dbeOfAromatic; i += dbeOfAromatic)
                for (int j = 0; j < 100; j++)
                    for (int k = lowerRange; k <= upperRange; k++)
                        DiscreteSegmentProbability[k - lowerRange] += classDistribution[j, i + k];

            // Example: dbeOfAromatic 4, lowerRange 0, upperRange 2: bin 0 gathers columns 0, 4, 7,
            // 10 and so on. Stopping before 50 - upperRange keeps i + k below the grid's 50
            // columns.
            for (int i = dbeOfAromatic; i < 50 - upperRange; i += 3)
                for (int j = 0; j < 100; j++)
                    for (int k = lowerRange; k <= upperRange; k++)
                        DiscreteSegmentProbability[k - lowerRange] += classDistribution[j, i + k];

            // Same normalization to a sum of 1 as the aromatic reduction, with the same NaN
            // outcome when the total is zero.
            for (int i = 0; i < DiscreteSegmentProbability.Length; i++)
                TotalProbabilityValue += DiscreteSegmentProbability[i];

            for (int i = 0; i < DiscreteSegmentProbability.Length; i++)
                DiscreteSegmentProbability[i] /= TotalProbabilityValue;

            return DiscreteSegmentProbability;
        }

        /// <summary>
        /// Reduces the grid to one probability per row from lowerRange to upperRange, each bin the
        /// sum of that row's 50 columns. Example: lowerRange 10 and upperRange 12 fill three bins
        /// from rows 10, 11 and 12; rows must stay within 0 to 99.
        /// </summary>
        private double[] ComputeDiscreteDistributionForCarbonNumberClass(double[,] classDistribution, int lowerRange, int upperRange, double[] DiscreteSegmentProbability)
        {
            double TotalProbabilityValue = 0.0;
            for (int i = 0; i < DiscreteSegmentProbability.Length; i++)
            {
                DiscreteSegmentProbability[i] = 0;
            }
            for (int i = lowerRange; i <= upperRange; i++)
            {
                for (int j = 0; j < 50; j++)
                {
                    DiscreteSegmentProbability[i - lowerRange] += classDistribution[i, j];
                }
            }
            for (int i = 0; i < DiscreteSegmentProbability.Length; i++)
            {
                TotalProbabilityValue += DiscreteSegmentProbability[i];
            }
            // Normalizes the bins to sum to 1, in place in the caller's array.
            for (int i = 0; i < DiscreteSegmentProbability.Length; i++)
            {
                DiscreteSegmentProbability[i] /= TotalProbabilityValue;
            }
            return DiscreteSegmentProbability;
        }

        /// <summary>
        /// Copies each selected segment's computed probabilities onto the matching assay profile
        /// and switches that profile to the discrete type. Profiles are matched by position, so
        /// ListMolDistribution must line up with dists.
        /// </summary>
        private bool SaveRawDataCompositeToDiscreteFunction(List<IAfamAssayMCMolDist> ListMolDistribution, MolModelDist[] dists, ref Dictionary<string, string> advClassesUserSelectedList)
        {
            List<IAfamAssayMCMolDist> ListProf = ListMolDistribution;
            int len = dists.Length;
            bool forceDiscrete = false;
            for (int i = 0; i < len; i++)
            {
                // Only segments whose name is a key in the user-selected list are written; the
                // others keep their profile unchanged.
                if (!advClassesUserSelectedList.ContainsKey(dists[i].name))
                {
                    continue;
                }
                IAfamAssayMCMolDist curProf = ListProf[i];
                DistType curType = (DistType)curProf.FunctionType;
                if (!forceDiscrete)
                {
                    // With forceDiscrete false, as set here, a segment is written only when it has
                    // computed probabilities; the profile then gets the discrete type, the
                    // read-from-file flag and the same probability array.
                    if (dists[i].probRead != null)
                    {
                        curProf.FunctionType = (int)DistType.Discrete;

                        dists[i].dType = (DistType)curProf.FunctionType;
                        curProf.ProfileHasDiscreteProbabilityValues = dists[i].isProbReadFromFile;
                        curProf.DiscreteProfileProbability = dists[i].probRead;
                    }
                }
                else
                {
                    if (curType == DistType.Discrete)
                    {
                        curProf.ProfileHasDiscreteProbabilityValues = dists[i].isProbReadFromFile;
                        curProf.DiscreteProfileProbability = dists[i].probRead;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Writes computed class weights for selected classes: the user-selected list is keyed by
        /// class index as a string, and the weight is looked up by the parameter's name. The
        /// parameter gets a percent and wtProf the fraction; example 0.12 gives 12.0 and 0.12.
        /// </summary>
        private bool SaveRawDataCompositeToByWtPercentFunction(List<IAfamAssayMCParamBase> ListClassWeight, double[] wtProf, ref Dictionary<string, string> advClassesUserSelectedList, ref Dictionary<string,double> computedClassWeightPercents)
        {
            List<IAfamAssayMCParamBase> ListProf = ListClassWeight;
            int len = wtProf.Length;
            for (int i = 0; i < len; i++)
            {
                if (!advClassesUserSelectedList.ContainsKey(i.ToString()))
                {
                    continue;
                }
                else
                {
                    // A selected index whose class name has no computed weight leaves both the
                    // parameter and wtProf unchanged.
                    if (computedClassWeightPercents.ContainsKey(ListClassWeight[i].MCParamName))
                    {
                        ListClassWeight[i].MCParamValue = computedClassWeightPercents[ListClassWeight[i].MCParamName] * 100.0;
                        wtProf[i] = computedClassWeightPercents[ListClassWeight[i].MCParamName];
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copies in the opposite direction from the raw-data save: each profile holding discrete
        /// probabilities is set to the discrete type, and its flag and array are copied onto the
        /// segment at the same position.
        /// </summary>
        private bool SaveToDiscreteFunction(List<IAfamAssayMCMolDist> ListMolDistribution, MolModelDist[] dists)
        {
            List<IAfamAssayMCMolDist> ListProf = ListMolDistribution;
            int len = dists.Length;
            bool forceDiscrete = false;
            for (int i = 0; i < len; i++)
            {
                IAfamAssayMCMolDist curProf = ListProf[i];
                DistType curType = (DistType)curProf.FunctionType;
                if (!forceDiscrete)
                {
                    if (curProf.DiscreteProfileProbability != null)
                    {
                        curProf.FunctionType = (int)DistType.Discrete;
                        dists[i].dType = (DistType)curProf.FunctionType;
                        // The segment's probRead becomes the profile's array object itself, shared
                        // between the two.
                        dists[i].isProbReadFromFile = curProf.ProfileHasDiscreteProbabilityValues;
                        dists[i].probRead = curProf.DiscreteProfileProbability;
                    }
                }
                else
                {
                    if (curType == DistType.Discrete)
                    {
                        dists[i].isProbReadFromFile = curProf.ProfileHasDiscreteProbabilityValues;
                        dists[i].probRead = curProf.DiscreteProfileProbability;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// For each user-selected segment that has a class mapping, a carbon-number or ring mapping
        /// and a grid for that class, reduces the grid into the segment's probabilities and marks
        /// them as read from file.
        /// </summary>
        private bool MapRawDataToMolModelParameters(Dictionary<string, double[,]> computedCompositeDistribution, ref MolModelDist[] dists, ref Dictionary<string, string> advClassesUserSelectedList)
        {
            foreach (MolModelDist eachSegment in dists)
            {
                if (!advClassesUserSelectedList.ContainsKey(eachSegment.name))
                {
                    continue;
                }
                if (SegmentToRawDataClassMapping.ContainsKey(eachSegment.name))
                {
                    string dataClass = SegmentToRawDataClassMapping[eachSegment.name];
                    if (SegmentToRawDataCNDBEMapping.ContainsKey(eachSegment.name))
                    {
                        if (computedCompositeDistribution.ContainsKey(dataClass))
                        {
                            // The mapping string picks the reduction; any other string leaves the
                            // segment unchanged.
                            switch (SegmentToRawDataCNDBEMapping[eachSegment.name])
                            {
                                case "TotalCarbonNumber":
                                    // The carbon number distribution.
                                    eachSegment.probRead = ComputeDiscreteDistributionForCarbonNumberClass(computedCompositeDistribution[dataClass], eachSegment.lRange, eachSegment.uRange, eachSegment.prob);
                                    // probRead is the segment's own prob array, which the
                                    // reduction has just overwritten.
                                    eachSegment.isProbReadFromFile = true;
                                    break;

                                case "AromaticSideRing":
                                    // Ring reductions also need the segment's first aromatic DBE;
                                    // the dictionary indexer throws if the segment name is
                                    // missing.
                                    eachSegment.probRead = ComputeDiscreteDistributionForAromaticNumberClass(computedCompositeDistribution[dataClass], eachSegment.lRange, eachSegment.uRange, eachSegment.prob, DBEofFirstAromaticDictionary[eachSegment.name]);
                                    eachSegment.isProbReadFromFile = true;
                                    break;

                                case "NaphthenicSideRing":
                                    eachSegment.probRead = ComputeDiscreteDistributionForNaphthenicClass(computedCompositeDistribution[dataClass], eachSegment.lRange, eachSegment.uRange, eachSegment.prob, DBEofFirstAromaticDictionary[eachSegment.name]);
                                    eachSegment.isProbReadFromFile = true;
                                    break;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds a label for each class index whose raw class has a computed weight, keyed by the
        /// index as a string. Dictionary.Add throws on a key already present, so the list must not
        /// already hold these indices.
        /// </summary>
        private bool MapRawDataToClassByWtPercentParameters(Dictionary<string, double> computedClassWeightPercents, Dictionary<int, string> MolTypeToRawDataClassMapping, ref Dictionary<string, string> advClassesFoundList)
        {
            foreach (KeyValuePair<int, string> eachOperation in MolTypeToRawDataClassMapping)
            {
                if (computedClassWeightPercents.ContainsKey( eachOperation.Value))
                {
                    advClassesFoundList.Add(eachOperation.Key.ToString(), eachOperation.Value + " Wt %");
                }
            }
            return true;
        }

        /// <summary>
        /// Lists, under each segment name, a label for every segment that
        /// MapRawDataToMolModelParameters could fill, using the same three checks but without the
        /// user-selected filter.
        /// </summary>
        private bool IdentifyRawDataToMolModelParameters(Dictionary<string, double[,]> computedCompositeDistribution, ref MolModelDist[] dists, ref Dictionary<string, string> advClassesFoundList)
        {
            foreach (MolModelDist eachSegment in dists)
            {
                if (SegmentToRawDataClassMapping.ContainsKey(eachSegment.name))
                {
                    string dataClass = SegmentToRawDataClassMapping[eachSegment.name];
                    if (SegmentToRawDataCNDBEMapping.ContainsKey(eachSegment.name))
                    {
                        if (computedCompositeDistribution.ContainsKey(dataClass))
                        {
                            switch (SegmentToRawDataCNDBEMapping[eachSegment.name])
                            {
                                case "TotalCarbonNumber":
                                    // The carbon number distribution.
                                    advClassesFoundList.Add(eachSegment.name, SegmentToRawDataClassMapping[eachSegment.name] + " Total Carbon Number");
                                    break;

                                case "AromaticSideRing":
                                    advClassesFoundList.Add(eachSegment.name, SegmentToRawDataClassMapping[eachSegment.name] + " Aromatic Side Ring");
                                    break;

                                case "NaphthenicSideRing":
                                    advClassesFoundList.Add(eachSegment.name, SegmentToRawDataClassMapping[eachSegment.name] + " Naphthenic Side Ring");
                                    break;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds an index-keyed label for each class with a computed weight, in the same way as
        /// MapRawDataToClassByWtPercentParameters.
        /// </summary>
        private bool IdentifyRawDataToClassByWtPercentParameters(Dictionary<string, double> computedClassWeightPercents, Dictionary<int, string> MolTypeToRawDataClassMapping, ref Dictionary<string, string> advClassesFoundList)
        {
            foreach (KeyValuePair<int, string> eachOperation in MolTypeToRawDataClassMapping)
            {
                if (computedClassWeightPercents.ContainsKey(eachOperation.Value))
                {
                    advClassesFoundList.Add(eachOperation.Key.ToString(), eachOperation.Value + " Wt %");
                }
            }
            return true;
        }


        /// <summary>
        /// Prepares, from the assay's advanced data grouped by cut, an empty grid for each mass
        /// class name and a zero weight for each signal class, and reports whether any grid was
        /// created.
        /// </summary>
        private bool IdentifyFTICRInput(IAfamAssay assay, out Dictionary<string, double[,]> computedCompositeDistribution, out Dictionary<string, double> computedClassWeightPercents)
        {
            computedCompositeDistribution = new Dictionary<string, double[,]>();
            computedClassWeightPercents = new Dictionary<string, double>();
            IAfamPropertiesForCutsTable PropertiesForCutsTable = assay.MergedRawData;
            // Advanced data is regrouped by cut before scanning; an empty result ends the method
            // with both dictionaries empty and a false return.
            List<IAfamAssayMCAdvData> AdvDataByCut = OrganizeRawAdvDataByCut(assay);
            if (AdvDataByCut.Count() == 0)
                return false;
            int eachCut = 0;
            for (eachCut = 0; eachCut < AdvDataByCut.Count; eachCut++)
            {
                // Cuts without cut info are skipped, so their classes are not registered.
                if (AdvDataByCut[eachCut].CutInfo == null)
                {
                    continue;
                }
                double LowTemp = AdvDataByCut[eachCut].CutInfo.LowerTemperature.ValueSI;
                double HighTemp = AdvDataByCut[eachCut].CutInfo.UpperTemperature.ValueSI;

                #region Identify composite distribution for each raw data classes

                // Classes are gathered from APPI, negative ESI and positive ESI in turn; a name
                // already seen in any source or cut keeps its first grid.
                foreach (var eachClass in AdvDataByCut[eachCut].APPI.MassClassDictionary)
                {
                    if (computedCompositeDistribution.ContainsKey(eachClass.Key))
                        continue;
                    else
                    {
                        // Grids start zero-filled, with a first index from 0 to 99 and a second
                        // from 0 to 49, the ranges the reduction methods read.
                        double[,] profileDistribution = new double[100, 50];
                        computedCompositeDistribution.Add(eachClass.Key, profileDistribution);
                    }
                }

                foreach (var eachClass in AdvDataByCut[eachCut].ESINeg.MassClassDictionary)
                {
                    if (computedCompositeDistribution.ContainsKey(eachClass.Key))
                        continue;
                    else
                    {
                        double[,] profileDistribution = new double[100, 50];
                        computedCompositeDistribution.Add(eachClass.Key, profileDistribution);
                    }
                }
                foreach (var eachClass in AdvDataByCut[eachCut].ESIPos.MassClassDictionary)
                {
                    if (computedCompositeDistribution.ContainsKey(eachClass.Key))
                        continue;
                    else
                    {
                        double[,] profileDistribution = new double[100, 50];
                        computedCompositeDistribution.Add(eachClass.Key, profileDistribution);
                    }
                }

                #endregion Identify composite distribution for each raw data classes

                #region Identify the class weight percent read from input

                foreach (var eachClass in AdvDataByCut[eachCut].APPI.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(eachClass.Key))
                        continue;
                    else
                    {
                        // Weights are registered only from a cut whose lower and upper
                        // temperatures equal IBP and FBP exactly; other cuts add no weights, and
                        // values start at 0.0.
                        if ((LowTemp == IBP) && (HighTemp == FBP))
                        {
                            double value = 0.0;
                            computedClassWeightPercents.Add(eachClass.Key, value);
                        }
                    }
                }
                foreach (var eachClass in AdvDataByCut[eachCut].ESINeg.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(eachClass.Key))
                        continue;
                    else
                    {
                        if ((LowTemp == IBP) && (HighTemp == FBP))
                        {
                            double value = 0.0;
                            computedClassWeightPercents.Add(eachClass.Key, value);
                        }
                    }
                }
                foreach (var eachClass in AdvDataByCut[eachCut].ESIPos.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(eachClass.Key))
                        continue;
                    else
                    {
                        if ((LowTemp == IBP) && (HighTemp == FBP))
                        {
                            double value = 0.0;
                            computedClassWeightPercents.Add(eachClass.Key, value);
                        }
                    }
                }

                #endregion Identify the class weight percent read from input
            }
            // The return depends only on grids, so a run that registered weights but no mass
            // classes still returns false.
            if (computedCompositeDistribution.Count > 0)
                return true;
            else
                return false;
        }
        #endregion
    }
}
