/*
 * Converts component compositions between mole, weight and volume fraction bases, and prepares
 * assay tables so that pure RefSYS components can be overwritten. Each conversion temporarily sets
 * ComponentList.RefsysFlag and fills in missing densities and molecular weights. Keys ending in an
 * asterisk are estimated from the boiling temperature, and all other keys take component
 * properties. It then normalizes the per-component products, stores the results in shared fields
 * and restores the flag. OverwritePureRefComps reads the whole-crude mole compositions of RefSYS
 * components into the assay, then calls CleanOverwriteAdditionalData, which uses
 * GetComponentPropertyInstWithValues to clear the matching component rows. The remaining helpers
 * derive volume cut yields from molar yields, test whether a composition column is empty and pick
 * a last cut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

[assembly: CLSCompliant(true)]
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// \addtogroup AMwrapperAssayPropCalc
    /// @{
    /// </summary>

    /// <summary>
    /// Calculator wrapper overwrite mw is supported
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// convert mole fraction to weight fraction in non-refsys
        /// </summary>
        /// <param name="BoilingTemperatureDic"></param>
        /// <param name="MWDic"></param>
        /// <param name="MoleFractionDic"></param>
        /// <param name="DensityDic"></param>
        /// <returns></returns>
        public Dictionary<string, double> ConvertMoltoWt(Dictionary<string, double> BoilingTemperatureDic,
                            ref Dictionary<string, double> MWDic,
                            Dictionary<string, double> MoleFractionDic,
                            ref Dictionary<string, double> DensityDic)
        {
            #region set refsys flag
            // The caller's flag is saved so that both the success path and the catch block can put
            // it back; the component lookups below run with the flag set to true.
            var oldFlag = ComponentList.RefsysFlag;
            ComponentList.RefsysFlag = true;
            #endregion

            #region define propmethod
            // Selects the molecular weight correlation passed to PC_mw: 1 for "RefSYS_Twu",
            // otherwise 0, which also covers an unset estimation method or a name that matches
            // neither string.
            IAfamProperty mwProp = _propTable.Find("MolecularWeight");
            int iMWMethod = 0;
            if (!String.IsNullOrEmpty(mwProp.EstimationMethod))
            {
                if (mwProp.EstimationMethod == "RefSYS_Default")
                    iMWMethod = 0;
                else if (mwProp.EstimationMethod == "RefSYS_Twu")
                    iMWMethod = 1;

            }
            #endregion

            #region execute
            // Any exception inside, such as a missing key in one of the dictionaries, restores the
            // flag and makes the method return null; entries already written into the ref
            // dictionaries stay there.
            try
            {
                // The mole-fraction keys drive the fill-in loops below when the caller supplies
                // densities or molecular weights, and they drive the final normalization.
                var TotalNamesList = MoleFractionDic.Keys.ToList();
                #region density
                // With no densities supplied, a new dictionary is built over the
                // boiling-temperature keys, not the mole-fraction keys. Keys ending in an asterisk
                // get PC_sg_lee_kesler of their boiling temperature. Other keys are resolved
                // through their display name and take the component's StdLiquidDensity.
                if (DensityDic == null || DensityDic.Count == 0)
                {
                    DensityDic = new Dictionary<string, double>();
                    foreach (var item in BoilingTemperatureDic)
                    {
                        if (item.Key.EndsWith("*"))
                        {
                            double temperature = item.Value;
                            double density = PC_sg_lee_kesler(temperature);
                            DensityDic.Add(item.Key, density);
                        }
                        else
                        {
                            string displayName = item.Key;
                            // Unlike the other two conversions, there is no fallback to the
                            // display name here; a name that maps to no component leaves the key
                            // out of DensityDic, and so out of the molecular weights and the
                            // result.
                            string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                            IAfamComponent component = ComponentList.FindComponent(componentName);
                            if (component == null)
                                continue;
                            double density = component.GetPropertyByName("StdLiquidDensity").ValueSI;
                            DensityDic.Add(item.Key, density);
                        }
                    }
                }
                else
                {
                    // With densities supplied, only entries equal to FEMPTY are recomputed, from
                    // the same two sources; every mole-fraction key must already be in DensityDic,
                    // otherwise the indexer throws and the method returns null.
                    foreach (string compName in TotalNamesList)
                    {
                        if (DensityDic[compName] ==  FEMPTY)
                        {
                            if (compName.EndsWith("*"))
                            {
                                double temperature = BoilingTemperatureDic[compName];
                                double density = PC_sg_lee_kesler(temperature);
                                DensityDic[compName] = density;
                            }
                            else
                            {
                                string displayName = compName;
                                string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                                IAfamComponent component = ComponentList.FindComponent(componentName);
                                // A key whose component is not found keeps its FEMPTY density.
                                if (component == null)
                                    continue;
                                double density = component.GetPropertyByName("StdLiquidDensity").ValueSI;
                                DensityDic[compName] = density;
                            }
                        }
                    }
                }
                #endregion

                #region calc MW
                // A new molecular weight dictionary follows the keys that actually received a
                // density. Asterisk keys are estimated by PC_mw from boiling temperature and
                // density with the selected method, so they also need an entry in
                // BoilingTemperatureDic; the rest take the component's MolecularWeight.
                if (MWDic == null || MWDic.Count == 0)
                {
                    MWDic = new Dictionary<string, double>();
                    foreach (var item in DensityDic)
                    {
                        if (item.Key.EndsWith("*"))
                        {
                            double temperature = BoilingTemperatureDic[item.Key];
                            double density = item.Value;
                            double mw = PC_mw(temperature, density, iMWMethod);
                            MWDic.Add(item.Key, mw);
                        }
                        else
                        {
                            string displayName = item.Key;
                            string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                            IAfamComponent component = ComponentList.FindComponent(componentName);
                            if (component == null)
                                continue;
                            double mw = component.GetPropertyByName("MolecularWeight").ValueSI;
                            MWDic.Add(item.Key, mw);
                        }
                    }
                }
                else
                {
                    // Supplied molecular weights are only completed where they equal FEMPTY; each
                    // mole-fraction key must exist in MWDic.
                    foreach (string compName in TotalNamesList)
                    {
                        if (MWDic[compName] == FEMPTY)
                        {
                            if (compName.EndsWith("*"))
                            {
                                double temperature = BoilingTemperatureDic[compName];
                                double density = DensityDic[compName];
                                double mw = PC_mw(temperature, density, iMWMethod);
                                MWDic[compName] = mw;
                            }
                            else
                            {
                                string displayName = compName;
                                string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                                IAfamComponent component = ComponentList.FindComponent(componentName);
                                if (component == null)
                                    continue;
                                double mw = component.GetPropertyByName("MolecularWeight").ValueSI;
                                MWDic[compName] = mw;
                            }
                        }
                    }
                }
                #endregion

                #region calc weight fraction
                // Weight fraction is mole fraction times molecular weight, divided by the sum of
                // those products. Example: x = {A: 0.5, B: 0.5} and MW = {A: 100, B: 300} give
                // products 50 and 150, a sum of 200, and weight fractions 0.25 and 0.75.
                Dictionary<string, double> weightFractionDic = new Dictionary<string, double>();
                double AllWeight = 0;

                // Iterates MWDic, so every molecular-weight key must also be in MoleFractionDic; a
                // component without a molecular weight is absent from both the result and the sum.
                foreach (var mwPair in MWDic)
                {
                    double moleFraction = MoleFractionDic[mwPair.Key];
                    double mw = mwPair.Value;
                    double wtFrac = moleFraction * mw;
                    AllWeight += moleFraction * mw;
                    weightFractionDic.Add(mwPair.Key, wtFrac);
                }

                // Every result key came from a MoleFractionDic lookup, so this loop divides each
                // entry by the total; a zero total gives non-finite doubles rather than an
                // exception.
                foreach (string compName in TotalNamesList)
                {
                    if (!weightFractionDic.ContainsKey(compName))
                        continue;
                    weightFractionDic[compName] /= AllWeight;
                }
                #endregion

                #region store data and recover flag
                // The caller's mole-fraction dictionary instance itself is stored, together with
                // the new weight fractions and the boiling temperatures, in fields of the class
                // before the flag is restored.
                _molFraction = MoleFractionDic;
                _wtFraction = weightFractionDic;
                _boilingPoint = BoilingTemperatureDic;

                ComponentList.RefsysFlag = oldFlag;
                #endregion

                return weightFractionDic;
            }
            catch (Exception)
            {
                ComponentList.RefsysFlag = oldFlag;
                return null;
            }
            #endregion
        }


        /// <summary>
        /// convert weight fraction to mole fraction in non-refsys
        /// </summary>
        /// <param name="BoilingTemperatureDic"></param>
        /// <param name="MWDic"></param>
        /// <param name="WtFractionDic"></param>
        /// <param name="DensityDic"></param>
        /// <returns></returns>
        public Dictionary<string, double> ConvertWtToMolDic(Dictionary<string, double> BoilingTemperatureDic,
                            ref Dictionary<string, double> MWDic,
                            Dictionary<string, double> WtFractionDic,
                            ref Dictionary<string, double> DensityDic)
        {
            #region set refsys flag
            // Saves the caller's flag as in ConvertMoltoWt, so both exits can restore it.
            var oldFlag = ComponentList.RefsysFlag;
            ComponentList.RefsysFlag = true;
            #endregion

            #region define propmethod
            // Same method selection as in ConvertMoltoWt: 1 only for "RefSYS_Twu", otherwise 0.
            IAfamProperty mwProp = _propTable.Find("MolecularWeight");
            int iMWMethod = 0;
            if (!String.IsNullOrEmpty(mwProp.EstimationMethod))
            {
                if (mwProp.EstimationMethod == "RefSYS_Default")
                    iMWMethod = 0;
                else if (mwProp.EstimationMethod == "RefSYS_Twu")
                    iMWMethod = 1;
            }
            #endregion

            #region execute
            try
            {
                // Weight-fraction keys drive the fill-in loops and the final normalization.
                var TotalNamesList = WtFractionDic.Keys.ToList();
                #region density
                // Built as in ConvertMoltoWt, over the boiling-temperature keys, except for one
                // difference: a display name that maps to no component name is tried directly as a
                // component name before the entry is skipped.
                if (DensityDic == null || DensityDic.Count == 0)
                {
                    DensityDic = new Dictionary<string, double>();
                    foreach (var item in BoilingTemperatureDic)
                    {
                        if (item.Key.EndsWith("*"))
                        {
                            double temperature = item.Value;
                            double density = PC_sg_lee_kesler(temperature);
                            DensityDic.Add(item.Key, density);
                        }
                        else
                        {
                            string displayName = item.Key;
                            string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                            // Falls back to the display name when GetComponentNameByDisplayName
                            // yields null or an empty string.
                            IAfamComponent component = null;
                            if (!string.IsNullOrEmpty(componentName))
                                component = ComponentList.FindComponent(componentName);
                            else
                                component = ComponentList.FindComponent(displayName);
                            if (component == null)
                                continue;
                            double density = component.GetPropertyByName("StdLiquidDensity").ValueSI;
                            DensityDic.Add(item.Key, density);
                        }
                    }
                }
                else
                {
                    // Only FEMPTY entries are recomputed; each weight-fraction key must already be
                    // in DensityDic, or the method returns null.
                    foreach (string compName in TotalNamesList)
                    {
                        if(DensityDic[compName] == FEMPTY)
                        {
                            if (compName.EndsWith("*"))
                            {
                                double temperature = BoilingTemperatureDic[compName];
                                double density = PC_sg_lee_kesler(temperature);
                                DensityDic[compName] = density;
                            }
                            else
                            {
                                string displayName = compName;
                                string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                                IAfamComponent component = null;
                                if (!string.IsNullOrEmpty(componentName))
                                    component = ComponentList.FindComponent(componentName);
                                else
                                    component = ComponentList.FindComponent(displayName);
                                if (component == null)
                                    continue;
                                double density = component.GetPropertyByName("StdLiquidDensity").ValueSI;
                                DensityDic[compName] = density;
                            }
                        }
                    }
                }
                #endregion

                #region calc MW
                // New molecular weights follow the keys of DensityDic, with the same asterisk
                // split and display-name fallback as the densities.
                if (MWDic == null || MWDic.Count == 0)
                {
                    MWDic = new Dictionary<string, double>();
                    foreach (var item in DensityDic)
                    {
                        if (item.Key.EndsWith("*"))
                        {
                            double temperature = BoilingTemperatureDic[item.Key];
                            double density = item.Value;
                            double mw = PC_mw(temperature, density, iMWMethod);
                            MWDic.Add(item.Key, mw);
                        }
                        else
                        {
                            string displayName = item.Key;
                            string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                            IAfamComponent component = null;
                            if (!string.IsNullOrEmpty(componentName))
                                component = ComponentList.FindComponent(componentName);
                            else
                                component = ComponentList.FindComponent(displayName);
                            if (component == null)
                                continue;
                            double mw = component.GetPropertyByName("MolecularWeight").ValueSI;
                            MWDic.Add(item.Key, mw);
                        }
                    }
                }
                else
                {
                    // Unlike ConvertMoltoWt, a weight-fraction key missing from MWDic is added
                    // here rather than throwing, and an existing key is recomputed only when it
                    // equals FEMPTY. Asterisk keys still need entries in BoilingTemperatureDic and
                    // DensityDic.
                    foreach (string compName in TotalNamesList)
                    {
                        if (MWDic.ContainsKey(compName))
                        {
                            if (MWDic[compName] == FEMPTY)
                            {
                                if (compName.EndsWith("*"))
                                {
                                    double temperature = BoilingTemperatureDic[compName];
                                    double density = DensityDic[compName];
                                    double mw = PC_mw(temperature, density, iMWMethod);
                                    MWDic[compName] = mw;
                                }
                                else
                                {
                                    string displayName = compName;
                                    string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                                    IAfamComponent component = null;
                                    if (!string.IsNullOrEmpty(componentName))
                                        component = ComponentList.FindComponent(componentName);
                                    else
                                        component = ComponentList.FindComponent(displayName);
                                    if (component == null)
                                        continue;
                                    double mw = component.GetPropertyByName("MolecularWeight").ValueSI;
                                    MWDic[compName] = mw;
                                }
                            }
                        }
                        else
                        {
                            // Adds an entry for a key the caller's dictionary did not contain,
                            // using the same sources as the FEMPTY case.
                            if (compName.EndsWith("*"))
                            {
                                double temperature = BoilingTemperatureDic[compName];
                                double density = DensityDic[compName];
                                double mw = PC_mw(temperature, density, iMWMethod);
                                MWDic.Add(compName, mw);
                            }
                            else
                            {
                                string displayName = compName;
                                string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                                IAfamComponent component = null;
                                if (!string.IsNullOrEmpty(componentName))
                                    component = ComponentList.FindComponent(componentName);
                                else
                                    component = ComponentList.FindComponent(displayName);
                                if (component == null)
                                    continue;
                                double mw = component.GetPropertyByName("MolecularWeight").ValueSI;
                                MWDic.Add(compName, mw);
                            }
                        }
                    }
                }
                #endregion

                #region calc weight fraction
                // Mole fraction is weight fraction divided by molecular weight, normalized by the
                // sum. Example: w = {A: 0.25, B: 0.75} and MW = {A: 100, B: 300} give 0.0025 and
                // 0.0025, a sum of 0.005, and mole fractions 0.5 and 0.5.
                Dictionary<string, double> moleFractionDic = new Dictionary<string, double>();
                double sumMole = 0;

                // Every MWDic key must be present in WtFractionDic; otherwise the lookup throws
                // and null is returned.
                foreach (var mwPair in MWDic)
                {
                    double wtFraction = WtFractionDic[mwPair.Key];
                    double mw = mwPair.Value;
                    double moleFrac = wtFraction / mw;
                    sumMole += wtFraction / mw;
                    moleFractionDic.Add(mwPair.Key, moleFrac);
                }

                // The keys of moleFractionDic all came from WtFractionDic lookups, so this loop
                // normalizes every entry.
                foreach (string compName in TotalNamesList)
                {
                    if (!moleFractionDic.ContainsKey(compName))
                        continue;
                    moleFractionDic[compName] /= sumMole;
                }
                #endregion

                #region store data and recover flag
                // Only the mole fractions and boiling temperatures are stored; _wtFraction is left
                // as it was.
                _molFraction = moleFractionDic;
                _boilingPoint = BoilingTemperatureDic;

                ComponentList.RefsysFlag = oldFlag;
                #endregion

                return moleFractionDic;
            }
            catch (Exception)
            {
                ComponentList.RefsysFlag = oldFlag;
                return null;
            }
            #endregion
        }


        /// <summary>
        /// convert volume fraction to mole fraction in non-refsys
        /// </summary>
        /// <param name="BoilingTemperatureDic"></param>
        /// <param name="MWDic"></param>
        /// <param name="VolFractionDic"></param>
        /// <param name="DensityDic"></param>
        /// <returns></returns>
        public Dictionary<string, double> ConvertVolToMolDic(Dictionary<string, double> BoilingTemperatureDic,
                            ref Dictionary<string, double> MWDic,
                            Dictionary<string, double> VolFractionDic,
                            ref Dictionary<string, double> DensityDic)
        {
            #region set refsys flag
            // Saves the caller's flag so both the success path and the catch block restore it.
            var oldFlag = ComponentList.RefsysFlag;
            ComponentList.RefsysFlag = true;
            #endregion

            #region define propmethod
            // Same method selection as in the other conversions: 1 only for "RefSYS_Twu",
            // otherwise 0.
            IAfamProperty mwProp = _propTable.Find("MolecularWeight");
            int iMWMethod = 0;
            if (!String.IsNullOrEmpty(mwProp.EstimationMethod))
            {
                if (mwProp.EstimationMethod == "RefSYS_Default")
                    iMWMethod = 0;
                else if (mwProp.EstimationMethod == "RefSYS_Twu")
                    iMWMethod = 1;

            }
            #endregion

            #region execute
            try
            {
                // Volume-fraction keys drive the fill-in loops and the normalization.
                var TotalNamesList = VolFractionDic.Keys.ToList();
                #region density
                // Densities are used twice here: to estimate molecular weights for asterisk keys,
                // and to turn volumes into masses in the final step. A new dictionary is built
                // over the boiling-temperature keys, with the display-name fallback.
                if (DensityDic == null || DensityDic.Count == 0)
                {
                    DensityDic = new Dictionary<string, double>();
                    foreach (var item in BoilingTemperatureDic)
                    {
                        if (item.Key.EndsWith("*"))
                        {
                            double temperature = item.Value;
                            double density = PC_sg_lee_kesler(temperature);
                            DensityDic.Add(item.Key, density);
                        }
                        else
                        {
                            string displayName = item.Key;
                            string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                            IAfamComponent component = null;
                            if (!string.IsNullOrEmpty(componentName))
                                component = ComponentList.FindComponent(componentName);
                            else
                                component = ComponentList.FindComponent(displayName);
                            if (component == null)
                                continue;
                            double density = component.GetPropertyByName("StdLiquidDensity").ValueSI;
                            DensityDic.Add(item.Key, density);
                        }
                    }
                }
                else
                {
                    // Only FEMPTY entries are recomputed; each volume-fraction key must already be
                    // in DensityDic.
                    foreach (string compName in TotalNamesList)
                    {
                        if (DensityDic[compName] == FEMPTY)
                        {
                            if (compName.EndsWith("*"))
                            {
                                double temperature = BoilingTemperatureDic[compName];
                                double density = PC_sg_lee_kesler(temperature);
                                DensityDic[compName] = density;
                            }
                            else
                            {
                                string displayName = compName;
                                string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                                IAfamComponent component = null;
                                if (!string.IsNullOrEmpty(componentName))
                                    component = ComponentList.FindComponent(componentName);
                                else
                                    component = ComponentList.FindComponent(displayName);
                                if (component == null)
                                    continue;
                                double density = component.GetPropertyByName("StdLiquidDensity").ValueSI;
                                DensityDic[compName] = density;
                            }
                        }
                    }
                }
                #endregion

                #region calc MW
                // New molecular weights follow the keys of DensityDic, estimated for asterisk keys
                // and taken from component properties otherwise.
                if (MWDic == null || MWDic.Count == 0)
                {
                    MWDic = new Dictionary<string, double>();
                    foreach (var item in DensityDic)
                    {
                        if (item.Key.EndsWith("*"))
                        {
                            double temperature = BoilingTemperatureDic[item.Key];
                            double density = item.Value;
                            double mw = PC_mw(temperature, density, iMWMethod);
                            MWDic.Add(item.Key, mw);
                        }
                        else
                        {
                            string displayName = item.Key;
                            string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                            IAfamComponent component = null;
                            if (!string.IsNullOrEmpty(componentName))
                                component = ComponentList.FindComponent(componentName);
                            else
                                component = ComponentList.FindComponent(displayName);
                            if (component == null)
                                continue;
                            double mw = component.GetPropertyByName("MolecularWeight").ValueSI;
                            MWDic.Add(item.Key, mw);
                        }
                    }
                }
                else
                {
                    // Here every volume-fraction key must already be in MWDic; only FEMPTY entries
                    // are recomputed, unlike the add-if-missing handling in ConvertWtToMolDic.
                    foreach (string compName in TotalNamesList)
                    {
                        if (MWDic[compName] == FEMPTY)
                        {                            
                            if (compName.EndsWith("*"))
                            {
                                double temperature = BoilingTemperatureDic[compName];
                                double density = DensityDic[compName];
                                double mw = PC_mw(temperature, density, iMWMethod);
                                MWDic[compName] = mw;
                            }
                            else
                            {
                                string displayName = compName;
                                string componentName = ComponentList.GetComponentNameByDisplayName(displayName);
                                IAfamComponent component = null;
                                if (!string.IsNullOrEmpty(componentName))
                                    component = ComponentList.FindComponent(componentName);
                                else
                                    component = ComponentList.FindComponent(displayName);
                                if (component == null)
                                    continue;
                                double mw = component.GetPropertyByName("MolecularWeight").ValueSI;
                                MWDic[compName] = mw;
                            }
                        }
                       
                    }
                }
                #endregion

                #region calc weight fraction
                // Volume fraction times density gives a relative mass, and dividing by molecular
                // weight gives relative moles, which are then normalized. Example: v = {A: 0.5, B:
                // 0.5}, density = {A: 800, B: 600} and MW = {A: 100, B: 200} give 4 and 1.5, a sum
                // of 5.5, and mole fractions of about 0.727 and 0.273.
                Dictionary<string, double> weightFractionDic = new Dictionary<string, double>();
                double AllWeight = 0;

                // Each MWDic key needs both a volume fraction and a density; otherwise the lookup
                // throws and null is returned.
                foreach (var mwPair in MWDic)
                {
                    double volFraction = VolFractionDic[mwPair.Key];
                    double density = DensityDic[mwPair.Key];
                    double mw = mwPair.Value;
                    double wtMoleFrac = volFraction * density / mw;
                    AllWeight += volFraction * density / mw;

                    weightFractionDic.Add(mwPair.Key, wtMoleFrac);
                }

                // Divides each relative mole amount by the total so the returned fractions sum to
                // 1.
                foreach (string compName in TotalNamesList)
                {
                    if (!weightFractionDic.ContainsKey(compName))
                        continue;
                    weightFractionDic[compName] /= AllWeight;
                }
                #endregion

                #region store data and recover flag
                // The returned dictionary holds mole fractions and is stored as _molFraction; no
                // weight fractions are stored by this conversion.
                _molFraction = weightFractionDic;
                _boilingPoint = BoilingTemperatureDic;

                ComponentList.RefsysFlag = oldFlag;
                #endregion

                return weightFractionDic;
            }
            catch (Exception)
            {
                ComponentList.RefsysFlag = oldFlag;
                return null;
            }
            #endregion
        }


        /// <summary>
        /// overwrite pure refsys component in assay
        /// </summary>
        /// <param name="assay"></param>
        public void OverwritePureRefComps(IAfamAssay assay)
        {
            // Collects whole-crude mole compositions, keyed by the component name taken from each
            // MoleComposition parameter; it is assigned to the assay even when empty.
            Dictionary<string, double> pureRefsysComProps = new Dictionary<string, double>();

            IAfamCutDescription cut = null;
            IAfamPropertiesForCutsTable dataTable = null;
            // A GC feed reads the "InputGCByCSV" raw-data table; TBP feeds and any other overwrite
            // type read ComponentData.
            if (assay.OverWriteType == (int)FeedType.AssayTBPFeed)
                dataTable = assay.ComponentData;
            else if (assay.OverWriteType == (int)FeedType.GCFeed)
                dataTable = assay.namedRawDataCuts["InputGCByCSV"];
            else
                dataTable = assay.ComponentData;

            // The first cut accepted by IsWholeCrude is used. If there is none, the assay gets an
            // empty dictionary and no table cleaning is done.
            foreach (var cutItem in dataTable.Cuts.Cuts)
            {
                if (IsWholeCrude(cutItem))
                {
                    cut = cutItem;
                    break;
                }
            }
            if (cut == null)
            {
                assay.PureRefsysCompProps = pureRefsysComProps;
                return;
            }

            var moleProperties = dataTable.Properties.PropertyInstancesForProperty("MoleComposition");

            foreach (var property in moleProperties)
            {
                // Instances without a parameter carry no component name and are skipped.
                if (property.Parameter == null)
                    continue;
                string compName = property.Parameter.StringValue;
                bool inRefsysComp = false;
                // Component names are matched case-insensitively against the AfamName of each
                // component in the RefSYS fluid package; components outside it are ignored.
                foreach (IRefsysComponent item in assay.RefsysFluidPkg.Complist)
                {
                    if(item.AfamName.ToUpperInvariant() == compName.ToUpperInvariant())
                    {
                        inRefsysComp = true;
                        break;
                    }
                }

                if (!inRefsysComp)
                    continue;

                // A missing whole-crude cell is recorded as 0 so that the component is still
                // listed. Add throws if two instances carry the same name, and that exception is
                // not caught here.
                if (dataTable[cut, property] == null)
                {
                    pureRefsysComProps.Add(compName, 0);
                }
                else
                {
                    double value = dataTable[cut, property].ValueSI;
                    pureRefsysComProps.Add(compName, value);
                }
            }
            // The dictionary is stored on the assay before the table is cleaned, so the values are
            // kept after their cells are cleared.
            assay.PureRefsysCompProps = pureRefsysComProps;
            //clean the data in table
            CleanOverwriteAdditionalData(assay);
        }

        /// <summary>
        /// Compare instance value 
        /// </summary>
        /// <param name="inst1"></param>
        /// <param name="inst2"></param>
        /// <returns></returns>
        private bool CompareInstance(IAfamPropertyInstance inst1,IAfamPropertyInstance inst2)
        {
            // Instances of different properties never match. For the same property, only the first
            // instance's parameter type decides the test: double, boolean and integer parameters
            // compare ValueSI exactly, and strings compare StringValue. A missing or unset
            // parameter, or any other type, counts as a match.
            if (inst1.Property.Name != inst2.Property.Name)
                return false;
            else
            {
                if(inst1.Parameter != null && inst1.Parameter.VType != AfamValueType.AfamNotset)
                {
                    switch(inst1.Parameter.VType)
                    {
                        case AfamValueType.AfamDouble:
                        case AfamValueType.AfamBool:
                        case AfamValueType.AfamInteger:
                            return inst1.Parameter.ValueSI == inst2.Parameter.ValueSI;
                        case AfamValueType.AfamString:
                            return inst1.Parameter.StringValue == inst2.Parameter.StringValue;                  
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// clean the data in table
        /// </summary>
        /// <param name="assay"></param>
        private void CleanOverwriteAdditionalData( IAfamAssay assay)
        {
            // Picks the same table as OverwritePureRefComps for TBP and GC feeds. Any other
            // overwrite type, or a GC feed without an "InputGCByCSV" table, leaves dataTable null,
            // and nothing is cleaned.
            IAfamPropertiesForCutsTable dataTable = null;
            if (assay.OverWriteType == (int)FeedType.AssayTBPFeed)
            {
                dataTable = assay.ComponentData;
            }
            else if (assay.OverWriteType == (int)FeedType.GCFeed)
            {
                if (assay.namedRawDataCuts.ContainsKey("InputGCByCSV"))
                    dataTable = assay.namedRawDataCuts["InputGCByCSV"];
            }
            if (dataTable == null)
                return;
            IAfamCutDescription wholeCrudeCut = null;
            // The whole-crude cut is found here by exact equality of its bounds with FBP and IBP,
            // not through IsWholeCrude.
            foreach (var cut in dataTable.Cuts.Cuts)
            {
                if (cut.UpperTemperature.ValueSI == FBP && cut.LowerTemperature.ValueSI == IBP)
                {
                    wholeCrudeCut = cut;
                    break;
                }
            }

            if (wholeCrudeCut == null)
                return;

            // Only instances with a set value in the whole-crude cut and a string parameter naming
            // the component are considered.
            foreach (var property in dataTable.Properties.PropertyInstances)
            {
                if (dataTable[wholeCrudeCut, property] == null || 
                    dataTable[wholeCrudeCut, property].VType == AfamValueType.AfamNotset)
                    continue;

                if (property.Parameter == null)
                    continue;
                if (property.Parameter.VType != AfamValueType.AfamString)
                    continue;
                // Collects the same component's other properties that hold a value in the
                // whole-crude cut.
                var instances = GetComponentPropertyInstWithValues(property.Parameter.StringValue,
                        property.Property.Name, wholeCrudeCut, dataTable);

                // When the component has no other property values, the row is kept, so a
                // MoleComposition value on its own is not cleared.
                if (instances.Count == 0)
                    continue;
                // For a MoleComposition row, its own whole-crude cell and the whole-crude cells of
                // the same component's other properties are set to null.
                if (String.Equals(property.Property.Name, "MoleComposition"))
                {
                    dataTable[wholeCrudeCut, property] = null;
                    //when delete molecomposition row clean the property data
                    foreach (var item in instances)
                    {
                        if (String.Equals(item.Property.Name, "MoleComposition"))
                            continue;
                        dataTable[wholeCrudeCut, item] = null;
                    }
                }
                else if (String.Equals(property.Property.Name, "MoleComposition"))
                {
                    foreach (var item in instances)
                    {
                        dataTable[wholeCrudeCut, item] = null;
                    }
                }

            }

        }

        /// <summary>
        /// get Component table
        /// </summary>
        /// <param name="componentName"></param>
        /// <param name="existPropertyName"></param>
        /// <param name="cut"></param>
        /// <param name="dataTable"></param>
        /// <returns></returns>
        private List<IAfamPropertyInstance> GetComponentPropertyInstWithValues(string componentName, string existPropertyName,
            IAfamCutDescription cut, IAfamPropertiesForCutsTable dataTable)
        {
            // Returns the table's property instances that meet three conditions: a string
            // parameter equal to componentName (case-sensitive ordinal comparison), a property
            // name that differs from existPropertyName, and a cell in the given cut that exists
            // and is set. The list is empty when nothing matches.
            List<IAfamPropertyInstance> instances = new List<IAfamPropertyInstance>();
            foreach (var item in dataTable.Properties.PropertyInstances)
            {
                if (String.Equals(existPropertyName, item.Property.Name))
                    continue;
                if (item.Parameter == null)
                    continue;
                if (item.Parameter.VType != AfamValueType.AfamString)
                    continue;

                if (!String.Equals(componentName, item.Parameter.StringValue))
                    continue;

                if (dataTable[cut, item] == null || 
                    dataTable[cut, item].VType == AfamValueType.AfamNotset)
                    continue;
                instances.Add(item);
            }
            return instances;
        }

        /// <summary>
        /// calc CutYieldByVol
        /// </summary>
        /// <param name="assay"></param>
        private void CalcCutYieldByVol(IAfamAssay assay)
        {
            // Adds a new CutYieldByVol column to the micro cuts. CutYieldByMol, StdLiquidDensity
            // and MolecularWeight must each have at least one instance, since First throws
            // otherwise, and the first of each is used.
            var CutYieldByVolInstance = assay.MicroCuts.Properties.CreatePropertyInstance("CutYieldByVol");
            var CutYieldByMolInstance = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByMol").First();
            var StdLiquidDensityInstance = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            var MolecularWeightInstance = assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight").First();

            // Column indexes let the loops below address cells by cut position.
            int CutYieldByVolIndex = assay.MicroCuts.Properties.IndexOf(CutYieldByVolInstance);
            int CutYieldByMolIndex = assay.MicroCuts.Properties.IndexOf(CutYieldByMolInstance);
            int StdLiquidDensityIndex = assay.MicroCuts.Properties.IndexOf(StdLiquidDensityInstance);
            int MolecularWeightIndex = assay.MicroCuts.Properties.IndexOf(MolecularWeightInstance);

            double AllVolWT = 0;
            for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
            {
                // A molar yield that is not a double counts as 0, which gives that cut a volume of
                // 0.
                double cutYieldByMol = 0;
                if (assay.MicroCuts[i, CutYieldByMolIndex].VType == AfamValueType.AfamDouble)
                    cutYieldByMol = assay.MicroCuts[i, CutYieldByMolIndex].ValueSI;
                double density = assay.MicroCuts[i, StdLiquidDensityIndex].ValueSI;
                double mw = assay.MicroCuts[i, MolecularWeightIndex].ValueSI;

                // Each cut's unnormalized volume is moles times molecular weight over density,
                // written into the new column.
                var instant = assay.MicroCuts.CreateAt(i,CutYieldByVolIndex);
                instant.SetValueSI(cutYieldByMol * mw / density, false);
                AllVolWT += cutYieldByMol * mw / density;
            }
            // Pure RefSYS components, found by their key name, add their volume to the total but
            // get no column entry. Example: a cut with 0.6 mol, MW 200 and density 800 gives 0.15.
            // A pure component with 0.4 mol, MW 50 and density 500 adds 0.04. The cut's volume
            // yield is then 0.15 / 0.19, about 0.79.
            foreach(var compName in assay.PureRefsysCompProps.Keys)
            {
                IAfamComponent component = ComponentList.FindComponent(compName);
                double mw = component.GetPropertyByName("MolecularWeight").ValueSI;
                double density = component.GetPropertyByName("StdLiquidDensity").ValueSI;
                double compMole = assay.PureRefsysCompProps[compName];
                AllVolWT += compMole * mw / density;
            }

            // The second pass divides each stored volume by the total, which includes the pure
            // components, so the micro-cut yields fall short of 1 by the pure components' share.
            for (int i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
            {
                double value = assay.MicroCuts[i, CutYieldByVolIndex].ValueSI;
                assay.MicroCuts[i, CutYieldByVolIndex].SetValueSI(value / AllVolWT, false);
            }
        }

        /// <summary>
        /// check MolecomComposition emoty
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="propName"></param>
        /// <param name="comp"></param>
        /// <returns></returns>
        private bool CheckCompositionEmpty( IAfamAssay assay,string propName,string comp)
        {
            // Uses the first instance of propName whose parameter is set and names comp; if there
            // is no such instance, the composition counts as empty.
            IAfamPropertyInstance property = null;
            //try find the MoleComposition property with comp instance
            foreach (var instance in assay.MicroCuts.Properties.PropertyInstancesForProperty(propName))
            {
                if (instance.Parameter != null &&
                    instance.Parameter.VType != AfamValueType.AfamNotset &&
                    instance.Parameter.StringValue == comp)
                {
                    property = instance;
                    break;
                }
            }

            if (property == null)
                return true;

            //check if empty             
            foreach (var cutItem in assay.MicroCuts.Cuts.Cuts)
            {
                // Any cut with a set value other than FEMPTY makes the composition non-empty;
                // missing, unset and FEMPTY cells all count as empty.
                if (assay.MicroCuts[cutItem, property] != null)
                    if (assay.MicroCuts[cutItem, property].VType != AfamValueType.AfamNotset)
                        if (assay.MicroCuts[cutItem, property].ValueSI != FEMPTY)
                            return false;
            }
            return true;

        }

        /// <summary>
        /// return last cut
        /// </summary>
        /// <param name="assay"></param>
        /// <returns></returns>
        private IAfamCutDescription LastCut( IAfamAssay assay)
        {
            // Returns null when the RefSYS property table has no cuts.
            IAfamCutDescription LastCut = null;
            foreach(var cut in assay.RefSYSPropertyTable.Cuts.Cuts)
            {
                if (LastCut == null)
                    LastCut = cut;
                else
                {
                    // A cut replaces the current pick when its upper temperature is at or above
                    // the pick's lower temperature. Example: cuts 300–350 then 350–400; since 400
                    // >= 300, the second is kept. For cuts listed in ascending order, the one met
                    // last is returned.
                    if (cut.UpperTemperature.ValueSI >= LastCut.LowerTemperature.ValueSI)
                        LastCut = cut;
                }
            }
            return LastCut;
        }

    }
    //end of group
    ///@}
}
