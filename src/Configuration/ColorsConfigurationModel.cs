/*
 * Holds the log viewer's colors as color-name strings. Default, warning, error, fatal, begin, end
 * and highlighted lines each get a foreground and background pair, and there is one extra
 * annotation highlight color. Each property starts with a default value, and public setters let
 * callers replace it.
 */
namespace Core.Tools.LogViewer.Configuration
{
    public sealed class ColorsConfigurationModel
    {
        public string DefaultForegroundColor { get; set; } = "Blue";
        public string DefaultBackgroundColor { get; set; } = "White";
        public string WarningForegroundColor { get; set; } = "Black";
        public string WarningBackgroundColor { get; set; } = "Orange";
        public string ErrorForegroundColor { get; set; } = "White";
        public string ErrorBackgroundColor { get; set; } = "Red";
        public string FatalForegroundColor { get; set; } = "White";
        public string FatalBackgroundColor { get; set; } = "Black";
        public string BeginForegroundColor { get; set; } = "Black";
        public string BeginBackgroundColor { get; set; } = "Yellow";
        public string EndForegroundColor { get; set; } = "White";
        public string EndBackgroundColor { get; set; } = "Green";
        public string HighlightForegroundColor { get; set; } = "Black";
        public string HighlightBackgroundColor { get; set; } = "Wheat";
        public string AnnotationHighlightColor { get; set; } = "Blue";
    }
}
