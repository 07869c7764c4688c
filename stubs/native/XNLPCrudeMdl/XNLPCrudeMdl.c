/*
 * Stand-in for XNLPCrudeMdl.dll, the native SCD crude model (the DLL that 007 CSCDWrapper P/Invokes).
 * Only the entry points that the SCD Visualization jobs, 002 BuildTestSCD and the
 * 006 SCD tower reach. It keeps the definitions (options, property types, micro-cut slates,
 * crudes and their assay properties, crude feeds, mixers, columns with product cuts, pure component
 * cuts and cut properties, splitters) in memory, with a configuration state each; named input and
 * output variable sets over one table of model variables; its own plain text case format
 * (tab-separated, one definition a line) for persist and restore; and a closed-form column solve:
 * the charge is the flow-weighted mix of the crude assays of the column feeds; every micro-cut goes
 * to the pure component product that names it, or else to the lightest product cut whose effective
 * cut point (ECP) is at or above the micro-cut's mid boiling point (the heaviest cut takes the rest);
 * product properties are blended from the micro-cuts by yield (by volume, by weight, inverse, or the
 * temperature at a percent distilled for the T01..T99 rules). The XLP matrix is written as text.
 * Separation indexes and ECP offsets are kept and reported but do not enter the solve.
 * Fixed model data (reconciliation targets) name a product (its flow), a tagged product property, a feed (its
 * rate) or a model variable. The XLP file holds the case text, the matrix and the fixed data, so that the
 * simulation host stand-in (oomfhost) rebuilds the same model from it. With the preference TRACELEVEL HIGH every
 * solve through an entry point appends the product flows to XNLPCrudeMdl.trc in the work directory (or the
 * current directory).
 * Names are at most 61 characters; name lists are returned as consecutive NUL-terminated strings.
 * File names may use a backslash as directory separator (the callers build Windows paths), as Mono's
 * IOMAP allows.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <stdarg.h>

#define NAMELEN 128
#define MAXSTR 61

typedef struct { char name[NAMELEN]; char value[NAMELEN]; } Opt;
typedef struct { char name[NAMELEN]; int id, blend; double lo, hi; int canNeg, analysis; } Prop;
typedef struct { char name[NAMELEN]; double bp, fvt; int pure; } MCut;
typedef struct { char name[NAMELEN]; int id, n; MCut *mc; } Slate;
typedef struct { char name[NAMELEN]; int config; double *v; } CrudeProp;
typedef struct { char name[NAMELEN]; int slate, config, nprop; CrudeProp *props; } Crude;
typedef struct { char name[NAMELEN]; char crude[NAMELEN]; double est, lo, hi; int config; } Feed;
typedef struct { char name[NAMELEN]; int type; } Src;
typedef struct { char name[NAMELEN]; int config, nsrc; Src *src; } Mixer;
typedef struct { char prop[NAMELEN]; char tag[NAMELEN]; double lo, hi; } CutProp;
typedef struct {
    char name[NAMELEN]; char ecpTag[NAMELEN]; int top, config, nprop;
    double ecp, ecpLo, ecpUp, ecpStep, off, offLo, offUp, siTop, siBot, ecpWork;
    CutProp *props; double *flows; double flow;
} Cut;
typedef struct { char strm[NAMELEN]; char comp[NAMELEN]; int config; double *flows; double flow; } Pure;
typedef struct {
    char name[NAMELEN]; char tag[NAMELEN]; char src[NAMELEN];
    int phys, srcType, config, ncut, npure, nmc, solved;
    double lo, hi, feed; Cut *cuts; Pure *pures; double *charge;
} Column;
typedef struct { char name[NAMELEN]; char pub[NAMELEN]; int num, vary, config; double frac, lo, hi; } SplitProd;
typedef struct { char name[NAMELEN]; char src[NAMELEN]; int srcType, config, nprod; SplitProd *prods; } Splitter;
typedef struct { char name[NAMELEN]; double value; } Var;
typedef struct { char name[NAMELEN]; int input, n; int *vars; } VarSet;
typedef struct { char name[NAMELEN]; double value, weight; } FixData;

typedef struct {
    int nopt, nprop, nslate, ncrude, nfeed, nmix, ncol, nsplit, nvar, nset, nfix;
    Opt *opts; Prop *props; Slate *slates; Crude *crudes; Feed *feeds; Mixer *mixers;
    Column *cols; Splitter *splits; Var *vars; VarSet *sets; FixData *fix;
    char *xlp;
    char workDir[1024];
} Model;

#define GROW(arr, n) (arr = realloc(arr, sizeof(*(arr)) * ((n) + 1)), memset(&(arr)[n], 0, sizeof(*(arr))), &(arr)[(n)++])

static void cpy(char *dst, const char *src)
{
    snprintf(dst, MAXSTR + 1, "%s", src ? src : "");
}

static FILE *openFile(const char *file, const char *mode)
{
    char path[4096];
    snprintf(path, sizeof path, "%s", file);
    for (char *p = path; *p; p++) if (*p == '\\') *p = '/';
    return fopen(path, mode);
}

/* name lists: consecutive NUL-terminated strings */
static unsigned char *putname(unsigned char *buf, const char *name)
{
    size_t len = strlen(name);
    if (len > MAXSTR) len = MAXSTR;
    memcpy(buf, name, len);
    buf[len] = 0;
    return buf + len + 1;
}

/* ---------------- lookups ---------------- */

static const char *option(Model *m, const char *name, const char *dflt)
{
    for (int i = 0; i < m->nopt; i++)
        if (strcmp(m->opts[i].name, name) == 0) return m->opts[i].value;
    return dflt;
}

static Prop *findProp(Model *m, const char *name)
{
    for (int i = 0; i < m->nprop; i++) if (strcmp(m->props[i].name, name) == 0) return &m->props[i];
    return NULL;
}

static Slate *findSlate(Model *m, const char *name)
{
    for (int i = 0; i < m->nslate; i++) if (strcmp(m->slates[i].name, name) == 0) return &m->slates[i];
    return NULL;
}

static Slate *slateById(Model *m, int id)
{
    for (int i = 0; i < m->nslate; i++) if (m->slates[i].id == id) return &m->slates[i];
    return m->nslate > 0 ? &m->slates[0] : NULL;
}

static Crude *findCrude(Model *m, const char *name)
{
    for (int i = 0; i < m->ncrude; i++) if (strcmp(m->crudes[i].name, name) == 0) return &m->crudes[i];
    return NULL;
}

static CrudeProp *findCrudeProp(Crude *c, const char *name)
{
    for (int i = 0; i < c->nprop; i++) if (strcmp(c->props[i].name, name) == 0) return &c->props[i];
    return NULL;
}

static Feed *findFeed(Model *m, const char *name)
{
    for (int i = 0; i < m->nfeed; i++) if (strcmp(m->feeds[i].name, name) == 0) return &m->feeds[i];
    return NULL;
}

static Mixer *findMixer(Model *m, const char *name)
{
    for (int i = 0; i < m->nmix; i++) if (strcmp(m->mixers[i].name, name) == 0) return &m->mixers[i];
    return NULL;
}

static Column *findCol(Model *m, const char *name)
{
    for (int i = 0; i < m->ncol; i++) if (strcmp(m->cols[i].name, name) == 0) return &m->cols[i];
    return NULL;
}

static Cut *findCutIn(Column *c, const char *name)
{
    for (int i = 0; i < c->ncut; i++) if (strcmp(c->cuts[i].name, name) == 0) return &c->cuts[i];
    return NULL;
}

static Cut *findCut(Model *m, const char *name, Column **col)
{
    for (int i = 0; i < m->ncol; i++) {
        Cut *cut = findCutIn(&m->cols[i], name);
        if (cut) { if (col) *col = &m->cols[i]; return cut; }
    }
    return NULL;
}

static Pure *findPureIn(Column *c, const char *strm)
{
    for (int i = 0; i < c->npure; i++) if (strcmp(c->pures[i].strm, strm) == 0) return &c->pures[i];
    return NULL;
}

static Splitter *findSplit(Model *m, const char *name)
{
    for (int i = 0; i < m->nsplit; i++) if (strcmp(m->splits[i].name, name) == 0) return &m->splits[i];
    return NULL;
}

static SplitProd *findSplitProd(Splitter *s, const char *name)
{
    for (int i = 0; i < s->nprod; i++) if (strcmp(s->prods[i].name, name) == 0) return &s->prods[i];
    return NULL;
}

/* ---------------- model variables ---------------- */

static int findVar(Model *m, const char *name)
{
    for (int i = 0; i < m->nvar; i++) if (strcmp(m->vars[i].name, name) == 0) return i;
    return -1;
}

static int var(Model *m, const char *name, double init)
{
    int i = findVar(m, name);
    if (i >= 0) return i;
    Var *v = GROW(m->vars, m->nvar);
    cpy(v->name, name);
    v->value = init;
    return m->nvar - 1;
}

static void setVar(Model *m, const char *name, double value)
{
    int i = var(m, name, value);
    m->vars[i].value = value;
}

static double getVar(Model *m, const char *name, double dflt)
{
    int i = findVar(m, name);
    return i >= 0 ? m->vars[i].value : dflt;
}

static void vname(char *out, const char *a, const char *b)
{
    snprintf(out, NAMELEN, "%s%s", a, b);
}

static void ecpVarName(char *out, Cut *cut)
{
    if (cut->ecpTag[0]) cpy(out, cut->ecpTag); else vname(out, cut->name, ".ECP");
}

static VarSet *findSet(Model *m, const char *name, int input)
{
    for (int i = 0; i < m->nset; i++)
        if (m->sets[i].input == input && strcmp(m->sets[i].name, name) == 0) return &m->sets[i];
    return NULL;
}

