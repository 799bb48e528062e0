/*
 * Declares the P/Invoke entry points of Cpp4Robots_Engine.dll: an engine probe, build paths,
 * compile and link with their result text, device open and close, download, run, stop and delete
 * of the application, progress queries and engine dialogs. The DLL is found by name on the first
 * call, so Cpp4Robots sets the search directory with SetDllDirectory before it calls Exp_Test. If
 * that load fails, the call throws and Cpp4Robots asks for the install path. Every call except
 * Exp_Test and Exp_Event_AfterOpenSolution takes a value from Constant_TargetDeviceType. With no
 * CharSet given, string parameters marshal as ANSI and bool as a 4-byte Win32 BOOL.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Class: DLL_Cpp4Robots
/// </summary>
public static class DLL_Cpp4Robots
{
    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern bool Exp_Test();
    
    /// <summary>
    /// The engine can call inCallbackFn with a Constant_CallbackType value; the caller must keep a
    /// reference to the delegate for as long as the engine may call it.
    /// </summary>
    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_BasicSetting(
                                    int inTargetDeviceType,
                                    nint inHWNDVSMain,
                                    Callback_Engine inCallbackFn);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_OpenDevice(int inTargetDeviceType);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_CloseDevice(int inTargetDeviceType);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_Build_CompileFile(int inTargetDeviceType, string inFileName, bool isDebug);

    /// <summary>
    /// outText is filled by the engine, and the ref parameters let it write values back to the
    /// caller.
    /// </summary>
    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_Build_GetText_Compile(int inTargetDeviceType,
                                    StringBuilder outText, ref uint outTextLen, ref uint outErr, ref uint outWarn);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_Build_Link(int inTargetDeviceType, bool isDebug);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_Build_GetText_Link(int inTargetDeviceType,
                                    StringBuilder outText, ref uint outTextLen, ref uint outErr, ref uint outWarn);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_SetProjectDir(int inTargetDeviceType, string inDir);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_SetProjectName(int inTargetDeviceType, string inName);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_Build_SetOutputDir(int inTargetDeviceType, string inDir);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_Build_SetOutputFile(int inTargetDeviceType, string inFileName);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_Build_SetIntermediateDir(int inTargetDeviceType, string inDir);

    /// <summary>
    /// inFiles marshals as an array of ANSI string pointers, and inCount passes its length.
    /// </summary>
    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_DownloadFiles_ProjectOutput(int inTargetDeviceType, string[] inFiles, uint inCount);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_RunApplication(int inTargetDeviceType);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_StopApplication(int inTargetDeviceType);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_Build_CleanSourceFile(int inTargetDeviceType, string inSrcFile);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_Build_CleanOutputFile(int inTargetDeviceType);

    /// <summary>
    /// inProgressType takes a Constant_ProgressType value.
    /// </summary>
    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_GetProgress(int inTargetDeviceType, int inProgressType);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_DeleteApplicationFiles(int inTargetDeviceType);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_DocumentationRun(int inTargetDeviceType);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_DlgFileExplorer(int inTargetDeviceType);

    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_DlgSettings(int inTargetDeviceType);

    /// <summary>
    /// Cpp4Robots calls this from OnAfterOpenSolution, before it adds the include paths to the
    /// projects.
    /// </summary>
    [DllImport(@"Cpp4Robots_Engine.dll")]
    public static extern int Exp_Event_AfterOpenSolution();
}
