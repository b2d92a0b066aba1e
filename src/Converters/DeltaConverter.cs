/*
 * Produces the text of the time gap between a filtered log row and the row above it. Both rows are
 * looked up by index in the filtered items of the view model held by the proxy that is passed as
 * the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Core.Shared.Utilities;
using Core.Tools.LogViewer.Views;

namespace Core.Tools.LogViewer.Converters
{
    [ValueConversion(typeof(int), typeof(string))]
    public sealed class DeltaConverter
        : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int index))
                return string.Empty;

            if (!(parameter is LogViewerViewModelProxy proxy))
                return string.Empty;

            if (proxy.Data == null)
                return string.Empty;

            var filteredItems = proxy.Data.FilterViewModel.FilteredItems;

            // An index past the end of the filtered list yields UnsetValue rather than text.
            if (index >= filteredItems.Count)
                return DependencyProperty.UnsetValue;

            // The first row has no row above it, so it shows no delta.
            if (index == 0)
                return string.Empty;

            // Rows stamped 10:00:00.700 and 10:00:01.200 give 0.5 seconds; stamps out of order
            // give a negative span.
            var delta = filteredItems[index].TimeStamp - filteredItems[index - 1].TimeStamp;

            try
            {
                // The configuration chooses between timestamp and duration formatting, and any
                // exception from formatting leaves the cell empty.
                return proxy.Data.Configuration.ShowDeltaAsTimeStamp ? delta.FormatAsTimeStamp() : delta.Format();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value;
    }
}
