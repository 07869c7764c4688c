/*
 * Computes one property value for a cut of an assay from per-micro-cut data. EvaluateProp takes
 * the property name and parameter from a property instance or from its arguments, and finds the
 * property definition. It then sends composition names to Composition and the rest to one of two
 * switches: one for properties without a parameter and one for properties with a numeric
 * parameter. Results pass through formula overrides, default blending, range and limit checks, and
 * a country-based default for whole crude. The index helpers call EvaluateProp again for their
 * base property, and FEMPTY marks "no value" throughout.
 */
using System;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : BelneLia.TorroRex.Infrastructure.IAfamCalculateAssay
    {
        /// <summary>
        /// Turns volume fractions over the micro-cuts into normalised mole fractions: each fraction
        /// times standard liquid density gives a mass, that mass divided by molecular weight gives
        /// moles, and each cut's moles are divided by the total. Example with two cuts: vol
        /// 0.5/0.5, density 800/900, MW 100/200 give 4 and 2.25, total 6.25, so the mole fractions
        /// are 0.64 and 0.36.
        /// </summary>
        private double[] ConvertVolToMol(double[] volcomposition)
        {
            // Sized to the micro-cut count and left all zeros, so a zero molar total returns an
            // all-zero composition, not a division by zero.
            double[] molcomposition = new double[_myAssay.MicroCuts.Cuts.Length];
            try
            {
                int n = _myAssay.MicroCuts.Cuts.Length;
                // Both lookups return one entry per micro-cut, and volcomposition is expected to
                // have at least n entries in the same order.
                double[] mwt = GetAfamMicroCutProps("MolecularWeight", null);
                double[] rhoStd = GetAfamMicroCutProps("StdLiquidDensity", null);
                double sum = 0;
                double t = 0;
                for (int j = 0; j < n; j++)
                {
                    // First pass only builds the molar total needed to normalise; the second loop
                    // computes the same terms again and divides each by it.
                    t = volcomposition[j] * rhoStd[j] / mwt[j];
                    sum = sum + t;
                }
                // When every volume fraction is zero, all terms are zero and the zero-filled array
                // is returned as is.
                if (sum == 0) return molcomposition;
                for (int j = 0; j < n; j++)
                {
                    t = volcomposition[j] * rhoStd[j] / mwt[j];
                    molcomposition[j] = t / sum;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the lookups or the index arithmetic reaches the caller, unlike
                // EvaluateProp, which turns failures into FEMPTY.
                throw (ex);
            }
            return molcomposition;
        }



        /// <summary>
        /// Evaluate assay properties
        /// </summary>
        /// <param name="myapi">assay property instance object encpsulating property and parameters, for non-paramer properties, passed in as null</param>
        /// <param name="cutinf">carrier object to encapsulate existing cut information incl. cut lower and upper temperature, and yield</param>
        /// <param name="propname">assay property name, if known, accepted value for metric both metric US, if left blank as or passed in as empty string "", code will determine appropriately</param>
        /// <param name="sParam">string value input for string parameter properties, such a distillation method property, default not passed if not required</param>
        /// <param name="dParam">input value for assay property with parameter, assumed strictly in SI unit, i.e. K, or m^3/m^3, etc. Conversion is handled before entering this function. Default not passed, if not required.</param>
        /// <param name="method">estimation method flag, -1 by default</param>
        public unsafe double EvaluateProp(IAfamPropertyInstance myapi, CutInfo cutinf, string propname = "", string sParam = null, double dParam = FEMPTY, int method = -1)
        {
            // Every exception in the body, including those from the recursive EvaluateProp calls
            // made by the derived properties, ends in the catch below and gives FEMPTY.
            try
            {
                // A supplied property instance takes priority: its property name replaces
                // propname, and its parameter replaces dParam or sParam according to the
                // parameter's value type.
                if (myapi != null)
                {
                    propname = myapi.Property.Name;
                    if (myapi.Parameter != null)
                    {
                        // SI and MgL parameters are both treated as numeric and read through
                        // ValueSI, so both reach the parameter switch below.
                        if (myapi.Parameter.VType == AfamValueType.SIValueType || myapi.Parameter.VType == AfamValueType.MgLValueType)
                        {
                            dParam = myapi.Parameter.ValueSI;
                        }
                        else if (myapi.Parameter.VType == AfamValueType.StringValueType)
                        {
                            // A string parameter sets sParam, which makes the first branch below
                            // be skipped; only Composition names use sParam.
                            sParam = myapi.Parameter.StringValue;
                        }
                    }
                }
                IAfamProperty prp;

                // Without an instance the definition is looked up by name, first among the assay's
                // referenced properties and then in the global list. It may stay null, and a null
                // definition throws later at IsFormula, which the outer catch turns into FEMPTY.
                if (myapi == null)
                {
                    prp = _myAssay.ReferencedProperties.Find(propname);
                    if (prp == null) prp = GlobalPropList.Find(propname);
                }
                else
                    prp = myapi.Property;

                double result = FEMPTY;
                int ncuts = _myAssay.MicroCuts.Cuts.Cuts.Count();

                // This is a substring test, so any name containing "Composition" is handled here
                // before the yield and range checks, and the range, limit and whole-crude steps
                // never run for it.
                if (propname.Contains("Composition")) // these could be actual name, not user property or formula property names
                {
                    result = Composition(propname, cutinf, sParam, 0, myapi);
                    return result;
                }

                // we first treat the property handling if they are not parameter propperties, no dPram set, and sParam is not set, these cover (nearly) all properties.
                if (dParam == FEMPTY && (sParam == null || sParam == ""))
                {
                    // The weight yield fraction is scaled to percent. Zero or negative yield means
                    // the cut holds no assay material, and the checks below decide how that case
                    // is handled.
                    double dyield = 100.0 * AfamCutYield("CutYieldByWt", cutinf);

                    // A cut with no yield is recut by RecutOutsideAssayRange only if it lies
                    // wholly above the final or below the initial boiling point. A zero-yield cut
                    // inside the range still goes to the switch.
                    if (dyield <= 0)
                    {
                        if (cutinf._myCut != null)
                        {
                            double cutlow = 0;
                            double cuthigh = 0;
                            // Tolerance in SI temperature units. For example, with a final boiling
                            // point of 800 and a cut lower bound of 800, 800.001 >= 800, so the
                            // cut counts as outside the range.
                            double tol = 1.0e-3;
                            double ibp = 0;
                            double bft = 0;

                            cutlow = cutinf._myCut.LowerTemperature.ValueSI;
                            cuthigh = cutinf._myCut.UpperTemperature.ValueSI;
                            ibp = _myAssay.InitialBoilingPoint.ValueSI;
                            bft = _myAssay.FinalBoilingPoint.ValueSI;
                            if (cutlow + tol >= bft)
                            {
                                result = RecutOutsideAssayRange(propname, cutinf);
                                return result;
                            }
                            if (cuthigh - tol <= ibp)
                            {
                                result = RecutOutsideAssayRange(propname, cutinf);
                                return result;
                            }
                        }
                        else
                            return FEMPTY;
                    }

                    // Each case sets result or leaves it FEMPTY. A name with no case here keeps
                    // FEMPTY and relies on the formula or default blending steps after the switch.
                    switch (propname)
                    {
                        case "SpecificVolume":
                            // Specific volume is NBS_RO60 divided by the recut standard liquid
                            // density, the inverse of the ratio used as specific gravity in other
                            // cases.
                            result = NBS_RO60 / ReCutStdLiquidDensity(cutinf);
                            break;
                        case "Watson K":
                            result = WatsonK(cutinf);
                            break;
                        case "APIGravity":
                            result = AFAMAPIGravity(cutinf);
                            break;
                        case "BureauMinesCorrelationIndex":
                            double rat = 0;
                            double Tb = 0;
                            // The density divided by NBS_RO60 is used as specific gravity, and the
                            // centroid boiling temperature is changed from Celsius to Kelvin by
                            // adding 273.15 before the correlation.
                            rat = ReCutStdLiquidDensity(cutinf) / NBS_RO60;
                            Tb = ReCutCentroidBoilTemp(cutinf) + 273.15;
                            result = 48640 / Tb + 473.7 * rat - 456.8;
                            break;
                        case "StdGasDensity":
                            result = ReCutStdGasDensity(myapi, cutinf);
                            break;
                        case "StdLiquidDensity":
                            result = ReCutStdLiquidDensity(cutinf);
                            break;
                        case "AnilinePoint":
                            result = AnilinPt(0, cutinf);
                            break;
                        case "AnilineGravityProduct":
                            result = RecutAnilineGravityProduct(cutinf);
                            break;
                        case "CloudPoint":
                            result = CloudPt(0, cutinf);
                            break;
                        case "TVP":
                            result = ReCutTVP(cutinf);
                            break;
                        case "RVP":
                            result = ReCutRVP(cutinf);
                            break;
                        case "CentroidBoilTemp":
                            result = ReCutCentroidBoilTemp(cutinf);
                            break;
                        case "AromaticityFactor":
                            result = RecutAromaticityFactor(cutinf);
                            break;
                        case "CtoHRatioByWt":
                            // Unlike the other mass-blended cases, this one goes through
                            // MassBlendWithGC. The 0.95 passed here and in most blending calls is
                            // passed on unchanged to the blend routine.
                            result = MassBlendWithGC(propname, cutinf, 0.95);
                            break;
                        case "RamsCarbonResidueByWt":
                            // A measured or blended value is used if there is one. Otherwise the
                            // value is estimated from the Conradson carbon of the same cut, which
                            // is itself evaluated recursively.
                            result = MassBlend(propname, cutinf, 0.95);
                            if (result == FEMPTY)
                            {
                                double CON = EvaluateProp(null, cutinf, "ConradsonCarbonByWt", null, FEMPTY);
                                // Values at or below 0.0001 and at or above 100 are returned
                                // unchanged. This also keeps Math.Log away from zero and negative
                                // input.
                                if(CON<=0.0001)
                                {
                                    result = CON;
                                }
                                else if(CON>=100)
                                {
                                    result = CON;
                                }
                                else
                                {
                                    // The correlation is a quartic in ln(CON), applied to the log
                                    // and then exponentiated. Example: CON = 1 gives ln = 0, so
                                    // LRCR = -0.2238 and the result is about 0.80.
                                    double L_CON = Math.Log(CON);
                                    double A = -0.2238;
                                    double B = 0.917;
                                    double C = 0.0691;
                                    double D = -0.0048;
                                    double E = -0.0008;
                                    double LRCR = A + B * L_CON + C * L_CON * L_CON + D * L_CON * L_CON * L_CON + E * L_CON * L_CON * L_CON * L_CON;
                                    double RCR = Math.Exp(LRCR);
                                    result = RCR;
                                }
                            }
                            break;
                        case "AromByWt": // mass property at present treated in the same way as volume property.
                        case "ConradsonCarbonByWt":
                        case "Color":
                        case "NaphthenesByWt":
                        case "NitrogenByWt":
                        case "ParaffinsByWt":
                        case "SulfurByWt":
                        case "C5Mass":
                        case "WaxContent":
                        case "CuStripCorrosion":
                        case "NaphthalenesByWt":
                        case "SaturatesByWt":
                        case "ResinsByWt":
                        case "CarbonByWt":
                        case "ThiophenesByWt":
                        case "MonoAromByWt":
                        case "DiAromByWt":
                        case "TriAromByWt":
                        case "PolyAromByWt":
                        case "OxygenContent":
                        case "OxygenateContent":
                        case "MonoAromCore":
                        case "TolueneInsolubles":
                        case "DiAromCore":
                        case "TriAromCore":
                        case "PolyAromCore":
                        case "TotalAcidNumber":
                            // These mass-based properties keep FEMPTY when no data blends, unlike
                            // the next group, which falls back to zero.
                            result = MassBlend(propname, cutinf, 0.95);
                            break;
                        case "PValue":
                        case "AsphalteneByWt":
                        case "CopperByWt":
                        case "NickelByWt":
                        case "MercaptanSulfurByWt":
                        case "SodiumByWt":
                        case "VanadiumByWt":
                        case "IronByWt":
                        case "HydrogenByWt":
                        case "BasicNitrogenByWt":
                        case "SulfideByWt":
                        case "ZincByWt":
                        case "TinByWt":
                        case "ChromiumByWt":
                        case "LeadByWt":
                        case "AluminiumByWt":
                        case "MagnesiumByWt":
                        case "MetalByWt":
                        case "nC7InsolublesByWt":
                        case "BariumByWt":
                        case "SeleniumByWt":
                        case "SiliconByWt":
                        case "ArsenicByWt":
                        case "CadmiumByWt":
                        case "MercuryByWt":
                        case "NaClByWt":
                        case "SaltByWt":
                        case "MudByWt":
                        case "ChloridesByWt":
                        case "MolybdenumByWt":
                        case "AshByWt":
                        case "GumByWt":
                        case "nC7ByWt":
                        case "MicroCarbonResidueByWt":
                        case "nC5InsolublesByWt":
                        case "NaphthenicAcidByWt":
                        case "OlefinsByWt":
                            // For this group, having no data means the component is absent, so
                            // FEMPTY is replaced by 0 and the later fallback blending never runs
                            // for them.
                            result = MassBlend(propname, cutinf, 0.95);
                            if (result == FEMPTY)
                                result = 0;
                            break;
                        case "AromByVol":
                        case "NaphthenesByVol":
                        case "ParaffinsByVol":
                        case "C5Vol":
                        case "BromineNumber":
                        case "NaphthalenesByVol":
                        case "SaturatesByVol":
                        case "ResinsByVol":
                        case "ThiophenesByVol":
                        case "MonoAromByVol":
                        case "DiAromByVol":
                        case "TriAromByVol":
                        case "PolyAromByVol":
                        case "TotalAcidNumberByVol":
                            // Volume-basis counterparts are blended by volume fraction; FEMPTY is
                            // kept when nothing blends.
                            result = VolumeBlend(propname, cutinf, 0.95);
                            break;
                        case "NaphthenicAcidByVol":
                        case "OlefinsByVol":
                            // As with the zero-defaulting mass group, an empty volume blend
                            // becomes 0 for these two.
                            result = VolumeBlend(propname, cutinf, 0.95);
                            if (result == FEMPTY)
                                result = 0;
                            break;
                        case "Penetration":
                            result = RecutPenetration(cutinf);
                            break;
                        case "SofteningPoint":
                            result = RecutSofteningPoint(cutinf);
                            break;
                        case "GrossHeatingValue":
                            result = RecutGrossHeatingValue(cutinf);
                            break;
                        case "NetHeatingValue":
                            result = RecutNetHeatingValue(cutinf);
                            break;
                        case "VABP":
                            result = RecutVABP(cutinf);
                            break;
                        case "WABP":
                            result = RecutWABP(cutinf);
                            break;
                        case "nParaffinsByVol":
                            result = RecutNParaffinsByVol(cutinf);
                            break;
                        case "nParaffinsByWt":
                            result = RecutNParaffinsByWt(cutinf);
                            break;
                        case "isoParaffinsByVol":
                            result = RecutIsoParaffinsByVol(cutinf);
                            break;
                        case "isoParaffinsByWt":
                            result = RecutIsoParaffinsByWt(cutinf);
                            break;
                        case "ColdFilterPlugPoint":
                            // The cold filter plug point is estimated as the recursively evaluated
                            // cloud point minus 5, and stays FEMPTY if no cloud point exists.
                            double cpt = EvaluateProp(null, cutinf, "CloudPoint", null, FEMPTY);
                            if (cpt != FEMPTY)
                                result = cpt - 5;
                            break;
                        case "N+2A":
                            // N+2A and N+A are built from the recursively evaluated volume percent
                            // of naphthenes and aromatics, and give a value only when both exist.
                            double np = EvaluateProp(null, cutinf, "NaphthenesByVol", null, FEMPTY);
                            double ar = EvaluateProp(null, cutinf, "AromByVol", null, FEMPTY);
                            if (np != FEMPTY && ar != FEMPTY)
                                result = np + 2 * ar;
                            break;
                        case "N+A":
                            double np1 = EvaluateProp(null, cutinf, "NaphthenesByVol", null, FEMPTY);
                            double ar1 = EvaluateProp(null, cutinf, "AromByVol", null, FEMPTY);
                            if (np1 != FEMPTY && ar1 != FEMPTY)
                                result = np1 + ar1;
                            break;
                        case "CetaneNumber":
                            // A blended cetane number is used if there is one. Otherwise it is
                            // estimated from the centroid boiling temperature and API gravity.
                            result = MassBlend(propname, cutinf, 0.95);
                            if (result == FEMPTY)
                            {
                                double v = ReCutCentroidBoilTemp(cutinf);
                                // Celsius is converted to Fahrenheit, and non-positive values are
                                // clamped to 0.001 so the Log10 calls below stay defined.
                                v = v * 1.8 + 32;
                                if (v < 0) v = 0.001;
                                double sg = ReCutStdLiquidDensity(cutinf) / NBS_RO60;
                                // The specific gravity is converted to API gravity by the standard
                                // 141.5/SG - 131.5 relation before it enters the DCN polynomial.
                                sg = 141.5 / sg - 131.5;
                                if (v > 0)
                                {
                                    double DCN = 97.833 * Math.Log10(v) * Math.Log10(v) + 2.2088 * sg * Math.Log10(v) +
                                                   0.01247 * sg * sg - 423.51 * Math.Log10(v) - 4.7808 * sg + 419.59; // this is the mod ASTM 4737-96a method
                                      // The DCN from the polynomial is mapped to the reported
                                      // cetane number through a second-order correction.
                                      result = 0.49083 + 1.06577 * DCN - 0.0010552 * DCN * DCN;
                                }
                                else
                                    result = FEMPTY;
                            }
                            break;
                        case "CetaneIndex":
                            result = RecutCetaneIndex(myapi, cutinf);
                            break;
                        case "CloudPointIndex":
                            result = RecutCloudPtIndex(myapi, cutinf);
                            break;
                        case "PourPointIndex":
                            result = RecutPourPointIdx(myapi, cutinf);
                            break;
                        case "FlashPointIndex":
                            result = RecutFlashPointIndex(myapi, cutinf);
                            break;
                        case "DieselIndex":
                            result = RecutDieselIdx(myapi, cutinf);
                            break;
                        case "PenetrationIndex":
                            result = RecutPenetrationIdx(myapi, cutinf);
                            break;
                        case "CutYieldByWt":
                            // Cut yields are returned in percent, scaled from AfamCutYield's
                            // fractional result. The Wt, Vol and Mol variants differ only in the
                            // basis name passed.
                            result = 100.0 * AfamCutYield("CutYieldByWt", cutinf);
                            break;
                        case "CutYieldByVol":
                            result = 100.0 * AfamCutYield("CutYieldByVol", cutinf);
                            break;
                        case "CumulativeYieldByWt":
                            if (_myAssay != null)
                            {
                                // The cumulative yield is the yield of a temporary cut from IBP up
                                // to this cut's upper temperature. FBP is used instead when there
                                // is no cut or its upper temperature is not an SI value.
                                IAfamCutDescription tmpCut = _myAssay.CreateCut();
                                tmpCut.Name = "cumCut";
                                tmpCut.LowerTemperature.ValueSI = IBP;
                                if (cutinf != null && cutinf._myCut != null && cutinf._myCut.UpperTemperature.VType == AfamValueType.SIValueType)
                                    tmpCut.UpperTemperature.ValueSI = cutinf._myCut.UpperTemperature.ValueSI;
                                else
                                    tmpCut.UpperTemperature.ValueSI = FBP;

                                // Only the first CutYieldByWt instance on the micro-cut properties
                                // is recut. With none, result stays FEMPTY and the generic
                                // fallbacks below apply.
                                var apis = _myAssay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");

                                if (apis.Any())
                                {
                                    IAfamPropertyInstance api = apis.FirstOrDefault();
                                    result = ReCutProperty(_myAssay,api, tmpCut);
                                }
                            }
                            break;
                        case "CumulativeYieldByVol":
                            if (_myAssay != null)
                            {
                                // This is the volume-basis copy of the cumulative yield block
                                // above, recutting the first CutYieldByVol instance over the same
                                // IBP-to-upper-temperature span.
                                IAfamCutDescription tmpCut = _myAssay.CreateCut();
                                tmpCut.Name = "cumCut";
                                tmpCut.LowerTemperature.ValueSI = IBP;
                                if (cutinf != null && cutinf._myCut != null && cutinf._myCut.UpperTemperature.VType == AfamValueType.SIValueType)
                                    tmpCut.UpperTemperature.ValueSI = cutinf._myCut.UpperTemperature.ValueSI;
                                else
                                    tmpCut.UpperTemperature.ValueSI = FBP;

                                var apis = _myAssay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");

                                if (apis.Any())
                                {
                                    IAfamPropertyInstance api = apis.FirstOrDefault();
                                    result = ReCutProperty(_myAssay,api, tmpCut);
                                }
                            }
                            break;
                        case "MONClear":
                            int fMetric = 0;
                            // fMetric becomes 1 only when the property offers more than one
                            // blending method and the selected one contains "Healy"; otherwise 0
                            // is passed to MON.
                            if (prp != null && prp.BlendingMethods.Count() > 1)
                            {
                                if (prp.BlendingMethod.Contains("Healy"))
                                    fMetric = 1;
                            }
                            result = MON(cutinf, 0.95, fMetric);
                            break;
                        case "RONClear":
                            int fMetric1 = 0;
                            // This is the same Healy selection as for MON, applied to the research
                            // octane number.
                            if (prp != null && prp.BlendingMethods.Count() > 1)
                            {
                                if (prp.BlendingMethod.Contains("Healy"))
                                    fMetric1 = 1;
                            }
                            result = RON(cutinf, 0.95,fMetric1);
                            break;
                        case "DONClear":
                            result = DONClear(0.95, 0, cutinf);
                            break;
                        case "SmokePt":
                            result = RecutSmokePoint(0.95, cutinf);
                            break;
                        case "SmokePointIndex":
                            result = RecutSmokePointIndex(myapi, cutinf);
                            break;
                        case "FreezePoint":
                            result = RecutFreezePt(cutinf);
                            break;
                        case "FreezePointIndex":
                            result = RecutFreezePointIndex(myapi, cutinf);
                            break;
                        case "CutYieldByMol":
                            result = 100.0 * AfamCutYield("CutYieldByMol", cutinf);
                            break;
                        case "MolecularWeight":
                            result = ReCutMW(cutinf);
                            break;
                        case "FlashPoint":
                            // The flash point is computed by ABMLFlashPoint with a fixed set of
                            // coefficients passed directly in the call.
                            result = ABMLFlashPoint(0, cutinf, 0, -68.6257, 0.360719, 0.360719, 1.0);
                            break;
                        case "LuminometerNumber":
                            result = RecutLuminometerNumber(cutinf);
                            break;
                        case "PourPoint":
                            result = RecutPourPoint(cutinf);
                            break;
                        case "Arom-1RingByWt":
                        case "Arom-2RingByWt":
                        case "Arom-3RingByWt":
                        case "Arom-4RingByWt":
                        case "Arom-4+RingByWt":

                        case "Naphthenes-1RingByWt":
                        case "Naphthenes-2RingByWt":
                        case "Naphthenes-3RingByWt":
                        case "Naphthenes-4RingByWt":
                        case "Naphthenes-4+RingByWt":

                        case "HydroArom-1A1NByWt":
                        case "HydroArom-1A2NByWt":
                        case "HydroArom-1A3NByWt":
                        case "HydroArom-Naphthalene1NByWt":
                        case "HydroArom-FluoreneByWt":
                        case "HydroArom-2A2NByWt":
                        case "HydroArom-3A1NByWt":
                        case "HydroArom-1A3+NByWt":
                        case "HydroArom-2A2+NByWt":
                        case "HydroArom-3A1+NByWt":
                        case "HydroArom-3+AByWt":

                        case "NeutralNitrogen-0A0NByWt":
                        case "NeutralNitrogen-1AByWt":
                        case "NeutralNitrogen-2AByWt":
                        case "NeutralNitrogen-3AByWt":
                        case "NeutralNitrogen-1NByWt":
                        case "NeutralNitrogen-2NByWt":
                        case "NeutralNitrogen-3NByWt":
                        case "NeutralNitrogen-1A1NByWt":
                        case "NeutralNitrogen-2A1NByWt":
                        case "NeutralNitrogen-1A2NByWt":
                        case "NeutralNitrogen-2A1+NByWt":
                        case "NeutralNitrogen-1A2+NByWt":
                        case "NeutralNitrogen-3+AByWt":
                        case "NeutralNitrogen-0A3+NByWt":

                        case "BasicNitrogenRing-0A0NByWt":
                        case "BasicNitrogenRing-1NByWt":
                        case "BasicNitrogenRing-1AByWt":
                        case "BasicNitrogenRing-1A1NByWt":
                        case "BasicNitrogenRing-2AByWt": 
                        case "BasicNitrogenRing-2NByWt":
                        case "BasicNitrogenRing-2A1NByWt":
                        case "BasicNitrogenRing-1A2NByWt":
                        case "BasicNitrogenRing-3AByWt":
                        case "BasicNitrogenRing-3NByWt":
                        case "BasicNitrogenRing-2A1+NByWt":
                        case "BasicNitrogenRing-1A2+NByWt":
                        case "BasicNitrogenRing-3+AByWt":
                        case "BasicNitrogenRing-0A3+NByWt":

                        case "Thiophenes-0A0NByWt":
                        case "Thiophenes-1AByWt":
                        case "Thiophenes-1NByWt":
                        case "Thiophenes-1A1NByWt":
                        case "Thiophenes-2AByWt":
                        case "Thiophenes-2NByWt":
                        case "Thiophenes-2A1NByWt":
                        case "Thiophenes-1A2NByWt":
                        case "Thiophenes-3AByWt":
                        case "Thiophenes-3NByWt":
                        case "Thiophenes-1A2+NByWt":
                        case "Thiophenes-2A1+NByWt":
                        case "Thiophenes-3+AByWt":
                        case "Thiophenes-0A3+NByWt":

                        case "AromaticCarbon_Ca":
                        case "NaphthenicCarbon_Cn":
                        case "C13-NMR-AromaticCarbon_Ca":
                        case "C13-NMR-NaphthenicCarbon_Cn":
                        case "C13-NMR-ParaffinicCarbon_Ctp":
                        case "C13-NMR-IsoparaffinicCarbon_Cip":
                        case "C13-NMR-NparaffinicCarbon_Cnp":
                        case "CarbonAverage":
                        case "CarbonParaffinAverage":
                        case "CarbonNaphtheneAverage":
                        case "CarbonAromaticAverage":
                        case "CarbonOlefinAverage":
                        case "BranchAverage":
                        case "DBEAverage":
                        case "DBEParaffinAverage":
                        case "DBENaphtheneAverage":
                        case "DBEAromaticAverage":
                        case "DBEOlefinAverage":
                        case "k1PNAViscosityParameter":
                            // These ring-class, NMR-carbon and average structure properties are
                            // all mass-blended with no zero default, so missing data stays FEMPTY.
                            result = MassBlend(propname, cutinf, 0.95);
                            break;
                    }
                    // this is a blanket catch for non-complicated property such as C5 or end point or some such for formula properties (irrespective of any "magic" such as special property name or such property).
                    if (prp.IsFormula)
                    {
                        // For formula properties, a non-empty user-blend result, or else a formula
                        // result, replaces whatever the switch produced; an empty one leaves the
                        // switch value in place.
                        double tmpResult = FEMPTY;
                        tmpResult = BlendUserProperty(prp, cutinf);
                        if (tmpResult == FEMPTY)
                            tmpResult = EvaluateFormulaProperty(prp, myapi, cutinf, 0.95, 0.0);
                        if (tmpResult != FEMPTY)
                            result = tmpResult;

                        // Formula temperatures are shifted by 273.15, from the SI Kelvin scale to
                        // the Celsius scale used by the built-in cases.
                        if (prp.UnitDimensionName == "Temperature" && result != FEMPTY) result -= 273.15;
                    }

                    // fall back to the default blending method
                    if (result == FEMPTY)
                    {
                        // If nothing above gave a value, the property's configured blending method
                        // decides between mass and volume blending. Any other method name leaves
                        // FEMPTY.
                        if (prp.BlendingMethod == "MassBlend")
                            result = MassBlend(propname, cutinf, 0.95);
                        if (prp.BlendingMethod == "VolumeBlend")
                            result = VolumeBlend(propname, cutinf, 0.95);
                    }

                    // Post-processing needs a real cut: results outside the property's valid range
                    // are dropped, and an empty whole-crude result in a valid range takes the
                    // country's bulk default value.
                    if (cutinf._myCut != null)
                    {
                        if (!IsValidRange(prp, cutinf))
                            result = FEMPTY;
                        if (result == FEMPTY && IsWholeCrude(cutinf._myCut) && IsValidRange(prp, cutinf))
                        {
                            // The bulk default is looked up by the assay's country and the
                            // property name. FEMPTY is passed as the fallback, so a missing entry
                            // still yields no value.
                            string country = _myAssay.Description.Country;
                            double defaultValue = FEMPTY;
                            result = BulkPropertyValues.GetValue(country, prp.Name, defaultValue);
                        }
                        // IsWithinLimit receives result by reference and may adjust it. When the
                        // check fails, the value is discarded as FEMPTY.
                        if (!IsWithinLimit(prp, ref result))
                            result = FEMPTY;
                    }
                    return result;
                }
                else if (myapi != null && (myapi.Parameter.VType == AfamValueType.SIValueType || myapi.Parameter.VType == AfamValueType.MgLValueType) || (myapi == null && dParam != FEMPTY))  // all properties that have a parameter
                {
                    // Parameter branch. Unlike the first branch, a zero-yield cut returns FEMPTY
                    // at once, with no recut outside the assay range.
                    double dyield = 100.0 * AfamCutYield("CutYieldByWt", cutinf);

                    if (dyield <= 0)
                        return FEMPTY;

                    // A string parameter with an instance does not satisfy the branch condition,
                    // so it falls to the final else and returns FEMPTY.
                    switch (propname)
                    {
                        case "CurveFitData":
                            // The parameter is appended in G4 format to build the blended name.
                            // For example, dParam 0.5 blends "CurveFitData0.5".
                            propname = propname + dParam.ToString("G4"); // for this ocassion, the property name is passed in as nonsence, private function handled it.
                            double tmpResult = FEMPTY;
                            tmpResult = VolumeBlend(propname, cutinf, 0.95);
                            if (tmpResult != FEMPTY)
                                result = tmpResult;
                            break;
                        case "KinematicViscosity":
                            // Viscosities take the SI parameter directly. The remaining cases read
                            // it back from myapi instead, so they need an instance.
                            result = ReCutKinematicViscosity(dParam, cutinf);
                            break;
                        case "ViscosityIndex":
                            result = RecutViscosityIndex(myapi, cutinf);
                            break;
                        case "RVPIndex":
                            result = RecutRVPIndex(myapi, cutinf);
                            break;
                        case "DynamicViscosity":
                            result = ReCutDynamicViscosity(dParam, cutinf);
                            break;
                        case "LiquidDensity":
                            result = ReCutLiquidDensity(myapi, cutinf);
                            break;
                        case "MONLeaded":
                            result = RecutMONLeaded(myapi, cutinf);
                            break;
                        case "RONLeaded":
                            result = RecutRONLeaded(myapi, cutinf);
                            break;
                        case "DONLeaded":
                            result = RecutDONLeaded(myapi, cutinf);
                            break;
                        case "RefractIdx":
                            result = RecutRefractIdx(myapi, cutinf);
                            break;
                        case "CuStripCorrosion":
                            result = MassBlend(propname, cutinf, 0.95);
                            break;
                        case "Distillation Mass @ X Pct":
                            double retTmp;
                            // The instance's method string picks the distillation curve, and TBP
                            // is used for no instance or an unknown method. The trailing 1 here
                            // and 0 in the volume case choose mass or volume basis.
                            switch (myapi != null ? myapi.Method : null)
                            {
                                case "TBP":
                                    result = TBP_xPlot(4, cutinf, dParam, 1);
                                    break;
                                case "D86":
                                    // D86_xPlot returns its value through a pointer to a local,
                                    // which is why EvaluateProp is declared unsafe.
                                    D86_xPlot(4, cutinf, dParam, &retTmp, 1);
                                    result = retTmp;
                                    break;
                                case "D2887":
                                    retTmp = D2887_xPlot(4, cutinf, dParam);
                                    result = retTmp;
                                    break;
                                case "D1160":
                                    double retTmp1 = D1160_xPlot(cutinf, 4, dParam, 1);
                                    result = retTmp1;
                                    break;
                                default:
                                    retTmp = TBP_xPlot(4, cutinf, dParam, 1);
                                    result = retTmp;
                                    break;
                            }
                            // At 0 percent, a result of exactly 36.0 is replaced by the assay's
                            // initial boiling point.
                            if (dParam == 0 && result == 36.0)
                            {
                                result = _myAssay.InitialBoilingPoint.ValueSI;
                            }
                            break;
                        case "Distillation Vol @ X Pct":
                            switch (myapi != null ? myapi.Method : null)
                            {
                                case "TBP":
                                    result = TBP_xPlot(4, cutinf, dParam, 0);
                                    break;
                                case "D86":
                                    D86_xPlot(4, cutinf, dParam, &retTmp, 0);
                                    result = retTmp;
                                    break;
                                case "D2887":
                                    // No volume-basis D2887 curve is evaluated; this method always
                                    // returns FEMPTY here.
                                    result = FEMPTY;
                                    break;
                                case "D1160":
                                    double retTmp1 = D1160_xPlot(cutinf, 4, dParam, 0);
                                    result = retTmp1;
                                    break;
                                default:
                                    retTmp = TBP_xPlot(4, cutinf, dParam,0);
                                    result = retTmp;
                                    break;
                            }
                            // This is the same 0-percent substitution by the initial boiling point
                            // as in the mass case.
                            if (dParam == 0 && result == 36.0)
                            {
                                result = _myAssay.InitialBoilingPoint.ValueSI;
                            }
                            break;
                        case "Distillation Mass @ Temp":
                            // The method string is mapped to a numeric curve id for
                            // DistillationYield, and TBP's id 1 is kept for no instance or
                            // unrecognised methods.
                            int methId = 1;
                            switch (myapi != null ? myapi.Method : null)
                            {
                                case "TBP":
                                    methId = 1;
                                    break;
                                case "D86":
                                    methId = 2;
                                    break;
                                case "D2887":
                                    methId = 3;
                                    break;
                                case "D1160":
                                    methId = 4;
                                    break;
                            }
                            // Here dParam is a temperature, and the yield up to it comes back on a
                            // mass basis because of the trailing 1.
                            double retTmp2 = DistillationYield(cutinf, 4, dParam, methId, 1);
                            result = retTmp2;
                            break;
                        case "Distillation Vol @ Temp":
                                int methId1 = 1;
                                switch (myapi != null ? myapi.Method : null)
                                {
                                    case "TBP":
                                        methId1 = 1;
                                        break;
                                    case "D86":
                                        methId1 = 2;
                                        break;
                                    case "D2887":
                                        // The volume basis sends 9999 for D2887 in place of the
                                        // mass case's 3, and DistillationYield receives it
                                        // unchanged.
                                        methId1 = 9999;
                                        break;
                                    case "D1160":
                                        methId1 = 4;
                                        break;
                                }
                                double retTmp3 = DistillationYield(cutinf, 4, dParam, methId1, 0);
                                result = retTmp3;
                                break;
                    }
                    // This is the same range, whole-crude default and limit post-processing as in
                    // the first branch, applied to parameter properties.
                    if (cutinf._myCut != null)
                    {
                        if (!IsValidRange(prp, cutinf))
                            result = FEMPTY;
                        if (result == FEMPTY && IsWholeCrude(cutinf._myCut) && IsValidRange(prp, cutinf))
                        {
                            string country = _myAssay.Description.Country;
                            double defaultValue = FEMPTY;
                            result = BulkPropertyValues.GetValue(country, prp.Name, defaultValue);
                        }
                        if (!IsWithinLimit(prp, ref result))
                            result = FEMPTY;
                    }
                    return result;
                }
                else
                    return FEMPTY;
            }
            catch
            {
                // Any exception during evaluation becomes FEMPTY, so callers see "no value" and
                // never an error.
                return FEMPTY;
            }
        }
        /// <summary>
        /// Gets the freeze point index from the recursively evaluated freeze point. The method is
        /// the instance's Method when given, otherwise the property's EstimationMethod.
        /// Aspen_FreezePointIndex uses PC_FreezePointIndex2, and any other method evaluates the
        /// global property definition as a formula.
        /// </summary>
        private double RecutFreezePointIndex(IAfamPropertyInstance myapi, CutInfo cutinf)
    {
        double propvalue = FEMPTY;
        double alpt = EvaluateProp(null, cutinf, "FreezePoint", null, FEMPTY); 
       
        // Without an instance, the definition comes from the global list by the fixed index name,
        // and its estimation method becomes the default.
        IAfamProperty prpInst = myapi != null ? myapi.Property : GlobalPropList.Find("FreezePointIndex");
        string propMethodName = string.Empty;

        if (prpInst != null
            && prpInst.EstimationMethod != null)
        {
            propMethodName = prpInst.EstimationMethod;
        }

        bool selectMethod = false;

        // A non-empty method on the instance overrides the default and forces evaluation even when
        // the freeze point is FEMPTY.
        if (myapi != null
            && !string.IsNullOrEmpty(myapi.Method))
        {
            propMethodName = myapi.Method;
            selectMethod = true;
        }


        // Without a freeze point and without an explicit method, propvalue stays FEMPTY.
        if (alpt != FEMPTY || selectMethod)
        {
            if (propMethodName != null && propMethodName.CompareTo("Aspen_FreezePointIndex") == 0)
                propvalue = PC_FreezePointIndex2(alpt);           
            else
            {
                  // The formula path always uses the global list definition with the property's
                  // name, not the instance's own property object.
                  IAfamProperty currentProp = GlobalPropList.Find(prpInst.Name);
                if (currentProp != null)
                    propvalue = EvalulateFormulaMethod(currentProp, myapi, cutinf, 0.95, 0.0);
            }
        }
        return propvalue;
    }
    /// <summary>
    /// Gets the smoke point index from the recursively evaluated smoke point. For the
    /// Aspen_SmokePointIndex method it is 1.0e-3 divided by the smoke point; for example, a smoke
    /// point of 25 gives 4.0e-5. Other methods evaluate the global property definition as a
    /// formula.
    /// </summary>
    private double RecutSmokePointIndex(IAfamPropertyInstance myapi, CutInfo cutinf)
    {
        double propvalue = FEMPTY;
        double SmPt = EvaluateProp(null, cutinf, "SmokePt", null, FEMPTY); 
        IAfamProperty prpInst = myapi != null ? myapi.Property : GlobalPropList.Find("SmokePointIndex");
        string propMethodName = string.Empty;
        if (prpInst != null && !string.IsNullOrEmpty(prpInst.EstimationMethod))
            propMethodName = prpInst.EstimationMethod;

        string propMethodValue = string.Empty;
        bool selectMethod = false;
        if (myapi != null && !string.IsNullOrEmpty(myapi.Method))
        {
            propMethodName = myapi.Method;
            selectMethod = true;
        }
        // A zero smoke point counts as missing, like FEMPTY, so the reciprocal is not taken unless
        // a method was explicitly chosen on the instance.
        if ((SmPt != FEMPTY && SmPt != 0) || selectMethod)
        {
            if (propMethodName != null && propMethodName.CompareTo("Aspen_SmokePointIndex") == 0)
                propvalue = 1.0e-3/SmPt;
            else
            {
                // As with the freeze point index, the formula route looks the property up in the
                // global list by name, and a missing definition leaves FEMPTY.
                var currentProp = GlobalPropList.Find(prpInst.Name);
                if (currentProp != null)
                    propvalue = EvalulateFormulaMethod(currentProp, myapi, cutinf, 0.95, 0.0);
            }
        }
        return propvalue;
    }


    /// <summary>
    /// Gets the RVP index from the recursively evaluated RVP, choosing the method from the instance
    /// first and then from the property's EstimationMethod. The ABML method goes through
    /// ABMLCalculator, the Aspen method through PC_RVPIndex1, and any other method through the
    /// formula evaluation.
    /// </summary>
    private double RecutRVPIndex(IAfamPropertyInstance myapi, CutInfo cutinf)
    {
      double propvalue = FEMPTY;
      double rvp = EvaluateProp(null, cutinf, "RVP", null, FEMPTY);
      
        IAfamProperty prpInst = myapi != null ? myapi.Property : GlobalPropList.Find("RVPIndex");
        string propMethodName = string.Empty;

        if (prpInst != null
            && prpInst.EstimationMethod != null)
        {
            propMethodName = prpInst.EstimationMethod;
        }
        string propMethodValue = string.Empty;
        bool selectMethod = false;

        if (myapi != null
            && !string.IsNullOrEmpty(myapi.Method))
        {
            propMethodName = myapi.Method;
            selectMethod = true;
        }

        // ABMLCalculator works on arrays, so the single RVP value is wrapped in one-element input
        // and output arrays.
        int n = 1;
        double[]k = new double[n];
        double[] m = new double[n];
       
        // As in the other index helpers, evaluation runs when RVP exists or a method was
        // explicitly selected on the instance.
        if (rvp != FEMPTY || selectMethod)
        {
            // propMethodName starts as string.Empty and is only replaced by non-null values, so
            // these CompareTo calls always have a string to compare.
            if (propMethodName.CompareTo("ABML_RVPIndex") == 0)
            {
                k[0] = rvp;
                // The index is read from the first output slot once ABMLCalculator has filled m
                // for the named method.
                ABMLCalculator(n, k, m, propMethodName);
                propvalue = m[0];
            }

             else if (propMethodName.CompareTo("Aspen_RVPIndex") == 0)
                 propvalue = PC_RVPIndex1(rvp);
          
            else
            {
                // Names matching neither the ABML nor the Aspen method fall back to the formula
                // evaluation of the global definition.
                var currentProp = GlobalPropList.Find(prpInst.Name);
                if (currentProp != null)
                    propvalue = EvalulateFormulaMethod(currentProp, myapi, cutinf, 0.95, 0.0);
            }
        }
        return propvalue;
   }
}
}
