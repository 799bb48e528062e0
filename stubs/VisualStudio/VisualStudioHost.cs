// Stand-in for Visual Studio 2022, the host that loads the two packages: it constructs and sites
// both, runs their InitializeAsync on the main thread, opens the solution given on its command line
// and runs the menu commands that the user types, one line at a time from standard input. What
// Visual Studio would show is printed, each line tagged with where it appeared: [Output] (Build
// pane), [Status], [Progress], [ErrorList], [MessageBox]; the host's own lines are tagged [Host].
// Input: open FILE, select FILE..., config NAME, one name a menu command, wait, quit; # a comment.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;
using Microsoft.Win32;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Cpp4Robots.Tests")]

static class VisualStudioHost
{
    public static JoinableTaskContext Context;

    private static readonly Guid CommandSet = new Guid("e2970838-e50f-49f4-ab42-6af9616e0ce2");
    private static readonly Dictionary<string, int> Commands = new Dictionary<string, int>
    {
        { "connect", Constant_CommandID.CMD_ID_EV3Connect },
        { "disconnect", Constant_CommandID.CMD_ID_EV3Disconnect },
        { "compile", Constant_CommandID.CMD_ID_EV3CompileOne },
        { "compile-selected", Constant_CommandID.CMD_ID_EV3CompileOne_SolutionMenu },
        { "build", Constant_CommandID.CMD_ID_EV3Build },
        { "rebuild", Constant_CommandID.CMD_ID_EV3Rebuild },
        { "download", Constant_CommandID.CMD_ID_EV3DownloadApp },
        { "run", Constant_CommandID.CMD_ID_EV3RunApp },
        { "stop", Constant_CommandID.CMD_ID_EV3StopApp },
        { "delete", Constant_CommandID.CMD_ID_EV3DeleteApp },
        { "explorer", Constant_CommandID.CMD_ID_EV3DlgFileExplorer },
        { "settings", Constant_CommandID.CMD_ID_EV3Settings },
        { "docs", Constant_CommandID.CMD_ID_EV3Doc },
    };

    private static readonly Dictionary<object, OleMenuCommandService> s_MenuServices = new Dictionary<object, OleMenuCommandService>();
    private static readonly List<Thread> s_Workers = new List<Thread>();
    private static readonly object s_Lock = new object();
    private static IdeSolution s_Solution;
    private static IdeDte s_Dte;
    private static IdeWindows s_Windows;

    public static object GetService(object inPackage, Type inType)
    {
        if (inType == typeof(EnvDTE.DTE) || inType == typeof(SDTE)) return s_Dte;
        if (inType == typeof(SVsSolution)) return s_Solution;
        if (inType == typeof(SVsOutputWindow) || inType == typeof(SVsStatusbar)) return s_Windows;
        if (inType == typeof(IMenuCommandService) && inPackage != null && s_MenuServices.ContainsKey(inPackage)) return s_MenuServices[inPackage];
        return null;
    }

    // Prints what Visual Studio would show. A call from a thread other than the main one is a
    // command running in the background, which 'wait' waits for.
    public static void Print(string inTag, string inText)
    {
        Touch();
        string[] sLines = inText.Replace("\r", "").Split('\n');
        int sCount = (sLines.Length > 1 && sLines[sLines.Length - 1] == string.Empty) ? sLines.Length - 1 : sLines.Length;
        lock (s_Lock)
        {
            for (int i = 0; i < sCount; i++)
            {
                Console.WriteLine("[" + inTag + "] " + sLines[i]);
            }
        }
    }

    public static void Touch()
    {
        if (Context == null || Context.IsOnMainThread == true)
        {
            return;
        }
        lock (s_Lock)
        {
            if (s_Workers.Contains(Thread.CurrentThread) == false)
            {
                s_Workers.Add(Thread.CurrentThread);
            }
        }
    }

