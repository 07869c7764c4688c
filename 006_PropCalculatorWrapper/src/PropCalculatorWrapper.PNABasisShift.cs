/*
 * Converts and rebalances paraffin, naphthene and aromatic fractions for an assay, on both the
 * micro-cut table and the merged raw data. ConvertPNABase fills one basis (by volume or by weight)
 * from the other, cut by cut, using per-family factors built from boiling temperature and standard
 * liquid density. CallUpdateMicroCutPNA first rescales micro-cut fractions with the multipliers in
 * X and optional basis ratios through UpdateMicroCutPNA, then recuts every defined PNA value of
 * the merged raw cuts into CalculatedValues. DoShiftingBulkPNA reads the whole crude's calculated
 * fractions, fills gaps so they total about 100, and passes recut-to-stated ratios to
 * DoShiftingBulkPNA_Step2. The remaining methods look up input summary values by property name and
 * by cut temperature range.
 */
using System;
using System.Collections.Generic;
using System.Linq;



namespace BelneLia.TorroRex.PropCalculatorWrapper {
    public partial class PropCalculatorWrapper : IValvariaCalculateAssay {

        /// <summary>
        /// VolToWt true reads the by-volume fractions and writes the by-weight ones; false does the
        /// reverse. Writing happens only when the target basis has at least one property instance
        /// in the micro-cut table. Only target properties that exist are written, and the method
        /// returns true on every path.
        /// </summary>
        private bool ConvertPNABase(IValvariaAssay assay, bool VolToWt)
        {
            var ByVolP = assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByVol");
            var ByVolN = assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByVol");
            var ByVolAro = assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByVol");
            var ByWtP = assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByWt");
            var ByWtN = assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByWt");
            var ByWtAro = assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByWt");
            // Each index stays -1 when the property is absent from the micro-cut table; otherwise
            // it is the column of the first instance found for that name.
            int isPVol = -1;
            if (ByVolP.Count() > 0)
                isPVol = assay.MicroCuts.Properties.IndexOf(ByVolP.First());
            int isNVol = -1;
            if (ByVolN.Count() > 0)
                isNVol = assay.MicroCuts.Properties.IndexOf(ByVolN.First());
            int isAROVol = -1;
            if (ByVolAro.Count() > 0)
                isAROVol = assay.MicroCuts.Properties.IndexOf(ByVolAro.First());
            int isPWt = -1;
            if (ByWtP.Count() > 0)
                isPWt = assay.MicroCuts.Properties.IndexOf(ByWtP.First());
            int isNWt = -1;
            if (ByWtN.Count() > 0)
                isNWt = assay.MicroCuts.Properties.IndexOf(ByWtN.First());
            int isAROWt = -1;
            if (ByWtAro.Count() > 0)
                isAROWt = assay.MicroCuts.Properties.IndexOf(ByWtAro.First());

            // These flags are true when any one of the three families has a column on that basis,
            // so the writes below still run when only some target columns exist.
            bool bPNAVolDef = (isPVol > -1 || isNVol > -1 || isAROVol > -1);
            bool bPNAWtDef = (isPWt > -1 || isNWt > -1 || isAROWt > -1);
            double[] P, N, ARO;
            if (VolToWt)
            {
                P = GetAfamProps(assay.MicroCuts, "ParaffinsByVol");
                N = GetAfamProps(assay.MicroCuts, "NaphthenesByVol");
                ARO = GetAfamProps(assay.MicroCuts, "AromByVol");
            }
            else
            {
                P = GetAfamProps(assay.MicroCuts, "ParaffinsByWt");
                N = GetAfamProps(assay.MicroCuts, "NaphthenesByWt");
                ARO = GetAfamProps(assay.MicroCuts, "AromByWt");
            }
            // Inputs are clamped to 0..100 before conversion. The loop runs to P.Length and
            // expects N and ARO to have the same length.
            for (int j1 = 0; j1 < P.Length; j1++)
            {
                P[j1] = Math.Min(Math.Max(0, P[j1]), 100.0);
                N[j1] = Math.Min(Math.Max(0, N[j1]), 100.0);
                ARO[j1] = Math.Min(Math.Max(0, ARO[j1]), 100.0);
            }
            double[] dP = null;
            double[] dN = null;
            double[] dARO = null;
            // Only the target basis matters here: vol-to-wt needs a weight column, wt-to-vol needs
            // a volume column.
            if ((VolToWt & bPNAWtDef) || (!VolToWt & bPNAVolDef))
            {
                // SG of P, N, ARO by watson k factor method
                double[] dSG = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                double[] dBoilT = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
                dP = new double[assay.MicroCuts.Cuts.Length];
                dN = new double[assay.MicroCuts.Cuts.Length];
                dARO = new double[assay.MicroCuts.Cuts.Length];
                for (int iLoop = 0; iLoop < assay.MicroCuts.Cuts.Length; iLoop++)
                {
                    // CentroidBoilTemp is taken in kelvin and shifted to Celsius, which is the
                    // variable the quadratic fits below use.
                    double dTemp = dBoilT[iLoop] - 273.15;
                    // Each family factor is a quadratic in the Celsius boiling point, multiplied
                    // by NBS_RO60 and divided by the cut's standard liquid density. At dTemp = 0
                    // the paraffin factor reduces to 0.6269001313175874 * NBS_RO60 / dSG.
                    dP[iLoop] = (0.6269001313175874 + 0.0007490310672202282 * dTemp - 5.882459292363789 / 10000000 * dTemp * dTemp) * NBS_RO60 / dSG[iLoop];
                    dN[iLoop] = (0.7322027390419039 + 0.0004784393150847475 * dTemp - 4.188921660263776 / 10000000 * dTemp * dTemp) * NBS_RO60 / dSG[iLoop];
                    dARO[iLoop] = (0.8927 + 0.00006 * dTemp - 0.00000002 * dTemp * dTemp) * NBS_RO60 / dSG[iLoop];
                    if (VolToWt & bPNAWtDef)
                    {
                        // Multiplying each volume percent by its factor gives amounts in
                        // proportion to weight; dTotal holds their sum for the normalisation that
                        // follows.
                        double dTotalVal = P[iLoop] * dP[iLoop];
                        double dTotalVal2 = N[iLoop] * dN[iLoop];
                        double dTotalVal3 = ARO[iLoop] * dARO[iLoop];
                        double dTotal = dTotalVal + dTotalVal2 + dTotalVal3;

                        // When the paraffin and aromatic contributions alone pass 100, naphthenes
                        // are set to zero and the other two are rescaled to share 100. For
                        // example, 80 and 40 give dSum 120, so paraffins become 66.67 and
                        // aromatics 33.33. dTotal is not recomputed, so the later division still
                        // uses the sum taken before this step.
                        double dN2 = 100 - dTotalVal - dTotalVal3;
                        if (dN2 < 0 && (dTotalVal + dTotalVal3) > 0)
                        {
                            double dSum = dTotalVal + dTotalVal3;
                            dTotalVal2 = 0; dTotalVal = 100 * dTotalVal / dSum;
                            dTotalVal3 = 100 * dTotalVal3 / dSum;
                        }


                        // An input above 99.9 is treated as a single-family cut: all of dTotal
                        // goes to that family, so it normalises to exactly 100. The checks run in
                        // the order P, N, ARO, and a later match overrides an earlier one.
                        if (P[iLoop] > 99.9)
                        {
                            dTotalVal = dTotal; dTotalVal2 = 0; dTotalVal3 = 0;
                        }
                        if (N[iLoop] > 99.9)
                        {
                            dTotalVal = 0; dTotalVal2 = dTotal; dTotalVal3 = 0;
                        }
                        if (ARO[iLoop] > 99.9)
                        {
                            dTotalVal = 0; dTotalVal2 = 0; dTotalVal3 = dTotal;
                        }
                        // Rescales to percentages of dTotal. When dTotal is zero the step is
                        // skipped, which avoids dividing by zero.
                        if (dTotal != 0)
                        {
                            dTotalVal = dTotalVal * 100 / dTotal;
                            dTotalVal3 = dTotalVal3 * 100 / dTotal;
                            dTotalVal2 = dTotalVal2 * 100 / dTotal;
                        }

                        // SetValueSI is called with false on each existing weight column only; a
                        // family with no column is not written.
                        if (isPWt > -1)
                            assay.MicroCuts[iLoop, isPWt].SetValueSI(dTotalVal, false);
                        if (isNWt > -1)
                            assay.MicroCuts[iLoop, isNWt].SetValueSI(dTotalVal2, false);
                        if (isAROWt > -1)
                            assay.MicroCuts[iLoop, isAROWt].SetValueSI(dTotalVal3, false);
                    }
                    if (!VolToWt & bPNAVolDef)
                    {
                        // For weight to volume, each weight percent is divided by its family
                        // factor, the inverse of the vol-to-wt step. The same clipping,
                        // single-family and normalisation steps follow.
                        double dTotalVal = P[iLoop] / dP[iLoop];
                        double dTotalVal2 = N[iLoop] / dN[iLoop];
                        double dTotalVal3 = ARO[iLoop] / dARO[iLoop];
                        double dTotal = dTotalVal + dTotalVal2 + dTotalVal3;


                        double dN2 = 100 - dTotalVal - dTotalVal3;
                        if (dN2 < 0 && (dTotalVal + dTotalVal3) > 0)
                        {
                            double dSum = dTotalVal + dTotalVal3;
                            dTotalVal2 = 0; dTotalVal = 100 * dTotalVal / dSum;
                            dTotalVal3 = 100 * dTotalVal3 / dSum;
                        }

                        if (P[iLoop] > 99.9)
                        {
                            dTotalVal = dTotal; dTotalVal2 = 0; dTotalVal3 = 0;
                        }
                        if (N[iLoop] > 99.9)
                        {
                            dTotalVal = 0; dTotalVal2 = dTotal; dTotalVal3 = 0;
                        }
                        if (ARO[iLoop] > 99.9)
                        {
                            dTotalVal = 0; dTotalVal2 = 0; dTotalVal3 = dTotal;
                        }

                        if (dTotal != 0)
                        {
                            dTotalVal = dTotalVal * 100 / dTotal; //p
                            dTotalVal3 = dTotalVal3 * 100 / dTotal; //aro
                            dTotalVal2 = dTotalVal2 * 100 / dTotal; //n
                        }

                        if (isPVol > -1)
                            assay.MicroCuts[iLoop, isPVol].SetValueSI(dTotalVal, false);
                        if (isNVol > -1)
                            assay.MicroCuts[iLoop, isNVol].SetValueSI(dTotalVal2, false);
                        if (isAROVol > -1)
                            assay.MicroCuts[iLoop, isAROVol].SetValueSI(dTotalVal3, false);

                    }
                }

            }
            return true;
        }

