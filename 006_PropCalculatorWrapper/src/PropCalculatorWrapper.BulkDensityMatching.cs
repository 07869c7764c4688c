/*
 * Derives and adjusts values in a crude assay's raw and microcut tables. The bulk-shift methods
 * all work the same way: find the whole-crude cut with GetWholeCrude, read its value for the first
 * instance of a property in the raw table, and pass that value to ShiftOneProperty. They do this
 * only when the property's bulk rules allow it. FinalCutYieldAdjust recomputes microcut yields on
 * the weight, volume and molar bases from one basis the caller trusts. The density helpers either
 * spline (centroid temperature, density) pairs from the raw cuts onto microcut midpoints or
 * estimate density with PC_sg_lee_kesler. The class-level state these methods read or write
 * includes CalculatedValues, _pureIndex and NonoverlapMergedRawData.
 */
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    #region using
    using BelneLia.TorroRex.Infrastructure;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    #endregion

    /// <summary>
    /// Main Wrapper class for Calculating PropCalculator assay
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region Public Methods

        /// <summary>
        /// Sets total butanes in the first cut of the table to the sum of N-butane and isobutane,
        /// matching instances of the named property by their parameter string. The scan counts
        /// every match and stops at the third one, so with no duplicate labels each of the three
        /// instances is found once.
        /// </summary>
        public void SetTotalButanesByInstance(IAfamPropertiesForCutsTable table, string instanceName)
        {
            string nButane = "N-BUTANE";
            string iButane = "ISOBUTANE";
            string tButane = "TOTAL-BUTANES";
            IAfamPropertyInstance nb = null;
            IAfamPropertyInstance ib = null;
            IAfamPropertyInstance tb = null;
            int cont = 0;
            const int LIMIT = 3;
            foreach (IAfamPropertyInstance pInstance in table.Properties.PropertyInstancesForProperty(instanceName))
            {
                if (pInstance.Parameter.StringValue == nButane)
                {
                    nb = pInstance;
                    ++cont;
                }
                else if (pInstance.Parameter.StringValue == iButane)
                {
                    ib = pInstance;
                    ++cont;
                }
                else if (pInstance.Parameter.StringValue == tButane)
                {
                    tb = pInstance;
                    ++cont;
                }
                if (cont == LIMIT)
                {
                    break;
                }
            }
            // All three instances must be present; if any is missing the table is left untouched.
            if ((nb != null && ib != null) && tb != null)
            {
                // Only the first cut is written, and Enumerable.First throws if the table has no
                // cuts.
                IAfamCutDescription cutbutane = table.Cuts.Cuts.First<IAfamCutDescription>();
                double total = 0;
                IAfamPropertyValue pValue = table[cutbutane, nb];
                // Missing, empty or FEMPTY parts add nothing, so the total is 0 when neither part
                // has a value. For example, N-butane 0.6 plus isobutane 0.4 writes 1.0 into the
                // total.
                if (pValue != null && pValue.VType != AfamValueType.AFAM_Empty && !(pValue.ValueSI == FEMPTY))
                    total += pValue.ValueSI;
                pValue = table[cutbutane, ib];
                if (pValue != null && pValue.VType != AfamValueType.AFAM_Empty && !(pValue.ValueSI == FEMPTY))
                    total += pValue.ValueSI;
                // The indexer can return null for a cell that has never been set, so the cell is
                // created before SetValueSI is called on it.
                if (table[cutbutane, tb] == null)
                    table.CreateAt(cutbutane, tb);
                table[cutbutane, tb].SetValueSI(total, false);
            }
        }

        /// <summary>
        /// Prepare the Raw data for density shifting
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="bulkMode"></param>
        public void PrepareForDensityShift(IAfamAssay assay, bool bulkMode)
        {
            // Only the first StdLiquidDensity instance in the merged raw data is used.
            string propName = "StdLiquidDensity";
            IEnumerable<IAfamPropertyInstance> instanceDensity = assay.MergedRawData.Properties.PropertyInstancesForProperty(propName);
            if (instanceDensity.Any())
            {
                IAfamPropertyInstance pInstance = instanceDensity.First();
                List<double> calcValueSpline = new List<double>();
                for (int dt = 0; dt < assay.MergedRawData.Cuts.Length; dt++)
                {
                    IAfamCutDescription cut = assay.MergedRawData.Cuts[dt];

                    IAfamPropertyValue value = assay.MergedRawData[cut, pInstance];
                    // A whole-crude cut counts as bulk when the property has AdjustBulkValue set
                    // or its bulk option is Bulk. In bulk mode only such cuts are processed;
                    // otherwise only the other cuts are processed.
                    if ((IsWholeCrude(cut) && pInstance.Property.AdjustBulkValue) || (IsWholeCrude(cut) && assay.PropertyBulkOptions.GetPropertyOption(pInstance.Property.Name) == BulkOption.Bulk))
                    {
                        if (!bulkMode)
                            continue;
                    }
                    else if (bulkMode)
                        continue;
                    // Only real, non-FEMPTY values are kept, and each kept cut's density is
                    // recomputed by ReCutProperty rather than copied from the table.
                    if (value != null && value.VType == AfamValueType.AFAM_Real && !(value.ValueSI == FEMPTY))
                    {
                        double calcValue = ReCutProperty(assay, pInstance, cut);
                        calcValueSpline.Add(calcValue);
                    }
                }
                // CalculatedValues is replaced only when a density instance exists; otherwise it
                // keeps whatever it held before.
                CalculatedValues = calcValueSpline;
            }
            PrintOutTime("in populate : populate density2 : evaluate density", false);
        }

        /// <summary>
        /// Shifts molecular weight in two stages: first DoShifting over the merged table using
        /// MergedCutCBP, then a bulk shift toward the whole-crude value. For a back-blended assay
        /// the source table is the back-blend heavy stream instead of the merged raw data.
        /// </summary>
        public void MolecularWeightMatching(IAfamAssay assay, bool byWt, IAfamPropertiesForCutsTable merged, Dictionary<IAfamCutDescription, double> MergedCutCBP)
        {
            string molecularWeight = "MolecularWeight";
            IAfamPropertiesForCutsTable table = null;
            if (assay.IsBackBlend)
                table = assay.BackBlend.HeavyStreamRaw;
            else
                table = assay.MergedRawData;
            if (table.Properties.PropertyInstancesForProperty(molecularWeight).Count() < 1)
                return;
            IAfamPropertyInstance firstMWPInst = table.Properties.PropertyInstancesForProperty(molecularWeight).First();
            // PrepareShiftingLight runs before DoShifting, on the first molecular-weight instance.
            IAfamPropertiesForCutsTable subsetTable = PrepareShiftingLight(assay, firstMWPInst, false);
            DoShifting(assay, molecularWeight, merged, MergedCutCBP);
            IAfamCutDescription wholeCrudeCut = GetWholeCrude(assay);
            if (wholeCrudeCut == null)
                return;
            double crudeDensity = FEMPTY;
            IAfamPropertyInstance density = null;
            if (table.Properties.PropertyInstancesForProperty(molecularWeight).Count() > 0)
                density = table.Properties.PropertyInstancesForProperty(molecularWeight).First();
            if (density == null)
                return;
            // The bulk shift goes ahead when the property is flagged for bulk adjustment or has a
            // Bulk option; an unflagged property goes ahead only when CheckForCutInput returns
            // false.
            bool adjustBulk = density.Property.AdjustBulkValue;
            if (assay.PropertyBulkOptions.GetPropertyOption(density.Property.Name) == BulkOption.Bulk)
                adjustBulk = true;
            if (!adjustBulk && CheckForCutInput(table, density))
                return;
            IAfamPropertyValue pValue = table[wholeCrudeCut, density];
            if (pValue != null && pValue.VType != AfamValueType.AFAM_Empty)
            {
                crudeDensity = pValue.ValueSI;
            }
            // ShiftOneProperty runs only when the whole-crude cell holds a value; an empty cell
            // ends the method with no bulk shift.
            if (crudeDensity != FEMPTY)
                this.ShiftOneProperty(assay, density.Property.Name, crudeDensity);
        }

        /// <summary>
        /// Final Cut Yield adjustment
        /// </summary>
        /// <param name="assay">IAfamAssay</param>
        /// <param name="byWt">if true the yields are based on weight, otherwise on volume</param>
        public void FinalCutYieldAdjust(IAfamAssay assay, bool byWt)
        {
            // Rebuilds the two microcut yield bases other than the input basis, each normalised to
            // sum to 100. Starting from weight, volume yield is wt/density and molar yield is
            // wt/MW. For example, wt 50 and 50 with densities 700 and 900 give 0.0714 and 0.0556,
            // which normalise to 56.25 and 43.75 by volume.
            int i, j;
            if (byWt)
            {
                double[] props = GetAfamProps(assay.MicroCuts, "CutYieldByWt");
                double[] densityArr = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                double[] molW = GetAfamProps(assay.MicroCuts, "MolecularWeight");
                // The loops index the density and molecular-weight arrays by the same position as
                // the yield array, so all three must line up cut for cut. The target yield
                // instance is found with First, which throws if that instance does not exist.
                int count = props.Count();
                double[] convertedYields = new double[count];
                double total = 0;
                for (i = 0; i < count; i++)
                {
                    convertedYields[i] = (props[i] / densityArr[i]);
                    total += (props[i] / densityArr[i]);
                }
                int index = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol").First());
                for (i = 0; i < count; i++)
                {
                    assay.MicroCuts[i, index].SetValueSI(convertedYields[i] / total * 100, false);
                }
                for (i = 0; i < count; i++)
                {
                    convertedYields[i] = convertedYields[i] * (100.0 / total);
                }
                total = 0;
                for (i = 0; i < count; i++)
                {
                    convertedYields[i] = (props[i] / molW[i]);
                    total += (props[i] / molW[i]);
                }
                index = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByMol").First());
                for (i = 0; i < count; i++)
                {
                    assay.MicroCuts[i, index].SetValueSI(convertedYields[i] / total * 100, false);
                }
            }
            else
            {
                // Starting from volume, weight yield is vol*density and molar yield is
                // vol*density/MW. For example, vol 50 and 50 with densities 700 and 900 give 35000
                // and 45000, which normalise to 43.75 and 56.25 by weight.
                double[] props = GetAfamProps(assay.MicroCuts, "CutYieldByVol");
                double[] densityArr = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                double[] molW = GetAfamProps(assay.MicroCuts, "MolecularWeight");
                int count = props.Count();
                double[] convertedYields = new double[count];
                double total = 0;
                for (i = 0; i < count; i++)
                {
                    convertedYields[i] = (props[i] * densityArr[i]);
                    total += (props[i] * densityArr[i]);
                }
                int index = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt").First());
                for (i = 0; i < count; i++)
                {
                    assay.MicroCuts[i, index].SetValueSI(convertedYields[i] / total * 100, false);
                }
                total = 0;
                for (i = 0; i < count; i++)
                {
                    convertedYields[i] = (props[i] * densityArr[i] / molW[i]);
                    total += (props[i] * densityArr[i] / molW[i]);
                }
                j = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByMol").First());
                for (i = 0; i < count; i++)
                {
                    assay.MicroCuts[i, j].SetValueSI(convertedYields[i] / total * 100, false);
                }
            }
        }

        /// <summary>
        /// Returns false when there is no whole-crude cut, no density instance, or the density is
        /// unflagged while CheckForCutInput is true. Otherwise it returns true, even when the
        /// whole-crude cell is empty and nothing is shifted.
        /// </summary>
        public bool ShiftBulkDensity(IAfamAssay assay)
        {
            bool result = true;
            IAfamCutDescription wholeCrudeCut = GetWholeCrude(assay);
            if (wholeCrudeCut == null)
                return false;
            IAfamPropertiesForCutsTable table = assay.MergedRawData;
            double density = FEMPTY;
            IAfamPropertyInstance densityPInst = null;
            if (table.Properties.PropertyInstancesForProperty("StdLiquidDensity").Count() > 0)
                densityPInst = table.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            if (densityPInst == null)
                return false;
            bool adjustBulk = densityPInst.Property.AdjustBulkValue;
            if (assay.PropertyBulkOptions.GetPropertyOption(densityPInst.Property.Name) == BulkOption.Bulk)
                adjustBulk = true;
            if (!adjustBulk && CheckForCutInput(table, densityPInst))
                return false;

            IAfamPropertyValue pValue = table[wholeCrudeCut, densityPInst];
            if (pValue != null && pValue.VType != AfamValueType.AFAM_Empty)
            {
                density = pValue.ValueSI;
            }
            if (density != FEMPTY)
                this.ShiftOneProperty(assay, densityPInst.Property.Name, density);

            return result;
        }

        /// <summary>
        /// Shift single property
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="propName"></param>
        /// <returns></returns>
        public bool ShiftSingleProperty(IAfamAssay assay, string propName)
        {
            // Works like ShiftBulkDensity for any property name, but it requires the bulk flag or
            // Bulk option outright and does not consult CheckForCutInput. The variable named
            // densityPInst holds the instance of propName.
            bool result = true;
            IAfamCutDescription wholeCrudeCut = GetWholeCrude(assay);
            if (wholeCrudeCut == null)
                return false;
            IAfamPropertiesForCutsTable table = assay.MergedRawData;
            double propValue = FEMPTY;
            IAfamPropertyInstance densityPInst = null;
            if (table.Properties.PropertyInstancesForProperty(propName).Count() > 0)
                densityPInst = table.Properties.PropertyInstancesForProperty(propName).First();
            if (densityPInst == null)
                return false;
            bool adjustBulk = densityPInst.Property.AdjustBulkValue;
            if (assay.PropertyBulkOptions.GetPropertyOption(densityPInst.Property.Name) == BulkOption.Bulk)
                adjustBulk = true;
            if (!adjustBulk)
                return false;
            IAfamPropertyValue pValue = table[wholeCrudeCut, densityPInst];
            if (pValue != null && pValue.VType != AfamValueType.AFAM_Empty)
            {
                propValue = pValue.ValueSI;
            }
            if (propValue != FEMPTY)
                this.ShiftOneProperty(assay, densityPInst.Property.Name, propValue);

            return result;
        }

        /// <summary>
        /// Reads the whole-crude density without shifting anything or checking bulk flags, and
        /// returns FEMPTY when the cut, the instance or the value is missing.
        /// </summary>
        public double GetBulkDensity(IAfamAssay assay)
        {
            IAfamCutDescription wholeCrudeCut = GetWholeCrude(assay);
            if (wholeCrudeCut == null)
                return FEMPTY;
            IAfamPropertiesForCutsTable table = assay.MergedRawData;
            double density = FEMPTY;
            IAfamPropertyInstance densityPInst = null;
            if (table.Properties.PropertyInstancesForProperty("StdLiquidDensity").Count() > 0)
                densityPInst = table.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            if (densityPInst == null)
                return FEMPTY;

            IAfamPropertyValue pValue = table[wholeCrudeCut, densityPInst];
            if (pValue != null && pValue.VType != AfamValueType.AFAM_Empty)
            {
                density = pValue.ValueSI;
            }
            return density;
        }
