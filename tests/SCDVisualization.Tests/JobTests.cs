/*
 * Tests that drive SCDVisualization on fresh copies of the CDU1 case through a Session, which
 * joins the model, control and main form as the program does. The tests open, edit, save and
 * reopen the configuration, solve the crude column, and check yields, chart data and the raw
 * wrapper. Each test copies the case into its own directory, so any file it writes stays local to
 * that test. Case.Solved runs UpdateGrid before any simulation value is read. Expected yields come
 * from Case.Yield, which weights each crude's micro-cut volume percent by the feed flows.
 */
using System;
using System.Collections;
using System.IO;
using SCDVisualization.SCDAccess;
using SCDVisualization.SCDModel;
using Xunit;

namespace SCDVisualization.Tests
{
    /// <summary>One test a job.</summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsTheCaseInTheMainWindow()
        {
            // Opening through the control, not the model, is what updates the form's status text
            // and configuration tree.
            using (Session s = new Session())
            {
                s.Control.OpenFile(Case.Copy());

                Assert.True(s.Model.IsFileOpen);
                Assert.StartsWith("Opened", s.Form.StatusText);
                // The tree has ten top-level nodes, and the crude columns sit at index 6 with
                // their count in the label.
                Assert.Equal(10, s.Form.ConfigTree.Nodes.Count);
                Assert.Equal("Crude Columns (1)", s.Form.ConfigTree.Nodes[6].Text);
                Assert.Equal("CDU1", s.Form.ConfigTree.Nodes[6].Nodes[0].Text);
            }
        }

        [Fact]
        public void OpenFileLoadsTheConfiguration()
        {
            using (Session s = new Session())
            {
                // Model.OpenFile returns 0 on success; this test does not go through the control,
                // so it checks only the loaded component.
                Assert.Equal(0, s.Model.OpenFile(Case.Copy()));

                CSCDComponent c = s.Model.ScdComponent;
                Assert.Equal("VOLUME", c.FlowBasis);
                Assert.Equal(4, c.Properties.Count);
                // The first slate holds the ten micro-cuts whose mid BPs are listed in Case.MidBP.
                Assert.Equal(10, ((CMCSlate)c.MicroCutSlates[0]).MicroCuts.Count);
                Assert.Equal(2, c.Assays.Count);
                Assert.Equal(60.0, Case.Find<CChargeFeed>(c.Feeds, "FEEDL").EstFeedFlow);
                CCrudeColumn column = (CCrudeColumn)c.CrudeColumns[0];
                Assert.Equal(3, column.NumProdDraw);
                CCrudeFeed feed = (CCrudeFeed)column.CrudeFeeds[0];
                Assert.Equal("MIX1", feed.Name);
                Assert.Equal(2, feed.MixerFeeds.Count);
                Assert.Equal(175.0, Case.Find<CProductCut>(column.ProductCuts, "NAPHTHA").EcpValue);
            }
        }

        [Fact]
        public void EditTheConfiguration()
        {
            using (Session s = new Session())
            {
                s.Model.OpenFile(Case.Copy());
                CSCDComponent c = s.Model.ScdComponent;

                CChargeFeed added = new CChargeFeed { Name = "FEEDX", CrudeType = "HEAVYCRUDE", EstFeedFlow = 5, FlowUpBnd = 100 };
                // Add returns 0, and Assert.Same shows that the feed list holds the very object
                // passed in.
                Assert.Equal(0, s.Model.Add(added, null));
                Assert.Same(added, Case.Find<CChargeFeed>(c.Feeds, "FEEDX"));

                CProductCut naphtha = Case.Find<CProductCut>(((CCrudeColumn)c.CrudeColumns[0]).ProductCuts, "NAPHTHA");
                naphtha.EcpValue = 200;
                Assert.Equal(0, s.Model.Edit(naphtha, null));

                CChargeFeed heavy = Case.Find<CChargeFeed>(c.Feeds, "FEEDH");
                // The path names three feeds because FEEDX was just added; exclusion is read back
                // from the object's ConfigState.
                Assert.Equal(0, s.Model.SetSCDObjectConfigState(heavy, "Feeds (3)\\FEEDH", CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED));
                Assert.Equal(CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED, heavy.ConfigState);

                string[] rules = s.Model.GetBlendRules();
                // GetBlendRules yields 105 entries; only the names at indices 2 and 55 are pinned
                // here.
                Assert.Equal(105, rules.Length);
                Assert.Equal("Volume", rules[2]);
                Assert.Equal("T50", rules[55]);
                Assert.Equal(new[] { "Unknown Type", "Crude Mixer", "Column Cut", "Crude Feed", "Crude Splitter" }, s.Model.GetCrudeTypes());
            }
        }

