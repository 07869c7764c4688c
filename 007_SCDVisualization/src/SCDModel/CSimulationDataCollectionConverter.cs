/*
 * Type converter for property display: a CSimulationDataCollection shown as text appears as one
 * fixed label, and the expandable base converter handles every other case.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SCDVisualization.SCDModel
{
    class CSimulationDataCollectionConverter : ExpandableObjectConverter
    {

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
        {
            if (destType == typeof(string) && value is CSimulationDataCollection) 
            {
                return "Crude Column Feeds";
            }
            // Other values and target types fall through here, so the child properties stay
            // expandable.
            return base.ConvertTo(context, culture, value, destType);
        }
    }
}
