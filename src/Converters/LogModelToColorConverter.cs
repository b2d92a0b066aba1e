/*
 * Picks a row's foreground or background brush from the severity of its log entry, taking every
 * color from the view model's configuration. The converter parameter chooses the side:
 * Constants.Foreground gives the foreground brush and any other string gives the background brush.
 * Warning, Error, Fatal, Begin and End always use their own colors; only entries of other
 * severities can show highlight or default colors.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Core.Shared.Interfaces.Log;
using Core.Shared.Utilities;
using Core.Tools.LogViewer.ViewModels;

namespace Core.Tools.LogViewer.Converters
{
    public sealed class LogModelToColorConverter
        : IMultiValueConverter
    {
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must supply exactly two values, the log entry first and the view model
            // second; any other count yields UnsetValue.
            if (values == null || values.Length != 2)
                return DependencyProperty.UnsetValue;

            if (!(values[0] is ILogModel logModel))
                return DependencyProperty.UnsetValue;

            if (!(values[1] is LogViewerViewModel logViewerViewModel))
                return DependencyProperty.UnsetValue;

            if (!(parameter is string colorProperty))
                return DependencyProperty.UnsetValue;

            Brush result;

            // Severity colors take priority over the highlight, so a Warning entry that matches
            // the highlight expression still shows warning colors.
            switch (logModel.Severity)
            {
                case Severity.Warning:
                    result = colorProperty == Constants.Foreground ? logViewerViewModel.Configuration.WarningForegroundColor : logViewerViewModel.Configuration.WarningBackgroundColor;
                    break;
                case Severity.Error:
                    result = colorProperty == Constants.Foreground ? logViewerViewModel.Configuration.ErrorForegroundColor : logViewerViewModel.Configuration.ErrorBackgroundColor;
                    break;
                case Severity.Fatal:
                    result = colorProperty == Constants.Foreground ? logViewerViewModel.Configuration.FatalForegroundColor : logViewerViewModel.Configuration.FatalBackgroundColor;
                    break;
                case Severity.Begin:
                    result = colorProperty == Constants.Foreground ? logViewerViewModel.Configuration.BeginForegroundColor : logViewerViewModel.Configuration.BeginBackgroundColor;
                    break;
                case Severity.End:
                    result = colorProperty == Constants.Foreground ? logViewerViewModel.Configuration.EndForegroundColor : logViewerViewModel.Configuration.EndBackgroundColor;
                    break;
                default:
                    // Highlight colors need both an active highlight and a match on this entry;
                    // otherwise the default pair is used.
                    if (logViewerViewModel.HighlightViewModel.HighlightActive  && logViewerViewModel.HighlightViewModel.MatchesHighlightExpression(logModel))
                    {
                        result = colorProperty == Constants.Foreground ? logViewerViewModel.Configuration.HighlightForegroundColor : logViewerViewModel.Configuration.HighlightBackgroundColor;
                    }
                    else
                    {
                        result = colorProperty == Constants.Foreground ? logViewerViewModel.Configuration.DefaultForegroundColor : logViewerViewModel.Configuration.DefaultBackgroundColor;
                    }

                    break;
            }

            return result;
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
