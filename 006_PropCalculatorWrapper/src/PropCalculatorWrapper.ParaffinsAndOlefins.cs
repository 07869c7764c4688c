using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Wrapper for the Property Calculator
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// From the Step 1 results calculates the final PNA values
        /// </summary>
        /// <param name="assay">input assay</param>
        /// <param name="basetype">'wt' or 'vol'</param>
        /// <param name="ratio">Ratio of the total pure property distribution for the shifting cut ranges</param>
        /// <param name="PNABulkValues">the selected input data should remain same. The Step 2 generated PNA values are appended for the other PNA cases </param>
        private void DoShiftingBulkPNA_Step2(IAfamAssay assay, string basetype, double[] ratio, double[] PNABulkValues)
        {
            string[] vol = new string[] { "ParaffinsByVol", "NaphthenesByVol", "AromByVol" }; // depends on the generic properties basis vol/wt
            string[] wt = new string[] { "ParaffinsByWt", "NaphthenesByWt", "AromByWt" }; // depends on the generic properties basis vol/wt

            string[] sel = vol;
            // A basis text containing "WT" in any letter case selects the weight-basis names, and
            // anything else falls back to volume. The index order P, N, A in sel must match the
            // order of ratio and PNABulkValues.
            if (basetype.ToUpperInvariant().Contains("WT"))
                sel = wt;
            //index of maximum value in ratio

            int maxindex = ratio.ToList().IndexOf(ratio.Max());
            //index of minimum value in ratio
            int minindex = ratio.ToList().IndexOf(ratio.Min());


            int idxP = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty(sel[0]).FirstOrDefault());
            int idxN = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty(sel[1]).FirstOrDefault());
            int idxA = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty(sel[2]).FirstOrDefault());


            // fill property value of the type with Maximum share of pure property using PNABulkValues from Step1
            if (maxindex == 0)
            {
                ShiftOneProperty(assay, sel[0], PNABulkValues[0]);//Paraffins
                // calcualte the other 2 PNA and adjust with the recieved original input
                RenormalizeMissingPNA(assay, idxP, idxN, idxA);

                // Naphthenes have the smallest share here, so Aromatics is the middle one shifted
                // now and Naphthenes goes last.
                if (minindex == 1)
                {
                    ShiftOneProperty(assay, sel[2], PNABulkValues[2]);//Aromatics
                    CalculateMissingPNA(assay, idxP, idxA, idxN);//Napthenes
                }
                else
                {
                    ShiftOneProperty(assay, sel[1], PNABulkValues[1]);//Naphthenes.
                    CalculateMissingPNA(assay, idxP, idxN, idxA);//Aromatics
                }
            }
            else if (maxindex == 1)
            {
                ShiftOneProperty(assay, sel[1], PNABulkValues[1]);//Napthenes
                // calcualte the other 2 PNA and adjust with the recieved original input
                RenormalizeMissingPNA(assay, idxN, idxP, idxA);

                // Aromatics have the smallest share here, so Paraffins is shifted and Aromatics
                // goes last.
                if (minindex == 2)
                {
                    ShiftOneProperty(assay, sel[0], PNABulkValues[0]);//Paraffins
                    CalculateMissingPNA(assay, idxP, idxN, idxA);
                }
                else
                {
                    ShiftOneProperty(assay, sel[2], PNABulkValues[2]);//Aromatics
                    CalculateMissingPNA(assay, idxN, idxA, idxP);
                }
            }
            else if (maxindex == 2)
            {
                ShiftOneProperty(assay, sel[2], PNABulkValues[2]);//Aromatics
                // calcualte the other 2 PNA and adjust with the recieved original input
                RenormalizeMissingPNA(assay, idxA, idxN, idxP);

                // Paraffins have the smallest share here, so Naphthenes is shifted and Paraffins
                // goes last.
                if (minindex == 0)
                {
                    ShiftOneProperty(assay, sel[1], PNABulkValues[1]);
                    CalculateMissingPNA(assay, idxA, idxN, idxP);
                }
                else
                {
                    ShiftOneProperty(assay, sel[0], PNABulkValues[0]);
                    CalculateMissingPNA(assay, idxP, idxA, idxN);
                }
            }
        }

        /// <summary>
        ///  Normalizes the Isoparaffins and Nparaffins so that they sum to Paraffins on the whole crude cut.
        /// </summary>
        /// <param name="assay">The IAfamAssay.</param>
        private void NormalizeIsoparaffinNparaffin(IAfamAssay assay)
        {
            // Get the whole crude cut
            IAfamCutDescription wc = GetWholeCrude(assay);
            if (wc == null) return;
            IAfamPropertiesForCutsTable data = assay.MergedRawData;

            // Get necessary property indices

            int idxPTotalByVol = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByVol").FirstOrDefault());
            int idxnPTotalByVol = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("nParaffinsByVol").FirstOrDefault());
            int idxiPTotalByVol = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("isoParaffinsByVol").FirstOrDefault());

            // The n- and iso-paraffin columns are created before the total is checked, so they
            // exist afterwards even when the method returns early for a missing total.
            if (idxnPTotalByVol < 0) // if n-para is not in the calc instance/characterized, create an instance
            {
                IAfamPropertyInstance nparainst = assay.MicroCuts.Properties.CreatePropertyInstance("nParaffinsByVol");
                idxnPTotalByVol = assay.MicroCuts.Properties.IndexOf(nparainst);
            }

            if (idxiPTotalByVol < 0) // if iso-para is not in the calc instance/characterized, create an instance
            {
                IAfamPropertyInstance isoparainst = assay.MicroCuts.Properties.CreatePropertyInstance("isoParaffinsByVol");
                idxiPTotalByVol = assay.MicroCuts.Properties.IndexOf(isoparainst);
            }

            if (idxPTotalByVol < 0) return;
            // repeat normalization for weight basis PNA

            int idxPTotalByWt = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByWt").FirstOrDefault());
            int idxnPTotalByWt = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("nParaffinsByWt").FirstOrDefault());
            int idxiPTotalByWt = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("isoParaffinsByWt").FirstOrDefault());

            if (idxnPTotalByWt < 0)
            {
                IAfamPropertyInstance nparainst = assay.MicroCuts.Properties.CreatePropertyInstance("nParaffinsByWt");
                idxnPTotalByWt = assay.MicroCuts.Properties.IndexOf(nparainst);
            }

            if (idxiPTotalByWt < 0)
            {
                IAfamPropertyInstance isoparainst = assay.MicroCuts.Properties.CreatePropertyInstance("isoParaffinsByWt");
                idxiPTotalByWt = assay.MicroCuts.Properties.IndexOf(isoparainst);
            }

            if (idxPTotalByWt < 0) return;

            // The weight basis is normalized before the volume basis, and each basis uses only its
            // own total.
            RenormalizeiPnPTotal(assay, idxiPTotalByWt, idxnPTotalByWt, idxPTotalByWt);

            RenormalizeiPnPTotal(assay, idxiPTotalByVol, idxnPTotalByVol, idxPTotalByVol);
        }

        /// <summary>
        /// Renormalizes the iP n P total.
        /// </summary>
        /// <param name="assay">The assay.</param>
        /// <param name="idxIP">The index ip.</param>
        /// <param name="idxNP">The index np.</param>
        /// <param name="idxPTotal">The index p total.</param>
        private void RenormalizeiPnPTotal(IAfamAssay assay, int idxIP, int idxNP, int idxPTotal)
        {
            // Both the breakdown indices and the total must resolve, otherwise no cut is touched.
            if (!(idxIP >= 0 && idxNP >= 0) || idxPTotal < 0) return;
            for (int cut = 0; cut < assay.MicroCuts.Cuts.Cuts.Count(); cut++)
            {
                // check if the cut has data on iP, nP and Paraffin
                if (!(assay.MicroCuts[cut, idxIP] != null && assay.MicroCuts[cut, idxIP].VType != AfamValueType.notApplicable
                    && assay.MicroCuts[cut, idxNP] != null && assay.MicroCuts[cut, idxNP].VType != AfamValueType.notApplicable
                    && assay.MicroCuts[cut, idxPTotal] != null && assay.MicroCuts[cut, idxPTotal].VType != AfamValueType.notApplicable))
                    continue;

                // do the normalization
                double iP = assay.MicroCuts[cut, idxIP].ValueSI;
                double nP = assay.MicroCuts[cut, idxNP].ValueSI;
                double pTotal = assay.MicroCuts[cut, idxPTotal].ValueSI;
                // The split keeps the iP:nP proportion and rescales it to the total. For example,
                // iP=30, nP=10 and pTotal=50 give iP=30/40*50=37.5 and nP=10/40*50=12.5.
                if (pTotal > 0) // if the total paraffins is zero then normalization wont be possible and that will cause iP and nP to be NaN. Lets not try to normalize that cut and leave it as it is. non-zero total and iP, nP cells will tell you where to look for numerical exceptions
                {
                    assay.MicroCuts[cut, idxIP].ValueSI = iP / (iP + nP) * pTotal;
                    assay.MicroCuts[cut, idxNP].ValueSI = nP / (iP + nP) * pTotal;
                }
                else // if the total paraffins is zero then lets assum the iP(cutwise property) to also be zero as it is just a breakdown of paraffins. provide some value in the cuts so that it will not be TBD and wont create a problem in characterization
                {
                    // Zero rather than leaving the cell as it is, so the cell holds a defined
                    // value for characterization.
                    assay.MicroCuts[cut, idxIP].ValueSI = 0.0;
                    assay.MicroCuts[cut, idxNP].ValueSI = 0.0;
                }
            }
        }

        /// <summary>
        /// Distributes the pure paraffins. PMO (Olefins) are included in the total Paraffins input in the Origin files. In step 1 we distribute total P (Paraffins with Olefins) by bulk properties to all the cuts. For the cuts below the pure paraffins cut temperature we will end up with Olefin also included in the Paraffin properties. So we subtract the Olefins from the Paraffins for the cuts below pure paraffin cut.
        /// </summary>
        /// <param name="assay">The assay.</param>
        /// <returns>status.</returns>
        private bool DistributePureParaffins(IAfamAssay assay)
        {
            // The && short-circuits, so the weight basis is skipped when the volume basis fails.
            return DistributePureParaffinsByBasis(assay, "vol") && DistributePureParaffinsByBasis(assay, "wt");
        }

        /// <summary>
        /// Distributes the pure paraffins by basis "vol"/"wt"
        /// </summary>
        /// <param name="assay">The assay.</param>
        /// <param name="basis">The basis.</param>
        /// <returns>status.</returns>
        private bool DistributePureParaffinsByBasis(IAfamAssay assay, string basis)
        {
            // Set the Property names
            string PType = basis == "vol" ? "ParaffinsByVol" : "ParaffinsByWt";
            string OType = basis == "vol" ? "OlefinsByVol" : "OlefinsByWt";

            //Get the necessary properties
            IAfamPropertyInstance PropTotal = assay.CreatePropertyInstance(PType);
            IAfamPropertyInstance PropO = assay.CreatePropertyInstance(OType);

            // The post-increment lets cuts 0 through _pureIndex inclusive be processed. For
            // example, _pureIndex=2 processes cuts 0, 1 and 2 and stops at the fourth. Cuts above
            // _pureIndex are handled by PopulateOlefins.
            int tempIndex = 0;
            // Distribute Pure Para by subtracting Olefins
            foreach (IAfamCutDescription i in assay.MicroCuts.Cuts.Cuts)
            {
                if (tempIndex++ > _pureIndex) { break; }
                IAfamPropertyValue TotalP = GetPropertyValue(assay.MicroCuts, i, PropTotal);
                // Returning false here leaves the cuts already processed in this loop with olefins
                // subtracted.
                if (TotalP.VType == AfamValueType.notApplicable) return false;
                double TotalPval = TotalP.ValueSI;
                IAfamPropertyValue propO = GetPropertyValue(assay.MicroCuts, i, PropO);

                double oval = 0;
                // A not-applicable or FEMPTY olefin value counts as zero, so the paraffin value
                // stays unchanged for that cut.
                if ((propO.VType != AfamValueType.notApplicable) && (propO.ValueSI != FEMPTY)) oval = propO.ValueSI;
                TotalP.SetValueSI(TotalPval - oval);
            }
            return true;
        }

        /// <summary>
        /// Bifurcates Paraffins into Par and Olefins.
        /// </summary>
        /// <param name="assay">The assay.</param>
        /// <param name="basis">The basis of PNA (vol/wt).</param>
        /// <returns>
        /// Rection split ratio
        /// </returns>
        /// <remarks>
        /// Reaction equation: Cut1 + Cut2 = sum(Cut i, i=1::125) (1-step1), where (1-step1) = (A - B * r) * C; A = Cut1 + r * Cut2; B = CutYieldPerVol; C = FracLV (PNA); r = x10 / x20, Cut1=[Cut properties]blend over [cuts <= Cut1Top], Cut2=[Cut properties]blend over [cuts > Cut1Top].
        /// </remarks>
        private double[] PORatio(IAfamAssay assay, string basis)
        {
            // Set the property names
            string YType = basis == "vol" ? "CutYieldByVol" : "CutYieldByWt";
            string PType = basis == "vol" ? "ParaffinsByVol" : "ParaffinsByWt";
            string OType = basis == "vol" ? "OlefinsByVol" : "OlefinsByWt";

            // Define Cut1
            double Cut1Top = assay.MicroCuts.Cuts.Cuts.ElementAt(_pureIndex).UpperTemperature.ValueSI;
            IAfamCutDescription Cut1 = assay.CreateCut();
            Cut1.LowerTemperature.SetValueSI(IBP);
            Cut1.UpperTemperature.SetValueSI(Cut1Top);

            // Define Cut2
            IAfamCutDescription Cut2 = assay.CreateCut();
            Cut2.LowerTemperature.SetValueSI(Cut1Top);
            Cut2.UpperTemperature.SetValueSI(FBP);

            // Get the necessary properties
            IAfamPropertyInstance propYield = assay.CreatePropertyInstance(YType);
            IAfamPropertyInstance propP = assay.CreatePropertyInstance(PType);
            IAfamPropertyInstance propO = assay.CreatePropertyInstance(OType);

            // Re-calculate Cut1 properties by aggregation
            double A1 = ReCutProperty(assay, propYield, Cut1) / 100; // Convert unit from vol pct to fraction
            double P1 = ReCutProperty(assay, propP, Cut1);
            double O1 = ReCutProperty(assay, propO, Cut1);

            // Re-calculate Cut2 properties by aggregation
            double A2 = ReCutProperty(assay, propYield, Cut2) / 100; // Convert unit from vol pct to fraction
            double P2 = ReCutProperty(assay, propP, Cut2);

            double P = BulkInputValue(assay, PType);
            double O = BulkInputValue(assay, OType);
            // This is the ratio of the bulk input paraffins to the bulk input olefins of the
            // selected basis. A zero olefin bulk value makes r infinite, which is why the caller
            // checks for positive bulk values first.
            double r = P / O;

            // Solve the equation
            double OC1 = (r * A1 * O1 + r * A2 * P2 - A1 * P1) / (A2 + r * A2);
            double PC2 = P2 - OC1;

            // The two elements always add up to 1, since (OC1 + P2 - OC1) / P2 = 1. For example,
            // OC1=4 and P2=20 give {0.2, 0.8}.
            double[] Ratio = { OC1 / P2, PC2 / P2 };
            return Ratio;
        }

        /// <summary>
        /// Populates the olefins for the cuts.
        /// </summary>
        /// <param name="assay">The assay.</param>
        private void PopulateOlefins(IAfamAssay assay)
        {
            // This runs first so the cuts up to _pureIndex already have olefins subtracted before
            // the cuts above it are split below.
            if (!DistributePureParaffins(assay)) return;
            // Get the whole crude cut
            IAfamCutDescription wc = GetWholeCrude(assay);
            if (wc == null) return;
            IAfamPropertiesForCutsTable data = assay.MergedRawData;
            double[] OlefinsIn = new double[2];
            double[] ParaffinsIn = new double[2];
            string[] propOlefinsName = new string[2] { "ParaffinsByVol", "OlefinsByVol" };
            string[] propParaffinsName = new string[2] { "ParaffinsByWt", "OlefinsByWt" };

            for (int i = 0; i < 2; i++)
            {
                OlefinsIn[i] = 0;
                ParaffinsIn[i] = 0;
            }

            foreach (IAfamPropertyInstance propinstance in data.Properties.PropertyInstances)
            {
                // Only whole-crude values of type entered are taken as bulk input. Others leave
                // the zero set above.
                IAfamPropertyValue val = data[wc, propinstance];
                if (propinstance.Property.Name.Equals(propOlefinsName[0]) && (val != null) && (val.VType == AfamValueType.entered)) OlefinsIn[0] = val.ValueSI;
                if (propinstance.Property.Name.Equals(propOlefinsName[1]) && (val != null) && (val.VType == AfamValueType.entered)) OlefinsIn[1] = val.ValueSI;

                if (propinstance.Property.Name.Equals(propParaffinsName[0]) && (val != null) && (val.VType == AfamValueType.entered)) ParaffinsIn[0] = val.ValueSI;
                if (propinstance.Property.Name.Equals(propParaffinsName[1]) && (val != null) && (val.VType == AfamValueType.entered)) ParaffinsIn[1] = val.ValueSI;
            }
            // populate

            string basis = "vol";

            // The volume pair is used whenever either of its two values is positive. Otherwise the
            // weight pair is used.
            if (OlefinsIn.Sum() > 0.0) basis = "vol";
            else basis = "wt";

            string[] names = null;
            double[] OP = null;

            if (basis == "vol")
            {
                names = propOlefinsName;
                OP = OlefinsIn;
            }
            else
            {
                names = propParaffinsName;
                OP = ParaffinsIn;
            }

            // Both values of the chosen pair must be positive. This also keeps the divisor of r in
            // PORatio from being zero.
            if (OP[0] <= 0.0 || OP[1] <= 0.0) return; // nothing to split without both bulk values

            double[] OlefinRatio = PORatio(assay, basis);
            // Both volume and weight cells are scaled below with these two factors, whichever
            // basis produced them.
            var p = OlefinRatio[0]; // Paraffin Ratio in pure cut
            var o = OlefinRatio[1]; // Olefin Ratio in pure cut

            int idxP = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByVol").FirstOrDefault());
            int idxO = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("OlefinsByVol").FirstOrDefault());
            if (idxO < 0)
            {
                IAfamPropertyInstance propinstance = assay.MicroCuts.Properties.CreatePropertyInstance("OlefinsByVol");
                idxO = assay.MicroCuts.Properties.IndexOf(propinstance);
            }

            if (idxP < 0) return;

            int idxP1 = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByWt").FirstOrDefault());
            int idxO1 = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("OlefinsByWt").FirstOrDefault());
            if (idxO1 < 0)
            {
                IAfamPropertyInstance propinstance = assay.MicroCuts.Properties.CreatePropertyInstance("OlefinsByWt");
                idxO1 = assay.MicroCuts.Properties.IndexOf(propinstance);
            }

            if (idxP1 < 0) return;

            // Only cuts above _pureIndex are split. The cuts up to and including it were handled
            // by DistributePureParaffins.
            for (int cut = _pureIndex + 1; cut < assay.MicroCuts.Cuts.Cuts.Count(); cut++)
            {
                double valP = 0;

                // A paraffin cell that is not entered counts as zero, so such a cell is
                // overwritten with 0 below, and its olefin value becomes 0 as well.
                if ((assay.MicroCuts[cut, idxP] != null) && (assay.MicroCuts[cut, idxP].VType == AfamValueType.entered)) valP = assay.MicroCuts[cut, idxP].ValueSI;

                if (assay.MicroCuts[cut, idxP] != null) assay.MicroCuts[cut, idxP].SetValueSI(valP * p); // modify Paraffins by vol

                // An olefin cell that is not entered is replaced by a new value from CreateAt
                // instead of being updated.
                if ((assay.MicroCuts[cut, idxO] != null) && (assay.MicroCuts[cut, idxO].VType == AfamValueType.entered)) assay.MicroCuts[cut, idxO].SetValueSI(valP * o); // modify Olefins by vol
                else
                {
                    IAfamPropertyValue newPropVal = assay.MicroCuts.CreateAt(cut, idxO);  // create Olefins by vol
                    newPropVal.SetValueSI(valP * o);
                }

                double valP1 = 0;

                if ((assay.MicroCuts[cut, idxP1] != null) && (assay.MicroCuts[cut, idxP1].VType == AfamValueType.entered)) valP1 = assay.MicroCuts[cut, idxP1].ValueSI;

                if (assay.MicroCuts[cut, idxP1] != null) assay.MicroCuts[cut, idxP1].SetValueSI(valP1 * p); // modify Paraffins by wt

                if ((assay.MicroCuts[cut, idxO1] != null) && (assay.MicroCuts[cut, idxO1].VType == AfamValueType.entered)) assay.MicroCuts[cut, idxO1].SetValueSI(valP1 * o); // modify Olefins by wt
                else
                {
                    IAfamPropertyValue newPropVal = assay.MicroCuts.CreateAt(cut, idxO1); // create Olefins by wt
                    newPropVal.SetValueSI(valP1 * o);
                }
            }
        }

        /// <summary>
        /// Checks whether PNA adds will to 100
        /// else due to firstguess changes and non-adjustment of aromatics, the characterizer will not honour the input cell value and distribution could be lost.
        /// </summary>
        /// <param name="assay">Afam assay</param>
        /// <returns> pass/ fail</returns>
        public bool isPNAAddUp(IAfamAssay assay)
        {
            // by default the PNA add up to 100, so return true
            bool pass = true;

            int idxP = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByVol").FirstOrDefault());
            int idxN = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByVol").FirstOrDefault());
            int idxA = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByVol").FirstOrDefault());
            for (int cut = 0; cut < (assay.MicroCuts.Cuts.Cuts.Count() - 1); cut++) // check each cut to see if there atleast one cut where the PNA doesnt add upto 100
            {
                double paraval = 0;
                if ((assay.MicroCuts[cut, idxP] != null) && (assay.MicroCuts[cut, idxP].VType == AfamValueType.entered)) paraval = assay.MicroCuts[cut, idxP].ValueSI;
                double napthval = 0;
                if ((assay.MicroCuts[cut, idxN] != null) && (assay.MicroCuts[cut, idxN].VType == AfamValueType.entered)) napthval = assay.MicroCuts[cut, idxN].ValueSI;
                double aromval = 0;
                if ((assay.MicroCuts[cut, idxA] != null) && (assay.MicroCuts[cut, idxA].VType == AfamValueType.entered)) aromval = assay.MicroCuts[cut, idxA].ValueSI;

                // The tolerance is 0.1 on the sum. For example, 60 + 25 + 14.95 = 99.95 passes,
                // and 60 + 25 + 14.8 = 99.8 fails. Values that are not entered count as zero, so
                // one missing type usually fails the cut.
                if (Math.Abs(aromval + napthval + paraval - 100.0) > 0.1) // by convention the cut wise total PNA adds up to 100 for non paraffinic feed stocks
                {
                    // One failing cut is enough to return false. The loop still visits every
                    // remaining cut.
                    pass = false; // so that caller will populate preoexisting PNA distribution to the cutwise property and adjust it to be honoured by the characterizer
                }
            }
            return pass;
        }

        /// <summary>
        ///  retrieves the current cutwise PNA distribution and copies the PNA to two working arrays so that it can consists backup and working copies each.
        /// </summary>
        /// <param name="assay">Afam assay</param>
        /// <param name="paraExptDataAvail">to test if experimental paraffin data available by vol</param>
        /// <param name="naphExptDataAvail">to test if experimental naphthenes data available by vol</param>
        /// <param name="aromExptDataAvail">to test if experimental aromatics data available by vol</param>
        /// <param name="paraExptDataAvailWt">to test if experimental paraffin data available by wt</param>
        /// <param name="naphExptDataAvailWt">to test if experimental naphthenes data available by wt</param>
        /// <param name="aromExptDataAvailWt">to test if experimental aromatics data available by wt</param>
        /// <param name="PNAMCval">To store the retrieved Bulk values</param>
        private void RetrievePopulatePNA(IAfamAssay assay, out bool paraExptDataAvail, out bool naphExptDataAvail, out bool aromExptDataAvail, out bool paraExptDataAvailWt, out bool naphExptDataAvailWt, out bool aromExptDataAvailWt, out Dictionary<int, List<double>> PNAMCval)
        {
            // initializing by default as no experimental input data available
            paraExptDataAvail = false;
            naphExptDataAvail = false;
            aromExptDataAvail = false;
            paraExptDataAvailWt = false;
            naphExptDataAvailWt = false;
            aromExptDataAvailWt = false;

            // variable to return retrieved cut wise PNA values
            PNAMCval = new Dictionary<int, List<double>>();

            // check for assay input
            if (assay == null) return;

            // test if PNA Bulk by vol input data exist
            Dictionary<IAfamCutDescription, double> inputExpParaVol = GetInputSummaryDataWithCutInfo(assay, "ParaffinsByVol");
            // A flag is true when at least one summary input exists for that property, on any cut.
            if (inputExpParaVol.Count() > 0)
            {
                paraExptDataAvail = true;
            }

            Dictionary<IAfamCutDescription, double> inputExpNaphVol = GetInputSummaryDataWithCutInfo(assay, "NaphthenesByVol");
            if (inputExpNaphVol.Count() > 0)
            {
                naphExptDataAvail = true;
            }

            Dictionary<IAfamCutDescription, double> inputExpAromVol = GetInputSummaryDataWithCutInfo(assay, "AromByVol");
            if (inputExpAromVol.Count() > 0)
            {
                aromExptDataAvail = true;
            }

            // test if PNA Bulk by weight input data exist
            Dictionary<IAfamCutDescription, double> inputExpParaWt = GetInputSummaryDataWithCutInfo(assay, "ParaffinsByWt");
            if (inputExpParaWt.Count() > 0)
            {
                paraExptDataAvailWt = true;
            }

            Dictionary<IAfamCutDescription, double> inputExpNaphWt = GetInputSummaryDataWithCutInfo(assay, "NaphthenesByWt");
            if (inputExpNaphWt.Count() > 0)
            {
                naphExptDataAvailWt = true;
            }

            Dictionary<IAfamCutDescription, double> inputExpAromWt = GetInputSummaryDataWithCutInfo(assay, "AromByWt");
            if (inputExpAromWt.Count() > 0)
            {
                aromExptDataAvailWt = true;
            }

            // Get property instances based upon PNA properties
            IEnumerable<IAfamPropertyInstance> paraffinPropslVol = assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByVol");
            IEnumerable<IAfamPropertyInstance> naphthenesPropslVol = assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByVol");
            IEnumerable<IAfamPropertyInstance> aromaticsPropslVol = assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByVol");

            IEnumerable<IAfamPropertyInstance> paraffinPropslWT = assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByWt");
            IEnumerable<IAfamPropertyInstance> naphthenesPropslWT = assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByWt");
            IEnumerable<IAfamPropertyInstance> aromaticsPropslWT = assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByWt");

            // get corresponding property indexes
            int paraff_prop_indexVol = -1;
            // -1 marks a property that MicroCuts does not contain. Its list then stays empty, and
            // no cut values are read for it.
            if (paraffinPropslVol.Count() > 0) paraff_prop_indexVol = assay.MicroCuts.Properties.IndexOf(paraffinPropslVol.First());

            int aromatics_prop_indexVol = -1;
            if (aromaticsPropslVol.Count() > 0) aromatics_prop_indexVol = assay.MicroCuts.Properties.IndexOf(aromaticsPropslVol.First());

            int naphatheses_prop_indexVol = -1;
            if (naphthenesPropslVol.Count() > 0) naphatheses_prop_indexVol = assay.MicroCuts.Properties.IndexOf(naphthenesPropslVol.First());

            int paraff_prop_indexWt = -1;
            if (paraffinPropslWT.Count() > 0) paraff_prop_indexWt = assay.MicroCuts.Properties.IndexOf(paraffinPropslWT.First());

            int naphatheses_prop_indexWt = -1;
            if (naphthenesPropslWT.Count() > 0) naphatheses_prop_indexWt = assay.MicroCuts.Properties.IndexOf(naphthenesPropslWT.First());

            int aromatics_prop_indexWt = -1;
            if (aromaticsPropslWT.Count() > 0) aromatics_prop_indexWt = assay.MicroCuts.Properties.IndexOf(aromaticsPropslWT.First());

            // floating point numbers to retrieve and store cut wise values
            List<double> paraffinsMCByVol = new List<double>();
            List<double> naphthenesMCByVol = new List<double>();
            List<double> aromaticsMCByVol = new List<double>();
            List<double> paraffinsMCByWt = new List<double>();
            List<double> naphthenesMCByWt = new List<double>();
            List<double> aromaticsMCByWt = new List<double>();

            // Parsing each cut and its corresponding PNA property and storing them
            for (int i = 0; i < assay.MicroCuts.Cuts.Length; ++i)
            {

                // Each list gets exactly one entry per cut, in cut order. Values that are not
                // entered are stored as 0, so an index into the list equals the cut index.
                if (paraff_prop_indexVol > -1)
                {
                    if ((assay.MicroCuts[i, paraff_prop_indexVol] != null) && assay.MicroCuts[i, paraff_prop_indexVol].VType == AfamValueType.entered) paraffinsMCByVol.Add(assay.MicroCuts[i, paraff_prop_indexVol].ValueSI);
                    else paraffinsMCByVol.Add(0);
                }


                if (naphatheses_prop_indexVol > -1)
                {
                    if ((assay.MicroCuts[i, naphatheses_prop_indexVol] != null) && assay.MicroCuts[i, naphatheses_prop_indexVol].VType == AfamValueType.entered) naphthenesMCByVol.Add(assay.MicroCuts[i, naphatheses_prop_indexVol].ValueSI);
                    else naphthenesMCByVol.Add(0);
                }

                if (aromatics_prop_indexVol > -1)
                {
                    if ((assay.MicroCuts[i, aromatics_prop_indexVol] != null) && assay.MicroCuts[i, aromatics_prop_indexVol].VType == AfamValueType.entered) aromaticsMCByVol.Add(assay.MicroCuts[i, aromatics_prop_indexVol].ValueSI);
                    else aromaticsMCByVol.Add(0);
                }

                if (paraff_prop_indexWt > -1)
                {
                    if ((assay.MicroCuts[i, paraff_prop_indexWt] != null) && assay.MicroCuts[i, paraff_prop_indexWt].VType == AfamValueType.entered) paraffinsMCByWt.Add(assay.MicroCuts[i, paraff_prop_indexWt].ValueSI);
                    else paraffinsMCByWt.Add(0);
                }

                if (naphatheses_prop_indexWt > -1)
                {
                    if ((assay.MicroCuts[i, naphatheses_prop_indexWt] != null) && assay.MicroCuts[i, naphatheses_prop_indexWt].VType == AfamValueType.entered) naphthenesMCByWt.Add(assay.MicroCuts[i, naphatheses_prop_indexWt].ValueSI);
                    else naphthenesMCByWt.Add(0);
                }

                if (aromatics_prop_indexWt > -1)
                {
                    if ((assay.MicroCuts[i, aromatics_prop_indexWt] != null) && assay.MicroCuts[i, aromatics_prop_indexWt].VType == AfamValueType.entered) aromaticsMCByWt.Add(assay.MicroCuts[i, aromatics_prop_indexWt].ValueSI);
                    else aromaticsMCByWt.Add(0);
                }

            }

            // Storing the retrieved properties
            PNAMCval[paraff_prop_indexVol] = paraffinsMCByVol;
            PNAMCval[naphatheses_prop_indexVol] = naphthenesMCByVol;
            PNAMCval[aromatics_prop_indexVol] = aromaticsMCByVol;
            PNAMCval[paraff_prop_indexWt] = paraffinsMCByWt;
            PNAMCval[naphatheses_prop_indexWt] = naphthenesMCByWt;
            PNAMCval[aromatics_prop_indexWt] = aromaticsMCByWt;
        }
    }
}
