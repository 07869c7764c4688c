/*
 * Runs an SCD column calibration, writes its results to a text report, and sets up starting values
 * and bounds for the calibration parameters. RunSCDCalibration passes every argument to
 * RunOOMFWithSCDCalibration and then hands the parameter, yield and distillation-temperature
 * arrays to WriteOutSCDCalibrationResults. EstimatedInitialParameters fills the initial, minimum
 * and maximum arrays in place; index 0 is set aside in both it and the report. FitShiftViscNLA
 * poses a four-variable nonlinear problem for a solver. It shifts and scales a two-row viscosity
 * table so that viscosities computed through the wrapper match a list of specified values.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using AMOS;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        public partial class SCDTower
        {
            /// <summary>
            /// Returns whatever RunOOMFWithSCDCalibration returns. The report is built from
            /// ecpTemp, ecpOffset, siTops, siBottoms, CalcProdYields and CalcProdDistTemp as that
            /// call leaves them, together with the ConvergeStatus member.
            /// </summary>
            public bool RunSCDCalibration(string pimsModelPath, string pimsModelName, string ColumnName, int num_comps, string[] CompsTag,
                double[] CompYield, double[] CompSTD, double[] CompIBP, double[] CompFBP, bool[] IsPureComp, 
                int num_prod, string[] ProdName, string[] ProdNameTag, 
                double[] ecpTempini, double[] ecpOffsetini, double[] siTopsini, double[] siBottomsini,
                double[] ecpTempMin, double[] ecpOffsetMin, double[] siTopsMin, double[] siBottomsMin,
                double[] ecpTempMax, double[] ecpOffsetMax, double[] siTopsMax, double[] siBottomsMax,
                double[] ProdYields, double[] ProdYieldWtFactor, int YieldBasis,
                double[][] ProdDistTemp, double[][] ProdTBPwtFactor, int num_prod_dist, 
                bool CalibsEq, double ResCvgTol, int MaxIter, int MinIter, 
                double CalibMinCutBackRatio, int CalibMaxCutbackIterations,
                double[] ecpTemp, double[] ecpOffset, double[] siTops, double[] siBottoms,
                double[] CalcProdYields,
                double[][] CalcProdDistTemp)
            {
                bool status = true;

                status = RunOOMFWithSCDCalibration(pimsModelPath, pimsModelName,ColumnName, num_comps, CompsTag,
                CompYield, CompSTD, CompIBP, CompFBP, IsPureComp,
                num_prod, ProdName, ProdNameTag,
                ecpTempini, ecpOffsetini, siTopsini, siBottomsini,
                ecpTempMin, ecpOffsetMin, siTopsMin, siBottomsMin,
                ecpTempMax, ecpOffsetMax, siTopsMax, siBottomsMax,
                ProdYields, ProdYieldWtFactor, YieldBasis,
                ProdDistTemp, ProdTBPwtFactor, num_prod_dist,
                CalibsEq, ResCvgTol, MaxIter, MinIter,
                CalibMinCutBackRatio, CalibMaxCutbackIterations,
                ecpTemp, ecpOffset, siTops, siBottoms,
                CalcProdYields,
                CalcProdDistTemp);

                // The report is written whether status is true or false, and its return value is
                // not used.
                WriteOutSCDCalibrationResults(ColumnName, ConvergeStatus, num_prod, ProdName, ecpTemp, ecpOffset, siTops, siBottoms, ProdYields, ProdYieldWtFactor, CalcProdYields, num_prod_dist, ProdDistTemp, ProdTBPwtFactor, CalcProdDistTemp, YieldBasis);

                return status;
            }

            /// <summary>
            /// Appends one block of text per call, in three sections: product parameters, yields,
            /// and distillation temperatures. ProdName and the one-dimensional arrays need at least
            /// num_prod entries. The jagged arrays need num_prod rows, each with at least
            /// num_prod_dist entries.
            /// </summary>
            public bool WriteOutSCDCalibrationResults(string ColumnName, int ConvergeStatus,
                int num_prod, string[] ProdName,
                double[] ecpTemp, double[] ecpOffset,
                double[] siTops, double[] siBottoms,
                double[] ProdYields, double[] ProdYieldWtFactor, double[] CalcProdYields,
                int num_prod_dist, double[][] ProdDistTemp, double[][] ProdTBPwtFactor, double[][] CalcProdDistTemp,
                int YieldBasis)
            {
                bool status = true;

                try
                {
                    // The file name is relative, so it resolves against the current working
                    // directory. Append mode makes repeated calibrations pile up in the same file.
                    TextWriter tw = new StreamWriter("SCDCalibrationResult.txt",true);

                    String line = "";

                    line = "SCD Calibration Results for "  + ColumnName;

                    tw.WriteLine(line);

                    string line2 = "SCD Calibration convergence flag: " + ConvergeStatus.ToString();

                    tw.WriteLine(line2);

                    tw.WriteLine("Product Parameters");

                    line = "ECP by SCD Calibration: ";
                    var line3 = "siTop by SCD Calibration: ";
                    var line4 = "siBot by SCD Calibration: ";
                    var line5 = "ECP Offset by SCD Calibration: ";

                    // Starts at 1 because product 0 carries no ECP or cut-sharpness values;
                    // EstimatedInitialParameters also skips index 0. With num_prod = 3, only
                    // products 1 and 2 appear on these four lines.
                    for (int p = 1; p < num_prod; p++)
                    {
                        line = line + ProdName[p] + "_ECP=" + ecpTemp[p].ToString() + " ";
                        line3 = line3 + ProdName[p] + "_SITOP=" + siTops[p].ToString() + " ";
                        line4 = line4 + ProdName[p] + "_SIBOT=" + siBottoms[p].ToString() + " ";
                        line5 = line5 + ProdName[p] + "_ECPOFFSET=" + ecpOffset[p].ToString() + " ";
                    }

                    tw.WriteLine(line);
                    tw.WriteLine(line3);
                    tw.WriteLine(line4);
                    tw.WriteLine(line5);

                    tw.WriteLine("Product Yields");

                    var line2a = "Supplied Product Yield: ";
                    string line2b = "Product Yield by SCD Calibration: ";
                    string line2c = "Product Yield Weight Factor: ";

                    // Unlike the parameter lines, yields cover every product from index 0.
                    for (int p = 0; p < num_prod; p++)
                    {
                        line2a = line2a + ProdName[p] + "_Yield_Supplied=" + ProdYields[p].ToString() + " ";
                        line2b = line2b + ProdName[p] + "_Yield_Calculated=" + CalcProdYields[p].ToString() + " ";
                        line2c = line2c + ProdName[p] + "_Yield_WTFactor=" + ProdYieldWtFactor[p].ToString() + " ";
                    }
                    tw.WriteLine(line2a);
                    tw.WriteLine(line2b);
                    tw.WriteLine(line2c);

                    tw.WriteLine("Product Distilation Temperature");

                    // Writes three lines per product: supplied, calculated, and weight factor.
                    // Each line holds num_prod_dist labelled values.
                    for (int p = 0; p < num_prod; p++)
                    {
                        var line4a = ProdName[p] + "_DistTemp_Supplied: ";
                        string line4b = ProdName[p] + "_DistTemp_Calculated: ";
                        string line4c = ProdName[p] + "_DistTemp_WTFactor: ";

                        // Positions 0 to 8 get the labels T01, T05, T10, T30, T50, T70, T90, T95
                        // and T99. For d of 9 or more no label is added, so the value is appended
                        // bare. With num_prod_dist = 2, a line reads "name_DistTemp_Supplied:
                        // T01=v0 T05=v1 ".
                        for (int d = 0; d < num_prod_dist; d++)
                        {
                            if (d == 0)
                            {
                                line4a = line4a + "T01=";
                                line4b = line4b + "T01=";
                                line4c = line4c + "T01=";
                            }
                            if (d == 1)
                            {
                                line4a = line4a + "T05=";
                                line4b = line4b + "T05=";
                                line4c = line4c + "T05=";
                            }
                            if (d == 2)
                            {
                                line4a = line4a + "T10=";
                                line4b = line4b + "T10=";
                                line4c = line4c + "T10=";
                            }
                            if (d == 3)
                            {
                                line4a = line4a + "T30=";
                                line4b = line4b + "T30=";
                                line4c = line4c + "T30=";
                            }
                            if (d == 4)
                            {
                                line4a = line4a + "T50=";
                                line4b = line4b + "T50=";
                                line4c = line4c + "T50=";
                            }
                            if (d == 5)
                            {
                                line4a = line4a + "T70=";
                                line4b = line4b + "T70=";
                                line4c = line4c + "T70=";
                            }
                            if (d == 6)
                            {
                                line4a = line4a + "T90=";
                                line4b = line4b + "T90=";
                                line4c = line4c + "T90=";
                            }
                            if (d == 7)
                            {
                                line4a = line4a + "T95=";
                                line4b = line4b + "T95=";
                                line4c = line4c + "T95=";
                            }
                            if (d == 8)
                            {
                                line4a = line4a + "T99=";
                                line4b = line4b + "T99=";
                                line4c = line4c + "T99=";
                            }
                            line4a = line4a + ProdDistTemp[p][d].ToString() + " ";
                            line4b = line4b + CalcProdDistTemp[p][d].ToString() + " ";
                            line4c = line4c + ProdTBPwtFactor[p][d].ToString() + " ";
                        }

                        tw.WriteLine(line4a);
                        tw.WriteLine(line4b);
                        tw.WriteLine(line4c);

                    }

                    // Closing the writer flushes the buffered text to the file.
                    tw.Close();

                }
                catch
                {
                }


                // status is never changed after it is set, so the method returns true on every
                // path, including when the try block throws.
                return status;
            }
                        
            /// <summary>
            /// Reads ecpTempini, which must already hold a starting ECP for each product from 1 up.
            /// It writes the other eleven arrays in place, and each array needs at least num_prod
            /// entries.
            /// </summary>
            public void EstimatedInitialParameters(int num_prod,
                double[] ecpTempini, double[] ecpOffsetini, double[] siTopsini, double[] siBottomsini,
                double[] ecpTempMin, double[] ecpOffsetMin, double[] siTopsMin, double[] siBottomsMin,
                double[] ecpTempMax, double[] ecpOffsetMax, double[] siTopsMax, double[] siBottomsMax)
            {

                //
                // SCD calibration always begin with product ECP, siTop and siBot, which are all variables
                // for the OOMF model simulation to get yield,ECP and siTop and siBot matched through OOMF
                // component switching.  Initial guess for these variables are provided below.
                //
                // Get some inital parameters, and setup variable range
                //

                ecpOffsetMax[0] = ecpOffsetMin[0] = ecpOffsetini[0] = FEMPTY;  //just in case, because this value will never be used
                // ecpTempMin, ecpTempMax and ecpTempini at index 0 are left as they were.
                siTopsMax[0] = siTopsMin[0] = siTopsini[0] = FEMPTY;
                siBottomsMax[0] = siBottomsMin[0] = siBottomsini[0] = FEMPTY;

                // Estimate ECP individually for inital guess for this SCD calibration

                for (int p =1; p < num_prod; p++)  // always shift from 1, because ecpTemp[0] is not used
                {
                    // Allows 30 degrees either side of the initial ECP. For example, ecpTempini[1]
                    // = 350 gives a range of 320 to 380.
                    ecpTempMin[p] = ecpTempini[p] - 30.0;
                    ecpTempMax[p] = ecpTempini[p] + 30.0;

                    // Both cut-sharpness parameters share the same bounds: from 1.0 up to fFeed.
                    siTopsMin[p] = siBottomsMin[p] = 1.0;
                    siTopsMax[p] = siBottomsMax[p] = fFeed;

                    // ecpOffset is never used, just make the code run
                    ecpOffsetini[p] = ecpOffsetMin[p] = ecpOffsetMax[p] = 0.0;

                    // Product 1 starts with a sharpness of 10 at top and bottom. Every later
                    // product starts at 20.
                    if (p == 1)
                    {
                        siTopsini[p] = 10.0;
                        siBottomsini[p] = 10.0;
                    }
                    else
                    {
                        siTopsini[p] = 20.0;
                        siBottomsini[p] = 20.0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Exposes a fit of four variables to the nonlinear equation solver. The variables are shift
    /// and multdTbp, which move and stretch row 0 of the viscosity table, and shiftTemp and
    /// multdTemp, which do the same to row 1 relative to row 0. There are four damping equations
    /// plus one log-ratio equation per specified viscosity.
    /// </summary>
    internal class FitShiftViscNLA : IAMOSNonLinearAlgebraicESO
    {
        private PropCalculatorWrapper wrapper;
        private IAfamAssay assay;
        private double tref0, tref1;
        private double[] midTTab;
        private double[,] viscTab;
        private List<double> viscSpec;
        /// <summary>
        /// Holds the table from the latest residual evaluation, so after solving it contains the
        /// fitted viscosities.
        /// </summary>
        public double[,] viscNow;
        /// <summary>
        /// Set once, at the first residual evaluation, to the list then held in
        /// wrapper.CalculatedValues. It stays null until then.
        /// </summary>
        public List<double> CalValues0 = null;
        private int nvar, neqn, nnz;
        private double[] X;
        private int ncut, ndata;
        /// <summary>
        /// xlb and xub are the smallest and largest values in row 0. xmag is their mean magnitude
        /// and scales the shift residuals and bounds.
        /// </summary>
        double xlb, xub, xdel, xmag;
        double shift, shiftTemp, multdTbp, multdTemp;
        IAMOSMessagesHandler _messages;
        IAMOSNonLinearEquationSolver _solver;

        /// <summary>
        /// Requires viscTab to have at least two rows and midTTab.Length columns, with at least one
        /// column. The Jacobian is dense: with 5 specified values, neqn = 9 and nnz = 4 × 9 = 36.
        /// </summary>
        public FitShiftViscNLA(PropCalculatorWrapper Wrapper, IAfamAssay Assay, double Tref0, double Tref1,
            double[] MidTTab, double[,] ViscTab, List<double> ViscSpec, IAMOSMessagesHandler messages)
        {

            wrapper = Wrapper;
            assay = Assay;
            tref0 = Tref0;
            tref1 = Tref1;
            midTTab = MidTTab;
            viscTab = ViscTab;
            viscSpec = ViscSpec;
            ncut = midTTab.Length;
            ndata = viscSpec.Count;
            nvar = 4;
            neqn = nvar + ndata;
            nnz = nvar * neqn;
            _messages = messages;
            xlb = xub = viscTab[0, 0];
            for (int n = 1; n < ncut; n++)
            {
                xlb = Math.Min(xlb, viscTab[0, n]);
                xub = Math.Max(xub, viscTab[0, n]);
            }
            // For example, row 0 spanning -2 to 4 gives xmag = 3 and xdel = max(0.3 × 6, 0.2 × 3)
            // = 1.8.
            xmag = 0.5 * (Math.Abs(xlb) + Math.Abs(xub));
            // Stops xmag from being zero, which the residuals divide by and the shift bounds use.
            if (xmag == 0.0) xmag = 1.0;
            xdel = Math.Max(0.3 * (xub - xlb), 0.2 * Math.Abs(xmag));
            // These starting values are the identity transform, so the first evaluation reproduces
            // viscTab.
            shift = 0.0;
            shiftTemp = 0.0;
            multdTbp = 1.0;
            multdTemp = 1.0;
            // viscTab stays the unchanged base for every transform. viscNow is a separate array of
            // the same shape that GetResidDeriv overwrites.
            viscNow = (double[,])viscTab.Clone();
            _messages.WriteToOutputDevice(string.Format("\n Shifting Visc: nvar={0} neqn={1}\n", nvar, neqn));
        }

        /// <summary>
        /// If this is never called, _solver stays null and GetResidDeriv treats the InJacobian
        /// setting as 0.
        /// </summary>
        public void SetSolver(IAMOSNonLinearEquationSolver solver)
        {
            _solver = solver;
        }


        public int GetNumVars()
        {
            return nvar;
        }

        public int GetNumEqns()
        {
            return neqn;
        }

        public int GetNumNonzeros()
        {
            return nnz;
        }

        public AMOSretcode GetVariableName(int var_offset, out string vname)
        {
            vname = "Var " + var_offset.ToString();
            return AMOSretcode.OK;
        }

        /// <summary>
        /// indices is ignored. Slots 0 to 3 always map to shift, shiftTemp, multdTbp and multdTemp,
        /// in the same order SetVariables and GetBounds use.
        /// </summary>
        public AMOSretcode GetVariables(ArrayList indices, ref double[] var_values)
        {
            var_values[0] = shift;
            var_values[1] = shiftTemp;
            var_values[2] = multdTbp;
            var_values[3] = multdTemp;
            return AMOSretcode.OK;
        }

        public AMOSretcode SetVariables(ArrayList indices, ref double[] var_values)
        {
            shift = var_values[0];
            shiftTemp = var_values[1];
            multdTbp = var_values[2];
            multdTemp = var_values[3];
            return AMOSretcode.OK;
        }

        /// <summary>
        /// The shiftTemp bounds come from the current viscNow, not viscTab, so they move with the
        /// last evaluated state. For example, viscNow[0,0] = 5 and viscNow[1,0] = 3 give bounds of
        /// -0.8 to 0.6. Both multipliers may vary by -30% to +40%.
        /// </summary>
        public AMOSretcode GetBounds(ArrayList indices, ref double[] lowerb, ref double[] upperb)
        {
            lowerb[0] = -xmag;
            upperb[0] = xmag;
            lowerb[1] = -0.4 * (viscNow[0, 0] - viscNow[1, 0]);
            upperb[1] = 0.3 * (viscNow[0, 0] - viscNow[1, 0]);
            lowerb[2] = 0.7;
            upperb[2] = 1.4;
            lowerb[3] = 0.7;
            upperb[3] = 1.4;
            return AMOSretcode.OK;
        }

        public AMOSretcode GetEquationName(int equ_offset, out string equ_name)
        {
            equ_name = "Eqn " + equ_offset.ToString();
            return AMOSretcode.OK;
        }

        /// <summary>
        /// Lists every (equation, variable) pair with 1-based indices, row by row. That is neqn ×
        /// nvar entries, matching GetNumNonzeros, so the three arrays need at least nnz slots.
        /// </summary>
        public AMOSretcode GetJacobianStruct(ref int[] irows, ref int[] icols, ref int[] jacEntry)
        {
            //
            // sparse full matrix in row order
            //
            int ijac = 0;
            for (int i = 1; i<=neqn; i++)
            {
                for (int j = 1; j<=nvar; j++)
                {
                    irows[ijac] = i;
                    icols[ijac] = j;
                    jacEntry[ijac] = 2;
                    ijac++;
                }
            }
            return AMOSretcode.OK;
        }

        /// <summary>
        /// task is a bit mask. Bit 2 requests residuals, and bits 4 or 8 request derivatives, which
        /// are refused with CALLER_ERROR. viscNow is rebuilt from the current variables on every
        /// call, before any residual work.
        /// </summary>
        public AMOSretcode GetResidDeriv(ArrayList indices, ref double[] res,
            ref double[] jac, int task)
        {
            for (int i = 0; i < ncut; i++)
            {
                // Row 0 is scaled about its first column and then shifted. Row 1 keeps its offset
                // from row 0, scaled by multdTemp and moved by shiftTemp. With all four variables
                // at their starting values, viscNow equals viscTab.
                viscNow[0, i] = shift + viscTab[0, 0] + multdTbp * (viscTab[0, i] - viscTab[0, 0]);
                viscNow[1, i] = viscNow[0, i] + shiftTemp + multdTemp * (viscTab[1, i] - viscTab[0, i]);
            }
            if ((task & 2) != 0)
            {
                AMOS.IAMOSExtendedParameterTable topology = _solver as AMOS.IAMOSExtendedParameterTable;
                int injac = 0;
                if (topology != null)
                {
                    object param;
                    topology.GetInfo("InJacobian", out param);
                    if (param != null) injac = (int)param;
                }
                // The viscosities must be computed from the updated viscNow. CalculatedValues is
                // read after this call and must hold at least ndata values, in the same order as
                // viscSpec.
                wrapper.CallGetMicroCutViscosity(assay, tref0, tref1, midTTab, viscNow);
                List<double> calValues = wrapper.CalculatedValues;
                if (CalValues0 == null) CalValues0 = calValues;
                //
                // calc residuals
                //
                double eps = 1e-1;
                int ir = 0;
                // These four damping residuals are zero at the identity transform and are weighted
                // by eps. They pull the fit back toward the unmodified table. For example, shift =
                // 0.6 with xmag = 3 gives 0.1 × 0.5 × 0.2 = 0.01.
                res[ir++] = eps * (0.5 * shift / xmag);
                res[ir++] = eps * (0.5 * shiftTemp / xmag);
                res[ir++] = eps * (multdTbp - 1.0);
                res[ir++] = eps * (multdTemp - 1.0);
                for (int i = 0; i < ndata; i++)
                {
                    // The log of the ratio makes the error relative: a computed value of 12
                    // against a target of 10 gives ln 1.2 ≈ 0.18. A computed value of zero or
                    // below cannot be logged, so it gets a fixed penalty of 10 instead.
                    if (calValues[i] > 0.0) res[ir++] = Math.Log(calValues[i] / viscSpec[i]);
                    else res[ir++] = 10.0;
                }
                if (injac == 0)
                {
                    double zet = 0;
                    for (int i = 0; i < neqn; i++)
                        zet += res[i] * res[i];
                    zet /= 2.0;
                }
            }
            //
            // need jacobian?
            //
            if ((task & 12) != 0)
            {
                // Only residuals are supplied, so any derivative request fails. The solver has to
                // obtain the Jacobian in some other way.
                _messages.WriteToOutputDevice("GetResidDeriv: Not implemented Deriv method is called\n");
                return AMOSretcode.CALLER_ERROR;
            }
            return AMOSretcode.OK;
        }
    }
}