        /// <summary>
        /// X[0], X[1] and X[2] scale the paraffin, naphthene and aromatic profiles held in pnaInfo.
        /// Each cut is renormalised to 100 and written on the basis given by pnaInfo.byVol. If
        /// pnaInfo.pRatio is set, the result is then converted to the other basis and written there
        /// as well. The column for every written family must exist, because the index is used
        /// directly. ssize comes from pProp and sets how many micro-cut rows are updated.
        /// </summary>
        private void UpdateMicroCutPNA(IValvariaAssay assay, MicrocutPnaInfo pnaInfo, double[] X)
        {
            bool byVol = pnaInfo.byVol;
            var ssize = pnaInfo.pProp.Length;
            double dP = X[0], dN = X[1], dAro = X[2];

            var ByVolP = assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByVol");
            var ByVolN = assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByVol");
            var ByVolAro = assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByVol");
            var ByWtP = assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByWt");
            var ByWtN = assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByWt");
            var ByWtAro = assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByWt");
            int isPVol = -1;
            if (ByVolP.Count() > 0)
                isPVol = assay.MicroCuts.Properties.IndexOf(ByVolP.First());
            int isNVol = -1;
            if (ByVolN.Count() > 0)
                isNVol = assay.MicroCuts.Properties.IndexOf(ByVolN.First());
            int isAROVol = -1;
            if (ByVolAro.Count() > 0)
                isAROVol = assay.MicroCuts.Properties.IndexOf(ByVolAro.First());
            int isPWt = -1;
            if (ByWtP.Count() > 0)
                isPWt = assay.MicroCuts.Properties.IndexOf(ByWtP.First());
            int isNWt = -1;
            if (ByWtN.Count() > 0)
                isNWt = assay.MicroCuts.Properties.IndexOf(ByWtN.First());
            int isAROWt = -1;
            if (ByWtAro.Count() > 0)
                isAROWt = assay.MicroCuts.Properties.IndexOf(ByWtAro.First());

            // update micorcut first
            double[] b0 = new double[ssize];
            // b0, b1 and b2 keep the first-pass percentages, which the ratio pass below takes as
            // its input.
            double[] b1 = new double[ssize];
            double[] b2 = new double[ssize];
            int[] ipFracIdx;
            int[] inFracIdx;
            int[] iaFracIdx;
            string p1Name;
            string n1Name;
            string aro1Name;

            if(byVol)
            {
                ipFracIdx = new int[] { isPVol };
                inFracIdx = new int[] { isNVol };
                iaFracIdx = new int[] { isAROVol };
                p1Name = "ParaffinsByVol";
                n1Name = "NaphthenesByVol";
                aro1Name = "AromByVol";
            }
            else
            {
                ipFracIdx = new int[] { isPWt };
                inFracIdx = new int[] { isNWt };
                iaFracIdx = new int[] { isAROWt };
                p1Name = "ParaffinsByWt";
                n1Name = "NaphthenesByWt";
                aro1Name = "AromByWt";
            }
            for (int icut = 0; icut < ssize; icut++)
            {

                // vol to vol,  wt to wt
                double p1 = dP * pnaInfo.pProp[icut];
                double n1 = dN * pnaInfo.nProp[icut];
                double a1 = dAro * pnaInfo.aProp[icut];
                // sum is the factor that brings the three weighted values to 100. For example,
                // with p1 = 20, n1 = 30 and a1 = 30, sum is 1.25, giving 25, 37.5 and 37.5.
                double sum = 100 / (p1 + n1 + a1);

                b0[icut] = sum * p1;
                b1[icut] = sum * n1;
                b2[icut] = sum * a1;
                // The values are assigned to ValueSI directly here, not through SetValueSI as in
                // ConvertPNABase.
                assay.MicroCuts[icut, ipFracIdx[0]].ValueSI = b0[icut];
                assay.MicroCuts[icut, inFracIdx[0]].ValueSI = b1[icut];
                assay.MicroCuts[icut, iaFracIdx[0]].ValueSI = b2[icut];
            }
            // This pass must follow the first, because it converts the freshly written b arrays
            // into the opposite basis.
            if (pnaInfo.pRatio != null)
            {
                // vol to wt
                if (byVol)
                {
                    ipFracIdx = new int[] { isPWt };
                    inFracIdx = new int[] { isNWt };
                    iaFracIdx = new int[] { isAROWt };
                    p1Name = "ParaffinsByWt";
                    n1Name = "NaphthenesByWt";
                    aro1Name = "AromByWt";
                }
                else
                {
                    ipFracIdx = new int[] { isPVol };
                    inFracIdx = new int[] { isNVol };
                    iaFracIdx = new int[] { isAROVol };
                    p1Name = "ParaffinsByVol";
                    n1Name = "NaphthenesByVol";
                    aro1Name = "AromByVol";
                }
                for (int icut = 0; icut < ssize; icut++)
                {
                    double p1, n1, a1;
                    if (byVol)
                    {
                        // For volume to weight, the per-cut ratio multiplies; for weight to volume
                        // it divides. For example, volume 50/30/20 with ratios 0.9/1.0/1.2 gives
                        // 45, 30 and 24, which renormalise by 100/99 to about 45.45, 30.30 and
                        // 24.24.
                        p1 = b0[icut] * pnaInfo.pRatio[icut];
                        n1 = b1[icut] * pnaInfo.nRatio[icut];
                        a1 = b2[icut] * pnaInfo.aRatio[icut];
                    }
                    // wt to vol                
                    else
                    {
                        p1 = b0[icut] / pnaInfo.pRatio[icut];
                        n1 = b1[icut] / pnaInfo.nRatio[icut];
                        a1 = b2[icut] / pnaInfo.aRatio[icut];
                    }

                    double sum2 = 100 / (p1 + n1 + a1);
                    b0[icut] = sum2 * p1;
                    b1[icut] = sum2 * n1;
                    b2[icut] = sum2 * a1;
                    assay.MicroCuts[icut, ipFracIdx[0]].ValueSI = b0[icut];
                    assay.MicroCuts[icut, inFracIdx[0]].ValueSI = b1[icut];
                    assay.MicroCuts[icut, iaFracIdx[0]].ValueSI = b2[icut];
                }
            }

        }

