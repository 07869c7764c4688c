/*
 * Works on assay tables whose cuts are temperature ranges: it writes the microcut table to a CSV
 * file, keeps one chain of end-to-end cuts and deletes every other cut, reports cuts nested inside
 * other cuts, and derives weight yields from volume yields and densities.
 * GetNonoverlapMergedRawData fills a named table from MergedRawData and passes it to
 * RemoveOverlappingCuts, which asks RemoveOverlappingCutsList for the cuts outside the chosen
 * chain and then deletes them. Three recursive helpers share one neighbour rule, under which two
 * cuts touch when one's upper temperature is within AFAMPreDefineValue.TempTol of the other's
 * lower temperature. IsContiguous asks whether any path reaches an edge, GetContiguousChainLength
 * counts steps along the first path it finds, and GetCutList collects the cuts of the longest
 * path. A direction of 0 walks downward toward the lowest lower temperature and 1 walks upward
 * toward the highest upper temperature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Globalization;
using BelneLia.TorroRex.Infrastructure;
// Propcalc uses commmon dll's from Infrastructure interface

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Dump out a microcut csv file that can be imported into Excel.  Include mol/reg and the where suffix, where:
        /// mol=IAfamAssay.MolecularCharacterization
        /// reg=!IAfamAssay.MolecularCharacterization
        /// </summary>
        public void DumpMicroCuts(IAfamAssay assay, bool bMolMethod, string where)
        {
            // The MicroCutFile environment variable both switches the dump on and supplies the
            // base file name; when it is unset, "0", or "false" in any casing, nothing is written.
            string fn = System.Environment.GetEnvironmentVariable("MicroCutFile");
            if (fn == null || fn == "0" || fn.ToUpperInvariant () == "FALSE") return;

            // A trailing ".csv" in any casing is stripped so the Mol/Reg and where suffixes land
            // before the extension, e.g. "cuts.CSV" with a molecular assay and where "After"
            // becomes "cutsMolAfter.csv".
            if (fn.ToUpperInvariant().EndsWith(".CSV"))
                fn = fn.Substring(0, fn.Length - 4);

            // Invariant culture always writes a period as the decimal separator, so the numbers
            // read back the same on any locale.
            CultureInfo ci = CultureInfo.InvariantCulture;
            string tempFile = fn + (bMolMethod ? "Mol" : "Reg") + where + ".csv";
            try
            {
                // The using block disposes the writer on exit, including when a row write throws.
                using (CsvFileWriter writer = new CsvFileWriter(tempFile))
                {
                    //Write out tcbp values as headers.
                    CsvRow lowerCutRow = new CsvRow();
                    // The two header rows give each column one cut, holding its lower and upper
                    // temperature in SI units.
                    CsvRow upperCutRow = new CsvRow();

                    lowerCutRow.Add("Initial Temperature (C)");
                    upperCutRow.Add("Final Temperature (C)");

                    // Headers come from Cuts.Cuts, while value columns are indexed
                    // 0..Cuts.Length-1, so column j of a value row lines up with header column j
                    // only when both give the cuts in the same order.
                    foreach (IAfamCutDescription c in assay.MicroCuts.Cuts.Cuts)
                    {
                        lowerCutRow.Add(c.LowerTemperature.ValueSI.ToString(ci));
                        upperCutRow.Add(c.UpperTemperature.ValueSI.ToString(ci));
                    }

                    writer.WriteRow(lowerCutRow);
                    writer.WriteRow(upperCutRow);

                    // One row per property instance; the indexer is [cut, property], so i picks
                    // the property and j picks the cut.
                    for (int i = 0; i < assay.MicroCuts.Properties.Length; i++)
                    {
                        IAfamPropertyInstance description = assay.MicroCuts.Properties[i];
                        CsvRow csvRow = new CsvRow();
                        int cutValueCount = 0;

                        // A trailing asterisk marks properties whose GenerateMicrocut flag is off.
                        if (description.Property.GenerateMicrocut)
                            csvRow.Add(description.Description);
                        else
                            csvRow.Add(description.Description + "*");

                        for (int j = 0; j < assay.MicroCuts.Cuts.Length; j++)
                        {
                            // Null cells, Empty-typed cells and cells holding FEMPTY are all
                            // written as blank fields, so every later value keeps its column
                            // position.
                            if (assay.MicroCuts[j, i] == null || assay.MicroCuts[j, i].VType == AfamValueType.Empty ||
                                (assay.MicroCuts[j, i].ValueSI == FEMPTY))
                                csvRow.Add("");
                            else
                            {
                                cutValueCount++;
                                csvRow.Add(assay.MicroCuts[j, i].ValueSI.ToString(ci));
                            }
                        }

                        // A row with only blanks is skipped, so a property with no values in any
                        // cut does not appear in the file.
                        if (cutValueCount > 0)
                            writer.WriteRow(csvRow);
                    }
                }
            }
            catch (Exception e)
            {
                // Let tie catch blocks above get this one.
                throw e;
            }
        }

        /// <summary>
        /// Returns the table that the last call to GetNonoverlapMergedRawData stored in the field.
        /// </summary>
        public IAfamPropertiesForCutsTable GetNonoverlapMergedRawDataTable()
        {
            return NonoverlapMergedRawData;
        }

        /// <summary>
        /// It creates a non-overlapping merging data from rawdata.
        /// </summary>
        /// <param name="assay"></param>
        public void GetNonoverlapMergedRawData(IAfamAssay assay)
        {
            // The table is kept in namedRawDataCuts under this fixed name, so repeated calls reuse
            // the same table instead of creating another.
            string nonOverlappingCuts = "NonOverLappingCuts";

            if (assay.namedRawDataCuts.ContainsKey(nonOverlappingCuts))
                NonoverlapMergedRawData = assay.namedRawDataCuts[nonOverlappingCuts];
            else
                NonoverlapMergedRawData = assay.CreatePropertiesForCutsTable(nonOverlappingCuts);

            // If creation returns null, the field stays null and no merge or pruning happens.
            if (NonoverlapMergedRawData == null)
                return;

            // The merge runs before pruning, so the chain choice sees the merged cut set and its
            // yield values.
            NonoverlapMergedRawData.MergeAndOverwrite(assay.MergedRawData);
            RemoveOverlappingCuts(NonoverlapMergedRawData);
        }

        /// <summary>
        /// Return a List of cuts that are not part of the longest contiguous cut chain
        /// </summary>
        /// <param name="cuts">List of AfamCutDescriptions, can be empty</param>
        /// <returns></returns>
        public List<IAfamCutDescription> RemoveOverlappingCutsList(IEnumerable<IAfamCutDescription> cuts,
            IAfamPropertiesForCutsTable inTable = null)
        {
            // The result lists the cuts to delete, not the ones to keep. The input is enumerated
            // several times, so it must give the same sequence each time.
            try
            {
                List<IAfamCutDescription> outCuts = new List<IAfamCutDescription>();
                SortedList TmpLowerSortedList = new SortedList();
                SortedList TmpUpperSortedList = new SortedList();

                // With one cut nothing is removed. With two cuts the shorter one is returned, and
                // on equal length the second. Example: [100,200] and [150,400] have lengths 100
                // and 250, so the first is returned.
                if (cuts.Count() == 1)
                {
                    return outCuts;
                }
                else if (cuts.Count() == 2)
                {
                    double cutLen1 = cuts.ElementAt(0).UpperTemperature.ValueSI - cuts.ElementAt(0).LowerTemperature.ValueSI;
                    double cutLen2 = cuts.ElementAt(1).UpperTemperature.ValueSI - cuts.ElementAt(1).LowerTemperature.ValueSI;

                    if (cutLen2 > cutLen1)
                        outCuts.Add(cuts.ElementAt(0));
                    else
                        outCuts.Add(cuts.ElementAt(1));

                    return outCuts;
                }
                                
                List<IAfamCutDescription> TmpArrayList;
                List<IAfamCutDescription> noStrttFbpList;
                List<IAfamCutDescription> noEndIbpList;
                List<IAfamCutDescription> overlappingCutsList;

                // The loop below sorts cuts three ways. Cuts with an open upper bound ("greater
                // than") and open lower bound ("less than"), and the single IBP-to-FBP cut, are
                // skipped and never join a chain. Cuts whose span is no wider than TempTol go to
                // overlappingCutsList. All others become chain candidates.
                TmpArrayList = new List<IAfamCutDescription>(); 
                noStrttFbpList = new List<IAfamCutDescription>();
                noEndIbpList = new List<IAfamCutDescription>();
                overlappingCutsList = new List<IAfamCutDescription>();

                // This section will find the largest contiguous cut group and the largest contiguous cut group will be divided into two subgroups. 
                // Finally, the better subgroup will be left with out considering normal cut length and let's call it as core group.
                // Largest contiguous cut group: It is a group of cuts that are contiguous with each other. 
                // The temperature of each cut is greater than or equivalent to previous cut and less than or equal to next cut in the group.

                foreach (IAfamCutDescription c in cuts)
                {
                    // IBP
                    if (c.UpperTemperature.VType == AfamValueType.Temperature &&
                        c.UpperTemperature.Relationship == AfamRelative.GreaterThen &&
                        c.LowerTemperature.VType == AfamValueType.Temperature &&
                        c.LowerTemperature.Relationship == AfamRelative.LessThen)
                    {
                        // Do nothing, so it keep going.
                    }
                    else if (c.UpperTemperature.ValueSI == FBP && c.LowerTemperature.ValueSI == IBP)
                        continue;
                    else if (c.UpperTemperature.ValueSI - AFAMPreDefineValue.TempTol <= c.LowerTemperature.ValueSI)
                    {
                        // It need to remove it.
                        overlappingCutsList.Add(c);
                    }
                    else
                    {
                        // The sorted lists are keyed by temperature and keep only the first cut
                        // for a repeated key; they are used only to read the lowest and highest
                        // keys.
                        TmpArrayList.Add(c);
                        if (!TmpLowerSortedList.ContainsKey(c.LowerTemperature.ValueSI))
                            TmpLowerSortedList.Add(c.LowerTemperature.ValueSI, c);

                        if (!TmpUpperSortedList.ContainsKey(c.UpperTemperature.ValueSI))
                            TmpUpperSortedList.Add(c.UpperTemperature.ValueSI, c);
                    }
                }

                // With no candidates left, an empty list is returned and nothing is deleted.
                if (TmpLowerSortedList.Count == 0)
                    return outCuts;

                // Get the edge values.
                double edgeLower = (double)TmpLowerSortedList.GetKey(0);
                // SortedList keeps its keys in ascending order, so key 0 is the lowest lower
                // temperature and the last key is the highest upper temperature; these are the two
                // ends a kept chain is walked toward.
                double edgeUpper = (double)TmpUpperSortedList.GetKey(TmpUpperSortedList.Count - 1);

                // Find the cuts that are NOT STARTING FROM FBP
                double maxLowerContig = -123456;
                // A candidate that cannot chain down to edgeLower goes to noStrttFbpList;
                // maxLowerContig tracks the highest upper temperature among those that can, and
                // stays at its sentinel if none can. Example with [0,10], [10,20], [20,30],
                // [5,25]: [5,25] has no cut ending at 5, so it is listed, and maxLowerContig
                // becomes 30.
                foreach (IAfamCutDescription c in TmpArrayList)
                {
                    if (!IsContiguous(TmpArrayList, c, edgeLower, 0))
                        noStrttFbpList.Add(c);
                    else
                    {
                        if (maxLowerContig < c.UpperTemperature.ValueSI)
                            maxLowerContig = c.UpperTemperature.ValueSI;
                    }
                }

                // Find the cuts that are NOT ENDING AT IBP
                double minUpperContig = 123456;
                // Mirror of the pass above toward edgeUpper: minUpperContig is the lowest lower
                // temperature among cuts that chain up to the top. In the example, [5,25] has no
                // cut starting at 25, and minUpperContig becomes 0.
                foreach (IAfamCutDescription c in TmpArrayList)
                {
                    if (!IsContiguous(TmpArrayList, c, edgeUpper, 1))
                        noEndIbpList.Add(c);
                    else
                    {
                        if (minUpperContig > c.LowerTemperature.ValueSI)
                            minUpperContig = c.LowerTemperature.ValueSI;
                    }
                }

                // Find the cuts that are present in both lists..
                foreach (IAfamCutDescription c in TmpArrayList)
                {
                    // Only cuts that reach neither end count as overlapping, and the loop after
                    // this one takes them out of the candidates; in the example that is [5,25].
                    if (noStrttFbpList.Contains(c) && noEndIbpList.Contains(c))
                        overlappingCutsList.Add(c);
                }

                // ** Overlapping Cuts List **
                foreach (IAfamCutDescription c in overlappingCutsList)
                    TmpArrayList.Remove(c);

                // Start candidates are cuts that begin at minUpperContig or end at maxLowerContig,
                // within TempTol; in the example these are [0,10] and [20,30].
                List<IAfamCutDescription> withinMinMaxCtngncList = new List<IAfamCutDescription>();
                foreach (IAfamCutDescription c in TmpArrayList)
                {
                    if (Math.Abs(c.LowerTemperature.ValueSI - minUpperContig) <= AFAMPreDefineValue.TempTol)
                        withinMinMaxCtngncList.Add(c);
                    else if (Math.Abs(c.UpperTemperature.ValueSI - maxLowerContig) <= AFAMPreDefineValue.TempTol)
                        withinMinMaxCtngncList.Add(c);
                }

                IAfamCutDescription edges = null;
                List<IAfamCutDescription> longestFirstList = new List<IAfamCutDescription>();
                IAfamCutDescription longestFirstCut = null;

                // Find a cut that will help me to get to the FBP cut if I go along the temperature 
                // in Faster order - the maximum no of cuts covering the whole temperature range
                //
                int maxLength = -1;
                foreach (IAfamCutDescription c in withinMinMaxCtngncList)
                {
                    // The strict comparison keeps the first of equal lengths and never picks a cut
                    // that returns -1 (no path), so longestFirstCut stays null when no candidate
                    // reaches edgeLower. Example: [20,30] gives 2 steps and [0,10] gives 0, so
                    // [20,30] is chosen.
                    int contigLength = GetContiguousChainLength(TmpArrayList, c, 0, edgeLower, 0);
                    if (contigLength > maxLength)
                    {
                        maxLength = contigLength;
                        longestFirstCut = c;
                    }
                }

                IAfamCutDescription longestLastCut1 = null;
                int maxLength1 = -1;
                foreach (IAfamCutDescription c in withinMinMaxCtngncList)
                {
                    // The same selection toward edgeUpper: [0,10] gives 2 steps and [20,30] gives
                    // 0, so [0,10] is chosen.
                    int contigLength = GetContiguousChainLength(TmpArrayList, c, 0, edgeUpper, 1);
                    if (contigLength > maxLength1)
                    {
                        maxLength1 = contigLength;
                        longestLastCut1 = c;
                    }
                }

                // When neither side has a start cut, an empty list is returned and nothing is
                // deleted.
                if (longestFirstCut == null && longestLastCut1 == null)
                    return outCuts;
                else if (longestFirstCut == null && longestLastCut1 != null)
                {
                    edges = longestLastCut1;  //This edges will be used to build contiguous cut list

                    // With only one side found, GetCutList walks from that start cut to its edge
                    // and collects the cuts it passes.
                    GetCutList(TmpArrayList, edges, longestFirstList, edgeUpper, 1, edgeUpper, edgeLower);
                }
                else if (longestFirstCut != null && longestLastCut1 == null)
                {
                    edges = longestFirstCut;

                    GetCutList(TmpArrayList, edges, longestFirstList, edgeLower, 0, edgeUpper, edgeLower);
                }
                else
                {
                    // len1 is the span from edgeLower to the lower-side start cut's upper end;
                    // len2 is the span from the upper-side start cut's lower end to edgeUpper. In
                    // the example both are 30.
                    double len1 = longestFirstCut.UpperTemperature.ValueSI - edgeLower;
                    double len2 = edgeUpper - longestLastCut1.LowerTemperature.ValueSI;

                    List<IAfamCutDescription> longestFirstList1 = new List<IAfamCutDescription>();
                    List<IAfamCutDescription> longestLastList1 = new List<IAfamCutDescription>();

                    // Both candidate chains are built and completed with their start cut here,
                    // only so their yields can be compared.
                    GetCutList(TmpArrayList, longestFirstCut, longestFirstList1, edgeLower, 0, edgeUpper, edgeLower);
                    GetCutList(TmpArrayList, longestLastCut1, longestLastList1, edgeUpper, 1, edgeUpper, edgeLower);

                    longestFirstList1.Add(longestFirstCut);
                    longestLastList1.Add(longestLastCut1);

                    double edgeLen = (len1 > len2) ? 55 : 45;
                    double nonedgeLen = (len1 > len2) ? 45 : 55;

                    // With a table, the scores become each chain's summed yield from ListCutYield,
                    // e.g. 62 for the lower chain and 38 for the upper.
                    if (inTable != null)
                    {
                        edgeLen = ListCutYield(inTable, longestFirstList1);
                        nonedgeLen = ListCutYield(inTable, longestLastList1);
                    }

                    // With equal spans, the step counts decide which test comes first. With no
                    // table, edgeLen is 45 and nonedgeLen is 55, so both branches pick the upper
                    // chain; in the example maxLength and maxLength1 are both 2, and the upper
                    // chain from [0,10] is kept.
                    if (len1 == len2)
                    {
                        if (maxLength1 <= maxLength)
                        {
                            if (edgeLen > 50 || nonedgeLen < 50)
                            {
                                edges = longestFirstCut;
                                GetCutList(TmpArrayList, edges, longestFirstList, edgeLower, 0, edgeUpper, edgeLower);
                            }
                            else
                            {
                                edges = longestLastCut1;
                                GetCutList(TmpArrayList, edges, longestFirstList, edgeUpper, 1, edgeUpper, edgeLower);
                            }
                        }
                        else
                        {
                            if (nonedgeLen > 50 || edgeLen < 50)
                            {
                                edges = longestLastCut1;
                                GetCutList(TmpArrayList, edges, longestFirstList, edgeUpper, 1, edgeUpper, edgeLower);
                            }
                            else
                            {
                                edges = longestFirstCut;
                                GetCutList(TmpArrayList, edges, longestFirstList, edgeLower, 0, edgeUpper, edgeLower);
                            }
                        }
                    }
                    else if (len1 > len2)
                    {
                        // The lower span is longer, so the lower chain is kept unless its yield is
                        // at most 50 while the other's is at least 50.
                        if (edgeLen > 50 || nonedgeLen < 50)
                        {
                            edges = longestFirstCut;
                            GetCutList(TmpArrayList, edges, longestFirstList, edgeLower, 0, edgeUpper, edgeLower);
                        }
                        else
                        {
                            edges = longestLastCut1;
                            GetCutList(TmpArrayList, edges, longestFirstList, edgeUpper, 1, edgeUpper, edgeLower);
                        }
                    }
                    else
                    {
                        // The upper span is longer, so the upper chain is kept unless its yield is
                        // at most 50 while the other's is at least 50.
                        if (nonedgeLen > 50 || edgeLen < 50)
                        {
                            edges = longestLastCut1;
                            GetCutList(TmpArrayList, edges, longestFirstList, edgeUpper, 1, edgeUpper, edgeLower);
                        }
                        else
                        {
                            edges = longestFirstCut;
                            GetCutList(TmpArrayList, edges, longestFirstList, edgeLower, 0, edgeUpper, edgeLower);
                        }
                    }
                }

                // GetCutList never adds its own start cut, so it is appended here, and
                // longestFirstList now holds the whole kept chain.
                longestFirstList.Add(edges);

                // There are bad cuts which are not part of contiguous cut groups.
                // We need to append them also for the consideration of entire cut group.
                foreach (IAfamCutDescription c in cuts)
                {
                    bool foundIt = false;
                    foreach (IAfamCutDescription c1 in longestFirstList)
                    {
                        // Because the operands are interface-typed, == compares references here.
                        // Every input cut outside the chain is returned, including the skipped,
                        // degenerate and overlapping ones; in the example the result is [5,25].
                        if (c1 == c)
                        {
                            foundIt = true;
                            break;
                        }
                    }

                    if (!foundIt)
                        outCuts.Add(c);
                }

                return outCuts;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Removes the cuts that are not part of the best contiguous cut group from the table.
        /// </summary>
        /// <param name="inTable"></param>
        public void RemoveOverlappingCuts(IAfamPropertiesForCutsTable inTable)
        {
            try
            {
                // The removal list is built in full before any RemoveCut call, so deleting never
                // changes the sequence being examined. Passing inTable lets yields decide between
                // the two chains.
                IAfamCutSet cuts = inTable.Cuts;

                List<IAfamCutDescription> cutList = RemoveOverlappingCutsList(cuts.Cuts, inTable);

                foreach (IAfamCutDescription c in cutList)
                    cuts.RemoveCut(c);
            }
            catch (Exception e)
            {
                // Let tie catch blocks above get this one.
                throw e;
            }
        }

        /// <summary>
        /// Sums CutYieldByVol and CutYieldByWt separately over the given cuts, using only the first
        /// instance of each property, and returns the larger sum. It returns 0 when neither
        /// property exists. Example: sums of 48 and 52 give 52.
        /// </summary>
        public double ListCutYield(IAfamPropertiesForCutsTable table, List<IAfamCutDescription> list)
        {
            double cutLenYield = 0;
            double cutLenVol = 0;

            if (table.Properties.PropertyInstancesForProperty("CutYieldByVol").Count() > 0)
            {
                IAfamPropertyInstance afamPropInst = table.Properties.PropertyInstancesForProperty("CutYieldByVol").First();
                foreach (IAfamCutDescription c in list)
                {
                    // Null cells, Empty-typed cells and cells holding FEMPTY add nothing to the
                    // sum.
                    if (table[c, afamPropInst] != null && table[c, afamPropInst].VType != AfamValueType.Empty &&
                        (table[c, afamPropInst].ValueSI != FEMPTY))
                        cutLenYield += table[c, afamPropInst].ValueSI;
                }
            }

            if (table.Properties.PropertyInstancesForProperty("CutYieldByWt").Count() > 0)
            {
                IAfamPropertyInstance afamPropInst = table.Properties.PropertyInstancesForProperty("CutYieldByWt").First();
                foreach (IAfamCutDescription c in list)
                {
                    if (table[c, afamPropInst] != null && table[c, afamPropInst].VType != AfamValueType.Empty &&
                        (table[c, afamPropInst].ValueSI != FEMPTY))
                        cutLenVol += table[c, afamPropInst].ValueSI;
                }
             }


            return Math.Max(cutLenVol, cutLenYield);
        }



        /// <summary>
        /// This function search cuts which may be overlapped, and remove them to there another cut list.
        /// </summary>
        /// <param name="inCutList">input list of cuts</param>
        /// <param name="nooverlapCutList">output cut list from input without overlapping cut</param>
        /// <param name="OverlapCutA">overlapping cut ArrayList, each element in ArrayList is one cut list.   </param>
        /// <returns></returns>
        public bool GetOverlappingCuts(List<IAfamCutDescription> inCutList, List<IAfamCutDescription> nooverlapCutList, ArrayList OverlapCutA)
        {
            // Returns false as soon as a cut is open-bounded, is the IBP-to-FBP cut, or has upper
            // at or below lower, or when any cut fails to chain down to the lowest temperature.
            // The output lists are only appended to, never cleared, and they gain nothing on a
            // false return.
            try
            {
                SortedList TmpLowerSortedList = new SortedList();
                SortedList TmpUpperSortedList = new SortedList();

                List<IAfamCutDescription> TmpArrayList = new List<IAfamCutDescription>();

                Dictionary<int, double> lowerDict = new Dictionary<int, double>();
                Dictionary<int, double> higherDict = new Dictionary<int, double>();

                double TmpLower = 0.0, TmpUpper = 0.0;
                int i = 0;

                foreach (IAfamCutDescription c in inCutList)
                {
                    // IBP
                    if (c.UpperTemperature.VType == AfamValueType.Temperature &&
                        c.UpperTemperature.Relationship == AfamRelative.GreaterThen &&
                        c.LowerTemperature.VType == AfamValueType.Temperature &&
                        c.LowerTemperature.Relationship == AfamRelative.LessThen)
                    {
                        return false;
                    }

                    TmpUpper = c.UpperTemperature.ValueSI;
                    TmpLower = c.LowerTemperature.ValueSI;

                    // FBP, IBP
                    if (TmpUpper == FBP && TmpLower == IBP)
                        return false;

                    if (TmpUpper <= TmpLower)
                    {
                        return false;
                    }
                    else
                    {
                        TmpArrayList.Add(c);
                        // The key i is the cut's position in TmpArrayList, so lowerDict and
                        // higherDict act as parallel arrays indexed like the list.
                        lowerDict.Add(i, TmpLower);
                        higherDict.Add(i, TmpUpper);

                        i++;

                        if (!TmpLowerSortedList.ContainsKey(c.LowerTemperature.ValueSI))
                            TmpLowerSortedList.Add(c.LowerTemperature.ValueSI, c);

                        if (!TmpUpperSortedList.ContainsKey(c.UpperTemperature.ValueSI))
                            TmpUpperSortedList.Add(c.UpperTemperature.ValueSI, c);
                    }
                }

                // Get the edge values.
                double edgeLower = (double)TmpLowerSortedList.GetKey(0);
                // An empty input list makes GetKey(0) throw, and the catch block rethrows the
                // exception.
                double edgeUpper = (double)TmpUpperSortedList.GetKey(TmpUpperSortedList.Count - 1);

                // Check whether the cuts chain is from FBP to IBP
                foreach (IAfamCutDescription c in TmpArrayList)
                {
                    // Unlike RemoveOverlappingCutsList, a single cut that cannot reach the bottom
                    // makes the whole check fail.
                    if (!IsContiguous(TmpArrayList, c, edgeLower, 0))
                    {
                        return false;
                    }
                }

                //overlapping cut detection
                int TmpArraySize = TmpArrayList.Count;
                // isOverlapcut flags a cut that contains another cut; isContainingOverlapcut flags
                // the cut being contained.
                int[] isOverlapcut = new int[TmpArraySize];
                int[] isContainingOverlapcut = new int[TmpArraySize];

                double lowerA = 0, lowerB = 0, higherA = 0, higherB = 0;

                i = 0;
                // overwrite the value for overlap detection
                for (int j = 0; j < TmpArraySize; j++)
                {
                    isOverlapcut[j] = 0;
                    isContainingOverlapcut[j] = 0;
                }

                for (int j = 0; j < TmpArraySize; j++)
                {
                    lowerA = lowerDict[j];
                    higherA = higherDict[j];

                    List<IAfamCutDescription> overlapArray = new List<IAfamCutDescription>();

                    i = 0;

                    for (int n = 0; n < TmpArraySize; n++)
                    {
                        if (j == n) continue;

                        lowerB = lowerDict[n];
                        higherB = higherDict[n];

                        // B counts as inside A when lowerB >= lowerA and higherB <= higherA,
                        // bounds included; two identical ranges therefore contain each other and
                        // are both flagged both ways.
                        if (lowerB < lowerA)
                            continue;
                        else if (higherB > higherA)
                            continue;
                        else
                        {
                            // i counts the cuts found inside A, so A is added once as the head of
                            // its group, followed by each cut inside it.
                            if (i == 0) overlapArray.Add(TmpArrayList[j]);

                            overlapArray.Add(TmpArrayList[n]);
                            i++;

                            isContainingOverlapcut[n] = 1;
                            isOverlapcut[j] = 1;
                        }
                    }

                    // One group per containing cut. Example: [0,100], [0,50], [50,100] gives the
                    // single group [0,100], [0,50], [50,100], because neither half contains the
                    // other.
                    if (overlapArray.Count() > 0)
                        OverlapCutA.Add(overlapArray);
                }

                for (int j = 0; j < TmpArraySize; j++)
                {
                    // Only cuts that neither contain nor sit inside another cut count as
                    // non-overlapping; in the example above that list stays empty.
                    if (isContainingOverlapcut[j] == 0 && isOverlapcut[j] == 0)
                        nooverlapCutList.Add(TmpArrayList[j]);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

            return true;
        }

        /// <summary>
        /// This function returns longest cut group.
        /// </summary>
        /// <param name="allCutList">List of AnalyzerCutDescription, this list is a container for all the cut class objects used for describing the cuts within a microcut</param>
        /// <param name="ct">single AnalyzerCutDescription object</param>
        /// <param name="longestList">List of AnalyzerCutDescription return value.</param>
        /// <param name="edge">edge temperature</param>
        /// <param name="fwdOrbkd">0 if forward, 1 if backward</param>
        /// <param name="maxFbp">maxFbp</param>
        /// <param name="minIbp">minIbp</param>
        public void GetCutList(List<IAfamCutDescription> allCutList, IAfamCutDescription ct, List<IAfamCutDescription> longestList,
                 double edge, int fwdOrbkd, double maxFbp, double minIbp)
        {
            try
            {
                List<IAfamCutDescription> idenCVList = new List<IAfamCutDescription>();
                IAfamCutDescription iCutA = null;

                // Use less than equal to allow for rounding problems.
                for (int i = 0; i < allCutList.Count; i++)
                {
                    IAfamCutDescription c = allCutList[i];
                    // Direction 0 looks for cuts ending where ct begins (the step down); direction
                    // 1 looks for cuts starting where ct ends (the step up). iCutA starts as the
                    // last match found.
                    if (fwdOrbkd == 0 && Math.Abs(c.UpperTemperature.ValueSI - ct.LowerTemperature.ValueSI) <= AFAMPreDefineValue.TempTol)
                    {
                        iCutA = c;
                        idenCVList.Add(c);
                    }
                    else if (fwdOrbkd == 1 && Math.Abs(c.LowerTemperature.ValueSI - ct.UpperTemperature.ValueSI) <= AFAMPreDefineValue.TempTol)
                    {
                        iCutA = c;
                        idenCVList.Add(c);
                    }
                }

                // Among the neighbours, the one with the longest chain wins. Length is measured to
                // minIbp (down) or maxFbp (up), while edge decides where to stop; every caller
                // passes the same values. If all neighbours return -1, iCutA keeps the last match.
                int length = -1;
                foreach (IAfamCutDescription c in idenCVList)
                {
                    if (fwdOrbkd == 1)
                    {
                        int contigLength = GetContiguousChainLength(allCutList, c, 0, maxFbp, 1);
                        if (contigLength > length)
                        {
                            length = contigLength;
                            iCutA = c;
                        }
                    }
                    else if (fwdOrbkd == 0)
                    {
                        int contigLength = GetContiguousChainLength(allCutList, c, 0, minIbp, 0);
                        if (contigLength > length)
                        {
                            length = contigLength;
                            iCutA = c;
                        }
                    }
                }

                if (iCutA != null)
                    longestList.Add(iCutA);

                /* If we are at the edge, stop trying to get the next cut*/
                if (iCutA == null) return;

                // The walk stops once the chosen cut touches the edge; otherwise it recurses, one
                // level per collected cut.
                if (fwdOrbkd == 0 && Math.Abs(iCutA.LowerTemperature.ValueSI - edge) <= AFAMPreDefineValue.TempTol) return;

                if (fwdOrbkd == 1 && Math.Abs(iCutA.UpperTemperature.ValueSI - edge) <= AFAMPreDefineValue.TempTol) return;

                GetCutList(allCutList, iCutA, longestList, edge, fwdOrbkd, maxFbp, minIbp);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Counts the neighbour steps from ct to the edge, returning 0 when ct already touches the
        /// edge and -1 when the walk stalls. Example: from [20,30] downward to edge 0 over [10,20]
        /// and [0,10] it returns 2.
        /// </summary>
        public int GetContiguousChainLength(List<IAfamCutDescription> allCutList, IAfamCutDescription ct, int length,
                double edge, int fwdOrbkd)
        {
            try
            {
                // Use less than equal to allow for rounding problems.
                if (fwdOrbkd == 0 && Math.Abs(ct.LowerTemperature.ValueSI - edge) <= AFAMPreDefineValue.TempTol)
                    return 0;
                else if (fwdOrbkd == 1 && Math.Abs(ct.UpperTemperature.ValueSI - edge) <= AFAMPreDefineValue.TempTol)
                    return 0;


                IAfamCutDescription iCutA = null;
                for (int i = 0; i < allCutList.Count; i++)
                {
                    IAfamCutDescription iCut = allCutList[i];
                    // Only the first matching neighbour is followed, so with branching cuts the
                    // count reflects that one path, unlike IsContiguous, which tries every branch.
                    if (fwdOrbkd == 0 && Math.Abs(iCut.UpperTemperature.ValueSI - ct.LowerTemperature.ValueSI) <= AFAMPreDefineValue.TempTol)
                    {
                        iCutA = iCut;
                        length++;
                        break;
                    }
                    else if (fwdOrbkd == 1 && Math.Abs(iCut.LowerTemperature.ValueSI - ct.UpperTemperature.ValueSI) <= AFAMPreDefineValue.TempTol)
                    {
                        iCutA = iCut;
                        length++;
                        break;
                    }
                }

                // No neighbour was found and the edge was not reached, so -1 signals a broken
                // chain to the callers' "> -1" selections.
                if (iCutA == null)
                    return -1;

                if (fwdOrbkd == 0 && (Math.Abs(iCutA.LowerTemperature.ValueSI - edge)) <= AFAMPreDefineValue.TempTol)
                    return length;
                else if (fwdOrbkd == 1 && (Math.Abs(iCutA.UpperTemperature.ValueSI - edge)) <= AFAMPreDefineValue.TempTol)
                    return length;

                return GetContiguousChainLength(allCutList, iCutA, length, edge, fwdOrbkd);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Tests whether a path of touching cuts leads from ct to the edge in the given direction,
        /// trying every branching neighbour recursively.
        /// </summary>
        public bool IsContiguous(List<IAfamCutDescription> allList, IAfamCutDescription ct, double edge, int fwdOrbkd)
        {
            try
            {
                List<IAfamCutDescription> truesList;

                // A cut already at the bottom (IBP or edge) counts as contiguous only if some cut
                // starts at its upper end; the top end in direction 1 mirrors this. If no such cut
                // exists, it falls through to the general search below.
                if (fwdOrbkd == 0 && (Math.Abs(ct.LowerTemperature.ValueSI - AFAMPreDefineValue.IBP) <= AFAMPreDefineValue.TempTol
                                      || Math.Abs(ct.LowerTemperature.ValueSI - edge) <= AFAMPreDefineValue.TempTol))
                {
                    for (int i = 0; i < allList.Count; i++)
                    {
                        IAfamCutDescription c = allList[i];
                        if (Math.Abs(c.LowerTemperature.ValueSI - ct.UpperTemperature.ValueSI) <= AFAMPreDefineValue.TempTol)
                            return true;
                    }
                }
                else if (fwdOrbkd == 1 && (Math.Abs(ct.UpperTemperature.ValueSI - AFAMPreDefineValue.FBP) <= AFAMPreDefineValue.TempTol ||
                                           Math.Abs(ct.UpperTemperature.ValueSI - edge) <= AFAMPreDefineValue.TempTol))
                {
                    for (int i = 0; i < allList.Count; i++)
                    {
                        IAfamCutDescription c = allList[i];
                        if (Math.Abs(c.UpperTemperature.ValueSI - ct.LowerTemperature.ValueSI) <= AFAMPreDefineValue.TempTol)
                            return true;
                    }
                }

                truesList = new List<IAfamCutDescription>();
                // Collects every neighbour one step toward the edge; with none, the cut cannot be
                // contiguous.
                for (int i = 0; i < allList.Count; i++)
                {
                    //Get the cut from the list
                    IAfamCutDescription c = allList[i];

                    /* find the cut that is contiguous to the one we are dealing with.. */
                    /* for the small temperature order, we are using upper temperature*/
                    if (fwdOrbkd == 0 && Math.Abs(c.UpperTemperature.ValueSI - ct.LowerTemperature.ValueSI) <= AFAMPreDefineValue.TempTol)
                    {
                        truesList.Add(c);
                    }
                    /* for the higher temperature order, we are using lower temperature*/
                    else if (fwdOrbkd == 1 && Math.Abs(c.LowerTemperature.ValueSI - ct.UpperTemperature.ValueSI) <= AFAMPreDefineValue.TempTol)
                    {
                        truesList.Add(c);
                    }
                }

                /* if we didn't get a single cut to start with this cut can't be contiguous.. */
                if (truesList == null || truesList.Count() == 0)
                    return false;

                bool[] outVal = new bool[truesList.Count()];
                /* walk down all the paths recursively to see if the chain gets to the FBP */
                for (int i = 0; (i < truesList.Count()); i++)
                {
                    outVal[i] = false;
                }

                for (int i = 0; (i < truesList.Count()); i++)
                {
                    // A neighbour that already touches the edge ends the search at once; otherwise
                    // its own paths are explored, and any true branch makes the result true.
                    if (fwdOrbkd == 0 && Math.Abs(truesList[i].LowerTemperature.ValueSI - edge) <= AFAMPreDefineValue.TempTol)
                        return true;

                    if (fwdOrbkd == 1 && Math.Abs(truesList[i].UpperTemperature.ValueSI - edge) <= AFAMPreDefineValue.TempTol)
                        return true;

                    outVal[i] = IsContiguous(allList, truesList[i], edge, fwdOrbkd);
                }

                if (outVal.Contains(true))
                    return true;

                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        public bool CalculateCutYieldByWt(IAfamAssay assay)
        {
            // Converts volume yields to weight percent using standard liquid density. It returns
            // false when there are no cuts, either array is missing, or the total mass is not
            // positive.
            double[] _CutYieldByVolArray_Global = GetAfamProps(assay.MicroCuts, "CutYieldByVol");
            double[] _StdLiqDensityArray_Global = GetAfamProps(assay.MicroCuts, "StdLiquidDensity");
            int row = assay.MicroCuts.Cuts.Cuts.Count();

            if (row <= 0) return false;

            double[] CutYieldByWtArray = new double[row];

            if (_CutYieldByVolArray_Global == null || _StdLiqDensityArray_Global == null)
                return false;

            double totalMass = 0.0;
            // Each cut's relative mass is its volume yield times its density; totalMass is their
            // sum.
            for (int i = 0; (i < _CutYieldByVolArray_Global.Count()); i++)
                totalMass += _CutYieldByVolArray_Global[i] * _StdLiqDensityArray_Global[i];
            if (totalMass <= 0.0)
                return false;

            // Example: volumes 50 and 50 with densities 0.7 and 0.9 give masses 35 and 45, total
            // 80, so the weight yields are 43.75 and 56.25.
            for (int i = 0; (i < _CutYieldByVolArray_Global.Count()); i++)
                CutYieldByWtArray[i] = (100.0 * _CutYieldByVolArray_Global[i] * _StdLiqDensityArray_Global[i]) / totalMass;

            int cutYieldWtIdx = -1;
            IEnumerable<IAfamPropertyInstance> tmpIEPI = null;
            tmpIEPI = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            // The values are stored only when a CutYieldByWt column exists, yet the method returns
            // true either way; each cell in that column must already exist, because it is assigned
            // directly.
            if (tmpIEPI != null && tmpIEPI.Count() > 0)
            {
                cutYieldWtIdx = assay.MicroCuts.Properties.IndexOf(tmpIEPI.First());

                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    assay.MicroCuts[i, cutYieldWtIdx].ValueSI = CutYieldByWtArray[i];
                }

            }

            return true;
        }

        public double ReCutPropertyCheckMC(IAfamAssay assay, IAfamPropertyInstance inst, IAfamCutDescription cut)
        {
            // Molecular-characterization assays use ReCutPropertyMC; all others use ReCutProperty.
            if (assay.MolecularCharacterization)
                return ReCutPropertyMC(assay, inst, cut);// mol
            else
                return ReCutProperty(assay, inst, cut);// vol
        }
    }
}
