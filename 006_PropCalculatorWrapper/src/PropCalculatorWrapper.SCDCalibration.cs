/*
 * Estimates cut molecular weight and boiling point, and runs a per-tower SCD calibration over the
 * towers of a cut-crudes object. GetCutMolecularWeight returns a stored molecular weight when one
 * is present and wanted; otherwise it estimates one from the mid boiling point and density and
 * writes it back into the table. RunSCDCalibration handles every tower not flagged first before
 * the first tower. Each of those towers stores a feed distillation curve and total flow taken from
 * its assay, and the first tower then copies these into the matching cuts of its heavy stream
 * input. For each tower it then builds assay and cut arrays plus target and weight arrays, runs an
 * SCDTower calibration, and passes the arrays to SetSCDCalibrationResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : Infrastructure.IAfamCalculateAssay
    {
        /// <summary>
        /// Returns the cut's molecular weight, either read from the table or estimated. When
        /// estimation is not forced, a non-empty table value is used as is. Otherwise the value is
        /// computed from the cut's mid boiling point and the given density, and is written into the
        /// table at (cut, moleWeightInst), replacing whatever was stored there.
        /// </summary>
        public double GetCutMolecularWeight(Infrastructure.IAfamPropertiesForCutsTable table, Infrastructure.IAfamCutDescription cut, Infrastructure.IAfamPropertyInstance moleWeightInst, bool estimateMoleWeight, double density, double assayIBP, double assayFBP)
        {
            // FEMPTY marks "no value yet". The test below therefore also catches a table entry
            // whose stored value equals FEMPTY, and that entry is re-estimated too.
            double estimateMW = FEMPTY;
            if (!estimateMoleWeight)
            {
                Infrastructure.IAfamPropertyValue tableMoleWeight = table[cut, moleWeightInst];
                if ((tableMoleWeight != null) && (tableMoleWeight.VType != Infrastructure.AfamValueType.avtEmpty))
                {
                    estimateMW = tableMoleWeight.ValueSI;
                }
            }
            if (estimateMW == FEMPTY)
            {
                int method = 0;
                // Estimation method 0 is the default, and only the exact name "RefSYS_Twu" selects
                // method 1. A null instance or an empty method name keeps method 0.
                if (moleWeightInst != null && !string.IsNullOrEmpty(moleWeightInst.Property.EstimationMethod))
                {
                    if (moleWeightInst.Property.EstimationMethod == "RefSYS_Twu") method = 1;
                }
                // The mid boiling point has 273.15 added inside EstimateCutMolecularWeight before
                // PC_mw is called, so the temperature it gets is shifted by that offset.
                double midTemp = EstimateMidBoilingPoint(cut, assayIBP, assayFBP);
                estimateMW = EstimateCutMolecularWeight(cut, midTemp, density, method);
                // CreateAt supplies the table slot for this cut and property, and the estimate is
                // stored there. A later call with estimation not forced then finds this value
                // instead of estimating again.
                Infrastructure.IAfamPropertyValue estimatedMolecularWeight = table.CreateAt(cut, moleWeightInst);
                estimatedMolecularWeight.SetValueSI(estimateMW, false);
            }
            return estimateMW;
        }

        /// <summary>
        /// Returns PC_sg_lee_kesler evaluated at the mid temperature plus 273.15. Only midTemp
        /// affects the result.
        /// </summary>
        public double EstimateCutDensity(Infrastructure.IAfamCutDescription cut, double midTemp)
        {
            return PC_sg_lee_kesler(midTemp + 273.15);
        }

        /// <summary>
        /// Averages the cut's lower and upper temperatures. An end equal to the class's IBP or FBP
        /// value, within 0.1, is replaced by the assay's own IBP or FBP. For example, a lower bound
        /// at the IBP value with assayIBP 30 and an upper bound of 150 gives (30 + 150) / 2 = 90.
        /// </summary>
        public double EstimateMidBoilingPoint(Infrastructure.IAfamCutDescription cut, double assayIBP, double assayFBP)
        {
            const double epsilon = 0.1;
            double Low = (Math.Abs(cut.LowerTemperature.ValueSI - IBP) > epsilon) ? cut.LowerTemperature.ValueSI : assayIBP;
            double High = (Math.Abs(cut.UpperTemperature.ValueSI - FBP) > epsilon) ? cut.UpperTemperature.ValueSI : assayFBP;
            return 0.5 * (Low + High);
        }

        /// <summary>
        /// Passes midTemp plus 273.15, the density and the method number straight to PC_mw.
        /// </summary>
        public double EstimateCutMolecularWeight(Infrastructure.IAfamCutDescription cut, double midTemp, double density, int MWmethod)
        {
            return PC_mw(midTemp + 273.15, density, MWmethod);
        }

        /// <summary>
        /// Calibrates each tower of CutCrudeObject.SCDCalib. It returns 0 when every tower
        /// calibrates, and 1 when a tower is skipped for a cut-count mismatch or the calculator
        /// reports failure; the loop goes on to the next tower in both cases. It returns -1 at once
        /// when the configured cut names do not match the expected count, and -2 at once when no
        /// feed assay can be built. Assays created for the towers are removed from theCase again.
        /// </summary>
        public int RunSCDCalibration(Infrastructure.IAfamCase theCase, Infrastructure.IAfamCutCrudes CutCrudeObject, string PIMSModelPath, string PIMSModelName)
        {
            int res = 0;
            Infrastructure.IAfamCase theNaphthaCase = theCase;

            // nSeqOrder holds the processing order. Towers not flagged first fill the front slots
            // in their dictionary order, and a tower flagged first is written to the last slot.
            // With three towers where index 1 is first, the order is 0, 2, 1.
            int nNumTowers = CutCrudeObject.SCDCalib.Towers.Count();
            int[] nSeqOrder = new int[nNumTowers];
            int nFTowerCount = 0;
            for (int i = 0; i < nNumTowers; i++)
            {
                var tempTower = CutCrudeObject.SCDCalib.Towers.ElementAt(i).Value;
                if (tempTower.IsFirstTower)
                {
                    nSeqOrder[nNumTowers - 1] = i;
                }
                else
                {
                    nSeqOrder[nFTowerCount] = i;
                    nFTowerCount += 1;
                }
            }
            // The tower in the last processing slot, the first tower, supplies the property list
            // that decides mass or volume flow basis and which distillation points each other
            // tower collects.
            var FractionatorTower = CutCrudeObject.SCDCalib.Towers.ElementAt(nSeqOrder.Last()).Value;

            for (int j = 0; j < nNumTowers; j++)
            {
                int nTOwerCount = nSeqOrder[j];
                var tempTower = CutCrudeObject.SCDCalib.Towers.ElementAt(nTOwerCount).Value;
                bool isFirst = tempTower.IsFirstTower;
                Infrastructure.IAfamCutCrudesSCDCalibTowerConfg TowerConfigData = tempTower.TowerConfiguration;
                var TowerInputData = tempTower.TowerInput;
                var TowerCalibConfig = tempTower.TowerCalibConfiguration;

                // The first tower runs last, so by now every other tower has set FeedStreamName,
                // FeedStreamFlow and FeedStreamDist. These are copied into the heavy stream cut
                // whose name equals that feed stream name.
                if (isFirst)
                {
                    Infrastructure.IAfamPropertiesForCutsTable Curcase = TowerInputData.HeavyStreamInput;
                    Infrastructure.IAfamPropertyInstanceList props = Curcase.Properties;
                    for (int k = 0; k < nNumTowers; k ++)
                    {
                        Infrastructure.IAfamCutCrudesSCDCalibTower tempTower1 = CutCrudeObject.SCDCalib.Towers.ElementAt(k).Value;
                        if (tempTower1.IsFirstTower) continue;

                        string feedStreamTag = tempTower1.FeedStreamName;
                        for (int n = 0; n < Curcase.Cuts.Cuts.Count(); n++)
                        {
                            Infrastructure.IAfamCutDescription curCut = Curcase.Cuts.Cuts.ElementAt(n);
                            if (curCut.Name.Equals(feedStreamTag))
                            {
                                foreach (Infrastructure.IAfamPropertyInstance curInst in props.PropertyInstances)
                                {
                                    // Any property whose name contains "Flow" receives the feed
                                    // flow. An existing non-empty value that is not FEMPTY is
                                    // kept, and a missing entry is created.
                                    if (curInst.Property.Name.Contains("Flow"))
                                    {
                                        if ((Curcase[curCut, curInst] != null) && (Curcase[curCut, curInst].VType != Infrastructure.AfamValueType.avtEmpty))
                                        {
                                            double value = Curcase[curCut, curInst].ValueSI;
                                            if (value != FEMPTY) continue;
                                            Curcase[curCut, curInst].SetValueSI(tempTower1.FeedStreamFlow, false);
                                        }
                                        else
                                        {
                                            Infrastructure.IAfamPropertyValue TempCurValue = Curcase.CreateAt(curCut, curInst);
                                            TempCurValue.SetValueSI(tempTower1.FeedStreamFlow, false);
                                        }                                        
                                    }
                                    if (curInst.Property.Name.Contains("Distillation"))
                                    {
                                        // The distillation parameter is the key into
                                        // FeedStreamDist. Points the other tower did not record
                                        // are left unchanged.
                                        double yieldfrac = curInst.Parameter.ValueSI;
                                        if (!tempTower1.FeedStreamDist.ContainsKey(yieldfrac)) continue;
                                        double temValue = tempTower1.FeedStreamDist[yieldfrac];
                                        if ((Curcase[curCut, curInst] != null) && (Curcase[curCut, curInst].VType != Infrastructure.AfamValueType.avtEmpty))
                                        {
                                            double value = Curcase[curCut, curInst].ValueSI;
                                            if (value != FEMPTY) continue;
                                            Curcase[curCut, curInst].SetValueSI(temValue, false);
                                        }
                                        else
                                        {
                                            Infrastructure.IAfamPropertyValue TempCurValue = Curcase.CreateAt(curCut, curInst);
                                            TempCurValue.SetValueSI(temValue, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // PopulateFeedStream builds this tower's assay in theNaphthaCase. A null result
                // aborts the whole run with -2, even if earlier towers already finished.
                Infrastructure.IAfamAssay assay = PopulateFeedStream(theNaphthaCase, tempTower);
                if (assay == null) return -2;
                // For each tower not flagged first, derive the feed distillation curve and total
                // feed flow that the first tower later consumes.
                if (!isFirst)
                {
                    Dictionary<double, double> FeedStreamDist = new Dictionary<double, double>();
                    var props = FractionatorTower.TowerInput.HeavyStreamInput.Properties;
                    string sumProp = "MassFlow";
                    bool bIsMassFlow = true;
                    // The basis defaults to mass. The last property instance whose name contains
                    // "MassFlow" or "LiqVolFlow" decides it, so a list holding both ends on
                    // whichever comes later.
                    foreach (var curInst in props.PropertyInstances)
                    {
                        if (curInst.Property.Name.Contains("MassFlow"))
                        {
                            sumProp = "MassFlow";
                            bIsMassFlow = true;
                            continue;
                        }
                        else if (curInst.Property.Name.Contains("LiqVolFlow"))
                        {
                            sumProp = "LiqVolFlow";
                            bIsMassFlow = false;
                            continue;
                        }
                    }
                    // Only scalar distillation results on the chosen basis are collected, with
                    // names containing "Mass" for a mass basis and "Vol" for a volume basis. They
                    // are keyed by their parameter, and the first value for a repeated parameter
                    // wins.
                    foreach (var curInst in props.PropertyInstances)
                    {
                        if (curInst.Property.Name.Contains("Distillation"))
                        {
                            Infrastructure.IAfamPropertyValue tempValue = assay.BulkProperty(curInst);
                            if (tempValue != null)
                            {
                                if (tempValue.VType == Infrastructure.AfamValueType.avtScalar)
                                {
                                    if (bIsMassFlow)
                                    {
                                        if (curInst.Property.Name.Contains("Mass") && !FeedStreamDist.ContainsKey(curInst.Parameter.ValueSI))
                                            FeedStreamDist.Add(curInst.Parameter.ValueSI, tempValue.ValueSI);
                                    }
                                    else
                                    {
                                        if (curInst.Property.Name.Contains("Vol") && !FeedStreamDist.ContainsKey(curInst.Parameter.ValueSI))
                                            FeedStreamDist.Add(curInst.Parameter.ValueSI, tempValue.ValueSI);
                                    }

                                }
                            }
                        }
                    }
                    tempTower.FeedStreamDist = FeedStreamDist;
                    double flow = 0.0;
                    // The flow property instance comes from the first tower's heavy stream, but
                    // the values summed are this tower's own heavy stream values. The flow stays
                    // 0.0 when no such property exists or no cut holds a scalar.
                    var tempMassProps = props.PropertyInstancesForProperty(sumProp);
                    if (tempMassProps.Any())
                    {
                        Infrastructure.IAfamPropertyInstance tempProp = tempMassProps.FirstOrDefault();
                        var tempBulkValue = TowerInputData.HeavyStreamInput.ValuesForProperty(tempProp);
                        for (int i = 0; i < tempBulkValue.Count(); i++)
                        {
                            Infrastructure.IAfamCutDescription cut = tempBulkValue.ElementAt(i).Key;
                            Infrastructure.IAfamPropertyValue infor = tempBulkValue.ElementAt(i).Value;
                            if (infor != null)
                            {
                                if (infor.VType == Infrastructure.AfamValueType.avtScalar) flow = flow + infor.ValueSI;
                            }
                        }
                    }
                    tempTower.FeedStreamFlow = flow;
                }
                //Calibration
                int ncutOverlap = 0;
                // Pure-component cuts are excluded from the calibration cuts. Index i reads both
                // PIMSCutCodes and CutIsPureComponent, so the two must have the same length.
                // Example: 6 codes with 2 pure gives 4 cuts, or 5 for a tower not flagged first
                // because slot 0 is reserved for a "DUM" entry.
                for (int i = 0; i < TowerConfigData.PIMSCutCodes.Count(); i++) if (TowerConfigData.CutIsPureComponent.ElementAt(i).Value) ncutOverlap++;
                int nncuts = TowerConfigData.PIMSCutCodes.Count() - ncutOverlap;
                if (!isFirst) nncuts += 1;

                // There are nine distillation point slots, one each for T1, T5, T10, T30, T50,
                // T70, T90, T95 and T99, in that order. These are indices 0 to 8 in the point
                // mapping further down.
                int nNonZeroCut = 9;
                int ffeeda = 1; //1: Mass; 2: Vol
                string pureCut = "CutYieldByWt";
                // Feed basis code 1 means mass and 2 means volume. The tower's own heavy stream
                // decides it: with no MassFlow property, yields switch to CutYieldByVol and
                // light-end compositions to VolumeComposition.
                if (TowerInputData.HeavyStreamInput.Properties.PropertyInstancesForProperty("MassFlow").Any())
                {
                    ffeeda = 1;
                }
                else
                {
                    ffeeda = 2;
                    pureCut = "CutYieldByVol";
                }

                double[] frcutBavm = new double[nncuts];
                double[] frcutBavM = new double[nncuts];
                double[] frcutsmots = new double[nncuts];
                double[] frcutsbavM = new double[nncuts];
                double[] frcutsmeth = new double[nncuts];
                double[] frcutsbavm = new double[nncuts];
                double[] frcutsdens = new double[nncuts];
                double[] frcutsmix = new double[nncuts];
                double[] frcutsnnap = new double[nncuts];
                double[] frcutsnap = new double[nncuts];
                double[] frcutsinert = new double[nncuts];
                double[] frcutsmolw = new double[nncuts];
                // These twelve per-cut arrays are filled by SetSCDCalibInitial from the tower's
                // calibration configuration and the isFirst flag, and are then passed unchanged to
                // the calculator.
                SetSCDCalibInitial(TowerCalibConfig, isFirst, frcutBavm, frcutBavM, frcutsmots, frcutsbavM, frcutsmeth, frcutsbavm, frcutsdens, frcutsmix, frcutsnnap, frcutsnap, frcutsinert, frcutsmolw);

                string PIMS_Model_Path = PIMSModelPath;
                string PIMS_Model_Name = PIMSModelName;
                string towerName = "T-200";
                bool creepStepParamOn = true;
                // Each solver setting keeps the literal default when the tower has no calibration
                // configuration. greyBoxMethod and towerName are always the fixed values set here.
                if (TowerCalibConfig != null) creepStepParamOn = TowerCalibConfig.CreepStepParamOn;
                double convTol = 1.0E-4;
                if (TowerCalibConfig != null) convTol = TowerCalibConfig.ConvTol;
                int maxIteration = 1500;
                if (TowerCalibConfig != null) maxIteration = TowerCalibConfig.MaxIteration;
                int greyBoxMethod = 0;
                int creepMaxIter = 1;
                if (TowerCalibConfig != null) creepMaxIter = TowerCalibConfig.CreepMaxIter;
                double creepStepSize = 0.1;
                if (TowerCalibConfig != null) creepStepSize = TowerCalibConfig.CreepStepSize;

                //Number of Cuts for PIMS
                int nNumCuts = assay.MicroCuts.Cuts.Cuts.Count() - 1;
                int nLightProdCutNumbers = TowerInputData.LightProdGCListDefault.Count();
                nNumCuts = nNumCuts + nLightProdCutNumbers;

                //Yield, Density
                double[] assayYieldType = GetAfamProps(assay.MicroCuts, pureCut);
                double[] assayDensity = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                //Cut Name, Yield, Density, IBP, FBP
                string[] assayCutName = new string[nNumCuts];
                double[] assayCutWeight = new double[nNumCuts];
                double[] assayCutDensity = new double[nNumCuts];
                double[] assayCutIBP = new double[nNumCuts];
                double[] assayCutFBP = new double[nNumCuts];
                bool[] assayisPureComp = new bool[nNumCuts];

                // Each light component is treated as a cut whose IBP and FBP both equal its
                // boiling point. Its yield is the assay's bulk composition for that component
                // divided by 100, or 0 when no scalar value exists.
                for (int i = 0; i < nLightProdCutNumbers; i++) //set default light end chars
                {
                    string curName = TowerInputData.LightProdGCListDefault[i];
                    Infrastructure.IAfamComponent curComp = _compTable.FindComponent(curName);
                    double lowerTemp = curComp.BoilingPoint.ValueSI;
                    double upperTemp = curComp.BoilingPoint.ValueSI;
                    double stdDens = curComp.GetPropertyByName("StdLiquidDensity").ValueSI;
                    double yield = 0.0;
                    string VolBasis = "MassComposition";
                    if (ffeeda == 2) VolBasis = "VolumeComposition";
                    var curProp = assay.CreatePropertyInstance(VolBasis);
                    curProp.Parameter.StringValue = curName;
                    var curValue = assay.BulkProperty(curProp);
                    if (curValue != null)
                    {
                        if (curValue.VType == Infrastructure.AfamValueType.avtScalar) yield = curValue.ValueSI / 100;
                    }

                    assayCutName[i] = curName;
                    assayCutWeight[i] = yield;
                    assayCutDensity[i] = stdDens;
                    assayCutIBP[i] = lowerTemp;
                    assayCutFBP[i] = upperTemp;
                    assayisPureComp[i] = true;

                }
                for (int i = nLightProdCutNumbers; i < nNumCuts; i++)
                {
                    // Assay slot i maps to micro cut i - nLightProdCutNumbers + 1, which skips
                    // micro cut 0. The cut name is built from its rounded bounds, so 80.4 and
                    // 120.6 give "80_121_".
                    int num = i - nLightProdCutNumbers + 1;
                    Infrastructure.IAfamCutDescription curAssay = assay.MicroCuts.Cuts.Cuts.ElementAt(num);
                    double lowerTemp = curAssay.LowerTemperature.ValueSI;
                    double upperTemp = curAssay.UpperTemperature.ValueSI;
                    string tempName = lowerTemp.ToString("F0") + "_" + upperTemp.ToString("F0") + "_";
                    assayCutName[i] = tempName;
                    // Yields are divided by 100 to turn them from percent into fractions, the same
                    // scaling used for the light ends.
                    assayCutWeight[i] = assayYieldType[num] / 100;
                    assayCutDensity[i] = assayDensity[num];
                    assayCutIBP[i] = lowerTemp;
                    assayCutFBP[i] = upperTemp;
                    assayisPureComp[i] = false;
                }
                string[] frcutn = new string[nncuts];
                string[] bpcutn = new string[nncuts];
                List<string> arraycutname = new List<string>();
                // Collects the distinct non-pure cut tags in configuration order. A repeated tag
                // is kept once, which makes the count fall short of nncuts and ends the run with
                // -1 below.
                for (int i = 0; i < TowerConfigData.PIMSCutCodes.Count(); i++)
                {
                    string nCutTag = TowerConfigData.CutIsPureComponent.ElementAt(i).Key;
                    if (TowerConfigData.CutIsPureComponent.ElementAt(i).Value) continue;
                    
                    if(!arraycutname.Contains(nCutTag)) arraycutname.Add(TowerConfigData.CutIsPureComponent.ElementAt(i).Key);
                }
                if(!isFirst)
                {
                    if (arraycutname.Count() + 1 != nncuts) return -1;
                }
                else
                {
                    if (arraycutname.Count() != nncuts) return -1;
                }
                if (isFirst)
                {
                    for (int i = 0; i < nncuts; i++)
                    {
                        frcutn[i] = arraycutname[i];
                        bpcutn[i] = arraycutname[i];
                    }
                }
                else
                {
                    // Towers not flagged first carry a "DUM" cut at index 0, and the configured
                    // cuts are shifted one slot up.
                    frcutn[0] = "DUM";
                    bpcutn[0] = "DUM";
                    for (int j1 = 0; j1 < arraycutname.Count(); j1++)
                    {
                        frcutn[j1 + 1] = arraycutname[j1];
                        bpcutn[j1 + 1] = arraycutname[j1];
                    }
                }
                double[] frcutYield = new double[nncuts];
                double[] frcutAssayWt = new double[nncuts];
                double[][] frcutresidueDistPoints = new double[nncuts][];
                double[][] frcutresidueAssayTargetValues = new double[nncuts][];
                for (int i = 0; i < nncuts; i++)
                {
                    // Distillation points default to FEMPTY and their weights to 0, so slots with
                    // no matching assay data stay marked as empty.
                    frcutresidueDistPoints[i] = new double[nNonZeroCut];
                    for (int k = 0; k < nNonZeroCut; k++) frcutresidueDistPoints[i][k] = FEMPTY; //Set default value
                    frcutresidueAssayTargetValues[i] = new double[nNonZeroCut];
                }

                // nOffset skips the "DUM" slot when back-blend cuts are copied into the per-cut
                // arrays.
                int nOffset = 0;
                if(!isFirst) nOffset = 1;
                // If the back-blend heavy stream does not have one cut per calibration slot, the
                // assay is removed and this tower is skipped with result 1. Other towers are still
                // processed.
                if (assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.Count() + nOffset != nncuts)
                {
                    theCase.RemoveAssay(assay);
                    res = 1;
                    continue;
                }
                var backProps = assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty(pureCut);
                // Yields and weights are stored by position in the back-blend values, not matched
                // to the names in frcutn. Weights come from the "<cut>:Yield" entry in
                // WeightFactors and default to 1.0.
                if (backProps.Any())
                {
                    Infrastructure.IAfamPropertyInstance tempProp = backProps.FirstOrDefault();
                    var tempBulkValue = assay.BackBlend.HeavyStreamRaw.ValuesForProperty(tempProp);
                    for (int i = 0; i < tempBulkValue.Count(); i++)
                    {
                        Infrastructure.IAfamCutDescription cut = tempBulkValue.ElementAt(i).Key;
                        Infrastructure.IAfamPropertyValue curValue = tempBulkValue.ElementAt(i).Value;
                        string cutTag = cut.Name;
                        double val = 0.0;
                        if ((curValue != null) && (curValue.VType == Infrastructure.AfamValueType.avtScalar)) val = curValue.ValueSI;
                        frcutYield[i + nOffset] = val;

                        string configTag = cutTag + ":Yield";
                        if (TowerCalibConfig != null && TowerCalibConfig.WeightFactors.ContainsKey(configTag)) frcutAssayWt[i + nOffset] = TowerCalibConfig.WeightFactors[configTag];
                        else frcutAssayWt[i + nOffset] = 1.0;
                    }
                    // The dummy slot gets zero yield and an FEMPTY weight.
                    if (!isFirst)
                    {
                        frcutYield[0] = 0.0;
                        frcutAssayWt[0] = FEMPTY;
                    }
                }


                for (int i = 0; i < assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.Count(); i++)
                {
                    Infrastructure.IAfamCutDescription cut = assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(i);
                    string cutTag = cut.Name;
                    var cutProps = assay.BackBlend.HeavyStreamRaw.ValuesForCut(cut);
                    int nCount = 0;
                    while (nCount < cutProps.Count())
                    {
                        Infrastructure.IAfamPropertyInstance curProp = cutProps.ElementAt(nCount).Key;
                        Infrastructure.IAfamPropertyValue curValue = cutProps.ElementAt(nCount).Value;
                        nCount = nCount + 1;
                        // Only scalar distillation parameters count. Each percent is mapped to one
                        // band: 2 or less becomes T1; (4,6], (9,11], (29,31], (49,51], (69,71],
                        // (89,91] and (94,96] become T5 to T95; 99 or more becomes T99. A point at
                        // 50 for cut "NAP" looks up weight "NAP:T50" and lands at index 4. Points
                        // outside every band, such as 20, are ignored.
                        if (!curProp.Property.Name.Contains("Distillation")) continue;
                        if ((curProp.Parameter != null) && (curProp.Parameter.VType == Infrastructure.AfamValueType.avtScalar))
                        {
                            int pointIndex = -1;
                            double pointPercent = curProp.Parameter.ValueSI;
                            string configTag = cutTag;
                            if (pointPercent <= 2.0)
                            {
                                configTag = configTag + ":T1";
                                pointIndex = 0;
                            }
                            else if (4.0 < pointPercent && pointPercent <= 6.0)
                            {
                                configTag = configTag + ":T5";
                                pointIndex = 1;
                            }
                            else if (9.0 < pointPercent && pointPercent <= 11.0)
                            {
                                configTag = configTag + ":T10";
                                pointIndex = 2; 
                            }
                            else if (29.0 < pointPercent && pointPercent <= 31.0)
                            {
                                configTag = configTag + ":T30";
                                pointIndex = 3;
                            }
                            else if (49.0 < pointPercent && pointPercent <= 51.0)
                            {
                                configTag = configTag + ":T50";
                                pointIndex = 4;
                            }
                            else if (69.0 < pointPercent && pointPercent <= 71.0)
                            {
                                configTag = configTag + ":T70";
                                pointIndex = 5;
                            }
                            else if (89.0 < pointPercent && pointPercent <= 91.0)
                            {
                                configTag = configTag + ":T90";;
                                pointIndex = 6;
                            }
                            else if (94.0 < pointPercent && pointPercent <= 96.0)
                            {
                                configTag = configTag + ":T95";
                                pointIndex = 7;
                            }
                            else if (99.0 <= pointPercent)
                            {
                                configTag = configTag + ":T99";
                                pointIndex = 8;
                            }
                            else configTag = string.Empty;

                            if (pointIndex >= 0)
                            {
                                // A missing weight entry gives 0. The point value stays FEMPTY
                                // unless the assay holds a scalar for it.
                                if (TowerCalibConfig != null && TowerCalibConfig.WeightFactors.ContainsKey(configTag)) frcutresidueAssayTargetValues[i + nOffset][pointIndex] = TowerCalibConfig.WeightFactors[configTag];
                                else frcutresidueAssayTargetValues[i + nOffset][pointIndex] = 0.0;

                                frcutresidueDistPoints[i + nOffset][pointIndex] = FEMPTY;
                                if ((curValue != null) && (curValue.VType == Infrastructure.AfamValueType.avtScalar)) frcutresidueDistPoints[i + nOffset][pointIndex] = curValue.ValueSI;
                            }
                        }
                    }
                    // The dummy slot's points and weights are reset to FEMPTY after each cut, so
                    // nothing written there can reach the calculator.
                    if (!isFirst)
                    {
                        for (int k = 0; k < frcutresidueDistPoints[0].Count(); k++) frcutresidueDistPoints[0][k] = FEMPTY;
                        for (int k = 0; k < frcutresidueAssayTargetValues[0].Count(); k++) frcutresidueAssayTargetValues[0][k] = FEMPTY;
                    }
                }

                // These output arrays start at zero. Along with the input arrays, they are handed
                // to the calculator and then to SetSCDCalibrationResults.
                double[] pimsPropInits = new double[nncuts];
                double[][] pimsPropsTargets = new double[nncuts][];
                double[] assayRatio = new double[nncuts];
                double[] assayCalRatio = new double[nncuts];
                double[] assayCalFactor = new double[nncuts];
                double[] pimsYield = new double[nncuts];
                for (int i = 0; i < nncuts; i++)
                {
                    pimsPropsTargets[i] = new double[nNonZeroCut];
                };

                // Everything needed from the assay has been copied into arrays by this point, so
                // the assay is removed from the case before the calculation.
                theCase.RemoveAssay(assay);
                var SCDCalCalculator = new SCDTower(_compTable);
                // A new SCDTower is built for each tower from the shared component table. The
                // boolean result only affects res; it does not stop the loop.
                bool retVal = SCDCalCalculator.RunSCDCalibration(PIMS_Model_Path, PIMS_Model_Name, towerName, nNumCuts, assayCutName, assayCutWeight, assayCutDensity, assayCutIBP, assayCutFBP, assayisPureComp, nncuts, frcutn, bpcutn,
                    frcutBavm, frcutsbavM, frcutBavM, frcutsmots, frcutsmeth, frcutsmix, frcutsbavm, frcutsdens, frcutsnnap, frcutsmolw, frcutsnap, frcutsinert, frcutYield, frcutAssayWt,
                    ffeeda, frcutresidueDistPoints, frcutresidueAssayTargetValues, nNonZeroCut, creepStepParamOn, convTol, maxIteration, greyBoxMethod, creepStepSize, creepMaxIter, assayRatio, pimsYield, assayCalRatio, assayCalFactor, pimsPropInits, pimsPropsTargets);

                // Results are written for the tower whether the calibration succeeded or not. A
                // failure only sets the overall result to 1.
                SetSCDCalibrationResults(CutCrudeObject, tempTower, frcutn, assayRatio, pimsYield, assayCalRatio, assayCalFactor, pimsPropInits, pimsPropsTargets, frcutYield, frcutresidueDistPoints);
                if (!retVal) res = 1;
            }
            return res;
        }
   }
}