        [Fact]
        public void SavedCaseReopensWithTheSameConfiguration()
        {
            string file = Case.Copy();
            // Beside places these files in the copy's directory, cutting the path at its last
            // backslash.
            string saved = Case.Beside(file, "saved.scd");
            string pruned = Case.Beside(file, "pruned.scd");
            string xlp = Case.Beside(file, "CDU1.xlp");
            using (Session s = new Session())
            {
                s.Model.OpenFile(file);
                CSCDComponent c = s.Model.ScdComponent;
                s.Model.Add(new CChargeFeed { Name = "FEEDX", CrudeType = "LIGHTCRUDE", EstFeedFlow = 7 }, null);
                // FEEDX is excluded here so that the pruned save, checked after reopening, leaves
                // it out.
                s.Model.SetSCDObjectConfigState(Case.Find<CChargeFeed>(c.Feeds, "FEEDX"), "Feeds (3)\\FEEDX", CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED);
                // The column is solved before saving, so the XLP and micro-cut exports have
                // results to write.
                Case.Solved(s.Model);

                Assert.Equal(0, s.Model.SaveAsFile(saved));
                // After Save As, ScdFile holds only the new file's name.
                Assert.Equal("saved.scd", s.Model.ScdFile);
                // edited after Save As, then Save: into the new file, the opened one stays as it was
                CProductCut diesel = Case.Find<CProductCut>(((CCrudeColumn)c.CrudeColumns[0]).ProductCuts, "DIESEL");
                diesel.EcpValue = 320;
                s.Model.Edit(diesel, null);
                Assert.Equal(0, s.Model.SaveFile());
                // The pruned file is reopened below with FEEDX gone and two feeds left, so
                // excluded objects are not written to it.
                Assert.Equal(0, s.Model.SavePrunedFile(pruned));
                Assert.Equal(0, s.Model.SaveXLP(xlp));
                // The micro-cut export is CDU1_MicroCut.csv beside the case: a header of the
                // charge and the three products, plus one line per micro-cut (11 lines in all).
                Assert.Equal(0, s.Model.SaveMicrocutFile(new[] { Case.Column }));
                Assert.Equal(0, s.Model.Close());
                Assert.False(s.Model.IsFileOpen);
            }
            using (Session s = new Session())
            {
                Assert.Equal(0, s.Model.OpenFile(saved));
                CSCDComponent c = s.Model.ScdComponent;
                CChargeFeed feedX = Case.Find<CChargeFeed>(c.Feeds, "FEEDX");
                Assert.Equal(7.0, feedX.EstFeedFlow);
                Assert.Equal(CSCDComponentConfigState.COMP_CONFIGSTATE_EXCLUDED, feedX.ConfigState);
                Assert.Equal(320.0, Case.Find<CProductCut>(((CCrudeColumn)c.CrudeColumns[0]).ProductCuts, "DIESEL").EcpValue);
            }
            using (Session s = new Session())
            {
                Assert.Equal(0, s.Model.OpenFile(pruned));
                Assert.Null(Case.Find<CChargeFeed>(s.Model.ScdComponent.Feeds, "FEEDX"));
                Assert.Equal(2, s.Model.ScdComponent.Feeds.Count);
            }
            // Every save went to another file, so the copied case still lacks FEEDX; the
            // backslashes are turned back into '/' to read through the host file system.
            Assert.DoesNotContain("FEEDX", File.ReadAllText(file.Replace('\\', '/')));
            Assert.Contains("YIELD\tNAPHTHA\t", File.ReadAllText(xlp.Replace('\\', '/')));
            string[] microCuts = File.ReadAllLines(Case.Beside(file, "CDU1_MicroCut.csv").Replace('\\', '/'));
            Assert.Equal("MicroCut,CHARGE,NAPHTHA,DIESEL,RESID", microCuts[0]);
            Assert.Equal(11, microCuts.Length);
        }

