/*
 * Builds the example project through the compile, build and rebuild menu items, then checks the
 * Build pane lines, the Error List and the files in the solution's Debug folder. A compiled source
 * shows up as its full path after ">  ", which is how these tests tell what a pass recompiled.
 * Each build command is followed by 'wait', so its background output arrives in the same Send.
 */
using System.IO;
using Xunit;

/// <summary>Compile, Build and Rebuild, through the menu commands of a loaded package.</summary>
public class BuildJobTests
{
    [Fact]
    public void CompileActiveDocument_CompilesThatFile()
    {
        using (Ide ide = new Ide())
        {
            // Opening main.cpp makes it the active document, so compile builds only that object:
            // main.o appears and motor.o does not.
            string sOutput = ide.Send("open EV3Hello/source/main.cpp", "compile", "wait");
            Assert.Contains(">  " + Path.Combine(ide.m_Dir, "EV3Hello/source/main.cpp"), sOutput);
            Assert.Contains("========== Compile finished(Errors: 0, Warnings: 0)", sOutput);
            Assert.True(File.Exists(Path.Combine(ide.m_Dir, "Debug/main.o")));
            Assert.False(File.Exists(Path.Combine(ide.m_Dir, "Debug/motor.o")));
        }
    }

    [Fact]
    public void CompileSelectedFile_CompilesOnlyOneSelectedSource()
    {
        using (Ide ide = new Ide())
        {
            // With two sources selected, the command does not start at all.
            Assert.DoesNotContain("Compile started", ide.Send("select EV3Hello/source/main.cpp EV3Hello/source/motor.cpp", "compile-selected", "wait"));
            string sOutput = ide.Send("select EV3Hello/source/motor.cpp", "compile-selected", "wait");
            Assert.Contains("[Status] Compile : " + Path.Combine(ide.m_Dir, "EV3Hello/source/motor.cpp"), sOutput);
            Assert.True(File.Exists(Path.Combine(ide.m_Dir, "Debug/motor.o")));

            // A header is checked, and leaves the objects of the next Build alone.
            ide.Send("build", "wait");
            sOutput = ide.Send("select EV3Hello/source/motor.h", "compile-selected", "wait");
            Assert.Contains("[Status] Compile : " + Path.Combine(ide.m_Dir, "EV3Hello/source/motor.h"), sOutput);
            Assert.Contains("Build finished(Errors: 0, Warnings: 0)", ide.Send("build", "wait"));

            // A selected item whose file is missing on disk is left out.
            File.Delete(Path.Combine(ide.m_Dir, "EV3Hello/source/motor.cpp"));
            // Nothing compiles, so compile-selected drops a missing file rather than passing it
            // on. A build, by contrast, hands such a file to the compiler, as
            // Build_WithCompileError shows.
            Assert.DoesNotContain("Compile started", ide.Send("select EV3Hello/source/motor.cpp", "compile-selected", "wait"));
        }
    }

    [Fact]
    public void Build_CompilesAndLinksTheProgram()
    {
        using (Ide ide = new Ide())
        {
            string sOutput = ide.Send("build", "wait");
            // The status names the project, and the link leaves the executable Debug/EV3Hello in
            // the solution folder.
            Assert.Contains("[Status] Build Lego EV3 Project: EV3Hello", sOutput);
            Assert.Contains("Compile finished(Errors: 0, Warnings: 0)", sOutput);
            Assert.Contains("========== Build finished(Errors: 0, Warnings: 0) ==========", sOutput);
            Assert.True(File.Exists(Path.Combine(ide.m_Dir, "Debug/EV3Hello")));
        }
    }

