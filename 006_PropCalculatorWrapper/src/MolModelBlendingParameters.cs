/*
 * Loads RON, MON and cetane-number blending parameters from a CSV read out of MolModelZip into
 * static arrays, at most once per process. Rows are read top to bottom as a small state machine. A
 * section header selects which model the following rows belong to, size rows set the array
 * dimensions, and an allocation header creates the arrays and resets the row counter j. Each later
 * data row fills row j and advances it. Results are exposed only through the static properties,
 * which stay null or at their defaults if the file is missing or a section never appears.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Blending parameters that are read in from file at startup.
    /// </summary>
    public class MolModelBlendingParameters
    {
        /// <summary>
        /// Set before the file is opened, so a missing file is not looked for again on later calls.
        /// </summary>
        private static bool loaded = false;

        public static string[] RONClassNames { get; set; }
        public static string[] RONSubclassNames { get; set; }
        /// <summary>
        /// Indexed [row, column], with one row per class/subclass pair read in the default block
        /// and one column per J component.
        /// </summary>
        public static double[,] InitialRONBlendingParameter { get; set; }
        /// <summary>
        /// Same shape as InitialRONBlendingParameter once allocated; true marks an entry for
        /// regression.
        /// </summary>
        public static bool[,] IsRONParameterRegressionActive { get; set; }
        public static double[,] RONBlendingParameter { get; set; }
        /// <summary>
        /// Counts the flags equal to 1 in the RON regression grid; the loader only ever increments
        /// it.
        /// </summary>
        public static int NumberOfRegressableRONParameters { get; set; } = 0;

        public static string[] MONClassNames { get; set; }
        public static string[] MONSubclassNames { get; set; }
        public static double[,] InitialMONBlendingParameter { get; set; }
        public static bool[,] IsMONParameterRegressionActive { get; set; }
        public static double[,] MONBlendingParameter { get; set; }
        public static int NumberOfRegressableMONParameters { get; set; } = 0;

        public static double[] InitialCetaneNumberBlendingParameter { get; set; }
        public static bool[] IsCetaneNumberParameterRegressionActive { get; set; }
        public static string[] CetaneNumberClassNames { get; set; }
        public static string[] CetaneNumberSubclassNames { get; set; }
        public static double[] CetaneNumberBlendingParameter { get; set; }
        /// <summary>
        /// Filled per lump from the cetane data rows, alongside the lump names.
        /// </summary>
        public static int[] CetaneNumberBranchRequirement { get; set; }
        public static int[] CetaneNumberAromaticRingRequirement { get; set; }
        public static int[] CetaneNumberNaphthenicRingRequirement { get; set; }
        public static int[] CetaneNumberCarbonLowerLimit { get; set; }
        public static int[] CetaneNumberCarbonUpperLimit { get; set; }
        public static int NumberOfRegressableCetaneNumberParameters { get; set; } = 0;


        /// <summary>
        /// The properties hold nothing useful until this has run. Only rows with a non-empty first
        /// and second cell drive parsing, and unknown names outside a data block are ignored.
        /// </summary>
        public static void LoadMolModelBlendingParametersFile()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;

            Stream stream = MolModelZip.OpenFile("MolModelBlendingParameters.csv");
            // A null stream ends loading with only a trace message; the properties keep their
            // defaults and the loaded flag stays set.
            if (stream == null)
            {
                Trace.WriteLine("Unable to find MolModelBlendingParameters.csv in MolecularBased.zip");
                return;
            }

            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            // One CsvRow is passed to every ReadRow call and reused for each line; the reader is
            // disposed when the block ends.
            using (CsvFileReader reader = new CsvFileReader(stream))
            {
                CsvRow row = new CsvRow();

                //parsing parameters
                NumberStyles integerStyle = NumberStyles.AllowDecimalPoint;
                // Shared by all three sections, so a MON section that omits its own size rows
                // reuses the RON sizes.
                int NumberOfI = 0;
                int NumberOfJ = 0;
                bool isParsingDefaultRONParameters = false;
                bool isParsingAllowRONParameterRegressionInEngine = false;
                bool isParsingRecognizeResearchOctaneNumberMolecularModelFile = false;

                bool isParsingDefaultMONParameters = false;
                bool isParsingAllowMONParameterRegressionInEngine = false;
                bool isParsingRecognizeMotorOctaneNumberMolecularModelFile = false;

                bool isParsingDefaultCetaneNumberParameters = false;
                bool isParsingCetaneNumberParameterRegressionActive = false;
                bool isParsingRecognizeCetaneNumberMolecularModelFile = false;

                // Index of the next data row within the current block; it restarts at 0 whenever a
                // block's arrays are allocated.
                int j = 0;
                while (reader.ReadRow(row))
                {
                    // Header rows are only seen if their second cell is also non-empty, so every
                    // section and block header needs some value in column two.
                    if (row.Count < 2 || string.IsNullOrEmpty(row[0]) || string.IsNullOrEmpty(row[1])) { continue; }

                    // Names are compared in upper case, so header spelling may use any case.
                    string param = row[0].ToUpperInvariant();

                    // Each section header switches the other two off, so only one section's block
                    // below handles any row.
                    if (param == "RESEARCH OCTANE NUMBER PARAMETERS")
                    {
                        isParsingRecognizeResearchOctaneNumberMolecularModelFile = true;
                        isParsingRecognizeMotorOctaneNumberMolecularModelFile = false;
                        isParsingRecognizeCetaneNumberMolecularModelFile = false;
                    }

                    if (param == "MOTOR OCTANE NUMBER PARAMETERS")
                    {
                        isParsingRecognizeResearchOctaneNumberMolecularModelFile = false;
                        isParsingRecognizeMotorOctaneNumberMolecularModelFile = true;
                        isParsingRecognizeCetaneNumberMolecularModelFile = false;
                    }

                    if (param == "CETANE NUMBER PARAMETERS")
                    {
                        isParsingRecognizeResearchOctaneNumberMolecularModelFile = false;
                        isParsingRecognizeMotorOctaneNumberMolecularModelFile = false;
                        isParsingRecognizeCetaneNumberMolecularModelFile = true;
                    }


                    //for RON file parsing
                    if (isParsingRecognizeResearchOctaneNumberMolecularModelFile)
                    {
                        // Size rows must come before DEFAULT BLENDING PARAMETERS, because the
                        // arrays are sized from NumberOfI and NumberOfJ at that moment; a size
                        // that fails to parse gives 0.
                        if (param == "NUMBER OF I COMPONENTS")
                        {
                            if (!int.TryParse(row[1], integerStyle, invariantCulture, out NumberOfI))
                            {
                                NumberOfI = 0;
                            }
                        }
                        else if (param == "NUMBER OF J COMPONENTS")
                        {
                            if (!int.TryParse(row[1], integerStyle, invariantCulture, out NumberOfJ))
                            {
                                NumberOfJ = 0;
                            }
                        }
                        else if (param == "DEFAULT BLENDING PARAMETERS")
                        {
                            // If this header appears again, the arrays are replaced rather than
                            // extended, and j restarts at 0.
                            RONClassNames = new string[NumberOfI];
                            RONSubclassNames = new string[NumberOfI];
                            InitialRONBlendingParameter = new double[NumberOfI, NumberOfJ];
                            isParsingDefaultRONParameters = true;
                            isParsingAllowRONParameterRegressionInEngine = false;
                            j = 0;
                        }
                        else if (param == "RESEARCH OCTANE NUMBER PARAMETER REGRESSION")
                        {
                            isParsingDefaultRONParameters = false;
                            isParsingAllowRONParameterRegressionInEngine = false;
                        }
                        else if (param == "ALLOW BLENDING PARAMETER REGRESSION IN ENGINE")
                        {
                            // The MON section uses the same key; which grid gets allocated depends
                            // only on the active section.
                            IsRONParameterRegressionActive = new bool[NumberOfI, NumberOfJ];
                            isParsingDefaultRONParameters = false;
                            isParsingAllowRONParameterRegressionInEngine = true;
                            j = 0;
                        }
                        else if (isParsingDefaultRONParameters)
                        {
                            // The row layout is class name, subclass name, then one value per J
                            // column. For the row "A,B,1.5,2" at j = 0, the names become A and B
                            // and the parameters [0,0] = 1.5 and [0,1] = 2. A cell that fails to
                            // parse leaves 0. The block may hold at most NumberOfI rows of at most
                            // NumberOfJ values, as the fixed array sizes require.
                            RONClassNames[j] = row[0];
                            RONSubclassNames[j] = row[1];

                            for (int i = 2; i < row.Count; i++)
                            {
                                double thisValue;
                                // Float with AllowThousands under the invariant culture accepts
                                // signs, exponents and thousands separators, and a period is
                                // always the decimal separator.
                                if (double.TryParse(row[i], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                                {
                                    InitialRONBlendingParameter[j, i - 2] = thisValue;
                                }
                            }
                            j++;
                        }
                        else if (isParsingAllowRONParameterRegressionInEngine)
                        {
                            int thisFlag;
                            for (int i = 2; i < row.Count; i++)
                            {
                                // A flag of 1 marks the parameter as regressable and bumps the
                                // count; any other integer clears it, and a cell that fails to
                                // parse keeps the default false.
                                if (int.TryParse(row[i], integerStyle, invariantCulture, out thisFlag))
                                {
                                    if (thisFlag == 1)
                                    {
                                        IsRONParameterRegressionActive[j, i - 2] = true;
                                        NumberOfRegressableRONParameters++;
                                    }
                                    else
                                        IsRONParameterRegressionActive[j, i - 2] = false;
                                }
                            }
                            // Regression rows fill the grid in the same order as the default
                            // block, since j picks the grid row.
                            j++;
                        }
                    }

                    //for MON file parsing
                    if (isParsingRecognizeMotorOctaneNumberMolecularModelFile)
                    {
                        // Mirrors the RON block field for field, writing to the MON arrays and
                        // closing with MOTOR OCTANE NUMBER PARAMETER REGRESSION.
                        if (param == "NUMBER OF I COMPONENTS")
                        {
                            if (!int.TryParse(row[1], integerStyle, invariantCulture, out NumberOfI))
                            {
                                NumberOfI = 0;
                            }
                        }
                        else if (param == "NUMBER OF J COMPONENTS")
                        {
                            if (!int.TryParse(row[1], integerStyle, invariantCulture, out NumberOfJ))
                            {
                                NumberOfJ = 0;
                            }
                        }
                        else if (param == "DEFAULT BLENDING PARAMETERS")
                        {
                            MONClassNames = new string[NumberOfI];
                            MONSubclassNames = new string[NumberOfI];
                            InitialMONBlendingParameter = new double[NumberOfI, NumberOfJ];
                            isParsingDefaultMONParameters = true;
                            isParsingAllowMONParameterRegressionInEngine = false;
                            j = 0;
                        }
                        else if (param == "MOTOR OCTANE NUMBER PARAMETER REGRESSION")
                        {
                            isParsingDefaultMONParameters = false;
                            isParsingAllowMONParameterRegressionInEngine = false;
                        }
                        else if (param == "ALLOW BLENDING PARAMETER REGRESSION IN ENGINE")
                        {
                            IsMONParameterRegressionActive = new bool[NumberOfI, NumberOfJ];
                            isParsingDefaultMONParameters = false;
                            isParsingAllowMONParameterRegressionInEngine = true;
                            j = 0;
                        }
                        else if (isParsingDefaultMONParameters)
                        {
                            MONClassNames[j] = row[0];
                            MONSubclassNames[j] = row[1];

                            for (int i = 2; i < row.Count; i++)
                            {
                                double thisValue;
                                if (double.TryParse(row[i], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                                {
                                    InitialMONBlendingParameter[j, i - 2] = thisValue;
                                }
                            }
                            j++;
                        }
                        else if (isParsingAllowMONParameterRegressionInEngine)
                        {
                            int thisFlag;
                            for (int i = 2; i < row.Count; i++)
                            {
                                if (int.TryParse(row[i], integerStyle, invariantCulture, out thisFlag))
                                {
                                    if (thisFlag == 1)
                                    {
                                        IsMONParameterRegressionActive[j, i - 2] = true;
                                        NumberOfRegressableMONParameters++;
                                    }
                                    else
                                        IsMONParameterRegressionActive[j, i - 2] = false;
                                }
                            }
                            j++;
                        }
                    }

                    //for cetane number file parsing
                    if (isParsingRecognizeCetaneNumberMolecularModelFile)
                    {
                        if (param == "NUMBER OF I COMPONENTS")
                        {
                            if (!int.TryParse(row[1], integerStyle, invariantCulture, out NumberOfI))
                            {
                                NumberOfI = 0;
                            }
                        }
                        else if (param == "CETANE NUMBER LUMP NAME")
                        {
                            // Eight parallel arrays indexed by lump are allocated together and
                            // filled from the same data row.
                            CetaneNumberClassNames = new string[NumberOfI];
                            CetaneNumberSubclassNames = new string[NumberOfI];
                            InitialCetaneNumberBlendingParameter = new double[NumberOfI];
                            CetaneNumberBranchRequirement = new int[NumberOfI];
                            CetaneNumberAromaticRingRequirement = new int[NumberOfI];
                            CetaneNumberNaphthenicRingRequirement = new int[NumberOfI];
                            CetaneNumberCarbonLowerLimit = new int[NumberOfI];
                            CetaneNumberCarbonUpperLimit = new int[NumberOfI];

                            isParsingDefaultCetaneNumberParameters = true;
                            isParsingCetaneNumberParameterRegressionActive = false;
                            j = 0;
                        }
                        else if (param == "CETANE NUMBER PARAMETER REGRESSION")
                        {
                            isParsingDefaultCetaneNumberParameters = false;
                            isParsingCetaneNumberParameterRegressionActive = false;
                        }
                        else if (param == "ALLOW CETANE BLENDING PARAMETER REGRESSION IN ENGINE")
                        {
                            IsCetaneNumberParameterRegressionActive = new bool[NumberOfI];
                            isParsingDefaultCetaneNumberParameters = false;
                            isParsingCetaneNumberParameterRegressionActive = true;
                            j = 0;
                        }
                        else if (isParsingDefaultCetaneNumberParameters)
                        {
                            // Reads fixed cells 2 through 7: the parameter as a double, then, as
                            // integers, the branch, aromatic ring and naphthenic ring requirements
                            // and the carbon lower and upper limits. Each cell that fails to parse
                            // leaves 0.
                            CetaneNumberClassNames[j] = row[0];
                            CetaneNumberSubclassNames[j] = row[1];

                            double thisValue;
                            if (double.TryParse(row[2], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                            {
                                InitialCetaneNumberBlendingParameter[j] = thisValue;
                            }

                            int thisValueLimit;
                            // These integer cells use the default int.TryParse, which follows the
                            // current culture and allows a sign and surrounding spaces, unlike the
                            // invariant AllowDecimalPoint parse used for flags.
                            if (int.TryParse(row[3], out thisValueLimit))
                            {
                                CetaneNumberBranchRequirement[j] = thisValueLimit;
                            }
                            if (int.TryParse(row[4], out thisValueLimit))
                            {
                                CetaneNumberAromaticRingRequirement[j] = thisValueLimit;
                            }
                            if (int.TryParse(row[5], out thisValueLimit))
                            {
                                CetaneNumberNaphthenicRingRequirement[j] = thisValueLimit;
                            }
                            if (int.TryParse(row[6], out thisValueLimit))
                            {
                                CetaneNumberCarbonLowerLimit[j] = thisValueLimit;
                            }
                            if (int.TryParse(row[7], out thisValueLimit))
                            {
                                CetaneNumberCarbonUpperLimit[j] = thisValueLimit;
                            }

                            j++;
                        }
                        else if (isParsingCetaneNumberParameterRegressionActive)
                        {
                            int thisFlag;
                            // Unlike RON and MON, cetane flags lie across a single row from cell
                            // 1, one per lump. The row "X,1,0,1" sets lumps 0 and 2 active and
                            // lump 1 inactive, and adds 2 to the count. j still advances but is
                            // not used as an index.
                            for (int i = 1; i < row.Count; i++)
                            {
                                if (int.TryParse(row[i], integerStyle, invariantCulture, out thisFlag))
                                {
                                    if (thisFlag == 1)
                                    {
                                        IsCetaneNumberParameterRegressionActive[i - 1] = true;
                                        NumberOfRegressableCetaneNumberParameters++;
                                    }
                                    else
                                        IsCetaneNumberParameterRegressionActive[i - 1] = false;
                                }
                            }
                            j++;
                        }
                    }
                }
            }
        }
    }
}
