/*
 * Stand-in for AFAMPropCalculator.dll: distillation curves.
 * Externs served (006 Infrastructure/PropCalculatorWrapper/PropCalculatorWrapper.cs; Blend_GetCompFromTBP and
 * Blend_Get*Comp also declared in IXRIRO++/AFAM_DC++/PropCalculatorWrapper.cs):
 *   SetOptionsNew, API3A11_D86toTBPOption, API3A11_TBPtoD86Option, API6_TBPtoD86, API3A31_D2887toTBP, API3A31_TBPtoD2887,
 *   Blend_D1160toTBP, Blend_TBPtoD1160, BlendD86toTBPOption, BlendD2887toTBP, BlendD1160toTBP,
 *   D86BaseSizeOption, D2887BaseSize, D1160BaseSize, D86ValidYieldsOption, D2887ValidYields, D1160ValidYields,
 *   TBPValidYields, Blend_TBP, Blend_CBP, Blend_D86Option, Blend_D2887, Blend_D1160, Blend_ModifiedD2887,
 *   Blend_D2887fromTBP, Blend_GetCompFromTBP, Blend_GetD86CompOption, Blend_GetD2887Comp, Blend_GetD1160Comp,
 *   Blend_GetTBPFromYield, Blend_GetTBPCutsFromNBP, Blend_NBPTempBound
 * Temperatures in K (the engine passes K although the old headers say deg R), yields as fractions.
 * D86 <-> TBP: Daubert's method (API Technical Data Book 3A1.1, 1994; the 6th edition's procedure) at 0,10,30,50,70,90,100 %.
 * D2887 <-> TBP: Daubert's method (API 3A3.2) at 5,10,30,50,70,90,95,100 wt %, the 50 % points taken equal.
 * D1160 <-> TBP: API 3A2.1 at 10 mmHg (50 % and above equal; the chart for the 0-10 and 10-50 % intervals is
 * not reproduced: plain formula dTBP = 1.1 dD1160), with the atmospheric-equivalent temperatures brought to and
 * from 10 mmHg by Maxwell-Bonnell (API 5A1.19, Watson K 12).
 */
#include <stdlib.h>
#include "afam.h"

int afam_curveFit = 0;

/* Keeps the curve fit used to read converted curves (0 = cubic spline, 1 = linear). */
void SetOptionsNew(double IBP, double FBP, int DistOp, int CurFit, int D86Option)
{
    (void)IBP; (void)FBP; (void)DistOp; (void)D86Option;
    afam_curveFit = CurFit;
}

static const double D86Y[7] = { 0, 0.1, 0.3, 0.5, 0.7, 0.9, 1.0 };
static const double D86A[6] = { 7.4012, 4.9004, 3.0305, 2.5282, 3.0419, 0.11798 };
static const double D86B[6] = { 0.60244, 0.71644, 0.80076, 0.82002, 0.75497, 1.6606 };
static const double SDY[8] = { 0.05, 0.1, 0.3, 0.5, 0.7, 0.9, 0.95, 1.0 };
static const double SDA[7] = { 0.15779, 0.011903, 0.05342, 0.19861, 0.31531, 0.97476, 0.02172 };
static const double SDB[7] = { 1.4296, 2.0253, 1.6988, 1.3975, 1.2938, 0.8723, 1.9733 };
static const double D1160Y[5] = { 0, 0.1, 0.5, 0.9, 1.0 };
static const double TBPY[9] = { 0, 0.05, 0.1, 0.3, 0.5, 0.7, 0.9, 0.95, 1.0 };

/* Interval law Y = A X^B on deg F differences, in K; inv solves for X. */
static double dlaw(double x, double a, double b, int inv)
{
    if (x <= 0) return 0;
    return inv ? pow(x * 1.8 / a, 1 / b) / 1.8 : a * pow(x * 1.8, b) / 1.8;
}

