/*
 * Stand-in for oomfhost.dll, the simulation host (OOMF) that 007 CSCDWrapper P/Invokes for the 006 SCD tower run
 * and calibration. Only the entry points that job reaches. It solves through the same model: the SCD crude model
 * stand-in (../XNLPCrudeMdl/XNLPCrudeMdl.c) is compiled in, and "ADD BLOCK B AS XLPADAP("MODEL=file")" rebuilds
 * that model from the XLP file the model writes (its case text, the matrix, the fixed model data).
 * A simulation keeps script variables (value, bounds, spec): "NAME = value", "NAME.LOWER|.UPPER|.VALUE = value",
 * "NAME.SPEC = CONST|CALC" ("*SUFFIX.SPEC" for every variable so ending), "RESET VARS" (the variables that are
 * not CONST back to their first values), "SET MODE = SIM|OPT",
 * "LINEAR OBJECTIVE OBJ = [[label,VARIABLE,coefficient]]", "SET OBJECTIVE = NONE|name"; other commands (SOLVER,
 * load library, solver options) are accepted and change nothing. Variables B.BLK.<name> of the block stand for
 * model quantities under their XLP names:
 *   <feed>_FLOW                          feed rate (input)
 *   <column tag>_SZ_<cut>_ECP, <ECP tag> cut point of a product cut (input)
 *   <column tag>_SZ_<cut>_FLOW, <pure>_FLOW   product flow (result)
 *   <column tag>_SZ_<cut>_<micro-cut>_COMP    micro-cut content of a product cut, percent (result)
 *   <property tag>                       tagged product property, e.g. QT50NAPHTHA (result)
 *   RECONOBJ                             weighted L1 distance of the fixed model data (result)
 *   <datum>_PIMS_POSBIAS, _NEGBIAS       target less result, result less target, of a fixed datum; for a tagged
 *                                        property Q<x> the names are C<x>_CUTPROP_PIMS_POSBIAS, _NEGBIAS (result)
 * Other variables (separation factors TWR_1_CUTNOn_SITOP ..., crude assay values, solver settings) are only kept.
 * The solve pushes the inputs set by script into the model and solves it. Inputs that are free (spec CALC, or in
 * OPT mode with an objective, lower bound below upper bound) are moved by a plain bounded search (a grid over each
 * range, then a step up and down each, halved when no step improves; a cut point stays between those of the cuts
 * defined before and after it) that minimises the L1 distance of the CONST results to their values, plus the
 * objective variable in OPT mode, plus a thousandth of the squared distances (to settle ties). Free inputs without
 * bounds range within the cut's ECP bounds of the model, else over the micro-cut slate (cut points), or from zero
 * to ten times the value (feed rates). Status 1: converged (every CONST result met within 1e-6 relative);
 * 2: converged but not optimal (a CONST result not met: the model moves whole micro-cuts).
 */
#include "../XNLPCrudeMdl/XNLPCrudeMdl.c"
#include <ctype.h>
#include <strings.h>

#define HNAMELEN 256
#define BIG 1e19

enum { B_NONE, B_FEED, B_ECP, B_FLOW, B_PURE, B_COMP, B_PROP, B_OBJ, B_POS, B_NEG };

typedef struct {
    char name[HNAMELEN];
    double value, init, target, lo, hi;
    int spec;                   /* 0 as the model has it, 1 CONST, 2 CALC */
    int assigned, bind, index;  /* index: micro-cut (B_COMP) or fixed datum (B_POS, B_NEG) */
    Feed *feed; Cut *cut; Pure *pure; Column *col;
    char ref[HNAMELEN];         /* model variable of a tagged property */
} HVar;

typedef struct {
    int open, nvar, opt, objOn;
    HVar *vars;
    Model *m;
    char block[NAMELEN], objVar[HNAMELEN], msg[HNAMELEN];
} Sim;

static Sim *sims;
static int nsims;

static Sim *sim(int id) { return (id >= 0 && id < nsims && sims[id].open) ? &sims[id] : NULL; }

static char *trim(char *p)
{
    while (isspace((unsigned char)*p)) p++;
    char *e = p + strlen(p);
    while (e > p && isspace((unsigned char)e[-1])) *--e = 0;
    return p;
}

static int endsWith(const char *s, const char *suffix)
{
    size_t a = strlen(s), b = strlen(suffix);
    return a >= b && strcasecmp(s + a - b, suffix) == 0;
}

/* ---------------- model quantities by XLP name ---------------- */

