/*
 * Per-viewer session state: open files, filter text, time-stamp bounds and a selected log
 * timestamp, with Reset restoring the defaults.
 */
using System;
using Core.Tools.LogViewer.Models;

namespace Core.Tools.LogViewer.Session
{
    public sealed class ViewerSessionModel
    {
        public void Reset()
        {
            Files = Array.Empty<string>();
            // After Reset, Filter is the empty string, while a fresh instance starts with it null.
            Filter = string.Empty;
            FilterOnTimeStamp = false;
            MinimumTimeStamp = default;
            MaximumTimeStamp = default;
            SelectedLogModel = default;
        }

        public string[] Files { get; set; } = Array.Empty<string>();
        public string Filter { get; set; }
        public bool FilterOnTimeStamp { get; set; }
        public DateTime MinimumTimeStamp { get; set; }
        public DateTime MaximumTimeStamp { get; set; }
        public DateTime SelectedLogModel { get; set; }

        /// <summary>
        /// Builds a new object on every read, so edits to the returned object do not change this
        /// session.
        /// </summary>
        public TimeStampFilterDetails TimeStampFilter => new()
        {
            FilterOnTimeStamp = FilterOnTimeStamp,
            MinimumTimeStamp = MinimumTimeStamp,
            MaximumTimeStamp = MaximumTimeStamp
        };
    }
}