    static int Main(string[] args)
    {
        string sEngineDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        string sSolutionFile = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--engine" && i + 1 < args.Length) sEngineDir = Path.GetFullPath(args[++i]);
            else sSolutionFile = Path.GetFullPath(args[i]);
        }
        if (sSolutionFile == null)
        {
            Console.Error.WriteLine("usage: VisualStudio.exe [--engine DIR] SOLUTION.sln");
            return 2;
        }

        // As the engine's installer does: the engine folder, where Set_EngineDir looks first.
        Registry.SetValue(Environment.Is64BitProcess ? @"HKEY_CURRENT_USER\SOFTWARE\Wow6432Node\MeltaRix\Cpp4Robots\Engine"
                                                     : @"HKEY_CURRENT_USER\SOFTWARE\MeltaRix\Cpp4Robots\Engine", "InstallDir", sEngineDir);

        Context = new JoinableTaskContext();
        s_Solution = new IdeSolution();
        s_Dte = new IdeDte(s_Solution);
        s_Windows = new IdeWindows();

        LoadPackage(new Cpp4Robots_Extension.Extension2022Package());
        LoadPackage(new Extension_LegoEV3ProjectType_22.Extension_LegoEV3ProjectType_22Package());

        s_Solution.Open(sSolutionFile);
        Print("Host", "Solution opened: " + sSolutionFile);

        string sLine;
        while ((sLine = Console.ReadLine()) != null)
        {
            string[] sWords = sLine.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (sWords.Length == 0) continue;
            Print("Host", "> " + sLine.Trim());
            if (sWords[0] == "quit") break;
            if (sWords[0].StartsWith("#") == false) RunLine(sWords);
        }
        WaitWorkers();
        return 0;
    }

    private static void LoadPackage(AsyncPackage inPackage)
    {
        s_MenuServices[inPackage] = new OleMenuCommandService(inPackage);
        MethodInfo sInit = typeof(AsyncPackage).GetMethod("InitializeAsync", BindingFlags.Instance | BindingFlags.NonPublic);
        try
        {
            Context.Factory.Run(() => (System.Threading.Tasks.Task)sInit.Invoke(inPackage, new object[] { CancellationToken.None, null }));
            Print("Host", "Package loaded: " + inPackage.GetType().Name);
        }
        catch (Exception ex)
        {
            Exception sInner = (ex is TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
            Print("Host", "Package failed to load: " + inPackage.GetType().Name + ": " + sInner.Message);
        }
    }

    private static void RunLine(string[] inWords)
    {
        switch (inWords[0])
        {
            case "wait":
                WaitWorkers();
                return;
            case "open":
                s_Dte.Open(inWords.Length > 1 ? s_Solution.FindItem(inWords[1]) : null);
                return;
            case "select":
                s_Dte.Select(inWords);
                return;
            case "config":
                if (inWords.Length > 1) IdeProject.ActiveConfiguration = inWords[1];
                return;
        }

        if (Commands.ContainsKey(inWords[0]) == false)
        {
            Print("Host", "Unknown command: " + inWords[0]);
            return;
        }
        CommandID sID = new CommandID(CommandSet, Commands[inWords[0]]);
        foreach (OleMenuCommandService tmp in s_MenuServices.Values)
        {
            MenuCommand sCommand = tmp.FindCommand(sID);
            if (sCommand != null && sCommand.Visible == true && sCommand.Enabled == true)
            {
                sCommand.Invoke();
                return;
            }
        }
        Print("Host", "Menu item not available: " + inWords[0]);
    }

    // Returns once the commands running in the background have finished. Each one reaches the host
    // (the DTE) at its start; a short grace lets a thread just started do so.
    private static void WaitWorkers()
    {
        DateTime sUntil = DateTime.Now.AddSeconds(2);
        while (true)
        {
            Thread sWorker = null;
            lock (s_Lock)
            {
                if (s_Workers.Count > 0) sWorker = s_Workers[0];
            }
            if (sWorker != null)
            {
                sWorker.Join();
                lock (s_Lock) s_Workers.Remove(sWorker);
                sUntil = DateTime.Now.AddMilliseconds(200);
                continue;
            }
            if (DateTime.Now > sUntil) return;
            Thread.Sleep(10);
        }
    }
}
