/* Stand-in for the macOS frameworks the code P/Invokes (IOKit, ApplicationServices, CoreFoundation),
   with the few CoreFoundation readers the managed stand-in uses. Device state comes from environment
   variables (see README). CF objects are reference counted; CFRelease frees at zero. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { TSTR = 7, TDICT = 18, TNUM = 22 }; /* type ids */
typedef struct { long type, refs; } CF;
typedef struct { CF h; char *s; } Str;
typedef struct { CF h; int64_t v; } Num;
typedef struct { CF h; long n; const void **k, **v; } Dict;

static void *cf_new(long type, size_t size)
{
    CF *o = calloc(1, size);
    o->type = type;
    o->refs = 1;
    return o;
}

void CFRelease(const void *cf)
{
    CF *o = (CF *)cf;
    if (__atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST) > 0) return;
    if (o->type == TSTR) free(((Str *)o)->s);
    if (o->type == TDICT)
    {
        Dict *d = (Dict *)o;
        for (long i = 0; i < d->n; i++) { CFRelease(d->k[i]); CFRelease(d->v[i]); }
        free(d->k);
        free(d->v);
    }
    free(o);
}

long CFGetTypeID(const void *cf) { return ((CF *)cf)->type; }
long CFStringGetTypeID(void) { return TSTR; }
long CFNumberGetTypeID(void) { return TNUM; }
long CFDictionaryGetTypeID(void) { return TDICT; }

/* Strings are kept as UTF-8; any encoding argument is taken as UTF-8. */
const void *CFStringCreateWithCString(const void *alloc, const char *s, uint32_t enc)
{
    Str *o = cf_new(TSTR, sizeof(Str));
    o->s = strdup(s ? s : "");
    return o;
}

long CFStringGetLength(const void *s) /* in UTF-16 units, as CF counts */
{
    long n = 0;
    for (const unsigned char *p = (const unsigned char *)((Str *)s)->s; *p; p++)
        if ((*p & 0xC0) != 0x80) n += *p >= 0xF0 ? 2 : 1;
    return n;
}

unsigned char CFStringGetCString(const void *s, char *buf, long size, uint32_t enc)
{
    const char *v = ((Str *)s)->s;
    if ((long)strlen(v) >= size) return 0;
    strcpy(buf, v);
    return 1;
}

/* kCFNumberSInt32Type (3) and kCFNumberIntType (9) are 32 bits; all other types read as 64 bits. */
unsigned char CFNumberGetValue(const void *n, long type, void *out)
{
    int64_t v = ((Num *)n)->v;
    if (type == 3 || type == 9) *(int32_t *)out = (int32_t)v; else *(int64_t *)out = v;
    return 1;
}

long CFDictionaryGetCount(const void *d) { return ((Dict *)d)->n; }

void CFDictionaryGetKeysAndValues(const void *d, const void **keys, const void **values)
{
    const Dict *o = d;
    for (long i = 0; i < o->n; i++) { if (keys) keys[i] = o->k[i]; if (values) values[i] = o->v[i]; }
}

/* A one-entry dictionary; it takes over the references of key and value. */
static const void *dict1(const void *key, const void *value)
{
    Dict *d = cf_new(TDICT, sizeof(Dict));
    d->n = 1;
    d->k = malloc(sizeof(void *));
    d->v = malloc(sizeof(void *));
    d->k[0] = key;
    d->v[0] = value;
    return d;
}

static const void *str(const char *s) { return CFStringCreateWithCString(0, s, 0x08000100); }

/* IOKit: the registry has one service, the platform expert device. */
#define PLATFORM_EXPERT 0x1003u

const void *IOServiceMatching(const char *name) { return dict1(str("IOProviderClass"), str(name)); }

uint32_t IOServiceGetMatchingService(uint32_t port, const void *matching)
{
    uint32_t found = 0;
    if (!matching) return 0;
    const Dict *d = matching;
    if (d->h.type == TDICT && d->n == 1 && !strcmp(((Str *)d->k[0])->s, "IOProviderClass"))
        found = strcmp(((Str *)d->v[0])->s, "IOPlatformExpertDevice") ? 0 : PLATFORM_EXPERT;
    CFRelease(matching); /* consumes the reference, as IOKit does */
    return found;
}

int IOObjectRelease(uint32_t obj) { return obj == PLATFORM_EXPERT ? 0 : (int)0xE00002C2; /* kIOReturnBadArgument */ }

/* IOPlatformSerialNumber: the first 12 characters of /etc/machine-id, upper case. */
const void *IORegistryEntryCreateCFProperty(uint32_t entry, const void *key, const void *alloc, uint32_t options)
{
    char id[64] = "";
    if (entry != PLATFORM_EXPERT || CFGetTypeID(key) != TSTR || strcmp(((Str *)key)->s, "IOPlatformSerialNumber")) return 0;
    FILE *f = fopen("/etc/machine-id", "r");
    if (!f) return 0;
    int ok = fscanf(f, "%12s", id) == 1;
    fclose(f);
    if (!ok) return 0;
    for (char *p = id; *p; p++) if (*p >= 'a' && *p <= 'z') *p -= 32;
    return str(id);
}

/* MACOS_STANDIN_PREVENT_DISPLAY_SLEEP: 1 = an assertion keeps the display awake, 0 or unset = none,
   unavailable = power management does not answer (no dictionary, kIOReturnNotResponding). */
int IOPMCopyAssertionsStatus(const void **status)
{
    const char *e = getenv("MACOS_STANDIN_PREVENT_DISPLAY_SLEEP");
    *status = 0;
    if (e && !strcmp(e, "unavailable")) return (int)0xE00002ED;
    Num *n = cf_new(TNUM, sizeof(Num));
    n->v = e && !strcmp(e, "1");
    *status = dict1(str("PreventUserIdleDisplaySleep"), n);
    return 0;
}

/* ApplicationServices: MACOS_STANDIN_ACCESSIBILITY_TRUSTED=1 trusts this process. Returns int, as the
   imports marshal bool as a 4-byte value. */
int AXIsProcessTrustedWithOptions(const void *options)
{
    const char *e = getenv("MACOS_STANDIN_ACCESSIBILITY_TRUSTED");
    return e && !strcmp(e, "1");
}

int AXAPIEnabled(void) { return AXIsProcessTrustedWithOptions(0); }
