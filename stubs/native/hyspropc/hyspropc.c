/*
 * Stand-in for hyspropc.dll, the petroleum property correlations (all Cdecl).
 * Externs served (006 Infrastructure/PropCalculatorWrapper/PropCalculatorWrapper.cs, reached through the public
 * PC_* wrappers, and through PopulateCritProps, ConvertMoltoWt, PopulateViscosity, RecutPenetration and
 * CalculateStdGasDensityForMicroCut):
 *   mw_api, mw_aspen_least_squares, mw_aspen, mw_bergman, mw_hariu_sage, mw_katz_firoozabadi, mw_katz_nokay,
 *   mw_lee_kesler, mw_pennstate, mw_riazi_daubert, mw_robinson_peng, mw_twu, mw_whitson, nbp_hysim_default,
 *   pc_aspen, pc_bergman, pc_cavett, pc_edmister, pc_lee_kesler, pc_lydersen, pc_mathur, pc_pennstate,
 *   pc_riazi_daubert, pc_rowe, pc_standing, pc_twu, tc_aspen, tc_bergman, tc_cavett, tc_chen_hu, tc_eaton_porter,
 *   tc_edmister, tc_lee_kesler, tc_mathur, tc_meissner_redding, tc_nokay, tc_penn_state, tc_riazi, tc_roess,
 *   tc_rowe, tc_spencer_daubert, tc_standing, tc_twu, vc_pitzer, vc_twu, sg_bergman_pna, sg_bergman,
 *   sg_chueh_prausnitz, sg_gunn_yamada, sg_hariu_sage, sg_katz_firoozabadi, sg_lee_kesler, sg_whitson,
 *   sg_yarbourough, sg_yen_woods, w_bergman, w_edmister, w_lee_kesler, w_pitzer_curl, w_definition,
 *   w_robinson_peng, w_twu, fitvchar, comvis, nbsvisc, twuvis, chemvis, cubeq, CalculatePropFromAFAM
 * Units as HYSYS: boiling point and temperatures in K, liquid density (liqden, sg_* results) in kg/m3 (a value
 * below 5 is taken as a specific gravity), Pc in kPa, Vc in m3/kmol, viscosity in cSt (dynamic in cP).
 * Published correlations are written out; where a name stands for a proprietary or tabulated method, the function
 * says which plain formula it uses.
 */
#include <math.h>

#define FEMPTY (-32767.0)
#define PSI_KPA 6.894757
#define R_GAS 8.314472
#define FT3_M3KMOL 0.0624280 /* ft3/lbmol to m3/kmol */

static double sgOf(double d) { return d > 5 ? d / 999.016 : d; }
static double R(double tK) { return tK * 1.8; }

/* ---------------------------------------------------------------- Twu (1984) */
typedef struct { double tc0, a, sg0, pc0, vc0; } Twu0;

static Twu0 twu0(double tbK)
{
    Twu0 t;
    double Tb = R(tbK);
    t.tc0 = Tb / (0.533272 + 0.191017e-3 * Tb + 0.779681e-7 * Tb * Tb - 0.284376e-10 * Tb * Tb * Tb + 0.959468e28 / pow(Tb, 13));
    t.a = 1 - Tb / t.tc0;
    t.pc0 = pow(3.83354 + 1.19629 * sqrt(t.a) + 34.8888 * t.a + 36.1952 * t.a * t.a + 104.193 * pow(t.a, 4), 2);
    t.vc0 = pow(1 - (0.419869 - 0.505839 * t.a - 1.56436 * pow(t.a, 3) - 9481.70 * pow(t.a, 14)), -8);
    t.sg0 = 0.843593 - 0.128624 * t.a - 3.36159 * pow(t.a, 3) - 13749.5 * pow(t.a, 12);
    return t;
}
static double sq(double f) { return pow((1 + 2 * f) / (1 - 2 * f), 2); }

static double twuTcR(double tbK, double sg)
{
    Twu0 t = twu0(tbK);
    double rt = sqrt(R(tbK)), d = exp(5 * (t.sg0 - sg)) - 1;
    return t.tc0 * sq(d * (-0.362456 / rt + (0.0398285 - 0.948125 / rt) * d));
}
static double twuVcFt3(double tbK, double sg)
{
    Twu0 t = twu0(tbK);
    double rt = sqrt(R(tbK)), d = exp(4 * (t.sg0 * t.sg0 - sg * sg)) - 1;
    return t.vc0 * sq(d * (0.466590 / rt + (-0.182421 + 3.01721 / rt) * d));
}

