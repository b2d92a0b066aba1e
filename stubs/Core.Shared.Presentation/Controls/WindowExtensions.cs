// Stand-in for the maker's shared library: window states and the user-interface settings acting on a window.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.Settings;
using SharedWindowState = Core.Shared.Interfaces.Windows.WindowState;

namespace Core.Shared.Presentation.Controls
{
    public static class WindowStateExtensions
    {
        public static SharedWindowState FromWPFWindowState(this WindowState windowState) => (SharedWindowState)(int)windowState;

        public static WindowState ToWPFWindowState(this SharedWindowState windowState) => (WindowState)(int)windowState;
    }

    internal static class UISettingsExtensions
    {
        private static bool toolTipHandlerRegistered;

        /// <summary>
        /// Until the stack unwinds: the zoom factor scales the window's content, full screen shows the
        /// window maximized without frame (and back), and tooltips stay open for the set duration.
        /// </summary>
        public static void ActOn(this UISettings settings, Window window, IDisposeStack disposeStack)
        {
            var normalStyle = window.WindowStyle;
            var normalState = window.WindowState;

            void Apply(string name)
            {
                if (name == null || name == nameof(UISettings.ZoomFactor))
                {
                    if (window.Content is FrameworkElement content)
                        content.LayoutTransform = new ScaleTransform(settings.ZoomFactor, settings.ZoomFactor);
                }

                if (name == nameof(UISettings.FullScreen) || (name == null && settings.FullScreen))
                {
                    if (settings.FullScreen)
                    {
                        normalStyle = window.WindowStyle;
                        normalState = window.WindowState;
                        window.WindowStyle = WindowStyle.None;
                        // Maximizing anew makes the frameless window cover the task bar.
                        window.WindowState = WindowState.Normal;
                        window.WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        window.WindowStyle = normalStyle;
                        window.WindowState = normalState;
                    }
                }
            }

            PropertyChangedEventHandler changed = (_, args) => window.Dispatcher.InvokeAsync(() => Apply(args.PropertyName));
            settings.PropertyChanged += changed;
            disposeStack.Push(new DisposableAction(() => settings.PropertyChanged -= changed));
            Apply(null);

            if (toolTipHandlerRegistered)
                return;

            toolTipHandlerRegistered = true;
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.ToolTipOpeningEvent, new ToolTipEventHandler((sender, _) =>
            {
                // A duration the element sets itself is kept.
                var element = (DependencyObject)sender;
                var source = DependencyPropertyHelper.GetValueSource(element, ToolTipService.ShowDurationProperty);
                if (source.BaseValueSource == BaseValueSource.Default || source.IsCurrent)
                    element.SetCurrentValue(ToolTipService.ShowDurationProperty, GlobalShortcut.UISettings.ToolTipShowDurationInMilliseconds);
            }));
        }
    }
}
