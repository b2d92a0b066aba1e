// Stand-in for the maker's shared library: facts about the running process.
using System;
using System.Diagnostics;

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
    }
}