static VarSet *newSet(Model *m, const char *name, int input, int *handle)
{
    VarSet *s = findSet(m, name, input);
    if (!s) { s = GROW(m->sets, m->nset); cpy(s->name, name); s->input = input; }
    free(s->vars);
    s->vars = NULL;
    s->n = 0;
    *handle = (int)(s - m->sets) + 1;
    return s;
}

static void addToSet(VarSet *s, int varIndex)
{
    s->vars = realloc(s->vars, sizeof(int) * (s->n + 1));
    s->vars[s->n++] = varIndex;
}

static double feedFlowInput(Model *m, Feed *f)
{
    char n[NAMELEN];
    vname(n, f->name, ".FLOW");
    return getVar(m, n, f->est);
}

/* ---------------- closed-form solve ---------------- */

static int isAnalysisRule(Prop *p)
{
    return p->analysis || (p->blend >= 6 && p->blend <= 104);
}

static void mcRange(MCut *mc, double *lo, double *hi)
{
    double half = fabs(mc->fvt - mc->bp);
    *lo = mc->bp - half;
    *hi = mc->bp + half;
}

/* temperature at a distilled fraction of a stream given as micro-cut flows */
static double tempAt(Slate *s, const double *flows, double frac)
{
    double total = 0, cum = 0, lo, hi;
    int first = -1;
    int *order = malloc(sizeof(int) * s->n);
    int n = 0;
    for (int i = 0; i < s->n; i++) if (flows[i] > 0) { order[n++] = i; total += flows[i]; }
    for (int i = 1; i < n; i++)   /* sort by boiling point */
        for (int j = i; j > 0 && s->mc[order[j]].bp < s->mc[order[j - 1]].bp; j--) {
            int t = order[j]; order[j] = order[j - 1]; order[j - 1] = t;
        }
    double result = NAN;
    if (n > 0 && total > 0) {
        first = order[0];
        mcRange(&s->mc[first], &lo, &hi);
        result = lo;
        for (int k = 0; k < n; k++) {
            double f = flows[order[k]] / total;
            mcRange(&s->mc[order[k]], &lo, &hi);
            if (frac <= cum + f || k == n - 1) {
                double t = f > 0 ? (frac - cum) / f : 1.0;
                if (t < 0) t = 0;
                if (t > 1) t = 1;
                result = lo + t * (hi - lo);
                break;
            }
            cum += f;
        }
    }
    free(order);
    return result;
}

/* the property values of the charge for one micro-cut property, flow-weighted over the feeds */
typedef struct { Crude *crude; double flow; double *frac; } Source;

static int columnSources(Model *m, Column *c, Source **out)
{
    int n = 0;
    Source *src = NULL;
    if (c->srcType == 2) {
        Feed *f = findFeed(m, c->src);
        if (f && f->config) { src = realloc(src, sizeof(Source) * (n + 1)); src[n].crude = findCrude(m, f->crude); src[n++].flow = feedFlowInput(m, f); }
    } else if (c->srcType == 0) {
        Mixer *x = findMixer(m, c->src);
        for (int i = 0; x && i < x->nsrc; i++) {
            Feed *f = findFeed(m, x->src[i].name);
            if (f && f->config) { src = realloc(src, sizeof(Source) * (n + 1)); src[n].crude = findCrude(m, f->crude); src[n++].flow = feedFlowInput(m, f); }
        }
    }
    *out = src;
    return n;
}

/* value of a property for one micro-cut of the charge, weighted by the flow each crude brings */
static double chargeValue(Source *src, int nsrc, const char *propName, int i)
{
    double vw = 0, v = 0;
    for (int k = 0; k < nsrc; k++) {
        CrudeProp *cp = src[k].crude ? findCrudeProp(src[k].crude, propName) : NULL;
        double w = src[k].flow * src[k].frac[i];
        if (cp && cp->config && w > 0 && isfinite(cp->v[i])) { vw += w; v += w * cp->v[i]; }
    }
    return vw > 0 ? v / vw : NAN;
}

static double blendProp(Model *m, Slate *s, Source *src, int nsrc, Prop *p, const double *flows, const double *spg)
{
    if (isAnalysisRule(p)) {
        int pct = p->blend >= 6 ? p->blend - 5 : atoi(p->name + 1);
        return tempAt(s, flows, pct / 100.0);
    }
    int weightBasis = strcmp(option(m, "FLOWBASIS", "VOLUME"), "WEIGHT") == 0;
    double sw = 0, swx = 0, swinv = 0;
    for (int i = 0; i < s->n; i++) {
        if (flows[i] <= 0) continue;
        double v = chargeValue(src, nsrc, p->name, i);
        if (!isfinite(v)) continue;
        double w = flows[i];
        if (p->blend == 1 && !weightBasis && spg && isfinite(spg[i])) w *= spg[i];
        if (p->blend == 2 && weightBasis && spg && isfinite(spg[i]) && spg[i] != 0) w /= spg[i];
        sw += w;
        swx += w * v;
        if (v != 0) swinv += w / v;
    }
    if (sw <= 0) return NAN;
    if (p->blend == 5) return swinv != 0 ? sw / swinv : NAN;
    return swx / sw;
}

static void writeStream(Model *m, Slate *s, Source *src, int nsrc, const char *prefix, const double *flows,
                        double total, Prop *spgProp)
{
    char n[NAMELEN * 2];
    snprintf(n, sizeof n, "%s.FLOW", prefix); setVar(m, n, total);
    for (int i = 0; i < s->n; i++) {
        snprintf(n, sizeof n, "%s.%s", prefix, s->mc[i].name); setVar(m, n, flows[i]);
    }
    snprintf(n, sizeof n, "%s.SPG", prefix);
    setVar(m, n, spgProp ? blendProp(m, s, src, nsrc, spgProp, flows, NULL) : NAN);
}

static int solveColumn(Model *m, Column *c)
{
    Source *src;
    int nsrc = columnSources(m, c, &src);
    if (nsrc == 0 || !src[0].crude) { free(src); return 1; }
    Slate *s = slateById(m, src[0].crude->slate);
    if (!s) { free(src); return 1; }
    int nmc = s->n;
    const char *volProp = option(m, "VOLCOMPPROPID", "VOLPCT");
    const char *wtProp = option(m, "WTCOMPPROPID", "WTPCT");
    int weightBasis = strcmp(option(m, "FLOWBASIS", "VOLUME"), "WEIGHT") == 0;
    Prop *spgProp = findProp(m, option(m, "SPGRPROPID", "SPGR"));

    /* charge: micro-cut flows of the mixed feeds */
    free(c->charge);
    c->charge = calloc(nmc, sizeof(double));
    c->nmc = nmc;
    c->feed = 0;
    for (int k = 0; k < nsrc; k++) {
        src[k].frac = calloc(nmc, sizeof(double));
        CrudeProp *cp = findCrudeProp(src[k].crude, weightBasis ? wtProp : volProp);
        if (!cp) cp = findCrudeProp(src[k].crude, weightBasis ? volProp : wtProp);
        double sum = 0;
        for (int i = 0; cp && i < nmc; i++) sum += cp->v[i];
        for (int i = 0; cp && sum > 0 && i < nmc; i++) src[k].frac[i] = cp->v[i] / sum;
        for (int i = 0; i < nmc; i++) c->charge[i] += src[k].flow * src[k].frac[i];
        c->feed += src[k].flow;
    }
    double *spg = NULL;
    if (spgProp) {
        spg = malloc(sizeof(double) * nmc);
        for (int i = 0; i < nmc; i++) spg[i] = chargeValue(src, nsrc, spgProp->name, i);
    }

    /* products: pure components by name, the rest by effective cut point */
    int *order = malloc(sizeof(int) * (c->ncut + 1));
    int nord = 0;
    for (int j = 0; j < c->ncut; j++) {
        Cut *cut = &c->cuts[j];
        char n[NAMELEN];
        ecpVarName(n, cut);
        cut->ecpWork = getVar(m, n, cut->ecp);
        free(cut->flows);
        cut->flows = calloc(nmc, sizeof(double));
        cut->flow = 0;
        if (cut->config) order[nord++] = j;
    }
    for (int i = 1; i < nord; i++)
        for (int j = i; j > 0 && c->cuts[order[j]].ecpWork < c->cuts[order[j - 1]].ecpWork; j--) {
            int t = order[j]; order[j] = order[j - 1]; order[j - 1] = t;
        }
    for (int j = 0; j < c->npure; j++) {
        free(c->pures[j].flows);
        c->pures[j].flows = calloc(nmc, sizeof(double));
        c->pures[j].flow = 0;
    }
    for (int i = 0; i < nmc; i++) {
        int done = 0;
        for (int j = 0; j < c->npure && !done; j++) {
            Pure *p = &c->pures[j];
            if (p->config && strcmp(p->comp, s->mc[i].name) == 0) { p->flows[i] = c->charge[i]; p->flow += c->charge[i]; done = 1; }
        }
        for (int k = 0; k < nord && !done; k++) {
            Cut *cut = &c->cuts[order[k]];
            if (s->mc[i].bp <= cut->ecpWork || k == nord - 1) { cut->flows[i] = c->charge[i]; cut->flow += c->charge[i]; done = 1; }
        }
    }
    free(order);

    /* model variables of the column */
    char n[NAMELEN * 2];
    snprintf(n, sizeof n, "%s.FEED", c->name); setVar(m, n, c->feed);
    snprintf(n, sizeof n, "%s.CHARGE", c->name);
    writeStream(m, s, src, nsrc, n, c->charge, c->feed, spgProp);
    for (int j = 0; j < c->npure; j++) {
        Pure *p = &c->pures[j];
        writeStream(m, s, src, nsrc, p->strm, p->flows, p->flow, spgProp);
        for (int q = 0; q < m->nprop; q++) {
            snprintf(n, sizeof n, "%s%s", p->strm, m->props[q].name);
            setVar(m, n, blendProp(m, s, src, nsrc, &m->props[q], p->flows, spg));
        }
    }
    for (int j = 0; j < c->ncut; j++) {
        Cut *cut = &c->cuts[j];
        writeStream(m, s, src, nsrc, cut->name, cut->flows, cut->flow, spgProp);
        for (int q = 0; q < m->nprop; q++) {
            snprintf(n, sizeof n, "%s%s", cut->name, m->props[q].name);
            setVar(m, n, blendProp(m, s, src, nsrc, &m->props[q], cut->flows, spg));
        }
    }
    for (int k = 0; k < nsrc; k++) free(src[k].frac);
    free(src);
    free(spg);
    c->solved = 1;
    return 0;
}

