/*
 * Writes diagnostic composition summaries of a molecular-model assay to text files, and reports
 * per-molecule properties taken from the MolModelSignal tables. Both dump methods first read the
 * MicroCutFile environment variable and return at once when it is unset, "0" or "false". Otherwise
 * its letters choose the output: "D" for the two PNA summaries and "P" for the
 * PIONA-by-carbon-number table. Each dump walks the component index shared by the MolModelSignal
 * arrays and the assay fraction arrays, sorts components by name prefix and builds weighted sums.
 * The results are appended as colon-separated lines to files in the working directory, and any
 * exception inside a dump is swallowed. GetMCPropertyForMolecule looks up a single component and
 * derives boiling point, element weight percents and viscosities from the same tables.
 */
using BelneLia.TorroRex.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Appends two summaries to fixed file names, GCCompositionPNA.txt and
        /// AdvCompositionPNA.txt, so repeated calls keep adding lines to the same two files. The
        /// first summary covers components whose mass-fraction quality is ModelGenerated and the
        /// second covers those flagged BulkProperty1.
        /// </summary>
        public void DumpGCComposition(MolModelAssay molAssay, IAfamAssay assay, string logDateTime)
        {
            // This function dumps the model composition on the following conditions:
            // 1. There must be a global environment for MicroCutFile (file path not important)
            // 2. "D": to File

            String debugenv = System.Environment.GetEnvironmentVariable("MicroCutFile");
            // Only these three values turn the dump off, and the "FALSE" test ignores case. Any
            // other value passes, and the letter checks below decide what gets written. Contains
            // is case-sensitive, so a lowercase "d" does not enable the PNA files.
            if ((debugenv == null) || (debugenv == "0") || (debugenv.ToUpperInvariant().CompareTo("FALSE") == 0)) { return; }

            // All the work below sits in one try block. A missing table, a null property or an
            // index past the end of a shorter parallel array therefore ends the dump quietly
            // instead of reaching the caller.
            try
            {
                string fn = molAssay.name;
                List<IAfamAssayMCMolDist> MCMolDist = assay.MolChar.ListMolDistribution;
                // Comp, MW, the boiling points and the integer count arrays are parallel tables
                // indexed by component. The loops below index the assay fraction arrays with the
                // same number, so both must share one component order.
                string[] Comp = MolModelSignal.Comp();
                double[] MW = MolModelSignal.MW();
                double[] Tb;

                // The fine-tuned boiling points are used only when MCFineTune is set and AdjTb
                // exists; otherwise the generic Tbk values apply. The Celsius conversions below
                // subtract 273.15 from whichever array is chosen, so both are treated as kelvin.
                if (((assay.MolChar.AdjTb != null) && (assay.MCFineTune)))
                    Tb = assay.MolChar.AdjTb;
                else
                    Tb = MolModelSignal.Tbk();

                double[] Rho;
                // Density follows the same rule as the boiling point: the adjusted array is used
                // only when fine-tuning is on and the array is present.
                if (((assay.MolChar.AdjStdLiqDens != null) && (assay.MCFineTune)))
                    Rho = assay.MolChar.AdjStdLiqDens;
                else
                    Rho = MolModelSignal.StdDen();

                List<string> SignalName;
                // The stored signal list is used under the same condition; otherwise SignalName
                // stays null.
                if (((assay.MolChar.StoredSignalList != null) && (assay.MCFineTune)))
                    SignalName = assay.MolChar.StoredSignalList;
                else
                    SignalName = null;

                double[] CarbonWeight = MolModelSignal.CarbWT();
                double[] HydrogenWeight = MolModelSignal.HydrWT();
                string[] CompExcluded = MolModelGenExclusionList1.compIDExcludedFromMolModelGen;
                int[] iNC = MolModelSignal.NumCarbon();
                int[] iDBE = MolModelSignal.MoleculeDBE();
                int[] iNN = MolModelSignal.NitrogenCount();
                int[] iNH = MolModelSignal.HydrogenCount();
                double[] NW = MolModelSignal.NitrWT();

                double[] molAssayMassFrac;
                double[] molAssayVolFrac;
                double[] molAssayMolFrac;
                // Mass fractions supply every weight in the sums below, and indexF into these
                // arrays must refer to the same component as in Comp and Tb.
                molAssayMassFrac = molAssay.MassFrac();
                molAssayVolFrac = molAssay.VolFrac();
                molAssayMolFrac = molAssay.MolFrac();

                double[] molMW = MolModelSignal.Tbk(); 
                DataQuality[] molAssayMassFracDataQuality;
                // The quality flag of each component decides which of the two summaries it enters.
                // A component whose flag is neither ModelGenerated nor BulkProperty1 is counted in
                // neither.
                molAssayMassFracDataQuality = molAssay.MassFracDataQuality();

                // temp serves only as the out target of the TryGetValue calls further down.
                Double temp = 0;
                string retMsg = "";

                // First summary: mass-weighted statistics over model-generated components. Passing
                // true to StreamWriter appends to the file instead of overwriting it.
                if (debugenv.Contains("D"))
                {
                    // PIONA with Model Division
                    TextWriter tw3 = new StreamWriter("GCCompositionPNA.txt", true);
                    // For each family the code keeps a mass sum, mass-weighted sums of boiling
                    // point in Celsius, carbon number and double-bond equivalent, and a running
                    // minimum and maximum boiling point. Dividing a weighted sum by the mass sum
                    // gives the average. For example, fractions 0.2 at 100 C and 0.3 at 200 C give
                    // (20 + 60) / 0.5 = 160 C.
                    double sumParaff = 0.0;
                    double sumParaffT = 0.0;
                    double sumNaphthene = 0.0;
                    double sumNapthreneT = 0.0;
                    double sumSat = 0.0;
                    double sumSatT = 0.0;
                    double sumArom = 0.0;
                    double sumAromT = 0.0;
                    double sumHC = 0.0;
                    double sumHCT = 0.0;
                    double sumParaffCN = 0.0;
                    double sumNaphCN = 0.0;
                    double sumSatCN = 0.0;
                    double sumAromCN = 0.0;
                    double sumHCCN = 0.0;
                    double sumParaffDB = 0.0;
                    double sumNaphDB = 0.0;
                    double sumSatDB = 0.0;
                    double sumAromDB = 0.0;
                    double sumHCDB = 0.0;
                    // Minimums start at 99999 and maximums at zero, so the first real boiling
                    // point replaces both. A family with no members keeps these starting values,
                    // and its range then prints as -99999.
                    double sumParaffVT_Min = 99999;
                    double sumNaphVT_Min = 99999;
                    double sumSatVT_Min = 99999;
                    double sumAromVT_Min = 99999;
                    double sumHCVT_Min = 99999;
                    double sumParaffVT_Max = 0.0;
                    double sumNaphVT_Max = 0.0;
                    double sumSatVT_Max = 0.0;
                    double sumAromVT_Max = 0.0;
                    double sumHCVT_Max = 0.0;

                    retMsg = "";
                    for(int indexF = 0; indexF < molAssayMassFrac.Count(); indexF++)
                    {
                        // Only model-generated components count here; every other component is
                        // skipped in this summary.
                        if (molAssayMassFracDataQuality[indexF] == DataQuality.ModelGenerated)
                        {
                            // Hydrocarbon Computation
                            if (Comp[indexF].StartsWith("P-") || Comp[indexF].StartsWith("I-") 
                                || Comp[indexF].StartsWith("N5-") || Comp[indexF].StartsWith("N6-") 
                                || Comp[indexF].StartsWith("A-") || Comp[indexF].StartsWith("H-") 
                                || Comp[indexF].StartsWith("AS-") || Comp[indexF].StartsWith("O-") 
                                || Comp[indexF].StartsWith("AC-") || Comp[indexF].StartsWith("AT-") 
                                || Comp[indexF].StartsWith("AQ-"))
                            {
                                // Every listed hydrocarbon prefix, O- included, adds to the HC
                                // (ALL) totals. O- components match none of the family branches
                                // below, so the HC totals can be larger than saturates plus
                                // aromatics.
                                sumHC += molAssayMassFrac[indexF];
                                sumHCT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                sumHCCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                sumHCDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                sumHCVT_Min = Math.Min(Tb[indexF] - 273.15, sumHCVT_Min);
                                sumHCVT_Max = Math.Max(Tb[indexF] - 273.15, sumHCVT_Max);

                                // P- and I- components are added both to saturates and to
                                // paraffins. The naphthene branch also feeds saturates, so
                                // saturates end up as paraffins plus naphthenes.
                                if (Comp[indexF].StartsWith("P-") || Comp[indexF].StartsWith("I-"))
                                {
                                    sumSat += molAssayMassFrac[indexF];
                                    sumSatT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                    sumSatCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                    sumSatDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                    sumSatVT_Min = Math.Min(Tb[indexF] - 273.15, sumSatVT_Min);
                                    sumSatVT_Max = Math.Max(Tb[indexF] - 273.15, sumSatVT_Max);

                                    sumParaff += molAssayMassFrac[indexF];
                                    sumParaffT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                    sumParaffCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                    sumParaffDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                    sumParaffVT_Min = Math.Min(Tb[indexF] - 273.15, sumParaffVT_Min);
                                    sumParaffVT_Max = Math.Max(Tb[indexF] - 273.15, sumParaffVT_Max);
                                }
                                else if (Comp[indexF].StartsWith("N5-") || Comp[indexF].StartsWith("N6-"))
                                {
                                    sumSat += molAssayMassFrac[indexF];
                                    sumSatT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                    sumSatCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                    sumSatDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                    sumSatVT_Min = Math.Min(Tb[indexF] - 273.15, sumSatVT_Min);
                                    sumSatVT_Max = Math.Max(Tb[indexF] - 273.15, sumSatVT_Max);

                                    sumNaphthene += molAssayMassFrac[indexF];
                                    sumNapthreneT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                    sumNaphCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                    sumNaphDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                    sumNaphVT_Min = Math.Min(Tb[indexF] - 273.15, sumNaphVT_Min);
                                    sumNaphVT_Max = Math.Max(Tb[indexF] - 273.15, sumNaphVT_Max);
                                }
                                else if (Comp[indexF].StartsWith("A-") || Comp[indexF].StartsWith("H-") 
                                    || Comp[indexF].StartsWith("AS-") || Comp[indexF].StartsWith("AQ-") 
                                    || Comp[indexF].StartsWith("AC-") || Comp[indexF].StartsWith("AT-"))
                                {
                                    // Prefixes are compared including the dash, so "AS-..." does
                                    // not start with "A-". That is why each aromatic prefix is
                                    // tested separately here.
                                    sumArom += molAssayMassFrac[indexF];
                                    sumAromT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                    sumAromCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                    sumAromDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                    sumAromVT_Min = Math.Min(Tb[indexF] - 273.15, sumAromVT_Min);
                                    sumAromVT_Max = Math.Max(Tb[indexF] - 273.15, sumAromVT_Max);
                                }
                            }
                        }
                    }

                    // Each line has the form name:label:source::mean Tb:Tb range:min Tb:max
                    // Tb:mean carbon number:::mean DBE. A family with zero total mass gives 0/0,
                    // which is NaN in double arithmetic and is written as such instead of
                    // throwing. ToString follows the current culture, so the decimal separator can
                    // be a comma.
                    retMsg = fn + ":HC (ALL):GC/Pure::" + (sumHCT / sumHC).ToString() +
                        ":" + (sumHCVT_Max - sumHCVT_Min).ToString() + ":" + (sumHCVT_Min).ToString() +
                        ":" + (sumHCVT_Max).ToString() + ":" + (sumHCCN / sumHC).ToString() +
                        ":::" + (sumHCDB / sumHC).ToString();
                    tw3.WriteLine(retMsg);


                    retMsg = fn + ":HC (Paraffins):GC/Pure::" + (sumParaffT / sumParaff).ToString() +
                        ":" + (sumParaffVT_Max - sumParaffVT_Min).ToString() + ":" + (sumParaffVT_Min).ToString() +
                        ":" + (sumParaffVT_Max).ToString() + ":" + (sumParaffCN / sumParaff).ToString() +
                        ":::" + (sumParaffDB / sumParaff).ToString();
                    tw3.WriteLine(retMsg);

                    retMsg = fn + ":HC (Naphthenes):GC/Pure::" + (sumNapthreneT / sumNaphthene).ToString() +
                        ":" + (sumNaphVT_Max - sumNaphVT_Min).ToString() + ":" + (sumNaphVT_Min).ToString() +
                        ":" + (sumNaphVT_Max).ToString() + ":" + (sumNaphCN / sumNaphthene).ToString() +
                        ":::" + (sumNaphDB / sumNaphthene).ToString();
                    tw3.WriteLine(retMsg);

                    retMsg = fn + ":HC (Saturates):GC/Pure::" + (sumSatT / sumSat).ToString() + 
                        ":" + (sumSatVT_Max - sumSatVT_Min).ToString() + ":" + (sumSatVT_Min).ToString() + 
                        ":" + (sumSatVT_Max).ToString() + ":" + (sumSatCN / sumSat).ToString() + 
                        ":::" + (sumSatDB / sumSat).ToString();
                    tw3.WriteLine(retMsg);

                    retMsg = fn + ":HC (Aromatics):GC/Pure::" + (sumAromT / sumArom).ToString() +
                        ":" + (sumAromVT_Max - sumAromVT_Min).ToString() + ":" + (sumAromVT_Min).ToString() +
                        ":" + (sumAromVT_Max).ToString() + ":" + (sumAromCN / sumArom).ToString() +
                        ":::" + (sumAromDB / sumArom).ToString();
                    tw3.WriteLine(retMsg);

                    // Close flushes the appended lines to disk. It is reached only when every
                    // write above has succeeded.
                    tw3.Close();
                }

                // Second summary, appended to AdvCompositionPNA.txt. It computes the same family
                // statistics over components flagged BulkProperty1, and adds per-carbon-number and
                // per-DBE breakdowns for naphthenes and aromatics.
                if (debugenv.Contains("D"))
                {
                    // PIONA with Model Division
                    TextWriter tw4 = new StreamWriter("AdvCompositionPNA.txt", true);
                    double sumParaff = 0.0;
                    double sumParaffT = 0.0;
                    double sumNaphthene = 0.0;
                    double sumNapthreneT = 0.0;
                    double sumSat = 0.0;
                    double sumSatT = 0.0;
                    double sumArom = 0.0;
                    double sumAromT = 0.0;
                    double sumHC = 0.0;
                    double sumHCT = 0.0;
                    double sumParaffCN = 0.0;
                    double sumNaphCN = 0.0;
                    double sumSatCN = 0.0;
                    double sumAromCN = 0.0;
                    double sumHCCN = 0.0;
                    double sumParaffDB = 0.0;
                    double sumNaphDB = 0.0;
                    double sumSatDB = 0.0;
                    double sumAromDB = 0.0;
                    double sumHCDB = 0.0;
                    double sumParaffVT_Min = 99999;
                    double sumNaphVT_Min = 99999;
                    double sumSatVT_Min = 99999;
                    double sumAromVT_Min = 99999;
                    double sumHCVT_Min = 99999;
                    double sumParaffVT_Max = 0.0;
                    double sumNaphVT_Max = 0.0;
                    double sumSatVT_Max = 0.0;
                    double sumAromVT_Max = 0.0;
                    double sumHCVT_Max = 0.0;
                    // CNDist maps carbon number to naphthene mass, and CNDistVT maps it to mass
                    // times DBE. DBDist maps DBE to mass, and DBDistVT maps it to mass times
                    // carbon number. The A-suffixed dictionaries hold the same values for
                    // aromatics.
                    Dictionary<int, double> CNDist = new Dictionary<int, double>();
                    Dictionary<int, double> CNDistVT = new Dictionary<int, double>();
                    Dictionary<int, double> DBDist = new Dictionary<int, double>();
                    Dictionary<int, double> DBDistVT = new Dictionary<int, double>();
                    Dictionary<int, double> CNDistA = new Dictionary<int, double>();
                    Dictionary<int, double> CNDistVTA = new Dictionary<int, double>();
                    Dictionary<int, double> DBDistA = new Dictionary<int, double>();
                    Dictionary<int, double> DBDistVTA = new Dictionary<int, double>();

                    retMsg = "";
                    for (int indexF = 0; indexF < molAssayMassFrac.Count(); indexF++)
                    {
                        // Only components flagged BulkProperty1 enter this summary.
                        if ((molAssayMassFracDataQuality[indexF] == DataQuality.BulkProperty1) || (molAssayMassFracDataQuality[indexF] == DataQuality.BulkProperty1))
                        {
                            // Hydrocarbon Computation
                            if (Comp[indexF].StartsWith("P-") || Comp[indexF].StartsWith("I-") 
                                || Comp[indexF].StartsWith("N5-") || Comp[indexF].StartsWith("N6-") 
                                || Comp[indexF].StartsWith("A-") || Comp[indexF].StartsWith("H-") 
                                || Comp[indexF].StartsWith("AS-") || Comp[indexF].StartsWith("O-") 
                                || Comp[indexF].StartsWith("AC-") || Comp[indexF].StartsWith("AT-") 
                                || Comp[indexF].StartsWith("AQ-"))
                            {
                                // These accumulations match the first summary exactly; only the
                                // quality filter above differs.
                                sumHC += molAssayMassFrac[indexF];
                                sumHCT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                sumHCCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                sumHCDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                sumHCVT_Min = Math.Min(Tb[indexF] - 273.15, sumHCVT_Min);
                                sumHCVT_Max = Math.Max(Tb[indexF] - 273.15, sumHCVT_Max);

                                if (Comp[indexF].StartsWith("P-") || Comp[indexF].StartsWith("I-"))
                                {
                                    sumSat += molAssayMassFrac[indexF];
                                    sumSatT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                    sumSatCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                    sumSatDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                    sumSatVT_Min = Math.Min(Tb[indexF] - 273.15, sumSatVT_Min);
                                    sumSatVT_Max = Math.Max(Tb[indexF] - 273.15, sumSatVT_Max);

                                    sumParaff += molAssayMassFrac[indexF];
                                    sumParaffT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                    sumParaffCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                    sumParaffDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                    sumParaffVT_Min = Math.Min(Tb[indexF] - 273.15, sumParaffVT_Min);
                                    sumParaffVT_Max = Math.Max(Tb[indexF] - 273.15, sumParaffVT_Max);
                                }
                                else if (Comp[indexF].StartsWith("N5-") || Comp[indexF].StartsWith("N6-"))
                                {
                                    sumSat += molAssayMassFrac[indexF];
                                    sumSatT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                    sumSatCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                    sumSatDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                    sumSatVT_Min = Math.Min(Tb[indexF] - 273.15, sumSatVT_Min);
                                    sumSatVT_Max = Math.Max(Tb[indexF] - 273.15, sumSatVT_Max);

                                    sumNaphthene += molAssayMassFrac[indexF];
                                    sumNapthreneT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                    sumNaphCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                    sumNaphDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                    sumNaphVT_Min = Math.Min(Tb[indexF] - 273.15, sumNaphVT_Min);
                                    sumNaphVT_Max = Math.Max(Tb[indexF] - 273.15, sumNaphVT_Max);

                                    // A key is created only when its first contributing fraction
                                    // is positive, and later fractions for that key are added even
                                    // when they are zero. So no key ever starts from zero mass.
                                    // Example: C8 naphthenes of mass 0.1 at DBE 1 and 0.3 at DBE 2
                                    // give CNDist[8] = 0.4 and CNDistVT[8] = 0.1 + 0.6 = 0.7.
                                    if (!CNDist.TryGetValue(iNC[indexF], out temp))
                                    { if (molAssayMassFrac[indexF] > 0) { CNDist.Add(iNC[indexF], molAssayMassFrac[indexF]); CNDistVT.Add(iNC[indexF], molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF])); } }
                                    else { CNDist[iNC[indexF]] += molAssayMassFrac[indexF]; CNDistVT[iNC[indexF]] += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]); }
                                    // The DBE dictionaries mirror this with the roles swapped:
                                    // they are keyed by DBE and weight carbon number. DBDistVT[k]
                                    // / DBDist[k] is then the mass-weighted mean carbon number at
                                    // DBE k.
                                    if (!DBDist.TryGetValue(iDBE[indexF], out temp))
                                    { if (molAssayMassFrac[indexF] > 0) { DBDist.Add(iDBE[indexF], molAssayMassFrac[indexF]); DBDistVT.Add(iDBE[indexF], molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF])); } }
                                    else { DBDist[iDBE[indexF]] += molAssayMassFrac[indexF]; DBDistVT[iDBE[indexF]] += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]); }
                                }
                                else if (Comp[indexF].StartsWith("A-") || Comp[indexF].StartsWith("H-") 
                                    || Comp[indexF].StartsWith("AS-") || Comp[indexF].StartsWith("AQ-") 
                                    || Comp[indexF].StartsWith("AC-") || Comp[indexF].StartsWith("AT-"))
                                {
                                    sumArom += molAssayMassFrac[indexF];
                                    sumAromT += molAssayMassFrac[indexF] * (Tb[indexF] - 273.15);
                                    sumAromCN += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]);
                                    sumAromDB += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]);
                                    sumAromVT_Min = Math.Min(Tb[indexF] - 273.15, sumAromVT_Min);
                                    sumAromVT_Max = Math.Max(Tb[indexF] - 273.15, sumAromVT_Max);

                                    // Aromatics fill their own A-suffixed dictionaries by the same
                                    // positive-first rule, so naphthene and aromatic breakdowns
                                    // never mix.
                                    if (!CNDistA.TryGetValue(iNC[indexF], out temp))
                                    { if (molAssayMassFrac[indexF] > 0) { CNDistA.Add(iNC[indexF], molAssayMassFrac[indexF]); CNDistVTA.Add(iNC[indexF], molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF])); } }
                                    else { CNDistA[iNC[indexF]] += molAssayMassFrac[indexF]; CNDistVTA[iNC[indexF]] += molAssayMassFrac[indexF] * Convert.ToDouble(iDBE[indexF]); }
                                    if (!DBDistA.TryGetValue(iDBE[indexF], out temp))
                                    { if (molAssayMassFrac[indexF] > 0) { DBDistA.Add(iDBE[indexF], molAssayMassFrac[indexF]); DBDistVTA.Add(iDBE[indexF], molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF])); } }
                                    else { DBDistA[iDBE[indexF]] += molAssayMassFrac[indexF]; DBDistVTA[iDBE[indexF]] += molAssayMassFrac[indexF] * Convert.ToDouble(iNC[indexF]); }
                                }
                            }
                            // Hydrocarbon Computation
                        }
                    }

                    // The layout matches the first summary; only the source tag changes to
                    // AdvData, Dist Average.
                    retMsg = fn + ":HC (ALL):AdvData, Dist Average::" + (sumHCT / sumHC).ToString() +
                        ":" + (sumHCVT_Max - sumHCVT_Min).ToString() + ":" + (sumHCVT_Min).ToString() +
                        ":" + (sumHCVT_Max).ToString() + ":" + (sumHCCN / sumHC).ToString() +
                        ":::" + (sumHCDB / sumHC).ToString();
                    tw4.WriteLine(retMsg);


                    retMsg = fn + ":HC (Paraffins):AdvData, Dist Average::" + (sumParaffT / sumParaff).ToString() +
                        ":" + (sumParaffVT_Max - sumParaffVT_Min).ToString() + ":" + (sumParaffVT_Min).ToString() +
                        ":" + (sumParaffVT_Max).ToString() + ":" + (sumParaffCN / sumParaff).ToString() +
                        ":::" + (sumParaffDB / sumParaff).ToString();
                    tw4.WriteLine(retMsg);

                    retMsg = fn + ":HC (Naphthenes):AdvData, Dist Average::" + (sumNapthreneT / sumNaphthene).ToString() +
                        ":" + (sumNaphVT_Max - sumNaphVT_Min).ToString() + ":" + (sumNaphVT_Min).ToString() +
                        ":" + (sumNaphVT_Max).ToString() + ":" + (sumNaphCN / sumNaphthene).ToString() +
                        ":::" + (sumNaphDB / sumNaphthene).ToString();
                    tw4.WriteLine(retMsg);

                    // Writes one line per naphthene carbon number. The temperature fields repeat
                    // the all-hydrocarbon figures, the carbon field holds the key, and the last
                    // field holds the mass-weighted mean DBE at that carbon number. With the
                    // example above that is 8 and 0.7 / 0.4 = 1.75. Lines follow dictionary
                    // enumeration order, which is not guaranteed to be sorted.
                    foreach (var item in CNDistVT)
                    {
                        retMsg = fn + ":HC (Naphthenes):AdvData, CN Fixed::" + (sumHCT / sumHC).ToString() +
                        ":" + (sumHCVT_Max - sumHCVT_Min).ToString() + ":" + (sumHCVT_Min).ToString() +
                        ":" + (sumHCVT_Max).ToString() + ":" + (item.Key).ToString() +
                        ":::" + (item.Value / CNDist[item.Key]).ToString();
                        tw4.WriteLine(retMsg);
                    }

                    // DBE Fixed lines swap the two fields: the carbon field holds the mean carbon
                    // number for that DBE, and the last field holds the DBE key itself.
                    foreach (var item in DBDistVT)
                    {
                        retMsg = fn + ":HC (Naphthenes):AdvData, DBE Fixed::" + (sumHCT / sumHC).ToString() +
                        ":" + (sumHCVT_Max - sumHCVT_Min).ToString() + ":" + (sumHCVT_Min).ToString() +
                        ":" + (sumHCVT_Max).ToString() + ":" + (item.Value / DBDist[item.Key]).ToString() +
                        ":::" + (item.Key).ToString();
                        tw4.WriteLine(retMsg);
                    }

                    // In this file the saturate and aromatic lines come after the naphthene
                    // breakdowns, so the line order differs from GCCompositionPNA.txt.
                    retMsg = fn + ":HC (Saturates):AdvData, Dist Average::" + ((sumSatT) / (sumSat)).ToString() +
                        ":" + (sumSatVT_Max - sumSatVT_Min).ToString() + ":" + (sumSatVT_Min).ToString() +
                        ":" + (sumSatVT_Max).ToString() + ":" + ((sumSatCN) / (sumSat)).ToString() +
                        ":::" + ((sumSatDB) / (sumSat)).ToString();
                    tw4.WriteLine(retMsg);

                    retMsg = fn + ":HC (Aromatics):AdvData, Dist Average::" + ((sumAromT) / (sumArom)).ToString() +
                        ":" + (sumAromVT_Max - sumAromVT_Min).ToString() + ":" + (sumAromVT_Min).ToString() +
                        ":" + (sumAromVT_Max).ToString() + ":" + ((sumAromCN) / (sumArom)).ToString() +
                        ":::" + ((sumAromDB) / (sumArom)).ToString();
                    tw4.WriteLine(retMsg);

                    // Aromatic breakdowns use the same layout as the naphthene ones and also
                    // repeat the all-hydrocarbon temperature figures.
                    foreach (var item in CNDistVTA)
                    {
                        retMsg = fn + ":HC (Aromatics):AdvData, CN Fixed::" + (sumHCT / sumHC).ToString() +
                            ":" + (sumHCVT_Max - sumHCVT_Min).ToString() + ":" + (sumHCVT_Min).ToString() +
                            ":" + (sumHCVT_Max).ToString() + ":" + (item.Key).ToString() +
                            ":::" + (item.Value / CNDistA[item.Key]).ToString();
                        tw4.WriteLine(retMsg);
                    }

                    foreach (var item in DBDistVTA)
                    {
                        retMsg = fn + ":HC (Aromatics):AdvData, DBE Fixed::" + (sumHCT / sumHC).ToString() +
                        ":" + (sumHCVT_Max - sumHCVT_Min).ToString() + ":" + (sumHCVT_Min).ToString() +
                        ":" + (sumHCVT_Max).ToString() + ":" + (item.Value / DBDistA[item.Key]).ToString() +
                        ":::" + (item.Key).ToString();
                        tw4.WriteLine(retMsg);
                    }
                    // This writer is closed only after the last aromatic breakdown line has been
                    // written.
                    tw4.Close();
                }
            }
            catch
            {
                // Any failure ends the method without a report, and lines already appended stay in
                // the files.
                return;
            }
        }

        /// <summary>
        /// Builds a grid of carbon number by family from the given fractions and appends it to a
        /// file named from the assay name and logDateTime. Carbon numbers 3 to 13 form the rows and
        /// five prefix groups form the columns. Anything that does not fit the grid goes into an
        /// out-of-range total.
        /// </summary>
        public void DumpMCSpecialPRIComposition (string molAssayName, double[] molAssayVolFrac, double[] molAssayMassFrac, string logDateTime)
        {
            // This function dumps the model composition on the following conditions:
            // 1. There must be a global environment for MicroCutFile (file path not important)
            // 2. "P": PIONA versus carbon number to File

            String debugenv = System.Environment.GetEnvironmentVariable("MicroCutFile");
            // This is the same on/off test as in DumpGCComposition, and here the table is written
            // only when the value contains an uppercase "P".
            if ((debugenv == null) || (debugenv == "0") || (debugenv.ToUpperInvariant().CompareTo("FALSE") == 0)) { return; }

            try
            {
                if (debugenv.Contains("P"))
                {

                    string fn = molAssayName;
                    string[] Comp = MolModelSignal.Comp();
                    int[] iNC = MolModelSignal.NumCarbon();
                    // The volume fractions are held in molFracMC and reported under Volume
                    // Composition, while massFracMC feeds the Mass Composition table. Both are
                    // indexed by the same component order as Comp and iNC.
                    double[] molFracMC = molAssayVolFrac;
                    double[] massFracMC = molAssayMassFrac;

                    // Rows are the listed carbon numbers and columns are the family strings. An
                    // entry with several prefixes separated by semicolons, such as N5-;N6-, merges
                    // those prefixes into one column.
                    int[] iNCRange = { 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 };
                    string[] FamilyRange = { "P-", "I-", "O-", "N5-;N6-", "A-;H-" };

                    // divRR and divRR2 hold cell totals in percent for volume and mass. divRRRC
                    // and divRRRC2 are the row totals per carbon number, and divRRRF and divRRRF2
                    // the column totals per family. divRT and divRT2 collect components that fall
                    // outside the grid.
                    double[,] divRR = new double[iNCRange.Length, FamilyRange.Length];
                    double divRT = 0;
                    double[] divRRRC = new double[iNCRange.Length];
                    double[] divRRRF = new double[FamilyRange.Length];
                    double[,] divRR2 = new double[iNCRange.Length, FamilyRange.Length];
                    double divRT2 = 0;
                    double[] divRRRC2 = new double[iNCRange.Length];
                    double[] divRRRF2 = new double[FamilyRange.Length];
                    for (int iF = 0; iF < molFracMC.Length; iF++)
                    {
                        int Idx = -1;
                        int Idy = -1;
                        // A linear search maps the component's carbon number to its row. Idx stays
                        // -1 for carbon numbers below 3 or above 13.
                        for (int i=0; i< iNCRange.Length; i++)
                        {
                            if (iNC[iF]==iNCRange[i])
                            {
                                Idx = i;
                                break;
                            }
                        }
                        // Families are tried in order, and the first matching prefix wins. Because
                        // prefixes include the dash, names such as AS- or AC- match none of them
                        // and end up out of range, as do names with any other prefix.
                        for (int j = 0; j < FamilyRange.Length; j++)
                        {
                            Boolean isFound = false;
                            string[] sToken = FamilyRange[j].Split(';');
                            foreach (string sPref in sToken)
                            {
                                if (Comp[iF].StartsWith(sPref))
                                {
                                    Idy = j;
                                    isFound = true;
                                    break;
                                }
                            }
                            if (isFound)
                            {
                                break;
                            }
                        }
                        // A component enters the grid only when both its row and its column are
                        // found. Fractions are scaled by 100 so the table reads in percent.
                        // Example: an N6- component with 8 carbons and volume fraction 0.05 adds 5
                        // to divRR[5, 3], to row total divRRRC[5] and to column total divRRRF[3].
                        if (Idx>-1 && Idy>-1)
                        {
                            divRR[Idx, Idy] += molFracMC[iF] * 100;
                            divRR2[Idx, Idy] += massFracMC[iF] * 100;
                            divRRRC[Idx] += molFracMC[iF] * 100;
                            divRRRC2[Idx] += massFracMC[iF] * 100;
                            divRRRF[Idy] += molFracMC[iF] * 100;
                            divRRRF2[Idy] += massFracMC[iF] * 100;
                        } else
                        {
                            // Every component not placed, whether because of its carbon number or
                            // its family, is summed here. The grid total plus this value therefore
                            // equals the full sum of fractions times 100.
                            divRT += molFracMC[iF] * 100;
                            divRT2 += massFracMC[iF] * 100;
                        }
                    }
                    // The file name includes fn and logDateTime, so each distinct pair gets its
                    // own file, and repeated calls with the same pair append to it. A character
                    // that is not allowed in a file name makes the constructor throw, and the
                    // catch below absorbs that.
                    TextWriter tw = new StreamWriter("MC_PIONAvsCN_" + fn + "_" + logDateTime + ".txt", true);
                    tw.WriteLine("Volume Composition");
                    // The header line reads Carbon Number, then each family string exactly as
                    // written, then Carbon Sum for the row total.
                    string sMsg = "Carbon Number:";
                    for (int j = 0; j < FamilyRange.Length; j++)
                    {
                        sMsg = sMsg + FamilyRange[j].ToString() + ":";
                    }
                    sMsg = sMsg + "Carbon Sum";
                    tw.WriteLine(sMsg);
                    // Each row starts with its carbon number, then the percentage for each family,
                    // then the row total.
                    for (int i = 0; i < iNCRange.Length; i++)
                    {
                        sMsg = iNCRange[i].ToString() + ":";
                        for (int j = 0; j < FamilyRange.Length; j++)
                        {
                            sMsg = sMsg + divRR[i, j].ToString() + ":";
                        }
                        sMsg = sMsg + divRRRC[i].ToString();
                        tw.WriteLine(sMsg);
                    }
                    // The Total row gives each family's column total. Its last field adds those
                    // totals together, which equals the sum of every grid cell.
                    sMsg = "Total:";
                    double SumDivRRRF = 0;
                    for (int j = 0; j < FamilyRange.Length; j++)
                    {
                        sMsg = sMsg + divRRRF[j].ToString() + ":";
                        SumDivRRRF += divRRRF[j];
                    }
                    sMsg = sMsg + SumDivRRRF.ToString();
                    tw.WriteLine(sMsg);
                    // This is the volume percentage that fell outside the grid, so the Total row
                    // plus this value accounts for all components.
                    tw.WriteLine("Volume Composition Out of Range:" + divRT.ToString());

                    // The mass section repeats the layout using the 2-suffixed arrays.
                    tw.WriteLine("Mass Composition");
                    sMsg = "Carbon Number:";
                    for (int j = 0; j < FamilyRange.Length; j++)
                    {
                        sMsg = sMsg + FamilyRange[j].ToString() + ":";
                    }
                    tw.WriteLine(sMsg);
                    for (int i = 0; i < iNCRange.Length; i++)
                    {
                        sMsg = iNCRange[i].ToString() + ":";
                        for (int j = 0; j < FamilyRange.Length; j++)
                        {
                            sMsg = sMsg + divRR2[i, j].ToString() + ":";
                        }
                        sMsg = sMsg + divRRRC2[i].ToString();
                        tw.WriteLine(sMsg);
                    }
                    sMsg = "Total:";
                    double SumDivRRRF2 = 0;
                    for (int j = 0; j < FamilyRange.Length; j++)
                    {
                        sMsg = sMsg + divRRRF2[j].ToString() + ":";
                        SumDivRRRF2 += divRRRF2[j];
                    }
                    sMsg = sMsg + SumDivRRRF2.ToString();
                    tw.WriteLine(sMsg);
                    tw.WriteLine("Mass Composition Out of Range:" + divRT2.ToString());
                    tw.Close();
                }
            }
            catch
            {
                // Failures here are swallowed the same way as in DumpGCComposition.
                return;
            }
        }
        /// <summary>
        /// Returns named properties of one component from the MolModelSignal tables. The keys are
        /// label strings that include their units, and each call builds a new dictionary.
        /// </summary>
        public Dictionary<string, double> GetMCPropertyForMolecule(string compID, string TempUnit)
        {
            Dictionary<string, double> retPropDict = new Dictionary<string, double>();
            int ID = MolModelSignal.FindComp(compID);
            // A negative index from FindComp means the component was not found. In that case, and
            // when ID exceeds NumberPure(), the method returns an empty dictionary rather than
            // null.
            if (ID < 0 || ID > MolModelSignal.NumberPure()) { return retPropDict; }
            double moleculeMW = MolModelSignal.MW()[ID];
            retPropDict.Add("MolecularWeight", moleculeMW);
            double tb = MolModelSignal.Tbk()[ID];
            // The unit string is matched case-sensitively against F, K and R. Any other value,
            // lowercase included, falls back to Celsius, and the key records the unit used. A null
            // TempUnit throws. Example: Tb of 373.15 K gives 212 F, 671.67 R, 373.15 K or 100 C.
            if (TempUnit.Equals("F"))
                retPropDict.Add("TB (F)", (tb - 273.15) * 9 / 5 + 32);
            else if (TempUnit.Equals("K"))
                retPropDict.Add("TB (K)", (tb));
            else if (TempUnit.Equals("R"))
                retPropDict.Add("TB (R)", (tb * 9 / 5));
            else
                retPropDict.Add("TB (C)", (tb - 273.15));
            double std_rho = MolModelSignal.StdDen()[ID];
            retPropDict.Add("StdLiquidDensity (kg/m3)", (std_rho));
            // Each element weight percent is atom count times a standard atomic weight, divided by
            // molecular weight. For example, 7 carbons in a molecule of weight 100.2 give 100 × 7
            // × 12.011 / 100.2 ≈ 83.9.
            double Cwt = 100.0 * MolModelSignal.NumCarbon()[ID] * 12.011 / moleculeMW;
            retPropDict.Add("Carbon Wt%", (Cwt));
            double Hwt = 100.0 * MolModelSignal.HydrogenCount()[ID] * 1.008 / moleculeMW;
            retPropDict.Add("Hydrogen Wt%", (Hwt));
            double Swt = 100.0 * MolModelSignal.SulfurCount()[ID] * 32.06 / moleculeMW;
            retPropDict.Add("Sulfur Wt%", (Swt));
            double Nwt = 100.0 * MolModelSignal.NitrogenCount()[ID] * 14.007 / moleculeMW;
            retPropDict.Add("Nitrogen Wt%", (Nwt));
            double Owt = 100.0 * MolModelSignal.OxygenCount()[ID] * 15.999 / moleculeMW;
            retPropDict.Add("Oxygen Wt%", (Owt));
            double CN = MolModelSignal.CetaneNumber()[ID];
            retPropDict.Add("CetaneNumber", (CN));
            double RON = MolModelSignal.RONClear()[ID];
            retPropDict.Add("RON", (RON));
            double RVP = MolModelSignal.Vp100F()[ID];
            retPropDict.Add("Vapor Pressure @100F (Pa)", (RVP));
            // Viscosity
            double viscA = MolModelSignal.ViscA()[ID];
            double viscB = MolModelSignal.ViscB()[ID];
            double viscC = MolModelSignal.ViscC()[ID];
            double paccCount = MolModelSignal.PACCCount()[ID];

            // The natural log of viscosity is computed as A + B/T + C·ln T, with T in kelvin.
            // 310.92 K is about 100 F. The same block is repeated below for 313.15 K (40 C) and
            // 373.15 K (100 C).
            double T2Visc = 310.92;
            double T2Visc1 = 1 / T2Visc;
            double T2Visc2 = Math.Log(T2Visc);
            double dynVisc100 = viscA + viscB * T2Visc1 + viscC * T2Visc2;
            double visPacc = 0;
            // Components with a positive PACCCount get an extra term scaled by that count. The
            // T2Visc != 100 test keeps the divisor of 664.802 / (T2Visc - 100.0) away from zero.
            if (paccCount > 0 && T2Visc != 100)
            {
                visPacc = paccCount * (-11.6705 + 664.802 / (T2Visc - 100.0) + 2.2334 * T2Visc2);
            }
            dynVisc100 += visPacc;
            // The log value is clamped to [-200, 200] before Math.Exp, so the result stays finite
            // and positive. An exponent above about 709 would overflow a double to infinity.
            dynVisc100 = Math.Max(-200, Math.Min(dynVisc100, 200));
            // The exponential is multiplied by 1000 to give the number stored under the cP key.
            double dynVisc100_F = 1000 * Math.Exp(dynVisc100);
            retPropDict.Add("DynamicViscosity @100F (cP)", (dynVisc100_F));

            // The same computation is repeated at 313.15 K using the same variables. visPacc is
            // reset to zero so the previous temperature's correction does not carry over.
            T2Visc = 313.15;
            T2Visc1 = 1 / T2Visc;
            T2Visc2 = Math.Log(T2Visc);
            dynVisc100 = viscA + viscB * T2Visc1 + viscC * T2Visc2;
            visPacc = 0;
            if (paccCount > 0 && T2Visc != 100)
            {
                visPacc = paccCount * (-11.6705 + 664.802 / (T2Visc - 100.0) + 2.2334 * T2Visc2);
            }
            dynVisc100 += visPacc;
            dynVisc100 = Math.Max(-200, Math.Min(dynVisc100, 200));
            dynVisc100_F = 1000 * Math.Exp(dynVisc100);
            retPropDict.Add("DynamicViscosity @40C (cP)", (dynVisc100_F));

            // The third evaluation, at 373.15 K, follows the same reset, correction and clamp
            // steps as the two above.
            T2Visc = 373.15;
            T2Visc1 = 1 / T2Visc;
            T2Visc2 = Math.Log(T2Visc);
            dynVisc100 = viscA + viscB * T2Visc1 + viscC * T2Visc2;
            visPacc = 0;
            if (paccCount > 0 && T2Visc != 100)
            {
                visPacc = paccCount * (-11.6705 + 664.802 / (T2Visc - 100.0) + 2.2334 * T2Visc2);
            }
            dynVisc100 += visPacc;
            dynVisc100 = Math.Max(-200, Math.Min(dynVisc100, 200));
            dynVisc100_F = 1000 * Math.Exp(dynVisc100);
            retPropDict.Add("DynamicViscosity @100C (cP)", dynVisc100_F);

            // The dictionary always holds the same fixed set of keys in this order, with the one
            // temperature key chosen by TempUnit.
            return retPropDict;
        }
    }
}
