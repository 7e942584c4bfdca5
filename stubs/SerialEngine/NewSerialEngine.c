/*
 * Stand-in for the native serial engine NewSerialEngine.dll (imported by AldaNia/src/Model/
 * SerialEngine.cs) and for the units behind it. Built with gcc by tests/AldaNia.Tests into the test
 * output as a file literally named "SerialEngine\NewSerialEngine.dll". It exports every function
 * SerialEngine.cs imports, with the same signature (cdecl, ANSI strings, C# bool as 4-byte int,
 * BSTR strings allocated as the .NET runtime frees them on 64-bit Linux).
 *
 * String replies are the XML SerialEngineReturn.ParseXML reads:
 *   <SerialEngineReturn><Status>true|false</Status><Value>uint</Value><Message>text</Message></SerialEngineReturn>
 *
 * THE UNITS come only from a control file a test writes: the path in the environment variable
 * SERIALENGINE_STUB_FILE, else SerialEngineUnits.txt beside this library. It is read again on every
 * call; when its text changed it is applied at once (no file: no unit attached; write it whole, e.g.
 * to a temporary file that is then renamed over it). One directive a line,
 * '#' starts a comment, numbers are decimal or 0x hex:
 *   unit    <phys> <logical>                     a unit answers on physical port <phys>, logical port <logical>
 *   reg     <phys> <logical> <addr> <value>      initial 32-bit word at byte address <addr> (little endian)
 *   ireg    <phys> <logical> <addr> <index> <value>  initial value of window register <addr> at <index>
 *   data    <phys> <logical> <addr> <hex bytes>  initial flash bytes at <addr>
 *   text    <phys> <logical> <name> <text...>    named data as text (Sku, ModelNumber)
 *   blob    <phys> <logical> <name> <hex bytes>  named data as bytes (BravoTia, ChannelLst)
 *   drop    <phys> <logical> <k>                 every k-th exchange with the unit gets no answer (noisy link)
 *   disabled <phys> <logical>                    the unit starts disabled (PortEnableStatus 0)
 *   window  <indexAddr> <dataAddr>               register <dataAddr> shows the slot selected by the word at <indexAddr>
 *   reboot  <addr> <ms>                          a write to <addr> reboots the unit; it is offline for <ms>
 *   regname <subsys> <reg> <addr>                register name -> address (subsys "Xfer": ReadPortViaXfer names)
 *   field   <subsys> <reg> <bitfield> <lsb> <width>
 *   enum    <subsys> <reg> <bitfield> <enumName> <value>
 * A unit's lines are its initial state: a unit whose lines are new or changed is (re)plugged with
 * that state; a unit whose lines are gone is unplugged. Writes (WritePort, WriteReadPort, register and
 * bitfield writes) go to RAM; uploads and modem values go to flash, programs and WriteSku to named
 * data, both kept over a reboot, which clears RAM back to the reg/ireg lines. Reads see RAM, else
 * flash, else 0.
 * ProgramImage(FromDiskFile) has no address: it stores the image as named data "Image" ("ImageRAM"
 * when uploadToRAM). CompareFPGAHardwareVersion is true when the file's bytes are what the unit holds
 * at any uploaded address or as "Image". Int results: WriteSku, EnablePort, DisablePort 1 ok / 0 fail;
 * PortEnableStatus 1 / 0 / -1 (no answer); ReadBravoTia, ReadChannelLst the byte count copied.
 *
 * THE ENGINE SIDE: a port (phys, logical) is open after InitializeSerialEngine lists it or after
 * OpenSerialEnginePort, OpenTcpPort, ReOpenLogicalPort or ReOpenPhysicalPort, each of which needs a
 * unit answering there; CloseSerialEnginePort / CloseSerialEngine close. InitializeSerialEngine (and
 * InitializeLogSerialEngine, the same) replies with the number of ports it opened; register names come
 * from the regname/field/enum lines, not from regXML. An exchange needs the port open and its unit
 * attached and online; ReadPortWithOneRetry and the calls with attempts try again when it fails.
 * IsPortConnected: Status and Value say whether that holds; IsPhysicalPortConnected: whether a unit is
 * online on <phys>. GetProgress: 100 once the unit's last upload, download or program is done (at
 * once), else 0. GetTotalByteCount: bytes moved on the physical port. With log paths given to
 * InitializeSerialEngine, each exchange is logged to <logFilePath>.<phys>.<logical>.log (failures
 * also to errorLogFile) and Add() appends its bytes to <logFilePath>.<phys>.raw.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXPORT __attribute__((visibility("default")))
#define PAGE 4096

typedef struct Page { uint32_t base; uint8_t data[PAGE]; uint8_t set[PAGE]; struct Page *next; } Page;
typedef struct Indexed { uint32_t addr, index, value; struct Indexed *next; } Indexed;
typedef struct Blob { char name[64]; uint8_t *data; size_t len; struct Blob *next; } Blob;
typedef struct Region { uint32_t addr, len; struct Region *next; } Region;

typedef struct Unit {
    char phys[128], logical[128];
    char *spec;                     /* the control lines that define it */
    Page *ram, *flash;
    Indexed *iram;
    Blob *blobs;
    Region *regions;
    unsigned drop, frames;
    int enabled, progress;
    double offlineUntil;
    struct Unit *next;
} Unit;

typedef struct Port { char phys[128], logical[128]; struct Port *next; } Port;
typedef struct Phys { char name[128]; uint64_t bytes; struct Phys *next; } Phys;

enum { D_WINDOW, D_REBOOT, D_REGNAME, D_FIELD, D_ENUM };
typedef struct Def { int kind; char s[4][64]; uint32_t x, y; struct Def *next; } Def;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static Unit *g_units;
static Port *g_open;
static Phys *g_phys;
static Def *g_defs;
static char *g_control;             /* text of the control file last applied */
static char g_logFile[1024], g_errorLogFile[1024];
static char g_msg[512];             /* why the last exchange failed */

/* ---------- replies ---------- */

