/*
 * Stand-in for AFAMPropCalculator.dll: blending indices, fuel properties and bulk correlations.
 * Externs served (006 Infrastructure/PropCalculatorWrapper/PropCalculatorWrapper.cs; Healy_RONMON also declared in
 * AFAMBlend/HYSYS_Blend/PropCalculatorWrapper.cs):
 *   AnilinePointIndex1, AnilinePointFromIndex1Mix, CloudPointIndex1, CloudPointFromIndex1Mix, CloudPointIndex2,
 *   CloudPointFromIndex2Mix, FreezePointIndex1,
 *   FreezePointFromIndex1Mix, PourPointIndex1, PourPointFromIndex1Mix, FlashPointIndex1, FlashPointFromIndex1Mix,
 *   RVPIndex1, RVPFromIndex1Mix, Blend_ViscosityIndex1, Blend_ViscosityFromIndex1Mix, Blend_ViscosityIndex2,
 *   Blend_ViscosityFromIndex2Mix, Blend_FreezePoint, PourPointMix1, PourPointMix2, FlashPointMix1, CloudPointMix1,
 *   CloudPointMix2, RVPMix1, Blend_SmokePointMix1, Healy_RONMON, estimate_octane, MonClear,
 *   Blend_CetaneIndexD976, Blend_CetaneIndexD976_2, Blend_CetaneIndexD976_3, Blend_CetaneIndexD4737,
 *   Blend_TwuVisc, Blend_APIVisc, Blend_estimateCtoHRatio, Blend_uopk, Blend_mw, Blend_sg, Blend_Whitson,
 *   Blend_whitson_convg, EstimateRefractIdx, Blend_EstimateNaphthenicByNDM, Blend_EstimatePNAbyRiaziRoomi,
 *   Blend_EstatimateBulkSulphurByRiazi, Blend_EstimateCloudPt, Blend_estimatePourPointRiazi,
 *   Blend_EstimateSofteningPoint, Blend_EstimateCCR, Blend_EstimateC5asphaltenes,
 *   _pc_Calc_API_5B1_1 (_pc_Calc_API_5B1_1@36), _pc_Calc_API_5B1_1TVP (_pc_Calc_API_5B1_1TVP@36)
 * Temperatures in K, viscosities in cSt, densities in kg/m3 (a value below 5 is taken as a specific gravity).
 * An empty input (-32767) gives an empty result.
 */
#include <string.h>
#include "afam.h"

static double sgOf(double d) { return d > 5 ? d / 999.016 : d; }

/* Index blending: Hu and Burns (1970) power laws for cold properties, Wickey-Chittenden for the flash point. */
static double powIdx(double tK, double e) { return tK == FEMPTY || tK <= 0 ? FEMPTY : pow(tK * 1.8 / 1000, e); }
static double powInv(double bi, double e) { return bi == FEMPTY || bi <= 0 ? FEMPTY : 1000 * pow(bi, 1 / e) / 1.8; }

