/*
 * Code-behind for the main status area control; it only loads its markup.
 */
using System.Windows.Controls;

namespace Core.Tools.LogViewer.Controls;

public partial class MainStatusArea : UserControl
{
    public MainStatusArea()
    {
        InitializeComponent();
    }
}