/* A BSTR as the runtime frees it on 64-bit Linux: 4 zero bytes, byte length, UTF-16 text, 0. */
static uint16_t *bstr(const char *s)
{
    size_t n = strlen(s);
    uint8_t *p = malloc(8 + 2 * n + 2);
    memset(p, 0, 4);
    uint32_t bytes = (uint32_t)(2 * n);
    memcpy(p + 4, &bytes, 4);
    uint16_t *w = (uint16_t *)(p + 8);
    for (size_t i = 0; i < n; i++) w[i] = (uint8_t)s[i];
    w[n] = 0;
    return w;
}

static uint16_t *reply(int status, uint32_t value, const char *message)
{
    size_t n = strlen(message);
    char *xml = malloc(6 * n + 200), *o;
    o = xml + sprintf(xml, "<SerialEngineReturn><Status>%s</Status><Value>%u</Value><Message>",
                      status ? "true" : "false", value);
    for (const char *c = message; *c; c++) {
        if (*c == '&') o += sprintf(o, "&amp;");
        else if (*c == '<') o += sprintf(o, "&lt;");
        else if (*c == '>') o += sprintf(o, "&gt;");
        else if ((unsigned char)*c < 0x20 && *c != '\t' && *c != '\n') *o++ = ' ';
        else *o++ = *c;
    }
    strcpy(o, "</Message></SerialEngineReturn>");
    uint16_t *b = bstr(xml);
    free(xml);
    return b;
}