/* Proprietary index: plain formula, the aniline point blends linearly by volume. */
double AnilinePointIndex1(double AnilinePoint) { return AnilinePoint; }
double AnilinePointFromIndex1Mix(double AnilinePointIdx1Mix) { return AnilinePointIdx1Mix; }
double CloudPointIndex1(double CloudPointIndex) { return powIdx(CloudPointIndex, 1 / 0.05); }
double CloudPointFromIndex1Mix(double CloudPointIdx1Mix) { return powInv(CloudPointIdx1Mix, 1 / 0.05); }
double FreezePointIndex1(double FreezePoint) { return powIdx(FreezePoint, 1 / 0.05); }
double FreezePointFromIndex1Mix(double FreezePointIdx1Mix) { return powInv(FreezePointIdx1Mix, 1 / 0.05); }
double PourPointIndex1(double pp) { return powIdx(pp, 1 / 0.08); }
double PourPointFromIndex1Mix(double pp) { return powInv(pp, 1 / 0.08); }
double FlashPointIndex1(double fp) { return fp == FEMPTY || fp <= 42.6 ? FEMPTY : pow(10, -6.1188 + 2414 / (fp - 42.6)); }
double FlashPointFromIndex1Mix(double fp) { return fp == FEMPTY || fp <= 0 ? FEMPTY : 42.6 + 2414 / (log10(fp) + 6.1188); }
/* Chevron RVP index RVP^1.25 (independent of the pressure unit). */
double RVPIndex1(double rvp) { return rvp == FEMPTY || rvp < 0 ? FEMPTY : pow(rvp, 1.25); }
double RVPFromIndex1Mix(double rvp) { return rvp == FEMPTY || rvp < 0 ? FEMPTY : pow(rvp, 0.8); }
/* Refutas viscosity blending number. */
double Blend_ViscosityIndex1(double Visc) { return Visc == FEMPTY || Visc <= 0.2 ? FEMPTY : 14.534 * log(log(Visc + 0.8)) + 10.975; }
double Blend_ViscosityFromIndex1Mix(double ViscMix) { return ViscMix == FEMPTY ? FEMPTY : exp(exp((ViscMix - 10.975) / 14.534)) - 0.8; }
/* Chevron viscosity blending index ln(v) / ln(1000 v). */
double Blend_ViscosityIndex2(double Visc) { return Visc == FEMPTY || Visc <= 0.001 ? FEMPTY : log(Visc) / log(1000 * Visc); }
double Blend_ViscosityFromIndex2Mix(double ViscMix) { return ViscMix == FEMPTY || ViscMix >= 1 ? FEMPTY : exp(log(1000.0) * ViscMix / (1 - ViscMix)); }

/* Volume-weighted mean of index(value), turned back; empty values are left out. */
static double mix(const double *v, const double *x, int n, double (*idx)(double), double (*inv)(double))
{
    double s = 0, w = 0;
    for (int i = 0; i < n; i++) {
        double b = x[i] == FEMPTY ? FEMPTY : idx(x[i]);
        if (b == FEMPTY || v[i] <= 0) continue;
        s += v[i] * b; w += v[i];
    }
    return w > 0 ? inv(s / w) : FEMPTY;
}

/* Pour point index 2 exp(0.03 T[F]) and cloud point index 2 (T[R]/600)^16.7, as the managed PC_*Index2/3. */
static double pp2(double t) { return exp(0.03 * K2F(t)); }
static double pp2i(double b) { return F2K(log(b) / 0.03); }
static double cp2(double t) { return pow(t * 1.8 / 600, 16.7); }
static double cp2i(double b) { return pow(b, 1 / 16.7) * 600 / 1.8; }
static double sp(double s) { return s > 0 ? 1 / s : FEMPTY; }

double CloudPointIndex2(double CloudPointIndex) { return CloudPointIndex == FEMPTY || CloudPointIndex <= 0 ? FEMPTY : cp2(CloudPointIndex); }
double CloudPointFromIndex2Mix(double CloudPointIdx2Mix) { return CloudPointIdx2Mix == FEMPTY || CloudPointIdx2Mix <= 0 ? FEMPTY : cp2i(CloudPointIdx2Mix); }

