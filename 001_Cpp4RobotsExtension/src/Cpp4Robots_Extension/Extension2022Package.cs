using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;

namespace Cpp4Robots_Extension
{
    /// <summary>
    /// Background loading is allowed; InitializeAsync switches to the UI thread before creating
    /// Cpp4Robots.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [InstalledProductRegistration("#110", "#112", "1.5.0", IconResourceID = 400)]
    [Guid(Extension2022Package.PackageGuidString)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    public sealed class Extension2022Package : AsyncPackage
    {
        /// <summary>
        /// Extension2022Package GUID string.
        /// </summary>
        public const string PackageGuidString = "ab9876e3-1a7e-4c65-b540-e41129963000";

        /// <summary>
        /// Initialization of the package; this method is called right after the package is sited, so this is the place
        /// where you can put all the initialization code that rely on services provided by VisualStudio.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token to monitor for initialization cancellation, which can occur when VS is shutting down.</param>
        /// <param name="progress">A provider for progress updates.</param>
        /// <returns>A task representing the async work of package initialization, or an already completed task if there is none. Do not return null from this method.</returns>
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // When initialized asynchronously, the current thread may be a background thread at this point.
            // Do any initialization that requires the UI thread after switching to the UI thread.
            await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            // An exception thrown while creating Cpp4Robots, such as the user cancelling the
            // engine path prompt, propagates out of package initialization.
            await Cpp4Robots.InitializeAsync(this);
        }
    }
}
