/*
 * Value converter that passes values to the view untouched and, on the way back, rounds a DateTime
 * according to the DateTimeRoundingOptions given as the converter parameter.
 */
using System.Globalization;
using System;
using System.Windows.Data;

namespace Core.Tools.LogViewer.Converters;

public sealed class DateTimeRoundOnSetConverter : IValueConverter
{
    #region IValueConverter

    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value that is not a DateTime, or a parameter that is not a rounding option, goes back
        // unchanged.
        if (value is not DateTime dateTime)
        {
            return value;
        }

        if (parameter is not DateTimeRoundingOptions dateTimeRoundingOptions)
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
            // An enum value outside the three handled cases throws instead of passing the date
            // through.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    #endregion
}
