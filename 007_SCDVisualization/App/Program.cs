using System;
using System.Windows.Forms;
using SCDVisualization.SCDModel;

namespace SCDVisualization
{
    /// <summary>
    /// Start of the SCD Visualization program: the model, the main form as its view and
    /// the control between them; an SCD case given on the command line is opened.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            CSCDModel scdModel = new CSCDModel();
            MainForm mainForm = new MainForm();
            CSCDControl scdControl = new CSCDControl(scdModel, mainForm);
            mainForm.SetControl(scdControl);

            if (args.Length > 0)
            {
                scdControl.OpenFile(args[0]);
            }
            Application.Run(mainForm);
        }
    }
}