double Blend_FreezePoint(double *VolFrac, double *FreezePoint, int nComp) { return mix(VolFrac, FreezePoint, nComp, FreezePointIndex1, FreezePointFromIndex1Mix); }
double PourPointMix1(double *VolFrac, double *PourPoints, int nComp) { return mix(VolFrac, PourPoints, nComp, PourPointIndex1, PourPointFromIndex1Mix); }
double PourPointMix2(double *VolFrac, double *PourPoints, int nComp) { return mix(VolFrac, PourPoints, nComp, pp2, pp2i); }
double FlashPointMix1(double *VolFrac, double *FlashPoints, int nComp) { return mix(VolFrac, FlashPoints, nComp, FlashPointIndex1, FlashPointFromIndex1Mix); }
double CloudPointMix1(double *VolFrac, double *CloudPoints, int nComp) { return mix(VolFrac, CloudPoints, nComp, CloudPointIndex1, CloudPointFromIndex1Mix); }
double CloudPointMix2(double *VolFrac, double *CloudPoints, int nComp) { return mix(VolFrac, CloudPoints, nComp, cp2, cp2i); }
double RVPMix1(double *VolFrac, double *RVPs, int nComp) { return mix(VolFrac, RVPs, nComp, RVPIndex1, RVPFromIndex1Mix); }
/* Smoke points blend by their reciprocals. */
double Blend_SmokePointMix1(double *VolFrac, double *SmokePoints, int nComp) { return mix(VolFrac, SmokePoints, nComp, sp, sp); }

/* Healy et al. (1959) octane blending with sensitivity, olefin and aromatic interaction terms. */
int Healy_RONMON(double *VolumeFraction, int nVolumeFraction, double *RON, double *MON, double *Olefins,
                 double *Aromatics, double *BlendedRON, double *BlendedMON)
{
    double w = 0, r = 0, m = 0, rs = 0, ms = 0, s = 0, o = 0, o2 = 0, a = 0, a2 = 0, pct = 1;
    for (int i = 0; i < nVolumeFraction; i++) if (Olefins[i] > 1 || Aromatics[i] > 1) pct = 0;
    for (int i = 0; i < nVolumeFraction; i++) {
        double v = VolumeFraction[i], oi = Olefins[i] * (pct ? 100 : 1), ai = Aromatics[i] * (pct ? 100 : 1);
        double si = RON[i] - MON[i];
        w += v; r += v * RON[i]; m += v * MON[i]; s += v * si; rs += v * RON[i] * si; ms += v * MON[i] * si;
        o += v * oi; o2 += v * oi * oi; a += v * ai; a2 += v * ai * ai;
    }
    if (w <= 0) return 0;
    r /= w; m /= w; s /= w; rs /= w; ms /= w; o /= w; o2 /= w; a /= w; a2 /= w;
    *BlendedRON = r + 0.03224 * (rs - r * s) + 0.00101 * (o2 - o * o);
    *BlendedMON = m + 0.04450 * (ms - m * s) + 0.00081 * (o2 - o * o) - 0.0645 * pow((a2 - a * a) / 100, 2);
    return 1;
}

/*
 * Proprietary octane estimate: plain formula of the D86 50 % point (d86crv = 10,30,50,70,90 % in C) and the PNA:
 * class octanes falling with boiling range, RON = (P (95 - 0.9 (T50 - 40)) + N (80 - 0.25 (T50 - 40)) + A 105) / (P+N+A).
 */
double estimate_octane(double *d86crv, double *parafin, double *napthene, double *aromatic)
{
    double t = d86crv[2], p = *parafin, n = *napthene, a = *aromatic, s = p + n + a;
    if (t == FEMPTY || p == FEMPTY || n == FEMPTY || a == FEMPTY || s <= 0) return FEMPTY;
    return (p * (95 - 0.9 * (t - 40)) + n * (80 - 0.25 * (t - 40)) + a * 105) / s;
}

/* Jenkins (1968) without olefins and lead: MON = 22.5 + 0.83 RON - 20 SG. */
double MonClear(double RONClear, double StdLiqDensitySI)
{
    if (RONClear == FEMPTY || StdLiqDensitySI == FEMPTY) return FEMPTY;
    return 22.5 + 0.83 * RONClear - 20 * sgOf(StdLiqDensitySI);
}

/* ASTM D976: API gravity and D86 50 % (K, used in F). */
double Blend_CetaneIndexD976(double api, double d86t50)
{
    if (api == FEMPTY || d86t50 == FEMPTY) return FEMPTY;
    double M = K2F(d86t50), L = log10(M);
    return -420.34 + 0.016 * api * api + 0.192 * api * L + 65.01 * L * L - 0.0001809 * M * M;
}

