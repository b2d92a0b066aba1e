/*
 * Represents one toggleable log column: an Id matched against the configured visible column names,
 * a display Description, and a Selected flag kept in the base property store.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Utilities.MVVM;
    using Core.Shared.Utilities.Process;

    public sealed class LogViewerColumnViewModel : ViewModelBase
    {
        public LogViewerColumnViewModel()
        {
            HostingEnvironment.RunningInDesigner();
        }

        public LogViewerColumnViewModel(
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher,
            string id,
            string description)
            : base(disposeStack, uiDispatcher)
        {
            this.Id = id;
            this.Description = description;
        }

        /// <summary>
        /// Compared with VisibleColumns entries, so it must equal the names stored there, such as
        /// nameof(ILogModel.TimeStamp).
        /// </summary>
        public string Id { get; }

        public string Description { get; }

        public bool Selected
        {
            get => this.GetProperty<bool>();
            set => this.SetProperty(value);
        }
    }
}
