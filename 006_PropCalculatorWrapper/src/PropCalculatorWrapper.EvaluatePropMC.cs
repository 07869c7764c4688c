



/*
 * Evaluates one assay property for the cut between tc1 and tc2 by matching the property's name to
 * a computation on the MolModelAssay held in _myMolModelAssay. Volume-based and mass-based PNA
 * percentages for the cut are computed on every call, before the switch, and several cases are
 * built from those arrays instead of calling the model again. Cases that need an extra input read
 * it from inst.Parameter, either a real value (a temperature or a percent) or a string that names
 * a component in _compTable. The result stays FEMPTY when no model is attached, when the name
 * matches no case, or when a required parameter is missing or has the wrong value type.
 * _myMolModelAssay has to be set before calls; the "Distillation … @ X Pct" cases also need
 * _myAssay.
 */
using BelneLia.TorroRex.Infrastructure;



namespace BelneLia.TorroRex.PropCalculatorWrapper

{

    public partial class PropCalculatorWrapper : IAfamCalculateAssay

    {







        /// <summary>
        /// Assay whose IBPOption and FBPOption bound the percent passed to the "Distillation
        /// Mass/Vol @ X Pct" cases. It starts null, and no check in EvaluatePropMC guards those two
        /// cases against that.
        /// </summary>
        IAfamAssay _myAssay = null; //keep reference to the assay object

        /// <summary>
        /// Model that performs every calculation in EvaluatePropMC. While it is null, each call
        /// returns FEMPTY before any other work is done.
        /// </summary>
        MolModelAssay _myMolModelAssay; ///keep reference to MolModelAssay



        /// <summary>
        /// Returns the value of inst's property for the cut whose bounds are tc1 and tc2. The
        /// property is chosen only by an exact, case-sensitive match on inst.Property.Name, so a
        /// name that differs in case or spacing falls to the default branch and yields FEMPTY.
        /// </summary>
        public double EvaluatePropMC(IAfamPropertyInstance inst, double tc1, double tc2)

