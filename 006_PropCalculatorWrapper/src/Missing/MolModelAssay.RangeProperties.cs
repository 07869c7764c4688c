/*
 * Computes bulk properties of a boiling-range slice [t1, t2] (C) of the molecular assay by
 * averaging per-molecule data from MolModelSignal over the molecules of that slice. Almost every
 * range method funnels into RangeAverage, which gets the index span c1..c2 and per-molecule sloppy
 * factors from SetExtendedSloppyMCTemperatureRange and weights each molecule by that factor times
 * its mass, volume or mole fraction. RangePercent and RingGroupByWt build on it to give the
 * percent of the range held by a molecule group, so most public Compute methods only pick a basis
 * array, a value and a filter. ComputeBpt, ComputeDistillationTemp and the aniline, Watson K,
 * correlation index and refractive index methods add interpolation or correlations on top, all
 * reading the shared tbK boiling points in kelvin.
 */
using System;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Properties of the molecular assay over a boiling range [t1, t2] (C), computed like the other Compute
    /// methods: the molecules of the range (with their sloppy factors) averaged on a mass, volume or mole basis
    /// over the molecule data of MolModelSignal.
    /// </summary>
    public partial class MolModelAssay
    {
        #region Range helpers

        /// <summary>
        /// Average of value(i) over the molecules of the range that belong to the group, weighted by frac.
        /// Molecules whose value is FEMPTY are left out.
        /// </summary>
        private double RangeAverage(double t1, double t2, double[] frac, Func<int, double> value, Func<int, bool> group = null)
        {
            // s receives the index span c1..c2 of the molecules in the range and sFactor, a
            // per-molecule weight indexed like frac; nothing here reads s before this call fills
            // it.
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            // sum collects the weights of the molecules that have data, sumValue the weighted
            // values; the result is their ratio, so the weights need not add up to 1.
            double sum = 0.0, sumValue = 0.0;
            for (int i = s.c1; i <= s.c2; ++i)
            {
                // A group filter drops a molecule from both sums, so a grouped call averages over
                // the group only, not over the whole range; to get a share of the whole range,
                // pass 0 as the value for the other molecules instead (as
                // ComputeMercapSulfWtPercent does).
                if (group != null && !group(i))
                    continue;
                double v = value(i);
                // Molecules without data leave both sums, so the average is renormalised over the
                // molecules that have a value.
                if (v == MolModelSignal.FEMPTY)
                    continue;
                // Example: sFactor 1 and 0.5, frac 0.4 and 0.6, values 10 and 20 give weights 0.4
                // and 0.3, sums 0.7 and 10, and an average of about 14.29.
                double w = s.sFactor[i] * frac[i];
                sum += w;
                sumValue += w * v;
            }
            // An empty range, an all-filtered group or all-zero weights give 0 rather than a
            // division by zero.
            if (sum == 0.0)
                return 0.0;
            return sumValue / sum;
        }

        /// <summary>
        /// Percent of the range (on the basis frac) made of the molecules of the group.
        /// </summary>
        private double RangePercent(double t1, double t2, double[] frac, Func<int, bool> group)
        {
            // Each molecule counts 1 or 0, so the average is the group's share of the range weight
            // on that basis; times 100 it is a percent, e.g. group weight 0.3 of 0.7 gives 42.86.
            return 100.0 * RangeAverage(t1, t2, frac, i => group(i) ? 1.0 : 0.0);
        }

        /// <summary>
        /// Mass percent of the molecules of a family with aromatic rings in [aMin, aMax] and naphthenic rings in [nMin, nMax].
        /// </summary>
        private double RingGroupByWt(double t1, double t2, Func<int, bool> family, int aMin, int aMax, int nMin, int nMax)
        {
            int[] ar = MolModelSignal.AromaticRings();
            int[] nr = MolModelSignal.NaphthenicRings();
            // Both ring bounds are inclusive; passing Many as the upper bound makes it open, so
            // 5..Many means more than four rings and 0..Many means any count.
            return RangePercent(t1, t2, massFrac, i => family(i) && ar[i] >= aMin && ar[i] <= aMax && nr[i] >= nMin && nr[i] <= nMax);
        }

        /// <summary>
        /// Any basis other than "Vol" or "Mol", including "Mass", null or an unknown string, falls
        /// through to the mass fractions.
        /// </summary>
        private double[] BasisFrac(string basis)
        {
            if (basis == "Vol")
                return volFrac;
            if (basis == "Mol")
                return moleFrac;
            return massFrac;
        }

        /// <summary>
        /// Matches the molecule's class type against any of the listed values; the MolType array is
        /// fetched on every call.
        /// </summary>
        private static bool IsMolType(int i, params int[] types)
        {
            return types.Contains(MolModelSignal.MolType()[i]);
        }

        // molecule families (MolModelSignal class types)
        private static bool IsAromaticHC(int i) { return IsMolType(i, 2); }
        private static bool IsNaphtheneHC(int i) { return IsMolType(i, 1); }
        private static bool IsNeutralNitrogen(int i) { return IsMolType(i, 8, 9, 10, 11); }
        private static bool IsBasicNitrogen(int i) { return IsMolType(i, 12, 13, 14, 15); }
        /// <summary>
        /// Thiophenes are picked by a positive thiophene functional-group count, not by class type,
        /// so a thiophene molecule can also belong to one of the other families.
        /// </summary>
        private static bool IsThiophene(int i) { return MolModelSignal.ThiopheneFunctionalGroup()[i] > 0; }
        private static bool IsAcid(int i) { return IsMolType(i, 17, 18); }

        /// <summary>
        /// Upper ring bound meaning "no limit" for RingGroupByWt.
        /// </summary>
        private const int Many = int.MaxValue;

        #endregion

        #region Elements and heteroatoms

        /// <summary>
        /// Each element method mass-averages the molecules' element mass fractions and scales the
        /// fraction to a percent.
        /// </summary>
        public double ComputeSulfWtPercent(double t1, double t2) { return 100.0 * RangeAverage(t1, t2, massFrac, i => MolModelSignal.SulfWT()[i]); }
        public double ComputeCarbWtPercent(double t1, double t2) { return 100.0 * RangeAverage(t1, t2, massFrac, i => MolModelSignal.CarbWT()[i]); }
        public double ComputeHydrWtPercent(double t1, double t2) { return 100.0 * RangeAverage(t1, t2, massFrac, i => MolModelSignal.HydrWT()[i]); }
        public double ComputeNitrogenWtPercent(double t1, double t2) { return 100.0 * RangeAverage(t1, t2, massFrac, i => MolModelSignal.NitrWT()[i]); }

        /// <summary>
        /// Ratio of carbon to hydrogen by mass, taken from the two mass percents of the same range.
        /// </summary>
        public double ComputeCtoHRatio(double t1, double t2)
        {
            double h = ComputeHydrWtPercent(t1, t2);
            // A range with no hydrogen returns 0 instead of dividing by zero.
            return h == 0.0 ? 0.0 : ComputeCarbWtPercent(t1, t2) / h;
        }

        /// <summary>Sulfur of the mercaptans, mass percent of the range.</summary>
        public double ComputeMercapSulfWtPercent(double t1, double t2)
        {
            // Only class-type-3 molecules contribute sulfur, but every molecule stays in the
            // denominator, so this is a share of the whole range's mass.
            return 100.0 * RangeAverage(t1, t2, massFrac, i => IsMolType(i, 3) ? MolModelSignal.SulfWT()[i] : 0.0);
        }

        /// <summary>Sulfur of the sulfides, mass percent of the range.</summary>
        public double ComputeSulfideWtPercent(double t1, double t2)
        {
            // Molecules with at least one naphthenic sulfide group contribute all their sulfur;
            // the others count as 0 while staying in the denominator.
            return 100.0 * RangeAverage(t1, t2, massFrac, i => MolModelSignal.NaphthenicSulfideFunctionalGroup()[i] > 0 ? MolModelSignal.SulfWT()[i] : 0.0);
        }

        /// <summary>Nitrogen of the basic nitrogen molecules, mass percent of the range.</summary>
        public double ComputeBasicNitrogenWtPercent(double t1, double t2)
        {
            // Molecules with at least one basic nitrogen group contribute all their nitrogen; the
            // rest count as 0 in the mass average.
            return 100.0 * RangeAverage(t1, t2, massFrac, i => MolModelSignal.BasicNitrogenFunctionalGroup()[i] > 0 ? MolModelSignal.NitrWT()[i] : 0.0);
        }

        /// <summary>
        /// Mass and volume variants differ only in the basis array passed to RangePercent.
        /// </summary>
        public double ComputeThiopheWtPercent(double t1, double t2) { return RangePercent(t1, t2, massFrac, IsThiophene); }
        public double ComputeThiopheVolPercent(double t1, double t2) { return RangePercent(t1, t2, volFrac, IsThiophene); }

        /// <summary>Vanadium of the vanadium porphyrins, mass percent of the range.</summary>
        public double ComputeVanadiumWtPercent(double t1, double t2)
        {
            // Each molecule's vanadium mass fraction is its vanadium count times 50.9415 over its
            // molecular weight; the class-21 filter removes the other molecules from the
            // denominator, so the average is over the class-21 molecules' mass.
            return 100.0 * RangeAverage(t1, t2, massFrac, i => MolModelSignal.VanadiumCount()[i] * 50.9415 / MolModelSignal.MW()[i], i => IsMolType(i, 21));
        }

        /// <summary>Nickel of the nickel porphyrins, mass percent of the range.</summary>
        public double ComputeNickelWtPercent(double t1, double t2)
        {
            // Same construction as vanadium with 58.6934 per nickel atom, averaged over the
            // class-20 molecules only because of the group filter.
            return 100.0 * RangeAverage(t1, t2, massFrac, i => MolModelSignal.NickelCount()[i] * 58.6934 / MolModelSignal.MW()[i], i => IsMolType(i, 20));
        }

        #endregion

        #region Residues, asphaltenes, wax, acids

        /// <summary>
        /// Mass average of the per-molecule carbon residue fractions, scaled to a percent.
        /// </summary>
        public double ComputeConradsonCarbonModifiedByWt(double t1, double t2) { return 100.0 * RangeAverage(t1, t2, massFrac, i => MolModelSignal.CcrWT()[i]); }

        /// <summary>Ramsbottom carbon, taken proportional to the Conradson carbon (RCR = 0.8 CCR, no molecule data of its own).</summary>
        public double ComputeRamsCarbonResidueByWt(double t1, double t2) { return 0.8 * ComputeConradsonCarbonModifiedByWt(t1, t2); }

        /// <summary>
        /// Mass average of the per-molecule wax content fractions, scaled to a percent.
        /// </summary>
        public double ComputeWaxWtPercent(double t1, double t2) { return 100.0 * RangeAverage(t1, t2, massFrac, i => MolModelSignal.WaxContentWT()[i]); }

        /// <summary>
        /// Asphaltenes: the asphaltene molecules, and with AsphalteneComputation on, the molecules above the option limits
        /// of aromaticity factor, molecular weight and boiling point.
        /// </summary>
        public double ComputeAsphaltWtPercent(double t1, double t2)
        {
            // The three arrays are fetched once here so the filter lambda does not fetch them per
            // molecule.
            bool[] isAS = MolModelSignal.IsAS();
            double[] af = MolModelSignal.AromaticityFactor();
            double[] mw = MolModelSignal.MW();
            // A molecule counts if flagged as asphaltene, or, when the option is on, if it meets
            // all three limits; tbK is turned from kelvin to C before the boiling point test.
            return RangePercent(t1, t2, massFrac, i => isAS[i] ||
                (MolModelOption.AsphalteneComputation && af[i] >= MolModelOption.AsphalteneAromaticFactorLowerLimit &&
                 mw[i] >= MolModelOption.AsphalteneMolecularWeightLowerLimit && tbK[i] - 273.15 >= MolModelOption.AsphalteneTbLowerLimit));
        }

        /// <summary>n-heptane insolubles: the asphaltenes.</summary>
        public double ComputenC7WtPercent(double t1, double t2) { return ComputeAsphaltWtPercent(t1, t2); }

        /// <summary>Total acid number, mg KOH/g: one KOH (56.1 g/mol) for each acid molecule.</summary>
        public double ComputeTotalAcid(double t1, double t2)
        {
            // 56100 mg of KOH per mole over the molecular weight in g/mol gives mg KOH per g of a
            // pure acid molecule; e.g. MW 300 gives 187, so 1 % by mass of it gives about 1.87.
            return RangeAverage(t1, t2, massFrac, i => IsAcid(i) ? 56100.0 / MolModelSignal.MW()[i] : 0.0);
        }

        /// <summary>Total acid number by volume, mg KOH/mL.</summary>
        public double ComputeTotalAcidNumberByVol(double t1, double t2)
        {
            // The per-gram number times StdDen / 1000 is per millilitre when StdDen is in kg/m3,
            // and the average is taken on the volume basis.
            return RangeAverage(t1, t2, volFrac, i => IsAcid(i) ? 56100.0 / MolModelSignal.MW()[i] * MolModelSignal.StdDen()[i] / 1000.0 : 0.0);
        }

        /// <summary>
        /// Acid molecules (class types 17 and 18) as a percent of the range by mass; the next line
        /// is the same on volume.
        /// </summary>
        public double ComputeNaphAcidWtPercent(double t1, double t2) { return RangePercent(t1, t2, massFrac, IsAcid); }
        public double ComputeNaphAcidVolPercent(double t1, double t2) { return RangePercent(t1, t2, volFrac, IsAcid); }

        #endregion

        #region Hydrocarbon types

        /// <summary>
        /// Molecules with exactly five carbons, as a percent of the range by mass, then by volume.
        /// </summary>
        public double ComputeC5WtPercent(double t1, double t2) { return RangePercent(t1, t2, massFrac, i => MolModelSignal.NumCarbon()[i] == 5); }
        public double ComputeC5VolPercent(double t1, double t2) { return RangePercent(t1, t2, volFrac, i => MolModelSignal.NumCarbon()[i] == 5); }
        /// <summary>
        /// Class-type-19 molecules as a percent of the range by mass, then by volume.
        /// </summary>
        public double ComputeOlefinsWtPercent(double t1, double t2) { return RangePercent(t1, t2, massFrac, i => IsMolType(i, 19)); }
        public double ComputeOlefinsVolPercent(double t1, double t2) { return RangePercent(t1, t2, volFrac, i => IsMolType(i, 19)); }
        /// <summary>
        /// Aromatic hydrocarbons with two or more aromatic rings; other families with aromatic
        /// rings are not counted.
        /// </summary>
        public double ComputeNaphthalWtPercent(double t1, double t2) { return RangePercent(t1, t2, massFrac, i => IsAromaticHC(i) && MolModelSignal.AromaticRings()[i] >= 2); }
        public double ComputeNaphthalVolPercent(double t1, double t2) { return RangePercent(t1, t2, volFrac, i => IsAromaticHC(i) && MolModelSignal.AromaticRings()[i] >= 2); }

        /// <summary>Aromatics by number of aromatic rings (IP 391): mono 1, di 2, tri 3 and more, poly 2 and more.</summary>
        public double ComputeMonoAromByWt(double t1, double t2, bool byWt) { return RangePercent(t1, t2, byWt ? massFrac : volFrac, i => MolModelSignal.AromaticRings()[i] == 1); }
        /// <summary>
        /// These use the aromatic ring count alone, across all families; since Di is exactly 2 and
        /// Tri is 3 or more, Poly equals Di plus Tri.
        /// </summary>
        public double ComputeDiAromByWt(double t1, double t2, bool byWt) { return RangePercent(t1, t2, byWt ? massFrac : volFrac, i => MolModelSignal.AromaticRings()[i] == 2); }
        public double ComputeTriAromByWt(double t1, double t2, bool byWt) { return RangePercent(t1, t2, byWt ? massFrac : volFrac, i => MolModelSignal.AromaticRings()[i] >= 3); }
        /// <summary>
        /// byWt true picks the mass fractions, false the volume fractions.
        /// </summary>
        public double ComputePolyAromByWt(double t1, double t2, bool byWt) { return RangePercent(t1, t2, byWt ? massFrac : volFrac, i => MolModelSignal.AromaticRings()[i] >= 2); }

        /// <summary>Mass percent of the aromatic core (aromatic carbons) of the molecules of a sub class, like ComputeMonoAromCoreByWt.</summary>
        private double AromCoreByWt(double t1, double t2, string subClass)
        {
            // Arrays are fetched once for the filter lambda below.
            string[] sc = MolModelSignal.SubClass();
            int[] ac = MolModelSignal.AromaticCarbonNumber();
            int[] nc = MolModelSignal.NumCarbon();
            // Only the molecule's sub class is upper-cased, so subClass must be passed in upper
            // case; a matching molecule contributes its share of aromatic carbons, e.g. 10 of 16
            // gives 0.625, others contribute 0 while staying in the denominator.
            return 100.0 * RangeAverage(t1, t2, massFrac, i => sc[i].ToUpperInvariant().StartsWith(subClass) ? (double)ac[i] / nc[i] : 0.0);
        }

        /// <summary>
        /// "TA" and "PA" select the sub classes by prefix, so any longer sub class name starting
        /// with them also matches.
        /// </summary>
        public double ComputeTriAromCoreByWt(double t1, double t2) { return AromCoreByWt(t1, t2, "TA"); }
        public double ComputePolyAromCoreByWt(double t1, double t2) { return AromCoreByWt(t1, t2, "PA"); }

        // aromatic hydrocarbons without naphthenic rings, naphthenes, by ring count (x+ means more than x)
        public double ComputeArom1RingByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 1, 1, 0, 0); }
        /// <summary>
        /// Each family and ring split is a mass percent of the whole range, because RingGroupByWt
        /// passes the family through RangePercent rather than as a group filter.
        /// </summary>
        public double ComputeArom2RingByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 2, 2, 0, 0); }
        public double ComputeArom3RingByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 3, 3, 0, 0); }
        public double ComputeArom4RingByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 4, 4, 0, 0); }
        /// <summary>
        /// Aromatic hydrocarbons with five or more aromatic rings and no naphthenic ring.
        /// </summary>
        public double ComputeAromOver4RingByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 5, Many, 0, 0); }
        public double ComputeNaphthenes1RingByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNaphtheneHC, 0, 0, 1, 1); }
        public double ComputeNaphthenes2RingByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNaphtheneHC, 0, 0, 2, 2); }
        public double ComputeNaphthenes3RingByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNaphtheneHC, 0, 0, 3, 3); }
        public double ComputeNaphthenes4RingByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNaphtheneHC, 0, 0, 4, 4); }
        /// <summary>
        /// Naphthenic hydrocarbons with five or more naphthenic rings and no aromatic ring.
        /// </summary>
        public double ComputeNaphthenesOver4RingByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNaphtheneHC, 0, 0, 5, Many); }

        // hydroaromatics: aromatic hydrocarbons with naphthenic rings (xA yN)
        public double ComputeHydroArom1A1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 1, 1, 1, 1); }
        public double ComputeHydroArom1A2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 1, 1, 2, 2); }
        public double ComputeHydroArom1A3NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 1, 1, 3, 3); }
        public double ComputeHydroArom2A2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 2, 2, 2, 2); }
        public double ComputeHydroArom3A1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 3, 3, 1, 1); }
        /// <summary>
        /// Open-ended bounds: one aromatic ring with four or more naphthenic rings.
        /// </summary>
        public double ComputeHydroArom1AOver3NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 1, 1, 4, Many); }
        public double ComputeHydroArom2AOver2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 2, 2, 3, Many); }
        public double ComputeHydroArom3AOver1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 3, 3, 2, Many); }
        /// <summary>
        /// Four or more aromatic rings with at least one naphthenic ring.
        /// </summary>
        public double ComputeHydroAromOver3AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsAromaticHC, 4, Many, 1, Many); }

        // 2A1N: a naphthalene core (10 aromatic carbons) with a naphthenic ring, or a fluorene (two separate benzene rings, 12)
        public double ComputeHydroAromNaphthalene1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, i => IsAromaticHC(i) && MolModelSignal.AromaticCarbonNumber()[i] < 12, 2, 2, 1, 1); }
        /// <summary>
        /// Split by aromatic carbon number: below 12 goes to the naphthalene variant above, 12 or
        /// more here, so the two together cover every 2A1N aromatic hydrocarbon.
        /// </summary>
        public double ComputeHydroAromFluoreneByWt(double t1, double t2) { return RingGroupByWt(t1, t2, i => IsAromaticHC(i) && MolModelSignal.AromaticCarbonNumber()[i] >= 12, 2, 2, 1, 1); }

        // neutral nitrogen molecules by rings (xA yN)
        public double ComputeNeutralNitrogenOnlyByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 0, 0, 0, 0); }
        /// <summary>
        /// Neutral nitrogen molecules are class types 8 to 11; bounds follow the xA yN naming,
        /// inclusive.
        /// </summary>
        public double ComputeNeutralNitrogen1AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 1, 1, 0, 0); }
        public double ComputeNeutralNitrogen2AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 2, 2, 0, 0); }
        public double ComputeNeutralNitrogen3AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 3, 3, 0, 0); }
        public double ComputeNeutralNitrogen1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 0, 0, 1, 1); }
        public double ComputeNeutralNitrogen2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 0, 0, 2, 2); }
        public double ComputeNeutralNitrogen3NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 0, 0, 3, 3); }
        public double ComputeNeutralNitrogen1A1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 1, 1, 1, 1); }
        public double ComputeNeutralNitrogen2A1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 2, 2, 1, 1); }
        public double ComputeNeutralNitrogen1A2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 1, 1, 2, 2); }
        public double ComputeNeutralNitrogen2AOver1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 2, 2, 2, Many); }
        public double ComputeNeutralNitrogen1AOver2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 1, 1, 3, Many); }
        /// <summary>
        /// Four or more aromatic rings with any number of naphthenic rings, 0 included.
        /// </summary>
        public double ComputeNeutralNitrogenOver3AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 4, Many, 0, Many); }
        /// <summary>
        /// No aromatic ring and four or more naphthenic rings.
        /// </summary>
        public double ComputeNeutralNitrogen0AOver3NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsNeutralNitrogen, 0, 0, 4, Many); }

        // basic nitrogen molecules by rings (xA yN)
        public double ComputeBasicNitrogenRingOnlyByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 0, 0, 0, 0); }
        /// <summary>
        /// Basic nitrogen molecules are class types 12 to 15, split with the same ring bounds as
        /// the neutral nitrogen ones.
        /// </summary>
        public double ComputeBasicNitrogenRing1AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 1, 1, 0, 0); }
        public double ComputeBasicNitrogenRing2AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 2, 2, 0, 0); }
        public double ComputeBasicNitrogenRing3AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 3, 3, 0, 0); }
        public double ComputeBasicNitrogenRing1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 0, 0, 1, 1); }
        public double ComputeBasicNitrogenRing2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 0, 0, 2, 2); }
        public double ComputeBasicNitrogenRing3NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 0, 0, 3, 3); }
        public double ComputeBasicNitrogenRing1A1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 1, 1, 1, 1); }
        public double ComputeBasicNitrogenRing2A1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 2, 2, 1, 1); }
        public double ComputeBasicNitrogenRing1A2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 1, 1, 2, 2); }
        public double ComputeBasicNitrogenRing2AOver1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 2, 2, 2, Many); }
        public double ComputeBasicNitrogenRing1AOver2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 1, 1, 3, Many); }
        /// <summary>
        /// Four or more aromatic rings, any naphthenic ring count.
        /// </summary>
        public double ComputeBasicNitrogenRingOver3AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 4, Many, 0, Many); }
        public double ComputeBasicNitrogenRing0AOver3NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsBasicNitrogen, 0, 0, 4, Many); }

        // thiophenes by rings (xA yN)
        public double ComputeThiophenesOnlyByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 0, 0, 0, 0); }
        /// <summary>
        /// Thiophenes use the functional-group test, so these splits can overlap the aromatic and
        /// nitrogen splits above.
        /// </summary>
        public double ComputeThiophenes1AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 1, 1, 0, 0); }
        public double ComputeThiophenes2AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 2, 2, 0, 0); }
        public double ComputeThiophenes3AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 3, 3, 0, 0); }
        public double ComputeThiophenes1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 0, 0, 1, 1); }
        public double ComputeThiophenes2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 0, 0, 2, 2); }
        public double ComputeThiophenes3NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 0, 0, 3, 3); }
        public double ComputeThiophenes1A1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 1, 1, 1, 1); }
        public double ComputeThiophenes2A1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 2, 2, 1, 1); }
        public double ComputeThiophenes1A2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 1, 1, 2, 2); }
        public double ComputeThiophenes2AOver1NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 2, 2, 2, Many); }
        public double ComputeThiophenes1AOver2NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 1, 1, 3, Many); }
        /// <summary>
        /// Four or more aromatic rings, any naphthenic ring count.
        /// </summary>
        public double ComputeThiophenesOver3AByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 4, Many, 0, Many); }
        public double ComputeThiophenes0AOver3NByWt(double t1, double t2) { return RingGroupByWt(t1, t2, IsThiophene, 0, 0, 4, Many); }

        #endregion

        #region Carbon types and averages

        /// <summary>Percent of the carbon atoms of the range counted by carbonCount (mole basis).</summary>
        private double CarbonPercent(double t1, double t2, int[] carbonCount)
        {
            int[] nc = MolModelSignal.NumCarbon();
            // Mole-average carbon count of the range, used as the denominator.
            double all = RangeAverage(t1, t2, moleFrac, i => nc[i]);
            // Both averages share the same weights, so the ratio is total counted carbons over
            // total carbons; e.g. equal moles of molecules with 6 and 10 carbons, 6 and 0 of them
            // aromatic, give 6 / 16 = 37.5 %.
            return all == 0.0 ? 0.0 : 100.0 * RangeAverage(t1, t2, moleFrac, i => carbonCount[i]) / all;
        }

        public double ComputeAromaticCarbon_Ca(double t1, double t2) { return CarbonPercent(t1, t2, MolModelSignal.AromaticCarbonNumber()); }
        public double ComputeNaphthenicCarbon_Cn(double t1, double t2) { return CarbonPercent(t1, t2, MolModelSignal.NaphthenicCarbonNumber()); }
        /// <summary>
        /// The C13 NMR aromatic and naphthenic values use the same carbon counts as the two methods
        /// above, so they return the same numbers.
        /// </summary>
        public double ComputeC13NMRAromaticCarbon_Ca(double t1, double t2) { return CarbonPercent(t1, t2, MolModelSignal.AromaticCarbonNumber()); }
        public double ComputeC13NMRNaphthenicCarbon_Cn(double t1, double t2) { return CarbonPercent(t1, t2, MolModelSignal.NaphthenicCarbonNumber()); }
        public double ComputeC13NMRNParaffinicCarbon_Cnp(double t1, double t2) { return CarbonPercent(t1, t2, MolModelSignal.C13NMRNparaffinCarbonNumber()); }
        public double ComputeC13NMRIsoparaffinicCarbon_Cip(double t1, double t2) { return CarbonPercent(t1, t2, MolModelSignal.C13NMRIsoparaffinCarbonNumber()); }
        /// <summary>
        /// Total paraffinic carbon is the sum of the normal and iso paraffinic percents, each
        /// computed separately.
        /// </summary>
        public double ComputeC13NMRTotalParaffinicCarbon_Ctp(double t1, double t2) { return ComputeC13NMRNParaffinicCarbon_Cnp(t1, t2) + ComputeC13NMRIsoparaffinicCarbon_Cip(t1, t2); }

        /// <summary>
        /// Mole averages over the range; the family variants filter with a group, so they average
        /// over that family's molecules only.
        /// </summary>
        public double ComputeCarbonAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.NumCarbon()[i]); }
        public double ComputeCarbonParaffinAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.NumCarbon()[i], i => IsMolType(i, 0)); }
        public double ComputeCarbonNaphtheneAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.NumCarbon()[i], IsNaphtheneHC); }
        public double ComputeCarbonAromaticAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.NumCarbon()[i], IsAromaticHC); }
        public double ComputeCarbonOlefinAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.NumCarbon()[i], i => IsMolType(i, 19)); }
        /// <summary>
        /// Mole average of the paraffin branch counts over all molecules in the range.
        /// </summary>
        public double ComputeBranchAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.ParaffinBranchCount()[i]); }
        /// <summary>
        /// Mole average of the molecules' double bond equivalents; the variants below restrict it
        /// to one family.
        /// </summary>
        public double ComputeDBEAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.MoleculeDBE()[i]); }
        public double ComputeDBEParaffinAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.MoleculeDBE()[i], i => IsMolType(i, 0)); }
        public double ComputeDBENaphtheneAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.MoleculeDBE()[i], IsNaphtheneHC); }
        public double ComputeDBEAromaticAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.MoleculeDBE()[i], IsAromaticHC); }
        public double ComputeDBEOlefinAverage(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.MoleculeDBE()[i], i => IsMolType(i, 19)); }

        /// <summary>The k1 parameter of the profile's PNA viscosity model (parameters C, k1, k2, k3).</summary>
        public double Computek1PNAViscosityParameter(double t1, double t2) { return molProf.Param()[1]; }

        #endregion

        #region Fuel properties

        // octane and cetane numbers blend linearly by volume (the RON/MON contributions of DumpMCIsomerList)
        public double ComputeRONClear(double t1, double t2) { return RangeAverage(t1, t2, volFrac, i => MolModelSignal.RONClear()[i]); }
        /// <summary>
        /// Volume average of the molecules' clear MON values.
        /// </summary>
        public double ComputeMONClear(double t1, double t2) { return RangeAverage(t1, t2, volFrac, i => MolModelSignal.MONClear()[i]); }
        /// <summary>
        /// Mean of the range's clear RON and MON.
        /// </summary>
        public double ComputeDONClear(double t1, double t2) { return 0.5 * (ComputeRONClear(t1, t2) + ComputeMONClear(t1, t2)); }
        /// <summary>
        /// Volume average of the molecules' cetane numbers.
        /// </summary>
        public double ComputeCetaneNumber(double t1, double t2) { return RangeAverage(t1, t2, volFrac, i => MolModelSignal.CetaneNumber()[i]); }

        /// <summary>
        /// Mass averages of the molecules' heating values and aromaticity factors.
        /// </summary>
        public double ComputeGrossHeatingValue(double t1, double t2) { return RangeAverage(t1, t2, massFrac, i => MolModelSignal.GrossHeatV()[i]); }
        public double ComputeNetHeatingValue(double t1, double t2) { return RangeAverage(t1, t2, massFrac, i => MolModelSignal.NetHeatV()[i]); }
        public double ComputeAromaticityFactor(double t1, double t2) { return RangeAverage(t1, t2, massFrac, i => MolModelSignal.AromaticityFactor()[i]); }

        /// <summary>True vapour pressure at 100 F: Raoult's law over the molecules' vapour pressures at 100 F.</summary>
        public double ComputeTrueVP(double t1, double t2) { return RangeAverage(t1, t2, moleFrac, i => MolModelSignal.Vp100F()[i]); }

        /// <summary>Reid vapour pressure, taken as the bubble pressure at 100 F of the range.</summary>
        public double ComputeReidVP(double t1, double t2) { return ComputeTrueVP(t1, t2); }

        private double API(double t1, double t2)
        {
            // API gravity: 141.5 over the specific gravity minus 131.5, with specific gravity
            // being the range's standard density over NBS_RO60.
            return 141.5 / (ComputeStdDen(t1, t2) / PropCalculatorWrapper.NBS_RO60) - 131.5;
        }

        /// <summary>Aniline point (C), the correlation of PopulateAnilinePoint over the range's mass average boiling point and gravity.</summary>
        public double ComputeAnilinePoint(double t1, double t2)
        {
            // Mass-average boiling point in kelvin times 1.8 gives degrees Rankine.
            double tbR = RangeAverage(t1, t2, massFrac, i => tbK[i]) * 1.8;
            double anilinePoint = 0.4 * API(t1, t2) + 0.317 * tbR - 298;
            // The correlation result is converted from F to C and shifted by 15.
            return (anilinePoint - 32) / 1.8 + 15;
        }

        /// <summary>Aniline point (F) times API gravity.</summary>
        public double ComputeAnilineGravityProduct(double t1, double t2) { return (ComputeAnilinePoint(t1, t2) * 1.8 + 32) * API(t1, t2); }

        /// <summary>Diesel index: aniline point (F) times API gravity over 100.</summary>
        public double ComputeDieselIndex(double t1, double t2) { return ComputeAnilineGravityProduct(t1, t2) / 100.0; }

        /// <summary>Watson (UOP) K: cube root of the mass average boiling point (R) over the specific gravity.</summary>
        public double ComputeUopK(double t1, double t2)
        {
            // Specific gravity relative to NBS_RO60; zero returns 0 to avoid division by zero.
            double sg = ComputeStdDen(t1, t2) / PropCalculatorWrapper.NBS_RO60;
            // Example: mean boiling point 600 K is 1080 R, cube root about 10.26, over SG 0.85
            // gives about 12.07.
            return sg == 0.0 ? 0.0 : Math.Pow(RangeAverage(t1, t2, massFrac, i => tbK[i]) * 1.8, 1.0 / 3.0) / sg;
        }

        /// <summary>Bureau of Mines correlation index: 48640 / VABP (K) + 473.7 SG - 456.8.</summary>
        public double ComputeBureauMinesCorrelationIndex(double t1, double t2)
        {
            // Volume-average boiling point in kelvin; an empty range gives 0, which returns 0.
            double vabp = RangeAverage(t1, t2, volFrac, i => tbK[i]);
            // Example: VABP 500 K and SG 0.85 give 97.28 + 402.65 - 456.8, about 43.13.
            return vabp == 0.0 ? 0.0 : 48640.0 / vabp + 473.7 * ComputeStdDen(t1, t2) / PropCalculatorWrapper.NBS_RO60 - 456.8;
        }

        /// <summary>
        /// Refractive index at tc (C): Riazi-Daubert refractivity I of each molecule at 20 C, blended by volume,
        /// carried to tc by the density (I / density is constant, Lorentz-Lorenz); n = sqrt((1 + 2I) / (1 - I)).
        /// </summary>
        public double ComputeRefracIdx(double t1, double t2, double tc)
        {
            // Standard densities are read once for the per-molecule lambda.
            double[] den = MolModelSignal.StdDen();
            double i20 = RangeAverage(t1, t2, volFrac, i =>
            {
                double sg = den[i] / PropCalculatorWrapper.NBS_RO60;
                return 0.02266 * Math.Exp(3.905e-4 * tbK[i] + 2.468 * sg - 5.704e-4 * tbK[i] * sg) * Math.Pow(tbK[i], 0.0572) * Math.Pow(sg, -0.720);
            });
            // Density at 20 C is the reference the refractivity is scaled from.
            double d20 = ComputeDen(t1, t2, 20.0);
            double ri = d20 == 0.0 ? i20 : i20 * ComputeDen(t1, t2, tc) / d20;
            // Lorentz-Lorenz inversion from refractivity to refractive index; e.g. I = 0.3 gives
            // sqrt(1.6 / 0.7), about 1.51.
            return Math.Sqrt((1 + 2 * ri) / (1 - ri));
        }

        #endregion

        #region Boiling points and compositions

        /// <summary>Boiling point (C) at which the cumulative mass fraction of the assay reaches yield (0-1).</summary>
        public double ComputeBpt(double yield)
        {
            // Walks the whole assay in index order without range or sloppy factors, accumulating
            // mass fractions.
            double cum = 0.0;
            for (int i = 0; i < nPure; i++)
            {
                double next = cum + massFrac[i];
                // Molecules with zero mass fraction never end the walk, since their step would
                // divide by zero.
                if (next >= yield && massFrac[i] > 0)
                {
                    // For the first molecule there is no previous point, so it returns that
                    // molecule's own boiling point.
                    double tPrev = i > 0 ? tbK[i - 1] : tbK[i];
                    // Linear interpolation between the previous molecule's boiling point and this
                    // one's; example: fractions 0.2, 0.3, boiling points 300, 350 K and yield 0.35
                    // give 300 + 50 × 0.15 / 0.3 = 325 K, returned as 51.85 C.
                    return tPrev + (tbK[i] - tPrev) * (yield - cum) / massFrac[i] - 273.15;
                }
                cum = next;
            }
            // A yield beyond the accumulated total returns the last molecule's boiling point.
            return tbK[nPure - 1] - 273.15;
        }

        /// <summary>Distillation of the range: temperature (C) at which percent of it (basis "Mass" or "Vol") has boiled.</summary>
        public double ComputeDistillationTemp(double t1, double t2, string basis, double percent)
        {
            // Same range setup as RangeAverage: index span and sloppy factors.
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            double[] frac = BasisFrac(basis);
            double total = 0.0;
            for (int i = s.c1; i <= s.c2; i++)
                total += s.sFactor[i] * frac[i];
            // An empty range returns FEMPTY, the no-data marker, instead of a temperature.
            if (total == 0.0)
                return MolModelSignal.FEMPTY;
            // Percent of the range turned into an absolute amount on the same weights.
            double target = percent / 100.0 * total, cum = 0.0;
            for (int i = s.c1; i <= s.c2; i++)
            {
                double w = s.sFactor[i] * frac[i];
                // Example: weights 1, 1, 2 and 50 % give target 2; the second molecule reaches it
                // exactly, so the result is that molecule's boiling point.
                if (w > 0 && cum + w >= target)
                {
                    // Interpolation starts from the previous molecule's boiling point, or from
                    // this molecule's own at the start of the range.
                    double tPrev = i > s.c1 ? tbK[i - 1] : tbK[i];
                    return tPrev + (tbK[i] - tPrev) * (target - cum) / w - 273.15;
                }
                cum += w;
            }
            // Rounding that leaves the target unreached returns the last boiling point of the
            // range.
            return tbK[s.c2] - 273.15;
        }

        /// <summary>Distillation of the range: percent of it (basis "Mass" or "Vol") boiled at tc (C).</summary>
        public double ComputeDistillationPercent(double t1, double t2, string basis, double tc)
        {
            // Each molecule counts whole if its boiling point in C is at or below tc, with no
            // interpolation within a molecule.
            return RangePercent(t1, t2, BasisFrac(basis), i => tbK[i] - 273.15 <= tc);
        }

        /// <summary>Percent (basis "Mass", "Vol" or "Mol") of the range made of the molecule the component maps to.</summary>
        public double ComputeComponentCompositionFromGC(double t1, double t2, string basis, string mcCompMappingID)
        {
            string[] comp = MolModelSignal.Comp();
            // Exact, case-sensitive match of the molecule's component ID with the mapping ID.
            return RangePercent(t1, t2, BasisFrac(basis), i => comp[i] == mcCompMappingID);
        }

        /// <summary>
        /// Percent (basis "Mass", "Vol" or "Mol") of the range made of the molecules of a lump GC component: those of its
        /// class, carbon number, branch type and special class (0 or none means any), as the lump GC input maps them.
        /// </summary>
        public double ComputeLumpCompositionFromGC(double t1, double t2, string basis, IAfamComponent comp)
        {
            // No class mapping gives -1, which the filter below treats as any class.
            int searchClass = comp.MCClassMapping == null ? -1 : MolModelSignal.FindClass(comp.MCClassMapping);
            // Default branch bounds 0..99 admit any branch count.
            int low = 0, high = 99;
            string branchType = comp.MCBranchType;
            if (branchType != null)
            {
                // Worked bounds: "None" gives 0..0, "Single" 1..1, "Multiple" 2..99, "None,Single"
                // 0..1, "Single,Multiple" 1..99; a string with none of the words keeps 0..99.
                low = branchType.Contains("None") ? 0 : branchType.Contains("Single") ? 1 : branchType.Contains("Multiple") ? 2 : 0;
                high = branchType.Contains("Multiple") ? 99 : branchType.Contains("Single") ? 1 : branchType.Contains("None") ? 0 : 99;
            }
            // Only the component's special class is upper-cased; the molecule's value is compared
            // as stored.
            string special = comp.MCSpecialClassType == null ? null : comp.MCSpecialClassType.ToUpperInvariant();
            int[] molType = MolModelSignal.MolType();
            int[] nc = MolModelSignal.NumCarbon();
            int[] branches = MolModelSignal.ParaffinBranchCount();
            string[] specialType = MolModelSignal.SpecialClassType();
            // All four conditions must hold; MCCarbonNumber 0 means any carbon count.
            return RangePercent(t1, t2, BasisFrac(basis), i =>
                (special == null || specialType[i] == special) &&
                (searchClass == -1 || molType[i] == searchClass) &&
                (comp.MCCarbonNumber == 0 || nc[i] == comp.MCCarbonNumber) &&
                branches[i] >= low && branches[i] <= high);
        }

        #endregion
    }
}