static double now(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

/* ---------- unit memory ---------- */

static Page *page(Page **list, uint32_t addr, int create)
{
    uint32_t base = addr - addr % PAGE;
    for (Page *p = *list; p; p = p->next) if (p->base == base) return p;
    if (!create) return NULL;
    Page *p = calloc(1, sizeof(Page));
    p->base = base;
    p->next = *list;
    *list = p;
    return p;
}

static void freePages(Page **list)
{
    while (*list) { Page *n = (*list)->next; free(*list); *list = n; }
}

static uint8_t getByte(Unit *u, uint32_t addr)
{
    Page *p = page(&u->ram, addr, 0);
    if (p && p->set[addr % PAGE]) return p->data[addr % PAGE];
    p = page(&u->flash, addr, 0);
    return p ? p->data[addr % PAGE] : 0;
}

static void putByte(Page **list, uint32_t addr, uint8_t v)
{
    Page *p = page(list, addr, 1);
    p->data[addr % PAGE] = v;
    p->set[addr % PAGE] = 1;
}

static void putFlash(Unit *u, uint32_t addr, const uint8_t *bytes, uint32_t len)
{
    for (uint32_t i = 0; i < len; i++) {
        putByte(&u->flash, addr + i, bytes[i]);
        Page *r = page(&u->ram, addr + i, 0);
        if (r) r->set[(addr + i) % PAGE] = 0;
    }
}

static uint32_t getWord(Unit *u, uint32_t addr)
{
    return getByte(u, addr) | getByte(u, addr + 1) << 8 | getByte(u, addr + 2) << 16 | (uint32_t)getByte(u, addr + 3) << 24;
}

static Def *window(uint32_t dataAddr)
{
    for (Def *d = g_defs; d; d = d->next) if (d->kind == D_WINDOW && d->y == dataAddr) return d;
    return NULL;
}

static Indexed *indexed(Unit *u, uint32_t addr, uint32_t index, int create)
{
    for (Indexed *i = u->iram; i; i = i->next) if (i->addr == addr && i->index == index) return i;
    if (!create) return NULL;
    Indexed *i = calloc(1, sizeof(Indexed));
    i->addr = addr;
    i->index = index;
    i->next = u->iram;
    u->iram = i;
    return i;
}

static uint32_t readReg(Unit *u, uint32_t addr)
{
    Def *w = window(addr);
    if (w) {
        Indexed *i = indexed(u, addr, getWord(u, w->x), 0);
        return i ? i->value : 0;
    }
    return getWord(u, addr);
}

static void resetRam(Unit *u);

static void writeReg(Unit *u, uint32_t addr, uint32_t value)
{
    Def *w = window(addr);
    if (w) {
        indexed(u, addr, getWord(u, w->x), 1)->value = value;
        return;
    }
    for (int i = 0; i < 4; i++) putByte(&u->ram, addr + i, (uint8_t)(value >> 8 * i));
    for (Def *d = g_defs; d; d = d->next)
        if (d->kind == D_REBOOT && d->x == addr) {
            resetRam(u);
            u->offlineUntil = now() + d->y / 1000.0;
        }
}

static Blob *blob(Unit *u, const char *name, int create)
{
    for (Blob *b = u->blobs; b; b = b->next) if (!strcmp(b->name, name)) return b;
    if (!create) return NULL;
    Blob *b = calloc(1, sizeof(Blob));
    snprintf(b->name, sizeof b->name, "%s", name);
    b->next = u->blobs;
    u->blobs = b;
    return b;
}

static void setBlob(Unit *u, const char *name, const uint8_t *data, size_t len)
{
    Blob *b = blob(u, name, 1);
    free(b->data);
    b->data = malloc(len + 1);
    memcpy(b->data, data, len);
    b->len = len;
}

/* ---------- control file ---------- */

static size_t hexBytes(const char *s, uint8_t *out)
{
    size_t n = 0;
    int hi = -1;
    for (; *s; s++) {
        int v = (*s >= '0' && *s <= '9') ? *s - '0' : (*s >= 'a' && *s <= 'f') ? *s - 'a' + 10 : (*s >= 'A' && *s <= 'F') ? *s - 'A' + 10 : -1;
        if (v < 0) continue;
        if (hi < 0) hi = v; else { out[n++] = (uint8_t)(hi << 4 | v); hi = -1; }
    }
    return n;
}

/* Splits a line into at most max words; the last word takes the rest of the line. */
static int words(char *line, char **w, int max)
{
    int n = 0;
    char *c = line;
    while (n < max) {
        while (*c == ' ' || *c == '\t') c++;
        if (!*c) break;
        w[n++] = c;
        if (n == max) break;
        while (*c && *c != ' ' && *c != '\t') c++;
        if (*c) *c++ = 0;
    }
    return n;
}

static uint32_t num(const char *s) { return (uint32_t)strtoul(s, NULL, 0); }

/* Applies one of the unit's own lines (w[0] directive, w[1] phys, w[2] logical). */
static void applyUnitLine(Unit *u, char **w, int n, int ramOnly)
{
    if (!strcmp(w[0], "reg") && n >= 5) {
        for (int i = 0; i < 4; i++) putByte(&u->ram, num(w[3]) + i, (uint8_t)(num(w[4]) >> 8 * i));
    } else if (!strcmp(w[0], "ireg") && n >= 6) {
        indexed(u, num(w[3]), num(w[4]), 1)->value = num(w[5]);
    } else if (ramOnly) {
        return;
    } else if (!strcmp(w[0], "data") && n >= 5) {
        uint8_t *b = malloc(strlen(w[4]) / 2 + 1);
        putFlash(u, num(w[3]), b, (uint32_t)hexBytes(w[4], b));
        free(b);
    } else if (!strcmp(w[0], "text") && n >= 5) {
        setBlob(u, w[3], (const uint8_t *)w[4], strlen(w[4]));
    } else if (!strcmp(w[0], "blob") && n >= 5) {
        uint8_t *b = malloc(strlen(w[4]) / 2 + 1);
        setBlob(u, w[3], b, hexBytes(w[4], b));
        free(b);
    } else if (!strcmp(w[0], "drop") && n >= 4) {
        u->drop = num(w[3]);
    } else if (!strcmp(w[0], "disabled")) {
        u->enabled = 0;
    }
}

/* Runs the unit's spec lines again: all of them for a new unit, the RAM ones after a reboot. */
static void applySpec(Unit *u, int ramOnly)
{
    char *copy = strdup(u->spec), *save = NULL;
    for (char *line = strtok_r(copy, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        char *w[6];
        while (*line == ' ' || *line == '\t') line++;
        int restAt4 = !strncmp(line, "text", 4) || !strncmp(line, "blob", 4) || !strncmp(line, "data", 4);
        int n = words(line, w, restAt4 ? 5 : 6);
        if (n >= 3) applyUnitLine(u, w, n, ramOnly);
    }
    free(copy);
}

static void resetRam(Unit *u)
{
    freePages(&u->ram);
    while (u->iram) { Indexed *n = u->iram->next; free(u->iram); u->iram = n; }
    applySpec(u, 1);
}

static void freeUnit(Unit *u)
{
    freePages(&u->ram);
    freePages(&u->flash);
    while (u->iram) { Indexed *n = u->iram->next; free(u->iram); u->iram = n; }
    while (u->blobs) { Blob *n = u->blobs->next; free(u->blobs->data); free(u->blobs); u->blobs = n; }
    while (u->regions) { Region *n = u->regions->next; free(u->regions); u->regions = n; }
    free(u->spec);
    free(u);
}

static const char *controlPath(char *buf, size_t size)
{
    const char *env = getenv("SERIALENGINE_STUB_FILE");
    if (env && *env) return env;
    Dl_info info;
    if (!dladdr((void *)controlPath, &info) || !info.dli_fname) return "SerialEngineUnits.txt";
    snprintf(buf, size, "%s", info.dli_fname);
    char *slash = strrchr(buf, '/');
    snprintf(slash ? slash + 1 : buf, size - (slash ? (size_t)(slash + 1 - buf) : 0), "SerialEngineUnits.txt");
    return buf;
}

static char *readFile(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    if (!f) return NULL;
    size_t cap = 4096, n = 0, r;
    char *s = malloc(cap + 1);
    while ((r = fread(s + n, 1, cap - n, f)) > 0) {
        n += r;
        if (n == cap) s = realloc(s, (cap *= 2) + 1);
    }
    fclose(f);
    s[n] = 0;
    if (len) *len = n;
    return s;
}

static void appendLine(char **spec, const char *line)
{
    size_t a = *spec ? strlen(*spec) : 0, b = strlen(line);
    *spec = realloc(*spec, a + b + 2);
    memcpy(*spec + a, line, b);
    (*spec)[a + b] = '\n';
    (*spec)[a + b + 1] = 0;
}

static void reload(void)
{
    char path[1024];
    char *text = readFile(controlPath(path, sizeof path), NULL);
    if (!text) text = strdup("");
    if (g_control && !strcmp(text, g_control)) { free(text); return; }
    free(g_control);
    g_control = text;

    while (g_defs) { Def *n = g_defs->next; free(g_defs); g_defs = n; }

    /* Gather each unit's lines, in file order. */
    typedef struct Spec { char phys[128], logical[128]; char *lines; int isUnit; struct Spec *next; } Spec;
    Spec *specs = NULL;
    char *copy = strdup(text), *save = NULL;
    for (char *line = strtok_r(copy, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
        char *hash = strchr(line, '#');
        if (hash) *hash = 0;
        char *keep = strdup(line), *w[7];
        int n = words(line, w, 7);
        if (n >= 3 && (!strcmp(w[0], "window") || !strcmp(w[0], "reboot") || !strcmp(w[0], "regname")
                       || !strcmp(w[0], "field") || !strcmp(w[0], "enum"))) {
            Def *d = calloc(1, sizeof(Def));
            d->kind = !strcmp(w[0], "window") ? D_WINDOW : !strcmp(w[0], "reboot") ? D_REBOOT
                    : !strcmp(w[0], "regname") ? D_REGNAME : !strcmp(w[0], "field") ? D_FIELD : D_ENUM;
            for (int i = 1; i < n && i <= 4; i++) snprintf(d->s[i - 1], 64, "%s", w[i]);
            if (d->kind == D_WINDOW || d->kind == D_REBOOT) { d->x = num(w[1]); d->y = num(w[2]); }
            if (d->kind == D_REGNAME) d->x = num(w[3]);
            if (d->kind == D_FIELD && n >= 6) { d->x = num(w[4]); d->y = num(w[5]); }
            if (d->kind == D_ENUM && n >= 6) d->x = num(w[5]);
            d->next = g_defs;
            g_defs = d;
        } else if (n >= 3) {
            Spec *s = specs;
            while (s && (strcmp(s->phys, w[1]) || strcmp(s->logical, w[2]))) s = s->next;
            if (!s) {
                s = calloc(1, sizeof(Spec));
                snprintf(s->phys, sizeof s->phys, "%s", w[1]);
                snprintf(s->logical, sizeof s->logical, "%s", w[2]);
                s->next = specs;
                specs = s;
            }
            if (!strcmp(w[0], "unit")) s->isUnit = 1;
            appendLine(&s->lines, keep);
        }
        free(keep);
    }
    free(copy);

    /* Unplug units whose lines are gone or changed, plug the new and changed ones. */
    for (Unit **pu = &g_units; *pu;) {
        Unit *u = *pu;
        Spec *s = specs;
        while (s && (strcmp(s->phys, u->phys) || strcmp(s->logical, u->logical))) s = s->next;
        if (s && s->isUnit && !strcmp(s->lines, u->spec)) { s->isUnit = 0; pu = &u->next; continue; }
        *pu = u->next;
        freeUnit(u);
    }
    while (specs) {
        Spec *s = specs;
        if (s->isUnit) {
            Unit *u = calloc(1, sizeof(Unit));
            snprintf(u->phys, sizeof u->phys, "%s", s->phys);
            snprintf(u->logical, sizeof u->logical, "%s", s->logical);
            u->spec = strdup(s->lines);
            u->enabled = 1;
            applySpec(u, 0);
            u->next = g_units;
            g_units = u;
        }
        specs = s->next;
        free(s->lines);
        free(s);
    }
}

/* ---------- engine side ---------- */

static Unit *findUnit(const char *phys, const char *logical)
{
    for (Unit *u = g_units; u; u = u->next)
        if (!strcmp(u->phys, phys ? phys : "") && !strcmp(u->logical, logical ? logical : "")) return u;
    return NULL;
}

static Port **findPort(const char *phys, const char *logical)
{
    Port **p = &g_open;
    while (*p && (strcmp((*p)->phys, phys ? phys : "") || strcmp((*p)->logical, logical ? logical : ""))) p = &(*p)->next;
    return p;
}

static Phys *physOf(const char *name)
{
    for (Phys *p = g_phys; p; p = p->next) if (!strcmp(p->name, name ? name : "")) return p;
    Phys *p = calloc(1, sizeof(Phys));
    snprintf(p->name, sizeof p->name, "%s", name ? name : "");
    p->next = g_phys;
    g_phys = p;
    return p;
}

static int online(Unit *u) { return u && now() >= u->offlineUntil; }

static void portLog(const char *phys, const char *logical, int ok, const char *what)
{
    if (!g_logFile[0]) return;
    char path[1400];
    snprintf(path, sizeof path, "%s.%s.%s.log", g_logFile, phys ? phys : "", logical ? logical : "");
    FILE *f = fopen(path, "a");
    if (f) { fprintf(f, "%s %s\n", ok ? "ok  " : "FAIL", what); fclose(f); }
    if (!ok && g_errorLogFile[0] && (f = fopen(g_errorLogFile, "a"))) {
        fprintf(f, "%s/%s %s: %s\n", phys ? phys : "", logical ? logical : "", what, g_msg);
        fclose(f);
    }
}

static int openPort(const char *phys, const char *logical)
{
    Unit *u = findUnit(phys, logical);
    if (!online(u)) return 0;
    if (!*findPort(phys, logical)) {
        Port *p = calloc(1, sizeof(Port));
        snprintf(p->phys, sizeof p->phys, "%s", phys);
        snprintf(p->logical, sizeof p->logical, "%s", logical);
        p->next = g_open;
        g_open = p;
    }
    return 1;
}

/* One exchange with the unit: the port must be open and the unit there, online and answering. */
static Unit *exchange(const char *phys, const char *logical, uint32_t bytes, const char *what)
{
    Unit *u = findUnit(phys, logical);
    if (!*findPort(phys, logical)) snprintf(g_msg, sizeof g_msg, "port %s/%s is not open", phys, logical);
    else if (!u) snprintf(g_msg, sizeof g_msg, "no unit on %s/%s", phys, logical);
    else if (!online(u)) snprintf(g_msg, sizeof g_msg, "unit on %s/%s is restarting", phys, logical);
    else if (u->drop && ++u->frames % u->drop == 0) snprintf(g_msg, sizeof g_msg, "no answer from %s/%s", phys, logical);
    else {
        physOf(phys)->bytes += bytes;
        portLog(phys, logical, 1, what);
        return u;
    }
    portLog(phys, logical, 0, what);
    return NULL;
}

/* An exchange the engine tries up to attempts times. */
static Unit *exchangeTries(const char *phys, const char *logical, uint32_t bytes, const char *what, int attempts)
{
    Unit *u = NULL;
    for (int i = 0; i < (attempts < 1 ? 1 : attempts) && !u; i++) u = exchange(phys, logical, bytes, what);
    return u;
}

static uint16_t *fail(void) { return reply(0, 0, g_msg); }

static uint16_t *storeUpload(const char *phys, const char *logical, const uint8_t *bytes, uint32_t size, uint32_t address, int attempts, const char *what)
{
    Unit *u = exchangeTries(phys, logical, size, what, attempts);
    if (!u) return fail();
    putFlash(u, address, bytes, size);
    Region *r = calloc(1, sizeof(Region));
    r->addr = address;
    r->len = size;
    r->next = u->regions;
    u->regions = r;
    u->progress = 100;
    return reply(1, size, "uploaded");
}

static Def *def(int kind, const char *a, const char *b, const char *c, const char *d)
{
    for (Def *x = g_defs; x; x = x->next)
        if (x->kind == kind && !strcmp(x->s[0], a ? a : "") && !strcmp(x->s[1], b ? b : "")
            && (!c || !strcmp(x->s[2], c)) && (!d || !strcmp(x->s[3], d))) return x;
    return NULL;
}

/* Resolves a register name; with a bitfield also its lsb and mask. */
static int named(const char *subsys, const char *reg, const char *bf, uint32_t *addr, uint32_t *lsb, uint32_t *mask)
{
    Def *r = def(D_REGNAME, subsys, reg, NULL, NULL);
    if (!r) { snprintf(g_msg, sizeof g_msg, "no register %s.%s", subsys, reg); return 0; }
    *addr = r->x;
    *lsb = 0;
    *mask = 0xFFFFFFFFu;
    if (bf) {
        Def *f = def(D_FIELD, subsys, reg, bf, NULL);
        if (!f) { snprintf(g_msg, sizeof g_msg, "no bitfield %s.%s.%s", subsys, reg, bf); return 0; }
        *lsb = f->x;
        *mask = f->y >= 32 ? 0xFFFFFFFFu : ((1u << f->y) - 1) << f->x;
    }
    return 1;
}

static uint16_t *readNamed(const char *phys, const char *logical, const char *subsys, const char *reg, const char *bf)
{
    uint32_t addr, lsb, mask;
    if (!named(subsys, reg, bf, &addr, &lsb, &mask)) return fail();
    Unit *u = exchange(phys, logical, 4, reg);
    if (!u) return fail();
    return reply(1, (readReg(u, addr) & mask) >> lsb, "read");
}

static int writeNamed(const char *phys, const char *logical, const char *subsys, const char *reg, const char *bf, uint32_t value)
{
    uint32_t addr, lsb, mask;
    if (!named(subsys, reg, bf, &addr, &lsb, &mask)) return 0;
    Unit *u = exchange(phys, logical, 4, reg);
    if (!u) return 0;
    writeReg(u, addr, (readReg(u, addr) & ~mask) | ((value << lsb) & mask));
    return 1;
}

static uint16_t *openReply(const char *phys, const char *logical)
{
    if (openPort(phys, logical)) return reply(1, 1, "open");
    snprintf(g_msg, sizeof g_msg, "no unit answers on %s/%s", phys, logical);
    return fail();
}

static uint16_t *initialize(int numPorts, const char *logFile, const char *errorLog, char **physical, char **logical)
{
    snprintf(g_logFile, sizeof g_logFile, "%s", logFile ? logFile : "");
    snprintf(g_errorLogFile, sizeof g_errorLogFile, "%s", errorLog ? errorLog : "");
    reload();
    uint32_t opened = 0;
    for (int i = 0; i < numPorts; i++) opened += openPort(physical[i], logical[i]);
    char msg[64];
    snprintf(msg, sizeof msg, "%u of %d ports open", opened, numPorts);
    return reply(1, opened, msg);
}

#define LOCKED(type, body) { pthread_mutex_lock(&g_lock); reload(); type r_ = body; pthread_mutex_unlock(&g_lock); return r_; }
#define LOCKED_BLOCK(body) { pthread_mutex_lock(&g_lock); reload(); body; pthread_mutex_unlock(&g_lock); }

/* ---------- exports ---------- */

EXPORT int GetProgress(const char *physicalPort, const char *logicalPort, const char *port)
{
    (void)port;
    LOCKED(int, findUnit(physicalPort, logicalPort) ? findUnit(physicalPort, logicalPort)->progress : 0)
}

static int sameAsFile(Unit *u, const char *fileName)
{
    size_t len;
    char *file = readFile(fileName, &len);
    if (!file) return 0;
    int same = 0;
    Blob *image = blob(u, "Image", 0);
    if (image && image->len == len && !memcmp(image->data, file, len)) same = 1;
    for (Region *r = u->regions; r && !same; r = r->next) {
        size_t i = 0;
        while (i < len && getByte(u, r->addr + (uint32_t)i) == (uint8_t)file[i]) i++;
        same = i == len && len > 0;
    }
    free(file);
    return same;
}

EXPORT int CompareFPGAHardwareVersion(const char *physicalName, const char *logicalName, const char *portName, const char *fpgaImageFile)
{
    (void)portName;
    int same = 0;
    LOCKED_BLOCK(Unit *u = exchange(physicalName, logicalName, 4, "CompareFPGAHardwareVersion"); same = u && sameAsFile(u, fpgaImageFile))
    return same;
}

EXPORT int WritePortRegister(const char *physicalName, const char *logicalName, const char *portName, const char *subSystem, const char *regName, uint32_t value)
{
    (void)portName;
    LOCKED(int, writeNamed(physicalName, logicalName, subSystem, regName, NULL, value))
}

EXPORT uint16_t *ReadPortRegister(const char *physicalName, const char *logicalName, const char *portName, const char *subSystem, const char *regName)
{
    (void)portName;
    LOCKED(uint16_t *, readNamed(physicalName, logicalName, subSystem, regName, NULL))
}

EXPORT uint16_t *InitializeSerialEngine(int numPorts, const char *logFilePath, const char *errorLogFile, const char *regXML, const char *debugXML,
                                        char **physicalPorts, char **logicalPorts, char **ports)
{
    (void)regXML; (void)debugXML; (void)ports;
    LOCKED(uint16_t *, initialize(numPorts, logFilePath, errorLogFile, physicalPorts, logicalPorts))
}

EXPORT uint16_t *InitializeLogSerialEngine(int numPorts, const char *logFilePath, const char *errorLogFile, const char *regXML, const char *debugXML,
                                           char **physicalPorts, char **logicalPorts, char **ports)
{
    (void)regXML; (void)debugXML; (void)ports;
    LOCKED(uint16_t *, initialize(numPorts, logFilePath, errorLogFile, physicalPorts, logicalPorts))
}

static uint16_t *readPort(const char *phys, const char *logical, uint32_t address, int attempts)
{
    Unit *u = exchangeTries(phys, logical, 4, "ReadPort", attempts);
    return u ? reply(1, readReg(u, address), "read") : fail();
}

EXPORT uint16_t *ReadPort(const char *physicalPort, const char *logicalPort, const char *port, uint32_t address)
{
    (void)port;
    LOCKED(uint16_t *, readPort(physicalPort, logicalPort, address, 1))
}

EXPORT uint16_t *ReadPortWithOneRetry(const char *physicalPort, const char *logicalPort, const char *port, uint32_t address)
{
    (void)port;
    LOCKED(uint16_t *, readPort(physicalPort, logicalPort, address, 2))
}

static uint16_t *writeRead(const char *phys, const char *logical, uint32_t wAddr, uint32_t value, int read, uint32_t rAddr)
{
    Unit *u = exchange(phys, logical, read ? 8 : 4, read ? "WriteReadPort" : "WritePort");
    if (!u) return fail();
    writeReg(u, wAddr, value);
    return read ? reply(1, readReg(u, rAddr), "written and read") : reply(1, value, "written");
}

EXPORT uint16_t *WritePort(const char *physicalPort, const char *logicalPort, const char *port, uint32_t address, uint32_t value)
{
    (void)port;
    LOCKED(uint16_t *, writeRead(physicalPort, logicalPort, address, value, 0, 0))
}

EXPORT uint16_t *WriteReadPort(const char *physicalPort, const char *logicalPort, const char *port, uint32_t addressToWrite, uint32_t valueToWrite, uint32_t addressToRead)
{
    (void)port;
    LOCKED(uint16_t *, writeRead(physicalPort, logicalPort, addressToWrite, valueToWrite, 1, addressToRead))
}

static uint16_t *uploadFile(const char *phys, const char *logical, const char *fileName, uint32_t fileSize, uint32_t address, int attempts)
{
    size_t len;
    char *file = readFile(fileName, &len);
    if (!file || len < fileSize) {
        free(file);
        snprintf(g_msg, sizeof g_msg, "cannot read %u bytes from %s", fileSize, fileName);
        return fail();
    }
    uint16_t *r = storeUpload(phys, logical, (uint8_t *)file, fileSize, address, attempts, "Upload");
    free(file);
    return r;
}

EXPORT uint16_t *Upload(const char *physicalPort, const char *logicalPort, const char *port, const char *fileName, uint32_t fileSize, uint32_t address, int attempts)
{
    (void)port;
    LOCKED(uint16_t *, uploadFile(physicalPort, logicalPort, fileName, fileSize, address, attempts))
}

static uint16_t *download(const char *phys, const char *logical, const char *fileName, uint32_t size, uint32_t address, int attempts)
{
    Unit *u = exchangeTries(phys, logical, size, fileName ? "Download" : "DownloadToString", attempts);
    if (!u) return fail();
    char *buf = malloc(size + 1);
    for (uint32_t i = 0; i < size; i++) buf[i] = (char)getByte(u, address + i);
    buf[size] = 0;
    u->progress = 100;
    uint16_t *r;
    if (!fileName) {
        r = reply(1, (uint32_t)strlen(buf), buf);
    } else {
        FILE *f = fopen(fileName, "wb");
        int ok = f && fwrite(buf, 1, size, f) == size;
        if (f) fclose(f);
        snprintf(g_msg, sizeof g_msg, "cannot write %s", fileName);
        r = ok ? reply(1, size, "downloaded") : fail();
    }
    free(buf);
    return r;
}

EXPORT uint16_t *Download(const char *physicalPort, const char *logicalPort, const char *port, const char *fileName, uint32_t fileSize, uint32_t address, int attempts)
{
    (void)port;
    LOCKED(uint16_t *, download(physicalPort, logicalPort, fileName, fileSize, address, attempts))
}

static uint16_t *connected(const char *phys, const char *logical, int physicalOnly)
{
    int yes = 0;
    if (physicalOnly) {
        for (Unit *u = g_units; u; u = u->next) yes |= !strcmp(u->phys, phys ? phys : "") && online(u);
    } else {
        yes = *findPort(phys, logical) && online(findUnit(phys, logical));
    }
    return reply(yes, (uint32_t)yes, yes ? "connected" : "not connected");
}

EXPORT uint16_t *IsPhysicalPortConnected(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, connected(physicalName, logicalName, 1))
}

EXPORT uint16_t *IsPortConnected(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, connected(physicalName, logicalName, 0))
}

EXPORT void CloseSerialEngine(void)
{
    pthread_mutex_lock(&g_lock);
    while (g_open) { Port *n = g_open->next; free(g_open); g_open = n; }
    g_logFile[0] = g_errorLogFile[0] = 0;
    pthread_mutex_unlock(&g_lock);
}

EXPORT uint16_t *OpenSerialEnginePort(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, openReply(physicalName, logicalName))
}

