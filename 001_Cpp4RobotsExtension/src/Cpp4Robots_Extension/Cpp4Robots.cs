using System;
using System.ComponentModel.Design;
using System.Diagnostics;

using Microsoft.Win32;
using Microsoft.VisualBasic;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Task = System.Threading.Tasks.Task;

using IServiceProvider = System.IServiceProvider;
using DTE = EnvDTE.DTE;

namespace Cpp4Robots_Extension
{
    /// <summary>
    /// Receives solution and project events so that the engine header folders can be added to
    /// projects as they open.
    /// </summary>
    internal sealed class Cpp4Robots : IVsSolutionEvents3, IVsSolutionEvents2, IVsSolutionEvents
    {
        /// <summary>
        /// Command Guid
        /// </summary>
        private static readonly Guid CommandSet = new Guid("e2970838-e50f-49f4-ab42-6af9616e0ce2");

        /// <summary>
        /// field: m_Package
        /// </summary>
        private readonly AsyncPackage m_Package;

        /// <summary>
        /// field: m_Wnd_Output
        /// </summary>
        private Window_Output m_Wnd_Output = null;

        /// <summary>
        /// field: m_Wnd_StatusBar
        /// </summary>
        private Window_StatusBar m_Wnd_StatusBar = null;

        /// <summary>
        /// field: m_Wnd_ErrorList
        /// </summary>
        private Window_ErrorList m_Wnd_ErrorList = null;

        /// <summary>
        /// field: m_HWND_VisualStudio_Main
        /// </summary>
        private nint m_HWND_VisualStudio_Main = IntPtr.Zero;

        /// <summary>
        /// field: m_Cpp4RobotsEngine_Dir
        /// </summary>
        private string m_Cpp4RobotsEngine_Dir = null;

        /// <summary>
        /// field: m_DTE
        /// </summary>
        private DTE m_DTE = null;

        /// <summary>
        /// field: m_Solution
        /// </summary>
        private Solution m_Solution = null;

        /// <summary>
        /// field: m_Extension_LegoEV3
        /// </summary>
        private Cpp4LegoEV3 m_Extension_LegoEV3 = null;

        /// <summary>
        /// Constructor
        /// </summary>
        private Cpp4Robots(AsyncPackage package, DTE dte, OleMenuCommandService mcs)
        {
            // Menu commands and DTE windows are reached from this constructor, so it must run on
            // the UI thread.
            ThreadHelper.ThrowIfNotOnUIThread(".ctor");

            if (package == null)
            {
                throw new ArgumentNullException("Package Error");
            }
            m_Package = package;

            if (dte == null)
            {
                throw new ArgumentNullException("DTE Error");
            }
            m_DTE = dte;

            // The engine folder must be resolved before the extension object and the commands are
            // created, because they depend on the engine DLL and the windows made during init.
            if (CTOR_Init() == false)
            {
                throw new ArgumentNullException("Cpp4Robots Init Error");
            }

            if (mcs == null)
            {
                // This is a fallback when InitializeAsync could not get the menu service; if it is
                // still null, Set_CmdHandler_LegoEV3 registers no commands.
                mcs = ServiceProvider.GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            }
            Set_CmdHandler_LegoEV3(mcs);
            // Init runs only after the command handlers exist, so m_Extension_LegoEV3 is known to
            // have been created unless mcs was null.
            m_Extension_LegoEV3.Init();
        }

        /// <summary>
        /// Class Properties: Static Instance
        /// </summary>
        public static Cpp4Robots Instance
        {
            get;
            private set;
        }

        /// <summary>
        /// Class Properties: ServiceProvider
        /// </summary>
        private IServiceProvider ServiceProvider
        {
            get { return m_Package; }
        }

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        public static async Task InitializeAsync(AsyncPackage package)
        {
            // Switch to the main thread - the call to AddCommand in Cpp4Robots's constructor requires
            // the UI thread.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(package.DisposalToken);

            // Create
            DTE dte = await package.GetServiceAsync(typeof(DTE)) as DTE;
            OleMenuCommandService mcs = await package.GetServiceAsync(typeof(IMenuCommandService)) as OleMenuCommandService;

            // Any exception from the constructor leaves Instance null.
            Instance = new Cpp4Robots(package, dte, mcs);
        }

