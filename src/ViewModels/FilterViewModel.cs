/*
 * Drives the log viewer's filtered list: it turns a filter text, an optional timestamp range, live
 * mode, a history window and the set of visible files into the contents of FilteredItems, and
 * moves the selection through that list. A filter pass copies the current settings in
 * PrepareFiltering, evaluates and sorts on the background dispatcher in DoFilterItems, then
 * ItemsFiltered replaces or extends FilteredItems and restores the selection. Navigation and
 * search copy FilteredItems and the selected item through GetItems, scan that copy in the
 * background with SelectItem, then set SelectedItem and ShowSelectedItem, or post an informational
 * message when nothing matches. ShowFirstItem, ShowLastItem, ShowSelectedItem and ClearSelection
 * are only ever set to true within this class, and most commands edit Filter or a flag and then
 * start a filter pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.MVVM;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Presentation.Models;
using Core.Shared.Presentation.ViewModels;
using Core.Shared.Translations;
using Core.Shared.Utilities;
using Core.Shared.Utilities.Extensions;
using Core.Shared.Utilities.Formatters;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.Lambdas;
using Core.Shared.Utilities.Log;
using Core.Shared.Utilities.MVVM;
using Core.Shared.Utilities.Process;
using Core.Shared.Utilities.Progress;
using Core.Tools.LogViewer.Models;

namespace Core.Tools.LogViewer.ViewModels
{
    public sealed class FilterViewModel : ViewModelBase
    {
        /// <summary>
        /// Context tag attached to each background filter pass; PrepareFiltering passes it to
        /// BackgroundDispatcher.Revoke before every full pass.
        /// </summary>
        private const string FilterContext = nameof(FilterItems);
        private string Id { get; }
        /// <summary>
        /// Supplies the complete, unfiltered list of entries; PrepareFiltering calls it for each
        /// pass that is not a delta.
        /// </summary>
        private Func<IList<ILogModel>> GetLogModels { get; }
        /// <summary>
        /// Indices of the files whose entries may appear; MatchesFileVisibility drops any entry
        /// whose FileNameIndex is not contained here.
        /// </summary>
        private ICollection<int> VisibleFiles { get; }
        /// <summary>
        /// Switched to indeterminate with progress 0 at the start of each filter pass and back to
        /// determinate once the results are applied.
        /// </summary>
        private ProgressViewModel LoadingProgressViewModel { get; }
        private IDispatcher BackgroundDispatcher { get; }

        /// <summary>
        /// Set when live mode is switched on; while live mode is on, only entries at or after this
        /// moment pass MatchesLiveFilter.
        /// </summary>
        private DateTime LiveModeStartedAt { get; set; }

        public ILogModel SelectedItem
        {
            get { return GetProperty<ILogModel>(false, Empty<LogModel>.Instance); }
            set
            {
                // Null is stored as the shared empty LogModel, so readers test IsEmpty instead of
                // null. The callback raises an Index change on both items of its tuple, the
                // replaced value and the new one, and refreshes GoToSelectedCommand, which needs a
                // non-empty selection.
                value = value ?? Empty<LogModel>.Instance;
                SetProperty(value, null, args =>
                {
                    args.Item1?.RaiseNotifyPropertyChangedItf.RaisePropertyChangedEvent(nameof(ILogModel.Index));
                    args.Item2?.RaiseNotifyPropertyChangedItf.RaisePropertyChangedEvent(nameof(ILogModel.Index));

                    GoToSelectedCommand?.RaiseCanExecuteChanged();
                });
            }
        }

        public ICollectionView DefaultView { get; }

        public int NrOfFilteredItems => FilteredItems.Count;

        public bool ShowFirstItem
        {
            get { return GetProperty(false, false); }
            set { SetProperty(value, null, null); }
        }

        public bool ShowLastItem
        {
            get { return GetProperty(false, false); }
            set { SetProperty(value, null, null); }
        }

        public bool ShowSelectedItem
        {
            get { return GetProperty(false, false); }
            set { SetProperty(value, null, null); }
        }

        public bool ClearSelection
        {
            get { return GetProperty(false, false); }
            set { SetProperty(value, null, null); }
        }

        public string Search
        {
            get { return GetProperty<string>(false, null); }
            set { SetProperty(value, null, null); }
        }

        public string Filter
        {
            get { return GetProperty<string>(false, null); }
            set { SetProperty(value, null, null); }
        }

        public bool FilterActive
        {
            get { return GetProperty(false, false); }
            set
            {
                // Turning the filter off clears Filter and runs a full pass so every entry can
                // return; in both directions commands and read-only properties are refreshed,
                // because several canExecute checks and FilterActiveAndSelectedCellAvailable
                // depend on this flag.
                SetPropertyAsync(value, null, async args =>
                {
                    if (args.Item2 == false)
                    {
                        Filter = string.Empty;
                        await FilterItemsAsync(FilterDetails.Default);
                    }

                    InvalidateCommands();
                    InvalidateProperties();
                });
            }
        }

        /// <summary>
        /// Implicit focus applies only while live mode is off and no caller is bypassing it;
        /// BypassImplicitFocus and LiveModeEnabled raise this property whenever they change.
        /// </summary>
        public bool ImplicitFocus => !LiveModeEnabled && !BypassImplicitFocus;

        public bool BypassImplicitFocus
        {
            get { return GetProperty(false, false); }
            set { SetProperty(value, null, _ => RaisePropertyChangedEvent(nameof(ImplicitFocus))); }
        }

        public bool LiveModeEnabled
        {
            get { return GetProperty(false, false); }
            private set
            {
                SetProperty(value, null, args =>
                {
                    // Only switching on records the start time, so turning live mode off and on
                    // again restarts the live window from the second moment.
                    if (args.Item2)
                        LiveModeStartedAt = DateTime.Now;

                    RaisePropertyChangedEvent(nameof(ImplicitFocus));
                });
            }
        }

        public DateTime FirstLogging
        {
            get { return GetProperty(false, default(DateTime)); }
            set { SetProperty(value, null, null); }
        }

        public DateTime LastLogging
        {
            get { return GetProperty(false, default(DateTime)); }
            set { SetProperty(value, null, null); }
        }

        public bool FilterOnTimeStamp
        {
            get { return GetProperty(false, false); }
            set
            {
                // Refilters only when the chosen range is narrower than the span of the loaded
                // logs; e.g. with logs from 08:00 to 18:00 and a range ending at 12:00 the maximum
                // is below LastLogging and a pass runs, while a range covering 08:00 to 18:00
                // leaves the list as it is. The check runs for either new value.
                SetPropertyAsync(value, null, async _ =>
                {
                    if (MinimumTimeStamp > FirstLogging || MaximumTimeStamp < LastLogging)
                        await FilterItemsAsync(FilterDetails.Default);
                });
            }
        }

        /// <summary>
        /// True only when FirstLogging is DateTime.MinValue and LastLogging is DateTime.MaxValue;
        /// any other bound makes it false.
        /// </summary>
        public bool HasDefaultDateRange => FirstLogging == DateTime.MinValue && LastLogging == DateTime.MaxValue;

        public bool ShowTimeStampSelection
        {
            get { return GetProperty(false, false); }
            set
            {
                // Closing is posted to the UI dispatcher, so the flag still reads true when this
                // setter returns and changes once the posted work runs; it is written by name
                // through SetProperty because assigning the property inside the post would enter
                // this branch and post again.
                if (value == false)
                {
                    UIDispatcher.Post(() =>
                    {
                        SetProperty(false, null, null, nameof(ShowTimeStampSelection));
                    });
                    return;
                }

                // Opening copies the logs' span into TimeStampRange as the original bounds and the
                // current filter range as the editable bounds.
                SetProperty(true, null, _ =>
                {
                    TimeStampRange.OrgMinimumTimeStamp = FirstLogging;
                    TimeStampRange.OrgMaximumTimeStamp = LastLogging;
                    TimeStampRange.MinimumTimeStamp = MinimumTimeStamp;
                    TimeStampRange.MaximumTimeStamp = MaximumTimeStamp;
                });
            }
        }

        public DateTime MinimumTimeStamp
        {
            get { return GetProperty(false, default(DateTime)); }
            set
            {
                // Any change closes the range picker and refilters. UpdateDateTimeRange writes
                // this value by name through SetProperty and so skips this callback; its callers
                // start the pass themselves.
                SetPropertyAsync(value, null, async _ =>
                {
                    ShowTimeStampSelection = false;
                    await FilterItemsAsync(FilterDetails.Default);
                });
            }
        }

        public DateTime MaximumTimeStamp
        {
            get { return GetProperty(false, default(DateTime)); }
            set
            {
                SetPropertyAsync(value, null, async _ =>
                {
                    ShowTimeStampSelection = false;
                    await FilterItemsAsync(FilterDetails.Default);
                });
            }
        }

        /// <summary>
        /// Filtering and Searching are true while a pass or a text search runs; the four cell
        /// navigation commands are disabled while either is set.
        /// </summary>
        public bool Filtering
        {
            get { return GetProperty(false, false); }
            private set { SetProperty(value, null, null); }
        }

        public bool Searching
        {
            get { return GetProperty(false, false); }
            private set { SetProperty(value, null, null); }
        }

        public SelectedCellModel SelectedCell
        {
            get { return GetProperty(false, Empty<SelectedCellModel>.Instance); }
            set
            {
                // A new cell refreshes commands and read-only properties, since the cell commands,
                // the four navigation captions and FilterActiveAndSelectedCellAvailable all read
                // SelectedCell.
                SetProperty(value, null, _ =>
                {
                    InvalidateCommands();
                    InvalidateProperties();
                });
            }
        }

        /// <summary>
        /// Captions for the cell navigation commands, each formatted with the selected cell's
        /// column header.
        /// </summary>
        public string SelectNextMessageWithSameValue
            => ReadOnlyProperty(() => Strings.string_NextSameColumnValue.FormatInvariant(SelectedCell.Header));

        public string SelectPreviousMessageWithSameValue
            => ReadOnlyProperty(() => Strings.string_PreviousSameColumnValue.FormatInvariant(SelectedCell.Header));

        public string SelectNextMessageWithNewValue
            => ReadOnlyProperty(() => Strings.string_NextNewColumnValue.FormatInvariant(SelectedCell.Header));

        public string SelectPreviousMessageWithNewValue
            => ReadOnlyProperty(() => Strings.string_PreviousNewColumnValue.FormatInvariant(SelectedCell.Header));

        public bool FilterActiveAndSelectedCellAvailable
            => ReadOnlyProperty(() => FilterActive && !SelectedCell.IsEmpty);

        public ICommandEx ResetFilteredDateCommand { get; }
        public ICommandEx FirstCommand { get; }
        public ICommandEx LastCommand { get; }
        public ICommandEx GoToSelectedCommand { get; }
        public ICommandEx GoToNextNewCellItemCommand { get; }
        public ICommandEx GoToPreviousNewCellItemCommand { get; }
        public ICommandEx GoToNextSimilarCellItemCommand { get; }
        public ICommandEx GoToPreviousSimilarCellItemCommand { get; }
        public ICommandEx ApplyFilterCommand { get; }
        public ICommandEx FilterIncludeCellValueCommand { get; }
        public ICommandEx FilterAndIncludeCellValueCommand { get; }
        public ICommandEx FilterOrIncludeCellValueCommand { get; }
        public ICommandEx FilterExcludeCellValueCommand { get; }
        public ICommandEx FilterAndExcludeCellValueCommand { get; }
        public ICommandEx FilterOrExcludeCellValueCommand { get; }
        public ICommandEx CloseTimeStampSelectionCommand { get; }
        public ICommandEx FilterRangeCommand { get; }
        public ICommandEx FlagCommand { get; }
        public ICommandEx FlagAllWarningsCommand { get; }
        public ICommandEx FlagAllErrorsCommand { get; }
        public ICommandEx FlagAllFatalsCommand { get; }
        public ICommandEx ResetFlaggedCommand { get; }
        public ICommandEx FilterSameThreadCommand { get; }
        public ICommandEx FilterSameClassCommand { get; }

        private ConfigurationViewModel Configuration { get; } = Empty<ConfigurationViewModel>.Instance;
        private SortingViewModel Sorting { get; } = Empty<SortingViewModel>.Instance;
        private SelectionViewModel SelectionViewModel { get; } = Empty<SelectionViewModel>.Instance;
        /// <summary>
        /// Parsed search and filter expressions are cached here and rebuilt only when their raw
        /// text changes.
        /// </summary>
        private Expression<ILogModel> SearchMatchExpression { get; set; } = Empty<Expression<ILogModel>>.Instance;
        private Expression<ILogModel> FilterExpression { get; set; } = Empty<Expression<ILogModel>>.Instance;
        /// <summary>
        /// Settings of the most recent completed pass; ApplyFilterAsync compares its Filter with
        /// the current text to skip a pass that would change nothing.
        /// </summary>
        private FilterDetails LastExecutedFilterDetails { get; set; } = FilterDetails.Default;

        /// <summary>
        /// Current filtered and sorted entries; ItemsFiltered replaces its whole content after each
        /// pass.
        /// </summary>
        public ObservableCollectionEx<ILogModel> FilteredItems { get; } = new ObservableCollectionEx<ILogModel>();
        public FavoritesViewModel Favorites { get; } = Empty<FavoritesViewModel>.Instance;
        public TimeStampRangeViewModel TimeStampRange { get; } = Empty<TimeStampRangeViewModel>.Instance;

        public FilterViewModel()
        {
            // The parameterless constructor adds five sample rows only when running in a designer;
            // at run time it returns with an empty list and the Empty placeholders for all
            // collaborators.
            if (HostingEnvironment.RunningInDesigner() == false) return;

            DateTime now = DateTime.Now;

            FilteredItems.Add(GetSampleLogModel(now - TimeSpan.FromHours(1), 0, Severity.Warning, "Warning Message", false));
            FilteredItems.Add(GetSampleLogModel(now - TimeSpan.FromMinutes(30), 1, Severity.Info, "Info Message 1", false));
            FilteredItems.Add(GetSampleLogModel(now - TimeSpan.FromMinutes(20), 2, Severity.Info, "Info Message 2", false));
            FilteredItems.Add(GetSampleLogModel(now - TimeSpan.FromMinutes(10), 3, Severity.Error, "Error Message", true));
            FilteredItems.Add(GetSampleLogModel(now, 4, Severity.Fatal, "Fatal Message", false));
        }

        /// <summary>
        /// Run-time constructor: stores the collaborators, then creates Favorites, TimeStampRange
        /// and every command.
        /// </summary>
        public FilterViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, string id, IDispatcher backgroundDispatcher, Func<IList<ILogModel>> getLogModels, ICollection<int> visibleFiles, ConfigurationViewModel configuration, SortingViewModel sorting, SelectionViewModel selectionViewModel, ProgressViewModel loadingProgressViewModel, string initialFilter) : base(disposeStack, uiDispatcher)
        {
            Id = id;
            BackgroundDispatcher = backgroundDispatcher;
            GetLogModels = getLogModels;
            VisibleFiles = visibleFiles;
            Configuration = configuration;
            Sorting = sorting;
            SelectionViewModel = selectionViewModel;
            LoadingProgressViewModel = loadingProgressViewModel;

            // No pass runs in the constructor, so FilteredItems stays empty until a caller starts
            // one with this initial filter.
            Filter = initialFilter;

            // DefaultView is the default collection view of FilteredItems; Move, First and Last
            // step its current position to pick entries.
            DefaultView = CollectionViewSource.GetDefaultView(FilteredItems);
            // Favorites receives a wrapper around Filter: choosing a favorite writes the text and
            // runs a full pass.
            Favorites = new FavoritesViewModel(DisposeStack, UIDispatcher, this.WrapViewModelProperty<string>(DisposeStack, nameof(Filter), null, async newValue =>
            {
                Filter = newValue;
                await FilterItemsAsync(FilterDetails.Default);
            }), configuration.Model.FilterFavorites);

            // Applying a range from TimeStampRange closes the picker and goes through
            // SetDateTimeRangeAsync, which refilters only when a bound or the FilterOnTimeStamp
            // flag changed.
            TimeStampRange = new TimeStampRangeViewModel(DisposeStack, UIDispatcher, async () =>
            {
                ShowTimeStampSelection = false;
                await SetDateTimeRangeAsync(TimeStampRange.MinimumTimeStamp, TimeStampRange.MaximumTimeStamp);
            });

            SelectedItem = Empty<LogModel>.Instance;

            // Resets the range to whole days around the loaded logs and refilters only when a
            // bound moved.
            ResetFilteredDateCommand = CreateCommand(async () =>
            {
                if (ResetFilteredDate())
                    await FilterItemsAsync(new FilterDetails());
            });
            
            FirstCommand = CreateCommand(First, () => NrOfFilteredItems > 0);
            LastCommand = CreateCommand(Last, () => NrOfFilteredItems > 0);
            GoToSelectedCommand = CreateCommand(() => ShowSelectedItem = true, () => !SelectedItem.IsEmpty);
            // Cell navigation is disabled without a selected cell and while a filter pass or a
            // search is running.
            GoToNextNewCellItemCommand = CreateCommand(() => SearchNewCellItemAsync(SelectedCell.Header, true, Strings.string_CanNotFindNextItem), () => !SelectedCell.IsEmpty && !Filtering && !Searching);
            GoToPreviousNewCellItemCommand = CreateCommand(() => SearchNewCellItemAsync(SelectedCell.Header, false, Strings.string_CanNotFindPreviousItem), () => !SelectedCell.IsEmpty && !Filtering && !Searching);
            GoToNextSimilarCellItemCommand = CreateCommand(() => SearchSimilarCellItemAsync(SelectedCell.Header, true, Strings.string_CanNotFindNextItem), () => !SelectedCell.IsEmpty && !Filtering && !Searching);
            GoToPreviousSimilarCellItemCommand = CreateCommand(() => SearchSimilarCellItemAsync(SelectedCell.Header, false, Strings.string_CanNotFindPreviousItem), () => !SelectedCell.IsEmpty && !Filtering && !Searching);
            ApplyFilterCommand = CreateCommand(() => ApplyFilterAsync(FilterDetails.Default));

            FilterIncludeCellValueCommand = CreateCommand(async () =>
            {
                Filter = SelectedCell.ToExpression();
                await FilterItemsAsync(FilterDetails.Default);
            });

            // The And/Or variants append to the existing filter text and are enabled only while a
            // filter is active; e.g. Filter "[T]7" with this command becomes "[T]7 & " followed by
            // the cell's expression. The plain include and exclude commands replace the whole
            // filter, exclusion prefixed with '!'.
            FilterAndIncludeCellValueCommand = CreateCommand(async () =>
            {
                Filter = Filter + " & " + SelectedCell.ToExpression();
                await FilterItemsAsync(FilterDetails.Default);
            }, () => FilterActive);

            FilterOrIncludeCellValueCommand = CreateCommand(async () =>
            {
                Filter = Filter + " | " + SelectedCell.ToExpression();
                await FilterItemsAsync(FilterDetails.Default);
            }, () => FilterActive);

            FilterExcludeCellValueCommand = CreateCommand(async () =>
            {
                Filter = '!' + SelectedCell.ToExpression();
                await FilterItemsAsync(FilterDetails.Default);
            });

            FilterAndExcludeCellValueCommand = CreateCommand(async () =>
            {
                Filter = Filter + " & !" + SelectedCell.ToExpression();
                await FilterItemsAsync(FilterDetails.Default);
            }, () => FilterActive);

            FilterOrExcludeCellValueCommand = CreateCommand(async () =>
            {
                Filter = Filter + " | !" + SelectedCell.ToExpression();
                await FilterItemsAsync(FilterDetails.Default);
            }, () => FilterActive);

            CloseTimeStampSelectionCommand = CreateCommand(() => ShowTimeStampSelection = false);

            // Filters to the timestamps of the first and last selected entries. FilterOnTimeStamp
            // is written by name, bypassing its own refilter, and its callback also marks updated,
            // so a single pass covers both the range and the flag.
            FilterRangeCommand = CreateCommand(async () =>
            {
                var updated = UpdateDateTimeRange(SelectionViewModel.FirstSelectedLogModel.TimeStamp, SelectionViewModel.LastSelectedLogModel.TimeStamp);
                SetProperty(true, null, _ => updated = true, nameof(FilterOnTimeStamp));
                if (updated)
                    await FilterItemsAsync(FilterDetails.Default);
            });

            FlagCommand = CreateCommand(() =>
            {
                // Toggles the flag of the current selection and notifies that entry's Flagged;
                // with no selection it acts on the empty placeholder.
                SelectedItem.Flagged = !SelectedItem.Flagged;
                SelectedItem.RaiseNotifyPropertyChangedItf.RaisePropertyChangedEvent(nameof(ILogModel.Flagged));
            });

            FlagAllWarningsCommand = CreateCommand(FlagAllWarningsAsync);
            FlagAllErrorsCommand = CreateCommand(FlagAllErrorsAsync);
            FlagAllFatalsCommand = CreateCommand(FlagAllFatalsAsync);
            ResetFlaggedCommand = CreateCommand(ResetFlaggedAsync);

            FilterSameThreadCommand = CreateCommand<ILogModel>(async logModel =>
            {
                // Replaces the filter with the entry's process and thread; e.g. ProcessId 4200 and
                // ThreadId 7 give "[P]4200 & [T]7".
                Filter = $"[P]{logModel.ProcessId} & [T]{logModel.ThreadId}";
                await FilterItemsAsync(FilterDetails.Default);
            });

            FilterSameClassCommand = CreateCommand<ILogModel>(async logModel =>
            {
                Filter = "[O]" + logModel.Originator + " & [Cl]" + logModel.ClassName;
                await FilterItemsAsync(FilterDetails.Default);
            });
        }

        public void ScrollNext(bool bypassImplicitFocus)
        {
            // BypassImplicitFocus is raised only for the duration of the move and reset
            // afterwards, which also raises ImplicitFocus both times.
            BypassImplicitFocus = bypassImplicitFocus;
            Move(view => view.MoveCurrentToNext());
            BypassImplicitFocus = false;
        }

        public void ScrollPrevious(bool bypassImplicitFocus)
        {
            BypassImplicitFocus = bypassImplicitFocus;
            Move(view => view.MoveCurrentToPrevious());
            BypassImplicitFocus = false;
        }

        public ILogModel Move(Func<ICollectionView, bool> moveFunction)
        {
            // Aligns the view's current position with SelectedItem first, so the move steps from
            // the selection and not from an older view position. When the move fails, the
            // selection is kept and the empty placeholder is returned.
            DefaultView.MoveCurrentTo(SelectedItem);

            if (moveFunction.Invoke(DefaultView))
            {
                SelectedItem = (ILogModel) DefaultView.CurrentItem;
                ShowSelectedItem = true;

                return SelectedItem;
            }

            return Empty<LogModel>.Instance;
        }

        public async Task SetDateTimeRangeAsync(DateTime minimum, DateTime maximum)
        {
            // Sets both bounds and switches FilterOnTimeStamp on without running the setters' own
            // passes, then runs one pass if any of the three values changed.
            var updated = UpdateDateTimeRange(minimum, maximum);
            SetProperty(true, null, _ => updated = true, nameof(FilterOnTimeStamp));
            if (updated)
                await FilterItemsAsync(FilterDetails.Default);
        }

        /// <summary>
        /// Writes each supplied bound by name, bypassing the setters, so no pass starts and the
        /// picker is not closed; a null argument leaves that bound untouched. Returns true when
        /// SetProperty invoked the change callback for either bound.
        /// </summary>
        public bool UpdateDateTimeRange(DateTime? minimum = default, DateTime? maximum = default)
        {
            var updated = false;

            if (minimum.HasValue)
                SetProperty(minimum.Value, null, _ => updated = true, nameof(MinimumTimeStamp));

            if (maximum.HasValue)
                SetProperty(maximum.Value, null, _ => updated = true, nameof(MaximumTimeStamp));

            return updated;
        }

        public async Task<bool> ToggleLiveModeAsync()
        {
            // Turning live mode on also switches off the timestamp filter, whose setter can start
            // a pass of its own when the range was narrowed. A full pass then applies the new
            // mode, and the new state is returned.
            LiveModeEnabled = !LiveModeEnabled;

            if (LiveModeEnabled)
                FilterOnTimeStamp = false;

            await FilterItemsAsync(FilterDetails.Default);
            return LiveModeEnabled;
        }

        public Task SelectItemAsync(DateTime timeStamp)
        {
            var (logModels, selectedLogModel) = GetItems();

            // Searches from the current selection onward, not from the start, for an entry with
            // exactly this timestamp; the not-found message shows the timestamp with long date and
            // time.
            return SelectItemAsync(logModels, selectedLogModel, args => args.Item1.TimeStamp == timeStamp, true, Strings.string_CanNotFindTimeStamp.FormatInvariant(DateTimeFormatter.Format(timeStamp, options: DateTimeFormatOptions.LongDate | DateTimeFormatOptions.LongTime | DateTimeFormatOptions.Prefix)));
        }

        public async Task GoToItemAsync(SearchTargets searchTarget, bool next)
        {
            var description = next ? Strings.string_CanNotFindNextItem : Strings.string_CanNotFindPreviousItem;
            switch (searchTarget)
            {
                case SearchTargets.Text:
                    // An empty search text does nothing and shows no message. The other targets
                    // either match a severity, a flag or a large time gap, or look for the next
                    // entry whose column value differs from the selected entry's.
                    if (Search.IsNullOrEmpty() == false)
                        await SearchTextItemAsync(Search, next);

                    break;
                case SearchTargets.Warning:
                    await GoToSeverityAsync(Severity.Warning, next, description);
                    break;
                case SearchTargets.Error:
                    await GoToSeverityAsync(Severity.Error, next, description);
                    break;
                case SearchTargets.Fatal:
                    await GoToSeverityAsync(Severity.Fatal, next, description);
                    break;
                case SearchTargets.Flagged:
                    await GoToFlaggedAsync(next, description);
                    break;
                case SearchTargets.Originator:
                    await SearchNewCellItemAsync(Strings.string_Originator, next, description);
                    break;
                case SearchTargets.Process:
                    await SearchNewCellItemAsync(Strings.string_Process, next, description);
                    break;
                case SearchTargets.Thread:
                    await SearchNewCellItemAsync(Strings.string_Thread, next, description);
                    break;
                case SearchTargets.Audience:
                    await SearchNewCellItemAsync(Strings.string_Audience, next, description);
                    break;
                case SearchTargets.Severity:
                    await SearchNewCellItemAsync(Strings.string_Severity, next, description);
                    break;
                case SearchTargets.Class:
                    await SearchNewCellItemAsync(Strings.string_ClassName, next, description);
                    break;
                case SearchTargets.Message:
                    await SearchNewCellItemAsync(Strings.string_Message, next, description);
                    break;
                case SearchTargets.Category:
                    await SearchNewCellItemAsync(Strings.string_Category, next, description);
                    break;
                case SearchTargets.Delta:
                    await GoToBigDeltaAsync(next, description);
                    break;
            }
        }

        public async Task SelectClosestItemAsync(ILogModel logModel)
        {
            var (logModels, _) = GetItems();
            // Picks the entry with the smallest absolute tick distance to logModel's timestamp;
            // e.g. entries at 10:00:00 and 10:00:05 with a target of 10:00:03 give 10:00:05 (2 s
            // against 3 s). An empty list yields null and the selection stays.
            var closestLogModel = await BackgroundDispatcher.PostAsync(() => logModels.InParallel(2).OrderBy(t => Math.Abs((t.TimeStamp - logModel.TimeStamp).Ticks)).FirstOrDefault());
            if (closestLogModel != null)
            {
                SelectedItem = closestLogModel;
                ShowSelectedItem = true;
            }
        }

        /// <summary>
        /// Widens the range to whole days, FirstLogging through ToStartOfDay and LastLogging
        /// through ToEndOfDay, and returns whether either bound changed.
        /// </summary>
        public bool ResetFilteredDate()
            => UpdateDateTimeRange(FirstLogging.ToStartOfDay(), LastLogging.ToEndOfDay());

        public async Task FilterItemsAsync(FilterDetails filterDetails)
        {
            // Silent updates run without raising Filtering.
            if (filterDetails.SilentUpdate == false)
                Filtering = true;

            // FilterActive is derived from whether Filter has text and written by name, so the
            // FilterActive setter's clear-and-refilter callback does not run from inside a pass.
            SetProperty(Filter.IsNullOrEmpty() == false, nameof(FilterActive));
            InvalidateCommands();

            LoadingProgressViewModel.IsIndeterminate = true;
            LoadingProgressViewModel.Progress = 0;
            // Copies the filter text, the timestamp flag and both bounds into filterDetails before
            // the background work starts.
            PrepareFiltering(filterDetails);

            // Evaluation and sorting run on the background dispatcher under FilterContext;
            // ItemsFiltered then applies the result, and only after that is the pass recorded and
            // Filtering cleared.
            var filteredItems = await BackgroundDispatcher.PostAsync(() => DoFilterItems(filterDetails), context: FilterContext);

            ItemsFiltered(filteredItems);

            LastExecutedFilterDetails = filterDetails;
            Filtering = false;
            LoadingProgressViewModel.IsIndeterminate = false;
            RaisePropertyChangedEvent(nameof(NrOfFilteredItems));

            InvalidateCommands();
        }

        private static LogModel GetSampleLogModel(DateTime timeStamp, int index, Severity severity, string message, bool flagged)
        {
            // Designer sample entry with the given index, severity and flag and a single message
            // line.
            var logModel = new LogModel(0, timeStamp)
            {
                Index = index,
                Severity = severity,
                Flagged = flagged
            };
            logModel.AppendMessage(message);

            return logModel;
        }

        private async Task FlagAllWarningsAsync()
        {
            var (logModels, _) = GetItems();
            // The predicate skips entries that are already flagged, so only entries that change
            // raise a notification; ResetFlaggedAsync likewise touches only flagged entries.
            await BackgroundDispatcher.PostAsync(() => FlagItems(logModels, logModel => logModel.Severity == Severity.Warning && logModel.Flagged == false, true));
        }

        private async Task FlagAllErrorsAsync()
        {
            var (logModels, _) = GetItems();
            await BackgroundDispatcher.PostAsync(() => FlagItems(logModels, logModel => logModel.Severity == Severity.Error && logModel.Flagged == false, true));
        }

        private async Task FlagAllFatalsAsync()
        {
            var (logModels, _) = GetItems();
            await BackgroundDispatcher.PostAsync(() => FlagItems(logModels, logModel => logModel.Severity == Severity.Fatal && logModel.Flagged == false, true));
        }

        private async Task ResetFlaggedAsync()
        {
            var (logModels, _) = GetItems();
            await BackgroundDispatcher.PostAsync(() => FlagItems(logModels, logModel => logModel.Flagged, false));
        }

        /// <summary>
        /// Runs on the background dispatcher over a snapshot of FilteredItems taken by the caller.
        /// Each changed entry raises its own Flagged notification so visible rows refresh.
        /// </summary>
        private void FlagItems(IList<ILogModel> logModels, Predicate<ILogModel> predicate, bool flagged)
        {
            foreach (var logModel in logModels.InParallel(HostingEnvironment.MaxDegreeOfParallelism).Where(logModel => predicate.Invoke(logModel)))
            {
                logModel.Flagged = flagged;
                logModel.RaiseNotifyPropertyChangedItf.RaisePropertyChangedEvent(nameof(ILogModel.Flagged));
            }
        }

        private async Task SearchNewCellItemAsync(string columnName, bool next, string description)
        {
            // Finds the next or previous entry whose value in that column differs from the
            // selected entry's; the message text gets "new " in front of the column name.
            var predicate = EqualCellItemPredicate(columnName);

            var (logModels, selectedLogModel) = GetItems();

            await SelectItemAsync(logModels, selectedLogModel, args => !predicate.Invoke((selectedLogModel, args.Item1)), next, description.FormatInvariant("new " + columnName));
        }

        private async Task SearchSimilarCellItemAsync(string columnName, bool next, string description)
        {
            // Finds the next or previous entry whose value in that column equals the selected
            // entry's.
            var predicate = EqualCellItemPredicate(columnName);

            var (logModels, selectedLogModel) = GetItems();

            await SelectItemAsync(logModels, selectedLogModel, args => predicate.Invoke((selectedLogModel, args.Item1)), next, description.FormatInvariant(columnName));
        }

        /// <summary>
        /// Maps a column header to an equality test between two entries; Originator, Category and
        /// ClassName compare index fields rather than text. Any other header yields a predicate
        /// that is always true, so a similar-value search lands on the adjacent entry and a
        /// new-value search finds nothing.
        /// </summary>
        private static Func<(ILogModel, ILogModel), bool> EqualCellItemPredicate(string columnHeader)
        {
            if (columnHeader == Strings.string_Originator)
                return args => args.Item1.OriginatorIndex == args.Item2.OriginatorIndex;

            if (columnHeader == Strings.string_Category)
                return args => args.Item1.CategoryIndex == args.Item2.CategoryIndex;

            if (columnHeader == Strings.string_Process)
                return args => args.Item1.ProcessId == args.Item2.ProcessId;

            if (columnHeader == Strings.string_Thread)
                return args => args.Item1.ThreadId == args.Item2.ThreadId;

            if (columnHeader == Strings.string_Audience)
                return args => args.Item1.Audience == args.Item2.Audience;

            if (columnHeader == Strings.string_Severity)
                return args => args.Item1.Severity == args.Item2.Severity;

            if (columnHeader == Strings.string_ClassName)
                return args => args.Item1.ClassNameIndex == args.Item2.ClassNameIndex;

            if (columnHeader == Strings.string_TimeStamp)
                return args => args.Item1.TimeStamp == args.Item2.TimeStamp;

            if (columnHeader == Strings.string_Message)
                return args => args.Item1.Message == args.Item2.Message;

            return _ => true;
        }

        private async Task GoToBigDeltaAsync(bool next, string description)
        {
            var (logModels, selectedLogModel) = GetItems();
            // The threshold is the smaller of the warning and error delta settings; e.g. 5 and 30
            // seconds give 5, so an entry 7 s away from the entry before it in the list matches.
            // The first list entry never matches since it has no predecessor.
            var maximumDeltaInSeconds = Math.Min(Configuration.DeltaWarningAfterSeconds, Configuration.DeltaErrorAfterSeconds);

            await SelectItemAsync(logModels, selectedLogModel, args => args.Item2 != null && HasBigDelta(args.Item1.TimeStamp - args.Item2.TimeStamp, maximumDeltaInSeconds), next, description.FormatInvariant(Strings.string_Delta));
        }

        /// <summary>
        /// Absolute value, so the test holds for either sort direction, where the list predecessor
        /// may be earlier or later in time.
        /// </summary>
        private static bool HasBigDelta(TimeSpan delta, double minimumDeltaInSeconds)
            => Math.Abs(delta.TotalSeconds) >= minimumDeltaInSeconds;

        private async Task GoToFlaggedAsync(bool next, string description)
        {
            var (logModels, selectedLogModel) = GetItems();

            await SelectItemAsync(logModels, selectedLogModel, args => args.Item1.Flagged, next, description.FormatInvariant(Strings.string_Flagged));
        }

        private async Task GoToSeverityAsync(Severity severity, bool next, string description)
        {
            var (logModels, selectedLogModel) = GetItems();

            await SelectItemAsync(logModels, selectedLogModel, args => args.Item1.Severity == severity, next, description.FormatInvariant(severity.GetDescription()));
        }

        private async Task SearchTextItemAsync(string search, bool next)
        {
            var (logModels, selectedLogModel) = GetItems();

            await SearchItemAsync(logModels, selectedLogModel, search, next);
        }

        private (IList<ILogModel> LogModels,ILogModel SelectedLogModel) GetItems()
        {
            // ToList copies FilteredItems, so the background scan works on a fixed list even if a
            // pass replaces the collection meanwhile; the selection is captured at the same
            // moment.
            return (FilteredItems.ToList(), SelectedItem);
        }

        private async Task SearchItemAsync(IList<ILogModel> logModels, ILogModel selectedLogModel, string search, bool next)
        {
            // An empty search returns at once. Searching is raised and commands refreshed so cell
            // navigation stays disabled until the scan ends.
            if (search.IsNullOrEmpty())
                return;

            Searching = true;
            InvalidateCommands();
            var nextLogModel = await BackgroundDispatcher.PostAsync(() =>
            {
                // The parsed expression is built or reused on the background dispatcher before
                // scanning; a miss posts a not-found message quoting the search text.
                CreateSearchMatchExpression(search);
                return SelectItem(logModels, selectedLogModel, args => SearchMatchExpression.Evaluate(args.Item1), next);
            });

            if (nextLogModel.IsEmpty == false)
            {
                SelectedItem = nextLogModel;
                ShowSelectedItem = true;
            }
            else
                GlobalShortcut.LocalUserMessages.PostInformationalWithConfirmation((Participants.Me, nameof(Strings.string_Title_LogViewer), nameof(Strings.string_CanNotFind)), '\'' + search + '\'');

            Searching = false;
            InvalidateCommands();
        }

        private void CreateSearchMatchExpression(string search)
        {
            // Reuses the cached expression when its raw text equals the search.
            if (SearchMatchExpression.RawExpression == search)
                return;

            SearchMatchExpression = LogModelUtils.CreateExpression(search);
        }

        /// <summary>
        /// Shared tail of the non-text navigations: scan in the background, then select and reveal
        /// a hit, or post the given description when nothing matches.
        /// </summary>
        private async Task SelectItemAsync(IList<ILogModel> logModels, ILogModel selectedLogModel, Predicate<(ILogModel, ILogModel, ILogModel)> predicate, bool next, string description)
        {
            var selected = await BackgroundDispatcher.PostAsync(() => SelectItem(logModels, selectedLogModel, predicate, next));
            if (selected.IsEmpty == false)
            {
                SelectedItem = selected;
                ShowSelectedItem = true;
            }
            else
            {
                GlobalShortcut.LocalUserMessages.PostInformationalWithConfirmation((Participants.Me, nameof(Strings.string_Title_LogViewer), description));
            }
        }

        /// <summary>
        /// Linear scan from the start (next) or the end (previous). With a selection, entries are
        /// skipped until it is met and the first match after it is returned, without wrap-around;
        /// without one, the first match from that end wins. Previous and Next are neighbours by
        /// list index, not by direction. E.g. five entries, next false, selection at index 3: index
        /// 4 is skipped, 3 marks the selection, 2 is tested first. A selection not in the list
        /// yields the empty placeholder.
        /// </summary>
        private static ILogModel SelectItem(IList<ILogModel> logModels, ILogModel selectedLogModel, Predicate<(ILogModel Current, ILogModel Previous, ILogModel Next)> predicate, bool next)
        {
            var hasSelectedLogModel = selectedLogModel.IsEmpty == false;
            var selectedLogModelFound = false;
            var itemsNotVisited = logModels.Count;
            var index = next ? 0 : logModels.Count - 1;
            var increment = next ? 1 : -1;

            while (itemsNotVisited > 0)
            {
                var current = logModels[index];
                ILogModel previous = null;
                ILogModel following = null;
                if (index > 0)
                    previous = logModels[index - 1];
                if (index + 1 < logModels.Count)
                    following = logModels[index + 1];

                if (hasSelectedLogModel && selectedLogModelFound == false && current.Equals(selectedLogModel))
                    selectedLogModelFound = true;
                else if (selectedLogModelFound || hasSelectedLogModel == false)
                    if (predicate.Invoke((current, previous, following)))
                        return current;

                itemsNotVisited--;
                index += increment;
            }

            return Empty<LogModel>.Instance;
        }

        private void First()
        {
            // Does nothing on an empty list. Otherwise the first entry is selected and
            // ShowSelectedItem raised, then a posted step drops the selection again and raises
            // ClearSelection.
            if (DefaultView.MoveCurrentToFirst() == false)
                return;

            SelectedItem = (ILogModel) DefaultView.CurrentItem;
            ShowSelectedItem = true;
            UIDispatcher.Post(() =>
            {
                SelectedItem = Empty<LogModel>.Instance;
                ClearSelection = true;
            });
        }

        private void Last()
        {
            // Same pattern as First, for the last entry of the view.
            if (DefaultView.MoveCurrentToLast() == false)
                return;

            SelectedItem = (ILogModel) DefaultView.CurrentItem;
            ShowSelectedItem = true;
            UIDispatcher.Post(() =>
            {
                SelectedItem = Empty<LogModel>.Instance;
                ClearSelection = true;
            });
        }

        private async Task ApplyFilterAsync(FilterDetails filterDetails)
        {
            // Runs a pass only when the filter text differs from that of the last completed pass,
            // so reapplying an unchanged filter does nothing.
            if (LastExecutedFilterDetails != null && LastExecutedFilterDetails.Filter != Filter)
                await FilterItemsAsync(filterDetails);
        }

        private void PrepareFiltering(FilterDetails filterDetails)
        {
            filterDetails.Filter = Filter;
            filterDetails.FilterOnTimeStamp = FilterOnTimeStamp;
            filterDetails.MinimumTimeStamp = MinimumTimeStamp;
            filterDetails.MaximumTimeStamp = MaximumTimeStamp;

            // A delta pass is kept only when the caller marked it and the list is sorted by
            // TimeStamp; otherwise it becomes a full pass over GetLogModels and work queued under
            // FilterContext is revoked. In the delta case LogModels keeps what the caller put into
            // filterDetails.
            if (filterDetails.ContainsDelta == false || Sorting.SortingKey != nameof(ILogModel.TimeStamp))
            {
                filterDetails.LogModels = GetLogModels.Invoke();
                filterDetails.ContainsDelta = false;

                BackgroundDispatcher.Revoke(FilterContext);
            }
        }

        private FilterDetails DoFilterItems(FilterDetails filterDetails)
        {
            // DateTime.Now is read once, so every entry of a pass is compared with the same
            // reference time for the live window.
            var filteredItems = FilterItems(filterDetails, DateTime.Now, HostingEnvironment.MaxDegreeOfParallelism);
            filterDetails.FilteredLogModels = filteredItems.Sort(Sorting.SortingKey, Sorting.Descending);

            return filterDetails;
        }

        private void ItemsFiltered(FilterDetails filterDetails)
        {
            // A delta pass with no new matches leaves FilteredItems and the selection untouched.
            if (filterDetails.ContainsDelta && filterDetails.FilteredLogModels.Any() == false)
                return;

            var itemsToAdd = new List<ILogModel>();
            // New delta matches go on the side that fits the sort: in front of the existing
            // entries when descending, behind them otherwise. A full pass replaces the list with
            // its result.
            if (filterDetails.ContainsDelta)
            {
                if (Sorting.Descending)
                    itemsToAdd.AddLogModels(filterDetails.FilteredLogModels);

                itemsToAdd.AddLogModels(FilteredItems);

                if (Sorting.Descending == false) 
                    itemsToAdd.AddLogModels(filterDetails.FilteredLogModels);
            }
            else
            {
                itemsToAdd.AddLogModels(filterDetails.FilteredLogModels);
            }

            // The selection is captured before ClearAndAddRange replaces the contents; an empty
            // result clears the list without any auto-selection.
            var selectedItem = SelectedItem;
            if (itemsToAdd.Any())
            {
                FilteredItems.ClearAndAddRange(itemsToAdd);
                if (filterDetails.SkipAutoSelectItem == false)
                    AutoSelectItem(selectedItem);
            }
            else
            {
                FilteredItems.Clear();
            }
        }

        private void AutoSelectItem(ILogModel selectedItem)
        {
            // Restores the prior selection and reveals it; with none, raises ShowFirstItem when
            // sorting descending and ShowLastItem otherwise.
            SelectedItem = selectedItem;
            if (selectedItem.IsEmpty == false)
                ShowSelectedItem = true;
            else if (Sorting.Descending)
                ShowFirstItem = true;
            else
                ShowLastItem = true;
        }

        private IEnumerable<ILogModel> FilterItems(FilterDetails filterDetails, DateTime now, int maxDegreeOfParallelism)
        {
            // An empty filter text clears the cached expression; otherwise the text is parsed
            // again only when it differs from the cached raw text.
            if (string.IsNullOrEmpty(filterDetails.Filter))
                FilterExpression = Empty<Expression<ILogModel>>.Instance;
            else if (FilterExpression.RawExpression != filterDetails.Filter)
                FilterExpression = LogModelUtils.CreateExpression(filterDetails.Filter);

            // MaximumTimeStamp and both configured thresholds are read once per pass;
            // HistoryInDays is taken as days and LiveHistoryInHours as hours.
            var maximumTimeStamp = MaximumTimeStamp;
            var historyThreshold = TimeSpan.FromDays(Configuration.HistoryInDays);
            var liveHistoryThreshold = TimeSpan.FromHours(Configuration.LiveHistoryInHours);

            return filterDetails.LogModels.InParallel(maxDegreeOfParallelism)
                .Where(logModel => MatchesFilter(filterDetails, logModel, now, maximumTimeStamp, historyThreshold, liveHistoryThreshold));
        }

        /// <summary>
        /// An entry passes only when all checks hold: its file is visible, it fits live mode, the
        /// optional timestamp range and the history window, and finally the filter expression,
        /// which is evaluated only when one is set.
        /// </summary>
        private bool MatchesFilter(FilterDetails filterDetails, ILogModel logModel, DateTime now, DateTime maximumTimeStamp, TimeSpan historyThreshold, TimeSpan liveHistoryThreshold)
            => MatchesFileVisibility(logModel) &&
               MatchesLiveFilter(logModel, now, liveHistoryThreshold) &&
               MatchesTimeRange(filterDetails, logModel) &&
               MatchesDefaultHistory(logModel, maximumTimeStamp, historyThreshold) &&
               (FilterExpression.IsEmpty || FilterExpression.Evaluate(logModel));

        private bool MatchesFileVisibility(ILogModel logModel)
            => VisibleFiles.Contains(logModel.FileNameIndex);

        /// <summary>
        /// Outside live mode everything passes. In live mode an entry must be at or after
        /// LiveModeStartedAt and, unless the threshold is zero, within that many hours of now; e.g.
        /// a 2 hour threshold at 14:00 rejects an entry from 11:30.
        /// </summary>
        private bool MatchesLiveFilter(ILogModel logModel, DateTime now, TimeSpan liveHistoryThreshold)
            => LiveModeEnabled == false || (logModel.TimeStamp >= LiveModeStartedAt && (liveHistoryThreshold == TimeSpan.Zero || now - logModel.TimeStamp <= liveHistoryThreshold));

        private static bool MatchesTimeRange(FilterDetails filterDetails, ILogModel logModel)
            => filterDetails.FilterOnTimeStamp == false || TimeStampInRange(logModel.TimeStamp, filterDetails);

        /// <summary>
        /// The history limit applies only outside live mode and without a timestamp filter, and a
        /// zero threshold disables it. Otherwise entries more than HistoryInDays before
        /// MaximumTimeStamp are dropped; e.g. 7 days with the maximum at noon on day 10 keeps noon
        /// on day 3 and drops noon on day 2.
        /// </summary>
        private bool MatchesDefaultHistory(ILogModel logModel, DateTime maximumTimeStamp, TimeSpan historyThreshold)
            => LiveModeEnabled || FilterOnTimeStamp || historyThreshold == TimeSpan.Zero || maximumTimeStamp - logModel.TimeStamp <= historyThreshold;

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        private static bool TimeStampInRange(DateTime timeStamp, FilterDetails filterDetails)
            => timeStamp >= filterDetails.MinimumTimeStamp && timeStamp <= filterDetails.MaximumTimeStamp;
    }
}