static uint16_t *logFileReply(const char *phys, const char *logical, int raw)
{
    if (!g_logFile[0]) { snprintf(g_msg, sizeof g_msg, "the engine keeps no log"); return fail(); }
    char path[1400];
    if (raw) snprintf(path, sizeof path, "%s.%s.raw", g_logFile, phys);
    else snprintf(path, sizeof path, "%s.%s.%s.log", g_logFile, phys, logical);
    return reply(1, 0, path);
}

EXPORT uint16_t *GetPortLogFile(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, logFileReply(physicalName, logicalName, 0))
}

EXPORT uint16_t *GetRawPortLogFile(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, logFileReply(physicalName, logicalName, 1))
}

static uint16_t *closePort(const char *phys, const char *logical)
{
    Port **p = findPort(phys, logical);
    if (!*p) { snprintf(g_msg, sizeof g_msg, "port %s/%s is not open", phys, logical); return fail(); }
    Port *gone = *p;
    *p = gone->next;
    free(gone);
    return reply(1, 0, "closed");
}

EXPORT uint16_t *CloseSerialEnginePort(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, closePort(physicalName, logicalName))
}

EXPORT uint16_t *ReOpenPhysicalPort(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, openReply(physicalName, logicalName))
}

EXPORT uint16_t *ReOpenLogicalPort(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, openReply(physicalName, logicalName))
}

