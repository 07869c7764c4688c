/*
 * Estimates fuel properties for each micro-cut of an assay from correlations on density, molecular
 * weight, boiling temperature and composition, and writes them into assay.MicroCuts. Most Populate
 * methods follow one pattern: take the first MicroCuts property instance with the target name or
 * create one, read per-cut input arrays with GetAfamProps, and, only when AllMicroCutsEmpty
 * returns true for that instance, compute and store one value per cut with CreateAt. Input arrays
 * are indexed by cut position, so they must line up one-to-one with MicroCuts.Cuts. Call order
 * matters: PopulateCarbonByWt reads the HydrogenByWt and CtoHRatioByWt values that
 * PopulateHydrogenByWt and PopulateCTOHRatio write, and PopulateRONMON clears, recomputes, adjusts
 * and then shifts the octane numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Derives one of paraffins, naphthenes or aromatics for a cut as 100 minus the other two,
        /// read from the merged table. For example, a ParaffinsByVol request with 30 naphthenes and
        /// 20 aromatics gives 100 - 30 - 20 = 50. If the two partners sum outside 0 to 100, FEMPTY
        /// is returned.
        /// </summary>
        public double CalulatePNARawInput(IAfamAssay assay, IAfamPropertiesForCutsTable merged, IAfamCutDescription cut, string PropName, bool isWt)
        {
            double logParValue = FEMPTY;
            string PropOne = "ParaffinsByVol";
            string PropTwo = "NaphthenesByVol";
            string PropThr = "AromByVol";
            // isWt selects the weight-based names, so the partners always use the same basis
            // (volume or weight) as each other.
            if (isWt)
            {
                PropOne = "ParaffinsByWt";
                PropTwo = "NaphthenesByWt";
                PropThr = "AromByWt";
            }

            IAfamPropertyInstance propOne = null;
            IAfamPropertyInstance propTwo = null;

            // The Contains checks run in this order and take the first match. A name that matches
            // none of them leaves both instances null, so both partner values stay FEMPTY.
            if (PropName.Contains("ParaffinsBy"))
            {
                propOne = merged.Properties.PropertyInstancesForProperty(PropTwo).FirstOrDefault();
                propTwo = merged.Properties.PropertyInstancesForProperty(PropThr).FirstOrDefault();
            }
            else if (PropName.Contains("NaphthenesBy"))
            {
                propOne = merged.Properties.PropertyInstancesForProperty(PropOne).FirstOrDefault();
                propTwo = merged.Properties.PropertyInstancesForProperty(PropThr).FirstOrDefault();
            }
            else if (PropName.Contains("AromBy"))
            {
                propOne = merged.Properties.PropertyInstancesForProperty(PropOne).FirstOrDefault();
                propTwo = merged.Properties.PropertyInstancesForProperty(PropTwo).FirstOrDefault();
            }

            double one_value = FEMPTY;
            // Only a value whose VType is Defined is used. A missing or undefined partner keeps
            // the FEMPTY sentinel, and that sentinel enters the range test and the subtraction as
            // it is.
            if (propOne != null && merged[cut, propOne] != null)
                if (merged[cut, propOne].VType == AfamValueType.Defined)
                    one_value = merged[cut, propOne].ValueSI;

            double two_value = FEMPTY;
            if (propTwo != null && merged[cut, propTwo] != null)
                if (merged[cut, propTwo].VType == AfamValueType.Defined)
                    two_value = merged[cut, propTwo].ValueSI;

            if (one_value + two_value >= 0.0 &&
                one_value + two_value <= 100.0)
                logParValue = 100.0 - one_value - two_value;

            return logParValue;
        }

        /// <summary>
        /// Computes a refractive index for every micro-cut from centroid boiling temperature,
        /// standard liquid density and molecular weight. Unlike the other Populate methods it does
        /// not check for existing values, so it overwrites each cut's RefractIdx.
        /// </summary>
        private void PopulateRefractiveIndex(IAfamAssay assay)
        {
            if (assay == null) return;

            List<double> refractiveIndex = new List<double>();
            int length = assay.MicroCuts.Cuts.Length;
            try
            {
                double[] densities = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                double[] mws = GetAfamProps(assay.MicroCuts, "MolecularWeight");
                double[] Tcs = GetAfamProps(assay.MicroCuts, "CentroidBoilTemp");
                // densities, mws and Tcs are indexed by cut position, so each array must have at
                // least Cuts.Length entries.
                for (int i = 0; i < length; i++)
                {
                    double refractiveIdx = PC_EstimateRefractIdx(Tcs[i], densities[i], mws[i]);
                    refractiveIndex.Add(refractiveIdx);
                }

                IAfamPropertyInstance PrnIdx = null;
                IEnumerable<IAfamPropertyInstance> PrnIdxs = assay.MicroCuts.Properties.PropertyInstancesForProperty("RefractIdx");
                if (PrnIdxs.Any()) PrnIdx = PrnIdxs.First(); else
                {
                    // The 293.15 parameter is set only when the instance is newly created; an
                    // existing RefractIdx instance keeps its own parameter.
                    PrnIdx = assay.MicroCuts.Properties.CreatePropertyInstance("RefractIdx");
                    PrnIdx.Parameter.ValueSI = 293.15;
                }

                int i1 = 0;
                // Enumerating Cuts.Cuts with the counter i1 assumes this order matches the
                // positional order used to build refractiveIndex.
                foreach (var currentMicroCut in assay.MicroCuts.Cuts.Cuts)
                {
                    IAfamPropertyValue microValue = assay.MicroCuts.CreateAt(currentMicroCut, PrnIdx);
                    microValue.ValueSI = refractiveIndex[i1];

                    i1++;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills SmokePt for every micro-cut from density and mid-boiling temperature, but only
        /// when no micro-cut has a SmokePt value yet.
        /// </summary>
        private void PopulateSmokePoint(IAfamAssay assay)
        {
            try
            {
                IAfamUnitValue C = _unitTable.FindDimension("Temperature").FindValue("C");
                IEnumerable<IAfamPropertyInstance> mergedSmkPts = assay.MergedRawData.Properties.PropertyInstancesForProperty("SmokePt");
                IAfamPropertyInstance MicorSmkPt = null;
                IEnumerable<IAfamPropertyInstance> microSmkPts = assay.MicroCuts.Properties.PropertyInstancesForProperty("SmokePt");
                if (microSmkPts.Any()) MicorSmkPt = microSmkPts.First(); else MicorSmkPt = assay.MicroCuts.Properties.CreatePropertyInstance("SmokePt");
                double[] densities = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");

                if (AllMicroCutsEmpty(assay, MicorSmkPt))
                {
                    int index = 0;
                    foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
                    {
                        // The temperature is requested in the C unit, which is why the correlation
                        // adds 273.15 to it.
                        double temp = GetMidBoilingTemp(C, cut, assay);

                        // 141500 / density - 131.5 is the API gravity formula for a density in
                        // kg/m³. For density 800 and temp 200 this gives 0.839 * 45.375 +
                        // 0.0182634 * 473.15 - 22.97 ≈ 23.74, which is then divided by 1000 to
                        // about 0.0237.
                        double saltingpoint = 0.839 * (141500 / densities[index] - 131.5) + 0.0182634 * (temp + 273.15) - 22.97;
                        double smokingpoint = saltingpoint / 1000.0;
                        // Negative results are clamped to a tiny positive number, so a stored
                        // smoke point is never below zero.
                        if (smokingpoint < 0) smokingpoint = 0.000000001;

                        IAfamPropertyValue currentValue = assay.MicroCuts.CreateAt(cut, MicorSmkPt);
                        currentValue.ValueSI = smokingpoint;
                        index++;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills FreezePoint for each micro-cut as a composition-weighted mix of three
        /// molecular-weight correlations. It returns early, after making sure the instance exists,
        /// if any micro-cut already has a value.
        /// </summary>
        private void PopulateFreezePoint(IAfamAssay assay)
        {
            try
            {
                IAfamPropertyInstance MicorSubProp = null;
                IEnumerable<IAfamPropertyInstance> fzPts = assay.MergedRawData.Properties.PropertyInstancesForProperty("FreezePoint");
                IEnumerable<IAfamPropertyInstance> microPts = assay.MicroCuts.Properties.PropertyInstancesForProperty("FreezePoint");
                if (microPts.Any()) MicorSubProp = microPts.First(); else MicorSubProp = assay.MicroCuts.Properties.CreatePropertyInstance("FreezePoint");

                if (!AllMicroCutsEmpty(assay, MicorSubProp)) return;
                int currentIndex = assay.MicroCuts.Properties.IndexOf(MicorSubProp);

                IEnumerable<IAfamPropertyInstance> mws = assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight");
                // Each column index stays -1 when its property is absent, which leaves the
                // matching per-cut input at FEMPTY.
                int mwIdx = -1;
                if (mws.Any()) mwIdx = assay.MicroCuts.Properties.IndexOf(mws.First());

                IEnumerable<IAfamPropertyInstance> parIns = assay.MicroCuts.Properties.PropertyInstancesForProperty("ParaffinsByWt");
                int l = -1;
                if (parIns.Any()) l = assay.MicroCuts.Properties.IndexOf(parIns.First());

                IEnumerable<IAfamPropertyInstance> napIns = assay.MicroCuts.Properties.PropertyInstancesForProperty("NaphthenesByWt");
                int n = -1;
                if (napIns.Any()) n = assay.MicroCuts.Properties.IndexOf(napIns.First());

                IEnumerable<IAfamPropertyInstance> aroIns = assay.MicroCuts.Properties.PropertyInstancesForProperty("AromByWt");
                int a = -1;
                if (aroIns.Any()) a = assay.MicroCuts.Properties.IndexOf(aroIns.First());

                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    double wtPar = FEMPTY;
                    double wtNap = FEMPTY;
                    double wtArom = FEMPTY;
                    double mw = FEMPTY;
                    double frzPt = FEMPTY;

                    if (l > -1)
                    {
                        IAfamPropertyValue matchVal = assay.MicroCuts[i, l];
                        if (matchVal != null && matchVal.VType != AfamValueType.Undefined)
                            wtPar = matchVal.ValueSI;
                    }
                    if (n > -1)
                    {
                        IAfamPropertyValue matchVal = assay.MicroCuts[i, n];
                        if (matchVal != null && matchVal.VType != AfamValueType.Undefined)
                            wtNap = matchVal.ValueSI;
                    }
                    if (a > -1)
                    {
                        IAfamPropertyValue matchVal = assay.MicroCuts[i, a];
                        if (matchVal != null && matchVal.VType != AfamValueType.Undefined)
                            wtArom = matchVal.ValueSI;
                    }
                    if (mwIdx > -1)
                    {
                        IAfamPropertyValue matchVal = assay.MicroCuts[i, mwIdx];
                        if (matchVal != null && matchVal.VType != AfamValueType.Undefined)
                            mw = matchVal.ValueSI;
                    }

                    //calcualte
                    double frzPtN = FEMPTY;
                    double frzPtI = FEMPTY;
                    double frzPtA = FEMPTY;

                    // Each correlation yields kelvin. For example, with mw 200 the frzPtN line
                    // gives 397 - exp(6.5096 - 0.14187 * 200^0.47) ≈ 397 - 121.3 ≈ 275.7 K, about
                    // 2.6 °C after the subtraction below.
                    if (mw != FEMPTY)
                    {
                        frzPtN = 397.0 - Math.Exp(6.5096 - 0.14187 * Math.Pow(mw, 0.47));
                        frzPtI = 370.0 - Math.Exp(6.52504 - 0.04945 * Math.Pow(mw, 2.0 / 3.0));
                        frzPtA = 375.0 - Math.Exp(6.53599 - 0.04912 * Math.Pow(mw, 2.0 / 3.0));
                    }

                    // The 273.15 subtraction also runs when mw is missing, but those shifted
                    // sentinels are only used when mw is defined.
                    frzPtN -= 273.15;
                    frzPtI -= 273.15;
                    frzPtA -= 273.15;

                    // The weights are percentages, so dividing by 100 gives a weighted average
                    // when paraffins, naphthenes and aromatics sum to 100. If any input is
                    // missing, FEMPTY is stored for that cut.
                    if (mw != FEMPTY && wtPar != FEMPTY &&
                        wtNap != FEMPTY &&
                        wtArom != FEMPTY)
                        frzPt = (wtPar * frzPtN + wtNap * frzPtI + wtArom * frzPtA) / 100;

                    IAfamPropertyValue currentValue = assay.MicroCuts.CreateAt(i, currentIndex);
                    currentValue.ValueSI = frzPt;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills AnilinePoint for each micro-cut from API gravity and mid-boiling temperature, only
        /// when no micro-cut has a value yet.
        /// </summary>
        private void PopulateAnilinePoint(IAfamAssay assay)
        {
            try
            {
                IAfamUnitValue F = _unitTable.FindDimension("Temperature").FindValue("C");
                double[] densities = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                double[] rs = GetAfamProps(assay.MicroCuts, "RefractIdx");
                double[] mws = GetAfamProps(assay.MicroCuts, "MolecularWeight");

                IEnumerable<IAfamPropertyInstance> mergedAnPts = assay.MergedRawData.Properties.PropertyInstancesForProperty("AnilinePoint");
                IAfamPropertyInstance MicorAnPt = null;
                IEnumerable<IAfamPropertyInstance> microAnPts = assay.MicroCuts.Properties.PropertyInstancesForProperty("AnilinePoint");
                if (microAnPts.Any()) MicorAnPt = microAnPts.First(); else MicorAnPt = assay.MicroCuts.Properties.CreatePropertyInstance("AnilinePoint");

                if (AllMicroCutsEmpty(assay, MicorAnPt))
                {
                    int ind = assay.MicroCuts.Properties.IndexOf(MicorAnPt);

                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                    {
                        IAfamCutDescription currentCut = assay.MicroCuts.Cuts[i];
                        double mid_v_temp = GetMidBoilingTemp(F, currentCut, assay);
                        double rho = densities[i];
                        // Converts the temperature from the C unit to kelvin and then to Rankine
                        // by multiplying by 1.8.
                        mid_v_temp = (mid_v_temp + 273.15) * 1.8;

                        double api1 = 141500.0 / rho - 131.5;
                        // Math.Pow(x, 0) is 1, so the first term is 0.4 times API gravity. The
                        // result is then converted from °F to °C with an offset of 15. For density
                        // 800 and 200 °C (851.67 °R): 18.15 + 269.98 - 298 = -9.87, then (-9.87 -
                        // 32) / 1.8 + 15 ≈ -8.26.
                        double anilinePoint = 0.4 * api1 * Math.Pow(mid_v_temp, 0) + 0.317 * mid_v_temp - 298;
                        anilinePoint = (anilinePoint - 32) / 1.8 + 15;

                        IAfamPropertyValue currentValue = assay.MicroCuts.CreateAt(i, ind);
                        currentValue.ValueSI = anilinePoint;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills CloudPoint for each micro-cut through PC_Blend_EstimateCloudPt, only when no
        /// micro-cut has a value yet.
        /// </summary>
        private void PopulateCloudPoint(IAfamAssay assay)
        {
            try
            {
                IAfamUnitValue F = _unitTable.FindDimension("Temperature").FindValue("C");
                IEnumerable<IAfamPropertyInstance> blendCPs = assay.MergedRawData.Properties.PropertyInstancesForProperty("CloudPoint");
                IAfamPropertyInstance microCutCP = null;
                IEnumerable<IAfamPropertyInstance> microCPs = assay.MicroCuts.Properties.PropertyInstancesForProperty("CloudPoint");
                //Addditional densities info to calcuate cloud point
                double[] densities = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                if (microCPs.Any()) microCutCP = microCPs.First(); else microCutCP = assay.MicroCuts.Properties.CreatePropertyInstance("CloudPoint");

                if (AllMicroCutsEmpty(assay, microCutCP))
                {
                    int currentIndex = assay.MicroCuts.Properties.IndexOf(microCutCP);
                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                    {
                        IAfamCutDescription currentCut = assay.MicroCuts.Cuts[i];
                        double result = FEMPTY;
                        double temp1 = GetMidBoilingTemp(F, currentCut, assay);
                        //  addition for CPBC, density at 60F needed
                        double inParValue = densities[i] / NBS_RO60;
                        // result starts as FEMPTY, and whatever the routine leaves in it is
                        // stored, so a cut it cannot estimate keeps the sentinel.
                        PC_Blend_EstimateCloudPt(temp1, inParValue, ref result);

                        IAfamPropertyValue currentValue = assay.MicroCuts.CreateAt(i, currentIndex);
                        currentValue.ValueSI = result;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills HydrogenByWt for each micro-cut from an estimated carbon-to-hydrogen weight ratio
        /// together with sulfur and nitrogen content, only when no micro-cut has a value yet.
        /// </summary>
        private void PopulateHydrogenByWt(IAfamAssay assay)
        {
            try
            {
                IAfamUnitValue F = _unitTable.FindDimension("Temperature").FindValue("C");
                IEnumerable<IAfamPropertyInstance> hwts = assay.MergedRawData.Properties.PropertyInstancesForProperty("HydrogenByWt");
                IAfamPropertyInstance MicroHwt = null;
                IEnumerable<IAfamPropertyInstance> microHs = assay.MicroCuts.Properties.PropertyInstancesForProperty("HydrogenByWt");
                if (microHs.Any()) MicroHwt = microHs.First(); else MicroHwt = assay.MicroCuts.Properties.CreatePropertyInstance("HydrogenByWt");
                double[] densities = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                double[] sulfur = GetAfamProps(assay.MicroCuts, "SulfurByWt");
                double[] nitrogen = GetAfamProps(assay.MicroCuts, "NitrogenByWt");
                if (AllMicroCutsEmpty(assay, MicroHwt))
                {
                    int ind = assay.MicroCuts.Properties.IndexOf(MicroHwt);

                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                    {
                        IAfamCutDescription currentCut = assay.MicroCuts.Cuts[i];
                        double hydrogen_wt = FEMPTY;
                        double CtoHRatio = FEMPTY;
                        double mid_v_temp = GetMidBoilingTemp(F, currentCut, assay);
                        mid_v_temp += 273.15;
                        double inParValue = densities[i] / NBS_RO60;
                        // The mid-boiling temperature is passed in kelvin after the 273.15 shift
                        // above.
                        PC_Blend_estimateCtoHRatio(mid_v_temp, inParValue, ref CtoHRatio);
                        double sulfur_wt = sulfur[i];
                        double nitrogen_wt = nitrogen[i];
                        if (CtoHRatio != FEMPTY && !Double.IsNaN(CtoHRatio))
                        {
                            // Missing sulfur or nitrogen counts as zero, so only a usable C/H
                            // ratio is required.
                            if (sulfur_wt == FEMPTY) sulfur_wt = 0;
                            if (nitrogen_wt == FEMPTY) nitrogen_wt = 0;
                            // Carbon and hydrogen share what is left after sulfur and nitrogen,
                            // and carbon equals ratio times hydrogen, so H = (100 - S - N) / (1 +
                            // ratio). For example, S 2, N 0.5 and ratio 6.5 give 97.5 / 7.5 = 13.
                            hydrogen_wt = (100 - sulfur_wt - nitrogen_wt) / (1 + CtoHRatio);
                        }

                        IAfamPropertyValue currentValue = assay.MicroCuts.CreateAt(i, ind);
                        currentValue.ValueSI = hydrogen_wt;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills CtoHRatioByWt for each micro-cut from its upper cut temperature and density, only
        /// when no micro-cut has a value yet.
        /// </summary>
        private void PopulateCTOHRatio(IAfamAssay assay)
        {
            try
            {
                IAfamUnitValue F = _unitTable.FindDimension("Temperature").FindValue("C");
                IEnumerable<IAfamPropertyInstance> mCTOHs = assay.MergedRawData.Properties.PropertyInstancesForProperty("CtoHRatioByWt");
                IAfamPropertyInstance MicroCTOH = null;
                IEnumerable<IAfamPropertyInstance> microCTOHs = assay.MicroCuts.Properties.PropertyInstancesForProperty("CtoHRatioByWt");
                if (microCTOHs.Any()) MicroCTOH = microCTOHs.First(); else MicroCTOH = assay.MicroCuts.Properties.CreatePropertyInstance("CtoHRatioByWt");
                double[] densities = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");

                if (AllMicroCutsEmpty(assay, MicroCTOH))
                {
                    int ind = assay.MicroCuts.Properties.IndexOf(MicroCTOH);
                    double prev_result = FEMPTY;

                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                    {
                        IAfamCutDescription currentCut = assay.MicroCuts.Cuts[i];
                        double result = FEMPTY;
                        double upper_temp = assay.MicroCuts.Cuts.Cuts.ElementAt(i).UpperTemperature.ValueSI;
                        double inParValue = densities[i] / NBS_RO60;
                        PC_Blend_estimateCtoHRatio(upper_temp + 273.15, inParValue, ref result);
                        // From the seventh cut on, a ratio lower than the previous one is replaced
                        // by 1.005 times the previous, so the series keeps rising. For example, a
                        // previous value of 7.0 and a new 6.8 give 7.035.
                        if (result < prev_result && i > 5) result = 1.005 * prev_result;
                        prev_result = result;
                        // The first cut is forced to 3.837 after prev_result is saved, so cut 1 is
                        // compared against the computed value, not 3.837.
                        if (i == 0) result = 3.837;

                        IAfamPropertyValue currentValue = assay.MicroCuts.CreateAt(i, ind);
                        currentValue.ValueSI = result;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Derives CarbonByWt as HydrogenByWt times CtoHRatioByWt for each micro-cut, so both must
        /// be filled first. For example, 13 * 6.5 = 84.5. It is not wrapped in try/catch like the
        /// others.
        /// </summary>
        private void PopulateCarbonByWt(IAfamAssay assay)
        {
            double[] carbonValues = GetAfamProps(assay.MicroCuts, "CarbonByWt");
            // Any existing non-FEMPTY carbon value stops the whole method, so existing data is
            // never partly overwritten.
            if (carbonValues != null)
                foreach (double value in carbonValues)
                    if (value != FEMPTY) return;

            double[] hyds = GetAfamProps(assay.MicroCuts, "HydrogenByWt");
            double[] htocs = GetAfamProps(assay.MicroCuts, "CtoHRatioByWt");

            IAfamPropertyInstance carbonProperty = assay.MicroCuts.Properties.PropertyInstancesForProperty("CarbonByWt").FirstOrDefault();
            if (carbonProperty == null) carbonProperty = assay.MicroCuts.Properties.CreatePropertyInstance("CarbonByWt");

            int i = 0;
            foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
            {
                double hydVal = hyds[i];
                double htocVal = htocs[i];
                // Cuts missing either input are skipped and left without a carbon value, while the
                // index still advances to stay aligned with the arrays.
                if (hydVal == FEMPTY || htocVal == FEMPTY)
                {
                    i++;
                    continue;
                }
                double carbVal = hydVal * htocVal;

                IAfamPropertyValue carbonValue = GetPropertyValue(assay.MicroCuts, cut, carbonProperty);
                carbonValue.SetValueSI(carbVal, false);
                i++;
            }
        }

        /// <summary>
        /// Fills FlashPoint for each micro-cut from a reciprocal correlation on mid-boiling
        /// temperature in kelvin, only when no micro-cut has a value yet.
        /// </summary>
        private void PopulateFlashPoint(IAfamAssay assay)
        {
            try
            {
                IAfamUnitValue K = _unitTable.FindDimension("Temperature").FindValue("K");
                List<double> flashPoints = new List<double>();

                IAfamPropertyInstance MicroFlash = null;
                IEnumerable<IAfamPropertyInstance> mFlashes = assay.MergedRawData.Properties.PropertyInstancesForProperty("FlashPoint");
                IEnumerable<IAfamPropertyInstance> microFlashes = assay.MicroCuts.Properties.PropertyInstancesForProperty("FlashPoint");
                if (microFlashes.Any()) MicroFlash = microFlashes.First(); else MicroFlash = assay.MicroCuts.Properties.CreatePropertyInstance("FlashPoint");

                if (AllMicroCutsEmpty(assay, MicroFlash))
                {
                    int ind = assay.MicroCuts.Properties.IndexOf(MicroFlash);

                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                    {
                        IAfamCutDescription currentCut = assay.MicroCuts.Cuts[i];
                        double result = FEMPTY;
                        double mid_v_temp = GetMidBoilingTemp(K, currentCut, assay);
                        if (mid_v_temp > 0)
                        {
                            // The correlation yields 1/FP in kelvin. At 473.15 K: -0.024209 +
                            // 0.0060224 + 0.021099 ≈ 0.0029124, so FP ≈ 343.4 K, about 70.2 °C.
                            result = -0.024209 + 2.84947 / mid_v_temp + 0.0034254 * Math.Log(mid_v_temp);
                            result = 1 / result;
                        }
                        // Results outside -25 to 600 °C are stored as FEMPTY, and only valid
                        // results are converted to °C.
                        if (result - 273.15 < -25 || result - 273.15 > 600)
                            result = FEMPTY;
                        if (result != FEMPTY) result -= 273.15;
                        IAfamPropertyValue currentValue = assay.MicroCuts.CreateAt(i, ind);
                        currentValue.ValueSI = result;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills PourPoint for each micro-cut from kinematic viscosity at 38, density and molecular
        /// weight, only when no micro-cut has a value yet. Results are written with SetValueSI(...,
        /// false).
        /// </summary>
        private void PopulatePourPoint(IAfamAssay assay)
        {
            try
            {
                IAfamUnitValue C = _unitTable.FindDimension("Temperature").FindValue("C");
                IEnumerable<IAfamPropertyInstance> pps = assay.MergedRawData.Properties.PropertyInstancesForProperty("PourPoint");
                IAfamPropertyInstance MicroPour = null;
                IEnumerable<IAfamPropertyInstance> microPPS = assay.MicroCuts.Properties.PropertyInstancesForProperty("PourPoint");
                if (microPPS.Any()) MicroPour = microPPS.First(); else MicroPour = assay.MicroCuts.Properties.CreatePropertyInstance("PourPoint");
                double[] densities = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                double[] mws = GetAfamProps(assay.MicroCuts, "MolecularWeight");

                if (AllMicroCutsEmpty(assay, MicroPour))
                {
                    int ind = assay.MicroCuts.Properties.IndexOf(MicroPour);

                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                    {
                        IAfamCutDescription currentCut = assay.MicroCuts.Cuts[i];
                        double result = FEMPTY;
                        double scg = densities[i];
                        double mw = mws[i];
                        // The lookup runs once per cut: it reuses a KinematicViscosity instance
                        // whose parameter is within Tol of 38, and otherwise creates a new
                        // instance.
                        IEnumerable<IAfamPropertyInstance> kpses = assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");
                        IAfamPropertyInstance kpsInstance = null;
                        if (kpses.Any())
                        {
                            bool is38C = false;
                            foreach (IAfamPropertyInstance currentKPS in kpses)
                            {
                                if (Math.Abs(currentKPS.Parameter.ValueSI - 38.0) < AFAMPreDefineValue.Tol)
                                {
                                    is38C = true;
                                    kpsInstance = currentKPS;
                                    break;
                                }
                            }
                            if (!is38C)
                                kpsInstance = assay.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                        }
                        else
                        {
                            kpsInstance = assay.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                        }

                        // The parameter is set to 38 whether the instance was found or newly
                        // created, so ReCutProperty always evaluates viscosity at that parameter.
                        kpsInstance.Parameter.ValueSI = 38.0;

                        double kPS38 = ReCutProperty(assay, kpsInstance, currentCut);

                        if (kPS38 != FEMPTY && scg != FEMPTY && mw != FEMPTY)
                        {
                            // Density is divided by 1000 before the call, and the kelvin result is
                            // shifted to °C. If viscosity, density or molecular weight is missing,
                            // FEMPTY is stored.
                            result = PC_Aspen_estimatePourPoint(kPS38, scg / 1000, mw);
                            result -= 273.15;
                        }

                        IAfamPropertyValue currentValue = assay.MicroCuts.CreateAt(i, ind);
                        currentValue.SetValueSI(result, false);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
         /// <summary>
         /// Recomputes research, motor and DON octane values for the micro-cuts, then applies
         /// pure-component adjustments and optionally shifts them to bulk targets. First() requires
         /// a RONClear instance to exist in MicroCuts.
         /// </summary>
         public void PopulateRONMON(IAfamAssay assay, double bulkRON, double bulkMON)
        {
           IAfamPropertyInstance RonClearPi = assay.MicroCuts.Properties.PropertyInstancesForProperty("RONClear").First();
           foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> kvp  in assay.MicroCuts.ValuesForProperty(RonClearPi))
            {
                // Every RONClear value that is not Undefined is reset to FEMPTY before PopulateRON
                // runs.
                if (kvp.Value.VType != AfamValueType.Undefined) kvp.Value.ValueSI = FEMPTY;
            }

            PopulateRON(assay, true);
            PopulateMON(assay);
            PopulateDON(assay);

            // The pure-cut index is stored in the shared _pureIndex field before the
            // PureComponentRONMON calls run.
            _pureIndex = FindPureCutIndex(assay);

            PureComponentRONMON(assay, "RONClear");
            PureComponentRONMON(assay, "MONClear");

            PureComponentRONMON(assay, "DONClear");
            // A bulk target equal to FEMPTY means no shift for that property.
            if (bulkRON != FEMPTY)
                ShiftOneProperty(assay, "RONClear", bulkRON);
            if (bulkMON != FEMPTY)
                ShiftOneProperty(assay, "MONClear", bulkMON);
        }

        /// <summary>
        /// Applies PureComponentPropertyAdjust to one octane property, using CutYieldByVol and
        /// VolumeComposition as the yield and composition property names.
        /// </summary>
        private void PureComponentRONMON(IAfamAssay assay, string propName)
        {
            PureComponentPropertyAdjust(assay, propName, "CutYieldByVol", "VolumeComposition");
        }
    }
}
