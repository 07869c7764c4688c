/*
 * Fits a molecular characterization to measured cut data. EvaluateErrors turns each cut target
 * into a scaled residual against the value computed from the characterization. The fine-tune
 * methods change the characterization itself: they rescale component fractions toward cut yield,
 * density or sulfur targets, fit per-component standard densities, or stretch boiling points so
 * cumulative yields land on the cut points. The fitting passes read pure-component tables from the
 * static MolModelSignal and work over boiling-point windows and weights from a SloppyInfo filled
 * by the assay. Each ends by having the assay update its dependent quantities or take new
 * densities or boiling points. FineTune runs the boiling-point stretch before the density fit, and
 * ResetTbKAndDensity puts the MolModelSignal boiling points and densities back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

//Added references
using AMOS;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Holds one assay's fit inputs: the characterization, the per-cut targets and the per-fit-type
    /// percent deviations. The static stdSum scales the mass-balance residual. Every method that
    /// fits or resets reads the current pure-component tables from MolModelSignal, so results
    /// depend on what that static source holds at call time.
    /// </summary>
    public class AssayFitData
    {
        /// <summary>
        /// EvaluateErrors computes from this characterization. The methods that change an assay
        /// take their own molAssay parameter, which hides this field inside them.
        /// </summary>
        public MolModelAssay molAssay;      // molecular assay
        /// <summary>
        /// EvaluateErrors and the per-type fine-tune passes walk these cuts in list order, while
        /// MatchFineTuneStdLD and MatchCutYield take their cuts from the wrapper's tables. lowTemp
        /// and uppTemp are in °C: the yield passes add 273.15 before comparing them with Kelvin
        /// boiling points.
        /// </summary>
        public List<CutFitData> cutData;    // data describing the cuts, including fit conditions
        /// <summary>
        /// Indexed by (int)FitType and read as a percent: EvaluateErrors multiplies it by 0.01, so
        /// an entry of 2 gives a scaled deviation of 0.02. It needs an entry for every fit type
        /// that reaches the residual loop, AsphaltByWt included.
        /// </summary>
        public double[] stdDev;             // standard deviation for each type of fit constraint
        /// <summary>
        /// Used only by MatchCutYield. It builds the merged raw-data table when the wrapper holds
        /// none, and supplies the cumulative yields that are recut when the measured cut yields are
        /// incomplete.
        /// </summary>
        public IAfamAssay myAssay;          // assay used when matching the cut yields

        /// <summary>
        /// Besides storing the arguments, the constructor overwrites the static stdSum with
        /// MolModelOption.StdSum, so creating any instance changes the mass-balance scale seen by
        /// every other instance.
        /// </summary>
        public AssayFitData(MolModelAssay MolAssay, List<CutFitData> CutData, double[] StdDev, IAfamAssay assay)
        {
            molAssay = MolAssay;
            cutData = CutData;
            stdDev = StdDev;
            stdSum = MolModelOption.StdSum;
            myAssay = assay;
        }

        /// <summary>
        /// Fills res from index 0 and leaves ieqn equal to the number of residuals written. That is
        /// one mass-balance term, then one per fit entry in cut order, except entries whose SI
        /// value is -32767, AsphaltByWt entries and types with no case. res must hold at least that
        /// many slots. Values are computed from the molAssay field. Always returns true.
        /// </summary>
        public bool EvaluateErrors(MolModelAssay MolAssay, ref int ieqn, ref double[] res)
        {
            // computes the difference between the characterization and the actual fit data
            bool returnVal = true;

            // get the number of pure components
            int Npure = MolModelSignal.NumberType();

            // The first residual asks the characterization's fractions to sum to 1 within stdSum.
            // A sum of 1.0012 with stdSum 0.0025 gives (1.0012 - 1) / 0.0025 = 0.48.
            double sumFrac = molAssay.FracSum();
            // Reset so each call writes from res[0], whatever ieqn held on entry, which keeps
            // every residual in the same slot from one call to the next.
            ieqn = 0;

            res[ieqn++] = (sumFrac - 1.0) / stdSum;
            foreach (CutFitData cd in cutData)
            {
                double ltemp = cd.lowTemp;
                double utemp = cd.uppTemp;
                int lower = molAssay.Index1(ltemp);
                int upper = molAssay.Index2(utemp);

                // Entries are taken in list order and each written residual takes the next slot,
                // so the residual layout follows the order of cutData and of each cut's fitData
                // exactly.
                for (int i = 0; i < cd.fitData.Count; i++)
                {
                    FitData fd = cd.fitData[i];
                    FitType ftype = fd.fitType;
                    // target holds paramValue and targetSI holds valueSI. Most cases compare
                    // against targetSI. The viscosity, liquid density and refractive index
                    // calculations also take target as an argument, and the distillation cases
                    // read target as the percent distilled.
                    double target = fd.paramValue;
                    double targetSI = fd.valueSI;

                    // Entries whose SI value is exactly -32767 are passed over. No residual slot
                    // is used, and their actValue and error keep whatever they held before.
                    if (targetSI == -32767f)
                        continue;

                    // Stays 0 for a type with no case in the switch, and that 0 is what gets
                    // stored in actValue below.
                    double actual = 0f;

                    // Read before the switch, so even AsphaltByWt entries index stdDev and
                    // minScale. A stdDev entry of 5 gives scaledStd 0.05, and most cases below
                    // divide by scaledStd times the target.
                    double scaledStd = 0.01 * stdDev[(int)ftype];
                    // minScale floors the denominator of the relative residuals. With target 0.05,
                    // minScale 1, scaledStd 0.02 and actual 0.15, the residual is 0.10 / (0.02 ×
                    // 1) = 5 instead of 0.10 / (0.02 × 0.05) = 100, so near-zero targets do not
                    // swamp the rest.
                    double minScale = FitData.minScale[(int)ftype];
                    switch (ftype)
                    {
                        // AsphaltByWt produces no residual. The continue goes straight to the next
                        // entry, so this entry's actValue and error are not touched either.
                        case FitType.AsphaltByWt:
                            continue;
                        case FitType.StdLiqDens:
                            actual = molAssay.ComputeStdDen(ltemp, utemp);
                            // Relative error without the minScale floor. Actual 850, target 840
                            // and scaledStd 0.01 give 10 / 8.4 ≈ 1.19. A zero targetSI makes the
                            // denominator zero and the residual infinite or NaN.
                            res[ieqn++] = (actual - targetSI) / (scaledStd * targetSI);
                            break;
                        case FitType.KinVisc:
                            // ViscosityIndexCalculation selects the mixing-based calculation. Both
                            // branches pass target and null as the extra arguments.
                            if (!MolModelOption.ViscosityIndexCalculation)
                                actual = molAssay.ComputeKinVisc(ltemp, utemp, target, null);
                            else
                                actual = molAssay.ComputeKinMixVisc(ltemp, utemp, target, null);
                            // Viscosity is compared on a log scale, so a 20% overshoot weighs the
                            // same at any magnitude. Actual 12 against 10 with scaledStd 0.05
                            // gives ln(1.2) / 0.05 ≈ 3.65. A zero or negative actual or target
                            // value gives an infinite or NaN residual.
                            res[ieqn++] = Math.Log(actual / targetSI) / scaledStd;
                            break;
                        case FitType.DynVisc:
                            // Dynamic viscosity uses the same log-ratio residual as KinVisc, with
                            // target passed to the calculation.
                            actual = molAssay.ComputeDynVisc(ltemp, utemp, target);
                            res[ieqn++] = Math.Log(actual / targetSI) / scaledStd;
                            break;
                        case FitType.VolPpct:
                        case FitType.VolNpct:
                        case FitType.VolApct:
                            double[] pna = new double[3];
                            molAssay.ComputeVolPNAPercents(ltemp, utemp, ref pna);
                            // ftype - FitType.VolPpct maps VolPpct, VolNpct and VolApct to indices
                            // 0, 1 and 2. This relies on those enum members being consecutive in
                            // that order, and on pna holding the three percents in the same order.
                            actual = pna[ftype-FitType.VolPpct];
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.MassPpct:
                        case FitType.MassNpct:
                        case FitType.MassApct:
                            double[] mpna = new double[3];
                            molAssay.ComputeMassPNAPercents(ltemp, utemp, ref mpna);
                            // The same offset rule applies on the mass basis: MassPpct, MassNpct
                            // and MassApct must be consecutive so the difference indexes 0 to 2 of
                            // mpna.
                            actual = mpna[ftype - FitType.MassPpct];
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.YieldByVol:
                            // ComputeVolFrac returns a fraction while the target is a percent, so
                            // a computed 0.235 becomes 23.5 before the comparison.
                            actual = molAssay.ComputeVolFrac(ltemp, utemp) * 100.0;
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.YieldByWt:
                            // Mass yield uses the same fraction-to-percent scaling as the volume
                            // yield above.
                            actual = molAssay.ComputeMassFrac(ltemp, utemp) * 100.0;
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.SulfWtP:
                            actual = molAssay.ComputeSulfWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.VanadiumWtP:
                            actual = molAssay.ComputeVanadiumWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NickelWtP:
                            actual = molAssay.ComputeNickelWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.UopK:     
                            actual = molAssay.ComputeUopK(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;     
                        case FitType.BureauMinesCorrelationIndex:
                            actual = molAssay.ComputeBureauMinesCorrelationIndex(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.ReidVP:
                            actual = molAssay.ComputeReidVP(ltemp, utemp);
                            // Vapour pressure uses the log ratio when the target is positive. For
                            // a zero or negative target the log is undefined, so the floored
                            // linear form is used instead: target 0, minScale 1, scaledStd 0.05
                            // and actual 0.2 give 0.2 / 0.05 = 4.
                            if (targetSI <= 0)
                                res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            else
                                res[ieqn++] = Math.Log(actual / targetSI) / scaledStd;
                            break;
                        case FitType.OlefinsByWt:
                            actual = molAssay.ComputeOlefinsWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.OlefinsByVol:
                            actual = molAssay.ComputeOlefinsVolPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.TrueVP:
                            actual = molAssay.ComputeTrueVP(ltemp, utemp);
                            // TrueVP takes the same split as ReidVP between the linear form for
                            // non-positive targets and the log ratio otherwise.
                            if (targetSI <= 0)
                                res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            else
                                res[ieqn++] = Math.Log(actual / targetSI) / scaledStd;
                            break;
                        case FitType.CarbonWtP:
                            actual = molAssay.ComputeCarbWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydrogenWtP:
                            actual = molAssay.ComputeHydrWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.CtoHRatio:
                            actual = molAssay.ComputeCtoHRatio(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.ThiopheWtP:
                            actual = molAssay.ComputeThiopheWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.ThiopheVolP:
                            actual = molAssay.ComputeThiopheVolPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.LiquidDens:
                            // LiquidDens passes target to ComputeDen, which StdLiqDens does not,
                            // and uses the floored relative residual instead of the plain relative
                            // one.
                            actual = molAssay.ComputeDen(ltemp, utemp, target);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.SpecificVol:
                            // Specific volume is taken as 1000 over the computed density, so a
                            // density of 800 gives 1.25. A zero density gives an infinite value.
                            actual = 1000.0 / molAssay.ComputeDen(ltemp, utemp, target);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.MolecularWt:
                            actual = molAssay.ComputeMW(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.TotalAcid:
                            actual = molAssay.ComputeTotalAcid(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.TotalAcidNumberByVol:
                            actual = molAssay.ComputeTotalAcidNumberByVol(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.C5WtPercent:
                            actual = molAssay.ComputeC5WtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.C5VolPercent:
                            actual = molAssay.ComputeC5VolPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.NP2AVolPercent:
                        case FitType.NPAVolPercent:
                            double[] pna1 = new double[3];
                            // pna1 holds the P, N and A volume percents at indices 0, 1 and 2.
                            // With N = 30 and A = 15, NP2AVolPercent evaluates to 30 + 2 × 15 = 60
                            // and NPAVolPercent to 45.
                            molAssay.ComputeVolPNAPercents(ltemp, utemp, ref pna1);
                            // naphthenes plus (twice) the aromatics
                            if (ftype == FitType.NP2AVolPercent)
                                actual = pna1[1] + 2 * pna1[2];
                            else
                                actual = pna1[1] + pna1[2];
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale)); ;
                            break;

                        case FitType.BasicNitrogenByWt:
                            actual = molAssay.ComputeBasicNitrogenWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.ConradsonCarbonByWt:
                        case FitType.MicroCRWtPercent:
                            // ConradsonCarbonByWt and MicroCRWtPercent share one calculation and
                            // one residual form. Only their stdDev and minScale entries, indexed
                            // by ftype, can differ.
                            actual = molAssay.ComputeConradsonCarbonModifiedByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.RamsCarbonResidueByWt:
                            actual = molAssay.ComputeRamsCarbonResidueByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.WaxWtPercent:
                            actual = molAssay.ComputeWaxWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.NitrogenByWt:
                            actual = molAssay.ComputeNitrogenWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.MercapSulfWtPercent:
                            actual = molAssay.ComputeMercapSulfWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.SulfideWtPercent:
                            actual = molAssay.ComputeSulfideWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.nC7WtPercent:
                            actual = molAssay.ComputenC7WtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.NaphAcidWtPercent:
                            actual = molAssay.ComputeNaphAcidWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.NaphAcidVolPercent:
                            actual = molAssay.ComputeNaphAcidVolPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.SaturatesVolPercent:
                            double[] pna2 = new double[3];
                            molAssay.ComputeVolPNAPercents(ltemp, utemp, ref pna2);
                            // Saturates by volume are P plus N, e.g. 40 + 25 = 65. Unlike the mass
                            // case below, no cap at 100 is applied.
                            actual = pna2[0] + pna2[1];
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.SaturatesWtPercent:
                            double[] pna3 = new double[3];
                            molAssay.ComputeMassPNAPercents(ltemp, utemp, ref pna3);
                            // Saturates by mass are P plus N, capped at 100, so a computed sum of
                            // 100.3 is compared as 100.
                            actual = pna3[0] + pna3[1];
                            if (actual > 100)
                                actual = 100;
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.RefracIdx:
                            // The refractive index calculation also takes target, like the liquid
                            // density cases.
                            actual = molAssay.ComputeRefracIdx(ltemp, utemp, target);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.NaphthalVolPercent:
                            actual = molAssay.ComputeNaphthalVolPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NaphthalWtPercent:
                            actual = molAssay.ComputeNaphthalWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.NParaffWtPercent:
                            actual = molAssay.ComputeNParaffWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.NParaffVolPercent:
                            actual = molAssay.ComputeNParaffVolPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.iParaffWtPercent:
                            actual = molAssay.ComputeiParaffWtPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.iParaffVolPercent:
                            actual = molAssay.ComputeiParaffVolPercent(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.GrossHeatingValue:
                            actual = molAssay.ComputeGrossHeatingValue(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.NetHeatingValue:
                            actual = molAssay.ComputeNetHeatingValue(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.AromaticityFactor:
                            actual = molAssay.ComputeAromaticityFactor(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.MONClear:
                            actual = molAssay.ComputeMONClear(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.RONClear:
                            actual = molAssay.ComputeRONClear(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.DONClear:
                            actual = molAssay.ComputeDONClear(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.AnilinePoint:
                            actual = molAssay.ComputeAnilinePoint(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.AnilineGravityProduct:
                            actual = molAssay.ComputeAnilineGravityProduct(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.DieselIndex:
                            actual = molAssay.ComputeDieselIndex(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.CetaneNumber:
                            actual = molAssay.ComputeCetaneNumber(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.YieldByMol:
                            // Mole fraction is scaled to percent in the same way as the mass and
                            // volume yields.
                            actual = molAssay.ComputeMoleFrac(ltemp, utemp) * 100.0;
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.MonoAromByWt:
                            actual = molAssay.ComputeMonoAromByWt(ltemp, utemp, true);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.DiAromByWt:
                            actual = molAssay.ComputeDiAromByWt(ltemp, utemp, true);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.PolyAromByWt:
                            actual = molAssay.ComputePolyAromByWt(ltemp, utemp, true);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.Arom1RingByWt:
                            actual = molAssay.ComputeArom1RingByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Arom2RingByWt:
                            actual = molAssay.ComputeArom2RingByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Arom3RingByWt:
                            actual = molAssay.ComputeArom3RingByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Arom4RingByWt:
                            actual = molAssay.ComputeArom4RingByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.AromOver4RingByWt:
                            actual = molAssay.ComputeAromOver4RingByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.Naphthenes1RingByWt:
                            actual = molAssay.ComputeNaphthenes1RingByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Naphthenes2RingByWt:
                            actual = molAssay.ComputeNaphthenes2RingByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Naphthenes3RingByWt:
                            actual = molAssay.ComputeNaphthenes3RingByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Naphthenes4RingByWt:
                            actual = molAssay.ComputeNaphthenes4RingByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NaphthenesOver4RingByWt:
                            actual = molAssay.ComputeNaphthenesOver4RingByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.HydroArom1A1NByWt:
                            actual = molAssay.ComputeHydroArom1A1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydroArom1A2NByWt:
                            actual = molAssay.ComputeHydroArom1A2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydroArom1A3NByWt:
                            actual = molAssay.ComputeHydroArom1A3NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydroAromNaphthalene1NByWt:
                            actual = molAssay.ComputeHydroAromNaphthalene1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydroAromFluoreneByWt:
                            actual = molAssay.ComputeHydroAromFluoreneByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydroArom2A2NByWt:
                            actual = molAssay.ComputeHydroArom2A2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydroArom3A1NByWt:
                            actual = molAssay.ComputeHydroArom3A1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydroArom1AOver3NByWt:
                            actual = molAssay.ComputeHydroArom1AOver3NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydroArom2AOver2NByWt:
                            actual = molAssay.ComputeHydroArom2AOver2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydroArom3AOver1NByWt:
                            actual = molAssay.ComputeHydroArom3AOver1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.HydroAromOver3AByWt:
                            actual = molAssay.ComputeHydroAromOver3AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.NeutralNitrogenOnlyByWt:
                            actual = molAssay.ComputeNeutralNitrogenOnlyByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen1AByWt:
                            actual = molAssay.ComputeNeutralNitrogen1AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen2AByWt:
                            actual = molAssay.ComputeNeutralNitrogen2AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen3AByWt:
                            actual = molAssay.ComputeNeutralNitrogen3AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen1NByWt:
                            actual = molAssay.ComputeNeutralNitrogen1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen2NByWt:
                            actual = molAssay.ComputeNeutralNitrogen2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen3NByWt:
                            actual = molAssay.ComputeNeutralNitrogen3NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen1A1NByWt:
                            actual = molAssay.ComputeNeutralNitrogen1A1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen2A1NByWt:
                            actual = molAssay.ComputeNeutralNitrogen2A1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen1A2NByWt:
                            actual = molAssay.ComputeNeutralNitrogen1A2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen2AOver1NByWt:
                            actual = molAssay.ComputeNeutralNitrogen2AOver1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen1AOver2NByWt:
                            actual = molAssay.ComputeNeutralNitrogen1AOver2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogenOver3AByWt:
                            actual = molAssay.ComputeNeutralNitrogenOver3AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NeutralNitrogen0AOver3NByWt:
                            actual = molAssay.ComputeNeutralNitrogen0AOver3NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.BasicNitrogenRingOnlyByWt:
                            actual = molAssay.ComputeBasicNitrogenRingOnlyByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing1NByWt:
                            actual = molAssay.ComputeBasicNitrogenRing1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing1AByWt:
                            actual = molAssay.ComputeBasicNitrogenRing1AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing1A1NByWt:
                            actual = molAssay.ComputeBasicNitrogenRing1A1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing2AByWt:
                            actual = molAssay.ComputeBasicNitrogenRing2AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing2NByWt:
                            actual = molAssay.ComputeBasicNitrogenRing2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing2A1NByWt:
                            actual = molAssay.ComputeBasicNitrogenRing2A1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing1A2NByWt:
                            actual = molAssay.ComputeBasicNitrogenRing1A2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing3AByWt:
                            actual = molAssay.ComputeBasicNitrogenRing3AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing3NByWt:
                            actual = molAssay.ComputeBasicNitrogenRing3NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing2AOver1NByWt:
                            actual = molAssay.ComputeBasicNitrogenRing2AOver1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing1AOver2NByWt:
                            actual = molAssay.ComputeBasicNitrogenRing1AOver2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRingOver3AByWt:
                            actual = molAssay.ComputeBasicNitrogenRingOver3AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.BasicNitrogenRing0AOver3NByWt:
                            actual = molAssay.ComputeBasicNitrogenRing0AOver3NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;

                        case FitType.ThiophenesOnlyByWt:
                            actual = molAssay.ComputeThiophenesOnlyByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes1AByWt:
                            actual = molAssay.ComputeThiophenes1AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes1NByWt:
                            actual = molAssay.ComputeThiophenes1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes1A1NByWt:
                            actual = molAssay.ComputeThiophenes1A1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes2AByWt:
                            actual = molAssay.ComputeThiophenes2AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes2NByWt:
                            actual = molAssay.ComputeThiophenes2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes2A1NByWt:
                            actual = molAssay.ComputeThiophenes2A1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes1A2NByWt:
                            actual = molAssay.ComputeThiophenes1A2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes3AByWt:
                            actual = molAssay.ComputeThiophenes3AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes3NByWt:
                            actual = molAssay.ComputeThiophenes3NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes1AOver2NByWt:
                            actual = molAssay.ComputeThiophenes1AOver2NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes2AOver1NByWt:
                            actual = molAssay.ComputeThiophenes2AOver1NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.ThiophenesOver3AByWt:
                            actual = molAssay.ComputeThiophenesOver3AByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.Thiophenes0AOver3NByWt:
                            actual = molAssay.ComputeThiophenes0AOver3NByWt(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.AromaticCarbon_Ca:
                            actual = molAssay.ComputeAromaticCarbon_Ca(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.NaphthenicCarbon_Cn:
                            actual = molAssay.ComputeNaphthenicCarbon_Cn(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.C13NMRNParaffinicCarbon_Cnp:
                            actual = molAssay.ComputeC13NMRNParaffinicCarbon_Cnp(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.C13NMRIsoParaffinicCarbon_Cip:
                            actual = molAssay.ComputeC13NMRIsoparaffinicCarbon_Cip(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.C13NMRTotalParaffinicCarbon_Ctp:
                            actual = molAssay.ComputeC13NMRTotalParaffinicCarbon_Ctp(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.C13NMRNaphthenicCarbon_Cn:
                            actual = molAssay.ComputeC13NMRNaphthenicCarbon_Cn(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;
                        case FitType.C13NMRAromaticCarbon_Ca:
                            actual = molAssay.ComputeC13NMRAromaticCarbon_Ca(ltemp, utemp);
                            res[ieqn++] = (actual - targetSI) / (scaledStd * Math.Max(targetSI, minScale));
                            break;


                        case FitType.DistillationWt:
                            // Distillation entries pass targetSI as the upper temperature of the
                            // range and read target (paramValue) as the percent distilled. The
                            // residual is the plain fraction difference, with no deviation
                            // scaling. A mass fraction of 0.48 between lowTemp and that
                            // temperature, against a target of 50, gives 0.48 - 0.50 = -0.02.
                            actual = molAssay.ComputeMassFrac(ltemp, targetSI);
                            res[ieqn++] = actual - target / 100.0;
                            break;

                        case FitType.DistillationVol:
                            // Volume basis with the same layout: temperature from targetSI,
                            // percent from target, unscaled fraction difference.
                            actual = molAssay.ComputeVolFrac(ltemp, targetSI);
                            res[ieqn++] = actual - target / 100.0;
                            break;


                        // No residual is written here and ieqn is not advanced.
                        default:
                            break;
                    }

                    // Every entry that gets this far has its computed value and residual written
                    // back onto its FitData. After a call each such entry holds the values of that
                    // call.
                    fd.actValue = actual;
                    fd.error = res[ieqn - 1];
                }
            }
            return returnVal;
        }


        /// <summary>
        /// Pushes the pure-component boiling points and standard densities held by MolModelSignal
        /// into the given assay. Boiling points set by MatchCutYield and densities set by the
        /// density fits go back to those values. Always returns true.
        /// </summary>
        public bool ResetTbKAndDensity(MolModelAssay molAssay, PropCalculatorWrapper wrapper)
        {
            int nc = MolModelSignal.NumberPure();
            double[] tbk = MolModelSignal.Tbk();
            molAssay.UpdateTbKMolAssay(tbk);

            double[] den = MolModelSignal.StdDen();
            molAssay.UpdateStdLiqDen(den);
            return true;
        }



        /// <summary>
        /// With isomerFineTune set, nothing is changed. Otherwise the boiling points are stretched
        /// to the cut yields first, and the standard densities are then fitted against the assay as
        /// the stretch left it. Always returns true.
        /// </summary>
        public bool FineTune(MolModelAssay molAssay, PropCalculatorWrapper wrapper, IAfamAssay assay, bool isomerFineTune)
        {
            if (isomerFineTune)
                return true;

            MatchBulkProperty(molAssay, wrapper);
            MatchFineTuneStdLD(molAssay, assay, wrapper);
            return true;
        }


        /// <summary>
        /// Runs the same two steps as FineTune. The GC-aware yield scaling lives in
        /// FineTuneYieldWithGCComposition, which this method does not call.
        /// </summary>
        public bool FineTuneWithGC(MolModelAssay molAssay, PropCalculatorWrapper wrapper, IAfamAssay assay, bool isomerFineTune)
        {
            if (isomerFineTune)
                return true;

            MatchBulkProperty(molAssay, wrapper);
            MatchFineTuneStdLD(molAssay, assay, wrapper);
            return true;
        }

        /// <summary>
        /// Scales component fractions on the basis chosen by ttype so each cut's yield of that type
        /// moves toward its target, then rebalances every component. Cut entries are handled in
        /// list order, and a component scaled by one cut is scaled again by any later cut whose
        /// window covers it. damp sets how far each step goes (1 applies the full correction, 0
        /// none), and every factor is held within [0.25, 2]. Always returns true.
        /// </summary>
        public bool FineTuneYield(FitType ttype, MolModelAssay molAssay, double damp, IAMOSMessagesHandler _messages)
        {
            int nc = MolModelSignal.NumberPure();

            // marks the components adjusted by the cut fitting
            bool[] toSkip = new bool[nc];
            double[] fmass;
            double[] tbk = MolModelSignal.Tbk();
            for (int i = 0; i < nc; ++i)
                toSkip[i] = false;
            // Any ttype other than YieldByWt or YieldByMol, YieldByVol among them, works on volume
            // fractions.
            if (ttype == FitType.YieldByWt)
                fmass = molAssay.MassFrac();   // method from the MolModelAssay class
            else if (ttype == FitType.YieldByMol)
                fmass = molAssay.MolFrac();
            else
                fmass = molAssay.VolFrac();   // method from the MolModelAssay class

            // Despite their names, lowerMass and upperMass hold the boiling-point bounds of the
            // window being scaled. Their 1e+35 starting values are overwritten before any read.
            double lowerMass = 1e+35;
            double upperMass = 1e+35;
            double yield = 1e+35;
            foreach (CutFitData cd in cutData)
            {
                for (int i = 0; i < cd.fitData.Count; i++)
                {
                    FitData fd = cd.fitData[i];
                    FitType ftype = fd.fitType;
                    if (ftype != ttype)
                        continue;
                    // use SI units here
                    double mass = 0.01 * fd.valueSI;
                    double ltemp = cd.lowTemp;
                    double utemp = cd.uppTemp;
                    // if mass = 1, no need to go further
                    if (mass > 0.9999 || (ltemp + 273.15) <= tbk[0] && (utemp + 273.15) >= tbk[nc - 1])
                    {
                        lowerMass = ltemp;
                        upperMass = utemp;
                        yield = mass;
                        continue;
                    }
                    // here we follow an extension of the sloppy-mc approach - 
                    // the extension is necessary due to the extrapolation to extend
                    // the values found in the cuts to 0-1000K
                    double curYield;
                    if (ttype == FitType.YieldByWt)
                        curYield = molAssay.ComputeMassFrac(ltemp, utemp);
                    else if (ttype == FitType.YieldByMol)
                        curYield = molAssay.ComputeMoleFrac(ltemp, utemp);
                    else
                        curYield = molAssay.ComputeVolFrac(ltemp, utemp);

                    // below is not the real sloppy-mc
                    SloppyInfo si;
                    // set zero so only positive factors are counted toward the change
                    // since the others wont change due to iteration
                    molAssay.SetZeroSloppyMCTemperatureRange(ltemp, utemp, out si);

                    double totalMoleFrac = 0.0;       // total moles inside the fitting range
                    double fitweightYield = 0.0;      // yield inside the fitting range
                    double weightYield = 0.0;         // yield outside the fitting range

                    double newFactor = 1.0;

                    // Inside the t1e..t2e window, each component adds its unweighted fraction to
                    // totalMoleFrac and its weighted fraction to fitweightYield. Outside the
                    // window, only components with positive weight add to weightYield, so
                    // zero-weight components play no part. totalMoleFrac sums raw fractions on
                    // whatever basis was chosen.
                    for (int curComp = si.c1; curComp <= si.c2; ++curComp)
                    {
                        double factor = si.sFactor[curComp];
                        // if the temperature range is appropriate, assign to whichever class we need to
                        if (si.t1e <= tbk[curComp] && tbk[curComp] <= si.t2e)
                        {
                            totalMoleFrac += fmass[curComp];
                            fitweightYield += factor * fmass[curComp];
                        }
                        else if (factor > 0.0)
                        {
                            weightYield += factor * fmass[curComp];
                        }
                    }
                    // apply tests to see if we adjust anything
                    if ((weightYield + fitweightYield) == 0.0)
                        continue;

                    // determine how the scaling will take place
                    if (weightYield > mass || fitweightYield == 0.0)
                    {
                        // scale the whole extended range to the required yield
                        newFactor = mass / (fitweightYield + weightYield);
                        // The whole extended window is scaled when the outside part alone already
                        // exceeds the target, or when nothing inside carries weight. Target 0.20
                        // with weightYield 0.25 and fitweightYield 0.10 gives 0.20 / 0.35 ≈ 0.571,
                        // applied over t1l..t2l.
                        lowerMass = si.t1l;
                        upperMass = si.t2l;
                    }
                    else
                    {
                        // determine new factor -- if in bounds
                        newFactor = (mass - weightYield) / fitweightYield;
                        // Otherwise only the inner window is scaled, so that inside plus outside
                        // meets the target: target 0.30, weightYield 0.05 and fitweightYield 0.20
                        // give 0.25 / 0.20 = 1.25. The cap stops the scaled inner fractions from
                        // summing above 1; with totalMoleFrac 0.9 the factor is limited to 1 / 0.9
                        // ≈ 1.111.
                        if (newFactor * totalMoleFrac > 1.0)
                            newFactor = 1.0 / totalMoleFrac;
                        lowerMass = si.t1e;
                        upperMass = si.t2e;
                    }
                    // apply a damped moderator -- essentially an implementation of the SLOPPY-MC
                    newFactor = 1.0 + damp * (newFactor - 1.0);
                    // don't let changes go past rational bounds
                    newFactor = Math.Max(0.25, Math.Min(newFactor, 2.0));

                    // Before this loop the factor is damped toward 1 and clamped: 1.25 with damp
                    // 0.5 becomes 1.125, and 3.0 with damp 1 is clamped to 2. Each component whose
                    // boiling point lies in the chosen window is multiplied by the factor and
                    // marked for the final rebalancing.
                    for (int i2 = si.c1; i2 <= si.c2; ++i2)
                    {
                        if (lowerMass <= tbk[i2] && tbk[i2] <= upperMass)
                        {
                            fmass[i2] *= newFactor;
                            toSkip[i2] = true;
                        }
                    }
                    // update fitting range curYield
                    if (ttype == FitType.YieldByWt)
                        curYield = molAssay.ComputeMassFrac(ltemp, utemp);
                    else if (ttype == FitType.YieldByMol)
                        curYield = molAssay.ComputeMoleFrac(ltemp, utemp);
                    else
                        curYield = molAssay.ComputeVolFrac(ltemp, utemp);
                }
            }

            // renormalize the adjusted and the unadjusted components
            double adjustedFrac = 0.0;
            double unadjustedFrac = 0.0;
            for (int i = 0; i < nc; ++i)
            {
                if (toSkip[i])
                    adjustedFrac += fmass[i];
                else
                    unadjustedFrac += fmass[i];
            }
            // The marked sum a and unmarked sum u are brought back to 1 with x = (1 - a - u) / (a
            // + 2u). Marked components get 1 + x and the rest 1 + 2x, since a(1 + x) + u(1 + 2x) =
            // 1. For a = 0.6 and u = 0.5, x = -0.0625, the factors are 0.9375 and 0.875, and the
            // totals 0.5625 + 0.4375 make 1. Unmarked components absorb twice the relative change,
            // so the cut-fitted components move less.
            double adjustedFactor = (1.0 - adjustedFrac - unadjustedFrac) / (adjustedFrac + 2.0 * unadjustedFrac);
            double unadjustedFactor = 1.0 + 2.0 * adjustedFactor;
            adjustedFactor = 1.0 + adjustedFactor;
            // don't let changes go past rational bounds
            adjustedFactor = Math.Max(0.25, Math.Min(adjustedFactor, 2.0));
            // When either factor is clamped at 0.25 or 2, the fractions no longer total exactly 1.
            unadjustedFactor = Math.Max(0.25, Math.Min(unadjustedFactor, 2.0));
            for (int i = 0; i < nc; ++i)
            {
                if (toSkip[i])
                    fmass[i] *= adjustedFactor;
                else
                    fmass[i] *= unadjustedFactor;
            }

            // Called once, after all cuts and the rebalancing, with the same ttype that picked the
            // fraction basis.
            molAssay.UpdateDependentComps(ttype);
            return true;
        }


        /// <summary>
        /// Runs the same cut-by-cut scaling as FineTuneYield, except that components whose data
        /// quality is SimulationResultYield are held fixed. Their weighted fractions count toward
        /// each cut's yield but are never scaled. The final rebalancing leaves them as they are and
        /// makes the other components fill 1 minus their total. Negative fractions are then set to
        /// zero.
        /// </summary>
        public bool FineTuneYieldWithGCComposition(FitType ttype, MolModelAssay molAssay, double damp, IAMOSMessagesHandler _messages)
        {
            int nc = MolModelSignal.NumberPure();

            // marks the components adjusted by the cut fitting
            bool[] toSkip = new bool[nc];
            double[] fmass;
            double[] tbk = MolModelSignal.Tbk();

            // Read once, before any scaling, and indexed by component like fmass, so a component's
            // quality stays the same for the whole call.
            DataQuality[] dataQualityMassFrac = molAssay.MassFracDataQuality();
            double[] fixedMassFrac = molAssay.FixedMassFracValue();
            double fixedVolumeFractionAdjustment = molAssay.FixedVolumeFractionAdjustment();

            for (int i = 0; i < nc; ++i)
                toSkip[i] = false;
            if (ttype == FitType.YieldByWt)
                fmass = molAssay.MassFrac();   // method from the MolModelAssay class
            else if (ttype == FitType.YieldByMol)
                fmass = molAssay.MolFrac();
            else
                fmass = molAssay.VolFrac();   // method from the MolModelAssay class

            double lowerMass = 1e+35;
            double upperMass = 1e+35;
            double yield = 1e+35;
            foreach (CutFitData cd in cutData)
            {
                for (int i = 0; i < cd.fitData.Count; i++)
                {
                    FitData fd = cd.fitData[i];
                    FitType ftype = fd.fitType;
                    if (ftype != ttype)
                        continue;
                    // use SI units here
                    double mass = 0.01 * fd.valueSI;
                    double ltemp = cd.lowTemp;
                    double utemp = cd.uppTemp;
                    // if mass = 1, no need to go further
                    if (mass > 0.9999 || (ltemp + 273.15) <= tbk[0] && (utemp + 273.15) >= tbk[nc - 1])
                    {
                        lowerMass = ltemp;
                        upperMass = utemp;
                        yield = mass;
                        continue;
                    }
                    // here we follow an extension of the sloppy-mc approach - 
                    // the extension is necessary due to the extrapolation to extend
                    // the values found in the cuts to 0-1000K
                    double curYield;
                    if (ttype == FitType.YieldByWt)
                        curYield = molAssay.ComputeMassFrac(ltemp, utemp);
                    else if (ttype == FitType.YieldByMol)
                        curYield = molAssay.ComputeMoleFrac(ltemp, utemp);
                    else
                        curYield = molAssay.ComputeVolFrac(ltemp, utemp);

                    // below is not the real sloppy-mc
                    SloppyInfo si;
                    // set zero so only positive factors are counted toward the change
                    // since the others wont change due to iteration
                    molAssay.SetZeroSloppyMCTemperatureRange(ltemp, utemp, out si);

                    double totalMoleFrac = 0.0;           // total moles inside the fitting range
                    double fitweightYield = 0.0;          // yield inside the fitting range
                    double fitNotRatedWeightYield = 0.0;  // yield of the components given by simulation results
                    double weightYield = 0.0;             // yield outside the fitting range

                    double newFactor = 1.0;

                    for (int curComp = si.c1; curComp <= si.c2; ++curComp)
                    {
                        double factor = si.sFactor[curComp];
                        // if the temperature range is appropriate, assign to whichever class we need to
                        if (si.t1e <= tbk[curComp] && tbk[curComp] <= si.t2e)
                        {
                            // Simulated components inside the window, and those outside it with
                            // positive weight, go to fitNotRatedWeightYield instead of the
                            // scalable sums. The factors below are therefore solved for the other
                            // components only.
                            if (dataQualityMassFrac[curComp] == DataQuality.SimulationResultYield)
                            {
                                fitNotRatedWeightYield += factor * fmass[curComp];
                            }
                            else
                            {
                                totalMoleFrac += fmass[curComp];
                                fitweightYield += factor * fmass[curComp];
                            }
                        }
                        else if (factor > 0.0)
                        {
                            if (dataQualityMassFrac[curComp] == DataQuality.SimulationResultYield)
                            {
                                fitNotRatedWeightYield += factor * fmass[curComp];
                            }
                            else
                            {
                                weightYield += factor * fmass[curComp];
                            }
                        }
                    }
                    // apply tests to see if we adjust anything
                    if ((weightYield + fitweightYield + fitNotRatedWeightYield) == 0.0)
                        continue;

                    // determine how the scaling will take place
                    if (fitNotRatedWeightYield > mass) // simulation results already exceed the required yield
                    {
                        // When the simulated components alone exceed the target, as with target
                        // 0.10 and simulated yield 0.12, every other component in the extended
                        // window is set to zero. The damping step below runs only for a positive
                        // factor, so this 0 is applied as it stands.
                        newFactor = 0.0;
                        lowerMass = si.t1l;
                        upperMass = si.t2l;
                    }
                    else if (weightYield > mass - fitNotRatedWeightYield || fitweightYield == 0.0)
                    {
                        // scale the whole extended range to the remaining yield
                        newFactor = (mass - fitNotRatedWeightYield) / (fitweightYield + weightYield);
                        // The simulated share is taken off the target first. With target 0.30,
                        // simulated 0.05 and weightYield 0.28 above the remaining 0.25, the factor
                        // is 0.25 / (fitweightYield + weightYield) over the extended window. The
                        // preceding test guarantees a numerator of at least 0.
                        lowerMass = si.t1l;
                        upperMass = si.t2l;
                    }
                    else
                    {
                        // determine new factor -- if in bounds
                        newFactor = (mass - fitNotRatedWeightYield - weightYield) / fitweightYield;
                        // As in FineTuneYield, the cap keeps the scaled inner fractions from
                        // summing above 1. After the two earlier tests this numerator is not
                        // negative either, so every factor reaching the damping step is at least
                        // 0.
                        if (newFactor * totalMoleFrac > 1.0)
                            newFactor = 1.0 / totalMoleFrac;
                        lowerMass = si.t1e;
                        upperMass = si.t2e;
                    }

                    // apply a damped moderator -- essentially an implementation of the SLOPPY-MC

                    if (newFactor > 0.0)
                    {
                        // Only positive factors are damped and clamped, so a factor of exactly 0
                        // bypasses the 0.25 floor.
                        newFactor = 1.0 + damp * (newFactor - 1.0);
                        // don't let changes go past rational bounds
                        newFactor = Math.Max(0.25, Math.Min(newFactor, 2.0));
                    }

                    for (int i2 = si.c1; i2 <= si.c2; ++i2)
                    {
                        if (lowerMass <= tbk[i2] && tbk[i2] <= upperMass)
                        {
                            // Simulated components are neither scaled nor marked, even when their
                            // boiling point lies in the window.
                            if (dataQualityMassFrac[i2] != DataQuality.SimulationResultYield)
                            {
                                fmass[i2] *= newFactor;
                                toSkip[i2] = true;
                            }
                        }
                    }
                    // update fitting range curYield
                    if (ttype == FitType.YieldByWt)
                        curYield = molAssay.ComputeMassFrac(ltemp, utemp);
                    else if (ttype == FitType.YieldByMol)
                        curYield = molAssay.ComputeMoleFrac(ltemp, utemp);
                    else
                        curYield = molAssay.ComputeVolFrac(ltemp, utemp);
                }
            }

            // renormalize, keeping the simulation results unchanged
            double totalNonFixed = 0.0;
            double totalFixed = 0.0;
            double totalNotRated = 0.0;

            for (int i = 0; i < nc; ++i)
            {
                if (toSkip[i])
                {
                    totalNonFixed = totalNonFixed + fmass[i];
                }
                else if (dataQualityMassFrac[i] == DataQuality.SimulationResultYield)
                {
                    totalNotRated = totalNotRated + fmass[i];
                }
                else
                {
                    totalFixed = totalFixed + fmass[i];
                }
            }

            // In the first rescale, all non-simulated components share one factor, so they sum to
            // 1 minus the simulated total. Simulated 0.2, marked 0.5 and unmarked 0.4 give 0.8 /
            // 0.9 ≈ 0.889. The three sums are then rebuilt from the rescaled values.
            double newfactor = (1 - totalNotRated) / (totalNonFixed + totalFixed);
            totalNonFixed = 0;
            totalNotRated = 0.0;
            totalFixed = 0.0;
            for (int i = 0; i < nc; ++i)
            {
                if (toSkip[i])
                {

                    fmass[i] = newfactor * fmass[i];
                    totalNonFixed = totalNonFixed + fmass[i];
                }
                else if (dataQualityMassFrac[i] == DataQuality.SimulationResultYield)
                {
                    totalNotRated = totalNotRated + fmass[i]; // not scaling
                }
                else
                {
                    fmass[i] = newfactor * fmass[i];
                    totalFixed = totalFixed + fmass[i];
                }
            }

            // The second step repeats FineTuneYield's split with x = (1 - N - F) / (N + 2F), and
            // each non-simulated fraction is also multiplied by 1 - R, R being the simulated
            // total. With N = 0.5, F = 0.3 and R = 0.2, x ≈ 0.1818, so marked fractions become 0.5
            // × 1.1818 × 0.8 ≈ 0.4727 and unmarked ones 0.3 × 1.3636 × 0.8 ≈ 0.3273. Their 0.8
            // plus R makes 1 when neither factor is clamped.
            double finalFactor = (1 - totalNonFixed - totalFixed) / (totalNonFixed + 2 * totalFixed);
            double otherFactor = 1 + 2 * finalFactor;
            finalFactor = 1 + finalFactor;
            finalFactor = Math.Max(0.25, Math.Min(finalFactor, 2.0));

            otherFactor = Math.Max(0.25, Math.Min(otherFactor, 2.0));

            for (int i = 0; i < nc; ++i)
            {
                if (toSkip[i])
                {
                    fmass[i] = fmass[i] * finalFactor * (1 - totalNotRated);
                }
                else if (dataQualityMassFrac[i] == DataQuality.SimulationResultYield)
                {
                    // simulation results are kept as they are
                }
                else
                {
                    fmass[i] = fmass[i] * otherFactor * (1 - totalNotRated);
                }

                // negative fractions are not allowed
                if (fmass[i] < 0)
                {
                    // Applied to every component, simulated ones included.
                    fmass[i] = 0;
                }
            }

            // Passes ttype along with the assay's data quality, fixed mass fractions and
            // volume-fraction adjustment, all read again from the assay at this point.
            molAssay.UpdateDependentCompsWithGC(ttype, molAssay.MassFracDataQuality(), molAssay.FixedMassFracValue(), molAssay.FixedVolumeFractionAdjustment());

            return true;
        }


        /// <summary>
        /// Marks fifteen molecular classes, looked up by name, so FineTuneStdLD and FineTuneSulf
        /// leave their fractions unscaled. toSkip is indexed by class id, the same id those callers
        /// read per component from MolModelSignal.MolType, and they size it by NumberType. Entries
        /// not named here keep the values they had.
        /// </summary>
        public void FineTuneSetSkip(ref bool[] toSkip)
        {
            // Sulfur classes come first, then neutral and basic nitrogen, then oxygen classes.
            // Each lookup depends on the exact name string.
            int id = MolModelSignal.FindClass("Mercaptans [S1]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Thiophene/Sulfide [S2]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Sulfoxide [SOx]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Sulfur/Oxygen [SOx]");
            toSkip[id] = true;

            id = MolModelSignal.FindClass("Neutral Nitrogen [N1]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Neutral Nitrogen [N2]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Neutral Nitrogen/Sulfur [N1S1]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Neutral Nitrogen/Oxygen [N1Ox]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Basic Nitrogen [N1]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Basic Nitrogen [N2]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Basic Nitrogen/Sulfur [N1S1]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Basic Nitrogen/Oxygen [N1Ox]");
            toSkip[id] = true;

            id = MolModelSignal.FindClass("Phenols [O1]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Paraffinic Acids [O2]");
            toSkip[id] = true;
            id = MolModelSignal.FindClass("Aromatic Acids [O2]");
            toSkip[id] = true;
        }

        /// <summary>
        /// For each entry of ttype, restarts from the initial standard densities. It then
        /// repeatedly scales the c1..c2 densities of the extended window by target over the current
        /// cut density, clamped to the per-component fine-tune bounds. The loop ends when the cut
        /// density is within 1e-3 of the target, after 200 passes, or when the computed density is
        /// 0. Each accepted pass is applied to the assay, saved to the MolChar, and its ratio
        /// multiplied into attFac. Always returns true.
        /// </summary>
        public bool MatchFineTuneStdLD_Original(FitType ttype, MolModelAssay molAssay)
        {
            int nc = MolModelSignal.NumberPure();
            int nComp = MolModelSignal.NumberType();
            // obtain cuts, tbk, and the mass fraction
            double[] fmass = molAssay.MassFrac();
            // get tbk for individual species
            double[] tbk = molAssay.GetTbK();

            // get the initial std liquid densities
            double[] densIndex = MolModelSignal.StdDen();

            // save the std liquid densities to the molchar
            molAssay.SaveStdLiqDenToMolChar(densIndex);

            // get the min and max fine tune density parameters
            double[] minRho = MolModelSignal.StdDenFineTuneMin();
            double[] maxRho = MolModelSignal.StdDenFineTuneMax();

            // Refilled from the initial densities on every pass, so components outside the window
            // keep their initial values.
            double[] newDens = new double[nc];

            int[] complexHandle = MolModelSignal.MolType();

            double[] attFac = new double[cutData.Count];
            // Every factor starts at 1 so the ratios of later passes can be multiplied in.
            for (int i0 = 0; i0 < cutData.Count; ++i0)
                attFac[i0] = 1f;

            // count advances once per matching entry, so attFac is indexed by entry rather than by
            // cut.
            int count = 0;
            foreach (CutFitData cd in cutData)
            {
                for (int i0 = 0; i0 < cd.fitData.Count; i0++)
                {
                    FitData fd = cd.fitData[i0];
                    FitType ftype = fd.fitType;
                    if (ftype != ttype)
                        continue;
                    double targetSI = fd.valueSI;
                    double ltemp = cd.lowTemp;
                    double utemp = cd.uppTemp;

                    SloppyInfo si;
                    molAssay.SetExtendedSloppyMCTemperatureRange(ltemp, utemp, out si);

                    // set the densities to what they originally were
                    molAssay.UpdateStdLiqDen(densIndex);

                    // check the density
                    double newDen = molAssay.ComputeStdDen(ltemp, utemp);

                    // if we have a valid estimate of the attenuation factor
                    if (targetSI / newDen > 0.0)
                    {
                        // go round a loop until we get the attenuation correct
                        int noLoops = 0;
                        // Absolute tolerance on the cut density in SI units: a computed 840.0005
                        // against 840 ends the loop.
                        while (Math.Abs(targetSI - newDen) > 1e-3)
                        {
                            noLoops++;

                            // Each pass scales the initial densities, not the previous pass's
                            // values, by the ratio of target to the latest computed density.
                            // Target 840 and computed 800 give 1.05.
                            double attFac1 = targetSI / newDen;

                            // set the updated densities
                            Array.Copy(densIndex, newDens, nc);
                            for (int i3 = si.c1; i3 <= si.c2; ++i3)
                            {
                                newDens[i3] = densIndex[i3] * attFac1;

                                // cut off if it goes past any bounds
                                if (minRho[i3] > newDens[i3])
                                    newDens[i3] = minRho[i3];
                                else if (maxRho[i3] < newDens[i3])
                                    newDens[i3] = maxRho[i3];
                            }

                            // recheck the density
                            molAssay.UpdateStdLiqDen(newDens);
                            newDen = molAssay.ComputeStdDen(ltemp, utemp);

                            // The pass that exceeds 200 has already been applied to the assay by
                            // UpdateStdLiqDen, but is neither saved to the MolChar nor multiplied
                            // into attFac.
                            if (noLoops > 200)
                                break;

                            // avoid zeroing out the std liquid densities 
                            if (newDen != 0.0)
                            {
                                molAssay.UpdateStdLiqDen(newDens);

                                molAssay.SaveStdLiqDenToMolChar(newDens);

                                if (attFac1 > 0)
                                    attFac[count] *= attFac1;
                            }
                            else
                                break;
                        }
                    }
                    count++;
                }
            }
            // provides the reduction in den necessary for this point
            double[] retVal = attFac;
            return true;
        }


        /// <summary>
        /// Fits the standard densities of all components together over 100 fixed iterations. In
        /// each iteration, every cut of the merged raw-data table proposes scaling each component
        /// in its extended window by target over computed cut density, weighted by sFactor. Each
        /// component then takes the weighted mean of its proposals, clamped to its fine-tune
        /// bounds. Targets come from the input summary or a recut, and cuts with neither are
        /// skipped. The result is applied and saved once at the end; always returns true.
        /// </summary>
        public bool MatchFineTuneStdLD(MolModelAssay molAssay, IAfamAssay assay, PropCalculatorWrapper wrapper) //use std liquid density at reference temperature data corresponding to Tbk of each cut. 
        {
            // Sized from the MolChar's assay version and mass-fraction count. This nc sizes every
            // per-component array below.
            int nc = MolModelSignal.NumberPure(assay.MolChar.MCAssayVersion, assay.MolChar.MassFrac.Count());
            int nComp = MolModelSignal.NumberType();
            // obtain cuts, tbk, and the mass fraction
            double[] fmass = molAssay.MassFrac();
            // get tbk for individual species
            double[] tbk = molAssay.GetTbK();

            // get the initial std liquid densities
            double[] densIndex = MolModelSignal.StdDen();

            // The cuts walked below come from this merged table, not from cutData.
            IAfamPropertiesForCutsTable tempTable = assay.MergedRawData;
            // Input summary values for StdLiquidDensity keyed by cut description. They are looked
            // up by temperature range for each cut in every iteration.
            Dictionary<IAfamCutDescription, double> tempDict = wrapper.GetInputSummaryDataWithCutInfo(assay, "StdLiquidDensity");//StdLiquidDensity

            // save the std liquid densities to the molchar
            molAssay.SaveStdLiqDenToMolChar(densIndex);

            // get the min and max fine tune density parameters
            double[] minRho = MolModelSignal.StdDenFineTuneMin();
            double[] maxRho = MolModelSignal.StdDenFineTuneMax();


            double[] newDens = new double[nc];

            int[] complexHandle = MolModelSignal.MolType();

            double[] attFac = new double[cutData.Count];

            //****************************************
            //Initialize attFac to 1 for each cutdata.
            for (int i0 = 0; i0 < cutData.Count; ++i0) attFac[i0] = 1f;
            //****************************************

            double[] oldDenList = new double[nc]; // old density list
            // oldDenList carries the current estimate from one iteration to the next. It starts
            // from the MolModelSignal densities, which also serve as the fallback for components
            // that no cut reaches.
            Array.Copy(densIndex, oldDenList, nc);
            double[] adjustedRhoSum = new double[nc];
            //****************************************
            // stdliquiddens fine tuning block
            //****************************************

            for (int itr = 0; itr < 100; itr++)
            {
                // Both accumulators are cleared at the start of each iteration, so each sweep's
                // proposals are averaged on their own.
                for (int i = 0; i < adjustedRhoSum.Length; i++)
                    adjustedRhoSum[i] = 0.0;
                for (int i0 = 0; i0 < newDens.Length; i0++)
                    newDens[i0] = 0.0;

                int cutIdx = 0;
                foreach (IAfamCutDescription cd in tempTable.Cuts.Cuts)
                {
                    double ltemp = 0.0;
                    double utemp = 0.0;
                    ltemp = cd.LowerTemperature.ValueSI;
                    utemp = cd.UpperTemperature.ValueSI;
                    // A NaN result is taken as no summary value, and the property is then recut
                    // for this cut's description.
                    double volfracCurrentCut = wrapper.FindCutTemperatureRangeInInputSummaryData(tempDict, ltemp, utemp);
                    if (Double.IsNaN(volfracCurrentCut))
                    {
                        IAfamPropertyInstance props = assay.CreatePropertyInstance("StdLiquidDensity");
                        volfracCurrentCut = wrapper.ReCutProperty(assay, props, cd);
                    }
                    // With no value from either source the cut is skipped, but cutIdx still
                    // advances so attFac positions stay tied to each cut's place in the table.
                    if (Double.IsNaN(volfracCurrentCut))
                    {
                        cutIdx++;
                        continue;
                    }

                    double targetSI = volfracCurrentCut;


                    // really this is one using NNR approx. to the 
                    // actual data. There should be a set of these functions
                    // as find in the Matlab migration
                    SloppyInfo si;
                    // Just below, the assay is reset to oldDenList before each cut is measured.
                    // Every cut in a sweep therefore sees the same densities, and the accumulated
                    // proposals do not depend on cut order.
                    molAssay.SetExtendedSloppyMCTemperatureRange(ltemp, utemp, out si);

                    // set the densities to what they originally were
                    molAssay.UpdateStdLiqDen(oldDenList);

                    // check the density
                    double newDen = molAssay.ComputeStdDen(ltemp, utemp);
                    // compute the attenuation factor
                    double attFac1 = targetSI / newDen;
                    // attFac keeps the product of every iteration's ratio for this cut, e.g.
                    // ratios 1.05 then 0.99 give about 1.0395.
                    attFac[cutIdx] *= attFac1;

                    // set the updated densities
                    for (int i3 = si.c1; i3 <= si.c2; ++i3)
                    {
                        // Each proposal is weighted by sFactor. A component proposed 850 with
                        // weight 1 by one cut and 860 with weight 0.5 by another ends at (850 +
                        // 430) / 1.5 ≈ 853.3.
                        newDens[i3] = newDens[i3] + si.sFactor[i3] * oldDenList[i3] * attFac1;
                        adjustedRhoSum[i3] += si.sFactor[i3];
                    }

                    cutIdx++;

                }

                // polish the density estimate
                for (int i3 = 0; i3 < nc; ++i3)
                {
                    // estimate the revised value and ensure bounds are not surpassed
                    oldDenList[i3] = newDens[i3] / adjustedRhoSum[i3];
                    // A component no cut reached gives 0 / 0 = NaN. Comparisons with NaN are
                    // false, so it passes both bound tests and reaches the last branch, which
                    // restores its MolModelSignal density.
                    if (minRho[i3] > oldDenList[i3])
                        oldDenList[i3] = minRho[i3];
                    else if (maxRho[i3] < oldDenList[i3])
                        oldDenList[i3] = maxRho[i3];
                    else if (double.IsNaN(oldDenList[i3]))
                        oldDenList[i3] = densIndex[i3];
                }
            }

            // save the updated density estimates to the molchar
            molAssay.UpdateStdLiqDen(oldDenList);
            // Only here are the fitted densities saved to the MolChar. The iterations above change
            // only the assay.
            molAssay.SaveStdLiqDenToMolChar(oldDenList);
            //****************************************

            // provides the reduction in den necessary for this point
            double[] retVal = attFac;
            return true;
        }


        /// <summary>
        /// Adjusts mass fractions inside each cut's window, not densities, so the cut's standard
        /// density approaches its target. Each in-window component is scaled by grad1 + grad2·qb,
        /// where qb rises smoothly from 0 at the lowest density in the window to 1 at the highest.
        /// grad1 and grad2 solve two linear conditions: the cut density equals the target, and the
        /// unweighted in-window fraction sum is unchanged. Classes marked by FineTuneSetSkip are
        /// left alone.
        /// </summary>
        public bool FineTuneStdLD(FitType ttype, MolModelAssay molAssay, double damp, IAMOSMessagesHandler _messages)
        {
            int nc = MolModelSignal.NumberPure();
            int nComp = MolModelSignal.NumberType();
            double[] fmass = molAssay.MassFrac();   // method from the MolModelAssay class
            double[] tbk = MolModelSignal.Tbk();

            double[] curve = MolModelSignal.StdDen();

            int[] nCof = MolModelSignal.MolType();
            // Indexed by class id through nCof, so it is sized by NumberType rather than by the
            // component count.
            bool[] toSkip = new bool[nComp];
            FineTuneSetSkip(ref toSkip);


            foreach (CutFitData cd in cutData)
            {

                for (int i0 = 0; i0 < cd.fitData.Count; i0++)
                {
                    FitData fd = cd.fitData[i0];
                    FitType ftype = fd.fitType;
                    if (ftype != ttype)
                        continue;
                    // use SI units here
                    double targetSI = fd.valueSI;
                    double ltemp = cd.lowTemp;
                    double utemp = cd.uppTemp;
                    SloppyInfo si;
                    // run getzerosloppy (another method) though function verify
                    molAssay.SetZeroSloppyMCTemperatureRange(ltemp, utemp, out si);

                    // the estimate of the density spread across the given range
                    double den = 1e+35;
                    // den and denRange end as the lowest and highest pure-component density in the
                    // inner window. The cut is skipped unless the target lies between them and
                    // they differ.
                    double denRange = 0.0;


                    for (int count = si.c1; count <= si.c2; ++count)
                    {
                        if ((si.t1e <= tbk[count]) && (tbk[count] <= si.t2e))
                        {
                            den = Math.Min(den, curve[count]);
                            denRange = Math.Max(denRange, curve[count]);
                        }
                    }
                    // If the target density lies outside the range of the pure component densities, or there is no spread, skip it.
                    if ((targetSI < den || targetSI > denRange) || den >= denRange)
                        continue;
                    // now get un-normalized estimates of abundance below, above, and in the range
                    double invDenRange = 1.0 / (denRange - den);
                    // Per component, Y is the weighted mass and De = Y / density its volume, so
                    // the cut density is ΣY / ΣDe. The _vol sums hold volumes, while tSum and
                    // tHatSum use unweighted fractions.
                    double tSum = 0.0;
                    double elowSum = 0.0;
                    double highSum = 0.0;
                    double elowSum_vol = 0.0;
                    double highSum_vol = 0.0;
                    double tHatSum = 0.0;
                    double espHatSum = 0.0;
                    double espHatSum_vol = 0.0;

                    for (int count = si.c1; count <= si.c2; ++count)
                    {
                        double Y = si.sFactor[count] * fmass[count];
                        double De = Y / curve[count];
                        if (si.t1e <= tbk[count] && tbk[count] <= si.t2e)
                        {
                            // xb places the component's density in [0, 1] across the window's
                            // density range. qb = 3xb² - 2xb³ smooths it, so xb of 0, 0.5 and 1
                            // give qb of 0, 0.5 and 1.
                            double xb = (curve[count] - den) * invDenRange;
                            double qb = (3.0 - 2.0 * xb) * xb * xb;
                            // count up amount in true range, also des, and the individual 'bellcurve value concepts'
                            tSum += fmass[count];
                            elowSum += Y;
                            elowSum_vol += De;
                            tHatSum += fmass[count] * qb;
                            espHatSum += Y * qb;
                            espHatSum_vol += De * qb;
                        }
                        else
                        {
                            highSum += Y;
                            highSum_vol += De;
                        }
                    }
                    // Setting ΣY' = target·ΣDe', with factor g1 + g2·qb inside the window and the
                    // outside unchanged, rearranges to g1·elowSum_prime + g2·espHatSum_prime =
                    // ehighSum_prime.
                    double elowSum_prime = targetSI * elowSum_vol - elowSum;
                    double espHatSum_prime = targetSI * espHatSum_vol - espHatSum;
                    double ehighSum_prime = highSum - targetSI * highSum_vol;

                    // The second condition, tSum·g1 + tHatSum·g2 = tSum, keeps the sum of fmass
                    // times factor over the inner window equal to its present value. p1p1, p1p2e
                    // and p1s1e are its coefficients and right side.
                    double p1p1 = tSum;
                    double p1p2e = tHatSum;
                    double p1s1e = tSum;
                    // Cramer's rule on the 2×2 system. A zero determinant means the two conditions
                    // cannot be solved together, and the cut is left unchanged.
                    double det = elowSum_prime * p1p2e - p1p1 * espHatSum_prime;
                    if (det == 0)
                        continue;
                    double grad1 = (p1p2e * ehighSum_prime - espHatSum_prime * p1s1e) / det;
                    double grad2 = (elowSum_prime * p1s1e - p1p1 * ehighSum_prime) / det;
                    // Damping pulls grad1 toward 1 and grad2 toward 0. The resulting factor is
                    // damped again when applied below, so damp 0.5 gives roughly a quarter of the
                    // full step.
                    grad1 = 1.0 + damp * (grad1 - 1.0);
                    grad2 = damp * grad2;
                    for (int count = si.c1; count <= si.c2; ++count)
                        if (si.t1e <= tbk[count] && tbk[count] <= si.t2e)
                        {
                            double xb = (curve[count] - den) * invDenRange;
                            double qb = (3.0 - 2.0 * xb) * xb * xb;
                            // With grad1 0.98 and grad2 0.06, the lowest-density component gets
                            // 0.98, the highest 1.04 and one midway 1.01, each clamped to [0.25,
                            // 2].
                            double factor = grad1 + grad2 * qb;
                            factor = Math.Max(0.25, Math.Min(factor, 2.0));
                            // Skipped classes keep their fractions even though the sums above
                            // included them.
                            if (!toSkip[nCof[count]])
                            {
                                // apply a damped moderator -- esentially SLOPPY-MC
                                // if the damping factor is 1.0 it is a straight line extension
                                fmass[count] *= (1.0 + damp * (factor - 1.0));
                            }
                        }
                }
            }
            // Mass fractions were changed, so dependents are updated on the mass basis whatever
            // ttype was.
            molAssay.UpdateDependentComps(FitType.YieldByWt);
            return true;
        }

        /// <summary>
        /// Uses the same scheme as FineTuneStdLD with sulfur in place of density. curve holds each
        /// component's SulfWT value, De = Y·curve, and the condition is ΣDe' = target·ΣY'. The
        /// target percent is divided by 100 before being compared with curve. The same classes are
        /// skipped, and mass-basis dependents are updated at the end.
        /// </summary>
        public bool FineTuneSulf(FitType ttype, MolModelAssay molAssay, double damp, IAMOSMessagesHandler _messages)
        {
            int nc = MolModelSignal.NumberPure();
            int nComp = MolModelSignal.NumberType();

            double[] fmass = molAssay.MassFrac();   // method from the MolModelAssay class

            double[] tbk = MolModelSignal.Tbk();

            double[] curve = MolModelSignal.SulfWT();

            int[] nCof = MolModelSignal.MolType();
            bool[] toSkip = new bool[nComp];
            FineTuneSetSkip(ref toSkip);

            foreach (CutFitData cd in cutData)
            {

                for (int i0 = 0; i0 < cd.fitData.Count; i0++)
                {
                    FitData fd = cd.fitData[i0];
                    FitType ftype = fd.fitType;
                    if (ftype != ttype)
                        continue;
                    // use SI units here
                    double targetSI = 0.01 * (fd.valueSI);
                    double ltemp = cd.lowTemp;
                    double utemp = cd.uppTemp;

                    SloppyInfo si;
                    // run getzerosloppy (another method) though function verify
                    molAssay.SetZeroSloppyMCTemperatureRange(ltemp, utemp, out si);

                    // the spread of the sulfur content across the given range
                    double den = 1e+35;
                    // den and denRange end as the lowest and highest SulfWT value in the inner
                    // window. A target outside that span, or no spread at all, skips the cut.
                    double denRange = 0.0;

                    for (int count = si.c1; count <= si.c2; ++count)
                    {
                        if ((si.t1e <= tbk[count]) && (tbk[count] <= si.t2e))
                        {
                            den = Math.Min(den, curve[count]);
                            denRange = Math.Max(denRange, curve[count]);
                        }
                    }
                    // skip if the target lies outside the range, or there is no spread
                    if ((targetSI < den || targetSI > denRange) || den >= denRange)
                        continue;
                    // now get un-normalized estimates of abundance below, above, and in the range
                    double invDenRange = 1.0 / (denRange - den);

                    double tSum = 0.0;
                    double elowSum = 0.0;
                    double highSum = 0.0;
                    double elowSum_vol = 0.0;
                    double highSum_vol = 0.0;
                    double tHatSum = 0.0;
                    double espHatSum = 0.0;
                    double espHatSum_vol = 0.0;

                    for (int count = si.c1; count <= si.c2; ++count)
                    {
                        double Y = si.sFactor[count] * fmass[count];
                        // Sulfur is weighted by multiplying by curve, where the density pass
                        // divided by it.
                        double De = Y * curve[count];
                        if (si.t1e <= tbk[count] && tbk[count] <= si.t2e)
                        {
                            double xb = (curve[count] - den) * invDenRange;
                            double qb = (3.0 - 2.0 * xb) * xb * xb;
                            // count up amount in true range, also des, and the individual 'bellcurve value concepts'
                            tSum += fmass[count];
                            elowSum += Y;
                            elowSum_vol += De;
                            tHatSum += fmass[count] * qb;
                            espHatSum += Y * qb;
                            espHatSum_vol += De * qb;
                        }
                        else
                        {
                            highSum += Y;
                            highSum_vol += De;
                        }
                    }

                    // The signs flip relative to the density pass because the condition is ΣDe' =
                    // target·ΣY'. Rearranged, it reads g1·elowSum_prime + g2·espHatSum_prime =
                    // ehighSum_prime.
                    double elowSum_prime = targetSI * elowSum - elowSum_vol;
                    double espHatSum_prime = targetSI * espHatSum - espHatSum_vol;
                    double ehighSum_prime = highSum_vol - targetSI * highSum;

                    double p1p1 = tSum;
                    double p1p2e = tHatSum;
                    double p1s1e = tSum;
                    // Same 2×2 solve as the density pass. A zero determinant leaves the cut
                    // unchanged.
                    double det = elowSum_prime * p1p2e - p1p1 * espHatSum_prime;

                    if (det == 0)
                        continue;
                    double grad1 = (p1p2e * ehighSum_prime - espHatSum_prime * p1s1e) / det;
                    double grad2 = (elowSum_prime * p1s1e - p1p1 * ehighSum_prime) / det;
                    grad1 = 1.0 + damp * (grad1 - 1.0); // apply damp factor
                    grad2 = damp * grad2;
                    for (int count = si.c1; count <= si.c2; ++count)
                        if (si.t1e <= tbk[count] && tbk[count] <= si.t2e)
                        {
                            double xb = (curve[count] - den) * invDenRange;
                            double qb = (3.0 - 2.0 * xb) * xb * xb;
                            double factor = grad1 + grad2 * qb;
                            factor = Math.Max(0.25, Math.Min(factor, 2.0));
                            // Skipped classes keep their fractions, as in the density pass.
                            if (!toSkip[nCof[count]])
                            {
                                // apply a damped moderator -- esentially SLOPPY-MC
                                fmass[count] *= (1.0 + damp * (factor - 1.0));
                            }
                        }
                }
            }

            // Dependents are updated on the mass basis because fmass holds mass fractions.
            molAssay.UpdateDependentComps(FitType.YieldByWt);
            return true;
        }



        /// <summary>
        /// Delegates to MatchCutYield and always returns true, whatever that call returns.
        /// </summary>
        public bool MatchBulkProperty(MolModelAssay molAssay, PropCalculatorWrapper wrapper)
        {
            MatchCutYield(molAssay, wrapper);
            return true;
        }

        /// <summary>
        /// Stretches the pure-component boiling points, cut by cut in table order, so the weighted
        /// cumulative mass yield up to each cut's upper temperature matches the measured cumulative
        /// yield. Each cut gets at most two passes. Each pass maps the component that first reaches
        /// the target yield onto the first component at or above the cut point, and moves every
        /// heavier component linearly with it. Bounds clamp every boiling point, and the result is
        /// applied and saved to the MolChar. Returns false only when no table can be obtained.
        /// </summary>
        public bool MatchCutYield(MolModelAssay molAssay, PropCalculatorWrapper wrapper)
        {
            int nc = MolModelSignal.NumberPure();

            // local TBK vectors as needed
            double[] tbk = MolModelSignal.Tbk();
            double[] tbkmin = MolModelSignal.TbkFineTuneMin();
            double[] tbkmax = MolModelSignal.TbkFineTuneMax();
            double[] localTBK = new double[nc];
            double[] localTBKC = new double[nc];
            // localTBK (K) is the working copy stretched pass by pass, and localTBKC holds the
            // same values in °C. Both are brought back in step after every clamp.
            Array.Copy(tbk, localTBK, nc);

            // get tbk in oC
            for (int i = 0; i < nc; ++i)
                localTBKC[i] = tbk[i] - 273.15;

            double[] fractions = molAssay.MassFrac();
            double[] cumYield = new double[nc];

            // When the wrapper holds no nonoverlapping merged table, one is built from myAssay.
            IAfamPropertiesForCutsTable table = wrapper.GetNonoverlapMergedRawDataTable();
            if (table == null && myAssay != null)
            {
                wrapper.GetNonoverlapMergedRawData(myAssay);
                table = wrapper.GetNonoverlapMergedRawDataTable();
            }
            if (table == null)
                return false;

            int numCuts = table.Cuts.Cuts.Count();
            double[] cutUpperTemps = new double[numCuts];
            double[] cumYieldTarget = new double[numCuts];

            // collect the measured cut yields by upper cut temperature
            IEnumerable<IAfamPropertyInstance> yieldProps = table.Properties.PropertyInstancesForProperty("CutYieldByWt");
            // Keyed by upper temperature, so yields are ordered by ascending cut point. A repeated
            // upper temperature keeps its first yield, but every value is still added to
            // totalYield. A missing or non-numeric yield adds -9999, which pulls the total far
            // below 99 and forces the recut path.
            SortedList<double, double> cutYields = new SortedList<double, double>();
            double totalYield = 0.0;
            if (yieldProps.Any())
            {
                IAfamPropertyInstance yieldProp = yieldProps.FirstOrDefault();
                IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> values = table.ValuesForProperty(yieldProp);
                foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> pair in values)
                {
                    double upperTemp = pair.Key.UpperTemperature.ValueSI;
                    double cutYield = -9999.0;
                    if (pair.Value != null && pair.Value.VType == AfamValueType.Double)
                        cutYield = pair.Value.ValueSI;
                    if (!cutYields.ContainsKey(upperTemp))
                        cutYields.Add(upperTemp, cutYield);
                    totalYield += cutYield;
                }
            }

            // build the cumulative yield targets
            if (totalYield >= 99.0 && cutYields.Count == numCuts)
            {
                // Measured yields are used only when they cover every cut and total at least 99
                // percent. They accumulate as fractions: 20, 30 and 50 give 0.2, 0.5 and 1.0, each
                // paired with its cut's upper temperature.
                for (int j = 0; j < cutYields.Count; ++j)
                {
                    if (j == 0)
                        cumYieldTarget[j] = cutYields.Values[0] / 100.0;
                    else
                        cumYieldTarget[j] = cumYieldTarget[j - 1] + cutYields.Values[j] / 100.0;
                    cutUpperTemps[j] = cutYields.Keys[j];
                }
            }
            else
            {
                // In the fallback, each cut's cumulative mass yield is recut from myAssay in table
                // order and converted from percent to fraction.
                for (int j = 0; j < numCuts; ++j)
                {
                    IAfamCutDescription cut = table.Cuts.Cuts.ElementAt(j);
                    cutUpperTemps[j] = cut.UpperTemperature.ValueSI;
                    IAfamPropertyInstance cumProp = myAssay.CreatePropertyInstance("CumulativeYieldByWt");
                    double cumValue = wrapper.ReCutProperty(myAssay, cumProp, cut);
                    cumYieldTarget[j] = cumValue / 100.0;
                }
            }

            for (int cutIdx = 0; cutIdx < numCuts; ++cutIdx)
            {
                // The first cut starts at the lightest boiling point in °C, with no yield below
                // it, and searches from component 0.
                double lowTemp = tbk[0] - 273.15;
                int startComp = 0;
                double lowYield = 0.0;
                if (cutIdx != 0)
                {
                    // yield up to the previous cut point
                    lowTemp = cutUpperTemps[cutIdx - 1];
                    SloppyInfo lowInfo;
                    // For later cuts, lowYield is the weighted yield from IBP to the previous cut
                    // point, and the search starts just past the last component in that range. If
                    // that range ends at index nc - 1, the loop over cuts ends here and later cuts
                    // keep their boiling points.
                    molAssay.SetExtendedSloppyMCTemperatureRange(AFAMPreDefineValue.IBP, lowTemp, out lowInfo);
                    if (lowInfo.c2 < nc - 1)
                        startComp = lowInfo.c2 + 1;
                    else if (lowInfo.c2 == nc)
                        startComp = lowInfo.c2 - 1;
                    else
                        break;

                    lowYield = 0.0;
                    for (int k = lowInfo.c1; k <= lowInfo.c2; ++k)
                        lowYield += lowInfo.Factor(localTBK[k]) * fractions[k];
                }

                // At most two passes per cut. The second one re-stretches from the shifted boiling
                // points when the first did not land within 1e-4 of the target.
                for (int pass = 0; pass < 2; ++pass)
                {
                    // first component boiling above the cut point
                    double upperTempK = cutUpperTemps[cutIdx] + 273.15;
                    int upperComp = -1;
                    // The cut point is converted to K with +273.15 to compare with localTBK.
                    for (int k = startComp; k < nc; ++k)
                    {
                        if (upperTempK <= localTBK[k])
                        {
                            upperComp = k;
                            break;
                        }
                    }

                    double target = cumYieldTarget[cutIdx];
                    double prevTarget = 0.0;
                    if (cutIdx > 0)
                        prevTarget = cumYieldTarget[cutIdx - 1];

                    // first component at which the cumulative yield reaches the target
                    int matchComp = -1;
                    for (int k = startComp; k < nc; ++k)
                    {
                        // A cut that adds no more than 0.0001 to the cumulative target finds no
                        // match, so its boiling points are left as they are.
                        if (Math.Abs(target - prevTarget) <= 0.0001)
                            break;

                        double sum = 0.0;
                        cumYield[k] = 0.0;
                        SloppyInfo rangeInfo;
                        // The cumulative yield at component k sums weighted fractions from lowTemp
                        // up to k's boiling point, plus lowYield. The first k to reach the target
                        // becomes matchComp.
                        molAssay.SetExtendedSloppyMCTemperatureRange(lowTemp, localTBKC[k], out rangeInfo);
                        for (int m = rangeInfo.c1; m <= rangeInfo.c2; ++m)
                            sum += rangeInfo.Factor(localTBKC[m] + 273.15) * fractions[m];
                        cumYield[k] = sum + lowYield;
                        if (target <= cumYield[k])
                        {
                            matchComp = k;
                            break;
                        }
                    }

                    // If no component boils at or above the cut point, or the target is never
                    // reached, this cut stops.
                    if (upperComp == -1 || matchComp == -1)
                        break;

                    // stretch the boiling points linearly so that the matching component moves to the cut point
                    double t0 = localTBKC[startComp];
                    double t1 = localTBKC[upperComp];
                    double t2 = localTBKC[matchComp];
                    for (int k = startComp; k < nc; ++k)
                    {
                        // This linear map keeps t0 fixed and sends t2 to t1. With t0 = 100, t1 =
                        // 200 and t2 = 250 °C, the component at 250 moves to 200 and one at 175
                        // moves to 150. Every component from startComp up is moved, heavier ones
                        // included, and a NaN result keeps the old value.
                        double scaled = localTBKC[k] * (t1 - t0) / (t2 - t0) + t0 * (t2 - t1) / (t2 - t0);
                        if (!double.IsNaN(scaled))
                            localTBK[k] = scaled + 273.15;
                    }

                    // keep the boiling points within their bounds
                    for (int k = 0; k < nc; ++k)
                    {
                        // Applied to every component, not just the moved ones. The °C copies are
                        // refreshed from the clamped values.
                        if (localTBK[k] > tbkmax[k])
                            localTBK[k] = tbkmax[k];
                        if (localTBK[k] < tbkmin[k])
                            localTBK[k] = tbkmin[k];
                        localTBKC[k] = localTBK[k] - 273.15;
                    }
                    // The assay takes the stretched values here, so the check below works from
                    // them.
                    molAssay.UpdateTbKMolAssay(localTBK);

                    // check the new cumulative yield at the cut point
                    SloppyInfo checkInfo;
                    molAssay.SetExtendedSloppyMCTemperatureRange(AFAMPreDefineValue.IBP, cutUpperTemps[cutIdx], out checkInfo);
                    double newYield = 0.0;
                    for (int m = checkInfo.c1; m <= checkInfo.c2; ++m)
                        newYield += checkInfo.Factor(localTBK[m]) * fractions[m];

                    // Stops after this pass when the yield is within 1e-4 of the target, or when
                    // the matching component already is the first one above the cut point.
                    if (Math.Abs(target - newYield) <= 0.0001 || upperComp == matchComp)
                        break;
                }
            }

            // Written to the assay and saved to the MolChar once every cut is done. Values reached
            // before an early break are kept.
            molAssay.UpdateTbKMolAssay(localTBK);
            molAssay.SaveTbKToMolChar(localTBK);
            return true;
        }
        /// <summary>
        /// Static, so one value is shared by all instances. The constructor replaces this default
        /// with MolModelOption.StdSum, and it divides the first residual in EvaluateErrors.
        /// </summary>
        public static double stdSum = 0.0025;  // allowable mass frac imbalance
    }


}
