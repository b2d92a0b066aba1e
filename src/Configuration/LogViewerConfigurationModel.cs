/*
 * Holds the log viewer's settings and their defaults: polling, history spans, an in-memory record
 * cap, save and custom paths, display toggles, delta thresholds and nested groups of settings.
 * Each nested group is created by its initializer, so none of them is null unless a caller assigns
 * null. The constructor then sets the inherited UI window state to maximized and seeds the filter
 * favorites with three severity entries.
 */
using Core.Shared.Presentation.Configuration;
using Core.Shared.Utilities.Log;
using Core.Shared.Utilities.Snapshot;
using Core.Tools.LogViewer.ViewModels;
using System;

namespace Core.Tools.LogViewer.Configuration
{
    public sealed class LogViewerConfigurationModel : UIConfigurationModel
    {
        public double PollIntervalInSeconds { get; set; } = 2;
        /// <summary>
        /// Derived from PollIntervalInSeconds on every read and never stored, so only the seconds
        /// value needs setting; the default 2 gives 00:00:02.
        /// </summary>
        public TimeSpan PollInterval
        {
            get
            {
                return TimeSpan.FromSeconds(PollIntervalInSeconds);
            }
        }

        public int LiveHistoryInHours { get; set; } = 8;

        public int MaxLogModelsInMemory { get; set; } = 3000000;

        /// <summary>
        /// No initializer, so this defaults to 0, unlike LiveHistoryInHours.
        /// </summary>
        public int HistoryInDays { get; set; }

        public bool LiveModeEnabled { get; set; }

        /// <summary>
        /// This and CustomPath both default to the user's Personal folder, which is Documents on
        /// Windows.
        /// </summary>
        public string SaveToPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public string CustomPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        public bool ShowDeltaAsTimeStamp { get; set; } = false;

        public bool DetailsWrapText { get; set; } = false;

        public SearchTargets SearchTarget { get; set; } = SearchTargets.Originator;

        public bool RememberLastSession { get; set; } = false;

        public double DeltaWarningAfterSeconds { get; set; } = 2;

        /// <summary>
        /// The defaults keep the warning threshold (2 s) below the error threshold (10 s), but
        /// nothing here enforces that order.
        /// </summary>
        public double DeltaErrorAfterSeconds { get; set; } = 10;

        public LoggingConfigurationModel Logging { get; set; } = new LoggingConfigurationModel();

        public ViewConfigurationModel View { get; set; } = new ViewConfigurationModel();

        public SortingConfigurationModel Sorting { get; set; } = new SortingConfigurationModel();

        public FavoritesConfigurationModel FilterFavorites { get; set; } = new FavoritesConfigurationModel();

        public FavoritesConfigurationModel HighlightFavorites { get; set; } = new FavoritesConfigurationModel();

        public SnapshotConfigurationModel Snapshot { get; set; } = new SnapshotConfigurationModel();

        public ColorsConfigurationModel Colors { get; set; } = new ColorsConfigurationModel();

        public LogBrowseConfigurationModel Browse { get; set; } = new LogBrowseConfigurationModel();

        public LogViewerConfigurationModel()
        {
            UI.WindowState = Shared.Interfaces.Windows.WindowState.Maximized;

            // Property initializers run before this body, so FilterFavorites already exists and
            // its Items are replaced here.
            FilterFavorites.Items = new string[] { "[S]Warning", "[S]Error", "[S]Fatal" };
        }
    }
}
