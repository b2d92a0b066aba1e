/*
 * Reports whether a row index is the selected row of the view model held by the proxy passed as
 * the converter parameter; a missing index, proxy or proxy data gives false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Core.Shared.Utilities;
using Core.Tools.LogViewer.Views;

namespace Core.Tools.LogViewer.Converters
{
    public sealed class IndexSelectedConverter
        : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int index))
                return false;

            if (!(parameter is LogViewerViewModelProxy proxy))
                return false;

            if (proxy.Data == null)
                return false;

            // When no item is selected the result is false and IsSelected is not consulted.
            return proxy.Data.FilterViewModel.SelectedItem.IsNullOrEmpty() == false && proxy.Data.IsSelected(index);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
