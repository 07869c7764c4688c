using System;
using System.Globalization;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.UI.Infrastructure;
using Microsoft.Practices.Composite.Events;
using Unity;

namespace BelneLia.TorroRex.HysysHostWrapper
{
    /// <summary>
    /// Assays to and from HYSYS: the property table recut to the fluid package, and assays read from CSV text.
    /// CSV text: an optional "Name: X" line, "key,value" lines (settings HYSYS writes, not kept), then sections.
    /// A section is a title line ("TBP," or "Input,") followed by a header line and rows, up to a blank line.
    /// TBP, D86, D2887, D1160: header "%Vol,Temperature (C)" (or %Wt, %Mol), rows yield and temperature,
    /// kept in the distillation table. "Input" and "Property Table": header "Cut,IBP (C),FBP (C),Property[parameter] (unit),...",
    /// one row a cut, kept in the input table ("Input") and in the table of data read from the RefSYS CSV ("InputByCSV"),
    /// which the engine characterizes over when the assay's overwrite type is RefSYS. Boiling points may be IBP, C5 or FBP.
    /// In "Property Table" the pure components' compositions (MassComposition[METHANE], a component as parameter) are kept in
    /// the component table read from the RefSYS CSV ("InputGCByCSV", empty when the CSV has none), which the engine reads beside it.
    /// </summary>
    public static class HYSYSUtility
    {
        /// <summary>
        /// "Input" is both the section title and the name of the table it fills.
        /// </summary>
        public const string InputSection = "Input";
        public const string RefsysCSVTable = "InputByCSV";
        public const string RefsysGCCSVTable = "InputGCByCSV";

        /// <summary>
        /// Recut the assay's RefSYS property table to the components of its fluid package.
        /// </summary>
        public static void CalculatePropertyTable(IUnityContainer container, IValvariaAssay assay)
        {
            // Nothing is recut unless the assay has a valid fluid package.
            if (null == assay || null == assay.RefsysFluidPkg || !assay.RefsysFluidPkg.IsValid)
            {
                return;
            }
            assay.ReCutRefSYSPropertyTable();
        }

