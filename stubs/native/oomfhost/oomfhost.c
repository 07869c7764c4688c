/*
 * Stand-in for oomfhost.dll, the simulation host (OOMF) that 007 CSCDWrapper P/Invokes for the
 * 006 SCD tower run and calibration. Only the entry points that job reaches. A simulation keeps
 * script variables (value, lower and upper bound): "NAME = value", "NAME.LOWER = value",
 * "NAME.UPPER = value". "ADD BLOCK B AS XLPADAP("MODEL=file")" reads the XLP matrix text that the
 * XNLPCrudeMdl stand-in writes and makes a variable B.BLK.<product>YIELD for every product yield and
 * B.BLK.<product><property> for every product property, and B.BLK.<name> for every named model
 * variable it lists (cut points, tagged product properties, reconciliation objective). Other
 * commands (SOLVER, SET, LINEAR OBJECTIVE, load library ...) are accepted and change nothing.
 * The solve has no equations of its own: it brings every variable within its bounds and reports
 * status 1 (converged). File names may use a backslash as directory separator, as Mono's IOMAP allows.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <ctype.h>
#include <math.h>

#define NAMELEN 256

typedef struct { char name[NAMELEN]; double value, lo, hi; } Var;
typedef struct { int open, nvar; Var *vars; char msg[NAMELEN]; } Sim;

static Sim *sims;
static int nsims;

static Sim *sim(int id) { return (id >= 0 && id < nsims && sims[id].open) ? &sims[id] : NULL; }

static Var *findVar(Sim *s, const char *name)
{
    for (int i = 0; i < s->nvar; i++) if (strcasecmp(s->vars[i].name, name) == 0) return &s->vars[i];
    return NULL;
}

static Var *var(Sim *s, const char *name)
{
    Var *v = findVar(s, name);
    if (v) return v;
    s->vars = realloc(s->vars, sizeof(Var) * (s->nvar + 1));
    v = &s->vars[s->nvar++];
    snprintf(v->name, NAMELEN, "%s", name);
    v->value = 0.0; v->lo = -1e20; v->hi = 1e20;
    return v;
}

static char *trim(char *p)
{
    while (isspace((unsigned char)*p)) p++;
    char *e = p + strlen(p);
    while (e > p && isspace((unsigned char)e[-1])) *--e = 0;
    return p;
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
    return 1;
}

/* variables of a block from the XLP matrix text (YIELD, QUAL and VAR lines) */
static int addBlock(Sim *s, const char *block, const char *file)
{
    char line[4096], name[NAMELEN * 2];
    snprintf(line, sizeof line, "%s", file);
    for (char *p = line; *p; p++) if (*p == '\\') *p = '/';
    FILE *f = fopen(line, "r");
    if (!f) return 0;
    while (fgets(line, sizeof line, f)) {
        char *t[5];
        int n = 0;
        line[strcspn(line, "\r\n")] = 0;
        for (char *p = strtok(line, "\t"); p && n < 5; p = strtok(NULL, "\t")) t[n++] = p;
        if (n == 3 && strcmp(t[0], "YIELD") == 0) {
            snprintf(name, sizeof name, "%s.BLK.%sYIELD", block, t[1]);
            var(s, name)->value = atof(t[2]);
        } else if (n == 3 && strcmp(t[0], "VAR") == 0) {
            snprintf(name, sizeof name, "%s.BLK.%s", block, t[1]);
            var(s, name)->value = atof(t[2]);
        } else if (n == 4 && strcmp(t[0], "QUAL") == 0) {
            snprintf(name, sizeof name, "%s.BLK.%s%s", block, t[1], t[2]);
            var(s, name)->value = atof(t[3]);
        }
    }
    fclose(f);
    return 1;
}

int API_ScriptExecute(int id, const char *cmd)
{
    Sim *s = sim(id);
    char buf[4096], block[NAMELEN], file[NAMELEN];
    if (!s || !cmd) return 0;
    snprintf(buf, sizeof buf, "%s", cmd);
    char *line = trim(buf);
    if (sscanf(line, "ADD BLOCK %255s AS XLPADAP(\"MODEL=%255[^\"]", block, file) == 2) return addBlock(s, block, file);
    char *eq = strchr(line, '=');
    if (eq && strncasecmp(line, "SET ", 4) && strncasecmp(line, "LINEAR ", 7) && strncasecmp(line, "SOLVER", 6)) {
        /* assignment NAME[.LOWER|.UPPER|.VALUE] = number */
        *eq = 0;
        char *name = trim(line), *val = trim(eq + 1), *end;
        double d = strtod(val, &end);
        if (end == val) return 1;                      /* a setting, e.g. OBJ.DIRECTION = MINIMIZE */
        char *dot = strrchr(name, '.');
        if (dot && strcasecmp(dot, ".LOWER") == 0) { *dot = 0; var(s, name)->lo = d; }
        else if (dot && strcasecmp(dot, ".UPPER") == 0) { *dot = 0; var(s, name)->hi = d; }
        else if (dot && strcasecmp(dot, ".VALUE") == 0) { *dot = 0; var(s, name)->value = d; }
        else var(s, name)->value = d;
        return 1;
    }
    return 1;
}

int API_GetVariableValueByName(int id, const char *name, double *value)
{
    Sim *s = sim(id);
    Var *v = s ? findVar(s, name) : NULL;
    if (!v) return 0;
    *value = v->value;
    return 1;
}

const char *API_Solve(int id, int *status)
{
    Sim *s = sim(id);
    if (!s) { *status = 2; return "No simulation"; }
    for (int i = 0; i < s->nvar; i++) {
        Var *v = &s->vars[i];
        if (v->value < v->lo) v->value = v->lo;
        if (v->value > v->hi) v->value = v->hi;
    }
    *status = 1;
    snprintf(s->msg, sizeof s->msg, "Solution converged: %d variables", s->nvar);
    return s->msg;
}

int API_ResetHisRptFile(const char *simName) { return 1; }
