/*
 * Computes properties of a recut, described by a CutInfo, from per-microcut assay data. Each
 * property is blended over microcuts using the cut's mass, mole or volume composition, and an
 * empirical correlation is used when too little blended data exists. The helpers return arrays
 * aligned index for index with the assay's microcut list, so every composition, yield and
 * temperature array here must share that order. Microcut 0 often gets light-end handling from GC
 * or component data, and FEMPTY marks a missing value in every input and result. Composition also
 * sets UseGCDataInRecut on the shared assay as a side effect.
 */
using System;
using System.Collections.Generic;
using BelneLia.TorroRex.Infrastructure;
using System.Linq;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region Methods

        /// <summary>
        /// Mass-weighted blend of a microcut property, with index 0 left out of the main loop so
        /// light ends can be added from component data. Xl sums the mass fractions that carried a
        /// value and is the quantity checked against MinTreshold; Xu is the weighted sum and is not
        /// divided by Xl unless the light-end step below runs.
        /// </summary>
        private Double MassBlendWithGC(string propName, CutInfo cutinf, Double MinTreshold, IAfamPropertyInstance api = null)
        {
            Double Xu = 0;
            Double Xl = 0;

            // call massblend with light end substraction
            double[] myblendArray = GetAfamMicroCutProps(propName, api);
            if (myblendArray == null)
                return FEMPTY;

            // Starts at 1 because microcut 0 is handled through the light-end component list
            // instead of its own blended value; a microcut is skipped when either its mass
            // fraction or its property value is FEMPTY.
            for (int i = 1; i < myblendArray.Count(); ++i)
            {
                if (cutinf.myMasscomposition[i] == FEMPTY || myblendArray[i] == FEMPTY)
                    continue;
                Xl += cutinf.myMasscomposition[i];
                Xu += cutinf.myMasscomposition[i] * myblendArray[i];
            }

            // One entry per position in LightEndCompList; the ratio for light-end component i is
            // CtoHRatio[i], so this table must stay in the same order as that list and be at least
            // as long.
            double[] CtoHRatio = {3.00, 4.00, 4.50, 4.80, 4.80, 5.00,
                                     0.00, 0.00, 0.00, 0.00, 0.00, 6.00,
                                     0.00, 0.00, 6.00, 6.00, 8.00, 6.00,
                                     6.00, 5.00, 6.00, 6.00, 6.00, 6.00,
                                     7.50, 0.00, 0.00, 5.30};

            if (cutinf.myMasscomposition[0] > 1e-9)
            {
                Double[] Zl = new Double[LightEndCompList.Count()];
                for (int i = 0; i < LightEndCompList.Count(); i++)
                {
                    // Mass composition of each light-end component in this cut, turned from
                    // percent into a fraction so it adds directly to the mass fractions in Xl.
                    Zl[i] = EvaluateProp(null, cutinf, "MassComposition",
                        LightEndCompList[i], FEMPTY, 0) / 100.0;
                }
                double Zlsum = Zl.Sum();
                // Only C-to-H ratio properties get the light-end correction; every other property
                // keeps the plain sum from the loop above.
                if (Zlsum > 0.0 && propName.Contains("CtoHRatioByWt"))
                {
                    double myProp = 0;
                    for (int i = 0; i < LightEndCompList.Count(); i++)
                    {
                        myProp += Zl[i] * CtoHRatio[i] / Zlsum;
                    }
                    // Mixes the heavy part and the light ends by weight. Example: Xl=0.9, Xu=5.4,
                    // Zlsum=0.05, myProp=4 gives (5.4+0.2)/0.95 ≈ 5.895. The threshold check below
                    // still uses Xl alone.
                    if(Xl + Zlsum > 0.0)
                        Xu = (Xu + myProp * Zlsum) / (Xl + Zlsum);
                }
            }

            if (Xl < MinTreshold)
                return FEMPTY;
            return Xu;
        }

        /// <summary>
        /// Volume-weighted sum of the microcut aniline points over all microcuts, microcut 0
        /// included, with no division by the volume total. The microcut values are converted from
        /// kelvin to Celsius only when the sum is above 1e-8; a sum that small, or a missing
        /// property array, gives FEMPTY.
        /// </summary>
        private Double AnilinPt(int method, CutInfo cutinf)
        {
            Double Xu = 0;

            double[] myblendArray = GetAfamMicroCutProps("AnilinePoint", null);
            if (myblendArray == null)
                return FEMPTY;

            for (int i = 0; i < myblendArray.Length; ++i)
            {
                if (cutinf.myVolcomposition[i] != FEMPTY)
                    if (myblendArray[i] != FEMPTY)
                        Xu = Xu + cutinf.myVolcomposition[i] * myblendArray[i];
            }

            return Xu > 1.00e-8 ? Xu -= 273.15 : FEMPTY;
        }
        /// <summary>
        /// Returns the product of the aniline point in Fahrenheit and the API gravity, or FEMPTY
        /// when either the aniline point or the standard liquid density is missing.
        /// </summary>
        private Double RecutAnilineGravityProduct(CutInfo cutinf)
        {
            Double Xu = AnilinPt(0, cutinf);
            double api60F = ReCutStdLiquidDensity(cutinf);
            // The density is checked for FEMPTY before scaling, so a missing value is never
            // divided.
            if (api60F != FEMPTY)
                api60F /= NBS_RO60;

            if (api60F != FEMPTY && Xu != FEMPTY)
            {
                Xu = Xu * 9.0 / 5.0 + 32; // #NIST 800-28 - 4.2.6
                api60F *= 998.995;
                // API gravity 141.5/SG − 131.5, written with the scaled density multiplied by
                // 1000, which is why the numerator is 141500.
                Double api = 141500 / (api60F) - 131.5;
                Xu = api * Xu;
            }
            else
                Xu = FEMPTY;
            return Xu;
        }

        /// <summary>
        /// Blends cloud points through the index exp(0.035·T°F), weighted by volume fraction, then
        /// inverts the index. The correlation below is used instead when the blended microcuts
        /// cover less than 0.95 of the volume or when the blended index is not positive.
        /// </summary>
        private Double CloudPt(int method, CutInfo cutinf)
        {
            Double Xu = 0;
            Double Z;
            bool EstimateValue = true;
            Double Ztol = 0.0;

            double[] ret = GetAfamMicroCutProps("CloudPoint", null);
            if (ret == null)
                return FEMPTY;

            for (int i = 0; i < ret.Length; ++i)
            {
                Double tmp;
                // Values below COMPTOL are treated like missing data and add nothing to either the
                // index sum or the volume coverage Ztol.
                if (ret[i] < COMPTOL)
                    continue;
                if (cutinf.myVolcomposition[i] != FEMPTY)
                    if (ret[i] != FEMPTY)
                    {
                        // Kelvin to Fahrenheit. Example: 300 K becomes 26.85 °C, which is 80.33
                        // °F, giving an index of exp(2.81) ≈ 16.6.
                        tmp = ((ret[i] - 273.15) * 1.8 + 32);
                        Z = Math.Exp(0.035 * tmp);
                        Xu = Xu + cutinf.myVolcomposition[i] * Z;
                        Ztol += cutinf.myVolcomposition[i];
                    }
            }
            // With partial coverage, setting Xu to zero forces the correlation branch, because the
            // check that follows needs Xu above 1e-8.
            if (Ztol < 0.95)
                Xu = 0.0;
            if (Xu > 1.0e-8)
            {
                // Inverts the index, ln(sum)/0.035, to get °F, then converts to °C.
                Xu = Math.Log(Xu) / 0.035;            //F
                Xu = (Xu - 32) / 1.8;             //C
                EstimateValue = false;
            }

            if (EstimateValue)
            {
                // Correlation inputs are the cut's centroid boiling temperature in °C and its
                // standard liquid density; if either is FEMPTY the result is FEMPTY.
                double bp = EvaluateProp(null, cutinf, "CentroidBoilTemp", null, FEMPTY);
                double dens = EvaluateProp(null, cutinf, "StdLiquidDensity", null, FEMPTY);
                if (bp != FEMPTY && dens != FEMPTY)
                {
                    dens /= NBS_RO60;
                    // Converts °C to degrees Rankine, (T+273.15)·1.8, for the log-based
                    // correlation; the result is converted from Rankine back to °C after the power
                    // of 10.
                    bp = (bp+273.15)*1.8;
                    Xu = -7.41 + 5.49 * Math.Log10(bp) - 0.712 * Math.Pow(bp, 0.315) - 0.133 * dens;
                    Xu = Math.Pow(10, Xu)/1.8 - 273.15;
                }
                else
                    Xu = FEMPTY;
            }

            return Xu;
        }
        /// <summary>
        /// True vapour pressure is first taken as a volume blend that needs 0.95 coverage. When
        /// that gives a negative value, it is rebuilt from each microcut's upper boiling point and
        /// its share of the cut's yield.
        /// </summary>
        private Double ReCutTVP(CutInfo cutinf)
        {
            Double TVP = FEMPTY;
            TVP = VolumeBlend("TVP", cutinf, 0.95);

            if (TVP < 0.0)
            {
                Double Return = 0.0;
                Double VPlog;
                // Upper boundaries in kelvin. The fallback loop indexes these by the length of the
                // volume yield array, so both must list the microcuts in the same order and count.
                double[] UpperBoilingPoint = GetAfamMicroCutFBP();
                double[] myyield = GetAfamMicroCutProps("CutYieldByVol", null);
                // Yields normalised to the microcuts that take part in this cut (see GetCutYield),
                // so Vol is normally 1, or 0 when none of them has yield.
                double[] myyieldMC = GetCutYield(myyield, cutinf);

                if (myyieldMC != null)
                {
                    double Vol = 0;

                    for (int i = 0; i < myyield.Count(); ++i)
                    {
                        Vol += myyieldMC[i];
                    }

                    if (Vol > 0.0)
                    {
                        for (int i = 0; i < myyield.Count(); ++i)
                        {
                            Double Val = FEMPTY;
                            

                            Val = UpperBoilingPoint[i];
                            if (Val != FEMPTY && !Double.IsNaN(Val))
                            {
                                // Boundaries of 1392 or more are skipped; the formula's
                                // denominator 1393−Val would go to zero or below.
                                if (Val < 1392)
                                {
                                    // Example: Val=400 gives 4·359/993 ≈ 1.446, so the exponent is
                                    // 3.204·(1−1.446) ≈ −1.429 and VPlog ≈ 0.0372.
                                    double HoldingVal = 3.204 * (1 - 4 * (Val - 41) / (1393 - Val));

                                    VPlog = Math.Pow(10.0, HoldingVal);

                                    if (VPlog != FEMPTY && !Double.IsNaN(VPlog))
                                    {
                                        if (VPlog > 0.0)
                                        {
                                            Return = Return + VPlog * 100.0 * myyieldMC[i] / Vol;
                                        }
                                    }

                                }

                            }
                        }
                    }
                    // Once a yield array exists, the fallback result replaces the blend even when
                    // it stays 0.0 (zero total yield); with no yield array, the negative blend
                    // value is returned unchanged.
                    TVP = Return;
                }

            }

            return TVP;
        }

        /// <summary>
        /// Reid vapour pressure from an index blend that needs 0.95 coverage. When that is
        /// negative, it is converted from the recut TVP, provided TVP is neither FEMPTY nor NaN;
        /// otherwise the negative blend value is returned.
        /// </summary>
        private Double ReCutRVP(CutInfo cutinf)
        {
            Double RVP = FEMPTY;
            RVP = RVPIndexBlend("RVP", cutinf, 0.95);

            if (RVP < 0.0)
            {
                Double TVPtemp = ReCutTVP(cutinf);
                if (TVPtemp != FEMPTY && !Double.IsNaN(TVPtemp))
                {
                    RVP = PC_Aspen_API_RVP(TVPtemp);
                }


            }
            return RVP;
        }
        /// <summary>
        /// Upper boundary temperature of each microcut, converted to kelvin. A boundary that is not
        /// a double counts as 0 °C, so it becomes 273.15. A boundary equal to FBP is replaced by
        /// the assay's FinalBoilingPoint when that value is valid.
        /// </summary>
        private Double[] GetAfamMicroCutFBP()
        {
            int len = _myAssay.MicroCuts.Cuts.Cuts.Count();

            double[] temp = new double[len];
            for (int i = 0; i < len; ++i)
            {
                IAfamCutDescription cut = _myAssay.MicroCuts.Cuts.Cuts.ElementAt(i);
                Double TBPMax = 0;


                if (cut.UpperTemperature.VType == AfamValueType.vt_double)
                    TBPMax = cut.UpperTemperature.ValueSI;
                if (TBPMax == FBP)
                    if (IsValidPropertyValue(_myAssay.FinalBoilingPoint))
                        TBPMax = _myAssay.FinalBoilingPoint.ValueSI;

                temp[i] = TBPMax + 273.15;
            }
            return temp;
        }
        /// <summary>
        /// Same walk as GetAfamMicroCutFBP, but the values stay in ValueSI units and the FBP marker
        /// is not replaced; boundaries that are not doubles give 0.
        /// </summary>
        private Double[] GetAfamMicroCutFBPSI()
        {
            int len = _myAssay.MicroCuts.Cuts.Cuts.Count();

            double[] temp = new double[len];
            for (int i = 0; i < len; ++i)
            {
                IAfamCutDescription cut = _myAssay.MicroCuts.Cuts.Cuts.ElementAt(i);
                Double TBPMax = 0;


                if (cut.UpperTemperature.VType == AfamValueType.vt_double)
                    TBPMax = cut.UpperTemperature.ValueSI;

                temp[i] = TBPMax;
            }
            return temp;
        }
        /// <summary>
        /// Lower boundary temperature of each microcut in kelvin; a boundary that is not a double
        /// counts as 0 before the +273.15.
        /// </summary>
        private Double[] GetAfamMicroCutIBP()
        {
            int len = _myAssay.MicroCuts.Cuts.Cuts.Count();

            double[] temp = new double[len];
            for (int i = 0; i < len; ++i)
            {
                IAfamCutDescription cut = _myAssay.MicroCuts.Cuts.Cuts.ElementAt(i);
                Double TBPMin = 0;


                if (cut.LowerTemperature.VType == AfamValueType.vt_double)
                    TBPMin = cut.LowerTemperature.ValueSI;

                temp[i] = TBPMin + 273.15;
            }
            return temp;
        }
        /// <summary>
        /// Lower boundary temperature of each microcut in ValueSI units; a boundary that is not a
        /// double gives 0.
        /// </summary>
        private Double[] GetAfamMicroCutIBPSI()
        {
            int len = _myAssay.MicroCuts.Cuts.Cuts.Count();

            double[] temp = new double[len];
            for (int i = 0; i < len; ++i)
            {
                IAfamCutDescription cut = _myAssay.MicroCuts.Cuts.Cuts.ElementAt(i);
                Double TBPMin = 0;


                if (cut.LowerTemperature.VType == AfamValueType.vt_double)
                    TBPMin = cut.LowerTemperature.ValueSI;

                temp[i] = TBPMin;
            }
            return temp;
        }
        /// <summary>
        /// Get the cut yield from microcut yield data
        /// </summary>
        /// <param name="myYield"></param>
        /// <param name="cutinf">This is used to know which of the cuts are used for recut. Depending on the
        ///the type of mixing basis being considered for the blend, either of the cutinf.myMasscomposition,
        ///cutinf.myMolcomposition or cutinf.myVolcomposition are used.
        ///</param>
        /// <returns></returns>
        private double[] GetCutYield(Double[] myYield, CutInfo cutinf)
        {
            // A null yield array gives null, and callers such as ReCutTVP and Composition test for
            // that.
            if (myYield == null)
                return null;

            Double[] cYield = new Double[myYield.Count()];
            try
            {
                int i = 0;
                double cYieldTot = 0.0;

                // get the cut yield in the required basis type
                for (i = 0; i < myYield.Count(); ++i)
                    cYield[i] = 0.0;

                i = 0;
                // Whatever the blend basis, the code always uses myMolcomposition to decide which
                // microcuts belong to the cut. This loop writes cYield by position, so the mole
                // composition array must not be longer than myYield.
                foreach (double item in cutinf.myMolcomposition)
                {
                    if (item != 0.0)
                        cYield[i] = myYield[i];
                    // Example: yields [2,3,5] with mole composition [0,0.4,0.6] keep [0,3,5] with
                    // a total of 8, which normalises to [0,0.375,0.625].
                    cYieldTot = cYieldTot + cYield[i];
                    i++;
                }

                // if the total cut yield is 0, then we don't need to go further
                if (cYieldTot == 0)
                    return cYield;

                // if the total isn't zero then normalize the cut yields
                i = 0;
                foreach (double item in cYield)
                {
                    cYield[i] = cYield[i] / cYieldTot;
                    i++;
                }

            }
            catch (Exception ex)
            {
                throw (ex);
            }
            return cYield;
        }

        /// <summary>
        /// Aromaticity factor as a mass blend needing 0.95 coverage. When the blend is FEMPTY, it
        /// is computed by a correlation from boiling point, sulfur, aniline point and specific
        /// gravity, and all four must be present or the result stays FEMPTY.
        /// </summary>
        private Double RecutAromaticityFactor(CutInfo cutinf)
        {
            Double retProp = FEMPTY;
            retProp = MassBlend("AromaticityFactor", cutinf, 0.95);
            if (retProp == FEMPTY)
            {
                Double Tb = EvaluateProp(null, cutinf, "CentroidBoilTemp", null, FEMPTY);   //in Celsius
                if (Tb != FEMPTY)
                    Tb = Tb * 1.8 + 32.0;                     //convert to Fahrenheit
                Double sulf = EvaluateProp(null, cutinf, "SulfurByWt", null, FEMPTY);
                Double Ani = EvaluateProp(null, cutinf, "AnilinePoint", null, FEMPTY);   //in Celsius
                if (Ani != FEMPTY)
                    Ani = Ani * 1.8 + 32.0;                    //convert to Fahrenheit
                Double dens = EvaluateProp(null, cutinf, "StdLiquidDensity", null, FEMPTY);
                // Divides by 998.15 to get a specific gravity for the correlation; that constant
                // differs from the NBS_RO60 and 998.995 used elsewhere in this file.
                if (dens != FEMPTY)
                    dens = dens / 998.15;

                if (Tb != FEMPTY && sulf != FEMPTY && Ani != FEMPTY && dens != FEMPTY)
                    retProp = (0.2514 + 0.00065 * Tb + 0.0086 * sulf - 0.00605 * Ani + 0.00257 * (Ani / dens)) * 100.0;   //NIST 800-28 - 4.2.7
            }

            return retProp;
        }

        /// <summary>
        /// Kinematic viscosity at a requested temperature, worked out from the microcut property
        /// instances measured at different parameter temperatures. Blending is done on a viscosity
        /// index through VolumeBlendNoMin and converted back to viscosity with
        /// PC_ViscosityFromIndex3Mix.
        /// </summary>
        private Double ReCutKinematicViscosity(double paramTempInC, CutInfo cutinf)
        {
            Double Rtn = FEMPTY;
            Double maxMinTol = 0.95;
            String sceName = "KinematicViscosity";
            Double low = -1, high = -1;
            Boolean found = false;
            int lowtempindex = -1;
            int hightempindex = 0;

            var propInsts = _myAssay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");
            List<Double> TVals = new List<double>();
            Dictionary<Double, IAfamPropertyInstance> TVPropMap = new Dictionary<double, IAfamPropertyInstance>();
            // Collects the distinct double-typed measurement temperatures; when two instances
            // share a temperature, only the first one found is kept in the map.
            foreach (var propInst in propInsts)
            {
                if (propInst.Parameter.VType == AfamValueType.vt_double)
                {
                    var tempval = propInst.Parameter.ValueSI;
                    if (!TVPropMap.ContainsKey(tempval))
                    {
                        TVals.Add(tempval);
                        TVPropMap.Add(tempval, propInst);
                    }
                }
            }
            TVals.Sort();
            // At least two temperatures are needed so there is always a low/high pair to
            // interpolate or extrapolate with.
            if (TVals.Count < 2)
                return FEMPTY;
            low = FEMPTY;
            high = FEMPTY;
            found = false;
            lowtempindex = -1;
            hightempindex = 0;
            for (int i = 0; i < TVals.Count(); i++)
            {
                var temp = TVals.ElementAt(i);
                // A measured temperature within 1 degree of the request counts as an exact match,
                // and that instance is blended directly without interpolation.
                if (Math.Abs(paramTempInC - temp) < 1.0)
                {
                    found = true;
                    lowtempindex = i;
                    break;
                }

                if (paramTempInC < temp)
                {
                    // A request below the lowest temperature extrapolates from the two lowest
                    // points. Example: TVals [40,100] and a request of 20 give a weight of
                    // (20−40)/60 = −1/3.
                    if (i == 0)
                    {
                        low = TVals.ElementAt(0);
                        high = TVals.ElementAt(1);
                        break;
                    }
                    low = TVals.ElementAt(i - 1);
                    high = TVals.ElementAt(i);
                    break;
                }
                hightempindex++;
            }

            // The counter only reaches Count when the loop runs to the end without a break, which
            // means the request is above every temperature, so the two highest points are used.
            // Example: [40,100] and 120 give a weight of 80/60.
            if (hightempindex == TVals.Count())
            {
                low = TVals.ElementAt(hightempindex - 2);
                high = TVals.ElementAt(hightempindex - 1);
            }
            
            if (found)
            {
                var propInst = TVPropMap[TVals.ElementAt(lowtempindex)];
                Double myvalmix = FEMPTY;

                myvalmix = VolumeBlendNoMin(sceName, cutinf, propInst);
                if (myvalmix != FEMPTY && !Double.IsNaN(myvalmix))
                {
                    Rtn = PC_ViscosityFromIndex3Mix(myvalmix);
                }
                else
                    Rtn = FEMPTY;
            }
            else
            {
                var propInstlow = TVPropMap[low];
                var propInsthigh = TVPropMap[high];
                Double valfrmlowmix = FEMPTY;
                Double valfrmhighmix = FEMPTY;

                valfrmlowmix = VolumeBlendNoMin(sceName, cutinf, propInstlow);
                valfrmhighmix = VolumeBlendNoMin(sceName, cutinf, propInsthigh);

                if (valfrmlowmix != FEMPTY && valfrmhighmix != FEMPTY)
                {
                    Double xlow = PC_ViscosityFromIndex3Mix(valfrmlowmix);
                    Double xhigh = PC_ViscosityFromIndex3Mix(valfrmhighmix);

                    // Cuts whose lower boundary is below 36 and upper boundary below 120 (ValueSI)
                    // are interpolated linearly in viscosity first. If the result is out of range
                    // (≤0 or ≥1e5), the code falls back to interpolating the blended index.
                    if (cutinf._myCut != null &&
                        cutinf._myCut.LowerTemperature.ValueSI < 36 &&
                        cutinf._myCut.UpperTemperature.ValueSI < 120)
                    {
                        Double retXXX1 = xlow + (paramTempInC - low) * (xhigh - xlow) / (high - low);                      
                        Rtn = retXXX1;
                        if (Rtn <= 0 || Rtn >= 1e+5)
                        {
                            Double retXXX = valfrmlowmix + (paramTempInC - low) * (valfrmhighmix - valfrmlowmix) / (high - low);
                            Double nuValue = PC_ViscosityFromIndex3Mix(retXXX);
                            Rtn = nuValue;
                        }
                    }
                    else
                    {
                        // All other cuts interpolate the blended index first and fall back to
                        // linear viscosity when the result is ≤0 or ≥1e70. Example: bracket 40–100
                        // with a request of 70 gives a weight of 0.5.
                        Double retXXX = valfrmlowmix + (paramTempInC - low) * (valfrmhighmix - valfrmlowmix) / (high - low);
                        Double nuValue = PC_ViscosityFromIndex3Mix(retXXX);
                        Rtn = nuValue;
                        if (Rtn <= 0 || Rtn >= 1e+70)
                        {
                            Double retXXX1 = xlow + (paramTempInC - low) * (xhigh - xlow) / (high - low);
                            Rtn = retXXX1;
                        }
                    }
                }
                else
                    Rtn = FEMPTY;
            }

            // Any result of 0.2 or less, including a bad extrapolation, is reported as FEMPTY.
            if (Rtn <= 0.2)
                Rtn = FEMPTY;

            return Rtn;
        }

        /// <summary>
        /// Centroid boiling temperature of the cut in °C. A cut that lies inside a single microcut
        /// (index 1 or above) returns the midpoint of its own boundaries. Otherwise the code mixes
        /// per-microcut centroids in kelvin, averaging a mole-weighted mean with the cube of a
        /// volume-weighted mean of cube roots.
        /// </summary>
        private Double ReCutCentroidBoilTemp(CutInfo cutinf)
        {
            Double new_cbp = 0.0;
            Double new_cvtb = 0.0;
            Double new_cmtb = 0.0;
            Boolean cbp_not_available = false;
            int i;

            double[] CentroidBP = GetAfamMicroCutProps("CentroidBoilTemp", null);
            double[] FBPC = GetAfamMicroCutFBP();
            double[] IBPC = GetAfamMicroCutIBP();


            if (cutinf != null && cutinf._myCut != null && 
                cutinf._myCut.LowerTemperature.VType == AfamValueType.vt_double &&
                cutinf._myCut.UpperTemperature.VType == AfamValueType.vt_double)
            {
                double lbp = cutinf._myCut.LowerTemperature.ValueSI;
                double ubp = cutinf._myCut.UpperTemperature.ValueSI;

                Boolean bfound = false;
                // Index 0 is not checked, so a cut inside the first microcut does not take the
                // midpoint shortcut and goes through the blend instead.
                for (i = 1; i < IBPC.Count(); ++i)
                {
                    if ( (IBPC[i] - 273.15) <= lbp && ubp <= (FBPC[i] - 273.15) )
                    {
                        bfound = true;
                        break;
                    }
                }
                if (bfound)
                    return (lbp+ubp)/2;
            }

            if (CentroidBP == null)
                cbp_not_available = true;
            if (!cbp_not_available)
            {
                for (i = 0; i < CentroidBP.Count(); ++i)
                {
                    if (i == 0)
                    {
                        // The first microcut's centroid is replaced by the light-end centroid,
                        // which is in kelvin, whenever the cut has light-end components in range.
                        Double llpoint = LightEndCentroidPoint(cutinf);
                        if (llpoint != FEMPTY)
                            CentroidBP[i] = llpoint;
                    }
                    if (CentroidBP[i] == FEMPTY)
                    {
                        // A missing centroid is filled with the midpoint of this microcut's and
                        // the previous microcut's upper boundaries in kelvin, or with its own
                        // upper boundary for microcut 0.
                        if (i != 0)
                            CentroidBP[i] = 0.5 * (FBPC[i] + FBPC[i - 1]);
                        else
                            CentroidBP[i] = FBPC[i];
                    }
                }
            }
            else
            {
                Double llpoint = LightEndCentroidPoint(cutinf);
                if (llpoint != FEMPTY)
                    FBPC[0] = llpoint;
            }
            for (i = 0; i < FBPC.Count(); ++i)
            {
                Double tb;
                // Without any centroid data, the microcut upper boundaries stand in as the boiling
                // temperatures.
                if (cbp_not_available)
                    tb = FBPC[i];
                else if (CentroidBP[i] == FEMPTY)
                    continue;
                else
                    tb = CentroidBP[i];
                new_cbp += cutinf.myMolcomposition[i] * tb;
                new_cvtb += cutinf.myVolcomposition[i] * Math.Pow(tb, (1.0 / 3.0));
            }
            // Example: mole and volume fractions 0.5/0.5 with tb 300 and 400 K give a mole mean of
            // 350 and a volume mean of cube roots of 7.031 (cubed ≈ 347.6), so the result is about
            // 348.8 K, or 75.6 °C.
            new_cmtb = 0.5 * (new_cbp + new_cvtb * new_cvtb * new_cvtb);
            if (new_cmtb > 0.0)
                return (new_cmtb - 273.15);
            else
                return FEMPTY;
        }

        /// <summary>
        /// Yield-weighted mean temperature, in kelvin, of the light-end components whose
        /// temperatures lie within the cut's boundaries (inclusive). It returns FEMPTY when the
        /// light-end lookup fails, when the cut has no description, or when no component falls in
        /// range.
        /// </summary>
        internal double LightEndCentroidPoint(CutInfo cutInfo)
        {
            List<string> compNameList = new List<string>();
            List<double> ccYldList = new List<double>();
            List<double> microcutTempList = new List<double>();
            if (!LightEndCompByYield(_myAssay, "CutYieldByMol", "MoleComposition", compNameList, microcutTempList,
                ccYldList, FEMPTY))
                return FEMPTY;

            Double num = 0;
            Double denom = 0;
            for (int i = 0; i < microcutTempList.Count; ++i)
            {
                if (cutInfo._myCut != null &&
                    microcutTempList[i] >= cutInfo._myCut.LowerTemperature.ValueSI &&
                    microcutTempList[i] <= cutInfo._myCut.UpperTemperature.ValueSI)
                {
                    num += (microcutTempList[i] + 273.15) * ccYldList[i];
                    denom += ccYldList[i];
                }
            }
            if (denom == 0)
                return FEMPTY;

            return num / denom;
        }
        /// <summary>
        /// Volume-fraction-weighted sum of the named component's volume composition over microcuts.
        /// Entries that are zero or FEMPTY are skipped, and the sum is returned without dividing by
        /// the volume total; MinTreshold is not consulted.
        /// </summary>
        private Double VolumeComposition(String param, CutInfo cutinf, int method, Double MinTreshold)
        {
            Double Xu = 0;
            Double Xl = 0;

            double[] myblendArray = GetAfamPropsByParameter("VolumeComposition", AfamValueType.vt_string, 0, param, method);

            if (myblendArray == null)
                return FEMPTY;

            for (int i = 0; i < myblendArray.Count(); ++i)
            {
                if (cutinf.myVolcomposition[i] == FEMPTY ||
                    myblendArray[i] == FEMPTY || myblendArray[i] == 0)
                    continue;
                Xl += cutinf.myVolcomposition[i];
                Xu += cutinf.myVolcomposition[i] * myblendArray[i];
            }
            return Xu;
        }

        /// <summary>
        /// Returns a component's percentage in the cut on a mass, mole or volume basis, chosen by
        /// myProp. Component groups are passed to GroupComponentCalculator. A property that is not
        /// a composition follows a range/bulk path instead.
        /// </summary>
        private Double Composition(String myProp, CutInfo cutinf, String param, int method, IAfamPropertyInstance myapi)
        {
            // handle component group
            Double Xu = 0;
            try
            {
                if (GroupComponentCalculator.IsComponentGroup(param))
                    return GroupComponentCalculator.GetComponentComposition(_myAssay, myapi, cutinf._myCut, this);

                int calctype = 0;
                int nvalidnumber = 0;
                double feedtemp = FEMPTY;

                // Sets a flag on the shared assay object, so it stays set for any later
                // calculation that uses the same assay.
                _myAssay.UseGCDataInRecut = true;   // always use GC data in recut

                Double totalCompFraction = FEMPTY;
                double[] compositionArray = null;
                double[] yieldarray = null;
                if (myProp.CompareTo("MassComposition") == 0)
                {
                    calctype = 0;
                    // totalCompFraction is the cut's yield on the chosen basis in percent. Zero or
                    // less ends the calculation below with 0.
                    totalCompFraction = 100.0 * AfamCutYield("CutYieldByWt", cutinf);
                    yieldarray = GetAfamMicroCutProps("CutYieldByWt", null);
                    compositionArray = GetAfamPropsByParameter(myProp, AfamValueType.vt_string, 0, param, method);
                }
                else if (myProp.CompareTo("MoleComposition") == 0)
                {
                    calctype = 2;
                    totalCompFraction = 100.0 * AfamCutYield("CutYieldByMol", cutinf);
                    yieldarray = GetAfamMicroCutProps("CutYieldByMol", null);
                    compositionArray = GetAfamPropsByParameter(myProp, AfamValueType.vt_string, 0, param, method);
                }
                else if (myProp.CompareTo("VolumeComposition") == 0)
                {
                    calctype = 1;
                    totalCompFraction = 100.0 * AfamCutYield("CutYieldByVol", cutinf);
                    yieldarray = GetAfamMicroCutProps("CutYieldByVol", null);
                    compositionArray = GetAfamPropsByParameter(myProp, AfamValueType.vt_string, 0, param, method);
                }
                else
                {
                    // not a composition property, use blending calculation (but using gc data in recut mode)
                    IAfamProperty property;
                    if (myapi != null)
                    {
                        property = myapi.Property;
                    }
                    else
                    {
                        property = _myAssay.ReferencedProperties.Find(myProp);
                        if (property == null)
                            property = GlobalPropList.Find(myProp);
                    }

                    // Xu is still 0 here, so the only non-zero value this path can return is the
                    // country bulk value for a whole-crude cut in a valid range, and that value
                    // must then pass IsWithinLimit. Without a cut description the result is 0.
                    if (cutinf._myCut != null)
                    {   // check range condition
                        if (!IsValidRange(property, cutinf))
                            Xu = 0;
                        if (Xu == 0 && IsWholeCrude(cutinf._myCut) && IsValidRange(property, cutinf))
                        {
                            string country = _myAssay.Description.Country;
                            double minval = FEMPTY; // assays built inside dashboard are not supposed to have fresh water yield anyway
                            Xu = BulkPropertyValues.GetValue(country, myProp, minval);
                        }
                        // check if the property value makes sense
                        if (!IsWithinLimit(property, ref Xu))
                            Xu = 0;
                    }

                    return Xu;
                }

                // no more processing needed, do not proceed further
                if (totalCompFraction <= 0 || compositionArray == null)
                {
                    return Xu;
                }

                _myAssay.UseGCDataInRecut = true;   // always use GC data in recut


                // here get the hold of the cut yields being used as an internal calc
                IAfamComponent myICHComponent = ComponentList.FindComponent(param);

                Double BPDominance = 0.0;

                // Per-microcut yield fractions, normalised to the microcuts in the cut. When there
                // is no cut description, they are replaced below by the CutInfo composition on the
                // same basis.
                double[] mycutyield = GetCutYield(yieldarray, cutinf);    // this doesn't take non-existent cuts into account

                if (cutinf._myCut == null && mycutyield != null)
                {
                    if (myProp.CompareTo("MassComposition") == 0 && cutinf.myMasscomposition != null)
                        for (int i = 0; i < mycutyield.Length; ++i)
                            mycutyield[i] = cutinf.myMasscomposition[i];
                    else if (myProp.CompareTo("MoleComposition") == 0 && cutinf.myMolcomposition != null)
                        for (int i = 0; i < mycutyield.Length; ++i)
                            mycutyield[i] = cutinf.myMolcomposition[i];
                    else if (myProp.CompareTo("VolumeComposition") == 0 && cutinf.myVolcomposition != null)
                        for (int i = 0; i < mycutyield.Length; ++i)
                            mycutyield[i] = cutinf.myVolcomposition[i];
                }

                double[] compmycutarr = null;
                Boolean usegcarr = false;
                if (compositionArray == null || mycutyield == null)
                    return 0.0;
                for (int i = 0; i < compositionArray.Length; ++i)
                {
                    if (compositionArray[i] == FEMPTY) compositionArray[i] = 0.0;
                    // Composition values above 1 are reduced by one and switch on the
                    // overlap-yield (GetCutYieldGC) path below. This pass also counts the
                    // microcuts with a positive value and builds the first weighted sum.
                    if (compositionArray[i] > 1)
                    {
                        compositionArray[i]--;
                        usegcarr = true;
                    }
                    BPDominance += compositionArray[i] * mycutyield[i];
                    if (compositionArray[i] > 0) nvalidnumber++;
                }

                // property blending code for gc analysis

                // for microcuts, just blend things up
                // calculate for the cut in question
                if (cutinf._myCut != null && !IsWholeCrude(cutinf._myCut))
                {

                    BPDominance = 0.0;
                    string yieldComp = null;
                    if (myProp.Contains("MassComposition"))
                        yieldComp = "CutYieldByWt";
                    else if (myProp.Contains("MoleComposition"))
                        yieldComp = "CutYieldByMol";
                    else if (myProp.Contains("VolumeComposition"))
                        yieldComp = "CutYieldByVol";
                    double[] mycuttotyieldarr = GetMCCutfraction(yieldarray, totalCompFraction, yieldComp, cutinf);
                    double lightend = GetFirstMicroCutCompositionForLightEndGC(myProp, param, cutinf);
                    if (lightend >= 0)
                    {
                        // TOTAL-BUTANES is built from the sum of the N-BUTANE and ISOBUTANE
                        // light-end values instead of a single lookup.
                        if (param != "TOTAL-BUTANES")
                            compositionArray[0] = lightend;
                        else
                        {
                            double lightend2 = GetFirstMicroCutCompositionForLightEndGC(myProp, "N-BUTANE", cutinf)
                                + GetFirstMicroCutCompositionForLightEndGC(myProp, "ISOBUTANE", cutinf);
                            compositionArray[0] = lightend2;
                        }
                    }
                    for (int i = 0; i < compositionArray.Length; ++i)
                    {
                        if (compositionArray[i] == FEMPTY) compositionArray[i] = 0.0;
                        BPDominance += compositionArray[i] * mycuttotyieldarr[i];
                    }
                }
                else
                {
                    // Only a whole-crude cut with a positive first sum and a yield under 100% is
                    // recomputed; with no cut description, the first sum from above is kept.
                    if (BPDominance > 0 && totalCompFraction < 100.0 && cutinf._myCut != null)
                    {
                        BPDominance = 0.0;

                        // When exactly one microcut holds the component, its pure-component
                        // boiling point decides the weights. Inside the cut range (strict bounds),
                        // raw yields are used, or overlap yields in GC mode. Outside the range,
                        // only GC mode adds anything, and otherwise the sum stays 0.
                        if (nvalidnumber == 1)
                        {
                            if (myICHComponent != null)
                            {
                                if (myICHComponent.BoilingPoint.VType != 0)
                                    feedtemp = myICHComponent.BoilingPoint.ValueSI;
                            }

                            if (cutinf._myCut.LowerTemperature.ValueSI < feedtemp &&
                                feedtemp < cutinf._myCut.UpperTemperature.ValueSI)
                            {

                                if (!usegcarr)
                                {
                                    for (int i = 0; i < compositionArray.Count(); ++i)
                                    {
                                        if (compositionArray[i] == FEMPTY) compositionArray[i] = 0.0;
                                        BPDominance += compositionArray[i] * yieldarray[i];
                                    }
                                }
                                else
                                {
                                    compmycutarr = GetCutYieldGC(yieldarray, mycutyield, calctype, cutinf._myCut.LowerTemperature.ValueSI, cutinf._myCut.UpperTemperature.ValueSI);
                                    for (int i = 0; i < compositionArray.Count(); ++i)
                                    {
                                        if (compositionArray[i] == FEMPTY) compositionArray[i] = 0.0;
                                        BPDominance += compositionArray[i] * compmycutarr[i];
                                    }
                                }
                            }
                            else if (usegcarr)
                            {
                                compmycutarr = GetCutYieldGC(yieldarray, mycutyield, calctype, cutinf._myCut.LowerTemperature.ValueSI, cutinf._myCut.UpperTemperature.ValueSI);
                                for (int i = 0; i < compositionArray.Count(); ++i)
                                {
                                    if (compositionArray[i] == FEMPTY) compositionArray[i] = 0.0;
                                    BPDominance += compositionArray[i] * compmycutarr[i];
                                }
                            }
                        }
                        else
                        {
                            compmycutarr = GetCutYieldGC(yieldarray, mycutyield, calctype, cutinf._myCut.LowerTemperature.ValueSI, cutinf._myCut.UpperTemperature.ValueSI);
                            for (int i = 0; i < compositionArray.Count(); ++i)
                            {
                                if (compositionArray[i] == FEMPTY) compositionArray[i] = 0.0;
                                BPDominance += compositionArray[i] * compmycutarr[i];
                            }
                        }
                        // Divides by the cut's total yield in percent, so the share is relative to
                        // the cut; the ×100 below then gives a percentage.
                        BPDominance /= totalCompFraction;
                    }
                }
                Xu = BPDominance * 100;	// return value in terms of percentage
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return Xu;
        }
        /// <summary>
        /// For each microcut with non-zero cYield, scales myYield by the fraction of the microcut's
        /// temperature range that overlaps [lowTemp, upTemp]; the others get 0. Example: microcut
        /// 100–150 and a cut 120–200 overlap on 120–150, so the fraction is 30/50 = 0.6. cYield
        /// must have at least as many entries as there are microcuts.
        /// </summary>
        public double[] GetCutYieldGC(Double[] myYield, Double[] cYield, int basis, Double lowTemp, Double upTemp)
        {
            Double[] cYieldgc = new Double[cYield.Count()];
            IAfamUnitValue UnitVal = _unitTable.FindDimension("Temperature").FindValue("C");

            try
            {
                int NTBPCuts = _myAssay.MicroCuts.Cuts.Length;

                double temphigh = FEMPTY;
                double templow = FEMPTY;

                double LTout = FEMPTY;
                double HTout = FEMPTY;
                for (int j = 0; j < NTBPCuts; j++)
                {
                    if (cYield[j] == 0)
                    {
                        cYieldgc[j] = 0;
                        continue;
                    }

                    // compute overlap of cut1 and cut ranges
                    templow = _myAssay.MicroCuts.Cuts.Cuts.ElementAt(j).LowerTemperature.ValueSI;
                    temphigh = _myAssay.MicroCuts.Cuts.Cuts.ElementAt(j).UpperTemperature.ValueSI;

                    LTout = Math.Max(lowTemp, templow);
                    HTout = Math.Min(upTemp, temphigh);

                    cYieldgc[j] = ((HTout - LTout) / (temphigh - templow)) * myYield[j];
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return cYieldgc;
        }
        /// <summary>
        /// Molecular weight of the cut as the mole-fraction-weighted sum of the microcut values;
        /// microcuts with a missing value are skipped. It returns FEMPTY when there is no data or
        /// the sum is not positive.
        /// </summary>
        private double ReCutMW(CutInfo cutinf)
        {
            double[] myblendArray = GetAfamMicroCutProps("MolecularWeight", null);
            if (myblendArray == null)
                return FEMPTY;

            double Xu = 0;
            for (int i = 0; i < cutinf.myMolcomposition.Count(); ++i)
                if (myblendArray[i] != FEMPTY)
                    Xu += cutinf.myMolcomposition[i] * myblendArray[i];

            if (Xu > 0.0) return Xu;
            return FEMPTY;
        }
        #endregion
    }
}
