using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PropCalculatorWrapper;
using Unity;
using Xunit;
using Engine = BelneLia.TorroRex.PropCalculatorWrapper.PropCalculatorWrapper;

namespace PropCalculatorWrapper.Tests
{
    /// <summary>
    /// Molecular characterization through the engine of the case manager's container: a molecular profile of
    /// MolecularBased.zip set on an assay, saved and reloaded, a molecular assay characterized, regressed against its
    /// input, its MC plots and molecule-based reactor feed; then the rules it rests on.
    /// </summary>
    public class MolecularTests
    {
        /// <summary>
        /// The same instance the model uses, since the engine is registered with a per-container
        /// lifetime.
        /// </summary>
        private static Engine EngineOf(AfamCase afamCase)
        {
            return (Engine)afamCase.Manager.Container.Resolve<IAfamCalculateAssay>();
        }

        /// <summary>
        /// The assay's form as the host fills it: each distribution of the assay under the name of its MolModelGen.csv
        /// distribution (same order).
        /// </summary>
        private static void NameDistributions(IAfamAssay assay)
        {
            // The names are paired with the assay's distributions by index. The assay must have at
            // least as many distributions as MolModelGen.csv, in the same order, or the indexer
            // throws. A repeated name keeps the last one.
            MolModelDist[] dists = MolModelGenToSignals.CopyDists();
            for (int i = 0; i < dists.Length; i++)
                assay.MolChar.DictionaryMolDist[dists[i].name] = assay.MolChar.ListMolDistribution[i];
        }

        // A profile of the library (GetMolecularProfileList) set on an assay (SetSelectedMolecularProfile), edited,
        // saved to a file (SaveSelectedMolecularProfile) and set on another assay from that file: the class weights (mass %, 100 in all)
        // and the distribution parameters (the first, G-P-C, a gamma of mode 30 in the library) come back as saved.
        [Fact]
        public void SavedProfileReloadsTheSame()
        {
            AfamCase afamCase = EngineHost.StartCase();
            Engine engine = EngineOf(afamCase);
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            // A unique temporary name, so parallel runs do not overwrite each other's file. It is
            // deleted in the finally block even when an assertion fails.
            string file = Path.Combine(Path.GetTempPath(), "profile-" + Guid.NewGuid() + ".prof");

            Dictionary<string, List<string>> ids;
            Dictionary<string, List<double>> bulks;
            // The library's order is part of the assertion, not only its content.
            Assert.Equal(new[] { "Initial profile.prof", "Light profile.prof" }, engine.GetMolecularProfileList(out ids, out bulks));
            Assert.True(engine.SetSelectedMolecularProfile(assay, "Initial profile.prof", true));

            IAfamAssayMC mc = assay.MolChar;
            Assert.Equal("Initial profile.prof", assay.Description.ProfileName);
            Assert.Equal(100.0, mc.ListClassWeight.Sum(w => w.MCParamValue), 6);
            Assert.Equal("Paraffins [HC]", mc.ListClassWeight[0].MCParamName);
            NameDistributions(assay);
            // Five points move from the first class to the third, so the weights still add up to
            // 100.
            mc.ListClassWeight[0].MCParamValue -= 5;
            mc.ListClassWeight[2].MCParamValue += 5;
            // Only Parameter1 of G-P-C is edited. Its Parameter2, the mode of 30, must come back
            // unchanged, as checked below.
            mc.ListMolDistribution[0].Parameter1.MCParamValue = 17.5;
            try
            {
                Assert.True(engine.SaveSelectedMolecularProfile(assay, file));

                IAfamAssay copy = EngineHost.CrudeAssay(afamCase);
                Assert.True(engine.SetSelectedMolecularProfile(copy, file, false));

                Assert.Equal(mc.ListClassWeight.Select(w => w.MCParamValue), copy.MolChar.ListClassWeight.Select(w => w.MCParamValue), new Close(1e-9));
                Assert.Equal(mc.ListMolDistribution.Select(d => d.Parameter1.MCParamValue), copy.MolChar.ListMolDistribution.Select(d => d.Parameter1.MCParamValue), new Close(1e-9));
                Assert.Equal(mc.ListMolDistribution.Select(d => d.Parameter2.MCParamValue), copy.MolChar.ListMolDistribution.Select(d => d.Parameter2.MCParamValue), new Close(1e-9));
                Assert.Equal(mc.ListMolDistribution.Select(d => d.FunctionType), copy.MolChar.ListMolDistribution.Select(d => d.FunctionType));
                Assert.Equal(30.0, copy.MolChar.ListMolDistribution[0].Parameter2.MCParamValue, 9);
                Assert.Equal(17.5, copy.MolChar.ListMolDistribution[0].Parameter1.MCParamValue, 9);
            }
            finally
            {
                File.Delete(file);
            }
        }