/* Daubert: from the 50 % point outwards; mid = index of 50 %; t50 converted by f50. */
static void daubert(int n, int mid, const double *A, const double *B, const double *in, double *out, double t50, int inv)
{
    out[mid] = t50;
    for (int i = mid - 1; i >= 0; i--) out[i] = out[i + 1] - dlaw(in[i + 1] - in[i], A[i], B[i], inv);
    for (int i = mid + 1; i < n; i++) out[i] = out[i - 1] + dlaw(in[i] - in[i - 1], A[i - 1], B[i - 1], inv);
}

static void d86ToTbp(const double *d, double *t)
{
    double t50 = d[3] > 255.4 ? 255.4 + 0.8851 * pow(d[3] - 255.4, 1.0258) : d[3];
    daubert(7, 3, D86A, D86B, d, t, t50, 0);
}

static void tbpToD86(const double *t, double *d)
{
    double d50 = t[3] > 255.4 ? 255.4 + pow((t[3] - 255.4) / 0.8851, 1 / 1.0258) : t[3];
    daubert(7, 3, D86A, D86B, t, d, d50, 1);
}

/* Maxwell-Bonnell: temperature at p mmHg <-> normal boiling point (K). */
static double mbA(double p)
{
    double l = log10(p);
    return p < 2 ? (5.994296 - 0.972546 * l) / (2663.129 - 95.76 * l) : (6.761560 - 0.987672 * l) / (3000.538 - 43.00 * l);
}
static double toNormal(double tK, double p) { double A = mbA(p), T = tK * 1.8; return 748.1 * A / (1 / T + 0.3861 * A - 0.00051606) / 1.8; }
static double fromNormal(double tbK, double p) { double A = mbA(p), Tb = tbK * 1.8; return 1 / (748.1 * A / Tb - 0.3861 * A + 0.00051606) / 1.8; }

static void d1160ToTbp(const double *d, double *t)
{
    double v[5];
    for (int i = 0; i < 5; i++) v[i] = fromNormal(d[i], 10);
    for (int i = 2; i < 5; i++) t[i] = v[i];
    t[1] = t[2] - 1.1 * (v[2] - v[1]);
    t[0] = t[1] - 1.1 * (v[1] - v[0]);
    for (int i = 0; i < 5; i++) t[i] = toNormal(t[i], 10);
}

static void tbpToD1160(const double *t, double *d)
{
    double v[5];
    for (int i = 0; i < 5; i++) v[i] = fromNormal(t[i], 10);
    for (int i = 2; i < 5; i++) d[i] = v[i];
    d[1] = d[2] - (v[2] - v[1]) / 1.1;
    d[0] = d[1] - (v[1] - v[0]) / 1.1;
    for (int i = 0; i < 5; i++) d[i] = toNormal(d[i], 10);
}

int API3A11_D86toTBPOption(double *TBP_6, double *D86_6) { d86ToTbp(D86_6, TBP_6); return 1; }
int API3A11_TBPtoD86Option(double *TBP_66, double *D86_6) { tbpToD86(TBP_66, D86_6); return 1; }
int API6_TBPtoD86(double *TBP_66, double *D86_6) { tbpToD86(TBP_66, D86_6); return 1; }
int API3A31_D2887toTBP(double *tbp, double *d2887) { daubert(8, 3, SDA, SDB, d2887, tbp, d2887[3], 0); return 1; }
int API3A31_TBPtoD2887(double *TBP_8, double *D2887) { daubert(8, 3, SDA, SDB, TBP_8, D2887, TBP_8[3], 1); return 1; }
int Blend_D1160toTBP(double *TBP_4, double *d1160) { d1160ToTbp(d1160, TBP_4); return 1; }
int Blend_TBPtoD1160(double *TBP_4, double *d1160) { tbpToD1160(TBP_4, d1160); return 1; }

int D86BaseSizeOption(void) { return 7; }
int D2887BaseSize(void) { return 8; }
void D86ValidYieldsOption(double *outYields) { for (int i = 0; i < 7; i++) outYields[i] = D86Y[i]; }
void D2887ValidYields(double *outYields) { for (int i = 0; i < 8; i++) outYields[i] = SDY[i]; }
void D1160ValidYields(double *outYields) { for (int i = 0; i < 5; i++) outYields[i] = D1160Y[i]; }
void TBPValidYields(double *outYields) { for (int i = 0; i < 9; i++) outYields[i] = TBPY[i]; }

