/*
 * Holds log browse settings and converts them to and from the shared BrowseConfiguration.
 * ToBrowseConfiguration copies four settings out, while Update copies back only the sort key and
 * direction. The last-used URL list and the CSV and zip options stay local to this model.
 */
using Core.Shared.Utilities.Browse;

namespace Core.Tools.LogViewer.Configuration
{
    public sealed class LogBrowseConfigurationModel
    {
        public string SortingKey { get; set; } = "Name";
        public bool Descending { get; set; }
        public bool AutoSelectFavorites { get; set; } = true;
        public int MaxItemsPerLevel { get; set; } = 2048;
        /// <summary>
        /// Starts with three preset entries; callers can replace the whole array.
        /// </summary>
        public string[] LastUsedURLs { get; set; } = new[] { "http://localhost:5000/CameraOffloadService/v1/logfiles", "http://localhost:5001/GardatraOffloadService/v1/logfiles", "http://192.168.10.2:5001/GardatraOffloadService/v1/logfiles" };
        public bool SaveToCsvOption { get; set; }
        public bool CreateZipOption { get; set; }

        public BrowseConfiguration ToBrowseConfiguration() => new BrowseConfiguration
        {
            SortingKey = SortingKey,
            Descending = Descending,
            AutoSelectFavorites = AutoSelectFavorites,
            MaxItemsPerLevel = MaxItemsPerLevel
        };
        /// <summary>
        /// AutoSelectFavorites and MaxItemsPerLevel are not copied back, so they keep the values
        /// held here; browseConfiguration is dereferenced directly, so it must not be null.
        /// </summary>
        public void Update(BrowseConfiguration browseConfiguration)
        {
            SortingKey = browseConfiguration.SortingKey;
            Descending = browseConfiguration.Descending;
        }
    }
}
