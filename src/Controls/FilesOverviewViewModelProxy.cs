/*
 * Freezable holder for a FilesOverviewViewModel in its Data dependency property;
 * CreateInstanceCore returns a blank proxy, which Freezable needs when WPF clones or copies the
 * instance.
 */
namespace Core.Tools.LogViewer.Controls;

using System.Windows;
using ViewModels;

public sealed class FilesOverviewViewModelProxy : Freezable
{
    protected override Freezable CreateInstanceCore()
    {
        return new FilesOverviewViewModelProxy();
    }

    public static DependencyProperty DataProperty { get; } =
        DependencyProperty.Register(nameof(Data), typeof(FilesOverviewViewModel), typeof(FilesOverviewViewModelProxy));

    public FilesOverviewViewModel Data 
    {
        get => (FilesOverviewViewModel)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }
}
