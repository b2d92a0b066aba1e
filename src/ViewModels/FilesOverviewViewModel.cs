/*
 * Keeps a sortable, filterable list of log files with per-file counts and a visibility flag, and
 * reports deletions and visibility changes to listeners. UpdateAllLogFileDetails matches a fresh
 * set of details against the list by file name. It updates matching entries, adds new ones through
 * Add and removes the rest through DeleteFile. Each file view model gets its own DisposeStack,
 * kept in Files, which owns its IsVisible subscription; DeleteFile and Reset dispose those stacks.
 * Notifications go out on the dispatcher passed in for them, and initial visibility is read from
 * the VisibleFiles collection supplied by the caller.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Interfaces.Log;
    using Core.Shared.Interfaces.MVVM;
    using Core.Shared.Interfaces.Notifications;
    using Core.Shared.Utilities.Dispose;
    using Core.Shared.Utilities.Log;
    using Core.Shared.Utilities.MVVM;
    using Core.Shared.Utilities.Notifications;
    using Core.Shared.Utilities.Process;
    using Core.Shared.Utilities.ValidationRules;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Data;

    public sealed class FilesOverviewViewModel : ViewModelBase,
        Core.Tools.LogViewer.Interfaces.IFilesOverview
    {
        [CLSCompliant(false)]
        public FilesOverviewViewModel()
        {
            // Outside the designer this constructor builds nothing; the sample summary and files
            // below exist only so the designer has something to render.
            if (HostingEnvironment.RunningInDesigner() == false)
            {
                return;
            }

            this.Summary = "1212 Items in 5 files.\nblabla - blabla\n12 Warnings, 142 Errors.";

            this.VisibleFiles.Add(2);

            this.Add(new LogFileDetails
            {
                FileName = @"c:\Program Data\Brimerel Scientific\CameraOffloadService_121212.txt",
                FileNameIndex = 1,
                NrOfLogModels = 1,
                NrOfWarnings = 2,
                NrOfErrors = 3,
                NrOfFatals = 4,
            });

            this.Add(new LogFileDetails
            {
                FileName = @"c:\Program Data\Brimerel Scientific EPU\Log\EPU.log",
                FileNameIndex = 2,
                NrOfLogModels = 5,
                NrOfWarnings = 6,
                NrOfErrors = 7,
                NrOfFatals = 8,
            });

            this.Add(new LogFileDetails
            {
                FileName = @"c:\Program Data\Brimerel Scientific EPU\Log\EPUDev.log",
                FileNameIndex = 3,
                NrOfLogModels = 9,
                NrOfWarnings = 10,
                NrOfErrors = 11,
                NrOfFatals = 12,
            });
        }

        [CLSCompliant(false)]
        public FilesOverviewViewModel(
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher,
            IDispatcher dispatcherForNotifications,
            ICollection<int> visibleFiles)
            : base(disposeStack, uiDispatcher)
        {
            this.DispatcherForNotifications = dispatcherForNotifications;
            // VisibleFiles replaces the default empty list with the caller's collection; this
            // class only reads it, through Contains, when a file is added or updated.
            this.VisibleFiles = visibleFiles;

            // The sort and filter below act on this default view over Items, not on Items itself.
            this.DefaultView = CollectionViewSource.GetDefaultView(this.Items);
            // Newest files come first: sorted by LastLogging descending, ties broken by
            // FirstLogging descending, then by FileName ascending.
            this.DefaultView.SortDescriptions.Add(new SortDescription(nameof(FileViewModel.LastLogging), ListSortDirection.Descending));
            this.DefaultView.SortDescriptions.Add(new SortDescription(nameof(FileViewModel.FirstLogging), ListSortDirection.Descending));
            this.DefaultView.SortDescriptions.Add(new SortDescription(nameof(FileViewModel.FileName), ListSortDirection.Ascending));
            // Files with no items are hidden from the view but stay in Items and Files.
            this.DefaultView.Filter = item => ((FileViewModel)item).NrOfItems > 0;

            this.CloseCommand = this.CreateCommand(() => this.Show = false);
            this.DeleteFileCommand = this.CreateCommand<FileViewModel>(this.DeleteFile);
            this.SelectAllCommand = this.CreateCommand(this.SelectAll);
            this.SelectNoneCommand = this.CreateCommand(this.SelectNone);
            this.InvertCommand = this.CreateCommand(this.Invert);

            // Disposing this view model runs Reset, which disposes every per-file stack.
            this.DisposeStack.Push(new DisposableAction(this.Reset));
        }

        public string Summary
        {
            get { return this.GetProperty<string>(); }
            set { this.SetProperty(value); }
        }

        public string SelectedFile
        {
            get { return this.GetProperty<string>(); }
            set { this.SetProperty(value); }
        }

        public bool Show
        {
            get { return this.GetProperty<bool>(); }
            // Setting false is posted to the UI dispatcher, so the property still reads true until
            // that posted action runs; setting true takes effect at once. CloseCommand goes
            // through the deferred path.
            set
            {
                if (value == false)
                {
                    this.UIDispatcher.Post(() => this.SetProperty(false));
                }
                else
                {
                    this.SetProperty(true);
                }
            }
        }

        public ObservableCollectionEx<FileViewModel> Items { get; } = new ObservableCollectionEx<FileViewModel>();

        public ICommandEx CloseCommand { get; }

        public ICommandEx DeleteFileCommand { get; }

        public ICommandEx SelectAllCommand { get; }

        public ICommandEx SelectNoneCommand { get; }

        public ICommandEx InvertCommand { get; }

        /// <summary>
        /// Hands out this instance typed as the interface, whose FileDeleted and
        /// FileVisibilityChanged members expose the private notifications below.
        /// </summary>
        public Core.Tools.LogViewer.Interfaces.IFilesOverview FilesOverviewItf => this;

        INotification<int> Core.Tools.LogViewer.Interfaces.IFilesOverview.FileDeleted => this.FileDeleted;

        INotification<(int FileNameIndex, bool IsVisible)> Core.Tools.LogViewer.Interfaces.IFilesOverview.FileVisibilityChanged => this.FileVisibilityChanged;

        private IDispatcher DispatcherForNotifications { get; }

        private Notification<int> FileDeleted { get; } = new Notification<int>(nameof(FileDeleted));

        private Notification<(int FileNameIndex, bool IsVisible)> FileVisibilityChanged { get; } = new Notification<(int FileNameIndex, bool IsVisible)>(nameof(FileVisibilityChanged));

        private ICollection<int> VisibleFiles { get; } = new List<int>();

        private ICollectionView DefaultView { get; }

        /// <summary>
        /// Maps each file view model to the DisposeStack created for it in Add; every view model in
        /// Items is a key here, and DeleteFile and Reset dispose the stack before dropping the
        /// entry.
        /// </summary>
        private Dictionary<FileViewModel, DisposeStack> Files { get; } = new Dictionary<FileViewModel, DisposeStack>();

        /// <summary>
        /// Clears the summary and all files without raising FileDeleted for any of them.
        /// </summary>
        public void Reset()
        {
            this.Summary = string.Empty;

            foreach (DisposeStack disposeStack in this.Files.Values)
            {
                disposeStack.Dispose();
            }
            this.Files.Clear();

            this.Items.Clear();
        }

        public void UpdateAllLogFileDetails(ICollection<LogFileDetails> allLogFileDetails)
        {
            // Every current file starts as a candidate for removal; each one matched by name below
            // is taken off this list.
            var notUpdatedItems = this.Files.Keys.ToList();

            foreach (LogFileDetails logFileDetails in allLogFileDetails)
            {
                // Matching is by FileName only, not by FileNameIndex. A second details entry with
                // the same FileName finds its match already taken and is added as a separate file.
                FileViewModel fileViewModel = notUpdatedItems.FirstOrEmpty(x => x.FileName == logFileDetails.FileName);
                if (fileViewModel.IsEmpty)
                {
                    this.Add(logFileDetails);
                }
                else
                {
                    // Visibility is read again from VisibleFiles on every update.
                    fileViewModel.Update(logFileDetails, this.VisibleFiles.Contains(logFileDetails.FileNameIndex));
                    _ = notUpdatedItems.Remove(fileViewModel);
                }
            }

            // Example: with files A and B present and details for A and C received, A is updated
            // and C is added. B is left in this list, so it is deleted and reported through
            // FileDeleted.
            foreach (FileViewModel fileViewModel in notUpdatedItems)
            {
                this.DeleteFile(fileViewModel);
            }

            // The view does not re-sort or re-filter items whose properties changed on their own;
            // Refresh reapplies both, so a file whose item count rises above zero becomes visible.
            this.DefaultView.Refresh();
        }

        /// <summary>
        /// Also the target of DeleteFileCommand. An unknown or already deleted view model is
        /// ignored, so FileDeleted is raised at most once per file.
        /// </summary>
        public void DeleteFile(FileViewModel fileViewModel)
        {
            if (this.Files.ContainsKey(fileViewModel) == false)
            {
                return;
            }

            // Disposing the stack first drops the IsVisible subscription made in Add.
            this.Files[fileViewModel].Dispose();
            _ = this.Files.Remove(fileViewModel);

            _ = this.Items.Remove(fileViewModel);

            // Listeners receive the FileNameIndex, not the file name.
            this.DispatcherForNotifications.Raise(this.FileDeleted, fileViewModel.FileNameIndex);
        }

        /// <summary>
        /// SelectAll, SelectNone and Invert set IsVisible on every item in Items, including ones
        /// the filter hides; each change reaches OnIsVisibleChanged through the subscription made
        /// in Add.
        /// </summary>
        [SuppressMessage("Usage", "CA1801:Review unused parameters", Justification = "Needed for commanding")]
        private void SelectAll()
        {
            foreach (FileViewModel fileViewModel in this.Items)
            {
                fileViewModel.IsVisible = true;
            }
        }

        [SuppressMessage("Usage", "CA1801:Review unused parameters", Justification = "Needed for commanding")]
        private void SelectNone()
        {
            foreach (FileViewModel fileViewModel in this.Items)
            {
                fileViewModel.IsVisible = false;
            }
        }

        [SuppressMessage("Usage", "CA1801:Review unused parameters", Justification = "Needed for commanding")]
        private void Invert()
        {
            foreach (FileViewModel fileViewModel in this.Items)
            {
                fileViewModel.IsVisible = fileViewModel.IsVisible == false;
            }
        }

        private void Add(LogFileDetails logFileDetails)
        {
            var disposeStack = new DisposeStack();
            var fileViewModel = new FileViewModel(disposeStack);
            // Update runs before the IsVisible subscription, so whatever it sets, including the
            // initial visibility from VisibleFiles, is not reported as FileVisibilityChanged.
            fileViewModel.Update(logFileDetails, this.VisibleFiles.Contains(logFileDetails.FileNameIndex));
            fileViewModel.AssociatePropertyChanged(disposeStack, nameof(FileViewModel.IsVisible), this.OnIsVisibleChanged);
            // From here on Files owns the per-file stack, and DeleteFile or Reset disposes it.
            this.Files.Add(fileViewModel, disposeStack);

            this.Items.Add(fileViewModel);
        }

        /// <summary>
        /// Sends the file's index and its new visibility as one tuple on the notification
        /// dispatcher.
        /// </summary>
        private void OnIsVisibleChanged(FileViewModel fileViewModel)
        {
            this.DispatcherForNotifications.Raise(this.FileVisibilityChanged, (fileViewModel.FileNameIndex, fileViewModel.IsVisible));
        }
    }
}
