/*
 * Runs property correlations from an external method library to turn per-assay property values
 * into blended or index values for the cuts of a blend assay. ABML_Initialization must run first:
 * it creates the XLPManager session and one correlation handle per index constant, which later
 * calls share until ABML_Uninitialization clears them. Each public method picks a pair of handles
 * (an index correlation and a property correlation) or a single one and hands it to a private
 * worker. Every worker funnels each single calculation through ABML_CalcProp and uses FEMPTY to
 * mark a missing or failed value.
 */
using Belnelia.SupplyChain.PIMS.ManagedXLP;

using System;
using System.Windows;
using BelneLia.TorroRex.Infrastructure;

//ABML is Aspen Built Method Library.  This compiles method functions produced in MLDevelop in the Simulation Engineering center into a library that can used
//by FASA to execute the methods to handle special property blending calculations. For example, pour points (cold filterability) using complex calculations
//with specialized output.

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Holds one XLPManager session and a fixed set of correlation handles; if a calculation runs
    /// before ABML_Initialization succeeds, the handles are null, ABML_CalcProp fails for each
    /// point, and the results come out as FEMPTY.
    /// </summary>
    internal class ABMLWrapper
    {
        /// <summary>
        /// Supplies the AfamUnitTable that the temperature and pressure workers use for unit
        /// conversion.
        /// </summary>
        private PropCalculatorWrapper _wrapper = null;
        /// <summary>
        /// The wrapper is read each time a converting worker starts; if it is null, the resulting
        /// exception is caught there and shown in a message box.
        /// </summary>
        public ABMLWrapper(PropCalculatorWrapper wrapper)
	    {
            _wrapper = wrapper;
	    }

        /// <summary>
        /// Sentinel for a missing value, used both on input and output; every loop compares against
        /// it with exact equality, so callers must pass exactly this value to mark a gap.
        /// </summary>
        private const double FEMPTY = -32767;

        // Property index
        private const int CORRINDEX_TVL = 0;
        private const int CORRINDEX_TVL2 = 1;
        private const int CORRINDEX_RVP = 8;
        private const int CORRINDEX_RVPINDEX = 9;
        private const int CORRINDEX_DRIVEABILITY = 10;
        private const int CORRINDEX_DRIVEABILITYE = 11;
        private const int CORRINDEX_POURPOINTINDEX1 = 16;
        private const int CORRINDEX_POURPOINT1 = 17;
        private const int CORRINDEX_VISCOSITYINDEX1 = 18;
        private const int CORRINDEX_VISCOSITY1 = 19;
        private const int CORRINDEX_VISCOSITYINDEX2 = 20;
        private const int CORRINDEX_VISCOSITY2 = 21;
        private const int CORRINDEX_VISCOSITYINDEX3 = 22;
        private const int CORRINDEX_VISCOSITY3 = 23;
        private const int CORRINDEX_CETANEINDEX2 = 24;
        private const int CORRINDEX_CETANEINDEX4 = 25;
        private const int CORRINDEX_CETANEINDEX5 = 26;
        private const int CORRINDEX_CETANEIMPROVER = 27;
        private const int CORRINDEX_CFPPIMPROVER = 28;
        private const int CORRINDEX_CLOUDPOINTINDEX1 = 29;
        private const int CORRINDEX_CLOUDPOINT1 = 30;
        private const int CORRINDEX_CLOUDPOINTINDEX3 = 31;
        private const int CORRINDEX_CLOUDPOINT3 = 32;
        private const int CORRINDEX_FLASHPOINTINDEX1 = 33;
        private const int CORRINDEX_FLASHPOINT1 = 34;
        private const int CORRINDEX_DON = 38;

        // Object
        private XLPManager pXLP = null;
        /// <summary>
        /// One handle per CORRINDEX constant, filled by ABML_Initialization and set back to null by
        /// ABML_Uninitialization; a null handle makes ABML_CalcProp return false.
        /// </summary>
        private XLPBMLCorrelation myCorrTVL = null;
        private XLPBMLCorrelation myCorrTVL2 = null;
        private XLPBMLCorrelation myCorrRVP = null;
        private XLPBMLCorrelation myCorrRVPINDEX = null;
        private XLPBMLCorrelation myCorrDRIVEABILITY = null;
        private XLPBMLCorrelation myCorrDRIVEABILITYE = null;
        private XLPBMLCorrelation myCorrPOURPOINTINDEX1 = null;
        private XLPBMLCorrelation myCorrPOURPOINT1 = null;
        private XLPBMLCorrelation myCorrVISCOSITYINDEX1 = null;
        private XLPBMLCorrelation myCorrVISCOSITY1 = null;
        private XLPBMLCorrelation myCorrVISCOSITYINDEX2 = null;
        private XLPBMLCorrelation myCorrVISCOSITY2 = null;
        private XLPBMLCorrelation myCorrVISCOSITYINDEX3 = null;
        private XLPBMLCorrelation myCorrVISCOSITY3 = null;
        private XLPBMLCorrelation myCorrCETANEINDEX2 = null;
        private XLPBMLCorrelation myCorrCETANEINDEX4 = null;
        private XLPBMLCorrelation myCorrCETANEINDEX5 = null;
        private XLPBMLCorrelation myCorrCETANEIMPROVER = null;
        private XLPBMLCorrelation myCorrCFPPIMPROVER = null;
        private XLPBMLCorrelation myCorrCLOUDPOINTINDEX1 = null;
        private XLPBMLCorrelation myCorrCLOUDPOINT1 = null;
        private XLPBMLCorrelation myCorrCLOUDPOINTINDEX3 = null;
        private XLPBMLCorrelation myCorrCLOUDPOINT3 = null;
        private XLPBMLCorrelation myCorrFLASHPOINTINDEX1 = null;
        private XLPBMLCorrelation myCorrFLASHPOINT1 = null;
        private XLPBMLCorrelation myCorrDON = null;

        /// <summary>
        /// Returns true at once if a session already exists, so repeated calls keep the same
        /// handles; otherwise it builds the session, initializes the library and creates every
        /// correlation handle.
        /// </summary>
        public bool ABML_Initialization()
        {
            bool bRet = true;

            // Exit if it's initialized before.
            if (pXLP != null)
                return bRet;

            // Create XLP object
            //
            // Note this name should be changed to your application name that you register with license.
            pXLP = new XLPManager("Phoenix");
            if (pXLP == null)
            {
                // Error
                return false;
            }

            // Initialize BML
            //
            // If you are using light version (XLPCORE), please pass the strLicenseKey argument 
            // and make sure you have ML_XLP_CORE added to ML_Feature_Level system variable.
            bRet = pXLP.InitializeBML(/*strLicenseKey*/"LICENSE_KEY_PLACEHOLDER", "");
            // On failure the half-built manager is destroyed and pXLP reset to null, so
            // ABML_IsInitialized stays false and a later call tries the whole setup again.
            if (bRet == false)
            {
                pXLP.DestroyXLP();
                pXLP = null;
                return bRet;
            }

            // Create BML corrrelation objects
            myCorrTVL = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_TVL);
            // Each handle is created from its index constant; the constants are not contiguous,
            // and only these numbers get an instance.
            myCorrTVL2 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_TVL2);
            myCorrRVP = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_RVP);
            myCorrRVPINDEX = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_RVPINDEX);
            myCorrDRIVEABILITY = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_DRIVEABILITY);
            myCorrDRIVEABILITYE = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_DRIVEABILITYE);
            myCorrPOURPOINTINDEX1 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_POURPOINTINDEX1);
            myCorrPOURPOINT1 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_POURPOINT1);
            myCorrVISCOSITYINDEX1 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_VISCOSITYINDEX1);
            myCorrVISCOSITY1 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_VISCOSITY1);
            myCorrVISCOSITYINDEX2 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_VISCOSITYINDEX2);
            myCorrVISCOSITY2 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_VISCOSITY2);
            myCorrVISCOSITYINDEX3 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_VISCOSITYINDEX3);
            myCorrVISCOSITY3 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_VISCOSITY3);
            myCorrCETANEINDEX2 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_CETANEINDEX2);
            myCorrCETANEINDEX4 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_CETANEINDEX4);
            myCorrCETANEINDEX5 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_CETANEINDEX5);
            myCorrCETANEIMPROVER = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_CETANEIMPROVER);
            myCorrCFPPIMPROVER = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_CFPPIMPROVER);
            myCorrCLOUDPOINTINDEX1 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_CLOUDPOINTINDEX1);
            myCorrCLOUDPOINT1 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_CLOUDPOINT1);
            myCorrCLOUDPOINTINDEX3 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_CLOUDPOINTINDEX3);
            myCorrCLOUDPOINT3 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_CLOUDPOINT3);
            myCorrFLASHPOINTINDEX1 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_FLASHPOINTINDEX1);
            myCorrFLASHPOINT1 = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_FLASHPOINT1);
            myCorrDON = pXLP.MakeAddBMLCorrelationInstance(CORRINDEX_DON);
            // The result reflects only InitializeBML; a handle that comes back null is not checked
            // here and shows up later as a failed ABML_CalcProp call.
            return bRet;
        }

        /// <summary>
        /// Can be called whether or not a session exists; afterwards ABML_IsInitialized returns
        /// false and ABML_Initialization will build a fresh session.
        /// </summary>
        public void ABML_Uninitialization()
        {
            // Uninitialize and destroy XLP
            if (pXLP != null)
            {
                // The library is uninitialized before the manager is destroyed, the reverse of the
                // order used in ABML_Initialization.
                pXLP.UninitializeBML();
                pXLP.DestroyXLP();
                pXLP = null;
            }

            // Handles are cleared even when no session existed, so none can outlive the manager
            // that created it.
            myCorrTVL = null;
            myCorrTVL2 = null;
            myCorrRVP = null;
            myCorrRVPINDEX = null;
            myCorrDRIVEABILITY = null;
            myCorrDRIVEABILITYE = null;
            myCorrPOURPOINTINDEX1 = null;
            myCorrPOURPOINT1 = null;
            myCorrVISCOSITYINDEX1 = null;
            myCorrVISCOSITY1 = null;
            myCorrVISCOSITYINDEX2 = null;
            myCorrVISCOSITY2 = null;
            myCorrVISCOSITYINDEX3 = null;
            myCorrVISCOSITY3 = null;
            myCorrCETANEINDEX2 = null;
            myCorrCETANEINDEX4 = null;
            myCorrCETANEINDEX5 = null;
            myCorrCETANEIMPROVER = null;
            myCorrCFPPIMPROVER = null;
            myCorrCLOUDPOINTINDEX1 = null;
            myCorrCLOUDPOINT1 = null;
            myCorrCLOUDPOINTINDEX3 = null;
            myCorrCLOUDPOINT3 = null;
            myCorrFLASHPOINTINDEX1 = null;
            myCorrFLASHPOINT1 = null;
            myCorrDON = null;
        }


        /// <summary>
        /// Only the manager is checked, not the individual correlation handles.
        /// </summary>
        public bool ABML_IsInitialized()
        {
            bool bRet = false;

            if (pXLP != null)
                bRet = true;

            return bRet;
        }


        /// <summary>
        /// Runs one correlation on one input vector and copies its results into OutputValues;
        /// returns false, leaving OutputValues untouched, on non-positive counts, null arrays, a
        /// null handle, counts that differ from what the correlation declares, or a non-zero status
        /// from setting inputs or calculating.
        /// </summary>
        private bool ABML_CalcProp(XLPBMLCorrelation myCorr, System.Int32 NumOfInput, double[] InputValues,
                                    System.Int32 NumOfOutput, double[] OutputValues)
        {
            bool bRet = false;
            int iRet = 1;

            // Validate the input and output
            if (NumOfInput <= 0 || InputValues == null || NumOfOutput <= 0 || OutputValues == null)
                return bRet;

            // Validate if number of arguments is correct
            if (myCorr == null)
                return bRet;

            // The declared counts must match exactly; for example, a one-input correlation called
            // with two inputs returns false before any input is set.
            int numinargs = myCorr.GetBMLInputPropertyCount();
            if (numinargs != NumOfInput)
                return bRet;

            int numoutargs = myCorr.GetBMLOutputPropertyCount();
            if (numoutargs != NumOfOutput)
                return bRet;

            // Set inputs
            iRet = myCorr.SetBMLInputProperties(NumOfInput, InputValues);

            // Calculate prpoerties
            if (iRet != 0)
                return bRet;

            // Inputs must be set before this call; a status of 0 means success for both steps.
            iRet = myCorr.BMLCalculate();
            if (iRet != 0)
                return bRet;

            // Get outputs
            double[] outputs = new double[NumOfOutput];
            outputs = myCorr.GetBMLOutputPropertyValues(NumOfOutput);
            for (int ii = 0; ii < NumOfOutput; ii++)
            {
                // Only the first NumOfOutput values are copied, so OutputValues may be longer than
                // the correlation's output count.
                OutputValues[ii] = outputs[ii];
            }

            // Return
            bRet = true;
            return bRet;
        }

       /// <summary>
       /// For each micro cut of BlendAssay, converts every assay's temperature to an index, blends
       /// the indexes by volume, converts the blend back to a temperature and stores it in SI on
       /// that cut. propValues and volmPercent are indexed [assay][cut] in the order of
       /// BlendAssay.MicroCuts, so each row needs at least as many entries as there are cuts.
       /// Always returns 0; exceptions are shown in a message box and stop the loop, leaving the
       /// cuts already written in place.
       /// </summary>
       private int ABML_BlendTempProp(XLPBMLCorrelation myCorrProp, XLPBMLCorrelation myCorrIndex,
                                    double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                                    IAfamPropertyInstance vp, IAfamAssay BlendAssay)
        {
            try
            {
                IAfamUnitTable vTable = _wrapper.AfamUnitTable;
                // The correlations work in degrees Fahrenheit, so SI values are converted on the
                // way in and back on the way out through this unit.
                IAfamUnitValue vTemperature = vTable.FindDimension("Temperature").FindValue("F");
                // The number of assays comes from Assayvolfraction; volmPercent and propValues
                // must have at least that many rows.
                int numassay = Assayvolfraction.Count;
                double[] blendTempindex = new double[numassay];
                double[] blendPropResult = new double[numassay];
                int NumOfInput = 1;
                int NumOfOutput = 1;
                double[] inputvar = new double[NumOfInput];
                double[] outputvar = new double[NumOfOutput];

                // Loop
                int iMicroCut = 0;

                // iMicroCut tracks the position of cut in this enumeration and serves as the
                // column index into the input arrays.
                foreach (IAfamCutDescription cut in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double sum = 0;
                    double volm = 0;
                    double blendtemp = 0;
                    double blendProp = 0;

                    bool bBad = false;

                    for (int ii = 0; ii < numassay; ii++)
                    {
                        // A missing temperature for any assay marks the whole cut as missing, even
                        // if that assay has no volume in the cut.
                        double TempSI = propValues[ii][iMicroCut];
                        if (TempSI == FEMPTY)
                        {
                            bBad = true;
                            break;
                        }

                        inputvar[0] = vTemperature.ConvertSIToThis(TempSI);

                        // Index
                        bool bRet = ABML_CalcProp(myCorrIndex, NumOfInput, inputvar,
                                                  NumOfOutput, outputvar);

                        // If the index calculation fails, the assay is left out of both sums
                        // rather than marking the cut bad; only a FEMPTY result from a successful
                        // call marks it bad.
                        if (bRet)
                        {
                            if (outputvar[0] == FEMPTY)
                            {
                                bBad = true;
                                break;
                            }

                            blendTempindex[ii] = outputvar[0];

                            // Weight is cut volume percent times assay fraction; for example,
                            // volumes 40 and 60, fractions 0.5 and 0.5 and indexes 10 and 20 give
                            // sum 800 and volm 50, so the blended index is 16.
                            sum += volmPercent[ii][iMicroCut] * Assayvolfraction[ii] * blendTempindex[ii];
                            volm += volmPercent[ii][iMicroCut] * Assayvolfraction[ii];
                        }
                    }

                    // A zero total weight (no assays, all skipped, or zero volumes) also yields
                    // FEMPTY, which avoids dividing by zero.
                    if (volm <= 0 || bBad)
                        blendtemp = FEMPTY;
                    else
                        blendtemp = sum / volm;

                    // Calculate property
                    if (blendtemp != FEMPTY)
                    {
                        // The blended index goes to the property correlation as is, with no unit
                        // conversion, because it is an index value and not a temperature.
                        inputvar[0] = blendtemp;

                        bool bRet = ABML_CalcProp(myCorrProp, NumOfInput, inputvar,
                                                  NumOfOutput, outputvar);

                        if (bRet)
                        {
                            // The correlation result is in Fahrenheit and is converted back to SI
                            // before storing.
                            blendProp = vTemperature.ConvertToSI(outputvar[0]);
                        }
                    }
                    else
                    {
                        blendProp = FEMPTY;
                    }

                   // Creates the IAfamPropertyValue instance.
                    IAfamPropertyValue value = BlendAssay.MicroCuts.CreateAt(cut, vp);

                    // A value is created on every cut, so cuts with missing data are written as
                    // FEMPTY rather than left empty.
                    value.ValueSI = blendProp;

                    iMicroCut++;
                }

            }
            catch (Exception e) { MessageBox.Show(e.Message); }

            // The return value carries no status; callers learn about missing data only from
            // FEMPTY in the written cut values.
            return 0;
        }


        /// <summary>
        /// Same per-cut blend as ABML_BlendTempProp, but the correlations take pressure in psia and
        /// the stored result is converted back to SI pressure.
        /// </summary>
        private int ABML_BlendPresProp(XLPBMLCorrelation myCorrProp, XLPBMLCorrelation myCorrIndex,
                                    double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                                    IAfamPropertyInstance vp, IAfamAssay BlendAssay)
        {
            try
            {
                IAfamUnitTable vTable = _wrapper.AfamUnitTable;
                // All conversions in this method go through this psia unit.
                IAfamUnitValue vPresssure = vTable.FindDimension("Pressure").FindValue("psia");
                int numassay = Assayvolfraction.Count;
                double[] blendTempindex = new double[numassay];
                double[] blendPropResult = new double[numassay];
                int NumOfInput = 1;
                int NumOfOutput = 1;
                double[] inputvar = new double[NumOfInput];
                double[] outputvar = new double[NumOfOutput];

                // Loop
                int iMicroCut = 0;

                foreach (IAfamCutDescription cut in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double sum = 0;
                    double volm = 0;
                    double blendtemp = 0;
                    double blendProp = 0;

                    bool bBad = false;

                    for (int ii = 0; ii < numassay; ii++)
                    {
                        double TempSI = propValues[ii][iMicroCut];
                        if (TempSI == FEMPTY)
                        {
                            bBad = true;
                            break;
                        }

                        // The blend weighting below matches the temperature version: volume
                        // percent times assay fraction.
                        inputvar[0] = vPresssure.ConvertSIToThis(TempSI);

                        // Index
                        bool bRet = ABML_CalcProp(myCorrIndex, NumOfInput, inputvar,
                                                  NumOfOutput, outputvar);

                        if (bRet)
                        {
                            if (outputvar[0] == FEMPTY)
                            {
                                bBad = true;
                                break;
                            }

                            blendTempindex[ii] = outputvar[0];

                            sum += volmPercent[ii][iMicroCut] * Assayvolfraction[ii] * blendTempindex[ii];
                            volm += volmPercent[ii][iMicroCut] * Assayvolfraction[ii];
                        }
                    }

                    if (volm <= 0 || bBad)
                        blendtemp = FEMPTY;
                    else
                        blendtemp = sum / volm;

                    // Calculate property
                    if (blendtemp != FEMPTY)
                    {
                        inputvar[0] = blendtemp;

                        bool bRet = ABML_CalcProp(myCorrProp, NumOfInput, inputvar,
                                                  NumOfOutput, outputvar);

                        if (bRet)
                        {
                            // Converts the psia result back to SI before it is written to the cut.
                            blendProp = vPresssure.ConvertToSI(outputvar[0]);
                        }
                    }
                    else
                    {
                        blendProp = FEMPTY;
                    }

                    // Creates the IAfamPropertyValue instance.
                    IAfamPropertyValue value = BlendAssay.MicroCuts.CreateAt(cut, vp);

                    value.ValueSI = blendProp;

                    iMicroCut++;
                }

            }
            catch (Exception e) { MessageBox.Show(e.Message); }

            return 0;
        }


        /// <summary>
        /// Converts each of the first nPoint SI temperatures to an index, element by element, into
        /// propindexValues. A missing input, a failed calculation and a FEMPTY result all produce
        /// FEMPTY at that position, so every position up to nPoint is written unless an exception
        /// interrupts the loop.
        /// </summary>
        private int ABML_TempPropIndex(XLPBMLCorrelation myCorrIndex, int nPoint, double[] propValues, double[] propindexValues)
        {
            try
            {
                IAfamUnitTable vTable = _wrapper.AfamUnitTable;
                IAfamUnitValue vTemperature = vTable.FindDimension("Temperature").FindValue("F");
                int NumOfInput = 1;
                int NumOfOutput = 1;
                double[] inputvar = new double[NumOfInput];
                double[] outputvar = new double[NumOfOutput];

                for (int ii = 0; ii < nPoint; ii++)
                {
                    if (propValues[ii] == FEMPTY)
                    {
                        propindexValues[ii] = FEMPTY;
                        continue;
                    }
                    
                    // The index correlation expects Fahrenheit; the index itself is stored without
                    // conversion.
                    inputvar[0] = vTemperature.ConvertSIToThis(propValues[ii]);

                    // Index
                    bool bRet = ABML_CalcProp(myCorrIndex, NumOfInput, inputvar,
                                              NumOfOutput, outputvar);

                    if (bRet)
                    {
                        if (outputvar[0] == FEMPTY)
                        {
                            propindexValues[ii] = FEMPTY;
                            continue;
                        }

                        propindexValues[ii] = outputvar[0];
                    }
                    else
                    {
                        propindexValues[ii] = FEMPTY;
                    }
                    }
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
            return 0;
        }

        /// <summary>
        /// Pressure counterpart of ABML_TempPropIndex: each SI pressure is converted to psia before
        /// the index correlation runs, and the index is stored as returned.
        /// </summary>
        private int ABML_PresPropIndex(XLPBMLCorrelation myCorrIndex, int nPoint, double[] propValues, double[] propindexValues)
        {
            try
            {
                IAfamUnitTable vTable = _wrapper.AfamUnitTable;
                IAfamUnitValue vPressure = vTable.FindDimension("Pressure").FindValue("psia");
                int NumOfInput = 1;
                int NumOfOutput = 1;
                double[] inputvar = new double[NumOfInput];
                double[] outputvar = new double[NumOfOutput];

                for (int ii = 0; ii < nPoint; ii++)
                {
                    if (propValues[ii] == FEMPTY)
                    {
                        propindexValues[ii] = FEMPTY;
                        continue;
                    }

                    inputvar[0] = vPressure.ConvertSIToThis(propValues[ii]);

                    // Index
                    bool bRet = ABML_CalcProp(myCorrIndex, NumOfInput, inputvar,
                                              NumOfOutput, outputvar);

                    if (bRet)
                    {
                        if (outputvar[0] == FEMPTY)
                        {
                            propindexValues[ii] = FEMPTY;
                            continue;
                        }

                        propindexValues[ii] = outputvar[0];
                    }
                    else
                    {
                        propindexValues[ii] = FEMPTY;
                    }
                }
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
            return 0;
        }


        /// <summary>
        /// Computes one property per point from nInput values per point,
        /// InputpropValues[point][input], writing the result to propValues[point]. Inputs at
        /// positions TempIndex and above are converted from SI to Fahrenheit; those below are
        /// passed as given. The nInput value must match the correlation's declared input count, or
        /// ABML_CalcProp fails and every point becomes FEMPTY.
        /// </summary>
        private int ABML_TempInputProps(XLPBMLCorrelation myCorrProp, 
                                           int nPoint, int nInput, double[][] InputpropValues,
                                           int TempIndex, double[] propValues)
        {
            try
            {
                IAfamUnitTable vTable = _wrapper.AfamUnitTable;
                IAfamUnitValue vTemperature = vTable.FindDimension("Temperature").FindValue("F");
                int NumOfOutput = 1;
                double[] outputvar = new double[NumOfOutput];
                double[] inputvar = new double[nInput];
                // Loop
                for (int ii = 0; ii < nPoint; ii++)
                {

                    bool bValue = true;
                    // Any missing input makes the whole point FEMPTY without calling the
                    // correlation.
                    for (int jj = 0; jj < nInput; jj++)
                    {
                        if (InputpropValues[ii][jj] == FEMPTY)
                        {
                            bValue = false;
                            break;
                        }
                    }

                    if (!bValue)
                    {
                        propValues[ii] = FEMPTY;
                        continue;
                    }

                    // ---------- Input conversion
                    for (int jj = 0; jj < nInput; jj++)
                    {
                        // Example: with nInput 3 and TempIndex 1, input 0 is passed unchanged and
                        // inputs 1 and 2 are converted to Fahrenheit; with TempIndex 0 all three
                        // are converted.
                        inputvar[jj] = InputpropValues[ii][jj];
                        // Temperature
                        if (jj < TempIndex)
                            continue;

                        inputvar[jj] = vTemperature.ConvertSIToThis(InputpropValues[ii][jj]);
                    }

                  //------------- Property
                    bool bRet = ABML_CalcProp(myCorrProp, nInput, inputvar,
                                                  NumOfOutput, outputvar);
                    // The result is stored unconverted; failure or a FEMPTY result gives FEMPTY.
                    if (bRet)
                    {
                        if (outputvar[0] == FEMPTY)
                        {
                            propValues[ii] = FEMPTY;
                            continue;
                        }

                        propValues[ii] = outputvar[0];
                    }
                    else
                    {
                        propValues[ii] = FEMPTY;
                    }
                }
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
            return 0;
        }

        /// <summary>
        /// For each of nPoint points, blends the per-assay values propValues[assay][point] through
        /// the index correlation and converts the blended index back with the property correlation,
        /// writing to propindexValues[point]. Unlike the temperature and pressure blends, the
        /// volume weights come from a single fixed column, volmPercent[assay][iMicroCut], for every
        /// point, and values are passed without unit conversion.
        /// </summary>
        private int ABML_BlendProp(XLPBMLCorrelation myCorrProp, XLPBMLCorrelation myCorrIndex,
                                    int nPoint, double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                                    double[] propindexValues, int iMicroCut)

        {
            try
            {
                // Volume percent cutoff: assays below it are ignored, and a missing value only
                // spoils the point when the assay's volume is above it.
                double thrshold = 0.01;

                int numassay = Assayvolfraction.Count;
                double[] blendpropindex = new double[numassay];
                double[] blendPropResult = new double[numassay];
                int NumOfInput = 1;
                int NumOfOutput = 1;
                double[] inputvar = new double[NumOfInput];
                double[] outputvar = new double[NumOfOutput];

                // Loop
                for (int i = 0; i < nPoint; i++)
                {
                    double sum = 0;
                    double volm = 0;
                    double blendProp = 0;
                    double indexProp = 0;

                    bool bBad = false;

                    // Get indexes
                    for (int ii = 0; ii < numassay; ii++)
                    {
                        inputvar[0] = propValues[ii][i];
                        // NaN is treated like FEMPTY here, and only in this method.
                        if (double.IsNaN(inputvar[0]) || inputvar[0] == FEMPTY)
                        {
                            if (volmPercent[ii][iMicroCut] > thrshold)
                            {
                                bBad = true;
                                break;
                            }
                        }
                        // Example: with volumes 0.005 and 50, the first assay is skipped even if
                        // its value is missing, and the blend uses only the second.
                        if (volmPercent[ii][iMicroCut] < thrshold)
                            continue;

                        // Index
                        bool bRet = ABML_CalcProp(myCorrIndex, NumOfInput, inputvar,
                                                  NumOfOutput, outputvar);
                        if (bRet)
                        {
                            if (outputvar[0] == FEMPTY)
                            {
                                bBad = true;
                                break;
                            }
                            blendpropindex[ii] = outputvar[0];

                            // Weighted by volume percent times assay fraction, as in
                            // ABML_BlendTempProp; a failed index calculation leaves the assay out
                            // of both sums.
                            sum += volmPercent[ii][iMicroCut] * Assayvolfraction[ii] * blendpropindex[ii];
                            volm += volmPercent[ii][iMicroCut] * Assayvolfraction[ii];
                        }
                    }

                    // Blend this value
                    if (volm <= 0 || bBad)
                        blendProp = FEMPTY;
                    else
                        blendProp = sum / volm;

                    // Calculate property
                    if (blendProp != FEMPTY)
                    {
                        inputvar[0] = blendProp;
                        // A failed property calculation and a FEMPTY result both give FEMPTY.
                        if (ABML_CalcProp(myCorrProp, NumOfInput, inputvar,
                                                  NumOfOutput, outputvar) && outputvar[0] != FEMPTY)
                        {
                            indexProp = outputvar[0];
                        }
                        else
                            indexProp = FEMPTY;
                    }
                    else
                        indexProp = FEMPTY;

                    // Every point up to nPoint is written, FEMPTY included, unless an exception
                    // interrupts the loop.
                    propindexValues[i] = indexProp;
                }
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
            return 0;
        }

        /// <summary>
        /// Same per-element index conversion as ABML_TempPropIndex, but values go to the
        /// correlation without any unit conversion, and no unit table is read.
        /// </summary>
        private int ABML_PropIndex(XLPBMLCorrelation myCorrIndex,
                                int nPoint, double[] propValues, double[] propindexValues)
        {
            try
            {
                int NumOfInput = 1;
                int NumOfOutput = 1;
                double[] inputvar = new double[NumOfInput];
                double[] outputvar = new double[NumOfOutput];

                for (int ii = 0; ii < nPoint; ii++)
                {
                    if (propValues[ii] == FEMPTY)
                    {
                        propindexValues[ii] = FEMPTY;
                        continue;
                    }

                    inputvar[0] = propValues[ii];

                    // Index
                    bool bRet = ABML_CalcProp(myCorrIndex, NumOfInput, inputvar,
                                              NumOfOutput, outputvar);

                    if (bRet)
                    {
                        if (outputvar[0] == FEMPTY)
                        {
                            propindexValues[ii] = FEMPTY;
                            continue;
                        }

                        propindexValues[ii] = outputvar[0];
                    }
                    else
                    {
                        propindexValues[ii] = FEMPTY;
                    }
                }
            }
            catch (Exception e) { MessageBox.Show(e.Message); }
            return 0;
        }

        /// <summary>
        /// The following blend methods pair a property correlation with its matching index
        /// correlation and delegate the per-cut blending and writing to ABML_BlendTempProp.
        /// </summary>
        public int ABML_PourPoint(double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                                    IAfamPropertyInstance vp, IAfamAssay BlendAssay)
        {
            return ABML_BlendTempProp(myCorrPOURPOINT1, myCorrPOURPOINTINDEX1, volmPercent, propValues, Assayvolfraction, vp, BlendAssay);
        }

        public int ABML_FlashPoint(double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                            IAfamPropertyInstance vp, IAfamAssay BlendAssay)
        {
            return ABML_BlendTempProp(myCorrFLASHPOINT1, myCorrFLASHPOINTINDEX1, volmPercent, propValues, Assayvolfraction, vp, BlendAssay);
        }

        public int ABML_CloudPoint1(double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                            IAfamPropertyInstance vp, IAfamAssay BlendAssay)
        {
            return ABML_BlendTempProp(myCorrCLOUDPOINT1, myCorrCLOUDPOINTINDEX1, volmPercent, propValues, Assayvolfraction, vp, BlendAssay);
        }

        public int ABML_CloudPoint2(double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                            IAfamPropertyInstance vp, IAfamAssay BlendAssay)
        {
            // Uses the CLOUDPOINT3 and CLOUDPOINTINDEX3 handles.
            return ABML_BlendTempProp(myCorrCLOUDPOINT3, myCorrCLOUDPOINTINDEX3, volmPercent, propValues, Assayvolfraction, vp, BlendAssay);
        }

        public int ABML_RVP(double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                            IAfamPropertyInstance vp, IAfamAssay BlendAssay)
        {
            // The only pressure blend; it goes through ABML_BlendPresProp with the RVP pair, so
            // values are converted through psia.
            return ABML_BlendPresProp(myCorrRVP, myCorrRVPINDEX, volmPercent, propValues, Assayvolfraction, vp, BlendAssay);
        }

        /// <summary>
        /// The index methods run only the index correlation on each point, converting temperatures
        /// through Fahrenheit.
        /// </summary>
        public int ABML_PourPointIndex(int nPoint, double[] propValues, double[] propindexValues)
        {
            return ABML_TempPropIndex(myCorrPOURPOINTINDEX1, nPoint, propValues, propindexValues);
        }

        public int ABML_FlashPointIndex(int nPoint, double[] propValues, double[] propindexValues)
        {
            return ABML_TempPropIndex(myCorrFLASHPOINTINDEX1, nPoint, propValues, propindexValues);
        }

        public int ABML_CloudPointIndex1(int nPoint, double[] propValues, double[] propindexValues)
        {
            return ABML_TempPropIndex(myCorrCLOUDPOINTINDEX1, nPoint, propValues, propindexValues);
        }

        /// <summary>
        /// Uses the CLOUDPOINTINDEX3 handle, the same one ABML_CloudPoint2 uses for its blend.
        /// </summary>
        public int ABML_CloudPointIndex2(int nPoint, double[] propValues, double[] propindexValues)
        {
            return ABML_TempPropIndex(myCorrCLOUDPOINTINDEX3, nPoint, propValues, propindexValues);
        }

        public int ABML_RVPIndex(int nPoint, double[] propValues, double[] propindexValues)
        {
            // Pressure index, converted through psia by ABML_PresPropIndex.
            return ABML_PresPropIndex(myCorrRVPINDEX, nPoint, propValues, propindexValues);
        }

        public int ABML_CetaneIndexD976_80(int nPoint, int nInput, double[][] InputpropValues, double[] propValues)
        {
            // With TempIndex 1 the first input is passed unconverted and every later input is
            // converted from SI to Fahrenheit.
            int TempIndex = 1;  // With temperature Index.
            return ABML_TempInputProps(myCorrCETANEINDEX2, nPoint, nInput, InputpropValues, TempIndex, propValues);
        }

        public int ABML_CetaneIndexD4737(int nPoint, int nInput, double[][] InputpropValues, double[] propValues)
        {
            int TempIndex = 1;  // With temperature Index.
            return ABML_TempInputProps(myCorrCETANEINDEX4, nPoint, nInput, InputpropValues, TempIndex, propValues);
        }

        public int ABML_CetaneIndexD4737_96a(int nPoint, int nInput, double[][] InputpropValues, double[] propValues)
        {
            int TempIndex = 1;  // With temperature Index.
            return ABML_TempInputProps(myCorrCETANEINDEX5, nPoint, nInput, InputpropValues, TempIndex, propValues);
        }

        public int ABML_DriveabilityIndex(int nPoint, int nInput, double[][] InputpropValues, double[] propValues)
        {
            // With TempIndex 0 every input is converted from SI to Fahrenheit before the
            // correlation runs.
            int TempIndex = 0;  // With temperature Index.
            return ABML_TempInputProps(myCorrDRIVEABILITY, nPoint, nInput, InputpropValues, TempIndex, propValues);
        }

        public int ABML_DriveabilityIndexE(int nPoint, int nInput, double[][] InputpropValues, double[] propValues)
        {
            int TempIndex = 0;  // With temperature Index.
            return ABML_TempInputProps(myCorrDRIVEABILITYE, nPoint, nInput, InputpropValues, TempIndex, propValues);
        }

        public int ABML_Viscosity1(int nPoint, double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                                    double[] propindexValues, int iMicroCut)
        {

            // Viscosity blends use ABML_BlendProp, so they take no unit conversion and weight by
            // the single volume column iMicroCut.
            return ABML_BlendProp(myCorrVISCOSITY1, myCorrVISCOSITYINDEX1, nPoint,
                                        volmPercent, propValues, Assayvolfraction,
                                        propindexValues, iMicroCut);
        }

        public int ABML_Viscosity2(int nPoint, double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                                    double[] propindexValues, int iMicroCut)
        {

            return ABML_BlendProp(myCorrVISCOSITY2, myCorrVISCOSITYINDEX2, nPoint,
                                        volmPercent, propValues, Assayvolfraction,
                                        propindexValues, iMicroCut);
        }

        public int ABML_Viscosity3(int nPoint, double[][] volmPercent, double[][] propValues, System.Collections.Generic.List<double> Assayvolfraction,
                                    double[] propindexValues, int iMicroCut)
        {

            return ABML_BlendProp(myCorrVISCOSITY3, myCorrVISCOSITYINDEX3, nPoint,
                                        volmPercent, propValues, Assayvolfraction,
                                        propindexValues, iMicroCut);
        }

        public int ABML_ViscosityIndex1(int nPoint, double[] propValues, double[] propindexValues)
        {
            // Viscosity indexes go through ABML_PropIndex and are computed on the values exactly
            // as passed.
            return ABML_PropIndex(myCorrVISCOSITYINDEX1, nPoint, propValues, propindexValues);
        }

        public int ABML_ViscosityIndex2(int nPoint, double[] propValues, double[] propindexValues)
        {
            return ABML_PropIndex(myCorrVISCOSITYINDEX2, nPoint, propValues, propindexValues);
        }

        public int ABML_ViscosityIndex3(int nPoint, double[] propValues, double[] propindexValues)
        {
            return ABML_PropIndex(myCorrVISCOSITYINDEX3, nPoint, propValues, propindexValues);
        }


    }
}
