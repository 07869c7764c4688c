/*
 * Blends per-cut property values from several input assays into one blend assay, writing one
 * result for every micro-cut of that blend. Each public method is one mixing rule: it walks
 * `BlendAssay.MicroCuts.Cuts.Cuts` in order, uses that enumeration position as the column index
 * into the caller's jagged arrays (row = input assay, column = cut), and stores the result in the
 * value slot that `MicroCuts.CreateAt` returns for the cut and property instance. Most rules
 * weight each assay by its cut percent times its assay fraction. The index rules send each value
 * through a `PropCalculatorWrapper` index function, average the indices, and convert the average
 * back. A missing value is marked with `FEMPTY` on the way in and on the way out.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Holds only static mixing rules and no instance state, so rules can be called in any order
    /// and independently of each other. Every rule returns 0 whether or not it finishes. An
    /// exception is caught and shown in a message box. Any cuts written before the exception keep
    /// their values, and the remaining cuts are not written.
    /// </summary>
    internal class AfamBlendMixingRules
    {
        /// <summary>
        /// Sentinel meaning "no value". Inputs equal to it are skipped or make a cut invalid.
        /// Outputs are set to it when no weighted average can be formed. Comparisons against it are
        /// exact `double` equality, so only this exact value counts as empty.
        /// </summary>
        public const double FEMPTY = -32767.0;

        /// <summary>
        /// Mass yield of each blend cut: the sum over input assays of the cut's mass percent times
        /// that assay's mass fraction. For example, fractions 0.5 and 0.5 with percents 10 and 30
        /// give 5 + 15 = 20. `massPercent` needs at least `Assaymassfraction.Count` rows, and each
        /// row needs at least as many columns as the blend has cuts.
        /// </summary>
        public static int CutYieldByWtMixingRule(double[][] massPercent, double[][] propValues,
                                                 List<double> Assaymassfraction,
                                                 bool bywt,
                                                 IAfamPropertyInstance vp,
                                                 IAfamAssay BlendAssay)
        {
            // Column counter kept in step with the foreach over the blend's cuts. It is the only
            // link between a cut description and its position in the jagged arrays.
            int cutindex = 0;
            try
            {
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    IAfamPropertyValue pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    for (int ai = 0; ai < Assaymassfraction.Count; ai++)
                    {
                        // No empty-value check here, so every assay contributes to the sum,
                        // including one whose percent holds the `FEMPTY` sentinel.
                        ssum += massPercent[ai][cutindex] * Assaymassfraction[ai];
                    }
                    // A zero or negative total becomes a yield of 0, so a blend cut never shows a
                    // negative yield.
                    if (ssum <= 0.0)
                        pvalue.ValueSI = 0.0;
                    else
                        pvalue.ValueSI = ssum;
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                // Only the message is shown and the method goes on to return 0. Callers cannot
                // tell failure from success by the return value.
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Molecular weight of each blend cut as a mass-weighted harmonic mean: total mass divided
        /// by total moles (mass / MW). For example, fractions 0.6 and 0.4, percents 10 and 20, and
        /// MW 100 and 200 give a mass of 6 + 8 = 14 and moles of 0.06 + 0.04 = 0.10, so the result
        /// is 140.
        /// </summary>
        public static int MoleWeightMixingRule(double[][] massPercent, double[][] propValues,
                                               List<double> Assaymassfraction,
                                               bool bywt,
                                               IAfamPropertyInstance vp,
                                               IAfamAssay BlendAssay)
        {
            int cutindex = 0;
            try
            {
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    double psum = 0;
                    IAfamPropertyValue pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    for (int ai = 0; ai < Assaymassfraction.Count; ai++)
                    {
                        // Assays with no value for this cut add nothing to the mass, the moles or
                        // the plain sum. This keeps the sentinel out of the division.
                        if (propValues[ai][cutindex] == FEMPTY)
                            continue;
                        avgssum += massPercent[ai][cutindex] * Assaymassfraction[ai];
                        // Divides by the property value itself. A property value of 0 here makes
                        // the term infinite rather than being skipped.
                        ssum += massPercent[ai][cutindex] * Assaymassfraction[ai] / propValues[ai][cutindex];
                        psum += propValues[ai][cutindex];
                    }
                    // When no moles were accumulated, falls back to a plain mean of the property
                    // values. The divisor is the full assay count, including any assays skipped as
                    // empty. For example, values 100 and `FEMPTY` give 100 / 2 = 50.
                    if (ssum <= 0.0)
                        pvalue.ValueSI = psum / Assaymassfraction.Count;
                    else
                        pvalue.ValueSI = avgssum / ssum;
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Standard liquid density blended with the same mass-over-(mass/property) harmonic mean as
        /// `MoleWeightMixingRule`. Mass divided by mass per density gives the volume-consistent
        /// density. Example: 10 g at 800 and 10 g at 1000 give 20 / (0.0125 + 0.01) ≈ 888.9.
        /// </summary>
        public static int StdLiqDenMixingRule(double[][] massPercent, double[][] propValues,
                                              List<double> Assaymassfraction,
                                              bool bywt,
                                              IAfamPropertyInstance vp,
                                              IAfamAssay BlendAssay)
        {
            int cutindex = 0;
            try
            {
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    double psum = 0;
                    IAfamPropertyValue pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    for (int ai = 0; ai < Assaymassfraction.Count; ai++)
                    {
                        if (propValues[ai][cutindex] == FEMPTY)
                            continue;
                        avgssum += massPercent[ai][cutindex] * Assaymassfraction[ai];
                        ssum += massPercent[ai][cutindex] * Assaymassfraction[ai] / propValues[ai][cutindex];
                        psum += propValues[ai][cutindex];
                    }
                    if (ssum <= 0.0)
                        pvalue.ValueSI = psum / Assaymassfraction.Count;
                    else
                        pvalue.ValueSI = avgssum / ssum;
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Volume yield of each blend cut as a percent of the total blend volume. The cut mass `wt`
        /// divided by its liquid density gives the cut volume, which is then divided by
        /// `totalVolume`. For example, wt 20 and density 800 give a volume of 0.025, and with a
        /// total of 0.5 the yield is 0.05 × 100 = 5. `wt` and `liqden` are indexed by cut position
        /// only, not per assay.
        /// </summary>
        public static int CutYieldByVolMixingRule(double[] wt, double[] liqden,
                                                  double totalVolume,
                                                  IAfamPropertyInstance vp,
                                                  IAfamAssay BlendAssay)
        {
            int cutindex = 0;
            try
            {
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    // Computed before the density and total-volume checks. The checks below decide
                    // whether this quotient is used or replaced by 0.
                    double vssum = wt[cutindex] / liqden[cutindex];
                    double vssumfraction = vssum / totalVolume;
                    IAfamPropertyValue pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    // A non-positive density or total volume gives a yield of 0 instead of a
                    // negative or infinite percent.
                    if (liqden[cutindex] <= 0.0 || totalVolume <= 0.0)
                        pvalue.ValueSI = 0.0;
                    else
                        pvalue.ValueSI = vssumfraction * 100;
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Mass-weighted average of a property for each blend cut: sum(percent × fraction × value)
        /// / sum(percent × fraction) over the assays that have a value. For example, weights 6 and
        /// 8 with values 300 and 400 give (1800 + 3200) / 14 ≈ 357.14.
        /// </summary>
        public static int MassBlendMixingRule(double[][] massPercent, double[][] propValues,
                                              List<double> Assaymassfraction,
                                              bool bywt,
                                              IAfamPropertyInstance vp,
                                              IAfamAssay BlendAssay)
        {
            int cutindex = 0;
            try
            {
                bool istemp = false;
                // Decided once per call rather than per cut. `Units` being non-null guards the
                // dimension lookup, and only the exact dimension name "Temperature" switches on
                // the Kelvin-to-Celsius offset applied to the result.
                if (vp.Property.Units != null && vp.Property.UnitDimensionName.CompareTo("Temperature") == 0)
                    istemp = true;
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    IAfamPropertyValue pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    for (int ai = 0; ai < Assaymassfraction.Count; ai++)
                    {
                        if (propValues[ai][cutindex] == FEMPTY)
                            continue;
                        // Both sums skip the same empty entries, so the average is taken only over
                        // assays that contributed a value.
                        ssum += massPercent[ai][cutindex] * Assaymassfraction[ai] * propValues[ai][cutindex];
                        avgssum += massPercent[ai][cutindex] * Assaymassfraction[ai];
                    }
                    // If no assay contributed positive weight, for example because all values are
                    // empty or all percents are 0, the cut is stored as `FEMPTY` rather than
                    // dividing by zero.
                    if (avgssum <= 0.0)
                        pvalue.ValueSI = FEMPTY;
                    else {
                        // Inputs are averaged as they arrive and 273.15 is subtracted only from
                        // the average, so a temperature result of 350 becomes 76.85.
                        if (istemp)
                            pvalue.ValueSI = ssum / avgssum - 273.15;
                        else
                            pvalue.ValueSI = ssum / avgssum;
                    }
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Same weighted average as `MassBlendMixingRule`, but the weights are each assay's volume
        /// percent for the cut times its volume fraction. The same temperature offset and the same
        /// `FEMPTY` result apply when there is no positive weight.
        /// </summary>
        public static int VolumeBlendMixingRule(double[][] volmPercent, double[][] propValues,
                                                List<double> Assayvolfraction,
                                                bool bywt,
                                                IAfamPropertyInstance vp,
                                                IAfamAssay BlendAssay)
        {
            int cutindex = 0;
            try
            {
                bool istemp = false;
                if (vp.Property.Units != null && vp.Property.UnitDimensionName.CompareTo("Temperature") == 0)
                    istemp = true;
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    IAfamPropertyValue pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    for (int ai = 0; ai < Assayvolfraction.Count; ai++)
                    {
                        if (propValues[ai][cutindex] == FEMPTY)
                            continue;
                        // The loop bound is `Assayvolfraction.Count`, so `volmPercent` and
                        // `propValues` need at least that many rows.
                        ssum += volmPercent[ai][cutindex] * Assayvolfraction[ai] * propValues[ai][cutindex];
                        avgssum += volmPercent[ai][cutindex] * Assayvolfraction[ai];
                    }
                    if (avgssum <= 0.0)
                        pvalue.ValueSI = FEMPTY;
                    else
                    {
                        if (istemp)
                            pvalue.ValueSI = ssum / avgssum - 273.15;
                        else
                            pvalue.ValueSI = ssum / avgssum;
                    }
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Same weighted average as the mass and volume rules, with mole percent times mole
        /// fraction as the weight. A cut with no positive mole weight is stored as `FEMPTY`.
        /// </summary>
        public static int MoleBlendMixingRule(double[][] molePercent, double[][] propValues,
                                               List<double> Assaymolfraction,
                                               bool bywt,
                                               IAfamPropertyInstance vp,
                                               IAfamAssay BlendAssay)
        {
            int cutindex = 0;
            try
            {
                bool istemp = false;
                if (vp.Property.Units != null && vp.Property.UnitDimensionName.CompareTo("Temperature") == 0)
                    istemp = true;
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    IAfamPropertyValue pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    for (int ai = 0; ai < Assaymolfraction.Count; ai++)
                    {
                        if (propValues[ai][cutindex] == FEMPTY)
                            continue;
                        ssum += molePercent[ai][cutindex] * Assaymolfraction[ai] * propValues[ai][cutindex];
                        avgssum += molePercent[ai][cutindex] * Assaymolfraction[ai];
                    }
                    // A cut where every assay is empty or has zero mole percent gets `FEMPTY`,
                    // which later rules treat as a missing value.
                    if (avgssum <= 0.0)
                        pvalue.ValueSI = FEMPTY;
                    else
                    {
                        if (istemp)
                            pvalue.ValueSI = ssum / avgssum - 273.15;
                        else
                            pvalue.ValueSI = ssum / avgssum;
                    }
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        // For Special Gasoline Blending(RON & MON)
        /// <summary>
        /// Special RON & MON Mixing Rule
        /// </summary>
        unsafe public static int RONMONMixingRule(List<IAfamAssay> AssayInputs, string name, double[][] propValues,
                                                  List<double> Assayvolfraction,
                                                  IAfamPropertyInstance vp,
                                                  IAfamAssay BlendAssay)
        {
            // Octane number of each blend cut from a calculator routine that takes both RON and
            // MON together with olefin and aromatic content. The property being blended comes from
            // `propValues`, and its partner octane and the two composition values are read from
            // each input assay's own micro-cuts. `AssayInputs` must list the assays in the same
            // order as the rows of `propValues` and `Assayvolfraction`, and must not hold more
            // assays than `Assayvolfraction.Count`, because that count sizes the arrays.
            try
            {
                PropCalculatorWrapper pcw = new PropCalculatorWrapper();
                int iAssay = Assayvolfraction.Count;
                int i = 0;
                double CalRON, CalMON;
                // Working arrays are allocated once and refilled for every cut, with one slot per
                // input assay.
                double[] RON = new double[iAssay];
                double[] MON = new double[iAssay];
                double[] Ole = new double[iAssay];
                double[] Aro = new double[iAssay];
                double[] VolFractions = new double[iAssay];
                // Copy actual Volume Fractions passed in
                for (int iii = 0; iii < iAssay; iii++) VolFractions[iii] = Assayvolfraction[iii];
                int CIndex = 0;// index of cut in microcuts
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    {
                        // Restarts the assay position for this cut so it matches the row index
                        // into `propValues` and the array slots.
                        i = 0;
                        // Get the fractions for MicroCuts of each input assay
                        foreach (IAfamAssay ia in AssayInputs)
                        {
                            // Cleared for every cut, so a partner octane, olefin or aromatic value
                            // that is missing or empty in an assay goes to the calculator as 0
                            // rather than as the previous cut's value.
                            RON[i] = 0; MON[i] = 0; Ole[i] = 0; Aro[i] = 0;
                            // The four names are compared exactly and at most one matches. For a
                            // MON property the given values fill `MON` and the assay's RON for the
                            // same name family fills `RON`. The RON branches do the reverse. Only
                            // the first property instance found for the partner name is used, and
                            // an instance whose value type is Empty leaves 0.
                            if (name.CompareTo("MONClear") == 0)
                            {
                                IEnumerable<IAfamPropertyInstance> a = ia.MicroCuts.Properties.PropertyInstancesForProperty("RONClear");
                                if (a.Any())
                                {
                                    if (ia.MicroCuts[cd, a.First()].VType != AfamValueType.Empty)
                                        RON[i] = ia.MicroCuts[cd, a.First()].ValueSI;
                                }
                                MON[i] = propValues[i][CIndex];
                            }
                            if (name.CompareTo("RONClear") == 0)
                            {
                                IEnumerable<IAfamPropertyInstance> a = ia.MicroCuts.Properties.PropertyInstancesForProperty("MONClear");
                                if (a.Any())
                                {
                                    if (ia.MicroCuts[cd, a.First()].VType != AfamValueType.Empty)
                                        MON[i] = ia.MicroCuts[cd, a.First()].ValueSI;
                                }
                                RON[i] = propValues[i][CIndex];
                            }
                            if (name.CompareTo("RONLeaded") == 0)
                            {
                                IEnumerable<IAfamPropertyInstance> a = ia.MicroCuts.Properties.PropertyInstancesForProperty("MONLeaded");
                                if (a.Any())
                                {
                                    if (ia.MicroCuts[cd, a.First()].VType != AfamValueType.Empty)
                                        MON[i] = ia.MicroCuts[cd, a.First()].ValueSI;
                                }
                                RON[i] = propValues[i][CIndex];
                            }
                            if (name.CompareTo("MONLeaded") == 0)
                            {
                                IEnumerable<IAfamPropertyInstance> a = ia.MicroCuts.Properties.PropertyInstancesForProperty("RONLeaded");
                                if (a.Any())
                                {
                                    if (ia.MicroCuts[cd, a.First()].VType != AfamValueType.Empty)
                                        RON[i] = ia.MicroCuts[cd, a.First()].ValueSI;
                                }
                                MON[i] = propValues[i][CIndex];
                            }
                            {
                                // Olefin and aromatic volume contents are gathered for every
                                // property name, in the same way: first instance, skipped when
                                // Empty.
                                IEnumerable<IAfamPropertyInstance> a = ia.MicroCuts.Properties.PropertyInstancesForProperty("OlefinsByVol");
                                if (a.Any())
                                {
                                    if (ia.MicroCuts[cd, a.First()].VType != AfamValueType.Empty)
                                        Ole[i] = ia.MicroCuts[cd, a.First()].ValueSI;
                                }
                            }
                            {
                                IEnumerable<IAfamPropertyInstance> a = ia.MicroCuts.Properties.PropertyInstancesForProperty("AromByVol");
                                if (a.Any())
                                {
                                    if (ia.MicroCuts[cd, a.First()].VType != AfamValueType.Empty)
                                        Aro[i] = ia.MicroCuts[cd, a.First()].ValueSI;
                                }
                            }
                            i++;
                        }
                        // After having all cut information for the above cut
                        // Do RON & MON calculation
                        pcw.PC_Healy_RONMON(VolFractions, iAssay, RON, MON, Ole, Aro, &CalRON, &CalMON);
                        // The calculator returns both octanes through pointers, which is why the
                        // method is `unsafe`. Which one is stored depends only on the property
                        // name. A name containing neither "RON" nor "MON" leaves the created value
                        // unset.
                        IAfamPropertyValue pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                        if (name.Contains("RON"))
                            pvalue.ValueSI = CalRON;
                        else if (name.Contains("MON"))
                            pvalue.ValueSI = CalMON;
                        CIndex++;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        // For Special Indexing Stuff
        /// <summary>
        /// Aniline Point Volume Blending Rule
        /// </summary>
        public static int AnilinePointIndex(double[][] volmPercent, double[][] propValues,
                                                   List<double> Assayvolfraction,
                                                   IAfamPropertyInstance vp,
                                                   IAfamAssay BlendAssay)
        {
            try
            {
                // Blends aniline point through an index: each input is converted with
                // `PC_AnilinePointIndex1`, the indices are volume-weighted and averaged, and the
                // average is turned back with `PC_AnilinePointFromIndex1Mix`. 273.15 is then
                // subtracted, so the stored result is in Celsius while the inputs are passed in as
                // given.
                PropCalculatorWrapper pcw = new PropCalculatorWrapper();
                int num = Assayvolfraction.Count;
                double[] dblTmp = new double[num];
                int cutindex = 0;
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    double xyz = 0, abc = 0;
                    IAfamPropertyValue pvalue;
                    for (int i = 0; i < num; i++)
                    {
                        // Empty inputs are skipped, as in the plain blending rules, so an assay
                        // without a value just drops out of the average instead of voiding the
                        // cut.
                        if (propValues[i][cutindex] == FEMPTY)
                            continue;
                        // `dblTmp` is shared across cuts. A skipped slot may still hold an earlier
                        // cut's index, but it is not read in this iteration.
                        dblTmp[i] = pcw.PC_AnilinePointIndex1(propValues[i][cutindex]);
                        ssum += volmPercent[i][cutindex] * Assayvolfraction[i] * dblTmp[i];
                        avgssum += volmPercent[i][cutindex] * Assayvolfraction[i];
                    }
                    // No positive weight leaves `abc` as the sentinel. The check below then
                    // carries `FEMPTY` through without calling the inverse function.
                    if (avgssum <= 0.0)
                        abc = FEMPTY;
                    else
                        abc = ssum / avgssum;
                    // The 273.15 offset is applied only when a real index was averaged, so the
                    // stored empty marker stays exactly `FEMPTY`.
                    if (abc == FEMPTY) xyz = FEMPTY;
                    else xyz = pcw.PC_AnilinePointFromIndex1Mix(abc) - 273.15;
                    pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    pvalue.ValueSI = xyz;
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Blends freeze point through one of two index correlations chosen by `Method`
        /// ("FreezePointIndex" or "FreezePointIndex2"). Unlike the aniline and flash rules, a
        /// single empty input voids the whole cut. Inputs are shifted from Kelvin to Celsius before
        /// indexing. The back-converted result is stored as the inverse function returns it, with
        /// no further offset.
        /// </summary>
        public static int FreezePointIndex(double[][] volmPercent, double[][] propValues,
                                                  List<double> Assayvolfraction,
                                                  IAfamPropertyInstance vp,
                                                  IAfamAssay BlendAssay, String Method)
        {
            try
            {
                PropCalculatorWrapper pcw = new PropCalculatorWrapper();
                int num = Assayvolfraction.Count;
                double[] dblTmp = new double[num];
                int cutindex = 0;
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    double xyz = 0, abc = 0;
                    // Cleared by the first empty input or by an unrecognized `Method`. Either one
                    // breaks out of the assay loop and leaves the cut as `FEMPTY`.
                    bool isvalid = true;
                    IAfamPropertyValue pvalue;
                    for (int i = 0; i < num; i++)
                    {
                        if (propValues[i][cutindex] == FEMPTY)
                        {
                            isvalid = false;
                            break;
                        }
                        double dblTmp2 = propValues[i][cutindex] - 273.15; //convert K to C representation
                        // `Method` is checked inside the assay loop. An unknown name fails on the
                        // first assay with a value, before anything is accumulated.
                        if (Method.CompareTo("FreezePointIndex") == 0)
                        {
                            dblTmp[i] = pcw.PC_FreezePointIndex1(dblTmp2);
                        }
                        else if (Method.CompareTo("FreezePointIndex2") == 0)
                        {
                            dblTmp[i] = pcw.PC_FreezePointIndex2(dblTmp2);
                        }
                        else
                        {
                            isvalid = false;
                            break;
                        }
                        ssum += volmPercent[i][cutindex] * Assayvolfraction[i] * dblTmp[i];
                        avgssum += volmPercent[i][cutindex] * Assayvolfraction[i];
                    }
                    // The result defaults to the sentinel, so every path that does not reach an
                    // inverse function stores `FEMPTY`.
                    xyz = FEMPTY;
                    if (isvalid)
                    {
                        if (avgssum <= 0.0)
                            abc = FEMPTY;
                        else
                            abc = ssum / avgssum;
                        // With no input assays the loop never runs: `isvalid` stays true but
                        // `avgssum` is 0, so this check keeps the result at `FEMPTY`.
                        if (!abc.Equals(FEMPTY))
                        {
                            if (Method.CompareTo("FreezePointIndex") == 0)
                            {
                                xyz = pcw.PC_FreezePointFromIndex1Mix(abc);
                            }
                            else if (Method.CompareTo("FreezePointIndex2") == 0)
                            {
                                xyz = pcw.PC_FreezePointFromIndex2Mix(abc);
                            }
                        }
                    }
                    pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    pvalue.ValueSI = xyz;
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Blends pour point through one of three index correlations chosen by `Method`
        /// ("PourPointIndex", "PourPointIndex2" or "PourPointIndex3"). Inputs are passed to the
        /// index functions unconverted, and the back-converted result has 273.15 subtracted. Any
        /// rejected input or an unknown method stores `FEMPTY` for the cut.
        /// </summary>
        public static int PourPointIndex(double[][] volmPercent, double[][] propValues,
                                                  List<double> Assayvolfraction,
                                                  IAfamPropertyInstance vp,
                                                  IAfamAssay BlendAssay, String Method)
        {
            try
            {
                PropCalculatorWrapper pcw = new PropCalculatorWrapper();
                int num = Assayvolfraction.Count;
                double[] dblTmp = new double[num];
                int cutindex = 0;
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    double xyz = 0, abc = 0;
                    bool isvalid = true;
                    IAfamPropertyValue pvalue;
                    for (int i = 0; i < num; i++)
                    {
                        // Stricter than the other index rules: besides the sentinel, a value that
                        // is zero, negative or NaN also voids the whole cut rather than reaching
                        // the index function.
                        if (propValues[i][cutindex] == FEMPTY || propValues[i][cutindex] <= 0 || double.IsNaN(propValues[i][cutindex]))
                        {
                            isvalid = false;
                            break;
                        }
                        // The same method name selects both the forward index function here and
                        // its matching inverse below, so the two stay paired: Index1 with
                        // FromIndex1Mix, and so on.
                        if (Method.CompareTo("PourPointIndex") == 0)
                        {
                            dblTmp[i] = pcw.PC_PourPointIndex1(propValues[i][cutindex]);
                        }
                        else if (Method.CompareTo("PourPointIndex2") == 0)
                        {
                            dblTmp[i] = pcw.PC_PourPointIndex2(propValues[i][cutindex]);
                        }
                        else if(Method.CompareTo("PourPointIndex3") == 0)
                        {
                            dblTmp[i] = pcw.PC_PourPointIndex3(propValues[i][cutindex]);
                        } 
                        else
                        {
                            isvalid = false;
                            break;
                        }
                        ssum += volmPercent[i][cutindex] * Assayvolfraction[i] * dblTmp[i];
                        avgssum += volmPercent[i][cutindex] * Assayvolfraction[i];
                    }
                    // Three outcomes are possible. With valid inputs and positive weight the
                    // inverse result is offset to Celsius. With no weight the cut gets `FEMPTY`.
                    // With a rejected input or method it also gets `FEMPTY`.
                    if (isvalid)
                    {
                        if (avgssum <= 0.0)
                            abc = FEMPTY;
                        else
                            abc = ssum / avgssum;
                        if (!abc.Equals(FEMPTY))
                        {
                            if (Method.CompareTo("PourPointIndex") == 0)
                            {
                                xyz = pcw.PC_PourPointFromIndex1Mix(abc);
                            }
                            else if (Method.CompareTo("PourPointIndex2") == 0)
                            {
                                xyz = pcw.PC_PourPointFromIndex2Mix(abc);
                            }
                            else if (Method.CompareTo("PourPointIndex3") == 0)
                            {
                                xyz = pcw.PC_PourPointFromIndex3Mix(abc);
                            }

                            // An inverse result equal to the sentinel is stored unchanged, so
                            // `FEMPTY` is never shifted by 273.15.
                            if (!xyz.Equals(FEMPTY))
                            {
                                xyz = xyz - 273.15; //convert K to C representation
                            }
                        }
                        else
                        {
                            xyz = FEMPTY;
                        }
                    }
                    else
                    {
                        xyz = FEMPTY;
                    }
                    pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    pvalue.ValueSI = xyz;
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Blends cloud point through an index correlation chosen by `Method`. "CloudPointIndex"
        /// uses the Index1 pair and "CloudPointIndex2" uses the `PC_CloudPointIndex3` /
        /// `PC_CloudPointFromIndex3Mix` pair. Empty inputs void the cut. Nonempty inputs go to the
        /// index function unconverted, and a non-empty result has 273.15 subtracted.
        /// </summary>
        public static int CloudPointIndex(double[][] volmPercent, double[][] propValues,
                                                  List<double> Assayvolfraction,
                                                  IAfamPropertyInstance vp,
                                                  IAfamAssay BlendAssay, String Method)
        {
            try
            {
                PropCalculatorWrapper pcw = new PropCalculatorWrapper();
                int num = Assayvolfraction.Count;
                double[] dblTmp = new double[num];
                int cutindex = 0;
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    double xyz = 0, abc = 0;
                    bool isvalid = true;
                    IAfamPropertyValue pvalue;
                    for (int i = 0; i < num; i++)
                    {
                        if (propValues[i][cutindex] == FEMPTY)
                        {
                            isvalid = false;
                            break;
                        }
                        // Any other method name marks the cut invalid on the first assay with a
                        // value, so it is stored as `FEMPTY`.
                        if (Method.CompareTo("CloudPointIndex") == 0)
                        {
                            dblTmp[i] = pcw.PC_CloudPointIndex1(propValues[i][cutindex]);
                        }
                        else if (Method.CompareTo("CloudPointIndex2") == 0)
                        {
                            dblTmp[i] = pcw.PC_CloudPointIndex3(propValues[i][cutindex]);
                        }
                        else
                        {
                            isvalid = false;
                            break;
                        }
                        ssum += volmPercent[i][cutindex] * Assayvolfraction[i] * dblTmp[i];
                        avgssum += volmPercent[i][cutindex] * Assayvolfraction[i];
                    }
                    if (isvalid)
                    {
                        if (avgssum <= 0.0)
                            abc = FEMPTY;
                        else
                            abc = ssum / avgssum;
                        if (!abc.Equals(FEMPTY))
                        {
                            if (Method.CompareTo("CloudPointIndex") == 0)
                            {
                                xyz = pcw.PC_CloudPointFromIndex1Mix(abc);
                            }
                            else if (Method.CompareTo("CloudPointIndex2") == 0)
                            {
                                xyz = pcw.PC_CloudPointFromIndex3Mix(abc);
                            }
                            if (!xyz.Equals(FEMPTY))
                            {
                                xyz = xyz - 273.15; //convert K to C representation
                            }
                        }
                        else
                        {
                            xyz = FEMPTY;
                        }
                    }
                    else
                    {
                        xyz = FEMPTY;
                    }
                    pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    pvalue.ValueSI = xyz;
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Blends flash point through `PC_FlashPointIndex1` and its inverse, volume-weighted, with
        /// empty inputs skipped. The inverse result has 273.15 subtracted before it is stored.
        /// </summary>
        public static int FlashPointIndex(double[][] volmPercent, double[][] propValues,
                                                  List<double> Assayvolfraction,
                                                  IAfamPropertyInstance vp,
                                                  IAfamAssay BlendAssay)
        {
            try
            {
                PropCalculatorWrapper pcw = new PropCalculatorWrapper();
                int num = Assayvolfraction.Count;
                double[] dblTmp = new double[num];
                int cutindex = 0;
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    double xyz = 0, abc = 0;
                    IAfamPropertyValue pvalue;
                    for (int i = 0; i < num; i++)
                    {
                        if (propValues[i][cutindex] == FEMPTY)
                            continue;
                        // One index function is used, with no method choice. Every nonempty input
                        // is indexed, and there is no range check.
                        dblTmp[i] = pcw.PC_FlashPointIndex1(propValues[i][cutindex]);
                        ssum += volmPercent[i][cutindex] * Assayvolfraction[i] * dblTmp[i];
                        avgssum += volmPercent[i][cutindex] * Assayvolfraction[i];
                    }
                    if (avgssum <= 0.0)
                        abc = FEMPTY;
                    else
                        abc = ssum / avgssum;
                    // `FEMPTY` passes through unchanged. Otherwise the inverse result is shifted
                    // by 273.15 to Celsius.
                    if (abc == FEMPTY) xyz = FEMPTY;
                    else xyz = pcw.PC_FlashPointFromIndex1Mix(abc) - 273.15;
                    pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    pvalue.ValueSI = xyz;
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Blends Reid vapour pressure through `PC_RVPIndex1` and `PC_RVPFromIndex1Mix`,
        /// volume-weighted. Empty or negative inputs are skipped instead of voiding the cut. The
        /// result is stored as the inverse function returns it, with no temperature offset.
        /// </summary>
        public static int RVPIndex(double[][] volmPercent, double[][] propValues,
                                          List<double> Assayvolfraction,
                                          IAfamPropertyInstance vp,
                                          IAfamAssay BlendAssay)
        {
            try
            {
                PropCalculatorWrapper pcw = new PropCalculatorWrapper();
                int num = Assayvolfraction.Count;
                double[] dblTmp = new double[num];
                int cutindex = 0;
                foreach (IAfamCutDescription cd in BlendAssay.MicroCuts.Cuts.Cuts)
                {
                    double ssum = 0;
                    double avgssum = 0;
                    double xyz = 0, abc = 0;
                    IAfamPropertyValue pvalue;
                    for (int i = 0; i < num; i++)
                    {
                        // A value of exactly 0 is still indexed. Only values below zero or equal
                        // to the sentinel drop out of the average.
                        if (propValues[i][cutindex] == FEMPTY || propValues[i][cutindex] < 0.0)
                            continue;
                        dblTmp[i] = pcw.PC_RVPIndex1(propValues[i][cutindex]);
                        ssum += volmPercent[i][cutindex] * Assayvolfraction[i] * dblTmp[i];
                        avgssum += volmPercent[i][cutindex] * Assayvolfraction[i];
                    }
                    if (avgssum <= 0.0)
                        abc = FEMPTY;
                    else
                        abc = ssum / avgssum;
                    if (abc == FEMPTY) xyz = FEMPTY;
                    else xyz = pcw.PC_RVPFromIndex1Mix(abc);
                    pvalue = BlendAssay.MicroCuts.CreateAt(cd, vp);
                    pvalue.ValueSI = xyz;
                    cutindex++;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return 0;
        }
    }
}
