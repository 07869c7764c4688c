/*
 * Writes an assay's RefSYS property table as CSV text for HYSYS, in the layout that
 * HYSYSUtility.CreateAssayFromCSVFile reads back into its "InputByCSV" table.
 * GetPropertyTableDataFromAssay builds a header from the table's property instances and then one
 * row per cut. GetHYSYSInternalUnitValue picks the unit for each column. Each column's unit is
 * resolved once in the header pass and reused by index for every row.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BelneLia.TorroRex.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    /// <summary>
    /// The property table sent back to HYSYS: the assay's RefSYS property table (one row a fluid package
    /// component) as CSV text in HYSYS internal units, read back by HYSYSUtility.CreateAssayFromCSVFile.
    /// Name: Sample1
    /// Property Table,
    /// Cut,IBP (C),FBP (C),StdLiquidDensity (kg/m3),SulfurByWt (%)
    /// NBP[0]150*,140,160,745.2,0.12
    /// </summary>
    public class HYSYSPropertyTableData
    {
        public const string PropertyTableSection = "Property Table";

        /// <summary>
        /// Used to resolve the unit table each time a table is written.
        /// </summary>
        private IUnityContainer _unityContainer;
        private IEventAggregator _eventAggregator;

        public HYSYSPropertyTableData(IUnityContainer container, IEventAggregator eventAggregator)
        {
            _unityContainer = container;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// The unit HYSYS keeps a property of this dimension (HYSYS's or the model's name) in; metals and nitrogen
        /// contents are in ppm.
        /// </summary>
        /// <returns>the unit name, or empty when HYSYS has no internal unit for the dimension</returns>
        public static string GetHYSYSInternalUnitValue(string dimensionName, string propName)
        {
            // The property-name check runs before the dimension check, so it takes priority:
            // NickelByWt with dimension "Percent" gives "ppm", not "%".
            switch (propName)
            {
                case "BasicNitrogenByWt":
                case "NitrogenByWt":
                case "NickelByWt":
                case "VanadiumByWt":
                case "IronByWt":
                case "CopperByWt":
                    return "ppm";
            }
            switch (dimensionName)
            {
                case "Temperature":
                    return "C";
                case "Standard Density":
                case "MassDensity":
                    return "kg/m3";
                case "Kinematic Visc.":
                case "KinematicViscosity":
                    return "cSt";
                case "Acidity":
                case "AcidNumber":
                    return "mg KOH/g";
                case "Mass":
                    return "kg";
                case "Percent":
                    return "%";
                case "Pressure":
                    return "kPa";
                case "Small Length":
                case "Length":
                    return "m";
                case "Volume":
                    return "m3";
            }
            return string.Empty;
        }

        /// <summary>
        /// Write the assay's RefSYS property table.
        /// </summary>
        /// <returns>the CSV text, or empty when the table holds no cut</returns>
        public string GetPropertyTableDataFromAssay(IValvariaAssay assay)
        {
            IValvariaPropertiesForCutsTable table = assay.RefSYSPropertyTable;
            if (null == table || null == table.Cuts || table.Cuts.Length == 0)
            {
                return string.Empty;
            }
            var unitTable = _unityContainer.Resolve<IValvariaUnitTable>();
            // en-US gives '.' as the decimal separator, so numbers never carry a comma that would
            // split a CSV field; the reader parses with the same culture.
            var CultureENUS = new CultureInfo("en-US");
            // Cut bounds are always written in C, matching the fixed "IBP (C),FBP (C)" header
            // columns.
            IValvariaUnitValue celsius = unitTable.FindDimension("Temperature").FindValue("C");
            // This one list fixes the column order; the header loop and every row loop walk it by
            // the same index, so units[i] and instances[i] always refer to the same column.
            List<IValvariaPropertyInstance> instances = table.Properties.PropertyInstances.ToList();
            List<IValvariaUnitValue> units = new List<IValvariaUnitValue>();
            StringBuilder text = new StringBuilder();
            text.AppendLine("Name: " + assay.Name);
            // The trailing comma leaves every field after the first empty, which the reader takes
            // as a section title; "Property Table" is routed to its RefSYS CSV table.
            text.AppendLine(PropertyTableSection + ",");
            text.Append("Cut,IBP (C),FBP (C)");
            foreach (IValvariaPropertyInstance instance in instances)
            {
                IValvariaUnitValue unit = null;
                string strUnit = GetHYSYSInternalUnitValue(instance.Property.UnitDimensionName, instance.Property.Name);
                if (!string.IsNullOrEmpty(strUnit))
                {
                    unit = unitTable.FindDimension(instance.Property.UnitDimensionName).FindValue(strUnit);
                }
                // Null is added too, so units stays index-aligned with instances; a null unit
                // means no unit in the header and SI values in the rows.
                units.Add(unit);
                text.Append("," + instance.Property.Name);
                string parameter = HYSYSUtility.GetParameterText(instance.Parameter, CultureENUS);
                if (!string.IsNullOrEmpty(parameter))
                {
                    text.Append("[" + parameter + "]");
                }
                if (null != unit)
                {
                    text.Append(" (" + unit.Name + ")");
                }
            }
            text.AppendLine();
            foreach (IValvariaCutDescription cut in table.Cuts.Cuts)
            {
                text.Append(cut.Name);
                // The IBP and FBP marker temperatures come out as the text "IBP" or "FBP" rather
                // than a number.
                text.Append("," + HYSYSUtility.GetBoilingPointText(cut.LowerTemperature.GetValueInUnits(celsius), CultureENUS));
                text.Append("," + HYSYSUtility.GetBoilingPointText(cut.UpperTemperature.GetValueInUnits(celsius), CultureENUS));
                for (int i = 0; i < instances.Count; i++)
                {
                    // The comma is written before the skip test, so a missing or Na value leaves
                    // an empty field and the later columns stay aligned.
                    text.Append(",");
                    IValvariaPropertyValue value = table[cut, instances[i]];
                    if (null == value || value.VType == ValvariaValueType.Na)
                    {
                        continue;
                    }
                    double number = null == units[i] ? value.ValueSI : value.GetValueInUnits(units[i]);
                    text.Append(number.ToString(CultureENUS));
                }
                text.AppendLine();
            }
            return text.ToString();
        }
    }
}