static int mcIndex(Model *m, Column *c, const char *name, size_t len)
{
    Slate *s = columnSlate(m, c);
    for (int i = 0; s && i < s->n; i++)
        if (strlen(s->mc[i].name) == len && strncmp(s->mc[i].name, name, len) == 0) return i;
    return -1;
}

/* <cut>_ECP, <cut>_FLOW or <cut>_<micro-cut>_COMP of a column */
static int bindCutVar(Model *m, Column *c, const char *rest, HVar *v)
{
    for (int j = 0; j < c->ncut; j++) {
        Cut *cut = &c->cuts[j];
        size_t len = strlen(cut->name);
        if (strncmp(rest, cut->name, len) != 0 || rest[len] != '_') continue;
        const char *sfx = rest + len + 1;
        v->cut = cut; v->col = c;
        if (strcmp(sfx, "ECP") == 0) return v->bind = B_ECP;
        if (strcmp(sfx, "FLOW") == 0) return v->bind = B_FLOW;
        if (endsWith(sfx, "_COMP") && (v->index = mcIndex(m, c, sfx, strlen(sfx) - 5)) >= 0) return v->bind = B_COMP;
    }
    return B_NONE;
}

static int fixIndex(Model *m, const char *name)
{
    for (int i = 0; i < m->nfix; i++) if (strcmp(m->fix[i].name, name) == 0) return i;
    return -1;
}

static int bindBias(Model *m, const char *name, HVar *v)
{
    char base[HNAMELEN];
    const char *sfx[4] = { "_CUTPROP_PIMS_POSBIAS", "_CUTPROP_PIMS_NEGBIAS", "_PIMS_POSBIAS", "_PIMS_NEGBIAS" };
    for (int k = 0; k < 4; k++) {
        if (!endsWith(name, sfx[k])) continue;
        snprintf(base, sizeof base, "%.*s", (int)(strlen(name) - strlen(sfx[k])), name);
        if (k < 2 && base[0] == 'C') base[0] = 'Q';
        if ((v->index = fixIndex(m, base)) < 0) return B_NONE;
        return v->bind = (k % 2 == 0) ? B_POS : B_NEG;
    }
    return B_NONE;
}

static void bind(Sim *s, HVar *v)
{
    Model *m = s->m;
    char pre[NAMELEN + 8], n[HNAMELEN];
    v->bind = B_NONE;
    if (!m) return;
    snprintf(pre, sizeof pre, "%s.BLK.", s->block);
    if (strncasecmp(v->name, pre, strlen(pre)) != 0) return;
    const char *x = v->name + strlen(pre);
    if (strcmp(x, "RECONOBJ") == 0) { v->bind = B_OBJ; return; }
    if (bindBias(m, x, v)) return;
    for (int i = 0; i < m->ncol; i++) {
        Column *c = &m->cols[i];
        snprintf(n, sizeof n, "%s_SZ_", c->tag);
        if (strncmp(x, n, strlen(n)) == 0 && bindCutVar(m, c, x + strlen(n), v)) return;
        for (int j = 0; j < c->ncut; j++) {
            Cut *cut = &c->cuts[j];
            if (cut->ecpTag[0] && strcmp(cut->ecpTag, x) == 0) { v->cut = cut; v->col = c; v->bind = B_ECP; return; }
            for (int k = 0; k < cut->nprop; k++)
                if (cut->props[k].tag[0] && strcmp(cut->props[k].tag, x) == 0) {
                    snprintf(v->ref, sizeof v->ref, "%s%s", cut->name, cut->props[k].prop);
                    v->bind = B_PROP;
                    return;
                }
        }
        for (int j = 0; j < c->npure; j++) {
            snprintf(n, sizeof n, "%s_FLOW", c->pures[j].strm);
            if (strcmp(x, n) == 0) { v->pure = &c->pures[j]; v->col = c; v->bind = B_PURE; return; }
        }
    }
    for (int i = 0; i < m->nfeed; i++) {
        snprintf(n, sizeof n, "%s_FLOW", m->feeds[i].name);
        if (strcmp(x, n) == 0) { v->feed = &m->feeds[i]; v->bind = B_FEED; return; }
    }
}

static int isInput(HVar *v) { return v->bind == B_FEED || v->bind == B_ECP; }

