/*
 * Stand-in for AFAMPropCalculator.dll: liquid density (COSTALD), viscosity fits and the viscosity handler.
 * Externs served (006 Infrastructure/PropCalculatorWrapper/PropCalculatorWrapper.cs; MolecularWeight also declared in
 * AFAMPropCalculatorWrapper/Wrapper, AfamComponent/MolModel and IXRIRO++ PropCalculatorWrapper.cs):
 *   costald, ppress, c1den, satden, xden, xden2, pc_fitvisc,
 *   CreateViscHandler, SetNumbComp, GetNumbComp, SetNumbHypoComp, GetNumbHypoComp, SetDCompBPs, SetImap, SetTypeHc,
 *   SetMw, SetLiqDen, SetBoil, SetTc, SetPc, SetVc, SetOmega, SetVchar, SetWsrk, SetThetaA, SetThetaB, SetVsdata,
 *   GetCpvVisc38, GetCpvVisc50, GetCpvVisc60, GetCpvVisc100 (the (iKey, index) overloads), GetThetaA, GetThetaB,
 *   IsHypo, SetIsHypo, SetIsAspenProp, GetNHypoCurves, IsKinVisc, GetHypoViscCrvsAndBP, GetHypoTempCrvs,
 *   GetNumbBulkPts, GetBulkTemp, GetBulkValues, GetCalcBulkValues, LiquidMolarDensity, LiquidViscosity,
 *   LiquidMassDensity, MolecularWeight, LiquidKinematicViscosity, SetNcurves, InitializeMyCurves, SetMyBulkValues,
 *   SetOneCurve, CharacterizeViscosity
 * COSTALD: Hankinson and Thomson (1979), compressed liquid by Thomson et al. (1982); vapour pressure Lee-Kesler.
 * Component viscosity: ASTM D341 (Walther) with theta A/B when set, else Twu (1985) from SG and boiling point;
 * mixtures blend by the Refutas viscosity blending number on mass fractions. T in K, P in kPa, viscosity in cSt
 * (dynamic in cP), density kg/m3, molar density kmol/m3, characteristic volume m3/kmol.
 */
#include <stdlib.h>
#include <string.h>
#include "afam.h"

#define TSTD 288.71

static double vr0(double tr)
{
    if (tr > 0.95) tr = 0.95;
    double x = cbrt(1 - tr);
    return 1 - 1.52816 * x + 1.43907 * x * x - 0.81446 * x * x * x + 0.190454 * x * x * x * x;
}
static double vrd(double tr)
{
    if (tr > 0.95) tr = 0.95;
    return (-0.296123 + 0.386914 * tr - 0.0427258 * tr * tr - 0.0480645 * tr * tr * tr) / (tr - 1.00001);
}

void costald(double tr, double *vrzero, double *vrsig) { *vrzero = vr0(tr); *vrsig = vrd(tr); }

/* Lee-Kesler reduced vapour pressure. */
double ppress(double tr, double omega)
{
    double f0 = 5.92714 - 6.09648 / tr - 1.28862 * log(tr) + 0.169347 * pow(tr, 6);
    double f1 = 15.2518 - 15.6875 / tr - 13.4721 * log(tr) + 0.43577 * pow(tr, 6);
    return exp(f0 + omega * f1);
}

/* Reduced saturated liquid density of the simple fluid, 1 / V_R(0). */
double c1den(double tr) { return 1 / vr0(tr); }

/* Saturated liquid molar density. */
double satden(double tr, double vchar, double omega) { return 1 / (vchar * vr0(tr) * (1 - omega * vrd(tr))); }