EXPORT uint16_t *OpenTcpPort(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, openReply(physicalName, logicalName))
}

EXPORT uint64_t GetTotalByteCount(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)logicalName; (void)portName;
    LOCKED(uint64_t, physOf(physicalName)->bytes)
}

EXPORT void Add(const char *physicalName, int length, const uint8_t *p)
{
    LOCKED_BLOCK(
        physOf(physicalName)->bytes += (uint64_t)(length > 0 ? length : 0);
        if (g_logFile[0] && length > 0) {
            char path[1400];
            snprintf(path, sizeof path, "%s.%s.raw", g_logFile, physicalName);
            FILE *f = fopen(path, "ab");
            if (f) { fwrite(p, 1, (size_t)length, f); fclose(f); }
        })
}

EXPORT uint16_t *UploadMemory(const char *physicalName, const char *logicalName, const char *portName, const uint8_t *bytes, uint32_t fileSize, uint32_t address, int attempts)
{
    (void)portName;
    LOCKED(uint16_t *, storeUpload(physicalName, logicalName, bytes, fileSize, address, attempts, "UploadMemory"))
}

static uint16_t *uploadModemValue(const char *phys, const char *logical, const char *value, uint32_t size, uint32_t address, int attempts)
{
    uint8_t *buf = calloc(1, size + 1);
    size_t n = strlen(value ? value : "");
    memcpy(buf, value ? value : "", n < size ? n : size);
    uint16_t *r = storeUpload(phys, logical, buf, size, address, attempts, "UploadModemValue");
    free(buf);
    return r;
}