static int solveAll(Model *m)
{
    int status = 0;
    for (int i = 0; i < m->ncol; i++)
        if (m->cols[i].config && solveColumn(m, &m->cols[i]) != 0) status = 1;
    return status;
}

/* the product flows of every solved column, appended to the trace file when TRACELEVEL is HIGH */
static void trace(Model *m)
{
    char path[1200];
    if (strcmp(option(m, "TRACELEVEL", "LOW"), "HIGH") != 0) return;
    snprintf(path, sizeof path, "%s%sXNLPCrudeMdl.trc", m->workDir, m->workDir[0] ? "/" : "");
    FILE *f = openFile(path, "a");
    if (!f) return;
    for (int i = 0; i < m->ncol; i++) {
        Column *c = &m->cols[i];
        if (!c->config || !c->solved) continue;
        fprintf(f, "SOLVE\t%s\t%.10g\n", c->name, c->feed);
        for (int j = 0; j < c->npure; j++) fprintf(f, "PRODUCT\t%s\t%.10g\n", c->pures[j].strm, c->pures[j].flow);
        for (int j = 0; j < c->ncut; j++) fprintf(f, "PRODUCT\t%s\t%.10g\n", c->cuts[j].name, c->cuts[j].flow);
    }
    fclose(f);
}

/* the model quantity a fixed datum names: a product's flow, a tagged product property, a feed's rate, or a variable */
static double fixedDataValue(Model *m, const char *name)
{
    char n[NAMELEN * 2];
    for (int i = 0; i < m->ncol; i++) {
        Column *c = &m->cols[i];
        for (int j = 0; j < c->ncut; j++) {
            Cut *cut = &c->cuts[j];
            if (strcmp(cut->name, name) == 0) return c->solved ? cut->flow : NAN;
            for (int k = 0; k < cut->nprop; k++)
                if (cut->props[k].tag[0] && strcmp(cut->props[k].tag, name) == 0) {
                    snprintf(n, sizeof n, "%s%s", cut->name, cut->props[k].prop);
                    return getVar(m, n, NAN);
                }
        }
        for (int j = 0; j < c->npure; j++) if (strcmp(c->pures[j].strm, name) == 0) return c->solved ? c->pures[j].flow : NAN;
    }
    Feed *f = findFeed(m, name);
    if (f) return feedFlowInput(m, f);
    return getVar(m, name, NAN);
}

/* reconciliation objective: weighted L1 distance of the fixed data */
static double reconObjective(Model *m)
{
    double obj = 0;
    for (int i = 0; i < m->nfix; i++) {
        double v = fixedDataValue(m, m->fix[i].name);
        if (isfinite(v)) obj += m->fix[i].weight * fabs(v - m->fix[i].value);
    }
    return obj;
}

/* input variables back to the definitions they came from */
static void resetInputs(Model *m, int toDefinitions)
{
    char n[NAMELEN * 2];
    for (int i = 0; i < m->nfeed; i++) {
        snprintf(n, sizeof n, "%s.FLOW", m->feeds[i].name);
        if (toDefinitions) m->feeds[i].est = getVar(m, n, m->feeds[i].est);
        else if (findVar(m, n) >= 0) setVar(m, n, m->feeds[i].est);
    }
    for (int c = 0; c < m->ncol; c++)
        for (int j = 0; j < m->cols[c].ncut; j++) {
            Cut *cut = &m->cols[c].cuts[j];
            double *vals[3] = { &cut->siTop, &cut->siBot, &cut->off };
            const char *suf[3] = { ".SITOP", ".SIBOT", ".ECPOFFSET" };
            ecpVarName(n, cut);
            if (toDefinitions) cut->ecp = getVar(m, n, cut->ecp);
            else if (findVar(m, n) >= 0) setVar(m, n, cut->ecp);
            for (int k = 0; k < 3; k++) {
                snprintf(n, sizeof n, "%s%s", cut->name, suf[k]);
                if (toDefinitions) *vals[k] = getVar(m, n, *vals[k]);
                else if (findVar(m, n) >= 0) setVar(m, n, *vals[k]);
            }
        }
}

/* ---------------- create / destroy / preferences ---------------- */

int XSCDcreate(void **ctrl, int traceLev, const char *systemDir, const char *workDir, const char *oomfDir)
{
    Model *m = calloc(1, sizeof(Model));
    *ctrl = m;
    if (m && workDir) snprintf(m->workDir, sizeof m->workDir, "%s", workDir);
    return m ? 0 : 1;
}

int XSCDdestroy(Model *m)
{
    if (!m) return 1;
    /* the definitions are left to the process; the handle is not used again */
    free(m->xlp);
    m->xlp = NULL;
    return 0;
}

int SetCrudeMdlPreference(Model *m, const char *prefID, const char *prefVal)
{
    for (int i = 0; i < m->nopt; i++)
        if (strcmp(m->opts[i].name, prefID) == 0) { cpy(m->opts[i].value, prefVal); return 0; }
    Opt *o = GROW(m->opts, m->nopt);
    cpy(o->name, prefID);
    cpy(o->value, prefVal);
    return 0;
}

int GetOptionTableCount(Model *m) { return m->nopt; }

int GetOptionTableEntries(Model *m, unsigned char *names, unsigned char *values)
{
    for (int i = 0; i < m->nopt; i++) { names = putname(names, m->opts[i].name); values = putname(values, m->opts[i].value); }
    return 0;
}

/* ---------------- definitions ---------------- */

static int addProp(Model *m, const char *name, int blend, double lo, double hi, int canNeg, int analysis)
{
    Prop *p = findProp(m, name);
    if (!p) { p = GROW(m->props, m->nprop); cpy(p->name, name); p->id = m->nprop; }
    p->blend = blend; p->lo = lo; p->hi = hi; p->canNeg = canNeg; p->analysis = analysis;
    return 0;
}

int AddPropertyTypeDefinition(Model *m, const char *name, int blend, unsigned char canNeg)
{ return addProp(m, name, blend, canNeg ? -1e20 : 0.0, 1e20, canNeg, 0); }

int AddPropertyTypeDefinition2(Model *m, const char *name, int blend, double lo, double hi)
{ return addProp(m, name, blend, lo, hi, lo < 0, 0); }

int AddAnalysisTypeDefinition2(Model *m, const char *name, int blend, double lo, double hi)
{ return addProp(m, name, blend, lo, hi, lo < 0, 1); }

int AddMicroCutSlateDefinition(Model *m, const char *name, int id)
{
    if (findSlate(m, name)) return 1;
    Slate *s = GROW(m->slates, m->nslate);
    cpy(s->name, name);
    s->id = id;
    return 0;
}

int AddMicroCutDefToSlate(Model *m, const char *slateName, const char *mcName, double bp, double fvt, unsigned char pure)
{
    Slate *s = findSlate(m, slateName);
    if (!s) return 1;
    MCut *mc = GROW(s->mc, s->n);
    cpy(mc->name, mcName);
    mc->bp = bp; mc->fvt = fvt; mc->pure = pure;
    /* crudes already on this slate get an empty value for the new micro-cut */
    for (int c = 0; c < m->ncrude; c++)
        if (slateById(m, m->crudes[c].slate) == s)
            for (int p = 0; p < m->crudes[c].nprop; p++) {
                m->crudes[c].props[p].v = realloc(m->crudes[c].props[p].v, sizeof(double) * s->n);
                m->crudes[c].props[p].v[s->n - 1] = 0.0;
            }
    return 0;
}

int AddCrudeDefinition(Model *m, const char *name, int slateId)
{
    if (findCrude(m, name)) return 1;
    Crude *c = GROW(m->crudes, m->ncrude);
    cpy(c->name, name);
    c->slate = slateId;
    c->config = 1;
    return 0;
}

int AddCrudeDefinition2(Model *m, const char *name, unsigned char openProps, int slateId)
{ return AddCrudeDefinition(m, name, slateId); }

int AddCrudeAssayProperty(Model *m, const char *crudeName, const char *propName, const double *values)
{
    Crude *c = findCrude(m, crudeName);
    Slate *s = c ? slateById(m, c->slate) : NULL;
    if (!s) return 1;
    CrudeProp *cp = findCrudeProp(c, propName);
    if (!cp) { cp = GROW(c->props, c->nprop); cpy(cp->name, propName); cp->config = 1; }
    free(cp->v);
    cp->v = malloc(sizeof(double) * (s->n ? s->n : 1));
    memcpy(cp->v, values, sizeof(double) * s->n);
    return 0;
}

int AddCrudeFeedDefinition(Model *m, const char *name, const char *crudeType)
{
    if (findFeed(m, name) || !findCrude(m, crudeType)) return 1;
    Feed *f = GROW(m->feeds, m->nfeed);
    cpy(f->name, name);
    cpy(f->crude, crudeType);
    f->lo = atof(option(m, "DEFLTFLOWLOBND", "0"));
    f->hi = atof(option(m, "DEFLTFLOWUPBND", "10000"));
    f->config = 1;
    return 0;
}

int SetCrudeFeedRateEstimate(Model *m, const char *name, double est, double lo, double hi)
{
    Feed *f = findFeed(m, name);
    if (!f) return 1;
    f->est = est; f->lo = lo; f->hi = hi;
    return 0;
}

