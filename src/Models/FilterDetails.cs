/*
 * Bundles the values used when filtering log models: the full and filtered lists, a filter string,
 * an optional timestamp range and flags for silent updates and skipping item selection.
 */
using System;
using System.Collections.Generic;
using Core.Shared.Interfaces.Log;

namespace Core.Tools.LogViewer.Models
{
    public sealed class FilterDetails
    {
        /// <summary>
        /// One shared instance, so a change made through Default is seen by every user of Default.
        /// </summary>
        public static FilterDetails Default { get; } = new FilterDetails();
        public bool SilentUpdate { get; set; }
        public bool ContainsDelta { get; set; }
        public IList<ILogModel> LogModels { get; set; }
        public IList<ILogModel> FilteredLogModels { get; set; }
        public string Filter { get; set; }
        public bool FilterOnTimeStamp { get; set; }
        public DateTime MinimumTimeStamp { get; set; }
        public DateTime MaximumTimeStamp { get; set; }
        public bool SkipAutoSelectItem { get; set; }
    }
}
