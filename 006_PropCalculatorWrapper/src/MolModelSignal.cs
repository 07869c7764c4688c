/*
 * Holds a process-wide molecular component library in static parallel arrays, filled by parsing
 * one CSV stream that MolModelZip opens. LoadMolModelSignalCSV maps header names to column
 * positions and turns each later row into one entry per array at the same index. It then derives a
 * molecular type for each component from its ID prefix. NumberPure and NumberType load on demand
 * and wrap load failures in ApplicationException. Before the first successful load, compDict and
 * the arrays are null, so FindComp throws and the array accessors return null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Globalization;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Holds only static members. In every filled component array, position i describes the
    /// component comps[i].
    /// </summary>
    public class MolModelSignal
    {
        #region Private Data
        /// <summary>
        /// Count of data rows read by the last parse. It is reset to 0 before parsing and also
        /// serves as the index given to the next row in compDict. After loading it equals
        /// comps.Length and sizes molType and isAS.
        /// </summary>
        private static int nPure = 0;
        /// <summary>
        /// Number of molecular classes. FindClass scans classType up to this count, so it must not
        /// exceed that list's 22 entries, and NumberType reports it. classType below is the fixed
        /// list of class names whose positions FindClass returns; for example "Mercaptans [S1]" is
        /// position 3.
        /// </summary>
        private static int nMolType = 22;

        // VERY IMPORTANT - NEED TO MAKE SURE THIS LIST STAYS IN SYNC WITH:
        //  - MolModelKinetics.cs (for recipes)
        //  - MolModelToMBReactors.cs
        //  - MolecularBased.xml
        //  - MolecularList.xml
        //  - L2HydroBonusKey.xml and HydroProcessingAnalysisBonus.xml
        private static readonly string[] classType = 
        {   
            "Paraffins [HC]",
            "Naphthenes [HC]",
            "Aromatics [HC]",
            "Mercaptans [S1]",                  // Mercaptans (modeled with preset tbk)
            "Thiophene/Sulfide [S1]",           // Thiophenes and Sulfides
            "Thiophene/Sulfide [S2]",           // 'Thiophenes and Sulfides' with two sulfur atoms
            "Sulfoxide [SOx]",              // Sulfoxides (RSO)
            "Sulfur/Oxygen [SOx]",          // Sulfoxides (RSO2) and sulfones (RSO3)
            "Neutral Nitrogen [N1]",
            "Neutral Nitrogen [N2]",
            "Neutral Nitrogen/Sulfur [N1S1]",
            "Neutral Nitrogen/Oxygen [N1Ox]",
            "Basic Nitrogen [N1]",
            "Basic Nitrogen [N2]",
            "Basic Nitrogen/Sulfur [N1S1]",
            "Basic Nitrogen/Oxygen [N1Ox]",   
            "Phenols [O1]",
            "Paraffinic Acids [O2]",
            "Aromatic Acids [O2]",
            "Olefins [HC]",
            "Nickel Porphyrins [Ni]",
            "Vanadium Porphyrins [VO]"	
        };

        /// <summary>
        /// Three total PNA labels, exposed through TotalPNAType; nTotalPNAType returns their count,
        /// 3.
        /// </summary>
        private static readonly string[] totalPNAType =
        {
            "P",
            "N",
            "A"
        };

        /// <summary>
        /// Eight sub-PNA labels, exposed through SubPNAType; nSubPNAType returns 8.
        /// </summary>
        private static readonly string[] subPNAType =
        {
            "NP",
            "IP",
            "MN",
            "PN",
            "MA",
            "DA",
            "TA",
            "PA"
        };

        /// <summary>
        /// Maps legacy class names to current classType entries for FindClass. The default string
        /// comparer is case-sensitive, so only the listed spellings match: "Carbazoles" and
        /// "CARBAZOLES" both translate, but "carbazoles" passes through unchanged and then matches
        /// nothing. Entries mapped to an empty string make FindClass return -1, since no classType
        /// entry is empty.
        /// </summary>
        private static Dictionary<string, string> OldVersionStringNames = new Dictionary<string, string>
        {    
            {"Carbazoles","Neutral Nitrogen [N1]"},
            {"Quinolines","Basic Nitrogen [N1]"},
            {"CARBAZOLES","NEUTRAL NITROGEN [N1]"},
            {"QUINOLINES","BASIC NITROGEN [N1]"},
            {"P","Paraffins [HC]"},
            {"N","Naphthenes [HC]"},
            {"A","Aromatics [HC]"},
            {"S",""},
            {"M","Mercaptans [S1]"},           
            {"SN",""},
            {"T","Thiophene/Sulfide [S1]"},          
            {"Thiophenes [S1]","Thiophene/Sulfide [S1]"},          
            {"Neutral Nitrogen","Neutral Nitrogen [N1]"},
            {"Basic Nitrogen","Basic Nitrogen [N1]"},
            {"Phenols","Phenols [O1]"},
            {"PA","Paraffinic Acids [O2]"},
            {"NA",""},
            {"AA","Aromatic Acids [O2]"},
            {"O","Olefins [HC]"},
            {"NI","Nickel Porphyrins [Ni]"},
            {"VO","Vanadium Porphyrins [VO]"},
        };

        /// <summary>
        /// Upper-cased component IDs in file order. The index of an ID here is the index used by
        /// every other per-component array and the value stored for it in compDict.
        /// </summary>
        private static string[] comps = null;
        /// <summary>
        /// Upper-cased "Components in Signal" cell per row. It is filled only when the file has a
        /// "Number of Isomers" column; otherwise it is empty while comps is not.
        /// </summary>
        private static string[] isomerCompList = null;
        /// <summary>
        /// Values from the "TB(K)" column, 0 for a blank cell. The loader expects them in ascending
        /// file order and traces any row that breaks that order.
        /// </summary>
        private static double[] tbk = null;
        /// <summary>
        /// Lower and upper fine-tune values from the "TB (K) FT MIN" and "TB (K) FT MAX" columns, 0
        /// when blank.
        /// </summary>
        private static double[] tbkFineTuneMin = null;
        private static double[] tbkFineTuneMax = null;
        private static double[] mw = null;
        /// <summary>
        /// Read from the "D288" column. The two arrays below come from "D60F FT MIN" and "D60F FT
        /// MAX". All three store 0 for a blank cell.
        /// </summary>
        private static double[] stdDen = null;
        private static double[] stdDenFineTuneMin = null;
        private static double[] stdDenFineTuneMax = null;
        /// <summary>
        /// Read from columns whose headers start with VAI, VBI and VCI respectively. This class
        /// only stores them and does no viscosity calculation itself.
        /// </summary>
        private static double[] viscA = null;
        private static double[] viscB = null;
        private static double[] viscC = null;
        private static double[] paccCount = null;
        /// <summary>
        /// Read from the DAI, DBI, DCI, DTL and DTU columns. As with the other plain numeric
        /// columns, a blank cell becomes 0, not a missing-value marker.
        /// </summary>
        private static double[] denA = null;
        private static double[] denB = null;
        private static double[] denC = null;
        private static double[] denTL = null;
        private static double[] denTU = null;
        private static double[] vp100F = null;
        /// <summary>
        /// Weight columns are stored as fractions: the loader multiplies the file's number by 0.01,
        /// so a cell of 2.5 becomes 0.025. The same scaling applies to ccrWT and waxContentWT.
        /// </summary>
        private static double[] sulfWT = null;
        private static double[] carbWT = null;
        private static double[] hydrWT = null;
        private static double[] nitrWT = null;
        private static double[] oxygWT = null;
        private static double[] ccrWT = null;
        /// <summary>
        /// Integer value of a MolecularType_T member chosen from the component ID prefix. An ID
        /// with no matching prefix keeps the array default of 0.
        /// </summary>
        private static int[] molType = null;
        /// <summary>
        /// From the "COMP#" or "GC#" column, truncated to int; -1 marks a blank cell.
        /// </summary>
        private static int[] gcNum = null;
        /// <summary>
        /// True where the component ID begins with the two letters AS.
        /// </summary>
        private static bool[] isAS = null;
        private static int[] numCarbon = null;
        private static int[] sidechainCN = null;
        /// <summary>
        /// Upper-cased class strings from the "Total Class" and "Sub Class" columns, or an empty
        /// string when the cell is blank.
        /// </summary>
        private static string[] totalClass = null;
        private static string[] subClass = null;
        private static double[] waxContentWT = null;
        private static double[] grossHeatV = null;
        private static double[] netHeatV = null;
        private static double[] aromaticityFactor = null;
        /// <summary>
        /// MON, RON and cetane values use FEMPTY instead of 0 for a blank cell, so a real zero
        /// stays distinguishable from missing data.
        /// </summary>
        private static double[] monClear = null;
        private static double[] ronClear = null;
        private static double[] cetaneNumber = null;
        /// <summary>
        /// These structure and element counts, down to nickelCount, are filled only when the header
        /// has an "A RING" column. Otherwise they are loaded as zero-length arrays.
        /// </summary>
        private static int[] paraffinicCarbonNumber = null;
        private static int[] naphthenicCarbonNumber = null;
        private static int[] aromaticCarbonNumber = null;
        private static int[] c13NparaffinCarbonNumber = null;
        private static int[] c13IsoparaffinCarbonNumber = null;
        private static int[] aromaticRings = null;
        private static int[] naphthenicRings = null;
        private static int[] basicNitrogenFunctionalGroup = null;
        private static int[] neutralNitrogenFunctionalGroup = null;
        private static int[] thiopheneFunctionalGroup = null;
        private static int[] naphthenicSulfideFunctionalGroup = null;
        private static int[] hydrogenCount = null;
        private static int[] nitrogenCount = null;
        private static int[] sulfurCount = null;
        private static int[] oxygenCount = null;
        /// <summary>
        /// Read from a column headed "VI COUNT" or "VO COUNT"; nickelCount has its own "NI COUNT"
        /// column.
        /// </summary>
        private static int[] vanadiumCount = null;
        private static int[] nickelCount = null;
        /// <summary>
        /// moleculeDBE, the two paraffin branch fields and specialClassType are read for every row,
        /// unlike the guarded block above.
        /// </summary>
        private static int[] moleculeDBE = null;
        private static int[] paraffinBranchCount = null;
        private static string[] paraffinBranchType = null;
        private static string[] specialClassType =  null;
        /// <summary>
        /// Filled only when a "Number of Isomers" column exists, in step with isomerCompList.
        /// </summary>
        private static int[] numberOfIsomers = null;

        /// <summary>
        /// Version of the data currently in the arrays; it stays empty until a parse completes.
        /// LoadMolModelSignalCSV compares it with the requested version to skip redundant loads.
        /// NumberPure and NumberType compare it to decide whether to load at all.
        /// </summary>
        private static string LoadedMolModelSignalVersion = "";
        /// <summary>
        /// Version recorded when a caller asks for the default file by passing an empty version
        /// string.
        /// </summary>
        private static string DefaultMolModelSignalVersion = "V12.0.0.0";

        // Thermophysical properties
        private static Dictionary<double, double[]> dynamicViscosityDictionary = new Dictionary<double, double[]>();
        /// <summary>
        /// These three tables, together with dynamicViscosityDictionary above, are created empty
        /// and only returned by reference from their accessors. This class adds no entries, so
        /// their contents come from whoever holds the reference.
        /// </summary>
        private static Dictionary<double, double[]> densityDictionary = new Dictionary<double, double[]>();
        private static Dictionary<double, double[]> kinematicViscosityDictionary = new Dictionary<double, double[]>();

        /// <summary>
        /// Missing-value marker for MON, RON and cetane cells. It is a public, mutable static, and
        /// whatever value it has at parse time is what gets stored.
        /// </summary>
        public static double FEMPTY = -32767.0;

        /// <summary>
        /// Maps an upper-cased component ID to its index in comps. A new dictionary is created at
        /// the start of each parse. Because Add throws on a repeated key, a file that lists the
        /// same ID twice stops the load with an ArgumentException.
        /// </summary>
        private static Dictionary<string, int> compDict;

        #endregion

        /// <summary>
        /// All members are static; the private constructor prevents instances from being created.
        /// </summary>
        private MolModelSignal()
        {
        }

        #region LoadMolModelSignalCSV

        /// <summary>
        /// Parses the component library for the given version, or the default file when
        /// assayVersion is empty. It opens MolModelSignal.csv when MolModelOption.MolModelSignalOn
        /// is set and MolModelPure.csv otherwise. On success all component arrays are replaced
        /// together and LoadedMolModelSignalVersion records the version. If no stream is found, the
        /// previous data and version are kept. Parse errors from Double.Parse and duplicate IDs
        /// propagate to the caller.
        /// </summary>
        public static void LoadMolModelSignalCSV(string assayVersion)
        {
            // check for correct load if vectors already allocated
            if (comps != null)
            {
                // An empty version while something is already loaded means keep what is there,
                // even when the loaded version is not the default.
                if (assayVersion == "" && LoadedMolModelSignalVersion != "")
                {
                    return;
                }
            }
            // Asking again for the version already in memory does nothing.
            if (assayVersion == LoadedMolModelSignalVersion && LoadedMolModelSignalVersion != "")
            {
                return;
            }

            // make sure MolModelToMBReactor options are loaded (in case user unchecks assay only runs before the options forms opens)
            MolModelOption.LoadMolModelOptionFile();
            // The blending and CCR parameter files are also loaded before the component file; this
            // method itself reads nothing from them.
            MolModelBlendingParameters.LoadMolModelBlendingParametersFile();
            MolModelCCRParameters.LoadMolModelCCRParametersFile();

            // MolModelSignalOn, set up by MolModelOption.LoadMolModelOptionFile above, decides
            // below whether the signal CSV or the pure CSV is opened.
            Stream s;
            // An empty version opens the file without a version argument and then records
            // DefaultMolModelSignalVersion. Later calls that pass the default version therefore
            // match and skip reloading.
            if (assayVersion == "")
            {
                if (MolModelOption.MolModelSignalOn)
                {
                    s = MolModelZip.OpenFile("MolModelSignal.csv");
                    assayVersion = DefaultMolModelSignalVersion;
                }
                else
                {
                    s = MolModelZip.OpenFile("MolModelPure.csv");
                    assayVersion = DefaultMolModelSignalVersion;
                }
            }
            else
            {
                // A named version is passed to MolModelZip.OpenFile along with the file name.
                if (MolModelOption.MolModelSignalOn)
                {
                    s = MolModelZip.OpenFile("MolModelSignal.csv", assayVersion);
                }
                else
                {
                    s = MolModelZip.OpenFile("MolModelPure.csv", assayVersion);
                }
            } 

            // A missing stream returns before any state changes, so nPure, compDict, the arrays
            // and LoadedMolModelSignalVersion all keep their previous values. The trace text names
            // MolModelSignal.csv whichever file was requested.
            if (s == null)
            {
                Trace.WriteLine("Unable to find MolModelSignal.csv in MolecularBased.zip");
                return;
            }

            // From here on the previous data is being replaced; nPure counts only the rows of this
            // parse.
            nPure = 0;
            // Column positions stay at -1 until the header row sets them. A header that lacks a
            // column leaves its index at -1.
            int compIdIndex = -1;                    // Column indexes
            int compsInSignalIndex = -1;
            int tbkIndex = -1;
            int tbkFineTuneMinIndex = -1;
            int tbkFineTuneMaxIndex = -1;
            int mwIndex = -1;
            int stdDenIndex = -1;
            int stdDenFineTuneMinIndex = -1;
            int stdDenFineTuneMaxIndex = -1;
            int viscAIndex = -1;
            int viscBIndex = -1;
            int viscCIndex = -1;
            int paccCountIndex = -1;
            int denAIndex = -1;
            int denBIndex = -1;
            int denCIndex = -1;
            int denTLIndex = -1;
            int denTUIndex = -1;
            int vp100FIndex = -1;
            int sulfWTIndex = -1;
            int carbWTIndex = -1;
            int hydrWTIndex = -1;
            int nitrWTIndex = -1;
            int oxygWTIndex = -1;
            int ccrWTIndex = -1;
            int gcNumIndex = -1;
            int numCarbonIndex = -1;
            int sidechainCNIndex = -1;
            int totalClassIndex = -1;
            int subClassIndex = -1;
            int waxContentWTIndex = -1;
            int grossHeatVIndex = -1;
            int netHeatVIndex = -1;
            int aromaticityFactorIndex = -1;
            int monClearIndex = -1;
            int ronClearIndex = -1;
            int cetaneNumberIndex = -1;
            int paraffinicCarbonNumberIndex = -1;
            int naphthenicCarbonNumberIndex = -1;
            int aromaticCarbonNumberIndex = -1;
            int c13NparaffinCarbonNumberIndex = -1;
            int c13IsoparaffinCarbonNumberIndex = -1;
            int aromaticRingsIndex = -1;
            int naphthenicRingsIndex = -1;
            int basicNitrogenFunctionalGroupIndex = -1;
            int neutralNitrogenFunctionalGroupIndex = -1;
            int thiopheneFunctionalGroupIndex = -1;
            int naphthenicSulfideFunctionalGroupIndex = -1;
            int hydrogenCountIndex = -1;
            int nitrogenCountIndex = -1;
            int sulfurCountIndex = -1;
            int oxygenCountIndex = -1;
            int vanadiumandNickelCountIndex = -1;
            int nickelCountIndex = -1;
            int moleculeDBEIndex = -1;
            int paraffinBranchCountIndex = -1;
            int paraffinBranchTypeIndex = -1;
            int specialClassTypeIndex = -1;
            int numberOfIsomersIndex = -1;
            // Highest column position that data rows are padded out to; it is set from the header
            // row.
            int maxIndex = -1;

            // Initial capacity only; the lists grow beyond it if the file has more rows.
            int compCount = 29000;
            List<string> compList = new List<string>(compCount);
            List<string> isomerCompList_temp = new List<string>(compCount);
            List<double> tbkList = new List<double>(compCount);
            List<double> tbkFineTuneMinList = new List<double>(compCount);
            List<double> tbkFineTuneMaxList = new List<double>(compCount);
            List<double> mwList = new List<double>(compCount);
            List<double> stdDenList = new List<double>(compCount);
            List<double> stdDenFineTuneMinList = new List<double>(compCount);
            List<double> stdDenFineTuneMaxList = new List<double>(compCount);
            List<double> viscAList = new List<double>(compCount);
            List<double> viscBList = new List<double>(compCount);
            List<double> viscCList = new List<double>(compCount);
            List<double> paccCountList = new List<double>(compCount);
            List<double> denAList = new List<double>(compCount);
            List<double> denBList = new List<double>(compCount);
            List<double> denCList = new List<double>(compCount);
            List<double> denTLList = new List<double>(compCount);
            List<double> denTUList = new List<double>(compCount);
            List<double> vp100FList = new List<double>(compCount);
            List<double> sulfWTList = new List<double>(compCount);
            List<double> carbWTList = new List<double>(compCount);
            List<double> hydrWTList = new List<double>(compCount);
            List<double> nitrWTList = new List<double>(compCount);
            List<double> oxygWTList = new List<double>(compCount);
            List<double> ccrWTList = new List<double>(compCount);
            List<int> gcNumList = new List<int>(compCount);
            List<int> numCarbonList = new List<int>(compCount);
            List<int> sidechainCNList = new List<int>(compCount);
            List<string> totalClassList = new List<string>(compCount);
            List<string> subClassList = new List<string>(compCount);
            List<double> waxContentWTList = new List<double>(compCount);
            List<double> grossHeatVList = new List<double>(compCount);
            List<double> netHeatVList = new List<double>(compCount);
            List<double> aromaticityFactorList = new List<double>(compCount);
            List<double> monClearList = new List<double>(compCount);
            List<double> ronClearList = new List<double>(compCount);
            List<double> cetaneNumberList = new List<double>(compCount);
            List<int> paraffinicCarbonNumberList = new List<int>(compCount);
            List<int> naphthenicCarbonNumberList = new List<int>(compCount);
            List<int> aromaticCarbonNumberList = new List<int>(compCount);
            List<int> c13NparaffinCarbonNumberList = new List<int>(compCount);
            List<int> c13IsoparaffinCarbonNumberList = new List<int>(compCount);
            List<int> aromaticRingsList = new List<int>(compCount);
            List<int> naphthenicRingsList = new List<int>(compCount);
            List<int> basicNitrogenFunctionalGroupList = new List<int>(compCount);
            List<int> neutralNitrogenFunctionalGroupList = new List<int>(compCount);
            List<int> thiopheneFunctionalGroupList = new List<int>(compCount);
            List<int> naphthenicSulfideFunctionalGroupList = new List<int>(compCount);
            List<int> hydrogenCountList = new List<int>(compCount);
            List<int> nitrogenCountList = new List<int>(compCount);
            List<int> sulfurCountList = new List<int>(compCount);
            List<int> oxygenCountList = new List<int>(compCount);
            List<int> vanadiumCountList = new List<int>(compCount);
            List<int> nickelCountList = new List<int>(compCount);
            List<int> moleculeDBEList = new List<int>(compCount);
            List<int> paraffinBranchCountList = new List<int>(compCount);
            List<string> paraffinBranchTypeList = new List<string>(compCount);
            List<string> specialClassTypeList = new List<string>(compCount);
            List<int> numberOfIsomersList = new List<int>(compCount);

            // Populate the comps vector
            compDict = new Dictionary<string, int>();
            // The invariant culture makes Double.Parse expect '.' as the decimal separator
            // regardless of the machine's locale, so "0.85" parses the same everywhere.
            CultureInfo ci = CultureInfo.InvariantCulture;     // Parsing CSV - need culture instance
            // Signal file has a header row with columns names
            // Expected columns - Comp ID, Components in Signal
            //  - optionally can have columns: TbK(K), D288, D60F FT min. D60F FT Max.
            using (CsvFileReader reader = new CsvFileReader(s))
            {
                // One row object is reused for every ReadRow call.
                CsvRow row = new CsvRow();
                while (reader.ReadRow(row))
                {
                    // Lines with no cells or an empty first cell are skipped, both before and
                    // after the header.
                    if (row.Count < 1 || row[0] == "")
                    {
                        continue;
                    }
                    string palStrUp = row[0].ToUpperInvariant();

                    // The header is the row whose first cell is exactly "COMP. ID", in any letter
                    // case. Rows seen before it are ignored because compIdIndex is still -1.
                    if (palStrUp == "COMP. ID")
                    {
                        for (int i = 0; i < row.Count; i++)
                        {
                            palStrUp = row[i].ToUpperInvariant();
                            // Headers are matched mostly by prefix, and the first matching branch
                            // wins, so branch order and exact spelling matter. "TB(K)" has no
                            // space while the fine-tune headers do, and MW and CN use Equals so
                            // that other headers beginning with those letters are not taken. If
                            // two headers match the same branch, the later column wins.
                            if (palStrUp.StartsWith("COMP. ID"))
                                compIdIndex = i;
                            else if (palStrUp.StartsWith("COMPONENTS IN SIGNAL"))
                                compsInSignalIndex = i;
                            else if (palStrUp.StartsWith("TB(K)"))
                                tbkIndex = i;
                            else if (palStrUp.StartsWith("TB (K) FT MIN"))
                                tbkFineTuneMinIndex = i;
                            else if (palStrUp.StartsWith("TB (K) FT MAX"))
                                tbkFineTuneMaxIndex = i;
                            else if (palStrUp.Equals("MW"))
                                mwIndex = i;
                            else if (palStrUp.StartsWith("D288"))
                                stdDenIndex = i;
                            else if (palStrUp.StartsWith("D60F FT MIN"))
                                stdDenFineTuneMinIndex = i;
                            else if (palStrUp.StartsWith("D60F FT MAX"))
                                stdDenFineTuneMaxIndex = i;
                            else if (palStrUp.StartsWith("VAI"))
                                viscAIndex = i;
                            else if (palStrUp.StartsWith("VBI"))
                                viscBIndex = i;
                            else if (palStrUp.StartsWith("VCI"))
                                viscCIndex = i;
                            else if (palStrUp.StartsWith("PACCCOUNT"))
                                paccCountIndex = i;
                            else if (palStrUp.StartsWith("DAI"))
                                denAIndex = i;
                            else if (palStrUp.StartsWith("DBI"))
                                denBIndex = i;
                            else if (palStrUp.StartsWith("DCI"))
                                denCIndex = i;
                            else if (palStrUp.StartsWith("DTL"))
                                denTLIndex = i;
                            else if (palStrUp.StartsWith("DTU"))
                                denTUIndex = i;
                            else if (palStrUp.StartsWith("VP-100F"))
                                vp100FIndex = i;
                            else if (palStrUp.StartsWith("SULFUR WT"))
                                sulfWTIndex = i;
                            else if (palStrUp.StartsWith("CARBON"))
                                carbWTIndex = i;
                            else if (palStrUp.StartsWith("HYDROGEN WT"))
                                hydrWTIndex = i;
                            else if (palStrUp.StartsWith("NITROGEN WT"))
                                nitrWTIndex = i;
                            else if (palStrUp.StartsWith("OXYGEN WT"))
                                oxygWTIndex = i;
                            else if (palStrUp.StartsWith("CCR"))
                                ccrWTIndex = i;
                            else if ((palStrUp.StartsWith("COMP#")) || (palStrUp.StartsWith("GC#")))
                                gcNumIndex = i;
                            else if (palStrUp.Equals("CN"))
                                numCarbonIndex = i;
                            else if (palStrUp.StartsWith("SIDE CHAIN CN"))
                                sidechainCNIndex = i;
                            else if (palStrUp.StartsWith("TOTAL CLASS"))
                                totalClassIndex = i;
                            else if (palStrUp.StartsWith("SUB CLASS"))
                                subClassIndex = i;
                            else if (palStrUp.StartsWith("WAX CONTENT"))
                                waxContentWTIndex = i;
                            else if (palStrUp.StartsWith("GROSSHEAT"))
                                grossHeatVIndex = i;
                            else if (palStrUp.StartsWith("NETHEAT"))
                                netHeatVIndex = i;
                            else if (palStrUp.StartsWith("AROMATICITYFACTOR"))
                                aromaticityFactorIndex = i;
                            else if (palStrUp.StartsWith("MON"))
                                monClearIndex = i;
                            else if (palStrUp.StartsWith("RON"))
                                ronClearIndex = i;
                            else if (palStrUp.StartsWith("CETANENO"))
                                cetaneNumberIndex = i;
                            else if (palStrUp.StartsWith("PARAFFINIC CARBON NO."))
                                paraffinicCarbonNumberIndex = i;
                            else if (palStrUp.StartsWith("NAPHTHENIC CARBON NO."))
                                naphthenicCarbonNumberIndex = i;
                            else if (palStrUp.StartsWith("AROMATIC CARBON NO."))
                                aromaticCarbonNumberIndex = i;
                            else if (palStrUp.StartsWith("C13-NMR NP CARBON NO."))
                                c13NparaffinCarbonNumberIndex = i;
                            else if (palStrUp.StartsWith("C13-NMR IP CARBON NO."))
                                c13IsoparaffinCarbonNumberIndex = i;
                            else if (palStrUp.StartsWith("A RING"))
                                aromaticRingsIndex = i;
                            else if (palStrUp.StartsWith("N RING"))
                                naphthenicRingsIndex = i;
                            else if (palStrUp.StartsWith("BASIC N"))
                                basicNitrogenFunctionalGroupIndex = i;
                            else if (palStrUp.StartsWith("NEUTRAL N"))
                                neutralNitrogenFunctionalGroupIndex = i;
                            else if (palStrUp.StartsWith("THIOPHENE"))
                                thiopheneFunctionalGroupIndex = i;
                            else if (palStrUp.StartsWith("NAPHETHENIC SULFIDE"))
                                naphthenicSulfideFunctionalGroupIndex = i;
                            else if (palStrUp.StartsWith("HYDROGEN COUNT"))
                                hydrogenCountIndex = i;
                            else if (palStrUp.StartsWith("NITROGEN COUNT"))
                                nitrogenCountIndex = i;
                            else if (palStrUp.StartsWith("SULFUR COUNT"))
                                sulfurCountIndex = i;
                            else if (palStrUp.StartsWith("OXYGEN COUNT"))
                                oxygenCountIndex = i;
                            else if ((palStrUp.StartsWith("VI COUNT")) || (palStrUp.StartsWith("VO COUNT")))
                                vanadiumandNickelCountIndex = i;
                            else if (palStrUp.StartsWith("NI COUNT"))
                                nickelCountIndex = i;
                            else if (palStrUp.StartsWith("DBE"))
                                moleculeDBEIndex = i;
                            else if (palStrUp.StartsWith("PARAFFIN BRANCH NUMBER"))
                                paraffinBranchCountIndex = i;
                            else if (palStrUp.StartsWith("PARAFFIN BRANCHING TYPE"))
                                paraffinBranchTypeIndex = i;
                            else if (palStrUp.StartsWith("SPECIAL CLASS TYPE"))
                                specialClassTypeIndex = i;
                            else if (palStrUp.StartsWith("NUMBER OF ISOMERS"))
                                numberOfIsomersIndex = i;

                        }
                        // make sure all the maps will be length equal     

                        maxIndex = Math.Max(cetaneNumberIndex, naphthenicSulfideFunctionalGroupIndex);
                        // This chain, starting on the line above, takes the largest of eight
                        // column positions. Data rows are padded with empty cells until they reach
                        // that position. For example, with maxIndex 60 a 58-cell row gets three
                        // empty cells, so indexes up to 60 can be read.
                        maxIndex = Math.Max(maxIndex, nickelCountIndex);
                        maxIndex = Math.Max(maxIndex, naphthenicRingsIndex);
                        maxIndex = Math.Max(maxIndex, moleculeDBEIndex);
                        maxIndex = Math.Max(maxIndex, specialClassTypeIndex);
                        maxIndex = Math.Max(maxIndex, numberOfIsomersIndex);
                        maxIndex = Math.Max(maxIndex, compsInSignalIndex);
                    }
                    else if (compIdIndex >= 0)
                    {
                        // make sure all rows have maxIndex entries
                        while (row.Count <= maxIndex) row.Add("");

                        // Culture currently Neutral so I'm assuming that the string says "P-..." something not
                        // dependent on language.  Otherwise SIGNAL and compList will not match
                        compList.Add(row[compIdIndex].ToUpperInvariant());
                        // Each data row gets the next index, which equals its position in
                        // compList. Outside the guarded blocks, every list below receives exactly
                        // one value per row, so the arrays stay aligned with comps.
                        compDict.Add(row[compIdIndex].ToUpperInvariant(), nPure);
                        nPure++;

                        // -1 is the value stored when the GC number cell is blank.
                        int gcNum = -1;
                        double value;
                        int intvalue;
                        string s1, s2, s3, s4;

                        // Columns read outside the guarded blocks are expected to be in the
                        // header. Their index is used directly, with no check for -1.
                        if (!string.IsNullOrEmpty(row[gcNumIndex]))
                        {
                            // The cell is parsed as a double and cast to int, which truncates
                            // toward zero, so both "12.0" and "12.7" give 12. A non-numeric cell
                            // throws FormatException and ends the load.
                            gcNum = (int)Double.Parse(row[gcNumIndex], ci);
                        }
                        gcNumList.Add(gcNum);

                        // A blank numeric cell becomes 0 here and in the similar lines below.
                        value = string.IsNullOrEmpty(row[tbkIndex]) ? 0 : Double.Parse(row[tbkIndex], ci);
                        tbkList.Add(value);

                        value = string.IsNullOrEmpty(row[tbkFineTuneMinIndex]) ? 0 : Double.Parse(row[tbkFineTuneMinIndex], ci);
                        tbkFineTuneMinList.Add(value);

                        value = string.IsNullOrEmpty(row[tbkFineTuneMaxIndex]) ? 0 : Double.Parse(row[tbkFineTuneMaxIndex], ci);
                        tbkFineTuneMaxList.Add(value);

                        value = string.IsNullOrEmpty(row[mwIndex]) ? 0 : Double.Parse(row[mwIndex], ci);
                        mwList.Add(value);

                        value = string.IsNullOrEmpty(row[stdDenIndex]) ? 0 : Double.Parse(row[stdDenIndex], ci);
                        stdDenList.Add(value);

                        value = string.IsNullOrEmpty(row[stdDenFineTuneMinIndex]) ? 0 : Double.Parse(row[stdDenFineTuneMinIndex], ci);
                        stdDenFineTuneMinList.Add(value);

                        value = string.IsNullOrEmpty(row[stdDenFineTuneMaxIndex]) ? 0 : Double.Parse(row[stdDenFineTuneMaxIndex], ci);
                        stdDenFineTuneMaxList.Add(value);

                        value = string.IsNullOrEmpty(row[viscAIndex]) ? 0 : Double.Parse(row[viscAIndex], ci);
                        viscAList.Add(value);

                        value = string.IsNullOrEmpty(row[viscBIndex]) ? 0 : Double.Parse(row[viscBIndex], ci);
                        viscBList.Add(value);

                        value = string.IsNullOrEmpty(row[viscCIndex]) ? 0 : Double.Parse(row[viscCIndex], ci);
                        viscCList.Add(value);

                        value = string.IsNullOrEmpty(row[paccCountIndex]) ? 0 : Double.Parse(row[paccCountIndex], ci);
                        paccCountList.Add(value);

                        value = string.IsNullOrEmpty(row[denAIndex]) ? 0 : Double.Parse(row[denAIndex], ci);
                        denAList.Add(value);

                        value = string.IsNullOrEmpty(row[denBIndex]) ? 0 : Double.Parse(row[denBIndex], ci);
                        denBList.Add(value);

                        value = string.IsNullOrEmpty(row[denCIndex]) ? 0 : Double.Parse(row[denCIndex], ci);
                        denCList.Add(value);

                        value = string.IsNullOrEmpty(row[denTLIndex]) ? 0 : Double.Parse(row[denTLIndex], ci);
                        denTLList.Add(value);

                        value = string.IsNullOrEmpty(row[denTUIndex]) ? 0 : Double.Parse(row[denTUIndex], ci);
                        denTUList.Add(value);

                        value = string.IsNullOrEmpty(row[vp100FIndex]) ? 0 : Double.Parse(row[vp100FIndex], ci);
                        vp100FList.Add(value);

                        // Percent to fraction: a sulfur cell of "2.5" is stored as 0.025.
                        value = string.IsNullOrEmpty(row[sulfWTIndex]) ? 0 : 0.01 * Double.Parse(row[sulfWTIndex], ci);
                        sulfWTList.Add(value);

                        value = string.IsNullOrEmpty(row[carbWTIndex]) ? 0 : 0.01 * Double.Parse(row[carbWTIndex], ci);
                        carbWTList.Add(value);

                        value = string.IsNullOrEmpty(row[hydrWTIndex]) ? 0 : 0.01 * Double.Parse(row[hydrWTIndex], ci);
                        hydrWTList.Add(value);

                        value = string.IsNullOrEmpty(row[nitrWTIndex]) ? 0 : 0.01 * Double.Parse(row[nitrWTIndex], ci);
                        nitrWTList.Add(value);

                        value = string.IsNullOrEmpty(row[oxygWTIndex]) ? 0 : 0.01 * Double.Parse(row[oxygWTIndex], ci);
                        oxygWTList.Add(value);

                        value = string.IsNullOrEmpty(row[ccrWTIndex]) ? 0 : 0.01 * Double.Parse(row[ccrWTIndex], ci);
                        ccrWTList.Add(value);


                        // Integer columns go through the same parse-then-truncate path as the GC
                        // number.
                        intvalue = string.IsNullOrEmpty(row[numCarbonIndex]) ? 0 : (int)Double.Parse(row[numCarbonIndex], ci);
                        numCarbonList.Add(intvalue);

                        intvalue = string.IsNullOrEmpty(row[sidechainCNIndex]) ? 0 : (int)Double.Parse(row[sidechainCNIndex], ci);
                        sidechainCNList.Add(intvalue);

                        // Class strings are stored upper-cased, so comparisons against them must
                        // use upper case.
                        s1 = string.IsNullOrEmpty(row[totalClassIndex]) ? "" : row[totalClassIndex].ToUpperInvariant();
                        totalClassList.Add(s1);                        

                        s2 = string.IsNullOrEmpty(row[subClassIndex]) ? "" : row[subClassIndex].ToUpperInvariant();
                        subClassList.Add(s2);

                        // Wax content uses the same percent-to-fraction scaling as the weight
                        // columns.
                        value = string.IsNullOrEmpty(row[waxContentWTIndex]) ? 0 : 0.01 * Double.Parse(row[waxContentWTIndex], ci);
                        waxContentWTList.Add(value);

                        value = string.IsNullOrEmpty(row[grossHeatVIndex]) ? 0 : Double.Parse(row[grossHeatVIndex], ci);
                        grossHeatVList.Add(value);

                        value = string.IsNullOrEmpty(row[netHeatVIndex]) ? 0 : Double.Parse(row[netHeatVIndex], ci);
                        netHeatVList.Add(value);

                        value = string.IsNullOrEmpty(row[aromaticityFactorIndex]) ? 0 : Double.Parse(row[aromaticityFactorIndex], ci);
                        aromaticityFactorList.Add(value);

                        // A blank MON cell stores FEMPTY, -32767.0, rather than 0; RON and cetane
                        // below do the same.
                        value = string.IsNullOrEmpty(row[monClearIndex]) ? FEMPTY : Double.Parse(row[monClearIndex], ci);
                        monClearList.Add(value);

                        value = string.IsNullOrEmpty(row[ronClearIndex]) ? FEMPTY : Double.Parse(row[ronClearIndex], ci);
                        ronClearList.Add(value);

                        value = string.IsNullOrEmpty(row[cetaneNumberIndex]) ? FEMPTY : Double.Parse(row[cetaneNumberIndex], ci);
                        cetaneNumberList.Add(value);
                        
                        // Only the presence of the "A RING" column is checked here. When it is
                        // present, the other columns in this block are read at their indexes too,
                        // so they need to be in the header as well. Without it, all these lists
                        // stay empty.
                        if (aromaticRingsIndex >= 0)
                        {
                            intvalue = string.IsNullOrEmpty(row[paraffinicCarbonNumberIndex]) ? 0 : (int)Double.Parse(row[paraffinicCarbonNumberIndex], ci);
                            paraffinicCarbonNumberList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[naphthenicCarbonNumberIndex]) ? 0 : (int)Double.Parse(row[naphthenicCarbonNumberIndex], ci);
                            naphthenicCarbonNumberList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[aromaticCarbonNumberIndex]) ? 0 : (int)Double.Parse(row[aromaticCarbonNumberIndex], ci);
                            aromaticCarbonNumberList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[c13NparaffinCarbonNumberIndex]) ? 0 : (int)Double.Parse(row[c13NparaffinCarbonNumberIndex], ci);
                            c13NparaffinCarbonNumberList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[c13IsoparaffinCarbonNumberIndex]) ? 0 : (int)Double.Parse(row[c13IsoparaffinCarbonNumberIndex], ci);
                            c13IsoparaffinCarbonNumberList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[aromaticRingsIndex]) ? 0 : (int)Double.Parse(row[aromaticRingsIndex], ci);
                            aromaticRingsList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[naphthenicRingsIndex]) ? 0 : (int)Double.Parse(row[naphthenicRingsIndex], ci);
                            naphthenicRingsList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[basicNitrogenFunctionalGroupIndex]) ? 0 : (int)Double.Parse(row[basicNitrogenFunctionalGroupIndex], ci);
                            basicNitrogenFunctionalGroupList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[neutralNitrogenFunctionalGroupIndex]) ? 0 : (int)Double.Parse(row[neutralNitrogenFunctionalGroupIndex], ci);
                            neutralNitrogenFunctionalGroupList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[thiopheneFunctionalGroupIndex]) ? 0 : (int)Double.Parse(row[thiopheneFunctionalGroupIndex], ci);
                            thiopheneFunctionalGroupList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[naphthenicSulfideFunctionalGroupIndex]) ? 0 : (int)Double.Parse(row[naphthenicSulfideFunctionalGroupIndex], ci);
                            naphthenicSulfideFunctionalGroupList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[hydrogenCountIndex]) ? 0 : (int)Double.Parse(row[hydrogenCountIndex], ci);
                            hydrogenCountList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[nitrogenCountIndex]) ? 0 : (int)Double.Parse(row[nitrogenCountIndex], ci);
                            nitrogenCountList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[sulfurCountIndex]) ? 0 : (int)Double.Parse(row[sulfurCountIndex], ci);
                            sulfurCountList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[oxygenCountIndex]) ? 0 : (int)Double.Parse(row[oxygenCountIndex], ci);
                            oxygenCountList.Add(intvalue);

                            // The vanadium count comes from the column headed VI COUNT or VO
                            // COUNT.
                            intvalue = string.IsNullOrEmpty(row[vanadiumandNickelCountIndex]) ? 0 : (int)Double.Parse(row[vanadiumandNickelCountIndex], ci);
                            vanadiumCountList.Add(intvalue);

                            intvalue = string.IsNullOrEmpty(row[nickelCountIndex]) ? 0 : (int)Double.Parse(row[nickelCountIndex], ci);
                            nickelCountList.Add(intvalue);
                        }

                        // These four fields are read for every row, whatever the "A RING" check
                        // found.
                        intvalue = string.IsNullOrEmpty(row[moleculeDBEIndex]) ? 0 : (int)Double.Parse(row[moleculeDBEIndex], ci);
                        moleculeDBEList.Add(intvalue);

                        intvalue = string.IsNullOrEmpty(row[paraffinBranchCountIndex]) ? 0 : (int)Double.Parse(row[paraffinBranchCountIndex], ci);
                        paraffinBranchCountList.Add(intvalue);

                        s3 = string.IsNullOrEmpty(row[paraffinBranchTypeIndex]) ? "" : row[paraffinBranchTypeIndex].ToUpperInvariant();
                        paraffinBranchTypeList.Add(s3);

                        s4 = string.IsNullOrEmpty(row[specialClassTypeIndex]) ? "" : row[specialClassTypeIndex].ToUpperInvariant();
                        specialClassTypeList.Add(s4);


                        // Isomer data is read only when there is a "Number of Isomers" column. The
                        // isomer component cell comes from the "Components in Signal" column,
                        // which must then exist too.
                        if (numberOfIsomersIndex >= 0)
                        {
                            intvalue = string.IsNullOrEmpty(row[numberOfIsomersIndex]) ? 0 : (int)Double.Parse(row[numberOfIsomersIndex], ci);
                            numberOfIsomersList.Add(intvalue);
                            
                            string IsomerComp = string.IsNullOrEmpty(row[compsInSignalIndex]) ? "" : row[compsInSignalIndex].ToUpperInvariant();
                            isomerCompList_temp.Add(IsomerComp);
                        }
                    }
                }

                
                // Convert lists to arrays
                comps = compList.ToArray();
                // Each field is reassigned to a new array. Arrays handed out earlier by the
                // accessors keep the old data, so callers must fetch them again after a reload.
                isomerCompList = isomerCompList_temp.ToArray();
                tbk = tbkList.ToArray();
                tbkFineTuneMin = tbkFineTuneMinList.ToArray();
                tbkFineTuneMax = tbkFineTuneMaxList.ToArray();
                mw = mwList.ToArray();
                stdDen = stdDenList.ToArray();
                stdDenFineTuneMin = stdDenFineTuneMinList.ToArray();
                stdDenFineTuneMax = stdDenFineTuneMaxList.ToArray();
                viscA = viscAList.ToArray();
                viscB = viscBList.ToArray();
                viscC = viscCList.ToArray();
                paccCount = paccCountList.ToArray();
                denA = denAList.ToArray();
                denB = denBList.ToArray();
                denC = denCList.ToArray();
                denTL = denTLList.ToArray();
                denTU = denTUList.ToArray();
                vp100F = vp100FList.ToArray();
                sulfWT = sulfWTList.ToArray();
                carbWT = carbWTList.ToArray();
                hydrWT = hydrWTList.ToArray();
                nitrWT = nitrWTList.ToArray();
                oxygWT = oxygWTList.ToArray();
                ccrWT = ccrWTList.ToArray();
                gcNum = gcNumList.ToArray();
                numCarbon = numCarbonList.ToArray();
                sidechainCN = sidechainCNList.ToArray();
                totalClass = totalClassList.ToArray();
                subClass = subClassList.ToArray();
                waxContentWT = waxContentWTList.ToArray();
                grossHeatV = grossHeatVList.ToArray();
                netHeatV = netHeatVList.ToArray();
                aromaticityFactor = aromaticityFactorList.ToArray();
                monClear = monClearList.ToArray();
                ronClear = ronClearList.ToArray();
                cetaneNumber = cetaneNumberList.ToArray();
                paraffinicCarbonNumber = paraffinicCarbonNumberList.ToArray();
                naphthenicCarbonNumber = naphthenicCarbonNumberList.ToArray();
                aromaticCarbonNumber = aromaticCarbonNumberList.ToArray();
                c13NparaffinCarbonNumber = c13NparaffinCarbonNumberList.ToArray();
                c13IsoparaffinCarbonNumber = c13IsoparaffinCarbonNumberList.ToArray();
                aromaticRings = aromaticRingsList.ToArray();
                naphthenicRings = naphthenicRingsList.ToArray();
                basicNitrogenFunctionalGroup = basicNitrogenFunctionalGroupList.ToArray();
                neutralNitrogenFunctionalGroup = neutralNitrogenFunctionalGroupList.ToArray();
                thiopheneFunctionalGroup = thiopheneFunctionalGroupList.ToArray();
                naphthenicSulfideFunctionalGroup = naphthenicSulfideFunctionalGroupList.ToArray();
                hydrogenCount = hydrogenCountList.ToArray();
                nitrogenCount = nitrogenCountList.ToArray();
                sulfurCount = sulfurCountList.ToArray();
                oxygenCount = oxygenCountList.ToArray();
                vanadiumCount = vanadiumCountList.ToArray();
                nickelCount = nickelCountList.ToArray();
                moleculeDBE = moleculeDBEList.ToArray();
                paraffinBranchCount = paraffinBranchCountList.ToArray();
                paraffinBranchType = paraffinBranchTypeList.ToArray();
                specialClassType = specialClassTypeList.ToArray();
                numberOfIsomers = numberOfIsomersList.ToArray();
                
                // infer moleRype
                molType = new int[nPure];
                // molType and isAS are sized from nPure, which equals comps.Length after the read
                // loop.
                isAS = new bool[nPure];
                // Starting at -1 means the first component never trips the ordering check.
                double prevTbk = -1;

                for (int i = 0; i < nPure; i++)
                {
                    // Boiling points are expected in ascending file order. A decrease is only
                    // traced, and loading continues.
                    if (prevTbk > tbk[i])
                    {
                        Trace.WriteLine("TB(K) for {0} is out of order", comps[i]);
                    }
                    prevTbk = tbk[i];

                    // Each ID must have at least five characters, since Substring(0, 5) throws
                    // ArgumentOutOfRangeException on a shorter one. In the chain below the first
                    // matching prefix wins, and the tests include the dash. So "AS-" is not taken
                    // by "A-", "SO2-" is not taken by "S-", "PH-" is not taken by "P-", and
                    // "CAPS-" is not taken by "CA-". For example, "AS-C12" becomes Aromatic.
                    string s2c = comps[i].Substring(0, 2);
                    string s3c = comps[i].Substring(0, 3);
                    string s4c = comps[i].Substring(0, 4);
                    string s5c = comps[i].Substring(0, 5);

                    // see MolModelCSerializer.SetComponentList for ordering and methodology
                    // this MUST match MolModelKinetics.cs, MolModelToMBReactors.cs, and MolecularBased.xml
                	if (s2c == "P-" || s2c == "I-")                                                  molType[i] = (int)MolecularType_T.Paraffin;
		            else if (s3c == "N5-" || s3c == "N6-")                                           molType[i] = (int)MolecularType_T.CycloParaffin;
		            else if (s2c == "A-" || s2c == "H-" || s3c == "AS-")                             molType[i] = (int)MolecularType_T.Aromatic;
		            else if (s2c == "M-")                                                            molType[i] = (int)MolecularType_T.Mercaptan;
		            else if (s2c == "T-" || s2c == "S-" || s4c == "SN1-")                            molType[i] = (int)MolecularType_T.ThiopheneSulfide;
		            else if (s4c == "TPS-" || s4c == "TSN-")                                         molType[i] = (int)MolecularType_T.ThiopheneSulfideS2;
		            else if (s3c == "SO-" || (s4c == "SO2-"))                                        molType[i] = (int)MolecularType_T.Sulfoxide;
		            else if (s4c == "QCO-" || (s5c == "Q2PH-"))                                      molType[i] = (int)MolecularType_T.SulfurOxygen;
		            else if (s3c == "CA-")                                                           molType[i] = (int)MolecularType_T.Carbazole;
		            else if (s4c == "CA2-")                                                          molType[i] = (int)MolecularType_T.CarbazoleN2;
		            else if ((s3c == "NS-") || (s5c == "CAPS-"))                                     molType[i] = (int)MolecularType_T.CarbazolePhenanthridine;
		            else if ((s4c == "NNO-") || (s5c == "NNO2-"))                                    molType[i] = (int)MolecularType_T.CarbazoleNOx;
		            else if (s2c == "Q-")                                                            molType[i] = (int)MolecularType_T.Quinoline;
		            else if (s3c == "Q2-" || (s4c == "QCA-"))                                        molType[i] = (int)MolecularType_T.QuinolineN2;
		            else if ((s4c == "QPS-")  || (s4c == "BNS-"))                                    molType[i] = (int)MolecularType_T.QuinolineSulfur;
		            else if (s4c == "TPH-" || (s5c == "PHPS-") || (s4c == "TNA-") || (s5c == "PSNA-")) 	molType[i] = (int)MolecularType_T.QuinolineAcridine;	// PNA-S
		            else if ((s3c == "PH-"))                                                         molType[i] = (int)MolecularType_T.Phenol;
		            else if ((s3c == "PA-"))                                                         molType[i] = (int)MolecularType_T.ParaffinAcid;
		            else if (s3c == "NA-" || (s3c == "AA-" ) || s3c == "HA-")                        molType[i] = (int)MolecularType_T.AromaticAcid;
		            else if ((s2c == "O-"))                                                          molType[i] = (int)MolecularType_T.Olefin;
		            else if ((s3c == "NI-") || s3c == "RNI")                                        molType[i] = (int)MolecularType_T.NiPorphyrin;
		            else if ((s3c == "VO-") || s3c == "RVO")                                        molType[i] = (int)MolecularType_T.VPorphyrin;                     
                else
                {
                    // An unrecognised prefix is traced, and the component keeps molType 0.
                    Trace.WriteLine("Unknown Molecular type for " + comps[i]);
                }  
            
                // Set for any ID whose first two characters are AS, such as "AS-C12". This test is
                // separate from the molType test above, which requires "AS-".
                isAS[i] = (s2c == "AS");
                }
            }

            // By this point an empty request has been replaced with the default, so the stored
            // version names the data actually parsed.
            if (assayVersion != "")
            {
                LoadedMolModelSignalVersion = assayVersion;
            }
        }
        #endregion  

        /// <summary>
        /// Returns the component count. Unless the default version is recorded, it first loads the
        /// default library and the MolModelToMBReactors map. If another version is already loaded,
        /// LoadMolModelSignalCSV("") returns at once and keeps it, so the count is that version's.
        /// Any load exception is wrapped in an ApplicationException.
        /// </summary>
        public static int NumberPure()
        {
            if (LoadedMolModelSignalVersion != DefaultMolModelSignalVersion)
            {
                try
                {
                    LoadMolModelSignalCSV("");
                    MolModelToMBReactors.LoadMolModelToMBReactorMapCSV("");
                }
                catch (Exception error)
                {
                    throw new ApplicationException("MOLECULAR LIBRARY FAILED TO LOAD (MolModelPure.csv) :", error);
                }
            }

            return nPure;
        }

        /// <summary>
        /// Works like the parameterless overload, but loads afamSelectedVersion when it differs
        /// from the recorded version. The returned count is nPure for whatever the library holds
        /// afterwards; if the versioned stream is missing, that is still the previous data.
        /// </summary>
        public static int NumberPure(string afamSelectedVersion, int assayNPure)
        {
            if (LoadedMolModelSignalVersion != afamSelectedVersion)
            {
                try
                {
                    LoadMolModelSignalCSV(afamSelectedVersion);
                    MolModelToMBReactors.LoadMolModelToMBReactorMapCSV(afamSelectedVersion);

                }
                catch (Exception error)
                {
                    throw new ApplicationException("MOLECULAR LIBRARY FAILED TO LOAD (MolModelPure.csv) :", error);
                }
            }

            return nPure;
        }
        

        /// <summary>
        /// Makes sure a library has been loaded in the same way as NumberPure, then returns the
        /// class count, 22, which does not depend on the file.
        /// </summary>
        public static int NumberType()
        {
            if (LoadedMolModelSignalVersion != DefaultMolModelSignalVersion)
            {
                try
                {
                    LoadMolModelSignalCSV("");
                    MolModelToMBReactors.LoadMolModelToMBReactorMapCSV("");
                }
                catch (Exception error)
                {
                    throw new ApplicationException("MOLECULAR LIBRARY FAILED TO LOAD (MolModelPure.csv) :", error);
                }
            }

            return nMolType;
        }

        #region Lookup molecule parameters
        /// <summary>
        /// The lookup is case-insensitive because both the stored keys and the argument are
        /// upper-cased. It returns -1 for an unknown ID. compDict is null until the first parse, so
        /// calling this earlier throws NullReferenceException.
        /// </summary>
        public static int FindComp(string compName)
        {
            int pos;
            if (!compDict.TryGetValue(compName.ToUpperInvariant(), out pos))
                pos = -1;
            return pos;
        }

        // Return "hydrocarbon" molecule name for specified index
        public static string Comp(int index)
        {
            // No range check is made beyond the array's own; valid indexes run from 0 to nPure -
            // 1.
            return comps[index];
        }

        // Return all "hydrocarbon" molecule names
        public static string[] Comp()
        {
            // Returns the stored array itself, so any change made through it is seen by every
            // caller. The same holds for every array accessor below.
            return comps;
        }

        public static string[] IsomerCompList()
        {
            // Parallel to comps only when the isomer column exists; otherwise empty.
            return isomerCompList;
        }

        /// <summary>
        /// Like the other array accessors, this returns null before the first load and a different
        /// array after each reload.
        /// </summary>
        public static double[] Tbk()
        {
            return tbk;
        }
        public static double[] TbkFineTuneMin()
        {
            return tbkFineTuneMin;
        }
        public static double[] TbkFineTuneMax()
        {
            return tbkFineTuneMax;
        }
        public static double[] MW()
        {
            return mw;
        }
        public static double[] StdDen()
        {
            return stdDen;
        }
        public static double[] StdDenFineTuneMin()
        {
            return stdDenFineTuneMin;
        }
        public static double[] StdDenFineTuneMax()
        {
            return stdDenFineTuneMax;
        }
        public static double[] ViscA()
        {
            return viscA;
        }
        public static double[] ViscB()
        {
            return viscB;
        }
        public static double[] ViscC()
        {
            return viscC;
        }
        public static double[] PACCCount()
        {
            return paccCount;
        }
        public static double[] DenA()
        {
            return denA;
        }
        public static double[] DenB()
        {
            return denB;
        }
        public static double[] DenC()
        {
            return denC;
        }
        public static double[] DenTL()
        {
            return denTL;
        }
        public static double[] DenTU()
        {
            return denTU;
        }
        public static double[] Vp100F()
        {
            return vp100F;
        }
        /// <summary>
        /// Values are fractions, already divided by 100 at load time; the other weight accessors
        /// below follow the same rule.
        /// </summary>
        public static double[] SulfWT()
        {
            return sulfWT;
        }
        public static double[] CarbWT()
        {
            return carbWT;
        }
        public static double[] HydrWT()
        {
            return hydrWT;
        }
        public static double[] NitrWT()
        {
            return nitrWT;
        }
        public static double[] OxygWT()
        {
            return oxygWT;
        }
        public static double[] CcrWT()
        {
            return ccrWT;
        }

        /// <summary>
        /// Values are MolecularType_T members cast to int, assigned from the ID prefix during
        /// loading.
        /// </summary>
        public static int[] MolType()
        {
            return molType;
        }

        /// <summary>
        /// True for IDs that start with AS, aligned with comps.
        /// </summary>
        public static bool[] IsAS()
        {
            return isAS;
        }

        /// <summary>
        /// -1 entries mark components that had no GC number in the file.
        /// </summary>
        public static int[] GcNum()
        {
            return gcNum;
        }
        public static int[] NumCarbon()
        {
            return numCarbon;
        }
        public static int[] SideChainCN()
        {
            return sidechainCN;
        }
        /// <summary>
        /// Entries are upper-case, or empty where the file cell was blank; TotalClass above follows
        /// the same rule.
        /// </summary>
        public static string[] TotalClass()
        {
            return totalClass;
        }
        public static string[] SubClass()
        {
            return subClass;
        }

        /// <summary>
        /// LINQ Count() over the fixed array gives 3.
        /// </summary>
        public static int nTotalPNAType()
        {
            return totalPNAType.Count();
        }

        /// <summary>
        /// LINQ Count() over the fixed array gives 8.
        /// </summary>
        public static int nSubPNAType()
        {
            return subPNAType.Count();
        }

        public static string[] TotalPNAType()
        {
            return totalPNAType;
        }
        /// <summary>
        /// Returns the fixed array itself, as TotalPNAType does.
        /// </summary>
        public static string[] SubPNAType()
        {
            return subPNAType;
        }


        public static double[] WaxContentWT()
        {
            return waxContentWT;
        }
        public static double[] GrossHeatV()
        {
            return grossHeatV;
        }
        public static double[] NetHeatV()
        {
            return netHeatV;
        }
        public static double[] AromaticityFactor()
        {
            return aromaticityFactor;
        }
        /// <summary>
        /// Entries equal to FEMPTY mean the file had no value; RONClear and CetaneNumber below
        /// follow the same rule.
        /// </summary>
        public static double[] MONClear()
        {
            return monClear;
        }
        public static double[] RONClear()
        {
            return ronClear;
        }
        public static double[] CetaneNumber()
        {
            return cetaneNumber;
        }
        /// <summary>
        /// Zero-length when the file had no "A RING" column; the same holds for each structure and
        /// element-count accessor down to NickelCount.
        /// </summary>
        public static int[] ParaffinicCarbonNumber()
        {
            return paraffinicCarbonNumber;
        }
        public static int[] NaphthenicCarbonNumber()
        {
            return naphthenicCarbonNumber;
        }
        public static int[] AromaticCarbonNumber()
        {
            return aromaticCarbonNumber;
        }

        public static int[] C13NMRIsoparaffinCarbonNumber()
        {
            return c13IsoparaffinCarbonNumber;
        }

        public static int[] C13NMRNparaffinCarbonNumber()
        {
            return c13NparaffinCarbonNumber;
        }


        public static int[] AromaticRings()
        {
            return aromaticRings;
        }

        public static int[] NaphthenicRings()
        {
            return naphthenicRings;
        }

        public static int[] BasicNitrogenFunctionalGroup()
        {
            return basicNitrogenFunctionalGroup;
        }

        public static int[] NeutralNitrogenFunctionalGroup()
        {
            return neutralNitrogenFunctionalGroup;
        }

        public static int[] ThiopheneFunctionalGroup()
        {
            return thiopheneFunctionalGroup;
        }

        public static int[] NaphthenicSulfideFunctionalGroup()
        {
            return naphthenicSulfideFunctionalGroup;
        }


        public static int[] HydrogenCount()
        {
            return hydrogenCount;
        }

        public static int[] NitrogenCount()
        {
            return nitrogenCount;
        }

        public static int[] SulfurCount()
        {
            return sulfurCount;
        }

        public static int[] OxygenCount()
        {
            return oxygenCount;
        }

        public static int[] VanadiumCount()
        {
            return vanadiumCount;
        }

        public static int[] NickelCount()
        {
            return nickelCount;
        }

        public static int[] MoleculeDBE()
        {
            return moleculeDBE;
        }

        public static int[] ParaffinBranchCount()
        {
            return paraffinBranchCount;
        }

        /// <summary>
        /// Upper-cased strings, empty where the file cell was blank; SpecialClassType below follows
        /// the same rule.
        /// </summary>
        public static string[] ParaffinBranchType()
        {
            return paraffinBranchType;
        }

        public static string[] SpecialClassType()
        {
            return specialClassType;
        }

        /// <summary>
        /// Zero-length when the file had no "Number of Isomers" column.
        /// </summary>
        public static int[] NumberOfIsomers()
        {
            return numberOfIsomers;
        }

        /// <summary>
        /// Returns the shared dictionary itself, so entries one caller adds are seen by all others;
        /// the two accessors below behave the same way.
        /// </summary>
        public static Dictionary<double, double[]> DynamicViscosityDictionary()
        {
            return dynamicViscosityDictionary;
        }

        public static Dictionary<double, double[]> DensityDictionary()
        {
            return densityDictionary;
        }

        public static Dictionary<double, double[]> KinematicViscosityDictionary()
        {
            return kinematicViscosityDictionary;
        }
        #endregion

        //Return component class based on index
        public static string ClassType(int index)
        {
            // Valid indexes are 0 to 21; FindClass returns positions in this same list.
            return classType[index];
        }

        public static string[] ClassType()
        {
            // Returns the fixed list itself, not a copy.
            return classType;
        }

        // Function to name molecular type based
        public static int FindClass(string name)
        {
            // Translates legacy names first, then compares case-insensitively against every class
            // name. The loop has no break, so if class names were duplicated the last match would
            // win; classType has no duplicates, so each name maps to at most one index. For
            // example, "Carbazoles" translates to "Neutral Nitrogen [N1]" and returns 8, while
            // "quinolines" has no translation and returns -1.
            int pos = -1;
            name = TranslateOldStringToNewVersion(name);
            if (name == null)
                return pos;

            name = name.ToUpperInvariant();
            for (int i = 0; i < nMolType; i++)
                if (classType[i].ToUpperInvariant() == name)
                    pos = i;

            return pos;
        }

        private static string TranslateOldStringToNewVersion(string fileString)
        {
            string newWayOfDescribingString;

            // The key must match exactly, including case. A name that is not found is returned
            // unchanged for FindClass to compare.
            if (OldVersionStringNames.TryGetValue(fileString, out newWayOfDescribingString))
            {
                return newWayOfDescribingString;
            }
            return fileString;
        }
    }
}