int AddCrudeMixDefinition(Model *m, const char *name)
{
    if (findMixer(m, name)) return 1;
    Mixer *x = GROW(m->mixers, m->nmix);
    cpy(x->name, name);
    x->config = 1;
    return 0;
}

int AddCrudeMixSource(Model *m, const char *mixName, const char *srcName, int srcType)
{
    Mixer *x = findMixer(m, mixName);
    if (!x) return 1;
    Src *s = GROW(x->src, x->nsrc);
    cpy(s->name, srcName);
    s->type = srcType;
    return 0;
}

int AddColumnDefinition(Model *m, const char *name, const char *tag, int phys)
{
    if (findCol(m, name)) return 1;
    Column *c = GROW(m->cols, m->ncol);
    cpy(c->name, name);
    cpy(c->tag, tag);
    c->phys = phys;
    c->srcType = -1;
    c->config = 1;
    return 0;
}

int AddColumnBottomFeedSource(Model *m, const char *colName, const char *srcName, int srcType)
{
    Column *c = findCol(m, colName);
    if (!c) return 1;
    cpy(c->src, srcName);
    c->srcType = srcType;
    return 0;
}

int AddColumnBottomFeedBounds(Model *m, const char *colName, double lo, double hi)
{
    Column *c = findCol(m, colName);
    if (!c) return 1;
    c->lo = lo; c->hi = hi;
    return 0;
}

int AddColumnProductCut2(Model *m, const char *colName, const char *prodName, const char *ecpTag,
                         double ecp, double off, double siTop, double siBot)
{
    Column *c = findCol(m, colName);
    if (!c || findCutIn(c, prodName)) return 1;
    Cut *cut = GROW(c->cuts, c->ncut);
    cpy(cut->name, prodName);
    cpy(cut->ecpTag, ecpTag);
    cut->ecp = ecp; cut->off = off; cut->siTop = siTop; cut->siBot = siBot;
    cut->ecpLo = -1e20; cut->ecpUp = 1e20; cut->ecpStep = 1e30;
    cut->config = 1;
    return 0;
}

int AddColumnProductCut(Model *m, const char *colName, const char *prodName, const char *ecpTag)
{ return AddColumnProductCut2(m, colName, prodName, ecpTag, 0.0, 0.0, 0.0, 0.0); }

int AddColumnTopProductCut(Model *m, const char *colName, const char *prodName)
{
    int status = AddColumnProductCut(m, colName, prodName, "");
    if (status == 0) findCutIn(findCol(m, colName), prodName)->top = 1;
    return status;
}

int SetPropertyCutECPBounds(Model *m, const char *prodName, double lo, double up, double step)
{
    Cut *cut = findCut(m, prodName, NULL);
    if (!cut) return 1;
    cut->ecpLo = lo; cut->ecpUp = up; cut->ecpStep = step;
    return 0;
}

int SetPropertyCutSeparationFactors(Model *m, const char *prodName, double ecp, double off, double siTop, double siBot)
{
    Cut *cut = findCut(m, prodName, NULL);
    if (!cut) return 1;
    cut->ecp = ecp; cut->off = off; cut->siTop = siTop; cut->siBot = siBot;
    return 0;
}

int AddColumnPureCompCut(Model *m, const char *colName, const char *compName, const char *strmName)
{
    Column *c = findCol(m, colName);
    if (!c || findPureIn(c, strmName)) return 1;
    Pure *p = GROW(c->pures, c->npure);
    cpy(p->strm, strmName);
    cpy(p->comp, compName);
    p->config = 1;
    return 0;
}

int AddProductCutProperty(Model *m, const char *prodName, const char *propName, const char *tag, double lo, double hi)
{
    Cut *cut = findCut(m, prodName, NULL);
    if (!cut || !findProp(m, propName)) return 1;
    CutProp *p = GROW(cut->props, cut->nprop);
    cpy(p->prop, propName);
    cpy(p->tag, tag);
    p->lo = lo; p->hi = hi;
    return 0;
}

int AddStreamSplit(Model *m, const char *name, int nprod, const char *srcName, int srcType)
{
    if (findSplit(m, name)) return 1;
    Splitter *s = GROW(m->splits, m->nsplit);
    cpy(s->name, name);
    cpy(s->src, srcName);
    s->srcType = srcType;
    s->config = 1;
    for (int i = 0; i < nprod; i++) {
        SplitProd *p = GROW(s->prods, s->nprod);
        snprintf(p->name, NAMELEN, "%s_P%d", name, i + 1);
        p->num = i + 1;
        p->frac = 1.0 / nprod; p->hi = 1.0;
        p->config = 1;
    }
    return 0;
}

static SplitProd *splitProdByNumber(Splitter *s, int num)
{
    for (int i = 0; s && i < s->nprod; i++) if (s->prods[i].num == num) return &s->prods[i];
    return NULL;
}

int SetStreamSplitProdName(Model *m, const char *name, int num, const char *prodName, const char *pub)
{
    SplitProd *p = splitProdByNumber(findSplit(m, name), num);
    if (!p) return 1;
    cpy(p->name, prodName);
    cpy(p->pub, pub);
    return 0;
}

int SetStreamSplitFractionEstimates2(Model *m, const char *name, int num, double frac, double lo, double hi, unsigned char vary)
{
    SplitProd *p = splitProdByNumber(findSplit(m, name), num);
    if (!p) return 1;
    p->frac = frac; p->lo = lo; p->hi = hi; p->vary = vary;
    return 0;
}

/* ---------------- queries ---------------- */

int PropertyTypeCount(Model *m) { return m->nprop; }

int GetPropertyTypeNames(Model *m, unsigned char *names)
{
    for (int i = 0; i < m->nprop; i++) names = putname(names, m->props[i].name);
    return 0;
}

int GetPropertyTypeInfo(Model *m, const char *name, int *id, int *blend, double *lo, double *hi,
                        unsigned char *canNeg, unsigned char *analysis)
{
    Prop *p = findProp(m, name);
    if (!p) return 1;
    *id = p->id; *blend = p->blend; *lo = p->lo; *hi = p->hi; *canNeg = p->canNeg; *analysis = p->analysis;
    return 0;
}

int MicroCutSlateCount(Model *m) { return m->nslate; }

int GetMicroCutSlateNames(Model *m, unsigned char *names)
{
    for (int i = 0; i < m->nslate; i++) names = putname(names, m->slates[i].name);
    return 0;
}

int GetMicroCutSlateInfo(Model *m, const char *name, int *id, int *count)
{
    Slate *s = findSlate(m, name);
    if (!s) return 1;
    *id = s->id; *count = s->n;
    return 0;
}

int GetMicroCutNamesInSlate(Model *m, const char *name, unsigned char *names)
{
    Slate *s = findSlate(m, name);
    if (!s) return 1;
    for (int i = 0; i < s->n; i++) names = putname(names, s->mc[i].name);
    return 0;
}

int GetMicroCutInfoInSlate(Model *m, const char *name, unsigned char *names, double *bp, double *fvt, unsigned char *pure)
{
    Slate *s = findSlate(m, name);
    if (!s) return 1;
    for (int i = 0; i < s->n; i++) {
        names = putname(names, s->mc[i].name);
        bp[i] = s->mc[i].bp; fvt[i] = s->mc[i].fvt; pure[i] = (unsigned char)s->mc[i].pure;
    }
    return 0;
}

int GetMicroCutSlateSize(Model *m, int id)
{
    Slate *s = slateById(m, id);
    return s ? s->n : 0;
}

int CrudeTypeCount(Model *m) { return m->ncrude; }

int GetCrudeTypeNames(Model *m, unsigned char *names)
{
    for (int i = 0; i < m->ncrude; i++) names = putname(names, m->crudes[i].name);
    return 0;
}

int GetCrudeTypeInfo(Model *m, const char *name, int *slate, int *count)
{
    Crude *c = findCrude(m, name);
    if (!c) return 1;
    *slate = c->slate; *count = c->nprop;
    return 0;
}

int GetCrudeTypePropertySet(Model *m, const char *name, unsigned char *names, int *ids)
{
    Crude *c = findCrude(m, name);
    if (!c) return 1;
    for (int i = 0; i < c->nprop; i++) {
        Prop *p = findProp(m, c->props[i].name);
        names = putname(names, c->props[i].name);
        ids[i] = p ? p->id : 0;
    }
    return 0;
}

int GetCrudeTypePropertyArray(Model *m, const char *name, const char *propName, double *values)
{
    Crude *c = findCrude(m, name);
    CrudeProp *cp = c ? findCrudeProp(c, propName) : NULL;
    Slate *s = c ? slateById(m, c->slate) : NULL;
    if (!cp || !s) return 1;
    memcpy(values, cp->v, sizeof(double) * s->n);
    return 0;
}

int CrudeFeedCount(Model *m) { return m->nfeed; }

int GetCrudeFeedNames(Model *m, unsigned char *names)
{
    for (int i = 0; i < m->nfeed; i++) names = putname(names, m->feeds[i].name);
    return 0;
}

int GetCrudeFeedInfo(Model *m, const char *name, unsigned char *crude, double *est, double *lo, double *hi)
{
    Feed *f = findFeed(m, name);
    if (!f) return 1;
    putname(crude, f->crude);
    *est = f->est; *lo = f->lo; *hi = f->hi;
    return 0;
}

int CrudeColumnCount(Model *m) { return m->ncol; }

int GetCrudeColumnNames(Model *m, unsigned char *names, unsigned char *descs)
{
    for (int i = 0; i < m->ncol; i++) { names = putname(names, m->cols[i].name); descs = putname(descs, m->cols[i].tag); }
    return 0;
}

