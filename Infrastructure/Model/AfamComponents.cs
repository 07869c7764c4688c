/*
 * Holds pure-component records built from a tab-separated catalogue. AfamComponentList reads each
 * row through AfamDataFile and creates an AfamComponent via AddComponent. It then copies the
 * optional numeric columns into the component's Constants under their header names, derives
 * paraffin, naphthene and aromatic splits from a bare CxHy formula, and stores the viscosity
 * coefficients when present. AfamComponent answers property queries by looking the property up in
 * the shared IAfamPropertyList for its unit dimension and wrapping any stored constant in an
 * AfamPropertyValue. Every lookup on the list is a linear scan in load order, so the first
 * matching component wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace BelneLia.TorroRex.Infrastructure
{
    /// <summary>
    /// A pure component with its constants (SI) by property name.
    /// </summary>
    public class AfamComponent : IAfamComponent
    {
        /// <summary>
        /// The property catalogue shared with the list that created this component; it is used only
        /// to find a property's unit dimension in GetPropertyByName.
        /// </summary>
        private readonly IAfamPropertyList _propertyList;
        /// <summary>
        /// Keyed by column header name with SI values and filled by AfamComponentList after
        /// construction; a missing key means the component has no value, not zero.
        /// </summary>
        private readonly Dictionary<string, double> _constants = new Dictionary<string, double>();

        public AfamComponent(IAfamPropertyList propertyList, string name, string casNumber, string formula, string group)
        {
            _propertyList = propertyList;
            Name = name;
            DisplayName = name;
            CASNumber = casNumber;
            Formula = formula;
            Group = group;
            Aliases = new List<string>();
            // MaxBP and StdDeviation start as the predefined empty marker, not 0.
            MaxBP = VALVARIAPreDefineValue.FEMPTY;
            StdDeviation = VALVARIAPreDefineValue.FEMPTY;
        }

        public string Name { get; private set; }
        public string DisplayName { get; set; }
        public string HysysDisplayName { get; set; }
        public int HysysID { get; set; }
        public string CASNumber { get; private set; }
        public string Formula { get; set; }
        public string Group { get; private set; }
        public IEnumerable<string> Aliases { get; private set; }
        public double MaxBP { get; set; }
        public double StdDeviation { get; set; }
        public string MCCompMappingID { get; set; }
        public string MCClassMapping { get; set; }
        public string MCSpecialClassType { get; set; }
        public int MCCarbonNumber { get; set; }
        public int MCBranchCount { get; set; }
        public string MCBranchType { get; set; }

        /// <summary>Constants by property name, in SI (e.g. MolecularWeight, StdLiquidDensity, CriticalTemperature).</summary>
        public Dictionary<string, double> Constants
        {
            get { return _constants; }
        }

        /// <summary>DIPPR 101 liquid viscosity coefficients A..E, Tmin, Tmax (K); null when not known.</summary>
        public double[] ViscosityCoefficients { get; set; }

        public IAfamPropertyValue BoilingPoint
        {
            // Reads the constant stored under NormalBoilingPoint, tagged with the Temperature
            // dimension without consulting the catalogue.
            get { return Constant("NormalBoilingPoint", "Temperature"); }
        }

        public IAfamPropertyValue GetProperty(IAfamProperty property)
        {
            return GetPropertyByName(property.Name);
        }

        /// <summary>
        /// The constant as a value; an empty value when the component has none.
        /// </summary>
        public IAfamPropertyValue GetPropertyByName(string propertyName)
        {
            IAfamProperty property = _propertyList.Find(propertyName);
            // An unknown name is not an error: it falls back to Dimensionless and, with no stored
            // constant, yields an empty value.
            return Constant(propertyName, property == null ? "Dimensionless" : property.UnitDimensionName);
        }

        private IAfamPropertyValue Constant(string propertyName, string dimensionName)
        {
            // Created with no case and no instance; ValueSI is set only when a constant exists,
            // otherwise the value is returned as constructed.
            AfamPropertyValue value = new AfamPropertyValue(null, dimensionName, null);
            double constant;
            if (_constants.TryGetValue(propertyName, out constant))
            {
                value.ValueSI = constant;
            }
            return value;
        }

        public double[] ViscParams()
        {
            // Returns the ViscosityCoefficients array itself, which is null when the catalogue row
            // had no viscosity data.
            return ViscosityCoefficients;
        }
    }

    /// <summary>
    /// The pure components, read from Data/Components.tsv.
    /// </summary>
    public class AfamComponentList : IAfamComponentList
    {
        private readonly IAfamPropertyList _propertyList;
        private readonly List<AfamComponent> _components = new List<AfamComponent>();

        public AfamComponentList(string fileName, IAfamPropertyList propertyList)
        {
            _propertyList = propertyList;
            string[] header;
            // Column layout used below: 0 name, 1 group, 2 Hysys ID, 3 Hysys display name, 4 CAS
            // number, 5 formula, 6 to 14 optional constants named by the header, 15 onward
            // viscosity coefficients.
            foreach (string[] row in AfamDataFile.Read(fileName, out header))
            {
                AfamComponent component = (AfamComponent)AddComponent(row[0], row[4], row[5], row[1]);
                // int.Parse throws on an empty or non-numeric ID, so every row must carry one.
                component.HysysID = int.Parse(row[2]);
                component.HysysDisplayName = row[3];
                // Only columns 6 through 14 become constants; an empty cell leaves the key absent
                // rather than storing 0.
                for (int i = 6; i < 15; i++)
                {
                    if (row[i].Length > 0)
                    {
                        component.Constants[header[i]] = AfamDataFile.Number(row[i]);
                    }
                }
                // a hydrocarbon is wholly paraffinic, naphthenic or aromatic by its formula; an olefin is none of these
                Match formula = Regex.Match(row[5], @"^C(\d*)H(\d+)$");
                // Only formulas made of C, an optional count, H and a count match: C6H14 gives 6
                // carbons and 14 hydrogens, and "CH4" has no digits after C, so it counts as 1
                // carbon.
                if (formula.Success)
                {
                    int carbons = formula.Groups[1].Length > 0 ? int.Parse(formula.Groups[1].Value) : 1;
                    int hydrogens = int.Parse(formula.Groups[2].Value);
                    double olefins;
                    // TryGetValue leaves olefins at 0 when the column was empty, so a missing
                    // olefin value counts as none.
                    component.Constants.TryGetValue("OlefinsByVol", out olefins);
                    // A positive olefin value makes family null. Otherwise 2n+2 hydrogens is
                    // Paraffins and 2n is Naphthenes; anything else falls to Arom, e.g. C7H8,
                    // where 8 is neither 16 nor 14.
                    string family = olefins > 0 ? null : hydrogens == 2 * carbons + 2 ? "Paraffins" : hydrogens == 2 * carbons ? "Naphthenes" : "Arom";
                    foreach (string name in new[] { "Paraffins", "Naphthenes", "Arom" })
                    {
                        // Both volume and weight splits are written, overwriting any value read
                        // from the constant columns with 100 for the chosen family and 0 for the
                        // others (all 0 when family is null).
                        component.Constants[name + "ByVol"] = name == family ? 100.0 : 0.0;
                        component.Constants[name + "ByWt"] = name == family ? 100.0 : 0.0;
                    }
                }
                // The first viscosity cell decides: when it is non-empty, up to seven cells from
                // column 15 are parsed, and empty ones among them become 0 through Number's
                // default.
                if (row[15].Length > 0)
                {
                    component.ViscosityCoefficients = row.Skip(15).Take(7).Select(t => AfamDataFile.Number(t)).ToArray();
                }
            }
        }

        public IEnumerable<IAfamComponent> Components
        {
            get { return _components; }
        }

        public bool RefsysFlag { get; set; }

        public IAfamComponent FindComponent(string componentName)
        {
            // Exact, case-sensitive match on name or alias; the first in load order wins, and the
            // result is null when none match.
            return _components.FirstOrDefault(c => c.Name == componentName || c.Aliases.Contains(componentName));
        }

        /// <summary>
        /// The name of the component shown under the display name; null when there is none.
        /// </summary>
        public string GetComponentNameByDisplayName(string displayName)
        {
            // Either the display name or the Hysys display name may match; the first match in load
            // order wins.
            AfamComponent component = _components.FirstOrDefault(c => c.DisplayName == displayName || c.HysysDisplayName == displayName);
            return component == null ? null : component.Name;
        }

        /// <summary>
        /// The display name of the component; the name itself when the list has no such component.
        /// </summary>
        public string GetDisplayNameByComponentName(string componentName)
        {
            IAfamComponent component = FindComponent(componentName);
            return component == null ? componentName : component.DisplayName;
        }

        public IEnumerable<IAfamComponent> ComponentsByGroup(string groupName)
        {
            // ToList takes a snapshot, so components added later do not appear in an earlier
            // result.
            return _components.Where(c => c.Group == groupName).ToList();
        }

        public string[] ComponentNamesByGroup(string groupName)
        {
            return ComponentsByGroup(groupName).Select(c => c.Name).ToArray();
        }

        public IAfamComponent AddComponent(string name, string casNumber, string formula, string type)
        {
            // There is no duplicate check: a second component with an existing name is appended,
            // and FindComponent keeps returning the earlier one.
            AfamComponent component = new AfamComponent(_propertyList, name, casNumber, formula, type);
            _components.Add(component);
            return component;
        }
    }
}
