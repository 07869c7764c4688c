/*
 * Reshapes an assay's true-boiling-point yield curve toward lighter or heavier material, and
 * applies flash-assay data to an assay. The private AdjustCurveBy helpers each take a per-cut
 * yield array, scale it to sum 1, shift or weight its entries around the cut where cumulative
 * yield passes the median (or the quartiles), and scale the result back to 1. AdjustTBPCurve runs
 * one of them on the molar yields, converts the result to mass and volume yields using each cut's
 * molecular weight and standard liquid density, and writes all three yield columns into the micro
 * cuts. AdjustTBPCurve2 instead reshapes the distillation key-point curve and rebuilds the
 * micro-cut yields from it. FlashAssay gathers the usable flash bulk and distillation values, then
 * either shifts the distillation or writes whole-crude values and re-characterizes, with bulk
 * options narrowed during that run and restored afterward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        ///// <summary>
        ///// Adjust curve by probability function
        ///// </summary>
        ///// <param name="Theta">Standard deviation</param>
        ///// <param name="Mu">Expectation</param>
        ///// <param name="curve">Input cut yield by property</param>
        private double[] AdjustCurveByNormDistribution(double Theta, double Mu, double[] curve)
        {
            int n = curve.Count();
            // When the sum is nonzero, each entry is divided by it so the yields total 1, for
            // example {2,3,5} becomes {0.2,0.3,0.5}. This rescales the caller's array in place,
            // and an all-zero array passes through unchanged.
            if (curve.Sum() != 0)
            {
                double inputSum = curve.Sum();
                for (int i = 0; i < n; i++)
                    curve[i] = curve[i] / inputSum;
            }

            double[] x_curve = new double[n];
            for (int i = 0; i < n; i++)
                x_curve[i] = 0;

            double x_temp = 0;
            // Builds the cumulative yield at the top of each cut, so {0.2,0.3,0.5} gives
            // {0.2,0.5,1.0}. The last value is 1 whenever the input was normalized.
            for (int i = 0; i < n; i++)
            {
                x_temp += curve[i];
                x_curve[i] = x_temp;
            }

            double[] y_curve = new double[n];
            for (int i = 0; i < n; i++)
            {
                // Evaluates the normal density with mean Mu and standard deviation Theta at each
                // cut's cumulative position. Theta must be nonzero, because zero makes every
                // weight NaN.
                double temp = x_curve[i] - Mu;
                double temp1 = temp * temp;
                double temp2 = Theta * Theta;
                y_curve[i] = Math.Exp(-temp1 / 2 / temp2) / Theta / Math.Sqrt(2 * Math.PI);
            }

            double[] output_curve = new double[n];
            for (int i = 0; i < n; i++)
            {
                // Weights each cut by the density at its cumulative position, so cuts whose
                // cumulative yield lies near Mu gain share relative to cuts in the tails.
                output_curve[i] = curve[i] * y_curve[i];
            }

            // Rescales the weighted yields back to a total of 1. If every weight is zero, the
            // array of zeros is returned as is.
            if (output_curve.Sum() != 0)
            {
                double previous_out_Sum = output_curve.Sum();
                for (int i = 0; i < n; i++)
                    output_curve[i] = output_curve[i] / previous_out_Sum;
            }

            return output_curve;
        }

        ///// <summary>
        ///// Adjust curve by shrinking
        ///// </summary>
        ///// <param name="Theta">Shrinking bulk</param>
        ///// <param name="curve">Input cut yield by property</param>
        ///// <param name="isHeavier">True if heavier direction</param>
        private double[] AdjustCurveByReDistribution(double Theta, double Mu, double[] curve, bool isHeavier)
        {
            int n = curve.Count();
            if (curve.Sum() != 0)
            {
                double inputSum = curve.Sum();
                for (int i = 0; i < n; i++)
                    curve[i] = curve[i] / inputSum;
            }

            // Finds the median cut, which is the first cut where cumulative yield exceeds 0.5. For
            // {0.2,0.25,0.3,0.25} the running sums are 0.2, 0.45 and 0.75, so the index is 2.
            double x_temp = 0;
            int mediumCutIndex = -1;
            for (int i = 0; i < n; i++)
            {
                x_temp += curve[i];
                if (x_temp > 0.5)
                {
                    mediumCutIndex = i;
                    break;
                }
            }
            // The median cut must lie past the first cut, because its index is a divisor below. An
            // all-zero curve, or a median at cut 0, returns the normalized input array itself
            // rather than a new one.
            if (mediumCutIndex <= 0)
                return curve;

            // Theta is a percentage of total yield, divided evenly over the cuts below the median.
            // With Theta 6 and median index 2, each cut moves by 0.03.
            double percent = Theta / 100 / mediumCutIndex;
            double[] output_curve = new double[n];

            // For cuts below the median, heavier takes percent away unless the cut holds no more
            // than percent, in which case it is kept as is; lighter adds percent. Zero cuts stay
            // zero in every case.
            for (int i = 0; i < mediumCutIndex; i++)
            {
                if (curve[i] == 0)
                {
                    output_curve[i] = curve[i];
                    continue;
                }
                if (isHeavier)
                {
                    if (curve[i] <= percent) output_curve[i] = curve[i];
                    else output_curve[i] = curve[i] - percent;
                }
                else output_curve[i] = curve[i] + percent;
            }
            // Cuts from the median up get the mirror treatment. Tracing {0.2,0.25,0.3,0.25} with
            // Theta 6, heavier gives {0.17,0.22,0.33,0.28}. The number of cuts on each side can
            // differ, so the total can drift from 1, and the renormalization below restores it.
            for (int i = mediumCutIndex; i < n; i++)
            {
                if (curve[i] == 0)
                {
                    output_curve[i] = curve[i];
                    continue;
                }
                if (isHeavier) output_curve[i] = curve[i] + percent;
                else
                {
                    if (curve[i] <= percent) output_curve[i] = curve[i];
                    else output_curve[i] = curve[i] - percent;
                }
            }

            if (output_curve.Sum() != 0)
            {
                double previous_out_Sum = output_curve.Sum();
                for (int i = 0; i < n; i++)
                    output_curve[i] = output_curve[i] / previous_out_Sum;
            }

            return output_curve;
        }

        private double[] AdjustCurveByReDistribution2(double Theta, double Mu, double[] curve)
        {
            int n = curve.Count();
            if (curve.Sum() != 0)
            {
                double inputSum = curve.Sum();
                for (int i = 0; i < n; i++)
                    curve[i] = curve[i] / inputSum;
            }

            // Each nonzero cut that is not FEMPTY becomes (yield + Mu/100) * Theta. FEMPTY and
            // zero entries are copied unchanged and are still included in the sum below.
            double heavier_bulk = Theta;
            double temp = Mu / 100;
            double[] output_curve = new double[n];

            for (int i = 0; i < n; i++)
            {
                if (curve[i] == FEMPTY || curve[i] == 0) output_curve[i] = curve[i];
                else output_curve[i] = (curve[i] + temp) * heavier_bulk;
            }

            // When only zeros are copied, Theta cancels out in this division, so the net effect is
            // adding Mu/100 to every nonzero cut. For example {0.2,0.8} with Mu 10 becomes
            // {0.3,0.9} and then {0.25,0.75}.
            if (output_curve.Sum() != 0)
            {
                double previous_out_Sum = output_curve.Sum();
                for (int i = 0; i < n; i++)
                    output_curve[i] = output_curve[i] / previous_out_Sum;
            }

            return output_curve;
        }

        private double[] AdjustCurveByReDistribution3(double Theta, double Mu, double[] curve)
        {
            int n = curve.Count();
            if (curve.Sum() != 0)
            {
                double inputSum2 = curve.Sum();
                for (int i = 0; i < n; i++)
                    curve[i] = curve[i] / inputSum2;
            }

            double x_temp = 0;
            int mediumCutIndex1 = -1;
            bool isMedium1 = false;
            int mediumCutIndex2 = -1;
            bool isMedium2 = false;
            int mediumCutIndex3 = -1;
            bool isMedium3 = false;
            // A single pass records the first cut where cumulative yield exceeds 0.25, 0.5 and
            // 0.75. For {0.1,0.2,0.3,0.2,0.2} the running sums are 0.1, 0.3, 0.6, 0.8 and 1.0,
            // which gives indices 1, 2 and 3.
            for (int i = 0; i < n; i++)
            {
                x_temp += curve[i];
                if (x_temp > 0.25 && isMedium1 == false)
                {
                    mediumCutIndex1 = i;
                    isMedium1 = true;
                }
                if (x_temp > 0.5 && isMedium2 == false)
                {
                    mediumCutIndex2 = i;
                    isMedium2 = true;
                }
                if (x_temp > 0.75 && isMedium3 == false)
                {
                    mediumCutIndex3 = i;
                    isMedium3 = true;
                }
            }
            // Returns the normalized input when any quartile is missing or falls at cut 0, or when
            // adjacent quartiles share a cut. The next step divides by the gap between adjacent
            // quartile indices, and equal indices would make that gap zero.
            if (mediumCutIndex1 <= 0 || mediumCutIndex2 <= 0 || mediumCutIndex3 <= 0)
                return curve;
            if (mediumCutIndex2 == mediumCutIndex1 || mediumCutIndex3 == mediumCutIndex2)
                return curve;

            // Theta percent is spread over the cuts between the first and second quartile, and
            // again over the cuts between the second and third. With Theta 4 and indices 1, 2 and
            // 3, both steps are 0.04.
            double percent1 = Theta / 100 / (mediumCutIndex2 - mediumCutIndex1);
            double percent2 = Theta / 100 / (mediumCutIndex3 - mediumCutIndex2);
            double[] output_curve = new double[n];

            // The bands below Q1 and from Q2 to Q3 lose their step, while the bands from Q1 to Q2
            // and from Q3 up gain theirs. There is no floor here, so a cut smaller than its step
            // goes negative. Zero cuts are skipped and stay 0. The example gives
            // {0.06,0.24,0.26,0.24,0.24}, which sums to 1.04 before renormalization.
            for (int i = 0; i < mediumCutIndex1; i++)
            {
                if (curve[i] == 0) continue;
                output_curve[i] = curve[i] - percent1;
            }
            for (int i = mediumCutIndex1; i < mediumCutIndex2; i++)
            {
                if (curve[i] == 0) continue;
                output_curve[i] = curve[i] + percent1;
            }
            for (int i = mediumCutIndex2; i < mediumCutIndex3; i++)
            {
                if (curve[i] == 0) continue;
                output_curve[i] = curve[i] - percent2;
            }
            for (int i = mediumCutIndex3; i < n; i++)
            {
                if (curve[i] == 0) continue;
                output_curve[i] = curve[i] + percent2;
            }

            if (output_curve.Sum() != 0)
            {
                double previous_out_Sum = output_curve.Sum();
                for (int i = 0; i < n; i++)
                    output_curve[i] = output_curve[i] / previous_out_Sum;
            }

            return output_curve;
        }

        private double[] AdjustCurveByReDistribution4(double Theta, double Mu, double[] curve, bool isHeavier)
        {
            int n = curve.Count();
            if (curve.Sum() != 0)
            {
                double inputSum = curve.Sum();
                for (int i = 0; i < n; i++)
                    curve[i] = curve[i] / inputSum;
            }

            double x_temp = 0;
            int mediumCutIndex = -1;
            for (int i = 0; i < n; i++)
            {
                x_temp += curve[i];
                if (x_temp > 0.5)
                {
                    mediumCutIndex = i;
                    break;
                }
            }
            // Uses the same median search and the same early return as
            // AdjustCurveByReDistribution.
            if (mediumCutIndex <= 0)
                return curve;

            // Scales each cut multiplicatively, so zero cuts stay zero without a special case.
            // Lighter multiplies the cuts below the median by 1+p and the rest by 1-p, and heavier
            // does the reverse. For {0.2,0.25,0.3,0.25} with Theta 10 and lighter, the result is
            // {0.22,0.275,0.27,0.225}, which sums to 0.99 before renormalization.
            double percent = Theta / 100;
            double[] output_curve = new double[n];
            for (int i = 0; i < mediumCutIndex; i++)
            {
                if (isHeavier)
                {
                    output_curve[i] = curve[i] * (1 - percent);
                }
                else output_curve[i] = curve[i] * (1 + percent);
            }
            for (int i = mediumCutIndex; i < n; i++)
            {
                if (isHeavier) output_curve[i] = curve[i] * (1 + percent);
                else
                {
                    output_curve[i] = curve[i] * (1 - percent);
                }
            }

            if (output_curve.Sum() != 0)
            {
                double previous_out_Sum = output_curve.Sum();
                for (int i = 0; i < n; i++)
                    output_curve[i] = output_curve[i] / previous_out_Sum;
            }

            return output_curve;
        }

        /// <summary>
        /// Adjust TBP curve bulk
        /// </summary>
        /// <param name="assay">Input assay</param>
        /// <param name="Theta">Standard deviation</param>
        /// <param name="Mu">Expectation</param>
        /// <param name="isHeavier">Is shrinking heavier or lighter direction</param>
        public void AdjustTBPCurve(IAfamAssay assay, double Theta, double Mu, bool isHeavier)
        {
            double[] curveByMol = GetAfamProps(assay.MicroCuts, "CutYieldByMol");

            double[] adjustedCurveByMol = null;
            // Heavier adjustments use the additive, floored shift. Lighter adjustments use the
            // multiplicative scaling.
            if(isHeavier)
                adjustedCurveByMol = AdjustCurveByReDistribution(Theta, Mu, curveByMol, isHeavier);
            else
            {
                adjustedCurveByMol = AdjustCurveByReDistribution4(Theta, Mu, curveByMol, isHeavier);
            }
            // The per-cut arrays read here are indexed up to the micro-cut count, so each must
            // have at least n entries.
            int n = assay.MicroCuts.Cuts.Cuts.Count();

            double[] molDBR = GetAfamProps(assay.MicroCuts, "MolecularWeight");
            double[] curveByMass = new double[n];
            double[] adjustedCurveByVol = new double[n];
            double[] density = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");

            double inputSum = 0.0;
            double molSum = 0.0;
            double outputSum = 0.0;

            // Converts mole fractions to relative mass by multiplying each by its cut's molecular
            // weight.
            for (int i = 0; i < n; i++)
            {
                curveByMass[i] = adjustedCurveByMol[i] * molDBR[i];
                outputSum += curveByMass[i];
            }

            // Normalizes mass to fractions, or to zeros when the total is not positive. It also
            // accumulates the sum of mass divided by density, which is the volume of one unit of
            // mass.
            for (int i = 0; i < n; i++)
            {
                if (outputSum <= 0) curveByMass[i] = 0;
                else curveByMass[i] = curveByMass[i] / outputSum;
                inputSum += curveByMass[i] / density[i];
            }
            // The reciprocal of that volume is the mixture density. A non-positive volume gives
            // zero.
            if (inputSum <= 0) molSum = 0;
            else molSum = 1 / inputSum;

            // volSum equals molSum times inputSum, which is 1 whenever inputSum is positive. Each
            // volume fraction is therefore mass_i/density_i divided by the sum over all cuts.
            // Example: mole fractions 0.5 and 0.5 with molecular weights 100 and 200 give mass
            // fractions 1/3 and 2/3; with densities 800 and 1000 the volume fractions are about
            // 0.385 and 0.615.
            double volSum = 0.0;
            for (int i = 0; i < n; i++)
                volSum += curveByMass[i] * molSum / density[i];

            for (int i = 0; i < n; i++)
            {
                if (volSum <= 0)
                    adjustedCurveByVol[i] = 0;
                else
                    adjustedCurveByVol[i] = curveByMass[i] * molSum / (volSum * density[i]);
            }

            // Finds the table column of each yield property. The >= 0 checks below skip any column
            // whose index comes back negative.
            int weightIndex = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt").FirstOrDefault());
            int volIndex = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol").FirstOrDefault());
            int molIndex = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByMol").FirstOrDefault());

            // Yields are stored as percentages, so each fraction is multiplied by 100 and written
            // to ValueSI.
            if(weightIndex >= 0)
            {
                for(int i = 0; i < n; i++)
                {
                    assay.MicroCuts[i, weightIndex].ValueSI = curveByMass[i] * 100;
                }
            }

            if(volIndex >= 0)
            {
                for(int i = 0; i < n; i++)
                {
                    assay.MicroCuts[i, volIndex].ValueSI = adjustedCurveByVol[i] * 100;
                }
            }

            if(molIndex >= 0)
            {
                for(int i = 0; i < n; i++)
                {
                    assay.MicroCuts[i, molIndex].ValueSI = adjustedCurveByMol[i] * 100;
                }
            }
        }

        //Re-Distribution method 2
        public void AdjustTBPCurve2(IAfamAssay assay, double Theta, double Mu, bool isHeavier)
        {
            // Key points are percent distilled. For each one, the assay's bulk distillation
            // temperature at that percent is read, and a missing or non-double value leaves 0 in
            // that slot.
            double[] keyPoints = { 0.001, 5, 10, 30, 50, 70, 90, 98, 99, 100 };
            double[] exper_y = new double[keyPoints.Count()];
            for (int i = 0; i < keyPoints.Count(); i++)
            {
                IAfamPropertyInstance propInst = assay.CreatePropertyInstance("Distillation Vol @ X Pct");
                propInst.Parameter.ValueSI = keyPoints[i];
                IAfamPropertyValue val = assay.BulkProperty(propInst);
                if (val != null && val.VType == AfamValueType.DoubleValue && val.ValueSI != FEMPTY)
                    exper_y[i] = val.ValueSI;
            }

            List<double> x_curve = new List<double>();
            List<double> newTemp = new List<double>();
            List<double> keypointYield = new List<double>();

            // The nine intervals between key points run from 0.001 to 5, then 5 to 10, and so on
            // up to 100. Index 4 is the first interval above 50 percent, so it splits the curve at
            // the median.
            int mediumCutIndex = 4;
            for (int i = 0; i < keyPoints.Count() - 1; i++)
            {
                double lower_bulk = keyPoints[i + 1] - keyPoints[i];
                keypointYield.Add(lower_bulk);
            }

            // Heavier scales the lower intervals by (50 - Theta)/50 and the upper intervals by (50
            // + Theta)/50; lighter does the reverse. With Theta 10 the factors are 0.8 and 1.2. A
            // Theta of 50 or more makes one side zero or negative.
            if (isHeavier)
            {
                for (int i = 0; i < mediumCutIndex; i++)
                    keypointYield[i] = keypointYield[i] * (50 - Theta) / 50;
                for (int i = mediumCutIndex; i <keypointYield.Count(); i++)
                    keypointYield[i] = keypointYield[i] * (50 + Theta) / 50;
            }
            else
            {
                for (int i = 0; i < mediumCutIndex; i++)
                    keypointYield[i] = keypointYield[i] * (50 + Theta) / 50;
                for (int i = mediumCutIndex; i < keypointYield.Count(); i++)
                    keypointYield[i] = keypointYield[i] * (50 - Theta) / 50;
            }

            // Normalizes the interval widths to fractions, then accumulates them into the
            // cumulative yield at each upper key point, with the last value equal to 1.
            double sum_key = keypointYield.Sum();
            for (int i = 0; i < keypointYield.Count(); i++)
                keypointYield[i] = keypointYield[i] / sum_key;

            List<double> XY = new List<double>();
            double temp_input = 0;
            foreach (double i in keypointYield)
            {
                temp_input += i;
                XY.Add(temp_input);
            }

            // Builds ten paired points. x_curve holds the temperature, and newTemp holds the
            // cumulative fraction, starting at 0.00001 for the first key point.
            x_curve.Add(exper_y[0]);
            newTemp.Add(keyPoints[0] / 100);
            for (int i = 0; i < keypointYield.Count(); i++)
            {
                x_curve.Add(exper_y[i + 1]);
                newTemp.Add(XY[i]);
            }

            // Temperatures are stretched more toward the end of the curve, using the factor 1 ±
            // i/10 * Theta/100. The first point is unchanged, and with Theta 10 and heavier, the
            // last point is multiplied by 1.09.
            for (int i = 0; i < x_curve.Count(); i++)
            {
                if (isHeavier) x_curve[i] = x_curve[i] * (1 + (double)i / x_curve.Count() * 1 * Theta / 100);
                else
                    x_curve[i] = x_curve[i] * (1 - (double)i / x_curve.Count() * 1 * Theta / 100);
            }
            // The final boiling point becomes the last adjusted temperature, at index 9.
            assay.FinalBoilingPoint.ValueSI = x_curve[keypointYield.Count()];

            // Uses each micro cut's upper temperature as a cut boundary. These boundaries and the
            // reshaped curve go to GetMicroCutYield, and CalculateCutYieldByWt runs afterward.
            List<double> x_cuts = new List<double>();
            for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                x_cuts.Add(assay.MicroCuts.Cuts.Cuts.ElementAt(i).UpperTemperature.ValueSI);

            GetMicroCutYield(assay, x_cuts, false, true, x_curve, newTemp, "TBP", true);
            CalculateCutYieldByWt(assay);
        }

        public void FlashAssay(IAfamAssay assay)
        {
            if (assay.FlashAssay == null) return;

            // Collects row-0 flash bulk values that are present, hold doubles, and differ from the
            // assay's current bulk value for the same property instance.
            Dictionary<IAfamPropertyInstance, double> bulkProperties = new Dictionary<IAfamPropertyInstance, double>();
            if (assay.FlashAssay.BulkTable != null)
            {
                IAfamPropertyInstanceList propInstL = assay.FlashAssay.BulkTable.Properties;
                for (int ii = 0; ii < propInstL.PropertyInstances.Count(); ++ii)
                {
                    if (assay.FlashAssay.BulkTable[0, ii] != null && assay.FlashAssay.BulkTable[0, ii].VType != AfamValueType.EmptyValue && assay.FlashAssay.BulkTable[0, ii].ValueSI != FEMPTY)
                    {
                        IAfamPropertyInstance pInst = propInstL.PropertyInstances.ElementAt(ii);
                        double flashValue = FEMPTY;
                        // Non-double values keep FEMPTY, so the check further down drops them.
                        if (assay.FlashAssay.BulkTable[0, ii] != null && assay.FlashAssay.BulkTable[0, ii].VType == AfamValueType.DoubleValue) flashValue = assay.FlashAssay.BulkTable[0, ii].ValueSI;

                        double assayValue = FEMPTY;
                        IAfamPropertyValue afamProp = assay.BulkProperty(pInst);
                        if (afamProp != null && afamProp.VType == AfamValueType.DoubleValue) assayValue = afamProp.ValueSI;

                        //Assay Value identical to accurate flash data(e.g. bulk density: 1000.00000, Flash: 1000.0000458804), don't ShiftDistillation.
                        bool isIdenticalToTemp = false;
                        // A missing assay value is never identical, so the flash value is kept.
                        // When the assay value is 0, a flash value counts as identical if the
                        // signed difference is below TempTol, which includes any negative flash
                        // value. Otherwise the relative difference must be below TempTol.
                        if (!(assayValue == FEMPTY))
                        {
                            if (assayValue == 0)
                            {
                                if (flashValue == 0) isIdenticalToTemp = true;
                                else if ((flashValue - assayValue) < AFAMPreDefineValue.TempTol) isIdenticalToTemp = true;
                            }
                            else
                            {
                                if (flashValue == 0)
                                    isIdenticalToTemp = false;
                                else if (Math.Abs((flashValue - assayValue) / assayValue) < AFAMPreDefineValue.TempTol)
                                    isIdenticalToTemp = true;
                            }
                        }

                        // The first value seen for a property instance wins, and later duplicates
                        // are ignored.
                        if (!bulkProperties.ContainsKey(pInst) && flashValue != FEMPTY && !isIdenticalToTemp)
                            bulkProperties.Add(pInst, flashValue);
                    }
                }
            }

            // Every present row-0 distillation value is collected, with no comparison against the
            // assay.
            Dictionary<IAfamPropertyInstance, double> distProperties = new Dictionary<IAfamPropertyInstance, double>();
            if (assay.FlashAssay.DistillationTable != null)
            {
                IAfamPropertyInstanceList propInstL = assay.FlashAssay.DistillationTable.Properties;
                for (int ii = 0; ii < propInstL.PropertyInstances.Count(); ++ii)
                {
                    if (assay.FlashAssay.DistillationTable[0, ii] != null && assay.FlashAssay.DistillationTable[0, ii].VType != AfamValueType.EmptyValue && assay.FlashAssay.DistillationTable[0, ii].ValueSI != FEMPTY)
                    {
                        IAfamPropertyInstance pInst = propInstL.PropertyInstances.ElementAt(ii);
                        double dValue = assay.FlashAssay.DistillationTable[0, ii].ValueSI;

                        if (!distProperties.ContainsKey(pInst))
                            distProperties.Add(pInst, dValue);
                    }
                }
            }

            // Returns before changing anything when the flash data adds nothing.
            if (bulkProperties.Count() == 0 && distProperties.Count() == 0) return;

            if (assay.MolecularCharacterization)
            {
                FlashAssayWithMC(assay, bulkProperties, distProperties);
            }
            else
            {
                // This flag starts true only when there are no flash distillation values. It is
                // cleared if any flash property's current assay value is 0, or if a
                // StdLiquidDensity value differs by more than 50 percent, for example 800 against
                // 1300, which is 62.5 percent. Once cleared, it stays cleared.
                bool isPropDifferentFromDist = false;
                if (distProperties.Count() == 0)
                {
                    isPropDifferentFromDist = true;

                    for (int ii = 0; ii < bulkProperties.Count(); ++ii)
                    {
                        IAfamPropertyInstance pInst = bulkProperties.ElementAt(ii).Key;
                        double flashValue = bulkProperties.ElementAt(ii).Value;
                        IAfamPropertyValue afamProp = assay.BulkProperty(pInst);
                        if (afamProp != null && afamProp.VType != AfamValueType.EmptyValue && afamProp.ValueSI != FEMPTY && !double.IsNaN(afamProp.ValueSI))
                        {
                            if (afamProp.ValueSI == 0)
                            {
                                isPropDifferentFromDist = false;
                            }
                            else
                            {
                                double percentDif = 100 * Math.Abs((afamProp.ValueSI - flashValue) / afamProp.ValueSI);
                                if (percentDif > 50 && pInst.Property.Name.Contains("StdLiquidDensity")) isPropDifferentFromDist = false;
                            }
                        }
                    }
                }

                bool isTBPShifted = false;
                if (isPropDifferentFromDist)
                {
                    // Shifts the distillation to match the bulk flash values, then re-cuts and
                    // refreshes summary and bulk. The return value decides whether the whole-crude
                    // path below still runs.
                    isTBPShifted = this.DoShiftDistillation(assay, bulkProperties);
                    this.ReCut(assay, assay.Characterization);
                    assay.RefreshSummaryAndBulk();
                }

                if (!isTBPShifted)
                {
                    IAfamPropertiesForCutsTable mergedRawData = assay.MergedRawData;
                    IAfamCutDescription wholeCrude = null;
                    // The loop does not stop at the first match, so the last cut recognised as
                    // whole crude is used. If none is found, a cut spanning IBP to FBP is created.
                    for (int i = 0; i < mergedRawData.Cuts.Cuts.Count(); i++)
                        if (this.IsWholeCrudeForTheCut((IAfamCutDescription)mergedRawData.Cuts.Cuts.ElementAt(i)))
                        {
                            wholeCrude = (IAfamCutDescription)mergedRawData.Cuts.Cuts.ElementAt(i);
                        }
                    if (wholeCrude == null)
                    {
                        wholeCrude = mergedRawData.Cuts.CreateCut();
                        wholeCrude.Name = "WholeCrude";
                        wholeCrude.LowerTemperature.ValueSI = IBP;
                        wholeCrude.UpperTemperature.ValueSI = FBP;
                    }
                    for (int i = 0; i < bulkProperties.Count(); ++i)
                    {
                        IAfamPropertyInstance pInst = bulkProperties.ElementAt(i).Key;
                        double d = bulkProperties.ElementAt(i).Value;
                        // When the instance is not in the merged table, a same-property instance
                        // in another unit replaces it if one exists. Otherwise a new instance is
                        // created by property name, while the original pInst is still used for the
                        // lookup below.
                        int index = assay.MergedRawData.Properties.IndexOf(pInst);
                        IAfamPropertyInstance pi2 = GetPropInstWithDifferentUnit(pInst, assay.MergedRawData);
                        if (index < 0)
                        {
                            if (pi2 == null)
                                assay.MergedRawData.Properties.CreatePropertyInstance(pInst.Property.Name);
                            else pInst = pi2;
                        }

                        // Writes the flash value into the whole-crude cell, creating the cell
                        // first when it does not exist yet.
                        if (assay.MergedRawData[wholeCrude, pInst] == null)
                        {
                            IAfamPropertyValue assayProp = assay.MergedRawData.CreateAt((IAfamCutDescription)wholeCrude, pInst);
                            assayProp.SetValueSI(d, false);
                        }
                        else assay.MergedRawData[wholeCrude, pInst].SetValueSI(d, false);
                    }

                    // The current distillation data is copied first so it can be restored. Only
                    // more than three flash distillation points replace it for the
                    // characterization run.
                    IAfamPropertiesForCutsTable assayTBPTable = assay.DistillationData.CopyTable();
                    if (distProperties.Count() > 3)
                    {
                        assay.DistillationData.Reset();
                        assay.DistillationData.Merge(assay.FlashAssay.DistillationTable);
                    }

                    //Setting Bulk Options to only Whole Crude so that assay.Characterize() will only derive missing WC properties
                    Dictionary<string, BulkOption> initialPropOptions = CopyBulkOptions(assay.PropertyBulkOptions);
                    assay.PropertyBulkOptions.SetPropsToWholeCrude();

                    // Library assays are marked as edited input before characterization.
                    if (assay.IsFromLibrary) assay.IsEditInput = true;

                    //Characterization will fail if WholeCrude does not exist. This is needed for IDK library assays.
                    assay.Characterize();

                    //Restoring Old TBP Data
                    if (distProperties.Count() > 3)
                    {
                        // Puts the saved distillation table back in place of the flash data used
                        // during characterization.
                        assay.DistillationData.Reset();
                        assay.DistillationData.InitializeOther(assayTBPTable, assay);
                    }

                    //Restoring Bulk Options
                    ResetBulkOptions(assay.PropertyBulkOptions, initialPropOptions);
                }
            }
        }

        //Copy Dictionary (PropName, Option)
        private Dictionary<string, BulkOption> CopyBulkOptions(IAfamBulkOptions bulkOptions)
        {
            // Takes a snapshot of each property's bulk option, so that SetPropsToWholeCrude can be
            // undone after Characterize.
            Dictionary<string, BulkOption> propertyOptions = new Dictionary<string, BulkOption>();
            foreach (KeyValuePair<string, BulkOption> kpOption in bulkOptions.PropertyOptions)
                propertyOptions.Add(kpOption.Key, kpOption.Value);
            return propertyOptions;
        }

        /// <summary>
        /// Writes each saved option back by its key. Keys added since the snapshot are left as they
        /// are.
        /// </summary>
        private void ResetBulkOptions(IAfamBulkOptions assayOptions, Dictionary<string, BulkOption> storeOptions)
        {
            foreach (KeyValuePair<string, BulkOption> kpOption in storeOptions)
                assayOptions.PropertyOptions[kpOption.Key] = kpOption.Value;
        }

    }
}
