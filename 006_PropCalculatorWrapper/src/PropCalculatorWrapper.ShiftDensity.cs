/*
 * Fits the standard liquid density of an assay's microcuts to measured cut densities with a
 * nonlinear least-squares solver. Helpers blend GC values into microcuts, rescale their
 * composition fractions, prune overlapping cuts and write extrapolated property values.
 * DoShiftDensity reads the raw or back-blend heavy-stream table and turns measured cuts into a
 * temperature-sorted list of fit points. It derives shift ratios from CalculatedValues and may add
 * recut points outside the measured span. It then gets a solver factory from StartNl2sol, builds a
 * FitShiftDensNLA problem and steps it until it stops reporting busy, logging through the handler
 * that AosMsgHandler creates once and caches in aosmsghandler. PopulateGC stores blended density
 * and molecular weight in each microcut before SetGCVolume rescales that same microcut's
 * fractions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AMOS;

using BelneLia.TorroRex.Infrastructure;
using AMOSNonLinear;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public unsafe partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        // 
        // Starting from the light side, find the first pair of nearest cut points that are overlapping.
        // For these two cut points, remove the one with the smaller temperature range
        //
        public bool CheckOverlappingCuts(IAfamAssay assay, List<IAfamCutDescription> cutList)
        {
            // Two or more cuts are needed to compare neighbours, so shorter lists return false
            // untouched. cutList is changed in place, and only adjacent entries are ever compared.
            int table_size = cutList.Count();
            if (table_size < 2)
                return false;

            int istart = 0;
            // The bound is re-read on every pass because removals shrink the list. After a removal
            // the loop continues without advancing istart, so the surviving cut is compared with
            // its new neighbour.
            while (istart < (cutList.Count() - 1)) /* -1 since istart+1 used */
            {
                IAfamCutDescription cut = cutList[istart];
                IAfamCutDescription nextcut = cutList[istart + 1];
                // Overlap means the next cut starts below the end of the current one. Cuts that
                // merely touch, with equal temperatures, do not count.
                if (nextcut.LowerTemperature.ValueSI < cut.UpperTemperature.ValueSI)
                {
                    // The two nearest cut points are overlapping
                    double Tcut1 = CentroidPoint(assay, cut);
                    double Tcut2 = CentroidPoint(assay, nextcut);
                    // Cuts that overlap but whose CentroidPoint temperatures are 9.0 or more apart
                    // are both kept, and the scan moves on.
                    if (Math.Abs(Tcut2 - Tcut1) < 9.0)
                    {
                        // the cutpoints are overlapping
                        // find out which one has larger range
                        double range1 = cut.UpperTemperature.ValueSI - cut.LowerTemperature.ValueSI;
                        double range2 = nextcut.UpperTemperature.ValueSI - nextcut.LowerTemperature.ValueSI;
                        // A positive difference means the next cut is wider, so the current one is
                        // removed; on a tie the next one is removed. Example: 300–400 (range 100)
                        // against 350–420 (range 70) gives −30, so the 350–420 cut goes.
                        double range = range2 - range1;
                        if (range > 0)
                            cutList.RemoveAt(istart);
                        else
                            cutList.RemoveAt(istart + 1);
                        continue;
                    }
                }
                istart++;
            }
            // Total number of cuts cannot be less than 2
            return (cutList.Count() > 2);
        }


        /// <summary>
        /// Blends each cut's shifted density with its GC density and returns the
        /// volume-yield-weighted density of the whole stream. Entry i of DensityDiff, GCFactor and
        /// GCDensity belongs to cut i+1. Cut 0, and any cut past the end of DensityDiff, keep
        /// InitDensity. GCFactor and GCDensity need at least DensityDiff's length, and VolYield at
        /// least InitDensity's.
        /// </summary>
        public double GCModifiedDensity(IAfamAssay assay, double[] InitDensity, double[] DensityDiff, double[] GCFactor, List<double> GCDensity, double[] VolYield)
        {
            double[] BlendDensity = new double[InitDensity.Count()];
            BlendDensity[0] = InitDensity[0];
            for (int i = 1; i < InitDensity.Count(); ++i)
            {
                if (i <= DensityDiff.Count())
                {
                    // Linear mix of the shifted density and the GC density, weighted by GCFactor.
                    // Example: InitDensity 800, DensityDiff 10, GCFactor 0.2 and GCDensity 700
                    // give 810 × 0.8 + 700 × 0.2 = 788.
                    BlendDensity[i] = (InitDensity[i] + DensityDiff[i - 1]) * (1 - GCFactor[i - 1]) + GCDensity[i - 1] * GCFactor[i - 1];
                }
                else
                {
                    BlendDensity[i] = InitDensity[i];
                }                
            }
            double NewStreamDensity = 0.0;
            for (int i = 0; i < BlendDensity.Count(); ++i)
            {
                // VolYield is in percent, so dividing by 100 makes the sum a weighted average when
                // the yields add to 100. Example: 800 at 40 % and 900 at 60 % give 320 + 540 =
                // 860.
                NewStreamDensity += BlendDensity[i] * VolYield[i] / 100.0;
            }
            return NewStreamDensity;
        }
        /// <summary>
        /// Blends cut property values with GC values, writes them into the microcut column of inst,
        /// and returns the assay's bulk value of inst. The bulk value is read only after every
        /// write is done. The three lists are indexed together, so GCFactor and GCProperty must be
        /// at least as long as newCutProp.
        /// </summary>
        public double GCModifiedPropertyCalculation(IAfamAssay assay, IAfamPropertyInstance inst, List<double> newCutProp, List<double> GCFactor, List<double> GCProperty)
        {            
            List<double> BlendProp = new List<double>();
            for (int i = 0; i < newCutProp.Count; ++i)
            {       
                // FEMPTY in either input marks a missing value and passes through unblended, so
                // the matching microcut is left unchanged below.
                if (newCutProp[i] == FEMPTY || GCProperty[i] == FEMPTY)
                {
                    BlendProp.Add(FEMPTY);
                }
                else
                {
                    BlendProp.Add(newCutProp[i] * (1 - GCFactor[i]) + GCProperty[i] * GCFactor[i]);
                }              
            }
            // Column of inst in the microcut table; rows are microcuts.
            int PropInd = assay.MicroCuts.Properties.IndexOf(inst);
            // Writing starts at microcut row 1, so BlendProp entry i lands in row i+1. This
            // matches the offset used in GCModifiedDensity and PopulateGC.
            int TempIndex = 1;
            foreach (double Temp in BlendProp)
            {
                double BlendTemp = Temp;
                // For RVP the blended value goes through ConvertFromIndex before the empty check
                // and before it is stored.
                if (inst.Property.Name == "RVP")
                    BlendTemp = ConvertFromIndex(BlendTemp, "RVP");
                if(BlendTemp == FEMPTY)
                {
                    // An empty value still advances the row, so later values stay aligned with
                    // their microcuts.
                    TempIndex++;
                    continue;
                }
                assay.MicroCuts[TempIndex, PropInd].SetValueSI(BlendTemp, false);
                TempIndex++;
            }
            return assay.BulkProperty(inst).ValueSI;
        }
        /// <summary>
        /// Writes blended density and molecular weight into microcuts 1 to GCDensity.Count. It
        /// appends one mass factor per microcut to GCMassFactor, which is added to and never
        /// cleared here. First() throws InvalidOperationException if the table has no
        /// StdLiquidDensity or MolecularWeight instance. initDens and initMW are indexed by
        /// microcut row; densDiff, GCFactors and GCMW share GCDensity's index.
        /// </summary>
        public void PopulateGC(IAfamAssay assay, double[] initDens, double[] initMW, double[] densDiff, double[] GCFactors, List<double> GCDensity, List<double> GCMW, List<double> GCMassFactor)
        {
            int densInd = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First());
            int mwInd = assay.MicroCuts.Properties.IndexOf(assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight").First());
            for (int i = 0; i < GCDensity.Count; ++i)
            {
                int cutind = i + 1;
                // Same mix as GCModifiedDensity: the shifted density weighted by 1 − GCFactor plus
                // the GC density weighted by GCFactor.
                double NewStreamDensity = (initDens[cutind] + densDiff[i]) * (1 - GCFactors[i]) + GCDensity[i] * GCFactors[i];
                assay.MicroCuts[cutind, densInd].SetValueSI(NewStreamDensity, false);
                // Molecular weight is interpolated from the unshifted initial value, with no
                // density-style shift. Example: initial 200, GC 100 and factor 0.3 give (100 −
                // 200) × 0.3 + 200 = 170.
                double NewStreamMW = (GCMW[i] - initMW[cutind]) * GCFactors[i] + initMW[cutind];
                assay.MicroCuts[cutind, mwInd].SetValueSI(NewStreamMW, false);

                // Runs only after this microcut's new density and molecular weight are stored, and
                // receives the blended values just computed.
                GCMassFactor.Add(SetGCVolume(assay, NewStreamDensity, GCDensity[i], NewStreamMW, GCMW[i], cutind, GCFactors[i]));
            }
        }
        /// <summary>
        /// Rescales one microcut's volume, mass and mole composition fractions so they sum to
        /// volFactor, Vol2Mass and the GetMoleSumFromVol value. Each component keeps its share of
        /// the existing composition. Returns Vol2Mass, the mass fraction that matches volume
        /// fraction volFactor.
        /// </summary>
        public double SetGCVolume(IAfamAssay assay, double cutDen, double pureDen, double cutMW, double pureMW, int cutIndex, double volFactor)
        {
            // Per-component volume, mass and moles of the existing composition, keyed by component
            // name. The totals below are the denominators for the shares written later.
            Dictionary<string, double> MassDictionary = new Dictionary<string, double>();
            Dictionary<string, double> VolumeDictionary = new Dictionary<string, double>();
            Dictionary<string, double> MoleDictionary = new Dictionary<string, double>();
            double totalMassInOilStream = 0.0;
            double totalVolInOilStream = 0.0;
            double totalMoleInOilStream = 0.0;

            foreach (var volCompInst in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
            {
                int volInd = assay.MicroCuts.Properties.IndexOf(volCompInst);
                string compName = volCompInst.Parameter.StringValue;
                // Only names in petroleumComps that ComponentList can resolve, and whose HysysID
                // is below 19999, take part.
                if (!petroleumComps.Contains(compName))
                {
                    continue;
                }
                IAfamComponent comp = ComponentList.FindComponent(compName);
                if (comp == null)
                {
                    continue;
                }
                if (comp.HysysID < 19999)
                {
                    // The cell must exist, be typed, be non-empty and be non-zero to contribute. A
                    // typed value other than AfamValueValueSI counts as zero volume.
                    if (assay.MicroCuts[cutIndex, volInd] != null && assay.MicroCuts[cutIndex, volInd].VType != default(AfamValueType) && assay.MicroCuts[cutIndex, volInd].ValueSI != FEMPTY
                        && assay.MicroCuts[cutIndex, volInd].ValueSI != 0.0)
                    {
                        double volComp = 0.0;
                        if (assay.MicroCuts[cutIndex, volInd].VType == AfamValueType.AfamValueValueSI)
                            volComp = assay.MicroCuts[cutIndex, volInd].ValueSI;
                        // A name seen twice keeps its first dictionary entry, while every
                        // occurrence still adds to the totals.
                        if (!VolumeDictionary.ContainsKey(compName)) VolumeDictionary.Add(compName, volComp);
                        totalVolInOilStream += volComp;
                        double compDens = FEMPTY;
                        // Without an SI density, the component keeps its volume but gets no mass
                        // or mole entry. Without an SI molecular weight, it keeps volume and mass
                        // but gets no mole entry.
                        if (comp.GetPropertyByName("StdLiquidDensity").VType == AfamValueType.AfamValueValueSI)
                            compDens = comp.GetPropertyByName("StdLiquidDensity").ValueSI;
                        else
                            continue;
                        double massComp = volComp * compDens;
                        totalMassInOilStream += massComp;
                        if (!MassDictionary.ContainsKey(compName)) MassDictionary.Add(compName, massComp);
                        double compMW = FEMPTY;
                        if (comp.GetPropertyByName("MolecularWeight").VType == AfamValueType.AfamValueValueSI)
                            compMW = comp.GetPropertyByName("MolecularWeight").ValueSI;
                        else
                            continue;
                        // Moles follow from volume × density / molecular weight.
                        double moleComp = volComp * compDens / compMW;
                        if (!MoleDictionary.ContainsKey(compName)) MoleDictionary.Add(compName, moleComp);
                        totalMoleInOilStream += moleComp;
                    }                    
                }
            }
            // Setting new Vol comp
            double Vol2Mass = (pureDen * volFactor) / (cutDen);
            // Vol2Mass, just computed, turns volume fraction volFactor into a mass fraction by the
            // density ratio. Example: volFactor 0.2, pure density 700 and cut density 788 give 140
            // / 788 ≈ 0.178. volSum is the matching mole total.
            double volSum = GetMoleSumFromVol(volFactor, cutDen, pureDen, cutMW, pureMW);            
            // Only names gathered above are rewritten, and a missing cell is first created with
            // CreateAt. Each share is volFactor × component volume / total volume. Example:
            // volumes 30 and 10 with volFactor 0.2 become 0.15 and 0.05.
            foreach (var volComp in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
            {
                if (VolumeDictionary.ContainsKey(volComp.Parameter.StringValue))
                {
                    int volCompInd = assay.MicroCuts.Properties.IndexOf(volComp);
                    IAfamPropertyValue MicroPropVal = assay.MicroCuts[cutIndex, volCompInd];
                    if (MicroPropVal == null)
                    {
                        MicroPropVal = assay.MicroCuts.CreateAt(cutIndex, volCompInd);
                    }
                    MicroPropVal.SetValueSI(volFactor * VolumeDictionary[volComp.Parameter.StringValue] / totalVolInOilStream, false);
                }
            }
            // Mass shares are scaled to sum to Vol2Mass, over the components that had an SI
            // density.
            foreach (var massComp in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
            {
                if (MassDictionary.ContainsKey(massComp.Parameter.StringValue))
                {
                    int massCompInd = assay.MicroCuts.Properties.IndexOf(massComp);
                    IAfamPropertyValue MicroPropVal = assay.MicroCuts[cutIndex, massCompInd];
                    if (MicroPropVal == null)
                    {
                        MicroPropVal = assay.MicroCuts.CreateAt(cutIndex, massCompInd);                       
                    }
                    MicroPropVal.SetValueSI(Vol2Mass * MassDictionary[massComp.Parameter.StringValue] / totalMassInOilStream, false);
                }
            }
            // Mole shares are scaled to sum to volSum, over the components that had both SI
            // density and molecular weight.
            foreach (var moleComp in assay.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition"))
            {
                if (MoleDictionary.ContainsKey(moleComp.Parameter.StringValue))
                {
                    int moleCompInd = assay.MicroCuts.Properties.IndexOf(moleComp);
                    IAfamPropertyValue MicroPropVal = assay.MicroCuts[cutIndex, moleCompInd];
                    if (MicroPropVal == null)
                    {
                        MicroPropVal = assay.MicroCuts.CreateAt(cutIndex, moleCompInd);
                    }
                    MicroPropVal.SetValueSI(volSum * MoleDictionary[moleComp.Parameter.StringValue] / totalMoleInOilStream, false);
                }
            }
            // This is the value PopulateGC appends to GCMassFactor.
            return Vol2Mass;
        }

        // Write the extrapolated values of a property into the microcuts outside its temperature range
        private void FillExtrapolationInMicroCuts(IAfamAssay assay, string PropName)
        {
            // Only the first instance of PropName is filled. A property with no instance or no
            // column index leaves the microcuts unchanged.
            var propInsts = assay.MicroCuts.Properties.PropertyInstancesForProperty(PropName);
            IAfamPropertyInstance propInst = null;
            if (propInsts.Any())
                propInst = propInsts.First();
            else
                return;

            int propIndex = assay.MicroCuts.Properties.IndexOf(propInst);
            if (propIndex < 0)
                return;

            // When this branch runs, _extrapolatedHigh must also hold PropName, since the
            // dictionary indexer throws KeyNotFoundException otherwise. A null list with the flag
            // set returns from the method, which also skips the low side.
            if (NeedExtrapolateHigh.ContainsKey(PropName))
            {
                bool needHigh = NeedExtrapolateHigh[PropName];
                List<double> highValues = _extrapolatedHigh[PropName];
                if (needHigh && highValues == null)
                    return;

                // valueIndex walks the extrapolated values while cutIndex tracks every microcut
                // row. Values therefore fill the qualifying cuts in cut order and stop when the
                // values run out.
                int valueIndex = 0;
                int cutIndex = 0;
                foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
                {
                    if (propInst.Property.RangeType == AfamPropertyRange.AfamPropertyRangeTemperature)
                    {
                        // A cut qualifies when it lies wholly at or above RangeMax, and only
                        // temperature-ranged properties are filled. Example: with RangeMax 600 and
                        // cuts starting at 590, 600 and 610, the second and third cuts get the
                        // first two values.
                        if (propInst.Property.RangeMax <= cut.LowerTemperature.ValueSI && highValues.Count > valueIndex)
                        {
                            assay.MicroCuts[cutIndex, propIndex].ValueSI = highValues[valueIndex];
                            valueIndex++;
                        }
                    }
                    cutIndex++;
                }
            }

            // Mirror of the high side for cuts lying wholly at or below RangeMin, using
            // NeedExtrapolateLow and _extrapolatedLow.
            if (NeedExtrapolateLow.ContainsKey(PropName))
            {
                bool needLow = NeedExtrapolateLow[PropName];
                List<double> lowValues = _extrapolatedLow[PropName];
                if (needLow && lowValues == null)
                    return;

                int valueIndex = 0;
                int cutIndex = 0;
                foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
                {
                    if (propInst.Property.RangeType == AfamPropertyRange.AfamPropertyRangeTemperature)
                    {
                        if (cut.UpperTemperature.ValueSI <= propInst.Property.RangeMin && lowValues.Count > valueIndex)
                        {
                            assay.MicroCuts[cutIndex, propIndex].ValueSI = lowValues[valueIndex];
                            valueIndex++;
                        }
                    }
                    cutIndex++;
                }
            }
        }

        // True if the only valid values of the property are on whole crude cuts
        private bool OnlyHasBulk(IAfamPropertiesForCutsTable table, IAfamPropertyInstance inst)
        {
            // Returns true only when at least one valid value sits on a whole-crude cut and no
            // valid value sits on any other cut. The first valid non-whole-crude value returns
            // false at once, and an empty table gives false.
            bool hasBulk = false;
            foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> entry in table.ValuesForProperty(inst))
            {
                if (IsWholeCrude(entry.Key) && IsValidPropertyValue(entry.Value))
                    hasBulk = true;
                else if (IsValidPropertyValue(entry.Value))
                    return false;
            }
            return hasBulk;
        }

        /// <summary>
        /// Fits properties to probable density
        /// </summary>
        /// <param name="assay"></param>
        /// <param name="byWt"></param>
        /// <param name="byVol"></param>        
        void DoShiftDensity(IAfamAssay assay, bool byWt, bool byVol)
        {
            // Name used to label solver log messages and passed to FitShiftDensNLA.
            string _stdLiquidDensity = "StdLiquidDensity";
            try
            {
                IAfamPropertiesForCutsTable rawData = null;
                    // A back-blend assay fits the heavy-stream raw data; otherwise the merged raw
                    // data is used.
                    if (assay.IsBackBlend)
                        rawData = assay.BackBlend.HeavyStreamRaw;
                    else
                        rawData = assay.MergedRawData;

                var propInstDens = rawData.Properties.PropertyInstancesForProperty(_stdLiquidDensity);

                // With no density property there is nothing to fit.
                if (!propInstDens.Any())
                {
                    return;
                }

                IAfamUnitValue lFrom = _unitTable.FindDimension("Temperature").FindValue("C");
                int calcCount = 0;
                int propCount = 0;
                // fit_t1_x holds fit-point temperatures in ascending order; fitX, fit_t2_x and
                // fitUpperT hold the density, lower and upper temperature at the same index. Every
                // insert touches all four, so they stay parallel. fitY, NWCList and calcTemps
                // record measured non-bulk cuts in raw-data order. yValuesFromCalc collects bulk
                // values for a separate fit.
                List<double> fitX = new List<double>();
                List<double> fitY = new List<double>();
                List<double> fit_t1_x = new List<double>();
                List<double> fit_t2_x = new List<double>();
                List<double> fitUpperT = new List<double>();
                List<double> calcTemps = new List<double>();
                List<double> yValuesFromCalc = new List<double>();

                // Modificaiton for ratio shift of overlap cuts
                string nOverlapCuts = "NonOverLappingCuts";
                // The NonOverLappingCuts table is reused when the assay already has it, otherwise
                // created, and is then refreshed from the raw data by MergeAndOverwrite.
                IAfamPropertiesForCutsTable NewTable = null;
                if (assay.namedRawDataCuts.ContainsKey(nOverlapCuts))
                    NewTable = assay.namedRawDataCuts[nOverlapCuts];
                else
                    NewTable = assay.CreatePropertiesForCutsTable(nOverlapCuts);

                if (NewTable == null)
                    return;
                NewTable.MergeAndOverwrite(rawData);

                // Remove the overlap cuts only fit bulk using linear shift
                // For micro cut ratio shift keep all the cut intervals
                if (!assay.IsBackBlend)
                    RemoveOverlappingCuts(NewTable);

                if (NewTable == null)
                    return;

                // We care only about the first density property
                IAfamPropertyInstance densityInst = propInstDens.First();

                // Accepted points widen this span through Math.Min and Math.Max, so maxT never
                // drops below IBP and minT never rises above FBP.
                double maxT = IBP;
                double minT = FBP;
                // When ReCutProperty yields a CentroidBoilTemp for a cut, that value replaces the
                // mid boiling temperature as the cut's fit temperature.
                IAfamPropertyInstance mtb = assay.CreatePropertyInstance("CentroidBoilTemp");
                List<IAfamCutDescription> NWCList = new List<IAfamCutDescription>();
                // Get valid temperatures and property values
                foreach (IAfamCutDescription c in NewTable.Cuts.Cuts)
                {
                    // Whole-crude cuts are not turned into temperature fit points.
                    if (IsWholeCrudeForTheCut(c))
                    {
                        continue;
                    }
                    double Temp_i = GetMidBoilingTemp(lFrom, c, assay);
                    double ReCutTemp = ReCutProperty(assay, mtb, c);
                    if (ReCutTemp != FEMPTY)
                        Temp_i = ReCutTemp;
                    IAfamPropertyValue densV = NewTable[c, densityInst];

                    if (densV != null && densV.VType == AfamValueType.AfamValueValueSI && densV.ValueSI != FEMPTY)
                    {
                        // k becomes the index of the first point at or above Temp_i, where the new
                        // point is inserted to keep the list sorted. minDT covers the points
                        // before k and the one at k, which include both nearest neighbours. An
                        // empty list leaves k at 0 and minDT at 1000.
                        int k = 0;
                        double minDT = 1000.0;
                        for (k = 0; k < fit_t1_x.Count; k++)
                        {
                            minDT = Math.Min(minDT, Math.Abs(Temp_i - fit_t1_x[k]));
                            if (Temp_i <= fit_t1_x[k])
                            {
                                break;
                            }
                        }
                        // A point is kept only if it lies at least 25 from its neighbours.
                        // Example: with points at 350 and 420, a cut at 400 is 20 from 420 and is
                        // dropped. A cut at 390 (gaps 40 and 30) is inserted at index 1.
                        if (minDT >= 25)
                        {
                            fit_t1_x.Insert(k, Temp_i);
                            fitX.Insert(k, densV.ValueSI);
                            fit_t2_x.Insert(k, c.LowerTemperature.ValueSI);
                            fitUpperT.Insert(k, c.UpperTemperature.ValueSI);
                            calcCount++;

                            minT = Math.Min(minT, Temp_i);
                            maxT = Math.Max(maxT, Temp_i);
                        }
                    }
                }

                bool fLinkABML = false;
                bool fABMLnit = false;
                bool fInit = false;
                // ABML is initialized here only if it was not already, and fABMLnit records that.
                // The uninitialization after the loop then undoes only what this method started.
                if (myABML != null)
                {
                    fLinkABML = myABML.ABML_IsInitialized();
                    if (!fLinkABML)
                    {
                        fInit = myABML.ABML_Initialization();
                        fABMLnit = true;
                    }
                }
                // Recut densities exactly equal to either limit are rejected later.
                double lowerLimitSI = densityInst.Property.LowerLimit;
                double upperLimitSI = densityInst.Property.UpperLimit;
                // This flag is never changed in this method, so the ratio branch always runs and
                // shifts multiply values rather than add to them.
                bool fWholeCrudePropDefault = true;
                // These track the non-bulk cuts that have a calculated value: their count, the
                // sums of measured and calculated values, and both values at the lowest and
                // highest temperature. The max tracker starts at IBP, so only temperatures above
                // IBP replace it; the min tracker starts at FBP in the same way.
                int wholeCrudeCount = 0;
                double wholeCrudeMaxType = IBP;       /* Max boiling temp in a whole crude cut */
                double wholeCrudeMaxVal = 0.0;
                double wholeCrudeMaxCalc = 0.0;
                double wholeCrudeMinType = FBP;       /* Largest value for this parameter */
                double wholeCrudeMinVal = 0.0;
                double wholeCrudeMinCalc = 0.0;
                double wvol_yield = 0.0;
                double wval_yield = 0.0;

                double temp_i;

                // This pass walks rawData, not the pruned NewTable, and accepts points 15 apart
                // where the first pass needed 25.
                for (int i = 0; i < rawData.Cuts.Length; i++)
                {
                    IAfamCutDescription c = rawData.Cuts[i];

                    IAfamPropertyValue propV = rawData[c, densityInst];
                    // A whole-crude cut joins the bulk fit when the property adjusts its bulk
                    // value or its bulk option is whole crude.
                    bool includeInCalc = (IsWholeCrude(c) && densityInst.Property.AdjustBulkValue) ||
                                        (IsWholeCrude(c) && assay.PropertyBulkOptions.GetPropertyOption(densityInst.Property.Name) == BulkOption.PropOptionWholeCrude);

                    // Under the whole-cut option, whole-crude values are skipped unless they are
                    // the property's only valid values.
                    if (IsWholeCrude(c) && assay.PropertyBulkOptions.GetPropertyOption(densityInst.Property.Name) == BulkOption.PropOptionWholeCut &&
                        !OnlyHasBulk(rawData, densityInst))
                    {
                        continue;
                    }

                    if (propV != null && propV.VType == AfamValueType.AfamValueValueSI && propV.ValueSI != FEMPTY)
                    {
                        double value_from_calc = FEMPTY;

                        temp_i = GetMidBoilingTemp(lFrom, c, assay);
                        double ReCutTemp = ReCutProperty(assay, mtb, c);
                        if (ReCutTemp != FEMPTY)
                            temp_i = ReCutTemp;
                        // Bulk values do not use up an entry of CalculatedValues.
                        if (includeInCalc)
                        {
                            // Save the bulk values, they are fitted separately
                            yValuesFromCalc.Add(propV.ValueSI);
                            continue;
                        }
                        else
                        {
                            // propCount advances once per valid non-bulk value, so
                            // CalculatedValues must list those cuts in the same order and be at
                            // least as long. The listing near the end checks for equal counts
                            // before printing.
                            value_from_calc = CalculatedValues[propCount];
                            propCount++;
                            fitY.Add(propV.ValueSI);
                            NWCList.Add(c);
                            calcTemps.Add(temp_i);

                            // An empty calculated value keeps the cut in fitY but leaves it out of
                            // the ratios and the fit points.
                            if (value_from_calc != FEMPTY)
                            {
                                wholeCrudeCount++;
                                wvol_yield = wvol_yield + propV.ValueSI;
                                wval_yield = wval_yield + value_from_calc;

                                if (temp_i < wholeCrudeMinType)
                                {
                                    wholeCrudeMinType = temp_i;
                                    wholeCrudeMinCalc = value_from_calc;
                                    wholeCrudeMinVal = propV.ValueSI;
                                }

                                if (temp_i > wholeCrudeMaxType)
                                {
                                    wholeCrudeMaxType = temp_i;
                                    wholeCrudeMaxCalc = value_from_calc;
                                    wholeCrudeMaxVal = propV.ValueSI;
                                }

                                // Both bounds are lowered by 0.1 before the containment test.
                                // Example: a 290–410 cut against a stored 300–400 gives 289.9 ≤
                                // 300 and 409.9 ≥ 400, so minDT becomes 0 and the cut is not
                                // added. An identical 300–400 cut fails 399.9 ≥ 400 and is judged
                                // by distance alone.
                                double LowerT = c.LowerTemperature.ValueSI - 0.1;
                                double UpperT = c.UpperTemperature.ValueSI - 0.1;
                                double minDT = 1000.0;
                                // Unlike the first pass, this scan does not stop at k, so minDT
                                // covers every stored point. k stays −1 when all stored points are
                                // cooler, and the new point is appended.
                                int k = -1;
                                for (int j = 0; j < fitX.Count; ++j)
                                {
                                    minDT = Math.Min(minDT, Math.Abs(temp_i - fit_t1_x[j]));
                                    if (k == -1 && temp_i <= fit_t1_x[j])
                                        k = j;
                                    if (LowerT <= fit_t2_x[j] && UpperT >= fitUpperT[j])
                                        minDT = 0.0;
                                }
                                if (k == -1)
                                    k = fitX.Count;

                                // Example: with stored points at 350 and 420, a cut at 405 is 15
                                // from 420 and is inserted at index 1.
                                if (minDT >= 15)
                                {
                                    fit_t1_x.Insert(k, temp_i);
                                    fitX.Insert(k, propV.ValueSI);
                                    fit_t2_x.Insert(k, c.LowerTemperature.ValueSI);
                                    fitUpperT.Insert(k, c.UpperTemperature.ValueSI);
                                    calcCount++;

                                    minT = Math.Min(minT, temp_i);
                                    maxT = Math.Max(maxT, temp_i);
                                }

                            }
                        }
                    }
                }
                // Undoes only an initialization this method made.
                if (fABMLnit == true && myABML != null)
                {
                    myABML.ABML_Uninitialization();
                }

                // With no calculated values and no bulk values there is nothing to fit; otherwise
                // the sums become means.
                if (wholeCrudeCount == 0)
                {
                    if (yValuesFromCalc.Count == 0)
                        return;
                }
                else
                {
                    wvol_yield = wvol_yield / wholeCrudeCount;
                    wval_yield = wval_yield / wholeCrudeCount;
                }
                double fitxratio = 1.0;
                double fityratio = 1.0;
                double wavy_shift = 1.0;
                if (fWholeCrudePropDefault)
                {
                    // fitxratio is mean measured over mean calculated; fityratio is the ratio at
                    // the coolest tracked point and wavy_shift the ratio at the hottest. Each
                    // stays 1.0 when its denominator is zero. Example: means of 850 and 800 give
                    // fitxratio 1.0625.
                    if (wval_yield != 0.0)        /* division by 0 catch */
                        fitxratio = wvol_yield / wval_yield;
                    if (wholeCrudeMinCalc != 0.0)      /* division by 0 catch */
                        fityratio = wholeCrudeMinVal / wholeCrudeMinCalc;
                    if (wholeCrudeMaxCalc != 0.0)      /* division by 0 catch */
                        wavy_shift = wholeCrudeMaxVal / wholeCrudeMaxCalc;
                }

                AMOSretcode rc;

                IAMOSNonLinearEquationSolverFactory factory = null;
                IAMOSMessagesHandler messages = null;
                FitShiftDensNLA fit = null;                
                bool isDusp = false;
                
                // The spline-point fit needs at least three points spanning more than 100. Points
                // at 350, 420 and 500 span 150 and qualify.
                if (calcCount >= 3 && maxT > (minT + 100))
                {
                    if (AddShiftPoints && !assay.IsBackBlend)
                    {
                        // Measured points are spliced in once a full-range cut passes minT. Cuts
                        // within 50 of the measured span are skipped. Other cuts are added only
                        // when at least 50 above the last added temperature, using their recut
                        // density.
                        List<IAfamCutDescription> cutList1 = AddFullRangeCuts(assay);
                        List<double> Y_from_calc = new List<double>();
                        List<double> fitXnew = new List<double>();
                        bool addedCuts = false;
                        double maxT_in = IBP;
                        for (int j = 0; j < cutList1.Count(); ++j)
                        {
                            IAfamCutDescription ac = cutList1[j];
                            double tem0 = GetMidBoilingTemp(lFrom, ac, assay);
                            double ReCutTemp1 = ReCutProperty(assay, mtb, ac);
                            if (ReCutTemp1 != FEMPTY)
                                tem0 = ReCutTemp1;
                            // Copying at this moment keeps the combined list ascending: extra
                            // points below minT come first, then the measured points, then any
                            // points above.
                            if (tem0 > minT && addedCuts == false)
                            {
                                for (int m = 0; m < fit_t1_x.Count; m++)
                                {
                                    Y_from_calc.Add(fit_t1_x[m]);
                                    fitXnew.Add(fitX[m]);
                                    maxT_in = Math.Max(maxT_in, fit_t1_x[m]);
                                }
                                addedCuts = true;
                            }

                            if (tem0 >= minT - 50 && tem0 <= maxT + 50)
                            {
                                // covered by the measured points added above
                            }
                            else if (tem0 >= (maxT_in + 50))
                            {
                                double T_from_calc = FEMPTY;
                                T_from_calc = ReCutProperty(assay, densityInst, ac);
                                // Recut values that are empty, NaN or exactly at a property limit
                                // are not used.
                                if (T_from_calc != FEMPTY && !Double.IsNaN(T_from_calc) && T_from_calc != lowerLimitSI && T_from_calc != upperLimitSI)
                                {
                                    // Points above maxT are scaled by the hottest-point ratio and
                                    // others by the coolest-point ratio. For the density property,
                                    // only points above maxT are scaled. Example: a recut 900
                                    // above maxT with wavy_shift 1.02 becomes 918.
                                    if (tem0 > maxT)
                                        fitxratio = wavy_shift;
                                    else
                                        fitxratio = fityratio;
                                    if (tem0 > maxT || densityInst.Property.Name != "StdLiquidDensity")
                                    {
                                        if (fWholeCrudePropDefault)
                                            T_from_calc = T_from_calc * fitxratio;
                                        else
                                            T_from_calc = T_from_calc + fitxratio;
                                    }
                                    Y_from_calc.Add(tem0);
                                    fitXnew.Add(T_from_calc);
                                    // Moving maxT_in to this temperature enforces the 50 spacing
                                    // for the next extra point.
                                    maxT_in = tem0;
                                }

                            }
                        }

                        // When no full-range cut lies above minT, the measured points are appended
                        // after any extra points.
                        if (addedCuts == false)
                        {
                            for (int i = 0; i < fit_t1_x.Count; ++i)
                            {
                                Y_from_calc.Add(fit_t1_x[i]);
                                fitXnew.Add(fitX[i]);
                                maxT_in = Math.Max(maxT_in, fit_t1_x[i]);
                            }
                            addedCuts = true;
                        }

                        // The fit now uses the combined list, and calcCount is reset to its
                        // length.
                        fit_t1_x = Y_from_calc;
                        fitX = fitXnew;
                        calcCount = fitX.Count;
                    }
                    isDusp = true;
                }

                // If loading fails, the factory stays null and the message is already written, so
                // the method returns below.
                StartNl2sol(out factory, out messages);

                if (factory == null)
                    // Error on AMOS: it IS logged
                    return;
                // The spline path fits fit_t1_x against fitX. Otherwise, when measured non-bulk
                // values exist, the fit starts from the property's microcut values scaled by
                // fitxratio. With neither, no distillation fit runs.
                if (isDusp)
                {
                    fit = new FitShiftDensNLA(this, assay, _stdLiquidDensity, densityInst, fit_t1_x,
                                                fitX,
                                                fitY, byWt, byVol, messages, NWCList) as FitShiftDensNLA;
                }
                else if (fitY.Count > 0)
                {
                    //This is to fit the data from the distillations
                    double[] calcPropsArr = null;
                    calcPropsArr = GetAfamPropsInC(assay.MicroCuts, densityInst.Property.Name);
                    for (int i = 0; i < calcPropsArr.Length; ++i)
                        calcPropsArr[i] *= fitxratio;
                    fit = new FitShiftDensNLA(this, assay, _stdLiquidDensity, densityInst, calcPropsArr,
                                                            fitY,
                                                            byWt, byVol, false, messages, NWCList) as FitShiftDensNLA;
                }
                if (fit != null)
                {
                    IAMOSNonLinearEquationSolver slv;
                    factory.CreateSolver(fit, messages, out slv);
                    fit.SetSolver(slv);

                    int iterCount;

                    // The solver is initialized once, then stepped while it reports busy. Any
                    // other code ends the loop, and a result other than success is only logged
                    // before processing continues.
                    rc = slv.SolveStep(AMOSSolverDirective.SDRInitializeNonLinearSolve, out iterCount);
                    while (rc == AMOSretcode.AMOSRCSolverBusy)
                    {
                        rc = slv.SolveStep(AMOSSolverDirective.SDRSolve, out iterCount);
                    }

                    if (rc != AMOSretcode.AMOSRCSuccess)
                    {
                        messages.WriteToOutputDevice(
                          " DoShift " + _stdLiquidDensity + ": failed to convrge\n");
                    }
                    (((IDisposable)(slv)) as IDisposable).Dispose();

                    // The table lists each spline point with its initial and fitted value. It then
                    // lists each measured cut in the header's column order, but only when
                    // CalculatedValues matches calcTemps in length.
                    if (fit.calcList0 != null)
                    {
                        messages.WriteToOutputDevice(
                          "\n  MidT     Spec Value      Init Calc     Final Calc\n");
                        if (isDusp == true)
                        {
                            for (int i = 0; i < fit_t1_x.Count; ++i)
                            {
                                messages.WriteToOutputDevice(String.Format("{0,8:F} {1,14} {2,14:E} {3,14:E}\n",
                                    fit_t1_x[i], "Spline Point", fitX[i],
                                    fit.valsArr[i]));
                            }
                        }

                        if (CalculatedValues.Count == calcTemps.Count)
                        {
                            for (int p = 0; p < calcTemps.Count; ++p)
                            {
                                messages.WriteToOutputDevice(String.Format("{0,8:F} {1,14:E} {2,14:E} {3,14:E}\n",
                                    calcTemps[p], fitY[p], fit.calcList0[p], CalculatedValues[p]));
                            }
                        }
                    }

                    messages.FlushOutputDevice();
                }

                // Bulk values get their own fit after the distillation fit, with no cut list. It
                // reuses the factory, or starts one if none was made.
                if (yValuesFromCalc.Count > 0)
                {
                    if (factory == null)
                        StartNl2sol(out factory, out messages);

                    if (factory == null)
                        // Error on AMOS: it IS logged
                        return;

                    double[] calcPropsArr = null;

                    // Unlike the distillation fit, these starting values are not scaled by
                    // fitxratio.
                    calcPropsArr = GetAfamPropsInC(assay.MicroCuts, densityInst.Property.Name);
                    fit = new FitShiftDensNLA(this, assay, _stdLiquidDensity, densityInst, calcPropsArr,
                                                            yValuesFromCalc,
                                                            byWt, byVol, true, messages, null) as FitShiftDensNLA;

                    IAMOSNonLinearEquationSolver slv;
                    factory.CreateSolver(fit, messages, out slv);
                    fit.SetSolver(slv);

                    int iterCount;
                    rc = slv.SolveStep(AMOSSolverDirective.SDRInitializeNonLinearSolve, out iterCount);
                    while (rc == AMOSretcode.AMOSRCSolverBusy)
                    {
                        rc = slv.SolveStep(AMOSSolverDirective.SDRSolve, out iterCount);
                    }

                    if (rc != AMOSretcode.AMOSRCSuccess)
                    {
                        messages.WriteToOutputDevice(
                          " DoShift " + _stdLiquidDensity + ": failed to convrge\n");
                    }

                    (((IDisposable)(slv)) as IDisposable).Dispose();

                    messages.FlushOutputDevice();
                }
                // The factory is disposed once at the end and covers both fits; each solver was
                // disposed right after its own solve.
                if (factory != null)
                {
                    (((IDisposable)(factory)) as IDisposable).Dispose();
                }

            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Creates the message handler on the first call and caches it in aosmsghandler, so
        /// ShiftLog and Nl2solMsg are read only then.
        /// </summary>
        public IAMOSMessagesHandler AosMsgHandler()
        {
            // We will make a "file" based message handler
            // e.g. if we would like to know the convergence steps

            if (aosmsghandler == null)
            {
                // A ShiftLog of TRACE or DEBUG, in any letter case, selects those handlers; any
                // other value is taken as a file path and sets Nl2solMsg to 3. Without ShiftLog,
                // an Nl2solMsg of 1, 2 or 3 selects trace, debug or default file output, and any
                // other value selects a null handler.
                string msgsPath = Environment.GetEnvironmentVariable("ShiftLog");

                if (msgsPath != null)
                {
                    if (msgsPath.ToUpperInvariant().Equals("TRACE"))
                        aosmsghandler = (IAMOSMessagesHandler)new AosTraceMsgHandler();
                    else
                        if (msgsPath.ToUpperInvariant().Equals("DEBUG"))
                        aosmsghandler = (IAMOSMessagesHandler)new AosDebugMsgHandler();
                    else
                    {
                        Nl2solMsg = 3;  /* inhibit AosDebugMsgHandler */
                        aosmsghandler = (IAMOSMessagesHandler)new AosFileMsgHandler(msgsPath);
                    }
                }
                else if (Nl2solMsg == 1)
                    aosmsghandler = (IAMOSMessagesHandler)new AosTraceMsgHandler();
                else if (Nl2solMsg == 2)
                    aosmsghandler = (IAMOSMessagesHandler)new AosDebugMsgHandler();
                else if (Nl2solMsg == 3)
                    aosmsghandler = (IAMOSMessagesHandler)new AosFileMsgHandler();
                else
                    aosmsghandler = (IAMOSMessagesHandler)new AosNullMsgHandler();
            }

            return aosmsghandler;
        }

        /// <summary>
        /// Returns the cached message handler and a solver factory loaded from aos_nl2sol.dll. If
        /// loading throws, it logs the failure and returns a null factory, so callers must check
        /// for null.
        /// </summary>
        void StartNl2sol(out IAMOSNonLinearEquationSolverFactory _factory,
            out IAMOSMessagesHandler _messages)
        {
            _messages = AosMsgHandler();

            _factory = null;

            try
            {
                string dllName = "aos_nl2sol.dll";
                _factory = new NonLinearSolverFactory(dllName);
            }
            catch
            {
                _messages.WriteToOutputDevice("Failed to load aos_nl2sol solver.  Please verify that the required\n");
                _messages.WriteToOutputDevice("  Aspen Open Solver of the correct version is installed.\n");
                return;
            }

            // Solver settings: at most 10 iterations, only statistics printing, a numerical
            // Jacobian, a relative function tolerance of 1e-4 and a finite-difference step of
            // 1e-12.
            IAMOSParameterTable _factory_parms = _factory as IAMOSParameterTable;
            _factory_parms.SetParameter("MaxIter", 10); /* 10 iterations maximum */
            _factory_parms.SetParameter("ParPrt", 0);
            _factory_parms.SetParameter("X0Prt", 0);
            _factory_parms.SetParameter("SolPrt", 0);
            _factory_parms.SetParameter("StatPrt", 1);
            _factory_parms.SetParameter("NumJac", 1);       /* Numerical Jacobian */
            _factory_parms.SetParameter("RelFTol", 1.0e-4);   /* Reduce convergence criterion */
            _factory_parms.SetParameter("EpsFcn", 1.0e-12);   /* Needed to force finite diff step to min value */
        }
    }

}