EXPORT uint16_t *UploadModemValue(const char *physicalName, const char *logicalName, const char *portName, const char *value, uint32_t size, uint32_t address, int attempts)
{
    (void)portName;
    LOCKED(uint16_t *, uploadModemValue(physicalName, logicalName, value, size, address, attempts))
}

static uint16_t *programImage(const char *phys, const char *logical, const uint8_t *bytes, uint32_t size, int toRam, int attempts)
{
    Unit *u = exchangeTries(phys, logical, size, "ProgramImage", attempts);
    if (!u) return fail();
    setBlob(u, toRam ? "ImageRAM" : "Image", bytes, size);
    u->progress = 100;
    return reply(1, size, toRam ? "programmed to RAM" : "programmed");
}

EXPORT uint16_t *ProgramImage(const char *physicalName, const char *logicalName, const char *portName, const uint8_t *bytes, uint32_t fileSize, int uploadToRAM, int attempts)
{
    (void)portName;
    LOCKED(uint16_t *, programImage(physicalName, logicalName, bytes, fileSize, uploadToRAM, attempts))
}

/* A SAFEARRAY of BSTR as OLE lays it out on 64 bits, with its VARTYPE in the 4 bytes before it.
 * The .NET runtime cannot marshal it on Linux; it is built for callers that can. */