int GetCrudeColumnInfo(Model *m, const char *name, unsigned char *tag, unsigned char *desc, int *phys,
                       int *ndraw, int *npure, int *hasTop)
{
    Column *c = findCol(m, name);
    if (!c) return 1;
    putname(tag, c->tag);
    putname(desc, c->tag);
    *phys = c->phys; *ndraw = c->ncut; *npure = c->npure;
    *hasTop = 0;
    for (int i = 0; i < c->ncut; i++) if (c->cuts[i].top) *hasTop = 1;
    return 0;
}

int GetCrudeColFeedSrcInfo(Model *m, const char *name, unsigned char *src, int *type, double *est, double *lo, double *hi)
{
    Column *c = findCol(m, name);
    if (!c || !c->src[0]) return 1;
    putname(src, c->src);
    *type = c->srcType;
    Source *s;
    int n = columnSources(m, c, &s);
    *est = 0;
    for (int i = 0; i < n; i++) *est += s[i].flow;
    free(s);
    *lo = c->lo; *hi = c->hi;
    return 0;
}

int GetAllColProductCutCount(Model *m)
{
    int n = 0;
    for (int i = 0; i < m->ncol; i++) n += m->cols[i].ncut;
    return n;
}

int GetCrudeColProductNames(Model *m, const char *name, unsigned char *names)
{
    Column *c = findCol(m, name);
    if (!c) return 1;
    for (int i = 0; i < c->ncut; i++) names = putname(names, c->cuts[i].name);
    return 0;
}

int GetCrudeColProductCutInfo(Model *m, const char *colName, const char *prodName, unsigned char *tag, int *isTop, int *nqual)
{
    Column *c = findCol(m, colName);
    Cut *cut = c ? findCutIn(c, prodName) : NULL;
    if (!cut) return 1;
    putname(tag, cut->ecpTag);
    *isTop = cut->top; *nqual = cut->nprop;
    return 0;
}

int GetCrudeColProductCutParameters(Model *m, const char *colName, const char *prodName,
    double *ecp, double *ecpLo, double *ecpUp, double *off, double *offLo, double *offUp,
    double *siTop, double *siTopLo, double *siTopUp, double *siBot, double *siBotLo, double *siBotUp)
{
    Column *c = findCol(m, colName);
    Cut *cut = c ? findCutIn(c, prodName) : NULL;
    if (!cut) return 1;
    *ecp = cut->ecp; *ecpLo = cut->ecpLo; *ecpUp = cut->ecpUp;
    *off = cut->off; *offLo = cut->offLo; *offUp = cut->offUp;
    *siTop = cut->siTop; *siTopLo = 0; *siTopUp = 0;
    *siBot = cut->siBot; *siBotLo = 0; *siBotUp = 0;
    return 0;
}

int GetAllColPureCompCount(Model *m)
{
    int n = 0;
    for (int i = 0; i < m->ncol; i++) n += m->cols[i].npure;
    return n;
}

int GetCrudeColPureCompNames(Model *m, const char *name, unsigned char *strms, unsigned char *comps)
{
    Column *c = findCol(m, name);
    if (!c) return 1;
    for (int i = 0; i < c->npure; i++) { strms = putname(strms, c->pures[i].strm); comps = putname(comps, c->pures[i].comp); }
    return 0;
}

int GetCrudeColProductCutPropertyNames(Model *m, const char *colName, const char *prodName, unsigned char *names,
                                       int *ids, unsigned char *tags, double *lo, double *hi)
{
    Column *c = findCol(m, colName);
    Cut *cut = c ? findCutIn(c, prodName) : NULL;
    if (!cut) return 1;
    for (int i = 0; i < cut->nprop; i++) {
        Prop *p = findProp(m, cut->props[i].prop);
        names = putname(names, cut->props[i].prop);
        tags = putname(tags, cut->props[i].tag);
        ids[i] = p ? p->id : 0;
        lo[i] = cut->props[i].lo; hi[i] = cut->props[i].hi;
    }
    return 0;
}

int CrudeMixerCount(Model *m) { return m->nmix; }

int GetCrudeMixerNames(Model *m, unsigned char *names)
{
    for (int i = 0; i < m->nmix; i++) names = putname(names, m->mixers[i].name);
    return 0;
}

int GetCrudeMixerInfo(Model *m, const char *name, unsigned char *tag, int *nsrc, int *nprop)
{
    Mixer *x = findMixer(m, name);
    if (!x) return 1;
    putname(tag, x->name);
    *nsrc = x->nsrc; *nprop = 0;
    return 0;
}

int GetCrudeMixerFeedSourceInfo(Model *m, const char *name, unsigned char *names, int *types)
{
    Mixer *x = findMixer(m, name);
    if (!x) return 1;
    for (int i = 0; i < x->nsrc; i++) { names = putname(names, x->src[i].name); types[i] = x->src[i].type; }
    return 0;
}

int CrudeSplitterCount(Model *m) { return m->nsplit; }

int GetCrudeSplitterNames(Model *m, unsigned char *names)
{
    for (int i = 0; i < m->nsplit; i++) names = putname(names, m->splits[i].name);
    return 0;
}

int GetCrudeSplitterInfo(Model *m, const char *name, int *nprod)
{
    Splitter *s = findSplit(m, name);
    if (!s) return 1;
    *nprod = s->nprod;
    return 0;
}

int GetCrudeSplitterFeedSourceInfo(Model *m, const char *name, unsigned char *src, int *type)
{
    Splitter *s = findSplit(m, name);
    if (!s) return 1;
    putname(src, s->src);
    *type = s->srcType;
    return 0;
}

int GetCrudeSplitterProdStreamNames(Model *m, const char *name, unsigned char *names)
{
    Splitter *s = findSplit(m, name);
    if (!s) return 1;
    for (int i = 0; i < s->nprod; i++) names = putname(names, s->prods[i].name);
    return 0;
}

int GetCrudeSplitterProdStreamInfo(Model *m, const char *name, const char *prodName, unsigned char *internal,
    int *num, double *frac, double *fracLo, double *fracUp, double *flow, double *flowLo, double *flowUp, unsigned char *vary)
{
    Splitter *s = findSplit(m, name);
    SplitProd *p = s ? findSplitProd(s, prodName) : NULL;
    if (!p) return 1;
    putname(internal, p->pub);
    *num = p->num; *frac = p->frac; *fracLo = p->lo; *fracUp = p->hi;
    *flow = 0; *flowLo = 0; *flowUp = 0; *vary = (unsigned char)p->vary;
    return 0;
}

/* ---------------- configuration states ---------------- */

#define CONFIG_PAIR(SetName, GetName, Find)                                  \
    int SetName(Model *m, const char *name, int state)                        \
    { __typeof__(Find(m, name)) o = Find(m, name); if (!o) return 1; o->config = state; return 0; } \
    int GetName(Model *m, const char *name, int *state)                       \
    { __typeof__(Find(m, name)) o = Find(m, name); if (!o) return 1; *state = o->config; return 0; }

CONFIG_PAIR(SetCrudeDefinitionConfig, GetCrudeDefinitionConfig, findCrude)
CONFIG_PAIR(SetCrudeFeedDefinitionConfig, GetCrudeFeedDefinitionConfig, findFeed)
CONFIG_PAIR(SetCrudeMixerConfig, GetCrudeMixerConfig, findMixer)
CONFIG_PAIR(SetCrudeColumnConfig, GetCrudeColumnConfig, findCol)
CONFIG_PAIR(SetCrudeSplitterConfig, GetCrudeSplitterConfig, findSplit)

static CrudeProp *findCrudePropOf(Model *m, const char *crude, const char *prop)
{ Crude *c = findCrude(m, crude); return c ? findCrudeProp(c, prop) : NULL; }
static Cut *findColCut(Model *m, const char *col, const char *name)
{ Column *c = findCol(m, col); return c ? findCutIn(c, name) : NULL; }
static Pure *findColPure(Model *m, const char *col, const char *name)
{ Column *c = findCol(m, col); return c ? findPureIn(c, name) : NULL; }
static SplitProd *findSplitProdOf(Model *m, const char *split, const char *name)
{ Splitter *s = findSplit(m, split); return s ? findSplitProd(s, name) : NULL; }

#define CONFIG_PAIR2(SetName, GetName, Find)                                            \
    int SetName(Model *m, const char *parent, const char *name, int state)              \
    { __typeof__(Find(m, parent, name)) o = Find(m, parent, name); if (!o) return 1; o->config = state; return 0; } \
    int GetName(Model *m, const char *parent, const char *name, int *state)             \
    { __typeof__(Find(m, parent, name)) o = Find(m, parent, name); if (!o) return 1; *state = o->config; return 0; }

CONFIG_PAIR2(SetCrudeAssayPropertyConfig, GetCrudeAssayPropertyConfig, findCrudePropOf)
CONFIG_PAIR2(SetCrudeColumnProdCutConfig, GetCrudeColumnProdCutConfig, findColCut)
CONFIG_PAIR2(SetCrudeColumnPureCompConfig, GetCrudeColumnPureCompConfig, findColPure)
CONFIG_PAIR2(SetCrudeSplitterProdConfig, GetCrudeSplitterProdConfig, findSplitProdOf)

/* every column needs a known feed source and a product; every feed a known crude; every crude a slate */
int ProcessConfiguration(Model *m)
{
    for (int i = 0; i < m->nfeed; i++) if (!findCrude(m, m->feeds[i].crude)) return 1;
    for (int i = 0; i < m->ncrude; i++) if (m->nslate == 0) return 1;
    for (int i = 0; i < m->ncol; i++) {
        Column *c = &m->cols[i];
        if (c->ncut + c->npure == 0) return 1;
        if (!(findFeed(m, c->src) || findMixer(m, c->src) || findSplit(m, c->src) || findCut(m, c->src, NULL))) return 1;
    }
    return 0;
}

/* ---------------- persistence: tab-separated text, one definition a line ---------------- */

