/*
 * Turns a bool into a brush for one-way WPF bindings: true paints gold and false paints white.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Core.Shared.Utilities;

namespace Core.Tools.LogViewer.Converters
{
    public sealed class BooleanToSnapshotColorConverter
        : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool, null included, yields UnsetValue, so the binding
            // behaves as if the converter produced nothing.
            if (!(value is bool flag))
                return DependencyProperty.UnsetValue;

            return flag ? Brushes.Gold : Brushes.White;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
