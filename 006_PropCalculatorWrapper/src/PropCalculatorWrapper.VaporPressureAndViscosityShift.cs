/*
 * Adjusts temporary micro-cut property columns of an assay so that recut predictions agree with
 * measured data. Vapor pressure is fitted by scaling: measured cut values and a whole-crude value
 * drive repeated scaling of micro-cut pressures, and each loop stops once the
 * measured-to-predicted ratio is within 5% of one or after 20 passes. Viscosity is fitted by
 * shifting: for each parameter, the first input value and the merged bulk value both go through
 * PC_ViscosityIndex3, and their difference is added to each target instance's micro-cut values. A
 * diagnostic helper logs process memory and timing.
 */
using AMOS;
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Writes the message, assay name, process virtual memory size and high-resolution timer
        /// seconds to Trace.
        /// </summary>
        protected void PrintMemoryInfo(IAfamAssay assay, string msg)
        {
            Process prog = Process.GetCurrentProcess();
            string info = string.Format("{0} {1}: VMSize:{2} :Time:{3:F2}", msg, assay.Name, prog.VirtualMemorySize64, HiResTimer.GetSecond());
            Trace.WriteLine(info);
            // Only when Nl2solMsg equals 3 is the same line also sent to the AMOS output device,
            // which is flushed straight away.
            if (Nl2solMsg == 3)
            {
                IAMOSMessagesHandler amosout = AosMsgHandler();
                amosout.WriteToOutputDevice(info);
                amosout.FlushOutputDevice();
            }
        }

        private void DoShiftVaporPressureDirectFit(IAfamAssay assay, string VaporPres)
        {
            Dictionary<IAfamCutDescription, double> DataForPureVP = GetInputSummaryDataWithCutInfo(assay, VaporPres);
            // Without any input summary data there is nothing to match, so no temporary micro-cut
            // instance is created.
            if (DataForPureVP == null || DataForPureVP.Count() == 0) return;

            //Create temp propertyInstance in micro cuts
            int tmpMicroVPID = CreateMicroCutPropertyInstance(assay, VaporPres);
            // A negative index means the temporary instance could not be created, and the fit
            // stops.
            if (tmpMicroVPID < 0) return;
            var inst = assay.MicroCuts.Properties[tmpMicroVPID];

            bool bIncludeWholeCrude = false;
            bool bIncludeCutInput = false;
            double WholeCrudeVP = -1;
            Dictionary<IAfamCutDescription, double> InputDataWithoutWholeCrude = new Dictionary<IAfamCutDescription, double>();

            for (int i = 0; i < DataForPureVP.Count(); i++)
            {
                // Zero values count as missing and do not take part in either match.
                if (DataForPureVP.ElementAt(i).Value == 0.0) continue;

                // Entries are split into one whole-crude target and the ordinary cut targets; if
                // several entries count as whole crude, the last one read wins.
                if (IsWholeCrudeForTheCut(DataForPureVP.ElementAt(i).Key))
                {
                    bIncludeWholeCrude = true;
                    WholeCrudeVP = DataForPureVP.ElementAt(i).Value;
                }
                else
                {
                    bIncludeCutInput = true;
                    InputDataWithoutWholeCrude.Add(DataForPureVP.ElementAt(i).Key, DataForPureVP.ElementAt(i).Value);
                }
            }
            if (!bIncludeWholeCrude && !bIncludeCutInput) return;

            if (bIncludeCutInput)
            {
                VPMatchCuts(assay, InputDataWithoutWholeCrude, inst, tmpMicroVPID);

            }

            // Matching whole crude rescales micro-cut pressures and undoes the earlier cut match,
            // so the cuts are matched again afterwards.
            if (bIncludeWholeCrude)
            {
                VPMatchWholeCrude(assay, WholeCrudeVP, inst, tmpMicroVPID);
                if (bIncludeCutInput)
                    VPMatchCuts(assay, InputDataWithoutWholeCrude, inst, tmpMicroVPID);
            }
        }

        private void VPMatchCuts(IAfamAssay assay, Dictionary<IAfamCutDescription, double> CutInputData, IAfamPropertyInstance apiVP, int VPindx)
        {
            // Repeats at most 20 times; each pass recuts every target cut from the current
            // micro-cut values and then rescales them.
            for (int iter = 0; iter < 20; iter++)
            {
                double ave = 0.0;
                List<double> PctErrors = new List<double>();
                for (int iCut = 0; iCut < CutInputData.Count(); iCut++)
                {
                    double petroVP = ReCutProperty(assay, apiVP, CutInputData.ElementAt(iCut).Key);
                    double catvpsi = CutInputData.ElementAt(iCut).Value;
                    double perr = catvpsi - petroVP;
                    // The error is measured divided by predicted when the prediction is positive,
                    // otherwise their plain difference. For example, measured 12 and 9 against
                    // predicted 10 and 10 give 1.2 and 0.9, which average to 1.05.
                    if (petroVP > 0.0)
                        perr = catvpsi / petroVP;
                    PctErrors.Add(perr);
                    ave += (perr - 1.0) * (perr - 1.0);
                }
                double ratio = PctErrors.Average();
                // The loop stops when the mean ratio is within 5% of one. In the 1.05 example,
                // |0.05| < 0.05 is false, so every micro cut is scaled by 1.05.
                if (Math.Abs(ratio - 1.0) < 0.05) return;

                for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                {
                    double Micropressure = assay.MicroCuts[i, VPindx].ValueSI;
                    // Empty micro-cut cells stay empty instead of being scaled.
                    if (Micropressure == FEMPTY) continue;
                    Micropressure *= ratio;
                    assay.MicroCuts[i, VPindx].SetValueSI(Micropressure, false);
                }

            }
        }

        private void VPMatchWholeCrude(IAfamAssay assay, double BulkVPinKpa, IAfamPropertyInstance apiVP, int VPindx)
        {
            for (int iter = 0; iter < 20; iter++)
            {
                // Builds a cut from IBP to FBP so that the recut gives the predicted bulk vapor
                // pressure. For example, bulk 60 against predicted 50 gives a ratio of 1.2.
                var TmpNarrowCut = assay.CreateCut();
                TmpNarrowCut.Name = "WholeCrude";
                TmpNarrowCut.LowerTemperature.ValueSI = IBP;
                TmpNarrowCut.UpperTemperature.ValueSI = FBP;
                double petroVP = ReCutProperty(assay, apiVP, TmpNarrowCut);
                double ratio = 1.0;
                // With a non-positive prediction the ratio stays 1.0, and the method returns at
                // once.
                if (petroVP > 0.0) ratio = BulkVPinKpa / petroVP;
                if (Math.Abs(ratio - 1.0) < 0.05) return;

                bool IFFlash = false;
                double Micropressure = assay.MicroCuts[0, VPindx].ValueSI;
                // If the first micro cut holds no positive pressure, the whole non-empty column is
                // scaled; otherwise only the first micro cut is scaled.
                if (Micropressure <= 0.0) IFFlash = true;

                if (IFFlash)
                {
                    for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                    {
                        Micropressure = assay.MicroCuts[i, VPindx].ValueSI;
                        if (Micropressure == FEMPTY) continue;
                        Micropressure *= ratio;
                        assay.MicroCuts[i, VPindx].SetValueSI(Micropressure, false);
                    }
                }
                else
                {
                    Micropressure *= ratio;
                    assay.MicroCuts[0, VPindx].SetValueSI(Micropressure, false);
                }
            }
        }
        private void DoShiftViscBulkOnePoint(IAfamAssay assay, IAfamCutDescription wholeCut, double inputVal, IAfamPropertyInstance inst)
        {
            Dictionary<double, Dictionary<IAfamCutDescription, double>> paramToInputValues = new Dictionary<double, Dictionary<IAfamCutDescription,double>>();
            Dictionary<double, IAfamPropertyInstance> ViscosityInstance = new Dictionary<double,IAfamPropertyInstance>();
            DoShiftViscDirectFitMatchBulk(assay, paramToInputValues, ViscosityInstance);

        }

        private void DoShiftViscDirectFitMatchBulk(IAfamAssay assay, Dictionary<double, Dictionary<IAfamCutDescription, double>> ViscValues, Dictionary<double, IAfamPropertyInstance> ViscosityInstance)
        {
            Dictionary<double, double> ViscosityRatio = new Dictionary<double, double>();
            Dictionary<double, double> ViscosityDelta = new Dictionary<double, double>();
            List<double> BeforeViscValue = new List<double>();
            List<double> AfterViscValue = new List<double>();
            List<double> WholeValue = new List<double>();
            // Each key is a viscosity parameter, and only the first input value under it is used
            // as the measured value for that parameter.
            foreach (double param in ViscValues.Keys.ToList())
            {
                Dictionary<IAfamCutDescription, double> InputData = ViscValues[param];
                if (InputData.Count() == 0) continue;
                //Find the matched viscosity data in assay
                IAfamPropertyInstance findInstance = null;
                // Looks for the merged raw KinematicViscosity instance whose parameter matches the
                // key within AFAMPreDefineValue.Tol.
                var FitInstanceInAssay = assay.MergedRawData.Properties.PropertyInstancesForProperty("KinematicViscosity");
                if (FitInstanceInAssay.Any())
                {
                    foreach (var instance in FitInstanceInAssay)
                    {
                        if (Math.Abs(instance.Parameter.ValueSI - param) < AFAMPreDefineValue.Tol)
                        {
                            findInstance = instance;
                            break;
                        }
                    }
                }


                double WholeViscValue = -1.0;
                var WholeV = assay.BulkProperty(findInstance);
                if (WholeV != null && WholeV.VType == AfamValueType.Float)
                    WholeViscValue = WholeV.ValueSI;

                // WholeViscValue stays -1.0 unless the bulk value exists and is a Float, and this
                // parameter is then skipped.
                if (WholeViscValue == -1.0)
                {
                    continue;
                }

                // Measured and bulk values both pass through PC_ViscosityIndex3 before their
                // difference is taken, so the shift is applied in that transformed scale.
                WholeViscValue = PC_ViscosityIndex3(WholeViscValue);

                List<double> Ratios = new List<double>();
                List<double> Deltas = new List<double>();
                List<double> AbsError = new List<double>();

                double viscbefore = InputData.First().Value;
                viscbefore = PC_ViscosityIndex3(viscbefore);
                Ratios.Add(viscbefore / WholeViscValue);
                AbsError.Add(viscbefore - WholeViscValue);

                BeforeViscValue.Add(param);
                WholeValue.Add(viscbefore);
                AfterViscValue.Add(WholeViscValue);

                if (Ratios.Count == 0) continue;
                ViscosityRatio.Add(param, viscbefore / WholeViscValue);
                ViscosityDelta.Add(param, viscbefore - WholeViscValue);

            }
            if (ViscosityDelta.Count == 0) return;

            // Although named ratio, this holds the average additive delta. It is the default shift
            // if no nearest parameter is found.
            double ratio = ViscosityDelta.Values.Average();

            //Shift each viscosity instance by the delta of the nearest matched temperature
            foreach (double v in ViscosityInstance.Keys.ToList())
            {
                double min = 1E35;
                int MinIndx = -1;
                // Chooses the delta whose parameter is closest to this instance's parameter. For
                // example, with deltas at 40 and 100 and an instance at 50, the delta at 40 is
                // used.
                for (int i = 0; i < ViscosityDelta.Keys.Count(); i++)
                {
                    double dd = Math.Abs(v - ViscosityDelta.Keys.ElementAt(i));
                    if (dd < min)
                    {
                        min = dd;
                        MinIndx = i;
                    }
                }
                if (MinIndx >= 0)
                {
                    ratio = ViscosityDelta.ElementAt(MinIndx).Value;
                }

                var inst = ViscosityInstance[v];
                if (inst == null) continue;
                // The property instance's position in the micro-cut property list gives the column
                // index used below.
                int VPindx = assay.MicroCuts.Properties.IndexOf(inst);

                // Micro cuts at or below _pureIndex are left unchanged.
                for (int i = _pureIndex + 1; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    if (assay.MicroCuts[i, VPindx].ValueSI == FEMPTY) continue;
                    // The shifted value is capped at the double natural logarithm of 9.9E+34, and
                    // empty cells are skipped.
                    assay.MicroCuts[i, VPindx].ValueSI = Math.Min(assay.MicroCuts[i, VPindx].ValueSI + ratio, Math.Log(Math.Log(9.9E+34)));
                }
            }

        }




    }
}
