/*
 * Fills microcut property columns of an assay from fixed fallback tables, and computes properties
 * of arbitrary cuts from microcut compositions. The routines for acid number, wax, CCR and heating
 * value act only when their target data is empty or sparse. The table-based ones pick a table of
 * values against boiling points, shift the microcut centroid temperatures down by 273.15, and let
 * GetMicroCutProperty interpolate one value per microcut. Recutting turns a temperature range, a
 * backblend curve or a caller's composition into microcut mole fractions on a CutInfo, which
 * EvaluateProp then reads. The composition builders set the shared _myAssay field that
 * ConvertMassToMol reads, so they must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Fits one property across all microcuts from values known on a few wider cuts. Each
        /// microcut's target x is the midpoint of its temperature range. For each input cut, the
        /// reference x is its centroid boiling temperature recomputed by ReCutProperty, and the
        /// reference y is the given value. GenerateCurve maps the targets onto the curve through
        /// those points. The results are written by position into a new microcut property instance
        /// named PropName.
        /// </summary>
        private void SplineOneColdProperty(IAfamAssay assay, Dictionary<IAfamCutDescription, double> input, double[] MicroCutColdProp, string PropName)
        {
            List<double> temps = new List<double>();
            for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
            {
                IAfamCutDescription cut = assay.MicroCuts.Cuts.Cuts.ElementAt(i);
                double low = cut.LowerTemperature.ValueSI;
                double high = cut.UpperTemperature.ValueSI;
                // The first microcut's midpoint is taken over a span of 10 ending at its upper
                // bound, ignoring its own lower bound; e.g. an upper bound of 310 gives 300..310
                // and a target of 305.
                if (i == 0)
                    low = high - 10;
                double temp = (low + high) / 2;
                temps.Add(temp);
            }
            List<double> xrefs = new List<double>();
            List<double> yrefs = new List<double>();
            List<double> res = new List<double>();

            // The centroid-temperature instance used for the reference cuts is created on the
            // assay rather than looked up among the existing microcut columns.
            IAfamPropertyInstance propCuts = assay.CreatePropertyInstance("CentroidBoilTemp");
            for (int i = 0; i < input.Count(); i++)
            {
                IAfamCutDescription cut = input.ElementAt(i).Key;
                double realprop = input.ElementAt(i).Value;
                // Each input cut is recut through the microcut compositions, and its recomputed
                // boiling temperature becomes that reference point's x.
                double boil = ReCutProperty(assay, propCuts, cut);
                xrefs.Add(boil);

                yrefs.Add(realprop);
            }
            GenerateCurve(xrefs, yrefs, temps, out res);

            int ringOne = CreateMicroCutPropertyInstance(assay, PropName);
            // res holds one value per target temperature in microcut order, so res[k] belongs to
            // microcut k.
            for (int k = 0; k < assay.MicroCuts.Cuts.Length; k++)
            {
                IAfamPropertyValue temp = assay.MicroCuts.CreateAt(k, ringOne);
                temp.SetValueSI(res[k], false);
            }

        }
        public void PrintOutTime(String place, bool isStart)
        {
        }
        /// <summary>
        /// Fills TotalAcidNumber for every microcut from a fixed table, but only when that column
        /// is entirely empty. Two indicators choose the table. The first is whether the input
        /// summary has any non-empty values and whether any of them exceeds 0.5. The second is the
        /// density band of the whole assay.
        /// </summary>
        private void PopulateTotalAcidNumber(IAfamAssay assay)
        {
            // Each pair of arrays is one table: the first holds property values and the second the
            // boiling points they sit at; each pair has equal lengths and ends at 900 with a value
            // of 0.
            double[] temps1 = new double[] { 1.131, 4.000, 5.751, 5.041, 2.500, 0 }; double[] boils1 = new double[] { 244.25, 350.71, 453.15, 570.59, 659.76, 900 };
            double[] temps2 = new double[] { 0.020, 0.393, 0.751, 1.981, 2.525, 2.200, 1.762, 0.500, 0 }; double[] boils2 = new double[] { 48.54, 167.68, 240.39, 354.63, 451.88, 555.42, 643.43, 731.98, 900 };
            double[] shift2 = { 0.0675, 0.2263, 0.6004, 0.850000, 0.9845, 0.8697, 0.68, 0.1282, 0 }; double[] shiftBoil2 = { 65.4, 170.51, 261.45, 355.5, 453.8, 543.16, 635.49, 711.89, 900 };
            double[] shift1 = { 0.0365, 0.1264, 0.3037, 0.5343, 0.6471, 0.6094, 0.8, 0.5, 0 }; double[] shiftBoil1 = { 64.38, 168.92, 250.25, 374.72, 453.24, 534.41, 635.48, 720.72, 900 };
            double[] shift3 = { 0.0272, 0.0724, 0.1845, 0.28, 0.28, 0.2655, 0.1994, 0.1185, 0 }; double[] shiftBoil3 = { 57.78, 174.32, 258.72, 366.51, 452.45, 558.84, 666.19, 733.51, 900 };
            double[] shift4 = { 0.0259, 0.0637, 0.1216, 0.2014, 0.19, 0.1833, 0.16, 0.1, 0 }; double[] shiftBoil4 = { 60.53, 175.28, 258.53, 349.7, 456.18, 560.4, 671.1, 725.92, 900 };
            double[] shift5 = { 0.0253, 0.0502, 0.0873, 0.1150, 0.1229, 0.1347, 0.13, 0.1, 0 }; double[] shiftBoil5 = { 60.35, 167.12, 252.3, 372.62, 452.58, 533.6, 647.64, 721.74, 900 };
            IAfamPropertyInstance prop = null;
            // Reuses the first existing TotalAcidNumber instance and creates one only when none
            // exists, so propNum below points at a real column.
            var temp = assay.MicroCuts.Properties.PropertyInstancesForProperty("TotalAcidNumber");
            if (temp.Any())
                prop = temp.First();
            else
                prop = assay.MicroCuts.Properties.CreatePropertyInstance("TotalAcidNumber");

            int propNum = assay.MicroCuts.Properties.IndexOf(prop);
            if (AllMicroCutsEmpty(assay, prop))
            {
                // middle stays -1 when the summary has no non-empty value, becomes 0 when values
                // exist but none exceeds 0.5, and becomes 1 as soon as one does, at which point
                // the loop stops.
                int middle = -1;
                int lowhigh = -1;
                List<double> input = GetInputSummaryData(assay, "TotalAcidNumber");
                if (input != null && input.Count() > 0)
                    for (int i = 0; i < input.Count(); i++)
                    {
                        if (input[i] == FEMPTY) continue;
                        else
                        {
                            middle = 0;
                            if (input[i] > 0.5) { middle = 1; break; }
                        }
                    }

                IAfamPropertyInstance dense = assay.CreatePropertyInstance("StdLiquidDensity");
                IAfamPropertyValue densityValue = assay.BulkProperty(dense);
                // lowhigh stays -1 unless the bulk density is a real value. Otherwise it is a
                // band: below 870 gives 0, 870 up to 920 gives 1, 920 up to 1000 gives 2, and 1000
                // or more gives 3. For example, a density of 900 gives 1.
                if (densityValue != null && densityValue.VType == AfamValueType.Real)
                {
                    double specG = densityValue.ValueSI;
                    if (specG < 870)
                        lowhigh = 0;
                    else if ((specG >= 870) && (specG < 920))
                        lowhigh = 1;
                    else if ((specG >= 920) && (specG < 1000))
                        lowhigh = 2;
                    else
                        lowhigh = 3;
                }

                double[] data = null;
                double[] coldData = null;
                // For example, middle 1 with lowhigh 1 selects shift2/shiftBoil2. When middle is
                // 0, bands 2 and 3 share shift3. A missing density falls back to the band-1 table
                // of each row. With no summary data at all (middle -1), shift4 is used whatever
                // the density.
                switch (middle)
                {
                    case 0:
                        if (lowhigh == 0) { data = shift5; coldData = shiftBoil5; }
                        else if (lowhigh == 1) { data = shift4; coldData = shiftBoil4; }
                        else if (lowhigh == 2) { data = shift3; coldData = shiftBoil3; }
                        else if (lowhigh == 3) { data = shift3; coldData = shiftBoil3; }
                        else
                        { data = shift4; coldData = shiftBoil4; }
                        break;
                    case 1:
                        if (lowhigh == 0) { data = shift1; coldData = shiftBoil1; }
                        else if (lowhigh == 1) { data = shift2; coldData = shiftBoil2; }
                        else if (lowhigh == 2) { data = temps2; coldData = boils2; }
                        else if (lowhigh == 3) { data = temps1; coldData = boils1; }
                        else
                        { data = shift2; coldData = shiftBoil2; }
                        break;
                    default:
                        {
                            data = shift4; coldData = shiftBoil4;
                        }
                        break;
                }

                var temp33 = coldData.ToList();
                var temp44 = data.ToList();
                double[] MicroCutDataColdTemp;

                // Centroid boiling temperatures are read per microcut and shifted down by 273.15
                // before serving as the x positions to interpolate at.
                MicroCutDataColdTemp = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");

                List<double> xValues = new List<double>();
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    xValues.Add(MicroCutDataColdTemp[i] - 273.15);
                }
                List<double> yValues = new List<double>();

                // GetMicroCutProperty takes the table's boiling points, then its values, then the
                // microcut x positions, and fills yValues; the loop below writes yValues[i] to
                // microcut i.
                GetMicroCutProperty(temp33, temp44, xValues, yValues, "TotalAcidNumber", assay);

                for (int i = 0; i < yValues.Count(); i++)
                {
                    assay.MicroCuts[i, propNum].SetValueSI(yValues[i]);
                }
                //check wholecrude value
                if (middle == -1)
                {
                    // Only when no summary data existed is a whole-crude value looked up by the
                    // assay's country. A positive result creates a WholeCrude cut spanning IBP to
                    // FBP on the assay and is applied through ShiftOneProperty.
                    string country = assay.Description.Country;
                    double emptyvalue = FEMPTY;
                    double WC_TAN = FEMPTY;
                    WC_TAN = BulkPropertyValues.GetValue(country, "TotalAcidNumber", emptyvalue);

                    if (WC_TAN > 0.0)
                    {
                        IAfamCutDescription cut = assay.CreateCut();
                        cut.Name = "WholeCrude";
                        cut.LowerTemperature.ValueSI = IBP;
                        cut.UpperTemperature.ValueSI = FBP;
                        ShiftOneProperty(assay, "TotalAcidNumber", WC_TAN);

                    }
                }
            }
        }

        /// <summary>
        /// Fills WaxContent the same way as the acid-number routine, again only when the column is
        /// entirely empty. Here the table depends on the density band alone. Whether any summary
        /// data exists only decides whether the country whole-crude lookup runs at the end.
        /// </summary>
        private void PopulateWaxContent(IAfamAssay assay)
        {
            double[] temps1 = new double[] { 0.000, 0.885, 4.500, 5.500, 5.4935, 3.603, 1.900, 0 }; double[] boils1 = { 191.57, 287.43, 362.07, 431.61, 545.930, 668.020, 725.060, 900.00 };
            double[] temps2 = new double[] { 0.000, 2.4041, 6.4875, 10.4127, 10.6713, 9.067, 6.6125, 0 }; double[] boils2 = { 191.86, 286.45, 346.33, 438.60, 535.730, 665.290, 710.500, 900.00 };
            double[] shift2 = { 1.700, 4.0919, 8.000, 13.000, 17.000, 16.500, 10.500, 0 }; double[] shiftBoil2 = { 76.85, 180.00, 258.19, 365.58, 444.06, 532.910, 649.660, 900.00 };
            IAfamPropertyInstance prop = null;
            var temp = assay.MicroCuts.Properties.PropertyInstancesForProperty("WaxContent");
            if (temp.Any())
                prop = temp.First();
            else
                prop = assay.MicroCuts.Properties.CreatePropertyInstance("WaxContent");

            int propNum = assay.MicroCuts.Properties.IndexOf(prop);
            if (AllMicroCutsEmpty(assay, prop))
            {
                // middle turns true if any summary entry is non-empty; unlike the acid-number
                // case, the values themselves are never compared.
                bool middle = false;
                int lowhigh = -1;
                List<double> input = GetInputSummaryData(assay, "WaxContent");
                if (input != null && input.Count() > 0)
                    for (int i = 0; i < input.Count(); i++)
                    {
                        if (input[i] == FEMPTY) continue;
                        else middle = true;
                    }

                IAfamPropertyInstance dense = assay.CreatePropertyInstance("StdLiquidDensity");
                IAfamPropertyValue densityValue = assay.BulkProperty(dense);
                if (densityValue != null && densityValue.VType == AfamValueType.Real)
                {
                    double specG = densityValue.ValueSI;
                    if (specG < 870)
                        lowhigh = 0;
                    else if ((specG >= 870) && (specG < 920))
                        lowhigh = 1;
                    else if ((specG >= 920) && (specG < 1000))
                        lowhigh = 2;
                    else
                        lowhigh = 3;
                }

                double[] data = null;
                double[] coldData = null;
                // Band 0 uses shift2, band 1 uses temps2, and band 2 uses temps1. Band 3 and a
                // missing density (-1) both fall to the default, temps2.
                switch (lowhigh)
                {
                    case 0:
                        data = shift2; coldData = shiftBoil2;
                        break;
                    case 1:
                        data = temps2; coldData = boils2;
                        break;
                    case 2:
                        data = temps1; coldData = boils1;
                        break;
                    default:
                        {
                            data = temps2; coldData = boils2;
                        }
                        break;
                }

                var temp33 = coldData.ToList();
                var temp44 = data.ToList();
                double[] MicroCutDataColdTemp;

                MicroCutDataColdTemp = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");

                List<double> xValues = new List<double>();
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    xValues.Add(MicroCutDataColdTemp[i] - 273.15);
                }
                List<double> yValues = new List<double>();

                GetMicroCutProperty(temp33, temp44, xValues, yValues, "WaxContent", assay);

                for (int i = 0; i < yValues.Count(); i++)
                {
                    assay.MicroCuts[i, propNum].SetValueSI(yValues[i]);
                }

                //check wholecrude value
                if (!middle)
                {
                    string country = assay.Description.Country;
                    double emptyvalue = FEMPTY;
                    double WC_WC = FEMPTY;
                    WC_WC = BulkPropertyValues.GetValue(country, "WaxContent", emptyvalue);

                    if (WC_WC > 0.0)
                    {
                        IAfamCutDescription cut = assay.CreateCut();
                        cut.Name = "WholeCrude";
                        cut.LowerTemperature.ValueSI = IBP;
                        cut.UpperTemperature.ValueSI = FBP;

                        ShiftOneProperty(assay, "WaxContent", WC_WC);

                    }
                }
            }
        }
        /// <summary>
        /// Fills ConradsonCarbonByWt for every microcut from one fixed table, overwriting the
        /// column. When at least three non-empty summary values exist, it returns without writing.
        /// For example, two usable values out of five still lead to the table being used.
        /// </summary>
        private void PopulateCCR(IAfamAssay assay)
        {
            var input = GetInputSummaryDataCuts(assay, "ConradsonCarbonByWt");

            int numGoodMid = 0;
            if (input != null && input.Count() > 0)
                for (int i = 0; i < input.Count(); i++)
                {
                    if (input[i] == FEMPTY) continue;
                    else numGoodMid++;
                }
            if (numGoodMid >= 3) return; //spline will be able to do this better

            double[] frac = new double[] { 0.0055556, 0.0273043, 0.0540481, 0.1160405, 0.9277239, 9.405533, 16.40148, 21.146903 };
            double[] Boil = new double[] { 34.024, 155.79, 278.666, 380.417, 455.086, 544.598, 621.161, 733.042 };
            // frac holds the property values and Boil their boiling points; Boil is passed first
            // to GetMicroCutProperty, the same argument order the other populate routines use.
            var x = frac.ToList();
            var y = Boil.ToList();


            double[] MicroCutDataColdTemp;
            MicroCutDataColdTemp = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");

            List<double> xValues = new List<double>();
            for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
            {
                xValues.Add(MicroCutDataColdTemp[i] - 273.15);
            }
            List<double> yValues = new List<double>();

            GetMicroCutProperty(y, x, xValues, yValues, "ConradsonCarbonByWt", assay);

            // The target instance is resolved after interpolation, and the write loop runs once
            // per entry in xValues, that is once per microcut.
            IAfamPropertyInstance prop = GetPropertyInstance(assay.MicroCuts, "ConradsonCarbonByWt");
            int propNum = assay.MicroCuts.Properties.IndexOf(prop);
            for (int i = 0; i < xValues.Count(); i++)
            {
                assay.MicroCuts[i, propNum].SetValueSI(yValues[i]);
            }
        }

        /// <summary>
        /// Sets ConradsonCarbonByWt to 0 on every microcut whose upper bound is at or below a
        /// threshold. The threshold starts at 340. It is lowered to the lowest lower bound among
        /// merged raw cuts, other than the whole crude, that carry a real CCR value. For example, a
        /// measured cut starting at 300 makes the threshold 300, so a microcut ending at 295 is
        /// zeroed and one ending at 310 keeps its value.
        /// </summary>
        private void ZeroCCRCuts(IAfamAssay assay)
        {
            double lowestBoilingCutWithPropAssignedRb = 340;

            IAfamPropertyInstance ccrMergedRaw = GetPropertyInstance(assay.MergedRawData, "ConradsonCarbonByWt");
            if (ccrMergedRaw != null)
            {
                foreach (var ykvp in assay.MergedRawData.ValuesForProperty(ccrMergedRaw))
                {
                    if (IsWholeCrude(ykvp.Key))
                        continue;
                    // A value counts only if it is neither typed Empty nor equal to the FEMPTY
                    // marker.
                    if ((ykvp.Value.VType != AfamValueType.Empty) &&
                        (ykvp.Value.ValueSI != FEMPTY))
                    {
                        if (ykvp.Key.LowerTemperature.ValueSI < lowestBoilingCutWithPropAssignedRb)
                            lowestBoilingCutWithPropAssignedRb = ykvp.Key.LowerTemperature.ValueSI;
                    }
                }
            }

            IAfamPropertyInstance cp = GetPropertyInstance(assay.MicroCuts, "ConradsonCarbonByWt");
            foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
            {
                if (cut.UpperTemperature.ValueSI <= lowestBoilingCutWithPropAssignedRb)
                {
                    assay.MicroCuts[cut, cp].SetValueSI(0.0);
                }
            }
        }

        /// <summary>
        /// Estimates GrossHeatingValue per microcut from density and sulfur, and returns without
        /// change if the column already holds any non-empty value. Values are written in the order
        /// of the Cuts collection, pairing each cut with the same position in the density and
        /// sulfur arrays. PureComponentPropertyAdjust then runs with the weight-yield and
        /// mass-composition names.
        /// </summary>
        private void PopulateGrossHeatingValue(IAfamAssay assay)
        {
            double[] microCutDataColdTemp = GetAfamProps(assay.MicroCuts, "GrossHeatingValue");
            if (microCutDataColdTemp != null)
                foreach (double d in microCutDataColdTemp)
                    if (d != FEMPTY)
                        return;

            // Reuses the first existing instance or creates one, so every per-cut write below has
            // a column.
            IAfamPropertyInstance prop = assay.MicroCuts.Properties.PropertyInstancesForProperty("GrossHeatingValue").FirstOrDefault();
            if (prop == null)
                prop = assay.MicroCuts.Properties.CreatePropertyInstance("GrossHeatingValue");

            int puritycount = 0;

            double[] stdDensity = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            double[] SulfurByWt = GetAfamProps(assay.MicroCuts, "SulfurByWt");

            foreach (var cut in assay.MicroCuts.Cuts.Cuts)
            {
                double prop_value = EstimateGrossHeatingValue(stdDensity[puritycount], SulfurByWt[puritycount]);
                IAfamPropertyValue myRealPropertyValue = GetPropertyValue(assay.MicroCuts, cut, prop);
                myRealPropertyValue.SetValueSI(prop_value, false);
                puritycount++;
            }
            PureComponentPropertyAdjust(assay, "GrossHeatingValue", "CutYieldByWt", "MassComposition");
        }

        /// <summary>
        /// Density is first turned into API gravity as 141500/density − 131.5. Above 55 API a
        /// linear form capped at 49500000 applies; otherwise a cubic in API applies. For example, a
        /// density of 700 gives an API of about 70.64, a raw value near 47531803 and a return near
        /// 47531.8.
        /// </summary>
        private double EstimateGrossHeatingValue(double density, double sulfur)
        {
            double f_heating_value = FEMPTY;
            double f_api = 141500 / density - 131.5;
            if (f_api > 55)
            {
                // Solve for heating value
                f_heating_value = 44633.390 * (f_api - 55) + 46833608.91;
                if (f_heating_value > 49500000)
                {
                    f_heating_value = 49500000;
                }
            }
            else
            {
                //Solve for heating value
                f_heating_value = (((-4.0117 * f_api - 652.18) * f_api) + 152780) * f_api + 41121000;
            }
            // Below 35 API a sulfur correction is applied. A sulfur of exactly 0 sets y_high to 0,
            // which makes the multiplier 1 and the added term 0, so the correction drops out.
            if (f_api < 35)
            {
                double y_high = 1;
                if (sulfur == 0)
                    y_high = 0;
                double temp_heating_value_api = (((-0.000001010 * f_api + 0.0015411) * f_api - 0.12885)
                                                 * f_api + 2.9492);
                double temp_heating_value_api_a = 1 - (0.01 * y_high) * (sulfur - temp_heating_value_api);
                f_heating_value = f_heating_value * temp_heating_value_api_a +
                                    40.5 * y_high * (sulfur - temp_heating_value_api);
            }
            // All branches end in the same division by 1000, including the capped value, which
            // becomes 49500.
            f_heating_value /= 1000;
            return f_heating_value;
        }

        /// <summary>
        /// Computes a cut's mole composition over the microcuts. Weight yields become mole
        /// fractions yield/MW, normalised to sum 1. A microcut inside the cut's range keeps its
        /// full fraction. One ending at or below the lower bound, or starting at or above the upper
        /// bound, within 0.0001, gets nothing. One straddling a bound gets a share proportional to
        /// its overlapping width; e.g. microcut 300..310 with the cut starting at 305 keeps half.
        /// The shares are then renormalised.
        /// </summary>
        public void getCutComposition(IAfamAssay assay, IAfamCutDescription myCut, CutInfo cutinf)
        {
            // Sets the shared _myAssay field that later conversions on this object read.
            _myAssay = assay;
            cutinf._myCut = myCut; //setting myCut
            int ln = assay.MicroCuts.Cuts.Cuts.Count();
            double[] molWt = GetAfamProps(assay.MicroCuts, "MolecularWeight");
            double[] yield = GetAfamProps(assay.MicroCuts, "CutYieldByWt");
            // Yields arrive as percents; dividing by 100 gives fractions, although the
            // normalisation below cancels any common scale.
            for (int i = 0; i < yield.Count(); i++) yield[i] = yield[i] / 100;
            double[] MolecularFractions = new double[ln];
            double sumfractions = 0;
            for (int j = 0; j < ln; j++)
            {
                MolecularFractions[j] = yield[j] / molWt[j];
                sumfractions += MolecularFractions[j];
            }
            for (int j = 0; j < ln; j++)
                MolecularFractions[j] = MolecularFractions[j] / sumfractions;

            double[] composition = new double[ln];
            double lowerTemp, upperTemp;
            // A bound of type Missing is replaced by the IBP or FBP value, so an open-ended cut
            // runs to the edge of the full boiling range.
            if (myCut.LowerTemperature.VType == AfamValueType.Missing)
                lowerTemp = IBP;
            else
                lowerTemp = myCut.LowerTemperature.ValueSI;
            if (myCut.UpperTemperature.VType == AfamValueType.Missing)
                upperTemp = FBP;
            else
                upperTemp = myCut.UpperTemperature.ValueSI;
            for (int j = 0; j < ln; j++)
            {
                double a = assay.MicroCuts.Cuts.Cuts.ElementAt(j).UpperTemperature.ValueSI;
                double b = assay.MicroCuts.Cuts.Cuts.ElementAt(j).LowerTemperature.ValueSI;
                if (a <= lowerTemp + 0.0001)
                    composition[j] = 0.0;
                else if (upperTemp - 0.0001 <= b)
                    composition[j] = 0.0;
                else if (lowerTemp <= b && a <= upperTemp)
                    composition[j] = MolecularFractions[j];
                else if (b < lowerTemp && lowerTemp < a)
                    composition[j] = (a - lowerTemp) * MolecularFractions[j] / (a - b);
                else if (b < upperTemp && upperTemp < a)
                    composition[j] = (upperTemp - b) * MolecularFractions[j] / (a - b);
            }
            double totalsum = 0.0;
            for (int j = 0; j < ln; j++)
                totalsum += composition[j];
            // When no microcut overlaps the range, all shares are 0 and are left as they are
            // instead of being divided by a zero total.
            if (totalsum == 0.0)
                ;
            else
                for (int j = 0; j < ln; j++)
                    composition[j] = composition[j] / totalsum; //normalizing
            HandleMassVolFractions(composition, cutinf);
            // The normalised shares are copied element by element into cutinf.myMolcomposition
            // after HandleMassVolFractions has used them.
            for (int j = 0; j < composition.Length; j++) cutinf.myMolcomposition[j] = composition[j];
        }

        /// <summary>
        /// Takes the mass, volume and mole compositions straight from the backblend's stored
        /// distillation curves, keyed by the cut's name, instead of deriving them from temperature
        /// bounds; cutinf._myCut must already be set.
        /// </summary>
        public void getCutCompositionBackblend(IAfamAssay assay, CutInfo cutinf)
        {
            _myAssay = assay;
            cutinf.myMasscomposition = assay.BackBlend.StreamDistillationCurves[cutinf._myCut.Name]["mass"];
            cutinf.myVolcomposition = assay.BackBlend.StreamDistillationCurves[cutinf._myCut.Name]["vol"];
            cutinf.myMolcomposition = assay.BackBlend.StreamDistillationCurves[cutinf._myCut.Name]["mol"];
        }

        /// <summary>
        /// Evaluates one property over a cut. It builds a CutInfo sized to the microcut count,
        /// fills its composition from the cut's temperature range, and passes it to EvaluateProp.
        /// </summary>
        public double ReCutProperty(IAfamAssay assay, IAfamPropertyInstance myapi, IAfamCutDescription myCut)
        {
            double myProperty = FEMPTY;
            CutInfo cutinf = new CutInfo(myCut, assay.MicroCuts.Cuts.Cuts.Count());
            getCutComposition(assay, myCut, cutinf);
            myProperty = EvaluateProp(myapi, cutinf);
            return myProperty;
        }

        public double RecutBackblendProperty(IAfamAssay assay, IAfamPropertyInstance myapi, IAfamCutDescription myCut)
        {
            double myProperty = FEMPTY;
            CutInfo cutinf = new CutInfo(myCut, assay.MicroCuts.Cuts.Cuts.Count());
            getCutCompositionBackblend(assay, cutinf);
            myProperty = EvaluateProp(myapi, cutinf);
            return myProperty;
        }

        /// <summary>
        /// The composition is loaded once and shared by all properties. Each property is then
        /// evaluated in parallel and written to its own slot, so the result order follows instList.
        /// </summary>
        public double[] RecutBackblendList(IAfamAssay assay, IAfamCutDescription myCut, IAfamPropertyInstanceList instList)
        {
            double[] retList = new double[instList.PropertyInstances.Count()];
            CutInfo cutinf = new CutInfo(myCut, assay.MicroCuts.Cuts.Cuts.Count());
            getCutCompositionBackblend(assay, cutinf);
            Parallel.For(0, retList.Count(), i =>
            {
                IAfamPropertyInstance api = instList.PropertyInstances.ElementAt(i);
                double myProperty = FEMPTY;
                myProperty = EvaluateProp(api, cutinf);
                retList[i] = myProperty;
            }
            );
            return retList;
        }

        /// <summary>
        /// Evaluates a property for a caller-supplied microcut composition; basis selects how the
        /// composition is read, and the CutInfo carries no cut.
        /// </summary>
        public double SCDReCutProperty(IAfamAssay assay, IAfamPropertyInstance myapi, double[] composition, int basis)
        {
            double myProperty = FEMPTY;
            CutInfo cutinf = new CutInfo(null, assay.MicroCuts.Cuts.Cuts.Count());
            getCutComposition(assay, composition, basis, cutinf);
            myProperty = EvaluateProp(myapi, cutinf);

            return myProperty;
        }

        /// <summary>
        /// Works like the overload above, except for properties whose parameter is a string naming
        /// one of the listed light components. For those, a cut spanning ibp to fbp is created on
        /// the assay and attached to cutinf, so EvaluateProp sees temperature bounds. For any other
        /// parameter the cut stays null.
        /// </summary>
        public double SCDReCutProperty(IAfamAssay assay, IAfamPropertyInstance myapi, double ibp, double fbp, double[] composition, int basis)
        {
            double myProperty = FEMPTY;
            CutInfo cutinf = new CutInfo(null, assay.MicroCuts.Cuts.Cuts.Count());
            getCutComposition(assay, composition, basis, cutinf);
            if (myapi != null && myapi.Parameter != null)
            {
                var clist = new List<string>(new string[]
                { "METHANE",
                "ETHANE",
                "PROPANE",
                "ISOBUTANE",
                "N-BUTANE",
                "ISOPENTANE",
                "N-PENTANE",
                "NITROGEN",
                "CARBON-DIOXIDE",
                "HYDROGEN-SULFIDE",
                "HYDROGEN",
                "CARBON-MONOXIDE",
                "ETHYLENE",
                "AMMONIA",
                "OXYGEN",
                "PROPYLENE",
                "1-BUTENE",
                "1,3-BUTADIENE",
                "ISOBUTYLENE",
                "1-PENTENE",
                "2,2-DIMETHYL-PROPANE",
                "CIS-2-BUTENE",
                "TRANS-2-BUTENE",
                "2-METHYL-1-BUTENE",
                "3-METHYL-1-BUTENE",
                "2-METHYL-1,3-BUTADIENE",
                "HYDROGEN-CHLORIDE",
                "HYDROGEN-FLUORIDE",
                "PENTYLENES"
                });
                if (myapi.Parameter.VType == AfamValueType.String)
                {
                    if (clist.Contains(myapi.Parameter.StringValue))
                    {
                        cutinf._myCut = assay.CreateCut();
                        cutinf._myCut.LowerTemperature.ValueSI = ibp;
                        cutinf._myCut.UpperTemperature.ValueSI = fbp;
                    }
                }
            }

            myProperty = EvaluateProp(myapi, cutinf);

            return myProperty;
        }

        /// <summary>
        /// basis 0 copies the composition as mole fractions, 1 converts it from mass and 2 from
        /// volume; any other value leaves myMolcomposition as constructed. composition needs at
        /// least one entry per microcut.
        /// </summary>
        public void getCutComposition(IAfamAssay assay, double[] composition, int basis, CutInfo cutinf)
        {
            _myAssay = assay;
            cutinf._myCut = null; //setting myCut
            double[] MolecularFractions = null;
            switch (basis)
            {
                case 0:
                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++) cutinf.myMolcomposition[i] = composition[i];
                    break;
                case 1:
                    MolecularFractions = ConvertMassToMol(composition);
                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++) cutinf.myMolcomposition[i] = MolecularFractions[i];
                    break;
                case 2:
                    MolecularFractions = ConvertVolToMol(composition);
                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++) cutinf.myMolcomposition[i] = MolecularFractions[i];
                    break;
            }
            HandleMassVolFractions(cutinf.myMolcomposition, cutinf); //fix the mass and vol fractions
        }

        /// <summary>
        /// Converts mass fractions to mole fractions as mass×100/MW, normalised to sum 1, using
        /// _myAssay's microcut count. For example, masses 0.5 and 0.5 with MW 100 and 200 give 0.5
        /// and 0.25, normalised to about 0.667 and 0.333.
        /// </summary>
        private double[] ConvertMassToMol(double[] masscomposition)
        {
            int ln = _myAssay.MicroCuts.Cuts.Length;
            double[] MolecularFractions = new double[ln];
            try
            {
                double[] molWt = GetAfamMicroCutProps("MolecularWeight");
                double sumfractions = 0;
                for (int i = 0; i < ln; i++)
                {
                    MolecularFractions[i] = masscomposition[i] * 100 / molWt[i];
                    sumfractions += MolecularFractions[i];
                }
                // An all-zero input returns zeros instead of dividing by a zero sum.
                if (sumfractions == 0) return MolecularFractions;
                for (int i = 0; i < ln; i++)
                    MolecularFractions[i] = MolecularFractions[i] / sumfractions;
            }
            catch (Exception e)
            {
                throw e;
            }
            return MolecularFractions;
        }
    }
}
