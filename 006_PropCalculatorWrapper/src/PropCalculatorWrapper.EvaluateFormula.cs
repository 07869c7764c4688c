/*
 * Evaluates a property formula for an assay by turning each property-instance token into a recut
 * value, then passing the rewritten formula and a value dictionary to a formula evaluator.
 * EvaluateFormula builds each instance from a colon-separated descriptor and can build a new cut
 * from bounds parsed out of the token. With a product composition, it matches that cut against the
 * crude cut list to pick a cut-specific composition. The value is then recut, unit-converted and
 * stored under the descriptor, which also replaces the token in the formula.
 * PopulatePNAWithAdjustment seeds the first micro cut and then runs AdjustPNAMicroCut twice, once
 * for each index set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        /// <summary>
        /// Dictionary keys are the tokens as written in the formula, and values are descriptors
        /// split on ':' into instance name, result unit, parameter, parameter value and method.
        /// Each descriptor needs at least five fields or indexing throws. The result is FEMPTY for
        /// an empty dictionary or when any instance recuts to FEMPTY; otherwise it is whatever the
        /// evaluator writes into result.
        /// </summary>
        public double EvaluateFormula(IAfamAssay assay, IAfamCutDescription cut, string formula, Dictionary<string, string> indepPropInstDic, IAfamCutCrudes PIMScutcrudes, Dictionary<string, double[]> SCDProdComp, double[] prodComp = null)
        {
            double result = FEMPTY;
            var tmpformula = formula;

            if (indepPropInstDic.Count() <= 0)
                return FEMPTY;

            IAfamPropertyFormula propFormula = new AfamPropertyFormula();
            var propInstValDic = new Dictionary<string, double>();

            for (int nInstCount = 0; nInstCount < indepPropInstDic.Count(); nInstCount++)
            {
                var propInstMethodUnit = indepPropInstDic.ElementAt(nInstCount).Value;
                var propInstForParse = indepPropInstDic.ElementAt(nInstCount).Key;
                var argList = propInstMethodUnit.Split(':');
                // A key that splits into exactly 11 pieces on these characters is read further
                // down as carrying cut bounds in pieces 6 and 7 and their unit in piece 8.
                char[] argSplit = { ':', '[', ']', '(', ')' };
                var parserArgList = propInstForParse.Split(argSplit);

                var propInst = assay.CreatePropertyInstance(argList[0]);                
                // When the instance cannot be created, the entry is skipped and its token stays
                // unchanged in the formula.
                if (propInst != null)
                {
                    double val = FEMPTY;
                    var tmpProp = argList[2];
                    var tmpVal = argList[3];
                    var tmpmethod = argList[4];

                    // A blank or single-space parameter field leaves the instance parameter
                    // untouched.
                    if (!String.IsNullOrEmpty(tmpProp) && tmpProp != " ")
                    {
                        if (tmpProp == "Real")
                        {
                            propInst.Parameter.VType = AfamValueType.atReal;
                            double valDouble = 0.0;
                            if (Double.TryParse(tmpVal, out valDouble))
                            {
                                propInst.Parameter.ValueSI = valDouble;
                            }
                        }
                        else if (tmpProp == "Integer")
                        {
                            propInst.Parameter.VType = AfamValueType.atInteger;
                            int valInt = 0;
                            if (Int32.TryParse(tmpVal, out valInt))
                            {
                                propInst.Parameter.ValueSI = valInt;
                            }
                        }
                        else if (tmpProp == "String")
                        {
                            propInst.Parameter.VType = AfamValueType.atString;
                            propInst.Parameter.StringValue = tmpVal;
                        }
                        else
                        {
                            // Any other parameter field is either a component name for Composition
                            // instances or a number whose unit name is in the value field. A
                            // non-numeric field for other instances hits the continue below, so
                            // that entry gets no value and no substitution.
                            double tempVal = 0.0;
                            if (argList[0].Contains("Composition"))
                            {
                                if(_compTable != null)
                                {
                                    var comp = _compTable.FindComponent(tmpProp);
                                    if(comp != null)
                                        propInst.Parameter.StringValue = tmpProp;
                                }

                            }
                            else if (Double.TryParse(tmpProp, out tempVal))
                            {
                                // The unit is looked up as a temperature, or as a percent for
                                // Distillation instances. If the lookup finds nothing, the number
                                // is stored as an SI value.
                                var unitVal = _unitTable.FindDimension("Temperature").FindValue(tmpVal);
                                if (argList[0].Contains("Distillation"))
                                    unitVal = _unitTable.FindDimension("Percent").FindValue(tmpVal);


                                if (unitVal != null)
                                    propInst.Parameter.SetValueInUnits(tempVal, unitVal);
                                else
                                    propInst.Parameter.SetValueSI(tempVal, false);
                            }
                            else
                            {
                                continue;
                            }
                        }

                    }

                    if (!String.IsNullOrEmpty(tmpmethod) && tmpmethod != " ")
                        propInst.Method = tmpmethod;

                    double lowerT = FEMPTY;
                    double upperT = FEMPTY;
                    string tmpunit = string.Empty;
                    bool bUseNewCut = false;
                    // The three bound pieces must all be non-empty. IBP and FBP map to this
                    // class's IBP and FBP values, and any other text must parse as a number for
                    // the new cut to be used.
                    if (parserArgList.Count() == 11)
                    {
                        if (!String.IsNullOrEmpty(parserArgList[6]) && !String.IsNullOrEmpty(parserArgList[7]) && !String.IsNullOrEmpty(parserArgList[8]))
                        {
                            bool bChecked = true;
                            if (parserArgList[6] == "IBP")
                                lowerT = IBP;
                            else
                                bChecked = Double.TryParse(parserArgList[6], out lowerT);

                            if (parserArgList[7] == "FBP")
                                upperT = FBP;
                            else
                                bChecked = Double.TryParse(parserArgList[7], out upperT);
                                
                            tmpunit = parserArgList[8];
                            if (bChecked)
                                bUseNewCut = true;
                        }
                    }


                    IAfamCutDescription PIMScut = null;
                    double[] newCutCrudeComp = null;
                    if (bUseNewCut)
                    {
                        // The new cut takes the parsed bounds in the token's unit, so its ValueSI
                        // bounds can be compared with the crude cut list below.
                        PIMScut = assay.CreateCut();
                        var unitVal = _unitTable.FindDimension("Temperature").FindValue(tmpunit);
                        PIMScut.LowerTemperature.SetValueInUnits(lowerT, unitVal);
                        PIMScut.UpperTemperature.SetValueInUnits(upperT, unitVal);

                        double dLowerT = PIMScut.LowerTemperature.ValueSI;
                        double dUpperT = PIMScut.UpperTemperature.ValueSI;
                        if (prodComp != null)
                        {                            
                            var cutCount = PIMScutcrudes.CutInfoList.Count();
                            var cutCode = string.Empty;
                            for (int cutCnt = 0; cutCnt < cutCount; cutCnt++)
                            {
                                var cutInfo = PIMScutcrudes.CutInfoList.ElementAt(cutCnt);
                                double LT = FEMPTY, PT = FEMPTY;

                                // Each cut's NewIBP and NewFBP are converted to Celsius by unit
                                // letter. For example, 662 in F gives (662 - 32) * 5 / 9 = 350,
                                // and an unknown letter is taken as already Celsius.
                                if (cutInfo.TemperatureUnit.Equals("K"))
                                {
                                    LT = cutInfo.NewIBP - 273.15;
                                    PT = cutInfo.NewFBP - 273.15;
                                }
                                else if (cutInfo.TemperatureUnit.Equals("F"))
                                {
                                    LT = (cutInfo.NewIBP - 32) * 5 / 9;
                                    PT = (cutInfo.NewFBP - 32) * 5 / 9;
                                }
                                else if (cutInfo.TemperatureUnit.Equals("R"))
                                {
                                    LT = (cutInfo.NewIBP - 491.67) * 5 / 9;
                                    PT = (cutInfo.NewFBP - 491.67) * 5 / 9;
                                }
                                else
                                {
                                    LT = cutInfo.NewIBP;
                                    PT = cutInfo.NewFBP;
                                }

                                const double ToleranceCelsius = 0.1;

                                // The first cut whose two bounds both lie within 0.1 wins, because
                                // of the break. For example, bounds 350.05 and 400.0 match a cut
                                // of 350 to 400.
                                if ((Math.Abs(dLowerT - LT) < ToleranceCelsius)
                                    && (Math.Abs(dUpperT - PT) < ToleranceCelsius))
                                {
                                    cutCode = cutInfo.PIMSCutCode;
                                    break;
                                }
                            }

                            // With no match, or a cut code missing from SCDProdComp,
                            // newCutCrudeComp stays null and the recut falls back to prodComp.
                            if (!String.IsNullOrEmpty(cutCode))
                            {
                                if (SCDProdComp.ContainsKey(cutCode))
                                {
                                    newCutCrudeComp = SCDProdComp[cutCode];
                                }
                            }
                        }

                        // Appending the bounds to the descriptor keeps tokens for the same
                        // property on different cuts as distinct dictionary keys. This matters
                        // because Add below throws on a duplicate.
                        propInstMethodUnit = propInstMethodUnit + ':' + parserArgList[6] + ':' + parserArgList[7]
                                                        + ':' + parserArgList[8];
                    }

                    // Without parsed bounds, the caller's cut is used.
                    IAfamCutDescription Cut = PIMScut;                    
                    if (Cut == null)
                        Cut = cut;

                    // With a product composition, the SCD recut runs on the matched cut's
                    // composition when one was found, otherwise on prodComp. Without a product
                    // composition, the assay's own recut is used.
                    if (prodComp != null)
                    {

                        if (bUseNewCut && newCutCrudeComp != null)
                        {
                            val = SCDReCutProperty(assay, propInst, Cut.LowerTemperature.ValueSI, Cut.UpperTemperature.ValueSI, newCutCrudeComp, 1);
                        }
                        else
                        {
                            val = SCDReCutProperty(assay, propInst, Cut.LowerTemperature.ValueSI, Cut.UpperTemperature.ValueSI, prodComp, 1);
                        }
                    }
                    else
                        val = ReCutProperty(assay, propInst, Cut);

                    // One missing value aborts the whole formula instead of evaluating it with a
                    // gap.
                    if (val == FEMPTY) return FEMPTY;

                    // With no unit dimension or no requested unit, the value is stored as SI.
                    // Otherwise a micro-cut property value is used only to convert SI into the
                    // requested unit.
                    if (propInst.UnitDimensionName == null || argList[1] == "")
                    {
                        propInstValDic.Add(propInstMethodUnit, val);
                    }
                    else
                    {
                        IAfamPropertiesForCutsTable microCuts = assay.MicroCuts;
                        IAfamPropertyValue propInMC = microCuts.Create(propInst);
                        propInMC.ValueSI = val;
                        IAfamUnitValue resUnit = _unitTable.FindDimension(propInst.UnitDimensionName).FindValue(argList[1]);
                        double resVal = propInMC.GetValueInUnits(resUnit);
                        propInstValDic.Add(propInstMethodUnit, resVal);
                    }

                    // The token is swapped for the descriptor so that the formula's variable names
                    // equal the keys in propInstValDic.
                    tmpformula = tmpformula.Replace(propInstForParse, propInstMethodUnit);
                }

            }

            // result keeps FEMPTY unless the evaluator assigns it.
            propFormula.GetFormulaPropertyValue("PIMSProp",tmpformula, propInstValDic, ref result);

            return result;
        }

        /// <summary>
        /// PNAMCval's keys, in enumeration order, must be six property indices: paraffin, olefin
        /// and naphthene, then their weight counterparts. Fewer than six keys throws, and any
        /// negative index leaves the micro cuts unchanged.
        /// </summary>
        private void PopulatePNAWithAdjustment(IAfamAssay assay, Dictionary<int, List<double>> PNAMCval)
        {
            var propInd = PNAMCval.Keys.ToList();
            for (int i = 0; i < 6; i++)
            {
                if (propInd[i] < 0)
                    return;
            }

            int iPara = propInd[0];
            int iOlefin = propInd[1];
            int iNaphth = propInd[2];
            int iPara_wt = propInd[3];
            int iOlefin_wt = propInd[4];
            int iNaphth_wt = propInd[5];

            // The temperature span covers every input cut except whole crude. IBP and FBP
            // sentinels are replaced with the assay's boiling points, so open-ended cuts still
            // give real bounds.
            var cutList = GetInputSummaryCutTempRange(assay);
            // The start values sit outside any real range, so the first cut sets both ends.
            double fTlow = 10000.0;
            double fThigh = -273.0;
            foreach(var cut in cutList)
            {
                if (IsWholeCrude(cut))
                    continue;

                double Tl = cut.LowerTemperature.ValueSI;
                if (Math.Abs(Tl - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol)
                    Tl = assay.InitialBoilingPoint.ValueSI;
                double Th = cut.UpperTemperature.ValueSI;
                if (Math.Abs(Th - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                    Th = assay.FinalBoilingPoint.ValueSI;
                fTlow = Math.Min(Tl, fTlow);
                fThigh = Math.Max(Th, fThigh);

            }

            // With no usable cut, or an empty span, nothing is written.
            if (fTlow >= fThigh)
                return;

            // Micro cut 0 is forced to pure paraffin, at 100 with olefin and naphthene at 0, in
            // both index sets before the normalization pass.
            assay.MicroCuts[0, iPara].ValueSI = 100.0;
            assay.MicroCuts[0, iOlefin_wt].ValueSI = 0.0;
            assay.MicroCuts[0, iOlefin].ValueSI = 0.0;
            assay.MicroCuts[0, iNaphth_wt].ValueSI = 0.0;
            assay.MicroCuts[0, iNaphth].ValueSI = 0.0;
            assay.MicroCuts[0, iPara_wt].ValueSI = 100.0;

            // The first three indices are adjusted first, then the three weight indices.
            AdjustPNAMicroCut(assay, false,fTlow, fThigh, PNAMCval);
            AdjustPNAMicroCut(assay, true,fTlow, fThigh, PNAMCval);
        }

        /// <summary>
        /// Rescales every micro cut so that naphthene, paraffin and olefin sum to 100, with olefin
        /// taken as the remainder. byWt selects which three indices of PNAMCval's keys are used,
        /// and a negative index among the six returns without changes.
        /// </summary>
        private void AdjustPNAMicroCut(IAfamAssay assay, bool byWt, double TLower, double TUpper, Dictionary<int, List<double>> PNAMCval)
        {
            var propInd = PNAMCval.Keys.ToList();
            for (int i = 0; i < 6; i++)
            {
                if (propInd[i] < 0)
                    return;
            }

            int iPara = -1;
            int iOlefin = -1;
            int iNaphth = -1;
            if (byWt)
            {
                iPara = propInd[3];
                iOlefin = propInd[4];
                iNaphth = propInd[5];
            }
            else
            {
                iPara = propInd[0];
                iOlefin = propInd[1];
                iNaphth = propInd[2];
            }

            var paraVal = PNAMCval[iPara];
            var olefinVal = PNAMCval[iOlefin];
            var naphthVal = PNAMCval[iNaphth];

            if (iPara >= 0 && iOlefin >= 0 && iNaphth >= 0)
            {
                for (int nCut = 0; nCut < assay.MicroCuts.Cuts.Cuts.Count(); nCut++)
                {
                    // Invalid or negative naphthene and paraffin values count as 0. If both are 0,
                    // olefin becomes 100.
                    double fNaphth = 0.0;
                    if (IsValidPropertyValue(assay.MicroCuts[nCut, iNaphth]))
                        fNaphth = assay.MicroCuts[nCut, iNaphth].ValueSI;

                    if (fNaphth < 0.0)
                        fNaphth = 0.0;

                    double fPara = 0.0;
                    if (IsValidPropertyValue(assay.MicroCuts[nCut, iPara]))
                        fPara = assay.MicroCuts[nCut, iPara].ValueSI;

                    if (fPara < 0.0)
                        fPara = 0.0;

                    // When naphthene and paraffin exceed 100 together, olefin is clamped to 0 and
                    // the other two are scaled back to 100. For example, 40 and 70 give a total of
                    // 110 and become 36.36 and 63.64. fTotal is then over 100, so the division
                    // cannot be by zero.
                    double fOlefin = 100.0 - fNaphth - fPara;

                    if (fOlefin < 0.0)
                    {
                        fOlefin = 0.0;
                        double fTotal = fNaphth + fPara;
                        fNaphth = 100.0 * fNaphth / fTotal;
                        fPara = 100.0 * fPara / fTotal;
                    }
                    assay.MicroCuts[nCut, iNaphth].ValueSI = fNaphth;
                    assay.MicroCuts[nCut, iOlefin].ValueSI = fOlefin;
                    assay.MicroCuts[nCut, iPara].ValueSI = fPara;
                }
            }
        }
    }
}
