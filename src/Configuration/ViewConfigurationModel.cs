/*
 * Holds display settings for the log view: visible columns, tooltip timeout, font and font size
 * for log lines, and scrolling options.
 */
using Core.Shared.Translations;

namespace Core.Tools.LogViewer.Configuration
{
    public sealed class ViewConfigurationModel
    {
        /// <summary>
        /// The delta column name comes from the translation strings, unlike the other fixed column
        /// names.
        /// </summary>
        public string[] VisibleColumns { get; set; } = { "TimeStamp", Strings.string_Delta, "FileName", "Originator", "ProcessId", "ThreadId", "Audience", "Severity", "ClassName", "Message" };
        public int ToolTipTimeoutInSeconds { get; set; } = 30;
        public string FontForLogLines { get; set; } = "Consolas";
        public int FontSizeForLogLines { get; set; } = 12;
        public bool ShowScrollBarAnnotations { get; set; } = true;
        public bool DeferredScrolling { get; set; } = true;
    }
}