        /// <summary>
        /// Walks every merged raw cut and each of its property values whose name starts with
        /// NaphthenesBy, ParaffinsBy or AromBy, so both bases are included. Each value is recut,
        /// with the backblend recut when the assay is a backblend. The list carries values only,
        /// ordered by cut and then by property enumeration, and it replaces CalculatedValues as a
        /// whole.
        /// </summary>
        private void ReEvaluatePNAValues(IValvariaAssay assay)
        {
            List<double> calculatedVals = new List<double>();
            for (int cIdx = 0; cIdx < assay.MergedRawData.Cuts.Length; cIdx++)
            {
                IValvariaCutDescription cut = assay.MergedRawData.Cuts[cIdx];
                IEnumerable<KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue>> values = assay.MergedRawData.ValuesForCut(cut);

                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> val in values)
                {
                    string pname = val.Key.Property.Name;
                    if (!pname.StartsWith("NaphthenesBy") && !pname.StartsWith("ParaffinsBy") && !pname.StartsWith("AromBy"))
                    {
                        continue; // prop name does not fulfill required criteria
                    }
                    // Undefined or negative source values produce no entry, so the list length
                    // depends on how many inputs are defined.
                    if (val.Value.VType == ValvariaValueType._undefined || val.Value.ValueSI < 0)
                    {
                        continue; // prop value is undefined or negative. We'll not consider these for recutting...
                    }
                    // FEMPTY is only an initial value; both branches overwrite it.
                    double calVal = FEMPTY;
                    if (assay.IsBackBlend)
                        calVal = RecutBackblendProperty(assay, val.Key, cut);
                    else
                        calVal = ReCutProperty(assay, val.Key, cut);
                    calculatedVals.Add(calVal);
                }
            }
            CalculatedValues = calculatedVals;
        }