        // A crude characterized as a molecular assay (RunMC inside IAfamAssay.Characterize, from the profile set on
        // it): the molecules' mass fractions make up the crude, the molecule-based reactor components take that mass
        // (ConvertMCToMBReactorData), and the crude's distillation from the molecules rises to its end point (MCPlotDistillation).
        [Fact]
        public void MolecularAssayGivesMoleculesReactorFeedAndDistillation()
        {
            AfamCase afamCase = EngineHost.StartCase();
            Engine engine = EngineOf(afamCase);

            IAfamAssay assay = MolecularCrude(afamCase);

            double[] massFrac = assay.MolChar.MassFrac;
            Assert.NotNull(massFrac);
            Assert.Equal(1.0, massFrac.Sum(), 9);
            Dictionary<string, string> log;
            double[] mass, volume;
            IMCToMBReactorData reactor = Engine.ConvertMCToMBReactorData(assay, out log, out mass, out volume);
            Assert.True(reactor.NumberOfComponents > 0);
            // Every bit of molecule mass is either mapped to a reactor component or counted as
            // unmapped. For example, 0.97 mapped and 0.03 unmapped.
            Assert.Equal(1.0, reactor.MBMassFractionTotal + reactor.UnmappedMassFraction, 9);
            Assert.Equal(reactor.MBMassFractionTotal, reactor.MBMassFractionComposition.Sum(), 9);

            IAfamCutDescription crude = assay.CreateCut();
            // IBP to FBP makes the cut the whole crude, so the curve must reach nearly 100 %.
            crude.LowerTemperature.ValueSI = AFAMPreDefineValue.IBP;
            crude.UpperTemperature.ValueSI = AFAMPreDefineValue.FBP;
            List<double> percent, temperature;
            engine.MCPlotDistillation(assay, crude, "Wt", out percent, out temperature);
            Assert.True(percent.Count > 10);
            for (int i = 1; i < percent.Count; i++)
            {
                // Percent may stay level between points, but temperature must strictly rise.
                Assert.True(percent[i] >= percent[i - 1]);
                Assert.True(temperature[i] > temperature[i - 1]);
            }
            Assert.InRange(percent.Last(), 99.0, 100.0);
        }

        // The class averages of a profile follow its distributions (UpdateMolecularProfile): a paraffin carbon
        // number distribution moved to heavier molecules raises the paraffins' average boiling point and leaves the
        // aromatics' as they were.
        [Fact]
        public void UpdatedProfileMovesClassAverages()
        {
            AfamCase afamCase = EngineHost.StartCase();
            Engine engine = EngineOf(afamCase);
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            Assert.True(engine.SetSelectedMolecularProfile(assay, "Initial profile.prof", true));
            NameDistributions(assay);
            // This relies on the class order of the profile (0 paraffins, 2 aromatics, as in
            // ListClassWeight) and on the average at index 1 being the boiling point.
            Func<int, double> boiling = i => assay.MolChar.DicAvgProperty.ElementAt(i).Value[1].ValueSI;
            double paraffins = boiling(0), aromatics = boiling(2);

            // Raises the G-P-C mode from the library's 30 to 40. This shifts only the paraffin
            // distribution.
            assay.MolChar.DictionaryMolDist["G-P-C"].Parameter2.MCParamValue += 10;
            Assert.True(engine.UpdateMolecularProfile(assay));

            Assert.True(boiling(0) > paraffins);
            Assert.Equal(aromatics, boiling(2), 9);
        }