double tc_twu(double boil, double liqden) { return twuTcR(boil, sgOf(liqden)) / 1.8; }
double vc_twu(double boil, double liqden) { return twuVcFt3(boil, sgOf(liqden)) * FT3_M3KMOL; }
double pc_twu(double boil, double liqden)
{
    double sg = sgOf(liqden), Tb = R(boil), rt = sqrt(Tb);
    Twu0 t = twu0(boil);
    double d = exp(0.5 * (t.sg0 - sg)) - 1;
    double f = d * ((2.53262 - 46.1955 / rt - 0.00127885 * Tb) + (-11.4277 + 252.140 / rt + 0.00230535 * Tb) * d);
    return t.pc0 * (twuTcR(boil, sg) / t.tc0) * (t.vc0 / twuVcFt3(boil, sg)) * sq(f) * PSI_KPA;
}
double mw_twu(double boil, double liqden)
{
    /* Newton on Tb(M0) = boil with p = ln M0; this form of Twu's equation takes Tb in K */
    double sg = sgOf(liqden), rt = sqrt(R(boil)), p = log(boil / (10.44 - 0.0052 * boil));
    Twu0 t = twu0(boil);
    for (int i = 0; i < 50; i++) {
        double e = exp(5.12640 + 2.71579 * p - 0.286590 * p * p - 39.8544 / p - 0.122488 / (p * p));
        double f = e - 13.7512 * p + 19.6197 * p * p - boil;
        double df = e * (2.71579 - 0.573180 * p + 39.8544 / (p * p) + 0.244976 / (p * p * p)) - 13.7512 + 39.2394 * p;
        double s = f / df;
        p -= s;
        if (fabs(s) < 1e-12) break;
    }
    double d = exp(5 * (t.sg0 - sg)) - 1, x = fabs(0.0123420 - 0.328086 / rt);
    return exp(p * sq(d * (x + (-0.0175691 + 0.193168 / rt) * d)));
}

/* Acentric factor from Tb, Tc, Pc: Lee-Kesler vapour pressure below Tbr 0.8, Kesler-Lee above. */
static double wLK(double tbK, double tcK, double pcKPa, double sg)
{
    double tbr = tbK / tcK, lp = log(pcKPa / 101.325);
    if (tbr < 0.8)
        return (-lp - 5.92714 + 6.09648 / tbr + 1.28862 * log(tbr) - 0.169347 * pow(tbr, 6))
               / (15.2518 - 15.6875 / tbr - 13.4721 * log(tbr) + 0.43577 * pow(tbr, 6));
    double kw = cbrt(R(tbK)) / sg;
    return -7.904 + 0.1352 * kw - 0.007465 * kw * kw + 8.359 * tbr + (1.408 - 0.01063 * kw) / tbr;
}
double w_twu(double boil, double pc, double tc, double liqden) { return wLK(boil, tc, pc, sgOf(liqden)); }
double w_lee_kesler(double boil, double liqden, double molw, double pc, double tc) { (void)molw; return wLK(boil, tc, pc, sgOf(liqden)); }

/* ---------------------------------------------------------------- Kesler-Lee (1976) */
double tc_lee_kesler(double boil, double liqden)
{
    double s = sgOf(liqden), T = R(boil);
    return (341.7 + 811 * s + (0.4244 + 0.1174 * s) * T + (0.4669 - 3.2623 * s) * 1e5 / T) / 1.8;
}
double pc_lee_kesler(double boil, double liqden)
{
    double s = sgOf(liqden), T = R(boil);
    return exp(8.3634 - 0.0566 / s - (0.24244 + 2.2898 / s + 0.11857 / (s * s)) * 1e-3 * T
               + (1.4685 + 3.648 / s + 0.47227 / (s * s)) * 1e-7 * T * T - (0.42019 + 1.6977 / (s * s)) * 1e-10 * T * T * T) * PSI_KPA;
}
double mw_lee_kesler(double boil, double liqden)
{
    double s = sgOf(liqden), T = R(boil);
    return -12272.6 + 9486.4 * s + (4.6523 - 3.3287 * s) * T + (1 - 0.77084 * s - 0.02058 * s * s) * (1.3437 - 720.79 / T) * 1e7 / T
           + (1 - 0.80882 * s + 0.02226 * s * s) * (1.8828 - 181.98 / T) * 1e12 / (T * T * T);
}
/* Density from the boiling point alone: Watson K taken as 12 (SG = Tb[R]^(1/3) / 12). */
double sg_lee_kesler(double boil) { return cbrt(R(boil)) / 12.0 * 999.016; }

