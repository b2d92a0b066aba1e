/*
 * Code-behind for the log grid view. It mirrors focus and keyboard focus into dependency
 * properties, reports whether the view has nonzero height, and passes dropped files and cell key
 * and mouse presses to the LogViewerViewModel. One-shot flags on the FilterViewModel become grid
 * scrolling or unselecting, and the subscription follows the data context from the old view model
 * to the new one. Header clicks only flip the sort arrow, and vertical scrolling feeds a preview
 * position to the view model.
 */
#nullable enable

using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Core.Shared.Utilities.FileAndDisk;
using Core.Tools.LogViewer.ViewModels;

namespace Core.Tools.LogViewer.Views
{
    public partial class LogViewerView
    {
        /// <summary>
        /// The focus properties default to false and their CLR wrappers have setters only, so other
        /// code reads them only through the dependency property system.
        /// </summary>
        private static DependencyProperty HasFocusProperty { get; } =
            DependencyProperty.Register(nameof(HasFocus), typeof(Boolean), typeof(LogViewerView), new PropertyMetadata(false));
        private static DependencyProperty HasKeyboardFocusProperty { get; } =
            DependencyProperty.Register(nameof(HasKeyboardFocus), typeof(Boolean), typeof(LogViewerView), new PropertyMetadata(false));
        private static DependencyProperty IsVisibleWhenNonZeroHeightProperty { get; } =
            DependencyProperty.Register(nameof(IsVisibleWhenNonZeroHeight), typeof(Boolean), typeof(LogViewerView), new PropertyMetadata(false));

        [Bindable(true)]
        public Boolean HasFocus
        {
            set => SetValue(HasFocusProperty, value);
        }

        [Bindable(true)]
        public Boolean HasKeyboardFocus
        {
            set => SetValue(HasKeyboardFocusProperty, value);
        }

        [Bindable(true)]
        public Boolean IsVisibleWhenNonZeroHeight
        {
            get => (Boolean)GetValue(IsVisibleWhenNonZeroHeightProperty);
            set => SetValue(IsVisibleWhenNonZeroHeightProperty, value);
        }

        public LogViewerView()
        {
            InitializeComponent();

            GotFocus += OnGotFocus;

            LostFocus += OnLostFocus;
            LostKeyboardFocus += OnLostKeyboardFocus;
            GotKeyboardFocus += OnGotKeyboardFocus;

            SizeChanged += OnSizeChanged;
            DataContextChanged += OnDataContextChanged;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            // Skips drops a child element has already handled and any drag that carries no file
            // list.
            if (e.Handled) return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop) == false) return;

            // The FileDrop payload is cast to an array of paths, which are turned into file
            // details models and sent to AddFilesCommand in one call; this requires the
            // DataContext to be a LogViewerViewModel.
            var fileNames = (String[])e.Data.GetData(DataFormats.FileDrop);
            if (fileNames != null)
            {
                ((LogViewerViewModel)DataContext).AddFilesCommand.Execute(fileNames.ToFileDetailsModels().ToArray());
            }

