/*
 * Builds the property catalogue from a tab-separated file, plus the table columns that refer to
 * it. AfamPropertyList reads each row into an AfamProperty and resolves its unit dimension through
 * the unit table. It files each property both in load order and under its group through
 * AfamPropertyGroupList.FindOrAdd, and formula properties created later go through the same Add
 * path. AfamPropertyInstance pairs a property with an optional parameter value and a display unit
 * for one column, bound to a case. AfamPropertyInstanceList keeps an assay's ordered columns,
 * creates them through the assay, and merges columns from other lists by sharing the same instance
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// A property of the catalogue (Data/Properties.tsv): its unit dimension, parameter, blending and limits.
    /// </summary>
    public class AfamProperty : IAfamProperty
    {
        /// <summary>
        /// Maps method name to display expression; the engine expression and independent columns
        /// are held once per property, not per method.
        /// </summary>
        private readonly Dictionary<string, string> _formulaMethods = new Dictionary<string, string>();

        public AfamProperty(string name)
        {
            Name = name;
            Aliases = new List<string>();
            MixingParams = new List<double>();
            IndepPropInstList = new List<string>();
        }

        public string Name { get; private set; }
        public List<string> Aliases { get; private set; }
        public string GroupName { get; set; }
        public AfamPropertyClass PropertyClass { get; set; }
        public string UnitDimensionName { get; set; }
        public IValvariaUnitDimension Units { get; set; }
        public AfamValueType ParameterType { get; set; }
        public string ParameterName { get; set; }
        public string ParameterUnitDimensionName { get; set; }
        public bool GenerateMicrocut { get; set; }
        public bool Adjustable { get; set; }
        public string EstimationMethod { get; set; }
        public string BulkPropertyCalculation { get; set; }
        public string BlendingMethod { get; set; }

        public IEnumerable<string> BlendingMethods
        {
            // A one-element sequence holding the single BlendingMethod, even when that is null.
            get { return new[] { BlendingMethod }; }
        }

        public bool AdjustBulkValue { get; set; }
        public int UseEmpty { get; set; }
        public int MixingEquation { get; set; }
        public List<double> MixingParams { get; private set; }
        public double MinThreshold { get; set; }
        public double LowerLimit { get; set; }
        public double UpperLimit { get; set; }
        public AfamPropertyRange RangeType { get; set; }
        public double RangeMin { get; set; }
        public double RangeMax { get; set; }
        public string ExtrapolationBelowRange { get; set; }
        public string ExtrapolationAboveRange { get; set; }
        public double FixedValueBelowRange { get; set; }
        public double FixedValueAboveRange { get; set; }
        public double alpha { get; set; }
        public double beta { get; set; }
        public AfamGradientType Gradient { get; set; }

        public bool IsFormula
        {
            // True once any formula method has been added; RemoveFormulaMethod does not clear
            // FormulaStringForEngine.
            get { return FormulaStringForEngine != null; }
        }

        public string FormulaStringForEngine { get; private set; }
        public IEnumerable<string> IndepPropInstList { get; private set; }

        public IEnumerable<string> FormulaMethods
        {
            get { return _formulaMethods.Keys; }
        }

        public bool AddFormulaMethod(string methodName, string expression, string expressionForEngine, List<string> indepPropInstList)
        {
            // A duplicate method name is rejected without touching the existing expression or the
            // engine settings.
            if (_formulaMethods.ContainsKey(methodName))
            {
                return false;
            }
            _formulaMethods.Add(methodName, expression);
            // Each successful add replaces the engine expression and the independent list, so the
            // last added method sets what the engine sees; a null list becomes empty.
            FormulaStringForEngine = expressionForEngine;
            IndepPropInstList = indepPropInstList ?? new List<string>();
            return true;
        }

        public bool RemoveFormulaMethod(string methodName)
        {
            // Drops only the name-to-expression entry; returns false when the name is absent.
            return _formulaMethods.Remove(methodName);
        }
    }

    public class AfamPropertyGroup : IAfamPropertyGroup
    {
        public AfamPropertyGroup(string name)
        {
            Name = name;
            PropertyList = new List<IAfamProperty>();
        }

        public string Name { get; private set; }
        public List<IAfamProperty> PropertyList { get; private set; }

        public IEnumerable<IAfamProperty> Properties
        {
            get { return PropertyList; }
        }
    }

    public class AfamPropertyGroupList : IAfamPropertyGroupList
    {
        private readonly List<AfamPropertyGroup> _groups = new List<AfamPropertyGroup>();

        public IAfamPropertyGroup Find(string groupName)
        {
            return _groups.FirstOrDefault(g => g.Name == groupName);
        }

        internal AfamPropertyGroup FindOrAdd(string groupName)
        {
            // Groups match by exact name, and the first request for a new name creates it, so
            // groups appear in the order properties first use them.
            AfamPropertyGroup group = (AfamPropertyGroup)Find(groupName);
            if (group == null)
            {
                group = new AfamPropertyGroup(groupName);
                _groups.Add(group);
            }
            return group;
        }
    }

    /// <summary>
    /// The property catalogue, read from Data/Properties.tsv; formula properties are added to the group "User Defined".
    /// </summary>
    public class AfamPropertyList : IAfamPropertyList
    {
        private readonly List<AfamProperty> _properties = new List<AfamProperty>();
        private readonly AfamPropertyGroupList _groups = new AfamPropertyGroupList();

        public AfamPropertyList(string fileName, IAfamUnitTable unitTable)
        {
            // Column layout: 0 name, 1 aliases split on '|', 2 group, 3 unit dimension, 4
            // parameter type, 5 parameter name, 6 parameter dimension, 7 microcut flag, 8 bulk
            // calculation, 9 blending, 10 estimation, 11 and 12 limits, 13 to 15 range, 16
            // extrapolation, 17 gradient, 18 class; shorter rows throw on indexing.
            foreach (string[] row in AfamDataFile.Read(fileName))
            {
                AfamProperty property = new AfamProperty(row[0]);
                property.Aliases.AddRange(AfamDataFile.List(row[1]));
                property.GroupName = row[2];
                property.UnitDimensionName = row[3];
                property.Units = unitTable.FindDimension(row[3]);
                // An empty enum cell gives the enum's default, and an unknown name makes
                // Enum.Parse throw.
                property.ParameterType = AfamDataFile.Enum<AfamValueType>(row[4]);
                // An empty parameter name becomes null, which makes AfamPropertyInstance skip
                // creating a Parameter.
                property.ParameterName = row[5].Length > 0 ? row[5] : null;
                property.ParameterUnitDimensionName = row[6];
                // Only the exact text "1" turns microcut generation on.
                property.GenerateMicrocut = row[7] == "1";
                property.BulkPropertyCalculation = row[8];
                property.BlendingMethod = row[9];
                property.EstimationMethod = row[10].Length > 0 ? row[10] : null;
                // Empty limit and range cells become the predefined empty marker, so an absent
                // limit differs from a limit of zero.
                property.LowerLimit = AfamDataFile.Number(row[11], VALVARIAPreDefineValue.FEMPTY);
                property.UpperLimit = AfamDataFile.Number(row[12], VALVARIAPreDefineValue.FEMPTY);
                property.RangeType = AfamDataFile.Enum<AfamPropertyRange>(row[13]);
                property.RangeMin = AfamDataFile.Number(row[14], VALVARIAPreDefineValue.FEMPTY);
                property.RangeMax = AfamDataFile.Number(row[15], VALVARIAPreDefineValue.FEMPTY);
                property.ExtrapolationBelowRange = row[16];
                property.ExtrapolationAboveRange = row[16];
                property.Gradient = AfamDataFile.Enum<AfamGradientType>(row[17]);
                property.PropertyClass = AfamDataFile.Enum<AfamPropertyClass>(row[18]);
                Add(property);
            }
        }

        /// <summary>The properties in catalogue order.</summary>
        public IEnumerable<IAfamProperty> Properties
        {
            get { return _properties; }
        }

        public IAfamPropertyGroupList GroupList
        {
            get { return _groups; }
        }

        public bool SuspendSave { get; set; }

        /// <summary>
        /// Finds a property by its name or one of its aliases.
        /// </summary>
        public IAfamProperty Find(string propertyName)
        {
            // All names are searched before any alias, so an alias that equals another property's
            // name never finds its own property; matching is exact and case-sensitive, with null
            // when nothing matches.
            return _properties.FirstOrDefault(p => p.Name == propertyName) ?? _properties.FirstOrDefault(p => p.Aliases.Contains(propertyName));
        }

        public IAfamProperty CreateFormulaProperty(string propertyName, string groupName, string expression, string expressionForEngine, List<string> indepPropInstList)
        {
            AfamProperty property = new AfamProperty(propertyName);
            property.GroupName = groupName;
            // Formula properties are dimensionless and volume-blended, and their single method is
            // named after the property itself.
            property.UnitDimensionName = "Dimensionless";
            property.BlendingMethod = "VolumeBlend";
            property.BulkPropertyCalculation = "VolumeBlend";
            property.AddFormulaMethod(propertyName, expression, expressionForEngine, indepPropInstList);
            Add(property);
            return property;
        }

        public void RemoveProperty(IAfamProperty property)
        {
            // Undoes both halves of Add: the flat list, and the group list found by the property's
            // GroupName.
            _properties.Remove((AfamProperty)property);
            ((AfamPropertyGroup)_groups.Find(property.GroupName)).PropertyList.Remove(property);
        }

        /// <summary>
        /// A value outside any case, in SI.
        /// </summary>
        public IAfamPropertyValue newValue()
        {
            // No case, dimension or instance is attached.
            return new AfamPropertyValue(null, null, null);
        }

        private void Add(AfamProperty property)
        {
            _properties.Add(property);
            // Both the flat list and the group list hold the same property object, so changes
            // through either are seen by both.
            _groups.FindOrAdd(property.GroupName).PropertyList.Add(property);
        }
    }

    /// <summary>
    /// A column of a table: a property with its parameter (e.g. a temperature or a component) and its display unit.
    /// </summary>
    public class AfamPropertyInstance : IAfamPropertyInstance
    {
        private readonly AfamCase _case;
        private readonly IAfamUnitTable _unitTable;
        private IAfamUnitValue _unitValue;

        public AfamPropertyInstance(AfamCase afamCase, IAfamUnitTable unitTable, IAfamProperty property)
        {
            _case = afamCase;
            _unitTable = unitTable;
            Property = property;
            // Only properties with a parameter name get a Parameter, created empty with the
            // parameter's unit dimension and bound to the same case.
            if (property.ParameterName != null)
            {
                Parameter = new AfamPropertyValue(afamCase, property.ParameterUnitDimensionName, null);
            }
        }

        public IAfamProperty Property { get; private set; }

        /// <summary>The parameter value (a temperature, a component ...); null for a property that takes none.</summary>
        public IAfamPropertyValue Parameter { get; private set; }
        public string Method { get; set; }

        /// <summary>
        /// The property name, with the parameter when one is given (e.g. "KinematicViscosity @ 40", "MassComposition METHANE").
        /// </summary>
        public string Description
        {
            get
            {
                // A parameter that exists but holds no value yields the bare name, the same as a
                // property that takes none.
                if (Parameter == null || Parameter.VType == AfamValueType.Empty)
                {
                    return Property.Name;
                }
                if (Parameter.VType == AfamValueType.String)
                {
                    return Property.Name + " " + Parameter.StringValue;
                }
                // Numeric parameters print in their current units, not SI, with invariant culture,
                // so the decimal separator is always a point.
                return Property.Name + " @ " + Parameter.ValueInCurrentUnits.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public string UnitDimensionName
        {
            get { return Property.UnitDimensionName; }
        }

        /// <summary>
        /// The unit the instance shows its values in (ValueInDefaultUnits); the SI unit until set.
        /// </summary>
        public IAfamUnitValue UnitValue
        {
            // The fallback is not stored: until a unit is set, each read asks the SI set again,
            // and setting null reverts to SI.
            get { return _unitValue ?? _unitTable.SISet.GetUnitValueForDimension(UnitDimensionName); }
            set { _unitValue = value; }
        }

        public IAfamPropertyValue CreatePropertyValue()
        {
            // Each new value belongs to this column's case and dimension and refers back to this
            // instance.
            return new AfamPropertyValue(_case, UnitDimensionName, this);
        }

        /// <summary>
        /// Orders by property name, then by parameter (empty first, texts by text, numbers by SI value).
        /// </summary>
        public int CompareTo(IAfamPropertyInstance other)
        {
            int i = string.CompareOrdinal(Property.Name, other.Property.Name);
            // Different names decide by ordinal name order; equal names with a missing Parameter
            // on either side compare as equal.
            if (i != 0 || Parameter == null || other.Parameter == null)
            {
                return i;
            }
            IAfamPropertyValue p1 = Parameter;
            IAfamPropertyValue p2 = other.Parameter;
            if (p1.VType == AfamValueType.Empty || p2.VType == AfamValueType.Empty)
            {
                // Empty versus number gives 0 - 1 = -1, number versus empty gives 1, and two
                // empties give 0.
                return (p1.VType == AfamValueType.Empty ? 0 : 1) - (p2.VType == AfamValueType.Empty ? 0 : 1);
            }
            if (p1.VType == AfamValueType.String || p2.VType == AfamValueType.String)
            {
                // If only one side is text, the other's StringValue is still what gets compared.
                return string.CompareOrdinal(p1.StringValue, p2.StringValue);
            }
            // Two numbers compare by SI value, so parameters entered in different units still
            // order by magnitude.
            return p1.ValueSI.CompareTo(p2.ValueSI);
        }
    }

    /// <summary>
    /// The ordered columns of a table.
    /// </summary>
    public class AfamPropertyInstanceList : IAfamPropertyInstanceList
    {
        private readonly AfamAssay _assay;
        private readonly List<IAfamPropertyInstance> _instances = new List<IAfamPropertyInstance>();

        public AfamPropertyInstanceList(AfamAssay assay)
        {
            // The assay builds the instances; this list only holds and orders them.
            _assay = assay;
        }

        public int Length
        {
            get { return _instances.Count; }
        }

        public IAfamPropertyInstance this[int index]
        {
            get { return _instances[index]; }
        }

        public IEnumerable<IAfamPropertyInstance> PropertyInstances
        {
            get { return _instances; }
        }

        public IEnumerable<IAfamPropertyInstance> PropertyInstancesForProperty(string propertyName)
        {
            return _instances.Where(i => i.Property.Name == propertyName).ToList();
        }

        public int IndexOf(IAfamPropertyInstance instance)
        {
            return _instances.IndexOf(instance);
        }

        /// <summary>
        /// Adds a column for the named property; null when the catalogue has no such property.
        /// </summary>
        public IAfamPropertyInstance CreatePropertyInstance(string propertyName)
        {
            return CreatePropertyInstanceAt(propertyName, _instances.Count);
        }

        public IAfamPropertyInstance CreatePropertyInstanceAt(string propertyName, int index)
        {
            IAfamPropertyInstance instance = _assay.CreatePropertyInstance(propertyName);
            if (instance != null)
            {
                // Insert shifts later columns right, and index may equal Length to append; a null
                // instance is not inserted but is still returned.
                _instances.Insert(index, instance);
            }
            return instance;
        }

        public void RemovePropertyInstance(IAfamPropertyInstance instance)
        {
            // Removes the first occurrence only; an instance not in the list is ignored.
            _instances.Remove(instance);
        }

        public void RemovePropertyInstanceAt(int index)
        {
            _instances.RemoveAt(index);
        }

        /// <summary>
        /// Adds the column (a column of another table) unless this list has it.
        /// </summary>
        internal void Merge(IAfamPropertyInstance instance)
        {
            // The instance is shared, not copied, so both tables then hold one column object; it
            // goes at the end.
            if (!_instances.Contains(instance))
            {
                _instances.Add(instance);
            }
        }

        /// <summary>
        /// Adds the columns of the other list that this one has not.
        /// </summary>
        public void Merge(IAfamPropertyInstanceList other)
        {
            // New columns keep their order from other and go after this list's own; columns
            // already present keep their position.
            foreach (IAfamPropertyInstance instance in other.PropertyInstances)
            {
                if (!_instances.Contains(instance))
                {
                    _instances.Add(instance);
                }
            }
        }
    }
}
