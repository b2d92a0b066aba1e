/*
 * Picks a foreground or background brush for a filtered row from the time gap between it and the
 * previous row. The converter parameter chooses the side: Constants.Foreground selects the
 * foreground brush and any other string selects the background brush. The checks run in a fixed
 * order and the first one that applies wins: selected row, error gap, warning gap, highlight
 * match, then the default colors.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Core.Shared.Utilities;
using Core.Tools.LogViewer.ViewModels;

namespace Core.Tools.LogViewer.Converters
{
    public sealed class DeltaToColorConverter
        : IMultiValueConverter
    {
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is int index))
                return DependencyProperty.UnsetValue;

            if (!(values[1] is LogViewerViewModel logViewerViewModel))
                return DependencyProperty.UnsetValue;

            if (!(parameter is string colorProperty))
                return DependencyProperty.UnsetValue;

            // An out-of-range index yields UnsetValue instead of throwing.
            if (index >= logViewerViewModel.FilterViewModel.FilteredItems.Count)
                return DependencyProperty.UnsetValue;

            var logModel = logViewerViewModel.FilterViewModel.FilteredItems[index];

            // The selected row always uses the system highlight brushes, whatever its gap.
            if (logModel == logViewerViewModel.FilterViewModel.SelectedItem)
            {
                return colorProperty == Constants.Foreground
                           ? SystemColors.HighlightTextBrush
                           : SystemColors.HighlightBrush;
            }

            // Row 0 counts as a zero gap, and both thresholds must be above zero, so row 0 never
            // reaches the error or warning colors.
            var delta = index == 0
                      ? TimeSpan.Zero
                      : logModel.TimeStamp - logViewerViewModel.FilterViewModel.FilteredItems[index - 1].TimeStamp;

            // A threshold of zero or less switches that check off. Duration() makes the gap
            // absolute: with warning at 2 s and error at 5 s, a 3 s gap gets warning colors and a
            // -6 s gap gets error colors.
            if (logViewerViewModel.Configuration.DeltaErrorAfterSeconds > 0 && delta.Duration() >= TimeSpan.FromSeconds(logViewerViewModel.Configuration.DeltaErrorAfterSeconds))
            {
                return colorProperty == Constants.Foreground
                           ? logViewerViewModel.Configuration.ErrorForegroundColor
                           : logViewerViewModel.Configuration.ErrorBackgroundColor;
            }

            if (logViewerViewModel.Configuration.DeltaWarningAfterSeconds > 0 && delta.Duration() >= TimeSpan.FromSeconds(logViewerViewModel.Configuration.DeltaWarningAfterSeconds))
            {
                return colorProperty == Constants.Foreground
                           ? logViewerViewModel.Configuration.WarningForegroundColor
                           : logViewerViewModel.Configuration.WarningBackgroundColor;
            }

            // Highlight colors apply only when neither gap threshold was reached.
            if (logViewerViewModel.HighlightViewModel.MatchesHighlightExpression(logModel))
            {
                return colorProperty == Constants.Foreground
                           ? logViewerViewModel.Configuration.HighlightForegroundColor
                           : logViewerViewModel.Configuration.HighlightBackgroundColor;
            }

            return colorProperty == Constants.Foreground
                       ? logViewerViewModel.Configuration.DefaultForegroundColor
                       : logViewerViewModel.Configuration.DefaultBackgroundColor;
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
