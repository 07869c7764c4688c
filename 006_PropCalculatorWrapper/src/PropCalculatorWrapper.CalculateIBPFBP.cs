/*
 * Computes an assay's initial and final boiling points from cut yields, and back-solves a scaling
 * factor for microcut property values so that a recut property reaches a target. CalculateIBPFBP
 * builds a cumulative yield against TBP curve from the valid cuts. It passes the curve to
 * Blend_spline in Kelvin, narrows the ends using deferred cuts and component boiling points, and
 * can extrapolate the final point through CalculateFBP and InterpolateCurve. FindRootMultiplier
 * repeatedly writes scaled values through updateMicrocutProps and reads the result back through
 * ReCutProperty. MCRequalCCR copies one carbon-residue microcut column into the other. The fields
 * IBPFBPLOWER, IBPFBPUPPER, IBPFBPTBP and IsFBPCalculated are written here as side effects.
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
        /// Writes newValues[i] into row i of inst's microcut column, so newValues needs at least
        /// one entry per microcut. Temperatures arrive in Kelvin from the root search and have
        /// 273.15 subtracted before storage. FEMPTY entries are stored unchanged so that the empty
        /// marker is never shifted.
        /// </summary>
        private void updateMicrocutProps(double[] newValues, IAfamAssay assay, IAfamPropertyInstance inst)
        {
            // The column is looked up once, and every row is written into that same column.
            int colIndex = assay.MicroCuts.Properties.IndexOf(inst);

            for (int i = 0; i < assay.MicroCuts.Cuts.Length; i ++)
            {
                if (inst.Property.UnitDimensionName == "Temperature" && newValues[i] != FEMPTY)
                {
                    assay.MicroCuts[i, colIndex].ValueSI = newValues[i] - 273.15;
                }
                else
                {
                    assay.MicroCuts[i, colIndex].ValueSI = newValues[i];
                }
            }
        }

        /// <summary>
        /// Returns the factor that multiplies every microcut value after _pureIndex so that the
        /// recut value of cut reaches TargetValue, or FEMPTY when no factor is found. Mass and
        /// volume blends are solved in closed form without touching the table. Other bases search
        /// by bracketing and then false position, overwriting the column as they go. The original
        /// values are restored on failure, but when the false-position loop ends, the column keeps
        /// the values scaled by the returned factor.
        /// </summary>
        double FindRootMultiplier(IAfamCutDescription cut , double TargetValue, List<double> Microcutsmasspercent, List<double> Microcutsvolmpercent, List<double> Microcutsprop, string BulkBlendingBase, string propname, IAfamAssay assay, IAfamUnitTable afamUnitTable, bool bIsPercent  )
        {
            double result = FEMPTY;
            try
            {
                // Only the first instance of propname in the microcut table is used; when there is
                // none, FEMPTY is returned before anything is written.
                var properties = assay.MicroCuts.Properties.PropertyInstancesForProperty(propname);
                if (!properties.Any())
                    return FEMPTY;
                var inst = properties.First();
                double tol = COMPTOL;
                int iter = 0;
                int iter2 = 100;
                double func = FEMPTY;
                double f1 = FEMPTY;
                double x1 = FEMPTY;
                double f2 = FEMPTY;
                double r = FEMPTY;
                double dx = FEMPTY;
                double xinc = FEMPTY;
                double f = FEMPTY;
                double step = FEMPTY;
                double fnew = FEMPTY;
                // The mass blend is linear in the factor, so factor = (TargetValue - num) / den.
                // Entries up to _pureIndex add fixed amounts weighted by percent/100, and later
                // entries add percent times value. Example: a pure entry at 10 % with value 2
                // gives num 0.2; another entry at 90 % with value 3 gives den 270; a target of 1
                // gives (1 - 0.2) / 270 ≈ 0.00296.
                if (BulkBlendingBase == "MassBlend")
                {
                    double den = 0;
                    double num = 0;
                    for (int i = 0; i < Microcutsmasspercent.Count; i ++)
                    {
                        // Empty property values drop out of both sums, and a zero den leaves the
                        // result at FEMPTY.
                        if (Microcutsprop[i] == FEMPTY)
                            continue;
                        if (i <= _pureIndex)
                            num += Microcutsmasspercent[i] * Microcutsprop[i] / 100.0;
                        else
                            den += Microcutsmasspercent[i] * Microcutsprop[i];
                    }
                    if (den != 0)
                        result = (TargetValue - num) / den;
                    return result;
                }
                // Same closed form as the mass blend, weighted by volume percentages instead.
                if (BulkBlendingBase == "VolumeBlend")
                {
                    double den = 0;
                    double num = 0;
                    for (int i = 0; i < Microcutsvolmpercent.Count; i ++)
                    {
                        if (Microcutsprop[i] == FEMPTY)
                            continue;
                        if (i <= _pureIndex)
                            num += Microcutsvolmpercent[i] * Microcutsprop[i] / 100.0;
                        else
                            den += Microcutsvolmpercent[i] * Microcutsprop[i];
                    }
                    if (den != 0)
                        result = (TargetValue - num) / den;
                    return result;
                }

                int colIndex = assay.MicroCuts.Properties.IndexOf(inst);
                f1 = 0.0;
                // This baseline recut of the unscaled values only sizes the first guesses. It is
                // moved to Kelvin like every later reading, and only this baseline is scaled by
                // 100 when bIsPercent is set.
                f1 = ReCutProperty(assay, inst, cut); 
                double[] origvals = Microcutsprop.ToArray();
                if (inst.Property.UnitDimensionName == "Temperature")
                    f1 += 273.15;
                if (bIsPercent)
                    f1 *= 100;
                // The ratio of target to baseline is a rough factor; a zero ratio returns before
                // any value is written.
                f = TargetValue / f1 ;
                if (f == 0)
                    return FEMPTY;
                // Two trial factors are derived from the ratio: xinc is the large one and dx the
                // small one. Example: f = 2 gives xinc 20 (2.4 for temperatures) and dx 0.2; f =
                // 0.5 gives the same 20 (2.4) and 0.2.
                if (f > 1)
                {
                    xinc = f*10;
                    if (inst.Property.UnitDimensionName == "Temperature")
                        xinc = f * 1.2;
                    dx = f *0.1;
                }
                else
                {
                    xinc = 10/f;
                    if (inst.Property.UnitDimensionName == "Temperature")
                        xinc = 1.2 / f;
                    dx = 0.1 / f;
                }
                f1 = FEMPTY;
                f2 = FEMPTY;
                // Each pass recuts once with all non-pure values times xinc (residual func) and
                // once times dx (residual f). The loop stops when the residuals differ in sign or
                // one is zero, or after the pass where iter reaches 20.
                while (true)
                {
                    double[] newvalues = new double[Microcutsprop.Count];
                    double maxvalue = MaxWithYield(Microcutsmasspercent, Microcutsprop);
                    // Caps xinc so the largest scaled value with positive yield lands at 95 % of
                    // the property's upper limit. For example, a max value of 50 and a limit of
                    // 1000 cap xinc at 19.
                    if(( maxvalue * xinc) > inst.Property.UpperLimit)
                    {
                        double z = inst.Property.UpperLimit / maxvalue * 0.95;
                        xinc = z;
                    }
                    for (int i = 0; i < Microcutsprop.Count; i ++)
                    {
                        // Entries up to _pureIndex are never scaled and keep their original values
                        // in every trial.
                        if (i <= _pureIndex)
                        {
                            newvalues[i] = Microcutsprop[i];
                            continue;
                        }

                        if (Microcutsprop[i] == FEMPTY)
                            newvalues[i] = FEMPTY;
                        else
                            newvalues[i] = Microcutsprop[i] * xinc;
                    }
                    updateMicrocutProps(newvalues, assay, inst);
                    f1 = ReCutProperty(assay, inst, cut); 
                    if (inst.Property.UnitDimensionName == "Temperature")
                        f1 += 273.15;
                    func = TargetValue - f1;
                    for (int i = 0; i < Microcutsprop.Count; i ++)
                    {
                        if (i <= _pureIndex)
                        {
                            newvalues[i] = Microcutsprop[i];
                            continue;
                        }

                        if (Microcutsprop[i] == FEMPTY)
                            newvalues[i] = FEMPTY;
                        else
                            newvalues[i] = Microcutsprop[i] * dx;
                    }
                    updateMicrocutProps(newvalues, assay, inst);
                    f2 = ReCutProperty(assay, inst, cut); 
                    if (inst.Property.UnitDimensionName == "Temperature")
                        f2 += 273.15;
                    // A negative recut is clamped to zero, which makes the residual equal to
                    // TargetValue.
                    if (f2 < 0)
                        f2 = 0;
                    f = TargetValue - f2;
                    if (f * func <= 0)
                        break;
                    if (iter >= 20)
                        break;
                    // f < 0 means the small factor still recuts above the target, so dx shrinks
                    // twentyfold. func > 0 means the large factor is still below the target, so
                    // xinc grows by 10 %.
                    if (f < 0)
                        dx *= 0.05;
                    if (func > 0)
                        xinc *= 1.1;
                    iter++;
                }
                // Without a sign change, or with an empty reading, the original column is restored
                // and FEMPTY is returned, because result is still unassigned on this path.
                if (f1 == FEMPTY || f2 == FEMPTY || f * func > 0)
                {
                    updateMicrocutProps(origvals, assay, inst);
                    return result;
                }		
                // Orients the bracket so that f1 holds the factor with the non-positive residual
                // f, and r holds the one with the non-negative residual func. When the small
                // factor is on the positive side, the residuals are swapped using x1 as a
                // temporary.
                if (f < 0.0)
                {
                    f1 = dx;
                    r = xinc;
                }
                else	//Swap f and func
                {
                    f1 = xinc;
                    r = dx;
                    x1 = f;
                    f = func;
                    func = x1;
                }
                dx = r - f1;
                // False position: x1 is where the line through (f1, f) and (r, func) reaches zero
                // residual. Example: f1 = 2 with f = -4 and r = 6 with func = 4 give x1 = 2 +
                // 4*(-4)/(-8) = 4. The endpoint whose residual has the same sign moves to x1, so
                // the bracket is kept. The loop stops when that endpoint moves less than 0.001,
                // when |residual| ≤ COMPTOL, or after 100 passes; the last x1 is returned.
                for(int i=0; i < iter2; i++)	
                {
                    x1 = f1 + dx*f / (f - func);
                    double[] newVals = new double[Microcutsprop.Count];
                    for (int j = 0; j < Microcutsprop.Count; j++)
                    {
                        if (j <= _pureIndex)
                        {
                            newVals[j] = Microcutsprop[j];
                            continue;
                        }
                        if (Microcutsprop[j] == FEMPTY)
                            newVals[j] = FEMPTY;
                        else
                            newVals[j] = Microcutsprop[j] * x1;
                    }
                    updateMicrocutProps(newVals, assay, inst);
                    f2 = ReCutProperty(assay, inst, cut);
                    if (inst.Property.UnitDimensionName == "Temperature")
                        f2 += 273.15;
                    if (f2 < 0)
                        f2 = 0;
                    fnew = TargetValue - f2;

                    // An empty reading during refinement restores the original column and returns
                    // FEMPTY.
                    if(fnew == FEMPTY || f2 == FEMPTY)
                    {
                        updateMicrocutProps(origvals, assay, inst);
                        return result;
                    }
                    if(fnew < 0.0)
                    {
                        step = f1 - x1;
                        f1 = x1;
                        f = fnew;
                    }
                    else
                    {
                        step = r - x1;
                        r = x1;
                        func = fnew;
                    }

                    dx = r - f1;		

                    if (Math.Abs(step) < 0.001 || Math.Abs(fnew) <= tol)
                        break;
                }
                result = x1;
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }

        /// <summary>
        /// Returns the largest value among entries after _pureIndex whose percentage is positive,
        /// or FEMPTY when there are none. Entries up to _pureIndex are skipped, matching the
        /// entries that the root search never scales.
        /// </summary>
        double MaxWithYield(List<double> masspercent, List<double> propVals)
        {
            double val = FEMPTY;

            for (int i = _pureIndex + 1; i < masspercent.Count; i ++)
            {
                if (masspercent[i] > 0)
                    if (val == FEMPTY)
                        val = propVals[i];
                    else
                        if (propVals[i] > val) val = propVals[i];
            }
            return val;
        }

        /// <summary>
        /// When merged raw data holds exactly one of MicroCarbonResidueByWt and
        /// ConradsonCarbonByWt, copies that property's microcut values into the other property's
        /// microcut column. Nothing happens when both or neither are present.
        /// </summary>
        void MCRequalCCR(IAfamAssay assay)
        {
            bool bHasMicroCarbonResidue = false;
            bool bHasConradsonCarbon = false;
            double[] mcr = GetAfamProps(assay.MergedRawData, "MicroCarbonResidueByWt");
            double[] ccr = GetAfamProps(assay.MergedRawData, "ConradsonCarbonByWt");            
            double[] mcr_mi = GetAfamProps(assay.MicroCuts, "MicroCarbonResidueByWt");
            double[] ccr_mi = GetAfamProps(assay.MicroCuts, "ConradsonCarbonByWt");

            // A null or empty array counts as the property being absent.
            if (mcr != null && mcr.Count() > 0)
                bHasMicroCarbonResidue = true;
            if (ccr != null && ccr.Count() > 0)
                bHasConradsonCarbon = true;
            if (!bHasMicroCarbonResidue && !bHasConradsonCarbon)
                return;
            if (bHasConradsonCarbon && bHasMicroCarbonResidue) return;
            // Copies only when every microcut value is non-negative; a single negative value marks
            // the whole set as failed and nothing is written. mcr_mi needs at least one entry per
            // microcut.
            if (bHasMicroCarbonResidue && mcr_mi != null && mcr_mi.Count() > 0)
            {
                bool retrievalFailed = false;
                for (int i =0; i < assay.MicroCuts.Cuts.Length; i ++)
                {
                    if(mcr_mi[i] < 0)
                        retrievalFailed = true;
                }
                if (!retrievalFailed)
                {
                    var ccrInstance = assay.MicroCuts.Properties.PropertyInstancesForProperty("ConradsonCarbonByWt").FirstOrDefault();
                    int colIndex = assay.MicroCuts.Properties.IndexOf(ccrInstance);
                    // Only column indices above zero are written, so the first column and any
                    // negative index are skipped.
                    if (colIndex > 0)
                    {
                        for (int i = 0; i < assay.MicroCuts.Cuts.Length; i ++)
                        {
                            // Missing cells are created first so that SetValueSI has a cell to
                            // write into.
                            if(assay.MicroCuts[i, colIndex] == null)
                            {
                                IAfamPropertyValue value = assay.MicroCuts.CreateAt(i, colIndex);
                            }
							assay.MicroCuts[i, colIndex].SetValueSI(mcr_mi[i], false);
                        }
                    }
                    // Ends the method whether or not the column was found. If the MCR values
                    // failed instead, control reaches the CCR block, which does nothing because
                    // CCR is absent whenever MCR is present here.
                    return;
                }
            }

            // Reached with CCR present only when MCR is absent; mirrors the copy in the other
            // direction under the same rules.
            if (bHasConradsonCarbon && ccr_mi != null && ccr_mi.Count() > 0)
            {
                bool retrievalFailed = false;
                for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                {
                    if (ccr_mi[i] < 0)
                        retrievalFailed = true;
                }
                if (!retrievalFailed)
                {
                    var mcrInstance = assay.MicroCuts.Properties.PropertyInstancesForProperty("MicroCarbonResidueByWt").FirstOrDefault();
                    int colIndex = assay.MicroCuts.Properties.IndexOf(mcrInstance);
                    if (colIndex > 0)
                    {
                        for (int i = 0; i < assay.MicroCuts.Cuts.Length; i++)
                        {
                            if (assay.MicroCuts[i, colIndex] == null)
                            {
                                IAfamPropertyValue value = assay.MicroCuts.CreateAt(i, colIndex);
                            }
                            assay.MicroCuts[i, colIndex].SetValueSI(ccr_mi[i], false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derives the assay's IBP and FBP from cumulative yield against TBP. It returns false when
        /// fewer than two points exist, leaving both at FEMPTY. Spline work is done in Kelvin, and
        /// results are stored after subtracting 273.15.
        /// </summary>
        unsafe bool CalculateIBPFBP(IAfamAssay assay)
        {
            assay.InitialBoilingPoint.ValueSI = FEMPTY;
            assay.FinalBoilingPoint.ValueSI = FEMPTY;
            // Cut upper temperatures are read in degrees C through this unit.
            IAfamUnitValue unit = _unitTable.FindDimension("Temperature").FindValue("C");
            bool IsMassBase = false;
            bool IsVolumeBase = false;
            double val = FEMPTY;
            // When both base flags come back set, the mass branch is taken everywhere below.
            List<IAfamCutDescription> validMassCuts = GetValidCutsFromAssay(assay, ref IsMassBase, ref IsVolumeBase);
            List<double> massyield = new List<double>();
            List<double> volyield = new List<double>();
            double massoffsetspec = 0;
            double voloffsetspec = 0;
    
            // Takes one yield per valid cut from CutYieldByWt or CutYieldByVol. Cuts without a
            // non-empty yield get 0, so the yield list stays aligned with validMassCuts. The
            // offsetspec totals sum only the yields actually found, treated as percentages against
            // 100.
            foreach(IAfamCutDescription cut in validMassCuts)
            {
                var properties = assay.MergedRawData.ValuesForCut(cut);
                bool IsDataFound = false;
                foreach (var v in properties)
                {
                    var pvalue = v.Key;
                    string pname = pvalue.Property.Name;
                    string ystring = string.Empty;
                    if (IsMassBase )
                        ystring = "CutYieldByWt";
                    else
                        ystring = "CutYieldByVol";
                    if (v.Value.VType != AfamValueType.AfamValueNAIfAbsent)
                        val = v.Value.ValueSI;
                    else 
                        val = FEMPTY;
                    if (pname.Equals(ystring))
                    {                    
                        if (val != FEMPTY)
                        {
                            if (IsMassBase)
                            {
                                massyield.Add(val  );
                                massoffsetspec += val;
                            }
                            else
                            {
                                volyield.Add(val );
                                voloffsetspec += val;
                            }
                            IsDataFound = true;
                        }
                        // Scanning stops at the yield property even when its value is empty.
                        break;
                    }
                }
                if (!IsDataFound)
                {
                    if (IsMassBase)
                        massyield.Add(0);
                    else
                        volyield.Add(0);
                }
            }
            //find the upper temperatures
            List<double> TBP = new List<double>();
            // Cuts whose upper bound matches the FBP marker are left out, so TBP can be one entry
            // shorter than the yield list.
            foreach(IAfamCutDescription cut in validMassCuts)
            {
                if (Math.Abs(cut.UpperTemperature.GetValueInUnits(unit) - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                    continue;//ignore cuts with 12345 as the upper temperatures
                TBP.Add(cut.UpperTemperature.GetValueInUnits(unit));
            }
            //add extra
            if (!IsMolBased &&  IsMassBase && massoffsetspec < 99.99999 && massoffsetspec > 50)//can't tell the classification of the offset spec
            {
                double lowestTbp = 1e20;
                foreach (IAfamCutDescription cut in validMassCuts )
                {
                    if (cut.LowerTemperature.ValueSI < lowestTbp)
                        lowestTbp = cut.LowerTemperature.ValueSI;
                }
                if (Math.Abs(lowestTbp - AFAMPreDefineValue.IBP) > AFAMPreDefineValue.Tol)
                {
                    double lowestYield = 100 - massoffsetspec - COMPTOL;
                    TBP.Insert(0, lowestTbp);
                    massyield.Insert(0, lowestYield);
                }
                else if(lowestTbp == AFAMPreDefineValue.IBP && massyield.Count() > 0)//add all the offsetspec yield to the last material.
                {
                    double diff = 100 - massoffsetspec;
                    massyield[massyield.Count() - 1] += diff;
                }
            }
            else if (!IsMolBased && IsVolumeBase && voloffsetspec < 99.99999 && voloffsetspec > 50)
            {
                double lowestTbp = 1e20;
                foreach (IAfamCutDescription cut in validMassCuts )
                {
                    if (cut.LowerTemperature.ValueSI < lowestTbp)
                        lowestTbp = cut.LowerTemperature.ValueSI;
                }
                if (Math.Abs(lowestTbp - AFAMPreDefineValue.IBP) > AFAMPreDefineValue.Tol)
                {
                    double lowestYield = 100 - voloffsetspec - COMPTOL;
                    TBP.Insert(0, lowestTbp);
                    volyield.Insert(0, lowestYield);
                }
                else if (lowestTbp == AFAMPreDefineValue.IBP && volyield.Count() > 0)//add all the offsetspec yield to the last material.
                {
                    double diff = 100 - voloffsetspec;
                    volyield[volyield.Count() - 1] += diff;
                }
            }
            // YIELD holds cumulative fractions: the running sum divided by 100, or by the found
            // total when that exceeds 100, which keeps the last value at 1. Example: yields 20,
            // 30, 50 give 0.2, 0.5, 1.0; yields 60, 60 give 0.5, 1.0.
            List<double> YIELD = new List<double>();
            if (IsMassBase)
            {
                double tvy = 100;
                if (massoffsetspec > 100)
                    tvy = massoffsetspec;
                double yi = 0;
                foreach (double my in massyield)
                {
                    yi += my;
                    YIELD.Add(yi / tvy);
                }        
            }
            else if (IsVolumeBase)
            {
                double tvy = 100;
                if (voloffsetspec > 100)
                    tvy = voloffsetspec;
                double yi = 0;
                foreach (double vy in volyield)
                {
                    yi += vy;
                    YIELD.Add(yi / tvy);
                }
            }
            // ibp_ptr holds the two target fractions COMPTOL and 1 - COMPTOL, also kept in
            // IBPFBPLOWER and IBPFBPUPPER. fbp_ptr receives the Kelvin temperatures for those
            // fractions, with slot 0 used as IBP and slot 1 as FBP.
            double* ibp_ptr = stackalloc double[2];
            double* fbp_ptr = stackalloc double[2];
            ibp_ptr[0] = COMPTOL;
            ibp_ptr[1] = 1.0 - COMPTOL;
            IBPFBPLOWER = *ibp_ptr;
            IBPFBPUPPER = *(ibp_ptr+1);
            fbp_ptr[0] = FEMPTY;
            fbp_ptr[1] = FEMPTY;
            // Returning here leaves IBP and FBP at FEMPTY and IsFBPCalculated unchanged.
            if (TBP.Count < 2 || YIELD.Count < 2)
                return false;
            // Only TBP.Count yields are passed on, so a trailing yield without a TBP is left out
            // of the spline.
            double* TBP_ptr = stackalloc double[TBP.Count];
            for (int idx =0;idx<TBP.Count;idx++)
                TBP_ptr[idx] = TBP[idx] + 273.15;
            double* YIELD_ptr = stackalloc double[YIELD.Count];
            for (int idx = 0; idx < YIELD.Count; idx ++)
                YIELD_ptr[idx] = YIELD[idx];

            // Called with yields first and temperatures second to get temperatures at fractions;
            // the later calls swap the arrays to get a yield at a temperature.
            Blend_spline(TBP.Count(), YIELD_ptr, TBP_ptr, 2, ibp_ptr, fbp_ptr);

            // Deferred cuts limit the extrapolated ends. minTemperature becomes the highest cut
            // boundary (each cut's upper, or its lower when the upper is the FBP marker).
            // maxTemperature becomes the lowest (each cut's lower, or its upper when the lower is
            // the IBP marker).
            List<IAfamCutDescription> deferCuts = GetDeferredCutsFromAssay(assay, validMassCuts);
            if (deferCuts != null && deferCuts.Count > 0)
            {
                double minTemperature = AFAMPreDefineValue.IBP;
                double maxTemperature = AFAMPreDefineValue.FBP;
                foreach (IAfamCutDescription cut in deferCuts){
                    double lower = cut.LowerTemperature.ValueSI;
                    double upper = cut.UpperTemperature.ValueSI;
                    if (Math.Abs(lower - AFAMPreDefineValue.IBP) < AFAMPreDefineValue.Tol)
                    {
                        if (upper < maxTemperature)
                            maxTemperature = upper;
                    }
                    else if (lower < maxTemperature)
                        maxTemperature = lower;
                    if (Math.Abs(upper - AFAMPreDefineValue.FBP) < AFAMPreDefineValue.Tol)
                    {
                        if (lower > minTemperature)
                            minTemperature = lower;
                    }
                    else if ( upper > minTemperature)
                        minTemperature = upper;
                }
                // When the valid cuts end below the deferred data and the FBP estimate is too, the
                // yield at minTemperature decides. Reaching 1 - COMPTOL puts FBP at
                // minTemperature; otherwise that point is appended and FBP is re-read at 1 -
                // COMPTOL from the extended curve.
                if (TBP.Last<double>() < minTemperature &&  fbp_ptr[1] < minTemperature + 273.15)
                {
                    double* blend = stackalloc double[1];
                    double* tmp_ptr = stackalloc double[1];
                    tmp_ptr[0] = minTemperature + 273.15;
                    blend[0] = FEMPTY;
                    Blend_spline(TBP.Count(), TBP_ptr, YIELD_ptr, 1, tmp_ptr, blend);
                    if (blend[0] >= ibp_ptr[1])
                    {
                        fbp_ptr[1] = minTemperature + 273.15;
                    }
                    else if (YIELD.Count >= TBP.Count)
                    {
                        double* tmp_TBP = stackalloc double[TBP.Count +1];
                        for (int idx = 0; idx < TBP.Count; idx++)
                            tmp_TBP[idx] = TBP[idx] + 273.15;
                        tmp_TBP[TBP.Count] = minTemperature + 273.15;
                        double* tmp_YIELD = stackalloc double[TBP.Count + 1];
                        for (int idx = 0; idx < TBP.Count; idx++)
                            tmp_YIELD[idx] = YIELD[idx];
                        tmp_YIELD[TBP.Count] = *blend;
                        int ndata = TBP.Count()+1;
                        double* t = stackalloc double[1];
                        double* tt = stackalloc double[1];
                        *t = ibp_ptr[1];
                        *tt = FEMPTY;
                        Blend_spline(ndata, tmp_YIELD, tmp_TBP, 1, t, tt);
                        fbp_ptr[1] = *tt;
                    }
                }
                // The mirror case for IBP: when the valid cuts start above the deferred data and
                // the IBP estimate is too, a yield at or below COMPTOL puts IBP at maxTemperature.
                // Otherwise that point is prepended and IBP is re-read at COMPTOL.
                if (TBP.First<double>() > maxTemperature && fbp_ptr[0] > maxTemperature + 273.15)
                {
                    double* blend = stackalloc double[1];
                    double* tmp_ptr = stackalloc double[1];
                    tmp_ptr[0] = maxTemperature + 273.15;
                    blend[0] = FEMPTY;
                    Blend_spline(TBP.Count(), TBP_ptr, YIELD_ptr, 1, tmp_ptr, blend);
                    if (blend[0] <= ibp_ptr[0])
                        fbp_ptr[0] = maxTemperature + 273.15;
                    else if (YIELD.Count >= TBP.Count)
                    {
                        double* tmp_TBP = stackalloc double[TBP.Count +1];
                        for (int idx = 0; idx < TBP.Count; idx++)
                            tmp_TBP[idx +1] = TBP[idx] + 273.15;
                        tmp_TBP[0] = maxTemperature + 273.15;
                        double* tmp_YIELD = stackalloc double[TBP.Count +1];
                        for (int idx = 0; idx < TBP.Count; idx++)
                            tmp_YIELD[idx +1] = YIELD[idx];
                        tmp_YIELD[0] = blend[0];
                        int ndata = TBP.Count()+1;
                        double* t = stackalloc double[1];
                        double* tt = stackalloc double[1];
                        *t = ibp_ptr[0];
                        *tt = FEMPTY;
                        Blend_spline(ndata, tmp_YIELD, tmp_TBP, 1, t, tt);
                        fbp_ptr[0] = *tt;
                    } 
                }
            }
                    
            IAfamPropertiesForCutsTable sample = assay.ComponentData;
            
            // The default is applied before the 273.15 subtraction, so it is in the same scale as
            // the spline outputs.
            if (fbp_ptr[0] == FEMPTY)
                fbp_ptr[0] = 112.0;//default
            double temp_val = fbp_ptr[0] - 273.15;
            int count = 0;
            // An IBP below 300 can be lowered by component data. Each component with a positive
            // percentage that is found in the component table pulls temp_val down to its boiling
            // point when that is lower; for example, IBP 40 and a component boiling at 30 give 30.
            // Missing, NA or empty values, unknown names and non-positive percentages are skipped.
            if (temp_val < 300)
            {	
                foreach (IAfamCutDescription cut in sample.Cuts.Cuts)
                {
                    string name = cut.Name + Convert.ToString(count);
                    string mass_or_vol = "";
                    int cutEntryCount = sample.ValuesForCut(cut).Count();
                    if (cutEntryCount < 1)
                        continue;
                    foreach (var v in sample.ValuesForCut(cut))
                    {
                        var temp_map = assay.MergedRawData.ValuesForCut(cut);
                        mass_or_vol = (v.Key.Description.Contains("Mass")) ? "By mass" : "By volume";
                        double component_percent = FEMPTY;
                        if (v.Value != null && v.Value.VType != AfamValueType.AfamValueNAIfAbsent && v.Value.ValueSI != FEMPTY)
                            component_percent = v.Value.ValueSI / 100.0;
                        else
                            continue;
                        string parameter_name = v.Key.Parameter.StringValue;
                        IAfamComponent component = _compTable.FindComponent(parameter_name);
                        if (component == null)
                            continue;
                        if (component_percent <= 0)
                            continue;
                        if (component.BoilingPoint.ValueSI < temp_val)
                            temp_val = component.BoilingPoint.ValueSI;
                    }
                }
            }
            assay.InitialBoilingPoint.ValueSI = temp_val;
            assay.FinalBoilingPoint.ValueSI = fbp_ptr[1] - 273.15;
            // CalculateFBP runs only when there is exactly one more yield than TBP, meaning a last
            // cut without an upper temperature. A non-FEMPTY result replaces the spline FBP and
            // sets IsFBPCalculated; a FEMPTY result leaves the flag at its previous value.
            if (TBP.Count() == YIELD.Count()- 1)
            {
                double fbpValue = CalculateFBP(assay, TBP, YIELD);
                if (fbpValue != FEMPTY)
                {
                    IsFBPCalculated = true;
                    assay.FinalBoilingPoint.ValueSI = fbpValue;
                }
            }
            else
                IsFBPCalculated = false;
            return true;
        }

        //Extrapolates the final boiling point from the last two points of the cumulative yield curve,
        //projected on a probability scale limited to [-4 ~ 4].
        double CalculateFBP(IAfamAssay assay, List<double> tbp, List<double> yield)
        {
            double result = FEMPTY;
            // Clearing first means an early return leaves the shared list empty rather than
            // holding values from an earlier assay.
            IBPFBPTBP.Clear();
            // Needs two yields that have TBPs plus the open last yield.
            if (yield.Count() < 3)
                return FEMPTY;
            double[] cumulative_percent = new double[] { 0, 5, 10, 30, 50, 70, 90, 95, 100 };
            double[] given_percent = new double[] { 1, 2, 5, 10, 30, 50, 70, 90, 95, 98, 99, 99.5 };
            double[] given = new double[] { -2.3266669, -2.05402, -1.64485, -1.28165, -0.52437, 1e-5, 0.52441, 1.28169, 1.64486, 2.05395,  2.327567, 2.5759321 }; //p1,p2, p5, p10, p30, p50, p70, p90, p95, p98, p99, p995
            List<double> xd2 = given_percent.ToList<double>();
            List<double> px2 = given.ToList<double>();
            // Row j of rp holds four coefficients for knot j of given_percent, filled row by row
            // from data.
            double[] data = new double[] { -2.5759, 0.28929, -0.042482, 0.0024251,
                                         -2.3267, 0.4232,   -0.26698,  0.11646,
                                         -2.054,  0.7158,   -0.54157,  0.23492,
                                         -1.6448, 0.56238,  -0.36369,  0.16446,
                                         -1.2817, 1.3136,   -0.9961,   0.43983,
                                         -0.52441, 0.64085, -0.23287,  0.11644, 
                                         0,        0.52441, -0.11644,  0.11644,
                                         0.52441,  0.64085, -0.3234,   0.43983,
                                         1.2817,   0.32839, -0.12969,  0.16446,
                                         1.6448,   0.33743, -0.1632,   0.23492,
                                         2.0549,   0.2386,  -0.082383, 0.11645,
                                         2.3267,   0.2116,   0.035207, 0.0024251 };
            double[][] rp = new double[12][];
     
            for (int idx = 0; idx < 12; idx++)
            {
                rp[idx] = new double[4];
            }
            int count = 0;
            for (int j = 0; j < 12; j ++)
            {
                for (int i = 0; i < 4; i ++)
                {
                    rp[j][i] = data[count];
                    count ++;
                }
            }
            int total = yield.Count();
            // Yields are fractions. Index total-2 pairs the last TBP with its cumulative percent
            // because the final yield has no TBP. Above 99.5 %, FBP is simply the last TBP plus
            // 25.
            double last_yield = yield[total - 2] * 100;
            if (last_yield > 99.5)
            {
                double extend = tbp.Last() + 25;
                return extend;
            }
            double onetolast_yield = yield[total - 3] * 100;
            double last_tbp = tbp[total - 2];
            double onetolast_tbp = tbp[total - 3];
            //find the procedure
            int range = 0;
            for (int i = 0; i < cumulative_percent.Count(); i ++)
            {
                if (last_yield < cumulative_percent[i])
                {
                    range = i;
                    break;
                }
            }
            // InterpolateCurve returns FEMPTY outside its knot range, and equal projections would
            // divide by zero in the extrapolation below.
            double lastProjectedValue = InterpolateCurve(given_percent, rp, last_yield, -4, 4);
            double oneToLastProjectedValue = InterpolateCurve(given_percent, rp, onetolast_yield, -4, 4);
            if ((lastProjectedValue == oneToLastProjectedValue || lastProjectedValue == FEMPTY) || oneToLastProjectedValue == FEMPTY)
                return FEMPTY;
            double P90 = InterpolateCurve(given_percent, rp, 90, -4, 4);
            double P95 = InterpolateCurve(given_percent, rp, 95, -4, 4);
            double P98 = InterpolateCurve(given_percent, rp, 98, -4, 4);
            double P99 = InterpolateCurve(given_percent, rp, 99, -4, 4);
            // Each FbpNN extends the straight line through the last two (projection, TBP) points
            // to the projection of NN %. Example: TBPs 350 and 400 at projections 0.5 and 1.0,
            // with a projection of 1.2, give (1.2 - 1.0) * 50 / 0.5 + 400 = 420.
            double Fbp90 = (P90 - lastProjectedValue) * (last_tbp - onetolast_tbp) / (lastProjectedValue - oneToLastProjectedValue) + last_tbp;
            double Fbp95 = (P95 - lastProjectedValue) * (last_tbp - onetolast_tbp) / (lastProjectedValue - oneToLastProjectedValue) + last_tbp;
            double Fbp98 = (P98 - lastProjectedValue) * (last_tbp - onetolast_tbp) / (lastProjectedValue - oneToLastProjectedValue) + last_tbp;
            double Fbp99 = (P99 - lastProjectedValue) * (last_tbp - onetolast_tbp) / (lastProjectedValue - oneToLastProjectedValue) + last_tbp;
            IBPFBPTBP.Add(Fbp90);
            IBPFBPTBP.Add(Fbp95);
            IBPFBPTBP.Add(Fbp98);
            IBPFBPTBP.Add(Fbp99);
            // Reduces to 2*Fbp99 - Fbp98, one more percent step at the same slope; for example,
            // Fbp98 500 and Fbp99 520 give 540.
            result = (Fbp99 - Fbp98) * (99.0 - 98.0) / (99.0 - 98.0) + Fbp99;
            return result;
        }

        /// <summary>
        /// Returns the merged raw data cuts that are neither valid cuts nor whole crude; pure
        /// assays get an empty list. List.Remove drops only the first match, so a cut listed twice
        /// stays once.
        /// </summary>
        protected List<IAfamCutDescription> GetDeferredCutsFromAssay(IAfamAssay assay, List<IAfamCutDescription> validcuts)
        {
			List<IAfamCutDescription> defercuts = new List<IAfamCutDescription>();
            if (assay.AssayType == AfamAssayType.AfamAssayPure)
                return defercuts;
            defercuts = assay.MergedRawData.Cuts.Cuts.ToList();
            foreach (IAfamCutDescription cut in validcuts)
            {
                if (defercuts.Contains(cut))
                {
                    defercuts.Remove(cut);
                }
            }

            foreach(IAfamCutDescription cut in assay.MergedRawData.Cuts.Cuts)
            {
                if(IsWholeCrude(cut))
                    defercuts.Remove(cut);
            }
			return defercuts;
        }

        /// <summary>
        /// Piecewise cubic lookup: ix is the first knot at or above GivenX. The segment from knot
        /// ix-1 to ix uses row ix of Curve in Horner form on the offset dx in [0, 1], and the
        /// result is clamped to the limits.
        /// </summary>
        double InterpolateCurve(double[] Xvec, double[][] Curve, double GivenX, double LowerLimit, double UpperLimit)
        {
            double ProjectedValue = FEMPTY;
            int NumberOfKnots = Xvec.Count();
            int ix = 0;
            double dx;
            for (int i = 0; i < NumberOfKnots; i ++)
            {
                if (GivenX <= Xvec[i])
                {
                    ix = i;
                    break;
                }
            }
            // FEMPTY is returned for GivenX at or below the first knot, above the last knot, or
            // inside the last segment. With given_percent as knots, this accepts only the range
            // (1, 99].
            if (ix == 0 || ix > NumberOfKnots - 2)
                return FEMPTY;
            // Example: GivenX 60 gives ix 6 and dx (60 - 50) / 20 = 0.5, and row 6 gives 0.5 *
            // (0.52441 + 0.5 * (-0.11644 + 0.5 * 0.11644)) ≈ 0.2477.
            dx = (GivenX - Xvec[ix - 1]) / (Xvec[ix] - Xvec[ix - 1]);
            ProjectedValue = Curve[ix][0] + dx * (Curve[ix][1] + dx * (Curve[ix][2] + dx * Curve[ix][3]));
            if (ProjectedValue > UpperLimit)
                ProjectedValue = UpperLimit;
            if (ProjectedValue < LowerLimit)
                ProjectedValue = LowerLimit;
            return ProjectedValue;
        }

    }
}
