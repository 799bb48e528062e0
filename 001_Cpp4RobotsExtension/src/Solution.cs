// ==============================================================================================
//  Description : 1)Provide solution's opeartion fuctions.
//
//                2)Store files information, which had been selected in solution explorer, to last compilation information list,
//                 Let extension can access the files information
// ==============================================================================================
using System;
using System.Collections.Generic;
using EnvDTE80;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.IO;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.VCProjectEngine;

/// <summary>
/// Wraps the solution service and Solution Explorer. The constructor gets the automation object and
/// the Solution Explorer hierarchy. AdviseSolutionEvents must run before GetInfo or
/// Set_AddIncludeHeader_AllProjects, because both return false while m_Solution is null.
/// UnadviseSolutionEvents releases the subscription and the service again.
/// </summary>
class Solution : AsyncPackage
{
    //**************************************************************************i******************
    //
    //********************************************************************************************
    AsyncPackage        m_Package;
    /// <summary>
    /// Set only by AdviseSolutionEvents and cleared by UnadviseSolutionEvents. Null means no
    /// subscription is active.
    /// </summary>
    IVsSolution         m_Solution;
    /// <summary>
    /// 0xFFFFFFFF marks that no event cookie is held.
    /// </summary>
    private uint        m_SolutionEventsID  = 0xFFFFFFFF;
    //
    DTE2                m_DTE2              = null;
    UIHierarchy         m_UIHierarchy       = null;
    //
    public Solution(AsyncPackage package)
    {
        if (package == null)
        {
            throw new ArgumentNullException("package");
        }
        m_Package = package;
        m_Solution = null;
        m_SolutionEventsID = 0xFFFFFFFF;
        // The automation object comes from the global service provider. If it is missing,
        // m_UIHierarchy stays null and GetSelectedFiles returns false.
        m_DTE2 = (DTE2)Package.GetGlobalService(typeof(SDTE));
        m_UIHierarchy = null;
        if (m_DTE2 != null)
        {
            //要获取选择的文件，只能从SolutionExplorer中获取，通过solution获得不了。
            //我原始的提取方式是通过solution获得的。
            m_UIHierarchy = m_DTE2.ToolWindows.SolutionExplorer;
        }
    }

    //**********************************************************************************************
    // 
    //**********************************************************************************************
    public bool GetInfo(out string outDir)
    {
        if (m_Solution == null)
        {
            outDir = string.Empty;
            return false;
        }

        string sSolution, sSolutionFile, sUserOption;
        // Only the first out value, the solution directory, is returned. The solution file and
        // user-options names are discarded.
        m_Solution.GetSolutionInfo(out sSolution, out sSolutionFile, out sUserOption);
        outDir = sSolution;
        return true;
    }

