using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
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
                string missing = Case.Beside(Case.Copy(), "none.scd");
                Assert.NotEqual(0, s.Model.OpenFile(missing));
                Assert.False(s.Model.IsFileOpen);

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
                s.Model.SetSCDObjectConfigState(heavy, "Feeds (2)\\FEEDH", CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED);

                CSimulationCrudeColumn column = Case.Solved(s.Model);
                Assert.Equal(Case.Yield(double.MinValue, 175, 60, 0), Case.Cut(column, "NAPHTHA").YieldValue, 10);
            }
        }

        [Fact]
        public void ProductExcludedInTheTreeGivesItsMicroCutsToTheNextHeavierProduct()
        {
            using (Session s = new Session())
            {
                s.Control.OpenFile(Case.Copy());
                TreeNode diesel = s.Form.ConfigTree.Nodes[6].Nodes[0].Nodes[1].Nodes[1];
                Assert.Equal("DIESEL", diesel.Text);

                s.Control.SetConfigState(CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED, ref diesel);
                Assert.Equal(1, diesel.ImageIndex);                   // shown as excluded

                CSimulationCrudeColumn column = Case.Solved(s.Model);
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
                Assert.Equal(Case.Yield(double.MinValue, 375), Case.Cut(column, "DIESEL").YieldValue, 10);
                Assert.Equal(Case.Yield(375, 425), Case.Cut(column, "NAPHTHA").YieldValue, 10);
            }
        }
    }
}