        // A molecular assay regressed against its input (RegressCaseParametersMC, the case regression into a blend
        // assay): the regression tables hold the input cut values, the values of the molecules for the same cuts, and
        // their difference in percent of the input over the standard deviation given for the property.
        [Fact]
        public void RegressionComparesMoleculesWithInput()
        {
            AfamCase afamCase = EngineHost.StartCase();
            Engine engine = EngineOf(afamCase);
            IAfamAssay assay = MolecularCrude(afamCase);
            // This standard deviation is the divisor of the error checked below, so the two
            // numbers must stay equal.
            assay.MolChar.SetRegressionData("StdLiquidDensity", 10.0);

            // 0 is the success code.
            Assert.Equal(0, engine.RegressCaseParametersMC(new List<IAfamAssay> { assay }, new List<double> { 1.0 }, true, "RONClear", afamCase.CreateAssay("Blend")));

            Assert.Equal("Converged", assay.MolChar.RegStatusText);
            IAfamPropertiesForCutsTable exp = assay.RegressionExp, est = assay.RegressionEst, err = assay.RegressionErr;
            IAfamPropertyInstance density = exp.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            // Only the input cuts named "cut...". The whole-crude row and any cut without a name
            // are left out.
            var cuts = exp.Cuts.Cuts.Where(c => c.Name != null && c.Name.StartsWith("cut")).ToList();
            Assert.Equal(EngineHost.CutDensities, cuts.Select(c => exp[c, density].ValueSI));
            IAfamPropertyInstance estDensity = est.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            IAfamPropertyInstance errDensity = err.Properties.PropertyInstancesForProperty("StdLiquidDensity").First();
            foreach (IAfamCutDescription cut in cuts)
            {
                // The estimate and error tables are matched to the input cut by its position in
                // the input table, not by name.
                double e = exp[cut, density].ValueSI, c = est[est.Cuts.Cuts.ElementAt(exp.Cuts.Cuts.ToList().IndexOf(cut)), estDensity].ValueSI;
                // Error = 100 (est - exp) / exp / sd. For example, exp 850, est 851.7, sd 10 gives
                // 0.02.
                Assert.Equal(100 * (c - e) / e / 10.0, err[err.Cuts.Cuts.ElementAt(exp.Cuts.Cuts.ToList().IndexOf(cut)), errDensity].ValueSI, 6);
            }
        }

        // The bubble plot of the molecules of chosen classes (RetrieveMCCalcMassFracForBubblePlot): by carbon
        // number and double-bond equivalent; with no measured maximum to scale to, the largest bubble has the size asked
        // for; paraffins alone have no double bonds.
        [Fact]
        public void BubblePlotScalesToLargestBubble()
        {
            AfamCase afamCase = EngineHost.StartCase();
            Engine engine = EngineOf(afamCase);
            IAfamAssay assay = MolecularCrude(afamCase);

            // 6 is the size asked for the largest bubble. The last argument is 0.0 in the first
            // call and 1.0 in the second.
            int[][] bubbles = engine.RetrieveMCCalcMassFracForBubblePlot(assay, new List<string> { "Paraffins [HC]", "Aromatics [HC]" }, "Carbon", 0, 800, 6, 0.0);
            int[][] paraffins = engine.RetrieveMCCalcMassFracForBubblePlot(assay, new List<string> { "Paraffins [HC]" }, "Carbon", 0, 800, 6, 1.0);

            Assert.Equal(6, bubbles.Max(row => row.Max()));
            // Skip(1) drops the first entry of each row, taken here as the one with no double
            // bonds.
            Assert.True(bubbles.Sum(row => row.Skip(1).Sum()) > 0);
            Assert.Equal(0, paraffins.Sum(row => row.Skip(1).Sum()));
        }

