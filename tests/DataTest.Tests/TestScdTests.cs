using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.DataTest;
using BelneLia.TorroRex.Infrastructure;
using BelneLia.TorroRex.PropCalculatorWrapper;
using BelneLia.Visualisation.CommonShell;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace DataTest.Tests
{
    /// <summary>
    /// BuildTestSCD builds the test SCD model from the current case's first assay and solves it through CSCDWrapper.
    /// The model keeps no result for the caller; with its preference TRACELEVEL HIGH the SCD model stand-in writes the
    /// product flows of each solve to XNLPCrudeMdl.trc in the working directory, which the test reads.
    /// </summary>
    public class TestScdTests
    {
        private class CaseDocument : IAfamDocument
        {
            public AfamCase Case;

            public IAfamCase GetCurrentCase()
            {
                return Case;
            }
        }

        // the shell's start as examples/AfamHost does it, the DataTest module loaded
        private static AFAMTestData StartTestData(CaseDocument document)
        {
            IUnityContainer container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IScreenFactoryCatalog>(new ScreenFactoryCatalog());
            container.RegisterInstance<ICommonShellViewRegistry>(new CommonShellViewRegistry());
            AfamCaseManager manager = new AfamCaseManager(container);
            container.RegisterInstance<IAfamCaseManager>(manager);
            container.RegisterInstance<IAfamUnitTable>(manager.UnitTable(true));
            // The case is set before the document is registered, because the module reads it
            // during Run.
            document.Case = new AfamCase(manager);
            container.RegisterInstance<IAfamDocument>(document);
            container.RegisterType<IAfamCalculateAssay, PropCalculatorWrapper>(new ContainerControlledLifetimeManager());
            new ModuleManager(container, new ModuleCatalog().AddModule(typeof(Module))).Run();
            // Cast to the concrete class to reach BuildTestSCD.
            return (AFAMTestData)container.Resolve<IAfamTestData>();
        }

        private static Dictionary<string, double> TracedFlows(Action build)
        {
            // The trace is deleted first so a file from an earlier run is never read. File.Delete
            // does not throw when the file is missing.
            File.Delete("XNLPCrudeMdl.trc");
            build();
            Dictionary<string, double> flows = new Dictionary<string, double>();
            // Trace lines are tab-separated. Only PRODUCT lines count: product name in column 1,
            // flow in column 2.
            foreach (string[] line in File.ReadAllLines("XNLPCrudeMdl.trc").Select(l => l.Split('\t')).Where(l => l[0] == "PRODUCT"))
            {
                // InvariantCulture keeps the decimal point parsing the same on any machine. A
                // later line for the same product overwrites an earlier one.
                flows[line[1]] = double.Parse(line[2], System.Globalization.CultureInfo.InvariantCulture);
            }
            return flows;
        }

        [Fact]
        public void TestScdSendsEachMicroCutToTheProductOfItsCutPoint()
        {
            CaseDocument document = new CaseDocument();
            AFAMTestData testData = StartTestData(document);
            IAfamAssay assay = testData.Assay;
            // the sample assay's micro-cuts as characterization leaves them: equal yields by mass, a density each
            IAfamCutDescription[] cuts = assay.MicroCuts.Cuts.Cuts.ToArray();
            IAfamPropertyInstance yield = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt").Single();
            IAfamPropertyInstance density = assay.MicroCuts.Properties.PropertyInstancesForProperty("StdLiquidDensity").Single();
            foreach (IAfamCutDescription cut in cuts)
            {
                // Equal yields give each micro-cut the same share of the feed.
                assay.MicroCuts[cut, yield].ValueSI = 1.0;
                assay.MicroCuts[cut, density].ValueSI = 800.0;
            }
            // cut points (C, the sample's unit set): P1 40, P2 100, P3 250, P4 the rest
            Func<double, double, double> share = (lo, hi) =>
                100.0 * cuts.Count(c => c.UpperTemperature.ValueSI > lo && c.UpperTemperature.ValueSI <= hi) / cuts.Length;

            Dictionary<string, double> flows = TracedFlows(testData.BuildTestSCD);

            Assert.Equal(100.0, flows.Values.Sum(), 6);                       // the products add up to the feed
            // The light-end components get exactly nothing; no tolerance is allowed.
            Assert.Equal(0.0, flows["NC1"] + flows["NC2"] + flows["NC3"] + flows["IC4"] + flows["NC4"] + flows["NC5"]);
            Assert.Equal(share(double.MinValue, 40), flows["P1"], 6);
            Assert.Equal(share(40, 100), flows["P2"], 6);
            Assert.Equal(share(100, 250), flows["P3"], 6);
            Assert.Equal(share(250, double.MaxValue), flows["P4"], 6);
        }

        [Fact]
        public void TestScdNeedsAnAssayInTheCurrentCase()
        {
            CaseDocument document = new CaseDocument();
            AFAMTestData testData = StartTestData(document);
            // Removing the assay leaves the current case with none.
            document.Case.RemoveAssay(testData.Assay);

            File.Delete("XNLPCrudeMdl.trc");
            testData.BuildTestSCD();

            // The absence of the trace file is the only sign that no solve ran.
            Assert.False(File.Exists("XNLPCrudeMdl.trc"));                   // "No assay": nothing solved
        }
    }
}
