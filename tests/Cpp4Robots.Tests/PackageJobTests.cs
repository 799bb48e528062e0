/*
 * Checks what the two packages do as the session loads them and opens the solution, along with the
 * engine's explorer, settings and documentation items. The first Send reads the buffer from its
 * start, so the startup lines, including the package load messages, come back with it.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Package loads, solution opening and the engine's dialogs.</summary>
public class PackageJobTests
{
    /// <summary>
    /// The project files hold this path with backslashes, so the counts below escape it as a
    /// literal pattern.
    /// </summary>
    private const string IncludeFolder = @"TargetDevice\Lego\EV3\API\include";

    [Fact]
    public void PackageLoad_Extension_FindsEngineAndAutoconnects()
    {
        // With an empty JAVA_HOME and an engine ini set to AutoConnect = Yes, loading warns about
        // Java and connects without any command.
        using (Ide ide = new Ide(inJavaHome: null, inEngineIni: "[Communication]\nAutoConnect = Yes\n"))
        {
            string sOutput = ide.Send("disconnect");
            Assert.Contains("[MessageBox] Java Home: Failing to find Java Home directory!", sOutput);
            Assert.Contains("[Status] Connect to EV3 Brick!", sOutput);
            Assert.Contains("[Host] Package loaded: Extension2022Package", sOutput);
            // The working disconnect confirms that the automatic connection took place.
            Assert.Contains("[Status] Disconnect from EV3 Brick!", sOutput);
        }
    }

    [Fact]
    public void PackageLoad_ProjectType_Loads()
    {
        using (Ide ide = new Ide())
        {
            // A comment line runs nothing, so this Send returns just the startup output.
            string sOutput = ide.Send("# loaded");
            Assert.Contains("[Host] Package loaded: Extension_LegoEV3ProjectType_22Package", sOutput);
            Assert.Contains("[Host] Package loaded: Extension2022Package", sOutput);
            Assert.DoesNotContain("[MessageBox]", sOutput);
            // Without an ini and with JAVA_HOME set, loading shows no message box and does not
            // connect.
            Assert.DoesNotContain("[Status] Connect to EV3 Brick!", sOutput);
        }
    }

    [Fact]
    public void SolutionOpened_EveryEV3ConfigurationGetsTheIncludeFolderOnce()
    {
        using (Ide ide = new Ide(inPrepare: dir =>
        {
            Directory.CreateDirectory(Path.Combine(dir, "EV3Two"));
            // EV3Two reuses EV3Hello's sources and resource through relative paths.
            string sProject = File.ReadAllText(Path.Combine(dir, "EV3Hello/EV3Hello.vcxproj")).Replace("source\\", "..\\EV3Hello\\source\\").Replace("hello.rsf", "..\\EV3Hello\\hello.rsf");
            // From the Release condition on, only the first lego_ev3 becomes .exe, so EV3Two is
            // expected to keep just one EV3 configuration, Debug.
            int sRelease = sProject.IndexOf("Release|ARM'\">");
            sProject = sProject.Substring(0, sRelease) + new Regex("lego_ev3").Replace(sProject.Substring(sRelease), ".exe", 1);
            File.WriteAllText(Path.Combine(dir, "EV3Two/EV3Two.vcxproj"), sProject);
            // Adds an entry for EV3Two after every EndProject in the solution file.
            File.WriteAllText(Path.Combine(dir, "EV3Hello.sln"), File.ReadAllText(Path.Combine(dir, "EV3Hello.sln")).Replace("EndProject",
                "EndProject\nProject(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"EV3Two\", \"EV3Two\\EV3Two.vcxproj\", \"{6F1B3C2A-4E5D-4A7B-9C8D-1E2F3A4B5C6E}\"\nEndProject"));
        }))
        {
            Assert.Contains("[Engine] Solution opened", ide.Send("# opened"));
            string sHello = File.ReadAllText(Path.Combine(ide.m_Dir, "EV3Hello/EV3Hello.vcxproj"));
            string sTwo = File.ReadAllText(Path.Combine(ide.m_Dir, "EV3Two/EV3Two.vcxproj"));
            // EV3Hello gets the folder in each of its two configurations, and EV3Two gets it once,
            // in Debug's ClCompile AdditionalIncludeDirectories.
            Assert.Equal(2, Regex.Matches(sHello, Regex.Escape(IncludeFolder)).Count);
            Assert.Single(Regex.Matches(sTwo, Regex.Escape(IncludeFolder)));
            Assert.Contains("Condition=\"'$(Configuration)|$(Platform)'=='Debug|ARM'\">\n    <ClCompile>\n      <AdditionalIncludeDirectories>", sTwo.Replace("\r", ""));
        }
    }

    [Fact]
    public void FileExplorer_ConnectsFirstThenListsTheBrick()
    {
        using (Ide ide = new Ide())
        {
            File.WriteAllText(Path.Combine(ide.m_Brick, "SD_Card/song.rsf"), "x");
            // The explorer connects by itself first and then lists the SD card, here showing
            // song.rsf.
            string sOutput = ide.Send("explorer", "disconnect");
            Assert.Contains("[Status] Connect to EV3 Brick!", sOutput);
            Assert.Contains("[Engine] File Explorer: " + Path.Combine(ide.m_Brick, "SD_Card/song.rsf"), sOutput);
            Assert.Contains("[Status] Disconnect from EV3 Brick!", sOutput);

            Directory.Delete(ide.m_Brick, true);
            // Without the brick folder, the explorer's own connect fails, and so does the dialog.
            Assert.Contains("[MessageBox] Dialog File Explorer Error!: Dialog File Explorer failed", ide.Send("explorer"));
        }
    }

    [Fact]
    public void Settings_ShowsTheEngineSettings()
    {
        using (Ide ide = new Ide())
        {
            // No ini was given, so the settings show autoconnect as off.
            Assert.Contains("[Engine] Settings: autoconnect=no", ide.Send("settings"));
        }
    }

    [Fact]
    public void Documentation_OpensTheEnginePage()
    {
        using (Ide ide = new Ide())
        {
            Assert.Matches(@"\[Engine\] Documentation: .*/Documentation/index.html", ide.Send("docs"));
        }
    }
}
