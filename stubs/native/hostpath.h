/* Shared helpers for the native stand-ins of Windows DLLs, only built off Windows:
   the state folder, and turning a Windows path into the Linux path it means. */
#ifndef HOSTPATH_H
#define HOSTPATH_H

#include <ctype.h>
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

/* The folder the stand-ins keep their state in: $STUB_HOST, else /tmp/stub-host. */
static inline const char *host_state(void)
{
    const char *s = getenv("STUB_HOST");
    return (s && *s) ? s : "/tmp/stub-host";
}

/* Windows path -> Linux path. '\' and '/' separate, a drive "C:" is the root,
   repeated separators collapse, and each component matches an existing name
   without regard to case (a name that matches nothing is kept as given). */
static inline void host_path(const char *win, char *out, size_t outsz)
{
    char buf[4096], name[256];
    size_t len = 0, base, c;
    struct stat st;
    struct dirent *e;
    DIR *d;

    if (!outsz)
        return;
    out[0] = 0;
    if (!win)
        return;
    if (isalpha((unsigned char)win[0]) && win[1] == ':')
        win += 2, buf[len++] = '/';
    else if (*win == '/' || *win == '\\')
        buf[len++] = '/';
    buf[len] = 0;
    for (;;) {
        while (*win == '/' || *win == '\\')
            win++;
        if (!(c = strcspn(win, "/\\")))
            break;
        snprintf(name, sizeof name, "%.*s", (int)c, win);
        win += c;
        base = len;
        if (len && buf[len - 1] != '/' && len < sizeof buf - 1)
            buf[len++] = '/';
        snprintf(buf + len, sizeof buf - len, "%s", name);
        if (lstat(buf, &st) != 0 && strcmp(name, ".") && strcmp(name, "..")) {
            buf[base] = 0;
            if ((d = opendir(base ? buf : "."))) {
                while ((e = readdir(d)))
                    if (!strcasecmp(e->d_name, name)) {
                        snprintf(name, sizeof name, "%s", e->d_name);
                        break;
                    }
                closedir(d);
            }
            if (len > base)
                buf[base] = '/';
            snprintf(buf + len, sizeof buf - len, "%s", name);
        }
        len = strlen(buf);
    }
    snprintf(out, outsz, "%s", buf);
}

#endif
