// Stand-in for the maker's shared library: facts about the running process.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Core.Shared.Utilities.Process
{
    public static class HostingEnvironment
    {
        /// <summary>
        /// True inside a XAML designer's host process, where view models show sample data.
        /// </summary>
        public static bool RunningInDesigner()
        {
            var name = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
            return name.Equals("XDesProc", StringComparison.OrdinalIgnoreCase) || name.Equals("WpfSurface", StringComparison.OrdinalIgnoreCase);
        }

        public static int MaxDegreeOfParallelism => Environment.ProcessorCount;
    }

    public static class ProcessUtils
    {
        public static int GetProcessId() => Environment.ProcessId;

        /// <summary>
        /// Brings this process's main window to the front. Called on a thread with a synchronization
        /// context (a UI thread), it does so once the pending work there is done, so a window shown
        /// meanwhile is the one brought forward; without a main window it does nothing.
        /// </summary>
        public static void ActivateMe()
        {
            if (!OperatingSystem.IsWindows())
                return;

            var context = System.Threading.SynchronizationContext.Current;
            if (context != null)
                context.Post(_ => Activate(), null);
            else
                Activate();
        }

        private static void Activate()
        {
            using var process = System.Diagnostics.Process.GetCurrentProcess();
            var handle = process.MainWindowHandle;
            if (handle == IntPtr.Zero)
                return;

            if (IsIconic(handle))
                ShowWindow(handle, 9 /* SW_RESTORE */);
            SetForegroundWindow(handle);
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr handle);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr handle, int command);
    }
}
