/*
 * Stand-in for the native engine Cpp4Robots_Engine.dll and the LEGO EV3 brick, so that the
 * extension runs on Linux. Compiling and linking use the machine's gcc/g++. The brick is a folder
 * that stands for its storage: $EV3_BRICK_DIR, else "brick" beside this library; the brick is
 * unplugged while that folder is missing, and has no SD card while its "SD_Card" folder is missing.
 * The engine folder is the folder of this library and doubles as the install folder.
 * Error codes are those of Constant_Error.cs.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <ftw.h>
#include <libgen.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <fcntl.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <sys/wait.h>
#include <unistd.h>

#define ERR_OK                      0
#define ERR_OK_NOT_SDCARD           1
#define ERR_GENERAL                 -1
#define ERR_DEVICENOTOPEN           -100
#define ERR_UNKNOWNDEVICE           -101
#define ERR_OUTPUTFILE_NOTEXIST     -200
#define ERR_CMD_RUNAPP_FAILED       -300
#define ERR_CMD_DELETEAPP_FAILED    -301
#define ERR_CMD_UPLOADFILE_FAILED   -302
#define ERR_CMD_STOPAPP_FAILED      -307
#define ERR_JAVAINSTALLED           -500
#define ERR_COMPILE_DIR             -600
#define ERR_COMPILE_PROCESS         -601
#define ERR_LINK_PROCESS            -701
#define ERR_DLG_FILEEXPLORER_FAILED -800
#define ERR_DLG_EV3SETTINGS_FAILED  -810

#define PATH_SIZE   4096
#define MAX_QUEUE   256

typedef void (*Callback_Engine)(int inCallbackType);

static Callback_Engine  g_Callback;
static int              g_isJavaHome;
static int              g_isOpen;
static pid_t            g_AppPid;
static char             g_ProjectName[PATH_SIZE];
static char             g_ProjectDir[PATH_SIZE];
static char             g_OutputDir[PATH_SIZE];
static char             g_IntermediateDir[PATH_SIZE];
static char             g_OutputFile[PATH_SIZE];

typedef struct
{
    char            *m_Text;
    unsigned int    m_Errors;
    unsigned int    m_Warnings;
} S_BuildText;

static S_BuildText      g_TextCompile;
static S_BuildText      g_TextLink;

/* The objects compiled for each project, as "name\tobject" entries: Link takes the current
   project's only, as every project of a solution shares one intermediate folder. */
static char             **g_Objects;
static int              g_ObjectCount;

static char             g_Queue[MAX_QUEUE][PATH_SIZE];
static int              g_QueueCount;
static int              g_QueueDone;

/* '\' is read as a separator, as Windows does. */
static void Engine_UnixPath(const char *inPath, char *outPath)
{
    size_t i;
    for (i = 0; inPath != NULL && inPath[i] != '\0' && i + 1 < PATH_SIZE; i++)
        outPath[i] = (inPath[i] == '\\') ? '/' : inPath[i];
    outPath[i] = '\0';
}

static void Engine_Dir(char *outDir)
{
    Dl_info info;
    char path[PATH_SIZE];
    dladdr((void *)Engine_Dir, &info);
    snprintf(path, sizeof(path), "%s", info.dli_fname);
    snprintf(outDir, PATH_SIZE, "%s", dirname(path));
}

static void Engine_BrickDir(char *outDir)
{
    const char *env = getenv("EV3_BRICK_DIR");
    char engineDir[PATH_SIZE];
    if (env != NULL && env[0] != '\0')
    {
        snprintf(outDir, PATH_SIZE, "%s", env);
        return;
    }
    Engine_Dir(engineDir);
    snprintf(outDir, PATH_SIZE, "%s/brick", engineDir);
}

static int Engine_isDir(const char *inPath)
{
    struct stat st;
    return stat(inPath, &st) == 0 && S_ISDIR(st.st_mode);
}

static int Engine_isFile(const char *inPath)
{
    struct stat st;
    return stat(inPath, &st) == 0 && S_ISREG(st.st_mode);
}

static void Engine_MakeDirs(const char *inPath)
{
    char path[PATH_SIZE];
    char *p;
    snprintf(path, sizeof(path), "%s", inPath);
    for (p = path + 1; *p != '\0'; p++)
    {
        if (*p == '/')
        {
            *p = '\0';
            mkdir(path, 0755);
            *p = '/';
        }
    }
    mkdir(path, 0755);
}

