using System;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

/// <summary>
/// Class:  Window_StatusBar
/// </summary>
internal class Window_StatusBar : AsyncPackage
{
    /// <summary>
    /// field: m_Package
    /// </summary>
    private AsyncPackage m_Package = null;

    /// <summary>
    /// field: m_StatusBar
    /// </summary>
    private IVsStatusbar m_StatusBar = null;

    /// <summary>
    /// field: m_ProgressCookie
    /// </summary>
    private uint m_ProgressCookie = 0;

    /// <summary>
    /// Constructor
    /// </summary>

    public Window_StatusBar(AsyncPackage package)
    {
        // Null is rejected here because every status bar lookup goes through this package as the
        // service provider.
        if (package == null)
            throw new ArgumentNullException("package");

        m_Package = package;
        m_StatusBar = null;

        // A failed lookup here is not fatal; Write and SetProgressBar_Percent retry
        // CreateStatusBar while the field is still null.
        CreateStatusBar();
    }

    /// <summary> 
    /// Function: Write   
    /// </summary>
    public bool Write(string inText, bool isBeforeClear)
    {
        if ((m_StatusBar == null) && (CreateStatusBar() == false))
            return false;

        try
        {
            // Output is unfrozen before the text changes and frozen again afterwards, so other
            // writers cannot replace this text until the next call.
            m_StatusBar.FreezeOutput(0);
            if (isBeforeClear == true)
                m_StatusBar.Clear();
            m_StatusBar.SetText(inText);
            m_StatusBar.FreezeOutput(1);
        }
        catch (Exception)
        {
            // Status bar failures are reported only through the return value so that callers can
            // carry on without it.
            return false;
        }

        return true;
    }

    /// <summary>
    /// Function:  SetProgressBar_Percent
    /// </summary>
    public bool SetProgressBar_Percent(string inText, uint inPercent)
    {
        if ((m_StatusBar == null) && (CreateStatusBar() == false))
            return false;

        try
        {
            // The cookie keeps the calls in one progress session; 0 percent ends that session, and
            // the next call starts a new one.
            // The total is fixed at 100, so inPercent is read as a percentage, e.g. 45 fills 45 of
            // 100 steps.
            m_StatusBar.Progress(ref m_ProgressCookie, (inPercent > 0) ? 1 : 0, inText, inPercent, 100);
            if (inPercent == 0)
                m_ProgressCookie = 0;
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Function: ServiceProvider
    /// </summary>
    private IServiceProvider ServiceProvider
    {
        get { return m_Package; }
    }

    /// <summary> 
    /// Function: CreateStatusBar   
    /// </summary>
    /// <returns>Boolean</returns>
    private bool CreateStatusBar()
    {
        // The result stays null when the service is missing, and the next Write or progress call
        // then tries again.
        m_StatusBar = ServiceProvider.GetService(typeof(SVsStatusbar)) as IVsStatusbar;

        if (m_StatusBar == null)
            return false;

        return true;
    }
}
