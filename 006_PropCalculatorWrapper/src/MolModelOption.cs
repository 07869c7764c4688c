/*
 * Holds shared molecular-model settings as static properties with built-in defaults, and
 * overwrites them once from the CSV resource MolModelOption.csv returned by MolModelZip.OpenFile.
 * LoadMolModelOptionFile reads name/value rows, upper-cases the first cell, and matches it against
 * fixed keys to update one property each. A few keys update flags on the nested PrintMCIsomerList
 * class instead. Unknown keys are ignored. Since every value is process-wide static state, code
 * that needs the file's values should call the loader before reading them, and later calls change
 * nothing.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BelneLia.TorroRex
{
    namespace PropCalculatorWrapper
    {

        /// <summary>
        /// Static-only settings holder: the defaults below stay in force for any key the CSV omits
        /// or whose value cannot be parsed.
        /// </summary>
        public class MolModelOption
        {
            #region File Loader Function

            /// <summary>
            /// Public setter, so resetting it to false lets the next LoadMolModelOptionFile call
            /// read the file again over the current values.
            /// </summary>
            public static bool Loaded { get; set; } = false;

            public static double StdSum { get; set; } = 0.0025;
            /// <summary>
            /// Kept as is unless a SLOPPY row supplies another value.
            /// </summary>
            public static double SloppyAmt { get; set; } = 16.666666666666668;
            public static bool FineTune { get; set; } = false;
            /// <summary>
            /// Sized once, at type initialization, to the number of entries
            /// MolModelSignal.ClassType() returns then; every entry starts false until an
            /// ISOMERSCALEDOWN row sets it.
            /// </summary>
            public static bool[] IsomerScaleDown { get; set; } = new bool[MolModelSignal.ClassType().Length];
            /// <summary>
            /// Replaced by the value of a CUTOFFFBPINC row.
            /// </summary>
            public static double CutoffFBP { get; set; } = 9999.0;
            /// <summary>
            /// This and the next two limits come from the second, third and fourth cells of an
            /// ASPHALTENESELECTION row.
            /// </summary>
            public static double AsphalteneAromaticFactorLowerLimit { get; set; } = 50;
            public static double AsphalteneMolecularWeightLowerLimit { get; set; } = 200;
            public static double AsphalteneTbLowerLimit { get; set; } = 400;
            /// <summary>
            /// Read by truncating the parsed double toward zero: 2.7 becomes 2 and -2.7 becomes -2;
            /// ASTotalCNShift below is read the same way.
            /// </summary>
            public static int T2TotalCNShift { get; set; } = 0;
            public static bool AsphalteneComputation { get; set; } = false;
            public static int ASTotalCNShift { get; set; } = 0;
            public static bool UseModeAndVariance { get; set; } = false;
            public static bool ViscosityIndexCalculation { get; set; } = false;
            public static bool PeakGuidanceSwitch { get; set; } = false;
            public static double StandardLiquidDensityLimit { get; set; } = 2000;
            public static bool MolModelSignalOn { get; set; } = false;
            /// <summary>
            /// Holds only 0, 1 or 2 after loading; any other number in the NORMALORLIGHTORHEAVY row
            /// maps to 0.
            /// </summary>
            public static int NormalLightHeavyFlag { get; set; } = 0;
            public static bool UseCaseRegressionUtility { get; set; } = false;
            /// <summary>
            /// Set to 1 only when a key containing CETANENUMBER has the value 1.0, otherwise 0.
            /// </summary>
            public static int CetaneNumberCalculationOption { get; set; } = 0;
            public static bool PrintMCSpecialPRIComposition { get; set; } = false;
            public static bool PrintMCtoMBReactorArray { get; set; } = false;
            public static bool PrintMCComposition { get; set; } = false;
            public static bool PrintMCPureComponentList { get; set; } = false;
            public static bool PrintMCGCComposition { get; set; } = false;

            public static void LoadMolModelOptionFile()
            {
                if (Loaded)
                    return;
                // Set before the resource is opened, so a missing file is reported once and later
                // calls do not try again; the defaults stay in place.
                Loaded = true;
                Stream resource = MolModelZip.OpenFile("MolModelOption.csv");
                // A missing resource is only traced, not thrown, so the program carries on with
                // the default settings.
                if (resource == null)
                {
                    System.Diagnostics.Trace.WriteLine("Unable to find MolModelOption.csv in MolecularBased.zip");
                    return;
                }

                // Invariant culture makes "0.5" parse the same way on every machine, whatever its
                // regional decimal separator.
                CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
                using (CsvFileReader parse = new CsvFileReader(resource))
                {
                    // A single CsvRow object is handed to ReadRow on every pass of the loop below.
                    CsvRow row = new CsvRow();
                    // Only a decimal point and a leading sign are accepted: "-1.5" parses, but
                    // "1e3", "1,000" or a value with surrounding spaces fails, and the row is
                    // skipped.
                    NumberStyles style = System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign;
                    while (parse.ReadRow(row))
                    {
                        double tempValue;
                        // Every row, including the multi-cell ones, needs a non-empty name and a
                        // numeric second cell; otherwise the whole row is skipped, even if later
                        // cells are valid.
                        if (!(row.Count >= 2
                              && !String.IsNullOrEmpty(row[0])
                              && !String.IsNullOrEmpty(row[1])
                              && double.TryParse(row[1], style, culture, out tempValue)))
                            continue;
                        // Matching ignores case but not spacing: "fine tune" matches, while a name
                        // with a trailing space matches nothing and is ignored.
                        string upperName = row[0].ToUpperInvariant();
                        if (upperName == "STDSUM")
                            StdSum = tempValue;
                        else if (upperName == "SLOPPY")
                            SloppyAmt = tempValue;
                        else if (upperName == "CN_RON_MON_CASEREGRESSION")
                        {
                            // Can only switch the option on: a value of 0.5 or below leaves it as
                            // it was, including true from an earlier row.
                            if (tempValue > 0.5)
                                UseCaseRegressionUtility = true;
                        }
                        else if (upperName == "FINETUNE" || upperName == "FINE TUNE")
                            FineTune = tempValue != 0.0;
                        else if (upperName == "ISOMERSCALEDOWN")
                        {
                            // One value per class must follow the name; with five classes the row
                            // needs at least six cells, or no entry is changed.
                            if (row.Count() < MolModelSignal.ClassType().Length + 1)
                            {
                                continue;  // cannot process row
                            }
                            for (int n = 0; n < MolModelSignal.ClassType().Length; n++)
                            {
                                double h;
                                // A cell that fails to parse leaves that class's entry unchanged,
                                // while the others in the row are still applied.
                                if (double.TryParse(row[n + 1], style, culture, out h))
                                {
                                    IsomerScaleDown[n] = h != 0.0;
                                }
                            }
                        }
                        else if (upperName == "CUTOFFFBPINC")
                            CutoffFBP = tempValue;
                        else if (upperName == "ASPHALTENESELECTION")
                        {
                            double val;
                            // row[1] already parsed into tempValue, so this first limit is always
                            // replaced when the key matches.
                            if (double.TryParse(row[1], style, culture, out val))
                            {
                                AsphalteneAromaticFactorLowerLimit = val;
                            }
                            // The trailing cells are optional; a short row leaves the remaining
                            // limits at their current values.
                            if (row.Count > 2 && double.TryParse(row[2], style, culture, out val))
                            {
                                AsphalteneMolecularWeightLowerLimit = val;
                            }
                            if (row.Count > 3 && double.TryParse(row[3], style, culture, out val))
                            {
                                AsphalteneTbLowerLimit = val;
                            }
                            if (row.Count > 4 && double.TryParse(row[4], style, culture, out val))
                            {
                                // Only exactly 1.0 enables the computation; any other parsed
                                // number disables it, and a missing fifth cell leaves it
                                // unchanged.
                                if (val == 1.0)
                                    AsphalteneComputation = true;
                                else
                                    AsphalteneComputation = false;
                            }
                        }
                        else if (upperName == "T2TOTALCNSHIFT")
                            T2TotalCNShift = (int)tempValue;
                        else if (upperName == "PEAKGUIDANCE")
                        {
                            // Only exactly 1.0 turns the switch on; 0, 2 or 0.5 all leave it off.
                            if (tempValue == 0.0)
                                PeakGuidanceSwitch = false;
                            else if (tempValue == 1.0)
                                PeakGuidanceSwitch = true;
                            else
                                PeakGuidanceSwitch = false;  // Default
                        }


                        else if (upperName == "ASTOTALCNSHIFT")
                            ASTotalCNShift = (int)tempValue;
                        else if (upperName == "REGRESSBYMODEANDVARIANCE")
                        {
                            // Like the next two flags, this one can only be turned on here: a
                            // value other than 1.0 does not reset a true set by an earlier row.
                            if (tempValue == 1.0)
                            {
                                UseModeAndVariance = true;
                            }
                        }
                        else if (upperName == "STDLIQUIDDENSITYUPPERLIMIT")
                            StandardLiquidDensityLimit = tempValue;
                        else if (upperName == "VISCOSITYINDEXCALCULATION")
                        {
                            if (tempValue == 1.0)
                            {
                                ViscosityIndexCalculation = true;
                            }
                        }
                        else if (upperName == "MOLMODELSIGNALON")
                        {
                            if (tempValue == 1.0)
                            {
                                MolModelSignalOn = true;
                            }
                        }
                        else if (upperName == "NORMALORLIGHTORHEAVY")
                        {
                            // A fractional value such as 1.5 matches no case and falls back to 0.
                            if (tempValue == 0.0)
                            {
                                NormalLightHeavyFlag = 0;
                            }
                            else if (tempValue == 1.0)
                            {
                                NormalLightHeavyFlag = 1;
                            }
                            else if (tempValue == 2.0)
                            {
                                NormalLightHeavyFlag = 2;
                            }
                            else
                            {
                                NormalLightHeavyFlag = 0;
                            }

                        }
                        else if (upperName == "PURE COMPONENT SIGNALS REPORT")
                        {
                            // This and the following report rows set a PrintMCIsomerList flag:
                            // exactly 1.0 gives true and any other number gives false, so a later
                            // row can switch a flag back off.
                            if (tempValue == 1.0)
                            {
                                PrintMCIsomerList.PureComponents = true;
                            }
                            else
                            {
                                PrintMCIsomerList.PureComponents = false;
                            }
                        }
                        else if (upperName == "LUMP COMPONENT SIGNALS REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCIsomerList.LumpComponents = true;
                            }
                            else
                            {
                                PrintMCIsomerList.LumpComponents = false;
                            }
                        }
                        else if (upperName == "ADVANCED ANALYTICAL DATA SIGNALS REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCIsomerList.AdvancedAnalyticalDataComponents = true;
                            }
                            else
                            {
                                PrintMCIsomerList.AdvancedAnalyticalDataComponents = false;
                            }
                        }
                        else if (upperName == "PROBABILITY DISTRIBUTION SIGNALS REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCIsomerList.ProbabilityDistributionComponents = true;
                            }
                            else
                            {
                                PrintMCIsomerList.ProbabilityDistributionComponents = false;
                            }
                        }
                        else if (upperName == "ALL ASSAY SIGNALS REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCIsomerList.AllAssayComponents = true;
                            }
                            else
                            {
                                PrintMCIsomerList.AllAssayComponents = false;
                            }
                        }
                        else if (upperName == "UNIQUE ASSAY SIGNALS REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCIsomerList.AllUniqueAssayComponents = true;
                            }
                            else
                            {
                                PrintMCIsomerList.AllUniqueAssayComponents = false;
                            }
                        }
                        else if (upperName == "ALL FINE TUNE ASSAY SIGNALS REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCIsomerList.AllAssayComponentsAfterFineTune = true;
                            }
                            else
                            {
                                PrintMCIsomerList.AllAssayComponentsAfterFineTune = false;
                            }
                        }
                        else if (upperName == "FINAL COMPOSITION SIGNALS REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCIsomerList.AllAssayComponentsAfterCharacterization = true;
                            }
                            else
                            {
                                PrintMCIsomerList.AllAssayComponentsAfterCharacterization = false;
                            }
                        }
                        else if (upperName == "PRI DHA COMPOSITION REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCSpecialPRIComposition = true;
                            }
                            else
                            {
                                PrintMCSpecialPRIComposition = false;
                            }
                        }
                        else if (upperName == "MB REACTOR REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCtoMBReactorArray = true;
                            }
                            else
                            {
                                PrintMCtoMBReactorArray = false;
                            }
                        }
                        else if (upperName == "MOLECULAR CHARACTERIZATION COMPOSITIONS REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCComposition = true;
                            }
                            else
                            {
                                PrintMCComposition = false;
                            }
                        }
                        else if (upperName == "MOLECULAR CHARACTERIZATION PURE COMPONENT COMPOSITIONS REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCPureComponentList = true;
                            }
                            else
                            {
                                PrintMCPureComponentList = false;
                            }
                        }
                        else if (upperName.Contains("CETANENUMBER"))
                        {
                            if (tempValue == 1.0)
                            {
                                CetaneNumberCalculationOption = 1;
                            }
                            else
                            {
                                CetaneNumberCalculationOption = 0;
                            }
                        }
                        // A separate if, not part of the else-if chain, so the same row that sets
                        // PrintMCPureComponentList also gives PrintMCGCComposition the same value.
                        if (upperName == "MOLECULAR CHARACTERIZATION PURE COMPONENT COMPOSITIONS REPORT")
                        {
                            if (tempValue == 1.0)
                            {
                                PrintMCGCComposition = true;
                            }
                            else
                            {
                                PrintMCGCComposition = false;
                            }
                        }
                    }
                }
            }


            /// <summary>
            /// Nested report flags, all false by default, filled from the rows whose names end in
            /// "SIGNALS REPORT"; they share the loader's one-time Loaded guard.
            /// </summary>
            public static class PrintMCIsomerList
            {
                public static bool PureComponents { get; set; } = false;
                public static bool LumpComponents { get; set; } = false;
                public static bool AdvancedAnalyticalDataComponents { get; set; } = false;
                public static bool ProbabilityDistributionComponents { get; set; } = false;
                public static bool AllAssayComponents { get; set; } = false;
                public static bool AllUniqueAssayComponents { get; set; } = false;
                public static bool AllAssayComponentsAfterFineTune { get; set; } = false;
                public static bool AllAssayComponentsAfterCharacterization { get; set; } = false;
            }
            #endregion File Loader Function
        }
    }
}