/* D1160 to TBP output: 0 and 10 % from the method plus every input point at 50 % and above. */
int D1160BaseSize(int refD1160size, double *refD1160Yield)
{
    int n = 2;
    for (int i = 0; i < refD1160size; i++) if (refD1160Yield[i] > 0.4999999) n++;
    return n;
}

/* Reads a curve (yields, temperatures) at the standard yields, linearly (extended past its ends). */
static int readCurve(int n, const double *y, const double *t, int m, const double *ys, double *ts)
{
    return afam_linear(n, y, t, m, ys, ts);
}

int BlendD86toTBPOption(int refD86Size, double *refD86Yield, double *refD86, double *outTBP, double *outYield)
{
    double d[7];
    if (refD86Size < 2 || !readCurve(refD86Size, refD86Yield, refD86, 7, D86Y, d)) return 0;
    d86ToTbp(d, outTBP);
    for (int i = 0; i < 7; i++) outYield[i] = D86Y[i];
    return 7;
}

int BlendD2887toTBP(int refD2887Size, double *refD2887Yield, double *refD2887, double *outTBP, double *outYield)
{
    double d[8];
    if (refD2887Size < 2 || !readCurve(refD2887Size, refD2887Yield, refD2887, 8, SDY, d)) return 0;
    API3A31_D2887toTBP(outTBP, d);
    for (int i = 0; i < 8; i++) outYield[i] = SDY[i];
    return 8;
}

int BlendD1160toTBP(int refD1160Size, double *refD1160Yield, double *refD1160, double *outTBP, double *outYield)
{
    double d[5], t[5];
    if (refD1160Size < 2 || !readCurve(refD1160Size, refD1160Yield, refD1160, 5, D1160Y, d)) return 0;
    d1160ToTbp(d, t);
    int n = 0;
    for (int i = 0; i < 2; i++) { outYield[n] = D1160Y[i]; outTBP[n++] = t[i]; }
    for (int i = 0; i < refD1160Size; i++)
        if (refD1160Yield[i] > 0.4999999) { outYield[n] = refD1160Yield[i]; outTBP[n++] = toNormal(fromNormal(refD1160[i], 10), 10); }
    return n;
}

/*
 * Cumulative boiling curve of a mixture: components at refNBP with amounts refVol. With isBPendPt the NBP is
 * the end point of the component's range (which starts at the previous end), else its centroid.
 * Writes points (yield, T) with strictly rising yield; returns their number.
 */
static int mixCurve(const double *vol, const double *nbp, int n, int isBPendPt, double *cy, double *ct)
{
    double *xs = malloc(sizeof(double) * (n + 1)), *vs = malloc(sizeof(double) * (n + 1));
    int k = afam_sorted(n, nbp, vol, xs, vs), m = 0;
    double tot = 0, cum = 0;
    for (int i = 0; i < k; i++) if (vs[i] > 0) tot += vs[i];
    if (k == 0 || tot <= 0) { free(xs); free(vs); return 0; }
    /* the curve runs from the first to the last component present (f, l), not over the empty ones around them */
    int f = 0, l = k - 1;
    while (vs[f] <= 0) f++;
    while (vs[l] <= 0) l--;
    double w0 = f > 0 ? xs[f] - xs[f - 1] : k > 1 ? xs[1] - xs[0] : 10;
    double w1 = l < k - 1 ? xs[l + 1] - xs[l] : k > 1 ? xs[k - 1] - xs[k - 2] : 10;
    cy[m] = 0; ct[m++] = isBPendPt ? xs[f] - w0 : xs[f] - w0 / 2;
    for (int i = 0; i < k; i++) {
        double v = vs[i] > 0 ? vs[i] / tot : 0;
        if (v <= 0) continue;
        double y = isBPendPt ? cum + v : cum + v / 2;
        cum += v;
        if (y > cy[m - 1]) { cy[m] = y; ct[m++] = xs[i]; }
    }
    if (!isBPendPt && cy[m - 1] < 1) { cy[m] = 1; ct[m++] = xs[l] + w1 / 2; }
    free(xs); free(vs);
    return m;
}