/* The brick's folder of this project. */
static void Engine_BrickProjectDir(char *outDir)
{
    char brick[PATH_SIZE];
    Engine_BrickDir(brick);
    snprintf(outDir, PATH_SIZE, "%s/prjs/%s", brick, g_ProjectName);
}

/* A device call: fails while the brick is not open; a brick unplugged while open is closed and the
   extension is asked to disconnect. */
static int Engine_CheckDevice(void)
{
    char brick[PATH_SIZE];
    if (g_isOpen == 0)
        return ERR_DEVICENOTOPEN;
    Engine_BrickDir(brick);
    if (Engine_isDir(brick) == 0)
    {
        g_isOpen = 0;
        if (g_Callback != NULL)
            g_Callback(2);
        return ERR_DEVICENOTOPEN;
    }
    return ERR_OK;
}

/* Runs a command through the shell and keeps what it printed; -1 when it could not start. */
static int Engine_Run(const char *inCommand, S_BuildText *outText, int isLink)
{
    FILE *pipe;
    char line[PATH_SIZE];
    size_t length = 0;
    int status;

    free(outText->m_Text);
    outText->m_Text = NULL;
    outText->m_Errors = 0;
    outText->m_Warnings = 0;

    pipe = popen(inCommand, "r");
    if (pipe == NULL)
        return -1;
    while (fgets(line, sizeof(line), pipe) != NULL)
    {
        size_t n = strlen(line);
        outText->m_Text = realloc(outText->m_Text, length + n + 1);
        memcpy(outText->m_Text + length, line, n + 1);
        length += n;

        /* counted as GCC_Build classifies the lines */
        if (isLink != 0)
        {
            if (strcasestr(line, "undefined") || strcasestr(line, "multiple") || strcasestr(line, "file not recognized"))
                outText->m_Errors++;
        }
        else if (strstr(line, "error:") != NULL)
            outText->m_Errors++;
        else if (strstr(line, "warning:") != NULL)
            outText->m_Warnings++;
    }
    status = pclose(pipe);
    if (status == -1 || (WIFEXITED(status) && WEXITSTATUS(status) == 127))
        return -1;
    return 0;
}

/* A call with a null buffer gives the length and counts and returns 1 when text waits, 3 when
   none does; a call with a buffer copies the text and clears it. */
static int Engine_GetText(S_BuildText *ioText, char *outText, unsigned int *ioLen, unsigned int *outErr, unsigned int *outWarn)
{
    if (ioText->m_Text == NULL || ioText->m_Text[0] == '\0')
    {
        *ioLen = 0;
        *outErr = 0;
        *outWarn = 0;
        return 3;
    }
    *outErr = ioText->m_Errors;
    *outWarn = ioText->m_Warnings;
    if (outText == NULL)
    {
        *ioLen = (unsigned int)strlen(ioText->m_Text) + 1;
        return 1;
    }
    if (*ioLen > 0)
        snprintf(outText, *ioLen, "%s", ioText->m_Text);
    free(ioText->m_Text);
    ioText->m_Text = NULL;
    return 1;
}

static void Engine_ObjectFile(const char *inSrcFile, char *outObject)
{
    char path[PATH_SIZE];
    char *name, *dot;
    Engine_UnixPath(inSrcFile, path);
    name = basename(path);
    dot = strrchr(name, '.');
    if (dot != NULL)
        *dot = '\0';
    snprintf(outObject, PATH_SIZE, "%s/%s.o", g_IntermediateDir, name);
}

static int Engine_RemoveEntry(const char *inPath, const struct stat *inStat, int inFlag, struct FTW *inFtw)
{
    (void)inStat; (void)inFlag; (void)inFtw;
    return remove(inPath);
}

static int Engine_ListEntry(const char *inPath, const struct stat *inStat, int inFlag, struct FTW *inFtw)
{
    (void)inStat; (void)inFtw;
    if (inFlag == FTW_F)
        printf("[Engine] File Explorer: %s\n", inPath);
    return 0;
}

static int Engine_CopyFile(const char *inSrc, const char *inDst)
{
    char buffer[65536];
    size_t n;
    int result = 0;
    struct stat st;
    FILE *src, *dst;

    if (stat(inSrc, &st) != 0 || (src = fopen(inSrc, "rb")) == NULL)
        return -1;
    dst = fopen(inDst, "wb");
    if (dst == NULL)
    {
        fclose(src);
        return -1;
    }
    while ((n = fread(buffer, 1, sizeof(buffer), src)) > 0)
    {
        if (fwrite(buffer, 1, n, dst) != n)
            result = -1;
    }
    fclose(src);
    fclose(dst);
    chmod(inDst, st.st_mode & 0777);
    return result;
}