        /// <summary>
        /// Read CSV text into an assay: a new assay of the current case, named by the "Name:" line and given the
        /// fluid package FPName (or the case's default one), or the assay given.
        /// </summary>
        /// <returns>the assay uuid; Guid.Empty when there is no data, no current case or no name for a new assay</returns>
        public static Guid CreateAssayFromCSVFile(string FPName, string csvFileData, IUnityContainer container, IEventAggregator eventAggregator, IValvariaAssay assay = null)
        {
            // Null or empty text returns Guid.Empty before any assay is created.
            if (string.IsNullOrEmpty(csvFileData))
            {
                return Guid.Empty;
            }
            // Dropping "\r" lets CRLF and LF text split alike. A trailing newline yields a last
            // empty line.
            string[] lines = csvFileData.Replace("\r", string.Empty).Split('\n');
            if (null == assay)
            {
                // When an assay is given, the case is not used, the "Name:" line is ignored and
                // the fluid package is not changed.
                var curcase = container.Resolve<IValvariaDocument>().GetCurrentCase();
                if (null == curcase)
                {
                    return Guid.Empty;
                }
                // Substring(5) drops "Name:", so "Name: Sample1" gives "Sample1". The first such
                // line wins.
                string nameLine = lines.FirstOrDefault(l => l.Trim().StartsWith("Name:"));
                if (null == nameLine || string.IsNullOrEmpty(nameLine.Trim().Substring(5).Trim()))
                {
                    return Guid.Empty;
                }
                assay = curcase.CreateAssay(nameLine.Trim().Substring(5).Trim());
                if (null == assay)
                {
                    return Guid.Empty;
                }
                // Without a package named FPName the case's default package is used. When neither
                // exists, the assay keeps the package CreateAssay gave it.
                IValvariaAssayRefsys refsys = curcase.FindFluidPackage(FPName);
                if (null == refsys && !string.IsNullOrEmpty(curcase.DefaultRefsysFP))
                {
                    refsys = curcase.FindFluidPackage(curcase.DefaultRefsysFP);
                }
                if (null != refsys)
                {
                    assay.RefsysFluidPkg = refsys;
                }
            }
            var unitTable = container.Resolve<IValvariaUnitTable>();
            var propertyList = container.Resolve<IValvariaPropertyList>();
            var CultureENUS = new CultureInfo("en-US");
            // The section stays null until a title line. The header stays null until the first
            // line after a title.
            string section = null;
            string[] header = null;
            foreach (string line in lines)
            {
                string trimmed = line.Trim();
                // A blank line ends the section. Rows after it are ignored until the next title.
                if (string.IsNullOrEmpty(trimmed))
                {
                    section = null;
                    continue;
                }
                if (trimmed.StartsWith("Name:"))
                {
                    continue;
                }
                string[] fields = trimmed.Split(',').Select(f => f.Trim()).ToArray();
                // A line whose fields after the first are all empty is a title, e.g. "TBP," or
                // "Property Table,". A line without a comma counts too.
                if (fields.Skip(1).All(f => string.IsNullOrEmpty(f)))
                {
                    section = fields[0];
                    header = null;
                    continue;
                }
                // The "key,value" settings before the first section fall here and are dropped.
                if (null == section)
                {
                    continue;
                }
                if (null == header)
                {
                    header = fields;
                    continue;
                }
                double first, second;
                string name, parameter;
                if (IsDistillationCurve(section))
                {
                    string temperatureUnit;
                    // header[1] is read only for the temperature unit. A missing or empty unit
                    // leaves temperatures unconverted, i.e. taken as C.
                    ParseColumnHeader(header.Length > 1 ? header[1] : string.Empty, out name, out parameter, out temperatureUnit);
                    // A row whose yield or temperature is not an en-US number is skipped.
                    if (fields.Length > 1 && double.TryParse(fields[0], NumberStyles.Float, CultureENUS, out first) &&
                        double.TryParse(fields[1], NumberStyles.Float, CultureENUS, out second))
                    {
                        // header[0], e.g. "%Vol", chooses the basis. The section name becomes the
                        // curve's method.
                        AddDistillationPoint(unitTable, assay.DistillationData, section, header[0], first, ToCelsius(unitTable, second, temperatureUnit));
                    }
                    continue;
                }
                // Sections other than "Input" and "Property Table" give no table, so their rows
                // are skipped. The first row of those two sections may create the table.
                IValvariaPropertiesForCutsTable table = GetCutTable(assay, section);
                // A row needs at least the cut name, IBP and FBP, in both header and row.
                if (null == table || fields.Length < 3 || header.Length < 3)
                {
                    continue;
                }
                string ibpUnit, fbpUnit;
                ParseColumnHeader(header[1], out name, out parameter, out ibpUnit);
                ParseColumnHeader(header[2], out name, out parameter, out fbpUnit);
                if (!HysysPropertyTableHelper.getPropertyValueFromsValue(fields[1], out first) ||
                    !HysysPropertyTableHelper.getPropertyValueFromsValue(fields[2], out second))
                {
                    continue;
                }
                // A cut whose boiling points match an existing one within 0.01 C is reused, so
                // repeated rows fill the same cut.
                IValvariaCutDescription cut = FindOrCreateCut(unitTable, table, fields[0], BoilingPointInCelsius(unitTable, fields[1], first, ibpUnit), BoilingPointInCelsius(unitTable, fields[2], second, fbpUnit));
                // Only the "Property Table" section splits compositions off. GetCutTable creates
                // the component table beside its table.
                IValvariaPropertiesForCutsTable componentTable = string.Equals(section, HYSYSPropertyTableData.PropertyTableSection) ? assay.namedRawDataCuts[RefsysGCCSVTable] : null;
                // Columns start after IBP and FBP. Fields beyond the header and fields that are
                // not en-US numbers, such as empty ones, are skipped.
                for (int i = 3; i < header.Length && i < fields.Length; i++)
                {
                    double value;
                    if (!double.TryParse(fields[i], NumberStyles.Float, CultureENUS, out value))
                    {
                        continue;
                    }
                    string unitName;
                    ParseColumnHeader(header[i], out name, out parameter, out unitName);
                    IValvariaProperty property = propertyList.Find(name);
                    // A property whose parameter is a component, e.g. MassComposition[METHANE],
                    // goes to the component table. In "Input" it stays in the input table.
                    if (null != componentTable && null != property && string.Equals(property.ParameterName, "Component"))
                    {
                        SetCutValue(unitTable, componentTable, cut, name, parameter, value, unitName);
                        continue;
                    }
                    SetCutValue(unitTable, table, cut, name, parameter, value, unitName);
                }
            }
            // the component table has the cuts of the property table (the same cuts) when the CSV gives compositions
            if (null != assay.namedRawDataCuts && assay.namedRawDataCuts.ContainsKey(RefsysGCCSVTable) && assay.namedRawDataCuts[RefsysGCCSVTable].Properties.PropertyInstances.Any())
            {
                // Merged after all rows, so cuts from rows that gave no composition are included
                // too.
                assay.namedRawDataCuts[RefsysGCCSVTable].Cuts.Merge(assay.namedRawDataCuts[RefsysCSVTable].Cuts);
            }
            // For a given assay this returns its uuid even when no row was read.
            return assay.uuid;
        }

