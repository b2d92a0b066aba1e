/*
 * User control for the files overview that loads its markup and exposes a BlockInteraction
 * dependency property, false unless set, with a CLR wrapper for use from code.
 */
using System.Windows;
using System.Windows.Controls;

namespace Core.Tools.LogViewer.Controls;

public partial class FilesOverviewControl : UserControl
{
    private static DependencyProperty BlockInteractionProperty { get; } = DependencyProperty.Register("BlockInteraction", typeof(bool), typeof(FilesOverviewControl), new PropertyMetadata(false));

    public bool BlockInteraction
    {
        get => (bool)GetValue(BlockInteractionProperty);
        set => SetValue(BlockInteractionProperty, value);
    }
    
    public FilesOverviewControl()
    {
        InitializeComponent();
    }
}