        {

            // FEMPTY is the result for every path that does not assign a value: no model, unknown
            // name, or a parameter that is missing or of the wrong type.
            double retVal = FEMPTY;

            // The field is read once, so the null check and every later call work on the same
            // model object.
            MolModelAssay ma = _myMolModelAssay;

            // This guard is the only reason _myMolModelAssay may be null. Everything below assumes
            // ma exists.
            if (ma == null)

                return retVal;

            // Every case label below is compared against this exact string.
            string propName = inst.Property.Name; //will be something like StdLiquidDensity, CutYieldByWt, RefractIdx, ...

            // Cut midpoint, used only by the RefractIdx case. Cut bounds 400 and 500 give 450.
            double tavg = (tc1 + tc2) / 2.0;

            // Filled by the model with three volume percentages. The cases below read index 0 as
            // paraffins, 1 as naphthenes and 2 as aromatics.
            double[] vol_pnas = new double[3];

            // These percentages are computed for every property, including properties that never
            // read them, so each call costs this model work before the switch runs.
            ma.ComputeVolPNAPercents(tc1, tc2, ref vol_pnas);

            // Despite its name, this array receives mass-based percentages from
            // ComputeMassPNAPercents. The "ByWt" PNA cases read it with the same index order as
            // vol_pnas.
            double[] mol_pnas = new double[3];

            // Like the volume call above, this runs before the switch whatever property is asked
            // for.
            ma.ComputeMassPNAPercents(tc1, tc2, ref mol_pnas);

            // Each case either calls one MolModelAssay method with the cut bounds or combines the
            // precomputed PNA arrays. The switch is the only place where a property name becomes a
            // calculation.
            switch (propName)

            {

                // Standard liquid density for the cut.
                case ("StdLiquidDensity"):

                    retVal = ma.ComputeStdDen(tc1, tc2);

                    // The model's zero is reported as FEMPTY rather than as a density of zero.
                    if (retVal == 0.0)

                    {

                        retVal = FEMPTY;

                    }

                    break;

                // The model's mass fraction is scaled to a percentage.
                case ("CutYieldByWt"):

                    retVal = 100 * ma.ComputeMassFrac(tc1, tc2);

                    // Small overshoots caused by rounding are snapped back to 100. For example,
                    // 100.005 becomes 100, while 100.02 is passed through unchanged and exactly
                    // 100 is not touched.
                    if (retVal > 100 && retVal < 100.01)

                    {

                        retVal = 100;

                    }

                    break;

                // Same percentage scaling and near-100 snapping as CutYieldByWt, but on a volume
                // basis.
                case ("CutYieldByVol"):

                    retVal = 100 * ma.ComputeVolFrac(tc1, tc2);

                    if (retVal > 100 && retVal < 100.01)

                    {

                        retVal = 100;

                    }

                    break;

                // Same percentage scaling and near-100 snapping, on a mole basis.
                case ("CutYieldByMol"):

                    retVal = 100 * ma.ComputeMoleFrac(tc1, tc2);

                    if (retVal > 100 && retVal < 100.01)

                    {

                        retVal = 100;

                    }

                    break;

                // Molecular weight for the cut.
                case ("MolecularWeight"):

                    retVal = ma.ComputeMW(tc1, tc2);

                    // As with density, a zero from the model becomes FEMPTY.
                    if (retVal == 0.0)

                    {

                        retVal = FEMPTY;

                    }

                    break;

                // The six PNA cases below return entries of the precomputed arrays directly, with
                // no further model call: "ByVol" names read vol_pnas and "ByWt" names read
                // mol_pnas.
                case ("ParaffinsByVol"):

                    retVal = vol_pnas[0];

                    break;

                case ("NaphthenesByVol"):

                    retVal = vol_pnas[1];

                    break;

                case ("AromByVol"):

                    retVal = vol_pnas[2];

                    break;

                // Weight-based PNA values come from mol_pnas, which holds the results of
                // ComputeMassPNAPercents.
                case ("ParaffinsByWt"):

                    retVal = mol_pnas[0];

                    break;

                case ("NaphthenesByWt"):

                    retVal = mol_pnas[1];

                    break;

                case ("AromByWt"):

                    retVal = mol_pnas[2];

                    break;

                // From here to C5Vol, each case hands the cut bounds to one model method and
                // returns its result unchanged. Zeros and any sentinel values those methods
                // produce reach the caller as they are.
                case ("SulfurByWt"):

                    retVal = ma.ComputeSulfWtPercent(tc1, tc2);

                    break;

                case ("CarbonByWt"):

                    retVal = ma.ComputeCarbWtPercent(tc1, tc2);

                    break;

                case ("HydrogenByWt"):

                    retVal = ma.ComputeHydrWtPercent(tc1, tc2);

                    break;

                // This returns the model's ratio, not a percentage.
                case ("CtoHRatioByWt"):

                    retVal = ma.ComputeCtoHRatio(tc1, tc2);

                    break;

                case ("ThiophenesByWt"):

                    retVal = ma.ComputeThiopheWtPercent(tc1, tc2);

                    break;

                case ("ThiophenesByVol"):

                    retVal = ma.ComputeThiopheVolPercent(tc1, tc2);

                    break;

                // The RVP and TVP cases take only the cut bounds. No temperature or pressure
                // parameter is read from inst.
                case ("RVP"):

                    retVal = ma.ComputeReidVP(tc1, tc2);

                    break;

                case ("TVP"):

                    retVal = ma.ComputeTrueVP(tc1, tc2);

                    break;

                case ("TotalAcidNumber"):

                    retVal = ma.ComputeTotalAcid(tc1, tc2);

                    break;

                // This is a separate model method, not a rescaling of the TotalAcidNumber result.
                case ("TotalAcidNumberByVol"):

                    retVal = ma.ComputeTotalAcidNumberByVol(tc1, tc2);

                    break;

                case ("C5Mass"):

                    retVal = ma.ComputeC5WtPercent(tc1, tc2);

                    break;

                case ("C5Vol"):

                    retVal = ma.ComputeC5VolPercent(tc1, tc2);

                    break;

                // Derived from the volume PNA array: naphthenes plus twice aromatics. Naphthenes
                // at 30 and aromatics at 10 give 30 + 2 × 10 = 50.
                case ("N+2A"):

                    retVal = vol_pnas[1] + 2.0 * vol_pnas[2];

                    break;

                // Naphthenes plus aromatics by volume. With the numbers above, 30 + 10 = 40.
                case ("N+A"):

                    retVal = vol_pnas[1] + vol_pnas[2];

                    break;

                case ("BasicNitrogenByWt"):

                    retVal = ma.ComputeBasicNitrogenWtPercent(tc1, tc2);

                    break;

                // ConradsonCarbonByWt and MicroCarbonResidueByWt call the same model method, so
                // both properties always yield the same value for a given cut.
                case ("ConradsonCarbonByWt"):

                    retVal = ma.ComputeConradsonCarbonModifiedByWt(tc1, tc2);

                    break;

                // Shares its computation with the ConradsonCarbonByWt case.
                case ("MicroCarbonResidueByWt"):

                    retVal = ma.ComputeConradsonCarbonModifiedByWt(tc1, tc2);

                    break;

                // From here to NaphthenicAcidByVol, each case is a direct call with the cut
                // bounds.
                case ("RamsCarbonResidueByWt"):

                    retVal = ma.ComputeRamsCarbonResidueByWt(tc1, tc2);

                    break;

                case ("WaxContent"):

                    retVal = ma.ComputeWaxWtPercent(tc1, tc2);

                    break;

                case ("NitrogenByWt"):

                    retVal = ma.ComputeNitrogenWtPercent(tc1, tc2);

                    break;

                case ("MercaptanSulfurByWt"):

                    retVal = ma.ComputeMercapSulfWtPercent(tc1, tc2);

                    break;

                case ("SulfideByWt"):

                    retVal = ma.ComputeSulfideWtPercent(tc1, tc2);

                    break;

                case ("nC7ByWt"):

                    retVal = ma.ComputenC7WtPercent(tc1, tc2);

                    break;

                case ("NaphthenicAcidByWt"):

                    retVal = ma.ComputeNaphAcidWtPercent(tc1, tc2);

                    break;

                case ("NaphthenicAcidByVol"):

                    retVal = ma.ComputeNaphAcidVolPercent(tc1, tc2);

                    break;

                // Saturates are taken as paraffins plus naphthenes from the volume array. For
                // example, 40 and 30 give 70.
                case ("SaturatesByVol"):

                    retVal = vol_pnas[0] + vol_pnas[1];

                    break;

                // The same paraffins-plus-naphthenes sum, read from the mass-based array.
                case ("SaturatesByWt"):

                    retVal = mol_pnas[0] + mol_pnas[1];

                    break;

                // RefractIdx is the only case that also receives the cut midpoint tavg.
                case ("RefractIdx"):

                    retVal = ma.ComputeRefracIdx(tc1, tc2, tavg);

                    break;

                case ("NaphthalenesByVol"):

                    retVal = ma.ComputeNaphthalVolPercent(tc1, tc2);

                    break;

                case ("NaphthalenesByWt"):

                    retVal = ma.ComputeNaphthalWtPercent(tc1, tc2);

                    break;

                case ("nParaffinsByVol"):

                    retVal = ma.ComputeNParaffVolPercent(tc1, tc2);

                    break;

                case ("nParaffinsByWt"):

                    retVal = ma.ComputeNParaffWtPercent(tc1, tc2);

                    break;

                case ("isoParaffinsByVol"):

                    retVal = ma.ComputeiParaffVolPercent(tc1, tc2);

                    break;

                case ("isoParaffinsByWt"):

                    retVal = ma.ComputeiParaffWtPercent(tc1, tc2);

                    break;

                case ("OlefinsByWt"):

                    retVal = ma.ComputeOlefinsWtPercent(tc1, tc2);

                    break;

                case ("OlefinsByVol"):

                    retVal = ma.ComputeOlefinsVolPercent(tc1, tc2);

                    break;

                // The case label contains a space, so the property name must contain it too. The
                // value comes from ComputeUopK.
                case ("Watson K"):

                    retVal = ma.ComputeUopK(tc1, tc2);

                    break;

                case ("BureauMinesCorrelationIndex"):

                    retVal = ma.ComputeBureauMinesCorrelationIndex(tc1, tc2);

                    break;

                case ("GrossHeatingValue"):

                    retVal = ma.ComputeGrossHeatingValue(tc1, tc2);

                    break;

                case ("NetHeatingValue"):

                    retVal = ma.ComputeNetHeatingValue(tc1, tc2);

                    break;

                case ("AromaticityFactor"):

                    retVal = ma.ComputeAromaticityFactor(tc1, tc2);

                    break;

                case ("AromaticCarbon_Ca"):

                    retVal = ma.ComputeAromaticCarbon_Ca(tc1, tc2);

                    break;

                case ("NaphthenicCarbon_Cn"):

                    retVal = ma.ComputeNaphthenicCarbon_Cn(tc1, tc2);

                    break;

                // The four "…AromCore" names call "…AromCoreByWt" methods with only the cut
                // bounds. They are different methods from the "…AromByWt" ones further down.
                case ("MonoAromCore"):

                    retVal = ma.ComputeMonoAromCoreByWt(tc1, tc2);

                    break;

                case ("DiAromCore"):

                    retVal = ma.ComputeDiAromCoreByWt(tc1, tc2);

                    break;

                case ("TriAromCore"):

                    retVal = ma.ComputeTriAromCoreByWt(tc1, tc2);

                    break;

                case ("PolyAromCore"):

                    retVal = ma.ComputePolyAromCoreByWt(tc1, tc2);

                    break;

                // The carbon-number and DBE averages through DBEOlefinAverage are direct model
                // calls with the cut bounds.
                case ("CarbonAverage"):

                    retVal = ma.ComputeCarbonAverage(tc1, tc2);

                    break;

                case ("CarbonParaffinAverage"):

                    retVal = ma.ComputeCarbonParaffinAverage(tc1, tc2);

                    break;

                case ("CarbonNaphtheneAverage"):

                    retVal = ma.ComputeCarbonNaphtheneAverage(tc1, tc2);

                    break;

                case ("CarbonAromaticAverage"):

                    retVal = ma.ComputeCarbonAromaticAverage(tc1, tc2);

                    break;

                case ("CarbonOlefinAverage"):

                    retVal = ma.ComputeCarbonOlefinAverage(tc1, tc2);

                    break;

                case ("BranchAverage"):

                    retVal = ma.ComputeBranchAverage(tc1, tc2);

                    break;

                case ("DBEAverage"):

                    retVal = ma.ComputeDBEAverage(tc1, tc2);

                    break;

                case ("DBEParaffinAverage"):

                    retVal = ma.ComputeDBEParaffinAverage(tc1, tc2);

                    break;

                case ("DBENaphtheneAverage"):

                    retVal = ma.ComputeDBENaphtheneAverage(tc1, tc2);

                    break;

                case ("DBEAromaticAverage"):

                    retVal = ma.ComputeDBEAromaticAverage(tc1, tc2);

                    break;

                case ("DBEOlefinAverage"):

                    retVal = ma.ComputeDBEOlefinAverage(tc1, tc2);

                    break;

                // Direct model call with no temperature taken from inst.Parameter, unlike the
                // KinematicViscosity case.
                case ("k1PNAViscosityParameter"):

                    retVal = ma.Computek1PNAViscosityParameter(tc1, tc2);

                    break;

                // The C13-NMR case labels contain hyphens, and the property name has to match them
                // exactly to reach these methods.
                case ("C13-NMR-AromaticCarbon_Ca"):

                    retVal = ma.ComputeC13NMRAromaticCarbon_Ca(tc1, tc2);

                    break;

                case ("C13-NMR-NaphthenicCarbon_Cn"):

                    retVal = ma.ComputeC13NMRNaphthenicCarbon_Cn(tc1, tc2);

                    break;

                case ("C13-NMR-ParaffinicCarbon_Ctp"):

                    retVal = ma.ComputeC13NMRTotalParaffinicCarbon_Ctp(tc1, tc2);

                    break;

                case ("C13-NMR-NparaffinicCarbon_Cnp"):

                    retVal = ma.ComputeC13NMRNParaffinicCarbon_Cnp(tc1, tc2);

                    break;

                case ("C13-NMR-IsoparaffinicCarbon_Cip"):

                    retVal = ma.ComputeC13NMRIsoparaffinicCarbon_Cip(tc1, tc2);

                    break;

                // The octane-number, aniline, diesel index and cetane cases through CetaneNumber
                // are direct model calls with the cut bounds.
                case ("MONClear"):

                    retVal = ma.ComputeMONClear(tc1, tc2);

                    break;

                case ("RONClear"):

                    retVal = ma.ComputeRONClear(tc1, tc2);

                    break;

                case ("DONClear"):

                    retVal = ma.ComputeDONClear(tc1, tc2);

                    break;

                case ("AnilinePoint"):

                    retVal = ma.ComputeAnilinePoint(tc1, tc2);

                    break;

                case ("AnilineGravityProduct"):

                    retVal = ma.ComputeAnilineGravityProduct(tc1, tc2);

                    break;

                case ("DieselIndex"):

                    retVal = ma.ComputeDieselIndex(tc1, tc2);

                    break;

                case ("CetaneNumber"):

                    retVal = ma.ComputeCetaneNumber(tc1, tc2);

                    break;

                // The four "…ByWt" aromatic-ring cases pass true as the third argument. The
                // matching "…ByVol" cases below call the same methods with false.
                case ("MonoAromByWt"):

                    retVal = ma.ComputeMonoAromByWt(tc1, tc2, true);

                    break;

                case ("DiAromByWt"):

                    retVal = ma.ComputeDiAromByWt(tc1, tc2, true);

                    break;

                case ("TriAromByWt"):

                    retVal = ma.ComputeTriAromByWt(tc1, tc2, true);

                    break;

                case ("PolyAromByWt"):

                    retVal = ma.ComputePolyAromByWt(tc1, tc2, true);

                    break;

                // Volume-basis ring cases reuse the "…AromByWt" methods. Only the false flag
                // distinguishes them from the weight-basis cases.
                case ("MonoAromByVol"):

                    retVal = ma.ComputeMonoAromByWt(tc1, tc2, false);

                    break;

                case ("DiAromByVol"):

                    retVal = ma.ComputeDiAromByWt(tc1, tc2, false);

                    break;

                case ("TriAromByVol"):

                    retVal = ma.ComputeTriAromByWt(tc1, tc2, false);

                    break;

                case ("PolyAromByVol"):

                    retVal = ma.ComputePolyAromByWt(tc1, tc2, false);

                    break;

                // Kinematic viscosity at a temperature supplied by the property instance.
                case ("KinematicViscosity"):

                    // Default temperature, used when inst has no parameter or its parameter is not
                    // a real value.
                    double viscT = 20.0;

                    // A real-valued parameter replaces the default with its SI value. A parameter
                    // of any other type is ignored without notice, and 20.0 is used.
                    if (inst.Parameter != null)

                        if (inst.Parameter.VType == AfamValueType.ValueTypeReal)

                            viscT = inst.Parameter.ValueSI;

                    // Stays null unless the environment check below opens a file, so the model
                    // methods must accept a null writer.
                    System.IO.TextWriter tvisc = null;   // TextWriter class, not TextWriter interface

                    // Read on every viscosity evaluation. When the variable is unset this returns
                    // null, and no file is opened.
                    string testEnv = System.Environment.GetEnvironmentVariable("MicroCutFile");

                    // The check is a substring test, so values such as "8" or "18" both enable the
                    // trace. The file is opened for appending, relative to the process's current
                    // directory.
                    if (testEnv != null && testEnv.Contains("8"))

                        tvisc = new System.IO.StreamWriter("MCViscosityTxt.txt", true);

                    // A static option picks between the mixing-based viscosity and the direct one.
                    // Both receive the same cut bounds, temperature and optional writer.
                    if (MolModelOption.ViscosityIndexCalculation)

                        retVal = ma.ComputeKinMixVisc(tc1, tc2, viscT, tvisc);

                    else

                        retVal = ma.ComputeKinVisc(tc1, tc2, viscT, tvisc);

                    break;

                // From here to NickelByWt, every ring-class, hydroaromatic, nitrogen, thiophene
                // and metal case passes only the cut bounds to its own model method. No arrays are
                // reused and no parameter is read.
                case ("Arom-1RingByWt"):

                    retVal = ma.ComputeArom1RingByWt(tc1, tc2);

                    break;

                case ("Arom-2RingByWt"):

                    retVal = ma.ComputeArom2RingByWt(tc1, tc2);

                    break;

                case ("Arom-3RingByWt"):

                    retVal = ma.ComputeArom3RingByWt(tc1, tc2);

                    break;

                case ("Arom-4RingByWt"):

                    retVal = ma.ComputeArom4RingByWt(tc1, tc2);

                    break;

                case ("Arom-4+RingByWt"):

                    retVal = ma.ComputeAromOver4RingByWt(tc1, tc2);

                    break;

                case ("Naphthenes-1RingByWt"):

                    retVal = ma.ComputeNaphthenes1RingByWt(tc1, tc2);

                    break;

                case ("Naphthenes-2RingByWt"):

                    retVal = ma.ComputeNaphthenes2RingByWt(tc1, tc2);

                    break;

                case ("Naphthenes-3RingByWt"):

                    retVal = ma.ComputeNaphthenes3RingByWt(tc1, tc2);

                    break;

                case ("Naphthenes-4RingByWt"):

                    retVal = ma.ComputeNaphthenes4RingByWt(tc1, tc2);

                    break;

                case ("Naphthenes-4+RingByWt"):

                    retVal = ma.ComputeNaphthenesOver4RingByWt(tc1, tc2);

                    break;

                // The "+" in these labels, as in "1A3+N", is part of the literal string to match.
                // Each one is routed to an "…Over…" model method.
                case ("HydroArom-1A1NByWt"):

                    retVal = ma.ComputeHydroArom1A1NByWt(tc1, tc2);

                    break;

                case ("HydroArom-1A2NByWt"):

                    retVal = ma.ComputeHydroArom1A2NByWt(tc1, tc2);

                    break;

                case ("HydroArom-1A3NByWt"):

                    retVal = ma.ComputeHydroArom1A3NByWt(tc1, tc2);

                    break;

                case ("HydroArom-Naphthalene1NByWt"):

                    retVal = ma.ComputeHydroAromNaphthalene1NByWt(tc1, tc2);

                    break;

                case ("HydroArom-FluoreneByWt"):

                    retVal = ma.ComputeHydroAromFluoreneByWt(tc1, tc2);

                    break;

                case ("HydroArom-2A2NByWt"):

                    retVal = ma.ComputeHydroArom2A2NByWt(tc1, tc2);

                    break;

                case ("HydroArom-3A1NByWt"):

                    retVal = ma.ComputeHydroArom3A1NByWt(tc1, tc2);

                    break;

                case ("HydroArom-1A3+NByWt"):

                    retVal = ma.ComputeHydroArom1AOver3NByWt(tc1, tc2);

                    break;

                case ("HydroArom-2A2+NByWt"):

                    retVal = ma.ComputeHydroArom2AOver2NByWt(tc1, tc2);

                    break;

                case ("HydroArom-3A1+NByWt"):

                    retVal = ma.ComputeHydroArom3AOver1NByWt(tc1, tc2);

                    break;

                case ("HydroArom-3+AByWt"):

                    retVal = ma.ComputeHydroAromOver3AByWt(tc1, tc2);

                    break;

                // The "0A0N" label maps to the "…NeutralNitrogenOnlyByWt" method, not to a method
                // named with 0A0N.
                case ("NeutralNitrogen-0A0NByWt"):

                    retVal = ma.ComputeNeutralNitrogenOnlyByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-1AByWt"):

                    retVal = ma.ComputeNeutralNitrogen1AByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-2AByWt"):

                    retVal = ma.ComputeNeutralNitrogen2AByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-3AByWt"):

                    retVal = ma.ComputeNeutralNitrogen3AByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-1NByWt"):

                    retVal = ma.ComputeNeutralNitrogen1NByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-2NByWt"):

                    retVal = ma.ComputeNeutralNitrogen2NByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-3NByWt"):

                    retVal = ma.ComputeNeutralNitrogen3NByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-1A1NByWt"):

                    retVal = ma.ComputeNeutralNitrogen1A1NByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-2A1NByWt"):

                    retVal = ma.ComputeNeutralNitrogen2A1NByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-1A2NByWt"):

                    retVal = ma.ComputeNeutralNitrogen1A2NByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-2A1+NByWt"):

                    retVal = ma.ComputeNeutralNitrogen2AOver1NByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-1A2+NByWt"):

                    retVal = ma.ComputeNeutralNitrogen1AOver2NByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-3+AByWt"):

                    retVal = ma.ComputeNeutralNitrogenOver3AByWt(tc1, tc2);

                    break;

                case ("NeutralNitrogen-0A3+NByWt"):

                    retVal = ma.ComputeNeutralNitrogen0AOver3NByWt(tc1, tc2);

                    break;

                // The "0A0N" label here likewise maps to "…BasicNitrogenRingOnlyByWt".
                case ("BasicNitrogenRing-0A0NByWt"):

                    retVal = ma.ComputeBasicNitrogenRingOnlyByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-1NByWt"):

                    retVal = ma.ComputeBasicNitrogenRing1NByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-1AByWt"):

                    retVal = ma.ComputeBasicNitrogenRing1AByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-1A1NByWt"):

                    retVal = ma.ComputeBasicNitrogenRing1A1NByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-2AByWt"):

                    retVal = ma.ComputeBasicNitrogenRing2AByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-2NByWt"):

                    retVal = ma.ComputeBasicNitrogenRing2NByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-2A1NByWt"):

                    retVal = ma.ComputeBasicNitrogenRing2A1NByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-1A2NByWt"):

                    retVal = ma.ComputeBasicNitrogenRing1A2NByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-3AByWt"):

                    retVal = ma.ComputeBasicNitrogenRing3AByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-3NByWt"):

                    retVal = ma.ComputeBasicNitrogenRing3NByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-2A1+NByWt"):

                    retVal = ma.ComputeBasicNitrogenRing2AOver1NByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-1A2+NByWt"):

                    retVal = ma.ComputeBasicNitrogenRing1AOver2NByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-3+AByWt"):

                    retVal = ma.ComputeBasicNitrogenRingOver3AByWt(tc1, tc2);

                    break;

                case ("BasicNitrogenRing-0A3+NByWt"):

                    retVal = ma.ComputeBasicNitrogenRing0AOver3NByWt(tc1, tc2);

                    break;

                // The "0A0N" label maps to "…ThiophenesOnlyByWt".
                case ("Thiophenes-0A0NByWt"):

                    retVal = ma.ComputeThiophenesOnlyByWt(tc1, tc2);

                    break;

                case ("Thiophenes-1AByWt"):

                    retVal = ma.ComputeThiophenes1AByWt(tc1, tc2);

                    break;

                case ("Thiophenes-1NByWt"):

                    retVal = ma.ComputeThiophenes1NByWt(tc1, tc2);

                    break;

                case ("Thiophenes-1A1NByWt"):

                    retVal = ma.ComputeThiophenes1A1NByWt(tc1, tc2);

                    break;

                case ("Thiophenes-2AByWt"):

                    retVal = ma.ComputeThiophenes2AByWt(tc1, tc2);

                    break;

                case ("Thiophenes-2NByWt"):

                    retVal = ma.ComputeThiophenes2NByWt(tc1, tc2);

                    break;

                case ("Thiophenes-2A1NByWt"):

                    retVal = ma.ComputeThiophenes2A1NByWt(tc1, tc2);

                    break;

                case ("Thiophenes-1A2NByWt"):

                    retVal = ma.ComputeThiophenes1A2NByWt(tc1, tc2);

                    break;

                case ("Thiophenes-3AByWt"):

                    retVal = ma.ComputeThiophenes3AByWt(tc1, tc2);

                    break;

                case ("Thiophenes-3NByWt"):

                    retVal = ma.ComputeThiophenes3NByWt(tc1, tc2);

                    break;

                case ("Thiophenes-1A2+NByWt"):

                    retVal = ma.ComputeThiophenes1AOver2NByWt(tc1, tc2);

                    break;

                case ("Thiophenes-2A1+NByWt"):

                    retVal = ma.ComputeThiophenes2AOver1NByWt(tc1, tc2);

                    break;

                case ("Thiophenes-3+AByWt"):

                    retVal = ma.ComputeThiophenesOver3AByWt(tc1, tc2);

                    break;

                case ("Thiophenes-0A3+NByWt"):

                    retVal = ma.ComputeThiophenes0AOver3NByWt(tc1, tc2);

                    break;

                // Metal content is returned as the model computes it, with no scaling here.
                case ("VanadiumByWt"):

                    retVal = ma.ComputeVanadiumWtPercent(tc1, tc2);

                    break;

                case ("NickelByWt"):

                    retVal = ma.ComputeNickelWtPercent(tc1, tc2);

                    break;

                // Finds the temperature at which a given mass percent has distilled. The percent
                // comes from a real-valued parameter; without one, the result stays FEMPTY.
                case ("Distillation Mass @ X Pct"):

                    if (inst.Parameter != null)

                    {

                        if (inst.Parameter.VType == AfamValueType.ValueTypeReal)

                        {

                            // The value starts as the requested percent and is clamped below into
                            // the assay's IBPOption to FBPOption range.
                            double val = inst.Parameter.ValueSI;

                            // This reads _myAssay, which the early null check does not cover, so
                            // _myAssay has to be set before this property is evaluated. Values
                            // above FBPOption are lowered to it. With FBPOption 99, a request of
                            // 99.5 becomes 99.
                            if (inst.Parameter.ValueSI > _myAssay.FBPOption)

                                val = _myAssay.FBPOption;

                            // Values below IBPOption are raised to it. With IBPOption 1, a request
                            // of 0.5 becomes 1. Both tests read the original ValueSI, so if
                            // IBPOption were larger than FBPOption, this later assignment would
                            // win.
                            if (inst.Parameter.ValueSI < _myAssay.IBPOption)

                                val = _myAssay.IBPOption;

                            // The "Mass" basis string selects mass-based distillation in the
                            // model.
                            retVal = ma.ComputeDistillationTemp(tc1, tc2, "Mass", val); //Mass

                        }

                    }

                    break;

                // Same clamping into the IBPOption to FBPOption range as the mass case, with "Vol"
                // as the basis.
                case ("Distillation Vol @ X Pct"):

                    if (inst.Parameter != null)

                    {

                        if (inst.Parameter.VType == AfamValueType.ValueTypeReal)

                        {

                            double val = inst.Parameter.ValueSI;

                            if (inst.Parameter.ValueSI > _myAssay.FBPOption)

                                val = _myAssay.FBPOption;

                            if (inst.Parameter.ValueSI < _myAssay.IBPOption)

                                val = _myAssay.IBPOption;

                            retVal = ma.ComputeDistillationTemp(tc1, tc2, "Vol", val); //Vol

                        }

                    }

                    break;

                // The inverse lookup: the percent distilled at a given temperature. The
                // parameter's SI value is passed through without any clamping.
                case ("Distillation Mass @ Temp"):

                    if (inst.Parameter != null)

                    {

                        if (inst.Parameter.VType == AfamValueType.ValueTypeReal)

                        {

                            // Missing or non-real parameters leave the result at FEMPTY, the same
                            // as in the other parameterised cases.
                            retVal = ma.ComputeDistillationPercent(tc1, tc2, "Mass", inst.Parameter.ValueSI);

                        }

                    }

                    break;

                case ("Distillation Vol @ Temp"):

                    if (inst.Parameter != null)

                    {

                        if (inst.Parameter.VType == AfamValueType.ValueTypeReal)

                        {

                            retVal = ma.ComputeDistillationPercent(tc1, tc2, "Vol", inst.Parameter.ValueSI); //vol

                        }

                    }

                    break;

                // Mass share of one component in the cut. The component is named by a
                // string-valued parameter.
                case ("MassComposition"):

                    if (inst.Parameter != null)

                    {

                        // Only string parameters are accepted here, unlike the distillation and
                        // viscosity cases, which require real values.
                        if (inst.Parameter.VType == AfamValueType.ValueTypeString)

                        {

                            string paramValue = inst.Parameter.StringValue;

                            // The name is resolved through the component table before the model is
                            // called.
                            IAfamComponent comp = _compTable.FindComponent(paramValue);

                            // An unknown component yields 0, not FEMPTY. Components mapped as
                            // "LUMP" are computed from the component object itself. All others are
                            // passed by their MCCompMappingID.
                            if (comp == null)

                                retVal = 0;

                            else if (comp.MCCompMappingID != null && comp.MCCompMappingID == "LUMP")

                                retVal = ma.ComputeLumpCompositionFromGC(tc1, tc2, "Mass", comp);

                            else

                                retVal = ma.ComputeComponentCompositionFromGC(tc1, tc2, "Mass", comp.MCCompMappingID);

                        }

                    }

                    break;

                // Same lookup and LUMP branching as MassComposition, with the "Vol" basis string.
                case ("VolumeComposition"):

                    if (inst.Parameter != null)

                    {

                        if (inst.Parameter.VType == AfamValueType.ValueTypeString)

                        {

                            string paramValue = inst.Parameter.StringValue;

                            IAfamComponent comp = _compTable.FindComponent(paramValue);

                            if (comp == null)

                                retVal = 0;

                            else if (comp.MCCompMappingID != null && comp.MCCompMappingID == "LUMP")

                                retVal = ma.ComputeLumpCompositionFromGC(tc1, tc2, "Vol", comp);

                            else

                                retVal = ma.ComputeComponentCompositionFromGC(tc1, tc2, "Vol", comp.MCCompMappingID);

                        }

                    }

                    break;

                // Same lookup and branching again. Note that the basis string passed to the model
                // is "Mol", not "Mole".
                case ("MoleComposition"):

                    if (inst.Parameter != null)

                    {

                        if (inst.Parameter.VType == AfamValueType.ValueTypeString)

                        {

                            string paramValue = inst.Parameter.StringValue;

                            IAfamComponent comp = _compTable.FindComponent(paramValue);

                            if (comp == null)

                                retVal = 0;

                            else if (comp.MCCompMappingID != null && comp.MCCompMappingID == "LUMP")

                                retVal = ma.ComputeLumpCompositionFromGC(tc1, tc2, "Mol", comp);

                            else

                                retVal = ma.ComputeComponentCompositionFromGC(tc1, tc2, "Mol", comp.MCCompMappingID);

                        }

                    }

                    break;

                // Unrecognised property names return FEMPTY straight away. No model call is made
                // beyond the two PNA computations already done.
                default:

                    return retVal;

            }

            // Every matched case reaches this return with either its computed value or the initial
            // FEMPTY.
            return retVal;



        }

    }

}