        #region help functions shared with ParseToAssayManager and HYSYSPropertyTableData
        /// <summary>
        /// Exact, case-sensitive curve names.
        /// </summary>
        internal static bool IsDistillationCurve(string curve)
        {
            return curve == "TBP" || curve == "D86" || curve == "D2887" || curve == "D1160";
        }

        /// <summary>
        /// "Input" is the assay's input table, "Property Table" (the table sent to HYSYS) its table read from the RefSYS CSV,
        /// created with the component table read beside it.
        /// </summary>
        internal static IValvariaPropertiesForCutsTable GetCutTable(IValvariaAssay assay, string section)
        {
            // Exact, case-sensitive section titles. Any other title gives null.
            string tableName = null;
            if (string.Equals(section, HYSYSPropertyTableData.PropertyTableSection))
            {
                tableName = RefsysCSVTable;
            }
            else if (string.Equals(section, InputSection))
            {
                tableName = InputSection;
            }
            if (null == tableName)
            {
                return null;
            }
            if (null != assay.namedRawDataCuts && assay.namedRawDataCuts.ContainsKey(tableName))
            {
                return assay.namedRawDataCuts[tableName];
            }
            // The component table is created only together with the CSV table, so from then on
            // both exist.
            if (string.Equals(tableName, RefsysCSVTable))
            {
                assay.CreateRawDataTable(RefsysGCCSVTable);
            }
            return assay.CreateRawDataTable(tableName);
        }

        /// <summary>
        /// Split "SulfurByWt[param] (unit)" into property name, parameter and unit.
        /// </summary>
        internal static void ParseColumnHeader(string column, out string name, out string parameter, out string unit)
        {
            // "SulfurByWt[300] (%)" gives name "SulfurByWt", parameter "300", unit "%". The unit
            // needs " (" with its space and a trailing ")".
            name = column.Trim();
            parameter = string.Empty;
            unit = string.Empty;
            int unitStart = name.LastIndexOf(" (");
            if (unitStart >= 0 && name.EndsWith(")"))
            {
                // For "Temperature (C)", unitStart = 11 and length = 15, so Substring(13, 1) is
                // "C".
                unit = name.Substring(unitStart + 2, name.Length - unitStart - 3).Trim();
                name = name.Substring(0, unitStart).Trim();
            }
            int parameterStart = name.IndexOf('[');
            if (parameterStart >= 0 && name.EndsWith("]"))
            {
                // For "SulfurByWt[300]", parameterStart = 10 and length = 15, so Substring(11, 3)
                // is "300".
                parameter = name.Substring(parameterStart + 1, name.Length - parameterStart - 2).Trim();
                name = name.Substring(0, parameterStart).Trim();
            }
        }

        internal static string GetParameterText(IValvariaPropertyValue parameter, CultureInfo culture)
        {
            // A null or Na parameter gives empty text, and the header gets no brackets.
            if (null == parameter || parameter.VType == ValvariaValueType.Na)
            {
                return string.Empty;
            }
            // A text parameter, such as a component, wins over the numeric value.
            if (!string.IsNullOrEmpty(parameter.StringValue))
            {
                return parameter.StringValue;
            }
            return parameter.ValueSI.ToString(culture);
        }

        internal static string GetBoilingPointText(double temperature, CultureInfo culture)
        {
            // Temperatures within 0.01 of the sentinels are written as words, so the reader gets
            // the sentinels back.
            if (Math.Abs(temperature - VALVARIAPreDefineValue.IBP) <= 0.01)
            {
                return "IBP";
            }
            if (Math.Abs(temperature - VALVARIAPreDefineValue.FBP) <= 0.01)
            {
                return "FBP";
            }
            return temperature.ToString(culture);
        }