        /// <summary>
        /// The order is fixed: the micro-cut fractions are updated first, and the bulk recut runs
        /// after them.
        /// </summary>
        public void CallUpdateMicroCutPNA(IValvariaAssay assay, MicrocutPnaInfo pnaInfo, double[] X)
        {
            UpdateMicroCutPNA(assay, pnaInfo, X);

            // Re-evaluate bulk properties.
            ReEvaluatePNAValues(assay);
        }

        /// <summary>
        /// Appends one paraffin, naphthene and aromatic value per cut of the given table to p, n
        /// and a, without clearing them first. The loop length follows the molecular weight array.
        /// </summary>
        private void GetPNA(IValvariaPropertiesForCutsTable apfct, List<double> p, List<double> n, List<double> a)
        {
            try
            {
                string sg_prop_name = "StdLiquidDensity";
                string mw_prop_name = "MolecularWeight";
                string tb_prop_name = "CentroidBoilTemp";
                string pvol_prop_name = "ParaffinsByVol";
                string nvol_prop_name = "NaphthenesByVol";
                string arovol_prop_name = "AromByVol";
                double[] SG_vec = GetAfamProps(apfct, sg_prop_name);
                double[] mws = GetAfamProps(apfct, mw_prop_name);
                double[] boilT_K = GetAfamProps(apfct, tb_prop_name);
                double[] pbyvol_vec = GetAfamProps(apfct, pvol_prop_name);
                double[] nbyvol_vec = GetAfamProps(apfct, nvol_prop_name);
                double[] aroVol_vec = GetAfamProps(apfct, arovol_prop_name);
                for (int i = 0; i < mws.Count(); i++)
                {
                    // When any by-volume array is missing, or any one of the three values for this
                    // cut equals FEMPTY, all three are replaced by estimates. Measured values are
                    // kept only when the full set is present.
                    if (pbyvol_vec == null || nbyvol_vec == null || aroVol_vec == null || pbyvol_vec[i] == FEMPTY || nbyvol_vec[i] == FEMPTY || aroVol_vec[i] == FEMPTY)
                    {
                        //only if pna vol is not defined then we will estimate
                        double dRI = PC_EstimateRefractIdx(boilT_K[i], SG_vec[i], mws[i]);
                        double p_d = FEMPTY, n_d = FEMPTY, a_d = FEMPTY;
                        Blend_EstimatePNAbyRiaziRoomi(dRI, SG_vec[i], ref p_d, ref n_d, ref a_d);
                        p.Add(p_d);
                        n.Add(n_d);
                        a.Add(a_d);
                    }
                    else
                    {
                        p.Add(pbyvol_vec[i]);
                        n.Add(nbyvol_vec[i]);
                        a.Add(aroVol_vec[i]);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is rethrown to the caller; nothing is caught and handled here.
                throw e;
            }
        }

        /// <summary>
        /// Returns each merged raw cut that has at least one defined PNA value on either basis, in
        /// cut order. The Contains checks keep a cut that has both bases from being listed twice.
        /// </summary>
        private List<IValvariaCutDescription> GetInputSummaryCutTempRange(IValvariaAssay assay)
        {
            List<IValvariaCutDescription> calCutInfo = new List<IValvariaCutDescription>();
            foreach (IValvariaCutDescription cut in assay.MergedRawData.Cuts.Cuts)
            {
                bool isByVolPDefined = false;
                bool isByVolNDefined = false;
                bool isByVolAroDefined = false;
                bool isByWtPDefined = false;
                bool isByWtNDefined = false;
                bool isByWtAroDefined = false;

                IEnumerable<KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue>> itr0 = assay.MergedRawData.ValuesForCut(cut);
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> item in itr0)
                {
                    string propName = item.Key.Property.Name;
                    if (propName.Equals("ParaffinsByVol") && item.Value.VType != ValvariaValueType._undefined)
                        isByVolPDefined = true;
                    if (propName.Equals("NaphthenesByVol") && item.Value.VType != ValvariaValueType._undefined)
                        isByVolNDefined = true;
                    if (propName.Equals("AromByVol") && item.Value.VType != ValvariaValueType._undefined)
                        isByVolAroDefined = true;
                    if (propName.Equals("ParaffinsByWt") && item.Value.VType != ValvariaValueType._undefined)
                        isByWtPDefined = true;
                    if (propName.Equals("NaphthenesByWt") && item.Value.VType != ValvariaValueType._undefined)
                        isByWtNDefined = true;
                    if (propName.Equals("AromByWt") && item.Value.VType != ValvariaValueType._undefined)
                        isByWtAroDefined = true;
                }

                bool isVolSet = isByVolPDefined || isByVolNDefined || isByVolAroDefined;
                bool isWtSet = isByWtPDefined || isByWtNDefined || isByWtAroDefined;

               if (isVolSet && !calCutInfo.Contains(cut))
                {
                    calCutInfo.Add(cut);
                }

                if (isWtSet && !calCutInfo.Contains(cut))
                {
                    calCutInfo.Add(cut);
                }
            }
            return calCutInfo;
        }

        /// <summary>
        /// Maps each merged raw cut to the SI value of the named property. Only the first defined
        /// value per cut is kept, and cuts with no defined value are left out, so the dictionary
        /// can be empty.
        /// </summary>
        public Dictionary<IValvariaCutDescription, double> GetInputSummaryDataWithCutInfo(IValvariaAssay assay, string propname)
        {
            Dictionary<IValvariaCutDescription, double> dict = new Dictionary<IValvariaCutDescription, double>();
            foreach (IValvariaCutDescription cut in assay.MergedRawData.Cuts.Cuts)
            {
                IEnumerable<KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue>> itr0 = assay.MergedRawData.ValuesForCut(cut);
                foreach (KeyValuePair<IValvariaPropertyInstance, IValvariaPropertyValue> item in itr0)
                {
                    string pName = item.Key.Property.Name;
                    if (!pName.Equals(propname))
                        continue;
                    double compval = FEMPTY;
                    if (item.Value.VType != ValvariaValueType._undefined)
                    {
                        compval = item.Value.ValueSI;
                        if (!dict.ContainsKey(cut))
                            dict.Add(cut, compval);
                    }
                }
            }
            return dict;
        }
        /// <summary>
        /// Finds the value of the cut whose lower and upper temperatures, in SI units, equal the
        /// targets exactly. It returns NaN when the dictionary is empty or no cut matches, so
        /// callers must test with double.IsNaN.
        /// </summary>
        public double FindCutTemperatureRangeInInputSummaryData(Dictionary<IValvariaCutDescription, double> inputSummaryPropertyDictionary, 
                                        double lowerTargetCutTemperatureRange,double upperTargetCutTemperatureRange)
        {
            if (inputSummaryPropertyDictionary.Count == 0)
                return double.NaN;

            foreach (KeyValuePair<IValvariaCutDescription, double> pair in inputSummaryPropertyDictionary)
            {
                if ((pair.Key.LowerTemperature.ValueSI == lowerTargetCutTemperatureRange) &&
                    (pair.Key.UpperTemperature.ValueSI == upperTargetCutTemperatureRange))
                    return pair.Value;
            }
            return double.NaN;
        }

        /// <summary>
        /// Returns false when the assay has no whole-crude cut, or when neither basis has a
        /// positive calculated total. Otherwise it builds the bulk fractions, computes ratios and
        /// always returns true after Step2.
        /// </summary>
        public bool DoShiftingBulkPNA(IValvariaAssay assay)
        {
            IValvariaCutDescription wholeCrude = GetWholeCrude(assay);
            if (wholeCrude == null)
                return false;
            IValvariaPropertiesForCutsTable MergedRawData = assay.MergedRawData;
            // Index order is paraffins, olefins, naphthenes, aromatics, and it is shared by both
            // name arrays and by every array filled from them.
            string[] propsByVol = new string[4] { "ParaffinsByVol", "OlefinsByVol", "NaphthenesByVol", "AromByVol" };
            string[] propsByWt = new string[4] { "ParaffinsByWt", "OlefinsByWt", "NaphthenesByWt", "AromByWt" };
            // paraffins holds all four volume-basis fractions, not only paraffins; byWt holds the
            // weight-basis ones.
            double[] paraffins = new double[4];
            double[] byWt = new double[4];
            for (int i = 0; i < 4; i++)
            {
                paraffins[i] = 0.0;
                byWt[i] = 0.0;
            }
            foreach (IValvariaPropertyInstance pi in MergedRawData.Properties.PropertyInstances)
            {
                IValvariaPropertyValue pv = MergedRawData[wholeCrude, pi];
                // Only values typed _calculated are taken; measured or undefined whole-crude
                // values leave the entry at 0.
                if (pi.Property.Name.Equals(propsByVol[0]) && pv != null && pv.VType == ValvariaValueType._calculated)
                    paraffins[0] = pv.ValueSI;
                if (pi.Property.Name.Equals(propsByVol[1]) && pv != null && pv.VType == ValvariaValueType._calculated)
                    paraffins[1] = pv.ValueSI;
                if (pi.Property.Name.Equals(propsByVol[2]) && pv != null && pv.VType == ValvariaValueType._calculated)
                    paraffins[2] = pv.ValueSI;
                if (pi.Property.Name.Equals(propsByVol[3]) && pv != null && pv.VType == ValvariaValueType._calculated)
                    paraffins[3] = pv.ValueSI;
                if (pi.Property.Name.Equals(propsByWt[0]) && pv != null && pv.VType == ValvariaValueType._calculated)
                    byWt[0] = pv.ValueSI;
                if (pi.Property.Name.Equals(propsByWt[1]) && pv != null && pv.VType == ValvariaValueType._calculated)
                    byWt[1] = pv.ValueSI;
                if (pi.Property.Name.Equals(propsByWt[2]) && pv != null && pv.VType == ValvariaValueType._calculated)
                    byWt[2] = pv.ValueSI;
                if (pi.Property.Name.Equals(propsByWt[3]) && pv != null && pv.VType == ValvariaValueType._calculated)
                    byWt[3] = pv.ValueSI;
            }
            // The volume basis wins whenever its calculated fractions sum above zero; the weight
            // basis is used only as a fallback.
            string measure = "vol";
            if (paraffins.Sum() > 0)
                measure = "vol";
            else
            {
                if (byWt.Sum() > 0)
                    measure = "wt";
                else
                    return false;
            }

            string[] measureFrac = null;
            double[] Xs = null;
            if (measure == "vol")
            {
                measureFrac = propsByVol;
                Xs = paraffins;
            }
            else
            {
                measureFrac = propsByWt;
                Xs = byWt;
            }
            // If the chosen fractions are more than 1 away from 100, each non-positive entry is
            // replaced by its whole-crude recut value and scaled to fill the remainder. For
            // example, {60, 0, 25, 0} leaves 15; recuts of 2 and 18 give totalPredict 20, so the
            // two gaps become 1.5 and 13.5 and the total is 100.
            if (Math.Abs(Xs.Sum() - 100) > 1)
            {
                // paraffins is not consistence total fraction, lets calculate from ACTUALs
                bool[] isPredicted = new bool[4];
                double totalCal = 0.0;
                double totalPredict = 0.0;
                for (int i = 0; i < 4; i++)
                {
                    if (Xs[i] <= 0)
                    {
                        var Itr = MergedRawData.Properties.PropertyInstancesForProperty(measureFrac[i]).FirstOrDefault();
                        if (Itr != null)
                            Xs[i] = ReCutProperty(assay, Itr, wholeCrude);
                        // A recut that returns FEMPTY counts as zero, so it takes no share of the
                        // remainder.
                        if (Xs[i] == FEMPTY)
                            Xs[i] = 0;
                        isPredicted[i] = true;
                        totalPredict += Xs[i];
                    }
                    else
                    {
                        isPredicted[i] = false;
                        totalCal += Xs[i];
                    }
                }
                double remain = 100 - totalCal;
                for (int i = 0; i < 4; i++)
                {
                    if (isPredicted[i])
                    {
                        // With no positive predicted total, every predicted entry receives the
                        // full remainder instead of a proportional share.
                        if (totalPredict <= 0)
                            Xs[i] = remain;
                        else
                            Xs[i] = Xs[i] * remain / totalPredict;
                    }
                }
            }
            double[] ratios = new double[3];
            double[] input_xs = new double[3];
            // Paraffins and olefins are pooled. The ratio compares the recut paraffin property
            // with that pooled value, and the pooled value is passed on in input_xs[0]. For
            // example, a recut of 45 against 40 + 5 gives a ratio of 1.
            if (Xs[0] > 0)
            {
                double P = Xs[0];
                if (Xs[1] > 0)
                    P += Xs[1];
                var Itr = MergedRawData.Properties.PropertyInstancesForProperty(measureFrac[0]).FirstOrDefault();
                double Inprop = ReCutProperty(assay, Itr, wholeCrude);
                if (P > 0)
                    ratios[0] = Inprop / P;
                if (P == 0)
                    ratios[0] = 100000000000000000000.0;
                input_xs[0] = Xs[0];
                if (Xs[1] > 0)
                    input_xs[0] += Xs[1];
            }
            else
            {
                // A negative value marks a family with no positive fraction; input_xs for that
                // slot stays 0.
                ratios[0] = -100000000000000000000.0;
            }
            // Naphthenes use index 2 of the four-family arrays and land in slot 1 of ratios and
            // input_xs.
            if (Xs[2] > 0)
            {
                var Itr = MergedRawData.Properties.PropertyInstancesForProperty(measureFrac[2]).FirstOrDefault();
                double Inprop = ReCutProperty(assay, Itr, wholeCrude);
                if (Xs[2] > 0)
                    ratios[1] = Inprop / Xs[2];
                if (Xs[2] == 0)
                    ratios[1] = 200000000000000000000.0;
                input_xs[1] = Xs[2];
            }
            else
                ratios[1] = -200000000000000000000.0;
            // Aromatics use index 3 and land in slot 2. The negative value set when they are
            // absent is distinct from the ones used for the other slots.
            if (Xs[3] > 0)
            {
                var Itr = MergedRawData.Properties.PropertyInstancesForProperty(measureFrac[3]).FirstOrDefault();
                double Inprop = ReCutProperty(assay, Itr, wholeCrude);
                if (Xs[3] > 0)
                    ratios[2] = Inprop / Xs[3];
                if (Xs[3] == 0)
                    ratios[2] = 300000000000000000000.0;
                input_xs[2] = Xs[3];
            }
            else
                ratios[2] = -300000000000000000000.0;
            // The basis string, the three ratios and the three input fractions are passed on in
            // the order paraffins (with olefins), naphthenes, aromatics.
            DoShiftingBulkPNA_Step2(assay, measure, ratios, input_xs);
            return true;
        }

    }
}
