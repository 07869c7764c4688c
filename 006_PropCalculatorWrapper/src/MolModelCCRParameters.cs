/*
 * Loads CCR calculation parameters from a CSV read out of MolModelZip into static properties, at
 * most once per process. Each row holds a key in the first cell and a number in the second. F,
 * A_1, B_1 to B_5 and B_N are recognised in any case, and every other key is ignored. A value that
 * is missing or fails to parse leaves the default in place, and a key that appears twice keeps the
 * later value.
 */
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// CCR Calculation parameters that are read in from file at startup.
    /// </summary>
    public class MolModelCCRParameters
    {
        /// <summary>
        /// Set before the file is opened, so a missing file is not retried on later calls.
        /// </summary>
        private static bool loaded = false;

        /// <summary>
        /// Defaults apply when the file or a key is absent: F and A start at 1.0, and the five B
        /// values start at 0.
        /// </summary>
        public static double InitialFParameter { get; set; } = 1.0;
        public static double InitialAParameter { get; set; } = 1.0;
        /// <summary>
        /// B_1 to B_5 fill indices 0 to 4 of this array.
        /// </summary>
        public static double[] InitialBParameter { get; set; } = new double[5];
        /// <summary>
        /// Fixed at 6; the loader does not change it.
        /// </summary>
        public static int NumberOfRegressableCCRParameters { get; set; } = 6;

        /// <summary>
        /// Of the Assay values, only AssayBNaphParameter is set here, from the B_N row.
        /// </summary>
        public static double AssayFParameter { get; set; }
        public static double AssayAParameter { get; set; }
        public static double[] AssayBParameter { get; set; }
        public static double AssayBNaphParameter { get; set; }

        public static void LoadMolModelCCRParametersFile()
        {
            if (loaded)
            {
                return;
            }
            loaded = true;

            // A null stream leaves every parameter at its default and only writes a trace message.
            Stream stream = MolModelZip.OpenFile("MolModelCCRParameters.csv");
            if (stream == null)
            {
                Trace.WriteLine("Unable to find MolModelCCRParameters.csv in MolecularBased.zip");
                return;
            }

            CultureInfo invariantCulture = CultureInfo.InvariantCulture;
            using (CsvFileReader reader = new CsvFileReader(stream))
            {
                CsvRow row = new CsvRow();

                //parsing parameters
                NumberStyles integerStyle = NumberStyles.AllowDecimalPoint;
                while (reader.ReadRow(row))
                {
                    // Rows with fewer than two cells, or with an empty key or value, are skipped.
                    if (row.Count < 2 || string.IsNullOrEmpty(row[0]) || string.IsNullOrEmpty(row[1])) { continue; }

                    string param = row[0].ToUpperInvariant();
                    double thisValue;
                    if (param == "F")
                    {
                        // Values are parsed with the invariant culture, so a period is always the
                        // decimal separator whatever the machine's culture; exponents and
                        // thousands separators are accepted.
                        if (double.TryParse(row[1], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                        {
                            InitialFParameter = thisValue;
                        }
                    }
                    else if (param == "A_1")
                    {
                        if (double.TryParse(row[1], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                        {
                            InitialAParameter = thisValue;
                        }
                    }
                    else if (param == "B_1")
                    {
                        if (double.TryParse(row[1], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                        {
                            InitialBParameter[0] = thisValue;
                        }
                    }
                    else if (param == "B_2")
                    {
                        if (double.TryParse(row[1], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                        {
                            InitialBParameter[1] = thisValue;
                        }
                    }
                    else if (param == "B_3")
                    {
                        if (double.TryParse(row[1], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                        {
                            InitialBParameter[2] = thisValue;
                        }
                    }
                    else if (param == "B_4")
                    {
                        if (double.TryParse(row[1], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                        {
                            InitialBParameter[3] = thisValue;
                        }
                    }
                    else if (param == "B_5")
                    {
                        if (double.TryParse(row[1], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                        {
                            InitialBParameter[4] = thisValue;
                        }
                    }
                    else if (param == "B_N")
                    {
                        if (double.TryParse(row[1], NumberStyles.Float | NumberStyles.AllowThousands, invariantCulture, out thisValue))
                        {
                            AssayBNaphParameter = thisValue;
                        }
                    }
                }
            }
        }
    }
}