static int persist(Model *m, const char *file, int activeOnly)
{
    FILE *f = openFile(file, "w");
    if (!f) return 1;
    fprintf(f, "SCDCASE\t1\n");
    for (int i = 0; i < m->nopt; i++) fprintf(f, "PREF\t%s\t%s\n", m->opts[i].name, m->opts[i].value);
    for (int i = 0; i < m->nprop; i++) {
        Prop *p = &m->props[i];
        fprintf(f, "PROP\t%s\t%d\t%.17g\t%.17g\t%d\t%d\n", p->name, p->blend, p->lo, p->hi, p->canNeg, p->analysis);
    }
    for (int i = 0; i < m->nslate; i++) {
        Slate *s = &m->slates[i];
        fprintf(f, "SLATE\t%s\t%d\n", s->name, s->id);
        for (int j = 0; j < s->n; j++) fprintf(f, "MC\t%s\t%s\t%.17g\t%.17g\t%d\n", s->name, s->mc[j].name, s->mc[j].bp, s->mc[j].fvt, s->mc[j].pure);
    }
    for (int i = 0; i < m->ncrude; i++) {
        Crude *c = &m->crudes[i];
        Slate *s = slateById(m, c->slate);
        if (activeOnly && !c->config) continue;
        fprintf(f, "CRUDE\t%s\t%d\t%d\n", c->name, c->slate, c->config);
        for (int p = 0; p < c->nprop; p++) {
            if (activeOnly && !c->props[p].config) continue;
            fprintf(f, "CRUDEPROP\t%s\t%s\t%d", c->name, c->props[p].name, c->props[p].config);
            for (int j = 0; s && j < s->n; j++) fprintf(f, "\t%.17g", c->props[p].v[j]);
            fprintf(f, "\n");
        }
    }
    for (int i = 0; i < m->nfeed; i++) {
        Feed *x = &m->feeds[i];
        if (activeOnly && !x->config) continue;
        fprintf(f, "FEED\t%s\t%s\t%.17g\t%.17g\t%.17g\t%d\n", x->name, x->crude, x->est, x->lo, x->hi, x->config);
    }
    for (int i = 0; i < m->nmix; i++) {
        Mixer *x = &m->mixers[i];
        if (activeOnly && !x->config) continue;
        fprintf(f, "MIX\t%s\t%d\n", x->name, x->config);
        for (int j = 0; j < x->nsrc; j++) fprintf(f, "MIXSRC\t%s\t%s\t%d\n", x->name, x->src[j].name, x->src[j].type);
    }
    for (int i = 0; i < m->ncol; i++) {
        Column *c = &m->cols[i];
        if (activeOnly && !c->config) continue;
        fprintf(f, "COL\t%s\t%s\t%d\t%d\n", c->name, c->tag, c->phys, c->config);
        if (c->src[0]) fprintf(f, "COLFEED\t%s\t%s\t%d\t%.17g\t%.17g\n", c->name, c->src, c->srcType, c->lo, c->hi);
        for (int j = 0; j < c->npure; j++) {
            Pure *p = &c->pures[j];
            if (activeOnly && !p->config) continue;
            fprintf(f, "PURE\t%s\t%s\t%s\t%d\n", c->name, p->comp, p->strm, p->config);
        }
        for (int j = 0; j < c->ncut; j++) {
            Cut *x = &c->cuts[j];
            if (activeOnly && !x->config) continue;
            fprintf(f, "CUT\t%s\t%s\t%s\t%d\t%.17g\t%.17g\t%.17g\t%.17g\t%.17g\t%.17g\t%.17g\t%.17g\t%.17g\t%d\n",
                    c->name, x->name, x->ecpTag[0] ? x->ecpTag : "-", x->top, x->ecp, x->ecpLo, x->ecpUp, x->ecpStep,
                    x->off, x->offLo, x->offUp, x->siTop, x->siBot, x->config);
            for (int k = 0; k < x->nprop; k++)
                fprintf(f, "CUTPROP\t%s\t%s\t%s\t%.17g\t%.17g\n", x->name, x->props[k].prop,
                        x->props[k].tag[0] ? x->props[k].tag : "-", x->props[k].lo, x->props[k].hi);
        }
    }
    for (int i = 0; i < m->nsplit; i++) {
        Splitter *s = &m->splits[i];
        if (activeOnly && !s->config) continue;
        fprintf(f, "SPLIT\t%s\t%s\t%d\t%d\n", s->name, s->src, s->srcType, s->config);
        for (int j = 0; j < s->nprod; j++) {
            SplitProd *p = &s->prods[j];
            if (activeOnly && !p->config) continue;
            fprintf(f, "SPLITPROD\t%s\t%d\t%s\t%s\t%.17g\t%.17g\t%.17g\t%d\t%d\n", s->name, p->num, p->name,
                    p->pub[0] ? p->pub : "-", p->frac, p->lo, p->hi, p->vary, p->config);
        }
    }
    fprintf(f, "END\n");
    return fclose(f) == 0 ? 0 : 1;
}

int PersistFullConfiguration(Model *m, const char *file) { return persist(m, file, 0); }
int PersistActiveConfiguration(Model *m, const char *file) { return persist(m, file, 1); }

static const char *dash(const char *s) { return strcmp(s, "-") == 0 ? "" : s; }

int RestoreConfiguration(Model *m, const char *file)
{
    FILE *f = openFile(file, "r");
    if (!f) return 1;
    char line[65536];
    char *t[512];
    int status = 1;
    while (fgets(line, sizeof line, f)) {
        int n = 0;
        line[strcspn(line, "\r\n")] = 0;
        for (char *p = strtok(line, "\t"); p && n < 512; p = strtok(NULL, "\t")) t[n++] = p;
        if (n == 0) continue;
        const char *k = t[0];
        int rc = 0;
        if (!strcmp(k, "SCDCASE")) status = 0;
        else if (status != 0) break;                  /* not a case file of this model */
        else if (!strcmp(k, "END")) break;
        else if (!strcmp(k, "PREF") && n >= 2) rc = SetCrudeMdlPreference(m, t[1], n > 2 ? t[2] : "");
        else if (!strcmp(k, "PROP") && n >= 7) rc = addProp(m, t[1], atoi(t[2]), atof(t[3]), atof(t[4]), atoi(t[5]), atoi(t[6]));
        else if (!strcmp(k, "SLATE") && n >= 3) rc = AddMicroCutSlateDefinition(m, t[1], atoi(t[2]));
        else if (!strcmp(k, "MC") && n >= 6) rc = AddMicroCutDefToSlate(m, t[1], t[2], atof(t[3]), atof(t[4]), (unsigned char)atoi(t[5]));
        else if (!strcmp(k, "CRUDE") && n >= 4) { rc = AddCrudeDefinition(m, t[1], atoi(t[2])); if (!rc) findCrude(m, t[1])->config = atoi(t[3]); }
        else if (!strcmp(k, "CRUDEPROP") && n >= 4) {
            Crude *c = findCrude(m, t[1]);
            Slate *s = c ? slateById(m, c->slate) : NULL;
            if (!s || n - 4 != s->n) rc = 1;
            else {
                double *v = malloc(sizeof(double) * (s->n ? s->n : 1));
                for (int j = 0; j < s->n; j++) v[j] = atof(t[4 + j]);
                rc = AddCrudeAssayProperty(m, t[1], t[2], v);
                free(v);
                if (!rc) findCrudeProp(c, t[2])->config = atoi(t[3]);
            }
        }
        else if (!strcmp(k, "FEED") && n >= 7) {
            rc = AddCrudeFeedDefinition(m, t[1], t[2]);
            if (!rc) rc = SetCrudeFeedRateEstimate(m, t[1], atof(t[3]), atof(t[4]), atof(t[5]));
            if (!rc) findFeed(m, t[1])->config = atoi(t[6]);
        }
        else if (!strcmp(k, "MIX") && n >= 3) { rc = AddCrudeMixDefinition(m, t[1]); if (!rc) findMixer(m, t[1])->config = atoi(t[2]); }
        else if (!strcmp(k, "MIXSRC") && n >= 4) rc = AddCrudeMixSource(m, t[1], t[2], atoi(t[3]));
        else if (!strcmp(k, "COL") && n >= 5) { rc = AddColumnDefinition(m, t[1], t[2], atoi(t[3])); if (!rc) findCol(m, t[1])->config = atoi(t[4]); }
        else if (!strcmp(k, "COLFEED") && n >= 6) {
            rc = AddColumnBottomFeedSource(m, t[1], t[2], atoi(t[3]));
            if (!rc) rc = AddColumnBottomFeedBounds(m, t[1], atof(t[4]), atof(t[5]));
        }
        else if (!strcmp(k, "PURE") && n >= 5) { rc = AddColumnPureCompCut(m, t[1], t[2], t[3]); if (!rc) findColPure(m, t[1], t[3])->config = atoi(t[4]); }
        else if (!strcmp(k, "CUT") && n >= 15) {
            rc = AddColumnProductCut2(m, t[1], t[2], dash(t[3]), atof(t[5]), atof(t[9]), atof(t[12]), atof(t[13]));
            if (!rc) {
                Cut *x = findColCut(m, t[1], t[2]);
                x->top = atoi(t[4]); x->ecpLo = atof(t[6]); x->ecpUp = atof(t[7]); x->ecpStep = atof(t[8]);
                x->offLo = atof(t[10]); x->offUp = atof(t[11]); x->config = atoi(t[14]);
            }
        }
        else if (!strcmp(k, "CUTPROP") && n >= 6) rc = AddProductCutProperty(m, t[1], t[2], dash(t[3]), atof(t[4]), atof(t[5]));
        else if (!strcmp(k, "SPLIT") && n >= 5) {
            rc = AddStreamSplit(m, t[1], 0, t[2], atoi(t[3]));
            if (!rc) findSplit(m, t[1])->config = atoi(t[4]);
        }
        else if (!strcmp(k, "SPLITPROD") && n >= 10) {
            Splitter *s = findSplit(m, t[1]);
            if (!s) rc = 1;
            else {
                SplitProd *p = GROW(s->prods, s->nprod);
                p->num = atoi(t[2]); cpy(p->name, t[3]); cpy(p->pub, dash(t[4]));
                p->frac = atof(t[5]); p->lo = atof(t[6]); p->hi = atof(t[7]); p->vary = atoi(t[8]); p->config = atoi(t[9]);
            }
        }
        else rc = 1;
        if (rc != 0) { status = rc; break; }
    }
    fclose(f);
    return status;
}

