/*
 * Rebuilds the assay's reference-system property table and returns 0 on success or -1 on failure.
 * It first swaps the last cut's upper temperature for FBP, then creates property instances from
 * _refSYSprops and from the characterization's formula properties. It fills every cut/property
 * cell, recomputes molar yields when any are missing, and runs ReCut over the table. After that it
 * removes properties with no usable values, converts units to SI with a few trace properties in
 * ppm, and publishes the ID and name maps on the assay. GetComponentsFromFluidPkg returns the
 * component names of a refsys package.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;


namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Returns -1 at once for a null assay, and also when anything inside the try block throws.
        /// In both try outcomes the last cut's upper temperature is put back to the user's value.
        /// </summary>
        public int ReCutRefSYSTable(IAfamAssay assay)
        {
            if (assay == null) return -1;
            IAfamCutDescription lastcut = LastCut(assay);
            // Keeps the user's final boiling point entry so it can be restored on both the success
            // and the failure path.
            double UserLastBPEntry = lastcut.UpperTemperature.ValueSI;
            // The recut runs with FBP as the upper bound of the last cut.
            lastcut.UpperTemperature.ValueSI = FBP;

            // RestoreIDs runs only when _refSYSprops has not been loaded, so the loop below has a
            // source to walk.
            if (_refSYSprops == null)
            {
                RestoreIDs();
            }
            // Both maps are recreated on every call, so entries from an earlier run never carry
            // over. A duplicate ID or name makes Add throw, which ends in -1.
            _refsysIDs = new Dictionary<int, IAfamPropertyInstance>();
            _refsysNames = new Dictionary<string, IAfamPropertyInstance>();

            try
            {
                PrintOutTime("Build Dictionary", true);
                // Each item's key pairs a numeric ID with a name, and its value pairs the property
                // name with an optional parameter string.
                foreach (var item in _refSYSprops)
                {
                    // add property ----------------
                    assay.RefSYSPropertyTable.Properties.CreatePropertyInstance(item.Value.Key);
                    // The newly created instance is read back as the last one in the list.
                    IAfamPropertyInstance propinst = assay.RefSYSPropertyTable.Properties.PropertyInstances.Last();

                    if (propinst.Property != null && item.Value.Value != null)
                    {
                        if (propinst.Property.ParameterType == AfamValueType.STRING)
                            propinst.Parameter.StringValue = item.Value.Value;
                        if (propinst.Property.ParameterType == AfamValueType.SI)
                            propinst.Parameter.ValueSI = Convert.ToDouble(item.Value.Value, CultureInfo.InvariantCulture);
                    }

                    bool allempty = true;

                    foreach (var mi in assay.MicroCuts.ValuesForProperty(propinst))
                    {
                        if (mi.Value.VType == AfamValueType.NA || mi.Value.ValueSI == FEMPTY) continue;
                        allempty = false;
                        break;

                    }

                    _refsysIDs.Add(item.Key.Key, propinst);
                    _refsysNames.Add(item.Key.Value, propinst);

                }
                PrintOutTime("Build Dictionary", false);

                // Formula properties of the characterization get a refsys instance unless one is
                // already there, so they are also cut.
                foreach (var pi in assay.Characterization.Properties.PropertyInstances)
                {
                    bool isformula = pi.Property != null && pi.Property.IsFormula;

                    if (isformula)
                    {
                        int prop_indx = -1;
                        prop_indx = assay.RefSYSPropertyTable.Properties.IndexOf(pi);
                        if (prop_indx < 0 && (pi.Property != null) && (!string.IsNullOrEmpty(pi.Property.Name)))
                            assay.RefSYSPropertyTable.Properties.CreatePropertyInstance(pi.Property.Name);
                    }
                }
                // When the micro cuts have no CutYieldByVol instance, it is calculated first.
                if (assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol").Count() < 1)
                    CalcCutYieldByVol(assay);

                PrintOutTime("Recut Refsys Table", true);
                var cnt = assay.RefSYSPropertyTable.Cuts.Cuts.Count();
                // Creates every cell before ReCut fills them. For example, 10 cuts and 25
                // properties give 250 CreateAt calls.
                for (int c = 0; c < cnt; c++)
                {
                    for (int p = 0; p < assay.RefSYSPropertyTable.Properties.PropertyInstances.Count(); p++)
                    {
                        assay.RefSYSPropertyTable.CreateAt(c, p);
                    }
                }

                // A missing molar yield array, or any FEMPTY entry in it, triggers a recalculation
                // of petroleum components, final yields and the mole balance.
                double[] moles = GetAfamProps(assay.MicroCuts, "CutYieldByMol");
                bool neednewmoles = false;
                if (moles != null)
                {
                    for (int i = 0; i < moles.Count(); i++)
                        if (moles[i] == FEMPTY)
                        { neednewmoles = true; break; }
                }
                else neednewmoles = true;

                if (neednewmoles)
                {
                    // Petroleum components are set only when none are present.
                    if (petroleumComps == null || petroleumComps.Count() < 1) SetPetroleumComps(assay);
                    FinalCutYieldAdjust(assay, true);
                    BalancePropetyTableMole(assay);
                }

                ReCut(assay, assay.RefSYSPropertyTable);
                PrintOutTime("Recut Refsys Table", false);

                PrintOutTime("Remove Blanks", true);
                // A snapshot is taken so that removing instances from the table does not disturb
                // this walk; i2 indexes the snapshot only.
                var _refsysProps = assay.RefSYSPropertyTable.Properties.PropertyInstances.ToList();
                int i2 = 0;
                while (i2 < _refsysProps.Count())
                {
                    var pi = _refsysProps[i2];
                    var vals = assay.RefSYSPropertyTable.ValuesForProperty(pi);
                    bool allempty = true;
                    foreach (var mi in vals)
                    {
                        // Null and NA values are skipped. If every value of a property is skipped,
                        // allempty stays true and the property is removed.
                        if (mi.Value == null || mi.Value.VType == AfamValueType.NA) continue;
                        switch (mi.Value.VType)
                        {
                            case AfamValueType.SI:
                            case AfamValueType.DP:
                            case AfamValueType.DIST:
                                {
                                    double v = mi.Value.ValueSI;
                                    // Each SI, DP or DIST value overwrites allempty, and the loop
                                    // stops at the first value that is not FEMPTY. One real value
                                    // therefore keeps the property.
                                    allempty = (mi.Value.ValueSI == FEMPTY);
                                    }break;
                            case AfamValueType.STRING: {
                                    // Only an empty string counts as empty; a null string counts
                                    // as a value and keeps the property.
                                    allempty = (mi.Value.StringValue != null && (mi.Value.StringValue == ""));
                                }
                                break;
                        }    
                        
                        if (!allempty) break;

                    }
                    if (allempty)
                    {
                        assay.RefSYSPropertyTable.Properties.RemovePropertyInstance(pi);
                        // Finds, by reference, the ID that maps to the removed instance so the ID
                        // map stays in step with the table.
                        int rm_key = 0;
                        foreach (var rsID in _refsysIDs)
                        {
                            if (rsID.Value == pi)
                            {
                                rm_key = rsID.Key;
                                break;
                            }
                        }
                        _refsysIDs.Remove(rm_key);
                        string rm_name = "";
                        // Same reverse lookup for the name map.
                        foreach (var rsID in _refsysNames)
                        {
                            if (rsID.Value == pi)
                            {
                                rm_name = rsID.Key;
                                break;
                            }
                        }
                        _refsysNames.Remove(rm_name);
                    }
                    ++i2;
                }

                PrintOutTime("Remove Blanks", false);

                foreach (var pi in assay.RefSYSPropertyTable.Properties.PropertyInstances)
                {
                    // Instances without a unit dimension keep their unit as is.
                    if (pi.UnitDimensionName == null) continue;
                    // The SI unit for the dimension is looked up and assigned only when its name
                    // differs from the current unit's name.
                    IAfamUnitValue siu = _unitTable.SISet.GetUnitValueForDimension(pi.UnitDimensionName);
                    if (pi.UnitValue.Name != siu.Name) pi.UnitValue = siu;
                }



                // Six trace-content properties are shown in ppm of the Percent dimension instead
                // of SI. For each one, only the first matching instance is changed.
                var PropertyInstances = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("BasicNitrogenByWt");
                if (PropertyInstances.Count() > 0)
                {
                    IAfamPropertyInstance pinst = PropertyInstances.First();
                    IAfamUnitValue un = _unitTable.FindDimension("Percent").FindValue("ppm");
                    pinst.UnitValue = un;
                }
                PropertyInstances = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("NickelByWt");
                if (PropertyInstances.Count() > 0)
                {
                    IAfamPropertyInstance pinst = PropertyInstances.First();
                    IAfamUnitValue un = _unitTable.FindDimension("Percent").FindValue("ppm");
                    pinst.UnitValue = un;
                }
                PropertyInstances = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("NitrogenByWt");
                if (PropertyInstances.Count() > 0)
                {
                    IAfamPropertyInstance pinst = PropertyInstances.First();
                    IAfamUnitValue un = _unitTable.FindDimension("Percent").FindValue("ppm");
                    pinst.UnitValue = un;
                }
                PropertyInstances = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("VanadiumByWt");
                if (PropertyInstances.Count() > 0)
                {
                    IAfamPropertyInstance pinst = PropertyInstances.First();
                    IAfamUnitValue un = _unitTable.FindDimension("Percent").FindValue("ppm");
                    pinst.UnitValue = un;
                }
                PropertyInstances = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("IronByWt");
                if (PropertyInstances.Count() > 0)
                {
                    IAfamPropertyInstance pinst = PropertyInstances.First();
                    IAfamUnitValue un = _unitTable.FindDimension("Percent").FindValue("ppm");
                    pinst.UnitValue = un;
                }

                PropertyInstances = assay.RefSYSPropertyTable.Properties.PropertyInstancesForProperty("CopperByWt");
                if (PropertyInstances.Count() > 0)
                {
                    IAfamPropertyInstance pinst = PropertyInstances.First();
                    IAfamUnitValue un = _unitTable.FindDimension("Percent").FindValue("ppm");
                    pinst.UnitValue = un;
                }

                // The assay receives these same dictionary objects, as filtered by the blank
                // removal above.
                assay.RefsysPropIDs = _refsysIDs;
                assay.RefsysPropNames = _refsysNames;

                lastcut.UpperTemperature.ValueSI = UserLastBPEntry;

                    return 0;
            }
            catch
            {
                // Restores the user's entry so a failed run does not leave FBP on the last cut.
                lastcut.UpperTemperature.ValueSI = UserLastBPEntry;
                return -1;
            }
        }

        /// <summary>
        /// Returns each component's AfamName in the package's list order; an empty list gives an
        /// empty result.
        /// </summary>
        private List<string> GetComponentsFromFluidPkg(IAfamAssayRefsys fp)
        {
            List<string> comps = new List<string>();
            foreach (var comp in fp.Complist)
                comps.Add(comp.AfamName);

            return comps;
        }


    }
}
