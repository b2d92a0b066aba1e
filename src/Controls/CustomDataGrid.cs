/*
 * Extends DataGrid with a HasKeyboardFocus dependency property that follows focus: gaining
 * keyboard focus sets it true, and losing keyboard or logical focus sets it false.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;


namespace Core.Tools.LogViewer.Controls;

public class CustomDataGrid : DataGrid
{
    // ReSharper disable once MemberCanBePrivate.Global

    [Bindable(true)]
    public bool HasKeyboardFocus 
    { 
        set => SetValue(HasKeyboardFocusProperty, value);
    }

    /// <summary>
    /// Registered with a default of false, so a grid that has never held keyboard focus reports
    /// false.
    /// </summary>
    private static DependencyProperty HasKeyboardFocusProperty { get; } = DependencyProperty.Register("HasKeyboardFocus", typeof(bool), typeof(CustomDataGrid), new PropertyMetadata(false));

    public CustomDataGrid()
    {
        // Either loss event clears the flag by itself, so the flag resets even if only one of them
        // is raised.
        LostFocus += OnLostFocus;
        LostKeyboardFocus += OnLostKeyboardFocus;
        GotKeyboardFocus += OnGotKeyboardFocus;
    }

    private void OnLostFocus(object sender, RoutedEventArgs e)
    {
        SetValue(HasKeyboardFocusProperty, false);
    }
    
    private void OnLostKeyboardFocus(object sender, RoutedEventArgs e)
    {
        SetValue(HasKeyboardFocusProperty, false);
    }

    private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        SetValue(HasKeyboardFocusProperty, true);
    }
}