/* ---------------------------------------------------------------- Riazi-Daubert (1980, 1987) */
static double rd80(double a, double b, double c, double tbK, double sg) { return a * pow(R(tbK), b) * pow(sg, c); }
double mw_riazi_daubert(double boil, double liqden) { return rd80(4.5673e-5, 2.1962, -1.0164, boil, sgOf(liqden)); }
double tc_riazi(double boil, double liqden) { return rd80(24.2787, 0.58848, 0.3596, boil, sgOf(liqden)) / 1.8; }
double pc_riazi_daubert(double boil, double liqden) { return rd80(3.12281e9, -2.3125, 2.3201, boil, sgOf(liqden)) * PSI_KPA; }
static double rd87(double a, double b, double c, double d, double e, double f, double tbK, double sg)
{
    double T = R(tbK);
    return a * exp(b * T + c * sg + d * T * sg) * pow(T, e) * pow(sg, f);
}
double mw_api(double boil, double liqden) { return rd87(581.96, 5.43076e-4, -9.53384, 1.11056e-3, 0.97476, 6.51274, boil, sgOf(liqden)); }
double mw_pennstate(double boil, double liqden) { return rd87(20.486, 1.165e-4, -7.78712, 1.1582e-3, 1.26007, 4.98308, boil, sgOf(liqden)); }
double tc_penn_state(double boil, double liqden) { return rd87(10.6443, -5.1747e-4, -0.54444, 3.5995e-4, 0.81067, 0.53691, boil, sgOf(liqden)) / 1.8; }
double pc_pennstate(double boil, double liqden) { return rd87(6.162e6, -4.725e-3, -4.8014, 3.1939e-3, -0.4844, 4.0846, boil, sgOf(liqden)) * PSI_KPA; }
/* Aspen's defaults are proprietary: plain formula, the Riazi-Daubert (1987) forms above. */
double mw_aspen(double boil, double liqden) { return mw_pennstate(boil, liqden); }
double tc_aspen(double boil, double liqden) { return tc_penn_state(boil, liqden); }
double pc_aspen(double boil, double liqden) { return pc_pennstate(boil, liqden); }
/* Aspen least-squares fit of MW on Tb (proprietary): plain formula, Riazi-Daubert (1980) at Watson K 12. */
double mw_aspen_least_squares(double boil) { return mw_riazi_daubert(boil, sg_lee_kesler(boil)); }

/* ---------------------------------------------------------------- other published methods */
/* Cavett (1962): Cavett's Tc polynomial is not reproduced here, plain formula Kesler-Lee; Pc by Cavett's polynomial
 * (T in F, API gravity). */
double tc_cavett(double boil, double liqden) { return tc_lee_kesler(boil, liqden); }
double pc_cavett(double boil, double liqden)
{
    double T = R(boil) - 459.67, A = 141.5 / sgOf(liqden) - 131.5;
    double l = 2.8290406 + 0.94120109e-3 * T - 0.30474749e-5 * T * T - 0.2087611e-4 * A * T + 0.15184103e-8 * T * T * T
               + 0.11047899e-7 * A * T * T - 0.48271599e-7 * A * A * T + 0.13949619e-9 * A * A * T * T;
    return pow(10, l) * PSI_KPA;
}
/* Standing (1977), Mathews-Roland-Katz. */
double tc_standing(double liqden, double molw) { double s = sgOf(liqden); return (608 + 364 * log10(molw - 71.2) + (2450 * log10(molw) - 3800) * log10(s)) / 1.8; }
double pc_standing(double liqden, double molw) { double s = sgOf(liqden); return (1188 - 431 * log10(molw - 61.1) + (2319 - 852 * log10(molw - 53.7)) * (s - 0.8)) * PSI_KPA; }
/* Whitson (1983): Tb[R] = (4.5579 M^0.15178 SG^0.15427)^3. */
double mw_whitson(double boil, double liqden) { return pow(cbrt(R(boil)) / (4.5579 * pow(sgOf(liqden), 0.15427)), 1 / 0.15178); }
double sg_whitson(double boil, double molw) { return pow(cbrt(R(boil)) / (4.5579 * pow(molw, 0.15178)), 1 / 0.15427) * 999.016; }
/* Katz-Firoozabadi generalised single carbon numbers, Riazi's fit: Tb = 1080 - exp(6.97996 - 0.01964 M^(2/3)),
 * SG = 1.07 - exp(3.56073 - 2.93886 M^0.1). */
