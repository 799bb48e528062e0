/*
 * Declares Win32 helpers from Kernel32 and Shlwapi; Cpp4Robots uses SetDllDirectory so
 * Cpp4Robots_Engine.dll loads from its install directory.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// Class : DLL_Kernel32
/// </summary>
public static class DLL_Kernel32
{
    /// <summary>
    /// The directory applies to the whole process, and each call replaces the one before.
    /// </summary>
    [DllImport("Kernel32.dll")]
    public static extern int SetDllDirectory(String sPathName);

    [DllImport("Kernel32.dll")]
    public static extern int GetPrivateProfileString(String Section, String Key, String Default, StringBuilder RetVal, int Size, String FilePath);
}



/// <summary>
/// Class : DLL_Shlwapi
/// </summary>
public static class DLL_Shlwapi
{
    [DllImport("Shlwapi.dll")]
    public static extern int PathRemoveFileSpec(StringBuilder sPath);

    [DllImport("Shlwapi.dll")]
    public static extern int PathStripPath(StringBuilder sPath);

}