//==============================================================================================
// Exports
//==============================================================================================
int Exp_Test(void)
{
    return 1;
}

int Exp_BasicSetting(int inTargetDeviceType, void *inHWNDVSMain, Callback_Engine inCallbackFn)
{
    const char *javaHome = getenv("JAVA_HOME");
    (void)inTargetDeviceType; (void)inHWNDVSMain;
    g_Callback = inCallbackFn;
    g_isJavaHome = (javaHome != NULL && javaHome[0] != '\0' && Engine_isDir(javaHome));
    return g_isJavaHome ? ERR_OK : ERR_JAVAINSTALLED;
}

int Exp_SetProjectName(int inTargetDeviceType, const char *inName)
{
    (void)inTargetDeviceType;
    snprintf(g_ProjectName, sizeof(g_ProjectName), "%s", inName);
    return ERR_OK;
}

int Exp_SetProjectDir(int inTargetDeviceType, const char *inDir)
{
    (void)inTargetDeviceType;
    Engine_UnixPath(inDir, g_ProjectDir);
    return ERR_OK;
}

int Exp_Build_SetOutputFile(int inTargetDeviceType, const char *inFileName)
{
    (void)inTargetDeviceType;
    snprintf(g_OutputFile, sizeof(g_OutputFile), "%s", inFileName);
    return ERR_OK;
}

int Exp_Build_SetOutputDir(int inTargetDeviceType, const char *inDir)
{
    (void)inTargetDeviceType;
    Engine_UnixPath(inDir, g_OutputDir);
    Engine_MakeDirs(g_OutputDir);
    return ERR_OK;
}

int Exp_Build_SetIntermediateDir(int inTargetDeviceType, const char *inDir)
{
    (void)inTargetDeviceType;
    Engine_UnixPath(inDir, g_IntermediateDir);
    Engine_MakeDirs(g_IntermediateDir);
    return ERR_OK;
}

int Exp_Build_CompileFile(int inTargetDeviceType, const char *inFileName, int isDebug)
{
    char source[PATH_SIZE], object[PATH_SIZE], engineDir[PATH_SIZE], command[4 * PATH_SIZE];
    char entry[2 * PATH_SIZE + 2];
    const char *dot;
    int isHeader, i;
    (void)inTargetDeviceType;

    if (g_IntermediateDir[0] == '\0' || Engine_isDir(g_IntermediateDir) == 0)
        return ERR_COMPILE_DIR;
    Engine_UnixPath(inFileName, source);
    Engine_ObjectFile(source, object);
    Engine_Dir(engineDir);
    dot = strrchr(source, '.');
    isHeader = (dot != NULL && strcasecmp(dot, ".h") == 0);
    /* a header is checked alone and writes no object */
    snprintf(command, sizeof(command),
             "%s -c '%s' %s%s%s %s -I '%s/TargetDevice/Lego/EV3/API/include' 2>&1",
             (dot != NULL && strcmp(dot, ".c") == 0) ? "gcc" : "g++", source,
             isHeader ? "-fsyntax-only" : "-o '", isHeader ? "" : object, isHeader ? "" : "'",
             isDebug ? "-g -O0" : "-O2", engineDir);
    if (Engine_Run(command, &g_TextCompile, 0) != 0)
        return ERR_COMPILE_PROCESS;
    if (isHeader)
        return ERR_OK;
    snprintf(entry, sizeof(entry), "%s\t%s", g_ProjectName, object);
    for (i = 0; i < g_ObjectCount && strcmp(g_Objects[i], entry) != 0; i++)
        ;
    if (i == g_ObjectCount)
    {
        g_Objects = realloc(g_Objects, (g_ObjectCount + 1) * sizeof(char *));
        g_Objects[g_ObjectCount++] = strdup(entry);
    }
    return ERR_OK;
}

int Exp_Build_GetText_Compile(int inTargetDeviceType, char *outText, unsigned int *ioLen, unsigned int *outErr, unsigned int *outWarn)
{
    (void)inTargetDeviceType;
    return Engine_GetText(&g_TextCompile, outText, ioLen, outErr, outWarn);
}