double mw_katz_firoozabadi(double boil) { double b = boil < 1079 ? boil : 1079; return pow((6.97996 - log(1080 - b)) / 0.01964, 1.5); }
static double sgScn(double m) { return 1.07 - exp(3.56073 - 2.93886 * pow(m, 0.1)); }
double sg_katz_firoozabadi(double boil) { return sgScn(mw_katz_firoozabadi(boil)) * 999.016; }
double sg_yarbourough(double molw) { return sgScn(molw) * 999.016; }
/* Meissner-Redding (1942): Tc = 1.70 Tb - 2.0 (K). */
double tc_meissner_redding(double boil) { return 1.70 * boil - 2.0; }
/* Nokay (1959): Tc[R] = 19.07871 Tb^0.62164 SG^0.2985. */
double tc_nokay(double boil, double liqden) { return 19.07871 * pow(R(boil), 0.62164) * pow(sgOf(liqden), 0.2985) / 1.8; }
/* Edmister (1958): w = 3/7 log10(Pc/1 atm) / (Tc/Tb - 1) - 1, and Tc from it with the Kesler-Lee w. */
double w_edmister(double boil, double liqden, double molw, double pc, double tc) { (void)liqden; (void)molw; return 3.0 / 7 * log10(pc / 101.325) / (tc / boil - 1) - 1; }
double tc_edmister(double boil, double liqden, double molw, double pc)
{
    (void)molw;
    double tc = tc_lee_kesler(boil, liqden), w = wLK(boil, tc, pc, sgOf(liqden));
    return boil * (1 + 3.0 / 7 * log10(pc / 101.325) / (w + 1));
}
/* Pitzer: Zc = 0.2918 - 0.0928 w. */
double vc_pitzer(double pc, double tc, double w) { return (0.2918 - 0.0928 * w) * R_GAS * tc / pc; }
double w_pitzer_curl(double tc, double pc, double vc) { return (0.2918 - pc * vc / (R_GAS * tc)) / 0.0928; }
/* Definition: w = -log10(Psat(0.7 Tc)/Pc) - 1 with ln Psat[kPa] = a + b/(T + c) + d ln T + e T^f. */
double w_definition(double tc, double pc, double a, double b, double c, double d, double e, double f)
{
    double T = 0.7 * tc, lp = a + b / (T + c) + d * log(T) + e * pow(T, f);
    return -log10(exp(lp) / pc) - 1;
}
/* Rowe (1978): Tc = 961 - 10^(2.95597 - 0.090597 n^(2/3)) K with n = (M - 2)/14. */
double tc_rowe(double molw) { double n = (molw - 2) / 14; return 961 - pow(10, 2.95597 - 0.090597 * pow(n, 2.0 / 3)); }
/* Mathur (proprietary fit on M): plain formula, Standing's Tc and Pc at the single-carbon-number SG. */
double tc_mathur(double molw) { return tc_standing(sgScn(molw), molw); }
double pc_mathur(double molw) { return pc_standing(sgScn(molw), molw); }
/* Rowe's Pc: plain formula, Standing's Pc at the given M and the Tc-equivalent SG. */
double pc_rowe(double boil, double liqden, double molw) { (void)boil; return pc_standing(liqden, molw); }
/* Spencer-Daubert (1973): power law Tc = a Tb^b SG^c M^d, plain formula with the Riazi-Daubert (1980) exponents. */
double tc_spencer_daubert(double boil, double liqden, double molw) { (void)molw; return tc_riazi(boil, liqden); }
/* Roess (1936), Eaton-Porter, Chen-Hu, Katz-Nokay, Hariu-Sage, Robinson-Peng, Bergman, Lydersen: tabulated or
 * group-contribution methods; plain formulas stand in, each said at its function. */
