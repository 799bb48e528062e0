// Stand-in for Visual Studio's solution, projects, windows and automation objects (IVsSolution,
// DTE, VCProject, the Output window's Build pane, the status bar), for the stand-in host. It reads
// the .sln and each .vcxproj it names (MSBuild XML) and writes the include folders back on save.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VCProjectEngine;

class IdeSolution : IVsSolution, EnvDTE.Solution, SolutionBuild, Projects
{
    private readonly Dictionary<uint, IVsSolutionEvents> m_Sinks = new Dictionary<uint, IVsSolutionEvents>();
    private uint m_NextCookie = 1;
    private string m_File;
    public readonly List<IdeProject> m_Projects = new List<IdeProject>();

    public void Open(string inFile)
    {
        m_File = inFile;
        string sDir = Path.GetDirectoryName(inFile);
        Regex sProjectLine = new Regex("^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"([^\"]*)\"\\s*,\\s*\"([^\"]*)\"");
        foreach (string tmp in File.ReadAllLines(inFile))
        {
            Match sMatch = sProjectLine.Match(tmp);
            if (sMatch.Success && sMatch.Groups[2].Value.EndsWith(".vcxproj", StringComparison.OrdinalIgnoreCase))
            {
                IdeProject sProject = new IdeProject(sMatch.Groups[1].Value, Path.Combine(sDir, sMatch.Groups[2].Value.Replace('\\', '/')));
                m_Projects.Add(sProject);
                foreach (IVsSolutionEvents sink in m_Sinks.Values.ToList()) sink.OnAfterOpenProject(sProject, 0);
            }
        }
        foreach (IVsSolutionEvents sink in m_Sinks.Values.ToList()) sink.OnAfterOpenSolution(null, 0);
    }

    public IdeProjectItem FindItem(string inPath)
    {
        string sPath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(m_File), inPath));
        foreach (IdeProject tmp in m_Projects)
        {
            foreach (IdeProjectItem item in tmp.m_Items)
            {
                if (item.m_Path == sPath) return item;
            }
        }
        return new IdeProjectItem(null, sPath, null);
    }

    // IVsSolution
    public int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum)
    {
        // Here grfEnumFlags and rguidEnumOnlyThisType are ignored, so every project read from the
        // .sln is enumerated. Visual Studio filters the projects by those arguments.
        ppenum = new IdeEnumHierarchies(m_Projects);
        return VSConstants.S_OK;
    }

    public int GetSolutionInfo(out string pbstrSolutionDirectory, out string pbstrSolutionFile, out string pbstrUserOptsFile)
    {
        // The directory ends in a forward slash here, while Visual Studio gives it a trailing
        // backslash.
        pbstrSolutionDirectory = (m_File == null) ? null : Path.GetDirectoryName(m_File) + "/";
        pbstrSolutionFile = m_File;
        pbstrUserOptsFile = (m_File == null) ? null : Path.ChangeExtension(m_File, ".suo");
        return VSConstants.S_OK;
    }

    public int AdviseSolutionEvents(IVsSolutionEvents pSink, out uint pdwCookie)
    {
        pdwCookie = m_NextCookie++;
        m_Sinks[pdwCookie] = pSink;
        return VSConstants.S_OK;
    }

    public int UnadviseSolutionEvents(uint dwCookie)
    {
        m_Sinks.Remove(dwCookie);
        return VSConstants.S_OK;
    }

    public int SaveSolutionElement(uint grfSaveOpts, IVsHierarchy pHier, uint docCookie)
    {
        // Here grfSaveOpts and pHier are ignored, and each project is written only if its include
        // folders were set. Visual Studio saves just the element that pHier names, or the whole
        // solution when pHier is null.
        foreach (IdeProject tmp in m_Projects) tmp.Save();
        return VSConstants.S_OK;
    }

    // EnvDTE.Solution, SolutionBuild, Projects
    public Projects Projects { get { VisualStudioHost.Touch(); return this; } }
    public SolutionBuild SolutionBuild { get { return this; } }
    /// <summary>
    /// Does nothing here, unlike Visual Studio, which deletes the solution's build outputs.
    /// </summary>
    public void Clean(bool WaitForCleanToFinish = false) { }
    public int Count { get { return m_Projects.Count; } }

    public Project Item(object index)
    {
        return (index is int) ? m_Projects[(int)index - 1] : m_Projects.First(p => p.Name == (string)index);
    }
}