#endregion
        #region Methods

        /// <summary>
        /// Returns the list position of the first instance of the named property, or -1 when the
        /// list is null, empty or has no such instance.
        /// </summary>
        private int FindPropertyIndex(IAfamPropertyInstanceList props, string name)
        {
            int result = -1;
            if (props != null && props.Length > 0)
            {
                IEnumerable<IAfamPropertyInstance> instanceDensity = props.PropertyInstancesForProperty(name);
                if (instanceDensity.Count() > 0)
                {
                    result = props.IndexOf(instanceDensity.First());
                }
            }
            return result;
        }

        /// <summary>
        /// Fits raw-cut densities against centroid temperature and writes the splined result onto
        /// the microcuts. It reads NonoverlapMergedRawData when that is set and falls back to the
        /// merged raw data otherwise.
        /// </summary>
        private bool FitInputDensity(IAfamAssay assay)
        {
            IAfamPropertiesForCutsTable table = NonoverlapMergedRawData;
            if (table == null)
                table = assay.MergedRawData;
            List<double> CutT = new List<double>();
            List<double> CutD = new List<double>();
            List<Tuple<double, double>> pairs = new List<Tuple<double, double>>();
            IAfamPropertyInstance pInstDensity = table.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            // The centroid instance is only used as the property that ReCutProperty evaluates for
            // each cut, giving the x coordinate of each point.
            IAfamPropertyInstance centroidPInstance = assay.CreatePropertyInstance("CentroidBoilTemp");
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                // The cut spanning exactly IBP to FBP is skipped, so the whole-crude value never
                // becomes a point in the fit.
                if (cut != null &&
                        cut.UpperTemperature.VType == AfamValueType.AFAM_Real &&
                        cut.UpperTemperature.ValueSI == FBP &&
                        cut.LowerTemperature.VType == AfamValueType.AFAM_Real &&
                        cut.LowerTemperature.ValueSI == IBP
                    )
                    continue;
                if (table[cut, pInstDensity] == null || table[cut, pInstDensity].VType == AfamValueType.AFAM_Empty || table[cut, pInstDensity].ValueSI == FEMPTY)
                    continue;
                double tempT = ReCutProperty(assay, centroidPInstance, cut);
                pairs.Add(Tuple.Create(tempT, table[cut, pInstDensity].ValueSI));

            }
            // Fewer than 30 usable points returns false, and no microcut density is written.
            if (pairs.Count<Tuple<double, double>>() < 30) return false;
            // Sorting by temperature orders the x values for the spline while keeping each density
            // paired with its own temperature.
            pairs.Sort((x, y) => x.Item1.CompareTo(y.Item1));
            foreach (Tuple<double, double> pair in pairs)
            {
                CutT.Add(pair.Item1);
                CutD.Add(pair.Item2);
            }
            FitInputDensity(assay, table, CutT, CutD, _pureIndex);

            return true;
        }

        /// <summary>
        /// Copies the points into stack buffers and evaluates the spline at each microcut's
        /// midpoint, (lower + upper) / 2 in SI units. The stack buffers are sized by the point
        /// count and the microcut count.
        /// </summary>
        private static unsafe void FitInputDensity(IAfamAssay assay, IAfamPropertiesForCutsTable table, List<double> CutT, List<double> CutD, int pureIndex)
        {
            IAfamPropertyInstance densPInst = table.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();

            int npnts = CutT.Count;
            int pk = assay.MicroCuts.Cuts.Cuts.Count<IAfamCutDescription>();
            double* x = stackalloc double[npnts];
            int xindex = 0;
            foreach (double temp in CutT)
            {
                x[xindex++] = temp;
            }
            double* xval = stackalloc double[pk];
            xindex = 0;
            foreach (IAfamCutDescription cutDescr in assay.MicroCuts.Cuts.Cuts)
            {
                xval[xindex++] = (cutDescr.LowerTemperature.ValueSI + cutDescr.UpperTemperature.ValueSI) / 2;
            }
            double* y = stackalloc double[npnts];
            densPInst = table.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            int yindex = 0;
            foreach (double temp in CutD)
            {
                y[yindex++] = temp;
            }
            double* yval = stackalloc double[pk];
            // Simple_spline fills yval with one value per microcut, in microcut order, so yval[i]
            // belongs to microcut i.
            bool ret = Simple_spline(npnts, x, y, pk, xval, yval);
            IAfamPropertyInstance pInst = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            int propertyIndex = assay.MicroCuts.Properties.IndexOf(pInst);
            for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count<IAfamCutDescription>(); ++i)
            {
                // Microcuts at or below pureIndex keep their existing density. Every later
                // microcut has its cell created and then set from the spline.
                if (i <= pureIndex) continue;
                IAfamPropertyValue value = assay.MicroCuts.CreateAt(i, propertyIndex);
                assay.MicroCuts[i, propertyIndex].SetValueSI(yval[i], false);
            }
        }

        /// <summary>
        /// Returns one density estimate per microcut. The first microcut gets the fixed value
        /// 642.97; every other microcut gets PC_sg_lee_kesler of its temperature midpoint plus
        /// 273.15.
        /// </summary>
        private List<double> EstimateMicrocutDensity(IAfamAssay assay)
        {
            List<double> result = new List<double>();
            for (int i = 0; i < assay.MicroCuts.Cuts.Length; ++i)
            {

                if (i == 0)
                {
                    result.Add(642.97);
                }
                else
                {
                    double lower = assay.MicroCuts.Cuts[i].LowerTemperature.ValueSI;
                    double upper = assay.MicroCuts.Cuts[i].UpperTemperature.ValueSI;
                    double mid = 0.5 * (lower + upper);
                    double estSG = PC_sg_lee_kesler(mid + 273.15);
                    result.Add(estSG);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes densities to microcuts after _pureIndex, creating the StdLiquidDensity instance
        /// and any missing cells on the way. The list must have an entry for every microcut index
        /// that is written.
        /// </summary>
        private void PopulateMicrocutDensity(IAfamAssay assay, List<double> microcutsdensity)
        {
            IAfamPropertyInstance pInstance;
            IEnumerable<IAfamPropertyInstance> enpInstance = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity");
            if (enpInstance != null && enpInstance.Count() > 0)
                pInstance = enpInstance.First();
            else
                pInstance = assay.MicroCuts.Properties.CreatePropertyInstance("StdLiquidDensity");
            int propertyIndex = assay.MicroCuts.Properties.IndexOf(pInstance);
            for (int i = _pureIndex + 1; i < assay.MicroCuts.Cuts.Length; ++i)
            {
                // A value of zero or less is replaced in the caller's list itself with the
                // Lee-Kesler estimate from the cut midpoint, so the caller sees the corrected
                // value too.
                if (microcutsdensity[i] <= 0)
                {
                    double lower = assay.MicroCuts.Cuts[i].LowerTemperature.ValueSI;
                    double upper = assay.MicroCuts.Cuts[i].UpperTemperature.ValueSI;
                    double mid = 0.5 * (lower + upper);
                    microcutsdensity[i] = PC_sg_lee_kesler(mid + 273.15);
                }
                IAfamPropertyValue value = assay.MicroCuts[i, propertyIndex];
                if (value != null)
                    assay.MicroCuts[i, propertyIndex].ValueSI = microcutsdensity[i];
                else
                {
                    IAfamPropertyValue newValue = assay.MicroCuts.CreateAt(i, propertyIndex);
                    newValue.ValueSI = microcutsdensity[i];
                }
            }
        }

        /// <summary>
        /// Returns the cut's mid boiling temperature in the units of uvc. A bound that lies within
        /// Tol of the IBP or FBP marker is replaced by the assay's own initial or final boiling
        /// point. For example, a cut running from the IBP marker up to 100, in an assay whose
        /// initial boiling point is 30, gives a midpoint of 65.
        /// </summary>
        public static double GetMidBoilingTemp(IAfamUnitValue uvc, IAfamCutDescription cut, IAfamAssay assay)
        {
            double lower = 0;
            double upper = 0;
            if (Math.Abs(cut.LowerTemperature.GetValueInUnits(uvc) - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol)
                lower = assay.InitialBoilingPoint.GetValueInUnits(uvc);
            else
                lower = cut.LowerTemperature.GetValueInUnits(uvc);
            if (Math.Abs(cut.UpperTemperature.GetValueInUnits(uvc) - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                upper = assay.FinalBoilingPoint.GetValueInUnits(uvc);
            else
                upper = cut.UpperTemperature.GetValueInUnits(uvc);
            double mid = 0.5 * (lower + upper);
            return mid;
        }
        #endregion Methods
    }
}