            // Marked handled even when the path array is null, so the drop does not travel further
            // up the tree.
            e.Handled = true;
        }

        private void OnGotFocus(Object sender, RoutedEventArgs e)
        {
            SetValue(HasFocusProperty, true);
        }

        private void OnLostFocus(Object sender, RoutedEventArgs e)
        {
            // Losing logical focus also clears the keyboard flag, while losing only keyboard focus
            // leaves HasFocus set.
            SetValue(HasFocusProperty, false);
            SetValue(HasKeyboardFocusProperty, false);
        }

        private void OnLostKeyboardFocus(Object sender, RoutedEventArgs e)
        {
            SetValue(HasKeyboardFocusProperty, false);
        }

        private void OnGotKeyboardFocus(Object sender, RoutedEventArgs e)
        {
            SetValue(HasKeyboardFocusProperty, true);
        }

        private void OnSizeChanged(Object sender, SizeChangedEventArgs e)
        {
            // A view laid out at zero height reports false, and any positive ActualHeight reports
            // true.
            IsVisibleWhenNonZeroHeight = ActualHeight > 0;
        }

        private void OnDataContextChanged(Object sender, DependencyPropertyChangedEventArgs e)
        {
            // The property patterns match only a non-null FilterViewModel, so the handler is
            // removed from the old filter before it is added to the new one and never stays on
            // both.
            if (e.OldValue is LogViewerViewModel { FilterViewModel: { } oldFilter }) oldFilter.PropertyChanged -= OnFilterViewModelPropertyChanged;
            if (e.NewValue is LogViewerViewModel { FilterViewModel: { } filter }) filter.PropertyChanged += OnFilterViewModelPropertyChanged;
        }

        /// <summary>
        /// The filter view model asks the grid to scroll to its first, last or selected row, or to
        /// drop its selection; each request is set back to false once it is done.
        /// </summary>
        private void OnFilterViewModelPropertyChanged(Object? sender, PropertyChangedEventArgs e)
        {
            if (sender is not FilterViewModel filter) return;

            switch (e.PropertyName)
            {
                // The when guards react only to true; resetting the flag to false raises
                // PropertyChanged again, but that second event matches no case.
                case nameof(FilterViewModel.ShowFirstItem) when filter.ShowFirstItem:
                    filter.ShowFirstItem = false;
                    if (LogGrid.Items.Count > 0) LogGrid.ScrollIntoView(LogGrid.Items[0]);
                    break;
                case nameof(FilterViewModel.ShowLastItem) when filter.ShowLastItem:
                    filter.ShowLastItem = false;
                    if (LogGrid.Items.Count > 0) LogGrid.ScrollIntoView(LogGrid.Items[LogGrid.Items.Count - 1]);
                    break;
                case nameof(FilterViewModel.ShowSelectedItem) when filter.ShowSelectedItem:
                    filter.ShowSelectedItem = false;
                    // An empty selected item is skipped, so nothing scrolls.
                    if (!filter.SelectedItem.IsEmpty) LogGrid.ScrollIntoView(filter.SelectedItem);
                    break;
                case nameof(FilterViewModel.ClearSelection) when filter.ClearSelection:
                    filter.ClearSelection = false;
                    LogGrid.UnselectAll();
                    break;
            }
        }

        private void OnSelectAllExecuted(Object sender, ExecutedRoutedEventArgs e) { }

        /// <summary>
        /// Brings the selected row into view when the selection moves.
        /// </summary>
        private void OnShowSelected(Object sender, RoutedEventArgs e)
        {
            if (LogGrid.SelectedItem != null) LogGrid.ScrollIntoView(LogGrid.SelectedItem);
        }

        /// <summary>
        /// A header click only flips the column's sort direction; its binding drives the view model's
        /// sorting, and the grid does not sort the rows itself.
        /// </summary>
        private void OnSorting(Object sender, DataGridSortingEventArgs e)
        {
            // A column with no direction yet becomes Ascending, Ascending becomes Descending and
            // Descending becomes Ascending; SetCurrentValue keeps any binding on SortDirection in
            // place.
            e.Column.SetCurrentValue(DataGridColumn.SortDirectionProperty, e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending);
            e.Handled = true;
        }

        /// <summary>
        /// While the thumb of the vertical scroll bar is dragged with deferred scrolling, the view
        /// model gets its position (0 to 1) and the preview shows the row there.
        /// </summary>
        private void OnScroll(Object sender, ScrollEventArgs e)
        {
            if (e.OriginalSource is not ScrollBar { Orientation: Orientation.Vertical } scrollBar || DataContext is not LogViewerViewModel vm) return;

            // With Maximum 200 and NewValue 50 the position is 0.25; a zero Maximum gives 0
            // instead of dividing by zero.
            vm.ScrollingPreviewPosition = scrollBar.Maximum > 0 ? e.NewValue / scrollBar.Maximum : 0;
            // The popup opens only while the thumb is dragged and deferred scrolling is on, and
            // any other scroll event closes it.
            ScrollingPreviewPopup.IsOpen = e.ScrollEventType == ScrollEventType.ThumbTrack && ScrollViewer.GetIsDeferredScrollingEnabled(LogGrid);
        }

        private void OnCellPreviewKeyDown(Object sender, KeyEventArgs e)
        {
            if (DataContext is not LogViewerViewModel vm) return;

            // Only events raised by a DataGridCell are forwarded, and the whole KeyEventArgs goes
            // to the command so the view model can inspect or handle it.
            if (sender is not DataGridCell) return;

            vm.PreviewKeyDownCommand.Execute(e);
        }

        private void OnCellPreviewMouseDown(Object sender, MouseButtonEventArgs e)
        {
            if (DataContext is not LogViewerViewModel vm) return;

            // Same filter as for keys: only cell mouse presses reach PreviewMouseDownCommand, with
            // the full event arguments.
            if (sender is not DataGridCell) return;

            vm.PreviewMouseDownCommand.Execute(e);
        }
    }
}
