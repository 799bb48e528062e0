/*
 * Checks two rules that the builds depend on by calling the extension's classes in process. One is
 * C_FileSourceMap's change detection across nested and circular includes. The other is GCC_Build's
 * parsing of compiler lines into file, line, text and error type.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

/// <summary>The rules that Build and the Error List rest on, through the extension's own classes.</summary>
public class RuleTests
{
    /// <summary>
    /// Fills a C_File for a file on disk with its name, path, type from the name, size and hash.
    /// </summary>
    private static C_File Scan(string inPath)
    {
        C_File sFile = new C_File();
        sFile.m_Name = Path.GetFileName(inPath);
        sFile.m_PathName = inPath;
        sFile.m_Type = C_File.Get_FileType(sFile.m_Name);
        sFile.m_Size = new FileInfo(inPath).Length;
        sFile.Set_Hash();
        return sFile;
    }

    /// <summary>
    /// Runs one pass: it clears the solution-folder file info, takes a new mark and asks the map
    /// whether the freshly scanned file has changed.
    /// </summary>
    private static bool Pass(C_FileSourceMap inMap, int inMark, string inPath)
    {
        C_Utils_Directory.Clear_FileInfo_SolutionDir();
        inMap.SetCurrentMark(inMark);
        return inMap.isFileChanged(Scan(inPath), true);
    }

    [Fact]
    public void SourceMap_ReportsChangesThroughIncludes()
    {
        string sDir = Path.Combine(Path.GetTempPath(), "ev3map-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(sDir);
        // a.h and b.h include each other, so both change detection and include listing must stop
        // at files they have already seen.
        string sMain = Path.Combine(sDir, "main.cpp"), sA = Path.Combine(sDir, "a.h"), sB = Path.Combine(sDir, "b.h");
        File.WriteAllText(sMain, "#include \"a.h\"\nint main() { return 0; }\n");
        File.WriteAllText(sA, "#include \"b.h\"\n");
        File.WriteAllText(sB, "#include \"a.h\"\n");
        // m_SolutionDir is static and shared, so it is pointed at the temp folder here and
        // restored in the finally block.
        string sSolutionDir = C_File.m_SolutionDir;
        C_File.m_SolutionDir = sDir;
        try
        {
            C_FileSourceMap sMap = new C_FileSourceMap();
            Assert.True(Pass(sMap, 1, sMain));             // new file
            Assert.False(Pass(sMap, 2, sMain));            // unchanged, includes a.h and b.h that include each other
            File.AppendAllText(sB, "int b;\n");
            Assert.True(Pass(sMap, 3, sMain));             // a header that it includes through a.h changed
            Assert.False(Pass(sMap, 4, sMain));

            List<C_File> sIncludes = new List<C_File>();
            // The include list comes back in order, a.h then b.h, and each appears once despite
            // the cycle.
            Assert.True(Scan(sMain).Get_IncludeFiles(ref sIncludes, true));
            Assert.Equal(new[] { sA, sB }, sIncludes.ConvertAll(f => f.m_PathName));
        }
        finally
        {
            C_File.m_SolutionDir = sSolutionDir;
            Directory.Delete(sDir, true);
        }
    }

    [Fact]
    public void GccCompileLine_GivesFileLineAndText()
    {
        // Each case gives a compiler line, then the expected file, line and text. The text keeps
        // its leading space, the column is dropped, and the colon of a drive letter stays in the
        // file name.
        string[][] sCases =
        {
            new[] { "../source/Main.cpp:71:36: error: expected expression", "../source/Main.cpp", "71", " error: expected expression" },
            new[] { "filename:88: warning: 'Wait_Ready_Output' defined but not used", "filename", "88", " warning: 'Wait_Ready_Output' defined but not used" },
            new[] { @"C:\src\Main.cpp:79:60: error: no matching function", @"C:\src\Main.cpp", "79", " error: no matching function" },
        };
        foreach (string[] tmp in sCases)
        {
            string sFile = null, sText = null;
            uint sLine = 0;
            GCC_Build.E_ErrorType sType = GCC_Build.E_ErrorType.Err_Type_None;
            Assert.True(GCC_Build.Output_ParseString_Compile(tmp[0], ref sFile, ref sLine, ref sText, ref sType));
            Assert.Equal(new[] { tmp[1], tmp[2], tmp[3] }, new[] { sFile, sLine.ToString(), sText });
            // The type is Warning when the text contains "warning", and Error otherwise.
            Assert.Equal(tmp[3].Contains("warning") ? GCC_Build.E_ErrorType.Err_Type_Warning : GCC_Build.E_ErrorType.Err_Type_Error, sType);
        }
        string sNone = null, sNoText = null;
        uint sNoLine = 0;
        GCC_Build.E_ErrorType sNoType = GCC_Build.E_ErrorType.Err_Type_None;
        // A line with no line number after the file name is not taken as a compile message.
        Assert.False(GCC_Build.Output_ParseString_Compile("cc1plus: error: bad option", ref sNone, ref sNoLine, ref sNoText, ref sNoType));
    }
}
