/*
 * Fills the kinematic-viscosity anchor columns of an assay's micro-cut table, and holds shared
 * lookup data plus the SCDTower helper class for the wrapper. PopulateViscosityAnchors walks five
 * fixed temperatures. For each one that lacks a valid value, EstimateViscosityAtTemperature recuts
 * the assay per micro cut, turns the results into indexes with PC_ViscosityIndex3, fills gaps from
 * CallHYSYSLinear, and collects one per-cut list keyed by temperature. A KinematicViscosity
 * instance is then created for each collected temperature, and SetViscValuestoMicrocut writes the
 * lists into the table. PureAnchorViscosities then overwrites the pure-component rows with
 * volume-weighted blends of GetCompViscIdx indexes. Values travel as viscosity indexes throughout,
 * with FEMPTY marking an empty one.
 */
using AMOS;
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;


namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {

        /// <summary>
        /// The steps run in a fixed order: estimate the missing anchors, create their instances,
        /// then write. A temperature that already has at least one valid value is left untouched. A
        /// temperature whose estimate fails the count check gets neither an instance nor values.
        /// </summary>
        public void PopulateViscosityAnchors(IAfamAssay assay)
        {
            List<double> temps = GetAnchorViscosityTemperatures();
            // Keyed by anchor temperature. Each list holds one index per micro cut, in the order
            // of assay.MicroCuts.Cuts.Cuts, because SetViscValuestoMicrocut reads the lists by
            // position.
            Dictionary<double, List<double>> microCutViscosities = new Dictionary<double, List<double>>();

            foreach (double temp in temps)
            {
                // Skips anchors that already carry a valid value, so measured data is never
                // replaced by an estimate.
                if (!CheckForViscosityTemperature(assay.MicroCuts, temp))
                {
                    EstimateViscosityAtTemperature(assay, temp, microCutViscosities);
                }
            }

            // Instances are created only here, after every estimate, and only for temperatures
            // that produced a list. SetViscValuestoMicrocut reaches cells only through existing
            // instances, so it must run after this loop.
            foreach (double keyTemp in microCutViscosities.Keys)
            {
                IAfamPropertyInstance viscInstance =
                        assay.MicroCuts.Properties.CreatePropertyInstance("KinematicViscosity");
                // The parameter holds the temperature. That number is the key
                // SetViscValuestoMicrocut matches by exact equality against the dictionary.
                viscInstance.Parameter.SetValueSI(keyTemp, false);
            }

            SetViscValuestoMicrocut(microCutViscosities, assay);
        }
        /// <summary>
        /// Anchor temperatures. GetCompViscIdx adds 273.15 to such a value, so 38 becomes 311.15 K
        /// before the range check.
        /// </summary>
        private List<double> GetAnchorViscosityTemperatures()
        {
            return new List<double> { 20, 38, 50, 60, 100 };
        }

        /// <summary>
        /// Returns true only when the first KinematicViscosity instance whose parameter equals temp
        /// exactly holds a valid value in at least one cut. A later instance at the same
        /// temperature is never examined. An empty table or no matching instance gives false.
        /// </summary>
        public bool CheckForViscosityTemperature(IAfamPropertiesForCutsTable table, double temp)
        {
            foreach (IAfamPropertyInstance propInst in table.Properties.PropertyInstancesForProperty("KinematicViscosity"))
            {
                if (propInst.Parameter.ValueSI == temp)
                {
                    foreach (IAfamCutDescription cut in table.Cuts.Cuts)
                    {
                        if (IsValidPropertyValue(table[cut, propInst]))
                        {
                            return true;
                        }
                    }
                    // The matching instance has no valid value in any cut. The search stops here
                    // rather than trying other instances.
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first instance whose temperature equals temp exactly, or null when none
        /// does, so callers must handle null.
        /// </summary>
        public IAfamPropertyInstance ViscosityInstByTemp(IAfamPropertiesForCutsTable table, double temp)
        {
            foreach (IAfamPropertyInstance propInst in table.Properties.PropertyInstancesForProperty("KinematicViscosity"))
            {
                if (propInst.Parameter.ValueSI == temp)
                    return propInst;

            }
            return null;
        }

        /// <summary>
        /// Computes one viscosity index per micro cut at temp and adds the list under temp. Nothing
        /// is added when the gap fill returns the wrong count. Dictionary.Add throws if temp is
        /// already a key, so each temperature can be estimated only once per dictionary.
        /// </summary>
        public void EstimateViscosityAtTemperature(IAfamAssay assay, double temp, Dictionary<double, List<double>> microCutViscosities)
        {
            Dictionary<IAfamCutDescription, double> viscosityIndSpread = new Dictionary<IAfamCutDescription, double>();

            // Created on the assay itself, not on MicroCuts. It only tells ReCutProperty which
            // property and temperature to evaluate.
            IAfamPropertyInstance viscInst = assay.CreatePropertyInstance("KinematicViscosity");
            viscInst.Parameter.SetValueSI(temp, false);

            foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
            {
                double viscIndex = ReCutProperty(assay, viscInst, cut);
                // A cut ReCutProperty cannot supply comes back as FEMPTY and skips the conversion,
                // so the marker survives and makes that cut a gap below.
                if (viscIndex != FEMPTY)
                    viscIndex = PC_ViscosityIndex3(viscIndex);

                // Dictionary.Add throws ArgumentException if a cut appears twice in the table.
                viscosityIndSpread.Add(cut, viscIndex);
            }


            // Two pairs of parallel lists. cutsToExtrapolate and temps describe the gaps;
            // tempsSpread and viscIndsSpread hold the known points. Each entry pairs a cut's upper
            // temperature with a value.
            List<IAfamCutDescription> cutsToExtrapolate = new List<IAfamCutDescription>();
            List<double> tempsSpread = new List<double>();
            List<double> viscIndsSpread = new List<double>();
            List<double> temps = new List<double>();

            foreach (KeyValuePair<IAfamCutDescription, double> kVPair in viscosityIndSpread)
            {
                if (kVPair.Value == FEMPTY)
                {
                    cutsToExtrapolate.Add(kVPair.Key);
                    // A cut's UpperTemperature is its x-coordinate, both for the gaps and for the
                    // known points.
                    temps.Add(kVPair.Key.UpperTemperature.ValueSI);
                }
                else
                {
                    tempsSpread.Add(kVPair.Key.UpperTemperature.ValueSI);
                    viscIndsSpread.Add(kVPair.Value);
                }
            }

            List<double> extrapolatedViscosities = new List<double>();
            // Receives the known (upper temperature, index) pairs and the gap temperatures. The
            // code below expects exactly one result per gap, in the same order as temps.
            CallHYSYSLinear(tempsSpread, viscIndsSpread, temps, out extrapolatedViscosities);

            // On a count mismatch the whole temperature is abandoned. No list is added, so
            // PopulateViscosityAnchors creates no instance for it.
            if (temps.Count != extrapolatedViscosities.Count)
                return;

            // Both loops enumerate the same unchanged dictionary, so gaps appear in the same order
            // as temps. Example: cuts A, B, C with indexes 5, FEMPTY, 7 give temps [UT(B)] and one
            // result x, and newSpread becomes [5, x, 7].
            int extrapolateIdx = 0;
            List<double> newSpread = new List<double>();
            foreach (KeyValuePair<IAfamCutDescription, double> kVPair in viscosityIndSpread)
            {
                //If we extrapolated this data manually, replace value with new extrapolated data
                if (cutsToExtrapolate.Contains(kVPair.Key))
                {
                    newSpread.Add(extrapolatedViscosities[extrapolateIdx++]);
                }
                else
                    newSpread.Add(kVPair.Value);
            }
            // Each list has one entry per micro cut, matching the positional read in
            // SetViscValuestoMicrocut.
            microCutViscosities.Add(temp, newSpread);
        }

        /// <summary>
        /// Writes each collected list into every KinematicViscosity instance of the micro table
        /// whose temperature is a key, then blends that instance's pure-component rows.
        /// </summary>
        private void SetViscValuestoMicrocut(Dictionary<double, List<double>> values, IAfamAssay assay)
        {
            IAfamPropertiesForCutsTable microTable = assay.MicroCuts;

            foreach (IAfamPropertyInstance viscInst in microTable.Properties.PropertyInstancesForProperty("KinematicViscosity"))
            {
                // Instances at other temperatures are left untouched. Every instance whose
                // temperature matches a key is written, not just the first.
                if (values.ContainsKey(viscInst.Parameter.ValueSI))
                {
                    // cutIdx walks the list by position, so entry n goes to the nth cut of
                    // microTable.Cuts.Cuts.
                    int cutIdx = 0;
                    foreach (IAfamCutDescription cut in microTable.Cuts.Cuts)
                    {
                        double cutTemp = values[viscInst.Parameter.ValueSI][cutIdx++];
                        // ConvertFromIndex maps the index back to a viscosity. At or below 0.2 the
                        // cell is stored as FEMPTY, the same cutoff GetCompViscIdx applies.
                        if (ConvertFromIndex(cutTemp, "KinematicViscosity") <= 0.2)
                            cutTemp = FEMPTY;

                        // CreateAt is called for every cut, and the value is set on what it
                        // returns.
                        IAfamPropertyValue val = microTable.CreateAt(cut, viscInst);
                        val.SetValueSI(cutTemp, false);
                    }

                    // Must follow the cut loop, because it overwrites rows 0 through _pureIndex
                    // just written there with component blends.
                    PureAnchorViscosities(assay, viscInst);
                }
            }
        }

        /// <summary>
        /// For each pure row, blends the viscosity indexes of the listed pure components present in
        /// that row, weighted by their volume values, and stores the result in viscInst's column.
        /// </summary>
        public void PureAnchorViscosities(IAfamAssay assay, IAfamPropertyInstance viscInst)
        {
            // The bound is inclusive, so rows 0 through _pureIndex are processed.
            for (int i = 0; i <= _pureIndex; i++)
            {
                // result sums volume times index. resultPart sums the volume of components with no
                // index. resultFraction sums all counted volume.
                double result = 0;
                double resultPart = 0;
                double resultFraction = 0;

                foreach (IAfamPropertyInstance inst in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
                {
                    // The column of this composition instance, used to read the component's volume
                    // value in row i.
                    int instIdx = assay.MicroCuts.Properties.IndexOf(inst);

                    string compName = inst.Parameter.StringValue;
                    // Only names in petroleumComps that ComponentList can resolve take part.
                    if (!petroleumComps.Contains(compName))
                        continue;

                    IAfamComponent comp = ComponentList.FindComponent(compName);
                    if (comp == null)
                        continue;

                    // Check if not a pure component and percentage is empty, then continue
                    if (comp.HysysID >= 19999 || assay.MicroCuts[i, instIdx] == null || (assay.MicroCuts[i, instIdx].VType == AfamValueType.avtEMPTY) || assay.MicroCuts[i, instIdx].ValueSI == FEMPTY)
                        continue;

                    // Then save value for later
                    double volPct = assay.MicroCuts[i, instIdx].ValueSI;

                    double temp = viscInst.Parameter.ValueSI;
                    // Evaluated at the temperature of the viscosity instance being filled, not at
                    // the row's own temperature.
                    double viscId = GetCompViscIdx(comp, temp);

                    // A component with no index still counts in resultFraction but is kept out of
                    // the divisor below.
                    if (viscId == FEMPTY) resultPart += volPct;
                    else result += volPct * viscId;

                    resultFraction += volPct;
                }

                // Counted volume must reach 1 within 0.001; for example, 0.995 fails. break ends
                // the whole row loop, so this row and every later pure row keep whatever value
                // they had.
                if (1 - resultFraction > 0.001)
                    break;
                else if (Math.Abs(resultFraction - resultPart) < 0.001)
                    result = FEMPTY;
                else
                    result /= (resultFraction - resultPart);

                int v = assay.MicroCuts.Properties.IndexOf(viscInst);
                // The cell may not exist yet. It is created before being set, so a missing cell
                // never stops the write.
                IAfamPropertyValue val = assay.MicroCuts[i, v];
                if (val == null)
                    val = assay.MicroCuts.CreateAt(i, v);
                val.SetValueSI(result, false);
            }
        }

        /// <summary>
        /// Returns the component's viscosity index at temp, or FEMPTY when it has no coefficients,
        /// temp lies outside their range, or the kinematic value is 0.2 or less.
        /// </summary>
        public double GetCompViscIdx(IAfamComponent component, double temp)
        {
            double viscosity = FEMPTY;
            double tempK = temp + 273.15;

            // ViscParams must hold at least seven entries: C1 to C5, then Tmin and Tmax in kelvin.
            // A shorter array throws IndexOutOfRangeException; null yields FEMPTY.
            double[] coefficients = component.ViscParams();
            if (coefficients == null)
                return FEMPTY;

            double C1 = coefficients[0];
            double C2 = coefficients[1];
            double C3 = coefficients[2];
            double C4 = coefficients[3];
            double C5 = coefficients[4];
            double Tmin = coefficients[5];
            double Tmax = coefficients[6];

            //Check to see if viscosity coefficents for the temperature
            if (tempK < Tmin || tempK > Tmax)
                return FEMPTY;


            //Result is in cP
            viscosity = 1000 * Math.Exp(C1 + C2 / tempK + C3 * Math.Log(tempK) + C4 * Math.Pow(tempK, C5));

            //Don't care about CST right now - take it to the Index Calc
            if (viscosity == FEMPTY)
                return FEMPTY;

            // Standard liquid density relative to NBS_RO60. Dividing by this ratio turns the
            // dynamic result into the kinematic figure the following comment calls CST.
            double density = component.GetPropertyByName("StdLiquidDensity").ValueSI / NBS_RO60;
            viscosity /= density;

            // Same 0.2 cutoff SetViscValuestoMicrocut applies after converting back from an index.
            if (viscosity <= 0.2)
                return FEMPTY;

            //Take this CST and run it through the Viscosity Index Function
            return PC_ViscosityIndex3(viscosity);
        }

        /// <summary>
        /// These fields are static, so every PropCalculatorWrapper instance shares them, and a
        /// value set through one instance is seen by all.
        /// </summary>
        private static bool AddShiftPoints = true;
        private static int Nl2solMsg = 0;
        private static IAMOSMessagesHandler aosmsghandler = null;
        private static string _ponaString = "PONA";
        private static bool IsFBPCalculated = false;
        private static bool IgnoreShifting = false;
        private static int skipCut0Density = 0;
        private static bool IsMolBased = false;
        /// <summary>
        /// Static string-keyed dictionaries. Their contents persist across calls and instances
        /// until code clears them.
        /// </summary>
        private static Dictionary<string, List<double>> _extrapolatedLow = new Dictionary<string, List<double>>();
        private static Dictionary<string, List<double>> _extrapolatedHigh = new Dictionary<string, List<double>>();
        private static Dictionary<string, bool> NeedExtrapolateLow = new Dictionary<string, bool>();
        private static Dictionary<string, bool> NeedExtrapolateHigh = new Dictionary<string, bool>();

        /// <summary>
        /// 71 ascending values, the first negative, shared by all instances.
        /// </summary>
        private static double[] MicroCutMidPoint = new double[] {
            -62.75, 37.9999969482422, 44.9999938964844, 54.9999938964844, 64.9999938964844,
            74.9999938964844, 84.9999938964844, 94.9999938964844, 104.999993896484, 114.999993896484,
            124.999993896484, 134.999993896484, 144.999993896484, 154.999993896484, 164.999993896484,
            174.999993896484, 184.999993896484, 194.999993896484, 204.999993896484, 214.999993896484,
            224.999993896484, 235.000009155274, 245.000024414063, 255.000024414063, 265.000024414063,
            275.000024414063, 285.000024414063, 295.000024414063, 305.000024414063, 315.000024414063,
            325.000024414063, 335.000024414063, 345.000024414063, 355.000024414063, 365.000024414063,
            375.000024414063, 385.000024414063, 395.000024414063, 405.000024414063, 415.000024414063,
            425.000024414063, 435.000024414063, 445.000024414063, 455.000024414063, 470.000024414063,
            490.000024414063, 510.000024414063, 530.000024414063, 550.000024414063, 570.000024414063,
            590.000024414063, 612.500024414063, 637.500024414063, 662.500024414063, 687.500024414063,
            712.500024414063, 737.500024414063, 762.500024414063, 787.500024414063, 812.500024414063,
            837.500024414063, 862.500024414063, 887.500024414063, 912.500024414063, 937.500024414063,
            962.500024414063, 987.500024414061, 1025.00002441406, 1075.00002441406, 1125.00002441406,
            1250.00001220703 };

        /// <summary>
        /// Mass-basis property names. Every name in SetEmptyToZero also appears in this list.
        /// </summary>
        private static string[] MassBlended = {
            "AromByWt", "AsphalteneByWt", "BasicNitrogenByWt", "CtoHRatioByWt", "ConradsonCarbonByWt",
            "CopperByWt", "NaphthenesByWt", "NickelByWt", "NitrogenByWt", "OlefinsByWt", "ParaffinsByWt",
            "SulfurByWt", "MercaptanSulfurByWt", "SodiumByWt", "VanadiumByWt", "IronByWt", "C5Mass",
            "HydrogenByWt" };

        /// <summary>
        /// TotalAcidNumber appears here and also in PureMass.
        /// </summary>
        private static string[] VolumeBlended = {
            "AromByVol", "NaphthenesByVol", "OlefinsByVol", "ParaffinsByVol", "C5Vol", "TotalAcidNumber" };

        private static string[] SetEmptyToZero = {
            "AsphalteneByWt", "CopperByWt", "NickelByWt", "MercaptanSulfurByWt", "SodiumByWt",
            "VanadiumByWt", "IronByWt", "HydrogenByWt", "BasicNitrogenByWt" };

        /// <summary>
        /// readonly fixes only the array reference. Any code with access can still replace
        /// elements, and the change is seen by every user of the array.
        /// </summary>
        public static readonly string[] GCisoP = {
            "ISOBUTANE", "ISOPENTANE", "2,2-DIMETHYL-BUTANE", "2,3-DIMETHYL-BUTANE", "MULTI-BRANCH-BUTANES",
            "2-METHYL-PENTANE", "3-METHYL-PENTANE", "SINGLE-BRANCH-PENTANES", "2,2-DIMETHYLPENTANE",
            "2,3-DIMETHYLPENTANE", "2,4-DIMETHYLPENTANE", "MULTI-BRANCH-7-CARBON-PARAFFINS", "2-METHYLHEXANE",
            "3-METHYLHEXANE", "3-ETHYLPENTANE", "SINGLE-BRANCH-7-CARBON-PARAFFINS",
            "MULTI-BRANCH-8-CARBON-PARAFFINS", "SINGLE-BRANCH-8-CARBON-PARAFFINS", "9-CARBON-ISOPARAFFINS",
            "10-CARBON-ISOPARAFFINS", "11-CARBON-ISOPARAFFINS", "12-CARBON-PARAFFINS", "13-CARBON-PARAFFINS",
            "14-CARBON-PARAFFINS" };

        public static readonly string[] GCnormP = {
            "METHANE", "ETHANE", "PROPANE", "N-BUTANE", "N-PENTANE", "N-HEXANE", "N-HEPTANE", "N-OCTANE",
            "N-NONANE", "N-DECANE", "N-UNDECANE" };

        /// <summary>
        /// Shares METHANE, ETHANE, PROPANE and N-BUTANE with GCnormP, and ISOBUTANE and ISOPENTANE
        /// with GCisoP.
        /// </summary>
        public static readonly string[] LightEndCompList = {
            "METHANE", "ETHANE", "PROPANE", "ISOBUTANE", "N-BUTANE", "ISOPENTANE", "NITROGEN", "CARBON-DIOXIDE",
            "HYDROGEN-SULFIDE", "HYDROGEN", "CARBON-MONOXIDE", "ETHYLENE", "AMMONIA", "OXYGEN", "PROPYLENE",
            "1-BUTENE", "1,3-BUTADIENE", "ISOBUTYLENE", "1-PENTENE", "2,2-DIMETHYL-PROPANE", "CIS-2-BUTENE",
            "TRANS-2-BUTENE", "2-METHYL-1-BUTENE", "3-METHYL-1-BUTENE", "2-METHYL-1,3-BUTADIENE",
            "HYDROGEN-CHLORIDE", "HYDROGEN-FLUORIDE", "PENTYLENES" };

        /// <summary>
        /// Several volume names here, such as AromByVol and C5Vol, also appear in VolumeBlended.
        /// </summary>
        private static string[] PureVolume = {
            "AnilinePoint", "AromByVol", "MONClear", "MONLeaded", "NaphthenesByVol", "OlefinsByVol",
            "ParaffinsByVol", "RefractIdx", "RONClear", "RONLeaded", "TVP", "C5Vol", "MonoAromByVol",
            "TriAromByVol", "PolyAromByVol", "NaphthalenesByVol", "BromineNumber", "NaphthenicAcidByVol",
            "SaturatesByVol", "ResinsByVol", "FreezePoint", "TotalAcidNumberByVol" };

        private static string[] PureMass = {
            "AromByWt", "AsphalteneByWt", "BasicNitrogenByWt", "CtoHRatioByWt", "ConradsonCarbonByWt",
            "CopperByWt", "NaphthenesByWt", "NickelByWt", "NitrogenByWt", "OlefinsByWt", "ParaffinsByWt",
            "SulfurByWt", "MercaptanSulfurByWt", "SodiumByWt", "VanadiumByWt", "IronByWt", "LuminometerNumber",
            "C5Mass", "WaxContent", "HydrogenByWt", "Arom-1RingByWt", "Arom-2RingByWt", "Arom-3RingByWt",
            "Arom-4RingByWt", "Arom-4+RingByWt", "Naphthenes-1RingByWt", "Naphthenes-2RingByWt",
            "Naphthenes-3RingByWt", "Naphthenes-4RingByWt", "Naphthenes-4+RingByWt", "HydroArom-1A1NByWt",
            "HydroArom-1A2NByWt", "HydroArom-1A3NByWt", "HydroArom-Naphthalene1NByWt", "HydroArom-FluoreneByWt",
            "HydroArom-2A2NByWt", "HydroArom-3A1NByWt", "HydroArom-1A3+NByWt", "HydroArom-2A2+NByWt",
            "HydroArom-3A1+NByWt", "HydroArom-3+AByWt", "NeutralNitrogen-0A0NByWt", "NeutralNitrogen-1AByWt",
            "NeutralNitrogen-2AByWt", "NeutralNitrogen-3AByWt", "NeutralNitrogen-1NByWt", "NeutralNitrogen-2NByWt",
            "NeutralNitrogen-3NByWt", "NeutralNitrogen-1A1NByWt", "NeutralNitrogen-2A1NByWt",
            "NeutralNitrogen-1A2NByWt", "NeutralNitrogen-2A1+NByWt", "NeutralNitrogen-1A2+NByWt",
            "NeutralNitrogen-3+AByWt", "NeutralNitrogen-0A3+NByWt", "BasicNitrogenRing-0A0NByWt",
            "BasicNitrogenRing-1NByWt", "BasicNitrogenRing-1AByWt", "BasicNitrogenRing-1A1NByWt",
            "BasicNitrogenRing-2AByWt", "BasicNitrogenRing-2NByWt", "BasicNitrogenRing-2A1NByWt",
            "BasicNitrogenRing-1A2NByWt", "BasicNitrogenRing-3AByWt", "BasicNitrogenRing-3NByWt",
            "BasicNitrogenRing-2A1+NByWt", "BasicNitrogenRing-1A2+NByWt", "BasicNitrogenRing-3+AByWt",
            "BasicNitrogenRing-0A3+NByWt", "Thiophenes-0A0NByWt", "Thiophenes-1AByWt", "Thiophenes-1NByWt",
            "Thiophenes-1A1NByWt", "Thiophenes-2AByWt", "Thiophenes-2NByWt", "Thiophenes-2A1NByWt",
            "Thiophenes-1A2NByWt", "Thiophenes-3AByWt", "Thiophenes-3NByWt", "Thiophenes-1A2+NByWt",
            "Thiophenes-2A1+NByWt", "Thiophenes-3+AByWt", "Thiophenes-0A3+NByWt", "AromaticCarbon_Ca",
            "NaphthenicCarbon_Cn", "CarbonAverage", "CarbonParaffinAverage", "CarbonNaphtheneAverage",
            "CarbonAromaticAverage", "CarbonOlefinAverage", "BranchAverage", "DBEAverage", "DBEParaffinAverage",
            "DBENaphtheneAverage", "DBEAromaticAverage", "DBEOlefinAverage", "k1PNAViscosityParameter",
            "CarbonByWt", "MonoAromByWt", "MonoAromCore", "DiAromByVol", "DiAromByWt", "DiAromCore",
            "TriAromByWt", "TriAromCore", "PolyAromByWt", "PolyAromCore", "NaphthalenesByWt",
            "CuStripCorrosion", "RamsCarbonResidueByWt", "SulfideByWt", "ZincByWt", "TinByWt", "ChromiumByWt",
            "LeadByWt", "AluminiumByWt", "MagnesiumByWt", "MetalByWt", "nC7InsolublesByWt", "BariumByWt",
            "SeleniumByWt", "SiliconByWt", "ArsenicByWt", "CadmiumByWt", "MercuryByWt", "NaClByWt", "SaltByWt",
            "MudByWt", "ChloridesByWt", "MolybdenumByWt", "AshByWt", "GumByWt", "MicroCarbonResidueByWt",
            "nC5InsolublesByWt", "TolueneInsolubles", "NaphthenicAcidByWt", "SaturatesByWt", "ResinsByWt",
            "GrossHeatingValue", "NetHeatingValue", "OxygenContent", "OxygenateContent", "TotalAcidNumber",
            "CetaneNumber" };

        /// <summary>
        /// Five property names, none of which appear in PureVolume or PureMass.
        /// </summary>
        private static string[] PureIndex = { "CloudPoint", "FlashPoint", "PourPoint", "RVP", "SmokePt" };

        /// <summary>
        /// Includes KinematicViscosity, the property whose anchor columns the methods above
        /// populate.
        /// </summary>
        private static string[] newBlend = {
            "StdLiquidDensity", "AnilinePoint", "CloudPoint", "CetaneNumber", "RVP", "TVP", "KinematicViscosity" };

        #region OOMPWFRAN-specific Feed structs
        public partial class SCDTower
        {
            ///
            /// This class is used to build the connectives to OOMF to use
            /// OOMFWFRAN simple distillation column model technology
            /// for NON-PIMS distillation
            ///
            #region Products' blendrules and column feed stream source

            private const int PROP_BLENDRULE_DONOTBLEND = 0;
            /// <summary>
            /// Rule codes run without gaps from 0 to 104. After the five named rules, TNN equals NN
            /// + 5, so T01 is 6, T10 is 15 and T99 is 104.
            /// </summary>
            private const int PROP_BLENDRULE_WT = 1;
            private const int PROP_BLENDRULE_VOL = 2;
            private const int PROP_BLENDRULE_INDX = 3;
            private const int PROP_BLENDRULE_SPECIAL = 4;
            private const int PROP_BLENDRULE_INVERSE = 5;
            private const int PROP_BLENDRULE_T01 = 6;
            private const int PROP_BLENDRULE_T02 = 7;
            private const int PROP_BLENDRULE_T03 = 8;
            private const int PROP_BLENDRULE_T04 = 9;
            private const int PROP_BLENDRULE_T05 = 10;
            private const int PROP_BLENDRULE_T06 = 11;
            private const int PROP_BLENDRULE_T07 = 12;
            private const int PROP_BLENDRULE_T08 = 13;
            private const int PROP_BLENDRULE_T09 = 14;
            private const int PROP_BLENDRULE_T10 = 15;
            private const int PROP_BLENDRULE_T11 = 16;
            private const int PROP_BLENDRULE_T12 = 17;
            private const int PROP_BLENDRULE_T13 = 18;
            private const int PROP_BLENDRULE_T14 = 19;
            private const int PROP_BLENDRULE_T15 = 20;
            private const int PROP_BLENDRULE_T16 = 21;
            private const int PROP_BLENDRULE_T17 = 22;
            private const int PROP_BLENDRULE_T18 = 23;
            private const int PROP_BLENDRULE_T19 = 24;
            private const int PROP_BLENDRULE_T20 = 25;
            private const int PROP_BLENDRULE_T21 = 26;
            private const int PROP_BLENDRULE_T22 = 27;
            private const int PROP_BLENDRULE_T23 = 28;
            private const int PROP_BLENDRULE_T24 = 29;
            private const int PROP_BLENDRULE_T25 = 30;
            private const int PROP_BLENDRULE_T26 = 31;
            private const int PROP_BLENDRULE_T27 = 32;
            private const int PROP_BLENDRULE_T28 = 33;
            private const int PROP_BLENDRULE_T29 = 34;
            private const int PROP_BLENDRULE_T30 = 35;
            private const int PROP_BLENDRULE_T31 = 36;
            private const int PROP_BLENDRULE_T32 = 37;
            private const int PROP_BLENDRULE_T33 = 38;
            private const int PROP_BLENDRULE_T34 = 39;
            private const int PROP_BLENDRULE_T35 = 40;
            private const int PROP_BLENDRULE_T36 = 41;
            private const int PROP_BLENDRULE_T37 = 42;
            private const int PROP_BLENDRULE_T38 = 43;
            private const int PROP_BLENDRULE_T39 = 44;
            private const int PROP_BLENDRULE_T40 = 45;
            private const int PROP_BLENDRULE_T41 = 46;
            private const int PROP_BLENDRULE_T42 = 47;
            private const int PROP_BLENDRULE_T43 = 48;
            private const int PROP_BLENDRULE_T44 = 49;
            private const int PROP_BLENDRULE_T45 = 50;
            private const int PROP_BLENDRULE_T46 = 51;
            private const int PROP_BLENDRULE_T47 = 52;
            private const int PROP_BLENDRULE_T48 = 53;
            private const int PROP_BLENDRULE_T49 = 54;
            private const int PROP_BLENDRULE_T50 = 55;
            private const int PROP_BLENDRULE_T51 = 56;
            private const int PROP_BLENDRULE_T52 = 57;
            private const int PROP_BLENDRULE_T53 = 58;
            private const int PROP_BLENDRULE_T54 = 59;
            private const int PROP_BLENDRULE_T55 = 60;
            private const int PROP_BLENDRULE_T56 = 61;
            private const int PROP_BLENDRULE_T57 = 62;
            private const int PROP_BLENDRULE_T58 = 63;
            private const int PROP_BLENDRULE_T59 = 64;
            private const int PROP_BLENDRULE_T60 = 65;
            private const int PROP_BLENDRULE_T61 = 66;
            private const int PROP_BLENDRULE_T62 = 67;
            private const int PROP_BLENDRULE_T63 = 68;
            private const int PROP_BLENDRULE_T64 = 69;
            private const int PROP_BLENDRULE_T65 = 70;
            private const int PROP_BLENDRULE_T66 = 71;
            private const int PROP_BLENDRULE_T67 = 72;
            private const int PROP_BLENDRULE_T68 = 73;
            private const int PROP_BLENDRULE_T69 = 74;
            private const int PROP_BLENDRULE_T70 = 75;
            private const int PROP_BLENDRULE_T71 = 76;
            private const int PROP_BLENDRULE_T72 = 77;
            private const int PROP_BLENDRULE_T73 = 78;
            private const int PROP_BLENDRULE_T74 = 79;
            private const int PROP_BLENDRULE_T75 = 80;
            private const int PROP_BLENDRULE_T76 = 81;
            private const int PROP_BLENDRULE_T77 = 82;
            private const int PROP_BLENDRULE_T78 = 83;
            private const int PROP_BLENDRULE_T79 = 84;
            private const int PROP_BLENDRULE_T80 = 85;
            private const int PROP_BLENDRULE_T81 = 86;
            private const int PROP_BLENDRULE_T82 = 87;
            private const int PROP_BLENDRULE_T83 = 88;
            private const int PROP_BLENDRULE_T84 = 89;
            private const int PROP_BLENDRULE_T85 = 90;
            private const int PROP_BLENDRULE_T86 = 91;
            private const int PROP_BLENDRULE_T87 = 92;
            private const int PROP_BLENDRULE_T88 = 93;
            private const int PROP_BLENDRULE_T89 = 94;
            private const int PROP_BLENDRULE_T90 = 95;
            private const int PROP_BLENDRULE_T91 = 96;
            private const int PROP_BLENDRULE_T92 = 97;
            private const int PROP_BLENDRULE_T93 = 98;
            private const int PROP_BLENDRULE_T94 = 99;
            private const int PROP_BLENDRULE_T95 = 100;
            private const int PROP_BLENDRULE_T96 = 101;
            private const int PROP_BLENDRULE_T97 = 102;
            private const int PROP_BLENDRULE_T98 = 103;
            private const int PROP_BLENDRULE_T99 = 104;

            /// <summary>
            /// Feed source codes as shorts, with -1 for unknown and 0 to 3 for the named sources.
            /// </summary>
            private const short COLFEED_SRCTYPE_UNKNOWN = -1;
            private const short COLFEED_SRCTYPE_CRDMIX = 0;
            private const short COLFEED_SRCTYPE_COLCUT = 1;
            private const short COLFEED_SRCTYPE_CRDFEED = 2;
            private const short COLFEED_SRCTYPE_CRDSPLT = 3;
            #endregion

            #region Oomf Constant definition
            /// <summary>
            /// Basis flags: 0 for mass, 1 for volume.
            /// </summary>
            private const short mass_basis = 0;
            private const short vol_basis = 1;
            private const string CompBase = "_WTPCT=";
            private const string CompH2O = "H2O";
            /// <summary>
            /// Both boiling-point constants hold the same value, so water gets a zero-width range.
            /// </summary>
            private const double ibpH2O = 99.9980102539062;  // H2O Dry (lk) point
            private const double fbpH2O = 99.9980102539062;  // H2O Wet (hk) point
            private const double sgpH2O = 0.997986022949218; // H2O spec. gravity @ 60 deg. F

            /// <summary>
            /// Feed total, written as 100.0.
            /// </summary>
            private const double fFeed = 100.0;
            /// <summary>
            /// Empty-value marker private to SCDTower. Unqualified FEMPTY in the enclosing class's
            /// methods does not bind to this nested constant.
            /// </summary>
            private const double FEMPTY = -32767.0;
            #endregion

            #region Data member
            /// <summary>
            /// Assigned only in the constructor.
            /// </summary>
            private IAfamComponentList _CompTable;
            /// <summary>
            /// Equals the length of YieldPoints31, which holds 31 entries.
            /// </summary>
            private const int numYield = 31;

            /// <summary>
            /// The trailing comments pair index 0 with -6, so a code c sits at index c + 6. For
            /// example, 0 ("bad input") is at index 6 and 4 is at index 10. The last entry carries
            /// no numeric code.
            /// </summary>
            private string[] ErrorMessages = {
                        "OOMF solver convergence info: failed initilization",           // -6,
                        "OOMF solver convergence info: normal convergence",             // -5,
                        "OOMF solver convergence info: maximum number of iterations exceeded", // -4,
                        "OOMF solver convergence info: line search failure",            // -3,
                        "OOMF solver convergence info: quadratic programming failure",
                                                      // -2,
                        "OOMF solver convergence info: optimization converged but residual still too large",
                                                      // -1,
                        "OOMF solver convergence info: bad input",                      // 0
                        "OOMF solver convergence info: bad bounds",                     // 1
                        "OOMF solver convergence info: internal error",                 // 2
                        "OOMF solver convergence info: sparse solver error",            // 3
                        "OOMF solver convergence info: User Ctrl-C break",              // 4
                        "OOMF solver convergence info: Singularity"                     // solver_retcode
                                                        };


            /// <summary>
            /// 31 ascending values from 0.0 to 100.0. Steps are 1.0 to 2.5 near both ends and 5.0
            /// through the middle.
            /// </summary>
            private double [] YieldPoints31 = new double[]{// 0.0, 100.0
                                                                0.00  //IBP
                                                            ,   1.00  // lower BP of feed-GOR
                                                            ,   2.00
                                                            ,   3.50
                                                            ,   5.00
                                                            ,   7.50
                                                            ,  10.00  // GOR-LIGHT
                                                            ,  12.50
                                                            ,  15.00  // GOR-HEAVY
                                                            ,  17.50
                                                            ,  20.00
                                                            ,  25.00
                                                            ,  30.00
                                                            ,  35.00
                                                            ,  40.00
                                                            ,  45.00
                                                            ,  50.00  // FROKER-beginning
                                                            ,  55.00
                                                            ,  60.00
                                                            ,  65.00
                                                            ,  70.00
                                                            ,  75.00
                                                            ,  80.00
                                                            ,  85.00
                                                            ,  90.00  // // FROKER-end
                                                            ,  92.50  // upper BP of feed-GOR
                                                            ,  95.0
                                                            ,  96.50
                                                            ,  98.0
                                                            ,   99.0 // RESID
                                                            ,  100.0
                                                      };

            #endregion

            #region PIMS WP Variables
            /// <summary>
            /// Stays null until other code assigns a wrapper.
            /// </summary>
            private SCDVisualization.SCDAccess.CSCDWrapper pWrapper = null;
            public string assayname = "";            //The name for the assay in use
            public string assayID = "";              //The ID for the assay in use
            public string PIMSModelPath = "";        //The path to the PIMS model to which the SCDTower is being connected
            public string PIMSModelName = "";        //The name of the PIMS model to which the SCDTower is being connected
            public int ConvergeStatus = 0;
            public int SimID = -1;                   //The ID number for AMOS SCD files

            public int tot_num_cut = 0;
            public int num_row = 0;                  //The number of component yield lines for each product
            //Variables for DefineSCD++ - Assorted component info


            public List<string> CompTag = new List<string>();
            /// <summary>
            /// Public lists created empty for each SCDTower. Callers fill and read them directly.
            /// </summary>
            public List<double> Wtvals = new List<double>();               // Compponent weight yield
            public List<double> Spgvals = new List<double>();              // Component sg 

            //Variables for DefineSCD++ cut point information
            public List<int> cut_index = new List<int>();    //Not actually used.  Is always set to equal iv.
            public List<double> ibpvals = new List<double>();   //Initial Boiling Point of each Stream
            public List<double> fbpvals = new List<double>();   //Final Boiling Point of each Stream
            public List<bool> IsPure = new List<bool>();        // Flag - is the product a pure component or not
            public List<string> prodNameTag = new List<string>();	// product Name tag

            // Data for AddOonTower++ - EcpState Offsets
            public List<double> EcpTemp = new List<double>();       //Equation Solving Cut point temperature at EcpState
            public List<double> SiTops = new List<double>();        //The column locations of the top draw of each cut
            public List<double> SiBottoms = new List<double>();     //The column location of the bottom of each cut
            public List<double> EcpOffset = new List<double>();     //The column location of EcpState 
            #endregion

            /// <summary>
            /// Stores the component list reference as given, with no null check, so a null argument
            /// stays null until it is used.
            /// </summary>
            public SCDTower(IAfamComponentList compTable)
            {
                _CompTable = compTable;
            }
        }
        #endregion
    }
}
