// Stand-in for the maker's shared library: the translations, one plain English text per key.
using System.Reflection;

namespace Core.Shared.Translations
{
    public static partial class Strings
    {
        /// <summary>
        /// The text of a key such as nameof(Strings.string_Title_Info); any other text comes back as it is.
        /// </summary>
        public static string Lookup(string keyOrText)
        {
            if (keyOrText == null)
                return string.Empty;

            var property = typeof(Strings).GetProperty(keyOrText, BindingFlags.Public | BindingFlags.Static);
            return property?.GetValue(null) as string ?? keyOrText;
        }

        public static string string_About_Description => "Log viewer {0}\n.NET {1}\n\nPlugins:\n  {2}\n\nSearch target: {3}{4}";
        public static string string_ActiveLogFiles => "Active log files";
        public static string string_Administrator => "Administrator";
        public static string string_Audience => "Audience";
        public static string string_Cancelled => "Cancelled.";
        public static string string_CanNotFind => "Cannot find";
        public static string string_CanNotFindNextItem => "Cannot find a next {0}.";
        public static string string_CanNotFindPreviousItem => "Cannot find a previous {0}.";
        public static string string_CanNotFindTimeStamp => "Cannot find the time stamp {0}.";
        public static string string_Category => "Category";
        public static string string_ClassName => "Class name";
        public static string string_Delta => "Delta";
        public static string string_Errors => "Errors";
        public static string string_Fatals => "Fatals";
        public static string string_FileIsEmpty => "The file is empty.";
        public static string string_FileName => "File name";
        public static string string_FileNotExist => "The file does not exist.";
        public static string string_Flagged => "Flagged";
        public static string string_Items => "Items";
        public static string string_KB5022083 => "The document cannot be shown: this system refuses XPS documents (KB5022083).";
        public static string string_LoggingBetween => "Logging between {0} and {1}";
        public static string string_Message => "Message";
        public static string string_NextNewColumnValue => "Next new {0} value";
        public static string string_NextSameColumnValue => "Next same {0} value";
        public static string string_NoCompatiblePlugin => "No plugin can read {0}.";
        public static string string_NoLogging => "These files hold no logging:";
        public static string string_NoPluginFound => "No plugin can read this file:";
        public static string string_Originator => "Originator";
        public static string string_PreviousNewColumnValue => "Previous new {0} value";
        public static string string_PreviousSameColumnValue => "Previous same {0} value";
        public static string string_Process => "Process";
        public static string string_ProcessId => "Process id";
        public static string string_SearchTarget_Audience => "Audience";
        public static string string_SearchTarget_Category => "Category";
        public static string string_SearchTarget_ClassName => "Class name";
        public static string string_SearchTarget_Delta => "Delta";
        public static string string_SearchTarget_Error => "Error";
        public static string string_SearchTarget_Fatal => "Fatal";
        public static string string_SearchTarget_Flagged => "Flagged";
        public static string string_SearchTarget_Message => "Message";
        public static string string_SearchTarget_Originator => "Originator";
        public static string string_SearchTarget_Process => "Process";
        public static string string_SearchTarget_Severity => "Severity";
        public static string string_SearchTarget_Text => "Text";
        public static string string_SearchTarget_Thread => "Thread";
        public static string string_SearchTarget_Warning => "Warning";
        public static string string_Severity => "Severity";
        public static string string_SwitchedRenderMode => "The render mode is now:";
        public static string string_Thread => "Thread";
        public static string string_ThreadId => "Thread id";
        public static string string_TimeStamp => "Time stamp";
        public static string string_Title_Disclaimer => "for diagnosis only";
        public static string string_Title_Info => "Information";
        public static string string_Title_LogViewer => "Log Viewer";
        public static string string_Title_Oops => "Oops";
        public static string string_ToolTip_ClickToHideColumns => "Click to hide the optional columns";
        public static string string_ToolTip_ClickToShowColumns => "Click to show the optional columns";
        public static string string_Warnings => "Warnings";
    }
}
