/*
 * Fills each calibration tower's result containers (cut codes, tuned parameters, weighted table
 * rows and plot curves), either from calibration arrays for one tower or with fixed position-based
 * values for every tower in a crude's calibration list. It also reads each cut's distillation
 * points from a properties table into caller-supplied arrays, and turns a distillation curve into
 * compositions by copying lists into stack buffers for a native routine chosen by curve type. A
 * tower run is handed to SCDTower, and viscosity coefficients come from a fixed pair for light
 * cuts or from a two-point fit for heavier ones. The result dictionaries and lists live on the
 * tower objects and are changed in place, keyed by product name or weight-factor key.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {

        #region OOMF

        #region OOMF methods


        #endregion

        /// <summary>
        /// Writes one tower's calibration arrays into its result object and returns false on the
        /// first length mismatch. Earlier writes are not undone, so a false result can leave cut
        /// codes, tuned parameters or yield rows already updated. ProdName, ecpTemp, siTops and
        /// siBottoms must be the same length, and ProdYields must match CalcProdYields.
        /// </summary>
        private bool SetSCDCalibrationResults(IAfamCutCrudes CutCrudeObject, IAfamCutCrudesSCDCalibTower tower, string[] ProdName, double[] ecpTemp, double[] ecpOffset, double[] siTops, double[] siBottoms, double[] CalcProdYields, double[][] CalcProdDistTemp, double[] ProdYields, double[][] ProdDistTemp)
        {
            // Both objects come from the tower passed in; the configuration may be null, and then
            // no table rows are written.
            IAfamCutCrudesSCDCalibResults BelreNoSCDCalibrationResults = tower.TowerCalibResults;
            IAfamCutCrudesSCDCalibConfg BelreNoSCDCalibGuiConfiguration = tower.TowerCalibConfiguration;
            // For any tower other than the first, index 0 of every product array is skipped, and
            // the yield rows read at j + start.
            int start = 0;
            if (!tower.IsFirstTower)
                start = 1;
            //Populate cut codes
            for (int k = start; k < ProdName.Count(); k++)
            {
                // A code already present is not added again, so the list holds each code once, in
                // order of first appearance.
                if (!BelreNoSCDCalibrationResults.PIMSCutCodes.Contains(ProdName[k]))
                    BelreNoSCDCalibrationResults.PIMSCutCodes.Add(ProdName[k]);
            }

            //Populate CalcRunResult dictionary with tunedparameters
            if (ecpTemp.Count() != siTops.Count() || ecpTemp.Count() != siBottoms.Count())
                return false;
            if (ecpTemp.Count() != ProdName.Count())
                return false;

            // Each tuned row is laid out as [ecpTemp, siTops, siBottoms] for one product. An
            // existing key is overwritten, so a rerun replaces the old row.
            for (int j = start; j < ecpTemp.Count(); j++)
            {
                var tempRow = new double[] { ecpTemp[j], siTops[j], siBottoms[j] };
                if (!BelreNoSCDCalibrationResults.TunedParam.ContainsKey(ProdName[j]))
                    BelreNoSCDCalibrationResults.TunedParam.Add(ProdName[j], tempRow);
                else
                    BelreNoSCDCalibrationResults.TunedParam[ProdName[j]] = tempRow;
            }

            //Populate CalcRunResult dictionary with table results
            int size = ProdYields.Count();
            // The check runs only after the cut codes and tuned parameters have been written.
            if (ProdYields.Count() != CalcProdYields.Count())
                return false;

            // Counts the weight-factor keys containing "Yield". The later check needs
            // ProdYields.Count() to equal this count plus start; for example, start 1 with two
            // yield keys needs three yields.
            int actual_length = 0;
            // Keys are read by enumeration position. Position j maps to product index j + start,
            // so the weight factors must be ordered like the products. j also advances on keys
            // that do not contain "Yield".
            for (int j = 0; BelreNoSCDCalibGuiConfiguration != null && j < BelreNoSCDCalibGuiConfiguration.WeightFactors.Count(); j++)
            {
                var tempRow = new double[3];
                string key = BelreNoSCDCalibGuiConfiguration.WeightFactors.ElementAt(j).Key;
                double oriVal = BelreNoSCDCalibGuiConfiguration.WeightFactors.ElementAt(j).Value;
                if (key.Contains("Yield"))
                {
                    // The row is laid out as [measured yield, weight factor, calculated yield],
                    // the same layout the distillation rows use below.
                    tempRow[0] = ProdYields[j + start];
                    tempRow[1] = oriVal;
                    tempRow[2] = CalcProdYields[j + start];
                    actual_length += 1;

                    if (!BelreNoSCDCalibrationResults.TableResults.ContainsKey(key))
                        BelreNoSCDCalibrationResults.TableResults.Add(key, tempRow);
                    else
                        BelreNoSCDCalibrationResults.TableResults[key] = tempRow;
                }
            }

            //size should equal to actual length
            if (size != actual_length + start)
                return false;

            for (int j = start; j < ProdName.Count(); j++)
            {
                // Only products with exactly nine measured points get table rows, and
                // CalcProdDistTemp[j] is then read at the same nine positions.
                if (ProdDistTemp[j] == null || ProdDistTemp[j].Count() != 9)
                    continue;

                string propName = string.Empty;
                for (int i = 0; i < 9; i++)
                {
                    var oriVal = ProdDistTemp[j][i];
                    var calVal = CalcProdDistTemp[j][i];

                    // The point index picks the suffix in order: 0 gives ":T1", 4 gives ":T50" and
                    // 8 gives ":T99".
                    if (i == 0)
                        propName = ":T1";
                    else if (i == 1)
                        propName = ":T5";
                    else if (i == 2)
                        propName = ":T10";
                    else if (i == 3)
                        propName = ":T30";
                    else if (i == 4)
                        propName = ":T50";
                    else if (i == 5)
                        propName = ":T70";
                    else if (i == 6)
                        propName = ":T90";
                    else if (i == 7)
                        propName = ":T95";
                    else if (i == 8)
                        propName = ":T99";

                    // For example, product "X" at point index 4 builds the key "X:T50".
                    var key = ProdName[j] + propName;

                    // A point becomes a row only when that exact key has a weight factor. The
                    // weight factor goes in the middle slot, between the measured and calculated
                    // values.
                    if (BelreNoSCDCalibGuiConfiguration != null && BelreNoSCDCalibGuiConfiguration.WeightFactors.ContainsKey(key))
                    {
                        double weightfactor = BelreNoSCDCalibGuiConfiguration.WeightFactors[key];
                        double[] tempRow = new double[] { oriVal, weightfactor, calVal };

                        if (!BelreNoSCDCalibrationResults.TableResults.ContainsKey(key))
                            BelreNoSCDCalibrationResults.TableResults.Add(key, tempRow);
                        else
                            BelreNoSCDCalibrationResults.TableResults[key] = tempRow;
                    }
                }
            }

            //Populate CalcRunResult dictionary with plot results, pass only if all the distillation data is given
            for (int j = start; j < ProdName.Count(); j++)
            {
                // Each plot entry holds three parallel nine-value arrays: the percents, the
                // measured temperatures and the calculated temperatures.
                List<double[]> plotLine = new List<double[]>();
                if (ProdDistTemp[j] == null || ProdDistTemp[j].Count() != 9)
                    continue;

                // These percents line up with the T1 to T99 labels, except that the last one is
                // 99.9.
                double[] tempPercent = new double[] { 1.0, 5.0, 10.0, 30.0, 50.0, 70.0, 90.0, 95.0, 99.9 };
                double[] tempOriTemp = new double[9];
                double[] tempCalTemp = new double[9];

                for (int i = 0; i < 9; i++)
                {
                    tempOriTemp[i] = ProdDistTemp[j][i];
                    tempCalTemp[i] = CalcProdDistTemp[j][i];
                }

                plotLine.Add(tempPercent);
                plotLine.Add(tempOriTemp);
                plotLine.Add(tempCalTemp);
                if (!BelreNoSCDCalibrationResults.PlotResults.ContainsKey(ProdName[j]))
                    BelreNoSCDCalibrationResults.PlotResults.Add(ProdName[j], plotLine);
                else
                    BelreNoSCDCalibrationResults.PlotResults[ProdName[j]] = plotLine;
            }

            return true;
        }

        /// <summary>
        /// Fills every tower that has a results object with values computed from loop positions
        /// rather than from a calculation. Unlike SetSCDCalibrationResults, it only adds keys that
        /// are missing and never overwrites. It returns false only when the crude has no SCDCalib
        /// list.
        /// </summary>
        private bool HardCodeSCDCalibrationResults(IAfamCutCrudes CutCrudeObject)
        {
            IAfamCutCrudesSCDCalibTowerList BelreNoSCDCalibration = CutCrudeObject.SCDCalib;

            if (BelreNoSCDCalibration == null)
                return false;

            for (int i = 0; i < BelreNoSCDCalibration.Towers.Count(); i++)
            {
                string towerName = BelreNoSCDCalibration.Towers.ElementAt(i).Key;
                IAfamCutCrudesSCDCalibTower tower = BelreNoSCDCalibration.Towers.ElementAt(i).Value;
                // Towers that are null or have no results object are skipped. TowerConfiguration
                // and TowerCalibConfiguration are then used without a null check, so both must be
                // set.
                if (tower == null || tower.TowerCalibResults == null)
                    continue;
                IAfamCutCrudesSCDCalibResults BelreNoSCDCalibrationResults = tower.TowerCalibResults;
                IAfamCutCrudesSCDCalibTowerConfg BelreNoSCDCalibTowerConfigGui = tower.TowerConfiguration;
                IAfamCutCrudesSCDCalibConfg BelreNoSCDCalibGuiConfiguration = tower.TowerCalibConfiguration;

                //Populate cut codes
                for (int t = 0; t < BelreNoSCDCalibTowerConfigGui.PIMSCutCodes.Count(); t++)
                {
                    if (!BelreNoSCDCalibrationResults.PIMSCutCodes.Contains(BelreNoSCDCalibTowerConfigGui.PIMSCutCodes[t]))
                        BelreNoSCDCalibrationResults.PIMSCutCodes.Add(BelreNoSCDCalibTowerConfigGui.PIMSCutCodes[t]);
                }
                //Populate CalcRunResult dictionary with tunedparameters
                for (int j = 0; j < BelreNoSCDCalibTowerConfigGui.PIMSCutCodes.Count(); j++)
                {
                    // Position j gives [100(j+1), j+1, 2(j+1)]; for example, j = 2 gives [300, 3,
                    // 6].
                    double[] tempRow = new double[] { (j + 1) * 100, j + 1, (j + 1) * 2 };
                    if (!BelreNoSCDCalibrationResults.TunedParam.ContainsKey(BelreNoSCDCalibTowerConfigGui.PIMSCutCodes[j]))
                        BelreNoSCDCalibrationResults.TunedParam.Add(BelreNoSCDCalibTowerConfigGui.PIMSCutCodes[j], tempRow);
                }

                //Populate CalcRunResult dictionary with table results
                for (int j = 0; j < BelreNoSCDCalibGuiConfiguration.WeightFactors.Count(); j++)
                {
                    double[] tempRow = new double[3];

                    string key = BelreNoSCDCalibGuiConfiguration.WeightFactors.ElementAt(j).Key;
                    double oriVal = BelreNoSCDCalibGuiConfiguration.WeightFactors.ElementAt(j).Value;

                    // The measured and calculated slots scale with position, while the middle slot
                    // keeps the configured weight factor; for example, j = 1 gives [200, weight,
                    // 400].
                    tempRow[0] = (j + 1) * 100;
                    tempRow[1] = oriVal;
                    tempRow[2] = (j + 1) * 200;

                    if (!BelreNoSCDCalibrationResults.TableResults.ContainsKey(key))
                        BelreNoSCDCalibrationResults.TableResults.Add(key, tempRow);
                }

                //Populate CalcRunResult dictionary with plot results
                for (int j = 0; j < BelreNoSCDCalibTowerConfigGui.PIMSCutCodes.Count(); j++)
                {
                    List<double[]> plotLine = new List<double[]>();

                    double[] tempPercent = new double[] { 1.0, 5.0, 10.0, 30.0, 50.0, 70.0, 90.0, 95.0, 99.9 };
                    // Every cut code gets these same two fixed curves against the shared percent
                    // array.
                    double[] tempOriTemp = new double[] { 125, 167, 188, 225, 251, 279, 311, 321, 332 };
                    double[] tempCalTemp = new double[] { 129, 171, 185, 221, 245, 273, 307, 320, 335 };

                    plotLine.Add(tempPercent);
                    plotLine.Add(tempOriTemp);
                    plotLine.Add(tempCalTemp);

                    if (!BelreNoSCDCalibrationResults.PlotResults.ContainsKey(BelreNoSCDCalibTowerConfigGui.PIMSCutCodes[j]))
                        BelreNoSCDCalibrationResults.PlotResults.Add(BelreNoSCDCalibTowerConfigGui.PIMSCutCodes[j], plotLine);
                }
            }

            return true;
        }

        #endregion OOMF

        /// <summary>
        /// Gets the distillation data for fitting.
        /// </summary>
        /// <param name="table">IAfamPropertiesForCutsTable table</param>
        /// <param name="CutsCurveTypes">Output curve type</param>
        /// <param name="CutsMethods">Output curve method</param>
        /// <param name="CutsDistTempData">Output cut's distillation temperature data</param>
        /// <param name="CutsDistYieldData">Output cut's distillation yield data</param>
        /// <returns></returns>
        public List<IAfamCutDescription> GetDistillationDataForTable(IAfamPropertiesForCutsTable table, List<string> CutsCurveTypes,
            List<string> CutsMethods, double[][] CutsDistTempData, double[][] CutsDistYieldData)
        {
            // Fills one slot of the jagged arrays per cut, in table order, and appends one curve
            // type and one mass/volume label per cut. The caller must size both arrays to at least
            // the number of cuts. The method returns null if the table is null, if any cut has no
            // distillation property, or if an exception occurs; lists and slots already filled
            // stay filled.
            var afamCutDescriptions = new List<IAfamCutDescription>();
            int count = 0;
            //load distillation in SI 
            var assayPropTable = table;
            if (assayPropTable == null)
                return null;
            try
            {
                foreach (var cutDescription in assayPropTable.Cuts.Cuts)
                {
                    var cutName = cutDescription.Name;
                    // After the loop these hold the method and the basis of the last distillation
                    // property seen for the cut.
                    var curveType = "";
                    var distAsMass = "";
                    afamCutDescriptions.Add(cutDescription);
                    int distTempDataPoint = 0;
                    int distCount = 0;

                    // The first pass only counts "Distillation" properties, so both arrays can be
                    // sized before the second pass fills them.
                    foreach (var property in assayPropTable.ValuesForCut(cutDescription))
                    {
                        if (property.Key.Property.Name.Contains("Distillation"))
                            distCount++;
                    }
                    // A cut with no distillation property ends the whole call with null, not just
                    // that cut.
                    if (distCount < 1) //should not dimension zero tempArr
                        return null;

                    CutsDistTempData[count] = new double[distCount];
                    CutsDistYieldData[count] = new double[distCount];

                    foreach (var property in assayPropTable.ValuesForCut(cutDescription))
                    {
                        if (!property.Key.Property.Name.Contains("Distillation"))
                            continue;

                        // The basis is "By mass" when the key description contains "Mass";
                        // anything else counts as "By volume".
                        distAsMass = property.Key.Description.Contains("Mass") ? "By mass" : "By volume";
                        curveType = property.Key.Method;
                        // An empty value still takes a temperature slot, so point positions stay
                        // aligned. The yield slot keeps the array's default of 0.
                        if (property.Value.VType == AfamValueType.Empty) //but still need to add an empty value to temperature
                        {
                            CutsDistTempData[count][distTempDataPoint] = FEMPTY;
                            distTempDataPoint++;
                        }
                        else
                        {
                            CutsDistTempData[count][distTempDataPoint] = property.Value.ValueSI;
                            double yieldValue = FEMPTY;
                            // When the parameter's VType is 0, FEMPTY divided by 100 is stored
                            // instead of a yield.
                            if (property.Key.Parameter.VType != 0)
                                yieldValue = property.Key.Parameter.ValueInCurrentUnits;
                            // Yields are stored as fractions; a parameter value of 50 becomes 0.5.
                            CutsDistYieldData[count][distTempDataPoint] = yieldValue / 100;
                            distTempDataPoint++;
                        }
                    }
                    CutsCurveTypes.Add(curveType);
                    CutsMethods.Add(distAsMass);
                    count++;
                }
            }
            catch (Exception) { return null; }

            return afamCutDescriptions;
        }

        /// <summary>
        /// Interfaces with the C code to get composition from distillation data
        /// </summary>
        /// <param name="DistYield">The distillation yields.</param>
        /// <param name="DistTemp">The distillation temperatures.</param>
        /// <param name="granularTemp">The cut temperatures to evaluate at.</param>
        /// <param name="granularYield">Data to contain the calculated composition.</param>
        /// <param name="DistType">The distillation type.</param>
        private static unsafe void GetGranularDataForDistillation(List<double> DistYield, List<double> DistTemp, List<double> granularTemp, List<double> granularYield, string DistType)
        {
            // Returns without adding anything if any input list is empty, so granularYield is left
            // unchanged.
            if (DistTemp.Count() == 0 || DistYield.Count() == 0 || granularTemp.Count() == 0)
                return;

            // Every buffer is on the stack and sized by its list count, so list size directly sets
            // stack use.
            double* comp = stackalloc double[granularTemp.Count()];
            double* told = stackalloc double[DistTemp.Count()];
            for (int i = 0; i < DistTemp.Count(); i++)
                told[i] = DistTemp[i];

            double* yield = stackalloc double[DistYield.Count()];
            for (int i = 0; i < DistYield.Count(); i++)
                yield[i] = DistYield[i];

            double* nold = stackalloc double[granularTemp.Count()];
            for (int i = 0; i < granularTemp.Count(); i++)
                nold[i] = granularTemp[i];

            // The point count passed on comes from DistYield, while the temperature buffer is
            // sized from DistTemp, so the two lists are expected to be the same length.
            var actualLength = DistYield.Count();
            var smoothResultlength = granularTemp.Count();

            // The curve type picks the native routine, and any unrecognised type uses the TBP
            // routine. The TBP routine takes temperatures before yields and no leading count,
            // unlike the other three.
            if (DistType == "TBP")
                Blend_GetCompFromTBP(told, yield, actualLength, nold, comp, smoothResultlength);
            else if (DistType == "D86")
                Blend_GetD86CompOption(actualLength, yield, told, nold, comp, smoothResultlength);
            else if (DistType == "D2887")
                Blend_GetD2887Comp(actualLength, yield, told, nold, comp, smoothResultlength);
            else if (DistType == "D1160")
                Blend_GetD1160Comp(actualLength, yield, told, nold, comp, smoothResultlength);
            else
                Blend_GetCompFromTBP(told, yield, actualLength, nold, comp, smoothResultlength);

            // Results are appended, not replaced, so a reused granularYield keeps its earlier
            // entries.
            for (int i = 0; i < smoothResultlength; i++)
                granularYield.Add(comp[i]);
        }

        /// <summary>
        /// Runs the SCD tower calculation for the given feed and products.
        /// </summary>
        /// <param name="assay">The assay on which to run the calculation.</param>
        /// <returns>Flag indicating success or failure.</returns>
        //PIMS CALCULATOR
        public bool RunOOMFWithSCD_Wrapper(
            IAfamAssay assay,
            string FeedName,
            double[] FeedMC,
            string pimsModelPath,
            string pimsModelName,
            IAfamCutCrudes CutCrudeObject,
            int num_pureComp,
            int num_prod,
            string[] pureCompList,
            string[] pureCompTag,
            string[] ProdName,
            string[] ProdNameTag,
            double[] ecpTemp,
            double[] ecpOffset,
            double[] siTops,
            double[] siBottoms,
            double[] PureCompYields,
            double[] ProdECPs,
            double[] ProdFlows,
            double[] ProdYields,
            double[][] ProdComposition,
            int YieldBasis,
            bool HasPureProd,
            bool[] IsPureProd,
            ref Dictionary<string, double[]> ProdDistTemp,
            ref Dictionary<string, double[]> ProdDistYield,
            ref Dictionary<string, int> ProdDistNum)
        {
            // isZeroFlow is passed to the tower as true on every call.
            bool success = true;
            bool isZeroFlow = true;

            // The tower is built on the shared component table and does all the work. Its success
            // flag is returned unchanged, and the three ref dictionaries carry its distillation
            // output back to the caller.
            SCDTower tower1 = new SCDTower(_compTable);
            success = tower1.RunSCDSCDTower(assay, FeedName, FeedMC, pimsModelPath, pimsModelName, CutCrudeObject,
            num_pureComp,
            num_prod,
            pureCompList,
            pureCompTag,
            ProdName,
            ProdNameTag,
            ecpTemp,
            ecpOffset,
            siTops,
            siBottoms,
            PureCompYields,
            ProdECPs,
            ProdFlows,
            ProdYields,
            ProdComposition,
            YieldBasis,
            HasPureProd,
            IsPureProd,
            ref ProdDistTemp,
            ref ProdDistYield,
            ref ProdDistNum,
            isZeroFlow);

            return success;
        }

        /// <summary>
        /// populates a viscosity based on a quadratic fit.
        /// </summary>
        /// <param name="stdliqden">St. Liquid Density</param>
        /// <param name="cbt">The C.B.T.</param>
        /// <param name="mw">The molecular weight.</param>
        /// <param name="tc">The TC.</param>
        /// <param name="pc">The PC.</param>
        /// <param name="vc">The VC. (N.B.  This is cubic meters per kilomole)</param>
        /// <param name="vchar">The characteristic volume.</param>
        /// <param name="wsrk">The Wilson parameter.</param>
        /// <param name="theta_a">The A coefficient.</param>
        /// <param name="theta_b">The B coefficient.</param>
        private unsafe void PopulateViscosity(double stdliqden, double cbt, double mw,
                                                          double tc, double pc, double vc, double vchar,
                                                          double wsrk, double accentricity, float* theta_a, float* theta_b)
        {
            // Both coefficients start as FEMPTY cast to float and are written through the pointers
            // only after the try block.
            float a = (float)FEMPTY;
            float b = (float)FEMPTY;
            try
            {
                // Cuts with a cbt below 300 skip the fit and get this fixed coefficient pair.
                if (cbt < 300)
                {
                    //light cuts use fixed coefficients
                    a = (float)(0.1078);
                    b = (float)(-0.1452);
                }
                else
                {
                    // Heavier cuts fit a and b to two viscosity points. PC_Blend_TwuVisc fills the
                    // values paired with these two temperatures, and PC_fitvisc writes a and b
                    // through their addresses.
                    double* temps = stackalloc double[2];
                    temps[0] = 311.75;
                    temps[1] = 371.75;
                    double* viscs = stackalloc double[2];

                    double tempKin100 = FEMPTY;
                    double tempKin210 = FEMPTY;

                    PC_Blend_TwuVisc(stdliqden, cbt, ref tempKin100, ref tempKin210);
                    viscs[0] = tempKin100;
                    viscs[1] = tempKin210;

                    PC_fitvisc(2, 0, 101.35, mw, tc, pc, vc, 2, temps, viscs, vchar, wsrk, &a, &b, accentricity);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            *theta_a = a;
            *theta_b = b;
        }

        /// <summary>
        /// Populates the viscosity of the microcuts based on a quadratic fit.
        /// </summary>
        /// <param name="assay">The assay.</param>
        /// <param name="DoCharacterize">if set to <c>true</c> [do characterize].</param>
        private unsafe void PopulateViscosity(IAfamAssay assay, bool DoCharacterize)
        {
            // The three steps run in this order on the same assay. DoCharacterize is not read.
            PopulateCharacteristicVolume(assay);
            PopulateViscosityDirectFit(assay);
            PopulateViscosityAnchors(assay);
        }
    }
}
