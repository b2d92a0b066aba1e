/*
 * Holds a time-stamp filter: whether it applies, its minimum and maximum bounds, and an Empty
 * accessor.
 */
namespace Core.Tools.LogViewer.Models;

using System;

public sealed class TimeStampFilterDetails : Empty
{
    public TimeStampFilterDetails()
    {
    }

    public static TimeStampFilterDetails Empty => global::Empty<TimeStampFilterDetails>.Instance;

    public bool FilterOnTimeStamp { get; set; }

    public DateTime MinimumTimeStamp { get; set; }

    public DateTime MaximumTimeStamp { get; set; }
}