int Exp_Build_Link(int inTargetDeviceType, int isDebug)
{
    size_t nameLength = strlen(g_ProjectName), length;
    char *command = malloc(4 * PATH_SIZE);
    int i, result = ERR_OK;
    (void)inTargetDeviceType;
    snprintf(command, 4 * PATH_SIZE, "cd '%s' && g++ %s -o '%s/%s'",
             g_IntermediateDir, isDebug ? "-g" : "", g_OutputDir, g_OutputFile);
    for (i = 0; i < g_ObjectCount; i++)
    {
        if (strncmp(g_Objects[i], g_ProjectName, nameLength) != 0 || g_Objects[i][nameLength] != '\t')
            continue;
        length = strlen(command);
        command = realloc(command, length + strlen(g_Objects[i]) + 8);
        sprintf(command + length, " '%s'", g_Objects[i] + nameLength + 1);
    }
    length = strlen(command);
    command = realloc(command, length + 8);
    strcpy(command + length, " 2>&1");
    if (Engine_Run(command, &g_TextLink, 1) != 0)
        result = ERR_LINK_PROCESS;
    free(command);
    return result;
}

int Exp_Build_GetText_Link(int inTargetDeviceType, char *outText, unsigned int *ioLen, unsigned int *outErr, unsigned int *outWarn)
{
    (void)inTargetDeviceType;
    return Engine_GetText(&g_TextLink, outText, ioLen, outErr, outWarn);
}

int Exp_Build_CleanSourceFile(int inTargetDeviceType, const char *inSrcFile)
{
    char object[PATH_SIZE];
    (void)inTargetDeviceType;
    Engine_ObjectFile(inSrcFile, object);
    unlink(object);
    return ERR_OK;
}

int Exp_Build_CleanOutputFile(int inTargetDeviceType)
{
    char program[2 * PATH_SIZE];
    (void)inTargetDeviceType;
    snprintf(program, sizeof(program), "%s/%s", g_OutputDir, g_OutputFile);
    unlink(program);
    return ERR_OK;
}

int Exp_OpenDevice(int inTargetDeviceType)
{
    char brick[PATH_SIZE], card[2 * PATH_SIZE];
    (void)inTargetDeviceType;
    Engine_BrickDir(brick);
    if (Engine_isDir(brick) == 0)
        return ERR_UNKNOWNDEVICE;
    g_isOpen = 1;
    snprintf(card, sizeof(card), "%s/SD_Card", brick);
    return Engine_isDir(card) ? ERR_OK : ERR_OK_NOT_SDCARD;
}

int Exp_CloseDevice(int inTargetDeviceType)
{
    (void)inTargetDeviceType;
    g_isOpen = 0;
    return ERR_OK;
}

int Exp_DownloadFiles_ProjectOutput(int inTargetDeviceType, const char **inFiles, unsigned int inCount)
{
    char program[2 * PATH_SIZE];
    unsigned int i;
    int result = Engine_CheckDevice();
    (void)inTargetDeviceType;

    if (result != ERR_OK)
        return result;
    snprintf(program, sizeof(program), "%s/%s", g_OutputDir, g_OutputFile);
    if (Engine_isFile(program) == 0)
        return ERR_OUTPUTFILE_NOTEXIST;

    g_QueueCount = 0;
    g_QueueDone = 0;
    snprintf(g_Queue[g_QueueCount++], PATH_SIZE, "%s", program);
    for (i = 0; i < inCount && g_QueueCount < MAX_QUEUE; i++)
        Engine_UnixPath(inFiles[i], g_Queue[g_QueueCount++]);
    return ERR_OK;
}

int Exp_GetProgress(int inTargetDeviceType, int inProgressType)
{
    char projectDir[PATH_SIZE], source[PATH_SIZE], target[2 * PATH_SIZE];
    (void)inTargetDeviceType; (void)inProgressType;

    if (g_QueueDone >= g_QueueCount)
        return 100;
    Engine_BrickProjectDir(projectDir);
    Engine_MakeDirs(projectDir);
    snprintf(source, sizeof(source), "%s", g_Queue[g_QueueDone]);
    snprintf(target, sizeof(target), "%s/%s", projectDir, basename(source));
    if (Engine_CopyFile(g_Queue[g_QueueDone], target) != 0)
    {
        g_QueueCount = 0;
        g_QueueDone = 0;
        return ERR_CMD_UPLOADFILE_FAILED;
    }
    g_QueueDone++;
    return g_QueueDone * 100 / g_QueueCount;
}

