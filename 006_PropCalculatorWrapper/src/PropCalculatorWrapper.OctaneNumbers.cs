/*
 * Derives octane numbers and several other per-cut properties for an assay's micro-cut table and
 * writes them back into that table. PureComponentPropertyAdjust blends mass-weighted component
 * values into existing cut values, up to a cut limit of the kind FindPureCutIndex finds. RON comes
 * from either a boiling-point and PNA polynomial correlation or a three-cut recut fed to the
 * native estimate_octane. PopulateMON reads RONClear and PopulateDON reads MONClear and RONClear,
 * so they must run in that order after RON is filled. Standard gas density is computed for the
 * first micro cut only, and the other evaluated properties are recut cut by cut in parallel.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// For each cut from 0 through _pureIndex, builds a mass-fraction-weighted mean of propName
        /// over the listed petroleum components in compositionName. It then merges that mean into
        /// the cut's existing propName value. Components without a value for the property add their
        /// mass to pureWeight, so the mean is divided only by mass that had a value. Example:
        /// fractions 0.3 (value 80) and 0.2 (no value) give weightedAverage 24, blendedWeight 0.5,
        /// pureWeight 0.2, and a mean of 24 / 0.3 = 80.
        /// </summary>
        private void PureComponentPropertyAdjust(IAfamAssay assay, string propName, string yieldName, string compositionName)
        {
            double[] yield = GetAfamProps(assay.MicroCuts, yieldName);
            // The bound is inclusive, so the cut at _pureIndex itself is adjusted.
            for (int icut = 0; icut <= _pureIndex; icut++)
            {
                // Cuts with zero yield keep whatever value they already hold.
                if (yield[icut] == 0) continue;
                double weightedAverage = 0;
                double blendedWeight = 0;
                double pureWeight = 0;
                foreach (var item in assay.MicroCuts.Properties.PropertyInstancesForProperty(compositionName))
                {
                    int iMassComp = assay.MicroCuts.Properties.IndexOf(item);
                    var CompName = item.Parameter.StringValue;
                    // A component counts only if its name is in petroleumComps, it resolves in
                    // ComponentList, and its HysysID is below 19999.
                    if (!petroleumComps.Contains(CompName)) continue;
                    var comp = ComponentList.FindComponent(CompName);
                    if (comp == null) { continue; }
                    if (comp.HysysID >= 19999) continue;
                    // A missing cell, an Empty cell or a cell holding FEMPTY adds no weight at
                    // all, so such a component is not counted even as pure mass.
                    if (!(assay.MicroCuts[icut, iMassComp] != null && assay.MicroCuts[icut, iMassComp].VType != AfamValueType.Empty)
                        || assay.MicroCuts[icut, iMassComp].ValueSI == FEMPTY) continue;
                    double massFraction = assay.MicroCuts[icut, iMassComp].ValueSI;
                    double compPropVal = FEMPTY;
                    var compPropValTemp = comp.GetPropertyByName(propName);
                    if (compPropValTemp != null && compPropValTemp.VType != AfamValueType.Empty) compPropVal = compPropValTemp.ValueSI;
                    if (compPropVal == FEMPTY) pureWeight += massFraction;
                    else weightedAverage += massFraction * compPropVal;
                    blendedWeight += massFraction;
                }
                // If no component carried a property value, or no mass was found, the mean is
                // FEMPTY rather than a division by zero.
                if ((blendedWeight == pureWeight) || (blendedWeight == 0))
                    weightedAverage = FEMPTY;
                else
                    weightedAverage = weightedAverage / (blendedWeight - pureWeight);
                var existingProps = assay.MicroCuts.Properties.PropertyInstancesForProperty(propName);
                // Values are merged only when a propName instance already exists on the table, and
                // only the first one is used; otherwise this cut is left unchanged.
                if (existingProps.Count() > 0)
                {
                    int idxOfProp = assay.MicroCuts.Properties.IndexOf(existingProps.First());
                    var temppropval = assay.MicroCuts[icut, idxOfProp];
                    double newValue = FEMPTY;
                    if (temppropval == null)
                    {
                        // A cell that did not exist yet takes the mean directly, even when the
                        // mean is FEMPTY.
                        temppropval = assay.MicroCuts.CreateAt(icut, idxOfProp);  
                        newValue = weightedAverage;
                        temppropval.SetValueSI(newValue, false);
                    }
                    else
                    {
                        newValue = weightedAverage;
                        // An Empty or FEMPTY cell is simply overwritten with the mean.
                        if (temppropval.VType == AfamValueType.Empty || temppropval.ValueSI == FEMPTY)
                            temppropval.SetValueSI(newValue, false);
                        else
                        {
                            // With no mean available, the existing value is cleared only when the
                            // component mass covers the cut, that is when 1 - blendedWeight is
                            // below 0.001. Otherwise the old value stays.
                            if (newValue == FEMPTY)
                            {
                                if (1 - blendedWeight < 0.001)
                                {
                                    temppropval.SetValueSI(newValue, false);
                                }
                            }
                            else
                            {
                                double oldval = temppropval.ValueSI;
                                // Moves the old value toward the mean in proportion to
                                // blendedWeight. Example: old 70, mean 80 and blendedWeight 0.3
                                // give (80 - 70) * 0.3 + 70 = 73. blendedWeight here also includes
                                // the mass of components without a value.
                                temppropval.SetValueSI((newValue - oldval) * blendedWeight + oldval, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the cuts from index 1 and sums MassComposition fractions of components that
        /// resolve with HysysID below 19999, with no petroleumComps filter. It returns the index
        /// just before the first cut whose sum is under 0.001, which is the last cut that still
        /// carries such mass. Example: sums of 0.4, 0.05 and 0.0005 at cuts 1, 2 and 3 return 2. If
        /// cut 1 is already under the threshold, the result is 0.
        /// </summary>
        private int FindPureCutIndex(IAfamAssay assay)
        {
            double maxSum = 0.001;
            int index;
            foreach (var item in assay.MicroCuts.Cuts.Cuts)
            {
                index = assay.MicroCuts.Cuts.IndexOf(item);
                // Cut 0 is never tested, so it is always assumed to carry component mass.
                if (index == 0) continue;
                // Reaching index 23 stops the search with 23. The same value is returned below
                // when no cut falls under the threshold.
                if (index == 23) return 23;
                double PureSum = 0;
                foreach (var item2 in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
                {
                    int iMassComp = assay.MicroCuts.Properties.IndexOf(item2);
                    var CompName = item2.Parameter.StringValue;
                    var comp = ComponentList.FindComponent(CompName);
                    if (comp == null) { continue; }
                    if (comp.HysysID >= 19999) continue;
                    if (!(assay.MicroCuts[index, iMassComp] != null && assay.MicroCuts[index, iMassComp].VType != AfamValueType.Empty)
                        || assay.MicroCuts[index, iMassComp].ValueSI == FEMPTY) continue;
                    double massFraction = assay.MicroCuts[index, iMassComp].ValueSI;
                    PureSum += massFraction;
                }
                // maxSum is a fixed threshold; it is never raised by the loop.
                if (PureSum < maxSum) return index-1;
            }
            return 23;
        }

        /// <summary>
        /// Writes a correlated RONClear value into every micro cut, overwriting any existing
        /// values. A RONClear instance must already exist, because First() throws on an empty
        /// sequence. Centroid temperatures are converted from Kelvin to Celsius and divided by 100,
        /// and PNA volume percents are divided by 100 to get fractions. Example: 373.15 K becomes
        /// bp 1.0.
        /// </summary>
        private void EstimateRiaziRon(IAfamAssay assay)
        {
            double[] BP = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
            double[] Paraffins = GetAfamProps(assay.MicroCuts, "ParaffinsByVol");
            double[] Naphthenes = GetAfamProps(assay.MicroCuts, "NaphthenesByVol");
            double[] Aromatics = GetAfamProps(assay.MicroCuts, "AromByVol");
            // index runs parallel to the cut enumeration, so the arrays from GetAfamProps must be
            // in cut order.
            int index = 0;
            IAfamPropertyInstance iapi = assay.MicroCuts.Properties.PropertyInstancesForProperty("RONClear").First();
            foreach (var item in assay.MicroCuts.Cuts.Cuts)
            {
                IAfamPropertyValue iapv = assay.MicroCuts.CreateAt(item, iapi);
                iapv.SetValueSI(EstimateRiaziRonForCut((BP[index] - 273.15) / 100, Paraffins[index] / 100, Naphthenes[index] / 100, Aromatics[index] / 100), false);
                index++;
            }
        }
        /// <summary>
        /// Splits paraffins evenly between the NP and IP correlations, then adds the naphthene and
        /// aromatic terms, each weighted by its volume fraction. Example at bp 0 with p 0.5, n 0.3
        /// and a 0.2: 0.25*92.809 + 0.25*98.757 + 0.3*(-77.536) + 0.2*145.668 ≈ 53.76.
        /// </summary>
        private double EstimateRiaziRonForCut(double bp, double p, double n, double a)
        {
            return ((p/2) * EstimateRON_NP(bp)) + ((p/2) * EstimateRON_IP(bp)) + (n * EstimateRON_N(bp)) + (a  * EstimateRON_A(bp));
        }
        /// <summary>
        /// Quartic polynomial in T, where T is hundreds of degrees Celsius. Passing zero for D and
        /// E reduces it to a lower order.
        /// </summary>
        private double EvaluateRONPolynomial(double A, double B, double C, double D, double E, double T)
        {
            return A + B * T + C * Math.Pow(T, 2) + D * Math.Pow(T, 3) + E * Math.Pow(T, 4);
        }
        /// <summary>
        /// At bp 0 this returns A, 92.809, and each further term scales with powers of bp.
        /// </summary>
        private double EstimateRON_NP(double bp)
        {
            double A = 92.809;
            double B = -70.97;
            double C = -53;
            double D = 20;
            double E = 10;
            return EvaluateRONPolynomial(A, B, C, D, E, bp);
        }
        /// <summary>
        /// E is zero, so this is a cubic. At bp 0 it is negative (-77.536), which lowers the blend
        /// for naphthene-rich cuts.
        /// </summary>
        private double EstimateRON_N(double bp)
        {
            double A = -77.536;
            double B = 471.59;
            double C = -418;
            double D = 100;
            double E = 0;
            return EvaluateRONPolynomial(A, B, C, D, E, bp);
        }
        /// <summary>
        /// A quadratic, because D and E are both zero.
        /// </summary>
        private double EstimateRON_A(double bp)
        {
            double A = 145.668;
            double B = -54.336;
            double C = 16.276;
            double D = 0;
            double E = 0;
            return EvaluateRONPolynomial(A, B, C, D, E, bp);
        }
        /// <summary>
        /// Averages four polynomials, reusing the same five locals. Every coefficient must be
        /// reassigned before each call, or a stale value leaks into the next polynomial. At bp 0
        /// the result is (95.927 + 92.069 + 109.38 + 97.652) / 4 ≈ 98.757.
        /// </summary>
        private double EstimateRON_IP(double bp)
        {
            double A = 95.927;
            double B = -157.53;
            double C = 561;
            double D = -600;
            double E = 200;
            double p1 = EvaluateRONPolynomial(A, B, C, D, E, bp);
            A = 92.069;
            B = 57.63;
            C = -65;
            D = 0;
            E = 0;
            double p3 = EvaluateRONPolynomial(A, B, C, D, E, bp);
            A = 109.38;
            B = -38.83;
            C = -26;
            D = 0;
            E = 0;
            double n2 = EvaluateRONPolynomial(A, B, C, D, E, bp);
            A = 97.652;
            B = -20.8;
            C = 58;
            D = -200;
            E = 100;
            double n4 = EvaluateRONPolynomial(A, B, C, D, E, bp);
            return (p1 + p3 + n2 + n4)/4;
        }
        

        /// <summary>
        /// Fills RONClear only when every micro cut is empty for it. The steps are: recut the assay
        /// into three temporary cuts, get PNA and five D86 points per cut, and call estimate_octane
        /// once per cut. GetMicroCutProperty then maps those values from the temporary-cut mid
        /// boiling points onto micro-cut centroid temperatures in Celsius. Finally, each micro cut
        /// with positive yield gets its value; with the restriction flag set, values outside the
        /// property's limits are skipped.
        /// </summary>
        private unsafe void PopulateRON(IAfamAssay assay, bool chevronRestrictions = false)
        {
            try
            {
                // Celsius unit value, used so the mid boiling temperatures match the Celsius
                // centroid temperatures passed later.
                IAfamUnitValue tempuvout = _unitTable.FindDimension("Temperature").FindValue("C");
                List<double> bp = new List<double>();
                List<double> RON = new List<double>();
                List<double> Paraffins = new List<double>();
                List<double> Naphthenes = new List<double>();
                List<double> Aromatics = new List<double>();
                //create a temporary properties for cut table that is spoofing a micro cut table to calculate MON,RON and properties
                IAfamPropertiesForCutsTable temppropcuts = assay.CreatePropertiesForCutsTable("TempTable");
                //create properties on the temporary table so the references in DllFunctions don't fail
                IAfamPropertyInstance tempfuelprop = temppropcuts.Properties.CreatePropertyInstance("MolecularWeight");
                // These instances make the properties that the native routines look up exist on
                // the temporary table.
                IAfamPropertyInstance tempstdliqprop = temppropcuts.Properties.CreatePropertyInstance("StdLiquidDensity");
                IAfamPropertyInstance tempcentroidprop = temppropcuts.Properties.CreatePropertyInstance("CentroidBoilTemp");
                IAfamCutDescription tempcuts = temppropcuts.Cuts.CreateCut();
                tempcuts.Name = "Cut1";
                // Cut bounds are written as raw ValueSI, giving three adjacent ranges: 40-80,
                // 80-120 and 120-180.
                tempcuts.LowerTemperature.ValueSI = 40;
                tempcuts.UpperTemperature.ValueSI = 80;
                tempcuts = temppropcuts.Cuts.CreateCut();
                tempcuts.Name = "Cut2";
                tempcuts.LowerTemperature.ValueSI = 80;
                tempcuts.UpperTemperature.ValueSI = 120;
                tempcuts = temppropcuts.Cuts.CreateCut();
                tempcuts.Name = "Cut3";
                tempcuts.LowerTemperature.ValueSI = 120;
                tempcuts.UpperTemperature.ValueSI = 180;
                // ReCut must fill the temporary table before GetPNA reads it. GetPNA appends to
                // the lists in temporary-cut order, which is the order index i follows below.
                ReCut(assay, temppropcuts);
                GetPNA(temppropcuts, Paraffins, Naphthenes, Aromatics);

                double[][] d86_new = new double[temppropcuts.Cuts.Length][];
                double P, N, A;
                List<double> Pro_RON = new List<double>();
                IAfamPropertyInstance propdonclearinstance = null;
                var temppropIEnumerable = assay.MicroCuts.Properties.PropertyInstancesForProperty("RONClear");
                // Reuses the first RONClear instance if one exists; otherwise it creates one, so
                // the emptiness test always has an instance.
                if (temppropIEnumerable.Any()) propdonclearinstance = temppropIEnumerable.First();
                else propdonclearinstance = assay.MicroCuts.Properties.CreatePropertyInstance("RONClear");
                // Any existing RON data, even in a single cut, leaves the whole table untouched.
                if (AllMicroCutsEmpty(assay, propdonclearinstance))
                {
                    int i = 0;
                    foreach (var item in temppropcuts.Cuts.Cuts)
                    {
                        // The whole-crude cut is skipped, and i advances only for cuts that are
                        // processed. d86_new, Pro_RON and bp therefore stay in step.
                        if (item != GetWholeCrude(assay))
                        {
                            d86_new[i] = new double[5];
                            double tempd1 = FEMPTY, tempd2 = FEMPTY, tempd3 = FEMPTY, tempd4 = FEMPTY, tempd5 = FEMPTY;

                            // Each output is preset to FEMPTY, so a point that D86_x does not
                            // write stays FEMPTY. The five points are the 10, 30, 50, 70 and 90
                            // percent values.
                            D86_x(assay, item, 4, 10, &tempd1);
                            d86_new[i][0] = tempd1;
                            D86_x(assay, item, 4, 30, &tempd2);
                            d86_new[i][1] = tempd2;
                            D86_x(assay, item, 4, 50, &tempd3);
                            d86_new[i][2] = tempd3;
                            D86_x(assay, item, 4, 70, &tempd4);
                            d86_new[i][3] = tempd4;
                            D86_x(assay, item, 4, 90, &tempd5);
                            d86_new[i][4] = tempd5;

                            P = Paraffins[i];
                            N = Naphthenes[i];
                            A = Aromatics[i];
                            double stddev = FEMPTY;
                            // fixed pins the row while the native call reads it through a pointer;
                            // P, N and A are passed by address. An FEMPTY result is stored as 0
                            // octane, so later interpolation never sees FEMPTY.
                            fixed (double* d86_newi = d86_new[i]) { stddev = estimate_octane(d86_newi, &P, &N, &A); }
                            if (stddev == FEMPTY)
                                stddev = 0;
                            Pro_RON.Add(stddev);
                            // Mid boiling temperatures are collected in the same order as Pro_RON
                            // so the two lists pair up.
                            bp.Add(GetMidBoilingTemp(tempuvout, item, assay));

                            i++;
                        }
                    }
                    double[] tempavg = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");                    
                    var centroidBoilTempinC = new List<double>();
                    // Converts every micro-cut centroid from Kelvin to Celsius to match bp.
                    for (int z = 0; z < assay.MicroCuts.Cuts.Length; z++) centroidBoilTempinC.Add(tempavg[z] - 273.15);
                    // GetMicroCutProperty fills RON, which is then indexed once per micro cut in
                    // the loop below.
                    GetMicroCutProperty(bp, Pro_RON, centroidBoilTempinC, RON, "RONClear", assay);



                    IAfamPropertyInstance donclearinstance = null;
                    // Looks RONClear up again. When no instance exists, one is created with its
                    // parameter set to 293.15.
                    var temppropIEnumerableDON = assay.MicroCuts.Properties.PropertyInstancesForProperty("RONClear");
                    if (temppropIEnumerableDON.Any()) donclearinstance = temppropIEnumerableDON.First();
                    else
                    {
                        donclearinstance = assay.MicroCuts.Properties.CreatePropertyInstance("RONClear");
                        donclearinstance.Parameter.ValueSI = 293.15;
                    }
                    int propIdx = assay.MicroCuts.Properties.IndexOf(donclearinstance);
                    // Bounds come from the property definition and are used only when the
                    // restriction flag is set.
                    double minRon = donclearinstance.Property.LowerLimit;
                    double maxRon = donclearinstance.Property.UpperLimit;
                    double[] cutYields = GetAfamProps(assay.MicroCuts, "CutYieldByWt");

                    for (int c = 0; c < assay.MicroCuts.Cuts.Length; ++c)
                    {
                        // With restrictions, an out-of-range value leaves that cell exactly as it
                        // was, without creating it.
                        if (chevronRestrictions && (RON[c] < minRon || RON[c] > maxRon))
                        {
                            continue;
                        }
                        else
                        {
                            IAfamPropertyValue propValAtCash = assay.MicroCuts.CreateAt(c, propIdx);
                            // Cuts with zero or negative yield get FEMPTY instead of an
                            // interpolated value.
                            if (cutYields[c] > 0)
                            {
                                // Without restrictions the value is written as is. With
                                // restrictions, a non-positive value that lies inside the limits
                                // is divided by 4; for example, -8 becomes -2.
                                if (RON[c] > 0 || !chevronRestrictions)
                                    propValAtCash.ValueSI = RON[c];
                                else
                                    propValAtCash.ValueSI = RON[c] / 4;
                            }
                            else
                                propValAtCash.ValueSI = FEMPTY;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills MONClear only when every micro cut is empty for it, creating the instance if
        /// needed. Each cut gets MonClear(RON, density) when both inputs are set, or FEMPTY
        /// otherwise. RONClear must already be populated, or every result is FEMPTY.
        /// </summary>
        private void PopulateMON(IAfamAssay assay)
        {
            try
            {
                IAfamPropertyInstance propmonclearinstance = null;
                var temppropIEnumerable = assay.MicroCuts.Properties.PropertyInstancesForProperty("MONClear");
                if (temppropIEnumerable.Any()) propmonclearinstance = temppropIEnumerable.First();
                else propmonclearinstance = assay.MicroCuts.Properties.CreatePropertyInstance("MONClear");
                if (AllMicroCutsEmpty(assay, propmonclearinstance))
                {
                    double[] DensitySI = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                    double[] RONSI = GetAfamProps(assay.MicroCuts, "RONClear");
                    int propIdx = assay.MicroCuts.Properties.IndexOf(propmonclearinstance);
                    // Each cut is written, so cuts whose inputs are missing still get an explicit
                    // FEMPTY cell.
                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                    {
                        double MON = FEMPTY;
                        if (RONSI[i] != FEMPTY && DensitySI[i] != FEMPTY)
                            MON = MonClear(RONSI[i], DensitySI[i]);
                        IAfamPropertyValue propValAtCash = assay.MicroCuts.CreateAt(i, propIdx);
                        propValAtCash.ValueSI = MON;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills DONClear with the plain average of MON and RON when every micro cut is empty for
        /// it. Cuts missing either input get FEMPTY. Example: MON 82 and RON 92 give 87.
        /// </summary>
        private void PopulateDON(IAfamAssay assay)
        {
            try
            {
                IAfamPropertyInstance propdonclearinstance = null;
                var temppropIEnumerable = assay.MicroCuts.Properties.PropertyInstancesForProperty("DONClear");
                if (temppropIEnumerable.Any()) propdonclearinstance = temppropIEnumerable.First();
                else
                    propdonclearinstance = assay.MicroCuts.Properties.CreatePropertyInstance("DONClear");
                if (AllMicroCutsEmpty(assay, propdonclearinstance))
                {
                    double[] MONSI = GetAfamProps(assay.MicroCuts, "MONClear");
                    double[] RONSI = GetAfamProps(assay.MicroCuts, "RONClear");
                    int propIdx = assay.MicroCuts.Properties.IndexOf(propdonclearinstance);
                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                    {
                        double DON = FEMPTY;
                        if (MONSI[i] != FEMPTY && RONSI[i] != FEMPTY)
                            DON = (MONSI[i] + RONSI[i])/2;
                        IAfamPropertyValue propValAtCash = assay.MicroCuts.CreateAt(i, propIdx);
                        propValAtCash.ValueSI = DON;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Ensures a StdGasDensity instance exists and computes a value only for the first micro
        /// cut. Later cuts have any existing cell set to FEMPTY. Light-end components are recut
        /// into cut 0 and turned into mole fractions. The native property routine then returns a
        /// molar volume, and the density is mean molecular weight divided by that volume.
        /// </summary>
        public unsafe void CalculateStdGasDensityForMicroCut(IAfamAssay assay)
        {
            try
            {
                var MassDensity = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdGasDensity");
                IAfamPropertyInstance propinstance = null;
                if (MassDensity != null && MassDensity.Count() > 0)
                {
                    propinstance = MassDensity.First();
                }
                else
                {
                    propinstance = assay.MicroCuts.Properties.CreatePropertyInstance("StdGasDensity");
                }
                int MassDensityIdx = assay.MicroCuts.Properties.IndexOf(propinstance);
                MassDensity = assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight");
                // MWIndx stays -1 when there is no MolecularWeight instance, which forces FEMPTY
                // for cut 0 below.
                int MWIndx = -1;
                IAfamPropertyInstance mwinstance = null;
                if (MassDensity != null && MassDensity.Count() > 0)
                {
                    mwinstance = MassDensity.First();
                    MWIndx = assay.MicroCuts.Properties.IndexOf(mwinstance);
                }

                var compNames = new List<string>();
                var compTBs = new List<double>();
                // These bounds select light ends by boiling temperature. The cut-0 range is also
                // checked against maxTB below.
                double maxTB = 36;
                double minTB = -273.15;
                // Returns the number of light ends and fills compNames in order. The stack buffers
                // are sized by that count, and SortlightEndCompByName fills their constants in
                // compNames order, so index jIdx refers to the same component in every array.
                var nlightends = SortlightEndCompByTb(compNames, compTBs, maxTB, minTB);
                double* LightendHYMW = stackalloc double[nlightends];
                double* compTBsArray = stackalloc double[nlightends];
                double* QCompMW = stackalloc double[nlightends];
                double* QCompCondens = stackalloc double[nlightends];
                double* QCompCriticalPress = stackalloc double[nlightends];
                double* QCompCriticalTemp = stackalloc double[nlightends];
                double* QCompCriticalVol = stackalloc double[nlightends];
                double* QCompHeatForm = stackalloc double[nlightends];
                double* QCompRefFlash = stackalloc double[nlightends];
                double* QCompAcentricFactor = stackalloc double[nlightends];
                double* QCompSpGr = stackalloc double[nlightends];
                int* QCompHysysSearchID = stackalloc int[nlightends];
                // vfrac holds mole amounts first and mole fractions after normalisation.
                double* vfrac = stackalloc double[nlightends];
                SortlightEndCompByName(compNames, LightendHYMW, compTBsArray, QCompMW, QCompCondens, QCompCriticalPress, QCompCriticalTemp, QCompCriticalVol, QCompHeatForm, QCompRefFlash, QCompAcentricFactor, QCompSpGr, QCompHysysSearchID, nlightends);

                int Idx = 0;
                while (Idx < assay.MicroCuts.Cuts.Length)
                {
                    if (Idx > 0) //few if not any assays we will get report those values; so leave cuts after first empty
                    {
                        // Cells are only reset, never created, for cuts after the first.
                        if (assay.MicroCuts[Idx, MassDensityIdx] != null)
                            assay.MicroCuts[Idx, MassDensityIdx].ValueSI = FEMPTY;
                    }
                    else
                    {
                        double lower = assay.MicroCuts.Cuts[Idx].LowerTemperature.ValueSI;
                        double upper = assay.MicroCuts.Cuts[Idx].UpperTemperature.ValueSI;
                        var wCut = assay.MicroCuts.Cuts[Idx];
                        // Creates the cut-0 cell with SmartDefault type so the unconditional
                        // writes below always have a cell.
                        if (assay.MicroCuts[Idx, MassDensityIdx] == null)
                        {
                            IAfamPropertyValue iapv = assay.MicroCuts.CreateAt(Idx, MassDensityIdx);
                            iapv.VType = AfamValueType.SmartDefault;
                        }

                        // This reads the MolecularWeight cell. It only decides whether to
                        // calculate; it is not used in the density itself.
                        double massdensity = FEMPTY;
                        if (MWIndx > -1)
                        {
                            if (assay.MicroCuts[Idx, MWIndx] != null && assay.MicroCuts[Idx, MWIndx].VType != AfamValueType.Empty)
                            {
                                massdensity = assay.MicroCuts[Idx, MWIndx].ValueSI;
                            }
                        }


                        // A cut bound above maxTB, no MolecularWeight instance, an empty or zero
                        // molecular weight, or no light ends all give FEMPTY.
                        if ((lower > maxTB || upper > maxTB) || MWIndx < 0 || (massdensity == FEMPTY) || (massdensity == 0)|| nlightends <= 0)
                        {
                            assay.MicroCuts[Idx, MassDensityIdx].ValueSI = FEMPTY;
                        }
                        else
                        {
                            bool anyComponent = false;
                            double nMoles = 0;
                            var MassComps = assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition");
                            int jIdx = 0;
                            while (jIdx < nlightends)
                            {
                                IAfamPropertyInstance P = null;
                                // Takes the first MassComposition instance whose parameter string
                                // matches the light-end name.
                                foreach (var item in MassComps)
                                {
                                    if (item.Parameter.StringValue == compNames[jIdx])
                                    {
                                        P = item;
                                        break;
                                    }
                                }

                                // A light end with no composition entry is skipped and adds no
                                // moles.
                                if (P == null)
                                {
                                    jIdx++;
                                    continue;
                                }

                                double MPV = 0;

                                MPV = FEMPTY;
                                MPV = ReCutProperty(assay, P, wCut);


                                // A missing or zero recut value contributes a zero mole amount.
                                if ((MPV == FEMPTY) || (MPV == 0))
                                {
                                    vfrac[jIdx] = 0;
                                }
                                else
                                {
                                    // Mass percent to moles: 20 percent of a component with
                                    // molecular weight 16 gives 20 / 100 / 16 = 0.0125.
                                    vfrac[jIdx] = MPV / 100 / QCompMW[jIdx];
                                    nMoles += vfrac[jIdx];
                                    anyComponent = true;
                                }

                                jIdx++;
                            }

                            double LV100 = FEMPTY; // molar volume
                            double MeanMW = 0;
                            if (anyComponent)
                            {
                                for (int i = 0; i < nlightends; i++)
                                {
                                    // Normalises to mole fractions and accumulates the mean
                                    // molecular weight. Example: 0.0125 mol at MW 16 and 0.01 mol
                                    // at MW 30 give fractions 0.556 and 0.444, and a MeanMW of
                                    // about 22.2.
                                    vfrac[i] /= nMoles;
                                    MeanMW += vfrac[i] * QCompMW[i];
                                }

                                double p = 298.15;
                                double T = 101.325;
                                int Method = 5;
                                int DevMethod = 0;

                                // The routine writes the molar volume through &LV100. Only LV100
                                // is read afterwards, and it stays FEMPTY if nothing is written.
                                int v = PC_CalculatePropFromAFAM(nlightends, QCompCondens, QCompCriticalPress, QCompCriticalTemp, QCompCriticalVol, QCompMW, compTBsArray, LightendHYMW, QCompHeatForm, QCompSpGr, QCompRefFlash, QCompAcentricFactor, QCompHysysSearchID, DevMethod, Method, p, T, vfrac, &LV100);
                            }

                            double stdGasDensity = FEMPTY;
                            // A density is produced only for a positive molar volume; otherwise
                            // FEMPTY is stored.
                            if (LV100 != FEMPTY && LV100 > 0) { stdGasDensity = MeanMW / LV100; }

                            assay.MicroCuts[Idx, MassDensityIdx].SetValueSI(stdGasDensity, false);
                        }
                    }

                    Idx++;
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Ensures that six evaluated property instances exist and then recuts each one into the
        /// micro cuts. With useFastPopulate set to true, the parallel
        /// CalculateMicroCutPropertyFromCPC3 path runs once per property. An index of -1 from
        /// CreateMicroCutPropertyInstance makes the matching call return without writing.
        /// </summary>
        private void PopulatePropertyFromEvaluation(IAfamAssay assay, IAfamUnitTable afamUnitTable)
        {
            int CetaneNumberIndex = CreateMicroCutPropertyInstance(assay, "CetaneNumber");
            int CloudPointIndexIndex = CreateMicroCutPropertyInstance(assay, "CloudPointIndex");
            int PourPointIndexIndex = CreateMicroCutPropertyInstance(assay, "PourPointIndex");
            int FlashPointIndexIndex = CreateMicroCutPropertyInstance(assay, "FlashPointIndex");
            int DieselIndexIndex = CreateMicroCutPropertyInstance(assay, "DieselIndex");
            int PenetrationIndexIndex = CreateMicroCutPropertyInstance(assay, "PenetrationIndex");
            bool useFastPopulate = true;
            if (!useFastPopulate)
            {
                for (var i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                {
                    CalculateMicroCutPropertyFromCPC2(assay, i, CetaneNumberIndex);
                    CalculateMicroCutPropertyFromCPC2(assay, i, CloudPointIndexIndex);
                    CalculateMicroCutPropertyFromCPC2(assay, i, PourPointIndexIndex);
                    CalculateMicroCutPropertyFromCPC2(assay, i, FlashPointIndexIndex);
                    CalculateMicroCutPropertyFromCPC2(assay, i, DieselIndexIndex);
                    CalculateMicroCutPropertyFromCPC2(assay, i, PenetrationIndexIndex);
                }           
                                      
            }
            else
            {
                CalculateMicroCutPropertyFromCPC3(assay, CetaneNumberIndex);
                CalculateMicroCutPropertyFromCPC3(assay, CloudPointIndexIndex);
                CalculateMicroCutPropertyFromCPC3(assay, PourPointIndexIndex);
                CalculateMicroCutPropertyFromCPC3(assay, FlashPointIndexIndex);
                CalculateMicroCutPropertyFromCPC3(assay, DieselIndexIndex);
                CalculateMicroCutPropertyFromCPC3(assay, PenetrationIndexIndex);
            }
        }

        /// <summary>
        /// Returns the index of the first existing instance of propName, or of a new instance whose
        /// parameter is set to 20.0 when it has one. An index of 0 is reported as -1, so the
        /// property at position 0 is never populated by the callers.
        /// </summary>
        private int CreateMicroCutPropertyInstance(IAfamAssay assay, string propName)
        {
            int propertyIndex = -1;
            IAfamPropertyInstance propinstance = null;
            var temppropIEnumerable = assay.MicroCuts.Properties.PropertyInstancesForProperty(propName);
            if (temppropIEnumerable.Any()) propinstance = temppropIEnumerable.First();
            else
            {
                propinstance = assay.MicroCuts.Properties.CreatePropertyInstance(propName);
                if (propinstance.Parameter != null) propinstance.Parameter.ValueSI = 20.0;
            }
            var tempIndex = assay.MicroCuts.Properties.IndexOf(propinstance);
            if (tempIndex > 0)
                propertyIndex = tempIndex;
            return propertyIndex;
        }

        /// <summary>
        /// Recuts one property into one cut and always creates that cell. A FEMPTY, infinite or NaN
        /// result is stored as FEMPTY.
        /// </summary>
        private void CalculateMicroCutPropertyFromCPC2(IAfamAssay assay, int CutIdx, int PropIdx)
        {
            if (PropIdx < 0) return;
            double propertyValue = FEMPTY;
            IAfamPropertyInstance propInstance = assay.MicroCuts.Properties.PropertyInstances.ElementAt(PropIdx);
            var currentCut = assay.MicroCuts.Cuts.Cuts.ElementAt(CutIdx);
            double tempVal = FEMPTY;
            tempVal = ReCutProperty(assay, propInstance, currentCut);
            if (tempVal != FEMPTY && !double.IsInfinity(tempVal) && !double.IsNaN(tempVal)) propertyValue = tempVal;
            IAfamPropertyValue propDataValue = assay.MicroCuts.CreateAt(CutIdx, PropIdx);
            propDataValue.SetValueSI(propertyValue, false);
        }

        /// <summary>
        /// Recuts one property into every cut in parallel. Each iteration writes only its own
        /// tempList slot, and all table writes happen afterwards on the calling thread. Slots keep
        /// the -9999999999 sentinel when the result is FEMPTY, infinite or NaN. Those cuts are
        /// skipped, so their existing cells stay as they were instead of being set to FEMPTY.
        /// </summary>
        private void CalculateMicroCutPropertyFromCPC3(IAfamAssay assay, int PropIdx)
        {
            if (PropIdx < 0) return;
            IAfamPropertyInstance iapi = assay.MicroCuts.Properties.PropertyInstances.ElementAt(PropIdx);
            var cutcount = assay.MicroCuts.Cuts.Cuts.Count();
            double[] tempList = new double[cutcount];
            for (int i = 0; i < cutcount; i++)
            {
                tempList[i] = -9999999999;
            }
            Parallel.For(0, cutcount, icut =>
            {
                var currentCut = assay.MicroCuts.Cuts.Cuts.ElementAt(icut);
                double tempVal = FEMPTY;
                tempVal = ReCutProperty(assay, iapi, currentCut);
                if (tempVal != FEMPTY && !double.IsInfinity(tempVal) && !double.IsNaN(tempVal)) tempList[icut] = tempVal;
            }
            );
            // This loop relies on the cut count being the same as when tempList was sized.
            for(var icut = 0; icut < assay.MicroCuts.Cuts.Cuts.Count();icut++)
            {
                if (tempList[icut] == -9999999999) continue;
                IAfamPropertyValue propDataValue = assay.MicroCuts.CreateAt(icut, PropIdx);
                propDataValue.SetValueSI(tempList[icut], false);
            }
        }

    }
}
