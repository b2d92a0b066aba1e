/*
 * The view model of one viewer pane: it loads log files through ILogViewerModels, keeps every
 * entry of the pane in a locked list, and gives FilterViewModel a snapshot getter for that list
 * plus the set of visible files, from which the filter pass builds FilteredItems. Opening files,
 * restoring a session, polled entries and rows isolated in another pane all reach AddEntriesAsync,
 * which updates the file details, the visible set and the date range before it filters. Sorting
 * changes, configuration updates, file visibility toggles and file deletions start a full refilter
 * instead. Mouse, keyboard and selection changes keep an anchored range of rows in FilteredItems
 * that drives row styling, isolation and the details dialog. Polling runs as a loop that
 * UpdatePolling starts and that StopPolling, also pushed on the dispose stack, cancels.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using Core.Shared.Interfaces.Dialogs;
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Interfaces.Log;
    using Core.Shared.Interfaces.MediaService;
    using Core.Shared.Interfaces.MediaService.Models;
    using Core.Shared.Interfaces.MVVM;
    using Core.Shared.Interfaces.Notifications;
    using Core.Shared.Interfaces.UserMessageService;
    using Core.Shared.Presentation.Browse;
    using Core.Shared.Presentation.Models;
    using Core.Shared.Presentation.ViewModels;
    using Core.Shared.Translations;
    using Core.Shared.Utilities.Browse;
    using Core.Shared.Utilities.Dispatchers;
    using Core.Shared.Utilities.Dispose;
    using Core.Shared.Utilities.Generics;
    using Core.Shared.Utilities.Configuration;
    using Core.Shared.Utilities.Global;
    using Core.Shared.Utilities.Log;
    using Core.Shared.Utilities.MediaServices.Interfaces;
    using Core.Shared.Utilities.MVVM;
    using Core.Shared.Utilities.Notifications;
    using Core.Shared.Utilities.Process;
    using Core.Tools.LogViewer.Configuration;
    using Core.Tools.LogViewer.Interfaces;
    using Core.Tools.LogViewer.Models;
    using Core.Tools.LogViewer.Session;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// One pane of the viewer: its log files, the filtered grid and everything that acts on it.
    /// </summary>
    public sealed class LogViewerViewModel : ViewModelBase
    {
        [CLSCompliant(false)]
        public LogViewerViewModel()
        {
            // Outside the designer this constructor returns at once and builds nothing, so
            // FilterViewModel, HighlightViewModel and Configuration stay null; only design-time
            // instances get these empty sub-view-models.
            if (HostingEnvironment.RunningInDesigner() == false)
            {
                return;
            }

            this.FilterViewModel = new FilterViewModel();
            this.HighlightViewModel = new HighlightViewModel();
            this.Configuration = new ConfigurationViewModel();
        }

        /// <summary>
        /// Every sub-view-model gets the pane's dispose stack and UI dispatcher, so it is disposed
        /// with the pane. The session's filter seeds FilterViewModel here, and the rest of the
        /// session is restored after construction.
        /// </summary>
        [CLSCompliant(false)]
        public LogViewerViewModel(
            string tabName,
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher,
            IDispatcher dispatcherForNotifications,
            IDispatcher dispatcherForFavorites,
            IDialogs dialogs,
            IFileRepository fileRepository,
            IFileRepository recentFilesRepository,
            IFileRepository activeLogFilesRepository,
            IEnumerable<FavoriteFilesModel> favoriteFilesModels,
            ILogViewerModels logViewerModel,
            CompositeCounter activeLogModelsCounter,
            ILogModelCache logModelCache,
            ILogModelFactory logModelFactory,
            IPreviewProvider previewProviderItf,
            LogViewerConfigurationModel configurationModel,
            string tempDirectory,
            IRecentFiles recentFilesProvider,
            ViewerSessionModel session)
            : base(disposeStack, uiDispatcher)
        {
            this.TabName = tabName;
            this.DispatcherForFavorites = dispatcherForFavorites;
            this.Dialogs = dialogs;
            // The browse dialog receives the repositories in this order: active log files, then
            // recent files, then the general file repository.
            this.Repositories = new[] { activeLogFilesRepository, recentFilesRepository, fileRepository };
            this.FavoriteFilesModels = favoriteFilesModels;
            this.LogViewerModels = logViewerModel;
            this.ActiveLogModelsCounter = activeLogModelsCounter;
            this.LogModelCache = logModelCache;
            this.LogModelFactory = logModelFactory;
            this.PreviewProvider = previewProviderItf;
            this.ConfigurationModel = configurationModel;
            this.TempDirectory = tempDirectory;
            this.RecentFiles = recentFilesProvider;
            // The pane keeps its own browse settings. AutoSelectFavorites is refreshed on a
            // configuration update, and UpdateConfiguration writes the settings back.
            this.BrowseConfiguration = configurationModel.Browse.ToBrowseConfiguration();

            this.Configuration = new ConfigurationViewModel(this.DisposeStack, this.UIDispatcher, dialogs, fileRepository, configurationModel);
            this.Sorting = new LogViewerSortingViewModel(this.DisposeStack, this.UIDispatcher);
            this.Selection = new SelectionViewModel(this.DisposeStack, this.UIDispatcher);
            this.LoadingProgress = new ProgressViewModel(this.DisposeStack, this.UIDispatcher);
            // Each pane gets its own MTA dispatcher, named after its tab, and hands it to
            // FilterViewModel for its filtering and searching work.
            var backgroundDispatcher = new Dispatcher(this.DisposeStack, "Background" + tabName, tabName + " filtering and searching", ApartmentState.MTA);

            // FilterViewModel receives GetLogModels rather than the list itself, so each pass
            // works on a copy taken under the lock. It also receives VisibleFiles, which the UI
            // changes while a pass may read it.
            this.FilterViewModel = new FilterViewModel(this.DisposeStack, this.UIDispatcher, tabName, backgroundDispatcher, this.GetLogModels, this.VisibleFiles, this.Configuration, this.Sorting, this.Selection, this.LoadingProgress, session.Filter);
            // Highlights act on the same view that FilterViewModel fills, so a highlight applies
            // to the filtered rows.
            this.HighlightViewModel = new HighlightViewModel(this.DisposeStack, this.UIDispatcher, this.FilterViewModel.DefaultView, this.Configuration);
            this.FilesOverview = new FilesOverviewViewModel(this.DisposeStack, this.UIDispatcher, dispatcherForNotifications, this.VisibleFiles);
            this.Columns = new LogViewerColumnsViewModel(this.DisposeStack, this.UIDispatcher, configurationModel.Logging, configurationModel.View);
            this.About = new AboutViewModel(this.DisposeStack, this.UIDispatcher, logViewerModel, dialogs, configurationModel);

            // The dropped or chosen file details are turned into full paths, which is the form the
            // loader takes.
            this.AddFilesCommand = this.CreateCommand<FileDetailsModel[]>(files => this.AddFilesAsync(files.Select(x => x.FullName).ToArray()));
            // Open is disabled while files load. The Busy setter invalidates the commands, so the
            // button enables again once loading ends.
            this.OpenCommand = this.CreateCommand(this.OpenAsync, () => !this.Busy);
            this.ShowConfigurationCommand = this.CreateCommand(() => ConfigurationViewModel.Show(dialogs, this.Configuration));
            // Enabled only while a row is selected. OnSelectedItemChanged invalidates the commands
            // so this condition is checked again.
            this.ShowDetailsCommand = this.CreateCommand(this.ShowDetails, () => !this.FilterViewModel.SelectedItem.IsEmpty);
            // Isolated rows go to the second viewer, so only the primary pane isolates.
            this.IsolateCommand = this.CreateCommand(this.Isolate, () => this.TabName == Constants.Primary && !this.Selection.FirstSelectedLogModel.IsEmpty);
            // Next and Previous share the configured search target; the boolean picks the
            // direction, true for Next and false for Previous.
            this.NextCommand = this.CreateCommand(() => this.FilterViewModel.GoToItemAsync(configurationModel.SearchTarget, true));
            this.PreviousCommand = this.CreateCommand(() => this.FilterViewModel.GoToItemAsync(configurationModel.SearchTarget, false));
            this.ToggleLiveModeCommand = this.CreateCommand(this.ToggleLiveModeAsync);
            this.ToggleDebugOutputCommand = this.CreateCommand(this.ToggleDebugOutputAsync);
            this.PreviewKeyDownCommand = this.CreateCommand<KeyEventArgs>(this.OnPreviewKeyDown);
            this.PreviewMouseDownCommand = this.CreateCommand<MouseButtonEventArgs>(this.OnPreviewMouseDown);

            // A new sorting re-filters, since the filter pass also sorts.
            this.Sorting.AssociatePropertyChanged(this.DisposeStack, nameof(SortingViewModel.SortingKey), _ => this.RefilterAsync());
            this.Sorting.AssociatePropertyChanged(this.DisposeStack, nameof(SortingViewModel.Descending), _ => this.RefilterAsync());
            // Each change of the selected row extends or resets the anchored selection range.
            this.FilterViewModel.AssociatePropertyChanged(this.DisposeStack, nameof(FilterViewModel.SelectedItem), _ => this.OnSelectedItemChanged());
            // A new filter pass moves rows, so the indexes of the selected range are looked up
            // again.
            this.FilterViewModel.FilteredItems.CollectionChanged += (_, _) => this.UpdateSelectedRange();

            // The view changes with the filtered rows and is refreshed when a highlight is applied.
            ((INotifyCollectionChanged)this.FilterViewModel.DefaultView).CollectionChanged += (_, _) => this.UpdateScrollBarAnnotations();

            // A changed configuration (colours, font, history, scroll-bar marks, live mode, browse
            // settings) takes effect at once in each pane.
            ConfigurationNotifier<LogViewerConfigurationModel>.Updated.Associate(this.DisposeStack, args => this.UIDispatcher.Post(() =>
            {
                // Colours, font and the other view settings are read again from the shared
                // configuration model.
                this.Configuration.UseConfiguration();
                this.BrowseConfiguration.AutoSelectFavorites = configurationModel.Browse.AutoSelectFavorites;
                // Live mode is switched only when the flag differs between the two configurations
                // in args and this pane is not yet at the value of Item2. A pane that already
                // matches is not flipped back.
                if (args.Item1.LiveModeEnabled != args.Item2.LiveModeEnabled && this.FilterViewModel.LiveModeEnabled != args.Item2.LiveModeEnabled)
                {
                    _ = this.ToggleLiveModeAsync();
                }

                // The filter pass renews the view, and with it the scroll-bar marks.
                _ = this.RefilterAsync();
            }));

            // Both file events are posted to the UI dispatcher, so their handlers change
            // VisibleFiles, Files and LogModels on the UI thread, as the rest of the pane does.
            this.FilesOverview.FilesOverviewItf.FileVisibilityChanged.Associate(this.DisposeStack, args => this.UIDispatcher.Post(() => this.OnFileVisibilityChanged(args.FileNameIndex, args.IsVisible)));
            this.FilesOverview.FilesOverviewItf.FileDeleted.Associate(this.DisposeStack, index => this.UIDispatcher.Post(() => this.OnFileDeleted(index)));

            // Stops the polling when the pane goes away.
            this.DisposeStack.Push(new DisposableAction(() => this.StopPolling()));

            // Posted because a constructor cannot await. The restore runs later on the UI thread,
            // once construction has finished.
            this.UIDispatcher.Post(() => _ = this.RestoreSessionAsync(session));
        }

        /// <summary>
        /// Raised by Isolate with the rows of the selected range. Another pane takes them in
        /// through AddLogItems.
        /// </summary>
        public INotification<IList<ILogModel>> Isolated => this.IsolatedNotification;

        public FilterViewModel FilterViewModel { get; }

        public HighlightViewModel HighlightViewModel { get; }

        public ConfigurationViewModel Configuration { get; }

        public LogViewerSortingViewModel Sorting { get; }

        public SelectionViewModel Selection { get; }

        public ProgressViewModel LoadingProgress { get; }

        public FilesOverviewViewModel FilesOverview { get; }

        public LogViewerColumnsViewModel Columns { get; }

        public AboutViewModel About { get; }

        /// <summary>
        /// One object reused for every preview. The ScrollingPreviewPosition setter fills it in
        /// place.
        /// </summary>
        public LogScrollingPreviewData ScrollingPreview { get; } = new LogScrollingPreviewData();

        public string TabName { get; }

        public bool HasFocus
        {
            get => this.GetProperty<bool>();
            set => this.SetProperty(value);
        }

        public bool HasKeyboardFocus
        {
            get => this.GetProperty<bool>();
            set => this.SetProperty(value);
        }

        /// <summary>
        /// All entries of the pane, before filtering.
        /// </summary>
        public int NrOfItems
        {
            get => this.GetProperty<int>();
            private set => this.SetProperty(value);
        }

        /// <summary>
        /// True while files are being loaded.
        /// </summary>
        public bool Busy
        {
            get => this.GetProperty<bool>();
            // Invalidating the commands re-evaluates OpenCommand, whose CanExecute depends on
            // Busy.
            private set => this.SetProperty(value, _ => this.InvalidateCommands());
        }

        /// <summary>
        /// True while new entries are polled, in live mode or while the debug output is captured.
        /// </summary>
        public bool Activity
        {
            get => this.GetProperty<bool>();
            private set => this.SetProperty(value);
        }

        public bool DebugOutputEnabled
        {
            get => this.GetProperty<bool>();
            private set => this.SetProperty(value);
        }

        /// <summary>
        /// The share of all entries in memory, of the configured limit, in percent.
        /// </summary>
        public double MemoryUsage => this.ActiveLogModelsCounter.Limit > 0 ? 100.0 * this.ActiveLogModelsCounter.Count / this.ActiveLogModelsCounter.Limit : 0;

        /// <summary>
        /// Positions (0 to 1) of the highlighted rows, to mark beside the scroll bar.
        /// </summary>
        public double[] ScrollBarAnnotations
        {
            // Starts as an empty array, so no marks show before the first filter pass.
            get => this.GetProperty(false, Array.Empty<double>());
            private set => this.SetProperty(value);
        }

        /// <summary>
        /// Where a deferred scroll would land (0 to 1); fills ScrollingPreview with the row there.
        /// </summary>
        public double ScrollingPreviewPosition
        {
            get => this.GetProperty<double>();
            // The position is clamped to 0..1 and scaled to the last row index. For example, 0.5
            // with 201 rows gives 0.5 × 200 = 100. Math.Max keeps the factor at 0 when the list is
            // empty, so the index is 0 and the item is the empty model.
            set => this.SetProperty(value, args =>
            {
                var items = this.FilterViewModel.FilteredItems;
                this.ScrollingPreview.Count = items.Count;
                this.ScrollingPreview.Index = (int)Math.Round(Math.Clamp(args.newValue, 0, 1) * Math.Max(0, items.Count - 1));
                this.ScrollingPreview.Item = items.Count > 0 ? items[this.ScrollingPreview.Index] : Empty<LogModel>.Instance;
                // The same ScrollingPreview object is changed in place, so its change is raised by
                // hand.
                this.RaisePropertyChangedEvent(nameof(this.ScrollingPreview));
            });
        }

        public ICommandEx AddFilesCommand { get; }

        public ICommandEx OpenCommand { get; }

        public ICommandEx ShowConfigurationCommand { get; }

        public ICommandEx ShowDetailsCommand { get; }

        public ICommandEx IsolateCommand { get; }

        public ICommandEx NextCommand { get; }

        public ICommandEx PreviousCommand { get; }

        public ICommandEx ToggleLiveModeCommand { get; }

        public ICommandEx ToggleDebugOutputCommand { get; }

        public ICommandEx PreviewKeyDownCommand { get; }

        public ICommandEx PreviewMouseDownCommand { get; }

        /// <summary>
        /// Kept private so only this pane can raise it. Others only see it through Isolated.
        /// </summary>
        private Notification<IList<ILogModel>> IsolatedNotification { get; } = new Notification<IList<ILogModel>>(nameof(Isolated));

        private IDispatcher DispatcherForFavorites { get; }

        private IDialogs Dialogs { get; }

        private IFileRepository[] Repositories { get; }

        private IEnumerable<FavoriteFilesModel> FavoriteFilesModels { get; }

        private ILogViewerModels LogViewerModels { get; }

        private CompositeCounter ActiveLogModelsCounter { get; }

        private ILogModelCache LogModelCache { get; }

        private ILogModelFactory LogModelFactory { get; }

        private IPreviewProvider PreviewProvider { get; }

        private LogViewerConfigurationModel ConfigurationModel { get; }

        private string TempDirectory { get; }

        private IRecentFiles RecentFiles { get; }

        private BrowseConfiguration BrowseConfiguration { get; }

        /// <summary>
        /// Every entry of the pane, before filtering. Each read and write locks the list itself,
        /// because the filter pass takes its snapshots through GetLogModels.
        /// </summary>
        private List<ILogModel> LogModels { get; } = new List<ILogModel>();

        /// <summary>
        /// The file name indexes whose entries may pass the filter. The files overview adds and
        /// removes them.
        /// </summary>
        private VisibleFileSet VisibleFiles { get; } = new VisibleFileSet();

        /// <summary>
        /// The files the pane has taken in; only files new to it become visible.
        /// </summary>
        private HashSet<int> KnownFiles { get; } = new HashSet<int>();

        /// <summary>
        /// The details of each file in the pane, by file name index.
        /// </summary>
        private Dictionary<int, LogFileDetails> Files { get; } = new Dictionary<int, LogFileDetails>();

        /// <summary>
        /// The last details dialog opened. ShowDetails reuses it while it is still open.
        /// </summary>
        private DetailsViewModel Details { get; set; }

        /// <summary>
        /// The token source of the running polling loop; null until the first loop starts.
        /// </summary>
        private CancellationTokenSource Polling { get; set; }

        /// <summary>
        /// Inclusive indexes into FilteredItems of the selected rows, with First ≤ Last; (-1, -1)
        /// when nothing is selected or a selected row is filtered out.
        /// </summary>
        private (int First, int Last) SelectedRange { get; set; } = (-1, -1);

        /// <summary>
        /// The row a Shift+click selection stretches from.
        /// </summary>
        private ILogModel SelectionAnchor { get; set; } = Empty<LogModel>.Instance;

        /// <summary>
        /// Inclusive on both ends. A range of (-1, -1) matches no real row index.
        /// </summary>
        public bool IsSelected(int index) => index >= this.SelectedRange.First && index <= this.SelectedRange.Last;

        /// <summary>
        /// Adds entries of another pane (isolated rows) as copies, so each pane keeps its own row state.
        /// </summary>
        public void AddLogItems(IList<ILogModel> logModels)
        {
            // Copies are made first, so the file details below count the copies and not the other
            // pane's rows.
            var copies = logModels.Select(this.Copy).ToList();
            foreach (var copy in copies)
            {
                // A file the pane has not seen yet gets details named through the cache. Later
                // copies from that file are counted into the same details.
                if (!this.Files.TryGetValue(copy.FileNameIndex, out var logFileDetails))
                {
                    this.Files[copy.FileNameIndex] = logFileDetails = new LogFileDetails { FileName = this.LogModelCache.GetText(copy.FileNameIndex), FileNameIndex = copy.FileNameIndex };
                }

                logFileDetails.Count(copy);
            }

            // Not awaited; a null delta makes this a full filter pass.
            _ = this.AddEntriesAsync(copies, null);
        }

        /// <summary>
        /// Setting the sort key and direction starts a refilter through the property-changed
        /// handlers in the constructor. Live mode is only ever switched on here, never off.
        /// </summary>
        public void ApplyConfiguration()
        {
            this.Sorting.SortingKey = this.ConfigurationModel.Sorting.SortingKey;
            this.Sorting.Descending = this.ConfigurationModel.Sorting.Descending;
            if (this.ConfigurationModel.LiveModeEnabled && !this.FilterViewModel.LiveModeEnabled)
            {
                _ = this.ToggleLiveModeAsync();
            }
        }

        /// <summary>
        /// The opposite of ApplyConfiguration: the pane's current sorting, browse settings and live
        /// mode are written into the given model.
        /// </summary>
        public void UpdateConfiguration(LogViewerConfigurationModel configuration)
        {
            configuration.Sorting.SortingKey = this.Sorting.SortingKey;
            configuration.Sorting.Descending = this.Sorting.Descending;
            configuration.Browse.Update(this.BrowseConfiguration);
            configuration.LiveModeEnabled = this.FilterViewModel.LiveModeEnabled;
        }

        public void UpdateSession(ViewerSessionModel session)
        {
            // Only files that still exist on disk are saved, so a restore does not try to load
            // deleted files.
            session.Files = this.Files.Values.Select(x => x.FileName).Where(System.IO.File.Exists).ToArray();
            session.Filter = this.FilterViewModel.Filter;
            session.FilterOnTimeStamp = this.FilterViewModel.FilterOnTimeStamp;
            session.MinimumTimeStamp = this.FilterViewModel.MinimumTimeStamp;
            session.MaximumTimeStamp = this.FilterViewModel.MaximumTimeStamp;
            // The selected row is saved by its time stamp only; RestoreSessionAsync selects it
            // again by that value.
            session.SelectedLogModel = this.FilterViewModel.SelectedItem.TimeStamp;
        }

        public void ClosePopups()
        {
            this.FilterViewModel.ShowTimeStampSelection = false;
            this.FilterViewModel.Favorites.Show = false;
            this.HighlightViewModel.Favorites.Show = false;
            this.About.ShowAbout = false;
            this.FilesOverview.Show = false;
        }

        public void OnWindowStateChanged(Core.Shared.Interfaces.Windows.WindowState windowState) => this.ClosePopups();

        private IList<ILogModel> GetLogModels()
        {
            // The copy is taken under the lock, so a later AddRange or RemoveAll cannot change a
            // list that a filter pass is reading.
            lock (this.LogModels)
            {
                return this.LogModels.ToList();
            }
        }

        /// <summary>
        /// A fresh model from the factory with the same file and time stamp. The other fields are
        /// copied over and the message is appended, so the copy carries no row state of the source
        /// pane.
        /// </summary>
        private ILogModel Copy(ILogModel logModel)
        {
            var copy = this.LogModelFactory.Create(logModel.FileNameIndex, logModel.TimeStamp);
            copy.OriginatorIndex = logModel.OriginatorIndex;
            copy.CategoryIndex = logModel.CategoryIndex;
            copy.ClassNameIndex = logModel.ClassNameIndex;
            copy.Audience = logModel.Audience;
            copy.Severity = logModel.Severity;
            copy.ProcessId = logModel.ProcessId;
            copy.ThreadId = logModel.ThreadId;
            copy.AppendMessage(logModel.Message);
            return copy;
        }

        private async Task RestoreSessionAsync(ViewerSessionModel session)
        {
            // The loader is started with no files. A session without files ends here with the
            // loader running.
            await this.LogViewerModels.StartAsync(Array.Empty<string>(), this.TempDirectory, this.SetProgress);
            if (session.Files.IsNullOrEmpty())
            {
                return;
            }

            // Files are loaded first, so the time range and the selection below apply to rows that
            // exist.
            await this.AddFilesAsync(session.Files);
            if (session.FilterOnTimeStamp)
            {
                await this.FilterViewModel.SetDateTimeRangeAsync(session.MinimumTimeStamp, session.MaximumTimeStamp);
            }

            // A default time stamp means the session held no selected row.
            if (session.SelectedLogModel != default)
            {
                await this.FilterViewModel.SelectItemAsync(session.SelectedLogModel);
            }
        }

        private async Task OpenAsync()
        {
            // Favourites are read off the UI thread: only the files that exist are offered.
            var favorites = await this.DispatcherForFavorites.PostAsync(() => this.FavoriteFilesModels
                .Select(x => new FavoriteFilesModel { Name = x.Name, Files = x.Files.Where(System.IO.File.Exists).ToArray() })
                .ToArray());
            var browse = this.Dialogs.Show(args => new BrowseViewModel(args.DisposeStack, args.UIDispatcher, this.Dialogs, this.BrowseConfiguration, this.Repositories, favorites, this.PreviewProvider));
            // Files load only when the dialog closes with Ok and at least one file is chosen.
            if (await browse.DialogContextItf.WhenClosed == DialogResult.Ok && !browse.SelectedFiles.IsNullOrEmpty())
            {
                await this.AddFilesAsync(browse.SelectedFiles);
            }
        }

        private async Task AddFilesAsync(ICollection<string> fileNames)
        {
            this.Busy = true;
            try
            {
                // The cancel callback always returns false, so a load runs to its end.
                var logFilesDetails = await this.LogViewerModels.AddLogFilesAsync(fileNames, this.SetProgress, () => false);
                // Only files that produced at least one entry are recorded as recent. All files,
                // including empty ones, still get their details in Files.
                var opened = logFilesDetails.LogFiles.Where(x => x.NrOfLogModels > 0).ToList();
                this.RecentFiles.Add(opened.Select(x => x.FileName));
                foreach (var logFileDetails in logFilesDetails.LogFiles)
                {
                    this.Files[logFileDetails.FileNameIndex] = logFileDetails;
                }

                await this.AddEntriesAsync(logFilesDetails.LogModels, null);
            }
            finally
            {
                // Runs on failure as well, so Open enables again and the progress bar returns to
                // 0.
                this.Busy = false;
                this.LoadingProgress.Progress = 0;
            }
        }

        /// <summary>
        /// Takes new entries into the pane; delta entries (polled) are filtered on their own.
        /// </summary>
        private async Task AddEntriesAsync(IList<ILogModel> logModels, FilterDetails delta)
        {
            // Read before the entries are added. Afterwards NrOfItems no longer tells whether the
            // pane was empty.
            var firstLoad = this.NrOfItems == 0;
            lock (this.LogModels)
            {
                this.LogModels.AddRange(logModels);
                this.NrOfItems = this.LogModels.Count;
            }

            foreach (var file in this.Files.Keys)
            {
                // HashSet.Add is true only the first time a file is seen. A file the user hid
                // stays hidden when more of its entries arrive.
                if (this.KnownFiles.Add(file))
                {
                    this.VisibleFiles.Add(file);
                }
            }

            this.FilesOverview.UpdateAllLogFileDetails(this.Files.Values.ToList());
            // MemoryUsage is computed, so it is raised by hand after the counts change. For
            // example, Count 250000 with Limit 1000000 reads 25 percent, and a Limit of 0 reads 0.
            this.RaisePropertyChangedEvent(nameof(this.MemoryUsage));
            if (this.Files.Count > 0)
            {
                // The loggable range spans all files of the pane: the earliest minimum and the
                // latest maximum.
                this.FilterViewModel.FirstLogging = this.Files.Values.Min(x => x.MinimumTimeStamp);
                this.FilterViewModel.LastLogging = this.Files.Values.Max(x => x.MaximumTimeStamp);
            }

            // On the first load the date filter is reset to the new range, unless a time stamp
            // filter is already active.
            if (firstLoad && !this.FilterViewModel.FilterOnTimeStamp)
            {
                this.FilterViewModel.ResetFilteredDate();
            }

            // A null delta means a full pass over all entries. Polled entries bring their own
            // delta details.
            await this.FilterViewModel.FilterItemsAsync(delta ?? new FilterDetails());
        }

        /// <summary>
        /// Progress may be reported off the UI thread, so it is posted to the UI dispatcher.
        /// </summary>
        private void SetProgress(Core.Shared.Interfaces.Progress.ProgressDetails progress)
            => this.UIDispatcher.Post(() => this.LoadingProgress.Progress = progress.Percentage);

        /// <summary>
        /// A full pass with default details, used whenever something other than new entries
        /// changes.
        /// </summary>
        private Task RefilterAsync() => this.FilterViewModel.FilterItemsAsync(new FilterDetails());

        private void OnFileVisibilityChanged(int fileNameIndex, bool isVisible)
        {
            if (isVisible)
            {
                this.VisibleFiles.Add(fileNameIndex);
            }
            else
            {
                this.VisibleFiles.Remove(fileNameIndex);
            }

            // Not awaited; a newer pass may revoke this one.
            _ = this.RefilterAsync();
        }

        /// <summary>
        /// The file is no longer watched and its entries leave the pane.
        /// </summary>
        private async void OnFileDeleted(int fileNameIndex)
        {
            // Dropping the file from KnownFiles lets it become visible again if its entries come
            // back later.
            this.VisibleFiles.Remove(fileNameIndex);
            this.KnownFiles.Remove(fileNameIndex);
            if (this.Files.Remove(fileNameIndex, out var logFileDetails))
            {
                // Only a file the pane held details for is unwatched.
                await this.LogViewerModels.UnwatchFileAsync(logFileDetails.FileName);
            }

            lock (this.LogModels)
            {
                // Entries are removed under the same lock the filter snapshots use, and NrOfItems
                // follows the new count.
                this.LogModels.RemoveAll(x => x.FileNameIndex == fileNameIndex);
                this.NrOfItems = this.LogModels.Count;
            }

            this.RaisePropertyChangedEvent(nameof(this.MemoryUsage));
            try
            {
                await this.RefilterAsync();
            }
            catch (OperationCanceledException)
            {
                // A filter pass revoked by a newer one is dropped.
            }
        }

        private async Task ToggleLiveModeAsync()
        {
            try
            {
                await this.FilterViewModel.ToggleLiveModeAsync();
            }
            catch (OperationCanceledException)
            {
                // A filter pass revoked by a newer one is dropped; the polling follows live mode all the same.
            }

            // Runs after the toggle whether or not the filter pass was revoked.
            this.UpdatePolling();
        }

        private async Task ToggleDebugOutputAsync()
        {
            try
            {
                if (this.DebugOutputEnabled)
                {
                    // Stopping and starting return before the flag is set. A failure leaves
                    // DebugOutputEnabled unchanged.
                    await this.LogViewerModels.StopAsync<DebugLogViewerModel>();
                    this.DebugOutputEnabled = false;
                }
                else
                {
                    var logFilesDetails = await this.LogViewerModels.StartAsync<DebugLogViewerModel>(this.TempDirectory);
                    this.DebugOutputEnabled = true;
                    // The entries already captured at start are taken in as a delta, like polled
                    // entries.
                    await this.TakeAsync(logFilesDetails);
                }
            }
            catch (Exception exception)
            {
                _ = GlobalShortcut.LocalUserMessages.PostErrorWithConfirmation((Participants.Me, nameof(Strings.string_Title_Oops), exception.Message));

                // The toggle button checked itself when clicked; it shows the state again.
                this.RaisePropertyChangedEvent(nameof(this.DebugOutputEnabled));
            }

            // Live mode or the debug output may now have started or ended the need to poll.
            this.UpdatePolling();
        }

        /// <summary>
        /// Polls for new entries every PollInterval while live mode or the debug output is on.
        /// </summary>
        private async void UpdatePolling()
        {
            // Activity records whether a loop should run. A call that finds no change returns, so
            // a second loop is not started while one is running.
            var active = this.FilterViewModel.LiveModeEnabled || this.DebugOutputEnabled;
            if (active == this.Activity)
            {
                return;
            }

            this.Activity = active;
            if (!active)
            {
                this.StopPolling();
                return;
            }

            // The loop checks its own token source in a local. After a stop and restart, the old
            // loop sees its cancelled source and ends, even though Polling already holds the new
            // one.
            var polling = this.Polling = new CancellationTokenSource();
            while (!polling.IsCancellationRequested)
            {
                try
                {
                    // The wait comes before each refresh, so the first poll happens one interval
                    // after polling starts.
                    await Task.Delay(this.ConfigurationModel.PollInterval, polling.Token);
                    await this.TakeAsync(await this.LogViewerModels.RefreshAsync(() => polling.IsCancellationRequested));
                }
                catch (OperationCanceledException)
                {
                    // A revoked filter pass is dropped; a stopped polling ends the loop.
                }
            }
        }

        /// <summary>
        /// Does nothing if no loop was ever started.
        /// </summary>
        private void StopPolling() => this.Polling?.Cancel();

        private async Task TakeAsync(LogFilesDetails logFilesDetails)
        {
            foreach (var logFileDetails in logFilesDetails.LogFiles)
            {
                // File details are replaced even when no entries came, so sizes and time ranges
                // stay current.
                this.Files[logFileDetails.FileNameIndex] = logFileDetails;
            }

            // Nothing is filtered when a poll brought neither entries nor file changes.
            if (logFilesDetails.LogModels.Count > 0 || logFilesDetails.LogFiles.Count > 0)
            {
                // ContainsDelta and LogModels mark a delta pass over the new entries only;
                // SilentUpdate is set on the same details.
                await this.AddEntriesAsync(logFilesDetails.LogModels, new FilterDetails { ContainsDelta = true, SilentUpdate = true, LogModels = logFilesDetails.LogModels });
            }
        }

        private void Isolate()
        {
            var items = this.FilterViewModel.FilteredItems;
            // The range is inclusive. For example, (3, 5) gives Skip(3).Take(3), which is rows 3,
            // 4 and 5.
            var (first, last) = this.SelectedRange;
            if (first < 0)
            {
                return;
            }

            this.IsolatedNotification.Raise(items.Skip(first).Take(last - first + 1).ToList());
        }

        private void ShowDetails()
        {
            var selectedItem = this.FilterViewModel.SelectedItem;
            if (selectedItem.IsEmpty)
            {
                return;
            }

            // A new dialog opens only when none exists or the last one has closed. Otherwise the
            // open dialog shows the new row.
            if (this.Details == null || this.Details.DialogContextItf.WhenClosed.IsCompleted)
            {
                // The navigation delegates move the current row of FilterViewModel's view, so
                // browsing in the dialog also moves the grid selection.
                this.Details = this.Dialogs.Show(args => new DetailsViewModel(
                    args.DisposeStack,
                    args.UIDispatcher,
                    this.Dialogs,
                    this.ConfigurationModel,
                    this.Columns,
                    () => this.FilterViewModel.Move(view => view.MoveCurrentToNext()),
                    () => this.FilterViewModel.Move(view => view.MoveCurrentToPrevious()),
                    () => this.FilterViewModel.Move(view => view.MoveCurrentToFirst()),
                    () => this.FilterViewModel.Move(view => view.MoveCurrentToLast())));
            }

            this.Details.SetCurrentModel(selectedItem);
        }

        private void OnPreviewKeyDown(KeyEventArgs args)
        {
            if (args.Key == Key.Enter)
            {
                this.ShowDetails();
                // Marking Enter handled keeps the grid from moving to the next row.
                args.Handled = true;
            }
        }

        /// <summary>
        /// The clicked cell becomes the selected cell (for the cell-value filters and highlights) and
        /// its row the selected row, unless a right click lands inside the selected range, which it
        /// keeps for the context menu; a double click opens the details.
        /// </summary>
        private void OnPreviewMouseDown(MouseButtonEventArgs args)
        {
            // The click usually lands on an element inside the cell, so the visual tree is walked
            // upward to the enclosing DataGridCell, or to null.
            var element = args.OriginalSource as DependencyObject;
            while (element != null && element is not DataGridCell)
            {
                element = VisualTreeHelper.GetParent(element);
            }

            if (element is DataGridCell cell && cell.DataContext is ILogModel)
            {
                // Only text cells give a value; any other content gives an empty string.
                var value = (cell.Content as TextBlock)?.Text ?? string.Empty;
                var selectedCell = new SelectedCellModel { Header = cell.Column.Header as string, Value = value };
                this.FilterViewModel.SelectedCell = selectedCell;
                this.HighlightViewModel.SelectedCell = selectedCell;
                var logModel = (ILogModel)cell.DataContext;
                // A right click inside the selected range keeps the range, so the context menu
                // acts on all of it.
                if (args.ChangedButton != MouseButton.Right || !this.IsSelected(this.FilterViewModel.FilteredItems.IndexOf(logModel)))
                {
                    this.FilterViewModel.SelectedItem = logModel;
                }
            }

            // Checked outside the cell test, so a double click opens details for the current
            // selection wherever it lands.
            if (args.ClickCount == 2)
            {
                this.ShowDetails();
            }
        }

        /// <summary>
        /// With Shift held the selection stretches from its anchor row to the new one, else it is the
        /// new row alone; First is the earlier and Last the later of the two.
        /// </summary>
        private void OnSelectedItemChanged()
        {
            var selectedItem = this.FilterViewModel.SelectedItem;
            // An empty selection leaves the range and the anchor as they are.
            if (selectedItem.IsEmpty)
            {
                return;
            }

            // Without Shift, or with no anchor yet, the new row becomes the anchor and the range
            // is that row alone.
            if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0 || this.SelectionAnchor.IsEmpty)
            {
                this.SelectionAnchor = selectedItem;
            }

            // The order comes from the time stamps, not from the grid position. For example, an
            // anchor at 10:00 and a click at 09:00 make the clicked row First.
            var anchorFirst = this.SelectionAnchor.TimeStamp <= selectedItem.TimeStamp;
            this.Selection.FirstSelectedLogModel = anchorFirst ? this.SelectionAnchor : selectedItem;
            this.Selection.LastSelectedLogModel = anchorFirst ? selectedItem : this.SelectionAnchor;
            // Reference inequality: the range holds several rows only when the anchor and the
            // selected row differ.
            this.Selection.MultipleItemsSelected = this.SelectionAnchor != selectedItem;
            this.UpdateSelectedRange();
            // Isolate and ShowDetails depend on the selection, so their CanExecute is checked
            // again.
            this.InvalidateCommands();
        }

        /// <summary>
        /// The rows that enter or leave the selected range raise a change of Index, so their styling
        /// (IndexSelectedConverter) is read again.
        /// </summary>
        private void UpdateSelectedRange()
        {
            var items = this.FilterViewModel.FilteredItems;
            var first = items.IndexOf(this.Selection.FirstSelectedLogModel);
            var last = items.IndexOf(this.Selection.LastSelectedLogModel);
            var old = this.SelectedRange;
            // Min and Max order the indexes, since with descending sort the earlier time stamp
            // sits on the later row.
            this.SelectedRange = first < 0 || last < 0 ? (-1, -1) : (Math.Min(first, last), Math.Max(first, last));
            // Only the indexes spanned by the old and new ranges are visited. Max(0, …) skips the
            // -1 of an empty range, and the Count check keeps an old range inside a shorter list.
            // For example, old (2, 4) to new (3, 6) raises rows 2, 5 and 6.
            for (var index = Math.Max(0, Math.Min(old.First, this.SelectedRange.First)); index <= Math.Max(old.Last, this.SelectedRange.Last) && index < items.Count; index++)
            {
                if (this.IsSelected(index) != (index >= old.First && index <= old.Last))
                {
                    items[index].RaiseNotifyPropertyChangedItf.RaisePropertyChangedEvent(nameof(ILogModel.Index));
                }
            }
        }

        private void UpdateScrollBarAnnotations()
        {
            var items = this.FilterViewModel.FilteredItems;
            // Each highlighted row is marked at index / Count. For example, 4 rows with highlights
            // at 1 and 3 give 0.25 and 0.75. There are no marks when the setting is off or the
            // list is empty.
            this.ScrollBarAnnotations = !this.ConfigurationModel.View.ShowScrollBarAnnotations || items.Count == 0
                ? Array.Empty<double>()
                : items.Select((item, index) => (item, index)).Where(x => this.HighlightViewModel.MatchesHighlightExpression(x.item)).Select(x => (double)x.index / items.Count).ToArray();
        }

        /// <summary>
        /// The visible files, read by the filter pass on its own thread while the UI changes them.
        /// </summary>
        private sealed class VisibleFileSet : ICollection<int>
        {
            /// <summary>
            /// Every member locks this set, so the UI thread and the filter pass never touch it at
            /// the same time.
            /// </summary>
            private readonly HashSet<int> items = new HashSet<int>();

            public int Count
            {
                get
                {
                    lock (this.items)
                    {
                        return this.items.Count;
                    }
                }
            }

            public bool IsReadOnly => false;

            public void Add(int item)
            {
                lock (this.items)
                {
                    this.items.Add(item);
                }
            }

            public bool Remove(int item)
            {
                lock (this.items)
                {
                    return this.items.Remove(item);
                }
            }

            public bool Contains(int item)
            {
                lock (this.items)
                {
                    return this.items.Contains(item);
                }
            }

            public void Clear()
            {
                lock (this.items)
                {
                    this.items.Clear();
                }
            }

            public void CopyTo(int[] array, int arrayIndex)
            {
                lock (this.items)
                {
                    this.items.CopyTo(array, arrayIndex);
                }
            }

            public IEnumerator<int> GetEnumerator()
            {
                lock (this.items)
                {
                    // The enumerator walks a copy taken under the lock, so enumerating outside the
                    // lock does not see later changes.
                    return this.items.ToList().GetEnumerator();
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => this.GetEnumerator();
        }
    }
}