class IdeEnumHierarchies : IEnumHierarchies
{
    private readonly List<IdeProject> m_Projects;
    private int m_Next;

    public IdeEnumHierarchies(List<IdeProject> inProjects) { m_Projects = inProjects; }

    public int Next(uint celt, IVsHierarchy[] rgelt, out uint pceltFetched)
    {
        pceltFetched = 0;
        while (pceltFetched < celt && m_Next < m_Projects.Count) rgelt[pceltFetched++] = m_Projects[m_Next++];
        return (pceltFetched == celt) ? VSConstants.S_OK : 1;   // S_FALSE
    }
}

class IdeProperties : EnvDTE.Properties, Property
{
    private readonly Dictionary<string, object> m_Values;
    private object m_Value;

    public IdeProperties(Dictionary<string, object> inValues) { m_Values = inValues; }

    public Property Item(object index)
    {
        if (m_Values.ContainsKey((string)index) == false) throw new ArgumentException("No property " + index);
        return new IdeProperties(null) { m_Value = m_Values[(string)index] };
    }

    public object Value { get { return m_Value; } }
}

class IdeCollection : IVCCollection
{
    private readonly IList m_Items;
    private readonly Func<object, object> m_ByName;

    public IdeCollection(IList inItems, Func<object, object> inByName) { m_Items = inItems; m_ByName = inByName; }
    public object Item(object Index) { return (Index is int) ? m_Items[(int)Index - 1] : m_ByName(Index); }
    public IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }
}

class IdeProject : Project, VCProject, IVsHierarchy, ConfigurationManager, Configuration, ProjectItems
{
    public static string ActiveConfiguration = "Debug";
    public static readonly XNamespace MSBuild = "http://schemas.microsoft.com/developer/msbuild/2003";

    private readonly string m_Name;
    private readonly string m_File;
    public readonly XDocument m_Xml;
    public bool m_isDirty;
    public readonly List<IdeProjectItem> m_Items = new List<IdeProjectItem>();
    private readonly List<IdeConfiguration> m_Configurations = new List<IdeConfiguration>();

    public IdeProject(string inName, string inFile)
    {
        m_Name = inName;
        m_File = Path.GetFullPath(inFile);
        m_Xml = XDocument.Load(m_File);
        foreach (XElement tmp in m_Xml.Descendants(MSBuild + "ProjectConfiguration"))
        {
            m_Configurations.Add(new IdeConfiguration(this, (string)tmp.Element(MSBuild + "Configuration"), (string)tmp.Element(MSBuild + "Platform")));
        }
        foreach (string type in new[] { "ClCompile", "ClInclude", "None" })
        {
            foreach (XElement tmp in m_Xml.Descendants(MSBuild + type).Where(e => e.Attribute("Include") != null))
            {
                m_Items.Add(new IdeProjectItem(this, Path.GetFullPath(Path.Combine(Path.GetDirectoryName(m_File), tmp.Attribute("Include").Value.Replace('\\', '/'))), type));
            }
        }
    }

    public void Save()
    {
        if (m_isDirty == true) m_Xml.Save(m_File);
        m_isDirty = false;
    }

    // Project
    public string Name { get { return m_Name; } }
    public string FullName { get { return m_File; } }
    public EnvDTE.Properties Properties
    {
        // Only ProjectDirectory is offered, so any other name throws ArgumentException. A Visual
        // Studio project has many more properties.
        get { return new IdeProperties(new Dictionary<string, object> { { "ProjectDirectory", Path.GetDirectoryName(m_File) + "/" } }); }
    }
    public ConfigurationManager ConfigurationManager { get { return this; } }
    public ProjectItems ProjectItems { get { return this; } }
    public object Object { get { return this; } }
    public void Save(string FileName = "") { Save(); }

    // ConfigurationManager, Configuration, ProjectItems
    Configuration ConfigurationManager.ActiveConfiguration { get { return this; } }
    /// <summary>
    /// Every project reports the same static name, which is Debug unless the host changes it. In
    /// Visual Studio it is the configuration active in the solution.
    /// </summary>
    public string ConfigurationName { get { return ActiveConfiguration; } }
    public IEnumerator GetEnumerator() { return m_Items.GetEnumerator(); }

    // VCProject, IVsHierarchy
    public object Configurations { get { return new IdeCollection(m_Configurations, n => m_Configurations.First(c => c.m_Name == (string)n)); } }

