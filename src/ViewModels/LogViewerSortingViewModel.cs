/*
 * Supplies the log list's sortable columns to the base sorting view model and exposes one bindable
 * sort direction per column. The constructor passes the ten sortable property names; each property
 * then reads and writes that column's direction through the base by the same name, passing the
 * nullable value through unchanged. Flagged and Delta are not in the list and have no direction
 * property.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using System.ComponentModel;
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Interfaces.Log;
    using Core.Shared.Utilities.MVVM;
    using Core.Shared.Utilities.Process;

    public sealed class LogViewerSortingViewModel : SortingViewModel
    {
        public LogViewerSortingViewModel()
        {
            HostingEnvironment.RunningInDesigner();
        }

        public LogViewerSortingViewModel(
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher)
            : base(disposeStack, uiDispatcher, new[] { nameof(ILogModel.TimeStamp), nameof(ILogModel.FileName), nameof(ILogModel.Originator), nameof(ILogModel.Category), nameof(ILogModel.ClassName), nameof(ILogModel.Audience), nameof(ILogModel.Severity), nameof(ILogModel.ProcessId), nameof(ILogModel.ThreadId), nameof(ILogModel.Message) })
        {
        }

        /// <summary>
        /// Bound per column header; the get and set both key on the ILogModel property name, which
        /// must match the name registered in the constructor.
        /// </summary>
        public ListSortDirection? TimeStampSortingDirection
        {
            get => this.GetListSortDirection(nameof(ILogModel.TimeStamp));
            set => this.ApplyListSortDirection(nameof(ILogModel.TimeStamp), value);
        }

        public ListSortDirection? OriginatorSortingDirection
        {
            get => this.GetListSortDirection(nameof(ILogModel.Originator));

            set => this.ApplyListSortDirection(nameof(ILogModel.Originator), value);
        }

        public ListSortDirection? CategorySortingDirection
        {
            get => this.GetListSortDirection(nameof(ILogModel.Category));
            set => this.ApplyListSortDirection(nameof(ILogModel.Category), value);
        }

        public ListSortDirection? ClassNameSortingDirection
        {
            get => this.GetListSortDirection(nameof(ILogModel.ClassName));
            set => this.ApplyListSortDirection(nameof(ILogModel.ClassName), value);
        }

        public ListSortDirection? AudienceSortingDirection
        {
            get => this.GetListSortDirection(nameof(ILogModel.Audience));
            set => this.ApplyListSortDirection(nameof(ILogModel.Audience), value);
        }

        public ListSortDirection? SeveritySortingDirection
        {
            get => this.GetListSortDirection(nameof(ILogModel.Severity));
            set => this.ApplyListSortDirection(nameof(ILogModel.Severity), value);
        }

        public ListSortDirection? ProcessIdSortingDirection
        {
            get => this.GetListSortDirection(nameof(ILogModel.ProcessId));
            set => this.ApplyListSortDirection(nameof(ILogModel.ProcessId), value);
        }

        public ListSortDirection? ThreadIdSortingDirection
        {
            get => this.GetListSortDirection(nameof(ILogModel.ThreadId));
            set => this.ApplyListSortDirection(nameof(ILogModel.ThreadId), value);
        }

        public ListSortDirection? MessageSortingDirection
        {
            get => this.GetListSortDirection(nameof(ILogModel.Message));
            set => this.ApplyListSortDirection(nameof(ILogModel.Message), value);
        }

        /// <summary>
        /// FileName is the last property here but the second name in the constructor list; the
        /// order of properties does not affect the lookup.
        /// </summary>
        public ListSortDirection? FileNameSortingDirection
        {
            get => this.GetListSortDirection(nameof(ILogModel.FileName));
            set => this.ApplyListSortDirection(nameof(ILogModel.FileName), value);
        }
    }
}
