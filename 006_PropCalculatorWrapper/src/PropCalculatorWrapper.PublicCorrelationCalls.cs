/*
 * Exposes a flat set of public PC_-prefixed entry points for petroleum property estimation. Most
 * members forward their arguments unchanged to same-named routines of this partial class,
 * including the pointer-based ones. A few compute results here instead: a naphthenic and aromatic
 * carbon estimate, paired forward and inverse blending-index transforms for pour, cloud, smoke and
 * freeze points and viscosity, an RVP-from-TVP fit, and a pour point fit. The Newton-Raphson
 * solver calls choose 64-bit or 32-bit entry points from Environment.Is64BitProcess. Per-component
 * viscosity data is set and read through accessors that all take an iKey.
 */
using System;
using System.Windows;
using BelneLia.TorroRex.Infrastructure;

namespace BelneLia.TorroRex.PropCalculatorWrapper
{
    public partial class PropCalculatorWrapper : IAfamCalculateAssay
    {
        #region AMOS related methods
        /// <summary>
        /// Both lines pass x or y straight through and return the result untouched, with no
        /// sentinel check.
        /// </summary>
        public double PC_ndtr(double x) { return ndtr(x); }
        public double PC_ndtri(double y) { return ndtri(y); }
        #endregion
        #region API related methods

        /// <summary>
        /// Forwards to Blend_EstimateNaphthenicByNDM, not to the NDM2 variant below. The results
        /// come back only through cN and cA.
        /// </summary>
        public bool PC_Blend_EstimateNaphthenicByNDM(double dRI, double dMW, double dDen,
            double mySulfurSpec, double dBP, ref double cN, ref double cA)
        { return Blend_EstimateNaphthenicByNDM(dRI, dMW, dDen, mySulfurSpec, dBP, ref cN, ref cA); }
        /// <summary>
        /// Builds a refractive-index-like term from density, boiling point and molecular weight.
        /// From it and density it derives two ring percentages, then converts those into carbon
        /// percentages cN and cA. It returns true on every path, so the results must be judged from
        /// the values written to cN and cA.
        /// </summary>
        public bool Blend_EstimateNaphthenicByNDM2(double dRI, double dMW, double dDen,
            double mySulfurSpec, double dBP, ref double cN, ref double cA)
        {
            // Dividing by 1000 turns a density such as 850 into 0.85, the scale the fixed offsets
            // below (0.851) are written against.
            double DenInGpCm3 = dDen / 1000;
            double denPow = Math.Pow(DenInGpCm3, 1.2056);
            // dBP is shifted by 273.15 only in this power term. The quadratics for B, C and O
            // further down use dBP unshifted.
            double tTerm = Math.Pow(dBP + 273.15, -0.0557);
            double mwterm = Math.Pow(dMW, -0.0044);
            // Every later step in the method works from this computed term, together with density
            // and dMW.
            double riFnOfMwDenBpT = 1 + (0.8447 * denPow * (tTerm) * (mwterm));
            // xParA and xParB measure the term and the density against the fixed references 1.475
            // and 0.851, combined with opposite signs and different weights.
            double xParA = 2.51 * (riFnOfMwDenBpT - 1.475) - (DenInGpCm3 - 0.851);
            double xParB = (DenInGpCm3 - 0.851) - 1.11 * (riFnOfMwDenBpT - 1.475);

            // Each expression reduces to k*xParA + 3660/dMW. For example, xParA = 0.01 and dMW =
            // 300 give 4.3 + 12.2 = 16.5 from tempOne. A dMW of zero divides by zero and yields
            // infinity or NaN rather than an exception.
            double tempOne = (430 * xParA * dMW + 3660) / dMW;
            double tempTwo = (670 * xParA * dMW + 3660) / dMW;

            double tempThree;
            double tempFour;
            double tempSix;
            double calN;

            // The sign of xParA chooses the slope: positive picks the 430 form, while zero or
            // negative picks the 670 form.
            if (xParA > 0)
                tempThree = tempOne;
            else
                tempThree = tempTwo;

            // The cap at 100 is applied here, but the floor at 0 comes only after tempSix is
            // computed. Both are in place before calN and the later inference read tempThree.
            if (tempThree > 100)
                tempThree = 100;

            // This reduces to 820*xParB - 3*mySulfurSpec + 10000/dMW, so each unit of sulfur
            // lowers it by 3. For example, xParB = 0.02, sulfur 1 and dMW 500 give 16.4 - 3 + 20 =
            // 33.4.
            tempFour = (820 * xParB * dMW - 3 * mySulfurSpec * dMW + 10000) / dMW;

            double tempFive = (1440 * xParB * dMW - 3 * mySulfurSpec * dMW + 10600) / dMW;
            // The same sign rule as for xParA, applied to xParB, chooses between the 820 and 1440
            // forms.
            if (xParB > 0)
                tempSix = tempFour;
            else
                tempSix = tempFive;

            // tempSix is only capped above. A negative value is absorbed later by the floor on
            // calN.
            if (tempSix > 100) tempSix = 100;

            if (tempThree < 0) tempThree = 0;

            // When tempThree exceeds tempSix, calN becomes 0, and L and the calN terms in M and N
            // drop out.
            calN = tempSix - tempThree;
            if (calN < 0)
                calN = 0;

            #region  H/C and aromatic C content Inference
            // B, C and O are quadratics in raw dBP. They feed the coefficients A, D and E and the
            // hydrogen offsets in G and H.
            double B = 0.968505232 + 9.88564E-05 * dBP + 4.25253E-06 * dBP * dBP;
            double C = 1.0 + 9.999997E-05 * dBP + 1.96504E-06 * dBP * dBP;
            double O = -0.01909991 + 0.0002371977 * dBP + 3.488785E-06 * dBP * dBP;
            double A = (3.5 * B) + 2.0;
            double D = 4.0 * C + 2.0;
            double E = 4 * O;
            double F = (dMW - 2.01588) / 14.02688;
            double G = (dMW - (2.0 - 2.0 * B) * 1.00794) / 14.02688;
            double H = (dMW - (-6.0 * C - 2.0 * O) * 1.00794) / 14.02688;
            double I = G - F;
            double J = H - F;
            // K and L scale F by the two percentages expressed as fractions, e.g. tempThree = 16.5
            // gives K = 0.165*F.
            double K = tempThree / 100 * F;
            double L = calN / 100 * F;
            double M = L * (D - tempThree / 100 * J) + K * (calN / 100 * J - E);
            double N = A * D - I * (calN / 100) * D + I * (tempThree / 100) * E;
            // cN must be assigned before P, because P reads cN. If N is zero, cN becomes infinity
            // or NaN, and that value propagates into cA.
            cN = 100 * M / N;
            double P = cN / 100 * (tempThree / 100) * I + K;
            double Q = (D - J * (tempThree / 100));
            // Q is zero when J*tempThree/100 equals D, which again gives a non-finite cA.
            cA = 100 * P / Q;
            #endregion

            return true;
        }

