/*
 * Freezable holder that exposes one LogViewerViewModel through the Data dependency property, so
 * XAML can declare it as a resource and bind to the view model from there.
 */
using System.Windows;

using Core.Tools.LogViewer.ViewModels;

namespace Core.Tools.LogViewer.Views
{
    public sealed class LogViewerViewModelProxy : Freezable
    {
        public static DependencyProperty DataProperty { get; } =
            DependencyProperty.Register(
                nameof(Data), typeof(LogViewerViewModel),
                typeof(LogViewerViewModelProxy));

        /// <summary>
        /// Freezable cloning requires a new instance of this same type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new LogViewerViewModelProxy();
        }

        public LogViewerViewModel Data
        {
            get => (LogViewerViewModel)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}
