/*
 * Stand-in for AFAMPropCalculator.dll: curve fitting and statistics.
 * Externs served (006 Infrastructure/PropCalculatorWrapper/PropCalculatorWrapper.cs):
 *   Blend_spline, Simple_spline, Blend_Linear, Blend_lstsqr, LineFit1, pc_LineFit1,
 *   CorrectExtrapolation, Blend_CorrectUserCurveOverExtrapolation, Blend_SortNBP,
 *   ndtr, ndtri, Blend_gammln, Blend_gammafun
 * Splines are natural cubic splines through the knots (sorted by x), extended linearly with the end slope.
 */
#include <stdlib.h>
#include <string.h>
#include "afam.h"

typedef struct { double x, y; } Pt;

static int cmpPt(const void *a, const void *b)
{
    double d = ((const Pt *)a)->x - ((const Pt *)b)->x;
    return d < 0 ? -1 : d > 0;
}

/* Sorts the points by x, drops empty values and repeated x; returns the number kept. */
int afam_sorted(int n, const double *x, const double *y, double *xs, double *ys)
{
    Pt *p = malloc(sizeof(Pt) * (n > 0 ? n : 1));
    int m = 0, k = 0;
    for (int i = 0; i < n; i++)
        if (x[i] != FEMPTY && y[i] != FEMPTY && isfinite(x[i]) && isfinite(y[i])) { p[m].x = x[i]; p[m].y = y[i]; m++; }
    qsort(p, m, sizeof(Pt), cmpPt);
    for (int i = 0; i < m; i++) {
        if (k > 0 && fabs(p[i].x - xs[k - 1]) < 1e-12) continue;
        xs[k] = p[i].x; ys[k] = p[i].y; k++;
    }
    free(p);
    return k;
}

double afam_interp(int n, const double *x, const double *y, double xv)
{
    if (n == 1) return y[0];
    int i = 1;
    while (i < n - 1 && xv > x[i]) i++;
    return y[i - 1] + (y[i] - y[i - 1]) * (xv - x[i - 1]) / (x[i] - x[i - 1]);
}

int afam_linear(int n, const double *x, const double *y, int m, const double *xv, double *yv)
{
    double *xs = malloc(sizeof(double) * (n + 1)), *ys = malloc(sizeof(double) * (n + 1));
    int k = afam_sorted(n, x, y, xs, ys);
    for (int j = 0; j < m; j++) yv[j] = k > 0 ? afam_interp(k, xs, ys, xv[j]) : FEMPTY;
    free(xs); free(ys);
    return k > 0;
}

int afam_spline(int n, const double *x, const double *y, int m, const double *xv, double *yv)
{
    double *xs = malloc(sizeof(double) * (n + 1)), *ys = malloc(sizeof(double) * (n + 1));
    int k = afam_sorted(n, x, y, xs, ys);
    if (k < 3) { free(xs); free(ys); return afam_linear(n, x, y, m, xv, yv); }
    double *M = calloc(k, sizeof(double)), *c = calloc(k, sizeof(double)), *d = calloc(k, sizeof(double));
    /* second derivatives M, natural ends: tridiagonal system by the Thomas algorithm */
    for (int i = 1; i < k - 1; i++) {
        double h0 = xs[i] - xs[i - 1], h1 = xs[i + 1] - xs[i];
        double a = h0 / 6, b = (h0 + h1) / 3, r = (ys[i + 1] - ys[i]) / h1 - (ys[i] - ys[i - 1]) / h0;
        double den = b - a * c[i - 1];
        c[i] = (h1 / 6) / den;
        d[i] = (r - a * d[i - 1]) / den;
    }
    for (int i = k - 2; i >= 1; i--) M[i] = d[i] - c[i] * M[i + 1];
    for (int j = 0; j < m; j++) {
        double t = xv[j];
        if (t <= xs[0] || t >= xs[k - 1]) {
            int e = t <= xs[0] ? 0 : k - 2;
            double h = xs[e + 1] - xs[e];
            double slope = (ys[e + 1] - ys[e]) / h + (e == 0 ? -h * (2 * M[0] + M[1]) / 6 : h * (M[k - 2] + 2 * M[k - 1]) / 6);
            yv[j] = e == 0 ? ys[0] + slope * (t - xs[0]) : ys[k - 1] + slope * (t - xs[k - 1]);
            continue;
        }
        int i = 1;
        while (t > xs[i]) i++;
        double h = xs[i] - xs[i - 1], A = (xs[i] - t) / h, B = (t - xs[i - 1]) / h;
        yv[j] = A * ys[i - 1] + B * ys[i] + ((A * A * A - A) * M[i - 1] + (B * B * B - B) * M[i]) * h * h / 6;
    }
    free(xs); free(ys); free(M); free(c); free(d);
    return 1;
}

/*
 * Cubic spline of log y against x where every y is positive (values stay positive beyond the ends), else in linear scale.
 * A flat start (the first x repeated, as a cumulative curve before it rises) is read from its last point, where it rises.
 */