/* the model's value of the quantity a variable stands for */
static double modelValue(Sim *s, HVar *v)
{
    Model *m = s->m;
    char n[NAMELEN * 2];
    switch (v->bind) {
    case B_FEED: return feedFlowInput(m, v->feed);
    case B_ECP: ecpVarName(n, v->cut); return getVar(m, n, v->cut->ecp);
    case B_FLOW: return v->col->solved ? v->cut->flow : NAN;
    case B_PURE: return v->col->solved ? v->pure->flow : NAN;
    case B_COMP: return v->col->solved && v->cut->flow > 0 ? 100.0 * v->cut->flows[v->index] / v->cut->flow : 0.0;
    case B_PROP: return getVar(m, v->ref, NAN);
    case B_OBJ: return reconObjective(m);
    case B_POS: case B_NEG: {
        double d = fixedDataValue(m, m->fix[v->index].name) - m->fix[v->index].value;
        if (!isfinite(d)) return 0.0;
        return v->bind == B_POS ? (d < 0 ? -d : 0.0) : (d > 0 ? d : 0.0);
    }
    }
    return v->value;
}

static void setInput(Sim *s, HVar *v, double value)
{
    char n[NAMELEN * 2];
    if (v->bind == B_FEED) snprintf(n, sizeof n, "%s.FLOW", v->feed->name);
    else ecpVarName(n, v->cut);
    setVar(s->m, n, value);
}

/* ---------------- script variables ---------------- */

static HVar *findHVar(Sim *s, const char *name)
{
    for (int i = 0; i < s->nvar; i++) if (strcasecmp(s->vars[i].name, name) == 0) return &s->vars[i];
    return NULL;
}

static HVar *hvar(Sim *s, const char *name, int create)
{
    HVar *v = findHVar(s, name);
    if (v) return v;
    HVar probe;
    memset(&probe, 0, sizeof probe);
    snprintf(probe.name, HNAMELEN, "%s", name);
    bind(s, &probe);
    if (!create && probe.bind == B_NONE) return NULL;
    s->vars = realloc(s->vars, sizeof(HVar) * (s->nvar + 1));
    v = &s->vars[s->nvar++];
    *v = probe;
    v->value = v->init = v->target = probe.bind != B_NONE ? modelValue(s, &probe) : 0.0;
    v->lo = -BIG * 10; v->hi = BIG * 10;
    return v;
}

static double clamp(HVar *v, double x)
{
    return x < v->lo ? v->lo : x > v->hi ? v->hi : x;
}

/* the variables that are not CONST back to their first values; specs and bounds stay */
static void resetVars(Sim *s)
{
    for (int i = 0; i < s->nvar; i++) {
        HVar *v = &s->vars[i];
        if (v->spec == 1) continue;
        v->value = v->target = v->init;
        v->assigned = 0;
        if (isInput(v)) setInput(s, v, v->init);
    }
}

int API_CanCreateSimServer(void) { return 1; }

int API_CreateNewSimulation(const char *caseName, void *loader)
{
    sims = realloc(sims, sizeof(Sim) * (nsims + 1));
    memset(&sims[nsims], 0, sizeof(Sim));
    sims[nsims].open = 1;
    return nsims++;
}

int API_CloseOneSimulation(int id)
{
    Sim *s = sim(id);
    if (!s) return 0;
    free(s->vars);
    s->vars = NULL; s->nvar = 0; s->open = 0;
    if (s->m) XSCDdestroy(s->m);
    s->m = NULL;
    return 1;
}

/* the block's model from the XLP file: the case text, then the fixed model data */
static int addBlock(Sim *s, const char *block, const char *file)
{
    char line[4096];
    Model *m;
    XSCDcreate((void **)&m, 0, "", "", "");
    if (RestoreConfiguration(m, file) != 0) { XSCDdestroy(m); return 0; }
    FILE *f = openFile(file, "r");
    while (f && fgets(line, sizeof line, f)) {
        char *t[4];
        int n = 0;
        line[strcspn(line, "\r\n")] = 0;
        for (char *p = strtok(line, "\t"); p && n < 4; p = strtok(NULL, "\t")) t[n++] = p;
        if (n == 4 && strcmp(t[0], "FIX") == 0) SetFixModelDataValue(m, t[1], atof(t[2]), atof(t[3]), 0, 0);
    }
    if (f) fclose(f);
    if (s->m) XSCDdestroy(s->m);
    s->m = m;
    snprintf(s->block, sizeof s->block, "%s", block);
    solveAll(m);
    return 1;
}

static int setSpec(Sim *s, char *name, const char *val)
{
    int spec = strcasecmp(val, "CONST") == 0 || strcasecmp(val, "FIXED") == 0 ? 1 : strcasecmp(val, "CALC") == 0 ? 2 : 0;
    if (name[0] != '*') { hvar(s, name, 1)->spec = spec; return 1; }
    for (int i = 0; i < s->nvar; i++) if (endsWith(s->vars[i].name, name + 1)) s->vars[i].spec = spec;
    return 1;
}