        // Rules: an assay without molecules (no mass fractions) has no bubble plot.
        [Fact]
        public void BubblePlotOfAssayWithoutMoleculesIsNull()
        {
            AfamCase afamCase = EngineHost.StartCase();
            // A molecular assay exists in the same case, so the null comes from the assay itself,
            // not from the case.
            MolecularCrude(afamCase);
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);

            Assert.Null(EngineOf(afamCase).RetrieveMCCalcMassFracForBubblePlot(assay, new List<string> { "Paraffins [HC]" }, "Carbon", 0, 800, 6, 0.0));
        }

        // A vapour pressure plotted for a molecular assay (PlotProperty, by its input cuts without spline): the
        // points are the vapour pressures of the cuts.
        [Fact]
        public void MolecularPlotOfVapourPressureGivesTheCutsValues()
        {
            AfamCase afamCase = EngineHost.StartCase();
            Engine engine = EngineOf(afamCase);
            IAfamAssay assay = MolecularCrude(afamCase);
            // Single: the micro-cuts must hold exactly one RVP column.
            IAfamPropertyInstance rvp = assay.MicroCuts.Properties.PropertyInstancesForProperty("RVP").Single();

            IAfamPlot plot = engine.PlotProperty(assay, EngineHost.WholeCrude(assay.CreatePropertiesForCutsTable("Plot")), rvp);

            var cuts = assay.MergedRawData.Cuts.Cuts.Where(c => c.Name != null && c.Name.StartsWith("cut"));
            // The point type is not known here, so its "Value" property is read by reflection.
            // This throws if the point has no such property.
            Assert.Equal(cuts.Select(c => engine.ReCutPropertyMC(assay, rvp, c)), plot.Values.Select(p => ((IAfamPropertyValue)p.GetType().GetProperty("Value").GetValue(p)).ValueSI), new Close(1e-9));
        }

        // Rules: without a profile the molecular input is not complete and characterization leaves no molecules;
        // a molecular assay without advanced analytical data (FTICR, ToF) gets no segment distributions from the
        // segment-profile calls (IAfamAssay.IDSegmentProfile, GenerateSegmentProfile).
        [Fact]
        public void MolecularAssayWithoutProfileGetsNoMolecules()
        {
            AfamCase afamCase = EngineHost.StartCase();
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            // Molecular mode is on, but no profile is set.
            assay.MolecularCharacterization = true;

            Assert.False(assay.MolChar.InputComplete);
            assay.Characterize();

            Assert.Null(assay.MolChar.MassFrac);
            IAfamAssay molecular = MolecularCrude(afamCase);
            molecular.IDSegmentProfile(new Dictionary<string, string>());
            molecular.GenerateSegmentProfile(new Dictionary<string, string> { { "Paraffins [HC]", "Paraffins [HC]" } });
            // The segment calls return nothing; the empty distribution shows that no segments were
            // made.
            Assert.Empty(molecular.MolChar.ComputedCompositeDistribution);
        }

        /// <summary>The crude as a molecular assay with the library's initial profile, characterized.</summary>
        private static IAfamAssay MolecularCrude(AfamCase afamCase)
        {
            IAfamAssay assay = EngineHost.CrudeAssay(afamCase);
            assay.MolecularCharacterization = true;
            Assert.True(EngineOf(afamCase).SetSelectedMolecularProfile(assay, "Initial profile.prof", true));
            NameDistributions(assay);
            Assert.True(assay.Characterize());
            return assay;
        }

        /// <summary>Doubles equal within a relative tolerance.</summary>
        private class Close : IEqualityComparer<double>
        {
            private readonly double _tol;
            public Close(double tol) { _tol = tol; }
            /// <summary>
            /// The tolerance is relative for |x| above 1 and absolute below it. With tol 1e-9 and x
            /// 850, values within 8.5e-7 are equal.
            /// </summary>
            public bool Equals(double x, double y) { return Math.Abs(x - y) <= _tol * Math.Max(1, Math.Abs(x)); }
            /// <summary>
            /// A constant hash makes every comparison go to Equals. A hash of the value would split
            /// values that are equal within the tolerance.
            /// </summary>
            public int GetHashCode(double obj) { return 0; }
        }
    }
}