/* ASTM D976 in SI: density at 15 C (kg/m3) and D86 50 % (K, used in C). */
double Blend_CetaneIndexD976_2(double Den, double d86t50)
{
    if (Den == FEMPTY || d86t50 == FEMPTY) return FEMPTY;
    double D = sgOf(Den) * 0.999016, B = d86t50 - 273.15, L = log10(B);
    return 454.74 - 1641.416 * D + 774.74 * D * D - 0.554 * B + 97.803 * L * L;
}

double Blend_CetaneIndexD976_3(double api, double d86t50)
{
    if (api == FEMPTY) return FEMPTY;
    return Blend_CetaneIndexD976_2(141.5 / (api + 131.5), d86t50);
}

/* ASTM D4737 procedure A: density at 15 C and D86 10, 50, 90 % (K). */
double Blend_CetaneIndexD4737(double sg, double d86t10, double d86t50, double d86T90)
{
    if (sg == FEMPTY || d86t10 == FEMPTY || d86t50 == FEMPTY || d86T90 == FEMPTY) return FEMPTY;
    double D = sgOf(sg) * 0.999016, B = exp(-3.5 * (D - 0.85)) - 1;
    double t10 = d86t10 - 273.15 - 215, t50 = d86t50 - 273.15 - 260, t90 = d86T90 - 273.15 - 310;
    return 45.2 + 0.0892 * t10 + (0.131 + 0.901 * B) * t50 + (0.0523 - 0.420 * B) * t90
           + 0.00049 * (t10 * t10 - t90 * t90) + 107 * B + 60 * B * B;
}

/* Twu (1985): kinematic viscosities (cSt) at 100 F and 210 F from specific gravity and boiling point (K). */
void afam_twu_visc(double sg, double tbK, double *v100F, double *v210F)
{
    double Tb = tbK * 1.8, rt = sqrt(Tb);
    double tc0 = Tb / (0.533272 + 0.191017e-3 * Tb + 0.779681e-7 * Tb * Tb - 0.284376e-10 * Tb * Tb * Tb + 0.959468e28 / pow(Tb, 13));
    double a = 1 - Tb / tc0;
    double sg0 = 0.843593 - 0.128624 * a - 3.36159 * a * a * a - 13749.5 * pow(a, 12);
    double v2 = exp(4.73227 - 27.0975 * a + 49.4491 * a * a - 50.4706 * pow(a, 4)) - 1.5;
    double v1 = exp(0.801621 + 1.37179 * log(v2));
    double d = sg - sg0, x = fabs(1.99873 - 56.7394 / rt);
    double f1 = 1.33932 * x * d - 21.1141 * d * d / rt, f2 = x * d - 21.1141 * d * d / rt;
    double g1 = (1 + 2 * f1) / (1 - 2 * f1), g2 = (1 + 2 * f2) / (1 - 2 * f2);
    *v100F = exp(log(v1 + 450 / Tb) * g1 * g1) - 450 / Tb;
    *v210F = exp(log(v2 + 450 / Tb) * g2 * g2) - 450 / Tb;
}

/* ASTM D341 (Walther): log log(v + 0.7) linear in log T through two points. */
double afam_walther(double v1, double t1, double v2, double t2, double t)
{
    double z1 = log10(log10(v1 + 0.7)), z2 = log10(log10(v2 + 0.7));
    double b = (z1 - z2) / (log10(t2) - log10(t1)), a = z1 + b * log10(t1);
    return pow(10, pow(10, a - b * log10(t))) - 0.7;
}

int Blend_TwuVisc(double spgr, double centroidTemp, double *kinVisc100F, double *kinVisc210F)
{
    if (spgr == FEMPTY || centroidTemp == FEMPTY || centroidTemp <= 0) return 0;
    afam_twu_visc(sgOf(spgr), centroidTemp, kinVisc100F, kinVisc210F);
    return isfinite(*kinVisc100F) && isfinite(*kinVisc210F);
}