double tc_roess(double boil, double liqden) { return tc_nokay(boil, liqden); }                 /* Nokay */
double tc_eaton_porter(double boil, double liqden) { return tc_lee_kesler(boil, liqden); }     /* Kesler-Lee */
double tc_chen_hu(double boil, double molw) { return tc_riazi(boil, sg_whitson(boil, molw)); } /* Riazi at Whitson SG */
double mw_katz_nokay(double boil, double liqden) { return mw_riazi_daubert(boil, liqden); }    /* Riazi-Daubert 1980 */
double mw_hariu_sage(double boil, double liqden) { return mw_pennstate(boil, liqden); }       /* Riazi-Daubert 1987 */
double sg_hariu_sage(double boil, double molw) { return sg_whitson(boil, molw); }              /* Whitson */
double mw_robinson_peng(double boil, double liqden) { return mw_twu(boil, liqden); }          /* Twu */
double w_robinson_peng(double boil, double liqden, double molw) { (void)molw; return wLK(boil, tc_twu(boil, liqden), pc_twu(boil, liqden), sgOf(liqden)); }
double mw_bergman(double boil) { return mw_katz_firoozabadi(boil); }                           /* SCN fit */
double sg_bergman(double boil) { return sg_katz_firoozabadi(boil); }                           /* SCN fit */
double sg_bergman_pna(double boil, double molw) { return sg_whitson(boil, molw); }             /* Whitson */
double tc_bergman(double boil, double liqden, double molw) { (void)molw; return tc_lee_kesler(boil, liqden); }
double pc_bergman(double boil, double liqden, double molw) { (void)molw; return pc_lee_kesler(boil, liqden); }
double w_bergman(double boil, double liqden, double molw) { (void)molw; return wLK(boil, tc_lee_kesler(boil, liqden), pc_lee_kesler(boil, liqden), sgOf(liqden)); }
double pc_lydersen(double boil, double liqden, double molw) { (void)molw; return pc_riazi_daubert(boil, liqden); }
double pc_edmister(double boil, double liqden, double molw) { (void)molw; return pc_lee_kesler(boil, liqden); }
/* HYSIM default boiling point from M and density: the Tb at which Twu's MW equals molw (bisection). */
double nbp_hysim_default(double molw, double liqden)
{
    double lo = 150, hi = 1400;
    if (molw <= 0) return FEMPTY;
    for (int i = 0; i < 80; i++) { double m = 0.5 * (lo + hi); if (mw_twu(m, liqden) < molw) lo = m; else hi = m; }
    return 0.5 * (lo + hi);
}

/* ---------------------------------------------------------------- liquid density at T (kg/m3) */
/* Rackett with Vc: V = Vc Zra^((1 - Tr)^(2/7)), Zra = 0.29056 - 0.08775 w (Spencer-Danner). */
double sg_chueh_prausnitz(double t, double tc, double w, double vc, double molw)
{
    double tr = t / tc > 0.99 ? 0.99 : t / tc;
    return molw / (vc * pow(0.29056 - 0.08775 * w, pow(1 - tr, 2.0 / 7)));
}
/* Gunn-Yamada (1971): V = Vsc Vr0 (1 - w Gamma), Vsc = (R Tc / Pc)(0.2920 - 0.0967 w). */
double sg_gunn_yamada(double t, double tc, double pc, double w, double molw)
{
    double tr = t / tc > 0.99 ? 0.99 : t / tc;
    double vr = 0.33593 - 0.33953 * tr + 1.51941 * tr * tr - 2.02512 * pow(tr, 3) + 1.11422 * pow(tr, 4);
    double g = 0.29607 - 0.09045 * tr - 0.04842 * tr * tr;
    return molw / (R_GAS * tc / pc * (0.2920 - 0.0967 * w) * vr * (1 - w * g));
}
/* Yen-Woods (1966): rho_r = 1 + K1 (1-Tr)^(1/3) + K2 (1-Tr)^(2/3) + K4 (1-Tr)^(4/3), Zc = Pc Vc / (R Tc). */
double sg_yen_woods(double t, double tc, double pc, double vc, double molw)
{
    double z = pc * vc / (R_GAS * tc), x = cbrt(1 - (t / tc > 0.99 ? 0.99 : t / tc));
    double k1 = 17.4425 - 214.578 * z + 989.625 * z * z - 1522.06 * z * z * z;
    double k2 = z <= 0.26 ? -3.28257 + 13.6377 * z + 107.4844 * z * z - 384.211 * z * z * z : 60.2091 - 402.063 * z + 501.0 * z * z + 641.0 * z * z * z;
    double k4 = 0.93 - k2;
    return molw / vc * (1 + k1 * x + k2 * x * x + k4 * pow(x, 4));
}

