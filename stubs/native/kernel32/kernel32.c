/*
 * Stand-in for the Win32 Kernel32.dll functions that 006 calls, as a shared object reached through the dllmap in
 * BelneLia.TorroRex.PropCalculatorWrapper.dll.config (Mono otherwise maps kernel32.dll to its own runtime).
 * Externs served:
 *   QueryPerformanceCounter, QueryPerformanceFrequency (PropCalcWrapper/HiResTimer.cs, "Kernel32.dll"): a
 *     monotonic clock in nanoseconds, frequency 1e9 per second;
 *   SetDllDirectory (Infrastructure/PropCalculatorWrapper/PropCalculatorWrapper.cs, "kernel32.dll"): keeps the
 *     directory; succeeds when it exists. Libraries are found beside the assemblies, so nothing else changes.
 * A Win32 BOOL result is an int.
 */
#define _POSIX_C_SOURCE 200809L
#include <errno.h>
#include <limits.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

static char dllDirectory[PATH_MAX];

int QueryPerformanceCounter(int64_t *lpPerformanceCount)
{
    struct timespec ts;
    if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0) return 0;
    *lpPerformanceCount = (int64_t)ts.tv_sec * 1000000000 + ts.tv_nsec;
    return 1;
}

int QueryPerformanceFrequency(int64_t *lpFrequency)
{
    *lpFrequency = 1000000000;
    return 1;
}

int SetDllDirectory(const char *lpPathName)
{
    struct stat st;
    if (lpPathName == NULL) { dllDirectory[0] = 0; return 1; }
    if (stat(lpPathName, &st) != 0 || !S_ISDIR(st.st_mode)) { errno = ENOENT; return 0; }
    strncpy(dllDirectory, lpPathName, sizeof dllDirectory - 1);
    return 1;
}
