/*
 * Turns per-cut FTICR advanced data from an assay into per-class 100 by 50 composite grids and
 * per-class weight-percent values. Each cut's weight yield and molecular weight come from the
 * assay's input summary data by temperature range, or from ReCutProperty when the summary lookup
 * returns NaN. ReadFTICRInput scales each cut's mass-class grids and sums them across cuts and
 * across the APPI, ESINeg and ESIPos modes under shared class keys. It then uses the whole-range
 * (IBP to FBP) cut only to fill classes that no narrower cut produced. ReadFTICRWtInput collects
 * only class weight percents from the whole-range cut, and NormalizeCompositeDistribution rescales
 * grids in place so each sums to one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Runs two passes over the cuts: first every cut except the whole-range one, then only the
        /// whole-range one. Returns true only when at least one class grid was produced. Both out
        /// dictionaries are created before any early return, so callers always receive non-null,
        /// possibly empty, dictionaries.
        /// </summary>
        private bool ReadFTICRInput(IAfamAssay assay, out Dictionary<string, Double[,]> computedCompositeDistribution, out Dictionary<string, Double> computedClassWeightPercents)
        {
            // Local switch for diagnostic text files; with it false, no writer is created and
            // every guarded WriteLine or Close is skipped.
            Boolean WriteCheck = false;
            computedCompositeDistribution = new Dictionary<string, double[,]>();
            computedClassWeightPercents = new Dictionary<string, Double>();
            IAfamPropertiesForCutsTable rawData = assay.MergedRawData;
            // No cut-organized advanced data means nothing to build, so the method reports failure
            // with empty outputs.
            List<IAfamAssayMCAdvData> rawFTICR = OrganizeRawAdvDataByCut(assay);
            if (rawFTICR.Count() == 0)
                return false;

            // Both lookups are keyed by cut description and are searched by temperature range for
            // each cut below.
            Dictionary<IAfamCutDescription, Double> cutYields = GetInputSummaryDataWithCutInfo(assay, "CutYieldByWt");
            Dictionary<IAfamCutDescription, Double> molWts = GetInputSummaryDataWithCutInfo(assay, "MolecularWeight");

            IAfamPropertyInstance tempTBP;

            for (int i = 0; i < rawFTICR.Count; i++)
            {
                // Cuts without cut information cannot be matched to a temperature range, so they
                // contribute nothing.
                if (rawFTICR[i].CutInfo == null)
                    continue;

                Double curCutLowerTemp = rawFTICR[i].CutInfo.LowerTemperature.ValueSI;
                Double curCutUpperTemp = rawFTICR[i].CutInfo.UpperTemperature.ValueSI;

                // The whole-range cut is left for the second pass so it cannot add to classes
                // already built from narrower cuts.
                if (curCutLowerTemp == IBP && curCutUpperTemp == FBP)
                    continue;

                // A NaN result means the summary data has no entry for this exact range; the
                // branches below then derive the value from the assay instead.
                Double curCutYieldByWt = FindCutTemperatureRangeInInputSummaryData(cutYields, curCutLowerTemp, curCutUpperTemp);
                Double curCutMolWt = FindCutTemperatureRangeInInputSummaryData(molWts, curCutLowerTemp, curCutUpperTemp);

                if (double.IsNaN(curCutYieldByWt))
                {
                    // A fresh property instance names which property ReCutProperty should compute
                    // over this cut's temperature range.
                    tempTBP = assay.CreatePropertyInstance("CutYieldByWt");
                    curCutYieldByWt = ReCutProperty(assay, tempTBP, rawFTICR[i].CutInfo);
                }


                if (double.IsNaN(curCutMolWt))
                {
                    tempTBP = assay.CreatePropertyInstance("MolecularWeight");
                    curCutMolWt = ReCutProperty(assay, tempTBP, rawFTICR[i].CutInfo);

                }
                // Yield is held as a percent and used as a fraction, e.g. 20 becomes 0.2 before it
                // scales the grids.
                curCutYieldByWt = curCutYieldByWt / 100;
                // Each APPI mass class is scaled into a new grid and merged into the shared result
                // under its class key.
                foreach (KeyValuePair<string, double[,]> sample in rawFTICR[i].APPI.MassClassDictionary)
                {
                    // New arrays per class keep one class's scaled values from leaking into
                    // another's.
                    Double[,] inputMass = new Double[100, 50];
                    Double[,] currentMass = new Double[100, 50];
                    TextWriter writer = null;
                    if (WriteCheck)
                        writer = new StreamWriter("FTICRInputCheck_Indiv_" + sample.Key.ToString().Replace("/", "") + "_" + i.ToString() + ".txt", true);


                    if (WriteCheck) writer.WriteLine("Cut " + i + ":MolecularWeight:" + curCutMolWt + ":CutYieldByWt:" + curCutYieldByWt);
                    // The header labels the grid indices a and b as CN and DBE, followed by the
                    // raw value, the scaled value, the per-cell weight and the result.
                    if (WriteCheck) writer.WriteLine("CN:DBE:inputMass:currentMass:MW:currentMolFrac");
                    for (int a = 0; a < 100; a++)
                    {

                        for (int b = 0; b < 50; b++)
                        {
                            // Example: grid value 0.5 with yield fraction 0.2 gives 0.1; a
                            // per-cell molecular-weight entry of 1.2 and a cut molecular weight of
                            // 300 then give 1.2 * 0.1 * 300 = 36 for that cell.
                            inputMass[a, b] = sample.Value[a, b] * curCutYieldByWt;
                            // The mode's MolecularWeightDictionary must hold the same class key
                            // with at least a 100 by 50 grid, or the indexer throws.
                            currentMass[a, b] = rawFTICR[i].APPI.MolecularWeightDictionary[sample.Key][a, b] * inputMass[a, b] * curCutMolWt;
                            if (WriteCheck) writer.WriteLine(a + ":" + b + ":" + sample.Value[a, b] + ":" + inputMass[a, b] + ":" + rawFTICR[i].APPI.MolecularWeightDictionary[sample.Key][a, b] + ":" + currentMass[a, b]);
                        }
                    }
                    if (WriteCheck) writer.WriteLine("");
                    if (WriteCheck) writer.Close();

                    TextWriter oWriter = null;
                    if (WriteCheck)
                        oWriter = new StreamWriter("FTICRInputCheck_" + sample.Key.ToString().Replace("/", "") + "_" + i.ToString() + ".txt", true);
                    // An existing key means an earlier cut or mode already produced this class, so
                    // values are summed cell by cell.
                    if (computedCompositeDistribution.ContainsKey(sample.Key))
                    {
                        for (int a = 0; a < 100; a++)
                        {
                            for (int b = 0; b < 50; b++)
                            {
                                computedCompositeDistribution[sample.Key][a, b] += currentMass[a, b];
                                if (WriteCheck) oWriter.WriteLine(a + ":" + b + ":" + computedCompositeDistribution[sample.Key][a, b]);

                            }
                        }
                    }
                    else
                    {
                        // For APPI the first grid for a class is copied into its own array rather
                        // than storing currentMass directly.
                        Double[,] AddedComposite = new Double[100, 50];
                        computedCompositeDistribution.Add(sample.Key, AddedComposite);
                        for (int a = 0; a < 100; a++)
                        {
                            for (int b = 0; b < 50; b++)
                            {
                                computedCompositeDistribution[sample.Key][a, b] = currentMass[a, b];
                                if (WriteCheck) oWriter.WriteLine(a + ":" + b + ":" + computedCompositeDistribution[sample.Key][a, b]);
                            }
                        }
                    }
                    if (WriteCheck) oWriter.Close();
                }
                // ESINeg classes get the same scaling as APPI; a class key shared with APPI is
                // summed into the same grid.
                foreach (KeyValuePair<string, double[,]> sample in rawFTICR[i].ESINeg.MassClassDictionary)
                {
                    Double[,] inputMass = new Double[100, 50];
                    Double[,] currentMass = new Double[100, 50];
                    for (int a = 0; a < 100; a++)
                    {

                        for (int b = 0; b < 50; b++)
                        {
                            inputMass[a, b] = sample.Value[a, b] * curCutYieldByWt;
                            currentMass[a, b] = rawFTICR[i].ESINeg.MolecularWeightDictionary[sample.Key][a, b] * inputMass[a, b] * curCutMolWt;
                        }
                    }
                    TextWriter oWriter = null;
                    if (WriteCheck)
                        oWriter = new StreamWriter("FTICRInputCheck_" + sample.Key.ToString().Replace("/", "") + "_" + i.ToString() + ".txt", true);
                    if (computedCompositeDistribution.ContainsKey(sample.Key))
                    {
                        for (int a = 0; a < 100; a++)
                        {
                            for (int b = 0; b < 50; b++)
                            {
                                computedCompositeDistribution[sample.Key][a, b] += currentMass[a, b];
                                if (WriteCheck) oWriter.WriteLine(a + ":" + b + ":" + computedCompositeDistribution[sample.Key][a, b]);
                            }
                        }
                    }
                    else
                    {
                        // The scaled array itself becomes the stored grid, and later cuts or modes
                        // with this key add into it in place.
                        computedCompositeDistribution.Add(sample.Key, currentMass);
                        if (WriteCheck)
                        {
                            for (int a = 0; a < 100; a++)
                            {
                                for (int b = 0; b < 50; b++)
                                {
                                    oWriter.WriteLine(a + ":" + b + ":" + computedCompositeDistribution[sample.Key][a, b]);
                                }
                            }
                        }
                    }

                    if (WriteCheck) oWriter.Close();
                }


                // ESIPos is merged last in this pass, with the same scaling and summing rules.
                foreach (KeyValuePair<string, double[,]> sample in rawFTICR[i].ESIPos.MassClassDictionary)
                {
                    Double[,] inputMass = new Double[100, 50];
                    Double[,] currentMass = new Double[100, 50];
                    for (int a = 0; a < 100; a++)
                    {

                        for (int b = 0; b < 50; b++)
                        {
                            inputMass[a, b] = sample.Value[a, b] * curCutYieldByWt;
                            currentMass[a, b] = rawFTICR[i].ESIPos.MolecularWeightDictionary[sample.Key][a, b] * inputMass[a, b] * curCutMolWt;
                        }
                    }
                    TextWriter oWriter = null;
                    if (WriteCheck)
                        oWriter = new StreamWriter("FTICRInputCheck_" + sample.Key.ToString().Replace("/", "") + "_" + i.ToString() + ".txt", true);
                    if (computedCompositeDistribution.ContainsKey(sample.Key))
                    {
                        for (int a = 0; a < 100; a++)
                        {
                            for (int b = 0; b < 50; b++)
                            {
                                computedCompositeDistribution[sample.Key][a, b] += currentMass[a, b];
                                if (WriteCheck) oWriter.WriteLine(a + ":" + b + ":" + computedCompositeDistribution[sample.Key][a, b]);
                            }
                        }
                    }
                    else
                    {

                        computedCompositeDistribution.Add(sample.Key, currentMass);
                        if (WriteCheck)
                        {
                            for (int a = 0; a < 100; a++)
                            {
                                for (int b = 0; b < 50; b++)
                                {
                                    oWriter.WriteLine(a + ":" + b + ":" + computedCompositeDistribution[sample.Key][a, b]);
                                }
                            }
                        }
                    }
                    if (WriteCheck) oWriter.Close();
                }
                foreach (KeyValuePair<string, double> sample in rawFTICR[i].ESIPos.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(sample.Key))
                        continue;
                    else
                    {
                        if (curCutLowerTemp == IBP && curCutUpperTemp == FBP)
                        {
                            computedClassWeightPercents.Add(sample.Key, sample.Value);
                        }
                    }
                }
                foreach (KeyValuePair<string, double> sample in rawFTICR[i].APPI.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(sample.Key))
                        continue;
                    else
                    {
                        if (curCutLowerTemp == IBP && curCutUpperTemp == FBP)
                        {
                            computedClassWeightPercents.Add(sample.Key, sample.Value);
                        }

                    }
                }
                foreach (KeyValuePair<string, double> sample in rawFTICR[i].ESINeg.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(sample.Key))
                        continue;
                    else
                    {
                        if (curCutLowerTemp == IBP && curCutUpperTemp == FBP)
                        {
                            computedClassWeightPercents.Add(sample.Key, sample.Value);
                        }

                    }
                }



            }
            // Second pass: only the whole-range cut is processed, and it only supplies classes
            // absent after the first pass.
            for (int i = 0; i < rawFTICR.Count; i++)
            {
                if (rawFTICR[i].CutInfo == null)
                    continue;

                Double curCutLowerTemp = rawFTICR[i].CutInfo.LowerTemperature.ValueSI;
                Double curCutUpperTemp = rawFTICR[i].CutInfo.UpperTemperature.ValueSI;

                // Any cut that is not exactly IBP to FBP was already handled in the first pass.
                if (curCutLowerTemp != IBP || curCutUpperTemp != FBP)
                    continue;

                Double curCutYieldByWt = FindCutTemperatureRangeInInputSummaryData(cutYields, curCutLowerTemp, curCutUpperTemp);
                Double curCutMolWt = FindCutTemperatureRangeInInputSummaryData(molWts, curCutLowerTemp, curCutUpperTemp);

                if (double.IsNaN(curCutYieldByWt))
                {
                    tempTBP = assay.CreatePropertyInstance("CutYieldByWt");
                    curCutYieldByWt = ReCutProperty(assay, tempTBP, rawFTICR[i].CutInfo);
                }


                if (double.IsNaN(curCutMolWt))
                {
                    tempTBP = assay.CreatePropertyInstance("MolecularWeight");
                    curCutMolWt = ReCutProperty(assay, tempTBP, rawFTICR[i].CutInfo);

                }
                // Same percent-to-fraction conversion as in the first pass, so whole-range grids
                // use the same scale as per-cut grids.
                curCutYieldByWt = curCutYieldByWt / 100;
                foreach (KeyValuePair<string, double[,]> sample in rawFTICR[i].APPI.MassClassDictionary)
                {
                    Double[,] inputMass = new Double[100, 50];
                    Double[,] currentMass = new Double[100, 50];
                    TextWriter writer = null;
                    if (WriteCheck)
                        writer = new StreamWriter("FTICRInputCheck_Indiv_" + sample.Key.ToString().Replace("/", "") + "_" + i.ToString() + ".txt", true);


                    if (WriteCheck) writer.WriteLine("Cut " + i + ":MolecularWeight:" + curCutMolWt + ":CutYieldByWt:" + curCutYieldByWt);
                    if (WriteCheck) writer.WriteLine("CN:DBE:inputMass:currentMass:MW:currentMolFrac");
                    for (int a = 0; a < 100; a++)
                    {

                        for (int b = 0; b < 50; b++)
                        {
                            inputMass[a, b] = sample.Value[a, b] * curCutYieldByWt;
                            currentMass[a, b] = rawFTICR[i].APPI.MolecularWeightDictionary[sample.Key][a, b] * inputMass[a, b] * curCutMolWt;
                            if (WriteCheck) writer.WriteLine(a + ":" + b + ":" + sample.Value[a, b] + ":" + inputMass[a, b] + ":" + rawFTICR[i].APPI.MolecularWeightDictionary[sample.Key][a, b] + ":" + currentMass[a, b]);
                        }
                    }
                    if (WriteCheck) writer.WriteLine("");
                    if (WriteCheck) writer.Close();

                    TextWriter oWriter = null;
                    if (WriteCheck)
                        oWriter = new StreamWriter("FTICRInputCheck_" + sample.Key.ToString().Replace("/", "") + "_" + i.ToString() + ".txt", true);
                    // Unlike the first pass, an existing class is left untouched, so whole-range
                    // data never doubles a class already built from narrower cuts.
                    if (!computedCompositeDistribution.ContainsKey(sample.Key))
                    {
                        Double[,] AddedComposite = new Double[100, 50];
                        computedCompositeDistribution.Add(sample.Key, AddedComposite);
                        for (int a = 0; a < 100; a++)
                        {
                            for (int b = 0; b < 50; b++)
                            {
                                computedCompositeDistribution[sample.Key][a, b] = currentMass[a, b];
                                if (WriteCheck) oWriter.WriteLine(a + ":" + b + ":" + computedCompositeDistribution[sample.Key][a, b]);
                            }
                        }
                    }
                    if (WriteCheck) oWriter.Close();
                }
                foreach (KeyValuePair<string, double[,]> sample in rawFTICR[i].ESINeg.MassClassDictionary)
                {
                    Double[,] inputMass = new Double[100, 50];
                    Double[,] currentMass = new Double[100, 50];
                    for (int a = 0; a < 100; a++)
                    {

                        for (int b = 0; b < 50; b++)
                        {
                            inputMass[a, b] = sample.Value[a, b] * curCutYieldByWt;
                            currentMass[a, b] = rawFTICR[i].ESINeg.MolecularWeightDictionary[sample.Key][a, b] * inputMass[a, b] * curCutMolWt;
                        }
                    }
                    TextWriter oWriter = null;
                    if (WriteCheck)
                        oWriter = new StreamWriter("FTICRInputCheck_" + sample.Key.ToString().Replace("/", "") + "_" + i.ToString() + ".txt", true);
                    // Same fill-only rule for ESINeg: a new key stores the scaled array, an
                    // existing key is skipped.
                    if (!computedCompositeDistribution.ContainsKey(sample.Key))
                    {
                        computedCompositeDistribution.Add(sample.Key, currentMass);
                        if (WriteCheck)
                        {
                            for (int a = 0; a < 100; a++)
                            {
                                for (int b = 0; b < 50; b++)
                                {
                                    oWriter.WriteLine(a + ":" + b + ":" + computedCompositeDistribution[sample.Key][a, b]);
                                }
                            }
                        }
                    }
                    if (WriteCheck) oWriter.Close();
                }


                foreach (KeyValuePair<string, double[,]> sample in rawFTICR[i].ESIPos.MassClassDictionary)
                {
                    Double[,] inputMass = new Double[100, 50];
                    Double[,] currentMass = new Double[100, 50];
                    for (int a = 0; a < 100; a++)
                    {

                        for (int b = 0; b < 50; b++)
                        {
                            inputMass[a, b] = sample.Value[a, b] * curCutYieldByWt;
                            currentMass[a, b] = rawFTICR[i].ESIPos.MolecularWeightDictionary[sample.Key][a, b] * inputMass[a, b] * curCutMolWt;
                        }
                    }
                    TextWriter oWriter = null;
                    if (WriteCheck)
                        oWriter = new StreamWriter("FTICRInputCheck_" + sample.Key.ToString().Replace("/", "") + "_" + i.ToString() + ".txt", true);
                    // Same fill-only rule for ESIPos.
                    if (!computedCompositeDistribution.ContainsKey(sample.Key))
                    {

                        computedCompositeDistribution.Add(sample.Key, currentMass);
                        if (WriteCheck)
                        {
                            for (int a = 0; a < 100; a++)
                            {
                                for (int b = 0; b < 50; b++)
                                {
                                    oWriter.WriteLine(a + ":" + b + ":" + computedCompositeDistribution[sample.Key][a, b]);
                                }
                            }
                        }
                    }
                    if (WriteCheck) oWriter.Close();
                }
                // The first value seen for a class key is kept, so for a class present in several
                // modes ESIPos wins over APPI, and APPI over ESINeg.
                foreach (KeyValuePair<string, double> sample in rawFTICR[i].ESIPos.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(sample.Key))
                        continue;
                    else
                    {
                        if (curCutLowerTemp == IBP && curCutUpperTemp == FBP)
                        {
                            computedClassWeightPercents.Add(sample.Key, sample.Value);
                        }
                    }
                }
                foreach (KeyValuePair<string, double> sample in rawFTICR[i].APPI.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(sample.Key))
                        continue;
                    else
                    {
                        if (curCutLowerTemp == IBP && curCutUpperTemp == FBP)
                        {
                            computedClassWeightPercents.Add(sample.Key, sample.Value);
                        }

                    }
                }
                foreach (KeyValuePair<string, double> sample in rawFTICR[i].ESINeg.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(sample.Key))
                        continue;
                    else
                    {
                        if (curCutLowerTemp == IBP && curCutUpperTemp == FBP)
                        {
                            computedClassWeightPercents.Add(sample.Key, sample.Value);
                        }

                    }
                }


            }
            // Success depends only on the grids; class weight percents may be empty even when this
            // returns true.
            if (computedCompositeDistribution.Count > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Collects class weight percents from the whole-range cut only and returns true when at
        /// least one class was found. The output dictionary is created before the early return, so
        /// it is never null.
        /// </summary>
        private bool ReadFTICRWtInput(IAfamAssay assay, out Dictionary<string, Double> computedClassWeightPercents)
        {
            computedClassWeightPercents = new Dictionary<string, Double>();
            IAfamPropertiesForCutsTable rawData = assay.MergedRawData;
            List<IAfamAssayMCAdvData> rawFTICR = OrganizeRawAdvDataByCut(assay);
            if (rawFTICR.Count() == 0)
                return false;

            Dictionary<IAfamCutDescription, Double> cutYields = GetInputSummaryDataWithCutInfo(assay, "CutYieldByWt");
            Dictionary<IAfamCutDescription, Double> molWts = GetInputSummaryDataWithCutInfo(assay, "MolecularWeight");

            IAfamPropertyInstance tempTBP;

            for (int i = 0; i < rawFTICR.Count; i++)
            {
                if (rawFTICR[i].CutInfo == null)
                    continue;

                Double curCutLowerTemp = rawFTICR[i].CutInfo.LowerTemperature.ValueSI;
                Double curCutUpperTemp = rawFTICR[i].CutInfo.UpperTemperature.ValueSI;

                // Only the cut whose limits equal IBP and FBP exactly supplies weight percents.
                if (curCutLowerTemp != IBP || curCutUpperTemp != FBP)
                    continue;

                Double curCutYieldByWt = FindCutTemperatureRangeInInputSummaryData(cutYields, curCutLowerTemp, curCutUpperTemp);
                Double curCutMolWt = FindCutTemperatureRangeInInputSummaryData(molWts, curCutLowerTemp, curCutUpperTemp);

                if (double.IsNaN(curCutYieldByWt))
                {
                    tempTBP = assay.CreatePropertyInstance("CutYieldByWt");
                    curCutYieldByWt = ReCutProperty(assay, tempTBP, rawFTICR[i].CutInfo);
                }


                if (double.IsNaN(curCutMolWt))
                {
                    tempTBP = assay.CreatePropertyInstance("MolecularWeight");
                    curCutMolWt = ReCutProperty(assay, tempTBP, rawFTICR[i].CutInfo);

                }
                curCutYieldByWt = curCutYieldByWt / 100;

                // First value per class key is kept, giving ESIPos precedence, then APPI, then
                // ESINeg.
                foreach (KeyValuePair<string, double> sample in rawFTICR[i].ESIPos.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(sample.Key))
                        continue;
                    else
                    {
                        computedClassWeightPercents.Add(sample.Key, sample.Value);
                    }
                }
                foreach (KeyValuePair<string, double> sample in rawFTICR[i].APPI.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(sample.Key))
                        continue;
                    else
                    {
                        computedClassWeightPercents.Add(sample.Key, sample.Value);
                    }
                }
                foreach (KeyValuePair<string, double> sample in rawFTICR[i].ESINeg.SignalClassDictionary)
                {
                    if (computedClassWeightPercents.ContainsKey(sample.Key))
                        continue;
                    else
                    {
                        computedClassWeightPercents.Add(sample.Key, sample.Value);
                    }
                }


            }

            // An empty result, such as when no whole-range cut exists, is reported as failure.
            if (computedClassWeightPercents.Count > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Rescales each class grid in place so that its 100 by 50 cells sum to one. The arrays are
        /// modified, not the dictionary, so enumerating the dictionary while writing cells is
        /// allowed. The method always returns true.
        /// </summary>
        private bool NormalizeCompositeDistribution(ref Dictionary<string, double[,]> computedCompositeDistribution)
        {
            foreach (KeyValuePair<string, double[,]> sample in computedCompositeDistribution)
            {
                // The total is taken over the whole grid before any cell is changed, so every cell
                // is divided by the same sum.
                double total = .0;
                for (int i = 0; i < 100; i++)
                {
                    for (int j = 0; j < 50; j++)
                    {
                        total = total + sample.Value[i, j];

                    }
                }
                for (int i = 0; i < 100; i++)
                {
                    for (int j = 0; j < 50; j++)
                    {

                        // Example: a grid whose only non-zero cells hold 2 and 6 has total 8, and
                        // those cells become 0.25 and 0.75. A grid with total zero gives NaN in
                        // every cell.
                        sample.Value[i, j] = sample.Value[i, j] / total;
                    }
                }
            }



            return true;
        }
    }
}