/* Compressed liquid molar density (Thomson's Tait equation above the vapour pressure). */
double xden(double temp, double press, double tc, double pc, double vchar, double omega, double w)
{
    double tr = temp / tc;
    if (tr > 0.99) tr = 0.99;
    double vs = 1 / satden(tr, vchar, omega), ps = ppress(tr, w) * pc, x = cbrt(1 - tr);
    double e = exp(4.79594 + 0.250047 * w + 1.14188 * w * w);
    double B = pc * (-1 - 9.070217 * x + 62.45326 * x * x - 135.1102 * x * x * x + e * x * x * x * x);
    double C = 0.0861488 + 0.0344483 * w;
    if (press > ps && B + ps > 0) vs *= 1 - C * log((B + press) / (B + ps));
    return 1 / vs;
}

/* Saturated molar density of a mixture by the Hankinson-Brobst-Thomson mixing rules (pressure not applied). */
double xden2(int numCmp, double temp, double pres, double *frac, double *tc, double *pc, double *vchar, double *wsrk)
{
    (void)pres; (void)pc;
    double s1 = 0, s23 = 0, s13 = 0, w = 0, tcv = 0, x = 0;
    for (int i = 0; i < numCmp; i++) {
        x += frac[i]; s1 += frac[i] * vchar[i]; w += frac[i] * wsrk[i];
        s23 += frac[i] * pow(vchar[i], 2.0 / 3); s13 += frac[i] * cbrt(vchar[i]);
    }
    if (x <= 0) return FEMPTY;
    double vm = 0.25 * (s1 + 3 * s23 * s13);
    for (int i = 0; i < numCmp; i++)
        for (int j = 0; j < numCmp; j++) tcv += frac[i] * frac[j] * sqrt(vchar[i] * tc[i] * vchar[j] * tc[j]);
    return satden(temp / (tcv / vm), vm, w);
}

/* Least-squares Walther line through (T, viscosity): theta_a = A, theta_b = B in log log(v+0.7) = A - B log T.
 * Returns 0 on success. */
int pc_fitvisc(int visctyp, int newcal, double press, double mw, double tc, double pc, double vc, int np, double *temp,
               double *visc, double vchar, double omegasrk, float *theta_a, float *theta_b, double w)
{
    (void)visctyp; (void)newcal; (void)press; (void)mw; (void)tc; (void)pc; (void)vc; (void)vchar; (void)omegasrk; (void)w;
    double sx = 0, sy = 0, sxx = 0, sxy = 0;
    int n = 0;
    for (int i = 0; i < np; i++) {
        if (visc[i] <= 0.3 || temp[i] <= 0 || visc[i] == FEMPTY) continue;
        double x = log10(temp[i]), y = log10(log10(visc[i] + 0.7));
        sx += x; sy += y; sxx += x * x; sxy += x * y; n++;
    }
    if (n < 2 || n * sxx - sx * sx == 0) return 1;
    double b = -(n * sxy - sx * sy) / (n * sxx - sx * sx);
    *theta_b = (float)b;
    *theta_a = (float)((sy + b * sx) / n);
    return 0;
}

/* ---------------------------------------------------------------- viscosity handler */

typedef struct { double T; int n; double *v, *t; } Curve;
typedef struct {
    int n, nh, aspen, npts, ncurves;
    double *mw, *den, *boil, *tc, *pc, *vc, *om, *vchar, *wsrk, *ta, *tb, *vs, *bp, *imap;
    int *hc, *hypo;
    double *bT, *bV, *bC, shift;
    double *curveT;
    Curve *curves;
} Handler;

static Handler *hs;
static int nhs;

static Handler *H(int k) { return k >= 0 && k < nhs ? &hs[k] : NULL; }

long long CreateViscHandler(void)
{
    hs = realloc(hs, sizeof(Handler) * (nhs + 1));
    memset(&hs[nhs], 0, sizeof(Handler));
    return nhs++;
}

static double **arrays(Handler *h, int i)
{
    double **a[] = { &h->mw, &h->den, &h->boil, &h->tc, &h->pc, &h->vc, &h->om, &h->vchar, &h->wsrk, &h->ta, &h->tb, &h->vs, &h->bp, &h->imap };
    return i < 14 ? a[i] : NULL;
}

