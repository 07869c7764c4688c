/*
 * Holds two parts of a molecular model. MolModelDist turns a few parameters into a probability
 * vector over a range of integers, and MolModelMatch picks a profile name for a crude oil from a
 * table read from a CSV file. ComputeMCSegmentProb fills prob from dType, p1, p2, loc and the
 * range. ProbCurveShift and ProbCurvePlateau compute prob first when it is null, then reshape it
 * and normalize it again. The match table is kept in static parallel lists that share one index
 * per CSV row, and FindProf loads them on first use and scores each row against the query.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// A distribution over the integers lRange..uRange, where prob[j] belongs to value lRange + j,
    /// so prob needs uRange - lRange + 1 entries.
    /// </summary>
    public class MolModelDist
    {
        public string name;
        public int lRange;
        public int uRange;
        /// <summary>
        /// Offset for the Gamma-shaped branches: value n is measured as n - loc, and values where
        /// that is negative skip the Gamma formula.
        /// </summary>
        public int loc;
        public DistType dType;
        /// <summary>
        /// For Gamma and for a computed Discrete curve, p1 is the standard deviation and p2 the
        /// mode (see the derivation of k and t); Alter and Scale write p1 straight into prob[0].
        /// </summary>
        public double p1;
        public double p2;
        /// <summary>
        /// Allocated only when null and reused afterwards, so changing lRange or uRange after the
        /// first computation keeps the old length; DoClone hands out a null prob.
        /// </summary>
        public double[] prob;
        /// <summary>
        /// Raw weights for Discrete; when set, they are copied and normalized in place of the Gamma
        /// formula.
        /// </summary>
        public double[] probRead;
        public bool isProbReadFromFile = true;  // This is for sensitivity studies for the confidences of certain distributions, this should be true at all other times

        /// <summary>
        /// The default range 0..1 gives the two entries that the Alter and Scale branches write.
        /// </summary>
        public MolModelDist(string Name) { name = Name; lRange = 0; uRange = 1; }

        /// <summary>
        /// Fills prob according to dType; any other dType leaves prob as allocated.
        /// </summary>
        public void ComputeMCSegmentProb()
        {
            int count = uRange - lRange + 1;
            if (prob == null) prob = new double[count];
            double t1 = 0;
            // R is an offset subtracted from every log value; it is a common factor after Math.Exp
            // and cancels in normalization, so it only keeps the exponent in range.
            double MaxRatio = -1e300;
            double R = 0;
            if (dType == DistType.Gamma)
            {     // Gamma shifted
                for (int n = lRange; n <= uRange; n++)
                {
                    // j indexes prob from lRange, while i is the distance from loc used in the
                    // formula.
                    int j = n - lRange;
                    int i = n - loc;
                    double r = i;
                    if (i < 0) { prob[j] = 0; continue; }
                    else if (i == 0) r = 0.2031901;
                    // k solves k² + p2·k = p1², and t = p2/k + 1, giving a gamma shape t with
                    // scale k whose mode (t-1)·k is p2 and whose variance t·k² is p1²; e.g. p1 =
                    // 2, p2 = 3 gives k = (-3 + 5)/2 = 1 and t = 4.
                    double k = (-p2 + Math.Sqrt(p2 * p2 + 4.0 * p1 * p1)) / 2.0;
                    double t = p2 / k + 1.0;
                    // Log of r^(t-1)·e^(-r/k); constant factors of the gamma density are left out
                    // because normalization removes them.
                    double ratio = (t - 1.0) * Math.Log(r) - r / k;   // Use logarithim of probabilities to avoid probabilities greater than 1
                    // Whenever a log value rises more than 300 above the current offset, R moves
                    // so that this value maps to 300, and exp(300) is still a finite double.
                    if (ratio > 300.0 && ratio > R + 300.0) { R = ratio - 300.0; }
                    MaxRatio = Math.Max(ratio, MaxRatio);
                    prob[j] = ratio;
                }
                // When every log value is below -300, R is set so the largest one maps to 300;
                // e.g. MaxRatio = -400 gives R = -700.
                if (MaxRatio < -300.0) R = MaxRatio - 300.0;
                for (int i = 0; i < count; i++)
                {  // Use logarithim of probabilities to avoid probabilities greater than 1 - keep probabilities between 0 and 1
                    // Anything more than 300 below the offset is clamped to -300, so Math.Exp
                    // yields a tiny positive number instead of underflowing.
                    prob[i] = Math.Max(-300.0, prob[i] - R);
                    prob[i] = Math.Exp(prob[i]);    // Applying exponential to bring back original ratio calculation (anitlog of the logarithim)
                    t1 += prob[i];
                }
                t1 = 1.0 / t1;
                for (int i = 0; i < count; i++) prob[i] *= t1;   // Normalizing
            }
            else if (dType == DistType.Uniform)
            {  // Linear
                // Each of the count values gets the same share, e.g. count 4 gives 0.25 each.
                t1 = 1.0 / count;
                for (int i = 0; i < count; i++) prob[i] = t1;
            }
            else if (dType == DistType.Alter)
            {  // Alteration
                // Writes only the first two entries whatever count is; they sum to one for p1
                // between 0 and 1.
                prob[0] = p1;
                prob[1] = 1.0 - p1;
            }
            else if (dType == DistType.Scale)
            {  // Scaling
                // prob[1] is fixed at 1.0 and nothing is normalized, so these two entries are not
                // probabilities that sum to one.
                prob[0] = p1;
                prob[1] = 1.0;
            }
            else if (dType == DistType.Discrete)
            {
                // Without read weights, Discrete repeats the Gamma computation, and both paths
                // share the normalization that follows.
                if (probRead == null)
                {
                    for (int n = lRange; n <= uRange; n++)
                    {
                        int j = n - lRange;
                        int i = n - loc;
                        double r = i;
                        if (i < 0) { prob[j] = 0; continue; }
                        else if (i == 0) r = 0.2031901;
                        double k = (-p2 + Math.Sqrt(p2 * p2 + 4.0 * p1 * p1)) / 2.0;
                        double t = p2 / k + 1.0;
                        double ratio = (t - 1.0) * Math.Log(r) - r / k;   // Use logarithim of probabilities to avoid probabilities greater than 1
                        if (ratio > 300.0 && ratio > R + 300.0) { R = ratio - 300.0; }
                        MaxRatio = Math.Max(ratio, MaxRatio);
                        prob[j] = ratio;
                    }
                    if (MaxRatio < -300.0) R = MaxRatio - 300.0;
                    for (int i = 0; i < count; i++)
                    {  // Use logarithim of probabilities to avoid probabilities greater than 1 - keep probabilities between 0 and 1
                        prob[i] = Math.Max(-300.0, prob[i] - R);
                        prob[i] = Math.Exp(prob[i]);    // Applying exponential to bring back original ratio calculation (anitlog of the logarithim)
                        t1 += prob[i];
                    }
                }
                else
                {
                    // Copies count read weights and sums them, so only their ratios matter, e.g.
                    // {1, 3} ends as {0.25, 0.75}.
                    for (int i = 0; i < count; i++) { prob[i] = probRead[i]; t1 += prob[i]; }
                }
                t1 = 1.0 / t1;
                for (int i = 0; i < count; i++) prob[i] *= t1;   // Normalizing
            }
        }

        /// <summary>
        /// Moves the curve up by CarbonNumber slots, zero-fills the bottom, drops the top and
        /// normalizes again; e.g. {0.5, 0.3, 0.2} shifted by 1 gives {0, 0.5, 0.3}, then {0, 0.625,
        /// 0.375}. prob is computed even when CarbonNumber is not positive.
        /// </summary>
        public void ProbCurveShift(int CarbonNumber)
        {
            if (prob == null) ComputeMCSegmentProb();
            if (CarbonNumber <= 0) return;
            // A copy is needed because the ascending loop reads slot i - CarbonNumber, which it
            // has already overwritten.
            double[] probTemp = new double[prob.Count()];
            for (int i = 0; i < prob.Count(); i++) probTemp[i] = prob[i];
            for (int i = 0; i < prob.Count(); i++)
            {
                if (i < CarbonNumber)
                    prob[i] = 0;
                else
                    prob[i] = probTemp[i - CarbonNumber];
            }
            // If every nonzero entry was shifted off the top, the sum is zero and the all-zero
            // array is kept as is.
            double sum = prob.Sum();
            if (sum > 0)
            {
                for (int i = 0; i < prob.Count(); i++) prob[i] = prob[i] / sum;  //Normalize
            }
        }

        /// <summary>
        /// Widens the peak into CarbonNumber equal slots and moves the tail up by CarbonNumber - 1;
        /// e.g. {0.1, 0.4, 0.3, 0.2} with 2 gives {0.1, 0.4, 0.4, 0.3}, then divided by 1.2. Unlike
        /// ProbCurveShift it returns before computing prob when CarbonNumber is not positive.
        /// </summary>
        public void ProbCurvePlateau(int CarbonNumber)
        {
            if (CarbonNumber <= 0) return;
            if (prob == null) ComputeMCSegmentProb();
            double[] probTemp = new double[prob.Count()];
            for (int i = 0; i < prob.Count(); i++) probTemp[i] = prob[i];
            double max = prob.Max();
            // IndexOf returns the first of tied maxima.
            int index = prob.ToList().IndexOf(max);
            // A peak in slot 0 leaves the curve untouched.
            if (index <= 0 || index >= prob.Count()) return;
            for (int i = 0; i < prob.Count(); i++)
            {
                if (i < index)
                    prob[i] = probTemp[i];
                else if (i >= index && i < index + CarbonNumber)
                    prob[i] = max;
                else
                    prob[i] = probTemp[i - CarbonNumber + 1];
            }
            double sum = prob.Sum();
            if (sum > 0)
            {
                for (int i = 0; i < prob.Count(); i++) prob[i] = prob[i] / sum;  //Normalize
            }
        }

        /// <summary>
        /// The clone gets a null prob so it computes its own on first use, but the probRead array
        /// reference is shared, so edits to its elements show in both objects.
        /// </summary>
        public MolModelDist DoClone()
        {
            MolModelDist newDist = new MolModelDist(name);
            newDist.lRange = lRange;
            newDist.uRange = uRange;
            newDist.loc = loc;
            newDist.dType = dType;
            newDist.p1 = p1;
            newDist.p2 = p2;
            newDist.prob = null;
            newDist.probRead = probRead;
            newDist.isProbReadFromFile = isProbReadFromFile;

            return newDist;
        }
    }  // End class MolModelDist

    /// <summary>
    /// Static match table with one entry per CSV data row that has a profile name; index i means
    /// the same row in every list, and NProfs equals their length.
    /// </summary>
    public class MolModelMatch
    {
        public static int NProfs { get; set; } = 0;  // Number of Profiles in file
        public static List<string> Region { get; set; } = null;
        public static List<string> Country { get; set; } = null;
        public static List<string> Field { get; set; } = null;
        public static List<string> Oil { get; set; } = null;
        public static List<string> Profile { get; set; } = null;
        public static List<double> StdLiqDen { get; set; } = null;
        public static List<double> SulfurByWt { get; set; } = null;
        public static List<double> KinVisc { get; set; } = null;
        public static List<double> Acidity { get; set; } = null;
        public static List<double> PourPoint { get; set; } = null;

        /// <summary>
        /// The parameters hide the static lists of the same names, which is why the lists are
        /// written as MolModelMatch.X here.
        /// </summary>
        public static string FindProf(string Region, string Country, string Field, string Oil)
        {
            if (MolModelMatch.Region == null) LoadMolModelMatchCSV();

            int max = -1;
            string Profile = "bProfile";
            if (Region == null) Region = "";
            if (Country == null) Country = "";
            if (Field == null) Field = "";
            if (Oil == null) Oil = "";
            Region = Region.ToUpperInvariant().Trim();
            Country = Country.ToUpperInvariant().Trim();
            Field = Field.ToUpperInvariant().Trim();
            Oil = Oil.ToUpperInvariant().Trim();

            // lnOil and o carry over from row to row, so a partial oil match scores by comparison
            // with the rows checked before it.
            int lnOil = 0;   // Length Oil
            int o = 1;       // Tolerance to find profile name

            for (int i = 0; i < NProfs; i++)
            {
                // Sum is built like digits: oil plus field in the hundreds, country in the tens,
                // region in the ones; e.g. exact oil 9 plus field "*" 1 gives 10, then 100,
                // country exact 102, then 1020, region "*" 1021.
                int Sum = 0;
                if (string.IsNullOrEmpty(MolModelMatch.Profile[i])) continue;  // Shouldn't happen? means no Profile name given

                // Find fields within the given Oil Name
                if (MolModelMatch.Oil[i] != null && MolModelMatch.Oil[i] == "*")
                {
                    Sum++; // Match any Oil Name
                }
                else if (Oil.IndexOf(MolModelMatch.Oil[i].ToUpperInvariant()) >= 0)
                {
                    // The enclosing test matches when the row's oil name appears inside the query;
                    // an exact match scores 9.
                    if (Oil.Equals(MolModelMatch.Oil[i].ToUpperInvariant()))
                        Sum += 9;   // Found more than one oil name and has a match, one field will be larger than another
                    else
                    {
                        // A partial match scores only if it is longer than every earlier partial,
                        // and o grows each time, so such matches score 4, 5, ... while shorter
                        // ones add nothing for oil.
                        int len = MolModelMatch.Oil[i].Length;
                        if (len > lnOil)
                        {
                            lnOil = len;  // Find Oil with most number of letters matching
                            o++;        // Use tolerance to deteremine Profile, the profile chosen will be overwritten with any subsequent name that has more letters in it
                            Sum += 2 + o;
                        }
                    }
                }

                // Find field, country and region
                if (MolModelMatch.Field[i] == "*") Sum++;  // Match any field
                else if (!string.IsNullOrEmpty(Field) && Field.Equals(MolModelMatch.Field[i].ToUpperInvariant()))
                    Sum += 2;

                Sum *= 10;
                if (MolModelMatch.Country[i] != null && MolModelMatch.Country[i] == "*") Sum++;
                else if (!string.IsNullOrEmpty(Country) && Country.Equals(MolModelMatch.Country[i].ToUpperInvariant()))
                    Sum += 2;

                Sum *= 10;
                if (MolModelMatch.Region[i] != null && MolModelMatch.Region[i] == "*") Sum++;
                else if (!string.IsNullOrEmpty(Region) && Region.Equals(MolModelMatch.Region[i].ToUpperInvariant()))
                    Sum += 2;

                // Strict comparison means the earliest row wins a tie.
                if (Sum > max)
                {
                    max = Sum;
                    Profile = MolModelMatch.Profile[i];
                }
            }
            // A best score below 10 means no oil, field or country points at all, so the first
            // row's profile is used.
            if (max < 10) Profile = MolModelMatch.Profile[0];

            return Profile;
        }

        /// <summary>
        /// Reads the table once, since a non-null Region ends the method at once.
        /// </summary>
        public static void LoadMolModelMatchCSV()
        {
            if (Region != null) return;
            Stream fileStream = MolModelZip.OpenFile("MolModelMatch.csv");
            // A missing file leaves the lists null, so the next FindProf call tries the load
            // again.
            if (fileStream == null)
            {
                System.Diagnostics.Trace.WriteLine("Unable to find MolModelMatch.csv in MolecularBased.zip");
                return;
            }
            int iRegion = -1, iCountry = -1, iField = -1, iAssayName = -1, iProfile = -1, iStdLiqDen = -1,
                iSulfurByWt = -1, iKinVis = -1, iAcidity = -1, iPourPoint = -1, iMax = -1;
            // Only the starting capacity; the lists grow past it as rows are added.
            int NPRofs_MAX = 100; // Initial capacity of the profile lists
            Region = new List<string>(NPRofs_MAX);
            Country = new List<string>(NPRofs_MAX);
            Field = new List<string>(NPRofs_MAX);
            Oil = new List<string>(NPRofs_MAX);
            Profile = new List<string>(NPRofs_MAX);
            StdLiqDen = new List<double>(NPRofs_MAX);
            SulfurByWt = new List<double>(NPRofs_MAX);
            KinVisc = new List<double>(NPRofs_MAX);
            Acidity = new List<double>(NPRofs_MAX);
            PourPoint = new List<double>(NPRofs_MAX);
            CultureInfo provider = CultureInfo.InvariantCulture;

            using (CsvFileReader reader = new CsvFileReader(fileStream))
            {
                CsvRow row = new CsvRow();

                while (reader.ReadRow(row))
                {
                    if (row.Count < 1) continue;
                    else if (iRegion < 0 && row[0] == "") continue; // Ignore start of file until Header row is found
                    string header = row[0].ToUpperInvariant();
                    // The header row is the one whose first cell is ASSAY NAME; any later row
                    // starting that way maps the columns again.
                    if (header == "ASSAY NAME")
                    {
                        for (int i = 0; i < row.Count; i++)
                        {
                            header = row[i].ToUpperInvariant();
                            // Columns are matched by prefix, and the first matching branch wins
                            // for each cell.
                            if (header.StartsWith("REGION")) iRegion = i;
                            else if (header.StartsWith("COUNTRY")) iCountry = i;
                            else if (header.StartsWith("OIL FIELD")) iField = i;
                            else if (header.StartsWith("ASSAY NAME")) iAssayName = i;
                            else if (header.StartsWith("PROFILE")) iProfile = i;
                            else if (header.StartsWith("STDLIQDEN")) iStdLiqDen = i;
                            else if (header.StartsWith("SULFURBYWT")) iSulfurByWt = i;
                            else if (header.StartsWith("KINVISC")) iKinVis = i;
                            else if (header.StartsWith("ACIDITY") || header.StartsWith("TOTALACID") || header == "TAN") iAcidity = i;
                            else if (header.StartsWith("POURPOINT")) iPourPoint = i;
                        }
                        // Short rows are padded up to iMax, which is the larger of the pour point
                        // and profile columns.
                        iMax = Math.Max(iPourPoint, iProfile);
                    }
                    else if (iRegion >= 0)
                    {
                        // Parse Rest
                        while (row.Count <= iMax) row.Add("");  // If missing fields add "". Avoid index out of range errors
                        // Rows without a profile name are skipped in full, which keeps all lists
                        // the same length and NProfs equal to it.
                        if (!string.IsNullOrEmpty(row[iProfile]))
                        {
                            NProfs++;
                            Region.Add(row[iRegion]);
                            Country.Add(row[iCountry]);
                            Field.Add(row[iField]);
                            Oil.Add(row[iAssayName]);
                            Profile.Add(row[iProfile]);
                            // An empty numeric cell becomes 0, and others are parsed with the
                            // invariant culture, so '.' is the decimal separator.
                            double x = string.IsNullOrEmpty(row[iStdLiqDen]) ? 0 : double.Parse(row[iStdLiqDen], provider);
                            StdLiqDen.Add(x);
                            x = string.IsNullOrEmpty(row[iSulfurByWt]) ? 0 : double.Parse(row[iSulfurByWt], provider);
                            SulfurByWt.Add(x);
                            x = string.IsNullOrEmpty(row[iKinVis]) ? 0 : double.Parse(row[iKinVis], provider);
                            KinVisc.Add(x);
                            x = string.IsNullOrEmpty(row[iAcidity]) ? 0 : double.Parse(row[iAcidity], provider);
                            Acidity.Add(x);
                            x = string.IsNullOrEmpty(row[iPourPoint]) ? 0 : double.Parse(row[iPourPoint], provider);
                            PourPoint.Add(x);
                        }
                    }
                }
            }
            return;
        }
    }
}  // End namespace