int API_ScriptExecute(int id, const char *cmd)
{
    Sim *s = sim(id);
    char buf[4096], block[NAMELEN], file[1024];
    if (!s || !cmd) return 0;
    snprintf(buf, sizeof buf, "%s", cmd);
    char *line = trim(buf);
    if (sscanf(line, "ADD BLOCK %127s AS XLPADAP(\"MODEL=%1023[^\"]", block, file) == 2) return addBlock(s, block, file);
    if (strcasecmp(line, "RESET VARS") == 0) { resetVars(s); return 1; }
    if (strncasecmp(line, "LINEAR OBJECTIVE", 16) == 0) {
        char *p = strstr(line, "[["), *q = p ? strchr(p, ',') : NULL;
        if (!q) return 0;
        snprintf(s->objVar, sizeof s->objVar, "%.*s", (int)strcspn(q + 1, ",]"), q + 1);
        return 1;
    }
    char *eq = strchr(line, '=');
    if (!eq) return 1;
    *eq = 0;
    char *name = trim(line), *val = trim(eq + 1), *end;
    if (strncasecmp(name, "SET ", 4) == 0) {
        char *what = trim(name + 4);
        if (strcasecmp(what, "MODE") == 0) s->opt = strcasecmp(val, "OPT") == 0;
        else if (strcasecmp(what, "OBJECTIVE") == 0) s->objOn = strcasecmp(val, "NONE") != 0;
        return 1;
    }
    char *dot = strrchr(name, '.');
    if (dot && strcasecmp(dot, ".SPEC") == 0) { *dot = 0; return setSpec(s, name, val); }
    double d = strtod(val, &end);
    if (end == val) return 1;                           /* a setting, e.g. OBJ.DIRECTION = MINIMIZE */
    HVar *v;
    if (dot && strcasecmp(dot, ".LOWER") == 0) { *dot = 0; hvar(s, name, 1)->lo = d; }
    else if (dot && strcasecmp(dot, ".UPPER") == 0) { *dot = 0; hvar(s, name, 1)->hi = d; }
    else {
        if (dot && strcasecmp(dot, ".VALUE") == 0) *dot = 0;
        v = hvar(s, name, 1);
        v->value = v->target = d;
        v->assigned = 1;
    }
    return 1;
}

int API_GetVariableValueByName(int id, const char *name, double *value)
{
    Sim *s = sim(id);
    HVar *v = s ? hvar(s, name, 0) : NULL;
    if (!v) return 0;
    *value = v->value;
    return 1;
}

/* ---------------- solve ---------------- */

/* solve with the inputs as they stand: L1 distance of the CONST results, the objective in OPT mode, the squares */
static double evaluate(Sim *s)
{
    double f = 0, sq = 0;
    solveAll(s->m);
    for (int i = 0; i < s->nvar; i++) {
        HVar *v = &s->vars[i];
        if (v->spec != 1 || v->bind == B_NONE || isInput(v)) continue;
        double r = modelValue(s, v);
        f += isfinite(r) ? fabs(r - v->target) : 1e10;
        if (isfinite(r)) sq += (r - v->target) * (r - v->target);
    }
    HVar *o = s->opt && s->objOn ? findHVar(s, s->objVar) : NULL;
    if (o) {
        f += modelValue(s, o);
        for (int i = 0; i < s->m->nfix; i++) {
            double d = fixedDataValue(s->m, s->m->fix[i].name) - s->m->fix[i].value;
            if (isfinite(d)) sq += s->m->fix[i].weight * d * d;
        }
    }
    return f + 1e-3 * sq;                               /* the squares settle ties of the L1 distance */
}

static void searchRange(Sim *s, HVar *v, double *lo, double *hi)
{
    *lo = v->lo; *hi = v->hi;
    if (*lo > -BIG && *hi < BIG) return;
    if (v->bind == B_ECP) {
        Slate *sl = columnSlate(s->m, v->col);
        double a = 0, b = 0, l, h;
        for (int i = 0; sl && i < sl->n; i++) {
            mcRange(&sl->mc[i], &l, &h);
            if (i == 0 || l < a) a = l;
            if (i == 0 || h > b) b = h;
        }
        if (*lo <= -BIG) *lo = v->cut->ecpLo > -BIG ? v->cut->ecpLo : a - 1;
        if (*hi >= BIG) *hi = v->cut->ecpUp < BIG ? v->cut->ecpUp : b + 1;
    } else {
        if (*lo <= -BIG) *lo = 0;
        if (*hi >= BIG) *hi = 10 * fabs(v->value) + 100;
    }
}

