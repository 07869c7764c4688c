/*
 * Converts per-cut component compositions entered on an assay into whole-crude amounts of each
 * component on mass, volume and mole bases, and can also spread each component over the assay's
 * microcuts. GetUserInput first checks that the assay has given property values. It then takes
 * whole-crude density and molecular weight from a cut spanning IBP to FBP, scales each cut's
 * composition by that cut's yield, and converts it to the other two bases. If the first light cut
 * leaves part of its yield unassigned, GetNextComp picks a light component to carry that rest. The
 * per-cut arrays are summed into the caller's dictionaries; when distri_wt is supplied, they are
 * also mapped onto microcuts through overlap markers that are later replaced by computed
 * fractions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;


namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Fills the three caller-owned name-keyed dictionaries with whole-crude amounts per
        /// component, and rebuilds InputCompNameList from the component names found in the assay's
        /// cut data. Returns false when there is no component data, no given value of zero or more,
        /// or no cut holding values. den1st receives a density for components boiling below the
        /// first microcut's upper bound, or stays -1. The three distri dictionaries are cleared and
        /// refilled only when distri_wt is not null. The caller's dictionaries must not already
        /// hold these names, because entries are added with Add, which throws on a duplicate key.
        /// </summary>
        public bool GetUserInput(IAfamAssay assay, IAfamComponentList components,
            Dictionary<string, double> MyCompPctInputWt,
            Dictionary<string, double> MyCompPctInputVt,
            Dictionary<string, double> MyCompPctInputMt,
            IAfamUnitTable unitTable,
            List<string> InputCompNameList, out double den1st, 
            Dictionary<int, double[]> distri_wt,
            Dictionary<int, double[]> distri_vol,
            Dictionary<int, double[]> distri_mol)
        {
            // -1 marks "not computed"; it changes only when a full-range cut exists and the summed
            // volume share of the light components is positive.
            den1st = -1.0;
            // Microcut mole yields are prepared first. This runs even when ComponentData is null
            // but distri_wt is given, and in that case the method returns false at the next check.
            if (assay.ComponentData != null || distri_wt != null)
                 CalculateCutYieldByMolForMicroCut(assay);
            // Per-cut component arrays keyed by a dense cut counter (0, 1, 2, …) that counts only
            // cuts holding values, so these keys need not match positions in afpct.Cuts.
            Dictionary<int, double[]> CompPctWt = new Dictionary<int, double[]>();
            Dictionary<int, double[]> CompPctVt = new Dictionary<int, double[]>();
            Dictionary<int, double[]> CompPctMt = new Dictionary<int, double[]>();
            // Boiling bounds of each counted cut, under the same keys as the CompPct dictionaries.
            Dictionary<int, double> CutLowTempList = new Dictionary<int, double>();
            Dictionary<int, double> CutHiTempList = new Dictionary<int, double>();
            // Cut yields indexed by the same dense counter, so CutYieldByWtList[i] belongs to
            // CompPctWt[i].
            List<double> CutYieldByWtList = new List<double>();
            List<double> CutYieldByVolumeList = new List<double>();
            List<double> CutYieldByMolList = new List<double>();

            IAfamPropertiesForCutsTable afpct = assay.ComponentData;
            if (afpct == null)
                return false;

            // The cut bounds are read in Celsius and written back in Celsius to the virtual cut,
            // so both sides of that copy share one unit.
            IAfamUnitValue CelsiusUnit = unitTable.FindDimension("Temperature").FindValue("C");
            // Set when at least one cell of the table holds a given value of zero or more; without
            // one, nothing below has input to convert.
            bool givenPropTable = false;
            int numCuts = afpct.Cuts.Cuts.Count();
            int numProps = afpct.Properties.PropertyInstances.Count();

            for (int i = 0; i < numCuts; i++)
            {
                for (int prId = 0; prId < numProps; prId++)
                {
                    // Empty cells of the cut-by-property table are skipped, not treated as zero.
                    if (afpct[i, prId] == null)
                        continue;
                    if (afpct[i, prId].VType == AfamValueType.Givenvalue
                        && afpct[i, prId].ValueSI >= 0.0f)
                    {
                        givenPropTable = true;
                    }
                }
            }

            if (givenPropTable == false)
                return false;

            // Whole-crude density and molecular weight. Density is the reference for each
            // component's specific gravity; molecular weight converts between mass and mole
            // fractions.
            double myStdDensity = PropCalculatorWrapper.FEMPTY;            
            double myMolWeight = PropCalculatorWrapper.FEMPTY;
            // A cut from IBP to FBP covers the whole boiling range, so the two values re-cut over
            // it describe the entire crude.
            IAfamCutDescription abc = assay.CreateCut();
            abc.Name = "Bulk";
            abc.LowerTemperature.ValueSI = PropCalculatorWrapper.IBP;
            abc.UpperTemperature.ValueSI = PropCalculatorWrapper.FBP;
            IAfamPropertyInstance myProp = assay.CreatePropertyInstance("StdLiquidDensity");
            myStdDensity = ReCutProperty(assay, myProp, abc);
            myProp = assay.CreatePropertyInstance("MolecularWeight");
            myMolWeight = ReCutProperty(assay, myProp, abc);

            try
            {
                // sizeOfInputComp is the component count, which grows by one if GetNextComp adds a
                // component. cut_count numbers only cuts that hold values.
                int sizeOfInputComp = 0;
                int cut_count = 0;
                if (afpct.Cuts == null)
                    return false;

                // cutnum bounds the later loops over cut indices. Those loops skip indices that
                // have no entry in the temperature dictionaries, because cuts without values were
                // never counted.
                int cutnum = afpct.Cuts.Length;

                bool addedNextComp = false;
                          

                List<double> compBPList = new List<double>();
                List<double> compSGList = new List<double>();
                List<double> compDenList = new List<double>();
                List<double> compMWList = new List<double>();

                // The list is rebuilt from scratch. Its order sets the component index used by
                // every per-cut array and by the distri output keys.
                InputCompNameList.Clear();

                       

                #region First Part of Workflow 2

                //Get input component list

                foreach (IAfamCutDescription acd in afpct.Cuts.Cuts)
                {
                    // Each property instance's Parameter string names a component. A name enters
                    // the list once, in the order first met across cuts; empty names are ignored.
                    foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> config in afpct.ValuesForCut(acd))
                    {
                        string compName = config.Key.Parameter.StringValue;
                        if ((!InputCompNameList.Contains(compName)) && (!string.IsNullOrEmpty(compName)))
                            InputCompNameList.Add(compName);

                    }
                }

                // compBPList, compSGList, compDenList and compMWList run parallel to
                // InputCompNameList. A name with no matching component, or with a missing
                // property, gets FEMPTY in that slot so the indices stay aligned.
                IAfamComponent tmpComp = null;
                sizeOfInputComp = InputCompNameList.Count;
                for (int i = 0; i < sizeOfInputComp; i++)
                {
                    tmpComp = components.FindComponent(InputCompNameList[i]);
                    if (tmpComp != null)
                    {
                        IAfamPropertyValue StdDensity = tmpComp.GetPropertyByName("StdLiquidDensity");
                        if (StdDensity != null && StdDensity.VType != AfamValueType.NotInputed)
                        {
                            // Specific gravity here is relative to the whole-crude density, not to
                            // water. For example, a component at 600 in a crude at 800 gets 0.75.
                            compSGList.Add(StdDensity.ValueSI / myStdDensity);
                            compDenList.Add(StdDensity.ValueSI);
                        }
                        else
                        {
                            compSGList.Add(FEMPTY);
                            compDenList.Add(FEMPTY);
                        }
                        IAfamPropertyValue Molweight = tmpComp.GetPropertyByName("MolecularWeight");
                        if (Molweight != null && Molweight.VType != AfamValueType.NotInputed)
                        {
                            compMWList.Add(Molweight.ValueSI);
                        }
                        else
                        {
                            compMWList.Add(FEMPTY);
                        }
                        // The boiling point is read as stored, with no check for missing input.
                        compBPList.Add(tmpComp.BoilingPoint.ValueSI);
                    }
                    else
                    {
                        compSGList.Add(FEMPTY);
                        compBPList.Add(FEMPTY);
                        compDenList.Add(FEMPTY);
                        compMWList.Add(FEMPTY);
                    }
                }

                #endregion

                #region Revised Materials Balance

                //If it is a microcut assay, the inputIBP and inputFBP is obtained from microcut assay
                foreach (var Cut in afpct.Cuts.Cuts)
                {
                    // Scratch arrays for one cut. StdDensity holds the component amounts on the
                    // entered basis, and Molweight and BP receive the two converted bases. Which
                    // basis lands in which dictionary depends on the branch taken below.
                    double[] StdDensity = new double[sizeOfInputComp];
                    double[] Molweight = new double[sizeOfInputComp];
                    double[] BP = new double[sizeOfInputComp];

                    // tmpCutDesc is built but not read later in this method.
                    string tmpCutDesc = Cut.Name + System.Convert.ToString(cut_count);
                    string inputTemp = "";
                    string by_whichKind = "";
                    // Cuts with no values are skipped without advancing cut_count, so every
                    // counted cut has yields, arrays and temperatures under one key.
                    int iNonEmtpyCutValue = afpct.ValuesForCut(Cut).Count();
                    if (iNonEmtpyCutValue < 1)
                    {
                        continue;
                    }
                    else
                    {
                        // The first microcut's lower bound becomes a floor for each cut's lower
                        // temperature. Its upper bound is read again later to pick the light cut
                        // and the light components.
                        double IBPCut = assay.MicroCuts.Cuts[0].LowerTemperature.ValueSI;
                        double FBPMicroCut = assay.MicroCuts.Cuts[0].UpperTemperature.ValueSI;
                        // A separate cut with the same Celsius bounds is used to re-cut the three
                        // yields, so the entered cut itself is not passed to ReCutProperty.
                        IAfamCutDescription virtualCut = assay.CreateCut();
                        virtualCut.Name = "virtual";
                        double upperTemp = Cut.UpperTemperature.GetValueInUnits(CelsiusUnit);
                        double lowerTemp = Cut.LowerTemperature.GetValueInUnits(CelsiusUnit);
                        virtualCut.LowerTemperature.SetValueInUnits(lowerTemp, CelsiusUnit);
                        virtualCut.UpperTemperature.SetValueInUnits(upperTemp, CelsiusUnit);

                        myProp = assay.CreatePropertyInstance("CutYieldByWt");
                        CutYieldByWtList.Add(ReCutProperty(assay, myProp, virtualCut));
                        myProp = assay.CreatePropertyInstance("CutYieldByVol");
                        CutYieldByVolumeList.Add(ReCutProperty(assay, myProp, virtualCut));
                        myProp = assay.CreatePropertyInstance("CutYieldByMol");
                        CutYieldByMolList.Add(ReCutProperty(assay, myProp, virtualCut));

                        // The yields just appended belong to the current counted cut and scale its
                        // entered compositions to whole-crude amounts.
                        double tmpCutYieldWt = CutYieldByWtList.Last();
                        double tmpCutYieldVol = CutYieldByVolumeList.Last();
                        double tmpCutYieldMol = CutYieldByMolList.Last();
 
                        // Every slot starts as FEMPTY, so a component with no value in this cut
                        // stays marked as missing, not zero.
                        for (int i = 0; i < sizeOfInputComp; i++)
                        {
                            StdDensity[i] = PropCalculatorWrapper.FEMPTY;
                            Molweight[i] = PropCalculatorWrapper.FEMPTY;
                            BP[i] = PropCalculatorWrapper.FEMPTY;
                        }



                        // Each entry is one component's amount in this cut. The basis is read from
                        // the property description: "Mole" is checked first, then "Mass", and
                        // anything else counts as volume.
                        foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> compare in afpct.ValuesForCut(Cut))
                        {
                            IEnumerable<KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue>> mergedValues = assay.MergedRawData.ValuesForCut(Cut);
                            if (compare.Key.Description.Contains("Mole"))
                            {
                                by_whichKind = "By mole";
                            }
                            else if (compare.Key.Description.Contains("Mass"))
                            {
                                by_whichKind = "By mass";
                            }
                            else
                            {
                                by_whichKind = "By volume";
                            }

                            double tmp = PropCalculatorWrapper.FEMPTY;
                            // Only a present, entered value is scaled. The entered amount and the
                            // cut yield are both percentages, so dividing their product by 10000
                            // gives a fraction of the whole crude; for example, 20 × 30 / 10000 =
                            // 0.06.
                            if (compare.Value != null && compare.Value.VType != AfamValueType.NotInputed
                                                 && compare.Value.ValueSI != PropCalculatorWrapper.FEMPTY)
                            {
                                // inputTemp keeps the basis of the last entry that had a value,
                                // and that one basis decides the conversion for the whole cut
                                // below.
                                inputTemp = by_whichKind;
                                if (by_whichKind.Equals("By mole"))
                                    tmp = compare.Value.ValueSI * tmpCutYieldMol / 10000.0;
                                else if (by_whichKind.Equals("By mass"))
                                    tmp = compare.Value.ValueSI * tmpCutYieldWt / 10000.0;
                                else
                                    tmp = compare.Value.ValueSI * tmpCutYieldVol / 10000.0;
                            }
                            else
                                continue;

                            // Values whose component name is not in the list are dropped. Since
                            // the list was built from these same names, this skips only empty
                            // names.
                            string compName = compare.Key.Parameter.StringValue;
                            int foundSeq = InputCompNameList.IndexOf(compName);
                            if (foundSeq < 0)
                                continue;
                            StdDensity[foundSeq] = tmp;                            
                        }

                        // Mole input: mass = mole × component MW / crude MW, and volume = mass /
                        // specific gravity. The mole array is stored as entered.
                        if (inputTemp.Equals("By mole"))
                        {
                            CompPctMt.Add(cut_count, StdDensity);
                            for (int i = 0; i < sizeOfInputComp; i++)
                            {
                                if (StdDensity[i] != PropCalculatorWrapper.FEMPTY)
                                {
                                    // With mole 0.06, component MW 58 and crude MW 200, mass =
                                    // 0.06 × 58 / 200 = 0.0174. With specific gravity 0.7, volume
                                    // = 0.0174 / 0.7 ≈ 0.0249.
                                    BP[i] = StdDensity[i] * compMWList[i] / myMolWeight;
                                    Molweight[i] = BP[i] / compSGList[i];
                                }
                                else
                                {
                                    Molweight[i] = PropCalculatorWrapper.FEMPTY;
                                    BP[i] = PropCalculatorWrapper.FEMPTY;
                                }
                            }
                            CompPctWt.Add(cut_count, BP);
                            CompPctVt.Add(cut_count, Molweight);
                        }
                        else if (inputTemp.Equals("By mass"))
                        {
                            // Mass input: volume = mass / specific gravity, and mole = mass ×
                            // crude MW / component MW. The inverse of the mole branch.
                            CompPctWt.Add(cut_count, StdDensity);
                            for (int i = 0; i < sizeOfInputComp; i++)
                            {
                                if (StdDensity[i] != PropCalculatorWrapper.FEMPTY)
                                {
                                    // For example, mass 0.06 with specific gravity 0.75 gives
                                    // volume 0.08; with crude MW 200 and component MW 100 it gives
                                    // mole 0.12.
                                    Molweight[i] = StdDensity[i] / compSGList[i];
                                    BP[i] = StdDensity[i] * myMolWeight / compMWList[i];
                                }
                                else
                                {
                                    Molweight[i] = PropCalculatorWrapper.FEMPTY;
                                    BP[i] = PropCalculatorWrapper.FEMPTY;
                                }
                            }

                            CompPctVt.Add(cut_count, Molweight);
                            CompPctMt.Add(cut_count, BP);
                        }
                        else
                        {
                            // Volume input: mass = volume × specific gravity, then mole is found
                            // from that mass, as in the mass branch.
                            CompPctVt.Add(cut_count, StdDensity);
                            for (int i = 0; i < sizeOfInputComp; i++)
                            {
                                if (StdDensity[i] != PropCalculatorWrapper.FEMPTY)
                                {
                                    Molweight[i] = StdDensity[i] * compSGList[i];
                                    BP[i] = Molweight[i] * myMolWeight / compMWList[i];
                                }
                                else
                                {
                                    Molweight[i] = PropCalculatorWrapper.FEMPTY;
                                    BP[i] = PropCalculatorWrapper.FEMPTY;
                                }
                            }

                            CompPctWt.Add(cut_count, Molweight);
                            CompPctMt.Add(cut_count, BP);

                        }

                        // The lower bound is raised to at least the first microcut's lower
                        // temperature through Math.Max. A missing bound starts as FEMPTY before
                        // that comparison.
                        double cut_bp = PropCalculatorWrapper.FEMPTY;
                        if (Cut.LowerTemperature.VType != AfamValueType.NotInputed)
                            cut_bp = Cut.LowerTemperature.ValueSI;
                        cut_bp = Math.Max(cut_bp, IBPCut);
                        CutLowTempList.Add(cut_count, cut_bp);

                        double cut_fbp = PropCalculatorWrapper.FEMPTY;
                        if (Cut.UpperTemperature.VType != AfamValueType.NotInputed)
                            cut_fbp = Cut.UpperTemperature.ValueSI;
                        // The upper bound is stored as entered, or FEMPTY when not entered. It is
                        // not clamped.
                        CutHiTempList.Add(cut_count, cut_fbp);
                        ++cut_count;
                    }
                }

                // No cut had values, so there is nothing to sum or redistribute.
                if (CutHiTempList.Count == 0)
                    return false;


                // Marks each counted cut 0 when it spans the whole boiling range (lower bound at
                // or below -273.15 and upper bound at or above FBP), otherwise 1. Cuts marked 0
                // are left out of the sums and of the microcut assignment.
                Dictionary<int, int> HeavyCutsMap = new Dictionary<int, int>();
                int FBPCut = -1;
                for (int i = 0; i < cutnum; i++)
                {
                    if ((i >= CutLowTempList.Count) || (i >= CutHiTempList.Count))
                        continue;
                    // If several cuts qualify, FBPCut keeps the last one.
                    if ((CutLowTempList[i] <= -273.15) && (CutHiTempList[i] >= PropCalculatorWrapper.FBP))
                    {
                        // full boiling range
                        FBPCut = i;
                        HeavyCutsMap.Add(i, 0);
                    }
                    else
                        HeavyCutsMap.Add(i, 1);
                }

                if (cutnum > 0)
                {
                    for (int i = 0; i < cutnum; i++)
                    {
                        if ((i >= CutLowTempList.Count)|| (i >= CutHiTempList.Count))
                            continue;
                        // Only the first counted cut whose upper bound lies below the first
                        // microcut's upper bound is checked for closure; the break after this
                        // block stops the search there.
                        if (CutHiTempList[i] < assay.MicroCuts.Cuts[0].UpperTemperature.ValueSI)
                        {
                            // Sums the cut's component shares as fractions of the cut. With a
                            // component at 0.06 of the crude and a cut yield of 30, 0.06 / 30 ×
                            // 100 = 0.2. Slots that are FEMPTY on the mass basis are skipped on
                            // all three bases.
                            double YieldWtTotal_byCut = 0.0;
                            double YieldVolTotal_byCut = 0.0;
                            double YieldMolTotal_byCut = 0.0;
                            for (int j = 0; j < sizeOfInputComp; j++)
                            {
                                if (CompPctWt[i][j] == PropCalculatorWrapper.FEMPTY)
                                    continue;
                                YieldWtTotal_byCut += CompPctWt[i][j] / CutYieldByWtList[i] * 100.0;
                                YieldVolTotal_byCut += CompPctVt[i][j] / CutYieldByVolumeList[i] * 100.0;
                                YieldMolTotal_byCut += CompPctMt[i][j] / CutYieldByMolList[i] * 100.0;
                            }
                            // The cut counts as closed once its components reach 0.999 of it.
                            // Otherwise the missing fraction is converted back to a whole-crude
                            // amount: with a total of 0.8 and a yield of 30, (1 − 0.8) × 30 / 100
                            // = 0.06.
                            if (YieldWtTotal_byCut < 0.999)
                            {
                                double remaining_yield_wt = (1.0 - YieldWtTotal_byCut) * CutYieldByWtList[i] / 100.0;
                                double remaining_yield_vol = (1.0 - YieldVolTotal_byCut) * CutYieldByVolumeList[i] / 100.0;
                                double remaining_yield_mol = (1.0 - YieldMolTotal_byCut) * CutYieldByMolList[i] / 100.0;

                                double addcomp_bp = 0.0;
                                double addcomp_sg = 0.0;
                                double addcomp_mw = 0.0;
                                string addcompName = null;
                                // Olefin input switches GetNextComp to its candidate list that
                                // includes olefins. Only components boiling below this cut's upper
                                // bound can be picked.
                                bool hasOlefins = HasOlefinInput(assay);
                                // addcomp set fbp < fbp search (first option)
                                addedNextComp = GetNextComp(components, InputCompNameList, CutHiTempList[i], out addcompName, out addcomp_bp, out addcomp_sg, out addcomp_mw, hasOlefins);
                                // GetNextComp passes back the added component's density through
                                // addcomp_sg. It goes into compDenList unchanged and, divided by
                                // the crude density, into compSGList, matching how listed
                                // components are stored.
                                if (addcompName != null)
                                {
                                    InputCompNameList.Add(addcompName);                                    
                                    compBPList.Add(addcomp_bp);
                                    compDenList.Add(addcomp_sg);
                                    compSGList.Add(addcomp_sg / myStdDensity);
                                    compMWList.Add(addcomp_mw);


                                    // Each cut's arrays grow by one slot for the new component:
                                    // the missing amount in the light cut and 0.0 in every other
                                    // cut, so all arrays keep the same length as the name list.
                                    // The loop uses keys 0 to Count − 1, which matches the dense
                                    // cut numbering.
                                    for (int j = 0; j < CompPctWt.Count; j++) // for each cut
                                    {
                                        double[] wt = CompPctWt[j]; // wt[sizeOfInputComp]
                                        double[] vol = CompPctVt[j];
                                        double[] mol = CompPctMt[j];
                                        double[] wt2 = new double[sizeOfInputComp + 1];
                                        double[] vol2 = new double[sizeOfInputComp + 1];
                                        double[] mol2 = new double[sizeOfInputComp + 1];
                                        for (int k = 0; k < sizeOfInputComp; k++) // for each comp
                                        {
                                            wt2[k] = wt[k];
                                            vol2[k] = vol[k];
                                            mol2[k] = mol[k];
                                        }
                                        if (j == i) // is current cut
                                        {
                                            wt2[sizeOfInputComp] = remaining_yield_wt;
                                            vol2[sizeOfInputComp] = remaining_yield_vol;
                                            mol2[sizeOfInputComp] = remaining_yield_mol;
                                        }
                                        else // not current cut
                                        {
                                            wt2[sizeOfInputComp] = 0.0;
                                            vol2[sizeOfInputComp] = 0.0;
                                            mol2[sizeOfInputComp] = 0.0;
                                        }
                                        CompPctWt[j] = wt2;
                                        CompPctVt[j] = vol2;
                                        CompPctMt[j] = mol2;

                                    }
                                }
                            }
                            // Reached for the first cut below the microcut bound whether or not a
                            // component was added, so at most one component is ever appended.
                            break;  // found current cut
                        }
                    }
                    // The count is refreshed after the light-cut check, so the summation and
                    // redistribution below include the appended component.
                    sizeOfInputComp = InputCompNameList.Count;
                }
                
                // Sums each component over the partial cuts (marked 1) to get its whole-crude
                // amount on all three bases.
                for (int j = 0; j < sizeOfInputComp; ++j)
                {
                    // FEMPTY doubles as "nothing summed yet". The first valid value replaces it
                    // instead of being added to it, and a component present in no partial cut
                    // stays FEMPTY.
                    double sumWt = PropCalculatorWrapper.FEMPTY;
                    double sumVt = PropCalculatorWrapper.FEMPTY;
                    double sumMt = PropCalculatorWrapper.FEMPTY;

                    for (int i = 0; i < cutnum; i++)
                    {
                        if (!HeavyCutsMap.ContainsKey(i) || HeavyCutsMap[i] == 0)
                            continue;

                        double[] tmpProp = CompPctWt[i];
                        double[] tmpVol = CompPctVt[i];
                        double[] tmpMol = CompPctMt[i];
                        if (tmpProp[j] == PropCalculatorWrapper.FEMPTY)
                            continue;

                        // The volume and mole sums follow the mass sum, so a slot counts as
                        // present when its mass value is not FEMPTY.
                        if (sumWt == PropCalculatorWrapper.FEMPTY)
                        {
                            sumWt = tmpProp[j];
                            sumVt = tmpVol[j];
                            sumMt = tmpMol[j];
                        }
                        else
                        {
                            sumWt += tmpProp[j];
                            sumVt += tmpVol[j];
                            sumMt += tmpMol[j];
                        }
                    }
                    // A component seen only in a full-range cut takes that cut's values directly.
                    // Adding it to partial-cut sums would count the same material twice.
                    if (FBPCut > -1)
                    {
                        if (sumWt == PropCalculatorWrapper.FEMPTY)
                        {
                            // only put extra process to if sum not calculated
                            sumWt = CompPctWt[FBPCut][j];
                            sumVt = CompPctVt[FBPCut][j];
                            sumMt = CompPctMt[FBPCut][j];
                        }
                    }
                    // Add throws if a name is already present, so the caller must pass
                    // dictionaries that do not hold these names.
                    MyCompPctInputWt.Add(InputCompNameList[j], sumWt);
                    MyCompPctInputVt.Add(InputCompNameList[j], sumVt);
                    MyCompPctInputMt.Add(InputCompNameList[j], sumMt);
                }

                // den1st is a mass-weighted harmonic mean density of the components boiling below
                // the first microcut's upper bound: total mass / Σ(mass / density). For example,
                // 0.6 at 600 and 0.4 at 800 give 1 / (0.001 + 0.0005) ≈ 666.7.
                double tmpFBPCut = assay.MicroCuts.Cuts[0].UpperTemperature.ValueSI;
                double total_prod_cut = 0.0;
                double total_prod_den = 0.0;
                // This is computed only when a full-range cut exists.
                if (FBPCut > -1)
                {
                    for (int i = 0; i < sizeOfInputComp; i++)
                    {
                        string component = InputCompNameList[i];
                        if (compBPList[i] < tmpFBPCut)
                        {
                            total_prod_cut += MyCompPctInputWt[component];
                            total_prod_den += MyCompPctInputWt[component] / compDenList[i];
                        }
                    }
                    if (total_prod_den > 0)
                        den1st = total_prod_cut / total_prod_den;
                }

                #endregion

                #region Redistribution

                // Microcut redistribution runs only when the caller passes distri_wt. distri_vol
                // and distri_mol are cleared and filled together with it, so they must be non-null
                // as well.
                if (distri_wt != null)
                {
                    int numMicrocuts = assay.MicroCuts.Cuts.Length;
                    double lowTempByCut = PropCalculatorWrapper.FEMPTY;
                    double hiTempByCut = PropCalculatorWrapper.FEMPTY;
                    // Rows are components and columns are microcuts. A cell is 0 when the
                    // component is not in that microcut, 100 or 200 as a placement marker, and a
                    // computed fraction once resolved.
                    double[][] distriWt = new double[sizeOfInputComp][];
                    double[][] distriVol = new double[sizeOfInputComp][];
                    double[][] distriMol = new double[sizeOfInputComp][];
                    // Stores the 1-based index of the cut that claimed each component and microcut
                    // cell, with 0 meaning unclaimed. Only the claiming cut later resolves that
                    // cell.
                    int[][] distriNeed = new int[sizeOfInputComp][];

                    distri_wt.Clear();
                    distri_vol.Clear();
                    distri_mol.Clear();

                    // Microcut yields on the three bases, indexed like assay.MicroCuts.Cuts.
                    double[] microCutYieldWt = GetAfamProps(assay.MicroCuts, "CutYieldByWt");
                    double[] microCutYieldVol = GetAfamProps(assay.MicroCuts, "CutYieldByVol");
                    double[] microCutYieldMol = GetAfamProps(assay.MicroCuts, "CutYieldByMol");

                    double[] minBPByCut = new double[numMicrocuts];
                    double[] maxBPByCut = new double[numMicrocuts];
                    // cutrefl[j] is the 1-based index of the microcut that contains cut j's lower
                    // bound, or 0 if none does. yield_*_byCut[j] is the part of that microcut's
                    // yield lying above the bound.
                    int[] cutrefl = new int[cutnum];
                    double[] yield_wt_byCut = new double[cutnum];
                    double[] yield_vol_byCut = new double[cutnum];
                    double[] yield_mol_byCut = new double[cutnum];

                    // A component's flag is set once it has a defined amount in a partial cut that
                    // overlaps a microcut with nonzero mass yield. Components left at 0 get null
                    // arrays in the output.
                    int[] flag = new int[sizeOfInputComp];

                    for (int i = 0; i < sizeOfInputComp; i++)
                    {
                        distriWt[i] = new double[numMicrocuts];
                        distriVol[i] = new double[numMicrocuts];
                        distriMol[i] = new double[numMicrocuts];
                        distriNeed[i] = new int[numMicrocuts];
                        for (int j = 0; j < numMicrocuts; j++)
                        {
                            distriWt[i][j] = 0.0;
                            distriVol[i][j] = 0.0;
                            distriMol[i][j] = 0.0;
                            distriNeed[i][j] = 0;
                        }
                        flag[i] = 0;
                    }


                    List<int> sorted_index = new List<int>();
                    bool addedLastCut = false;
                    // With a full-range cut present, addCutforMassBal may change the cut
                    // collections and returns in sorted_index the order in which the cuts are read
                    // below.
                    if (FBPCut > -1)
                    {
                        addedLastCut = addCutforMassBal(assay, unitTable, FBPCut, HeavyCutsMap, CompPctWt, CompPctVt, CompPctMt, CutLowTempList, CutHiTempList, CutYieldByWtList, CutYieldByVolumeList, CutYieldByMolList, InputCompNameList, compBPList, sorted_index);
                    }

                    Dictionary<int, int> HeavyCutsMapSorted = new Dictionary<int, int>();
                    Dictionary<int, double[]> CompPctWtSorted = new Dictionary<int, double[]>();
                    Dictionary<int, double[]> CompPctVtSorted = new Dictionary<int, double[]>();
                    Dictionary<int, double[]> CompPctMtSorted = new Dictionary<int, double[]>();
                    Dictionary<int, double> CutLowTempListSorted = new Dictionary<int, double>();
                    Dictionary<int, double> CutHiTempListSorted = new Dictionary<int, double>();

                    List<double> CutYieldByWtListSorted = new List<double>();
                    List<double> CutYieldByVolumeListSorted = new List<double>();
                    List<double> CutYieldByMolListSorted = new List<double>();

                    // The cut data is copied into the Sorted collections under keys 0 to n − 1 in
                    // sorted_index order. The full-range cut is then taken to be the last one.
                    if (addedLastCut)
                    {
                        for (int i_ = 0; i_ < sorted_index.Count; i_++)
                        {
                            int the_i = sorted_index[i_];
                            HeavyCutsMapSorted.Add(i_, HeavyCutsMap[the_i]);
                            CutLowTempListSorted.Add(i_, CutLowTempList[the_i]);
                            CutHiTempListSorted.Add(i_, CutHiTempList[the_i]);
                            CompPctWtSorted.Add(i_, CompPctWt[the_i]);
                            CompPctVtSorted.Add(i_, CompPctVt[the_i]);
                            CompPctMtSorted.Add(i_, CompPctMt[the_i]);

                            CutYieldByWtListSorted.Add(CutYieldByWtList[the_i]);
                            CutYieldByVolumeListSorted.Add(CutYieldByVolumeList[the_i]);
                            CutYieldByMolListSorted.Add(CutYieldByMolList[the_i]);
                        }
                        FBPCut = sorted_index.Count - 1;
                    }
                    else
                    {
                        // Without reordering, the cuts are copied in their existing order.
                        // HeavyCutsMap has a key for every counted cut index below cutnum, so keys
                        // 0 to Count − 1 exist.
                        for (int i_ = 0; i_ < HeavyCutsMap.Count; i_++)
                        {                            
                            HeavyCutsMapSorted.Add(i_, HeavyCutsMap[i_]);
                            CutLowTempListSorted.Add(i_, CutLowTempList[i_]);
                            CutHiTempListSorted.Add(i_, CutHiTempList[i_]);
                            CompPctWtSorted.Add(i_, CompPctWt[i_]);
                            CompPctVtSorted.Add(i_, CompPctVt[i_]);
                            CompPctMtSorted.Add(i_, CompPctMt[i_]);

                            CutYieldByWtListSorted.Add(CutYieldByWtList[i_]);
                            CutYieldByVolumeListSorted.Add(CutYieldByVolumeList[i_]);
                            CutYieldByMolListSorted.Add(CutYieldByMolList[i_]);
                        }
                    }
                    // From here on, cutnum counts the cuts in the Sorted collections.
                    cutnum = CutLowTempListSorted.Count;
                    for (int i = 0; i < numMicrocuts; i++)
                    {
                        minBPByCut[i] = assay.MicroCuts.Cuts[i].LowerTemperature.ValueSI;
                        maxBPByCut[i] = assay.MicroCuts.Cuts[i].UpperTemperature.ValueSI;
                        for (int j = 0; j < cutnum; j++)
                        {
                            // A cut whose lower bound falls strictly inside microcut i splits it.
                            // Linear interpolation gives the part above the bound: for a microcut
                            // from 100 to 150 with yield 2.0 and a bound at 120, (150 − 120) / 50
                            // × 2.0 = 1.2.
                            if (CutLowTempListSorted[j] > minBPByCut[i] && CutLowTempListSorted[j] < maxBPByCut[i])
                            {
                                cutrefl[j] = i + 1;
                                yield_wt_byCut[j] = (maxBPByCut[i] - CutLowTempListSorted[j]) / (maxBPByCut[i] - minBPByCut[i]) * microCutYieldWt[i];
                                yield_vol_byCut[j] = (maxBPByCut[i] - CutLowTempListSorted[j]) / (maxBPByCut[i] - minBPByCut[i]) * microCutYieldVol[i];
                                yield_mol_byCut[j] = (maxBPByCut[i] - CutLowTempListSorted[j]) / (maxBPByCut[i] - minBPByCut[i]) * microCutYieldMol[i];
                            }
                        }
                    }

                    #region Assign_cuts_to_microcuts

                    // First pass: for each microcut with nonzero mass yield, mark the components
                    // of every overlapping partial cut. Microcuts with zero mass yield are left at
                    // 0 for all components.
                    for (int i = 0; i < numMicrocuts; i++)
                    {
                        if (microCutYieldWt[i] == 0.0)
                            continue;
                        for (int j = 0; j < cutnum; j++)
                        {
                            if (HeavyCutsMapSorted[j] == 0)
                                continue;
                            lowTempByCut = CutLowTempListSorted[j];
                            hiTempByCut = CutHiTempListSorted[j];
                            // Overlap holds when the microcut contains the cut's lower bound, lies
                            // inside the cut, or contains the cut's upper bound.
                            if (((minBPByCut[i] <= lowTempByCut && maxBPByCut[i] >= lowTempByCut) ||
                                  (minBPByCut[i] >= lowTempByCut && maxBPByCut[i] <= hiTempByCut) ||
                                  (minBPByCut[i] <= hiTempByCut && maxBPByCut[i] >= hiTempByCut)))
                            {
                                for (int k = 0; k < sizeOfInputComp; k++)
                                {
                                    // Components with no value in this cut are skipped. Present
                                    // ones are flagged for output even if their amount is zero.
                                    if (CompPctWtSorted[j][k] == PropCalculatorWrapper.FEMPTY)
                                        continue;
                                    flag[k] = 1;
                                    // Only a nonzero amount marks a cell, and only a cell not yet
                                    // marked, so the first overlapping cut in sorted order claims
                                    // it.
                                    if (CompPctWtSorted[j][k] != 0.0 && distriWt[k][i] == 0.0)
                                    {
                                        // In the first microcut, a component boiling above the
                                        // microcut is never marked. One boiling inside it but
                                        // above the cut's upper bound gets the 200 marker, which
                                        // the next pass resolves differently from 100.
                                        if (i == 0)
                                        {
                                            if (compBPList[k] > maxBPByCut[i])
                                                continue;
                                            if (compBPList[k] > hiTempByCut)
                                            {
                                                distriWt[k][i] = 200.0;
                                                distriVol[k][i] = 200.0;
                                                distriMol[k][i] = 200.0;
                                                distriNeed[k][i] = j + 1;
                                            }
                                        }
                                        // When a cut starts inside this microcut and the component
                                        // was zero in the cut before it, the shared microcut is
                                        // left to the earlier cut instead of being claimed here.
                                        if (yield_wt_byCut[j] > 0.0 && j > 0
                                            && CompPctWtSorted[j - 1][k] == 0.0 && cutrefl[j] == (i + 1))
                                        {
                                            continue;
                                        }
                                        // Cells still unmarked after the checks above get the
                                        // ordinary 100 marker and are claimed by this cut.
                                        if (distriWt[k][i] == 0.0)
                                        {
                                            distriWt[k][i] = 100.0;
                                            distriVol[k][i] = 100.0;
                                            distriMol[k][i] = 100.0;
                                            distriNeed[k][i] = j + 1;
                                        }
                                    }
                                    else if (CompPctWtSorted[j][k] == 0.0 && distriWt[k][i] > 0.0)
                                    {
                                        // A cut where the component is zero clears an earlier
                                        // mark, but only when the component's boiling point lies
                                        // outside the microcut's range.
                                        if (minBPByCut[i] > compBPList[k] || compBPList[k] > maxBPByCut[i])
                                        {
                                            distriWt[k][i] = 0.0;
                                            distriVol[k][i] = 0.0;
                                            distriMol[k][i] = 0.0;
                                            distriNeed[k][i] = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Second pass: for each component and each partial cut in which it is nonzero,
                    // the marked microcuts claimed by that cut are replaced with fractions of the
                    // cut's amount.
                    for (int k = 0; k < sizeOfInputComp; k++)
                    {
                        // cutsDone counts the cuts already processed for this component. The first
                        // of them is always resolved without subtracting any boundary share.
                        int cutsDone = 0;
                        for (int j = 0; j < cutnum; j++)
                        {
                            // The test is for exactly 0.0, so FEMPTY slots are not skipped here.
                            // They are excluded below by the 1e-19 threshold only if FEMPTY falls
                            // under it.
                            if (CompPctWtSorted[j][k] == 0.0)
                                continue;
                            // microCutsHit counts marked cells across all microcuts for the
                            // component, not only those overlapping this cut. sumWt and the other
                            // sums add the yields of the marked microcuts that overlap this cut.
                            int microCutsHit = 0;
                            if (HeavyCutsMapSorted[j] == 0)
                                continue;
                            lowTempByCut = CutLowTempListSorted[j];
                            hiTempByCut = CutHiTempListSorted[j];
                            double sumWt = 0.0;
                            double sumVt = 0.0;
                            double sumMt = 0.0;
                            for (int i = 0; i < numMicrocuts; i++)
                            {
                                if (((minBPByCut[i] <= lowTempByCut && maxBPByCut[i] >= lowTempByCut) ||
                                      (minBPByCut[i] >= lowTempByCut && maxBPByCut[i] <= hiTempByCut) ||
                                      (minBPByCut[i] <= hiTempByCut && maxBPByCut[i] >= hiTempByCut)))
                                {
                                    if (distriWt[k][i] > 0.0)
                                    {
                                        sumWt += microCutYieldWt[i];
                                        sumVt += microCutYieldVol[i];
                                        sumMt += microCutYieldMol[i];
                                    }
                                }
                                if (distriWt[k][i] > 0.0)
                                    microCutsHit++;
                            }
                            // Only overlapping cells claimed by this cut that still hold a marker
                            // (100 or more) are resolved; cells already turned into fractions are
                            // kept.
                            for (int i = 0; i < numMicrocuts; i++)
                            {
                                if (!(((minBPByCut[i] <= lowTempByCut && maxBPByCut[i] >= lowTempByCut) ||
                                      (minBPByCut[i] >= lowTempByCut && maxBPByCut[i] <= hiTempByCut) ||
                                      (minBPByCut[i] <= hiTempByCut && maxBPByCut[i] >= hiTempByCut))
                                      && distriNeed[k][i] == j + 1))
                                    continue;
                                if (distriWt[k][i] < 100.0 || CompPctWtSorted[j][k] < 1e-19)
                                    continue;
                                // With a single marked microcut, the whole cut amount goes there.
                                // The 200 case divides by the cut yield and adds 1.0, and the
                                // remainder step later subtracts 1.0 from first-microcut values
                                // above 1.0. The 100 case divides by the marked microcut yield
                                // instead.
                                if (microCutsHit == 1)
                                {
                                    if (distriWt[k][i] > 100.0)
                                    {
                                        distriWt[k][i] = CompPctWtSorted[j][k] / CutYieldByWtListSorted[j] * 100.0;
                                        distriVol[k][i] = CompPctVtSorted[j][k] / CutYieldByVolumeListSorted[j] * 100.0;
                                        distriMol[k][i] = CompPctMtSorted[j][k] / CutYieldByMolListSorted[j] * 100.0;
                                        distriWt[k][i] += 1.0;
                                        distriVol[k][i] += 1.0;
                                        distriMol[k][i] += 1.0;
                                    }
                                    else
                                    {
                                        distriWt[k][i] = CompPctWtSorted[j][k] / sumWt * 100.0;
                                        distriVol[k][i] = CompPctVtSorted[j][k] / sumVt * 100.0;
                                        distriMol[k][i] = CompPctMtSorted[j][k] / sumMt * 100.0;

                                    }
                                }
                                else
                                {
                                    int tmpxxx = cutrefl[j];
                                    // Used for the first cut, a cut that starts in no microcut,
                                    // the first microcut, or the component's first processed cut.
                                    // The amount is spread by yield: scaled by sumWt / microcut
                                    // yield when the cut yield exceeds the marked microcut yields,
                                    // otherwise divided by the cut yield less the boundary part.
                                    if (j == 0 || tmpxxx == 0 || i == 0 || cutsDone == 0)
                                    {
                                        if (CutYieldByWtListSorted[j] > sumWt)
                                        {
                                            distriWt[k][i] = CompPctWtSorted[j][k] / CutYieldByWtListSorted[j] * 100.0 * sumWt / microCutYieldWt[i];
                                            distriVol[k][i] = CompPctVtSorted[j][k] / CutYieldByVolumeListSorted[j] * 100.0 * sumVt / microCutYieldVol[i];
                                            distriMol[k][i] = CompPctMtSorted[j][k] / CutYieldByMolListSorted[j] * 100.0 * sumMt / microCutYieldMol[i];
                                        }
                                        else
                                        {
                                            distriWt[k][i] = CompPctWtSorted[j][k] / (CutYieldByWtListSorted[j] - yield_wt_byCut[j]) * 100.0;
                                            distriVol[k][i] = CompPctVtSorted[j][k] / (CutYieldByVolumeListSorted[j] - yield_vol_byCut[j]) * 100.0;
                                            distriMol[k][i] = CompPctMtSorted[j][k] / (CutYieldByMolListSorted[j] - yield_mol_byCut[j]) * 100.0;
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise, the share already placed in the boundary
                                        // microcut (its fraction times the part of that microcut
                                        // above the bound) is subtracted first, and the rest is
                                        // divided by the cut yield outside that part.
                                        distriWt[k][i] = (CompPctWtSorted[j][k] - distriWt[k][tmpxxx - 1] * yield_wt_byCut[j] / 100.0) /
                                            (CutYieldByWtListSorted[j] - yield_wt_byCut[j]) * 100.0;
                                        distriVol[k][i] = (CompPctVtSorted[j][k] - distriVol[k][tmpxxx - 1] * yield_vol_byCut[j] / 100.0) /
                                            (CutYieldByVolumeListSorted[j] - yield_vol_byCut[j]) * 100.0;
                                        distriMol[k][i] = (CompPctMtSorted[j][k] - distriMol[k][tmpxxx - 1] * yield_mol_byCut[j] / 100.0) /
                                            (CutYieldByMolListSorted[j] - yield_mol_byCut[j]) * 100.0;
                                        // A negative result means the boundary share was larger
                                        // than the cut amount. Both this microcut and the one
                                        // before it fall back to the plain fraction of the cut,
                                        // and the earlier cell's claim index is raised by one.
                                        if (distriWt[k][i] < 0)
                                        {
                                            distriWt[k][i] = CompPctWtSorted[j][k] / CutYieldByWtListSorted[j] * 100.0;
                                            distriWt[k][i - 1] = distriWt[k][i];
                                            distriVol[k][i] = CompPctVtSorted[j][k] / CutYieldByVolumeListSorted[j] * 100.0;
                                            distriVol[k][i - 1] = distriVol[k][i];
                                            distriMol[k][i] = CompPctMtSorted[j][k] / CutYieldByMolListSorted[j] * 100.0;
                                            distriMol[k][i - 1] = distriMol[k][i];
                                            distriNeed[k][i - 1]++;
                                            // If the previous cut also starts inside a microcut,
                                            // its fraction is recomputed after removing its own
                                            // boundary share and the part of microcut i − 1 now
                                            // given to this cut. The result is written to every
                                            // cell that the previous cut claimed (claim index j,
                                            // since indices are 1-based).
                                            int lastcut = cutrefl[j - 1];
                                            if (lastcut > 0)
                                            {
                                                double wt2 = (CompPctWtSorted[j - 1][k] - distriWt[k][lastcut - 1] * yield_wt_byCut[j - 1] / 100.0
                                                    - distriWt[k][i - 1] * (microCutYieldWt[i - 1] - yield_wt_byCut[j])
                                                    / 100.0) / (CutYieldByWtListSorted[j - 1] - yield_wt_byCut[j - 1]
                                                    - (microCutYieldWt[i - 1] - yield_wt_byCut[j])) * 100.0;
                                                double vol2 = (CompPctVtSorted[j - 1][k] - distriVol[k][lastcut - 1] * yield_vol_byCut[j - 1] / 100.0
                                                    - distriVol[k][i - 1] * (microCutYieldVol[i - 1] - yield_vol_byCut[j]) / 100.0)
                                                    / (CutYieldByVolumeListSorted[j - 1] - yield_vol_byCut[j - 1]
                                                    - (microCutYieldVol[i - 1] - yield_vol_byCut[j])) * 100.0;
                                                double mol2 = (CompPctMtSorted[j - 1][k] - distriMol[k][lastcut - 1] * yield_mol_byCut[j - 1] / 100.0
                                                    - distriMol[k][i - 1] * (microCutYieldMol[i - 1] - yield_mol_byCut[j]) / 100.0)
                                                    / (CutYieldByMolListSorted[j - 1] - yield_mol_byCut[j - 1]
                                                    - (microCutYieldMol[i - 1] - yield_mol_byCut[j])) * 100.0;
                                                for (int count = 0; count < numMicrocuts; count++)
                                                {
                                                    if (distriNeed[k][count] == j)
                                                    {
                                                        distriWt[k][count] = wt2;
                                                        distriVol[k][count] = vol2;
                                                        distriMol[k][count] = mol2;
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                            // Counted only for cuts that reached this point, which makes later
                            // cuts of the component use the boundary-subtracting formula.
                            cutsDone++;
                        }
                    }

                    #endregion

                    #region Put_remaining_yield_into_last_cut

                    // When a light component was appended, it is the last row. It receives in the
                    // first microcut whatever part of 1.0 the other components leave there, on the
                    // mass basis only.
                    if (addedNextComp)
                    {
                        double portion = 1.0;
                        // A value above 1.0 carries the 1.0 offset added for single-microcut 200
                        // markers, so the offset is removed before subtracting. For example, 1.2
                        // counts as 0.2.
                        for (int count = 0; count < sizeOfInputComp - 1; count++)
                        {
                            double tmpPct = distriWt[count][0];
                            if (tmpPct > 1.0)
                            {
                                tmpPct -= 1.0;
                            }
                            portion -= tmpPct;
                        }
                        distriWt[sizeOfInputComp - 1][0] = portion;
                    }

                    #endregion

                    // Output keys are component indices into InputCompNameList. Flagged components
                    // get their microcut arrays, and all others get null under the same key, so
                    // every index from 0 to sizeOfInputComp − 1 is present.
                    if (cutnum > 0)
                    {
                        for (int i = 0; i < sizeOfInputComp; i++)
                        {
                            if (flag[i] == 1)
                            {
                                distri_wt.Add(i, distriWt[i]);
                                distri_vol.Add(i, distriVol[i]);
                                distri_mol.Add(i, distriMol[i]);                                
                            }
                            else
                            {
                                distri_wt.Add(i, null);
                                distri_vol.Add(i, null);
                                distri_mol.Add(i, null);  
                            }
                        }
                    }
                }



                #endregion
            }
            catch (Exception ex)
            {

                throw ex;
            }
            // Reached only when at least one cut held values; false returns come from the earlier
            // checks.
            return true;
        }

        /// <summary>
        /// Looks for a component not yet in the list that boils below fbp and exists in the
        /// component list. On success it reports that component's boiling point, density (through
        /// sg) and molecular weight; a missing density or weight is reported as 0.0.
        /// </summary>
        private bool GetNextComp(IAfamComponentList components, List<string> InputCompNameList, double fbp,
            out string addcomp, out double bp, out double sg, out double mw, bool hasOlefins = false)
        {
            // Candidates are tried in the listed order, so the first eligible name wins. The
            // olefin list adds pentylenes, 1-butene, propylene and ethylene to the saturated
            // names.
            string[] toAttempt = null;
            if (hasOlefins)
                toAttempt = new string[] { "PENTYLENES", "ISOPENTANE", "1-BUTENE", "N-BUTANE", "ISOBUTANE", "PROPYLENE", "PROPANE", "ETHYLENE", "ETHANE", "METHANE", "HYDROGEN" };
            else
                toAttempt = new string[] { "ISOPENTANE", "N-BUTANE", "ISOBUTANE", "PROPANE", "ETHANE", "METHANE", "HYDROGEN" };
            int compToTry = toAttempt.Count();
            IAfamComponent tmpComp = null;
            // All outputs start at 0.0 or null, so a failed search leaves them set and returns
            // false.
            bp = 0.0;
            sg = 0.0;
            mw = 0.0;
            addcomp = null;
            for (int i = 0; i < compToTry; i++)
            {
                // Names already in the input list are skipped, so the component never enters the
                // output dictionaries twice.
                if (InputCompNameList.Contains(toAttempt[i]))
                    continue;
                tmpComp = components.FindComponent(toAttempt[i]);
                // The comparison is strict: a candidate whose boiling point equals fbp is not
                // taken.
                if (tmpComp != null && tmpComp.BoilingPoint.ValueSI < fbp)
                {
                    bp = tmpComp.BoilingPoint.ValueSI;
                    IAfamPropertyValue StdDensity = tmpComp.GetPropertyByName("StdLiquidDensity");
                    if (StdDensity != null && StdDensity.VType != AfamValueType.NotInputed)
                    {
                        sg = StdDensity.ValueSI;
                    }
                    IAfamPropertyValue Molweight = tmpComp.GetPropertyByName("MolecularWeight");
                    if (Molweight != null && Molweight.VType != AfamValueType.NotInputed)
                    {
                        mw = Molweight.ValueSI;
                    }
                    // The search stops at the first match; the boiling point has already been
                    // copied, while density and weight stay 0.0 when not entered.
                    addcomp = toAttempt[i];
                    break;
                }
            }
            // The return value is true exactly when a candidate was found, matching addcomp being
            // non-null.
            if (addcomp != null)
                return true;
            else
                return false;
        }

    }



}