    public int GetProperty(uint itemid, int propid, out object pvar)
    {
        // Only the root's ExtObject is answered, and every other item or property fails. A Visual
        // Studio hierarchy answers many more.
        pvar = (itemid == (uint)VSConstants.VSITEMID.Root && propid == (int)__VSHPROPID.VSHPROPID_ExtObject) ? this : null;
        return (pvar != null) ? VSConstants.S_OK : -2147467259;     // E_FAIL
    }
}

class IdeConfiguration : VCConfiguration, VCCLCompilerTool
{
    private readonly IdeProject m_Project;
    public readonly string m_Name;
    private readonly string m_Platform;

    public IdeConfiguration(IdeProject inProject, string inName, string inPlatform)
    {
        m_Project = inProject;
        m_Name = inName;
        m_Platform = inPlatform;
    }

    private string Condition
    {
        get { return "'$(Configuration)|$(Platform)'=='" + m_Name + "|" + m_Platform + "'"; }
    }

    // The elements of the groups whose condition is none or this configuration's.
    private IEnumerable<XElement> Groups(string inGroup)
    {
        return m_Project.m_Xml.Root.Elements(IdeProject.MSBuild + inGroup)
            .Where(g => g.Attribute("Condition") == null || g.Attribute("Condition").Value.Replace(" ", "") == Condition);
    }

    public string Evaluate(string In)
    {
        Dictionary<string, string> sValues = new Dictionary<string, string> { { "Configuration", m_Name }, { "Platform", m_Platform } };
        foreach (XElement tmp in Groups("PropertyGroup").SelectMany(g => g.Elements()))
        {
            sValues[tmp.Name.LocalName] = tmp.Value;
        }
        // Only $(Configuration), $(Platform) and elements of the matching PropertyGroups are
        // known, and a later element overrides an earlier one. Any other macro, such as
        // $(ProjectDir), becomes empty, whereas Visual Studio expands it.
        return Regex.Replace(In, @"\$\((\w+)\)", m => sValues.ContainsKey(m.Groups[1].Value) ? sValues[m.Groups[1].Value] : string.Empty);
    }

    /// <summary>
    /// Holds only the compiler tool, and any other name gives null. A Visual Studio configuration
    /// also holds the linker and other tools.
    /// </summary>
    public object Tools { get { return new IdeCollection(new[] { this }, n => ((string)n == "VCCLCompilerTool") ? this : null); } }

    public string AdditionalIncludeDirectories
    {
        get
        {
            XElement sValue = Groups("ItemDefinitionGroup").Elements(IdeProject.MSBuild + "ClCompile").Elements(IdeProject.MSBuild + "AdditionalIncludeDirectories").FirstOrDefault();
            return (sValue == null) ? string.Empty : sValue.Value;
        }
        set
        {
            XElement sGroup = Groups("ItemDefinitionGroup").FirstOrDefault(g => g.Attribute("Condition") != null);
            if (sGroup == null)
            {
                sGroup = new XElement(IdeProject.MSBuild + "ItemDefinitionGroup", new XAttribute("Condition", Condition));
                m_Project.m_Xml.Root.Add(sGroup);
            }
            XElement sTool = sGroup.Element(IdeProject.MSBuild + "ClCompile");
            if (sTool == null) sGroup.Add(sTool = new XElement(IdeProject.MSBuild + "ClCompile"));
            sTool.SetElementValue(IdeProject.MSBuild + "AdditionalIncludeDirectories", value);
            m_Project.m_isDirty = true;
        }
    }
}

class IdeProjectItem : ProjectItem, FileCodeModel, UIHierarchyItem, Document, ProjectItems
{
    public readonly IdeProject m_Project;
    public readonly string m_Path;
    private readonly string m_ItemType;

    public IdeProjectItem(IdeProject inProject, string inPath, string inItemType)
    {
        m_Project = inProject;
        m_Path = inPath;
        m_ItemType = inItemType;
    }

    public EnvDTE.Properties Properties
    {
        get
        {
            return new IdeProperties(new Dictionary<string, object>
            {
                { "Name", Path.GetFileName(m_Path) }, { "FullPath", m_Path }, { "Kind", "VCFile" }, { "ItemType", m_ItemType },
                { "FileType", (m_ItemType == "ClCompile") ? 0 : (m_ItemType == "ClInclude") ? 2 : 25 },
            });
        }
    }
    public short FileCount { get { return 1; } }
    public ProjectItems ProjectItems { get { return this; } }
    public IEnumerator GetEnumerator() { return new object[0].GetEnumerator(); }
    public FileCodeModel FileCodeModel { get { return (m_ItemType == "ClCompile" || m_ItemType == "ClInclude") ? this : null; } }
    public string Language { get { return "{B5E9BD32-6D3E-4B5D-925E-8A43B79820B4}"; } }
    public object Object { get { return this; } }
    public string FullName { get { return m_Path; } }
}

