/* Stand-in for the two Windows kernel32 INI-file calls that solmevel.IniFile imports
   ([DllImport("kernel32")]), which Linux lacks: GetPrivateProfileString and
   WritePrivateProfileString with Windows INI semantics (section and key compared
   ignoring case, default value, buffer size, '\' read as a path separator).
   Built as libkernel32.so and found by Mono through LD_LIBRARY_PATH. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static void linux_path(const char *in, char *out, size_t n)
{
    size_t i;
    for (i = 0; in[i] && i + 1 < n; i++) out[i] = in[i] == '\\' ? '/' : in[i];
    out[i] = 0;
}

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* the section name of a "[name]" line, or NULL */
static char *section_of(char *line)
{
    char *end;
    if (*line != '[' || !(end = strchr(line, ']'))) return NULL;
    *end = 0;
    return trim(line + 1);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char path[4096], line[4096], *l, *eq, *s, *value = NULL;
    int in_section = 0, n;
    FILE *f;
    if (size <= 0) return 0;
    linux_path(file, path, sizeof path);
    if ((f = fopen(path, "r")) != NULL) {
        while (!value && fgets(line, sizeof line, f)) {
            l = trim(line);
            if ((s = section_of(l)) != NULL) in_section = strcasecmp(s, section) == 0;
            else if (in_section && *l != ';' && (eq = strchr(l, '=')) != NULL) {
                *eq = 0;
                if (strcasecmp(trim(l), key) == 0) value = trim(eq + 1);
            }
        }
        fclose(f);
    }
    if (!value) value = (char *)(def ? def : "");
    n = (int)strlen(value);
    if (n >= 2 && (value[0] == '"' || value[0] == '\'') && value[n - 1] == value[0]) { value++; n -= 2; }
    if (n > size - 1) n = size - 1;
    memcpy(ret, value, n);
    ret[n] = 0;
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val, const char *file)
{
    char path[4096], line[4096], copy[4096], *s, *eq, *old = NULL, *out;
    size_t len = 0, cap = 0, oldlen = 0;
    int in_section = 0, found_section = 0, done = 0;
    FILE *f;
    linux_path(file, path, sizeof path);
    if ((f = fopen(path, "r")) != NULL) {
        fseek(f, 0, SEEK_END); cap = (size_t)ftell(f); rewind(f);
        old = malloc(cap + 1); oldlen = fread(old, 1, cap, f); old[oldlen] = 0;
        fclose(f);
    }
    out = malloc(oldlen + strlen(section) + (key ? strlen(key) : 0) + (val ? strlen(val) : 0) + 16);
    for (s = old; s && *s; ) {
        size_t n = strcspn(s, "\n"); int keep = 1;
        if (n >= sizeof copy) n = sizeof copy - 1;
        memcpy(copy, s, n); copy[n] = 0;
        strcpy(line, copy);
        if ((eq = section_of(trim(line))) != NULL) {
            if (in_section && !done && key && val) { len += sprintf(out + len, "%s=%s\n", key, val); done = 1; }
            in_section = strcasecmp(eq, section) == 0; found_section |= in_section;
        } else if (in_section && key && (eq = strchr(trim(strcpy(line, copy)), '=')) != NULL) {
            *eq = 0;
            if (strcasecmp(trim(line), key) == 0) {
                keep = 0;
                if (val && !done) { len += sprintf(out + len, "%s=%s\n", key, val); done = 1; }
            }
        }
        if (keep && !(in_section && !key)) { memcpy(out + len, s, n); len += n; out[len++] = '\n'; }
        s += n; if (*s == '\n') s++;
    }
    if (!done && key && val) {
        if (!found_section) len += sprintf(out + len, "[%s]\n", section);
        else if (in_section) ; /* section was the last one: append to it */
        len += sprintf(out + len, "%s=%s\n", key, val);
    }
    free(old);
    if ((f = fopen(path, "w")) == NULL) { free(out); return 0; }
    fwrite(out, 1, len, f);
    fclose(f);
    free(out);
    return 1;
}
