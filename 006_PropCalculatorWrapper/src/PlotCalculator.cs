/*
 * Builds the curve of one assay property against temperature for a single cut, computing
 * everything in the constructor and exposing the result through NumberOfPoints, LowerTemperature,
 * UpperTemperature, the indexer and Values. The constructor picks one calculation path from four
 * things: the property class, its method, the assay's molecular-characterization flag and whether
 * the property is stored in the micro-cut table. Several paths fall back to another when they find
 * too few data points. Most paths gather (temperature, value) pairs from micro cuts, merged raw
 * cuts or re-cut calculations made through PropCalculatorWrapper, and drop entries equal to
 * FEMPTY. They optionally transform the values, resample them through a native spline or blend
 * routine on an evenly spaced grid, transform back and wrap each sample in a PlotPoint. Results
 * land in the shared fields _points, _numberOfPoints, _lowerTemperature and _upperTemperature,
 * which only the construction path writes.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static System.Linq.Enumerable;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// Read-only once built: every public member only returns fields filled during construction, so
    /// a different assay, cut or property needs a new instance.
    /// </summary>
    internal class PlotCalculator : IAfamPlot
    {
        /// <summary>
        /// Every re-cut, property calculation, spline, linear blend and viscosity conversion in
        /// this class goes through this wrapper.
        /// </summary>
        protected PropCalculatorWrapper _wrapper;
        /// <summary>
        /// Its MolecularCharacterization flag, AssayType, boiling points, IBP/FBP options and
        /// AdvSetting select the path and shape the grid.
        /// </summary>
        protected IAfamAssay _assay;
        /// <summary>
        /// Copied from the assay once in the constructor; it is indexed as [cutIndex,
        /// propertyIndex] and supplies both cut bounds and stored property values.
        /// </summary>
        protected IAfamPropertiesForCutsTable _microCuts;
        /// <summary>
        /// The cut whose range bounds the plot. In most paths a bound below -12344.9 or above
        /// 12344.9 is replaced by the assay's initial or final boiling point when that holds a
        /// value.
        /// </summary>
        protected IAfamCutDescription _cut;
        /// <summary>
        /// Its property class, name, method and unit dimension decide the path, the value
        /// transforms and which axis receives the computed values.
        /// </summary>
        private IAfamPropertyInstance _property;
        /// <summary>
        /// Size of the resampling grid for the paths without molecular characterization;
        /// DistillationPlotTBP also derives its percent grid from it.
        /// </summary>
        private const int defaultNumberOfPoints = 160;
        private const double defaultPoints = 160;
        /// <summary>
        /// Created fresh by each path from a Temperature property instance. The non-cumulative
        /// CutYield paths never assign them, so on those paths they stay null.
        /// </summary>
        private IAfamPropertyValue _lowerTemperature = null;
        private IAfamPropertyValue _upperTemperature = null;
        /// <summary>
        /// Left null when a path returns before building points, for example on an inverted range
        /// or when no computed value exists.
        /// </summary>
        private PlotPoint[] _points = null;
        /// <summary>
        /// Grid size for the molecular-characterization spline paths.
        /// </summary>
        private const int defaultNumberOfPointsMC = 100;
        /// <summary>
        /// Stays 0 when a path returns early; otherwise the path that ran sets it to the length of
        /// _points.
        /// </summary>
        private int _numberOfPoints;
        /// <summary>
        /// Marker for missing data; most paths compare against it to drop entries before fitting
        /// and after resampling.
        /// </summary>
        private const double FEMPTY = -32767.0;


        /// <summary>
        /// Runs the whole calculation immediately. For distillation properties, DistillationPlotTBP
        /// is used only for a TBP method on a whole-crude cut without molecular characterization;
        /// otherwise the molecular-characterization flag chooses DistillationPlotMC over
        /// DistillationPlot.
        /// </summary>
        public PlotCalculator(PropCalculatorWrapper pcw, IAfamAssay assay, IAfamCutDescription cut, IAfamPropertyInstance property)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            this._wrapper = pcw;
            this._assay = assay;
            this._cut = cut;
            this._property = property;

            // Reset before dispatch so that a path returning early leaves a count of 0.
            this._numberOfPoints = 0;
            // Read before dispatch because every non-distillation path uses this table, including
            // the property lookup just below.
            _microCuts = _assay.MicroCuts;
            if (this._property.Property.PropertyClass == AfamPropertyClass.Distillation)
            {
                if (this._property.Method != null && this._property.Method == "TBP" && this._wrapper.IsWholeCrude(cut) && !this._assay.MolecularCharacterization)
                    DistillationPlotTBP();
                else
                {
                    if (_assay.MolecularCharacterization)
                        DistillationPlotMC();
                    else
                        DistillationPlot();
                }
            }
            else
            {
                // Column of the requested property in the micro-cut table, or -1 when it is not
                // stored there.
                var propertyIndex = this._microCuts.Properties.IndexOf(_property);
                // Names containing CutYield are checked first, so such a property takes the
                // non-cumulative path even when the table stores it.
                if (_property.Property.Name.Contains("CutYield"))
                    CalculateNonCumulativePlot();
                else if (propertyIndex > -1)
                {
                    // A stored column is used directly; for non-micro assays the merged raw cuts
                    // are preferred over the micro cuts.
                    this.CalculatePlotWithInputCuts(propertyIndex);
                }
                else
                    this.CalculatePlot();
            }
            stopWatch.Stop();
        }

        public int NumberOfPoints
        {
            get { return this._numberOfPoints; }
        }

        public IAfamPropertyValue LowerTemperature
        {
            get { return this._lowerTemperature; }
        }

        public IAfamPropertyValue UpperTemperature
        {
            get { return this._upperTemperature; }
        }

        /// <summary>
        /// Reads straight from _points; valid indices run from 0 to NumberOfPoints - 1.
        /// </summary>
        public IAfamGuidePoint this[int i]
        {
            get { return this._points[i]; }
        }

        /// <summary>
        /// Same array the indexer reads, exposed as a sequence.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IAfamGuidePoint> Values
        {
            get { return this._points.AsEnumerable(); }
        }

        /// <summary>
        /// Plots a stored micro-cut column at the midpoints of the table's own cuts.
        /// Molecular-characterization assays are diverted to CalculatePlotMCWithInputCuts after
        /// PlotnCut is set to 0 and PlotUseSpline to false on the assay's AdvSetting.
        /// </summary>
        private unsafe void CalculatePlot(int idxProperty)
        {
            bool isMC = false;
            isMC = _assay.MolecularCharacterization;
            if (isMC)
            {
                _assay.AdvSetting.PlotnCut = 0;
                _assay.AdvSetting.PlotUseSpline = false;
                this.CalculatePlotMCWithInputCuts(idxProperty);
                return;
            }
            // Temperature property instance from which both bound values are created; it is also
            // handed to every PlotPoint built here.
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            this._lowerTemperature = plotPropertyInstance.CreatePropertyValue();
            this._upperTemperature = plotPropertyInstance.CreatePropertyValue();

            // A cut lower bound below -12344.9 is replaced by the initial boiling point only when
            // that boiling point holds a value; otherwise the raw bound is kept.
            double lowerTemperature = this._cut.LowerTemperature.ValueSI;
            if (lowerTemperature < -12344.9 && this._assay.InitialBoilingPoint.VType == AfamValueType.Value)
                lowerTemperature = this._assay.InitialBoilingPoint.ValueSI;

            double upperTemperature = this._cut.UpperTemperature.ValueSI;
            // An inverted range returns with no points. The check runs before the final boiling
            // point substitution below.
            if (upperTemperature < lowerTemperature)
                return;

            if (upperTemperature > 12344.9 && this._assay.FinalBoilingPoint.VType == AfamValueType.Value)
                upperTemperature=this._assay.FinalBoilingPoint.ValueSI;

            // Both indexes start at -1, meaning not found. A single pass scans forward for the
            // lower end and backward for the upper end at the same time, and stops once both are
            // set.
            int lowerIndex = -1;
            int upperIndex = -1;
            IAfamCutSet cuts = this._microCuts.Cuts;
            int countCuts = (int)cuts.Length;
            for (int i = 0; i < countCuts; i++)
            {
                IAfamCutDescription cutI = cuts[i];
                if (lowerIndex == -1)
                {                    
                    var value = this._microCuts[i, idxProperty];
                    // Records the cut before the first cut that starts at or above the requested
                    // lower temperature and holds a non-empty value, so the plot reaches one cut
                    // below the range. Example: if cut 4 is the first match, lowerIndex becomes 3.
                    if (cuts[i].LowerTemperature.ValueSI >= lowerTemperature && value.VType == AfamValueType.Value && value.ValueSI != FEMPTY)
                        lowerIndex = i - 1;
                }

                // j walks from the last cut backward as i walks forward.
                int j = countCuts - i - 1;
                if (upperIndex == -1)
                {
                    var value = this._microCuts[j, idxProperty];
                    // Takes the last cut whose upper edge is at most 1 above the requested upper
                    // temperature and that holds a non-empty value.
                    if (cuts[j].UpperTemperature.ValueSI <= upperTemperature + 1 && value.VType == AfamValueType.Value && value.ValueSI != FEMPTY)
                        upperIndex = j;
                }

                if (lowerIndex != -1 && upperIndex != -1)
                    break;            
            }

            // A computed 0 is raised to 1. Cut 0 can still become the start below, but only when
            // no lower end was found at all.
            if (lowerIndex == 0)
                lowerIndex = 1;

            // When neither end matched, the property is calculated per cut instead of read from
            // the table.
            if (lowerIndex == -1 && upperIndex == -1)
            {
                this.CalculatePlot();
                return;
            }

            // With only one end found, the missing end opens to the first or last cut.
            if (lowerIndex == -1)
                lowerIndex = 0;

            if (upperIndex == -1)
                upperIndex = cuts.Length - 1;

            // The reported bounds come from the chosen cuts' edges, not from the requested range.
            this._lowerTemperature.ValueSI = cuts[lowerIndex].LowerTemperature.ValueSI;
            this._upperTemperature.ValueSI = cuts[upperIndex].UpperTemperature.ValueSI;

            // One candidate point per cut from lowerIndex to upperIndex inclusive.
            int numberOfPointsToCalculate = upperIndex - lowerIndex + 1;
            double[] temperatures = new double[numberOfPointsToCalculate];
            double[] properties = new double[numberOfPointsToCalculate];
            int numEmpties = 0;
            // Entries that are not values, equal FEMPTY or are NaN raise numEmpties, and each kept
            // entry is written at i - numEmpties, so kept points stay packed at the front.
            // Example: cuts holding value, empty, value are stored at indices 0 and 1 with
            // numEmpties 1.
            for (int i = 0; i < numberOfPointsToCalculate; i++)
            {
                int cutIndex = lowerIndex + i;
                if (this._microCuts[cutIndex, idxProperty].VType != AfamValueType.Value)
                    numEmpties++;
                else if (this._microCuts[cutIndex, idxProperty].ValueSI == FEMPTY)
                {
                    numEmpties++;
                    continue;
                }
                else if (double.IsNaN(this._microCuts[cutIndex, idxProperty].ValueSI))
                {
                    numEmpties++;
                    continue;
                }
                else
                {
                    var dataPropertyInstance = this._microCuts.Properties[idxProperty];
                    if (dataPropertyInstance != null &&
                        (dataPropertyInstance.Property.Name.Contains("KinematicViscosity") ||
                        dataPropertyInstance.Property.Name.Contains("DynamicViscosity")))
                    {
                        // For viscosities the stored value goes through PC_ViscosityFromIndex3Mix.
                        // A result above 1.0E+35 counts as empty; otherwise PC_ViscosityIndex3 of
                        // that result is the value fitted.
                        double ci3 = this._wrapper.PC_ViscosityFromIndex3Mix(this._microCuts[cutIndex, idxProperty].ValueSI);
                        if (ci3 > 1.0E+35)
                            numEmpties++;
                        else
                        {
                            // Each point is placed at the midpoint of its cut.
                            temperatures[i - numEmpties] = CutMidPoint(cuts[cutIndex]);
                            properties[i - numEmpties] = this._wrapper.PC_ViscosityIndex3(ci3);
                        }
                    }
                    else
                    {
                        temperatures[i - numEmpties] = CutMidPoint(cuts[cutIndex]);
                        properties[i - numEmpties] = this._microCuts[cutIndex, idxProperty].ValueSI;
                    }
                }
            }
            // Grid of 160 points that starts at the first kept temperature with step (last -
            // first) / 160, so it stops one step short of the last kept temperature. Example:
            // first 100 and last 260 give a step of 1 and xi from 100 to 259.
            double[] xi = new double[defaultNumberOfPoints];
            double[] eqi = new double[defaultNumberOfPoints];
            lowerTemperature = temperatures[0];
            double deltaT = (temperatures[numberOfPointsToCalculate - numEmpties - 1] - lowerTemperature) / Convert.ToDouble(defaultNumberOfPoints);
            for (int j = 0; j < defaultNumberOfPoints; j++)
            {
                xi[j] = lowerTemperature + j * deltaT;
            }
            fixed (double* pTemperatures = temperatures, pProperties = properties, pXi = xi, pEqi = eqi)
            {
                // fixed pins the managed arrays so the native routine can receive pointers. Only
                // the packed prefix of numberOfPointsToCalculate - numEmpties pairs is passed, and
                // eqi is then read as the curve value at each xi.
                this._wrapper.PC_Simple_spline(numberOfPointsToCalculate - numEmpties, pTemperatures, pProperties, defaultNumberOfPoints, pXi, pEqi);
            }
            List<double> viscosities = new List<double>();
            var instance = this._microCuts.Properties[idxProperty];
            if (instance != null &&
                (instance.Property.Name.Contains("KinematicViscosity") ||
                instance.Property.Name.Contains("DynamicViscosity")))
            {
                // Curve values are converted back through PC_ViscosityFromIndex3Mix, and any
                // result above 1.0E+29 becomes FEMPTY so the loop below drops it.
                for (int j = 0; j < defaultNumberOfPoints; j++)
                {
                    eqi[j] = this._wrapper.PC_ViscosityFromIndex3Mix(eqi[j]);
                    if (eqi[j] > 1.0E+29)
                        eqi[j] = FEMPTY;
                    viscosities.Add(eqi[j]);
                }
            }
            this._points = new PlotPoint[defaultNumberOfPoints];

            List<PlotPoint> listPlotPoints = new List<PlotPoint>();
            // Grid points whose value is FEMPTY are skipped, so NumberOfPoints can end below 160.
            for (int i = 0; i < defaultNumberOfPoints; i++)
            {
                if (eqi[i] == FEMPTY)
                    continue;
                else
                {
                    PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                    plotPoint.Temperature.ValueSI = xi[i];
                    plotPoint.Value.ValueSI = eqi[i];
                    listPlotPoints.Add(plotPoint);
                }
            }
            this._points = listPlotPoints.ToArray();
            this._numberOfPoints = listPlotPoints.Count;
        }

        /// <summary>
        /// Plots a stored property for non-micro assays from the merged raw-data cuts, each placed
        /// at its centroid boiling temperature. It falls back to CalculatePlot(int) for micro
        /// assays, for missing merged data or fewer than three merged cuts, and when fewer than
        /// three distinct points survive. Molecular-characterization assays are diverted exactly as
        /// in CalculatePlot(int).
        /// </summary>
        private unsafe void CalculatePlotWithInputCuts(int idxProperty)
        {
            bool isMC = false;
            isMC = _assay.MolecularCharacterization;
            if (isMC)
            {
                _assay.AdvSetting.PlotnCut = 0;
                _assay.AdvSetting.PlotUseSpline = false;
                this.CalculatePlotMCWithInputCuts(idxProperty);
                return;
            }
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            this._lowerTemperature = plotPropertyInstance.CreatePropertyValue();
            this._upperTemperature = plotPropertyInstance.CreatePropertyValue();

            double lowerTemperature = this._cut.LowerTemperature.ValueSI;
            if (lowerTemperature < -12344.9 && this._assay.InitialBoilingPoint.VType == AfamValueType.Value)
                lowerTemperature = this._assay.InitialBoilingPoint.ValueSI;

            double upperTemperature = this._cut.UpperTemperature.ValueSI;
            // An inverted range returns with no points; as in CalculatePlot(int), this check comes
            // before the final boiling point substitution.
            if (upperTemperature < lowerTemperature)
                return;

            if (upperTemperature > 12344.9 && this._assay.FinalBoilingPoint.VType == AfamValueType.Value)
                upperTemperature = this._assay.FinalBoilingPoint.ValueSI;

            if (this._assay.AssayType == AfamAssayType.MicroAssay)
            {
                CalculatePlot(idxProperty);
                return;
            }

            // If we are computing real assay representation.         
            var mergedCuts = this._assay.MergedRawData;

            // With fewer than three merged cuts, the micro-cut table path is used instead.
            if (mergedCuts == null || mergedCuts.Cuts == null || mergedCuts.Cuts.Cuts.Count() < 3)
            {
                CalculatePlot(idxProperty);
                return;
            }

            var cuts = mergedCuts.Cuts.Cuts;
            int numberOfPoints = cuts.Count();

            // With the Shift shifting method or CSV-sourced raw data, the cut list is replaced by
            // the cuts GetValidCutsFromAssay returns.
            if (this._assay.AdvSetting.ShiftingMethod == ShiftMethodEnum.Shift || this._assay.IsFromRawCSV())
            {
                bool nonZeroYields = false;
                bool hasBadCut = false;
                cuts = this._wrapper.GetValidCutsFromAssay(this._assay, ref nonZeroYields, ref hasBadCut);
            }            
            
            // Keyed by centroid temperature so the arrays below come out in ascending x. When two
            // cuts share a centroid, the first one seen keeps its value.
            SortedDictionary<double, double> theDict = new SortedDictionary<double, double>();

            IAfamPropertyInstance centroidPropertyInstance = this._assay.CreatePropertyInstance("CentroidBoilTemp");
            foreach (var cut in cuts)
            {
                // Whole-crude cuts are skipped; a cut is kept if it overlaps the adjusted range at
                // all, even partly.
                if (this._wrapper.IsWholeCrude(cut))
                    continue;
                if (cut.UpperTemperature.ValueSI < lowerTemperature)
                {
                    continue; // CPI-6284, restricting downopt yields to only yield predictions above min temp
                }

                if (cut.LowerTemperature.ValueSI > upperTemperature)
                {
                    continue; // CPI-6284, restricting downopt yields to only yield predictions below max temp
                }
                // x is the cut's centroid boiling temperature and y the plotted property, both
                // from re-cutting the assay over this cut; a FEMPTY property drops the cut.
                double x1 = this._wrapper.ReCutProperty(this._assay, centroidPropertyInstance, cut);
                double y1 = this._wrapper.ReCutProperty(this._assay, _property, cut);
                if (y1 == FEMPTY)
                    continue;
                if (!theDict.ContainsKey(x1))
                    theDict.Add(x1, y1);
            }
            numberOfPoints = theDict.Count<KeyValuePair<double, double>>();
            if (numberOfPoints < 3) // just a precaution for minimum number of points for spline
            {
                CalculatePlot(idxProperty);
                return;
            }
            double[] temperatures = new double[theDict.Count<KeyValuePair<double, double>>()];
            double[] properties = new double[theDict.Count<KeyValuePair<double, double>>()];

            // RVP and TVP names switch on a log transform, which is applied only when every value
            // is positive: the curve is fitted on log(y) and converted back with exp. Example: y =
            // 2 is fitted as about 0.693 and returns as 2.
            bool isRVP = false;
            if (this._property != null &&
                (this._property.Property.Name.Contains("RVP") ||
                this._property.Property.Name.Contains("TVP")))
                isRVP = true;
            for (int i = 0; i < theDict.Count<KeyValuePair<double, double>>(); i++)
            {
                properties[i] = theDict.ElementAt(i).Value;
                temperatures[i] = theDict.ElementAt(i).Key;
            }
            #region plot calculation
            double[] xi = new double[defaultNumberOfPoints];
            double[] eqi = new double[defaultNumberOfPoints];
            lowerTemperature = temperatures[0];
            double deltaT = (temperatures[numberOfPoints-1] - lowerTemperature) / Convert.ToDouble(defaultNumberOfPoints);
            for (int j = 0; j < defaultNumberOfPoints; j++)
            {
                xi[j] = lowerTemperature + j * deltaT;
            }
            // Ends as the count of entries not equal to FEMPTY; it sizes x and y, and k packs
            // those entries at the front.
            int numEmpties = 0;
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (properties[i] == FEMPTY)
                    continue;
                else
                    numEmpties++;
            }
            double[] x = new double[numEmpties];
            double[] y = new double[numEmpties];
            int k = 0;
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (properties[i] == FEMPTY)
                    continue;
                else
                {
                    x[k] = temperatures[i];
                    y[k] = properties[i];
                    k++;
                }
            }
            bool isPositive = true;
            // These loops run over numberOfPoints entries of y, which has numEmpties entries. The
            // two counts are equal here because FEMPTY values never entered theDict.
            if (isRVP)
            {
                for (int i = 0; i < numberOfPoints; i++)
                    if (y[i] <= 0)
                        isPositive = false;
                if (isPositive)
                {
                    for (int i = 0; i < numberOfPoints; i++)
                        y[i] = Math.Log(y[i]);
                }
            }
            // Viscosities are fitted in their PC_ViscosityIndex3 form and converted back through
            // PC_ViscosityFromIndex3Mix after the spline.
            if (this._property.Property.Name.Contains("KinematicViscosity") ||
                this._property.Property.Name.Contains("DynamicViscosity"))
            {
                for (int i = 0; i < k; i++)
                    y[i] = this._wrapper.PC_ViscosityIndex3(y[i]);
            }
            // Pinned arrays go to the native spline; eqi is read afterward as the fitted value at
            // each xi.
            fixed (double* pX = x, pY = y, pXi = xi, pEqi = eqi)
            {
                this._wrapper.PC_Simple_spline(numEmpties, pX, pY, defaultNumberOfPoints, pXi, pEqi);
            }
            // Undoes the log transform on the resampled values only when it was applied before
            // fitting.
            if (isRVP && isPositive)
            {
                for (int i = 0; i < defaultNumberOfPoints; i++)
                    eqi[i] = Math.Exp(eqi[i]);
            }
            if (this._property.Property.Name.Contains("KinematicViscosity") ||
                this._property.Property.Name.Contains("DynamicViscosity"))
            {
                for (int i = 0; i < defaultNumberOfPoints; i++)
                    eqi[i] = this._wrapper.PC_ViscosityFromIndex3Mix(eqi[i]);
            }
            List<double> r1List = new List<double>();
            int numValid = 0;
            List<double> x1List = new List<double>();
            List<double> y1List = new List<double>();
            // Keeps only grid points inside the cut's stored ValueSI bounds; these are the raw
            // bounds, not the boiling-point substitutes computed earlier.
            for (int i = 0; i < defaultNumberOfPoints; i++)
            {
                if (xi[i] < this._cut.LowerTemperature.ValueSI || xi[i] > this._cut.UpperTemperature.ValueSI)
                    continue;
                x1List.Add(xi[i]);
                y1List.Add(eqi[i]);
                numValid++;
            }

            // An empty selection leaves a zero-length array rather than null.
            if (numValid > 0)
                this._points = new PlotPoint[numValid];
            else
            {
                this._points = new PlotPoint[0];
                numValid = 0;
            }
            for (int i = 0; i < numValid; i++)
            {
                PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                plotPoint.Temperature.ValueSI = x1List[i];
                plotPoint.Value.ValueSI = y1List[i];
                this._points[i] = plotPoint;
            }

            this._numberOfPoints = numValid;
            #endregion
        }

        /// <summary>
        /// Builds an incremental yield curve for a CutYield property whose method is not TBP. It
        /// asks for the cumulative distillation yield at each step temperature over a single
        /// IBP-to-FBP cut, then plots the increase from one step to the next. Example: cumulative
        /// yields 5, 12 and 20 give 5, 7 and 8.
        /// </summary>
        private unsafe void CalculateNonCumulativeDistillation(double tLower, double tUpper, double interval)
        {
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            var propertiesForCutsTable = this._assay.CreatePropertiesForCutsTable("Yield Table");
            var cut = propertiesForCutsTable.Cuts.CreateCut();
            cut.LowerTemperature.SetValueSI(AFAMPreDefineValue.IBP, false);
            cut.UpperTemperature.SetValueSI(AFAMPreDefineValue.FBP, false);

            List<double> temperatures = new List<double>();

            // CutYieldByWt reads the mass curve; every other CutYield name reads the volume curve.
            string distOption = this._property.Property.Name == "CutYieldByWt" ? "Distillation Mass @ Temp" : "Distillation Vol @ Temp";
            double i = tLower;
            // One property instance per temperature, starting at tLower and stepping by interval
            // while below tUpper, so tUpper itself is not sampled. Example: 100 to 150 by 20
            // samples 100, 120 and 140.
            while (i < tUpper)
            {
                var distProperty = propertiesForCutsTable.Properties.CreatePropertyInstance(distOption);
                distProperty.Parameter.ValueSI = i;
                distProperty.Method = this._property.Method;
                i += interval;
            }
            // A single ReCut fills every requested instance for the cut before any value is read.
            this._wrapper.ReCut(this._assay, propertiesForCutsTable);
            this._numberOfPoints = propertiesForCutsTable.Properties.Length;
            double[] temp = new double[this._numberOfPoints];
            double[] val = new double[this._numberOfPoints];
            int j = 0;
            // Starts at 0, so the first point is the whole cumulative value at tLower.
            double prevValue = 0;
            foreach (var property in propertiesForCutsTable.Properties.PropertyInstances)
            {
                temp[j] = property.Parameter.ValueSI;
                var val1 = propertiesForCutsTable[cut, property].ValueSI;
                double daifVal = val1 - prevValue;
                val[j] = daifVal;
                prevValue = propertiesForCutsTable[cut, property].ValueSI;
                j++;
            }
            #region plot calculation
            double[] xi = new double[defaultNumberOfPoints];
            double[] eqi = new double[defaultNumberOfPoints];
            double lT = temp[0];
            // Same grid rule as the other spline paths: the step divides the span by 160, so the
            // last sample temperature is one step short.
            double deltaT = (temp[_numberOfPoints-1] - lT) / Convert.ToDouble(defaultNumberOfPoints);
            for (j = 0; j < defaultNumberOfPoints; j++)
            {
                xi[j] = lT + j * deltaT;
            }
            int numEmpties = 0;
            // Pairs with a FEMPTY difference are filtered out, and the rest are packed into x and
            // y for the spline.
            for (int k = 0; k < this._numberOfPoints; k++)
            {
                if (val[k] == FEMPTY)
                    continue;
                else
                    numEmpties++;
            }
            double[] x = new double[numEmpties];
            double[] y = new double[numEmpties];
            int idx = 0;
            for (int k = 0; k < this._numberOfPoints; k++)
            {
                if (val[k] == FEMPTY)
                    continue;
                else
                {
                    x[idx] = temp[k];
                    y[idx] = val[k];
                    idx++;
                }
            }
            fixed (double* pX = x, pY = y, pXi = xi, pEqi = eqi)
            {
                this._wrapper.PC_Simple_spline(numEmpties, pX, pY, defaultNumberOfPoints, pXi, pEqi);
            }
            
            List<PlotPoint> listPlotPoints = new List<PlotPoint>();
            for (int k = 0; k < defaultNumberOfPoints; k++)
            {
                // Resampled values equal to FEMPTY are dropped; NumberOfPoints is then recounted
                // from the final array.
                if (eqi[k] == FEMPTY)
                    continue;
                else
                {
                    PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                    plotPoint.Temperature.ValueSI = xi[k];
                    plotPoint.Value.ValueSI = eqi[k];
                    listPlotPoints.Add(plotPoint);
                }
            }
            this._points = listPlotPoints.ToArray();

            this._numberOfPoints = this._points.Count();
            #endregion
        }

        /// <summary>
        /// Works out the temperature span for a CutYield plot and hands it to the TBP or non-TBP
        /// incremental builder. The 0 and 100 percent temperatures of the mass or volume
        /// distillation curve, taken over one IBP-to-FBP cut, replace this cut's bounds only where
        /// those bounds equal the IBP or FBP predefined values.
        /// </summary>
        private void CalculateNonCumulativePlot()
        {
            var nonCumulativePropertiesForCutsTable = this._assay.CreatePropertiesForCutsTable("Limit Table");
            var cut = nonCumulativePropertiesForCutsTable.Cuts.CreateCut();
            cut.LowerTemperature.SetValueSI(AFAMPreDefineValue.IBP, false);
            cut.UpperTemperature.SetValueSI(AFAMPreDefineValue.FBP, false);

            string distOption = this._property.Property.Name == "CutYieldByWt" ? "Distillation Mass @ Temp" : "Distillation Vol @ Temp";
            string yieldOption = this._property.Property.Name == "CutYieldByWt" ? "Distillation Mass @ X Pct" : "Distillation Vol @ X Pct";

            var distProperty0 = this._assay.CreatePropertyInstance(yieldOption);
            distProperty0.Parameter.SetValueSI(0, false);
            distProperty0.Method = this._property.Method;
            
            var distProperty100 = this._assay.CreatePropertyInstance(yieldOption);
            distProperty100.Parameter.SetValueSI(100, false);
            distProperty100.Method = this._property.Method;

            double lowerT = this._wrapper.ReCutProperty(this._assay, distProperty0, cut);
            double upperT = this._wrapper.ReCutProperty(this._assay, distProperty100, cut);
            double tLower = this._cut.LowerTemperature.ValueSI == AFAMPreDefineValue.IBP ? lowerT : this._cut.LowerTemperature.ValueSI;
            double tUpper = this._cut.UpperTemperature.ValueSI == AFAMPreDefineValue.FBP ? upperT : this._cut.UpperTemperature.ValueSI;
            // Both builders step upward from tLower by this width.
            double interval = GetNonCumulativeInterval(tLower, tUpper);
            // Only a method equal to TBP takes the per-slice path; any other method, including
            // null, takes the differences path.
            if (this._property.Method != "TBP")
                CalculateNonCumulativeDistillation(tLower, tUpper, interval);
            else
                CalculateNonCumulativeTBP(tLower, tUpper, interval);
        }

        /// <summary>
        /// Splits the range into contiguous slices of width interval and re-cuts the assay once to
        /// get the property on every slice. Each value is plotted at its slice's upper temperature.
        /// A slice is created only while its upper edge stays below tUpper, so a final partial
        /// slice is left out. Example: 100 to 150 by 20 gives 100-120 and 120-140.
        /// </summary>
        private unsafe void CalculateNonCumulativeTBP(double tLower, double tUpper, double interval)
        {
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            var propertiesForCutsTable = this._assay.CreatePropertiesForCutsTable("Yield Table");
            var property = propertiesForCutsTable.Properties.CreatePropertyInstance(this._property.Property.Name);
            double tLowerTemp = tLower;
            double tUpperTemp = tLowerTemp + interval;
            while (tUpperTemp < tUpper)
            {
                var cut1 = propertiesForCutsTable.Cuts.CreateCut();
                cut1.LowerTemperature.SetValueSI(tLowerTemp, false);
                cut1.UpperTemperature.SetValueSI(tUpperTemp, false);
                tLowerTemp = tUpperTemp;
                tUpperTemp = tLowerTemp + interval;
            }
            this._wrapper.ReCut(this._assay, propertiesForCutsTable);
            // temp and val are sized by the number of slices created; ValuesForProperty fills them
            // in the order it yields its entries.
            this._numberOfPoints = propertiesForCutsTable.Cuts.Cuts.Count();
            double[] temp = new double[this._numberOfPoints];
            double[] val = new double[this._numberOfPoints];
            int i = 0;
            foreach (var keyEntry in propertiesForCutsTable.ValuesForProperty(property))
            {
                temp[i] = keyEntry.Key.UpperTemperature.ValueSI;
                val[i] = keyEntry.Value.ValueSI;
                i++;
            }
            #region plot calculation
            double[] xi = new double[defaultNumberOfPoints];
            double[] eqi = new double[defaultNumberOfPoints];
            // Grid spans the first to one step short of the last slice edge, divided into 160
            // steps.
            tLowerTemp = temp[0];
            double deltaTemp = (temp[_numberOfPoints-1] - tLowerTemp) / Convert.ToDouble(defaultNumberOfPoints);
            for (int j = 0; j < defaultNumberOfPoints; j++)
            {
                xi[j] = tLowerTemp + j * deltaTemp;
            }
            int numEmpties = 0;
            for (int k = 0; k < this._numberOfPoints; k++)
            {
                if (val[k] == FEMPTY)
                {
                    continue;
                }
                else
                {
                    numEmpties++;
                }
            }
            double[] x = new double[numEmpties];
            double[] y = new double[numEmpties];
            int idx = 0;
            for (int k = 0; k < _numberOfPoints; k++)
            {
                if (val[k] == FEMPTY)
                {
                    continue;
                }
                else
                {
                    x[idx] = temp[k];
                    y[idx] = val[k];
                    idx++;
                }
            }
            fixed (double* pX = x, pY = y, pXi = xi, pEqi = eqi)
            {
                this._wrapper.PC_Simple_spline(numEmpties, pX, pY, defaultNumberOfPoints, pXi, pEqi);
            }
            List<PlotPoint> listPlotPoints = new List<PlotPoint>();
            for (int k = 0; k < defaultNumberOfPoints; k++)
            {
                if (eqi[k] == FEMPTY)
                    continue;
                else
                {
                    PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                    plotPoint.Temperature.ValueSI = xi[k];
                    plotPoint.Value.ValueSI = eqi[k];
                    listPlotPoints.Add(plotPoint);
                }
            }
            this._points = listPlotPoints.ToArray();

            this._numberOfPoints = this._points.Count();
            #endregion
        }

        /// <summary>
        /// Fixed width; the non-cumulative path calls the two-argument overload below.
        /// </summary>
        private double GetNonCumulativeInterval()
        {
            return 20;
        }

        /// <summary>
        /// Returns 10 for a span under 100 and 20 otherwise. Example: 150 to 230 spans 80 and gives
        /// 10; a negative span also gives 10.
        /// </summary>
        private double GetNonCumulativeInterval(double lowerT, double upperT)
        {
            if (upperT - lowerT < 100)
            {
                return 10;
            }
            else
                return 20;
        }

        /// <summary>
        /// Computes the property on each micro cut through CalculateProperty instead of reading a
        /// stored column, then fits and resamples it the same way. The cut range is chosen by
        /// CutYieldByWt: yields above 0.01 together with the requested bounds set the first and
        /// last cut. Molecular-characterization assays instead get raw centroid points from
        /// CalculatePlotMCWithInputCuts().
        /// </summary>
        private unsafe void CalculatePlot()
        {
            bool isMC = false;
            isMC = _assay.MolecularCharacterization;
            if (isMC)
            {
                CalculatePlotMCWithInputCuts();
                return;
            }
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            this._lowerTemperature = plotPropertyInstance.CreatePropertyValue();
            this._upperTemperature = plotPropertyInstance.CreatePropertyValue();

            double lowerTemperature = this._cut.LowerTemperature.ValueSI;
            if (lowerTemperature < -12344.9 && this._assay.InitialBoilingPoint.VType == AfamValueType.Value)
                lowerTemperature = this._assay.InitialBoilingPoint.ValueSI;

            double upperTemperature = this._cut.UpperTemperature.ValueSI;
            if (upperTemperature > 12344.9 && this._assay.FinalBoilingPoint.VType == AfamValueType.Value)
                upperTemperature = this._assay.FinalBoilingPoint.ValueSI;

            // The first CutYieldByWt instance in the micro-cut table supplies the yield column
            // used to choose the cut range.
            var distProp = this._microCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            int idxCutYield = this._microCuts.Properties.IndexOf(distProp.First());
            int lowerIndex = -1;
            int upperIndex = -1;
            IAfamCutSet cuts = this._microCuts.Cuts;
            int countCuts = (int)cuts.Length;
            for (int i = 0; i < countCuts; i++)
            {
                if (lowerIndex == -1)
                {
                    var yield = this._microCuts[i, idxCutYield];
                    // Takes the cut before the first cut that starts at or above the lower
                    // temperature and has a yield above 0.01.
                    if (yield.ValueSI > 0.01 && cuts[i].LowerTemperature.ValueSI >= lowerTemperature)
                        lowerIndex = i - 1;
                }

                if (upperIndex == -1)
                {
                    int j = countCuts - i - 1;
                    var yield = this._microCuts[j, idxCutYield];
                    // Takes the last cut, scanning backward, that ends at or below the upper
                    // temperature and has a yield above 0.01.
                    if (yield.ValueSI > 0.01 && cuts[j].UpperTemperature.ValueSI <= upperTemperature)
                        upperIndex = j;
                }

                if (lowerIndex != -1 && upperIndex != -1)
                    break;
            }

            // Unlike CalculatePlot(int), a lower end that was not found is also set to 1, so cut 0
            // is never used on this path.
            if (lowerIndex <= 0)
                lowerIndex = 1;

            if (upperIndex == -1)
                upperIndex = cuts.Length - 1;

            this._lowerTemperature.ValueSI = cuts[lowerIndex].LowerTemperature.ValueSI;
            this._upperTemperature.ValueSI = cuts[upperIndex].UpperTemperature.ValueSI;

            this._numberOfPoints = upperIndex - lowerIndex + 1;
            double[] temperatures = new double[this._numberOfPoints];
            double[] properties = new double[this._numberOfPoints];
            // One value object is reused for every cut; its VType after CalculateProperty shows
            // whether a value was produced.
            IAfamPropertyValue pValue = this._property.CreatePropertyValue();
            for (int i = 0; i < this._numberOfPoints; i++)
            {
                int index = lowerIndex + i;
                this._wrapper.CalculateProperty(this._assay, cuts[index], this._property, pValue);
                temperatures[i] = CutMidPoint(cuts[index]);
                if (pValue.VType == AfamValueType.Value)
                {
                    properties[i] = pValue.ValueSI;
                }
                else
                {
                    properties[i] = FEMPTY;
                }
            }
            int numEmpties = 0;
            for (int j = 0; j < this._numberOfPoints; j++)
            {
                if (properties[j] == FEMPTY)
                    continue;
                else
                    numEmpties++;
            }
            // Counts the cuts that produced a value; when none did, _points stays null and the
            // count is 0.
            if (numEmpties == 0)
            {
                this._numberOfPoints = 0;
                this._points = null;
                return;
            }
            double[] xi = new double[defaultNumberOfPoints];
            double[] eqi = new double[defaultNumberOfPoints];
            lowerTemperature = temperatures[0];
            // Grid runs from the first cut midpoint in 160 steps of (last - first) / 160.
            double deltaT = (temperatures[_numberOfPoints-1] - lowerTemperature) / Convert.ToDouble(defaultNumberOfPoints);
            for (int j = 0; j < defaultNumberOfPoints; j++)
            {
                xi[j] = lowerTemperature + j * deltaT;
            }
            // Viscosities are converted with PC_ViscosityIndex3 before fitting, skipping FEMPTY
            // entries so the marker still matches in the filter below.
            var instance = this._property;
            if (instance != null &&
                (instance.Property.Name.Contains("KinematicViscosity") ||
                instance.Property.Name.Contains("DynamicViscosity")))
            {
                for (int j = 0; j < this._numberOfPoints; j++)
                {
                    if (properties[j] != FEMPTY)
                        properties[j] = this._wrapper.PC_ViscosityIndex3(properties[j]);
                }
            }
            // kk counts the usable entries, which are then packed into x and y in cut order.
            int kk = 0;
            for (int j = 0; j < this._numberOfPoints; j++)
            {
                if (properties[j] == FEMPTY)
                    continue;
                else
                    kk++;
            }
            double[] x = new double[kk];
            double[] y = new double[kk];
            int k = 0;
            for (int j = 0; j < this._numberOfPoints; j++)
            {
                if (properties[j] == FEMPTY)
                    continue;
                else
                {
                    x[k] = temperatures[j];
                    y[k] = properties[j];
                    k++;
                }
            }
            fixed (double* pX = x, pY = y, pXi = xi, pEqi = eqi)
            {
                this._wrapper.PC_Simple_spline(kk, pX, pY, defaultNumberOfPoints, pXi, pEqi);
            }
            // Converts the fitted viscosities back; any result above 1.0E+29 becomes FEMPTY and is
            // skipped when the points are built.
            if (this._property != null &&
                (this._property.Property.Name.Contains("KinematicViscosity") ||
                this._property.Property.Name.Contains("DynamicViscosity")))
            {
                for (int j = 0; j < defaultNumberOfPoints; j++)
                {
                    eqi[j] = this._wrapper.PC_ViscosityFromIndex3Mix(eqi[j]);
                    if (eqi[j] > 1.0E+29)
                        eqi[j] = FEMPTY;
                }
            }
            this._points = new PlotPoint[defaultNumberOfPoints];
            List<PlotPoint> listPlotPoints = new List<PlotPoint>();
            for (int i = 0; i < defaultNumberOfPoints; i++)
            {
                if (eqi[i] == FEMPTY)
                    continue;
                else
                {
                    PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                    plotPoint.Temperature.ValueSI = xi[i];
                    plotPoint.Value.ValueSI = eqi[i];
                    listPlotPoints.Add(plotPoint);
                }
            }
            this._points = listPlotPoints.ToArray();
            this._numberOfPoints = this._points.Count();
        }

        /// <summary>
        /// Molecular-characterization path that collects one (x, y) pair per cut, with y from
        /// ReCutPropertyMC. Micro assays read the micro-cut table and use each cut's midpoint as x;
        /// other assays read merged raw data and use the re-cut centroid boiling temperature. Pairs
        /// with x below 0 or above 704.4 are dropped. PlotUseSpline then chooses between 100
        /// resampled points and the collected points themselves; both callers in this class set it
        /// to false first.
        /// </summary>
        private unsafe void CalculatePlotMCWithInputCuts(int idxProperty)
        {
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            this._lowerTemperature = plotPropertyInstance.CreatePropertyValue();
            this._upperTemperature = plotPropertyInstance.CreatePropertyValue();

            double lowerTemperature, upperTemperature;
            IAfamPropertiesForCutsTable cutsTable;
            IAfamCutSet cutSet;
            if (this._assay.AssayType == AfamAssayType.MicroAssay)
            {
                cutsTable = this._assay.MicroCuts;
                cutSet = cutsTable.Cuts;
                // Micro assays take the cut bounds as given, with no boiling-point substitution
                // and no 704.4 cap; these values only set the reported bounds.
                lowerTemperature = this._cut.LowerTemperature.ValueSI;
                upperTemperature = this._cut.UpperTemperature.ValueSI;
            }
            else
            {
                cutsTable = this._assay.MergedRawData;
                cutSet = cutsTable.Cuts;
                lowerTemperature = this._cut.LowerTemperature.ValueSI;
                if (lowerTemperature < -12344.9 && this._assay.InitialBoilingPoint.VType == AfamValueType.Value)
                    lowerTemperature = this._assay.InitialBoilingPoint.ValueSI;

                upperTemperature = this._cut.UpperTemperature.ValueSI;
                if (upperTemperature > 12344.9 && this._assay.FinalBoilingPoint.VType == AfamValueType.Value)
                    upperTemperature = this._assay.FinalBoilingPoint.ValueSI;

                // For merged data the reported upper bound is capped at 704.4.
                if(upperTemperature > 704.4)
                    upperTemperature = 704.4;
            }

            int numberOfPoints = cutSet.Cuts.Count();
            SortedDictionary<double, double> theDict = new SortedDictionary<double, double>();

            IAfamPropertyInstance centroidPropertyInstance = this._assay.CreatePropertyInstance("CentroidBoilTemp");
            foreach (var cut in cutSet.Cuts)
            {
                if (this._wrapper.IsWholeCrude(cut))
                    continue;
                // The centroid is re-cut for every cut and then replaced by the midpoint for micro
                // assays.
                double x0 = this._wrapper.ReCutProperty(this._assay, centroidPropertyInstance, cut);
                if (this._assay.AssayType == AfamAssayType.MicroAssay)
                    x0 = ((cut.LowerTemperature.ValueSI + cut.UpperTemperature.ValueSI) / 2);
                if (x0 < 0)
                {
                    continue;
                }
                if (x0 > 704.4)
                {
                    continue;
                }
                double y0 = this._wrapper.ReCutPropertyMC(this._assay, this._property, cut);
                // A repeated x keeps the first cut's value. FEMPTY is not checked here; that
                // filter runs after sorting.
                if (!theDict.ContainsKey(x0))
                    theDict.Add(x0, y0);
            }
            numberOfPoints = theDict.Count<KeyValuePair<double, double>>();
            double[] temperatures = new double[theDict.Count<KeyValuePair<double, double>>()];
            double[] properties = new double[theDict.Count<KeyValuePair<double, double>>()];

            // Entry idxProperty of the micro-cut table, or a new instance of the same name when
            // that entry is null, decides the RVP/TVP transform; its Method is then set to the
            // plotted property's method.
            IAfamPropertyInstance dataPropertyInstance = this._assay.MicroCuts.Properties.PropertyInstances.ElementAt(idxProperty);
            if (dataPropertyInstance == null)
                dataPropertyInstance = this._assay.CreatePropertyInstance(this._property.Property.Name);
            
            IAfamPropertyValue pValue = this._property.CreatePropertyValue();
            dataPropertyInstance.Method = this._property.Method;
            bool isRVP = false;
            if (dataPropertyInstance != null &&
                (dataPropertyInstance.Property.Name.Contains("RVP") ||
                dataPropertyInstance.Property.Name.Contains("TVP")))
                isRVP = true;
            for (int i = 0; i < theDict.Count<KeyValuePair<double, double>>(); i++)
            {
                properties[i] = theDict.ElementAt(i).Value;
                temperatures[i] = theDict.ElementAt(i).Key;
            }
            // Reported bounds are the adjusted requested range, not the span of the collected
            // points.
            this._lowerTemperature.ValueSI = lowerTemperature;
            this._upperTemperature.ValueSI = upperTemperature;
            double[] xi = new double[defaultNumberOfPointsMC];
            double[] eqi = new double[defaultNumberOfPointsMC];
            lowerTemperature = temperatures[0];
            // Grid of 100 points from the first collected x, one step short of the last.
            double deltaT = (temperatures[numberOfPoints-1] - lowerTemperature) / Convert.ToDouble(defaultNumberOfPointsMC);
            for (int j = 0; j < defaultNumberOfPointsMC; j++)
            {
                xi[j] = lowerTemperature + j * deltaT;
            }
            int numEmpties = 0;
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (properties[i] == FEMPTY)
                    continue;
                else
                    numEmpties++;
            }
            double[] x = new double[numEmpties];
            double[] y = new double[numEmpties];
            int k = 0;
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (properties[i] == FEMPTY)
                    continue;
                else
                {
                    x[k] = temperatures[i];
                    y[k] = properties[i];
                    k++;
                }
            }
            bool isPositive = true;
            if (isRVP)
            {
                // Log transform over the numEmpties packed values, applied only when all of them
                // are positive.
                for (int i = 0; i < numEmpties; i++)
                    if (y[i] <= 0)
                        isPositive = false;
                if (isPositive)
                {
                    for (int i = 0; i < numEmpties; i++)
                        y[i] = Math.Log(y[i]);
                }
            }
            fixed (double* pX = x, pY = y, pXi = xi, pEqi = eqi)
            {
                this._wrapper.PC_Simple_spline(numEmpties, pX, pY, defaultNumberOfPointsMC, pXi, pEqi);
            }

            if (isRVP && isPositive)
            {
                for (int i = 0; i < defaultNumberOfPointsMC; i++)
                    eqi[i] = Math.Exp(eqi[i]);
            }
            double[] x1 = new double[defaultNumberOfPointsMC];
            double[] y1 = new double[defaultNumberOfPointsMC];
            for (int i = 0; i < defaultNumberOfPointsMC; i++)
            {
                x1[i] = xi[i];
                y1[i] = eqi[i];
            }
            // When splined, all 100 grid points are returned, including any FEMPTY results.
            if (this._assay.AdvSetting.PlotUseSpline)
            {
                this._points = new PlotPoint[defaultNumberOfPointsMC];
                for (int i = 0; i < defaultNumberOfPointsMC; i++)
                {
                    PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                    plotPoint.Temperature.ValueSI = xi[i];
                    plotPoint.Value.ValueSI = eqi[i];
                    this._points[i] = plotPoint;
                }

                this._numberOfPoints = defaultNumberOfPointsMC;
            }
            else
            {
                this._points = new PlotPoint[k];
                for (int i = 0; i < k; i++)
                {
                    PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                    plotPoint.Temperature.ValueSI = x[i];
                    // y holds logarithms when the transform ran, so exp restores the original
                    // values for the raw points.
                    plotPoint.Value.ValueSI = (isRVP && isPositive) ? Math.Exp(y[i]) : y[i];
                    this._points[i] = plotPoint;
                }

                this._numberOfPoints = k;
            }
        }
        /// <summary>
        /// Builds PlotnCut synthetic cuts across the range, computes the property on each through
        /// CalculateProperty and plots it at the slice midpoint. The first slice runs from the
        /// lower temperature to initTemperature, and the rest split initTemperature to the upper
        /// temperature evenly. Example: lower 30, initTemperature 50, upper 450 and PlotnCut 21
        /// give a step of 20 and slices 30-50, 50-70 and so on up to 430-450.
        /// </summary>
        private unsafe void CalculatePlotMC(int idxProperty)
        {
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            this._lowerTemperature = plotPropertyInstance.CreatePropertyValue();
            this._upperTemperature = plotPropertyInstance.CreatePropertyValue();

            double lowerTemperature, upperTemperature;
            int numberOfPoints = this._assay.AdvSetting.PlotnCut;
            double[] mLower = new double[numberOfPoints];
            double[] mUpper = new double[numberOfPoints];
            lowerTemperature = this._cut.LowerTemperature.ValueSI;
            if (lowerTemperature < -12344.9 && this._assay.InitialBoilingPoint.VType == AfamValueType.Value)
                lowerTemperature = this._assay.InitialBoilingPoint.ValueSI;

            upperTemperature = this._cut.UpperTemperature.ValueSI;
            if (upperTemperature > 12344.9 && this._assay.FinalBoilingPoint.VType == AfamValueType.Value)
                upperTemperature = this._assay.FinalBoilingPoint.ValueSI;

            // Upper edge of the first micro cut, moved to lower + 1 when the requested range
            // starts at or above it, so the first slice always has positive width.
            double initTemperature = this._assay.MicroCuts.Cuts.Cuts.ElementAt(0).UpperTemperature.ValueSI;
            if (lowerTemperature >= initTemperature)
                initTemperature = lowerTemperature + 1;
            // Step for the slices after the first; with a PlotnCut of 1 only the first slice is
            // built and the step is not used.
            double deltaTemperature = (upperTemperature - initTemperature) / Convert.ToDouble(numberOfPoints - 1);
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (i == 0)
                {
                    mLower[i] = lowerTemperature;
                    mUpper[i] = initTemperature;
                }
                else
                {
                    mLower[i] = initTemperature + (i - 1) * deltaTemperature;
                    mUpper[i] = initTemperature + i * deltaTemperature;
                }
            }

            double[] mTemperature = new double[numberOfPoints];
            double[] mAnalyzedVal = new double[numberOfPoints];
            double[] temperatures = new double[numberOfPoints];
            double[] properties = new double[numberOfPoints];

            IAfamPropertyInstance dataPropertyInstance = this._assay.MicroCuts.Properties.PropertyInstances.ElementAt(idxProperty);
            if (dataPropertyInstance == null)
                dataPropertyInstance = this._assay.CreatePropertyInstance(this._property.Property.Name);
            
            IAfamPropertyValue pValue = this._property.CreatePropertyValue();
            dataPropertyInstance.Method = this._property.Method;
            bool isRVP = false;
            if (dataPropertyInstance != null && 
                (dataPropertyInstance.Property.Name.Contains("RVP") ||
                dataPropertyInstance.Property.Name.Contains("TVP")))
                isRVP = true;
            for (int i = 0; i < numberOfPoints; i++)
            {
                IAfamCutDescription cutNow = this._assay.CreateCut();
                cutNow.LowerTemperature.SetValueSI(mLower[i]);
                cutNow.UpperTemperature.SetValueSI(mUpper[i]);
                // The shared value object is refilled for each slice; a non-value becomes FEMPTY
                // before the viscosity transform.
                this._wrapper.CalculateProperty(this._assay, cutNow, dataPropertyInstance, pValue);
                if(pValue.VType == AfamValueType.Value)
                    mAnalyzedVal[i] = pValue.ValueSI;
                else
                    mAnalyzedVal[i] = FEMPTY;
                if (dataPropertyInstance.Property.Name.Contains("KinematicViscosity") ||
                    dataPropertyInstance.Property.Name.Contains("DynamicViscosity"))
                {
                    mAnalyzedVal[i] = this._wrapper.PC_ViscosityIndex3(mAnalyzedVal[i]);
                }
                mTemperature[i] = (mLower[i] + mUpper[i])/2.0;

            }
            for (int i = 0; i < numberOfPoints; i++)
            {
                temperatures[i] = mTemperature[i];
                properties[i] = mAnalyzedVal[i];
            }
            this._lowerTemperature.ValueSI = lowerTemperature;
            this._upperTemperature.ValueSI = upperTemperature;
            double[] xi = new double[defaultNumberOfPointsMC];
            double[] eqi = new double[defaultNumberOfPointsMC];
            lowerTemperature = temperatures[0];

            // Resampling grid of 100 points from the first to one step short of the last slice
            // midpoint.
            deltaTemperature = (temperatures[numberOfPoints - 1] - lowerTemperature) / Convert.ToDouble(defaultNumberOfPointsMC);
            for (int i = 0; i < defaultNumberOfPointsMC; i++)
            {
                xi[i] = lowerTemperature + i * deltaTemperature;
            }

            int numEmpties = 0;
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (mAnalyzedVal[i] == FEMPTY)
                    continue;
                else
                    numEmpties++;
            }
            double[] x = new double[numEmpties];
            double[] y = new double[numEmpties];
            int k = 0;
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (mAnalyzedVal[i] == FEMPTY)
                    continue;
                else
                {
                    x[k] = mTemperature[i];
                    y[k] = mAnalyzedVal[i];
                    k++;
                }
            }
            bool isPositive = true;
            if (isRVP)
            {
                for (int i = 0; i < numEmpties; i++)
                    if (y[i] <= 0)
                        isPositive = false;
                if (isPositive)
                {
                    for (int i = 0; i < numEmpties; i++)
                        y[i] = Math.Log(y[i]);
                }
            }
            fixed (double* pX = x, pY = y, pXi = xi, pEqi = eqi)
            {
                this._wrapper.PC_Simple_spline(numEmpties, pX, pY, defaultNumberOfPointsMC, pXi, pEqi);
            }
            // Viscosities are converted back first, and then any RVP/TVP log transform is undone.
            if (dataPropertyInstance != null &&
                (dataPropertyInstance.Property.Name.Contains("KinematicViscosity") ||
                dataPropertyInstance.Property.Name.Contains("DynamicViscosity")))
            {
                for (int i = 0; i < defaultNumberOfPointsMC; i++)
                {
                    eqi[i] = this._wrapper.PC_ViscosityFromIndex3Mix(eqi[i]);
                }
            }
            if (isRVP && isPositive)
            {
                for (int i = 0; i < defaultNumberOfPointsMC; i++)
                    eqi[i] = Math.Exp(eqi[i]);
            }
            double[] x1 = new double[defaultNumberOfPointsMC];
            double[] y1 = new double[defaultNumberOfPointsMC];
            for (int i = 0; i < defaultNumberOfPointsMC; i++)
            {
                x1[i] = xi[i];
                y1[i] = eqi[i];
            }
            // PlotUseSpline returns all 100 resampled points; otherwise the packed slice points
            // are returned as they are.
            if (this._assay.AdvSetting.PlotUseSpline)
            {
                this._points = new PlotPoint[defaultNumberOfPointsMC];
                for (int i = 0; i < defaultNumberOfPointsMC; i++)
                {
                    PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                    plotPoint.Temperature.ValueSI = xi[i];
                    plotPoint.Value.ValueSI = eqi[i];
                    this._points[i] = plotPoint;
                }

                this._numberOfPoints = defaultNumberOfPointsMC;
            }
            else
            {
                this._points = new PlotPoint[numEmpties];
                for (int i = 0; i < numEmpties; i++)
                {
                    PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                    plotPoint.Temperature.ValueSI = x[i];
                    plotPoint.Value.ValueSI = y[i];
                    this._points[i] = plotPoint;
                }

                this._numberOfPoints = numEmpties;
            }


        }

        /// <summary>
        /// Collects pairs the same way as the indexed variant but fits nothing: the sorted pairs
        /// that are not FEMPTY become the points directly, so NumberOfPoints is the number of
        /// distinct usable x values.
        /// </summary>
        private void CalculatePlotMCWithInputCuts()
        {
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            this._lowerTemperature = plotPropertyInstance.CreatePropertyValue();
            this._upperTemperature = plotPropertyInstance.CreatePropertyValue();

            double lowerTemperature, upperTemperature;
            IAfamPropertiesForCutsTable cutsTable;
            IAfamCutSet cutSet;
            if (this._assay.AssayType == AfamAssayType.MicroAssay)
            {
                cutsTable = this._assay.MicroCuts;
                cutSet = cutsTable.Cuts;
                lowerTemperature = this._cut.LowerTemperature.ValueSI;
                upperTemperature = this._cut.UpperTemperature.ValueSI;
            }
            else
            {
                cutsTable = this._assay.MergedRawData;
                cutSet = cutsTable.Cuts;
                lowerTemperature = this._cut.LowerTemperature.ValueSI;
                if (lowerTemperature < -12344.9 && this._assay.InitialBoilingPoint.VType == AfamValueType.Value)
                    lowerTemperature = this._assay.InitialBoilingPoint.ValueSI;

                upperTemperature = this._cut.UpperTemperature.ValueSI;
                if (upperTemperature > 12344.9 && this._assay.FinalBoilingPoint.VType == AfamValueType.Value)
                    upperTemperature = this._assay.FinalBoilingPoint.ValueSI;

                if (upperTemperature > 704.4)
                    upperTemperature = 704.4;
            }

            int numberOfPoints = cutSet.Cuts.Count();
            SortedDictionary<double, double> theDict = new SortedDictionary<double, double>();

            IAfamPropertyInstance centroidPropertyInstance = this._assay.CreatePropertyInstance("CentroidBoilTemp");
            foreach (var cut in cutSet.Cuts)
            {
                if (this._wrapper.IsWholeCrude(cut))
                    continue;
                // Centroid re-cut per cut, replaced by the midpoint for micro assays; x outside 0
                // to 704.4 drops the cut.
                double x1 = this._wrapper.ReCutProperty(this._assay, centroidPropertyInstance, cut);
                if (this._assay.AssayType == AfamAssayType.MicroAssay)
                    x1 = ((cut.LowerTemperature.ValueSI + cut.UpperTemperature.ValueSI) / 2);
                if (x1 < 0)
                {
                    continue;
                }
                if (x1 > 704.4)
                {
                    continue;
                }
                double y1 = this._wrapper.ReCutPropertyMC(this._assay, this._property, cut);
                if (!theDict.ContainsKey(x1))
                    theDict.Add(x1, y1);
            }
            numberOfPoints = theDict.Count<KeyValuePair<double, double>>();
            double[] temperatures = new double[theDict.Count<KeyValuePair<double, double>>()];
            double[] properties = new double[theDict.Count<KeyValuePair<double, double>>()];

            for (int i = 0; i < theDict.Count<KeyValuePair<double, double>>(); i++)
            {
                properties[i] = theDict.ElementAt(i).Value;
                temperatures[i] = theDict.ElementAt(i).Key;
            }
            this._lowerTemperature.ValueSI = lowerTemperature;
            this._upperTemperature.ValueSI = upperTemperature;

            int numEmpties = 0;
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (properties[i] == FEMPTY)
                    continue;
                else
                    numEmpties++;
            }
            double[] x = new double[numEmpties];
            double[] y = new double[numEmpties];
            int k = 0;
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (properties[i] == FEMPTY)
                    continue;
                else
                {
                    x[k] = temperatures[i];
                    y[k] = properties[i];
                    k++;
                }
            }
            
            this._points = new PlotPoint[k];
            for (int i = 0; i < k; i++)
            {
                PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                plotPoint.Temperature.ValueSI = x[i];
                plotPoint.Value.ValueSI = y[i];
                this._points[i] = plotPoint;
            }

            this._numberOfPoints = k;
        }

        /// <summary>
        /// Fixed 21-slice version of CalculatePlotMC(int) that computes the plotted property itself
        /// on each slice. It returns 100 resampled points whenever at least one slice produced a
        /// value.
        /// </summary>
        private unsafe void CalculatePlotMC()
        {
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            this._lowerTemperature = plotPropertyInstance.CreatePropertyValue();
            this._upperTemperature = plotPropertyInstance.CreatePropertyValue();

            // The 21 slices give 20 equal steps after the first slice. Example: initTemperature 50
            // and upper 450 give a step of 20.
            int numberOfPoints = 21;
            double[] mLower = new double[numberOfPoints];
            double[] mUpper = new double[numberOfPoints];
            double lowerTemperature = this._cut.LowerTemperature.ValueSI;
            if (lowerTemperature < -12344.9 && this._assay.InitialBoilingPoint.VType == AfamValueType.Value)
                lowerTemperature = this._assay.InitialBoilingPoint.ValueSI;

            double upperTemperature = this._cut.UpperTemperature.ValueSI;
            if (upperTemperature > 12344.9 && this._assay.FinalBoilingPoint.VType == AfamValueType.Value)
                upperTemperature = this._assay.FinalBoilingPoint.ValueSI;

            double initTemperature = this._assay.MicroCuts.Cuts.Cuts.ElementAt(0).UpperTemperature.ValueSI;
            if (lowerTemperature >= initTemperature)
                initTemperature = lowerTemperature + 1;
            double deltaTemperature = (upperTemperature - initTemperature) / Convert.ToDouble(numberOfPoints - 1);
            for (int i = 0; i < numberOfPoints; i++)
            {
                if (i == 0)
                {
                    mLower[i] = lowerTemperature;
                    mUpper[i] = initTemperature;
                }
                else
                {
                    mLower[i] = initTemperature + (i - 1) * deltaTemperature;
                    mUpper[i] = initTemperature + i * deltaTemperature;
                }
            }

            this._lowerTemperature.ValueSI = lowerTemperature;
            this._upperTemperature.ValueSI = upperTemperature;
            this._numberOfPoints = numberOfPoints;
            double[] temperatures = new double[this._numberOfPoints];
            double[] properties = new double[this._numberOfPoints];
            IAfamPropertyValue pValue = this._property.CreatePropertyValue();
            int numEmpties = 0;
            for (int i = 0; i < this._numberOfPoints; i++)
            {
                IAfamCutDescription cutNow = this._assay.CreateCut();
                cutNow.LowerTemperature.SetValueSI(mLower[i]);
                cutNow.UpperTemperature.SetValueSI(mUpper[i]);
                this._wrapper.CalculateProperty(this._assay, cutNow, this._property, pValue);
                // numEmpties counts the slices that produced a value; if none did, _points stays
                // null and the count is 0.
                if (pValue.VType == AfamValueType.Value)
                {
                    properties[i] = pValue.ValueSI;
                    numEmpties++;
                }
                else
                {
                    properties[i] = FEMPTY;
                }
                if (this._property.Property.Name.Contains("KinematicViscosity") ||
                    this._property.Property.Name.Contains("DynamicViscosity"))
                {
                    properties[i] = this._wrapper.PC_ViscosityIndex3(properties[i]);
                }
                temperatures[i] = (mLower[i] + mUpper[i]) / 2.0;

            }
            if (numEmpties == 0)
            {
                this._numberOfPoints = 0;
                this._points = null;
                return;
            }
            double[] xi = new double[defaultNumberOfPointsMC];
            double[] eqi = new double[defaultNumberOfPointsMC];
            lowerTemperature = temperatures[0];
            double deltaT = (temperatures[_numberOfPoints-1] - lowerTemperature) / Convert.ToDouble(defaultNumberOfPointsMC);
            for (int i = 0; i < defaultNumberOfPointsMC; i++)
            {
                xi[i] = lowerTemperature + i * deltaT;
            }
            fixed (double* pTemperatures = temperatures, pProperties = properties, pXi = xi, pEqi = eqi)
            {
                // All 21 slice midpoints and values are passed to the spline in slice order.
                this._wrapper.PC_Simple_spline(this._numberOfPoints, pTemperatures, pProperties, defaultNumberOfPointsMC, pXi, pEqi);
            }
            if (this._property != null &&
                (this._property.Property.Name.Contains("KinematicViscosity") ||
                this._property.Property.Name.Contains("DynamicViscosity")))
            {
                for (int i = 0; i < defaultNumberOfPointsMC; i++)
                {
                    eqi[i] = this._wrapper.PC_ViscosityFromIndex3Mix(eqi[i]);
                }
            }
            this._points = new PlotPoint[defaultNumberOfPointsMC];
            for (int i = 0; i < defaultNumberOfPointsMC; i++)
            {
                PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                plotPoint.Temperature.ValueSI = xi[i];
                plotPoint.Value.ValueSI = eqi[i];
                this._points[i] = plotPoint;
            }

            this._numberOfPoints = defaultNumberOfPointsMC;
        }



        /// <summary>
        /// Builds a TBP curve for a whole-crude cut by joining light-component yields with the
        /// cumulative micro-cut yields. Component yields come from re-cutting the assay from the
        /// initial boiling point up to each listed temperature. Temperature is treated as a
        /// function of cumulative yield and evaluated by PC_Blend_Linear on a percent grid bounded
        /// by the assay's IBPOption and FBPOption. The property name chooses mass or volume yield.
        /// </summary>
        private unsafe void DistillationPlotTBP()
        {
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            this._lowerTemperature = plotPropertyInstance.CreatePropertyValue();
            this._upperTemperature = plotPropertyInstance.CreatePropertyValue();
            // Names paired by position with componentTemperatures; below, only their count is
            // read.
            string[] components = { "HYDROGEN",
                "NITROGEN",
                "CARBON-MONOXIDE",
                "OXYGEN",
                "METHANE",
                "ETHYLENE",
                "ETHANE",
                "HYDROGEN-CHLORIDE",
                "CARBON-DIOXIDE",
                "HYDROGEN-SULFIDE",
                "PROPYLENE",
                "PROPANE",
                "AMMONIA",
                "ISOBUTANE",
                "ISOBUTYLENE",
                "1-BUTENE",
                "1,3-BUTADIENE",
                "N-BUTANE",
                "TRANS-2-BUTENE",
                "CIS-2-BUTENE",
                "2,2-DIMETHYL-PROPANE",
                "HYDROGEN-FLUORIDE",
                "3-METHYL-1-BUTENE",
                "ISOPENTANE",
                "1-PENTENE",
                "PENTYLENES",
                "2-METHYL-1-BUTENE",
                "2-METHYL-1,3-BUTADIENE"
            };
            // Ascending order, so the search for startIndex can stop at the first entry at or
            // above the initial boiling point.
            double[] componentTemperatures = { -252.5952,
            -195.8002,
            -191.4504,
            -182.9504,
            -161.5250,
            -103.7510,
            -88.6000,
            -85.0500,
            -78.5520,
            -59.6520,
            -47.7510,
            -42.1020,
            -33.4510,
            -11.7300,
            -6.8510,
            -6.2520,
            -4.4500,
            -0.5020,
            0.8770,
            3.7170,
            9.4980,
            19.8500,
            20.0540,
            27.8780,
            29.9460,
            29.9610,
            31.1530,
            34.0540
            };

            // Any name without Distillation Mass selects the volume yield column.
            string distYield = "CutYieldByWt";
            if (this._property.Property.Name.Contains("Distillation Mass"))
                distYield = "CutYieldByWt";
            else
                distYield = "CutYieldByVol";

            int idxCutYield = -1;
            IAfamPropertyInstance dataPropertyInstance = null;
            if (this._assay.MicroCuts.Properties.PropertyInstancesForProperty(distYield).Any())
            {
                dataPropertyInstance = this._assay.MicroCuts.Properties.PropertyInstancesForProperty(distYield).First();
                idxCutYield = this._assay.MicroCuts.Properties.IndexOf(dataPropertyInstance);
            }
            // With no yield column the method returns, leaving _points null.
            if (idxCutYield < 0)
                return;
            int numberOfCuts = this._assay.MicroCuts.Cuts.Cuts.Count();
            int numberOfComponents = components.Count();
            double[] yields = new double[numberOfCuts];
            double[] temperature = new double[numberOfCuts];
            double totalYield = 0;
            // yields holds the running total of positive micro-cut yields, paired with each cut's
            // upper temperature. Example: cut yields 2, 3 and empty give 2, 5 and 5.
            for (int i = 0; i < numberOfCuts; i++)
            {
                var cut = this._assay.MicroCuts.Cuts[i];
                temperature[i] = cut.UpperTemperature.ValueSI;

                if (this._assay.MicroCuts[i, idxCutYield] != null &&
                    this._assay.MicroCuts[i, idxCutYield].VType == AfamValueType.Value &&
                    this._assay.MicroCuts[i, idxCutYield].ValueSI > 0)
                    totalYield = totalYield + this._assay.MicroCuts[i, idxCutYield].ValueSI;
                yields[i] = totalYield;
            }
            int totalCount = numberOfComponents + numberOfCuts;
            // startIndex is the first component at or above the initial boiling point; it stays 0
            // when every component lies below it.
            double initBP = this._assay.InitialBoilingPoint.ValueSI;
            int startIndex = 0;
            for (int i = 0; i < components.Count(); i++)
            {
                if (initBP <= componentTemperatures[i])
                {
                    startIndex = i;
                    break;
                }
            }
            double[] componentYields = new double[numberOfComponents];
            // Each component yield is a re-cut from the initial boiling point to just above the
            // component temperature, so the values are cumulative; entries before startIndex stay
            // 0.
            for (int i = startIndex; i < components.Count(); i++)
            {
                IAfamCutDescription cutComponent = this._assay.CreateCut();
                cutComponent.LowerTemperature.ValueSI = initBP;
                cutComponent.UpperTemperature.ValueSI = componentTemperatures[i] + 0.001;
                cutComponent.Name = "le" + i.ToString();
                componentYields[i] = this._wrapper.ReCutProperty(this._assay, dataPropertyInstance, cutComponent);
            }
            List<double> componentYieldList = new List<double>();
            List<double> componentTemperatureList = new List<double>();
            int numComponents = 0;
            for (int i = startIndex; i < numberOfComponents; i++)
            {
                // At a nonzero startIndex the previous component is added as an anchor. Its yield
                // was never computed and is 0, which gives a zero-yield point below the initial
                // boiling point.
                if (i == startIndex && i != 0)
                {
                    componentYieldList.Add(componentYields[i - 1]);
                    componentTemperatureList.Add(componentTemperatures[i - 1]);
                }
                // Component 0 is never added itself, and a component whose yield equals the
                // previous one is skipped so the yields stay distinct.
                if (i == 0)
                    continue;
                if (i != 0 && componentYields[i] == componentYields[i - 1])
                    continue;
                componentYieldList.Add(componentYields[i]);
                componentTemperatureList.Add(componentTemperatures[i]);
            }
            // Micro-cut totals follow the components; the list stops at the first repeated total
            // at or above 100, cutting off a flat tail at full yield.
            for (int i = 0; i < numberOfCuts; i++)
            {
                if (i != 0 && yields[i] == yields[i - 1] && yields[i] >= 100)
                {
                    break;
                }
                componentYieldList.Add(yields[i]);
                componentTemperatureList.Add(temperature[i]);
            }
            totalCount = componentYieldList.Count();
            double[] componentYields1 = new double[totalCount];
            double[] componentTemperatures1 = new double[totalCount];
            for (int i = 0; i < totalCount; i++)
            {
                componentYields1[i] = componentYieldList[i];
                componentTemperatures1[i] = componentTemperatureList[i];
            }
            // Temperatures below the first entry are raised to it, so no point lies below the
            // starting temperature.
            for (int i = 1; i < totalCount; i++)
            {
                if (componentTemperatures1[i] == FEMPTY)
                    continue;
                if (componentTemperatures1[i] < componentTemperatures1[0])
                    componentTemperatures1[i] = componentTemperatures1[0];
            }
            int numEmpties1 = 0;
            for (int i = 0; i < totalCount; i++)
            {
                if (componentTemperatures1[i] == FEMPTY)
                    continue;
                else
                    numEmpties1++;
            }
            double[] x1 = new double[numEmpties1];
            double[] y1 = new double[numEmpties1];
            int k1 = 0;
            for (int i = 0; i < totalCount; i++)
            {
                if (componentTemperatures1[i] == FEMPTY)
                    continue;
                else
                {
                    // x holds cumulative yield and y temperature, so the blend below returns
                    // temperatures for given percents.
                    x1[k1] = componentYields1[i];
                    y1[k1] = componentTemperatures1[i];
                    k1++;
                }
            }
            #region apply tbp spline
            // idxLowerPoint is the first grid index whose percent 100*i/159 exceeds IBPOption, and
            // idxUpperPoint the last below FBPOption. Example: IBPOption 0.5 and FBPOption 99.5
            // give 1 and 158, so 160 points in all.
            int idxLowerPoint = 0;
            int idxUpperPoint = defaultNumberOfPoints - 1;
            // find lower bound point to apply spline
            for (int i = 0; i < defaultNumberOfPoints; i++)
            {
                if (100.0 * i / (defaultNumberOfPoints - 1) > this._assay.IBPOption)
                {
                    idxLowerPoint = i;
                    break;
                }
            }
            // find upper bound to apply spline
            for (int i = defaultNumberOfPoints - 1; i > -1; i--)
            {
                if (100.0 * i / (defaultNumberOfPoints-1) < this._assay.FBPOption)
                {
                    idxUpperPoint = i;
                    break;
                }
            }
            // Two extra entries beyond the kept grid span hold the exact IBPOption and FBPOption
            // percents.
            int numPointsTbp = idxUpperPoint - idxLowerPoint + 3;
            double[] xTbp = new double[numPointsTbp];
            double[] yTbp = new double[numPointsTbp];
            xTbp[0] = this._assay.IBPOption;
            for (int i = 1; i < numPointsTbp - 1; i++)
            {
                xTbp[i] = 100.0 * (i + idxLowerPoint - 1) / (defaultNumberOfPoints-1);
            }
            xTbp[numPointsTbp - 1] = this._assay.FBPOption;
            fixed (double* pX1 = x1, pY1 = y1, pXTbp = xTbp, pYTbp = yTbp)
            {
                // yTbp is read afterward as the temperature at each xTbp percent; FEMPTY results
                // are dropped below.
                this._wrapper.PC_Blend_Linear(numEmpties1, pX1, pY1, numPointsTbp, pXTbp, pYTbp);
            }
            List<PlotPoint> listPlotPoints = new List<PlotPoint>();
            for (int i = 0; i < numPointsTbp; i++)
            {
                if (yTbp[i] == FEMPTY)
                    continue;
                else
                {
                    PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                    // With a Temperature unit dimension the computed temperature goes to
                    // Temperature and the percent to Value; otherwise Temperature holds the
                    // percent and Value the temperature.
                    if (this._property.Property.UnitDimensionName == "Temperature")
                    {
                        plotPoint.Temperature.ValueSI = yTbp[i];
                        plotPoint.Value.ValueSI = xTbp[i];
                    }
                    else
                    {
                        plotPoint.Temperature.ValueSI = xTbp[i];
                        plotPoint.Value.ValueSI = yTbp[i];
                    }
                    listPlotPoints.Add(plotPoint);
                }
            }
            this._points = listPlotPoints.ToArray();
            this._numberOfPoints = this._points.Count();
            // Bounds come from the first and last kept points; an empty result makes these index
            // reads throw.
            this._lowerTemperature.ValueSI = this._points[0].Temperature.ValueSI;
            this._upperTemperature.ValueSI = this._points[this._numberOfPoints - 1].Temperature.ValueSI;
            #endregion
        }

        /// <summary>
        /// Samples this cut's distillation property at 96 parameter values, fits them and resamples
        /// on 160 percents from 0 to 100. The first 50 samples step by 0.2 from 0 to about 9.8, and
        /// the remaining 46 step by 2 from about 10 to 100.
        /// </summary>
        private unsafe void DistillationPlot()
        {
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            this._lowerTemperature = plotPropertyInstance.CreatePropertyValue();
            this._upperTemperature = plotPropertyInstance.CreatePropertyValue();
            int numEvaluations = 96;
            int numY = 50;
            double deltaYlow = 2;
            double deltaYhigh = 0.2;
            double[] testX = { 0, 5, 10, 30, 50, 70, 90, 95, 100 };

            double testY = 0;
            IAfamPropertyInstance propertyInstance = this._assay.CreatePropertyInstance(_property.Property.Name);
            IAfamPropertyValue cutValue = this._property.CreatePropertyValue();
            propertyInstance.Method = _property.Method;
            double[] x = new double[numEvaluations];
            double[] y = new double[numEvaluations];
            for (int i = 0; i < numY; i++)
            {
                propertyInstance.Parameter.ValueSI = testY;
                // One instance is reused for all samples, with its Method copied from the plotted
                // property; each sample re-cuts this cut with the parameter set to testY.
                double yData = this._wrapper.ReCutProperty(this._assay, propertyInstance, this._cut);
                x[i] = testY;
                y[i] = yData;
                testY = testY + deltaYhigh;
            }
            for (int i = numY; i < numEvaluations; i++)
            {
                propertyInstance.Parameter.ValueSI = testY;
                double yData = this._wrapper.ReCutProperty(this._assay, propertyInstance, this._cut);
                x[i] = testY;
                y[i] = yData;
                testY = testY + deltaYlow;
            }
            // Later values below the first are raised to it; FEMPTY entries are left for the
            // filter.
            for (int i = 1; i < numEvaluations; i++)
            {
                if (y[i] == FEMPTY)
                    continue;
                if (y[i] < y[0])
                    y[i] = y[0];
            }

            double[] xi = new double[defaultNumberOfPoints];
            double[] eqi = new double[defaultNumberOfPoints];
            for (int i = 0; i < defaultNumberOfPoints; i++)
            {
                // Percent grid of 160 points from 0 to 100 inclusive, with a step of 100/159.
                xi[i] = 100.0 * i / 159.0;
            }
            int numEmpties = 0;
            for (int i = 0; i < numEvaluations; i++)
            {
                if (y[i] == FEMPTY)
                    continue;
                else
                    numEmpties++;
            }
            double[] x1 = new double[numEmpties];
            double[] y1 = new double[numEmpties];
            int k = 0;
            for (int i = 0; i < numEvaluations; i++)
            {
                if (y[i] == FEMPTY)
                    continue;
                else
                {
                    x1[k] = x[i];
                    y1[k] = y[i];
                    k++;
                }
            }
            fixed (double* pX1 = x1, pY1 = y1, pXi = xi, pEqi = eqi)
            {
                this._wrapper.PC_Simple_spline(numEmpties, pX1, pY1, defaultNumberOfPoints, pXi, pEqi);
            }
            this._points = new PlotPoint[defaultNumberOfPoints];

            List<PlotPoint> listPlotPoints = new List<PlotPoint>();
            for (int i = 0; i < defaultNumberOfPoints; i++)
            {
                // Values below -273.15 are dropped, which also removes FEMPTY entries.
                if (eqi[i] < -273.15)
                    continue;
                else
                {
                    PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                    // With a Temperature unit dimension the fitted value is the temperature and
                    // the percent the value; otherwise the percent goes to Temperature.
                    if (this._property.Property.UnitDimensionName == "Temperature")
                    {
                        plotPoint.Temperature.ValueSI = eqi[i];
                        plotPoint.Value.ValueSI = xi[i];
                    }
                    else
                    {
                        plotPoint.Temperature.ValueSI = xi[i];
                        plotPoint.Value.ValueSI = eqi[i];
                    }
                    listPlotPoints.Add(plotPoint);
                }
            }

            this._points = listPlotPoints.ToArray();
            this._numberOfPoints = listPlotPoints.Count;
            // Assumes at least one point survives, since _points[0] is read.
            this._lowerTemperature.ValueSI = this._points[0].Temperature.ValueSI;
            this._upperTemperature.ValueSI = this._points[this._numberOfPoints - 1].Temperature.ValueSI;
        }

        /// <summary>
        /// Hands the molecular-characterization distillation curve to MCPlotDistillation, choosing
        /// Vol when the property description contains Vol and Mass otherwise, then copies the two
        /// lists into points in order.
        /// </summary>
        private void DistillationPlotMC()
        {
            var plotPropertyInstance = this._assay.CreatePropertyInstance("Temperature");
            this._lowerTemperature = plotPropertyInstance.CreatePropertyValue();
            this._upperTemperature = plotPropertyInstance.CreatePropertyValue();

            List<double> yield = new List<double>();
            List<double> temperature = new List<double>();
            string option = "Mass";
            if (this._property.Description.Contains("Vol"))
                option = "Vol";
            this._wrapper.MCPlotDistillation(this._assay, this._cut, option, out yield, out temperature);

            this._points = new PlotPoint[yield.Count<double>()];
            for (int i = 0; i < yield.Count<double>(); i++)
            {
                PlotPoint plotPoint = new PlotPoint(this._assay, this._property, plotPropertyInstance);
                // Both branches assign the same way: Temperature from the temperature list and
                // Value from the yield list.
                if (this._property.Property.UnitDimensionName == "Temperature")
                {
                    plotPoint.Temperature.ValueSI = temperature[i];
                    plotPoint.Value.ValueSI = yield[i];
                }
                else
                {
                    plotPoint.Temperature.ValueSI = temperature[i];
                    plotPoint.Value.ValueSI = yield[i];
                }
                this._points[i] = plotPoint;
            }

            this._numberOfPoints = yield.Count();
            // Bounds are the first and last temperatures returned; First and Last throw on an
            // empty list.
            this._lowerTemperature.ValueSI = temperature.First();
            this._upperTemperature.ValueSI = temperature.Last();
        }

        /// <summary>
        /// Arithmetic mean of the cut bounds; a cut from 100 to 150 gives 125.
        /// </summary>
        private double CutMidPoint(IAfamCutDescription cut)
        {
            return (cut.LowerTemperature.ValueSI + cut.UpperTemperature.ValueSI) / 2;
        }
    }
}