        /// <summary>
        /// A boiling point read as IBP, C5 or FBP is already in C; a number is in the column's unit.
        /// </summary>
        internal static double BoilingPointInCelsius(IValvariaUnitTable unitTable, string text, double value, string unitName)
        {
            double number;
            // Text that is not a number (IBP, C5 or FBP) has already been read as a value in C.
            // Only numbers are converted from the column's unit.
            if (!double.TryParse(text, NumberStyles.Float, new CultureInfo("en-US"), out number))
            {
                return value;
            }
            return ToCelsius(unitTable, value, unitName);
        }

        internal static double ToCelsius(IValvariaUnitTable unitTable, double value, string unitName)
        {
            // An empty or unknown unit returns the value unchanged.
            if (string.IsNullOrEmpty(unitName))
            {
                return value;
            }
            IValvariaUnitValue unit = unitTable.FindDimension("Temperature").FindValue(unitName);
            return null == unit ? value : unit.ConvertToSI(value);
        }

        /// <summary>
        /// The cut of the table with these boiling points (C), created with this name when there is none.
        /// </summary>
        internal static IValvariaCutDescription FindOrCreateCut(IValvariaUnitTable unitTable, IValvariaPropertiesForCutsTable table, string name, double ibp, double fbp)
        {
            IValvariaUnitValue celsius = unitTable.FindDimension("Temperature").FindValue("C");
            // The first cut matching both boundaries within 0.01 C is returned. Its name is not
            // compared, so a row with a new name but the same boundaries keeps the old name.
            foreach (IValvariaCutDescription cutDesc in table.Cuts.Cuts)
            {
                if (Math.Abs(ibp - cutDesc.LowerTemperature.GetValueInUnits(celsius)) <= 0.01 &&
                    Math.Abs(fbp - cutDesc.UpperTemperature.GetValueInUnits(celsius)) <= 0.01)
                {
                    return cutDesc;
                }
            }
            IValvariaCutDescription cut = table.Cuts.CreateCut();
            cut.Name = name;
            cut.LowerTemperature.SetValueInUnits(ibp, celsius);
            cut.UpperTemperature.SetValueInUnits(fbp, celsius);
            return cut;
        }

        /// <summary>
        /// The property instance of the table with this parameter and method, created when there is none.
        /// A numeric parameter is in the unit of the property's parameter dimension (SI when there is none).
        /// </summary>
        /// <returns>null when the property list does not know the property</returns>
        internal static IValvariaPropertyInstance FindOrCreateInstance(IValvariaUnitTable unitTable, IValvariaPropertiesForCutsTable table, string propName, string parameter, string parameterUnit, string method)
        {
            var CultureENUS = new CultureInfo("en-US");
            double number;
            // Parsed once. A parameter that is not a number, e.g. a component, is matched as text.
            bool isNumber = double.TryParse(parameter, NumberStyles.Float, CultureENUS, out number);
            IValvariaUnitValue unit = null;
            foreach (IValvariaPropertyInstance instance in table.Properties.PropertyInstancesForProperty(propName).ToList())
            {
                // The method filters only when one is given.
                if (!string.IsNullOrEmpty(method) && !string.Equals(method, instance.Method))
                {
                    continue;
                }
                // Without a parameter, the first instance of the property (and method) is
                // returned.
                if (string.IsNullOrEmpty(parameter))
                {
                    return instance;
                }
                // An instance without a parameter never matches a given parameter.
                if (null == instance.Parameter)
                {
                    continue;
                }
                if (isNumber)
                {
                    unit = GetParameterUnit(unitTable, instance.Property, parameterUnit);
                    double current = null == unit ? instance.Parameter.ValueSI : instance.Parameter.GetValueInUnits(unit);
                    // Numbers match within VALVARIAPreDefineValue.TOL * 1000. They are compared in
                    // parameterUnit when both it and the property's parameter dimension are known,
                    // otherwise in SI.
                    if (Math.Abs(current - number) <= VALVARIAPreDefineValue.TOL * 1000)
                    {
                        return instance;
                    }
                }
                else if (string.Equals(instance.Parameter.StringValue, parameter))
                {
                    return instance;
                }
            }
            // Null for a property the list does not know. The caller then drops the value.
            IValvariaPropertyInstance created = table.Properties.CreatePropertyInstance(propName);
            if (null == created)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(method))
            {
                created.Method = method;
            }
            // The parameter is set only when the new instance has a parameter to hold it.
            if (!string.IsNullOrEmpty(parameter) && null != created.Parameter)
            {
                if (isNumber)
                {
                    unit = GetParameterUnit(unitTable, created.Property, parameterUnit);
                    if (null == unit)
                    {
                        created.Parameter.ValueSI = number;
                    }
                    else
                    {
                        created.Parameter.SetValueInUnits(number, unit);
                    }
                }
                else
                {
                    created.Parameter.StringValue = parameter;
                }
            }
            return created;
        }

