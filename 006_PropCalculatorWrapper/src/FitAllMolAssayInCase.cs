/*
 * Fits a case's regression parameters by driving a nonlinear solver loaded from aos_nl2sol.dll,
 * then prints a table comparing specified values with the calculated values before and after the
 * fit. RunNLESolver creates the solver factory and sets its options from RegressionInfo. It wraps
 * the case data, vary data and parameter array in a FitAllMolAssayInCaseNLA and lets the solver
 * step until it stops returning AMOS_MORE. The outcome goes back through regInfo (status flag,
 * status text, iteration count) and through the boolean result. The report is written after the
 * solver and factory are disposed, and it reads only from the NLA object and the case's compiled
 * cut data.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using AMOS;
using AMOSNonLinear;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Holds only the static entry point; there is no instance state, so every call builds and
    /// disposes its own solver.
    /// </summary>
    public class FitAllMolAssayInCase
    {

        /// <summary>
        /// Runs one regression on CaseFitData and returns true only when the last solver step ends
        /// with AMOS_OK. A failure to load the solver library returns false without changing
        /// regInfo. Otherwise regInfo.statusFlag, statusText and numberIter are always rewritten,
        /// and the report goes to the wrapper's message handler.
        /// </summary>
        [STAThread]
        static public bool RunNLESolver
        (
           CaseFitData CaseFitData,
           PropCalculatorWrapper wrapper,
           double[] paramForRegression,
           List<VaryData> vdata,
           RegressionInfo regInfo)
        {
            // The same handler is passed to the NLA and to the solver, so their output and this
            // method's report go to one device.
            IAMOSMessagesHandler msgHandler = wrapper.AosMsgHandler();

            IAMOSNonLinearEquationSolverFactory solverFactory = null;
            // Any exception from loading the native library is caught here, so a missing or
            // mismatched solver DLL comes back as a false result rather than a thrown error.
            try
            {
                solverFactory = new NonLinearSolverFactory("aos_nl2sol.dll");
            }
            catch
            {
                msgHandler.WriteToOutputDevice("RunNLESolver: Failed to load aos_nl2sol solver.  Please verify that\n");
                msgHandler.WriteToOutputDevice("  the required Aspen Open Solver of the correct version is installed.\n");
                return false;
            }

            // These options are set on the factory before CreateSolver is called on it. MaxIter
            // and RelFTol come from the caller's RegressionInfo; the rest are fixed.
            IAMOSParameterTable parTab = solverFactory as IAMOSParameterTable;
            parTab.SetParameter("ParPrt", 0);
            parTab.SetParameter("X0Prt", 1);
            parTab.SetParameter("SolPrt", 1);
            parTab.SetParameter("StatPrt", 1);
            parTab.SetParameter("NumJac", 1);
            parTab.SetParameter("EpsFcn", 1.0e-12);
            parTab.SetParameter("MaxIter", regInfo.regMaxIter);
            parTab.SetParameter("RelFTol", regInfo.regTol);

            // The NLA gets paramForRegression and vdata together with the case data, and it keeps
            // the per-entry values and residuals (actValue0, F0, F) that the report prints later.
            FitAllMolAssayInCaseNLA nla = new FitAllMolAssayInCaseNLA
                (CaseFitData,
                 msgHandler,
                 vdata,
                 paramForRegression);
            IAMOSNonLinearEquationSolver solver;
            // The solver is built around the NLA, so the NLA has to exist first.
            solverFactory.CreateSolver(nla, msgHandler, out solver);
            // The back reference can only be handed over after CreateSolver has produced the
            // solver, which gives the NLA and the solver a link in both directions.
            nla.SetSolver(solver);

            AMOSretcode ret;
            int numIter = 0;
            // SS_FIRST is sent exactly once to start the solve. Each following step uses SS_NEXT
            // for as long as the solver answers AMOS_MORE. Any other return code ends the loop and
            // is judged below.
            ret = solver.SolveStep(AMOSSolverDirective.SS_FIRST, out numIter);
            while (ret == AMOSretcode.AMOS_MORE)
            {
                ret = solver.SolveStep(AMOSSolverDirective.SS_NEXT, out numIter);
            }

            // Success is assumed first and replaced below when the final code is anything but
            // AMOS_OK.
            regInfo.statusFlag = 1;
            regInfo.statusText = "Converged";
            
            object val;
            // The extended table is optional. When the cast gives null, a failed run keeps flag 2
            // and "Not Converged", and numberIter is not touched.
            IAMOSExtendedParameterTable pTable = solver as IAMOSExtendedParameterTable;
            if (ret != AMOSretcode.AMOS_OK)
            {
                regInfo.statusFlag = 2;
                regInfo.statusText = "Not Converged";
                if (pTable != null)
                {
                    // The solver's own status code replaces flag 2. Only codes 2, 5, 6 and 7 get a
                    // specific text; any other code keeps "Not Converged" with that code as the
                    // flag.
                    pTable.GetInfo("STATUS", out val);
                    // A null STATUS is stored as 0. For example, a failed run whose table gives no
                    // STATUS ends with statusFlag 0 and statusText "Not Converged".
                    int retVal = val == null ? 0 : (int)val;
                    regInfo.statusFlag = retVal;
                    if (retVal == 2) regInfo.statusText = "Iteration limit";
                    else if (retVal == 5) regInfo.statusText = "Possibly false convergence";
                    else if (retVal == 6) regInfo.statusText = "Bad input or undefined function at starting point";
                    else if (retVal == 7) regInfo.statusText = "Incorrect bounds";
                }
                msgHandler.WriteToOutputDevice("RunNLESolver: problem failed to convrge\n");
            }

            // The iteration count saved in regInfo comes from the solver's NUM_ITER entry, not
            // from the numIter values returned by SolveStep. A null entry is saved as 0.
            if (pTable != null)
            {
                pTable.GetInfo("NUM_ITER", out val);
                regInfo.numberIter = val == null ? 0 : (int)val;
            }

            (solver as IDisposable).Dispose();
            (solverFactory as IDisposable).Dispose();

            // The invariant culture makes every number in the report use '.' as the decimal
            // separator, whatever the thread culture is.
            var ci = CultureInfo.InvariantCulture;

            // The report is skipped when the NLA never filled actValue0.
            if (nla.actValue0 != null)
            {
                // The column order in this header has to match the argument order in the row
                // format further down. Init Res and Final Res come from F0 and F, and Desc is the
                // temperature-range string.
                msgHandler.WriteToOutputDevice("\n Type        Spec Value     Init Calc     Init Res     Final Calc   Final Res   Desc\n");
                // Rows are matched to the NLA arrays only by traversal position. Cut lists, cuts
                // and fit entries are walked in nested order, and each fit entry uses the next
                // slot.
                int indField = 0;
                // icut starts at 1 and indField at 0, and both advance once per fit entry. So
                // entry k reads actValue0[k] but F0[k+1] and F[k+1], and the residual arrays must
                // have one slot more than the number of entries.
                int icut = 1;
                foreach (List<CutFitData> ldata in CaseFitData.compiledCutData)
                {
                    foreach (CutFitData cdata in ldata)
                    {
                        double lowTemp = cdata.lowTemp;
                        double uppTemp = cdata.uppTemp;
                        for (int L = 0; L < cdata.fitData.Count; L++)
                        {
                            FitData fdata = cdata.fitData[L];
                            FitType fitType = fdata.fitType;
                            string fitName = "Unknown";
                            // FEMPTY marks a fit entry that has no parameter value, so the "@
                            // value" suffix is left out for it.
                            double paramValue = fdata.paramValue;
                            string paramString;
                            if (fitType == FitType.StdLiqDens
                            || paramValue == MolModelProf.FEMPTY)
                            {
                                // F0 rounds to whole numbers. For example, lowTemp 350.4 and
                                // uppTemp 500 give "(350 - 500)". StdLiqDens always uses this
                                // form, even when it has a parameter value.
                                paramString = String.Format(ci, "({0:F0} - {1:F0})", lowTemp, uppTemp);
                            }
                            else
                            {
                                // For example, lowTemp 350, uppTemp 500 and paramValue 20.6 give
                                // "(350 - 500) @ 21".
                                paramString = String.Format(ci, "({0:F0} - {1:F0}) @ {2:F0}", lowTemp, uppTemp, paramValue);
                            }
                            // The label is only used in the printed row. Several labels differ
                            // from the enum names, for example YieldByVol prints as VolYield and
                            // NP2AVolPercent prints as N+2A.
                            switch (fitType)
                            {
                                case FitType.StdLiqDens: fitName = "StdLiqDens"; break;
                                case FitType.KinVisc: fitName = "KinVisc"; break;
                                case FitType.DynVisc: fitName = "DynVisc"; break;
                                case FitType.VolPpct: fitName = "VolPpct"; break;
                                case FitType.VolNpct: fitName = "VolNpct"; break;
                                case FitType.VolApct: fitName = "VolApct"; break;
                                case FitType.MassPpct: fitName = "MassPpct"; break;
                                case FitType.MassNpct: fitName = "MassNpct"; break;
                                case FitType.MassApct: fitName = "MassApct"; break;
                                case FitType.YieldByVol: fitName = "VolYield"; break;
                                case FitType.YieldByWt: fitName = "WtYield"; break;
                                case FitType.SulfWtP: fitName = "SulfWtP"; break;
                                case FitType.UopK: fitName = "UopK"; break;
                                case FitType.BureauMinesCorrelationIndex: fitName = "BureauMinesCorrelationIndex"; break;
                                case FitType.ReidVP: fitName = "ReidVP"; break;
                                case FitType.TrueVP: fitName = "TrueVP"; break;
                                case FitType.CarbonWtP: fitName = "CarbonWtP"; break;
                                case FitType.HydrogenWtP: fitName = "HydrogenWtP"; break;
                                case FitType.CtoHRatio: fitName = "CtoHRatio"; break;
                                case FitType.ThiopheWtP: fitName = "ThiopheByWt"; break;
                                case FitType.ThiopheVolP: fitName = "ThiopheByVol"; break;
                                case FitType.LiquidDens: fitName = "LiqDens"; break;
                                case FitType.SpecificVol: fitName = "SpecVol"; break;
                                case FitType.MolecularWt: fitName = "MolWeight"; break;
                                case FitType.TotalAcid: fitName = "TotalAcid"; break;
                                case FitType.TotalAcidNumberByVol: fitName = "TotalAcidNumberByVol"; break;
                                case FitType.C5WtPercent: fitName = "C5Mass"; break;
                                case FitType.C5VolPercent: fitName = "C5Vol"; break;
                                case FitType.NP2AVolPercent: fitName = "N+2A"; break;
                                case FitType.NPAVolPercent: fitName = "N+A"; break;
                                case FitType.BasicNitrogenByWt: fitName = "BasNitroByWt"; break;
                                case FitType.ConradsonCarbonByWt: fitName = "CCRByWt"; break;
                                case FitType.MicroCRWtPercent: fitName = "MCCRByWt"; break;
                                case FitType.WaxWtPercent: fitName = "WaxWtP"; break;
                                case FitType.NitrogenByWt: fitName = "NitrogenByWt"; break;
                                case FitType.MercapSulfWtPercent: fitName = "MercapSulfWtP"; break;
                                case FitType.SulfideWtPercent: fitName = "SulfideWtP"; break;
                                case FitType.nC7WtPercent: fitName = "nC7WtP"; break;
                                case FitType.NaphAcidWtPercent: fitName = "NaphAcidWtP"; break;
                                case FitType.NaphAcidVolPercent: fitName = "NaphAcidVolP"; break;
                                case FitType.SaturatesVolPercent: fitName = "SaturatesVolP"; break;
                                case FitType.SaturatesWtPercent: fitName = "SaturatesWtP"; break;
                                case FitType.RefracIdx: fitName = "RefracIdx"; break;
                                case FitType.NaphthalVolPercent: fitName = "NaphthalVolP"; break;
                                case FitType.NaphthalWtPercent: fitName = "NaphthalWtP"; break;
                                case FitType.NParaffWtPercent: fitName = "NParaffWtP"; break;
                                case FitType.NParaffVolPercent: fitName = "NParaffVolP"; break;
                                case FitType.iParaffWtPercent: fitName = "iParaffWtP"; break;
                                case FitType.iParaffVolPercent: fitName = "iParaffVolP"; break;
                                case FitType.GrossHeatingValue: fitName = "GHeatingV"; break;
                                case FitType.NetHeatingValue: fitName = "NHeatingV"; break;
                                case FitType.MonoAromByWt: fitName = "MonoAromByWt"; break;
                                case FitType.DiAromByWt: fitName = "DiAromByWt"; break;
                                case FitType.PolyAromByWt: fitName = "PolyAromByWt"; break;
                                case FitType.Arom1RingByWt: fitName = "Arom-1RingByWt"; break;
                                case FitType.Arom2RingByWt: fitName = "Arom-2RingByWt"; break;
                                case FitType.Arom3RingByWt: fitName = "Arom-3RingByWt"; break;
                                case FitType.Arom4RingByWt: fitName = "Arom-4RingByWt"; break;
                                case FitType.AromOver4RingByWt: fitName = "Arom-4+RingByWt"; break;
                                case FitType.Naphthenes1RingByWt: fitName = "Naphthenes-1RingByWt"; break;
                                case FitType.Naphthenes2RingByWt: fitName = "Naphthenes-2RingByWt"; break;
                                case FitType.Naphthenes3RingByWt: fitName = "Naphthenes-3RingByWt"; break;
                                case FitType.Naphthenes4RingByWt: fitName = "Naphthenes-4RingByWt"; break;
                                case FitType.NaphthenesOver4RingByWt: fitName = "Naphthenes-4+RingByWt"; break;
                                case FitType.HydroArom1A1NByWt: fitName = "HydroArom-1A1NByWt"; break;
                                case FitType.HydroArom1A2NByWt: fitName = "HydroArom-1A2NByWt"; break;
                                case FitType.HydroArom1A3NByWt: fitName = "HydroArom-1A3NByWt"; break;
                                case FitType.HydroAromNaphthalene1NByWt: fitName = "HydroArom-Naphthalene1NByWt"; break;
                                case FitType.HydroAromFluoreneByWt: fitName = "HydroArom-FluoreneByWt"; break;
                                case FitType.HydroArom2A2NByWt: fitName = "HydroArom-2A2NByWt"; break;
                                case FitType.HydroArom3A1NByWt: fitName = "HydroArom-3A1NByWt"; break;
                                case FitType.HydroArom1AOver3NByWt: fitName = "HydroArom-1A3+NByWt"; break;
                                case FitType.HydroArom2AOver2NByWt: fitName = "HydroArom-2A2+NByWt"; break;
                                case FitType.HydroArom3AOver1NByWt: fitName = "HydroArom-3A1+NByWt"; break;
                                case FitType.HydroAromOver3AByWt: fitName = "HydroArom-3+AByWt"; break;
                                case FitType.NeutralNitrogenOnlyByWt: fitName = "NeutralNitrogen-0A0NByWt"; break;
                                case FitType.NeutralNitrogen1AByWt: fitName = "NeutralNitrogen-1AByWt"; break;
                                case FitType.NeutralNitrogen2AByWt: fitName = "NeutralNitrogen-2AByWt"; break;
                                case FitType.NeutralNitrogen3AByWt: fitName = "NeutralNitrogen-3AByWt"; break;
                                case FitType.NeutralNitrogen1NByWt: fitName = "NeutralNitrogen-1NByWt"; break;
                                case FitType.NeutralNitrogen2NByWt: fitName = "NeutralNitrogen-2NByWt"; break;
                                case FitType.NeutralNitrogen3NByWt: fitName = "NeutralNitrogen-3NByWt"; break;
                                case FitType.NeutralNitrogen1A1NByWt: fitName = "NeutralNitrogen-1A1NByWt"; break;
                                case FitType.NeutralNitrogen2A1NByWt: fitName = "NeutralNitrogen-2A1NByWt"; break;
                                case FitType.NeutralNitrogen1A2NByWt: fitName = "NeutralNitrogen-1A2NByWt"; break;
                                case FitType.NeutralNitrogen2AOver1NByWt: fitName = "NeutralNitrogen-2A1+NByWt"; break;
                                case FitType.NeutralNitrogen1AOver2NByWt: fitName = "NeutralNitrogen-1A2+NByWt"; break;
                                case FitType.NeutralNitrogenOver3AByWt: fitName = "NeutralNitrogen-3+AByWt"; break;
                                case FitType.NeutralNitrogen0AOver3NByWt: fitName = "NeutralNitrogen-0A3+NByWt"; break;
                                case FitType.BasicNitrogenRingOnlyByWt: fitName = "BasicNitrogenRing-0A0NByWt"; break;
                                case FitType.BasicNitrogenRing1NByWt: fitName = "BasicNitrogenRing-1NByWt"; break;
                                case FitType.BasicNitrogenRing1AByWt: fitName = "BasicNitrogenRing-1AByWt"; break;
                                case FitType.BasicNitrogenRing1A1NByWt: fitName = "BasicNitrogenRing-1A1NByWt"; break;
                                case FitType.BasicNitrogenRing2AByWt: fitName = "BasicNitrogenRing-2AByWt"; break;
                                case FitType.BasicNitrogenRing2NByWt: fitName = "BasicNitrogenRing-2NByWt"; break;
                                case FitType.BasicNitrogenRing2A1NByWt: fitName = "BasicNitrogenRing-2A1NByWt"; break;
                                case FitType.BasicNitrogenRing1A2NByWt: fitName = "BasicNitrogenRing-1A2NByWt"; break;
                                case FitType.BasicNitrogenRing3AByWt: fitName = "BasicNitrogenRing-3AByWt"; break;
                                case FitType.BasicNitrogenRing3NByWt: fitName = "BasicNitrogenRing-3NByWt"; break;
                                case FitType.BasicNitrogenRing2AOver1NByWt: fitName = "BasicNitrogenRing-2A1+NByWt"; break;
                                case FitType.BasicNitrogenRing1AOver2NByWt: fitName = "BasicNitrogenRing-1A2+NByWt"; break;
                                case FitType.BasicNitrogenRingOver3AByWt: fitName = "BasicNitrogenRing-3+AByWt"; break;
                                case FitType.BasicNitrogenRing0AOver3NByWt: fitName = "BasicNitrogenRing-0A3+NByWt"; break;
                                case FitType.ThiophenesOnlyByWt: fitName = "Thiophenes-0A0NByWt"; break;
                                case FitType.Thiophenes1AByWt: fitName = "Thiophenes-1AByWt"; break;
                                case FitType.Thiophenes1NByWt: fitName = "Thiophenes-1NByWt"; break;
                                case FitType.Thiophenes1A1NByWt: fitName = "Thiophenes-1A1NByWt"; break;
                                case FitType.Thiophenes2AByWt: fitName = "Thiophenes-2AByWt"; break;
                                case FitType.Thiophenes2NByWt: fitName = "Thiophenes-2NByWt"; break;
                                case FitType.Thiophenes2A1NByWt: fitName = "Thiophenes-2A1NByWt"; break;
                                case FitType.Thiophenes1A2NByWt: fitName = "Thiophenes-1A2NByWt"; break;
                                case FitType.Thiophenes3AByWt: fitName = "Thiophenes-3AByWt"; break;
                                case FitType.Thiophenes3NByWt: fitName = "Thiophenes-3NByWt"; break;
                                case FitType.Thiophenes1AOver2NByWt: fitName = "Thiophenes-1A2+NByWt"; break;
                                case FitType.Thiophenes2AOver1NByWt: fitName = "Thiophenes-2A1+NByWt"; break;
                                case FitType.ThiophenesOver3AByWt: fitName = "Thiophenes-3+AByWt"; break;
                                case FitType.Thiophenes0AOver3NByWt: fitName = "Thiophenes-0A3+NByWt"; break;
                                case FitType.AromaticCarbon_Ca: fitName = "AromaticCarbon_Ca"; break;
                                case FitType.NaphthenicCarbon_Cn: fitName = "NaphthenicCarbon_Cn"; break;
                                case FitType.C13NMRTotalParaffinicCarbon_Ctp: fitName = "C13-NMR-ParaffinicCarbon_Ctp"; break;
                                case FitType.C13NMRNParaffinicCarbon_Cnp: fitName = "C13-NMR-NparaffinicCarbon_Cnp"; break;
                                case FitType.C13NMRIsoParaffinicCarbon_Cip: fitName = "C13-NMR-IsoparaffinicCarbon_Cip"; break;
                                case FitType.C13NMRNaphthenicCarbon_Cn: fitName = "C13-NMR-NaphthenicCarbon_Cn"; break;
                                case FitType.C13NMRAromaticCarbon_Ca: fitName = "C13-NMR-AromaticCarbon_Ca"; break;
                                case FitType.DistillationWt: fitName = "Distillation Mass @ X Pct"; break;
                                case FitType.DistillationVol: fitName = "Distillation Vol @ X Pct"; break;
                                case FitType.MassComposition: fitName = "MassComposition"; break;
                                case FitType.VolumeComposition: fitName = "VolumeComposition"; break;
                                // Any FitType not listed above is still printed, labelled
                                // "Unknown", and it still uses up its array slots, so the rows
                                // after it stay aligned.
                                default: fitName = "Unknown"; break;
                            }
                            // The alignment {0,-8} is a minimum width, so labels longer than 8
                            // characters push the rest of the row to the right. E prints six
                            // decimals and E3 prints three, for example 1.234560E+002 and
                            // 1.235E+002. indField++ moves to the next actValue0 slot inside this
                            // call.
                            msgHandler.WriteToOutputDevice(String.Format(ci, " {0,-8} {1,14:E} {2,14:E} {5,11:E3} {3,14:E} {6,11:E3} {4}\n",
                                fitName,
                                fdata.valueSI,
                                nla.actValue0[indField++],fdata.actValue,
                                paramString, nla.F0[icut], nla.F[icut]));
                            // Keeps icut one ahead of indField for the next row.
                            icut++;
                        }
                    }
                }
            }

            // The buffered output is flushed on both the converged and the non-converged path. The
            // early return after a load failure does not reach this flush.
            msgHandler.FlushOutputDevice();
            // The result depends only on the final solver code. A non-converged run still fills
            // regInfo and prints the report before it returns false.
            return (ret == AMOSretcode.AMOS_OK);
        }
    }
}