/* definitions take the current values of the input variables (ECPs, separation factors, feed rates) */
int XUpdateConfigInitialData(Model *m)
{
    resetInputs(m, 1);
    return 0;
}

/* input variables back to the values of the definitions, then a solve */
int ReInitializeModelVariables(Model *m)
{
    char n[NAMELEN * 2];
    resetInputs(m, 0);
    for (int i = 0; i < m->nfeed; i++) { snprintf(n, sizeof n, "%s.FLOW", m->feeds[i].name); setVar(m, n, m->feeds[i].est); }
    int status = solveAll(m);
    trace(m);
    return status;
}

/* ---------------- variable sets ---------------- */

int CreateInputVariableSet(Model *m, const char *tag, int n, const char **names, int *handle)
{
    VarSet *s = newSet(m, tag, 1, handle);
    for (int i = 0; i < n; i++) addToSet(s, var(m, names[i], 0.0));
    return 0;
}

int CreateOutputVariableSet(Model *m, const char *tag, int n, const unsigned char *names, int *handle)
{
    VarSet *s = newSet(m, tag, 0, handle);
    const char *p = (const char *)names;
    for (int i = 0; i < n; i++) { addToSet(s, var(m, p, NAN)); p += strlen(p) + 1; }
    return 0;
}

int AddVarNameToSet(Model *m, int handle, const char *name)
{
    if (handle < 1 || handle > m->nset) return 1;
    addToSet(&m->sets[handle - 1], var(m, name, NAN));
    return 0;
}

int CreateMixerFeedInputVarSet(Model *m, const char *tag, const char *mixName, int *handle, int *size)
{
    Mixer *x = findMixer(m, mixName);
    char n[NAMELEN * 2];
    if (!x) return 1;
    VarSet *s = newSet(m, tag, 1, handle);
    for (int i = 0; i < x->nsrc; i++) {
        Feed *f = findFeed(m, x->src[i].name);
        snprintf(n, sizeof n, "%s.FLOW", x->src[i].name);
        addToSet(s, var(m, n, f ? f->est : 0.0));
    }
    *size = s->n;
    return 0;
}

int GetCrudeColFeedVarName(Model *m, const char *colName, unsigned char *out)
{
    Column *c = findCol(m, colName);
    Feed *f = c ? findFeed(m, c->src) : NULL;
    char n[NAMELEN * 2];
    if (!f) return 1;
    snprintf(n, sizeof n, "%s.FLOW", f->name);
    var(m, n, f->est);
    putname(out, n);
    return 0;
}

int CreateColumnECPInputVarSet(Model *m, const char *tag, const char *colName, int *handle, int *size)
{
    Column *c = findCol(m, colName);
    char n[NAMELEN];
    if (!c) return 1;
    VarSet *s = newSet(m, tag, 1, handle);
    for (int i = 0; i < c->ncut; i++) { ecpVarName(n, &c->cuts[i]); addToSet(s, var(m, n, c->cuts[i].ecp)); }
    *size = s->n;
    return 0;
}

int CreateColumnSIFactorInputVarSet(Model *m, const char *tag, const char *colName, int *handle, int *size)
{
    Column *c = findCol(m, colName);
    char n[NAMELEN * 2];
    if (!c) return 1;
    VarSet *s = newSet(m, tag, 1, handle);
    for (int i = 0; i < c->ncut; i++) {
        Cut *x = &c->cuts[i];
        snprintf(n, sizeof n, "%s.SITOP", x->name); addToSet(s, var(m, n, x->siTop));
        snprintf(n, sizeof n, "%s.SIBOT", x->name); addToSet(s, var(m, n, x->siBot));
        snprintf(n, sizeof n, "%s.ECPOFFSET", x->name); addToSet(s, var(m, n, x->off));
    }
    *size = s->n;
    return 0;
}

/* (top, bottom, offset) triples for the last cuts of the column, counted from the end */
int UpdateColumnSIFactorsSet(Model *m, const char *colName, int size, const double *values)
{
    Column *c = findCol(m, colName);
    char n[NAMELEN * 2];
    if (!c) return 1;
    int i = c->ncut - 1;
    for (int j = size; j > 2 && i >= 0; j -= 3, i--) {
        Cut *x = &c->cuts[i];
        snprintf(n, sizeof n, "%s.SITOP", x->name); setVar(m, n, values[j - 3]);
        snprintf(n, sizeof n, "%s.SIBOT", x->name); setVar(m, n, values[j - 2]);
        snprintf(n, sizeof n, "%s.ECPOFFSET", x->name); setVar(m, n, values[j - 1]);
    }
    return 0;
}

/* total feed, then the flow of every pure component product and of every product cut */
int CreateColumnFlowsOutputVarSet(Model *m, const char *tag, const char *colName, int *handle, int *size)
{
    Column *c = findCol(m, colName);
    char n[NAMELEN * 2];
    if (!c) return 1;
    VarSet *s = newSet(m, tag, 0, handle);
    snprintf(n, sizeof n, "%s.FEED", c->name); addToSet(s, var(m, n, NAN));
    for (int i = 0; i < c->npure; i++) { snprintf(n, sizeof n, "%s.FLOW", c->pures[i].strm); addToSet(s, var(m, n, NAN)); }
    for (int i = 0; i < c->ncut; i++) { snprintf(n, sizeof n, "%s.FLOW", c->cuts[i].name); addToSet(s, var(m, n, NAN)); }
    *size = s->n;
    return 0;
}

/* a stream: its flow, the flow of every micro-cut, its specific gravity */
static int streamSet(Model *m, const char *tag, const char *prefix, Slate *sl, int *handle, int *size)
{
    char n[NAMELEN * 2];
    VarSet *s = newSet(m, tag, 0, handle);
    snprintf(n, sizeof n, "%s.FLOW", prefix); addToSet(s, var(m, n, NAN));
    for (int i = 0; sl && i < sl->n; i++) { snprintf(n, sizeof n, "%s.%s", prefix, sl->mc[i].name); addToSet(s, var(m, n, NAN)); }
    snprintf(n, sizeof n, "%s.SPG", prefix); addToSet(s, var(m, n, NAN));
    *size = s->n;
    return 0;
}

static Slate *columnSlate(Model *m, Column *c)
{
    Source *src;
    int n = columnSources(m, c, &src);
    Slate *s = (n > 0 && src[0].crude) ? slateById(m, src[0].crude->slate) : slateById(m, 0);
    free(src);
    return s;
}

int CreateColumnChargeStreamOutputVarSet(Model *m, const char *tag, const char *colName, int *handle, int *size)
{
    Column *c = findCol(m, colName);
    char n[NAMELEN * 2];
    if (!c) return 1;
    snprintf(n, sizeof n, "%s.CHARGE", c->name);
    return streamSet(m, tag, n, columnSlate(m, c), handle, size);
}

int CreateProdCutStreamOutputVarSet(Model *m, const char *tag, const char *prodName, int *handle, int *size)
{
    Column *c;
    if (!findCut(m, prodName, &c)) return 1;
    return streamSet(m, tag, prodName, columnSlate(m, c), handle, size);
}

int CreateProdCutBulkOutputVarSet(Model *m, const char *tag, const char *prodName, int *handle, int *size)
{ return CreateProdCutStreamOutputVarSet(m, tag, prodName, handle, size); }

int GetCrudeColProdCutPropVarName(Model *m, const char *colName, const char *prodName, const char *propName, unsigned char *out)
{
    Cut *cut = findColCut(m, colName, prodName);
    char n[NAMELEN * 2];
    if (!cut) return 1;
    for (int i = 0; i < cut->nprop; i++)
        if (strcmp(cut->props[i].prop, propName) == 0) {
            snprintf(n, sizeof n, "%s%s", prodName, propName);
            putname(out, n);
            return 0;
        }
    return 1;
}

int SynchronizeVariableSets(Model *m) { return 0; }

int PushVariableSetValues(Model *m, int handle, const double *values)
{
    if (handle < 1 || handle > m->nset || !m->sets[handle - 1].input) return 1;
    VarSet *s = &m->sets[handle - 1];
    for (int i = 0; i < s->n; i++) m->vars[s->vars[i]].value = values[i];
    return 0;
}

int RetrieveVariableSetValues(Model *m, int handle, double *values)
{
    if (handle < 1 || handle > m->nset) return 1;
    VarSet *s = &m->sets[handle - 1];
    for (int i = 0; i < s->n; i++) values[i] = m->vars[s->vars[i]].value;
    return 0;
}

static int setCount(Model *m, int input)
{
    int n = 0;
    for (int i = 0; i < m->nset; i++) if (m->sets[i].input == input) n++;
    return n;
}

int GetNamedInputSetCount(Model *m) { return setCount(m, 1); }
int GetNamedOutputSetCount(Model *m) { return setCount(m, 0); }

static int setNames(Model *m, int input, unsigned char *names)
{
    for (int i = 0; i < m->nset; i++) if (m->sets[i].input == input) names = putname(names, m->sets[i].name);
    return 0;
}

int GetNamedInputSetNames(Model *m, unsigned char *names) { return setNames(m, 1, names); }
int GetNamedOutputSetNames(Model *m, unsigned char *names) { return setNames(m, 0, names); }

