/* Stand-in for Windows' kernel32.dll on Linux, only built off Windows: the INI file
   functions GetPrivateProfileString and WritePrivateProfileString, and OutputDebugString.
   Strings arrive as UTF-8; file names are Windows paths (see hostpath.h). */
#include "hostpath.h"
#include <iconv.h>

#define BOM "\xEF\xBB\xBF"

/* The whole file as a NUL-terminated UTF-8 string, or NULL when it cannot be read. A file
   that starts with the UTF-16LE byte-order mark is Unicode, as Windows reads it. */
static char *slurp(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *b = NULL, *u, *in, *out;
    long n = 0;
    size_t left, room;
    iconv_t cd;

    if (!f)
        return NULL;
    if (fseek(f, 0, SEEK_END) == 0 && (n = ftell(f)) >= 0 && (b = malloc(n + 1))) {
        rewind(f);
        b[n = fread(b, 1, n, f)] = 0;
    }
    fclose(f);
    if (b && n >= 2 && !memcmp(b, "\xFF\xFE", 2) && (u = malloc(n * 2 + 1))) {
        cd = iconv_open("UTF-8", "UTF-16LE");
        in = b + 2, out = u, left = n - 2, room = n * 2;
        iconv(cd, &in, &left, &out, &room);
        iconv_close(cd);
        *out = 0;
        free(b);
        b = u;
    }
    return b;
}

/* Cuts spaces, tabs and line ends off both ends, in place. */
static char *trim(char *s)
{
    char *e = s + strlen(s);

    while (*s == ' ' || *s == '\t' || *s == '\r' || *s == '\n')
        s++;
    while (e > s && (e[-1] == ' ' || e[-1] == '\t' || e[-1] == '\r' || e[-1] == '\n'))
        *--e = 0;
    return s;
}

/* s is a trimmed "[name]" line: is it the header of section sec? */
static int is_section(char *s, const char *sec)
{
    char *e = strchr(s, ']');

    if (e)
        *e = 0;
    return !strcasecmp(trim(s + 1), sec);
}

/* s is a trimmed line: is it "key = ..." ? On a match *val points at the trimmed value. */
static int is_key(char *s, const char *key, char **val)
{
    char *eq = strchr(s, '=');

    if (*s == ';' || !eq)
        return 0;
    *eq = 0;
    *val = trim(eq + 1);
    return !strcasecmp(trim(s), key);
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    char path[4096], *buf, *p, *s, *next, *val = NULL, *eq;
    int in = 0, n = 0, len;

    if (!ret || size <= 0)
        return 0;
    ret[0] = 0;
    if (size > 1)
        ret[1] = 0;
    if (!section || !file)
        return 0;
    host_path(file, path, sizeof path);
    buf = slurp(path);
    p = buf && !strncmp(buf, BOM, 3) ? buf + 3 : buf;
    for (; p && *p && !val; p = next) {
        next = p + strcspn(p, "\n");
        if (*next)
            *next++ = 0;
        s = trim(p);
        if (*s == '[')
            in = is_section(s, section);
        else if (!in || !*s || *s == ';')
            continue;
        else if (key) {
            if (!is_key(s, key, &val))
                val = NULL;
        } else {                          /* list the key names of the section */
            if ((eq = strchr(s, '=')))
                *eq = 0;
            s = trim(s);
            len = strlen(s);
            if (n + len + 2 > size) {   /* too small: truncate as Windows does */
                if (size < 2)
                    break;
                if (n < size - 2)
                    memcpy(ret + n, s, size - 2 - n);
                ret[size - 2] = ret[size - 1] = 0;
                free(buf);
                return size - 2;
            }
            memcpy(ret + n, s, len + 1);
            n += len + 1;
            ret[n] = 0;
        }
    }
    if (key) {
        if (!val)
            val = (char *)(def ? def : "");
        else if ((len = strlen(val)) >= 2 && (*val == '"' || *val == '\'') && val[len - 1] == *val)
            val[len - 1] = 0, val++;    /* Windows drops quotes around a value */
        len = strlen(val);
        n = len < size - 1 ? len : size - 1;
        memmove(ret, val, n);
        ret[n] = 0;
    }
    free(buf);
    return n;
}

/* Sets key=val in section of file, creating what is missing and keeping all other lines. */
long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *file)
{
    char path[4096], *buf, *out = NULL, *p, *end, *next, *c, *s, *v;
    const char *nl;
    size_t outlen = 0;
    int in = 0, done = 0, blanks = 0, ok;
    FILE *m, *f;

    if (!section || !key || !val || !file)
        return 0;
    host_path(file, path, sizeof path);
    p = buf = slurp(path);
    if (!p)
        p = "";
    if (!(m = open_memstream(&out, &outlen))) {
        free(buf);
        return 0;
    }
    if (!strncmp(p, BOM, 3))
        fputs(BOM, m), p += 3;
    nl = strstr(p, "\r\n") ? "\r\n" : "\n";
    end = p + strlen(p);
    for (; p < end; p = next) {
        next = strchr(p, '\n');
        next = next ? next + 1 : end;
        s = trim(c = strndup(p, next - p));
        if (in && !done && !*s) {       /* hold blank lines: a new key goes before them */
            blanks++;
            free(c);
            continue;
        }
        if (in && !done && *s == '[') {
            fprintf(m, "%s=%s%s", key, val, nl);
            done = 1;
        }
        for (; blanks; blanks--)
            fputs(nl, m);
        if (*s == '[')
            in = is_section(s, section);
        else if (in && !done && is_key(s, key, &v)) {
            fprintf(m, "%s=%s%s", key, val, nl);
            done = 1;
            free(c);
            continue;
        }
        fwrite(p, 1, next - p, m);
        if (next == end && next[-1] != '\n')
            fputs(nl, m);
        free(c);
    }
    if (!done) {
        if (!in)
            fprintf(m, "[%s]%s", section, nl);
        fprintf(m, "%s=%s%s", key, val, nl);
        for (; blanks; blanks--)
            fputs(nl, m);
    }
    fclose(m);
    free(buf);
    ok = (f = fopen(path, "wb")) && fwrite(out, 1, outlen, f) == outlen;
    if (f && fclose(f) != 0)
        ok = 0;
    free(out);
    return ok;
}

void OutputDebugString(const char *s)
{
    fprintf(stderr, "%s\n", s ? s : "");
}
