/*
 * Reads MolModelGen.csv from the model zip into process-wide static tables: named distribution
 * definitions (dists) and blocks (gens) that give each recognised component a leading integer plus
 * one integer per distribution column. Both loaders first load the pure-component data and the
 * MBReactor map. They then walk the CSV with a small state machine switched by "DISTNAME" and
 * "COMPS ID" header rows, flushing each finished component block into a MolModelGen1. After
 * parsing they publish the arrays and counts, copy excluded component ids into a shared
 * dictionary, and chain the MBReactor pure, lump, structure and segment mappings. FindDist and
 * CopyDists read the published tables.
 */
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using System.Globalization;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public static class MolModelGenToPure
    {
        /// <summary>
        /// nDist doubles as the load flag for the parameterless loader: -1 means it has not run. It
        /// is set to 0 before parsing and to the dists length afterwards, so a missing file or a
        /// parse exception leaves it at 0 with dists still null.
        /// </summary>
        public static int nDist = -1;
        public static MolModelDist[] dists = null;
        /// <summary>
        /// nGen and gens are set together with nDist and dists at the end of a completed parse;
        /// until then gens is null and nGen is 0.
        /// </summary>
        public static int nGen = 0;
        public static MolModelGen1[] gens = null;

        /// <summary>
        /// Loads the default data set. Because nDist is set to 0 before any work, every later call
        /// returns at once, even if this load found no file or threw partway.
        /// </summary>
        public static void LoadMolModelGenCSV()
        {
            if (nDist >= 0) return;
            nDist = 0;

            // Ensure that the MolModelPure data is loaded before we try to do the MolModelGen mapping
            MolModelPure.LoadMolModelPureCSV("");

            MolModelToMBReactors.LoadMolModelToMBReactorMapCSV("");
            int iNsp = MolModelPure.NumberPure();
            int iNtype = MolModelPure.NumberType();

            string name = "MolModelGen.csv";
            // On a null stream the method traces and returns before any static table is replaced,
            // and the MBReactor mapping at the end is skipped too.
            Stream smFile = MolModelZip.OpenFile(name);
            if (smFile == null)
            {
                Trace.WriteLine("Unable to find " + name + " in MolecularBased.zip");
                return;
            }

            using (CsvFileReader reader = new CsvFileReader(smFile))
            {
                // iMode tracks the current section: 0 before any header, 1 after a DISTNAME header
                // (distribution definitions), 2 after a COMPS ID header (component rows).
                int iMode = 0;
                var row = new CsvRow();
                // Column indexes of the distribution attributes, found by name in the DISTNAME
                // header; -1 means the header had no such column.
                int cDistType = -1;
                int cRange = -1;
                int cRangeL = -1;
                int cRangeU = -1;
                int cLoc = -1;
                int cScale = -1;
                int cShape = -1;
                // In mode 1 numDistCol is the shape column and is used only to pad short rows. In
                // mode 2 it is the last populated distribution column and numTypeCol the first,
                // both fixed by the first data row of each block; numDistCol 0 means the block has
                // no layout yet.
                int numDistCol = -1, numTypeCol = -1;
                // Empty header cells are not added, and the mapping below reads distNames[column -
                // 1], so names line up with columns only when the header has no empty cells before
                // its last name.
                var distNames = new List<string>();
                // These locals shadow the static dists and gens; the statics are replaced only
                // after the whole file is read.
                var dists = new List<MolModelDist>();
                var gens = new List<MolModelGen1>();
                var exclusionList = new List<MolModelGenExclusionList1>();

                // State of the component block being built. typeList maps each local distribution
                // column to an index in dists, compList holds component indexes, and distList
                // holds the parsed row values. A non-null compList means a block is open.
                int[] typeList = null;
                List<int> compList = null;
                List<int[]> distList = null;
                // Collects upper-cased, trimmed component names flagged with -1; one row can add
                // its name several times, once per flagged check.
                List<string> CompExclusionList = new List<string>();

                string[] exclusionArray;

                CultureInfo ci = CultureInfo.InvariantCulture;
                while (reader.ReadRow(row))
                {
                    // skip empty line
                    if (row.Count < 1 || row[0] == "") continue;

                    // Section markers are compared upper-cased, so headers are case-insensitive,
                    // but "COMPS ID" must otherwise match exactly, including the single space.
                    string fld = row[0].ToUpperInvariant();

                    // A new header closes the open component block before the header itself is
                    // handled below, so each COMPS ID section becomes its own MolModelGen1.
                    if (iMode > 1 && (fld.StartsWith("DISTNAME") || fld == "COMPS ID"))
                    {

                        if (compList != null)
                        {
                            int[] compListArray = compList.ToArray();
                            int[][] distListArray = distList.ToArray();
                            var gen = new MolModelGen1(typeList, compListArray, distListArray);
                            gens.Add(gen);
                            typeList = null;
                            compList = null;
                            distList = null;
                        }
                    }

                    // A DISTNAME header starts the definitions section. Its column indexes are
                    // only overwritten, never reset, so a later DISTNAME header that lacks a
                    // column keeps the earlier index for it.
                    if (fld.StartsWith("DISTNAME"))
                    {
                        for (int i = 0; i < row.Count; ++i)
                        {
                            fld = row[i].ToUpperInvariant();
                            // RANGEL and RANGEU are tested as prefixes before the exact RANGE
                            // match, so they never land in cRange. Any header ending in P1 or P2
                            // counts as the scale or shape column, and if two headers match, the
                            // later column wins.
                            if (fld.StartsWith("DISTTYPE"))
                                cDistType = i;
                            else if (fld.StartsWith("RANGEL")) cRangeL = i;
                            else if (fld.StartsWith("RANGEU")) cRangeU = i;
                            else if (fld.Equals("RANGE")) cRange = i;
                            else if (fld.StartsWith("LOC")) cLoc = i;
                            else if (fld.StartsWith("SCALE") || fld.EndsWith("P1")) cScale = i;
                            else if (fld.StartsWith("SHAPE") || fld.EndsWith("P2")) cShape = i;
                        }
                        iMode = 1;
                        // Short definition rows are padded up to the shape column so that reading
                        // it stays in range; the other attribute columns are read without padding
                        // beyond it.
                        numDistCol = cShape;
                    }
                    else if (fld == "COMPS ID")
                    {
                        // Only the first COMPS ID header supplies distribution column names, so
                        // later component blocks are read against that same column order.
                        if (distNames.Count == 0)
                        {
                            for (int iName = 1; iName < row.Count; ++iName)
                            {
                                if (!string.IsNullOrEmpty(row[iName])) distNames.Add(row[iName]);
                            }
                        }
                        // numDistCol 0 marks the next data row as the block's first, which fixes
                        // the column layout.
                        numDistCol = 0;
                        numTypeCol = -1;
                        iMode = 2;
                    }
                    else if (iMode == 1)
                    {
                        while (row.Count <= numDistCol) row.Add("");
                        fld = row[0].ToUpperInvariant();
                        bool found = false;
                        // A definition whose upper-cased name is already in dists is skipped, so
                        // the first definition of a name wins and names in dists stay unique.
                        for (int i = 0; i < dists.Count; ++i)
                        {
                            if (dists[i].name == fld) found = true;
                        }
                        if (found) continue;

                        MolModelDist dist = new MolModelDist(fld);
                        // The type cell is matched case-insensitively: GAMMA exactly, the others
                        // by prefix (for example UNIFORM gives Uniform); any other text leaves
                        // dType as the constructor set it.
                        fld = row[cDistType].ToUpperInvariant();
                        if (fld == "GAMMA") dist.dType = DistType.Gamma;
                        else if (fld.StartsWith("UNIF")) dist.dType = DistType.Uniform;
                        else if (fld.StartsWith("ALTER")) dist.dType = DistType.Alter;
                        else if (fld.StartsWith("SCALE")) dist.dType = DistType.Scale;
                        else if (fld.StartsWith("DISCRETE")) dist.dType = DistType.Discrete;
                        if (cRange >= 0)
                        {
                            fld = row[cRange].ToUpperInvariant();
                            // A RANGE cell is split at its first hyphen, so "3-12" gives lRange 3
                            // and uRange 12; a cell with no hyphen leaves both bounds as
                            // constructed.
                            int iHyphen = fld.IndexOf('-');
                            if (iHyphen >= 0)
                            {
                                dist.lRange = int.Parse(fld.Substring(0, iHyphen));
                                dist.uRange = int.Parse(fld.Substring(iHyphen + 1));
                            }
                        }
                        else if (cRangeL >= 0)
                        {
                            // The separate RANGEL/RANGEU columns are used only when there is no
                            // RANGE column, and both cells must then hold integers.
                            dist.lRange = int.Parse(row[cRangeL], ci);
                            dist.uRange = int.Parse(row[cRangeU], ci);
                        }
                        fld = row[cLoc].ToUpperInvariant();
                        // Empty cells default to loc -1 and p1, p2 0.0. Non-empty cells are parsed
                        // with the invariant culture, so a point is the decimal separator whatever
                        // the machine's locale.
                        dist.loc = string.IsNullOrEmpty(fld) ? -1 : int.Parse(fld, ci);
                        fld = row[cScale].ToUpperInvariant();
                        dist.p1 = string.IsNullOrEmpty(fld) ? 0.0 : double.Parse(fld, ci);
                        fld = row[cShape].ToUpperInvariant();
                        dist.p2 = string.IsNullOrEmpty(fld) ? 0.0 : double.Parse(fld, ci);

                        dists.Add(dist);
                    }
                    else if (iMode == 2 && numDistCol == 0)
                    {
                        // Layout scan on the block's first data row: numTypeCol becomes the first
                        // non-empty column after column 1 and numDistCol the last non-empty
                        // column. For example, cells [C5, 2, "", 1, 3] give numTypeCol 3 and
                        // numDistCol 4. The row needs a value beyond column 1, or numTypeCol stays
                        // -1.
                        for (int iDist = 1; iDist < row.Count; ++iDist)
                        {
                            if (!string.IsNullOrEmpty(row[iDist]))
                            {
                                if (iDist > 1 && numTypeCol == -1) numTypeCol = iDist;
                                numDistCol = iDist;
                            }
                        }

                        // Arrays are one slot longer than the column span: slot 0 stands for
                        // column 1 (and holds -1 in typeList), and slots 1 onward stand for
                        // numTypeCol through numDistCol. With the example above that is 4 - 3 + 2
                        // = 3 slots.
                        typeList = new int[numDistCol - numTypeCol + 2];
                        compList = new List<int>();
                        distList = new List<int[]>();
                        typeList[0] = -1;
                        for (int nD = numTypeCol; nD <= numDistCol; ++nD)
                        {
                            // Each distribution column is resolved by its header name to an index
                            // in dists. A name with no definition gets dists.Count, one past the
                            // last valid index.
                            fld = distNames[nD - 1].ToUpperInvariant();
                            int j = 0;
                            for (; j < dists.Count; ++j)
                            {
                                if (fld == dists[j].name) break;
                            }
                            typeList[nD - numTypeCol + 1] = j;
                        }

                        while (row.Count <= numDistCol) row.Add("");
                        string attr = row[0];
                        fld = row[0].ToUpperInvariant();
                        // Rows whose component name FindComp does not recognise (negative result)
                        // are skipped. On this first row the layout and typeList are already set,
                        // so the block still opens even when its first component is skipped.
                        int pure = MolModelSignal.FindComp(fld);
                        if (pure < 0)
                        {
                            continue;
                        }

                        // Column 1 is parsed unconditionally here, so the block's first component
                        // row needs an integer there; later rows, handled by the next branch,
                        // leave slot 0 at 0 when that cell is empty.
                        int[] distListEntry = new int[numDistCol - numTypeCol + 2];
                        distListEntry[0] = int.Parse(row[1].ToUpperInvariant(), ci);
                        for (int nD = numTypeCol; nD <= numDistCol; ++nD)
                        {
                            fld = row[nD].ToUpperInvariant();
                            // A -1 prefix in column 1 flags the component for exclusion; since the
                            // test sits inside the column loop, the name is added once per
                            // distribution column.
                            if (row[1].StartsWith("-1"))
                            {
                                CompExclusionList.Add(row[0].ToUpperInvariant().Trim().ToString());
                            }
                            // -999 marks an empty distribution cell, keeping it apart from parsed
                            // values such as 0 or -1.
                            distListEntry[nD - numTypeCol + 1] = -999;
                            if (!string.IsNullOrEmpty(fld))
                            {
                                distListEntry[nD - numTypeCol + 1] = int.Parse(fld, ci);
                                // A -1 in any distribution cell also flags the whole component for
                                // exclusion.
                                if (row[nD].StartsWith("-1"))
                                {
                                    CompExclusionList.Add(row[0].ToUpperInvariant().Trim().ToString());
                                }
                                if (typeList[nD - numTypeCol] < 0)
                                {
                                    continue;
                                }
                                MolModelDist dst = dists[typeList[nD - numTypeCol]];
                            }
                        }
                        // compList and distList grow in step, so entry k of one belongs with entry
                        // k of the other.
                        compList.Add(pure);
                        distList.Add(distListEntry);
                    }
                    // reachable only if there was a proper csv header
                    else if (iMode == 2)
                    {
                        while (row.Count <= numDistCol) row.Add("");
                        // Later rows reuse the first row's numTypeCol..numDistCol span. Cells
                        // beyond numDistCol are ignored, and short rows were padded with empty
                        // cells, which become -999.
                        string attr = row[0];
                        fld = row[0].ToUpperInvariant();
                        int pure = MolModelSignal.FindComp(fld);
                        if (pure < 0)
                        {
                            continue;
                        }
                        int[] distListEntry = new int[numDistCol - numTypeCol + 2];
                        if (!string.IsNullOrEmpty(row[1].ToUpperInvariant()))
                        {
                            distListEntry[0] = int.Parse(row[1].ToUpperInvariant(), ci);
                        }
                        for (int nD = numTypeCol; nD <= numDistCol; ++nD)
                        {
                            fld = row[nD].ToUpperInvariant();
                            if (row[1].StartsWith("-1"))
                            {
                                CompExclusionList.Add(row[0].ToUpperInvariant().Trim().ToString());
                            }
                            distListEntry[nD - numTypeCol + 1] = -999;
                            if (!string.IsNullOrEmpty(fld))
                            {
                                distListEntry[nD - numTypeCol + 1] = int.Parse(fld, ci);
                                if (row[nD].StartsWith("-1"))
                                {
                                    CompExclusionList.Add(row[0].ToUpperInvariant().Trim().ToString());
                                }
                                if (typeList[nD - numTypeCol] == -1)
                                {
                                    continue;
                                }
                                MolModelDist dst = dists[typeList[nD - numTypeCol]];
                            }
                        }
                        compList.Add(pure);
                        distList.Add(distListEntry);
                    }
                }

                // Flushes the last open block, since no further header arrives to trigger the
                // flush at the top of the loop.
                if (compList != null)
                {
                    int[] compListArray = compList.ToArray();
                    int[][] distListArray = distList.ToArray();
                    var gen = new MolModelGen1(typeList, compListArray, distListArray);
                    gens.Add(gen);
                    typeList = null;
                    compList = null;
                    distList = null;
                }

                // The statics are replaced only here, so an exception from a malformed number
                // earlier leaves the previous tables in place.
                MolModelGenToPure.dists =  dists.ToArray();
                MolModelGenToPure.nDist = MolModelGenToPure.dists.Length;
                MolModelGenToPure.gens = gens.ToArray();
                MolModelGenToPure.nGen = MolModelGenToPure.gens.Length;
                // The collected names go into a new MolModelGenExclusionList1; the ids then copied
                // into the dictionary are read from that class's static
                // compIDExcludedFromMolModelGen.
                exclusionArray = CompExclusionList.ToArray();
                exclusionList.Add(new MolModelGenExclusionList1(exclusionArray));

                // The dictionary is created once and kept across loads. The TryGetValue check
                // stops a repeated id from reaching Dictionary.Add, which throws on a duplicate
                // key, so ids from earlier loads stay and repeats are harmless.
                if (MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary == null)
                    MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary = new Dictionary<string, string>();

                foreach (var x1 in MolModelGenExclusionList1.compIDExcludedFromMolModelGen)
                {
                    string value;
                    if (!MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary.TryGetValue(x1, out value))
                    {
                        MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary.Add(x1, x1);
                    }
                }
            }

            // Now map all of the MolModelGen comp IDs to the MBReactors structures and segments
            int[] MBReactorNBP = MolModelToMBReactors.CreateMBReactorPureComponentMapping();
            // Each mapping feeds the next: the pure and lump mappings build the structure mapping,
            // which in turn builds the ARM segment mapping.
            List<List<int>> MBReactorLump = MolModelToMBReactors.CreateMBReactorLumpComponentMapping();
            List<int[]> nMBReactorStruc = MolModelToMBReactors.CreateMBReactorStructureMapping(MBReactorNBP, MBReactorLump);
            List<int[]> nMBReactorSeg = MolModelToMBReactors.CreateMBReactorARMSegmentMapping(nMBReactorStruc);
        }
        /// <summary>
        /// Same parsing as the parameterless loader, but for a chosen data version, which is passed
        /// to the pure loader, the MBReactor map loader and the zip lookup. There is no nDist
        /// guard, so each call reparses and replaces dists and gens, while the exclusion dictionary
        /// keeps ids from earlier loads.
        /// </summary>
        public static void LoadMolModelGenCSV(string afamSelectedVersion)
        {
            // Ensure that the MolModelPure data is loaded before we try to do the MolModelGen mapping
            MolModelPure.LoadMolModelPureCSV(afamSelectedVersion);

            MolModelToMBReactors.LoadMolModelToMBReactorMapCSV(afamSelectedVersion);
            int iNsp = MolModelPure.NumberPure();
            int iNtype = MolModelPure.NumberType();

            string name = "MolModelGen.csv";
            // The version argument selects which data set OpenFile reads; a null stream returns
            // before any table changes.
            Stream smFile = MolModelZip.OpenFile(name, afamSelectedVersion);
            if (smFile == null)
            {
                Trace.WriteLine("Unable to find " + name + " in MolecularBased.zip");
                return;
            }

            using (CsvFileReader reader = new CsvFileReader(smFile))
            {
                int iMode = 0;
                var row = new CsvRow();
                int cDistType = -1;
                int cRange = -1;
                int cRangeL = -1;
                int cRangeU = -1;
                int cLoc = -1;
                int cScale = -1;
                int cShape = -1;
                int numDistCol = -1, numTypeCol = -1;
                var distNames = new List<string>();
                var dists = new List<MolModelDist>();
                var gens = new List<MolModelGen1>();
                var exclusionList = new List<MolModelGenExclusionList1>();

                int[] typeList = null;
                List<int> compList = null;
                List<int[]> distList = null;

                List<string> CompExclusionList = new List<string>();
                string[] exclusionArray;

                CultureInfo ci = CultureInfo.InvariantCulture;
                while (reader.ReadRow(row))
                {
                    // skip empty line
                    if (row.Count < 1 || row[0] == "") continue;

                    string fld = row[0].ToUpperInvariant();

                    if (iMode > 1 && (fld.StartsWith("DISTNAME") || fld == "COMPS ID"))
                    {

                        if (compList != null)
                        {
                            int[] compListArray = compList.ToArray();
                            int[][] distListArray = distList.ToArray();
                            var gen = new MolModelGen1(typeList, compListArray, distListArray);
                            gens.Add(gen);
                            typeList = null;
                            compList = null;
                            distList = null;
                        }
                    }

                    if (fld.StartsWith("DISTNAME"))
                    {
                        for (int i = 0; i < row.Count; ++i)
                        {
                            fld = row[i].ToUpperInvariant();
                            if (fld.StartsWith("DISTTYPE"))
                                cDistType = i;
                            else if (fld.StartsWith("RANGEL")) cRangeL = i;
                            else if (fld.StartsWith("RANGEU")) cRangeU = i;
                            else if (fld.Equals("RANGE")) cRange = i;
                            else if (fld.StartsWith("LOC")) cLoc = i;
                            else if (fld.StartsWith("SCALE") || fld.EndsWith("P1")) cScale = i;
                            else if (fld.StartsWith("SHAPE") || fld.EndsWith("P2")) cShape = i;
                        }
                        iMode = 1;
                        numDistCol = cShape;
                    }
                    else if (fld == "COMPS ID")
                    {
                        if (distNames.Count == 0)
                        {
                            for (int iName = 1; iName < row.Count; ++iName)
                            {
                                if (!string.IsNullOrEmpty(row[iName])) distNames.Add(row[iName]);
                            }
                        }
                        numDistCol = 0;
                        numTypeCol = -1;
                        iMode = 2;
                    }
                    else if (iMode == 1)
                    {
                        while (row.Count <= numDistCol) row.Add("");
                        fld = row[0].ToUpperInvariant();
                        bool found = false;
                        for (int i = 0; i < dists.Count; ++i)
                        {
                            if (dists[i].name == fld) found = true;
                        }
                        if (found) continue;

                        MolModelDist dist = new MolModelDist(fld);
                        fld = row[cDistType].ToUpperInvariant();
                        if (fld == "GAMMA") dist.dType = DistType.Gamma;
                        else if (fld.StartsWith("UNIF")) dist.dType = DistType.Uniform;
                        else if (fld.StartsWith("ALTER")) dist.dType = DistType.Alter;
                        else if (fld.StartsWith("SCALE")) dist.dType = DistType.Scale;
                        else if (fld.StartsWith("DISCRETE")) dist.dType = DistType.Discrete;
                        if (cRange >= 0)
                        {
                            fld = row[cRange].ToUpperInvariant();
                            int iHyphen = fld.IndexOf('-');
                            if (iHyphen >= 0)
                            {
                                dist.lRange = int.Parse(fld.Substring(0, iHyphen));
                                dist.uRange = int.Parse(fld.Substring(iHyphen + 1));
                            }
                        }
                        else if (cRangeL >= 0)
                        {
                            dist.lRange = int.Parse(row[cRangeL], ci);
                            dist.uRange = int.Parse(row[cRangeU], ci);
                        }
                        fld = row[cLoc].ToUpperInvariant();
                        dist.loc = string.IsNullOrEmpty(fld) ? -1 : int.Parse(fld, ci);
                        fld = row[cScale].ToUpperInvariant();
                        dist.p1 = string.IsNullOrEmpty(fld) ? 0.0 : double.Parse(fld, ci);
                        fld = row[cShape].ToUpperInvariant();
                        dist.p2 = string.IsNullOrEmpty(fld) ? 0.0 : double.Parse(fld, ci);

                        dists.Add(dist);
                    }
                    else if (iMode == 2 && numDistCol == 0)
                    {
                        for (int iDist = 1; iDist < row.Count; ++iDist)
                        {
                            if (!string.IsNullOrEmpty(row[iDist]))
                            {
                                if (iDist > 1 && numTypeCol == -1) numTypeCol = iDist;
                                numDistCol = iDist;
                            }
                        }

                        typeList = new int[numDistCol - numTypeCol + 2];
                        compList = new List<int>();
                        distList = new List<int[]>();
                        typeList[0] = -1;
                        for (int nD = numTypeCol; nD <= numDistCol; ++nD)
                        {
                            fld = distNames[nD - 1].ToUpperInvariant();
                            int j = 0;
                            for (; j < dists.Count; ++j)
                            {
                                if (fld == dists[j].name) break;
                            }
                            typeList[nD - numTypeCol + 1] = j;
                        }

                        while (row.Count <= numDistCol) row.Add("");
                        string attr = row[0];
                        fld = row[0].ToUpperInvariant();
                        int pure = MolModelSignal.FindComp(fld);
                        if (pure < 0)
                        {
                            continue;
                        }

                        int[] distListEntry = new int[numDistCol - numTypeCol + 2];
                        distListEntry[0] = int.Parse(row[1].ToUpperInvariant(), ci);
                        for (int nD = numTypeCol; nD <= numDistCol; ++nD)
                        {
                            fld = row[nD].ToUpperInvariant();
                            if (row[1].StartsWith("-1"))
                            {
                                CompExclusionList.Add(row[0].ToUpperInvariant().Trim().ToString());
                            }
                            distListEntry[nD - numTypeCol + 1] = -999;
                            if (!string.IsNullOrEmpty(fld))
                            {
                                distListEntry[nD - numTypeCol + 1] = int.Parse(fld, ci);
                                if (row[nD].StartsWith("-1"))
                                {
                                    CompExclusionList.Add(row[0].ToUpperInvariant().Trim().ToString());
                                }
                                if (typeList[nD - numTypeCol] < 0)
                                {
                                    continue;
                                }
                                MolModelDist dst = dists[typeList[nD - numTypeCol]];
                            }
                        }
                        compList.Add(pure);
                        distList.Add(distListEntry);
                    }
                    // reachable only if there was a proper csv header
                    else if (iMode == 2)
                    {
                        while (row.Count <= numDistCol) row.Add("");
                        string attr = row[0];
                        fld = row[0].ToUpperInvariant();
                        int pure = MolModelSignal.FindComp(fld);
                        if (pure < 0)
                        {
                            continue;
                        }
                        int[] distListEntry = new int[numDistCol - numTypeCol + 2];
                        if (!string.IsNullOrEmpty(row[1].ToUpperInvariant()))
                        {
                            distListEntry[0] = int.Parse(row[1].ToUpperInvariant(), ci);
                        }
                        for (int nD = numTypeCol; nD <= numDistCol; ++nD)
                        {
                            fld = row[nD].ToUpperInvariant();
                            if (row[1].StartsWith("-1"))
                            {
                                CompExclusionList.Add(row[0].ToUpperInvariant().Trim().ToString());
                            }
                            distListEntry[nD - numTypeCol + 1] = -999;
                            if (!string.IsNullOrEmpty(fld))
                            {
                                distListEntry[nD - numTypeCol + 1] = int.Parse(fld, ci);
                                if (row[nD].StartsWith("-1"))
                                {
                                    CompExclusionList.Add(row[0].ToUpperInvariant().Trim().ToString());
                                }
                                if (typeList[nD - numTypeCol] == -1)
                                {
                                    continue;
                                }
                                MolModelDist dst = dists[typeList[nD - numTypeCol]];
                            }
                        }
                        compList.Add(pure);
                        distList.Add(distListEntry);
                    }
                }

                if (compList != null)
                {
                    int[] compListArray = compList.ToArray();
                    int[][] distListArray = distList.ToArray();
                    var gen = new MolModelGen1(typeList, compListArray, distListArray);
                    gens.Add(gen);
                    typeList = null;
                    compList = null;
                    distList = null;
                }

                // Unlike the parameterless loader, this one does not touch nDist before parsing,
                // so a load that fails keeps the previous counts and tables.
                MolModelGenToPure.dists = dists.ToArray();
                MolModelGenToPure.nDist = MolModelGenToPure.dists.Length;
                MolModelGenToPure.gens = gens.ToArray();
                MolModelGenToPure.nGen = MolModelGenToPure.gens.Length;

                exclusionArray = CompExclusionList.ToArray();
                exclusionList.Add(new MolModelGenExclusionList1(exclusionArray));

                if (MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary == null)
                    MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary = new Dictionary<string, string>();

                foreach (var x1 in MolModelGenExclusionList1.compIDExcludedFromMolModelGen)
                {
                    string value;
                    if (!MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary.TryGetValue(x1, out value))
                    {
                        MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary.Add(x1, x1);
                    }
                }
            }

            // Now map all of the MolModelGen comp IDs to the MBReactors structures and segments
            int[] MBReactorNBP = MolModelToMBReactors.CreateMBReactorPureComponentMapping();
            List<List<int>> MBReactorLump = MolModelToMBReactors.CreateMBReactorLumpComponentMapping();
            List<int[]> nMBReactorStruc = MolModelToMBReactors.CreateMBReactorStructureMapping(MBReactorNBP, MBReactorLump);
            List<int[]> nMBReactorSeg = MolModelToMBReactors.CreateMBReactorARMSegmentMapping(nMBReactorStruc);
        }

        /// <summary>
        /// Case-insensitive lookup that returns the index of the named distribution in dists, or
        /// -1. Before any load nDist is -1, and after a missing file it is 0, so the loop does not
        /// run and -1 is returned. A null name throws on ToUpperInvariant.
        /// </summary>
        public static int FindDist(string name)
        {
            int iDist = -1;
            name = name.ToUpperInvariant();
            // There is no break, so the last match would win; the loaders' duplicate check keeps
            // names unique, so at most one entry matches.
            for (int i = 0; i < nDist; ++i) if (name == dists[i].name) iDist = i;
            return iDist;
        }

        /// <summary>
        /// Returns a new array holding a DoClone of each published distribution, so callers never
        /// receive the shared static array itself.
        /// </summary>
        public static MolModelDist[] CopyDists()
        {
            // When nothing has been loaded yet, the loader on MolModelGenToSignals is called
            // first; the array size then comes from nDist as it stands after that call.
            if (nDist < 0)
            {
                MolModelGenToSignals.LoadMolModelGenCSV();
            }
            MolModelDist[] copies = new MolModelDist[nDist];
            for (int i = 0; i < nDist; ++i) copies[i] = dists[i].DoClone();
            return copies;
        }
    }
} // namespace BelneLia.TorroRex.PropCalculatorWrapper
