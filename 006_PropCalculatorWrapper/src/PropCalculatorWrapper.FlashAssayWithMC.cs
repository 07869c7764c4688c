using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    ///  This code consists of all the necessary code for the Prop Calculator wrapper
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region Distillation Shift

        /// <summary>
        /// gets all the Indexes of the prop instance whose values are available as the input and calls the new solver
        /// which calls the relative chi squared method 
        /// once the Distillation is shifted it returns back to the main solver and replaces the new distillation values to the main assay
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="BulkInput"></param>
        /// <returns></returns>
        private bool DoShiftDistillation(IAfamAssay assay, Dictionary<IAfamPropertyInstance, double> BulkInput)
        {
            var bRetVal = false;
            AMOS.IAMOSNonLinearEquationSolverFactory solverFactory = null;
            AMOS.IAMOSMessagesHandler messageHandler = null;
            FitShiftDistNLA shiftDestSolver = null;

            var solveStepIterationCount = 0;
            AMOS.IAMOSNonLinearEquationSolver solver;

            var propValCount = 0;
            // This counts bulk inputs whose property already has a usable value in the assay.
            // Null, NULL type, FEMPTY and NaN are not counted.
            for (var i1 = 0; i1 < BulkInput.Count; i1++)
            {
                // Check if the value is availble.
                var item = BulkInput.ElementAt(i1).Key;
                double val = BulkInput.ElementAt(i1).Value;

                var propVal = assay.BulkProperty(item);
                if (propVal == null ||
                    propVal.VType == AfamValueType.AfamValueNULL ||
                    propVal.ValueSI== FEMPTY ||
                    double.IsNaN(propVal.ValueSI)
                    ) continue;
                propValCount++;
            }

            // No data to fit - no calculation can be done.
            if (propValCount == 0) return false;

            //Create the Solver Object
            StartNl2sol(out solverFactory, out messageHandler);
            if (solverFactory == null) return false;
            shiftDestSolver = new FitShiftDistNLA(this, assay, BulkInput, messageHandler);
            solverFactory.CreateSolver(shiftDestSolver, messageHandler, out solver);
            // The NLA object is created before the solver and needs the solver handed back to it
            // before SolveStep is called.
            shiftDestSolver.SetSolver(solver);

            // carry out iterations 
            AMOS.AMOSretcode retcode = solver.SolveStep(AMOS.AMOSSolverDirective.StartSolve, out solveStepIterationCount);
            // The loop keeps going while the solver asks for another iterate and stops on any
            // other return code.
            while (retcode == AMOS.AMOSretcode.NewIterate)
            {
                retcode = solver.SolveStep(AMOS.AMOSSolverDirective.Continue, out solveStepIterationCount);
            }
            // We do not check that retcode is Solved, because we want whatever the solver has culculate anyway
            if (retcode != AMOS.AMOSretcode.Solved)  messageHandler.WriteToOutputDevice(string.Format( " DoShiftDist: failed to convrge\n") );

            ((IDisposable) solver).Dispose();
            // Let the ouput channel to flush in the file - just in case the client didn't do it
            messageHandler.FlushOutputDevice();
            // AMOS objects should be Disposed during normal process execution 
            if (solverFactory != null)
            {
                ((IDisposable) solverFactory).Dispose();
            }

            // Do not update the assay because if a calacluated value > 5% than the measured value.
            bool FitIsGood = true;
            for (var i1 = 0; i1 < BulkInput.Count; i1++)
            {
                // Check if the value is availble.
                var item = BulkInput.ElementAt(i1).Key;
                double val = BulkInput.ElementAt(i1).Value;

                var propVal = assay.BulkProperty(item);
                if (propVal == null ||
                    propVal.VType == AfamValueType.AfamValueNULL ||
                    propVal.ValueSI == FEMPTY ||
                    double.IsNaN(propVal.ValueSI)
                    ) continue;
                // This is the percent error against the input value. An assay 850 against an input
                // 800 gives 6.25. Only names containing "StdLiquidDensity" can fail the fit. A
                // zero input gives Infinity, which fails, or NaN when both are zero, which passes.
                double dRelativeError = 100.0 * Math.Abs((propVal.ValueSI - val) / val);
                if (dRelativeError > 5.0 && item.Property.Name.Contains("StdLiquidDensity"))
                    FitIsGood = false;
            }
            bRetVal = FitIsGood;
            return bRetVal;
        }

        #endregion

        /// <summary>
        /// Adds the Liquid Density Property to the Input Assay Data, Adds a Whole Crude Cut if it's not available,
        /// adds the Whole Crude Flash Assay to the assay with the Crude properties that are off the cuts, Sets all
        /// the regression values, Characterizes the oil assay and extracts the Nbp - Dendity column and adds that 
        /// to the Oil assay.
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="BulkInput"></param>
        /// <param name="DistInput"> </param>
        /// <returns></returns>
        private bool FlashAssayWithMC(IAfamAssay assay, Dictionary<IAfamPropertyInstance, double> BulkInput, Dictionary<IAfamPropertyInstance, double> DistInput)
        {
            var bRetVal = true;
            var mergedData = assay.MergedRawData;

            // Based on the IIntegratedDataEditor.SaveDataAndQuit code to add a whole-crude cut.
            IAfamCutDescription cut = null;
            // With no break, the last cut that matches is used.
            for (int i = 0; i < mergedData.Cuts.Cuts.Count(); i++)
                if (IsWholeCrudeForTheCut(mergedData.Cuts.Cuts.ElementAt(i)))
                {
                    cut = mergedData.Cuts.Cuts.ElementAt(i);
                }
            if (cut == null)
            {
                cut = mergedData.Cuts.CreateCut();
                cut.Name = "WholeCrude";
                cut.LowerTemperature.ValueSI = IBP;
                cut.UpperTemperature.ValueSI = FBP;
            }

            var lOilCount = 0;
            for (var i = 0; i < BulkInput.Count(); i++)
            { 
                var item = BulkInput.ElementAt(i).Key;
                var val = BulkInput.ElementAt(i).Value;

                // Entries with a null Property skip this filter. They are dropped at the creation
                // step only if they are not already in the table.
                if (item.Property != null)
                    if (!IsSupportMCProperty(item.Property.Name)) continue;
         
                var valSI = BulkInput.ElementAt(i).Value;

                // get the property instance with appropriate property definition
                var n = assay.MergedRawData.Properties.IndexOf(item);
              
                // because we can load from /save to database any new defined properties can be added toassay
                if (n < 0)
                {
                    var propInstWithDifferentUnit = GetPropInstWithDifferentUnit(item, assay.MergedRawData);
                    if (propInstWithDifferentUnit == null) //create a new property instance
                    {
                        if (item.Property == null) continue;
                        var newPropInst = assay.MergedRawData.Properties.CreatePropertyInstance(item.Property.Name);
                        if (item.Parameter != null)
                        {
                            if (item.Parameter.VType == AfamValueType.AfamValueREAL)
                               newPropInst.Parameter.SetValueSI(item.Parameter.ValueSI, false);
                        }
                    }
                    else //this case when some one delitrently changes the unit in assay expert and we don't want to see this
                    {
                        //let's change the instance
                        item = propInstWithDifferentUnit;
                    }
                }
                if (assay.MergedRawData[cut, item] == null) //In case the property was not found, create it
                {
                    var value = assay.MergedRawData.CreateAt(cut, item);
                    value.SetValueSI(valSI, false);
                }
                else assay.MergedRawData[cut, item].SetValueSI(valSI, false);
                lOilCount++;
            }

            // Check if Dist. data is given, 
            // and update Flash Assay's Dist. table. 
            var distCount = 0;
            // Only the first cut of the flash distillation table is counted.
            var distCut = assay.FlashAssay.DistillationTable.Cuts.Cuts.FirstOrDefault();
            if (distCut != null)
            {
                // Check how many properties were given for the Distillation Curve.
                var distCutProps = assay.FlashAssay.DistillationTable.ValuesForCut(distCut);
                foreach (var argkeyValue in distCutProps)
                {
                    var propVal = argkeyValue.Value;
                    if (propVal.VType == AfamValueType.AfamValueNULL)
                        continue;
                    distCount++;
                }
            }

            // Reset all the existing dist values in TP assay
            var copyDistTab = assay.DistillationData.CopyTable();
         
            // Fewer than 4 non-NULL points leaves the existing distillation data in place for
            // characterization.
            if (distCount >= 4)
            {
                assay.DistillationData.Reset();
                assay.DistillationData.Merge(assay.FlashAssay.DistillationTable);
                
            }

            // Quit if both tables have no data.
            if (lOilCount == 0 && distCount == 0) return false;
                assay.FlashAssay.bFlashAssayInputExist = true;
                if (assay.IsFromLibrary)
                    assay.IsEditInput = true;

                // Set Regression params.
                assay.MolChar.EnableRegression = true;

            // set makes sense is only the master data was not set already
                for (var i = 0; i < assay.MolChar.ListClassWeight.Count(); i++)
                {
                    // Class weights with a positive parameter are switched on for regression. The
                    // others keep their current flag.
                    if (!assay.MolChar.ListClassWeight[i].MCToBeRegressed && assay.MolChar.ListClassWeight[i].MCParamValue>0)
                        assay.MolChar.ListClassWeight[i].MCToBeRegressed = true;
                }

                // All molecular-distribution parameters are taken out of regression.
                for (var i = 0; i < assay.MolChar.ListMolDistribution.Count(); i++)
                {
                    if (assay.MolChar.ListMolDistribution[i].Parameter1 != null &&
                        assay.MolChar.ListMolDistribution[i].Parameter1.MCToBeRegressed)
                        assay.MolChar.ListMolDistribution[i].Parameter1.MCToBeRegressed = false;
                    if (assay.MolChar.ListMolDistribution[i].Parameter2 != null &&
                        assay.MolChar.ListMolDistribution[i].Parameter2.MCToBeRegressed)
                        assay.MolChar.ListMolDistribution[i].Parameter2.MCToBeRegressed = false;
                }
                var bViscosity = false;
                // Viscosity regression is on only if some bulk input name contains "Viscosity".
                // Otherwise it is switched off.
                for (var i = 0; i < BulkInput.Count(); i++)
                {
                    if (BulkInput.ElementAt(i).Key.Property == null) continue;
                    var propName = BulkInput.ElementAt(i).Key.Property.Name;
                    if (propName.Contains("Viscosity")) bViscosity = true;
                }
                if (bViscosity)
                {
                    for (var i = 0; i < assay.MolChar.ListViscosity.Count; i++)
                    {
                        if (!assay.MolChar.ListViscosity[i].MCToBeRegressed) assay.MolChar.ListViscosity[i].MCToBeRegressed = true;
                    }
                }
                else 
                {
                    for (var i = 0; i < assay.MolChar.ListViscosity.Count; i++)
                    {
                        if (assay.MolChar.ListViscosity[i].MCToBeRegressed) assay.MolChar.ListViscosity[i].MCToBeRegressed = false;
                    }
                }

                // Unselect all old properties.
                foreach (var t in assay.MergedRawData.Properties.PropertyInstances)
                {
                    // VSO 10211
                    if (t.Property == null || string.IsNullOrEmpty(t.Property.Name))
                    {
                        continue;
                    }
                    if (IsSupportMCProperty(t.Property.Name))
                        assay.MolChar.SetRegressionData(t.Property.Name, 3);
                }
            // For the PropCalculator interface , the solver provides an initial estimate whch
            // serves as a "measurement" for all the properties calculated by the method. 
                for (var i = 0; i < BulkInput.Count(); i++)
                { 
                    // Make selected Properties w/ a factor of 1.
                    if (BulkInput.ElementAt(i).Key.Property == null) continue;
                var propName = BulkInput.ElementAt(i).Key.Property.Name;
                  assay.MolChar.SetRegressionData(propName, 1);
                }

                // Select Distillation Curve with a Factor.
                if (DistInput.Count() > 0)
                {
                    // Only the first distillation input decides between volume and weight yield.
                    if (DistInput.ElementAt(0).Key.Property.Name.Contains("Vol"))
                    {
                        assay.MolChar.SetRegressionData("CutYieldByVol", 0.1);
                    }
                    else
                    {
                        assay.MolChar.SetRegressionData("CutYieldByWt",0.1);
                    }
                }
                // Characterize the fake crude assay
                assay.Characterize2();

              // This undoes the swap made before characterization. The original distillation data
              // comes back only when it was replaced, that is, when there were at least 4 points.
              if (distCount >= 4)
                {
                    assay.DistillationData.Reset();
                    assay.DistillationData.InitializeOther(copyDistTab, assay);
                }
            return bRetVal;
        }

        /// <summary>
        /// this method is to get the same root term of a given AfamPropertyInstance with a differnct name and different unit
        /// </summary>
        /// <param name="piUnitIn"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        private IAfamPropertyInstance GetPropInstWithDifferentUnit(IAfamPropertyInstance piUnitIn, IAfamPropertiesForCutsTable table)
        {
            IAfamPropertyInstance pi = null;
            if (piUnitIn == null) return null;
            if(piUnitIn.Property==null) return null;

            var index = -1;
            // some times users load their own unit and and change the assay expert unit
            // in this case the name of the property instance is the same but unit is different
            // the following code return the property instance with the same property instance name
            foreach (var t in table.Properties.PropertyInstances)
            {
                var tName = string.Empty;
                if (t != null && t.Property != null) tName = t.Property.Name;
                if (piUnitIn.Property.Name.Equals(tName)){
                    index = table.Properties.IndexOf(t); 
                } 
            }

            if (index<0) return null;
            var piTmp =  table.Properties.PropertyInstances.ElementAt(index);

            // Only instances with no parameter and no method qualify. If the unit name is the
            // same, the result is null and the caller creates a new instance.
            if (piUnitIn.Parameter == null && string.IsNullOrEmpty(piUnitIn.Method))
            {
                if (piUnitIn.UnitValue != null && piTmp.UnitValue != null)
                {
                    if (!piUnitIn.UnitValue.Name.Equals(piTmp.UnitValue.Name))
                    {
                        pi = piTmp;
                    }
                }
            }
           return pi;
        }


        /// <summary>
        ///  Adjusts the density of very light cuts to GC input density
        /// </summary>
        /// <param name="Assay"></param>
        /// <param name="ByWt"></param>
        /// <param name="ByVol"></param>
        private void MatchLightEndDensity(IAfamAssay Assay, bool ByWt, bool ByVol)
        {
            var       nIterCount = 0;
            const int  Nmax = 5;
            const double Tol = 0.1 ;
            var ndensityIndex = FindPropertyIndex(Assay.MicroCuts.Properties, "StdLiquidDensity");
            if (ndensityIndex < 0) return;

            // ByWt takes precedence over ByVol, and the density is set in a single step with no
            // iteration. Only a non-NULL cell with a positive GC density is overwritten.
            if (ByWt)
            {
                var b = false;
                double dDens;
                try
                {
                    b = getGCdensity(Assay, out dDens);
                }
                catch (Exception)
                {
                    return;
                }
                if (!b) return;
                if (Assay.MicroCuts[0, ndensityIndex].VType != AfamValueType.AfamValueNULL && dDens >0) Assay.MicroCuts[0, ndensityIndex].ValueSI = dDens;
            }
            else if (ByVol)
            {
                while (nIterCount < Nmax)
                {
                    double dCurrentDendity = 0;
                    if (Assay.MicroCuts[0, ndensityIndex].VType != AfamValueType.AfamValueNULL)
                    dCurrentDendity = Assay.MicroCuts[0, ndensityIndex].ValueSI;
                    CalculateCutYieldByWt(Assay);
                    double dDens = dCurrentDendity;
                    var b = false;
                    try
                    {
                        b = getGCdensity(Assay, out dDens);
                    }
                    catch (Exception)
                    {
                        // b stays false here, so the method returns at the next check without
                        // recalculating.
                        dDens = dCurrentDendity;
                    }
                    if (!b) return;
                    if (Math.Abs(dCurrentDendity - dDens) < Tol )
                    {
                        break;
                    }
                    // The iteration is a fixed point. Weight yields come from the current density,
                    // then the GC density from those yields. It stops when the change is under Tol
                    // or after Nmax (5) passes. If the cell is NULL, the current density stays 0
                    // and is never updated.
                    if (Assay.MicroCuts[0, ndensityIndex].VType != AfamValueType.AfamValueNULL) 
                    Assay.MicroCuts[0, ndensityIndex].ValueSI = dDens;
                    nIterCount++;
                }
                // The last density write comes after the last yield calculation, so weight yields
                // are recalculated once more.
                CalculateCutYieldByWt(Assay);
                return;
            }
        }
        /// <summary>
        /// Uses the GC input yield as the yield of the light end cut
        /// </summary>
        /// <param name="Assay"></param>
        /// <param name="ByWt"></param>
        /// <param name="ByVol"></param>
        /// <returns></returns>
        private bool UseGCInputAsLightEndCut(IAfamAssay Assay, bool ByWt, bool ByVol)
        {
            var n = Assay.MicroCuts.Cuts.Cuts.Count();
            var DTTras = new List<double>();
            var DTTrasInput = new List<double>();
            var DTT = new List<double>();
            double dGCInputYield = 0;

            // ByWt takes precedence. A GC yield of zero or below leaves the micro-cuts unchanged.
            if (ByWt) dGCInputYield = GetGCInputYield(Assay, true);
            else if (ByVol) dGCInputYield = GetGCInputYield(Assay, false);

            if (dGCInputYield <= 0) return false;

            IEnumerable<IAfamPropertyInstance> CutYieldPropInst=null;
            if (ByWt) CutYieldPropInst = Assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            else if (ByVol) CutYieldPropInst = Assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");

            var dfirst = 0.0;
            // Yields are percentages turned into cumulative fractions. For 2, 3 and 5 % the values
            // are 0.02, 0.05, 0.10. Cells that are not REAL are skipped, so list positions need
            // not match micro-cut indices.
            if (CutYieldPropInst!=null && CutYieldPropInst.Count() > 0 )
                {
                    var icutYield = Assay.MicroCuts.Properties.IndexOf(CutYieldPropInst.First ());
                    for (var i = 0; i < n; i++)
                        {
                        if (Assay.MicroCuts[i, icutYield].VType == AfamValueType.AfamValueREAL) 
                            {
                                var dAccumulate = Assay.MicroCuts[i, icutYield].ValueSI / 100.0;
                                dfirst += dAccumulate;
                                DTTrasInput.Add(dfirst);
                                var dtp = Assay.MicroCuts.Cuts.Cuts.ElementAt(i).UpperTemperature.ValueSI;
                                DTT.Add(dtp);
                                DTTras.Add(dtp);
                            }
                    }
                }

            if (DTTrasInput.Count == 0) return false;
         
            // MaxCurLimit
            if (DTTrasInput[0] >= dGCInputYield)
            {
                DTTrasInput[0] = dGCInputYield;
            }
            else // find sublineare range
            {
                var icrossInd = 0;
                var DtransRange = 0.0;
                for (var i = 0; i < DTTrasInput.Count; i++)
                    if (DTTrasInput[i] >= dGCInputYield)
                    {
                        icrossInd = i;
                        DtransRange = DTTrasInput[i] - dGCInputYield;
                        break;
                    }
                for (var i = 0; i < icrossInd; i++)
                {
                    // This builds a linear ramp from the GC yield up to the first point that
                    // reaches it. For GC 0.08 and cumulative values 0.02, 0.05, 0.10: icrossInd is
                    // 2 and DtransRange is 0.02, giving 0.08, 0.09, 0.10. If no point reaches the
                    // GC yield, icrossInd stays 0 and nothing changes.
                    DTTrasInput[i] = dGCInputYield + i * DtransRange / icrossInd;
                }
            }

            GetMicroCutYieldFromCutYield(Assay, DTT, ByWt, ByVol,
                                        DTTras, DTTrasInput);

            if (CutYieldPropInst != null && CutYieldPropInst.Count() > 0)
            {
                var icutYield = Assay.MicroCuts.Properties.IndexOf(CutYieldPropInst.First());
                var dLightEndCutYield = dGCInputYield;
                // The light-end cut takes the GC yield in percent. Its previous fraction is kept
                // in order to redistribute the difference.
                if (Assay.MicroCuts[0, icutYield].VType == AfamValueType.AfamValueREAL)
                {
                    dLightEndCutYield = Assay.MicroCuts[0, icutYield].ValueSI / 100.0;
                    Assay.MicroCuts[0, icutYield].ValueSI = dGCInputYield * 100.0;
                }
                // This is a fraction, since both terms were divided by 100. If cut 0 is not REAL,
                // the delta is 0.
                var dDelta = dLightEndCutYield - dGCInputYield;
                var ipoints = 0;
                for (var i = 1; i < n; i++)
                {
                    if (Assay.MicroCuts[i, icutYield].VType == AfamValueType.AfamValueREAL) 
                    {
                        if (Assay.MicroCuts[i, icutYield].ValueSI > 0) ipoints++;
                    }
                }
                var dpoints = 0.0;
                // The change to the light-end cut is spread in equal percentage steps over the
                // later cuts with positive yield, which keeps the total. For example, 5 % cut to 3
                // % gives +0.5 per cut over 4 cuts. With one or no such cut, nothing is
                // redistributed.
                if (ipoints > 1) dpoints = dDelta / ipoints * 100.0;
                for (var i = 1; i < n; i++)
                {
                    if (Assay.MicroCuts[i, icutYield].VType == AfamValueType.AfamValueREAL)
                    {
                        if (Assay.MicroCuts[i, icutYield].ValueSI > 0) Assay.MicroCuts[i, icutYield].ValueSI += dpoints;
                    }
                }
              }
            return true;
        }
    }
}