        private static IValvariaUnitValue GetParameterUnit(IValvariaUnitTable unitTable, IValvariaProperty property, string parameterUnit)
        {
            // Null, meaning SI, when no unit is given or the property has no parameter dimension.
            if (string.IsNullOrEmpty(parameterUnit) || string.IsNullOrEmpty(property.ParameterUnitDimensionName))
            {
                return null;
            }
            return unitTable.FindDimension(property.ParameterUnitDimensionName).FindValue(parameterUnit);
        }

        /// <summary>
        /// Set a value of the cut, in unitName of the property's dimension (SI when there is none).
        /// </summary>
        internal static void SetCutValue(IValvariaUnitTable unitTable, IValvariaPropertiesForCutsTable table, IValvariaCutDescription cut, string propName, string parameter, double value, string unitName)
        {
            // Empty unit and method: numeric parameters from CSV headers are matched and stored in
            // SI.
            IValvariaPropertyInstance instance = FindOrCreateInstance(unitTable, table, propName, parameter, string.Empty, string.Empty);
            if (null == instance)
            {
                return;
            }
            IValvariaPropertyValue propValue = table.CreateAt(cut, instance);
            IValvariaUnitValue unit = null;
            // Without a unit name or dimension, or when the lookup finds nothing, the value is
            // stored as SI.
            if (!string.IsNullOrEmpty(unitName) && !string.IsNullOrEmpty(instance.Property.UnitDimensionName))
            {
                unit = unitTable.FindDimension(instance.Property.UnitDimensionName).FindValue(unitName);
            }
            if (null == unit)
            {
                propValue.ValueSI = value;
            }
            else
            {
                propValue.SetValueInUnits(value, unit);
            }
        }

        /// <summary>
        /// Add a point of a distillation curve to the whole-crude cut of the distillation table.
        /// </summary>
        /// <param name="basis">Vol, Wt (Mass) or Mol, as in "%Vol"</param>
        /// <param name="yield">percent distilled</param>
        /// <param name="temperature">C</param>
        internal static void AddDistillationPoint(IValvariaUnitTable unitTable, IValvariaPropertiesForCutsTable table, string curve, string basis, double yield, double temperature)
        {
            string propName = "Distillation Mass @ X Pct";
            // The basis is matched case-insensitively. Anything without VOL or MOL, e.g. "%Wt", is
            // by mass.
            if (basis.ToUpperInvariant().Contains("VOL"))
            {
                propName = "Distillation Vol @ X Pct";
            }
            else if (basis.ToUpperInvariant().Contains("MOL"))
            {
                propName = "Distillation Mole @ X Pct";
            }
            // Every point goes to the table's first cut. A "Whole Crude" cut from IBP to FBP is
            // created only when the table has none.
            IValvariaCutDescription cut = table.Cuts.Length > 0 ? table.Cuts[0] : FindOrCreateCut(unitTable, table, "Whole Crude", VALVARIAPreDefineValue.IBP, VALVARIAPreDefineValue.FBP);
            // The yield, formatted en-US so it parses back as a number, is the instance parameter
            // in %. The curve is its method, so TBP 50 %Vol and D86 50 %Vol are separate
            // instances.
            IValvariaPropertyInstance instance = FindOrCreateInstance(unitTable, table, propName, yield.ToString(new CultureInfo("en-US")), "%", curve);
            if (null == instance)
            {
                return;
            }
            IValvariaUnitValue celsius = unitTable.FindDimension("Temperature").FindValue("C");
            table.CreateAt(cut, instance).SetValueInUnits(temperature, celsius);
        }
        #endregion
    }
}
