/*
 * Builds a temporary back-blend assay from a calibration tower's heavy and light stream inputs,
 * then derives starting ECP guesses for each product cut from it. GenerateSCDCalibInitialGuess
 * drives the flow. PopulateFeedStream creates and characterizes the assay. The micro-cut yields
 * are accumulated against their upper temperatures, and SimpleSpline interpolates a temperature at
 * each product cut's cumulative yield. Method 0 writes those temperatures, with a ±30 band, into
 * the tower calibration configuration, while method 1 works from distillation data instead.
 * SetSCDCalibInitial reads stored guesses back into parallel initial, minimum and maximum arrays.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;



#pragma warning disable 1591
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper  : IAfamCalculateAssay
    {
        /// <summary>
        /// Returns a characterized back-blend assay holding both stream inputs, or null when an
        /// input is missing, the heavy mass flows sum to zero, or the characterized micro-cuts show
        /// no positive weight yield. The caller must remove the returned assay from the case.
        /// </summary>
        private IAfamAssay PopulateFeedStream(IAfamCase thecurrentCase, IAfamCutCrudesSCDCalibTower tower)
        {
            // Any leftover assay with the temporary name is dropped first, so CreateAssay under
            // the same name starts from an empty assay.
            IAfamAssay SCDCalibBBtemp = thecurrentCase.FindAssay("SCDCalibBBtemp");
            if (SCDCalibBBtemp != null)
                thecurrentCase.RemoveAssay(SCDCalibBBtemp);
            // A failed creation returns null before any stream is touched.
            IAfamAssay SCDCalibBB = thecurrentCase.CreateAssay("SCDCalibBBtemp");
            if (SCDCalibBB == null)
                return null;
            SCDCalibBB.IsBackBlend = true;

            IAfamCutCrudesSCDCalibTowerInput towerInput = tower.TowerInput;
            if (towerInput == null)
                return null;
            IAfamPropertiesForCutsTable HeavyStreamInput = towerInput.HeavyStreamInput;
            if (HeavyStreamInput == null)
                return null;
            IAfamPropertyInstanceList HeavyPropInput = HeavyStreamInput.Properties;
            string PropFlowType = String.Empty;
            // The heavy input is copied into the raw heavy stream before any yield is rewritten,
            // so the cut list iterated below is the one from the input.
            SCDCalibBB.BackBlend.HeavyStreamRaw.MergeAndOverwrite(HeavyStreamInput);
            
            IEnumerable<IAfamPropertyInstance> HeavyMassFlow = HeavyStreamInput.Properties.PropertyInstancesForProperty("MassFlow");
            // Mass flows, when given, are turned into weight-percent yields; without them the
            // merged input is kept as it is.
            if(HeavyMassFlow.Any())
            {
                IAfamPropertyInstance MassFlowInstance = HeavyMassFlow.FirstOrDefault();
                PropFlowType = "CutYieldByWt";
                double[] CutYieldByWt = GetAfamProps(HeavyStreamInput, "MassFlow");
                if (CutYieldByWt == null)
                    return null;
                // Negative flows count as zero, so one bad entry cannot lower the total or give a
                // negative yield.
                for(int i = 0; i < CutYieldByWt.Count();i++)
                {
                  if(CutYieldByWt[i] < 0)
                      CutYieldByWt[i] = 0;
                }
                // A zero total would divide by zero in the scaling below, so the whole feed is
                // rejected.
                if (CutYieldByWt.Sum() == 0)
                    return null;
                double[] CutYieldbyWt = new double[CutYieldByWt.Count()];
                for(int i = 0; i < CutYieldByWt.Count(); i++)
                {
                   // Scales each flow to a percentage of the total. For example, flows [-5, 30,
                   // 10] clamp to [0, 30, 10] with a total of 40, giving [0, 75, 25].
                   CutYieldbyWt[i] = (100 * CutYieldByWt[i]) / CutYieldByWt.Sum();
                }

                IAfamPropertyInstance newHeavyInstance = SCDCalibBB.BackBlend.HeavyStreamRaw.Properties.CreatePropertyInstance(PropFlowType);
                // Values are matched to cuts by position, so the mass-flow array is expected to
                // line up with the raw heavy stream's cuts.
                for (int i = 0; i < SCDCalibBB.BackBlend.HeavyStreamRaw.Cuts.Cuts.Count(); i++)
                {
                    IAfamCutDescription heavyCut = SCDCalibBB.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(i);
                    IAfamPropertyValue heavyPropValue = SCDCalibBB.BackBlend.HeavyStreamRaw.CreateAt(heavyCut, newHeavyInstance);
                    heavyPropValue.SetValueSI(CutYieldbyWt[i]);
                }
                // We choose CutYieldByWt, so if there are yield by vol there, remove it
                IEnumerable<IAfamPropertyInstance> yieldByVol = SCDCalibBB.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByVol");
                // Only the first CutYieldByVol instance found is removed, which leaves weight
                // yield as the flow basis.
                if (yieldByVol.Any())
                {
                    IAfamPropertyInstance oldHeavyInstance = yieldByVol.FirstOrDefault();
                    SCDCalibBB.BackBlend.HeavyStreamRaw.Properties.RemovePropertyInstance(oldHeavyInstance);
                }
            }
            else
            {

            }

            IAfamPropertiesForCutsTable LightStreamInput = towerInput.LightStreamInput;
            // Unlike the heavy side, a light stream without usable flows does not reject the feed;
            // it still gets a CutYieldByWt instance.
            if (LightStreamInput == null)
                return null;
            IAfamPropertyInstanceList LightPorpsList = LightStreamInput.Properties;
            SCDCalibBB.BackBlend.LightStreamRaw.MergeAndOverwrite(LightStreamInput);
            IEnumerable<IAfamPropertyInstance> LightMassFlow = LightStreamInput.Properties.PropertyInstancesForProperty("MassFlow");
            if (LightMassFlow.Any())
            {
                IAfamPropertyInstance MassFlowInstance = LightMassFlow.FirstOrDefault();
                PropFlowType = "CutYieldByWt";
                double[] CutYieldByWt = GetAfamProps(LightStreamInput, "MassFlow");
                // When no mass-flow values can be read, the else branch below creates the weight
                // instance without filling it.
                if (CutYieldByWt != null)
                {
                    for (int i = 0; i < CutYieldByWt.Count(); i++)
                    {
                        if (CutYieldByWt[i] < 0)
                            CutYieldByWt[i] = 0;
                    }
                    if (CutYieldByWt.Sum() != 0)
                    {

                        double[] CutYieldbyWt = new double[CutYieldByWt.Count()];
                        for (int i = 0; i < CutYieldByWt.Count(); i++)
                        {
                            CutYieldbyWt[i] = (100 * CutYieldByWt[i]) / CutYieldByWt.Sum();
                        }

                        IAfamPropertyInstance newLightInstance = SCDCalibBB.BackBlend.LightStreamRaw.Properties.CreatePropertyInstance(PropFlowType);
                        for (int i = 0; i < SCDCalibBB.BackBlend.LightStreamRaw.Cuts.Cuts.Count(); i++)
                        {
                            IAfamCutDescription lightCut = SCDCalibBB.BackBlend.LightStreamRaw.Cuts.Cuts.ElementAt(i);
                            IAfamPropertyValue lightPropValue = SCDCalibBB.BackBlend.LightStreamRaw.CreateAt(lightCut, newLightInstance);
                            // Zero yields on the light side are written as FEMPTY instead of 0,
                            // whereas heavy-side zeros are stored as they are.
                            if (CutYieldbyWt[i] == 0)
                                CutYieldbyWt[i] = FEMPTY;
                            lightPropValue.SetValueSI(CutYieldbyWt[i]);
                        }
                        // We choose CutYieldByWt, so if there are yield by vol there, remove it
                        IEnumerable<IAfamPropertyInstance> yieldByVol = SCDCalibBB.BackBlend.LightStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByVol");
                        if (yieldByVol.Any())
                        {
                            IAfamPropertyInstance oldLightInstance = yieldByVol.FirstOrDefault();
                            SCDCalibBB.BackBlend.LightStreamRaw.Properties.RemovePropertyInstance(oldLightInstance);
                        }
                    }
                    else
                    {
                        // When every light flow is zero or negative, every light cut gets FEMPTY
                        // and the feed is kept.
                        IAfamPropertyInstance newLightInstance = SCDCalibBB.BackBlend.LightStreamRaw.Properties.CreatePropertyInstance(PropFlowType);
                        for (int i = 0; i < SCDCalibBB.BackBlend.LightStreamRaw.Cuts.Cuts.Count(); i++)
                        {
                            IAfamCutDescription lightCut = SCDCalibBB.BackBlend.LightStreamRaw.Cuts.Cuts.ElementAt(i);
                            IAfamPropertyValue lightPropValue = SCDCalibBB.BackBlend.LightStreamRaw.CreateAt(lightCut, newLightInstance);
                            lightPropValue.SetValueSI(FEMPTY);
                        }
                        // We choose CutYieldByWt, so if there are yield by vol there, remove it
                        IEnumerable<IAfamPropertyInstance> yieldByVol = SCDCalibBB.BackBlend.LightStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByVol");
                        if (yieldByVol.Any())
                        {
                            IAfamPropertyInstance oldLightInstance = yieldByVol.FirstOrDefault();
                            SCDCalibBB.BackBlend.LightStreamRaw.Properties.RemovePropertyInstance(oldLightInstance);
                        }
                    }
                }
                else
                {
                    // With no readable light mass flows, the CutYieldByWt instance is created but
                    // left without values, and any volume yield is still removed.
                    IAfamPropertyInstance newLightInstance = SCDCalibBB.BackBlend.LightStreamRaw.Properties.CreatePropertyInstance(PropFlowType);
                    IEnumerable<IAfamPropertyInstance> yieldByVol = SCDCalibBB.BackBlend.LightStreamRaw.Properties.PropertyInstancesForProperty("CutYieldByVol");
                    if (yieldByVol.Any())
                    {
                        IAfamPropertyInstance oldLightInstance = yieldByVol.FirstOrDefault();
                        SCDCalibBB.BackBlend.LightStreamRaw.Properties.RemovePropertyInstance(oldLightInstance);
                    }
                }
            }
            else
            {

            }
            // Characterization fills MicroCuts from the raw streams, and the footprint check below
            // reads from it, so it must run first.
            SCDCalibBB.Characterize2();

            double[] TotalFootPrint = GetAfamProps(SCDCalibBB.MicroCuts, "CutYieldByWt");
            // A feed whose micro-cuts show no positive total weight yield is removed from the case
            // before null is returned.
            if (TotalFootPrint.Sum() <= 0)
            {
                thecurrentCase.RemoveAssay(SCDCalibBB);
                return null;
            }

            return SCDCalibBB;
        }

        /// <summary>
        /// Fills the twelve parallel arrays from the stored InitialGuess entries and returns false
        /// when the entry count or any entry length does not fit. Each entry holds twelve values in
        /// this order: initial, minimum and maximum for ECP temperature, then for SI tops, SI
        /// bottoms and ECP offset.
        /// </summary>
        private bool SetSCDCalibInitial(IAfamCutCrudesSCDCalibConfg towerCalibConfg, bool isFirstTower,
            double[] ecpTempini, double[] siTopsini, double[] siBottomsini, double[] ecpOffsetini,
            double[] ecpTempMin, double[] siTopsMin, double[] siBottomsMin, double[] ecpOffsetMin,
            double[] ecpTempMax, double[] siTopsMax, double[] siBottomsMax, double[] ecpOffsetMax)
        {
            Dictionary<string, double[]> InitialGuess = towerCalibConfg?.InitialGuess;
            // The first tower needs one entry per array slot, while a later tower reserves slot 0
            // and so needs one entry fewer. For example, arrays of length 5 need 5 entries for the
            // first tower and 4 for any other.
            if (InitialGuess == null ||
                InitialGuess.Count() != ecpTempini.Count() - (isFirstTower ? 0 : 1))
                return false;
            if (isFirstTower)
            {
                // Each entry goes to the slot given by its position in the dictionary's
                // enumeration, not by its key.
                for (int keyvalueIndex = 0; keyvalueIndex < InitialGuess.Count(); keyvalueIndex++)
                {
                    String key = InitialGuess.ElementAt(keyvalueIndex).Key;
                    double[] value = InitialGuess.ElementAt(keyvalueIndex).Value;
                    // An entry of the wrong length stops the copy, and slots already written keep
                    // their new values.
                    if (value.Count() != 12)
                        return false;
                    ecpTempini[keyvalueIndex] = value[0];
                    ecpTempMin[keyvalueIndex] = value[1];
                    ecpTempMax[keyvalueIndex] = value[2];
                    siTopsini[keyvalueIndex] = value[3];
                    siTopsMin[keyvalueIndex] = value[4];
                    siTopsMax[keyvalueIndex] = value[5];
                    siBottomsini[keyvalueIndex] = value[6];
                    siBottomsMin[keyvalueIndex] = value[7];
                    siBottomsMax[keyvalueIndex] = value[8];
                    ecpOffsetini[keyvalueIndex] = value[9];
                    ecpOffsetMin[keyvalueIndex] = value[10];
                    ecpOffsetMax[keyvalueIndex] = value[11];
                }
            }
            else
            {
                // Slot 0 of a later tower gets fixed values, with initial, minimum and maximum
                // equal: FEMPTY for ECP temperature, 10 for SI tops and bottoms, and 0 for the ECP
                // offset.
                ecpTempini[0] = FEMPTY;
                ecpTempMin[0] = FEMPTY;
                ecpTempMax[0] = FEMPTY;
                siTopsini[0] = 10;
                siTopsMin[0] = 10;
                siTopsMax[0] = 10;
                siBottomsini[0] = 10;
                siBottomsMin[0] = 10;
                siBottomsMax[0] = 10;
                ecpOffsetini[0] = 0;
                ecpOffsetMin[0] = 0;
                ecpOffsetMax[0] = 0;

                for (int keyvalueIndex = 0; keyvalueIndex < InitialGuess.Count(); keyvalueIndex++)
                {
                    String key = InitialGuess.ElementAt(keyvalueIndex).Key;
                    double[] value = InitialGuess.ElementAt(keyvalueIndex).Value;
                    if (value.Count() != 12)
                        return false;
                    // Indices are shifted by one because slot 0 was filled above.
                    ecpTempini[keyvalueIndex + 1] = value[0];
                    ecpTempMin[keyvalueIndex + 1] = value[1];
                    ecpTempMax[keyvalueIndex + 1] = value[2];
                    siTopsini[keyvalueIndex + 1] = value[3];
                    siTopsMin[keyvalueIndex + 1] = value[4];
                    siTopsMax[keyvalueIndex + 1] = value[5];
                    siBottomsini[keyvalueIndex + 1] = value[6];
                    siBottomsMin[keyvalueIndex + 1] = value[7];
                    siBottomsMax[keyvalueIndex + 1] = value[8];
                    ecpOffsetini[keyvalueIndex + 1] = value[9];
                    ecpOffsetMin[keyvalueIndex + 1] = value[10];
                    ecpOffsetMax[keyvalueIndex + 1] = value[11];
                }
            }
            return true;
        }

        /// <summary>
        /// Returns false when the feed cannot be built or its yields or distillation data are
        /// missing or mismatched. Otherwise it computes per-cut guesses, writing them to the
        /// configuration for method 0, and returns true. Method values other than 0 and 1 skip both
        /// guess branches.
        /// </summary>
        public bool GenerateSCDCalibInitialGuess(IAfamCase thecurrentCase, IAfamCutCrudesSCDCalibTower SCDCalibTower, int method)
        {
            IAfamCutCrudesSCDCalibTowerConfg Towerconfig = SCDCalibTower.TowerConfiguration;
            IAfamCutCrudesSCDCalibTowerInput TowerInput = SCDCalibTower.TowerInput;
            IAfamCutCrudesSCDCalibConfg TowerCalibConfg = SCDCalibTower.TowerCalibConfiguration;

            IAfamAssay SCDCalibBB = PopulateFeedStream(thecurrentCase, SCDCalibTower);
            if (SCDCalibBB == null)
                return false;

            int PropType = 1;
            string PropFlowType = "CutYieldByWt";
            // The flow basis follows the heavy input: weight yields when it has MassFlow and
            // volume yields otherwise, in line with PopulateFeedStream converting only mass flows.
            if (TowerInput.HeavyStreamInput.Properties.PropertyInstancesForProperty("MassFlow").Any())
            {
                PropType = 1;
                PropFlowType = "CutYieldByWt";
            }
            else
            {
                PropType = 2;
                PropFlowType = "CutYieldByVol";
            }


            //method 0 and 1
            double[] CutFlow = GetAfamProps(SCDCalibBB.MicroCuts, PropFlowType);
            if (CutFlow == null)
                return false;
            double[] CutFlowsum = new double[CutFlow.Count()];
            // This running total of micro-cut yields is the x-axis of the interpolation; for
            // example, [10, 25, 30] becomes [10, 35, 65].
            for (int i = 0; i < CutFlow.Count(); i++)
            {
                if (i == 0)
                {
                    CutFlowsum[i] = CutFlow[i];
                }
                else
                    CutFlowsum[i] = CutFlow[i] + CutFlowsum[i - 1];
            }

            // Each micro-cut's upper temperature, in SI units, pairs with its cumulative yield to
            // form the y-axis.
            double[] CutEnd = new double[SCDCalibBB.MicroCuts.Cuts.Cuts.Count()];
            for (int i = 0; i < CutEnd.Count(); i++)
            {
                IAfamCutDescription microCut = SCDCalibBB.MicroCuts.Cuts.Cuts.ElementAt(i);
                CutEnd[i] = microCut.UpperTemperature.ValueSI;
            }
            double[] ProFlow = GetAfamProps(SCDCalibBB.BackBlend.HeavyStreamRaw, PropFlowType);
            if (ProFlow == null)
                return false;

            // Keeps the first flow seen for each product cut name and ignores later duplicates.
            Dictionary<string, double> ProflowsbyName = new Dictionary<string, double>();

           //ProFlow at the time before using sum
            for (int i = 0; i < ProFlow.Count(); i++)
            {
                IAfamCutDescription cutdescription = SCDCalibBB.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(i);
                if (cutdescription == null)
                    continue;
                string cutname = cutdescription.Name;
                if (!ProflowsbyName.ContainsKey(cutname))
                    ProflowsbyName.Add(cutname, ProFlow[i]);
            }

            double[] TotalProFlow = new double[ProFlow.Count()];
            double[] After_interprotaion = new double[ProFlow.Count()];
            // The cumulative product yields are the points at which the temperature curve is read.
            for (int i = 0; i < ProFlow.Count(); i++)
            {
                if (i == 0)
                {
                    TotalProFlow[i] = ProFlow[i];
                }
                else
                    TotalProFlow[i] = ProFlow[i] + TotalProFlow[i - 1];
            }
            // The last cumulative yield is capped at 99.5, so the final cut point is read just
            // below full yield; for example, 100 becomes 99.5.
            if (TotalProFlow.Last() >= 99.5)
                TotalProFlow[ProFlow.Count() - 1] = 99.5;

            //interpolation here.
            SimpleSpline(CutFlowsum.Count(), CutFlowsum, CutEnd,
                                     TotalProFlow.Count(), TotalProFlow, After_interprotaion);
            // After the interpolation, After_interprotaion[i] holds the temperature at which the
            // cumulative feed yield reaches product cut i's cumulative yield.
            Int32 Cuts = SCDCalibBB.BackBlend.HeavyStreamRaw.Cuts.Cuts.Count();


            if (method == 0)
            {
                bool OGSdefined = false;
                // The presence of a cut named OGS changes how the interpolated temperatures map to
                // cuts.
                for (int OGSindex = 0; OGSindex < Cuts; OGSindex++)
                {
                    if (SCDCalibBB.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(OGSindex).Name.Equals("OGS"))
                    {
                        OGSdefined = true;
                    }
                }
                if (OGSdefined)
                {
                    for (int cutindex = 0; cutindex < Cuts; cutindex++)
                    {
                        String cutname = SCDCalibBB.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(cutindex).Name;
                        // With OGS present, the first cut and OGS get FEMPTY for all three ECP
                        // values, and every other cut takes the interpolated temperature of the
                        // cut before it. For example, with temperatures [150, 250, 370], cut 1
                        // gets ECP 150, min 120 and max 180.
                        if ((cutindex == 0) || cutname.Equals("OGS"))
                        {
                            TowerCalibConfg.ChangeInitialGuess(cutname, "ECP", FEMPTY);
                            TowerCalibConfg.ChangeInitialGuess(cutname, "ECP MIN", FEMPTY);
                            TowerCalibConfg.ChangeInitialGuess(cutname, "ECP MAX", FEMPTY);
                        }

                        else
                        {
                            TowerCalibConfg.ChangeInitialGuess(cutname, "ECP", After_interprotaion[cutindex - 1]);
                            TowerCalibConfg.ChangeInitialGuess(cutname, "ECP MIN", After_interprotaion[cutindex - 1] - 30);
                            TowerCalibConfg.ChangeInitialGuess(cutname, "ECP MAX", After_interprotaion[cutindex - 1] + 30);

                        }
                    }
                }
                else
                {
                    // Without OGS, each cut takes its own interpolated temperature; for example,
                    // 150 gives ECP 150 with bounds 120 to 180.
                    for (int cutindex = 0; cutindex < Cuts;cutindex++ )
                    {
                        String cutname=SCDCalibBB.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(cutindex).Name;
                        TowerCalibConfg.ChangeInitialGuess(cutname, "ECP", After_interprotaion[cutindex]);
                        TowerCalibConfg.ChangeInitialGuess(cutname, "ECP MIN", After_interprotaion[cutindex] - 30);
                        TowerCalibConfg.ChangeInitialGuess(cutname, "ECP MAX", After_interprotaion[cutindex] + 30);

                    }
                }
            }
            else if (method == 1)
            {

                // Method 1 reads distillation data from the raw heavy stream and resamples it per
                // cut.
                List<string> Dis_Types = new List<string>();
                List<string> Dis_Vols = new List<string>();

                double[][] TotalDistillationValues = new double[Cuts][];
                double[][] TotalDistillationVolValues = new double[Cuts][];
                List<IAfamCutDescription> CutDescription = GetDistillationDataForTable(SCDCalibBB.BackBlend.HeavyStreamRaw,
                                                                                       Dis_Types, Dis_Vols,
                                                                                       TotalDistillationValues,
                                                                                       TotalDistillationVolValues);

                // Every cut must come back with one distillation type, one volume label and one
                // description, or the method returns false.
                if (Dis_Types.Count() != Dis_Vols.Count() || Dis_Types.Count() != Cuts || CutDescription.Count() != Cuts)
                    return false;

                // This flag is always true here, so the granular temperature grid below is always
                // built.
                bool IsValueBasedOnCutEnd = true;

                double[] InterProTemps = CutEnd;
                //We need more granular yield distillation for interpolation 
                if (IsValueBasedOnCutEnd)
                {
                    // Each gap between neighbouring micro-cut end temperatures is split into ten
                    // steps that exclude the lower end and include the upper. For example, [100,
                    // 200, 300] gives 20 points: 110, 120, ..., 200, 210, ..., 300.
                    int IndexOfGranularTemps = (CutEnd.Count() - 1) * 10;
                    double[] GranularProTemps = new double[IndexOfGranularTemps];
                    for (int cutindex = 0; cutindex < CutEnd.Count(); cutindex++)
                    {
                        if (cutindex == CutEnd.Count() - 1)
                            continue;
                        double currentvalue = CutEnd[cutindex];
                        double nextvalue = CutEnd[cutindex + 1];
                        for (int Granularindex = 0; Granularindex < 10; Granularindex++)
                        {
                            GranularProTemps[cutindex * 10 + Granularindex] = currentvalue + ((nextvalue - currentvalue) / 10 * (Granularindex + 1));
                        }
                    }
                    InterProTemps = GranularProTemps;
                }
                Dictionary<string, List<double>> GranularProflow = new Dictionary<string, List<double>>();
                // For each product cut, its distillation values are resampled on the granular grid
                // and stored by cut name, keeping the first occurrence.
                for (int cutindex = 0; cutindex < Cuts; cutindex++)
                {
                    string cutname = CutDescription[cutindex].Name;
                    string distillationtype = Dis_Types[cutindex];
                    string distillationVol = Dis_Vols[cutindex];
                    // The list passed as yields is built from TotalDistillationVolValues, and the
                    // volume list from TotalDistillationValues.
                    double[] TotalDistillationValue = TotalDistillationVolValues[cutindex];
                    double[] TotalDistillationVolValue = TotalDistillationValues[cutindex];

                    List<double> TotalYieldValues = TotalDistillationValue.ToList();

                    List<double> TotalVolValues = TotalDistillationVolValue.ToList();
                    List<double> InterProTempsValues = InterProTemps.ToList();
                    List<double> GranularDisValues = new List<double>();
                    // All three lists are put in ascending order before resampling.
                    TotalVolValues.Sort();
                    TotalYieldValues.Sort();
                    InterProTempsValues.Sort();
                    GetGranularDataForDistillation(TotalYieldValues, TotalVolValues, InterProTempsValues,
                                                 GranularDisValues, distillationtype);
                    if (!GranularProflow.ContainsKey(cutname))
                        GranularProflow.Add(cutname, GranularDisValues);
                }
                // Both maps must hold the same number of cuts, because they are walked side by
                // side by position below.
                if (ProflowsbyName.Count() != GranularProflow.Count())
                    return false;
                for (int i = 0; i < ProflowsbyName.Count();i++ )
                {
                    String cutname = ProflowsbyName.ElementAt(i).Key;
                    // The first cut and OGS are skipped, in line with their FEMPTY treatment in
                    // method 0.
                    if(i==0||cutname.Equals("OGS"))
                          continue;
                    double valueold=ProflowsbyName[cutname];
                    double[] valuenew=GranularProflow[cutname].ToArray();
                    // The previous cut is found by position in each dictionary, so both must list
                    // cuts in the same order.
                    double valueoldnext = ProflowsbyName.ElementAt(i-1).Value;
                    double[] valueoldlater = GranularProflow.ElementAt(i-1).Value.ToArray();
                    Dictionary<double, double> GranularInit = new Dictionary<double, double>();
                    #region litter or zero handle
                    for (int index = 0; index < valuenew.Count(); index++)
                    {
                        // At each grid point, the previous cut's granular value times its flow is
                        // compared with this cut's granular value times its flow.
                        double original = valueoldlater[index] * valueoldnext;
                        double valtemp = valueold * valuenew[index];
                        // A zero on either side would make the logarithm undefined or infinite, so
                        // that point is dropped.
                        if (original == 0 || valtemp == 0)
                        {
                            continue;
                        }
                        // Ratios beyond e^7 (about 1097) in either direction are dropped. For
                        // example, 2000/1 is skipped, while 500/1 gives ln 500 ≈ 6.2.
                        if (Math.Abs(Math.Log(original / valtemp)) > 7)
                        {
                            continue;
                        }
                        else
                        {
                            double val = Math.Log((original / valtemp));
                            // Each result is keyed by its grid temperature, and a repeated
                            // temperature keeps its first value.
                            double Tem=InterProTemps[index];
                            if(!GranularInit.ContainsKey(Tem))
                                GranularInit.Add(Tem, val);
                        }
                    #endregion
                    }

                }
            }

            // The temporary assay is removed from the case once the guesses are computed.
            thecurrentCase.RemoveAssay(SCDCalibBB);
            return true;
        }

        /// <summary>
        /// Copies the managed arrays into stack buffers, runs Simple_spline on them and copies the
        /// num_out results back into output_y. input_x and input_y need at least num_input
        /// elements, and output_x and output_y at least num_out; the caller must allocate output_y.
        /// </summary>
        public unsafe void SimpleSpline(int num_input, double[] input_x, double[] input_y, int num_out, double[] output_x, double[] output_y)
        {
            // The stack buffers grow with num_input and num_out and are released when the method
            // returns, which is why the results are copied out before then.
            double* c_input_x = stackalloc double[num_input];
            double* c_input_y = stackalloc double[num_input];
            double* c_output_x = stackalloc double[num_out];
            double* c_output_y = stackalloc double[num_out];
            for (int i = 0; i < num_input; i++)
            {
                c_input_x[i] = input_x[i];
                c_input_y[i] = input_y[i];
            }
            for (int i = 0; i < num_out; i++)
            {
                c_output_x[i] = output_x[i];
            }
            Simple_spline(num_input, c_input_x, c_input_y, num_out, c_output_x, c_output_y);
 
            for (int i = 0; i < num_out; i++)
            {
                output_y[i] = c_output_y[i];
            }
             
        }
    }
}
#pragma warning restore 1591
