/* Stand-in for Windows CE's coredll (power, memory, clock, shell): answers memory from this machine
 * and reports the rest on standard error; it changes neither this machine's clock nor its power. */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/sysinfo.h>

typedef struct {
    uint32_t dwLength, dwMemoryLoad, dwTotalPhys, dwAvailPhys,
             dwTotalPageFile, dwAvailPageFile, dwTotalVirtual, dwAvailVirtual;
} MEMORYSTATUS;

typedef struct {
    uint16_t wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
} SYSTEMTIME;

typedef struct {
    uint32_t cbSize, fMask;
    void *hwnd;
    const uint16_t *lpVerb, *lpFile, *lpParameters, *lpDirectory;
    int nShow;
    void *hInstApp, *lpIDList, *lpClass, *hkeyClass;
    uint32_t dwHotKey;
    void *hIcon, *hProcess;
} SHELLEXECUTEINFO;

/* Figures over 32 bits are capped, as Windows does. */
static uint32_t cap(unsigned long long bytes)
{
    return bytes > 0xFFFFFFFFull ? 0xFFFFFFFFu : (uint32_t)bytes;
}

void GlobalMemoryStatus(MEMORYSTATUS *status)
{
    struct sysinfo info;
    if (sysinfo(&info) != 0) return;
    unsigned long long unit = info.mem_unit;
    status->dwMemoryLoad = (uint32_t)(100 - 100 * (unsigned long long)info.freeram / info.totalram);
    status->dwTotalPhys = cap(info.totalram * unit);
    status->dwAvailPhys = cap(info.freeram * unit);
    status->dwTotalPageFile = cap((info.totalram + info.totalswap) * unit);
    status->dwAvailPageFile = cap((info.freeram + info.freeswap) * unit);
    /* A 64-bit process's address space is far over 32 bits. */
    status->dwTotalVirtual = status->dwAvailVirtual = 0xFFFFFFFFu;
}

int SetDevicePower(const char *device, int flags, int state)
{
    fprintf(stderr, "coredll: SetDevicePower %s flags 0x%X state D%d\n", device, flags, state);
    return 0;
}

int SetSystemPowerState(const char *state, int flags, int options)
{
    fprintf(stderr, "coredll: SetSystemPowerState %s flags 0x%X options 0x%X\n", state ? state : "(null)", flags, options);
    return 0;
}

int SetSystemTime(const SYSTEMTIME *time)
{
    fprintf(stderr, "coredll: SetSystemTime %04d-%02d-%02d %02d:%02d:%02d UTC\n",
            time->wYear, time->wMonth, time->wDay, time->wHour, time->wMinute, time->wSecond);
    return 1;
}

void *LocalAlloc(int flags, int size)
{
    return (flags & 0x0040) ? calloc(1, size) : malloc(size);
}

void *LocalFree(void *memory)
{
    free(memory);
    return NULL;
}

int ShellExecuteEx(SHELLEXECUTEINFO *info)
{
    size_t length = 0;
    while (info->lpFile[length]) length++;
    char file[4096] = "";
    char *in = (char *)info->lpFile, *out = file;
    size_t inLeft = length * 2, outLeft = sizeof file - 1;
    iconv_t utf16 = iconv_open("UTF-8", "UTF-16LE");
    iconv(utf16, &in, &inLeft, &out, &outLeft);
    iconv_close(utf16);
    *out = 0;
    fprintf(stderr, "coredll: ShellExecuteEx %s\n", file);
    return 1;
}