static void *safeArrayOfPorts(void)
{
    uint32_t n = 0;
    for (Unit *u = g_units; u; u = u->next) n++;
    uint16_t **names = calloc(n ? n : 1, sizeof(uint16_t *));
    uint32_t count = 0;
    for (Unit *u = g_units; u; u = u->next) {
        int seen = 0;
        for (Unit *v = g_units; v != u; v = v->next) seen |= !strcmp(v->phys, u->phys);
        if (!seen) names[count++] = bstr(u->phys);
    }
    uint8_t *block = calloc(1, 16 + 32);
    uint8_t *sa = block + 16;
    *(uint16_t *)(block + 12) = 8;                 /* VT_BSTR */
    *(uint16_t *)(sa + 0) = 1;                     /* cDims */
    *(uint16_t *)(sa + 2) = 0x0100 | 0x0080;       /* FADF_BSTR | FADF_HAVEVARTYPE */
    *(uint32_t *)(sa + 4) = sizeof(uint16_t *);    /* cbElements */
    *(void **)(sa + 16) = names;                   /* pvData */
    *(uint32_t *)(sa + 24) = count;                /* rgsabound[0].cElements, lLbound 0 */
    return sa;
}

EXPORT void *ListAttachedPhysicalPorts(void)
{
    LOCKED(void *, safeArrayOfPorts())
}

static uint16_t *programFile(const char *phys, const char *logical, const char *fileName, int toRam, int attempts)
{
    size_t len;
    char *file = readFile(fileName, &len);
    if (!file) { snprintf(g_msg, sizeof g_msg, "cannot read %s", fileName); return fail(); }
    uint16_t *r = programImage(phys, logical, (uint8_t *)file, (uint32_t)len, toRam, attempts);
    free(file);
    return r;
}

EXPORT uint16_t *ProgramImageFromDiskFile(const char *physicalName, const char *logicalName, const char *portName, const char *imageFileName, int uploadToRAM, int attempts)
{
    (void)portName;
    LOCKED(uint16_t *, programFile(physicalName, logicalName, imageFileName, uploadToRAM, attempts))
}

EXPORT uint16_t *ReadPortViaXfer(const char *physicalPort, const char *logicalPort, const char *port, const char *paramName)
{
    (void)port;
    LOCKED(uint16_t *, readNamed(physicalPort, logicalPort, "Xfer", paramName, NULL))
}

EXPORT uint16_t *ReadPortBitField(const char *physicalPort, const char *logicalPort, const char *port, const char *subSystem, const char *regName, const char *bitFieldName)
{
    (void)port;
    LOCKED(uint16_t *, readNamed(physicalPort, logicalPort, subSystem, regName, bitFieldName))
}

static uint16_t *writeField(const char *phys, const char *logical, const char *subsys, const char *reg, const char *bf, uint32_t value)
{
    return writeNamed(phys, logical, subsys, reg, bf, value) ? reply(1, value, "written") : fail();
}