/* Abbott et al. (1971), API procedure 11A4.2: viscosities at 100 F and 210 F from Watson K and API gravity. */
int Blend_APIVisc(double Kw, double APIgr, double *kinVisc100F, double *kinVisc210F)
{
    double K = Kw, A = APIgr;
    double l1 = 4.39371 - 1.94733 * K + 0.12769 * K * K + 3.2629e-4 * A * A - 1.18246e-2 * K * A
                + (0.171617 * K * K + 10.9943 * A + 9.50663e-2 * A * A - 0.860218 * K * A) / (A + 50.3642 - 4.78231 * K);
    double l2 = -0.463634 - 0.166532 * A + 5.13447e-4 * A * A - 8.48995e-3 * K * A
                + (8.0325e-2 * K + 1.24899 * A + 0.19768 * A * A) / (A + 26.786 - 2.6296 * K);
    *kinVisc100F = pow(10, l1);
    *kinVisc210F = pow(10, l2);
    return 1;
}

/* Riazi-Daubert (1980): carbon to hydrogen weight ratio from boiling point (K) and specific gravity. */
int Blend_estimateCtoHRatio(double Tb, double spGr, double *CtoHratio)
{
    if (Tb == FEMPTY || spGr == FEMPTY || Tb <= 0) return 0;
    double T = Tb, S = sgOf(spGr);
    *CtoHratio = 3.4707 * exp(1.485e-2 * T + 16.94 * S - 1.2492e-2 * T * S) * pow(T, -2.725) * pow(S, -6.798);
    return 1;
}

/* Riazi-Daubert (1980): Watson K = 4.5579 M^0.15178 SG^-0.84573, and its inversions. */
double Blend_uopk(double mw, double sg) { return 4.5579 * pow(mw, 0.15178) * pow(sgOf(sg), -0.84573); }
double Blend_mw(double bulksg, double uopk) { return pow(uopk * pow(sgOf(bulksg), 0.84573) / 4.5579, 1 / 0.15178); }
double Blend_sg(double mw, double uopk) { return pow(4.5579 * pow(mw, 0.15178) / uopk, 1 / 0.84573); }

/* Bulk molecular weight, specific gravity (volume-additive) and Watson K of the hypothetical components. */
int Blend_Whitson(int nHypo, double *molfr, double *dMW, double *dDens, double *dBP, double *bulkMW, double *bulkSG,
                  double *uopk, double lightetstMW)
{
    (void)dBP;
    double n = 0, mass = 0, vol = 0;
    for (int i = 0; i < nHypo; i++) {
        if (molfr[i] <= 0 || dMW[i] < lightetstMW || dDens[i] <= 0) continue;
        n += molfr[i]; mass += molfr[i] * dMW[i]; vol += molfr[i] * dMW[i] / sgOf(dDens[i]);
    }
    if (n <= 0 || vol <= 0) return 0;
    *bulkMW = mass / n;
    *bulkSG = mass / vol;
    *uopk = Blend_uopk(*bulkMW, *bulkSG);
    return 1;
}

/* One step of a bracketed secant search for x with y(x) = yspec (y rising with x); (x2, y2) is the last point. */
void Blend_whitson_convg(double *x, double y, double yspec, double *xl, double *xu, double *x2, double *y2, double deltx)
{
    double xn;
    if (y < yspec) *xl = *x; else *xu = *x;
    if (*x2 != *x && y != *y2) xn = *x + (yspec - y) * (*x - *x2) / (y - *y2);
    else xn = *x + (y < yspec ? deltx : -deltx);
    if (*xu > *xl && (xn <= *xl || xn >= *xu)) xn = 0.5 * (*xl + *xu);
    *x2 = *x; *y2 = y; *x = xn;
}

