using System.Globalization;
using System;
using System.Windows.Data;

namespace Core.Tools.LogViewer.Converters;

/// <summary>
/// Passes dates through unchanged on display and rounds them only when the user sets a value back
/// to the source.
/// </summary>
public sealed class DateTimeRoundOnSetConverter : IValueConverter
{
    #region IValueConverter

    object IValueConverter.Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }

    object IValueConverter.ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
        DateTime dateTime;
        if (value is DateTime d)
        {
            dateTime = d;
        }
        else
        {
            // Non-DateTime values, and a missing or non-option parameter, go back untouched.
            return value;
        }

        DateTimeRoundingOptions dateTimeRoundingOptions;
        if (parameter is DateTimeRoundingOptions t)
        {
            dateTimeRoundingOptions = t;
        }
        else
        {
            return value;
        }

        switch (dateTimeRoundingOptions)
        {
            case DateTimeRoundingOptions.Unknown:
                return dateTime;
            case DateTimeRoundingOptions.ToStartOfDay:
                return dateTime.ToStartOfDay();
            case DateTimeRoundingOptions.ToEndOfDay:
                return dateTime.ToEndOfDay();
            // An undefined enum value throws rather than storing an unrounded date.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    #endregion
}