class IdeWindow : Window
{
    private readonly vsWindowType m_Type;
    private readonly IdeWindow m_Frame;
    private readonly IntPtr m_HWnd;

    public IdeWindow(vsWindowType inType, IdeWindow inFrame, int inHWnd) { m_Type = inType; m_Frame = inFrame; m_HWnd = (IntPtr)inHWnd; }
    public IntPtr HWnd { get { return m_HWnd; } }
    public vsWindowType Type { get { return m_Type; } }
    public Window LinkedWindowFrame { get { return m_Frame; } }
}

class IdeDte : DTE, DTE2, ToolWindows, UIHierarchy
{
    private readonly IdeSolution m_Solution;
    private readonly IdeWindow m_Window = new IdeWindow(vsWindowType.vsWindowTypeDocument, new IdeWindow(vsWindowType.vsWindowTypeMainWindow, null, 0x10000), 0x10010);
    private IdeProjectItem m_ActiveDocument;
    private object[] m_Selection = new object[0];

    public IdeDte(IdeSolution inSolution) { m_Solution = inSolution; }

    public void Open(IdeProjectItem inDocument) { m_ActiveDocument = inDocument; }

    public void Select(string[] inWords)
    {
        m_Selection = inWords.Skip(1).Select(w => (object)m_Solution.FindItem(w)).ToArray();
    }

    public Window ActiveWindow { get { return m_Window; } }

    public object ActiveSolutionProjects
    {
        get
        {
            VisualStudioHost.Touch();
            IdeProjectItem sItem = m_Selection.Cast<IdeProjectItem>().FirstOrDefault(i => i.m_Project != null);
            if (sItem == null) sItem = m_ActiveDocument;
            return (sItem == null || sItem.m_Project == null) ? new object[0] : new object[] { sItem.m_Project };
        }
    }

    public EnvDTE.Solution Solution { get { VisualStudioHost.Touch(); return m_Solution; } }
    public Document ActiveDocument { get { VisualStudioHost.Touch(); return m_ActiveDocument; } }
    /// <summary>
    /// Does nothing here, while Visual Studio runs the named command.
    /// </summary>
    public void ExecuteCommand(string CommandName, string CommandArgs = "") { }
    public ToolWindows ToolWindows { get { return this; } }
    public UIHierarchy SolutionExplorer { get { return this; } }
    public object SelectedItems { get { return m_Selection; } }
}

class IdeWindows : IVsOutputWindow, IVsOutputWindowPane, IVsStatusbar
{
    // The Build pane does not exist until it is created, as before a session's first build.
    private bool m_isBuildPane;

    public int CreatePane(ref Guid rguidPane, string pszPaneName, int fInitVisible, int fClearWithSolution)
    {
        // Only the Build pane is recorded, so GetPane fails for every other pane. Visual Studio
        // creates any pane asked for.
        m_isBuildPane |= (rguidPane == VSConstants.GUID_BuildOutputWindowPane);
        return VSConstants.S_OK;
    }

    public int GetPane(ref Guid rguidPane, out IVsOutputWindowPane ppPane)
    {
        ppPane = (m_isBuildPane && rguidPane == VSConstants.GUID_BuildOutputWindowPane) ? this : null;
        return (ppPane != null) ? VSConstants.S_OK : -2147467259;   // E_FAIL
    }

    public int Activate() { return VSConstants.S_OK; }
    /// <summary>
    /// Clearing does nothing here, for the pane and the status bar alike. Visual Studio empties
    /// them.
    /// </summary>
    public int Clear() { return VSConstants.S_OK; }
    public int OutputStringThreadSafe(string pszOutputString) { VisualStudioHost.Print("Output", pszOutputString); return VSConstants.S_OK; }
    public int SetText(string pszText) { VisualStudioHost.Print("Status", pszText); return VSConstants.S_OK; }
    public int FreezeOutput(int fFreeze) { return VSConstants.S_OK; }

    public int Progress(ref uint pdwCookie, int fInProgress, string pwszLabel, uint nComplete, uint nTotal)
    {
        VisualStudioHost.Print("Progress", pwszLabel + " " + nComplete + "/" + nTotal);
        return VSConstants.S_OK;
    }
}
