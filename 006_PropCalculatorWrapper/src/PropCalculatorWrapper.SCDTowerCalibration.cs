namespace BelneLia.TorroRex.PropCalculatorWrapper
{
	using System;
	using BelneLia.TorroRex.Infrastructure;

	/// <summary>
	/// Implement IAfamCalculateAssay
	/// </summary>
	public partial class PropCalculatorWrapper : IAfamCalculateAssay
	{        
        #region SCD Calibration Tower Class
        /// <summary>
        /// encapsulate SCD crude calibration tower
        /// </summary>
        public partial class SCDTower
        {
            #region Private Methods Section

            /// <summary>
            /// write initial preference for calibration; these preference settings should not change at runtime
            /// </summary>
            /// <param name="CalibsEq">whether or not calibrate congruity reduction equation constants in PIMS model</param>
            private void WritePrefForCalibration(bool CalibsEq)
            {
                // overwrite crude model preference for flow constraints to tune component yield
                pWrapper.SetCrudeMdlPreference("BNDPRODFLOWS", "NO");
                pWrapper.SetCrudeMdlPreference("DEFLTFLOWLOBND", "0");
                pWrapper.SetCrudeMdlPreference("DEFLTFLOWUPBND", "10000");

                pWrapper.SetCrudeMdlPreference("VARYSEPINDXPARAMS", "YES");
                pWrapper.SetCrudeMdlPreference("TIGHTBOUNDING", "YES");
                pWrapper.SetCrudeMdlPreference("VARYSEPINDXPARAMS", "YES");
                // CalibsEq chooses which separation index parameters are exposed for variation:
                // VARYSIEQ when the equation constants may change, VARY otherwise.
                if (CalibsEq == true)
                {
                    pWrapper.SetCrudeMdlPreference("EXPOSESEPINDXPARAMS", "VARYSIEQ");
                }
                else
                {
                    pWrapper.SetCrudeMdlPreference("EXPOSESEPINDXPARAMS", "VARY");
                }
                pWrapper.SetCrudeMdlPreference("RECONERRFORM", "L1");
                pWrapper.SetCrudeMdlPreference("TIGHTBOUNDING", "YES");
                pWrapper.SetCrudeMdlPreference("VARYCRUDERATES", "NO");
                string sPref = "";
                pWrapper.SetCrudeMdlPreference("GENTAGSUFFIX", sPref);
            }
            /// <summary>
            /// override PIMS model yield for calibration to fix zero yield for zero yield fractions
            /// </summary>
            /// <param name="PrdName">all product yield tag, e.g., QNAPH_PRD</param>
            /// <param name="NumPrd">number of products</param>
            /// <param name="PrdYields">product yields</param>
            /// <param name="PrdYieldWtFactor">product yield weighting factor array</param>
            private void SetProductYields(string[] PrdName, int NumPrd, double[] PrdYields, double[] PrdYieldWtFactor)
            {
                // Each product's default weight is an equal share of 10. NumPrd = 5 gives 2.0 per
                // product, and a weight factor of 3 raises that product to 6.0. A factor of zero
                // or below (other than FEMPTY) keeps the default. With NumPrd = 0 this is
                // infinity, but the loop then writes nothing.
                double dOOMFFeed = 10.0 / NumPrd; // default share per product
                for (int n = 0; n < NumPrd; n++)
                {                    
                    // skip product if its weight factor is -32767
                    if (PrdYieldWtFactor[n] == FEMPTY)
                    {
                        continue;
                    }
                    // some products can have different initial yield coefficient in the OOMF problem
                    double iWf = PrdYieldWtFactor[n];
                    double dPrdFeed = dOOMFFeed;
                    if (iWf > 0.0)
                    {
                        dPrdFeed = iWf * dOOMFFeed;
                    }
                    pWrapper.SetFixModelDataValue(PrdName[n], PrdYields[n], dPrdFeed, false, false);
                }
            }
            /// <summary>
            /// override PIMS model product TBP for calibration by replacing values with input distillation data from SCD
            /// </summary>
            /// <param name="PrdName"> product yield tag, e.g, QNAPH_PRD</param>
            /// <param name="NumPrd">number of products</param>
            /// <param name="TotalWt">total SCD feed weight</param>
            /// <param name="numDist">number of distillation points to feed in the PIMS model</param>
            /// <param name="ProdDistTBPs">product TBPs from input</param>
            /// <param name="PrdTBPwtFactor">product TBP weighting factors</param>
            private void SetProductTBPs(string[] PrdName, int NumPrd, double TotalWt, int numDist, double[][] ProdDistTBPs, double[][] PrdTBPwtFactor)
            {
                for (int i = 0; i < NumPrd; ++i)
                {
                    int inew;
                    // The mapping visits every product exactly once when NumPrd is 2 or more. With
                    // NumPrd = 5 the order is i 0→4, 1→3, 2→2, 3→0, 4→1. Only the order in which
                    // values reach the model changes; each product's own row of names, TBPs and
                    // factors stays together.
                    if (i < NumPrd - 2) { inew = NumPrd - 1 - i; } // 1st thru (NumPrd - 2) reordered to be (NumPrd - 1), NumPrd - 2, ... 1
                    else if (i == NumPrd - 1) { inew = 1; } // NumPrd -1 reordered back to 1
                    else { inew = 0; } // NumPrd mapped to 0 (corresponding to the atmosphere tower product)

                    string sName = PrdName[inew];
                    string sTag = "";

                    // The total counts only factors that are not FEMPTY, so missing points do not
                    // dilute the shares of the others.
                    double wtf_sum = 0.0;
                    for (int n = 0; n < numDist; n++)
                    {
                        if (PrdTBPwtFactor[inew][n] == FEMPTY)
                        {
                            continue;
                        }
                        wtf_sum += PrdTBPwtFactor[inew][n]; // add weighting factor to the total
                    }
                    // the weighting factor of each point is its share of the total weighting factor
                    for (int idist = 0; idist < numDist; idist++)
                    {
                        double iWf = PrdTBPwtFactor[inew][idist];
                        double dOOMFFeed = TotalWt / NumPrd; // default weight factor will be same for all products
                        if (iWf > 0.0)
                        {
                            // A point's weight is its share of the summed factors. Factors 1, 2
                            // and 1 give weights 0.25, 0.5 and 0.25. Both branches assign, so the
                            // TotalWt / NumPrd value above never survives. Points with a factor of
                            // zero or below get weight 0.
                            dOOMFFeed = iWf / wtf_sum;
                        }
                        else
                        {
                            dOOMFFeed = 0.0;
                        }

                        // Tags exist only for idist 0 to 8 (QT01 to QT99). They match the T01 to
                        // T99 properties added for every cut in RunOOMFWithSCDCalibration, so
                        // numDist is expected to be at most nine.
                        if (idist == 0) { sTag = "QT01" + sName; }
                        else if (idist == 1) { sTag = "QT05" + sName; }
                        else if (idist == 2) { sTag = "QT10" + sName; }
                        else if (idist == 3) { sTag = "QT30" + sName; }
                        else if (idist == 4) { sTag = "QT50" + sName; }
                        else if (idist == 5) { sTag = "QT70" + sName; }
                        else if (idist == 6) { sTag = "QT90" + sName; }
                        else if (idist == 7) { sTag = "QT95" + sName; }
                        else if (idist == 8) { sTag = "QT99" + sName; }

                        // skip product distillation data if it is undefined or its weight factor is negative
                        if (ProdDistTBPs[inew][idist] != FEMPTY && iWf >= 0.0)
                        {
                            // A zero-weight point is still written, with weight 0. A point with a
                            // FEMPTY value or a negative factor is not written, so the model keeps
                            // whatever that tag already held.
                            pWrapper.SetFixModelDataValue(sTag, ProdDistTBPs[inew][idist], dOOMFFeed, false, false);
                        }
                    } // for (int idist = 0; idist < numDist; idist++)
                } // for (int i = 0; i < NumPrd; ++i)
            }
            /// <summary>
            /// temporarily change PIMS model for optimization with OOMF wrapper 
            /// </summary>
            /// <param name="PrdName">all product yield tag, e.g., QNAPH_PRD</param>
            /// <param name="NumPrd">number of products</param>
            /// <param name="PrdYields">product yields</param>
            /// <param name="PrdYieldWtFactor">product yield weighting factor array</param>
            /// <param name="ProdDistNum">number of distillation points to feed in the PIMS model</param>
            /// <param name="ProdDistTBPs">product TBPs from input</param>
            /// <param name="PrdTBPwtFactor">product TBP weighting factors</param>
            /// <returns></returns>
            private bool SetFixModelData(string[] PrdName, int NumPrd, double[] PrdYields, double[] PrdYieldWtFactor, int ProdDistNum, double[][] ProdDistTBPs, double[][] PrdTBPwtFactor)
            {
                // This method always returns true; failures inside the wrapper calls are not
                // reported here.
                bool bSuccess = true;

                // The reconciliation objective must exist before RECNFEED is fixed, and before the
                // script later reads and minimizes B1.BLK.RECONOBJ.
                pWrapper.MakeAddReconObjVar(); // must add reconciliation objective to the model so to enable writing script in optimization stage

                SetProductYields(PrdName, NumPrd, PrdYields, PrdYieldWtFactor);

                pWrapper.SetFixModelInputDataValue("RECNFEED", fFeed, 1.0, false); // this function uses above reconciliation objective
                double TotalWtPercent = 1.0;
                SetProductTBPs(PrdName, NumPrd, TotalWtPercent, ProdDistNum, ProdDistTBPs, PrdTBPwtFactor);

                // All fixed yields and TBPs must be set before this call so that it collects them.
                pWrapper.ProcessFullCollection();
                return bSuccess;
            }
            /// <summary>
            /// prepare OOMF scripts to fix calibration coefficients
            /// </summary>
            /// <param name="ColTag"> "COL1"</param>
            /// <param name="nProd"></param>
            /// <param name="ProdTag"></param>
            /// <param name="CalibECPini"></param>
            /// <param name="SimulationID"></param>
            private void FixECPtoInitialValues(string ColTag, int nProd, string[] ProdTag, double[] CalibECPini, int SimulationID)
            {
                //fix ECP to their initial value
                bool bSuccess = false;
                string script = "";
                for (int i = 0; i < nProd; ++i)
                {
                    if (CalibECPini[i] == FEMPTY) { continue; }
                    // InvariantCulture keeps the decimal point a '.' whatever the machine locale,
                    // so the script text parses the same everywhere.
                    string firstValue = CalibECPini[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                    script = "B1.BLK." + ColTag + "_SZ_" + ProdTag[i] + "_ECP" + "=" + firstValue;
                    // Writing the value, LOWER and UPPER to the same number pins the variable
                    // during the first solve. Entries that are FEMPTY are left with the bounds the
                    // model already has.
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    script = "B1.BLK." + ColTag + "_SZ_" + ProdTag[i] + "_ECP" + ".LOWER=" + firstValue;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    script = "B1.BLK." + ColTag + "_SZ_" + ProdTag[i] + "_ECP" + ".UPPER=" + firstValue;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                }
            }
            /// <summary>
            /// prepare OOMF scripts to fix calibration coefficients
            /// </summary>
            /// <param name="nProd"></param>
            /// <param name="ProdTag"></param>
            /// <param name="CalibSItopIni"></param>
            /// <param name="SimulationID"></param>
            private void FixSITOPtoInitialValues(int nProd, string[] ProdTag, double[] CalibSItopIni, int SimulationID)
            {
                //fix SITOP to their initial value
                bool bSuccess = false;
                string script = "";
                for (int i = 0; i < nProd; ++i)
                {
                    // Zero is skipped together with FEMPTY because the value is inverted below.
                    if (CalibSItopIni[i] == FEMPTY || CalibSItopIni[i] == 0.0) { continue; }
                    // Cuts are numbered in reverse product order. With nProd = 10, i = 0 addresses
                    // CUTNO10 and the last product addresses CUTNO1. The Relax and
                    // GetCalibrationResults methods use the same numbering, so they address the
                    // same variables.
                    int iCutNum = nProd - i; // B1.BLK.TWR_1_CUTNO10_SITOP	Separation Factor Intercept Top
                    string sCutNum = iCutNum.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    // Input 2.0 is written as 0.5. A zero input is skipped above, so no division
                    // by zero reaches the script.
                    double initialSITOP = 1.0 / CalibSItopIni[i]; // SITOP is treated as reciprocal value
                    string s_initialSITOP = initialSITOP.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_SITOP" + "=" + s_initialSITOP;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_SITOP" + ".UPPER=" + s_initialSITOP;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_SITOP" + ".LOWER=" + s_initialSITOP;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                }
            }
            /// <summary>
            /// prepare OOMF scripts to fix calibration coefficients
            /// </summary>
            /// <param name="nProd"></param>
            /// <param name="ProdTag"></param>
            /// <param name="CalibSIbotIni"></param>
            /// <param name="SimulationID"></param>
            private void FixSIBOTtoInitialValues(int nProd, string[] ProdTag, double[] CalibSIbotIni, int SimulationID)
            {
                //fix SIBOT to their initial value
                bool bSuccess = false;
                string script = "";
                for (int i = 0; i < nProd; ++i)
                {
                    if (CalibSIbotIni[i] == FEMPTY || CalibSIbotIni[i] == 0.0) { continue; }
                    int iCutNum = nProd - i; // B1.BLK.TWR_1_CUTNO10_SIBOT	Separation Factor Intercept Bottom
                    string sCutNum = iCutNum.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    double initialSIBOT = 1.0 / CalibSIbotIni[i]; // SIBOT is treated as reciprocal value
                    string s_initialSIBOT = initialSIBOT.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_SIBOT" + "=" + s_initialSIBOT;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_SIBOT" + ".UPPER=" + s_initialSIBOT;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_SIBOT" + ".LOWER=" + s_initialSIBOT;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                }
            }
            /// <summary>
            ///  prepare OOMF scripts to fix calibration coefficients
            /// </summary>
            /// <param name="nProd"></param>
            /// <param name="ProdTag"></param>
            /// <param name="CalibECPoffsetIni"></param>
            /// <param name="SimulationID"></param>
            private void FixECPoffToInitialValues(int nProd, string[] ProdTag, double[] CalibECPoffsetIni, int SimulationID)
            {
                //fix ECPOFFSET to their initial value
                bool bSuccess = false;
                string script = "";
                for (int i = 0; i < nProd; ++i)
                {
                    // There is no zero check here because ECPOFFSET is written as is, not
                    // inverted. Zero is a valid fixed value.
                    if (CalibECPoffsetIni[i] == FEMPTY) { continue; }
                    int iCutNum = nProd - i; // B1.BLK.TWR_1_CUTNO10_ECPOFFSET
                    string sCutNum = iCutNum.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    double initialECPOFF = CalibECPoffsetIni[i]; // ECPOFFSET is treated as is
                    string s_initialECPOFF = initialECPOFF.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_ECPOFFSET" + "=" + s_initialECPOFF;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_ECPOFFSET" + ".LOWER=" + s_initialECPOFF;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_ECPOFFSET" + ".UPPER=" + s_initialECPOFF;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                }
            }
            /// <summary>
            /// execute OOMF scripts to relax calibration coefficients
            /// </summary>
            /// <param name="ColTag"></param>
            /// <param name="nProd"></param>
            /// <param name="ProdTag"></param>
            /// <param name="CalibECPmin"></param>
            /// <param name="CalibECPmax"></param>
            /// <param name="SimulationID"></param>
            private void RelaxECP(string ColTag, int nProd, string[] ProdTag, double[] CalibECPmin, double[] CalibECPmax, int SimulationID)
            {
                bool bSuccess = false;
                string script = "";
                string NewValue = "";
                for (int i = 0; i < nProd; ++i)
                {
                    // Each bound is set only when given. A FEMPTY bound leaves that side at the
                    // value pinned by FixECPtoInitialValues.
                    if (CalibECPmin[i] != FEMPTY)
                    {
                        NewValue = CalibECPmin[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                        script = "B1.BLK." + ColTag + "_SZ_" + ProdTag[i] + "_ECP" + ".LOWER=" + NewValue;
                        bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    }
                    if (CalibECPmax[i] != FEMPTY)
                    {
                        NewValue = CalibECPmax[i].ToString(System.Globalization.CultureInfo.InvariantCulture);
                        script = "B1.BLK." + ColTag + "_SZ_" + ProdTag[i] + "_ECP" + ".UPPER=" + NewValue;
                        bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    }
                }
            }
            /// <summary>
            /// execute OOMF scripts to relax calibration coefficients
            /// </summary>
            /// <param name="nProd"></param>
            /// <param name="ProdTag"></param>
            /// <param name="CalibSItopMin"></param>
            /// <param name="CalibSItopMax"></param>
            /// <param name="SimulationID"></param>
            private void RelaxSITOP(int nProd, string[] ProdTag, double[] CalibSItopMin, double[] CalibSItopMax, int SimulationID)
            {
                bool bSuccess = false;
                string script = "";
                double tmp = FEMPTY;
                string NewValue = "";
                for (int i = 0; i < nProd; ++i)
                {
                    int iCutNum = nProd - i; // B1.BLK.TWR_1_CUTNO10_SITOP
                    string sCutNum = iCutNum.ToString();
                    if (CalibSItopMin[i] != FEMPTY && CalibSItopMin[i] != 0.0)
                    {
                        tmp = 1.0 / CalibSItopMin[i];
                        NewValue = tmp.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // Inverting reverses the order of positive bounds, so the minimum becomes
                        // UPPER and the maximum becomes LOWER. With min 2 and max 4, UPPER is 0.5
                        // and LOWER is 0.25. A bound that is FEMPTY or zero is skipped and stays
                        // at the pinned value.
                        script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_SITOP" + ".UPPER" + "=" + NewValue;
                        bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    }
                    if (CalibSItopMax[i] != FEMPTY && CalibSItopMax[i] != 0.0)
                    {
                        tmp = 1.0 / CalibSItopMax[i];
                        NewValue = tmp.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_SITOP" + ".LOWER" + "=" + NewValue;
                        bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    }
                }
            }
            /// <summary>
            /// execute OOMF scripts to relax calibration coefficients
            /// </summary>
            /// <param name="nProd"></param>
            /// <param name="ProdTag"></param>
            /// <param name="CalibSIbotMin"></param>
            /// <param name="CalibSIbotMax"></param>
            /// <param name="SimulationID"></param>
            private void RelaxSIBOT(int nProd, string[] ProdTag, double[] CalibSIbotMin, double[] CalibSIbotMax, int SimulationID)
            {
                bool bSuccess = false;
                string script = "";
                double tmp = FEMPTY;
                string NewValue = "";
                for (int i = 0; i < nProd; ++i)
                {
                    int iCutNum = nProd - i; // B1.BLK.TWR_1_CUTNO10_SIBOT
                    string sCutNum = iCutNum.ToString();
                    if (CalibSIbotMin[i] != FEMPTY && CalibSIbotMin[i] != 0.0)
                    {
                        tmp = 1.0 / CalibSIbotMin[i];
                        NewValue = tmp.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // Inverting reverses the order of positive bounds, so the minimum becomes
                        // UPPER and the maximum becomes LOWER, as for SITOP.
                        script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_SIBOT" + ".UPPER" + "=" + NewValue;
                        bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    }
                    if (CalibSIbotMax[i] != FEMPTY && CalibSIbotMax[i] != 0.0)
                    {
                        tmp = 1.0 / CalibSIbotMax[i];
                        NewValue = tmp.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_SIBOT" + ".LOWER" + "=" + NewValue;
                        bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    }
                }
            }
            /// <summary>
            /// execute OOMF scripts to relax calibration coefficients
            /// </summary>
            /// <param name="nProd"></param>
            /// <param name="ProdTag"></param>
            /// <param name="CalibECPoffsetMin"></param>
            /// <param name="CalibECPoffsetMax"></param>
            /// <param name="SimulationID"></param>
            private void RelaxECPoff(int nProd, string[] ProdTag, double[] CalibECPoffsetMin, double[] CalibECPoffsetMax, int SimulationID)
            {
                bool bSuccess = false;
                string script = "";
                double tmp = FEMPTY;
                string NewValue = "";
                for (int i = 0; i < nProd; ++i)
                {
                    int iCutNum = nProd - i; // B1.BLK.TWR_1_CUTNO10_ECPOFFSET
                    string sCutNum = iCutNum.ToString();
                    // ECPOFFSET bounds are not inverted, so the minimum goes to LOWER and the
                    // maximum to UPPER, and zero is accepted.
                    if (CalibECPoffsetMin[i] != FEMPTY)
                    {
                        tmp = CalibECPoffsetMin[i];
                        NewValue = tmp.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_ECPOFFSET" + ".LOWER" + "=" + NewValue;
                        bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    }
                    if (CalibECPoffsetMax[i] != FEMPTY)
                    {
                        tmp = CalibECPoffsetMax[i];
                        NewValue = tmp.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        script = "B1.BLK.TWR_1_CUTNO" + sCutNum + "_ECPOFFSET" + ".UPPER" + "=" + NewValue;
                        bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    }
                }
            }
            /// <summary>
            /// extract calibrated PIMS coefficients after OOMF optimization
            /// </summary>
            /// <param name="nProd"></param>
            /// <param name="ProdTag"></param>
            /// <param name="ecpTemp"></param>
            /// <param name="siTop"></param>
            /// <param name="siBot"></param>
            /// <param name="ecpOffset"></param>
            /// <param name="PrdYields"></param>
            /// <param name="CalcPrdYields"></param>
            /// <param name="ProdDistNum"></param>
            /// <param name="ProdDistTBPs"></param>
            /// <param name="CalcProdDistTBPs"></param>
            /// <param name="SimulationID"></param>
            private void GetCalibrationResults(int nProd, string[] ProdTag, double[] ecpTemp, double[] siTop, double[] siBot, double[] ecpOffset, double[] PrdYields, double[] CalcPrdYields, int ProdDistNum, double[][] ProdDistTBPs, double[][] CalcProdDistTBPs, int SimulationID)
            {
                bool bSuccess = false;
                string sTempVar = "";
                double iTempVal = FEMPTY;
                double dInit = FEMPTY;
                for (int i = 0; i < nProd; ++i)
                {
                    int iCutNum = nProd - i;
                    string sCutNum = iCutNum.ToString();
                    // need SI intercepts
                    sTempVar = "B1.BLK.TWR_1_CUTNO" + (sCutNum) + "_SITOP";
                    iTempVal = FEMPTY;
                    bSuccess = pWrapper.GetVariableValueByName(SimulationID, sTempVar, out iTempVal);
                    if (iTempVal != 0.0 && iTempVal != FEMPTY)
                    {
                        // The value read back is inverted again, so the caller gets SITOP on the
                        // same scale as siTopsini. A zero or FEMPTY reading yields FEMPTY, because
                        // dInit is FEMPTY.
                        siTop[i] = 1.0 / iTempVal;
                    }
                    else
                    {
                        siTop[i] = dInit;
                    }
                    sTempVar = "B1.BLK.TWR_1_CUTNO" + (sCutNum) + "_SIBOT";
                    iTempVal = FEMPTY;
                    bSuccess = pWrapper.GetVariableValueByName(SimulationID, sTempVar, out iTempVal);
                    if (iTempVal != 0.0 && iTempVal != FEMPTY)
                    {
                        siBot[i] = 1.0 / iTempVal;
                    }
                    else
                    {
                        siBot[i] = dInit;
                    }
                    sTempVar = "B1.BLK.TWR_1_CUTNO" + (sCutNum) + "_ECPOFFSET";
                    iTempVal = FEMPTY;
                    bSuccess = pWrapper.GetVariableValueByName(SimulationID, sTempVar, out iTempVal);
                    ecpOffset[i] = iTempVal; // need ECPOFFSET
                    // This reads the column named ProdTag + "ECP", the name registered through
                    // AddColumnProductCut in RunOOMFWithSCDCalibration.
                    sTempVar = "B1.BLK." + (ProdTag[i]) + "ECP";
                    iTempVal = FEMPTY;
                    bSuccess = pWrapper.GetVariableValueByName(SimulationID, sTempVar, out iTempVal);
                    ecpTemp[i] = iTempVal; // need ECP
                } // for (int i = 0; i < nProd; ++i)
                // Yields
                double NegBias = 0;
                double PosBias = 0;
                double PrdYield = FEMPTY;
                double dPrdYield = FEMPTY;
                // The output arrays follow ProdTag order by index i, not the reordered index used
                // in SetProductTBPs.
                for (int i = 0; i < nProd; ++i)
                {
                    NegBias = 0.0;
                    PosBias = 0.0;
                    dPrdYield = FEMPTY;
                    PrdYield = FEMPTY;
                    if (PrdYields[i] != FEMPTY) { PrdYield = PrdYields[i]; }
                    sTempVar = "B1.BLK." + (ProdTag[i]) + "_PIMS_POSBIAS";
                    iTempVal = FEMPTY;
                    bSuccess = pWrapper.GetVariableValueByName(SimulationID, sTempVar, out iTempVal);
                    if (iTempVal != FEMPTY) { PosBias = iTempVal; }
                    sTempVar = "B1.BLK." + (ProdTag[i]) + "_PIMS_NEGBIAS";
                    iTempVal = FEMPTY;
                    bSuccess = pWrapper.GetVariableValueByName(SimulationID, sTempVar, out iTempVal);
                    if (iTempVal != FEMPTY) { NegBias = iTempVal; }
                    // The reported yield is the input minus the positive bias plus the negative
                    // bias. Input 20, POSBIAS 1.5 and NEGBIAS 0.3 give 18.8. A bias that is not
                    // found counts as 0, and a FEMPTY input stays FEMPTY.
                    if (PrdYield != FEMPTY) { dPrdYield = PrdYield - PosBias + NegBias; }
                    // CalcPrdYields are non-lumped yield values with biases accounted
                    CalcPrdYields[i] = dPrdYield;
                }
                // Distillation points
                for (int i = 0; i < nProd; ++i)
                {
                    string sName = (ProdTag[i]);
                    for (int idist = 0; idist < ProdDistNum; idist++)
                    {
                        // Unlike the yields, both biases start as FEMPTY here. A point gets a
                        // value only when the input TBP and both biases are all present; otherwise
                        // it is reported as FEMPTY.
                        NegBias = FEMPTY;
                        PosBias = FEMPTY;
                        dPrdYield = FEMPTY;
                        PrdYield = FEMPTY;
                        if (ProdDistTBPs[i][idist] != FEMPTY) { PrdYield = ProdDistTBPs[i][idist]; }
                        string CutTag = "";
                        // These tags cover points 0 to 8 (CT01 to CT99), the same nine points as
                        // the QT tags in SetProductTBPs.
                        if (idist == 0) { CutTag = "CT01" + sName; }
                        else if (idist == 1) { CutTag = "CT05" + sName; }
                        else if (idist == 2) { CutTag = "CT10" + sName; }
                        else if (idist == 3) { CutTag = "CT30" + sName; }
                        else if (idist == 4) { CutTag = "CT50" + sName; }
                        else if (idist == 5) { CutTag = "CT70" + sName; }
                        else if (idist == 6) { CutTag = "CT90" + sName; }
                        else if (idist == 7) { CutTag = "CT95" + sName; }
                        else if (idist == 8) { CutTag = "CT99" + sName; }
                        sTempVar = "B1.BLK." + CutTag  + "_CUTPROP_PIMS_NEGBIAS";
                        iTempVal = FEMPTY;
                        bSuccess = pWrapper.GetVariableValueByName(SimulationID, sTempVar, out iTempVal);
                        if (iTempVal != FEMPTY) { NegBias = iTempVal; }
                        sTempVar = "B1.BLK." + CutTag  + "_CUTPROP_PIMS_POSBIAS";
                        iTempVal = FEMPTY;
                        bSuccess = pWrapper.GetVariableValueByName(SimulationID, sTempVar, out iTempVal);
                        if (iTempVal != FEMPTY) { PosBias = iTempVal; }
                        if (PrdYield != FEMPTY && PosBias != FEMPTY && NegBias != FEMPTY) { dPrdYield = PrdYield - PosBias + NegBias; } 
                        CalcProdDistTBPs[i][idist] = dPrdYield;
                    } // for (int idist = 0; idist < ProdDistNum; idist++)
                } // for (int i = 0; i < nProd; ++i)
            }
            #endregion

            #region Main Public Method
            /// <summary>
            /// The call sequence is: create wrapper instance;
            ///                       write preferences in the model (can not initialize them at creation of the wrapper!)
            ///                       make scripts
            ///                       extract missing initial calibration values
            ///                       run solver with scripts
            ///                       try changing calibration variables bounds and/or adding tricks to assist convergence
            ///                       get calibration results
            /// </summary>
            /// <param name="pimsModelPath">calibration PIMS model path; assumed to be same as the model path where PIMS-AO runs</param>
            /// <param name="pimsModelName">calibration PIMS model name; assumed to be same as the model name where PIMS-AO runs</param>
            /// <param name="num_comps">number of pure components</param>
            /// <param name="CompsTag">component stream tag</param>
            /// <param name="CompYield">vol% basis yield</param>
            /// <param name="CompSTD">STD</param>
            /// <param name="num_prod">number of products</param>
            /// <param name="ProdName">product name tag</param>
            /// <param name="ProdNameTag">user specified product tag</param>
            /// <param name="ecpTempini">"ECP" initial values</param>
            /// <param name="ecpTempMin">"ECP" lower bounds</param>
            /// <param name="ecpTempMax">"ECP" upper bounds</param>
            /// <param name="siTopsini">"SITOP" initial values</param>
            /// <param name="siTopsMin">"SITOP" lower bounds</param>
            /// <param name="siTopsMax">"SITOP" upper bounds</param>
            /// <param name="siBottomsini">"SIBOT" initial values</param>
            /// <param name="siBottomsMin">"SIBOT" lower bounds</param>
            /// <param name="siBottomsMax">"SIBOT" upper bounds</param>
            /// <param name="ecpOffsetini">"ECPOFFSET" initial values</param>
            /// <param name="ecpOffsetMin">"ECPOFFSET" lower bounds</param>
            /// <param name="ecpOffsetMax">"ECPOFFSET" upper bounds</param>
            /// <param name="ProdDistTemp">Product distillation data (almost) same as that from SCD</param>
            /// <param name="ProdYields">Product volume percent yield same as lumped product data from SCD</param>
            /// <param name="CalibsEq">Whether to allow changes in separation factor equation constants</param>
            /// <param name="ResCvgTol">refine reconciliation residual convergence tolerance</param>
            /// <param name="MaxIter">refine soft constraint reconciliation maximum iterations</param>
            /// <param name="MinIter">refine soft constraint reconciliation minimum iterations</param>
            /// <param name="CalibMinCutBackRatio">refine reconcilation minimum cutback ratio</param>
            /// <param name="CalibMaxCutbackIterations">refine reconciliation maximum cutback iteration</param>
            /// <param name="ProdDistNum">number of product distillation points</param>
            /// <returns></returns>
            public bool RunOOMFWithSCDCalibration(string pimsModelPath, string pimsModelName, string ColumnName, int num_comps, string[] CompsTag, double[] CompYield, double[] CompSTD, double[] CompIBP, double[] CompFBP, bool[] IsPureComp, int num_prod, string[] ProdName, string[] ProdNameTag, double[] ecpTempini, double[] ecpOffsetini, double[] siTopsini, double[] siBottomsini, double[] ecpTempMin, double[] ecpOffsetMin, double[] siTopsMin, double[] siBottomsMin, double[] ecpTempMax, double[] ecpOffsetMax, double[] siTopsMax, double[] siBottomsMax, double[] ProdYields, double[] ProdYieldWtFactor, int YieldBasis, double[][] ProdDistTemp, double[][] ProdTBPwtFactor, int ProdDistNum, bool CalibsEq, double ResCvgTol, int MaxIter, int MinIter, double CalibMinCutBackRatio, int CalibMaxCutbackIterations, double[] ecpTemp, double[] ecpOffset, double[] siTops, double[] siBottoms, double[] CalcProdYields, double[][] CalcProdDistTemp)
            {
                bool bRetVal = false;
                bool bCZOEnabled = false;
                // A backslash is appended so that PIMSModelPath + PIMSModelName in
                // RunOOMFCalibration forms a full path.
                PIMSModelPath = pimsModelPath + "\\";

                PIMSModelName = pimsModelName;
                assayID = ColumnName;
                // prepare micro cuts 
                PrepareRealCutsForSCDCalibration(num_comps, CompsTag, CompYield, CompSTD, CompIBP, CompFBP);
                // Wtvals, Spgvals and tot_num_cut are read only after
                // PrepareRealCutsForSCDCalibration has run on this call's components.
                double[] dWmval = new double[tot_num_cut];
                double[] dSpgval = new double[tot_num_cut];
                double[] dGval = new double[tot_num_cut];
                for (int i = 0; i < tot_num_cut; ++i)
                {
                    dWmval[i] = Wtvals[i];
                    dSpgval[i] = Spgvals[i];
                    // The G value is the reciprocal of the specific gravity: SPG 0.8 gives G 1.25.
                    // A zero SPG gives infinity, not an exception, because this is double
                    // division.
                    dGval[i] = 1.0 / dSpgval[i]; // calculate SPG as 1/SPG
                }

                // AddOOMFPath must run before a wrapper instance is created.
                AddOOMFPath(); // PreInitialize wrapper instance is required and is done in this step

                // release pointer to wrapper instance
                if (pWrapper != null)
                {
                     // Any instance left from an earlier call is destroyed before a new one is
                     // created, so each run starts from a fresh native wrapper.
                     pWrapper.XSCDdestroy();
                     pWrapper = null;
                }

                // create new wrapper pointer (instance)
                pWrapper = new SCDVisualization.SCDAccess.CSCDWrapper();
                pWrapper.XSCDcreate(0, string.Empty, string.Empty, string.Empty);

                // the following functions reinitialize model by assigning a new SID
                WritePreferences(YieldBasis, bCZOEnabled);
                AddAnalysisTypeDef2(); // out property from micro cuts (assume dvalues only for lumps)
                PopulatePIMSpropStruct(bCZOEnabled); // populate internal PIMS structure
                string sMicroCutSlate = "BASEMICROCUTSLATE";
                WriteMicroCut(sMicroCutSlate); 

                WriteRECONfeedAssay(dWmval, dSpgval, dGval, YieldBasis);

                string sTowerNumTag = "T_100";
                string sColTag = "COL1";
                pWrapper.AddColumnDefinition(sTowerNumTag, sColTag, 1);
                pWrapper.AddColumnBottomFeedSource(sTowerNumTag, "AVLBLASSAYMIX", 0);
                for (int i = 0; i < num_prod; i++)
                {
                    string column = "";
                    double ecpTempIni = ecpTempini[i];
                    double ecpOffsetIni = ecpOffsetini[i];
                    double siTop = siTopsini[i];
                    double siBot = siBottomsini[i];
                    // A product with no initial ECP is added without an ECP column and without
                    // separation factors.
                    if (ecpTempIni == FEMPTY) // atmos cut
                    {
                        column = "";
                        pWrapper.AddColumnProductCut(sTowerNumTag, ProdNameTag[i], column);
                    }
                    else
                    {
                        column = ProdNameTag[i] + "ECP";
                        pWrapper.AddColumnProductCut(sTowerNumTag, ProdNameTag[i], column);
                        // SITOP and SIBOT are passed to the model as reciprocals. An input of 4 is
                        // stored as 0.25, and a zero is passed through unchanged.
                        if (siTop != 0.0)
                        {
                            siTop = 1.0 / siTop; // SITOP is treated as invert value
                        }
                        if (siBot != 0.0)
                        {
                            siBot = 1.0 / siBot; // SIBOT is treated as invert value
                        }
                        pWrapper.SetPropertyCutSeparationFactors(ProdNameTag[i], ecpTempIni, ecpOffsetIni, siTop, siBot);
                        pWrapper.SetPropertyCutECPBounds(ProdNameTag[i], -1e+20, 1e+20, 1e+30);
                    }
                    // The QT01 to QT99 column names created here are the tags that SetProductTBPs
                    // fixes to the input TBPs.
                    column = "QSPG" + ProdNameTag[i];
                    pWrapper.AddProductCutProperty(ProdNameTag[i], "SPG", column, -1e+20, 1e+30);
                    column = "QT01" + ProdNameTag[i];
                    pWrapper.AddProductCutProperty(ProdNameTag[i], "T01", column, -1e+20, 1e+30);
                    column = "QT05" + ProdNameTag[i];
                    pWrapper.AddProductCutProperty(ProdNameTag[i], "T05", column, -1e+20, 1e+30);
                    column = "QT10" + ProdNameTag[i];
                    pWrapper.AddProductCutProperty(ProdNameTag[i], "T10", column, -1e+20, 1e+30);
                    column = "QT30" + ProdNameTag[i];
                    pWrapper.AddProductCutProperty(ProdNameTag[i], "T30", column, -1e+20, 1e+30);
                    column = "QT50" + ProdNameTag[i];
                    pWrapper.AddProductCutProperty(ProdNameTag[i], "T50", column, -1e+20, 1e+30);
                    column = "QT70" + ProdNameTag[i];
                    pWrapper.AddProductCutProperty(ProdNameTag[i], "T70", column, -1e+20, 1e+30);
                    column = "QT90" + ProdNameTag[i];
                    pWrapper.AddProductCutProperty(ProdNameTag[i], "T90", column, -1e+20, 1e+30);
                    column = "QT95" + ProdNameTag[i];
                    pWrapper.AddProductCutProperty(ProdNameTag[i], "T95", column, -1e+20, 1e+30);
                    column = "QT99" + ProdNameTag[i];
                    pWrapper.AddProductCutProperty(ProdNameTag[i], "T99", column, -1e+20, 1e+30);
                } // for int(i = 0; i < num_prod; i++)
                
                // All columns, cuts and properties must be defined before the configuration is
                // processed.
                pWrapper.ProcessConfiguration();

                // The calibration preferences are written after the configuration and before the
                // matrix is generated, so the generated matrix uses them.
                WritePrefForCalibration(CalibsEq);
                pWrapper.GenerateXLPMatrix();

                bool bWriteDefault = false;
                // the original calibration tower model will be modified as needed internally in this function
                SetFixModelData(ProdNameTag, num_prod, ProdYields, ProdYieldWtFactor, ProdDistNum, ProdDistTemp, ProdTBPwtFactor);
                string sModelPath = pimsModelPath + "\\";
                SimID = -1;
                SimID = CreateNewSimulationID(pimsModelName, sModelPath, bWriteDefault);
                // A failed simulation creation returns false at this point. Nothing after this
                // line runs, including CloseSimulation.
                if (SimID < 0) { return bRetVal; }
                // prepare calibration OOMF script and get calibration results without modifying the tower again
                bRetVal = RunOOMFCalibration(sColTag, num_prod, ProdNameTag, ecpTempini, ecpOffsetini, siTopsini, siBottomsini, ecpTempMin, ecpOffsetMin, siTopsMin, siBottomsMin, ecpTempMax, ecpOffsetMax, siTopsMax, siBottomsMax, ProdYields, ProdDistNum, ProdDistTemp, ProdTBPwtFactor, ResCvgTol, MaxIter, MinIter, CalibMinCutBackRatio, CalibMaxCutbackIterations, ecpTemp, ecpOffset, siTops, siBottoms, CalcProdYields, CalcProdDistTemp, SimID);
                // Compound &= does not short-circuit, so CloseSimulation runs even when
                // calibration returned false. The result is true only if both steps succeed.
                bRetVal &= CloseSimulation(sModelPath);
                return bRetVal;
            }
            #endregion

            #region Method for calibration evaluation
            /// <summary>
            /// This method is for calibrating properties during regressions
            /// </summary>
            /// <param name="ColTag"></param>
            /// <param name="nProd"></param>
            /// <param name="ProdTag"></param>
            /// <param name="ecpTempini"></param>
            /// <param name="ecpOffsetini"></param>
            /// <param name="siTopsini"></param>
            /// <param name="siBottomsini"></param>
            /// <param name="ecpTempMin"></param>
            /// <param name="ecpOffsetMin"></param>
            /// <param name="siTopsMin"></param>
            /// <param name="siBottomsMin"></param>
            /// <param name="ecpTempMax"></param>
            /// <param name="ecpOffsetMax"></param>
            /// <param name="siTopsMax"></param>
            /// <param name="siBottomsMax"></param>
            /// <param name="ProdYields"></param>
            /// <param name="ProdDistNum"></param>
            /// <param name="ProdDistTemp"></param>
            /// <param name="ProdTBPwtFactor"></param>
            /// <param name="ResCvgTol"></param>
            /// <param name="MaxIter"></param>
            /// <param name="MinIter"></param>
            /// <param name="CalibMinCutBackRatio"></param>
            /// <param name="CalibMaxCutbackIterations"></param>
            /// <param name="ecpTemp"></param>
            /// <param name="ecpOffset"></param>
            /// <param name="siTops"></param>
            /// <param name="siBottoms"></param>
            /// <param name="CalcProdYields"></param>
            /// <param name="CalcProdDistTemp"></param>
            /// <param name="SimulationID"></param>
            /// <returns></returns>
            private bool RunOOMFCalibration(string ColTag, int nProd, string[] ProdTag, double[] ecpTempini, double[] ecpOffsetini, double[] siTopsini, double[] siBottomsini, double[] ecpTempMin, double[] ecpOffsetMin, double[] siTopsMin, double[] siBottomsMin, double[] ecpTempMax, double[] ecpOffsetMax, double[] siTopsMax, double[] siBottomsMax, double[] ProdYields, int ProdDistNum, double[][] ProdDistTemp, double[][] ProdTBPwtFactor, double ResCvgTol, int MaxIter, int MinIter, double CalibMinCutBackRatio, int CalibMaxCutbackIterations, double[] ecpTemp, double[] ecpOffset, double[] siTops, double[] siBottoms, double[] CalcProdYields, double[][] CalcProdDistTemp, int SimulationID)
            {
                bool bRetVal = false;
                bool bSuccess = false;
                string script = "";
                string modelPath = PIMSModelPath + PIMSModelName;
                try
                {
                    // we pass in "ecp","si","ecpoffset" for scripting
                    // optimization stage
                    FixECPtoInitialValues(ColTag, nProd, ProdTag, ecpTempini, SimulationID);
                    // Every coefficient is pinned before the first solve, so that solve changes no
                    // calibration value.
                    FixSITOPtoInitialValues(nProd, ProdTag, siTopsini, SimulationID);
                    FixSIBOTtoInitialValues(nProd, ProdTag, siBottomsini, SimulationID);
                    FixECPoffToInitialValues(nProd, ProdTag, ecpOffsetini, SimulationID);
                    // First stage: with every coefficient pinned, the model is solved in
                    // simulation mode with no objective. This gives a consistent state before any
                    // coefficient is allowed to move.
                    bSuccess = pWrapper.ScriptExecute(SimulationID, "SOLVER LSSQP");
                    bSuccess = pWrapper.ScriptExecute(SimulationID, "SET MODE = SIM");
                    bSuccess = pWrapper.ScriptExecute(SimulationID, "SET OBJECTIVE = NONE");
                    bSuccess = pWrapper.ScriptExecute(SimulationID, "solver settings activespace = 4");
                    int iConvergeStatus = 0; // 1=converged, 2=not converged
                    pWrapper.SolveMethod(SimulationID, out iConvergeStatus);
                    // 1...Solution converged and is locally optimal
                    // 2...Solution converged but is not optimal
                    // Get Calibration Objective
                    double dObjVal = FEMPTY;
                    script = "B1.BLK." + "RECONOBJ";
                    bSuccess = pWrapper.GetVariableValueByName(SimulationID, script, out dObjVal);
                    // reset script
                    bSuccess = pWrapper.ScriptExecute(SimulationID, "SOLVER LSSQP");
                    // Second stage: the solver minimizes the reconciliation objective RECONOBJ in
                    // optimization mode.
                    bSuccess = pWrapper.ScriptExecute(SimulationID, "LINEAR OBJECTIVE OBJ = [[CALIBOBJ,B1.BLK.RECONOBJ,0.01{$}]]");
                    bSuccess = pWrapper.ScriptExecute(SimulationID, "SET OBJECTIVE = OBJ");
                    bSuccess = pWrapper.ScriptExecute(SimulationID, "OBJ.DIRECTION = MINIMIZE");
                    bSuccess = pWrapper.ScriptExecute(SimulationID, "SET MODE = OPT");
                    // assign calibration tolerance values
                    // Reconciliation residual will cut back if convergence criterion is not met.
                    double dTol = ResCvgTol;
                    // A tolerance outside the range 0 to 1 falls back to 0.0001. A value of 5
                    // becomes 0.0001, while 0 is kept as given.
                    if (dTol > 1.0 || dTol < 0.0)
                    {
                        dTol = 0.0001; // default convergence tolerance
                    }
                    string sVal = dTol.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    script = "LSSQP.RELEPS = " + sVal;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    // If MINITR is not reached, convergence tolerance is ignored.
                    sVal = MaxIter.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    script = "LSSQP.MAXITR = " + sVal;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    sVal = MinIter.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    script = "LSSQP.MINITR = " + sVal;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    sVal = CalibMinCutBackRatio.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    script = "LSSQP.ALFALS = " + sVal;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                    sVal = CalibMaxCutbackIterations.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    script = "LSSQP.MAXLSC = " + sVal;
                    bSuccess = pWrapper.ScriptExecute(SimulationID, script);

                    // run solver again to refine the reconciliation
                    RelaxECP(ColTag, nProd, ProdTag, ecpTempMin, ecpTempMax, SimulationID);
                    RelaxSITOP(nProd, ProdTag, siTopsMin, siTopsMax, SimulationID);
                    RelaxSIBOT(nProd, ProdTag, siBottomsMin, siBottomsMax, SimulationID);
                    RelaxECPoff(nProd, ProdTag, ecpOffsetMin, ecpOffsetMax, SimulationID);
                    // The Relax methods only rewrite LOWER and UPPER, so this solve starts from
                    // the state left by the first solve. Coefficients with a FEMPTY bound keep the
                    // pinned value on that side.
                    pWrapper.SolveMethod(SimulationID, out iConvergeStatus);
                    dObjVal = FEMPTY;
                    script = "B1.BLK." + "RECONOBJ";
                    bSuccess = pWrapper.GetVariableValueByName(SimulationID, script, out dObjVal);
                    // 1...Solution converged and is locally optimal
                    // 2...Solution converged but is not optimal
                    if (iConvergeStatus != 1 || dObjVal > PROP_BLENDRULE_T35 * nProd)
                    {
                        // reset variables
                        script = "RESET VARS";
                        // RESET VARS is followed by re-pinning every coefficient, so the fallback
                        // starts again from the initial values. It then frees only ECP and solves.
                        bSuccess = pWrapper.ScriptExecute(SimulationID, script);
                        FixECPtoInitialValues(ColTag, nProd, ProdTag, ecpTempini, SimulationID);
                        FixSITOPtoInitialValues(nProd, ProdTag, siTopsini, SimulationID);
                        FixSIBOTtoInitialValues(nProd, ProdTag, siBottomsini, SimulationID);
                        FixECPoffToInitialValues(nProd, ProdTag, ecpOffsetini, SimulationID);
                        SetProductTBPs(ProdTag, nProd, 0.0, ProdDistNum, ProdDistTemp, ProdTBPwtFactor);
                        RelaxECP(ColTag, nProd, ProdTag, ecpTempMin, ecpTempMax, SimulationID);
                        pWrapper.SolveMethod(SimulationID, out iConvergeStatus);

                        // run again with total flexibility
                        SetProductTBPs(ProdTag, nProd, 1.0, ProdDistNum, ProdDistTemp, ProdTBPwtFactor);
                        // In this second fallback solve, SITOP and SIBOT are freed as well.
                        // ECPOFFSET stays pinned at its initial value for the rest of the
                        // fallback.
                        RelaxSITOP(nProd, ProdTag, siTopsMin, siTopsMax, SimulationID);
                        RelaxSIBOT(nProd, ProdTag, siBottomsMin, siBottomsMax, SimulationID);
                        pWrapper.SolveMethod(SimulationID, out iConvergeStatus);
                    } // if (iConvergeStatus !=1  || dObjVal > PROP_BLENDRULE_T35*nProd)
                    // ConvergeStatus keeps the status of the last solve that ran, which is the
                    // fallback's final solve when the fallback was taken.
                    ConvergeStatus = iConvergeStatus;
                    // Get Calibration Objective
                    dObjVal = FEMPTY;
                    script = "B1.BLK." + "RECONOBJ";
                    bSuccess = pWrapper.GetVariableValueByName(SimulationID, script, out dObjVal);
                    // The outputs are filled even when the objective stays above the limit. The
                    // method then returns false, so a caller must check the return value before
                    // using ecpTemp, siTops and the other outputs.
                    if (dObjVal > PROP_BLENDRULE_T35 * nProd)
                    {
                        // report the values               
                        GetCalibrationResults(nProd, ProdTag, ecpTemp, siTops, siBottoms, ecpOffset, ProdYields, CalcProdYields, ProdDistNum, ProdDistTemp, CalcProdDistTemp, SimulationID);

                        bRetVal = false;
                        return bRetVal; // don't write calibrated factors if objective is too bad
                    }

                    // report results
                    GetCalibrationResults(nProd, ProdTag, ecpTemp, siTops, siBottoms, ecpOffset, ProdYields, CalcProdYields, ProdDistNum, ProdDistTemp, CalcProdDistTemp, SimulationID);

                    bRetVal = true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                return bRetVal;
            }
            #endregion
        }
        #endregion
	}
}
