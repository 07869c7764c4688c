/*
 * xUnit tests that drive the SCD model, controller and form through a disposable Session. Most
 * tests start from a fresh copy of a case file from Case.Copy, some after rewriting its lines. The
 * tests check that bad input is rejected and that exclusions, cut point changes and feed removal
 * move the solved yields the way the assertions expect. One test calls CSCDWrapper directly,
 * without a Session, and pairs its create call with a destroy call.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SCDVisualization.SCDAccess;
using SCDVisualization.SCDModel;
using Xunit;

namespace SCDVisualization.Tests
{
    /// <summary>Rules and error paths the jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void MissingCaseFileIsNotOpened()
        {
            using (Session s = new Session())
            {
                // This builds a path to none.scd beside a fresh copy of the case, and the test
                // relies on that file not existing.
                string missing = Case.Beside(Case.Copy(), "none.scd");
                // A nonzero return marks the failed open, and the model must then report no open
                // file.
                Assert.NotEqual(0, s.Model.OpenFile(missing));
                Assert.False(s.Model.IsFileOpen);

                // The controller gets the same path with forward slashes and must put a message
                // starting with "Cannot open" in the status bar, leaving the configuration tree
                // empty.
                s.Control.OpenFile(missing.Replace('\\', '/'));
                Assert.StartsWith("Cannot open", s.Form.StatusText);
                Assert.Empty(s.Form.ConfigTree.Nodes);
            }
        }

        [Fact]
        public void ColumnWithoutFeedSourceIsRejected()
        {
            string file = Case.Copy();
            string path = file.Replace('\\', '/');
            // Every line starting with COLFEED is dropped, so the column has no feed source and
            // opening the file must fail.
            File.WriteAllLines(path, File.ReadAllLines(path).Where(l => !l.StartsWith("COLFEED")).ToArray());
            using (Session s = new Session())
            {
                Assert.NotEqual(0, s.Model.OpenFile(file));
                Assert.False(s.Model.IsFileOpen);
            }
        }

        [Fact]
        public void FeedOfUnknownCrudeIsNotAdded()
        {
            using (Session s = new Session())
            {
                s.Model.OpenFile(Case.Copy());
                CChargeFeed feed = new CChargeFeed { Name = "FEEDX", CrudeType = "NOCRUDE", EstFeedFlow = 5 };
                // A feed whose crude type is not defined is refused with a nonzero code, and the
                // feed list keeps the two feeds it had before the call.
                Assert.NotEqual(0, s.Model.Add(feed, null));
                Assert.Equal(2, s.Model.ScdComponent.Feeds.Count);
            }
        }

        [Fact]
        public void ExcludedFeedLeavesTheCharge()
        {
            using (Session s = new Session())
            {
                s.Model.OpenFile(Case.Copy());
                CChargeFeed heavy = Case.Find<CChargeFeed>(s.Model.ScdComponent.Feeds, "FEEDH");
                // The tree path string is passed with the object so the model can tie the state
                // change to that node.
                s.Model.SetSCDObjectConfigState(heavy, "Feeds (2)\\FEEDH", CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED);

                CSimulationCrudeColumn column = Case.Solved(s.Model);
                // With FEEDH excluded, NAPHTHA's yield must match the value Case.Yield gives for
                // these bounds to ten decimal places.
                Assert.Equal(Case.Yield(double.MinValue, 175, 60, 0), Case.Cut(column, "NAPHTHA").YieldValue, 10);
            }
        }

        [Fact]
        public void ProductExcludedInTheTreeGivesItsMicroCutsToTheNextHeavierProduct()
        {
            using (Session s = new Session())
            {
                s.Control.OpenFile(Case.Copy());
                // Fixed child indexes reach the node, and the next assert checks that they really
                // land on DIESEL.
                TreeNode diesel = s.Form.ConfigTree.Nodes[6].Nodes[0].Nodes[1].Nodes[1];
                Assert.Equal("DIESEL", diesel.Text);

                s.Control.SetConfigState(CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED, ref diesel);
                Assert.Equal(1, diesel.ImageIndex);                   // shown as excluded

                CSimulationCrudeColumn column = Case.Solved(s.Model);
                // The excluded DIESEL keeps no yield, and RESID's expected range starts at 175, so
                // it absorbs the cuts DIESEL held.
                Assert.Equal(0.0, Case.Cut(column, "DIESEL").YieldValue);
                Assert.Equal(Case.Yield(175, double.MaxValue), Case.Cut(column, "RESID").YieldValue, 10);
            }
        }

        [Fact]
        public void CutPointOfNoValueOrUnknownColumnChangesNothing()
        {
            using (Session s = new Session())
            {
                s.Model.OpenFile(Case.Copy());
                CSimulationCrudeColumn column = Case.Solved(s.Model);
                double naphtha = Case.Cut(column, "NAPHTHA").YieldValue;

                // A NaN cut point and an unknown column name both return 0, yet the ECP stays 175
                // and the NAPHTHA yield is unchanged.
                Assert.Equal(0, s.Model.UpdateProductECPValue("NAPHTHA", double.NaN));
                Assert.Equal(0, s.Model.Solve("NOCOLUMN"));
                Assert.Equal(175.0, Case.Cut(column, "NAPHTHA").EcpValue);
                Assert.Equal(naphtha, Case.Cut(column, "NAPHTHA").YieldValue);
            }
        }

        [Fact]
        public void CutPointsOutOfOrderStillSplitByBoilingPoint()
        {
            using (Session s = new Session())
            {
                s.Model.OpenFile(Case.Copy());
                CSimulationCrudeColumn column = Case.Solved(s.Model);

                // NAPHTHA's cut point above DIESEL's: NAPHTHA becomes the middle product
                s.Model.UpdateProductECPValue("NAPHTHA", 425);
                // With NAPHTHA at 425, DIESEL becomes the lightest product and runs up to 375, and
                // NAPHTHA takes 375 to 425.
                Assert.Equal(Case.Yield(double.MinValue, 375), Case.Cut(column, "DIESEL").YieldValue, 10);
                Assert.Equal(Case.Yield(375, 425), Case.Cut(column, "NAPHTHA").YieldValue, 10);
            }
        }

        [Fact]
        public void VolumeBalanceChartIsVolumePerDegreeFromTheFirstMicroCut()
        {
            string file = Case.Copy();
            string path = file.Replace('\\', '/');
            // A VBAL line built from Case.Light is added after LIGHTCRUDE's SUL line, and its
            // embedded newline becomes a separate line in the file.
            File.WriteAllLines(path, File.ReadAllLines(path).Select(l => l.StartsWith("CRUDEPROP\tLIGHTCRUDE\tSUL")
                ? l + "\nCRUDEPROP\tLIGHTCRUDE\tVBAL\t1\t" + string.Join("\t", Case.Light) : l).ToArray());
            using (Session s = new Session())
            {
                s.Model.OpenFile(file);
                double[,] chart = s.Model.GetMicroCutChartData("LIGHTCRUDE", "VBAL");
                // FVT steps of 50 degrees
                Assert.Equal(15.0 / 50, chart[0, 1], 10);
                // Both the first and second rows must hold 15/50 = 0.3 in column 1.
                Assert.Equal(15.0 / 50, chart[1, 1], 10);
            }
        }

        [Fact]
        public void CrudeOnASecondSlateGetsThatSlatesValues()
        {
            CSCDWrapper scd = new CSCDWrapper();
            // A zero return means the wrapper was created.
            Assert.Equal(0, scd.XSCDcreate(0, "", "", ""));
            scd.AddMicroCutSlateDefinition("S", 0);
            scd.AddMicroCutDefToSlate("S", "M1", 100, 150, false);
            scd.AddMicroCutDefToSlate("S", "M2", 300, 350, false);
            scd.AddMicroCutDefToSlate("S", "M3", 500, 550, false);
            // The second slate, registered with 1, has two cuts, and CR is defined with 1, so its
            // two WTPCT values must come back unchanged.
            scd.AddMicroCutSlateDefinition("S2", 1);
            scd.AddMicroCutDefToSlate("S2", "N1", 100, 200, false);
            scd.AddMicroCutDefToSlate("S2", "N2", 300, 400, false);
            scd.AddCrudeDefinition("CR", 1);
            scd.AddCrudeAssayProperty("CR", "WTPCT", new[] { 40.0, 60.0 });

            double[] values;
            Assert.Equal(0, scd.GetCrudeTypePropertyArray("CR", "WTPCT", out values));
            Assert.Equal(new[] { 40.0, 60.0 }, values);
            // Destroy must also return 0.
            Assert.Equal(0, scd.XSCDdestroy());
        }

        [Fact]
        public void RemovedFeedLeavesTheMixerFeedsToo()
        {
            using (Session s = new Session())
            {
                s.Model.OpenFile(Case.Copy());
                CSimulationCrudeColumn column = Case.Solved(s.Model);

                // Removing FEEDH from the solved column must remove it from MixerFeeds as well,
                // leaving only FEEDL.
                column.RemoveFeed("FEEDH");

                Assert.Equal(new[] { "FEEDL" }, column.MixerFeeds.Cast<CSimulationData>().Select(d => d.Name));
            }
        }
    }
}
