/*
 * Rebuilds an assay's RefSYS property table from a manually filled source table, records which
 * RefSYS identifiers and names belong to which property instances, and separately converts CSV
 * mole fractions to weight fractions. RecutOverWrite loads the identifier mapping through
 * RestoreIDs when it is not yet loaded. It then copies composition columns into the target table,
 * mirrors the target's properties into the RefSYS table, and matches cuts by upper temperature to
 * copy values. After that it drops all-blank properties, forces units and writes mole-based cut
 * yields. The ID and name dictionaries are rebuilt on each call and handed both to the assay and
 * to the RefsysPropIDs and RefsysPropNames accessors.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BelneLia.TorroRex.Infrastructure;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper: IAfamCalculateAssay
    {
        /// <summary>
        /// Takes an AfamAssay that has RefSYS opened and filled manually (Ie by the CSV file parser)
        /// and goes through matching up the properties to create RefSYS properties.
        /// </summary>
        public void RecutOverWrite(IAfamAssay assay, IAfamPropertiesForCutsTable table) {
            // A null assay leaves the tables and both mapping fields untouched, so RefsysPropIDs
            // and RefsysPropNames still return whatever an earlier call produced.
            if (assay == null) {
                return;
            }

            // The mapping from the embedded resource is loaded once and reused. If the resource is
            // missing, RestoreIDs leaves it empty, and the matching loop further down then records
            // no IDs or names at all.
            if (_refSYSprops == null)
                RestoreIDs();

            // Fresh dictionaries are made on every call, so maps handed to an assay by an earlier
            // call are not changed by this one.
            _refsysIDs = new Dictionary<int, IAfamPropertyInstance>();
            _refsysNames = new Dictionary<string, IAfamPropertyInstance>();

            //This will ensure that when merged cuts are created, all of the default information will be able to be copied into the Assay RefSYSProperties
            IAfamPropertiesForCutsTable overwriteTable = null;
            // OverWriteType selects the source of the composition columns: 1 reads the assay's
            // component data and 2 reads the raw cut table stored under the "InputGCByCSV" name.
            if (assay.OverWriteType == 1)
                overwriteTable = assay.ComponentData;
            if (assay.OverWriteType == 2) {
                overwriteTable = assay.namedRawDataCuts["InputGCByCSV"];
            }

            
            // Composition columns are copied into the target table only when the source has more
            // than one cut.
            if (overwriteTable.Cuts.Cuts.Count() > 1) {
                //Create the properties in the RefSYS Prop Table
                foreach (var prop in overwriteTable.Properties.PropertyInstancesForProperty("MassComposition")) {
                    // Components whose display name already has a CSV mole fraction are skipped,
                    // so their column is not duplicated in the target table.
                    if (assay.CSVMolFraction.ContainsKey(_compTable.GetDisplayNameByComponentName(prop.Parameter.StringValue)))
                        continue;

                    // A composition with no values at all gets no column in the target table.
                    if (overwriteTable.ValuesForProperty(prop).Count() < 1)
                        continue;
                    IAfamPropertyInstance newProp = table.Properties.CreatePropertyInstance("MassComposition");
                    newProp.Parameter.StringValue = prop.Parameter.StringValue;

                    foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> pair in overwriteTable.ValuesForProperty(prop)) {
                        // Null, untyped and FEMPTY values are left uncopied, so the new cell stays
                        // absent rather than holding a blank.
                        if (pair.Value == null || pair.Value.VType == AfamValueType.mavUnknown || pair.Value.ValueSI == FEMPTY)
                            continue;

                        // The target cell is located by the source cut's position in the target
                        // table and the new column's position, so cuts must be shared between the
                        // two tables for the index to be meaningful.
                        int cutIndex = table.Cuts.IndexOf(pair.Key);
                        int propIndex = table.Properties.IndexOf(newProp);
                        IAfamPropertyValue newValue = table.CreateAt(cutIndex, propIndex);
                        newValue.SetValueSI(pair.Value.ValueSI, false);
                    }
                }
                // Same copy as the mass composition loop above, applied to volume composition
                // columns.
                foreach (var prop in overwriteTable.Properties.PropertyInstancesForProperty("VolumeComposition")) {
                    if (assay.CSVMolFraction.ContainsKey(_compTable.GetDisplayNameByComponentName(prop.Parameter.StringValue)))
                        continue;

                    if (overwriteTable.ValuesForProperty(prop).Count() < 1)
                        continue;
                    IAfamPropertyInstance newProp = table.Properties.CreatePropertyInstance("VolumeComposition");
                    newProp.Parameter.StringValue = prop.Parameter.StringValue;

                    foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> pair in overwriteTable.ValuesForProperty(prop)) {
                        if (pair.Value == null || pair.Value.VType == AfamValueType.mavUnknown || pair.Value.ValueSI == FEMPTY)
                            continue;

                        int cutIndex = table.Cuts.IndexOf(pair.Key);
                        int propIndex = table.Properties.IndexOf(newProp);
                        IAfamPropertyValue newValue = table.CreateAt(cutIndex, propIndex);
                        newValue.SetValueSI(pair.Value.ValueSI, false);
                    }
                }
            }

            // highestCut takes the name of the target's last cut when that cut is paired with the
            // RefSYS table's last cut without a temperature match. The cut yield step later uses
            // it to place the yield of that final cut.
            string highestCut = "";
            // i is the insertion position in the RefSYS table, so the mirrored properties keep the
            // order of the target table.
            int i = 0;
            foreach (IAfamPropertyInstance instance in table.Properties.PropertyInstances) {
                // Non-formula composition columns for components that already carry a CSV mass
                // fraction are not mirrored into the RefSYS table.
                if (!instance.Property.IsFormula && instance.Description.ToLowerInvariant().Contains("composition")) {
                    string componentName = instance.Parameter.StringValue;
                    string displayName = ComponentList.GetDisplayNameByComponentName(componentName);
                    if (assay.CSVMassFraction.Keys.Contains(displayName))
                        continue;
                }

                if (instance.Description.ToLowerInvariant().Contains("cutyieldbywt"))
                    continue;

                //CopyToRefSYS is not the right thing to use here as there may be some values in the RefSYSTable that are needed
                //that aren't in the original csv file.
                IAfamPropertyInstance pinst = assay.RefSYSPropertyTable.Properties.CreatePropertyInstanceAt (instance.Property.Name, i++);
                // Only numeric, decimal, temperature and string parameters are copied; other typed
                // parameters keep the new instance's default.
                if (instance.Parameter != null && instance.Parameter.VType != AfamValueType.mavUnknown) {
                    switch (instance.Parameter.VType) {
                        case AfamValueType.mavNumber:
                        case AfamValueType.mavDecimal:
                        case AfamValueType.mavTemperature:
                            pinst.Parameter.ValueSI = instance.Parameter.ValueSI;
                            break;
                        case AfamValueType.mavString:
                            pinst.Parameter.StringValue = instance.Parameter.StringValue;
                            break;
                        default:
                            break;
                    }
                }
                // Searches the loaded mapping for entries whose property name matches. Each
                // entry's outer key is (ID, name) and its value holds (property name, parameter
                // text). The first accepted entry is recorded and the search stops. Because of the
                // ContainsKey checks, an ID or name that is already mapped keeps its first
                // instance.
                foreach (var pair in _refSYSprops) {
                    if (pinst.Property.Name == pair.Value.Key) {
                        bool areEqual = false;

                        // With a typed parameter, the entry must also agree on the parameter:
                        // numbers are compared after converting the entry's text to double, and
                        // strings are compared exactly.
                        if (instance.Parameter != null && instance.Parameter.VType != AfamValueType.mavUnknown) {
                            switch (instance.Parameter.VType) {
                                case AfamValueType.mavNumber:
                                case AfamValueType.mavDecimal:
                                case AfamValueType.mavTemperature:
                                    areEqual = pinst.Parameter.ValueSI == Convert.ToDouble(pair.Value.Value);
                                    break;
                                case AfamValueType.mavString:
                                    areEqual = pinst.Parameter.StringValue == pair.Value.Value;
                                    break;
                                default:
                                    break;
                            }

                            if (areEqual) {
                                if (!_refsysIDs.ContainsKey(pair.Key.Key)) _refsysIDs.Add(pair.Key.Key, pinst);
                                if (!_refsysNames.ContainsKey(pair.Key.Value)) _refsysNames.Add(pair.Key.Value, pinst);
                            } else {
                                // A refractive index entry whose parameter does not match can
                                // still be accepted. That happens when the target table has a
                                // single refractive index column, or when this instance's
                                // parameter is nearest to 20.0. With parameters 15 and 30 the
                                // distances are 5 and 10, so the 15 instance is mapped.
                                if (instance.Property.Name == "RefractIdx") {
                                    if (table.Properties.PropertyInstancesForProperty("RefractIdx").Count() == 1) {
                                        if (!_refsysIDs.ContainsKey(pair.Key.Key)) _refsysIDs.Add(pair.Key.Key, pinst);
                                        if (!_refsysNames.ContainsKey(pair.Key.Value)) _refsysNames.Add(pair.Key.Value, pinst);
                                        break;
                                    } else {
                                        double target = Math.Abs(20.0 - instance.Parameter.ValueSI);
                                        // A parameter of exactly 20.0 is always nearest, so the
                                        // scan over the other instances is skipped.
                                        if (target == 0) {
                                            if (!_refsysIDs.ContainsKey(pair.Key.Key)) _refsysIDs.Add(pair.Key.Key, pinst);
                                            if (!_refsysNames.ContainsKey(pair.Key.Value)) _refsysNames.Add(pair.Key.Value, pinst);
                                            break;
                                        }

                                        bool closer = true;
                                        foreach (IAfamPropertyInstance RISinst in table.Properties.PropertyInstancesForProperty("RefractIdx")) {
                                            if (Math.Abs(20.0 - RISinst.Parameter.ValueSI) < target) {
                                                closer = false;
                                                break;
                                            }
                                        }

                                        if (closer) {
                                            if (!_refsysIDs.ContainsKey(pair.Key.Key)) _refsysIDs.Add(pair.Key.Key, pinst);
                                            if (!_refsysNames.ContainsKey(pair.Key.Value)) _refsysNames.Add(pair.Key.Value, pinst);
                                            break;
                                        }
                                    }
                                }

                                // A rejected entry moves the search on to the next mapping entry
                                // with the same property name.
                                continue;
                            }
                        } else {
                            // Without a typed parameter, the first entry matching the name is
                            // accepted unconditionally.
                            if (!_refsysIDs.ContainsKey(pair.Key.Key)) _refsysIDs.Add(pair.Key.Key, pinst);
                            if (!_refsysNames.ContainsKey(pair.Key.Value)) _refsysNames.Add(pair.Key.Value, pinst);
                        }
                        break;
                    }
                }
            }
            // Copies values into the RefSYS table for every pair of instances that CompareInstance
            // accepts. Cuts are paired when their upper temperatures differ by less than 0.1, for
            // example 350.05 against 350.0.
            foreach (IAfamPropertyInstance assayprop in assay.RefSYSPropertyTable.Properties.PropertyInstances) {
                foreach (IAfamPropertyInstance refsysprop in table.Properties.PropertyInstances) {
                    if (refsysprop.Description == "CutYiedlByWt")
                        continue;

                    if (CompareInstance (assayprop, refsysprop)) {
                        //iterate over assay cuts
                        foreach (IAfamCutDescription acut in assay.RefSYSPropertyTable.Cuts.Cuts) {
                            foreach (IAfamCutDescription rcut in table.Cuts.Cuts) {
                                if (Math.Abs (acut.UpperTemperature.ValueSI - rcut.UpperTemperature.ValueSI) < 0.1) {
                                    //match up cuts
                                    assay.RefSYSPropertyTable[acut, assayprop] = table[rcut, refsysprop];
                                    break;
                                }
                                else {
                                    // When no cut pairs by temperature, the last target cut still
                                    // fills the last RefSYS cut, so the heaviest cut is not left
                                    // empty even if its upper temperatures differ.
                                    if (rcut == table.Cuts.Cuts.Last () && acut == assay.RefSYSPropertyTable.Cuts.Cuts.Last ()) {
                                        assay.RefSYSPropertyTable[acut, assayprop] = table[rcut, refsysprop];
                                        highestCut = rcut.Name;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Instances are snapshotted into a list so properties can be removed from the table
            // while they are being walked.
            var instances = assay.RefSYSPropertyTable.Properties.PropertyInstances.ToList();
            i = 0;
            while (i < instances.Count()) {
                var instance = instances[i];
                var values = assay.RefSYSPropertyTable.ValuesForProperty(instance);
                // Stays true if the property has no values or only null or untyped ones. The check
                // stops at the first value that is not blank.
                bool hasOnlyBlanks = true;

                foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> valuepair in values) {
                    if (valuepair.Value != null && valuepair.Value.VType != AfamValueType.mavUnknown) {
                        switch (valuepair.Value.VType) {
                            case AfamValueType.mavNumber:
                            case AfamValueType.mavDecimal:
                            case AfamValueType.mavTemperature:
                                // A numeric value is blank only when it equals FEMPTY, and a
                                // string value only when it is empty.
                                hasOnlyBlanks = valuepair.Value.ValueSI == FEMPTY;
                                break;
                            case AfamValueType.mavString:
                                hasOnlyBlanks = valuepair.Value.StringValue != null && valuepair.Value.StringValue == "";
                                break;
                            default:
                                break;
                        }

                        if (hasOnlyBlanks == false)
                            break;
                    }
                }

                if (hasOnlyBlanks == true) {
                    assay.RefSYSPropertyTable.Properties.RemovePropertyInstance(instance);
                    // Removing a property also drops the ID and name entries that point to that
                    // same instance, found by reference, so the maps only refer to instances still
                    // in the table.
                    int removeID = 0;
                    foreach (KeyValuePair<int, IAfamPropertyInstance> kvp in _refsysIDs)
                        if (kvp.Value == instance) {
                            removeID = kvp.Key;
                            break;
                        }
                    _refsysIDs.Remove(removeID);
                    string removeName = "";
                    foreach (KeyValuePair<string, IAfamPropertyInstance> kvp in _refsysNames)
                        if (kvp.Value == instance) {
                            removeName = kvp.Key;
                            break;
                        }
                    _refsysNames.Remove(removeName);
                }

                i++;
            }

            //After import is complete, force the types that might be overwritten wrongly
            foreach (IAfamPropertyInstance instance in assay.RefSYSPropertyTable.Properties.PropertyInstances) {
                // Instances without a unit dimension keep their unit. All others are reset to the
                // SI unit of their dimension, undoing any unit carried over from the imported
                // values.
                if (instance.UnitDimensionName == null) {
                    continue;
                }
                IAfamUnitValue dimValue = _unitTable.SISet.GetUnitValueForDimension(instance.UnitDimensionName);
                if (instance.UnitValue.Name != dimValue.Name)
                    instance.UnitValue = dimValue;
            }
            // These trace content properties are then set to the ppm unit of the Percent
            // dimension, overriding the SI unit just forced. Only the first instance of each
            // property is changed.
            if (assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("BasicNitrogenByWt").Count() > 0) {
                IAfamPropertyInstance property = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("BasicNitrogenByWt").First();
                IAfamUnitValue uval = _unitTable.FindDimension("Percent").FindValue("ppm");
                property.UnitValue = uval;
            }
            if (assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("NickelByWt").Count () > 0) {
                IAfamPropertyInstance property = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("NickelByWt").First();
                IAfamUnitValue uval = _unitTable.FindDimension ("Percent").FindValue ("ppm");
                property.UnitValue = uval;
            }
            if (assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("NitrogenByWt").Count () > 0) {
                IAfamPropertyInstance property = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("NitrogenByWt").First();
                IAfamUnitValue uval = _unitTable.FindDimension ("Percent").FindValue ("ppm");
                property.UnitValue = uval;
            }
            if (assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("VanadiumByWt").Count () > 0) {
                IAfamPropertyInstance property = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("VanadiumByWt").First();
                IAfamUnitValue uval = _unitTable.FindDimension ("Percent").FindValue ("ppm");
                property.UnitValue = uval;
            }
            if (assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("IronByWt").Count() > 0) {
                IAfamPropertyInstance property = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("IronByWt").First();
                IAfamUnitValue uval = _unitTable.FindDimension("Percent").FindValue("ppm");
                property.UnitValue = uval;
            }
            if (assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("CopperByWt").Count() > 0) {
                IAfamPropertyInstance property = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("CopperByWt").First();
                IAfamUnitValue uval = _unitTable.FindDimension("Percent").FindValue("ppm");
                property.UnitValue = uval;
            }
            // An existing mole-based cut yield column is reused, so repeated calls do not add a
            // second one.
            IAfamPropertyInstance cutYield = null;
            if (assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty ("CutYieldByMol").Count () > 0)
                cutYield = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty ("CutYieldByMol").First ();
            else
                cutYield = assay.RefSYSPropertyTable.Properties.CreatePropertyInstance ("CutYieldByMol");
            if (assay.CSVMolFraction != null) {
                foreach (KeyValuePair<string, double> cval in assay.CSVMolFraction) {
                    // Only CSV entries whose key ends with "*" get a yield. Their boiling point
                    // minus 273.15 is compared with cut upper temperatures, so a boiling point of
                    // 373.15 matches a cut whose upper temperature lies within 0.1 of 100.0.
                    if (cval.Key.EndsWith ("*")) {
                        double yield = assay.CSVBoilingPoint[cval.Key] - 273.15;
                        foreach (IAfamCutDescription acut in assay.RefSYSPropertyTable.Cuts.Cuts) {
                            if (Math.Abs (acut.UpperTemperature.ValueSI - yield ) < 0.1) {
                                IAfamPropertyValue newValue = assay.RefSYSPropertyTable.Create (cutYield);
                                // The fraction is scaled by 100, so a mole fraction of 0.05 is
                                // stored as 5.
                                newValue.ValueSI = cval.Value * 100;
                                assay.RefSYSPropertyTable[acut, cutYield] = newValue;
                                break;
                            }
                            else {
                                // A component that was paired with the last cut without a
                                // temperature match, as recorded in highestCut, still gets its
                                // yield placed on the RefSYS table's last cut.
                                if (acut == assay.RefSYSPropertyTable.Cuts.Cuts.Last () && highestCut == cval.Key) {
                                    IAfamPropertyValue newValue = assay.RefSYSPropertyTable.Create (cutYield);
                                    newValue.ValueSI = cval.Value * 100;
                                    assay.RefSYSPropertyTable[acut, cutYield] = newValue;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The assay receives the same dictionary objects that the RefsysPropIDs and
            // RefsysPropNames accessors return.
            assay.RefsysPropIDs = _refsysIDs;
            assay.RefsysPropNames = _refsysNames;
        }

        /// <summary>
        /// Rebuilds both lookup tables from the embedded binary resource. The resource starts with
        /// a 32-bit record count, and each record holds a 32-bit ID followed by three
        /// length-prefixed strings: value, property name and parameter text. _refsysMap is keyed by
        /// property name joined directly to the parameter text and gives (ID, value). _refSYSprops
        /// maps (ID, value) to (property name, parameter text), with empty parameter text stored as
        /// null. A duplicate key in either dictionary makes Add throw.
        /// </summary>
        public void RestoreIDs () {

            if (_refSYSprops == null)
                _refSYSprops = new Dictionary<KeyValuePair<int, string>, KeyValuePair<string, string>>();
            _refSYSprops.Clear ();

            // Get mapping from hysys
            _refsysMap = new Dictionary<string, Tuple<int, string>> ();
            Stream mappingResourceName = Assembly.GetExecutingAssembly ().GetManifestResourceStream ("BelneLia.TorroRex.PropCalculatorWrapper.hysysTable.dat");
            // Without the resource both tables are left empty, and RecutOverWrite then maps
            // nothing.
            if (mappingResourceName == null)
                return;
            BinaryReader mappingInput = new BinaryReader (mappingResourceName);

            Int32 len = mappingInput.ReadInt32 ();

            for (int i = 0; i < len; i++) {
                int key = mappingInput.ReadInt32 ();
                string val = mappingInput.ReadString ();
                string name = mappingInput.ReadString ();
                string units = mappingInput.ReadString ();
                _refsysMap.Add (name + units, new Tuple<int, string> (key, val));

                // The null conversion happens after the _refsysMap entry is added, so only
                // _refSYSprops sees null parameter text.
                if (units.Equals (""))
                    units = null;
                var pair = new KeyValuePair<int, string> (key, val);
                var valuePair = new KeyValuePair<string, string> (name, units);
                _refSYSprops.Add (pair, valuePair);
            }
        }

        /// <summary>
        /// Returns the field itself, so a caller sees whatever the latest RecutOverWrite call
        /// built.
        /// </summary>
        public Dictionary<int, IAfamPropertyInstance> RefsysPropIDs () {
            return _refsysIDs;
        }

        public Dictionary<string, IAfamPropertyInstance> RefsysPropNames () {
            return _refsysNames;
        }



        //Returns true if component is NOT in the the list
        private bool isMergedCut(string component) {
            // The comparison upper-cases the input, so "methane" and "Methane" both count as
            // listed and return false.
            string[] notmergedlist = { "METHANE",
                            "ETHANE",
                            "PROPANE",
                            "ISOBUTANE",
                            "N-BUTANE",
                            "ISOPENTANE",
                            "NITROGEN",
                            "CARBON-DIOXIDE",
                            "HYDROGEN-SULFIDE",
                            "HYDROGEN",
                            "CARBON-MONOXIDE",
                            "ETHYLENE",
                            "AMMONIA",
                            "OXYGEN",
                            "PROPYLENE",
                            "1-BUTENE",
                            "1,3-BUTADIENE",
                            "ISOBUTYLENE",
                            "1-PENTENE",
                            "2,2-DIMETHYL-PROPANE",
                            "CIS-2-BUTENE",
                            "TRANS-2-BUTENE",
                            "2-METHYL-1-BUTENE",
                            "3-METHYL-1-BUTENE",
                            "2-METHYL-1,3-BUTADIENE",
                            "HYDROGEN-CHLORIDE",
                            "HYDROGEN-FLUORIDE",
                            "PENTYLENES" };
            for (int i = 0; i < notmergedlist.Length; i++) {
                if (component.ToUpperInvariant() == notmergedlist[i]) return false;
            }
            return true;
        }

        /// <summary>
        /// Convert mole fraction to weight fraction for all components using MW and LSD from the default assay ( using RefSys default estimation method)
        /// </summary>
        /// <param name="strFilename">filename or a filecontent to parse</param>
        /// <returns>dictionary </returns>
        public Dictionary<string, double> ConvertMoltoWt(string strFilename) {

            // Any exception along the way makes the method return null. This covers an unreadable
            // file, a missing "cpt" header, short rows, an unknown MolecularWeight property and
            // duplicate component names.
            try {

                string[] file = null;
                // Parse string. DO not parse whole file per string
                if (strFilename.Substring(strFilename.Length - 4).ToLowerInvariant() == ".csv") {
                    // A value ending in ".csv", in any case, is read from disk. Anything else is
                    // treated as the file content and split on '\n'. A value shorter than four
                    // characters makes Substring throw, so the method returns null.
                    file = File.ReadAllLines(strFilename, Encoding.Default);
                }
                else {
                    file = strFilename.Split('\n');
                }

                if (file == null)
                    return null;
                int Begin = 0;
                List<string> properties = null;

                // Optional metadata rows are skipped only in the order name, description, created,
                // modified. After that, the first row whose first column is "cpt" is taken as the
                // column header.
                if (file[Begin].Split(new char[] { ',' })[0].ToString().ToLowerInvariant() == "name")
                    Begin++;
                if (file[Begin].Split(new char[] { ',' })[0].ToString().ToLowerInvariant() == "description")
                    Begin++;
                if (file[Begin].Split(new char[] { ',' })[0].ToString().ToLowerInvariant() == "created")
                    Begin++;
                if (file[Begin].Split(new char[] { ',' })[0].ToString().ToLowerInvariant() == "modified")
                    Begin++;

                int head = Begin;

                while (Begin < file.Length) {
                    if (file[Begin].Split(new char[] { ',' })[0].ToString().ToLowerInvariant() == "cpt") {
                        head = Begin;
                        properties = file[Begin].Split(new char[] { ',' }).ToList();
                        Begin++;
                        break;
                    }
                    Begin++;

                }

                int dataBegin = Begin;
                int mwIdx = -1;
                int bpIdx = -1;
                int densityIdx = -1;
                int componentIdx = -1;

                // Columns are matched by case-insensitive header text. A later duplicate header
                // overrides the earlier index.
                for (int i = 0; i < properties.Count; i++) {
                    if (properties[i].ToLowerInvariant() == "molecular weight") {
                        mwIdx = i;
                    } else if (properties[i].ToLowerInvariant() == "boiling temperature") {
                        bpIdx = i;
                    } else if (properties[i].ToLowerInvariant() == "standard liquid density") {
                        densityIdx = i;
                    } else if (properties[i].ToLowerInvariant() == "composition") {
                        componentIdx = i;
                    }

                }

                // Boiling temperature and composition columns are required. Molecular weight and
                // density may be missing and are estimated below.
                if (bpIdx == -1 || componentIdx == -1)
                    return null;
                // Each array has one slot per line after the header, blank lines included, so
                // index i always refers to the same file line in every later loop.
                double[] mw = new double[file.Count() - Begin];
                double[] bp = new double[file.Count() - Begin];
                double[] density = new double[file.Count() - Begin];
                double[] mole = new double[file.Count() - Begin];

                // Read all values
                int totalCount = 0;
                while (totalCount < mw.Length) {
                    if (string.IsNullOrEmpty(file[Begin])) {
                        Begin++;
                        totalCount++;
                        continue;
                    }

                    string[] splitStr = file[Begin].Split(new char[] { ',' });
                    double value = 0.0;
                    if (mwIdx != -1) {
                        // A cell that does not parse leaves its slot at 0.
                        if (double.TryParse(splitStr[mwIdx], out value))
                            mw[totalCount] = value;
                    }
                    if (bpIdx != -1) {
                        if (double.TryParse(splitStr[bpIdx], out value))
                            bp[totalCount] = value;
                    }
                    if (densityIdx != -1) {
                        if (double.TryParse(splitStr[densityIdx], out value))
                            density[totalCount] = value;
                    }
                    if (componentIdx != -1) {
                        if (double.TryParse(splitStr[componentIdx], out value))
                            mole[totalCount] = value;
                    }

                    Begin++;
                    totalCount++;
                }

                //Check ref sys method
                IAfamProperty prop = _propTable.Find("MolecularWeight");
                int method = 0;    // REFSYS default
                // Only the MolecularWeight property's estimation method is consulted: "RefSYS_Twu"
                // selects method 1 for PC_mw, and anything else keeps method 0.
                if (!string.IsNullOrEmpty(prop.EstimationMethod)) {
                    if (prop.EstimationMethod == "RefSYS_Default")
                        method = 0;
                    else if (prop.EstimationMethod == "RefSYS_Twu")
                        method = 1;
                }

                // Go through list and do some basic estimation
                if (densityIdx == -1) {
                    // Density not found in the file. Do estimation lookup CSV data and Kue AsTM
                    Begin = dataBegin;
                    for (int i = 0; i < density.Length; i++) {
                        if (string.IsNullOrEmpty(file[Begin])) {
                            Begin++;
                            continue;
                        }

                        string[] splitStr = file[Begin].Split(new char[] { ',' });
                        // Rows whose name ends with "*" are estimated from the boiling point with
                        // PC_sg_lee_kesler. Other rows take the standard liquid density of the
                        // matching library component, or stay 0 when no component is found.
                        if (splitStr[0].EndsWith("*")) {

                            // no TBP exists in assay data. do Kue method
                            double bpVal = bp[i];
                            density[i] = PC_sg_lee_kesler(bpVal);
                        } else {
                            var name = splitStr[0];
                            var csvname = ComponentList.GetComponentNameByDisplayName(name);
                            var comp = ComponentList.FindComponent(csvname);
                            if (comp == null) {
                                Begin++;
                                continue;
                            }
                            density[i] = comp.GetPropertyByName("StdLiquidDensity").ValueSI;
                        }

                        Begin++;
                    }
                }

                if (mwIdx == -1) {
                    // MW not found in the file. Do estimation lookup CSV data and Kue AsTM
                    Begin = dataBegin;
                    for (int i = 0; i < mw.Length; i++) {
                        if (string.IsNullOrEmpty(file[Begin])) {
                            Begin++;
                            continue;
                        }

                        string[] splitStr = file[Begin].Split(new char[] { ',' });
                        // Same split as for density: rows ending in "*" use PC_mw with boiling
                        // point, density and the chosen method, and others use the library
                        // molecular weight.
                        if (splitStr[0].EndsWith("*")) {
                            // no TBP exists in assay data. do Kue method
                            double bpVal = bp[i];
                            double densityVal = density[i];
                            mw[i] = PC_mw(bpVal, densityVal, method);
                        } else {
                            var name = splitStr[0];
                            var csvname = ComponentList.GetComponentNameByDisplayName(name);
                            var comp = ComponentList.FindComponent(csvname);
                            if (comp == null) {
                                Begin++;
                                continue;
                            }
                            mw[i] = comp.GetPropertyByName("MolecularWeight").ValueSI;
                        }

                        Begin++;
                    }
                }

                // After z. MWs are calculated, calculate weight fraction
                double[] massFrac = new double[file.Count() - dataBegin];
                double sum = 0.0;
                for (int i = 0; i < massFrac.Length; i++) {
                    double area = mole[i];
                    double MWVal = mw[i];

                    // Each weight share is mole fraction times molecular weight, normalised by the
                    // total. With mole fractions 0.5 and 0.5 and weights 16 and 44, the products
                    // are 8 and 22 and the sum is 30, giving 0.267 and 0.733. A zero sum yields
                    // NaN fractions.
                    massFrac[i] = area * MWVal;
                    sum += area * MWVal;
                }

                for (int i = 0; i < massFrac.Length; i++) {
                    massFrac[i] = massFrac[i] / sum;
                }

                // assign all values.
                Dictionary<string, double> wt = new Dictionary<string, double>();
                Begin = dataBegin;
                int count = 0;
                // Results are keyed by the row's first column, and blank lines produce no entry. A
                // repeated name makes Add throw, so the method returns null.
                while (count < mw.Length) {
                    if (string.IsNullOrEmpty(file[Begin])) {
                        Begin++;
                        count++;
                        continue;
                    }
                    string[] splitStr = file[Begin].Split(new char[] { ',' });
                    string name = splitStr[0];
                    wt.Add(name, massFrac[count]);

                    Begin++;
                    count++;
                }

                return wt;

            } catch (Exception) {

                return null;
            }
        }



    }
}
