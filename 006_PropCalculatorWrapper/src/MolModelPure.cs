using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Diagnostics;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Modeling info per pure component
    /// </summary>
    public class MolModelPure
    {
        /// <summary>
        /// undefined value
        /// </summary>
        public static double FEMPTY = -32767.0;

        #region static fields
        /// <summary>
        /// nPure is the component count and also serves as the "loaded" flag: 0 means nothing has
        /// been loaded yet.
        /// </summary>
        static private int nPure = 0;
        /// <summary>
        /// This must equal classType.Length, since FindClass indexes classType up to this count.
        /// </summary>
        static private int nMolType = 22;
        /// <summary>
        /// The position of each name is the molType code assigned during loading and the index
        /// returned by FindClass, so entries must not be reordered or inserted.
        /// </summary>
        static private readonly string[] classType = { "Paraffins [HC]",                //0
                                                    "Naphthenes [HC]",                  //1
                                                    "Aromatics [HC]",                   //2
                                                    "Mercaptans [S1]",                  //3
                                                    "Thiophene/Sulfide [S1]",           //4
                                                    "Thiophene/Sulfide [S2]",           //5
                                                    "Sulfoxide [SOx]",                  //6
                                                    "Sulfur/Oxygen [SOx]",              //7
                                                    "Neutral Nitrogen [N1]",            //8
                                                    "Neutral Nitrogen [N2]",            //9
                                                    "Neutral Nitrogen/Sulfur [N1S1]",   //10
                                                    "Neutral Nitrogen/Oxygen [N1Ox]",   //11
                                                    "Basic Nitrogen [N1]",              //12
                                                    "Basic Nitrogen [N2]",              //13
                                                    "Basic Nitrogen/Sulfur [N1S1]",     //14
                                                    "Basic Nitrogen/Oxygen [N1Ox]",     //15
                                                    "Phenols [O1]",                     //16
                                                    "Paraffinic Acids [O2]",            //17
                                                    "Aromatic Acids [O2]",              //18
                                                    "Olefins [HC]",                     //19
                                                    "Nickel Porphyrins [Ni]",           //20
                                                    "Vanadium Porphyrins [VO]"};        //21
        /// <summary>
        /// The order is P, N, A; nTotalPNAType reports the length of this array.
        /// </summary>
        static private readonly string[] totalPNAType = { "P", "N", "A"};
        /// <summary>
        /// nSubPNAType reports the length of this array; the order is kept as listed.
        /// </summary>
        static private readonly string[] subPNAType = { "NP", "IP", "MN", "PN", "MA", "DA", "TA", "PA" };

        /// <summary>
        /// <para> Sorted 2015 predefined names set </para>
        /// <para> Old Version String Name -&gt; New Version String Name </para> 
        /// </summary>
        static Dictionary<string, string> OldVersionStringNames = new Dictionary<string, string>() { { "Carbazoles", "Neutral Nitrogen [N1]" }, { "Quinolines", "Basic Nitrogen [N1]" }, { "CARBAZOLES", "NEUTRAL NITROGEN [N1]" }, { "QUINOLINES", "BASIC NITROGEN [N1]" }, { "P", "Paraffins [HC]" }, { "N", "Naphthenes [HC]" }, { "A", "Aromatics [HC]" }, { "S", "" }, { "M",  "Mercaptans [S1]" }, { "SN", "" }, { "T", "Thiophene/Sulfide [S1]" }, { "Thiophenes [S1]", "Thiophene/Sulfide [S1]"}, { "Neutral Nitrogen", "Neutral Nitrogen [N1]" }, { "Basic Nitrogen", "Basic Nitrogen [N1]" }, { "Phenols", "Phenols [O1]" }, { "PA", "Paraffinic Acids [O2]" }, { "NA", "" }, { "AA", "Aromatic Acids [O2]" }, { "O", "Olefins [HC]" }, { "NI", "Nickel Porphyrins [Ni]" }, { "VO", "Vanadium Porphyrins [VO]" } };

        /// <summary>
        /// All per-component arrays below are parallel, indexed in file row order, and replaced
        /// together on each load. They stay null until a load succeeds.
        /// </summary>
        static private string[] comps = null;                       //PROPERTY NAME                 // Component Name
        static private double[] tbk = null;                         //PROPERTY TBK                  // Normal Boiling Point
        static private double[] tbkFineTuneMin = null;              //PROPERTY TBK_MIN              // Complex Physical Properties - Minimum Boiling Point
        static private double[] tbkFineTuneMax = null;              //PROPERTY TBK_MAX              // Complex Physical Properties - Maximum Boiling Point
        static private double[] mw = null;                          //PROPERTY MW                   // Molecular Weight
        static private double[] stdDen = null;                      //PROPERTY STDDEN               // Standard Density
        static private double[] stdDenFineTuneMin = null;           //PROPERTY STDDEN_MIN           // Complex Physical Properties - Minimum Standard Density
        static private double[] stdDenFineTuneMax = null;           //PROPERTY STDDEN_MAX           // Complex Physical Properties - Maximum Standard Density
        static private double[] viscA = null;                       //PROPERTY VISCA                // Formerly used as Viscosity Constant - ViscA

        static private double[] viscB = null;                       //PROPERTY VISCB                // Formerly used as Viscosity Constant - ViscB
        static private double[] viscC = null;                       //PROPERTY VISCC                // Formerly used as Viscosity Constant - ViscC
        static private double[] paccCount = null;                   //PROPERTY PACCCOUNT            // PACC Count
        static private double[] denA = null;                        //PROPERTY DENA                 // Formerly used as Density Constant - DenA
        static private double[] denB = null;                        //PROPERTY DENB                 // Formerly used as Density Constant - DenB
        static private double[] denC = null;                        //PROPERTY DENC                 // Formerly used as Density Constant - DenC
        static private double[] denTL = null;                       //PROPERTY DenTL                // Density Temperature Range - Low Temperature
        static private double[] denTU = null;                       //PROPERTY DenTU                // Density Temperature Range - High Temperature
        static private double[] vp100F = null;                      //PROPERTY VP100F               // Vapor Pressure @ 100F
        static private double[] sulfWT = null;                      //PROPERTY SULFWT               // Sulfur Content
        static private double[] carbWT = null;                      //PROPERTY CARBWT               // Carbon Content
        static private double[] hydrWT = null;                      //PROPERTY HYDRWT               // Hydrogen Content
        static private double[] nitrWT = null;                      //PROPERTY NITRWT               // Nitrogen Content
        static private double[] oxygWT = null;                      //PROPERTY OXYGWT               // Oxygen Content
        static private double[] ccrWT = null;                       //PROPERTY CCRWT                // Conradson Carbon Residue
        static private int[] molType = null;                        //PROPERTY MolType              // Molecular Type
        static private int[] gcNum = null;                          //PROPERTY GCNum                // Global Compound Number
        static private bool[] isAS = null;                          //PROPERTY IsAS                 // Is Asphaltene?

        static private int[] numCarbon = null;                      //PROPERTY NumCarbon            // Carbon Number
        static private int[] sidechainCN = null;                    //PROPERTY SideChainCN          // Side Chain Carbon Number
        static private string[] totalClass = null;                  //PROPERTY TotalClass           // Total PNA Type
        static private string[] subClass = null;                    //PROPERTY SubClass             // Sub PNA Type
        static private double[] waxContentWT = null;                //PROPERTY WaxContentWT         // Wax Content
        static private double[] grossHeatV = null;                  //PROPERTY GrossHeatV           // Gross Heat Value
        static private double[] netHeatV = null;                    //PROPERTY NetHeatV             // Net Heat Value
        static private double[] aromaticityFactor = null;           //PROPERTY AromaticityFactor    // Aromaticity Factor
        static private double[] monClear = null;                    //PROPERTY MONClear             // MON Clear
        static private double[] ronClear = null;                    //PROPERTY RONClear             // RON Clear
        static private double[] cetaneNumber = null;                //PROPERTY CetaneNumber         // Cetane Number

        static private int[] paraffinicCarbonNumber = null;         //PROPERTY ParaffinicCarbonNumber     // Paraffinic Carbon Number
        static private int[] naphthenicCarbonNumber = null;         //PROPERTY NaphthenicCarbonNumber     // Naphthenic Carbon Number
        static private int[] aromaticCarbonNumber = null;           //PROPERTY AromaticCarbonNumber       // Aromatic Carbon Number
        static private int[] c13NparaffinCarbonNumber = null;       //PROPERTY C13NMRNparaffinCarbonNumber   // 13C-NMR NP Carbon Number
        static private int[] c13IsoparaffinCarbonNumber = null;     //PROPERTY C13NMRIsoparaffinCarbonNumber // 13C-NMR IP Carbon Number
        static private int[] aromaticRings = null;                  //PROPERTY AromaticRings            // Aromatic Rings
        static private int[] naphthenicRings = null;                //PROPERTY NaphthenicRings          // Naphthenic Rings
        static private int[] basicNitrogenFunctionalGroup = null;   //PROPERTY BasicNitrogenFunctionalGroup     // Basic Nitrogen
        static private int[] neutralNitrogenFunctionalGroup = null; //PROPERTY NeutralNitrogenFunctionalGroup   // Neutral Nitrogen
        static private int[] thiopheneFunctionalGroup = null;       //PROPERTY ThiopheneFunctionalGroup         // Thiophene
        static private int[] naphthenicSulfideFunctionalGroup = null;   //PROPERTY NaphthenicSulfideFunctionalGroup // Naphthenic Sulfides
        static private int[] hydrogenCount = null;              //PROPERTY HydrogenCount                        // Hydrogen Count
        static private int[] nitrogenCount = null;              //PROPERTY NitrogenCount                        // Nitrogen Count
        static private int[] sulfurCount = null;                //PROPERTY SulfurCount                          // Sulfur Count
        static private int[] oxygenCount = null;                //PROPERTY OxygenCount                          // Oxygen Count
        static private int[] vanadiumCount = null;              //PROPERTY VanadiumCount                        // Vanadium Count
        static private int[] nickelCount = null;                //PROPERTY NickelCount                          // Nickel Count
        static private int[] moleculeDBE = null;                //PROPERTY MoleculeDBE                          // Molecular DBE
        static private int[] paraffinBranchCount = null;        //PROPERTY ParaffinBranchNumber                 // Paraffinic Branching Number  
        static private string[] paraffinBranchType = null;      //PROPERTY ParaffinBranchType                   // Paraffinic Branching Type
        static private string[] specialClassType = null;        //PROPERTY SpecialClassType                     // Special Class Type

        /// <summary>
        /// These dictionaries are created once and returned by reference. This class never clears
        /// them, so their contents survive a reload of the CSV.
        /// </summary>
        static private Dictionary<double, double[]> dynamicViscosityDictionary = new Dictionary<double, double[]>();
        static private Dictionary<double, double[]> densityDictionary = new Dictionary<double, double[]>();
        static private Dictionary<double, double[]> kinematicViscosityDictionary = new Dictionary<double, double[]>();
        /// <summary>
        /// The key is the upper-cased component name and the value is its row index in the parallel
        /// arrays.
        /// </summary>
        static private Dictionary<string, int> compDict;

        #endregion static fields

        #region private methods
        /// <summary>
        /// The private constructor blocks instances; all state is static.
        /// </summary>
        private MolModelPure()
        {
            // Singleton class. Cannot create instances
        }

        #endregion private methods

        #region public methods
        /// <summary>
        /// Loads properties from a datafile of pure components
        /// </summary>
        public static void LoadMolModelPureCSV(string version)
        {
            // An empty version string uses the single-argument overload; any other value is passed
            // on as the version to open.
            Stream stream;
            if (version == "")
                stream = MolModelZip.OpenFile("MolModelPure.csv");
            else
                stream = MolModelZip.OpenFile("MolModelPure.csv",version);
            // If the file is missing, the method returns before nPure is reset or any array is
            // replaced, so data from an earlier load stays in place. With nothing loaded, nPure
            // stays 0 and NumberPure and NumberType try to load again on every call.
            if (stream == null)
            {
                Trace.WriteLine("Unable to find MolModelPure.csv in MolecularBased.zip");
                return;
            }
            // The option, blending and CCR parameter files are loaded only once the pure-component
            // file has been found.
            MolModelOption.LoadMolModelOptionFile();
            MolModelBlendingParameters.LoadMolModelBlendingParametersFile();
            MolModelCCRParameters.LoadMolModelCCRParametersFile();
            // nPure is reset, and compDict is recreated at the start of parsing, so a reload
            // replaces the table instead of appending to it.
            nPure = 0;

            int cols_PropertyName = -1;
            int cols_TBK = -1;
            int cols_TBKMIN = -1;
            int cols_TBKMAX = -1;
            int cols_MW = -1;
            int cols_StdDen = -1;
            int cols_StdDenMIN = -1;
            int cols_StdDenMAX = -1;
            int cols_ViscA = -1;
            int cols_ViscB = -1;
            int cols_ViscC = -1;
            int cols_PACCCOUNT = -1;
            int cols_DenA = -1;
            int cols_DenB = -1;
            int cols_DenC = -1;
            int cols_DenTL = -1;
            int cols_DenTU = -1;
            int cols_VP100F = -1;
            int cols_SulfWT = -1;
            int cols_CarbWT = -1;
            int cols_HydrWT = -1;
            int cols_NitrWT = -1;
            int cols_OxygWT = -1;
            int cols_CCRWT = -1;
            int cols_GCNum = -1;
            int cols_CNNum = -1;
            int cols_SideChainCN = -1;
            int cols_TotalClass = -1;
            int cols_SubClass = -1;
            int cols_WaxContentWT = -1;
            int cols_GrossHeatV = -1;
            int cols_NetHeatV = -1;
            int cols_AromaticityFactor = -1;
            int cols_MONClear = -1;
            int cols_RONClear = -1;
            int cols_CetaneNumber = -1;
            int cols_ParaffinicCarbonNumber = -1;
            int cols_NaphthenicCarbonNumber = -1;
            int cols_AromaticCarbonNumber = -1;
            int cols_C13NMRNpCarbonNumber = -1;
            int cols_C13NMRIpCarbonNumber = -1;
            int cols_AromaticRings = -1;
            int cols_NaphthenicRings = -1;
            int cols_BasicNitrogenFunctionalGroup = -1;
            int cols_NeutralNitrogenFunctionalGroup = -1;
            int cols_ThiopheneFunctionalGroup = -1;
            int cols_NaphthenicSulfideFunctionalGroup = -1;
            int cols_HydrogenCount = -1;
            int cols_NitrogenCount = -1;
            int cols_SulfurCount = -1;
            int cols_OxygenCount = -1;
            int cols_VanadiumCount = -1;
            int cols_NickelCount = -1;
            int cols_MoleculeDBE = -1;
            int cols_ParaffinBranchNumber = -1;
            int cols_ParaffinBranchType = -1;
            int cols_SpecialClassType = -1;
            int numCols = -1;

            // This is only the initial capacity of each list, set to avoid regrowth on large
            // files; it is not a limit on rows.
            const int initValue = 44000;
            List<string> compList = new List<string>(initValue);

            List<double> tbkCSVList = new List<double>(initValue);
            List<double> tbkMinCSVList = new List<double>(initValue);
            List<double> tbkMaxCSVList = new List<double>(initValue);
            List<double> mwCSVList = new List<double>(initValue);
            List<double> stdDenCSVList = new List<double>(initValue);
            List<double> stdDenMinCSVList = new List<double>(initValue);
            List<double> stdDenMaxCSVList = new List<double>(initValue);
            List<double> viscACSVList = new List<double>(initValue);
            List<double> viscBCSVList = new List<double>(initValue);
            List<double> viscCCSVList = new List<double>(initValue);
            List<double> paccCountCSVList = new List<double>(initValue);
            List<double> denACSVList = new List<double>(initValue);
            List<double> denBCSVList = new List<double>(initValue);
            List<double> denCCSVList = new List<double>(initValue);
            List<double> denTLCSVList = new List<double>(initValue);
            List<double> denTUCSVList = new List<double>(initValue);
            List<double> vp100FCSVList = new List<double>(initValue);
            List<double> sulfWTCSVList = new List<double>(initValue);
            List<double> carbWTCSVList = new List<double>(initValue);
            List<double> hydrWTCSVList = new List<double>(initValue);
            List<double> nitrWTCSVList = new List<double>(initValue);
            List<double> oxygWTCSVList = new List<double>(initValue);
            List<double> ccrWTCSVList = new List<double>(initValue);
            List<int> gcNumCSVList = new List<int>(initValue);
            List<int> cnNumCSVList = new List<int>(initValue);
            List<int> sidechainCNCSVList = new List<int>(initValue);
            List<string> totalClassCSVList = new List<string>(initValue);
            List<string> subClassCSVList = new List<string>(initValue);
            List<double> waxContentWTCSVList = new List<double>(initValue);
            List<double> grossHeatVCSVList = new List<double>(initValue);
            List<double> netHeatVCSVList = new List<double>(initValue);
            List<double> aromaticityFactorCSVList = new List<double>(initValue);
            List<double> monClearCSVList = new List<double>(initValue);
            List<double> ronClearCSVList = new List<double>(initValue);
            List<double> cetaneNumberCSVList = new List<double>(initValue);
            List<int> paraffinicCarbonNumberCSVList = new List<int>(initValue);
            List<int> naphthenicCarbonNumberCSVList = new List<int>(initValue);
            List<int> aromaticCarbonNumberCSVList = new List<int>(initValue);
            List<int> c13NMRNpCarbonNumberCSVList = new List<int>(initValue);
            List<int> c13NMRIpCarbonNumberCSVList = new List<int>(initValue);
            List<int> aromaticRingsCSVList = new List<int>(initValue);
            List<int> naphthenicRingsCSVList = new List<int>(initValue);
            List<int> basicNitrogenFunctionalGroupCSVList = new List<int>(initValue);
            List<int> neutralNitrogenFunctionalGroupCSVList = new List<int>(initValue);
            List<int> thiopheneFunctionalGroupCSVList = new List<int>(initValue);
            List<int> naphthenicSulfideFunctionalGroupCSVList = new List<int>(initValue);
            List<int> hydrogenCountCSVList = new List<int>(initValue);
            List<int> nitrogenCountCSVList = new List<int>(initValue);
            List<int> sulfurCountCSVList = new List<int>(initValue);
            List<int> oxygenCountCSVList = new List<int>(initValue);
            List<int> vanadiumCountCSVList = new List<int>(initValue);
            List<int> nickelCountCSVList = new List<int>(initValue);
            List<int> moleculeDBECSVList = new List<int>(initValue);
            List<int> paraffinBranchNumberCSVList = new List<int>(initValue);
            List<string> paraffinBranchTypeCSVList = new List<string>(initValue);
            List<string> specialClassTypeCSVList = new List<string>(initValue);

            compDict = new Dictionary<string, int>();
            // The invariant culture is captured once and used for every double.Parse below.
            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            using (var csv = new CsvFileReader(stream))
            {
                CsvRow row = new CsvRow();
                while (csv.ReadRow(row))
                {
                    // Blank lines, and rows whose first cell is empty, are skipped. A data row
                    // without a component ID is dropped together with all of its values.
                    if (row.Count < 1 || row[0] == "") //make sure it isn't empty
                        continue;
                    string s = row[0].ToUpperInvariant();
                    // A header row is recognised only by its first cell matching "COMP. ID" in any
                    // case. A later header row re-maps the columns it names for the rows that
                    // follow; columns it omits keep their earlier index.
                    if (s == "COMP. ID") // field header
                    {
                        for (int i = 0; i < row.Count; i++)
                        {
                            s = row[i].ToUpperInvariant();
                            // The tests run in order and the first matching prefix wins, so their
                            // order matters. "TB(K)" has no space, so the "TB (K) FT MIN/MAX"
                            // headers do not match it. "MW" and "CN" use Equals, so longer headers
                            // that begin with those letters are not taken. If two headers map to
                            // the same field, the later column wins.
                            if (s.StartsWith("COMP. ID"))
                                cols_PropertyName = i; //"Comp. ID"
                            else if (s.StartsWith("TB(K)"))
                                cols_TBK = i; // "TB(K)"
                            else if (s.StartsWith("TB (K) FT MIN"))
                                cols_TBKMIN = i; // "TB (K) FT Min"
                            else if (s.StartsWith("TB (K) FT MAX"))
                                cols_TBKMAX = i; // "TB (K) FT Max"
                            else if (s.Equals("MW"))
                                cols_MW = i; // "MW"
                            else if (s.StartsWith("D288"))
                                cols_StdDen = i; // "D288: Std Density"
                            else if (s.StartsWith("D60F FT MIN"))
                                cols_StdDenMIN = i; // "D60F FT Min"
                            else if (s.StartsWith("D60F FT MAX"))
                                cols_StdDenMAX = i; // "D60F FT Max"
                            else if (s.StartsWith("VAI"))
                                cols_ViscA = i; // "VAI"
                            else if (s.StartsWith("VBI"))
                                cols_ViscB = i; // "VBI"
                            else if (s.StartsWith("VCI"))
                                cols_ViscC = i; // "VCI"
                            else if (s.StartsWith("PACCCOUNT"))
                                cols_PACCCOUNT = i; // "PACCCOUNT"
                            else if (s.StartsWith("DAI"))
                                cols_DenA = i; // "DAI"
                            else if (s.StartsWith("DBI"))
                                cols_DenB = i; // "DBI"
                            else if (s.StartsWith("DCI"))
                                cols_DenC = i; // "DCI"
                            else if (s.StartsWith("DTL"))
                                cols_DenTL = i; // "DTL"
                            else if (s.StartsWith("DTU"))
                                cols_DenTU = i; // "DTU"
                            else if (s.StartsWith("VP-100F"))
                                cols_VP100F = i; // "VP-100F"
                            else if (s.StartsWith("SULFUR WT"))
                                cols_SulfWT = i; // "Sulfur Wt fraction"
                            else if (s.StartsWith("CARBON"))
                                cols_CarbWT = i; // "Carbon Wt fraction"
                            else if (s.StartsWith("HYDROGEN WT"))
                                cols_HydrWT = i; // "Hydrogen Wt fraction"
                            else if (s.StartsWith("NITROGEN WT"))
                                cols_NitrWT = i; // "Nitrogen Wt fraction"
                            else if (s.StartsWith("OXYGEN WT"))
                                cols_OxygWT = i; // "Oxygen Wt fraction"
                            else if (s.StartsWith("CCR"))
                                cols_CCRWT = i; // "CCRWT fraction"
                            else if (s.StartsWith("COMP#") || s.StartsWith("GC#"))
                                cols_GCNum = i; // "Comp# Global compound number"
                            else if (s.Equals("CN"))
                                cols_CNNum = i; // "CN" Carbon Number
                            else if (s.StartsWith("SIDE CHAIN CN"))
                                cols_SideChainCN = i; // "Side Chain CN"
                            else if (s.StartsWith("TOTAL CLASS"))
                                cols_TotalClass = i; // "Total Class"
                            else if (s.StartsWith("SUB CLASS"))
                                cols_SubClass = i; // "Sub Class"
                            else if (s.StartsWith("WAX CONTENT"))
                                cols_WaxContentWT = i; // "Wax Content (wt fraction)"
                            else if (s.StartsWith("GROSSHEAT"))
                                cols_GrossHeatV = i; // "Gross Heat (J/kg)"
                            else if (s.StartsWith("NETHEAT"))
                                cols_NetHeatV = i; // "Net Heat (J/kg)"
                            else if (s.StartsWith("AROMATICITYFACTOR"))
                                cols_AromaticityFactor = i; // "Aromaticity Factor"
                            else if (s.StartsWith("MON"))
                                cols_MONClear = i; // "MON"
                            else if (s.StartsWith("RON"))
                                cols_RONClear = i; // "RON"
                            else if (s.StartsWith("CETANENO"))
                                cols_CetaneNumber = i; // "Cetane No"
                            else if (s.StartsWith("PARAFFINIC CARBON NO."))
                                cols_ParaffinicCarbonNumber = i; // "Paraffinic carbon No."
                            else if (s.StartsWith("NAPHTHENIC CARBON NO."))
                                cols_NaphthenicCarbonNumber = i; // "Naphthenic carbon No."
                            else if (s.StartsWith("AROMATIC CARBON NO."))
                                cols_AromaticCarbonNumber = i; // "Aromatic carbon No."
                            else if (s.StartsWith("C13-NMR NP CARBON NO."))
                                cols_C13NMRNpCarbonNumber = i; // "13C-NMR NP carbon No."
                            else if (s.StartsWith("C13-NMR IP CARBON NO."))
                                cols_C13NMRIpCarbonNumber = i; // "13C-NMR IP carbon No."
                            else if (s.StartsWith("A RING"))
                                cols_AromaticRings = i; // "Aromatic rings"
                            else if (s.StartsWith("N RING"))
                                cols_NaphthenicRings = i; // "Naphthenic rings"
                            else if (s.StartsWith("BASIC N"))
                                cols_BasicNitrogenFunctionalGroup = i; // "Basic N"
                            else if (s.StartsWith("NEUTRAL N"))
                                cols_NeutralNitrogenFunctionalGroup = i; // "Neutral N"
                            else if (s.StartsWith("THIOPHENE"))
                                cols_ThiopheneFunctionalGroup = i; // "Thiophene"
                            else if (s.StartsWith("NAPHETHENIC SULFIDE"))
                                cols_NaphthenicSulfideFunctionalGroup = i;// "Naphthenic sulfide"
                            else if (s.StartsWith("HYDROGEN COUNT"))
                                cols_HydrogenCount = i; // "Hydrogen count"
                            else if (s.StartsWith("NITROGEN COUNT"))
                                cols_NitrogenCount = i; // "Nitrogen count"
                            else if (s.StartsWith("SULFUR COUNT"))
                                cols_SulfurCount = i; // "Sulfur count"
                            else if (s.StartsWith("OXYGEN COUNT"))
                                cols_OxygenCount = i; // "Oxygen count"
                            else if (s.StartsWith("VI COUNT") || s.StartsWith("VO COUNT"))
                                cols_VanadiumCount = i;// "Vanadium count"
                            else if (s.StartsWith("NI COUNT"))
                                cols_NickelCount = i; // "Nickel count"
                            else if (s.StartsWith("DBE"))
                                cols_MoleculeDBE = i; // "DBE"
                            else if (s.StartsWith("PARAFFIN BRANCH NUMBER"))
                                cols_ParaffinBranchNumber = i; // "Paraffin branch number"
                            else if (s.StartsWith("PARAFFIN BRANCHING TYPE"))
                                cols_ParaffinBranchType = i; // "Paraffin branching type"
                            else if (s.StartsWith("SPECIAL CLASS TYPE"))
                                cols_SpecialClassType = i; // "Special Class Type"
                        }
                        // numCols is the highest index among these six columns only, and it sets
                        // how far each data row is padded below. If a header lacks all six,
                        // numCols stays -1 and no padding happens.
                        numCols = Math.Max(cols_CetaneNumber, cols_NaphthenicSulfideFunctionalGroup);
                        numCols = Math.Max(numCols, cols_NickelCount);
                        numCols = Math.Max(numCols, cols_NaphthenicRings);
                        numCols = Math.Max(numCols, cols_MoleculeDBE);
                        numCols = Math.Max(numCols, cols_SpecialClassType);
                    }
                    else if (cols_PropertyName >= 0) //only read when a field descriptor header is present in a data file
                    {
                        // Short rows are padded with empty cells up to numCols, so the lookups
                        // below find "" instead of running past the row's end. Missing trailing
                        // cells then take the same defaults as cells left blank in the file.
                        while (row.Count <= numCols)
                            row.Add("");
                        compList.Add(row[cols_PropertyName].ToUpperInvariant());
                        // Names are keyed upper-case, and Dictionary.Add throws on a repeated key.
                        // Component IDs must therefore be unique ignoring case, and FindComp
                        // matches them the same way.
                        compDict.Add(row[cols_PropertyName].ToUpperInvariant(), nPure);
                        // nPure is the index shared by every parallel array. Each list below must
                        // get exactly one entry per data row, in this order, or comps[i] and the
                        // property at i stop matching.
                        nPure++;
                        int intBuf = -1;
                        double doubleBuf;
                        // An empty GC number is stored as -1, not 0 as most other integer columns
                        // are, so a missing number stays distinguishable from a real 0.
                        if (!string.IsNullOrEmpty(row[cols_GCNum]))
                        {
                            intBuf = int.Parse(row[cols_GCNum]);
                        }
                        gcNumCSVList.Add(intBuf);
                        // Numeric cells are read with the invariant culture, so "." is the decimal
                        // separator whatever the machine locale is. A blank cell becomes 0.0.
                        doubleBuf = string.IsNullOrEmpty(row[cols_TBK]) ? 0.0 : double.Parse(row[cols_TBK], invariantCulture);
                        tbkCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_TBKMIN]) ? 0.0 : double.Parse(row[cols_TBKMIN], invariantCulture);
                        tbkMinCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_TBKMAX]) ? 0.0 : double.Parse(row[cols_TBKMAX], invariantCulture);
                        tbkMaxCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_MW]) ? 0.0 : double.Parse(row[cols_MW], invariantCulture);
                        mwCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_StdDen]) ? 0.0 : double.Parse(row[cols_StdDen], invariantCulture);
                        stdDenCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_StdDenMIN]) ? 0.0 : double.Parse(row[cols_StdDenMIN], invariantCulture);
                        stdDenMinCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_StdDenMAX]) ? 0.0 : double.Parse(row[cols_StdDenMAX], invariantCulture);
                        stdDenMaxCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_ViscA]) ? 0.0 : double.Parse(row[cols_ViscA], invariantCulture);
                        viscACSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_ViscB]) ? 0.0 : double.Parse(row[cols_ViscB], invariantCulture);

                        viscBCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_ViscC]) ? 0.0 : double.Parse(row[cols_ViscC], invariantCulture);
                        viscCCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_PACCCOUNT]) ? 0.0 : double.Parse(row[cols_PACCCOUNT], invariantCulture);
                        paccCountCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_DenA]) ? 0.0 : double.Parse(row[cols_DenA], invariantCulture);
                        denACSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_DenB]) ? 0.0 : double.Parse(row[cols_DenB], invariantCulture);
                        denBCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_DenC]) ? 0.0 : double.Parse(row[cols_DenC], invariantCulture);
                        denCCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_DenTL]) ? 0.0 : double.Parse(row[cols_DenTL], invariantCulture);
                        denTLCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_DenTU]) ? 0.0 : double.Parse(row[cols_DenTU], invariantCulture);
                        denTUCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_VP100F]) ? 0.0 : double.Parse(row[cols_VP100F], invariantCulture);
                        vp100FCSVList.Add(doubleBuf);
                        // Element contents are read as weight percent and stored as fractions, 0
                        // to 1. For example, "3.5" becomes 0.035. The same 0.01 scaling applies to
                        // carbon, hydrogen, nitrogen, oxygen and CCR below.
                        doubleBuf = string.IsNullOrEmpty(row[cols_SulfWT]) ? 0.0 : 0.01 * double.Parse(row[cols_SulfWT], invariantCulture);
                        sulfWTCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_CarbWT]) ? 0.0 : 0.01 * double.Parse(row[cols_CarbWT], invariantCulture);
                        carbWTCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_HydrWT]) ? 0.0 : 0.01 * double.Parse(row[cols_HydrWT], invariantCulture);
                        hydrWTCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_NitrWT]) ? 0.0 : 0.01 * double.Parse(row[cols_NitrWT], invariantCulture);
                        nitrWTCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_OxygWT]) ? 0.0 : 0.01 * double.Parse(row[cols_OxygWT], invariantCulture);
                        oxygWTCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_CCRWT]) ? 0.0 : 0.01 * double.Parse(row[cols_CCRWT], invariantCulture);
                        ccrWTCSVList.Add(doubleBuf);

                        intBuf = string.IsNullOrEmpty(row[cols_CNNum]) ? 0 : int.Parse(row[cols_CNNum]);
                        cnNumCSVList.Add(intBuf);
                        intBuf = string.IsNullOrEmpty(row[cols_SideChainCN]) ? 0 : int.Parse(row[cols_SideChainCN]);
                        sidechainCNCSVList.Add(intBuf);
                        // Class strings are stored upper-case; a blank cell stays "".
                        string strBuf1 = string.IsNullOrEmpty(row[cols_TotalClass]) ? "" : row[cols_TotalClass].ToUpperInvariant();
                        totalClassCSVList.Add(strBuf1);
                        string strBuf2 = string.IsNullOrEmpty(row[cols_SubClass]) ? "" : row[cols_SubClass].ToUpperInvariant();
                        subClassCSVList.Add(strBuf2);
                        // Wax content is also read as a percent and stored as a fraction; for
                        // example, "12" becomes 0.12.
                        doubleBuf = string.IsNullOrEmpty(row[cols_WaxContentWT]) ? 0.0 : 0.01 * double.Parse(row[cols_WaxContentWT], invariantCulture);
                        waxContentWTCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_GrossHeatV]) ? 0.0 : double.Parse(row[cols_GrossHeatV], invariantCulture);
                        grossHeatVCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_NetHeatV]) ? 0.0 : double.Parse(row[cols_NetHeatV], invariantCulture);
                        netHeatVCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_AromaticityFactor]) ? 0.0 : double.Parse(row[cols_AromaticityFactor], invariantCulture);
                        aromaticityFactorCSVList.Add(doubleBuf);
                        // MON, RON and cetane number default to FEMPTY rather than 0.0, so a
                        // missing rating can be told apart from a real zero. Callers should test
                        // for FEMPTY before using these values.
                        doubleBuf = string.IsNullOrEmpty(row[cols_MONClear]) ? FEMPTY : double.Parse(row[cols_MONClear], invariantCulture);
                        monClearCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_RONClear]) ? FEMPTY : double.Parse(row[cols_RONClear], invariantCulture);
                        ronClearCSVList.Add(doubleBuf);
                        doubleBuf = string.IsNullOrEmpty(row[cols_CetaneNumber]) ? FEMPTY : double.Parse(row[cols_CetaneNumber], invariantCulture);
                        cetaneNumberCSVList.Add(doubleBuf);

                        // This block runs only when an "A RING" column exists. Without it, none of
                        // these seventeen lists get entries, and their arrays end up with length
                        // zero instead of nPure.
                        if (cols_AromaticRings >= 0)
                        {
                            intBuf = string.IsNullOrEmpty(row[cols_ParaffinicCarbonNumber]) ? 0 : int.Parse(row[cols_ParaffinicCarbonNumber]);
                            paraffinicCarbonNumberCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_NaphthenicCarbonNumber]) ? 0 : int.Parse(row[cols_NaphthenicCarbonNumber]);
                            naphthenicCarbonNumberCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_AromaticCarbonNumber]) ? 0 : int.Parse(row[cols_AromaticCarbonNumber]);
                            aromaticCarbonNumberCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_C13NMRNpCarbonNumber]) ? 0 : int.Parse(row[cols_C13NMRNpCarbonNumber]);
                            c13NMRNpCarbonNumberCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_C13NMRIpCarbonNumber]) ? 0 : int.Parse(row[cols_C13NMRIpCarbonNumber]);
                            c13NMRIpCarbonNumberCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_AromaticRings]) ? 0 : int.Parse(row[cols_AromaticRings]);
                            aromaticRingsCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_NaphthenicRings]) ? 0 : int.Parse(row[cols_NaphthenicRings]);
                            naphthenicRingsCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_BasicNitrogenFunctionalGroup]) ? 0 : int.Parse(row[cols_BasicNitrogenFunctionalGroup]);
                            basicNitrogenFunctionalGroupCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_NeutralNitrogenFunctionalGroup]) ? 0 : int.Parse(row[cols_NeutralNitrogenFunctionalGroup]);
                            neutralNitrogenFunctionalGroupCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_ThiopheneFunctionalGroup]) ? 0 : int.Parse(row[cols_ThiopheneFunctionalGroup]);
                            thiopheneFunctionalGroupCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_NaphthenicSulfideFunctionalGroup]) ? 0 : int.Parse(row[cols_NaphthenicSulfideFunctionalGroup]);
                            naphthenicSulfideFunctionalGroupCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_HydrogenCount]) ? 0 : int.Parse(row[cols_HydrogenCount]);
                            hydrogenCountCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_NitrogenCount]) ? 0 : int.Parse(row[cols_NitrogenCount]);
                            nitrogenCountCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_SulfurCount]) ? 0 : int.Parse(row[cols_SulfurCount]);
                            sulfurCountCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_OxygenCount]) ? 0 : int.Parse(row[cols_OxygenCount]);
                            oxygenCountCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_VanadiumCount]) ? 0 : int.Parse(row[cols_VanadiumCount]);
                            vanadiumCountCSVList.Add(intBuf);
                            intBuf = string.IsNullOrEmpty(row[cols_NickelCount]) ? 0 : int.Parse(row[cols_NickelCount]);
                            nickelCountCSVList.Add(intBuf);
                        }
                        // DBE, branch count and the string columns below are read whether or not
                        // the ring columns exist, so they always stay aligned with comps.
                        intBuf = string.IsNullOrEmpty(row[cols_MoleculeDBE]) ? 0 : int.Parse(row[cols_MoleculeDBE]);
                        moleculeDBECSVList.Add(intBuf);

                        intBuf = string.IsNullOrEmpty(row[cols_ParaffinBranchNumber]) ? 0 : int.Parse(row[cols_ParaffinBranchNumber]);
                        paraffinBranchNumberCSVList.Add(intBuf);
                        string strBuf = string.IsNullOrEmpty(row[cols_ParaffinBranchType]) ? "" : row[cols_ParaffinBranchType].ToUpperInvariant();
                        paraffinBranchTypeCSVList.Add(strBuf);
                        string strBuf3 = string.IsNullOrEmpty(row[cols_SpecialClassType]) ? "" : row[cols_SpecialClassType].ToUpperInvariant();
                        specialClassTypeCSVList.Add(strBuf3);
                    }
                }

                // The lists become arrays only after the whole file is read. Index i in every
                // array refers to comps[i] and to the value stored for that name in compDict.
                comps = compList.ToArray();
                tbk = tbkCSVList.ToArray();
                tbkFineTuneMin = tbkMinCSVList.ToArray();
                tbkFineTuneMax = tbkMaxCSVList.ToArray();
                mw = mwCSVList.ToArray();
                stdDen = stdDenCSVList.ToArray();
                stdDenFineTuneMin = stdDenMinCSVList.ToArray();
                stdDenFineTuneMax = stdDenMaxCSVList.ToArray();
                viscA = viscACSVList.ToArray();
                viscB = viscBCSVList.ToArray();
                viscC = viscCCSVList.ToArray();
                paccCount = paccCountCSVList.ToArray();
                denA = denACSVList.ToArray();
                denB = denBCSVList.ToArray();
                denC = denCCSVList.ToArray();
                denTL = denTLCSVList.ToArray();
                denTU = denTUCSVList.ToArray();
                vp100F = vp100FCSVList.ToArray();
                sulfWT = sulfWTCSVList.ToArray();
                carbWT = carbWTCSVList.ToArray();
                hydrWT = hydrWTCSVList.ToArray();
                nitrWT = nitrWTCSVList.ToArray();
                oxygWT = oxygWTCSVList.ToArray();
                ccrWT = ccrWTCSVList.ToArray();
                gcNum = gcNumCSVList.ToArray();
                numCarbon = cnNumCSVList.ToArray();
                sidechainCN = sidechainCNCSVList.ToArray();
                totalClass = totalClassCSVList.ToArray();
                subClass = subClassCSVList.ToArray();
                waxContentWT = waxContentWTCSVList.ToArray();
                grossHeatV = grossHeatVCSVList.ToArray();
                netHeatV = netHeatVCSVList.ToArray();
                aromaticityFactor = aromaticityFactorCSVList.ToArray();
                monClear = monClearCSVList.ToArray();
                ronClear = ronClearCSVList.ToArray();
                cetaneNumber = cetaneNumberCSVList.ToArray();
                paraffinicCarbonNumber = paraffinicCarbonNumberCSVList.ToArray();
                naphthenicCarbonNumber = naphthenicCarbonNumberCSVList.ToArray();
                aromaticCarbonNumber = aromaticCarbonNumberCSVList.ToArray();
                c13NparaffinCarbonNumber = c13NMRNpCarbonNumberCSVList.ToArray();
                c13IsoparaffinCarbonNumber = c13NMRIpCarbonNumberCSVList.ToArray();
                aromaticRings = aromaticRingsCSVList.ToArray();
                naphthenicRings = naphthenicRingsCSVList.ToArray();
                basicNitrogenFunctionalGroup = basicNitrogenFunctionalGroupCSVList.ToArray();
                neutralNitrogenFunctionalGroup = neutralNitrogenFunctionalGroupCSVList.ToArray();
                thiopheneFunctionalGroup = thiopheneFunctionalGroupCSVList.ToArray();
                naphthenicSulfideFunctionalGroup = naphthenicSulfideFunctionalGroupCSVList.ToArray();
                hydrogenCount = hydrogenCountCSVList.ToArray();
                nitrogenCount = nitrogenCountCSVList.ToArray();
                sulfurCount = sulfurCountCSVList.ToArray();
                oxygenCount = oxygenCountCSVList.ToArray();
                vanadiumCount = vanadiumCountCSVList.ToArray();
                nickelCount = nickelCountCSVList.ToArray();
                moleculeDBE = moleculeDBECSVList.ToArray();
                paraffinBranchCount = paraffinBranchNumberCSVList.ToArray();
                paraffinBranchType = paraffinBranchTypeCSVList.ToArray();
                specialClassType = specialClassTypeCSVList.ToArray();

                // These two arrays are derived from the names rather than read from columns, so
                // they are sized from nPure.
                molType = new int[nPure];
                isAS = new bool[nPure];

                double buf1 = -1.0;
                for (int i = 0; i < nPure; i++)
                {
                    // Boiling points are expected in ascending file order. An out-of-order row is
                    // only traced, not reordered. buf1 starts at -1, so the first row is never
                    // flagged unless its TB(K) is negative.
                    if (buf1 > tbk[i])
                        Trace.WriteLine("TB(K) for {0} is out of order", comps[i]);
                    buf1 = tbk[i];

                    // All four prefixes are cut before any test runs, so every component name must
                    // be at least five characters long. A shorter name makes Substring throw and
                    // ends the load.
                    string comp2 = comps[i].Substring(0, 2);
                    string comp3 = comps[i].Substring(0, 3);
                    string comp4 = comps[i].Substring(0, 4);
                    string comp5 = comps[i].Substring(0, 5);
                    // A type is chosen from the name prefix. Each number set here is the index of
                    // the matching entry in classType, for example "Q2-" gives 13, "Basic Nitrogen
                    // [N2]". The tests run in order and the first match wins. Most prefixes
                    // include the dash, so for example "SO-" does not fall into the "S-" branch.
                    if (comp2 == "P-" || comp2 == "I-")
                        molType[i] = 0; // Paraffins
                    else if (comp3 == "N5-" || comp3 == "N6-")
                        molType[i] = 1; // Naphthenes
                    else if (comp2 == "A-" || comp2 == "H-" || comp3 == "AS-")
                        molType[i] = 2; // Aromatics
                    else if (comp2 == "M-")
                        molType[i] = 3; // Mercaptans
                    else if (comp2 == "T-" || comp2 == "S-" || comp4 == "SN1-")
                        molType[i] = 4; // Sulfides
                    else if (comp4 == "TPS-" || comp4 == "TSN-")
                        molType[i] = 5; // Sulfides
                    else if (comp3 == "SO-" || comp4 == "SO2-")
                        molType[i] = 6; // Sulfoxides
                    else if (comp4 == "QCO-" || comp5 == "Q2PH-")
                        molType[i] = 7; // PhenolSulfides
                    else if (comp3 == "CA-")
                        molType[i] = 8; // Carbazoles
                    else if (comp4 == "CA2-")
                        molType[i] = 9; // Carbazoles
                    else if (comp3 == "NS-" || comp5 == "CAPS-")
                        molType[i] = 10; // Carbazoles
                    else if (comp4 == "NNO-" || comp5 == "NNO2-")
                        molType[i] = 11; // Carbazoles
                    else if (comp2 == "Q-")
                        molType[i] = 12; // Quinolines
                    else if (comp3 == "Q2-" || comp4 == "QCA-")
                        molType[i] = 13; // Quinolines
                    else if (comp4 == "QPS-" || comp4 == "BNS-")
                        molType[i] = 14; // Quinolines
                    else if (comp4 == "TPH-" || comp5 == "PHPS-" || comp4 == "TNA-" || comp5 == "PSNA-")
                        molType[i] = 15; // Quinolines
                    else if (comp3 == "PH-")
                        molType[i] = 16; // Phenols
                    else if (comp3 == "PA-")
                        molType[i] = 17; // PA
                    else if (comp3 == "NA-" || comp3 == "AA-" || comp3 == "HA-")
                        molType[i] = 18; // AA
                    else if (comp2 == "O-")
                        molType[i] = 19; // Olefins
                    else if (comp3 == "NI-" || comp3 == "RNI")
                        molType[i] = 20; // Ni
                    else if (comp3 == "VO-" || comp3 == "RVO")
                        molType[i] = 21; // VO
                    else
                    {
                        // No branch matched, so molType[i] keeps its default of 0, which is the
                        // Paraffins index. Only the trace message marks the row.
                        Trace.WriteLine("Unknown Molecular type for " + comps[i]);
                    }
                    // This depends only on the first two letters, apart from molType. Any name
                    // starting with "AS" is flagged, including the "AS-" names typed as aromatics
                    // above.
                    isAS[i] = comp2 == "AS";
                }
            }
        }

        /// <summary>
        /// number of materials in the molecular table based on the data file
        /// </summary>
        /// <returns></returns>
        public static int NumberPure() 
        {
            // The table is loaded on first use. nPure == 0 is the only "not loaded" test, so an
            // empty or missing file triggers a reload attempt on each call.
            if (nPure == 0)
                LoadMolModelPureCSV("");
            return nPure; 
        }

        /// <summary>
        /// number of molecular types
        /// </summary>
        /// <returns></returns>
        public static int NumberType()
        {
            // The count returned is the fixed nMolType; the load is triggered only so the table is
            // ready for the caller.
            if (nPure == 0)
                LoadMolModelPureCSV("");
            return nMolType; 
        }

        /// <summary>
        /// finds index of a compound by name
        /// </summary>
        /// <param name="compName">component name</param>
        /// <returns></returns>
        public static int FindComp(string compName)
        {
            int ret;
           
            // compDict is created only inside LoadMolModelPureCSV, so a load must have run before
            // this is called. The lookup ignores case because names were stored upper-case. An
            // unknown name returns -1.
            if (!compDict.TryGetValue(compName.ToUpperInvariant(), out ret))
                ret = -1;
             
            return ret;
        }

        /// <summary>
        /// component name
        /// </summary>
        /// <param name="index">index or the compound</param>
        /// <returns>name</returns>
        public static string Comp(int index)
        {
            // There is no bounds check. An index from FindComp must be tested for -1 before it is
            // used here.
            return comps[index];
        }

        /// <summary>
        /// returns list of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static string[] Comp()
        {
            // The internal array itself is returned, so changes made by a caller are seen by every
            // other user of the table. The same holds for every array getter below.
            return comps;
        }
        
        /// <summary>
        /// returns list of boiling temperature(K) of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] Tbk()
        {
            return tbk;
        }
        /// <summary>
        /// returns list of boiling temperature(K) of all available minimum molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] TbkFineTuneMin()
        {
            return tbkFineTuneMin;
        }
        /// <summary>
        /// returns list of boiling temperature(K) of all available maximum molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] TbkFineTuneMax()
        {
            return tbkFineTuneMax;
        }

        /// <summary>
        /// returns list of molecular weight of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] MW()
        {
            return mw;
        }

        /// <summary>
        /// returns list of density at reference (15.55C) of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] StdDen()
        {
            return stdDen;
        }

        /// <summary>
        /// returns list of minimum density at reference (15.55C) of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] StdDenFineTuneMin()
        {
            return stdDenFineTuneMin;
        }

        /// <summary>
        /// returns list of maximum density at reference (15.55C) of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] StdDenFineTuneMax()
        {
            return stdDenFineTuneMax;
        }

        /// <summary>
        /// returns list of viscosity A parameters of all available molecular components, order as per data file
        /// (used for viscosity correlation)
        /// </summary>
        /// <returns></returns>
        public static double[] ViscA()
        {
            return viscA;
        }

        /// <summary>
        /// returns list of viscosity B parameters of all available molecular components, order as per data file
        /// (used for viscosity correlation)
        /// </summary>
        /// <returns></returns>
        public static double[] ViscB()
        {
            return viscB;
        }

        /// <summary>
        /// returns list of viscosity C parameters of all available molecular components, order as per data file
        /// (used for viscosity correlation)
        /// </summary>
        /// <returns></returns>
        public static double[] ViscC()
        {
            return viscC;
        }

        /// <summary>
        /// returns list of PACCCount parameters of all available molecular components, order as per data file
        /// (used for viscosity correlation)
        /// </summary>
        /// <returns></returns>
        public static double[] PACCCount()
        {
            return paccCount;
        }

        /// <summary>
        /// returns list of Density A parameters of all available molecular components, order as per data file
        /// (used for density correlation)
        /// </summary>
        /// <returns></returns>
        public static double[] DenA()
        {
            return denA;
        }

        /// <summary>
        /// returns list of Density B parameters of all available molecular components, order as per data file
        /// (used for density correlation)
        /// </summary>
        /// <returns></returns>
        public static double[] DenB()
        {
            return denB;
        }

        /// <summary>
        /// returns list of Density C parameters of all available molecular components, order as per data file
        /// (used for density correlation)
        /// </summary>
        /// <returns></returns>
        public static double[] DenC()
        {
            return denC;
        }

        /// <summary>
        /// returns list of zero based temperature of tangency parameters of all available molecular components, order as per data file
        /// (used for density correlation)
        /// </summary>
        /// <returns></returns>
        public static double[] DenTL()
        {
            return denTL;
        }

        /// <summary>
        /// returns list of zero based temperature of tangency parameters of all available molecular components, order as per data file
        /// (used for density correlation)
        /// </summary>
        /// <returns></returns>
        public static double[] DenTU()
        {
            return denTU;
        }

        /// <summary>
        /// returns list of vapor presure parameters of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] Vp100F()
        {
            return vp100F;
        }

        /// <summary>
        /// returns list of weight fraction sulfur (0 - 1) of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] SulfWT()
        {
            return sulfWT;
        }

        /// <summary>
        /// returns list of carbon content (0 - 1) of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] CarbWT()
        {
            return carbWT;
        }

        /// <summary>
        /// returns list of hydrogen content (0 - 1) of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] HydrWT()
        {
            return hydrWT;
        }

        /// <summary>
        /// returns list of nitrogen content (0 - 1) of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] NitrWT()
        {
            return nitrWT;
        }

        /// <summary>
        /// returns list of oxygen content (0 - 1) of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] OxygWT()
        {
            return oxygWT;
        }
        
        /// <summary>
        /// returns list of Conradson carbon residue content (0 - 1) of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static double[] CcrWT()
        {
            return ccrWT;
        }

        /// <summary>
        /// returns list of molecular type of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static int[] MolType()
        {
            return molType;
        }

        /// <summary>
        /// returns list of asphaltene flags of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static bool[] IsAS()
        {
            return isAS;
        }

        /// <summary>
        /// returns list of GC numbers of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static int[] GcNum()
        {
            return gcNum;
        }

        ///  <summary>
        ///  returns list of carbon numbers of all available molecular components, order as per data file
        ///  </summary>
        ///  <returns></returns>
        public static int[] NumCarbon()
        {
            return numCarbon;
        }

        /// <summary>
        /// returns list of side chain carbon numbers of all available molecular components, order as per data file
        /// </summary>
        /// <returns></returns>
        public static int[] SideChainCN()
        {
            return sidechainCN;
        }

        ///  <summary>
        ///  returns list of total class type of all available molecular components, order as per data file
        ///  </summary>
        ///  <returns></returns>
        public static string[] TotalClass()
        {
            return totalClass;
        }

        ///  <summary>
        ///  returns list of subclass type of all available molecular components, order as per data file
        ///  </summary>
        ///  <returns></returns>
        public static string[] SubClass()
        {
            return subClass;
        }

        /// <summary>
        /// returns number of molecular total class names
        /// </summary>
        /// <returns></returns>
        public static int nTotalPNAType()
        {
            // On an array, Count() is the array length, which is 3 here.
            return MolModelPure.totalPNAType.Count();
        }

        /// <summary>
        /// returns number of molecular subclass names
        /// </summary>
        /// <returns></returns>
        public static int nSubPNAType()
        {
            return MolModelPure.subPNAType.Count();
        }

        /// <summary>
        /// returns list of ipac names of all available molecular total classes, order as per data file
        /// </summary>
        /// <returns></returns>
        public static string[] TotalPNAType()
        {
            return totalPNAType;
        }

        /// <summary>
        /// returns list of ipac names of all available molecular subclasses, order as per data file
        /// </summary>
        /// <returns></returns>
        public static string[] SubPNAType()
        {
            return subPNAType;
        }

        /// <summary>
        /// wax content weight percentage
        /// </summary>
        public static double[] WaxContentWT()
        {
            return waxContentWT;
        }

        /// <summary>
        /// gross heat value
        /// </summary>
        public static double[] GrossHeatV()
        {
            return grossHeatV;
        }

        /// <summary>
        /// net heat value
        /// </summary>
        public static double[] NetHeatV()
        {
            return netHeatV;
        }

        /// <summary>
        /// aromaticity factor
        /// </summary>
        public static double[] AromaticityFactor()
        {
            return aromaticityFactor;
        }

        /// <summary>
        /// MON clear
        /// </summary>
        public static double[] MONClear()
        {
            return monClear;
        }

        /// <summary>
        /// RON clear
        /// </summary>
        public static double[] RONClear()
        {
            return ronClear;
        }

        /// <summary>
        /// cetane number
        /// </summary>
        public static double[] CetaneNumber()
        {
            return cetaneNumber;
        }

        /// <summary>
        /// paraffinic carbon number
        /// </summary>
        public static int[] ParaffinicCarbonNumber()
        {
            return paraffinicCarbonNumber;
        }

        /// <summary>
        /// naphthenic carbon number
        /// </summary>
        public static int[] NaphthenicCarbonNumber()
        {
            return naphthenicCarbonNumber;
        }

        /// <summary>
        /// aromatic carbon number
        /// </summary>
        public static int[] AromaticCarbonNumber()
        {
            return aromaticCarbonNumber;
        }

        /// <summary>
        /// Isoparaffin carbon number
        /// </summary>
        public static int[] C13NMRIsoparaffinCarbonNumber()
        {
            return c13IsoparaffinCarbonNumber;
        }

        /// <summary>
        /// Normal paraffin carbon number
        /// </summary>
        public static int[] C13NMRNparaffinCarbonNumber()
        {
            return c13NparaffinCarbonNumber;
        }

        /// <summary>
        /// aromatic ring number
        /// </summary>
        public static int[] AromaticRings()
        {
            return aromaticRings;
        }

        /// <summary>
        /// naphthenic ring number
        /// </summary>
        public static int[] NaphthenicRings()
        {
            return naphthenicRings;
        }

        /// <summary>
        /// basic nitrogen functional group
        /// </summary>
        public static int[] BasicNitrogenFunctionalGroup()
        {
            return basicNitrogenFunctionalGroup;
        }

        /// <summary>
        /// neutral nitrogen functional group
        /// </summary>
        public static int[] NeutralNitrogenFunctionalGroup()
        {
            return neutralNitrogenFunctionalGroup;
        }

        /// <summary>
        /// thiophene functional group
        /// </summary>
        public static int[] ThiopheneFunctionalGroup()
        {
            return thiopheneFunctionalGroup;
        }

        /// <summary>
        /// naphthenic sulfide functional group
        /// </summary>
        public static int[] NaphthenicSulfideFunctionalGroup()
        {
            return naphthenicSulfideFunctionalGroup;
        }

        /// <summary>
        /// hydrogen count
        /// </summary>
        public static int[] HydrogenCount()
        {
            return hydrogenCount;
        }

        /// <summary>
        /// nitrogen count
        /// </summary>
        public static int[] NitrogenCount()
        {
            return nitrogenCount;
        }

        /// <summary>
        /// sulfur count
        /// </summary>
        public static int[] SulfurCount()
        {
            return sulfurCount;
        }

        /// <summary>
        /// oxygen count
        /// </summary>
        public static int[] OxygenCount()
        {
            return oxygenCount;
        }

        /// <summary>
        /// vanadium count
        /// </summary>
        public static int[] VanadiumCount()
        {
            return vanadiumCount;
        }

        /// <summary>
        /// nickel count
        /// </summary>
        public static int[] NickelCount()
        {
            return nickelCount;
        }

        /// <summary>
        /// molecular DBE counts
        /// </summary>
        public static int[] MoleculeDBE()
        {
            return moleculeDBE;
        }

        /// <summary>
        /// paraffin branch counts
        /// </summary>
        public static int[] ParaffinBranchCount()
        {
            return paraffinBranchCount;
        }

        /// <summary>
        /// paraffin branch type
        /// </summary>
        public static string[] ParaffinBranchType()
        {
            return paraffinBranchType;
        }

        /// <summary>
        /// special class type
        /// </summary>
        public static string[] SpecialClassType()
        {
            return specialClassType;
        }

        /// <summary>
        /// dynamic viscosity
        /// </summary>
        public static Dictionary<double, double[]> DynamicViscosityDictionary()
        {
            // The shared dictionary itself is returned; entries a caller adds are visible to all
            // other callers.
            return dynamicViscosityDictionary;
        }

        /// <summary>
        /// density dictionary
        /// </summary>
        public static Dictionary<double, double[]> DensityDictionary()
        {
            return densityDictionary;
        }

        /// <summary>
        /// kinematic viscosity
        /// </summary>
        public static Dictionary<double, double[]> KinematicViscosityDictionary()
        {
            return kinematicViscosityDictionary;
        }

        /// <summary>
        /// class type by index
        /// </summary>
        public static string ClassType(int index)
        {
            // The index must be 0 to 21; molType values are in that range.
            return classType[index];
        }

        /// <summary>
        /// gets the array
        /// </summary>
        public static string[] ClassType()
        {
            // The internal array itself is returned, so writing to it changes the names FindClass
            // matches against.
            return classType;
        }

        /// <summary>
        /// searches for numerica index of a class by its name
        /// </summary>
        /// <param name="name">name of class (case insensitive) </param>
        /// <returns></returns>
        public static int FindClass(string name)
        {
            int ret = -1;

            // Names from older files are mapped to current class names first. For example,
            // "Quinolines" becomes "Basic Nitrogen [N1]", which is index 12, and "P" becomes
            // "Paraffins [HC]", index 0. Entries mapped to "" match no class, so they return -1.
            name = TranslateOldStringToNewVersion(name);
            if (name == null)
                return ret;

            // Both sides are upper-cased, so the match ignores case once translation is done.
            name = name.ToUpperInvariant();
            // The loop does not stop at a match, so the last match wins. The classType names are
            // distinct, so at most one matches.
            for (int i = 0; i < nMolType; i++)
                if (classType[i].ToUpperInvariant() == name)
                    ret = i;

            return ret;
        }

        /// <summary>
        /// Translate older file string to new file string
        /// </summary>
        private static string TranslateOldStringToNewVersion(string fileString)
        {
            // The lookup is exact and case-sensitive, which is why the table lists both mixed-case
            // and upper-case forms. A string not in the table is returned unchanged.
            if (OldVersionStringNames.TryGetValue(fileString, out string newString))
            {
                return newString;
            }
            return fileString;
        }
        #endregion public methods

    }
}
