using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using AMOS;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /*
         This method prepares the shifting table. 
         It removes the whole crude cut and then adjusts the remaining cut values.
         */
        private IAfamPropertiesForCutsTable PrepareShiftingLight(IAfamAssay assay, IAfamPropertyInstance prop, bool denWt = false)
        {
            IAfamPropertiesForCutsTable merged;
            
            if (assay.IsBackBlend)
            {
                merged = assay.BackBlend.HeavyStreamRaw.CopyTable(); ;
            }
            else 
            {
                merged = assay.MergedRawData.CopyTable();
            }

            if (merged == null || merged.Cuts.Cuts.Count() == 0)
                return null;

            if (assay.IsBackBlend) // Treat Bakcblend separately
                return merged;

            IAfamCutDescription wholecrude = null;
            foreach (var cut in merged.Cuts.Cuts)
            {
                if (IsWholeCrude(cut))
                {
                    wholecrude = cut;
                    break;
                }
            }

            if (wholecrude != null)
                merged.Cuts.RemoveCut(wholecrude);

            AdjustShiftingTable(assay, merged, prop);
            return merged;
        }


        private void AdjustShiftingTable(IAfamAssay assay, IAfamPropertiesForCutsTable merged, IAfamPropertyInstance prop)
        {
            bool massblend = prop.Property.BulkPropertyCalculation == "MassBlend";
            double[] cutYield = null; // cutYield must be contiunous (blending basis)
            if (massblend)
                cutYield = GetAfamProps(assay.MicroCuts, "CutYieldByWt"); // No dry cut yield should be selected for shift
            else
                cutYield = GetAfamProps(assay.MicroCuts, "CutYieldByVol");

            double[] propValue = GetAfamProps(assay.MicroCuts, prop.Property.Name);

            double ibp = AFAMPreDefineValue.IBP;
            double fbp = assay.MicroCuts.Cuts.Cuts.ElementAt(_pureIndex + 1).LowerTemperature.ValueSI;

            IAfamPropertyInstance volYield = null;

            if (massblend)
                volYield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt").First(); // No dry cut yield should be selected for shift
            else
                volYield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol").First();

            int propInstIndex = merged.Properties.IndexOf(prop);
            List<IAfamCutDescription> toBeRemoved = new List<IAfamCutDescription>();
            foreach (var cut in merged.Cuts.Cuts)
            {
                if ((cut.UpperTemperature.ValueSI - fbp) < 5) // Cuts that lie within the shifting area are removed.
                {
                    toBeRemoved.Add(cut);
                    continue;
                }

                if ((cut.LowerTemperature.ValueSI >= ibp) && (cut.LowerTemperature.ValueSI <= fbp))
                {
                    int index = merged.Cuts.IndexOf(cut);
                    if (merged[index, propInstIndex] == null || merged[index, propInstIndex].VType == AfamValueType.EMPTY || merged[index, propInstIndex].ValueSI == FEMPTY)
                    {
                        continue; 
                    }

                    double cutBulkProp = merged[index, propInstIndex].ValueSI;

                    if (prop.Property.UnitDimensionName == "Temperature")
                        cutBulkProp += 273.15;

                    double avgBlended = 0;
                    double partialSum = 0;
                    int inner = 0;

                    IAfamCutDescription lastCut = null;

                    foreach (var microCut in assay.MicroCuts.Cuts.Cuts)
                    {
                        if (microCut.LowerTemperature.ValueSI >= cut.LowerTemperature.ValueSI)
                        {
                            if (microCut.UpperTemperature.ValueSI <= cut.UpperTemperature.ValueSI && microCut.UpperTemperature.ValueSI <= fbp)
                            {
                                if (propValue[inner] == FEMPTY)
                                {
                                    if (!prop.Property.IsFormula) // only total cut yield
                                        partialSum += cutYield[inner];
                                }
                                    
                                else
                                {
                                    partialSum += cutYield[inner];
                                    avgBlended += cutYield[inner] * propValue[inner];
                                }

                                
                            }
                            else
                                break;
                        }
                        else if ((cut.LowerTemperature.ValueSI <= microCut.UpperTemperature.ValueSI) && (cut.LowerTemperature.ValueSI >= microCut.LowerTemperature.ValueSI)) // part of this cut is inside the shifting area
                        {
                            double partialCutYield = cutYield[inner] * (microCut.UpperTemperature.ValueSI - cut.LowerTemperature.ValueSI) / (microCut.UpperTemperature.ValueSI - microCut.LowerTemperature.ValueSI);
                            if (propValue[inner] == FEMPTY)
                            {
                                if (!prop.Property.IsFormula) // only total cut yield
                                {
                                    partialSum += partialCutYield;
                                }
                                
                            }
                            else
                            {
                                partialSum += partialCutYield;
                                avgBlended += partialCutYield * propValue[inner];
                            }

                            
                        }

                        lastCut = microCut;
                        inner += 1;
                    }

                    if (partialSum == 0)
                    {
                        continue;
                    }
                    avgBlended /= partialSum;
                    

                    double denW;
                    denW = ReCutProperty(assay, volYield, cut);


                    if (denW == 0 || (1 - (partialSum / denW)) == 0)
                    {
                        continue;
                    }

                    double newDenW = (cutBulkProp - avgBlended * partialSum / denW) / (1 - (partialSum / denW));

                    if (prop.UnitDimensionName == "Percent" && (newDenW < 0 || newDenW > 100))
                    {
                        continue;
                    }

                    if (Double.IsNaN(newDenW) || Double.IsInfinity(newDenW))
                    {
                        continue;
                    }

                    if (prop.Property.UnitDimensionName == "Temperature")
                        newDenW -= 273.15;

                    merged[index, propInstIndex].SetValueSI(newDenW);
                    cut.LowerTemperature.ValueSI = lastCut.UpperTemperature.ValueSI;
                }
            }

            foreach (var cut in toBeRemoved)
            {
                merged.Cuts.RemoveCut(cut);
            }
        }


        /*
         This method fits the input property such that the blended value of the shifted 
         input properties matches the merged input property. 
         */
        public bool DoShiftMatchInput(IAfamAssay assay, 
            IAfamPropertyInstance api, 
            IAfamPropertiesForCutsTable merged,
            bool byWt)
        {
            IAMOSNonLinearEquationSolverFactory Factory;
            IAMOSMessagesHandler OutputDevice;
            StartNl2sol(out Factory, out OutputDevice); // load solver
            if (Factory == null)
                return false;

            List<IAfamCutDescription> cutsWithValues = new List<IAfamCutDescription>();
            List<double> propWithValues = new List<double>();
            foreach (var cut in merged.ValuesForProperty(api))
            {
                if (cut.Value != null && cut.Value.VType != AfamValueType.EMPTY && cut.Value.ValueSI != FEMPTY && !Double.IsNaN(cut.Value.ValueSI))
                {
                    cutsWithValues.Add(cut.Key);
                }
            }

            if (cutsWithValues.Count > 30)
            {
                return false;
            }

            ArrangeShiftValidCuts(cutsWithValues, byWt, assay, merged);
            
            if (!CheckOverlappingCuts(assay, cutsWithValues)) 
            {
                return false;
            }

            foreach (var cut in cutsWithValues)
                propWithValues.Add(merged[cut, api].ValueSI);


            IAfamPropertyInstance microApi=null;
            foreach (var prop in assay.MicroCuts.Properties.PropertyInstances)
            {
                if (CompareInstance(prop, api))
                    microApi = prop;
            }

            if (microApi == null)
            {
                return false;
            }

            bool containNeg = false; // flag to check if user given values contain negative number or not
            
            if (api.Property.GroupName == "User Defined" && assay.AdvSetting.LogUser)
            {
                containNeg = true; // set the flag in order to use FitPercentNLA method
                foreach(var p in propWithValues)
                    if (p<0) // once at least one value is below zero, we forcefully exit the loop
                    {
                        containNeg = false;
                        break;
                    }
            }


            if ((api.Property.GroupName == "Contaminants") || containNeg)
            {
                if (api.Property.GroupName == "Contaminants")
                {
                    double minValue = FBP;
                    foreach (IAfamCutDescription cut in cutsWithValues)
                        if (minValue > cut.LowerTemperature.ValueSI) minValue = cut.LowerTemperature.ValueSI;

                    if (minValue > 200)
                        // hard-code to add a dummy cut, since machine precision can not handle a very low ASTM temperature
                    {
                        IAfamCutDescription dc = assay.CreateCut();
                        dc.LowerTemperature.SetValueSI(90);
                        dc.UpperTemperature.SetValueSI(120);
                        cutsWithValues.Insert(0, dc);
                        propWithValues.Insert(0, 0);
                    }
                }

                AMOS.AMOSretcode retcode = (AMOS.AMOSretcode)0;
                FitPercentNLA myFitPercentNLA = null;
                myFitPercentNLA = new FitPercentNLA(this, assay, api, cutsWithValues, propWithValues, OutputDevice, microApi);

                if (assay.PropertyBulkOptions.GetPropertyOption(api.Property.Name) == BulkOption.Continuous)
                {
                    IAfamCutDescription wholeCrude = null;
                    foreach (var cut in assay.MergedRawData.Cuts.Cuts)
                    {
                        if (IsWholeCrude(cut))
                        {
                            wholeCrude = cut;
                            break;
                        }
                    }

                    if (wholeCrude != null)
                    {
                        if (IsValidPropertyValue(assay.MergedRawData[wholeCrude, api]))
                            myFitPercentNLA.AddWholeCrude(wholeCrude, assay.MergedRawData[wholeCrude, api].ValueSI);
                    }
                }
                

                // Create Solver
                IAMOSNonLinearEquationSolver NLAsolver;
                Factory.CreateSolver(myFitPercentNLA, OutputDevice, out NLAsolver);
                myFitPercentNLA.SetSolver(NLAsolver);
                retcode = NLAsolver.SolveStep(AMOSSolverDirective.AMOS_START_NEW_SOLUTION, out _);

                while (retcode == AMOS.AMOSretcode.AMOS_IN_PROGRESS)
                {
                    // continue solving
                    retcode = NLAsolver.SolveStep(AMOSSolverDirective.AMOS_CONTINUE_SOLUTION, out _);
                }
                ((IDisposable)NLAsolver).Dispose();
            }
            else
            {
                AMOS.AMOSretcode retcode = (AMOS.AMOSretcode)0;
                FitShiftInputNLA fitShiftInputNLA = null;
                fitShiftInputNLA = new FitShiftInputNLA(this, assay, api, cutsWithValues, propWithValues, OutputDevice, microApi, byWt);


                if (assay.PropertyBulkOptions.GetPropertyOption(api.Property.Name) == BulkOption.Continuous)
                {
                    IAfamCutDescription wholeCrude = null;
                    foreach(var cut in assay.MergedRawData.Cuts.Cuts)
                    {
                        if (IsWholeCrude(cut))
                        {
                            wholeCrude = cut;
                            break;
                        }
                    }

                    if(wholeCrude != null)
                    {
                        if(IsValidPropertyValue(assay.MergedRawData[wholeCrude, api]))
                            fitShiftInputNLA.AddWholeCrude(wholeCrude, assay.MergedRawData[wholeCrude, api].ValueSI);
                    }
                }

                // Create Solver
                IAMOSNonLinearEquationSolver NLAsolver;
                Factory.CreateSolver(fitShiftInputNLA, OutputDevice, out NLAsolver);
                fitShiftInputNLA.SetSolver(NLAsolver);
                retcode = NLAsolver.SolveStep(AMOSSolverDirective.AMOS_START_NEW_SOLUTION, out _);

                while (retcode == AMOS.AMOSretcode.AMOS_IN_PROGRESS)
                {
                    // continue solving
                    retcode = NLAsolver.SolveStep(AMOSSolverDirective.AMOS_CONTINUE_SOLUTION, out _);
                }

                List<double> centroidTemps = new List<double>();
                foreach (var cut in cutsWithValues)
                    centroidTemps.Add(CentroidPoint(assay, cut));

                List<double> microTemps = GetMicroTemps(assay);

                SplinePropertyFinal(assay, _pureIndex + 1, microApi, microTemps, centroidTemps, fitShiftInputNLA.valsArr);
                ((IDisposable)NLAsolver).Dispose();
            }

            ((IDisposable)Factory).Dispose();
            OutputDevice.FlushOutputDevice();
            return true;
        }


        public bool CheckForGCShift(IAfamAssay assay)
        {
            if (assay.IsSingleStream)
                return true;

            return CheckForOldSingleStream(assay);
        }

        public bool CheckForOldSingleStream(IAfamAssay assay)
        {
            if (!CheckForDistillationData(assay))
                return false;

            foreach (var cut in assay.MergedRawData.Cuts.Cuts)
            {
                if (IsWholeCrude(cut))
                    continue;

                foreach (var prop in assay.MergedRawData.ValuesForCut(cut))
                {
                    if (prop.Key.Property.Name.Contains("CutYield"))
                        continue;

                    if (prop.Value == null || prop.Value.VType == AfamValueType.EMPTY || prop.Value.ValueSI == FEMPTY)
                        continue;

                    else
                        return false;
                }
            }


            return true;
        }

        // We assume that the there are at least 3 user given properties that give us enough information to carry out a successful shift.
        public bool CheckForDistillationData(IAfamAssay assay)
        {
            foreach (var cut in assay.DistillationData.Cuts.Cuts)
            {
                if (IsWholeCrude(cut))
                {
                    int counter = 0;
                    foreach (var prop in assay.DistillationData.ValuesForCut(cut))
                    {
                        if (prop.Value == null || prop.Value.VType == AfamValueType.EMPTY || prop.Value.ValueSI == FEMPTY)
                            continue;

                        else counter++;
                    }

                    return counter >= 3;
                }
            }

            return false;
        }
    
        /*
         * This method will take the Gc contribution for initial cuts and then compute a new distribution
         * and new bulk property. This can be used to nullify all the slop in the old cuts.
         */
        public bool DoShiftGCProps(IAfamAssay assay, double[] initCutDens, double[] initCutMW, 
            List<double> GCVol, List<double> GCDensity, List<double> GCMW, double BulkDensity, bool byWt)
        {
            if (assay.IsBackBlend)
                return false;

            if (BulkDensity == FEMPTY || assay.PropertyBulkOptions.GetPropertyOption("StdLiquidDensity") == BulkOption.MassBlend)
                return false;

            if (!CheckForGCShift(assay))
                return false;

            IAMOSNonLinearEquationSolverFactory Factory;
            IAMOSMessagesHandler OutputDevice;

            StartNl2sol(out Factory, out OutputDevice); // load solver
            if (Factory == null)
                return false;

            AMOS.AMOSretcode retcode = (AMOS.AMOSretcode)0;
            ShiftGCDensity myShiftGCDensity = null;
            double[] measYield = GetAfamProps(assay.MicroCuts, "CutYieldByVol");

            myShiftGCDensity = new ShiftGCDensity(this, assay, initCutDens, GCVol, GCDensity, measYield, BulkDensity, GCVol.Count, OutputDevice);

            // Create Solver
            IAMOSNonLinearEquationSolver NLAsolver;
            Factory.CreateSolver(myShiftGCDensity, OutputDevice, out NLAsolver);
            myShiftGCDensity.SetSolver(NLAsolver);
            retcode = NLAsolver.SolveStep(AMOSSolverDirective.AMOS_START_NEW_SOLUTION, out _);

            while (retcode == AMOS.AMOSretcode.AMOS_IN_PROGRESS)
            {
                // continue solving
                retcode = NLAsolver.SolveStep(AMOSSolverDirective.AMOS_CONTINUE_SOLUTION, out _);
            }

            // New bulk properties computed from the new GC distribution.
            List<double> newBulkProp = new List<double>();

            // Calculate new mass fractions and bulk property using new GC distribution.
            PopulateGC(assay, initCutDens, initCutMW, myShiftGCDensity.densDiff, myShiftGCDensity.newGC, GCDensity, GCMW, newBulkProp);

            for (int i = 0; i < myShiftGCDensity.newGC.Count(); i++)
                GCVol[i] = myShiftGCDensity.newGC[i];

            ((IDisposable)NLAsolver).Dispose();

            return true;
        }


        public bool DoShiftSingleGCProp(IAfamAssay assay, string propName, double BulkVal, List<double> cutProp, List<double> GCFrac, List<double> GCPropList)
        {
            IAfamPropertyInstance prop = assay.MicroCuts.Properties.PropertyInstancesForProperty(propName).First();
            IAMOSNonLinearEquationSolverFactory Factory;
            IAMOSMessagesHandler OutputDevice;

            StartNl2sol(out Factory, out OutputDevice); // load solver
            if (Factory == null)
                return false;

            AMOS.AMOSretcode retcode = (AMOS.AMOSretcode)0;
            ShiftOneGCProperty myShiftSingleGC = null;
            myShiftSingleGC = new ShiftOneGCProperty(this, assay, prop, cutProp, GCFrac, GCPropList, BulkVal, GCFrac.Count, OutputDevice);

            // Create Solver
            IAMOSNonLinearEquationSolver NLAsolver;
            Factory.CreateSolver(myShiftSingleGC, OutputDevice, out NLAsolver);
            myShiftSingleGC.SetSolver(NLAsolver);
            retcode = NLAsolver.SolveStep(AMOSSolverDirective.AMOS_START_NEW_SOLUTION, out _);

            while (retcode == AMOS.AMOSretcode.AMOS_IN_PROGRESS)
            {
                // continue solving
                retcode = NLAsolver.SolveStep(AMOSSolverDirective.AMOS_CONTINUE_SOLUTION, out _);
            }

            return true;
        }

        public Dictionary<string, double> GetBulkProperties(IAfamAssay assay)
        {
            Dictionary<string, double> BulkProperties = new Dictionary<string, double>();
            IAfamCutDescription whleCrude = GetWholeCrude(assay);
            if (whleCrude == null)
                return BulkProperties;
            foreach (var parVal in assay.MergedRawData.ValuesForCut(whleCrude))
            {
                if (parVal.Key.Property.Name == "StdLiquidDensity")
                    continue;

                if (parVal.Key.Property.Name.Contains("CutYield"))
                    continue;

                else
                {
                    if (parVal.Value != null && parVal.Value.VType != AfamValueType.EMPTY && parVal.Value.ValueSI != FEMPTY) 
                        BulkProperties.Add(parVal.Key.Property.Name, parVal.Value.ValueSI);
                }
            }

            return BulkProperties;
        }

        /*
         This method will take the bulk properties from UI and will gather a 
         list of predefined component mass/volume selection flow for a petroleum
         component and will use that stream to return the whole table.
         */
        public Dictionary<string, List<double>> GetGCTable(IAfamAssay assay, Dictionary<string, double> BulkProperties) // This is the list of bulk properties
        {
            Dictionary<string, List<double>> GCList = new Dictionary<string, List<double>>(); // This list is for all keys in BulkProperties and all _pureIndex values from GC for this property
            List<string> VolProps = new List<string>();     // Contains all volume fraction properties
            List<string> MassProps = new List<string>();    // Contains all mass fraction properties
            List<string> IndexProps = new List<string>();    // Contains all index properties
            foreach (string key in BulkProperties.Keys)
            {
                if (PureVolume.Contains(key))                // The key is a volume fraction
                    VolProps.Add(key);

                if (PureMass.Contains(key))                  // The key is a mass fraction
                    MassProps.Add(key);

                if (PureIndex.Contains(key))                 // The key is an index 
                    IndexProps.Add(key);
            }


            foreach (var p in BulkProperties)
            {
                GCList.Add(p.Key, new List<double>());
            }

            for (int i = 0; i <= _pureIndex; i++) // The GCList must contain _pureIndex GCs for each of the pure component
            {
                List<double> volBulkCont = new List<double>(VolProps.Count);
                List<double> massBulkCont = new List<double>(MassProps.Count);
                List<double> volBulkSum = new List<double>(VolProps.Count);
                List<double> massBulkSum = new List<double>(MassProps.Count);


                List<double> volIndCont = new List<double>(IndexProps.Count);
                List<double> volIndSum = new List<double>(IndexProps.Count);

                for (int j = 0; j < VolProps.Count; j++)
                {
                    volBulkCont.Add(0);
                    volBulkSum.Add(0);
                }

                for (int j = 0; j < MassProps.Count; j++)
                {
                    massBulkCont.Add(0);
                    massBulkSum.Add(0);
                }
                

                for (int j = 0; j < IndexProps.Count; j++)
                {
                    volIndCont.Add(0);
                    volIndSum.Add(0);
                }

                double sum = 0;


                foreach (var prop in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition")) // Reads the _pureIndex GCs for i'th cut
                {
                    int ind = assay.MicroCuts.Properties.IndexOf(prop);
                    string component = prop.Parameter.StringValue; // Petroleum or petchem component ID

                    if (!petroleumComps.Contains(component)) // Not a petroleum component
                        continue;

                    IAfamComponent p = ComponentList.FindComponent(component); // Load the petroleum component properties (HysysID, MassDense ,...)
                    if(p == null) // Invalid component ID
                        continue;

                    
                    if (p.HysysID < 19999) // This is a normal component
                    {
                        if (assay.MicroCuts[i, ind] == null || assay.MicroCuts[i, ind].VType == AfamValueType.EMPTY || assay.MicroCuts[i, ind].ValueSI == FEMPTY)
                            continue;

                        double cutYield = assay.MicroCuts[i, ind].ValueSI;

                        for (int j = 0; j < volBulkCont.Count; j++)
                        {
                            double parVal = FEMPTY;
                            IAfamPropertyValue pv = p.GetPropertyByName(VolProps[j]); // Gets the petroleumComp properties like MassDens, MW ...
                            if (pv != null && pv.VType != AfamValueType.EMPTY)
                                parVal = pv.ValueSI;

                            if (parVal == FEMPTY) // The component property value was not given
                            {
                                volBulkSum[j] += cutYield; // This amount is inconsistent with the bulk property we have
                                continue;
                            }

                            if (VolProps[j] == "AnilinePoint" || VolProps[j] == "FreezePoint") // These properties are just temperatures that need to be converted to Kelvin
                                parVal += 273.15;

                            volBulkCont[j] += cutYield * parVal;
                        }
                        sum += cutYield; // This volume-fraction on this cut (i) must match the predefined component volume-fraction
                    }
                }

                for (int j = 0; j < volBulkSum.Count; j++) // For all valid properties (MassDense, MW, ...)
                {
                    if (sum == volBulkSum[j])
                        volBulkCont[j] = FEMPTY; // To signify that the property has no values
                    else
                        volBulkCont[j] /= (sum - volBulkSum[j]);
                    if ((VolProps[j] == "AnilinePoint" || VolProps[j] == "FreezePoint") && volBulkCont[j] != FEMPTY)
                        volBulkCont[j] -= 273.15; // back from Kelvin
                }
                sum = 0;

                foreach (var prop in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition")) // Reads the mass composition of _pureIndex GCs for i'th cut
                {
                    int ind = assay.MicroCuts.Properties.IndexOf(prop);
                    string component = prop.Parameter.StringValue; // Petroleum or petchem component ID

                    if (!petroleumComps.Contains(component)) // Not a petroleum component
                        continue;

                    IAfamComponent p = ComponentList.FindComponent(component); // Load the petroleum component properties (HysysID, MassDense ,...)
                    if (p == null) // Invalid component ID
                        continue;

                    
                    if (p.HysysID < 19999) // This is a normal component
                    {
                        if (assay.MicroCuts[i, ind] == null || assay.MicroCuts[i, ind].VType == AfamValueType.EMPTY || assay.MicroCuts[i, ind].ValueSI == FEMPTY)
                            continue;

                        double cutYield = assay.MicroCuts[i, ind].ValueSI; // x_{k,i}
                        for (int j = 0; j < massBulkCont.Count; j++)
                        {
                            double parVal = FEMPTY;
                            IAfamPropertyValue pv = p.GetPropertyByName(MassProps[j]); // Gets the petroleumComp properties like MassDens, MW ...
                            if (pv != null && pv.VType != AfamValueType.EMPTY)
                                parVal = pv.ValueSI;

                            if (parVal == FEMPTY) // The component property value was not given
                            {
                                massBulkSum[j] += cutYield; // This amount is inconsistent with the bulk property we have
                                continue;
                            }

                            massBulkCont[j] += cutYield * parVal;
                        }
                        sum += cutYield; // This volume-fraction on this cut (i) must match the predefined component volume-fraction


                    }
                }

                for (int j = 0; j < massBulkSum.Count; j++) // For all valid properties (MassDense, MW, ...)
                {
                    if (sum == massBulkSum[j])
                        massBulkCont[j] = FEMPTY; // To signify that the property has no values
                    else
                        massBulkCont[j] /= (sum - massBulkSum[j]);
                }
                sum = 0;


                foreach (var prop in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition")) // Reads the _pureIndex GCs for i'th cut
                {
                    int ind = assay.MicroCuts.Properties.IndexOf(prop);
                    string component = prop.Parameter.StringValue; // Petroleum or petchem component ID

                    if (!petroleumComps.Contains(component)) // Not a petroleum component
                        continue;

                    IAfamComponent p = ComponentList.FindComponent(component); // Load the petroleum component properties (HysysID, MassDense ,...)
                    if (p == null) // Invalid component ID
                        continue;

                    
                    if (p.HysysID < 19999) // This is a normal component
                    {
                        if (assay.MicroCuts[i, ind] == null || assay.MicroCuts[i, ind].VType == AfamValueType.EMPTY || assay.MicroCuts[i, ind].ValueSI == FEMPTY)
                            continue;

                        double cutYield = assay.MicroCuts[i, ind].ValueSI; // x_{k,i}

                        for (int j = 0; j < volIndCont.Count; j++)
                        {
                            double parVal = FEMPTY;
                            IAfamPropertyValue pv = p.GetPropertyByName(IndexProps[j]); // Gets the petroleumComp properties like MassDens, MW ...
                            if (pv != null && pv.VType != AfamValueType.EMPTY)
                                parVal = pv.ValueSI;

                            if (parVal == FEMPTY) // The component property value was not given
                            {
                                volIndSum[j] += cutYield; // This amount is inconsistent with the bulk property we have
                                continue;
                            }

                            parVal = ConvertToIndex(parVal, IndexProps[j]);

                            volIndCont[j] += cutYield * parVal;
                        }
                        sum += cutYield; // This volume-fraction on this cut (i) must match the predefined component volume-fraction

                    }
                }

                for (int j = 0; j < volIndSum.Count; j++) // For all valid properties (MassDense, MW, ...)
                {
                    if (sum == volIndSum[j])
                        volIndCont[j] = FEMPTY; // To signify that the property has no values
                    else
                        volIndCont[j] /= (sum - volIndSum[j]);
                }
                sum = 0;

                // We have read the initial GC for the i th cut.
                // Save them in the return list.

                if (i == 0) // We record this list in the assay and will not return it.
                {
                    for (int j = 0; j < VolProps.Count; j++)
                    {
                        var prop = assay.MicroCuts.Properties.PropertyInstancesForProperty(VolProps[j]).First();
                        int ind = assay.MicroCuts.Properties.IndexOf(prop);
                        assay.MicroCuts[0, ind].SetValueSI(volBulkCont[j]);
                    }

                    for (int j = 0; j < MassProps.Count; j++)
                    {
                        var prop = assay.MicroCuts.Properties.PropertyInstancesForProperty(MassProps[j]).First();
                        int ind = assay.MicroCuts.Properties.IndexOf(prop);
                        assay.MicroCuts[0, ind].SetValueSI(massBulkCont[j]);
                    }

                    for (int j = 0; j < IndexProps.Count; j++)
                    {
                        var prop = assay.MicroCuts.Properties.PropertyInstancesForProperty(IndexProps[j]).First();
                        double val = ConvertFromIndex(volIndCont[j], IndexProps[j]);
                        int ind = assay.MicroCuts.Properties.IndexOf(prop);
                        assay.MicroCuts[0, ind].SetValueSI(val);
                    }
                }
                
                else
                {
                    for (int j = 0; j < VolProps.Count; j++)
                    {
                        GCList[VolProps[j]].Add(volBulkCont[j]);
                    }

                    for (int j = 0; j < MassProps.Count; j++)
                    {
                        GCList[MassProps[j]].Add(massBulkCont[j]);
                    }

                    for (int j = 0; j < IndexProps.Count; j++)
                    {
                        GCList[IndexProps[j]].Add(volIndCont[j]);
                    }
                }

            }

            return GCList;
        }
    }
}
