/*
 * Parses the MolModelGen.csv table from the molecular zip into static arrays of named
 * distributions (dists) and per-section component generation blocks (gens), then builds the
 * reactor mappings. Both LoadMolModelGenCSV overloads first load the signal and reactor-map
 * tables, because component names in the generation rows are resolved through
 * MolModelSignal.FindComp. The CSV is read in one pass as a small state machine. DISTNAME rows
 * open a distribution section, COMPS ID rows open a component section, and each finished component
 * section becomes one MolModelGen1. The static fields act as a process-wide cache keyed by
 * LoadedMolModelGenVersion; FindDist reads them without loading, while CopyDists loads on demand
 * and hands out cloned distributions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public static class MolModelGenToSignals
    {
        /// <summary>
        /// Count of entries in dists. -1 means no load has run yet, so neither loader's cache check
        /// can pass before a first load. 0 is set at the start of every load and stays if
        /// MolModelGen.csv is missing.
        /// </summary>
        public static int nDist = -1;
        /// <summary>
        /// Distribution table indexed by the positions stored in each MolModelGen1's props; the
        /// array is replaced as a whole at the end of a successful parse, not edited in place here.
        /// </summary>
        public static MolModelDist[] dists = null;
        public static int nGen = 0;
        /// <summary>
        /// One MolModelGen1 per COMPS ID section that reached its first data row; nGen mirrors
        /// gens.Length.
        /// </summary>
        public static MolModelGen1[] gens = null;

        /// <summary>
        /// Version string of the last completed load. It is set only after parsing and the reactor
        /// mappings finish, so a load that throws or finds no file leaves the previous value.
        /// </summary>
        public static string LoadedMolModelGenVersion = "";
        /// <summary>
        /// Version recorded by the parameterless overloads, even though they pass an empty version
        /// to the loaders and open the unversioned file.
        /// </summary>
        public static string DefaultMolModelGenVersion = "V12.0.0.0";

        /// <summary>
        /// Returns at once only when distributions exist and the default version was the last one
        /// loaded; otherwise it rebuilds every static table from the unversioned files.
        /// </summary>
        public static void LoadMolModelGenCSV()
        {
            if (nDist > 0 && LoadedMolModelGenVersion == DefaultMolModelGenVersion) return;
            // Zeroed before anything can fail, so a thrown load or a missing file leaves the cache
            // looking empty and the next parameterless call tries again.
            nDist = 0;

            try
            {
                // The signal table must be loaded before parsing, because FindComp below resolves
                // each component row against it. A failure from either loader is rethrown as
                // ApplicationException wrapping the original exception.
                MolModelSignal.LoadMolModelSignalCSV("");
                MolModelToMBReactors.LoadMolModelToMBReactorMapCSV("");
            }
            catch (Exception ex)
            {
                throw new ApplicationException("MOLECULAR LIBRARY FAILED TO LOAD (MolModelPure.csv) :", ex);
            }

            int npure = MolModelSignal.NumberPure();
            int ntype = MolModelSignal.NumberType();

            //Retrieve the MolModelGen.csv file contents
            var inputForCSVFile = MolModelZip.OpenFile("MolModelGen.csv");
            // A missing file is logged and ends the load without error, with nDist left at 0, the
            // old arrays still in place and no reactor mappings built.
            if (inputForCSVFile == null)
            {
                Trace.WriteLine("Unable to find MolModelGen.csv in MolecularBased.zip");
                return;
            }

            //The first reading of the csv file is to create the MolModelGenResources for each assay property
            using (CsvFileReader reader = new CsvFileReader(inputForCSVFile))
            {
                // Parser state: 0 before any section header, 1 inside a DISTNAME section
                // (distribution rows), 2 inside a COMPS ID section (component rows).
                int readComps = 0;
                CsvRow row = new CsvRow();

                // Column positions taken from the DISTNAME header row; -1 means the header named
                // no such column.
                int locType = -1, locLow = -1, locHigh = -1, locCentral = -1, locP1 = -1, locP2 = -1, locLoc = -1;
                // frCol and toCol bound the value columns. In a distribution section toCol is the
                // P2 column used for padding. In a component section they span the first and last
                // filled property columns found on that section's first data row.
                int frCol = locLoc, toCol = -1;
                // Property names from the first COMPS ID header only; later COMPS ID rows reuse
                // this list.
                List<string> propList = new List<string>();

                List<MolModelDist> distsL = new List<MolModelDist>();
                List<MolModelGen1> gensL = new List<MolModelGen1>();
                List<MolModelGenExclusionList1> genExclusionList = new List<MolModelGenExclusionList1>();
                // props, comps and genvals hold the component section being built and are null
                // between sections.
                int[] props = null;
                List<int> comps = null;
                List<int[]> genvals = null;
                // Upper-cased, trimmed ids of components flagged with a value starting with -1;
                // the same id may appear many times.
                List<string> tmpCompIDCol = new List<string>();

                var invariantCulture = CultureInfo.InvariantCulture;
                while (reader.ReadRow(row))
                {
                    // Rows with an empty first cell are skipped in every state, so blank separator
                    // lines never end a section.
                    if (row.Count < 1 || (row[0] == "")) continue;

                    string it = row[0].ToUpperInvariant();

                    // A new section header closes the open component section by freezing its rows
                    // into a MolModelGen1 before the header resets state. comps is null when the
                    // previous section held distributions or never reached a data row.
                    if (readComps > 0 && (it.StartsWith("DISTNAME") || it.Equals("COMPS ID")))
                    {
                        if (comps != null)
                        {
                            int[] vComps = comps.ToArray();
                            int[][] vGen = genvals.ToArray();

                            gensL.Add(new MolModelGen1(props, vComps, vGen));
                            props = null;
                            comps = null;
                            genvals = null;
                        }
                    }

                    if (it.StartsWith("DISTNAME"))
                    {
                        //Set which column is distname
                        for (int i = 0; i < row.Count; i++)
                        {
                            // Header cells are tested in this order, so RANGEL and RANGEU are
                            // caught before the exact RANGE test, and a cell starting with LOC
                            // wins over the P1/P2 suffix tests. A later DISTNAME row overwrites
                            // only the positions it matches.
                            it = row[i].ToUpperInvariant();
                            if (it.StartsWith("DISTTYPE")) locType = i;
                            else if (it.StartsWith("RANGEL")) locLow = i;
                            else if (it.StartsWith("RANGEU")) locHigh = i;
                            else if (it.Equals("RANGE")) locCentral = i;
                            else if (it.StartsWith("LOC")) locLoc = i;
                            else if (it.StartsWith("SCALE") || it.EndsWith("P1")) locP1 = i;
                            else if (it.StartsWith("SHAPE") || it.EndsWith("P2")) locP2 = i;
                        }
                        readComps = 1;
                        // Distribution rows are padded with empty cells up to the P2 column, so a
                        // short row yields blanks there instead of an index error.
                        toCol = locP2;
                    }
                    else if (it.Equals("COMPS ID"))
                    {
                        //Read the list of prop names (this requires setting it to: IF (distname .NE. '') THEN .. )
                        if (propList.Count == 0)
                        {
                            // Blank cells are dropped, so propList[i - 1] lines up with column i
                            // only while no blank header cell comes before it.
                            for (int i = 1; i < row.Count; i++)
                            {
                                if (!string.IsNullOrEmpty(row[i])) propList.Add(row[i]);
                            }
                        }
                        // toCol = 0 marks the next data row as the section's first, which fixes
                        // the value-column span and the prop mapping for the whole section.
                        toCol = 0;
                        frCol = -1;
                        readComps = 2;
                    }
                    else if (readComps == 1)
                    {
                        //Read distribution parameters
                        while (row.Count <= toCol) row.Add("");
                        // Distribution names are compared upper-cased; a repeated name keeps the
                        // first definition and the later row is ignored.
                        it = row[0].ToUpperInvariant();
                        bool found = false;
                        for (int i = 0; i < distsL.Count; i++)
                        {
                            if (distsL[i].name == it) found = true;
                        }
                        if (found) continue;

                        MolModelDist dist = new MolModelDist(it);
                        // Type text must be exactly GAMMA, or start with UNIF, ALTER, SCALE or
                        // DISCRETE; anything else leaves dType as the MolModelDist constructor set
                        // it.
                        it = row[locType].ToUpperInvariant();
                        if (it == "GAMMA") dist.dType = DistType.Gamma;
                        else if (it.StartsWith("UNIF")) dist.dType = DistType.Uniform;
                        else if (it.StartsWith("ALTER")) dist.dType = DistType.Alter;
                        else if (it.StartsWith("SCALE")) dist.dType = DistType.Scale;
                        else if (it.StartsWith("DISCRETE")) dist.dType = DistType.Discrete;

                        // A RANGE cell holds both bounds split at its first hyphen, e.g. "5-20"
                        // gives lRange 5 and uRange 20, and text with no hyphen leaves both unset.
                        // Without a RANGE column, RANGEL and RANGEU are parsed separately; with
                        // neither, the range is untouched.
                        if (locCentral >= 0)
                        {
                            it = row[locCentral].ToUpperInvariant();
                            int i1 = it.IndexOf('-');
                            if (i1 >= 0)
                            {
                                dist.lRange = int.Parse(it.Substring(0, i1));
                                dist.uRange = int.Parse(it.Substring(i1 + 1));
                            }
                        }
                        else if (locLow >= 0)
                        {
                            dist.lRange = int.Parse(row[locLow], invariantCulture);
                            dist.uRange = int.Parse(row[locHigh], invariantCulture);
                        }
                        // Blank cells fall back to loc -1 and p1, p2 of 0. locLoc, locP1 and locP2
                        // are indexed directly, so the DISTNAME header must name those columns.
                        it = row[locLoc].ToUpperInvariant();
                        dist.loc = string.IsNullOrEmpty(it) ? -1 : int.Parse(it, invariantCulture);
                        it = row[locP1].ToUpperInvariant();
                        dist.p1 = string.IsNullOrEmpty(it) ? 0 : double.Parse(it, invariantCulture);
                        it = row[locP2].ToUpperInvariant();
                        dist.p2 = string.IsNullOrEmpty(it) ? 0 : double.Parse(it, invariantCulture);

                        distsL.Add(dist);
                    }
                    else if (readComps == 2 && toCol == 0)
                    {//If this is lump based readComps =2 and prop name read in i.e., row readComps <>0 & toCol 0

                        // First data row of a component section. frCol becomes the first filled
                        // column after column 1 and toCol the last filled one, so cells [C1, 3, ,
                        // 5, 7] give frCol 3 and toCol 4. Column 1 holds the row's lead value and
                        // is never a property.
                        for (int i = 1; i < row.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(row[i]) && i > 1 && frCol == -1) frCol = i;
                            if (!string.IsNullOrEmpty(row[i])) toCol = i;
                        }
                        // props[0] is a -1 slot pairing with g[0]. props[k] for k >= 1 is the
                        // dists index of the property in column frCol + k - 1, or distsL.Count
                        // when no distribution has that name. With frCol 3 and toCol 4 the array
                        // has 3 slots.
                        props = new int[toCol - frCol + 2];
                        // The section lists are created before the component lookup, so a section
                        // whose first row names an unknown component still yields a MolModelGen1,
                        // possibly with no components.
                        comps = new List<int>();
                        genvals = new List<int[]>();

                        props[0] = -1;
                        for (int i = frCol; i <= toCol; i++)
                        {
                            it = propList[i - 1].ToUpperInvariant();
                            int prop = 0;
                            for (; prop < distsL.Count; prop++)
                            {
                                if (it == distsL[prop].name) { break; }
                            }
                            props[i - frCol + 1] = prop;
                        }
                        while (row.Count <= toCol) row.Add("");
                        string name = row[0];
                        it = row[0].ToUpperInvariant();
                        // Rows naming no known component are skipped. The span and props fixed
                        // above still govern the rest of the section, because toCol is now
                        // nonzero.
                        int iComp = MolModelSignal.FindComp(it);
                        if (iComp < 0)
                            continue;
                        int[] g = new int[toCol - frCol + 2];
                        // g mirrors props: g[0] is column 1 parsed as an integer, and a blank
                        // there throws on this first row. Each value column holds its integer, or
                        // -999 when blank, so [C1, 3, , 5, 7] gives g = {3, 5, 7}.
                        g[0] = int.Parse(row[1].ToUpperInvariant(), invariantCulture);

                        for (int i = frCol; i <= toCol; i++)
                        {
                            //After the properties, will be the values for the gens
                            it = row[i].ToUpperInvariant();
                            g[i - frCol + 1] = -999;
                            // A column 1 value starting with -1 flags the component for exclusion.
                            // The id is added once per value column and again for each value cell
                            // starting with -1, so duplicates are expected and removed later by
                            // the dictionary.
                            if (row[1].StartsWith("-1"))
                            {
                                tmpCompIDCol.Add(row[0].ToUpperInvariant().Trim().ToString());
                            }

                            if (!string.IsNullOrEmpty(it))
                            {
                                g[i - frCol + 1] = int.Parse(it, invariantCulture);
                                if (row[i].StartsWith("-1"))
                                {
                                    tmpCompIDCol.Add(row[0].ToUpperInvariant().Trim().ToString());
                                }
                                if (props[i - frCol + 1] < 0 || props[i - frCol + 1] >= distsL.Count)
                                    continue;
                                MolModelDist dist = distsL[props[i - frCol + 1]];
                            }
                        }

                        // Component index and values are appended in step, so comps[k] and
                        // genvals[k] describe the same row.
                        comps.Add(iComp);
                        genvals.Add(g);
                    }
                    else if (readComps == 2)
                    {//If this is Gens then readComps =2 and prop name not read in i.e., row readComps <>0 & toCol 0

                        while (row.Count <= toCol) row.Add("");
                        string name = row[0];
                        // Later rows reuse frCol, toCol and props from the section's first row;
                        // cells past toCol are ignored and short rows are padded to toCol.
                        it = row[0].ToUpperInvariant();
                        int iComp = MolModelSignal.FindComp(it);
                        if (iComp < 0)
                            continue;
                        int[] g = new int[toCol - frCol + 2];

                        // Unlike the first row, a blank column 1 here leaves g[0] at 0 instead of
                        // throwing.
                        if (!string.IsNullOrEmpty(row[1].ToUpperInvariant()))
                        {
                            g[0] = int.Parse(row[1].ToUpperInvariant(), invariantCulture);
                        }

                        for (int i = frCol; i <= toCol; i++)
                        {
                            //After the properties, will be the values for the gens
                            it = row[i].ToUpperInvariant();
                            if (row[1].StartsWith("-1"))
                            {
                                tmpCompIDCol.Add(row[0].ToUpperInvariant().Trim().ToString());
                            }
                            g[i - frCol + 1] = -999;

                            if (!string.IsNullOrEmpty(it))
                            {
                                g[i - frCol + 1] = int.Parse(it, invariantCulture);
                                if (row[i].StartsWith("-1"))
                                {
                                    tmpCompIDCol.Add(row[0].ToUpperInvariant().Trim().ToString());
                                }

                                if (props[i - frCol + 1] < 0 || props[i - frCol + 1] >= distsL.Count)
                                    continue;
                                MolModelDist dist = distsL[props[i - frCol + 1]];
                            }
                        }
                        // Rows are appended in file order, keeping comps and genvals
                        // index-aligned.
                        comps.Add(iComp);
                        genvals.Add(g);
                    }
                }

                //write final flatten lists
                if (comps != null)
                {
                    // End of file closes the last open component section the same way a new header
                    // does.
                    int[] vComps = comps.ToArray();
                    int[][] vGen = genvals.ToArray();

                    gensL.Add(new MolModelGen1(props, vComps, vGen));
                    props = null;
                    comps = null;
                    genvals = null;
                }

                // dists and gens are replaced only after the whole file has parsed. nDist was
                // already zeroed, so counts read during a load are 0.
                dists = distsL.ToArray();
                nDist = dists.Length;

                gens = gensL.ToArray();
                nGen = gens.Length;
                string[] genExclusionListForCompIdDict = tmpCompIDCol.ToArray();
                // The flagged ids are handed to the MolModelGenExclusionList1 constructor.
                genExclusionList.Add(new MolModelGenExclusionList1(genExclusionListForCompIdDict));

                //there are duplicates cell names in the excel file for the compIDexcluded
                if (MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary == null)
                    MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary = new Dictionary<string, string>();

                // Ids from the static compIDExcludedFromMolModelGen list go into the shared
                // dictionary with the id as both key and value. TryGetValue makes repeats
                // harmless, and nothing in these methods clears the dictionary, so entries from
                // earlier loads remain.
                foreach (string value in MolModelGenExclusionList1.compIDExcludedFromMolModelGen)
                {
                    string values;
                    var key = value;
                    if (!MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary.TryGetValue(key, out values))
                    {
                        MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary.Add(key, value);
                    }
                }
            }
            // Mappings are built only after a parse that found the file. Each later mapping takes
            // the earlier results, so the pure and lump mappings must precede the structure
            // mapping, and that must precede the ARM segment mapping.
            var mbreactorPureMap = MolModelToMBReactors.CreateMBReactorPureComponentMapping();
            var mbreactorLumpMap = MolModelToMBReactors.CreateMBReactorLumpComponentMapping();
            var mbreactorStructMap = MolModelToMBReactors.CreateMBReactorStructureMapping(mbreactorPureMap, mbreactorLumpMap);
            var mbreactorARMMap = MolModelToMBReactors.CreateMBReactorARMSegmentMapping(mbreactorStructMap);
            // Recording the version last means the cache check counts the load as done only after
            // every step succeeded.
            LoadedMolModelGenVersion = DefaultMolModelGenVersion;
        }

        /// <summary>
        /// Returns early when the requested version was the last loaded and nDist is not -1.
        /// Because of that, an earlier load of the same version that found no distributions still
        /// counts as cached. Otherwise every table is rebuilt for the requested version.
        /// </summary>
        public static void LoadMolModelGenCSV(string afamSelectedVersion)
        {
            if (nDist >= 0 && LoadedMolModelGenVersion == afamSelectedVersion) return;
            // As in the parameterless overload, zeroed before the loaders can throw.
            nDist = 0;

            try
            {
                // Both loaders get the same version string as the CSV opened below.
                MolModelSignal.LoadMolModelSignalCSV(afamSelectedVersion);
                MolModelToMBReactors.LoadMolModelToMBReactorMapCSV(afamSelectedVersion);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("MOLECULAR LIBRARY FAILED TO LOAD (MolModelPure.csv) :", ex);
            }

            int npure = MolModelSignal.NumberPure();
            int ntype = MolModelSignal.NumberType();

            //Retrieve the MolModelGen.csv file contents
            Stream inputForCSVFile;
            // An empty version opens the unversioned MolModelGen.csv, the same file the
            // parameterless overload reads; any other string selects that version's file.
            if (afamSelectedVersion == "")
                inputForCSVFile = MolModelZip.OpenFile("MolModelGen.csv");
            else
                inputForCSVFile = MolModelZip.OpenFile("MolModelGen.csv", afamSelectedVersion);

            if (inputForCSVFile == null)
            {
                Trace.WriteLine("Unable to find MolModelGen.csv in MolecularBased.zip");
                return;
            }

            //The first reading of the csv file is to create the MolModelGenResources for each assay property
            using (CsvFileReader reader = new CsvFileReader(inputForCSVFile))
            {
                // Parsing from here follows the same states, column rules and -999 blanks as the
                // parameterless overload.
                int readComps = 0;
                CsvRow row = new CsvRow();

                int locType = -1, locLow = -1, locHigh = -1, locCentral = -1, locP1 = -1, locP2 = -1, locLoc = -1;
                int frCol = locLoc, toCol = -1;
                List<string> propList = new List<string>();

                List<MolModelDist> distsL = new List<MolModelDist>();
                List<MolModelGen1> gensL = new List<MolModelGen1>();
                List<MolModelGenExclusionList1> genExclusionList = new List<MolModelGenExclusionList1>();
                int[] props = null;
                List<int> comps = null;
                List<int[]> genvals = null;
                List<string> tmpCompIDCol = new List<string>();

                var invariantCulture = CultureInfo.InvariantCulture;
                while (reader.ReadRow(row))
                {
                    if (row.Count < 1 || (row[0] == "")) continue;

                    string it = row[0].ToUpperInvariant();

                    if (readComps > 0 && (it.StartsWith("DISTNAME") || it.Equals("COMPS ID")))
                    {
                        if (comps != null)
                        {
                            int[] vComps = comps.ToArray();
                            int[][] vGen = genvals.ToArray();

                            gensL.Add(new MolModelGen1(props, vComps, vGen));
                            props = null;
                            comps = null;
                            genvals = null;
                        }
                    }

                    if (it.StartsWith("DISTNAME"))
                    {
                        //Set which column is distname
                        for (int i = 0; i < row.Count; i++)
                        {
                            it = row[i].ToUpperInvariant();
                            if (it.StartsWith("DISTTYPE")) locType = i;
                            else if (it.StartsWith("RANGEL")) locLow = i;
                            else if (it.StartsWith("RANGEU")) locHigh = i;
                            else if (it.Equals("RANGE")) locCentral = i;
                            else if (it.StartsWith("LOC")) locLoc = i;
                            else if (it.StartsWith("SCALE") || it.EndsWith("P1")) locP1 = i;
                            else if (it.StartsWith("SHAPE") || it.EndsWith("P2")) locP2 = i;
                        }
                        readComps = 1;
                        toCol = locP2;
                    }
                    else if (it.Equals("COMPS ID"))
                    {
                        //Read the list of prop names (this requires setting it to: IF (distname .NE. '') THEN .. )
                        if (propList.Count == 0)
                        {
                            for (int i = 1; i < row.Count; i++)
                            {
                                if (!string.IsNullOrEmpty(row[i])) propList.Add(row[i]);
                            }
                        }
                        toCol = 0;
                        frCol = -1;
                        readComps = 2;
                    }
                    else if (readComps == 1)
                    {
                        //Read distribution parameters
                        while (row.Count <= toCol) row.Add("");
                        it = row[0].ToUpperInvariant();
                        bool found = false;
                        for (int i = 0; i < distsL.Count; i++)
                        {
                            if (distsL[i].name == it) found = true;
                        }
                        if (found) continue;

                        MolModelDist dist = new MolModelDist(it);
                        it = row[locType].ToUpperInvariant();
                        if (it == "GAMMA") dist.dType = DistType.Gamma;
                        else if (it.StartsWith("UNIF")) dist.dType = DistType.Uniform;
                        else if (it.StartsWith("ALTER")) dist.dType = DistType.Alter;
                        else if (it.StartsWith("SCALE")) dist.dType = DistType.Scale;
                        else if (it.StartsWith("DISCRETE")) dist.dType = DistType.Discrete;

                        if (locCentral >= 0)
                        {
                            it = row[locCentral].ToUpperInvariant();
                            int i1 = it.IndexOf('-');
                            if (i1 >= 0)
                            {
                                dist.lRange = int.Parse(it.Substring(0, i1));
                                dist.uRange = int.Parse(it.Substring(i1 + 1));
                            }
                        }
                        else if (locLow >= 0)
                        {
                            dist.lRange = int.Parse(row[locLow], invariantCulture);
                            dist.uRange = int.Parse(row[locHigh], invariantCulture);
                        }
                        it = row[locLoc].ToUpperInvariant();
                        dist.loc = string.IsNullOrEmpty(it) ? -1 : int.Parse(it, invariantCulture);
                        it = row[locP1].ToUpperInvariant();
                        dist.p1 = string.IsNullOrEmpty(it) ? 0 : double.Parse(it, invariantCulture);
                        it = row[locP2].ToUpperInvariant();
                        dist.p2 = string.IsNullOrEmpty(it) ? 0 : double.Parse(it, invariantCulture);

                        distsL.Add(dist);
                    }
                    else if (readComps == 2 && toCol == 0)
                    {//If this is lump based readComps =2 and prop name read in i.e., row readComps <>0 & toCol 0

                        // First-row span rule: frCol is the first filled column after column 1 and
                        // toCol the last filled one.
                        for (int i = 1; i < row.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(row[i]) && i > 1 && frCol == -1) frCol = i;
                            if (!string.IsNullOrEmpty(row[i])) toCol = i;
                        }
                        props = new int[toCol - frCol + 2];
                        comps = new List<int>();
                        genvals = new List<int[]>();

                        props[0] = -1;
                        for (int i = frCol; i <= toCol; i++)
                        {
                            it = propList[i - 1].ToUpperInvariant();
                            int prop = 0;
                            for (; prop < distsL.Count; prop++)
                            {
                                if (it == distsL[prop].name) { break; }
                            }
                            props[i - frCol + 1] = prop;
                        }
                        while (row.Count <= toCol) row.Add("");
                        string name = row[0];
                        it = row[0].ToUpperInvariant();
                        int iComp = MolModelSignal.FindComp(it);
                        if (iComp < 0)
                            continue;
                        int[] g = new int[toCol - frCol + 2];
                        // A blank column 1 on a section's first row throws here, as in the
                        // parameterless overload.
                        g[0] = int.Parse(row[1].ToUpperInvariant(), invariantCulture);

                        for (int i = frCol; i <= toCol; i++)
                        {
                            //After the properties, will be the values for the gens
                            it = row[i].ToUpperInvariant();
                            g[i - frCol + 1] = -999;
                            if (row[1].StartsWith("-1"))
                            {
                                tmpCompIDCol.Add(row[0].ToUpperInvariant().Trim().ToString());
                            }

                            if (!string.IsNullOrEmpty(it))
                            {
                                g[i - frCol + 1] = int.Parse(it, invariantCulture);
                                if (row[i].StartsWith("-1"))
                                {
                                    tmpCompIDCol.Add(row[0].ToUpperInvariant().Trim().ToString());
                                }
                                if (props[i - frCol + 1] < 0 || props[i - frCol + 1] >= distsL.Count)
                                    continue;
                                MolModelDist dist = distsL[props[i - frCol + 1]];
                            }
                        }

                        comps.Add(iComp);
                        genvals.Add(g);
                    }
                    else if (readComps == 2)
                    {//If this is Gens then readComps =2 and prop name not read in i.e., row readComps <>0 & toCol 0

                        while (row.Count <= toCol) row.Add("");
                        string name = row[0];
                        it = row[0].ToUpperInvariant();
                        int iComp = MolModelSignal.FindComp(it);
                        if (iComp < 0)
                            continue;
                        int[] g = new int[toCol - frCol + 2];

                        // Later rows leave g[0] at 0 when column 1 is blank.
                        if (!string.IsNullOrEmpty(row[1].ToUpperInvariant()))
                        {
                            g[0] = int.Parse(row[1].ToUpperInvariant(), invariantCulture);
                        }

                        for (int i = frCol; i <= toCol; i++)
                        {
                            //After the properties, will be the values for the gens
                            it = row[i].ToUpperInvariant();
                            if (row[1].StartsWith("-1"))
                            {
                                tmpCompIDCol.Add(row[0].ToUpperInvariant().Trim().ToString());
                            }
                            g[i - frCol + 1] = -999;

                            if (!string.IsNullOrEmpty(it))
                            {
                                g[i - frCol + 1] = int.Parse(it, invariantCulture);
                                if (row[i].StartsWith("-1"))
                                {
                                    tmpCompIDCol.Add(row[0].ToUpperInvariant().Trim().ToString());
                                }

                                if (props[i - frCol + 1] < 0 || props[i - frCol + 1] >= distsL.Count)
                                    continue;
                                MolModelDist dist = distsL[props[i - frCol + 1]];
                            }
                        }
                        comps.Add(iComp);
                        genvals.Add(g);
                    }
                }

                //write final flatten lists
                if (comps != null)
                {
                    int[] vComps = comps.ToArray();
                    int[][] vGen = genvals.ToArray();

                    gensL.Add(new MolModelGen1(props, vComps, vGen));
                    props = null;
                    comps = null;
                    genvals = null;
                }

                // Tables are swapped in only after the full parse.
                dists = distsL.ToArray();
                nDist = dists.Length;

                gens = gensL.ToArray();
                nGen = gens.Length;
                string[] genExclusionListForCompIdDict = tmpCompIDCol.ToArray();
                genExclusionList.Add(new MolModelGenExclusionList1(genExclusionListForCompIdDict));

                //there are duplicates cell names in the excel file for the compIDexcluded
                if (MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary == null)
                    MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary = new Dictionary<string, string>();

                // Exclusion ids are merged into the shared dictionary without duplicates.
                foreach (string value in MolModelGenExclusionList1.compIDExcludedFromMolModelGen)
                {
                    string values;
                    var key = value;
                    if (!MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary.TryGetValue(key, out values))
                    {
                        MolModelGenExclusionList1.compIDExcludedFromMolModelGenDictionary.Add(key, value);
                    }
                }
            }
            var mbreactorPureMap = MolModelToMBReactors.CreateMBReactorPureComponentMapping();
            var mbreactorLumpMap = MolModelToMBReactors.CreateMBReactorLumpComponentMapping();
            var mbreactorStructMap = MolModelToMBReactors.CreateMBReactorStructureMapping(mbreactorPureMap, mbreactorLumpMap);
            var mbreactorARMMap = MolModelToMBReactors.CreateMBReactorARMSegmentMapping(mbreactorStructMap);
            // Stores the requested string as given, so an empty version is recorded as empty
            // rather than as DefaultMolModelGenVersion.
            LoadedMolModelGenVersion = afamSelectedVersion;
        }

        /// <summary>
        /// Case-insensitive lookup returning the last matching index or -1; parsing drops duplicate
        /// names, so at most one entry matches. It never triggers a load, so before one it returns
        /// -1 because nDist is -1 or 0.
        /// </summary>
        public static int FindDist(string name)
        {
            int ret = -1;
            name = name.ToUpperInvariant();
            for (int i = 0; i < nDist; i++)
                if (name == dists[i].name)
                    ret = i;
            return ret;
        }

        public static MolModelDist[] CopyDists()
        {
            // Loads the default tables only when none are held. It does not compare versions, so
            // whatever version is loaded gets copied, and a load that finds no file yields an
            // empty array.
            if (!(nDist > 0))
            {
                LoadMolModelGenCSV();
            }

            // Each element comes from DoClone into a new array, so callers can change the array
            // without touching the cached dists.
            MolModelDist[] ret = new MolModelDist[nDist];
            for (int i = 0; i < nDist; i++)
                ret[i] = dists[i].DoClone();
            return ret;
        }

        /// <summary>
        /// Reloads when nothing is held or a different version is loaded, then copies as the
        /// parameterless overload does.
        /// </summary>
        public static MolModelDist[] CopyDists(string afamSelectedVersion)
        {
            if (!(nDist > 0) || LoadedMolModelGenVersion != afamSelectedVersion)
            {
                LoadMolModelGenCSV(afamSelectedVersion);
            }

            MolModelDist[] ret = new MolModelDist[nDist];
            for (int i = 0; i < nDist; i++)
                ret[i] = dists[i].DoClone();
            return ret;
        }
    }
}
