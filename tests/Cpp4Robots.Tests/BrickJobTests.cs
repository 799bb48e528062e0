/*
 * Drives the brick menu commands of a session through Ide.Send, then checks what the host printed
 * and what landed in the brick folder. Each test opens its own Ide on a fresh copy of the example,
 * so built files, brick contents and the connection state start anew every time. Commands that
 * print from a background thread are followed by 'wait', so that their output comes back in the
 * same Send and does not slip into the next one.
 */
using System.IO;
using System.Threading;
using Xunit;

/// <summary>Connect, Download, Run, Stop, Delete and the engine's callback, on the stand-in brick.</summary>
public class BrickJobTests
{
    /// <summary>
    /// Download places the application under prjs/EV3Hello in the brick folder, Run leaves its
    /// output file there and Delete removes the folder.
    /// </summary>
    private static string ProjectOnBrick(Ide ide)
    {
        return Path.Combine(ide.m_Brick, "prjs/EV3Hello");
    }

    [Fact]
    public void ConnectAndDisconnect_SwapTheMenuItems()
    {
        using (Ide ide = new Ide())
        {
            // A new session starts disconnected, so the host finds the Disconnect item hidden or
            // disabled and reports it as unavailable.
            Assert.Contains("[Host] Menu item not available: disconnect", ide.Send("disconnect"));
            // Each item works in only one state, so the second connect and the second disconnect
            // in a row are both reported unavailable.
            string sOutput = ide.Send("connect", "connect", "disconnect", "disconnect");
            Assert.Contains("[Status] Connect to EV3 Brick!", sOutput);
            Assert.Contains("[Host] Menu item not available: connect", sOutput);
            Assert.Contains("[Status] Disconnect from EV3 Brick!", sOutput);
            // EndsWith proves that the last line before the sync mark is the refused second
            // disconnect. Dropping carriage returns keeps the check the same whichever line ending
            // the output uses.
            Assert.EndsWith("[Host] Menu item not available: disconnect\n", sOutput.Replace("\r", ""));
        }
    }

    [Fact]
    public void Connect_Refused_WhenBrickUnpluggedOrWithoutSdCard()
    {
        using (Ide ide = new Ide())
        {
            // With only the SD card folder gone, the brick still connects but shows a warning, and
            // the later disconnect confirms that the connection was made.
            Directory.Delete(Path.Combine(ide.m_Brick, "SD_Card"));
            string sOutput = ide.Send("connect", "disconnect");
            Assert.Contains("[MessageBox] Connect to EV3 Brick!: Warning, SD card is not present", sOutput);
            Assert.Contains("[Status] Disconnect from EV3 Brick!", sOutput);

            // With the whole brick folder gone, the connection is refused, so disconnect stays
            // unavailable, while stop stays enabled and reports that the brick is not connected.
            Directory.Delete(ide.m_Brick, true);
            sOutput = ide.Send("connect", "disconnect", "stop");
            Assert.Contains("[MessageBox] Not Connect to EV3 Brick!: Unknown target device", sOutput);
            Assert.Contains("[Host] Menu item not available: disconnect", sOutput);
            Assert.Contains("[Status] Lego EV3 is not connected!", sOutput);
        }
    }

    [Fact]
    public void Download_PutsProgramAndResourcesOnTheBrick()
    {
        using (Ide ide = new Ide())
        {
            // Nothing has been built yet, so download fails on the missing output file.
            Assert.Contains("[MessageBox] Download Application Error!: Output file not exist", ide.Send("download", "wait"));
            string sOutput = ide.Send("build", "wait", "download", "wait");
            Assert.Contains("[Progress] Downloading... 100/100", sOutput);
            Assert.Contains("[Status] Download OK", sOutput);
            // The program keeps the project's name on the brick, and the resource must arrive with
            // the same text it has in the project.
            Assert.True(File.Exists(Path.Combine(ProjectOnBrick(ide), "EV3Hello")));
            Assert.Equal(File.ReadAllText(Path.Combine(ide.m_Dir, "EV3Hello/hello.rsf")), File.ReadAllText(Path.Combine(ProjectOnBrick(ide), "hello.rsf")));

            // A resource missing on disk fails the download.
            File.Delete(Path.Combine(ide.m_Dir, "EV3Hello/hello.rsf"));
            sOutput = ide.Send("download", "wait");
            Assert.Contains("[MessageBox] Download Application Error!: Command Upload File failed", sOutput);
            Assert.DoesNotContain("Download OK", sOutput);
        }
    }

