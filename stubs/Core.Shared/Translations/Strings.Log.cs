// Stand-in for the maker's shared library: the translations of the log layer.
namespace Core.Shared.Translations
{
    public static partial class Strings
    {
        public static string string_DebugOutput => "Debug output";
        public static string string_DebugOutputInUse => "Another program already captures the debug output.";
        public static string string_DebugOutputNeedsWindows => "Debug output can be captured on Windows only; this system offers none.";
        public static string string_LimitReached => "The limit of {0} entries in memory is reached; the later entries of these files are left out:";
        public static string string_LogFiles => "Log files (tab-separated)";
    }
}