/* a free cut point stays between the cut points of the cuts defined before and after it (light to heavy) */
static void keepOrder(Sim *s, HVar *v, double lo, double hi, double *l, double *h)
{
    char n[NAMELEN * 2];
    int j = (int)(v->cut ? v->cut - v->col->cuts : -1);
    *l = lo; *h = hi;
    if (v->bind != B_ECP) return;
    if (j > 0) { ecpVarName(n, &v->col->cuts[j - 1]); *l = fmax(lo, getVar(s->m, n, v->col->cuts[j - 1].ecp)); }
    if (j + 1 < v->col->ncut) { ecpVarName(n, &v->col->cuts[j + 1]); *h = fmin(hi, getVar(s->m, n, v->col->cuts[j + 1].ecp)); }
    if (*l > *h) *l = *h;
}

const char *API_Solve(int id, int *status)
{
    Sim *s = sim(id);
    if (!s || !s->m) { *status = 2; return "No simulation block"; }
    int nfree = 0, evals = 0;
    if (!s->objVar[0]) snprintf(s->objVar, sizeof s->objVar, "%s.BLK.RECONOBJ", s->block);
    if (s->opt && s->objOn) hvar(s, s->objVar, 1);
    HVar **free_ = malloc(sizeof(HVar *) * (s->nvar + 1));
    double *step = malloc(sizeof(double) * (s->nvar + 1)), *lo = malloc(sizeof(double) * (s->nvar + 1)), *hi = malloc(sizeof(double) * (s->nvar + 1));
    for (int i = 0; i < s->nvar; i++) {
        HVar *v = &s->vars[i];
        if (!isInput(v)) continue;
        int isFree = v->spec == 2 || (s->opt && s->objOn && v->lo < v->hi);
        if (v->assigned || isFree) { v->value = clamp(v, v->value); setInput(s, v, v->value); }
        if (isFree) {
            searchRange(s, v, &lo[nfree], &hi[nfree]);
            if (v->value < lo[nfree]) v->value = lo[nfree];
            if (v->value > hi[nfree]) v->value = hi[nfree];
            setInput(s, v, v->value);
            step[nfree] = (hi[nfree] - lo[nfree]) / 64;
            free_[nfree++] = v;
        }
    }
    double best = evaluate(s);
    evals++;
    /* sweeps of a grid over each free input's range (the results are flat between micro-cuts), then steps */
    for (int sweep = 0, better = 1; better && sweep < 10; sweep++) {
        better = 0;
        for (int k = 0; k < nfree; k++)
            for (int j = 0; j <= 32; j++) {
                HVar *v = free_[k];
                double l, h;
                keepOrder(s, v, lo[k], hi[k], &l, &h);
                double x = v->value, t = l + j * (h - l) / 32;
                setInput(s, v, t);
                double f = evaluate(s);
                evals++;
                if (f < best - 1e-12) { best = f; v->value = t; better = 1; }
                else setInput(s, v, x);
            }
    }
    for (int round = 0; nfree > 0 && round < 400 && evals < 4000; round++) {
        int improved = 0;
        for (int k = 0; k < nfree; k++) {
            HVar *v = free_[k];
            double x = v->value, l, h;
            keepOrder(s, v, lo[k], hi[k], &l, &h);
            for (int dir = 1; dir >= -1; dir -= 2) {
                double t = x + dir * step[k];
                if (t < l) t = l;
                if (t > h) t = h;
                if (t == x) continue;
                setInput(s, v, t);
                double f = evaluate(s);
                evals++;
                if (f < best - 1e-12) { best = f; v->value = t; improved = 1; break; }
                setInput(s, v, x);
            }
        }
        if (!improved) {
            int small = 1;
            for (int k = 0; k < nfree; k++) { step[k] /= 2; if (step[k] > 1e-7 * (hi[k] - lo[k])) small = 0; }
            if (small) break;
        }
    }
    evaluate(s);
    int met = 1;
    for (int i = 0; i < s->nvar; i++) {
        HVar *v = &s->vars[i];
        if (v->bind == B_NONE) continue;
        double r = modelValue(s, v);
        if (v->spec == 1 && !isInput(v) && !(fabs(r - v->target) <= 1e-6 * fmax(1.0, fabs(v->target)))) met = 0;
        v->value = r;
    }
    free(free_); free(step); free(lo); free(hi);
    *status = met ? 1 : 2;
    snprintf(s->msg, sizeof s->msg, "%s: %d free variables, %d model solves, objective %g",
             met ? "Solution converged" : "Solution converged, not optimal", nfree, evals, best);
    return s->msg;
}

int API_ResetHisRptFile(const char *simName) { return 1; }