int Blend_spline(int ndata, double *x, double *y, int npnts, double *xval, double *yval)
{
    while (ndata > 1 && x[1] == x[0]) { x++; y++; ndata--; }
    int logs = ndata > 0;
    for (int i = 0; i < ndata; i++) if (y[i] <= 0) logs = 0;
    if (!logs) return afam_spline(ndata, x, y, npnts, xval, yval);
    double *lx = malloc(sizeof(double) * ndata), *ly = malloc(sizeof(double) * ndata), *lv = malloc(sizeof(double) * (npnts + 1));
    for (int i = 0; i < ndata; i++) { lx[i] = x[i]; ly[i] = log(y[i]); }
    for (int j = 0; j < npnts; j++) lv[j] = xval[j];
    int ok = afam_spline(ndata, lx, ly, npnts, lv, yval);
    for (int j = 0; j < npnts; j++) yval[j] = exp(yval[j]);
    free(lx); free(ly); free(lv);
    return ok;
}

int Simple_spline(int ndata, double *x, double *y, int npnts, double *xval, double *yval)
{
    return afam_spline(ndata, x, y, npnts, xval, yval);
}

int Blend_Linear(int ndata, double *x, double *y, int npnts, double *xval, double *yval)
{
    return afam_linear(ndata, x, y, npnts, xval, yval);
}

/* Third-degree polynomial through the four reference points (x[0..3], y[0..3]), evaluated at xval. */
int Blend_lstsqr(double *x, double *y, double xval, double *yval)
{
    double s = 0;
    for (int i = 0; i < 4; i++) {
        double l = 1;
        for (int j = 0; j < 4; j++) {
            if (j == i) continue;
            if (x[i] == x[j]) return 0;
            l *= (xval - x[j]) / (x[i] - x[j]);
        }
        s += l * y[i];
    }
    *yval = s;
    return 1;
}

/* Least-squares straight line y = slope x + intercept and the correlation coefficient. */
void LineFit1(int N, double *X, double *Y, double *slope, double *intercept, double *corcoeff)
{
    double sx = 0, sy = 0, sxx = 0, syy = 0, sxy = 0;
    for (int i = 0; i < N; i++) { sx += X[i]; sy += Y[i]; sxx += X[i] * X[i]; syy += Y[i] * Y[i]; sxy += X[i] * Y[i]; }
    double dx = N * sxx - sx * sx, dy = N * syy - sy * sy;
    *slope = dx != 0 ? (N * sxy - sx * sy) / dx : 0;
    *intercept = N > 0 ? (sy - *slope * sx) / N : 0;
    *corcoeff = dx > 0 && dy > 0 ? (N * sxy - sx * sy) / sqrt(dx * dy) : 1;
}

void pc_LineFit1(int N, double *X, double *Y, double *slope, double *intercept, double *corcoeff)
{
    LineFit1(N, X, Y, slope, intercept, corcoeff);
}

/* Values outside the input range [inpLower, inpUpper] are extrapolated: keep them within [min, max]. */
void CorrectExtrapolation(double *yTemp, int inpLower, int inpUpper, int totalNum, double min, double max)
{
    for (int i = 0; i < totalNum; i++) {
        if (i >= inpLower && i <= inpUpper) continue;
        if (yTemp[i] < min) yTemp[i] = min;
        if (yTemp[i] > max) yTemp[i] = max;
    }
}

void Blend_CorrectUserCurveOverExtrapolation(double *yTemp, int inpLower, int inpUpper, int totalNum, double min, double max)
{
    CorrectExtrapolation(yTemp, inpLower, inpUpper, totalNum, min, max);
}

/* Sorts sNBP ascending in place; Idx receives the original index of each sorted entry. */
int Blend_SortNBP(double *sNBP, int *Idx, int nComps)
{
    for (int i = 0; i < nComps; i++) Idx[i] = i;
    for (int i = 1; i < nComps; i++) {
        double v = sNBP[i]; int id = Idx[i], j = i - 1;
        while (j >= 0 && sNBP[j] > v) { sNBP[j + 1] = sNBP[j]; Idx[j + 1] = Idx[j]; j--; }
        sNBP[j + 1] = v; Idx[j + 1] = id;
    }
    return 1;
}

/* Standard normal cumulative distribution. */
double ndtr(double x) { return 0.5 * erfc(-x / sqrt(2.0)); }

/* Inverse of ndtr (Newton from a rational first guess). */
double ndtri(double y)
{
    if (y <= 0) return -INFINITY;
    if (y >= 1) return INFINITY;
    double t = sqrt(-2 * log(y < 0.5 ? y : 1 - y));
    double x = t - (2.515517 + 0.802853 * t + 0.010328 * t * t) / (1 + 1.432788 * t + 0.189269 * t * t + 0.001308 * t * t * t);
    if (y < 0.5) x = -x;
    for (int i = 0; i < 4; i++) x -= (ndtr(x) - y) / (exp(-x * x / 2) / sqrt(2 * M_PI));
    return x;
}

double Blend_gammln(double xx) { return lgamma(xx); }

/* Gamma probability density at x with shape alpha and scale beta. */
double Blend_gammafun(double x, double alpha, double beta)
{
    if (x <= 0 || alpha <= 0 || beta <= 0) return 0;
    return exp((alpha - 1) * log(x) - x / beta - lgamma(alpha) - alpha * log(beta));
}