int Exp_RunApplication(int inTargetDeviceType)
{
    char projectDir[PATH_SIZE], program[2 * PATH_SIZE], output[2 * PATH_SIZE + 8];
    int result = Engine_CheckDevice();
    (void)inTargetDeviceType;

    if (result != ERR_OK)
        return result;
    if (g_isJavaHome == 0)
        return ERR_JAVAINSTALLED;
    Engine_BrickProjectDir(projectDir);
    snprintf(program, sizeof(program), "%s/%s", projectDir, g_OutputFile);
    if (Engine_isFile(program) == 0)
        return ERR_CMD_RUNAPP_FAILED;
    snprintf(output, sizeof(output), "%s.out", program);

    g_AppPid = fork();
    if (g_AppPid < 0)
        return ERR_CMD_RUNAPP_FAILED;
    if (g_AppPid == 0)
    {
        int fd = open(output, O_WRONLY | O_CREAT | O_TRUNC, 0644);
        if (fd >= 0)
        {
            dup2(fd, 1);
            dup2(fd, 2);
        }
        if (chdir(projectDir) == 0)
            execl(program, program, (char *)NULL);
        _exit(127);
    }
    return ERR_OK;
}

int Exp_StopApplication(int inTargetDeviceType)
{
    int result = Engine_CheckDevice();
    (void)inTargetDeviceType;

    if (result != ERR_OK)
        return result;
    if (g_AppPid <= 0 || waitpid(g_AppPid, NULL, WNOHANG) != 0)
    {
        g_AppPid = 0;
        return ERR_CMD_STOPAPP_FAILED;
    }
    kill(g_AppPid, SIGTERM);
    waitpid(g_AppPid, NULL, 0);
    g_AppPid = 0;
    return ERR_OK;
}

int Exp_DeleteApplicationFiles(int inTargetDeviceType)
{
    char projectDir[PATH_SIZE];
    int result = Engine_CheckDevice();
    (void)inTargetDeviceType;

    if (result != ERR_OK)
        return result;
    Engine_BrickProjectDir(projectDir);
    if (g_ProjectName[0] == '\0' || Engine_isDir(projectDir) == 0)
        return ERR_CMD_DELETEAPP_FAILED;
    if (nftw(projectDir, Engine_RemoveEntry, 16, FTW_DEPTH | FTW_PHYS) != 0)
        return ERR_CMD_DELETEAPP_FAILED;
    return ERR_OK;
}

/* The engine's own dialogs, here plain: they print what they would show. */
int Exp_DlgFileExplorer(int inTargetDeviceType)
{
    char brick[PATH_SIZE];
    (void)inTargetDeviceType;

    if (g_isOpen == 0 && g_Callback != NULL)
        g_Callback(1);
    if (Engine_CheckDevice() != ERR_OK)
        return ERR_DLG_FILEEXPLORER_FAILED;
    Engine_BrickDir(brick);
    nftw(brick, Engine_ListEntry, 16, FTW_PHYS);
    fflush(stdout);
    return ERR_OK;
}

int Exp_DlgSettings(int inTargetDeviceType)
{
    char engineDir[PATH_SIZE], path[2 * PATH_SIZE], line[PATH_SIZE];
    FILE *file;
    (void)inTargetDeviceType;

    Engine_Dir(engineDir);
    snprintf(path, sizeof(path), "%s/TargetDevice/Lego/EV3/Lego_EV3.ini", engineDir);
    file = fopen(path, "r");
    if (file == NULL)
        return ERR_DLG_EV3SETTINGS_FAILED;
    while (fgets(line, sizeof(line), file) != NULL)
        printf("[Engine] Settings: %s", line);
    fclose(file);
    fflush(stdout);
    return ERR_OK;
}

int Exp_DocumentationRun(int inTargetDeviceType)
{
    char engineDir[PATH_SIZE], path[2 * PATH_SIZE];
    (void)inTargetDeviceType;

    Engine_Dir(engineDir);
    snprintf(path, sizeof(path), "%s/Documentation/index.html", engineDir);
    if (Engine_isFile(path) == 0)
        return ERR_GENERAL;
    printf("[Engine] Documentation: %s\n", path);
    fflush(stdout);
    return ERR_OK;
}

int Exp_Event_AfterOpenSolution(void)
{
    printf("[Engine] Solution opened\n");
    fflush(stdout);
    return ERR_OK;
}
