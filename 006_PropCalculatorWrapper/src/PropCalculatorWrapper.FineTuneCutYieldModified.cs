using System.Linq;
using System.Collections.Generic;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : Infrastructure.IAfamCalculateAssay
    {
        // Fine tune microcuts to match CutYield
        public bool FineTuneCutYieldModified(Infrastructure.IAfamAssay assay, double[] inputFBP, double[] inputYield, bool byWt, bool byVol, bool skipFineTuneLight)
        {
            // Failure basic on input properties, when inputFBP and inputYield are NULL
            if (inputFBP == null || inputFBP.Count() == 0 || inputYield == null || inputYield.Count() == 0)
                return false;
            // Each cut point pairs with the yield at the same index, so the two arrays must have
            // the same length.
            if (inputFBP.Count() != inputYield.Count())
                return false;

            // There is one entry per micro cut; the temperature arrays and newYield are all
            // indexed by micro-cut position.
            int nCounts = assay.MicroCuts.Cuts.Cuts.Count();
            double[] LTemparray = new double[nCounts];
            double[] UTempArray = new double[nCounts];
            for (int i = 0; i < nCounts; i++)
            {
                Infrastructure.IAfamCutDescription tmpCut = assay.MicroCuts.Cuts.Cuts.ElementAt(i);
                // Bounds that are not real values stay 0 in these arrays, and interpolation over
                // such a cut then uses 0 for that end.
                if (tmpCut.UpperTemperature.VType == Infrastructure.AfamValueType.afamReal)
                    UTempArray[i] = tmpCut.UpperTemperature.ValueSI;
                if (tmpCut.LowerTemperature.VType == Infrastructure.AfamValueType.afamReal)
                    LTemparray[i] = tmpCut.LowerTemperature.ValueSI;
            }

            // Get yield Wt% or Vol% property
            double[] newYield = null;
            // byWt is checked first, so with both flags set the weight basis is used, both here
            // and in the write-back.
            if (byWt)
                newYield = GetAfamProps(assay.MicroCuts, "CutYieldByWt");
            else if (byVol)
                newYield = GetAfamProps(assay.MicroCuts, "CutYieldByVol");
            else
                return false;

            // Idx1[C] is the micro cut holding inputFBP[C]. It is the first cut whose upper bound,
            // widened by TempTol, is at or above the point, and, past cut 0, whose previous upper
            // bound minus TempTol is at or below it. A point above every upper bound keeps the
            // default 0. Example with upper bounds 100, 200, 300 and no tolerance: FBP 150 gives
            // 1, FBP 80 gives 0, FBP 350 gives 0.
            int[] Idx1 = new int[Enumerable.Count<double>(inputFBP)];
            for (int C = 0; C < inputFBP.Count(); C++)
            { 
                double fbp = inputFBP[C];
                for (int j = 0; j < UTempArray.Count(); j++)
                {
                    if (j==0)
                    {
                        // Cut 0 has no lower test, so any point at or below its widened upper
                        // bound maps to cut 0, however low it is.
                        if (fbp <= UTempArray[j] + AFAMPreDefineValue.TempTol)
                        {
                            Idx1[C] = j;
                            break;
                        } 
                    }
                    else
                    {
                        // With TempTol applied on both sides, a point close to a boundary
                        // satisfies two neighbouring cuts, and the break keeps the lower one.
                        if (UTempArray[j-1] -AFAMPreDefineValue.TempTol <= fbp && fbp <= UTempArray[j] + AFAMPreDefineValue.TempTol)
                        {
                            Idx1[C] = j;
                            break;
                        } 
                    }
                } 
            }

            int i1 = 0;
            // connectedDict maps the first FBP of a chain to its last FBP. A chain ends at a pair
            // of consecutive FBPs lying in the same micro cut, and reaches back over earlier FBPs
            // while each sits in the same micro cut as its predecessor or the next one. A chain
            // whose walk back reaches FBP 0 is not recorded, so those FBPs are handled one at a
            // time below.
            Dictionary<int, int> connectedDict = new Dictionary<int, int>();
            // Only pairs starting at index 1 through Count - 3 are examined, so a pair that
            // includes the last FBP never ends a chain.
            for (i1 = 0; i1 < Enumerable.Count<double>(inputFBP)-2; i1++)
            {
                if (i1 == 0)
                {
                    //do nothing
                }
                else if (i1 == Enumerable.Count<double>(inputFBP))
                {
                    continue;
                }
                else if (Idx1[i1] == Idx1[i1 + 1])
                {
                    int j1 = i1 + 1;
                    // When a third FBP follows in the same micro cut, this pair is passed over, so
                    // a run of three or more is anchored at its last pair.
                    if (j1+1< Enumerable.Count<double>(inputFBP))
                    {
                        if (Idx1[j1] == Idx1[j1+1])
                        {
                            continue;
                        }
                    }

                    int ki;
                    ki = i1;
                    // Walk back while each FBP is in the same micro cut as the one before it or
                    // the next one, and stop at the first gap of two or more. Example: Idx1 = {0,
                    // 3, 4, 4, 6} with the pair at 2 walks ki from 2 to 1 (4 - 3 < 2), then stops
                    // (3 - 0 >= 2), so the chain 1..3 is recorded.
                    while (ki >0 && ((Idx1[ki]- Idx1[ki-1])<2))
                    {
                        ki = ki - 1;
                    }
                    if (ki == 0)
                        continue;
                    // A later chain that walks back to the same start replaces the recorded end.
                    if (connectedDict.ContainsKey(ki) == true)
                        connectedDict[ki] = j1;
                    else
                        connectedDict.Add(ki, j1);

                    // Resume after the chain end (the for-increment moves one further), so chains
                    // never overlap.
                    i1 = j1;
                }
            }

            double sumLighter = 0;  //actual value
            for (int i = 0;i < Enumerable.Count<double>(inputFBP); i++)
            {
                bool isFirstFBP;
                bool isLastFBP;
                // With skipFineTuneLight, points at or below 36 are not fitted; their micro cuts
                // change only through rescaling done for other points. Skipping point 0 does not
                // make the next point "first": it still takes the middle or last branch.
                if (skipFineTuneLight == true && inputFBP[i] <= 36)
                    continue;

                if (i == 0)
                    isFirstFBP = true;
                else
                    isFirstFBP = false;

                if (i == Enumerable.Count<double>(inputFBP) - 1)
                    isLastFBP = true;
                else
                    isLastFBP = false;

                // A middle point sharing its micro cut with the previous point is skipped, because
                // the previous point already set that micro cut from this point's yield.
                if (!isFirstFBP && !isLastFBP)
                {
                    if (Idx1[i] == Idx1[i - 1])
                        continue;
                }

                double TKM1;  // actual value
                double FBP;
                double inY;
                double bulkSoFar;

                double LTemp;  // actual value
                double UTemp;  // actual value
                double CYield;  // actual value

                double DX;
                double delta;

                // A recorded chain is processed as a whole, from its last FBP back to its first,
                // and i then jumps past it.
                if (connectedDict.ContainsKey(i))
                {
                    double testBulk;
                    double testMidCut;
                    int k2;
                    k2 = connectedDict[i];

                    double PKM1;  // actual value
                    double NKIDX;  // actual value
                    double PKIDXM1;  // actual value
                    double TKIDXM1;  // actual value
                    double NKIDXM1;  // actual value
                    double ccY;
                    double temp;
                    double curLV, curNV;
                    double temp2;
                    double cutNV;
                    double temp3;

                    // Going from the last FBP down means the shared micro cut at the chain end is
                    // reset first, and every earlier point of the chain works with that new value.
                    while (k2 >= i)
                    {

                        // Placeholder for the previous cut point, replaced whenever k2 is not 0.
                        TKM1 = -274;
                        FBP = inputFBP[k2];
                        if (k2 != 0)
                            TKM1 = inputFBP[k2 - 1];
                        inY = inputYield[k2];
                        bulkSoFar = 0;

                        LTemp = LTemparray[Idx1[k2]];
                        UTemp = UTempArray[Idx1[k2]];
                        NKIDX = newYield[Idx1[k2]];

                        PKM1 = UTempArray[Idx1[k2 - 1]];

                        PKIDXM1 = UTempArray[Idx1[k2 - 1]];
                        TKIDXM1 = LTemparray[Idx1[k2 - 1]];
                        NKIDXM1 = newYield[Idx1[k2 - 1]];

                        // testBulk is the part of the previous point's micro cut lying above the
                        // previous cut point, by linear share of the cut's span. Example: yield 12
                        // over 100–200 with the previous cut point at 150 gives 12 * 50 / 100 = 6.
                        testBulk = NKIDXM1 * (PKIDXM1 - TKM1) / (PKIDXM1 - TKIDXM1);
                        // When the previous cut point is below 36, testBulk is instead what
                        // remains of that micro cut after the input yields of all earlier points.
                        if (TKM1 < 36)
                        {
                            testMidCut = 0;
                            for (int ii = 0; ii < k2; ii++)
                            {
                                testMidCut = testMidCut + inputYield[ii];
                            }
                            testBulk = NKIDXM1 - testMidCut;
                        }
                        // DX is the part of the current micro cut lying below this cut point.
                        // Example: yield 20 over 100–200 with FBP 150 gives 20 * 50 / 100 = 10.
                        DX = NKIDX * (FBP - LTemp) / (UTemp - LTemp);
                        // bulkSoFar is the modelled yield between the previous and current cut
                        // point: testBulk, every whole micro cut in between, and DX.
                        for (int l = Idx1[k2 - 1]; l <= Idx1[k2]; l++)
                        {
                            if (l == Idx1[k2 - 1])
                                bulkSoFar = bulkSoFar + testBulk;
                            else if (l == Idx1[k2])
                                bulkSoFar = bulkSoFar + DX;
                            else
                                bulkSoFar = bulkSoFar + newYield[l];
                        }

                        // ccY is the gap between the requested and the modelled yield; it is
                        // spread over the micro cuts in proportion to their share of delta.
                        ccY = inY - bulkSoFar;
                        temp = 0;
                        temp2 = 0;
                        temp3 = 0;
                        // delta is the base the gap is shared over. DX is left out except at the
                        // chain end, and testBulk is left out only for the first point of the
                        // chain.
                        delta = bulkSoFar;
                        if (k2 < connectedDict[i])
                            delta -= DX;
                        if (k2 == i)
                            delta -= testBulk;
                        for (int l = Idx1[k2 - 1]; l <= Idx1[k2]; l++)
                        {
                            if (l == Idx1[k2])
                            {
                                // At the chain end the shared micro cut is reset so that its slice
                                // between the previous and current cut point equals inY: new yield
                                // = inY * span / (FBP - TKM1). Example: inY 8 in a 100–200 cut
                                // with cut points 120 and 160 gives 8 * 100 / 40 = 20.
                                if (k2 == connectedDict[i])
                                {
                                    // This uses NKIDX before the next line overwrites it, so
                                    // bulkSoFar holds the slice as it was before the reset.
                                    bulkSoFar = NKIDX * (FBP - TKM1) / (UTemp - LTemp);
                                    NKIDX = inY * (UTemp - LTemp) / (FBP - TKM1);
                                    newYield[Idx1[k2]] = NKIDX;
                                    temp2 += NKIDX;
                                }
                                else
                                    temp2 += DX;
                            }
                            else if (l == Idx1[k2 - 1])
                            {
                                if (k2 == i)
                                    temp2 += testBulk;
                                else
                                {
                                    curLV = 0.0;
                                    // The change wanted above the previous cut point is scaled up
                                    // to a change of the whole micro cut. It stays 0 when that
                                    // part has no width or delta is not positive.
                                    if ((PKM1 - TKM1) > 0 && delta > 0)
                                        curLV = (PKIDXM1 - TKIDXM1) / (PKM1 - TKM1) * ccY * testBulk / delta;
                                    // A negative yield ends the method with false, and the
                                    // write-back at the end is skipped.
                                    if ((newYield[l] + curLV) < 0) return false;
                                    newYield[l] = newYield[l] + curLV;
                                    temp += curLV;
                                    curNV = newYield[l] * (PKM1 - TKM1) / (PKIDXM1 - TKIDXM1);
                                    temp2 += curNV;
                                }
                            }
                            else
                            {
                                // With delta not positive the middle micro cuts are not scaled,
                                // which avoids a division by zero.
                                if (delta > 0)
                                {
                                    if ((newYield[l] + ccY * newYield[l] / delta) < 0) return false;
                                    newYield[l] = newYield[l] + ccY * newYield[l] / delta;
                                    temp = ccY * newYield[l] / delta;
                                }
                                temp2 += newYield[l];
                            }
                            temp3 += newYield[l];
                        }

                        sumLighter += bulkSoFar;
                        k2 = k2 - 1;
                    }

                    // If the micro cuts up to the chain end add up to more than 100, they are
                    // scaled down so they sum to exactly 100.
                    cutNV = 0.0;
                    for (int ll = 0; ll <= Idx1[connectedDict[i]]; ll++)
                    {
                        cutNV = cutNV + newYield[ll];
                    }
                    if (cutNV > 100)
                    {
                        for (int ll = 0; ll <= Idx1[connectedDict[i]]; ll++)
                        {
                            newYield[ll] = 100 * newYield[ll] / cutNV;
                        }
                    }

                    cutNV = 0.0;
                    for (int ll=0; ll<= Idx1[connectedDict[i]];ll++)
                    {
                        cutNV = cutNV + newYield[ll];
                    }
                    // What remains to 100, never below 0, is shared over the heavier micro cuts in
                    // proportion to their present yields.
                    DX = System.Math.Max(100 - cutNV, 0.0);

                    temp2 = 0.0;
                    for (int ll = Idx1[connectedDict[i]] + 1; ll< nCounts; ll++)
                    {
                        temp2 = temp2 + newYield[ll];
                    }
                    // When the heavier micro cuts hold no yield the remainder has nowhere to go,
                    // so the method returns false.
                    if (temp2 == 0.0)
                        return false;

                    for (int ll = Idx1[connectedDict[i]] + 1; ll < nCounts; ll++)
                    {
                        // Reached only when the sum is negative, because a zero sum has already
                        // returned; those micro cuts are then left unchanged.
                        if (temp2 <= 0.0)
                        {
                            //do nothing
                        }
                        else
                            newYield[ll] = newYield[ll] * DX / temp2;
                    }
                    // Jump to the chain end; the for-increment then moves to the point after it.
                    i = connectedDict[i];
                }
                else
                {
                    // Placeholder for the previous cut point, replaced whenever i is not 0.
                    TKM1 = -274;
                    FBP = inputFBP[i];
                    if (i != 0)
                        TKM1 = inputFBP[i - 1];
                    inY = inputYield[i];
                    bulkSoFar = 0;

                    LTemp = LTemparray[Idx1[i]];
                    UTemp = UTempArray[Idx1[i]];
                    CYield = newYield[Idx1[i]];

                    // For the first point the base runs from micro cut 0 up to and including the
                    // part of its own micro cut below FBP.
                    if (isFirstFBP)
                    {
                        DX = CYield * (FBP - LTemp) / (UTemp - LTemp);
                        for (int l = 0; l <= Idx1[i]; l++)
                        {
                            if (l == Idx1[i])
                                bulkSoFar = bulkSoFar + DX;
                            else
                                bulkSoFar = bulkSoFar + newYield[l];
                        }

                        // Worked example: micro cuts 10 and 20, the second spanning 100–200, FBP
                        // 150, inY 30. DX = 10, bulkSoFar = 20, ccY = 10. Cut 0 becomes 10 + 10 *
                        // 10 / 20 = 15. Cut 1 gains 100 / 50 * 10 * 10 / 20 = 10 and becomes 30,
                        // whose part below 150 is 15, so the two together give 30.
                        double ccY = inY - bulkSoFar;
                        double t2 = 0.0;
                        double t3 = 0.0;

                        for (int l = 0; l <= Idx1[i]; l++)
                        {
                            // A zero or negative base leaves these micro cuts unadjusted, which
                            // avoids a division by zero.
                            if (bulkSoFar <= 0)
                                continue;

                            if (l == Idx1[i])
                            {
                                double curLV = 0.0;
                                // The span factor turns the change wanted below FBP into a change
                                // of the whole micro cut; with FBP at or below the lower bound no
                                // change is made.
                                if (FBP - LTemp > 0)
                                    curLV = (UTemp - LTemp) / (FBP - LTemp) * ccY * DX / bulkSoFar;
                                if ((newYield[l] + curLV) < 0) return false;
                                newYield[l] = newYield[l] + curLV;
                                double curNV = newYield[l] * (FBP - LTemp) / (UTemp - LTemp);
                                t2 = t2 + curNV;
                            }
                            else
                            {
                                if ((newYield[l] + ccY * newYield[l] / bulkSoFar) < 0) return false;
                                newYield[l] = newYield[l] + ccY * newYield[l] / bulkSoFar;
                                t2 = t2 + newYield[l];
                            }
                            t3 = t3 + newYield[l];
                        }
                        // t1 is what remains to 100 after the micro cuts up to this point; the
                        // heavier cuts are scaled by t1 / t4. Example: lower cuts summing to 45
                        // and heavier ones to 70 scale each heavier cut by 55 / 70.
                        double t1 = 100 - t3;
                        double t4 = 0.0;
                        for (int l = Idx1[i] + 1; l< nCounts; l++)
                        {
                            t4 = t4 + newYield[l];
                        }

                        // Fails when the heavier micro cuts hold no yield.
                        if (t4 == 0.0)
                            return false;

                        for (int l = Idx1[i] + 1; l < nCounts; l++)
                        {
                            if (t4 <= 0.0)
                            {
                                continue;
                            }
                            else
                                newYield[l] = newYield[l] * t1 / t4;
                        }
                    }
                    else if (isLastFBP)
                    {
                        // For the last point the modelled yield runs from the previous cut point
                        // to the end of the micro-cut list, not only to its own micro cut.
                        double TKIDXM1 = LTemparray[Idx1[i - 1]];
                        double PKIDXM1 = UTempArray[Idx1[i - 1]];
                        double NKIDXM1 = newYield[Idx1[i - 1]];

                        double testBulk = NKIDXM1 * (PKIDXM1 - TKM1) / (PKIDXM1 - TKIDXM1);

                        for (int l = Idx1[i - 1]; l < nCounts; l++)
                        {
                            if (l == Idx1[i - 1])
                                bulkSoFar = bulkSoFar + testBulk;
                            else
                                bulkSoFar = bulkSoFar + newYield[l];
                        }

                        double ccY = inY - bulkSoFar;

                        double t2 = 0.0;
                        double t3 = 0.0;
                        double t4 = 0.0;
                        // The part of the shared micro cut above the previous cut point stays
                        // fixed; only the heavier micro cuts take up the gap.
                        delta = bulkSoFar - testBulk;
                        double cutYield;
                        for (int l = Idx1[i - 1]; l < nCounts; l++)
                        {
                            if (l == Idx1[i - 1])
                            {
                                t2 += testBulk;
                            }
                            else
                            {
                                if (delta > 0)
                                {
                                    if ((newYield[l] + ccY * newYield[l] / delta) < 0) return false;
                                    newYield[l] = newYield[l] + ccY * newYield[l] / delta;
                                }
                                t2 += newYield[l];
                            }
                            t3 += newYield[l];
                        }
                        cutYield = 0.0;
                        for (int ll = 0; ll <= Idx1[i - 1]; ll++)
                        {
                            cutYield = cutYield + newYield[ll];
                        }
                        // The heavier micro cuts are then rescaled to 100 minus everything up to
                        // the previous point's micro cut, so they end with that total whatever the
                        // gap step gave them.
                        double t1 = 100 - cutYield;
                        for (int ll = Idx1[i - 1] + 1; ll < nCounts; ll++)
                        {
                            t4 = t4 + newYield[ll];
                        }

                        // Fails when the micro cuts above the previous point's cut hold no yield.
                        if (t4 == 0.0)
                            return false;

                        for (int ll = Idx1[i - 1] + 1; ll < nCounts; ll++)
                        {
                            if (t4 <= 0.0)
                            {
                                //do nothing
                            }
                            else
                                newYield[ll] = newYield[ll] * t1 / t4;
                        }
                    }
                    else
                    {
                        bool bTheOnlyCuttingAtThisCut = false;
                        double inY1, curLVolOld, curNVolOld, curLV1, curNV1;
                        int nj;

                        // When the next point falls in the same micro cut, that cut is set now
                        // from the next point's yield: new yield = inY1 * span / (next FBP - FBP).
                        // Example: span 100–200, points 120 and 160, next yield 8 gives 20. The
                        // next point is then skipped by the check near the top of the loop.
                        if (Idx1[i] == Idx1[i + 1])
                        {
                            // The only cut over here
                            bTheOnlyCuttingAtThisCut = true;
                            nj = i + 1;
                            inY1 = inputYield[nj];
                            // The old slice between the two points is taken before the cut's yield
                            // is replaced.
                            curLVolOld = CYield * (inputFBP[nj] - FBP) / (UTemp - LTemp);
                            curNVolOld = inY1 * (UTemp - LTemp) / (inputFBP[nj] - FBP);
                            CYield = curNVolOld;
                            newYield[Idx1[i]] = CYield;
                            sumLighter += curLVolOld;
                        }

                        double PKIDXM1 = UTempArray[Idx1[i - 1]];
                        double TKIDXM1 = LTemparray[Idx1[i - 1]];
                        double NKIDXM1 = newYield[Idx1[i - 1]];

                        double testBulk = NKIDXM1 * (PKIDXM1 - TKM1) / (PKIDXM1 - TKIDXM1);

                        if (TKM1 < 36) //SOU to the first FBP, nothing to rebalance
                        {
                            double testMidCut = 0;
                            for (int ii = 0; ii < i; ii++)
                            {
                                testMidCut = testMidCut + inputYield[ii];
                            }
                            testBulk = NKIDXM1 - testMidCut;
                        }

                        DX = (CYield * (FBP - LTemp)) / (UTemp - LTemp);

                        for (int l = Idx1[i - 1]; l <= Idx1[i]; l++)
                        {
                            if (l == Idx1[i - 1])
                                bulkSoFar += testBulk;
                            else if (l == Idx1[i])
                                bulkSoFar += DX;
                            else
                                bulkSoFar += newYield[l];
                        }

                        double ccY = inY - bulkSoFar;

                        double t2 = 0.0;
                        double t3 = 0.0;
                        double t4 = 0.0;
                        double t5 = 0.0;

                        // delta leaves out testBulk. It also leaves out DX when this micro cut was
                        // just set from the next point's yield, so that cut is not scaled a second
                        // time.
                        delta = bulkSoFar - testBulk;
                        if (bTheOnlyCuttingAtThisCut)
                            delta -= DX;

                        for (int l = Idx1[i - 1]; l <= Idx1[i]; l++)
                        {
                            if (l == Idx1[i])
                            {
                                // The micro cut absorbs its share of the gap only when it was not
                                // just set from the next point.
                                if (!bTheOnlyCuttingAtThisCut)
                                {
                                    curLV1 = 0.0;
                                    if (FBP - LTemp > 0 && delta > 0)
                                        curLV1 = (UTemp - LTemp) / (FBP - LTemp) * ccY * DX / delta;
                                    if ((newYield[l] + curLV1) < 0) return false;
                                    newYield[l] = newYield[l] + curLV1;
                                    t4 += curLV1;
                                    curNV1 = newYield[l] * (FBP - LTemp) / (UTemp - LTemp);
                                    t2 += curNV1;
                                }
                                else
                                    t2 = t2 + DX;
                            }
                            else if (l == Idx1[i - 1])
                            {
                                t2 = t2 + testBulk;
                            }
                            else
                            {
                                if (delta > 0)
                                {
                                    if ((newYield[l] + ccY * newYield[l] / delta) < 0) return false;
                                    newYield[l] = newYield[l] + ccY * newYield[l] / delta;
                                    t4 = ccY * newYield[l] / delta;
                                }
                                t2 = t2 + newYield[l];
                            }
                            t3 = t3 + newYield[l];
                        }

                        double cutYield = 0.0;
                        for (int ll = 0; ll <= Idx1[i]; ll++)
                        {
                            cutYield = cutYield + newYield[ll];
                        }
                        // Micro cuts up to this point that add up to more than 100 are scaled down
                        // to exactly 100.
                        if (cutYield > 100)
                        {
                            for (int ll = 0; ll <= Idx1[i]; ll++)
                            {
                                newYield[ll] = 100 * newYield[ll] / cutYield;
                            }
                        }

                        cutYield = 0.0;
                        for (int ll = 0; ll <= Idx1[i]; ll++)
                        {
                            cutYield = cutYield + newYield[ll];
                        }
                        // Clamped at 0, so the heavier micro cuts are never scaled to negative
                        // values.
                        double t1 = System.Math.Max(100 - cutYield, 0.0);

                        for (int l = Idx1[i] + 1; l < nCounts; l++)
                        {
                            t5 = t5 + newYield[l];
                        }
                        // Fails when the heavier micro cuts hold no yield to rescale.
                        if (t5 == 0.0)
                            return false;

                        for (int l = Idx1[i] + 1; l < nCounts; l++)
                        {
                            // Reached only with a negative sum; those micro cuts are left
                            // unchanged.
                            if (t5 <= 0.0)
                                continue;
                            else
                                newYield[l] = newYield[l] * t1 / t5;
                        }
                    }
                    sumLighter += bulkSoFar;
                }
            }

            // Update microCuts
            IEnumerable<Infrastructure.IAfamPropertyInstance> pis;
            // Same basis order as when reading: weight first, then volume.
            if (byWt == true)
                pis = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByWt");
            else if (byVol == true)
                pis = assay.MicroCuts.Properties.PropertyInstancesForProperty("CutYieldByVol");
            else
                pis = null;

            // Update property instance values with recalculated yield datas
            if (pis != null && pis.Count() > 0)
            {
                // Yields go to the column of the first property instance found. When there is
                // none, nothing is written and the method still returns true.
                int idx = assay.MicroCuts.Properties.IndexOf(pis.First());
                for (int i = 0; i < nCounts; i++)
                {
                    // newYield holds one value per micro cut, in the same order as the MicroCuts
                    // rows.
                    assay.MicroCuts[i, idx].ValueSI = newYield[i];
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the assay's initial and final boiling points to the 0 % and 100 % TBP distillation
        /// points of a cut spanning the predefined IBP to FBP, on mass basis when byWt is set and
        /// volume basis otherwise. Returns false when either recut gives FEMPTY.
        /// </summary>
        internal bool DistIBPFBP(Infrastructure.IAfamAssay assay, bool byWt)
        {

            Infrastructure.IAfamCutDescription cutDesc = assay.CreateCut();
            cutDesc.LowerTemperature.SetValueSI(AFAMPreDefineValue.IBP, false);
            cutDesc.UpperTemperature.SetValueSI(AFAMPreDefineValue.FBP, false);

            // Make sure assay has IBP and FBF defined
            if (assay.InitialBoilingPoint.ValueSI == FEMPTY)
                assay.InitialBoilingPoint.SetValueSI(AFAMPreDefineValue.IBP, false);
            if (assay.FinalBoilingPoint.ValueSI == FEMPTY)
                assay.FinalBoilingPoint.SetValueSI(AFAMPreDefineValue.FBP, false);

            string distPropName = byWt ? "Distillation Mass @ X Pct" : "Distillation Vol @ X Pct";
            Infrastructure.IAfamPropertyInstance piIBP = assay.CreatePropertyInstance(distPropName);
            piIBP.Parameter.SetValueSI(0.0, false);
            piIBP.Method = "TBP";
            Infrastructure.IAfamPropertyInstance piFBP = assay.CreatePropertyInstance(distPropName);
            piFBP.Parameter.SetValueSI(100.0, false);
            piFBP.Method = "TBP";

            // Both recuts use the same cut description.
            double realIBP = ReCutProperty(assay, piIBP, cutDesc);
            double realFBP = ReCutProperty(assay, piFBP, cutDesc);

            // On failure the assay keeps the end points it had before, or the predefined ones
            // filled in above.
            if (realIBP == FEMPTY || realFBP == FEMPTY)
                return false;

            assay.InitialBoilingPoint.SetValueSI(realIBP, false);
            assay.FinalBoilingPoint.SetValueSI(realFBP, false);

            return true;
        }

        /// <summary>
        /// The PC_ members below forward their arguments unchanged to members of this class and add
        /// no checks or conversions, so units and ranges are those of the callee.
        /// </summary>
        public double PC_AnilinePointIndex1(double AnilinePoint) { return AnilinePointIndex1(AnilinePoint); }
        /// <summary>
        /// This function blends the Aniline Point with the One index. Input temperature are in degK.
        /// </summary>
        /// <param name="AnilinePointIdx1Mix"></param>
        /// <returns></returns>
        public double PC_AnilinePointFromIndex1Mix(double AnilinePointIdx1Mix) { return AnilinePointFromIndex1Mix(AnilinePointIdx1Mix); }

        public double PC_CloudPointIndex1(double CloudPointIndex) { return CloudPointIndex1(CloudPointIndex); }
        public double PC_CloudPointFromIndex1Mix(double CloudPointIdx1Mix) { return CloudPointFromIndex1Mix(CloudPointIdx1Mix); }
        public double PC_CloudPointIndex2(double CloudPointIndex) { return CloudPointIndex2(CloudPointIndex); }
        public double PC_CloudPointFromIndex2Mix(double CloudPointIdx2Mix) { return CloudPointFromIndex2Mix(CloudPointIdx2Mix); }

        /// <summary>
        /// This function converts TBP to ASTM D86 for heavy hydrocarbons according to API Technical Data Book Chapter 3
        /// </summary>
        /// <param name="TBP_66">TBP_66 curve. 100 vol % cut temperatures in deg R.</param>
        /// <param name="D86_6">IBP, 10vol%, ...90vol%, FBP  in deg R.</param>
        /// <returns>True, if successfully, otherwise False</returns>
        public bool PC_API6_TBPtoD86(double[] TBP_66, double[] D86_6) { return API6_TBPtoD86(TBP_66, D86_6); }

        /// <summary>
        /// This function blends fuel octane numbers (RON and MON).  Blended numbers
        /// account for octane-blending-value interactions. 
        /// </summary>
        /// <param name="VolumeFraction">Volume fraction of components.</param>
        /// <param name="nVolumeFraction">  Number of volume fractions.</param>
        /// <param name="RON">Research octane numbers of the components.</param>
        /// <param name="MON">Motor octane numbers of the components.</param>
        /// <param name="Olefins">Volume fraction of olefins in the components.</param>
        /// <param name="Aromatics">Volume fraction of aromatics in the components.</param>
        /// <param name="BlendedRON">Output research octane number of the blend.</param>
        /// <param name="BlendedMON">Output motor octane number of the blend.</param>
        /// <returns>
        /// Return: TRUE if success, FALSE otherwise.
        /// </returns>
        public unsafe bool PC_Healy_RONMON(double[] VolumeFraction, int nVolumeFraction, double[] RON, double[] MON, double[] Olefins, double[] Aromatics, double* BlendedRON, double* BlendedMON)
        {
            return Healy_RONMON(VolumeFraction, nVolumeFraction, RON, MON, Olefins, Aromatics, BlendedRON, BlendedMON);
        }

        /// <summary>
        /// This function blends Diesel Cetane Index (D976) for components determined ASTM D976.
        /// </summary>
        public double PC_Blend_CetaneIndexD976(double api, double d86t50) { return Blend_CetaneIndexD976(api, d86t50); }

        /// <summary>
        /// This function blends Diesel Cetane Index (D4737) for components determined ASTM D976
        /// Specific gravity is the Input to this function. 
        /// </summary>
        /// <param name="sg"> Specific gravity of the Diesel cut</param>
        /// <param name="d86t10"> udefed</param>
        /// <param name="d86t50">  D-86 50 pct Temperature (K)</param>
        /// <param name="d86T90">  D-86 90 pct Temperature (K)</param>
        /// <returns>Cetane Index(D4737)</returns>
        public double PC_Blend_CetaneIndexD4737(double sg, double d86t10, double d86t50, double d86T90)
        {
            return Blend_CetaneIndexD4737(sg, d86t10, d86t50, d86T90);
        }

        /// <summary>
        /// This function converts TBP to D86 for heavy hydrocarbons according to API Technical Data Book Chapter 3.
        /// </summary>
        /// <param name="TBP_66">100 VOL % cut temperature (°R).</param>
        /// <param name="D86_6">IBP, 10 Vol%, 90 Vol%, FBP in °R</param>
        /// <returns></returns>
        public bool PC_API3A11_TBPtoD86(double[] TBP_66, double[] D86_6) { return API3A11_TBPtoD86Option(TBP_66, D86_6); }

        /// <summary>
        /// This function blends Freeze Points for any number of components.
        /// Input temperature are in degK.
        /// </summary>
        /// <param name="VolFrac">  Vol fraction</param>
        /// <param name="FreezePoint">  Freeze Point</param>
        /// <param name="nComp">  Number of components.</param>
        /// <returns>Mixed Freeze Point</returns>
        public unsafe double PC_Blend_FreezePoint(double* VolFrac, double* FreezePoint, int nComp)
        {
            return Blend_FreezePoint(VolFrac, FreezePoint, nComp);
        }

        /// <summary>
        /// This function converts the Freeze Point in degK to index form.
        /// </summary>
        /// <param name="FreezePoint">Freeze Point</param>
        /// <returns>Freeze Point INDEX1</returns>
        public double PC_FreezePointIndex1(double FreezePoint) { return FreezePointIndex1(FreezePoint); }

        /// <summary>
        /// This function blends the Freeze Point with the One index. Input temperature are in degK.
        /// </summary>
        /// <param name="FreezePointIdx1Mix"></param>
        /// <returns></returns>
        public double PC_FreezePointFromIndex1Mix(double FreezePointIdx1Mix) { return FreezePointFromIndex1Mix(FreezePointIdx1Mix); }

        /// <summary>
        /// This function converts TBP to D2887 for gas o'ls and heavier boiling materials according to API Technical Data Book Chapter 3.
        /// </summary>
        /// <param name="TBP_8"> TBP-8 curve; IBP, 10 Vol%.... 90 Vol%, FBP.</param>
        /// <param name="D2887"> D2887 curve.</param>
        /// <returns>True if success, otherwise False.</returns>
        public bool PC_API3A31_TBPtoD2887(double[] TBP_8, double[] D2887) { return API3A31_TBPtoD2887(TBP_8, D2887); }

        /// <summary>
        /// This function blends Viscocity index 1 for all components.
        /// </summary>
        /// <param name="Visc"></param>
        /// <returns></returns>
        public double PC_Blend_ViscosityIndex1(double Visc) { return Blend_ViscosityIndex1(Visc); }

        /// <summary>
        /// This function blends the viscosity with the Index1 number.  
        /// The blend viscosity is outputted in degK.
        /// </summary>
        /// <param name="ViscMix"></param>
        /// <returns></returns>
        public double PC_Blend_ViscosityFromIndex1Mix(double ViscMix) { return Blend_ViscosityFromIndex1Mix(ViscMix); }

        /// <summary>
        /// This function blends Viscocity index 2 for all components.
        /// </summary>
        /// <param name="Visc"></param>
        /// <returns></returns>
        public double PC_Blend_ViscosityIndex2(double Visc) { return Blend_ViscosityIndex2(Visc); }

        /// <summary>
        /// This function blends the viscosity with the Index2 number.
        /// The blend viscosity is outputted in degK.
        /// </summary>
        /// <param name="ViscMix"></param>
        /// <returns></returns>
        public double PC_Blend_ViscosityFromIndex2Mix(double ViscMix) { return Blend_ViscosityFromIndex2Mix(ViscMix); }

        /// <summary>
        /// This function uses cubic spline interpolation in  log-log scale to determine interpolated y values for given x values.
        /// </summary>
        /// <param name="ndata">Number of points in reference curve.</param>
        /// <param name="x">Nth reference point temperature in reference curve scale.</param>
        /// <param name="y">Nth reference point property value in reference curve scale.</param>
        /// <param name="npnts">Number of xval points in input scale.</param>
        /// <param name="xval">Temperature values needed to be potentially adjusted for predefined limit.</param>
        /// <param name="yval">Returned array of property values corresponding to xval.</param>
        /// <returns>True if successful, otherwise False.</returns>
        public unsafe bool PC_Blend_spline(int ndata, double* x, double* y, int npnts, double* xval, double* yval)
        {
            return Blend_spline(ndata, x, y, npnts, xval, yval);
        }

        /// <summary>
        /// This function uses least squares method to fit 3rd degree polynomial to determine interpolated y value at xval.
        /// </summary>
        /// <param name="x">Nth reference point temperature in reference curve scale.</param>
        /// <param name="y">Nth reference point property value in reference curve scale.</param>
        /// <param name="xval">Temperature value needed for interpolation (potentially adjusted for predefined limit).</param>
        /// <param name="yval">Pointer to a returned property value corresponding to xval.</param>
        /// <returns>True if successful, otherwise False.</returns>
        public unsafe bool PC_Blend_lstsqr(double* x, double* y, double xval, double* yval)
        {
            return Blend_lstsqr(x, y, xval, yval);
        }
        /// <summary>
        /// This is a subroutine function that determines TBP curve in the area of 0 to 100 LV% from boiling point curve,
        /// and use lease square fit method to find composition for each component at each cutpoint.
        /// </summary>
        /// <param name="tbp">TBP curve in the area of 0 to 100 LV%</param>
        /// <param name="Yield">Yield of mixture at cutpoint.</param>
        /// <param name="nYPoint">Number of items in Yield vector.</param>
        /// <param name="nbp">Boiling point curve in the area of 0 to 100 LV%</param>
        /// <param name="Comp">Percent composition of each component in mixture at cutpoint. </param>
        /// <param name="nCPoint">Number of items in each composition vector</param>
        /// <returns>True if successful, otherwise False.</returns>
        public unsafe bool PC_Blend_GetCompFromTBP(double* tbp, double* Yield, int nYPoint, double* nbp, double* Comp, int nCPoint)
        {
            return Blend_GetCompFromTBP(tbp, Yield, nYPoint, nbp, Comp, nCPoint);
        }

        /// <summary>
        /// This subroutine function generates TBP curve and TBP cuts based on boiling point curve of the mixture.
        /// It use four deg polynomial lease square curve fit to generate TBP from boiling point curve and 
        /// uses the recovered TBP curve to generate estimated TBP cuts for the mixture and its components
        /// </summary>
        /// <param name="tbp">Recovered TBP curve from curve fit.</param>
        /// <param name="VolCuts">Volume percent yield data for cutpoint temperature. If given, temperature is upper.</param>
        /// <param name="nCuts">Number of cutoff items</param>
        /// <param name="nbp">Component and mixture boiling point curve for whole 0 TO 100 vol %</param>
        /// <param name="VolComp">Volume percent composition of all components in mixture.</param>
        /// <param name="nComps">Number of items in volume composition vectors.</param>
        /// <param name="isBPendPt">true = Given BP curve, false = Given TBP cutpoints</param>
        /// <returns>True if success, otherwise False.</returns>
        public unsafe bool PC_Blend_GetTBPCutsFromNBP(double* tbp, double* VolCuts, int nCuts, double* nbp, double* VolComp, int nComps, bool isBPendPt = true)
        {
            return Blend_GetTBPCutsFromNBP(tbp, VolCuts, nCuts, nbp, VolComp, nComps, isBPendPt);
        }

        /// <summary>
        /// This function sorts the NBP in ascending order.
        /// </summary>
        /// <param name="sNBP"></param>
        /// <param name="Idx"></param>
        /// <param name="nComps"></param>
        /// <returns></returns>
        public unsafe bool PC_Blend_SortNBP(double* sNBP, int* Idx, int nComps)
        {
            return Blend_SortNBP(sNBP, Idx, nComps);
        }
        /// <summary>
        /// Forwards unchanged to Blend_NBPTempBound.
        /// </summary>
        public unsafe bool PC_Blend_NBPTempBound(double TUpper, double TLower, double* NBP, double* moleFrac, int nComps, double* NewMoleFrac, double* molarRatio)
        {
            return Blend_NBPTempBound(TUpper, TLower, NBP, moleFrac, nComps, NewMoleFrac, molarRatio);
        }

        /// <summary>
        /// This function converts D86 to TBP for heavy hydrocarbons according to API Technical Data Book Chapter 3.
        /// </summary>
        /// <param name="TBP_6">100 VOL % cut temperature (°R).</param>
        /// <param name="D86_6">IBP, 10 Vol%, 90 Vol%, FBP in °R</param>
        /// <returns></returns>
        public bool PC_API3A11_D86toTBP(double[] TBP_6, double[] D86_6) { return API3A11_D86toTBPOption(TBP_6, D86_6); }

        /// <summary>
        /// This is a private function to find temperature of specific Volume yield on blended TBP curve.  
        /// The refTBP and refVol curves are for a blend or a component.
        /// </summary>
        /// <param name="refTBP">reference TBP curve to be used.</param>
        /// <param name="refYield">Reference Yield.</param>
        /// <param name="nRefPoint">Nth reference point</param>
        /// <param name="outTBP">TBP temperature value needed for conversion</param>
        /// <param name="outYield">Nth Yield point</param>
        /// <param name="nPoint">(potentially adjusted for predefined limit).</param>
        /// <returns>True if successful, otherwise False.</returns>
        public unsafe bool PC_Blend_GetTBPFromYield(double* refTBP, double* refYield, int nRefPoint, double* outTBP, double* outYield, int nPoint)
        {
            return Blend_GetTBPFromYield(refTBP, refYield, nRefPoint, outTBP, outYield, nPoint);
        }

        /// <summary>
        /// This function converts D2887 to TBP for gas o'ls and heavier boiling materials according to
        /// API Technical Data Book Chapter 3.
        /// </summary>
        /// <param name="tbp"> TBP-8 curve; IBP, 10 Vol%.... 90 Vol%, FBP.</param>
        /// <param name="d2887"> D2887 curve.</param>
        /// <returns>True if success, otherwise False.</returns>
        public bool PC_API3A31_D2887toTBP(double[] tbp, double[] d2887) { return API3A31_D2887toTBP(tbp, d2887); }

        /// <summary>
        /// This function blends pour point index 1.
        /// </summary>
        /// <param name="VolFrac">volume fraction</param>
        /// <param name="PourPoints">pour points</param>
        /// <param name="nComp">  Number of components</param>
        /// <returns>pour point index1 of blend</returns>
        public unsafe double PC_PourPointMix1(double* VolFrac, double* PourPoints, int nComp)
        {
            return PourPointMix1(VolFrac, PourPoints, nComp);
        }

        /// <summary>
        /// This function blends pour point index 2.
        /// </summary>
        /// <param name="VolFrac">volume fraction</param>
        /// <param name="PourPoints">pour points</param>
        /// <param name="nComp">  Number of components</param>
        /// <returns>pour point index2 of blend</returns>
        public unsafe double PC_PourPointMix2(double* VolFrac, double* PourPoints, int nComp)
        {
            return PourPointMix2(VolFrac, PourPoints, nComp);
        }

        /// <summary>
        /// This function blends Flash Points.
        /// </summary>
        /// <param name="VolFrac">Vol fraction</param>
        /// <param name="FlashPoints">  Flash Points</param>
        /// <param name="nComp"> Number of components</param>
        /// <returns></returns>
        public unsafe double PC_FlashPointMix1(double* VolFrac, double* FlashPoints, int nComp)
        {
            return FlashPointMix1(VolFrac, FlashPoints, nComp);
        }

        /// <summary>
        /// This function blends cloud point index1.
        /// </summary>
        /// <param name="VolFrac">  volume fraction</param>
        /// <param name="CloudPoints"> cloud points</param>
        /// <param name="nComp"> Number of components</param>
        /// <returns></returns>
        public unsafe double PC_CloudPointMix1(double* VolFrac, double* CloudPoints, int nComp)
        {
            return CloudPointMix1(VolFrac, CloudPoints, nComp);
        }

        /// <summary>
        /// This function blends the cloud point index2
        /// </summary>
        /// <param name="VolFrac">volume fraction</param>
        /// <param name="CloudPoints">cloud points</param>
        /// <param name="nComp">Number of components</param>
        /// <returns></returns>
        public unsafe double PC_CloudPointMix2(double* VolFrac, double* CloudPoints, int nComp)
        {
            return CloudPointMix2(VolFrac, CloudPoints, nComp);
        }

        /// <summary>
        /// This function blends Vapor Pressures.
        /// </summary>
        /// <param name="VolFrac">Vol fraction</param>
        /// <param name="RVPs"> Vapor Pressures</param>
        /// <param name="nComp">  Number of components</param>
        /// <returns>RVP of Blend</returns>
        public unsafe double PC_RVPMix1(double* VolFrac, double* RVPs, int nComp)
        {
            return RVPMix1(VolFrac, RVPs, nComp);
        }

        /// <summary>
        /// This function converts the RVP in lbs. per sq inches to index form.
        /// </summary>
        /// <param name="rvp">Vapor presssurs.</param>
        /// <returns>rvp performance index value</returns>
        public double PC_RVPIndex1(double rvp) { return RVPIndex1(rvp); }

        /// <summary>
        /// This function blends the RVP with the One index. 
        /// Input temperature are in degK
        /// The resulting RVP of the blend is in lbs. per square inches.
        /// </summary>
        /// <param name="rvp">Vapor pressure performance value.</param>
        /// <returns>RVP of the blend</returns>
        public double PC_RVPFromIndex1Mix(double rvp) { return RVPFromIndex1Mix(rvp); }

        /// <summary>
        /// This function converts the Pour point in degK to index form.
        /// </summary>
        /// <param name="pp">the pour point</param>
        /// <returns>pour pont performance index value</returns>
        public double PC_PourPointIndex1(double pp) { return PourPointIndex1(pp); }

        /// <summary>
        /// This function blends the pour point from index 1 form.
        /// </summary>
        /// <param name="pp">blended pour point</param>
        /// <returns>pour point performance index value</returns>
        public double PC_PourPointFromIndex1Mix(double pp) { return PourPointFromIndex1Mix(pp); }

        /// <summary>
        /// This function converts the flash point in degK to index form.
        /// Substitutions:
        ///     IBP     = 100 VOL % cut temperature(°R).
        ///     10VOL % = 10 VOL % cut temperature in °R
        ///     50VOL % = 50 VOL % cut temperature in °R
        ///     90VOL % = 90 VOL % cut temperature in °R
        ///     FBP     = 100 VOL % cut temperature in °R
        /// </summary>
        /// <param name="fp">Flash point.</param>
        /// <returns>Flash point perfomance index.</returns>
        public double PC_FlashPointIndex1(double fp) { return FlashPointIndex1(fp); }

        /// <summary>
        /// This function blends the flash point from index 1 form.
        /// </summary>
        /// <param name="fp">blended flash point.</param>
        /// <returns> flash point performance index value</returns>
        public double PC_FlashPointFromIndex1Mix(double fp) { return FlashPointFromIndex1Mix(fp); }

        /// <summary>
        /// This function converts D1160 to TBP for gas o's and heavier boiling materials according to a methodology defined by Shell and approved by API Committee on Refinery Equipment.
        /// </summary>
        /// <param name="TBP_4">(100 VOL % cut temperature in°R).</param>
        /// <param name="d1160">IBP, 10 VOL%, 50 VOL%, 90 VOL%, FBP</param>
        /// <returns>True for success, False otherwise</returns>
        public bool PC_Blend_D1160toTBP(double[] TBP_4, double[] d1160) { return Blend_D1160toTBP(TBP_4, d1160); }

        /// <summary>
        /// This function converts TBP to D1160 for gas o's heavier boiling materials according to a methodology defined by Shell and approved by API Committee on Refinery Equipment.
        /// </summary>
        /// <param name="TBP_4">(100 VOL % cut temperature in°R).</param>
        /// <param name="d1160">IBP, 10 VOL%, 50 VOL%, 90 VOL%, FBP</param>
        /// <returns>True for success, False otherwise</returns>
        public bool PC_Blend_TBPtoD1160(double[] TBP_4, double[] d1160) { return Blend_TBPtoD1160(TBP_4, d1160); }

        /// <summary>
        /// This function blends TBP curves.
        /// </summary>
        /// <param name="refVol">Reference Volume.</param>
        /// <param name="refNBP">Reference NBS</param>
        /// <param name="compCount">Number of components to be estimated mixture for.</param>
        /// <param name="outTBP">The result TBP curve wich includes the IBP and FBP</param>
        /// <param name="Cuts">Pointer to vector of TBP cutoff temperatures from input unit.</param>
        /// <param name="NumCutPoints">Number of cutpoints</param>
        /// <param name="isBPendPt">true = end boiling points specified; false = cutpoints specified </param>
        /// <param name="IBP"> Overriding boiling point input curve IBP. 
        /// Use -32767 (or any value lower than -32766) if not intent to override input curves IBP.</param>
        /// <param name="FBP">Overriding boiling point input curve FBP.
        /// Use -32767 (or any value lower than -32766) if not intent to override input curves FBP.</param>
        /// <returns>  True for success, False otherwise. Use error code function to view error code descriptions</returns>
        public unsafe bool PC_Blend_TBP(double* refVol, double* refNBP, int compCount, double* outTBP, double* Cuts, int NumCutPoints, bool isBPendPt = true, double IBP = FEMPTY, double FBP = FEMPTY)
        {
            // IBP and FBP default to FEMPTY when omitted.
            return Blend_TBP(refVol, refNBP, compCount, outTBP, Cuts, NumCutPoints, isBPendPt, IBP, FBP);
        }

        /// <summary>
        /// This function blends the D2887 of the Fuel Oils type
        /// </summary>
        /// <param name="refdVol">Mixed molar component flow rate</param>
        /// <param name="refNBP">Component NBP</param>
        /// <param name="compCount">Number of Components</param>
        /// <param name="outD2887">Blended D2887</param>
        /// <param name="Cuts">Vector of TBP cutoff temperatures from input unit</param>
        /// <param name="NumCutPoints">Number of cutpoints</param>
        /// <param name="isBPendPt">true = end boiling points specified; false = cutpoints specified</param>
        /// <returns> True for success, False otherwise. Use error code function to view error code descriptions</returns>
        public unsafe bool PC_Blend_D2887(double* refdVol, double* refNBP, int compCount, double* outD2887, double* Cuts, int NumCutPoints, bool isBPendPt = true)
        {
            return Blend_D2887(refdVol, refNBP, compCount, outD2887, Cuts, NumCutPoints, isBPendPt);
        }

        /// <summary>
        /// This function blends the D86 of the Naphtha type.
        /// </summary>
        /// <param name="refVol">Mixed molar component flow rate</param>
        /// <param name="refNBP">Component NBP</param>
        /// <param name="compCount">Number of Components</param>
        /// <param name="outD86">Blended D86</param>
        /// <param name="Cuts">Vector of TBP cutoff temperatures from input unit</param>
        /// <param name="NumCutPoints">Number of cutpoints</param>
        /// <param name="isBPendPt"> true = end boiling points specified; false = cutpoints specified</param>
        /// <returns>True for success, False otherwise. Use error code function to view error code descriptions</returns>
        public unsafe bool PC_Blend_D86(double* refVol, double* refNBP, int compCount, double* outD86, double* Cuts, int NumCutPoints, bool isBPendPt = true)
        {
            // Forwards to the Option variant, not to a member named Blend_D86.
            return Blend_D86Option(refVol, refNBP, compCount, outD86, Cuts, NumCutPoints, isBPendPt);
        }

        /// <summary>
        /// This function blends the D1160 of the Heavy Oil type
        /// </summary>
        /// <param name="refVol">Mixed molar component flow rate</param>
        /// <param name="refNBP">Component NBP</param>
        /// <param name="compCount">Number of Components</param>
        /// <param name="outD1160">Blended D1160</param>
        /// <param name="Cuts">Vector of TBP cutoff temperatures from input unit</param>
        /// <param name="NumCutPoints">Number of cutpoints</param>
        /// <param name="isBPendPt">true = end boiling points specified; false = cutpoints specified</param>
        /// <returns> True for success, False otherwise. Use error code function to view error code descriptions</returns>
        public unsafe bool PC_Blend_D1160(double* refVol, double* refNBP, int compCount, double* outD1160, double* Cuts, int NumCutPoints, bool isBPendPt = true)
        {
            return Blend_D1160(refVol, refNBP, compCount, outD1160, Cuts, NumCutPoints, isBPendPt);
        }

        /// <summary>
        /// This function blends true boiling point curve for any number of components for all data.
        /// </summary>
        /// <param name="refVol">Mixed molar component flow rate</param>
        /// <param name="refNBP">Component NBP</param>
        /// <param name="compCount">Number of Components</param>
        /// <param name="outCBP">Blended CBP</param>
        /// <param name="IBP"> Overriding boiling point input curve IBP.
        ///  Use -32767 (or any value lower than -32766) if not intention to override input curves IBP.</param>
        /// <param name="FBP"> Overriding boiling point input curve FBP.
        ///   Use -32767 (or any value lower than -32766) if not intention to override input curves FBP.</param>
        /// <returns>True for success, False otherwise. Use error code function to view error code descriptions</returns>
        public unsafe bool PC_Blend_CBP(double* refVol, double* refNBP, int compCount, double* outCBP, double IBP, double FBP)
        {
            return Blend_CBP(refVol, refNBP, compCount, outCBP, IBP, FBP);
        }

        /// <summary>
        /// This function converts D86 to TBP for naphtha types, including pentane, hexane, and naphthas covering the range of approximately C5-C11 API
        /// </summary>
        /// <param name="refD86Size">D86 reference size.</param>
        /// <param name="refD86Yield">Yield properties of D86 .</param>
        /// <param name="refD86">D86 properties.</param>
        /// <param name="outTBP">Output TBP tabular format that includes temperatures at 0% and 100% yield data.</param>
        /// <param name="outYield">Output yield in volume percent yield data. </param>
        /// <returns> 0 = Success; any other numbers indicate fault input state.</returns>
        public unsafe int PC_BlendD86toTBP(int refD86Size, double* refD86Yield, double* refD86, double* outTBP, double* outYield)
        {
            // Forwards to the Option variant, not to a member named BlendD86toTBP.
            return BlendD86toTBPOption(refD86Size, refD86Yield, refD86, outTBP, outYield);
        }

        /// <summary>
        /// This function converts D2887 to TBP for kerosene through gas oil, including kerosene, diesel and gas oils covering the range of approximately C10-C28 API
        /// </summary>
        /// <param name="refD2887Size">D2887 reference size.</param>
        /// <param name="refD2887Yield">Yield properties of D2887 .</param>
        /// <param name="refD2887">D2887 properties.</param>
        /// <param name="outTBP">Output TBP tabular format that includes temperatures at 0% and 100% yield data.</param>
        /// <param name="outYield">Output yield in volume percent yield data.</param>
        /// <returns> 0 = Success; any other numbers indicate fault input state.</returns>
        public unsafe int PC_BlendD2887toTBP(int refD2887Size, double* refD2887Yield, double* refD2887, double* outTBP, double* outYield)
        {
            return BlendD2887toTBP(refD2887Size, refD2887Yield, refD2887, outTBP, outYield);
        }

        /// <summary>
        /// This function blends modified D2887 NBPs and yield data.
        /// </summary>
        /// <param name="refVol"> Mixed molar component flow.</param>
        /// <param name="refNBP">Components NBP.</param>
        /// <param name="compCount">Number of Components.</param>
        /// <param name="outD2887">Blended D2887.</param>
        /// <param name="Cuts">Pointer to vector of TBP cutoff temperatures from input unit.</param>
        /// <param name="NumCutPoints">Number of cutpoints.</param>
        /// <param name="myCompMolWt">Optional molecular weights of the components. </param>
        /// <param name="myCompDensity">Optional Density of the components.</param>
        /// <param name="inBasis">0 = weight, 1 = volume</param>
        /// <param name="outBasis">0 = weight, 1 = volume</param>
        /// <param name="isBPendPt">true = end boiling points specified; false = cutpoints specified.</param>
        /// <returns>True for success, False otherwise. Use error code function to view error code descriptions</returns>
        public unsafe bool PC_Blend_ModifiedD2887(double* refVol, double* refNBP, int compCount, double* outD2887, double* Cuts, int NumCutPoints, double* myCompMolWt, double* myCompDensity, int inBasis, int outBasis, bool isBPendPt = true)
        {
            return Blend_ModifiedD2887(refVol, refNBP, compCount, outD2887, Cuts, NumCutPoints, myCompMolWt, myCompDensity, inBasis, outBasis, isBPendPt);
        }

        /// <summary>
        /// This function converts D1160 to TBP for gas o's and heavier boiling materials according to a methodology
        /// </summary>
        /// <param name="refD1160Size">D1160 reference size.</param>
        /// <param name="refD1160Yield">Yield properties of D1160 .</param>
        /// <param name="refD1160">D1160 properties.</param>
        /// <param name="outTBP">Output TBP tabular format that includes temperatures at 0% and 100% yield data.</param>
        /// <param name="outYield">Output yield in volume percent yield data.</param>
        /// <returns> 0 = Success; any other numbers indicate fault input state.</returns>
        public unsafe int PC_BlendD1160toTBP(int refD1160Size, double* refD1160Yield, double* refD1160, double* outTBP, double* outYield)
        {
            return BlendD1160toTBP(refD1160Size, refD1160Yield, refD1160, outTBP, outYield);
        }

        /// <summary>
        /// This fundtion returns the size of valid D86 yield array to the calling function in order to determine the correct memory requirements for the size of yield and D86 numeric vectors.
        /// </summary>
        /// <returns>refD86Size   The size of D86 points.</returns>
        public int PC_D86BaseSize() { return D86BaseSizeOption(); }

        /// <summary>
        ///  This function returns the size of valid D2887 yield array to the calling function in order to determine the correct memory requirements for the size of yield and D2887 numeric vectors.
        /// </summary>
        /// <returns>refD2887Size  = The size of D2887 vector</returns>
        public int PC_D2887BaseSize() { return D2887BaseSize(); }

        /// <summary>
        ///  This function returns the size of valid D1160 yield array to the calling function in order to determine the correct memory requirements for the size of yield and D1160 numeric vectors.
        /// </summary>
        /// <param name="refD1160size">  D1160Size parameter.</param>
        /// <param name="refD1160Yield">Yield vector.</param>
        /// <returns>refD1160Size = The size of D1160</returns>
        public unsafe int PC_D1160BaseSize(int refD1160size, double* refD1160Yield)
        {
            return D1160BaseSize(refD1160size, refD1160Yield);
        }

        /// <summary>
        /// This function returns the valid Yields of a valid D86 vector.
        /// </summary>
        /// <param name="outYields"> a vector to store returned valid Yields for D86</param>
        public unsafe void PC_D86ValidYields(double* outYields)
        {
            // Forwards to the Option variant, not to a member named D86ValidYields.
            D86ValidYieldsOption(outYields);
        }

        /// <summary>
        /// This function returns the valid Yields of a valid D2887 vector.
        /// </summary>
        /// <param name="outYields">  a vector to store returned valid Yields for D2887</param>
        public unsafe void PC_D2887ValidYields(double* outYields)
        {
            D2887ValidYields(outYields);
        }

        /// <summary>
        /// This function returns the valid Yields of a valid D1160 vector.
        /// </summary>
        /// <param name="outYields"> a vector to store returned valid Yields for D1160.</param>
        public unsafe void PC_D1160ValidYields(double* outYields)
        {
            D1160ValidYields(outYields);
        }

        /// <summary>
        /// This function returns the valid Yields of a valid TBP vector.
        /// </summary>
        /// <param name="outYields">The valid outYields from standard input size.</param>
        public unsafe void PC_TBPValidYields(double* outYields)
        {
            TBPValidYields(outYields);
        }

        /// <summary>
        ///  This subroutine function determines D86 compositions from component normal boiling point (NBP) based on  
        ///  D86 boiling point curve and used yield data of that curve.It uses yield data & percent composition data to estimate NBP for each component.
        /// </summary>
        /// <param name="refD86Size">  Size of D86 array.</param>
        /// <param name="refD86Yield">Reference D86 yield data.</param>
        /// <param name="refD86">Reference D86 curve of the mixture .</param>
        /// <param name="nbp"> normal boiling point</param>
        /// <param name="retComp"> Pointer to a volume percent composition or molar fraction(estimated or user-input)
        /// of the component for each cut.</param>
        /// <param name="CompSize"> Size of composition array.</param>
        public unsafe void PC_Blend_GetD86Comp(int refD86Size, double* refD86Yield, double* refD86, double* nbp, double* retComp, int CompSize)
        {
            // Forwards to the Option variant, not to a member named Blend_GetD86Comp.
            Blend_GetD86CompOption(refD86Size, refD86Yield, refD86, nbp, retComp, CompSize);
        }

        /// <summary>
        /// This subroutine function determines D2887 compositions from component normal boiling point (NBP) based on  
        /// D2887 boiling point curve and used yield data of that curve.It uses yield data & percent composition data to estimate NBP for each component
        /// </summary>
        /// <param name="refD2887Size">Size of D2887 array.</param>
        /// <param name="refD2887Yield">Reference D2887 yield data.</param>
        /// <param name="refD2887">Reference D2887 curve of the mixture .</param>
        /// <param name="nbp">normal boiling point.</param>
        /// <param name="retComp">Pointer to a volume percent composition or molar fraction(estimated or user-input)
        /// of the component for each cut.</param>
        /// <param name="CompSize"> Size of composition array.</param>
        public unsafe void PC_Blend_GetD2887Comp(int refD2887Size, double* refD2887Yield, double* refD2887, double* nbp, double* retComp, int CompSize)
        {
            Blend_GetD2887Comp(refD2887Size, refD2887Yield, refD2887, nbp, retComp, CompSize);
        }

        /// <summary>
        ///  This subroutine function determines D1160 compositions from component normal boiling point (NBP) based on  
        /// D1160 boiling point curve and used yield data of that curve.It uses yield data & percent composition data to estimate NBP for each component
        /// </summary>
        /// <param name="refD1160Size">Size of D1160 array.</param>
        /// <param name="refD1160Yield">Reference D1160 yield data.</param>
        /// <param name="refD1160">Reference D1160 curve of the mixture .</param>
        /// <param name="nbp"> normal boiling point</param>
        /// <param name="retComp">Pointer to a volume percent composition or molar fraction(estimated or user-input)
        /// of the component for each cut</param>
        /// <param name="CompSize"> Size of composition array.</param>
        public unsafe void PC_Blend_GetD1160Comp(int refD1160Size, double* refD1160Yield, double* refD1160, double* nbp, double* retComp, int CompSize)
        {
            Blend_GetD1160Comp(refD1160Size, refD1160Yield, refD1160, nbp, retComp, CompSize);
        }


        /// <summary>
        /// Forwards unchanged to Blend_SmokePointMix1.
        /// </summary>
        public unsafe double PC_Blend_SmokePointMix1(double* VolFrac, double* SmokePoints, int nComp)
        {
            return Blend_SmokePointMix1(VolFrac, SmokePoints, nComp);
        }

        ////kerosene in method
        public double PC_Blend_CetaneIndexD976_2(double Den, double d86t50)
        {
            return Blend_CetaneIndexD976_2(Den, d86t50);
        }


        ////diesel in method1
        public double PC_Blend_CetaneIndexD976_3(double api, double d86t50)
        {
            return Blend_CetaneIndexD976_3(api, d86t50);
        }

        /// <summary>
        /// This function blends the D2887 of the Fuel Oils type
        /// </summary>
        /// <param name="refVol">Mixed molar component flow rate</param>
        /// <param name="refNBP">Component NBP</param>
        /// <param name="compCount">Number of Components</param>
        /// <param name="outD2887">Blended D2887</param>
        /// <param name="Cuts">Vector of TBP cutoff temperatures from input unit</param>
        /// <param name="NumCutPoints">Number of cutpoints</param>
        /// <param name="myCompMolWt">Blended MW</param>
        /// <param name="myCompDensity">Blended Density</param>
        /// <param name="inBasis"> Input basis. 0 = weight, 1 = volume</param>
        /// <param name="outBasis">Output basis. 0 = weight, 1 = volume</param>
        /// <param name="isBPendPt">true = end boiling points specified; false = cutpoints specified</param>
        /// <returns></returns>
        public unsafe bool PC_Blend_D2887fromTBP(double* refVol, double* refNBP, int compCount, double* outD2887, double* Cuts, int NumCutPoints, double* myCompMolWt, double* myCompDensity, int inBasis, int outBasis, bool isBPendPt = true)
        {
            return Blend_D2887fromTBP(refVol, refNBP, compCount, outD2887, Cuts, NumCutPoints, myCompMolWt, myCompDensity, inBasis, outBasis, isBPendPt);
        }

        /// <summary>
        /// Takes the same arguments as PC_Blend_spline but forwards to Simple_spline.
        /// </summary>
        public unsafe bool PC_Simple_spline(int ndata, double* x, double* y, int npnts, double* xval, double* yval)
        {
            return Simple_spline(ndata, x, y, npnts, xval, yval);
        }

        /// <summary>
        /// This function makes sure curves such as D86 and others do not extend past their allowable bounds.
        /// </summary>
        /// <param name="yTemp">Modified differential data.</param>
        /// <param name="inpLower"></param>
        /// <param name="inpUpper"></param>
        /// <param name="totalNum">Number of temperature points.</param>
        /// <param name="min"> min</param>
        /// <param name="max"> max</param>
        public unsafe void PC_Blend_CorrectUserCurveOverExtrapolation(double* yTemp, int inpLower, int inpUpper, int totalNum, double min, double max)
        {
            Blend_CorrectUserCurveOverExtrapolation(yTemp, inpLower, inpUpper, totalNum, min, max);
        }

        /// <summary>
        /// Function to linearly interpolate input points (x,y) to desired points (xval,yval).
        /// </summary>
        /// <param name="ndata">Number of (x,y) value pairs.</param>
        /// <param name="x">  x value points</param>
        /// <param name="y">  y value points</param>
        /// <param name="npnts">Number of xval values we want to find yval for.</param>
        /// <param name="xval"> xval value points</param>
        /// <param name="yval"> yval value points</param>
        /// <returns></returns>
        public unsafe bool PC_Blend_Linear(int ndata, double* x, double* y, int npnts, double* xval, double* yval)
        {
            return Blend_Linear(ndata, x, y, npnts, xval, yval);
        }

        /// <summary>
        /// function to determine viscosities based on Twu method
        /// </summary>
        /// <param name="spgr">specific gravity</param>
        /// <param name="centroidTemp">centroid temperature</param>
        /// <param name="kinVisc100F">estimated kinematic viscosity at 100F in centistokes</param>
        /// <param name="kinVisc210F">estimated kinematic viscosity at 210F in centistokes</param>
        /// <returns></returns>
        public bool PC_Blend_TwuVisc(double spgr, double centroidTemp, ref double kinVisc100F, ref double kinVisc210F)
        {
            return Blend_TwuVisc(spgr, centroidTemp, ref kinVisc100F, ref kinVisc210F);
        }

        /// <summary>
        /// function to determine the viscosities based on API method
        /// </summary>
        /// <param name="Kw">  characterization factor.</param>
        /// <param name="APIgr">API gravity.</param>
        /// <param name="kinVisc100F">estimated kinematic viscosity at 100F in centistokes</param>
        /// <param name="kinVisc210F">estimated kinematic viscosity at 210F in centistokes</param>
        /// <returns></returns>
        public bool PC_Blend_APIVisc(double Kw, double APIgr, ref double kinVisc100F, ref double kinVisc210F)
        {
            return Blend_APIVisc(Kw, APIgr, ref kinVisc100F, ref kinVisc210F);
        }

        /// <summary>
        /// function to estimate carbon-to-hydrogen ratio
        /// </summary>
        /// <param name="Tb">normal boiling point (K)</param>
        /// <param name="spGr">specific gravity</param>
        /// <param name="CtoHratio">carbon-to-hydrogen ratio</param>
        /// <returns></returns>
        public bool PC_Blend_estimateCtoHRatio(double Tb, double spGr, ref double CtoHratio)
        {
            return Blend_estimateCtoHRatio(Tb, spGr, ref CtoHratio);
        }

        public double PC_Blend_gammln(double xx) { return Blend_gammln(xx); }

        public double PC_Blend_gammafun(double x, double alpha, double beta) { return Blend_gammafun(x, alpha, beta); }

        /// <summary>
        /// Output vector (x2,y2) will be returned
        /// </summary>
        /// <param name="x"> vector</param>
        /// <param name="y">  vector</param>
        /// <param name="yspec">    Specification we are solving for</param>
        /// <param name="xl">  lower bound for root</param>
        /// <param name="xu">  upper  bound for root</param>
        /// <param name="x2">  root</param>
        /// <param name="y2">  root</param>
        /// <param name="deltx">  Smallest allowable change in x to KEEP search going</param>
        public unsafe void PC_Blend_whitson_convg(double* x, double y, double yspec, double* xl, double* xu, double* x2, double* y2, double deltx)
        {
            Blend_whitson_convg(x, y, yspec, xl, xu, x2, y2, deltx);
        }

        /// <summary>
        /// uop or whitson correlation
        /// </summary>
        /// <param name="mw">Molecular weight in kg/kmol (g/mol)</param>
        /// <param name="sg">Specific gravity dimensionless.</param>
        /// <returns></returns>
        public double PC_Blend_uopk(double mw, double sg) { return Blend_uopk(mw, sg); }

        /// <summary>
        /// uop or whitson correlation
        /// </summary>
        /// <param name="bulksg">bulk specific gravity</param>
        /// <param name="uopk">  UOP characterization factor</param>
        /// <returns></returns>
        public double PC_Blend_mw(double bulksg, double uopk) { return Blend_mw(bulksg, uopk); }
    }
}
