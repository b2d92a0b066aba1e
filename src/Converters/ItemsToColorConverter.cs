/*
 * Multi-value converter that picks a background colour from the configuration view model for the
 * severity given as parameter, but only when the bound item count is positive.
 */
namespace Core.Tools.LogViewer.Converters;

using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ViewModels;
using Core.Shared.Interfaces.Log;

public sealed class ItemsToColorConverter : IMultiValueConverter
{
    #region IMultiValueConverter

    object IMultiValueConverter.Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
    {
        // Expects exactly two values in this order: the item count as an int, then the
        // ConfigurationViewModel; any mismatch, like a missing Severity parameter, yields
        // UnsetValue so the binding falls back to its default.
        if (values is not { Length: 2 })
        {
            return DependencyProperty.UnsetValue;
        }

        if (values[0] is not int itemCount)
        {
            return DependencyProperty.UnsetValue;
        }

        if (values[1] is not ConfigurationViewModel configurationViewModel)
        {
            return DependencyProperty.UnsetValue;
        }

        if (parameter is not Severity severity)
        {
            return DependencyProperty.UnsetValue;
        }

        // Example: a count of 3 with Severity.Error returns ErrorBackgroundColor, while a count of
        // 0, or any severity other than the three listed, returns UnsetValue.
        switch (severity)
        {
            case Severity.Warn:
                return itemCount > 0 ? configurationViewModel.WarningBackgroundColor : DependencyProperty.UnsetValue;
            case Severity.Error:
                return itemCount > 0 ? configurationViewModel.ErrorBackgroundColor : DependencyProperty.UnsetValue;
            case Severity.Fatal:
                return itemCount > 0 ? configurationViewModel.FatalBackgroundColor : DependencyProperty.UnsetValue;
            default:
                return DependencyProperty.UnsetValue;
        }
    }

    object[] IMultiValueConverter.ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
    {
        // The conversion is one-way only.
        throw new System.NotSupportedException();
    }

    #endregion
}