    [Fact]
    public void Build_CompilesOnlyWhatChanged()
    {
        using (Ide ide = new Ide())
        {
            string sMain = ">  " + Path.Combine(ide.m_Dir, "EV3Hello/source/main.cpp");
            string sMotor = ">  " + Path.Combine(ide.m_Dir, "EV3Hello/source/motor.cpp");
            // The first build compiles everything and sets the baseline that the next build
            // compares against.
            ide.Send("build", "wait");

            // Nothing has changed, so neither source is listed, and the build still finishes
            // without errors.
            string sOutput = ide.Send("build", "wait");
            Assert.DoesNotContain(sMain, sOutput);
            Assert.DoesNotContain(sMotor, sOutput);
            Assert.Contains("Build finished(Errors: 0", sOutput);

            // Changing motor.h recompiles main.cpp but not motor.cpp. The assertions therefore
            // need the dependency check to follow includes, and in this example only main.cpp
            // reaches motor.h.
            File.AppendAllText(Path.Combine(ide.m_Dir, "EV3Hello/source/motor.h"), "int Motor_Stop();\n");
            sOutput = ide.Send("build", "wait");
            Assert.Contains(sMain, sOutput);
            Assert.DoesNotContain(sMotor, sOutput);
        }
    }

    [Fact]
    public void Build_WithCompileError_ListsItAndDoesNotLink()
    {
        using (Ide ide = new Ide(inPrepare: dir => File.AppendAllText(Path.Combine(dir, "EV3Hello/source/motor.cpp"), "int broken( { return 0; }\n")))
        {
            string sOutput = ide.Send("build", "wait");
            Assert.Contains("[ErrorList] Error " + Path.Combine(ide.m_Dir, "EV3Hello/source/motor.cpp") + "(5): error:", sOutput);
            // Any nonzero error count passes, since the exact number depends on how the compiler
            // reacts to the broken line.
            Assert.Matches("Compile finished\\(Errors: [1-9]", sOutput);
            // A failed compile must stop before the link step, so no executable is made.
            Assert.DoesNotContain("Link...", sOutput);
            Assert.False(File.Exists(Path.Combine(ide.m_Dir, "Debug/EV3Hello")));

            // A file with errors compiles again at the next build, though it did not change.
            Assert.Contains(">  " + Path.Combine(ide.m_Dir, "EV3Hello/source/motor.cpp"), ide.Send("build", "wait"));

            // A source missing on disk is an error of the compiler.
            File.Delete(Path.Combine(ide.m_Dir, "EV3Hello/source/main.cpp"));
            // A build passes the deleted source to the compiler, and the compiler's own message
            // reaches the output.
            Assert.Contains("main.cpp: No such file or directory", ide.Send("build", "wait"));
        }
    }

    [Fact]
    public void Rebuild_EmptiesOutputAndCompilesAll()
    {
        using (Ide ide = new Ide())
        {
            ide.Send("build", "wait");
            // No build makes this file, so its removal proves that rebuild empties the Debug
            // folder first.
            File.WriteAllText(Path.Combine(ide.m_Dir, "Debug/stale.txt"), "old");
            string sOutput = ide.Send("rebuild", "wait");
            Assert.Contains(">  " + Path.Combine(ide.m_Dir, "EV3Hello/source/main.cpp"), sOutput);
            Assert.Contains(">  " + Path.Combine(ide.m_Dir, "EV3Hello/source/motor.cpp"), sOutput);
            Assert.Contains("========== Rebuild finished(Errors: 0, Warnings: 0) ==========", sOutput);
            Assert.False(File.Exists(Path.Combine(ide.m_Dir, "Debug/stale.txt")));
            Assert.True(File.Exists(Path.Combine(ide.m_Dir, "Debug/EV3Hello")));

            // A file with errors in a rebuild compiles again at the next build.
            File.AppendAllText(Path.Combine(ide.m_Dir, "EV3Hello/source/motor.cpp"), "int broken( { return 0; }\n");
            ide.Send("rebuild", "wait");
            // The build after the failed rebuild must list motor.cpp again, even though it has not
            // changed since.
            Assert.Contains(">  " + Path.Combine(ide.m_Dir, "EV3Hello/source/motor.cpp"), ide.Send("build", "wait"));
        }
    }
}
