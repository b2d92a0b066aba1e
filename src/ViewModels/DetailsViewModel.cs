/*
 * Holds the log entry shown in a details dialog and moves between entries. The four navigation
 * commands each run a caller-supplied function that returns the next, previous, first or last
 * entry, and the result replaces Model only when it is not empty. Column visibility comes from a
 * shared columns view model. The WrapText setting is read from the logging viewer configuration
 * and written back to it through an object handed the dispose stack.
 */
namespace Core.Tools.LogViewer.ViewModels
{
    using System;
    using Core.Shared.Interfaces.Dialogs;
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;
    using Core.Shared.Interfaces.Log;
    using Core.Shared.Interfaces.MVVM;
    using Core.Shared.Utilities.Dialogs;
    using Core.Shared.Utilities.Dispose;
    using Core.Shared.Utilities.Log;
    using Core.Shared.Utilities.Process;
    using Core.Tools.LogViewer.Configuration;

    public sealed class DetailsViewModel : DialogContext<DetailsViewModel>
    {
        public DetailsViewModel()
        {
            // Only the designer gets a populated Columns instance built from dummy services; at
            // runtime this constructor leaves Columns null.
            if (!HostingEnvironment.RunningInDesigner())
            {
                return;
            }

            Columns = new LogViewerColumnsViewModel(DummyDisposeStack.Instance, Core.Shared.Utilities.Dispatchers.DummyDispatcher.Instance, new LoggingConfigurationModel(), new ViewConfigurationModel(), null);
        }

        public DetailsViewModel(
            IDisposeStack disposeStack,
            IDispatcher uiDispatcher,
            IDialogs dialogs,
            LogViewerConfigurationModel configuration,
            LogViewerColumnsViewModel logViewerColumnsViewModel,
            Func<ILogModel> getNextItem,
            Func<ILogModel> getPreviousItem,
            Func<ILogModel> getFirstItem,
            Func<ILogModel> getLastItem)
            : base(disposeStack, uiDispatcher, dialogs)
        {
            Columns = logViewerColumnsViewModel;

            // ReSharper disable once ObjectCreationAsStatement
            new DisposableAction(DisposeStack, () => WrapText = configuration.DetailsWrapText, () => configuration.DetailsWrapText = WrapText);

            this.NextCommand = this.CreateCommand(() => this.SetNewModel(getNextItem));
            this.PreviousCommand = this.CreateCommand(() => this.SetNewModel(getPreviousItem));
            this.FirstCommand = this.CreateCommand(() => this.SetNewModel(getFirstItem));
            this.LastCommand = this.CreateCommand(() => this.SetNewModel(getLastItem));
        }

        public LogViewerColumnsViewModel Columns { get; }

        public ILogModel Model
        {
            // A stored null, including one passed to SetCurrentModel, reads back as the empty
            // LogModel, so bindings never receive null.
            get => this.GetProperty<ILogModel>() ?? Empty<LogModel>.Instance;
            private set => this.SetProperty(value);
        }

        public bool WrapText
        {
            get => this.GetProperty<bool>();
            set => this.SetProperty(value);
        }

        public ICommandEx NextCommand { get; }

        public ICommandEx PreviousCommand { get; }

        public ICommandEx FirstCommand { get; }

        public ICommandEx LastCommand { get; }

        protected override void ShowOnOwnUIThread(IDialogs dialogs)
        {
            // This dialog context cannot be shown on its own UI thread; that path always throws.
            throw new NotSupportedException();
        }

        public void SetCurrentModel(ILogModel logModel)
        {
            // Unlike SetNewModel, this assigns without an IsEmpty check, so the caller may set an
            // empty or null model.
            this.Model = logModel;
        }

        private void SetNewModel(Func<ILogModel> move)
        {
            // An empty result leaves Model on its current entry, so a navigation step with nothing
            // to move to changes nothing.
            var logModel = move();
            if (logModel.IsEmpty)
            {
                return;
            }

            this.Model = logModel;
        }
    }
}
