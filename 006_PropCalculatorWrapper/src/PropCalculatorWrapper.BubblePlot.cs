/*
 * Builds integer bubble-plot grids indexed by carbon number (row) and DBE (column, below 50). One
 * path uses the model's computed mass fractions; the other uses experimental composite
 * distributions. The calculated path gets the window from the fine-tuned assay, accumulates
 * molecules of the requested classes into cells, and scales them against the largest cell. The
 * experimental path takes a cached composite distribution or reads and normalizes fresh inputs. It
 * maps class type indices to raw-data keys through MolTypeToRawDataClassMapping and sums the class
 * grids with AddClassDistribution before scaling. The eight-argument experimental overload returns
 * the selected classes' content share through classExpWtFracMax, which the calculated method
 * accepts as a cap. The boundary methods widen caller-seeded axis limits, and PropertyAdjustment
 * applies per-cut constant or formula adjustments to a property table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;


namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {

        //-----** Methods for bubble plot **-------
        public int[][] RetrieveMCCalcMassFracForBubblePlot(IAfamAssay assay, List<string> UIPlotClassName, string baseType,
           double IBPinC, double FBPinC, Int32 maxPointPeak, double classExpWtFracMax, bool normalizeByAssay)
        {
            // Accumulates a cell value for each molecule in the sloppy temperature window whose
            // type is among the requested classes. The value is sFactor × mass fraction ÷
            // molecular weight, and the cell is keyed by carbon number and DBE. Every cell is then
            // scaled to an int against the largest cell and against the selected classes' share
            // relative to the largest class. Returns null when the assay's mass fraction count
            // differs from the model's pure-component count.
            int[] NumberCarbon;
            Int32 pureNumber;
            int[] NumberC;
            int[] typemol;
            int[] iDBE;
            double[] MolMW;
            string[] classtype;
            double[] massfrac;
            SloppyInfo mySloppyInfo;
            List<Int32> UIPlotType = new List<Int32>();
            double[] wtDHTbk;
            // Rows run from carbon number 0 up to the largest model carbon number, so NumberC[iX]
            // always indexes a row. Each row has 50 DBE columns, and the DBE guard below keeps the
            // column in range.
            double[][] Distribution = new double[MolModelSignal.NumCarbon().Max() + 1][];
            int[][] retArray = new int[MolModelSignal.NumCarbon().Max()+1][];
            double sum;
            double wtclass;
            double wttotal;
            double[] wtDHclass;
            double wtDHmax;

            for (int iDC = 0; iDC < (MolModelSignal.NumCarbon().Max() + 1); ++iDC) { Distribution[iDC] = new double[50]; }
            for (int iDC = 0; iDC < (MolModelSignal.NumCarbon().Max() + 1); ++iDC) { retArray[iDC] = new int[50]; }

            // The fine-tuned assay supplies only the sloppy window below; the mass fractions
            // themselves are still read from the caller's assay.
            MolModelAssay afterTune = GetMolAssayAfterFineTune(assay);

            //Process class type input
            if (assay.MolChar.MCAssayVersion == "" || assay.MolChar == null || assay.MolChar.MassFrac == null)
            {
                // With no recorded assay version or no mass fractions, the model's default pure
                // count is used. Otherwise the count depends on the version and on the length of
                // the mass fraction array.
                pureNumber = MolModelSignal.NumberPure();
            }
            else
            {
                pureNumber = MolModelSignal.NumberPure(assay.MolChar.MCAssayVersion, assay.MolChar.MassFrac.Count());
            }
            NumberC = MolModelSignal.NumCarbon();
            typemol = MolModelSignal.MolType();
            iDBE = MolModelSignal.MoleculeDBE();
            MolMW = MolModelSignal.MW();
            classtype = MolModelSignal.ClassType();
            massfrac = assay.MolChar.MassFrac;

            // Any mismatch aborts with null, because every later array is indexed by the same
            // molecule index iX.
            if (massfrac.Count() != pureNumber)
            {
                return null;
            }

            // Maps each requested class name to its index in ClassType. These indices are compared
            // with MolType values below, so a class's position in ClassType acts as its molecule
            // type code. Unmatched names are dropped, duplicates are kept once, and the inner
            // break stops at the first matching index.
            for (int iX = 0; iX < UIPlotClassName.Count(); ++iX)
            {
                for (int iXX = 0; iXX < classtype.Count(); ++iXX)
                {
                    if (UIPlotClassName[iX] == classtype[iXX])
                    {
                        if (!UIPlotType.Contains(iXX))
                        {
                            UIPlotType.Add(iXX);
                        }
                        break;
                    }
                }
            }

            wtDHTbk = new double[MolModelSignal.Tbk().Count()];
            for (int i = 0; i < MolModelSignal.Tbk().Count(); ++i)
            {
                wtDHTbk[i] = MolModelSignal.Tbk()[i];
            }

            if (assay.MolChar.AdjTb != null && assay.MolChar.AdjTb.Count() == wtDHTbk.Count() && assay.MCFineTune)
            {
                for (int i = 0; i < MolModelSignal.Tbk().Count(); ++i)
                {
                    wtDHTbk[i] = assay.MolChar.AdjTb[i];
                }
            }

            // Fills mySloppyInfo with c1 and c2, the inclusive molecule index range used below,
            // and with sFactor, the per-molecule multiplier applied inside that range.
            afterTune.SetExtendedSloppyMCTemperatureRange(IBPinC, FBPinC, out mySloppyInfo);

            sum = 0.0;
            wttotal = 0.0;
            wtDHmax = 0.0;

            wtDHclass = new double[typemol.Length];
            wtclass = 0.0;

            for (int iX = mySloppyInfo.c1; iX <= mySloppyInfo.c2; ++iX)
            {
                // put mass of all Molcular classes into wtDHclass[imol], then normalize
                {
                    // sum and wtDHclass take every molecule in the window, selected or not, so the
                    // class totals and the grand total share one basis.
                    sum += mySloppyInfo.sFactor[iX] * massfrac[iX] / MolMW[iX];
                    wtDHclass[typemol[iX]] += mySloppyInfo.sFactor[iX] * massfrac[iX] / MolMW[iX];
                }

                if (!UIPlotType.Contains(typemol[iX])) continue;

                // Molecules with a DBE of 50 or more do not fit the grid and are left out of the
                // cell and of wtclass, though they still count in sum and wtDHclass.
                if (iDBE[iX] < 50)
                {
                    Distribution[NumberC[iX]][iDBE[iX]] += mySloppyInfo.sFactor[iX] * massfrac[iX] / MolMW[iX];
                    wtclass += mySloppyInfo.sFactor[iX] * massfrac[iX] / MolMW[iX];

                    // Tracks the largest cell as it grows; with non-negative contributions the
                    // final value equals the largest cell in the grid.
                    if (Distribution[NumberC[iX]][iDBE[iX]] > wtDHmax) wtDHmax = Distribution[NumberC[iX]][iDBE[iX]];
                }

            }

            // wtclass becomes the selected classes' share of the window total. The same condition
            // guards the division of wttotal below, so both stay raw sums together when either
            // value is zero.
            if (sum > 0.0 && wtclass > 0.0) wtclass /= sum; //optional normalization

            // find the largest weight fraction of all class types
            for (int iX = 0; iX < wtDHclass.Length; ++iX)
            {
                // wttotal ends as the largest single class total, not the grand total.
                if (wtDHclass[iX] > wttotal) wttotal = wtDHclass[iX];
            }

            if (sum > 0.0 && wtclass > 0.0) wttotal /= sum; //optional normalization

            // limit: Since wtclass means highlight selected class weight fraction percentage in total,
            //        normalize final output to let to let max value of input be the input value.
            if (classExpWtFracMax > 0.0)
                wtDHmax *= classExpWtFracMax / wtclass;

            // Each cell becomes maxPointPeak × cell ÷ wtDHmax × wtclass ÷ wttotal. Example: with
            // maxPointPeak 100, wtclass 0.3, wttotal 0.5 and no cap, the largest cell gives 100 ×
            // 1 × 0.6 = 60. With classExpWtFracMax 0.6, wtDHmax was first multiplied by 0.6 ÷ 0.3
            // = 2, so the same cell gives 30. When wtDHmax is zero every cell stays 0.
            if (wtDHmax > 0)
                for (Int32 i = 0; i < Distribution.Count(); ++i)
                {
                    for (Int32 j = 0; j < Distribution[i].Count(); ++j)
                    {
                        // Convert.ToInt16 rounds to the nearest integer, with ties to even, and
                        // throws OverflowException for results above 32767.
                        retArray[i][j] = Convert.ToInt16(maxPointPeak * Distribution[i][j] / wtDHmax * wtclass / wttotal);
                    }
                }

            return retArray;
        }

        //Retrieve experimental data
        public int[][] RetrieveMCExpDataForBubblePlot(IAfamAssay assay, List<string> UIPlotClassName, string baseType,
          double IBPinC, double FBPinC, Int32 maxPointPeak, ref double classExpWtFracMax)
        {
            // Builds the experimental grid by summing the composite distributions of the requested
            // classes, scaling so the largest summed cell maps to maxPointPeak. classExpWtFracMax
            // is not changed here. A cached ComputedCompositeDistribution takes precedence.
            // Otherwise the three readers fill one dictionary, which is normalized only if at
            // least one of them reports data.
            bool ReadFTIR = false;
            bool ReadGC = false;
            bool ReadNoise = false;
            bool NormalizeComposite = false;

            Dictionary<string, double[,]> dProdComp;
            Dictionary<string, double> dClassContent;

            if (assay.MolChar.ComputedCompositeDistribution != null)
                dProdComp = assay.MolChar.ComputedCompositeDistribution;
            else
            {
                //read the computed bubble data from the composite distro
                ReadFTIR = ReadFTICRInput(assay, out dProdComp, out dClassContent);
                // The first reader creates the dictionaries through its out parameters, and the
                // next two receive them by ref and add to them, so the first call must come first.
                ReadGC = ReadGCFIToFInput(assay, ref dProdComp, ref dClassContent);
                ReadNoise = ReadNOISEToFInput(assay, ref dProdComp, ref dClassContent);
                if (ReadFTIR || ReadGC || ReadNoise)
                    NormalizeComposite = NormalizeCompositeDistribution(ref dProdComp);
            }

            double[][] Distribution = new double[MolModelSignal.NumCarbon().Max()+1][];
            for (int iDC = 0; iDC < (MolModelSignal.NumCarbon().Max()+1); ++iDC) { Distribution[iDC] = new double[50]; }

            int[][] retArray = new int[MolModelSignal.NumCarbon().Max()+1][];
            for (int iDC = 0; iDC < (MolModelSignal.NumCarbon().Max()+1); ++iDC) { retArray[iDC] = new int[50]; }

            string[] classtype = MolModelSignal.ClassType();
            List<Int32> UIPlotType = new List<Int32>();
            // adj has 100 rows by 50 columns, and AddClassDistribution clips each source to that
            // size. The later loops read only as many rows as Distribution has.
            double[,] adj = new double[100, 50];

            for (int iX = 0; iX < UIPlotClassName.Count(); ++iX)
            {
                // LIMIT:
                // For now, use legacy MolMW class names.
                // At the future we might have to change this function to accept class names 
                // rather than class type of molecular model.
                for (int iXX = 0; iXX < classtype.Count(); ++iXX)
                {
                    if (UIPlotClassName[iX] == classtype[iXX])
                    {
                        if (!UIPlotType.Contains(iXX))
                        {
                            UIPlotType.Add(iXX);
                        }

                        // Model type indices are translated to the raw-data keys used in the
                        // composite dictionary. A class with no mapping or no data adds nothing,
                        // and a name listed twice adds its grid twice, since only UIPlotType is
                        // deduplicated.
                        if (MolTypeToRawDataClassMapping.ContainsKey(iXX))
                            if (dProdComp.ContainsKey(MolTypeToRawDataClassMapping[iXX]))
                                AddClassDistribution(adj, dProdComp[MolTypeToRawDataClassMapping[iXX]]);
                        break;
                    }
                }
            }


            // Add bubble data of selected classes
            double wtDHmax = 0.0;
            for (int i = 0; i < Distribution.Count(); ++i)
            {
                for (int j = 0; j < Distribution[i].Count(); ++j)
                {
                    // Only positive summed cells are copied. wtDHmax is the largest summed cell
                    // across the rows Distribution covers.
                    if (adj[i, j] > 0.0)
                        Distribution[i][j] = adj[i, j];

                    if (adj[i, j] > wtDHmax) wtDHmax = adj[i, j];
                }
            }

            // Normalize bubble plot against largest experimental mass fraction
            if (wtDHmax > 0)
                for (Int32 i = 0; i < Distribution.Count(); ++i)
                {
                    for (Int32 j = 0; j < Distribution[i].Count(); ++j)
                    {
                        // The largest cell maps to maxPointPeak; with maxPointPeak 100, a cell at
                        // a quarter of the maximum gives 25. With no positive data the grid stays
                        // all zeros.
                        retArray[i][j] = Convert.ToInt16((maxPointPeak * Distribution[i][j] / wtDHmax));
                    }
                }

            return retArray;
        }

        /// <summary>
        /// Like the seven-argument overload, but the grid is also weighted by the selected classes'
        /// experimental content, and that share is returned through classExpWtFracMax. The three
        /// readers always run. The cached ComputedCompositeDistribution replaces their result only
        /// when normalization did not succeed, including when no reader found data.
        /// </summary>
        public int[][] RetrieveMCExpDataForBubblePlot(IAfamAssay assay, List<string> UIPlotClassName, string baseType,
           double IBPinC, double FBPinC, Int32 maxPointPeak, ref double classExpWtFracMax, bool normalizeByAssay)
        {
            bool ReadFTIR = false;
            bool ReadGC = false;
            bool ReadNoise = false;
            bool NormalizeComposite = false;

            Dictionary<string, double[,]> ProdCompDic;
            Dictionary<string, double> dClassContent;

            //read the computed bubble data from the composite distro
            ReadFTIR = ReadFTICRInput(assay, out ProdCompDic, out dClassContent);
            ReadGC = ReadGCFIToFInput(assay, ref ProdCompDic, ref dClassContent);
            ReadNoise = ReadNOISEToFInput(assay, ref ProdCompDic, ref dClassContent);
            if (ReadFTIR || ReadGC || ReadNoise)
                NormalizeComposite = NormalizeCompositeDistribution(ref ProdCompDic);

            // dClassContent still comes from the readers even when the cached distribution
            // supplies the grids.
            if (!NormalizeComposite && assay.MolChar.ComputedCompositeDistribution != null)
                ProdCompDic = assay.MolChar.ComputedCompositeDistribution;

            double[][] Distribution = new double[MolModelSignal.NumCarbon().Max() + 1][];
            for (int iDC = 0; iDC < (MolModelSignal.NumCarbon().Max() + 1); ++iDC) { Distribution[iDC] = new double[50]; }

            int[][] retArray = new int[MolModelSignal.NumCarbon().Max()+1][];
            for (int iDC = 0; iDC < (MolModelSignal.NumCarbon().Max()+1); ++iDC) { retArray[iDC] = new int[50]; }

            string[] classtype = MolModelSignal.ClassType();
            List<Int32> UIPlotType = new List<Int32>();
            double[,] adj = new double[100, 50];

            double classExperimentalWF = 0.0;
            double totalExperimentalWF = 0.0;
            double maxExperimentalWF = 0.0;

            for (int iX = 0; iX < UIPlotClassName.Count(); ++iX)
            {
                // LIMIT:
                // For now, use legacy MolMW class names.
                // At the future we might have to change this function to accept class names 
                // rather than class type of molecular model.
                for (int iXX = 0; iXX < classtype.Count(); ++iXX)
                {
                    if (UIPlotClassName[iX] == classtype[iXX])
                    {
                        if (!UIPlotType.Contains(iXX))
                        {
                            UIPlotType.Add(iXX);
                        }

                        if (MolTypeToRawDataClassMapping.ContainsKey(iXX))
                        {
                            // Class content is looked up by the UI class name, while grids are
                            // looked up by the mapped raw key. A class contributes its grid only
                            // when it also has a content entry.
                            if (dClassContent.ContainsKey(UIPlotClassName[iX]))
                            {
                                classExperimentalWF += dClassContent[UIPlotClassName[iX]];

                                if (ProdCompDic.ContainsKey(MolTypeToRawDataClassMapping[iXX]))
                                    AddClassDistribution(adj, ProdCompDic[MolTypeToRawDataClassMapping[iXX]]);
                            }
                        }

                        break;
                    }
                }
            }

            // Compute totalExperimentalWF and maxExperimentalWF
            foreach (KeyValuePair<string, double> tmp in dClassContent)
            {
                // The total and the largest content run over every class in dClassContent, not
                // only the selected ones.
                totalExperimentalWF += tmp.Value;
                if (maxExperimentalWF < tmp.Value) maxExperimentalWF = tmp.Value;
            }

            // Normalize, Max of Class Wt.Frac = 1
            if (totalExperimentalWF > 0.0)
            {
                // After this, classExperimentalWF is the selected share of all content and
                // maxExperimentalWF is the largest single class share.
                classExperimentalWF /= totalExperimentalWF;
                maxExperimentalWF /= totalExperimentalWF;
            }

            // Keeps the division below finite. With no content, the ratio falls back to the raw
            // selected share.
            if (maxExperimentalWF <= 0.0) maxExperimentalWF = 1.0;

            double wtDHmax = 0.0;
            for (int i = 0; i < Distribution.Count(); ++i)
            {
                for (int j = 0; j < Distribution[i].Count(); ++j)
                {
                    // Cells are scaled by the selected share ÷ the largest share, but wtDHmax
                    // stays the raw maximum, so the peak cell ends at maxPointPeak × that ratio.
                    // Example: contents of 30 (selected) and 70 give 0.3 ÷ 0.7, so with
                    // maxPointPeak 100 the peak cell becomes 42.857 and rounds to 43.
                    if (adj[i, j] > 0.0)
                        Distribution[i][j] = adj[i, j] * classExperimentalWF / maxExperimentalWF;

                    if (adj[i, j] > wtDHmax) wtDHmax = adj[i, j];
                }
            }
            // When no selected class has content, classExpWtFracMax keeps the caller's value;
            // otherwise it carries the selected share, 0.3 in the example above.
            if (classExperimentalWF > 0.0) classExpWtFracMax = classExperimentalWF;

            // Normalize bubble plot against largest experimental mass fraction
            if (wtDHmax > 0)
                for (Int32 i = 0; i < Distribution.Count(); ++i)
                {
                    for (Int32 j = 0; j < Distribution[i].Count(); ++j)
                    {
                        retArray[i][j] = Convert.ToInt16((maxPointPeak * Distribution[i][j] / wtDHmax));
                    }
                }

            return retArray;
        }

        //Retrieve calculation bubble plot boundaries
        public double RetrieveMCCalcBoundariesForBubblePlot(IAfamAssay assay, List<string> UIPlotClassName, string baseType,
          double IBPinC, double FBPinC, Int32 maxPointPeak, ref double xmin, ref double xmax, ref double ymin, ref double ymax)
        {
            // Builds the same carbon-by-DBE grid as RetrieveMCCalcMassFracForBubblePlot, but from
            // raw mass fractions without sFactor or molecular weight, over the window from
            // SetZeroSloppyMCTemperatureRange. It scales the grid to 0..10000 and widens xmin/xmax
            // (carbon number) and ymin/ymax (DBE column) to cover every nonzero cell. Returns the
            // largest raw cell, or 0.0 with the bounds untouched when the mass fraction count
            // mismatches.
            int[] NumberCarbon;
            Int32 pureNumber;
            int[] NumberC;
            int[] typemol;
            int[] iDBE;
            double[] MolMW;
            string[] classtype;
            double[] massfrac;
            SloppyInfo mySloppyInfo;
            List<Int32> UIPlotType = new List<Int32>();

            double[][] Distribution = new double[MolModelSignal.NumCarbon().Max() + 1][];
            int[][] retArray = new int[MolModelSignal.NumCarbon().Max()+1][];
            double sum;
            double wtDHmax;
            for (int iDC = 0; iDC < (MolModelSignal.NumCarbon().Max() + 1); ++iDC) { Distribution[iDC] = new double[50]; }
            for (int iDC = 0; iDC < (MolModelSignal.NumCarbon().Max()+ 1); ++iDC) { retArray[iDC] = new int[50]; }

            MolModelAssay afterTune = GetMolAssayAfterFineTune(assay);

            //Process class type input
            if (assay.MolChar.MCAssayVersion == "" || assay.MolChar == null || assay.MolChar.MassFrac == null)
            {
                pureNumber = MolModelSignal.NumberPure();
            }
            else
            {
                pureNumber = MolModelSignal.NumberPure(assay.MolChar.MCAssayVersion, assay.MolChar.MassFrac.Count());
            }
            NumberC = MolModelSignal.NumCarbon();
            typemol = MolModelSignal.MolType();
            iDBE = MolModelSignal.MoleculeDBE();
            classtype = MolModelSignal.ClassType();
            massfrac = assay.MolChar.MassFrac;

            if (massfrac.Count() != pureNumber)
            {
                return 0.0;
            }

            for (int iX = 0; iX < UIPlotClassName.Count(); ++iX)
            {
                for (int iXX = 0; iXX < classtype.Count(); ++iXX)
                {
                    if (UIPlotClassName[iX] == classtype[iXX])
                    {
                        if (!UIPlotType.Contains(iXX))
                        {
                            UIPlotType.Add(iXX);
                        }
                        break;
                    }
                }
            }

            // Only c1 and c2 are read from this window; sFactor is not used in this method.
            afterTune.SetZeroSloppyMCTemperatureRange(IBPinC, FBPinC, out mySloppyInfo);

            sum = 0.0;
            wtDHmax = 0.0;
            for (int iX = mySloppyInfo.c1; iX <= mySloppyInfo.c2; ++iX)
            {
                if (!UIPlotType.Contains(typemol[iX])) continue;

                if (iDBE[iX] < 50)
                {
                    // Plain mass fractions are summed, so the returned maximum is in mass fraction
                    // units, not divided by molecular weight as in the plotting method.
                    Distribution[NumberC[iX]][iDBE[iX]] += massfrac[iX];
                    if (Distribution[NumberC[iX]][iDBE[iX]] > wtDHmax) wtDHmax = Distribution[NumberC[iX]][iDBE[iX]];
                }

            }

            if (wtDHmax > 0)
                for (Int32 i = 0; i < Distribution.Count(); ++i)
                {
                    for (Int32 j = 0; j < Distribution[i].Count(); ++j)
                    {
                        // Cells below 0.00005 of the maximum round to 0 and so do not widen the
                        // bounds.
                        retArray[i][j] = Convert.ToInt16((10000 * Distribution[i][j] / wtDHmax));

                        if (retArray[i][j] > 0)
                        {
                            Int32 iMAX = Convert.ToInt32(i);
                            Int32 iMIN = Convert.ToInt32(i);
                            Int32 jMAX = Convert.ToInt32(j);
                            Int32 jMIN = Convert.ToInt32(j);

                            // The bounds only ever widen, so the caller must seed them and can
                            // pass them through several calls to get a union. Example: seeded with
                            // xmin 1000 and xmax -1, nonzero cells at carbon 12 and 30 leave xmin
                            // 12 and xmax 30.
                            if (iMAX > xmax) xmax = Convert.ToDouble(iMAX);
                            if (iMIN < xmin) xmin = Convert.ToDouble(iMIN);
                            if (jMAX > ymax) ymax = Convert.ToDouble(jMAX);
                            if (jMIN < ymin) ymin = Convert.ToDouble(jMIN);
                        }
                    }

                }

            return wtDHmax;
        }


        //Retrieve experiment bubble plot boundaries
        public double RetrieveMCExpDataBoundariesForBubblePlot(IAfamAssay assay, List<string> UIPlotClassName, string baseType,
          double IBPinC, double FBPinC, Int32 maxPointPeak, ref double xmin, ref double xmax, ref double ymin, ref double ymax)
        {
            // Uses the same source selection and class summing as the seven-argument
            // RetrieveMCExpDataForBubblePlot. It then applies the same 0..10000 scaling and bound
            // widening as RetrieveMCCalcBoundariesForBubblePlot, and returns the largest summed
            // experimental cell.
            bool ReadFTIR = false;
            bool ReadGC = false;
            bool ReadNoise = false;
            bool NormalizeComposite = false;

            Dictionary<string, double[,]> dProdComp;
            Dictionary<string, double> dClassContent;

            if (assay.MolChar.ComputedCompositeDistribution != null)
                dProdComp = assay.MolChar.ComputedCompositeDistribution;
            else
            {
                //read the computed bubble data from the composite distro
                ReadFTIR = ReadFTICRInput(assay, out dProdComp, out dClassContent);
                ReadGC = ReadGCFIToFInput(assay, ref dProdComp, ref dClassContent);
                ReadNoise = ReadNOISEToFInput(assay, ref dProdComp, ref dClassContent);
                if (ReadFTIR || ReadGC || ReadNoise)
                    NormalizeComposite = NormalizeCompositeDistribution(ref dProdComp);
            }

            double[][] Distribution = new double[MolModelSignal.NumCarbon().Max() + 1][];
            for (int iDC = 0; iDC < (MolModelSignal.NumCarbon().Max() + 1); ++iDC) { Distribution[iDC] = new double[50]; }

            int[][] retArray = new int[MolModelSignal.NumCarbon().Max()+1][];
            for (int iDC = 0; iDC < (MolModelSignal.NumCarbon().Max()+1); ++iDC) { retArray[iDC] = new int[50]; }

            string[] classtype = MolModelSignal.ClassType();
            List<Int32> UIPlotType = new List<Int32>();
            double[,] adj = new double[100, 50];

            for (int iX = 0; iX < UIPlotClassName.Count(); ++iX)
            {
                // Leavs code, for now,  to use legacy molmw class name mapping
                // At the future we might have to change to this function to accept class names 
                // rather than class type of molecular model.
                for (int iXX = 0; iXX < classtype.Count(); ++iXX)
                {
                    if (UIPlotClassName[iX] == classtype[iXX])
                    {
                        if (!UIPlotType.Contains(iXX))
                        {
                            UIPlotType.Add(iXX);
                        }

                        // Use an example: Computed composite distro has data of GC Norm as 
                        // key, but Molmw GC Norm class has type GC_NORM. 
                        // Thus, we need to do a mapping when we say "let's check class GC_NORM"
                        if (MolTypeToRawDataClassMapping.ContainsKey(iXX))
                            if (dProdComp.ContainsKey(MolTypeToRawDataClassMapping[iXX]))
                                AddClassDistribution(adj, dProdComp[MolTypeToRawDataClassMapping[iXX]]);

                        break;
                    }
                }
            }

            double wtDHmax = 0.0;
            for (int i = 0; i < Distribution.Count(); ++i)
            {
                for (int j = 0; j < Distribution[i].Count(); ++j)
                {
                    if (adj[i, j] > 0.0)
                        Distribution[i][j] = adj[i, j];

                    if (adj[i, j] > wtDHmax) wtDHmax = adj[i, j];
                }
            }

            // Compute and normalize bubble plot
            if (wtDHmax > 0)
                for (Int32 i = 0; i < Distribution.Count(); ++i)
                {
                    for (Int32 j = 0; j < Distribution[i].Count(); ++j)
                    {
                        // The largest summed cell maps to 10000, and a cell at half the maximum
                        // maps to 5000.
                        retArray[i][j] = Convert.ToInt16((10000 * Distribution[i][j] / wtDHmax)); // Bubble Data scaled from 0 to 10000

                        if (retArray[i][j] > 0)
                        {
                            Int32 iMAX = Convert.ToInt32(i);
                            Int32 iMIN = Convert.ToInt32(i);
                            Int32 jMAX = Convert.ToInt32(j);
                            Int32 jMIN = Convert.ToInt32(j);

                            if (iMAX > xmax) xmax = Convert.ToDouble(iMAX);
                            if (iMIN < xmin) xmin = Convert.ToDouble(iMIN);
                            if (jMAX > ymax) ymax = Convert.ToDouble(jMAX);
                            if (jMIN < ymin) ymin = Convert.ToDouble(jMIN);
                        }
                    }
                }

            return wtDHmax;
        }

        List<double> ParallelEstimateMicrocutDensity(IAfamAssay assay)
        {
            List<double> dens;
            dens = new List<double>();
            return dens;
        }

        /// <summary>
        /// Evaluates 1.0475 − 0.0001511·boil + 7.127E-08·boil² − 116.4/boil and multiplies the
        /// result by NBS_RO60. Example: boil 600 gives 1.0475 − 0.09066 + 0.02566 − 0.194 = 0.7885
        /// before scaling. A boil of zero makes the last term infinite, giving negative infinity in
        /// double arithmetic.
        /// </summary>
        double Par_sg_lee_kesler(double boil)
        {
            double sg = 1.0475 - 0.0001511 * boil + 7.127E-08 * boil * boil
                - 116.4 / boil;

            sg *= NBS_RO60;
            return sg;
        }

        /// <summary>
        /// Adds src into adj cell by cell over the overlapping rows and columns only. A larger
        /// source is truncated, and a smaller one leaves the rest of adj unchanged.
        /// </summary>
        private static void AddClassDistribution(double[,] adj, double[,] src)
        {
            for (int i = 0; i < adj.GetLength(0) && i < src.GetLength(0); ++i)
                for (int j = 0; j < adj.GetLength(1) && j < src.GetLength(1); ++j)
                    adj[i, j] += src[i, j];
        }

        /// <summary>
        /// For every cut and property of the target table, finds the matching PIMS property code
        /// and picks an adjustment record for that cut. It then adds a constant offset to the cell
        /// or overwrites the cell with a formula result, creating the cell when absent. The crude
        /// used is the PIMS table assay at branchIdx.
        /// </summary>
        public void PropertyAdjustment(IAfamAssay assay, IAfamPropertiesForCutsTable target, IAfamPIMSTables PIMSTables, int branchIdx, Dictionary<string, double[]> SCDProdComp)
        {
            IEnumerable<IAfamCutDescription> cuts = target.Cuts.Cuts;
            IEnumerable<IAfamPropertyInstance> properties = target.Properties.PropertyInstances;

            // ElementAt throws ArgumentOutOfRangeException when branchIdx is not below the number
            // of assays.
            IAfamCutCrudes curCrude = PIMSTables.PIMSTableAssays.ElementAt(branchIdx).CutCrudes;
            List<IAfamCutCrudesPropertyInfo> PropInfoList = PIMSTables.PropInfoList;

            foreach (IAfamCutDescription cut in cuts)
            {
                string cutName = cut.Name;
                int iY = target.Cuts.IndexOf(cut);

                foreach (IAfamPropertyInstance property in properties)
                {
                    string PIMSPropCode = string.Empty;
                    int iX = -1;

                    // The first PropInfoList entry whose property instance compares equal supplies
                    // the code. Properties with no match keep iX at -1 and are skipped.
                    foreach (IAfamCutCrudesPropertyInfo PipeYardPropInfo in PropInfoList)
                    {
                        IAfamPropertyInstance PipeYardProp = PipeYardPropInfo.AssayManagerPropInstance;
                        if (PipeYardProp != null)
                        {
                            // Currently, using GUI std description of the properties
                            if (PipeYardProp.CompareTo(property) == 0) // Name and PropGroup and PropType
                            {
                                PIMSPropCode = PipeYardPropInfo.PIMSPropertyCode;
                                iX = target.Properties.IndexOf(property);
                                break;
                            }
                        }
                    }
                    if (iX < 0)
                        continue;

                    IAfamPropertyCutTableInfo propInfo = null;
                    bool bOriginalNull = false;
                    // Adjustments are looked up only for cuts present in PropertyCutTableInfoDic;
                    // other cuts keep their values.
                    if (curCrude.PropertyCutTableInfoDic.ContainsKey(cutName))
                    {
                        Dictionary<string, IAfamPropertyCutTableInfo> tmp = curCrude.PropertyCutTableInfoDic[cutName];
                        // First, check if there are user input adjustment from property table
                        if (tmp.ContainsKey(PIMSPropCode))
                        {
                            propInfo = tmp[PIMSPropCode];
                        }

                        // Then, check if there are static coefficients
                        curCrude.PropertyCutTableInfoDic.First().Value.TryGetValue(PIMSPropCode, out IAfamPropertyCutTableInfo t);
                        // The entry for the same code under the dictionary's first cut, in
                        // enumeration order, overrides the per-cut entry whenever it holds a
                        // formula or a value. bOriginalNull then lets it apply even when it is not
                        // checked.
                        if (t != null && (!string.IsNullOrEmpty(t.AdjustmentFormula) || t.AdjustmentValue != null))
                        {
                            propInfo = t;   // Feedstock adjustment or crude pool adjustment
                            bOriginalNull = true;
                        }
                    }

                    if (propInfo != null)
                    {
                        // A per-cut entry applies only when IsChecked is set and it has a formula
                        // or a value.
                        if ((propInfo.IsChecked || bOriginalNull) && (!string.IsNullOrEmpty(propInfo.AdjustmentFormula) || propInfo.AdjustmentValue != null))
                        {
                            // constant first,
                            if (propInfo.AdjustmentValue != null)
                            {
                                // When both a value and a formula exist, only the value is used.
                                // It is added to an existing cell, so repeated calls accumulate: a
                                // cell of 10 with an adjustment of 2 becomes 12, then 14.
                                if (target[iY, iX] == null)
                                {
                                    IAfamPropertyValue curVal = target.CreateAt(iY, iX);
                                    curVal.ValueInDefaultUnits = (double)(propInfo.AdjustmentValue);
                                }
                                else
                                    target[iY, iX].ValueInDefaultUnits += (double)(propInfo.AdjustmentValue);
                            }
                            else if (!string.IsNullOrEmpty(propInfo.AdjustmentFormula))
                            {
                                double[] SCDSolnInfo = null;
                                // SCDSolnInfo stays null when there is no SCD data for this cut;
                                // the whole SCD dictionary is passed to the formula as well.
                                if (SCDProdComp != null)
                                {
                                    if (SCDProdComp.ContainsKey(cutName))
                                    {
                                        SCDSolnInfo = SCDProdComp[cutName];
                                    }
                                }


                                double propResult = EvaluateFormula(assay, cut, propInfo.AdjustmentFormula,
                                       propInfo.IndependentPropertyInstanceDic,
                                       curCrude, SCDProdComp, SCDSolnInfo);

                                // A result equal to FEMPTY leaves the cell untouched; any other
                                // result replaces the cell rather than being added to it.
                                if (propResult != FEMPTY)
                                {
                                    if (target[iY, iX] == null)
                                    {
                                        IAfamPropertyValue curVal = target.CreateAt(iY, iX);
                                        curVal.ValueInDefaultUnits = propResult;
                                    }
                                    else
                                        target[iY, iX].ValueInDefaultUnits = propResult;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