        /// <summary>
        /// These Blend_ entry points forward their arguments unchanged. Results come back either as
        /// the return value or through the ref parameters.
        /// </summary>
        public double PC_Blend_EstimateSofteningPoint(double viscCP)
        { return Blend_EstimateSofteningPoint(viscCP); }
        public double PC_Blend_EstimateCCR(double CtoHratio) { return Blend_EstimateCCR(CtoHratio); }
        public double PC_Blend_EstimateC5asphaltenes(double ccr) { return Blend_EstimateC5asphaltenes(ccr); }
        public double PC_Blend_sg(double mw, double uopk) { return Blend_sg(mw, uopk); }
        /// <summary>
        /// The raw pointers carry no length, so nHypo is the only count passed with them. The
        /// caller must keep the arrays fixed in memory for the whole call.
        /// </summary>
        public unsafe bool PC_Blend_Whitson(int nHypo, double* molfr, double* dMW, double* dDens, double* dBP,
                                          ref double bulkMW, ref double bulkSG, ref double uopk, double lightetstMW)
        {
            return Blend_Whitson(nHypo, molfr, dMW, dDens, dBP, ref bulkMW, ref bulkSG, ref uopk, lightetstMW);
        }
        public bool PC_Blend_EstimateCloudPt(double dBP, double dSG, ref double dCloudPt)
        { return Blend_EstimateCloudPt(dBP, dSG, ref dCloudPt); }
        public bool PC_Blend_estimatePourPointRiazi(double dVisc38, double dDens, double dMolWt, ref double dPourPt)
        { return Blend_estimatePourPointRiazi(dVisc38, dDens, dMolWt, ref dPourPt); }
        public bool PC_Blend_EstimatePNAbyRiaziRoomi(double dRI, double dSG, ref double xP, ref double xN, ref double xA)
        { return Blend_EstimatePNAbyRiaziRoomi(dRI, dSG, ref xP, ref xN, ref xA); }
        public bool PC_Blend_EstatimateBulkSulphurByRiazi(double dRI, double dMW, double dDen, ref double xS)
        { return Blend_EstatimateBulkSulphurByRiazi(dRI, dMW, dDen, ref xS); }
        #endregion API related methods
        #region  Linear Regression 
        /// <summary>
        /// N is the only count passed with the X and Y pointers. Slope, intercept and correlation
        /// coefficient are returned through the refs.
        /// </summary>
        public unsafe void PC_LineFit1(int N, double* X, double* Y, ref double slope, ref double intercept, ref double corcoeff)
        { LineFit1(N, X, Y, ref slope, ref intercept, ref corcoeff); }
        /// <summary>
        /// numCmp is the only count passed alongside the five component arrays.
        /// </summary>
        public unsafe double PC_xden2(int numCmp, double temp, double pres, double* frac, double* tc, double* pc,
                                      double* vchar, double* wsrk)
        { return xden2(numCmp, temp, pres, frac, tc, pc, vchar, wsrk); }
        /// <summary>
        /// The results come back through the two pointers, not a return value.
        /// </summary>
        public unsafe void PC_costald(double tr, double* vrzero, double* vrsig)
        { costald(tr, vrzero, vrsig); }
        public double PC_ppress(double tr, double omega) { return ppress(tr, omega); }
        public double PC_c1den(double tr) { return c1den(tr); }
        public double PC_satden(double tr, double vchar, double omega) { return satden(tr, vchar, omega); }
        /// <summary>
        /// Forwards to the lower-case pc_fitvisc. Note that theta_a and theta_b are float pointers,
        /// while the other arrays are double.
        /// </summary>
        public unsafe int PC_fitvisc(int visctyp, int newcal, double press, double mw, double tc, double pc,
                                     double vc, int np, double* temp, double* visc, double vchar, double omegasrk,
                                     float* theta_a, float* theta_b, double w)
        { return pc_fitvisc(visctyp, newcal, press, mw, tc, pc, vc, np, temp, visc, vchar, omegasrk, theta_a, theta_b, w); }
        /// <summary>
        /// All inputs are plain doubles for a single component, unlike the pointer-based xden2.
        /// </summary>
        public double PC_xden(double temp, double press, double tc, double pc, double vchar, double omega, double w)
        { return xden(temp, press, tc, pc, vchar, omega, w); }
        #endregion Linear Regression
        #region PropCalculator Mapping
        /// <summary>
        /// Maps onto SetOptionsNew, passing the arguments in the same order.
        /// </summary>
        public void PC_SetOptions(double IBP, double FBP, int DistOp, int CurFit, int D86Option)
        { SetOptionsNew(IBP, FBP, DistOp, CurFit, D86Option); }
        /// <summary>
        /// Converts kelvin to Fahrenheit and then takes exp(0.03*F). For example, 300 K gives 80.33
        /// °F and an index of about 11.13. A FEMPTY input returns FEMPTY.
        /// </summary>
        public double PC_PourPointIndex2(double PourPointInK)
        {
            double PourPointIndex = FEMPTY;
            double PourPointInF;
            if (PourPointInK != FEMPTY)
            {
                PourPointInF = PourPointInK * 1.8 - 459.67;
                PourPointIndex = Math.Exp(PourPointInF * 0.03);
            }
            return PourPointIndex;
        }
        /// <summary>
        /// This inverts the method above: ln(11.13)/0.03 = 80.33 °F, and (80.33 - 32)/1.8 + 273.15
        /// gives back 300 K.
        /// </summary>
        public double PC_PourPointFromIndex2Mix(double PourPointIndexInF)
        {
            double PourPointInF;
            double PourPointInK = FEMPTY;
            if (PourPointIndexInF != FEMPTY)
            {
                PourPointInF = Math.Log(PourPointIndexInF, Math.E) / 0.03;
                PourPointInK = (PourPointInF - 32) / 1.8 + 273.15;
            }
            return PourPointInK;
        }

