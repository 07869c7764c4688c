/*
 * Back-blends a heavy-stream assay and a set of light streams into one micro-cut assay. SolveBlend
 * validates the input and builds the heavy-to-light map in _heavyToLightStreamMap, where -1 marks
 * a heavy cut with no light stream. It then gathers the valid light stream names, back-blends pure
 * components into the micro cuts, sets and recuts yields, estimates IBP/FBP from a spline over
 * cumulative yields and characterizes the result. BackblendPure, InputCutYieldByVol and
 * ProcessUnmappedHeavyStreams all read the map and the valid-stream list, so SolveBlend must fill
 * both first. ProcessUnmappedHeavyStreams also changes the shared estimatedLightEnds data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BelneLia.TorroRex.Infrastructure;


namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// For each heavy cut i, builds the running sum of row i of MicroCutComp and passes it to
        /// Blend_spline with the bt values and two query points. The two results become the cut's
        /// lower and upper temperatures. A mapped heavy cut may have its lower temperature pulled
        /// down to the lowest boiling point among its light stream's components. Returns false at
        /// the first cut whose range is under 1.0; cuts already processed keep their new
        /// temperatures.
        /// </summary>
        private bool SetStreamIBPFBP(double[][] MicroCutComp, List<Double> bt, IAfamAssay assay)
        {
            // The unsafe block is needed only because Blend_spline takes raw pointers, which the
            // fixed statement below supplies.
            unsafe
            {
                int ntotal = bt.Count();
                for (int i = 0; i < MicroCutComp.Length; i++)
                {
                    double sum = 0;
                    // s has ntotal slots, one per bt value; any slot past the end of row i stays
                    // 0.
                    double[] s = new double[ntotal];
                    for (int j = 0; j < MicroCutComp[i].Length; j++)
                    {
                        sum += MicroCutComp[i][j];
                        s[j] = sum;
                    }

                    double[] val = new double[ntotal];
                    for (int k = 0; k < bt.Count(); k++) val[k] = bt[k];
                    double[] x = { COMPTOL, 0.99999 };
                    // y starts at FEMPTY and receives the two spline results; y[0] becomes the
                    // lower and y[1] the upper cut temperature.
                    double[] y = { FEMPTY, FEMPTY };
                    // fixed pins all four arrays for the native call, so Blend_spline can write
                    // its results into y through pY.
                    fixed (double* pS = s, pVal = val, pX = x, pY = y)
                        Blend_spline(ntotal, pS, pVal, 2, pX, pY);

                    if (_heavyToLightStreamMap[i] > -1)
                    {
                        // bp is seeded with FBP so any qualifying component boils lower and
                        // replaces it. Example: components boiling at 280 and 300 give bp = 280;
                        // if the spline gave y[0] = 310, the lower temperature drops to 280.
                        double bp = FBP;

                        IAfamCutDescription cut = assay.BackBlend.LightStreamRaw.Cuts.Cuts.ElementAt(_heavyToLightStreamMap[i]);
                        foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> pv in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
                        {
                            // Only composition values (any property name containing "Composition")
                            // count, and components below COMPTOL are ignored, so traces do not
                            // drag the lower temperature down.
                            if (!pv.Key.Property.Name.Contains("Composition")) continue;
                            if (!IsValidPropertyValue(pv.Value)) continue;
                            if (pv.Value.ValueSI < COMPTOL) continue;
                            string name = pv.Key.Parameter.StringValue;
                            IAfamComponent c = ComponentList.FindComponent(name);
                            if (c.BoilingPoint.ValueSI < bp) bp = c.BoilingPoint.ValueSI;
                        }
                        if (bp < y[0]) y[0] = bp;
                    }

                    IAfamCutDescription mcCut = assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(i);
                    mcCut.LowerTemperature.ValueSI = y[0];
                    mcCut.UpperTemperature.ValueSI = y[1];
                    // A cut narrower than 1.0 in SI temperature units stops the loop and reports
                    // failure.
                    if (mcCut.UpperTemperature.ValueSI - mcCut.LowerTemperature.ValueSI < 1.0)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Takes the minimum lower temperature and maximum upper temperature over all heavy-stream
        /// cuts. ibp is seeded with FBP and fbp with IBP, so the first cut replaces both. Example:
        /// cuts [300,350] and [350,420] give 300 and 420. With no cuts, the two constants are
        /// written the other way round.
        /// </summary>
        private void EstimateAssayIBPFBP(IAfamAssay assay)
        {
            double ibp = FBP;
            double fbp = IBP;
            foreach (IAfamCutDescription cutDesc in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
            {
                if (cutDesc.LowerTemperature.ValueSI < ibp) ibp = cutDesc.LowerTemperature.ValueSI;
                if (cutDesc.UpperTemperature.ValueSI > fbp) fbp = cutDesc.UpperTemperature.ValueSI;
            }
            assay.InitialBoilingPoint.SetValueSI(ibp, false);
            assay.FinalBoilingPoint.SetValueSI(fbp, false);
        }


        /// <summary>
        /// Public entry that recomputes the assay IBP/FBP from the current micro cuts, through the
        /// same path SolveBlend uses.
        /// </summary>
        public void ResetAssayIBPFBP(IAfamAssay assay)
        {
            SetAssayIBPFBP(assay);
        }

        
        /// <summary>
        /// Runs Blend_spline over the micro cuts, using cumulative volume yield as the x data and
        /// each cut's upper temperature as the value. It queries at assay.IBPOption and
        /// assay.FBPOption and stores the two results as the assay's initial and final boiling
        /// points. Example: yields 10, 30, 60 give s = 10, 40, 100, paired with upper temperatures
        /// 350, 400, 500.
        /// </summary>
        private void SetAssayIBPFBP(IAfamAssay assay)
   
        {
            unsafe
            {
           
            // GetAfamProps must return one yield per micro cut, in the same order as
            // MicroCuts.Cuts.Cuts, because val below is filled by enumerating those cuts.
            double[] wPct = GetAfamProps(assay.MicroCuts, "CutYieldByVol");
            int ntotal = wPct.Count();
            double sum = 0;
            double[] s = new double[ntotal];

            for (int j = 0; j < wPct.Count(); j++)
            {
                sum += wPct[j];
                s[j] = sum;
            }

            double[] val = new double[ntotal];

            int i = 0;
            foreach (var cutDescription in assay.MicroCuts.Cuts.Cuts)
            {
                val[i++] = cutDescription.UpperTemperature.ValueSI;
            }


            double[] x = { assay.IBPOption, assay.FBPOption };
            double[] y = { FEMPTY, FEMPTY };
            fixed (double* pS = s, pVal = val, pX = x, pY = y)
                Blend_spline(ntotal, pS, pVal, 2, pX, pY);
            assay.InitialBoilingPoint.SetValueSI(y[0], false);
            assay.FinalBoilingPoint.SetValueSI(y[1], false);
            }

       
         }

        /// <summary>
        /// Runs the whole back-blend and returns false at the first failing stage: input
        /// validation, CalculateBlendData, SetCutYields or CharacterizeBBAssay. The order matters
        /// because later stages read shared fields and micro-cut values written by earlier ones.
        /// </summary>
        public bool SolveBlend(IAfamAssay assay)
        {
            bool retVal = true;
            
            retVal = AfamValidationAssayInput.ValidateAssayInput(assay, false, this);
            if (!retVal)
            {
                return false;
            }

            // One entry per heavy-stream cut, all starting at -1 (unmapped). MapLightStreams then
            // fills in light-stream indices. This must happen before BackblendPure,
            // InputCutYieldByVol and ProcessUnmappedHeavyStreams, which index or search this list.
            _heavyToLightStreamMap = new List<int>();
            for (int i = 0; i < assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.Count(); i++)
                _heavyToLightStreamMap.Add(-1);
            MapLightStreams(assay);
            _validLightStreams = GetValidLightStreams(assay);

            PrepareCutYields(assay);
            // _pureIndex is cleared here and only assigned again from BBPureCutIndex after
            // BackblendPure has filled the micro cuts.
            _pureIndex = -1;
            
                SetPetroleumComps(assay);
            
            bool BlendDataSolved = false;
            
            BlendDataSolved = CalculateBlendData(assay);
            if (!BlendDataSolved) return false;

            InitialDensityBackblend(assay);

            Dictionary<string, double[]> WholeBlend;
            // The returned dictionary maps each unmapped valid light stream to its per-micro-cut
            // component distribution, normalised to sum 1. BackblendPure also writes micro-cut
            // yields and volume compositions into the assay.
            WholeBlend = BackblendPure(assay);
            _pureIndex = BBPureCutIndex(assay);

            DensMWBB(assay);

            CheckForPureBalance(assay, WholeBlend);

            Dictionary<string, double> streamDensity = new Dictionary<string, double>();
            Dictionary<string, double> streamMW = new Dictionary<string, double>();
            GetStreamDensityAndMolecularWeight(assay, streamDensity, streamMW);

            Dictionary<string, double> cutYieldByWt = new Dictionary<string, double>();
            // Passing a non-null cutYieldByWt makes InputCutYieldByVol also fill weight-basis
            // yields. BackblendPure calls it without one.
            Dictionary<string, double> cutYieldByVol = InputCutYieldByVol(assay, streamDensity, cutYieldByWt);
            if (!SetCutYields(assay, cutYieldByVol, WholeBlend)) return false;
            RecutDistillationPlot(assay, cutYieldByVol, cutYieldByWt);
            FinalCutYieldAdjust(assay, false);
            PopulateCritProps(assay);
            // Merged raw data is cleared and rebuilt from the heavy stream alone after the yield
            // adjustments.
            assay.MergedRawData.Reset();
            assay.MergedRawData.MergeAndOverwrite(assay.BackBlend.HeavyStreamRaw);

            // IBP/FBP are taken from the micro cuts once yields are final, and before
            // characterization.
            SetAssayIBPFBP(assay);
            if (!CharacterizeBBAssay(assay)) return false;
            ReCut(assay, assay.BackBlend.HeavyStreamTable);
            ReCut(assay, assay.BackBlend.LightStreamTable);

            return true;
        }


        /// <summary>
        /// Converts every valid light stream's pure-component analysis to whole-blend volume and
        /// sums it per component in WholeBlend, starting from the estimated light ends of unmapped
        /// heavy cuts. For unmapped streams, each component is also put into the first micro cut
        /// whose upper temperature exceeds its boiling point, raising that micro cut's volume
        /// yield. The micro-cut yields are then scaled to total 100. Component volume fractions are
        /// written into the micro cut containing each boiling point and renormalised. Each stream's
        /// per-cut array is normalised to sum 1 and returned.
        /// </summary>
        public Dictionary<string, double[]> BackblendPure(IAfamAssay assay)
        {
            Dictionary<string, double[]> lightStreamPure = new Dictionary<string, double[]>();
            List<IAfamCutDescription> cutsPopulated = new List<IAfamCutDescription>();
            Dictionary<string, double> WholeBlend = new Dictionary<string, double>();
            Dictionary<string, double> densityByCut = new Dictionary<string, double>();
            Dictionary<string, double> MWByCut = new Dictionary<string, double>();
            // Stream densities and molecular weights are recomputed here because the mass and mole
            // cases below convert through them.
            GetStreamDensityAndMolecularWeight(assay, densityByCut, MWByCut);
            Dictionary<string, double> CutOverallYieldsByVol = InputCutYieldByVol(assay, densityByCut);
            SetCutYields(assay, CutOverallYieldsByVol, null);

            int cutIndex = 0;
            // Pure-component contributions are added directly to the micro cuts' CutYieldByVol
            // values through this instance.
            IAfamPropertyInstance microPureBasisInst = assay.MicroCuts.Properties.PropertyInstancesForProperty(AfamAssayProps.CutYieldByVol).First();

            ProcessUnmappedHeavyStreams(assay, CutOverallYieldsByVol, WholeBlend);

            foreach (IAfamCutDescription cut in assay.BackBlend.LightStreamRaw.Cuts.Cuts)
            {
                // cutIndex is advanced before the validity check, so it stays equal to the light
                // stream's position, which is what the heavy-to-light map stores.
                bool mapped = _heavyToLightStreamMap.Contains(cutIndex++);
                if (!_validLightStreams.Contains(cut.Name)) continue;
                double streamCutYield = CutOverallYieldsByVol[cut.Name];
                // A mapped stream gets no per-cut array, and its components are not spread over
                // the micro cuts.
                if (!mapped) lightStreamPure.Add(cut.Name, new double[assay.MicroCuts.Cuts.Cuts.Count()]);

                switch (LightStreamPureBasis(assay, cut))
                {
                    case "volume":
                        {
                            foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> pv in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
                            {
                                if (pv.Key.Property.Name.Contains(AfamAssayProps.CutYield) || pv.Key.Property.Name.Contains(AfamAssayProps.MassFlow)) continue;
                                string name = pv.Key.Parameter.StringValue;
                                if (IsValidPropertyValue(pv.Value))
                                {
                                    double propValue = pv.Value.ValueSI;
                                    // Volume percent of the stream becomes volume percent of the
                                    // whole blend. Example: a stream yield of 20 and a component
                                    // at 15 vol% give 20 * 15 / 100 = 3.
                                    double wholePureValue = streamCutYield * propValue / 100;
                                    if (WholeBlend.ContainsKey(name)) WholeBlend[name] += wholePureValue;
                                    else WholeBlend.Add(name, wholePureValue);

                                    //calculate per cut
                                    if (!mapped)
                                    {
                                        IAfamComponent c = ComponentList.FindComponent(name);
                                        int microCutIndex = 0;
                                        // Picks the first micro cut in enumeration order whose
                                        // upper temperature exceeds the component's boiling point.
                                        // A component boiling above every upper temperature is
                                        // added to no micro cut.
                                        foreach (IAfamCutDescription microCutDescription in assay.MicroCuts.Cuts.Cuts)
                                        {
                                            if (c.BoilingPoint.ValueSI < microCutDescription.UpperTemperature.ValueSI)
                                            {
                                                lightStreamPure[cut.Name][microCutIndex] += propValue;
                                                // cutsPopulated records micro cuts that were empty
                                                // before this addition, so only those, plus the
                                                // first cut, are renormalised later.
                                                if (assay.MicroCuts[microCutDescription, microPureBasisInst].ValueSI == 0) cutsPopulated.Add(microCutDescription);
                                                assay.MicroCuts[microCutDescription, microPureBasisInst].ValueSI += wholePureValue;
                                                break;
                                            }
                                            microCutIndex++;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case "mass":
                        {
                            foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> pv in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
                            {
                                if (pv.Key.Property.Name.Contains(AfamAssayProps.CutYield) || pv.Key.Property.Name.Contains(AfamAssayProps.MassFlow)) continue;
                                string name = pv.Key.Parameter.StringValue;
                                if (IsValidPropertyValue(pv.Value))
                                {
                                    IAfamComponent c = ComponentList.FindComponent(name);
                                    double wtPct = pv.Value.ValueSI;
                                    double compDensity = c.GetPropertyByName("StdLiquidDensity").ValueSI;
                                    // Weight percent is converted to volume through the
                                    // stream-to-component density ratio. Example: 10 wt%, stream
                                    // density 700, component density 600 and yield 20 give 0.1 *
                                    // 700 / 600 * 20 ≈ 2.33.
                                    double wholePureValue = wtPct / 100 * densityByCut[cut.Name] / compDensity * streamCutYield;
                                    if (WholeBlend.ContainsKey(name)) WholeBlend[name] += wholePureValue;
                                    else WholeBlend.Add(name, wholePureValue);

                                    //calculate per cut
                                    if (!mapped)
                                    {
                                        IAfamComponent comp = ComponentList.FindComponent(name);
                                        int microCutIndex = 0;
                                        foreach (IAfamCutDescription microCutDescription in assay.MicroCuts.Cuts.Cuts)
                                        {
                                            if (comp.BoilingPoint.ValueSI < microCutDescription.UpperTemperature.ValueSI)
                                            {
                                                // The per-cut array holds a stream volume fraction
                                                // here, while the volume case adds the raw percent.
                                                // Each array is normalised to sum 1 at the end, so
                                                // the scale does not matter.
                                                lightStreamPure[cut.Name][microCutIndex] += wholePureValue/streamCutYield;
                                                if (assay.MicroCuts[microCutDescription, microPureBasisInst].ValueSI == 0) cutsPopulated.Add(microCutDescription);
                                                assay.MicroCuts[microCutDescription, microPureBasisInst].ValueSI += wholePureValue;
                                                break;
                                            }
                                            microCutIndex++;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case "mole":
                        {
                            foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> pv in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
                            {
                                if (pv.Key.Property.Name.Contains(AfamAssayProps.CutYield) || pv.Key.Property.Name.Contains(AfamAssayProps.MassFlow)) continue;
                                string name = pv.Key.Parameter.StringValue;
                                if (IsValidPropertyValue(pv.Value))
                                {
                                    IAfamComponent comp = ComponentList.FindComponent(name);
                                    double molepct = pv.Value.ValueSI;
                                    double density1 = comp.GetPropertyByName("StdLiquidDensity").ValueSI;
                                    double MW = comp.GetPropertyByName("MolecularWeight").ValueSI;
                                    // Mole percent becomes volume through the MW ratio and then
                                    // the density ratio. Example: 5 mol%, component MW 58, stream
                                    // MW 80, densities 650/580 and yield 20 give 0.05 * 0.725 *
                                    // 1.1207 * 20 ≈ 0.81.
                                    double wholePureValue = molepct / 100 * MW / MWByCut[cut.Name] * densityByCut[cut.Name] / density1 * streamCutYield;
                                    if (WholeBlend.ContainsKey(name)) WholeBlend[name] += wholePureValue;
                                    else WholeBlend.Add(name, wholePureValue);

                                    //calculate per cut
                                    if (!mapped)
                                    {
                                        int microCutIndex = 0;
                                        foreach (IAfamCutDescription microCutDescription in assay.MicroCuts.Cuts.Cuts)
                                        {
                                            if (comp.BoilingPoint.ValueSI < microCutDescription.UpperTemperature.ValueSI)
                                            {
                                                lightStreamPure[cut.Name][microCutIndex] += wholePureValue / streamCutYield;
                                                if (assay.MicroCuts[microCutDescription, microPureBasisInst].ValueSI == 0) cutsPopulated.Add(microCutDescription);
                                                assay.MicroCuts[microCutDescription, microPureBasisInst].ValueSI += wholePureValue;
                                                break;
                                            }
                                            microCutIndex++;
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        continue;
                }
            }
            // Makes sure all three composition properties exist on the micro cuts for every
            // component in WholeBlend; only the volume-composition instances are returned, keyed
            // by component name.
            Dictionary<string, IAfamPropertyInstance> density = PopulatePureProperties(assay,WholeBlend.Keys.ToList(), "VolumeComposition");
            {
                double sum = 0;
                foreach (var item in assay.MicroCuts.Cuts.Cuts)
                {
                    sum += assay.MicroCuts[item, microPureBasisInst].ValueSI;
                }
                // Dividing the total by 100 and then each yield by that factor scales the
                // micro-cut yields to total 100. Example: a total of 250 gives a factor of 2.5. A
                // zero total skips both the scaling and the composition step.
                sum /= 100;
                if (sum > 0)
                foreach (var item in assay.MicroCuts.Cuts.Cuts)
                {
                    assay.MicroCuts[item, microPureBasisInst].ValueSI /= sum;
                }

                if (sum > 0)
                {
                    foreach (KeyValuePair<string, double> pv in WholeBlend)
                    {
                        IAfamComponent comp = ComponentList.FindComponent(pv.Key);
                        // The component's whole-blend volume is scaled by the same factor as the
                        // yields, then divided by the yield of the micro cut containing its
                        // boiling point, giving its fraction of that cut, capped at 1. Example: 3
                        // / 2.5 = 1.2, and with a micro-cut yield of 4 the fraction is 0.3.
                        double amt = pv.Value / sum;
                        foreach (IAfamCutDescription cut in assay.MicroCuts.Cuts.Cuts)
                        {
                            if (comp.BoilingPoint.ValueSI >= cut.LowerTemperature.ValueSI &&
                                comp.BoilingPoint.ValueSI <= cut.UpperTemperature.ValueSI)
                            {
                                double microPure = assay.MicroCuts[cut, microPureBasisInst].ValueSI;
                                if (microPure > 0)
                                {
                                    amt /= microPure;
                                    if (amt > 1) amt = 1;
                                    if (assay.MicroCuts[cut, density[pv.Key]] == null)
                                        assay.MicroCuts.CreateAt(cut, density[pv.Key]);
                                    assay.MicroCuts[cut, density[pv.Key]].SetValueSI(amt, false);
                                }
                                // Only the first cut whose inclusive range holds the boiling point
                                // is used, even if that cut has zero yield.
                                break;
                            }
                        }
                    }
                }
            }
            {
                // Renormalises the volume compositions of the first micro cut, then of each cut
                // filled during back-blending, to sum 1. Undefined and FEMPTY values are skipped.
                // Example: 0.3 and 0.5 become 0.375 and 0.625.
                IAfamCutDescription cut = assay.MicroCuts.Cuts.Cuts.First();
                double sum = 0;
                foreach (var pv in density.Values)
                {
                    IAfamPropertyValue tmp = assay.MicroCuts[cut, pv];
                    if (tmp != null && tmp.VType != AfamValueType.Undefined && tmp.ValueSI != FEMPTY)
                        sum += tmp.ValueSI;
                }

                if (sum > 0)
                {
                    foreach (var pv in density.Values)
                    {
                        IAfamPropertyValue tmp = assay.MicroCuts[cut, pv];
                        if (tmp != null && tmp.VType != AfamValueType.Undefined && tmp.ValueSI != FEMPTY)
                            assay.MicroCuts[cut, pv].ValueSI /= sum;
                    }
                }

                foreach (IAfamCutDescription cut2 in cutsPopulated)
                {
                    sum = 0;
                    foreach (var pv in density.Values)
                    {
                        IAfamPropertyValue tmp = assay.MicroCuts[cut2, pv];
                        if (tmp != null && tmp.VType != AfamValueType.Undefined && tmp.ValueSI != FEMPTY)
                            sum += tmp.ValueSI;
                    }

                    if (sum > 0)
                    {
                        foreach (var pv in density.Values)
                        {
                            IAfamPropertyValue tmp = assay.MicroCuts[cut2, pv];
                            if (tmp != null && tmp.VType != AfamValueType.Undefined && tmp.ValueSI != FEMPTY)
                            assay.MicroCuts[cut2, pv].ValueSI /= sum;
                        }
                    }
                }
            }
            {
                // Scales each stream's distribution to sum 1. Example: 10, 30, 0 become 0.25,
                // 0.75, 0.
                foreach (double[] abatches in lightStreamPure.Values)
                {
                    double sum = 0;
                    for (int i = 0; i < abatches.Count(); i++)
                    {
                        sum += abatches[i];
                    }

                    if (sum > 0)
                    {
                        for (int i = 0; i < abatches.Count(); i++)
                            abatches[i] /= sum;
                    }
                }
            }
            return lightStreamPure;
        }

        /// <summary>
        /// For every heavy cut with no mapped light stream but an estimatedLightEnds entry, adds
        /// its estimated light-end components to wholePure. Each amount is the cut's volume yield
        /// times the first "vol" point of its distillation curve times the component's share.
        /// heavyStreamIndex is advanced on every path so it stays aligned with the heavy cuts and
        /// IsHeavyCutsByVol.
        /// </summary>
        public void ProcessUnmappedHeavyStreams(IAfamAssay assay, Dictionary<string, double> cutYieldByVol, Dictionary<string, double> wholePure)
        {
            int heavyStreamIndex = 0;
            foreach (var cutDesc in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
            {
                if (_heavyToLightStreamMap[heavyStreamIndex] == -1)
                {
                    if (!estimatedLightEnds.ContainsKey(cutDesc.Name)) 
                    {
                        heavyStreamIndex++;
                        continue;
                    }// no estimated lighter end

                    // On a volume basis, the estimated amounts are used directly as shares.
                    if (this.IsHeavyCutsByVol[heavyStreamIndex])
                    {
                        double cutYield = cutYieldByVol[cutDesc.Name];
                        double overalYield = assay.BackBlend.StreamDistillationCurves[cutDesc.Name]["vol"][0];
                        foreach (KeyValuePair<string, double> vol in estimatedLightEnds[cutDesc.Name])
                        {
                            double wholePureValue = cutYield * overalYield * vol.Value;
                            if (wholePure.ContainsKey(vol.Key)) wholePure[vol.Key] += wholePureValue;
                            else wholePure.Add(vol.Key, wholePureValue);
                        }
                    }
                    else
                    {
                        double cutYield = cutYieldByVol[cutDesc.Name];
                        double overalYield = assay.BackBlend.StreamDistillationCurves[cutDesc.Name]["vol"][0];
                        double sumStdLiquidDensity = 0;
                        // On a weight basis, each estimated amount is overwritten in
                        // estimatedLightEnds with itself times the component's standard liquid
                        // density, so this call changes the shared data. The key list is copied so
                        // values can be rewritten inside the loop.
                        foreach (string CompName in estimatedLightEnds[cutDesc.Name].Keys.ToList())
                        {
                            IAfamComponent c = ComponentList.FindComponent(CompName);
                            double compDensity = c.GetPropertyByName("StdLiquidDensity").ValueSI;
                            double a = estimatedLightEnds[cutDesc.Name][CompName] * compDensity;
                            estimatedLightEnds[cutDesc.Name][CompName] = a;
                            sumStdLiquidDensity += a;
                        }
                        
                        
                        // If every density-weighted amount is zero, the cut is skipped to avoid
                        // dividing by zero.
                        if (sumStdLiquidDensity == 0)
                        {
                            heavyStreamIndex++;
                            continue;
                        }
                        foreach (KeyValuePair<string, double> vol in estimatedLightEnds[cutDesc.Name])
                        {
                            // Each component's share is its density-weighted amount over the
                            // total. Example: 0.2 * 600 = 120 and 0.3 * 500 = 150 give shares of
                            // 120/270 and 150/270.
                            double wholePureValue = cutYield  * overalYield * vol.Value / sumStdLiquidDensity;
                            if (wholePure.ContainsKey(vol.Key)) wholePure[vol.Key] += wholePureValue;
                            else wholePure.Add(vol.Key, wholePureValue);
                            
                        }
                    }
                }
                heavyStreamIndex++;
            }     
        }

        /// <summary>
        /// For each of VolumeComposition, MassComposition and MoleComposition, collects the
        /// existing micro-cut instances and creates one for each listed component that lacks it.
        /// Only the instances of the property named by basis are returned, keyed by component name.
        /// Any other basis returns an empty dictionary, but the instances are still created.
        /// </summary>
        public Dictionary<string, IAfamPropertyInstance> PopulatePureProperties(IAfamAssay assay, List<string> components, string basis)
        {
            Dictionary<string, IAfamPropertyInstance> retVal = new Dictionary<string, IAfamPropertyInstance>();

            bool IncludeInDictionary = basis == "VolumeComposition";
            List<string> existingComps = new List<string>();
            foreach (var pi in assay.MicroCuts.Properties.PropertyInstancesForProperty("VolumeComposition"))
            {
                if (IncludeInDictionary)
                    retVal.Add(pi.Parameter.StringValue, pi);
                existingComps.Add(pi.Parameter.StringValue);
            }

            foreach (string component in components)
            {
                if (existingComps.Contains(component)) continue;

                IAfamPropertyInstance pi = assay.MicroCuts.Properties.CreatePropertyInstance("VolumeComposition");
                pi.Parameter.StringValue = component;
                if (IncludeInDictionary)
                    retVal.Add(component, pi);
            }

            IncludeInDictionary = basis == "MassComposition";
            existingComps = new List<string>();
            foreach (var pi in assay.MicroCuts.Properties.PropertyInstancesForProperty("MassComposition"))
            {
                if (IncludeInDictionary)
                    retVal.Add(pi.Parameter.StringValue, pi);
                existingComps.Add(pi.Parameter.StringValue);
            }

            foreach (string component in components)
            {
                if (existingComps.Contains(component)) continue;

                IAfamPropertyInstance pi = assay.MicroCuts.Properties.CreatePropertyInstance("MassComposition");
                pi.Parameter.StringValue = component;
                if (IncludeInDictionary)
                    retVal.Add(component, pi);
            }

            IncludeInDictionary = basis == "MoleComposition";
            existingComps = new List<string>();
            foreach (var pi in assay.MicroCuts.Properties.PropertyInstancesForProperty("MoleComposition"))
            {
                if (IncludeInDictionary)
                    retVal.Add(pi.Parameter.StringValue, pi);
                existingComps.Add(pi.Parameter.StringValue);
            }
            foreach (string component in components)
            {
                if (existingComps.Contains(component)) continue;

                IAfamPropertyInstance pi = assay.MicroCuts.Properties.CreatePropertyInstance("MoleComposition");
                pi.Parameter.StringValue = component;
                if (IncludeInDictionary)
                    retVal.Add(component, pi);
            }
            return retVal;
        }

        /// <summary>
        /// The first valid value that is not a cut yield or mass flow decides the basis:
        /// MassComposition gives "mass", VolumeComposition gives "volume", and any other property
        /// name gives "mole".
        /// </summary>
        public string LightStreamPureBasis(IAfamAssay assay, IAfamCutDescription cut)
        {

            foreach (KeyValuePair<IAfamPropertyInstance, IAfamPropertyValue> pv in assay.BackBlend.LightStreamRaw.ValuesForCut(cut))
            {
                if (pv.Key.Property.Name.Contains(AfamAssayProps.CutYield) || pv.Key.Property.Name.Contains(AfamAssayProps.MassFlow)) continue;
                if (IsValidPropertyValue(pv.Value))
                {
                    if (pv.Key.Property.Name == "MassComposition") return "mass";
                    if (pv.Key.Property.Name == "VolumeComposition") return "volume";
                    return "mole";
                }
            }

            return "volume"; //default to volume basis if all pure values are empty
        }

        /// <summary>
        /// Returns volume yields keyed by cut name for the heavy cuts and for light streams that
        /// are valid and not mapped to a heavy cut. A non-null cutYieldByWt doubles as the signal
        /// that weight yields should also be filled into it.
        /// </summary>
        public Dictionary<string, double> InputCutYieldByVol(IAfamAssay assay, Dictionary<string, double> cutDensity, Dictionary<string, double> cutYieldByWt = null)
        {
            bool DensityAvailable = (cutYieldByWt != null);
            Dictionary<string, double> retVal = new Dictionary<string, double>();
            if (isCutYieldByVol)
            {
                double sumDens = 0;
                // GetAfamProps must return values in heavy-cut order, since each value is named by
                // ElementAt(i).
                double[] heavyStreamCutYieldsByVol = GetAfamProps(assay.BackBlend.HeavyStreamRaw, AfamAssayProps.CutYieldByVol);
                for (int i = 0; i < heavyStreamCutYieldsByVol.Count(); i++)
                {
                    String cutName = assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(i).Name;

                    retVal.Add(cutName, heavyStreamCutYieldsByVol[i]);
                    // sumDens accumulates yield times density over the included cuts, which is the
                    // denominator of the weight-percent conversion below.
                    if (DensityAvailable) sumDens += heavyStreamCutYieldsByVol[i] * cutDensity[cutName];
                }

                IAfamPropertyInstance yieldInst = assay.BackBlend.LightStreamRaw.Properties.PropertyInstancesForProperty(AfamAssayProps.CutYieldByVol).First();
                int cutIndex = 0;
                foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> pv in assay.BackBlend.LightStreamRaw.ValuesForProperty(yieldInst))
                {
                    // cutIndex counts every light stream before the checks, so it stays equal to
                    // the stream's position, which the map entries hold.
                    if (_heavyToLightStreamMap.Contains(cutIndex++)) continue; //ignore streams that are used in heavy end estimation
                    if (!_validLightStreams.Contains(pv.Key.Name)) continue;
                    retVal.Add(pv.Key.Name, pv.Value.ValueSI);
                    if (DensityAvailable && cutDensity.ContainsKey(pv.Key.Name)) sumDens += pv.Value.ValueSI * cutDensity[pv.Key.Name];
                }

                if (DensityAvailable)
                {
                    foreach (IAfamCutDescription heavyCut in assay.BackBlend.HeavyStreamRaw.Cuts.Cuts)
                    {
                        String cutName = heavyCut.Name;
                        // Weight percent is the cut's share of yield times density. Example: a
                        // heavy cut at 60 vol and density 900 and a light stream at 40 vol and
                        // density 700 give 54000 and 28000, that is 65.9 and 34.1 wt%.
                        double wtPct = retVal[cutName] * cutDensity[cutName] / sumDens * 100;
                        cutYieldByWt.Add(cutName, wtPct);
                    }
                    cutIndex = 0;
                    foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> pv in assay.BackBlend.LightStreamRaw.ValuesForProperty(yieldInst))
                    {
                        if (_heavyToLightStreamMap.Contains(cutIndex++)) continue; //ignore streams that are used in heavy end estimation
                        if (!_validLightStreams.Contains(pv.Key.Name)) continue;
                        {
                            double wtPct = retVal[pv.Key.Name] * cutDensity[pv.Key.Name] / sumDens * 100;
                            cutYieldByWt.Add(pv.Key.Name, wtPct);
                        }
                    }
                }
            }
            else
            {
                // On the weight basis, each yield is divided by its cut density to get a volume,
                // and the volumes are normalised to 100 below. Heavy cuts without a density are
                // left out.
                double[] cutyield = GetAfamProps(assay.BackBlend.HeavyStreamRaw, AfamAssayProps.CutYieldByWt);
                double sumVol = 0;
                for (int i = 0; i < cutyield.Count(); i++)
                {
                    String cutName = assay.BackBlend.HeavyStreamRaw.Cuts.Cuts.ElementAt(i).Name;
                    if (!cutDensity.ContainsKey(cutName)) continue;

                    double amt = cutyield[i] / cutDensity[cutName];
                    sumVol += amt;
                    retVal.Add(cutName, amt);
                    if (DensityAvailable) cutYieldByWt.Add(cutName, cutyield[i]);
                }

                IAfamPropertyInstance yieldInst = assay.BackBlend.LightStreamRaw.Properties.PropertyInstancesForProperty(AfamAssayProps.CutYieldByWt).First();
                int cutIndex = 0;
                foreach (KeyValuePair<IAfamCutDescription, IAfamPropertyValue> pv in assay.BackBlend.LightStreamRaw.ValuesForProperty(yieldInst))
                {
                    if (_heavyToLightStreamMap.Contains(cutIndex++)) continue; //ignore streams that are used in heavy end estimation
                    if (!_validLightStreams.Contains(pv.Key.Name)) continue;
                    if (DensityAvailable) cutYieldByWt.Add(pv.Key.Name, pv.Value.ValueSI);
                    {
                        double amt = pv.Value.ValueSI / cutDensity[pv.Key.Name];
                        sumVol += amt;
                        retVal.Add(pv.Key.Name, amt);
                    }
                }

                // Example: 70 wt at density 900 and 30 wt at density 700 give 0.0778 and 0.0429,
                // which become about 64.5 and 35.5 vol%. The volume branch above returns yields as
                // entered, without this rescaling.
                foreach (String volKey in retVal.Keys.ToList())
                {
                    retVal[volKey] = retVal[volKey] / sumVol * 100;
                }
            }

            return retVal;
        }
    }
}