/* Riazi-Daubert (1980) refractive index at 20 C from boiling point (K), density and molecular weight. */
double EstimateRefractIdx(double rBoilTempVal, double rLiqDenVal, double rMolWeightVal)
{
    (void)rMolWeightVal;
    if (rBoilTempVal == FEMPTY || rLiqDenVal == FEMPTY) return FEMPTY;
    double I = 0.3773 * pow(rBoilTempVal * 1.8, -0.02269) * pow(sgOf(rLiqDenVal), 0.9182);
    return sqrt((1 + 2 * I) / (1 - I));
}

/* n-d-M method (ASTM D3238): % carbon in naphthenic and aromatic rings; dDen in kg/m3 at 20 C, sulfur wt %. */
int Blend_EstimateNaphthenicByNDM(double dRI, double dMW, double dDen, double mySulfurSpec, double dBP, double *cN, double *cA)
{
    (void)dBP;
    if (dRI == FEMPTY || dMW == FEMPTY || dDen == FEMPTY || dMW <= 0) return 0;
    double d = sgOf(dDen) * 0.998, S = mySulfurSpec == FEMPTY ? 0 : mySulfurSpec;
    double v = 2.51 * (dRI - 1.4750) - (d - 0.8510), w = (d - 0.8510) - 1.11 * (dRI - 1.4750);
    double ca = v > 0 ? 430 * v + 3660 / dMW : 670 * v + 3660 / dMW;
    double cr = w > 0 ? 820 * w - 3 * S + 10000 / dMW : 1440 * w - 3 * S + 10600 / dMW;
    if (ca < 0) ca = 0;
    if (cr > 100) cr = 100;
    *cA = ca;
    *cN = cr - ca > 0 ? cr - ca : 0;
    return 1;
}

/*
 * Proprietary PNA split: plain formula, linear mixing of the refractivity intercept Ri = n - SG/2 and of SG over
 * typical class values (P: 1.0482, 0.70; N: 1.0385, 0.80; A: 1.0820, 0.90), clipped to 0..1 and normalised.
 */
int Blend_EstimatePNAbyRiaziRoomi(double dRI, double dSG, double *xP, double *xN, double *xA)
{
    if (dRI == FEMPTY || dSG == FEMPTY) return 0;
    double S = sgOf(dSG), Ri = dRI - S / 2;
    const double r[3] = { 1.0482, 1.0385, 1.0820 }, g[3] = { 0.70, 0.80, 0.90 };
    /* solve xP + xN + xA = 1, sum x r = Ri, sum x g = S by Cramer's rule */
    double det = (r[1] - r[0]) * (g[2] - g[0]) - (r[2] - r[0]) * (g[1] - g[0]);
    double b1 = Ri - r[0], b2 = S - g[0];
    double n = (b1 * (g[2] - g[0]) - (r[2] - r[0]) * b2) / det, a = ((r[1] - r[0]) * b2 - b1 * (g[1] - g[0])) / det;
    double x[3] = { 1 - n - a, n, a }, s = 0;
    for (int i = 0; i < 3; i++) { if (x[i] < 0) x[i] = 0; if (x[i] > 1) x[i] = 1; s += x[i]; }
    if (s <= 0) return 0;
    *xP = x[0] / s; *xN = x[1] / s; *xA = x[2] / s;
    return 1;
}

/* Riazi: sulfur wt % from Ri = n - d/2, m = M (n - 1.475) and SG. */
int Blend_EstatimateBulkSulphurByRiazi(double dRI, double dMW, double dDen, double *xS)
{
    if (dRI == FEMPTY || dMW == FEMPTY || dDen == FEMPTY) return 0;
    double S = sgOf(dDen), Ri = dRI - S / 2, m = dMW * (dRI - 1.475);
    double s = dMW < 200 ? 177.448 - 170.946 * Ri + 0.2258 * m + 4.054 * S : -58.02 + 38.463 * Ri - 0.023 * m + 22.4 * S;
    *xS = s > 0 ? s : 0;
    return 1;
}

