using System;
using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// A unit of a dimension: SI = ToSIA * value + ToSIB.
    /// </summary>
    public class AfamUnitValue : IAfamUnitValue
    {
        public AfamUnitValue(string name, double toSIA, double toSIB)
        {
            Name = name;
            ToSIA = toSIA;
            ToSIB = toSIB;
            Aliases = new List<string>();
        }

        public string Name { get; private set; }
        public double ToSIA { get; set; }
        public double ToSIB { get; set; }

        /// <summary>Other spellings of the unit name (e.g. KG/CUM for kg/m3).</summary>
        public List<string> Aliases { get; private set; }

        public double ConvertToSI(double value)
        {
            return ToSIA * value + ToSIB;
        }

        public double ConvertSIToThis(double value)
        {
            return (value - ToSIB) / ToSIA;
        }

        public bool IsNamed(string unitName)
        {
            return string.Equals(Name, unitName, StringComparison.OrdinalIgnoreCase)
                || Aliases.Any(a => string.Equals(a, unitName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// A unit dimension (Temperature, Pressure ...) with its units; the first unit added as SI is its SI unit.
    /// </summary>
    public class AfamUnitDimension : IValvariaUnitDimension
    {
        private readonly List<IAfamUnitValue> _values = new List<IAfamUnitValue>();

        public AfamUnitDimension(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
        public IAfamUnitValue SIValue { get; set; }

        public IEnumerable<IAfamUnitValue> Values
        {
            get { return _values; }
        }

        public IAfamUnitValue FindValue(string unitName)
        {
            return _values.Cast<AfamUnitValue>().FirstOrDefault(v => v.IsNamed(unitName));
        }

        /// <summary>
        /// Adds a unit named unitName (a new unit converts as SI until its factors are set); an existing one is returned.
        /// </summary>
        public IAfamUnitValue CreateValue(string unitName)
        {
            IAfamUnitValue value = FindValue(unitName);
            if (value == null)
            {
                value = new AfamUnitValue(unitName, 1.0, 0.0);
                _values.Add(value);
            }
            return value;
        }
    }

    /// <summary>
    /// A named choice of one unit for each dimension.
    /// </summary>
    public class AfamUnitSet : IValvariaUnitSet
    {
        private readonly AfamUnitTable _table;
        private readonly Dictionary<string, IAfamUnitValue> _units = new Dictionary<string, IAfamUnitValue>();

        public AfamUnitSet(AfamUnitTable table, string name)
        {
            _table = table;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The unit of the dimension in this set; the SI unit where the set names none; null for an unknown dimension.
        /// </summary>
        public IAfamUnitValue GetUnitValueForDimension(string dimensionName)
        {
            AfamUnitDimension dimension = (AfamUnitDimension)_table.FindDimension(dimensionName);
            if (dimension == null)
            {
                return null;
            }
            IAfamUnitValue value;
            if (_units.TryGetValue(dimension.Name, out value))
            {
                return value;
            }
            return dimension.SIValue;
        }

        public void SetUnitValueForDimension(string unitName, string dimensionName)
        {
            IValvariaUnitDimension dimension = _table.FindDimension(dimensionName);
            IAfamUnitValue value = dimension == null ? null : dimension.FindValue(unitName);
            if (value == null)
            {
                throw new ArgumentException("No unit " + unitName + " in dimension " + dimensionName + ".");
            }
            _units[((AfamUnitDimension)dimension).Name] = value;
        }

        internal void CopyFrom(AfamUnitSet other)
        {
            foreach (KeyValuePair<string, IAfamUnitValue> unit in other._units)
            {
                _units[unit.Key] = unit.Value;
            }
        }
    }

    /// <summary>
    /// The unit dimensions and the unit sets, read from Data/Units.tsv.
    /// </summary>
    public class AfamUnitTable : IAfamUnitTable
    {
        private readonly List<AfamUnitDimension> _dimensions = new List<AfamUnitDimension>();
        private readonly List<IValvariaUnitSet> _sets = new List<IValvariaUnitSet>();

        public AfamUnitTable(string fileName)
        {
            foreach (string[] row in AfamDataFile.Read(fileName))
            {
                AfamUnitDimension dimension = (AfamUnitDimension)FindDimension(row[0]);
                if (dimension == null)
                {
                    dimension = new AfamUnitDimension(row[0]);
                    _dimensions.Add(dimension);
                }
                AfamUnitValue value = (AfamUnitValue)dimension.CreateValue(row[1]);
                value.Aliases.AddRange(AfamDataFile.List(row[2]));
                value.ToSIA = AfamDataFile.Number(row[3]);
                value.ToSIB = AfamDataFile.Number(row[4]);
                if (row[5] == "1")
                {
                    dimension.SIValue = value;
                }
            }
            SISet = new AfamUnitSet(this, "SI");
            _sets.Add(SISet);
        }

        public IValvariaUnitSet SISet { get; private set; }

        public IEnumerable<IValvariaUnitSet> UnitSets
        {
            get { return _sets; }
        }

        public IValvariaUnitSet FindUnitSet(string setName)
        {
            return _sets.FirstOrDefault(s => s.Name == setName);
        }

        public IValvariaUnitSet CreateUnitSet(string setName, IValvariaUnitSet baseSet)
        {
            AfamUnitSet set = new AfamUnitSet(this, setName);
            if (baseSet != null)
            {
                set.CopyFrom((AfamUnitSet)baseSet);
            }
            _sets.Add(set);
            return set;
        }

        /// <summary>
        /// Finds a dimension by name, ignoring case and blanks ("Mass Density" is MassDensity).
        /// </summary>
        public IValvariaUnitDimension FindDimension(string dimensionName)
        {
            if (dimensionName == null)
            {
                return null;
            }
            string key = dimensionName.Replace(" ", "");
            return _dimensions.FirstOrDefault(d => string.Equals(d.Name, key, StringComparison.OrdinalIgnoreCase));
        }
    }
}
