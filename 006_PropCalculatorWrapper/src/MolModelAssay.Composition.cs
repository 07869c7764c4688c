/*
 * Holds one composition over nPure components as three parallel fraction arrays (massFrac,
 * moleFrac, volFrac) and derives cut properties from it by boiling temperature. The update methods
 * rewrite one basis from isomer segment weights, GC-fixed mass values or class weights, then
 * rebuild the other two from MolModelSignal molecular weights and standard densities, normalizing
 * each to 1. Range queries take Celsius limits, convert them to kelvin and let SetRange pick a
 * component window and a SloppyInfo, cached in sLast, whose sFactor weights each component.
 * Array.BinarySearch requires tbK sorted ascending. The fractions must be current before any range
 * query, because the extended window search reads moleFrac.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class MolModelAssay
    {
        /// <summary>
        /// Works in place on the caller's arrays, which need at least nPure entries. For each
        /// component whose assay flag is not Good, it copies the profile flag and mass fraction
        /// into the assay arrays. The one exception is an assay flag other than Good, User or
        /// Default paired with a profile flag that is neither User nor Default; that entry keeps
        /// its assay values.
        /// </summary>
        public void UpdateCompositionWithSignalComponents(
            DataQuality[] molAssayDataQualityFlag, DataQuality[] molProfDataQualityFlag, double[] molAssayMassFrac, double[] molProfMassFrac)
        {
            // A negative sloppy means it has not been set yet. SetRange later reads it, and a
            // value of zero or below selects the sharp cut instead of the blended one.
            if (sloppy < 0) sloppy = MolModelOption.SloppyAmt; //initializing all sloppy factors that haven't been initialized yet.
            for (int i = 0; i < nPure; ++i)
            {
                if (molAssayDataQualityFlag[i] == DataQuality.Good)
                    continue;
                // For a User or Default assay value, both inner branches copy the profile flag and
                // value. The result therefore does not depend on the profile flag.
                if (molAssayDataQualityFlag[i] == DataQuality.User || molAssayDataQualityFlag[i] == DataQuality.Default)
                {
                    if (molProfDataQualityFlag[i] == DataQuality.User || molProfDataQualityFlag[i] == DataQuality.Default)
                    {
                        molAssayDataQualityFlag[i] = molProfDataQualityFlag[i];
                        molAssayMassFrac[i] = molProfMassFrac[i];
                    }
                    else
                    {
                        molAssayDataQualityFlag[i] = molProfDataQualityFlag[i];
                        molAssayMassFrac[i] = molProfMassFrac[i];
                    }
                }
                else
                {
                    // Any other assay flag is overwritten only by a User or Default profile entry.
                    if (molProfDataQualityFlag[i] == DataQuality.User || molProfDataQualityFlag[i] == DataQuality.Default)
                    {
                        molAssayDataQualityFlag[i] = molProfDataQualityFlag[i];
                        molAssayMassFrac[i] = molProfMassFrac[i];
                    }
                }
            }
        }

        //add new member function to calculate mole fraction
        public void UpdateCompositionByWtWithIsomerResults(MolModelDist[] dists, List<int[]> finalSignalArrays, List<int[]> finalSignalSegments)
        {
            // Each segment yields one weight array per dist named "CF". The k-th array is paired
            // by position with finalSignalArrays[k], so the pairs line up only when every segment
            // adds exactly one array. An empty segment adds none, and with no "CF" dist newDist
            // stays empty and massFrac is left unchanged before the conversions.
            List<double[]> newDist = new List<double[]>();
            foreach (int[] segment in finalSignalSegments)
            {
                int nSegment = segment.Length;
                double[] segmentDist = new double[nSegment];
                double[] segmentDist1 = new double[nSegment];
                foreach (MolModelDist d in dists)
                {
                    if (d.name == "CF")
                    {
                        for (int j = 0; j < nSegment; ++j)
                        {
                            // The probabilities are recomputed before each read. Entry j takes
                            // prob at the component index segment[j].
                            d.ComputeMCSegmentProb();
                            segmentDist[j] = d.prob[segment[j]];
                            // Weights are shaped only after the last entry is filled, because
                            // every branch needs the segment's full sum.
                            if (j == nSegment - 1)
                            {
                                double tempSum = 0;
                                for (int jk = 0; jk < nSegment; ++jk)
                                {
                                    tempSum += segmentDist[jk];
                                }

                                // Flag 0 or above 2 gives proportional weights. For example,
                                // probabilities 0.2 and 0.6 sum to 0.8 and become 0.25 and 0.75. A
                                // negative flag matches no branch, so an all-zero array is added.
                                if (MolModelOption.NormalLightHeavyFlag == 0 || MolModelOption.NormalLightHeavyFlag > 2)
                                {
                                    if (tempSum > 0)
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            segmentDist[jk] = segmentDist[jk] / tempSum;
                                            segmentDist1[jk] = segmentDist[jk];
                                        }
                                    }
                                    else
                                    {
                                        // A sum of zero or below gives an even split, such as 0.25
                                        // each for four entries.
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            segmentDist[jk] = 1.0 / segmentDist.Length;
                                            segmentDist1[jk] = segmentDist[jk];
                                        }
                                    }
                                }
                                else if (MolModelOption.NormalLightHeavyFlag == 1)
                                {
                                    // Flag 1 puts all the weight on the segment's first entry. A
                                    // non-positive sum still falls back to an even split.
                                    if (tempSum > 0)
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            if (jk == 0)
                                            {
                                                segmentDist[jk] = 1;
                                                segmentDist1[jk] = segmentDist[jk];
                                            }
                                            else
                                            {
                                                segmentDist[jk] = 0;
                                                segmentDist1[jk] = segmentDist[jk];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            segmentDist[jk] = 1.0 / segmentDist.Length;
                                            segmentDist1[jk] = segmentDist[jk];
                                        }
                                    }
                                }
                                else if (MolModelOption.NormalLightHeavyFlag == 2)
                                {
                                    // Flag 2 puts all the weight on the segment's last entry.
                                    if (tempSum > 0)
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            if (jk == nSegment - 1)
                                            {
                                                segmentDist[jk] = 1;
                                                segmentDist1[jk] = segmentDist[jk];
                                            }
                                            else
                                            {
                                                segmentDist[jk] = 0;
                                                segmentDist1[jk] = segmentDist[jk];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            segmentDist[jk] = 1.0 / segmentDist.Length;
                                            segmentDist1[jk] = segmentDist[jk];
                                        }
                                    }
                                }
                                newDist.Add(segmentDist1);
                            }
                        }
                    }
                }
            }

            double[] distWT = new double[nPure];
            for (int i = 0; i < distWT.Length; ++i)
            {
                distWT[i] = 1;  // for elds, no speciation done
            }

            // The loop stops at the shorter of the two lists. The i-th index of a signal array
            // takes the i-th weight, so a signal array may not be longer than its weight array.
            for (int k = 0; k < finalSignalArrays.Count && k < newDist.Count; ++k)
            {
                int[] segSigIdx = finalSignalArrays[k];
                double[] segDistWT = newDist[k];
                double masFracTotal = 0;

                for (int i = 0; i < segSigIdx.Length; ++i)
                {
                    distWT[segSigIdx[i]] = segDistWT[i];
                    // The group total is summed from the current mass fractions before the next
                    // loop overwrites them.
                    masFracTotal = masFracTotal + massFrac[segSigIdx[i]];
                }

                for (int i = 0; i < segSigIdx.Length; ++i)
                {
                    // For example, members with masses 0.1 and 0.3 (total 0.4) and weights 0.25
                    // and 0.75 stay at 0.1 and 0.3. With weights 1 and 0 they become 0.4 and 0.
                    // The group's mass is kept whenever its weights sum to 1.
                    massFrac[segSigIdx[i]] = distWT[segSigIdx[i]] * masFracTotal;
                }
            }

            int[] mt = MolModelSignal.MolType();
            // mw and den are per-component arrays indexed like massFrac.
            double[] mw = MolModelSignal.MW();
            double[] den = MolModelSignal.StdDen();


            double tt = 0;// normalize
            for (int j = 0; j < nPure; ++j)
            {
                // Mass fraction over molecular weight, then scaled to sum to 1. For example,
                // masses 0.5 and 0.5 with MW 100 and 200 give 0.005 and 0.0025, which become 2/3
                // and 1/3. If every mass is zero, tt becomes infinite and the fractions become
                // NaN.
                tt += (moleFrac[j] = massFrac[j] / mw[j]);
            }
            tt = 1 / tt; for (int j = 0; j < nPure; ++j) moleFrac[j] *= tt;

            tt = 0;// normalize
            for (int j = 0; j < nPure; ++j)
            {
                // Volume is mass over standard density, normalized the same way.
                tt += (volFrac[j] = massFrac[j] / den[j]);
            }
            tt = 1 / tt; for (int j = 0; j < nPure; ++j) volFrac[j] *= tt;
        }

        //add new member function to calculate MoleFrac by dists
        public void UpdateCompositionByVolWithIsomerResults(MolModelDist[] dists, List<int[]> finalSignalArrays, List<int[]> finalSignalSegments, double fixedVolumeFractionAdjustment)
        {
            // The adjustment is stored in the field here and is not otherwise read by this method.
            // The segment weights are built exactly as in UpdateCompositionByWtWithIsomerResults,
            // but they redistribute volFrac.
            _fixedVolumeFractionAdjustment = fixedVolumeFractionAdjustment;
            List<double[]> newDist = new List<double[]>();
            foreach (int[] segment in finalSignalSegments)
            {
                int nSegment = segment.Length;
                double[] segmentDist = new double[nSegment];
                double[] segmentDist1 = new double[nSegment];
                foreach (MolModelDist d in dists)
                {
                    if (d.name == "CF")
                    {
                        for (int j = 0; j < nSegment; ++j)
                        {
                            d.ComputeMCSegmentProb();
                            segmentDist[j] = d.prob[segment[j]];
                            if (j == nSegment - 1)
                            {
                                double tempSum = 0;
                                for (int jk = 0; jk < nSegment; ++jk)
                                {
                                    tempSum += segmentDist[jk];
                                }
                                if (MolModelOption.NormalLightHeavyFlag == 0 || MolModelOption.NormalLightHeavyFlag > 2)
                                {
                                    if (tempSum > 0)
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            segmentDist[jk] = segmentDist[jk] / tempSum;
                                            segmentDist1[jk] = segmentDist[jk];
                                        }
                                    }
                                    else
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            segmentDist[jk] = 1.0 / segmentDist.Length;
                                            segmentDist1[jk] = segmentDist[jk];
                                        }
                                    }
                                }
                                else if (MolModelOption.NormalLightHeavyFlag == 1)
                                {
                                    if (tempSum > 0)
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            if (jk == 0)
                                            {
                                                segmentDist[jk] = 1;
                                                segmentDist1[jk] = segmentDist[jk];
                                            }
                                            else
                                            {
                                                segmentDist[jk] = 0;
                                                segmentDist1[jk] = segmentDist[jk];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            segmentDist[jk] = 1.0 / segmentDist.Length;
                                            segmentDist1[jk] = segmentDist[jk];
                                        }
                                    }
                                }
                                else if (MolModelOption.NormalLightHeavyFlag == 2)
                                {
                                    if (tempSum > 0)
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            if (jk == nSegment - 1)
                                            {
                                                segmentDist[jk] = 1;
                                                segmentDist1[jk] = segmentDist[jk];
                                            }
                                            else
                                            {
                                                segmentDist[jk] = 0;
                                                segmentDist1[jk] = segmentDist[jk];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        for (int jk = 0; jk < nSegment; ++jk)
                                        {
                                            segmentDist[jk] = 1.0 / segmentDist.Length;
                                            segmentDist1[jk] = segmentDist[jk];
                                        }
                                    }
                                }
                                newDist.Add(segmentDist1);
                            }
                        }
                    }
                }
            }

            double[] distVF = new double[nPure];
            for (int i = 0; i < distVF.Length; ++i)
            {
                distVF[i] = 1;  // for elds, no speciation done
            }

            // Each group's volume total is shared out by its weights, as the mass total is in the
            // weight-based method.
            for (int k = 0; k < finalSignalArrays.Count && k < newDist.Count; ++k)
            {
                int[] segSigIdx = finalSignalArrays[k];
                double[] segDistVF = newDist[k];
                double volFracTotal = 0;

                for (int i = 0; i < segSigIdx.Length; ++i)
                {
                    distVF[segSigIdx[i]] = segDistVF[i];
                    volFracTotal = volFracTotal + volFrac[segSigIdx[i]];
                }

                for (int i = 0; i < segSigIdx.Length; ++i)
                {
                    volFrac[segSigIdx[i]] = distVF[segSigIdx[i]] * volFracTotal;
                }
            }

            int[] mt = MolModelSignal.MolType();
            double[] mw = MolModelSignal.MW();
            double[] den = MolModelSignal.StdDen();

            double tt = 0;// normalize
            for (int j = 0; j < nPure; ++j)
            {
                // Volume times standard density gives mass. For example, volumes 0.5 and 0.5 at
                // densities 700 and 900 give 350 and 450, which normalize to 0.4375 and 0.5625.
                tt += (massFrac[j] = den[j] * volFrac[j]);
            }
            tt = 1 / tt;
            for (int j = 0; j < nPure; ++j)
            {
                massFrac[j] *= tt;
            }

            tt = 0;// normalize
            for (int j = 0; j < nPure; ++j)
            {
                // Mole fractions come from the normalized mass, as in the weight-based method.
                tt += (moleFrac[j] = massFrac[j] / mw[j]);
            }
            tt = 1 / tt;
            for (int j = 0; j < nPure; ++j)
            {
                moleFrac[j] *= tt;
            }
        }

        //add new member function to calculate MoleFrac by GC
        public void UpdateCompositionWithGCMass(DataQuality[] isGCMassFixed, double[] gcMassFrac, double[] ProfFrac, List<IAfamAssayMCParamBase> ListAssayClassWeight, double fixedVolumeFractionAdjustment)
        {
            // First sets the profile's class weights from ProfFrac and the regression flags. It
            // then builds mass fractions: components flagged Good take gcMassFrac, and the rest
            // take their class weight times the profile's per-component mass fraction. The free
            // components are rescaled either on a mass basis (adjustment 0) or by splitting total
            // volume between the fixed and free groups. Mole and volume fractions are derived
            // last.
            _fixedVolumeFractionAdjustment = fixedVolumeFractionAdjustment;

            if (sloppy < 0) sloppy = MolModelOption.SloppyAmt; //initializing all sloppy factors that haven't been initialized yet.

            double[] mw = MolModelSignal.MW();
            double[] den = MolModelSignal.StdDen();
            // ProfFrac2 is per component, while the ProfFrac parameter is per class and paired by
            // index with ListAssayClassWeight.
            double[] ProfFrac2 = molProf.MassFrac();
            List<IAfamAssayMCParamBase> ListAssayClassWeight2 = ListAssayClassWeight;

            double summ_MCtoBeRegressed = 0;
            double summ_MCPreAssinged = 0;
            double gcMassSum = 0;

            int[] mt = MolModelSignal.MolType();
            // Values written into molProfWTProf below are the ones read back through mt[i] when
            // mass fractions are built.
            double[] molProfWTProf = molProf.WtProf();

            // ProfFrac needs at least as many entries as the list. Each class adds to either the
            // regressed sum or the pre-assigned sum.
            for (int i = 0; i < ListAssayClassWeight2.Count; ++i)
            {
                var Item = ListAssayClassWeight2[i];
                if (Item.MCToBeRegressed == true)
                    summ_MCtoBeRegressed += ProfFrac[i];
                else
                    summ_MCPreAssinged += ProfFrac[i];
            }

            // With an all-zero profile, the fraction sum is set to 1 and every class gets 1/nType,
            // e.g. 0.25 for four classes.
            if ((summ_MCPreAssinged + summ_MCtoBeRegressed) == 0)
            {
                molProf.SetFracSum(1);
                double d1 = 1.0 / nType;
                for (int i = 0; i < nType; ++i) molProfWTProf[i] = d1;
            }
            else
            {
                // Regressed classes are scaled to fill whatever the pre-assigned classes leave of
                // 1. For example, with pre-assigned 0.3 and regressed 0.1 and 0.25 (sum 0.35), the
                // factor is 0.7/0.35 = 2, giving 0.2 and 0.5. Pre-assigned entries keep their
                // current values. This loop reads the first nType list items.
                molProf.SetFracSum(summ_MCPreAssinged + summ_MCtoBeRegressed);

                for (int i = 0; i < nType; ++i)
                {
                    var Item = ListAssayClassWeight2[i];
                    if (Item.MCToBeRegressed == true)
                        molProfWTProf[i] = (1 - summ_MCPreAssinged) / summ_MCtoBeRegressed * ProfFrac[i];
                }
            }

            double sumMassFrac = 0;

            //MassFrac = Sum of (ProfWT*CompWT)
            if (fixedVolumeFractionAdjustment == 0)
            {
                for (int i = 0; i < nPure; ++i)
                {
                    if (isGCMassFixed[i] == DataQuality.Good)
                    {
                        massFrac[i] = gcMassFrac[i];
                    }
                    else
                    {
                        // mt[i] is the class index of component i, which selects its class weight.
                        massFrac[i] = molProfWTProf[mt[i]] * ProfFrac2[i];
                    }
                }

                // Fixed GC mass and free mass are summed separately so that only the free part is
                // rescaled.
                for (int i = 0; i < nPure; ++i)
                {
                    if (isGCMassFixed[i] == DataQuality.Good)
                    {
                        gcMassSum += gcMassFrac[i];
                    }
                    else
                    {
                        sumMassFrac += massFrac[i];
                    }
                }

                for (int i = 0; i < nPure; ++i)
                {
                    if (isGCMassFixed[i] == DataQuality.Good)
                    {
                        massFrac[i] = gcMassFrac[i];
                    }
                    else
                    {
                        // For example, fixed GC mass 0.3 and free sum 0.5 give a factor of 0.7/0.5
                        // = 1.4, and the total becomes 1. Fixed GC mass above 1 makes the factor
                        // negative.
                        massFrac[i] = (1 - gcMassSum) / sumMassFrac * massFrac[i];
                    }
                }

                sumMassFrac = 0;

                //Mass Fraction to Mole Fraction
                for (int i = 0; i < nPure; ++i)
                {
                    sumMassFrac += (moleFrac[i] = massFrac[i] / mw[i]);
                }
                sumMassFrac = 1 / sumMassFrac;
                for (int i = 0; i < nPure; ++i) moleFrac[i] *= sumMassFrac;

                sumMassFrac = 0;

                for (int i = 0; i < nPure; ++i)
                {
                    sumMassFrac += (volFrac[i] = massFrac[i] / den[i]);
                }

                sumMassFrac = 1 / sumMassFrac;
                for (int i = 0; i < nPure; ++i) volFrac[i] *= sumMassFrac;
            }
            else
            {
                // fixedVolumeFractionAdjustment is the share a of the combined volume given to the
                // GC-fixed group; the free group gets 1 - a.
                double gcFixedSumVol = 0, m1nVolFracs = 0;
                double k11 = 0;
                double k2 = 0;
                // fixedVolumeFractionAdjustment, A value between 0 and 1, 1= 100% Adjusting (total volume of the GC Fixed Components) to sum of their values on a volume fraction basis,
                //0 means refers to according to CURRENT default of AFAM, else, adjustment is based on the fixedVolumeFractionAdjustment provided.

                for (int i = 0; i < nPure; ++i)
                    if (isGCMassFixed[i] == DataQuality.Good)
                    {
                        massFrac[i] = gcMassFrac[i];
                    }
                    else
                    {
                        //assignment part of totally unassigned component
                        massFrac[i] = molProfWTProf[mt[i]] * ProfFrac2[i];
                    }

                for (int i = 0; i < nPure; ++i)//GC fixed value total by volume.
                {
                    if (isGCMassFixed[i] == DataQuality.Good)
                    {
                        // Group volumes are mass over standard density. Fixed components use their
                        // GC mass, and free ones use the class-based mass.
                        gcFixedSumVol += gcMassFrac[i] / den[i];
                    }
                    else
                    {
                        m1nVolFracs += massFrac[i] / den[i];
                    }
                }

                // With V the combined volume, k11 scales fixed masses to volume aV and k2 scales
                // free masses to (1 - a)V. For example, fixed volume 0.2, free 0.8 and a = 0.5
                // give k11 = 2.5 and k2 = 0.625, so each group ends at volume 0.5. Each factor is
                // applied only to its own group, so an empty group's zero denominator never
                // reaches massFrac.
                k11 = (gcFixedSumVol + m1nVolFracs) * fixedVolumeFractionAdjustment / gcFixedSumVol; //part mass of the GC Fixed Components
                k2 = (gcFixedSumVol + m1nVolFracs) * (1 - fixedVolumeFractionAdjustment) / m1nVolFracs; //part mass of the totally unassigned components.

                for (int i = 0; i < nPure; ++i)
                {
                    if (isGCMassFixed[i] == DataQuality.Good)
                    {
                        massFrac[i] = gcMassFrac[i] * k11;//mass adjustments of GC-Fixed components
                    }
                    else
                    {
                        massFrac[i] = massFrac[i] * k2;//mass adjustments of totally unassigned components
                    }
                    // The adjusted masses are normalized to 1 by one common factor, so the a to 1
                    // - a volume split survives the volume normalization below.
                    sumMassFrac += massFrac[i];
                }
                for (int i = 0; i < nPure; ++i)
                {
                    massFrac[i] = massFrac[i] / sumMassFrac;
                }

                sumMassFrac = 0;

                //Mass Fraction to Mole Fraction
                for (int i = 0; i < nPure; ++i)
                {
                    sumMassFrac += (moleFrac[i] = massFrac[i] / mw[i]);
                }
                sumMassFrac = 1 / sumMassFrac;
                for (int i = 0; i < nPure; ++i) moleFrac[i] *= sumMassFrac;

                sumMassFrac = 0;

                for (int i = 0; i < nPure; ++i)
                {
                    sumMassFrac += (volFrac[i] = massFrac[i] / den[i]);
                }

                sumMassFrac = 1 / sumMassFrac;
                for (int i = 0; i < nPure; ++i) volFrac[i] *= sumMassFrac;
            }
        }

        /// <summary>
        /// Returns the profile object held by this instance.
        /// </summary>
        public MolModelProf MolProf()
        {
            return molProf;
        }

        /// <summary>
        /// These are the class weights that UpdateCompositionWithGCMass writes.
        /// </summary>
        public double[] ProfFrac()
        {
            return molProf.WtProf();
        }

        public double FracSum()
        {
            return molProf.FracSum();
        }

        /// <summary>
        /// Takes the basis named by ttype as given, derives the other two from it and normalizes
        /// all three to 1. Any FitType other than YieldByWt or YieldByVol is treated as mole-based.
        /// For example, by mole, 0.5 and 0.5 at MW 100 and 200 give masses 50 and 100, which
        /// normalize to 1/3 and 2/3.
        /// </summary>
        public void UpdateDependentComps(FitType ttype)
        {
            double[] mw = MolModelSignal.MW();
            double[] den = MolModelSignal.StdDen();
            double tt1 = 0, tt2 = 0, tt3 = 0;
            for (int i = 0; i < nPure; ++i)
            {
                if (ttype == FitType.YieldByWt)
                {
                    moleFrac[i] = massFrac[i] / mw[i]; volFrac[i] = massFrac[i] / den[i];
                }
                else if (ttype == FitType.YieldByVol)
                {
                    massFrac[i] = den[i] * volFrac[i]; moleFrac[i] = massFrac[i] / mw[i];
                }
                else
                {
                    massFrac[i] = moleFrac[i] * mw[i]; volFrac[i] = massFrac[i] / den[i];
                }
                tt1 += massFrac[i]; tt2 += moleFrac[i]; tt3 += volFrac[i];
            }
            tt1 = 1.0 / tt1; tt2 = 1.0 / tt2; tt3 = 1.0 / tt3;
            for (int i = 0; i < nPure; ++i)
            {
                massFrac[i] *= tt1; moleFrac[i] *= tt2; volFrac[i] *= tt3;
            }
        }

        /// <summary>
        /// Like UpdateDependentComps, except that components flagged Good are pinned to
        /// fixedMassFracValue. The free components are then rescaled so each basis sums to 1
        /// together with the fixed part.
        /// </summary>
        public void UpdateDependentCompsWithGC(FitType ttype, DataQuality[] userSelectedMassFracDataQuality, double[] fixedMassFracValue, double fixedVolumeFractionAdjustment)
        {
            double[] mw = MolModelSignal.MW();
            double[] den = MolModelSignal.StdDen();
            double sumGCMole = 0, sumGCVol = 0;
            double gcAdjust = 0, moleAdjust = 0, volAdjust = 0, sumGC = 0, sumMass = 0, sumMole = 0, sumVol = 0;

            for (int i = 0; i < nPure; ++i)
            {
                if (ttype == FitType.YieldByWt)
                {
                    moleFrac[i] = massFrac[i] / mw[i]; volFrac[i] = massFrac[i] / den[i];
                }
                else if (ttype == FitType.YieldByVol)
                {
                    massFrac[i] = den[i] * volFrac[i]; moleFrac[i] = massFrac[i] / mw[i];
                }
                else
                {
                    massFrac[i] = moleFrac[i] * mw[i]; volFrac[i] = massFrac[i] / den[i];
                }

                if (userSelectedMassFracDataQuality[i] == DataQuality.Good)
                {
                    massFrac[i] = fixedMassFracValue[i];
                    // A pinned component keeps its fitted value on the fitted basis. For example,
                    // under YieldByVol its volFrac stays as fitted while its mass is replaced; the
                    // other basis is recomputed from the fixed mass.
                    if (ttype != FitType.YieldByVol)
                        volFrac[i] = massFrac[i] / den[i];
                    if (ttype != FitType.YieldByMol)
                        moleFrac[i] = massFrac[i] / mw[i];
                }

                // All three bases are summed separately for fixed and free components, and the
                // adjustment factors below come from these sums.
                if (userSelectedMassFracDataQuality[i] == DataQuality.Good)
                {
                    sumGC += massFrac[i]; sumGCMole += moleFrac[i]; sumGCVol += volFrac[i];
                }
                else
                {
                    sumMass += massFrac[i]; sumMole += moleFrac[i]; sumVol += volFrac[i];
                }
            }

            if (ttype == FitType.YieldByWt)
            {
                // Free masses fill 1 minus the fixed mass; for example, fixed 0.2 and free sum 0.4
                // give a factor of 2. Mole and volume fractions are normalized over all
                // components.
                gcAdjust = (1 - sumGC) / sumMass;
                moleAdjust = 1 / (sumMole + sumGCMole);
                volAdjust = 1 / (sumVol + sumGCVol);
                for (int i = 0; i < nPure; ++i)
                {
                    if (userSelectedMassFracDataQuality[i] != DataQuality.Good)
                    {
                        massFrac[i] *= gcAdjust;
                    }

                    moleFrac[i] *= moleAdjust;
                    volFrac[i] *= volAdjust;
                }
            }
            else if (ttype == FitType.YieldByVol)
            {
                // Free volumes fill 1 minus the fixed volume, and free masses fill 1 minus the
                // fixed mass. Fixed entries keep both, and mole fractions are normalized overall.
                volAdjust = (1 - sumGCVol) / sumVol;
                gcAdjust = (1 - sumGC) / sumMass;
                moleAdjust = 1 / (sumMole + sumGCMole);

                for (int i = 0; i < nPure; ++i)
                {
                    if (userSelectedMassFracDataQuality[i] != DataQuality.Good)
                    {
                        volFrac[i] *= volAdjust;
                        massFrac[i] *= gcAdjust;
                    }

                    moleFrac[i] *= moleAdjust;
                }
            }
            else
            {
                // Free moles fill 1 minus the fixed mole sum, free masses fill 1 minus the fixed
                // mass, and volume fractions are normalized overall.
                moleAdjust = (1 - sumGCMole) / sumMole;
                gcAdjust = (1 - sumGC) / sumMass;
                volAdjust = 1 / (sumVol + sumGCVol);
                for (int i = 0; i < nPure; ++i)
                {
                    if (userSelectedMassFracDataQuality[i] != DataQuality.Good)
                    {
                        moleFrac[i] *= moleAdjust;
                        massFrac[i] *= gcAdjust;
                    }
                    volFrac[i] *= volAdjust;
                }
            }
        }

        /// <summary>
        /// Converts Celsius to kelvin. An exact match in tbK returns the next index, capped at
        /// nPure - 1; a miss returns the first index above the temperature. With tbK {300, 350,
        /// 400}: 350 K gives 2, 360 K gives 2, and 450 K gives 3, one past the table.
        /// </summary>
        public int Index1(double tc) // lower index
        {
            double tk = tc + 273.15;
            int i = Array.BinarySearch(tbK, tk);
            if (i >= 0) i = Math.Min(i + 1, nPure - 1);
            else i = Math.Max(-i - 1, 0);
            return i;
        }

        /// <summary>
        /// An exact match returns its own index; a miss returns the last index below the
        /// temperature, or 0. With tbK {300, 350, 400}: 360 K gives 1 and 250 K gives 0.
        /// </summary>
        public int Index2(double tc) // upper index
        {
            double tk = tc + 273.15;
            int i = Array.BinarySearch(tbK, tk);
            if (i < 0) i = Math.Max(-i - 2, 0);
            return i;
        }

        /// <summary>
        /// Fills s for the cut t1..t2 in Celsius. It returns false when t1, t2 and extend exactly
        /// equal the cached sLast, in which case s is that cached info together with its sFactor.
        /// Otherwise it computes a new window, caches it and returns true.
        /// </summary>
        bool SetRange(double t1, double t2, out SloppyInfo s, bool extend)
        {
            bool first = true;
            s = new SloppyInfo();
            if (t1 == sLast.t1 && t2 == sLast.t2 && extend == sLast.extend)
            {
                s = sLast;
                first = false;
            }
            else if (sloppy <= 0)
            {
                // Sharp cut. The window is Index1(t1)..Index2(t2), which is empty (c1 > c2) when
                // the cut falls between two boiling points.
                s.t1 = t1;
                s.t2 = t2;
                s.extend = extend;
                int c1 = Index1(t1);
                int c2 = Index2(t2);
                // If no component in the window has positive moleFrac, the window widens by one on
                // each side and then skips further zero-mole components. This repeats until a
                // positive component is inside or the window spans 0..nPure-1.
                if (extend)
                {
                    bool justExtended = true;
                    while (justExtended)
                    {
                        for (int i = c1; i <= c2; i++)
                        {
                            if (moleFrac[i] > 0)
                            {
                                justExtended = false;
                                break;
                            }
                        }

                        // Ends the search when the whole table holds no positive mole fraction.
                        if (justExtended && c1 == 0 && c2 == nPure - 1) break;

                        if (justExtended)
                        {
                            c1 = Math.Max(0, c1 - 1);
                            c2 = Math.Min(nPure - 1, c2 + 1);

                            while (c1 > 0 && moleFrac[c1] == 0) c1--;
                            while (c2 < (nPure - 1) && moleFrac[c2] == 0) c2++;
                        }
                    }
                }
                // The edge temperatures are the boiling points of the end components. An
                // out-of-range index falls back to the limit in kelvin.
                s.t1x = (c1 < nPure) ? tbK[c1] : (t1 + 273.15);

                s.t2x = (c2 > 0) ? tbK[c2] : (t2 + 273.15);

                // In a sharp cut the limit, edge and extent temperatures coincide, so there is no
                // blending band.
                s.t1e = s.t1l = (s.t1x);
                s.t2e = s.t2l = (s.t2x);
                s.c1 = c1;
                s.c2 = c2;
                sLast = s;
            }
            else
            {
                // Blended cut. sloppy is a band width in the same units as tbK.
                s.t1 = t1;
                s.t2 = t2;
                s.extend = extend;

                double t1k = t1 + 273.15;
                double t2k = t2 + 273.15;
                s.scale = 1;
                s.smult = 0.5 / sloppy;

                // Both limits are clamped into the tbK span.
                t1k = Math.Max(tbK[0], Math.Min(t1k, tbK[nPure - 1]));
                t2k = Math.Max(tbK[0], Math.Min(t2k, tbK[nPure - 1]));

                double xsloppy = sloppy;
                // A cut narrower than 2*sloppy halves its own width for the inner band. For
                // example, sloppy 10 and a 12 K cut give xsloppy 6 and scale 10/6, about 1.67.
                if (t2k - t1k < 2 * sloppy)
                {
                    xsloppy = 0.5 * (t2k - t1k);
                    s.scale = sloppy / xsloppy;
                }
                int c1 = Index1(t1k - 273.15);
                int c2 = Index2(t2k - 273.15);

                int c1k = c1;
                int c2k = c2;

                // The lower band runs from t1k - sloppy to t1k + xsloppy, and the upper band from
                // t2k - xsloppy to t2k + sloppy. For example, t1k 400 with sloppy 10 gives 390 to
                // 410.
                s.t1l = t1k - sloppy;
                s.t1x = t1k + xsloppy;
                s.t2x = t2k - xsloppy;
                s.t2l = t2k + sloppy;
                // At either end of the table the band collapses onto the clamped limit, so nothing
                // is blended beyond the lightest or heaviest component. The small tolerance
                // absorbs the clamping.
                if (t1k <= tbK[0] + 0.00000001)
                {
                    s.t1x = s.t1l = Math.Min(t1k, tbK[0]);
                }
                if (t2k >= tbK[nPure - 1] - 0.00000001)
                {
                    s.t2x = s.t2l = Math.Max(t2k, tbK[nPure - 1]);
                }

                // Each index moves outward from its start until tbK passes the outer band limit,
                // so the window covers every component inside both bands.
                c1 = Math.Min(c1k, (nPure - 1));
                while (c1 > 0 && tbK[c1] > s.t1l) c1--;
                c2 = Math.Max(c2k, 0);
                while (c2 < (nPure - 1) && tbK[c2] < s.t2l) c2++;
                
                // t1e and t2e keep the clamped kelvin limits themselves.
                s.t1e = t1k;
                s.t2e = t2k;
                s.c1 = c1;
                s.c2 = c2;
                sLast = s;
            }
            return first;
        }

        /// <summary>
        /// Uses the unextended window. sFactor is rebuilt when SetRange computed new info or the
        /// cached info has none, and the array is stored in sLast as well so that an identical
        /// later call reuses it.
        /// </summary>
        public void SetZeroSloppyMCTemperatureRange(double t1, double t2, out SloppyInfo s)
        {
            if (SetRange(t1, t2, out s, false) || s.sFactor == null)
            {
                s.sFactor = SetSloppyFactorArray(s);
                sLast.sFactor = s.sFactor;
            }
        }

        /// <summary>
        /// Same as SetZeroSloppyMCTemperatureRange but with the extended window. Every public
        /// Compute method gets its weights here.
        /// </summary>
        public void SetExtendedSloppyMCTemperatureRange(double t1, double t2, out SloppyInfo s)
        {
            if (SetRange(t1, t2, out s, true) || s.sFactor == null)
            {
                s.sFactor = SetSloppyFactorArray(s);
                sLast.sFactor = s.sFactor;
            }
        }

        /// <summary>
        /// The array is sized to tbK, holds zeros outside c1..c2, and has s.Factor of each
        /// component's boiling temperature inside.
        /// </summary>
        public double[] SetSloppyFactorArray(SloppyInfo s)
        {
            double[] sFactor = new double[tbK.Length];
            for (int i = s.c1; i <= s.c2; i++)
            {
                sFactor[i] = s.Factor(tbK[i]);
            }
            return sFactor;
        }

        /// <summary>
        /// Returns 0 when the cut lies wholly above the heaviest or below the lightest component,
        /// or when t1 &gt;= t2. Otherwise it returns the weighted sum; for example, weights 1 and
        /// 0.5 on mole fractions 0.1 and 0.2 give 0.2.
        /// </summary>
        public double ComputeMoleFrac(double t1, double t2)
        {
            if (t1 + 273.15 > tbK[nPure - 1] || t2 + 273.15 < tbK[0] || t1 >= t2) return 0;

            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            double t = 0;

            for (int i = s.c1; i <= s.c2; i++)
                t += s.sFactor[i] * moleFrac[i];
            return t;
        }

        /// <summary>
        /// Same guards and weighting as ComputeMoleFrac, applied to mass fractions.
        /// </summary>
        public double ComputeMassFrac(double t1, double t2)
        {
            if (t1 + 273.15 > tbK[nPure - 1] || t2 + 273.15 < tbK[0] || t1 >= t2) return 0;

            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            double t = 0;

            for (int i = s.c1; i <= s.c2; i++)
            {
                t += s.sFactor[i] * massFrac[i];
            }
            return t;
        }

        /// <summary>
        /// Same guards and weighting as ComputeMoleFrac, applied to volume fractions.
        /// </summary>
        public double ComputeVolFrac(double t1, double t2)
        {
            if (t1 + 273.15 > tbK[nPure - 1] || t2 + 273.15 < tbK[0] || t1 >= t2) return 0;

            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            double t = 0;

            for (int i = s.c1; i <= s.c2; i++)
                t += s.sFactor[i] * volFrac[i];
            return t;
        }

        /// <summary>
        /// Mole-weighted mean molecular weight over the cut, or 0 when the weighted moles are zero.
        /// It has no temperature guard. For example, 0.1 mol at 100 and 0.3 mol at 200 give 70/0.4
        /// = 175.
        /// </summary>
        public double ComputeMW(double t1, double t2)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            double v1 = 0, v2 = 0;
            double[] mw = MolModelSignal.MW();

            for (int i = s.c1; i <= s.c2; i++)
            {
                double t = s.sFactor[i] * moleFrac[i];
                v1 += t;
                v2 += t * mw[i];
            }
            if (v1 == 0) return 0;
            double tt = v2 / v1;
            return tt;
        }

        /// <summary>
        /// Mole-weighted mean carbon number over the components whose class (or subclass when
        /// IsSubClass is true), upper-cased, equals MolClassType exactly. A MolClassType containing
        /// lowercase letters therefore matches nothing and the method returns 0.
        /// </summary>
        public double ComputeCN(string MolClassType, bool IsSubClass, double t1, double t2)
        {
            string[] tc = MolModelSignal.TotalClass();
            string[] sc = MolModelSignal.SubClass();

            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            double v1 = 0, v2 = 0;
            int[] incs = MolModelSignal.NumCarbon();

            for (int i = s.c1; i <= s.c2; i++)
            {
                string atom = tc[i].ToUpperInvariant();
                if (IsSubClass) atom = sc[i].ToUpperInvariant();
                if (atom != MolClassType) continue; // Comparing strings not the best way to do this.

                double t = s.sFactor[i] * moleFrac[i];

                v1 += t;
                v2 += t * incs[i];
            }
            if (v1 == 0) return 0;
            double tt = v2 / v1;
            return tt;
        }
        /// <summary>
        /// Same mean without the class filter.
        /// </summary>
        public double ComputeCN(double t1, double t2)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            double v1 = 0, v2 = 0;
            int[] incs = MolModelSignal.NumCarbon();
            for (int i = s.c1; i <= s.c2; i++)
            {
                double t = s.sFactor[i] * moleFrac[i];
                v1 += t;
                v2 += (t * incs[i]);
            }
            if (v1 == 0) return 0;
            double tt = v2 / v1;
            return tt;
        }

        /// <summary>
        /// Mass divided by summed volume, using _stdliqdens instead of the signal densities when it
        /// is set. For example, masses 0.5 and 0.5 at densities 700 and 900 give about 787.5.
        /// </summary>
        private double ComputeStdDen(SloppyInfo s)
        {
            double v1 = 0, v2 = 0;
            double[] den = MolModelSignal.StdDen();
            if (_stdliqdens != null) den = _stdliqdens;
            for (int i = s.c1; i <= s.c2; i++)
            {
                double t = s.sFactor[i] * massFrac[i];
                v1 += t;
                v2 += (t / den[i]);
            }
            if (v2 == 0) return 0;
            double tt = v1 / v2;
            return tt;
        }
        public double ComputeStdDen(double t1, double t2)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            return ComputeStdDen(s);
        }

        /// <summary>
        /// The standard density over the same weights, divided by 999.0.
        /// </summary>
        private double ComputeStdSG(SloppyInfo s)
        {
            return ComputeStdDen(s) / 999.0;
        }

        /// <summary>
        /// Same mass-over-volume average, but each component's density is A + B*T + C*T^2 with T in
        /// kelvin, capped at TU[i] before evaluation.
        /// </summary>
        private double ComputeDen(SloppyInfo s, double tc)
        {
            double v1 = 0, v2 = 0;
            double tk = tc + 273.15;
            double[] A = MolModelSignal.DenA();
            double[] B = MolModelSignal.DenB();
            double[] C = MolModelSignal.DenC();
            double[] TU = MolModelSignal.DenTU();
            for (int i = s.c1; i <= s.c2; i++)
            {
                double t = s.sFactor[i] * massFrac[i];
                v1 += t;
                double TM = Math.Min(tk, TU[i]);
                v2 += (t / (A[i] + TM * (B[i] + TM * C[i])));

            }

            if (v2 == 0) return 0;
            double tt = v1 / v2;
            return tt;
        }

        /// <summary>
        /// Evaluates the same density formula for every component at tc, independent of any cut.
        /// The nPure parameter sets the array length.
        /// </summary>
        private double[] ComputeIndividualDen(double tc, int nPure)
        {
            double tk = tc + 273.15;
            double[] A = MolModelSignal.DenA();
            double[] B = MolModelSignal.DenB();
            double[] C = MolModelSignal.DenC();
            double[] TU = MolModelSignal.DenTU();
            double[] individualColDens = new double[nPure];

            for (int i = 0; i < nPure; i++)
            {
                double TM = Math.Min(tk, TU[i]);
                individualColDens[i] = A[i] + TM * (B[i] + TM * C[i]);
            }
            return individualColDens;
        }

        /// <summary>
        /// Weights come from the extended window of t1..t2, and tc sets the temperature at which
        /// the densities are evaluated.
        /// </summary>
        public double ComputeDen(double t1, double t2, double tc)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            return ComputeDen(s, tc);
        }
    }
}