        /// <summary>
        /// Kelvin times 1.8 gives Rankine. For example, 300 K becomes 540 R, so 0.9^22.22 * 10000
        /// gives an index of about 962.
        /// </summary>
        public double PC_PourPointIndex3(double PourPointInK)
        {
            double PourPointInR;
            double PourPointIndex = FEMPTY;
            if (PourPointInK != FEMPTY)
            {
                PourPointInR = PourPointInK * 1.8;
                PourPointIndex = Math.Pow(PourPointInR / 600, 22.22222222222222) * 10000;
            }
            return PourPointIndex;
        }
        /// <summary>
        /// The exponent 0.045 is the reciprocal of 22.222…, so applying this after
        /// PC_PourPointIndex3 returns the original temperature. Dividing by 1.8 needs no offset
        /// because both scales start at absolute zero.
        /// </summary>
        public double PC_PourPointFromIndex3Mix(double PourPointIndexInR)
        {
            double PourPointInR;
            double PourPointInK = FEMPTY;
            if (PourPointIndexInR != FEMPTY)
            {
                PourPointInR = Math.Pow(PourPointIndexInR / 10000, 0.045) * 600;
                PourPointInK = PourPointInR / 1.8;
            }
            return PourPointInK;
        }

        /// <summary>
        /// This uses the same form as the pour point index, but with exponent 16.7. For example,
        /// 300 K becomes 540 R, and 0.9^16.7 * 10000 gives about 1722.
        /// </summary>
        public double PC_CloudPointIndex3(double CloudPointInK)
        {
            double CloudPointInR;
            double CloudPointIndex = FEMPTY;
            if (CloudPointInK != FEMPTY)
            {
                CloudPointInR = CloudPointInK * 1.8;
                CloudPointIndex = Math.Pow(CloudPointInR / 600, 16.7) * 10000;
            }
            return CloudPointIndex;
        }
        /// <summary>
        /// 0.0598802… equals 1/16.7, which undoes the power applied in PC_CloudPointIndex3.
        /// </summary>
        public double PC_CloudPointFromIndex3Mix(double CloudPointIndexInR)
        {
            double CloudPointInR;
            double CloudPointInK = FEMPTY;
            if (CloudPointIndexInR != FEMPTY)
            {
                CloudPointInR = Math.Pow(CloudPointIndexInR / 10000, 0.059880239520958084) * 600;
                CloudPointInK = CloudPointInR / 1.8;
            }
            return CloudPointInK;
        }