int Blend_TBP(double *refVol, double *refNBP, int compCount, double *outTBP, double *Cuts, int NumCutPoints,
              int isBPendPt, double IBP, double FBP)
{
    double *cy = malloc(sizeof(double) * (compCount + 3)), *ct = malloc(sizeof(double) * (compCount + 3));
    int m = mixCurve(refVol, refNBP, compCount, isBPendPt, cy, ct);
    if (m > 0) {
        if (IBP > -32766) ct[0] = IBP;
        if (FBP > -32766 && cy[m - 1] >= 1) ct[m - 1] = FBP;
        for (int j = 0; j < NumCutPoints; j++) outTBP[j] = afam_interp(m, cy, ct, Cuts[j]);
    }
    free(cy); free(ct);
    return m > 0;
}

int Blend_CBP(double *refVol, double *refNBP, int compCount, double *outCBP, double IBP, double FBP)
{
    return Blend_TBP(refVol, refNBP, compCount, outCBP, (double *)TBPY, 9, 1, IBP, FBP);
}

int Blend_GetTBPCutsFromNBP(double *tbp, double *VolCuts, int nCuts, double *nbp, double *VolComp, int nComps, int isBPendPt)
{
    return Blend_TBP(VolComp, nbp, nComps, tbp, VolCuts, nCuts, isBPendPt, FEMPTY, FEMPTY);
}

int Blend_GetTBPFromYield(double *refTBP, double *refYield, int nRefPoint, double *outTBP, double *outYield, int nPoint)
{
    return afam_linear(nRefPoint, refYield, refTBP, nPoint, outYield, outTBP);
}

/* The TBP of the mixture at the standard yields of a method, converted, then read at the requested cuts. */
static int blendCurve(int type, double *vol, double *nbp, int n, double *out, double *cuts, int nc, int isBPendPt)
{
    const double *ys = type == 0 ? D86Y : type == 1 ? SDY : D1160Y;
    int ns = type == 0 ? 7 : type == 1 ? 8 : 5;
    double t[8], d[8];
    if (!Blend_TBP(vol, nbp, n, t, (double *)ys, ns, isBPendPt, FEMPTY, FEMPTY)) {
        for (int j = 0; j < nc; j++) out[j] = FEMPTY;
        return 0;
    }
    if (type == 0) tbpToD86(t, d);
    else if (type == 1) API3A31_TBPtoD2887(t, d);
    else tbpToD1160(t, d);
    return afam_curveFit == 1 ? afam_linear(ns, ys, d, nc, cuts, out) : afam_spline(ns, ys, d, nc, cuts, out);
}

int Blend_D86Option(double *refVol, double *refNBP, int compCount, double *outD86, double *Cuts, int NumCutPoints, int isBPendPt)
{
    return blendCurve(0, refVol, refNBP, compCount, outD86, Cuts, NumCutPoints, isBPendPt);
}

int Blend_D2887(double *refdVol, double *refNBP, int compCount, double *outD2887, double *Cuts, int NumCutPoints, int isBPendPt)
{
    return blendCurve(1, refdVol, refNBP, compCount, outD2887, Cuts, NumCutPoints, isBPendPt);
}

int Blend_D1160(double *refVol, double *refNBP, int compCount, double *outD1160, double *Cuts, int NumCutPoints, int isBPendPt)
{
    return blendCurve(2, refVol, refNBP, compCount, outD1160, Cuts, NumCutPoints, isBPendPt);
}

/* D2887 with the amounts given on inBasis and the cuts on outBasis (0 = weight, 1 = volume). */
int Blend_ModifiedD2887(double *refVol, double *refNBP, int compCount, double *outD2887, double *Cuts, int NumCutPoints,
                        double *myCompMolWt, double *myCompDensity, int inBasis, int outBasis, int isBPendPt)
{
    (void)myCompMolWt;
    double *v = malloc(sizeof(double) * (compCount + 1));
    for (int i = 0; i < compCount; i++) {
        v[i] = refVol[i];
        if (inBasis != outBasis && myCompDensity && myCompDensity[i] > 0)
            v[i] = inBasis == 0 ? refVol[i] / myCompDensity[i] : refVol[i] * myCompDensity[i];
    }
    int ok = blendCurve(1, v, refNBP, compCount, outD2887, Cuts, NumCutPoints, isBPendPt);
    free(v);
    return ok;
}

