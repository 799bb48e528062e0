/*
 * Stand-in for the few Windows API functions (Kernel32, Shlwapi) that the extension declares, so
 * that it runs under Mono on Linux. Paths arrive in Windows form: '\' is read as a separator.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char g_DllDirectory[4096];

/* Kernel32: keeps the folder. Under Mono it cannot redirect a lookup that is already resolved. */
int SetDllDirectory(const char *inPathName)
{
    snprintf(g_DllDirectory, sizeof(g_DllDirectory), "%s", inPathName ? inPathName : "");
    return 1;
}

static void win32_UnixPath(const char *inPath, char *outPath, size_t inSize)
{
    size_t i;
    for (i = 0; inPath[i] != '\0' && i + 1 < inSize; i++)
        outPath[i] = (inPath[i] == '\\') ? '/' : inPath[i];
    outPath[i] = '\0';
}

static char *win32_Trim(char *inText)
{
    char *end;
    while (isspace((unsigned char)*inText))
        inText++;
    end = inText + strlen(inText);
    while (end > inText && isspace((unsigned char)end[-1]))
        *--end = '\0';
    return inText;
}

/* Kernel32: reads [section] key=value from an INI file, names ignoring case. */
int GetPrivateProfileString(const char *inSection, const char *inKey, const char *inDefault,
                            char *outText, int inSize, const char *inFilePath)
{
    char path[4096], line[4096];
    const char *value = inDefault ? inDefault : "";
    char found[4096];
    int isSection = 0;
    FILE *file;

    win32_UnixPath(inFilePath, path, sizeof(path));
    file = fopen(path, "r");
    if (file != NULL)
    {
        while (fgets(line, sizeof(line), file) != NULL)
        {
            char *text = win32_Trim(line), *eq;
            if (text[0] == '[')
            {
                char *end = strchr(text, ']');
                if (end != NULL)
                    *end = '\0';
                isSection = (strcasecmp(win32_Trim(text + 1), inSection) == 0);
                continue;
            }
            eq = strchr(text, '=');
            if (!isSection || eq == NULL || text[0] == ';')
                continue;
            *eq = '\0';
            if (strcasecmp(win32_Trim(text), inKey) == 0)
            {
                snprintf(found, sizeof(found), "%s", win32_Trim(eq + 1));
                value = found;
                break;
            }
        }
        fclose(file);
    }
    if (inSize <= 0)
        return 0;
    snprintf(outText, (size_t)inSize, "%s", value);
    return (int)strlen(outText);
}

/* Shlwapi: strips the last part of the path, either separator; nonzero when it removed something. */
int PathRemoveFileSpec(char *ioPath)
{
    char *sep1 = strrchr(ioPath, '\\'), *sep2 = strrchr(ioPath, '/');
    char *sep = (sep1 > sep2) ? sep1 : sep2;

    if (sep == NULL)
    {
        if (ioPath[0] == '\0')
            return 0;
        ioPath[0] = '\0';
        return 1;
    }
    if (sep == ioPath || (sep == ioPath + 2 && ioPath[1] == ':'))
        sep++;                          /* keep the root: "/" or "C:\" */
    if (*sep == '\0')
        return 0;
    *sep = '\0';
    return 1;
}

/* Shlwapi: leaves only the last part of the path, either separator. */
void PathStripPath(char *ioPath)
{
    char *sep1 = strrchr(ioPath, '\\'), *sep2 = strrchr(ioPath, '/');
    char *sep = (sep1 > sep2) ? sep1 : sep2;

    if (sep != NULL && sep[1] != '\0')
        memmove(ioPath, sep + 1, strlen(sep + 1) + 1);
}
