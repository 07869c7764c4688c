/*
 * Belongs to the nested SCDTower class and serves two jobs around a column calculation.
 * WriteOutSCDResults is switched on by the MicroCutFile environment variable and appends a
 * plain-text report of convergence, product ECPs and yields, per-micro-cut product compositions
 * and assay properties. It reads micro cut data from the feed, or also from its assay when asked.
 * GetAfamProp turns one named assay property into a per-cut array for that report. RunOOMFWithSCD
 * puts OOMF on PATH through AddOOMFPath, builds a fresh native CSCDWrapper, configures one column
 * fed by one crude and runs an OOMF simulation. It then derives a temperature curve for each
 * product row, using GetColumnProductDistCurve for the Celsius–Kelvin handling around Blend_TBP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;
using Microsoft.Win32;
using SCDVisualization.SCDAccess;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        public partial class SCDTower
        {
            #region Tower Methods
            /// <summary>
            /// Returns false only when the MicroCutFile switch is off. Past that check it returns
            /// true even if writing fails, because every exception inside the try is swallowed.
            /// Sections go out in a fixed order. The assay rows, the volume sharp split and the
            /// property rows appear only when ReportAssayProps is true, and in that case
            /// feed.GetAssay supplies the micro cut table.
            /// </summary>
            public bool WriteOutSCDResults(SCDFeed feed, int ConvergeStatus, int num_stream,
                double[] ecpTemp, double[] ecpTemp_new, double[] ProdECPs, double[] ProdYields_new, string[] ProdName,
                int num_pureComp, int num_totMC, double[][] ProdComposition,
                IAfamCutCrudes CutCrudeObject, int YieldBasis, bool ReportAssayProps)
            {
                string str_Accept = System.Environment.GetEnvironmentVariable("MicroCutFile");
                // The report is written only when the variable exists, is not "0" and is not
                // "false" in any letter case. A null value short-circuits the test, so
                // ToUpperInvariant is never reached with null.
                if (!((str_Accept != null) && (str_Accept != "0")) || (str_Accept.ToUpperInvariant() == "FALSE"))
                {
                    return false;
                }
                bool WriteResult = true;
                try
                {
                    // assay and the cut arrays stay null when ReportAssayProps is false. Every
                    // later use of them sits behind that flag, or behind a sentinel test joined to
                    // it.
                    IAfamAssay assay = default(IAfamAssay);
                    double[] CutYieldByWtArray = null;
                    double[] CutYieldByVolArray = null;
                    double[] STDByWtArray = null;
                    if (ReportAssayProps)
                    {
                        assay = feed.GetAssay();
                        // GetAfamProp returns null when the property has no instances or the table
                        // has no cuts. Indexing such a result later throws, and the catch below
                        // then ends the report at that point.
                        CutYieldByWtArray = GetAfamProp(assay.MicroCuts, "CutYieldByWt");
                        CutYieldByVolArray = GetAfamProp(assay.MicroCuts, "CutYieldByVol");
                        STDByWtArray = GetAfamProp(assay.MicroCuts, "StdLiquidDensity");
                    }
                    // Append is set, so each call adds a new block to the file in the process's
                    // current working directory rather than replacing earlier results.
                    TextWriter tw = new StreamWriter("SCDResult.txt", true);
                    string OutString = "";
                    OutString = "SCD Results for " + feed.Name();
                    tw.WriteLine(OutString);
                    string ConvergeStatusOut = "SCD convergence flag: " + ConvergeStatus;
                    tw.WriteLine(ConvergeStatusOut);

                    String stringECPUI = "ECP from UI: ";
                    String stringECPEst = "ECP by estimation based on product yields: ";
                    String stringECPAfam = "ECP by SCD: ";
                    String stringYield = "Product Yields: ";
                    // i runs from 1 to num_stream - 1. ecpTemp and ProdECPs are read at i - 1, so
                    // they hold no bottom entry, while ecpTemp_new and ProdYields_new are read at
                    // i. For num_stream = 4 this prints ecpTemp[0..2] beside ProdYields_new[1..3].
                    // Values are joined with the current culture's default double formatting and a
                    // trailing space.
                    for (int i = 1; i < num_stream; i++) //1 stands for that 0 is bottom of bottom
                    {
                        stringECPUI = stringECPUI + ecpTemp[i - 1] + " ";
                        stringECPEst = stringECPEst + ecpTemp_new[i] + " ";
                        stringECPAfam = stringECPAfam + ProdECPs[i - 1] + " ";
                        stringYield = stringYield + ProdYields_new[i] + " ";
                    }
                    // The yield line is written before the three ECP lines, although all four are
                    // built together above.
                    tw.WriteLine(stringYield);
                    tw.WriteLine(stringECPUI);
                    tw.WriteLine(stringECPEst);
                    tw.WriteLine(stringECPAfam);

                    if (ReportAssayProps)
                    {
                        tw.WriteLine("Assay micro cut wt");
                        var stringCutYieldByWt = "CutYieldByWt: ";
                        for (var i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                        {
                            var temp = CutYieldByWtArray[i] + " ";
                            stringCutYieldByWt = stringCutYieldByWt + temp;
                        }

                        tw.WriteLine(stringCutYieldByWt);
                    }
                    else
                    {
                        tw.WriteLine("Feed micro cut wt");
                        var stringCutYieldByWt = "CutYieldByWt: ";
                        // Without an assay, the weight yields come straight from the feed's own
                        // micro cut list.
                        var CutYieldByWtArrayFeed = feed.GetMicroCutYield();
                        for (var i = 0; i < CutYieldByWtArrayFeed.Count(); i++)
                        {
                            var temp = CutYieldByWtArrayFeed[i] + " ";
                            stringCutYieldByWt = stringCutYieldByWt + temp;
                        }

                        tw.WriteLine(stringCutYieldByWt);
                    }


                    // Both weight composition sections are written only for YieldBasis 1.
                    if (YieldBasis == 1)
                    {
                        tw.WriteLine("ProdCompostionWt");
                        for (int i = 0; i < ProdName.Count(); i++)
                        {
                            string stringProdCom = ProdName[i] + " ";
                            // Columns before num_pureComp are skipped, so only columns
                            // num_pureComp to num_totMC - 1 are printed for each product.
                            for (int j = num_pureComp; j < num_totMC; j++)
                            {
                                string temp = ProdComposition[i][j] + " ";
                                stringProdCom = stringProdCom + temp;
                            }

                            tw.WriteLine(stringProdCom);
                        }

                        tw.WriteLine("ProdCompostionWt_Sharp");
                        for (int i = 0; i < ProdName.Count(); i++)
                        {
                            string stringProdCom = ProdName[i] + " ";
                            double cutIBP = FEMPTY;
                            double cutFBP = FEMPTY;
                            var TemperatureUnit = string.Empty;

                            // Looks the product up by PIMS cut code. If several entries match, the
                            // last one wins. If none matches, both bounds stay FEMPTY and the unit
                            // stays empty.
                            for (var j = 0; j < CutCrudeObject.CutInfoList.Count(); j++)
                            {
                                if (ProdName[i] == CutCrudeObject.CutInfoList[j].PIMSCutCode)
                                {
                                    cutIBP = CutCrudeObject.CutInfoList[j].NewIBP;
                                    cutFBP = CutCrudeObject.CutInfoList[j].NewFBP;
                                    TemperatureUnit = CutCrudeObject.CutInfoList[j].TemperatureUnit;
                                }
                            }

                            // A bound equal to the IBP sentinel is replaced by the assay's SI
                            // initial boiling point, but only when an assay was loaded, since
                            // assay is null otherwise. Other bounds are converted to Celsius from
                            // F or K, and any other unit passes through unchanged. For example,
                            // 212 F becomes (212 - 32) * 5 / 9 = 100.
                            if (cutIBP == IBP && ReportAssayProps)
                            {
                                cutIBP = assay.InitialBoilingPoint.ValueSI;
                            }
                            else if (TemperatureUnit == "F")
                            {
                                cutIBP = (cutIBP - 32) * 5 / 9;
                            }
                            else if (TemperatureUnit == "K")
                            {
                                cutIBP = cutIBP - 273.15;
                            }

                            // Same rule for the upper bound, using the FBP sentinel and the
                            // assay's final boiling point.
                            if (cutFBP == FBP && ReportAssayProps)
                            {
                                cutFBP = assay.FinalBoilingPoint.ValueSI;
                            }
                            else if (TemperatureUnit == "F")
                            {
                                cutFBP = (cutFBP - 32) * 5 / 9;
                            }
                            else if (TemperatureUnit == "K")
                            {
                                cutFBP = cutFBP - 273.15;
                            }

                            // Splits each feed micro cut's weight yield by the share of its
                            // temperature span that lies inside the product cut, assuming yield
                            // spreads evenly over the span. A micro cut from 100 to 120 with yield
                            // 0.04 and a cut starting at 110 gives (120 - 110) * 0.04 / 20 = 0.02.
                            for (int k = 0; k < feed.GetMicroCutNumber(); k++)
                            {
                                double temp = 0;
                                double currIBP = feed.GetMicroCutIBP(k);
                                double currFBP = feed.GetMicroCutFBP(k);

                                // A micro cut wholly below or wholly above the product cut adds
                                // nothing. One wholly inside the cut adds its whole yield.
                                if (currFBP <= cutIBP)
                                {
                                    temp = 0;
                                }
                                else if (cutFBP <= currIBP)
                                {
                                    temp = 0;
                                }
                                else if (cutIBP <= currIBP && currFBP <= cutFBP)
                                {
                                    temp = feed.GetMicroCutYield(k);
                                }
                                else if (currIBP < cutIBP && cutIBP < currFBP)
                                {
                                    temp = (currFBP - cutIBP) * feed.GetMicroCutYield(k) / (currFBP - currIBP);
                                }
                                else if (currIBP < cutFBP && cutFBP < currFBP)
                                {
                                    temp = (cutFBP - currIBP) * feed.GetMicroCutYield(k) / (currFBP - currIBP);
                                }

                                // Overrides the branches above when the product cut lies wholly
                                // inside one micro cut. Otherwise the straddle branch would credit
                                // everything from cutIBP up to currFBP. For micro cut 100 to 120
                                // with yield 0.04 and cut 105 to 115, this gives 10 * 0.04 / 20 =
                                // 0.02 instead of 0.03.
                                if (currIBP <= cutIBP && cutFBP <= currFBP && cutIBP < cutFBP)
                                {
                                    temp = (cutFBP - cutIBP) * feed.GetMicroCutYield(k) / (currFBP - currIBP);
                                }

                                string tempString = temp + " ";
                                stringProdCom = stringProdCom + tempString;
                            }

                            tw.WriteLine(stringProdCom);
                        }
                    }

                    if (ReportAssayProps)
                    {
                        tw.WriteLine("Assay micro cut vol");
                        var stringCutYieldByVol = "CutYieldByVol: ";
                        for (var i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                        {
                            var temp = CutYieldByVolArray[i] + " ";
                            stringCutYieldByVol = stringCutYieldByVol + temp;
                        }

                        tw.WriteLine(stringCutYieldByVol);
                    }

                    // Written for every yield basis. Weight fractions become volumes by dividing
                    // by each micro cut's standard liquid density, are normalized over the row,
                    // and are scaled by fFeed. Weights 0.6 and 0.4 with densities 0.8 and 1.0 give
                    // volumes 0.75 and 0.4, which sum to 1.15, so the shares are 0.652 and 0.348
                    // of fFeed.
                    tw.WriteLine("ProdCompostionVol");
                    for (var i = 0; i < ProdName.Count(); i++)
                    {
                        string stringProdCom = ProdName[i] + " ";
                        // The first pass only sums the volumes, so that the second pass can divide
                        // each one by the row total.
                        double tempsum = 0;
                        int slateID;
                        for (int j = num_pureComp; j < num_totMC; j++)
                        {
                            // slateID maps a composition column back to the feed's zero-based
                            // micro cut index, matching the offset used for the weight rows.
                            slateID = j - num_pureComp;
                            tempsum = tempsum + ProdComposition[i][j] / feed.GetMicroCutSTD(slateID);
                        }

                        for (int j = num_pureComp; j < num_totMC; j++)
                        {
                            slateID = j - num_pureComp;
                            double temp = ProdComposition[i][j] / feed.GetMicroCutSTD(slateID) / tempsum * fFeed;
                            stringProdCom = stringProdCom + temp + " ";
                        }

                        tw.WriteLine(stringProdCom);
                    }

                    // Repeats the weight sharp split with micro cut bounds and volume yields taken
                    // from the assay table. Because this block already requires the assay,
                    // sentinel bounds are replaced without a further flag check.
                    if (ReportAssayProps)
                    {
                        tw.WriteLine("ProdCompostionVol_Sharp");
                        for (var i = 0; i < ProdName.Count(); i++)
                        {
                            string stringProdCom = ProdName[i] + " ";
                            double cutIBP = FEMPTY;
                            double cutFBP = FEMPTY;
                            string TemperatureUnit = string.Empty;

                            for (var j = 0; j < CutCrudeObject.CutInfoList.Count(); j++)
                            {
                                if (ProdName[i] == CutCrudeObject.CutInfoList[j].PIMSCutCode)
                                {
                                    cutIBP = CutCrudeObject.CutInfoList[j].NewIBP;
                                    cutFBP = CutCrudeObject.CutInfoList[j].NewFBP;
                                    TemperatureUnit = CutCrudeObject.CutInfoList[j].TemperatureUnit;
                                }
                            }

                            if (cutIBP == IBP)
                            {
                                cutIBP = assay.InitialBoilingPoint.ValueSI;
                            }
                            else if (TemperatureUnit == "F")
                            {
                                cutIBP = (cutIBP - 32) * 5 / 9;
                            }
                            else if (TemperatureUnit == "K")
                            {
                                cutIBP = cutIBP - 273.15;
                            }

                            if (cutFBP == FBP)
                            {
                                cutFBP = assay.FinalBoilingPoint.ValueSI;
                            }
                            else if (TemperatureUnit == "F")
                            {
                                cutFBP = (cutFBP - 32) * 5 / 9;
                            }
                            else if (TemperatureUnit == "K")
                            {
                                cutFBP = cutFBP - 273.15;
                            }

                            for (int j = 0; j < assay.MicroCuts.Cuts.Cuts.Count(); j++)
                            {
                                double temp = 0;
                                var cut = assay.MicroCuts.Cuts.Cuts.ElementAt(j);
                                // Bounds come from the assay cut's lower and upper temperatures in
                                // SI. They are compared directly with the product cut bounds
                                // worked out above.
                                double currIBP = cut.LowerTemperature.ValueSI;
                                double currFBP = cut.UpperTemperature.ValueSI;

                                if (currFBP <= cutIBP)
                                {
                                    temp = 0;
                                }
                                else if (cutFBP <= currIBP)
                                {
                                    temp = 0;
                                }
                                else if (cutIBP <= currIBP && currFBP <= cutFBP)
                                {
                                    temp = CutYieldByVolArray[j];
                                }
                                else if (currIBP < cutIBP && cutIBP < currFBP)
                                {
                                    temp = (currFBP - cutIBP) * CutYieldByVolArray[j] / (currFBP - currIBP);
                                }
                                else if (currIBP < cutFBP && cutFBP < currFBP)
                                {
                                    temp = (cutFBP - currIBP) * CutYieldByVolArray[j] / (currFBP - currIBP);
                                }

                                if (currIBP <= cutIBP && cutFBP <= currFBP && cutIBP < cutFBP)
                                {
                                    temp = (cutFBP - cutIBP) * CutYieldByVolArray[j] / (currFBP - currIBP);
                                }

                                string tempString = temp + " ";
                                stringProdCom = stringProdCom + tempString;
                            }

                            tw.WriteLine(stringProdCom);
                        }

                        // Each property row below has one entry per assay micro cut, with 0
                        // wherever GetAfamProp found no value for that cut.
                        tw.WriteLine("Property: SulfurByWt");
                        var SWByWt = GetAfamProp(assay.MicroCuts, "SulfurByWt");
                        var stringSWByWt = "SulfurByWt: ";
                        for (var i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                        {
                            var temp = SWByWt[i] + " ";
                            stringSWByWt = stringSWByWt + temp;
                        }

                        tw.WriteLine(stringSWByWt);

                        tw.WriteLine("Property: AromByVol");
                        var AromByVol = GetAfamProp(assay.MicroCuts, "AromByVol");
                        var stringAromByVol = "AromByVol: ";
                        for (var i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                        {
                            var temp = AromByVol[i] + " ";
                            stringAromByVol = stringAromByVol + temp;
                        }

                        tw.WriteLine(stringAromByVol);
                    }

                    tw.WriteLine("Property: StdLiquidDensity");
                    string stringSTDByWt = "StdLiquidDensity: ";
                    // Densities come from the feed's micro cut list, so this row is written even
                    // without an assay.
                    for (var i = 0; i < feed.GetMicroCutNumber(); i++)
                    {
                        var temp = feed.GetMicroCutSTD(i);
                        stringSTDByWt = stringSTDByWt + temp + " ";
                    }

                    tw.WriteLine(stringSTDByWt);

                    if (ReportAssayProps)
                    {
                        // Looks for the VolumeComposition instance whose string parameter is
                        // BENZENE. If several match, the last one is kept. If none matches, the
                        // benzene row is left out.
                        IAfamPropertyInstance benzeneVolCompInstance = null;
                        foreach (var item in assay.MicroCuts.Properties.PropertyInstances)
                        {
                            if (item.Property.Name != "VolumeComposition")
                            {
                                continue;
                            }

                            if ((item.Parameter == null) || (item.Parameter.VType != AfamValueType.String))
                            {
                                continue;
                            }

                            if (item.Parameter.StringValue == "BENZENE")
                            {
                                benzeneVolCompInstance = item;
                            }
                        }

                        if (benzeneVolCompInstance != null)
                        {
                            tw.WriteLine("Property: Benzene");
                            var stringBenzene = "BenzeneVolComp: ";
                            // The instance's position in the property list serves as the column
                            // index for each cut's lookup. Cells that are missing or not real
                            // numbers are written as 0.
                            var index = assay.MicroCuts.Properties.IndexOf(benzeneVolCompInstance);
                            for (int j = 0; j < assay.MicroCuts.Cuts.Cuts.Count(); j++)
                            {
                                var benzeneCompVal = assay.MicroCuts[j, index];
                                double temp = 0;
                                if (benzeneCompVal != null && benzeneCompVal.VType == AfamValueType.Real)
                                    temp = benzeneCompVal.ValueSI;

                                string tempString = temp + " ";
                                stringBenzene = stringBenzene + tempString;
                            }

                            tw.WriteLine(stringBenzene);
                        }

                        tw.WriteLine("Property: ConradsonCarbonByWt");
                        var stringConCarWt = "ConradsonCarbonByWt: ";
                        var ConCarWt = GetAfamProp(assay.MicroCuts, "ConradsonCarbonByWt");
                        for (var i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                        {
                            var temp = ConCarWt[i] + " ";
                            stringConCarWt = stringConCarWt + temp;
                        }

                        tw.WriteLine(stringConCarWt);

                        tw.WriteLine("Property: FreezePoint");
                        var stringFreezePt = "FreezePoint: ";
                        var FreezePt = GetAfamProp(assay.MicroCuts, "FreezePoint");
                        for (var i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                        {
                            var temp = FreezePt[i] + " ";
                            stringFreezePt = stringFreezePt + temp;
                        }

                        tw.WriteLine(stringFreezePt);

                        tw.WriteLine("Property: VanadiumByWt");
                        var stringVanadium = "VanadiumByWt: ";
                        var Vanadium = GetAfamProp(assay.MicroCuts, "VanadiumByWt");
                        for (var i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                        {
                            var temp = Vanadium[i] + " ";
                            stringVanadium = stringVanadium + temp;
                        }

                        tw.WriteLine(stringVanadium);

                        tw.WriteLine("Property: SmokePt");
                        var stringSmokePt = "SmokePt: ";
                        var SmokePt = GetAfamProp(assay.MicroCuts, "SmokePt");
                        for (var i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                        {
                            var temp = SmokePt[i] + " ";
                            stringSmokePt = stringSmokePt + temp;
                        }

                        tw.WriteLine(stringSmokePt);

                        tw.WriteLine("Property: MicroCarbonResidueByWt");
                        var stringMicroCarbonResWt = "MicroCarbonResidueByWt: ";
                        var MicroCarbonResWt = GetAfamProp(assay.MicroCuts, "MicroCarbonResidueByWt");
                        for (var i = 0; i < assay.MicroCuts.Cuts.Cuts.Count(); i++)
                        {
                            var temp = MicroCarbonResWt[i] + " ";
                            stringMicroCarbonResWt = stringMicroCarbonResWt + temp;
                        }

                        tw.WriteLine(stringMicroCarbonResWt);
                    }

                    tw.Close();
                }
                catch
                {
                    // ignored
                }

                return WriteResult;
            }
            /// <summary>
            /// Builds one value per cut for the named property from the first property instance
            /// found for it, with 0 where a cut's value is missing or of Null type. It returns null
            /// when the table has no cuts or the property has no instances. Otherwise the array
            /// length equals the cut count, which the report loops rely on.
            /// </summary>
            public double[] GetAfamProp(IAfamPropertiesForCutsTable MicroCuts, string propName)
            {
                double[] vals = null;

                try
                {
                    int CutCount = MicroCuts.Cuts.Cuts.Count();
                    IEnumerable<IAfamPropertyInstance> PropInstances = MicroCuts.Properties.PropertyInstancesForProperty(propName);

                    // All three conditions must hold, so an empty instance list returns null
                    // rather than an array of zeros.
                    if ((CutCount > 0) && (PropInstances != null) && (PropInstances.Count() > 0))
                    {
                        vals = new double[CutCount];

                        var cutCount = 0;
                        while (cutCount < CutCount)
                        {
                            vals[cutCount] = 0.0;

                            // Each cell is addressed by the cut object and the property instance.
                            // Only the first instance is read, even when the property has several.
                            IAfamPropertyValue propVal = MicroCuts[MicroCuts.Cuts[cutCount], PropInstances.First()];

                            if (propVal != null && propVal.VType != AfamValueType.Null)
                            {
                                vals[cutCount] = propVal.ValueSI;
                            }
                            cutCount++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                return vals;
            }
            /// <summary>
            /// Returns true only when both the simulation run and CloseSimulation succeed. It
            /// returns false straight away if no simulation ID can be created. The three ref
            /// dictionaries are emptied on entry. ProdDistTemp is then refilled with one
            /// temperature curve per product row, keyed by assayname plus the product name.
            /// </summary>
            public bool RunOOMFWithSCD(string pimsModelPath, string pimsModelName, int num_pureComp, int num_prod,
                string[] pureCompList, string[] pureCompTag, string[] ProdName, string[] ProdNameTag,
                double[] ecpTemp, double[] ecpOffset, double[] siTops, double[] siBottoms,
                double[] ProdECPs, double[] ProdFlows, double[] ProdYields, double[][] ProdComposition,
                int YieldBasis, bool HasPureProd, bool[] IsPureProd, ref Dictionary<string, double[]> ProdDistTemp,
                ref Dictionary<string, double[]> ProdDistYield, ref Dictionary<string, int> ProdDistNum, bool SimulationRun)
            {
                ProdDistTemp.Clear();
                ProdDistYield.Clear();
                ProdDistNum.Clear();
                
                bool Result = false;

                // num_row counts the product rows handed to SCD. With pure products, the first
                // num_pureComp + 1 names are skipped, so num_prod 8 and num_pureComp 2 give 5 rows
                // taken from ProdName[3..7]. Without pure products, every name is a row.
                num_row = num_prod - num_pureComp - 1;
                if (!HasPureProd)
                {
                    num_row = num_prod;
                }

                // These lists are class members that the tuning and simulation calls below also
                // receive. They are cleared so that rows from an earlier call do not remain.
                // ecpTemp, siTops, siBottoms and ecpOffset are read at i without the name offset,
                // so they are indexed by row.
                prodNameTag.Clear();
                EcpTemp.Clear();
                SiTops.Clear();
                SiBottoms.Clear();
                EcpOffset.Clear();
                string[] stemp = new string[num_row];
                for (var i = 0; i < num_row; i++)
                {
                    if (HasPureProd)
                    {
                        stemp[i] = ProdName[i + num_pureComp + 1];
                        prodNameTag.Add(ProdNameTag[i + num_pureComp + 1]);
                    }
                    else
                    {
                        stemp[i] = ProdName[i];
                        prodNameTag.Add(ProdNameTag[i]);
                    }
                    EcpTemp.Add(ecpTemp[i]);
                    SiTops.Add(siTops[i]);
                    SiBottoms.Add(siBottoms[i]);
                    EcpOffset.Add(ecpOffset[i]);
                }

                // Copies the current cut weights and specific gravities, then derives specific
                // volume as 1 / SPG and API gravity as 141.5 / SPG - 131.5. SPG 0.85 gives SPV
                // 1.176 and API about 34.97.
                double[] staticWtvals = new double[tot_num_cut];
                double[] staticSpgvals = new double[tot_num_cut];
                double[] staticSpvvals = new double[tot_num_cut];
                double[] staticAPIvals = new double[tot_num_cut];
                for (var i = 0; i < tot_num_cut; i++)
                {
                    staticWtvals[i] = Wtvals[i];
                    staticSpgvals[i] = Spgvals[i];
                    staticSpvvals[i] = 1 / staticSpgvals[i];
                    staticAPIvals[i] = 141.5 * staticSpvvals[i] - 131.5;
                }

                // The OOMF xeq directory is added to PATH before the native wrapper is created.
                // Any wrapper left from an earlier call is destroyed first, so every run
                // configures a fresh instance.
                AddOOMFPath();
                if (pWrapper != null)
                {
                    pWrapper.XSCDdestroy();
                    pWrapper = null;
                }

                pWrapper = new CSCDWrapper();
                // The configuration calls build on each other. Preferences, the property
                // structure, the analysis type and the micro cut slate come first. Then come the
                // column, the crude assay, the feed, the mix and the mix as the column's bottom
                // feed.
                pWrapper.XSCDcreate(0, String.Empty, String.Empty, String.Empty);
                WritePreferences(YieldBasis, SimulationRun);
                PopulatePIMSpropStruct(SimulationRun);
                AddAnalysisTypeDef2();
                String bmcsName = "BASEMICROCUTSLATE";
                WriteMicroCut(bmcsName);

                String columnDefName = "T_100";
                // Each name defined here is referred to by later calls, so a name used in one
                // definition must match exactly where it is reused.
                pWrapper.AddColumnDefinition(columnDefName, columnDefName, 1);
                String assay1 = "BASECRUDE1";
                pWrapper.AddCrudeDefinition2(assay1, true, 0);
                pWrapper.AddCrudeAssayProperty(assay1, "WTPCT", staticWtvals);
                pWrapper.AddCrudeAssayProperty(assay1, "SPG", staticSpgvals);
                pWrapper.AddCrudeAssayProperty(assay1, "SPV", staticSpvvals);
                pWrapper.AddCrudeAssayProperty(assay1, "API", staticAPIvals);
                String feedDef1 = "FEED1";
                double tempDouble = fFeed;
                double tempDouble2 = fFeed;
                pWrapper.AddCrudeFeedDefinition(feedDef1, assay1);
                // The feed rate estimate passes fFeed in all three rate arguments.
                pWrapper.SetCrudeFeedRateEstimate(feedDef1, fFeed, tempDouble, tempDouble2);
                String mixDef1 = "CRUDEMIX1";
                pWrapper.AddCrudeMixDefinition(mixDef1);
                pWrapper.AddCrudeMixSource(mixDef1, feedDef1, 2);
                pWrapper.AddColumnBottomFeedSource(columnDefName, mixDef1, 0);
                // Row 0 gets no ECP cut; it is added as a plain product only when there are no
                // pure products. Every other row gets separation factors and ECP bounds taken from
                // its neighbours' ECPs. With 5 rows, row 1 is bounded by -161.5 and ecpTemp[2],
                // and row 4 by ecpTemp[3] and 1500.
                for (int i = 0; i < num_row; i++) //0 is bottom of bottom no need to add in SCD
                {
                    var columnProductCutDef = "";
                    if (i != 0)
                    {
                        columnProductCutDef = stemp[i] + "ECP";
                        pWrapper.AddColumnProductCut(columnDefName, stemp[i], columnProductCutDef);
                        pWrapper.SetPropertyCutSeparationFactors(stemp[i], EcpTemp[i], EcpOffset[i], SiTops[i], SiBottoms[i]);
                        var lowerDist = -161.5;
                        var upperDist = 1500.0;
                        if (i > 1)
                            lowerDist = ecpTemp[i - 1];
                        if (i < num_row - 1)
                            upperDist = ecpTemp[i + 1];
                        pWrapper.SetPropertyCutECPBounds(stemp[i], lowerDist, upperDist, 20);
                    }
                    else
                    {
                        if (!HasPureProd)
                        {
                            columnProductCutDef = "";
                            pWrapper.AddColumnProductCut(columnDefName, stemp[i], columnProductCutDef);
                        }
                    }
                };
                // Pure component cuts are named by their tags. A water cut is added in every case
                // before the configuration is processed and the matrix generated.
                if (HasPureProd)
                {
                    for (int i = 0; i < num_pureComp; i++)
                    {
                        pWrapper.AddColumnPureCompCut(columnDefName, pureCompTag[i], pureCompTag[i]);
                    }
                }

                pWrapper.AddColumnPureCompCut(columnDefName, CompH2O, CompH2O);
                pWrapper.ProcessConfiguration();
                pWrapper.GenerateXLPMatrix();

                // A backslash is appended without checking whether one is already there. SimID is
                // reset first, so a failed creation leaves it negative. In that case the method
                // returns false before any feed conditions are set.
                pimsModelPath += "\\";
                SimID = -1;
                SimID = CreateNewSimulationID(pimsModelName, pimsModelPath, SimulationRun);
                if (SimID < 0)
                {
                    return Result;
                }
                // Feed conditions and tuning parameters use the row lists filled above, in the
                // same row order as the product cuts.
                UpdateFeedConditions(fFeed, tot_num_cut, Wtvals, Spgvals, CompTag, CompBase, SimID);
                UpdateTuningParameters(num_row, prodNameTag, EcpTemp,
                                      SiTops, SiBottoms, EcpOffset, SimID);
                Result = RunOOMFSimulation(num_prod, num_row, ProdNameTag, prodNameTag, HasPureProd, IsPureProd,
                                            ProdYields, ProdFlows, ProdECPs,
                                            tot_num_cut, CompTag, ProdComposition, SimID);

                for (var i = 0; i < num_row; i++)
                {
                    int tmpNumber = 0;
                    double[] tmpTemp = null;
                    double[] tmpDistCurve = null;
                    // With no stored yield curves, each row uses 31 points copied from
                    // YieldPoints31. Otherwise the point count and curve array come from the
                    // dictionaries for that product.
                    if (ProdDistYield == null || ProdDistYield.Count() == 0)
                    {
                        tmpNumber = 31;
                        tmpTemp = new double[tmpNumber];
                        tmpDistCurve = new double[tmpNumber];
                        for (var j = 0; j < 31; j++)
                            tmpDistCurve[j] = YieldPoints31[j];
                    }
                    else
                    {
                        tmpNumber = ProdDistNum[stemp[i]];
                        tmpDistCurve = ProdDistYield[assayname + stemp[i]];
                        tmpTemp = new double[tmpNumber];
                    }
                    // In either branch the curve's yields become YieldPoints31 divided by fFeed,
                    // overwriting what was copied. In the dictionary branch this writes into the
                    // stored array itself. tmpNumber must not exceed the length of YieldPoints31.
                    for (var j = 0; j < tmpNumber; j++)
                    {
                        tmpDistCurve[j] = YieldPoints31[j] / fFeed;
                    }

                    // Finds the product's position in ProdNameTag by comparing with the name held
                    // in stemp. A row with no match keeps a zero-filled temperature curve.
                    int prNameID = -1;
                    foreach (var ss in ProdNameTag)
                    {
                        if (ss.Equals(stemp[i]))
                        {
                            prNameID = ProdNameTag.ToList().IndexOf(ss);
                            break;
                        }
                    }

                    if (prNameID >= 0)
                    {
                        // Takes every composition entry but the last, clamps negatives to 0 and
                        // normalizes to a sum of 1 when the sum is positive. So 0.2, -0.01 and 0.6
                        // become 0.25, 0 and 0.75.
                        double[] MCbyWt_A = new double[ProdComposition[prNameID].Count() - 1];
                        for (var j = 0; j < ProdComposition[prNameID].Count() - 1; j++)
                        {
                            MCbyWt_A[j] = ProdComposition[prNameID][j];
                            if (MCbyWt_A[j] <= 0.0)
                                MCbyWt_A[j] = 0.0;
                        }
                        double sumWt = MCbyWt_A.Sum();
                        if (sumWt > 0)
                        {
                            for (var j = 0; j < MCbyWt_A.Count(); j++)
                                MCbyWt_A[j] = MCbyWt_A[j] / sumWt;
                        }
                        // Boiling points are fbpvals without its last entry. They are used only
                        // when they line up one-to-one with the weights; otherwise the curve stays
                        // zero-filled.
                        double[] MCibp_A = fbpvals.ToArray();
                        double[] MCnbp_A = new double[MCibp_A.Count() - 1];
                        if (MCnbp_A.Count() == MCbyWt_A.Count())
                        {
                            for (var j = 0; j < MCibp_A.Count() - 1; j++)
                            {
                                MCnbp_A[j] = MCibp_A[j];
                            }
                            // Forces strictly increasing boiling points: any value not above its
                            // predecessor becomes the predecessor + 10. So 300, 300 and 290 become
                            // 300, 310 and 320.
                            for (var j = 0; j < MCnbp_A.Count(); j++)
                            {
                                if (j == 0)
                                    continue;
                                if (MCnbp_A[j - 1] >= MCnbp_A[j])
                                    MCnbp_A[j] = MCnbp_A[j - 1] + 10;
                            }
                            // The return value is not checked. On failure, outTemp comes back as a
                            // zero-filled array of the curve's length.
                            double[] outTemp = new double[tmpDistCurve.Count()];
                            GetColumnProductDistCurve(MCbyWt_A, MCnbp_A, MCbyWt_A.Count(), out outTemp, tmpDistCurve, tmpNumber);

                            // Any point that falls below the previous one, or jumps past three
                            // times it, is set to the previous + 1. So 150 then 140 gives 151, and
                            // 50 then 200 gives 51.
                            for (var j = 0; j < outTemp.Count(); j++)
                            {
                                if (j == 0)
                                    continue;
                                if (outTemp[j - 1] > outTemp[j])
                                    outTemp[j] = outTemp[j - 1] + 1.0;
                                if (outTemp[j] > outTemp[j - 1] * 3)
                                    outTemp[j] = outTemp[j - 1] + 1.0;
                            }
                            tmpTemp = outTemp;
                        }
                    }
                    // The key joins assayname with the product name, so an existing entry for this
                    // assay and product is replaced.
                    if (ProdDistTemp.ContainsKey(assayname + stemp[i]))
                        ProdDistTemp[assayname + stemp[i]] = tmpTemp;
                    else
                        ProdDistTemp.Add(assayname + stemp[i], tmpTemp);
                }

                // CloseSimulation is evaluated first, so it runs even when the simulation itself
                // failed.
                Result = CloseSimulation(pimsModelPath) && Result;

                return Result;
            }

            /// <summary>
            /// Converts boiling points from Celsius to Kelvin in stack buffers, hands weights,
            /// temperatures and the yield curve to Blend_TBP, then converts the resulting
            /// temperatures back to Celsius. outTBP always has the curve's length. It stays all
            /// zeros when the weight and boiling point counts differ or Blend_TBP reports failure.
            /// </summary>
            private unsafe bool GetColumnProductDistCurve(double[] MCyield, double[] MCNBP, int NumMCuts, out double[] outTBP, double[] distCurve, int numDist)
            {
                outTBP = new double[distCurve.Count()];

                if (MCNBP.Count() != MCyield.Count())
                    return false;

                double* MCNBP_A = stackalloc double[MCNBP.Count()];
                double* MCBYWT_A = stackalloc double[MCyield.Count()];

                for (var i = 0; i < MCNBP.Count(); i++)
                {
                    MCNBP_A[i] = MCNBP[i] + 273.15;
                    MCBYWT_A[i] = MCyield[i];
                }
                double* Dist_A = stackalloc double[distCurve.Count()];
                double* OutTemp_A = stackalloc double[distCurve.Count()];
                for (var i = 0; i < distCurve.Count(); i++)
                {
                    Dist_A[i] = distCurve[i];
                }

                bool Result = false;

                Result = Blend_TBP(MCBYWT_A, MCNBP_A,
                    MCyield.Count(), OutTemp_A, Dist_A, distCurve.Count(), true, FEMPTY, FEMPTY);

                if (Result == true)
                {
                    for (var i = 0; i < distCurve.Count(); i++)
                    {
                        // Undoes the Kelvin offset, so a Blend_TBP result of 400.15 is stored as
                        // 127.
                        outTBP[i] = OutTemp_A[i] - 273.15;
                    }

                    return true;
                }
                else
                    return false;
            }
            /// <summary>
            /// Reads OOMFTOP from the first registry key found and prepends its xeq subdirectory to
            /// this process's PATH. A base with or without a trailing backslash gets exactly one
            /// before xeq. Nothing changes if the key, the value or PATH is missing.
            /// </summary>
            protected static void AddOOMFPath()
            {
                //query OOMF path from registry
                // HKEY_LOCAL_MACHINE\SOFTWARE\BelneLia\OOMF\38.0
                // key: OOMFTOP
                string regPath = "SOFTWARE\\BelneLia\\OOMF\\38.0";
                // The Wow6432Node key is opened only when the key without it is absent.
                string regPath32 = "SOFTWARE\\Wow6432Node\\BelneLia\\OOMF\\38.0";
                RegistryKey regKey32 = Registry.LocalMachine.OpenSubKey(regPath);
                if (regKey32 == null)
                {
                    regKey32 = Registry.LocalMachine.OpenSubKey(regPath32);
                }
                // add the OOMF path to the PATH variable
                var oomfPath = Environment.GetEnvironmentVariable("PATH");
                if ((regKey32 != null) && (oomfPath != null))
                {
                    var oomfBase32 = (string)regKey32.GetValue("OOMFTOP");
                    if (oomfBase32 != null)
                    {
                        var oomfPath32 = oomfBase32 + (oomfBase32.EndsWith("\\") ?
                                                           "xeq" : "\\" + "xeq");
                        // The substring check keeps repeated calls from adding the directory
                        // twice. SetEnvironmentVariable changes only the current process's
                        // environment.
                        if (oomfPath.IndexOf(oomfPath32) < 0)
                        {
                            oomfPath = oomfPath32 + ";" + oomfPath;
                            Environment.SetEnvironmentVariable("PATH", oomfPath);
                        }
                    }
                }
            }

            /// <summary>
            /// Defines mix AVLBLASSAYMIX with one crude, RECNFEED, whose feed shares its name. It
            /// calls pWrapper directly, so a wrapper must already exist.
            /// </summary>
            private void WriteRECONfeedAssay(double[] wtvals, double[] spgvals, double[] spvvals, int YieldBasis)
            {
                String mixDef = "AVLBLASSAYMIX";
                String crude1 = "RECNFEED";
                pWrapper.AddCrudeMixDefinition(mixDef);
                pWrapper.AddCrudeDefinition(crude1, 0);
                // The same wtvals array is stored as WTPCT for YieldBasis 1 and as VOLPCT for any
                // other basis.
                if (YieldBasis == 1)
                {
                    pWrapper.AddCrudeAssayProperty(crude1, "WTPCT", wtvals);
                }
                else
                {
                    pWrapper.AddCrudeAssayProperty(crude1, "VOLPCT", wtvals);
                }
                pWrapper.AddCrudeAssayProperty(crude1, "SPG", spgvals);
                pWrapper.AddCrudeAssayProperty(crude1, "SPV", spvvals);
                pWrapper.AddCrudeFeedDefinition(crude1, crude1);
                pWrapper.SetCrudeFeedRateEstimate(crude1, fFeed, fFeed, fFeed);
                pWrapper.AddCrudeMixSource(mixDef, crude1, 2);
            }


            #endregion

        }
    }
}