        [Fact]
        public void ProductYieldsAddUpToTheFeedAndFollowTheCutPoints()
        {
            using (Session s = new Session())
            {
                s.Model.OpenFile(Case.Copy());
                CSimulationCrudeColumn column = Case.Solved(s.Model);

                double naphtha = Case.Cut(column, "NAPHTHA").YieldValue;
                double diesel = Case.Cut(column, "DIESEL").YieldValue;
                double resid = Case.Cut(column, "RESID").YieldValue;
                Assert.Equal(1.0, naphtha + diesel + resid, 10);
                // Worked example: mid BPs 50, 100 and 150 give 60*0.44 + 40*0.15 = 32.4 of a feed
                // of 100, so NAPHTHA is 0.324.
                Assert.Equal(Case.Yield(double.MinValue, 175), naphtha, 10);
                // RESID takes mid BPs 400 to 500: 60*0.17 + 40*0.43 = 27.4, so its yield is 0.274.
                Assert.Equal(Case.Yield(375, double.MaxValue), resid, 10);
                Assert.Equal(3, s.Form.SimulationGrid.Rows.Count);

                // a higher cut point moves yield to the lighter product
                Assert.Equal(0, s.Model.UpdateProductECPValue("NAPHTHA", 225));
                // The micro-cut at 200 moves into NAPHTHA: 32.4 + 60*0.12 + 40*0.09 = 43.2, giving
                // 0.432, while RESID is unchanged.
                Assert.Equal(Case.Yield(double.MinValue, 225), Case.Cut(column, "NAPHTHA").YieldValue, 10);
                Assert.True(Case.Cut(column, "DIESEL").YieldValue < diesel);
                Assert.Equal(resid, Case.Cut(column, "RESID").YieldValue, 10);

                // more light crude in the feed: more naphtha
                s.Model.UpdateFeedValue(Case.Column, "FEEDL", 90);
                // With FEEDL at 90: (90*0.56 + 40*0.24) / 130 = 60 / 130, about 0.4615.
                Assert.Equal(Case.Yield(double.MinValue, 225, 90, 40), Case.Cut(column, "NAPHTHA").YieldValue, 10);

                // properties blended from the micro-cuts by yield
                s.Model.ProcessProperty(new ArrayList { "SUL", "T50" }, new ArrayList { Case.Column });
                double sulNaphtha = Case.Cut(column, "NAPHTHA").GetPropertyValue("SUL");
                double sulResid = Case.Cut(column, "RESID").GetPropertyValue("SUL");
                Assert.True(sulResid > sulNaphtha);
                double t50 = Case.Cut(column, "DIESEL").GetPropertyValue("T50");
                // Diesel's T50 must lie between its cut points, which are now 225 and 375.
                Assert.InRange(t50, 225, 375);

                // ResetValues brings back the case's ECP and yields; EOSolve then solves again to
                // the same naphtha yield.
                s.Model.ResetValues(Case.Column);
                Assert.Equal(naphtha, Case.Cut(column, "NAPHTHA").YieldValue, 10);
                Assert.Equal(175.0, Case.Cut(column, "NAPHTHA").EcpValue);
                Assert.Equal(0, s.Model.EOSolve(Case.Column));
                Assert.Equal(naphtha, Case.Cut(column, "NAPHTHA").YieldValue, 10);
            }
        }

        [Fact]
        public void ChartDataFollowTheSolvedStreams()
        {
            using (Session s = new Session())
            {
                s.Model.OpenFile(Case.Copy());
                CSimulationCrudeColumn column = Case.Solved(s.Model);

                double[,] naphtha = s.Model.GetProductCutChartData(column, Case.Cut(column, "NAPHTHA"));
                Assert.Equal(9, naphtha.GetLength(0));
                Assert.Equal(100.0, naphtha[0, 0]);                              // between FVT 75 and 125
                Assert.Equal((60 * 0.15 + 40 * 0.05) / 50, naphtha[0, 1], 10);    // MC2 flow over 50 degrees
                Assert.Equal(0.0, naphtha[4, 1]);                                // MC6 is in DIESEL

                double[,] charge = s.Model.GetChargeStreamChartData(column);
                // Row 8 is MC10, the last micro-cut: (60*0.04 + 40*0.16) / 50 = 0.176.
                Assert.Equal((60 * 0.04 + 40 * 0.16) / 50, charge[8, 1], 10);

                double[,] assay = s.Model.GetMicroCutChartData("LIGHTCRUDE", "SUL");
                // Assay chart data has one row per micro-cut: mid BP, then the property value.
                Assert.Equal(10, assay.GetLength(0));
                Assert.Equal(500.0, assay[9, 0]);
                Assert.Equal(1.2, assay[9, 1]);

                double[] temps = new double[100];
                // GetTemperatureData fills all 100 points of DIESEL's temperature profile; the
                // test expects it to start between the naphtha cut points and end at DIESEL's ECP
                // 375, without decreasing.
                Assert.Equal(0, new CSCDSimulationProcess(s.Model.ScdAccess).GetTemperatureData("DIESEL", ref temps));
                Assert.InRange(temps[0], 175, 225);
                Assert.Equal(375.0, temps[99], 6);
                for (int i = 1; i < 100; i++)
                {
                    Assert.True(temps[i] >= temps[i - 1]);
                }
            }
        }

