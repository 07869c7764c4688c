/*
 * Characterizes a petroleum assay by filling its micro-cut table and copying results into the
 * characterized tables. CharacterizeAssay runs the full path: pure-component setup, input
 * validation, cleanup, IBP/FBP, property population and estimation, optional molecular
 * computation, bulk shift, consistency, and recuts of the property, distillation and component
 * tables. CharacterizeAssayOverWrite instead takes ready-made raw or CSV tables, derives missing
 * centroid temperature, molecular weight and weight yields, and copies them into MicroCuts and the
 * characterized tables. The methods share instance state such as petroleumComps, ViscosityHandler,
 * IsMolBased, _pureIndex and the myABML engine. FEMPTY marks an empty value throughout.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;



using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Derives CutYieldByWt from CutYieldByMol in the given table, but only when mole yields
        /// exist and weight yields do not. Missing centroid temperature, standard liquid density
        /// and molecular weight are first built as temporary instances, used for the conversion,
        /// then removed again. The new CutYieldByWt instance is kept, so the table ends with its
        /// original properties plus the weight yield.
        /// </summary>
        void SetInputWtYield(IAfamPropertiesForCutsTable table)
        {
            // A table with no cuts is left unchanged.
            if (table.Cuts.Length > 0)
            {
                //1.see if cut yield by mol exists
                double[] vals_mol = GetAfamProps(table, "CutYieldByMol");
                // Without mole yields there is nothing to convert from.
                if (vals_mol == null) return;

                //2. yield by weight exists
                double[] vals_wt = GetAfamProps(table, "CutYieldByWt");
                // Existing weight yields are user data and are never overwritten here.
                if (vals_wt != null) return;

                //3. check all needed props exist, if not create and remove later
                bool removeCentroid = false;
                // Each flag pairs with its instance so that only instances created in this call
                // are removed at the end.
                IAfamPropertyInstance centroid_prop_instance = null;
                bool removeStdDens = false;
                IAfamPropertyInstance density_prop_instance = null;
                bool removeMW = false;
                IAfamPropertyInstance MW_prop_instance = null;

                // A missing centroid is taken as the midpoint of each cut's bounds, for example
                // lower 100 and upper 150 give 125.
                double[] centroid = GetAfamProps(table, "CentroidBoilTemp");
                if (centroid == null)
                {
                    //do not delete cuts
                    centroid_prop_instance = table.Properties.CreatePropertyInstance("CentroidBoilTemp");
                    removeCentroid = true;
                    foreach (IAfamCutDescription cutDesc in table.Cuts.Cuts)
                    {
                        double temp = (cutDesc.UpperTemperature.ValueSI + cutDesc.LowerTemperature.ValueSI) / 2.0;
                        IAfamPropertyValue pValue = table.Create(centroid_prop_instance);
                        table[cutDesc, centroid_prop_instance] = pValue;
                        pValue.ValueSI = temp;

                    }
                }
                //population StdLiquidDensity
                double[] density = GetAfamProps(table, "StdLiquidDensity");
                if (density == null)
                {
                    density_prop_instance = table.Properties.CreatePropertyInstance("StdLiquidDensity");
                    removeStdDens = true;

                    foreach (IAfamCutDescription cutDesc in table.Cuts.Cuts)
                    {
                        double temp = (cutDesc.UpperTemperature.ValueSI + cutDesc.LowerTemperature.ValueSI) / 2.0;
                        // The 273.15 offset turns the Celsius midpoint into kelvin for the
                        // correlation, for example a midpoint of 125 is passed as 398.15.
                        double dens = PC_sg_lee_kesler(temp + 273.15);
                        IAfamPropertyValue pValue = table.Create(density_prop_instance);
                        table[cutDesc, density_prop_instance] = pValue;
                        pValue.ValueSI = dens;
                    }
                }
                //propulation MW
                double[] mw = GetAfamProps(table, "MolecularWeight");
                if (mw == null)
                {
                    //mw
                    MW_prop_instance = table.Properties.CreatePropertyInstance("MolecularWeight");
                    // The key picks the molecular-weight correlation variant: 1 only for
                    // RefSYS_Twu, and 0 for RefSYS_Default, an empty method or any other method
                    // name.
                    int key = 0;
                    if (!string.IsNullOrEmpty(MW_prop_instance.Property.EstimationMethod))
                    {
                        if (MW_prop_instance.Property.EstimationMethod == "RefSYS_Default")
                            key = 0;
                        else if (MW_prop_instance.Property.EstimationMethod == "RefSYS_Twu")
                            key = 1;

                    }
                    removeMW = true;
                    foreach (IAfamCutDescription cutDesc in table.Cuts.Cuts)
                    {
                        double temp = (cutDesc.UpperTemperature.ValueSI + cutDesc.LowerTemperature.ValueSI) / 2.0;
                        IAfamPropertyInstance densityInstance = table.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
                        // A cut with no density value gets no molecular weight, and so later gets
                        // no weight yield either.
                        if (table[cutDesc, densityInstance] == null) continue;
                        double dens = table[cutDesc, densityInstance].ValueSI;
                        double mws = PC_mw(temp + 273.15, dens, key);
                        IAfamPropertyValue pValue = table.Create(MW_prop_instance);
                        table[cutDesc, MW_prop_instance] = pValue;
                        pValue.ValueSI = mws;
                    }
                }
                // This always holds here, because a non-null weight yield already returned above.
                if (vals_wt == null)
                {
                    // When a property has several instances, only the first one is used.
                    IAfamPropertyInstance yield_instance = table.Properties.PropertyInstancesForProperty("CutYieldByMol").First();
                    IAfamPropertyInstance MW_instance = table.Properties.PropertyInstancesForProperty("MolecularWeight").First();


                    IAfamPropertyInstance wtInstance = table.Properties.CreatePropertyInstance("CutYieldByWt");
                    double total = 0;
                    foreach (IAfamCutDescription cutDesc in table.Cuts.Cuts)
                    {
                        //check any nulls even after calculation
                        if(table[cutDesc, yield_instance]==null || table[cutDesc,MW_instance] == null)
                        {
                            continue;
                        }
                        double yield = table[cutDesc, yield_instance].ValueSI;
                        double MW = table[cutDesc, MW_instance].ValueSI;
                        // Weight share is mole yield times molecular weight. For example, mole
                        // yields 60 and 40 with MW 100 and 200 give 6000 and 8000, a total of
                        // 14000.
                        double weight = yield * MW;
                        total += weight;
                        IAfamPropertyValue pValue = table.Create(wtInstance);
                        pValue.ValueSI = weight;
                        table[cutDesc, wtInstance] = pValue;
                    }
                    foreach (IAfamCutDescription cutDesc in table.Cuts.Cuts)
                    {
                        //check any nulls even after calculation- some data is missed in cuts.
                        if (table[cutDesc, wtInstance] == null) continue;
                        // Rescales so the stored weight yields sum to 100; the example above
                        // becomes about 42.86 and 57.14. Cuts skipped in the first loop have no
                        // value and are skipped here too.
                        table[cutDesc, wtInstance].ValueSI *= 100.0 / total;
                    }
                }

                // Removal happens only after the weight yield is computed, since that step reads
                // the temporary molecular-weight values.
                if (removeCentroid)
                    table.Properties.RemovePropertyInstance(centroid_prop_instance);
                if (removeStdDens)
                    table.Properties.RemovePropertyInstance(density_prop_instance);
                if (removeMW)
                    table.Properties.RemovePropertyInstance(MW_prop_instance);
            }


        }

        /// <summary>
        /// Runs error-level validation without leaving a side effect on the dirty flag: if the
        /// assay was clean beforehand, it is set clean again afterwards. Molecular mode is used
        /// only when the assay asks for it and GetMolecularBased returns an object.
        /// </summary>
        public bool IsInputDataValid(IAfamAssay assay)
        {
            bool bIsInputValid = true;
            bool molBased = false;
            molBased = assay.MolecularCharacterization;
            if (molBased && GetMolecularBased() == null) molBased = false;

            bool bIsDirty = assay.IsDirty;

            bIsInputValid = AfamValidationAssayInput.ValidateAssayInputErrorLevel(assay, molBased, this);
            if (!bIsDirty)
                assay.SetClean();
            if (!bIsInputValid)
            {
                return false;
            }
            return bIsInputValid;

        }

        /// <summary>
        /// Fills the assay from a prepared source table instead of computing it from scratch.
        /// OverWriteType 1 uses the merged raw data and component data, and type 2 uses the CSV
        /// tables. The source values are copied cut by cut into MicroCuts and by position into
        /// Characterization, CharacterizedComponents and CharacterizedDistillation. The return
        /// value is always true.
        /// </summary>
        public bool CharacterizeAssayOverWrite(IAfamAssay assay)
        {
            bool bCharacterization = true;
            int curveLength = assay.MicroCuts.Cuts.Cuts.Count();

            //create a merged generic data
            IAfamPropertiesForCutsTable tableGeneric = null;
            // The "Input" editor table is handled separately below, where it gets weight yields
            // derived from mole yields.
            IAfamPropertiesForCutsTable tableEditor = assay.namedRawDataCuts["Input"];

            IAfamPropertiesForCutsTable componentData = null;
            if (assay.OverWriteType == 1)
            {
                tableGeneric = assay.MergedRawData;
                componentData = assay.ComponentData;
            }
            else if (assay.OverWriteType == 2)
            {
                tableGeneric = assay.namedRawDataCuts["InputByCSV"];
                componentData = assay.namedRawDataCuts["InputGCByCSV"];
            }
            // Any other OverWriteType, or a missing CSV table, falls back to the merged raw data
            // and the assay's own component data.
            if (tableGeneric == null)
                tableGeneric = assay.MergedRawData;
            if (componentData == null)
                componentData = assay.ComponentData;

            //centroidTemp IsExists?
            if (tableGeneric.Cuts.Length > 0)
            {
                double[] centroid = GetAfamProps(tableGeneric, "CentroidBoilTemp");
                if (centroid == null)
                {
                    //do not delete cuts
                    IAfamPropertyInstance centroid_prop_instance = tableGeneric.Properties.CreatePropertyInstance("CentroidBoilTemp");
                    // A matching instance is also created on MicroCuts, so both tables carry the
                    // property.
                    assay.MicroCuts.Properties.CreatePropertyInstance("CentroidBoilTemp");
                    foreach (IAfamCutDescription cutDesc in tableGeneric.Cuts.Cuts)
                    {
                        double temp = (cutDesc.UpperTemperature.ValueSI + cutDesc.LowerTemperature.ValueSI) / 2.0;
                        IAfamPropertyValue pValue = tableGeneric.Create(centroid_prop_instance);
                        tableGeneric[cutDesc, centroid_prop_instance] = pValue;
                        pValue.ValueSI = temp;

                    }

                }

            }

            //mw
            if (tableGeneric.Cuts.Length > 0)
            {
                double[] mw = GetAfamProps(tableGeneric, "MolecularWeight");
                double[] dns = GetAfamProps(tableGeneric, "StdLiquidDensity");
                if (mw == null)
                {
                    // Unlike SetInputWtYield, no density is synthesized here, so cuts without a
                    // standard liquid density get no molecular weight. The instance also stays in
                    // the table afterwards.
                    IAfamPropertyInstance MW_prop_instance = tableGeneric.Properties.CreatePropertyInstance("MolecularWeight");
                    assay.MicroCuts.Properties.CreatePropertyInstance("MolecularWeight");
                    int key = 0;
                    if (!string.IsNullOrEmpty(MW_prop_instance.Property.EstimationMethod))
                    {
                        if (MW_prop_instance.Property.EstimationMethod == "RefSYS_Default")
                            key = 0;
                        else if (MW_prop_instance.Property.EstimationMethod == "RefSYS_Twu")
                            key = 1;

                    }

                    foreach (IAfamCutDescription cutDesc in tableGeneric.Cuts.Cuts)
                    {
                        double temp = (cutDesc.UpperTemperature.ValueSI + cutDesc.LowerTemperature.ValueSI) / 2.0;
                        IAfamPropertyInstance densityInstance = tableGeneric.Properties.PropertyInstancesForProperty("StdLiquidDensity").FirstOrDefault();
                        // FirstOrDefault plus this check covers a table that has no density
                        // instance at all.
                        if (densityInstance == null || tableGeneric[cutDesc, densityInstance] == null) continue;
                        double dens = tableGeneric[cutDesc, densityInstance].ValueSI;
                        double mws = PC_mw(temp + 273.15, dens, key);
                        IAfamPropertyValue pValue = tableGeneric.Create(MW_prop_instance);
                        tableGeneric[cutDesc, MW_prop_instance] = pValue;
                        pValue.ValueSI = mws;

                    }

                }
            }


            if (tableEditor != null)
                SetInputWtYield(tableEditor);

            if (tableGeneric.Properties.PropertyInstances.Count() > 0)
            {
                foreach (IAfamPropertyInstance prop in tableGeneric.Properties.PropertyInstances)
                {
                    // Counts the cuts whose copied value stays FEMPTY. When that count equals the
                    // MicroCuts cut count, the property instance is dropped from MicroCuts as
                    // wholly empty. Cuts with a null value are skipped and are not counted.
                    int numberMissing = 0;
                    foreach (IAfamCutDescription cut in tableGeneric.Cuts.Cuts)
                    {
                        if (prop == null || cut == null) continue;
                        if (tableGeneric[cut, prop] == null)
                            continue;
                        double propValue = FEMPTY;
                        if (tableGeneric[cut, prop].VType == AfamValueType.kValueType_Scalar)
                        {
                            propValue = tableGeneric[cut, prop].ValueSI;
                            // Kinematic viscosity is transformed by PC_ViscosityIndex3 before it
                            // is stored in MicroCuts, so MicroCuts holds the transformed value.
                            if (prop.Property.Name.Contains("KinematicViscosity"))
                                propValue = PC_ViscosityIndex3(propValue);
                        }

                        string mol = string.Empty;
                        if (tableGeneric[cut, prop].VType == AfamValueType.kValueType_String)
                            mol = tableGeneric[cut, prop].StringValue;

                        // MicroCuts is indexed with the cut and instance objects taken from
                        // tableGeneric, so it is addressed by the same cut descriptions and
                        // property instances.
                        if (assay.MicroCuts[cut, prop] == null)
                        {
                            IAfamPropertyValue pValueGc = assay.MicroCuts.CreateAt(cut, prop);
                            if (tableGeneric[cut, prop].VType == AfamValueType.kValueType_Scalar)
                                pValueGc.ValueSI = propValue;
                            if (tableGeneric[cut, prop].VType == AfamValueType.kValueType_String)
                                pValueGc.StringValue = mol;
                        }
                        else
                        {
                            if (tableGeneric[cut, prop].VType == AfamValueType.kValueType_Scalar)
                                assay.MicroCuts[cut, prop].ValueSI = propValue;
                            if (tableGeneric[cut, prop].VType == AfamValueType.kValueType_String)
                                assay.MicroCuts[cut, prop].StringValue = mol;
                        }

                        // A string-typed value leaves propValue at FEMPTY, so it counts as missing
                        // even though its text was copied.
                        if (propValue == FEMPTY)
                            numberMissing++;
                    }
                    if (numberMissing == assay.MicroCuts.Cuts.Cuts.Count())
                    {
                        assay.MicroCuts.Properties.RemovePropertyInstance(prop);
                    }
                }

            }

            // If the MCassay has bulk properties, need to fill them in here instead to let the parent class functions do the shifts
            // Can do this only if all of cut values are complete...
            foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
            {
                // Only the first cut whose lower bound equals IBP is handled. If its density or
                // molecular weight is null, undefined or FEMPTY, it gets fixed minimum values so
                // that later bulk shifts have a starting point.
                if (cut.LowerTemperature.ValueSI == IBP)
                {
                    IAfamPropertyInstance densInst = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
                    if (assay.MicroCuts[cut, densInst] == null || assay.MicroCuts[cut, densInst].VType == AfamValueType.kValueType_Undefined
                        || assay.MicroCuts[cut, densInst].ValueSI == PropCalculatorWrapper.FEMPTY)
                    {
                        IAfamPropertyValue pval1 = assay.MicroCuts.Create(densInst);
                        pval1.ValueSI = 623.44201660156250; //not this IBP value. There must be a minimum value for mw, dens
                        assay.MicroCuts[cut, densInst] = pval1;
                    }

                    IAfamPropertyInstance mwInst = assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight").First();

                    if (assay.MicroCuts[cut, mwInst] == null || assay.MicroCuts[cut, mwInst].VType == AfamValueType.kValueType_Undefined
                        || assay.MicroCuts[cut, mwInst].ValueSI == PropCalculatorWrapper.FEMPTY)
                    {
                        IAfamPropertyValue pval = assay.MicroCuts.Create(mwInst);
                        pval.ValueSI = 72.151000976562500;//not this IBP value. There must be a minimum value for mw, dens
                        assay.MicroCuts[cut, mwInst] = pval;
                    }
                    break;
                }
            }

            // IBP and FBP are recomputed only after MicroCuts holds the copied values and the
            // IBP-cut defaults.
            CalculateIBPFBP(assay);

            // In CSV mode, the assay also receives the whole source table through its own
            // overwrite routine.
            if (assay.OverWriteType == 2)
                assay.CharacterizationOverWrite(tableGeneric);

            if (tableGeneric.Properties.PropertyInstances.Count() > 0)
            {
                //Copy the data to the table
                for (int cutId = 0; cutId < tableGeneric.Cuts.Cuts.Count(); cutId++)
                {
                    for (int j = 0; j < tableGeneric.Properties.PropertyInstances.Count(); j++)
                    {
                        double val = FEMPTY;
                        if (tableGeneric[cutId, j] != null)
                            if (tableGeneric[cutId, j].VType == AfamValueType.kValueType_Scalar)
                                val = tableGeneric[cutId, j].ValueSI;

                        if (assay.Characterization[cutId, j] == null)
                        {
                            IAfamPropertyValue pValue = assay.Characterization.CreateAt(cutId, j);
                            pValue.SetValueSI(val, false);
                        }
                        else
                            assay.Characterization[cutId, j].SetValueSI(val, false);
                    }
                }
            }

            // When MicroCuts has no weight yield but has a volume yield, weight yield is built as
            // volume times density per cut. It is normalized to a fraction that sums to 1, not to
            // 100. For example, volumes 0.5 and 0.5 with densities 700 and 900 give 350 and 450, a
            // total of 800, and the results 0.4375 and 0.5625.
            if (assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt").Count() < 1)
            {
                if (assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol").Count() > 0)
                {
                    //compute weight from volume
                    IAfamPropertyInstance volInstance = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol").First();
                    IAfamPropertyInstance densInstance = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
                    IAfamPropertyInstance wtInstance = assay.MicroCuts.Properties.CreatePropertyInstance("CutYieldByWt");
                    double total = 0;
                    foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
                    {
                        IAfamPropertyValue pValue = assay.MicroCuts.Create(wtInstance);
                        // This needs a volume value and a density value for every micro cut.
                        pValue.ValueSI = assay.MicroCuts[cut, volInstance].ValueSI * assay.MicroCuts[cut, densInstance].ValueSI;
                        total += pValue.ValueSI;
                        assay.MicroCuts[cut, wtInstance] = pValue;
                    }

                    //normalize
                    foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
                    {
                        assay.MicroCuts[cut, wtInstance].ValueSI /= total;
                    }
                }
            }

            // The recut runs only when the RefSYS property table already defines cuts.
            if (assay.RefSYSPropertyTable.Cuts.Cuts.Count() > 0)
                RecutOverWrite(assay, tableGeneric);

            OverwritePureRefComps(assay);

            if (assay.OverWriteType == 2)
            {
                // The CSV component table replaces the assay's component input only if the
                // existing data has no property instances or no cuts, or if its first instance
                // description contains "mol".
                if (assay.ComponentData.Properties.PropertyInstances.Count() == 0
                    || assay.ComponentData.Properties.PropertyInstances.First().Description.ToLowerInvariant().Contains("mol")
                    || assay.ComponentData.Cuts.Cuts.Count() == 0)
                    assay.OverWriteComponentInput(componentData);
            }

            //Copy the data to the table
            if (componentData.Properties.PropertyInstances.Count() > 0)
            {
                // Component values are copied by position into CharacterizedComponents, with null
                // or non-scalar values written as FEMPTY.
                for (int cutId = 0; cutId < componentData.Cuts.Cuts.Count(); cutId++)
                {
                    for (int j = 0; j < componentData.Properties.PropertyInstances.Count(); j++)
                    {
                        double val = FEMPTY;
                        if (componentData[cutId, j] != null)
                            if (componentData[cutId, j].VType == AfamValueType.kValueType_Scalar)
                                val = componentData[cutId, j].ValueSI;

                        if (assay.CharacterizedComponents[cutId, j] == null)
                        {
                            IAfamPropertyValue pValue = assay.CharacterizedComponents.CreateAt(cutId, j);
                            pValue.SetValueSI(val, false);
                        }
                        else
                            assay.CharacterizedComponents[cutId, j].SetValueSI(val, false);
                    }
                }
            }

            //Copy the data to the table
            if (assay.DistillationData.Properties.PropertyInstances.Count() > 0)
            {
                // Distillation values are copied by position into CharacterizedDistillation in the
                // same way.
                for (int cutId = 0; cutId < assay.DistillationData.Cuts.Cuts.Count(); cutId++)
                {
                    for (int j = 0; j < assay.DistillationData.Properties.PropertyInstances.Count(); j++)
                    {
                        double val = FEMPTY;
                        if (assay.DistillationData[cutId, j] != null)
                            if (assay.DistillationData[cutId, j].VType == AfamValueType.kValueType_Scalar)
                                val = assay.DistillationData[cutId, j].ValueSI;

                        if (assay.CharacterizedDistillation[cutId, j] == null)
                        {
                            IAfamPropertyValue charValue = assay.CharacterizedDistillation.CreateAt(cutId, j);
                            charValue.SetValueSI(val, false);
                        }
                        else
                            assay.CharacterizedDistillation[cutId, j].SetValueSI(val, false);
                    }
                }
            }
            return bCharacterization;
        }

        /// <summary>
        /// Identifies the segment profile only in molecular mode, meaning the assay flag is set and
        /// GetMolecularBased returns an object. Otherwise it does nothing and returns true.
        /// </summary>
        public bool IDMCSegmentProfile(IAfamAssay assay, Dictionary<string, string> advClassesFoundList)
        {
            bool bIsMolChar = false;
            bIsMolChar = assay.MolecularCharacterization;
            if (bIsMolChar && GetMolecularBased() == null) bIsMolChar = false;

            bool bIsSuceess = true;
            if (bIsMolChar)
            {
                bIsSuceess = IdentMCSegmentProfile(assay, advClassesFoundList);
            }

            return bIsSuceess;

        }

        /// <summary>
        /// Regenerates the segment profile from the user-selected classes under the same
        /// molecular-mode rule; in non-molecular mode it returns true without work.
        /// </summary>
        public bool RefreshMCSegmentProfile(IAfamAssay assay, Dictionary<string, string> advClassesUserSelectedList)
        {
            bool bIsMolChar = false;
            bIsMolChar = assay.MolecularCharacterization;
            if (bIsMolChar && GetMolecularBased()==null) bIsMolChar  = false;

            bool bIsSuceess = true;
            if (bIsMolChar)
            {
                bIsSuceess = GenerateMCSegmentProfile(assay, advClassesUserSelectedList);
            }

            return bIsSuceess;
        }

        /// <summary>
        /// Sets the default list of pure component names that will be checked via the back-end property packages.
        /// </summary>
        /// <param name="assay"></param>
        public void SetPetroleumComps(IAfamAssay assay)
        {
            // With a fluid package that has components, the list starts from seven light names.
            // Each non-hypothetical package component is then added once, and when pure-component
            // consistency is off, a component is added only if it is known and boils below the
            // assay's heaviest pure temperature.
            if (assay.RefsysFluidPkg != null && assay.RefsysFluidPkg.Complist.Count > 0)
            {
                petroleumComps = new List<string>()
                {
                    "METHANE",
                    "ETHANE",
                    "PROPANE",
                    "ISOBUTANE",
                    "N-BUTANE",
                    "2,2-DIMETHYL-PROPANE",
                    "ISOPENTANE"
                };
                if (assay.RefsysFluidPkg.Complist != null)
                {
                    double heaviestPureTempC = assay.HeaviestPureTemperature;
                    foreach (IRefsysComponent p in assay.RefsysFluidPkg.Complist)
                    {
                        if (p.IsHypo)
                        {
                            continue;
                        }

                        // Reject any components that have higher boiling points than cutpoints.
                        if (!assay.AdvSetting.IsPureCompConsistency)
                        {
                            IAfamComponent afamComp = ComponentList.FindComponent(p.AfamName);
                            // A component missing from ComponentList is skipped too, as is one
                            // boiling exactly at the heaviest pure temperature.
                            if (afamComp == null || (double)afamComp.BoilingPoint.ValueSI >= heaviestPureTempC)
                            {
                                continue;
                            }
                        }
                        // Prevents duplicates with the seven seeded names.
                        if (!petroleumComps.Contains(p.AfamName))
                            petroleumComps.Add(p.AfamName);
                    }

                }
                // This is always true here, because the list is seeded with seven names. The
                // default list below is used only when there is no fluid package or its component
                // list is empty.
                if (petroleumComps.Count > 0)
                    return;
            }

            // This fallback list is used when no package components are available.
            petroleumComps = new List<String>()
                {
                    "HYDROGEN",
                    "NITROGEN",
                    "CARBON-MONOXIDE",
                    "OXYGEN",
                    "METHANE",
                    "ETHYLENE",
                    "ETHANE",
                    "CAROBON-DIOXIDE",
                    "HYDROGEN-SULFIDE",
                    "PROPYLENE",
                    "PROPANE",
                    "ISOBUTANE",
                    "ISOBUTYLENE",
                    "1-BUTENE",
                    "1,3-BUTADIENE",
                    "N-BUTANE",
                    "TRANS-2-BUTENE",
                    "ISOPENTANE",
                    "1-PENTENE",
                    "2-METHYL-1-BUTENE",
                    "N-PENTANE",
                    "3-METHYL-1-BUTENE",
                    "2-METHYL-2-BUTENE",
                    "2-METHYL-1,3-BUTADIENE",
                    "TRANS-2-PENTENE",
                    "CIS-2-PENTENE",
                    "CYCLOPENTANE",
                    "CYCLOPENTENE",
                    "2,2-DIMETHYL-PROPANE",
                    "3,3-DIMETHYL-1-BUTENE",
                    "WATER"
                };
        }

        /// <summary>
        /// Runs the full characterization. It resets per-run state, validates input, clears and
        /// repopulates MicroCuts, runs the molecular computation when enabled, shifts bulk
        /// properties, enforces consistency, and recuts the characterized property, distillation
        /// and component tables. The result is false only when validation fails, or when IBP/FBP
        /// fails for a non-molecular, non-single-stream assay. Otherwise it is true, regardless of
        /// the other step results.
        /// </summary>
        public Boolean CharacterizeAssay(IAfamAssay assay)
        {
            Boolean bIsSuccess = false;
            Boolean bIsSuccess1 = false;
            Boolean bIsSuccess2 = false;
            Boolean bIsSuccess3 = false;
            _pureIndex = -1;

            #region "--Determine if Molecular Characterization"
            //Set of pure components for computing Property Recovery error
            SetPetroleumComps(assay);
            // ViscosityHandler is reset so that the previous run's choice does not carry over;
            // CleanupAssay resets it again.
            ViscosityHandler = -1;

            Boolean bIsMolChar = false;
            bIsMolChar = assay.MolecularCharacterization;
            if (bIsMolChar && GetMolecularBased() == null) bIsMolChar = false;
            // IsMolBased records the effective mode for the other methods called below.
            IsMolBased = bIsMolChar;
            #endregion

            Boolean initd = false;
            Boolean inited = false;
            Boolean inDll = false;
            // The engine is initialized here only if it is not already initialized. inited
            // remembers that this call did it, so the uninitialization at the end releases only an
            // initialization made by this call.
            if (myABML != null)
            {
                inDll = myABML.ABML_IsInitialized();
                if (!inDll)
                {
                    initd = myABML.ABML_Initialization();
                    inited = true;
                }
                else
                {
                    initd = true;
                }
            }

            try
            {
                Boolean bIsInputValid = true;
                // Validation runs before CleanupAssay, so a rejected assay keeps its previous
                // micro-cut values.
                bIsInputValid = AfamValidationAssayInput.ValidateAssayInput(assay, bIsMolChar, this);
                // If validation is failed, then exit from execution
                if (!bIsInputValid)
                {
                    return false;
                }

                #region "--MicroCut preperation"
                // Every defined MicroCuts value and the scalar IBP/FBP are set to FEMPTY before
                // recomputation.
                CleanupAssay(assay);
                PrintOutTime("calc. IBP/FBP", true);
                bIsSuccess1 = CalculateIBPFBP(assay);            //IBP/FBP computation.
                PrintOutTime("calc. IBP/FBP", false);

                GetNonoverlapMergedRawData(assay); //switched to std approach for consistency with overwrite mode types
                // Merged raw data is built before this check. An IBP/FBP failure stops the run
                // only for non-molecular, multi-stream assays.
                if (!bIsSuccess1 && !bIsMolChar && !assay.IsSingleStream)
                    return false;

                PrintOutTime("populate property", true);
                bIsSuccess2 = PopulateMicroCuts(assay, bIsMolChar);            //Property Calc. Copy bulk/cuts to mcassay, fills missing values.
                bIsSuccess3 = EstimateMicroCutsProperties(assay);              //Estimates other properties to populateddata
                PrintOutTime("populate property", false);
                PopulateGrossHeatingValue(assay);                              // Compute the HHV from user input or GCresults
                MCRequalCCR(assay);
                #endregion

                #region "--MC computation"

                PrintOutTime("populate GCresults", true);
                Boolean isVaild = true;
                isVaild = AfamValidationAssayInput.ValidationAfterCharacterization(assay, this);
                Boolean isSuccess4 = true;
                // Molecular assays run the full molecular distribution. Other assays fill
                // MicroCuts from it only when the EstimateMoleculeProperties flag is present and
                // true.
                if (bIsMolChar)
                    isSuccess4 = RunMC(assay);      //Compute the full molecular distribution if this is a molecular type assay.
                else
                //MoleculeProperties tab should contain column with MW and StdGasDensity
                {
                    if (assay.AdvSetting != null && assay.AdvSetting.DicBoolFlag != null && assay.AdvSetting.DicBoolFlag.ContainsKey("EstimateMoleculeProperties"))
                    {
                        if (assay.AdvSetting.DicBoolFlag["EstimateMoleculeProperties"])
                            PopulateMicroCutWithMC(assay);
                    }
                }
                // The flag ends up true, because it is set back on immediately, so the recuts
                // below see it enabled.
                assay.UseGCDataInRecut = false; // Because recut is done below with the full mc GCresults anyway don't require this...

                assay.UseGCDataInRecut = true;                  //Make sure this flag is always set back on

                PrintOutTime("populate GCresults", false);
                #endregion

                // Bulk properties are shifted before the consistency pass and the recuts, so those
                // steps work on shifted values.
                bIsSuccess = ShiftBulkPropertyAssay(assay);    //shift the bulk properties in the final assay

                #region "recut"
                PropertyConsistency(assay);                    //property consistency = Consistency etc

                PrintOutTime("populate GasDensity", true);
                CalculateStdGasDensityForMicroCut(assay);
                PrintOutTime("populate GasDensity", false);

                CheckAssayFBP(assay);                          //update assay.FBP based on comp & dist
                // The three characterized tables are recut in turn. The component table uses the
                // molecular recut based on the assay's own flag, not on the effective mode
                // computed above.
                IAfamPropertiesForCutsTable MCPropOriginal = assay.Characterization;

                PrintOutTime("recut property", true);
                ReCut(assay, MCPropOriginal);
                PrintOutTime("recut property", false);

                //recut distillation.
                PrintOutTime("recut distillation", true);
                IAfamPropertiesForCutsTable MCDistOriginal = assay.CharacterizedDistillation;
                ReCut(assay, MCDistOriginal);
                PrintOutTime("recut distillation", false);

                //recut Key Comps
                PrintOutTime("recut GC", true);
                IAfamPropertiesForCutsTable MCCompOriginal = assay.CharacterizedComponents;
                if (assay.MolecularCharacterization)
                    RecutTableMC(assay, MCCompOriginal);
                else
                    RecutTable(assay, MCCompOriginal);
                PrintOutTime("recut GC", false);
                #endregion

                // Records the current user name and the current local time in short form.
                assay.Description.CharacterizedBy = System.Environment.UserName;
                assay.Description.CharacterizationDateAsString = System.DateTime.Now.ToShortTimeString().ToString();
            }
            catch (Exception e)
            {
                // Any failure is rethrown as an ApplicationException, with the original exception
                // kept as the inner exception.
                throw new ApplicationException("MOLECULAR CHARACTERIZATION ENGINE FAILED TO COMPUTE RESULTS :", e);
            }

            if (inited && myABML != null)
            {
                myABML.ABML_Uninitialization();
            }
            return true;
        }


        /// <summary>
        /// Finds the last micro cut with a positive volume yield, or failing that a positive weight
        /// yield. If the assay's FBP lies below that cut's lower bound, FBP is raised to the cut's
        /// upper bound. For example, with a last positive cut of 500 to 520 and an FBP of 480, the
        /// FBP becomes 520. The yield arrays are read by the same index as the cuts.
        /// </summary>
        private void CheckAssayFBP(IAfamAssay assay)
        {
            // Check the FBP..
            int id;
            double[] vols = GetAfamProps(assay.MicroCuts, "CutYieldByVol");
            for (id = assay.MicroCuts.Cuts.Cuts.Count() - 1; id >= 0; id--)
            {
                if (vols != null && vols[id] > 0.0)
                    break;
            }
            // id ends at -1 when the loop finds nothing, including when the volume array is null.
            if (id < 0) //no positive yields found in micro cuts
            {
                //check molecular yields...
                double[] ylds = GetAfamProps(assay.MicroCuts, "CutYieldByWt");
                for (id = assay.MicroCuts.Cuts.Cuts.Count() - 1; id >= 0; id--)
                {
                    if (ylds != null && ylds[id] > 0.0)
                        break;
                }
            }
            // With no positive yield of either kind, FBP is left as it is.
            if (id < 0)
                return;
            var temp = assay.MicroCuts.Cuts.Cuts.ElementAt(id);
            if (assay.FinalBoilingPoint.ValueSI < temp.LowerTemperature.ValueSI)
                assay.FinalBoilingPoint.ValueSI = temp.UpperTemperature.ValueSI;
        }

        /// <summary>
        /// Builds one message from the distinct assay errors that contain "Error" and shows it in a
        /// modal box. Only entries with exactly one '@' are listed, showing the text after it and
        /// numbered from 1. For example, "Error@Missing density" becomes "1 : Missing density".
        /// </summary>
        private void ShowErrorMessageinAssay(IAfamAssay assay)
        {
            List<String> errorss = new List<String>();
            String assayName = assay.Name;
            foreach (string err in assay.Errors)
            {
                if (err.Contains("Error"))
                {
                    if (!errorss.Contains(err))
                        errorss.Add(err);
                }
            }
            String message = "Characterization can not be processed for : " + assayName + " because of input error(s) below, please correct them first: \n";
            int result = 1;
            foreach (String serr in errorss)
            {
                String[] colm = serr.Split('@');
                if (!(colm.Count() == 2))
                {
                    continue;
                }
                message = message + result.ToString() + " : " + colm[1] + "\n";
                result++;
            }
            MessageBox.Show(message, "Validation Results", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Clears results without removing structure. Every defined MicroCuts value is set to
        /// FEMPTY, while undefined values and all property instances stay in place.
        /// ViscosityHandler is reset, and IBP and FBP are cleared only when they hold scalars.
        /// </summary>
        public void CleanupAssay(IAfamAssay assay)
        {
            try
            {
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    for (int j = 0; j < assay.MicroCuts.Properties.Length; j++)
                    {
                        IAfamPropertyValue pValue = assay.MicroCuts[i, j];
                        if (pValue != null && pValue.VType != AfamValueType.kValueType_Undefined)
                            pValue.ValueSI = FEMPTY;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            ViscosityHandler = -1;
            if (assay.InitialBoilingPoint.VType == AfamValueType.kValueType_Scalar)
                assay.InitialBoilingPoint.ValueSI = FEMPTY;
            if (assay.FinalBoilingPoint.VType == AfamValueType.kValueType_Scalar)
                assay.FinalBoilingPoint.ValueSI = FEMPTY;
        }

    }
}
