/*
 * Re-cuts an assay's property tables, works out single property values for cuts, and fits curves
 * through paired temperature and property points. ReCut makes sure ABML is initialized for the
 * length of the re-cut and fills IBP/FBP when either is unspecified. It then re-cuts the standard
 * table and, for molecular characterization assays, the MC table, and uninitializes ABML only if
 * it started it. The curve helpers copy lists into stack buffers and pass them to Blend_spline,
 * Blend_Linear or pc_LineFit1, and they report success when the output count matches the target
 * count. GetCutFitDataFromAssay collects per-cut fit data from the merged raw data and appends
 * yield cuts built from distillation data through GetDistillationDataFromAssay2, while
 * GetValidCutsFromAssay picks a weight or volume basis for the valid cuts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : Infrastructure.IAfamCalculateAssay
    {
        /// <summary>
        /// The molecular characterization flag is checked first, so an MC assay goes to
        /// ReCutPropertyMC even when the cut is null. Otherwise a null cut is evaluated directly
        /// through EvaluateProp with an empty name, a null argument, FEMPTY and -1, and a real cut
        /// goes to ReCutProperty.
        /// </summary>
        public double ReCutPropertyCheckMC(Infrastructure.IAfamAssay assay, Infrastructure.IAfamPropertyInstance inst, CutInfo cutInfo)
        {
            Infrastructure.IAfamCutDescription _myCut = cutInfo._myCut;
            if (assay.MolecularCharacterization)
                return ReCutPropertyMC(assay, inst, _myCut);
            if (_myCut == null)
                return EvaluateProp(inst, cutInfo, "", null, FEMPTY, -1);

            return ReCutProperty(assay, inst, _myCut);
        }

        /// <summary>
        /// ABML is brought up before any re-cutting and taken down afterwards, so both RecutTable
        /// and RecutTableMC run with it initialized whenever myABML is set.
        /// </summary>
        public void ReCut(Infrastructure.IAfamAssay assay, Infrastructure.IAfamPropertiesForCutsTable target)
        {
            bool isAbmlInit = false;
            bool isAbmlNewInit = false;
            bool flag = false;
            // When myABML is null, neither flag is set, so no initialization or uninitialization
            // happens.
            if (myABML != null)
            {
                flag = myABML.ABML_IsInitialized();
                if (!flag)
                {
                    isAbmlInit = myABML.ABML_Initialization();
                    isAbmlNewInit = true;
                }
                else
                    isAbmlInit = true;
            }
            // If either boundary is unspecified, both are recalculated before re-cutting, so
            // RecutTable always sees an IBP and an FBP.
            if(assay.InitialBoilingPoint.VType == Infrastructure.AfamValueType.NotSpecified
           || assay.FinalBoilingPoint.VType == Infrastructure.AfamValueType.NotSpecified)
                CalculateIBPFBP(assay);
            RecutTable(assay, target);
            // The MC table is re-cut after the standard table, so it runs against the already
            // re-cut target.
            if (assay.MolecularCharacterization)
            {
                RecutTableMC(assay, target);
            }
            // isAbmlNewInit is set whenever initialization was attempted, whatever its result, so
            // an attempt made here is matched by uninitialization as long as myABML is still set.
            // An ABML that was already initialized is left as it was.
            if (isAbmlNewInit && myABML != null)
            {
                myABML.ABML_Uninitialization();
            }
        }
        public bool ReCharacterizeProperty(Infrastructure.IAfamAssay assay, Infrastructure.IAfamPropertyInstance property)
        {
            // ViscosityHandler is reset to -1 before characterizing by property name. The method
            // reports true regardless of the outcome.
            ViscosityHandler = -1;
            CharacterizeProperty(assay, property.Property.Name);
            return true;
        }
        public bool CalculateProperty(Infrastructure.IAfamAssay assay, Infrastructure.IAfamCutDescription cut, Infrastructure.IAfamPropertyInstance property, Infrastructure.IAfamPropertyValue value)
        {
            // As in ReCharacterizeProperty, ViscosityHandler is reset first so the calculation
            // starts without a previous handler.
            ViscosityHandler = -1;
            double d = FEMPTY;
            if (assay.MolecularCharacterization)
            {
                // MC assays that come from a library and are not being edited use the standard
                // ReCutProperty path. Only other MC assays use ReCutPropertyMC.
                if (assay.IsFromLibrary && !assay.IsEditInput)
                    d = ReCutProperty(assay, property, cut);
                else
                    d = ReCutPropertyMC(assay, property, cut);
            }
            else
                d = ReCutProperty(assay, property, cut);
            // A FEMPTY result means no value, so false is returned and value is left unchanged.
            if (d == FEMPTY) return false;
            value.ValueSI = d;
            return true;
        }
        public Infrastructure.IAfamPlot PlotProperty(Infrastructure.IAfamAssay assay, Infrastructure.IAfamCutDescription cut, Infrastructure.IAfamPropertyInstance property)
        {
            // The returned plot keeps references to this wrapper, the assay, the cut and the
            // property, and does its calculating through them.
            return new PlotCalculator(this, assay, cut, property);
        }

        /// <summary>
        /// Unequal input counts return false with an empty PropVal. Success means the spline
        /// produced exactly one value per target temperature. Because CallHYSYSSpline returns an
        /// empty list for fewer than 3 points or targets, 2 targets give false, but an empty Temp
        /// list gives true with an empty result.
        /// </summary>
        public bool GenerateCurve(List<double> InputTemp, List<double> InputProp, List<double> Temp, out List<double> PropVal)
        {
            PropVal = new List<double>();
            bool retflag = false;
            if (InputTemp.Count() != InputProp.Count())
            {
                return retflag;
            }
            CallHYSYSSpline(InputTemp, InputProp, Temp, out PropVal);

            if (PropVal != null &&
                PropVal.Count() == Temp.Count())
                retflag = true;

            return retflag;
        }
        
        /// <summary>
        /// Copies each list into a stackalloc buffer that lives only for this call, so stack use
        /// grows with the list sizes. bt.Count is passed as the point count, so propvalue must be
        /// at least as long as bt, which GenerateCurve ensures by requiring equal counts.
        /// </summary>
        static unsafe void CallHYSYSSpline(List<double> bt, List<double> propvalue, List<double> midtemp, out List<double> microcutsprop)
        {
            microcutsprop = new List<double>();
            // With fewer than 3 property points or fewer than 3 target temperatures, the output
            // stays empty and Blend_spline is not called.
            if (propvalue.Count < 3 || midtemp.Count < 3) return;
            double* lpTemp = stackalloc double[midtemp.Count];
            for (int i = 0; i < midtemp.Count; i++) lpTemp[i] = midtemp[i];
            double* lpProp = stackalloc double[propvalue.Count];
            for (int i = 0; i < propvalue.Count; i++) lpProp[i] = propvalue[i];
            double* lpByPt = stackalloc double[bt.Count];
            for (int i = 0; i < bt.Count; i++) lpByPt[i] = bt[i];
            double* lpNewProp = stackalloc double[midtemp.Count];
            // Arguments go in this order: point count, x values, y values, target count, target x
            // values, output buffer. The output buffer has one slot per target temperature.
            Blend_spline(bt.Count, lpByPt, lpProp, midtemp.Count, lpTemp, lpNewProp);
            for (int n = 0; n < midtemp.Count; n++)
                microcutsprop.Add(lpNewProp[n]);
        }

        /// <summary>
        /// Pairs the lists by index, so InputProp must have at least as many items as InputTemp.
        /// OrderBy is a stable sort, so points with equal temperatures keep their input order.
        /// </summary>
        private List<(double Temperature , double Viscosity)> SortForLinearFit(List<double> InputTemp, List<double> InputProp)
        {
            var l1 = new List<(double Temperature, double Viscosity)>();
            for (var i = 0; i < InputTemp.Count; i++)
            { 
                l1.Add((InputTemp[i], InputProp[i])); 
            }
            l1 = l1.OrderBy(pair => pair.Temperature).ToList();
            return l1;
        }
        /// <summary>
        /// Linear fitting for visocity increased or decreased
        /// </summary>
        public bool GenerateLinearCurveViscosity(Infrastructure.IAfamAssay assay, List<double> InputTemp, List<double> InputProp, List<double> Temp, out List<double> PropVal)
        {
            // The increasing filter is applied only when the assay's viscosity option is
            // AfamDefaultIncrease. Fitting is always done with linear interpolation here.
            bool isIncrease = assay.AdvSetting.ViscosityOption == Infrastructure.ViscosityFitOption.AfamDefaultIncrease;
            return GenerateLinearCurve(InputTemp, InputProp, Temp, out PropVal, isIncrease, true);
        }
        /// <summary>
        /// Linear fitting
        /// </summary>
        public bool GenerateLinearCurve(List<double> InputTemp, List<double> InputProp, List<double> Temp, out List<double> PropVal, bool isIncrease = false, bool linearFit = true)
        {
            // PropVal starts empty, so a mismatch or a failed fit returns false with an empty list
            // rather than null.
            PropVal = new List<double>();
            bool retflag = false;
            if (InputTemp.Count() != InputProp.Count())
            {
                return retflag;
            }
            var l1 = SortForLinearFit(InputTemp, InputProp);
            var linePointTemperature = new List<double>();
            var linePointProp = new List<double>();
            // The first sorted point is always kept. A later point is dropped if its temperature
            // equals the previous sorted point's, whatever isIncrease is, because && binds tighter
            // than ||. When isIncrease is set, a point is also dropped if its viscosity is not
            // above the previous sorted point's. For example, viscosities 5, 3, 4 in temperature
            // order keep 5 and 4: 3 is dropped because 3 <= 5, and 4 is kept because 4 > 3.
            for (var i = 0; i < l1.Count; i++)
            {
                if (i == 0)
                {
                    linePointTemperature.Add(l1[i].Temperature);
                    linePointProp.Add(l1[i].Viscosity);
                    continue;
                }
                if (isIncrease && l1[i].Viscosity <= l1[i - 1].Viscosity || l1[i].Temperature == l1[i - 1].Temperature)
                    continue;
                linePointTemperature.Add(l1[i].Temperature);
                linePointProp.Add(l1[i].Viscosity);
            }
            // linearFit chooses piecewise interpolation through the kept points. Otherwise a
            // single least-squares line is fitted through them.
            if (linearFit)
                CallHYSYSLinear(linePointTemperature, linePointProp, Temp, out PropVal);
            else
                HysysLinearRegression(linePointTemperature, linePointProp, Temp, out PropVal);
            // Fewer than 3 kept points leave PropVal empty, so the result is false unless Temp is
            // also empty.
            if (PropVal != null && PropVal.Count() == Temp.Count())
                retflag = true;

            return retflag;
        }
        static unsafe void CallHYSYSLinear(List<double> bt, List<double> propvalue, List<double> midtemp, out List<double> microcutsprop)
        {
            microcutsprop = new List<double>();
            // Unlike the spline path, only the point count is checked here, so fewer than 3 target
            // temperatures are still interpolated.
            if (propvalue.Count < 3) return;
            double* lpTemp = stackalloc double[midtemp.Count];
            for (int i = 0; i < midtemp.Count; i++) lpTemp[i] = midtemp[i];
            double* lpProp = stackalloc double[propvalue.Count];
            for (int i = 0; i < propvalue.Count; i++) lpProp[i] = propvalue[i];
            double* lpByPt = stackalloc double[bt.Count];
            for (int i = 0; i < bt.Count; i++) lpByPt[i] = bt[i];
            double* lpNewProp = stackalloc double[midtemp.Count];
            Blend_Linear(bt.Count, lpByPt, lpProp, midtemp.Count, lpTemp, lpNewProp);
            for (int n = 0; n < midtemp.Count; n++)
                microcutsprop.Add(lpNewProp[n]);
        }
        /// <summary>
        /// The standard linear regression from physical property calculation
        /// </summary>
        private static unsafe void HysysLinearRegression(List<double> bt, List<double> propValue, List<double> midtemp, out List<double> microcutsprop)
        {
            // Requires at least 3 points and at least 3 target temperatures, otherwise the result
            // stays empty.
            microcutsprop = new List<double>();
            if (propValue.Count < 3 || midtemp.Count < 3)
                return;
            double* lpX = stackalloc double[bt.Count];
            for (int i = 0; i < bt.Count; i++)
                lpX[i] = bt[i];
            double* lpY = stackalloc double[propValue.Count];
            for (int i = 0; i < propValue.Count; i++)
                lpY[i] = propValue[i];
            double slope, intercept, corcoeff;
            // The outputs are set to FEMPTY before being passed by reference to pc_LineFit1, which
            // fills in the slope, intercept and correlation.
            slope = intercept = corcoeff = FEMPTY;
            pc_LineFit1(bt.Count, lpX, lpY, ref slope, ref intercept, ref corcoeff);
            // Each target is evaluated on the fitted line. For example, slope 2 and intercept 1
            // give 21 at a target of 10.
            for (int n = 0; n < midtemp.Count; n++)
                microcutsprop.Add(slope * midtemp[n] + intercept);
        }
        /// <summary>
        /// Check whether the assay by weight or volume
        /// </summary>
        internal List<Infrastructure.IAfamCutDescription> GetValidCutsFromAssay(Infrastructure.IAfamAssay assay, ref bool byWt, ref bool byVol)
        {
            // The cut bounds are compared in °C, because the IBP, FBP and Tol constants below are
            // checked against values in that unit.
            var theUnit = _unitTable.FindDimension("Temperature").FindValue("C");
            string cutTableName = "MyIndependentCuts";
            Infrastructure.IAfamPropertiesForCutsTable cutTable = null;
            // A working table named MyIndependentCuts is filled from the merged raw data.
            // Overlapping cuts are then removed through a separate wrapper instance, so this
            // wrapper's own state is left alone.
            cutTable = assay.CreatePropertiesForCutsTable(cutTableName);
            cutTable.MergeAndOverwrite(assay.MergedRawData);
            PropCalculatorWrapper wrapper = new PropCalculatorWrapper();
            wrapper.RemoveOverlappingCuts(cutTable);

            List<Infrastructure.IAfamCutDescription> theCuts = new List<Infrastructure.IAfamCutDescription>();
            int numVol = 0;
            int numWt = 0;
            // Yields are counted per specified value, not per cut, so a cut that carries two
            // CutYieldByWt instances adds 2 to numWt.
            foreach (Infrastructure.IAfamCutDescription c in cutTable.Cuts.Cuts)
            {
                IEnumerable<KeyValuePair<Infrastructure.IAfamPropertyInstance, Infrastructure.IAfamPropertyValue>> c_values = cutTable.ValuesForCut(c);
                foreach (KeyValuePair<Infrastructure.IAfamPropertyInstance, Infrastructure.IAfamPropertyValue> each_v in c_values)
                {
                    string propName = each_v.Key.Property.Name;
                    if (each_v.Value.VType == Infrastructure.AfamValueType.NotSpecified)
                        continue;
                    if (propName.Equals("CutYieldByWt"))
                        numWt++;
                    else if (propName.Equals("CutYieldByVol"))
                        numVol++;
                }
                // The whole-range cut, with its lower bound at IBP and upper bound at FBP within
                // Tol, is left out of the result. Its yields are still counted because counting
                // happens first.
                if (Math.Abs(c.LowerTemperature.GetValueInUnits(theUnit) - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol && Math.Abs(c.UpperTemperature.GetValueInUnits(theUnit) - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                    continue;
                theCuts.Add(c);
            }
            // A basis is flagged only when its count equals the number of cuts. byWt and byVol are
            // ref parameters that are not reset here, so values passed in by the caller carry
            // through.
            if (numWt == cutTable.Cuts.Cuts.Count() && numWt != 0)
            {
                byWt = true;
            }
            if (numVol == cutTable.Cuts.Cuts.Count() && numVol != 0)
            {
                byVol = true;
            }
            // Ties are broken when both flags or neither flag is set. More volume values choose
            // volume; otherwise weight is chosen, including equal counts. For example, numWt 3 and
            // numVol 3 give weight.
            if (byWt == byVol)
            {
                if (numVol > numWt)
                {
                    byVol = true;
                    byWt = false;
                }
                else
                {
                    byWt = true;
                    byVol = false;
                }
            }
            ArrangeValidCuts(theCuts, byWt, assay);
            return theCuts;
        }
        public List<CutFitData> GetCutFitDataFromAssay(Infrastructure.IAfamAssay assay, bool[] propIncl)
        {
            Infrastructure.IAfamUnitValue theUnit = _unitTable.FindDimension("Temperature").FindValue("C");
            double val;
            List<CutFitData> lcutData = new List<CutFitData>();
            List<string> lcaData = new List<string>();
            bool isFlash = false;

            // A bulk table with exactly one cut is scanned, and the names of its properties whose
            // value is DefinitelyBad are collected in lcaData. Any such name marks the assay as
            // flash.
            Infrastructure.IAfamPropertiesForCutsTable bulkyTable = assay.FlashAssay?.BulkTable;
            if (assay.FlashAssay != null && bulkyTable != null &&
                bulkyTable.Properties != null && bulkyTable.Properties.Length > 0 &&
                bulkyTable.Cuts != null && bulkyTable.Cuts.Cuts.Count() == 1)
            {
                foreach (Infrastructure.IAfamPropertyInstance pinst in bulkyTable.Properties.PropertyInstances)
                {
                    Infrastructure.IAfamCutDescription cut = bulkyTable.Cuts.Cuts.FirstOrDefault();
                    if (bulkyTable[cut, pinst] != null && bulkyTable[cut, pinst].VType == Infrastructure.AfamValueType.DefinitelyBad)
                        lcaData.Add(pinst.Property.Name);
                }
            }
            if (lcaData.Count() > 0)
                isFlash = true;

            Infrastructure.IAfamPropertiesForCutsTable distiTable = assay.FlashAssay?.DistillationTable;
            int distiPpts = 0;
            // The assay is also treated as flash when more than 3 properties in a single-cut
            // distillation table are DefinitelyBad.
            if (assay.FlashAssay != null && distiTable != null &&
                distiTable.Properties != null && distiTable.Properties.Length > 0 &&
                distiTable.Cuts != null && distiTable.Cuts.Cuts.Count() == 1)
            {
                foreach (Infrastructure.IAfamPropertyInstance pinst in distiTable.Properties.PropertyInstances)
                {
                    Infrastructure.IAfamCutDescription cut = distiTable.Cuts.Cuts.FirstOrDefault();
                    if (distiTable[cut, pinst] != null && distiTable[cut, pinst].VType == Infrastructure.AfamValueType.DefinitelyBad)
                        distiPpts++;
                }
            }
            if (distiPpts > 3)
                isFlash = true;
            foreach (Infrastructure.IAfamCutDescription cut in assay.MergedRawData.Cuts.Cuts)
            {
                IEnumerable<KeyValuePair<Infrastructure.IAfamPropertyInstance, Infrastructure.IAfamPropertyValue>> values = assay.MergedRawData.ValuesForCut(cut);
                // Cuts without both temperature bounds are skipped, and the bounds are kept in SI
                // units.
                if (cut.LowerTemperature.VType == Infrastructure.AfamValueType.NotSpecified ||
                    cut.UpperTemperature.VType == Infrastructure.AfamValueType.NotSpecified)
                    continue;
                double byPoint = cut.LowerTemperature.ValueSI;
                double bypoint1 = cut.UpperTemperature.ValueSI;
                CutFitData cutData = new CutFitData(cut.Name, byPoint, bypoint1);
                foreach (KeyValuePair<Infrastructure.IAfamPropertyInstance, Infrastructure.IAfamPropertyValue> v in values)
                {
                    string theName = v.Key.Property.Name;
                    if (v.Value.VType == Infrastructure.AfamValueType.NotSpecified) continue;
                    val = v.Value.ValueSI;
                    if (val == FEMPTY) continue;
                    // Values with no known fit type, or with a fit type that propIncl excludes,
                    // are skipped. propIncl is indexed by fit type, so it must cover every index
                    // that FindFitType can return.
                    int fitType = FitData.FindFitType(theName);
                    if (fitType < 0 || !propIncl[fitType])
                        continue;
                    // In flash mode, only properties named in lcaData are kept, and only on the
                    // whole-crude cut.
                    if (isFlash)
                    {
                        if (!lcaData.Contains(theName) || !IsWholeCrude(cut))
                            continue;
                    }
                    double param = FEMPTY;
                    // The parameter is read only for Base, DefinitelyBad or BaseString values.
                    // Otherwise it is left as FEMPTY.
                    if ((v.Key.Parameter != null) && (v.Key.Parameter.VType == Infrastructure.AfamValueType.Base ||
                        v.Key.Parameter.VType == Infrastructure.AfamValueType.DefinitelyBad || v.Key.Parameter.VType == Infrastructure.AfamValueType.BaseString))
                        param = v.Key.Parameter.ValueSI;

                    cutData.AddData((FitType)fitType, param, val);
                }
                // Cuts that collect no fit data are not added.
                if (cutData.fitData.Count > 0)
                    lcutData.Add(cutData);
            }
            GetDistillationDataFromAssay2(assay, lcutData, isFlash);
            return lcutData;
        }
        /// <summary>
        /// Builds one CutFitData for each cut of the distillation table that has both bounds, with
        /// the parameter taken from the property instance and the value as the fit value.
        /// </summary>
        public void GetDistillationDataFromAssay(Infrastructure.IAfamAssay assay, List<CutFitData> lcutData)
        {
            double val;
            Infrastructure.IAfamPropertiesForCutsTable distillation = assay.DistillationData;
            foreach (Infrastructure.IAfamCutDescription cut in distillation.Cuts.Cuts)
            {
                IEnumerable<KeyValuePair<Infrastructure.IAfamPropertyInstance, Infrastructure.IAfamPropertyValue>> values = distillation.ValuesForCut(cut);
                if (cut.LowerTemperature.VType == Infrastructure.AfamValueType.NotSpecified ||
                    cut.UpperTemperature.VType == Infrastructure.AfamValueType.NotSpecified)
                    continue;
                double mypoint = cut.LowerTemperature.ValueSI;
                double mnextpoint = cut.UpperTemperature.ValueSI;
                CutFitData cutData = new CutFitData(cut.Name, mypoint, mnextpoint);
                foreach (KeyValuePair<Infrastructure.IAfamPropertyInstance, Infrastructure.IAfamPropertyValue> v in values)
                {
                    string theName = v.Key.Property.Name;
                    if (v.Value.VType == Infrastructure.AfamValueType.NotSpecified) continue;
                    val = v.Value.ValueSI;
                    if (val == FEMPTY) continue;
                    int fitType = -1;
                    if (theName.Contains("Mass"))
                        fitType = FitData.FindFitType(theName);
                    else
                        fitType = FitData.FindFitType(theName);
                    double param = FEMPTY;
                    if ((v.Key.Parameter != null) && (v.Key.Parameter.VType != Infrastructure.AfamValueType.NotSpecified))
                        param = v.Key.Parameter.ValueSI;
                    if (param < 0.01 || param > 99.99)  // skip unrealistic distillation data for AFAM grid
                        continue;
                    // Values below 100.0 are skipped as well as the out-of-range parameters above.
                    if (val < 100.0) continue;
                    cutData.AddData((FitType)fitType, param, val);
                }
                if (cutData.fitData.Count > 0)
                    lcutData.Add(cutData);
            }
        }
        public void GetDistillationDataFromAssay2(Infrastructure.IAfamAssay assay, List<CutFitData> lcutData, bool isFlashAssay)
        {
            // For a non-flash assay that has MolChar regression data, distillation yields are
            // added only if some regression key contains "Distillation". Without such data, or for
            // a flash assay, the method always goes on.
            if (assay.MolChar != null && assay.MolChar.ListRegData.Count() > 0 && !isFlashAssay)
            {
                // only do the following for M&S assays
                bool dodo = false;
                List<string> keyss = assay.MolChar.ListRegData.Keys.ToList();
                foreach (string s in keyss)
                    if (s.Contains("Distillation")) dodo = true;
                if (!dodo) return;
            }
            Infrastructure.IAfamPropertiesForCutsTable distillation = assay.DistillationData;
            int index = -1;
            // If more than one cut is whole crude, the last one found is used. With none, nothing
            // is added.
            foreach (Infrastructure.IAfamCutDescription cut in distillation.Cuts.Cuts)
            {
                if (IsWholeCrude(cut))
                    index = distillation.Cuts.IndexOf(cut);
            }
            if (index < 0)
                return;
            Infrastructure.IAfamCutDescription cut0 = distillation.Cuts[index];
            IEnumerable<KeyValuePair<Infrastructure.IAfamPropertyInstance, Infrastructure.IAfamPropertyValue>> values = distillation.ValuesForCut(cut0);
            bool isMass = true;
            string distType = "TBP";
            Dictionary<double, double> tmpData = new Dictionary<double, double>();
            Dictionary<double, double> distData = new Dictionary<double, double>();
            // Each distinct parameter keeps the first value seen for it. distType and isMass end
            // up taken from the last entry processed; distType is read before the NotSpecified
            // check, so it is taken even from skipped entries.
            foreach (KeyValuePair<Infrastructure.IAfamPropertyInstance, Infrastructure.IAfamPropertyValue> v in values)
            {
                string theName = v.Key.Property.Name;  // property name
                distType = v.Key.Method;  // what property was this yield type value measured?
                if (v.Value.VType == Infrastructure.AfamValueType.NotSpecified) continue;
                double val = v.Value.ValueSI;  // the percentage value
                if (val == FEMPTY) continue;
                if (theName.Contains("Mass")) isMass = true;
                else isMass = false;
                double param = FEMPTY;
                if ((v.Key.Parameter != null) && (v.Key.Parameter.VType != Infrastructure.AfamValueType.NotSpecified))
                    param = v.Key.Parameter.ValueSI; // the boiling point value
                if (param == FEMPTY)
                    continue;
                if (!tmpData.ContainsKey(param)) tmpData.Add(param, val);
            }
            int fitType1 = -1;
            if (isMass) fitType1 = FitData.FindFitType("CutYieldByWt");
            else fitType1 = FitData.FindFitType("CutYieldByVol");
            // For a method other than TBP, the keys are divided by 100 before conversion and the
            // converted keys are multiplied by 100 afterwards. The converted pairs are added only
            // if their key is not already present.
            if (!distType.Equals("TBP"))
            {
                var byPointList = tmpData.Keys.ToList();
                for (int i = 0; i < byPointList.Count(); i++)
                    byPointList[i] = byPointList[i] / 100.0;
                var yields = tmpData.Values.ToList();
                List<double> dummyCut = new List<double>();
                List<double> dummyYields = new List<double>();
                ConvertDistTypeToTBP(distType, byPointList, yields, dummyCut, dummyYields);
                for (int i = 0; i < dummyYields.Count(); i++)
                {
                    if (!distData.ContainsKey(dummyCut[i] * 100.0))
                        distData.Add(dummyCut[i] * 100.0, dummyYields[i]);
                }
            }
            else
                distData = tmpData;
            // Each entry becomes a cut named distilCut plus its index. Its bounds run from the
            // entry's value to the next entry's value, or FBP for the last entry. Its yield is the
            // next key minus this key, with 100 used as the next key for the last entry. For
            // example, keys 10 and 30 with values 350 and 450 give distilCut0 spanning 350..450
            // with yield 20, and distilCut1 spanning 450..FBP with yield 70.
            for (int i = 0; i < distData.Count(); i++)
            {
                double bypt = distData.ElementAt(i).Key;
                double yield = distData.ElementAt(i).Value;
                double bypt1 = 100.0; double val11 = FBP;
                if (i < distData.Count() - 1)
                {
                    bypt1 = distData.ElementAt(i + 1).Key;
                    val11 = distData.ElementAt(i + 1).Value;
                }
                CutFitData cutData = new CutFitData("distilCut" + i.ToString(), yield, val11);
                double param = FEMPTY;
                double val = bypt1 - bypt;
                // A non-positive difference means the keys are not increasing at this step, so no
                // cut is made for it.
                if (val <= 0.0)
                    continue;
                cutData.AddData((FitType)fitType1, FEMPTY, val);
                if (cutData.fitData.Count > 0)
                    lcutData.Add(cutData);
            }
            // A regression weight of 0.1 is recorded for the chosen basis. With no distribution
            // data, the volume branch runs even when isMass is true.
            if (isMass && distData.Count() > 0)
                assay.MolChar?.SetRegressionData("CutYieldByWt", 0.1);
            else
                assay.MolChar?.SetRegressionData("CutYieldByVol", 0.1);
        }

        /// <summary>
        /// Returns the column index of the first microcut property instance named propName,
        /// creating the instance when create is set. It returns -1 when no instance exists and
        /// create is false. For a found column, it creates any missing cell in each microcut row,
        /// so callers can index every row at that column.
        /// </summary>
        private int GetMicrocutPropIndex(Infrastructure.IAfamAssay assay, string propName, bool create)
        {
            Infrastructure.IAfamPropertyInstance pinst = null;
            IEnumerable<Infrastructure.IAfamPropertyInstance> pinsts = assay.MicroCuts.Properties.PropertyInstancesForProperty(propName);
            if (pinsts != null && pinsts.Count() > 0)
                pinst = pinsts.First();
            else if (create)
                pinst = assay.MicroCuts.Properties.CreatePropertyInstance(propName);
            int pind = (pinst == null) ? -1 : assay.MicroCuts.Properties.IndexOf(pinst);

            if (pind != -1)
            {
                for (int r = 0; r < assay.MicroCuts.Cuts.Length; ++r)
                {
                    if (assay.MicroCuts[r, pind] == null)
                        assay.MicroCuts.CreateAt(r, pind);
                }
            }
            return pind;
        }
    }
}