        /// <summary>
        /// Called after a solution has been closed
        /// </summary>
        public int OnAfterCloseSolution(object pUnkReserved)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when a project has finished closing
        /// </summary>
        public int OnAfterClosingChildren(IVsHierarchy pHierarchy)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when a project has been opened in a solution
        /// </summary>
        public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when a solution and all its open projects have been merged.
        /// </summary>
        public int OnAfterMergeSolution(object pUnkReserved)
        {

            return VSConstants.S_OK;
        }
        /// <summary>
        /// Called when a project has finished opening
        /// </summary>
        public int OnAfterOpeningChildren(IVsHierarchy pHierarchy)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called when a project in a solution is opened
        /// </summary>
        public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            // m_Solution is null only when init failed before it was created; otherwise headers
            // are re-added for every project each time one opens.
            if (m_Solution != null)
            {
                m_Solution.Set_AddIncludeHeader_AllProjects(m_Cpp4RobotsEngine_Dir);
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called after the solution has been opened
        /// </summary>
        public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            // The engine is notified before the include folders are updated.
            DLL_Cpp4Robots.Exp_Event_AfterOpenSolution();

            if (m_Solution != null)
            {
                m_Solution.Set_AddIncludeHeader_AllProjects(m_Cpp4RobotsEngine_Dir);
            }

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before Projects has been closed
        /// </summary>
        public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before the solution is closed
        /// </summary>
        public int OnBeforeCloseSolution(object pUnkReserved)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before a project is closed
        /// </summary>
        public int OnBeforeClosingChildren(IVsHierarchy pHierarchy)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before projects in a solution are opened
        /// </summary>
        public int OnBeforeOpeningChildren(IVsHierarchy pHierarchy)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called before a project gets unloaded
        /// </summary>
        public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called to query if Projects can be closed
        /// </summary>
        public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called to query if a solution can be closed
        /// </summary>
        public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Called to query if project can be unloaded
        /// </summary>
        public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Funtion: Get_HWND_VisualStudio_Main
        /// </summary>
        public nint Get_HWND_VisualStudio_Main()
        {
            return m_HWND_VisualStudio_Main;
        }

        /// <summary>
        /// Function: Get_Cpp4RobotsEngine_Dir
        /// </summary>
        public string Get_Cpp4RobotsEngine_Dir()
        {
            return m_Cpp4RobotsEngine_Dir;
        }

        /// <summary>
        /// Function: CTOR_Init
        /// </summary>
        private bool CTOR_Init()
        {
            ThreadHelper.ThrowIfNotOnUIThread("CTOR_Init");
            Set_EngineDir();

            // This loop repeats until the engine DLL loads from m_Cpp4RobotsEngine_Dir or the user
            // cancels the input box.
            while(true)
            {
                // This sets the DLL search folder, so the first P/Invoke into
                // Cpp4Robots_Engine.dll resolves against the chosen folder.
                DLL_Kernel32.SetDllDirectory(m_Cpp4RobotsEngine_Dir);

                try
                {
                    // check dll
                    DLL_Cpp4Robots.Exp_Test();
                }
                catch (Exception)
                {
                    // An empty answer or Cancel gives an empty string, which ends init with false
                    // and makes the constructor throw.
                    m_Cpp4RobotsEngine_Dir = Interaction.InputBox("Path for Cpp4Robots Extension not exist!\n\nEnter the installation path of Cpp4Robots extension", "Cpp4Robots Extension", "", 0, 0);
                    if (string.IsNullOrEmpty(m_Cpp4RobotsEngine_Dir))
                    {
                        return false;
                    }
                    else
                    {
                        // The entered path is stored in the same machine key that Set_EngineDir
                        // reads for this bitness. Writing under HKEY_LOCAL_MACHINE can throw
                        // without elevation; the path is then only used for this session.
                        try
                        {
                            if (Environment.Is64BitProcess == true)
                            {
                                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\MeltaRix\Cpp4Robots\Engine", "InstallDir", m_Cpp4RobotsEngine_Dir);
                            }
                            else
                            {
                                Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\MeltaRix\Cpp4Robots\Engine", "InstallDir", m_Cpp4RobotsEngine_Dir);
                            }
                        }
                        catch (Exception) { }
                    }
                    // The loop retries the DLL test with the path the user entered.
                    continue;
                }

                break;
            }
                        
            m_Solution = new Solution(m_Package);
            if (m_Solution == null)
            {
                return false;
            }
            m_Solution.AdviseSolutionEvents(this);
            // This fills the static C_File.m_SolutionDir with the solution folder at startup.
            m_Solution.GetInfo(out C_File.m_SolutionDir);

            m_Wnd_Output = new Window_Output(m_Package, m_DTE);
            if (m_Wnd_Output == null)
            {
                return false;
            }

            m_Wnd_StatusBar = new Window_StatusBar(m_Package);
            if (m_Wnd_StatusBar == null)
            {
                return false;
            }

            m_Wnd_ErrorList = new Window_ErrorList(m_Package);
            if (m_Wnd_ErrorList == null)
            {
                return false;
            }

            EnvDTE.Window window = m_DTE.ActiveWindow;
            if (window != null)
            {
                // 現在の ActiveWindow から親ウィンドウをたどる
                // This walks the linked frames up to the top-level IDE window, whose handle is
                // later passed to the engine as the main window.
                while(window.Type != EnvDTE.vsWindowType.vsWindowTypeMainWindow || window.LinkedWindowFrame != null)
                {
                    window = window.LinkedWindowFrame;
                    if (window == null)
                    {
                        break;
                    }
                }

                // main window
                if (window != null)
                {
                    m_HWND_VisualStudio_Main = window.HWnd;
                }
            }

            // Projects that are already open when the extension loads get the headers here,
            // because their open events have passed.
            if (m_Solution != null)
            {
                m_Solution.Set_AddIncludeHeader_AllProjects(m_Cpp4RobotsEngine_Dir);
            }

            return true;
        }

        /// <summary>
        /// Function: Create_Extension_LegoEV3
        /// </summary>
        private bool Create_Extension_LegoEV3()
        {
            // The object is created once; later calls reuse the existing extension.
            if (m_Extension_LegoEV3 != null)
                return true;

            m_Extension_LegoEV3 = new Cpp4LegoEV3(m_Package, m_Wnd_Output, m_Wnd_StatusBar, m_Wnd_ErrorList);
            if (m_Extension_LegoEV3 == null)
            {
                return false;
            }

            if (m_DTE != null)
            {
                m_Extension_LegoEV3.Set_DTE(m_DTE);
            }

            if (m_Solution != null)
            {
                m_Extension_LegoEV3.Set_Solution(m_Solution);
            }

            m_Extension_LegoEV3.Set_Parent(this);

            return true;
        }

        /// <summary>
        /// Function: Set_CmdHandler_LegoEV3
        /// </summary>
        private void Set_CmdHandler_LegoEV3(OleMenuCommandService mcs)
        {
            if (mcs == null)
                return;

            if (Create_Extension_LegoEV3() == false)
                return;

            // Connect
            CommandID menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Connect);
            // Connect and Disconnect share one callback, which can tell them apart by the menu
            // item it is given.
            MenuCommand menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.Connect_Callback), menuCommandID);
            menuItem.Enabled = true;
            menuItem.Visible = true;
            m_Extension_LegoEV3.Set_Cmd_Connect(menuItem);
            mcs.AddCommand(menuItem);