    //**********************************************************************************************
    //Obtain selected files in solution expositor.
    //**********************************************************************************************
    public bool GetSelectedFiles(ref List<C_File> outFiles)
    {
        // The list is cleared first, so it only ever holds this call's selection, and it is empty
        // whenever the method returns false.
        outFiles.Clear();   
        if (m_DTE2 == null)
        {
            return false;
        }
        if (m_UIHierarchy == null)
        {
            return false;
        }
        Array sSelectedItems = m_UIHierarchy.SelectedItems as Array;
        if (sSelectedItems == null)
        {
            // With no selection the method returns true and the list is empty, so true does not
            // mean a file was found.
            return true;    //Whether there is at lease one file selected.
        }

        foreach (UIHierarchyItem tmp in sSelectedItems)
        {                                                                
            if (tmp == null)
            {
                continue;
            }
            // Selected nodes whose object is not a ProjectItem are skipped.
            ProjectItem sProjectItem = tmp.Object as ProjectItem;
            if (sProjectItem != null)
            {
                int sFileType = Int32.Parse(sProjectItem.Properties.Item("FileType").Value.ToString());
                //**************************************************************************************
                // filetyp = 0, source file.
                // fileType = 2, header file.
                // filetype = 25, VCProject?
                //**************************************************************************************
                C_File sFile    = new C_File();
                sFile.m_Name    = sProjectItem.Properties.Item("Name").Value.ToString();
                sFile.m_PathName = sProjectItem.Properties.Item("FullPath").Value.ToString();
                if(sFileType == 0)
                {
                    // For FileType 0 the extension decides between C and C++. It is compared in
                    // lowercase, so "Main.CPP" counts as C++, and any other extension becomes
                    // FileType_None.
                    string sFileExtension = Path.GetExtension(sFile.m_Name);
                    if (sFileExtension.ToLower() == ".c")
                    {
                        sFile.m_Type = C_File.E_FileType.FileType_c;
                    }
                    else if (sFileExtension.ToLower() == ".cpp")
                    {
                        sFile.m_Type = C_File.E_FileType.FileType_cpp;
                    }
                    else
                    {
                        sFile.m_Type = C_File.E_FileType.FileType_None;
                    }
                }
                else if (sFileType == 2)
                {
                    sFile.m_Type = C_File.E_FileType.FileType_h;
                }
                else if (sFileType == 25)
                {
                    // For FileType 25 only the .rsf and .rgf extensions get their own types;
                    // anything else is FileType_None.
                    string sFileExtension = Path.GetExtension(sFile.m_Name);
                    if (sFileExtension.ToLower() == ".rsf")
                    {
                        sFile.m_Type = C_File.E_FileType.FileType_rsf;
                    }
                    else if (sFileExtension.ToLower() == ".rgf")
                    {
                        sFile.m_Type = C_File.E_FileType.FileType_rgf;
                    }
                    else
                    {                                               
                        sFile.m_Type = C_File.E_FileType.FileType_None;
                    }
                }
                else
                {
                    sFile.m_Type = C_File.E_FileType.FileType_None;
                }
                // An item whose file is not on disk is skipped.
                try
                {
                    // A failure either reading the length or hashing the file drops the item.
                    sFile.m_Size    = new FileInfo(sFile.m_PathName).Length;
                    sFile.Set_Hash();                               //Set this file hash value
                }
                catch (Exception)
                {
                    continue;
                }

                //Add files into files list
                outFiles.Add(sFile);
            }
        }
        return true;
    }

    //** ****************************************
    public void AdviseSolutionEvents(IVsSolutionEvents pSink)
    {
        // Any earlier subscription is released first, so at most one sink is advised at a time.
        UnadviseSolutionEvents();

        // The service is looked up through the package given to the constructor, via the
        // ServiceProvider property.
        m_Solution = ServiceProvider.GetService(typeof(SVsSolution)) as IVsSolution;
        if (m_Solution == null)
        {
            return;
        }

        // The cookie returned here is the one UnadviseSolutionEvents later passes back.
        m_Solution.AdviseSolutionEvents(pSink, out m_SolutionEventsID);
    }

    //** ****************************************
    public void UnadviseSolutionEvents()
    {
        if (m_Solution == null)
        {
            return;
        }

        // With no cookie there is nothing to unadvise, but the reference to the service is still
        // dropped.
        if (m_SolutionEventsID == 0xFFFFFFFF)
        {
            m_Solution = null;
            return;
        }

        m_Solution.UnadviseSolutionEvents(m_SolutionEventsID);
        m_SolutionEventsID = 0xFFFFFFFF;
        m_Solution = null;
    }

