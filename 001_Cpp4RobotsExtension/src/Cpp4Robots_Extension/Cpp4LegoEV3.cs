/*
 * Drives a Lego EV3 brick from Visual Studio menu commands through a native engine reached via
 * DLL_Cpp4Robots: connecting and disconnecting, compiling one file, building changed sources or
 * rebuilding all of them, downloading resource files, and running, stopping or deleting the
 * application on the brick. The public *_Callback methods are the entry points; each first runs
 * the one-time basic setting and then drops the command while m_isWorking is set. Compile, build,
 * rebuild and download run on a new thread and clear m_isWorking when they finish. Every project
 * command first calls Set_ProjectParam, which picks the project and hands its name, directories
 * and output file to the engine. Compiler and linker text is pulled from the engine piece by piece
 * into the Output window and the Error List, and a per-project C_FileSourceMap records compiled
 * files so a later Build compiles only the files it reports as changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using EnvDTE80;

namespace Cpp4Robots_Extension
{
    /// <summary>
    /// Holds the connection state, the chosen project and the per-project source maps for one EV3
    /// target. The setters must run before Init or any callback, because those dereference m_Parent
    /// and the menu commands without null checks.
    /// </summary>
    class Cpp4LegoEV3
    {
        /// <summary>
        /// Chooses how RebuildProject labels its status and output text, and whether it first
        /// deletes object files and records every compiled file in the source map. BuildType_None
        /// gives empty labels and plain "Error!" captions.
        /// </summary>
        public enum E_BuildType : int
        {
            BuildType_None = 0,
            BuildType_Rebuild = 1,
            BuildType_Build = 2
        };

        // EV3 Variable
        private AsyncPackage m_Package;
        /// <summary>
        /// Supplies the engine directory used by Init and the main window handle passed in
        /// Call_BasicSetting.
        /// </summary>
        private Cpp4Robots m_Parent;
        /// <summary>
        /// May start as null; Set_Project then fetches it from the SDTE global service the first
        /// time a project is needed.
        /// </summary>
        private DTE m_DTE;
        /// <summary>
        /// Source of the solution directory and of the files selected in Solution Explorer. While
        /// it is null the solution directory is not filled and the solution-menu compile stops with
        /// "Solution Error!".
        /// </summary>
        private Solution m_Solution;
        /// <summary>
        /// Chosen again on every Set_Project call, so a change of active project between commands
        /// is picked up.
        /// </summary>
        private Project m_Project;
        /// <summary>
        /// Last project name the engine accepted. It decides whether the name and directory are
        /// sent again, and it is the key into m_SrcFiles for every map access.
        /// </summary>
        private string m_CurrentProjectName;

        // Output Window
        private Window_Output m_Wnd_Output;
        private Window_StatusBar m_Wnd_StatusBar;
        /// <summary>
        /// Receives the compiler and linker text parsed by Write_GCCBuild, so build messages show
        /// up as Error List entries.
        /// </summary>
        private Window_ErrorList m_Wnd_ErrorList;

        // Menu command
        private System.ComponentModel.Design.MenuCommand m_Cmd_Connect;
        /// <summary>
        /// The two commands are swapped by switch_MenuCmdButton so that only one of them is visible
        /// and enabled at a time.
        /// </summary>
        private System.ComponentModel.Design.MenuCommand m_Cmd_Disconnect;

        // Event
        private bool m_isCall_BasicSetting;
        /// <summary>
        /// Set only by a successful connect and cleared by a successful disconnect or a failed
        /// connect; download, run and delete connect first while it is false.
        /// </summary>
        private bool m_isConnect;
        /// <summary>
        /// Busy flag for worker threads. Each threaded callback sets it before starting its thread,
        /// and every exit path of the worker methods clears it.
        /// </summary>
        private bool m_isWorking;
        /// <summary>
        /// One source map per project, keyed by project name. Set_ProjectParam adds the entry, and
        /// all later code indexes it with m_CurrentProjectName without a check.
        /// </summary>
        private SortedDictionary<String, C_FileSourceMap> m_SrcFiles;
        /// <summary>
        /// The delegate handed to the engine in Exp_BasicSetting. Keeping it in a field keeps it
        /// referenced as long as this object lives.
        /// </summary>
        private Callback_Engine m_EventEngine;

        //
        // Constructor
        //
        public Cpp4LegoEV3(AsyncPackage package, Window_Output wndOutput, Window_StatusBar wndStatusBar, Window_ErrorList wndErrList)
        {
            // Each required argument is checked in turn; a null throws ArgumentNullException whose
            // text names this class and the missing window or package.
            if (package == null) throw new ArgumentNullException("Cpp4LegoEV3:Package");
            m_Package = package;

            if (wndOutput == null) throw new ArgumentNullException("Cpp4LegoEV3:Window_Output");
            m_Wnd_Output = wndOutput;

            if (wndStatusBar == null) throw new ArgumentNullException("Cpp4LegoEV3:Window_StatusBar");
            m_Wnd_StatusBar = wndStatusBar;

            if (wndErrList == null) throw new ArgumentNullException("Cpp4LegoEV3:Window_ErrorList");
            m_Wnd_ErrorList = wndErrList;

            m_SrcFiles = new SortedDictionary<String, C_FileSourceMap>();
            // The callback wraps Event_Engine_LegoEV3, so engine requests to connect or disconnect
            // run the same code as the menu commands.
            m_EventEngine = new Callback_Engine(this.Event_Engine_LegoEV3);
        }
        /// <summary>
        /// Parent, DTE, solution and the two menu commands are not constructor arguments; they are
        /// injected through these setters afterward.
        /// </summary>
        public void Set_Parent(Cpp4Robots inParent)
        {
            this.m_Parent = inParent;
        }
        public void Set_DTE(DTE inDTE)
        {
            this.m_DTE = inDTE;
        }
        public void Set_Solution(Solution inSln)
        {
            this.m_Solution = inSln;
        }
        public void Set_Cmd_Connect(System.ComponentModel.Design.MenuCommand inMenuCmd)
        {
            this.m_Cmd_Connect = inMenuCmd;
        }
        public void Set_Cmd_Disconnect(System.ComponentModel.Design.MenuCommand inMenuCmd)
        {
            this.m_Cmd_Disconnect = inMenuCmd;

        }

        /// <summary>
        /// Performs the basic setting, then reads the autoconnect key in the communication section
        /// of Lego_EV3.ini under the engine directory, and connects at once when the value starts
        /// with y or Y.
        /// </summary>
        public void Init()
        {
            Call_BasicSetting();

            // The path is the engine directory joined with a fixed relative path; the engine
            // directory is expected to have no trailing separator because a backslash is added
            // here.
            String iniFilePath = m_Parent.Get_Cpp4RobotsEngine_Dir() + "\\TargetDevice\\Lego\\EV3\\Lego_EV3.ini";

            StringBuilder sb = new StringBuilder(255);
            // GetPrivateProfileString returns the number of characters copied, which is 0 for a
            // missing key or an empty value, so the first character is only read when at least one
            // exists.
            if (DLL_Kernel32.GetPrivateProfileString("communication", "autoconnect", "", sb, 255, iniFilePath) > 0)
            {
                String sbStr = sb.ToString();

                // Only the first letter counts: "yes" or "Y" connects, while "no", "1" or "true"
                // do not.
                if ((sbStr[0] == 'y') || (sbStr[0] == 'Y'))
                {
                    cmd_Connect();
                }
            }
        }

        /// <summary>
        /// The package doubles as the service provider every message box in this class needs.
        /// </summary>
        private IServiceProvider ServiceProvider
        {
            get { return m_Package; }
        }

        /// <summary>
        /// Puts the menu in line with m_isConnect: when connected only Disconnect is shown and
        /// enabled, otherwise only Connect.
        /// </summary>
        private void switch_MenuCmdButton()
        {
            if (m_isConnect)
            {
                m_Cmd_Connect.Enabled = false;
                m_Cmd_Connect.Visible = false;
                m_Cmd_Disconnect.Enabled = true;
                m_Cmd_Disconnect.Visible = true;
            }
            else
            {
                m_Cmd_Connect.Enabled = true;
                m_Cmd_Connect.Visible = true;
                m_Cmd_Disconnect.Enabled = false;
                m_Cmd_Disconnect.Visible = false;
            }
        }

        /// <summary>
        /// The native engine calls back to request a connect or a disconnect. Other values are
        /// ignored.
        /// </summary>
        private void Event_Engine_LegoEV3(int inCallbackType)
        {
           // Any other callback value falls through the switch and is ignored.
           switch (inCallbackType)
           {
                case Constant_CallbackType.E_CallbackType_Device_LegoEV3_Connect:
                    cmd_Connect();
                    break;
                case Constant_CallbackType.E_CallbackType_Device_LegoEV3_Disconnect:
                    cmd_Disconnect();
                    break;          
           }
        }

        /// <summary>
        /// Registers the EV3 target type, the main Visual Studio window handle and the callback
        /// with the engine once. The flag is cleared again by a successful disconnect, so the next
        /// command after that registers anew.
        /// </summary>
        private void Call_BasicSetting()
        {
            if (m_isCall_BasicSetting) { return; }

            // The main window handle comes from the parent, so Set_Parent must have run before the
            // first call.
            int result = DLL_Cpp4Robots.Exp_BasicSetting(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, m_Parent.Get_HWND_VisualStudio_Main(), m_EventEngine);
            // The setup still counts as done after a Java installation error. The user is only
            // warned, and later commands do not retry.
            if (result == Constant_Error.ERR_JAVAINSTALLED)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Failing to find Java Home directory!\nIt will not be able run application directly from EV3 Brick!\nIf Java is installed, set Java Home directory from menu Settings",
                    "Java Home",
                    OLEMSGICON.OLEMSGICON_WARNING,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
            }

            // Any other result is not checked, and the flag is set anyway.
            m_isCall_BasicSetting = true;
        }

        /// <summary>
        /// Chooses the first active solution project, or the first project of the solution when
        /// none is active. Returns false only when no DTE can be obtained or the solution has no
        /// projects.
        /// </summary>
        private bool Set_Project()
        {
            if (null == m_DTE)
            {
                // Fetched through the global service provider only when no DTE was injected; a
                // failed lookup ends the search with false.
                m_DTE = Package.GetGlobalService(typeof(SDTE)) as EnvDTE.DTE;
                if (null == m_DTE) { return false; }
            }

            try
            {
                // If ActiveSolutionProjects is not an Array, the cast yields null and array.Length
                // throws, which the catch below turns into the same fallback to the first project.
                Array array = m_DTE.ActiveSolutionProjects as Array;

                if (array.Length == 0)
                {
                    Projects projects = m_DTE.Solution.Projects;
                    if (projects.Count == 0) { return false; }

                    // EnvDTE collections count from 1, so Item(1) is the first project in the
                    // solution.
                    m_Project = projects.Item(1);
                }
                else
                {
                    m_Project = array.GetValue(0) as Project;
                }
            }
            catch(Exception)
            {
                // Same fallback as the empty-array case, used when reading the active projects
                // throws.
                Projects projects = m_DTE.Solution.Projects;
                if (projects.Count == 0) { return false; }

                m_Project = projects.Item(1);
            }

            // The static solution directory in C_File is filled once, and only when a solution was
            // injected; later calls leave it as it is.
            if ((null == C_File.m_SolutionDir) && (m_Solution != null))
            {
                m_Solution.GetInfo(out C_File.m_SolutionDir);
            }

            return true;
        }

        /// <summary>
        /// Resolves the project and hands its parameters to the engine. Name and project directory
        /// are sent only when the project changed; output directory, intermediate directory and
        /// output file are sent on every call.
        /// </summary>
        private bool Set_ProjectParam()
        {
            if (!Set_Project()) { return false; }

            if (m_CurrentProjectName != m_Project.Name)
            {
                StringBuilder sb;

                // If the engine rejects the name or the directory, m_CurrentProjectName keeps its
                // old value, so the next call tries both again.
                if (DLL_Cpp4Robots.Exp_SetProjectName(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, m_Project.Name) != 0) { return false; }

                sb = new StringBuilder(m_Project.FullName);
                // PathRemoveFileSpec strips the file name from the project file path in place,
                // e.g. dir\App\App.vcxproj becomes dir\App, which is the directory sent to the
                // engine.
                DLL_Shlwapi.PathRemoveFileSpec(sb);
                if (DLL_Cpp4Robots.Exp_SetProjectDir(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, sb.ToString()) != 0) { return false; }

                m_CurrentProjectName = m_Project.Name;
            }
            String tmp_ProjectDir = m_Project.Properties.Item("ProjectDirectory").Value.ToString();
            // The output folder is one level above the project directory, named after the active
            // configuration: for a project directory ending in App\ and configuration Debug the
            // path is App\..\Debug.
            String tmp_OutDir = tmp_ProjectDir + @"..\" + m_Project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            // Output and intermediate files share one folder, and the results of these three
            // engine calls are not checked.
            DLL_Cpp4Robots.Exp_Build_SetOutputDir(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, tmp_OutDir);
            DLL_Cpp4Robots.Exp_Build_SetIntermediateDir(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, tmp_OutDir);
            DLL_Cpp4Robots.Exp_Build_SetOutputFile(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, m_Project.Name);

            // Creates the map entry on first use of a project name, so later code can index
            // m_SrcFiles[m_CurrentProjectName] directly.
            if (!m_SrcFiles.ContainsKey(m_CurrentProjectName)) { m_SrcFiles.Add(m_CurrentProjectName, new C_FileSourceMap()); }

            return true;
        }

        /// <summary>
        /// Opens the device through the engine and updates the menu and status bar. Returns true
        /// when the brick is now connected or was already open, false on any failure or exception.
        /// </summary>
        private bool cmd_Connect()
        {
            int result = 0;

            try
            {
                // An exception from the engine call shows an internal error and returns false,
                // leaving m_isConnect and the menu as they were.
                result = DLL_Cpp4Robots.Exp_OpenDevice(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3);
            }
            catch(Exception)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error!",
                    "Connect to EV3 Brick!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                return false;
            }

            // OK and the missing SD card warning both count as connected. The warning also shows
            // its error text after the buttons have switched.
            if ((result == Constant_Error.ERR_OK) || (result == Constant_Error.ERR_OK_NOT_SDCARD))
                {
                    m_Wnd_StatusBar.Write("Connect to EV3 Brick!", true);

                    m_isConnect = true;
                    this.switch_MenuCmdButton();

                    if (result == Constant_Error.ERR_OK_NOT_SDCARD)
                    {
                        VsShellUtilities.ShowMessageBox(
                            this.ServiceProvider,
                            Constant_Error.GetErrorText(result),
                            "Connect to EV3 Brick!",
                            OLEMSGICON.OLEMSGICON_WARNING,
                            OLEMSGBUTTON.OLEMSGBUTTON_OK,
                            OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                    }
                    return true;
                }
          
           // A device already opened returns success without changing m_isConnect or the menu
           // buttons.
           if (result == Constant_Error.ERR_DLG_BTDEVICES_OPENED)
           {
                return true;
           }

            // Every other result is a failed connect: the status bar and a message box report the
            // engine's error text, and m_isConnect is cleared while the menu buttons are left
            // unchanged.
            m_Wnd_StatusBar.Write("Not Connect to EV3 Brick!", true);
            VsShellUtilities.ShowMessageBox(
                this.ServiceProvider,
                Constant_Error.GetErrorText(result),
                "Not Connect to EV3 Brick!",
                OLEMSGICON.OLEMSGICON_CRITICAL,
                OLEMSGBUTTON.OLEMSGBUTTON_OK,
                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_SECOND);
            m_isConnect = false;
 
            return false;
        }

        /// <summary>
        /// Closes the device through the engine, where 0 means success. An exception shows an
        /// internal error and returns false without changing any state.
        /// </summary>
        private bool cmd_Disconnect()
        {
            int result = 0;

            try
            {
                result = DLL_Cpp4Robots.Exp_CloseDevice(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3);
            }
            catch(Exception)
            {
                VsShellUtilities.ShowMessageBox(
                this.ServiceProvider,
                "Internal Error!",
                "Disconnect from EV3 Brick!",
                OLEMSGICON.OLEMSGICON_CRITICAL,
                OLEMSGBUTTON.OLEMSGBUTTON_OK,
                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                return false;
            }

            if (result == 0)
            {
                 m_Wnd_StatusBar.Write("Disconnect from EV3 Brick!", true);

                // The menu is switched back to Connect only after the engine confirmed the close.
                m_isConnect = false;
                this.switch_MenuCmdButton();
                // Clearing the flag makes the next command call Exp_BasicSetting again before it
                // runs.
                m_isCall_BasicSetting = false;

                return true;
            }
            // A failed close leaves m_isConnect and the menu untouched, so the brick still counts
            // as connected.
            m_Wnd_StatusBar.Write("Not Disconnect from EV3 Brick!", true);
            VsShellUtilities.ShowMessageBox(
                this.ServiceProvider,
                Constant_Error.GetErrorText(result),
                "Not Disconnect from EV3 Brick!",
                OLEMSGICON.OLEMSGICON_CRITICAL,
                OLEMSGBUTTON.OLEMSGBUTTON_OK,
                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

            return false;
        }

        /// <summary>
        /// Toggles on m_isConnect alone, so a single menu command serves both connect and
        /// disconnect.
        /// </summary>
        private bool cmd_ConnectAndDisconnect()
        {
            if (!m_isConnect)
            {
                return this.cmd_Connect();
            }
            else
            {
                return this.cmd_Disconnect();
            }
        }

        /// <summary>
        /// Compiles one file through the engine, writes a header, the compiler text and a summary
        /// to the Output window, and records the file and its includes in the current project's
        /// map. It relies on Set_ProjectParam having set m_Project and m_CurrentProjectName, and
        /// clears m_isWorking on every exit.
        /// </summary>
        private void CompileFile(String inSrcFile, bool isDebug)
        {
            int result;
            uint totalErrors = 0;
            uint totalWarnings = 0;
            String tmpStr;

            m_Wnd_StatusBar.Write("Compile : " + inSrcFile, true);

            // The configuration name here only labels the header; the engine receives isDebug
            // directly.
            String tmpConfig = "Release";
            if (isDebug)
            {
                tmpConfig = "Debug";
            }

            m_Wnd_Output.Show();
            // Example header: "------ Compile started(05.03.2024 14:02:11): Project: App,
            // Configuration: Debug ------" followed by an empty line.
            tmpStr = "------ Compile started("
                    + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")
                    + "): Project: " + m_Project.Name
                    + ", Configuration: " + tmpConfig
                    + " ------" + "\r\n\r\n";

            m_Wnd_Output.Write(tmpStr, true);

            tmpStr = ">  " + inSrcFile + "\r\n";
            m_Wnd_Output.Write(tmpStr, false);
            try
            {
                result = DLL_Cpp4Robots.Exp_Build_CompileFile(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, inSrcFile, isDebug);
            }
            catch(Exception)
            {
                m_Wnd_Output.Write("Compile Internal Error!", false);

                VsShellUtilities.ShowMessageBox(
                this.ServiceProvider,
                "Internal Error!",
                "Compile Error!",
                OLEMSGICON.OLEMSGICON_CRITICAL,
                OLEMSGBUTTON.OLEMSGBUTTON_OK,
                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                m_isWorking = false;
                return;
            }

            // A negative result is an engine error code, shown as text by
            // Constant_Error.GetErrorText; nothing is recorded in the source map in that case.
            if (result < 0)
            {
                m_Wnd_Output.Write("Compile Error!", false);
                
                VsShellUtilities.ShowMessageBox(
                this.ServiceProvider,
                Constant_Error.GetErrorText(result),
                "Compile Error!",
                OLEMSGICON.OLEMSGICON_CRITICAL,
                OLEMSGBUTTON.OLEMSGBUTTON_OK,
                OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                
                m_isWorking = false;
                return;
            }

            // The Error List is emptied before this compile's messages are parsed into it.
            m_Wnd_ErrorList.Clear();

            // Pulls compiler text in rounds. Each round first probes with a null buffer to learn
            // the text length and the counts; 0 or 1 means text is waiting, 2 or 3 means none, and
            // 1 or 3 ends the loop. A sequence 0, 2, 1 prints two pieces of text and then stops;
            // any other value aborts with an error.
            while (true)
            {
                uint msgLen = 0;
                uint errors = 0;
                uint warnings = 0;

                try
                {
                    result = DLL_Cpp4Robots.Exp_Build_GetText_Compile(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, null, ref msgLen, ref errors, ref warnings);
                }
                catch (Exception)
                {
                    m_Wnd_Output.Write("Compile Internal Error!", false);

                    VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error!",
                    "Compile Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                    m_isWorking = false;
                    return;
                }

                // Counts are summed from the probe call only; the second call with a buffer writes
                // into the same locals but those values are not added.
                if (result >= 0)
                {
                    totalErrors += errors;
                    totalWarnings += warnings;
                }
                  
                if (result == 0 || result == 1)
                {
                    // The buffer capacity is the length reported by the probe; the second call
                    // then copies the text into it.
                    StringBuilder build_msg = new StringBuilder((int)msgLen);

                    try
                    {
                        DLL_Cpp4Robots.Exp_Build_GetText_Compile(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, build_msg, ref msgLen, ref errors, ref warnings);
                    }
                    catch(Exception)
                    {
                        m_Wnd_Output.Write("Compile Internal Error!", false);

                        VsShellUtilities.ShowMessageBox(
                        this.ServiceProvider,
                        "Internal Error",
                        "Compile Error!",
                        OLEMSGICON.OLEMSGICON_CRITICAL,
                        OLEMSGBUTTON.OLEMSGBUTTON_OK,
                        OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                        m_isWorking = false;
                        return;
                    }
    
                    m_Wnd_Output.Write(build_msg.ToString() + "\r\n", false);

                    // Compiler text is passed with false as the second argument, while the link
                    // text in RebuildProject passes true.
                    m_Wnd_ErrorList.Write_GCCBuild(build_msg.ToString(), false, false);
                }
                else if (result != 2 && result != 3)
                {
                    m_Wnd_Output.Write("Compile Error!", false);
                    
                    VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    Constant_Error.GetErrorText(result),
                    "Compile Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                    m_isWorking = false;
                    return;
                }

                if (result == 1 || result == 3)
                {
                    break;
                }
            }

            /* Clean File */
            C_File tmpFile = new C_File();
            // After the loop the file is recorded with mark 0 and isChange false, whatever error
            // count the compiler reported.
            tmpFile.m_Name = Path.GetFileName(inSrcFile);
            tmpFile.m_PathName = inSrcFile;
            tmpFile.m_Type = C_File.Get_FileType(tmpFile.m_Name);
            // FileInfo.Length reads the size from disk at this point, after the compile has
            // finished.
            tmpFile.m_Size = (new FileInfo(tmpFile.m_PathName)).Length;
            tmpFile.Set_Hash();
            tmpFile.m_ChangeMark = 0;
            tmpFile.m_isChange = false;
            // The entry is stored under the full path in the map of the current project.
            m_SrcFiles[m_CurrentProjectName].Add(tmpFile.m_PathName, tmpFile);

            List<C_File> tmpIncludeFiles = new List<C_File>();
            // Get_IncludeFiles with true fills the list of included files, and each one is stored
            // in the same map under its own path.
            tmpFile.Get_IncludeFiles(ref tmpIncludeFiles, true);
            foreach (C_File iFile in tmpIncludeFiles)
            {
                m_SrcFiles[m_CurrentProjectName].Add(iFile.m_PathName, iFile);
            }

            /****/

            tmpStr = "\r\n========== Compile finished"
                   + "(Errors: " + totalErrors.ToString() + ", Warnings: " + totalWarnings.ToString() + ")"
                   + " ==========" + "\r\n";

            // The summary shows the totals summed from all rounds, e.g. "========== Compile
            // finished(Errors: 0, Warnings: 2) ==========".
            m_Wnd_Output.Write(tmpStr, false);
            m_isWorking = false;
        }

        /// <summary>
        /// Compiles the document open in the editor with the active configuration. Runs on a worker
        /// thread started by CompileFile_Callback.
        /// </summary>
        private void cmd_CompileFile()
        {
            if (!this.Set_ProjectParam())
            {
                m_Wnd_StatusBar.Write("No Lego EV3 project is opened!", true);
                
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "No Lego EV3 project is opened!",
                    "Compile Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;
                return;
            }

            // The project is saved before the active document is read and compiled.
            m_Project.Save("");

            String strCfg = this.m_Project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            Document curDoc = m_DTE.ActiveDocument;
            // With no document open the command ends quietly, only clearing the busy flag.
            if (curDoc == null)
            {
                m_isWorking = false;
                return;
            }

            // The comparison ignores case, so "Debug" or "DEBUG" compile for debug, while any
            // other name such as "Release" or "Debug_x" compiles for release.
            if (strCfg.ToLower() == "debug") { this.CompileFile(curDoc.FullName, true); }
            else { this.CompileFile(curDoc.FullName, false); }

            m_isWorking = false;
        }

        private bool Get_DownloadFilesResource_Project(ref List<C_File> outDownloadFiles)
        {
            // Only project items whose FileType property parses to 25 count as download resources.
            int[] types = { 25 };
            return this.Get_FilesType_Project(types, ref outDownloadFiles);
        }

        /// <summary>
        /// Adds the item when it holds exactly one file and its FileType is in inTypes, then walks
        /// all child items in every case, so files inside folders and filters are found at any
        /// depth. Always returns true.
        /// </summary>
        private bool Get_FilesType_ProjectItem(ProjectItem inProjectItem, int[] inTypes, ref List<C_File> outTypeFiles)
        {
            if (inProjectItem.FileCount == 1)
            {
                int iType;
                try
                {
                    // A missing or non-numeric FileType becomes -1, which matches no entry of
                    // inTypes, so the item is skipped.
                    iType = Int32.Parse(inProjectItem.Properties.Item("FileType").Value.ToString());
                }
                catch (Exception)
                {
                    iType = -1;
                }

                if (Array.Exists(inTypes, element => element == iType))
                {
                    C_File tmpType = new C_File();
                    tmpType.m_Name = inProjectItem.Properties.Item("Name").Value.ToString();
                    tmpType.m_PathName = inProjectItem.Properties.Item("FullPath").Value.ToString();
                    tmpType.m_Type = C_File.Get_FileType(tmpType.m_Name);
                    // A file missing on disk is still passed on, so the download reports it.
                    try
                    {
                        tmpType.m_Size = (new FileInfo(tmpType.m_PathName)).Length;
                        tmpType.Set_Hash();
                    }
                    catch (Exception)
                    { }
                    tmpType.m_ChangeMark = 0;
                    tmpType.m_isChange = false;
                    outTypeFiles.Add(tmpType);
                }
            }

            foreach (ProjectItem iItem in inProjectItem.ProjectItems)
            {
                Get_FilesType_ProjectItem(iItem, inTypes, ref outTypeFiles);
            }

            return true;
        }

        /// <summary>
        /// Returns false only when no project has been chosen; a project without matching files
        /// returns true with the list left empty.
        /// </summary>
        private bool Get_FilesType_Project(int[] inTypes, ref List<C_File> outTypeFiles)
        {
            if(null == m_Project) { return false; }

            foreach (ProjectItem iItem in this.m_Project.ProjectItems)
            {
                Get_FilesType_ProjectItem(iItem, inTypes, ref outTypeFiles);
            }

            return true;
        }

        /// <summary>
        /// Collects compilable C/C++ sources from an item tree. Items without a code model, such as
        /// folders, are only walked for children; items with one file are taken when their Kind is
        /// VCFile and their ItemType is ClCompile, so headers are skipped. Always returns true.
        /// </summary>
        private bool Get_SourceFilesAll_ProjectItem(ProjectItem inProjectItem, ref List<C_File> outSrcFiles)
        {
            FileCodeModel iFileCodeModel = inProjectItem.FileCodeModel;

            if (iFileCodeModel == null)
            {
                foreach (ProjectItem iItem in inProjectItem.ProjectItems)
                {
                    Get_SourceFilesAll_ProjectItem(iItem, ref outSrcFiles);
                }
                return true;
            }

            // Items with more or fewer than one file are not taken themselves but are still walked
            // for children below.
            short fCount = inProjectItem.FileCount;
            String iLanguage = iFileCodeModel.Language;

            if (fCount == 1)
            {
                // if file is C/C++ language
                if ((iLanguage == "{B5E9BD36-6D3E-4B5D-925E-8A43B79820B4}") ||
                    (iLanguage == "{B5E9BD32-6D3E-4B5D-925E-8A43B79820B4}"))
                {
                    // The value -1 marks "not a compile item" and stays set when any property
                    // lookup throws, which skips the item.
                    int iType = -1;

                    try
                    {
                        // Kind and ItemType are compared in lower case, so "VCFile" and
                        // "ClCompile" match.
                        if (inProjectItem.Properties.Item("Kind").Value.ToString().ToLower() == "vcfile")
                        {
                            if (inProjectItem.Properties.Item("ItemType").Value.ToString().ToLower() == "clcompile")
                            {
                                iType = 0;
                            }
                        }
                    }
                    catch (Exception)
                    { }

                    if (iType == 0)
                    {
                        C_File tmpType = new C_File();
                        tmpType.m_Name = inProjectItem.Properties.Item("Name").Value.ToString();
                        tmpType.m_PathName = inProjectItem.Properties.Item("FullPath").Value.ToString();
                        tmpType.m_Type = C_File.Get_FileType(tmpType.m_Name);
                        // A source missing on disk is still compiled, so the compiler reports it.
                        try
                        {
                            tmpType.m_Size = (new FileInfo(tmpType.m_PathName)).Length;
                            tmpType.Set_Hash();
                        }
                        catch (Exception)
                        { }
                        tmpType.m_ChangeMark = 0;
                        tmpType.m_isChange = false;

                        outSrcFiles.Add(tmpType);
                    }
                }
            }

            foreach (ProjectItem iItem in inProjectItem.ProjectItems)
            {
                Get_SourceFilesAll_ProjectItem(iItem, ref outSrcFiles);
            }

            return true;
        }

        private bool Get_SourceFilesAll_Project(ref List<C_File> outSrcFiles)
        {
            // The solution-directory file information is cleared before the walk;
            // Get_SourceFilesChanged_Project clears it too, so a Build clears it twice.
            C_Utils_Directory.Clear_FileInfo_SolutionDir();

            foreach (ProjectItem iItem in this.m_Project.ProjectItems)
            {
                Get_SourceFilesAll_ProjectItem(iItem, ref outSrcFiles);
            }

            // Returns true even when no source is found, so callers go on with an empty list.
            return true;
        }

        /// <summary>
        /// This collects only the project sources that the per-project map reports as changed. With
        /// isAddToSrcFiles true, the map is also updated as a side effect.
        /// </summary>
        private bool Get_SourceFilesChanged_Project(ref List<C_File> outSrcFiles, bool isAddToSrcFiles)
        {
            // Also called with false, in which case the map is only read.
            C_Utils_Directory.Clear_FileInfo_SolutionDir();

            // The map's current mark is set to Environment.TickCount before the comparison;
            // RebuildProject later reads the same value back through GetCurrentMark.
            m_SrcFiles[m_CurrentProjectName].SetCurrentMark(Environment.TickCount);

            List<C_File> tmpSrcFiles = new List<C_File>();
            // This fails only if the full walk fails, which Get_SourceFilesAll_Project never
            // reports.
            if (!Get_SourceFilesAll_Project(ref tmpSrcFiles)) { return false; }

            foreach (C_File iFile in tmpSrcFiles)
            {
                // compare and check file for changing marks
                if (m_SrcFiles[m_CurrentProjectName].isFileChanged(iFile, isAddToSrcFiles))
                {
                    outSrcFiles.Add(iFile);
                }
            }
            
            return true;
        }

        /// <summary>
        /// Deletes files ending in .zip or .o, in any letter case, directly inside the output
        /// folder; subfolders and all other files stay.
        /// </summary>
        private bool DeleteObjectFiles()
        {
            // The folder is built the same way as the output directory sent in Set_ProjectParam.
            DirectoryInfo root = new DirectoryInfo(m_Project.Properties.Item("ProjectDirectory").Value.ToString() + @"..\" + this.m_Project.ConfigurationManager.ActiveConfiguration.ConfigurationName);
            foreach(FileInfo iFile in root.GetFiles())
            {
                bool isDel = false;
                if (iFile.Extension.ToLower() == ".zip")
                {
                    isDel = true;
                }
                else if (iFile.Extension.ToLower() == ".o")
                {
                    isDel = true;
                }
                
                if (isDel)
                {
                    iFile.Delete();
                }
            }

            return true;
        }

        /// <summary>
        /// Compiles the given files one by one, then links. It cleans the engine's output file,
        /// prints a header, cleans and compiles each file, drains its messages and sums the counts.
        /// Compile errors skip the link and still return true; engine error codes and exceptions
        /// return false. Clears m_isWorking on every exit.
        /// </summary>
        private bool RebuildProject(List<C_File> inSrcFiles, bool isDebug, E_BuildType inBuildType)
        {
            int result;
            // The output file is cleaned first, so a build whose compile step has errors leaves no
            // previous output behind in the engine.
            DLL_Cpp4Robots.Exp_Build_CleanOutputFile(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3);

           // Status bar - Write
            String Info = String.Empty;
            switch (inBuildType)
            {
                case E_BuildType.BuildType_Rebuild:
                    // Only a rebuild deletes the .o and .zip files before compiling.
                    this.DeleteObjectFiles();
                    Info = "Rebuild Lego EV3 Project: " + this.m_Project.Name;
                    break;
                case E_BuildType.BuildType_Build:
                    Info = "Build Lego EV3 Project: " + this.m_Project.Name;
                    break;
            }
            m_Wnd_StatusBar.Write(Info, true);

            // Config Info
            String tmpConfig = "Debug";
            if (!isDebug) { tmpConfig = "Release"; }

            // Output Window - Initialize and Write
            m_Wnd_Output.Show();
            
            // Empty text with true as the third argument is passed before any compiling;
            // CompileFile uses Clear for the Error List instead.
            m_Wnd_ErrorList.Write_GCCBuild("", false, true);

            String strBuild = String.Empty;
            switch(inBuildType)
            {
                case E_BuildType.BuildType_Rebuild:
                    strBuild = "Rebuild";
                    break;
                case E_BuildType.BuildType_Build:
                    strBuild = "Build";
                    break;
            }
            Info = "------------ " + strBuild + " started("
                   + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss")
                   + "): Project: " + this.m_Project.Name
                   + ", Configuration: " + tmpConfig
                   + " ------------" + "\r\n\r\n";
            m_Wnd_Output.Write(Info, true);

            /* compile all source files */
            Info = "Compile...\r\n";
            m_Wnd_Output.Write(Info, false);

            // Global totals for the whole run; each file's counts are first gathered in tmpErrors2
            // and tmpWarnings2 and added after its loop.
            result = 0;
            uint tmpgErrors = 0;
            uint tmpgWarnings = 0;
            uint tmpErrors, tmpWarnings;

            foreach (C_File iFile in inSrcFiles)
            {
                Info = ">  " + iFile.m_PathName + "\r\n";
                m_Wnd_Output.Write(Info, false);

                try
                {
                    // The engine's clean of each source file runs right before that same file is
                    // compiled.
                    DLL_Cpp4Robots.Exp_Build_CleanSourceFile(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, iFile.m_PathName);
                    result = DLL_Cpp4Robots.Exp_Build_CompileFile(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, iFile.m_PathName, isDebug);
                }
                catch (Exception)
                {
                    m_Wnd_Output.Write("Compile Internal Error!", false);

                    VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error!",
                    "Compile Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                    m_isWorking = false;
                    return false;
                }
            
                // A negative compile result stops the whole run at that file; files after it are
                // not compiled.
                if (result < 0)
                {
                    strBuild = "Error!";
                    switch (inBuildType)
                    {
                        case E_BuildType.BuildType_Rebuild:
                            strBuild = "Rebuild Error!";
                            break;
                        case E_BuildType.BuildType_Build:
                            strBuild = "Build Error!";
                            break;
                    }

                    m_Wnd_Output.Write("Compile Error!", false);

                    VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    Constant_Error.GetErrorText(result),
                    strBuild,
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                    m_isWorking = false;
                    return false;
                }

                // Per-file counts, so only this file's errors decide its mark in the map.
                uint tmpErrors2 = 0;
                uint tmpWarnings2 = 0;

                // Same protocol as in CompileFile: a null-buffer probe for length and counts, text
                // for 0 and 1, none for 2 and 3, end of the loop on 1 or 3, and an error for any
                // other value.
                while (true)
                {
                    uint msgLen = 0;
                    uint errors = 0;
                    uint warnings = 0;
                    
                    try
                    {
                        result = DLL_Cpp4Robots.Exp_Build_GetText_Compile(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, null, ref msgLen, ref errors, ref warnings);
                    }
                    catch (Exception)
                    {
                        m_Wnd_Output.Write("Compile Internal Error!", false);
                        
                        VsShellUtilities.ShowMessageBox(
                        this.ServiceProvider,
                        "Internal Error!",
                        "Compile Error!",
                        OLEMSGICON.OLEMSGICON_CRITICAL,
                        OLEMSGBUTTON.OLEMSGBUTTON_OK,
                        OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                        m_isWorking = false;
                        return false;
                    }

                    if (result >= 0)
                    {
                        tmpErrors2 += errors;
                        tmpWarnings2 += warnings;
                    }

                    if (result == 0 || result == 1)
                    {
                        StringBuilder build_msg = new StringBuilder((int)msgLen);

                        try
                        {
                            DLL_Cpp4Robots.Exp_Build_GetText_Compile(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, build_msg, ref msgLen, ref errors, ref warnings);
                        }
                        catch (Exception)
                        {
                            m_Wnd_Output.Write("Compile Internal Error!", false);
                            
                            VsShellUtilities.ShowMessageBox(
                            this.ServiceProvider,
                            "Internal Error!",
                            "Compile Error!",
                            OLEMSGICON.OLEMSGICON_CRITICAL,
                            OLEMSGBUTTON.OLEMSGBUTTON_OK,
                            OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                            m_isWorking = false;
                            return false;
                        }
    
                        m_Wnd_Output.Write(build_msg.ToString() + "\r\n", false);

                        m_Wnd_ErrorList.Write_GCCBuild(build_msg.ToString(), false, false);
                    }
                    else if (result != 2 && result != 3)
                    {
                        m_Wnd_Output.Write("Compile Error!", false);

                        VsShellUtilities.ShowMessageBox(
                        this.ServiceProvider,
                        Constant_Error.GetErrorText(result),
                        "Compile Error!",
                        OLEMSGICON.OLEMSGICON_CRITICAL,
                        OLEMSGBUTTON.OLEMSGBUTTON_OK,
                        OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                        m_isWorking = false;

                        return false;
                    }

                    if ((result == 1) || (result == 3))
                    {
                        break;
                    }
                } // while (true)

                tmpgErrors += tmpErrors2;
                tmpgWarnings += tmpWarnings2;

                // A file with compile errors gets mark 0 through SetCurrentMarkFile in both Build
                // and Rebuild.
                if(tmpErrors2 > 0)
                {
                    m_SrcFiles[m_CurrentProjectName].SetCurrentMarkFile(iFile.m_PathName, 0);
                }

                /* Clean File */
                if (inBuildType == E_BuildType.BuildType_Rebuild)
                {
                    // The mark stamped here is the TickCount set in cmd_Rebuild just before
                    // RebuildProject is called. All files in one rebuild share that mark, except a
                    // file with compile errors, which keeps mark 0 so the next build compiles it.
                    iFile.m_ChangeMark = (tmpErrors2 > 0) ? 0 : m_SrcFiles[m_CurrentProjectName].GetCurrentMark();
                    iFile.m_isChange = true;
                    m_SrcFiles[m_CurrentProjectName].Add(iFile.m_PathName, iFile);

                    List<C_File> tmpIncludeFiles = new List<C_File>();
                    iFile.Get_IncludeFiles(ref tmpIncludeFiles, true);
                    foreach (C_File iFile2 in tmpIncludeFiles)
                    {
                        // Included files always receive the current mark, even when the file that
                        // includes them had compile errors.
                        iFile2.m_ChangeMark = m_SrcFiles[m_CurrentProjectName].GetCurrentMark();
                        iFile2.m_isChange = true;
                        m_SrcFiles[m_CurrentProjectName].Add(iFile2.m_PathName, iFile2);
                    }
                }
                /****/
            }

            Info = "Compile finished("
                + "Errors: " + tmpgErrors.ToString() + ", "
                + "Warnings: " + tmpgWarnings.ToString()
                + ")" + "\r\n\r\n";

            m_Wnd_Output.Write(Info, false);

            // With compile errors the link is skipped and the method returns true; the Output
            // window then shows the compile summary but no final banner.
            if (tmpgErrors > 0)
            {
                m_isWorking = false;
                return true; 
            }

            Info = "Link...\r\n";
            m_Wnd_Output.Write(Info, false);

            try
            {
                // Linking uses the same debug flag as the compile step.
                result = DLL_Cpp4Robots.Exp_Build_Link(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, isDebug);
            }
            catch (Exception)
            {
                m_Wnd_Output.Write("Link Internal Error!", false);

                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error!",
                    "Link Error!",
                   OLEMSGICON.OLEMSGICON_CRITICAL,
                   OLEMSGBUTTON.OLEMSGBUTTON_OK,
                   OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;

                return false;
            }

            // A negative link result skips the message loop and falls through to the error report
            // after it.
            if (result >= 0)
            {
                // Link counters are reset here and summed over all message rounds before being
                // added to the global totals.
                tmpErrors = 0;
                tmpWarnings = 0;

                // Drains linker text with the same length-probe protocol used for compiling.
                while (true)
                {
                    uint msgLen = 0;
                    uint tmpErrors2 = 0;
                    uint tmpWarnings2 = 0;

                    try
                    {
                        result = DLL_Cpp4Robots.Exp_Build_GetText_Link(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, null, ref msgLen, ref tmpErrors2, ref tmpWarnings2);
                    }
                    catch (Exception)
                    {
                        m_Wnd_Output.Write("Link Internal Error!", false);

                        VsShellUtilities.ShowMessageBox(
                        this.ServiceProvider,
                        "Internal Error!",
                        "Link Error!",
                        OLEMSGICON.OLEMSGICON_CRITICAL,
                        OLEMSGBUTTON.OLEMSGBUTTON_OK,
                        OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                        m_isWorking = false;

                        return false;
                    }

                    if (result >= 0)
                    {
                        tmpErrors += tmpErrors2;
                        tmpWarnings += tmpWarnings2;
                    }

                    if ((result == 0) || (result == 1))
                    {
                        StringBuilder build_msg = new StringBuilder((int)msgLen);

                        try
                        {
                            DLL_Cpp4Robots.Exp_Build_GetText_Link(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, build_msg, ref msgLen, ref tmpErrors2, ref tmpWarnings2);
                        }
                        catch (Exception)
                        {
                            m_Wnd_Output.Write("Link Internal Error!", false);
                            
                            VsShellUtilities.ShowMessageBox(
                            this.ServiceProvider,
                            "Internal Error!",
                            "Link Error!",
                            OLEMSGICON.OLEMSGICON_CRITICAL,
                            OLEMSGBUTTON.OLEMSGBUTTON_OK,
                            OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                            m_isWorking = false;

                            return false;
                        }

                        m_Wnd_Output.Write(build_msg.ToString() + "\r\n", false);

                        m_Wnd_ErrorList.Write_GCCBuild(build_msg.ToString(), true, false);

                    }
                    else if ((result != 2) && (result != 3))
                    {
                        strBuild = "Error!";
                        switch (inBuildType)
                        {
                            case E_BuildType.BuildType_Rebuild:
                                strBuild = "Rebuild Error!";
                                break;
                            case E_BuildType.BuildType_Build:
                                strBuild = "Build Error!";
                                break;
                        }

                        m_Wnd_Output.Write("Link Error!", false);

                        VsShellUtilities.ShowMessageBox(
                        this.ServiceProvider,
                        Constant_Error.GetErrorText(result),
                        strBuild,
                        OLEMSGICON.OLEMSGICON_CRITICAL,
                        OLEMSGBUTTON.OLEMSGBUTTON_OK,
                        OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                        m_isWorking = false;
                        return false;
                    }

                    // On the last round the link summary and the final banner are written. For
                    // example, compile totals of 0 errors and 2 warnings plus link totals of 0 and
                    // 1 give "Build finished(Errors: 0, Warnings: 3)".
                    if ((result == 1) || (result == 3))
                    {
                        Info = "Link finished("
                                + "Errors: " + tmpErrors.ToString() + ", "
                                + "Warnings: " + tmpWarnings.ToString()
                                + ")" + "\r\n";

                        m_Wnd_Output.Write(Info, false);

                        tmpgErrors += tmpErrors;
                        tmpgWarnings += tmpWarnings;
                        strBuild = "Build";
                        switch (inBuildType)
                        {
                            case E_BuildType.BuildType_Rebuild:
                                strBuild = "Rebuild";
                                break;
                            case E_BuildType.BuildType_Build:
                                strBuild = "Build";
                                break;
                        }
                        Info = "\r\n========== " + strBuild + " finished"
                               + "(Errors: " + tmpgErrors.ToString() + ", Warnings: " + tmpgWarnings.ToString() + ")"
                               + " ==========" + "\r\n";

                        m_Wnd_Output.Write(Info, false);
                        m_isWorking = false;
                        // Returns true here even when the linker reported errors; only engine
                        // error codes return false.
                        return true;
                    }
                } // while (true)

            } // end - Link

            // Reached only when Exp_Build_Link returned a negative value, which result still holds
            // for the error text.
            strBuild = "Error!";
            switch (inBuildType)
            {
                case E_BuildType.BuildType_Rebuild:
                    strBuild = "Rebuild Error!";
                    break;
                case E_BuildType.BuildType_Build:
                    strBuild = "Build Error!";
                    break;
            }

            m_Wnd_Output.Write("Link Error!", false);
            
            VsShellUtilities.ShowMessageBox(
            this.ServiceProvider,
            Constant_Error.GetErrorText(result),
            strBuild,
            OLEMSGICON.OLEMSGICON_CRITICAL,
            OLEMSGBUTTON.OLEMSGBUTTON_OK,
            OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

            m_isWorking = false;
            return false;
        }

        /// <summary>
        /// Rebuilds every compile source of the project. In order it saves the project, removes the
        /// output folder, clears the project's source map, runs the solution clean, collects all
        /// sources, stamps a new mark and compiles and links them through RebuildProject.
        /// </summary>
        private void cmd_Rebuild()
        {
            if (!this.Set_ProjectParam())
            {
                m_Wnd_StatusBar.Write("No Lego EV3 project is opened!", true);
                
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "No Lego EV3 project is opened!",
                    "Rebuild Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;
                return;
            }

            this.m_Project.Save("");

            /* Remove Output Directory */
            String tmpDir = this.m_Project.Properties.Item("ProjectDirectory").Value.ToString() + @"..\" + this.m_Project.ConfigurationManager.ActiveConfiguration.ConfigurationName;
            C_Utils_Directory.Delete_Directory(tmpDir, false);

            /* Source Map Clear */
            m_SrcFiles[m_CurrentProjectName].Clear();

            // The argument true makes the solution clean wait until it has finished before the
            // sources are collected.
            this.m_DTE.Solution.SolutionBuild.Clean(true);

            /* Get all source files */
            List <C_File> tmpSrcFiles = new List<C_File>();
            if (!Get_SourceFilesAll_Project(ref tmpSrcFiles))
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "No source files!",
                    "Rebuild Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;

                return;
            }

            // The mark is set after the map was cleared and before RebuildProject, which stamps it
            // on each compiled file and its includes.
            m_SrcFiles[m_CurrentProjectName].SetCurrentMark(Environment.TickCount);

             // Same case-insensitive check as in cmd_CompileFile: only a configuration named
             // "debug" builds for debug.
             if (this.m_Project.ConfigurationManager.ActiveConfiguration.ConfigurationName.ToLower() == "debug")
            {
                this.RebuildProject(tmpSrcFiles, true, E_BuildType.BuildType_Rebuild);
            }
            else
            {
                this.RebuildProject(tmpSrcFiles, false, E_BuildType.BuildType_Rebuild);
            }

            m_isWorking = false;
        }

        /// <summary>
        /// Builds only the sources the project's map reports as changed, adding them to the map
        /// while they are found. With no changed files RebuildProject still runs with an empty list
        /// and goes on to the link step.
        /// </summary>
        private void cmd_Build()
        {
            if (!Set_ProjectParam())
            {
                m_Wnd_StatusBar.Write("No Lego EV3 project is opened!", true);
                
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "No Lego EV3 project is opened!",
                    "Build Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;
                return;
            }

            m_Project.Save("");

            /* Get changed files */
            List<C_File> tmpSrcFiles = new List<C_File>();
            if (!Get_SourceFilesChanged_Project(ref tmpSrcFiles, true))
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "No source files!",
                    "Build Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;

                return;
            }

            if (m_Project.ConfigurationManager.ActiveConfiguration.ConfigurationName.ToLower() == "debug")
            {
                this.RebuildProject(tmpSrcFiles, true, E_BuildType.BuildType_Build);
            }
            else
            {
                this.RebuildProject(tmpSrcFiles, false, E_BuildType.BuildType_Build);
            }

            m_isWorking = false;
        }

        /// <summary>
        /// Connects first if needed, collects the project's resource files, starts the engine
        /// download of their paths and polls its progress into the status bar until it reaches 100
        /// or fails.
        /// </summary>
        private void cmd_DownloadApp()
        {
            if (!Set_ProjectParam())
            {
                m_Wnd_StatusBar.Write("No Lego EV3 project is opened!", true);

                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "No Lego EV3 project is opened!",
                    "Download Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;

                return;
            }

            if (!m_isConnect)
            {
                // A failed connect has already shown its own message, so the command just ends.
                if (!cmd_Connect())
                {
                    m_isWorking = false;
                    return; 
                }
            }

            m_Wnd_StatusBar.Write("Downloading...", true);

            List<C_File> tmpDownloadFiles = new List<C_File>();
            if (!Get_DownloadFilesResource_Project(ref tmpDownloadFiles))
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Error get download files!",
                    "Download Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;

                return;
            }

            // The paths are copied into an array in list order, using fCount as the index.
            String[] tmpPaths = new String[tmpDownloadFiles.Count];
            uint fCount = 0;
            foreach (C_File iFile in tmpDownloadFiles)
            {
                tmpPaths[fCount] = iFile.m_PathName;
                fCount++;
            }

            int result = 0;
            
            try
            {
                // The number of paths is passed alongside the array; with no resource files it is
                // 0.
                result = DLL_Cpp4Robots.Exp_DownloadFiles_ProjectOutput(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, tmpPaths, (uint)tmpPaths.Length);
            }
            catch (Exception)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error",
                    "Download Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;

                return;
            }

            if (result != 0)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    Constant_Error.GetErrorText(result),
                    "Download Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;

                return;
            }

            // The download is polled until the progress reaches 100 or turns negative. A negative
            // value is an error code, reported like a failed start of the download.
            int progressPercent;
            // Example: values 0, 40, 100 move the bar to 0, 40 and 100, and the loop ends at 100;
            // a value of -3 at any point shows its error text and ends the command.
            do
            {
                progressPercent = 0;
                
                try
                {
                    progressPercent = DLL_Cpp4Robots.Exp_GetProgress(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3, Constant_ProgressType.E_ProgressType_Download);
                }
                catch (Exception)
                {
                    VsShellUtilities.ShowMessageBox(
                        this.ServiceProvider,
                        "Internal Error",
                        "Download Application Error!",
                        OLEMSGICON.OLEMSGICON_CRITICAL,
                        OLEMSGBUTTON.OLEMSGBUTTON_OK,
                        OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                    m_isWorking = false;

                    return;
                }

                if (progressPercent < 0)
                {
                    m_Wnd_StatusBar.SetProgressBar_Percent("Download", 0);

                    VsShellUtilities.ShowMessageBox(
                        this.ServiceProvider,
                        Constant_Error.GetErrorText(progressPercent),
                        "Download Application Error!",
                        OLEMSGICON.OLEMSGICON_CRITICAL,
                        OLEMSGBUTTON.OLEMSGBUTTON_OK,
                        OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                    m_isWorking = false;

                    return;
                }

                // The cast to uint only sees values of 0 and above, since negative ones returned
                // above.
                m_Wnd_StatusBar.SetProgressBar_Percent("Downloading...", (uint)progressPercent);
            } while ((progressPercent >= 0) && (progressPercent < 100));

            // After completion the bar is set back to 0 under the label "Download" before the OK
            // text is shown.
            m_Wnd_StatusBar.SetProgressBar_Percent("Download", 0);
            m_Wnd_StatusBar.Write("Download OK", true);

            m_isWorking = false;
        }

        /// <summary>
        /// Starts the application on the brick. It runs on the calling thread and never sets or
        /// clears m_isWorking; it connects first if needed, and a result of 0 is success.
        /// </summary>
        private void cmd_RunApp()
        {
            if (!Set_ProjectParam())
            {
                m_Wnd_StatusBar.Write("No Lego EV3 project is opened!", true);

                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "No Lego EV3 project is opened!",
                    "Start Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }

            if (!m_isConnect)
            {
                if (!cmd_Connect())
                {
                    return;
                }
            }

            m_Wnd_StatusBar.Write("Starting...", true);

            int result = 0;

            try
            {
                result = DLL_Cpp4Robots.Exp_RunApplication(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3);
            }
            catch (Exception)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error",
                    "Start Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }

            if (result != 0)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    Constant_Error.GetErrorText(result),
                    "Start Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }
            m_Wnd_StatusBar.Write("Start Application OK", true);
        }

        /// <summary>
        /// Stops the running application. Unlike run, download and delete, it does not connect on
        /// its own and only reports that the brick is not connected.
        /// </summary>
        private void cmd_StopApp()
        {
            if (!Set_ProjectParam())
            {
                m_Wnd_StatusBar.Write("No Lego EV3 project is opened!", true);

                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "No Lego EV3 project is opened!",
                    "Stop Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }

            if (!m_isConnect)
            {
                m_Wnd_StatusBar.Write("Lego EV3 is not connected!", true);
                return;
            }

            m_Wnd_StatusBar.Write("Stoping...", true);

            int result = 0;

            try
            {
                result = DLL_Cpp4Robots.Exp_StopApplication(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3);
            }
            catch (Exception)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error",
                    "Stop Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }

            if (result != 0)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    Constant_Error.GetErrorText(result),
                    "Stop Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }
            m_Wnd_StatusBar.Write("Stop Application OK", true);
        }

        /// <summary>
        /// Deletes the application files on the brick, connecting first if needed; a result of 0 is
        /// success.
        /// </summary>
        private void cmd_DeleteApp()
        {
            if (!Set_ProjectParam())
            {
                m_Wnd_StatusBar.Write("No Lego EV3 project is opened!", true);

                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "No Lego EV3 project is opened!",
                    "Delete Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }

            if (!m_isConnect)
            {
                if (!cmd_Connect())
                {
                    return;
                }
            }

            m_Wnd_StatusBar.Write("Deleting...", true);

            int result = 0;

            try
            {
                result = DLL_Cpp4Robots.Exp_DeleteApplicationFiles(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3);
            }
            catch (Exception)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error",
                    "Delete Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }

            if (result != 0)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    Constant_Error.GetErrorText(result),
                    "Delete Application Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }
            m_Wnd_StatusBar.Write("Delete application files OK", true);
        }

        /// <summary>
        /// Opens the engine's file explorer dialog. No project or connection is checked here;
        /// success shows nothing, and a non-zero result shows the engine's error text.
        /// </summary>
        private void cmd_DlgFileExplorer()
        {
            int result = 0;

            try
            {
                result = DLL_Cpp4Robots.Exp_DlgFileExplorer(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3);
            }
            catch (Exception)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error",
                    "Dialog File Explorer Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }

            if (result != 0)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    Constant_Error.GetErrorText(result),
                    "Dialog File Explorer Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }
        }

        /// <summary>
        /// Opens the engine's settings dialog; like the file explorer, it needs no project or
        /// connection and shows a message only on failure.
        /// </summary>
        private void cmd_DlgSetting()
        {
            int result = 0;

            try
            {
                result = DLL_Cpp4Robots.Exp_DlgSettings(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3);
            }
            catch (Exception)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error",
                    "Dialog Setting Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }

            if (result != 0)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    Constant_Error.GetErrorText(result),
                    "Dialog Setting Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }
        }

        /// <summary>
        /// Starts the engine's documentation; success shows nothing, a non-zero result shows the
        /// error text.
        /// </summary>
        private void cmd_Documentation()
        {
            int result = 0;

            try
            {
                result = DLL_Cpp4Robots.Exp_DocumentationRun(Constant_TargetDeviceType.E_TargetDeviceType_LegoEV3);
            }
            catch (Exception)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "Internal Error",
                    "Documentation Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }

            if (result != 0)
            {
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    Constant_Error.GetErrorText(result),
                    "Documentation Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                return;
            }
        }

        /// <summary>
        /// Compiles the single file selected in Solution Explorer with the active configuration.
        /// Runs on a worker thread; the early exits clear m_isWorking themselves, and otherwise
        /// CompileFile clears it.
        /// </summary>
        private void cmd_CompileFileSolutionMenu()
        {
            if (!this.Set_ProjectParam())
            {
                m_Wnd_StatusBar.Write("No Lego EV3 project is opened!", true);
                
                VsShellUtilities.ShowMessageBox(
                    this.ServiceProvider,
                    "No Lego EV3 project is opened!",
                    "Compile Error!",
                    OLEMSGICON.OLEMSGICON_CRITICAL,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);
                m_isWorking = false;

                return;
            }

            if (m_Solution == null)
            {
                m_Wnd_StatusBar.Write("Solution Error!", true);
                m_isWorking = false;

                return;
            }

            this.m_Project.Save("");

            String strCfg = this.m_Project.ConfigurationManager.ActiveConfiguration.ConfigurationName;

            List<C_File> tmpCurFile = new List<C_File>();
            // GetSelectedFiles fills the list with the current selection in Solution Explorer.
            m_Solution.GetSelectedFiles(ref tmpCurFile);
            
            // Nothing is compiled when no file or more than one file is selected.
            if (tmpCurFile.Count != 1) { m_isWorking = false; return; }
            // Only sources and headers are compiled; any other selected file ends the command
            // quietly.
            if ((!tmpCurFile[0].isSource()) && (!tmpCurFile[0].isHeader())) { m_isWorking = false; return; }

            if (strCfg.ToLower() == "debug") { this.CompileFile(tmpCurFile[0].m_PathName, true); }
            else { this.CompileFile(tmpCurFile[0].m_PathName, false); }
        }
        //
        // Callback function
        //
        public void Connect_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            cmd_ConnectAndDisconnect();
        }

        /// <summary>
        /// m_isWorking is set before the thread starts, so a second click before the worker runs is
        /// already rejected; the worker clears the flag when it ends.
        /// </summary>
        public void CompileFile_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            m_isWorking = true;

            // A new foreground thread is created for each command and no reference to it is kept.
            System.Threading.Thread thread_worker = new System.Threading.Thread(new System.Threading.ThreadStart(this.cmd_CompileFile));
            thread_worker.Start();
        }

        /// <summary>
        /// Builds the changed sources on a worker thread; the busy flag keeps a second build or any
        /// other command from starting until it ends.
        /// </summary>
        public void BuildProject_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            m_isWorking = true;

            System.Threading.Thread thread_worker = new System.Threading.Thread(new System.Threading.ThreadStart(this.cmd_Build));
            thread_worker.Start();
        }

        /// <summary>
        /// Rebuilds the whole project on a worker thread under the same busy-flag rule as Build.
        /// </summary>
        public void RebuildProject_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            m_isWorking = true;

            System.Threading.Thread thread_worker = new System.Threading.Thread(new System.Threading.ThreadStart(this.cmd_Rebuild));
            thread_worker.Start();
        }

        /// <summary>
        /// Downloads on a worker thread, because the progress polling in cmd_DownloadApp runs until
        /// the download finishes or fails.
        /// </summary>
        public void DownloadApp_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            m_isWorking = true;

            System.Threading.Thread thread_worker = new System.Threading.Thread(new System.Threading.ThreadStart(this.cmd_DownloadApp));
            thread_worker.Start();
        }

        /// <summary>
        /// Run executes on the calling thread and never sets the busy flag; the check only keeps it
        /// from starting while a worker is active.
        /// </summary>
        public void RunApp_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            cmd_RunApp();
        }

        /// <summary>
        /// Stop also runs on the calling thread and only refuses to start while a worker holds the
        /// busy flag.
        /// </summary>
        public void StopApp_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            cmd_StopApp();
        }

        /// <summary>
        /// Delete runs on the calling thread under the same busy check as Run and Stop.
        /// </summary>
        public void DeleteApp_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            cmd_DeleteApp();
        }

        /// <summary>
        /// The file explorer dialog opens on the calling thread once no worker is busy.
        /// </summary>
        public void DlgFileExplorer_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            cmd_DlgFileExplorer();
        }

        /// <summary>
        /// The settings dialog opens on the calling thread once no worker is busy.
        /// </summary>
        public void DlgSettings_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            cmd_DlgSetting();
        }

        /// <summary>
        /// Documentation starts on the calling thread once no worker is busy.
        /// </summary>
        public void StartDoc_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            cmd_Documentation();
        }

        /// <summary>
        /// Compiles the Solution Explorer selection on a worker thread, setting the busy flag first
        /// exactly like CompileFile_Callback.
        /// </summary>
        public void CompileFileSolutionMenu_Callback(Object sender, EventArgs e)
        {
            this.Call_BasicSetting();

            // if worker is still busy, do not accept any other command
            if (m_isWorking) { return; }

            m_isWorking = true;

            System.Threading.Thread thread_worker = new System.Threading.Thread(new System.Threading.ThreadStart(this.cmd_CompileFileSolutionMenu));
            thread_worker.Start();
        }
    }
}
