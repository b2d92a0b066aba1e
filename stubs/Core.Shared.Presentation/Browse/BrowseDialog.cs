// Stand-in for the maker's shared library: the file browser's window.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Core.Shared.Presentation.Dialogs;
using Core.Shared.Translations;
using Core.Shared.Utilities.Browse;

namespace Core.Shared.Presentation.Browse
{
    /// <summary>
    /// Folders on the left, the chosen folder's files (sortable, several selectable) in the middle,
    /// the preview of the file chosen last on the right; OK and Cancel below.
    /// </summary>
    public sealed class BrowseDialog : WindowEx
    {
        public BrowseDialog()
        {
            Width = 1000;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SetBinding(TitleProperty, nameof(BrowseViewModel.Title));

            var folders = new TreeView
            {
                ItemTemplate = new HierarchicalDataTemplate { ItemsSource = new Binding(nameof(BrowseFolderViewModel.Folders)), VisualTree = NameText() },
                ItemContainerStyle = SelectionStyle(typeof(TreeViewItem), (TreeViewItem.IsExpandedProperty, nameof(BrowseFolderViewModel.IsExpanded)), (TreeViewItem.IsSelectedProperty, nameof(BrowseFolderViewModel.IsSelected)))
            };
            folders.SetBinding(ItemsControl.ItemsSourceProperty, nameof(BrowseViewModel.Folders));

            var files = new ListBox
            {
                SelectionMode = SelectionMode.Extended,
                DisplayMemberPath = nameof(BrowseFileViewModel.Name),
                ItemContainerStyle = SelectionStyle(typeof(ListBoxItem), (ListBoxItem.IsSelectedProperty, nameof(BrowseFileViewModel.IsSelected)))
            };
            // Every item keeps its container, so the selection of items out of view is bound too.
            VirtualizingPanel.SetIsVirtualizing(files, false);
            files.SetBinding(ItemsControl.ItemsSourceProperty, nameof(BrowseViewModel.Files));

            var sortingKey = new ComboBox { MinWidth = 120, Margin = new Thickness(4) };
            sortingKey.SetBinding(ItemsControl.ItemsSourceProperty, nameof(BrowseViewModel.SortingKeys));
            sortingKey.SetBinding(Selector.SelectedItemProperty, nameof(BrowseViewModel.SortingKey));
            var descending = new CheckBox { Content = Strings.string_Descending, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4) };
            descending.SetBinding(ToggleButton.IsCheckedProperty, nameof(BrowseViewModel.Descending));

            var preview = new TextBox
            {
                IsReadOnly = true,
                FontFamily = new FontFamily("Consolas"),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto
            };
            preview.SetBinding(TextBox.TextProperty, new Binding(nameof(BrowseViewModel.Preview)) { Mode = BindingMode.OneWay });

            var sorting = CreateBar(new Label { Content = Strings.string_SortBy }, sortingKey, descending);
            sorting.HorizontalAlignment = HorizontalAlignment.Left;
            var middle = new DockPanel();
            DockPanel.SetDock(sorting, Dock.Top);
            middle.Children.Add(sorting);
            middle.Children.Add(files);

            var grid = new Grid { Margin = new Thickness(4) };
            foreach (var width in new[] { 1.0, 1.0, 1.5 })
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(width, GridUnitType.Star) });
            UIElement[] columns = { folders, middle, preview };
            for (var column = 0; column < columns.Length; column++)
            {
                Grid.SetColumn(columns[column], column);
                grid.Children.Add(columns[column]);
            }

            var buttons = CreateBar(CreateButton(Strings.string_OK, nameof(BrowseViewModel.OkCommand), true, false),
                CreateButton(Strings.string_Cancel, nameof(BrowseViewModel.CancelCommand), false, true));
            var root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(grid);
            Content = root;
        }

        private static FrameworkElementFactory NameText()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(BrowseFolderViewModel.Name)));
            return text;
        }

        private static Style SelectionStyle(System.Type targetType, params (DependencyProperty Property, string Path)[] bindings)
        {
            var style = new Style(targetType);
            foreach (var (property, path) in bindings)
                style.Setters.Add(new Setter(property, new Binding(path) { Mode = BindingMode.TwoWay }));
            return style;
        }
    }
}