    //**********************************************************************************************
    // Set include header files path
    //**********************************************************************************************
    public bool Set_AddIncludeHeader_AllProjects(string inCpp4RobotsEngineDir)
    {
        if (m_Solution == null)
        {
            return false;
        }

        IEnumHierarchies sEnumHierarchies;
        Guid sGuidProject = Guid.Empty;
        // Only projects loaded in the solution are enumerated.
        if (m_Solution.GetProjectEnum((uint)__VSENUMPROJFLAGS.EPF_LOADEDINSOLUTION,
                                     ref sGuidProject, out sEnumHierarchies) != VSConstants.S_OK)
        {
            return false;
        }

        IVsHierarchy[] sHierarchyProjects = new IVsHierarchy[1];
        List<IVsHierarchy> sProjects = new List<IVsHierarchy>();
        uint sFetched;
        // Every loaded project is fetched, one at a time through the single slot, and updated below.
        while (sEnumHierarchies.Next(1, sHierarchyProjects, out sFetched) == VSConstants.S_OK
                          && sFetched == 1)
        {
            if (sHierarchyProjects.Length != 0 && sHierarchyProjects[0] != null)
            {
                sProjects.Add(sHierarchyProjects[0]);
            }
        }

        bool isConfigChange = false;
        foreach (IVsHierarchy tmp in sProjects)
        {
            if (tmp == null)
            {
                continue;
            }
            object project;
            // The project's automation object is read from the hierarchy root. Hierarchies that
            // give no Project, or a project that is not a VCProject, are skipped below.
            tmp.GetProperty((uint)VSConstants.VSITEMID.Root,
                            (int)__VSHPROPID.VSHPROPID_ExtObject, out project);
            EnvDTE.Project p = project as EnvDTE.Project;

            if (p == null)
            {
                continue;
            }
            var sVcProject = p.Object as VCProject;
            if (sVcProject == null)
            {
                continue;
            }

            // Each configuration is checked and changed on its own, so the include path can be
            // added to one configuration while another is left alone.
            var sConfigs = sVcProject.Configurations as IVCCollection;
            foreach (VCConfiguration tmp2 in sConfigs)
            {
                if (tmp2 == null)
                {
                    continue;
                }

                //Only check for Cpp4Robots Project
                try
                {
                    // The configuration's evaluated target extension decides whether it is a
                    // Cpp4Robots configuration. If evaluation throws, the configuration is
                    // skipped.
                    string sProjectTargetExt = tmp2.Evaluate("$(TargetExt)");
                    if (Constant_TargetExt.isProject_Cpp4Robots(sProjectTargetExt) == false)
                    {
                        continue;
                    }
                }
                catch (Exception)
                {
                    continue;
                }


                //=======================================
                VCCLCompilerTool sCppTool = (VCCLCompilerTool)((IVCCollection)tmp2.Tools).Item("VCCLCompilerTool");
                // An empty include list is set to the engine's API include directory, built from
                // inCpp4RobotsEngineDir plus a fixed relative path.
                if (string.IsNullOrEmpty(sCppTool.AdditionalIncludeDirectories) == true)
                {
                    sCppTool.AdditionalIncludeDirectories = inCpp4RobotsEngineDir + "\\TargetDevice\\Lego\\EV3\\API\\include";
                    isConfigChange = true;
                }
                else
                {
                    string[] sAddedDirs;
                    C_Utils_String.Split(sCppTool.AdditionalIncludeDirectories, ';', out sAddedDirs);
                    bool isExisted = false;
                    foreach (string tmp3 in sAddedDirs)
                    {
                        // Each entry is lowercased and checked for either of two known
                        // include-directory names. A match in any entry means the directory is
                        // already present, and nothing is appended.
                        if (tmp3.ToLower().Contains(Constant_Directory_IncludeHeader.IncludeHeader_LegoEV3_1))
                        {
                            isExisted = true;
                        }
                        else if (tmp3.ToLower().Contains(Constant_Directory_IncludeHeader.IncludeHeader_LegoEV3_2))
                        {
                            isExisted = true;
                        }
                    }

                    if (isExisted == false)
                    {
                        //******************************************************************************
                        //New API directory was not existed, need added it.
                        //******************************************************************************
                        sCppTool.AdditionalIncludeDirectories = sCppTool.AdditionalIncludeDirectories +
                            ";" + inCpp4RobotsEngineDir + "\\TargetDevice\\Lego\\EV3\\API\\include";
                        isConfigChange = true;
                    }
                }
            }

            // isConfigChange is set to false only once, before the project loop. After one project
            // changes, the save is requested again for every later project.
            if (isConfigChange == true)
            {                                                              //IVsHierarchy of solution.
                // SLNSAVEOPT_SaveIfDirty with a null hierarchy saves the solution only when it has
                // unsaved changes.
                m_Solution.SaveSolutionElement((uint)__VSSLNSAVEOPTIONS.SLNSAVEOPT_SaveIfDirty, null, 0);
            }
        }

        return true;
    }

    //**********************************************************************************************
    //**********************************************************************************************
    private IServiceProvider ServiceProvider
    {
        // Services are resolved through the package given to the constructor.
        get 
        {
            return m_Package;
        }
    }
}
