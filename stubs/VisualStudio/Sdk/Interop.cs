// Stand-in for the members of Microsoft.VisualStudio.Shell.Interop that the extension calls; same
// names and signatures as the real interop assembly. The stand-in host implements them.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Shell.Interop
{
    public interface SVsSolution { }
    public interface SVsOutputWindow { }
    public interface SVsStatusbar { }
    public interface SDTE { }

    public enum OLEMSGICON { OLEMSGICON_CRITICAL = 1, OLEMSGICON_WARNING = 3 }
    public enum OLEMSGBUTTON { OLEMSGBUTTON_OK = 0 }
    public enum OLEMSGDEFBUTTON { OLEMSGDEFBUTTON_FIRST = 0, OLEMSGDEFBUTTON_SECOND = 1 }

    /// <summary>
    /// Each of these three enums holds one value, while the real ones have many more.
    /// </summary>
    public enum __VSENUMPROJFLAGS { EPF_LOADEDINSOLUTION = 1 }
    public enum __VSHPROPID { VSHPROPID_ExtObject = -2027 }
    public enum __VSSLNSAVEOPTIONS { SLNSAVEOPT_SaveIfDirty = 0 }

    public interface IVsHierarchy
    {
        int GetProperty(uint itemid, int propid, out object pvar);
    }

    public interface IEnumHierarchies
    {
        int Next(uint celt, [Out] IVsHierarchy[] rgelt, out uint pceltFetched);
    }

    public interface IVsSolutionEvents
    {
        int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded);
        int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel);
        int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved);
        int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy);
        int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel);
        int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy);
        int OnAfterOpenSolution(object pUnkReserved, int fNewSolution);
        int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel);
        int OnBeforeCloseSolution(object pUnkReserved);
        int OnAfterCloseSolution(object pUnkReserved);
    }

    public interface IVsSolutionEvents2 : IVsSolutionEvents
    {
        int OnAfterMergeSolution(object pUnkReserved);
    }

    public interface IVsSolutionEvents3 : IVsSolutionEvents2
    {
        int OnBeforeOpeningChildren(IVsHierarchy pHierarchy);
        int OnAfterOpeningChildren(IVsHierarchy pHierarchy);
        int OnBeforeClosingChildren(IVsHierarchy pHierarchy);
        int OnAfterClosingChildren(IVsHierarchy pHierarchy);
    }

    /// <summary>
    /// Only five of the real IVsSolution's many methods are declared. None of these interfaces
    /// carries the ComImport and Guid attributes of the real interop types.
    /// </summary>
    public interface IVsSolution
    {
        int GetProjectEnum(uint grfEnumFlags, ref Guid rguidEnumOnlyThisType, out IEnumHierarchies ppenum);
        int GetSolutionInfo(out string pbstrSolutionDirectory, out string pbstrSolutionFile, out string pbstrUserOptsFile);
        int AdviseSolutionEvents(IVsSolutionEvents pSink, out uint pdwCookie);
        int UnadviseSolutionEvents(uint dwCookie);
        int SaveSolutionElement(uint grfSaveOpts, IVsHierarchy pHier, uint docCookie);
    }

    public interface IVsOutputWindowPane
    {
        int Activate();
        int Clear();
        int OutputStringThreadSafe(string pszOutputString);
    }

    public interface IVsOutputWindow
    {
        int CreatePane(ref Guid rguidPane, string pszPaneName, int fInitVisible, int fClearWithSolution);
        int GetPane(ref Guid rguidPane, out IVsOutputWindowPane ppPane);
    }

    public interface IVsStatusbar
    {
        int Clear();
        int SetText(string pszText);
        int Progress(ref uint pdwCookie, int fInProgress, string pwszLabel, uint nComplete, uint nTotal);
        int FreezeOutput(int fFreeze);
    }
}
