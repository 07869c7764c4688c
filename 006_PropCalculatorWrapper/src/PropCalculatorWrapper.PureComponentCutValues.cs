/*
 * Derives per-cut properties of the pure light components from the component library and writes
 * them into the assay's MicroCuts table, either by volume, by mass, or as blending indexes. Each
 * public *Props method reads the per-cut yields and calls its *CutValue method for every cut from
 * 0 to _pureIndex inclusive. A *CutValue method forms a yield-weighted average of each listed
 * property over the qualifying components in that cut. It then stores the average in empty cells,
 * or blends it with an existing value in proportion to the pure components' share of the cut. The
 * volume and mass paths finish by handing the paraffin and olefin averages to
 * PureParaffinsOlefins, which keeps those two properties consistent with each other.
 */
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region Pure Component Assay

        #region PN_Component_CutYield

        #region PN_Component

        #region PN_Component_Volume

        /// <summary>
        /// Averages every property named in PureVolume over the components listed under
        /// "VolumeComposition" in one cut, with each component's volume yield as its weight. The
        /// averages are written back to the matching MicroCuts columns. cutYield is indexed by cut,
        /// and only its zero test is used here.
        /// </summary>
        public void PureVolumeComponentCutValue(IAfamAssay assay, double[] cutYield, int cutIndex, List<string> pureShifted)
        {
            // Cuts with zero yield are left untouched.
            if (cutYield[cutIndex] == 0) return;
            int count = PureVolume.Count();
            // propWeightedSum and weights run parallel to PureVolume. Per property, weights
            // gathers the yield of components that lack that property, so those components can be
            // removed from the divisor later.
            List<double> propWeightedSum = new List<double>(count);
            List<double> weights = new List<double>(count);
            List<int> propIndexes = new List<int>(count);

            for (int i = 0; i < count; i++)
            {
                propWeightedSum.Add(0);
                weights.Add(0);
            }
            double tempTotalYield = 0;

            // Each "VolumeComposition" instance is one column whose parameter string names the
            // component whose fraction of the cut it holds.
            foreach (var note in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
            {
                int thisPropIndex = assay.MicroCuts.Properties.IndexOf(note);
                string compName = note.Parameter.StringValue;
                // A component counts only if it is in petroleumComps, is found in ComponentList,
                // and has a HysysID below 19999.
                if (!petroleumComps.Contains(compName))
                {
                    continue;
                }
                IAfamComponent thisComp = ComponentList.FindComponent(compName);
                if (thisComp == null)
                {
                    continue;
                }
                if (thisComp.HysysID < 19999)
                {
                    // Components with no usable yield in this cut add nothing to either the sums
                    // or the total yield.
                    if (assay.MicroCuts[cutIndex, thisPropIndex] == null ||
                        assay.MicroCuts[cutIndex, thisPropIndex].VType == AfamValueType.afam_NotPresent ||
                        assay.MicroCuts[cutIndex, thisPropIndex].ValueSI == FEMPTY)
                    {
                        continue;
                    }
                    double yield = assay.MicroCuts[cutIndex, thisPropIndex].ValueSI;
                    for (int propIndex = 0; propIndex < propWeightedSum.Count; propIndex++)
                    {
                        double propValue = FEMPTY;
                        IAfamPropertyValue pval = thisComp.GetPropertyByName(PureVolume[propIndex]);
                        if (pval != null && pval.VType != AfamValueType.afam_NotPresent)
                            propValue = pval.ValueSI;
                        // A component missing this property still counts toward tempTotalYield, so
                        // its yield is recorded here and removed from the divisor when the average
                        // is taken.
                        if (propValue == FEMPTY)
                        {
                            weights[propIndex] += yield;
                        }
                        else
                        {
                            // AnilinePoint and FreezePoint are shifted by 273.15 before weighting,
                            // and the shift is undone before the values are stored.
                            if (PureVolume[propIndex] == "AnilinePoint" ||
                                PureVolume[propIndex] == "FreezePoint")
                                propValue += 273.15;
                            propWeightedSum[propIndex] += yield * propValue;
                        }
                    }

                    // tempTotalYield is the combined yield of every qualifying component in the
                    // cut. It is both the divisor base and the blending weight used below.
                    tempTotalYield += yield;

                }
            }

            // The average divides by the yield of the components that had the property. Example: A
            // has yield 0.2 and value 10, B has yield 0.1 and no value. Then the sum is 2.0, the
            // total is 0.3 and weights is 0.1, so the average is 2.0 / 0.2 = 10. If no component
            // had the value, or none qualified (0 == 0), the result is FEMPTY.
            for (int i = 0; i < weights.Count; i++)
            {
                if (tempTotalYield == weights[i])
                    propWeightedSum[i] = FEMPTY;
                else
                    propWeightedSum[i] /= tempTotalYield - weights[i];
            }
            // Properties in pureShifted are skipped. Paraffins and olefins are also skipped here
            // because PureParaffinsOlefinsByVol writes them as a pair.
            for (int i = 0; i < PureVolume.Count(); i++)
            {
                if (pureShifted.Contains(PureVolume[i]))
                    continue;
                if (PureVolume[i] == "ParaffinsByVol" || PureVolume[i] == "OlefinsByVol")
                    continue;
                // Nothing is written if the MicroCuts table has no column for this property.
                var props = assay.MicroCuts.Properties.PropertyInstancesForProperty(PureVolume[i]);
                if (props.Count() > 0)
                {
                    int microCutsProp = assay.MicroCuts.Properties.IndexOf(props.First());
                    IAfamPropertyValue pval = assay.MicroCuts[cutIndex, microCutsProp];
                    double propValue = FEMPTY;
                    // If the cell does not exist yet, it is created and receives the average
                    // directly.
                    if (pval == null)
                    {
                        pval = assay.MicroCuts.CreateAt(cutIndex, microCutsProp);

                        if ((PureVolume[i] == "AnilinePoint" || PureVolume[i] == "FreezePoint") && propWeightedSum[i] != FEMPTY)
                            propValue = propWeightedSum[i] - 273.15;
                        else
                            propValue = propWeightedSum[i];
                        pval.SetValueSI(propValue, false);
                    }
                    else
                    {
                        if ((PureVolume[i] == "AnilinePoint" || PureVolume[i] == "FreezePoint") && propWeightedSum[i] != FEMPTY)
                            propValue = propWeightedSum[i] - 273.15;
                        else
                            propValue = propWeightedSum[i];

                        // An existing cell that is not present or FEMPTY is simply overwritten.
                        if (pval.VType == AfamValueType.afam_NotPresent || pval.ValueSI == FEMPTY)
                            pval.SetValueSI(propValue, false);
                        else
                        {
                            if (propValue == FEMPTY)
                            {
                                // A FEMPTY average clears an existing value only when the pure
                                // components make up the whole cut, that is, when the total is
                                // within 0.001 of 1 or above it. Otherwise the existing value is
                                // kept.
                                if ((1 - tempTotalYield) < 0.001)
                                {
                                    pval.SetValueSI(propValue, false);
                                }
                            }
                            else
                            {
                                // This blend equals total*new + (1-total)*old. Example: old 50,
                                // new 80, total 0.25 gives (80-50)*0.25+50 = 57.5.
                                double oldValue = pval.ValueSI;
                                pval.SetValueSI((propValue - oldValue) * tempTotalYield + oldValue, false);
                            }
                        }
                    }
                }
            }
           
            // Receives the unconverted averages, since the paraffin and olefin entries carry no
            // temperature shift.
            PureParaffinsOlefinsByVol(assay, cutIndex, propWeightedSum, tempTotalYield);
     

        }

        /// <summary>
        /// Reads the volume yield of every cut and processes cuts 0 through _pureIndex inclusive,
        /// so _pureIndex must be a valid index into propValues.
        /// </summary>
        public void PureVolumeComponentProps(IAfamAssay assay, List<string> pureShifted)
        {
            double[] propValues = GetAfamProps(assay.MicroCuts, "CutYieldByVol");

            for (int cutIndex = 0; cutIndex <= _pureIndex; cutIndex++)
            {
                PureVolumeComponentCutValue(assay, propValues, cutIndex, pureShifted);
            }
        }

        #endregion

        #region PN_Component_Mass
        /// <summary>
        /// Mass-based counterpart of PureVolumeComponentCutValue. It uses the components under
        /// "MassComposition" and the properties in PureMass, and it applies no temperature shift.
        /// Averaging, the FEMPTY rules and the blending by tempTotalYield are otherwise the same.
        /// </summary>
        public void PureMassComponentCutValue(IAfamAssay assay, double[] cutYield, int cutIndex, List<string> pureShifted)
        {
            if (cutYield[cutIndex] == 0) return;
            int count = PureMass.Count();
            List<double> propWeightedSum = new List<double>(count);
            List<double> weights = new List<double>(count);
            List<int> propIndexes = new List<int>(count);

            for (int i = 0; i < count; i++)
            {
                propWeightedSum.Add(0);
                weights.Add(0);
            }
            double tempTotalYield = 0;

            // Here each column holds a component's mass fraction of the cut, so the weights are
            // mass yields.
            foreach (var note in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
            {
                int thisPropIndex = assay.MicroCuts.Properties.IndexOf(note);
                string compName = note.Parameter.StringValue;
                if (!petroleumComps.Contains(compName))
                {
                    continue;
                }
                IAfamComponent thisComp = ComponentList.FindComponent(compName);
                if (thisComp == null)
                {
                    continue;
                }
                if (thisComp.HysysID < 19999)
                {
                    if (assay.MicroCuts[cutIndex, thisPropIndex] == null ||
                        assay.MicroCuts[cutIndex, thisPropIndex].VType == AfamValueType.afam_NotPresent ||
                        assay.MicroCuts[cutIndex, thisPropIndex].ValueSI == FEMPTY)
                    {
                        continue;
                    }
                    double yield = assay.MicroCuts[cutIndex, thisPropIndex].ValueSI;
                    for (int propIndex = 0; propIndex < propWeightedSum.Count; propIndex++)
                    {
                        double propValue = FEMPTY;
                        IAfamPropertyValue pval = thisComp.GetPropertyByName(PureMass[propIndex]);
                        if (pval != null && pval.VType != AfamValueType.afam_NotPresent)
                            propValue = pval.ValueSI;
                        // Yield of components lacking the property is kept apart so that only
                        // components with a value form the divisor.
                        if (propValue == FEMPTY)
                        {
                            weights[propIndex] += yield;
                        }
                        else
                            propWeightedSum[propIndex] += yield * propValue;
                    }

                    tempTotalYield += yield;

                }
            }

            for (int i = 0; i < weights.Count; i++)
            {
                if (tempTotalYield == weights[i])
                    propWeightedSum[i] = FEMPTY;
                else
                    propWeightedSum[i] /= tempTotalYield - weights[i];
            }
            // ParaffinsByWt and OlefinsByWt are excluded from this loop because
            // PureParaffinsOlefinsByWt writes them together.
            for (int i = 0; i < PureMass.Count(); i++)
            {
                if (pureShifted.Contains(PureMass[i]))
                    continue;
                if (PureMass[i] == "ParaffinsByWt" || PureMass[i] == "OlefinsByWt")
                    continue;
                var props = assay.MicroCuts.Properties.PropertyInstancesForProperty(PureMass[i]);
                if (props.Count() > 0)
                {
                    int microCutsProp = assay.MicroCuts.Properties.IndexOf(props.First());
                    IAfamPropertyValue pval = assay.MicroCuts[cutIndex, microCutsProp];
                    double propValue = FEMPTY;
                    // A missing cell is created and set to the average, even when that average is
                    // FEMPTY.
                    if (pval == null)
                    {
                        pval = assay.MicroCuts.CreateAt(cutIndex, microCutsProp);

                        propValue = propWeightedSum[i];
                        pval.SetValueSI(propValue, false);
                    }
                    else
                    {
                        propValue = propWeightedSum[i];

                        // An empty or not-present cell takes the new average. A filled cell is
                        // either cleared, when the whole cut is pure components, or blended by
                        // tempTotalYield.
                        if (pval.VType == AfamValueType.afam_NotPresent || pval.ValueSI == FEMPTY)
                            pval.SetValueSI(propValue, false);
                        else
                        {
                            if (propValue == FEMPTY)
                            {
                                if ((1 - tempTotalYield) < 0.001)
                                {
                                    pval.SetValueSI(propValue, false);
                                }
                            }
                            else
                            {
                                double oldValue = pval.ValueSI;
                                pval.SetValueSI((propValue - oldValue) * tempTotalYield + oldValue, false);
                            }
                        }
                    }
                }
            }

            // propWeightedSum must still be in PureMass order, because the paraffin and olefin
            // positions are passed as fixed indexes.
            PureParaffinsOlefinsByWt(assay, cutIndex, propWeightedSum, tempTotalYield);
        }
        /// <summary>
        /// Positions 10 and 9 of the PureMass averages are passed as paraffinIndex and olefinIndex
        /// respectively.
        /// </summary>
        public void PureParaffinsOlefinsByWt(IAfamAssay assay, int cutIndex, List<double> propValues, double total)
        {

            PureParaffinsOlefins(assay, cutIndex, propValues, total, "OlefinsByWt", "ParaffinsByWt", 10, 9);
        }
        /// <summary>
        /// Positions 6 and 5 of the PureVolume averages are passed as paraffinIndex and olefinIndex
        /// respectively.
        /// </summary>
        public void PureParaffinsOlefinsByVol(IAfamAssay assay, int cutIndex, List<double> propValues, double total)
        {

            PureParaffinsOlefins(assay, cutIndex, propValues, total, "OlefinsByVol", "ParaffinsByVol", 6, 5);
        }
        /// <summary>
        /// Writes a paraffin column holding paraffin plus olefin, and an olefin column holding the
        /// olefin part. propValues holds the averages from the caller, and total is the
        /// pure-component yield of the cut. Nothing is written if the paraffin column does not
        /// exist.
        /// </summary>
        public void PureParaffinsOlefins(IAfamAssay assay, int cutIndex, List<double> propValues, double total, string olefinName, string paraffinName, int paraffinIndex, int olefinIndex)
        {
            var olefinProps = assay.MicroCuts.Properties.PropertyInstancesForProperty(olefinName);
            var paraffinProps = assay.MicroCuts.Properties.PropertyInstancesForProperty(paraffinName);
            

            if (paraffinProps.Count() > 0)
            {
                int microCutsProp = assay.MicroCuts.Properties.IndexOf(paraffinProps.First());
                IAfamPropertyValue pval = assay.MicroCuts[cutIndex, microCutsProp];


                int microCutsPropO = assay.MicroCuts.Properties.IndexOf(olefinProps.First());
                IAfamPropertyValue pvalO = assay.MicroCuts[cutIndex, microCutsPropO];
                // A FEMPTY average counts as zero, so the stored paraffin value is the sum of
                // whichever parts are known.
                double paraffin = (propValues[paraffinIndex]== FEMPTY?0: propValues[paraffinIndex]);
                double olefin = (propValues[olefinIndex] == FEMPTY ? 0 : propValues[olefinIndex]);
                double propValue = paraffin + olefin;

                // The olefin cell is recreated with CreateAt each time it is written, whatever its
                // earlier state.
                if (pval == null)
                {
                    pval = assay.MicroCuts.CreateAt(cutIndex, microCutsProp);
                    pval.SetValueSI(propValue, false);

                    pvalO = assay.MicroCuts.CreateAt(cutIndex, microCutsPropO);
                    pvalO.SetValueSI(olefin, false);
                }
                else
                {
                    // When the existing paraffin cell is empty, the olefin cell takes the raw
                    // olefin average, which can be FEMPTY, rather than the zeroed copy.
                    if (pval.VType == AfamValueType.afam_NotPresent || pval.ValueSI == FEMPTY)
                    {
                        pval.SetValueSI(propValue, false);
                        pvalO = assay.MicroCuts.CreateAt(cutIndex, microCutsPropO);
                        olefin = propValues[olefinIndex];

                        pvalO.SetValueSI(olefin, false);
                    }
                    else
                    {
                        if (paraffin == FEMPTY)
                        {
                            if ((1 - total) < 0.001)
                            {

                                pval.SetValueSI(paraffin, false);
                                pvalO = assay.MicroCuts.CreateAt(cutIndex, microCutsPropO);
                                olefin = propValues[olefinIndex];
                                pvalO.SetValueSI(olefin, false);
                            }
                        }
                        else
                        {

                            // The existing paraffin value is blended as in the other properties.
                            // The olefin value is then rebuilt as a share of the blended result
                            // rather than blended on its own.
                            double oldValue = pval.ValueSI;
                            double factorO = 0;
                            // The olefin share is taken from the new averages. Example: paraffin
                            // 30 and olefin 10 give a sum of 40 and a share of 0.25. With old 60
                            // and total 0.5, the paraffin cell becomes 50 and the olefin cell
                            // 12.5.
                            if (propValue != 0)
                            {
                                factorO = olefin / propValue;
                            }
                            else
                            {
                                // When the new sum is zero, the share comes from the whole-crude
                                // bulk values instead. It stays 0 when those values add to zero or
                                // the olefin value is FEMPTY.
                                double paraval = BulkInputValue(assay, paraffinName);
                                double oleval = BulkInputValue(assay, olefinName);
                                if ((paraval + oleval) != 0)
                                {
                                    factorO = (oleval == FEMPTY ? 0 : oleval / (paraval + oleval));
                                }
                            }
                            double propValue1  = (propValue - oldValue) * total + oldValue;
                            pval.SetValueSI(propValue1, false);


                            pvalO = assay.MicroCuts.CreateAt(cutIndex, microCutsPropO);
                            pvalO.SetValueSI(propValue1 * factorO, false);

                       
                        }
                    }
                }

            }



        }

        #endregion

        #region PN_Component_Index

        /// <summary>
        /// Returns the whole-crude value of propName from MergedRawData. It returns FEMPTY when
        /// there is no whole-crude cut, no such property column, or no valid value in that cell.
        /// </summary>
        public double BulkInputValue(IAfamAssay assay, string propName)
        {
            var crudeCutHandle = GetWholeCrude(assay);

            if (crudeCutHandle == null)
                return FEMPTY;

            var note = assay.MergedRawData.Properties.PropertyInstancesForProperty(propName);

            // Only the first instance of the property is read.
            if (note.Count() < 1)
                return FEMPTY;

            var propr = note.First();
            if (!IsValidPropertyValue(assay.MergedRawData[crudeCutHandle, propr])) return FEMPTY;

            return GetPropertyValue(assay.MergedRawData, crudeCutHandle, note.First()).ValueSI;

        }
        /// <summary>
        /// Processes cuts 0 through _pureIndex using the mass yields read from "CutYieldByWt".
        /// </summary>
        public void PureMassComponentProps(IAfamAssay assay, List<string> pureShifted)
        {
            double[] propValues = GetAfamProps(assay.MicroCuts, "CutYieldByWt");

            for (int cutIndex = 0; cutIndex <= _pureIndex; cutIndex++)
            {
                PureMassComponentCutValue(assay, propValues, cutIndex, pureShifted);
            }
        }
        #endregion

        #region PN_Component_Index
        /// <summary>
        /// Like the volume path, this averages over the volume fractions under "VolumeComposition".
        /// The difference is that each PureIndex property is converted with ConvertToIndex before
        /// weighting and converted back with ConvertFromIndex before storing, so the averaging and
        /// blending happen in index space. No paraffin or olefin special case applies here.
        /// </summary>
        public void PureIndexComponentCutValue(IAfamAssay assay, double[] cutYield, int cutIndex, List<string> pureShifted)
        {
            if (cutYield[cutIndex] == 0) return;
            int count = PureIndex.Count();
            List<double> propWeightedSum = new List<double>(count);
            List<double> weights = new List<double>(count);
            List<int> propIndexes = new List<int>(count);

            for (int i = 0; i < count; i++)
            {
                propWeightedSum.Add(0);
                weights.Add(0);
            }
            double tempTotalYield = 0;

            foreach (var note in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
            {
                int thisPropIndex = assay.MicroCuts.Properties.IndexOf(note);
                string compName = note.Parameter.StringValue;
                if (!petroleumComps.Contains(compName))
                {
                    continue;
                }
                IAfamComponent thisComp = ComponentList.FindComponent(compName);
                if (thisComp == null)
                {
                    continue;
                }
                if (thisComp.HysysID < 19999)
                {
                    if (assay.MicroCuts[cutIndex, thisPropIndex] == null ||
                        assay.MicroCuts[cutIndex, thisPropIndex].VType == AfamValueType.afam_NotPresent ||
                        assay.MicroCuts[cutIndex, thisPropIndex].ValueSI == FEMPTY)
                    {
                        continue;
                    }
                    double yield = assay.MicroCuts[cutIndex, thisPropIndex].ValueSI;
                    for (int propIndex = 0; propIndex < propWeightedSum.Count; propIndex++)
                    {
                        double propValue = FEMPTY;
                        IAfamPropertyValue pval = thisComp.GetPropertyByName(PureIndex[propIndex]);
                        if (pval != null && pval.VType != AfamValueType.afam_NotPresent)
                            propValue = pval.ValueSI;
                        if (propValue == FEMPTY)
                        {
                            weights[propIndex] += yield;
                        }
                        else
                        {

                            // The component value is replaced by its index form, so
                            // propWeightedSum holds index averages and not property values.
                            propValue = ConvertToIndex(propValue, PureIndex[propIndex]);

                            propWeightedSum[propIndex] += yield * propValue;
                        }
                    }

                    tempTotalYield += yield;

                }
            }

            // Same divisor rule as the other paths: FEMPTY when no qualifying component had the
            // property, otherwise the sum divided by the yield of the components that had it.
            for (int i = 0; i < weights.Count; i++)
            {
                if (tempTotalYield == weights[i])
                    propWeightedSum[i] = FEMPTY;
                else
                    propWeightedSum[i] /= tempTotalYield - weights[i];
            }
            for (int i = 0; i < PureIndex.Count(); i++)
            {
                if (pureShifted.Contains(PureIndex[i]))
                    continue;
                // Only pureShifted entries are skipped in this loop.
                var props = assay.MicroCuts.Properties.PropertyInstancesForProperty(PureIndex[i]);
                if (props.Count() > 0)
                {
                    int microCutsProp = assay.MicroCuts.Properties.IndexOf(props.First());
                    IAfamPropertyValue pval = assay.MicroCuts[cutIndex, microCutsProp];

                    // Unlike the volume and mass paths, a newly created cell goes through the same
                    // empty, clear or blend checks as an existing one.
                    if (pval == null)
                        pval = assay.MicroCuts.CreateAt(cutIndex, microCutsProp);

                    // This converted value is what is stored when the cell is empty or the FEMPTY
                    // rule applies.
                    double propValue = ConvertFromIndex(propWeightedSum[i], PureIndex[i]);

                    if (pval.VType == AfamValueType.afam_NotPresent || pval.ValueSI == FEMPTY)
                        pval.SetValueSI(propValue, false);
                    else
                    {
                        if (propValue == FEMPTY)
                        {
                            if ((1 - tempTotalYield) < 0.001)
                            {
                                pval.SetValueSI(propValue, false);
                            }
                        }
                        else
                        {
                            double oldValue = pval.ValueSI;

                            // The existing value is converted to index form, blended with the
                            // index average, and converted back. This keeps the blend linear in
                            // index space rather than in the property itself.
                            oldValue = ConvertToIndex(oldValue, PureIndex[i]);

                            propValue = (propWeightedSum[i] - oldValue) * tempTotalYield + oldValue;

                            propValue = ConvertFromIndex(propValue, PureIndex[i]);

                            pval.SetValueSI(propValue, false);
                        }
                    }   
                }
            }

        }
        /// <summary>
        /// Index properties are weighted by volume, so this reads "CutYieldByVol" and processes
        /// cuts 0 through _pureIndex.
        /// </summary>
        public void PureIndexComponentProps(IAfamAssay assay, List<string> pureShifted)
        {
            double[] propValues = GetAfamProps(assay.MicroCuts, "CutYieldByVol");

            for (int cutIndex = 0; cutIndex <= _pureIndex; cutIndex++)
            {
                PureIndexComponentCutValue(assay, propValues, cutIndex, pureShifted);
            }
        }
        #endregion

        #endregion
        #endregion

        #region PN_CutYield
        #endregion
        #endregion
    }
}
