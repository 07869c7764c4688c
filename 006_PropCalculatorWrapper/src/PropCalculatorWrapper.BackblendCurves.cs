/*
 * Works out back-blend properties for an assay. It computes the density and molecular weight of
 * each light and heavy cut, places each heavy cut's distillation plot on the overall yield axis,
 * and keeps per-heavy-cut micro-cut distribution curves on a volume, mass and mole basis.
 * InitialDensityBackblend sets the order: estimate density and MW, reset and rebuild
 * StreamDistillationCurves, set the yields, then run DensMWBB. DensMWBB may shift density,
 * recompute MW and rebuild the curves again. The methods share instance state
 * (CutDistillationCurves, IsHeavyCutsByVol, MicroCutMidPoint, _heavyToLightStreamMap,
 * _validLightStreams) and write into assay.BackBlend dictionaries with Add, so a repeated cut name
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Fills cutDensity and cutMoleWeight by cut name. Light cuts get a mixing rule over their
        /// component fractions, chosen by the cut's basis. Heavy cuts get micro-cut density and MW
        /// recut over the cut's range. Both dictionaries are filled with Add, so they must not
        /// already hold these cut names.
        /// </summary>
        public void GetStreamDensityAndMolecularWeight(IAfamAssay assay, Dictionary<string, double> cutDensity, Dictionary<string, double> cutMoleWeight)
        {
            int index = 0;

            foreach (IAfamCutDescription cut in assay.BackBlend.LightStreamRaw.Cuts.Cuts)
            {
                // index is incremented before the name test, so it counts every light cut
                // position, valid or not. RecutDistillationPlot counts positions the same way, so
                // the map means the same in both.
                if (_heavyToLightStreamMap.Contains(index++)) continue;
                if (!_validLightStreams.Contains(cut.Name)) continue;

                // A basis other than "volume", "mass" or "mole" matches no case, and that light
                // cut gets no entry.
                switch (LightStreamPureBasis(assay, cut))
                {
                    case "volume":
                        {
                            var sumValues = 0.0;
                            var sumVoyField = 0.0;
                            var mwSumVoyField = 0.0;

                            foreach (var cutValue in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
                            {
                                // Yield and mass-flow entries are not component fractions, so they
                                // stay out of the sums.
                                if (cutValue.Key.Property.Name.Contains("CutYield") ||
                                    cutValue.Key.Property.Name.Contains("MassFlow")) continue;

                                if (!IsValidPropertyValue(cutValue.Value)) continue;

                                var compName = cutValue.Key.Parameter.StringValue;
                                var compFrac = cutValue.Value.ValueSI;

                                // Components not in ComponentList are dropped. Since the results
                                // are divided by the summed fraction, the remaining components are
                                // in effect renormalised.
                                var comp = ComponentList.FindComponent(compName);

                                if (comp == null)
                                {
                                    continue;
                                }

                                var density = comp.GetPropertyByName("StdLiquidDensity").ValueSI;
                                var mw = comp.GetPropertyByName("MolecularWeight").ValueSI;

                                // Volume basis: density is the volume-weighted mean, and MW is
                                // mass over moles, with moles = x·ρ/MW. Example: x = 0.6 and 0.4,
                                // ρ = 700 and 800, MW = 100 and 200 give sumValues 740, so density
                                // is 740. Moles are 4.2 + 1.6 = 5.8, so MW = 740/5.8 ≈ 127.6.
                                sumValues += compFrac * density;
                                sumVoyField += compFrac;
                                mwSumVoyField += compFrac * density / mw;
                            }

                            // If every entry was skipped the total stays zero, and the cut gets no
                            // density or MW entry.
                            if (sumVoyField > 0)
                            {
                                cutDensity.Add(cut.Name, sumValues / sumVoyField);
                                cutMoleWeight.Add(cut.Name, sumValues / mwSumVoyField);
                            }

                            break;
                        }

                    case "mass":
                        {
                            var sumValues = 0.0;
                            var sumVoyField = 0.0;
                            var mwSumVoyField = 0.0;

                            foreach (var cutValue in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
                            {
                                if (cutValue.Key.Property.Name.Contains("CutYield") ||
                                    cutValue.Key.Property.Name.Contains("MassFlow")) continue;

                                if (!IsValidPropertyValue(cutValue.Value)) continue;

                                var compName = cutValue.Key.Parameter.StringValue;
                                var compFrac = cutValue.Value.ValueSI;

                                var comp = ComponentList.FindComponent(compName);

                                if (comp == null)
                                {
                                    continue;
                                }

                                var density = comp.GetPropertyByName("StdLiquidDensity").ValueSI;
                                var mw = comp.GetPropertyByName("MolecularWeight").ValueSI;

                                // Mass basis: density and MW are harmonic means. Example: w = 0.5
                                // and 0.5, ρ = 700 and 800 give Σw/ρ ≈ 0.0013393, so density ≈
                                // 746.7. MW = 100 and 200 give Σw/MW = 0.0075, so MW ≈ 133.3.
                                sumValues += compFrac / density;
                                sumVoyField += compFrac;
                                mwSumVoyField += compFrac / mw;
                            }

                            if (sumVoyField > 0)
                            {
                                sumValues /= sumVoyField;
                                mwSumVoyField /= sumVoyField;

                                cutDensity.Add(cut.Name, 1 / sumValues);
                                cutMoleWeight.Add(cut.Name, 1 / mwSumVoyField);
                            }

                            break;
                        }

                    case "mole":
                        {
                            var sumValues = 0.0;
                            var sumVoyField = 0.0;
                            var mwSumVoyField = 0.0;

                            foreach (var cutValue in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
                            {
                                if (cutValue.Key.Property.Name.Contains("CutYield") ||
                                    cutValue.Key.Property.Name.Contains("MassFlow")) continue;

                                if (!IsValidPropertyValue(cutValue.Value)) continue;

                                var compName = cutValue.Key.Parameter.StringValue;
                                var compFrac = cutValue.Value.ValueSI;

                                var comp = ComponentList.FindComponent(compName);

                                if (comp == null)
                                {
                                    continue;
                                }

                                var density = comp.GetPropertyByName("StdLiquidDensity").ValueSI;
                                var mw = comp.GetPropertyByName("MolecularWeight").ValueSI;

                                // Mole basis, where the accumulator names swap roles.
                                // mwSumVoyField holds the total moles and sumVoyField the mass
                                // Σx·MW, while sumValues is the volume. Example: x = 0.5 and 0.5,
                                // MW = 100 and 200, ρ = 700 and 800 give mass 150 and volume ≈
                                // 0.19643. That yields density ≈ 763.6 and MW = 150.
                                sumValues += compFrac * mw / density;
                                mwSumVoyField += compFrac;
                                sumVoyField += compFrac * mw;
                            }

                            if (mwSumVoyField > 0)
                            {
                                cutDensity.Add(cut.Name, sumVoyField / sumValues);
                                cutMoleWeight.Add(cut.Name, sumVoyField / mwSumVoyField);
                            }

                            break;
                        }
                }
            }

            //Heavy Stream backblend

            var densityProp =
                assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            // First() throws if the micro-cuts hold no instance of the property, so both
            // properties must exist.
            var mwProp = assay.MicroCuts.Properties.PropertyInstancesForProperty("MolecularWeight").First();
            foreach (IAfamCutDescription heavyCut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
            {
                var cutDens = RecutBackblendProperty(assay, densityProp, heavyCut);
                var cutMW = RecutBackblendProperty(assay, mwProp, heavyCut);
                // RecutBackblendProperty returns FEMPTY when it has no value, and then that heavy
                // cut is left out of the dictionary.
                if (cutDens != FEMPTY)
                    cutDensity.Add(heavyCut.Name, cutDens);
                if (cutMW != FEMPTY)
                    cutMoleWeight.Add(heavyCut.Name, cutMW);
            }
        }


        /// <summary>
        /// Builds, for each heavy cut, distillation plots by weight and by volume. Each point's x
        /// position is on the whole-crude yield axis, not within the cut. Yields are first
        /// renormalised in place, so both yield dictionaries change. The results are added to
        /// assay.BackBlend.DistillationPlotByWt and DistillationPlotByVol.
        /// </summary>
        public void RecutDistillationPlot(IAfamAssay assay, Dictionary<string, double> cutYieldByVol,
            Dictionary<string, double> cutYieldByWt)
        {
            // These are the 32 percent-distilled points of each heavy cut's curve, from 0 to 100.
            double[] targetPercentages = { 0, 4, 7, 10, 14, 17, 20, 24, 27, 30, 33, 37, 40, 43, 47, 50, 53, 57, 60, 63, 66, 70, 73, 76, 80, 83, 86, 90, 93, 96, 97, 100 };

            var vol2wtPropListForUnion = assay.CreatePropertyInstanceList();
            var situationalData = assay.CreatePropertyInstanceList();

            foreach (var fraction in targetPercentages)
            {
                // One mass-based and one volume-based TBP property instance is made per target
                // percent, in array order. RecutBackblendList returns values matched to these
                // lists by position.
                var mBasedProp = vol2wtPropListForUnion.CreatePropertyInstance("Distillation Mass @ X Pct");
                var vBasedProp = situationalData.CreatePropertyInstance("Distillation Vol @ X Pct");

                mBasedProp.Parameter.SetValueSI(fraction, false);
                vBasedProp.Parameter.SetValueSI(fraction, false);

                mBasedProp.Method = "TBP";
                vBasedProp.Method = "TBP";
            }

            var cWeight1 = 0.0;
            var cVol1 = 0.0;

            var cWeight2 = 0.0;
            var cVol2 = 0.0;

            // Sums the heavy-cut yields. The indexers throw if a heavy cut name is missing from
            // either yield dictionary.
            foreach (var heavyCut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
            {
                var name = heavyCut.Name;

                cWeight2 += cutYieldByWt[name];
                cVol2 += cutYieldByVol[name];
            }

            var lightWeight1 = 0.0;

            var lightVol1 = 0.0;
            var isPureCut = false;
            var lightCutIdx = 0;

            foreach (var lightCut in assay.BackBlend.LightStreamRaw.Cuts.Cuts)
            {
                if (!_validLightStreams.Contains(lightCut.Name))
                {
                    lightCutIdx++;
                    continue;
                }

                // lightCutIdx advances on both paths, so it keeps counting the same positions as
                // index in GetStreamDensityAndMolecularWeight.
                if (_heavyToLightStreamMap.Contains(lightCutIdx++)) continue;

                lightWeight1 += cutYieldByWt[lightCut.Name];
                lightVol1 += cutYieldByVol[lightCut.Name];
            }

            var cutSum = cWeight2 + lightWeight1;

            // Exact comparison: any total other than 100 rescales every weight yield so they sum
            // to 100. cWeight1 then becomes the light share in percent, which is where the first
            // heavy cut's plot starts. Example: heavy 60 and light 30 give cutSum 90, so the heavy
            // yield becomes 66.67 and cWeight1 becomes 33.33.
            if (cutSum != 100)
            {
                foreach (var gotCutName in cutYieldByWt.Keys.ToList())
                    cutYieldByWt[gotCutName] = cutYieldByWt[gotCutName] * 100 / cutSum;
                cWeight1 += (lightWeight1 / cutSum) * 100;
            }
            else
                cWeight1 += lightWeight1;

            var cutSum2 = cVol2 + lightVol1;

            // The same renormalisation for volume yields, which sets the starting volume offset
            // cVol1.
            if (cutSum2 != 100)
            {
                foreach (var gotCutName in cutYieldByVol.Keys.ToList())
                    cutYieldByVol[gotCutName] = cutYieldByVol[gotCutName] * 100 / cutSum2;

                cVol1 += (lightVol1 / cutSum2) * 100;
            }
            else
                cVol1 += lightVol1;

            foreach (var heavyCut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
            {
                // A heavy cut with zero weight yield gets no plot of either kind, and neither
                // running offset is advanced for it.
                if (cutYieldByWt[heavyCut.Name] == 0) continue;

                var wtBBCopy = new Dictionary<double, IAfamPropertyValue>();
                var wtBBArr = RecutBackblendList(assay, heavyCut, vol2wtPropListForUnion);

                var idx = 0;
                foreach (var property in vol2wtPropListForUnion.PropertyInstances)
                {
                    // Maps the in-cut percent onto the overall axis. Example: yield 66.67, start
                    // 33.33 and point 50 give 0.5·66.67 + 33.33 = 66.67. The keys are these
                    // positions, so two equal positions would make Add throw.
                    var massFloat = (property.Parameter.ValueSI * cutYieldByWt[heavyCut.Name] / 100) + cWeight1;
                    var backBlendVal = wtBBArr[idx++];
                    var propValue = property.CreatePropertyValue();
                    propValue.SetValueSI(backBlendVal, false);
                    wtBBCopy.Add(massFloat, propValue);
                }

                assay.BackBlend.DistillationPlotByWt.Add(heavyCut.Name, wtBBCopy);

                // Moves the running weight offset to the end of this cut, so the next heavy cut's
                // plot starts where this one ends.
                cWeight1 += cutYieldByWt[heavyCut.Name];

                var volBBCopy = new Dictionary<double, IAfamPropertyValue>();

                var volBBArr = RecutBackblendList(assay, heavyCut, situationalData);

                idx = 0;
                foreach (var property in situationalData.PropertyInstances)
                {
                    // The same mapping on the volume axis with cVol1; massFloat here holds a
                    // volume position.
                    var massFloat = (property.Parameter.ValueSI * cutYieldByVol[heavyCut.Name] / 100) + cVol1;
                    var backBlendVal = volBBArr[idx++];
                    var propValue = property.CreatePropertyValue();
                    propValue.SetValueSI(backBlendVal, false);
                    volBBCopy.Add(massFloat, propValue);
                }

                assay.BackBlend.DistillationPlotByVol.Add(heavyCut.Name, volBBCopy);

                cVol1 += cutYieldByVol[heavyCut.Name];
            }
        }

        /// <summary>
        /// Runs the full back-blend sequence for an assay. Density must be estimated before MW, and
        /// the curve dictionary must be rebuilt before the yield steps. DensMWBB comes last because
        /// it may change density and MW and rebuilds the curves again.
        /// </summary>
        public void InitialDensityBackblend(IAfamAssay assay)
        {
            EstimateBackblendDensity(assay);
            EstimateMolecularWeight(assay);
            // A new dictionary drops curves for cuts from an earlier run.
            // SetBackBlendDistillationCurve only adds or overwrites entries.
            assay.BackBlend.StreamDistillationCurves = new Dictionary<string, Dictionary<string, double[]>>();
            SetBackBlendDistillationCurve(assay);
            SetCutYieldsHeavyOnly(assay);
            // The flag passed is true when yields are not on a volume basis.
            FinalCutYieldAdjust(assay, !(this.isCutYieldByVol));

            DensMWBB(assay);
        }

        public void EstimateBackblendDensity(IAfamAssay assay)
        {
            var densPropertyArray = GetAfamProps(assay.BackBlend.HeavyStreamRaw, "StdLiquidDensity");
            var emptyProp = 0;

            if (densPropertyArray != null)
            {
                for (var propIdx = 0; propIdx < densPropertyArray.Count(); propIdx++)
                    if (densPropertyArray[propIdx] != FEMPTY) emptyProp++;
            }

            // Estimates the micro-cut densities and writes them back into the assay's micro-cuts.
            var calculatedDensityBB = EstimateMicrocutDensity(assay);
            PopulateMicrocutDensity(assay, calculatedDensityBB);
        }

        /// <summary>
        /// Sets the MW of each micro-cut from its mid-boiling point and specific gravity. It then
        /// rebuilds the curves and recuts micro-cut density over inputCuts into CalculatedValues,
        /// in inputCuts order.
        /// </summary>
        public void PopulateMicroCutGivenDensityBackBlend(IAfamAssay assay, List<IAfamCutDescription> inputCuts, bool skipPure = false)
        {
            //Data for cut mww calculation
            var densityArray = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            var mwPropIdx = FindPropertyIndex(assay.MicroCuts.Properties, "MolecularWeight");
            var mwProp = assay.MicroCuts.Properties[mwPropIdx];
            var mwCorr = 0;

            // "RefSYS_Twu" selects correlation flag 1. Any other or missing method leaves it at 0.
            if (mwProp != null && !string.IsNullOrEmpty(mwProp.Property.EstimationMethod))
            {
                if (mwProp.Property.EstimationMethod == "RefSYS_Default") mwCorr = 0;
                else if (mwProp.Property.EstimationMethod == "RefSYS_Twu") mwCorr = 1;
            }

            // An exception on one micro-cut is shown in a message box, and the loop goes on with
            // the next one.
            for (var mCutIdx = 0; mCutIdx < assay.MicroCuts.Cuts.Length; mCutIdx++)
                try
                {
                    var mCut = assay.MicroCuts.Cuts[mCutIdx];
                    var midBoilingTempC = MicroCutMidPoint[mCutIdx];

                    // MicroCutMidPoint is in °C, and the correlations take kelvin. A Lee-Kesler
                    // estimate is used unless the micro-cut already has a positive density.
                    var sg = PC_sg_lee_kesler(midBoilingTempC + 273.15);

                    if (densityArray[mCutIdx] > 0) sg = densityArray[mCutIdx];

                    var mw = PC_mw(midBoilingTempC + 273.15, sg, mwCorr);

                    // With skipPure set the MW is computed but not stored. Such a call only
                    // refreshes the curves and CalculatedValues.
                    if (mwPropIdx > -1 && !skipPure) assay.MicroCuts[mCutIdx, mwPropIdx].ValueSI = mw;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

            SetBackBlendDistillationCurve(assay);

            var tempCalc = new List<double>();

            var densityProp =
                assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();

            foreach (var cut in inputCuts)
            {
                var updateV = RecutBackblendProperty(assay, densityProp, cut);
                tempCalc.Add(updateV);
            }
            // CalculatedValues is replaced, not appended to.
            this.CalculatedValues = tempCalc;
        }

        /// <summary>
        /// Returns the weighted mean of the micro-cut mid-boiling points, in °C, for heavy cut
        /// index. Temperatures are summed in kelvin and 273.15 is subtracted once, so the weights
        /// must sum to 1. Example: 0.5 and 0.5 at 100 and 200 °C give 423.15 K, which is 150 °C.
        /// </summary>
        public double EstimateBackblendCentroid(IAfamAssay assay, int index)
        {
            var centroid = 0.0;

            for (var i = 0; i < this.CutDistillationCurves[index].Count(); i++)
                centroid += this.CutDistillationCurves[index][i] * (MicroCutMidPoint[i] + 273.15);

            centroid -= 273.15;
            return centroid;
        }

        /// <summary>
        /// For each heavy cut, stores a copy of its input curve under its own basis and derives the
        /// other two curves. A volume curve is turned into mass by multiplying by density, and mass
        /// into moles by dividing by MW. A mass curve is turned into volume by dividing by density.
        /// Each derived curve is normalised to sum to 1. Example: volume 0.5 and 0.5 with densities
        /// 700 and 900 give mass 0.4375 and 0.5625.
        /// </summary>
        public void SetBackBlendDistillationCurve(IAfamAssay assay)
        {
            var microCutDensity = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            var microCutCount = microCutDensity.Count();
            var microCutMW = GetAfamProps(assay.MicroCuts, "MolecularWeight");

            // CutDistillationCurves and IsHeavyCutsByVol are indexed by heavy cut position.
            // ElementAt needs the heavy stream to have at least as many cuts as there are curves.
            for (var heavyCutIdx = 0; heavyCutIdx < this.CutDistillationCurves.Count(); heavyCutIdx++)
            {
                var gotCutName = assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(heavyCutIdx);

                if (!assay.BackBlend.StreamDistillationCurves.ContainsKey(gotCutName.Name))
                    assay.BackBlend.StreamDistillationCurves.Add(gotCutName.Name, new Dictionary<string, double[]>());

                if (this.IsHeavyCutsByVol[heavyCutIdx])
                {
                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("vol"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["vol"] =
                            this.CutDistillationCurves[heavyCutIdx].ToArray();
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("vol",
                            this.CutDistillationCurves[heavyCutIdx].ToArray());

                    // New arrays for each cut keep the stored curves of different cuts from
                    // sharing storage.
                    var massFrCache = new double[microCutCount];
                    var molarFrCache = new double[microCutCount];

                    var massSum = 0.0;
                    var moleSum = 0.0;

                    for (var mCutIdx = 0; mCutIdx < microCutCount; mCutIdx++)
                    {
                        massFrCache[mCutIdx] = CutDistillationCurves[heavyCutIdx][mCutIdx] *
                                               microCutDensity[mCutIdx];
                        molarFrCache[mCutIdx] = massFrCache[mCutIdx] / microCutMW[mCutIdx];
                        massSum += massFrCache[mCutIdx];
                        moleSum += molarFrCache[mCutIdx];
                    }

                    for (var mCutIdx = 0; mCutIdx < microCutCount; mCutIdx++)
                    {
                        massFrCache[mCutIdx] = massFrCache[mCutIdx] / massSum;
                        molarFrCache[mCutIdx] = molarFrCache[mCutIdx] / moleSum;
                    }

                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("mass"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["mass"] = massFrCache;
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("mass", massFrCache);

                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("mol"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["mol"] = molarFrCache;
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("mol", molarFrCache);
                }
                else
                {
                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("mass"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["mass"] =
                            this.CutDistillationCurves[heavyCutIdx].ToArray();
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("mass",
                            this.CutDistillationCurves[heavyCutIdx].ToArray());

                    var volFrCache = new double[microCutCount];

                    var volSum = 0.0;

                    var molarFrCache = new double[microCutCount];

                    var moleSum = 0.0;

                    for (var mCutIdx = 0; mCutIdx < microCutCount; mCutIdx++)
                    {
                        volFrCache[mCutIdx] = CutDistillationCurves[heavyCutIdx][mCutIdx] /
                                              microCutDensity[mCutIdx];
                        volSum += CutDistillationCurves[heavyCutIdx][mCutIdx] / microCutDensity[mCutIdx];
                        molarFrCache[mCutIdx] = CutDistillationCurves[heavyCutIdx][mCutIdx] / microCutMW[mCutIdx];
                        moleSum += molarFrCache[mCutIdx];
                    }

                    for (var mCutIdx = 0; mCutIdx < microCutCount; mCutIdx++)
                    {
                        volFrCache[mCutIdx] = volFrCache[mCutIdx] / volSum;
                        molarFrCache[mCutIdx] = molarFrCache[mCutIdx] / moleSum;
                    }

                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("vol"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["vol"] = volFrCache;
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("vol", volFrCache);

                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("mol"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["mol"] = molarFrCache;
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("mol", molarFrCache);
                }
            }
        }

        /// <summary>
        /// Like SetBackBlendDistillationCurve, but only sets the "vol" curve of each heavy cut. A
        /// mass-basis curve is converted by dividing by micro-cut density and normalising.
        /// </summary>
        public void SetBackBlendVolCurves(IAfamAssay assay)
        {
            var microCutDensity = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");

            for (var heavyCutIdx = 0; heavyCutIdx < this.CutDistillationCurves.Count(); heavyCutIdx++)
            {
                var gotCutName = assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(heavyCutIdx);

                if (!assay.BackBlend.StreamDistillationCurves.ContainsKey(gotCutName.Name))
                    assay.BackBlend.StreamDistillationCurves.Add(gotCutName.Name, new Dictionary<string, double[]>());

                if (this.IsHeavyCutsByVol[heavyCutIdx])
                {
                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("vol"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["vol"] =
                            this.CutDistillationCurves[heavyCutIdx].ToArray();
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("vol",
                            this.CutDistillationCurves[heavyCutIdx].ToArray());
                }
                else
                {
                    var volFrCache = new double[microCutDensity.Count()];

                    var volSum = 0.0;

                    for (var mCutIdx = 0; mCutIdx < volFrCache.Count(); mCutIdx++)
                    {
                        volFrCache[mCutIdx] = CutDistillationCurves[heavyCutIdx][mCutIdx] /
                                              microCutDensity[mCutIdx];
                        volSum += CutDistillationCurves[heavyCutIdx][mCutIdx] / microCutDensity[mCutIdx];
                    }

                    for (var mCutIdx = 0; mCutIdx < volFrCache.Count(); mCutIdx++) volFrCache[mCutIdx] = volFrCache[mCutIdx] / volSum;

                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("vol"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["vol"] = volFrCache;
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("vol", volFrCache);
                }
            }
        }

        /// <summary>
        /// Sets only the "mass" and "mol" curves. It does not create a cut's inner dictionary, so
        /// an earlier SetBackBlendDistillationCurve or SetBackBlendVolCurves must have added an
        /// entry for each heavy cut name. Otherwise the indexer below throws KeyNotFoundException.
        /// </summary>
        public void SetBackBlendMassAndMoleCurves(IAfamAssay assay)
        {
            var microCutDensity = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            var microCutMW = GetAfamProps(assay.MicroCuts, "MolecularWeight");
            var microCutCount = microCutDensity.Count();

            for (var heavyCutIdx = 0; heavyCutIdx < this.CutDistillationCurves.Count(); heavyCutIdx++)
            {
                var gotCutName = assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(heavyCutIdx);

                if (this.IsHeavyCutsByVol[heavyCutIdx])
                {
                    var massFrCache = new double[microCutCount];
                    var molarFrCache = new double[microCutCount];

                    var massSum = 0.0;
                    var moleSum = 0.0;

                    for (var mCutIdx = 0; mCutIdx < microCutCount; mCutIdx++)
                    {
                        massFrCache[mCutIdx] = CutDistillationCurves[heavyCutIdx][mCutIdx] *
                                               microCutDensity[mCutIdx];
                        molarFrCache[mCutIdx] = massFrCache[mCutIdx] / microCutMW[mCutIdx];
                        massSum += massFrCache[mCutIdx];
                        moleSum += molarFrCache[mCutIdx];
                    }

                    for (var mCutIdx = 0; mCutIdx < microCutCount; mCutIdx++)
                    {
                        massFrCache[mCutIdx] = massFrCache[mCutIdx] / massSum;
                        molarFrCache[mCutIdx] = molarFrCache[mCutIdx] / moleSum;
                    }

                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("mass"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["mass"] = massFrCache;
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("mass", massFrCache);

                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("mol"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["mol"] = molarFrCache;
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("mol", molarFrCache);
                }
                else
                {
                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("mass"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["mass"] =
                            this.CutDistillationCurves[heavyCutIdx].ToArray();
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("mass",
                            this.CutDistillationCurves[heavyCutIdx].ToArray());

                    var molarFrCache = new double[microCutCount];

                    var moleSum = 0.0;

                    for (var mCutIdx = 0; mCutIdx < microCutCount; mCutIdx++)
                    {
                        // A mass-basis curve becomes moles by dividing by micro-cut MW, then is
                        // normalised to sum to 1.
                        molarFrCache[mCutIdx] = CutDistillationCurves[heavyCutIdx][mCutIdx] / microCutMW[mCutIdx];
                        moleSum += molarFrCache[mCutIdx];
                    }

                    for (var mCutIdx = 0; mCutIdx < microCutCount; mCutIdx++) molarFrCache[mCutIdx] = molarFrCache[mCutIdx] / moleSum;

                    if (assay.BackBlend.StreamDistillationCurves[gotCutName.Name].ContainsKey("mol"))
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name]["mol"] = molarFrCache;
                    else
                        assay.BackBlend.StreamDistillationCurves[gotCutName.Name].Add("mol", molarFrCache);
                }
            }
        }

        /// <summary>
        /// Fits micro-cut density and MW to the heavy stream on a mass basis. If shifting is
        /// allowed and the heavy stream has a density, DoShiftMatchInput is tried first. When it
        /// returns false, MW is set from the current densities and DoShiftDensity runs. After that,
        /// MW is re-estimated from the final densities and matched. The curves are rebuilt last
        /// because density and MW may have changed.
        /// </summary>
        public void DensMWBB(IAfamAssay assay)
        {
            var wtPer = false; //mass basis

            if (!IgnoreShifting && assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("StdLiquidDensity")
                .Count() > 0)
            {
                var densityProp =
                    assay.BackBlend.HeavyStreamRaw.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();

                if (densityProp != null)
                {
                    if (!DoShiftMatchInput(assay, densityProp, assay.BackBlend.HeavyStreamRaw.CopyTable(), wtPer))
                    {
                        PopulateMicroCutGivenDensityBackBlend(assay,
                            assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ToList(),
                            false); //populate back-blend stream with density

                        DoShiftDensity(assay, wtPer, !wtPer);
                    }
                }
            }

            // skipPure is true here, so no MW is written. The call refreshes the curves and
            // CalculatedValues from the current densities.
            PopulateMicroCutGivenDensityBackBlend(assay,
                assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ToList(), true); //populate back-blend stream with density

            var plotByWt = new Dictionary<IAfamCutDescription, double>();

            IAfamPropertiesForCutsTable table = null;

            // The dictionary made above is replaced through the out parameter, as is table.
            PrepareShifting(assay, out table, out plotByWt, false);

            // MW is estimated again so that it reflects any shifted density before
            // MolecularWeightMatching runs.
            EstimateMolecularWeight(assay);

            MolecularWeightMatching(assay, wtPer, table, plotByWt);

            SetBackBlendDistillationCurve(assay);
        }


        /// <summary>
        /// Recomputes the MW of micro-cuts after _pureIndex, leaving those up to _pureIndex as they
        /// are. Unlike PopulateMicroCutGivenDensityBackBlend, it takes the mid-boiling point from
        /// GetMidBoilingTemp in °C. It also uses the stored density with no Lee-Kesler fallback.
        /// </summary>
        public void EstimateMolecularWeight(IAfamAssay assay)
        {
            var mwPropIdx = FindPropertyIndex(assay.MicroCuts.Properties, "MolecularWeight");
            var mwProp = assay.MicroCuts.Properties[mwPropIdx];
            var mwCorr = 0;

            if (mwProp != null && !string.IsNullOrEmpty(mwProp.Property.EstimationMethod))
            {
                if (mwProp.Property.EstimationMethod == "RefSYS_Default") mwCorr = 0;
                else if (mwProp.Property.EstimationMethod == "RefSYS_Twu") mwCorr = 1;
            }

            var densityArray = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");

            for (var mCutIdx = _pureIndex + 1; mCutIdx < assay.MicroCuts.Cuts.Length; mCutIdx++)
                try
                {
                    var mCut = assay.MicroCuts.Cuts[mCutIdx];
                    // The °C unit is looked up on each pass, and a failure there is reported for
                    // each micro-cut through the catch below.
                    var mct = _unitTable.FindDimension("Temperature").FindValue("C");
                    var cutMBT = GetMidBoilingTemp(mct, mCut, assay);
                    var sg = densityArray[mCutIdx];

                    var mw = PC_mw(cutMBT + 273.15, sg, mwCorr);
                    if (mwPropIdx > -1) assay.MicroCuts[mCutIdx, mwPropIdx].ValueSI = mw;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
        }
    }
}
