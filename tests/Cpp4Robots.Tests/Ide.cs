/*
 * Runs one host session as a child process on a private temporary copy of the example solution,
 * and turns its standard input and output into request and reply calls for the tests. The
 * constructor lays out the temporary folder, starts the host under mono and collects both output
 * streams into one buffer. Send types lines and cuts the reply at a sync mark, and Dispose quits
 * the session and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

/// <summary>
/// One Visual Studio session: the stand-in host, started as Visual Studio starts, on a temporary
/// copy of the example solution, with a temporary brick folder (plugged in, with an SD card).
/// </summary>
sealed class Ide : IDisposable
{
    /// <summary>
    /// This is the root of the copied example. The brick folder, the JAVA_HOME folder and any
    /// engine folder all sit inside it, so Dispose removes them together.
    /// </summary>
    public readonly string m_Dir;
    public readonly string m_Brick;
    private readonly Process m_Process;
    private readonly StringBuilder m_Output = new StringBuilder();
    /// <summary>
    /// Counts the sync marks sent so far; each Send uses the next number, so no earlier mark can be
    /// matched.
    /// </summary>
    private int m_Sync;
    /// <summary>
    /// Marks the position in m_Output up to which replies have already been returned.
    /// </summary>
    private int m_Read;

    public Ide(string inJavaHome = "java", string inEngineIni = null, Action<string> inPrepare = null)
    {
        m_Dir = Path.Combine(Path.GetTempPath(), "ev3test-" + Guid.NewGuid().ToString("N"));
        m_Brick = Path.Combine(m_Dir, "brick");
        Copy(Path.Combine(Repo(), "examples"), m_Dir);
        Directory.CreateDirectory(Path.Combine(m_Brick, "SD_Card"));
        // An empty folder is enough for JAVA_HOME to name a directory that exists.
        Directory.CreateDirectory(Path.Combine(m_Dir, "java"));
        string sEngine = Path.Combine(m_Dir, "engine");
        if (inEngineIni != null)
        {
            // A separate engine folder is made and passed with --engine only when an ini is given;
            // otherwise the host keeps its own folder as the engine folder.
            Directory.CreateDirectory(Path.Combine(sEngine, "TargetDevice/Lego/EV3"));
            File.WriteAllText(Path.Combine(sEngine, "TargetDevice/Lego/EV3/Lego_EV3.ini"), inEngineIni);
        }
        // This runs before the host starts, so the solution opens with the changed sources or
        // projects.
        inPrepare?.Invoke(m_Dir);

        string sBin = AppDomain.CurrentDomain.BaseDirectory;
        ProcessStartInfo sInfo = new ProcessStartInfo("mono", "VisualStudio.exe " + (inEngineIni != null ? "--engine " + sEngine + " " : "") + Path.Combine(m_Dir, "EV3Hello.sln"))
        {
            WorkingDirectory = sBin, UseShellExecute = false,
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        // MONO_IOMAP=all lets Mono resolve backslash and wrongly cased paths, such as the ones the
        // project files contain.
        sInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
        // HOME points into the temp folder, so anything the session writes under its home
        // directory goes away with it.
        sInfo.EnvironmentVariables["HOME"] = m_Dir;
        sInfo.EnvironmentVariables["EV3_BRICK_DIR"] = m_Brick;
        sInfo.EnvironmentVariables["JAVA_HOME"] = (inJavaHome == null) ? "" : Path.Combine(m_Dir, inJavaHome);
        m_Process = Process.Start(sInfo);
        // Both streams append to m_Output under its lock, so stderr text lands among the tagged
        // lines in the order it arrives. A null Data only marks the end of a stream.
        m_Process.OutputDataReceived += (s, e) => { lock (m_Output) { if (e.Data != null) m_Output.AppendLine(e.Data); } };
        m_Process.ErrorDataReceived += (s, e) => { lock (m_Output) { if (e.Data != null) m_Output.AppendLine(e.Data); } };
        m_Process.BeginOutputReadLine();
        m_Process.BeginErrorReadLine();
    }

    public static string Repo()
    {
        string sDir = AppDomain.CurrentDomain.BaseDirectory;
        while (File.Exists(Path.Combine(sDir, "Cpp4Robots.sln")) == false) sDir = Path.GetDirectoryName(sDir);
        return sDir;
    }

    public static void Copy(string inFrom, string inTo)
    {
        Directory.CreateDirectory(inTo);
        foreach (string tmp in Directory.GetFiles(inFrom)) File.Copy(tmp, Path.Combine(inTo, Path.GetFileName(tmp)));
        foreach (string tmp in Directory.GetDirectories(inFrom)) Copy(tmp, Path.Combine(inTo, Path.GetFileName(tmp)));
    }

    /// <summary>Types the lines and returns what the session printed for them.</summary>
    public string Send(params string[] inLines)
    {
        string sMark = "[Host] > #sync" + (++m_Sync);
        foreach (string tmp in inLines) m_Process.StandardInput.WriteLine(tmp);
        // The host echoes each typed line as "[Host] > " plus the line, and runs nothing for lines
        // starting with #. The mark without its 9-character prefix therefore comes back as the
        // full mark, after everything the earlier lines printed on the main thread.
        m_Process.StandardInput.WriteLine(sMark.Substring(9));
        m_Process.StandardInput.Flush();
        DateTime sUntil = DateTime.Now.AddSeconds(60);
        while (DateTime.Now < sUntil)
        {
            lock (m_Output)
            {
                // Only the text after the previous reply is searched; for the third Send, the mark
                // is "[Host] > #sync3".
                string sText = m_Output.ToString(m_Read, m_Output.Length - m_Read);
                int sEnd = sText.IndexOf(sMark);
                if (sEnd >= 0)
                {
                    // Moves past the mark so the next Send starts after it. The newline that ends
                    // the mark line stays at the front of the next reply.
                    m_Read += sEnd + sMark.Length;
                    return sText.Substring(0, sEnd);
                }
            }
            // A host that has exited will never print the mark, so the loop stops and the
            // exception carries the whole output.
            if (m_Process.HasExited) break;
            Thread.Sleep(20);
        }
        lock (m_Output) throw new TimeoutException("No answer to " + string.Join(", ", inLines) + ":\n" + m_Output);
    }

    public void Dispose()
    {
        try
        {
            // quit lets the host wait for its background commands before exiting. Closing stdin
            // also ends its read loop, and the process is killed if it has not exited within 30
            // seconds.
            m_Process.StandardInput.WriteLine("quit");
            m_Process.StandardInput.Close();
            if (m_Process.WaitForExit(30000) == false) m_Process.Kill();
        }
        finally
        {
            // The temp folder is deleted even if shutting down threw.
            Directory.Delete(m_Dir, true);
        }
    }
}
