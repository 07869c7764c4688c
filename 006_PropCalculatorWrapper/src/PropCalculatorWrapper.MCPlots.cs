/*
 * Turns molecular-characterization data held on an assay into plot-ready series: per-segment
 * probabilities, class composition against carbon number, boiling temperature or density, PNA
 * class curves, a distillation curve and a carbon-number-by-DBE bubble grid. Most public methods
 * first rebuild a MolModelAssay through GetMolAssayAfterFineTune or pull cut distributions through
 * GetMolDataFromAssay. They then walk a fixed grid of carbon numbers or temperature slices and
 * turn each result into a Point or list entry. UnitConversionFactor scales percent-basis values to
 * the requested Y unit. A shared running-total pattern yields either differential or cumulative
 * curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using System.Windows;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    ////////////////////////////////////////////////////////////////////////////////////////////////////
    /// <summary>   Feedstock PC Property Calc Wrapper. </summary>
    ////////////////////////////////////////////////////////////////////////////////////////////////////

    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Reports whether a property name can be computed from molecular characterization; the
        /// match is exact and case-sensitive, so "cutyieldbywt" or a name with extra spaces returns
        /// false.
        /// </summary>
        public bool IsSupportMCProperty(string PropName)
        {
            // Every listed label falls through to a single return true; a null name matches no
            // case and lands in default, returning false.
            switch (PropName)
            {
                case "CutYieldByWt":
                case "CutYieldByVol":
                case "CutYieldByMol":
                case "CumulativeYieldByWt":
                case "CumulativeYieldByVol":
                case "StdLiquidDensity":
                case "MolecularWeight":
                case "KinematicViscosity":
                // These labels contain spaces and "@", so callers must pass the exact display
                // text.
                case "Distillation Mass @ X Pct":
                case "Distillation Vol @ X Pct":
                case "Distillation Mass @ Temp":
                case "Distillation Vol @ Temp":
                // Compositions
                case "MassComposition":
                case "VolumeComposition":
                case "MoleComposition":
                // Molecular
                case "CetaneNumber":
                case "TotalAcidNumber":
                case "TotalAcidNumberByVol":
                case "N+2A":
                case "BasicNitrogenByWt":
                case "NickelByWt":
                case "NitrogenByWt":
                case "SulfurByWt":
                case "VanadiumByWt":
                case "AromaticCarbon_Ca":
                case "NaphthenicCarbon_Cn":
                case "C13-NMR-AromaticCarbon_Ca":
                case "C13-NMR-NaphthenicCarbon_Cn":
                case "C13-NMR-ParaffinicCarbon_Ctp":
                case "C13-NMR-IsoparaffinicCarbon_Cip":
                case "C13-NMR-NparaffinicCarbon_Cnp":
                case "AromByVol":
                case "AromByWt":
                case "NaphthenesByVol":
                case "NaphthenesByWt":
                case "ParaffinsByVol":
                case "ParaffinsByWt":
                case "nParaffinsByVol":
                case "nParaffinsByWt":
                case "isoParaffinsByVol":
                case "isoParaffinsByWt":
                case "OlefinsByVol":
                case "OlefinsByWt":
                case "NaphthalenesByVol":
                case "NaphthalenesByWt":
                case "CarbonByWt":
                case "HydrogenByWt":
                case "CtoHRatioByWt":
                case "ThiophenesByVol":
                case "ThiophenesByWt":

                case "MonoAromByVol":
                case "MonoAromByWt":
                case "DiAromByVol":
                case "DiAromByWt":
                case "TriAromByVol":
                case "TriAromByWt":
                case "PolyAromByVol":
                case "PolyAromByWt":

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

                case "BureauMinesCorrelationIndex":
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
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the probability curve of one cut's segment, keyed by position offset from the
        /// segment's lRange. Returns null when the assay has no molecular characterization or when
        /// inseg is not below the number of cuts.
        /// </summary>
        public Dictionary<int, double> PlotSegmentProbability(IAfamAssay assay, int inseg)
        {
            bool bHasMC = false;
            bHasMC = assay.MolecularCharacterization;
            if (!bHasMC)
            {
                return null;
            }
            else
            {

                bool[] hasFit;
                double[] mwFit;
                bool bHasMwPhase, bHasMwDist;
                this.GetMolFitFromAssay(assay, out bHasMwPhase, out bHasMwDist, out hasFit, out mwFit);
                MolModelDist[] mCCutsIn;
                double[] mwTarPhase;
                double[] mwTarDist;
                this.GetMolDataFromAssay(assay, out mCCutsIn, out mwTarPhase, out mwTarDist);

                if (inseg < mCCutsIn.Count())
                {

                    // The segment's probabilities are computed first and then read back from its
                    // prob array.
                    mCCutsIn[inseg].ComputeMCSegmentProb();
                    Dictionary<Int32, double> result = new Dictionary<Int32, double>();
                    for (int i = 0; i < mCCutsIn[inseg].prob.Count(); i++)
                    {
                        // Keys are shifted by lRange: with lRange 6 and three probabilities, keys
                        // are 6, 7 and 8.
                        Int32 keyi = mCCutsIn[inseg].lRange + i;
                        result.Add(keyi, mCCutsIn[inseg].prob[i]);
                    }

                    return result;
                }
                else return null;

            }
        }

        /// <summary>
        /// Builds a curve of one molecular class's composition against carbon number, centroid
        /// boiling temperature or standard liquid density. Returns an empty list when the class
        /// name is not in ClassWeightParamName, when the X-axis property is null, or when it is
        /// none of those three.
        /// </summary>
        public List<Point> MCPlotMoleculeClass(
          IAfamAssay assay,
          string MolClassName,
          IAfamPropertyInstance XaxisPropIns,
          string YaxisType,
          string YaxisUnit,
          bool IsDifferential,
          bool IsWholeCrude,
          bool IsCompositionInAssay)
        {
            double unitconv = this.UnitConversionFactor(YaxisUnit);
            List<System.Windows.Point> points = new List<Point>();
            double xVal = 0;
            double yVal = 0;

            var yValType = YaxisType;
            var xPropUnitValue = XaxisPropIns.UnitValue;

            // The loop has no break, so if a name appeared twice the last index would be used; -1
            // means not found.
            int iClassIndex = -1;
            for (int i = 0; i < ClassWeightParamName.Count(); i++)
                if (ClassWeightParamName[i] == MolClassName) iClassIndex = i;
            if (iClassIndex < 0) return points;

            MolModelDist[] mCCutsIn;
            double[] mwTarPhase;
            double[] mwTarDist;
            this.GetMolDataFromAssay(assay, out mCCutsIn, out mwTarPhase, out mwTarDist);

            string profileName = assay.Description.ProfileName;

            string MCCustomLibVersion = "V12.0.0.CustomLib";

            MolModelProf molProf;
            // Assays tagged with the custom-library version string use the four-argument
            // MolModelProf constructor; any other version string is passed on to the five-argument
            // one.
            if (assay.MolChar.MCAssayVersion == MCCustomLibVersion)
            {
                // Need to pass all 3 mass, vol & mol bases for C7+ cuts version Customized Library because cuts classification is data driven
                molProf = new MolModelProf(profileName, mCCutsIn, mwTarPhase, mwTarDist); // Assume always has 3 bases mass, vol, mol
            }
            else
            {
                molProf = new MolModelProf(profileName, mCCutsIn, mwTarPhase, mwTarDist, assay.MolChar.MCAssayVersion);// Only has massfrac for older version, vol & moles will be calculated
            }

            // molAssay stays null unless the composition comes from the assay and the whole crude
            // is plotted; each later branch tests for null and otherwise uses molProf.
            MolModelAssay molAssay = null;
            if (IsCompositionInAssay)
            {
                if (IsWholeCrude)
                    molAssay = this.GetMolAssayAfterFineTune(assay);
            }
            else
            {
                // When composition is not taken from the assay and the whole crude is plotted, the
                // Y scale is multiplied by this class's mwTarPhase entry; with unit "%" and an
                // entry of 0.3 the factor becomes 0.3.
                if (IsWholeCrude)
                    unitconv *= mwTarPhase[iClassIndex];
            }

            double total = 0;
            // Carbon numbers 0 to 99 are scanned as the X axis, one possible point each.
            if (XaxisPropIns.Property != null && XaxisPropIns.Property.Name == "CarbonNumber")
            {
                for (int i = 0; i < 100; i++)
                {
                    double classWeight = 0;
                    // The & operator evaluates all three operands; only when all are true is the
                    // fine-tuned assay used instead of molProf.
                    if (IsCompositionInAssay & IsWholeCrude & molAssay != null)
                        molAssay.ComputeClassCompositionByCN(iClassIndex, yValType, i, out classWeight);
                    else
                        molProf.ComputeClassCompositionByCN(iClassIndex, yValType, i, out classWeight);

                    xVal = i;
                    yVal = classWeight;
                    // Weights of 0.001 or less are dropped before the total is updated, so they
                    // neither produce a point nor raise the cumulative curve.
                    if (classWeight <= 0.001)
                        continue;
                    System.Windows.Point a = new System.Windows.Point();
                    a.X = xVal;
                    // Example: weights 2 and 3 with unitconv 1 give Y values 2 and 3 when
                    // differential, or 2 and 5 when cumulative.
                    total += yVal * unitconv;
                    if (IsDifferential)
                        a.Y = yVal * unitconv;
                    else
                        a.Y = total;
                    points.Add(a);
                }

            }
            else if (XaxisPropIns.Property != null && (XaxisPropIns.Property.Name == "CentroidBoilTemp" || XaxisPropIns.Property.Name == "StdLiquidDensity"))
            {
                // SortedList keeps keys ascending, so points come out in increasing temperature or
                // density and the running total accumulates in that order.
                SortedList<double, double> totalCmp = new SortedList<double, double>();
                if (XaxisPropIns.Property.Name == "CentroidBoilTemp")
                {
                    if (IsCompositionInAssay & IsWholeCrude & molAssay != null)
                        totalCmp = molAssay.ComputeClassCompositionByCBP(iClassIndex, yValType);
                    else totalCmp = molProf.ComputeClassCompositionByCBP(iClassIndex, yValType);
                }
                else
                {
                    if (IsCompositionInAssay & IsWholeCrude & molAssay != null)
                        totalCmp = molAssay.ComputeClassCompositionByDen(iClassIndex, yValType);
                    else totalCmp = molProf.ComputeClassCompositionByDen(iClassIndex, yValType);
                }

                total = 0;
                for (int i = 0; i < totalCmp.Count(); i++)
                {
                    IAfamPropertyValue a1 = XaxisPropIns.CreatePropertyValue();

                    if (XaxisPropIns.Property.Name == "CentroidBoilTemp")
                        a1.ValueSI = totalCmp.ElementAt(i).Key - 273.15;
                    else
                        a1.ValueSI = totalCmp.ElementAt(i).Key;

                    // Without a unit on the axis instance the raw ValueSI is plotted.
                    if (xPropUnitValue != null)
                        xVal = a1.GetValueInUnits(xPropUnitValue);
                    else
                        xVal = a1.ValueSI;

                    yVal = totalCmp.ElementAt(i).Value;

                    System.Windows.Point a = new System.Windows.Point();
                    a.X = xVal;
                    total += yVal * unitconv;
                    if (IsDifferential)
                        a.Y = yVal * unitconv;
                    else
                        a.Y = total;
                    points.Add(a);
                }

            }

            return points;

        }


        /// <summary>
        /// Splits the span from the first to the last entry of MolModelSignal.Tbk into 1000 equal
        /// slices and returns one point per slice of a class's composition. X is either the slice's
        /// average density or its midpoint temperature; molProf must already be built, and each
        /// slice calls ComputeClassCompositionByDen with its bounds.
        /// </summary>
        private List<Point> MoleculeClassCompositionByCBPorDen(Int32 MolClassIndex,
                                string basis,
                                IAfamPropertyInstance XaxisPropIns,
                                string YaxisType,
                                string YaxisUnit,
                                bool IsDifferential,
                                MolModelProf molProf)
        {
            double xVal = 0;
            double yVal = 0;
            double unitconv = this.UnitConversionFactor(YaxisUnit);
            var xPropUnitValue = XaxisPropIns.UnitValue;
            double total = 0;
            List<System.Windows.Point> points = new List<Point>();

            double[] flexiTbk = MolModelSignal.Tbk();
            double Tmin = flexiTbk[0];
            double Tmax = flexiTbk[flexiTbk.Count() - 1];
            // With Tbk running from 300 to 1300, dh is 1 and the slices are 300-301, 301-302 and
            // so on.
            double dh = (Tmax - Tmin) / 1000.0;
            for (int i = 0; i < 1000; i++)
            {
                double temperatureMinInK = Tmin;
                double temperatureMaxInK = temperatureMinInK + dh;
                double avgDensity = -1.0;
                double averageTemperature = 0;
                double massFrac = 0.0;
                molProf.ComputeClassCompositionByDen(MolClassIndex, basis, temperatureMinInK, temperatureMaxInK, out avgDensity, out massFrac);

                // averageTemperature stays 0 unless the axis is CentroidBoilTemp; it is read only
                // in the non-density branch.
                if (XaxisPropIns.Property.Name == "CentroidBoilTemp")
                    averageTemperature = (temperatureMaxInK + temperatureMinInK) / 2.0;

                double percent = massFrac;

                IAfamPropertyValue a1 = XaxisPropIns.CreatePropertyValue();
                if (XaxisPropIns.Property.Name == "StdLiquidDensity")
                    a1.ValueSI = avgDensity;
                else
                    a1.ValueSI = averageTemperature - 273.15;

                if (xPropUnitValue != null)
                    xVal = a1.GetValueInUnits(xPropUnitValue);
                else
                    xVal = a1.ValueSI;

                yVal = percent;
                // Tmin advances here so the next slice starts where this one ended, even when the
                // point is skipped below.
                Tmin = temperatureMaxInK;
                System.Windows.Point a = new System.Windows.Point();
                a.X = xVal;
                total += yVal * unitconv;
                if (IsDifferential)
                    a.Y = yVal * unitconv;
                else
                    a.Y = total;
                // The test comes after the total is updated, so tiny slices still count toward a
                // cumulative curve but are not plotted; for a cumulative curve this mainly drops
                // leading near-zero points.
                if (a.Y <= 1.0e-12)
                    continue;
                points.Add(a);

            }
            return points;
        }


        /// <summary>
        /// Builds one curve per PNA class, either three total classes or eight subclasses, keyed by
        /// display name. X is centroid boiling temperature over 100 equal slices from the assay's
        /// initial to final boiling point, or carbon number 1 to 79; any other axis property leaves
        /// every list empty.
        /// </summary>
        public Dictionary<string, List<Point>> MCPlotPNA(
                IAfamAssay assay,
                IAfamPropertyInstance XaxisPropIns,
                string YaxisType, // YaxisType = mass, ValFrac or molfrac
                string YaxisUnit,
                bool IsTotalClass)
        {

            // The molecular assay is rebuilt, and possibly fine-tuned, on every call.
            MolModelAssay molAssay = this.GetMolAssayAfterFineTune(assay);
            string[] totalPNAClass = MolModelSignal.TotalPNAType(); // Total P, N and A class
            string[] subPNAClass = MolModelSignal.SubPNAType(); // subclass 

            Dictionary<string, string> totalPNAClassDict = new Dictionary<string, string>();
            string[] totalPNAStr = new string[] { "Paraffins", "Naphthenes", "Aromatics" };
            // Display names are paired with class codes by position, so TotalPNAType must return
            // at least three entries and SubPNAType at least eight, in the same order as these
            // labels.
            for (int i = 0; i < totalPNAStr.Count(); i++)
                totalPNAClassDict.Add(totalPNAStr[i], totalPNAClass[i]);

            Dictionary<string, string> subPNAClassDict = new Dictionary<string, string>();
            string[] subPNA = new string[] { "Normal-Paraffins", "Iso-Paraffins", "Mono-Naphthenes", "Poly-Naphthenes", "Mono-Aromatics", "Dinuclear-Aromatics", "Trinuclear-Aromatics", "Other-Polynuclear-Aromatics" };
            for (int i = 0; i < subPNA.Count(); i++)
                subPNAClassDict.Add(subPNA[i], subPNAClass[i]);

            double unitconv = this.UnitConversionFactor(YaxisUnit);
            var yValType = YaxisType;
            var xPropUnitValue = XaxisPropIns.UnitValue;
            Dictionary<string, List<Point>> points = new Dictionary<string, List<Point>>();
            double temperatureMin = assay.InitialBoilingPoint.ValueSI;
            double temperatureMax = assay.FinalBoilingPoint.ValueSI;

            int numberOfPts = 100;
            // Example: IBP 300 and FBP 800 in SI give dh 5, so slices run 300-305 up to 795-800.
            double dh = (temperatureMax - temperatureMin) / numberOfPts;

            Dictionary<string, string> classDict = new Dictionary<string, string>();

            if (IsTotalClass)
                classDict = totalPNAClassDict;
            else
                classDict = subPNAClassDict;

            double tMin = temperatureMin;
            double tMax = temperatureMax;
            // pointsC[j] collects the j-th entry of every weightPct array and is later stored
            // under the j-th enumerated key of classDict.
            List<System.Windows.Point>[] pointsC = new List<Point>[classDict.Count()];
            for (int i = 0; i < classDict.Count(); i++)
            {
                pointsC[i] = new List<Point>();
            }


            if (XaxisPropIns.Property.Name == "CentroidBoilTemp" )
            {
                for (int i = 0; i < numberOfPts; i++)
                {
                    tMax = tMin + dh;

                    double totalWt = -1.0;
                    double[] weightPct = new double[classDict.Count()];
                    // The compute methods fill weightPct by ref, one value per class in classDict
                    // order.
                    if (IsTotalClass)
                        molAssay.ComputeTotalPNAPercents(tMin, tMax, yValType, ref weightPct);
                    else
                        molAssay.ComputeSubPNAPercents(tMin, tMax, yValType, ref weightPct);

                    IAfamPropertyValue a1 = XaxisPropIns.CreatePropertyValue();
                    // The slice midpoint, e.g. 302.5 for 300-305, is stored as ValueSI unchanged.
                    a1.ValueSI = (tMin + tMax) / 2.0;

                    double xVal = 0;
                    if (xPropUnitValue != null)
                        xVal = a1.GetValueInUnits(xPropUnitValue);
                    else
                        xVal = a1.ValueSI;

                    for (int j = 0; j < classDict.Count(); j++)
                    {
                        Point a = new Point();
                        a.X = xVal;
                        a.Y = weightPct[j] * unitconv;
                        pointsC[j].Add(a);
                    }
                    tMin = tMax;
                }
            }
            else if ( XaxisPropIns.Property.Name == "CarbonNumber")
            {
                // Carbon numbers 1 through 79 each produce one point per class.
                for (int i = 1; i < 80; i++)
                {
                    tMax = tMin + dh;

                    double[] weightPct = new double[classDict.Count()];
                    if (IsTotalClass)
                        molAssay.ComputeTotalPNAPercentsByCN(i, yValType, ref weightPct);
                    else
                        molAssay.ComputeSubPNAPercentsByCN(i, yValType, ref weightPct);

                    for (int j = 0; j < classDict.Count(); j++)
                    {
                        Point a = new Point();
                        a.X = i;
                        a.Y = weightPct[j] * unitconv;
                        pointsC[j].Add(a);
                    }
                    tMin = tMax;
                }
            }

            // Keys come from classDict enumeration, and each receives the list filled at the same
            // index.
            for (int i = 0; i < classDict.Count(); i++)
            {
                points.Add(classDict.ElementAt(i).Key, pointsC[i]);
            }
            return points;
        }

        /// <summary>
        /// Builds a MolModelAssay from the assay's description fields and mass fractions, then
        /// fine-tunes it against GC data when allowed. Interval assays, assays without MCFineTune,
        /// assays that already carry AdjTb, and assays lacking a molecular-weight distribution fit
        /// are returned unfitted.
        /// </summary>
        private MolModelAssay GetMolAssayAfterFineTune(IAfamAssay assay)
        {

            IAfamAssayDescription description = assay.Description;
            MolModelAssay molAssay = new MolModelAssay(
                assay,
                this,
                description.Region,
                description.Country,
                description.Well,
                assay.Name,
                assay.MolChar.MassFrac);

            if (assay.AssayType == AfamAssayType.Interval) // Never fine tune for synthetic crude cause PCA produced inconsistent results
                return molAssay;

            bool useSloppyFlagsDuringFitting = true;
            // Fine-tuning runs only when requested and AdjTb is still null.
            if (assay.MCFineTune && assay.MolChar.AdjTb == null)
            {
                bool[] hasFit;
                double[] mwFit;
                bool bHasMwPhase, bHasMwDist;
                this.GetMolFitFromAssay(assay, out bHasMwPhase, out bHasMwDist, out hasFit, out mwFit);
                // A fit needs the distribution flag from GetMolFitFromAssay; without it the
                // unfitted model is returned.
                if (!bHasMwDist)
                    return molAssay;

                List<CutFitData> cutFitData = this.GetCutFitDataFromAssay(assay, hasFit);
                AssayFitData assayFit = new AssayFitData(molAssay, cutFitData, mwFit, assay);
                // FineTuneWithGC receives molAssay itself, and that same instance is returned
                // below.
                assayFit.FineTuneWithGC(molAssay, this, assay, useSloppyFlagsDuringFitting);
            }
            return molAssay;
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>   Unit conversion factor. </summary>
        ///
        /// <param name="unit"> The unit. </param>
        ////////////////////////////////////////////////////////////////////////////////////////////////////

        public double UnitConversionFactor(string unit)
        {
            // Values are treated as percentages and scaled to the requested unit: 2.5 % becomes
            // 0.025 for "fract.", 25000 for "ppm" or "mg/kg", 25 for "g/kg" and 2.5e7 for "ppb".
            // Any other unit, including null, keeps factor 1.0.
            double unitconv = 1.0;
            switch (unit)
            {
                case "%":
                    unitconv = 1.0;
                    break;
                case "fract.":
                    unitconv = 1.0 / 100.0;
                    break;
                case "ppm":
                    unitconv = 100.0 * 100.0;
                    break;
                case "ppb":
                    unitconv = 100.0 * 100.0 * 1000.0;
                    break;
                case "g/kg":
                    unitconv = 100.0 / 10.0;
                    break;
                case "mg/kg":
                    unitconv = 100.0 * 100.0;
                    break;
                default:
                    break;
            }
            return unitconv;
        }
        /// <summary>
        /// Fills a distillation curve, cumulative yield in percent against temperature in degrees
        /// Celsius, from the fine-tuned molecular model. Both lists are always created, so callers
        /// get empty lists when the assay lacks molecular characterization or the cut is not the
        /// whole crude.
        /// </summary>
        public void MCPlotDistillation(IAfamAssay assay, IAfamCutDescription cut, string bymass, out List<double> Perc, out List<double> TempInC)
        {

            Perc = new List<double>();
            TempInC = new List<double>();
            if (!assay.MolecularCharacterization) return;
            MolModelAssay molAssay = this.GetMolAssayAfterFineTune(assay);

            double[] massFrac = molAssay.MassFrac();
            // Only the exact string "Vol" selects volume fractions; any other value keeps mass
            // fractions.
            if (bymass == "Vol")
                massFrac = molAssay.VolFrac();


            double[] mCMolTbInK = molAssay.GetTbK();



            if (this.IsWholeCrude(cut))
            {
                // crude assay


                double minTemperature = 10000.0;

                // The first molecule with a positive fraction sets the start temperature: its Tb,
                // capped at 10000, minus 273.15.
                for (int i = 0; i < massFrac.Count(); i++)
                {
                    if (massFrac[i] > 0)
                    {
                        minTemperature = Math.Min(minTemperature, mCMolTbInK[i]);
                        minTemperature -= 273.15;
                        break;
                    }
                }

                double maxTemperature = 0.0;

                // Scanning from the end, the last molecule with a positive fraction sets the end
                // temperature the same way.
                for (int i = massFrac.Count() - 1; i >= 0; i--)
                {
                    if (massFrac[i] > 0)
                    {
                        maxTemperature = Math.Max(maxTemperature, mCMolTbInK[i]);
                        maxTemperature -= 273.15;
                        break;
                    }
                }
                double dt = maxTemperature - minTemperature;
                int numpointType1 = 1;
                // Convert.ToInt32 rounds dt to the nearest integer, giving about one point per
                // degree: dt 450.6 gives 451 steps of 450.6/451 each, with k running 0 through
                // 451.
                numpointType1 = Convert.ToInt32(dt);
                double numberOfPoints = Convert.ToDouble(numpointType1);
                for (Int32 k = 0; k <= numpointType1; k++)
                {
                    SloppyInfo sInfo;
                    double denBlend = 0;
                    double percent = 0;
                    double temp = minTemperature + (dt) / numberOfPoints * Convert.ToDouble(k);
                    // Each step asks the model for sloppy-cut factors between the start
                    // temperature and temp; c1 and c2 bound the molecule indices those factors
                    // cover.
                    molAssay.SetExtendedSloppyMCTemperatureRange(minTemperature, temp, out sInfo);
                    for (int i = sInfo.c1; i <= sInfo.c2; i++)
                    {
                        // denBlend is overwritten each pass; percent holds the running sum of
                        // factor times fraction over the range.
                        denBlend = sInfo.sFactor[i] * massFrac[i];
                        percent += denBlend;
                    }

                    // Once the yield reaches MCFBPYIELD the loop stops and that point is not
                    // added, so the curve ends just below the limit.
                    if (percent >= this.MCFBPYIELD)  // limit the yield result
                        break;

                    // Stored as percent, e.g. 0.42 becomes 42.
                    Perc.Add(percent * 100.0);
                    TempInC.Add(temp);
                }
            }
        }
        /// <summary>
        /// Produces a carbon-number by DBE grid of integer bubble sizes for the selected molecule
        /// classes within an IBP to FBP cut given in degrees Celsius. Returns null when the assay's
        /// mass fractions are missing or their count differs from the expected pure-component count
        /// for its version.
        /// </summary>
        public Int32[][] RetrieveMCCalcMassFracForBubblePlot(IAfamAssay assay, List<string> UIPlotClassName, string baseType, double IBPinC, double FBPinC, int maxPointPeak, double classExpWtFracMax)
        {
            MolModelAssay molAssay = assay.MolChar != null && assay.MolChar.MassFrac != null ? this.GetMolAssayAfterFineTune(assay) : null;

            int[] numCarbon = MolModelSignal.NumCarbon(); 
            // Rows cover carbon numbers 0 through the largest value in NumCarbon; each row has 50
            // DBE columns.
            int cnCount = MolModelSignal.NumCarbon().Max()+1;
            int[][] classPlotArray = new Int32[cnCount][];
            double[][] yieldwt = new double[cnCount][];
            for (int i = 0; i < cnCount; i++)
                yieldwt[i] = new double[50];
            classPlotArray = new Int32[cnCount][];
            for (int i = 0; i < cnCount; i++)
                classPlotArray[i] = new Int32[50];

            int numberPureComposition;
            // A missing MolChar, an empty version string or missing mass fractions fall back to
            // the default pure-component count.
            if (assay.MolChar == null || assay.MolChar.MCAssayVersion == "" || assay.MolChar.MassFrac == null)
                numberPureComposition = MolModelSignal.NumberPure();
            else
                numberPureComposition = MolModelSignal.NumberPure(assay.MolChar.MCAssayVersion, assay.MolChar.MassFrac.Count());

            int[] numberOfCarbon = MolModelSignal.NumCarbon(); 
            int[] molType = MolModelSignal.MolType();                  //  01 P, 2 N, 3 Ar, 4 PNA, 5 Thiphene, 6 Benzo-thiophene
            int[] dbe = MolModelSignal.MoleculeDBE();
            double[] molWeight = MolModelSignal.MW();
            string[] className = MolModelSignal.ClassType();
            double[] massFrac = assay.MolChar != null ? assay.MolChar.MassFrac : null;

            if (massFrac == null || massFrac.Count() != numberPureComposition)
            {
                return null;
            }
            else
            {
                List<int> cIndex = new List<int>();
                double[] mCMolTbInK = new double[MolModelSignal.Tbk().Count()];

                for (int i = 0; i < MolModelSignal.Tbk().Count(); i++)
                    mCMolTbInK[i] = MolModelSignal.Tbk()[i];       // Get default Tb
                // Adjusted Tb replaces the defaults only when its length matches and fine-tuning
                // is on.
                if (assay.MolChar.AdjTb != null && assay.MolChar.AdjTb.Count() == mCMolTbInK.Count() && assay.MCFineTune)
                    for (int i = 0; i < MolModelSignal.Tbk().Count(); i++)
                        mCMolTbInK[i] = assay.MolChar.AdjTb[i];  // Get adjTb


                // cIndex holds, for each requested UI name, the index of its first match in
                // ClassType, without duplicates; names with no match are ignored.
                for (int i = 0; i < UIPlotClassName.Count(); i++)
                {
                    for (int j = 0; j < className.Count(); j++)
                    {
                        if (UIPlotClassName[i] == className[j])
                        {
                            if (!cIndex.Contains(j))
                                cIndex.Add(j);
                            break;
                        }
                    }

                }
                SloppyInfo sInfo;
                // SloppyInfo supplies per-molecule factors sFactor and the index range c1 to c2
                // for the cut.
                molAssay.SetExtendedSloppyMCTemperatureRange(IBPinC, FBPinC, out sInfo);

                double denBlendTested = 0;
                double fractTemp = 0;
                double maxYield = 0;
                for (int i = sInfo.c1; i <= sInfo.c2; i++)
                {
                    // Every molecule in range adds to denBlendTested before the class filter;
                    // dividing by molecular weight puts all sums on a mole basis.
                    denBlendTested += sInfo.sFactor[i] * massFrac[i] / molWeight[i];
                    // A molecule is kept only when its molType value equals one of the class
                    // indices in cIndex.
                    if (cIndex.Contains(molType[i]) == false)
                        continue;

                    // DBE values of 50 or more have no column in the grid and are skipped.
                    if (dbe[i] >= 50) continue;
                    yieldwt[numberOfCarbon[i]][dbe[i]] += sInfo.sFactor[i] * massFrac[i] / molWeight[i];
                    fractTemp += sInfo.sFactor[i] * massFrac[i] / molWeight[i];
                    if (yieldwt[numberOfCarbon[i]][dbe[i]] > maxYield)
                        maxYield = yieldwt[numberOfCarbon[i]][dbe[i]];
                }
                // Segregation of molecular weight for an extended interval is based on mole fraction
                if (denBlendTested > 0.0 && fractTemp > 0.0) fractTemp = fractTemp / denBlendTested;
                // When both sums were positive, fractTemp is now the selected classes' share of
                // moles in the cut; a positive classExpWtFracMax rescales the peak by
                // classExpWtFracMax / fractTemp, so 0.2 / 0.5 shrinks maxYield to 0.4 of its value
                // and enlarges every bubble.
                if (classExpWtFracMax > 0.0) maxYield = maxYield * (classExpWtFracMax / fractTemp);
                // When maxYield is not positive the grid is returned as all zeros.
                if (maxYield > 0.0)
                {
                    for (int i = 0; i < yieldwt.Count(); i++)
                    {
                        for (int j = 0; j < yieldwt[i].Count(); j++)
                        {
                            // Each cell is scaled so a cell equal to maxYield becomes
                            // maxPointPeak: with maxPointPeak 20, a cell of 0.004 and maxYield
                            // 0.008 give 10; Convert.ToInt16 rounds to nearest, with halves going
                            // to even.
                            classPlotArray[i][j] = Convert.ToInt16(maxPointPeak * yieldwt[i][j] / maxYield);
                        }
                    }

                }

                return classPlotArray;
            }


        }
    }
}
