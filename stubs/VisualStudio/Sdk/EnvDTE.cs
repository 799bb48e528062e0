// Stand-in for the members of the EnvDTE, EnvDTE80 and VCProjectEngine automation interfaces that
// the extension calls; same names as the real interop assemblies. The stand-in host's solution
// model implements them.
using System;
using System.Collections;

namespace EnvDTE
{
    public enum vsWindowType
    {
        vsWindowTypeMainWindow = 12,
        vsWindowTypeDocument = 16,
    }

    /// <summary>
    /// These interfaces declare only a few members of the real automation interfaces, which have
    /// many more, such as DTE.Documents and Project.Kind.
    /// </summary>
    public interface DTE
    {
        Window ActiveWindow { get; }
        object ActiveSolutionProjects { get; }
        Solution Solution { get; }
        Document ActiveDocument { get; }
        void ExecuteCommand(string CommandName, string CommandArgs = "");
    }

    public interface Window
    {
        IntPtr HWnd { get; }
        vsWindowType Type { get; }
        Window LinkedWindowFrame { get; }
    }

    public interface Document
    {
        string FullName { get; }
    }

    public interface Solution
    {
        Projects Projects { get; }
        SolutionBuild SolutionBuild { get; }
    }

    public interface SolutionBuild
    {
        void Clean(bool WaitForCleanToFinish = false);
    }

    public interface Projects
    {
        int Count { get; }
        Project Item(object index);
    }

    public interface Project
    {
        string Name { get; }
        string FullName { get; }
        Properties Properties { get; }
        ConfigurationManager ConfigurationManager { get; }
        ProjectItems ProjectItems { get; }
        object Object { get; }
        void Save(string FileName = "");
    }

    /// <summary>
    /// Here ProjectItems is only enumerable. The real interface also has Count and Item.
    /// </summary>
    public interface ProjectItems : IEnumerable
    {
    }

    public interface ProjectItem
    {
        Properties Properties { get; }
        short FileCount { get; }
        ProjectItems ProjectItems { get; }
        FileCodeModel FileCodeModel { get; }
    }

    public interface FileCodeModel
    {
        string Language { get; }
    }

    public interface Properties
    {
        Property Item(object index);
    }

    public interface Property
    {
        object Value { get; }
    }

    public interface ConfigurationManager
    {
        Configuration ActiveConfiguration { get; }
    }

    public interface Configuration
    {
        string ConfigurationName { get; }
    }

    public interface UIHierarchy
    {
        object SelectedItems { get; }
    }

    public interface UIHierarchyItem
    {
        object Object { get; }
    }
}

namespace EnvDTE80
{
    public interface DTE2
    {
        ToolWindows ToolWindows { get; }
    }

    public interface ToolWindows
    {
        EnvDTE.UIHierarchy SolutionExplorer { get; }
    }
}

namespace Microsoft.VisualStudio.VCProjectEngine
{
    public interface VCProject
    {
        object Configurations { get; }
    }

    public interface IVCCollection : IEnumerable
    {
        object Item(object Index);
    }

    public interface VCConfiguration
    {
        string Evaluate(string In);
        object Tools { get; }
    }

    public interface VCCLCompilerTool
    {
        string AdditionalIncludeDirectories { get; set; }
    }
}
