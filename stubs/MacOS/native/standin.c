/* Stand-in for the macOS frameworks the code imports (IOKit, ApplicationServices, CoreFoundation), plus the
   CoreFoundation readers the managed stand-in uses. Device state comes from environment variables (README).
   CF objects are reference counted; CFRelease frees at zero. Strings are UTF-8 whatever the encoding asked. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

enum { TSTR = 7, TDICT = 18, TNUM = 22 };
typedef struct { long type, refs; } CF;
typedef struct { CF h; char *s; } Str;
typedef struct { CF h; int64_t v; } Num;
typedef struct { CF h; long n; const void *k, *v; } Dict; /* holds one entry */
#define S(cf) (((Str *)(cf))->s)

static void *cf_new(long type, size_t size) { CF *o = calloc(1, size); o->type = type; o->refs = 1; return o; }

void CFRelease(const void *cf)
{
    CF *o = (CF *)cf;
    if (__atomic_sub_fetch(&o->refs, 1, __ATOMIC_SEQ_CST) > 0) return;
    if (o->type == TSTR) free(S(o));
    if (o->type == TDICT) { CFRelease(((Dict *)o)->k); CFRelease(((Dict *)o)->v); }
    free(o);
}

long CFGetTypeID(const void *cf) { return ((CF *)cf)->type; }
long CFStringGetTypeID(void) { return TSTR; }
long CFNumberGetTypeID(void) { return TNUM; }
long CFDictionaryGetTypeID(void) { return TDICT; }

const void *CFStringCreateWithCString(const void *alloc, const char *s, uint32_t enc)
{
    Str *o = cf_new(TSTR, sizeof(Str)); o->s = strdup(s ? s : ""); return o;
}

long CFStringGetLength(const void *s) /* in UTF-16 units, as CF counts */
{
    long n = 0;
    for (const unsigned char *p = (const unsigned char *)S(s); *p; p++)
        if ((*p & 0xC0) != 0x80) n += *p >= 0xF0 ? 2 : 1;
    return n;
}

unsigned char CFStringGetCString(const void *s, char *buf, long size, uint32_t enc)
{
    return (long)strlen(S(s)) < size && strcpy(buf, S(s));
}

/* Read as 64 bits (kCFNumberSInt64Type, the only type asked for). */
unsigned char CFNumberGetValue(const void *n, long type, void *out)
{
    *(int64_t *)out = ((Num *)n)->v;
    return 1;
}

long CFDictionaryGetCount(const void *d) { return ((Dict *)d)->n; }

void CFDictionaryGetKeysAndValues(const void *d, const void **keys, const void **values)
{
    if (keys) keys[0] = ((Dict *)d)->k; if (values) values[0] = ((Dict *)d)->v;
}

static const void *dict1(const void *key, const void *value) /* takes over both references */
{
    Dict *d = cf_new(TDICT, sizeof(Dict)); d->n = 1; d->k = key; d->v = value; return d;
}

static const void *str(const char *s) { return CFStringCreateWithCString(0, s, 0x08000100); }

/* IOKit: the registry has one service, the platform expert device. */
#define PLATFORM_EXPERT 0x1003u

const void *IOServiceMatching(const char *name) { return dict1(str("IOProviderClass"), str(name)); }

uint32_t IOServiceGetMatchingService(uint32_t port, const void *matching) /* consumes matching */
{
    if (!matching) return 0;
    const Dict *d = matching;
    uint32_t found = !strcmp(S(d->k), "IOProviderClass") && !strcmp(S(d->v), "IOPlatformExpertDevice") ? PLATFORM_EXPERT : 0;
    CFRelease(matching);
    return found;
}

int IOObjectRelease(uint32_t obj) { return obj == PLATFORM_EXPERT ? 0 : (int)0xE00002C2; /* kIOReturnBadArgument */ }

/* IOPlatformSerialNumber: the first 12 characters of /etc/machine-id, upper case. */
const void *IORegistryEntryCreateCFProperty(uint32_t entry, const void *key, const void *alloc, uint32_t options)
{
    char id[16] = "";
    FILE *f;
    if (entry != PLATFORM_EXPERT || CFGetTypeID(key) != TSTR || strcmp(S(key), "IOPlatformSerialNumber")
        || !(f = fopen("/etc/machine-id", "r"))) return 0;
    int ok = fscanf(f, "%12s", id) == 1;
    fclose(f);
    for (char *p = id; *p; p++) if (*p >= 'a' && *p <= 'z') *p -= 32;
    return ok ? str(id) : 0;
}

/* MACOS_STANDIN_PREVENT_DISPLAY_SLEEP: 1 = an assertion keeps the display awake, 0/unset = none,
   unavailable = power management does not answer (kIOReturnNotResponding, no dictionary). */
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

/* ApplicationServices: MACOS_STANDIN_ACCESSIBILITY_TRUSTED=1 trusts this process (int: bool marshals as 4 bytes). */
int AXIsProcessTrustedWithOptions(const void *options)
{
    const char *e = getenv("MACOS_STANDIN_ACCESSIBILITY_TRUSTED");
    return e && !strcmp(e, "1");
}

int AXAPIEnabled(void) { return AXIsProcessTrustedWithOptions(0); }
