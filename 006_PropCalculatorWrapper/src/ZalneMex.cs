/*
 * Prepares an assay's micro-cut table before its raw data is hidden, and fits a TBP curve shift to
 * target bulk properties through a nonlinear equation solver. ZalneMex.MakeReadyForHideRawData
 * runs a fixed sequence of fill-in steps, and later steps read columns that earlier steps write:
 * molecular weights come from densities, mole yields from molecular weights, and component
 * balancing from both. Every correlation, balance and recut is delegated to the shared
 * PropCalculatorWrapper. FitShiftDistNLA implements the solver's equation-set interface. Its
 * residuals combine a regularisation term with the relative mismatch between the bulk properties
 * computed after AdjustTBPCurve2 and the target values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using System.Collections;
using AMOS;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// A class that answers all the commands sent from VAppCalculator for this calculation method.
    /// </summary>
    public class ZalneMex
    {
        /// <summary>
        /// Wrapper that supplies the correlations (PC_*), the table reads, the pure-component
        /// balances and the recut; every calculation step calls into it.
        /// </summary>
        private PropCalculatorWrapper _wrapper = null;

        private const double _IBP = -12345.0;
        private const double _FBP = 12345.0;
        /// <summary>
        /// Empty-value marker. The class compares values against it to detect missing data, and
        /// ConvertViscosityToIndex and GetBulkValue return it when there is nothing to report.
        /// </summary>
        private const double FEMPTY = -32767.0;

        /// <summary>
        /// Static factory that returns a new instance on each call, exactly as the constructor
        /// does.
        /// </summary>
        public static ZalneMex GetChevronCalculator(PropCalculatorWrapper wrapper)
        {
            return new ZalneMex(wrapper);
        }

        public ZalneMex(PropCalculatorWrapper wrapper)
        {
            _wrapper = wrapper;
        }

        /// <summary>
        /// Calculate the molecular weight for molecules.
        /// </summary>
        private void CalculateMolecularWeight(IAfamAssay assay)
        {
            IAfamPropertyInstance micInstOfMW = GetPropertyInstanceByName(assay, "MolecularWeight");
            // The density instance is read with First(), so a StdLiquidDensity instance must
            // already exist in the micro-cut table. The molecular weight instance, by contrast, is
            // created when absent because it is written below.
            IAfamPropertyInstance micInstOfDens = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();

            // Cut 0 is skipped here; CalculateFirstMicrocut fills it from pure components instead.
            bool firstCutIsDiscarded = true;
            foreach (IAfamCutDescription mCut in assay.MicroCuts.Cuts.Cuts)
            {
                if (firstCutIsDiscarded)
                {
                    firstCutIsDiscarded = false;
                    continue;
                }

                double upperT = mCut.UpperTemperature.ValueSI;
                double lowerT = mCut.LowerTemperature.ValueSI;
                // Midpoint of the cut, e.g. bounds 100 and 120 give 110. The +273.15 below treats
                // these values as degrees Celsius and passes kelvin to the correlations.
                double meanBoilingTemp = (upperT + lowerT) / 2.0;

                //molecular weight
                IAfamPropertyValue mwProp = GetPropertyValueMicroCuts(assay, mCut, micInstOfMW);

                IAfamPropertyValue densProp = GetPropertyValueMicroCuts(assay, mCut, micInstOfDens);
                // A missing density is replaced by the Lee-Kesler specific gravity estimate and
                // written back into the table. PopulateComponentValues later reads that density
                // column.
                if (!PropCalculatorWrapper.IsValidPropertyValue(densProp))
                {
                    densProp.SetValueSI(_wrapper.PC_sg_lee_kesler(meanBoilingTemp + 273.15), false);
                }
                double density = densProp.ValueSI;
                // The molecular weight comes from the mean boiling point in kelvin and the
                // density, which may be measured or estimated just above.
                double mw = _wrapper.PC_mw(meanBoilingTemp + 273.15, density, 0);

                mwProp.SetValueSI(mw, false);
            }
        }

        /// <summary>
        /// Calculate the cut yield by mole
        /// </summary>
        private void CalculateCutYieldByMol(IAfamAssay assay)
        {
            // The three arrays are indexed by micro-cut position. MolecularWeight must already
            // have been filled by CalculateMolecularWeight.
            double[] cutYieldByWt = _wrapper.GetAfamProps(assay.MicroCuts, "CutYieldByWt");
            double[] stdLiquidDensity = _wrapper.GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            double[] molecularWeight = _wrapper.GetAfamProps(assay.MicroCuts, "MolecularWeight");

            int totalNum = cutYieldByWt.Count();
            double[] cutYieldByMoleRaw = new double[totalNum];
            double denominator = 0.0;
            for (int i = 0; i < totalNum; i++)
            {
                // Moles in each cut are proportional to weight over MW, and the sum normalises
                // them. Example: 60 wt at MW 100 and 40 wt at MW 200 give raw values 0.6 and 0.2,
                // a denominator of 0.8, and mole yields of 75 and 25 percent.
                cutYieldByMoleRaw[i] = cutYieldByWt[i] / molecularWeight[i];
                denominator += cutYieldByWt[i] / molecularWeight[i];
            }

            IAfamPropertyInstance micInstOfCutYld = GetPropertyInstanceByName(assay, "CutYieldByMol");
            int indexOfCutYld = assay.MicroCuts.Properties.IndexOf(micInstOfCutYld);

            for (int i = 0; i < totalNum; i++)
            {
                // Row i of the table receives array entry i, so the array order must match the
                // table's cut order. Unlike the other loops, this one includes cut 0.
                assay.MicroCuts[i, indexOfCutYld].SetValueSI(cutYieldByMoleRaw[i] / denominator * 100.0, false);
            }
        }

        /// <summary>
        /// Get the desired property instance by name. Create one if it does not exist.
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private IAfamPropertyInstance GetPropertyInstanceByName(IAfamAssay assay, string name)
        {
            // An instance is created only when the property has none, and it is added to the
            // micro-cut property set, so later IndexOf calls find it.
            IAfamPropertyInstance instanceOfDensity = assay.MicroCuts.Properties.PropertyInstancesForProperty(name).Any() ?
                assay.MicroCuts.Properties.PropertyInstancesForProperty(name).First() :
                assay.MicroCuts.Properties.CreatePropertyInstance(name);
            return instanceOfDensity;
        }

        /// <summary>
        /// Get property value in the micro cut table.
        /// </summary>
        /// <returns></returns>
        private IAfamPropertyValue GetPropertyValueMicroCuts(IAfamAssay assay, IAfamCutDescription cut, IAfamPropertyInstance inst)
        {
            return GetPropertyValue(assay.MicroCuts, cut, inst);
        }

        /// <summary>
        /// Get property value
        /// </summary>
        private IAfamPropertyValue GetPropertyValue(IAfamPropertiesForCutsTable table, IAfamCutDescription cut, IAfamPropertyInstance inst)
        {
            // An existing cell is reused only when it is valid; otherwise the table is asked to
            // create a value at that cut and instance, so callers always get a value they can
            // write.
            return PropCalculatorWrapper.IsValidPropertyValue(table[cut, inst]) ? table[cut, inst] : table.CreateAt(cut, inst);
        }

        /// <summary>
        /// Do everything in the first cut
        /// </summary>
        private void CalculateFirstMicrocut(IAfamAssay assay)
        {
            IAfamPropertyInstance micInstOfMW = GetPropertyInstanceByName(assay, "MolecularWeight");
            IAfamCutDescription firstCut = assay.MicroCuts.Cuts.Cuts.First();
            // Both balances run on cut index 0 with a total of 1.0, before the pure properties and
            // the per-basis cut values are derived for that cut.
            _wrapper.BalancePureVolume(assay, 0, 1.0, true);
            _wrapper.BalancePureMoles(assay, 0, 1.0, true);
            
            double a, b;
            _wrapper.PureProperties(assay, 0, out a, out b);
            
            double[] volBasisProps = _wrapper.GetAfamProps(assay.MicroCuts, "CutYieldByVol");
            double[] massBasisProps = _wrapper.GetAfamProps(assay.MicroCuts, "CutYieldByWt");
            
            // One list is shared by the three component-value calls that follow, so anything one
            // call adds is visible to the next.
            List<string> omittedProps = new List<string>();
            _wrapper.PureVolumeComponentCutValue(assay, volBasisProps, 0, omittedProps);
            _wrapper.PureMassComponentCutValue(assay, massBasisProps, 0, omittedProps);
            _wrapper.PureIndexComponentCutValue(assay, volBasisProps, 0, omittedProps);
            _wrapper.PureViscosityCutValue(assay, 0);
        }

        /// <summary>
        /// Work on all microscopic calculation before calling hidedata. These work need to be done before defining merge rule.
        /// </summary>
        public void MakeReadyForHideRawData(IAfamAssay assay)
        {
            // The order matters. Composition instances must exist before petroleum components are
            // set. Viscosity is converted to its index before the first-cut viscosity step. MW
            // (159) must precede the mole yield (161), and both must precede component balancing
            // (163). IBP and FBP are recut last.
            PopulateVolumeAndMoleInstances(assay.MicroCuts);
            _wrapper.SetPetroleumComps(assay);
            SetViscosityToIndex(assay);
            CalculateFirstMicrocut(assay);

            CalculateMolecularWeight(assay);

            CalculateCutYieldByMol(assay);

            PopulateComponentValues(assay);

            PopulateCentroid(assay);

            PopulateRONMON(assay);

            PopulateContaminants(assay);

            SetIBPFBP(assay);
        }

        /// <summary>
        /// Set the ibp and fbp after recut.
        /// </summary>
        private void SetIBPFBP(IAfamAssay assay)
        {
            // Both points come from a recut over the whole-crude range, at 0 and 100 percent
            // distilled.
            double dIBP = RecutDistillationPoint(assay, 0.0);
            double dFBP = RecutDistillationPoint(assay, 100.0);
           
            assay.InitialBoilingPoint.SetValueSI(dIBP,false);
            assay.FinalBoilingPoint.SetValueSI(dFBP, false);
        }

        /// <summary>
        /// Play the purecomponent card one by one for one cut.
        /// </summary>
        private void PopulateCutComponentValues(IAfamAssay assay, int cutIndex, int densIndex, int molIndex)
        {
            double pureDensity = _wrapper.PureDensityByMass(assay, cutIndex);
            double populatedDens = assay.MicroCuts[cutIndex, densIndex].ValueSI;
            double pureMW = _wrapper.PureMolWtByMass(assay, cutIndex);
            double populatedMW = assay.MicroCuts[cutIndex, molIndex].ValueSI;
            // The reads happen first; the balance is skipped when either pure value is the empty
            // marker, meaning the cut holds no pure components.
            if (pureDensity == FEMPTY || pureMW == FEMPTY) return;// no pure components
            // Passes the pure-component density and MW alongside the table's density and MW, so
            // the balance can reconcile the two for this cut.
            _wrapper.BalancePartialPureByBasis(assay, cutIndex, pureDensity, pureMW, populatedDens, populatedMW, true, true);
        }

        /// <summary>
        /// Play the purecomponent card one by one.
        /// </summary>
        private void PopulateComponentValues(IAfamAssay assay)
        {
            IAfamPropertyInstance micInstOfDens = GetPropertyInstanceByName(assay, "StdLiquidDensity");
            int indexOfDens = assay.MicroCuts.Properties.IndexOf(micInstOfDens);
            IAfamPropertyInstance micInstOfMW = GetPropertyInstanceByName(assay, "MolecularWeight");
            int indexOfMW = assay.MicroCuts.Properties.IndexOf(micInstOfMW);

            // Visits cut indices 1 through 22 and assumes the micro-cut table has at least that
            // many cuts. Cut 0 was handled by CalculateFirstMicrocut.
            for (int i = 1; i < 23; i++)
            {
                PopulateCutComponentValues(assay, i, indexOfDens, indexOfMW);
            }
        }

        /// <summary>
        /// Get recut result
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="percent"></param>
        /// <returns></returns>
        private double RecutDistillationPoint(IAfamAssay assay, double percent)
        {
            // Each call adds a new property instance and a new cut to the assay. The parameter is
            // the percent distilled, and the cut spans the predefined IBP to FBP range, i.e. the
            // whole crude.
            IAfamPropertyInstance distProp = assay.CreatePropertyInstance("Distillation Vol @ X Pct");
            distProp.Parameter.SetValueSI(percent, false);
            IAfamCutDescription newCut = assay.CreateCut();
            newCut.UpperTemperature.SetValueSI(AFAMPreDefineValue.FBP, false);
            newCut.LowerTemperature.SetValueSI(AFAMPreDefineValue.IBP, false);
           
            return _wrapper.ReCutProperty(assay, distProp, newCut);
        }

        /// <summary>
        /// Set the value of molecule. For example, 70% benzene.
        /// </summary>
        public void SetPureComponent(IAfamAssay assay, IAfamPropertyInstance inst, IAfamComponent comp, double compVal, bool byWt )
        {
            // When byWt is true, the array named volBasisProps holds weight yields.
            string dataTypeStr = byWt ? "CutYieldByWt" : "CutYieldByVol";
            double[] volBasisProps = _wrapper.GetAfamProps(assay.MicroCuts, dataTypeStr);
            double compBoilingTemp = comp.BoilingPoint.ValueSI;

            int i = 0;
            foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
            {
                // The inequalities are strict, so a component whose boiling point equals a cut
                // boundary is placed in no cut.
                if (compBoilingTemp > cut.LowerTemperature.ValueSI && compBoilingTemp < cut.UpperTemperature.ValueSI)
                {
                    // The component's share of the cut, capped at 1.0. For example, compVal 5 in a
                    // cut yielding 20 gives 0.25, while compVal 30 gives 1.0.
                    double cutval = compVal / volBasisProps[i];
                    if (cutval > 1.0)
                        cutval = 1.0;
                    IAfamPropertyValue propVal = assay.MicroCuts.CreateAt(cut, inst);
                    propVal.SetValueSI(cutval, false);
                }
                i++;
            }

            // Registers a ComponentData instance for the same property, tagged with the
            // component's name; no value is set on it here.
            IAfamPropertyInstance micInstOfCompData = assay.ComponentData.Properties.CreatePropertyInstance(inst.Property.Name);
            micInstOfCompData.Parameter.SetStringValue(comp.Name, false);
        }

        public void SetPureComponentToInputTable(IAfamAssay assay, IAfamComponent comp, double compVal, string compositionName)
        {
            // Finds the whole-crude cut of ComponentData, creating it if absent. The component's
            // value is then stored in a new composition instance on that cut.
            IAfamCutDescription wholeCrudeCut = GetWholeCrudeCut(assay.ComponentData);
            IAfamPropertyInstance micInstOfCompData = assay.ComponentData.Properties.CreatePropertyInstance(compositionName);
            micInstOfCompData.Parameter.StringValue = comp.Name;

            IAfamPropertyValue compval = GetPropertyValue(assay.ComponentData, wholeCrudeCut, micInstOfCompData);
            compval.SetValueSI(compVal, false);
        }

        /// <summary>
        /// Create Mole Composition and Vol Composition for each pure component.
        /// </summary>
        private void PopulateVolumeAndMoleInstances(IAfamPropertiesForCutsTable table)
        {
            string strOfMole = "MoleComposition";
            string strOfVol = "VolumeComposition";
            string strOfMass = "MassComposition";
            // The list is materialised with ToList before the loop, which then adds instances to
            // the same property set.
            List<IAfamPropertyInstance> purecompInstance = table.Properties.PropertyInstancesForProperty(strOfMass).ToList();

            foreach (IAfamPropertyInstance pro in purecompInstance)
            {
                // Each mass composition gets a mole and a volume counterpart that carry the same
                // component parameter.
                CreateCompositionInstance(table, strOfMole, pro.Parameter.StringValue);
                CreateCompositionInstance(table, strOfVol, pro.Parameter.StringValue);
            }
        }

        /// <summary>
        /// Create composition instance
        /// </summary>
        private IAfamPropertyInstance CreateCompositionInstance(IAfamPropertiesForCutsTable table, string propName, string componentName)
        {
            IAfamPropertyInstance instOfProp = table.Properties.CreatePropertyInstance(propName);
            instOfProp.Parameter.StringValue = componentName;
            return instOfProp;
        }


        #region viscosity -- index case

        /// <summary>
        /// Get viscosity index from viscosity
        /// </summary>
        /// <param name="viscosity"></param>
        /// <returns></returns>
        private double ConvertViscosityToIndex(double viscosity)
        {
            // The empty marker passes through unchanged. Values at or below 0.2 are raised to
            // 0.20001 before the correlation, so 0.1 and 0.2 yield the same index.
            if (viscosity == FEMPTY) return FEMPTY;
            else if (viscosity <= 0.2) return _wrapper.PC_ViscosityIndex3(0.20001);
            else return _wrapper.PC_ViscosityIndex3(viscosity);
        }

        /// <summary>
        /// Convert the kinematic viscosity to its index at all microcut points except the first.
        /// </summary>
        private void SetViscosityToIndex(IAfamAssay assay)
        {
            // Values are overwritten in place, so after this runs the KinematicViscosity cells
            // hold indexes, not viscosities.
            foreach (IAfamPropertyInstance inst in assay.MicroCuts.Properties.PropertyInstancesForProperty("KinematicViscosity"))
            {
                // The flag is reset for each instance, so cut 0 is skipped for every viscosity
                // instance.
                bool deleteFirst = true;
                foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
                {
                    if (deleteFirst)
                    {
                        deleteFirst = false;
                        continue;
                    }
                    IAfamPropertyValue value = GetPropertyValueMicroCuts(assay, cut, inst);
                    // Cells that are not valid, including any just created by
                    // GetPropertyValueMicroCuts, are left unconverted.
                    if (PropCalculatorWrapper.IsValidPropertyValue(value))
                    {
                        value.SetValueSI(ConvertViscosityToIndex(value.ValueSI), false);
                    }
                }
            }
        }

        #endregion



        /// <summary>
        /// Get whole crude cut of the table
        /// </summary>
        private IAfamCutDescription GetWholeCrudeCut(IAfamPropertiesForCutsTable table)
        {
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                // The predefined IBP and FBP values are compared exactly, and the first matching
                // cut is returned.
                if (cut.UpperTemperature.ValueSI == AFAMPreDefineValue.FBP && cut.LowerTemperature.ValueSI == AFAMPreDefineValue.IBP)
                {
                    return cut;
                }
            }

            // When no match exists, a cut named WholeCrude is added to the table, so later lookups
            // on the same table find it.
            IAfamCutDescription newWholeCut = table.Cuts.CreateCut();
            newWholeCut.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
            newWholeCut.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;
            newWholeCut.Name = "WholeCrude";
            return newWholeCut;
        }

        /// <summary>
        /// Populate all CentroidBoilTemp except the first cut.
        /// </summary>
        private void PopulateCentroid(IAfamAssay assay)
        {
            // The Celsius unit is passed to GetMidBoilingTemp for each cut's centroid calculation.
            IAfamUnitValue value = _wrapper.AfamUnitTable.FindDimension("Temperature").FindValue("C");
            IAfamPropertyInstance instOfCentroid = GetPropertyInstanceByName(assay, "CentroidBoilTemp");
            
            bool deleteFirst = true;
            foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
            {
                if (deleteFirst)
                {
                    deleteFirst = false;
                    continue;
                }
                double centroidTemp = PropCalculatorWrapper.GetMidBoilingTemp(value, cut, assay);
                IAfamPropertyValue valueMicroCuts = GetPropertyValueMicroCuts(assay, cut, instOfCentroid);
                valueMicroCuts.SetValueSI(centroidTemp, false);
            }
        }

        /// <summary>
        /// Populate contaminants.
        /// </summary>
        private void PopulateContaminants(IAfamAssay assay)
        {
            // A contaminant is estimated only when its name is in this list, its group is
            // Contaminants, and its whole-crude value in MergedRawData is not the empty marker.
            List<string> listOfPropsUOP = new List<string>()
            {
                "CopperByWt",
                "SodiumByWt",
                "ZincByWt",
                "TinByWt",
                "ChromiumByWt",
                "LeadByWt",
                "AluminiumByWt",
                "MagnesiumByWt",
                "ArsenicByWt",
                "CadmiumByWt",
                "MercuryByWt",
                "SaltByWt",
                "MolybdenumByWt",
                "nC7ByWt",
                "BariumByWt",
                "SeleniumByWt",
                "SiliconByWt",
                "CalciumByWt"
            };
            
            // May add a WholeCrude cut to MergedRawData if one is not present.
            IAfamCutDescription wholeCrudeCut = GetWholeCrudeCut(assay.MergedRawData);

            foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> pair in assay.MergedRawData.ValuesForCut(wholeCrudeCut))
            {
                if (listOfPropsUOP.Contains(pair.Key.Property.Name))
                {
                    if (pair.Key.Property.GroupName == "Contaminants")
                    {
                        if (pair.Value.ValueSI == FEMPTY)
                        {
                            continue;
                        }
                        // Makes sure a micro-cut instance exists for the contaminant, creating one
                        // if needed, before the wrapper estimates its cut values.
                        IAfamPropertyInstance instOfCont = GetPropertyInstanceByName(assay, pair.Key.Property.Name);
                        _wrapper.EstimateOneContaminant(assay, instOfCont);
                    }
                }
            }
        }

        /// <summary>
        /// Populate RON and MRON
        /// </summary>
        private void PopulateRONMON(IAfamAssay assay)
        {
            // Either value is the empty marker when it is missing or invalid, and it is passed to
            // the wrapper as such.
            double RON = GetBulkValue(assay.MergedRawData, "RONClear");
            double MON = GetBulkValue(assay.MergedRawData, "MONClear");
            _wrapper.PopulateRONMON(assay, RON, MON);
        }

        /// <summary>
        /// Get bulk value
        /// </summary>
        private double GetBulkValue(IAfamPropertiesForCutsTable table, string property)
        {
            IAfamCutDescription wholeCrudeCut = GetWholeCrudeCut(table);
            // Uses only the first instance of the property. Reading the value through
            // GetPropertyValue may create a cell, and the empty marker is returned when there is
            // no instance or no valid value.
            if (table.Properties.PropertyInstancesForProperty(property).Any())
            {
                IAfamPropertyInstance instOfProp = table.Properties.PropertyInstancesForProperty(property).First();
                IAfamPropertyValue valueOfInst = GetPropertyValue(table, wholeCrudeCut, instOfProp);
                if (PropCalculatorWrapper.IsValidPropertyValue(valueOfInst)) return valueOfInst.ValueSI;
            }
            return FEMPTY;
        }
    }

    /// <summary>
    /// Class for a tear down.
    /// </summary>
    class FitShiftDistNLA : IAMOSNonLinearAlgebraicESO
    {
        /// <summary>
        /// Problem sizes that are reported to the solver and used to lay out the residual and
        /// Jacobian arrays.
        /// </summary>
        private int nvar, neqn, nnz;
        /// <summary>
        /// Weight of the regularisation residual; the constructor sets it to 0.1.
        /// </summary>
        double artif = 0.20;// artificial for slope
        /// <summary>
        /// Holds the computed bulk values from the first residual evaluation.
        /// </summary>
        public List<double> calcList0 = null;

        PropCalculatorWrapper wrapper = null;
        IAfamAssay assay = null;
        public Dictionary<IAfamPropertyInstance, double> bulkinput = null;
        IAMOSMessagesHandler _messages = null;

        private IAMOSNonLinearEquationSolver _solver;

        /// <summary>
        /// Xs scales and X0 anchors the regularisation residual; X holds the current point.
        /// </summary>
        public double[] Xs = null;
        public double[] X0 = null;

        private double[] X = null;
        private double[] Xlb = null;
        private double[] Xub = null;
        private double FEMPTY;
        /// <summary>
        /// Set when a density target is greater than the assay's current bulk density; it is passed
        /// to AdjustTBPCurve2.
        /// </summary>
        private bool isHeavier = false;

        public FitShiftDistNLA(PropCalculatorWrapper Wrapper, IAfamAssay Assay, Dictionary<IAfamPropertyInstance, double> BulkInput, IAMOSMessagesHandler messages)
        {
            this.wrapper = Wrapper;
            this.assay = Assay;
            this.bulkinput = BulkInput;

            FEMPTY = -32767.0;
            artif = 0.1;

            // Create all data structures
            X = new double[2];
            Xs = new double[2];
            X0 = new double[2];
            Xlb = new double[2];
            Xub = new double[2];

            double num = 0.0;
            int num1 = 0;

            // Averages the absolute percent deviation of the current bulk values from the targets
            // over valid entries. Example: 800 against 840 (5%) and 0.5 against 0.55 (10%) give
            // num 7.5, so X0[0] is 3.75.
            for (int i = 0; i < bulkinput.Count(); i++)
            {
                IAfamPropertyInstance inst = bulkinput.ElementAt(i).Key;
                double valuesOfInst = bulkinput.ElementAt(i).Value;
                IAfamPropertyValue bulkvalue = assay.BulkProperty(inst);
                if (bulkvalue != null && bulkvalue.VType != 0
                    && bulkvalue.ValueSI != FEMPTY && !double.IsNaN(bulkvalue.ValueSI))
                {
                    num += 100.0 * Math.Abs((bulkvalue.ValueSI - valuesOfInst) / bulkvalue.ValueSI);
                    num1++;
                }
                if (inst.Property.Name.Contains("StdLiquidDensity"))
                {
                    if (bulkvalue != null && bulkvalue.ValueSI < valuesOfInst)
                        isHeavier = true;
                }
            }
            num /= (double)num1;

            // The first variable starts at half the mean percent deviation, and the second is
            // fixed at 0.5.
            X0[0] = X[0] = num / 2.0;
            X0[1] = X[1] = 0.5;

            // Initial guess for scaling
            Xs[0] = num / 2.0;
            Xs[1] = 1.0;

            // lower bounds
            Xlb[0] = 0.01;
            // Both variables are bounded to the range 0.01 to 10.
            Xub[0] = 10.0;
            Xlb[1] = 0.01;
            Xub[1] = 10.0;
            // Only X[0] is exposed to the solver, so X[1] stays at 0.5 in every residual
            // evaluation.
            nvar = 1;

            // One regularisation equation plus one per target, with a dense Jacobian. Example: 3
            // targets give neqn 4 and nnz 4.
            neqn = nvar + BulkInput.Count;
            nnz = nvar * neqn;

            _messages = messages;

            _messages.WriteToOutputDevice(string.Format("\n ShiftProf {0}: nvar={1} neqn={2}\n",
                   "FlashAssay", nvar, neqn));
        }

        public void SetSolver(IAMOSNonLinearEquationSolver solver)
        {
            this._solver = solver;
        }

        public int GetNumVars()
        {
            return nvar;
        }

        public int GetNumEqns()
        {
            return neqn;
        }

        public int GetNumNonzeros()
        {
            return nnz;
        }

        public AMOSretcode GetVariableName(int var_offset, out string vname)
        {
            vname = "Var " + var_offset.ToString();
            return AMOSretcode.AMOS_SUCCESS;
        }

        /// <summary>
        /// Copies the first nvar entries; the indices argument is not read.
        /// </summary>
        public AMOSretcode GetVariables(System.Collections.ArrayList indices, ref double[] var_values)
        {
            for (int i = 0; i < nvar; i++)
                var_values[i] = X[i];

            return AMOSretcode.AMOS_SUCCESS;

        }

        public AMOSretcode SetVariables(System.Collections.ArrayList indices, ref double[] var_values)
        {
            for (int i = 0; i < nvar; i++)
            {
                X[i] = var_values[i];
            }

            return AMOSretcode.AMOS_SUCCESS;
        }

        public AMOSretcode GetBounds(System.Collections.ArrayList indices, ref double[] lowerb, ref double[] upperb)
        {
            for (int ix = 0; ix < nvar; ix++)
            {
                lowerb[ix] = Xlb[ix];
                upperb[ix] = Xub[ix];
            }

            return AMOSretcode.AMOS_SUCCESS;
        }
        
        public AMOSretcode GetEquationName(int equ_offset, out string equ_name)
        {
            equ_name = "Eqn " + equ_offset.ToString();
            return AMOSretcode.AMOS_SUCCESS;
        }

        /// <summary>
        /// Populate the Jacobian.
        /// </summary>
        /// <param name="irows"></param>
        /// <param name="icols"></param>
        /// <param name="jacEntry"></param>
        /// <returns></returns>
        public AMOSretcode GetJacobianStruct(ref int[] irows, ref int[] icols, ref int[] jacEntry)
        {
            // Lists every row and column pair with one-based indices, marking each entry dense,
            // for nnz entries in total.
            int idx = 0;
            for (int i = 1; i <= neqn; i++)
            {
                for (int j = 1; j <= nvar; j++)
                {
                    irows[idx] = i; icols[idx] = j;
                    jacEntry[idx] = (int)AMOSDensityType.AMOS_DENSITY_DENSE;
                    idx++;
                }
            }

            return AMOSretcode.AMOS_SUCCESS;
        }

        public AMOSretcode GetResidDeriv(ArrayList indices, ref double[] res,
                                            ref double[] jac, int task)
        {
            if ((task & ((int)AMOSNonLinearEquationSolverTask.AMOS_TASK_RESID)) != 0)
            {
                // Get the solver parameters to see if we are calculating the jacobian
                IAMOSExtendedParameterTable _extendedParams = _solver as IAMOSExtendedParameterTable;
                // Get parameter
                int inJacobian = 0;
                if (_extendedParams != null)
                {
                    object _obj;
                    _extendedParams.GetInfo("InJacobian", out _obj);
                    if (_obj != null)
                        inJacobian = (int)_obj;
                }

                double  x0I = X[0];
                double x1I = X[1];
                // Applies the current point to the assay's TBP curve, which changes the assay
                // itself; the bulk values read below reflect this shift.
                wrapper.AdjustTBPCurve2(assay, x0I, x1I, isHeavier);

                List<double> calcList = new List<double>();
                List<double> expList = new List<double>();
                if (bulkinput != null)
                {
                    // One entry per target, in dictionary order, matching the equation order. A
                    // computed value that is missing becomes the empty marker.
                    for (int i = 0; i < bulkinput.Count(); i++)
                    {
                        IAfamPropertyInstance inst = bulkinput.ElementAt(i).Key;
                        double values = bulkinput.ElementAt(i).Value;
                        IAfamPropertyValue bulkvalue = assay.BulkProperty(inst);
                        if (bulkvalue != null && bulkvalue.VType != 0 && bulkvalue.ValueSI != FEMPTY && !double.IsNaN(bulkvalue.ValueSI))
                        {
                            calcList.Add(bulkvalue.ValueSI);
                            expList.Add(values);
                        }
                        else
                        {
                            calcList.Add(FEMPTY);
                            expList.Add(values);
                        }
                    }
                }

                // Only the first evaluation is captured.
                if (calcList0 == null)
                    calcList0 = calcList;

                int iEq = 0;
                // Regularisation residual. Example: X 5, X0 3.75, Xs 3.75 and artif 0.1 give about
                // 0.033.
                for (; iEq < nvar; iEq++)
                    res[iEq] = artif * (X[iEq] - X0[iEq]) / Xs[iEq];

                for (int i = 0; i < calcList.Count; i++)
                {
                    // A missing computed value gets a fixed residual of 10. Otherwise the error is
                    // made relative to the target's magnitude; for example, 820 against 840 gives
                    // about -0.024.
                    if (calcList[i] == FEMPTY || double.IsNaN(calcList[i]))
                        res[iEq] = 10.0;
                    else
                    {
                        double epsilon = Math.Abs(expList[i]);
                        res[iEq] = (calcList[i] - expList[i]) / epsilon;
                    }
                    iEq++;
                }

                if (inJacobian == 0)
                {
                    double err = 0.0;
                    for (int i=0;i<neqn;i++)
                        err += res[i] * res[i];
                    err *= 0.5;
                }
            }
            // Analytic derivatives are not supplied; a request for them writes a message and
            // returns code -15.
            if ((task & ((int)AMOSNonLinearEquationSolverTask.AMOS_TASK_JACOBIAN)) != 0)
            {
                _messages.WriteToOutputDevice("GetResidDeriv: Not implemented Deriv method is called\n");
                return (AMOSretcode)(-15);
            }
            return AMOSretcode.AMOS_SUCCESS;
        }
    }
}