/* Proprietary cloud point estimate: plain formula of boiling point (C, as the engine passes it) and SG:
 * Tcloud(K) = 0.45 Tb(K) + 60 SG + 40. */
int Blend_EstimateCloudPt(double dBP, double dSG, double *dCloudPt)
{
    if (dBP == FEMPTY || dSG == FEMPTY) return 0;
    *dCloudPt = 0.45 * (dBP + 273.15) + 60 * sgOf(dSG) + 40;
    return 1;
}

/* Riazi-Daubert (1987) pour point (K) from viscosity at 38 C (cSt), SG and molecular weight. */
int Blend_estimatePourPointRiazi(double dVisc38, double dDens, double dMolWt, double *dPourPt)
{
    if (dVisc38 == FEMPTY || dDens == FEMPTY || dMolWt == FEMPTY || dVisc38 <= 0) return 0;
    double S = sgOf(dDens), x = 0.61235 - 0.47357 * S, y = 0.310331 - 0.32834 * S;
    *dPourPt = 130.47 * pow(S, 2.970566) * pow(dMolWt, x) * pow(dVisc38, y);
    return 1;
}

/* Proprietary: plain formula, softening point (K) rising with log viscosity (cP): 300 + 25 log10(visc). */
double Blend_EstimateSofteningPoint(double viscCP) { return viscCP == FEMPTY || viscCP <= 0 ? FEMPTY : 300 + 25 * log10(viscCP); }
/* Proprietary: plain formula, Conradson carbon (wt %) from the C/H weight ratio: 10 (C/H - 6.6), not below 0. */
double Blend_EstimateCCR(double CtoHratio) { return CtoHratio == FEMPTY ? FEMPTY : fmax(0, 10 * (CtoHratio - 6.6)); }
/* Proprietary: plain formula, C5 asphaltenes (wt %) = 0.75 CCR. */
double Blend_EstimateC5asphaltenes(double ccr) { return ccr == FEMPTY ? FEMPTY : 0.75 * ccr; }

/*
 * API 5B1.1 (API 2517 / MPMS 19.2) for refined stocks: TVP = exp(A - B/T), T in R, psia, with
 * A = 15.64 - 1.854 s - (0.8742 - 0.3280 s) ln RVP, B = 8742 - 1042 s - (1049 - 179.4 s) ln RVP, s = sqrt(slope).
 */
void _pc_Calc_API_5B1_1(double m_TVPinPsia, double *RVP, double SqrtS, double RefTempInR, char *szMsg, char *szPhaseName)
{
    (void)szPhaseName;
    double s = SqrtS, T = RefTempInR;
    double num = (15.64 - 1.854 * s) - (8742 - 1042 * s) / T - log(m_TVPinPsia);
    double den = (0.8742 - 0.3280 * s) - (1049 - 179.4 * s) / T;
    *RVP = m_TVPinPsia > 0 && den != 0 ? exp(num / den) : FEMPTY;
    if (szMsg) szMsg[0] = 0;
}

void _pc_Calc_API_5B1_1TVP(double RefTempInR, double RVP, double SqrtS, double *CalcTV, unsigned char *m_bf_df_Error, double *m_df)
{
    double s = SqrtS, T = RefTempInR, L = log(RVP);
    int bad = RVP <= 0 || T <= 0;
    double A = 15.64 - 1.854 * s - (0.8742 - 0.3280 * s) * L, B = 8742 - 1042 * s - (1049 - 179.4 * s) * L;
    *CalcTV = bad ? FEMPTY : exp(A - B / T);
    /* derivative dTVP/dRVP */
    if (m_df) *m_df = bad ? 0 : *CalcTV * (-(0.8742 - 0.3280 * s) + (1049 - 179.4 * s) / T) / RVP;
    if (m_bf_df_Error) *m_bf_df_Error = (unsigned char)bad;
}
