/*
 * Exposes which log columns are shown and lets the user toggle them. FillCollection builds a fixed
 * list of twelve column items, marks each selected when its Id appears in the view configuration's
 * VisibleColumns, and then watches each Selected flag. Any toggle rewrites VisibleColumns from the
 * selected items and calls Invalidate, which re-raises every property and runs an optional
 * callback. The *PropertySupported flags are read straight from VisibleColumns each time, and some
 * also honour HideColumns. Configuration update notifications only trigger a property refresh.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Core.Shared.Interfaces.Configuration;
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Interfaces.Log;
    using Core.Shared.Translations;
    using Core.Shared.Utilities.Configuration;
    using Core.Shared.Utilities.Log;
    using Core.Shared.Utilities.MVVM;
    using Core.Shared.Utilities.Process;
    using Core.Tools.LogViewer.Configuration;

    public sealed class LogViewerColumnsViewModel : ViewModelBase
    {
        public LogViewerColumnsViewModel()
        {
            HostingEnvironment.RunningInDesigner();
        }

        public LogViewerColumnsViewModel(
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher,
            LoggingConfigurationModel loggingConfigurationModel,
            ViewConfigurationModel viewConfigurationModel,
            Action invalidateAction = null)
            : base(disposeStack, uiDispatcher)
        {
            this.LoggingConfigurationModel = loggingConfigurationModel;
            this.ViewConfigurationModel = viewConfigurationModel;
            this.InvalidateAction = invalidateAction;

            // The subscription is tied to DisposeStack, and the handler ignores its arguments.
            ConfigurationNotifier<LogViewerConfigurationModel>.Updated.Associate(this.DisposeStack, this.OnConfigurationUpdated);

            this.FillCollection();
        }

        public ObservableCollection<LogViewerColumnViewModel> Items { get; } = new ObservableCollection<LogViewerColumnViewModel>();

        public bool HideColumns
        {
            get => this.GetProperty<bool>();
            // Raising change for all properties makes every *PropertySupported flag and the
            // tooltip re-read HideColumns.
            set => this.SetProperty(value, _ => this.RaiseAllPropertiesChangedEvent());
        }

        public string HideColumnsToolTip => this.HideColumns ? Strings.string_ToolTip_ClickToShowColumns : Strings.string_ToolTip_ClickToHideColumns;

        /// <summary>
        /// Flagged, Originator, Category, Audience, Severity and ProcessId also require HideColumns
        /// to be false; TimeStamp, Delta, ClassName, ThreadId, Message and FileName ignore it.
        /// </summary>
        public bool FlaggedPropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.Flagged)) && !this.HideColumns;

        public bool TimeStampPropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.TimeStamp));

        /// <summary>
        /// Delta has no ILogModel property, so its Id is the localized Strings.string_Delta text
        /// and VisibleColumns must hold that same text.
        /// </summary>
        public bool DeltaPropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(Strings.string_Delta);

        public bool OriginatorPropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.Originator)) && !this.HideColumns;

        public bool CategoryPropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.Category)) && !this.HideColumns;

        public bool ClassNamePropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.ClassName));

        public bool AudiencePropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.Audience)) && !this.HideColumns;

        public bool SeverityPropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.Severity)) && !this.HideColumns;

        public bool ProcessIdPropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.ProcessId)) && !this.HideColumns;

        public bool ThreadIdPropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.ThreadId));

        public bool MessagePropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.Message));

        public bool FileNamePropertySupported => this.ViewConfigurationModel.VisibleColumns.Contains(nameof(ILogModel.FileName));

        private LoggingConfigurationModel LoggingConfigurationModel { get; }

        private ViewConfigurationModel ViewConfigurationModel { get; }

        /// <summary>
        /// Optional; null when omitted, as in the designer path of DetailsViewModel.
        /// </summary>
        private Action InvalidateAction { get; }

        public void Invalidate()
        {
            this.RaiseAllPropertiesChangedEvent();
            // The callback runs after bindings are notified, so it sees the updated flags.
            this.InvalidateAction?.Invoke();
        }

        public string[] GetVisibleColumns()
        {
            // ToArray returns a new array, so changes to it do not reach the configuration.
            return this.ViewConfigurationModel.VisibleColumns.ToArray();
        }

        private void FillCollection()
        {
            // Clearing first means a repeated call leaves one item per column, not duplicates.
            this.Items.Clear();
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.Flagged), Strings.string_Flagged));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.TimeStamp), Strings.string_TimeStamp));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, Strings.string_Delta, Strings.string_Delta));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.FileName), Strings.string_FileName));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.Originator), Strings.string_Originator));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.Category), Strings.string_Category));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.ProcessId), Strings.string_ProcessId));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.ThreadId), Strings.string_ThreadId));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.Audience), Strings.string_Audience));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.Severity), Strings.string_Severity));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.ClassName), Strings.string_ClassName));
            this.Items.Add(new LogViewerColumnViewModel(this.DisposeStack, this.UIDispatcher, nameof(ILogModel.Message), Strings.string_Message));

            foreach (var item in this.Items)
            {
                // Selected is set before the change handler is attached, so loading the initial
                // state does not rewrite VisibleColumns.
                item.Selected = this.ViewConfigurationModel.VisibleColumns.Contains(item.Id);
                item.AssociatePropertyChanged(this.DisposeStack, nameof(LogViewerColumnViewModel.Selected), this.OnColumnSelectedChanged);
            }
        }

        private void OnConfigurationUpdated((LogViewerConfigurationModel oldModel, LogViewerConfigurationModel newModel, bool restartRequired) args)
        {
            this.InvalidateProperties();
        }

        private void OnColumnSelectedChanged(LogViewerColumnViewModel column)
        {
            // The new list follows Items order, not the order of clicks; selecting Message and
            // then TimeStamp stores [TimeStamp, Message].
            this.ViewConfigurationModel.VisibleColumns = this.Items.Where(x => x.Selected).Select(x => x.Id).ToArray();

            this.Invalidate();
        }
    }
}
