/*
 * Holds two log viewers, a primary and a secondary, and coordinates them inside one dialog. Items
 * isolated in the primary are pushed into the secondary, which is opened first if its Height is
 * zero. Focus changes in either viewer re-announce which one is focused, and gaining keyboard
 * focus in one viewer clears it in the other. The shared log model cache is cleared once both
 * viewers are empty. Scrolling and timestamp synchronization move the viewer without keyboard
 * focus, using the focused one as reference.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using Core.Shared.Interfaces.Dialogs;
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Interfaces.Info;
    using Core.Shared.Interfaces.Log;
    using Core.Shared.Interfaces.MVVM;
    using Core.Shared.Interfaces.Snapshot;
    using Core.Shared.Interfaces.Windows;
    using Core.Shared.Translations;
    using Core.Shared.Utilities.Dialogs;
    using Core.Shared.Utilities.Extensions;
    using Core.Shared.Utilities.Info;
    using Core.Shared.Utilities.Interfaces.Security;
    using Core.Shared.Utilities.Log;
    using Core.Shared.Utilities.Process;
    using Core.Shared.Utilities.Snapshot;
    using Core.Tools.LogViewer.Configuration;
    using Core.Tools.LogViewer.Session;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Threading.Tasks;

    public sealed class LogViewerViewModels : DialogContext<LogViewerViewModels>
    {
        [CLSCompliant(false)]
        public LogViewerViewModels()
        {
            // Only the designer gets default-constructed viewers; at run time this constructor
            // leaves Primary and Secondary null.
            if (HostingEnvironment.RunningInDesigner() == false)
            {
                return;
            }

            this.Primary = new LogViewerViewModel();
            this.Secondary = new LogViewerViewModel();
        }

        [CLSCompliant(false)]
        public LogViewerViewModels(
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher,
            IDialogs dialogs,
            ISnapshotModel snapshotModel,
            ISnapshotAreaProvider snapshotAreaProvider,
            ILogModelCache logModelCache,
            ISecurityDetailsProvider securityDetailsProvider,
            LogViewerViewModel primary,
            LogViewerViewModel secondary,
            LogViewerConfigurationModel configuration,
            LogViewerSessionModel session)
            : base(disposeStack, uiDispatcher, dialogs)
        {
            this.LogModelCache = logModelCache;
            this.Primary = primary;
            this.Secondary = secondary;
            this.Configuration = configuration;
            this.Session = session;

            this.Snapshot = new SnapshotViewModel(this.DisposeStack, this.UIDispatcher, snapshotModel, snapshotAreaProvider, new NoSnapshotFeedback());

            // The admin flag picks between two titles; the admin one adds the administrator marker
            // after the tool title.
            var (userName, isAdmin) = securityDetailsProvider.GetCurrentIdentityDetails();
            this.WindowTitle = isAdmin
                ? $"{Strings.string_Title_LogViewer} ({Strings.string_Administrator}) - {Strings.string_Title_Disclaimer}"
                : $"{Strings.string_Title_LogViewer} - {Strings.string_Title_Disclaimer}";

            this.TopMostAllowed = true;

            this.ToggleSecondViewerCommand = this.CreateCommand(this.ToggleSecondViewer);

            // When the primary raises Isolated, a closed secondary is opened first and then
            // receives the isolated items; an already open secondary keeps its height.
            this.Primary.Isolated.Associate(this.DisposeStack, x =>
            {
                this.ShowSecondViewer();
                this.Secondary.AddLogItems(x);
            });

            // HasFocus changes in either viewer re-announce LogViewerWithFocus, which is computed
            // on read and has no change notification of its own.
            this.Primary.AssociatePropertyChanged(this.DisposeStack, nameof(LogViewerViewModel.HasFocus), _ => this.RaisePropertyChangedEvent(nameof(this.LogViewerWithFocus)));
            // Only gaining keyboard focus matters here: the other viewer's keyboard focus is then
            // cleared.
            this.Primary.AssociatePropertyChanged(this.DisposeStack, nameof(LogViewerViewModel.HasKeyboardFocus), x => ReleaseOtherFocusWhenRelevant(x, this.Secondary));
            // Any change in either viewer's item count checks whether the shared cache can be
            // cleared.
            this.Primary.AssociatePropertyChanged(this.DisposeStack, nameof(LogViewerViewModel.NrOfItems), _ => this.ClearLogModelCache());

            this.Secondary.AssociatePropertyChanged(this.DisposeStack, nameof(LogViewerViewModel.HasFocus), _ => this.RaisePropertyChangedEvent(nameof(this.LogViewerWithFocus)));
            this.Secondary.AssociatePropertyChanged(this.DisposeStack, nameof(LogViewerViewModel.HasKeyboardFocus), x => ReleaseOtherFocusWhenRelevant(x, this.Primary));
            this.Secondary.AssociatePropertyChanged(this.DisposeStack, nameof(LogViewerViewModel.NrOfItems), _ => this.ClearLogModelCache());
        }

        public string WindowTitle
        {
            get { return this.GetProperty<string>(); }
            set { this.SetProperty(value); }
        }

        public LogViewerViewModel Primary { get; }

        public LogViewerViewModel Secondary { get; }

        /// <summary>
        /// The secondary is returned only when it has focus; when neither viewer has focus, the
        /// primary is returned.
        /// </summary>
        public LogViewerViewModel LogViewerWithFocus => this.SecondaryHasFocus == false ? this.Primary : this.Secondary;

        public LogViewerViewModel LogViewerWithKeyboardFocus => this.SecondaryHasKeyboardFocus == false ? this.Primary : this.Secondary;

        /// <summary>
        /// Always the viewer that LogViewerWithKeyboardFocus does not return, so these two
        /// properties never name the same viewer.
        /// </summary>
        public LogViewerViewModel LogViewerWithoutKeyboardFocus => this.SecondaryHasKeyboardFocus == true ? this.Primary : this.Secondary;

        private bool SecondaryHasFocus => this.Secondary.HasFocus;

        private bool SecondaryHasKeyboardFocus => this.Secondary.HasKeyboardFocus;

        private LogViewerConfigurationModel Configuration { get; }

        private LogViewerSessionModel Session { get; }

        public double Height
        {
            get { return this.GetProperty<double>(); }
            set { this.SetProperty(value); }
        }

        public bool AnyDataGridHasFocus => this.Primary.HasKeyboardFocus || this.Secondary.HasKeyboardFocus;

        public SnapshotViewModel Snapshot { get; }

        public ICommandEx ToggleSecondViewerCommand { get; }

        private ILogModelCache LogModelCache { get; }

        /// <summary>
        /// Height restored when the secondary is reopened; Height itself starts at 0, so the first
        /// opening uses 200.
        /// </summary>
        private double LastHeight { get; set; } = 200;

        /// <summary>
        /// This dialog context cannot be shown on its own UI thread.
        /// </summary>
        protected override void ShowOnOwnUIThread(IDialogs dialogs) => throw new NotSupportedException();

        public void ApplyConfiguration()
        {
            // TopMost comes from the configuration's UI section before each viewer applies its own
            // settings.
            this.TopMost = this.Configuration.UI.TopMost;

            this.Primary.ApplyConfiguration();
            this.Secondary.ApplyConfiguration();
        }

        public void UpdateConfiguration()
        {
            // Only the primary viewer is passed the configuration model; nothing from the
            // secondary goes in here.
            this.Primary.UpdateConfiguration(this.Configuration);
        }

        public void UpdateSession()
        {
            // Only the primary's part of the session is handed on.
            this.Primary.UpdateSession(this.Session.Primary);
        }

        public void ClosePopups()
        {
            this.Primary.ClosePopups();
            this.Secondary.ClosePopups();
        }

        public void OnWindowStateChanged(WindowState windowState)
        {
            this.Primary.OnWindowStateChanged(windowState);
            this.Secondary.OnWindowStateChanged(windowState);
        }

        /// <summary>
        /// Calls ScrollNext with true on the viewer without keyboard focus, then with false on the
        /// focused one, in that order; always returns true.
        /// </summary>
        public bool OtherScrollNext()
        {
            this.LogViewerWithoutKeyboardFocus.FilterViewModel.ScrollNext(true);

            this.LogViewerWithKeyboardFocus.FilterViewModel.ScrollNext(false);

            return true;
        }

        /// <summary>
        /// Same order and arguments as OtherScrollNext, but moving backwards; always returns true.
        /// </summary>
        public bool OtherScrollPrevious()
        {
            this.LogViewerWithoutKeyboardFocus.FilterViewModel.ScrollPrevious(true);

            this.LogViewerWithKeyboardFocus.FilterViewModel.ScrollPrevious(false);

            return true;
        }

        public Task SynchronizeTimeStampAsync()
        {
            ILogModel logModel = this.LogViewerWithKeyboardFocus.FilterViewModel.SelectedItem;

            // With no selected item in the focused viewer nothing happens; otherwise the other
            // viewer selects the item closest to the selected log model.
            return logModel.IsEmpty ? Task.CompletedTask : this.LogViewerWithoutKeyboardFocus.FilterViewModel.SelectClosestItemAsync(logModel);
        }

        private static void ReleaseOtherFocusWhenRelevant(LogViewerViewModel first, LogViewerViewModel second)
        {
            if (first.HasKeyboardFocus == true)
            {
                second.HasKeyboardFocus = false;
            }
        }

        [SuppressMessage("Usage", "CA1801:Review unused parameters", Justification = "Needed for commanding")]
        private void ClearLogModelCache()
        {
            // The cache is cleared only when both viewers are empty; while either holds items it
            // is kept.
            if (this.Primary.NrOfItems == 0 && this.Secondary.NrOfItems == 0)
            {
                this.LogModelCache.Clear();
            }
        }

        [SuppressMessage("Usage", "CA1801:Review unused parameters", Justification = "Needed for commanding")]
        private bool ShowSecondViewer()
        {
            // Example: with Height 0 the secondary opens at LastHeight and true is returned; with
            // Height 150 nothing changes and false is returned. Magnitudes below double.Epsilon
            // count as zero.
            if ((Math.Abs(this.Height) < double.Epsilon) == false)
            {
                return false;
            }

            this.Height = this.LastHeight;

            return true;
        }

        [SuppressMessage("Usage", "CA1801:Review unused parameters", Justification = "Needed for commanding")]
        private void ToggleSecondViewer()
        {
            if (this.ShowSecondViewer())
            {
                return;
            }

            this.LastHeight = this.Height;

            this.Height = 0;
        }
    }
}