        /// <summary>
        /// The index is the reciprocal, so blending indexes averages reciprocals. A smoke point of
        /// zero gives positive infinity, which is returned as is.
        /// </summary>
        public double PC_SmokePointIndex(double SmokePoint)
        {
            double SmokePointIndex = FEMPTY;
            if (SmokePoint != FEMPTY)
            {
                SmokePointIndex = 1 / SmokePoint;
            }
            return SmokePointIndex;
        }
        /// <summary>
        /// This applies the same reciprocal as PC_SmokePointIndex, so one call undoes the other.
        /// </summary>
        public double PC_SmokePointFromIndexMix(double SmokePointIndex)
        {
            double SmokePoint = FEMPTY;
            if (SmokePointIndex != FEMPTY)
            {
                SmokePoint = 1 / SmokePointIndex;
            }
            return SmokePoint;
        }
        /// <summary>
        /// Uses base 2.718 rather than Math.E. For example, -40 °C gives an exponent of 0.8948 and
        /// an index of about 2.45.
        /// </summary>
        public double PC_FreezePointIndex2(double FreezePointInC)
        {
            double FreezePointIndex = FEMPTY;
            if (FreezePointInC != FEMPTY)
            {
                FreezePointIndex = Math.Pow(2.718, (0.06548 * FreezePointInC + 3.514));
            }
            return FreezePointIndex;
        }
        /// <summary>
        /// Dividing the natural log by ln(2.718) undoes the base-2.718 power. The local named
        /// FreezePointIndex actually holds the recovered temperature.
        /// </summary>
        public double PC_FreezePointFromIndex2Mix(double FreezePointIndexInC)
        {
            double FreezePointIndex = FEMPTY;
            if (FreezePointIndexInC != FEMPTY)
            {
                FreezePointIndex = (Math.Log(FreezePointIndexInC, Math.E) / Math.Log(2.718, Math.E) -
                                    3.514) / 0.06548;
            }
            return FreezePointIndex;
        }
        /// <summary>
        /// Takes a double natural log of viscosity plus 0.8. For example, 10 gives ln(10.8) =
        /// 2.3795 and then ln(2.3795) = 0.867. Inputs of 0.2 or less make the inner log
        /// non-positive, and the result is returned unchecked.
        /// </summary>
        public double PC_ViscosityIndex3(double ViscIncSt)
        {
            double ViscIndex = FEMPTY;
            if (ViscIncSt != FEMPTY)
            {
                ViscIndex = Math.Log(Math.Log(ViscIncSt + 0.8, Math.E), Math.E);
            }
            return ViscIndex;
        }
        /// <summary>
        /// Reverses the transform: exp(exp(0.867)) - 0.8 gives back 10. A large index overflows to
        /// infinity, and infinite or NaN results are returned as FEMPTY.
        /// </summary>
        public double PC_ViscosityFromIndex3Mix(double ViscIndex)
        {
            double ViscIncSt = FEMPTY;
            if (ViscIndex != FEMPTY)
            {
                ViscIncSt = Math.Exp(Math.Exp(ViscIndex)) - 0.8;
            }
            return (double.IsInfinity(ViscIncSt) || double.IsNaN(ViscIncSt)) ? FEMPTY : ViscIncSt;
        }
        /// <summary>
        /// Results come back through the RVP pointer and the two character buffers, so the caller
        /// provides writable memory for all three.
        /// </summary>
        public unsafe void PC_Calc_API_5B1_1(double m_TVPinPsia, double* RVP, double SqrtS, double RefTempInR,
                                             char* szMsg, char* szPhaseName)
        {
            _pc_Calc_API_5B1_1(m_TVPinPsia, RVP, SqrtS, RefTempInR, szMsg, szPhaseName);
        }
        /// <summary>
        /// The calculated value, an error flag and a second value are written through the three
        /// pointers.
        /// </summary>
        public unsafe void PC_Calc_API_5B1_1TVP(double RefTempInR, double RVP, double SqrtS, double* CalcTV,
                                                bool* m_bf_df_Error, double* m_df)
        {
            _pc_Calc_API_5B1_1TVP(RefTempInR, RVP, SqrtS, CalcTV, m_bf_df_Error, m_df);
        }
        /// <summary>
        /// Fits RVP in kPa from TVP in kPa, using three regimes of a log fit computed in psia. A
        /// FEMPTY input returns FEMPTY.
        /// </summary>
        public double PC_Aspen_API_RVP(double TVPInkPa)
        {
            double dd_dd2 = FEMPTY;
            const double aa = -0.4395868;
            const double bb2 = 0.9906399;
            const double bb = 2.002661;
            const double cc = -1.038536;
            const double dd = 0.5274879;
            const double ee = -0.1417000;
            const double ee2 = -0.4283927;
            const double ff = 0.01482379;
            const double gg = -0.02458164797547949;
            const double hh = 0.09930322090404556;
            const double cc_cc2 = 6894.7573;
            const double ll = 1.2808728;
            if (TVPInkPa == FEMPTY) return dd_dd2;
            // Multiplying by 1000 and dividing by 6894.7573 converts kPa to psia, so ddd is TVP in
            // psia.
            double ddd = 1000 * TVPInkPa / cc_cc2; // calculate the x in the poly nomial
            double xx = Math.Log(ddd);
            // Above 25 psia a linear-in-log form is used. For example, 344.74 kPa is 50 psia,
            // giving an exponent of -0.4284 + 3.912*0.99064 = 3.447, which yields 31.41 psia or
            // about 216.5 kPa.
            if (ddd <= 25)
            {
                // Between the threshold ll and 25 psia, a fifth-order polynomial in ln(psia) is
                // evaluated in nested form. Below ll, a linear-in-log form is used instead.
                if (ddd >= ll)
                    dd_dd2 = cc_cc2 * Math.Exp(aa + xx * (bb + xx * (cc + xx * (dd + xx * (ee + xx * ff))))) / 1000;
                else
                    dd_dd2 = cc_cc2 * Math.Exp(gg + xx * hh) / 1000;
            }
            else
            {
                dd_dd2 = cc_cc2 * Math.Exp(ee2 + xx * bb2) / 1000;
            }
            // The result is clamped to TVP only when it exceeds both 2070 kPa and TVP. Below 2070,
            // a result above TVP is left as computed.
            if (dd_dd2 > 2070)
                if (dd_dd2 > TVPInkPa)
                    dd_dd2 = TVPInkPa; // RVP can not be bigger than TVP
            return dd_dd2;
        }

