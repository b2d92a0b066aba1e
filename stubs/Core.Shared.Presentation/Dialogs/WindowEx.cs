// Stand-in for the maker's shared library: the base window of the main window and the dialogs.
using System.Windows;

namespace Core.Shared.Presentation.Dialogs
{
    public class WindowEx : Window
    {
    }
}