static int setInfo(Model *m, int input, const char *name, int *handle, int *count)
{
    VarSet *s = findSet(m, name, input);
    if (!s) return 1;
    *handle = (int)(s - m->sets) + 1;
    *count = s->n;
    return 0;
}

int GetNamedInputSetInfo(Model *m, const char *name, int *handle, int *count) { return setInfo(m, 1, name, handle, count); }
int GetNamedOutputSetInfo(Model *m, const char *name, int *handle, int *count) { return setInfo(m, 0, name, handle, count); }

static int setVars(Model *m, int input, const char *name, unsigned char *names, double *values)
{
    VarSet *s = findSet(m, name, input);
    if (!s) return 1;
    for (int i = 0; i < s->n; i++) { names = putname(names, m->vars[s->vars[i]].name); values[i] = m->vars[s->vars[i]].value; }
    return 0;
}

int GetNamedInputSetVars(Model *m, const char *name, unsigned char *names, double *values) { return setVars(m, 1, name, names, values); }
int GetNamedOutputSetVars(Model *m, const char *name, unsigned char *names, double *values) { return setVars(m, 0, name, names, values); }

/* ---------------- solves and results ---------------- */

int SolveModelDirect(Model *m) { int status = solveAll(m); trace(m); return status; }

/* the open-equation form has the same solution as the closed form here */
int SolveModelOpenEquation(Model *m) { return SolveModelDirect(m); }

int EvaluateClosedFormModel(Model *m) { return SolveModelDirect(m); }

static Slate *streamOf(Model *m, const char *prodName, double **flows, double *flow)
{
    for (int i = 0; i < m->ncol; i++) {
        Column *c = &m->cols[i];
        Cut *cut = findCutIn(c, prodName);
        Pure *p = findPureIn(c, prodName);
        if (!c->solved || !(cut || p)) continue;
        *flows = cut ? cut->flows : p->flows;
        *flow = cut ? cut->flow : p->flow;
        return columnSlate(m, c);
    }
    return NULL;
}

int GetTempCurveByCutName(Model *m, const char *cutName, int n, const double *fractions, double *temps)
{
    double *flows, flow;
    Slate *s = streamOf(m, cutName, &flows, &flow);
    if (!s) return 1;
    for (int i = 0; i < n; i++) temps[i] = tempAt(s, flows, fractions[i]);
    return 0;
}

int GetColumnProductDistCurve(Model *m, const char *prodName, int curveType, const double *fractions, double *temps, int n)
{
    return GetTempCurveByCutName(m, prodName, n, fractions, temps) == 0;
}

/* composition (fractions of the product flow) and flow of one product */
int GetCrudeColProdCutComp(Model *m, const char *prodName, double *comp, double *flow, int n)
{
    double *flows, total;
    Slate *s = streamOf(m, prodName, &flows, &total);
    if (!s) return 1;
    for (int i = 0; i < n && i < s->n; i++) comp[i] = total > 0 ? flows[i] / total : 0.0;
    flow[0] = total;
    return 0;
}

/* micro-cut table of a column: the charge and every product, one row a micro-cut */
int GetMicroCutAssaySolutionInfo(Model *m, const char *colName, int *nStrm, int *nMc, int *nQual, int *nRows)
{
    Column *c = findCol(m, colName);
    if (!c || !c->solved) return 1;
    *nStrm = 1 + c->npure + c->ncut;
    *nMc = c->nmc;
    *nQual = 0;
    *nRows = c->nmc;
    return 0;
}

int GetMicroCutAssayStrmTags(Model *m, const char *colName, int *nStrm, unsigned char *tags)
{
    Column *c = findCol(m, colName);
    if (!c || !c->solved) return 1;
    tags = putname(tags, "CHARGE");
    for (int i = 0; i < c->npure; i++) tags = putname(tags, c->pures[i].strm);
    for (int i = 0; i < c->ncut; i++) tags = putname(tags, c->cuts[i].name);
    *nStrm = 1 + c->npure + c->ncut;
    return 0;
}

int GetMicroCutAssayRowNameTags(Model *m, const char *colName, int *nRows, unsigned char *tags)
{
    Column *c = findCol(m, colName);
    Slate *s = c ? columnSlate(m, c) : NULL;
    if (!s || !c->solved) return 1;
    for (int i = 0; i < c->nmc; i++) tags = putname(tags, s->mc[i].name);
    *nRows = c->nmc;
    return 0;
}

int GetMicroCutAssayStreamValues(Model *m, const char *colName, const char *tag, int *nRows, double *values)
{
    Column *c = findCol(m, colName);
    if (!c || !c->solved) return 1;
    double *flows = NULL;
    if (strcmp(tag, "CHARGE") == 0) flows = c->charge;
    else if (findCutIn(c, tag)) flows = findCutIn(c, tag)->flows;
    else if (findPureIn(c, tag)) flows = findPureIn(c, tag)->flows;
    if (!flows) return 1;
    memcpy(values, flows, sizeof(double) * c->nmc);
    *nRows = c->nmc;
    return 0;
}

/* ---------------- reconciliation data ---------------- */

int SetFixModelDataValue(Model *m, const char *name, double value, double weight, unsigned char isRelative, unsigned char biasIndep)
{
    FixData *d = NULL;
    for (int i = 0; i < m->nfix && !d; i++) if (strcmp(m->fix[i].name, name) == 0) d = &m->fix[i];
    if (!d) { d = GROW(m->fix, m->nfix); cpy(d->name, name); }
    d->value = value;
    d->weight = weight;
    return 0;
}

int SetFixModelInputDataValue(Model *m, const char *name, double value, double weight, unsigned char isRelative)
{
    char n[NAMELEN * 2];
    snprintf(n, sizeof n, findFeed(m, name) ? "%s.FLOW" : "%s", name);
    setVar(m, n, value);
    return SetFixModelDataValue(m, name, value, weight, isRelative, 0);
}

int MakeAddReconObjVar(Model *m)
{
    var(m, "RECONOBJ", 0.0);
    return 0;
}

/* configuration, solve, and the reconciliation objective: weighted L1 distance of the fixed data */
int ProcessFullCollection(Model *m)
{
    int status = ProcessConfiguration(m);
    if (status == 0) status = solveAll(m);
    setVar(m, "RECONOBJ", reconObjective(m));
    return status;
}

/* ---------------- XLP matrix as text ---------------- */

static void appendf(char **buf, const char *fmt, ...)
{
    va_list ap;
    char tmp[1024];
    va_start(ap, fmt);
    vsnprintf(tmp, sizeof tmp, fmt, ap);
    va_end(ap);
    size_t old = *buf ? strlen(*buf) : 0;
    *buf = realloc(*buf, old + strlen(tmp) + 1);
    strcpy(*buf + old, tmp);
}

/* one table a column: the yield of every product per unit of feed, the product properties and the
   named variables (cut points, tagged product properties, reconciliation objective) */
int GenerateXLPMatrix(Model *m, void *workingXLP)
{
    char n[NAMELEN * 2];
    int status = solveAll(m);
    free(m->xlp);
    m->xlp = NULL;
    appendf(&m->xlp, "* XLP matrix of the SCD model (XNLPCrudeMdl stand-in text format)\n");
    for (int i = 0; i < m->ncol; i++) {
        Column *c = &m->cols[i];
        if (!c->config || !c->solved) continue;
        appendf(&m->xlp, "TABLE\t%s\tFEED\t%s\t%.10g\n", c->name, c->src, c->feed);
        for (int j = 0; j < c->npure + c->ncut; j++) {
            const char *name = j < c->npure ? c->pures[j].strm : c->cuts[j - c->npure].name;
            double flow = j < c->npure ? c->pures[j].flow : c->cuts[j - c->npure].flow;
            appendf(&m->xlp, "YIELD\t%s\t%.10g\n", name, c->feed > 0 ? flow / c->feed : 0.0);
            for (int q = 0; q < m->nprop; q++) {
                snprintf(n, sizeof n, "%s%s", name, m->props[q].name);
                appendf(&m->xlp, "QUAL\t%s\t%s\t%.10g\n", name, m->props[q].name, getVar(m, n, NAN));
            }
        }
        /* the named model variables of the column: cut points and tagged product properties */
        for (int j = 0; j < c->ncut; j++) {
            Cut *cut = &c->cuts[j];
            if (cut->ecpTag[0]) appendf(&m->xlp, "VAR\t%s\t%.10g\n", cut->ecpTag, cut->ecpWork);
            for (int k = 0; k < cut->nprop; k++) {
                if (!cut->props[k].tag[0]) continue;
                snprintf(n, sizeof n, "%s%s", cut->name, cut->props[k].prop);
                appendf(&m->xlp, "VAR\t%s\t%.10g\n", cut->props[k].tag, getVar(m, n, NAN));
            }
        }
        appendf(&m->xlp, "ENDTABLE\n");
    }
    if (findVar(m, "RECONOBJ") >= 0) appendf(&m->xlp, "VAR\tRECONOBJ\t%.10g\n", getVar(m, "RECONOBJ", 0.0));
    if (workingXLP) *(void **)workingXLP = m->xlp;
    return status;
}

/* the case text, then the matrix and the fixed model data: the simulation host rebuilds the model from it */
int GeneratePersistAsXLPFile(Model *m, const char *file)
{
    int status = GenerateXLPMatrix(m, NULL);
    if (persist(m, file, 0) != 0) return 1;
    FILE *f = openFile(file, "a");
    if (!f) return 1;
    fputs(m->xlp, f);
    for (int i = 0; i < m->nfix; i++) fprintf(f, "FIX\t%s\t%.17g\t%.17g\n", m->fix[i].name, m->fix[i].value, m->fix[i].weight);
    return fclose(f) == 0 ? status : 1;
}
