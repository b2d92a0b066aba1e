/*
 * Code-behind for the main toolbar; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace Core.Tools.LogViewer.Controls;

public partial class MainToolBar
{
    public MainToolBar()
    {
        InitializeComponent();
    }
}
