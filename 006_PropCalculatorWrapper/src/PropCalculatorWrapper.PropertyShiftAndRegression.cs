namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    using BelneLia.TorroRex.Infrastructure;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class to wrap methods exposed by Property Calculator that are needed in Afam
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region METHODS

        /// <summary>
        /// Create and return an array holding the double value of the first property instance of a given name
        /// in the properties table of a given assay, for each cut-in entry in the properties table.
        /// Values are given in C (rather than SI).
        /// 
        /// If no such property, null.
        /// If no cuts, null.
        /// If property is found but its units are of null, value is not converted.
        /// if property value is not set or is AvesBlank, value is set to FEMPTY
        /// Cut entries are returned in the order of cutting.
        /// </summary>
        /// <param name="apfct"></param>
        /// <param name="propName"></param>
        /// <returns cref="double[]">An array of double the same length as the cutting table in C scale</returns>
        public double[] GetAfamPropsInC(IAfamPropertiesForCutsTable apfct, string propName)
        {
            double[] propValues = null;
            double aMissingValue = FEMPTY;
            // K holds the Celsius unit here, so temperature values come back in C.
            IAfamUnitValue K = _unitTable.FindDimension("Temperature").FindValue("C");

            try
            {
                IAfamPropertyInstanceList apl = apfct.Properties;

                IEnumerable<IAfamPropertyInstance> pis = apfct.Properties.PropertyInstancesForProperty(propName);

                if (pis.Any()) // we use only the first instance of any property
                {
                    IAfamPropertyInstance api = pis.First();
                    bool converToK = false;
                    if (api.Property.Units != null)
                    {
                        if (api.Property.UnitDimensionName.CompareTo("Temperature") == 0)
                        {
                            converToK = true; // all temperatures are converted to C
                        }
                    }
                    IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> vls = apfct.ValuesForProperty(api);
                    // just checking, there are more than zero values (that's pretty unlikely)
                    if (vls.Count() > 0)
                    {
                        // One entry per value from ValuesForProperty, in that enumeration's order.
                        propValues = new double[vls.Count()];
                        int k = 0;
                        // Iterate over all cuts (values) for this property
                        foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> cv in vls)
                        {
                            IAfamCutDescription c = cv.Key;
                            IAfamPropertyValue v = cv.Value;
                            if (v.VType == AfamValueType.AvesBlank)
                            {
                                propValues[k++] = aMissingValue;
                            }
                            else
                            {
                                // FEMPTY bypasses unit conversion so the marker survives
                                // unchanged. Non-temperature properties stay in SI.
                                double value = (converToK) // is this property a temperature? 
                                    ? (v.ValueSI == aMissingValue) // originally missing?
                                      ? aMissingValue // pass it back down again
                                      : v.GetValueInUnits(K) // let the units translator have at it...
                                    : v.ValueSI;
                                propValues[k++] = value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return propValues;
        }

        /// <summary>
        /// Create and return an array holding the double value of the first property instance of a given name
        /// in the properties table of a given assay, for each cut-in entry in the properties table.
        /// Values are given in K (rather than SI).
        /// 
        /// If no such property, null.
        /// If no cuts, null.
        /// If property is found but its units are of null, value is not converted.
        /// if property value is not set or is AvesBlank, value is set to FEMPTY
        /// Cut entries are returned in the order of cutting.
        /// </summary>
        /// <param name="apfct"></param>
        /// <param name="propName"></param>
        /// <returns cref="double[]">An array of double the same length as the cutting table in K scale</returns>
        public double[] GetAfamProps(IAfamPropertiesForCutsTable apfct, string propName)
        {
            double[] propValues = null;
            double aMissingValue = FEMPTY;
            // Temperatures come back in K, e.g. a stored 350 C gives 623.15.
            IAfamUnitValue K = _unitTable.FindDimension("Temperature").FindValue("K");

            try
            {
                IAfamPropertyInstanceList apl = apfct.Properties;
                
                IEnumerable<IAfamPropertyInstance> pis = apfct.Properties.PropertyInstancesForProperty(propName);

                if (pis.Any()) // we use only the first instance of any property
                {
                    IAfamPropertyInstance api = pis.First();
                    bool converToK = false;
                    if (api.Property.Units != null)
                    {
                        if (api.Property.UnitDimensionName.CompareTo("Temperature") == 0)
                        {
                            converToK = true; // all temperatures are first converted to K
                        }
                    }
                    IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> vls = apfct.ValuesForProperty(api);
                    // just checking, there are more than zero values (that's pretty unlikely)
                    if (vls.Count() > 0)
                    {
                        propValues = new double[vls.Count()];
                        int k = 0;
                        // Iterate over all cuts (values) for this property
                        foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> cv in vls)
                        {
                            IAfamCutDescription c = cv.Key;
                            IAfamPropertyValue v = cv.Value;
                            if (v.VType == AfamValueType.AvesBlank)
                            {
                                propValues[k++] = aMissingValue;
                            }
                            else
                            {
                                // FEMPTY bypasses unit conversion so the marker survives
                                // unchanged.
                                double value = (converToK) // is this property a temperature? 
                                    ? (v.ValueSI == aMissingValue) // originally missing?
                                      ? aMissingValue // pass it back down again
                                      : v.GetValueInUnits(K) // let the units translator have at it...
                                    : v.ValueSI;
                                propValues[k++] = value;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return propValues;
        }

        /// <summary>
        /// This methods clip the oversize range SCD calculed property, set it to Missing value.
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="prodComp"></param>
        /// <param name="property"></param>
        /// <param name="propName"></param>
        /// <param name="propVal"></param>
        public void SCDCalculateProperty(IAfamAssay assay, ArrayList prodComp, IAfamPropertyInstance property, string propName, double[] propVal)
        {
            // Null or empty prodComp leaves propVal untouched. Otherwise every element must be a
            // double[], and propVal needs at least prodComp.Count slots. Result i goes to
            // propVal[i].
            double[] prodValues = null;
            if (prodComp == null || prodComp.Count == 0)
            {
                return;
            }
            int idx = 0;
            foreach (object value in prodComp)
            {
                prodValues = (double[])value;
                double aRet = FEMPTY;
                // With no instance given, a new one is created for each product.
                if (property == null)
                {
                    IAfamPropertyInstance aProperty = assay.CreatePropertyInstance(propName);
                    aRet = SCDReCutProperty(assay, aProperty, prodValues, 1);
                }
                else
                {
                    aRet = SCDReCutProperty(assay, property, prodValues, 1);
                }
                propVal[idx] = aRet;
                idx++;
            }
            return;
        }

        /// <summary>
        /// This methods use GetWatson Characterization factor value to recalculate properties
        /// valid range 8-13, provided input temperature values are converted to K.
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="prodComp"></param>
        /// <param name="property"></param>
        /// <param name="propName"></param>
        /// <param name="ecpTemp"></param>
        /// <param name="propVal"></param>
        /// <remarks>
        /// the last value in ecpTemp will be return to caller, the other values will be passed to SCD as temperature range.
        /// </remarks>
        public void SCDCalculateProperty(IAfamAssay assay, ArrayList prodComp, IAfamPropertyInstance property, string propName, double[] ecpTemp, double[] propVal)
        {
            // Product idx spans ecpTemp[idx] to ecpTemp[idx + 1], and the last product ends at
            // FBP. E.g. ecpTemp {NaN, 200, 300} for three products gives (IBP, 200), (200, 300)
            // and (300, FBP). ecpTemp needs at least prodComp.Count entries.
            double[] prodValues = null;

            if (prodComp == null || prodComp.Count == 0)
                return;

            int idx = 0;
            foreach (object value in prodComp)
            {
                prodValues = (double[])value;

                double lowtemp = ecpTemp[idx];
                if (double.IsNaN(lowtemp))
                    lowtemp = IBP;
                double hightemp = (idx < (ecpTemp.Length - 1)) ? ecpTemp[idx + 1] : FBP;

                double aRet = FEMPTY;
                if (property == null)
                {
                    IAfamPropertyInstance aProperty = assay.CreatePropertyInstance(propName);
                    aRet = SCDReCutProperty(assay, aProperty, lowtemp, hightemp, prodValues, 1);
                }
                else
                {
                    aRet = SCDReCutProperty(assay, property, lowtemp, hightemp, prodValues, 1);
                }
                propVal[idx] = aRet;
                idx++;
            }
            return;
        }

        /// <summary>
        /// Returns the lowest lower bound (isMin) or highest upper bound over non-whole-crude cuts
        /// with a usable value. It returns FEMPTY if the property is absent or no cut qualifies.
        /// </summary>
        public double GetTemperatureBoundariesForInputValues(IAfamAssay assay, string propertyName, bool isMin)
        {
            double value = FEMPTY;
            try
            {
                IAfamPropertyInstance propInst = null;
                IEnumerable<IAfamPropertyInstance> properties = assay.MergedRawData.Properties.PropertyInstancesForProperty(propertyName);
                if (properties.Count() > 0)
                    propInst = properties.First();
                else
                    return value;

                // If this start value survives the loop, no cut qualified.
                double iniTemp = (isMin) ? 1234567.0 : -1234567.0;

                foreach (IAfamCutDescription cut in assay.MergedRawData.Cuts.Cuts)
                {
                    if (cut == GetWholeCrude(assay))
                        continue;
                    IAfamPropertyValue pValue = assay.MergedRawData[cut, propInst];
                    if (pValue == null || pValue.VType == AfamValueType.AvesBlank || pValue.ValueSI == FEMPTY)
                    {
                        continue;
                    }
                    else
                    {
                        if (isMin && cut.LowerTemperature.ValueSI < iniTemp)
                            iniTemp = cut.LowerTemperature.ValueSI;
                        else if (!isMin && cut.UpperTemperature.ValueSI > iniTemp)
                            iniTemp = cut.UpperTemperature.ValueSI;
                    }
                }
                if (isMin && iniTemp != 1234567.0)
                    value = iniTemp;
                else if (!isMin && iniTemp != -1234567.0)
                    value = iniTemp;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return value;
        }

        /// <summary>
        /// Shifts micro-cut values so their bulk matches the whole-crude input of each eligible
        /// property. It returns false only when there is no whole-crude cut.
        /// </summary>
        public bool ShiftBulkPropertyAssay(IAfamAssay assay)
        {
            bool retVal = true;
            try
            {
                IAfamCutDescription wholeCrude = GetWholeCrude(assay);
                if (wholeCrude == null)
                {
                    return false;
                }
                IAfamPropertiesForCutsTable mergedPropTable = assay.MergedRawData;
                foreach (IAfamPropertyInstance instAPI in mergedPropTable.Properties.PropertyInstances)
                {
                    // Density and molecular weight are never bulk-shifted here.
                    if (instAPI.Property.Name == "StdLiquidDensity" || instAPI.Property.Name == "MolecularWeight")
                    {
                        continue;
                    }
                    if (instAPI.Property.GenerateMicrocut == false)
                    {
                        continue;
                    }
                    // AdjustBulkValue or the Adjust bulk option forces the shift. Otherwise a
                    // property with any cut input is not shifted.
                    bool promptForBulk = instAPI.Property.AdjustBulkValue;
                    if (assay.PropertyBulkOptions.GetPropertyOption(instAPI.Property.Name) == BulkOption.Adjust)
                        promptForBulk = true;

                    // if no shift and there is cut data for property, just skip bulk value shifting
                    if (!promptForBulk && CheckForCutInput(mergedPropTable, instAPI))
                    {
                        continue;
                    }

                    // Moved from OnCalculate() to solve the case where properties are loaded by reference from a pipe connector
                    if ((instAPI.Property.Name.StartsWith("CutYield") ||
                        instAPI.Property.Name.StartsWith("NaphthenesBy") ||
                        instAPI.Property.Name.StartsWith("ParaffinsBy") ||
                        instAPI.Property.Name.StartsWith("AromBy") ||
                        instAPI.Property.Name.StartsWith("OlefinsBy")))
                    {
                        continue;
                    }

                    // Only a non-blank whole-crude value other than FEMPTY triggers the shift.
                    double input = FEMPTY;    // test FEMPTY
                    IAfamPropertyValue ipv = mergedPropTable[wholeCrude, instAPI];
                    if (ipv != null && ipv.VType != AfamValueType.AvesBlank)
                    {
                        input = ipv.ValueSI;
                    }
                    if (input != FEMPTY)
                        ShiftOneProperty(assay, instAPI.Property.Name, input);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retVal;
        }

        //Check if the property is input, except the WholeCrude Cut
        public bool CheckForCutInput(IAfamPropertiesForCutsTable table, IAfamPropertyInstance inst)
        {
            // first find out if there are some cut inputs available
            IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> propValues =
                table.ValuesForProperty(inst);
            // True only if some cut other than whole crude holds a valid value; a whole-crude
            // value alone gives false.
            foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> entry in propValues)
            {
                if (IsValidPropertyValue(entry.Value))
                {
                    // Get cutWholeCrude (reference cut)
                    if (!IsWholeCrude(entry.Key))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds a multiplier that makes the blended micro-cut values match bulkValue. It then
        /// scales micro-cuts after _pureIndex by it and clamps to the property limits. It returns
        /// false if the property has no micro-cut column or there is no whole crude; a missing
        /// multiplier only adds a warning.
        /// </summary>
        public bool ShiftOneProperty(IAfamAssay assay, string propname, double bulkValue)
        {
            bool retval = true;
            try
            {
                IEnumerable<IAfamPropertyInstance> mCutInsts = assay.MicroCuts.Properties.PropertyInstancesForProperty(propname);
                if (!mCutInsts.Any())
                    return false;
                IAfamCutDescription wholeCrude = GetWholeCrude(assay);
                if (wholeCrude == null)
                {
                    return false;
                }
                IAfamPropertyInstance mCutInst = mCutInsts.First();
                double TempMinVal = mCutInst.Property.LowerLimit;
                double TempMaxVal = mCutInst.Property.UpperLimit;
                if(bulkValue != FEMPTY)
                {
                    List<double> pures = new List<double>();
                    List<double> volByMolFracs = new List<double>();
                    List<double> microCutVals = new List<double>();
                    // GetAfamProps gives temperatures in K here.
                    double[] mCutValuesInC = GetAfamProps(assay.MicroCuts, mCutInst.Property.Name);
                    //a compiled array have matched length of the microcutting
                    //get cutyieldbywt parameter
                    int propIndex = assay.MicroCuts.Properties.IndexOf(mCutInst);
                    IEnumerable<IAfamPropertyInstance> mCutInstsByWt = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
                    int propIndexByWt = -1;
                    if (mCutInstsByWt.Count() > 0)
                    {
                        propIndexByWt = assay.MicroCuts.Properties.IndexOf(mCutInstsByWt.First());
                    }
                    //get cutyieldbyvol parameter
                    IEnumerable<IAfamPropertyInstance> mCutInstsByVol = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");
                    int propIndexByVol = -1;
                    if (mCutInstsByVol.Count() > 0)
                    {
                        propIndexByVol = assay.MicroCuts.Properties.IndexOf(mCutInstsByVol.First());
                    }
                    bool hasWtByMol = true;

                    // Compile the three arrays of values
                    for (int j = 0; j < assay.MicroCuts.Cuts.Length; j++)
                    {
                        IAfamCutDescription aCut = assay.MicroCuts.Cuts[j];
                        double var = FEMPTY;
                        // pures and volByMolFracs get one entry per micro-cut only when
                        // CutYieldByWt exists. The loops below index volByMolFracs by micro-cut,
                        // and each CutYieldByWt cell must exist.
                        if (propIndexByWt > -1)
                        {
                            if (assay.MicroCuts[j, propIndexByWt].VType != AfamValueType.AvesBlank)
                                var = assay.MicroCuts[j, propIndexByWt].ValueSI;
                            pures.Add(var);
                            volByMolFracs.Add(mCutValuesInC[j]);
                            if (var > 0.0 && mCutValuesInC[j] == FEMPTY)
                                hasWtByMol = false;
                            //no need to check missing value as in excel since empty values will fill in as -32767
                        }
                        if (propIndexByVol > -1)
                        {
                            double microVal = FEMPTY;
                            if (assay.MicroCuts[j, propIndexByVol].VType != AfamValueType.AvesBlank)
                                microVal = assay.MicroCuts[j, propIndexByVol].ValueSI;
                            microCutVals.Add(microVal);
                        }
                    }

                    string method = mCutInst.Property.BulkPropertyCalculation;
                    bool isConvert = false;

                    //if the option of wholecrude is per percent or C_H ratio per wt, shift bulk values
                    if (mCutInst.Property.UnitDimensionName == "Percent" || mCutInst.Property.Name == "CtoHRatioByWt")
                        isConvert = true;
                    if (mCutInst.Property.UnitDimensionName == "Temperature")
                    {
                        for (int a = 0; a < assay.MicroCuts.Cuts.Length; a ++)
                            volByMolFracs[a] = volByMolFracs[a];
                        // bulkValue arrives in C and is moved to K to match the micro-cut values,
                        // e.g. 350 becomes 623.15.
                        bulkValue += 273.15;    // convertion from C to K
                    }
                    
                    // Find the root multiplier
                    double mult = FindRootMultiplier(wholeCrude, bulkValue, pures, microCutVals, volByMolFracs, method,
                        mCutInst.Property.Name, assay, _unitTable, isConvert);
                    // && binds before ||. The scale applies to converted properties with a method,
                    // or to MassBlend and VolumeBlend, e.g. 0.0125 becomes 1.25.
                    if (mult != FEMPTY && (isConvert && method != null || method == "MassBlend" || method == "VolumeBlend"))
                        mult *= 100;
                    // Apply the adjustment equation to the values of microCutVals
                    if (mult != FEMPTY)
                    {
                        for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                        {
                            if (i <= _pureIndex)
                                continue;
                            double val = FEMPTY;
                            // A micro-cut with no source value is set to FEMPTY.
                            if (volByMolFracs[i] == FEMPTY)
                            {
                                assay.MicroCuts[i, propIndex].ValueSI = val;
                            }
                            else
                            {
                                // Temperatures go back to C, e.g. 623.15 × 1.0 − 273.15 = 350.
                                // Results outside the limits are clamped to the nearer limit.
                                if (mCutInst.Property.UnitDimensionName == "Temperature")
                                    val = volByMolFracs[i] * mult - 273.15;
                                else
                                    val = volByMolFracs[i] * mult;
                                // Finally set the calculated value to CutYieldByVol parameter (or the method selected)
                                if (val >= TempMinVal && val <= TempMaxVal)             //validate property range
                                    assay.MicroCuts[i, propIndex].ValueSI = val;
                                else if (val < TempMinVal)
                                    assay.MicroCuts[i, propIndex].ValueSI = TempMinVal;
                                else
                                    assay.MicroCuts[i, propIndex].ValueSI = TempMaxVal;
                            }
                        }
                    }
                    else
                    {
                        // Without a multiplier the micro-cut values are left as they were, and the
                        // assay gets a warning.
                        string ErrMsgToDisplay = "Warning@ " + string.Format(Properties.AFAMPropCalculatorResources.Bulk_Shift_Range_Warning, mCutInst.Description);
                        assay.AddError(ErrMsgToDisplay);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return retval;
        }

        /// <summary>
        /// Mole yield of each micro-cut is weight yield over molecular weight, normalised to 100.
        /// E.g. weight 60 and 40 with MW 200 and 100 give 0.3 and 0.4, so 42.86 and 57.14. The
        /// CutYieldByMol column is created when missing.
        /// </summary>
        public bool CalculateCutYieldByMolForMicroCut(IAfamAssay assay)
        {
            try
            {
                IEnumerable<IAfamPropertyInstance> pi = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
                IAfamPropertyInstance cutYieldByWt = null;
                int idxByWt = -1;
                if (pi != null && pi.Count() > 0)
                {
                    cutYieldByWt = pi.First();
                    idxByWt = assay.MicroCuts.Properties.IndexOf(cutYieldByWt);
                }

                pi = assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight");
                IAfamPropertyInstance molecularWeight = null;
                int molWtIdx = -1;
                if (pi != null && pi.Count() > 0)
                {
                    molecularWeight = pi.First();
                    molWtIdx = assay.MicroCuts.Properties.IndexOf(molecularWeight);
                }

                pi = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByMol");
                IAfamPropertyInstance cutYieldByMol = null;
                int idxByMol = -1;
                if (pi != null && pi.Count() > 0)
                {
                    cutYieldByMol = pi.First();
                    idxByMol = assay.MicroCuts.Properties.IndexOf(cutYieldByMol);
                }
                else
                {
                    cutYieldByMol = assay.MicroCuts.Properties.CreatePropertyInstance("CutYieldByMol");
                    idxByMol = assay.MicroCuts.Properties.IndexOf(cutYieldByMol);
                    for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                    {
                        if (assay.MicroCuts[i, idxByMol] == null)
                        {
                            IAfamPropertyValue cellValue = assay.MicroCuts.CreateAt(i, idxByMol);
                            cellValue.VType = AfamValueType.Number;
                            cellValue.ValueSI = FEMPTY;
                        }
                    }
                }

                int numCuts = assay.MicroCuts.Cuts.Length;
                double[] moleFrac = new double[numCuts];
                double[] yield = new double[numCuts];
                double[] molWt = new double[numCuts];
                double total = 0.0;

                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    // Every cell is created before the loop below assigns to it.
                    if (assay.MicroCuts[i, idxByMol] == null)
                    {
                        IAfamPropertyValue cellValue = assay.MicroCuts.CreateAt(i, idxByMol);
                        cellValue.VType = AfamValueType.Number;
                    }
                    // If either source column is missing, every yield is 0, the total stays 0, and
                    // all cells are written as 0.
                    if (molWtIdx > -1 && idxByWt > -1)
                    {
                        double v = 0.0;
                        double mw = FEMPTY;
                        if (assay.MicroCuts[i, idxByWt].VType != AfamValueType.AvesBlank)
                        {
                            v = assay.MicroCuts[i, idxByWt].ValueSI;
                        }
                        if (assay.MicroCuts[i, molWtIdx].VType != AfamValueType.AvesBlank)
                        {
                            mw = assay.MicroCuts[i, molWtIdx].ValueSI;
                        }
                        yield[i] = v / mw;
                        total += yield[i];
                    }
                    else
                        yield[i] = 0;
                }
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    // A non-positive total writes 0 to every micro-cut.
                    if(total > 0.0)
                        assay.MicroCuts[i, idxByMol].ValueSI = yield[i] / total * 100.0;
                    else
                        assay.MicroCuts[i, idxByMol].ValueSI = 0.0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Create and Init regression properies instances for regression assay from rawdata assay
        /// </summary>
        /// <param name="assay"></param>
        public void SetupRegressionFitResults(IAfamAssay assay)
        {
            //Clear the properties/Estimate/Exp/Error first
            int numOfProps = assay.RegressionEst.Properties.Length;
            // Counts come from RegressionEst, and the same indices are removed from Exp and Err.
            // Removing from the end keeps the remaining indices valid.
            int numOfCuts = assay.RegressionEst.Cuts.Length;
            //remove everything before adding
            for (int k = numOfProps - 1; k >= 0; k--)
            {
                assay.RegressionEst.Properties.RemovePropertyInstanceAt(k);
                assay.RegressionExp.Properties.RemovePropertyInstanceAt(k);
                assay.RegressionErr.Properties.RemovePropertyInstanceAt(k);
            }
            for (int i = numOfCuts - 1; i >= 0; i--)
            {
                assay.RegressionEst.Cuts.RemoveCutAt(i);
                assay.RegressionExp.Cuts.RemoveCutAt(i);
                assay.RegressionErr.Cuts.RemoveCutAt(i);
            }
            //add the cuts
            assay.RegressionExp.Cuts.Merge(assay.MergedRawData.Cuts);
            // All three tables get the merged raw cuts, so they share one cut list.
            assay.RegressionEst.Cuts.Merge(assay.MergedRawData.Cuts);
            assay.RegressionErr.Cuts.Merge(assay.MergedRawData.Cuts);

            //add properties
            numOfProps = assay.MolChar.ListRegData.Count;
            // Recounted after the merge; the loop below walks these cuts.
            numOfCuts = assay.RegressionEst.Cuts.Length;
            string propName = null;
            for(int i = 0; i < numOfProps; i ++)
            {
                //we can't add properties directly into properties table, instead, create-and-set operations are necessary
                propName = assay.MolChar.ListRegData.ElementAt(i).Key;
                // Only names present in MergedRawData get regression columns.
                IEnumerable<IAfamPropertyInstance> propInsts = assay.MergedRawData.Properties.PropertyInstancesForProperty(propName);
                IEnumerable<IAfamPropertyInstance> propInstsCheck = null;
                IAfamPropertyInstance newPropExp = null;
                IAfamPropertyInstance newPropEst = null;
                IAfamPropertyInstance newPropErr = null;
                if (propInsts.Any())
                {
                    foreach (IAfamPropertyInstance prop in propInsts)
                    {
                        // The first instance of a name creates a column in all three tables. A
                        // later instance with a usable parameter adds a column only when no
                        // existing Exp column has the same parameter value.
                        propInstsCheck = assay.RegressionExp.Properties.PropertyInstancesForProperty(propName);
                        if (!propInstsCheck.Any())
                        {
                            newPropExp = assay.RegressionExp.Properties.CreatePropertyInstance(propName);
                            newPropEst = assay.RegressionEst.Properties.CreatePropertyInstance(propName);
                            newPropErr = assay.RegressionErr.Properties.CreatePropertyInstance(propName);
                            if (prop.Parameter != null &&
                                (prop.Parameter.VType == AfamValueType.AvesReal ||
                                prop.Parameter.VType == AfamValueType.Number ||
                                prop.Parameter.VType == AfamValueType.Confidence))
                            {
                                //BugFix: Mixed Stream StdLiquidDensity is missing at rawdata
                                //the folloiwing code may cause System.ArgumentNullException, that's caused from incosistant syn state,
                                //that is, rawdata is not up2date, for the case where StdLiquidDensity is missing
                                newPropExp.Parameter.ValueSI = prop.Parameter.ValueSI;
                                newPropEst.Parameter.ValueSI = prop.Parameter.ValueSI;
                                newPropErr.Parameter.ValueSI = prop.Parameter.ValueSI;
                            }
                        }
                        else  //prevent the case where StdLiquidDensity has multiple parameters
                        {
                            if (prop.Parameter != null &&
                                (prop.Parameter.VType == AfamValueType.AvesReal ||
                                prop.Parameter.VType == AfamValueType.Number ||
                                prop.Parameter.VType == AfamValueType.Confidence))
                            {
                                bool found = false;
                                foreach (IAfamPropertyInstance p in propInstsCheck)
                                {
                                    if (p.Parameter.ValueSI == prop.Parameter.ValueSI) //same temporature
                                    {
                                        //finished
                                        found = true;
                                        break;
                                    }
                                }
                                //not found with the same temperature
                                if (!found)
                                {
                                    newPropExp = assay.RegressionExp.Properties.CreatePropertyInstance(propName);
                                    newPropEst = assay.RegressionEst.Properties.CreatePropertyInstance(propName);
                                    newPropErr = assay.RegressionErr.Properties.CreatePropertyInstance(propName);
                                    newPropExp.Parameter.ValueSI = prop.Parameter.ValueSI;
                                    newPropEst.Parameter.ValueSI = prop.Parameter.ValueSI;
                                    newPropErr.Parameter.ValueSI = prop.Parameter.ValueSI;
                                }
                            }
                        }
                        // When no column was created in this pass, newPropExp still refers to the
                        // column made for an earlier instance. This instance's values then fill
                        // only that column's blank or FEMPTY cells, and raw blanks are skipped.
                        for (int j = 0; j < numOfCuts; j++)
                        {
                            IAfamCutDescription curCut = assay.RegressionExp.Cuts[j];
                            IAfamPropertyValue v = assay.RegressionExp[curCut, newPropExp];
                            IAfamPropertyValue v1 = assay.MergedRawData[curCut, prop];
                            if (v1 == null || v1.VType == AfamValueType.AvesBlank)
                                continue;
                            if (v == null)
                            {
                                v = assay.RegressionExp.CreateAt(curCut, newPropExp);
                            }
                            if (v.VType == AfamValueType.AvesBlank || v.ValueSI == FEMPTY)
                                v.ValueSI = assay.MergedRawData[curCut, prop].ValueSI;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Characterisation first runs with molecular characterisation off; the flag is then left
        /// on for profile generation.
        /// </summary>
        public void RunSegmentProfileGeneration(IAfamAssay assay, ref Dictionary<string, string> advClassesUserSelectedList)
        {
            //put a step here to do property characterization first to have correct molecular weight
            //no need for exception
            assay.MolecularCharacterization = false;
            assay.Characterize2();
            assay.MolecularCharacterization = true;
            assay.GenerateSegmentProfile(advClassesUserSelectedList);
        }

        public void RunSegmentProfileIdentification(IAfamAssay assay, Dictionary<string, string> advClassesFoundList)
        {
            assay.IDSegmentProfile(advClassesFoundList);
        }

        public void RunRegression(IAfamAssay assay)
        {
            // Runs with whatever MolecularCharacterization setting the assay currently has.
            assay.Characterize2();
        }

        public  IAfamPropertyInstance GetPropertyInstance(
                IAfamPropertiesForCutsTable table, string propname)
        {
            IAfamPropertyInstance retPropInst = null;
            // Returns the first instance of the name, or null when there is none.
            if (table.Properties.PropertyInstancesForProperty(propname).Count() > 0)
                retPropInst = table.Properties.PropertyInstancesForProperty(propname).First();
            return retPropInst;
        }

        public void SetPCOptions(double IBP, double FBP, int DistOp, int CurFit, int D86Option)
        {
            // Set options for the distillation presentation converting use
            PC_SetOptions(IBP, FBP, DistOp, CurFit, D86Option);
        }

        public static bool IsValidPropertyValue(IAfamPropertyValue val)
        {
            bool bRet = false;
            // Valid means present, not AvesBlank and not FEMPTY.
            if (val != null &&
                val.VType != AfamValueType.AvesBlank &&
                val.ValueSI != FEMPTY)
            {
                bRet = true;
            }
            return bRet;
        }
        /// <summary>
        /// Returns the cell when it is valid; otherwise returns whatever CreateAt gives for that
        /// position.
        /// </summary>
        public static IAfamPropertyValue GetPropertyValue(
                IAfamPropertiesForCutsTable table, IAfamCutDescription cut, IAfamPropertyInstance inst)
        {
            // "if we can find a valid value" where validity is IsValidPropertyValue()...
            // then return it...
            IAfamPropertyValue vRet = IsValidPropertyValue(table[cut, inst])
                                      ? table[cut, inst]
                                      : table.CreateAt(cut, inst);
            return vRet;
        }

        /// <summary>
        /// Hide Raw Data is a special operation for Pseudo Components, it
        /// removes all input properties, there for we need to copy properties
        /// and store it in memory.
        /// </summary>
        /// <param name="assay"></param>
        public void PrepareChevronForHideRawData(IAfamAssay assay)
        {
            ZalneMex calculator = ZalneMex.GetChevronCalculator(this);
            calculator.MakeReadyForHideRawData(assay);
        }

        /// <summary>
        /// Store pure component specail properties UnifacDetail and Chem1DetailByWt
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="inst"></param>
        /// <param name="comp"></param>
        /// <param name="compVal"></param>
        /// <param name="byWt"></param>
        public void ChevronSetPureComponents(IAfamAssay assay, IAfamPropertyInstance inst, IAfamComponent comp, double compVal, bool byWt)
        {
            ZalneMex chev = ZalneMex.GetChevronCalculator(this);
            chev.SetPureComponent(assay, inst, comp, compVal, byWt);
        }

        #endregion METHODS
    }
}
