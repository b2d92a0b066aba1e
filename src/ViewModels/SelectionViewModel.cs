/*
 * Tracks the first and last log models of a selection and whether more than one item is selected.
 * It turns the first and last models into a localized description of the time span they cover.
 * Both models start as the empty log model rather than null, so FilterDescription can always read
 * their timestamps.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Interfaces.Log;
    using Core.Shared.Translations;
    using Core.Shared.Utilities.Extensions;
    using Core.Shared.Utilities.Formatters;
    using Core.Shared.Utilities.Log;
    using Core.Shared.Utilities.MVVM;
    using Core.Shared.Utilities.Process;

    public sealed class SelectionViewModel : ViewModelBase
    {
        [System.CLSCompliant(false)]
        public SelectionViewModel()
        {
            if (HostingEnvironment.RunningInDesigner() == false)
            {
                return;
            }

            this.FirstSelectedLogModel = Empty<LogModel>.Instance;
            this.LastSelectedLogModel = Empty<LogModel>.Instance;
        }

        [System.CLSCompliant(false)]
        public SelectionViewModel(
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher)
            : base(disposeStack, uiDispatcher)
        {
            this.FirstSelectedLogModel = Empty<LogModel>.Instance;
            this.LastSelectedLogModel = Empty<LogModel>.Instance;
        }

        public bool MultipleItemsSelected
        {
            get { return this.GetProperty<bool>(); }
            set { this.SetProperty(value); }
        }

        public ILogModel FirstSelectedLogModel
        {
            get { return this.GetProperty<ILogModel>(); }
            // Changing either end re-announces FilterDescription, which is computed anew on each
            // read.
            set { this.SetProperty(value, _ => this.RaisePropertyChangedEvent(nameof(this.FilterDescription))); }
        }

        public ILogModel LastSelectedLogModel
        {
            get { return this.GetProperty<ILogModel>(); }
            set { this.SetProperty(value, _ => this.RaisePropertyChangedEvent(nameof(this.FilterDescription))); }
        }

        /// <summary>
        /// Formats both timestamps in the detailed format, with an empty string as second argument,
        /// into the string_LoggingBetween template; the first selected model fills the first
        /// placeholder and the last model the second.
        /// </summary>
        public string FilterDescription => Strings.string_LoggingBetween.FormatInvariant(
            DateTimeFormatter.Format(this.FirstSelectedLogModel.TimeStamp, string.Empty, DateTimeFormatOptions.Detailed),
            DateTimeFormatter.Format(this.LastSelectedLogModel.TimeStamp, string.Empty, DateTimeFormatOptions.Detailed));
    }
}
