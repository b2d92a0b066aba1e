/*
 * Holds favorite entries as strings, starting as an empty array instead of null.
 */
namespace Core.Tools.LogViewer.Configuration
{
    public sealed class FavoritesConfigurationModel
    {
        public string[] Items { get; set; } = System.Array.Empty<string>();
    }
}