void SetNumbComp(int iKey, int tot)
{
    Handler *h = H(iKey);
    if (!h || tot < 0) return;
    for (int i = 0; i < 14; i++) { double **a = arrays(h, i); *a = realloc(*a, sizeof(double) * (tot + 1)); memset(*a, 0, sizeof(double) * (tot + 1)); }
    h->hc = realloc(h->hc, sizeof(int) * (tot + 1)); memset(h->hc, 0, sizeof(int) * (tot + 1));
    h->hypo = realloc(h->hypo, sizeof(int) * (tot + 1)); memset(h->hypo, 0, sizeof(int) * (tot + 1));
    h->n = tot;
}
int GetNumbComp(int iKey) { Handler *h = H(iKey); return h ? h->n : 0; }
void SetNumbHypoComp(int iKey, int tot) { Handler *h = H(iKey); if (h) h->nh = tot; }
int GetNumbHypoComp(int iKey) { Handler *h = H(iKey); return h ? h->nh : 0; }

#define SETTER(name, field, type) \
    void name(int iKey, int index, type val) { Handler *h = H(iKey); if (h && index >= 0 && index < h->n) h->field[index] = val; }
SETTER(SetDCompBPs, bp, double)
SETTER(SetImap, imap, double)
SETTER(SetTypeHc, hc, int)
SETTER(SetMw, mw, float)
SETTER(SetLiqDen, den, float)
SETTER(SetBoil, boil, float)
SETTER(SetTc, tc, float)
SETTER(SetPc, pc, float)
SETTER(SetVc, vc, float)
SETTER(SetOmega, om, float)
SETTER(SetVchar, vchar, float)
SETTER(SetWsrk, wsrk, float)
SETTER(SetThetaA, ta, float)
SETTER(SetThetaB, tb, float)
SETTER(SetVsdata, vs, float)
SETTER(SetIsHypo, hypo, int)

int IsHypo(int iKey, int index) { Handler *h = H(iKey); return h && index >= 0 && index < h->n ? h->hypo[index] : 0; }
void SetIsAspenProp(int iKey, int flag) { Handler *h = H(iKey); if (h) h->aspen = flag; }
int IsKinVisc(int iKey) { return H(iKey) != NULL; }

/* Refutas blending number of a component at T (K), with the handler's characterisation shift. */
static double compVBN(Handler *h, int i, double T)
{
    double v;
    if (h->ta[i] != 0 && h->tb[i] != 0) v = pow(10, pow(10, h->ta[i] - h->tb[i] * log10(T))) - 0.7;
    else {
        double v1, v2, sg = h->den[i] > 5 ? h->den[i] / 999.016 : h->den[i];
        afam_twu_visc(sg > 0 ? sg : 0.8, h->boil[i] > 0 ? h->boil[i] : 400, &v1, &v2);
        v = afam_walther(v1, 310.928, v2, 372.039, T);
    }
    if (!(v > 0.2)) v = 0.2;
    return 14.534 * log(log(v + 0.8)) + 10.975 + h->shift;
}

static double vbnToVisc(double b) { return exp(exp((b - 10.975) / 14.534)) - 0.8; }

static double compVisc(Handler *h, int i, double T) { return vbnToVisc(compVBN(h, i, T)); }

double GetThetaA(int iKey, int index) { Handler *h = H(iKey); return h && index >= 0 && index < h->n ? h->ta[index] : FEMPTY; }
double GetThetaB(int iKey, int index) { Handler *h = H(iKey); return h && index >= 0 && index < h->n ? h->tb[index] : FEMPTY; }
double GetCpvVisc38(int iKey, int index) { Handler *h = H(iKey); return h && index >= 0 && index < h->n ? compVisc(h, index, 311.15) : FEMPTY; }
double GetCpvVisc50(int iKey, int index) { Handler *h = H(iKey); return h && index >= 0 && index < h->n ? compVisc(h, index, 323.15) : FEMPTY; }
double GetCpvVisc60(int iKey, int index) { Handler *h = H(iKey); return h && index >= 0 && index < h->n ? compVisc(h, index, 333.15) : FEMPTY; }
double GetCpvVisc100(int iKey, int index) { Handler *h = H(iKey); return h && index >= 0 && index < h->n ? compVisc(h, index, 373.15) : FEMPTY; }

