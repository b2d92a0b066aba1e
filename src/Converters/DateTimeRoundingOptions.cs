/*
 * Ways to round a date-time: to the start or to the end of its day, with Unknown as the zero
 * default.
 */
namespace Core.Tools.LogViewer.Converters
{
    public enum DateTimeRoundingOptions
    {
        Unknown = 0,
        ToStartOfDay,
        ToEndOfDay
    }
}
