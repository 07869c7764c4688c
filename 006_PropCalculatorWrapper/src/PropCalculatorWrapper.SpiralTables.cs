using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region AFAM_PC interface: merge pure comps
        /// <summary>
        /// Merge pure component into cut by comp and cut mole fraction (DLL function)
        /// </summary>
        /// <param name="comp">component</param>
        /// <param name="cut">cut</param>
        /// <param name="compMolFrac">component mole fraction</param>
        /// <param name="cutMolFrac">cut mole fraction</param>
        /// <param name="table">spiral table</param>
        /// <returns>whether merge is successful</returns>
        public bool MergePureIntoCut(IAfamComponent comp, IAfamCutDescription cut, double compMolFrac, double cutMolFrac, IAfamPropertiesForCutsTable table)
        {
            #region merge pure into cut
            //Get pure component properties: density, mw
            IAfamPropertyValue densVal = comp.GetPropertyByName("StdLiquidDensity");
            // Returns false without touching the table when the component or the cut lacks a
            // usable density or molecular weight. A property counts as missing if it is null,
            // AFAM_EMPTY or equal to FEMPTY.
            if (densVal == null || densVal.VType == AfamValueType.AFAM_EMPTY || densVal.ValueSI == FEMPTY) return false;
            double compDens = densVal.ValueSI;

            IAfamPropertyValue mwVal = comp.GetPropertyByName("MolecularWeight");
            if (mwVal == null || mwVal.VType == AfamValueType.AFAM_EMPTY || mwVal.ValueSI == FEMPTY) return false;
            double compMW = mwVal.ValueSI;

            //Get property table instances
            IAfamPropertyInstance cutDensInst = null, cutMwInst = null;
            //Property table instance for density
            if (table.Properties.PropertyInstancesForProperty("StdLiquidDensity").Count() > 0) cutDensInst = table.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            else return false;
            //Property table instance for molecular weight
            if (table.Properties.PropertyInstancesForProperty("MolecularWeight").Count() > 0) cutMwInst = table.Properties.PropertyInstancesForProperty("MolecularWeight").First();
            else return false;

            // Get cut density and molecular weight
            densVal = table[cut, cutDensInst];
            // Cut density and molecular weight are read before the mixing loop, which overwrites
            // both in place. The volume and mass weights below therefore use the pre-merge cut
            // values.
            mwVal = table[cut, cutMwInst];
            if (densVal == null || densVal.VType == AfamValueType.AFAM_EMPTY || densVal.ValueSI == FEMPTY) return false;
            double cutDens = densVal.ValueSI;

            if (mwVal == null || mwVal.VType == AfamValueType.AFAM_EMPTY || mwVal.ValueSI == FEMPTY) return false;
            double cutMW = mwVal.ValueSI;

            //Mix fractions
            double molFrac = compMolFrac + cutMolFrac;
            // Mass weight is moles times molecular weight. For example, component 0.1 × 58 = 5.8
            // plus cut 0.9 × 200 = 180 gives a sum of 185.8.
            double massFrac = compMolFrac * compMW + cutMolFrac * cutMW;
            double massFracSum = massFrac;

            //Composition by volume
            double compVolFracUnscaled = compMolFrac * compMW / compDens;
            // Volume weight is mass divided by standard liquid density. The two weights need not
            // sum to 1 because BlendLinearProperty receives their sum as the divisor.
            double cutVolFracUnscaled = cutMolFrac * cutMW / cutDens;

            double volFracSum = compVolFracUnscaled + cutVolFracUnscaled;

            #region Mix temperature properties
            // Mixing all temperature properties (kv, cp, refrac) linearly by volume and mass
            foreach (var pair in table.ValuesForCut(cut))
            {
                // CutYieldByMol is left to the caller. ReMergePureComponent adds the component's
                // moles to it after this merge.
                if (pair.Key.Property.Name == "CutYieldByMol") continue;

                if (pair.Value.VType == AfamValueType.AFAM_EMPTY) continue;
                double cutVal = pair.Value.ValueSI;

                IAfamPropertyValue compPropVal = comp.GetPropertyByName(pair.Key.Property.Name);
                double compPropSI = FEMPTY;

                if (compPropVal != null && compPropVal.VType != AfamValueType.AFAM_EMPTY) compPropSI = compPropVal.ValueSI;

                #region linearly mix ones that are directy supported
                // Each property name is blended on one basis only: volume, mass, index or mole.
                // Names in none of the lists, apart from MolecularWeight, keep the cut's value
                // unchanged.
                if (PureVolume.Contains(pair.Key.Property.Name))
                {
                    double mergedVal = BlendLinearProperty(compVolFracUnscaled, cutVolFracUnscaled, compPropSI, cutVal, volFracSum);// mix by volume linearly
                    table[cut, pair.Key].SetValueSI(mergedVal, false);
                }
                else if (PureMass.Contains(pair.Key.Property.Name))
                {
                    double mergedVal = BlendLinearProperty(compMolFrac * compMW, cutMolFrac * cutMW, compPropSI, cutVal, massFracSum);// mix by mass linearly
                    table[cut, pair.Key].SetValueSI(mergedVal, false);
                }
                else if (PureIndex.Contains(pair.Key.Property.Name)) // mix by index
                {
                    // Index properties are blended in index space, and the result is converted
                    // back to the property's own units.
                    double compIndex = ConvertToIndex(compPropSI, pair.Key.Property.Name);
                    double cutIndex = ConvertToIndex(cutVal, pair.Key.Property.Name);
                    double mergedIndex = BlendLinearProperty(compVolFracUnscaled, cutVolFracUnscaled, compIndex, cutIndex, volFracSum);
                    double mergedVal = ConvertFromIndex(mergedIndex, pair.Key.Property.Name);
                    table[cut, pair.Key].SetValueSI(mergedVal, false);
                }
                else if (pair.Key.Property.Name == "MolecularWeight")// mix by mole
                {
                    // Molecular weight is the only property mixed by moles. Its weights are the
                    // raw mole fractions and their sum.
                    double mergedVal = BlendLinearProperty(compMolFrac, cutMolFrac, compPropSI, cutVal, molFrac);
                    table[cut, pair.Key].SetValueSI(mergedVal, false);
                }
                #endregion
            }
            #endregion
            return true;
            #endregion
        }
        /// <summary>
        /// Merges a named pure component into the cut whose boiling range holds its boiling point,
        /// then adds compMolFrac to that cut's CutYieldByMol. Returns false if the component or a
        /// matching cut is not found, or if the merge fails.
        /// </summary>
        public bool ReMergePureComponent(string compName, double compMolFrac, IAfamPropertiesForCutsTable table)
        {
            #region re-merge pure component
            // Get component index by name
            IAfamComponent comp = ComponentList.FindComponent(compName);
            if (comp == null) return false;
            // Get bp of component
            double bp = comp.BoilingPoint.ValueSI;
            bool cutFound = false;

            #region find cut by bp
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                // The range is half-open, [lower, upper). A boiling point equal to a cut's upper
                // bound belongs to the next cut, and only the first matching cut is used.
                if (bp >= cut.LowerTemperature.ValueSI && bp < cut.UpperTemperature.ValueSI) // cut found
                {
                    cutFound = true;

                    IAfamPropertyInstance cutYieldInst = null;
                    //Property table instance for cut yield by mole
                    if (table.Properties.PropertyInstancesForProperty("CutYieldByMol").Count() < 1) return false;
                    cutYieldInst = table.Properties.PropertyInstancesForProperty("CutYieldByMol").First();
                    // The old yield is read before the merge because MergePureIntoCut needs the
                    // cut's pre-merge mole fraction. The yield is increased only after a
                    // successful merge.
                    double oldCutYield = table[cut, cutYieldInst].ValueSI;

                    // Merge component into cut
                    if (!MergePureIntoCut(comp, cut, compMolFrac, oldCutYield, table)) return false;

                    // Update cut yield by mol
                    table[cut, cutYieldInst].ValueSI += compMolFrac;

                    break;
                }
            }
            #endregion

            if (!cutFound) return false;
            return true;
            #endregion
        }
        #endregion
        #region AFAM_PC interface: refsys
        /// <summary>
        /// Link RefSYS properties with assay properties by mapping property ID names to RefSYS IDs and names
        /// </summary>
        /// <param name="table">properties of cut table</param>
        public bool PopulateRefsysIDs(IAfamPropertiesForCutsTable table)
        {
            #region fill _refsysIDs
            // Restore IDs if they are not loaded yet
            if (_refSYSprops == null) RestoreIDs();

            // Both maps are rebuilt from scratch on every call, so instances from an earlier table
            // are dropped.
            _refsysIDs = new Dictionary<int, IAfamPropertyInstance>();
            _refsysNames = new Dictionary<string, IAfamPropertyInstance>();

            foreach (IAfamPropertyInstance inst in table.Properties.PropertyInstances)
            {
                // Get property ID name
                string ID = GetPropIDName(inst);

                if (_refsysMap.ContainsKey(ID))
                {
                    // Dictionary.Add throws if two table instances map to the same RefSYS ID or
                    // name.
                    _refsysIDs.Add(_refsysMap[ID].Item1, inst);//add props in dic
                    _refsysNames.Add(_refsysMap[ID].Item2, inst);
                }
            }
            return true;
            #endregion
        }
        /// <summary>
        /// Get name of assay property
        /// </summary>
        public string GetPropIDName(IAfamPropertyInstance inst)
        {
            // The ID is the property name followed by the parameter value. For example, a
            // KinematicViscosity instance at 38 becomes "KinematicViscosity38". Parameter types
            // other than real or string add nothing.
            string ID = inst.Property.Name;
            if (inst.Parameter != null && inst.Parameter.VType != AfamValueType.AFAM_EMPTY)
                switch (inst.Parameter.VType)
                {
                    case AfamValueType.AFAM_STRINGREAL:
                    case AfamValueType.AFAM_SPECREAL:
                    case AfamValueType.AFAM_REAL:
                        ID += inst.Parameter.ValueSI;
                        break;

                    case AfamValueType.AFAM_STRING:
                        ID += inst.Parameter.StringValue;
                        break;
                }
            return ID;
        }
        /// <summary>
        /// Populate Spiral tables
        /// </summary>
        /// <param name="assay">non null IAfamAssay</param>
        /// <returns>where populate is succeed</returns>
        public bool PopulateSpiralTables(IAfamAssay assay)
        {
            #region populate spiral tables

            #region Populate IBP and FBP
            //Re-estimate IBP and FBP
            CalculateIBPFBP(assay);
            #endregion
            #region Populate spiral table from raw data
            // Steps run in order. IBP and FBP are re-estimated first because the mole composition
            // step reads them. The yield basis is fixed by GetValidCutsFromAssay.
            bool byWt = false, byVol = false;
            var validCuts = GetValidCutsFromAssay(assay, ref byWt, ref byVol);
            string yieldName = byWt ? "CutYieldByWt" : "CutYieldByVol";

            // Only the first named raw-data table seeds the spiral table.
            var srcTable = assay.namedRawDataCuts.First().Value;
            var spiralTable = assay.CreatePropertiesForCutsTable("Spiral Table");

            // Spiral Component Composition
            var pureCompositions = SpiralPureComponentComposition(assay, byWt);

            #region Initialize spiral table
            spiralTable.InitializeOther(srcTable, assay);
            #endregion

            #region remove invalid cuts
            // The loop iterates over a ToList copy so cuts can be removed from the live collection
            // while looping.
            foreach (var cut in spiralTable.Cuts.Cuts.ToList())
            {
                if (!validCuts.Contains(cut)) spiralTable.Cuts.RemoveCut(cut);
            }
            #endregion

            #region Set last cut temperature range
            /****** SCS pure component fraction matching update
            * Pure component should merge into cut by volume fraction
            * Pure component should not exceed the boiling upper limit of the spiral table final cut
            * Pure component fractions change, there is a need to re-distribute the quantities of the main cuts
            *******/
            // Add new cut ['40C','50C'] for pure components 
            var missingYield = GetMissingYield(spiralTable, pureCompositions, yieldName);
            // A 40–50 cut is inserted at position 0 and given the yield still missing from 100
            // after the cuts and pure components are counted.
            SetMissingCutFromSum(spiralTable, yieldName, missingYield, 0);
            #endregion

            #region - Match component yields
            //Set finals cuts and properties to new table
            assay.Characterization.Reset();
            assay.Characterization.InitializeOther(srcTable, assay);

            assay.CharacterizedComponents.Reset();
            assay.CharacterizedComponents.InitializeOther(assay.ComponentData, assay);

            //AFAM_PC: Spiral component estimation
            //1. Estimation of property table component fractions
            //Calculate component mass balance from bulk properties and composition
            var dictPair = GetPropertyTableMoleCompositions(pureCompositions, spiralTable, byWt, assay.InitialBoilingPoint.ValueSI, assay.FinalBoilingPoint.ValueSI);
            //Match mixed component yield to cut moles
            SetSpiralTableMoleComposition(spiralTable, dictPair.Item2);

            //2. Viscosity Adjustment
            assay.MicroCuts.InitializeOther(spiralTable, assay);
            // Micro cuts are copied from the spiral table first, and their viscosities are then
            // turned into index values in place.
            SetViscosityMicrocutToIndex(assay);

            //Remove cut yield
            var byWtInst = spiralTable.Properties.PropertyInstancesForProperty(yieldName).First();
            // The weight or volume yield instance is removed before the RefSYS table is copied, so
            // RefSYS carries mole yields instead.
            spiralTable.Properties.RemovePropertyInstance(byWtInst);

            // Estimate KV of each cut at 38degC
            EstimateViscosity(spiralTable, 38);
            //Finally, all properties in Afam assay was mixed into the RefSYS properties for cuts
            assay.RefSYSPropertyTable.Reset();
            // RefSYS is reset and refilled last so it picks up the mole yields, the removed yield
            // column and the 38 °C viscosity.
            assay.RefSYSPropertyTable.InitializeOther(spiralTable, assay);

            //Components yield in spiral composition
            assay.PureRefsysCompProps = dictPair.Item1;
            #endregion
            return true;

            #endregion

            #endregion
        }
        /// <summary>
        /// Estimate viscosity index 3 based on index of other temperature
        /// </summary>
        public void EstimateViscosity(IAfamPropertiesForCutsTable table, double targetTemp)
        {
            #region Estimate viscosity
            // Find Instances for temperature range from input ones
            var kvInstances = table.Properties.PropertyInstancesForProperty("KinematicViscosity").ToDictionary(pi => pi.Parameter.ValueSI, pi => pi);
            // Nothing is estimated if the table already has a viscosity instance at exactly
            // targetTemp. ToDictionary throws if two instances share a temperature.
            if (kvInstances.ContainsKey(targetTemp)) return;
            // Sort Instances by temperature ascending
            var temps = kvInstances.Keys.ToList();
            temps.Sort();

            // Create a temp Instance(targetTemp)
            var targetInst = table.Properties.CreatePropertyInstance("KinematicViscosity");
            targetInst.Parameter.SetValueSI(targetTemp, false);

            //Find first two Instances not empty for interpolation
            foreach (var cut in table.Cuts.Cuts)
            {
                // Only the first two temperatures, in ascending order, with a real value are used.
                // If both lie below targetTemp the result is extrapolated. A cut with fewer than
                // two values gets no target value.
                IAfamPropertyInstance pinst1 = null, pinst2 = null;
                foreach (var temp in temps)
                {
                    var val = table[cut, kvInstances[temp]];
                    if (val != null && val.VType != AfamValueType.AFAM_EMPTY && val.ValueSI != FEMPTY)
                    {
                        if (pinst1 == null)
                        {
                            pinst1 = kvInstances[temp];
                        }
                        else
                        {
                            pinst2 = kvInstances[temp];
                            break;
                        }
                    }
                }
                if (pinst1 == null || pinst2 == null) continue;

                // Get temperatures and KVs
                double temp1 = pinst1.Parameter.ValueSI;
                double temp2 = pinst2.Parameter.ValueSI;
                double kv1 = table[cut, pinst1].ValueSI;
                double kv2 = table[cut, pinst2].ValueSI;

                // Property IDs: PC - index
                double id1 = PC_ViscosityIndex3(kv1);
                double id2 = PC_ViscosityIndex3(kv2);

                //Interpolation to get the wanted ones
                double targetVal = FEMPTY;
                // If either index is FEMPTY, the cut's target value is stored as FEMPTY.
                if (id1 != FEMPTY && id2 != FEMPTY)
                {
                    // use linear procedure for low cuts
                    if ((cut.LowerTemperature.ValueSI < 36) && (cut.UpperTemperature.ValueSI < 120))
                    {
                        // Linear interpolation: for example, 10 at 20° and 4 at 50° give 10 + 18 ×
                        // (−6) / 30 = 6.4 at 38°.
                        double targetValLinear = kv1 + (targetTemp - temp1) * (kv2 - kv1) / (temp2 - temp1);
                        // update targetVal
                        targetVal = targetValLinear;
                        // Low cuts use the linear kv value first. They fall back to index
                        // interpolation only when that value is not positive or reaches 100000.
                        if ((targetValLinear <= 0) || (targetValLinear >= 100000))
                        {
                            // Compute TVI
                            double targetVal1 = id1 + (targetTemp - temp1) * (id2 - id1) / (temp2 - temp1);
                            // Compute KV
                            double targetVal2 = PC_ViscosityFromIndex3Mix(targetVal1);
                            // update targetVal
                            targetVal = targetVal2;
                        }
                    }
                    else // original code for Viscosity
                    {
                        // Compute TVI
                        double targetVal1 = id1 + (targetTemp - temp1) * (id2 - id1) / (temp2 - temp1);
                        // Compute KV
                        double targetVal2 = PC_ViscosityFromIndex3Mix(targetVal1);
                        // update targetVal
                        targetVal = targetVal2;
                        // Check if the estimation is out of reasonable kv range
                        if (targetVal <= 0 || targetVal >= 1e70)
                        {
                            // Calculate using linear method
                            double targetVal1L = kv1 + (targetTemp - temp1) * (kv2 - kv1) / (temp2 - temp1);
                            // update targetVal
                            targetVal = targetVal1L;
                        }
                    }
                }
                // Create target property in spiral table
                IAfamPropertyValue pval = table.CreateAt(cut, targetInst);
                pval.SetValueSI(targetVal, false);
            }
            #endregion
        }
        /// <summary>
        /// Micro cut viscosity index 3
        /// </summary>
        /// <param name="assay">assay</param>
        internal void SetViscosityMicrocutToIndex(IAfamAssay assay)
        {
            #region set micro cut viscosity to index
            // Converts in place. Calling this twice on the same micro cuts would convert the index
            // values a second time.
            var instList = assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity");
            foreach (var inst in instList)
            {
                foreach (var cut in assay.MicroCuts.Cuts.Cuts)
                {
                    var val = assay.MicroCuts[cut, inst];
                    if (val == null || val.VType == AfamValueType.AFAM_EMPTY || val.ValueSI == FEMPTY) continue;
                    val.SetValueSI(PC_ViscosityIndex3(val.ValueSI), false);
                }
            }
            #endregion
        }
        /// <summary>
        /// RefSYS: Set spiral component to Refsys
        /// </summary>
        /// <param name="assay">assay</param>
        /// <param name="pureMoles">pure component moles</param>
        public void SetSpiralComponentsToPropertyTable(IAfamAssay assay, Dictionary<string, double> pureMoles)
        {
            #region Set spiral compoenents to Refsys
            // The map is cleared first, so it holds only entries from this call. Zero and negative
            // fractions are left out.
            assay.PureRefsysCompProps.Clear();
            foreach (var pair in pureMoles)
            {
                if (pair.Value > 0)// don't add component if the fraction is not positive
                    assay.PureRefsysCompProps[pair.Key] = pair.Value;
            }
            #endregion
        }
        /// <summary>
        /// Set mole yields of cuts to spiral table
        /// </summary>
        /// <param name="spiralTable">spiral property table</param>
        /// <param name="cutMoles">cut->mole fraction</param>
        public void SetSpiralTableMoleComposition(IAfamPropertiesForCutsTable spiralTable, Dictionary<IAfamCutDescription, double> cutMoles)
        {
            #region set spiral table mole composition
            var molInstances = spiralTable.Properties.PropertyInstancesForProperty("CutYieldByMol");
            // Reuses the first CutYieldByMol instance, or creates one. A value is created for any
            // cut that lacks one.
            IAfamPropertyInstance molInst = molInstances.Count() > 0 ? molInstances.First() : spiralTable.Properties.CreatePropertyInstance("CutYieldByMol");
            foreach (var pair in cutMoles)
            {
                IAfamPropertyValue val = spiralTable[pair.Key, molInst];
                if (val == null) val = spiralTable.CreateAt(pair.Key, molInst);
                val.SetValueSI(pair.Value, false);
            }
            #endregion
        }
        /// <summary>
        /// Get input basis of pure components
        /// </summary>
        /// <param name="assay">assay object</param>
        /// <param name="cut">crude cut</param>
        /// <returns>"mass"/"volume"/"mole"</returns>
        public string PureInputBasis(IAfamAssay assay, IAfamCutDescription cut)
        {
            #region get pure component input basis
            // The basis is decided by the first non-empty value alone. MassComposition gives
            // "mass", VolumeComposition gives "volume", and any other name gives "mole". With no
            // values at all the result is "volume".
            foreach (var pair in assay.ComponentData.ValuesForCut(cut))
            {
                if (pair.Value == null || pair.Value.VType == AfamValueType.AFAM_EMPTY) continue;
                string inputSpecField = pair.Key.Property.Name;
                if (inputSpecField == "MassComposition") return "mass";
                else if (inputSpecField == "VolumeComposition") return "volume";
                else return "mole";
            }
            return "volume";
            #endregion
        }
        /// <summary>
        /// Get pure compoenent yield from property table
        /// </summary>
        /// <param name="assay">assay</param>
        /// <param name="byWt">whether yield by wt</param>
        /// <returns>cut->value</returns>
        public Dictionary<IAfamCutDescription, double> SpiralPureCutYields(IAfamAssay assay, bool byWt)
        {
            #region spriral pure cut yields
            // Keeps cuts present in both ComponentData and MergedRawData whose upper temperature
            // is below 50.
            var allPureCuts = assay.ComponentData.Cuts.Cuts.Where(cut => assay.MergedRawData.Cuts.Cuts.Contains(cut) && cut.UpperTemperature.ValueSI < 50);
            string yieldName = byWt ? "CutYieldByWt" : "CutYieldByVol";
            // Get cut yield proterty instance
            var yieldInstance = assay.MergedRawData.Properties.PropertyInstancesForProperty(yieldName).FirstOrDefault();
            // Returns null rather than an empty map when the merged data has no yield instance for
            // the basis.
            if (yieldInstance == null) return null;
            return allPureCuts.ToDictionary(cut => cut, cut => assay.MergedRawData[cut, yieldInstance].ValueSI);
            #endregion
        }
        /// <summary>
        /// Get Pure component component from property table
        /// </summary>
        /// <param name="assay">assay</param>
        /// <param name="byWt">whether fractions are by weight</param>
        /// <returns>comp fractions</returns>
        public Dictionary<string, double> SpiralPureComponentComposition(IAfamAssay assay, bool byWt)
        {
            #region spiral pure component composition (from AFAM_PC)
            // Get crude cut
            IAfamCutDescription crudeCutBase = null;
            // crudeCutBase stays null if no cut is whole crude.
            foreach (var cut in assay.ComponentData.Cuts.Cuts)
            {
                if (IsWholeCrude(cut))
                {
                    crudeCutBase = cut;
                    break;
                }
            }

            // Create a dictionary to hold component composition
            Dictionary<string, double> pureComp = new Dictionary<string, double>();

            // Get component for crude 
            string inputBasis = PureInputBasis(assay, crudeCutBase);
            switch (inputBasis)
            {
                // Pure component information are from property table
                case "mass":
                    {
                        // Compositions are filled only for mass input on a weight yield basis.
                        // Every other combination returns an empty map.
                        if (!byWt) break;
                        foreach (var pair in assay.ComponentData.ValuesForCut(crudeCutBase))
                        {
                            if (pair.Value == null || pair.Value.VType == AfamValueType.AFAM_EMPTY || pair.Value.ValueSI == FEMPTY) continue;
                            // Keys are the instance parameter strings. A repeated key keeps the
                            // last value.
                            pureComp[pair.Key.Parameter.StringValue] = pair.Value.ValueSI;
                        }
                        break;
                    }
            }
            return pureComp;
            #endregion
        }
        /// <summary>
        /// Get pure component composition of whole table
        /// </summary>
        /// <param name="pureComponents">pure comps</param>
        /// <param name="table">table</param>
        /// <param name="byWt">whether yields are by weight</param>
        /// <returns>pure comps, mixed comps (in mole)</returns>
        public Tuple<Dictionary<string, double>, Dictionary<IAfamCutDescription, double>> GetPropertyTableMoleCompositions
            (Dictionary<string, double> pureComponents, IAfamPropertiesForCutsTable table, bool byWt, double assayIBP, double assayFBP)
        {
            #region Calculate mole fractions
            #region get components
            // totalMW accumulates total moles, not molecular weight. Weight basis uses yield / MW;
            // volume basis uses yield × density / MW.
            double totalMW = 0;
            Dictionary<string, double> pureMoleFrac = new Dictionary<string, double>();
            foreach (var pair in pureComponents)
            {
                IAfamComponent comp = ComponentList.FindComponent(pair.Key);

                if (byWt)
                {
                    pureMoleFrac[pair.Key] = pair.Value / comp.GetPropertyByName("MolecularWeight").ValueSI;
                    totalMW += pair.Value / comp.GetPropertyByName("MolecularWeight").ValueSI;
                }
                else
                {
                    pureMoleFrac[pair.Key] = pair.Value * comp.GetPropertyByName("StdLiquidDensity").ValueSI / comp.GetPropertyByName("MolecularWeight").ValueSI;
                    totalMW += pair.Value * comp.GetPropertyByName("StdLiquidDensity").ValueSI / comp.GetPropertyByName("MolecularWeight").ValueSI;
                }
            }
            #endregion

            #region Get cut instance (mw, density)
            var densInst = table.Properties.PropertyInstancesForProperty("StdLiquidDensity").FirstOrDefault();
            var mwInst = table.Properties.PropertyInstancesForProperty("MolecularWeight").FirstOrDefault();
            bool estDens = false;
            if (densInst == null)
            {
                estDens = true;
                // When the table has no density or molecular weight instance, one is created and
                // every cut's value is estimated and written into it.
                densInst = table.Properties.CreatePropertyInstance("StdLiquidDensity");
            }

            bool estMW = false;
            if (mwInst == null)
            {
                estMW = true;
                mwInst = table.Properties.CreatePropertyInstance("MolecularWeight");
            }
            #endregion
            // Calculate component fractions in mole ot wt(moles = massFraction/mw)
            // -using input of same kind(mole, mass or volume) of cut or  from the elements of Property Table Instances 
            var cutMoleFracs = new Dictionary<IAfamCutDescription, double>();
            string yieldName = byWt ? "CutYieldByWt" : "CutYieldByVol";
            var cutMass = GetAfamProps(table, yieldName);
            int curIndex = 0;
            foreach (var cut in table.Cuts.Cuts)
            {
                // Yields are taken by position, so GetAfamProps must return them in the same order
                // as table.Cuts.Cuts.
                double yield = cutMass[curIndex++];
                double density = GetCutDensity(table, cut, densInst, estDens, assayIBP, assayFBP);
                double mw = GetCutMolecularWeight(table, cut, mwInst, estMW, density, assayIBP, assayFBP);
                if (byWt)
                {
                    cutMoleFracs[cut] = yield / mw;
                    totalMW += yield / mw;
                }
                else
                {
                    cutMoleFracs[cut] = yield * density / mw;
                    totalMW += yield * density / mw;
                }
            }

            // Adjust mole fractions of components to 100 
            foreach (var compLN in pureMoleFrac.Keys.ToList()) pureMoleFrac[compLN] *= 100 / totalMW;
            // Scales all moles to sum to 100. For example, pure 10/50 = 0.2 and cut 90/300 = 0.3
            // give a total of 0.5, so the results are 40 and 60. A zero total gives non-finite
            // values.
            foreach (var cut in cutMoleFracs.Keys.ToList()) cutMoleFracs[cut] *= 100 / totalMW;

            return new Tuple<Dictionary<string, double>, Dictionary<IAfamCutDescription, double>>(pureMoleFrac, cutMoleFracs);
            #endregion
        }
        /// <summary>
        /// Set missing cut for the SPIRAL table
        /// </summary>
        /// <param name="table">spiral property table</param>
        /// <param name="pureComponents">pure components</param>
        /// <param name="yieldName">yield's name</param>
        private void SetMissingCut(IAfamPropertiesForCutsTable table, Dictionary<string, double> pureComponents, string yieldName)
        {
            // Get mass of all current cuts
            double[] allFractions = GetAfamProps(table, yieldName);

            // Create new cut
            var missingCut = table.Cuts.CreateCutAt(0);
            missingCut.Name = "CUT_40_50";
            missingCut.LowerTemperature.SetValueSI(40, false);
            missingCut.UpperTemperature.SetValueSI(50, false);

            // Add mass of pure components
            double allCompFractions = allFractions.Sum() + pureComponents.Values.Sum();

            var yieldInstance = table.Properties.PropertyInstancesForProperty(yieldName).First();
            var missingVal = table.CreateAt(missingCut, yieldInstance);
            // The new cut's yield is whatever brings the total to 100. If the cuts and pure
            // components already exceed 100, it is negative.
            missingVal.SetValueSI(100 - allCompFractions, false);
        }
        /// <summary>
        /// Create the missing cut and set its yield
        /// </summary>
        /// <param name="table">spiral property table</param>
        /// <param name="yieldName">yield's name</param>
        /// <param name="yield">yield of the missing cut</param>
        /// <param name="index">position of the new cut</param>
        private void SetMissingCutFromSum(IAfamPropertiesForCutsTable table, string yieldName, double @yield, int index)
        {
            // Create new cut
            var missingCut = table.Cuts.CreateCutAt(index);
            missingCut.Name = "CUT_40_50";
            missingCut.LowerTemperature.SetValueSI(40, false);
            missingCut.UpperTemperature.SetValueSI(50, false);

            var yieldInstance = table.Properties.PropertyInstancesForProperty(yieldName).First();
            var missingVal = table.CreateAt(missingCut, yieldInstance);
            missingVal.SetValueSI(@yield, false);
        }
        private double GetMissingYield(IAfamPropertiesForCutsTable table, Dictionary<string, double> pureComponents, string yieldName)
        {
            // Get yield of all current cuts
            double[] allFractions = GetAfamProps(table, yieldName);

            // Add yield of pure components
            double allCompFractions = allFractions.Sum() + pureComponents.Values.Sum();

            // For example, cuts summing to 95 and pure components to 3 leave 2. Negative if the
            // sum passes 100.
            return 100 - allCompFractions;
        }
        /// <summary>
        /// Uses the stored density unless estimation is forced or the value is empty. An estimate
        /// from the mid boiling point is written back into the table, so the next call finds it.
        /// </summary>
        public double GetCutDensity(IAfamPropertiesForCutsTable table, IAfamCutDescription cut, IAfamPropertyInstance densityInst, bool estimateDensity, double assayIBP, double assayFBP)
        {
            double density = FEMPTY;
            if (!estimateDensity)
            {
                var val = table[cut, densityInst];
                if (val != null && val.VType != AfamValueType.AFAM_EMPTY)
                    density = val.ValueSI;
            }
            if (density == FEMPTY)
            {
                double midBp = EstimateMidBoilingPoint(cut, assayIBP, assayFBP);
                density = EstimateCutDensity(cut, midBp);
                var densityVal = table.CreateAt(cut, densityInst);
                densityVal.SetValueSI(density, false);
            }
            return density;
        }
        #endregion
    }
}