    [Fact]
    public void Run_StartsTheProgramOnTheBrick()
    {
        using (Ide ide = new Ide())
        {
            // The brick is connected but nothing has been downloaded, so run fails on the brick's
            // side.
            Assert.Contains("[MessageBox] Start Application Error!: Command Run Application failed", ide.Send("connect", "run"));
            Assert.Contains("[Status] Start Application OK", ide.Send("build", "wait", "download", "wait", "run"));
            string sOut = Path.Combine(ProjectOnBrick(ide), "EV3Hello.out");
            // The program's output file may appear or fill only after Run returns, so this polls
            // up to 100 times at 50 ms, about 5 seconds, before reading it.
            for (int i = 0; i < 100 && (File.Exists(sOut) == false || File.ReadAllText(sOut).Length == 0); i++) Thread.Sleep(50);
            Assert.Equal("Hello from EV3, motor speed 100\n", File.ReadAllText(sOut));
        }
    }

    [Fact]
    public void Run_WithoutJavaHome_FailsAsTheWarningSaid()
    {
        // A null inJavaHome gives the session an empty JAVA_HOME, yet build and download still
        // succeed, and only run fails.
        using (Ide ide = new Ide(inJavaHome: null))
        {
            Assert.Contains("[MessageBox] Start Application Error!: Error with Java installation", ide.Send("build", "wait", "download", "wait", "run"));
        }
    }

    [Fact]
    public void Stop_EndsTheRunningProgram()
    {
        // The replaced main.cpp sleeps for 60 seconds, so the program is still running when stop
        // is sent.
        using (Ide ide = new Ide(inPrepare: dir => File.WriteAllText(Path.Combine(dir, "EV3Hello/source/main.cpp"), "#include <unistd.h>\nint main() { sleep(60); return 0; }\n")))
        {
            ide.Send("build", "wait", "download", "wait", "run");
            // The first stop ends the program, and the second finds nothing running and fails.
            string sOutput = ide.Send("stop", "stop");
            Assert.Contains("[Status] Stop Application OK", sOutput);
            Assert.Contains("[MessageBox] Stop Application Error!: Command Stop Application failed", sOutput);
        }
    }

    [Fact]
    public void Delete_RemovesTheApplicationFromTheBrick()
    {
        using (Ide ide = new Ide())
        {
            ide.Send("build", "wait", "download", "wait");
            // The second delete finds no application left on the brick and fails.
            string sOutput = ide.Send("delete", "delete");
            Assert.Contains("[Status] Delete application files OK", sOutput);
            Assert.Contains("[MessageBox] Delete Application Error!: Command Delete Application failed", sOutput);
            Assert.False(Directory.Exists(ProjectOnBrick(ide)));
        }
    }

    [Fact]
    public void EngineCallback_UnpluggedBrickDisconnects()
    {
        using (Ide ide = new Ide())
        {
            ide.Send("connect");
            // The brick folder is removed after connecting, so delete fails with the device not
            // opened. The Disconnect status then comes from the engine's callback, because the
            // disconnect command itself is reported unavailable.
            Directory.Delete(ide.m_Brick, true);
            string sOutput = ide.Send("delete", "disconnect");
            Assert.Contains("[Status] Disconnect from EV3 Brick!", sOutput);
            Assert.Contains("[MessageBox] Delete Application Error!: Target device is not opened", sOutput);
            Assert.Contains("[Host] Menu item not available: disconnect", sOutput);
        }
    }
}
