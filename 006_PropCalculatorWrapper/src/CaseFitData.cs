/*
 * Fits a molecular-model assay to measured cut data. EvaluateErrors builds a vector of scaled
 * residuals, one per usable fit datum. It walks each assay together with its entry in
 * compiledCutData, asks the assay for the computed cut property, and records the computed value
 * and error on the shared FitData object. The FineTune and MatchFineTune methods read cutData, or
 * the assay's merged raw cuts, and reshape the assay's yield or standard density arrays one cut at
 * a time; the yield passes then renormalize so the fractions sum to one. stdSum is static, so
 * every instance shares it and each construction resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AMOS;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Holds one data set's fitting inputs: the assays being fitted, their cut data, the per-type
    /// standard deviations that weight the residuals, and the raw assay inputs. Arrays and lists
    /// are reference types, so the instance works on the caller's objects rather than on its own
    /// copies.
    /// </summary>
    public class CaseFitData
    {
        public MolModelAssay[] allMolAssay;
        public List<CutFitData> cutData;           // cut data of this data set, kept apart from other data set runs
        /// <summary>
        /// Standard deviations indexed by the integer value of FitType. EvaluateErrors multiplies
        /// an entry by 0.01, so a value of 5 weights that type's residuals by 0.05. The array must
        /// have an entry for every FitType value that appears in the cut data, or the lookup
        /// throws.
        /// </summary>
        public double[] stdDev;
        public List<IAfamAssay> assayInputs;
        public List<List<CutFitData>> compiledCutData;      // matched with MolModelAssay[] allMolAssay
        /// <summary>
        /// Scale for the mass fraction sum residual. The initializer 0.0025 holds only until the
        /// first instance is constructed, because the constructor overwrites this static field.
        /// </summary>
        public static double stdSum = 0.0025;

        public CaseFitData(MolModelAssay[] AllMolAssays, List<CutFitData> CutData, double[] StdDev, List<IAfamAssay> AssayInputs, List<List<CutFitData>> CompiledCutData)
        {
            // The constructor stores references, so later changes the caller makes to these arrays
            // and lists are seen here, and the reverse.
            allMolAssay = AllMolAssays;
            cutData = CutData;
            stdDev = StdDev;
            // Writing the static field changes the sum scale for every existing instance as well.
            // EvaluateErrors reads it at call time, so the value from the most recent construction
            // is the one in use.
            stdSum = MolModelOption.StdSum;
            assayInputs = AssayInputs;
            compiledCutData = CompiledCutData;
        }

        /// <summary>
        /// Sets up the residuals of the fit: one entry for the mass fraction sum and one for each
        /// cut fit datum of every assay.  Each assay takes its cut data from the matching entry
        /// of the compiled cut data.
        /// </summary>
        /// <param name="AllMolAssay"></param>
        /// <param name="ieqn"></param>
        /// <param name="res"></param>
        /// <param name="printResults"></param>
        /// <param name="caseAssayNameList"></param>
        /// <returns></returns>
        public bool EvaluateErrors(MolModelAssay[] AllMolAssay, ref int ieqn, ref double[] res, bool printResults, string[] caseAssayNameList)
        {
            int ntype = MolModelSignal.NumberType();
            bool errorMessage = true;
            double check;
            // ieqn is reset here and, on return, holds the number of residuals written. res must
            // therefore have room for one entry plus one per evaluated datum across all assays.
            // Data holding the -32767.0 value, and data of type AsphaltByWt, take no slot.
            ieqn = 0;
            double sum = 1.0;

            // Slot 0 always holds the sum residual, scaled by the static stdSum, so the per-datum
            // residuals start at index 1.
            check = (sum - 1.0) / stdSum;                           // deviation of the mass fraction sum from 1, scaled by stdSum
            res[ieqn] = check;
            ieqn += 1;

            // molCount pairs each assay with compiledCutData[molCount], so compiledCutData needs
            // at least as many entries as AllMolAssay has items. After the increment it is one
            // ahead of the current assay, which is why the RON output reads
            // caseAssayNameList[molCount-1].
            int molCount = 0;
            foreach (MolModelAssay molAssay in AllMolAssay)
            {
                    List<CutFitData> currentMolCutData = compiledCutData[molCount];
                    molCount += 1;

                    foreach (CutFitData cuts in currentMolCutData)
                    {
                        // The cut bounds go to every Compute call in the switch. For
                        // DistillationWt and DistillationVol only lowTemp is used, and the
                        // measured value takes the place of the upper bound.
                        double lowTemp = cuts.lowTemp;
                        double uppTemp = cuts.uppTemp;

                        int color1 = molAssay.Index1(lowTemp);
                        int color2 = molAssay.Index2(uppTemp);

                        // res2 receives three PNA percents from ComputeVolPNAPercents or
                        // ComputeMassPNAPercents. Each case that needs it allocates a fresh
                        // three-entry array first, so no values carry over from an earlier datum.
                        double[] res2 = { };

                        for (int idat = 0; idat < cuts.fitData.Count; idat++)
                        {
                            FitData fdata = cuts.fitData[idat];
                            
                            // fitType picks the residual form, and valueSI is the measured target.
                            // paramValue is the extra argument for the viscosity, liquid density,
                            // specific volume and refractive index calls; for distillation it is
                            // the percent distilled.
                            FitType ttype = fdata.fitType;
                            double fitParam = fdata.paramValue;
                            double val = fdata.valueSI;

                            // Data holding exactly this value are skipped before a slot is taken.
                            // Their res entry, ieqn, actValue and error are therefore all left
                            // untouched.
                            if (val == -32767.0)
                            {
                                continue;
                            }

                            double calc = 0.0;
                            // Weight for this type is 0.01 times its standard deviation, so a
                            // stdDev of 2 gives a wt of 0.02.
                            double wt = 0.01 * stdDev[(int)ttype];
                            // Floor for the denominator of the relative residuals, so a small or
                            // zero target does not inflate the residual. With wt 0.02, val 0.1,
                            // calc 0.3 and errLo 1, the residual is 0.2 / (0.02 * 1) = 10 rather
                            // than 0.2 / 0.002 = 100.
                            double errLo = FitData.minScale[(int)ttype];

                            // AsphaltByWt data get no residual and no slot, and their actValue and
                            // error are not updated.
                            if (ttype != FitType.AsphaltByWt)
                            {
                                // Each case must write exactly one res entry and advance ieqn
                                // once, because the lines after the switch read res[ieqn - 1] as
                                // this datum's error. Most cases use the relative form (calc -
                                // val) / (wt * max(val, errLo)). For example, wt 0.02, val 10 and
                                // calc 10.5 give 0.5 / 0.2 = 2.5.
                                switch (ttype)
                                {
                                    case FitType.StdLiqDens:
                                        calc = molAssay.ComputeStdDen(lowTemp, uppTemp);
                                        // Standard density divides by wt times val directly, with
                                        // no errLo floor. For example, val 850, calc 860 and wt
                                        // 0.01 give 10 / 8.5 = 1.18.
                                        res[ieqn++] = (calc - val) / (wt * val);

                                        break;
                                    case FitType.KinVisc:
                                        // The option chooses between two kinematic viscosity
                                        // models. Both receive fitParam as the extra argument, and
                                        // null as the last argument.
                                        if (!MolModelOption.ViscosityIndexCalculation)
                                        { calc = molAssay.ComputeKinVisc(lowTemp, uppTemp, fitParam, null); }
                                        else  // blending index model
                                        {
                                            calc = molAssay.ComputeKinMixVisc(lowTemp, uppTemp, fitParam, null);
                                        }
                                        // Viscosity residuals are logarithmic, so over- and
                                        // under-prediction by the same ratio give equal and
                                        // opposite residuals. For example, calc 11, val 10 and wt
                                        // 0.05 give ln(1.1) / 0.05 = 1.91. Both calc and val must
                                        // be positive for the log to be finite.
                                        res[ieqn++] = System.Math.Log(calc / val) / wt;

                                        break;
                                    case FitType.DynVisc:
                                        calc = molAssay.ComputeDynVisc(lowTemp, uppTemp, fitParam);
                                        // Same logarithmic form as kinematic viscosity, so a
                                        // computed value twice the target gives ln 2 / wt whatever
                                        // the magnitude of the target.
                                        res[ieqn++] = System.Math.Log(calc / val) / wt;

                                        break;
                                    case FitType.VolPpct:
                                    case FitType.VolNpct:
                                    case FitType.VolApct:
                                        // A fresh three-entry array receives the volume split. The
                                        // entry for this datum is then chosen by its enum offset
                                        // from VolPpct.
                                        res2 = new double[3];  
                                        molAssay.ComputeVolPNAPercents(lowTemp, uppTemp, ref res2);

                                        // The index is the enum offset from VolPpct, so this works
                                        // only while VolPpct, VolNpct and VolApct keep consecutive
                                        // values. An offset of 1 reads res2[1], and an offset
                                        // outside 0 to 2 would throw.
                                        calc = res2[((int)ttype) - ((int)FitType.VolPpct)];
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.MassPpct:
                                    case FitType.MassNpct:
                                    case FitType.MassApct:
 
                                        res2 = new double[3];

                                        molAssay.ComputeMassPNAPercents(lowTemp, uppTemp, ref res2);

                                        // Same offset rule against MassPpct, so MassPpct, MassNpct
                                        // and MassApct must also keep consecutive values for the
                                        // index to stay within the three entries.
                                        calc = res2[((int)ttype) - ((int)FitType.MassPpct)];                
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.YieldByVol:
                                        // The assay returns a fraction, which is multiplied by 100
                                        // to match percent targets; a fraction of 0.125 becomes
                                        // 12.5 before the floored relative residual is formed.
                                        calc = molAssay.ComputeVolFrac(lowTemp, uppTemp) * 100;
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));
                                        break;
                                    case FitType.YieldByWt:
                                        // Mass-based counterpart of the volume yield. With val 12,
                                        // calc 12.5, wt 0.03 and errLo below 12, the residual is
                                        // 0.5 / 0.36 = 1.39.
                                        calc = molAssay.ComputeMassFrac(lowTemp, uppTemp) * 100;
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));
                                        break;
                                    case FitType.SulfWtP:
                                        calc = molAssay.ComputeSulfWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.VanadiumWtP:
                                        // When the target is below errLo, the floor sets the
                                        // denominator. For example, val 0.0002 with errLo 0.01 and
                                        // wt 0.05 divides the difference by 0.0005 instead of by
                                        // 0.00001.
                                        calc = molAssay.ComputeVanadiumWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NickelWtP:
                                        calc = molAssay.ComputeNickelWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.UopK:
                                        calc = molAssay.ComputeUopK(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.BureauMinesCorrelationIndex:
                                        calc = molAssay.ComputeBureauMinesCorrelationIndex(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.ReidVP:
                                        calc = molAssay.ComputeReidVP(lowTemp, uppTemp);
                                        // A logarithm needs a positive target, so non-positive
                                        // targets fall back to the relative form, where max(val,
                                        // errLo) sets the denominator. For example, val 0, errLo
                                        // 0.5, wt 0.02 and calc 0.1 give 0.1 / 0.01 = 10. Positive
                                        // targets use the log ratio, as viscosity does.
                                        if (val <= 0.0) { res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo)); }
                                        else { res[ieqn++] = System.Math.Log(calc / val) / wt; }
                                        break;

                                    case FitType.OlefinsByWt:
                                        calc = molAssay.ComputeOlefinsWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.OlefinsByVol:
                                        calc = molAssay.ComputeOlefinsVolPercent(lowTemp, uppTemp);

                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.TrueVP:
                                        calc = molAssay.ComputeTrueVP(lowTemp, uppTemp);
                                        // Same choice as ReidVP: the log ratio for positive
                                        // targets, and the floored relative form otherwise.
                                        if (val <= 0.0) { res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo)); }
                                        else { res[ieqn++] = System.Math.Log(calc / val) / wt; }

                                        break;

                                    case FitType.CarbonWtP:
                                        calc = molAssay.ComputeCarbWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.HydrogenWtP:

                                        calc = molAssay.ComputeHydrWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    
                                    case FitType.CtoHRatio:
                                        calc = molAssay.ComputeCtoHRatio(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.ThiopheWtP:
                                        calc = molAssay.ComputeThiopheWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.ThiopheVolP:
                                        calc = molAssay.ComputeThiopheVolPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.LiquidDens:
                                        // Unlike StdLiqDens, this density case uses the floored
                                        // relative form and passes fitParam to ComputeDen as its
                                        // third argument.
                                        calc = molAssay.ComputeDen(lowTemp, uppTemp, fitParam);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.SpecificVol:
                                        // Specific volume is taken as 1000 divided by the computed
                                        // density, so a density of 800 gives 1.25. fitParam is
                                        // passed to the density call just as for LiquidDens.
                                        calc = 1000.0 / molAssay.ComputeDen(lowTemp, uppTemp, fitParam);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.MolecularWt:
                                        calc = molAssay.ComputeMW(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.TotalAcid:
                                        calc = molAssay.ComputeTotalAcid(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.TotalAcidNumberByVol:
                                        calc = molAssay.ComputeTotalAcidNumberByVol(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.C5WtPercent:
                                        calc = molAssay.ComputeC5WtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.C5VolPercent:
                                        calc = molAssay.ComputeC5VolPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));
                                        
                                        break;

                                    case FitType.NP2AVolPercent:
                                        res2 = new double[3];
                                        molAssay.ComputeVolPNAPercents(lowTemp, uppTemp, ref res2);
                                        // Index 1 plus twice index 2 of the volume split. With 30
                                        // at index 1 and 10 at index 2, calc is 30 + 20 = 50.
                                        calc = res2[1] + 2.0 * res2[2];
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));
                                        break;
                                    case FitType.NPAVolPercent:
                                        res2 = new double[3];
                                        molAssay.ComputeVolPNAPercents(lowTemp, uppTemp, ref res2);
                                        // Indices 1 and 2 summed without weighting, so the same 30
                                        // and 10 give 40.
                                        calc = res2[1] + res2[2];

                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));
                                        break;
                                    case FitType.BasicNitrogenByWt:
                                        calc = molAssay.ComputeBasicNitrogenWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.ConradsonCarbonByWt:
                                    case FitType.MicroCRWtPercent:
                                        // Both types share one case, so a Conradson datum and a
                                        // micro residue datum on the same cut are compared with
                                        // the same computed value.
                                        calc = molAssay.ComputeConradsonCarbonModifiedByWt(lowTemp, uppTemp);

                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));      // Conradson carbon and micro carbon residue share the same method

                                        break;

                                    case FitType.RamsCarbonResidueByWt:
                                        calc = molAssay.ComputeRamsCarbonResidueByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.WaxWtPercent:
                                        calc = molAssay.ComputeWaxWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NitrogenByWt:
                                        calc = molAssay.ComputeNitrogenWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));
                                        
                                        break;
                                    case FitType.MercapSulfWtPercent:
                                        calc = molAssay.ComputeMercapSulfWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.SulfideWtPercent:
                                        calc = molAssay.ComputeSulfideWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.nC7WtPercent:
                                        calc = molAssay.ComputenC7WtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NaphAcidWtPercent:
                                        calc = molAssay.ComputeNaphAcidWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NaphAcidVolPercent:
                                        calc = molAssay.ComputeNaphAcidVolPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    // Saturates are the sum of the paraffinic and naphthenic percents
                                    case FitType.SaturatesVolPercent:
                                        res2 = new double[3];
                                        molAssay.ComputeVolPNAPercents(lowTemp, uppTemp, ref res2);
                                        // Indices 0 and 1 of the volume split are added; with 50
                                        // and 30, calc is 80. No cap is applied here, unlike the
                                        // mass-based case.
                                        calc = res2[0] + res2[1];

                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));
                                        break;
                                    case FitType.SaturatesWtPercent:
                                        res2 = new double[3];
                                        molAssay.ComputeMassPNAPercents(lowTemp, uppTemp, ref res2);
                                        calc = res2[0] + res2[1];
                                        // The mass-based sum is capped at 100 before the residual,
                                        // so a split of 70 and 35 is compared as 100 rather than
                                        // 105.
                                        calc = System.Math.Min(calc, 100.0);

                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.RefracIdx:
                                        // fitParam is forwarded as the extra argument of the
                                        // refractive index call, in the same way as for the
                                        // density and viscosity calls.
                                        calc = molAssay.ComputeRefracIdx(lowTemp, uppTemp, fitParam);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NaphthalVolPercent:
                                        calc = molAssay.ComputeNaphthalVolPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NaphthalWtPercent:
                                        calc = molAssay.ComputeNaphthalWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NParaffWtPercent:
                                        calc = molAssay.ComputeNParaffWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NParaffVolPercent:
                                        calc = molAssay.ComputeNParaffVolPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.iParaffWtPercent:
                                        calc = molAssay.ComputeiParaffWtPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.iParaffVolPercent:
                                        calc = molAssay.ComputeiParaffVolPercent(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.GrossHeatingValue:
                                        calc = molAssay.ComputeGrossHeatingValue(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NetHeatingValue:
                                        calc = molAssay.ComputeNetHeatingValue(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.AromaticityFactor:
                                        calc = molAssay.ComputeAromaticityFactor(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.MONClear:
                                        calc = molAssay.ComputeMONClear(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));				

                                        break;
                                    case FitType.RONClear:
                                        calc = molAssay.ComputeRONClear(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        // The RON output runs only when printResults is set and
                                        // the MicroCutFile environment variable exists, is not
                                        // "0", is not "false" in any letter case, and contains a
                                        // capital K. The residual is written before this block,
                                        // whether or not output happens.
                                        if (printResults)
                                        {
                                            string microcutfile = System.Environment.GetEnvironmentVariable("MicroCutFile");
                                            if ((microcutfile != null) && (microcutfile != "0") && (microcutfile.ToUpperInvariant() != "FALSE"))
                                            {
                                                if (microcutfile.Contains("K"))
                                                {
                                                    // The file is opened in append mode in the working
                                                    // directory for each RON datum, so repeated calls
                                                    // keep adding lines.
                                                    TextWriter writer = new StreamWriter("kParameterRegression.txt", true);
                                                    // Each line holds the assay name, target, computed
                                                    // value and percent deviation, separated by
                                                    // semicolons. For example, target 90 and calc 91.8
                                                    // give a deviation of 2.
                                                    writer.WriteLine(caseAssayNameList[molCount-1] + ";" + val.ToString() + ";" + calc.ToString() + ";" + ((calc - val) / val * 100.0).ToString());
                                                    writer.Close();
                                                }
                                            }
                                        }
                                        break;

                                    case FitType.DONClear:
                                        calc = molAssay.ComputeDONClear(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.AnilinePoint:
                                        calc = molAssay.ComputeAnilinePoint(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.AnilineGravityProduct:
                                        calc = molAssay.ComputeAnilineGravityProduct(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.DieselIndex:
                                        calc = molAssay.ComputeDieselIndex(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.CetaneNumber:
                                        calc = molAssay.ComputeCetaneNumber(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.YieldByMol:
                                        // The mole fraction is turned into a percent in the same
                                        // way as the volume and mass yields.
                                        calc = molAssay.ComputeMoleFrac(lowTemp, uppTemp) * 100;
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));
                   
                                        break;

                                    // Ring types
                                    case FitType.MonoAromByWt:
                                        // The mono-, di- and polyaromatic calls receive true as a
                                        // third argument; the ring-count calls that follow take
                                        // only the cut bounds.
                                        calc = molAssay.ComputeMonoAromByWt(lowTemp, uppTemp, true);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));
                                        
                                        break;

                                    case FitType.DiAromByWt:
                                        calc = molAssay.ComputeDiAromByWt(lowTemp, uppTemp, true);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break; 

                                    case FitType.PolyAromByWt:
                                        calc = molAssay.ComputePolyAromByWt(lowTemp, uppTemp, true);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.Arom1RingByWt:
                                        calc = molAssay.ComputeArom1RingByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Arom2RingByWt:
                                        calc = molAssay.ComputeArom2RingByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.Arom3RingByWt:
                                        calc = molAssay.ComputeArom3RingByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Arom4RingByWt:
                                        calc = molAssay.ComputeArom4RingByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.AromOver4RingByWt:
                                        calc = molAssay.ComputeAromOver4RingByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.Naphthenes1RingByWt:
                                        calc = molAssay.ComputeNaphthenes1RingByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Naphthenes2RingByWt:
                                        calc = molAssay.ComputeNaphthenes2RingByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.Naphthenes3RingByWt:
                                        calc = molAssay.ComputeNaphthenes3RingByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Naphthenes4RingByWt:
                                        calc = molAssay.ComputeNaphthenes4RingByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NaphthenesOver4RingByWt:
                                        calc = molAssay.ComputeNaphthenesOver4RingByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.HydroArom1A1NByWt:
                                        calc = molAssay.ComputeHydroArom1A1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.HydroArom1A2NByWt:
                                        calc = molAssay.ComputeHydroArom1A2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.HydroArom1A3NByWt:
                                        calc = molAssay.ComputeHydroArom1A3NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.HydroAromNaphthalene1NByWt:
                                        calc = molAssay.ComputeHydroAromNaphthalene1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.HydroAromFluoreneByWt:
                                        calc = molAssay.ComputeHydroAromFluoreneByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.HydroArom2A2NByWt:
                                        calc = molAssay.ComputeHydroArom2A2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.HydroArom3A1NByWt:
                                        calc = molAssay.ComputeHydroArom3A1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.HydroArom1AOver3NByWt:
                                        calc = molAssay.ComputeHydroArom1AOver3NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.HydroArom2AOver2NByWt:
                                        calc = molAssay.ComputeHydroArom2AOver2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.HydroArom3AOver1NByWt:
                                        calc = molAssay.ComputeHydroArom3AOver1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.HydroAromOver3AByWt:
                                        calc = molAssay.ComputeHydroAromOver3AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogenOnlyByWt:
                                        calc = molAssay.ComputeNeutralNitrogenOnlyByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogen1AByWt:
                                        calc = molAssay.ComputeNeutralNitrogen1AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogen2AByWt:
                                        calc = molAssay.ComputeNeutralNitrogen2AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogen3AByWt:
                                        calc = molAssay.ComputeNeutralNitrogen3AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogen1NByWt:
                                        calc = molAssay.ComputeNeutralNitrogen1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogen2NByWt:
                                        calc = molAssay.ComputeNeutralNitrogen2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NeutralNitrogen3NByWt:
                                        calc = molAssay.ComputeNeutralNitrogen3NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NeutralNitrogen1A1NByWt:
                                        calc = molAssay.ComputeNeutralNitrogen1A1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogen2A1NByWt:
                                        calc = molAssay.ComputeNeutralNitrogen2A1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogen1A2NByWt:
                                        calc = molAssay.ComputeNeutralNitrogen1A2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogen2AOver1NByWt:
                                        calc = molAssay.ComputeNeutralNitrogen2AOver1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.NeutralNitrogen1AOver2NByWt:
                                        calc = molAssay.ComputeNeutralNitrogen1AOver2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogenOver3AByWt:
                                        calc = molAssay.ComputeNeutralNitrogenOver3AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NeutralNitrogen0AOver3NByWt:
                                        calc = molAssay.ComputeNeutralNitrogen0AOver3NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    case FitType.BasicNitrogenRingOnlyByWt:
                                        calc = molAssay.ComputeBasicNitrogenRingOnlyByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing1NByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing1AByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing1AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing1A1NByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing1A1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing2AByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing2AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing2NByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing2A1NByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing2A1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing1A2NByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing1A2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing3AByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing3AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing3NByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing3NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing2AOver1NByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing2AOver1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing1AOver2NByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing1AOver2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRingOver3AByWt:
                                        calc = molAssay.ComputeBasicNitrogenRingOver3AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.BasicNitrogenRing0AOver3NByWt:
                                        calc = molAssay.ComputeBasicNitrogenRing0AOver3NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.ThiophenesOnlyByWt:
                                        calc = molAssay.ComputeThiophenesOnlyByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes1AByWt:
                                        calc = molAssay.ComputeThiophenes1AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes1NByWt:
                                        calc = molAssay.ComputeThiophenes1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes1A1NByWt:
                                        calc = molAssay.ComputeThiophenes1A1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes2AByWt:
                                        calc = molAssay.ComputeThiophenes2AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes2NByWt:
                                        calc = molAssay.ComputeThiophenes2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes2A1NByWt:
                                        calc = molAssay.ComputeThiophenes2A1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes1A2NByWt:
                                        calc = molAssay.ComputeThiophenes1A2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes3AByWt:
                                        calc = molAssay.ComputeThiophenes3AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes3NByWt:
                                        calc = molAssay.ComputeThiophenes3NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes1AOver2NByWt:
                                        calc = molAssay.ComputeThiophenes1AOver2NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes2AOver1NByWt:
                                        calc = molAssay.ComputeThiophenes2AOver1NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.ThiophenesOver3AByWt:
                                        calc = molAssay.ComputeThiophenesOver3AByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.Thiophenes0AOver3NByWt:
                                        calc = molAssay.ComputeThiophenes0AOver3NByWt(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;

                                    // Carbon types
                                    case FitType.AromaticCarbon_Ca:
                                        calc = molAssay.ComputeAromaticCarbon_Ca(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.NaphthenicCarbon_Cn:
                                        calc = molAssay.ComputeNaphthenicCarbon_Cn(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.C13NMRNParaffinicCarbon_Cnp:
                                        calc = molAssay.ComputeC13NMRNParaffinicCarbon_Cnp(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.C13NMRIsoParaffinicCarbon_Cip:
                                        calc = molAssay.ComputeC13NMRIsoparaffinicCarbon_Cip(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.C13NMRTotalParaffinicCarbon_Ctp:
                                        calc = molAssay.ComputeC13NMRTotalParaffinicCarbon_Ctp(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.C13NMRNaphthenicCarbon_Cn:
                                        calc = molAssay.ComputeC13NMRNaphthenicCarbon_Cn(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    case FitType.C13NMRAromaticCarbon_Ca:
                                        calc = molAssay.ComputeC13NMRAromaticCarbon_Ca(lowTemp, uppTemp);
                                        res[ieqn++] = (calc - val) / (wt * System.Math.Max(val, errLo));

                                        break;
                                    // The distillation value is the temperature at which the yield given by the parameter is reached
                                    case FitType.DistillationWt:
                                        // Distillation data swap the usual roles: val is the
                                        // temperature and fitParam is the percent distilled. The
                                        // computed fraction from lowTemp up to val is compared
                                        // with fitParam / 100 without weighting. For example,
                                        // fitParam 50 and a computed fraction of 0.48 give -0.02.
                                        calc = molAssay.ComputeMassFrac(lowTemp, val);
                                        res[ieqn] = calc - fitParam / 100.0;

                                        // ieqn is advanced on its own line, so the write above and
                                        // the error read after the switch both refer to the same
                                        // slot.
                                        ieqn++;
                                        break;

                                    case FitType.DistillationVol:
                                        calc = molAssay.ComputeVolFrac(lowTemp, val);
                                        res[ieqn] = calc - fitParam / 100.0;

                                        ieqn++;
                                        break;

                                }

                                // Both values are stored on the FitData object itself, so any
                                // holder of the same cut data can read them after the call. error
                                // is the scaled residual, not the raw difference.
                                fdata.actValue = calc;
                                fdata.error = res[ieqn - 1];
                            }
                        }
                    }
                }

            return errorMessage;
        }

        /// <summary>
        /// Resets the boiling points and standard liquid densities of the assay to those of the model.
        /// </summary>
        /// <param name="molAssay"></param>
        /// <param name="wrapper"></param>
        /// <returns></returns>
        public bool ResetTbKAndDensity(MolModelAssay molAssay, PropCalculatorWrapper wrapper)
        {
            int np = MolModelSignal.NumberPure();
            // Passes the model's boiling points to the assay, and then its standard liquid
            // densities, through the assay's update calls. The method returns true in every case.
            double[] Tbk = MolModelSignal.Tbk();
            molAssay.UpdateTbKMolAssay(Tbk);

            double[] StdDen = MolModelSignal.StdDen();
            molAssay.UpdateStdLiqDen(StdDen);

            
            return true;

        }
        /// <summary>
        /// Fine tunes the standard liquid densities of the assay unless an isomer fine tune is requested.
        /// </summary>
        /// <param name="molAssay"></param>
        /// <param name="wrapper"></param>
        /// <returns></returns>
        public bool FineTune(MolModelAssay molAssay, PropCalculatorWrapper wrapper, IAfamAssay assay, bool isomerFineTune)
        {
            // When an isomer fine tune is requested, nothing is changed here. In either case the
            // result is true.
            if (!isomerFineTune)
            {
                MatchFineTuneStdLD(molAssay, assay, wrapper);
            }

            return true;
        }

        /// <summary>
        /// Behaves like FineTune: it matches standard densities unless isomerFineTune is set, and
        /// returns true in every case.
        /// </summary>
        public bool FineTuneWithGC(MolModelAssay molAssay, PropCalculatorWrapper wrapper, IAfamAssay assay, bool isomerFineTune)
        {
            if (!isomerFineTune)
            {
                MatchFineTuneStdLD(molAssay, assay, wrapper);
            }

            return true;
        }


        /// <summary>
        /// ttype selects the basis: YieldByWt, YieldByMol, or any other value, which takes the
        /// volume branches. damp blends the full correction with no change; with damp 0.5, a wanted
        /// factor of 1.2 becomes 1.1.
        /// </summary>
        public bool FineTuneYield(FitType ttype, MolModelAssay molAssay, double damp, IAMOSMessagesHandler _messages)
        {
            // This routine is used for fine tuning the yield distribution so that the total yield in
            // each cut matches the cut fit data.  The yields inside the cut range are scaled to the
            // target, and the remainder is rescaled afterwards so that the total yield is still unity.

            int np = MolModelSignal.NumberPure();

            // trueadj marks every component scaled by at least one cut. The final renormalization
            // scales marked and unmarked components by different factors.
            bool[] trueadj = new bool[np];

            double[] X;

            double[] Tbk = MolModelSignal.Tbk();

            double value;

            for (int i = 0; i < np; i++)
            {
                trueadj[i] = false;
            }

            // Use mass yield, mole yield or volume yield for comparison and computation
            if (ttype == FitType.YieldByWt)
            {
                // X is the fraction array for the chosen basis, and the scaling that follows
                // multiplies its entries in place.
                X = molAssay.MassFrac();
            }
            else if (ttype == FitType.YieldByMol)
            {
                X = molAssay.MolFrac();
            }
            else   // == YIELDBYVOL
            {
                X = molAssay.VolFrac();
            }

            // Cuts are handled in list order, and each sees the yields already changed by earlier
            // cuts, so components shared by overlapping cuts are scaled more than once.
            foreach (CutFitData cut in cutData)
            {
                for (int idat = 0; idat < cut.fitData.Count; idat++)
                {
                    FitData fdata = cut.fitData[idat];

                    // Check the fit data yield type
                    if (fdata.fitType == ttype)
                    {
                        // Percent targets become fractions, so a target of 20 becomes 0.20.
                        double val = 0.01 * fdata.valueSI;
                        double Tlow = cut.lowTemp;
                        // The skip test that follows adds 273.15 to the cut bounds before
                        // comparing them with Tbk. It drops targets above 99.99 percent, and cuts
                        // whose bounds enclose the boiling points of both the first and the last
                        // component.
                        double Tupp = cut.uppTemp;
                        double rad;

                        // Skip a single value yield constraint, and don't adjust anything where we are just
                        // matching a vaporization curve at the low and high temperatures by mistake
                        if ((val > 0.9999) || ((Tlow + 273.15 <= Tbk[0]) && (Tupp + 273.15 >= Tbk[np - 1])))
                        {
                            continue;
                        }

                        if (ttype == FitType.YieldByWt)
                        {
                            rad = molAssay.ComputeMassFrac(Tlow, Tupp);
                        }
                        else if (ttype == FitType.YieldByMol)
                        {
                            rad = molAssay.ComputeMoleFrac(Tlow, Tupp);
                        }
                        else
                        {
                            rad = molAssay.ComputeVolFrac(Tlow, Tupp);
                        }

                        SloppyInfo sRange;              
                        // sRange supplies the component index window c1 to c2, a weight sFactor
                        // for each component, and two temperature windows, t1e to t2e and t1l to
                        // t2l, which are compared with Tbk.
                        molAssay.SetZeroSloppyMCTemperatureRange(Tlow, Tupp, out sRange);

                        double Xsum = 0.0, XomegaSum = 0.0, Xsloppy = 0.0, XomegaSloppy = 0.0;
                        double scale = 1.0;
                        double t1, t2;

                        for (int i = sRange.c1; i <= sRange.c2; i++)
                        {
                            // omega is the weight with which a component counts toward this cut's
                            // yield. Weighted sums use omega, while Xsum uses plain yields.
                            double omega = sRange.sFactor[i];

                            // sum up the yield values in the cut range and the value of omega times the yield value
                            if ((sRange.t1e <= Tbk[i]) && (Tbk[i] <= sRange.t2e))
                            {
                                Xsum += X[i];
                                XomegaSum += omega * X[i];
                            }
                            else if (omega > 0.0)
                            {
                                // Components outside the t1e to t2e window count only when their
                                // weight is positive. Their sums form the sloppy share, which
                                // scaling inside the window cannot change.
                                Xsloppy += X[i];
                                XomegaSloppy += omega * X[i];
                            }
                        }

                        // When no component in the window carries weighted yield, no factor can be
                        // found, so the cut is skipped.
                        if ((XomegaSum + XomegaSloppy) == 0.0)
                        {
                            continue;
                        }
                        // If the sloppy part is too high (or if all we are doing is watching the sloppy part) 
                        // we can't turn up the sum in our range. We have to do the whole thing.
                        if ((XomegaSloppy > val) || (XomegaSum == 0.0))
                        {
                            // Whole-window case: everything in t1l to t2l is scaled by one factor.
                            // For example, val 0.20, XomegaSum 0.10 and XomegaSloppy 0.25 give
                            // 0.20 / 0.35 = 0.571.
                            scale = val / (XomegaSum + XomegaSloppy);
                            t1 = sRange.t1l;
                            t2 = sRange.t2l;
                        }
                        // Otherwise we scale only inside our range
                        else
                        {
                            // The inside share must supply what the sloppy share does not. For
                            // example, val 0.20, XomegaSloppy 0.02 and XomegaSum 0.15 give 0.18 /
                            // 0.15 = 1.2.
                            scale = (val - XomegaSloppy) / XomegaSum;
                            // Caps the factor so the scaled inside yield never exceeds 1. With
                            // Xsum 0.6, a factor of 2 is reduced to 1 / 0.6 = 1.667.
                            if (scale * Xsum > 1.0)
                            {
                                scale = 1.0 / Xsum;
                            }

                            t1 = sRange.t1e;
                            t2 = sRange.t2e;
                        }

                        // Damping and clamping: a factor of 1.2 with damp 0.5 becomes 1.1. The
                        // result is then held between 0.25 and 2, so one cut can shrink a yield at
                        // most fourfold and at most double it.
                        scale = 1.0 + damp * (scale - 1.0);
                        scale = Math.Max(0.25, Math.Min(scale, 2.0));

                        for (int i = sRange.c1; i <= sRange.c2; i++)
                        {
                            // Only components whose Tbk lies inside the chosen window are scaled,
                            // and only those are marked in trueadj.
                            if (t1 <= Tbk[i] && Tbk[i] <= t2)
                            {
                                X[i] = X[i] * scale;
                                trueadj[i] = true;
                            }
                        }

                        if (ttype == FitType.YieldByWt)
                        {
                            value = molAssay.ComputeMassFrac(Tlow, Tupp);
                        }
                        else if (ttype == FitType.YieldByMol)
                        {
                            value = molAssay.ComputeMoleFrac(Tlow, Tupp);
                        }
                        else
                        {
                            value = molAssay.ComputeVolFrac(Tlow, Tupp);
                        }
                    }
                }
            }

            double XomegaSumAll2, XsumAll2;
            double scale1, scale2;

            scale1 = scale2 = 1.0;

            XomegaSumAll2 = XsumAll2 = 0.0;
            // Splits the total into XomegaSumAll2, the marked components, and XsumAll2, the rest.
            // Despite its name, the first sum holds plain yields.
            for (int i = 0; i < np; i++)
            {
                if (trueadj[i])
                {
                    XomegaSumAll2 += X[i];
                }
                else
                {
                    XsumAll2 += X[i];
                }
            }

            // Scale (up or down) all the data points so that the yield is still unity
            scale1 = (1.0 - XomegaSumAll2 - XsumAll2) / (XomegaSumAll2 + 2.0 * XsumAll2);
            // With s = (1 - A - B) / (A + 2B), scaling A by 1 + s and B by 1 + 2s gives A + B +
            // s(A + 2B) = 1, so unmarked components take twice the relative change. For example, A
            // = 0.3 and B = 0.8 give s = -0.0526 and factors 0.947 and 0.895; the new parts, 0.284
            // and 0.716, sum to 1.
            scale2 = 1.0 + 2.0 * scale1;
            scale1 = 1.0 + scale1;

            // The 0.25 to 2 clamp is applied after s is found, so when either factor is clamped
            // the total no longer comes out at exactly 1.
            scale1 = Math.Max(0.25, Math.Min(scale1, 2.0));
            scale2 = Math.Max(0.25, Math.Min(scale2, 2.0));

            // Adjust all the distribution values
            {
                for (int i = 0; i < np; i++)
                {
                    if (trueadj[i])
                    {
                        X[i] = X[i] * scale1;
                    }
                    else
                    {
                        X[i] = X[i] * scale2;
                    }
                }
            }

            // Adjust dependent data points for sulfur, nitrogen, total acid, etc
            molAssay.UpdateDependentComps(ttype);

            return true;
        }
        /// <summary>
        /// Fine tunes the yield distribution like FineTuneYield, but leaves the yields that come from
        /// GC composition data unchanged and scales only the remaining yields.
        /// </summary>
        /// <param name="ttype"></param>
        /// <param name="molAssay"></param>
        /// <param name="damp"></param>
        /// <param name="_messages"></param>
        /// <returns></returns>
        public bool FineTuneYieldWithGCComposition(FitType ttype, MolModelAssay molAssay, double damp, IAMOSMessagesHandler _messages)
        {
            int np = MolModelSignal.NumberPure();

            bool[] trueadj = new bool[np];

            double[] X;

            double[] Tbk = MolModelSignal.Tbk();
            // Components whose data quality is DataQuality.Custom keep their yield through every
            // cut and through the normalization; only the clipping of negative values applies to
            // them.
            DataQuality[] massFracDQ = molAssay.MassFracDataQuality();
            double[] fixedMFR = molAssay.FixedMassFracValue();
            double volumeFractionAdjustmentAmount = molAssay.FixedVolumeFractionAdjustment();

            double value;

            for (int i = 0; i < np; i++)
            {
                trueadj[i] = false;
            }

            // Use mass yield, mole yield or volume yield for comparison and computation
            if (ttype == FitType.YieldByWt)
            {
                // X is the fraction array for the chosen basis and is scaled in place, as in
                // FineTuneYield.
                X = molAssay.MassFrac();
            }
            else if (ttype == FitType.YieldByMol)
            {
                X = molAssay.MolFrac();
            }
            else   // == YIELDBYVOL
            {
                X = molAssay.VolFrac();
            }

            foreach (CutFitData cut in cutData)
            {
                for (int idat = 0; idat < cut.fitData.Count; idat++)
                {
                    FitData fdata = cut.fitData[idat];

                    // Check the fit data yield type
                    if (fdata.fitType == ttype)
                    {
                        // Percent target to fraction, as in FineTuneYield; a target of 35 becomes
                        // 0.35.
                        double val = 0.01 * fdata.valueSI;
                        double Tlow = cut.lowTemp;
                        // The skip test that follows is the same as in FineTuneYield: targets
                        // above 99.99 percent are dropped, as are cuts whose bounds plus 273.15
                        // enclose every component's Tbk.
                        double Tupp = cut.uppTemp;
                        double rad;

                        // Skip a single value yield constraint, and don't adjust anything where we are just
                        // matching a vaporization curve at the low and high temperatures by mistake
                        if ((val > 0.9999) || ((Tlow + 273.15 <= Tbk[0]) && (Tupp + 273.15 >= Tbk[np - 1])))
                        {
                            continue;
                        }

                        if (ttype == FitType.YieldByWt)
                        {
                            rad = molAssay.ComputeMassFrac(Tlow, Tupp);
                        }
                        else if (ttype == FitType.YieldByMol)
                        {
                            rad = molAssay.ComputeMoleFrac(Tlow, Tupp);
                        }
                        else
                        {
                            rad = molAssay.ComputeVolFrac(Tlow, Tupp);
                        }

                        SloppyInfo sRange;
                        // sRange supplies the index window, the weights and the two temperature
                        // windows, as in FineTuneYield.
                        molAssay.SetZeroSloppyMCTemperatureRange(Tlow, Tupp, out sRange);

                        double XsumHigh = 0.0, XomegaSumHigh = 0.0, Xsum = 0.0, XomegaSum = 0.0, XsumLow = 0.0, XomegaSumLow = 0.0, Xsloppy = 0.0, XomegaSloppy = 0.0;
                        double scale = 1.0;
                        double t1, t2;

                        for (int i = sRange.c1; i <= sRange.c2; i++)
                        {
                            double omega = sRange.sFactor[i];

                            // sum up the yield values in the cut range, keeping the GC values apart
                            if ((sRange.t1e <= Tbk[i]) && (Tbk[i] <= sRange.t2e))
                            {
                                // Inside the exact window, Custom components go to the High sums
                                // and the others to the plain sums. Outside it, positive-weight
                                // Custom components go to the Low sums and the others to the
                                // sloppy sums.
                                if (massFracDQ[i] == DataQuality.Custom)
                                {
                                    XsumHigh += X[i];
                                    XomegaSumHigh += omega * X[i];
                                }
                                else
                                { 
                                    Xsum += X[i];
                                    XomegaSum += omega * X[i];
                                }
                            }
                            else if (omega > 0.0)
                            {
                                // Outside components with zero weight are ignored here, whether
                                // Custom or not.
                                if (massFracDQ[i] == DataQuality.Custom)
                                {
                                    XsumLow += X[i];
                                    XomegaSumLow += omega * X[i];
                                }
                                else
                                {
                                    Xsloppy += X[i];
                                    XomegaSloppy += omega * X[i];
                                }
                            }
                        }

                        // The cut is skipped when no component in the window carries weighted
                        // yield, counting the Custom ones.
                        if ((XomegaSum + XomegaSloppy + XomegaSumHigh + XomegaSumLow) == 0.0)
                        {
                            continue;
                        }
                        // The GC values alone already exceed the target
                        if ((XomegaSumHigh + XomegaSumLow) > val)
                        {
                            // When the Custom components alone exceed the target, factor 0 empties
                            // every non-Custom component in the t1l to t2l window. For example,
                            // val 0.10 against a Custom share of 0.12 zeroes them all.
                            scale = 0.0;
                            t1 = sRange.t1l;
                            t2 = sRange.t2l;
                        }
                        // If the sloppy part is too high (or if all we are doing is watching the sloppy part) 
                        // we can't turn up the sum in our range. We have to do the whole thing.
                        else if ((XomegaSloppy > (val - XomegaSumHigh - XomegaSumLow)) || (XomegaSum == 0.0))
                        {
                            // The Custom shares are taken off the target first. For example, val
                            // 0.30 with Custom 0.05 leaves 0.25; a sloppy share of 0.28 exceeds
                            // that, so with XomegaSum 0.12 the factor is 0.25 / 0.40 = 0.625
                            // across the t1l to t2l window.
                            scale = (val - XomegaSumHigh - XomegaSumLow) / (XomegaSum + XomegaSloppy);
                            t1 = sRange.t1l;
                            t2 = sRange.t2l;
                        }
                        // Otherwise we scale only inside our range
                        else
                        {
                            // Inside-only factor after removing both Custom shares and the sloppy
                            // share. For example, val 0.30, Custom 0.05, sloppy 0.05 and XomegaSum
                            // 0.16 give 0.20 / 0.16 = 1.25, which is then capped by 1 / Xsum as in
                            // FineTuneYield.
                            scale = (val - XomegaSumHigh - XomegaSumLow - XomegaSloppy) / XomegaSum;
                            if (scale * Xsum > 1.0)
                            {
                                scale = 1.0 / Xsum;
                            }

                            t1 = sRange.t1e;
                            t2 = sRange.t2e;
                        }

                        // A zero factor skips damping and clamping, so it stays zero. A positive
                        // factor is damped and clamped to 0.25 to 2 as in FineTuneYield.
                        if (scale > 0.0)
                        {
                            scale = 1.0 + damp * (scale - 1.0);
                            scale = Math.Max(0.25, Math.Min(scale, 2.0));
                        }

                        for (int i = sRange.c1; i <= sRange.c2; i++)
                        {
                            if (t1 <= Tbk[i] && Tbk[i] <= t2)
                            {
                                // Custom components in the window keep their yield and are not
                                // marked, so they stay out of the marked group in the
                                // renormalization.
                                if (massFracDQ[i] != DataQuality.Custom)
                                {
                                    X[i] = X[i] * scale;
                                    trueadj[i] = true;
                                }
                            }
                        }

                        if (ttype == FitType.YieldByWt)
                        {
                            value = molAssay.ComputeMassFrac(Tlow, Tupp);
                        }
                        else if (ttype == FitType.YieldByMol)
                        {
                            value = molAssay.ComputeMoleFrac(Tlow, Tupp);
                        }
                        else
                        {
                            value = molAssay.ComputeVolFrac(Tlow, Tupp);
                        }
                    }
                }
            }

            double xsum = 0, xsumLow = 0, xsumHigh = 0;

            xsumLow = xsumHigh = xsum = 0.0;
            // First split of the total: xsum for marked components, xsumLow for Custom ones, and
            // xsumHigh for the rest.
            for (int i = 0; i < np; i++)
            {
                if (trueadj[i])
                {
                    xsum += X[i];
                }
                else if (massFracDQ[i] == DataQuality.Custom)
                {
                    xsumLow += X[i];
                }
                else
                {
                    xsumHigh += X[i];
                }
            }

            // Normalize the values that are not fixed by GC data so that the total yield is unity
            double normScale = (1.0 - xsumLow) / (xsum + xsumHigh);

            // The sums are rebuilt after scaling by normScale, which has set the non-Custom total
            // to 1 - xsumLow. For example, Custom 0.3, marked 0.5 and rest 0.3 give normScale 0.7
            // / 0.8 = 0.875, so the marked and rest parts become 0.4375 and 0.2625.
            xsumLow = xsumHigh = xsum = 0.0;
            for (int i = 0; i < np; i++)
            {
                if (trueadj[i])
                {
                    X[i] = normScale * X[i];
                    xsum += X[i];
                }
                else if (massFracDQ[i] == DataQuality.Custom)
                {
                    xsumLow += X[i];
                }
                else
                {
                    X[i] = normScale * X[i];
                    xsumHigh += X[i];
                }
            }

            // Scale (up or down) the adjusted and the remaining data points
            double scale1 = (1.0 - xsum - xsumHigh) / (xsum + 2.0 * xsumHigh);
            // The same split as in FineTuneYield, worked on the normalized sums. For example,
            // 0.4375 and 0.2625 give s = 0.3 / 0.9625 = 0.312, so scale1 is 1.312 and scale2 is
            // 1.623, bringing the pair to 0.574 and 0.426, which sum to 1.
            double scale2 = 1.0 + 2.0 * scale1;
            scale1 = 1.0 + scale1;

            scale1 = Math.Max(0.25, Math.Min(scale1, 2.0));
            scale2 = Math.Max(0.25, Math.Min(scale2, 2.0));

            // Adjust all the distribution values, GC values stay as they are
            {
                for (int i = 0; i < np; i++)
                {
                    if (trueadj[i])
                    {
                        // Multiplying by 1 - xsumLow shrinks the pair back to the non-Custom
                        // share. In the example, 0.574 and 0.426 become 0.402 and 0.298, which
                        // with the Custom 0.3 sum to 1.
                        X[i] = X[i] * scale1 * (1.0 - xsumLow);
                    }
                    else if (massFracDQ[i] != DataQuality.Custom)
                    {             
                        // Custom components fail this test and are not multiplied, so their yields
                        // stay as they were.
                        X[i] = X[i] * scale2 * (1.0 - xsumLow);
                    }

                    // Any negative entry is set to zero, including Custom ones, before the
                    // dependent components are updated.
                    if (X[i] < 0.0)
                    {
                        X[i] = 0.0;
                    }
                }
            }

            // Adjust dependent data points for sulfur, nitrogen, total acid, etc
            molAssay.UpdateDependentCompsWithGC(ttype, molAssay.MassFracDataQuality(), molAssay.FixedMassFracValue(), molAssay.FixedVolumeFractionAdjustment());

            return true;
        }

        /// <summary>
        /// toSkip is indexed by the class number returned by FindClass and must be long enough for
        /// every class named here. Entries that are already true stay true, and no entry is set to
        /// false.
        /// </summary>
        public void FineTuneSetSkip(ref bool[] toSkip)
        { 
            int idx;

            // skip the sulfur, nitrogen, acid and oxygen classes
        idx = MolModelSignal.FindClass("Mercaptans [S1]");
        // Each lookup uses the full class name, bracketed tag included, and the returned index is
        // written without a check.
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Thiophene/Sulfide [S2]");
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Sulfoxide [SOx]");
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Sulfur/Oxygen [SOx]");
        toSkip[idx] = true;

        // Neutral nitrogen classes, including the sulfur- and oxygen-bearing ones, are marked so
        // the density and sulfur passes leave their yields alone.
        idx = MolModelSignal.FindClass("Neutral Nitrogen [N1]");
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Neutral Nitrogen [N2]");
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Neutral Nitrogen/Sulfur [N1S1]");
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Neutral Nitrogen/Oxygen [N1Ox]");
        toSkip[idx] = true;

        // Basic nitrogen classes are marked in the same four forms as the neutral ones.
        idx = MolModelSignal.FindClass("Basic Nitrogen [N1]");
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Basic Nitrogen [N2]");
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Basic Nitrogen/Sulfur [N1S1]");
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Basic Nitrogen/Oxygen [N1Ox]");
        toSkip[idx] = true;

        // Phenols and the two acid classes complete the fifteen marked classes.
        idx = MolModelSignal.FindClass("Phenols [O1]");
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Paraffinic Acids [O2]");
        toSkip[idx] = true;
        idx = MolModelSignal.FindClass("Aromatic Acids [O2]");
        toSkip[idx] = true;
        }


        // Scales the standard liquid densities within each cut until the computed cut density matches its target
        public bool MatchFineTuneStdLD_Original(FitType ttype, MolModelAssay molAssay)
        {
            int np = MolModelSignal.NumberPure();          //number of pure components
            int ntype = MolModelSignal.NumberType();            //Returns the number of types, which is the sum of the types in each number class

            double[] X0 = molAssay.MassFrac();
            double[] Tbk = molAssay.GetTbK();

            double[] X01 = MolModelSignal.StdDen();
            // The base densities are saved to the assay's MolChar before any tuning, so the saved
            // values stay at model values when no datum is matched.
            molAssay.SaveStdLiqDenToMolChar(X01);

            double[] minGrid = MolModelSignal.StdDenFineTuneMin();  	// includes range limits
            double[] maxGrid = MolModelSignal.StdDenFineTuneMax();  	// includes range limits

            double[] scaleOriginal = new double[np];
            int[] molType = MolModelSignal.MolType();

            double[] massAssayScale = null;
            // One product of applied scales per cut entry, starting at 1. massAssayCount advances
            // once for each datum of type ttype, whether or not scaling happened.
            int massAssayCount = 0;
            if (massAssayScale == null)
            {
                massAssayScale = new double[cutData.Count];
                for (int i = 0; i < cutData.Count; ++i) { massAssayScale[i] = 1.0; }
            }

            foreach (CutFitData cut in cutData)
            {
                for (int idat = 0; idat < cut.fitData.Count; idat++)
                {
                    FitData fdata = cut.fitData[idat];

                    // target the Std liquid density grouping
                    if (fdata.fitType == ttype)
                    {
                        double val = fdata.valueSI;
                        double Tlow = cut.lowTemp;
                        double Tupp = cut.uppTemp;

                        // Take the sloppy MC limits outside of the interval into account
                        SloppyInfo useRange;
                        // The extended window decides which components, c1 to c2, are rescaled for
                        // this target.
                        molAssay.SetExtendedSloppyMCTemperatureRange(Tlow, Tupp, out useRange);

                        // Each target starts from the base densities X01, so the computed density
                        // here carries no scaling left by an earlier cut.
                        molAssay.UpdateStdLiqDen(X01);
                        double could1 = molAssay.ComputeStdDen(Tlow, Tupp);

                        // Iteration requires the target and the computed density to share a sign,
                        // and the computed density to be nonzero.
                        if (val / could1 > 0.0)
                        {
                            int iLoop = 0;
                            // Repeats until the cut density is within 0.001 of val, until more
                            // than 200 passes have run, or until a pass computes 0.
                            while (Math.Abs(val - could1) > 0.001)
                            {
                                iLoop++;

                                // Each pass scales the base array X01, not the previous scaled
                                // array, by the ratio of the target to the latest computed
                                // density. For example, target 860 and computed 850 give 1.0118.
                                double scale = val / could1;
                                // scaleOriginal is refilled from X01 on each pass, so components
                                // outside the window keep their base density.
                                Array.Copy(X01, scaleOriginal, np);
                                for (int i = useRange.c1; i <= useRange.c2; i++)
                                {
                                    scaleOriginal[i] = X01[i] * scale;

                                    // Each scaled density is held between its minGrid and maxGrid
                                    // entries.
                                    if (minGrid[i] > scaleOriginal[i]) scaleOriginal[i] = minGrid[i];   // controls for min and max range
                                    else if (maxGrid[i] < scaleOriginal[i]) scaleOriginal[i] = maxGrid[i];
                                }

                                molAssay.UpdateStdLiqDen(scaleOriginal);
                                could1 = molAssay.ComputeStdDen(Tlow, Tupp);
                                // The pass limit is checked after the recompute, so on pass 201
                                // the assay holds the new densities, but they are not saved to
                                // MolChar.
                                if (iLoop > 200)
                                {
                                    break;
                                }

                                if (could1 != 0.0)
                                {
                                    molAssay.UpdateStdLiqDen(scaleOriginal);
                                    // Each accepted pass writes the scaled densities to the assay
                                    // and to its MolChar, and multiplies this cut's entry by the
                                    // ratio when the ratio is positive.
                                    molAssay.SaveStdLiqDenToMolChar(scaleOriginal);
                                    if (scale > 0.0) massAssayScale[massAssayCount] *= scale;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // Counts each datum of type ttype, whether or not it entered the loop.
                        massAssayCount++;
                    }
                }
            }

            return true;
        }



        /// <summary>
        /// Fits the standard liquid densities of the pseudo components so that the computed density
        /// of each input cut matches the cut's target density.
        /// </summary>
        /// <param name="molAssay"></param>
        /// <param name="assay"></param>
        /// <param name="wrapper"></param>
        /// <returns></returns>
        public bool MatchFineTuneStdLD(MolModelAssay molAssay, IAfamAssay assay, PropCalculatorWrapper wrapper)
        {
            int np;
            // np follows the MolChar's assay version and mass-fraction count when the MolChar, its
            // version and its mass fractions are all present; otherwise it is the model default.
            // The work arrays are sized by it.
            if (assay.MolChar != null && assay.MolChar.MCAssayVersion != "" && assay.MolChar.MassFrac != null)
            {
                np = MolModelSignal.NumberPure(assay.MolChar.MCAssayVersion, assay.MolChar.MassFrac.Count()); 
            }
            else
            {
                np = MolModelSignal.NumberPure();          //number of pure components
            }

            int ntype = MolModelSignal.NumberType();      //Returns the number of types, which is the sum of the types in each number class

            double[] X0 = molAssay.MassFrac();
            double[] Tbk = molAssay.GetTbK();

            // X01 keeps the model densities, which serve as the fallback for components that no
            // cut reaches.
            double[] X01 = MolModelSignal.StdDen();


            IAfamPropertiesForCutsTable inputData = assay.MergedRawData;

            // Target densities from the wrapper's input summary, keyed by cut description and
            // looked up by temperature range for each cut.
            Dictionary<IAfamCutDescription, double> cutStdLiqDen = wrapper.GetInputSummaryDataWithCutInfo(assay, "StdLiquidDensity");
            // The model densities are saved to MolChar before tuning begins.
            molAssay.SaveStdLiqDenToMolChar(X01);

            double[] minGrid = MolModelSignal.StdDenFineTuneMin();  	// includes range limits
            double[] maxGrid = MolModelSignal.StdDenFineTuneMax();  	// includes range limits

            double[] X01Temp = new double[np];
            int[] molType = MolModelSignal.MolType();
            // X01Temp holds the trial densities carried from cycle to cycle, starting from the
            // model values.
            Array.Copy(X01, X01Temp, np);

            double[] scale1 = new double[np];
            double[] scale2 = new double[np];

            // each cut contributes its weighted scale to the pseudo components in its range
            for (int cycle = 0; cycle < 100; ++cycle)
            {
                // Each of the 100 fixed cycles starts with empty accumulators: for each component,
                // scale1 collects weight times proposed density and scale2 collects the weights.
                // No convergence test ends the loop early.
                for (int x = 0; x < scale1.Length; ++x) { scale1[x] = 0.0; } 
                for (int y = 0; y < scale2.Length; ++y) { scale2[y] = 0.0; }
                
                // Cuts come from the assay's merged raw data rather than from cutData.
                foreach (IAfamCutDescription ds in inputData.Cuts.Cuts)
                {
                    IAfamPropertyInstance cinst;
                    double tlow = 0.0;
                    double thi = 0.0;
                    
                    tlow = ds.LowerTemperature.ValueSI;
                    thi = ds.UpperTemperature.ValueSI;

                    // NaN from the range lookup means no summary value exists for this range. The
                    // property is then recut, and a second NaN skips the cut.
                    double mlc = wrapper.FindCutTemperatureRangeInInputSummaryData(cutStdLiqDen, tlow, thi);

                    // Recutting creates a new property instance for each cut that needs it, in
                    // every cycle.
                    if (double.IsNaN(mlc))
                    {
                        cinst = assay.CreatePropertyInstance("StdLiquidDensity");
                        mlc = wrapper.ReCutProperty(assay, cinst, ds);                            //will return NaN if the value was not found within the ranges of the set
                    }

                    if (double.IsNaN(mlc))
                    {
                        continue;
                    }

                    double cutTargetStdLiqDensity = mlc;

                    SloppyInfo useRange;
                    molAssay.SetExtendedSloppyMCTemperatureRange(tlow, thi, out useRange);

                    // The current trial densities go into the assay, so the computed cut density
                    // reflects all earlier cycles.
                    molAssay.UpdateStdLiqDen(X01Temp);
                    double computeErrorTest = molAssay.ComputeStdDen(tlow, thi);

                    // guess is the ratio that would bring this cut to its target; for example,
                    // target 860 over computed 850 gives 1.0118.
                    double guess = cutTargetStdLiqDensity / computeErrorTest;
                    for (int i = useRange.c1; i <= useRange.c2; i++)
                    {
                        // Each component in the window gets this cut's proposal, current density
                        // times guess, with weight sFactor. A component in two cuts with weights 1
                        // and 0.5, density 800, and guesses 1.02 and 0.99 ends at (816 + 0.5 *
                        // 792) / 1.5 = 808.
                        scale2[i] += useRange.sFactor[i];
                        scale1[i] += useRange.sFactor[i] * X01Temp[i] * guess;
                    }
                }
                // Set the changed data to the new array points
                for (int i = 0; i < np; i++)
                {
                    // Weighted average of the proposals. A component that no cut reached has 0 /
                    // 0, which is NaN.
                    X01Temp[i] = scale1[i] / scale2[i];

                    // Comparisons with NaN are false, so a NaN passes both range checks and
                    // reaches the last branch, which restores the model density. Finite values are
                    // clamped to minGrid to maxGrid.
                    if (minGrid[i] > X01Temp[i]) X01Temp[i] = minGrid[i];   // controls for min and max range
                    else if (maxGrid[i] < X01Temp[i]) X01Temp[i] = maxGrid[i];
                    else if (Double.IsNaN(X01Temp[i])) X01Temp[i] = X01[i];
                }

            }
            // Only the result of the last cycle is written to the assay and its MolChar.
            molAssay.UpdateStdLiqDen(X01Temp);
            molAssay.SaveStdLiqDenToMolChar(X01Temp);


            return true;
        }





        /// <summary>
        /// Adjusts the yields inside each cut so that the computed standard liquid density matches the
        /// cut data.  The scale factor is a constant plus a smooth step over the density range of the cut.
        /// </summary>
        /// <param name="ttype"></param>
        /// <param name="molAssay"></param>
        /// <param name="damp"></param>
        /// <param name="_messages"></param>
        /// <returns></returns>
        public bool FineTuneStdLD(FitType ttype, MolModelAssay molAssay, double damp, IAMOSMessagesHandler _messages)
        {
            int np = MolModelSignal.NumberPure();          //number of pure components
            int ntype = MolModelSignal.NumberType();      //Returns the number of types, which is the sum of the types in each number class

            // X is the mass fraction array, and the scaling that follows multiplies its entries in
            // place.
            double[] X = molAssay.MassFrac();
            double[] Tbk = MolModelSignal.Tbk();
            double[] StdDen = MolModelSignal.StdDen();

            int[] molType = MolModelSignal.MolType();

            // types whose yields are not adjusted
            bool[] eta = new bool[ntype];

            // eta has ntype entries and is indexed by molType[i] in the scaling loop, so skipped
            // classes are matched by type number.
            FineTuneSetSkip(ref eta);

            foreach (CutFitData cut in cutData)
            {
                for (int idat = 0; idat < cut.fitData.Count; idat++)
                {
                    FitData fdata = cut.fitData[idat];

                    if (fdata.fitType == ttype)
                    {
                        double val = fdata.valueSI;
                        double Tlow = cut.lowTemp;
                        double Tupp = cut.uppTemp;

                        SloppyInfo useRange;
                        // The zero sloppy window supplies the weights and the exact window t1e to
                        // t2e used for the fit.
                        molAssay.SetZeroSloppyMCTemperatureRange(Tlow, Tupp, out useRange);

                        // Find the density range of the components within the cut
                        double minaux = 1.0e35;
                        double maxaux = 0;
                        // minaux and maxaux span the densities of the components inside the exact
                        // window. They start at 1.0e35 and 0, so the first density replaces both.
                        for (int i = useRange.c1; i <= useRange.c2; i++)
                        {
                            if (useRange.t1e <= Tbk[i] && Tbk[i] <= useRange.t2e)
                            {
                                minaux = Math.Min(minaux, StdDen[i]);
                                maxaux = Math.Max(maxaux, StdDen[i]);
                            }
                        }

                        // A target outside that span cannot be reached by reweighting these
                        // components, and a span of zero width leaves no step to fit, so such cuts
                        // are skipped.
                        if ((val < minaux) || (val > maxaux) || (minaux >= maxaux))
                        {
                            continue;
                        }

                        double invRange = 1.0 / (maxaux - minaux);
                        double Xin = 0.0, XomegaIn = 0.0, XomegaOut = 0.0, VolIn = 0.0, VolOut = 0.0;
                        double XsIn = 0.0, XomegaSIn = 0.0, VolSIn = 0.0;

                        for (int i = useRange.c1; i <= useRange.c2; i++)
                        {
                            double omega = useRange.sFactor[i];
                            double Xomega = omega * X[i];
                            // vol is weighted mass over density, so summed masses over summed
                            // volumes give the cut density.
                            double vol = Xomega / StdDen[i];
                            if (useRange.t1e <= Tbk[i] && Tbk[i] <= useRange.t2e)
                            {
                                // t maps the density onto 0 to 1 within the span. The step 3t
                                // squared minus 2t cubed is 0 at the lightest component and 1 at
                                // the heaviest; it is 0.156 at t 0.25 and 0.5 at t 0.5.
                                double t = (StdDen[i] - minaux) * invRange;
                                double s = (3.0 - 2.0 * t) * t * t;        // smooth step over the density range
                                Xin += X[i];
                                XomegaIn += Xomega;
                                VolIn += vol;
                                XsIn += X[i] * s;
                                XomegaSIn += Xomega * s;
                                VolSIn += vol * s;
                            }
                            else
                            {
                                // Components outside the exact window keep their yield, but their
                                // weights still count toward the cut density.
                                XomegaOut += Xomega;
                                VolOut += vol;
                            }
                        }

                        // Solve for the constant and the step coefficient of the scale factor
                        double a11 = val * VolIn - XomegaIn;
                        // With factor c + k*s for each inside component, the first row makes val
                        // times the new volume equal the new mass. The second row, c*Xin + k*XsIn
                        // = Xin, keeps the unweighted inside yield unchanged.
                        double a12 = val * VolSIn - XomegaSIn;
                        double b1 = XomegaOut - val * VolOut;
                        double a21 = Xin;
                        double a22 = XsIn;
                        double b2 = Xin;
                        // Cramer's rule solves the two rows; a zero determinant skips the cut.
                        double det = a11 * a22 - a21 * a12;
                        if (det == 0.0)
                        {
                            continue;
                        }

                        // As a check, c = 1 and k = 0 always satisfy the second row, and satisfy
                        // the first when the cut already has density val.
                        double coefConst = (a22 * b1 - a12 * b2) / det;
                        double coefStep = (a11 * b2 - a21 * b1) / det;
                        // The constant is damped toward 1 and the step toward 0; with damp 0.5, c
                        // 1.2 and k -0.1 become 1.1 and -0.05.
                        coefConst = 1.0 + damp * (coefConst - 1.0);
                        coefStep = damp * coefStep;

                        for (int i = useRange.c1; i <= useRange.c2; i++)
                        {
                            if (useRange.t1e <= Tbk[i] && Tbk[i] <= useRange.t2e)
                            {
                                double t = (StdDen[i] - minaux) * invRange;
                                double factor = (3.0 - 2.0 * t) * t * t;
                                factor = coefConst + coefStep * factor;
                                // Each component's factor is held between 0.25 and 2.
                                factor = Math.Max(0.25, Math.Min(factor, 2.0));
                                // Components of skipped types keep their yield, even inside the
                                // window.
                                if (!eta[molType[i]])
                                {
                                    // Damping enters a second time here, so a clamped factor of
                                    // 1.1 with damp 0.5 multiplies the yield by 1.05.
                                    X[i] *= 1.0 + damp * (factor - 1.0);
                                }
                            }
                        }
                    }       //if the fitData is equal to the kind one is trying to fit
                }       //for each cutdata fitproperty
            }
            // Dependent components are updated on the mass basis, because mass fractions are what
            // changed.
            molAssay.UpdateDependentComps(FitType.YieldByWt);
            return true;
        }


        /// <summary>
        /// Adjusts the yields inside each cut so that the computed sulfur content matches the cut data.
        /// The scale factor is a constant plus a smooth step over the sulfur range of the cut.
        /// </summary>
        public bool FineTuneSulf(FitType ttype, MolModelAssay molAssay, double damp, IAMOSMessagesHandler _messages)
        {
            int np = MolModelSignal.NumberPure();          //number of pure components
            int ntype = MolModelSignal.NumberType();      //Returns the number of types, which is the sum of the types in each number class

            double[] X = molAssay.MassFrac();
            double[] Tbk = MolModelSignal.Tbk();
            // SulfWT gives each component's sulfur content. It is compared with the target after
            // the percent target is multiplied by 0.01, so a target of 1.5 becomes 0.015.
            double[] SulfWT = MolModelSignal.SulfWT();

            int[] molType = MolModelSignal.MolType();

            // types whose yields are not adjusted
            bool[] eta = new bool[ntype];

            FineTuneSetSkip(ref eta);

            foreach (CutFitData cut in cutData)
            {
                for (int idat = 0; idat < cut.fitData.Count; idat++)
                {
                    FitData fdata = cut.fitData[idat];

                    if (fdata.fitType == ttype)
                    {
                        // Percent target to fraction, matching SulfWT.
                        double val = 0.01 * fdata.valueSI;
                        double Tlow = cut.lowTemp;
                        double Tupp = cut.uppTemp;

                        SloppyInfo useRange;
                        molAssay.SetZeroSloppyMCTemperatureRange(Tlow, Tupp, out useRange);

                        // Find the sulfur range of the components within the cut
                        double minaux = 1.0e35;
                        double maxaux = 0;
                        // minaux and maxaux span the sulfur contents of the components inside the
                        // exact window, starting from 1.0e35 and 0.
                        for (int i = useRange.c1; i <= useRange.c2; i++)
                        {
                            if (useRange.t1e <= Tbk[i] && Tbk[i] <= useRange.t2e)
                            {
                                minaux = Math.Min(minaux, SulfWT[i]);
                                maxaux = Math.Max(maxaux, SulfWT[i]);
                            }
                        }

                        // A target outside the sulfur span cannot be reached, and a zero-width
                        // span leaves no step to fit, so such cuts are skipped.
                        if ((val < minaux) || (val > maxaux) || (minaux >= maxaux))
                        {
                            continue;
                        }

                        double invRange = 1.0 / (maxaux - minaux);
                        double Xin = 0.0, XomegaIn = 0.0, XomegaOut = 0.0, SulfIn = 0.0, SulfOut = 0.0;
                        double XsIn = 0.0, XomegaSIn = 0.0, SulfSIn = 0.0;

                        for (int i = useRange.c1; i <= useRange.c2; i++)
                        {
                            double omega = useRange.sFactor[i];
                            double Xomega = omega * X[i];
                            // sulf is weighted mass times sulfur content, so summed sulf over
                            // summed mass gives the cut's sulfur fraction.
                            double sulf = Xomega * SulfWT[i];
                            if (useRange.t1e <= Tbk[i] && Tbk[i] <= useRange.t2e)
                            {
                                double t = (SulfWT[i] - minaux) * invRange;
                                double s = (3.0 - 2.0 * t) * t * t;        // smooth step over the sulfur range
                                Xin += X[i];
                                XomegaIn += Xomega;
                                SulfIn += sulf;
                                XsIn += X[i] * s;
                                XomegaSIn += Xomega * s;
                                SulfSIn += sulf * s;
                            }
                            else
                            {
                                XomegaOut += Xomega;
                                SulfOut += sulf;
                            }
                        }

                        // Solve for the constant and the step coefficient of the scale factor
                        double a11 = val * XomegaIn - SulfIn;
                        // With factor c + k*s, the first row makes the new sulfur equal val times
                        // the new mass. The second row keeps the unweighted inside yield, as in
                        // FineTuneStdLD.
                        double a12 = val * XomegaSIn - SulfSIn;
                        double b1 = SulfOut - val * XomegaOut;
                        double a21 = Xin;
                        double a22 = XsIn;
                        double b2 = Xin;
                        // Cramer's rule solves the two rows; a zero determinant skips the cut.
                        double det = a11 * a22 - a21 * a12;
                        if (det == 0.0)
                        {
                            continue;
                        }

                        double coefConst = (a22 * b1 - a12 * b2) / det;
                        double coefStep = (a11 * b2 - a21 * b1) / det;
                        // The constant is damped toward 1 and the step toward 0, as in
                        // FineTuneStdLD.
                        coefConst = 1.0 + damp * (coefConst - 1.0);
                        coefStep = damp * coefStep;

                        for (int i = useRange.c1; i <= useRange.c2; i++)
                        {
                            if (useRange.t1e <= Tbk[i] && Tbk[i] <= useRange.t2e)
                            {
                                double t = (SulfWT[i] - minaux) * invRange;
                                double factor = (3.0 - 2.0 * t) * t * t;
                                factor = coefConst + coefStep * factor;
                                factor = Math.Max(0.25, Math.Min(factor, 2.0));
                                // Components of skipped types, which include the sulfur classes,
                                // keep their yield.
                                if (!eta[molType[i]])
                                {
                                    // Damping is applied again to the clamped factor, so factor
                                    // 0.8 with damp 0.5 multiplies the yield by 0.9.
                                    X[i] *= 1.0 + damp * (factor - 1.0);
                                }
                            }
                        }
                    }       //if the fitData is equal to the kind one is trying to fit
                }       //for each cutdata fitproperty
            }
            // Dependent components are updated on the mass basis after all cuts have been
            // processed.
            molAssay.UpdateDependentComps(FitType.YieldByWt);
            return true;
        }
    }
}
