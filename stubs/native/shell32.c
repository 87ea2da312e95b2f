/* Stand-in for Windows' shell32.dll on Linux, only built off Windows: ShellExecute,
   which starts a program without waiting for it (a .exe runs under mono). */
#include <errno.h>
#include <limits.h>
#include <signal.h>
#include <sys/wait.h>
#include <unistd.h>
#include "hostpath.h"

/* Returns 2 (file not found) when file is not there, else 42 (above 32: success). */
void *ShellExecute(void *hwnd, const char *op, const char *file, const char *params,
                   const char *dir, int show)
{
    char path[4096], full[PATH_MAX], wd[4096] = "", *argv[3];
    struct stat st;
    sigset_t none;
    size_t n;
    pid_t pid;
    int i = 0;

    (void)hwnd, (void)op, (void)params, (void)show;
    host_path(file, path, sizeof path);
    if (!*path || !realpath(path, full))
        return (void *)2;
    if (dir)
        host_path(dir, wd, sizeof wd);
    n = strlen(full);
    if (n > 4 && !strcasecmp(full + n - 4, ".exe"))
        argv[i++] = "mono";
    argv[i++] = full;
    argv[i] = NULL;
    if ((pid = fork()) == 0) {          /* double fork: the program is nobody's zombie */
        if (fork() == 0) {
            setsid();
            sigemptyset(&none);
            sigprocmask(SIG_SETMASK, &none, NULL);
            if (*wd && stat(wd, &st) == 0 && S_ISDIR(st.st_mode))
                (void)!chdir(wd);
            execvp(argv[0], argv);
            _exit(127);
        }
        _exit(0);
    }
    while (pid > 0 && waitpid(pid, NULL, 0) < 0 && errno == EINTR)
        ;
    return (void *)42;
}
