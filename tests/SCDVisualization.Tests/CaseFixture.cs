using System;
using System.Collections;
using System.IO;
using SCDVisualization.SCDAccess;
using SCDVisualization.SCDModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SCDVisualization.Tests
{
    /// <summary>
    /// The case Data/CDU1.scd copied to a directory of its own: crudes LIGHTCRUDE and HEAVYCRUDE on a
    /// 10 micro-cut TBP slate (mid BP 50..500), feeds FEEDL (60) and FEEDH (40) mixed in MIX1, and column
    /// CDU1 with NAPHTHA (ECP 175), DIESEL (375) and RESID (600).
    /// </summary>
    public static class Case
    {
        /// <summary>
        /// Test classes run one at a time because of the assembly-level CollectionBehavior setting
        /// above.
        /// </summary>
        public const string Column = "CDU1";

        // volume percent of each micro-cut in the crudes (as in the case file)
        public static readonly double[] Light = { 15, 15, 14, 12, 10, 9, 8, 7, 6, 4 };
        /// <summary>
        /// Light and Heavy each add up to 100, so Yield over every micro-cut gives exactly 1.
        /// </summary>
        public static readonly double[] Heavy = { 3, 5, 7, 9, 10, 11, 12, 13, 14, 16 };
        public static readonly double[] MidBP = { 50, 100, 150, 200, 250, 300, 350, 400, 450, 500 };

        /// <summary>Expected yield of the micro-cuts with mid BP in (lo, hi].</summary>
        public static double Yield(double lo, double hi, double light = 60, double heavy = 40)
        {
            double flow = 0;
            for (int i = 0; i < MidBP.Length; i++)
            {
                // The range is open below and closed above, so a micro-cut whose mid BP equals an
                // ECP goes to the lighter product. Example: Yield(MinValue, 175) takes the cuts at
                // 50, 100 and 150, giving (60*0.44 + 40*0.15) / 100 = 0.324.
                if (MidBP[i] > lo && MidBP[i] <= hi)
                {
                    flow += light * Light[i] / 100 + heavy * Heavy[i] / 100;
                }
            }
            // A fraction of the total feed. With both flows zero this is 0/0, which gives NaN.
            return flow / (light + heavy);
        }

        /// <summary>A fresh copy of the case; returns its path the way the model takes it (with '\').</summary>
        public static string Copy()
        {
            // Each call gets its own directory, so files saved beside the case (saved.scd,
            // CDU1.xlp, CDU1_MicroCut.csv) never meet those of another test.
            string dir = Path.Combine(Path.GetTempPath(), "scdtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "CDU1.scd");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "CDU1.scd"), file);
            // Tests turn '\' back into '/' before they read or write the file themselves.
            return WinPath(file);
        }

        public static string WinPath(string path)
        {
            return path.Replace('/', '\\');
        }

        public static string Beside(string scdFile, string name)
        {
            // Splits at the last '\'. With none, LastIndexOf gives -1 and only the name is
            // returned.
            return scdFile.Substring(0, scdFile.LastIndexOf('\\') + 1) + name;
        }

        public static CSimulationCrudeColumn Solved(CSCDModel model)
        {
            // UpdateGrid returns 0 on success. The case has one column, so the solved column is
            // component 0.
            Assert.Equal(0, model.UpdateGrid(new ArrayList { Column }));
            return ((CSimulationComponent)model.ScdSimulationComponents[0]).CrudeColumn;
        }

        public static CSimulationProductCut Cut(CSimulationCrudeColumn column, string name)
        {
            return column.GetProductCut(name);
        }

        public static T Find<T>(ArrayList items, string name) where T : CSCDBase
        {
            foreach (CSCDBase item in items)
            {
                if (item.Name == name)
                {
                    // The first item with that name wins. An item of another type makes the cast
                    // throw, and a name that nothing matches gives null.
                    return (T)item;
                }
            }
            return null;
        }
    }

    /// <summary>The model with the main form as its view, as Program.Main joins them.</summary>
    public sealed class Session : IDisposable
    {
        public readonly TestModel Model = new TestModel();
        public readonly MainForm Form = new MainForm();
        public readonly CSCDControl Control;

        public Session()
        {
            // The control needs both model and form, so the form can only take it after it is
            // built.
            Control = new CSCDControl(Model, Form);
            Form.SetControl(Control);
        }

        public void Dispose()
        {
            Form.Dispose();
        }
    }

    /// <summary>CSCDModel with its SCD access object in reach (for the simulation process).</summary>
    public class TestModel : CSCDModel
    {
        /// <summary>
        /// Exposes the protected access object, so a CSCDSimulationProcess can be built on the same
        /// loaded model.
        /// </summary>
        public CSCDWrapper ScdAccess
        {
            get { return _scdAccess; }
        }
    }
}
