/* Stand-in for the Windows loader calls the library makes through [DllImport("kernel32.dll")]
 * to load the weld-mode converter DLLs: LoadLibrary is dlopen, GetProcAddress dlsym and
 * FreeLibrary dlclose. Built with gcc as a shared library named kernel32.dll (WeldDev.targets). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

void *LoadLibrary(const char *fileName)
{
    char path[4096], own[4096];
    Dl_info self;
    snprintf(path, sizeof path, "%s", fileName);
    /* The library joins folder and file with '\'. */
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    /* Under dotnet test the folder named is the dotnet host's: take the file of that name
     * from this library's own folder instead. */
    if (access(path, F_OK) != 0 && dladdr((void *)LoadLibrary, &self) && strrchr(self.dli_fname, '/'))
    {
        const char *name = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
        snprintf(own, sizeof own, "%.*s/%s", (int)(strrchr(self.dli_fname, '/') - self.dli_fname), self.dli_fname, name);
        return dlopen(own, RTLD_NOW | RTLD_LOCAL);
    }
    return dlopen(path, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
