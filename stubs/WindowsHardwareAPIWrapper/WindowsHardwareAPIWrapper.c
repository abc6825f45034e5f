/* Stand-in for WindowsHardwareAPIWrapper.dll, the maker's native library for the postage scale and
 * the label printer (a device). It simulates both in the folder TEMP/<log folder> that Configure names:
 * scale.txt holds the raw scale reading in tenths of ounces (0 when absent), printed.txt is the
 * printer's paper, and WindowsHardwareAPI.log takes the log lines. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#define EXPORT __declspec(dllexport)
#define ALLOCATE CoTaskMemAlloc
#else
#define EXPORT __attribute__((visibility("default")))
#define WINAPI
#define ALLOCATE malloc
#endif

typedef void (WINAPI *scale_callback)(int tenthsOfOunces);

static scale_callback callback;
static char folder[1024];
static int tare;

static FILE *open_file(const char *name, const char *mode)
{
    char path[1100];
    snprintf(path, sizeof path, "%s/%s", folder, name);
    return fopen(path, mode);
}

static void append_line(const char *name, const char *line)
{
    FILE *file = open_file(name, "a");
    if (file)
    {
        fprintf(file, "%s\n", line);
        fclose(file);
    }
}

static int raw_reading(void)
{
    int reading = 0;
    FILE *file = open_file("scale.txt", "r");
    if (file)
    {
        if (fscanf(file, "%d", &reading) != 1)
            reading = 0;
        fclose(file);
    }
    return reading;
}

EXPORT void Configure(const char *installPath, const char *logFolder, scale_callback callbackDelegate)
{
    char temp[900];
#ifdef _WIN32
    GetTempPathA(sizeof temp, temp);
#else
    const char *tmpdir = getenv("TMPDIR");
    snprintf(temp, sizeof temp, "%s/", tmpdir && *tmpdir ? tmpdir : "/tmp");
#endif
    (void)installPath;
    snprintf(folder, sizeof folder, "%s%s", temp, logFolder);
    callback = callbackDelegate;
}

EXPORT int GetTenthsOfOunces(void)
{
    return raw_reading() - tare;
}

EXPORT int ZeroTheScale(void)
{
    tare = raw_reading();
    if (callback)
        callback(GetTenthsOfOunces());
    return 1;
}

/* The caller frees the answer with Marshal.FreeCoTaskMem. */
EXPORT char *GetPrinterInfo(void)
{
    const char *info = "{\"printerName\":\"Rensarex stand-in printer\",\"status\":\"ready\"}";
    char *answer = ALLOCATE(strlen(info) + 1);
    if (answer)
        strcpy(answer, info);
    return answer;
}

EXPORT void SubmitPrintJob(const char *printJob)
{
    append_line("printed.txt", printJob);
}

EXPORT void LogWithLevel(const char *msg, int64_t level)
{
    char line[4096];
    snprintf(line, sizeof line, "%lld %s", (long long)level, msg);
    append_line("WindowsHardwareAPI.log", line);
}

EXPORT void LogException(void *exception)
{
    (void)exception;
    append_line("WindowsHardwareAPI.log", "An exception object was logged.");
}
