// Stand-in for the maker's shared library: the texts of the start, the dialogs and the browser.
namespace Core.Shared.Translations
{
    public static partial class Strings
    {
        public static string string_AlreadyRunning => "The program is already running.";
        public static string string_Browse => "Open files";
        public static string string_Cancel => "Cancel";
        public static string string_Computer => "Computer";
        public static string string_Descending => "Descending";
        public static string string_Favorites => "Favorites";
        public static string string_OK => "OK";
        public static string string_RecentFiles => "Recent files";
        public static string string_SnapshotFailed => "The snapshot could not be saved.";
        public static string string_SortBy => "Sort by";
    }
}
