/*
 * Four read-only string keys, each equal to its own property name through nameof, so Primary holds
 * "Primary".
 */
namespace Core.Tools.LogViewer
{
    public static class Constants
    {
        public static string Primary { get; } = nameof(Primary);
        public static string Secondary { get; } = nameof(Secondary);
        public static string Foreground { get; } = nameof(Foreground);
        public static string Background { get; } = nameof(Background);
    }
}