/* Component density at T: COSTALD ratio to 60 F where Tc and Vchar are known, else 0.065 %/K expansion. */
static double compDen(Handler *h, int i, double T)
{
    if (h->tc[i] > T && h->vchar[i] > 0)
        return h->den[i] * satden(T / h->tc[i], h->vchar[i], h->wsrk[i]) / satden(TSTD / h->tc[i], h->vchar[i], h->wsrk[i]);
    return h->den[i] * (1 - 0.00065 * (T - TSTD));
}

double MolecularWeight(int iKey, double *molFrac)
{
    Handler *h = H(iKey);
    double x = 0, m = 0;
    if (!h) return FEMPTY;
    for (int i = 0; i < h->n; i++) { x += molFrac[i]; m += molFrac[i] * h->mw[i]; }
    return x > 0 ? m / x : FEMPTY;
}

double LiquidMassDensity(int iKey, double myT, double myP, double *molFrac)
{
    (void)myP;
    Handler *h = H(iKey);
    double m = 0, v = 0;
    if (!h) return FEMPTY;
    for (int i = 0; i < h->n; i++) {
        double d = compDen(h, i, myT);
        if (molFrac[i] <= 0 || d <= 0) continue;
        m += molFrac[i] * h->mw[i]; v += molFrac[i] * h->mw[i] / d;
    }
    return v > 0 ? m / v : FEMPTY;
}

double LiquidMolarDensity(int iKey, double myT, double myP, double *molFrac)
{
    double d = LiquidMassDensity(iKey, myT, myP, molFrac), mw = MolecularWeight(iKey, molFrac);
    return d == FEMPTY || mw == FEMPTY ? FEMPTY : d / mw;
}

static double mixVisc(Handler *h, double T, const double *x)
{
    double m = 0, b = 0;
    for (int i = 0; i < h->n; i++) if (x[i] > 0) m += x[i] * h->mw[i];
    if (m <= 0) return FEMPTY;
    for (int i = 0; i < h->n; i++) if (x[i] > 0) b += x[i] * h->mw[i] / m * compVBN(h, i, T);
    return vbnToVisc(b);
}

double LiquidKinematicViscosity(int iKey, double myT, double myP, double *molFrac)
{
    (void)myP;
    Handler *h = H(iKey);
    return h ? mixVisc(h, myT, molFrac) : FEMPTY;
}

double LiquidViscosity(int iKey, double myT, double myP, double *molFrac)
{
    double v = LiquidKinematicViscosity(iKey, myT, myP, molFrac), d = LiquidMassDensity(iKey, myT, myP, molFrac);
    return v == FEMPTY || d == FEMPTY ? FEMPTY : v * d / 1000;
}

/* Bulk viscosity data (T, cSt) of the whole mixture, whose mole fractions are the Vsdata. */
int SetMyBulkValues(int iKey, int nPts, double *myCrvTemp, double *myBulkValues)
{
    Handler *h = H(iKey);
    if (!h || nPts < 0) return 0;
    h->bT = realloc(h->bT, sizeof(double) * (nPts + 1));
    h->bV = realloc(h->bV, sizeof(double) * (nPts + 1));
    h->bC = realloc(h->bC, sizeof(double) * (nPts + 1));
    memcpy(h->bT, myCrvTemp, sizeof(double) * nPts);
    memcpy(h->bV, myBulkValues, sizeof(double) * nPts);
    for (int i = 0; i < nPts; i++) h->bC[i] = FEMPTY;
    h->npts = nPts;
    return 1;
}
int GetNumbBulkPts(int iKey) { Handler *h = H(iKey); return h ? h->npts : 0; }
double *GetBulkTemp(int iKey) { Handler *h = H(iKey); return h ? h->bT : NULL; }
double *GetBulkValues(int iKey) { Handler *h = H(iKey); return h ? h->bV : NULL; }
double *GetCalcBulkValues(int iKey) { Handler *h = H(iKey); return h ? h->bC : NULL; }

