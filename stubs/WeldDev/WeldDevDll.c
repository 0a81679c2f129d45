/* Stand-in for the vendor's weld-mode converter DLLs: WeldDevDll_v<VERSION>.dll, or with G6568
 * defined WeldDevDll_g6568_v<VERSION>.dll, each exporting ImportAndExportWeldModeV<VERSION> with
 * the signature its caller's delegate declares, and FreeVCLStuff. The vendor's conversion is not
 * known: the exported image(s) are the weld-mode file's bytes. Built with gcc (WeldDev.targets). */
#include <stdint.h>
#include <stdio.h>

#define EXPORT_NAME(v) ImportAndExportWeldModeV##v
#define IMPORT_AND_EXPORT(v) EXPORT_NAME(v)

/* Copies the weld-mode file to one image; non-zero with a text in errorStr when it cannot. */
static int Export(const char *fileName, const char *imageName, char *errorStr)
{
    char buf[4096];
    size_t n;
    FILE *in = fopen(fileName, "rb");
    if (in == NULL)
    {
        snprintf(errorStr, 1024, "Cannot read the weld mode file %s", fileName);
        return 1;
    }
    FILE *out = fopen(imageName, "wb");
    if (out == NULL)
    {
        fclose(in);
        snprintf(errorStr, 1024, "Cannot write the image %s", imageName);
        return 2;
    }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        fwrite(buf, 1, n, out);
    fclose(in);
    fclose(out);
    return 0;
}

#ifdef G6568
int IMPORT_AND_EXPORT(VERSION)(const char *fileName, const char *exportNameCF, const char *exportNameFGen, char *errorStr, char *warningStr)
{
    int result = Export(fileName, exportNameCF, errorStr);
    return result != 0 ? result : Export(fileName, exportNameFGen, errorStr);
}
#else
int IMPORT_AND_EXPORT(VERSION)(const char *fileName, const char *exportName, uint32_t cfAddress, uint32_t fgenAddress, char *errorStr, char *warningStr)
{
    return Export(fileName, exportName, errorStr);
}
#endif

void FreeVCLStuff(void)
{
}
