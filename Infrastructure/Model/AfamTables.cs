using System.Collections.Generic;
using System.Linq;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// A cut: a name and its boiling range (temperatures in SI, C). A bound holding AFAMPreDefineValue.IBP/FBP is the
    /// assay's IBP/FBP: a cut from IBP to FBP is the whole crude. A cut is one object that several tables may hold.
    /// </summary>
    public class AfamCutDescription : IAfamMicroCutDescription
    {
        public AfamCutDescription(AfamCase afamCase)
        {
            LowerTemperature = new AfamPropertyValue(afamCase, "Temperature", null);
            UpperTemperature = new AfamPropertyValue(afamCase, "Temperature", null);
        }

        public string Name { get; set; }
        public IAfamPropertyValue LowerTemperature { get; private set; }
        public IAfamPropertyValue UpperTemperature { get; private set; }
        public string LightBasis { get; set; }
    }

    /// <summary>
    /// The cuts of a table, in the order they were added.
    /// </summary>
    public class AfamCutSet : IAfamCutSet
    {
        private readonly AfamAssay _assay;
        private readonly List<IAfamCutDescription> _cuts = new List<IAfamCutDescription>();

        public AfamCutSet(AfamAssay assay)
        {
            _assay = assay;
        }

        public IEnumerable<IAfamCutDescription> Cuts
        {
            get { return _cuts; }
        }

        public IAfamCutDescription this[int index]
        {
            get { return _cuts[index]; }
        }

        public int Length
        {
            get { return _cuts.Count; }
        }

        public int IndexOf(IAfamCutDescription cut)
        {
            return _cuts.IndexOf(cut);
        }

        public IAfamCutDescription CreateCut()
        {
            return CreateCutAt(_cuts.Count);
        }

        public IAfamCutDescription CreateCutAt(int index)
        {
            IAfamCutDescription cut = _assay.CreateCut();
            _cuts.Insert(index, cut);
            return cut;
        }

        public void RemoveCut(IAfamCutDescription cut)
        {
            _cuts.Remove(cut);
        }

        public void RemoveCutAt(int index)
        {
            _cuts.RemoveAt(index);
        }

        /// <summary>
        /// Adds the cut (a cut of another table) unless this set has it.
        /// </summary>
        internal void Merge(IAfamCutDescription cut)
        {
            if (!_cuts.Contains(cut))
            {
                _cuts.Add(cut);
            }
        }

        /// <summary>
        /// Adds the cuts of the other set that this one has not.
        /// </summary>
        public void Merge(IAfamCutSet cuts)
        {
            foreach (IAfamCutDescription cut in cuts.Cuts)
            {
                if (!_cuts.Contains(cut))
                {
                    _cuts.Add(cut);
                }
            }
        }
    }

    /// <summary>
    /// A table of values by cut and property instance. A cell without a value is null. Cells may be written from
    /// several threads (the engine recuts in parallel).
    /// </summary>
    public class AfamPropertiesForCutsTable : IAfamAssayCharacterization
    {
        private readonly AfamAssay _assay;
        private readonly Dictionary<IAfamCutDescription, Dictionary<IAfamPropertyInstance, IAfamPropertyValue>> _values =
            new Dictionary<IAfamCutDescription, Dictionary<IAfamPropertyInstance, IAfamPropertyValue>>();
        private readonly object _lock = new object();

        public AfamPropertiesForCutsTable(AfamAssay assay, string name)
        {
            _assay = assay;
            Name = name;
            Cuts = new AfamCutSet(assay);
            Properties = new AfamPropertyInstanceList(assay);
        }

        public string Name { get; private set; }
        public IAfamCutSet Cuts { get; private set; }
        public IAfamPropertyInstanceList Properties { get; private set; }

        public IAfamPropertyValue this[int cutIndex, int propertyIndex]
        {
            get { return this[Cuts[cutIndex], Properties[propertyIndex]]; }
            set { this[Cuts[cutIndex], Properties[propertyIndex]] = value; }
        }

        public IAfamPropertyValue this[IAfamCutDescription cut, IAfamPropertyInstance instance]
        {
            get
            {
                lock (_lock)
                {
                    Dictionary<IAfamPropertyInstance, IAfamPropertyValue> row;
                    IAfamPropertyValue value = null;
                    if (cut != null && instance != null && _values.TryGetValue(cut, out row))
                    {
                        row.TryGetValue(instance, out value);
                    }
                    return value;
                }
            }
            set
            {
                lock (_lock)
                {
                    Dictionary<IAfamPropertyInstance, IAfamPropertyValue> row;
                    if (!_values.TryGetValue(cut, out row))
                    {
                        row = new Dictionary<IAfamPropertyInstance, IAfamPropertyValue>();
                        _values.Add(cut, row);
                    }
                    if (value == null)
                    {
                        row.Remove(instance);
                    }
                    else
                    {
                        row[instance] = value;
                    }
                }
            }
        }

        /// <summary>
        /// A new empty value for the instance, not yet in the table.
        /// </summary>
        public IAfamPropertyValue Create(IAfamPropertyInstance instance)
        {
            return instance.CreatePropertyValue();
        }

        public IAfamPropertyValue CreateAt(int cutIndex, int propertyIndex)
        {
            return CreateAt(Cuts[cutIndex], Properties[propertyIndex]);
        }

        public IAfamPropertyValue CreateAt(IAfamCutDescription cut, IAfamPropertyInstance instance)
        {
            IAfamPropertyValue value = Create(instance);
            this[cut, instance] = value;
            return value;
        }

        /// <summary>
        /// The values of a cut, in column order.
        /// </summary>
        public IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> ValuesForCut(IAfamCutDescription cut)
        {
            List<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> values = new List<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>>();
            foreach (IAfamPropertyInstance instance in Properties.PropertyInstances.ToList())
            {
                IAfamPropertyValue value = this[cut, instance];
                if (value != null)
                {
                    values.Add(new KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>(instance, value));
                }
            }
            return values;
        }

        /// <summary>
        /// All values of a cut, those written through columns of other tables too.
        /// </summary>
        internal List<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> AllValuesForCut(IAfamCutDescription cut)
        {
            lock (_lock)
            {
                Dictionary<IAfamPropertyInstance, IAfamPropertyValue> row;
                return _values.TryGetValue(cut, out row) ? row.ToList() : new List<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>>();
            }
        }

        /// <summary>
        /// The values of a column, in cut order.
        /// </summary>
        public IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> ValuesForProperty(IAfamPropertyInstance instance)
        {
            List<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> values = new List<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>>();
            foreach (IAfamCutDescription cut in Cuts.Cuts.ToList())
            {
                IAfamPropertyValue value = this[cut, instance];
                if (value != null)
                {
                    values.Add(new KeyValuePair<IAfamCutDescription, IAfamPropertyValue>(cut, value));
                }
            }
            return values;
        }

        /// <summary>
        /// Adds the other table's cuts, columns and values (copied); values this table has stay.
        /// </summary>
        public void Merge(IAfamPropertiesForCutsTable table)
        {
            Merge(table, false);
        }

        /// <summary>
        /// Adds the other table's cuts, columns and values (copied); its values replace those this table has.
        /// </summary>
        public void MergeAndOverwrite(IAfamPropertiesForCutsTable table)
        {
            Merge(table, true);
        }

        /// <summary>
        /// A working copy: the same columns, copies of the cuts and values (the engine edits the copy's cuts).
        /// </summary>
        public IAfamPropertiesForCutsTable CopyTable()
        {
            AfamPropertiesForCutsTable copy = new AfamPropertiesForCutsTable(_assay, Name);
            copy.Properties.Merge(Properties);
            foreach (IAfamCutDescription cut in Cuts.Cuts)
            {
                IAfamCutDescription cutCopy = copy.Cuts.CreateCut();
                cutCopy.Name = cut.Name;
                CopyValue(cut.LowerTemperature, cutCopy.LowerTemperature);
                CopyValue(cut.UpperTemperature, cutCopy.UpperTemperature);
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> value in ValuesForCut(cut))
                {
                    CopyValue(value.Value, copy.CreateAt(cutCopy, value.Key));
                }
            }
            return copy;
        }

        /// <summary>
        /// Makes this table a copy of the other one.
        /// </summary>
        public void InitializeOther(IAfamPropertiesForCutsTable table, IAfamAssay assay)
        {
            Reset();
            Merge(table);
        }

        /// <summary>
        /// Empties the table: no cuts, no columns, no values.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _values.Clear();
            }
            Cuts = new AfamCutSet(_assay);
            Properties = new AfamPropertyInstanceList(_assay);
        }

        /// <summary>
        /// Makes this table hold the other table's cuts and columns, without values (a table to recut).
        /// </summary>
        internal void InitializeShape(IAfamPropertiesForCutsTable table)
        {
            Reset();
            Cuts.Merge(table.Cuts);
            Properties.Merge(table.Properties);
        }

        /// <summary>
        /// Makes this table hold the other table's cuts and its very columns, without values: a column the engine adds
        /// to the other table is a column of this one too.
        /// </summary>
        internal void ShareShape(IAfamPropertiesForCutsTable table)
        {
            Reset();
            Cuts.Merge(table.Cuts);
            Properties = table.Properties;
        }

        /// <summary>
        /// Copies the cuts, columns and values into a table of another assay, as new cuts and columns of that assay.
        /// </summary>
        internal void CopyInto(AfamPropertiesForCutsTable target)
        {
            Dictionary<IAfamCutDescription, IAfamCutDescription> cuts = new Dictionary<IAfamCutDescription, IAfamCutDescription>();
            foreach (IAfamCutDescription cut in Cuts.Cuts)
            {
                IAfamCutDescription copy = target.Cuts.CreateCut();
                copy.Name = cut.Name;
                CopyValue(cut.LowerTemperature, copy.LowerTemperature);
                CopyValue(cut.UpperTemperature, copy.UpperTemperature);
                cuts.Add(cut, copy);
            }
            Dictionary<IAfamPropertyInstance, IAfamPropertyInstance> instances = new Dictionary<IAfamPropertyInstance, IAfamPropertyInstance>();
            foreach (IAfamPropertyInstance instance in Properties.PropertyInstances)
            {
                IAfamPropertyInstance copy = target.Properties.CreatePropertyInstance(instance.Property.Name);
                if (instance.Parameter != null)
                {
                    CopyValue(instance.Parameter, copy.Parameter);
                }
                copy.Method = instance.Method;
                copy.UnitValue = instance.UnitValue;
                instances.Add(instance, copy);
            }
            foreach (IAfamCutDescription cut in Cuts.Cuts)
            {
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> value in ValuesForCut(cut))
                {
                    CopyValue(value.Value, target.CreateAt(cuts[cut], instances[value.Key]));
                }
            }
        }

        private static void CopyValue(IAfamPropertyValue from, IAfamPropertyValue to)
        {
            if (from.VType == AfamValueType.String)
            {
                to.StringValue = from.StringValue;
            }
            else if (from.VType != AfamValueType.Empty)
            {
                to.ValueSI = from.ValueSI;
            }
            to.VType = from.VType;
        }

        private void Merge(IAfamPropertiesForCutsTable table, bool overwrite)
        {
            Cuts.Merge(table.Cuts);
            Properties.Merge(table.Properties);
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> value in table.ValuesForCut(cut))
                {
                    if (overwrite || this[cut, value.Key] == null)
                    {
                        AfamPropertyValue afamValue = value.Value as AfamPropertyValue;
                        this[cut, value.Key] = afamValue == null ? value.Value : afamValue.CopyFor(value.Key);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The points of a property over the cuts of an assay: the data, the estimates and the characterized values.
    /// </summary>
    public class AfamGuidePointTable : IAfamGuidePointTable
    {
        public AfamGuidePointTable(IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> specifications,
            IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> estimatedValues,
            IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> calculatedValues)
        {
            Specifications = specifications;
            EstimatedValues = estimatedValues;
            CalculatedValues = calculatedValues;
        }

        public IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> Specifications { get; private set; }
        public IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> EstimatedValues { get; private set; }
        public IEnumerable<KeyValuePair<IAfamCutDescription, IAfamPropertyValue>> CalculatedValues { get; private set; }
    }
}
