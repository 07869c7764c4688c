/*
 * Reads and writes cells of an assay's three cut tables, which are the input or results
 * characterization table, the pure component table and the distillation table, and builds the row
 * and column labels those tables show. Every public call first fetches its table through
 * getCutPropertyTable from the current case resolved out of the Unity container. It then finds a
 * row with FindCutFromTable by matching lower and upper cut temperatures in Celsius, and a column
 * with FindPropertyInstanceFromTable by property name, parameter, method and component. When any
 * step finds nothing, getters return double.NaN or an empty list and setters return false. A
 * successful write publishes a VALVARIAAssayChangeEvent through the Prism event aggregator and
 * then calls CheckAssayStatus, which may re-characterize the assay and publish a second event.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Collections.Generic;

using Unity;
using Microsoft.Practices.Composite.Events;

using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    /// <summary>
    /// Keeps no state beyond the two injected services. Tables, units, components and assays are
    /// looked up through the container on every call, so each result reflects whichever case is
    /// current at the moment of the call.
    /// </summary>
    public class HysysObjectLinkSupport : IHysysObjectLinkSupport
    {
        /// <summary>Event aggregator</summary>
        public IEventAggregator _eventAggregator = null;

        /// <summary>The unity container</summary>
        public IUnityContainer _unityContainer = null;

        /// <summary>Parameterized constructor</summary>
        /// <param name="container">Unity container</param>
        /// <param name="eventAggregator">Event Aggregator</param>
        public HysysObjectLinkSupport(IUnityContainer container, IEventAggregator eventAggregator)
        {
            // Both services are stored as given. Every method below uses at least one of them, so
            // both must be set before any call.
            _unityContainer = container;
            _eventAggregator = eventAggregator;
        }

        /// <summary>Get Cut Labels from Assay of Input or Resutls Characterization</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="isInput">specify Input or results</param>
        /// <returns>Array of cut labels</returns>
        public List<string> GetAssayInputOrResultTableCuts(Guid assayID, bool isInput)
        {
            // An empty list is the result for a missing table or a table with no cuts, so this
            // method never returns null.
            List<string> cutLabels = new List<string>();

            // Table type 0 selects the raw-data cut set named Input when isInput is true and the
            // characterization results otherwise. Results are handed back only for an assay whose
            // status is Calculated.
            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, isInput, 0);
            if (cutPropTable == null)
                return cutLabels;

            if (cutPropTable.Cuts == null
                || cutPropTable.Cuts.Cuts == null
                || cutPropTable.Cuts.Cuts.Count() == 0)
                return cutLabels;

            // Cut bounds are read in degrees Celsius, so the 0.01 comparisons and the printed
            // numbers are on one scale whatever unit the cut stores.
            IValvariaUnitValue HYSYSCelsius = _unityContainer.Resolve<IValvariaUnitTable>().FindDimension("Temperature").FindValue("C");

            foreach (IValvariaCutDescription cutDesc in cutPropTable.Cuts.Cuts)
            {
                string headerText = cutDesc.Name;
                // A lower bound within 0.01 C of the predefined IBP marker is printed as the word
                // IBP instead of a number. For example, a cut named Naphtha from 65 C to 180 C
                // becomes "Naphtha 65C-180C", and with its lower bound on the IBP marker it
                // becomes "Naphtha IBP-180C".
                if (System.Math.Abs(cutDesc.LowerTemperature.GetValueInUnits(HYSYSCelsius) - VALVARIAPreDefineValue.IBP) <= 0.01)
                {
                    headerText = headerText + " " + "IBP" + "-";
                }
                else
                {
                    headerText = headerText + " " + this.formatCutIBPAndFBP(cutDesc.LowerTemperature.GetValueInUnits(HYSYSCelsius)) + "C" + "-";
                }

                // Same test for the upper bound against the FBP marker. A match ends the label
                // with FBP instead of a number and the C suffix.
                if (System.Math.Abs(cutDesc.UpperTemperature.GetValueInUnits(HYSYSCelsius) - VALVARIAPreDefineValue.FBP) <= 0.01)
                {
                    headerText = headerText + "FBP";
                }
                else
                {
                    headerText = headerText + this.formatCutIBPAndFBP(cutDesc.UpperTemperature.GetValueInUnits(HYSYSCelsius)) + "C";
                }

                // Labels follow the order of the table's cut collection, so the i-th label belongs
                // to the i-th cut.
                cutLabels.Add(headerText);
            }

            return cutLabels;
        }

        /// <summary>Get component column header labels of Pure Component table from Assay of Input or Results</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="isInput">specify Input or results</param>
        /// <returns>Array of component column header labels</returns>
        public List<string> GetAssayPureComponentTableCuts(Guid assayID, bool isInput)
        {
            // Builds the same cut label as the characterization table, then adds a composition
            // basis suffix chosen from the values the table holds for that cut.
            List<string> cutLabels = new List<string>();
            // Table type 1 is the component data on input and the characterized components on
            // results.
            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, isInput, 1);
            if (cutPropTable == null)
                return cutLabels;

            if (cutPropTable.Cuts == null
                || cutPropTable.Cuts.Cuts == null
                || cutPropTable.Cuts.Cuts.Count() == 0)
                return cutLabels;

            // Resolved once for the whole loop and used for both bounds of every cut.
            IValvariaUnitValue HYSYSCelsius = _unityContainer.Resolve<IValvariaUnitTable>().FindDimension("Temperature").FindValue("C");

            foreach (IValvariaCutDescription cutDesc in cutPropTable.Cuts.Cuts)
            {
                string headerText = cutDesc.Name;
                if (System.Math.Abs(cutDesc.LowerTemperature.GetValueInUnits(HYSYSCelsius) - VALVARIAPreDefineValue.IBP) <= 0.01)
                {
                    headerText = headerText + " " + "IBP" + "-";
                }
                else
                {
                    headerText = headerText + " " + this.formatCutIBPAndFBP(cutDesc.LowerTemperature.GetValueInUnits(HYSYSCelsius)) + "C" + "-";
                }

                if (System.Math.Abs(cutDesc.UpperTemperature.GetValueInUnits(HYSYSCelsius) - VALVARIAPreDefineValue.FBP) <= 0.01)
                {
                    headerText = headerText + "FBP";
                }
                else
                {
                    headerText = headerText + this.formatCutIBPAndFBP(cutDesc.UpperTemperature.GetValueInUnits(HYSYSCelsius)) + "C";
                }

                // The basis comes from the first property instance, in table order, that holds a
                // numeric value at this cut and whose property name is MassComposition,
                // VolumeComposition or MoleComposition. Numeric values under any other property
                // name are passed over without ending the search.
                string basis = string.Empty;
                if (cutPropTable.Properties.PropertyInstances != null 
                    && cutPropTable.Properties.PropertyInstances.Count() > 0)
                {
                    foreach (IValvariaPropertyInstance instance in cutPropTable.Properties.PropertyInstances)
                    {
                        // The indexer yields the value at the cut-row and instance-column
                        // crossing. An empty cell gives null and is skipped.
                        IValvariaPropertyValue valvariaPropertyValue = cutPropTable[cutDesc, instance];
                        if (valvariaPropertyValue != null && valvariaPropertyValue.VType == ValvariaValueType.Numeric)
                        {
                            if (string.Equals(instance.Property.Name, "MassComposition"))
                            {
                                basis = "Mass%";
                            }
                            else if (string.Equals(instance.Property.Name, "VolumeComposition"))
                            {
                                basis = "Vol%";
                            }
                            else if (string.Equals(instance.Property.Name, "MoleComposition"))
                            {
                                basis = "Mol%";
                            }

                            // The search stops at the first recognised composition property, so
                            // later columns cannot change the suffix.
                            if (!string.IsNullOrEmpty(basis))
                            {
                                break;
                            }
                        }
                    }
                }

                // A cut with no numeric composition value falls back to Mass%. For example,
                // Naphtha 65C-180C holding only MoleComposition values gets the label "Naphtha
                // 65C-180C Mol%", and with no values at all "Naphtha 65C-180C Mass%".
                if (string.IsNullOrEmpty(basis))
                {
                    basis = "Mass%";
                }

                headerText = headerText + " " + basis;

                cutLabels.Add(headerText);
            }

            return cutLabels;
        }

        /// <summary>Get component column header labels of Distillation table from Assay of Input or Results</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="isInput">specify input or results</param>
        /// <returns>Array of component column header labels</returns>
        public List<string> GetAssayDistillationTableCuts(Guid assayID, bool isInput)
        {
            List<string> cutLabels = new List<string>();
            // Table type 2 is the distillation data on input and the characterized distillation on
            // results.
            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, isInput, 2);
            if (cutPropTable == null)
                return cutLabels;

            if (cutPropTable.Cuts == null
                || cutPropTable.Cuts.Cuts == null
                || cutPropTable.Cuts.Cuts.Count() == 0)
                return cutLabels;

            IValvariaUnitValue HYSYSCelsius = _unityContainer.Resolve<IValvariaUnitTable>().FindDimension("Temperature").FindValue("C");

            foreach (IValvariaCutDescription cutDesc in cutPropTable.Cuts.Cuts)
            {
                string headerText = cutDesc.Name;
                if (System.Math.Abs(cutDesc.LowerTemperature.GetValueInUnits(HYSYSCelsius) - VALVARIAPreDefineValue.IBP) <= 0.01)
                {
                    headerText = headerText + " " + "IBP" + "-";
                }
                else
                {
                    headerText = headerText + " " + this.formatCutIBPAndFBP(cutDesc.LowerTemperature.GetValueInUnits(HYSYSCelsius)) + "C" + "-";
                }

                if (System.Math.Abs(cutDesc.UpperTemperature.GetValueInUnits(HYSYSCelsius) - VALVARIAPreDefineValue.FBP) <= 0.01)
                {
                    headerText = headerText + "FBP";
                }
                else
                {
                    headerText = headerText + this.formatCutIBPAndFBP(cutDesc.UpperTemperature.GetValueInUnits(HYSYSCelsius)) + "C";
                }

                // Curve and basis are searched for among the instances that hold a numeric value
                // at this cut. The curve is taken from such an instance's method and the basis
                // from its property name.
                string curve = string.Empty;
                string basis = string.Empty;
                if (cutPropTable.Properties.PropertyInstances != null
                    && cutPropTable.Properties.PropertyInstances.Count() > 0)
                {
                    foreach (IValvariaPropertyInstance instance in cutPropTable.Properties.PropertyInstances)
                    {
                        IValvariaPropertyValue valvariaPropertyValue = cutPropTable[cutDesc, instance];
                        if (valvariaPropertyValue != null 
                            && valvariaPropertyValue.VType == ValvariaValueType.Numeric)
                        {
                            // Each numeric instance overwrites the curve until one with a
                            // non-empty method stops the loop. The basis is set only when the
                            // property name is one of the three distillation properties, so it can
                            // be left over from an earlier instance than the one that supplied the
                            // curve.
                            curve = instance.Method;

                            if (string.Equals(instance.Property.Name, "Distillation Mass @ X Pct"))
                            {
                                basis = "By Mass";
                            }
                            else if (string.Equals(instance.Property.Name, "Distillation Mole @ X Pct"))
                            {
                                basis = "By Mol";
                            }
                            else if (string.Equals(instance.Property.Name, "Distillation Vol @ X Pct"))
                            {
                                basis = "By Vol";
                            }

                            // The loop ends as soon as a method is known. Whatever basis has been
                            // found by then is kept, even if it is still empty.
                            if (!string.IsNullOrEmpty(curve))
                            {
                                break;
                            }
                        }
                    }
                }

                // TBP and By Mass are the defaults when no numeric value supplies them. For
                // example, a cut Kero 150C-250C whose first numeric instance is Distillation Vol @
                // X Pct with method D86 is labelled "Kero 150C-250C @ D86 (C) By Vol".
                if (string.IsNullOrEmpty(curve))
                {
                    curve = "TBP";
                }

                if (string.IsNullOrEmpty(basis))
                {
                    basis = "By Mass";
                }

                headerText = headerText + " @ " + curve + " (C) " + basis;

                cutLabels.Add(headerText);
            }

            return cutLabels;
        }

        /// <summary>Get properties column header labels of Input or Resutls Characterization table from Assay of Input or Results</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="isInput">specify input or results</param>
        /// <returns>Array of property column header labels</returns>
        public List<string> GetAssayInputOrResultTablePropertyInstances(Guid assayID, bool isInput)
        {
            // Column labels are each property instance's description, taken in table order with
            // duplicates kept. This matches the column order GetAssayInputOrResultCutPropertyValue
            // searches.
            List<string> columnLabels = new List<string>();

            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, isInput, 0);
            if (cutPropTable == null)
                return columnLabels;

            // An empty list is returned when the table or its property set has no instances.
            if (cutPropTable.Properties == null
                || cutPropTable.Properties.PropertyInstances == null
                || cutPropTable.Properties.PropertyInstances.Count() == 0)
                return columnLabels;

            foreach (IValvariaPropertyInstance propertyInstance in cutPropTable.Properties.PropertyInstances)
            {
                columnLabels.Add(propertyInstance.Description);
            }

            return columnLabels;
        }

        /// <summary>Get properties column header labels of Pure Component table from Assay of Input or Results</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="isInput">specify input or results</param>
        /// <returns>Array of property column header labels</returns>
        public List<string> GetAssayPureComponentTablePropertyInstances(Guid assayID, bool isInput)
        {
            List<string> columnLabels = new List<string>();

            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, isInput, 1);
            if (cutPropTable == null)
                return columnLabels;

            if (cutPropTable.Properties == null
                || cutPropTable.Properties.PropertyInstances == null
                || cutPropTable.Properties.PropertyInstances.Count() == 0)
                return columnLabels;

            // Component columns come from instances whose parameter is a non-empty component key.
            // Each key is resolved in the global component list and shown by its display name, and
            // instances with any other parameter type are left out.
            IValvariaComponentList componentList = _unityContainer.Resolve<IValvariaComponentList>();
            foreach (IValvariaPropertyInstance propertyInstance in cutPropTable.Properties.PropertyInstances)
            {
                if (propertyInstance.Parameter != null
                    && propertyInstance.Parameter.VType == ValvariaValueType.Component
                    && !string.IsNullOrEmpty(propertyInstance.Parameter.StringValue))
                {
                    IValvariaComponent component = componentList.FindComponent(propertyInstance.Parameter.StringValue);
                    if (component != null && !string.IsNullOrEmpty(component.HysysDisplayName))
                    {
                        // Several instances can refer to the same component, one per composition
                        // basis, so each display name is added once in order of first appearance.
                        // For example, MassComposition and MoleComposition columns for a component
                        // shown as H2O give a single "H2O" label.
                        if (!columnLabels.Contains(component.HysysDisplayName))
                        {
                            columnLabels.Add(component.HysysDisplayName);
                        }
                    }
                }
            }
            return columnLabels;
        }

        /// <summary>Get properties column header labels of Distillation table from Assay of Input or Results</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="isInput">specify input or results</param>
        /// <returns>Array of property column header labels</returns>
        public List<string> GetAssayDistillationTablePropertyInstances(Guid assayID, bool isInput)
        {
            List<string> columnLabels = new List<string>();

            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, isInput, 2);
            if (cutPropTable == null)
                return columnLabels;

            if (cutPropTable.Properties == null
                || cutPropTable.Properties.PropertyInstances == null
                || cutPropTable.Properties.PropertyInstances.Count() == 0)
                return columnLabels;

            // Maps each distinct percent value to its label. Duplicate yields then collapse into
            // one column, and the labels can be sorted by number rather than by text.
            Dictionary<double, string> pct = new Dictionary<double, string>();
            // Parameter values are converted to the % unit of the Percent dimension before they
            // serve as key and label.
            IValvariaUnitValue unitPC = _unityContainer.Resolve<IValvariaUnitTable>().FindDimension("Percent").FindValue("%");
            foreach (IValvariaPropertyInstance propertyInstance in cutPropTable.Properties.PropertyInstances)
            {
                // The label is the number in the current culture's default format followed by "%
                // ", with the trailing space included.
                string columnText = propertyInstance.Parameter.GetValueInUnits(unitPC).ToString() + "% ";
                double key = propertyInstance.Parameter.GetValueInUnits(unitPC);
                // The first instance seen for a percent value wins. Later instances at the same
                // yield, for example on another basis or curve, add nothing.
                if (!pct.ContainsKey(key))
                {
                    pct.Add(key, columnText);
                }
            }

            // Labels are sorted by ascending percent. For example, instances at 50, 10 and 50 give
            // "10% " followed by "50% ".
            foreach (var item in pct.OrderBy(y => y.Key))
            {
                columnLabels.Add(item.Value);
            }

            return columnLabels;
        }

        /// <summary>
        /// Given assay ID, IBP, FBP and cut property information, to get value from an assay's Input table or Results table
        /// </summary>
        /// <param name="assayID">Assay unique identifier</param>
        /// <param name="isInput">is input or result</param>
        /// <param name="cutIBP">Cut initial boiling point</param>
        /// <param name="cutFBP">Cut final boiling point</param>
        /// <param name="propertyName">specify property name</param>
        /// <param name="parameterValue">specify property parameter value</param>
        /// <param name="parameterUnit">specify property parameter unit</param>
        /// <returns>Value of specified property at specified cut</returns>
        public double GetAssayInputOrResultCutPropertyValue(Guid assayID, bool isInput, double cutIBP, double cutFBP, string propertyName, double parameterValue, string parameterUnit)
        {
            // This overload passes an empty method, so only instances with no method can match.
            // Distillation-style columns that carry a method need the longer overload.
            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, isInput, 0);
            if (cutPropTable == null)
                return double.NaN;

            // A row matches only when both bounds are within 0.01 C of a stored cut, compared in
            // Celsius.
            IValvariaCutDescription cutDesc = this.FindCutFromTable(cutIBP, cutFBP, cutPropTable);
            if (cutDesc == null)
                return double.NaN;

            // The first instance whose name, parameter and method all pass the checks in
            // FindPropertyInstanceFromTable is used.
            IValvariaPropertyInstance propertyInstance = this.FindPropertyInstanceFromTable(
                isInput,
                cutPropTable.Properties.PropertyInstances, 
                propertyName, 
                parameterValue, 
                parameterUnit, 
                string.Empty, 
                string.Empty);
            if (propertyInstance == null)
                return double.NaN;

            IValvariaPropertyValue propertyValue = cutPropTable[cutDesc, propertyInstance];
            // A missing cell and a cell marked Na both read as NaN, the same result as a missing
            // table, row or column.
            if (propertyValue == null || propertyValue.VType == ValvariaValueType.Na)
            {
                return double.NaN;
            }

            // A property with no unit dimension is returned as stored in SI. Any other property is
            // converted into the fixed unit chosen by GetHYSYSInternalUnitValue, for example C for
            // Temperature or kg/m3 for Standard Density.
            if (string.IsNullOrEmpty(propertyInstance.Property.UnitDimensionName))
            {
                return propertyValue.ValueSI;
            }

            IValvariaUnitValue unitValue = this.GetHYSYSInternalUnitValue(propertyInstance.Property.UnitDimensionName);
            return propertyValue.GetValueInUnits(unitValue);
        }
        
        /// <summary>
        /// Given assay ID, IBP, FBP and cut property information, to get value from an assay's Input table or Results tables
        /// </summary>
        /// <param name="assayID">Assay unique identifier</param>
        /// <param name="isInput">is input or result</param>
        /// <param name="cutIBP">Cut initial boiling point</param>
        /// <param name="cutFBP">Cut final boiling point</param>
        /// <param name="propertyName">specify property name</param>
        /// <param name="parameterValue">specify property parameter value</param>
        /// <param name="parameterUnit">specify property parameter unit</param>
        /// <param name="method">method for distillation data only</param>
        /// <param name="preserved">not supported currently</param>
        /// <returns>Value of specified property at specified cut</returns>
        public double GetAssayInputOrResultCutPropertyValue(Guid assayID, bool isInput, double cutIBP, double cutFBP, string propertyName, double parameterValue, string parameterUnit, string method, string preserved)
        {
            // The lookup is the same as in the shorter overload, except that method takes part in
            // the column match.
            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, isInput, 0);
            if (cutPropTable == null)
                return double.NaN;

            IValvariaCutDescription cutDesc = this.FindCutFromTable(cutIBP, cutFBP, cutPropTable);
            if (cutDesc == null)
                return double.NaN;

            // The column's method must equal method, with null and empty counted as the same.
            IValvariaPropertyInstance propertyInstance = this.FindPropertyInstanceFromTable(
                isInput,
                cutPropTable.Properties.PropertyInstances,
                propertyName,
                parameterValue,
                parameterUnit,
                method,
                string.Empty);
            if (propertyInstance == null)
                return double.NaN;

            IValvariaPropertyValue propertyValue = cutPropTable[cutDesc, propertyInstance];
            if (propertyValue == null || propertyValue.VType == ValvariaValueType.Na)
            {
                return double.NaN;
            }

            if (string.IsNullOrEmpty(propertyInstance.Property.UnitDimensionName))
            {
                return propertyValue.ValueSI;
            }

            IValvariaUnitValue unitValue = this.GetHYSYSInternalUnitValue(propertyInstance.Property.UnitDimensionName);
            return propertyValue.GetValueInUnits(unitValue);
        }

        /// <summary>Get value of specified property at specified cut of pure component table from Aseay of Input or Result</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="isInput">specify input or results</param>
        /// <param name="cutIBP">Cut initial boiling point</param>
        /// <param name="cutFBP">Cut final boiling point</param>
        /// <param name="componentname">component name</param>
        /// <param name="iBasis">property basis: 0: Mass, 1: Volume, 2:Mole</param>
        /// <returns>Value of specified property at specified cut</returns>
        public double GetAssayPureComponentCutPropertyValue(Guid assayID, bool isInput, double cutIBP, double cutFBP, string componentname, int iBasis)
        {
            // Reads the pure component table, from input or results as isInput selects.
            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, isInput, 1);
            if (cutPropTable == null)
                return double.NaN;

            IValvariaCutDescription cutDesc = this.FindCutFromTable(cutIBP, cutFBP, cutPropTable);
            if (cutDesc == null)
                return double.NaN;

            string instanceName = string.Empty;
            // iBasis picks the composition property: 0 mass, 1 volume, 2 mole. Any other value
            // returns NaN before any column is searched.
            switch (iBasis)
            {
                case 0:
                    instanceName = "MassComposition";
                    break;
                case 1:
                    instanceName = "VolumeComposition";
                    break;
                case 2:
                    instanceName = "MoleComposition";
                    break;
                default:
                    return double.NaN;

            }
            // The parameter value is NaN and the unit empty because component columns are matched
            // on componentname. That name is compared with both the component's name and its
            // display name.
            IValvariaPropertyInstance propertyInstance = this.FindPropertyInstanceFromTable(
                isInput,
                cutPropTable.Properties.PropertyInstances,
                instanceName,
                double.NaN,
                string.Empty,
                string.Empty,
                componentname);

            if (propertyInstance == null)
                return double.NaN;

            IValvariaPropertyValue propertyValue = cutPropTable[cutDesc, propertyInstance];
            if (propertyValue == null || propertyValue.VType == ValvariaValueType.Na)
            {
                return double.NaN;
            }

            // Composition values go through the same unit rule as every other getter, in SI unless
            // the property has a dimension.
            if (string.IsNullOrEmpty(propertyInstance.Property.UnitDimensionName))
            {
                return propertyValue.ValueSI;
            }

            IValvariaUnitValue unitValue = this.GetHYSYSInternalUnitValue(propertyInstance.Property.UnitDimensionName);
            return propertyValue.GetValueInUnits(unitValue);
        }

        /// <summary>Get value of specified property at specified cut of distillation table from Assay of Input or Result</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="isInput">specify input or results</param>
        /// <param name="cutIBP">Cut initial boiling point</param>
        /// <param name="cutFBP">Cut final boiling point</param>
        /// <param name="yield">yield percentage</param>
        /// <param name="iCurveType">distillation curve type, 0: TBP, 1: D86, 2: D2887, 3: D1160</param>
        /// <param name="iBasis">property basis, 0: Mass, 1: volume, 2:Mole</param>
        /// <returns>Value of specified property at specified cut</returns>
        public double GetAssayDistillationCutPropertyValue(Guid assayID, bool isInput, double cutIBP, double cutFBP, double yield, int iCurveType, int iBasis)
        {
            // Reads the distillation table, from input or results as isInput selects.
            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, isInput, 2);
            if (cutPropTable == null)
                return double.NaN;

            IValvariaCutDescription cutDesc = this.FindCutFromTable(cutIBP, cutFBP, cutPropTable);
            if (cutDesc == null)
                return double.NaN;

            string curveType = string.Empty;
            // iCurveType selects the method string the column must carry: 0 TBP, 1 D86, 2 D2887, 3
            // D1160. Other values give NaN.
            switch (iCurveType)
            {
                case 0:
                    curveType = "TBP";
                    break;
                case 1:
                    curveType = "D86";
                    break;
                case 2:
                    curveType = "D2887";
                    break;
                case 3:
                    curveType = "D1160";
                    break;
                default:
                    return double.NaN;
            }

            string instanceName = string.Empty;
            // iBasis selects the distillation property in the same code order as the composition
            // switch: 0 mass, 1 volume, 2 mole.
            switch (iBasis)
            {
                case 0:
                    instanceName = "Distillation Mass @ X Pct";
                    break;
                case 1:
                    instanceName = "Distillation Vol @ X Pct";
                    break;
                case 2:
                    instanceName = "Distillation Mole @ X Pct";
                    break;
                default:
                    return double.NaN;
            }

            // The yield is matched as a percent parameter within VALVARIAPreDefineValue.TOL * 1000
            // of the instance's parameter, and the curve as the instance's method. For example,
            // yield 50 with iCurveType 1 and iBasis 1 finds the Distillation Vol @ X Pct column at
            // 50 % with method D86.
            IValvariaPropertyInstance propertyInstance = this.FindPropertyInstanceFromTable(
                isInput,
                cutPropTable.Properties.PropertyInstances,
                instanceName,
                yield,
                "%",
                curveType,
                string.Empty);
            if (propertyInstance == null)
            {
                return double.NaN;
            }

            IValvariaPropertyValue propertyValue = cutPropTable[cutDesc, propertyInstance];
            if (propertyValue == null || propertyValue.VType == ValvariaValueType.Na)
            {
                return double.NaN;
            }

            // A property with a Temperature dimension comes back in C through
            // GetHYSYSInternalUnitValue. That is the same unit
            // SetAssayDistillationCutPropertyValue writes in.
            if (string.IsNullOrEmpty(propertyInstance.Property.UnitDimensionName))
            {
                return propertyValue.ValueSI;
            }

            IValvariaUnitValue unitValue = this.GetHYSYSInternalUnitValue(propertyInstance.Property.UnitDimensionName);
            return propertyValue.GetValueInUnits(unitValue);
        }

        /// <summary>Set Value of specified property at spceified cut at specified cut for Input Table</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="cutIBP">Cut initial boiling point</param>
        /// <param name="cutFBP">Cut final boiling point</param>
        /// <param name="propertyName">The property name</param>
        /// <param name="parameterValue">The parameter value</param>
        /// <param name="parameterUnit">The parameter unit</param>
        /// <param name="propertyValue">The property value</param>
        /// <returns>bool value indicates value set successfully</returns>
        public bool SetAssayInputCutPropertyValue(Guid assayID, double cutIBP, double cutFBP, string propertyName, double parameterValue, string parameterUnit, double propertyValue)
        {
            // Writes go only to the input tables. isInput is fixed to true, so the raw-data Input
            // cut set is edited.
            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, true, 0);
            if (cutPropTable == null)
                return false;

            IValvariaCutDescription cutDesc = this.FindCutFromTable(cutIBP, cutFBP, cutPropTable);
            if (cutDesc == null)
                return false;

            // The column is matched with no method, so only method-less instances can be written
            // through this setter.
            IValvariaPropertyInstance propertyInstance = this.FindPropertyInstanceFromTable(
                true, 
                cutPropTable.Properties.PropertyInstances, 
                propertyName, 
                parameterValue, 
                parameterUnit, 
                string.Empty, 
                string.Empty);
            if (propertyInstance == null)
                return false;

            //change to wait cursor as we may recharacterize assays which will take time..
            Cursor previous = Mouse.OverrideCursor;
            // The prior override cursor, which may be null, is saved just above, and the finally
            // block puts back exactly that value. The wait cursor stays on through the write, the
            // event handlers and any re-characterization.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // The current value is fetched, but the next statement replaces it. Each write
                // therefore starts from a value object newly created at that cell.
                IValvariaPropertyValue valvariaPropertyValue = cutPropTable[cutDesc, propertyInstance];

                //always create new property value
                valvariaPropertyValue = cutPropTable.CreateAt(cutDesc, propertyInstance);

                // A null from CreateAt ends the write with false. The finally block still restores
                // the cursor.
                if (valvariaPropertyValue == null)
                {
                    return false;
                }

                //set property value                
                if (string.IsNullOrEmpty(propertyInstance.Property.UnitDimensionName))
                {
                    // A unitless property takes the number as SI. Any other property treats the
                    // number as being in the fixed unit from GetHYSYSInternalUnitValue, the same
                    // unit the getters return, so a value read and written back is unchanged.
                    valvariaPropertyValue.ValueSI = propertyValue;
                }
                else
                {
                    IValvariaUnitValue unitValue = this.GetHYSYSInternalUnitValue(propertyInstance.Property.UnitDimensionName);

                    valvariaPropertyValue.SetValueInUnits(propertyValue, unitValue);
                }

                // The current case id goes into the event so subscribers know which case changed.
                // Guid.Empty is sent when there is no current case.
                IValvariaCase currentHSCase = _unityContainer.Resolve<IValvariaDocument>().GetCurrentCase();

                // UpdateRefeeding with the InputTableCell source tells listeners that one input
                // cell of this single assay changed.
                VALVARIAAssayChangeEventArgs arg = new VALVARIAAssayChangeEventArgs(
                    VALVARIAAssayChangedType.UpdateRefeeding,
                    new List<Guid>() { assayID },
                    currentHSCase == null ? Guid.Empty : currentHSCase.uuid)
                    {
                        InputChangeSource = VALVARIAAssayInputChangeSource.InputTableCell,
                        Sender = this
                    };

                // The change event is published before CheckAssayStatus. Listeners therefore see
                // the input edit before any re-characterization event.
                this._eventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Publish(arg);

                // May re-characterize the assay and publish an UpdateDuty event, as described in
                // CheckAssayStatus.
                this.CheckAssayStatus(assayID);

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the table, the unit conversion, the listeners or the status
                // check is reported as false. A value already stored in the cell stays stored.
                return false;
            }
            finally //change to normal cursor
            {
                //Keep changed back
                Mouse.OverrideCursor = previous;
            }
        }

        /// <summary>Set value of specified property at specified cut for components table</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="cutIBP">Cut initial boiling point</param>
        /// <param name="cutFBP">Cut final boiling point</param>
        /// <param name="componentName">The property name</param>
        /// <param name="iBasis">Basis, 0: mass, 1: volume, 2: mole</param>
        /// <param name="componentValue">The property value</param>
        /// <returns>bool value indicates value set succesfully</returns>
        public bool SetAssayPureComponentCutPropertyValue(Guid assayID, double cutIBP, double cutFBP, string componentName, int iBasis, double componentValue)
        {
            // Writes go only to the input component table.
            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, true, 1);
            if (cutPropTable == null)
                return false;

            IValvariaCutDescription cutDesc = this.FindCutFromTable(cutIBP, cutFBP, cutPropTable);
            if (cutDesc == null)
                return false;

            string instanceName = string.Empty;
            // An out-of-range iBasis returns false before the cursor or the table is touched.
            switch (iBasis)
            {
                case 0:
                    instanceName = "MassComposition";
                    break;
                case 1:
                    instanceName = "VolumeComposition";
                    break;
                case 2:
                    instanceName = "MoleComposition";
                    break;
                default:
                    return false;
            }
            // The target column is the composition property for the basis whose component name or
            // display name equals componentName.
            IValvariaPropertyInstance propertyInstance = this.FindPropertyInstanceFromTable(
                true,
                cutPropTable.Properties.PropertyInstances,
                instanceName,  
                double.NaN,
                string.Empty,
                string.Empty,
                componentName);
            if (propertyInstance == null)
                return false;

            //change to wait cursor as we may recharacterize assays which will take time..
            Cursor previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // An existing value is overwritten in place. Only an empty cell leads to creating
                // a value and clearing the other bases.
                IValvariaPropertyValue valvariaPropertyValue = cutPropTable[cutDesc, propertyInstance];
                if (valvariaPropertyValue == null)
                {
                    // A value is created for the chosen basis. Below, the same component's cells
                    // in the other two composition columns at this cut are set to null, so a newly
                    // filled component holds one basis only.
                    valvariaPropertyValue = cutPropTable.CreateAt(cutDesc, propertyInstance);

                    // propertyInstance serves as scratch for the lookups that follow. The target
                    // column is kept here and restored after the switch because the unit rule
                    // below reads its dimension.
                    IValvariaPropertyInstance originalInstance = propertyInstance;
                    switch (iBasis)
                    {
                        case 0: //Set mass fraction, need to clear Volume and Mole first
                            propertyInstance = this.FindPropertyInstanceFromTable(
                                true, 
                                cutPropTable.Properties.PropertyInstances,
                                "VolumeComposition",
                                double.NaN,
                                string.Empty,
                                string.Empty,
                                componentName);
                            // Only cells that hold a value are nulled. A column that does not
                            // exist for this component is skipped.
                            if (propertyInstance != null 
                                && cutPropTable[cutDesc, propertyInstance] != null)
                            {
                                cutPropTable[cutDesc, propertyInstance] = null;
                            }

                            propertyInstance = this.FindPropertyInstanceFromTable(
                                true, 
                                cutPropTable.Properties.PropertyInstances,
                                "MoleComposition", 
                                double.NaN,
                                string.Empty,
                                string.Empty,
                                componentName);
                            if (propertyInstance != null
                                && cutPropTable[cutDesc, propertyInstance] != null)
                            {
                                cutPropTable[cutDesc, propertyInstance] = null;
                            }
                            break;

                        case 1: //Set volume fraction, need to clear Mass and Mole first
                            propertyInstance = this.FindPropertyInstanceFromTable(
                                true, 
                                cutPropTable.Properties.PropertyInstances,
                                "MassComposition", 
                                double.NaN,
                                string.Empty,
                                string.Empty,
                                componentName);
                            if (propertyInstance != null
                                && cutPropTable[cutDesc, propertyInstance] != null)
                            {
                                cutPropTable[cutDesc, propertyInstance] = null;
                            }

                            propertyInstance = this.FindPropertyInstanceFromTable(
                                true, 
                                cutPropTable.Properties.PropertyInstances,
                                "MoleComposition", 
                                double.NaN,
                                string.Empty,
                                string.Empty,
                                componentName);
                            if (propertyInstance != null
                                && cutPropTable[cutDesc, propertyInstance] != null)
                            {
                                cutPropTable[cutDesc, propertyInstance] = null;
                            }
                            break;

                        case 2: //Set mole fraction,need to clear Mass and Volume first
                            propertyInstance = this.FindPropertyInstanceFromTable(
                                true,
                                cutPropTable.Properties.PropertyInstances,
                                "VolumeComposition",
                                double.NaN,
                                string.Empty,
                                string.Empty,
                                componentName);
                            if (propertyInstance != null
                                && cutPropTable[cutDesc, propertyInstance] != null)
                            {
                                cutPropTable[cutDesc, propertyInstance] = null;
                            }

                            propertyInstance = this.FindPropertyInstanceFromTable(
                                true,
                                cutPropTable.Properties.PropertyInstances,
                                "MassComposition",
                                double.NaN,
                                string.Empty,
                                string.Empty,
                                componentName);
                            if (propertyInstance != null
                                && cutPropTable[cutDesc, propertyInstance] != null)
                            {
                                cutPropTable[cutDesc, propertyInstance] = null;
                            }
                            break;
                    }
                    // The target column is restored before its unit dimension is read.
                    propertyInstance = originalInstance;
                }

                // A null here can only come from CreateAt returning nothing for the empty cell.
                if (valvariaPropertyValue == null)
                {
                    return false;
                }

                //set property value
                if (string.IsNullOrEmpty(propertyInstance.Property.UnitDimensionName))
                {
                    // The same unit rule as the input-table setter applies. A composition property
                    // with no dimension stores the number unchanged in SI.
                    valvariaPropertyValue.ValueSI = componentValue;
                }
                else
                {
                    IValvariaUnitValue unitValue = this.GetHYSYSInternalUnitValue(propertyInstance.Property.UnitDimensionName);

                    valvariaPropertyValue.SetValueInUnits(componentValue, unitValue);
                }

                IValvariaCase currentHSCase = _unityContainer.Resolve<IValvariaDocument>().GetCurrentCase();

                VALVARIAAssayChangeEventArgs arg = new VALVARIAAssayChangeEventArgs(
                    VALVARIAAssayChangedType.UpdateRefeeding,
                    new List<Guid>() { assayID },
                    currentHSCase == null ? Guid.Empty : currentHSCase.uuid)
                    {
                        // Same event as the input-table write, but with the ComponentTableCell
                        // source.
                        InputChangeSource = VALVARIAAssayInputChangeSource.ComponentTableCell,
                        Sender = this
                    };

                this._eventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Publish(arg);

                this.CheckAssayStatus(assayID);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                //Keep changed back
                Mouse.OverrideCursor = previous;
            }
        }

        /// <summary>Set value of specified property at specified cut for pseudo components</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="cutIBP">Cut initial boiling point</param>
        /// <param name="cutFBP">Cut final boiling point</param>
        /// <param name="iBasis">Basis, 0: mass, 1: volume, 2: mole</param>
        /// <param name="iCurveType">curve type: 0: TBP, 1: D86, 2: D2887, 3: D1160</param>
        /// <param name="yield">yield percentage</param>
        /// <param name="distillationTemperature">The distillation temperature</param>
        /// <returns>bool value indicates value set succesfully</returns>
        public bool SetAssayDistillationCutPropertyValue(Guid assayID, double cutIBP, double cutFBP, double yield, int iBasis, int iCurveType, double distillationTemperature)
        {
            // Writes go only to the input distillation table.
            IValvariaPropertiesForCutsTable cutPropTable = this.getCutPropertyTable(assayID, true, 2);
            if (cutPropTable == null)
                return false;

            IValvariaCutDescription cutDesc = this.FindCutFromTable(cutIBP, cutFBP, cutPropTable);
            if (cutDesc == null)
                return false;

            string curveType = string.Empty;
            // Curve and basis codes use the same mapping as GetAssayDistillationCutPropertyValue.
            // Unknown codes return false before the cursor changes.
            switch (iCurveType)
            {
                case 0:
                    curveType = "TBP";
                    break;
                case 1:
                    curveType = "D86";
                    break;
                case 2:
                    curveType = "D2887";
                    break;
                case 3:
                    curveType = "D1160";
                    break;
                default:
                    return false;
            }

            string instanceName = string.Empty;
            switch (iBasis)
            {
                case 0:
                    instanceName = "Distillation Mass @ X Pct";
                    break;
                case 1:
                    instanceName = "Distillation Vol @ X Pct";
                    break;
                case 2:
                    instanceName = "Distillation Mole @ X Pct";
                    break;
                default:
                    return false;
            }
            // The column is found by basis property name, yield in percent and curve method.
            IValvariaPropertyInstance propertyInstance = this.FindPropertyInstanceFromTable(
                true,
                cutPropTable.Properties.PropertyInstances,
                instanceName,
                yield,
                "%",
                curveType,
                string.Empty);
            if (propertyInstance == null)
                return false;

            //change to wait cursor as we may recharacterize assays which will take time..
            Cursor previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // An existing value is overwritten in place. Only an empty cell leads to creation
                // and clearing.
                IValvariaPropertyValue valvariaPropertyValue = cutPropTable[cutDesc, propertyInstance];
                if (valvariaPropertyValue == null)
                {
                    valvariaPropertyValue = cutPropTable.CreateAt(cutDesc, propertyInstance);

                    // The target column is saved here and restored after the switch, as in the
                    // component setter, because the lookups below reuse the variable.
                    IValvariaPropertyInstance originalInstance = propertyInstance;
                    switch (iBasis)
                    {
                        // The mole basis is created without clearing anything. Mass and volume
                        // clear each other's cell at the same yield and curve, and no branch
                        // clears the mole column.
                        case 2: //Set mole fraction, do not clear outhers
                            break;
                        case 0: //Set mass fraction, need to clear Volume first
                            propertyInstance = this.FindPropertyInstanceFromTable(
                                true,
                                cutPropTable.Properties.PropertyInstances,
                                "Distillation Vol @ X Pct",
                                yield,
                                "%",
                                curveType,
                                string.Empty);
                            // Only a cell that holds a value is cleared. A missing volume column
                            // at this yield and curve is skipped.
                            if (propertyInstance != null
                                && cutPropTable[cutDesc, propertyInstance] != null)
                            {
                                cutPropTable[cutDesc, propertyInstance] = null;
                            }

                            break;
                        case 1: //Set volume fraction, need to clear Mass first
                            propertyInstance = this.FindPropertyInstanceFromTable(
                                true, 
                                cutPropTable.Properties.PropertyInstances,
                                "Distillation Mass @ X Pct",
                                yield,
                                "%",
                                curveType,
                                string.Empty);
                            if (propertyInstance != null
                                && cutPropTable[cutDesc, propertyInstance] != null)
                            {
                                cutPropTable[cutDesc, propertyInstance] = null;
                            }
                            break;
                    }
                    propertyInstance = originalInstance;
                }

                if (valvariaPropertyValue == null)
                {
                    return false;
                }

                //set property value
                if (string.IsNullOrEmpty(propertyInstance.Property.UnitDimensionName))
                {
                    // The temperature is stored in the fixed unit of the property's dimension, C
                    // for Temperature, the unit the distillation getter reads back in.
                    valvariaPropertyValue.ValueSI = distillationTemperature;
                }
                else
                {
                    IValvariaUnitValue unitValue = this.GetHYSYSInternalUnitValue(propertyInstance.Property.UnitDimensionName);

                    valvariaPropertyValue.SetValueInUnits(distillationTemperature, unitValue);
                }

                IValvariaCase currentHSCase = _unityContainer.Resolve<IValvariaDocument>().GetCurrentCase();

                VALVARIAAssayChangeEventArgs arg = new VALVARIAAssayChangeEventArgs(
                    VALVARIAAssayChangedType.UpdateRefeeding,
                    new List<Guid>() { assayID },
                    currentHSCase == null ? Guid.Empty : currentHSCase.uuid)
                    {
                        // Same event as the other setters, but with the DistillationTableCell
                        // source.
                        InputChangeSource = VALVARIAAssayInputChangeSource.DistillationTableCell,
                        Sender = this
                    };

                this._eventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Publish(arg);

                this.CheckAssayStatus(assayID);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                //Keep changed back
                Mouse.OverrideCursor = previous;
            }
        }

        /// <summary>Get IValvariaPropertiesForCutsTable object by assay ID and table type</summary>
        /// <param name="assayID">The assay unique identifier</param>
        /// <param name="isInput">bool value indicates input or results</param>
        /// <param name="tableType">0: Input or Results Characterization Table</param>
        ///                         1: Pure Component Table
        ///                         2: Distillation Curves Table
        /// <returns>IValvariaPropertiesForCutsTable object</returns>
        private IValvariaPropertiesForCutsTable getCutPropertyTable(Guid assayID, bool isInput, int tableType)
        {
            //find assay from current document
            IValvariaAssay assay = _unityContainer.Resolve<IValvariaDocument>().GetCurrentCase().Assays.FirstOrDefault((IValvariaAssay a) => Equals(a.uuid, assayID));
            // The assay is found by id among the current case's assays. An unknown id gives null,
            // and each caller then returns NaN, false or an empty list.
            if (assay == null)
                return null;

            // only allow results data when the assay is calculated
            if (!isInput && assay.Description.Status != ValvariaAssayStatus.Calculated)
                return null;

            //determine what to return
            switch (tableType)
            {
                // On input, type 0 needs a raw-data cut set keyed "Input". Other named cut sets
                // are never returned here.
                case 0:
                    if (isInput)
                    {
                        // input table can only be crude
                        if (assay.namedRawDataCuts == null
                                || !assay.namedRawDataCuts.ContainsKey("Input"))
                            return null;

                        return assay.namedRawDataCuts["Input"];
                    }

                    // On results, type 0 is the characterization table. The status check above has
                    // already required Calculated.
                    return assay.Characterization;
                // Type 1 is the component data on input and the characterized components on
                // results.
                case 1:
                    if (isInput)
                    {
                        return assay.ComponentData;
                    }
                    else
                    {
                        return assay.CharacterizedComponents;
                    }
                // Type 2 is the distillation data on input and the characterized distillation on
                // results.
                case 2:
                    if (isInput)
                    {
                        return assay.DistillationData;
                    }
                    else
                    {
                        return assay.CharacterizedDistillation;
                    }
                // Any tableType other than 0, 1 or 2 yields null.
                default:
                    return null;
            }
        }

        /// <summary>Get IValvariaUnitValue object with given dimension name</summary>
        /// <param name="dimensionName">The dimension name</param>
        /// <returns>IValvariaUnitValue object reference</returns>
        private IValvariaUnitValue GetHYSYSInternalUnitValue(string dimensionName)
        {
            // Maps a property's dimension name to the single unit all reads and writes here use
            // for it. The match is by exact, case-sensitive name.
            IValvariaUnitTable unitTable = _unityContainer.Resolve<IValvariaUnitTable>();

            switch (dimensionName)
            {
                case "Temperature":
                    return unitTable.FindDimension(dimensionName).FindValue("C");

                case "Standard Density":
                    return unitTable.FindDimension(dimensionName).FindValue("kg/m3");

                // For example, a Kinematic Visc. value is always read and written in cSt, whatever
                // unit the assay shows.
                case "Kinematic Visc.":
                    return unitTable.FindDimension(dimensionName).FindValue("cSt");

                case "Acidity":
                    return unitTable.FindDimension(dimensionName).FindValue("mg KOH/g");

                case "Mass":
                    return unitTable.FindDimension(dimensionName).FindValue("kg");

                case "Percent":
                    return unitTable.FindDimension(dimensionName).FindValue("%");

                case "Pressure":
                    return unitTable.FindDimension(dimensionName).FindValue("kPa");

                case "Small Length":
                    return unitTable.FindDimension(dimensionName).FindValue("m");

                case "Volume":
                    return unitTable.FindDimension(dimensionName).FindValue("m3");
            }

            // Dimension names outside this list give null.
            return null;
        }

        /// <summary>Find cut description given cut initial and final boiling point</summary>
        /// <param name="cutIBP">Cut initial boiling point</param>
        /// <param name="cutFBP">Cut final boiling point</param>
        /// <param name="cutPropTable">The IValvariaPropertiesForCutsTable object</param>
        /// <returns>IValvariaCutDescription object reference</returns>
        private IValvariaCutDescription FindCutFromTable(double cutIBP, double cutFBP, IValvariaPropertiesForCutsTable cutPropTable)
        {
            // A table with no cuts cannot contain a matching row.
            if (cutPropTable.Cuts == null
                || cutPropTable.Cuts.Cuts == null
                || cutPropTable.Cuts.Cuts.Count() == 0)
                return null;

            // Stored cut bounds are converted to Celsius, so cutIBP and cutFBP must be given in C.
            IValvariaUnitValue HYSYSCelsius = _unityContainer.Resolve<IValvariaUnitTable>().FindDimension("Temperature").FindValue("C");

            foreach (IValvariaCutDescription cutDesc in cutPropTable.Cuts.Cuts)
            {
                // Both bounds must be within 0.01 C, and the first cut in collection order that
                // passes is returned. For example, 64.995 and 180.004 match a stored 65 to 180 C
                // cut, while 64.98 does not.
                if (System.Math.Abs(cutIBP - cutDesc.LowerTemperature.GetValueInUnits(HYSYSCelsius)) <= 0.01
                    && (System.Math.Abs(cutFBP - cutDesc.UpperTemperature.GetValueInUnits(HYSYSCelsius)) <= 0.01))
                {
                    return cutDesc;
                }
            }

            // No cut lies within the tolerance.
            return null;
        }

        /// <summary>Find property instance given HYSYS property name and parameter value and unit</summary>
        /// <param name="isinput">bool value indicates input or results</param>
        /// <param name="propertyInstances">A collection of IValvariaPropertyInstance</param>
        /// <param name="propertyName">Property name</param>
        /// <param name="parameterValue">Parameter value</param>
        /// <param name="parameterUnit">Parameter unit</param>
        /// <param name="method">Method</param>
        /// <param name="componentName">Component name</param>
        /// <returns>IValvariaPropertyInstance reference</returns>
        private IValvariaPropertyInstance FindPropertyInstanceFromTable(bool isinput, IEnumerable<IValvariaPropertyInstance> propertyInstances, string propertyName, double parameterValue, string parameterUnit, string method, string componentName)
        {
            // A null or empty instance list has nothing to match.
            if (propertyInstances == null 
                || propertyInstances.Count() == 0)
                return null;

            // The unit table and the component list are resolved once per search rather than once
            // per instance.
            IValvariaUnitTable unitTable = _unityContainer.Resolve<IValvariaUnitTable>();

            IValvariaComponentList componentList = _unityContainer.Resolve<IValvariaComponentList>();

            // Instances are tested in collection order, and the first that passes every check is
            // returned. Later instances that would also match are never reached.
            foreach (IValvariaPropertyInstance propertyInstance in propertyInstances)
            {
                //compare name
                if (!string.Equals(propertyName, propertyInstance.Property.Name))
                    continue;

                //If parameter is not null then match parameter value and unit
                if (propertyInstance.Parameter != null)
                {
                    //if parameter value type is na then continue
                    if (propertyInstance.Parameter.VType == ValvariaValueType.Na)
                        continue;

                    //for component type parameter
                    if (propertyInstance.Parameter.VType == ValvariaValueType.Component)
                    {
                        // A component parameter holds a key that is resolved against the global
                        // component list. An instance whose key is not found never matches.
                        IValvariaComponent comp = componentList.FindComponent(propertyInstance.Parameter.StringValue);
                        if (comp == null)
                            continue;
                        //HYSYS component name can be either HYSYS complete name or Aliases
                        if (!string.Equals(comp.Name, componentName) && !string.Equals(comp.HysysDisplayName, componentName))
                            continue;
                    }
                    else if (propertyInstance.Parameter.VType == ValvariaValueType.Numeric) //for numeric type parameter
                    {
                        // When the property declares a parameter dimension, the stored parameter
                        // is converted into the caller's parameterUnit before comparison.
                        // Otherwise the raw SI value is compared. Either way the allowed gap is
                        // VALVARIAPreDefineValue.TOL * 1000.
                        if (!string.IsNullOrEmpty(propertyInstance.Property.ParameterUnitDimensionName))
                        {
                            IValvariaUnitValue unitValue = unitTable.FindDimension(propertyInstance.Property.ParameterUnitDimensionName).FindValue(parameterUnit);
                            if (System.Math.Abs(parameterValue - propertyInstance.Parameter.GetValueInUnits(unitValue)) > VALVARIAPreDefineValue.TOL * 1000)
                                continue;
                        }
                        else
                        {
                            if (System.Math.Abs(parameterValue - propertyInstance.Parameter.ValueSI) > VALVARIAPreDefineValue.TOL * 1000)
                                continue;
                        }
                    }
                }

                //continue to check method
                if (!isinput && !string.IsNullOrEmpty(propertyInstance.Method))
                {
                    // For results, an instance that carries a method matches only that exact
                    // method.
                    if (!string.Equals(propertyInstance.Method, method))
                        continue;
                }
                else //must be equal or if not specified
                {
                    // string.Equals treats null and empty as different, so the second clause lets
                    // a method-less instance match a call with no method whichever of null or
                    // empty each side uses. A non-empty method on either side still requires
                    // equality.
                    if (!string.Equals(propertyInstance.Method, method) 
                        && (!string.IsNullOrEmpty(propertyInstance.Method) || !string.IsNullOrEmpty(method)))
                        continue;
                }

                // Parameters that are null or of a value type other than Na, Component or Numeric
                // are not compared, so in those cases name and method alone decide the match.
                return propertyInstance;
            }

            return null;
        }

        /// <summary>format cut initial/final boiling point</summary>
        /// <param name="cutTemperature">Cut temperature</param>
        /// <returns>Formated cut temperature string</returns>
        private string formatCutIBPAndFBP(double cutTemperature)
        {
            // A NaN temperature gives an empty number part in the label.
            if (double.IsNaN(cutTemperature))
                return string.Empty;

            // The number has at most two decimals and no trailing zeros, in the current culture.
            // For example, 65.0 gives "65" and 180.456 gives "180.46".
            return cutTemperature.ToString("#.##");
        }

        /// <summary>Check Assay Status to make sure the status is valid</summary>
        /// <param name="assayID">The assay unique identifier</param>
        private void CheckAssayStatus(Guid assayID)
        {
            // The assay is looked up again in the current case, after the setter's change has been
            // published.
            IValvariaCase currentHSCase = _unityContainer.Resolve<IValvariaDocument>().GetCurrentCase();
            IValvariaAssay assay = currentHSCase.Assays.FirstOrDefault(a => Equals(a.uuid, assayID));

            if (assay == null)
            {
                return;
            }

            // Acts only on an assay set to auto-characterize whose status after the write is
            // NotCalculated. In every other case nothing is recalculated and no second event is
            // sent.
            if (assay.IsAutoCharacterize && assay.Description.Status == ValvariaAssayStatus.NotCalculated)
            {
                //Change OverWriteType first
                if (assay.OverWriteType != -1)
                {
                    // OverWriteType is reset to -1 before characterizing. The property is assigned
                    // only when it differs.
                    assay.OverWriteType = -1;
                }

                // AdjustBulk is forced on for this characterization and property-table
                // calculation, then set back to the value it had before.
                bool previousAdjust = assay.AdjustBulk;

                //Recalculate 
                assay.AdjustBulk = true;
                assay.Characterize();

                // The property table is calculated after Characterize, on the same assay object,
                // while AdjustBulk is still true.
                HYSYSUtility.CalculatePropertyTable(this._unityContainer, assay);

                assay.AdjustBulk = previousAdjust;

                //Publish result asasy changed event
                VALVARIAAssayChangeEventArgs args = new VALVARIAAssayChangeEventArgs(
                    VALVARIAAssayChangedType.UpdateDuty,
                    new List<Guid>() { assayID },
                    currentHSCase == null ? Guid.Empty : currentHSCase.uuid)
                    {
                        // UpdateDuty tells listeners that this assay's results changed. It follows
                        // the UpdateRefeeding event the setter has already sent for the input
                        // change.
                        Sender = this
                    };

                this._eventAggregator.GetEvent<VALVARIAAssayChangeEvent>().Publish(args);
            }
        }
    }
}
