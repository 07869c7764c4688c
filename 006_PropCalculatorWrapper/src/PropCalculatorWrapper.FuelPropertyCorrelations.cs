/*
 * Computes the yield fractions and blended properties of a cut built from an assay's micro cuts. A
 * CutInfo supplies the cut's temperature range and its per-micro-cut volume, mass and mole
 * compositions, while GetAfamMicroCutProps and the assay's micro cut table supply one value per
 * micro cut. Each correlation weights those per-micro-cut values by a composition, blends them
 * (linear averages, the Healy octane correction, an index-based RON blend, and native blend
 * routines for TBP, D2887, smoke point and freeze point), and turns them into one value for the
 * cut. FEMPTY marks missing data both in the inputs and in every result, and most temperature
 * results are shifted by 273.15 from Kelvin to Celsius before they are returned.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    //! Invokes calculation methods included in AFAM PropCalculator DLL.
    /*! PropCalculatorWrapper represents .Net Wrapper for AFAMPropCalculator.dll. It invokes all calculation routines
        that are implemented in AFAMPropCalculator.dll.
    */
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {

        /// <summary>
        /// Returns the share of one component within the light-end gas data of the first micro cut,
        /// counting only the part of that micro cut that lies inside the cut. It returns -1 when
        /// there is no cut, when the cut starts at or above the first micro cut's end point, or
        /// when nothing matches.
        /// </summary>
        public double GetFirstMicroCutCompositionForLightEndGC(string myProp, string parameter, CutInfo cutinf)
        {
            double ret = -1.0;
            if (cutinf._myCut == null) return ret;
            double cutonset = cutinf._myCut.LowerTemperature.ValueSI;
            double cutEnd = cutinf._myCut.UpperTemperature.ValueSI;
            double[] FBPs = GetAfamMicroCutFBP();
            // A cut that starts at or above the first micro cut's end point cannot overlap the
            // light-end gas data.
            if (cutonset >= FBPs[0]) return ret;
            int nGC = 28;
            string[] compname = {"METHANE", "ETHANE","PROPANE","ISOBUTANE","N-BUTANE","ISOPENTANE",
                        "NITROGEN","CARBON-DIOXIDE","HYDROGEN-SULFIDE","HYDROGEN","CARBON-MONOXIDE",
                        "ETHYLENE","AMMONIA","OXYGEN","PROPYLENE","1-BUTENE",
                        "1,3-BUTADIENE","ISOBUTYLENE","1-PENTENE","2,2-DIMETHYL-PROPANE","CIS-2-BUTENE","TRANS-2-BUTENE",
                        "2-METHYL-1-BUTENE","3-METHYL-1-BUTENE","2-METHYL-1,3-BUTADIENE","HYDROGEN-CHLORIDE",
                        "HYDROGEN-FLUORIDE","PENTYLENES"};
            // Each boiling point belongs to the component at the same index of compname, so the
            // two arrays must stay the same length and order as nGC.
            double[] compNBP = {-161.525, -88.6, -42.102, -11.73, -0.502, 27.878,
                        -195.8002, -78.552, -59.652, -252.5952, -191.4504,
                        -103.751, -33.451, -182.9504, -47.751, -6.252,
                        -4.45, -6.851, 29.946, 9.498, 3.717, 0.877,
                        31.153, 20.054, 34.054, -85.05,
                        19.85, 29.961};
            double[] refcomp = new double[nGC];
            double startpoint = cutonset;
            double endpoint = FBPs[0];
            // The window runs from the cut's start to whichever comes first, the cut's end or the
            // first micro cut's end point.
            if (cutEnd <= FBPs[0]) endpoint = cutEnd;

            IEnumerable<IAfamPropertyInstance> instances = _myAssay.MicroCuts.Properties.PropertyInstancesForProperty(myProp);
            // compname.Contains is case-sensitive, so only an upper-case component name takes this
            // branch.
            if (compname.Contains(parameter))
            {
                if (instances.Any())
                {
                    for (int i = 0; i < nGC; i++)
                    {
                        // Each component takes the value of the first property instance whose
                        // parameter matches its name exactly; components with no instance stay 0.
                        foreach (IAfamPropertyInstance pinst in instances)
                        {
                            string myparam = compname[i].ToUpperInvariant();
                            if (pinst.Parameter.StringValue.Equals(myparam))
                            {
                                int index = _myAssay.MicroCuts.Properties.IndexOf(pinst);
                                // Row 0 of MicroCuts is the first micro cut; a missing or
                                // non-numeric value, or a negative one, counts as 0.
                                if (_myAssay.MicroCuts[0,index] != null && _myAssay.MicroCuts[0,index].VType == AfamValueType.Value)
                                {
                                    refcomp[i] = _myAssay.MicroCuts[0,index].ValueSI;
                                    if (refcomp[i] < 0.0) refcomp[i] = 0.0;
                                }
                                else
                                    refcomp[i] = 0.0;
                                break;
                            }
                        }
                    }
                }
                double wtfrac;
                wtfrac = 0.0;
                for (int i = 0; i < nGC; i++)
                {
                    // The lower bound is exclusive and padded by COMPTOL, the upper bound
                    // inclusive, so a component boiling exactly at the cut start is left out.
                    if (startpoint + COMPTOL < compNBP[i] && compNBP[i] <= endpoint)
                    {
                        wtfrac += refcomp[i];
                    }
                    else
                        refcomp[i] = 0.0;             // Remove reference composition data  not in range
                }
                // Renormalizes the in-range components to sum to 1; for example, with only 0.02
                // and 0.03 in range, the second component's share becomes 0.03/0.05 = 0.6. With
                // nothing in range, no division is done and the result is 0.
                if (wtfrac > 0.0)
                {
                    for (int i = 0; i < nGC; i++) refcomp[i] = refcomp[i] / wtfrac;
                }
                // Determination of position of parameter
                int Index = -1;
                for (int i = 0; i < nGC; i++)
                {
                    // Because the branch was entered only when parameter is in compname, this
                    // search always finds an index.
                    if (parameter.ToUpperInvariant() == compname[i].ToUpperInvariant())
                    {
                        Index = i;
                        break;
                    }
                }
                if (Index >= 0)
                    ret = refcomp[Index];
                return ret;
            }
            else
            {
                // For a parameter that is not a gas component, the result only reports presence: 0
                // when the first micro cut holds a positive value for it, otherwise -1.
                if (instances.Any())
                {
                    foreach (IAfamPropertyInstance pinst in instances)
                    {
                        string myparam = parameter.ToUpperInvariant();
                        if (pinst.Parameter.StringValue.Equals(myparam))
                        {
                            int index = _myAssay.MicroCuts.Properties.IndexOf(pinst);
                            if (_myAssay.MicroCuts[0,index] != null && _myAssay.MicroCuts[0,index].VType == AfamValueType.Value)
                            {
                                double tmpval = _myAssay.MicroCuts[0,index].ValueSI;
                                if (tmpval > 0.0) ret = 0.0;
                            }
                            break;
                        }
                    }
                }
                return ret;
            }
        }
        /// <summary>
        /// Returns, for each micro cut, the fraction of it that falls inside the cut, divided by
        /// the cut's total so the entries sum to about 1. myYield and Yield are percentages. Any
        /// exception leaves the array as filled so far, starting from zeros.
        /// </summary>
        public double[] GetMCCutfraction(double[] myYield, double Yield, string propName, CutInfo cutinf)
        {
            // The result is sized by myYield, while compCut is sized by the CutInfo composition,
            // so both must have one entry per micro cut.
            double[] yield = new double[myYield.Count()];
            try
            {
                double[] myEndpts = GetAfamMicroCutFBPSI();
                double[] myStartpts = GetAfamMicroCutIBPSI();
                double[] cutpts = myYield.ToArray();
                for (int i = 0; i < cutpts.Count(); i++)
                {
                    // Converts percentages to fractions; for example, 4.0 becomes 0.04.
                    cutpts[i] = cutpts[i] / 100.0;
                }
                Yield = Yield / 100.0;
                double[] compCut = new double[cutinf.myMasscomposition.Length];
                if (cutinf._myCut != null)
                {
                    double cutonset, cutinset;
                    // A ResultSet temperature stands for an open end, so the IBP or FBP value
                    // takes its place.
                    if (cutinf._myCut.LowerTemperature.VType == AfamValueType.ResultSet)
                        cutonset = IBP;
                    else
                        cutonset = cutinf._myCut.LowerTemperature.ValueSI;
                    if (cutinf._myCut.UpperTemperature.VType == AfamValueType.ResultSet)
                        cutinset = FBP;
                    else
                        cutinset = cutinf._myCut.UpperTemperature.ValueSI;
                    for (int i = 0; i < compCut.Length; i++)
                    {
                        // Each micro cut i spans myStartpts[i] to myEndpts[i]. Micro cuts outside
                        // the cut (with a 0.0001 margin) give 0, micro cuts fully inside give
                        // their whole fraction, and a micro cut crossing one cut bound gives a
                        // share in proportion to its overlap. For example, micro cut 100–120 with
                        // 0.04, cut from 110, gives (120−110)·0.04/20 = 0.02.
                        if (myEndpts[i] <= cutonset + 0.0001)
                            compCut[i] = 0.0;
                        else if (cutinset - 0.0001 <= myStartpts[i])
                            compCut[i] = 0.0;
                        else if (cutonset <= myStartpts[i] && myEndpts[i] <= cutinset)
                            compCut[i] = cutpts[i];
                        else if (myStartpts[i] < cutonset && cutonset < myEndpts[i])
                            compCut[i] = (myEndpts[i] - cutonset) * cutpts[i] / (myEndpts[i] - myStartpts[i]);
                        else if (myStartpts[i] < cutinset && cutinset < myEndpts[i])
                            compCut[i] = (cutinset - myStartpts[i]) * cutpts[i] / (myEndpts[i] - myStartpts[i]);
                        // When the whole cut sits inside one micro cut, this overrides the earlier
                        // branches with the overlap of the cut's own width.
                        if (myStartpts[i] <= cutonset && cutinset <= myEndpts[i] && cutonset < cutinset)
                            compCut[i] = (cutinset - cutonset) * cutpts[i] / (myEndpts[i] - myStartpts[i]);
                    }
                    // Recut GC micro cut data for the light ends
                    if(cutonset < myEndpts[0] && _myAssay.UseGCDataInRecut)
                    {
                        // The gas-data window covers the cut from its start to its end or to the
                        // first micro cut's end point, whichever is lower, as in
                        // GetFirstMicroCutCompositionForLightEndGC.
                        double startPoint = cutonset;
                        double endPoint = myEndpts[0];
                        if (cutinset <= myEndpts[0])
                            endPoint = cutinset;
                        System.Collections.Generic.List<string> compname = new System.Collections.Generic.List<string>();
                        System.Collections.Generic.List<double> refcomp = new System.Collections.Generic.List<double>();
                        System.Collections.Generic.List<double> compNBP = new System.Collections.Generic.List<double>();
                        // Get GC data of microcuts
                        bool gotComposition = true;
                        try
                        {
                            // The composition basis follows the yield basis named by propName:
                            // mole, volume or mass.
                            if (propName.CompareTo("CutYieldByMol") == 0)
                            {
                                gotComposition = LightEndCompByYield(_myAssay, propName, "MoleComposition", compname, compNBP, refcomp, FEMPTY);
                            }
                            else if (propName.CompareTo("CutYieldByVol") == 0)
                            {
                                gotComposition = LightEndCompByYield(_myAssay, propName, "VolumeComposition", compname, compNBP, refcomp, FEMPTY);
                            }
                            else if (propName.CompareTo("CutYieldByWt") == 0)
                            {
                                gotComposition = LightEndCompByYield(_myAssay, propName, "MassComposition", compname, compNBP, refcomp, FEMPTY);
                            }
                        }
                        catch (Exception) { }   // Keep going even if there is an exception
                        // compNBP and refcomp are read at the same indices as compname, so
                        // LightEndCompByYield must fill all three lists in step.
                        int nGC = compname.Count();
                        double evalwtfrac = 0.0;
                        for (int i = 0; i < nGC; i++)
                        {
                            // Only components with a positive amount and a boiling point inside
                            // the window add to the first micro cut's fraction.
                            if (startPoint + COMPTOL <= compNBP[i] && compNBP[i] <= endPoint && refcomp[i] > 0.0)
                            {
                                evalwtfrac += refcomp[i];
                            }
                        }
                        // The gas-data sum replaces the interpolated fraction of the first micro
                        // cut only when it is a valid fraction between 0 and 1.
                        if (gotComposition && (evalwtfrac >= 0.0 && evalwtfrac <= 1.0))
                            compCut[0] = evalwtfrac;

                    }
                }
                else
                    for (int i = 0; i < compCut.Length; i++)
                        compCut[i] = cutinf.myMolcomposition[i];
                // The sum of compCut is the normal divisor. When it differs from the requested
                // Yield by more than 0.01 (as a fraction), Yield is used instead. For example, a
                // sum of 0.25 against Yield 25% keeps 0.25.
                double denom = 0.0;
                for (int i = 0; i < compCut.Length; i++)
                    denom = denom + compCut[i];
                if (Math.Abs(denom - Yield) > 0.01)
                    denom = Yield;
                for (int i = 0; i < myYield.Count(); i++)
                {
                    yield[i] = compCut[i] / denom;
                }
            }
            catch (Exception) { }
            return yield;
        }
        /// <summary>
        /// Checks val against the property's limits. A value just outside a limit, within
        /// AFAMPreDefineValue.Tol, is snapped onto that limit through the ref parameter and
        /// accepted. A null property is rejected.
        /// </summary>
        public bool IsWithinLimit(IAfamProperty pr, ref double val)
        {
            if (pr != null)
            {
                double p1 = pr.LowerLimit;
                double p2 = pr.UpperLimit;
                if (p1 <= val && val <= p2) return true;
                if (Math.Abs(val - p2) < AFAMPreDefineValue.Tol)
                {
                    val = p2;
                    return true;
                }
                if (Math.Abs(val - p1) < AFAMPreDefineValue.Tol)
                {
                    val = p1;
                    return true;
                }
            }
            return false;
        }
        // Calculate RON and MON blending
        bool RONMON(CutInfo cutinf, out double B_RON, out double B_MON)
        {
            int i;
            // The array is sized by the mass composition but filled from the volume composition,
            // so both compositions must have the same length.
            double[] VolumeFraction = new double[cutinf.myMasscomposition.Count()];
            for (i = 0; i < cutinf.myVolcomposition.Count(); i++)
            {
                VolumeFraction[i] = cutinf.myVolcomposition[i];
            }
            double[] PropRON = GetAfamMicroCutProps("RONClear", null);
            double[] PropMON = GetAfamMicroCutProps("MONClear", null);
            double[] AromByVol = GetAfamMicroCutProps("AromByVol", null);
            double[] OlefByVol = GetAfamMicroCutProps("OlefinsByVol", null);
            if (PropRON == null || PropMON == null || AromByVol == null || OlefByVol == null)
            {
                B_RON = FEMPTY;
                B_MON = FEMPTY;
                return false;
            }
            Healy_RONMON(VolumeFraction, cutinf.myVolcomposition.Count(), PropRON, PropMON, OlefByVol, AromByVol,
                out double BlndRON, out double BlndMON);
            B_RON = BlndRON;
            B_MON = BlndMON;
            return true;
        }
        // Healy_RONMON method
        bool Healy_RONMON(double[] VolumeFraction, int nVolumeFraction, double[] RON, double[] MON, 
            double[] Olefins, double[] Aromatics, out double BlendedRON, out double BlendedMON)
        {
            double k1 = .05411;
            double k2 = .00098;
            double k3 = -.00074;
            double k4 = .03908;
            double k5 = 0.0;
            double k6 = -.00703;
            double SumRON = 0.0, SumMON = 0.0, SumOlef = 0.0, SumArom = 0.0, SumSen = 0.0;
            double SumRon2 = 0.0, SumMon2 = 0.0, SumOlef2 = 0.0, SumArom2 = 0.0;
            bool GoodMON = true;
            // Check that MON lies within a plausible range of RON
            for (int i = 0; i < nVolumeFraction; i++)
            {
                // If any cut with a positive fraction has a MON outside half to double its RON,
                // the correction terms are dropped and plain volume averages are returned.
                if ((MON[i] > 2.0 * RON[i] || MON[i] < 0.5 * RON[i]) && VolumeFraction[i] > 0.0)
                {
                    GoodMON = false;
                    break;
                }
            }
            for (int i = 0; i < nVolumeFraction; i++)
            {
                // Entries equal to FEMPTY are left out of the averages, but the sensitivity sums
                // use RON and MON as they are.
                if (RON[i] != FEMPTY) SumRON += RON[i] * VolumeFraction[i];
                if (MON[i] != FEMPTY) SumMON += MON[i] * VolumeFraction[i];
                if (Olefins[i] != FEMPTY) SumOlef += Olefins[i] * VolumeFraction[i];
                if (Aromatics[i] != FEMPTY) SumArom += Aromatics[i] * VolumeFraction[i];
                SumSen += (RON[i] - MON[i]) * VolumeFraction[i];
                SumRon2 += (RON[i]) * (RON[i] - MON[i]) * VolumeFraction[i];
                SumMon2 += (MON[i]) * (RON[i] - MON[i]) * VolumeFraction[i];
                if (Olefins[i] != FEMPTY) SumOlef2 += Olefins[i] * Olefins[i] * VolumeFraction[i];
                if (Aromatics[i] != FEMPTY) SumArom2 += Aromatics[i] * Aromatics[i] * VolumeFraction[i];
            }
            if (GoodMON)
            {
                // Each correction term has the form of a weighted variance, Σ(v·x²) − (Σv·x)², or
                // a covariance with sensitivity, so it is 0 for a single component.
                BlendedRON = SumRON + k1 * (SumRon2 - SumRON * SumSen)
                              + k2 * (SumOlef2 - SumOlef * SumOlef)
                              + k3 * (SumArom2 - SumArom * SumArom);
                // k5 is 0, so olefins do not change MON. The aromatics term is squared and scaled
                // by 0.0001.
                BlendedMON = SumMON + k4 * (SumMon2 - SumMON * SumSen)
                              + k5 * (SumOlef2 - SumOlef * SumOlef)
                              + k6 * (SumArom2 - SumArom * SumArom) * (SumArom2 - SumArom * SumArom) * .0001;
            }
            else
            {
                BlendedRON = SumRON;
                BlendedMON = SumMON;
            }
            return true;
        }
        // Blended Motor Octane Number Calculation 
        // For iMethod == 0 : Volume Average
        // For iMethod == 1 : RONMON
        double MON(CutInfo cutinf, double MinTreshhold, int iMethod)
        {
            double MON = 0.0;
            double[] PropMON = GetAfamMicroCutProps("MONClear", null);
            double[] VolumeFraction = cutinf.myVolcomposition;
            double TotalFrac = 0;
            if (PropMON == null) return FEMPTY;
            for (int i = 0; i < PropMON.Count(); i++)
            {
                if (PropMON[i] != FEMPTY)
                {
                    // Only the volume of micro cuts with MON data counts toward the threshold.
                    TotalFrac += VolumeFraction[i];
                }
            }
            if (TotalFrac < MinTreshhold)
            {
                return FEMPTY;
            }
            else
            {
                if (iMethod == 1)
                {
                    if (RONMON(cutinf, out double ret1, out double ret2))
                    {
                        if (ret2 != FEMPTY)
                        {
                            return ret2;
                        }
                    }
                }
                // The volume average is not renormalized by TotalFrac; for example, MON 80 and 90
                // at 0.5 each give 85, but with only 0.9 covered the sum is scaled down too.
                bool GoodMON = false;
                for (int i = 0; i < PropMON.Count(); i++)
                {
                    if (PropMON[i] == FEMPTY)
                        continue;
                    else
                    {
                        MON = MON + PropMON[i] * VolumeFraction[i];
                        GoodMON = true;
                    }
                }
                if (!GoodMON)
                {
                    MON = FEMPTY;
                }
                return MON;
            }
        }
        
        /// <summary>
        /// Writes the TBP temperature at perc percent (0–100) of the cut, in Celsius, to retTBP.
        /// CompType picks the weighting composition: 0 volume, 1 mass, any other value mole.
        /// </summary>
        unsafe bool TBP_X(CutInfo cutinf, int phase, double perc, double* retTBP, int CompType)
        {
            // An out-of-range percentage is answered with FEMPTY but still counts as success.
            if (perc < 0.0 || perc > 100.0)
            {
                *retTBP = FEMPTY;
                return true;
            }
            // Get the boiling points used to calculate the TBP index
            double[] VolCuts = new double[1];
            double[] TBP = new double[1];
            VolCuts[0] = perc / 100.0;
            double[] pointVol;
            pointVol = GetAfamMicroCutProps("CentroidBoilTemp", null);
            bool goodData = true;
            if (pointVol == null)
            {
                *retTBP = FEMPTY;
                return false;
            }
            if (goodData)
            {
                // Any micro cut without a centroid boiling temperature marks the data as
                // incomplete; Blend_TBP receives this through goodData.
                for (int i = 0; i < pointVol.Length; i++)
                {
                    if (pointVol[i] == FEMPTY)
                    {
                        goodData = false;
                        break;
                    }
                }
            }
            double[] TmpFrac = new double[pointVol.Length];
            fixed (double* r = pointVol, rr = TmpFrac)
            {
                for (int i = 0; i < TmpFrac.Length; i++)
                {
                    rr[i] = r[i];
                }
            }
            double[] fraction = new double[cutinf.myVolcomposition.Length];
            double Fsum = 0.0;
            if (CompType == 0)
            {
                for (int i1 = 0; i1 < cutinf.myVolcomposition.Count(); i1++)
                {
                    fraction[i1] = cutinf.myVolcomposition[i1];
                    Fsum += cutinf.myVolcomposition[i1];
                }
            }
            else if (CompType == 1)
            {
                for (int i1 = 0; i1 < cutinf.myMasscomposition.Count(); i1++)
                {
                    fraction[i1] = cutinf.myMasscomposition[i1];
                    Fsum += cutinf.myMasscomposition[i1];
                }
            }
            else
            {
                for (int i1 = 0; i1 < cutinf.myMolcomposition.Count(); i1++)
                {
                    fraction[i1] = cutinf.myMolcomposition[i1];
                    Fsum += cutinf.myMolcomposition[i1];
                }
            }
            // Renormalizes the chosen fractions to sum to 1, unless they are all near zero.
            if (Fsum > 1e-6)
            {
                for (int i1 = 0; i1 < cutinf.myVolcomposition.Length; i1++)
                    fraction[i1] /= Fsum;
            }
            int[] CutPts = new int[cutinf.myVolcomposition.Length];
            fixed (double* v = VolCuts, tmpTBP = TBP, t = TmpFrac, vol = fraction)
            fixed (int* icut = CutPts)
            {
                bool bRet = false;
                // Blend_TBP is asked for one cut point, VolCuts[0], and writes its temperature in
                // Kelvin to tmpTBP.
                bRet = Blend_TBP(vol, t, cutinf.myVolcomposition.Length,tmpTBP, v, 1, goodData, FEMPTY, FEMPTY);
                // retTBP is written only on success with a real value; otherwise it keeps what the
                // caller passed in.
                if (bRet && *tmpTBP != FEMPTY)
                {
                    *retTBP = *tmpTBP - 273.15;
                }
                return bRet;
            }
        }
        /// <summary>
        /// Fills D86_6[0] with the 5% point and D86_6[1] with the 95% point, so the pointer must
        /// reach two doubles. The 95% point is computed only if the 5% point succeeds.
        /// </summary>
        unsafe bool D86_BorderPoints(CutInfo cutinf, int phase, double* D86_6, int CompType)
        {
            return D86_x(phase, cutinf,  .05, D86_6, CompType) && D86_x (phase, cutinf,.95, (D86_6+1),CompType );
        }
        ///<summary>
        /// Calculates the API gravity of the cut from its standard liquid density.
        ///</summary>
        /// <param name="cutinf">Cut Info collected from myCut and myFraction.</param>
        double AFAMAPIGravity(CutInfo cutinf)
        {
            // Specific gravity is the standard liquid density divided by NBS_RO60. For example, a
            // specific gravity of 0.85 gives 141.5/0.85 − 131.5 ≈ 34.97.
            double SpecificGravity = ReCutStdLiquidDensity(cutinf) / NBS_RO60;
            if (SpecificGravity > 1e-6)
            {
                return 141.5 / SpecificGravity - 131.5;
            }
            else
            {
                return FEMPTY;
            }
        }
        ///<summary>
        /// Implements Watson K Method.
        ///</summary>
        /// <param name="cutinf">Cut Info collected from myCut and myFraction.</param>
        double WatsonK(CutInfo cutinf)
        {
            // Watson K is the cube root of the mean boiling point in Rankine divided by specific
            // gravity. For example, 300 °C gives (300+273.15)·1.8 = 1031.67, cube root about 10.1,
            // and at SG 0.85 a K of about 11.9.
            double K = FEMPTY;
            double SpecificGravity = FEMPTY;
            double meaV90 = ReCutCentroidBoilTemp(cutinf);
            double mean90K = (meaV90 + 273.15) * 1.8;
            SpecificGravity = ReCutStdLiquidDensity(cutinf) / NBS_RO60;
            // mean90K is computed before the check, but it is used only when the centroid
            // temperature is present and the specific gravity is positive.
            if (meaV90 != FEMPTY && SpecificGravity > 1e-6)
            {
                K = Math.Pow(mean90K, 0.3333333333333333) / SpecificGravity;
            }
            return K;
        }
        ///<summary>
        /// Calculates the average of the blended RON and MON.
        ///</summary>
        /// <param name="MinTreshhold">Minimum Threshold</param>
        /// <param name="iMethod">The method used to calculate properties.</param>
        /// <param name="cutinf">Cut Info collected from myCut and myFraction.</param>
        double DONClear(double MinTreshhold,int iMethod ,CutInfo cutinf)
        {
            // Each octane number is evaluated on its own through EvaluateProp, and FEMPTY results
            // when either is missing. For example, RON 95 and MON 85 give 90.
            double DON = FEMPTY;
            double RONS= EvaluateProp(null, cutinf, "RONClear", null, FEMPTY, -1);
            double MONS= EvaluateProp(null, cutinf, "MONClear", null, FEMPTY, -1);
            if (RONS!=FEMPTY && MONS!=FEMPTY) DON = (RONS + MONS) / 2;
            return DON;
        }
        ///<summary>
        /// Implements RON Blend method.
        ///</summary>
        /// <param name="MinTreshhold">Minimum Threshold</param>
        /// <param name="iMethod">The nMethod used to calculate properties.Value can be:
        /// - 0 _ VOL_AVG: Linear Blend (Volume Average).
        /// - 1 _ RONMON: Use Motor Octane Number blend.
        /// - 2 _ KESLER_BLEND.</param>
        /// <param name="cutinf">Cut Info collected from myCut and myFraction.</param>
        double RON(CutInfo cutinf, double MinTreshhold, int iMethod)
        {
            double RON = 0.0;
            double[] PropRON = GetAfamMicroCutProps("RONClear", null);
            double[] VolumeFraction = cutinf.myVolcomposition;
            double TotalFrac = 0.0;
            if (PropRON == null) return FEMPTY;
            for (int i = 0; i < PropRON.Count(); i++)
            {
                if (PropRON[i] != FEMPTY)
                {
                    TotalFrac += VolumeFraction[i];
                }
            }
            // Only micro cuts with RON data count toward the threshold, as in MON.
            if (TotalFrac < MinTreshhold)
            {
                return FEMPTY;
            }
            else
            {
                double V_90 = 0.0;
                // The index method maps each micro cut's RON to a blending index with one of three
                // power laws (below 76.85, below 95.937, or above), averages the indices by
                // volume, and inverts the matching law.
                if (iMethod == 2)
                {
                    double C4A = FEMPTY;
                    double C4 = 76.85;
                    double C4B = 43.196;
                    double C5 = 0.00137;
                    double C5A = 2.1;
                    double C5B = 95.937;
                    double C6 = 50.896;
                    double C6A = 6.1e-9;
                    double C6B = 4.75;
                    double C7 = -103.32;
                    double C7A = 17.3621;
                    double C7B = .5;
                    for (int i = 0; i < PropRON.Count(); i++)
                    {
                        if (PropRON[i] <= 0) continue;
                        if (PropRON[i] < C4)
                        {
                            // Micro cuts with RON at or below 0 are skipped, and so add no index.
                            C4A = C4B + C5 * Math.Pow(PropRON[i], C5A);
                        }
                        else if (PropRON[i] < C5B)
                        {
                            C4A = C6 + C6A * Math.Pow(PropRON[i], C6B);
                        }
                        else
                        {
                            C4A = C7 + C7A * Math.Pow(PropRON[i], C7B);
                        }
                        V_90 += C4A * VolumeFraction[i];
                    }
                    if (V_90 > 1e-10)
                    {
                        // The breakpoints are the index values at RON 76.85 and 95.937, so the
                        // inversion uses the same law that produced the index. For example, RON 90
                        // alone gives an index of about 62.6, which lies between 55.7 and 66.7, so
                        // the middle law inverts it back to 90.
                        if (V_90 < C4B + C5 * Math.Pow(C4, C5A))
                        {
                            if ((V_90 - C4B) / C5 > 0)
                                return Math.Exp((1 / C5A) * Math.Log((V_90 - C4B) / C5));
                        }
                        if (V_90 < C6 + C6A * Math.Pow(C5B, C6B))
                        {
                            if ((V_90 - C6) / C6A > 0)
                                return Math.Exp((1 / C6B) * Math.Log((V_90 - C6) / C6A));
                        }
                        // Calculate Research Octane Number
                        if ((V_90 - C7) / C7A > 0)
                            return Math.Exp((1 / C7B) * Math.Log((V_90 - C7) / C7A));
                        // An index of 1e-10 or less skips the index method and ends in the volume
                        // average below.
                        return FEMPTY;
                    }
                }
                // Method 1 uses the Healy RON when available; otherwise it falls through to the
                // volume average.
                if (iMethod == 1)
                {
                    if (RONMON(cutinf, out double ret1, out double ret2))
                    {
                        if (ret1 != FEMPTY)
                        {
                            return ret1;
                        }
                    }
                }
                bool GoodRON = false;
                for (int i = 0; i < PropRON.Count(); i++)
                {
                    if (PropRON[i] == FEMPTY)
                        continue;
                    else
                    {
                        RON = RON + PropRON[i] * VolumeFraction[i];
                        GoodRON = true;
                    }
                }
                if (!GoodRON)
                {
                    RON = FEMPTY;
                }
                return RON;
            }
        }
        ///<summary>
        /// Invokes Blend SmokePoint method.
        ///</summary>
        /// <param name="MinTreshold">Minimum Threshold</param>
        /// <param name="cutinf">Cut Info collected from myCut and myFraction.</param>
        double RecutSmokePoint(double MinTreshold, CutInfo cutinf)
        {
            double SmokePoint = 0.0;
            // When the blended smoke point is unavailable, it is estimated from API gravity and
            // centroid boiling temperature.
            SmokePoint = this.SmokePoint(cutinf, MinTreshold);
            if (SmokePoint == FEMPTY)
            {
                double cbtemp, density, API;
                cbtemp = EvaluateProp(null, cutinf, "CentroidBoilTemp", null, FEMPTY, -1);
                density = EvaluateProp(null, cutinf, "StdLiquidDensity", null, FEMPTY, -1);
                // Here 141500 divides the raw density. For example, a density of 800 gives an API
                // of 45.375. With a centroid temperature of 200, the result is 0.839·45.375 +
                // 0.0182634·473.15 − 22.97 ≈ 23.74, divided by 1000 to 0.02374.
                API = 141500.0 / (density) - 131.5;
                SmokePoint = 0.839 * API + 0.0182634 * (cbtemp + 273.15) - 22.97;
                SmokePoint /= 1000;
                // A negative estimate is replaced by a tiny positive value so the result stays
                // positive.
                if (SmokePoint < 0) SmokePoint = 1.0e-9;
            }
            return SmokePoint;
        }

        ///<summary>
        /// Invokes SmokePoint method.
        ///</summary>
        /// <param name="MinTreshold">Minimum Threshold.</param>
        /// <param name="cutinf">Cut Info collected from myCut and myFraction.</param>
        unsafe double SmokePoint(CutInfo cutinf, double MinTreshold)
        {
            double SmokePoint = 0.0;
            double TotalFrac = 0.0;
            // Buffers are allocated on the stack with one slot per micro cut, so their size
            // follows the composition length.
            double* VolumeFraction = stackalloc double[cutinf.myVolcomposition.Count()];
            // Sum the volume fractions
            for (int i = 0; i < cutinf.myVolcomposition.Count(); i++)
            {
                VolumeFraction[i] = cutinf.myVolcomposition[i];
                // FEMPTY volume fractions count as 0 in both the threshold sum and the blend.
                if (VolumeFraction[i] == FEMPTY) VolumeFraction[i] = 0.0;
                TotalFrac = TotalFrac + VolumeFraction[i];
            }
            if (TotalFrac < MinTreshold) return FEMPTY;
            double* workSmoke = stackalloc double[cutinf.myVolcomposition.Count()];
            double[] PropSmoke = GetAfamMicroCutProps("SmokePt", null);
            if (PropSmoke == null) return FEMPTY;
            // Clip the small values to 1E-6.
            for (int i = 0; i < PropSmoke.Count(); i++)
            {
                // Positive smoke points below 1e-6 are raised to 1e-6. Zero and negative values
                // pass through unchanged.
                if (PropSmoke[i] > 0.0 && PropSmoke[i] < 1.0E-6)
                    workSmoke[i] = 1.0E-6;
                else
                    workSmoke[i] = PropSmoke[i];
            }
            // Get the Result
            SmokePoint = Blend_SmokePointMix1(VolumeFraction, workSmoke, PropSmoke.Count());
            if (SmokePoint < 1.0E-8)
            {
                SmokePoint = FEMPTY;
            }
            return SmokePoint;
        }

        // Convert TBP to D2887
        unsafe bool APITBPtoD2887(CutInfo cutinf, double[] D2887)
        {
            // Boiling point cut points = 5%, 10%, 30%, 50%, 70%, 90%, 95% and 100%
            double[] myCutPoints = new double[8] {.05,.1,.3,.5,.7,.9,.95,1.0 };
            // Get Centroid boil Temperature from microcut data 
            double[] pointVol = GetAfamMicroCutProps("CentroidBoilTemp", null);
            // Fills D2887, which needs at least eight entries, with D2887 temperatures at 5, 10,
            // 30, 50, 70, 90, 95 and 100% of the cut, in Celsius. It returns false with every
            // entry set to FEMPTY when the conversion fails.
            if (pointVol == null) return false;
            bool goodData = true;
            if (pointVol == null)
                goodData = false;
            if (goodData)
            {
                // Any FEMPTY centroid temperature marks the data as incomplete; the loop does not
                // stop early, but the outcome is the same.
                for (int i = 0; i < pointVol.Count(); i++)
                {
                    if (pointVol[i] == FEMPTY)
                    {
                        goodData = false;
                    }
                }
            }
            double[] TmpFrac = new double[pointVol.Count()];
            fixed (double* tmp = pointVol, tmpTmpFrac = TmpFrac)
            {
                for (int i = 0; i < TmpFrac.Count(); i++)
                {
                    tmpTmpFrac[i] = tmp[i];
                }
            }
            double[] fraction = new double[cutinf.myVolcomposition.Count()];
            double Fsum = 0.0;
            // Mass fractions, renormalized to sum to 1, weight the blend. The buffer is sized by
            // the volume composition, so both lengths must match.
            for (int i1 = 0; i1 < cutinf.myMasscomposition.Count(); i1++)
            {
                fraction[i1] = cutinf.myMasscomposition[i1];
                Fsum += fraction[i1];
            }
            if (Fsum > 1e-6)
            {
                for (int i1 = 0; i1 < cutinf.myMasscomposition.Count(); i1++)
                    fraction[i1] /= Fsum;
            }
            bool ret = false;
            double[] tbp = new double[8];
            fixed (double* tmpTBP = tbp, tmpVol = fraction, tmpTmpFrac = TmpFrac, tmpCut = myCutPoints)
            {
                // The TBP temperatures at the eight cut points, in Kelvin, are converted to the
                // D2887 basis only when the blend succeeds.
                if (Blend_GetTBPCutsFromNBP(tmpTBP, tmpCut, 8, tmpTmpFrac, tmpVol, cutinf.myMasscomposition.Count(), goodData))
                {
                    double[] DTBP = new double[8];
                    for (int i1 = 0; i1 < DTBP.Count(); i1++)
                        DTBP[i1] = tbp[i1];
                    ret = API3A31_TBPtoD2887(DTBP, D2887);
                }
            }
            if (!ret)
            {
                for (int i=0; i<8; i++)
                    D2887[i] = FEMPTY;
                return false;
            }
            else
            {
                for (int i = 0; i < 8; i++)
                {
                    // Only real values are shifted to Celsius; FEMPTY entries stay as markers.
                    if (D2887[i] != FEMPTY)
                        D2887[i] = D2887[i] - 273.15;  // Converted from K to C
                }
            }
            
            return true;
        }

        ///<summary>
        /// Calculate Freeze point
        ///</summary>
        /// <param name="iMethod">
        /// 0: volume-weighted average
        /// 1: result from AMOS Blender
        /// 2: Method via Index1
        /// Default 0</param>
        /// <param name="cutinf">Cut Info collected from myCut and myFraction</param>
        unsafe double FreezePoint(CutInfo cutinf, int iMethod)
        {
            double FZThresh = 0.0;
            double index1 = 0.0, TBlend_index1 = 0.0;
            double denum = 0.0;

            double[] VolumeFraction = new double[cutinf.myVolcomposition.Count()];
            for (int i = 0; i < cutinf.myVolcomposition.Count(); i++)
            {
                VolumeFraction[i] = cutinf.myVolcomposition[i];
            }

            double[] TmpL = GetAfamMicroCutProps("FreezePoint", null);
            if (TmpL == null) return FEMPTY;
            double[] workset = new double[TmpL.Count()];

            for (int i = 0; i < TmpL.Count(); i++)
            {
                if (TmpL[i] != FEMPTY)
                {
                    denum = denum + VolumeFraction[i];
                }
            }
            // The 0.95 coverage rule applies to all three methods.
            if (denum < .95) return FEMPTY;
            bool GoodFP = false;
            if (iMethod == 0)
            {
                // Volume-weighted average of the micro cut freeze points
                for (int i = 0; i < TmpL.Count(); i++)
                {
                    workset[i] = TmpL[i];
                    // Only micro cuts with data and a volume fraction above 1e-6 contribute. The
                    // sum is not divided by the covered fraction.
                    if (workset[i] != FEMPTY && VolumeFraction[i] > 1e-6)
                    {
                        FZThresh = FZThresh + workset[i] * VolumeFraction[i];
                        GoodFP = true;
                    }
                }
                if (GoodFP)
                {
                    if (FZThresh != FEMPTY)
                        FZThresh = FZThresh - 273.15;  // Converted from K to C
                }
                else
                {
                    FZThresh = FEMPTY;
                }
                return FZThresh;
            }
            if (iMethod == 1)
            {
                // Blended Result from AMOS 8 point Blending
                for (int i = 0; i < TmpL.Count(); i++)
                {
                    workset[i] = TmpL[i];
                    if (workset[i] != FEMPTY && VolumeFraction[i] > 1e-6)
                    {
                        FZThresh = FZThresh + workset[i] * VolumeFraction[i];
                        GoodFP = true;
                    }
                }
                if (GoodFP)
                {
                    fixed (double* vf = VolumeFraction, ws = workset)
                    {
                        // The volume average from the loop above only decides whether any data
                        // exists; the Blend_FreezePoint result replaces it.
                        FZThresh = Blend_FreezePoint(vf, ws, TmpL.Count());
                    }
                    if (FZThresh != FEMPTY)
                        FZThresh = FZThresh - 273.15;  // Converted from K to C
                }
                else
                {
                    FZThresh = FEMPTY;
                }
                return FZThresh;
            }
            if (iMethod == 2)
            {
                // Method via Index1
                for (int i = 0; i < TmpL.Count(); i++)
                {
                    // Values below COMPTOL are skipped. Each freeze point is turned into an index,
                    // the indices are averaged by volume, and the mixture index is turned back
                    // into a temperature.
                    if (TmpL[i] < COMPTOL) continue;
                    index1 = FreezePointIndex1(TmpL[i]);
                    TBlend_index1 = TBlend_index1 + VolumeFraction[i] * index1;
                }
                if (TBlend_index1 > 1e-8)
                {
                    FZThresh = FreezePointFromIndex1Mix(TBlend_index1) - 273.15;
                    return FZThresh;
                }
                return FEMPTY;
            }
            return FEMPTY;
        }
        ///<summary>
        /// Implements Recut CetaneIndexMethod method.
        ///</summary>
        /// <param name="myapi">The property instance that may override the estimation method.</param>
        /// <param name="cutinf">Cut Info collected from myCut and myFraction.</param>
        unsafe double RecutCetaneIndex(IAfamPropertyInstance myapi, CutInfo cutinf)
        {
            double result = FEMPTY;
            result = VolumeBlend("CetaneIndex",cutinf, 0.95, null);
            bool ChangeMethod = false;
            // The property definition is looked up in the assay's referenced properties first,
            // then in the global list.
            IAfamProperty prop = _myAssay.ReferencedProperties.Find("CetaneIndex");
            if (prop == null) prop = GlobalPropList.Find("CetaneIndex");
            string EstimationMethod = prop.EstimationMethod;
            string OverrideMethod = myapi.Method;
            if (!string.IsNullOrEmpty(OverrideMethod))
            {
                if (EstimationMethod != OverrideMethod)
                {
                    EstimationMethod = OverrideMethod;
                    ChangeMethod = true;
                }
            }
            if (result == FEMPTY || ChangeMethod)
            {
                if (EstimationMethod.CompareTo("ABML_D976-80") == 0
                    || EstimationMethod.CompareTo("ABML_D4737") == 0
                    || EstimationMethod.CompareTo("ABML_D4737-96a") == 0)
                {
                    double density = FEMPTY;
                    density = ReCutStdLiquidDensity(cutinf);
                    if (density != FEMPTY)
                    {
                        density = density / NBS_RO60;
                        // ABML_D976-80 sends two inputs (specific gravity and D86 at 50%); the two
                        // D4737 variants send four (specific gravity and D86 at 10, 50 and 90%).
                        int iMethod = 1;
                        int nindex = 2; // For formula 1
                        int ncases = 1; // # Cases to be evaluated
                        double[] dataIn = new double[ncases];
                        double[] dataOut = new double[ncases];
                        if (EstimationMethod.CompareTo("ABML_D4737") == 0)
                        {
                            iMethod = 2;
                            nindex = 4;
                        }
                        else if (EstimationMethod.CompareTo("ABML_D4737-96a") == 0)
                        {
                            iMethod = 3;
                            nindex = 4;
                        }

                        double[][] TempIn = new double[1][];
                        TempIn[0] = new double[nindex];
                        TempIn[0][0] = density;
                        double D86_10 = FEMPTY;
                        double D86_50 = FEMPTY;
                        double D86_90 = FEMPTY;
                        // Distillation points that cannot be computed stay FEMPTY and are passed
                        // on as they are.
                        D86_x(4, cutinf, 10.0, &D86_10, 0);
                        D86_x(4, cutinf, 50.0, &D86_50, 0);
                        D86_x(4, cutinf, 90.0, &D86_90, 0);
                        if (iMethod == 1)
                        {
                            TempIn[0][1] = D86_50;
                        }
                        else
                        {
                            TempIn[0][1] = D86_10;
                            TempIn[0][2] = D86_50;
                            TempIn[0][3] = D86_90;
                        }
                        // ABMLCalculator evaluates one case and writes its result to dataOut[0].
                        ABMLCalculator(ncases, nindex, TempIn, dataOut, EstimationMethod);
                        result = dataOut[0];
                    }
                }
                else if (EstimationMethod.CompareTo("ASTM-D4737") == 0)
                {
                    // ASTM D4737 Diesel Index
                    result = CetaneIndex(cutinf, 4, 2);
                }
                else
                {
                    // Any other method name is evaluated as a formula of the global property with
                    // the same name, again with 0.95 coverage. Without such a property the
                    // volume-blend result stands.
                    IAfamProperty prop2 = GlobalPropList.Find(prop.Name);
                    if (prop2 != null)
                        result = EvalulateFormulaMethod(prop2, myapi, cutinf, 0.95, 0.0);
                }
            }
            return result;
        }
    }
}
