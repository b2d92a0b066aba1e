// Stand-in for the maker's shared library: the base window of the main window and the dialogs.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Core.Shared.Interfaces.Dialogs;

namespace Core.Shared.Presentation.Dialogs
{
    /// <summary>
    /// A window that stays on top while its DataContext (a dialog context) says TopMost.
    /// </summary>
    public class WindowEx : Window
    {
        public WindowEx()
        {
            SetBinding(TopmostProperty, new Binding(nameof(IDialogContext.TopMost)) { Mode = BindingMode.OneWay });
        }

        internal static Button CreateButton(string text, string commandPath, bool isDefault, bool isCancel)
        {
            var button = new Button { Content = text, IsDefault = isDefault, IsCancel = isCancel, MinWidth = 80, Margin = new Thickness(4) };
            button.SetBinding(ButtonBase.CommandProperty, commandPath);
            return button;
        }

        internal static StackPanel CreateBar(params UIElement[] items)
        {
            var bar = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            foreach (var item in items)
                bar.Children.Add(item);
            return bar;
        }
    }
}
