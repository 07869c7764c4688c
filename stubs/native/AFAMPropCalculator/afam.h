/*
 * Stand-in for AFAMPropCalculator.dll: helpers shared by the source files of the stand-in (not exported).
 * Units as the engine passes them: temperatures in K, densities in kg/m3, yields as fractions 0..1.
 * A C# bool return or argument is a 4-byte Win32 BOOL here (int).
 */
#ifndef AFAM_H
#define AFAM_H

#include <math.h>

#define FEMPTY (-32767.0)
#define HIDDEN __attribute__((visibility("hidden")))
#define K2F(t) ((t) * 1.8 - 459.67)
#define F2K(t) (((t) + 459.67) / 1.8)

/* curves.c */
HIDDEN int afam_sorted(int n, const double *x, const double *y, double *xs, double *ys);
HIDDEN int afam_spline(int n, const double *x, const double *y, int m, const double *xv, double *yv);
HIDDEN int afam_linear(int n, const double *x, const double *y, int m, const double *xv, double *yv);
HIDDEN double afam_interp(int n, const double *x, const double *y, double xv);

/* distill.c */
HIDDEN extern int afam_curveFit; /* 0 = cubic spline, 1 = linear (SetOptionsNew) */

/* blend.c */
HIDDEN void afam_twu_visc(double sg, double tbK, double *v100F, double *v210F);
HIDDEN double afam_walther(double v1, double t1, double v2, double t2, double t);

#endif
