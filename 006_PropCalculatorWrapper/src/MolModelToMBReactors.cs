/*
 * Loads a CSV table of MB reactor rows into static arrays and lookup dictionaries, then maps each
 * MolModel component onto indices of those rows. The rows carry names, codes, closest-component
 * lists, carbon/heteroatom/ring counts and pure or segment flags. LoadMolModelToMBReactorMapCSV
 * must run first, and it does not reload a version it already loaded. The pure and lump mappings
 * look up component IDs, the structure mapping adds exact matches on counts, and the ARM segment
 * mapping splits carbon between a core row and side-chain rows for entries still unmapped. All
 * state is static and shared, so each load replaces the tables for every caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Static holder of the loaded MB reactor table. Every array is indexed by row position in the
    /// CSV, so the same index i refers to one MB reactor row across all of them.
    /// </summary>
    class MolModelToMBReactors
    {
        /// <summary>
        /// Upper-cased reactor names, one per data row. Null until a load succeeds, and the mapping
        /// methods read its Length, so they need a prior load.
        /// </summary>
        public static string[] MBRXRName1 { get; set; } = null;
        public static string[] SPCCode1 { get; set; } = null;
        /// <summary>
        /// One string per row holding that row's closest-component IDs, each followed by ';'. Empty
        /// cells keep their ';', and the string is empty when no CLOSEST column exists.
        /// </summary>
        public static string[] ClosestComp { get; set; } = null;
        /// <summary>
        /// Maps a closest-component ID to every non-pure, non-ARM-segment row listing it, in
        /// ascending row order. Rebuilt from scratch on each load.
        /// </summary>
        public static Dictionary<string, List<int>> ClosestCompDict { get; set; } = new Dictionary<string, List<int>>();
        public static string[] PureComp { get; set; } = null;
        /// <summary>
        /// Maps a component ID to the first row flagged IsIM that lists it among its closest
        /// components.
        /// </summary>
        public static Dictionary<string, int> PureCompDict { get; set; } = new Dictionary<string, int>();
        public static int[] NumCarbon { get; set; } = null;
        public static int[] NitrogenCount1 { get; set; } = null;
        public static int[] SulfurCount1 { get; set; } = null;
        public static int[] OxygenCount1 { get; set; } = null;
        public static int[] MoleculeDBE { get; set; } = null;
        public static int[] AromaticRings1 { get; set; } = null;
        public static int[] NaphthenicRings1 { get; set; } = null;
        /// <summary>
        /// Last mapping produced by CreateMBReactorStructureMapping or
        /// CreateMBReactorARMSegmentMapping, whichever ran later.
        /// </summary>
        public static List<int[]> MbReactorLumpIndex { get; set; } = null;
        /// <summary>
        /// True where the row's IsIM column truncates to exactly 1. The mapping code treats these
        /// rows as pure components.
        /// </summary>
        public static bool[] IsIM { get; set; } = null;
        /// <summary>
        /// True for rows whose core/segment flag is 2 or 3. Used together with IsCoreOrSidechain,
        /// which is true only for flag 2.
        /// </summary>
        public static bool[] IsARMSegmentSpecies { get; set; } = null;
        public static bool[] IsCoreOrSidechain { get; set; } = null;

        /// <summary>
        /// Version of the table currently in memory. An empty string means nothing has loaded
        /// successfully yet.
        /// </summary>
        private static string LoadedMolModelToMBReactorVersion = "";
        private static string DefaultMolModelToMBReactorVersion = "V12.0.0.0";
        /// <summary>
        /// Returns one entry per MolModelSignal.Comp() ID, in the same order, holding the
        /// pure-component row from PureCompDict or -1. Keys were upper-cased at load and the
        /// dictionary compares exactly, so an ID that differs only in case gives -1.
        /// </summary>
        public static int[] CreateMBReactorPureComponentMapping()
        {
            Dictionary<string, int> MBRXRList = PureCompList();
            string[] MolModelCompID = MolModelSignal.Comp();
            int[] MBPureComponentIndex = new int[MolModelCompID.Length];

            for (int i = 0; i < MolModelCompID.Length; i++)
            {
                MBPureComponentIndex[i] = MBRXRList.ContainsKey(MolModelCompID[i])
                    ? MBRXRList[MolModelCompID[i]]
                    : -1;
            }

            return MBPureComponentIndex;
        }

        /// <summary>
        /// Returns one list per MolModelSignal.Comp() ID, in the same order. Each list has at least
        /// one element: the closest-component rows from ClosestCompDict, or a single -1 when the ID
        /// is unknown or on the exclusion list.
        /// </summary>
        public static List<List<int>> CreateMBReactorLumpComponentMapping()
        {
            Dictionary<string, List<int>> MBRXRList = ClosestCompList();
            string[] MolModelCompID = MolModelSignal.Comp();
            Dictionary<string, string> compIDExcludedFromMolModelGenDictionary = MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary;
            List<List<int>> MBClosestLumpComponentIndex = new List<List<int>>();


            for (int i = 0; i < MolModelCompID.Length; i++)
            {
                if (MBRXRList.ContainsKey(MolModelCompID[i]))
                {
                    // Excluded IDs get the -1 placeholder even when the table lists them.
                    if (!(compIDExcludedFromMolModelGenDictionary.TryGetValue(MolModelCompID[i], out _)))
                    {
                        // Adds the dictionary's own List instance, not a copy, so later changes to
                        // either one show in both.
                        MBClosestLumpComponentIndex.Add(MBRXRList[MolModelCompID[i]]);
                    }
                    else
                    {
                        List<int> returnList = new List<int>();
                        returnList.Add(-1);
                        MBClosestLumpComponentIndex.Add(returnList);
                    }

                }
                else
                {
                    List<int> returnList = new List<int>();
                    returnList.Add(-1);
                    MBClosestLumpComponentIndex.Add(returnList);
                }


            }

            return MBClosestLumpComponentIndex;

        }

        /// <summary>
        /// Builds the final per-component row lists, in MolModelSignal.Comp() order. Both arguments
        /// must come from the two mapping methods above for the same load, so their positions line
        /// up. A pure match wins outright. For an exact structure match, positive closest-component
        /// rows replace the structural rows when any exist. Otherwise the closest-component list is
        /// copied, and -1 remains when nothing matches. The result is also stored in
        /// MbReactorLumpIndex.
        /// </summary>
        public static List<int[]> CreateMBReactorStructureMapping(int[] MBPureComponentIndex, List<List<int>> MBClosestLumpComponentIndex)
        {
            string[] MBRXRName = MBRXRName1;
            
            Dictionary<string, List<int>> MBRXRList = ClosestCompList();
            // Map from MC segment to closest MB
            Dictionary<int, int> compsAlreadyMapped = new Dictionary<int, int>();

            int[] carbon = CarbonNumber();
            int[] dbe = DBE();
            int[] aromaticRings = AromaticRings();
            int[] naphthenicRings = NaphthenicRings();
            int[] nitrogenCount = NitrogenCount();
            int[] oxygenCount = OxygenCount();
            int[] sulfurCount = SulfurCount();
            bool[] isPureComponent = IsPureComponent();
            bool[] IsIMorARMSegment = IsARMSegment();

            // Key is (carbon, DBE, aromatic rings, naphthenic rings, N, O, S). The value lists
            // every row with those counts, in ascending row order.
            var segmentProperties = new Dictionary<Tuple<int, int, int, int, int, int, int>, int[]>();

            for (int i = 0; i < MBRXRName.Length; i++)
            {
                // Pure rows and ARM segment rows never take part in structural matching.
                if (isPureComponent[i] || IsIMorARMSegment[i])
                {
                    // The following statement is to ensure that pure components are not considered for mapping
                    continue;
                }

                var key = new Tuple<int, int, int, int, int, int, int>(
                        carbon[i],
                        dbe[i],
                        aromaticRings[i],
                        naphthenicRings[i],
                        nitrogenCount[i],
                        oxygenCount[i],
                        sulfurCount[i]);

                // On a miss TryGetValue sets arr to null, so the new one-element array is always
                // created here.
                if (!segmentProperties.TryGetValue(key, out int[] arr))
                {
                    if (arr == null) arr = new int[1];
                    
                    arr[0] = i;
                    segmentProperties.Add(key, arr);
                }
                else
                {
                    // Grows the array by one and appends i, so a key shared by rows 4 and 9 ends
                    // as {4, 9}.
                    int[] vals = new int[arr.Length+1];
                    for (int j = 0; j < vals.Length - 1; j++)
                        vals[j] = arr[j];
                    vals[vals.Length - 1] = i;
                    segmentProperties[key] = vals;
                }
            }

            string[] ActCompID = MolModelSignal.Comp();
            List<int[]> Mapping = new List<int[]>(ActCompID.Length);

            int[] MCNCarbon = MolModelSignal.NumCarbon();
            int[] MCNDBE = MolModelSignal.MoleculeDBE();
            int[] MCNAr = MolModelSignal.AromaticRings();
            int[] MCNNaph = MolModelSignal.NaphthenicRings();
            int[] MCNNitrogen = MolModelSignal.NitrogenCount();
            int[] MCNOxygen = MolModelSignal.OxygenCount();
            int[] MCNSulfur = MolModelSignal.SulfurCount();

            Dictionary<string, string> compIDExcludedFromMolModelGenDictionary = MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary;

            for (int i = 0; i < ActCompID.Length; i++)
            {
                // Excluded components are mapped to -1 before any other check.
                if (compIDExcludedFromMolModelGenDictionary.TryGetValue(ActCompID[i], out _))
                {
                    Mapping.Add(new int[1] { -1 });
                    continue;
                }

                var MCsegment = new Tuple<int, int, int, int, int, int, int>(
                    MCNCarbon[i],
                    MCNDBE[i],
                    MCNAr[i],
                    MCNNaph[i],
                    MCNNitrogen[i],
                    MCNOxygen[i],
                    MCNSulfur[i]);

                // A pure-component match takes priority over every structural or closest-component
                // match.
                if (MBPureComponentIndex[i] >= 0)
                {
                    Mapping.Add(new int[1] { MBPureComponentIndex[i] });
                }
                else if (segmentProperties.TryGetValue(MCsegment, out int[] matchingMBindexList))
                {
                    // segmentProperties has the exact same segment as the element of MolModelIndex
                    if (MBClosestLumpComponentIndex[i].Count > 0)
                    {
                        List<int> combinedLists = new List<int>();
                        int[] element = new int[MBClosestLumpComponentIndex[i].Count];
                        for (int j = 0; j < MBClosestLumpComponentIndex[i].Count; j++)
                        {
                            element[j] = MBClosestLumpComponentIndex[i][j];
                            // Only indices above zero count as mappings, which filters out the -1
                            // placeholder and also drops row 0.
                            if (element[j] > 0 ) 
                            {
                                combinedLists.Add(element[j]);
                                if (!compsAlreadyMapped.TryGetValue(i, out _))
                                {
                                    compsAlreadyMapped.Add(i, element[j]);
                                }
                            }
                        }

                        // Structural rows are appended only when no positive closest-component row
                        // was recorded for i. For example, closest {-1} with structural matches
                        // {12, 40} gives {12, 40}, while closest {5, 7} with the same matches
                        // gives {5, 7}.
                        if ((matchingMBindexList.Length != 0) && element.Length != 0)
                        {
                            // Don't map the ARM ingredients if already mapped to pure/mixture components
                            for (int j = 0; j < matchingMBindexList.Length; j++)
                            {
                                if (!compsAlreadyMapped.TryGetValue(i, out _))
                                {
                                    // Mapping does not already exist
                                    combinedLists.Add(matchingMBindexList[j]);
                                }
                            }
                        }

                        int[] addTemp = new int[combinedLists.Count];
                        for (int j = 0; j < combinedLists.Count; j++)
                        {
                            addTemp[j] = combinedLists[j];
                        }

                        Mapping.Add(addTemp);

                    }
                    else
                    {
                        // Adds the dictionary's array itself rather than a copy.
                        Mapping.Add(matchingMBindexList);
                    }
                }
                else if (MBClosestLumpComponentIndex[i].Count > 0)
                {
                    // No exact structure match, so the closest-component list is copied as is,
                    // which may be the single -1 placeholder.
                    int[] matchingMBindexList1 = new int[MBClosestLumpComponentIndex[i].Count];
                    for (int j = 0; j < MBClosestLumpComponentIndex[i].Count; j++)
                    {
                        matchingMBindexList1[j] = MBClosestLumpComponentIndex[i][j];
                    }

                    Mapping.Add(matchingMBindexList1);
                }
                else
                {
                    // Pass -1 if no matching index
                    Mapping.Add(new int[1] { -1 });
                }
            };

            MbReactorLumpIndex = Mapping;
            return Mapping;
        }

        /// <summary>
        /// Refines a mapping from CreateMBReactorStructureMapping. Only single-entry -1 mappings of
        /// non-excluded components are reworked, and every other entry is passed through unchanged.
        /// A component matches when a core row shares its DBE and N/O/S counts and some non-core
        /// ARM row has exactly the leftover carbon count. The input must be parallel to
        /// MolModelSignal.Comp(), and each entry needs at least one element because element [0] is
        /// read. The result replaces MbReactorLumpIndex.
        /// </summary>
        public static List<int[]> CreateMBReactorARMSegmentMapping(List<int[]> UnsegmentedMCtoMBMap)
        {
            string[] MBRXRName = MBRXRName1;
            Dictionary<string, List<int>> MBRXRList = ClosestCompList();
            // Map from MC segment to closest MB
            Dictionary<int, int> compsAlreadyMapped = new Dictionary<int, int>();

            int[] carbon = CarbonNumber();
            int[] dbe = DBE();
            int[] nitrogenCount = NitrogenCount();
            int[] oxygenCount = OxygenCount();
            int[] sulfurCount = SulfurCount();
            bool[] isARMSegment = IsARMSegment();
            bool[] IsCoreOrSidechaintempo= IsCoreOrSidechainSegment();

            // Core/sidechain rows keyed by (DBE, N, O, S), listing every matching row in ascending
            // order.
            var segmentProperties = new Dictionary<Tuple<int, int, int, int>, int[]>();
            // Carbon count per core key. A later row with the same key overwrites the earlier
            // value, so the last such row's carbon is used.
            var segmentCNArray = new Dictionary<Tuple<int,int,int,int>,int>();
            // Non-core ARM segment rows (flag 3) grouped by carbon count.
            var MolModelIndex = new Dictionary<int, int[]>();

            for (int i = 0; i < MBRXRName.Length; i++)
            {
                if (!isARMSegment[i])
                {
                    continue;
                }

                // Flag-2 rows go into the core lookup only, then skip the carbon index.
                if (IsCoreOrSidechaintempo[i])
                {

                    var key = new Tuple<int, int, int, int>(
                        dbe[i],
                        nitrogenCount[i],
                        oxygenCount[i],
                        sulfurCount[i]);

                    if (!segmentProperties.TryGetValue(key, out int[] arr))
                    {
                        if (arr == null) arr = new int[1];

                        arr[0] = i;
                        segmentProperties.Add(key, arr);
                    }
                    else
                    {
                        int[] vals = new int[arr.Length+1];
                        for (int j = 0; j < arr.Length; j++)
                            vals[j] = arr[j];
                        vals[vals.Length - 1] = i;
                        segmentProperties[key] = vals;
                    }

                    if (!segmentCNArray.TryGetValue(key, out int val))
                    {
                        val = carbon[i];
                        segmentCNArray.Add(key, val);
                    }
                    else
                    {
                        val = carbon[i];
                        segmentCNArray[key] = val;
                    }

                    continue;
                }

                int valCarbon = carbon[i];

                if (!MolModelIndex.TryGetValue(valCarbon, out int[] arrMocl))
                {
                    if (arrMocl == null) arrMocl = new int[1];

                    arrMocl[0] = i;
                    MolModelIndex.Add(valCarbon, arrMocl);
                }
                else
                {
                    int[] vals = new int[arrMocl.Length+1];
                    for (int j = 0; j < arrMocl.Length; j++)
                        vals[j] = arrMocl[j];
                    vals[vals.Length - 1] = i;
                    MolModelIndex[valCarbon] = vals;
                }
            }

            string[] ActCompID = MolModelSignal.Comp();
            List<int[]> Mapping = new List<int[]>(ActCompID.Length);

            int[] MCNCarbon = MolModelSignal.NumCarbon();
            int[] MCNDBE = MolModelSignal.MoleculeDBE();
            int[] MCNNitrogen = MolModelSignal.NitrogenCount();
            int[] MCNOxygen = MolModelSignal.OxygenCount();
            int[] MCNSulfur = MolModelSignal.SulfurCount();

            Dictionary<string, string> compIDExcludedFromMolModelGenDictionary = MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary;

            // Entries with several rows, or with one real row, already have a mapping and are
            // kept.
            for (int i = 0; i < UnsegmentedMCtoMBMap.Count; i++)
            {
                if (UnsegmentedMCtoMBMap[i].Length > 1)
                {
                    Mapping.Add(UnsegmentedMCtoMBMap[i]);
                    continue;
                }

                if (UnsegmentedMCtoMBMap[i][0] != -1)
                {
                    // Only submit mappings for those that haven't been mapped to an MBReactor component
                    // providing a mapping for all non-PseudoComp Molecular species
                    Mapping.Add(UnsegmentedMCtoMBMap[i]);
                    continue;
                }
                
                if (compIDExcludedFromMolModelGenDictionary.TryGetValue(ActCompID[i], out _))
                {
                    Mapping.Add(UnsegmentedMCtoMBMap[i]);
                    continue;
                }

                var MCsegment = new Tuple<int, int, int, int>(
                    MCNDBE[i],
                    MCNNitrogen[i],
                    MCNOxygen[i],
                    MCNSulfur[i]);

                if (segmentProperties.TryGetValue(MCsegment, out int[] matchingMBindexListCoreORSideChain))
                {
                    if (segmentCNArray.TryGetValue(MCsegment, out int matchCNofCoreOrSideChainStructure))
                    {
                        // Carbon left over after removing the core. For example, a component with
                        // 20 carbons matching a core key recorded at 14 carbons leaves 6, which is
                        // then looked up among the side-chain rows.
                        int ValtempMW = MCNCarbon[i] - matchCNofCoreOrSideChainStructure;
                        // A core larger than the whole component cannot fit, so the unsegmented
                        // entry is kept.
                        if (ValtempMW < 0)
                        {
                            Mapping.Add(UnsegmentedMCtoMBMap[i]);
                            continue;
                        }

                        if (MolModelIndex.TryGetValue(ValtempMW , out int[] MBStructure))
                        {
                            // Combines all core rows for the key, followed by all side-chain rows
                            // with the leftover carbon. With core row 300 and side rows 410 and
                            // 411 the entry becomes {300, 410, 411}.
                            List<int> temp = new List<int>();
                            if (matchingMBindexListCoreORSideChain.Length != 0)
                            {
                                for (int j = 0; j < matchingMBindexListCoreORSideChain.Length; j++)
                                {
                                
                                        temp.Add(matchingMBindexListCoreORSideChain[j]);

                                }
                            }

                            if (MBStructure.Length != 0)
                            {
                                for (int j = 0; j < MBStructure.Length; j++)
                                {
                                    temp.Add(MBStructure[j]);
                                }
                            }

                            int[] addTemp = new int[temp.Count];
                            for (int j = 0; j < temp.Count; j++)
                            {
                                addTemp[j] = temp[j];
                            }

                            Mapping.Add(addTemp);
                            continue;
                        }
                    }
                }

                // Reached when there is no core key, no recorded carbon or no side-chain row with
                // the leftover carbon. The input entry is kept.
                Mapping.Add(UnsegmentedMCtoMBMap[i]);
            };

            MbReactorLumpIndex = Mapping;
            return Mapping;
        }

        /// <summary>
        /// Loads the named table version, or the default file when the name is empty and nothing is
        /// loaded yet. It returns early when the requested version is already loaded, or when the
        /// name is empty but some version is loaded. A missing file only writes a trace message,
        /// and the loaded version stays unchanged so a later call can retry.
        /// </summary>
        public static void LoadMolModelToMBReactorMapCSV(string assayVersion)
        {
            Stream MBRXRValuesCSV;

            if (assayVersion == "" && LoadedMolModelToMBReactorVersion == "")
            {
                MBRXRValuesCSV = MolModelZip.OpenFile("MolModelToMBMap.csv");
                assayVersion = DefaultMolModelToMBReactorVersion;

            }
            else if (assayVersion == LoadedMolModelToMBReactorVersion)
            {
                return;
            }
            else if (assayVersion == "" && LoadedMolModelToMBReactorVersion != "")
            {
                return;
            }
            else
            {
                MBRXRValuesCSV = MolModelZip.OpenFile("MolModelToMBMap.csv", assayVersion);
            }

            if (MBRXRValuesCSV == null)
            {
                Trace.WriteLine("Unable to find MolModelToMBMap.csv in MolecularBased.zip");
                return;
            }

            int col_MBRXRName = -1;
            int col_SPCCode = -1;
            int startclosestcompcol = -1;
            int endclosestcompcol = -1;
            int col_NumCarbon = -1;
            int col_NitrogenCount = -1;
            int col_SulfurCount = -1;
            int col_OxygenCount = -1;
            int col_DBE = -1;
            int col_AromaticRings = -1;
            int col_NaphthenicRings = -1;
            int col_IsIM = -1;
            int col_PS_isCoreORSidechainMB = -1;

            int max_col_idx = -1;

            // Only an initial capacity; the lists grow past it if the file has more rows.
            int numvalues = 2800; // number of pseudo-components
            List<string> MBRXRName = new List<string>(numvalues);
            List<string> SPCCode = new List<string>(numvalues);
            List<string> closestCompList = new List<string>(numvalues);
            List<int> numCarbonList = new List<int>(numvalues);
            List<int> NitrogenCount = new List<int>(numvalues);
            List<int> SulfurCount = new List<int>(numvalues);
            List<int> OxygenCount = new List<int>(numvalues);
            List<int> DBE = new List<int>(numvalues);
            List<int> MBRXRAromaticRings = new List<int>(numvalues);
            List<int> MBRXRNaphthenicRings = new List<int>(numvalues);
            List<bool> isIMList = new List<bool>(numvalues);

            List<bool> IsARMSegMB = new List<bool>(numvalues);
            List<bool> IsCoreMB = new List<bool>(numvalues);

            CultureInfo inv = CultureInfo.InvariantCulture;
            using (var mbcsv = new CsvFileReader(MBRXRValuesCSV))
            {
                CsvRow row = new CsvRow();

                while (mbcsv.ReadRow(row))
                {
                    // Blank lines and rows with an empty first cell are skipped everywhere,
                    // including before the header.
                    if (row.Count < 1 ||
                        row[0] == "")
                        continue;

                    string headertest = row[0].ToUpperInvariant();

                    // The header row is recognised by its first cell. Data rows are read only
                    // after it has set col_MBRXRName, so any rows before it are ignored.
                    if (headertest == "MBRXRNAME")
                    {
                        // Find the column for each type of property we're interested in
                        for (int i = 0; i < row.Count; i++)
                        {
                            headertest = row[i].ToUpperInvariant();
                            if (headertest.StartsWith("MBRXRNAME"))
                                col_MBRXRName = i;
                            else if (headertest.StartsWith("SPCCODE"))
                                col_SPCCode = i;
                            else if (headertest.StartsWith("CLOSEST"))
                            {
                                // Consecutive CLOSEST columns are treated as one range. The first
                                // sets both ends and each later one moves the end forward.
                                if (startclosestcompcol < 1)
                                {
                                    startclosestcompcol = i;
                                    endclosestcompcol = i;
                                }
                                else
                                {
                                    endclosestcompcol = i;
                                }
                            }
                            else if (headertest.Equals("CN#"))
                                col_NumCarbon = i;
                            else if (headertest.StartsWith("N#"))
                                col_NitrogenCount = i;
                            else if (headertest.StartsWith("S#"))
                                col_SulfurCount = i;
                            else if (headertest.StartsWith("O#"))
                                col_OxygenCount = i;
                            else if (headertest.StartsWith("DBE"))
                                col_DBE = i;
                            else if (headertest.StartsWith("ARING#"))
                                col_AromaticRings = i;
                            else if (headertest.StartsWith("NRING#"))
                                col_NaphthenicRings = i;
                            else if (headertest.StartsWith("ISIM"))
                                col_IsIM = i;
                            else if (headertest.StartsWith("ISATTRIBUTECOREORSEGMENT"))
                                col_PS_isCoreORSidechainMB = i;
                        }
                        // Only the naphthenic-ring column index sets the padding width for data
                        // rows.
                        max_col_idx = Math.Max(max_col_idx, col_NaphthenicRings);
                    }
                    else if (col_MBRXRName >= 0)
                    {
                        // Pads short rows with empty cells up to that width, and the empty cells
                        // are then read as 0 or "".
                        while (row.Count <= max_col_idx)
                            row.Add("");

                        string valTempCompName = string.IsNullOrEmpty(row[col_MBRXRName]) ? "" : row[col_MBRXRName].ToUpperInvariant();
                        MBRXRName.Add(valTempCompName);
                        string valtempSPCCode = string.IsNullOrEmpty(row[col_SPCCode]) ? "" : row[col_SPCCode];
                        SPCCode.Add(valtempSPCCode);
                        string valtempClosestComp = string.Empty;
                        // Joins the CLOSEST range with ';' after each cell. Cells "a", "", "b"
                        // give "A;;B;". The i >= 0 test leaves the string empty when no CLOSEST
                        // header was found.
                        for (int i = startclosestcompcol; i >= 0 && i <= endclosestcompcol; i++)
                        {
                            valtempClosestComp += string.IsNullOrEmpty(row[i]) ? ";" : (row[i].ToUpperInvariant() + ";");
                        }
                        closestCompList.Add(valtempClosestComp);
                        // Counts are parsed as invariant-culture doubles and truncated toward
                        // zero, so "3.7" becomes 3. Empty cells give 0, and non-numeric text makes
                        // double.Parse throw.
                        int valInt = string.IsNullOrEmpty(row[col_NumCarbon]) ? 0 : (int)double.Parse(row[col_NumCarbon], inv);
                        numCarbonList.Add(valInt);
                        valInt = string.IsNullOrEmpty(row[col_NitrogenCount]) ? 0 : (int)double.Parse(row[col_NitrogenCount], inv);
                        NitrogenCount.Add(valInt);
                        valInt = string.IsNullOrEmpty(row[col_SulfurCount]) ? 0 : (int)double.Parse(row[col_SulfurCount], inv);
                        SulfurCount.Add(valInt);
                        valInt = string.IsNullOrEmpty(row[col_OxygenCount]) ? 0 : (int)double.Parse(row[col_OxygenCount], inv);
                        OxygenCount.Add(valInt);
                        valInt = string.IsNullOrEmpty(row[col_DBE]) ? 0 : (int)double.Parse(row[col_DBE], inv);
                        DBE.Add(valInt);
                        valInt = string.IsNullOrEmpty(row[col_AromaticRings]) ? 0 : (int)double.Parse(row[col_AromaticRings], inv);
                        MBRXRAromaticRings.Add(valInt);
                        valInt = string.IsNullOrEmpty(row[col_NaphthenicRings]) ? 0 : (int)double.Parse(row[col_NaphthenicRings], inv);
                        MBRXRNaphthenicRings.Add(valInt);

                        valInt = string.IsNullOrEmpty(row[col_IsIM]) ? 0 : (int)double.Parse(row[col_IsIM], inv);
                        if (valInt == 1)
                            isIMList.Add(true);
                        else
                            isIMList.Add(false);

                        // The flag is read only when its column index is above 0. Value 2 marks a
                        // core/sidechain ARM row, 3 a non-core ARM row, and anything else neither.
                        if (col_PS_isCoreORSidechainMB > 0)
                        {
                            valInt = string.IsNullOrEmpty(row[col_PS_isCoreORSidechainMB]) ? 0 : (int)double.Parse(row[col_PS_isCoreORSidechainMB], inv);

                            if (valInt == 2)
                            {
                                IsARMSegMB.Add(true);
                                IsCoreMB.Add(true);
                            }
                            else if (valInt == 3)
                            {
                                IsARMSegMB.Add(true);
                                IsCoreMB.Add(false);
                            }
                            else
                            {
                                IsARMSegMB.Add(false);
                                IsCoreMB.Add(false);
                            }
                        }
                        else
                        {
                            IsARMSegMB.Add(false);
                            IsCoreMB.Add(false);
                        }
                    }
                }


                MBRXRName1 = MBRXRName.ToArray();
                SPCCode1 = SPCCode.ToArray();
                ClosestComp = closestCompList.ToArray();
                IsIM = isIMList.ToArray();
                IsARMSegmentSpecies = IsARMSegMB.ToArray();
                IsCoreOrSidechain = IsCoreMB.ToArray();

                PureCompDict = new Dictionary<string, int>();
                ClosestCompDict = new Dictionary<string, List<int>>();

                // IDs are split back out of each row's closest string. Empty pieces from blank
                // cells or the trailing ';' are skipped.
                for (int i = 0; i < ClosestComp.Length; i++)
                {
                    var temp = ClosestComp[i].Split(';');

                    foreach (var compId in temp)
                    {
                        // An IsIM row claims an ID for PureCompDict only if no earlier IsIM row
                        // did. Later IsIM rows listing that ID are ignored, since none of the
                        // branches below apply to IM rows.
                        if (compId != "" && !PureCompDict.ContainsKey(compId) && IsIM[i])
                            PureCompDict.Add(compId, i);
                        else if (compId != "" && !ClosestCompDict.ContainsKey(compId) && !PureCompDict.ContainsKey(compId) && !IsIM[i] && !IsARMSegmentSpecies[i])
                        {
                            var val = new List<int>();
                            val.Add(i);
                            ClosestCompDict.Add(compId, val);
                        }
                        else if (compId != "" && ClosestCompDict.ContainsKey(compId) && !PureCompDict.ContainsKey(compId) && !IsIM[i] && !IsARMSegmentSpecies[i])
                            ClosestCompDict[compId].Add(i);
                    }
                }


            }
            
            // Assigned outside the reader block, but still only after every row has been read, so
            // all row arrays have the same length.
            NumCarbon = numCarbonList.ToArray();
            NitrogenCount1 = NitrogenCount.ToArray();
            SulfurCount1 = SulfurCount.ToArray();
            OxygenCount1 = OxygenCount.ToArray();
            MoleculeDBE = DBE.ToArray();
            AromaticRings1 = MBRXRAromaticRings.ToArray();
            NaphthenicRings1 = MBRXRNaphthenicRings.ToArray();

            // Records the version so that repeating the same request returns early.
            if (assayVersion != "")
                LoadedMolModelToMBReactorVersion = assayVersion;
        }

        public static string[] MBRXRName()
        {
            return MBRXRName1;
        }

        public static string[] SPCCode()
        {
            return SPCCode1;
        }

        /// <summary>
        /// Returns the live dictionary, so callers see, and can change, the shared table.
        /// </summary>
        public static Dictionary<string, int> PureCompList()
        {
            return PureCompDict;
        }

        public static Dictionary<string, List<int>> ClosestCompList()
        {
            return ClosestCompDict;
        }

        public static int[] CarbonNumber()
        {
            return NumCarbon;
        }

        public static int[] SulfurCount()
        {
            return SulfurCount1;
        }


        public static int[] NitrogenCount()
        {
            return NitrogenCount1;
        }

        public static int[] OxygenCount()
        {
            return OxygenCount1;
        }

        public static int[] DBE()
        {
            return MoleculeDBE;
        }

        public static int[] AromaticRings()
        {
            return AromaticRings1;
        }

        public static int[] NaphthenicRings()
        {
            return NaphthenicRings1;
        }

        /// <summary>
        /// Returns whatever the latest structure or ARM segment mapping stored, or null if neither
        /// has run.
        /// </summary>
        public static List<int[]> MBReactorLumpIndex()
        {
            return MbReactorLumpIndex;
        }

        /// <summary>
        /// Pure components are exactly the rows whose IsIM flag was 1.
        /// </summary>
        public static bool[] IsPureComponent()
        {
            return IsIM;
        }

        public static bool[] IsARMSegment()
        {
            return IsARMSegmentSpecies;
        }

        /// <summary>
        /// True only for ARM rows flagged 2, which the segment mapping treats as cores.
        /// </summary>
        public static bool[] IsCoreOrSidechainSegment()
        {
            return IsCoreOrSidechain;
        }
    }
};
