using ReportDesign.Common;
using System.Diagnostics;
using System.Windows;

namespace ReportDesign.Views
{
    /// <summary>
    /// Ties a designer dialog to the window of the process that launched this one, but only when
    /// the app was started through a .vsix. In any other launch every method here returns without
    /// doing anything.
    /// </summary>
    internal class DesignerWindowHelper
    {
        /// <summary>
        /// Set the owner of the window to the initiating Visual Studio process (only used in .vsix activation)
        /// </summary>
        /// <param name="window">Window</param>
        public static void SetModalDialogDevEnv(Window window)
        {
            // A null result means the current Application is not this App, for example in a host
            // or test with a different Application. In that case the call leaves the window
            // untouched.
            var app = Application.Current as App;
            if ((app == null) || (!app.IsVsixActivation))
            {
                return;
            }

            // GetProcessById throws if no process has the parent id, for instance when the
            // launcher has already exited. Nothing here catches that.
            SetOwnerToDevEnv(Process.GetProcessById(ProcessExtensions.GetParentProcessId(Process.GetCurrentProcess())), window);
        }

        /// <summary>
        /// Clear the owner setting of the window (only used in .vsix activation)
        /// </summary>
        /// <param name="window">Window</param>
        public static void ClearModalDialogDevEnv(Window window)
        {
            var app = Application.Current as App;
            if ((app == null) || (!app.IsVsixActivation))
            {
                return;
            }

            // Unlike the set path, this checks the id before use. A zero or negative id skips
            // re-enabling and only clears the owner.
            int parentPid = ProcessExtensions.GetParentProcessId(Process.GetCurrentProcess());

            // Re-enable parent process MainWindow
            if (parentPid > 0)
            {
                var parentWindow = Process.GetProcessById(parentPid).MainWindowHandle;
                // Re-enables the launcher's main window, which was presumably disabled while the
                // dialog was modal. Without this step it could stay unresponsive after the dialog
                // closes.
                NativeMethods.EnableWindow(parentWindow, true);
            }

            // The owner is cleared after the parent window is enabled again.
            ModalWindowHelper.ClearOwner(window);
        }        

        /// <summary>
        /// Set Owner to the VisStudio/VSCode process
        /// </summary>
        /// <param name="parentProcess"></param>
        /// <param name="window"></param>
        private static void SetOwnerToDevEnv(Process parentProcess, Window window)
        {
            var owner = parentProcess.MainWindowHandle;
            // A process with no visible main window reports a zero handle. In that case the window
            // is left without an owner rather than given an invalid one.
            if (owner == System.IntPtr.Zero)
            {
                return;
            }

            ModalWindowHelper.SetOwner(owner, window);
        }
    }
}
