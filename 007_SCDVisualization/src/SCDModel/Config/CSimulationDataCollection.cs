/*
 * A list of CSimulationData that describes itself to a property grid as one property per element.
 * The grid's type lookup comes to GetProperties, which builds one descriptor per index on each
 * call, so items added later appear the next time the grid asks. The other ICustomTypeDescriptor
 * members pass to the default TypeDescriptor lookup. The converter shows each element's DataValue
 * as its grid text.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace SCDVisualization.SCDModel
{
    /// <summary>
    /// The feeds of a crude column as a list the property grid shows one row each
    /// (a CSimulationDataCollectionPropertyDescriptor for every feed).
    /// </summary>
    [TypeConverter(typeof(CSimulationDataCollectionConverter))]
    public class CSimulationDataCollection : CollectionBase, ICustomTypeDescriptor
    {
        public CSimulationData this[int index]
        {
            get { return (CSimulationData)List[index]; }
        }

        public void Add(CSimulationData data)
        {
            // CollectionBase validates each added value and throws ArgumentNullException when it
            // is null.
            List.Add(data);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            // Each descriptor keeps its index into this list, e.g. three items give descriptors
            // for indexes 0, 1 and 2.
            PropertyDescriptorCollection pds = new PropertyDescriptorCollection(null);
            for (int i = 0; i < this.List.Count; i++)
            {
                pds.Add(new CSimulationDataCollectionPropertyDescriptor(this, i));
            }
            return pds;
        }

        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored, so every element is listed whatever the grid asks
            // for.
            return GetProperties();
        }

        /// <summary>
        /// Passing true skips this custom descriptor in the lookup, so these calls do not come back
        /// into this class.
        /// </summary>
        public String GetClassName() { return TypeDescriptor.GetClassName(this, true); }
        public AttributeCollection GetAttributes() { return TypeDescriptor.GetAttributes(this, true); }
        public String GetComponentName() { return TypeDescriptor.GetComponentName(this, true); }
        public TypeConverter GetConverter() { return TypeDescriptor.GetConverter(this, true); }
        public EventDescriptor GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent(this, true); }
        public PropertyDescriptor GetDefaultProperty() { return TypeDescriptor.GetDefaultProperty(this, true); }
        public object GetEditor(Type editorBaseType) { return TypeDescriptor.GetEditor(this, editorBaseType, true); }
        public EventDescriptorCollection GetEvents(Attribute[] attributes) { return TypeDescriptor.GetEvents(this, attributes, true); }
        public EventDescriptorCollection GetEvents() { return TypeDescriptor.GetEvents(this, true); }
        public object GetPropertyOwner(PropertyDescriptor pd) { return this; }
    }

    /// <summary>
    /// Shows a feed of the collection as its value in the property grid.
    /// </summary>
    class CSimulationDataConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            if (destType == typeof(string) && value is CSimulationData)
            {
                // "N4" gives four decimals with group separators in the grid's culture, e.g.
                // 1234.5 shows as "1,234.5000" in en-US; any other value or target type goes to
                // the expandable base converter.
                return ((CSimulationData)value).DataValue.ToString("N4", culture);
            }
            return base.ConvertTo(context, culture, value, destType);
        }
    }
}
