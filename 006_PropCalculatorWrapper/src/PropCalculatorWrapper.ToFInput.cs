/*
 * Turns per-class mass-spectrometry grids from an assay into composite mass distributions, indexed
 * by carbon number and double-bond equivalent, and into per-class weight shares. Two readers
 * follow one pattern. Each splits the assay's advanced raw data by cut, reads each cut's summary
 * yields, density and molecular weight (recutting any that come back NaN), then scales every class
 * grid and adds it into caller-supplied dictionaries. Each reader makes a first pass over every
 * cut except the whole-range IBP-to-FBP cut, then a second pass over only that cut, whose grids
 * can only seed classes still absent. The volume-based reader first turns volume signals into mass
 * with a per-cell liquid density grid built from the molecule library, then normalizes each class
 * before the mass conversion.
 */
using System;
using BelneLia.TorroRex.Infrastructure;
using System.Collections.Generic;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    /// <summary>
    /// This class implements IAfamCalculateAssay interface, and is configurable through the
    /// configuration file.
    /// </summary>
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Reads weight-based class grids and adds their mass-weighted form into
        /// computedCompositeDistribution, keyed by class name. Both dictionaries are passed by ref:
        /// a null argument is replaced by a new instance that the caller then sees, and an existing
        /// dictionary is added to rather than cleared. Every grid is treated as 100 rows of carbon
        /// number by 50 columns of double-bond equivalent, as the debug header labels them, so each
        /// incoming grid must be at least that large or indexing throws.
        /// </summary>
        private bool ReadGCFIToFInput(IAfamAssay assay, ref Dictionary<string, double[,]> computedCompositeDistribution, ref Dictionary<string, double> computedClassWeightPercents)
        {
            // Set to true inside each class loop. It stays false when every cut lacks a
            // description, is skipped, or holds no class grid, and that is what the method
            // returns.
            bool FTICRModelNonNull = false;
            // Hard-coded off, so none of the StreamWriter blocks below run. Turning it on appends
            // text files named after class and cut index to the working directory.
            bool outputToFile = false;
            // The replacement instances flow back through ref, so later ContainsKey, Add and
            // indexer calls always have a dictionary to work on.
            if (computedCompositeDistribution == null)
                computedCompositeDistribution = new Dictionary<string, double[,]>();
            if (computedClassWeightPercents == null)
                computedClassWeightPercents = new Dictionary<string, double>();


            IAfamPropertiesForCutsTable RawData = assay.MergedRawData;
            List<IAfamAssayMCAdvData> processGCFIToFDatalst = OrganizeRawAdvDataByCut(assay); // Retrieve all the GCFIToFRaw data and breakdown mixed cut from different sources 
                                                                                              // The resulting list is for each cut and only include GCFIToFRaw data associated with that cut 
            Dictionary<IAfamCutDescription, double> inputCutData = GetInputSummaryDataWithCutInfo(assay, "CutYieldByWt");
            // Like the yield map above it, each map relates a cut description to one summary
            // value. The three maps are read once and then searched per cut by temperature range.
            Dictionary<IAfamCutDescription, double> inputMWData = GetInputSummaryDataWithCutInfo(assay, "MolecularWeight");
            Dictionary<IAfamCutDescription, double> inputAromData = GetInputSummaryDataWithCutInfo(assay, "AromByWt");
            // First pass: every described cut except the whole-range one, so the narrower cuts are
            // what gets summed into each class matrix.
            for (int cutiterate = 0; cutiterate < processGCFIToFDatalst.Count; cutiterate++)
            {
                if (processGCFIToFDatalst[cutiterate].CutInfo == null)//IBP-FBP cut is NULL
                    continue;
                // Bounds are compared in SI units against IBP and FBP with exact floating-point
                // equality. A cut is treated as the whole range only when both bounds match
                // exactly.
                double lowertemp = processGCFIToFDatalst[cutiterate].CutInfo.LowerTemperature.ValueSI;
                double uppertemp = processGCFIToFDatalst[cutiterate].CutInfo.UpperTemperature.ValueSI;
                if (lowertemp == IBP && uppertemp == FBP)
                    continue; // do not use this cut, just the IBP/FBP cut
                // A NaN result means the summary holds no entry for this exact range. Each such
                // value then falls back to ReCutProperty for the cut's own bounds below.
                double cutYieldByWt = FindCutTemperatureRangeInInputSummaryData(inputCutData, lowertemp, uppertemp);
                double cutmw = FindCutTemperatureRangeInInputSummaryData(inputMWData, lowertemp, uppertemp);
                double cutarom = FindCutTemperatureRangeInInputSummaryData(inputAromData, lowertemp, uppertemp);
                if (double.IsNaN(cutYieldByWt))
                {
                    IAfamPropertyInstance input909 = assay.CreatePropertyInstance("CutYieldByWt"); // sometimes input data doesn't give back the correct yield for each cut so recut it
                    cutYieldByWt = ReCutProperty(assay, input909, processGCFIToFDatalst[cutiterate].CutInfo);
                }
                if (double.IsNaN(cutmw))
                {
                    IAfamPropertyInstance input910 = assay.CreatePropertyInstance("MolecularWeight");
                    cutmw = ReCutProperty(assay, input910, processGCFIToFDatalst[cutiterate].CutInfo);
                }
                if (double.IsNaN(cutarom))
                {
                    IAfamPropertyInstance input911 = assay.CreatePropertyInstance("AromByWt");
                    cutarom = ReCutProperty(assay, input911, processGCFIToFDatalst[cutiterate].CutInfo);
                }
                // Yields arrive as percentages and become fractions, for example 25 becomes 0.25.
                // The grids below are therefore scaled by the cut's share of the assay.
                cutYieldByWt = cutYieldByWt / 100.0;
                cutarom = cutarom / 100.0;

                // Each entry pairs one molecular class name with its grid. Classes in the same cut
                // are handled independently and only meet in the shared output dictionary.
                foreach (KeyValuePair<string, double[,]> pair in processGCFIToFDatalst[cutiterate].AdvToFData)
                {
                    // Fresh buffers and a zeroed total for each class, so no value from the
                    // previous class leaks into this one's sums.
                    double[,] currentData = new double[100, 50];
                    double[,] computedData = new double[100, 50];
                    double currentClassWeightPercent = 0.0;

                    // The class name is searched for S1/S2, O1/O2 and N1/N2 to count the
                    // heteroatoms added to each molecule's mass. For example, a key containing N1
                    // and O1 gives N=1, O=1, S=0. The 1 form is tested before the 2 form, and a
                    // name with neither leaves the count at 0.
                    int currentClassS = 0; //0=NonS, 1=S1, 2=S2
                    int currentClassO = 0; //0=NonO, 1=O1, 2=O2
                    int currentClassN = 0; //0=NonN, 1=N1, 2=N2
                    if (pair.Key.Contains("S1"))
                        currentClassS = 1;
                    else if (pair.Key.Contains("S2"))
                        currentClassS = 2;
                    if (pair.Key.Contains("O1"))
                        currentClassO = 1;
                    else if (pair.Key.Contains("O2"))
                        currentClassO = 2;
                    if (pair.Key.Contains("N1"))
                        currentClassN = 1;
                    else if (pair.Key.Contains("N2"))
                        currentClassN = 2;

                    // The writer stays null unless the switch is on, and every write and Close is
                    // guarded by the same flag, so a null writer is never touched.
                    System.IO.TextWriter tw10 = null;
                    if (outputToFile)
                        tw10 = new System.IO.StreamWriter("FTICRInputCheck_Indiv_" + pair.Key.ToString().Replace("/", "") + "_" + cutiterate.ToString() + ".txt", true);
                    if (outputToFile)
                        tw10.WriteLine("Cut " + cutiterate.ToString() + ":MolecularWeight:" + cutmw + ":CutYieldByWt:" + cutYieldByWt.ToString());
                    if (outputToFile)
                        tw10.WriteLine("CN:DBE:inputMass:currentMass:MW:currentMolFrac");
                    // k walks carbon number 0 to 99 and j walks double-bond equivalent 0 to 49,
                    // matching the fixed 100 by 50 grid.
                    for (int k = 0; k < 100; k++)
                    {
                        for (int j = 0; j < 50; j++)
                        {
                            // Reciprocal molar mass of a molecule with k carbons, 2k-2j+2
                            // hydrogens and the class heteroatoms, built from the standard atomic
                            // weights of C, H, S, O and N. For k=10, j=0 and no heteroatoms the
                            // mass is 120.107 + 22 x 1.00794 = 142.282, giving about 0.007028. An
                            // S1 class adds 32.065 to the mass.
                            double cureentMolFrac = 1.0 / (k * 12.0107 + (2 * k - 2 * j + 2) * 1.00794 + currentClassS * 32.065 + currentClassO * 15.9994 + currentClassN * 14.0067);
                            // make sure to eliminate [0,0] for the N14 class as it's impossible and gives a divide by zero error for some things
                            if (k == 0)
                                cureentMolFrac = 0.0;


                            currentData[k, j] = pair.Value[k, j] * cutYieldByWt; // cut yield honestly is just a decimal so this is basically weighting the data
                            // With the 0.007028 factor above, an input cell of 0.02, a yield of
                            // 0.25 and a cut molecular weight of 200 give 0.02 x 0.25 x 0.007028 x
                            // 200, about 0.00703.
                            computedData[k, j] = cureentMolFrac * currentData[k, j] * cutmw; // convert back to mass distribution

                            if(outputToFile)
                                tw10.WriteLine(k.ToString() + ":" + j.ToString() + ":" + pair.Value[k, j].ToString() + ":" + currentData[k, j].ToString() + ":" + cureentMolFrac.ToString() + ":" + computedData[k, j].ToString());
                            // This total adds input times yield over the whole grid, including the
                            // k=0 row that the mass factor zeroes, so it is a yield-weighted share
                            // and not a mass sum.
                            currentClassWeightPercent = currentClassWeightPercent + pair.Value[k, j] * cutYieldByWt; // just for the REFINERY:C14-NH2:CLASS-FWTPCT property
                        }
                    }
                    if (outputToFile)
                        tw10.WriteLine("");
                    if (outputToFile)
                        tw10.Close();

                    // The second debug file holds the running composite for this class after this
                    // cut is added, so files for later cuts show progressively larger sums.
                    System.IO.TextWriter tw11 = null;
                    if (outputToFile)
                        tw11 = new System.IO.StreamWriter("FTICRInputCheck_" + pair.Key.ToString().Replace("/", "") + "_" + cutiterate.ToString() + ".txt", true);
                    // A class seen in an earlier cut already has a matrix, and this cut's grid is
                    // added cell by cell. The result for each class is the sum over all narrower
                    // cuts that carry it.
                    if (computedCompositeDistribution.ContainsKey(pair.Key))
                    {
                        for (int k = 0; k < 100; k++)
                        {
                            for (int j = 0; j < 50; j++)
                            {
                                computedCompositeDistribution[pair.Key][k, j] = computedCompositeDistribution[pair.Key][k, j] + computedData[k, j]; // just a matrix addition
                                if (outputToFile)
                                    tw11.WriteLine(k.ToString() + ":" + j.ToString() + ":" + computedCompositeDistribution[pair.Key][k, j].ToString());
                            }
                        }
                    }
                    else
                    {
                        // On a class's first appearance a zero matrix is stored and the same
                        // addition runs, leaving the matrix equal to this cut's grid.
                        double[,] newArray = new double[100, 50];
                        computedCompositeDistribution.Add(pair.Key, newArray); // this doesn't actually work if the key already exsists so that's why it's done differently in b4
                        for (int k = 0; k < 100; k++)
                        {
                            for (int j = 0; j < 50; j++)
                            {
                                computedCompositeDistribution[pair.Key][k, j] = computedCompositeDistribution[pair.Key][k, j] + computedData[k, j];// just a matrix addition
                                if(outputToFile)
                                    tw11.WriteLine(k.ToString() + ":" + j.ToString() + ":" + computedCompositeDistribution[pair.Key][k, j].ToString());
                            }
                        }
                    }
                    if (outputToFile)
                        tw11.Close();

                    if (lowertemp == IBP && uppertemp == FBP)
                    {
                        if (computedClassWeightPercents.ContainsKey(pair.Key))
                        {
                            computedClassWeightPercents[pair.Key] = currentClassWeightPercent; // unmerged/undiagonalized
                        }
                        else
                        {
                            double zero = 0;
                            computedClassWeightPercents.Add(pair.Key, zero);
                            computedClassWeightPercents[pair.Key] = currentClassWeightPercent; // unmerged/undiagonalized
                        }
                    }
                    FTICRModelNonNull = true;
                }


            }
            // Second pass: only the whole-range cut, with the same scaling but using that cut's
            // own yield and molecular weight.
            for (int cutiterate = 0; cutiterate < processGCFIToFDatalst.Count; cutiterate++)
            {
                if (processGCFIToFDatalst[cutiterate].CutInfo == null)//IBP-FBP cut is NULL
                    continue;
                double lowertemp = processGCFIToFDatalst[cutiterate].CutInfo.LowerTemperature.ValueSI;
                double uppertemp = processGCFIToFDatalst[cutiterate].CutInfo.UpperTemperature.ValueSI;
                // This test is the exact negation of the first pass's skip, so each described cut
                // is handled by exactly one of the two passes.
                if (lowertemp != IBP || uppertemp != FBP)
                    continue; // only use this cut
                // Values are looked up afresh for the whole range. A NaN falls back to
                // ReCutProperty just as in the first pass.
                double cutYieldByWt = FindCutTemperatureRangeInInputSummaryData(inputCutData, lowertemp, uppertemp);
                double cutmw = FindCutTemperatureRangeInInputSummaryData(inputMWData, lowertemp, uppertemp);
                double cutarom = FindCutTemperatureRangeInInputSummaryData(inputAromData, lowertemp, uppertemp);
                if (double.IsNaN(cutYieldByWt))
                {
                    IAfamPropertyInstance input909 = assay.CreatePropertyInstance("CutYieldByWt");// sometimes input data doesn't give back the correct yield for each cut so recut it
                    cutYieldByWt = ReCutProperty(assay, input909, processGCFIToFDatalst[cutiterate].CutInfo);
                }
                if (double.IsNaN(cutmw))
                {
                    IAfamPropertyInstance input910 = assay.CreatePropertyInstance("MolecularWeight");
                    cutmw = ReCutProperty(assay, input910, processGCFIToFDatalst[cutiterate].CutInfo);
                }
                if (double.IsNaN(cutarom))
                {
                    IAfamPropertyInstance input911 = assay.CreatePropertyInstance("AromByWt");
                    cutarom = ReCutProperty(assay, input911, processGCFIToFDatalst[cutiterate].CutInfo);
                }
                // Same percent-to-fraction step as in the first pass, for example a whole-range
                // yield of 95 becomes 0.95.
                cutYieldByWt = cutYieldByWt / 100.0;
                cutarom = cutarom / 100.0;

                foreach (KeyValuePair<string, double[,]> pair in processGCFIToFDatalst[cutiterate].AdvToFData)
                {
                    double[,] currentData = new double[100, 50];
                    double[,] computedData = new double[100, 50];
                    double currentClassWeightPercent = 0.0;


                    int currentClassS = 0; //0=NonS, 1=S1, 2=S2
                    int currentClassO = 0; //0=NonO, 1=O1, 2=O2
                    int currentClassN = 0; //0=NonN, 1=N1, 2=N2
                    if (pair.Key.Contains("S1"))
                        currentClassS = 1;
                    else if (pair.Key.Contains("S2"))
                        currentClassS = 2;
                    if (pair.Key.Contains("O1"))
                        currentClassO = 1;
                    else if (pair.Key.Contains("O2"))
                        currentClassO = 2;
                    if (pair.Key.Contains("N1"))
                        currentClassN = 1;
                    else if (pair.Key.Contains("N2"))
                        currentClassN = 2;

                    System.IO.TextWriter tw10 = null;
                    if (outputToFile)
                        tw10 = new System.IO.StreamWriter("FTICRInputCheck_Indiv_" + pair.Key.ToString().Replace("/", "") + "_" + cutiterate.ToString() + ".txt", true);
                    if (outputToFile)
                        tw10.WriteLine("Cut " + cutiterate.ToString() + ":MolecularWeight:" + cutmw + ":CutYieldByWt:" + cutYieldByWt.ToString());
                    if (outputToFile)
                        tw10.WriteLine("CN:DBE:inputMass:currentMass:MW:currentMolFrac");

                    for (int k = 0; k < 100; k++)
                    {
                        for (int j = 0; j < 50; j++)
                        {
                            // Same reciprocal molar mass as the first pass. The atomic weights and
                            // class parsing appear in four places in this file, and a change to
                            // one has to be repeated in the others to keep results consistent.
                            double cureentMolFrac = 1.0 / (k * 12.0107 + (2 * k - 2 * j + 2) * 1.00794 + currentClassS * 32.065 + currentClassO * 15.9994 + currentClassN * 14.0067);
                            // make sure to eliminate [0,0] for the N14 class as it's impossible and gives a divide by zero error for some things
                            if (k == 0)
                                cureentMolFrac = 0.0;


                            currentData[k, j] = pair.Value[k, j] * cutYieldByWt; // cut yield honestly is just a decimal so this is basically weighting the data
                            computedData[k, j] = cureentMolFrac * currentData[k, j] * cutmw; // convert back to mass distribution

                            if (outputToFile)
                                tw10.WriteLine(k.ToString() + ":" + j.ToString() + ":" + pair.Value[k, j].ToString() + ":" + currentData[k, j].ToString() + ":" + cureentMolFrac.ToString() + ":" + computedData[k, j].ToString());
                            // The whole-range share is the plain sum of input times yield, taken
                            // before any molar-mass factor. For example, a grid summing to 0.4
                            // with a 0.95 yield gives 0.38.
                            currentClassWeightPercent = currentClassWeightPercent + pair.Value[k, j] * cutYieldByWt; // just for the REFINERY:C14-NH2:CLASS-FWTPCT property
                        }
                    }
                    if (outputToFile)
                        tw10.WriteLine("");
                    if (outputToFile)
                        tw10.Close();


                    System.IO.TextWriter tw11 = null;
                    if (outputToFile)
                        tw11 = new System.IO.StreamWriter("FTICRInputCheck_" + pair.Key.ToString().Replace("/", "") + "_" + cutiterate.ToString() + ".txt", true);
                    // A class already filled by the narrower cuts keeps its summed matrix
                    // unchanged. The whole-range grid is stored only for classes that no earlier
                    // cut supplied.
                    if (computedCompositeDistribution.ContainsKey(pair.Key))
                    {

                    }
                    else
                    {
                        double[,] newArray = new double[100, 50];
                        computedCompositeDistribution.Add(pair.Key, newArray); // this doesn't actually work if the key already exsists so that's why it's done differently in b4
                        for (int k = 0; k < 100; k++)
                        {
                            for (int j = 0; j < 50; j++)
                            {
                                computedCompositeDistribution[pair.Key][k, j] = computedCompositeDistribution[pair.Key][k, j] + computedData[k, j];// just a matrix addition
                                if (outputToFile)
                                    tw11.WriteLine(k.ToString() + ":" + j.ToString() + ":" + computedCompositeDistribution[pair.Key][k, j].ToString());
                            }
                        }
                    }
                    if (outputToFile)
                        tw11.Close();
                    // Every cut reaching this loop has these bounds, so the class share from the
                    // whole range is written here for each class. It overwrites any value the
                    // caller passed for that key.
                    if (lowertemp == IBP && uppertemp == FBP)
                    {
                        if (computedClassWeightPercents.ContainsKey(pair.Key))
                        {
                            computedClassWeightPercents[pair.Key] = currentClassWeightPercent; // unmerged/undiagonalized
                        }
                        else
                        {
                            // Adding zero and then assigning ends in the same state as adding the
                            // value directly.
                            double zero = 0;
                            computedClassWeightPercents.Add(pair.Key, zero);
                            computedClassWeightPercents[pair.Key] = currentClassWeightPercent; // unmerged/undiagonalized;
                        }
                    }
                    FTICRModelNonNull = true;
                }
            }
            // True once at least one class grid from any described cut has been processed.
            return FTICRModelNonNull;
        }



        /// <summary>
        /// Volume-based counterpart to the weight-based reader. Each cut's class grids are volume
        /// signals, turned into weight-like grids through per-cell standard liquid densities,
        /// normalized per class, then converted with the same molar-mass factor. Matrices first
        /// gather in cut-local dictionaries and are added into computedCompositeDistribution only
        /// after normalization. Class weight fractions are written only from the whole-range cut,
        /// which again runs last and only seeds classes still absent.
        /// </summary>
        private bool ReadNOISEToFInput(IAfamAssay assay, ref Dictionary<string, double[,]> computedCompositeDistribution, ref Dictionary<string, double> computedClassWeightPercents)
        {
            // Debug output depends on the MicroCutFile environment variable. The value must be
            // set, must not be "0" or FALSE in any letter case, and must contain the letter A once
            // upper-cased. So "ALL" or "a" turn it on, while "TRUE", "1" or an unset variable
            // leave it off.
            bool Print2File = false;
            string wayOutput = Environment.GetEnvironmentVariable("MicroCutFile");
            if(wayOutput != null)
            {
                if (wayOutput != "0" && wayOutput.ToUpperInvariant() != "FALSE" && wayOutput.ToUpperInvariant().Contains("A"))
                    Print2File = true;
            }
            // Set to true by each class grid read. It is the only source of the return value.
            bool NonNull = false;
            if (computedCompositeDistribution == null)
                computedCompositeDistribution = new Dictionary<string, double[,]>();
            if (computedClassWeightPercents == null)
                computedClassWeightPercents = new Dictionary<string, double>();

            IAfamPropertiesForCutsTable RawData = assay.MergedRawData;
            List<IAfamAssayMCAdvData> processNOISEToFVolDatalst = OrganizeRawAdvDataByCut(assay); // Retrieve all the GCFIToFRaw data and breakdown mixed cut from different sources, 
                                                                                                  // The resulting list is for each cut and only include FDS data associated with that cut


            Dictionary<IAfamCutDescription, double> inputCutData = GetInputSummaryDataWithCutInfo(assay, "CutYieldByVol");
            // Four summary maps are read once: yield by volume, standard liquid density, yield by
            // weight and molecular weight. Each is searched per cut by temperature range.
            Dictionary<IAfamCutDescription, double> inputdensityData = GetInputSummaryDataWithCutInfo(assay, "StdLiquidDensity");
            Dictionary<IAfamCutDescription, double> inputWTData = GetInputSummaryDataWithCutInfo(assay, "CutYieldByWt");
            Dictionary<IAfamCutDescription, double> inputMWData = GetInputSummaryDataWithCutInfo(assay, "MolecularWeight");


            // First pass over every described cut except the whole-range one, mirroring the
            // weight-based reader.
            for (int cutiterate = 0; cutiterate < processNOISEToFVolDatalst.Count; cutiterate++)
            {
                if (processNOISEToFVolDatalst[cutiterate].CutInfo == null) //IBP-FBP cut is NULL
                    continue;
                double lowertemp = processNOISEToFVolDatalst[cutiterate].CutInfo.LowerTemperature.ValueSI;
                double uppertemp = processNOISEToFVolDatalst[cutiterate].CutInfo.UpperTemperature.ValueSI;
                if (lowertemp == IBP && uppertemp == FBP)
                    continue; // do not use this cut, since that's an integration of the cuts individually done in a weird way
                // Cut-local collections hold class matrices and class totals for this cut only, so
                // the normalization further down sees one cut at a time.
                Dictionary<string, double[,]> normalizeDisturbComputedCompositeDistribution = new Dictionary<string, double[,]>();
                Dictionary<string, double[,]> currentComputedCompositeDistribution = new Dictionary<string, double[,]>();
                Dictionary<string, double> currentClassWeightPercentsMatrix = new Dictionary<string, double>();

                double cutYieldByVol = FindCutTemperatureRangeInInputSummaryData(inputCutData, lowertemp, uppertemp); // Retrieve current cut's yield by vol %
                double density = FindCutTemperatureRangeInInputSummaryData(inputdensityData, lowertemp, uppertemp);
                double cutYieldByWt = FindCutTemperatureRangeInInputSummaryData(inputWTData, lowertemp, uppertemp);
                double cutmw = FindCutTemperatureRangeInInputSummaryData(inputMWData, lowertemp, uppertemp);
                // Each NaN lookup is replaced by ReCutProperty for the cut's own bounds, one
                // property at a time, before any arithmetic uses it.
                if (double.IsNaN(cutYieldByVol))
                {
                    IAfamPropertyInstance input902 = assay.CreatePropertyInstance("CutYieldByVol");// sometimes input data doesn't give back the correct yield for each cut so recut it
                    cutYieldByVol = ReCutProperty(assay, input902, processNOISEToFVolDatalst[cutiterate].CutInfo);
                }
                if (double.IsNaN(density))
                {
                    IAfamPropertyInstance input903 = assay.CreatePropertyInstance("StdLiquidDensity");
                    density = ReCutProperty(assay, input903, processNOISEToFVolDatalst[cutiterate].CutInfo);
                }
                if (double.IsNaN(cutYieldByWt))
                {
                    IAfamPropertyInstance input906 = assay.CreatePropertyInstance("CutYieldByWt");
                    cutYieldByWt = ReCutProperty(assay, input906, processNOISEToFVolDatalst[cutiterate].CutInfo);
                }
                if (double.IsNaN(cutmw))
                {
                    IAfamPropertyInstance input907 = assay.CreatePropertyInstance("MolecularWeight");
                    cutmw = ReCutProperty(assay, input907, processNOISEToFVolDatalst[cutiterate].CutInfo);
                }
                // Both yields become fractions, for example 12.5 vol% becomes 0.125. Density and
                // molecular weight stay as read.
                cutYieldByVol = cutYieldByVol / 100.0;
                cutYieldByWt = cutYieldByWt / 100.0;

                foreach (KeyValuePair<string, double[,]> pair in processNOISEToFVolDatalst[cutiterate].NOISEToFVolData)
                {
                    double[,] currentData = new double[100, 50];
                    double[,] computedStdLiquidDensityMatrix = CreateStdLiquidDensityMatrix(pair.Key); // fill in the std liquid density matrix for
                                                                                                      // all the different types of molecules in the database
                    double[,] computedData = new double[100, 50];
                    double currentComputedCompositeDistributionTemp = 0.0;
                    double currentClassWeightPercent = 0.0;

                    int currentClassS = 0; //0=NonS, 1=S1, 2=S2
                    int currentClassO = 0; //0=NonO, 1=O1, 2=O2
                    int currentClassN = 0; //0=NonN, 1=N1, 2=N2
                    if (pair.Key.Contains("S1"))
                        currentClassS = 1;
                    else if (pair.Key.Contains("S2"))
                        currentClassS = 2;
                    if (pair.Key.Contains("O1"))
                        currentClassO = 1;
                    else if (pair.Key.Contains("O2"))
                        currentClassO = 2;
                    if (pair.Key.Contains("N1"))
                        currentClassN = 1;
                    else if (pair.Key.Contains("N2"))
                        currentClassN = 2;

                    // Debug writer, null unless Print2File is set. Every write and the Close check
                    // the flag first.
                    System.IO.TextWriter tw10 = null;
                    if (Print2File)
                        tw10 = new System.IO.StreamWriter("FTICRInputCheck_Indiv_" + pair.Key.ToString().Replace("/", "") + "_" + cutiterate.ToString() + ".txt", true);
                    if (Print2File)
                        tw10.WriteLine("Cut " + cutiterate.ToString() + ":MolecularWeight:" + cutmw + ":CutYieldByVol:" + cutYieldByVol.ToString()); // included the mw and cut yeild by vol for individual debugging
                    if (Print2File)
                        tw10.WriteLine("CN:DBE:inputVolume:totalComputedVolume:signalStdLiquidDensity:computedMass");
                    // Loop bounds come from the density grid, which CreateStdLiquidDensityMatrix
                    // always returns as 100 by 50, so the input grid must be at least that large.
                    for (int k = 0; k < computedStdLiquidDensityMatrix.GetLength(0); k++)
                    {
                        for (int j = 0; j < computedStdLiquidDensityMatrix.GetLength(1); j++)
                        {
                            // Cells with no library molecule carry the 111.11 marker and are
                            // skipped. currentData and computedData stay zero there, even when the
                            // signal is nonzero.
                            if (computedStdLiquidDensityMatrix[k, j] == 111.11) //in CreateStdLiquidDensityMatrix 111.11 = no data
                            {

                            }
                            else
                            {
                                currentData[k, j] = pair.Value[k, j] * cutYieldByVol; // this is I decimal but works like a percent
                                currentComputedCompositeDistributionTemp = currentComputedCompositeDistributionTemp + pair.Value[k, j] * cutYieldByVol;
                                // Volume signal times molecule density, divided by the cut's bulk
                                // density and volume yield. For example, signal 0.02, cell density
                                // 0.85, cut density 0.9 and yield 0.2 give 0.02 x 0.85 / 0.9 /
                                // 0.2, about 0.0944. A zero density or yield makes the cell
                                // infinite or NaN.
                                computedData[k, j] = pair.Value[k, j] * computedStdLiquidDensityMatrix[k, j] / density / cutYieldByVol; // invert from NOISE to F to distribution of molecular classes; [input_cut_volume(same as component_volume in summary, where is cut_volume?)]+[molecule_volume_density(template)]+[real_standard_liquid_density(summary, from smear)]/[total_computed_volume(sum_all)]
                                currentClassWeightPercent = currentClassWeightPercent + pair.Value[k, j] * computedStdLiquidDensityMatrix[k, j] / density / cutYieldByVol; // tempCurretnClassWeightPercent, note this isn't sent anywhere but is used for normalizing
                                 
                                if(Print2File)
                                    tw10.WriteLine(k.ToString() + ":" + j.ToString() + ":" + pair.Value[k, j].ToString() + ":" + currentData[k, j].ToString() + ":" + computedStdLiquidDensityMatrix[k, j].ToString() + ":" + computedData[k, j].ToString());
                                currentClassWeightPercent = currentClassWeightPercent + computedData[k, j];
                            }
                        }
                    }
                    if (Print2File)
                        tw10.WriteLine("");
                    if (Print2File)
                        tw10.Close();

                    // The per-cut dictionary starts empty, so a class's first grid creates its
                    // matrix. Any later grid under the same key is added cell by cell.
                    if (currentComputedCompositeDistribution.ContainsKey(pair.Key))
                    {
                        for (int k = 0; k < 100; k++)
                        {
                            for (int j = 0; j < 50; j++)
                            {
                                currentComputedCompositeDistribution[pair.Key][k, j] = currentComputedCompositeDistribution[pair.Key][k, j] + computedData[k, j];// just a matrix addition
                            }
                        }
                    }
                    else
                    {
                        double[,] newArray = new double[100, 50];
                        currentComputedCompositeDistribution.Add(pair.Key, newArray); // this doesn't actually work if the key already exsists so that's why it's done differently in b4
                        for (int k = 0; k < 100; k++)
                        {
                            for (int j = 0; j < 50; j++)
                            {
                                currentComputedCompositeDistribution[pair.Key][k, j] = currentComputedCompositeDistribution[pair.Key][k, j] + computedData[k, j];// just a matrix addition
                            }
                        }
                    }
                    if (lowertemp == IBP && uppertemp == FBP)
                    {
                        if (currentClassWeightPercentsMatrix.ContainsKey(pair.Key))
                        {
                            currentClassWeightPercentsMatrix[pair.Key] = currentClassWeightPercent;
                        }
                        else
                        {
                            double zero = 0;
                            currentClassWeightPercentsMatrix.Add(pair.Key, zero);
                            currentClassWeightPercentsMatrix[pair.Key] = currentClassWeightPercent;
                        }
                    }
                    NonNull = true;
                }

                // The sum of all class totals for this cut is the denominator that turns each
                // total into a fraction. For example, totals 3 and 1 give 0.75 and 0.25.
                double summedComputedClassWeightPercents = BasicMCFunctions.SumArray(currentClassWeightPercentsMatrix); // just adding each classess's currentClassWeightPercentsMatrix together
                foreach (KeyValuePair<string, double> pair in currentClassWeightPercentsMatrix)
                {
                    if (lowertemp == IBP && uppertemp == FBP) // this calculates the normalized weight percents
                    {
                        if (computedClassWeightPercents.ContainsKey(pair.Key))
                        {
                            computedClassWeightPercents[pair.Key] = pair.Value / summedComputedClassWeightPercents;
                        }
                        else
                        {
                            double val = pair.Value / summedComputedClassWeightPercents;
                            computedClassWeightPercents.Add(pair.Key, val);
                        }
                    }
                }
                // Second stage for this cut: each class matrix is normalized, converted to a mass
                // distribution with the molar-mass factor, and added into the caller's output.
                foreach (KeyValuePair<string, double[,]> pair in currentComputedCompositeDistribution)
                {
                    double[,] normalizedComputedCompositeDistribution = new double[100, 50];
                    // The totals map is filled only when the cut spans IBP to FBP, which this pass
                    // excludes, so here the else branch runs and each class is normalized against
                    // the weight yield alone.
                    if (currentClassWeightPercentsMatrix.Count > 0) // just to make sure this doesn't break
                    {
                        // NormalizeArray receives the class matrix and a target of the weight
                        // yield times this class's raw total, and its result replaces the matrix
                        // for the conversion below.
                        normalizedComputedCompositeDistribution = BasicMCFunctions.NormalizeArray(pair.Value, cutYieldByWt * currentClassWeightPercentsMatrix[pair.Key]);
                    }
                    else
                    {
                        normalizedComputedCompositeDistribution = BasicMCFunctions.NormalizeArray(pair.Value, cutYieldByWt);
                    }
                    double[,] computedData = new double[100, 50];
                    double currentComputedCompositeDistributionTemp = 0.0;
                    double currentClassWeightPercent = 0.0;

                    int currentClassS = 0; //0=NonS, 1=S1, 2=S2
                    int currentClassO = 0; //0=NonO, 1=O1, 2=O2
                    int currentClassN = 0; //0=NonN, 1=N1, 2=N2
                    if (pair.Key.Contains("S1"))
                        currentClassS = 1;
                    else if (pair.Key.Contains("S2"))
                        currentClassS = 2;
                    if (pair.Key.Contains("O1"))
                        currentClassO = 1;
                    else if (pair.Key.Contains("O2"))
                        currentClassO = 2;
                    if (pair.Key.Contains("N1"))
                        currentClassN = 1;
                    else if (pair.Key.Contains("N2"))
                        currentClassN = 2;

                    // Loop bounds follow the grid returned by NormalizeArray rather than the fixed
                    // 100 by 50 used when adding into the output.
                    for (int k = 0; k < normalizedComputedCompositeDistribution.GetLength(0); k++)
                    {
                        for (int j = 0; j < normalizedComputedCompositeDistribution.GetLength(1); j++)
                        {
                            // Same reciprocal molar mass as the weight-based reader, with the k=0
                            // row zeroed. Multiplying by the cut's molecular weight turns the
                            // normalized grid into a mass distribution.
                            double currentMolFrac = 1.0 / (k * 12.0107 + (2 * k - 2 * j + 2) * 1.00794 + currentClassS * 32.065 + currentClassO * 15.9994 + currentClassN * 14.0067);
                            if (k == 0)
                                currentMolFrac = 0.0;
                            // make sure to eliminate [0,0] for the N14 class as it's impossible and gives a divide by zero error for some things

                            computedData[k, j] = normalizedComputedCompositeDistribution[k, j] * currentMolFrac * cutmw; // switch back to mass distribution
                            currentComputedCompositeDistributionTemp = currentComputedCompositeDistributionTemp + normalizedComputedCompositeDistribution[k, j] * currentMolFrac * cutmw;
                        }
                    }

                    // Composite debug file for this class and cut, appended to so that the running
                    // sum across cuts can be followed.
                    System.IO.TextWriter tw11 = null;
                    if (Print2File)
                        tw11 = new System.IO.StreamWriter("FTICRInputCheck_" + pair.Key.ToString().Replace("/", "") + "_" + cutiterate.ToString() + ".txt", true);
                    // A class seen in earlier cuts is summed cell by cell, so each class's output
                    // is the total over all narrower cuts.
                    if (computedCompositeDistribution.ContainsKey(pair.Key))
                    {
                        for (int k = 0; k < 100; k++)
                        {
                            for (int j = 0; j < 50; j++)
                            {
                                computedCompositeDistribution[pair.Key][k, j] = computedCompositeDistribution[pair.Key][k, j] + computedData[k, j]; // just a matrix addition
                                if (Print2File)
                                    tw11.WriteLine(k.ToString() + ":" + j.ToString() + ":" + computedCompositeDistribution[pair.Key][k, j].ToString());
                            }
                        }
                    }
                    else
                    {
                        // New class: a zero matrix is stored, then filled with this cut's
                        // converted grid.
                        double[,] newArray = new double[100, 50];
                        computedCompositeDistribution.Add(pair.Key, newArray); // this doesn't actually work if the key already exsists so that's why it's done differently in b4
                        for (int k = 0; k < 100; k++)
                        {
                            for (int j = 0; j < 50; j++)
                            {
                                computedCompositeDistribution[pair.Key][k, j] = computedCompositeDistribution[pair.Key][k, j] + computedData[k, j];// just a matrix addition
                                if (Print2File)
                                    tw11.WriteLine(k.ToString() + ":" + j.ToString() + ":" + computedCompositeDistribution[pair.Key][k, j].ToString());
                            }
                        }
                    }
                    if (Print2File)
                        tw11.Close();
                }
            }
            // this is just the IBP to FBP cut; see other loop for comments 
            for (int cutiterate = 0; cutiterate < processNOISEToFVolDatalst.Count; cutiterate++)
            {
                if (processNOISEToFVolDatalst[cutiterate].CutInfo == null) //IBP-FBP cut is NULL
                    continue;
                double lowertemp = processNOISEToFVolDatalst[cutiterate].CutInfo.LowerTemperature.ValueSI;
                double uppertemp = processNOISEToFVolDatalst[cutiterate].CutInfo.UpperTemperature.ValueSI;
                // Only the whole-range cut passes this test, the exact complement of the first
                // pass's skip.
                if (lowertemp != IBP || uppertemp != FBP)
                    continue; // only use this cut
                // Same cut-local collections as in the first pass, rebuilt empty for this cut.
                Dictionary<string, double[,]> normalizeDisturbComputedCompositeDistribution = new Dictionary<string, double[,]>();
                Dictionary<string, double[,]> currentComputedCompositeDistribution = new Dictionary<string, double[,]>();
                Dictionary<string, double> currentClassWeightPercentsMatrix = new Dictionary<string, double>();

                double cutYieldByVol = FindCutTemperatureRangeInInputSummaryData(inputCutData, lowertemp, uppertemp);
                double density = FindCutTemperatureRangeInInputSummaryData(inputdensityData, lowertemp, uppertemp); // Retrieve current cut's standard liquid density
                double cutYieldByWt = FindCutTemperatureRangeInInputSummaryData(inputWTData, lowertemp, uppertemp);
                double cutmw = FindCutTemperatureRangeInInputSummaryData(inputMWData, lowertemp, uppertemp);
                // Missing whole-range values are recut for the full range, as in the first pass.
                if (double.IsNaN(cutYieldByVol))
                {
                    IAfamPropertyInstance input902 = assay.CreatePropertyInstance("CutYieldByVol");// sometimes input data doesn't give back the correct yield for each cut so recut it
                    cutYieldByVol = ReCutProperty(assay, input902, processNOISEToFVolDatalst[cutiterate].CutInfo);
                }
                if (double.IsNaN(density))
                {
                    IAfamPropertyInstance input903 = assay.CreatePropertyInstance("StdLiquidDensity");
                    density = ReCutProperty(assay, input903, processNOISEToFVolDatalst[cutiterate].CutInfo);
                }
                if (double.IsNaN(cutYieldByWt))
                {
                    IAfamPropertyInstance input906 = assay.CreatePropertyInstance("CutYieldByWt");
                    cutYieldByWt = ReCutProperty(assay, input906, processNOISEToFVolDatalst[cutiterate].CutInfo);
                }
                if (double.IsNaN(cutmw))
                {
                    IAfamPropertyInstance input907 = assay.CreatePropertyInstance("MolecularWeight");
                    cutmw = ReCutProperty(assay, input907, processNOISEToFVolDatalst[cutiterate].CutInfo);
                }
                // Percent to fraction, as above.
                cutYieldByVol = cutYieldByVol / 100.0;
                cutYieldByWt = cutYieldByWt / 100.0;


                // Each class grid of the whole-range cut is converted as in the first pass. Here
                // the bounds match, so the totals map is filled for every class.
                foreach (KeyValuePair<string, double[,]> pair in processNOISEToFVolDatalst[cutiterate].NOISEToFVolData)
                {
                    double[,] currentData = new double[100, 50];
                    double[,] computedStdLiquidDensityMatrix = CreateStdLiquidDensityMatrix(pair.Key);
                    double[,] computedData = new double[100, 50];
                    double currentComputedCompositeDistributionTemp = 0.0;
                    double currentClassWeightPercent = 0.0;

                    int currentClassS = 0; //0=NonS, 1=S1, 2=S2
                    int currentClassO = 0; //0=NonO, 1=O1, 2=O2
                    int currentClassN = 0; //0=NonN, 1=N1, 2=N2
                    if (pair.Key.Contains("S1"))
                        currentClassS = 1;
                    else if (pair.Key.Contains("S2"))
                        currentClassS = 2;
                    if (pair.Key.Contains("O1"))
                        currentClassO = 1;
                    else if (pair.Key.Contains("O2"))
                        currentClassO = 2;
                    if (pair.Key.Contains("N1"))
                        currentClassN = 1;
                    else if (pair.Key.Contains("N2"))
                        currentClassN = 2;

                    System.IO.TextWriter tw10 = null;
                    if (Print2File)
                        tw10 = new System.IO.StreamWriter("FTICRInputCheck_Indiv_" + pair.Key.ToString().Replace("/", "") + "_" + cutiterate.ToString() + ".txt", true);
                    if (Print2File)
                        tw10.WriteLine("Cut " + cutiterate.ToString() + ":MolecularWeight:" + cutmw + ":CutYieldByVol:" + cutYieldByVol.ToString());
                    if (Print2File)
                        tw10.WriteLine("CN:DBE:inputVolume:totalComputedVolume:signalStdLiquidDensity:computedMass");
                    for (int k = 0; k < computedStdLiquidDensityMatrix.GetLength(0); k++)
                    {
                        for (int j = 0; j < computedStdLiquidDensityMatrix.GetLength(1); j++)
                        {
                            // No-data cells marked 111.11 are skipped as in the first pass.
                            if (computedStdLiquidDensityMatrix[k, j] == 111.11) //in CreateStdLiquidDensityMatrix 111.11 = no data
                            {

                            }
                            else
                            {
                                currentData[k, j] = pair.Value[k, j] * cutYieldByVol;
                                currentComputedCompositeDistributionTemp = currentComputedCompositeDistributionTemp + pair.Value[k, j] * cutYieldByVol;
                                computedData[k, j] = pair.Value[k, j] * computedStdLiquidDensityMatrix[k, j] / density / cutYieldByVol; // invert from NOISE to F to distribution of molecular classes; [input_cut_volume(same as component_volume in summary, where is cut_volume?)]+[molecule_volume_density(template)]+[real_standard_liquid_density(summary, from smear)]/[total_computed_volume(sum_all)]
                                currentClassWeightPercent = currentClassWeightPercent + pair.Value[k, j] * computedStdLiquidDensityMatrix[k, j] / density / cutYieldByVol; // tempCurretnClassWeightPercent, note this isn't sent anywhere but is used for normalizing
                                if (Print2File)
                                    tw10.WriteLine(k.ToString() + ":" + j.ToString() + ":" + pair.Value[k, j].ToString() + ":" + currentData[k, j].ToString() + ":" + computedStdLiquidDensityMatrix[k, j].ToString() + ":" + computedData[k, j].ToString());
                            }
                        }
                    }
                    if (Print2File)
                        tw10.WriteLine("");
                    if (Print2File)
                        tw10.Close();

                    // Within this cut a class key already present is left as it is, so only the
                    // first grid stored under a key is used.
                    if (currentComputedCompositeDistribution.ContainsKey(pair.Key))
                    {

                    }
                    else
                    {
                        double[,] newArray = new double[100, 50];
                        currentComputedCompositeDistribution.Add(pair.Key, newArray); // this doesn't actually work if the key already exsists so that's why it's done differently in b4
                        for (int k = 0; k < 100; k++)
                        {
                            for (int j = 0; j < 50; j++)
                            {
                                currentComputedCompositeDistribution[pair.Key][k, j] = currentComputedCompositeDistribution[pair.Key][k, j] + computedData[k, j];// just a matrix addition
                            }
                        }
                    }
                    // Always true in this loop, so each class's density-weighted total is recorded
                    // for the normalization below.
                    if (lowertemp == IBP && uppertemp == FBP)
                    {
                        if (currentClassWeightPercentsMatrix.ContainsKey(pair.Key))
                        {
                            currentClassWeightPercentsMatrix[pair.Key] = currentClassWeightPercent;
                        }
                        else
                        {
                            double zero = 0;
                            currentClassWeightPercentsMatrix.Add(pair.Key, zero);
                            currentClassWeightPercentsMatrix[pair.Key] = currentClassWeightPercent;
                        }
                    }
                    NonNull = true;
                }

                // Denominator for this cut's class fractions. A sum of zero would make every
                // fraction NaN or infinite.
                double summedComputedClassWeightPercents = BasicMCFunctions.SumArray(currentClassWeightPercentsMatrix);
                foreach (KeyValuePair<string, double> pair in currentClassWeightPercentsMatrix)
                {
                    if (lowertemp == IBP && uppertemp == FBP)
                    {
                        // Fractions overwrite any value the caller passed for the key. Classes
                        // absent from this cut keep whatever the dictionary already held.
                        if (computedClassWeightPercents.ContainsKey(pair.Key))
                        {
                            computedClassWeightPercents[pair.Key] = pair.Value / summedComputedClassWeightPercents;
                        }
                        else
                        {
                            double val = pair.Value / summedComputedClassWeightPercents;
                            computedClassWeightPercents.Add(pair.Key, val);
                        }
                    }
                }
                // Normalization and mass conversion for the whole range, using the class totals
                // just recorded.
                foreach (KeyValuePair<string, double[,]> pair in currentComputedCompositeDistribution)
                {
                    double[,] normalizedComputedCompositeDistribution = new double[100, 50];
                    if (currentClassWeightPercentsMatrix.Count > 0) // just to make sure this doesn't break
                    {
                        // The target is the weight yield times this class's raw, un-normalized
                        // total. For example, a yield of 0.9 and a total of 0.3 give 0.27.
                        normalizedComputedCompositeDistribution = BasicMCFunctions.NormalizeArray(pair.Value, cutYieldByWt * currentClassWeightPercentsMatrix[pair.Key]);
                    }
                    else
                    {
                        normalizedComputedCompositeDistribution = BasicMCFunctions.NormalizeArray(pair.Value, cutYieldByWt);
                    }
                    double[,] computedData = new double[100, 50];
                    double currentComputedCompositeDistributionTemp = 0.0;
                    double currentClassWeightPercent = 0.0;

                    int currentClassS = 0; //0=NonS, 1=S1, 2=S2
                    int currentClassO = 0; //0=NonO, 1=O1, 2=O2
                    int currentClassN = 0; //0=NonN, 1=N1, 2=N2
                    if (pair.Key.Contains("S1"))
                        currentClassS = 1;
                    else if (pair.Key.Contains("S2"))
                        currentClassS = 2;
                    if (pair.Key.Contains("O1"))
                        currentClassO = 1;
                    else if (pair.Key.Contains("O2"))
                        currentClassO = 2;
                    if (pair.Key.Contains("N1"))
                        currentClassN = 1;
                    else if (pair.Key.Contains("N2"))
                        currentClassN = 2;

                    for (int k = 0; k < normalizedComputedCompositeDistribution.GetLength(0); k++)
                    {
                        for (int j = 0; j < normalizedComputedCompositeDistribution.GetLength(1); j++)
                        {
                            // Same molar-mass formula as the other three places; keep them in
                            // step.
                            double currentMolFrac = 1.0 / (k * 12.0107 + (2 * k - 2 * j + 2) * 1.00794 + currentClassS * 32.065 + currentClassO * 15.9994 + currentClassN * 14.0067);
                            if (k == 0)
                                currentMolFrac = 0.0;
                            // make sure to eliminate [0,0] for the N14 class as it's impossible and gives a divide by zero error for some things


                            computedData[k, j] = normalizedComputedCompositeDistribution[k, j] * currentMolFrac * cutmw; // switch back to mass distribution
                            currentComputedCompositeDistributionTemp = currentComputedCompositeDistributionTemp + normalizedComputedCompositeDistribution[k, j] * currentMolFrac * cutmw;
                        }
                    }

                    System.IO.TextWriter tw11 = null;
                    if (Print2File)
                        tw11 = new System.IO.StreamWriter("FTICRInputCheck_" + pair.Key.ToString().Replace("/", "") + "_" + cutiterate.ToString() + ".txt", true);
                    // Classes already built from the narrower cuts keep their sums. The
                    // whole-range grid only fills classes that no earlier cut supplied.
                    if (computedCompositeDistribution.ContainsKey(pair.Key))
                    {

                    }
                    else
                    {
                        double[,] newArray = new double[100, 50];
                        computedCompositeDistribution.Add(pair.Key, newArray); // this doesn't actually work if the key already exsists so that's why it's done differently in b4
                        for (int k = 0; k < 100; k++)
                        {
                            for (int j = 0; j < 50; j++)
                            {
                                computedCompositeDistribution[pair.Key][k, j] = computedCompositeDistribution[pair.Key][k, j] + computedData[k, j];// just a matrix addition
                                if (Print2File)
                                    tw11.WriteLine(k.ToString() + ":" + j.ToString() + ":" + computedCompositeDistribution[pair.Key][k, j].ToString());
                            }
                        }
                    }
                    if (Print2File)
                        tw11.Close();
                }
            }
            // True once any class grid from any described cut was read in either pass.
            return NonNull;
        }

        /// <summary>
        /// Builds a 100 by 50 grid of mean standard liquid density per carbon number and
        /// double-bond equivalent for one molecular class, from the library arrays MolModelSignal
        /// exposes. Cells with no molecule of that class get 111.11, which the volume-based reader
        /// skips as no data. A library molecule with 100 or more carbons or 50 or more DBE falls
        /// outside the grid and throws IndexOutOfRangeException.
        /// </summary>
        public double[,] CreateStdLiquidDensityMatrix(String MolecularClass)
        {
            // The class name is mapped to the integer code that MolType uses for each library
            // molecule, so only molecules with the same code contribute.
            int NOISEToFClass = MolModelSignal.FindClass(MolecularClass);
            int[] MolModelType = MolModelSignal.MolType();
            // Sum and count grids are kept side by side so the mean can be taken once every
            // molecule has been seen.
            double[,] StdLiqDensityMatrix = new double[100, 50];
            int[,] StdLiqDensityMatrixCount = new int[100, 50];

            double[] MolModelSignalStdline = MolModelSignal.StdDen();
            int[] MolModelSignalCarbon = MolModelSignal.NumCarbon();
            int[] MolModelSignalDBE = MolModelSignal.MoleculeDBE();

            // Iterates by the density array's length, treating MolType, NumCarbon and MoleculeDBE
            // as parallel arrays that are at least as long.
            for (int i = 0; i < MolModelSignalStdline.Length; i++)
            {
                if (MolModelType[i] == NOISEToFClass)
                {
                    // Densities of molecules sharing a cell are summed. For example, two class
                    // members with 10 carbons and DBE 3 at 0.80 and 0.84 add to 1.64 with a count
                    // of 2.
                    StdLiqDensityMatrix[MolModelSignalCarbon[i], MolModelSignalDBE[i]] += MolModelSignalStdline[i];
                    StdLiqDensityMatrixCount[MolModelSignalCarbon[i], MolModelSignalDBE[i]] += 1;
                }
            }
            for (int i = 0; i < StdLiqDensityMatrix.GetLength(0); i++)
            {
                for (int j = 0; j < StdLiqDensityMatrix.GetLength(1); j++)
                {
                    // A populated cell becomes its mean, so the example cell becomes 0.82. An
                    // empty cell gets the marker instead.
                    if (StdLiqDensityMatrixCount[i, j] > 0)
                        StdLiqDensityMatrix[i, j] = StdLiqDensityMatrix[i, j] / StdLiqDensityMatrixCount[i, j];
                    else
                        StdLiqDensityMatrix[i, j] = 111.11;// this isn't actually that same as 0
                }
            }
            // A new array is built on each call, so callers can change it without affecting later
            // calls.
            return StdLiqDensityMatrix;
        }
    }
}
