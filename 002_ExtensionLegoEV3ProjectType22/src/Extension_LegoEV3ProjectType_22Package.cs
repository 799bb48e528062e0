/*
 * Defines a Visual Studio async package that may load in the background and whose initialization
 * only moves to the main thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;

namespace Extension_LegoEV3ProjectType_22
{
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [Guid(PackageGuidString)]
    public sealed class Extension_LegoEV3ProjectType_22Package : AsyncPackage
    {

        /// <summary>
        /// Feeds the Guid attribute, so the registered package identity comes from this one
        /// constant.
        /// </summary>
        public const string PackageGuidString = "85e6be31-45f9-4335-8cbb-d956c47dcfd1";

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // Code added after this await runs on the UI thread; cancellation ends the wait early.
            await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
        }
    }
}
