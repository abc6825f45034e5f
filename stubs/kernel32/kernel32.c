/* Loader stand-in for Linux, built as libkernel32.so: the three kernel32 functions that
 * WindowsHardwareAPI and Logger import, over dlopen and dlsym, so that the program's own
 * hardware code runs here against the WindowsHardwareAPIWrapper stand-in. */
#include <dlfcn.h>
#include <errno.h>

void *LoadLibraryEx(const char *dllFilePath, void *file, unsigned int flags)
{
    (void)file;
    (void)flags;
    return dlopen(dllFilePath, RTLD_NOW);
}

void *GetProcAddress(void *dllPointer, const char *functionName)
{
    return dlsym(dllPointer, functionName);
}

int GetLastError(void)
{
    return errno;
}
