/*
 * Writes text to the Build pane of the Output window. The constructor looks up the pane, creating
 * it if needed. Write repeats that lookup while no pane is held, optionally clears the pane,
 * appends the text and brings the pane forward. Show opens the Output window through an automation
 * command.
 */
using System;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

class Window_Output : AsyncPackage
{
    //********************************************************************************************
    //
    //********************************************************************************************
    private AsyncPackage		    m_Package;
    /// <summary>
    /// Used only by Show, to run the "View.Output" command.
    /// </summary>
    private EnvDTE.DTE		        m_DTE;
    /// <summary>
    /// Null until CreatePane succeeds. Write tries to create it again on demand.
    /// </summary>
    private IVsOutputWindowPane     m_Pane;

    //**********************************************************************************************
    // Constructor
    //**********************************************************************************************
    public Window_Output(AsyncPackage package, EnvDTE.DTE dte)
    {
        if (package == null)
        {
            throw new ArgumentNullException("package");
        }
        if (dte == null)
        {
            throw new ArgumentNullException("DTE");
        }
        m_Package = package;
        m_DTE = dte;
        m_Pane = null;
        CreatePane();
    }

    //**********************************************************************************************
    // 
    //**********************************************************************************************
    public bool Write(string inTextLine, bool isBeforeClear)
    {
        // If the constructor failed to get the pane, the lookup is retried on each write until it
        // succeeds.
        if ((m_Pane == null) && (CreatePane() == false))
        {
            return false;
        }
        if(isBeforeClear == true)
        {
            m_Pane.Clear();
        }
        // No line break is added, so inTextLine must end with one for the next write to start on a
        // new line.
        m_Pane.OutputStringThreadSafe(inTextLine);
        m_Pane.Activate(); // Brings this pane into view.
        return true;
    }

    //**********************************************************************************************
    // 
    //**********************************************************************************************
    public bool Show()
    {
        if (m_DTE == null)
        {
            return false;
        }

        // The pane is activated only when it exists, but the command below runs either way.
        if (m_Pane != null)
        {
            m_Pane.Activate(); // Brings this pane into view.
        }

        m_DTE.ExecuteCommand("View.Output", string.Empty);

        return true;
    }

    //**********************************************************************************************
    //**********************************************************************************************
    private IServiceProvider ServiceProvider
    {
        get
        {
            // Services are resolved through the package given to the constructor.
            return m_Package;
        }
    }

    //**********************************************************************************************
    // Get the build pane of the Ouput Window
    //**********************************************************************************************
    private bool CreatePane()
    {
        // Get the Output window.
        IVsOutputWindow outputWindow = ServiceProvider.GetService(typeof(SVsOutputWindow))
                                       as IVsOutputWindow;
        if (outputWindow == null)
        {
            return false;
        }

        // Use the build pane to view Cpp4Robots information from compiler.
        Guid guidBuildOutputPane = Microsoft.VisualStudio.VSConstants.GUID_BuildOutputWindowPane;
        // GetPane fails while the Build pane does not exist yet, before the first build of the
        // session; the pane is then created here.
        if (outputWindow.GetPane(ref guidBuildOutputPane, out m_Pane) != Microsoft.VisualStudio.VSConstants.S_OK)
        {
            // The pane is created visible (1) and not cleared with the solution (0). It is then
            // fetched again to fill m_Pane.
            outputWindow.CreatePane(ref guidBuildOutputPane, "Build", 1, 0);
            if (outputWindow.GetPane(ref guidBuildOutputPane, out m_Pane) != Microsoft.VisualStudio.VSConstants.S_OK)
            {
                return false;
            }
        }
        return true;
    }
}
