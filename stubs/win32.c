/* Stand-in for the Windows API that the updater calls: the INI calls of KERNEL32.DLL, working on
 * the named file (relative to the working directory), SetForegroundWindow of user32.dll, which
 * has no window manager to ask here and only answers that it did, and the process names that
 * Process.GetProcessesByName reads. Built as libuser32.so: Mono finds it as user32.dll on
 * LD_LIBRARY_PATH, and the rest in it when it is in LD_PRELOAD. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

static char *load(const char *file, long *n)
{
    char *text = NULL;
    FILE *f = fopen(file, "rb");
    *n = 0;
    if (f) {
        fseek(f, 0, SEEK_END);
        *n = ftell(f);
        rewind(f);
        text = malloc(*n + 1);
        *n = fread(text, 1, *n, f);
        fclose(f);
    } else {
        text = malloc(1);
    }
    text[*n] = 0;
    return text;
}

/* Finds key in section app of text: returns the offset of the key's line, or -1; *end is set to the
 * end of the section's last line, or -1 when there is no such section; *vs and *ve to the value. */
static long find(const char *text, long n, const char *app, const char *key, long *end, long *vs, long *ve)
{
    long line = 0, found = -1;
    int in = 0;
    *end = -1;
    while (line < n) {
        long next = line, s = line, e;
        while (next < n && text[next] != '\n') next++;
        e = next;
        while (s < e && (text[s] == ' ' || text[s] == '\t')) s++;
        while (e > s && strchr(" \t\r", text[e - 1])) e--;
        if (s < e && text[s] == '[') {
            in = e - s - 2 == (long)strlen(app) && text[e - 1] == ']' && !strncasecmp(text + s + 1, app, e - s - 2);
        } else if (in && s < e && text[s] != ';') {
            const char *eq = memchr(text + s, '=', e - s);
            long k = eq ? eq - text : s;
            while (k > s && strchr(" \t", text[k - 1])) k--;
            if (eq && found < 0 && k - s == (long)strlen(key) && !strncasecmp(text + s, key, k - s)) {
                found = line;
                *vs = eq - text + 1;
                while (*vs < e && strchr(" \t", text[*vs])) (*vs)++;
                *ve = e;
            }
        }
        if (in) *end = next < n ? next + 1 : n;
        line = next + 1;
    }
    return found;
}

unsigned GetPrivateProfileString(const char *app, const char *key, const char *def, char *ret, unsigned size, const char *file)
{
    long n, end, vs = 0, ve = 0;
    char *text = load(file, &n);
    const char *value = def ? def : "";
    unsigned len;
    if (find(text, n, app, key, &end, &vs, &ve) >= 0) {
        value = text + vs;
        text[ve] = 0;
    }
    len = strlen(value);
    if (size == 0) {
        free(text);
        return 0;
    }
    if (len > size - 1) len = size - 1;
    memcpy(ret, value, len);
    ret[len] = 0;
    free(text);
    return len;
}

int WritePrivateProfileString(const char *app, const char *key, const char *value, const char *file)
{
    long n, end, vs, ve, from, to;
    char *text = load(file, &n), *add;
    FILE *f;
    if (find(text, n, app, key, &end, &vs, &ve) >= 0) {
        from = vs, to = ve;
        add = malloc(strlen(value) + 1);
        strcpy(add, value);
    } else {
        add = malloc(strlen(app) + strlen(key) + strlen(value) + 8);
        if (end >= 0) {
            from = to = end;
            sprintf(add, "%s%s=%s\n", end > 0 && text[end - 1] != '\n' ? "\n" : "", key, value);
        } else {
            from = to = n;
            sprintf(add, "%s[%s]\n%s=%s\n", n > 0 && text[n - 1] != '\n' ? "\n" : "", app, key, value);
        }
    }
    f = fopen(file, "wb");
    if (f) {
        fwrite(text, 1, from, f);
        fputs(add, f);
        fwrite(text + to, 1, n - to, f);
        fclose(f);
    }
    free(text);
    free(add);
    return f != NULL;
}

int SetForegroundWindow(void *window)
{
    return 1;
}

/* Windows names a process after its exe. Mono names another process after the file that
 * /proc/PID/exe links to, which for `mono X.exe` is the runtime; here that link of another
 * process reads as X.exe. A process's own link stays, as Mono starts managed exes with it. */
ssize_t readlink(const char *path, char *buf, size_t size)
{
    static ssize_t (*next)(const char *, char *, size_t);
    char args[4096], name[64], *arg, *end;
    int pid, n = 0;
    size_t len;
    FILE *f;
    if (!next) next = (ssize_t (*)(const char *, char *, size_t))dlsym(RTLD_NEXT, "readlink");
    if (sscanf(path, "/proc/%d/exe%n", &pid, &n) == 1 && path[n] == 0 && pid != getpid()) {
        snprintf(name, sizeof name, "/proc/%d/cmdline", pid);
        if ((f = fopen(name, "rb"))) {
            end = args + fread(args, 1, sizeof args - 1, f);
            *end = 0;
            fclose(f);
            if (!strncmp(strrchr(args, '/') ? strrchr(args, '/') + 1 : args, "mono", 4))
                for (arg = args + strlen(args) + 1; arg < end; arg += strlen(arg) + 1) {
                    len = strlen(arg);
                    if (len > 4 && !strcmp(arg + len - 4, ".exe")) {
                        if (strrchr(arg, '/')) arg = strrchr(arg, '/') + 1, len = strlen(arg);
                        memcpy(buf, arg, len < size ? len : size);
                        return len < size ? len : size;
                    }
                }
        }
    }
    return next(path, buf, size);
}