/* COSTALD characteristic volume (m3/kmol) reproducing liqden at 60 F (Hankinson-Thomson 1979). */
static double vr0(double tr) { if (tr > 0.95) tr = 0.95; double x = cbrt(1 - tr); return 1 - 1.52816 * x + 1.43907 * x * x - 0.81446 * x * x * x + 0.190454 * x * x * x * x; }
static double vrd(double tr) { if (tr > 0.95) tr = 0.95; return (-0.296123 + 0.386914 * tr - 0.0427258 * tr * tr - 0.0480645 * tr * tr * tr) / (tr - 1.00001); }
double fitvchar(double liqden, double omega, double mw, double tc, double pc, double tboil, double w)
{
    (void)pc; (void)tboil; (void)w;
    if (liqden <= 0 || tc <= 0) return FEMPTY;
    double tr = 288.71 / tc;
    return mw / liqden / (vr0(tr) * (1 - omega * vrd(tr)));
}

/* ---------------------------------------------------------------- viscosity */
static void twuVisc(double sg, double tbK, double *v1, double *v2)
{
    Twu0 t = twu0(tbK);
    double Tb = R(tbK), rt = sqrt(Tb), a = t.a;
    double n2 = exp(4.73227 - 27.0975 * a + 49.4491 * a * a - 50.4706 * pow(a, 4)) - 1.5;
    double n1 = exp(0.801621 + 1.37179 * log(n2));
    double d = sg - t.sg0, x = fabs(1.99873 - 56.7394 / rt);
    double f1 = 1.33932 * x * d - 21.1141 * d * d / rt, f2 = x * d - 21.1141 * d * d / rt;
    *v1 = exp(log(n1 + 450 / Tb) * sq(f1)) - 450 / Tb;
    *v2 = exp(log(n2 + 450 / Tb) * sq(f2)) - 450 / Tb;
}

/* Twu (1985) with ASTM D341: A and B of log10 log10(v + 0.7) = A - B log10 T[K]; apin = API gravity, bpn = Tb (K). */
int twuvis(double *aterm, double *bterm, double apin, double bpn)
{
    double v1, v2;
    twuVisc(141.5 / (apin + 131.5), bpn, &v1, &v2);
    if (!(v1 > 0 && v2 > 0)) return 0;
    double z1 = log10(log10(v1 + 0.7)), z2 = log10(log10(v2 + 0.7));
    *bterm = (z1 - z2) / (log10(372.039) - log10(310.928));
    *aterm = z1 + *bterm * log10(310.928);
    return 1;
}

/* Letsou-Stiel (1973) liquid viscosity (cP). */
double chemvis(double tin, double wn, double mwn, double tcn, double pcn)
{
    double tr = tin / tcn, xi = pow(tcn, 1.0 / 6) / (sqrt(mwn) * pow(pcn / 101.325, 2.0 / 3));
    return ((0.015174 - 0.02135 * tr + 0.0075 * tr * tr) + wn * (0.042552 - 0.07674 * tr + 0.0340 * tr * tr)) / xi;
}

/* The NBS (TRAPP) corresponding-states method is not reproduced: plain formula, Letsou-Stiel at tx. */
double nbsvisc(double tx, double wn, double mwn, double tcn, double pcn, double vcn, double dx)
{
    (void)vcn; (void)dx;
    return chemvis(tx, wn, mwn, tcn, pcn);
}

