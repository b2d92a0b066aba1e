/*
 * Sort settings: a key name that defaults to "TimeStamp", and a direction that is ascending unless
 * Descending is set.
 */
namespace Core.Tools.LogViewer.Configuration
{
    public sealed class SortingConfigurationModel
    {
        public string SortingKey { get; set; } = "TimeStamp";

        public bool Descending { get; set; }
    }
}
