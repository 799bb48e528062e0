// Stand-in for the members of the Visual Studio SDK (Microsoft.VisualStudio.Shell.15.0) that the
// extension calls, so that its own source files run under Mono, where the real package can't (it
// needs WPF). Same namespaces and names as the real SDK; what Visual Studio would show is printed
// by the stand-in host (VisualStudioHost).
using System;
using System.ComponentModel.Design;
using System.Threading;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Threading;

namespace Microsoft.VisualStudio
{
    public static class VSConstants
    {
        public const int S_OK = 0;
        public static readonly Guid GUID_BuildOutputWindowPane = new Guid("1BD8A850-02D1-11d1-BEE7-00A0C913D1F8");

        public enum VSITEMID : uint
        {
            Root = 0xFFFFFFFE,
        }
    }
}

namespace Microsoft.VisualStudio.Shell
{
    public abstract class Package : IServiceProvider
    {
        public static object GetGlobalService(Type serviceType)
        {
            return VisualStudioHost.GetService(null, serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return VisualStudioHost.GetService(this, serviceType);
        }
    }

    public abstract class AsyncPackage : Package
    {
        public AsyncPackage()
        {
        }

        public JoinableTaskFactory JoinableTaskFactory
        {
            get { return ThreadHelper.JoinableTaskFactory; }
        }

        public CancellationToken DisposalToken
        {
            // Always None here. In Visual Studio the token is cancelled when the package is
            // disposed.
            get { return CancellationToken.None; }
        }

        public System.Threading.Tasks.Task<object> GetServiceAsync(Type serviceType)
        {
            return System.Threading.Tasks.Task.FromResult(VisualStudioHost.GetService(this, serviceType));
        }

        protected virtual System.Threading.Tasks.Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    public class ServiceProgressData
    {
    }

    public static class ThreadHelper
    {
        public static JoinableTaskFactory JoinableTaskFactory
        {
            get { return VisualStudioHost.Context.Factory; }
        }

        public static void ThrowIfNotOnUIThread([System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = "")
        {
            if (VisualStudioHost.Context.IsOnMainThread == false)
            {
                throw new InvalidOperationException(callerMemberName + " must be called on the UI thread.");
            }
        }
    }

    public static class VsShellUtilities
    {
        public static int ShowMessageBox(IServiceProvider serviceProvider, string message, string title, OLEMSGICON icon, OLEMSGBUTTON msgButton, OLEMSGDEFBUTTON defaultButton)
        {
            VisualStudioHost.Print("MessageBox", title + ": " + message.Replace("\r", "").Replace("\n", " "));
            // Prints the text and returns IDOK at once. Visual Studio shows a modal box and
            // returns the button the user picked.
            return 1;   // IDOK
        }
    }

    public class OleMenuCommandService : MenuCommandService
    {
        public OleMenuCommandService(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
    }

    public enum TaskCategory
    {
        BuildCompile = 3,
    }

    public enum TaskErrorCategory
    {
        Error = 0,
        Warning = 1,
    }

    public enum TaskPriority
    {
        Normal = 1,
    }

    public class Task
    {
        public TaskCategory Category { get; set; }
        public string Document { get; set; }
        public int Line { get; set; }
        public TaskPriority Priority { get; set; }
        public string Text { get; set; }
    }

    public class ErrorTask : Task
    {
        public TaskErrorCategory ErrorCategory { get; set; }
    }

    public abstract class TaskProvider
    {
        public sealed class TaskCollection
        {
            /// <summary>
            /// Only prints the task and returns 0 without storing it. The real collection keeps the
            /// task and returns its index.
            /// </summary>
            public int Add(Task task)
            {
                ErrorTask sError = task as ErrorTask;
                string sCategory = (sError != null && sError.ErrorCategory == TaskErrorCategory.Warning) ? "Warning" : "Error";
                VisualStudioHost.Print("ErrorList", sCategory + " " + task.Document + "(" + (task.Line + 1) + "):" + task.Text);
                return 0;
            }

            /// <summary>
            /// Does nothing here, while Visual Studio removes every task.
            /// </summary>
            public void Clear()
            {
            }
        }

        private readonly TaskCollection m_Tasks = new TaskCollection();

        public TaskCollection Tasks
        {
            get { return m_Tasks; }
        }

        public Guid ProviderGuid { get; set; }
        public string ProviderName { get; set; }

        public void Refresh()
        {
        }
    }

    public class ErrorListProvider : TaskProvider
    {
        public ErrorListProvider(IServiceProvider provider)
        {
        }

        /// <summary>
        /// Does nothing here, while Visual Studio brings the Error List window forward.
        /// </summary>
        public void ForceShowErrors()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
        public bool AllowsBackgroundLoading { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId)
        {
        }

        public int IconResourceID { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(string resourceID, int version)
        {
        }
    }
}