        [Fact]
        public void SimulationSyncedToTheModelIsSaved()
        {
            string file = Case.Copy();
            using (Session s = new Session())
            {
                s.Model.OpenFile(file);
                Case.Solved(s.Model);
                // The matrix is generated from the solved case before the simulation values are
                // changed.
                Assert.Equal(0, s.Model.GenerateMatrix());
                s.Model.UpdateProductECPValue("NAPHTHA", 240);
                s.Model.UpdateFeedValue(Case.Column, "FEEDH", 55);

                // SyncSimulationToModel writes the new ECP and feed flow back into the
                // configuration objects, so SaveFile stores them.
                Assert.Equal(0, s.Model.SyncSimulationToModel());
                Assert.Equal(0, s.Model.SaveFile());
            }
            using (Session s = new Session())
            {
                s.Model.OpenFile(file);
                CSCDComponent c = s.Model.ScdComponent;
                Assert.Equal(240.0, Case.Find<CProductCut>(((CCrudeColumn)c.CrudeColumns[0]).ProductCuts, "NAPHTHA").EcpValue);
                Assert.Equal(55.0, Case.Find<CChargeFeed>(c.Feeds, "FEEDH").EstFeedFlow);
                CSimulationCrudeColumn column = Case.Solved(s.Model);
                // Worked example: (60*0.56 + 55*0.24) / 115 = 46.8 / 115, about 0.407.
                Assert.Equal(Case.Yield(double.MinValue, 240, 60, 55), Case.Cut(column, "NAPHTHA").YieldValue, 10);
            }
        }

        [Fact]
        public void WrapperBuildsAndSolvesAModel()
        {
            // The model is built directly on the wrapper with no case file: one weight-basis crude
            // over a pure C3 cut and two micro-cuts, which feeds one column.
            CSCDWrapper scd = new CSCDWrapper();
            Assert.Equal(0, scd.XSCDcreate(0, "", "", ""));
            scd.SetCrudeMdlPreference("FLOWBASIS", "WEIGHT");
            scd.AddPropertyTypeDefinition2("WTPCT", (int)eSCDPropertyType.VALUE, 0, 100);
            scd.AddMicroCutSlateDefinition("S", (int)eSCDSCDMicroCutSlateType.TBP_MICROCUT_SLATE);
            scd.AddMicroCutDefToSlate("S", "C3", -42, -42, true);
            scd.AddMicroCutDefToSlate("S", "M1", 100, 150, false);
            scd.AddMicroCutDefToSlate("S", "M2", 300, 350, false);
            scd.AddCrudeDefinition("CR", 0);
            // Weight percents follow the slate order: C3 10, M1 30, M2 60.
            scd.AddCrudeAssayProperty("CR", "WTPCT", new[] { 10.0, 30.0, 60.0 });
            scd.AddCrudeFeedDefinition("F", "CR");
            scd.SetCrudeFeedRateEstimate("F", 200, 0, 1000);
            scd.AddColumnDefinition("T", "T", 1);
            scd.AddColumnBottomFeedSource("T", "F", 2);
            scd.AddColumnPureCompCut("T", "C3", "C3");
            scd.AddColumnProductCut("T", "P1", "P1ECP");
            scd.AddColumnProductCut("T", "P2", "P2ECP");
            // P1's ECP of 200 lies between M1 (100 to 150) and M2 (300 to 350), so the whole of M1
            // goes to P1.
            scd.SetPropertyCutSeparationFactors("P1", 200, 0, 10, 20);
            scd.SetPropertyCutSeparationFactors("P2", 500, 0, 10, 20);
            Assert.Equal(0, scd.ProcessConfiguration());
            Assert.Equal(0, scd.ReInitializeModelVariables());

            string[] mcNames;
            double[] midBP, fvt;
            bool[] pure;
            Assert.Equal(0, scd.GetMicroCutInfoInSlate("S", out mcNames, out midBP, out fvt, out pure));
            Assert.Equal(new[] { true, false, false }, pure);

            double[] comp = new double[3];
            double[] flowC3 = new double[1], flowP1 = new double[1], flowP2 = new double[1];
            Assert.Equal(0, scd.GetCrudeColProdCutComp("C3", comp, flowC3, 3));
            Assert.Equal(0, scd.GetCrudeColProdCutComp("P1", comp, flowP1, 3));
            // comp is reused across calls, so this check reads P1's composition, which is all M1.
            Assert.Equal(new[] { 0.0, 1.0, 0.0 }, comp);
            Assert.Equal(0, scd.GetCrudeColProdCutComp("P2", comp, flowP2, 3));
            // From the 200 feed: C3 gets 10 % (20), P1 gets M1's 30 % (60), and P2 takes the rest.
            Assert.Equal(20.0, flowC3[0], 10);
            Assert.Equal(60.0, flowP1[0], 10);
            Assert.Equal(200.0, flowC3[0] + flowP1[0] + flowP2[0], 10);

            string[] names;
            Assert.Equal(0, scd.GetCrudeColProductNames("T", out names));
            // Only the product cuts are listed; the pure-component C3 cut is not among them.
            Assert.Equal(new[] { "P1", "P2" }, names);
            Assert.Equal(0, scd.XSCDdestroy());
        }
    }
}
