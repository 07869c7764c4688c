/*
 * Runs a crude-tower simulation through the SCD wrapper object pWrapper. An assay, optionally with
 * a product feed added, becomes an SCDFeed, which is flattened into the shared cut lists (CompTag,
 * Wtvals, Spgvals, IsPure, ibpvals, fbpvals, cut_index and the count tot_num_cut). Those lists
 * then drive the preferences, property and analysis definitions, a TBP microcut slate, and the
 * feed and tuning variables of a simulation built from a generated XLP file. RunSCDSCDTower and
 * RunOOMFWithSCD_Feed lay out the streams and cut rows, derive cut temperatures from target yields
 * and hand the arrays to RunOOMFWithSCD. RunOOMFSimulation solves, retries once with conservative
 * settings, and reads flows, compositions and ECPs back by variable name. The list builders must
 * run before any method that indexes the lists by position, and CloseSimulation releases SimID and
 * pWrapper and deletes the files named after assayID.
 */
using System;

using BelneLia.TorroRex.Infrastructure;
using SCDVisualization.SCDAccess;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        public partial class SCDTower
        {
            #region SCD Related

            /// <summary>
            /// Builds the SCD feed and runs the tower on it, returning false as soon as feed
            /// conversion fails. Product results come back through the ProdECPs, ProdFlows,
            /// ProdComposition and ref dictionary arguments filled further down the chain.
            /// </summary>
            public bool RunSCDSCDTower(
                    IAfamAssay assay, string FeedName, double[] FeedMC, string pimsModelPath, string pimsModelName,
                    IAfamCutCrudes CutCrudeObject,
                    int num_pureComp, int num_prod,
                    string[] pureCompList, string[] pureCompTag,
                    string[] ProdName, string[] ProdNameTag,
                    double[] ecpTemp, double[] ecpOffset, double[] siTops, double[] siBottoms,
                    double[] PureCompYields, double[] ProdECPs, double[] ProdFlows, double[] ProdYields, double[][] ProdComposition, int YieldBasis, bool HasPureProd, bool[] IsPureProd,
                    ref Dictionary<string, double[]> ProdDistTemp, ref Dictionary<string, double[]> ProdDistYield, ref Dictionary<string, int> ProdDistNum, bool SimulationRun)
            {
                
                bool returnval = true;

                // The feed is built against the shared component table _CompTable, so every
                // conversion below uses that component set.
                SCDFeed feed = new SCDFeed(_CompTable);

                bool reconstruction = true;
                bool newFeed = true;

                // A product feed is used only when both a name and a FeedMC array are supplied;
                // with either one missing, the assay alone forms the feed.
                if (!String.IsNullOrEmpty(FeedName) && FeedMC != null) newFeed = false;

                if (newFeed)
                {
                    returnval = feed.ConvertAssayToSCDFeed(assay, num_pureComp, pureCompList, pureCompTag, YieldBasis);
                }
                else
                {
                    // The assay is converted first in both branches, and the product data from
                    // FeedMC and PureCompYields is then layered onto that same feed.
                    returnval = feed.ConvertAssayToSCDFeed(assay, num_pureComp, pureCompList, pureCompTag, YieldBasis);
                    // The && means the product conversion is skipped when the assay conversion has
                    // already failed, so returnval reports the first failure.
                    returnval = returnval && feed.ConvertProductToSCDFeed(FeedName, FeedName, FeedMC, num_pureComp, pureCompTag, pureCompList, PureCompYields);
                    // Product feeds are not reconstructions; this flag is forwarded below in the
                    // ReportAssayProps position.
                    reconstruction = false;
                }

                if (!returnval) return returnval;

                // Passes the literal true as HasPureProd and passes reconstruction as
                // ReportAssayProps, so the caller's HasPureProd value does not reach the next
                // stage.
                returnval = RunOOMFWithSCD_Feed(feed, pimsModelPath, pimsModelName, CutCrudeObject,
                    num_pureComp, num_prod, pureCompList, pureCompTag, ProdName, ProdNameTag, ecpTemp, ecpOffset, siTops, siBottoms,
                    ProdECPs, ProdFlows, ProdYields, ProdComposition, YieldBasis, true,IsPureProd,
                   ref ProdDistTemp, ref ProdDistYield, ref ProdDistNum, reconstruction, SimulationRun);

                return returnval;
            }

            /// <summary>
            /// Sets the crude-model preferences on pWrapper. Simulation runs always use a weight
            /// flow basis; otherwise YieldBasis 1 selects weight and any other value selects
            /// volume.
            /// </summary>
            private void WritePreferences(int YieldBasis, bool SimulationRun)
            {
                pWrapper.SetCrudeMdlPreference("TRACELEVEL", "HIGH");
                if (SimulationRun) {
                    pWrapper.SetCrudeMdlPreference("FLOWBASIS", "WEIGHT");
                }
                else {
                    if (YieldBasis == 1)
                    {
                        pWrapper.SetCrudeMdlPreference("FLOWBASIS", "WEIGHT");
                    }
                    else
                    {
                        pWrapper.SetCrudeMdlPreference("FLOWBASIS", "VOLUME");
                    }
                }

                // The property IDs named here (WTPCT, VOLPCT, SPG, SPV) match the property types
                // registered in PopulatePIMSpropStruct, so the two methods must agree on these
                // names.
                pWrapper.SetCrudeMdlPreference("WTCOMPPROPID", "WTPCT");
                pWrapper.SetCrudeMdlPreference("VOLCOMPPROPID", "VOLPCT");
                pWrapper.SetCrudeMdlPreference("SPGRPROPID", "SPG");
                if (SimulationRun)
                {
                    pWrapper.SetCrudeMdlPreference("SPVOLPROPID", "SPV");
                }
                pWrapper.SetCrudeMdlPreference("ASSAYCOMPBASIS", "PERCENT");
                pWrapper.SetCrudeMdlPreference("MODELCOMPBASIS", "PERCENT");
                // Default flow bounds run from 0 to 10000.
                pWrapper.SetCrudeMdlPreference("DEFLTFLOWLOBND", "0.0");
                pWrapper.SetCrudeMdlPreference("DEFLTFLOWUPBND", "10000.0");
                pWrapper.SetCrudeMdlPreference("VARYSEPINDXPARAMS", "NO");
                pWrapper.SetCrudeMdlPreference("EXPOSESEPINDXPARAMS", "YES");
                pWrapper.SetCrudeMdlPreference("GENPIMSCONSTRAINTS", "YES");
                pWrapper.SetCrudeMdlPreference("VARYCRUDERATES", "NO");
                pWrapper.SetCrudeMdlPreference("BNDPRODFLOWS", "NO");
                pWrapper.SetCrudeMdlPreference("GENOBJFUNC", "NO");
                // Full material ports, like the SPV property ID above, are requested only for
                // simulation runs.
                if (SimulationRun)
                {
                    pWrapper.SetCrudeMdlPreference("PORTCREATELEVEL", "FULLMATERIALPORTS");

                }
            }

            /// <summary>
            /// Registers the property types the model carries, each with a lower and an upper
            /// bound. The percentage types are bounded by fFeed, so fFeed must already hold the
            /// feed rate when this runs.
            /// </summary>
            private void PopulatePIMSpropStruct(bool SimulationRun)
            { 
                pWrapper.AddPropertyTypeDefinition2("VOLPCT", (int)eSCDPropertyType.BULK,
                                                                0.0, fFeed);
                pWrapper.AddPropertyTypeDefinition2("WTPCT", (int)eSCDPropertyType.VALUE,
                                                                0.0, fFeed);
                pWrapper.AddPropertyTypeDefinition2("SPG", (int)eSCDPropertyType.BULK,
                                                                0.0001, 5.0); // PIMS cannot accept SG outside [0.0001, 5.0] range
                pWrapper.AddPropertyTypeDefinition2("SPV", (int)eSCDPropertyType.VALUE,
                                                                0.0001, 1000.0);
                // API is left effectively unbounded, as are all the extra properties below.
                pWrapper.AddPropertyTypeDefinition2("API", (int)eSCDPropertyType.VALUE,
                                                                -1.0e20, 1.0e20);

                // Reconstruction runs register the full set of quality properties; simulation runs
                // carry only the five registered above.
                if (!SimulationRun)
                {
                    pWrapper.AddPropertyTypeDefinition2("SUL", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("BNZ", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("RON", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("ARO", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("LUM", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("BNT", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("CON", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("VAN", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("ACD", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("ANI", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("ASP", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("CLD", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("COP", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("COP", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("FLS", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("FRZ", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("NAP", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("NIK", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("TNT", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("OLF", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("PAR", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("REF", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("RVP", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("SMK", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("MER", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("TVP", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("SDM", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("IRN", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("C5W", (int)eSCDPropertyType.VALUE,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("C5V", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("V38", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("V50", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("V60", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                    pWrapper.AddPropertyTypeDefinition2("V99", (int)eSCDPropertyType.BULK,
                                                                    -1.0e20, 1.0e20);
                }
            }

            /// <summary>
            /// Registers the distillation analysis points T01 to T99 with effectively open bounds.
            /// T01 uses the INTERBOILING_POINT_PERCENT blend type directly, and the other points
            /// take their blend type from the class's PROP_BLENDRULE_ constants.
            /// </summary>
            private void AddAnalysisTypeDef2()
            {
                pWrapper.AddAnalysisTypeDefinition2("T01", (int)eSCDAnalysisBlendType.INTERBOILING_POINT_PERCENT,
                                                                -1.0e20, 1.0e30);
                pWrapper.AddAnalysisTypeDefinition2("T05", PROP_BLENDRULE_T05,
                                                                -1.0e20, 1.0e30);
                pWrapper.AddAnalysisTypeDefinition2("T10", PROP_BLENDRULE_T10,
                                                                -1.0e20, 1.0e30);
                pWrapper.AddAnalysisTypeDefinition2("T30", PROP_BLENDRULE_T30,
                                                                -1.0e20, 1.0e30);
                pWrapper.AddAnalysisTypeDefinition2("T50", PROP_BLENDRULE_T50,
                                                                -1.0e20, 1.0e30);
                pWrapper.AddAnalysisTypeDefinition2("T70", PROP_BLENDRULE_T70,
                                                                -1.0e20, 1.0e30);
                pWrapper.AddAnalysisTypeDefinition2("T90", PROP_BLENDRULE_T90,
                                                                -1.0e20, 1.0e30);
                pWrapper.AddAnalysisTypeDefinition2("T95", PROP_BLENDRULE_T95,
                                                                -1.0e20, 1.0e30);
                pWrapper.AddAnalysisTypeDefinition2("T99", PROP_BLENDRULE_T99,
                                                                -1.0e20, 1.0e30);
            }

            /// <summary>
            /// Defines a TBP microcut slate and adds one entry per prepared cut. It reads the
            /// shared lists at positions 0 to tot_num_cut-1, so a list builder must have run first.
            /// </summary>
            private void WriteMicroCut(string Name_MicroCutSlate)
            {
                pWrapper.AddMicroCutSlateDefinition(Name_MicroCutSlate, (int)eSCDSCDMicroCutSlateType.TBP_MICROCUT_SLATE);
                for (int i = 0; i < tot_num_cut; i++)
                {
                    // For microcuts, ibpvals holds the midpoint between the cut's lower boundary
                    // and its FBP, not the IBP itself.
                    pWrapper.AddMicroCutDefToSlate(Name_MicroCutSlate, CompTag[i], ibpvals[i], fbpvals[i], IsPure[i]);
                }
            }

            /// <summary>
            /// Creates a simulation whose single block B1 is loaded from a freshly persisted XLP
            /// model, and returns the ID assigned by CreateNewSimulation.
            /// </summary>
            private int CreateNewSimulationID(string CaseFileName, string CasePath, bool SimulationRun)
            {
                string XLPFile = "";
                string SimName = "";
                if (SimulationRun)
                {
                    // CasePath is concatenated directly with the file name, so it must already end
                    // with a path separator. Simulation and reconstruction runs get different XLP
                    // and simulation names.
                    XLPFile = CasePath + CaseFileName + assayID + "SCDsim.XLP";
                    SimName = CasePath + assayID + "PetDistSimulation";
                }
                else
                {
                    XLPFile = CasePath + CaseFileName + assayID + "SCDrecon.XLP";
                    SimName = CasePath + assayID + "Cal";
                }
                // Removes any leftover XLP file of the same name so the model is generated from
                // scratch.
                if (File.Exists(XLPFile))
                {
                    File.Delete(XLPFile);
                }

                pWrapper.GeneratePersistAsXLPFile(XLPFile);
                int returnID = -1;

                returnID = pWrapper.CreateNewSimulation(SimName);


                // The script results are assigned but never checked, so a failed library load or
                // block creation goes unreported here.
                string queryStr = "load library \"xlpadap.dll\"";
                bool result = false;
                result = pWrapper.ScriptExecute(returnID, queryStr);

                // Every later variable path starts with "B1.", the block name created here.
                queryStr = "ADD BLOCK B1 AS XLPADAP(\"MODEL=" + XLPFile + "\")";
                result = pWrapper.ScriptExecute(returnID, queryStr);

                string RptName = "";
                // The report name prefix is B1SCD000 for simulation runs and B1SCD001 for
                // reconstructions; CloseSimulation cleans up only B1SCD000 files.
                if (SimulationRun)
                {
                    RptName = "B1SCD000" + assayID + "0000";
                }
                else {
                    RptName = "B1SCD001" + assayID + "0000";
                }
                result = pWrapper.ResetHisRptFile(RptName);

                // The XLP file is deleted once the block has been added, so the simulation keeps
                // running without it on disk.
                if (File.Exists(XLPFile))
                {
                    File.Delete(XLPFile);
                }

                return returnID;
            }

            /// <summary>
            /// Closes the open simulation, destroys pWrapper and deletes the run's leftover files.
            /// It returns true whether or not there was anything to delete.
            /// </summary>
            private bool CloseSimulation(string pimsModelPath)
            {
                bool returnVal = true;

                // Resetting SimID to -1 makes a second call skip the close.
                if (SimID >= 0)
                {
                    pWrapper.CloseSimulation(SimID);
                    SimID = -1;
                }
                // pWrapper is set to null after destruction, so any later method in this class
                // that calls it would throw NullReferenceException.
                if (pWrapper != null)
                {
                    pWrapper.XSCDdestroy();
                    pWrapper = null;
                }

                // These names carry no directory, so they resolve against the process's current
                // directory. Only the B1SCD000 prefix used by simulation runs is removed.
                string atactfile = "B1SCD000" + assayID + "0000.atact";
                if (File.Exists(atactfile)) File.Delete(atactfile);
                string atslvfile = "B1SCD000" + assayID + "0000.atslv";
                if (File.Exists(atslvfile)) File.Delete(atslvfile);

                string OpName = assayID + "PetDistSimulation";
                // The pattern matches the assayID + "PetDistSimulation" name given to simulation
                // runs. Directory.GetFiles throws if pimsModelPath does not exist.
                string[] petdistfiles = Directory.GetFiles(pimsModelPath, assayID + "PetDist*");
                if (petdistfiles.Count() > 0)
                {
                    for (int i = 0; i < petdistfiles.Count(); i++)
                    {
                        if (File.Exists(petdistfiles[i])) File.Delete(petdistfiles[i]);
                    }
                }
                return returnVal;
            }

            /// <summary>
            /// Writes the feed rate and the per-component amounts and specific gravities into block
            /// B1 as script assignments. Values are formatted with the invariant culture so the
            /// script always sees a '.' decimal separator.
            /// </summary>
            private void UpdateFeedConditions(double fFeed, int nComp, List<double> Comp, List<double> SPG, List<string> CompTag, string CompBase,
                int SimulationID)
            {
                bool result = false;
                string propValue = fFeed.ToString(CultureInfo.InvariantCulture);
                // Setting the lower bound, the upper bound and the value all to fFeed pins the
                // feed flow, so the solver cannot move it.
                string queryStr = "B1.BLK.FEED1_FLOW.LOWER=" + propValue;
                result = pWrapper.ScriptExecute(SimulationID, queryStr);

                queryStr = "B1.BLK.FEED1_FLOW.UPPER=" + propValue;
                result = pWrapper.ScriptExecute(SimulationID, queryStr);

                queryStr = "B1.BLK.FEED1_FLOW=" + propValue;
                result = pWrapper.ScriptExecute(SimulationID, queryStr);

                for (int i = 0; i < nComp; i++)
                {                
                    propValue = Comp[i].ToString(CultureInfo.InvariantCulture);
                    // CompBase supplies everything between the component tag and the value, so it
                    // must carry the variable suffix and the assignment sign.
                    queryStr = "B1.BLK.BASECRUDE1_" + CompTag[i] + CompBase + propValue;
                    result = pWrapper.ScriptExecute(SimulationID, queryStr);
                }

                // Comp, SPG and CompTag must each hold at least nComp entries in the same
                // component order.
                for (int i = 0; i < nComp; i++)
                {
                        propValue = SPG[i].ToString(CultureInfo.InvariantCulture);
                        queryStr = "B1.BLK.BASECRUDE1_" + CompTag[i] + "_SPG=" + propValue;
                        result = pWrapper.ScriptExecute(SimulationID, queryStr);
                }
            }

   
            /// <summary>
            /// Re-applies the feed and the tuning parameters from the shared fields to the open
            /// simulation SimID. It is used after RESET VARS, which would otherwise leave those
            /// inputs unset.
            /// </summary>
            private void UpdateSCD()
            {
                UpdateFeedConditions(fFeed, tot_num_cut, Wtvals, Spgvals, CompTag, CompBase, SimID);
                UpdateTuningParameters(num_row, prodNameTag, EcpTemp, SiTops, SiBottoms, EcpOffset, SimID);
            }

            /// <summary>
            /// Writes the ECP, SI top, SI bottom and ECP offset for every product row except row 0
            /// into the simulation.
            /// </summary>
            private void UpdateTuningParameters(int nProd, List<string> ProdTag, List<double> ecpTemp, List<double> siTop, List<double> siBot, List<double> ecpOffset,
                int SimulationID)
            {
                bool result = false;
                string propValue;
                string queryStr;

                for (int iProd = 0; iProd < nProd; iProd++)
                {
                    // Row 0 is the top product, which has no cut point of its own, so no tuning
                    // values are written for it.
                    if (iProd == 0)
                    {
                        continue;
                    }
                    else
                    {
                        // Cut numbers run in reverse of row order. For example, with nProd 5, row
                        // 1 maps to CUTNO4 and row 4 maps to CUTNO1.
                        int cutNo = nProd - iProd;
                        string cutNoStr = cutNo.ToString(CultureInfo.InvariantCulture);

                        propValue = ecpTemp[iProd].ToString(CultureInfo.InvariantCulture);
                        // The ECP is addressed by product tag, while the separation-index values
                        // and the offset below are addressed by cut number.
                        queryStr = "B1.BLK.T_100_SZ_" + ProdTag[iProd] + "_ECP=" + propValue;
                        result = pWrapper.ScriptExecute(SimulationID, queryStr);

                        propValue = siTop[iProd].ToString(CultureInfo.InvariantCulture);
                        queryStr = "B1.BLK.TWR_1_CUTNO" + cutNoStr + "_SITOP=" + propValue;
                        result = pWrapper.ScriptExecute(SimulationID, queryStr);

                        propValue = siBot[iProd].ToString(CultureInfo.InvariantCulture);
                        queryStr = "B1.BLK.TWR_1_CUTNO" + cutNoStr + "_SIBOT=" + propValue;
                        result = pWrapper.ScriptExecute(SimulationID, queryStr);

                        propValue = ecpOffset[iProd].ToString(CultureInfo.InvariantCulture);
                        queryStr = "B1.BLK.TWR_1_CUTNO" + cutNoStr + "_ECPOFFSET=" + propValue;
                        result = pWrapper.ScriptExecute(SimulationID, queryStr);
                    }
                }
            }

            /// <summary>
            /// Solves the tower in two passes. The first pass solves with the ECPs as given; the
            /// second fixes each cut row's flow at feed rate times yield, so the solver computes
            /// the ECPs. Both passes retry once with conservative solver settings, and results are
            /// read back into ProdFlows, ProdComposition and ProdECPs.
            /// </summary>
            private bool RunOOMFSimulation(int nProd, int nRow, string[] ProdTag, List<string> prodTag, bool HasPureProd, bool[] IsPureProd, double[] Ylds,
               double[] ProdFlows, double[] ProdECPs, int nComp, List<string> compTag, double[][] ProdComposition, int SimulationID)
            {
                bool result = false;
                string queryStr = "";
                string pimsFile = PIMSModelPath + PIMSModelName;

                // Uses the DMO solver in simulation mode with no objective, so the solve is a
                // plain square solve.
                result = pWrapper.ScriptExecute(SimulationID, "SOLVER DMO");
                result = pWrapper.ScriptExecute(SimulationID, "SET MODE = SIM");
                result = pWrapper.ScriptExecute(SimulationID, "SET OBJECTIVE = NONE");

                //--------------------------------------------------------
                //   Initial Solving
                //--------------------------------------------------------
                int solvestatus = 0;
                // solvestatus is compared with RI_CONVERGED; any other value triggers the retry
                // below.
                pWrapper.SolveMethod(SimulationID, out solvestatus);

                //---------------------Conservative settings-------------------
                if (solvestatus != (int)eSCDNaborSolveStatus.RI_CONVERGED)
                {
                    // The retry resets the variables, restores the feed and tuning inputs with
                    // UpdateSCD, raises the iteration limit, turns on creep steps of size 0.1 for
                    // 50 iterations, and then solves again.
                    queryStr = "RESET VARS";
                    result = pWrapper.ScriptExecute(SimulationID, queryStr);
                    UpdateSCD();

                    queryStr = "DMO.MaxIter = 1500";
                    result = pWrapper.ScriptExecute(SimulationID, queryStr);

                    queryStr = "DMO.CreepFlag = 1";
                    result = pWrapper.ScriptExecute(SimulationID, queryStr);

                    queryStr = "DMO.CreepIter = 50";
                    result = pWrapper.ScriptExecute(SimulationID, queryStr);

                    double creepsize = 0.1;
                    string strcreepsize = creepsize.ToString(CultureInfo.InvariantCulture);
                    queryStr = "DMO.CreepSize = " + strcreepsize;
                    result = pWrapper.ScriptExecute(SimulationID, queryStr);

                    solvestatus = 0;
                    pWrapper.SolveMethod(SimulationID, out solvestatus);
                }

                // FEMPTY is the fallback value left in place if the variable lookup does not
                // overwrite it.
                double feedrate = FEMPTY;
                result = pWrapper.GetVariableValueByName(SimulationID, "B1.BLK.FEED1_FLOW", out feedrate);
                // Product flow targets are scaled from this solved feed rate, not from fFeed
                // directly.
                double refFeedRate = feedrate;

                // Every ECP becomes a calculated variable, trading the cut temperatures as inputs
                // for the fixed flows set below.
                result = pWrapper.ScriptExecute(SimulationID, "*_ECP.SPEC = CALC");
                // Row 0 (the top product) is skipped, so its flow stays free and absorbs the
                // balance.
                for (int i = 1; i < nRow; i++)
                {
                    queryStr = "B1.BLK.T_100_SZ_" + prodTag[i] + "_FLOW.SPEC = CONST";
                    result = pWrapper.ScriptExecute(SimulationID, queryStr);

                    // For example, a feed rate of 100 and Ylds[i] = 0.25 fix that row's flow at
                    // 25.
                    double prodRates = refFeedRate * Ylds[i];
                    string strDouble = prodRates.ToString(CultureInfo.InvariantCulture);

                    queryStr = "B1.BLK.T_100_SZ_" + prodTag[i] + "_FLOW = " + strDouble;
                    result = pWrapper.ScriptExecute(SimulationID, queryStr);
                }

                {
                    // The second solve uses the same conservative retry; only its final status is
                    // kept.
                    solvestatus = 0;
                    pWrapper.SolveMethod(SimulationID, out solvestatus);
                    if (solvestatus != (int)eSCDNaborSolveStatus.RI_CONVERGED)
                    {
                        queryStr = "RESET VARS";
                        result = pWrapper.ScriptExecute(SimulationID, queryStr);
                        UpdateSCD();

                        queryStr = "DMO.MaxIter = 1500";
                        result = pWrapper.ScriptExecute(SimulationID, queryStr);

                        queryStr = "DMO.CreepFlag = 1";
                        result = pWrapper.ScriptExecute(SimulationID, queryStr);

                        queryStr = "DMO.CreepIter = 50";
                        result = pWrapper.ScriptExecute(SimulationID, queryStr);

                        double creepsize = 0.1;
                        string strcreepsize = creepsize.ToString(CultureInfo.InvariantCulture);
                        queryStr = "DMO.CreepSize = " + strcreepsize;
                        result = pWrapper.ScriptExecute(SimulationID, queryStr);

                        solvestatus = 0;
                        pWrapper.SolveMethod(SimulationID, out solvestatus);
                    }
                    // The solve outcome is exposed only through ConvergeStatus, because this
                    // method returns true regardless.
                    ConvergeStatus = solvestatus;
                }

                // ProdTag and IsPureProd index the nProd streams, while prodTag indexes the nRow
                // cut rows; the two tag sets are used separately.
                for (int iProd = 0; iProd < nProd; iProd++)
                {
                    // Pure products are read from a block-level flow variable and get no
                    // composition read, so their ProdComposition rows are left unchanged.
                    if (IsPureProd[iProd])
                    {
                        feedrate = FEMPTY;
                        queryStr = "B1.BLK." + ProdTag[iProd] + "_FLOW";
                        result = pWrapper.GetVariableValueByName(SimulationID, queryStr, out feedrate);
                        ProdFlows[iProd] = feedrate;
                        continue;
                    }
                    feedrate = FEMPTY;
                    queryStr = "B1.BLK.T_100_SZ_" + ProdTag[iProd] + "_FLOW";
                    result = pWrapper.GetVariableValueByName(SimulationID, queryStr, out feedrate);
                    ProdFlows[iProd] = feedrate;

                    // Each cut stream's composition is read per component into
                    // ProdComposition[iProd][iComp], which must be at least nComp wide.
                    for (int iComp = 0; iComp < nComp; iComp++)
                    {
                        feedrate = FEMPTY;
                        queryStr = "B1.BLK.T_100_SZ_" + ProdTag[iProd] + "_" + compTag[iComp] + "_COMP";
                        result = pWrapper.GetVariableValueByName(SimulationID, queryStr, out feedrate);
                        ProdComposition[iProd][iComp] = feedrate;
                    }
                }

                // ECPs are read for every row, including row 0.
                for (int iProd = 0; iProd < nRow; iProd++)
                {
                    queryStr = "B1.BLK.T_100_SZ_" + prodTag[iProd] + "_ECP";
                    feedrate = FEMPTY;
                    result = pWrapper.GetVariableValueByName(SimulationID, queryStr, out feedrate);
                    ProdECPs[iProd] = feedrate;
                }

                return true;
            }

            /// <summary>
            /// Turns target product yields into cut-point temperatures using the prepared cut
            /// distribution. The cuts are ordered by FBP, their weight fractions are accumulated
            /// into a curve, and that curve is evaluated at each product's cumulative yield by
            /// Simple_spline. The five work arrays are stack-allocated and sized by tot_num_cut and
            /// num_stream.
            /// </summary>
            public unsafe void CalculateECPfromYields(int num_stream, double[] ecpTemp, double[] ProdYields)
            {
                double* x = stackalloc double[tot_num_cut];
                double* y = stackalloc double[tot_num_cut];
                double* ycum = stackalloc double[tot_num_cut];
                double* yldcum = stackalloc double[num_stream];
                double* zout = stackalloc double[num_stream];
                

                double sum_yld = 0.0;

                //When calculating ECP, the pseudo FBP is used
                for (int j = 0; j < num_stream; j++)
                {
                    // yldcum holds running totals. For example, yields 0.1, 0.3 and 0.6 give 0.1,
                    // 0.4 and 1.0.
                    sum_yld += ProdYields[j];
                    yldcum[j] = sum_yld;
                }

                for (int i = 0; i < tot_num_cut; i++)
                {
                    // x is each cut's fraction of the feed, so fFeed must be nonzero. Because the
                    // list builders normalise Wtvals to total fFeed, these fractions sum to 1.
                    x[i] = Wtvals[i] / fFeed;
                    y[i] = fbpvals[i];
                }

                // An in-place exchange sort by FBP in ascending order. x is swapped together with
                // y so that each weight stays paired with its cut.
                for (int i = 0; i < tot_num_cut - 1; i++)
                {
                    for (int j = i + 1; j < tot_num_cut; j++)
                    {
                        if (y[j] < y[i])
                        {
                            double temp = y[i]; y[i] = y[j]; y[j] = temp;
                            double xtemp = x[i]; x[i] = x[j]; x[j] = xtemp;
                        }
                    }
                }

                sum_yld = 0.0;
                for (int i = 0; i < tot_num_cut; i++)
                {
                    // After sorting, ycum is the cumulative feed fraction at each FBP, ending at 1
                    // when the fractions sum to 1.
                    sum_yld += x[i];
                    ycum[i] = sum_yld;
                }

                // Passes the cumulative-fraction and FBP curve and the num_stream query points
                // yldcum to Simple_spline, which fills zout.
                PropCalculatorWrapper.Simple_spline(tot_num_cut, ycum, y, num_stream, yldcum, zout);

                for (int i = 0; i < num_stream - 1; i++)
                {
                    // The cut between row i and row i+1 sits at the cumulative yield through row
                    // i. Following the yields above, ecpTemp[1] comes from 0.1 and ecpTemp[2] from
                    // 0.4, while the final value at 1.0 is dropped and ecpTemp[0] is left
                    // unchanged.
                    ecpTemp[i + 1] = zout[i];  //skip the first prod for input ECP PIMS/DMO convention
                }
            }

            /// <summary>
            /// Rearranges the product arrays into the stream and cut-row layout the tower expects,
            /// prepares the cut lists, derives the row ECPs from the yields, runs RunOOMFWithSCD,
            /// and maps the stream results back onto the caller's product order.
            /// </summary>
            public bool RunOOMFWithSCD_Feed(SCDFeed feed, string pimsModelPath, string pimsModelName, IAfamCutCrudes CutCrudeObject,
                    int num_pureComp, int num_prod, string[] pureCompList, string[] pureCompTag,
                    string[] ProdName, string[] ProdNameTag,
                    double[] ecpTemp, double[] ecpOffset, double[] siTops, double[] siBottoms,
                    double[] ProdECPs, double[] ProdFlows, double[] ProdYields, double[][] ProdComposition, int YieldBasis, bool HasPureProd, bool[] IsPureProd,
                    ref Dictionary<string, double[]> ProdDistTemp, ref Dictionary<string, double[]> ProdDistYield, ref Dictionary<string, int> ProdDistNum,
                    bool ReportAssayProps, bool SimulationRun)
            {
                bool returnval = true;

                assayname = feed.Name();
                // A backslash is appended here, so pimsModelPath should be passed without a
                // trailing separator.
                PIMSModelPath = pimsModelPath + "\\";
                PIMSModelName = pimsModelName;
                assayID = feed.PIMSTag();
                // The feed's PIMS tag identifies the run in file and report names, with the feed
                // name as the fallback when the tag is empty.
                if (String.IsNullOrEmpty(assayID)) assayID = feed.Name();

                //--- streams: pure products, H2O, the top product OG0, then the cut products ---
                int og0Index = num_pureComp + 1;
                // For example, with num_pureComp 2 and num_prod 5: num_stream is 7, streams 0 and
                // 1 are pure products, 2 is H2O, 3 is OG0, and 4 to 6 are products 2 to 4, giving
                // num_cutrow 4.
                int num_stream = num_prod + 2;
                int num_cutrow = num_prod - num_pureComp + 1;

                string[] streamName = new string[num_stream];
                string[] streamTag = new string[num_stream];
                bool[] streamIsPure = new bool[num_stream];

                for (int i = 0; i < num_pureComp; i++)
                {
                    streamName[i] = ProdName[i];
                    streamTag[i] = ProdNameTag[i];
                    streamIsPure[i] = IsPureProd[i];
                }
                // H2O is inserted as a pure stream directly after the pure products.
                streamName[num_pureComp] = CompH2O;
                streamTag[num_pureComp] = CompH2O;
                streamIsPure[num_pureComp] = true;

                for (int i = og0Index; i < num_stream; i++)
                {
                    if (i == og0Index)
                    {
                        streamName[i] = "OG0";
                        streamTag[i] = "OG0";
                        streamIsPure[i] = false;
                    }
                    else
                    {
                        // The offset of 2 accounts for the H2O and OG0 streams inserted ahead of
                        // these products.
                        streamName[i] = ProdName[i - 2];
                        streamTag[i] = ProdNameTag[i - 2];
                        streamIsPure[i] = IsPureProd[i - 2];
                    }
                }

                //--- tuning parameters per cut row, row 0 is the top product ---
                double[] rowEcpTemp = new double[num_cutrow];
                double[] rowEcpOffset = new double[num_cutrow];
                double[] rowSiTops = new double[num_cutrow];
                double[] rowSiBottoms = new double[num_cutrow];
                double[] rowYields = new double[num_cutrow];
                double sumYield = 0.0;

                // Row i of the tuning and yield arrays takes entry i-1 of the caller's arrays; row
                // 0 is the top product.
                for (int i = 0; i < num_cutrow; i++)
                {
                    if (i == 0)
                    {
                        // The top row gets fixed values: an ECP of -200, no offset and separation
                        // indices of 0.1.
                        rowEcpTemp[i] = -200.0;
                        rowEcpOffset[i] = 0.0;
                        rowSiTops[i] = 0.1;
                        rowSiBottoms[i] = 0.1;
                    }
                    else
                    {
                        rowEcpTemp[i] = ecpTemp[i - 1];
                        rowEcpOffset[i] = ecpOffset[i - 1];
                        rowSiTops[i] = siTops[i - 1];
                        rowSiBottoms[i] = siBottoms[i - 1];
                        rowYields[i] = ProdYields[i - 1];
                        sumYield += rowYields[i];
                    }
                }
                // The top row receives whatever yield the other rows leave. For example, row
                // yields 0.3 and 0.5 leave 0.2 for row 0.
                rowYields[0] = 1.0 - sumYield;

                // This must run before CalculateECPfromYields, which reads the cut lists and the
                // tot_num_cut count that it fills.
                PrepareRealCutsForSCD(feed, num_pureComp, pureCompList, pureCompTag, YieldBasis);
                // Overwrites rows 1 onward of rowEcpTemp with temperatures derived from the
                // yields, replacing the values copied from ecpTemp above; row 0 keeps -200.
                CalculateECPfromYields(num_cutrow, rowEcpTemp, rowYields);

                double[] rowECPs = new double[num_cutrow];
                double[] streamFlows = new double[num_stream];
                double[][] streamComposition = new double[num_stream][];
                // The caller's composition width sets how many component slots are cleared below.
                int num_compOut = ProdComposition[0].Length;

                for (int i = 0; i < num_stream; i++)
                {
                    // Stream compositions are sized by the prepared cut count, not by the caller's
                    // component count.
                    streamComposition[i] = new double[tot_num_cut];
                }

                returnval = RunOOMFWithSCD(pimsModelPath, pimsModelName, num_pureComp, num_stream, pureCompList, pureCompTag,
                    streamName, streamTag, rowEcpTemp, rowEcpOffset, rowSiTops, rowSiBottoms,
                    rowECPs, streamFlows, rowYields, streamComposition, YieldBasis, HasPureProd, streamIsPure,
                    ref ProdDistTemp, ref ProdDistYield, ref ProdDistNum, SimulationRun);

                // Clearing first leaves a zero in every component slot that no cut writes, such as
                // trailing microcuts dropped during preparation.
                for (int iProd = 0; iProd < num_prod; iProd++)
                {
                    for (int iComp = 0; iComp < num_compOut; iComp++)
                    {
                        ProdComposition[iProd][iComp] = 0.0;
                    }
                }

                //--- map the streams back to the products, skipping H2O and OG0 ---
                int prodIndex = 0;
                // Walks the streams in order, skipping H2O and OG0, so prodIndex runs from 0 to
                // num_prod-1 in the caller's product order.
                for (int i = 0; i < num_stream; i++)
                {
                    if (i == num_pureComp || i == og0Index)
                    {
                        continue;
                    }

                    ProdFlows[prodIndex] = streamFlows[i];
                    // The last cut is the H2O entry appended by PrepareRealCutsForSCD, so it is
                    // left out. cut_index places each remaining cut at its feed component
                    // position.
                    for (int iCut = 0; iCut < tot_num_cut - 1; iCut++)
                    {
                        int compIndex = cut_index[iCut];
                        ProdComposition[prodIndex][compIndex] = streamComposition[i][iCut];
                    }
                    prodIndex++;
                }

                // ProdECPs receives the ECPs of rows 1 onward, shifted down by one; the top row's
                // ECP is not returned.
                for (int i = 1; i < num_cutrow; i++) ProdECPs[i - 1] = rowECPs[i];

                for (int i = 0; i < ProdFlows.Length; i++)
                {
                    // Negative, NaN or infinite flows are reported as zero.
                    if (ProdFlows[i] < 0.0 || double.IsNaN(ProdFlows[i]) || double.IsInfinity(ProdFlows[i]))
                    {
                        ProdFlows[i] = 0.0;
                    }
                }

                return returnval;
            }
            #endregion

            #region CrudeAssay

            /// <summary>
            /// Flattens the feed into the shared cut lists. The pure components come first, then
            /// the microcuts up to the last one with meaningful yield, then an H2O entry. Weights
            /// are floored at 1e-6, and the first microcut is reduced by the pure yields when it
            /// has content. The weights are finally scaled to total fFeed.
            /// </summary>
            private void PrepareRealCutsForSCD(SCDFeed feed, int num_pureComp, string[] pureCompList, string[] pureCompTag, int YieldBasis)
            {
                CompTag.Clear();
                Wtvals.Clear();
                Spgvals.Clear();
                IsPure.Clear();
                ibpvals.Clear();
                fbpvals.Clear();
                cut_index.Clear();

                tot_num_cut = 0;
                int num_cut = feed.GetMicroCutNumber();
                double[] Ys = new double[num_pureComp + num_cut + 1];

                const double ibp_microcut = -0.501989746;
                const double std_microcut = 623.4420166;
                // missing_value marks absent data from the feed, and cuts at or below
                // min_cut_yield count as empty.
                const double missing_value = -32767.0;
                const double min_cut_yield = 1.0e-6;
                const double std_to_spg = 0.00100201615670891;
                const double bp_H2O = 99.9980102539062;

                for (int i = 0; i < num_pureComp; i++)
                {
                    //-------- Initilized---------
                    CompTag.Add(pureCompTag[i]);
                    Wtvals.Add(0.0);
                    Spgvals.Add(0.0);
                    IsPure.Add(true);
                    // These placeholders are overwritten a few lines down; they only give the
                    // lists a slot at index i.
                    ibpvals.Add(missing_value);
                    fbpvals.Add(missing_value);
                    cut_index.Add(i);

                    Ys[i] = 0.0;
                    ibpvals[i] = feed.GetPureIBP(i);
                    fbpvals[i] = feed.GetPureFBP(i);

                    
                    double stdVal = feed.GetPureSTD(i);
                    // When the feed has no density for a pure component, its SPG stays 0.0.
                    if (stdVal != missing_value)
                    {
                        Spgvals[i] = stdVal * std_to_spg;
                    }
                    Wtvals[i] = feed.GetPureYield(i);
                    Ys[i] = Wtvals[i];
                    
                    tot_num_cut++;
                }

                //----------- Check if want prefracBot --------
                bool prefracBot = false;

                // Finds the highest microcut index above 0 whose yield exceeds min_cut_yield. If
                // none does, Index stays 0 and only microcut 0 is kept.
                int Index = 0;
                for(int i=(num_cut-1); i>0; i--){
                    double rCutYield = feed.GetMicroCutYield(i);
                    if (rCutYield > min_cut_yield)
                    {
                        Index = i;
                        break;
                    }
                }


                for (int i = 0; i < num_cut; i++)
                {
                    Ys[num_pureComp + i] = 0.0;
                    double rCutyield = feed.GetMicroCutYield(i);
                    Ys[num_pureComp + i] = rCutyield;

                    // The prefrac adjustment below applies only when microcut 0 has a yield above
                    // min_cut_yield.
                    if (i == 0 && rCutyield > min_cut_yield)
                    {
                        // NOTE: Only want prefracBot if microcut #0 is non zero
                        prefracBot = true;
                    }
                    // Microcuts after the last non-empty one are dropped, so tot_num_cut can be
                    // smaller than num_pureComp + num_cut + 1.
                    if (i > Index)
                    {
                        continue;
                    }


                    Wtvals.Add(rCutyield);

                    // The feed's FBP is stored in the variable named ibp, and the feed's IBP is
                    // stored in rNBP.
                    double ibp = feed.GetMicroCutFBP(i);       //**** Special attention ***
                    double rNBP = feed.GetMicroCutIBP(i);

                    if (i == 0)
                    {
                        rNBP = ibp_microcut;
                    }

                    // For example, IBP 100 and FBP 110 store 105 as the cut's lower value and 110
                    // as its FBP; microcut 0 uses ibp_microcut as its lower boundary instead of
                    // the feed's IBP.
                    ibpvals.Add((rNBP + ibp) / 2.0);
                    fbpvals.Add(ibp);

                    int INBP = (int)ibp;
                    // The tag uses the FBP truncated toward zero, so an FBP of 110.7 gives
                    // "NBP_110".
                    CompTag.Add("NBP_" + INBP.ToString());

                    IsPure.Add(false);
                    // cut_index records the cut's position in the full feed order (pure
                    // components, then all microcuts), which RunOOMFWithSCD_Feed uses to place
                    // compositions.
                    cut_index.Add(num_pureComp + i);

                    //--------------- Get Gravity --------------
                    double rGrav = feed.GetMicroCutSTD(i);
                    // Microcut 0 uses the fixed std_microcut in place of the feed's value; unlike
                    // the pure components, microcuts are not checked for missing_value.
                    if (i == 0)
                    {
                        rGrav = std_microcut;
                    }

                    //------Volume Conversaton-------------
                    Spgvals.Add(rGrav * std_to_spg);

                    tot_num_cut++;
                }
                // H2O is always appended last, with a token weight, and RunOOMFWithSCD_Feed relies
                // on this position when it skips the final cut.
                CompTag.Add(CompH2O);
                Wtvals.Add(1.0e-6);
                Spgvals.Add(sgpH2O);
                IsPure.Add(true);
                ibpvals.Add(bp_H2O);
                fbpvals.Add(bp_H2O);
                // H2O's cut_index equals its own list position, because tot_num_cut is read before
                // the increment.
                cut_index.Add(tot_num_cut);
                Ys[num_pureComp + num_cut] = 0.0;

                tot_num_cut++;

                for (int i = 0; i < tot_num_cut; i++)
                {
                    // Flooring at 1e-6 keeps every cut, including H2O and empty pure components,
                    // with a positive weight.
                    if (Wtvals[i] < 1.0e-6)
                    {
                        Wtvals[i] = 1.0e-6;
                    }
                }

                // Index num_pureComp is microcut 0. For example, pure yields 0.5 and 1.0 reduce a
                // microcut-0 weight of 3.0 to 1.5, never below 1e-6.
                if (prefracBot)
                {
                    double TotalYield = 0.0;
                    for (int i = 0; i < num_pureComp; i++)
                    {
                        TotalYield += Wtvals[i];
                    }

                    Wtvals[num_pureComp] = Math.Max(Wtvals[num_pureComp] - TotalYield, 1.0e-6);
                }

                double sum = 0.0;

                for (int i = 0; i < tot_num_cut; i++)
                {
                    sum += Wtvals[i];
                }
                for (int i = 0; i < tot_num_cut; i++)
                {
                    // Scales the weights to total fFeed. For example, weights 2, 3 and 5 with
                    // fFeed 100 become 20, 30 and 50.
                    Wtvals[i] = Wtvals[i] / sum * fFeed;
                }
            }

            /// <summary>
            /// Fills the shared cut lists directly from caller-supplied component arrays, with no
            /// H2O entry and no microcut handling. Every entry is marked pure and keeps its own
            /// position as its cut_index.
            /// </summary>
            public void PrepareRealCutsForSCDCalibration(int num_comps, string[] CompsTag, double[] CompYield, double[] CompSTD, double[] CompIBP, double[] CompFBP)
            {
                const double missing_value = -32767.0;

                CompTag.Clear();
                Wtvals.Clear();
                Spgvals.Clear();
                IsPure.Clear();
                ibpvals.Clear();
                fbpvals.Clear();
                cut_index.Clear();

                // All input arrays must hold at least num_comps entries.
                tot_num_cut = num_comps;

                for (int i = 0; i < tot_num_cut; i++)
                {
                    CompTag.Add(CompsTag[i]);
                    IsPure.Add(true);
                    cut_index.Add(i);
                    ibpvals.Add(CompIBP[i]);
                    fbpvals.Add(CompFBP[i]);

                    //------ density kg/m3 -> specific gravity ------
                    double stdVal = CompSTD[i];
                    // Missing densities give an SPG of 0.0; other values are scaled by 0.001, for
                    // example 850 becomes 0.85.
                    Spgvals.Add(stdVal != missing_value ? stdVal * 0.001 : 0.0);

                    // Yields below 1e-6 are raised to 1e-6 so the normalisation below cannot
                    // divide by a zero sum.
                    Wtvals.Add(CompYield[i] < 1.0e-6 ? 1.0e-6 : CompYield[i]);
                }

                double sum = 0.0;
                for (int i = 0; i < tot_num_cut; i++)
                {
                    sum += Wtvals[i];
                }
                for (int i = 0; i < tot_num_cut; i++)
                {
                    // As in PrepareRealCutsForSCD, the weights are rescaled to total fFeed.
                    Wtvals[i] = Wtvals[i] / sum * fFeed;
                }
            }

            #endregion CrudeAssay

        }
    }
}
