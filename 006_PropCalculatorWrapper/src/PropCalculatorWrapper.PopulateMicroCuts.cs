/*
 * Builds the assay's micro-cut table and fills its properties. The raw cut yields become
 * cumulative yield fractions and then micro-cut yields. Density is estimated and shifted to match
 * the input, then the remaining properties are populated one group at a time: viscosity, PNA,
 * octane numbers, flash and smoke points, C/H, hydrogen, aniline point, TVP/RVP, TAN, wax, CCR and
 * cold properties. PopulateMicroCuts calls DensityMatching and CutMatching, which reuse a table
 * clone and the original values from PrepareShifting to pull micro-cut values toward the raw
 * input. The steps read and write the same assay tables, so each property is populated before any
 * shifting that depends on it runs.
 */
using BelneLia.TorroRex.Infrastructure;
using System.Collections.Generic;
using System.Linq;
using System;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Returns true on every path that reaches the end. bMolMethod changes several steps: it
        /// adds extra excluded names, skips the GC light-end cut and RetrievePopulatePNA, skips PNA
        /// shifting in the final pass, and populates C/H, hydrogen and aniline point only when
        /// input data exists for them. Back-blend assays skip yield, density and DensityMatching
        /// entirely and use the volume basis.
        /// </summary>
        protected bool PopulateMicroCuts(IAfamAssay assay, bool bMolMethod)
        {
            // Celsius unit value from the Temperature dimension; cut upper temperatures are read
            // in it here and it is passed on to DensityMatching and PopulateRemainMicroCuts.
            var uvc = _unitTable.FindDimension("Temperature").FindValue("C");
            PrintMemoryInfo(assay, "Characterize");

            // Holds each raw property value as it is read, or FEMPTY when the value is empty.
            double dbValue;
            // The basis flags are set by GetValidCutsFromAssay through ref, may then be
            // overwritten from CalculateDistillationDataGetBasis, and are forced to volume for
            // back-blend assays.
            bool byWt = false;
            bool byVol = false;

            // Upper temperatures of the existing micro cuts, captured before anything rebuilds the
            // table, and handed to the yield, density-matching and remaining-property steps.
            List<double> microcuttemps = new List<double>();
            // Starts empty and is shared by DensityMatching and the three pure-component shifting
            // calls near the end.
            List<string> pureShifted = new List<string>();
            foreach (var cut in assay.MicroCuts.Cuts.Cuts)
            {
                microcuttemps.Add(cut.UpperTemperature.GetValueInUnits(uvc));
            }

            // Besides returning the cuts, this call sets byWt and byVol through its ref arguments.
            List<IAfamCutDescription> validcuts = GetValidCutsFromAssay(assay, ref byWt, ref byVol);
            if (!assay.IsBackBlend)
            {
                bool showDistillationBasis = true;
                // On true, the out value picks the basis (true for weight, false for volume) and
                // the yield rebuilding below is skipped; on false, yields are rebuilt from the raw
                // cut yields.
                if (CalculateDistillationDataGetBasis(assay, out showDistillationBasis, false))
                {
                    byWt = showDistillationBasis;
                    byVol = !showDistillationBasis;
                }
                else // compute input in both basis for fine tuning later
                {
                    // Becomes true only on the volume path, when the GC input yield equals the
                    // made-up light-end yield within 0.001; it then stops UseGCInputAsLightEndCut
                    // from running.
                    bool useGCAsLightEnd = false;

                    // Only one of these lists grows: the weight list when byWt is set, otherwise
                    // the volume list. It gets exactly one entry per valid cut, so it stays
                    // aligned with validcuts until a leading light-end cut is inserted.
                    List<double> cutYieldsByWt = new List<double>();
                    List<double> cutYieldsByVol = new List<double>();

                    double cumulateYieldWt = 0;
                    double cumulateYieldVol = 0;

                    foreach (var cut in validcuts)
                    {

                        // All merged raw values for this cut; the inner loop looks only for the
                        // yield property of the current basis.
                        var properties1 = assay.MergedRawData.ValuesForCut(cut);
                        bool informationExist = false;

                        foreach (var prop in properties1)
                        {
                            var name = prop.Key.Property.Name;
                            string byName = string.Empty;

                            // The property searched for is CutYieldByWt on the weight basis and
                            // CutYieldByVol otherwise.
                            if (byWt)
                                byName = "CutYieldByWt";
                            else
                                byName = "CutYieldByVol";

                            if (prop.Value.VType != AfamValueType.AFAM_VALUE_EMPTY)
                                dbValue = prop.Value.ValueSI;
                            else
                                dbValue = FEMPTY;

                            if (name.Equals(byName))
                            {
                                if (dbValue != FEMPTY)
                                {
                                    if (byWt)
                                    {
                                        // Positive yields below 0.0001 are raised to 0.0001
                                        // (0.00002 becomes 0.0001), while zero and negative values
                                        // are kept as they are.
                                        if (dbValue < 0.0001 && dbValue > 0.0)
                                            dbValue = 0.0001;
                                        cutYieldsByWt.Add(dbValue);
                                        cumulateYieldWt += dbValue;
                                    }
                                    else
                                    {
                                        if (dbValue < 0.0001 && dbValue > 0.0)
                                            dbValue = 0.0001;
                                        cutYieldsByVol.Add(dbValue);
                                        cumulateYieldVol += dbValue;
                                    }
                                    informationExist = true;
                                }
                                // Stops at the first property with the matching name even if its
                                // value is empty; in that case informationExist stays false and a
                                // 0.0 yield is added below.
                                break;

                            }
                        }

                        // A cut with a missing or empty yield gets 0.0, keeping one yield per
                        // valid cut.
                        if (!informationExist)
                        {
                            if (byWt)
                                cutYieldsByWt.Add(0.0);
                            else
                                cutYieldsByVol.Add(0.0);
                        }
                    }

                    // One Celsius temperature per valid cut; an upper temperature within Tol of
                    // the FBP marker is replaced by the assay's FinalBoilingPoint ValueSI.
                    List<double> newmicrocuttemps = new List<double>();
                    foreach (var cut in validcuts)
                    {
                        if (Math.Abs(cut.UpperTemperature.GetValueInUnits(uvc) - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                            // fbp
                            newmicrocuttemps.Add(assay.FinalBoilingPoint.ValueSI);
                        else
                            newmicrocuttemps.Add(cut.UpperTemperature.GetValueInUnits(uvc));
                    }

                    // needs to make up the IBP to FBP
                    if (byWt && cumulateYieldWt < 99.99 && cumulateYieldWt > 50.0)
                    {
                        // Runs only when the weight yields sum to more than 50 but less than
                        // 99.99. Example with a sum of 80: if the lowest lower temperature is not
                        // the IBP marker, a leading cut with yield 100 - 80 - COMPTOL is inserted
                        // at that temperature; if it is the IBP, the missing 20 is added to the
                        // last cut.
                        double lower = 1E20;
                        foreach (var cut in validcuts)
                        {
                            if (cut.LowerTemperature.ValueSI < lower)
                                lower = cut.LowerTemperature.ValueSI;
                        }

                        // Inserting at index 0 keeps the temperatures and yields paired and keeps
                        // the temperatures ascending from the lowest lower bound.
                        if (Math.Abs(lower - AFAMPreDefineValue.IBP) > AFAMPreDefineValue.Tol) // ibp
                        {
                            double yield = (100.0) - (cumulateYieldWt) - COMPTOL;
                            newmicrocuttemps.Insert(0, lower);
                            cutYieldsByWt.Insert(0, yield);
                        }
                        else if (lower == AFAMPreDefineValue.IBP && cutYieldsByWt.Count() > 0)
                        {
                            // Exact equality with IBP is needed here; a lower bound within Tol of
                            // IBP but not equal to it changes neither list.
                            double more = 100.0 - cumulateYieldWt;
                            cutYieldsByWt[cutYieldsByWt.Count() - 1] += more;
                        }
                    }
                    else if (byVol && cumulateYieldVol < 99.99 && cumulateYieldVol > 50.0)
                    {
                        // Volume twin of the weight make-up above, with the extra GC check on the
                        // inserted light-end yield.
                        double lower = 1E20;
                        foreach (var cut in validcuts)
                        {
                            if (cut.LowerTemperature.ValueSI < lower)
                                lower = cut.LowerTemperature.ValueSI;
                        }

                        if (Math.Abs(lower - AFAMPreDefineValue.IBP) > AFAMPreDefineValue.Tol) // ibp
                        {
                            // The GC input yield is scaled by 100 into percent so it can be
                            // compared with the made-up yield.
                            double gcYield = GetGCInputYield(assay, false) * 100.0;
                            double yield = (100.0) - (cumulateYieldVol) - COMPTOL;

                            if (Math.Abs(gcYield - yield) < 0.001)
                                useGCAsLightEnd = true;

                            newmicrocuttemps.Insert(0, lower);
                            cutYieldsByVol.Insert(0, yield);
                        }
                        else if (lower == AFAMPreDefineValue.IBP && cutYieldsByVol.Count() > 0)
                        {
                            double more = 100.0 - cumulateYieldVol;
                            cutYieldsByVol[cutYieldsByVol.Count() - 1] += more;
                        }
                    }

                    // Cumulative yield fractions. Yields 10, 30 and 60 give 0.1, 0.4 and 1.0. When
                    // the raw sum exceeds 100, it becomes the divisor, so 50 and 60 (sum 110) give
                    // about 0.4545 and 1.0. When the sum is 50 or less, no make-up is done and the
                    // last fraction stays below 1.
                    List<double> cuts = new List<double>();
                    if (byWt)
                    {
                        double totalCutYieldWt = 100.0;
                        // cumulateYieldWt excludes any inserted light-end yield, which is at most
                        // 100 - COMPTOL in total, so the divisor stays 100 after a make-up.
                        if (cumulateYieldWt > 100) totalCutYieldWt = cumulateYieldWt;

                        double cumulate = 0.0;
                        foreach (var yield in cutYieldsByWt)
                        {
                            cumulate += yield;
                            cuts.Add(cumulate / totalCutYieldWt);
                        }
                    }
                    else if (byVol)
                    {
                        double totalCutYieldVol = 100.0;
                        if (cumulateYieldVol > 100) totalCutYieldVol = cumulateYieldVol;

                        double totalYieldVol = cutYieldsByVol.Sum();
                        double cumulateVol = 0.0;
                        foreach (var yield in cutYieldsByVol)
                        {
                            cumulateVol += yield;
                            cuts.Add(cumulateVol / totalCutYieldVol);
                        }
                    }

                    // Copies of the percent yields and their temperatures for
                    // FineTuneCutYieldModified. The copy happens only when the counts match;
                    // otherwise both arrays keep their default zeros.
                    double[] newTemps = new double[newmicrocuttemps.Count()];
                    double[] newYields = new double[newmicrocuttemps.Count()];
                    if (byWt && newmicrocuttemps.Count() == cutYieldsByWt.Count())
                    {
                        for (int i = 0; i < newmicrocuttemps.Count(); i++)
                        {
                            newTemps[i] = newmicrocuttemps[i];
                            newYields[i] = cutYieldsByWt[i];
                        }
                    }
                    else if (byVol && newmicrocuttemps.Count() == cutYieldsByVol.Count())
                    {
                        for (int i = 0; i < newmicrocuttemps.Count(); i++)
                        {
                            newTemps[i] = newmicrocuttemps[i];
                            newYields[i] = cutYieldsByVol[i];
                        }
                    }


                    // Inside this branch the back-blend test always passes, so only single-stream
                    // assays skip inserting the IBP and FBP points into the temperatures and
                    // cumulative fractions.
                    if (!assay.IsBackBlend && !assay.IsSingleStream)
                        InsertIBPandFBP(assay, newmicrocuttemps, cuts);
                    // populate microcut yield and shift light end
                    PrintOutTime("in populate : initial", false);

                    PrintOutTime("in populate : get yield", true);
                    // Single-stream assays take their micro-cut yields from the distillation data
                    // instead of interpolating the cumulative fractions.
                    if (!assay.IsSingleStream)
                        GetMicroCutYieldFromCutYield(assay, microcuttemps,
                                                     byWt, byVol, newmicrocuttemps, cuts);
                    else
                        CalculateDistillationData(assay, false);
                    PrintOutTime("in populate : get yield", false);

                    PrintOutTime("in populate : match light end", true);
                    if (true)
                    {
                        bool extend = true;
                        bool usedGC = false;
                        // The GC light-end cut is tried only when the volume make-up did not
                        // already match the GC yield and the mole method is off; its result tells
                        // the fine tuning whether GC data was used.
                        if (!useGCAsLightEnd & extend && !bMolMethod)
                        {
                            usedGC = UseGCInputAsLightEndCut(assay, byWt, byVol);
                        }

                        bool showlightend = true;
                        if (showlightend)
                        {
                            // Fine tuning works from the percent yields in newYields, including
                            // any inserted light-end cut, not from the cumulative fractions.
                            FineTuneCutYieldModified(assay, newTemps, newYields, byWt, byVol, usedGC);
                        }
                    }
                    PrintOutTime("in populate : match light end", false);

                    PrintOutTime("in populate : estimate density", true);
                }

                // estimate the micro cut SG
                var estimatedDensity = EstimateMicrocutDensity(assay);
                PrintOutTime("in populate : estimate density", false);

                PrintOutTime("in populate : populate density", true);
                // The estimated density is pushed into the micro cuts on the current basis; the
                // last two arguments are false here and true in DensityMatching.
                PopulateMicroCutGivenDensity(assay, estimatedDensity, byWt, byVol, false, false);
                PrintOutTime("in populate : populate density", false);

                PrintOutTime("in populate : shift density", true);
                // Density is shifted only when shifting is enabled and the raw data has a
                // StdLiquidDensity property. With more than 30 raw cuts, the input fit is tried
                // first and DoShiftDensity is the fallback. With 30 or fewer, the aggressive
                // method always uses DoShiftDensity, and other methods try a light shift that
                // matches the input before falling back.
                if (!IgnoreShifting && assay.MergedRawData.Properties.PropertyInstancesForProperty("StdLiquidDensity").Count()>0)
                {
                    var propInstance = assay.MergedRawData.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
                    if (assay.MergedRawData.Cuts.Cuts.Count() > 30)
                    {
                        if (!FitInputDensity(assay))
                            DoShiftDensity(assay, byWt, byVol);
                    }
                    else
                    {
                        if (assay.AdvSetting.ShiftingMethod == ShiftMethod.Aggressive)
                            DoShiftDensity(assay, byWt, byVol);
                        else
                        {
                            // A null light table, or a failed match, both send control to the full
                            // density shift.
                            var tableLight = PrepareShiftingLight(assay, propInstance, false);
                            if (tableLight == null || !DoShiftMatchInput(assay, propInstance, tableLight, byWt))
                                DoShiftDensity(assay, byWt, byVol);
                        }
                    }
                    // After the bulk density is adjusted, the shifted micro-cut densities are
                    // copied into a new list and written back through
                    // PopulateMicroCutGivenDensity, so the micro cuts are re-populated from the
                    // shifted density.
                    ShiftBulkDensity(assay);
                    var liqDensity = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
                    var newLiqDensity = new List<double>();
                    for (int i = 0; i < liqDensity.Count(); i++)
                        newLiqDensity.Add(liqDensity[i]);
                    PopulateMicroCutGivenDensity(assay, newLiqDensity, byWt, byVol, false, false);
                }
                PrintOutTime("in populate : shift density", false);

                if (!assay.IsBackBlend)
                {
                    // DensityMatching repeats PNA, molecular-weight and density matching and then
                    // the cut yields are adjusted; the weight basis gets a second bulk-density
                    // shift followed by another yield adjustment.
                    DensityMatching(assay, byWt, byVol, bMolMethod, uvc, microcuttemps, validcuts, pureShifted);
                    FinalCutYieldAdjust(assay, byWt);
                    if (byWt)
                    {
                        ShiftBulkDensity(assay);
                        FinalCutYieldAdjust(assay, byWt);
                    }
                }
            }
            else
            {
                // Back-blend assays continue on the volume basis for every later step.
                byVol = true;
                byWt = false;
            }

            // Snapshots "1" and "2" bracket the property population: one after yield and density,
            // one at the very end.
            DumpMicroCuts(assay, bMolMethod, "1");

            PrintOutTime("in populate : get remain property", true);
            // Runs for every assay, including non-back-blend ones where DensityMatching has
            // already called it.
            PopulateRemainMicroCuts(assay, bMolMethod, uvc,
                                    microcuttemps, validcuts);
            PrintOutTime("in populate : get remain property", false);

            PrintOutTime("in populate : get viscosity", true);

            // Always false, so viscosity is always populated.
            bool viscosityToBePopulated = false;

            if (!viscosityToBePopulated)
                PopulateViscosity(assay, true);

            PrintOutTime("in populate : get viscosity", false);

            PopulateRefractiveIndex(assay);

            PrintOutTime("in populate : get PNA", true);

            // Outputs of PNA population, used later by DoShiftPNA and PopulatePNAWithAdjustment.
            bool naptholenesAdjust = false;
            bool paraffinsAdjust = false;
            bool isoParaffinsAdjust = false;
            bool naphthenesAdjust = false;
            bool aromaticsAdjust = false;
            bool oleAdjust = false;
            Dictionary<int, List<double>> UOP375pnalist = new Dictionary<int, List<double>>();


            // For back-blend assays PopulatePNA runs for its effect on the assay, but all of its
            // outputs are reset so that no adjustment follows from them.
            if (assay.IsBackBlend)
            {
                PopulatePNA(assay, out naptholenesAdjust, out paraffinsAdjust, out isoParaffinsAdjust, out naphthenesAdjust, out aromaticsAdjust, out oleAdjust, out UOP375pnalist);
                naptholenesAdjust = false;
                paraffinsAdjust = false;
                isoParaffinsAdjust = false;
                naphthenesAdjust = false;
                aromaticsAdjust = false;
                oleAdjust = false;
                UOP375pnalist = new Dictionary<int, List<double>>();
            }

            // Outside the mole method these outputs are overwritten by RetrievePopulatePNA; with
            // the mole method they stay false and empty.
            if (!bMolMethod)
                RetrievePopulatePNA(assay, out naptholenesAdjust, out paraffinsAdjust, out isoParaffinsAdjust, out naphthenesAdjust, out aromaticsAdjust, out oleAdjust, out UOP375pnalist);

            PrintOutTime("in populate : get PNA", false);

            PrintOutTime("in populate : get RON", true);
            PopulateRON(assay, false);
            PopulateMON(assay);
            PopulateDON(assay);
            PrintOutTime("in populate : get RON", false);

            // Despite the names, includenames is passed to CutMatching as its exclusion list and
            // rawnames as the list of properties to shift.
            List<string> includenames = new List<string>();
            List<string> rawnames = new List<string>();

            // These names are always excluded from whole-cut matching; the mole method excludes a
            // longer list.
            includenames.Add("CutYieldByWt");
            includenames.Add("CutYieldByVol");
            includenames.Add("DynamicViscosity");
            includenames.Add("KinematicViscosity");
            includenames.Add("StdLiquidDensity");
            includenames.Add("CentroidBoilTemp");

            if (bMolMethod) // add extra property for mole method
            {
                includenames.Add("SulfurByWt");
                includenames.Add("ThiophenesByWt");
                includenames.Add("ThiophenesByVol");
                includenames.Add("C5Mass");
                includenames.Add("C5Vol");
                includenames.Add("N+2A");
                includenames.Add("N+A");
                includenames.Add("SulfideByWt");
                includenames.Add("nC7ByWt");
                includenames.Add("NaphthenicAcidByWt");
                includenames.Add("NaphthenicAcidByVol");
                includenames.Add("SaturatesByVol");
                includenames.Add("SaturatesByWt");
                includenames.Add("RefractIdx");
                includenames.Add("NaphthalenesByVol");
                includenames.Add("NaphthalenesByWt");
                includenames.Add("nParaffinsByVol");
                includenames.Add("nParaffinsByWt");
                includenames.Add("isoParaffinsByVol");
                includenames.Add("isoParaffinsByWt");
                includenames.Add("AnilineGravityProduct");
                includenames.Add("DieselIndex");
            }

            // Raw properties not marked GenerateMicrocut, or carrying a ParameterName, are also
            // excluded unless they are formulas.
            var properties = assay.MergedRawData.Properties.PropertyInstances;
            foreach (var prop in properties)
            {
                if (!prop.Property.GenerateMicrocut || prop.Property.ParameterName!=null)
                {
                    if (!prop.Property.IsFormula)
                        includenames.Add(prop.Property.Name);
                }
            }

            // rawnames collects each raw property name once, in order. The flag turns on when any
            // name starts with NaphthenesBy, ParaffinsBy or AromBy, and it gates DoShiftPNA below.
            bool propertyExistForThreeCuts = false;
            foreach (var prop in properties)
            {
                var name = prop.Property.Name;
                if (!rawnames.Contains(name))
                    rawnames.Add(name);

                if ((name.StartsWith("NaphthenesBy") ||
                     name.StartsWith("ParaffinsBy")) ||
                    name.StartsWith("AromBy"))
                {
                    propertyExistForThreeCuts = true;
                }
            }

            PrintOutTime("in populate : get flash point", true);
            PopulateFlashPoint(assay);
            PrintOutTime("in populate : get flash point", false);

            PrintOutTime("in populate : get smoke point", true);
            PopulateSmokePoint(assay);
            PrintOutTime("in populate : get smoke point", false);

            PrintOutTime("in populate : get CtoH", true);
            var cTohFlag = true;
            // Under the mole method the C/H ratio is populated only when input for it exists;
            // other methods always populate it.
            if (bMolMethod)
            {
                if (!IsInputDataExist(assay, "CtoHRatioByWt"))
                    cTohFlag = false;
            }
            if (cTohFlag)
                PopulateCTOHRatio(assay);
            PrintOutTime("in populate : get CtoH", false);

            PrintOutTime("in populate : get Hydrogen", true);
            var HydrogenFlag = true;
            if (bMolMethod)
            {
                if (!IsInputDataExist(assay, "HydrogenByWt"))
                    HydrogenFlag = false;
            }
            // Hydrogen and carbon by weight are populated together under the same condition.
            if (HydrogenFlag)
            {
                PopulateHydrogenByWt(assay);
                PopulateCarbonByWt(assay);
            }
            PrintOutTime("in populate : get Hydrogen", false);

            PrintOutTime("in populate : get Aniline", true);
            var anilineFlag = true;
            if (bMolMethod)
            {
                if (!IsInputDataExist(assay, "AnilinePoint"))
                    anilineFlag = false;
            }
            if (anilineFlag)
                PopulateAnilinePoint(assay);
            PrintOutTime("in populate : get Aniline", false);

            PrintOutTime("in populate : get TVP", true);
            // Both out flags come from the TVP and RVP population and decide whether CutMatching
            // may shift TVP and RVP.
            bool moreThan2inputTVP = false;
            PopulateTVP(assay, out moreThan2inputTVP);
            PrintOutTime("in populate : get TVP", false);

            PrintOutTime("in populate : get RVP", true);
            bool moreThan2inputRVP = false;
            PopulateRVP(assay, out moreThan2inputRVP);
            PrintOutTime("in populate : get RVP", false);

            PrintOutTime("in populate : get TAN", true);
            PopulateTotalAcidNumber(assay);
            PrintOutTime("in populate : get TAN", false);

            PrintOutTime("in populate : get Wax", true);
            PopulateWaxContent(assay);
            PrintOutTime("in populate : get Wax", false);

            PrintOutTime("in populate : get CCR", true);
            PopulateCCR(assay);
            PrintOutTime("in populate : get CCR", false);

            PrintOutTime("in populate : get from eval", true);
            PopulatePropertyFromEvaluation(assay, _unitTable);
            PrintOutTime("in populate : get from eval", false);

            PopulateUserDefinedProperty(assay, true);

            // here we use the input sorce of data : pure component or PNA to check the global shifting
            // we also need to see if there is PNA data in the table
            PrintOutTime("in populate : shifting", true);
            // Pure-component properties are shifted first, then whole-cut matching runs, then PNA
            // shifting on a fresh clone taken after that matching.
            if (!IgnoreShifting)
            {
                PureVolumeComponentProps(assay, pureShifted);
                PureMassComponentProps(assay, pureShifted);
                PureIndexComponentProps(assay, pureShifted);

                PrintOutTime("Whole Shifting", true);
                CutMatching(assay, byWt, rawnames, includenames, moreThan2inputRVP, moreThan2inputTVP);
                PrintOutTime("Whole Shifting", false);

                PrintOutTime("PNA Shifting", true);
                IAfamPropertiesForCutsTable tableClone = null;
                Dictionary<IAfamCutDescription, double> origProps = new Dictionary<IAfamCutDescription, double>();
                PrepareShifting(assay, out tableClone, out origProps, false);
                // PNA shifting runs only outside the mole method and only when raw naphthene,
                // paraffin or aromatic properties exist.
                if (propertyExistForThreeCuts && !bMolMethod)
                {
                    // UOP375 use original method to shift
                    // NOTE: This is VERY important! the PNA NEED to be
                    //       srhifted as absolute, the advScale shall be
                    //       false
                    DoShiftPNA(assay, naptholenesAdjust, paraffinsAdjust, isoParaffinsAdjust, naphthenesAdjust, aromaticsAdjust, oleAdjust, UOP375pnalist, tableClone, origProps);
                }
                PrintOutTime("PNA Shifting", false);
            }

            // Runs whether or not shifting is ignored.
            ZeroCCRCuts(assay);
            PrintOutTime("in populate : shifting", false);

            PrintOutTime("in populate : adjust PNA", true);
            // The adjustment runs only when the list has exactly six entries.
            if (UOP375pnalist != null && UOP375pnalist.Count() == 6)
                PopulatePNAWithAdjustment(assay, UOP375pnalist);

            PopulateOlefins(assay);
            NormalizeIsoparaffinNparaffin(assay);
            PrintOutTime("in populate : adjust PNA", false);

            PrintOutTime("in populate : adjust Cold property", true);
            // Always true, so cold properties always go through PopulateColdProperty, with the
            // aggressive method using the overload that takes no basis.
            var modifiedColdFlag = true;
            if (modifiedColdFlag)
            {
                if (assay.AdvSetting.ShiftingMethod == ShiftMethod.Aggressive)
                    PopulateColdProperty(assay);
                else
                    PopulateColdProperty(assay, byWt);
            }
            else
            {
                PopulatePourPoint(assay);
                PopulateCloudPoint(assay);
                PopulateFreezePoint(assay);
            }
            PrintOutTime("in populate : adjust Cold property", false);

            DumpMicroCuts(assay, bMolMethod, "2");
            return true;
        }

        /// <summary>
        /// Shifts each adjustable raw property named in includenames and not in excludenames, using
        /// the first instance of each name. One clone and one map of original values from
        /// PrepareShifting are shared by every DoShifting call. Pour, cloud and freeze points, PNA
        /// names, and RVP or TVP without their more-than-two-input flag are skipped. Non-aggressive
        /// methods try a light shift that matches the input first.
        /// </summary>
        public void CutMatching(IAfamAssay assay, bool byWt, List<string> includenames, List<string> excludenames = null, bool IsMoreThan2InputRVP = false, bool IsMoreThan2InputTVP = false)
        {
            // A null exclusion list is treated as empty.
            if (excludenames == null)
                excludenames = new List<string>();
            // prepare shifting
            IAfamPropertiesForCutsTable tableClone = null;
            Dictionary<IAfamCutDescription, double> origProps = new Dictionary<IAfamCutDescription, double>();
            PrepareShifting(assay, out tableClone, out origProps, false);

            foreach (var name in includenames)
            {
                var properties = assay.MergedRawData.Properties.PropertyInstancesForProperty(name);
                if ( properties.Any() && !excludenames.Contains(name))
                {
                    var propInstance = properties.First();
                    // Properties not marked Adjustable are never shifted here.
                    if (propInstance != null && propInstance.Property.Adjustable)
                    {
                        if (name == "PourPoint" || name == "CloudPoint" ||
                            name == "FreezePoint")
                        {
                            continue;
                        }

                        // && binds tighter than ||: RVP is skipped when its flag is false, and TVP
                        // likewise.
                        if (name == "RVP" && !IsMoreThan2InputRVP ||
                            name == "TVP" && !IsMoreThan2InputTVP)
                        {
                            continue;
                        }
                        
                        if ((name.StartsWith("NaphthenesBy") || name.StartsWith("ParaffinsBy")) || name.StartsWith("AromBy"))
                        {
                            continue;
                        }

                        if (assay.AdvSetting.ShiftingMethod == ShiftMethod.Aggressive)
                            DoShifting(assay, name, tableClone, origProps);
                        else
                        {
                            // The basis argument is always false here, while DensityMatching
                            // passes byWt.
                            var tableLight = PrepareShiftingLight(assay, propInstance, false);
                            if (tableLight == null || !DoShiftMatchInput(assay, propInstance, tableLight, byWt))
                            {
                                DoShifting(assay, name, tableClone, origProps);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when weight or volume olefin data holds a positive value, as decided by
        /// HasOlefinsByName.
        /// </summary>
        public bool HasOlefinInput(IAfamAssay assay)
        {
            return (HasOlefinsByName(assay, "OlefinsByWt") || HasOlefinsByName(assay, "OlefinsByVol"));
        }

        /// <summary>
        /// Walks the values in enumeration order and ignores empty or FEMPTY entries. A whole-crude
        /// value of exactly 0 returns false at once, the first positive value returns true, and
        /// anything else ends in false. Example: whole crude 0 listed before a cut with 2.0 gives
        /// false; the reverse order gives true.
        /// </summary>
        protected bool HasOlefinsByName(IAfamAssay assay, string olefinName)
        {

            var property = assay.MergedRawData.Properties.PropertyInstancesForProperty(olefinName).FirstOrDefault();

            if (property == null) return false;
            else
            {
                var values = assay.MergedRawData.ValuesForProperty(property);
                foreach (var val in values)
                {
                    if (val.Value.VType == AfamValueType.AFAM_VALUE_EMPTY ||
                       val.Value.ValueSI == FEMPTY)
                    { }
                    else
                    {
                        if (IsWholeCrude(val.Key))
                            if (val.Value.ValueSI == 0)
                                return false;
                        if (val.Value.ValueSI > 0)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Used for non-back-blend assays. It repopulates the remaining properties, PNA and octane
        /// numbers, shifts PNA and matches molecular weight. It builds the feed GC from the micro
        /// cuts when the assay has no component input, optionally shifts the GC properties, then
        /// shifts density and repopulates from it. Returns false only when the raw data has no
        /// StdLiquidDensity, in which case everything before density shifting has already run.
        /// </summary>
        protected bool DensityMatching(IAfamAssay assay, bool byWt, bool byVol, bool bMolMethod, IAfamUnitValue uvc,
                                     List<double> microcuttemps,
                                      List<IAfamCutDescription> validcuts,
                                     List<string> pureShifted)
        {

            PopulateRemainMicroCuts(assay, bMolMethod, uvc,
                                        microcuttemps, validcuts);

            PopulateRefractiveIndex(assay);

            PrintOutTime("in populate : get PNA", true);

            bool naptholenesAdjust = false;
            bool paraffinsAdjust = false;
            bool isoParaffinsAdjust = false;
            bool naphthenesAdjust = false;
            bool aromaticsAdjust = false;
            bool oleAdjust = false;
            Dictionary<int, List<double>> UOP375pnalist = new Dictionary<int, List<double>>();

            PopulatePNA(assay, out naptholenesAdjust, out paraffinsAdjust, out isoParaffinsAdjust, out naphthenesAdjust,
                        out aromaticsAdjust, out oleAdjust, out UOP375pnalist);

            PrintOutTime("in populate : get PNA", false);

            PrintOutTime("in populate : get RON", true);
            PopulateRON(assay, false);
            PopulateMON(assay);
            PopulateDON(assay);

            // Always false, so the RONClear values are always blanked below.
            bool whole = false;

            IAfamPropertiesForCutsTable tableClone = null;
            Dictionary<IAfamCutDescription, double> origProps = new Dictionary<IAfamCutDescription, double>();
            // This clone and its original values are reused by DoShiftPNA and by both
            // MolecularWeightMatching calls.
            PrepareShifting(assay, out tableClone, out origProps, false);

            DoShiftPNA(assay, naptholenesAdjust, paraffinsAdjust, isoParaffinsAdjust, naphthenesAdjust, aromaticsAdjust,
                       oleAdjust, UOP375pnalist, tableClone, origProps);

            // Cleared before the PNA adjustment and the GC work that follows.
            assay.UseGCDataInRecut = false;
            if (UOP375pnalist != null && UOP375pnalist.Count() == 6)
                PopulatePNAWithAdjustment(assay, UOP375pnalist);

            MolecularWeightMatching(assay, byWt, tableClone, origProps);

            AfamCalculateNaphthaGCcomponents PropsNaphthaComp = new AfamCalculateNaphthaGCcomponents(assay, _unitTable, _compTable, this);
            // Becomes true on any non-empty, non-FEMPTY component value; the break leaves only the
            // inner loop, but the flag stays true.
            bool inputFound = false;
            foreach (var cut in assay.ComponentData.Cuts.Cuts)
            {
                foreach (var instance in assay.ComponentData.ValuesForCut(cut))
                {
                    if (instance.Value != null)
                    {
                        if (instance.Value.VType != AfamValueType.AFAM_VALUE_EMPTY && instance.Value.ValueSI != FEMPTY)
                        {
                            inputFound = true;
                            break;
                        }
                    }
                }
            }
            // Without component input, distillation data is computed in its true mode to build the
            // feed GC from the micro cuts.
            if (!inputFound)
            {
                // we compute the feed GC using micro cuts
                CalculateDistillationData(assay, true);
            }


            var properties = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            var molectWeight = GetAfamProps(assay.MicroCuts, "MolecularWeight");

            var densityFromOrigProps = GetBulkDensity(assay);

            List<double> boilTemps = new List<double>();
            List<double> cutyields = new List<double>();
            List<double> cutMWvalues = new List<double>();

            // Stores the result in the _pureIndex field; PureCutIndex also fills the three lists
            // declared just above.
            _pureIndex = PureCutIndex(assay, byWt, boilTemps, cutyields, cutMWvalues);

            // The first density and molecular-weight entries are re-read from the micro cuts after
            // PureCutIndex runs.
            properties[0] = GetAfamProps(assay.MicroCuts, "StdLiquidDensity")[0];
            molectWeight[0] = GetAfamProps(assay.MicroCuts, "MolecularWeight")[0];


            // now we need to do something based on assay.IsComponentConsistency that ensure
            // the component will be duplicated in micro cuts
            if (assay.AdvSetting.IsPureCompConsistency)
                if(! inputFound)
                DoShiftGCProps(assay, properties, molectWeight, cutyields, boilTemps, cutMWvalues, densityFromOrigProps, byWt);

            var propInstance = assay.MergedRawData.Properties.PropertyInstancesForProperty("StdLiquidDensity");

            if (!propInstance.Any()) return false;
            else
            {
                if (assay.MergedRawData.Cuts.Cuts.Count() > 30)
                {
                    if (!FitInputDensity(assay))
                    {
                        // Here every DoShiftDensity call is preceded by PrepareForDensityShift.
                        PrepareForDensityShift(assay, false);
                        DoShiftDensity(assay, byWt, byVol);
                    }
                }
                else
                {
                    if (assay.AdvSetting.ShiftingMethod == ShiftMethod.Aggressive)
                    {
                        PrepareForDensityShift(assay, false);
                        DoShiftDensity(assay, byWt, byVol);
                    }
                    else
                    {
                        IAfamPropertyInstance prop = propInstance.First();
                        // This light shift passes byWt as the basis.
                        IAfamPropertiesForCutsTable tableLightDens = PrepareShiftingLight(assay, prop, byWt);
                        if (tableLightDens == null || !DoShiftMatchInput(assay, prop, tableLightDens, byWt))
                        {
                            PrepareForDensityShift(assay, false);
                            DoShiftDensity(assay, byWt, byVol);
                        }
                    }
                }

                ShiftBulkDensity(assay);

                // Molecular weight is matched again after the density shift, reusing the clone
                // taken before it.
                MolecularWeightMatching(assay, byWt, tableClone, origProps);

                var shiftedDensity = GetAfamProps(assay.MicroCuts, "StdLiquidDensity").ToList();
                // Densities are re-applied with the last argument true, unlike the calls in
                // PopulateMicroCuts.
                PopulateMicroCutGivenDensity(assay, shiftedDensity, byWt, byVol, false, true);
                if (!whole)
                {
                    // Non-empty micro-cut RONClear values are set to FEMPTY, blanking what
                    // PopulateRON wrote; PopulateMicroCuts later calls the octane population
                    // again.
                    IAfamPropertyInstance tempPropInstance = assay.MicroCuts.Properties.PropertyInstancesForProperty("RONClear").First();
                    foreach (var cut in assay.MicroCuts.ValuesForProperty(tempPropInstance))
                    {
                        if (cut.Value.VType != AfamValueType.AFAM_VALUE_EMPTY)
                            cut.Value.ValueSI = FEMPTY;
                    }
                }

                // propertyRONMet holds the MONClear instance and propertyRONHom the DONClear
                // instance; both are blanked like RONClear.
                var propertyRONMet = assay.MicroCuts.Properties.PropertyInstancesForProperty("MONClear").First();
                var propertyRONHom = assay.MicroCuts.Properties.PropertyInstancesForProperty("DONClear").First();

                foreach (var cut in assay.MicroCuts.ValuesForProperty(propertyRONMet))
                {
                    if (cut.Value.VType != AfamValueType.AFAM_VALUE_EMPTY)
                        cut.Value.ValueSI = FEMPTY;
                }

                foreach (var cut in assay.MicroCuts.ValuesForProperty(propertyRONHom))
                {
                    if (cut.Value.VType != AfamValueType.AFAM_VALUE_EMPTY)
                        cut.Value.ValueSI = FEMPTY;
                }


                // Butane totals are set only when the GC was built from the micro cuts.
                if (!inputFound)
                    SetTotalButanes(assay.MicroCuts);

                return true;
            }
        }
        /// <summary>
        /// Applies the butane totalling to the volume, mass and mole composition instances, in that
        /// order.
        /// </summary>
        public void SetTotalButanes(IAfamPropertiesForCutsTable table)
        {
            SetTotalButanesByInstance(table, "VolumeComposition");
            SetTotalButanesByInstance(table, "MassComposition");
            SetTotalButanesByInstance(table, "MoleComposition");
        }
    }
}