/* Shifts every component's blending number by the mean gap between the measured and the predicted bulk. */
int CharacterizeViscosity(int iKey)
{
    Handler *h = H(iKey);
    double gap = 0;
    int n = 0;
    if (!h) return 0;
    h->shift = 0;
    for (int k = 0; k < h->npts; k++) {
        double c = mixVisc(h, h->bT[k], h->vs);
        if (h->bV[k] <= 0.2 || c == FEMPTY) continue;
        gap += 14.534 * log(log(h->bV[k] + 0.8)) + 10.975 - (14.534 * log(log(c + 0.8)) + 10.975);
        n++;
    }
    if (n > 0) h->shift = gap / n;
    for (int k = 0; k < h->npts; k++) h->bC[k] = mixVisc(h, h->bT[k], h->vs);
    return n > 0;
}

/* Viscosity curves against boiling point, one per temperature. */
void SetNcurves(int iKey, int nCurves)
{
    Handler *h = H(iKey);
    if (!h || nCurves < 0) return;
    for (int k = 0; k < h->ncurves; k++) { free(h->curves[k].v); free(h->curves[k].t); }
    h->curves = realloc(h->curves, sizeof(Curve) * (nCurves + 1));
    memset(h->curves, 0, sizeof(Curve) * (nCurves + 1));
    h->curveT = realloc(h->curveT, sizeof(double) * (nCurves + 1));
    memset(h->curveT, 0, sizeof(double) * (nCurves + 1));
    h->ncurves = nCurves;
}
int InitializeMyCurves(int iKey, int nCurves) { SetNcurves(iKey, nCurves); return H(iKey) != NULL; }
int GetNHypoCurves(int iKey) { Handler *h = H(iKey); return h ? h->ncurves : 0; }
double *GetHypoTempCrvs(int iKey) { Handler *h = H(iKey); return h ? h->curveT : NULL; }

int SetOneCurve(int iKey, int iCrv, int npts, double myTemp, double *myVcrv, double *myTcrv)
{
    Handler *h = H(iKey);
    if (!h || iCrv < 0 || iCrv >= h->ncurves || npts < 0) return 0;
    Curve *c = &h->curves[iCrv];
    c->v = realloc(c->v, sizeof(double) * (npts + 1));
    c->t = realloc(c->t, sizeof(double) * (npts + 1));
    memcpy(c->v, myVcrv, sizeof(double) * npts);
    memcpy(c->t, myTcrv, sizeof(double) * npts);
    c->n = npts; c->T = myTemp;
    h->curveT[iCrv] = myTemp;
    return 1;
}

/* hypoViscCurve[k][i]: viscosity of hypothetical i at the temperature of curve k, read off the curve at its
 * boiling point (linearly in log viscosity) or predicted where the curve is empty; hypBP[i] its boiling point. */
void GetHypoViscCrvsAndBP(int iKey, double **hypoViscCurve, double *hypBP)
{
    Handler *h = H(iKey);
    if (!h) return;
    for (int i = 0; i < h->n; i++) hypBP[i] = h->boil[i];
    for (int k = 0; k < h->ncurves; k++) {
        Curve *c = &h->curves[k];
        double *lv = malloc(sizeof(double) * (c->n + 1));
        for (int j = 0; j < c->n; j++) lv[j] = c->v[j] > 0 ? log(c->v[j]) : FEMPTY;
        for (int i = 0; i < h->n; i++) {
            double y;
            if (c->n > 0 && afam_linear(c->n, c->t, lv, 1, &h->boil[i], &y)) hypoViscCurve[k][i] = exp(y);
            else hypoViscCurve[k][i] = compVisc(h, i, c->T);
        }
        free(lv);
    }
}
