/*
 * Estimates paraffin, naphthene and aromatic percentages for an assay's microcuts, then reads them
 * back for later use. PopulatePNA records which of these properties have input data and estimates
 * a volume-percent split for each cut from density, molecular weight, boiling temperature,
 * refractive index and sulfur. It interpolates those points onto the microcuts, normalises them,
 * converts them to weight percent and writes both bases into the microcut property table.
 * GetMicrocutPnaInfo reads one complete basis from that table, clamped to 0–100, plus per-microcut
 * conversion factors to the other basis when any of its properties exist. Both methods find
 * properties by position in the microcut property list and use -1 for a property the assay lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Fills the assay's microcut paraffin, naphthene and aromatic properties and reports which
        /// of the six had input summary data. The flags describe input data only, not whether
        /// estimation ran. PNAMCval maps each microcut property index to the values written, and
        /// stays empty when the assay is null or too few cuts could be parameterised.
        /// </summary>
        private void PopulatePNA(
            IAfamAssay assay,
            out bool ParaExptDataAvailable,
            out bool NaphExptDataAvailable,
            out bool AromExptDataAvailable,
            out bool ParaExptDataAvailableWt,
            out bool NaphExptDataAvailableWt,
            out bool AromExptDataAvailableWt,
            out Dictionary<int, List<double>> PNAMCval)
        {
            // Outputs are set before the null check so every return path leaves them assigned, as
            // out parameters require.
            ParaExptDataAvailable = false;
            NaphExptDataAvailable = false;
            AromExptDataAvailable = false;
            ParaExptDataAvailableWt = false;
            NaphExptDataAvailableWt = false;
            AromExptDataAvailableWt = false;

            PNAMCval = new Dictionary<int, List<double>>();

            if (assay == null)
                return;

            double FEMPTY = PropCalculatorWrapper.FEMPTY;

            // A property counts as measured when its input summary data has at least one entry.
            // The check runs before any estimation, so the flags reflect the input rather than the
            // values written below.
            var inputFracVolDict = GetInputSummaryDataWithCutInfo(assay, "ParaffinsByVol");
            if (inputFracVolDict.Count() > 0)
            {
                ParaExptDataAvailable = true;
            }
            var inputFracVolDict2 = GetInputSummaryDataWithCutInfo(assay, "NaphthenesByVol");
            if (inputFracVolDict2.Count() > 0)
            {
                NaphExptDataAvailable = true;
            }
            var inputFracVolDict3 = GetInputSummaryDataWithCutInfo(assay, "AromByVol");
            if (inputFracVolDict3.Count() > 0)
            {
                AromExptDataAvailable = true;
            }

            var inputFracVolDict4 = GetInputSummaryDataWithCutInfo(assay, "ParaffinsByWt");
            if (inputFracVolDict4.Count() > 0)
            {
                ParaExptDataAvailableWt = true;
            }
            var inputFracVolDict5 = GetInputSummaryDataWithCutInfo(assay, "NaphthenesByWt");
            if (inputFracVolDict5.Count() > 0)
            {
                NaphExptDataAvailableWt = true;
            }
            var inputFracVolDict6 = GetInputSummaryDataWithCutInfo(assay, "AromByWt");
            if (inputFracVolDict6.Count() > 0)
            {
                AromExptDataAvailableWt = true;
            }

            // Each cut in this list becomes one point of the boiling-temperature profile built in
            // the loop below.
            List<IAfamCutDescription> listCuts = AddFullRangeCuts(assay);

            // These instances are recut per cut by ReCutProperty to give each cut's bulk
            // properties.
            IAfamPropertyInstance stdLiqDen = assay.CreatePropertyInstance("StdLiquidDensity");
            IAfamPropertyInstance molWt = assay.CreatePropertyInstance("MolecularWeight");
            IAfamPropertyInstance centrBT = assay.CreatePropertyInstance("CentroidBoilTemp");
            IAfamPropertyInstance refrIdx = assay.CreatePropertyInstance("RefractIdx");
            IAfamPropertyInstance sulWt = assay.CreatePropertyInstance("SulfurByWt");
            IAfamPropertyInstance paraVol = assay.CreatePropertyInstance("ParaffinsByVol");
            IAfamPropertyInstance naphVol = assay.CreatePropertyInstance("NaphthenesByVol");
            IAfamPropertyInstance aromVol = assay.CreatePropertyInstance("AromByVol");
            IAfamPropertyInstance cutYield = assay.CreatePropertyInstance("CutYieldByVol");

            // These are deferred LINQ queries over the microcut property set, so each later Any,
            // Count or First re-runs the lookup.
            var listPNV = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByVol") select propInst;
            var listNNV = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByVol") select propInst;
            var listANV = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByVol") select propInst;

            var listPNW = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByWt") select propInst;
            var listNNW = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByWt") select propInst;
            var listANW = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByWt") select propInst;

            String methodType = listPNV.Any() ? listPNV.First().Property.EstimationMethod : null;

            // The refractive-index instance's parameter is fixed at 20.0 before any recut, so
            // every cut's RI is read against that same parameter value.
            refrIdx.Parameter.ValueSI = (20.0);
            // prop5 holds the centroid boiling temperature of each usable cut, and propP, propN
            // and propA hold the matching estimated volume percents. The lists ending in r receive
            // the same quantities interpolated onto the microcuts.
            List<double> prop5 = new List<double>();
            List<double> propP = new List<double>();
            List<double> propN = new List<double>();
            List<double> propA = new List<double>();

            List<double> propPr = new List<double>();
            List<double> propNr = new List<double>();
            List<double> propAr = new List<double>();
            double propA0i = -1.0;
            PrintOutTime("PNA Section 1", true);
            //First parameterise the feeds using the method of PC_EstimateRefractIdx and Blend_EstimateNaphthenicByNDM
            //Results are then saved in the microcuts

            for (int i = 0; i < listCuts.Count(); i++)
            {
                IAfamCutDescription cut = listCuts.ElementAt(i);

                double StdLiqDen = ReCutProperty(assay, stdLiqDen, cut);
                double MolWt = ReCutProperty(assay, molWt, cut);
                double CentrBD = ReCutProperty(assay, centrBT, cut);
                double sulSpec = ReCutProperty(assay, sulWt, cut);
                double cutYieldVal = ReCutProperty(assay, cutYield, cut);

                // Missing sulfur is treated as zero so the NDM estimate can still run.
                if (sulSpec == FEMPTY)
                    sulSpec = 0.0;

                double RI = ReCutProperty(assay, refrIdx, cut);

                // Without a measured refractive index, one is estimated from density, molecular
                // weight and the boiling temperature shifted by 273.15 (Celsius to kelvin).
                if (RI == FEMPTY)
                {
                    RI = PC_EstimateRefractIdx(CentrBD + 273.15, StdLiqDen, MolWt);
                }

                double Paraff = FEMPTY;
                double Naph = FEMPTY;
                double Arom = FEMPTY;
                // Cuts boiling below 40 are taken as entirely paraffinic and skip the NDM
                // estimate.
                if (CentrBD < 40.0)
                {
                    Paraff = 100.0;
                    Naph = (0.0);
                    Arom = (0.0);
                }
                else
                {
                    // Naph and Arom enter as FEMPTY and are passed by ref for the estimator to
                    // overwrite.
                    Blend_EstimateNaphthenicByNDM(RI, MolWt, StdLiqDen, sulSpec,
                                                       CentrBD, ref Naph, ref Arom);

                    if (Naph < 0)
                        Naph = 0;
                    if (Arom < 0)
                        Arom = 0;

                    // When naphthenes and aromatics together exceed 100, they are rescaled to sum
                    // to 100, leaving no paraffins: Naph 70 and Arom 50 become 58.33 and 41.67, so
                    // Paraff is 0. Otherwise paraffins take the remainder, e.g. Naph 20 and Arom
                    // 15 give Paraff 65.
                    var sumNaphArom = Naph + Arom;
                    if (sumNaphArom > 100.0)
                    {
                        Naph = 100.0 * Naph / sumNaphArom;
                        Arom = 100.0 * Arom / sumNaphArom;
                    }
                    Paraff = 100.0 - Naph - Arom;

                    // These clamps keep each of the three values within 0 to 100 after the
                    // rescale.
                    if (Paraff > 100.0) Paraff = 100.0;
                    if (Naph > 100.0) Naph = 100.0;
                    if (Arom > 100.0) Arom = 100.0;

                    if (Paraff < 0.0) Paraff = 0.0;
                    if (Naph < 0.0) Naph = 0.0;
                    if (Arom < 0.0) Arom = 0.0;
                }
                // Only cuts with a known boiling temperature become interpolation points, so the
                // three composition lists stay the same length as prop5.
                if (CentrBD != FEMPTY)
                {
                    prop5.Add(CentrBD);
                    propP.Add(Paraff);
                    propN.Add(Naph);
                    propA.Add(Arom);
                    propA0i = Arom;
                }
            }

            //Interpolate parameterised feed over micro-cut ranges
            var WtArray = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
            // Microcut centroid temperatures are shifted down by 273.15 to match the scale of
            // prop5, which serves as the x axis for interpolation.
            var WtList = new List<double>();
            for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
            {
                WtList.Add(WtArray[i] - 273.15);
            }
            // At least three points per component are needed before interpolating. With fewer, the
            // method returns after setting the flags, writing no microcut values and leaving
            // PNAMCval empty.
            if (propP.Count() > 2 && propN.Count() > 2 && propA.Count > 2)
            {

                GetMicroCutProperty(prop5, propP, WtList, propPr, "ParaffinsByVol", assay);

                GetMicroCutProperty(prop5, propN, WtList, propNr, "NaphthenesByVol", assay);

                GetMicroCutProperty(prop5, propA, WtList, propAr, "AromByVol", assay);
            }
            else
                return;

            // Each index is the position of the first matching microcut property, or -1 when the
            // assay has none; a component at -1 is neither written nor collected below.
            int paraPropIndex = -1;
            if (listPNV.Count() > 0)
                paraPropIndex = assay.MicroCuts.Properties.IndexOf(listPNV.First());
            int aromPropIndex = -1;
            if (listANV.Count() > 0)
                aromPropIndex = assay.MicroCuts.Properties.IndexOf(listANV.First());
            int naphPropIndex = -1;
            if (listNNV.Count() > 0)
                naphPropIndex = assay.MicroCuts.Properties.IndexOf(listNNV.First());

            int paraPropIndex2 = -1;
            if (listPNW.Count() > 0)
                paraPropIndex2 = assay.MicroCuts.Properties.IndexOf(listPNW.First());
            int naphPropIndex2 = -1;
            if (listNNW.Count() > 0)
                naphPropIndex2 = assay.MicroCuts.Properties.IndexOf(listNNW.First());
            int aromPropIndex2 = -1;
            if (listANW.Count() > 0)
                aromPropIndex2 = assay.MicroCuts.Properties.IndexOf(listANW.First());

            double[] stdLiqDenArray = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");

            // T0 is the boiling temperature of the first parameterised cut and decides which end
            // of the profile fills a microcut whose interpolated values sum to zero.
            double T0 = prop5[0];
            List<double> paraVolMC = new List<double>();
            List<double> naphVolMC = new List<double>();
            List<double> aromVolMC = new List<double>();
            List<double> paraWtMC = new List<double>();
            List<double> naphWtMC = new List<double>();
            List<double> aromWtMC = new List<double>();
            for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
            {
                try
                {
                    double Total = propPr[i] + propNr[i] + propAr[i];
                    // A zero sum means interpolation gave nothing for this microcut. It then takes
                    // the first point's split when its temperature is at or below T0, and the last
                    // point's otherwise.
                    if (Total == 0.0)
                    {
                        int fIndex = 0;
                        if (WtList[i] <= T0)
                            fIndex = 0;
                        else
                            fIndex = prop5.Count - 1;

                        propPr[i] = propP[fIndex];
                        propNr[i] = propN[fIndex];
                        propAr[i] = propA[fIndex];
                        Total = propPr[i] + propNr[i] + propAr[i];
                    }

                    //Normalise ratios
                    double Pres = propPr[i];
                    double Nres = propNr[i];
                    double Ares = propAr[i];

                    // Each factor turns a volume percent into a relative weight. It is a quadratic
                    // in microcut temperature, with separate coefficients per component, times
                    // NBS_RO60 divided by the microcut's standard liquid density.
                    double denWtTo60 = (0.6269001313175870 + 0.00074903106722023 * WtList[i] + (-5.88245929236379e-07) * WtList[i] * WtList[i]) * NBS_RO60 / stdLiqDenArray[i];
                    double denWtTo60Nd = (0.7322027390419040 + 0.000478439315084748 * WtList[i] + (-4.18892166026378e-07) * WtList[i] * WtList[i]) * NBS_RO60 / stdLiqDenArray[i];
                    double denWtTo60Ad = (0.8927 + 0.00006 * WtList[i] + (-0.00000002) * WtList[i] * WtList[i]) * NBS_RO60 / stdLiqDenArray[i];

                    double wPres = Pres * denWtTo60;
                    double wNres = Nres * denWtTo60Nd;
                    double wAres = Ares * denWtTo60Ad;
                    double sumViaWt = wPres + wNres + wAres;

                    // Both splits are rescaled to sum to 100. Volume 60, 30, 10 stays unchanged,
                    // while with factors 0.9, 1.0 and 1.1 the weights 54, 30, 11 sum to 95 and
                    // become about 56.84, 31.58 and 11.58.
                    if (Total != 0.0)
                    {
                        Pres = Pres * 100.0 / Total;
                        Nres = Nres * 100.0 / Total;
                        Ares = Ares * 100.0 / Total;
                    }

                    if (sumViaWt != 0.0)
                    {
                        wPres = wPres * 100.0 / sumViaWt;
                        wAres = wAres * 100.0 / sumViaWt;
                        wNres = wNres * 100.0 / sumViaWt;
                    }
                    // Values are written to the microcut table and collected in the same pass, so
                    // each list holds one entry per microcut that reached this point.
                    if (paraPropIndex > -1)
                    {
                        assay.MicroCuts[i, paraPropIndex].ValueSI = (Pres);
                        paraVolMC.Add(Pres);
                    }
                    if (naphPropIndex > -1)
                    {
                        assay.MicroCuts[i, naphPropIndex].ValueSI = (Nres);
                        naphVolMC.Add(Nres);
                    }
                    if (aromPropIndex > -1)
                    {
                        assay.MicroCuts[i, aromPropIndex].ValueSI = (Ares);
                        aromVolMC.Add(Ares);
                    }
                    if (paraPropIndex2 > -1)
                    {
                        assay.MicroCuts[i, paraPropIndex2].ValueSI = (wPres);
                        paraWtMC.Add(wPres);
                    }
                    if (aromPropIndex2 > -1)
                    {
                        assay.MicroCuts[i, aromPropIndex2].ValueSI = (wAres);
                        aromWtMC.Add(wAres);
                    }

                    if (naphPropIndex2 > -1)
                    {
                        assay.MicroCuts[i, naphPropIndex2].ValueSI = (wNres);
                        naphWtMC.Add(wNres);
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one microcut is shown in a message box, and the loop moves on
                    // to the next microcut.
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }

            // Results are keyed by property index. Properties the assay lacks all share key -1, so
            // the last such assignment in this order is the one kept.
            PNAMCval[paraPropIndex] = paraVolMC;
            PNAMCval[naphPropIndex] = naphVolMC;
            PNAMCval[aromPropIndex] = aromVolMC;
            PNAMCval[paraPropIndex2] = paraWtMC;
            PNAMCval[naphPropIndex2] = naphWtMC;
            PNAMCval[aromPropIndex2] = aromWtMC;
        }

        /// <summary>
        /// Reads back one complete paraffin, naphthene and aromatic set from the microcuts. It
        /// returns false, with pnaInfo null, when neither the volume set nor the weight set is
        /// complete.
        /// </summary>
        private bool GetMicrocutPnaInfo(IAfamAssay assay, out MicrocutPnaInfo pnaInfo)
        {
            pnaInfo = null;

            var listPNV = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByVol") select propInst;
            var listNNV = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByVol") select propInst;
            var listANV = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByVol") select propInst;
            var listPNW = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByWt") select propInst;
            var listNNW = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByWt") select propInst;
            var listANW = from propInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByWt") select propInst;

            int para = -1;
            if (listPNV.Count() > 0)
                para = assay.MicroCuts.Properties.IndexOf(listPNV.First());
            int naph = -1;
            if (listNNV.Count() > 0)
                naph = assay.MicroCuts.Properties.IndexOf(listNNV.First());
            int arom = -1;
            if (listANV.Count() > 0)
                arom = assay.MicroCuts.Properties.IndexOf(listANV.First());
            int para2 = -1;
            if (listPNW.Count() > 0)
                para2 = assay.MicroCuts.Properties.IndexOf(listPNW.First());
            int naph2 = -1;
            if (listNNW.Count() > 0)
                naph2 = assay.MicroCuts.Properties.IndexOf(listNNW.First());
            int arom2 = -1;
            if (listANW.Count() > 0)
                arom2 = assay.MicroCuts.Properties.IndexOf(listANW.First());

            // The volume basis wins when complete; the weight basis is used only when all three
            // weight properties exist and the volume set is not complete. partial and partial2
            // record whether any property of each basis exists.
            bool byVol = para > -1 && naph > -1 && arom > -1;
            bool byWt = para2 > -1 && naph2 > -1 && arom2 > -1 && !byVol;

            bool partial = para > -1 || naph > -1 || arom > -1;
            bool partial2 = para2 > -1 || naph2 > -1 || arom2 > -1;

            if (!byVol && !byWt)
                return false;

            double[] paraffinsDouble;
            double[] naphthensDouble;
            double[] aromaticsDouble;
            if (byVol)
            {
                paraffinsDouble = GetAfamProps(assay.MicroCuts, "ParaffinsByVol");
                naphthensDouble = GetAfamProps(assay.MicroCuts, "NaphthenesByVol");
                aromaticsDouble = GetAfamProps(assay.MicroCuts, "AromByVol");
            }
            else
            {
                paraffinsDouble = GetAfamProps(assay.MicroCuts, "ParaffinsByWt");
                naphthensDouble = GetAfamProps(assay.MicroCuts, "NaphthenesByWt");
                aromaticsDouble = GetAfamProps(assay.MicroCuts, "AromByWt");
            }

            // Values in the arrays returned by GetAfamProps are clamped to 0 to 100 before being
            // passed on.
            for (int i = 0; i < paraffinsDouble.Length; i++)
            {
                paraffinsDouble[i] = Math.Min(Math.Max(0, paraffinsDouble[i]), 100);
                naphthensDouble[i] = Math.Min(Math.Max(0, naphthensDouble[i]), 100);
                aromaticsDouble[i] = Math.Min(Math.Max(0, aromaticsDouble[i]), 100);
            }

            double[] otherPara = null;
            double[] otherNaph = null;
            double[] otherArom = null;
            // Conversion factors are built only when the basis not chosen has at least one
            // property; otherwise the three arrays stay null. They use the same temperature
            // quadratic and density ratio as PopulatePNA.
            if ((byVol && partial2) || (byWt && partial))
            {
                double[] stdLiqDenArray = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                double[] WtArray = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
                otherPara = new double[assay.MicroCuts.Cuts.Length];
                otherNaph = new double[assay.MicroCuts.Cuts.Length];
                otherArom = new double[assay.MicroCuts.Cuts.Length];
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    double temp = WtArray[i] - 273.15;
                    otherPara[i] = (0.6269001313175870 + 0.00074903106722023 * temp + (-5.88245929236379e-07) * temp * temp) * NBS_RO60 / stdLiqDenArray[i];
                    otherNaph[i] = (0.7322027390419040 + 0.000478439315084748 * temp + (-4.18892166026378e-07) * temp * temp) * NBS_RO60 / stdLiqDenArray[i];
                    otherArom[i] = (0.8927 + 0.00006 * temp + (-0.00000002) * temp * temp) * NBS_RO60 / stdLiqDenArray[i];
                }
            }

            //Every thing checks out; pnaInfo is good

            pnaInfo = new MicrocutPnaInfo(byVol, paraffinsDouble, naphthensDouble, aromaticsDouble,
                                           otherPara, otherNaph, otherArom);
            return true;
        }
    }
}
