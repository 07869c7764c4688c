/*
 * Recomputes property values for arbitrary boiling-range cuts of an assay from its micro-cut data.
 * RecutTable dispatches to RecutTableParallel or RecutTableSeq. Each of those builds a CutInfo per
 * cut, fills its composition with getCutComposition and writes EvaluateProp results into the
 * table. RecutPureProperties instead derives mole, mass and volume fractions itself and fills only
 * composition properties. Many private Recut methods try a mass or volume blend first and fall
 * back to a correlation on other evaluated properties, with FEMPTY marking a missing result.
 * RecutPureProperties sets the shared _myAssay field, which HandleMassVolFractions,
 * GetAfamMicroCutProps, RecutOutsideAssayRange and MakeViscHandler read, so it must be set before
 * those run.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    using System;
    using System.Linq;
    using BelneLia.TorroRex.Infrastructure;

    /// <summary>
    /// Implements the Property Calculator wrapper
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Computes a viscosity index for the cut from its kinematic viscosity, evaluated at this
        /// instance's parameter value. The method name starts as the property's EstimationMethod
        /// and is replaced by the instance's Method when that is non-empty. A replaced method
        /// forces evaluation even when the viscosity is FEMPTY or NaN. If neither condition holds,
        /// or no branch matches and the property is not found in GlobalPropList, FEMPTY is
        /// returned.
        /// </summary>
        private Double RecutViscosityIndex(IAfamPropertyInstance myapi,CutInfo cutinf)
        {
            Double VIrecut = FEMPTY;
            Double KinVis = EvaluateProp(null, cutinf, "KinematicViscosity", null, myapi.Parameter.ValueSI);

            var pr = myapi.Property;
            String Viscmethod = String.Empty;
            if (pr != null && pr.EstimationMethod != null) Viscmethod = pr.EstimationMethod;
            string mmethod = String.Empty;
            var changeinmethod = false;
            if (myapi != null && !string.IsNullOrEmpty(myapi.Method))
            {
                Viscmethod = myapi.Method;
                changeinmethod = true;
            }

            // One-element arrays wrap the scalar viscosity so it can be passed to the array-based
            // ABMLCalculator, which writes its result into Index.
            int nCuts = 1;
            Double[] kinVis = new Double[nCuts];
            Double[] Index = new Double[nCuts];
            if (!String.IsNullOrEmpty(mmethod) && Viscmethod.CompareTo(mmethod)!=0)
            {
                Viscmethod = myapi.Method;
                changeinmethod = true;
            }
            
            if ((KinVis != FEMPTY && !Double.IsNaN(KinVis)) || changeinmethod)
            {
                // The three ABML method names share one calculator that receives the method name;
                // the two Aspen names each map to their own routine.
                if (Viscmethod.CompareTo("ABML_ViscosityIndex1") == 0 || Viscmethod.CompareTo("ABML_ViscosityIndex2") == 0 || Viscmethod.CompareTo("ABML_ViscosityIndex3") == 0)
                {
                    kinVis[0] = KinVis;
                    ABMLCalculator(nCuts, kinVis, Index, Viscmethod);
                    VIrecut = Index[0];
                }
                else if (Viscmethod.CompareTo("Aspen_ViscosityIndex") == 0)
                {
                    VIrecut = PC_Blend_ViscosityIndex2(KinVis);
                }
                else if (Viscmethod.CompareTo("Aspen_ViscosityIndex2") == 0)
                {
                    VIrecut = PC_ViscosityIndex3(KinVis);
                }
                else
                {
                    // Any other method name is treated as a formula property looked up by the
                    // property's name; when the lookup finds nothing, VIrecut stays FEMPTY.
                    IAfamProperty bp = GlobalPropList.Find(myapi.Property.Name);
                    if (bp != null)
                        VIrecut = EvalulateFormulaMethod(bp, myapi, cutinf);
                }
            }
            return VIrecut;
        }

        /// <summary>
        /// Returns the isoparaffin mass value of the cut. A mass blend of the micro-cut values is
        /// tried first. Only when that yields FEMPTY is the total paraffins value split by the
        /// ratio of isoparaffin to normal-paraffin mass composition, summed over the GCisoP and
        /// GCnormP component lists.
        /// </summary>
        private Double RecutIsoParaffinsByWt(CutInfo cutinf)
        {
            Double IsopPro = FEMPTY;
            IsopPro = MassBlend("isoParaffinsByWt", cutinf, 0.95);

            if (IsopPro == FEMPTY)
            {
                Double ParPro = EvaluateProp(null, cutinf, "ParaffinsByWt");

                Double IsoParaffin = 0.0;
                // Only positive component values are summed, so missing or negative entries add
                // nothing and neither sum can be negative.
                for (Int32 k = 0; k < GCisoP.Count(); k++)
                {
                    Double linkagecom = 0.0;
                    linkagecom = EvaluateProp(null, cutinf, "MassComposition", GCisoP[k], FEMPTY, 0);
                    if (linkagecom > 0.0)
                        IsoParaffin = IsoParaffin + linkagecom;
                }

                Double NormParaffin = 0.0;
                for (Int32 k = 0; k < GCnormP.Count(); k++)
                {
                    Double linkagecom1 = 0.0;
                    linkagecom1 = EvaluateProp(null, cutinf, "MassComposition", GCnormP[k], FEMPTY, 0);
                    if (linkagecom1 > 0.0)
                        NormParaffin = NormParaffin + linkagecom1;
                }

                // Example: an isoparaffin sum of 30 and a normal sum of 10 with ParaffinsByWt 60
                // give factor 0.75 and a result of 45. With no normal paraffins, including when
                // both sums are zero, the whole paraffin value is taken; with only normal
                // paraffins the result is 0.
                if (IsoParaffin > 0.0 && NormParaffin > 0.0)
                {
                    Double factor = IsoParaffin / (IsoParaffin + NormParaffin);
                    IsopPro = factor * ParPro;
                }
                else if (IsoParaffin == 0.0 && NormParaffin > 0.0)
                    IsopPro = 0.0;
                else if (NormParaffin == 0.0)
                {
                    IsopPro = ParPro;
                }

                // Any value below 1e-10, negative ones included, becomes exactly 0.
                if (IsopPro < 0.0000000001)
                    IsopPro = 0.0;
            }

            return IsopPro;
        }

        /// <summary>
        /// Volume counterpart of RecutIsoParaffinsByWt: the same blend-then-split logic, using
        /// VolumeBlend, ParaffinsByVol and the VolumeComposition of the same component lists.
        /// </summary>
        private Double RecutIsoParaffinsByVol(CutInfo cutinf)
        {
            Double IsopPro = FEMPTY;
            IsopPro = VolumeBlend("isoParaffinsByVol", cutinf, 0.95);

            if (IsopPro == FEMPTY)
            {
                Double ParPro = EvaluateProp(null, cutinf, "ParaffinsByVol");

                Double IsoParaffin = 0.0;
                for (Int32 k = 0; k < GCisoP.Count(); k++)
                {
                    Double linkagecom = 0.0;
                    linkagecom = EvaluateProp(null, cutinf, "VolumeComposition", GCisoP[k], FEMPTY, 0);
                    if (linkagecom > 0.0)
                        IsoParaffin = IsoParaffin + linkagecom;
                }

                Double NormParaffin = 0.0;
                for (Int32 k = 0; k < GCnormP.Count(); k++)
                {
                    Double linkagecom1 = 0.0;
                    linkagecom1 = EvaluateProp(null, cutinf, "VolumeComposition", GCnormP[k], FEMPTY, 0);
                    if (linkagecom1 > 0.0)
                        NormParaffin = NormParaffin + linkagecom1;
                }

                // The cases match the mass version; since both sums are non-negative, exactly one
                // branch applies.
                if (IsoParaffin > 0.0 && NormParaffin > 0.0)
                {
                    Double factor = IsoParaffin / (IsoParaffin + NormParaffin);
                    IsopPro = factor * ParPro;
                }
                else if (IsoParaffin == 0.0 && NormParaffin > 0.0)
                    IsopPro = 0.0;
                else if (NormParaffin == 0.0)
                {
                    IsopPro = ParPro;
                }

                if (IsopPro < 0.0000000001)
                    IsopPro = 0.0;
            }

            return IsopPro;
        }

        /// <summary>
        /// Mirror of RecutIsoParaffinsByWt for normal paraffins: after a failed mass blend, the
        /// paraffin total is scaled by the normal-paraffin share instead of the isoparaffin share.
        /// </summary>
        private Double RecutNParaffinsByWt(CutInfo cutinf)
        {
            Double NormPro = MassBlend("nParaffinsByWt", cutinf, 0.95);

            if (NormPro == FEMPTY)
            {
                double ParPro = EvaluateProp(null, cutinf, "ParaffinsByWt");

                Double IsoParaffin = 0.0;
                for (Int32 k = 0; k < GCisoP.Count(); k++)
                {
                    Double linkagecom = 0.0;
                    linkagecom = EvaluateProp(null, cutinf, "MassComposition", GCisoP[k], FEMPTY, 0);
                    if (linkagecom > 0.0)
                        IsoParaffin = IsoParaffin + linkagecom;
                }

                Double NormParaffin = 0.0;
                for (Int32 k = 0; k < GCnormP.Count(); k++)
                {
                    Double linkagecom_1 = 0.0;
                    linkagecom_1 = EvaluateProp(null, cutinf, "MassComposition", GCnormP[k], FEMPTY, 0);
                    if (linkagecom_1 > 0.0)
                        NormParaffin = NormParaffin + linkagecom_1;
                }

                // With the earlier numbers (iso 30, normal 10, paraffins 60) the factor is 0.25
                // and the result 15. The edge cases are reversed: no normal paraffins gives 0
                // (also when both sums are zero), and only normal paraffins gives the whole
                // paraffin value.
                if (IsoParaffin > 0.0 && NormParaffin > 0.0)
                {
                    Double factor = NormParaffin / (IsoParaffin + NormParaffin);
                    NormPro = factor * ParPro;
                }
                else if (NormParaffin == 0.0)
                    NormPro = 0.0;
                else if (IsoParaffin == 0.0)
                {
                    NormPro = ParPro;
                }

                if (NormPro < 0.0000000001)
                    NormPro = 0.0;
            }

            return NormPro;
        }

        /// <summary>
        /// Volume counterpart of RecutNParaffinsByWt, built from VolumeBlend, ParaffinsByVol and
        /// VolumeComposition.
        /// </summary>
        private Double RecutNParaffinsByVol(CutInfo cutinf)
        {
            Double NormPro = FEMPTY;
            NormPro = VolumeBlend("nParaffinsByVol", cutinf, 0.95);

            if (NormPro == FEMPTY)
            {
                double ParPro = EvaluateProp(null, cutinf, "ParaffinsByVol");

                Double IsoParaffin = 0.0;
                for (Int32 k = 0; k < GCisoP.Count(); k++)
                {
                    Double linkagecom = 0.0;
                    linkagecom = EvaluateProp(null, cutinf, "VolumeComposition", GCisoP[k], FEMPTY, 0);
                    if (linkagecom > 0.0)
                        IsoParaffin = IsoParaffin + linkagecom;
                }

                Double NormParaffin = 0.0;
                for (Int32 k = 0; k < GCnormP.Count(); k++)
                {
                    Double linkagecom_1 = 0.0;
                    linkagecom_1 = EvaluateProp(null, cutinf, "VolumeComposition", GCnormP[k], FEMPTY, 0);
                    if (linkagecom_1 > 0.0)
                        NormParaffin = NormParaffin + linkagecom_1;
                }

                if (IsoParaffin > 0.0 && NormParaffin > 0.0)
                {
                    Double factor = NormParaffin / (IsoParaffin + NormParaffin);
                    NormPro = factor * ParPro;
                }
                else if (NormParaffin == 0.0)
                    NormPro = 0.0;
                else if (IsoParaffin == 0.0)
                {
                    NormPro = ParPro;
                }

                if (NormPro < 0.0000000001)
                    NormPro = 0.0;
            }

            return NormPro;
        }

        /// <summary>
        /// Estimates the softening point as a fourth-degree polynomial in the DynamicViscosity
        /// value evaluated with parameter 140.0. A non-positive or FEMPTY viscosity leaves the
        /// result FEMPTY.
        /// </summary>
        private Double RecutSofteningPoint(CutInfo cutinf)
        {
            double SofPoint = FEMPTY;

            Double KinVis = EvaluateProp(null, cutinf, "DynamicViscosity", null, 140.0);

            if (KinVis != FEMPTY && KinVis > 0.0)
            {
                // KinVis2 is reused so the cubic and quartic terms are formed as KinVis·KinVis2
                // and KinVis2·KinVis2.
                Double KinVis2 = KinVis * KinVis;

                SofPoint = 38.342 - 0.036 * KinVis + 0.0006434 * KinVis2 - 0.000001774 * KinVis * KinVis2 + 0.000000001449 * KinVis2 * KinVis2;
            }

            return SofPoint;
        }

        /// <summary>
        /// Derives penetration from the cut's SofteningPoint. At or below 39.573322 a straight line
        /// is used. Above it, a cubic is solved whose coefficient set switches at 58.25. Both paths
        /// divide the result by 10000. FEMPTY is returned when the softening point is missing or
        /// the cubic gives no usable root.
        /// </summary>
        private Double RecutPenetration(CutInfo cutinf)
        {
            Double Penet = FEMPTY;

            Double A1 = -0.0004;
            Double B1 = 0.0659;
            Double C1 = -4.2755;
            Double C12 = 149.43;

            Double A2 = -0.00001420;
            Double B2 = 0.00589;
            Double C2 = -0.836;
            Double C22 = 83.32;

            Double SofPoint = EvaluateProp(null, cutinf, "SofteningPoint");

            if (SofPoint != FEMPTY)
            {
                // Example: a softening point of 35 gives 191 + 7.2527782 × 4.573322 ≈ 224.17,
                // stored as about 0.022417. At the break point itself the line gives 191, or
                // 0.0191.
                if (SofPoint <= 39.573322)
                {
                    Penet = 191.0 - 7.2527782 * (SofPoint - 39.573322);
                    Penet = Penet / 10000.0;
                }
                else
                {
                    Double[] z = new Double[3];
                    Double[] w = new Double[3];

                    // Each coefficient is divided by the leading coefficient A1 or A2, and the
                    // softening point is subtracted from the constant term. This gives a cubic
                    // with unit leading coefficient whose root is taken as the penetration
                    // matching SofPoint.
                    if (SofPoint >= 58.25)
                    {
                        w[0] = B1 / A1;
                        w[1] = C1 / A1;
                        w[2] = (C12 - SofPoint) / A1;
                    }
                    else if (SofPoint > 39.573322 && SofPoint < 58.25)
                    {
                        w[0] = B2 / A2;
                        w[1] = C2 / A2;
                        w[2] = (C22 - SofPoint) / A2;
                    }

                    // z and w are pinned so PC_cubeq can read the coefficients and write the roots
                    // through raw pointers; only status 1 with a positive first root is accepted.
                    Int32 status = 0;
                    unsafe
                    {
                        fixed (Double* zz = z)
                        {
                            fixed (Double* ww = w)
                            {
                                status = PC_cubeq(zz, ww);
                            }
                        }
                    }

                    if (status == 1 && z[0] > 0.0)
                    {
                        Penet = z[0];
                        Penet = Penet / 10000.0;
                    }
                    else
                        Penet = FEMPTY;
                }
            }
            else
                Penet = FEMPTY;

            return Penet;
        }

        /// <summary>
        /// Returns the net heating value, first by mass blending. The fallback converts standard
        /// liquid density to API gravity, applies a piecewise correlation, corrects for sulfur
        /// below 35 API and divides by 1000.
        /// </summary>
        private Double RecutNetHeatingValue(CutInfo cutinf)
        {
            Double NetHeat = FEMPTY;
            NetHeat = MassBlend("NetHeatingValue", cutinf, 0.95);

            if (NetHeat == FEMPTY)
            {
                Double SGPro = EvaluateProp(null, cutinf, "StdLiquidDensity");

                // This is the API gravity relation with density in kg/m3: 800 kg/m3 gives
                // 141500/800 − 131.5 = 45.375 API.
                Double API_deg = 141500.0 / SGPro - 131.5;

                // Above 55 API the value rises linearly from its level at 55 and is capped at
                // 4.575E+07; at or below 55 a cubic in API is used.
                if (API_deg > 55)
                {
                    NetHeat = 30986.78 * (API_deg - 55) + 4.375050526E+07;

                    if (NetHeat > 4.575E+07) NetHeat = 4.575E+07;
                }
                else
                {
                    NetHeat = (((-4.4429 * API_deg - 505.49) * API_deg) + 126910) * API_deg + 3.9069E+07;
                }

                // Below 35 API the value is adjusted by the difference between the cut's
                // SulfurByWt and a sulfur level given by a cubic in API. A sulfur value of exactly
                // 0 sets Pcu to 0, which makes kk 1 and the additive term 0, leaving the value
                // unchanged.
                if (API_deg < 35)
                {
                    Double Pcu = 1.0;
                    Double SulWt = EvaluateProp(null, cutinf, "SulfurByWt");
                    if (SulWt == 0.0)
                        Pcu = 0.0;
                    Double SulWt1 = ((-0.000001010 * API_deg + 0.0015411) * API_deg - 0.12885) * API_deg + 2.9492;
                    Double kk = (1.0 - 0.010 * Pcu * (SulWt - SulWt1));
                    NetHeat = NetHeat * kk + 40.5 * Pcu * (SulWt - SulWt1);
                }

                // The division by 1000 is applied only on the correlation path; a blended value is
                // returned as it came from MassBlend.
                NetHeat = NetHeat / 1000.0;
            }

            return NetHeat;
        }

        /// <summary>
        /// Gross heating value, computed the same way as RecutNetHeatingValue but with its own
        /// linear slope, a cap of 4.95E+07 and its own cubic coefficients; the sulfur correction is
        /// identical.
        /// </summary>
        private Double RecutGrossHeatingValue(CutInfo cutinf)
        {
            Double GrossHeat = FEMPTY;
            GrossHeat = MassBlend("GrossHeatingValue", cutinf, 0.95);

            if (GrossHeat == FEMPTY)
            {
                Double SGPro = EvaluateProp(null, cutinf, "StdLiquidDensity");

                Double API_deg = 141500.0 / SGPro - 131.5;

                if (API_deg > 55)
                {
                    GrossHeat = 44633.39 * (API_deg - 55) + 4.683360891E+07;

                    if (GrossHeat > 4.95E+07) GrossHeat = 4.95E+07;
                }
                else
                {
                    GrossHeat = (((-4.0117 * API_deg - 652.18) * API_deg) + 152780) * API_deg + 4.1121E+07;
                }

                if (API_deg < 35)
                {
                    Double Pcu = 1.0;
                    Double SulWt = EvaluateProp(null, cutinf, "SulfurByWt");
                    if (SulWt == 0.0)
                        Pcu = 0.0;
                    Double SulWt1 = ((-0.000001010 * API_deg + 0.0015411) * API_deg - 0.12885) * API_deg + 2.9492;
                    Double kk = (1.0 - 0.010 * Pcu * (SulWt - SulWt1));
                    GrossHeat = GrossHeat * kk + 40.5 * Pcu * (SulWt - SulWt1);
                }

                GrossHeat = GrossHeat / 1000.0;
            }

            return GrossHeat;
        }

        /// <summary>
        /// Volume-average boiling point, computed as (T10 + 2·T50 + T90)/4 from TBP_X at 10, 50 and
        /// 90 percent; for example, 100, 150 and 220 give (100 + 300 + 220)/4 = 155. If any point
        /// is FEMPTY, the midpoint of the cut's temperatures is used instead. That fallback applies
        /// only when both temperatures are set and neither equals IBP or FBP; otherwise FEMPTY is
        /// returned.
        /// </summary>
        private unsafe Double RecutVABP(CutInfo cutinf)
        {
            Double VABP = FEMPTY;
            Double BPVal10;
            TBP_X(cutinf, 4, 10.0, &BPVal10, 0);//data cut, liqpercent, bpval1, 

            Double BPVal50;
            TBP_X(cutinf, 4, 50.0, &BPVal50, 0);

            Double BPVal90;
            TBP_X(cutinf, 4, 90.0, &BPVal90, 0);

            if (BPVal10 != FEMPTY && BPVal50 != FEMPTY && BPVal90 != FEMPTY)
                VABP = (BPVal10 + 2.0 * BPVal50 + BPVal90) / 4.0;
            else
            {
                if (cutinf._myCut.LowerTemperature.VType != AfamValueType.AVT_Unset && cutinf._myCut.UpperTemperature.VType != AfamValueType.AVT_Unset)
                {
                    if (cutinf._myCut.LowerTemperature.ValueSI != IBP && cutinf._myCut.UpperTemperature.ValueSI != FBP)
                        VABP = (cutinf._myCut.LowerTemperature.ValueSI + cutinf._myCut.UpperTemperature.ValueSI) / 2.0;
                }
            }

            return VABP;
        }

        /// <summary>
        /// Same averaging and fallback as RecutVABP, except that TBP_X is called with 1 as its last
        /// argument instead of 0, and the three outputs start as FEMPTY before the calls.
        /// </summary>
        private unsafe Double RecutWABP(CutInfo cutinf)
        {
            Double WABP = FEMPTY;

            Double BPVal10 = FEMPTY;
            Double BPVal50 = FEMPTY;
            Double BPVal90 = FEMPTY;

            TBP_X(cutinf, 4, 10.0, &BPVal10, 1);//data cut, liqpercent, bpval1,

            TBP_X(cutinf, 4, 50.0, &BPVal50, 1);

            TBP_X(cutinf, 4, 90.0, &BPVal90, 1);

            if (BPVal10 != FEMPTY && BPVal50 != FEMPTY && BPVal90 != FEMPTY)
                WABP = (BPVal10 + 2 * BPVal50 + BPVal90) / 4.0;
            else
            {
                if (cutinf._myCut.LowerTemperature.VType != AfamValueType.AVT_Unset && cutinf._myCut.UpperTemperature.VType != AfamValueType.AVT_Unset)
                {
                    if (cutinf._myCut.LowerTemperature.ValueSI != IBP && cutinf._myCut.UpperTemperature.ValueSI != FBP)
                        WABP = (cutinf._myCut.LowerTemperature.ValueSI + cutinf._myCut.UpperTemperature.ValueSI) / 2.0;

                }
            }

            return WABP;
        }

        /// <summary>
        /// sequential recut
        /// </summary>
        /// <param name="assay">cfa assay</param>
        /// <param name="table">cut interval and blending props table</param>
        public void RecutTableSeq(IAfamAssay assay, IAfamPropertiesForCutsTable table)
        {
            // Cuts are processed one after another. Each gets its own CutInfo sized to the
            // micro-cut count, and getCutComposition fills its composition before any property of
            // that cut is evaluated.
            foreach (var oCut in table.Cuts.Cuts)
            {
                var cutidx = table.Cuts.IndexOf(oCut);
                CutInfo cut = new CutInfo(oCut, assay.MicroCuts.Cuts.Cuts.Count());
                getCutComposition(assay, oCut, cut);

                foreach (var ProInstance in table.Properties.PropertyInstances)
                {
                    var propidx = table.Properties.IndexOf(ProInstance);
                    var val = EvaluateProp(ProInstance, cut);
                    // Cells are created on first use and overwritten afterwards; SetValueSI is
                    // called with false in both cases.
                    if (table[cutidx, propidx] == null)
                    {
                        var proval1 = table.CreateAt(cutidx, propidx);
                        proval1.SetValueSI(val, false);
                    }

                    else
                    {
                        table[cutidx, propidx].SetValueSI(val, false);
                    }
                }
            }

        }
        /// <summary>
        /// recut property and blending property  values for a given cut interval
        /// </summary>
        /// <param name="assay">cfa assay</param>
        /// <param name="table">cut interval and blending props table</param>
        public void RecutTable(IAfamAssay assay, IAfamPropertiesForCutsTable table)
        {
            // Without micro cuts nothing is recomputed. isparallel is set to true here, so
            // RecutTableParallel is the path taken, while RecutTableSeq stays callable directly.
            if (assay.MicroCuts == null) return;
            bool isparallel = true;
            
            if(isparallel)
                RecutTableParallel(assay, table);
            else
                RecutTableSeq(assay, table);
        }
        /// <summary>
        /// parallel recut
        /// </summary>
        /// <param name="assay">cfa assay</param>
        /// <param name="table">cut interval and blending props table</param>
        public void RecutTableParallel(IAfamAssay assay, IAfamPropertiesForCutsTable table)
        {
#pragma warning disable EX007 // Exception does not inherit from Exception or any of the system exceptions
            // Each cut runs as its own Parallel.ForEach iteration with a local CutInfo, so
            // compositions are not shared between cuts, and each iteration writes the cells of its
            // own cut row. Exceptions thrown inside iterations surface from ForEach wrapped in an
            // AggregateException.
            System.Threading.Tasks.Parallel.ForEach(table.Cuts.Cuts, (cut) =>
            {
                var cutidx = table.Cuts.IndexOf(cut);
                CutInfo cutinfo = new CutInfo(cut, assay.MicroCuts.Cuts.Cuts.Count());
                getCutComposition(assay, cut, cutinfo);

                foreach (var ProInstance in table.Properties.PropertyInstances)
                {
                    var propidx = table.Properties.IndexOf(ProInstance);
                    var val = EvaluateProp(ProInstance, cutinfo);
                    if (table[cutidx, propidx] == null)
                    {
                        var proval1 = table.CreateAt(cutidx, propidx);
                        proval1.SetValueSI(val, false);
                    }

                    else
                    {
                        table[cutidx, propidx].SetValueSI(val, false);
                    }
                }
            });
#pragma warning restore EX007 // Exception does not inherit from Exception or any of the system exceptions
        }

        /// <summary>
        /// recut pure properties
        /// </summary>
        /// <param name="assay">cfa assay</param>
        /// <param name="table">cut interval and blending props table</param>
        /// <param name="myCut">given cut interval for recutting</param>
        public void RecutPureProperties(IAfamAssay assay, IAfamPropertiesForCutsTable table,
                                        IAfamCutDescription myCut)
        {
            // Builds the mole composition of myCut directly from the micro cuts. Weight yields are
            // turned into normalized mole fractions, prorated by boiling-range overlap with the
            // cut, renormalized, and then expanded to mass and volume fractions. Only properties
            // whose name contains Composition are then written for this cut.
            int ncuts = assay.MicroCuts.Cuts.Cuts.Count();

            // Stored for HandleMassVolFractions, which reads the micro cuts through _myAssay.
            _myAssay = assay;
            //user desired cut
            CutInfo cut = new CutInfo(myCut, assay.MicroCuts.Cuts.Cuts.Count());

            Double[] molwtOfmicrocut = GetAfamProps(assay.MicroCuts, "MolecularWeight");


            Double[] yw = GetAfamProps(assay.MicroCuts, "CutYieldByWt");

            Double sumo = 0.0;
            Double[] fmol;
            Double sumn;
            // Yields are percentages; dividing by 100 turns them into fractions.
            for (var o = 0; o < yw.Count(); o++)
                yw[o] = yw[o] / 100.0;

            fmol = new Double[ncuts];
            sumo = 0.0;
            // Example: yields 0.4 and 0.6 with molecular weights 100 and 200 give 0.004 and 0.003,
            // which normalize to about 0.571 and 0.429.
            for (int j = 0; j < ncuts; j++)
            {
                fmol[j] = yw[j] / molwtOfmicrocut[j];
                sumo += fmol[j];
            }
            for (int j = 0; j < ncuts; j++)
                fmol[j] = fmol[j] / sumo;


            Double[] molfrac = new Double[ncuts];

            Double ll; Double ff;
            // An unset lower or upper temperature means the cut is open on that side and extends
            // to IBP or FBP.
            if (myCut.LowerTemperature.VType == AfamValueType.AVT_Unset)
                ll = IBP;
            else
                ll = myCut.LowerTemperature.ValueSI;
            if (myCut.UpperTemperature.VType == AfamValueType.AVT_Unset)
                ff = FBP;
            else
                ff = myCut.UpperTemperature.ValueSI;

            for (int j = 0; j < ncuts; j++)
            {
                Double BPhigh = assay.MicroCuts.Cuts.Cuts.ElementAt(j).UpperTemperature.ValueSI;
                Double BPlow = assay.MicroCuts.Cuts.Cuts.ElementAt(j).LowerTemperature.ValueSI;
                // A micro cut that ends at or below the cut's lower bound, or starts at or above
                // its upper bound (within 0.0001), contributes nothing. One fully inside keeps its
                // whole mole fraction. One straddling a bound is prorated linearly by the share of
                // its range inside; for example, micro cut 400–420 with lower bound 410 keeps (420
                // − 410)/20, half. The lower-bound test comes first, so a micro cut spanning both
                // bounds is prorated by the lower bound only.
                if (BPhigh <= (ll + 0.0001))
                    molfrac[j] = 0.0;
                else if ((ff - 0.0001) <= BPlow)
                    molfrac[j] = 0.0;
                else if (ll <= BPlow && BPhigh <= ff)
                    molfrac[j] = fmol[j];
                else if (BPlow < ll && ll < BPhigh)
                {
                    molfrac[j] = (BPhigh - ll) * fmol[j] / (BPhigh - BPlow);
                }
                else if (BPlow < ff && ff < BPhigh)
                    molfrac[j] = (ff - BPlow) * fmol[j] / (BPhigh - BPlow);

            }


            //Normalize
            double sumfrac = 0.0;
            for (int j = 0; j < ncuts; j++)
                sumfrac += molfrac[j];

            // A zero sum, which occurs when no micro cut overlaps, leaves all fractions at 0
            // instead of dividing by zero.
            if (sumfrac != 0.0)
            {
                for (int j = 0; j < ncuts; j++)
                    molfrac[j] = molfrac[j] / sumfrac;
            }

            // Mass and volume fractions are derived from the normalized mole fractions before
            // those are copied into the CutInfo.
            HandleMassVolFractions(molfrac, cut);

            for (Int32 jj = 0; jj < molfrac.Length; jj++)
                cut.myMolcomposition[jj] = molfrac[jj];

            var cutidx = table.Cuts.IndexOf(myCut);
            foreach (var ProInstance in table.Properties.PropertyInstances)
            {

                // Only composition properties are recomputed here; all other cells of the table
                // are left untouched.
                if (ProInstance.Property.Name.Contains("Composition"))
                {
                    var propidx = table.Properties.IndexOf(ProInstance);

                    var val = FEMPTY;
                    val = Composition(ProInstance.Property.Name, cut, ProInstance.Parameter.StringValue, 0, ProInstance);


                    // A new cell is addressed by indices, an existing one by the cut and the
                    // property instance.
                    if (table[cutidx, propidx] == null)
                    {
                        var proval1 = table.CreateAt(cutidx, propidx);
                        proval1.SetValueSI(val, false);
                    }

                    else
                    {
                        table[myCut, ProInstance].SetValueSI(val, false);
                    }
                }
            }
        }

        /// <summary>
        /// Estimates a property for a cut from micro-cut values, matched by their centroid boiling
        /// temperatures. Yield properties return 0. Otherwise the values of micro cuts whose
        /// centroid lies inside the cut are averaged. FEMPTY is returned when the micro cuts carry
        /// no instance of the property.
        /// </summary>
        private Double RecutOutsideAssayRange(string myProp, CutInfo cutinf)
        {
            Double xx = FEMPTY;
            if (myProp.Contains("CutYield") || myProp.Contains("CumulativeYield"))
                xx = 0.0;
            else
            {
                Double[] yy = GetAfamMicroCutProps(myProp);

                // Centroid temperatures are shifted by 273.15 to Celsius; FEMPTY entries are left
                // as they are.
                Double[] tt = GetAfamMicroCutProps("CentroidBoilTemp");
                //Celsius
                for (int jj = 0; jj < tt.Length; jj++)
                    if (tt[jj] != FEMPTY) tt[jj] = tt[jj] - 273.15;

                IAfamPropertyInstance propInstance = null;
                if (_myAssay.MicroCuts.Properties.PropertyInstancesForProperty(myProp).Count() > 0)
                    propInstance = _myAssay.MicroCuts.Properties.PropertyInstancesForProperty(myProp).First();
                else
                    return FEMPTY;

                // Property values with a temperature dimension are shifted the same way.
                if (propInstance.Property.Units != null && propInstance.Property.UnitDimensionName.CompareTo("Temperature") == 0)
                {
                    //Celsius
                    for (int jj = 0; jj < yy.Length; jj++)
                        if (yy[jj] != FEMPTY) yy[jj] = yy[jj] - 273.15;
                }

                Double TLowerSI = cutinf._myCut.LowerTemperature.ValueSI;
                Double TUpperSI = cutinf._myCut.UpperTemperature.ValueSI;

                Int32 nmatch = 0;
                Int32 mstart = 0;
                Int32 mend = 0;
                Boolean mstartset = false;
                // nmatch counts centroids inside the cut, mstart is the first centroid at or above
                // the lower bound, and mend is the first at or above the upper bound (index 0 is
                // never recorded as mend). Example: centroids 100, 110, 120 and 130 against bounds
                // 105 and 125 give nmatch 2 and mstart 1.
                for (Int32 jj = 0; jj < tt.Count(); jj++)
                {
                    if (tt[jj] >= TLowerSI && tt[jj] <= TUpperSI)
                        nmatch++;
                    if (tt[jj] >= TLowerSI && !mstartset)
                    {
                        mstart = jj;
                        mstartset = true;
                    }
                    if (tt[jj] >= TUpperSI && mend == 0)
                        mend = jj;
                }

                // With no match or one match, the value at mstart is taken; mstart stays 0 when no
                // centroid reaches the lower bound.
                if (nmatch == 0)
                {
                    xx = yy[mstart];
                }
                else if (nmatch == 1)
                {
                    xx = yy[mstart];
                }
                else
                {
                    // With several matches, the nmatch values starting at mstart are averaged,
                    // which in the example means yy[1] and yy[2]; the loop stops at the end of yy.
                    Double sumxx = 0.0;
                    Double nn = mend - mstart;
                    for (Int32 jj = 0; jj < nmatch; jj++)
                    {
                        if (mstart + jj >= yy.Count()) break;
                        sumxx = sumxx + yy[mstart + jj];
                    }
                    xx = sumxx / nmatch;
                }

                // An averaged kinematic-viscosity value is passed through
                // PC_ViscosityFromIndex3Mix before being returned.
                if (myProp.Contains("KinematicViscosity") && xx != FEMPTY && !Double.IsNaN(xx))
                {
                    xx = PC_ViscosityFromIndex3Mix(xx);
                }

                return xx;
            }
            return xx;
        }
        /// <summary>
        /// Decides whether a property may be reported for a cut; only properties with APR_InRange
        /// are checked. A cut with either temperature unset is rejected. A cut reaching outside
        /// RangeMin to RangeMax is rejected on a side whose extrapolation is None, or on either
        /// side for a formula property. Example: RangeMax 400 and a cut upper bound of 450 fail
        /// when ExtrapolationAboveRange is None, and pass otherwise if the lower side is in range.
        /// </summary>
        public bool IsValidRange(IAfamProperty pr, CutInfo cutinf)
        {
            if (pr != null && pr.RangeType == AfamPropertyRange.APR_InRange)
            {
                if (cutinf._myCut.LowerTemperature.VType == AfamValueType.AVT_Unset ||
                    cutinf._myCut.UpperTemperature.VType == AfamValueType.AVT_Unset)
                    return false;
                //make sure that the cut asking for the property is within the range. The code 
                //below will return "None" type if any of the matches fails.
                if (!(pr.RangeMin <= cutinf._myCut.LowerTemperature.ValueSI &&
                      cutinf._myCut.UpperTemperature.ValueSI <= pr.RangeMax))
                {
                    if (pr.ExtrapolationAboveRange == "None" || pr.IsFormula)
                    {
                        if (cutinf._myCut.UpperTemperature.ValueSI > pr.RangeMax)
                            return false;
                    }

                    if (pr.ExtrapolationBelowRange == "None" || pr.IsFormula)
                    {
                        if (pr.RangeMin > cutinf._myCut.LowerTemperature.ValueSI)
                            return false;
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Expands mole fractions into mass and volume fractions using micro-cut molecular weights
        /// and standard liquid densities. Mass fractions are x·MW normalized to sum 1; the mixture
        /// density is the reciprocal of Σ w/ρ, and each volume fraction is w·ρm/ρ. Example: equal
        /// masses with densities 700 and 900 give ρm ≈ 787.5 and volume fractions 0.5625 and
        /// 0.4375.
        /// </summary>
        private void HandleMassVolFractions(Double[] molcompostion, CutInfo cutinf)
        {
            Int32 nn = _myAssay.MicroCuts.Cuts.Cuts.Count();
            //根据宏观包含的微馏份，微馏份组成计算宏观馏分的质量组成和体积组成--->Start
            //属性中的molecular weithgt
            Double[] moleweightvec = GetAfamProps(_myAssay.MicroCuts, "MolecularWeight");
            Double[] masscomposition = new Double[nn];
            Double[] volcomposition = new Double[nn];
            Double[] ysivec = new Double[nn];
            Double[] SGvec = GetAfamProps(_myAssay.MicroCuts, "StdLiquidDensity");

            Double sumvolfrac = 0.0;
            Double SGm = 0.0;
            Double suminvsg = 0.0;

            //质量组成以及Sum(质量组成/摩尔组成)的计算
            for (int j = 0; j < nn; j++)
            {
                // The division by 100 cancels in the normalization below; suminvsg holds the plain
                // sum of these mass terms.
                masscomposition[j] = molcompostion[j] * moleweightvec[j] / 100.0;
                suminvsg = suminvsg + masscomposition[j];
                ysivec[j] = 100.0 * molcompostion[j];
            }

            //体积组成以及Sum(体积组成)的计算
            for (int j = 0; j < nn; j++)
            {
                // Non-positive totals give all-zero fractions instead of a division by zero.
                if (suminvsg <= 0.0)
                    masscomposition[j] = 0;
                else
                    masscomposition[j] = masscomposition[j] / suminvsg;
                sumvolfrac = sumvolfrac + masscomposition[j] / SGvec[j];
            }

            if (sumvolfrac <= 0.0)
                SGm = 0.0;
            else
                SGm = 1.0 / sumvolfrac; //宏观馏分的平均比重

            Double masssum = 0.0;
            // masssum equals ρm·Σ w/ρ, which is 1 up to rounding, and is divided out so the volume
            // fractions sum to 1.
            for (int j = 0; j < nn; j++)
                masssum = masssum + masscomposition[j] * SGm / SGvec[j];

            for (int j = 0; j < nn; j++)
            {
                if (masssum <= 0.0)
                    volcomposition[j] = 0;
                else
                    volcomposition[j] = masscomposition[j] * SGm / (masssum * SGvec[j]);
            }

            // Results are written only when the CutInfo has both arrays, copied element by
            // element, so each array must hold at least nn entries.
            if (cutinf.myVolcomposition != null && cutinf.myMasscomposition != null)
            {
                for (Int32 kk = 0; kk < nn; kk++)
                {
                    cutinf.myMasscomposition[kk] = masscomposition[kk];
                    cutinf.myVolcomposition[kk] = volcomposition[kk];
                }
            }

            //质量组成和体积组成的计算--->END
        }
        /// <summary>
        /// get AFAMPropertiesForCutsTable associated properties
        /// </summary>
        /// <param name="propname">Property</param>
        /// <param name="api">IAfamPropertyInstance</param>
        /// <returns></returns>
        private Double[] GetAfamMicroCutProps(String propname, IAfamPropertyInstance api = null)
        {
            // Without an instance, all values of the named property come from GetAfamProps. With
            // an instance, its column in the micro-cut table is read per cut, and empty cells
            // become FEMPTY. Null is returned when the instance has no parameter, has an empty
            // parameter, or is not in the table.
            if (api == null)
                return GetAfamProps(_myAssay.MicroCuts, propname);

            Double[] outarray = null;
            if (api.Parameter != null && api.Parameter.VType != AfamValueType.AVT_Empty)
            {
                var table = _myAssay.MicroCuts;
                var proIdx = table.Properties.IndexOf(api);
                if (proIdx < 0)
                    return outarray;

                Int32 j = 0;
                outarray = new Double[table.Cuts.Length];
                for (int i = 0; i < table.Cuts.Cuts.Count(); i++)
                {
                    var val = table[i, proIdx];
                    if (val == null || val.VType == AfamValueType.AVT_Empty)
                        outarray[j++] = FEMPTY;
                    else
                    {
                        outarray[j++] = val.ValueSI;
                    }
                }
            }
            return outarray;
        }
        /// <summary>
        /// Given a parameter(either a double value or a string value), returns all the property values 
        /// for an MDMPropertiesForCutsTable matching the parameter. 
        /// For example, if you wanted the density of the gasoline cut (which had a temperature parameter), you would call 
        /// GetMDMPropsByParameter("Density", 1/(15.6+273.15), null); This function internally iterates through all the cut 
        /// descriptions and returns the Density property value of that cut. 
        /// </summary>
        /// <param name="propName"></param>
        /// <param name="parameterType"></param>
        /// <param name="paramDblVal"></param>
        /// <param name="paramStrVal"></param>
        /// <param name="method"></param>
        /// <returns></returns>
        public Double[] GetAfamPropsByParameter(String propName, AfamValueType parameterType, Double paramDblVal, String paramStrVal, object method=null)
        {
            // Finds the micro-cut instance of propName whose parameter matches and returns its
            // column via the other overload. Doubles must match exactly and strings
            // case-insensitively; AVT_Empty matches nothing, and a string type with a null string
            // returns null at once. If several instances match, the last one's values are
            // returned; if none match, null is returned.
            Double[] outarray = null;
            if (parameterType == AfamValueType.AVT_StringValue && paramStrVal == null)
                return null;

            try
            {
                var table = _myAssay.MicroCuts;
                var props = table.Properties;
                var properties = table.Properties.PropertyInstancesForProperty(propName);
                foreach (IAfamPropertyInstance api in properties)
                {
                    if (parameterType == AfamValueType.AVT_Empty)
                    {
                        continue;
                    }

                    if (parameterType == AfamValueType.AVT_DoubleValue &&
                        api.Parameter.ValueSI != paramDblVal)
                    {
                        continue;
                    }

                    if (parameterType == AfamValueType.AVT_StringValue &&
                        api.Parameter.StringValue.ToLowerInvariant().CompareTo(paramStrVal.ToLowerInvariant()) != 0)
                    {
                        continue;
                    }
                    outarray = GetAfamPropsByParameter(api, parameterType, paramDblVal, paramStrVal, method);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return outarray;
        }
        /// <summary>
        /// get AFAMPropertiesForCutsTable associated properties by parameter
        /// </summary>
        /// <param name="api">IAfamPropertyInstance</param>
        /// <param name="parameterType">AfamValueType</param>
        /// <param name="paramDblVal">double value</param>
        /// <param name="paramStrVal">string value</param>
        /// <param name="method"></param>
        /// <returns></returns>
        public Double[] GetAfamPropsByParameter(IAfamPropertyInstance api,AfamValueType parameterType, Double paramDblVal, String paramStrVal, object method=null)
        {
            // Reads the instance's column from the micro-cut table in cut order, with FEMPTY for
            // missing or empty cells. Before reading, each non-empty value has its VType set to
            // AVT_DoubleValue.
            Double[] outarray = null;
            try
            {
                var table = _myAssay.MicroCuts;
                var props = table.Properties;
                var proIdx = table.Properties.IndexOf(api);
                Int32 j = 0;
                outarray = new Double[table.Cuts.Length];
                foreach (var cutDesc in table.Cuts.Cuts)
                {
                    var cutIdx = table.Cuts.IndexOf(cutDesc);
                    var val = table[cutIdx, proIdx];
                    if (val == null || val.VType == AfamValueType.AVT_Empty)
                        outarray[j++] = FEMPTY;
                    else
                    {
                        val.VType = AfamValueType.AVT_DoubleValue;
                        Double valuefinal = val.ValueSI;
                        outarray[j++] = valuefinal;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return outarray;
        }

        /// <summary>
        /// Computes the cut's liquid mass density from its mole composition, at the temperature
        /// given by the instance parameter and at 100000 Pa. The handler key in iKey is taken from
        /// ViscosityHandler and created through MakeViscHandler when that is -1. A zero density is
        /// replaced by 0.0001.
        /// </summary>
        private unsafe Double ReCutLiquidDensity(IAfamPropertyInstance myAPI, CutInfo cutinf)
        {
            iKey = ViscosityHandler;
            if (iKey == -1)
                MakeViscHandler();

            Double meantemp = myAPI.Parameter.ValueSI;
            Double Pres = 100000.0;
            Double RecutSG;
            // The mole composition is pinned so the native routine can read it by pointer.
            fixed (Double* pY = cutinf.myMolcomposition)
            {
                RecutSG = PC_LiquidMassDensity(iKey, meantemp, Pres, pY);
            }

            if (RecutSG == 0.0) RecutSG = 0.0001;
            return RecutSG;
        }

        /// <summary>
        /// Builds the handler for the current _myAssay and stores its key in iKey for later density
        /// calls.
        /// </summary>
        private void MakeViscHandler()
        {
            try
            {
                iKey = MakeViscHandler(_myAssay);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
