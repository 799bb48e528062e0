/*
 * Shows GCC compiler or linker output in the Error List. The constructor creates an
 * ErrorListProvider for the package. Write_GCCBuild splits the build text into lines and hands
 * each line to the compile or link parser in GCC_Build. Each recognised line becomes an error or
 * warning task, and the Error List is then brought forward. Clear removes every task this provider
 * added.
 */
using System;
using Microsoft.VisualStudio.Shell;
using System.IO;

class Window_ErrorList
{
    //********************************************************************************************
    //
    //********************************************************************************************
    AsyncPackage m_Package;

    /// <summary>
    /// All tasks written here go through this provider, and every public method returns early while
    /// it is null.
    /// </summary>
    private ErrorListProvider   m_Provider_ErrorList;

    /// <summary>
    /// Becomes true only after Init has created and named the provider.
    /// </summary>
    bool        m_isInit;

    //**********************************************************************************************
    //**********************************************************************************************
    public Window_ErrorList(AsyncPackage package)
    {
        if (package == null)
        {
            throw new ArgumentNullException("package");
        }
        // The fields are reset before Init fills them in. The null check above means Init always
        // receives a package.
        m_Package = null;
        m_Provider_ErrorList = null;
        m_isInit = false;
        Init(package);
    }
    
    //**********************************************************************************************
    //**********************************************************************************************
    public bool isInit()
    {
        return m_isInit;
    }

    //**********************************************************************************************
    //**********************************************************************************************
    public void Clear()
    {
        if (m_Provider_ErrorList == null)
        {
            return;
        }
        m_Provider_ErrorList.Tasks.Clear();
        m_Provider_ErrorList.Refresh();
    }

    //**********************************************************************************************
    //Analyze make output and outut message to Error list.
    //**********************************************************************************************
    public bool Write_GCCBuild(string inBuildMsg, bool isLink, bool isClearBefore)
    {
        if (m_Provider_ErrorList == null)
        {
            return false;
        }

        // With isClearBefore false, new tasks are added after those of earlier calls, so compile
        // and link output can appear together.
        if (isClearBefore == true)
        {
            m_Provider_ErrorList.Tasks.Clear();
            m_Provider_ErrorList.Refresh();
        }
        var sReader = new System.IO.StringReader(inBuildMsg);
        string sLine;
        do
        {
            // ReadLine returns null after the last line, and that null also ends the do-while
            // below.
            sLine = sReader.ReadLine();

            // Empty lines are skipped. continue jumps to the loop condition, which stops only on
            // null.
            if (sLine == null || sLine == string.Empty)
            {
                continue;
            }
            else
            {
                string sFile    = null;
                UInt32 sLineNo  = 0;
                string sText    = null;
                GCC_Build.E_ErrorType sType = GCC_Build.E_ErrorType.Err_Type_None;
                bool    sResultOK = false;
                //sLine = File path + Line NO + Text
                if (isLink == true)
                {
                    //The original message is not error and warning.
                    sResultOK = GCC_Build.Output_ParseString_Link(sLine, ref sFile, ref sLineNo, ref sText, ref sType);
                }
                else
                {
                    // isLink chooses the parser. Lines either parser rejects produce no task.
                    sResultOK = GCC_Build.Output_ParseString_Compile(sLine, ref sFile, ref sLineNo, ref sText, ref sType);
                }
                if (sResultOK == true)
                {   //This message is error or warning, output into error list
                    ErrorTask sTask = new ErrorTask();
                    sTask.Category = TaskCategory.BuildCompile;
                    // Any type other than Err_Type_Error becomes a warning. Both parsers set Error
                    // or Warning whenever they return true.
                    if (sType == GCC_Build.E_ErrorType.Err_Type_Error)
                    {
                        sTask.ErrorCategory = TaskErrorCategory.Error;
                    }
                    else
                    {
                        sTask.ErrorCategory = TaskErrorCategory.Warning;
                    }
                    sTask.Document = sFile;
                    sTask.Line = (int)sLineNo - 1;
                    sTask.Priority = TaskPriority.Normal;
                    sTask.Text = sText;

                    m_Provider_ErrorList.Tasks.Add(sTask);
                }
            }
        }
        while (sLine != null);

        // The Error List is shown and refreshed even when no line produced a task.
        m_Provider_ErrorList.ForceShowErrors();
        m_Provider_ErrorList.Refresh();   //Refresh
        return true;
    }

    //**********************************************************************************************
    //**********************************************************************************************
    private bool Init(AsyncPackage package)
    {
        if (package == null)
        {
            return false;
        }
        else
        {
            m_Package = package;
        }

        m_Provider_ErrorList = new ErrorListProvider(package);
        if (m_Provider_ErrorList == null)
        {
            return false;
        }

        // A fixed GUID and name identify this provider's tasks in the Error List.
        m_Provider_ErrorList.ProviderGuid = new Guid("52FB32C6-4A05-4FDC-B357-D89A699C1E38");
        m_Provider_ErrorList.ProviderName = "MyErrList";
        m_isInit = true;

        return true;
    }
}