int Blend_D2887fromTBP(double *refVol, double *refNBP, int compCount, double *outD2887, double *Cuts, int NumCutPoints,
                       double *myCompMolWt, double *myCompDensity, int inBasis, int outBasis, int isBPendPt)
{
    return Blend_ModifiedD2887(refVol, refNBP, compCount, outD2887, Cuts, NumCutPoints, myCompMolWt, myCompDensity, inBasis, outBasis, isBPendPt);
}

/*
 * Amount of each component from a TBP curve: component i takes the yield between the previous component's
 * boiling point and its own (the first from the curve's start, the last up to its end). The curve is extended
 * linearly to 0 and to the whole (1, or 100 when the yields are percents).
 */
int Blend_GetCompFromTBP(double *tbp, double *Yield, int nYPoint, double *nbp, double *Comp, int nCPoint)
{
    double *t = malloc(sizeof(double) * (nYPoint + 2)), *y = malloc(sizeof(double) * (nYPoint + 2));
    int k = afam_sorted(nYPoint, tbp, Yield, t, y);
    if (k < 2 || nCPoint < 1) { free(t); free(y); return 0; }
    double top = y[k - 1] > 1.5 ? 100 : 1, prev = 0;
    for (int i = 0; i < nCPoint; i++) {
        double c = i == nCPoint - 1 ? top : afam_interp(k, t, y, nbp[i]);
        if (c < prev) c = prev;
        if (c > top) c = top;
        Comp[i] = c - prev;
        prev = c;
    }
    free(t); free(y);
    return 1;
}

static void compFromCurve(int type, int n, double *yield, double *temp, double *nbp, double *comp, int nc)
{
    double t[16], y[16];
    double *ty = malloc(sizeof(double) * (n + 2)), *tt = malloc(sizeof(double) * (n + 2));
    double *yy = t, *tb = y;
    int k;
    if (type == 2) { tb = tt; yy = ty; }
    k = type == 0 ? BlendD86toTBPOption(n, yield, temp, tb, yy) : type == 1 ? BlendD2887toTBP(n, yield, temp, tb, yy)
                                                                          : BlendD1160toTBP(n, yield, temp, tb, yy);
    if (k > 0) Blend_GetCompFromTBP(tb, yy, k, nbp, comp, nc);
    else for (int i = 0; i < nc; i++) comp[i] = 0;
    free(ty); free(tt);
}

void Blend_GetD86CompOption(int refD86Size, double *refD86Yield, double *refD86, double *nbp, double *retComp, int CompSize)
{
    compFromCurve(0, refD86Size, refD86Yield, refD86, nbp, retComp, CompSize);
}

void Blend_GetD2887Comp(int refD2887Size, double *refD2887Yield, double *refD2887, double *nbp, double *retComp, int CompSize)
{
    compFromCurve(1, refD2887Size, refD2887Yield, refD2887, nbp, retComp, CompSize);
}

void Blend_GetD1160Comp(int refD1160Size, double *refD1160Yield, double *refD1160, double *nbp, double *retComp, int CompSize)
{
    compFromCurve(2, refD1160Size, refD1160Yield, refD1160, nbp, retComp, CompSize);
}

/* Components boiling within (TLower, TUpper]: their normalised fractions and their share of the whole. */
int Blend_NBPTempBound(double TUpper, double TLower, double *NBP, double *moleFrac, int nComps, double *NewMoleFrac, double *molarRatio)
{
    double in = 0, tot = 0;
    for (int i = 0; i < nComps; i++) {
        tot += moleFrac[i];
        NewMoleFrac[i] = NBP[i] > TLower && NBP[i] <= TUpper ? moleFrac[i] : 0;
        in += NewMoleFrac[i];
    }
    for (int i = 0; i < nComps; i++) if (in > 0) NewMoleFrac[i] /= in;
    *molarRatio = tot > 0 ? in / tot : 0;
    return in > 0;
}