            // Disconnect
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Disconnect);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.Connect_Callback), menuCommandID);
            // Disconnect starts hidden and disabled; the extension holds both items so it can
            // switch which one is shown.
            menuItem.Enabled = false;
            menuItem.Visible = false;
            m_Extension_LegoEV3.Set_Cmd_Disconnect(menuItem);
            mcs.AddCommand(menuItem);

            // Compile One CPP file
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3CompileOne);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.CompileFile_Callback), menuCommandID);
            mcs.AddCommand(menuItem);

            // Build
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Build);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.BuildProject_Callback), menuCommandID);
            mcs.AddCommand(menuItem);

            // Rebuild
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Rebuild);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.RebuildProject_Callback), menuCommandID);
            mcs.AddCommand(menuItem);

            // Download Application
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3DownloadApp);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.DownloadApp_Callback), menuCommandID);
            mcs.AddCommand(menuItem);

            // Run Application
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3RunApp);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.RunApp_Callback), menuCommandID);
            mcs.AddCommand(menuItem);

            // Stop Application
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3StopApp);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.StopApp_Callback), menuCommandID);
            mcs.AddCommand(menuItem);

            // Delete Application
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3DeleteApp);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.DeleteApp_Callback), menuCommandID);
            mcs.AddCommand(menuItem);

            // File Explorer
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3DlgFileExplorer);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.DlgFileExplorer_Callback), menuCommandID);
            mcs.AddCommand(menuItem);

            // Settings
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Settings);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.DlgSettings_Callback), menuCommandID);
            mcs.AddCommand(menuItem);

            // Documentation
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3Doc);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.StartDoc_Callback), menuCommandID);
            mcs.AddCommand(menuItem);

            // Compile One CPP file (Solution menu)
            menuCommandID = new CommandID(CommandSet, Constant_CommandID.CMD_ID_EV3CompileOne_SolutionMenu);
            menuItem = new MenuCommand(new EventHandler(m_Extension_LegoEV3.CompileFileSolutionMenu_Callback), menuCommandID);
            mcs.AddCommand(menuItem);
        }

        /// <summary>
        /// Function: Set_EngineDir
        /// </summary>
        private void Set_EngineDir()
        {
            // The registry path is picked by process bitness: 64-bit processes read the
            // Wow6432Node keys.
            bool is64bit = Environment.Is64BitProcess;

            // HKCU Wow6432Node&Non
            try
            {
                // A missing key or value gives the empty default, and the search falls through to
                // the next location.
                if (is64bit == true)
                    m_Cpp4RobotsEngine_Dir = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Wow6432Node\MeltaRix\Cpp4Robots\Engine", "InstallDir", "");
                else
                    m_Cpp4RobotsEngine_Dir = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\MeltaRix\Cpp4Robots\Engine", "InstallDir", "");

                // The lookup order is per-user first, then per-machine, then a fixed install
                // folder.
                if (string.IsNullOrEmpty(m_Cpp4RobotsEngine_Dir) == false)
                    return;
            }
            catch (Exception) { }

            // HKLM Wow6432Node&Non
            try
            {
                if (is64bit == true)
                    m_Cpp4RobotsEngine_Dir = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\MeltaRix\Cpp4Robots\Engine", "InstallDir", "");
                else
                    m_Cpp4RobotsEngine_Dir = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\MeltaRix\Cpp4Robots\Engine", "InstallDir", "");

                if (string.IsNullOrEmpty(m_Cpp4RobotsEngine_Dir) == false)
                    return;
            }
            catch (Exception) { }

            // default
            if (is64bit == true)
                m_Cpp4RobotsEngine_Dir = @"C:\Program Files\MeltaRix\Cpp4Robots";
            else
                m_Cpp4RobotsEngine_Dir = @"C:\Program Files (x86)\MeltaRix\Cpp4Robots";
        }
    }
}