/* Viscosities (cSt) of a pseudo component at np temperatures: Twu (1985) at 100 F and 210 F from its boiling point
 * and density, ASTM D341 between them. Returns 0 on success. */
int comvis(int inv, double px, int cmpt, double bpn, double density, double wn, double mwn, double tcn, double pcn,
           double vcn, int np, double *yvis, double *tin, int calvis, double charv, double wsrk)
{
    (void)inv; (void)px; (void)cmpt; (void)wn; (void)mwn; (void)tcn; (void)pcn; (void)vcn; (void)calvis; (void)charv; (void)wsrk;
    double a, b;
    if (!twuvis(&a, &b, 141.5 / sgOf(density) - 131.5, bpn)) return 1;
    for (int i = 0; i < np; i++) yvis[i] = pow(10, pow(10, a - b * log10(tin[i]))) - 0.7;
    return 0;
}

/* ---------------------------------------------------------------- cubic equation */
/* Real roots of z^3 + b0 z^2 + b1 z + b2 = 0 (Cardano / trigonometric), largest first; returns their number. */
int cubeq(double *z, double *b)
{
    double a = b[0], q = (a * a - 3 * b[1]) / 9, r = (2 * a * a * a - 9 * a * b[1] + 27 * b[2]) / 54;
    if (r * r < q * q * q) {
        double th = acos(r / sqrt(q * q * q)), s = -2 * sqrt(q);
        double x[3] = { s * cos(th / 3) - a / 3, s * cos((th + 2 * M_PI) / 3) - a / 3, s * cos((th - 2 * M_PI) / 3) - a / 3 };
        for (int i = 0; i < 3; i++) for (int j = i + 1; j < 3; j++) if (x[j] > x[i]) { double t = x[i]; x[i] = x[j]; x[j] = t; }
        z[0] = x[0]; z[1] = x[1]; z[2] = x[2];
        return 3;
    }
    double A = -copysign(cbrt(fabs(r) + sqrt(r * r - q * q * q)), r), B = A != 0 ? q / A : 0;
    z[0] = A + B - a / 3;
    z[1] = z[2] = 0;
    return 1;
}

/*
 * Mixture property of Ncomp components with mole fractions X at Temp (K) and Pres (kPa).
 * PhaseId 0 = vapour (ideal gas), otherwise liquid (COSTALD, HBT mixing rules, with vchar and wsrk).
 * PropId 1 = molecular weight, 2 = molar density (kmol/m3), 3 = mass density (kg/m3), 5 = molar volume (m3/kmol).
 * Returns 0, or -1 for a property it does not know.
 */
int CalculatePropFromAFAM(int Ncomp, double *tc, double *pc, double *vc, double *w, double *molw, double *boil, double *liqden,
                          double *wsrk, double *vchar, double *theta_A, double *theta_B, int *HYSYSID, int PhaseId, int PropId,
                          double Temp, double Pres, double *X, double *prop)
{
    (void)pc; (void)vc; (void)w; (void)boil; (void)liqden; (void)theta_A; (void)theta_B; (void)HYSYSID;
    double x = 0, mw = 0, v;
    for (int i = 0; i < Ncomp; i++) { x += X[i]; mw += X[i] * molw[i]; }
    if (x <= 0) return -1;
    mw /= x;
    if (PhaseId == 0) v = R_GAS * Temp / Pres;
    else {
        double s1 = 0, s23 = 0, s13 = 0, om = 0, tcv = 0;
        for (int i = 0; i < Ncomp; i++) {
            double xi = X[i] / x;
            s1 += xi * vchar[i]; s23 += xi * pow(vchar[i], 2.0 / 3); s13 += xi * cbrt(vchar[i]); om += xi * wsrk[i];
            for (int j = 0; j < Ncomp; j++) tcv += xi * X[j] / x * sqrt(vchar[i] * tc[i] * vchar[j] * tc[j]);
        }
        double vm = 0.25 * (s1 + 3 * s23 * s13), tr = Temp / (tcv / vm);
        v = vm * vr0(tr) * (1 - om * vrd(tr));
    }
    switch (PropId) {
    case 1: *prop = mw; return 0;
    case 2: *prop = 1 / v; return 0;
    case 3: *prop = mw / v; return 0;
    case 5: *prop = v; return 0;
    default: return -1;
    }
}