EXPORT uint16_t *WritePortBitField(const char *physicalPort, const char *logicalPort, const char *port, const char *subSystem, const char *regName, const char *bitFieldName, uint32_t value)
{
    (void)port;
    LOCKED(uint16_t *, writeField(physicalPort, logicalPort, subSystem, regName, bitFieldName, value))
}

static int writeEnum(const char *phys, const char *logical, const char *subsys, const char *reg, const char *bf, const char *name)
{
    Def *e = def(D_ENUM, subsys, reg, bf, name);
    return e && writeNamed(phys, logical, subsys, reg, bf, e->x);
}

EXPORT int WritePortBitFieldEnum(const char *physicalName, const char *logicalName, const char *portName, const char *subSystem, const char *regName, const char *bfName, const char *enumName)
{
    (void)portName;
    LOCKED(int, writeEnum(physicalName, logicalName, subSystem, regName, bfName, enumName))
}

/* Status: the bitfield holds enumName; Value: the bitfield; Message: the name of the value it holds. */
static uint16_t *getEnum(const char *phys, const char *logical, const char *subsys, const char *reg, const char *bf, const char *name)
{
    uint32_t addr, lsb, mask;
    Def *e = def(D_ENUM, subsys, reg, bf, name);
    if (!e) { snprintf(g_msg, sizeof g_msg, "no enum %s of %s.%s.%s", name, subsys, reg, bf); return fail(); }
    if (!named(subsys, reg, bf, &addr, &lsb, &mask)) return fail();
    Unit *u = exchange(phys, logical, 4, reg);
    if (!u) return fail();
    uint32_t value = (readReg(u, addr) & mask) >> lsb;
    const char *current = "";
    for (Def *d = g_defs; d; d = d->next)
        if (d->kind == D_ENUM && !strcmp(d->s[0], subsys) && !strcmp(d->s[1], reg) && !strcmp(d->s[2], bf) && d->x == value) current = d->s[3];
    return reply(value == e->x, value, current);
}

EXPORT uint16_t *GetPortBitFieldEnum(const char *physicalName, const char *logicalName, const char *portName, const char *subSystem, const char *regName, const char *bfName, const char *enumName)
{
    (void)portName;
    LOCKED(uint16_t *, getEnum(physicalName, logicalName, subSystem, regName, bfName, enumName))
}

EXPORT uint16_t *DownloadToString(const char *physicalName, const char *logicalName, const char *portName, uint32_t size, uint32_t address, int attempts)
{
    (void)portName;
    LOCKED(uint16_t *, download(physicalName, logicalName, NULL, size, address, attempts))
}

static int writeSku(const char *phys, const char *logical, const char *sku)
{
    Unit *u = exchange(phys, logical, (uint32_t)strlen(sku ? sku : ""), "WriteSku");
    if (!u) return 0;
    setBlob(u, "Sku", (const uint8_t *)(sku ? sku : ""), strlen(sku ? sku : ""));
    return 1;
}

EXPORT int WriteSku(const char *physicalPortName, const char *logicalPortName, const char *portName, const char *sku)
{
    (void)portName;
    LOCKED(int, writeSku(physicalPortName, logicalPortName, sku))
}

static uint16_t *readText(const char *phys, const char *logical, const char *name)
{
    Unit *u = exchange(phys, logical, 4, name);
    if (!u) return fail();
    Blob *b = blob(u, name, 0);
    if (!b) { snprintf(g_msg, sizeof g_msg, "the unit holds no %s", name); return fail(); }
    char *text = malloc(b->len + 1);
    memcpy(text, b->data, b->len);
    text[b->len] = 0;
    uint16_t *r = reply(1, (uint32_t)b->len, text);
    free(text);
    return r;
}

EXPORT uint16_t *ReadModelNumber(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, readText(physicalName, logicalName, "ModelNumber"))
}

EXPORT uint16_t *ReadSku(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(uint16_t *, readText(physicalName, logicalName, "Sku"))
}

static uint32_t copyBlob(const char *phys, const char *logical, const char *name, uint8_t *out, uint32_t max)
{
    Unit *u = exchange(phys, logical, 4, name);
    Blob *b = u ? blob(u, name, 0) : NULL;
    if (!b) return 0;
    uint32_t n = b->len < max ? (uint32_t)b->len : max;
    memcpy(out, b->data, n);
    return n;
}

/* intervalInSeconds is the unit's measuring interval; the stored data is returned as it is. */
EXPORT uint32_t ReadBravoTia(const char *physicalName, const char *logicalName, const char *portName, uint8_t *byteArray, uint32_t maxDataLength, uint32_t intervalInSeconds)
{
    (void)portName; (void)intervalInSeconds;
    LOCKED(uint32_t, copyBlob(physicalName, logicalName, "BravoTia", byteArray, maxDataLength))
}

static int enableState(const char *phys, const char *logical, int set)
{
    Unit *u = exchange(phys, logical, 4, set < 0 ? "PortEnableStatus" : set ? "EnablePort" : "DisablePort");
    if (!u) return set < 0 ? -1 : 0;
    if (set < 0) return u->enabled;
    u->enabled = set;
    return 1;
}

EXPORT int PortEnableStatus(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(int, enableState(physicalName, logicalName, -1))
}

EXPORT int EnablePort(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(int, enableState(physicalName, logicalName, 1))
}

EXPORT int DisablePort(const char *physicalName, const char *logicalName, const char *portName)
{
    (void)portName;
    LOCKED(int, enableState(physicalName, logicalName, 0))
}

/* The caller sizes byteArray for the whole channel list. */
EXPORT uint32_t ReadChannelLst(const char *physicalName, const char *logicalName, const char *portName, uint8_t *byteArray)
{
    (void)portName;
    LOCKED(uint32_t, copyBlob(physicalName, logicalName, "ChannelLst", byteArray, 0xFFFFFFFFu))
}
