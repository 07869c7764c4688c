/*
 * Computes viscosity, PNA split and class-composition figures for a boiling-range cut of a
 * molecular mixture held as per-component mole, mass and volume fractions. Most public methods
 * first call SetExtendedSloppyMCTemperatureRange to get a SloppyInfo, whose c1..c2 index range and
 * sFactor weights pick how much of each component falls in the cut. They then sum fraction times
 * sFactor over that range and normalise the result. Per-component coefficients, types, ring
 * counts, carbon numbers and class strings come from MolModelSignal arrays indexed like the
 * fraction arrays. Kinematic viscosity pairs a private dynamic-viscosity mixer with ComputeDen,
 * and the individual-component methods cache per-temperature arrays in MolModelSignal dictionaries
 * keyed by the Celsius temperature.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class MolModelAssay
    {
        /// <summary>
        /// Mixes per-component log-viscosities into one dynamic viscosity for cut s at tc degrees
        /// Celsius. Each component's value is A + B/T + C·lnT (T in kelvin) plus a PACC term,
        /// weighted by sFactor·massFrac. The weighted mean is raised by class-interaction terms
        /// built from simParam[0..3] and group weight fractions, clamped to ±200 and returned as
        /// 1000·exp. With a non-null writer, intermediate values are appended colon-separated to
        /// the current line.
        /// </summary>
        private double ComputeDynVisc(SloppyInfo s, double tc, TextWriter viscosityTxtFile)
        {
            // Debug output is produced only when a writer is supplied; the public ComputeDynVisc
            // overload passes null.
            bool WriteFlag = true;
            string strWrite = "";

            if (viscosityTxtFile == null)
                WriteFlag = false;

            // ovm = 1/T and lnt = ln T are computed once and shared by every component's
            // correlation; for example tc = 25 gives T = 298.15, ovm ≈ 0.003354 and lnt ≈ 5.6976.
            double tk = tc + 273.15, ovm, lnt;
            double visc = 0.0, sw, dtemp, probability;
            ovm=1.0/tk;
            lnt= Math.Log(tk);
            int[] MT=null;
            double[] A = null;
            double[] B = null;
            double[] C = null;

            // These arrays are indexed by component number, so they must be at least as long as
            // s.c2 + 1; MT gives the class index used to bin weights into classWt.
            MT = MolModelSignal.MolType();
            A = MolModelSignal.ViscA();
            B = MolModelSignal.ViscB();
            C = MolModelSignal.ViscC();

            double[] PACC;
            bool[] lAS;
            // PACC scales an extra temperature-dependent term added to a component's
            // log-viscosity, and lAS decides whether the component's weight goes to the AS or the
            // non-AS sums.
            PACC = MolModelSignal.PACCCount();
            lAS = MolModelSignal.IsAS();

                    // new dynamic viscosity calculation 
            double[] simParam = this.molProf.Param();
            // simParam must hold at least four entries; param0 and param1 weight the two binary
            // class terms, and param1..param3 also build xlip.
            double param0 = simParam[0];
            double param1 = simParam[1];
            double param2 = simParam[2];
            double param3 = simParam[3];

            double totalWeight = 0.0;
            double totalVloAVtc = 0.0;
            double totalWeightAS = 0.0;
            double totalVloAVtcAS = 0.0;
            double totalVloAVtcnonAS = 0.0;
            // Sized nType, so every MT value met in the cut must be below nType or the indexing
            // throws.
            double[] classWt = new double[nType];
            int iMT;
            double SFmw;
            // The range is inclusive of s.c2, and every sum below covers the same components.
            for (int i = s.c1; i <= s.c2; i++)
            {
                iMT = MT[i];
                // The component's weight inside the cut; all totals and class fractions below are
                // built from it, so a zero sFactor drops the component entirely.
                SFmw = s.sFactor[i] * massFrac[i];
                totalWeight += SFmw;
                // Log-viscosity correlation; for example A = -10, B = 3000, C = 0 at 25 °C gives
                // -10 + 3000·0.003354 ≈ 0.062.
                visc = A[i] + B[i] * ovm + C[i] * lnt;
                double dPACC = 0.0;
                // The tk != 100 test keeps the divisor tk - 100.0 from being zero, and components
                // with no PACC count get no correction.
                if ((PACC[i] > 0.0) && (tk != 100))
                    dPACC = PACC[i] * (-11.6705 + 664.802 / (tk - 100.0) + 2.2334 * lnt);
                visc += dPACC;
                // Weighted sum of log-viscosity; dividing by totalWeight later gives the
                // mass-weighted mean used as the base of probability.
                totalVloAVtc += SFmw * visc;
                classWt[iMT] += SFmw;
                // The AS and non-AS sums are kept apart so their two weighted means can be
                // compared for the xliasa term.
                if (lAS[i] == true)
                {
                    totalWeightAS += SFmw;
                    totalVloAVtcAS += SFmw * visc;
                }
                else
                {
                    totalVloAVtcnonAS += SFmw * visc;
                }
            }

            // These fields follow the prefix written by ComputeKinVisc; visc here holds the value
            // of the last component in the loop.
            if (WriteFlag)
            {
                strWrite = strWrite + visc.ToString() + ": ";
                strWrite = strWrite + totalWeight.ToString() + ": ";
                strWrite = strWrite + totalVloAVtc.ToString() + ": ";
                strWrite = strWrite + totalWeightAS.ToString() + ": ";
                strWrite = strWrite + totalVloAVtcAS.ToString() + ": ";
            }

            // totalWeight must be non-zero; an empty cut makes sw infinite and the fractions and
            // result non-finite.
            sw = 1.0 / totalWeight;
            // weight fractions of saturates and polar aromatics
            double WtSAT = (classWt[0] + classWt[3] + classWt[4] + classWt[10]) * sw;
            double WtSATPOL = (classWt[0] + classWt[1] + classWt[3] + classWt[4] + classWt[10]) * sw;
            // weight fractions of aromatics and asphaltics
            double WtAROM = 1.0 - WtSAT;
            double WtASPHA = 1.0 - WtSATPOL;
            // Weight fraction of the components flagged in lAS.
            double WtPOL = totalWeightAS * sw;
            double xlip = 0.0, xliasa = 0.0;

            // The mean log-viscosity plus two binary terms of the form x(1 - x)·param, each
            // largest at an even split: x = 0.5 gives 0.25·param.
            probability = totalVloAVtc * sw + WtSAT * WtAROM * param0 + WtSATPOL * WtASPHA * param1;

            // The extra term is applied only when both AS and non-AS weight are present, since
            // both group means divide by those weights.
            if ((totalWeightAS > 0.0) && (totalWeight - totalWeightAS > 0.0))
            {
                // The temperature term is zero at 298.15 K and grows as T falls below it; param3
                // scales with the AS weight fraction.
                xlip = param1 + param2 * (ovm - 1.0 / 298.15) + param3 * WtPOL;
                // Half the absolute gap between the AS and non-AS mean log-viscosities; means of
                // 3.0 and 1.0 give 1.0.
                xliasa = 0.5 * Math.Abs(totalVloAVtcAS / totalWeightAS - totalVloAVtcnonAS / (totalWeight - totalWeightAS));
                probability += xlip * WtPOL * (1.0 - WtPOL) * xliasa;
            }

            // The clamp keeps Math.Exp finite, since exp(200) ≈ 7.2e86 while large arguments would
            // overflow to infinity.
            probability = Math.Max(-200.0, Math.Min(probability, 200.0));

            // The result is 1000·exp(probability), so probability 0 yields 1000.
            dtemp = 1000.0 * Math.Exp(probability);


            // Second batch of debug fields, still on the same line, recorded after the clamp.
            if (WriteFlag)
            {
                strWrite = strWrite + WtSAT.ToString() + ": ";
                strWrite = strWrite + (totalVloAVtc * sw).ToString() + ": ";
                strWrite = strWrite + (WtSAT * WtAROM * param0).ToString() + ": ";
                strWrite = strWrite + xlip.ToString() + ": ";
                strWrite = strWrite + xliasa.ToString() + ": ";
                strWrite = strWrite + param0.ToString() + ": ";
                strWrite = strWrite + probability.ToString() + ": ";
                strWrite = strWrite + (1000.0 * Math.Exp(probability)).ToString() + ": ";

                // Write, not WriteLine: the calling method appends density and kinematic viscosity
                // and then ends the line.
                viscosityTxtFile.Write(strWrite);
            }

            return (dtemp);
        }

        /// <summary>
        /// Uses the same per-component log-viscosity as ComputeDynVisc but sorts components by MT
        /// into two groups, par and arom, and takes each group's mass-weighted mean. A binary term
        /// then mixes the two means using param0, param1 and the weight fraction of the group with
        /// the higher mean. The result is clamped and returned as 1000·exp, with the same optional
        /// debug output appended to the caller's line.
        /// </summary>
        private double ComputeAspenDynVisc(SloppyInfo s, double tc, TextWriter viscosityTxtFile)
        {
            bool WriteFlag = true;
            string strWrite = "";

            if (viscosityTxtFile == null)
                WriteFlag = false;

            double tk = tc + 273.15, ovm, lnt;
            double visc, dtemp, probability;
            ovm = 1.0 / tk;
            lnt = Math.Log(tk);
            int[] MT = null;
            double[] A = null;
            double[] B = null;
            double[] C = null;

            MT = MolModelSignal.MolType();
            A = MolModelSignal.ViscA();
            B = MolModelSignal.ViscB();
            C = MolModelSignal.ViscC();

            double[] PACC;
            PACC = MolModelSignal.PACCCount();

            // new dynamic viscosity calculation 
            double PACCviscosity = 0.0;
            // Only simParam[0] and simParam[1] are read here, so the array needs at least two
            // entries.
            double[] simParam = this.molProf.Param();
            double param0 = simParam[0];
            double param1 = simParam[1];
            double[] aromKvis = new double[nType];
            double totVol = 0.0, aromVolume = 0.0, aromVisVol = 0.0, parVolume = 0.0;
            double parVisVol = 0.0;
            for (int i = s.c1; i <= s.c2; i++)
            {
                // Despite the volume names, these sums use sFactor·massFrac; totVol also takes
                // components whose MT falls outside both switch groups.
                double posMassFrac = s.sFactor[i] * massFrac[i];
                totVol += posMassFrac;
                visc = A[i] + B[i] * ovm + C[i] * lnt;
                // Same PACC correction and division guard as in ComputeDynVisc.
                if ((PACC[i] > 0.0) && (tk != 100))
                {
                    PACCviscosity = PACC[i] * (-11.6705 + 664.802 / (tk - 100.0) + 2.2334 * lnt);
                    visc = visc + PACCviscosity;
                }
                int type = MT[i];
                // MT 0, 1 and 19 go to the par group; 2 through 18, 20 and 21 go to the arom
                // group; any other type adds only to totVol.
                switch (type)
                {
                    case 0:
                    case 1:
                    case 19:
                        parVolume += posMassFrac;
                        parVisVol += posMassFrac * visc;
                        break;

                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 15:
                    case 16:
                    case 17:
                    case 18:
                    case 20:
                    case 21:
                        aromVolume += posMassFrac;
                        aromVisVol += posMassFrac * visc;
                        break;
                }


            }

            // Debug fields: kelvin temperature, each group's weight and weighted sum, and half the
            // gap between the two group means.
            if (WriteFlag)
            {
                strWrite = strWrite + tk.ToString() + ": ";
                strWrite = strWrite + parVolume.ToString() + ": ";
                strWrite = strWrite + parVisVol.ToString() + ": ";
                strWrite = strWrite + aromVolume.ToString() + ": ";
                strWrite = strWrite + aromVisVol.ToString() + ": ";
                strWrite = strWrite + Math.Abs((aromVisVol / aromVolume - parVisVol / parVolume) / 2.0).ToString() + ": ";
            }

            // mass fractions of aromatic and paraffin
            double aromMassFrac = 0.0, parMassFrac = 0.0;
            probability = 1.0;
            if ((parVolume == 0.0) && (aromVolume > 0.0))
                probability = aromVisVol / aromVolume;
            else if ((aromVolume == 0.0) && (parVolume > 0.0))
                probability = parVisVol / parVolume;
            // The branch follows the group with the larger mean log-viscosity; with that group's
            // fraction x the term is (param0 + param1(1 - 2x))·x(1 - x)·gap/2. Example: arom mean
            // 3, par mean 1, aromVolume/totVol 0.4 gives 0.6·1 + 0.4·3 = 1.8, plus (param0 +
            // 0.2·param1)·0.24·1.
            if ((aromVisVol / aromVolume) >= (parVisVol / parVolume))
            {
                // parMassFrac is taken as the complement, so weight from types outside both groups
                // counts in the par share of the base term.
                aromMassFrac = aromVolume / totVol;
                parMassFrac = 1.0 - aromMassFrac;
                probability = parMassFrac * parVisVol / parVolume;
                probability += aromMassFrac * aromVisVol / aromVolume;
                probability += (param0 + param1*(1.0 - 2.0*aromMassFrac))*(1.0 - aromMassFrac) * aromMassFrac * (aromVisVol / aromVolume - parVisVol / parVolume) / 2.0;

            }
            else
            {
                // Reached only when the par mean is strictly larger; if neither comparison holds,
                // probability keeps the value set just above.
                if ((parVisVol / parVolume) > (aromVisVol / aromVolume))
                {
                    parMassFrac = parVolume / totVol;
                    aromMassFrac = 1.0 - parMassFrac;
                    probability = parMassFrac * parVisVol / parVolume;
                    probability += aromMassFrac * aromVisVol / aromVolume;
                    probability += (param0 + param1*(1.0 - 2.0*parMassFrac))*(1.0 - parMassFrac) * parMassFrac * (parVisVol / parVolume - aromVisVol / aromVolume) / 2.0;
                }
            }
            // Clamped to ±200 so the exponential below stays finite.
            probability = Math.Max(-200.0, Math.Min(probability, 200.0));

            if (WriteFlag)
            {
                // The debug output repeats the branch test so the written terms match the formula
                // actually used.
                if ((aromVisVol / aromVolume) >= (parVisVol / parVolume))
                {
                    strWrite = strWrite + parMassFrac.ToString() + ": ";
                    strWrite = strWrite + (parMassFrac * parVisVol  / parVolume).ToString() + ": ";
                    strWrite = strWrite + aromMassFrac.ToString() + ": ";
                    strWrite = strWrite + (aromMassFrac * aromVisVol / aromVolume).ToString() + ": ";
                    strWrite = strWrite + ((parMassFrac * parVisVol / parVolume) + (aromMassFrac * aromVisVol / aromVolume)).ToString() + ": ";
                    strWrite = strWrite + ((param0 + param1*(1.0 - 2.0*aromMassFrac))*(1.0 - aromMassFrac) * aromMassFrac * (aromVisVol / aromVolume - parVisVol / parVolume) / 2.0).ToString() + ": ";
                }
                else
                {
                    if ((parVisVol / parVolume) > (aromVisVol / aromVolume))
                    {
                        strWrite = strWrite + parMassFrac.ToString() + ": ";
                        strWrite = strWrite + (parMassFrac * parVisVol / parVolume).ToString() + ": ";
                        strWrite = strWrite + aromMassFrac.ToString() + ": ";
                        strWrite = strWrite + (aromMassFrac * aromVisVol / aromVolume).ToString() + ": ";
                        strWrite = strWrite + ((parMassFrac * parVisVol / parVolume) + (aromMassFrac * aromVisVol / aromVolume)).ToString() + ": ";
                        strWrite = strWrite + ((param0 + param1*(1.0 - 2.0*parMassFrac))*(1.0 - parMassFrac) * parMassFrac * (parVisVol / parVolume - aromVisVol / aromVolume) / 2.0).ToString() + ": ";
                    }
                }



                // Parameters, the clamped log value and its exponential close this method's part
                // of the debug line.
                strWrite = strWrite + param0.ToString() + ": ";
                strWrite = strWrite + param1.ToString() + ": ";
                strWrite = strWrite + probability.ToString() + ": ";
                strWrite = strWrite + (1000.0 * Math.Exp(probability)).ToString() + ": ";
                viscosityTxtFile.Write(strWrite);
            }

            // The same scaling as ComputeDynVisc: probability 0 gives 1000.
            dtemp = (1000.0 * Math.Exp(probability));
            return (dtemp);
        }

        /// <summary>
        /// Returns one log-viscosity per pure component at tc for indexes 0..nPure-1, using the
        /// same correlation and PACC term as the mixers but with no cut weighting and no
        /// exponential.
        /// </summary>
        private double[] ComputeIndividualDynVisc(double tc, int nPure)
        {
            double tk = tc + 273.15, ovm, lnt;
            double visc;

            ovm = 1.0 / tk;
            lnt = Math.Log(tk);

            double[] A = null;
            double[] B = null;
            double[] C = null;
            double[] PACC;

            A = MolModelSignal.ViscA();
            B = MolModelSignal.ViscB();
            C = MolModelSignal.ViscC();
            PACC = MolModelSignal.PACCCount();
            double[] l10;
            l10 = new double[nPure];
            //getting dynamic viscosity
            for (int i = 0; i < nPure; i++)
            {
                // The same A + B/T + C·lnT form as the mixers, evaluated for every component
                // rather than just those in a cut.
                visc = A[i] + B[i] * ovm + C[i] * lnt;
                double dPACC = 0.0;
                if ((PACC[i] > 0.0) && (tk != 100))
                    dPACC = PACC[i] * (-11.6705 + 664.802 / (tk - 100.0) + 2.2334 * lnt);
                visc += dPACC;
                // The value is stored still in log form; callers that need the viscosity itself
                // take Math.Exp of it.
                l10[i] = visc;
            }
            return (l10);
        }

        /// <summary>
        /// Dynamic viscosity of the cut between t1 and t2, evaluated at tc, with no debug output.
        /// </summary>
        public double ComputeDynVisc(double t1, double t2, double tc)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            return ComputeDynVisc(s, tc, null);
        }


        /// <summary>
        /// Kinematic viscosity of the cut: the ComputeDynVisc result divided by ComputeDen at the
        /// same temperature, times 1000. With a writer, it writes a header line, then one
        /// colon-separated data line built in parts here and inside ComputeDynVisc, and closes the
        /// writer, so a writer serves one call only.
        /// </summary>
        public double ComputeKinVisc(double t1, double t2, double tc, TextWriter viscosityTxtFile)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);

            string strWrite = "";
            double dvisc, den, kvisc;


            if (viscosityTxtFile != null)
            {
                // The header names one column for each field that this method and ComputeDynVisc
                // append to the data line.
                viscosityTxtFile.WriteLine("IBP:FBP:CBP:Viscosity Temperature:lnVisc:Cut Mass:Cut Visc:Wt (Asphaltenes):Visc (Asphaltenes):Wt (Paraffins):Visc (Pure Term):Visc (Mixing Term):kVisc:lnDiff:k0 Param:Ln(Visc) (cP):Visc (cP):Dynamic Viscosity (cP):Density (kg/cum):Kinematic Viscosity (cP):");
                strWrite = strWrite + t1.ToString() + ": ";
                strWrite = strWrite + t2.ToString() + ": ";
                //CBP writting
                double beforeCBP = 0.0;
                double afterCBP = 0.0;
                // When t1 equals the IBP value the lower edge becomes t2 - 30, and when t2 equals
                // the FBP value the upper edge becomes t1 + 30; for t1 = 200 with t2 at FBP the
                // written midpoint is (200 + 230)/2 = 215.
                if (t1 == AFAMPreDefineValue.IBP)
                    beforeCBP = t2 - 30;
                else
                    beforeCBP = t1;
                if (t2 == AFAMPreDefineValue.FBP)
                    afterCBP = t1 + 30;
                else
                    afterCBP = t2;
                strWrite = strWrite + ((beforeCBP + afterCBP) / 2).ToString() + ": ";
                //end of CBP writting
                strWrite = strWrite + tc.ToString() + ": ";
                // Must be written before ComputeDynVisc runs, because that method appends its
                // fields to this same line.
                viscosityTxtFile.Write(strWrite);
                strWrite = "";
            }



            // The writer is passed on so the mixer's intermediate values land between the prefix
            // and the suffix.
            dvisc = ComputeDynVisc(s, tc, viscosityTxtFile);

            den = ComputeDen(s, tc);
            // For example a dvisc of 1000 with a density of 800 gives 1250.
            kvisc = 1000.0 * dvisc / den;

            if (viscosityTxtFile != null)
            {
                strWrite = strWrite + dvisc.ToString() + ": ";
                strWrite = strWrite + den.ToString() + ": ";
                strWrite = strWrite + kvisc.ToString() + ": ";
                viscosityTxtFile.WriteLine(strWrite);
                // Closing here disposes the caller's writer; the caller must not write to it after
                // this call.
                viscosityTxtFile.Close();
            }

            return (kvisc);
        }




        /// <summary>
        /// Same flow as ComputeKinVisc, but the dynamic viscosity comes from ComputeAspenDynVisc
        /// and the header matches that method's debug fields.
        /// </summary>
        public double ComputeKinMixVisc(double t1, double t2, double tc, TextWriter viscosityTxtFile)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            string strWrite = "";
            double dvisc, den, kvisc;


            if (viscosityTxtFile != null)
            {
                viscosityTxtFile.WriteLine("IBP:FBP:CBP:Viscosity Temperature:TbK:Wt (Saturates):Visc (Saturates):Wt (Polars):Visc (Polars):Ln Visc_12:Wt (Solvent):Visc (Solvent Term):Wt (Polymer):Visc (Polymer Term):Visc (Pure Term):Visc (Mixing Term):k12 Param:l12 Param:Ln(Visc) (cP):Visc (cP):Dynamic Viscosity (cP):Density (kg/cum):Kinematic Viscosity (cP):");
                strWrite = strWrite + t1.ToString() + ": ";
                strWrite = strWrite + t2.ToString() + ": ";
                //CBP writting
                double beforeCBP = 0.0;
                double afterCBP = 0.0;
                if (t1 == AFAMPreDefineValue.IBP)
                    beforeCBP = t2 - 30;
                else
                    beforeCBP = t1;
                if (t2 == AFAMPreDefineValue.FBP)
                    afterCBP = t1 + 30;
                else
                    afterCBP = t2;
                strWrite = strWrite + ((beforeCBP + afterCBP) / 2).ToString() + ": ";
                //end of CBP writting
                strWrite = strWrite + tc.ToString() + ": ";
                viscosityTxtFile.Write(strWrite);
                strWrite = "";
            }


            // Called between the prefix and suffix writes, so its fields land in the middle of the
            // data line.
            dvisc = ComputeAspenDynVisc(s, tc, viscosityTxtFile);

            den = ComputeDen(s, tc);
            kvisc = 1000.0 * dvisc / den;

            if (viscosityTxtFile != null)
            {
                strWrite = strWrite + dvisc.ToString() + ": ";
                strWrite = strWrite + den.ToString() + ": ";
                strWrite = strWrite + kvisc.ToString() + ": ";
                viscosityTxtFile.WriteLine(strWrite);
                viscosityTxtFile.Close();
            }

            return (kvisc);
        }
      

        /// <summary>
        /// The returned array covers all nPure components regardless of the t1..t2 cut range, in
        /// log form as produced by the private overload.
        /// </summary>
        public double[] ComputeIndividualDynVisc(double t1, double t2, double tc)
        {
            int nPure = MolModelSignal.NumberPure();
            SloppyInfo s; 
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);  //needed for dynamic viscosity
            return ComputeIndividualDynVisc(tc, nPure);
        }

        /// <summary>
        /// Gets per-component kinematic viscosities at tc from MolModelSignal dictionaries keyed by
        /// tc, filling each one on a first miss. It then blends them by volume fraction over the
        /// cut in a doubly logarithmic space shaped by param1..param3 and maps the mean back.
        /// Lookups use the exact double tc, so 25 and 25.0000001 are cached separately.
        /// </summary>
        public double ComputeIndividualKinVisc(double t1, double t2, double tc)
        {
            SloppyInfo s; 
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);  //needed for dynamic viscosity
            int nPure = MolModelSignal.NumberPure();
            double[] simParam = this.molProf.Param();
            double param1 = simParam[1];
            double param2 = simParam[2];
            double param3 = simParam[3];

            // from the dictionaries get the densities, dynamic viscosities, kinematic viscosities, volFractions
            Dictionary<double, double[]> densities = MolModelSignal.DensityDictionary();
            Dictionary<double, double[]> dynamicViscosities = MolModelSignal.DynamicViscosityDictionary();
            Dictionary<double, double[]> kinematicViscosities = MolModelSignal.KinematicViscosityDictionary();

            //densities
            double[] compDensities;
            // Each dictionary is filled once per temperature, and later calls with the same tc
            // reuse the stored array without recomputing it.
            if (!densities.TryGetValue(tc, out compDensities))
            {
                compDensities = ComputeIndividualDynVisc(tc, nPure);
                densities.Add(tc, compDensities);
            }
           
            // dynamic viscosities
            double[] compDynamicViscosites;
            if (!dynamicViscosities.TryGetValue(tc, out compDynamicViscosites))
            {
                compDynamicViscosites = ComputeIndividualDen(tc, nPure);
                dynamicViscosities.Add(tc, compDynamicViscosites);
            }

            //kinematic viscosities
            double[] compKinematicViscosites;
            if (!kinematicViscosities.TryGetValue(tc, out compKinematicViscosites))
            {
                compKinematicViscosites = new double[nPure];
                for (int i = 0; i < nPure; i++)
                {
                    // Takes the exponential of the log-viscosity array and divides it by the
                    // ComputeIndividualDen array, scaled by 1e6.
                    compKinematicViscosites[i] = (Math.Exp(compDensities[i])) / compDynamicViscosites[i] * 1000000;
                }
                kinematicViscosities.Add(tc, compKinematicViscosites);
            }

            // Indexed by component number, so s.c2 must be below nPure.
            double[] lnInvLnKin = new double[nPure];
            double temp = 0.0;
            double posVolFrac = 0.0;
            double sum = 0.0;
            for (int i = s.c1; i <= s.c2; i++)
            {
                // Volume weight of the component in the cut; sum counts it even when its
                // transformed value is skipped below.
                posVolFrac = s.sFactor[i] * volFrac[i];
                sum += posVolFrac;            
          //viscosity unit depends on magnitude of viscosity
                if ((compKinematicViscosites[i] >= 1.5) )
                {
                    // For ν ≥ 1.5 the value is param1·ln(ln(ν + param3)) + param2; for example ν =
                    // 10, param3 = 0.7, param1 = 1 and param2 = 0 give ln(10.7) ≈ 2.370 and
                    // ln(2.370) ≈ 0.863.
                    lnInvLnKin[i] = ((param1* (Math.Log(Math.Log((compKinematicViscosites[i] + param3), Math.E),Math.E)) + param2));
                }
                //for low viscosities                    
                else if ((compKinematicViscosites[i] < 1.5))
                {
                    // Below 1.5 the added 0.08889·(ν - 1.5)² term raises the argument, and it is
                    // zero at ν = 1.5, so both branches meet there.
                    lnInvLnKin[i] = (param1 * (Math.Log( Math.Log((compKinematicViscosites[i] + param3 + 0.08889 * (compKinematicViscosites[i] - 1.5) * (compKinematicViscosites[i] - 1.5)), Math.E), Math.E)) + param2);
                }

                // A non-finite value, as when ν + param3 ≤ 1 makes the inner log zero or negative,
                // is left out of temp while its weight stays in sum.
                if (!(Double.IsNaN(lnInvLnKin[i]) || Double.IsInfinity(lnInvLnKin[i])))
                {
                    temp += lnInvLnKin[i] * posVolFrac;
                }
            }

            // A zero sum gives a non-finite temp here, which the check after the back-transform
            // turns into 0.
            temp = temp / sum;

            // Inverts the transform: exp(exp((temp - param2)/param1)) - param3; continuing the
            // example, 0.863 → 2.370 → 10.7 → 10.
            double kinematicViscosity1 = Math.Exp(Math.Exp((temp - param2) / param1)) - param3;
            // A non-finite result, including one from a zero param1 or an empty cut, is reported
            // as 0.
            if (Double.IsNaN(kinematicViscosity1) || Double.IsInfinity(kinematicViscosity1))
            {
                kinematicViscosity1 = 0.0;
            }
            return (kinematicViscosity1);

        }

        /// <summary>
        /// Uses the same cached per-component kinematic viscosities as ComputeIndividualKinVisc but
        /// blends ln ν by mass fraction. It adds a pairwise term param·w_i·w_j·|ln ν_i - ln ν_j|/2
        /// over every pair in the cut, divides it by the square of the total weight and returns the
        /// exponential of the sum.
        /// </summary>
        public double ComputeAspenKinVisc(double t1, double t2, double tc)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            int nPure = MolModelSignal.NumberPure();
            double[] simParam = this.molProf.Param();
            double param = simParam[0];
            double param1 = simParam[1];
            double param2 = simParam[2];
            double param3 = simParam[3];

            // from the dictionaries get the densities, dynamic viscosities, kinematic viscosities, massFractions
            Dictionary<double, double[]> densities = MolModelSignal.DensityDictionary();
            Dictionary<double, double[]> dynamicViscosities = MolModelSignal.DynamicViscosityDictionary();
            Dictionary<double, double[]> kinematicViscosities = MolModelSignal.KinematicViscosityDictionary();

            //densities
            double[] compDensities;
            if (!densities.TryGetValue(tc, out compDensities))
            {
                compDensities = ComputeIndividualDynVisc(tc, nPure);
                densities.Add(tc, compDensities);
            }

            // dynamic viscosities
            double[] compDynamicViscosites;
            if (!dynamicViscosities.TryGetValue(tc, out compDynamicViscosites))
            {
                compDynamicViscosites = ComputeIndividualDen(tc, nPure);
                dynamicViscosities.Add(tc, compDynamicViscosites);
            }

            //kinematic viscosities
            double[] compKinematicViscosites;
            if (!kinematicViscosities.TryGetValue(tc, out compKinematicViscosites))
            {
                compKinematicViscosites = new double[nPure];
                for (int i = 0; i < nPure; i++)
                {
                    compKinematicViscosites[i] = (Math.Exp(compDensities[i])) / compDynamicViscosites[i] * 1000000;
                }
                kinematicViscosities.Add(tc, compKinematicViscosites);
            }

            //compute lnvis of hypothetic blend.

            double[] Mathurs = new double[nPure];
            double Mathurs2 = 0.0;
            double posMassFrac = 0.0;
            double MathursSum = 0.0;
            double temp = 0.0;
            double test1 = 0.0;
            double test2 = 0.0;

            // The inner loop starts at i + 1, so each unordered pair is counted once; with three
            // components the pairs are (c1, c1+1), (c1, c1+2) and (c1+1, c1+2).
            for (int i = s.c1; i <= s.c2; i++)
            {
                // posMassFrac is reset for each i and collects that row's pair terms before they
                // are added to test2.
                posMassFrac = 0.0;
                for (int j = i + 1; j <= s.c2; j++)
                {
                    if (j > s.c2) { continue; }
                    if (j > i)
                    {
                        Mathurs2 = param;
                        Mathurs2 *= s.sFactor[i] * massFrac[i];
                        Mathurs2 *= s.sFactor[j] * massFrac[j];
                        // Half the absolute difference of the two natural logs, so ν values of e
                        // and e³ give 1.
                        double mathur = Math.Abs(Math.Log(compKinematicViscosites[i],Math.E) - Math.Log(compKinematicViscosites[j], Math.E)) / 2;
                        Mathurs2 *= mathur;

                        posMassFrac += Mathurs2;
                    }
                }
                // test1 is the component's cut weight, and MathursSum becomes the total weight
                // used to normalise both terms.
                test1 = s.sFactor[i] *(massFrac[i]);
                MathursSum += test1;

                Mathurs[i] = Math.Log(compKinematicViscosites[i], Math.E);
                // A non-positive ν gives a non-finite log, which is skipped while its weight still
                // counts in MathursSum.
                if (!(Double.IsNaN(Mathurs[i]) || Double.IsInfinity(Mathurs[i])))
                {
                    temp += Mathurs[i] * test1;
                }

                // If any pair in the row made the row sum non-finite, the whole row is dropped.
                if (!(Double.IsNaN(posMassFrac) || Double.IsInfinity(posMassFrac)))
                {
                    test2 += posMassFrac;
                }
            }


            // Example: weights 0.5 and 0.5, ln ν of 1 and 3, param 2: the mean is 2 and the pair
            // term is 2·0.25·1 = 0.5, so the result is exp(2.5) ≈ 12.18.
            temp = temp / MathursSum;
            // Dividing by the squared total makes the pair term depend only on weight fractions,
            // not on the absolute size of the cut.
            test2 = test2 / MathursSum / MathursSum;

            double kinematicViscosity = Math.Exp(temp + test2);
            // An empty cut or an overflow yields 0 instead of NaN or infinity.
            if (Double.IsNaN(kinematicViscosity) || Double.IsInfinity(kinematicViscosity))
            {
                kinematicViscosity = 0.0;
            }
            return (kinematicViscosity);
        }

        /// <summary>
        /// Adds each cut component's sFactor·volFrac into pna[0], pna[1] or pna[2] according to MT
        /// and ring counts, then scales to percent of the cut's volume. The values are added to
        /// what pna already holds, so the caller must pass a zeroed array of at least three
        /// entries.
        /// </summary>
        public void ComputeVolPNAPercents(double t1, double t2, ref double[] pna)
        {
            SloppyInfo s; // sloppy cut section
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s); //get sloppy cut section

            // dynamically set arrays
            int[] MT = MolModelSignal.MolType();
            int[] arings = MolModelSignal.AromaticRings();
            int[] nrings = MolModelSignal.NaphthenicRings();

            double total = 0.0;
            double[] pnaTypes = new double[nType];
            double value;

            for (int i = s.c1; i <= s.c2; ++i)
            {
                value = s.sFactor[i] * this.volFrac[i];
                total += value;
                pnaTypes[MT[i]] += value;

                // Types 0, 17 and 19 go to slot 0, type 1 to slot 1 and the listed types to slot
                // 2; a type outside 0–21 adds only to total, so the three percents then sum to
                // less than 100.
                switch (MT[i])
                {
                    case 0:
                    case 17:
                    case 19:
                        pna[0] += value;
                        break;
                    case 1:
                        pna[1] += value;
                        break;
                    case 2:
                    case 5:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 16:
                    case 20:
                    case 21:
                        pna[2] += value;
                        break;
                    // For types 3, 4 and 6 any aromatic ring puts the component in slot 2, else
                    // any naphthenic ring puts it in slot 1, else it goes to slot 0.
                    case 3:
                    case 4:
                    case 6:
                        if (arings[i] > 0)
                            pna[2] += value;
                        else if (nrings[i] > 0)
                            pna[1] += value;
                        else
                            pna[0] += value;
                        break;
                    // For types 15 and 18 any aromatic ring gives slot 2, and all other cases go
                    // to slot 1 even with no naphthenic ring.
                    case 15:
                    case 18:
                        if (arings[i] > 0)
                            pna[2] += value;
                        else
                            pna[1] += value;
                        break;


                }
            }

            //return
            if (total != 0.0)
                total = 100.0 / total;
            else
                total = 0.0;

            // Example: 30 volume units in slot 0 of a 120-unit cut gives 25; an empty cut
            // multiplies by 0.
            pna[0] = pna[0] * total;
            pna[1] = pna[1] * total;
            pna[2] = pna[2] * total;

        }

        /// <summary>
        /// Mass-basis twin of ComputeVolPNAPercents, with the same type and ring mapping and the
        /// same need for a zeroed pna array.
        /// </summary>
        public void ComputeMassPNAPercents(double t1, double t2, ref double[] pna)
        {
            SloppyInfo s; // sloppy cut section
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s); //get sloppy cut section

            // dynamically set arrays
            int[] arings = MolModelSignal.AromaticRings();
            int[] nrings = MolModelSignal.NaphthenicRings();
            int[] MT = MolModelSignal.MolType();
            

            double total = 0.0;
            double[] pnaTypes = new double[nType];
            double value;

            for (int i = s.c1; i <= s.c2; ++i)
            {
                // massFrac replaces volFrac here; everything else matches the volume version.
                value = s.sFactor[i] * this.massFrac[i];
                total += value;
                pnaTypes[MT[i]] += value;

                switch (MT[i])
                {
                    case 0:
                    case 17:
                    case 19:
                        pna[0] += value;
                        break;
                    case 1:
                        pna[1] += value;
                        break;
                    case 2:
                    case 5:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                    case 16:
                    case 20: 
                    case 21: 
                        pna[2] += value;
                        break;
                    case 3:
                    case 4:
                    case 6:
                        if (arings[i] > 0)
                            pna[2] += value;
                        else if (nrings[i] > 0)
                            pna[1] += value;
                        else
                            pna[0] += value;
                        break;
                    case 15:
                    case 18:
                        if (arings[i] > 0)
                            pna[2] += value;
                        else
                            pna[1] += value;
                        break;


                }
            }

            //return
            if (total != 0.0)
                total = 100.0 / total;
            else
                total = 0.0;

            // The percents are relative to the cut's total mass weight, and an empty cut scales
            // each slot by 0.
            pna[0] = pna[0] * total;
            pna[1] = pna[1] * total;
            pna[2] = pna[2] * total;
        }
        //Dynamic PNA values added for Vol,Wt and Mole basis
        public void ComputeTotalPNAPercents(double t1, double t2, string basis, ref double[] totalpna)
        {
            // Weights each cut component by the chosen basis, "molar", "weight" or "volume"; any
            // other basis string gives zero weight, so total stays 0 and totalpna is left
            // untouched. Weights are grouped by TotalClass matched against the TotalPNAType names.
            SloppyInfo s; // sloppy cut section
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s); //get sloppy cut section


            string[] totalClass = MolModelSignal.TotalClass();
            int nTotalPNAType = MolModelSignal.nTotalPNAType();
            string[] totalPNAType = MolModelSignal.TotalPNAType();

            double total = 0.0;
            double[] pnaTypes = new double[nTotalPNAType];
            double value;
            for (int i = s.c1; i <= s.c2; ++i)
            {
                double basistype = 0.0;
                if (basis == "molar")
                    basistype = this.moleFrac[i];
                else if (basis == "weight")
                    basistype = this.massFrac[i];
                else if (basis == "volume")
                    basistype = this.volFrac[i];
                value = s.sFactor[i] * basistype;
                total += value;
                for (int j = 0; j < nTotalPNAType; j++)
                {

                    // Only the component's class string is upper-cased, so TotalPNAType entries
                    // must already be upper case to match; a class equal to two entries is counted
                    // in both.
                    if (totalClass[i].ToUpperInvariant() == totalPNAType[j])
                        pnaTypes[j] += value;
                }
            }
            //return
            if (total != 0.0)
            {
                total = 100.0 / total;
                // Only the first three slots are written, so nTotalPNAType and totalpna must both
                // have at least three entries.
                totalpna[0] = pnaTypes[0] * total;
                totalpna[1] = pnaTypes[1] * total;
                totalpna[2] = pnaTypes[2] * total;
            }
        }

        //total PNA calculation by carbon number
        public void ComputeTotalPNAPercentsByCN(int CN, string basis, ref double[] totalpna)
        {
            // Unlike the range version, this selects every pure component whose carbon count
            // equals CN exactly and uses the full basis fraction, with no sFactor.
            int[] numcarbon = MolModelSignal.NumCarbon();
            int numpure = MolModelSignal.NumberPure();
            string[] totalClass = MolModelSignal.TotalClass();
            int nTotalPNAType = MolModelSignal.nTotalPNAType();
            string[] totalPNAType = MolModelSignal.TotalPNAType();

            double total = 0.0;
            double[] pnaTypes = new double[nTotalPNAType];
            double value;

            for (int i = 0; i < numpure; ++i)
            {
                if (numcarbon[i] == CN)
                {
                    double basistype = 0.0;
                    if (basis == "molar")
                        basistype = this.moleFrac[i];
                    else if (basis == "weight")
                        basistype = this.massFrac[i];
                    else if (basis == "volume")
                        basistype = this.volFrac[i];
                    // The full fraction is used because no temperature cut applies here.
                    value = basistype;
                    total += value;
                    for (int j = 0; j < nTotalPNAType; ++j)
                    {

                        if (totalClass[i].ToUpperInvariant() == totalPNAType[j])
                            pnaTypes[j] += value;
                    }
                }

            }

            //return
            if (total != 0.0)
            {
                total = 100.0 / total;
                totalpna[0] = pnaTypes[0] * total;
                totalpna[1] = pnaTypes[1] * total;
                totalpna[2] = pnaTypes[2] * total;
            }
            else
            {
                //if no pure component has carbon number within the range, set all total PNA to zero
                for (int i = 0; i < nTotalPNAType; ++i)
                {
                    // With no matching component, every slot is zeroed and 100 goes to one class:
                    // CN below 10 → slot 0, 11 to 39 → slot 1, above 40 → slot 2; CN of 10 or 40
                    // leaves all slots at zero.
                    totalpna[i] = 0.0;
                }

                //in case there is no pure comp available within the range, assign total pna to one class directly
                //paraffin
                if ((CN < 10))
                {
                    totalpna[0] = 100.0;
                }
                //napthenic-mixed
                else if ((CN > 10) && (CN < 40))
                {
                    totalpna[1] = 100.0;
                }
                //aromatic
                else if ((CN > 40))
                {
                    totalpna[2] = 100.0;
                }
            }


        }

        //Dynamic PNA values added for Vol,Wt and Mole basis
        public void ComputeSubPNAPercents(double t1, double t2, string basis, ref double[] subpna)
        {
            SloppyInfo s; // sloppy cut section
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s); //get sloppy cut section


            // Same weighting and basis rules as ComputeTotalPNAPercents, but grouped by SubClass
            // against SubPNAType, and all nSubPNAType slots are written; an empty cut or unknown
            // basis leaves subpna untouched.
            string[] SubClass = MolModelSignal.SubClass();
            int nSubPNAType = MolModelSignal.nSubPNAType();
            string[] SubPNAType = MolModelSignal.SubPNAType();

            double total = 0.0;
            double[] pnaTypes = new double[nSubPNAType];
            double value;

            for (int i = s.c1; i <= s.c2; ++i)
            {
                double basistype = 0.0;
                if (basis == "molar")
                    basistype = this.moleFrac[i];
                else if (basis == "weight")
                    basistype = this.massFrac[i];
                else if (basis == "volume")
                    basistype = this.volFrac[i];
                value = s.sFactor[i] * basistype;
                total += value;
                for (int j = 0; j < nSubPNAType; j++)
                {
                    // As in the total version, only SubClass is upper-cased before comparing with
                    // the SubPNAType names.
                    if (SubClass[i].ToUpperInvariant() == SubPNAType[j])
                        pnaTypes[j] += value;
                }
            }
            //return
            if (total != 0.0)
            {
                total = 100.0 / total;
                for (int i = 0; i < nSubPNAType; i++)
                {
                    // subpna must have at least nSubPNAType entries.
                    subpna[i] = pnaTypes[i] * total;
                }
            }
        }

        //Subtype PNA calculation by carbon number
        public void ComputeSubPNAPercentsByCN(int CN, string basis, ref double[] subpna)
        {
            // Selects pure components whose carbon count equals CN, grouped by SubClass, with
            // unweighted basis fractions.
            int[] numcarbon = MolModelSignal.NumCarbon();
            int numpure = MolModelSignal.NumberPure();
            string[] SubClass = MolModelSignal.SubClass();
            int nSubPNAType = MolModelSignal.nSubPNAType();
            string[] SubPNAType = MolModelSignal.SubPNAType();

            double total = 0.0;
            double[] pnaTypes = new double[nSubPNAType];
            double value;

            for (int i = 0; i < numpure; ++i)
            {
                if (numcarbon[i] == CN)
                {
                    double basistype = 0.0;
                    if (basis == "molar")
                        basistype = this.moleFrac[i];
                    else if (basis == "weight")
                        basistype = this.massFrac[i];
                    else if (basis == "volume")
                        basistype = this.volFrac[i];
                    value = basistype;
                    total += value;
                    for (int j = 0; j < nSubPNAType; ++j)
                    {
                        if (SubClass[i].ToUpperInvariant() == SubPNAType[j])
                            pnaTypes[j] += value;
                    }
                }
            }

            //return
            if (total != 0.0)
            {
                total = 100.0 / total;
                for (int i = 0; i < nSubPNAType; ++i)
                {
                    subpna[i] = pnaTypes[i] * total;
                }
            }
            else
            {
                // if no pure components exist within the range, set all Subtype PNA to zero
                for (int i = 0; i < nSubPNAType; ++i)
                {
                    // The fallback fills slot 0 for CN below 10, slot 2 for 11 to 39 and slot 4
                    // above 40, so subpna needs at least five entries; CN of 10 or 40 stays all
                    // zero.
                    subpna[i] = 0.0;
                }

                //assign total pna to one class directly
                //Normal paraffins
                if ((CN < 10))
                {
                    subpna[0] = 100.0;
                }
                //Naphthenes
                else if ((CN > 10) && (CN < 40))
                {
                    subpna[2] = 100.0;
                }
                //Aromatics
                else if ((CN > 40))
                {
                    subpna[4] = 100.0;
                }
            }


        }

        //Calculate the class composition at specified carbon number
        public void ComputeClassCompositionByCN(int ClassIndex, string basetype, int CarbonNumber, out double composition)
        {
            // Sums the basis fraction × 100 over components with the given carbon number and class
            // index; the result is a percent of the whole mixture, not normalised within the
            // carbon number, and an unknown basis gives 0.
            composition = 0.0;

            int nPure = MolModelSignal.NumberPure();
            int[] MT = MolModelSignal.MolType();
            int[] NC = MolModelSignal.NumCarbon();

            double total = 0.0;
            for (int i = 0; i < nPure; i++)
            {
                if (NC[i] != CarbonNumber) continue;
                int mType = MT[i];
                if (mType == ClassIndex)
                {
                    double thc = 0.0;
                    if (basetype == "molar") { thc = this.moleFrac[i]; }
                    else if (basetype == "weight") { thc = this.massFrac[i]; }
                    else if (basetype == "volume") { thc = this.volFrac[i]; }
                    
                    total += thc*100;
                }
            }
            composition = total;
        }

        //Calculate the class composition for all existing densities
        public SortedList<double, double> ComputeClassCompositionByDen(int ClassIndex,string basis)
        {
            // Maps each standard density of a component in the class to its basis percent; the
            // SortedList keeps keys in ascending density order.
            SortedList<double, double> DenComposition = new SortedList<double, double>();

            int nPure = MolModelSignal.NumberPure();
            int[] MT = MolModelSignal.MolType();
            double[] den = MolModelSignal.StdDen();

            for (int i = 0; i < nPure; i++)
            {
                double wt=0.0;
                if (basis == "molar") { wt = this.moleFrac[i]; }
                else if (basis == "weight") { wt = this.massFrac[i]; }
                else if (basis == "volume") { wt = this.volFrac[i]; }
                int mType = MT[i];
                if (mType != ClassIndex) continue;
                // Components at or below 1e-6 are skipped so trace amounts add no keys.
                if (wt > 0.000001)
                {
                    // Components sharing a density are merged: two at 0.85 with fractions 0.01 and
                    // 0.02 give one key 0.85 with value 3.
                    if (!DenComposition.Keys.Contains(den[i]))
                        DenComposition.Add(den[i], wt * 100);
                    else
                        DenComposition[den[i]] += wt * 100;
                }
            }
            return DenComposition;        
          
        }

        //Calculate the class composition for all existing normal boiling point
        public SortedList<double, double> ComputeClassCompositionByCBP(int ClassIndex, string basis)
        {
            // Same as the density version but keyed on Tbk, so components with identical boiling
            // points are summed under one key.
            SortedList<double, double> normalboiling = new SortedList<double, double>();

            int nPure = MolModelSignal.NumberPure();
            int[] MT = MolModelSignal.MolType();
            double[] Tbk = MolModelSignal.Tbk();

            for (int i = 0; i < nPure; i++)
            {
                double basistype=0.0;
                if (basis == "molar") { basistype = this.moleFrac[i]; }
                else if (basis == "weight") { basistype = this.massFrac[i]; }
                else if (basis == "volume") { basistype = this.volFrac[i]; }
                int mType = MT[i];
                if (mType != ClassIndex) continue;
                if (basistype > 0.000001)
                {
                    if (!normalboiling.Keys.Contains(Tbk[i]))
                        normalboiling.Add(Tbk[i], basistype * 100);
                    else
                        normalboiling[Tbk[i]] += basistype * 100;
                }
            }
            return normalboiling;

        }

        /// <summary>
        /// Volume percent of the cut made up of components whose names start with P-, S-, M-1- or
        /// PA-; the prefixes are matched with case as written.
        /// </summary>
        public double ComputeNParaffVolPercent(double t1, double t2)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            string[] compName = MolModelSignal.Comp();

            double sumVol = 0.0;
            double sumVolPercent = 0.0;

            double newVol;

            for (int i = s.c1; i <= s.c2; ++i)
            {
                newVol = s.sFactor[i] * this.volFrac[i];
                sumVol += newVol;

                string cName = compName[i];
                if (cName.StartsWith("P-") || cName.StartsWith("S-") || cName.StartsWith("M-1-") || cName.StartsWith("PA-"))
                    sumVolPercent += newVol;
            }

            // An empty cut returns 0 instead of dividing by zero.
            if (sumVol == 0.0)
                return 0.0;
            else
                return (100.0 * sumVolPercent / sumVol);
        }

        /// <summary>
        /// Mass-basis twin of ComputeNParaffVolPercent, with the same name prefixes.
        /// </summary>
        public double ComputeNParaffWtPercent(double t1, double t2)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            string[] compName = MolModelSignal.Comp();

            double sum = 0.0;
            double sumPercent = 0.0;

            double newWt;

            for (int i = s.c1; i <= s.c2; ++i)
            {
                newWt = s.sFactor[i] * this.massFrac[i];
                sum += newWt;

                string cName = compName[i];
                if (cName.StartsWith("P-") || cName.StartsWith("S-") || cName.StartsWith("M-1-") || cName.StartsWith("PA-"))
                    sumPercent += newWt;
            }

            if (sum == 0.0)
                return 0.0;
            else
                return (100.0 * sumPercent / sum);
        }

        /// <summary>
        /// Counts names starting with I- or M-2- through M-8-; M-1- names are counted by the
        /// normal-paraffin methods instead.
        /// </summary>
        public double ComputeiParaffVolPercent(double t1, double t2)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            string[] compName = MolModelSignal.Comp();

            double sumVol = 0.0;
            double sumVolPercent = 0.0;

            double newVol;
            for (int i = s.c1; i <= s.c2; ++i)
            {
                newVol = s.sFactor[i] * this.volFrac[i];
                sumVol += newVol;

                string cName = compName[i];
                if (cName.StartsWith("I-") || cName.StartsWith("M-2-") || cName.StartsWith("M-3-") || cName.StartsWith("M-4-") ||
                    cName.StartsWith("M-5-") || cName.StartsWith("M-6-") || cName.StartsWith("M-7-") || cName.StartsWith("M-8-"))
                    sumVolPercent += newVol;
            }

            // Returns 0 for an empty cut, otherwise 100·matched/total.
            if (sumVol == 0.0)
                return 0.0;
            else
                return (100.0 * sumVolPercent / sumVol);
        }

        /// <summary>
        /// Mass-basis twin of ComputeiParaffVolPercent, with the same prefix list.
        /// </summary>
        public double ComputeiParaffWtPercent(double t1, double t2)
        {
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);
            string[] compName = MolModelSignal.Comp();

            double sum = 0.0;
            double sumPercent = 0.0;

            double newWt;

            for (int i = s.c1; i <= s.c2; ++i)
            {
                newWt = s.sFactor[i] * this.massFrac[i];
                sum += newWt;

                string cName = compName[i];
                if (cName.StartsWith("I-") || cName.StartsWith("M-2-") || cName.StartsWith("M-3-") || cName.StartsWith("M-4-") ||
                    cName.StartsWith("M-5-") || cName.StartsWith("M-6-") || cName.StartsWith("M-7-") || cName.StartsWith("M-8-"))
                    sumPercent += newWt;
            }

            if (sum == 0.0)
                return 0.0;
            else
                return (100.0 * sumPercent / sum);
        }

        /// <summary>
        /// Mass percent of the cut that is aromatic-core carbon in components whose SubClass starts
        /// with "MA": each adds its weight × AromaticCarbonNumber / NumCarbon, so a weight of 0.2
        /// with 6 of 10 carbons adds 0.12.
        /// </summary>
        public double ComputeMonoAromCoreByWt(double t1, double t2)
        {
            // Arom1 Point Calculation - WT % of Mono Aromatic core in molecules containing AC's
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);

            int[] AC = MolModelSignal.AromaticRings();
            string[] SubClass = MolModelSignal.SubClass();
            int[] AromCarBreakPoint = MolModelSignal.AromaticCarbonNumber();
            int[] NumCarbon = MolModelSignal.NumCarbon();

            double sumMarom = 0;
            double sum = 0;
            double woutsf;
            for (int i = s.c1; i <= s.c2; ++i)
            {
                double thc = this.massFrac[i];
                woutsf = s.sFactor[i] * thc;
                sum += woutsf;
                // The prefix test upper-cases SubClass, so lower-case "ma" classes match as well.
                if (SubClass[i].ToUpperInvariant().StartsWith("MA"))
                {
                    sumMarom += woutsf * System.Convert.ToDouble(AromCarBreakPoint[i]) / System.Convert.ToDouble(NumCarbon[i]);
                }
            }
            // Normalised by the whole cut's weight, not by the MA weight alone; an empty cut
            // returns 0.
            if (sum == 0.0)
                return 0.0;
            else
                return (100.0 * sumMarom / sum);
        }

        /// <summary>
        /// Same calculation as ComputeMonoAromCoreByWt for components whose SubClass starts with
        /// "DA", returned as a percent of the cut's weight.
        /// </summary>
        public double ComputeDiAromCoreByWt(double t1, double t2)
        {
            // Arom2 Point Calculation - WT % of Di Aromatic Core in molecules containing 2 or more aromatic rings
            SloppyInfo s;
            SetExtendedSloppyMCTemperatureRange(t1, t2, out s);

            int[] AC = MolModelSignal.AromaticRings();
            string[] SubClass = MolModelSignal.SubClass();
            int[] AromCarBreakPoint = MolModelSignal.AromaticCarbonNumber();
            int[] NumCarbon = MolModelSignal.NumCarbon();

            double sumDarom = 0;
            double sum = 0;
            double woutsf;
            for (int i = s.c1; i <= s.c2; ++i)
            {
                double thc = this.massFrac[i];
                woutsf = s.sFactor[i] * thc;
                sum += woutsf;
                if (SubClass[i].ToUpperInvariant().StartsWith("DA"))
                {
                    sumDarom += (woutsf * System.Convert.ToDouble(AromCarBreakPoint[i]) / System.Convert.ToDouble(NumCarbon[i]));
                }
            }
            // An empty cut returns 0; otherwise the result is 100·sumDarom/sum.
            if (sum == 0.0)
                return 0.0;
            else
                return (100.0 * sumDarom / sum);
        }
    }
}
