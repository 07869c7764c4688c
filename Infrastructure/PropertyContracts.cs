/*
 * Declares the contracts for assay properties, their instances, instance lists and values, which
 * the model classes implement and AfamPropertiesForCutsTable works through. A property describes a
 * quantity and its unit dimension. An instance binds a property to a unit, a method and an
 * optional parameter, and makes the values for table cells. An instance list orders a table's
 * columns, and a value holds either a number in SI or a text.
 */
using System.Collections.Generic;

namespace BelneLia.TorroRex.Infrastructure
{
    public interface IAfamPropertyDescription
    {
        AfamGradientType Gradient { get; }
    }

    public interface IAfamProperty : IAfamPropertyDescription
    {
        string Name { get; }
        string GroupName { get; }
        AfamPropertyClass PropertyClass { get; }
        string UnitDimensionName { get; }
        IValvariaUnitDimension Units { get; }
        AfamValueType ParameterType { get; }
        string ParameterName { get; }
        string ParameterUnitDimensionName { get; }
        bool GenerateMicrocut { get; }
        bool Adjustable { get; }
        string EstimationMethod { get; }
        string BulkPropertyCalculation { get; }
        string BlendingMethod { get; }
        IEnumerable<string> BlendingMethods { get; }
        bool AdjustBulkValue { get; }
        int UseEmpty { get; }
        int MixingEquation { get; }
        List<double> MixingParams { get; }
        double MinThreshold { get; }
        double LowerLimit { get; }
        double UpperLimit { get; }
        AfamPropertyRange RangeType { get; }
        double RangeMin { get; }
        double RangeMax { get; }
        string ExtrapolationBelowRange { get; }
        string ExtrapolationAboveRange { get; }
        double FixedValueBelowRange { get; }
        double FixedValueAboveRange { get; }
        double alpha { get; }
        double beta { get; }
        bool IsFormula { get; }
        string FormulaStringForEngine { get; }
        IEnumerable<string> IndepPropInstList { get; }
        IEnumerable<string> FormulaMethods { get; }
        bool AddFormulaMethod(string methodName, string expression, string expressionForEngine, List<string> indepPropInstList);
        bool RemoveFormulaMethod(string methodName);
    }

    public interface IAfamPropertyGroup
    {
        IEnumerable<IAfamProperty> Properties { get; }
    }

    public interface IAfamPropertyGroupList
    {
        IAfamPropertyGroup Find(string groupName);
    }

    public interface IAfamPropertyList
    {
        IAfamPropertyGroupList GroupList { get; }
        bool SuspendSave { get; set; }
        IAfamProperty Find(string propertyName);
        IAfamProperty CreateFormulaProperty(string propertyName, string groupName, string expression, string expressionForEngine, List<string> indepPropInstList);
        void RemoveProperty(IAfamProperty property);
        IAfamPropertyValue newValue();
    }

    /// <summary>
    /// AfamPropertiesForCutsTable keys its cells by the instance object, so two instances of one
    /// property are separate columns.
    /// </summary>
    public interface IAfamPropertyInstance
    {
        IAfamProperty Property { get; }
        string Description { get; }
        string UnitDimensionName { get; }
        /// <summary>
        /// AfamPropertyValue converts ValueInDefaultUnits through the UnitValue of its own
        /// instance; a null unit leaves the number in SI.
        /// </summary>
        IAfamUnitValue UnitValue { get; set; }
        /// <summary>
        /// May be null; CopyInto copies it into the target's new instance only when set, and writes
        /// into that instance's own Parameter object.
        /// </summary>
        IAfamPropertyValue Parameter { get; }
        string Method { get; set; }
        /// <summary>
        /// AfamPropertiesForCutsTable.Create calls this, and an AfamPropertyValue made here starts
        /// empty; it is not in any table until CreateAt or the cell indexer stores it.
        /// </summary>
        IAfamPropertyValue CreatePropertyValue();
        int CompareTo(IAfamPropertyInstance other);
    }

    public interface IAfamPropertyInstanceList
    {
        int Length { get; }
        IAfamPropertyInstance this[int index] { get; }
        IEnumerable<IAfamPropertyInstance> PropertyInstances { get; }
        IEnumerable<IAfamPropertyInstance> PropertyInstancesForProperty(string propertyName);
        int IndexOf(IAfamPropertyInstance instance);
        IAfamPropertyInstance CreatePropertyInstance(string propertyName);
        IAfamPropertyInstance CreatePropertyInstanceAt(string propertyName, int index);
        void RemovePropertyInstance(IAfamPropertyInstance instance);
        void RemovePropertyInstanceAt(int index);
        /// <summary>
        /// The tables call this from CopyTable, InitializeShape and their private Merge to take in
        /// another list's columns.
        /// </summary>
        void Merge(IAfamPropertyInstanceList other);
    }

    /// <summary>
    /// In AfamPropertyValue, setting ValueSI or StringValue also sets VType; the tables' CopyValue
    /// writes VType last, so the source's type wins, Empty included.
    /// </summary>
    public interface IAfamPropertyValue
    {
        AfamValueType VType { get; set; }
        AfamRelative Relationship { get; }
        double ValueSI { get; set; }
        double ValueInCurrentUnits { get; set; }
        double ValueInDefaultUnits { get; set; }
        string ValueStringSI { get; }
        string StringValue { get; set; }
        /// <summary>
        /// AfamPropertyValue does not read the entered flag here or in SetStringValue.
        /// </summary>
        void SetValueSI(double value, bool entered = true);
        void SetStringValue(string value, bool entered);
        /// <summary>
        /// A null unit returns the SI number unchanged; otherwise the unit converts it, e.g. with
        /// ToSIA 2 and ToSIB 10, an SI value of 30 gives (30 - 10) / 2 = 10.
        /// </summary>
        double GetValueInUnits(IAfamUnitValue unit);
        void SetValueInUnits(double value, IAfamUnitValue unit);
    }

    public interface IAfamParameterizedPropertyValue : IAfamPropertyValue
    {
    }

    public interface IAfamPropertySort
    {
    }

    public interface IAfamPropertyFormula
    {
        /// <summary>
        /// The computed value is handed back through retVals, not as a return value.
        /// </summary>
        void GetFormulaPropertyValue(string propertyName, string expression, Dictionary<string, double> indepPropVals, ref double retVals);
    }
}
