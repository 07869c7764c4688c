/*
 * Stand-in for AFAMPropCalculator.dll: Newton-Raphson solver steps calling back into managed code.
 * Externs served (006 Infrastructure/PropCalculatorWrapper/PropCalculatorWrapper.cs), each under both of its
 * C++-mangled names (the engine picks the 64- or 32-bit one by Environment.Is64BitProcess):
 *   Afam_InitializeNRsolver64/32  ?Afam_InitializeNRsolver@@YAXHHPEAN0@Z, ?Afam_InitializeNRsolver@@YGXHHPAN0@Z
 *   SetCallbacks64/32             ?Afam_SetCallbacks@@YAXPEAX0@Z, ?Afam_SetCallbacks@@YGXPAX0@Z
 *   ComputeRHS64/32               ?Afam_ComputeRHS@@YAXPEAN0@Z, ?Afam_ComputeRHS@@YGXPAN0@Z
 *   ComputeJacobian64/32          ?Afam_ComputeJacobian@@YAXPEANPEAPEAN@Z, ?Afam_ComputeJacobian@@YGXPANPAPAN@Z
 *   ComputeNewDelta64/32          ?Afam_ComputeNewDelta@@YAXPEAPEANPEAN1@Z, ?Afam_ComputeNewDelta@@YGXPAPANPAN1@Z
 * The caller iterates X -= dx with J dx = F: the right-hand side F(X) comes from the callbacks (the first sets the
 * independent variables, the second writes the objective values), the Jacobian by forward differences.
 */
#include <stdlib.h>
#include <string.h>
#include "afam.h"

typedef void (*Callback)(double *vals);

static int nVars;
static Callback newIndepVars, objectiveFunction;


/* The objective at xIndepVars is left in objfun once the callbacks are known; here only the size is kept. */
void Afam_InitializeNRsolver64(int numVars, int nIndepVars, double *xIndepVars, double *objfun)
{
    (void)xIndepVars; (void)objfun;
    nVars = nIndepVars < numVars ? nIndepVars : numVars;
}
void Afam_InitializeNRsolver32(int numVars, int nIndepVars, double *xIndepVars, double *objfun) { Afam_InitializeNRsolver64(numVars, nIndepVars, xIndepVars, objfun); }

void SetCallbacks64(Callback cbni, Callback cbof) { newIndepVars = cbni; objectiveFunction = cbof; }
void SetCallbacks32(Callback cbni, Callback cbof) { SetCallbacks64(cbni, cbof); }

void ComputeRHS64(double *X, double *Fvec)
{
    if (!newIndepVars || !objectiveFunction) return;
    newIndepVars(X);
    objectiveFunction(Fvec);
}
void ComputeRHS32(double *X, double *Fvec) { ComputeRHS64(X, Fvec); }

void ComputeJacobian64(double *X, double **FJac)
{
    int n = nVars;
    double *x = malloc(sizeof(double) * n), *f0 = malloc(sizeof(double) * n), *f1 = malloc(sizeof(double) * n);
    ComputeRHS64(X, f0);
    for (int j = 0; j < n; j++) {
        memcpy(x, X, sizeof(double) * n);
        double h = 1e-6 * fmax(fabs(X[j]), 1.0);
        x[j] += h;
        ComputeRHS64(x, f1);
        for (int i = 0; i < n; i++) FJac[i][j] = (f1[i] - f0[i]) / h;
    }
    ComputeRHS64(X, f0);
    free(x); free(f0); free(f1);
}
void ComputeJacobian32(double *X, double **FJac) { ComputeJacobian64(X, FJac); }

/* Gaussian elimination with partial pivoting on a copy of J; returns 0 when J is singular. */
int ComputeNewDelta64(double **FJac, double *Fvec, double *dx)
{
    int n = nVars;
    double *a = malloc(sizeof(double) * n * (n + 1));
    for (int i = 0; i < n; i++) { for (int j = 0; j < n; j++) a[i * (n + 1) + j] = FJac[i][j]; a[i * (n + 1) + n] = Fvec[i]; }
    for (int c = 0; c < n; c++) {
        int p = c;
        for (int r = c + 1; r < n; r++) if (fabs(a[r * (n + 1) + c]) > fabs(a[p * (n + 1) + c])) p = r;
        if (fabs(a[p * (n + 1) + c]) < 1e-300) { for (int i = 0; i < n; i++) dx[i] = 0; free(a); return 0; }
        if (p != c) for (int j = 0; j <= n; j++) { double t = a[c * (n + 1) + j]; a[c * (n + 1) + j] = a[p * (n + 1) + j]; a[p * (n + 1) + j] = t; }
        for (int r = c + 1; r < n; r++) {
            double f = a[r * (n + 1) + c] / a[c * (n + 1) + c];
            for (int j = c; j <= n; j++) a[r * (n + 1) + j] -= f * a[c * (n + 1) + j];
        }
    }
    for (int i = n - 1; i >= 0; i--) {
        double s = a[i * (n + 1) + n];
        for (int j = i + 1; j < n; j++) s -= a[i * (n + 1) + j] * dx[j];
        dx[i] = s / a[i * (n + 1) + i];
    }
    free(a);
    return 1;
}
int ComputeNewDelta32(double **FJac, double *Fvec, double *dx) { return ComputeNewDelta64(FJac, Fvec, dx); }
