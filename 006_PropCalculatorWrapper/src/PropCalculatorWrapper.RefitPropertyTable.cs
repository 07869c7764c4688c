/*
 * Moves per-cut property data of an assay from one cut set to another and sums or balances
 * component compositions within cuts. RefitPropertyTableCSV drives the main path. It takes
 * temperature points for each cut from GetCutPoints, which uses LastCut to find the top cut, and
 * gathers the old table's non-empty values for each property. It interpolates those values onto
 * the new points through SplineToNewCompList and writes them into the new table, blanking values
 * outside the property's limits or inside ranges that had no data in the old table. It also
 * rebuilds _refsysIDs and _refsysNames from _refsysMap and hands both to the assay at the end;
 * BalancePropetyTableMole and CalcNaphthenes read the micro-cut table cell by cell, and
 * BlendLinearProperty is a standalone weighted average that treats FEMPTY as missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region CalculateProperty function overloads
        #endregion

        #region Special calculator
        /// <summary>
        /// For each cut of the assay's RefSYS table and each naphthene group from C6 to C11 in
        /// turn, adds up the SI values that CalculateProperty yields for the MassComposition
        /// instances whose string parameter equals a component name in that group. The running
        /// total restarts at zero for every cut, and the six group passes repeat the same loop with
        /// only the group name changed.
        /// </summary>
        void CalcNaphthenes(IAfamAssay assay)
        {
            // Cuts come from the RefSYS table while the composition instances come from the
            // micro-cut table; CalculateProperty receives both the cut and the instance.
            IAfamPropertiesForCutsTable table = assay.RefSYSPropertyTable;
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
                {
                double value = 0;
                // Matching is by exact string equality between the instance parameter and the
                // component name, so a component with no MassComposition instance adds nothing,
                // and two instances with the same parameter would both be added.
                foreach (IAfamComponent comp in ComponentList.ComponentsByGroup("C6-Naphthene"))
                {
                    foreach (IAfamPropertyInstance propInstance in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
                    {
                        if (propInstance.Parameter.StringValue == comp.Name)
                        {
                            IAfamPropertyValue val = propInstance.CreatePropertyValue();
                            // A value counts only when CalculateProperty returns true and the
                            // filled value is neither invalid nor FEMPTY.
                            if (CalculateProperty(assay, cut, propInstance, val))
                                if (val.VType != AfamValueType.eAFAM_VT_INVALID && val.ValueSI != FEMPTY)
                                    value += val.ValueSI;
                        }
                    }
                }
            }
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                double value = 0;
                foreach (IAfamComponent comp in ComponentList.ComponentsByGroup("C7-Naphthene"))
                {
                    foreach (IAfamPropertyInstance propInstance in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
                    {
                        if (propInstance.Parameter.StringValue == comp.Name)
                        {
                            IAfamPropertyValue val = propInstance.CreatePropertyValue();
                            if (CalculateProperty(assay, cut, propInstance, val))
                                if (val.VType != AfamValueType.eAFAM_VT_INVALID && val.ValueSI != FEMPTY)
                                    value += val.ValueSI;
                        }
                    }
                }
            }
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                double value = 0;
                foreach (IAfamComponent comp in ComponentList.ComponentsByGroup("C8-Naphthene"))
                {
                    foreach (IAfamPropertyInstance propInstance in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
                    {
                        if (propInstance.Parameter.StringValue == comp.Name)
                        {
                            IAfamPropertyValue val = propInstance.CreatePropertyValue();
                            if (CalculateProperty(assay, cut, propInstance, val))
                                if (val.VType != AfamValueType.eAFAM_VT_INVALID && val.ValueSI != FEMPTY)
                                    value += val.ValueSI;
                        }
                    }
                }
            }
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                double value = 0;
                foreach (IAfamComponent comp in ComponentList.ComponentsByGroup("C9-Naphthene"))
                {
                    foreach (IAfamPropertyInstance propInstance in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
                    {
                        if (propInstance.Parameter.StringValue == comp.Name)
                        {
                            IAfamPropertyValue val = propInstance.CreatePropertyValue();
                            if (CalculateProperty(assay, cut, propInstance, val))
                                if (val.VType != AfamValueType.eAFAM_VT_INVALID && val.ValueSI != FEMPTY)
                                    value += val.ValueSI;
                        }
                    }
                }
            }
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                double value = 0;
                foreach (IAfamComponent comp in ComponentList.ComponentsByGroup("C10-Naphthene"))
                {
                    foreach (IAfamPropertyInstance propInstance in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
                    {
                        if (propInstance.Parameter.StringValue == comp.Name)
                        {
                            IAfamPropertyValue val = propInstance.CreatePropertyValue();
                            if (CalculateProperty(assay, cut, propInstance, val))
                                if (val.VType != AfamValueType.eAFAM_VT_INVALID && val.ValueSI != FEMPTY)
                                    value += val.ValueSI;
                        }
                    }
                }
            }
            foreach (IAfamCutDescription cut in table.Cuts.Cuts)
            {
                double value = 0;
                foreach (IAfamComponent comp in ComponentList.ComponentsByGroup("C11-Naphthene"))
                {
                    foreach (IAfamPropertyInstance propInstance in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
                    {
                        if (propInstance.Parameter.StringValue == comp.Name)
                        {
                            IAfamPropertyValue val = propInstance.CreatePropertyValue();
                            if (CalculateProperty(assay, cut, propInstance, val))
                                if (val.VType != AfamValueType.eAFAM_VT_INVALID && val.ValueSI != FEMPTY)
                                    value += val.ValueSI;
                        }
                    }
                }
            }
        }
        #endregion

        #region public methods
              

        #endregion // end public

        #region private methods
        // special balance for Assay 
        // should balance property table with CutYieldByWt and have MolecularWeight and StdLiquidDensity
        // changes: VolumeComposition, CutYieldByWt
        // INPUT: cut mass yield, std liquid density
        // used parameters: StdLiquidDensity, MolecularWeight
        void BalancePropetyTableMole(IAfamAssay assay)
        {
            // Walks the micro cuts, sums each cut's VolumeComposition values for pure petroleum
            // components, and picks a balance by how close that sum is to 1. A sum within 0.001 of
            // 1 gets a full pure-mole balance. A sum above 0.001 but under 1 gets a partial
            // balance, which also needs the cut's total StdLiquidDensity and MolecularWeight to be
            // positive. Example: a sum of 0.6 gives |1 - 0.6| = 0.4 < 0.999, so the partial path
            // runs.
            double[] massYield = GetAfamProps(assay.MicroCuts, "CutYieldByWt");
            // TOLERANCE sets both how near to 1 counts as fully pure and how far above 1 the sum
            // may go before the method stops; OVERFILL, 0.999, bounds the partial case from the
            // other side.
            double TOLERANCE = 0.001;
            double OVERFILL = 1 - TOLERANCE; 

            // First() throws InvalidOperationException when the table has no StdLiquidDensity or
            // MolecularWeight instance, so both must exist before this runs. The two column
            // indexes are looked up once and reused for every cut.
            int idxSLD = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First());
            int idxMW = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight").First());
            int iCut = 0;
            foreach (IAfamCutDescription cutDescr in assay.MicroCuts.Cuts.Cuts)
            {
                // The cut's position in the cut set indexes both massYield and the table rows, so
                // massYield must be in the same order as MicroCuts.Cuts.
                int iCutIdx = assay.MicroCuts.Cuts.IndexOf(cutDescr);
                double purePropSum = 0; 
                foreach (IAfamPropertyInstance propInstance in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
                {
                    int iProp = assay.MicroCuts.Properties.IndexOf(propInstance);
                    string propStrVal = propInstance.Parameter.StringValue;
                    IAfamComponent comp = ComponentList.FindComponent(propStrVal);
                    // A column is counted only when its parameter names a known component that is
                    // also in petroleumComps and has a HysysID below 19999, and its cell holds a
                    // valid, non-FEMPTY value.
                    if (comp == null) continue; // skip pseudos
                    if (!petroleumComps.Contains(propStrVal)) continue;
                    if (comp.HysysID >= 19999) continue; // skip pseudos by id
                    if (assay.MicroCuts[iCutIdx, iProp] == null || assay.MicroCuts[iCutIdx, iProp].VType == AfamValueType.eAFAM_VT_INVALID || assay.MicroCuts[iCutIdx, iProp].ValueSI == FEMPTY)
                        continue;
                    double val = assay.MicroCuts[iCutIdx, iProp].ValueSI;
                    purePropSum += val;
                }
                // A sum above 1.001 ends the whole method, leaving this cut and every later cut
                // unbalanced; for example, 1.002 returns at once.
                if (purePropSum > 1 + TOLERANCE)
                    return;
                // Cuts with zero or negative mass yield are left as they are, and the loop moves
                // to the next cut.
                if (massYield[iCutIdx] > 0)
                {
                    // Example: a sum of 0.9995 gives |1 - 0.9995| = 0.0005 < 0.001, so the cut is
                    // balanced as fully pure with a target of 1. A sum at or below 0.001 fails
                    // both tests and breaks out of the loop, so later cuts are not balanced.
                    if (Math.Abs(1 - purePropSum) < TOLERANCE)
                        BalancePureMoles(assay, iCutIdx, 1, true);
                    else if (Math.Abs(1 - purePropSum) < OVERFILL)
                    {
                        double cutSLD = PureDensity(assay, iCutIdx, true);
                        double totalSLD = assay.MicroCuts[iCutIdx, idxSLD].ValueSI;
                        // A non-positive total density or molecular weight returns from the method
                        // rather than skipping the cut, so later cuts are not processed either.
                        if (totalSLD <= 0) return;
                        double pureMW = PureMolWt(assay, iCutIdx);
                        double pureMW_V = PureMolWtByVol(assay, iCutIdx);
                        double totalMW = assay.MicroCuts[iCutIdx, idxMW].ValueSI;
                        if (totalMW <= 0) return;
                        // BalancePartialPure receives the pure-component density and molecular
                        // weight for the cut together with the cut totals read just above.
                        double balSci = BalancePartialPure(assay, iCutIdx, cutSLD, pureMW, totalSLD, totalMW, true);
                    }
                    else
                        break;

                }

            }
        }


        /// <summary>
        /// Returns one x value per cut for interpolation, in cut-set order. With useNBP the value
        /// is the cut's upper temperature; otherwise it is the cut's midpoint, so a 100 to 150 cut
        /// gives 125. The top cut found by LastCut is cut off at finalBP when its lower temperature
        /// is below finalBP: a 500 to 900 cut with finalBP 700 gives 700 by NBP or 600 by midpoint.
        /// If its lower bound is already at or above finalBP, the cut's own bounds are used. An
        /// empty cut set gives an empty list.
        /// </summary>
        List<double> GetCutPoints(IAfamCutSet cutSet, bool useNBP, double finalBP)
        {
            List<double> cutPoints = new List<double>();
            IAfamCutDescription lastCut = LastCut(cutSet);
            double epsilon = 0.1;
            if (useNBP)
            {
                foreach (IAfamCutDescription cut in cutSet.Cuts)
                {
                    if (cut.Equals(lastCut))
                    {
                        if (cut.LowerTemperature.ValueSI < finalBP)
                            cutPoints.Add(finalBP);
                        else
                            cutPoints.Add(cut.UpperTemperature.ValueSI);
                    }
                    else
                        cutPoints.Add(cut.UpperTemperature.ValueSI);
                }
            }
            else
            {
                foreach (IAfamCutDescription cut in cutSet.Cuts)
                {
                    if (cut.Equals(lastCut))
                    {
                        if (cut.LowerTemperature.ValueSI < finalBP)
                            cutPoints.Add((cut.LowerTemperature.ValueSI + finalBP) / 2);
                        else
                            cutPoints.Add((cut.LowerTemperature.ValueSI + cut.UpperTemperature.ValueSI) / 2);
                    }
                    else
                        cutPoints.Add((cut.LowerTemperature.ValueSI + cut.UpperTemperature.ValueSI) / 2);
                }
            }
            return cutPoints;
        }


        /// <summary>
        /// Scans the cuts in order and moves to a cut whenever its upper temperature is at or above
        /// the current pick's lower temperature, so for cuts sorted by rising temperature it lands
        /// on the final one. Returns null for an empty cut set. GetCutPoints compares the result
        /// with Equals, so it is one of the same cut objects.
        /// </summary>
        IAfamCutDescription LastCut(IAfamCutSet cutSet)
        {
            IAfamCutDescription lastCut = null;
            foreach (IAfamCutDescription cut in cutSet.Cuts)
            {
                if (lastCut == null)
                    lastCut = cut;
                else
                {
                    if (cut.UpperTemperature.ValueSI >= lastCut.LowerTemperature.ValueSI)
                        lastCut = cut;
                }
            }
            return lastCut;
        }

        #region Blending distillation

        /// <summary>
        /// Refits every property instance of oldTable onto the cuts of newTable, creating missing
        /// instances in newTable, and returns true. Each property becomes a list of (cut
        /// temperature, value) points, which are interpolated to newTable's cut points and written
        /// cell by cell, creating cells as needed. oldSumPure and the total of the assay's
        /// PureRefsysCompProps are the starting offsets of the cumulative CutYieldByMol sums for
        /// the old and new tables. useNBP selects upper-temperature points instead of midpoints.
        /// </summary>
        public bool RefitPropertyTableCSV(IAfamAssay assay, IAfamPropertiesForCutsTable oldTable,
           IAfamPropertiesForCutsTable newTable, double oldSumPure, bool useNBP)
        {
            double epsilon = 0.1;
            // _refsysMap must be filled before the lookups below; RestoreIDs is called only when
            // it or _refSYSprops is null.
            if (_refSYSprops == null || _refsysMap == null)
                RestoreIDs();

            // Both maps are rebuilt from scratch on every call and hold only the instances found
            // in _refsysMap during this call.
            _refsysIDs = new Dictionary<int, IAfamPropertyInstance>();
            _refsysNames = new Dictionary<string, IAfamPropertyInstance>();

            // These points, one per new cut, are the x values at which every interpolated property
            // is evaluated, except CutYieldByMol, which uses NBP points.
            List<double> newCutPoints = GetCutPoints(newTable.Cuts, useNBP, assay.FinalBoilingPoint.ValueSI); // tbp cuts or newTable cut values
            double newSumPure = 0.0;
            // newSumPure is the starting offset for the new CutYieldByMol cumulative curve; with
            // no pure entries it is 0.
            foreach (double d in assay.PureRefsysCompProps.Values)
            {
                newSumPure += d;
            }
                foreach (IAfamPropertyInstance inst in oldTable.Properties.PropertyInstances)
                {
                    //find the same in new table
                    var instances = newTable.Properties.PropertyInstancesForProperty(inst.Property.Name);
                    IAfamPropertyInstance newInst = null;
                    // The first new instance that CompareInstance accepts is used, and later
                    // matches are ignored.
                    foreach (IAfamPropertyInstance tmpNewInst in instances)
                    {
                        if (CompareInstance(inst, tmpNewInst))
                        {
                            newInst = tmpNewInst;
                            break;
                        }
                    }
                    // A matched instance is keyed by GetPropIDName. An unmatched one is keyed by
                    // its property name plus the copied parameter value: a string parameter "X" on
                    // "MassComposition" gives "MassCompositionX", and a numeric parameter 5
                    // appends "5".
                    var PropName = newInst == null ? inst.Property.Name : GetPropIDName(newInst);
                    if (newInst == null)
                    {
                        newInst = newTable.Properties.CreatePropertyInstance(inst.Property.Name);
                        // so, if not exists in target, make it !
                        if (inst.Parameter != null && (inst.Parameter.VType != AfamValueType.eAFAM_VT_INVALID))
                        {
                            // Only bool, numeric, integer and string parameters are copied; any
                            // other type is not copied and adds nothing to the key.
                            switch (inst.Parameter.VType)
                            {
                                case AfamValueType.eAFAM_VT_BOOL:
                                case AfamValueType.eAFAM_VT_NUM:
                                case AfamValueType.eAFAM_VT_INT:
                                    newInst.Parameter.ValueSI = inst.Parameter.ValueSI;
                                    PropName += newInst.Parameter.ValueSI;
                                    break;
                                case AfamValueType.eAFAM_VT_STRING:
                                    newInst.Parameter.StringValue = inst.Parameter.StringValue;
                                    PropName += newInst.Parameter.StringValue;
                                    break;
                            }
                        }

                    }
                    // A property with no entry in _refsysMap is refit only when it is a formula,
                    // and then it is not registered in the ID maps. Dictionary.Add throws if two
                    // old instances resolve to the same ID or name.
                    if (!_refsysMap.ContainsKey(PropName))
                    {
                        if (!inst.Property.IsFormula)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        _refsysIDs.Add(_refsysMap[PropName].Item1, newInst);
                        _refsysNames.Add(_refsysMap[PropName].Item2, newInst);
                    }

                    // iProp is the new instance's column. Cells are addressed by (cut index,
                    // iProp), so the cut order in newTable must match the order of the point
                    // lists.
                    int iProp = newTable.Properties.IndexOf(newInst);
                    List<double> oldVals = new List<double>();
                    List<double> oldCutPoints = new List<double>();
                    // CutYieldByMol is treated as a cumulative curve. Old per-cut yields are
                    // summed from oldSumPure, interpolated at the new NBP points, and then turned
                    // back into per-cut differences starting from newSumPure.
                    if (PropName == "CutYieldByMol")
                    {
                        List<double> pureCutPoints = GetCutPoints(newTable.Cuts, true, assay.FinalBoilingPoint.ValueSI); // pure cut points lower T
                        double prevSum = oldSumPure;
                        foreach (IAfamCutDescription cut in oldTable.Cuts.Cuts)
                        {
                            IAfamPropertyValue val = oldTable[cut, inst];
                            // Empty old cells are left out, so the curve has no point at that cut
                            // and the spline bridges the gap.
                            if (val == null || val.VType == AfamValueType.eAFAM_VT_INVALID || val.ValueSI == FEMPTY)
                            {
                                continue;
                            }
                            prevSum += val.ValueSI;
                            // An old cut whose upper bound is within 0.1 of FBP gets the assay's
                            // final boiling point as its x value instead.
                            if (Math.Abs(FBP - cut.UpperTemperature.ValueSI) < epsilon)
                                oldCutPoints.Add(assay.FinalBoilingPoint.ValueSI);
                            else
                                oldCutPoints.Add(cut.UpperTemperature.ValueSI);
                            oldVals.Add(prevSum);
                        }
                        List<double> splineVals = SplineToNewCompList(oldCutPoints, oldVals, pureCutPoints);
                        // If the spline does not return one value per point, this property is left
                        // untouched and the loop moves on.
                        if (pureCutPoints.Count != splineVals.Count)
                            continue;
                        prevSum = newSumPure;
                        bool last100 = false;
                        // Example: with newSumPure 20 and spline values 30, 55, 100.4 and 101, the
                        // cuts get 10, 25, 45 (bringing the total to 100) and then 0.
                        for (int cut = 0; cut < pureCutPoints.Count(); cut++)
                        {
                            IAfamPropertyValue val = newTable[cut, iProp];
                            if (val == null)
                                val = newTable.CreateAt(cut, iProp);
                            double newVal = 0.0;
                            // A point below the running total gives 0 and leaves the total
                            // unchanged, so the cumulative curve never goes back.
                            if (splineVals[cut] < prevSum)
                                val.SetValueSI(newVal);
                            else
                            {
                                if (splineVals[cut] < 100.0)
                                {
                                    newVal = splineVals[cut] - prevSum;
                                    prevSum = splineVals[cut];
                                }
                                else if (splineVals[cut] >= 100.0)
                                {
                                    // Only the first point at or past 100 takes the remainder up
                                    // to 100; later ones keep the initial 0.
                                    if (!last100)
                                    {
                                        newVal = 100.0 - prevSum;
                                        prevSum = 100.0;
                                        last100 = true;
                                    }
                                }
                                val.SetValueSI(newVal); // <=100 wt% for pures only
                            }
                        }
                        // If the curve stops short of 100, the shortfall goes to the last new cut;
                        // a final total of 97 adds 3 there. The cell exists because the loop above
                        // created every cell.
                        if (prevSum < 100.0)
                            newTable[pureCutPoints.Count() - 1, iProp].ValueSI += 100.0 - prevSum; // in case pures ended early (due to high-boiling pures not being present from overfill)
                    }
                    else // all other props
                    {
                        // Without NBP, density and molecular weight are not taken from old cells
                        // but recut from the assay at the new cuts themselves through
                        // ReCutProperty.
                        if (!useNBP && (PropName == "StdLiquidDensity" || PropName == "MolecularWeight"))
                        {
                            int iCut = 0;
                            foreach (IAfamCutDescription cut in newTable.Cuts.Cuts)
                            {
                                // The post-increment makes this skip cuts 0, 2, 4 and so on; with
                                // six cuts, only cuts 1, 3 and 5 give points, placed at their
                                // lower temperatures.
                                if (iCut ++% 2 == 0) continue;
                                oldVals.Add(ReCutProperty(assay, newInst, cut));
                                oldCutPoints.Add(cut.LowerTemperature.ValueSI);
                            }
                            // These values are written directly, without the limit check or
                            // empty-range handling used for other properties.
                            List<double> propVals = SplineToNewCompList(oldCutPoints, oldVals, newCutPoints);
                            for (int cut = 0; cut < newCutPoints.Count(); cut++)
                            {
                                IAfamPropertyValue val = newTable[cut, iProp];
                                if (val == null)
                                    val = newTable.CreateAt(cut, iProp);
                                val.SetValueSI(propVals[cut]);
                            }
                        }
                        else
                        {
                            // Empty ranges record where the old table has no data, from the lower
                            // bound of the first empty cut to the lower bound of the next
                            // non-empty cut, so that interpolated values there can be blanked
                            // later. Example: old cuts 100 to 150 filled, 150 to 200 empty, 200 to
                            // 250 empty and 250 to 300 filled give the range (150, 250).
                            List<Tuple<double,double>> emptyRange = new List<Tuple<double,double>>(); // <lower T,uppper T>
                            double[] emptyVals = null;
                            bool hasEmptyRange = false;
                            double emptyLower = FEMPTY;
                            foreach (IAfamCutDescription cut in oldTable.Cuts.Cuts)
                            {
                                IAfamPropertyValue val = oldTable[cut, inst];
                                // hasEmptyRange means the previous cut was empty and the range is
                                // still open.
                                if (hasEmptyRange) // past the end of a range
                                {
                                    if (val == null || val.VType == AfamValueType.eAFAM_VT_INVALID || val.ValueSI == FEMPTY) // another empty val
                                    {
                                        continue;
                                    }
                                    else // not empty val
                                    {
                                        // new emptyRange cut point
                                        emptyRange.Add(new Tuple<double,double>(emptyLower, cut.LowerTemperature.ValueSI));
                                        hasEmptyRange = false;
                                    }
                                }
                                else if (val == null || val.VType == AfamValueType.eAFAM_VT_INVALID || val.ValueSI == FEMPTY) // start of a new empty range
                                {
                                    emptyLower = cut.LowerTemperature.ValueSI;
                                    hasEmptyRange = true;
                                    continue;
                                }
                                // val is not empty
                                if (useNBP)
                                {
                                    if (Math.Abs(FBP - cut.UpperTemperature.ValueSI) < epsilon)
                                        oldCutPoints.Add(assay.FinalBoilingPoint.ValueSI);
                                    else
                                        oldCutPoints.Add(cut.UpperTemperature.ValueSI);

                                }
                                else
                                {
                                    if (Math.Abs(FBP - cut.UpperTemperature.ValueSI) < epsilon)
                                        oldCutPoints.Add((cut.LowerTemperature.ValueSI + assay.FinalBoilingPoint.ValueSI) / 2.0);
                                    else
                                        oldCutPoints.Add((cut.LowerTemperature.ValueSI + cut.UpperTemperature.ValueSI) / 2.0);
                                }
                                oldVals.Add(val.ValueSI);
                            }
                            // A range still open after the last old cut is closed at FBP.
                            if(hasEmptyRange)// last one has no cut point
                            {
                                double lastPt = oldTable.Cuts.Cuts.Last().UpperTemperature.ValueSI;
                                emptyRange.Add(new Tuple<double, double>(emptyLower, FBP));
                            }
                            // handle indexed properties
                            if (PureIndex.Contains(inst.Property.Name))
                            {
                                for (int i = 0; i < oldVals.Count; i++)
                                {
                                    oldVals[i] = ConvertToIndex(oldVals[i],inst.Property.Name);
                                }
                            }

                            // The spline sees only non-empty points, so it still returns values
                            // inside empty ranges; the range check below decides whether to keep
                            // them.
                            List<double> spline = SplineToNewCompList(oldCutPoints, oldVals, newCutPoints);
                            if (newCutPoints.Count != spline.Count)
                                continue;

                            // handle indexed properties
                            if (PureIndex.Contains(inst.Property.Name))
                            {
                                for (int i = 0; i < spline.Count; i++)
                                {
                                    spline[i] = ConvertFromIndex(spline[i],inst.Property.Name);
                                }
                            }

                            // Any interpolated value outside the property's lower and upper limits
                            // is written as FEMPTY in both branches below.
                            double min = newInst.Property.LowerLimit;
                            double max = newInst.Property.UpperLimit;

                            // empty range check
                            if (emptyRange.Count > 0)
                            {
                                // emptyRange is not empty here, so the first MoveNext lands on a
                                // range. The new cuts are then walked against one range at a time,
                                // moving on once a cut reaches the range's upper end.
                                IEnumerator<Tuple<double,double>> eR = emptyRange.GetEnumerator();
                                eR.MoveNext();
                                Tuple<double, double> curEmpRange = eR.Current;
                                bool newEmptyRange = true;
                                // A new cut overlapping the range keeps its interpolated value
                                // only when its length outside the empty range is more than half
                                // its length inside it.
                                double emptyCutoff = 0.5;
                                for (int cut = 0; cut < newCutPoints.Count(); cut++) // go through all points
                                {
                                    // Out-of-limit values are blanked before the range test and
                                    // skip it, so such a cut never moves on to the next empty
                                    // range.
                                    if (spline[cut] < min || spline[cut] > max)
                                    {
                                        IAfamPropertyValue val = newTable[cut, iProp];
                                        if (val == null)
                                            val = newTable.CreateAt(cut, iProp);
                                        val.SetValueSI(FEMPTY);

                                        continue;
                                    }
                                    IAfamCutDescription curNewCut = newTable.Cuts.Cuts.ElementAt(cut); // current cut

                                    if (newEmptyRange) // starts a new emptyRange
                                    {
                                        // two cuts on either side of curEmpRange
                                        double curNewCutHi = curNewCut.UpperTemperature.ValueSI;
                                        double curNewCutLow = curNewCut.LowerTemperature.ValueSI;
                                        double emptyLow = curEmpRange.Item1;
                                        double emptyHi = curEmpRange.Item2;
                                        // The cut ends at or below the start of the range, so it
                                        // lies wholly in data and keeps its interpolated value.
                                        if (curNewCutHi <= emptyLow)
                                        {
                                            IAfamPropertyValue val = newTable[cut, iProp];
                                            if (val == null)
                                                val = newTable.CreateAt(cut, iProp);
                                            val.SetValueSI(spline[cut]);
                                        }
                                        else if (emptyHi >= curNewCutHi && curNewCutHi > emptyLow && emptyLow > curNewCutLow) // overlap below
                                        {
                                            IAfamPropertyValue val = newTable[cut, iProp];
                                            if (val == null)
                                                val = newTable.CreateAt(cut, iProp);
                                            // Example: a cut from 100 to 160 with the range
                                            // starting at 140 gives 40 / 20 = 2 and is kept; with
                                            // the range starting at 110 it gives 10 / 50 = 0.2 and
                                            // is blanked.
                                            if ((emptyLow - curNewCutLow) / (curNewCutHi - emptyLow) > emptyCutoff)
                                                val.SetValueSI(spline[cut]);
                                            else
                                                val.SetValueSI(FEMPTY);
                                        }
                                        else if (curNewCutHi >= emptyHi && emptyLow >= curNewCutLow) // empty range is contained
                                        {
                                            IAfamPropertyValue val = newTable[cut, iProp];
                                            if (val == null)
                                                val = newTable.CreateAt(cut, iProp);
                                            // Example: a cut from 100 to 200 with the range (140,
                                            // 160) gives (40 + 40) / 20 = 4 and is kept. The range
                                            // ends inside this cut, so the next range becomes
                                            // current.
                                            if ((curNewCutHi - emptyHi + emptyLow - curNewCutLow) / (emptyHi - emptyLow) > emptyCutoff)
                                                val.SetValueSI(spline[cut]);
                                            else
                                                val.SetValueSI(FEMPTY);
                                            // next empty range
                                            if (eR.MoveNext())
                                                curEmpRange = eR.Current;
                                            else
                                                newEmptyRange = false;
                                        }
                                        else if (emptyHi >= curNewCutHi && curNewCutLow >= emptyLow) // new cut is contained
                                        {
                                            IAfamPropertyValue val = newTable[cut, iProp];
                                            if (val == null)
                                                val = newTable.CreateAt(cut, iProp);
                                            // The new cut lies wholly inside the range, so it is
                                            // blanked.
                                            val.SetValueSI(FEMPTY);
                                        }
                                        else if (curNewCutHi > emptyHi && curNewCutLow > emptyLow) // overlap above
                                        {
                                            IAfamPropertyValue val = newTable[cut, iProp];
                                            if (val == null)
                                                val = newTable.CreateAt(cut, iProp);
                                            // A cut starting exactly where the range ends touches
                                            // it only at one point and keeps its value. Otherwise,
                                            // a cut from 150 to 200 with the range ending at 170
                                            // gives 30 / 20 = 1.5 and is kept.
                                            if (curNewCutLow == emptyHi)
                                            {
                                                val.SetValueSI(spline[cut]);
                                            }
                                            else if ((curNewCutHi - emptyHi) / (emptyHi - curNewCutLow) > emptyCutoff)
                                                val.SetValueSI(spline[cut]);
                                            else
                                                val.SetValueSI(FEMPTY);
                                            // next empty range
                                            if (eR.MoveNext())
                                                curEmpRange = eR.Current;
                                            else
                                                newEmptyRange = false;
                                        }
                                        else
                                        {
                                            // Any other overlap keeps the interpolated value
                                            // without moving on to another range.
                                            IAfamPropertyValue val = newTable[cut, iProp];
                                            if (val == null)
                                                val = newTable.CreateAt(cut, iProp);
                                            val.SetValueSI(spline[cut]);
                                        }
                                    }
                                    else // no new emptyRanges
                                    {
                                        // Once all ranges are used up, the remaining cuts keep
                                        // their interpolated values, subject only to the limit
                                        // check above.
                                        IAfamPropertyValue val = newTable[cut, iProp];
                                        if (val == null)
                                            val = newTable.CreateAt(cut, iProp);
                                        val.SetValueSI(spline[cut]);
                                    }
                                }
                            }
                            else // no empty ranges
                            {
                                for (int cut = 0; cut < newCutPoints.Count(); cut++)
                                {
                                    IAfamPropertyValue val = newTable[cut, iProp];
                                    if (val == null)
                                        val = newTable.CreateAt(cut, iProp);
                                    if (spline[cut] < min || spline[cut] > max)
                                        val.SetValueSI(FEMPTY);
                                    else
                                        val.SetValueSI(spline[cut]);
                                }
                            }
                        }
                    }
                }
                // The rebuilt maps are handed to the assay only after every property has been
                // processed.
                assay.RefsysPropIDs = _refsysIDs;
                assay.RefsysPropNames = _refsysNames;
            return true;
        }


        /// <summary>
        /// Copies the three lists into stack buffers, passes them to Blend_spline with an output
        /// buffer sized to newCuts, and copies the results into a new list, because the stack
        /// buffers are released when the method returns. The returned list always has newCuts.Count
        /// entries. Stack use grows with the list sizes.
        /// </summary>
        unsafe List<double> SplineToNewCompList(List<double> oldCuts, List<double> oldVals, List<double> newCuts)
        {
            double* oldCutsIn = stackalloc double[oldCuts.Count];
            double* oldValsIn = stackalloc double[oldVals.Count];
            double* newCutsIn = stackalloc double[newCuts.Count];
            double* newValsOut = stackalloc double[newCuts.Count];
            for (int i = 0; i < oldCuts.Count; i++)
                oldCutsIn[i] = oldCuts[i];
            for (int i = 0; i < oldVals.Count; i++)
                oldValsIn[i] = oldVals[i];
            for (int i = 0; i < newCuts.Count; i++)
                newCutsIn[i] = newCuts[i];
            // Only oldCuts.Count is passed for the old data, so oldVals is expected to hold the
            // same number of entries.
            Blend_spline(oldCuts.Count, oldCutsIn, oldValsIn, newCuts.Count, newCutsIn, newValsOut);

            List<double> specProfile = new List<double>();
            for (int i = 0; i < newCuts.Count; i++)
                specProfile.Add(newValsOut[i]);
            return specProfile;
        }

        /// <summary>
        /// Copies the lists the same way as SplineToNewCompList, but temperatures go in with 273.15
        /// added and values go in divided by 100, then come back multiplied by 100. For example, a
        /// temperature of 350 is passed as 623.15 and a value of 45 as 0.45. Blend_GetCompFromTBP
        /// takes each array followed by its count, unlike Blend_spline.
        /// </summary>
        unsafe List<double> BlendTBPToNewCompList(List<double> oldCuts, List<double> oldVals, List<double> newCuts)
        {
            double* oldCutsIn = stackalloc double[oldCuts.Count];
            double* oldValsIn = stackalloc double[oldVals.Count];
            double* newCutsIn = stackalloc double[newCuts.Count];
            double* newValsOut = stackalloc double[newCuts.Count];
            for (int i = 0; i < oldCuts.Count; i++)
                oldCutsIn[i] = oldCuts[i] + 273.15;
            for (int i = 0; i < oldVals.Count; i++)
                oldValsIn[i] = oldVals[i] / 100.0;
            for (int i = 0; i < newCuts.Count; i++)
                newCutsIn[i] = newCuts[i] + 273.15;
            Blend_GetCompFromTBP(oldCutsIn, oldValsIn, oldCuts.Count, newCutsIn, newValsOut, newCuts.Count);

            List<double> tbpPoints = new List<double>();
            for (int i = 0; i < newCuts.Count; i++)
                tbpPoints.Add(newValsOut[i] * 100.0);
            return tbpPoints;
        }

       
        #endregion

        #region Blending properties

        // Linear properties includes: Pour Point, Flash Point
        public double BlendLinearProperty(double pureFrac, double hypoFrac, double pureVal, double hypoVal, double denominator)
        {
            // Returns the weighted sum of the pure and hypothetical values divided by denominator,
            // dropping an FEMPTY value from the sum; FEMPTY is returned only when both are FEMPTY.
            // Example: fractions 0.3 and 0.7, values 10 and 20 and denominator 1 give 17; with the
            // pure value FEMPTY the result is 14.
            if (pureVal == FEMPTY && hypoVal == FEMPTY)
                return FEMPTY;
            else if (pureVal == FEMPTY)
                return hypoFrac * hypoVal / denominator;
            else if (hypoVal == FEMPTY)
                return pureFrac * pureVal / denominator;
            return (pureFrac * pureVal + hypoFrac * hypoVal) / denominator;
        }

      
        #endregion

        #endregion

    }
}
