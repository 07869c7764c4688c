/*
 * Writes one semicolon-separated row per molecule of the molecular model to a text file, and only
 * when the MicroCutFile environment variable is set to something other than 0 or false. The
 * per-molecule constants come from MolModelSignal, and the fractions and their data quality come
 * from the molecular assay. Boiling points and densities come from the assay's adjusted arrays
 * when fine-tuning is on.
 */
using System.IO;
using System.Text;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Dumps the molecular composition of the assay (one line per molecule) to MCComposition_[assay]_[time].txt
        /// when the environment variable MicroCutFile is set (not 0 or false), like the other MC dumps.
        /// </summary>
        public void DumpMCComposition(MolModelAssay molAssay, IAfamAssay assay, string logDateTime)
        {
            string logenv = System.Environment.GetEnvironmentVariable("MicroCutFile");
            // Null is tested first, so ToUpperInvariant never runs on an unset variable. "false",
            // "False" and "FALSE" all turn the dump off, while "1" or any other text turns it on.
            if ((logenv == null) || (logenv == "0") || (logenv.ToUpperInvariant() == "FALSE"))
                return;

            try
            {
                string[] comp = MolModelSignal.Comp();
                int[] numCarbon = MolModelSignal.NumCarbon();
                int[] dbe = MolModelSignal.MoleculeDBE();
                double[] mw = MolModelSignal.MW();
                // The adjusted array is used only when it exists and MCFineTune is set; otherwise
                // the model's own values are written.
                double[] tbk = (assay.MolChar.AdjTb != null && assay.MCFineTune) ? assay.MolChar.AdjTb : MolModelSignal.Tbk();
                double[] stdDen = (assay.MolChar.AdjStdLiqDens != null && assay.MCFineTune) ? assay.MolChar.AdjStdLiqDens : MolModelSignal.StdDen();
                double[] massf = molAssay.MassFrac();
                double[] volf = molAssay.VolFrac();
                double[] molf = molAssay.MolFrac();
                DataQuality[] quality = molAssay.MassFracDataQuality();

                // The true argument appends, so a second dump with the same assay name and time
                // stamp adds another header and its rows to the same file.
                TextWriter tw = new StreamWriter("MCComposition_" + molAssay.name + "_" + logDateTime + ".txt", true);
                tw.WriteLine("Index;Comp. ID;CN;DBE;TbK;Density;MW;MassFrac;VolFrac;MolFrac;DataQuality");
                // The row count comes from massf, and every other array is read at the same index
                // k. Any exception inside the try block ends the dump without a message.
                for (int k = 0; k < massf.Length; k++)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(k.ToString() + ";");
                    sb.Append(comp[k] + ";");
                    sb.Append(numCarbon[k].ToString() + ";");
                    sb.Append(dbe[k].ToString() + ";");
                    sb.Append(tbk[k].ToString() + ";");
                    sb.Append(stdDen[k].ToString() + ";");
                    sb.Append(mw[k].ToString() + ";");
                    sb.Append(massf[k].ToString() + ";");
                    sb.Append(volf[k].ToString() + ";");
                    sb.Append(molf[k].ToString() + ";");
                    // A null quality array leaves the last column empty on every row.
                    sb.Append(quality == null ? "" : quality[k].ToString());
                    tw.WriteLine(sb.ToString());
                }
                tw.Close();
            }
            catch
            {
            }
        }
    }
}
