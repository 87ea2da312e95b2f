/* Stand-in for the printer's USB library readdev.dll on Linux, only built off Windows.
   It plays the device itself: a device is a folder $STUB_HOST/usb/<VID>_<PID>...
   holding one file per command with the reply, and optionally a file "id" with its
   device id. Every call is logged as one line to $STUB_HOST/readdev.log. */
#include <stdarg.h>
#include "hostpath.h"

static __thread char reply[4096];

/* Appends one line to $STUB_HOST/readdev.log, creating the folder as needed. */
static void logline(const char *fmt, ...)
{
    char d[4096], *p;
    va_list ap;
    FILE *f;

    snprintf(d, sizeof d, "%s/", host_state());
    for (p = d + 1; *p; p++)
        if (*p == '/') {
            *p = 0;
            mkdir(d, 0777);
            *p = '/';
        }
    strncat(d, "readdev.log", sizeof d - strlen(d) - 1);
    if (!(f = fopen(d, "a")))
        return;
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

#define S(x) ((x) ? (x) : "(null)")

/* Reads a small file into buf, less one trailing "\n" or "\r\n"; 0 when it is not there. */
static int read_file(const char *path, char *buf, size_t size)
{
    FILE *f = fopen(path, "rb");
    size_t n;

    if (!f)
        return 0;
    n = fread(buf, 1, size - 1, f);
    fclose(f);
    buf[n] = 0;
    if (n && buf[n - 1] == '\n')
        buf[--n] = 0;
    if (n && buf[n - 1] == '\r')
        buf[--n] = 0;
    return 1;
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
    return strcmp((*a)->d_name, (*b)->d_name);
}

/* Finds the first device folder (by name) for vid/pid, and with that id when devid
   is not NULL; 1 when found, with its path in dir. */
static int find_dev(const char *pid, const char *vid, const char *devid, char *dir, size_t dsz)
{
    char usb[2048], pre[256], idf[8192], id[512];
    struct dirent **list;
    struct stat st;
    int n, i, found = 0;

    snprintf(usb, sizeof usb, "%s/usb", host_state());
    snprintf(pre, sizeof pre, "%s_%s", S(vid), S(pid));
    n = scandir(usb, &list, NULL, by_name);
    for (i = 0; i < n; i++) {
        if (!found && !strncasecmp(list[i]->d_name, pre, strlen(pre))) {
            snprintf(dir, dsz, "%s/%s", usb, list[i]->d_name);
            snprintf(idf, sizeof idf, "%s/id", dir);
            found = stat(dir, &st) == 0 && S_ISDIR(st.st_mode) &&
                    (!devid || (read_file(idf, id, sizeof id) && !strcasecmp(id, devid)));
        }
        free(list[i]);
    }
    if (n >= 0)
        free(list);
    return found;
}

/* The device's reply to cmd, or "DEVICE_ERROR". */
static char *ask(const char *pid, const char *vid, const char *cmd, const char *devid)
{
    char dir[4096], f[8192];

    if (!cmd || !find_dev(pid, vid, devid, dir, sizeof dir))
        return strcpy(reply, "DEVICE_ERROR");
    snprintf(f, sizeof f, "%s/%s", dir, cmd);
    if (!read_file(f, reply, sizeof reply))
        strcpy(reply, "DEVICE_ERROR");
    return reply;
}

int SYDALIA_initeUSB(const char *pid, const char *vid)
{
    logline("SYDALIA_initeUSB %s %s", S(pid), S(vid));
    return find_dev(pid, vid, NULL, reply, sizeof reply);
}

int SYDALIA_initeUSB2(const char *pid, const char *vid, const char *devid)
{
    logline("SYDALIA_initeUSB2 %s %s %s", S(pid), S(vid), S(devid));
    return find_dev(pid, vid, devid, reply, sizeof reply);
}

char *SYDALIA_get_status(const char *pid, const char *vid, const char *sta)
{
    logline("SYDALIA_get_status %s %s %s", S(pid), S(vid), S(sta));
    return ask(pid, vid, sta, NULL);
}

char *SYDALIA_get_drum(const char *pid, const char *vid, const char *dru)
{
    logline("SYDALIA_get_drum %s %s %s", S(pid), S(vid), S(dru));
    return ask(pid, vid, dru, NULL);
}

char *SYDALIA_get_status2(const char *pid, const char *vid, const char *sta, const char *devid)
{
    logline("SYDALIA_get_status2 %s %s %s %s", S(pid), S(vid), S(sta), S(devid));
    return ask(pid, vid, sta, devid);
}

char *SYDALIA_get_drum2(const char *pid, const char *vid, const char *dru, const char *devid)
{
    logline("SYDALIA_get_drum2 %s %s %s %s", S(pid), S(vid), S(dru), S(devid));
    return ask(pid, vid, dru, devid);
}

char *SYDALIA_get_status_timeout(const char *pid, const char *vid, const char *sta,
                                 const char *devid, int timo)
{
    logline("SYDALIA_get_status_timeout %s %s %s %s %d", S(pid), S(vid), S(sta), S(devid), timo);
    return ask(pid, vid, sta, devid);
}

char *SYDALIA_get_drum_timeout(const char *pid, const char *vid, const char *dru,
                               const char *devid, int timo)
{
    logline("SYDALIA_get_drum_timeout %s %s %s %s %d", S(pid), S(vid), S(dru), S(devid), timo);
    return ask(pid, vid, dru, devid);
}