        /// <summary>
        /// Unlike the index methods, this has no FEMPTY check, so sentinel inputs flow straight
        /// into Math.Pow.
        /// </summary>
        public double PC_Aspen_estimatePourPoint(double dVisc38, double dDens, double dMolWt)
        {
            double dPourPt = FEMPTY;
            double x, y;
            x = 0.61235 - 0.47367 * dDens;
            y = 0.310331 - 0.32834 * dDens;
            // The floors bind when dDens exceeds about 0.915 for y, and about 1.29 for x. For
            // example, dDens = 0.9 gives x = 0.186 and y = 0.0148, both unchanged.
            if (y < 0.01) y = 0.01;
            if (x < 0.001) x = 0.001;

            dPourPt = 130.47 * (Math.Pow(dDens, 2.970566) * Math.Pow(dMolWt, x) * Math.Pow(dVisc38, y));
            return dPourPt;
        }
        /// <summary>
        /// Each accessor that follows passes iKey first, so all calls for one data set must use the
        /// same key.
        /// </summary>
        public long PC_CreateViscHandler() { return CreateViscHandler(); }
        public void PC_SetNumbComp(int iKey, int tot) { SetNumbComp(iKey, tot); }
        public int PC_GetNumbComp(int iKey) { return GetNumbComp(iKey); }
        public void PC_SetNumbHypoComp(int iKey, int tot) { SetNumbHypoComp(iKey, tot); }
        public int PC_GetNumbHypoComp(int iKey) { return GetNumbHypoComp(iKey); }
        public void PC_SetDCompBPs(int iKey, int index, double val) { SetDCompBPs(iKey, index, val); }
        public void PC_SetImap(int iKey, int index, double val) { SetImap(iKey, index, val); }
        public void PC_SetTypeHc(int iKey, int index, bool val) { SetTypeHc(iKey, index, val); }
        /// <summary>
        /// These setters take float values, so double data is narrowed before storage.
        /// </summary>
        public void PC_SetMw(int iKey, int index, float val) { SetMw(iKey, index, val); }
        public void PC_SetLiqDen(int iKey, int index, float val) { SetLiqDen(iKey, index, val); }
        public void PC_SetBoil(int iKey, int index, float val) { SetBoil(iKey, index, val); }
        public void PC_SetTc(int iKey, int index, float val) { SetTc(iKey, index, val); }
        public void PC_SetPc(int iKey, int index, float val) { SetPc(iKey, index, val); }
        public void PC_SetVc(int iKey, int index, float val) { SetVc(iKey, index, val); }
        public void PC_SetOmega(int iKey, int index, float val) { SetOmega(iKey, index, val); }
        public void PC_SetVchar(int iKey, int index, float val) { SetVchar(iKey, index, val); }
        public void PC_SetWsrk(int iKey, int index, float val) { SetWsrk(iKey, index, val); }
        public void PC_SetThetaA(int iKey, int index, float val) { SetThetaA(iKey, index, val); }
        public void PC_SetThetaB(int iKey, int index, float val) { SetThetaB(iKey, index, val); }
        public void PC_SetVsdata(int iKey, int index, float val) { SetVsdata(iKey, index, val); }
        /// <summary>
        /// The pointer overloads return whole arrays, while the overloads with an index return a
        /// single element.
        /// </summary>
        public unsafe double* PC_GetCpvVisc38(int iKey) { return GetCpvVisc38(iKey); }
        public unsafe double* PC_GetCpvVisc50(int iKey) { return GetCpvVisc50(iKey); }
        public unsafe double* PC_GetCpvVisc60(int iKey) { return GetCpvVisc60(iKey); }
        public unsafe double* PC_GetCpvVisc100(int iKey) { return GetCpvVisc100(iKey); }
        public double PC_GetCpvVisc38(int iKey, int index) { return GetCpvVisc38(iKey, index); }
        public double PC_GetCpvVisc50(int iKey, int index) { return GetCpvVisc50(iKey, index); }
        public double PC_GetCpvVisc60(int iKey, int index) { return GetCpvVisc60(iKey, index); }
        public double PC_GetCpvVisc100(int iKey, int index) { return GetCpvVisc100(iKey, index); }
        public double PC_GetThetaA(int iKey, int index) { return GetThetaA(iKey, index); }
        public double PC_GetThetaB(int iKey, int index) { return GetThetaB(iKey, index); }
        public int PC_IsHypo(int iKey, int index) { return IsHypo(iKey, index); }
        public void PC_SetIsHypo(int iKey, int index, int value) { SetIsHypo(iKey, index, value); }
        public void PC_SetIsAspenProp(int iKey, bool flag) { SetIsAspenProp(iKey, flag); }
        public int PC_GetNHypoCurves(int iKey) { return GetNHypoCurves(iKey); }
        public bool PC_IsKinVisc(int iKey) { return IsKinVisc(iKey); }
        /// <summary>
        /// hypoViscCurve is a pointer to pointers, so it receives one row per curve. Boiling points
        /// are written through hypBP.
        /// </summary>
        public unsafe void PC_GetHypoViscCrvsAndBP(int iKey, double** hypoViscCurve, double* hypBP)
        { GetHypoViscCrvsAndBP(iKey, hypoViscCurve, hypBP); }
        public unsafe double* PC_GetHypoTempCrvs(int iKey) { return GetHypoTempCrvs(iKey); }
        public int PC_GetNumbBulkPts(int iKey) { return GetNumbBulkPts(iKey); }
        public unsafe double* PC_GetBulkTemp(int iKey) { return GetBulkTemp(iKey); }
        public unsafe double* PC_GetBulkValues(int iKey) { return GetBulkValues(iKey); }
        public unsafe double* PC_GetCalcBulkValues(int iKey) { return GetCalcBulkValues(iKey); }
        /// <summary>
        /// These mixture properties take the mole fractions as a bare pointer. The component count
        /// comes from the data stored under iKey.
        /// </summary>
        public unsafe double PC_LiquidMolarDensity(int iKey, double myT, double myP, double* molFrac)
        { return LiquidMolarDensity(iKey, myT, myP, molFrac); }
        public unsafe double PC_LiquidViscosity(int iKey, double myT, double myP, double* molFrac)
        { return LiquidViscosity(iKey, myT, myP, molFrac); }
        public unsafe double PC_LiquidMassDensity(int iKey, double myT, double myP, double* molFrac)
        { return LiquidMassDensity(iKey, myT, myP, molFrac); }
        public unsafe double PC_MolecularWeight(int iKey, double* molFrac) { return MolecularWeight(iKey, molFrac); }
        public unsafe double PC_LiquidKinematicViscosity(int iKey, double myT, double myP, double* molFrac)
        { return LiquidKinematicViscosity(iKey, myT, myP, molFrac); }
        /// <summary>
        /// These calls forward curve counts, bulk points and individual curves for iKey.
        /// CharacterizeViscosity acts on what has been stored.
        /// </summary>
        public void PC_SetNcurves(int iKey, int nCurves) { SetNcurves(iKey, nCurves); }
        public bool PC_InitializeMyCurves(int iKey, int nCurves) { return InitializeMyCurves(iKey, nCurves); }
        public unsafe bool PC_SetMyBulkValues(int iKey, int nPts, double* myCrvTemp, double* myBulkValues)
        { return SetMyBulkValues(iKey, nPts, myCrvTemp, myBulkValues); }
        public unsafe bool PC_SetOneCurve(int iKey, int iCrv, int npts, double myTemp, double* myVcrv, double* myTcrv)
        { return SetOneCurve(iKey, iCrv, npts, myTemp, myVcrv, myTcrv); }
        public bool PC_CharacterizeViscosity(int iKey) { return CharacterizeViscosity(iKey); }
        public double PC_EstimateRefractIdx(double rBoilTempVal, double rLiqDenVal, double rMolWeightVal)
        { return EstimateRefractIdx(rBoilTempVal, rLiqDenVal, rMolWeightVal); }
        /// <summary>
        /// The four arrays carry no lengths, so their sizes are whatever estimate_octane expects.
        /// </summary>
        public unsafe double PC_estimate_octane(double* d86crv, double* parafin, double* napthene, double* aromatic)
        { return estimate_octane(d86crv, parafin, napthene, aromatic); }
        public unsafe void PC_CorrectExtrapolation(double* yTemp, int inpLower, int inpUpper, int totalNum,
                                                    double min, double max)
        { CorrectExtrapolation(yTemp, inpLower, inpUpper, totalNum, min, max); }
        public double PC_MonClear(double RONClear, double StdLiqDensitySI)
        { return MonClear(RONClear, StdLiqDensitySI); }
        /// <summary>
        /// This and the Newton-Raphson calls below each repeat the same bitness test, so a process
        /// always uses one set of entry points.
        /// </summary>
        public unsafe void PC_InitializeNRsolver(int numVars, int nIndepVars, double* xIndepVars, double* objfun)
        {
            if (Environment.Is64BitProcess)
                Afam_InitializeNRsolver64(numVars, nIndepVars, xIndepVars, objfun);
            else
                Afam_InitializeNRsolver32(numVars, nIndepVars, xIndepVars, objfun);
        }
        /// <summary>
        /// An exception from the Jacobian call is caught, shown to the user and not rethrown, so
        /// the caller continues with FJac as it was left.
        /// </summary>
        public unsafe void PC_ComputeJacobian(double* X, double** FJac)
        {
            try
            {
                if (Environment.Is64BitProcess) ComputeJacobian64(X, FJac);
                else ComputeJacobian32(X, FJac);
            }
            catch (Exception ex)
            {
                string str1 = "Wrapper.PC_ComputeRHS";
                // This reads X[0], X[1] and a 2x2 block of FJac, so building the message assumes
                // at least two variables.
                string str2 = string.Format("  {0:F6}", *X) + string.Format("  {0:F6}", X[1]);
                string str3 = string.Format("  {0:F6}", FJac[0][0]) + string.Format("  {0:F6}", FJac[0][1]) +
                              string.Format("  {0:F6}", FJac[1][0]) + string.Format("  {0:F6}", FJac[1][1]);
                // Two message boxes block the calling thread: first the values, then the stack
                // trace and messages.
                MessageBox.Show(str1 + "\n" + str2 + "\n" + str3);
                MessageBox.Show(ex.StackTrace + "\n Message:" + ex.Message +
                                (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }
        public unsafe void PC_ComputeRHS(double* X, double* Fvec)
        {
            if (Environment.Is64BitProcess) ComputeRHS64(X, Fvec);
            else ComputeRHS32(X, Fvec);
        }
        /// <summary>
        /// Returns true whatever the delta computation does, so this flag carries no status.
        /// </summary>
        public unsafe bool PC_ComputeNewDelta(double** FJac, double* Fvec, double* dx)
        {
            if (Environment.Is64BitProcess) ComputeNewDelta64(FJac, Fvec, dx);
            else ComputeNewDelta32(FJac, Fvec, dx);
            return true;
        }
        /// <summary>
        /// The two delegates are handed to the entry point matching the process bitness.
        /// </summary>
        public void PC_SetCallbacks(NewIndepVars cbni, ObjectiveFunction cbof)
        {
            if (Environment.Is64BitProcess) SetCallbacks64(cbni, cbof);
            else SetCallbacks32(cbni, cbof);
        }
        #endregion PropCalculator Mapping
        #region PropertyCorrelations Methods
        /// <summary>
        /// The boiling point is capped at 2273.15 K first. Every method value, including unknown
        /// ones, goes to PC_mw_twu.
        /// </summary>
        public double PC_mw(double boilinK, double liqden, int method)
        {
            if (boilinK >= 2273.15) boilinK = 2273.15;
            double MW = FEMPTY;
            switch (method)
            {
                case 0:
                    MW = PC_mw_twu(boilinK, liqden);
                    break;
                case 1:
                    MW = PC_mw_twu(boilinK, liqden);
                    break;
                default:
                    MW = PC_mw_twu(boilinK, liqden);
                    break;
            }
            return MW;
        }
        /// <summary>
        /// Chooses a correlation by the Fahrenheit boiling point. For example, 340 K is 152.3 °F,
        /// which uses mw_bergman, while 400 K is 260.3 °F, which uses mw_lee_kesler.
        /// </summary>
        public double PC_mw_hysysDefault(double boilinK, double liqden)
        {
            double MW = FEMPTY;
            double boillinF = boilinK * 1.8 - 459.67;
            if (boillinF < 155) MW = mw_bergman(boilinK);
            else
            {
                // Only the mw_lee_kesler branch rescales liqden by 0.00098907*NBS_RO60 before use.
                double dens = 0.00098907 * liqden * NBS_RO60;
                MW = mw_lee_kesler(boilinK, dens);
            }
            return MW;
        }
        /// <summary>
        /// The correlation wrappers from here to the end forward their arguments unchanged to the
        /// same-named routines.
        /// </summary>
        public double PC_mw_api(double boil, double liqden) { return mw_api(boil, liqden); }
        public double PC_mw_aspen_least_squares(double boil) { return mw_aspen_least_squares(boil); }
        public double PC_mw_aspen(double boil, double liqden) { return mw_aspen(boil, liqden); }
        public double PC_mw_bergman(double boil) { return mw_bergman(boil); }
        public double PC_mw_hariu_sage(double boil, double liqden) { return mw_hariu_sage(boil, liqden); }
        public double PC_mw_katz_firoozabadi(double boil) { return mw_katz_firoozabadi(boil); }
        public double PC_mw_katz_nokay(double boil, double liqden) { return mw_katz_nokay(boil, liqden); }
        public double PC_mw_lee_kesler(double boil, double liqden) { return mw_lee_kesler(boil, liqden); }
        public double PC_mw_pennstate(double boil, double liqden) { return mw_pennstate(boil, liqden); }
        public double PC_mw_riazi_daubert(double boil, double liqden) { return mw_riazi_daubert(boil, liqden); }
        public double PC_mw_robinson_peng(double boil, double liqden) { return mw_robinson_peng(boil, liqden); }
        public double PC_mw_twu(double boil, double liqden) { return mw_twu(boil, liqden); }
        public double PC_mw_whitson(double boil, double liqden) { return mw_whitson(boil, liqden); }
        public double PC_nbp_hysim_default(double molw, double liqden) { return nbp_hysim_default(molw, liqden); }
        public double PC_pc_aspen(double boil, double liqden) { return pc_aspen(boil, liqden); }
        public double PC_pc_bergman(double boil, double liqden, double molw) { return pc_bergman(boil, liqden, molw); }
        public double PC_pc_cavett(double boil, double liqden) { return pc_cavett(boil, liqden); }
        public double PC_pc_edmister(double boil, double liqden, double molw)
        { return pc_edmister(boil, liqden, molw); }
        public double PC_pc_lee_kesler(double boil, double liqden) { return pc_lee_kesler(boil, liqden); }
        public double PC_pc_lydersen(double boil, double liqden, double molw)
        { return pc_lydersen(boil, liqden, molw); }
        public double PC_pc_mathur(double molw) { return pc_mathur(molw); }
        public double PC_pc_pennstate(double boil, double liqden) { return pc_pennstate(boil, liqden); }
        public double PC_pc_riazi_daubert(double boil, double liqden) { return pc_riazi_daubert(boil, liqden); }
        public double PC_pc_rowe(double boil, double liqden, double molw) { return pc_rowe(boil, liqden, molw); }
        public double PC_pc_standing(double liqden, double molw) { return pc_standing(liqden, molw); }
        public double PC_pc_twu(double boil, double liqden) { return pc_twu(boil, liqden); }
        public double PC_tc_aspen(double boil, double liqden) { return tc_aspen(boil, liqden); }
        public double PC_tc_bergman(double boil, double liqden, double molw) { return tc_bergman(boil, liqden, molw); }
        public double PC_tc_cavett(double boil, double liqden) { return tc_cavett(boil, liqden); }
        public double PC_tc_chen_hu(double boil, double molw) { return tc_chen_hu(boil, molw); }
        public double PC_tc_eaton_porter(double boil, double liqden) { return tc_eaton_porter(boil, liqden); }
        public double PC_tc_edmister(double boil, double liqden, double molw, double pc)
        { return tc_edmister(boil, liqden, molw, pc); }
        public double PC_tc_lee_kesler(double boil, double liqden) { return tc_lee_kesler(boil, liqden); }
        public double PC_tc_mathur(double molw) { return tc_mathur(molw); }
        public double PC_tc_meissner_redding(double boil) { return tc_meissner_redding(boil); }
        public double PC_tc_nokay(double boil, double liqden) { return tc_nokay(boil, liqden); }
        public double PC_tc_penn_state(double boil, double liqden) { return tc_penn_state(boil, liqden); }
        public double PC_tc_riazi(double boil, double liqden) { return tc_riazi(boil, liqden); }
        public double PC_tc_roess(double boil, double liqden) { return tc_roess(boil, liqden); }
        public double PC_tc_rowe(double molw) { return tc_rowe(molw); }
        public double PC_tc_spencer_daubert(double boil, double liqden, double molw)
        { return tc_spencer_daubert(boil, liqden, molw); }
        public double PC_tc_standing(double liqden, double molw) { return tc_standing(liqden, molw); }
        public double PC_tc_twu(double boil, double liqden) { return tc_twu(boil, liqden); }
        public double PC_vc_pitzer(double pc, double tc, double w) { return vc_pitzer(pc, tc, w); }
        public double PC_vc_twu(double boil, double liqden) { return vc_twu(boil, liqden); }
        public double PC_sg_bergman_pna(double boil, double molw) { return sg_bergman_pna(boil, molw); }
        public double PC_sg_bergman(double boil) { return sg_bergman(boil); }
        public double PC_sg_chueh_prausnitz(double t, double tc, double w, double vc, double molw)
        { return sg_chueh_prausnitz(t, tc, w, vc, molw); }
        public double PC_sg_gunn_yamada(double t, double tc, double pc, double w, double molw)
        { return sg_gunn_yamada(t, tc, pc, w, molw); }
        public double PC_sg_hariu_sage(double boil, double molw) { return sg_hariu_sage(boil, molw); }
        public double PC_sg_katz_firoozabadi(double boil) { return sg_katz_firoozabadi(boil); }
        public double PC_sg_lee_kesler(double boil) { return sg_lee_kesler(boil); }
        public double PC_sg_whitson(double boil, double molw) { return sg_whitson(boil, molw); }
        public double PC_sg_yarbourough(double molw) { return sg_yarbourough(molw); }
        public double PC_sg_yen_woods(double t, double tc, double pc, double vc, double molw)
        { return sg_yen_woods(t, tc, pc, vc, molw); }
        public double PC_w_bergman(double boil, double liqden, double molw)
        { return w_bergman(boil, liqden, molw); }
        public double PC_w_edmister(double boil, double liqden, double molw, double pc, double tc)
        { return w_edmister(boil, liqden, molw, pc, tc); }
        public double PC_w_lee_kesler(double boil, double liqden, double molw, double pc, double tc)
        { return w_lee_kesler(boil, liqden, molw, pc, tc); }
        public double PC_w_pitzer_curl(double tc, double pc, double vc) { return w_pitzer_curl(tc, pc, vc); }
        public double PC_w_definition(double tc, double pc, double a, double b,
                                      double c, double d, double e, double f)
        { return w_definition(tc, pc, a, b, c, d, e, f); }
        public double PC_w_robinson_peng(double boil, double liqden, double molw)
        { return w_robinson_peng(boil, liqden, molw); }
        public double PC_w_twu(double boil, double pc, double tc, double liqden)
        { return w_twu(boil, pc, tc, liqden); }
        /// <summary>
        /// Returns the fitted value directly, and this fit uses no pointers.
        /// </summary>
        public double PC_fitvchar(double liqden, double omega, double mw, double tc, double pc,
                                  double tboil, double w)
        { return fitvchar(liqden, omega, mw, tc, pc, tboil, w); }
        // Viscosity 
        public unsafe int PC_comvis(int inv, double px, int cmpt, double bpn, double density, double wn,
                                    double mwn, double tcn, double pcn, double vcn, int np,
                                    double* yvis, double* tin, int calvis, double charv, double wsrk)
        {
            // np is the only count given for the yvis and tin arrays.
            return comvis(inv, px, cmpt, bpn, density, wn, mwn, tcn, pcn, vcn, np, yvis, tin, calvis, charv, wsrk);
        }
        public double PC_nbsvisc(double tx, double wn, double mwn, double tcn, double pcn, double vcn, double dx)
        { return nbsvisc(tx, wn, mwn, tcn, pcn, vcn, dx); }
        /// <summary>
        /// Results come back through aterm and bterm, while the int return value comes from twuvis.
        /// </summary>
        public unsafe int PC_twuvis(double* aterm, double* bterm, double apin, double bpn)
        { return twuvis(aterm, bterm, apin, bpn); }
        public double PC_chemvis(double tin, double wn, double mwn, double tcn, double pcn)
        { return chemvis(tin, wn, mwn, tcn, pcn); }
        //Thermodynamics
        public unsafe int PC_cubeq(double* z, double* b)
        { return cubeq(z, b); }
        public unsafe int PC_CalculatePropFromAFAM(int Ncomp, double* tc, double* pc, double* vc, double* w,
                                                   double* molw, double* boil, double* liqden, double* wsrk,
                                                   double* vchar, double* theta_A, double* theta_B, int* HYSYSID,
                                                   int PhaseId, int PropId, double Temp, double Pres, double* X,
                                                   double* prop)
        {
            // Ncomp is the only count passed for the component arrays and X. The result is written
            // through prop.
            return CalculatePropFromAFAM(Ncomp, tc, pc, vc, w, molw, boil, liqden, wsrk,
                                         vchar, theta_A, theta_B, HYSYSID, PhaseId, PropId, Temp, Pres, X, prop);
        }
        #endregion PropertyCorrelations Methods
    }
}
