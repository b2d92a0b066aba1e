// Stand-in for the maker's shared library: dialogs as view models; the windows come from the registrations.
using System;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Notifications;
using Core.Shared.Utilities.Notifications;

namespace Core.Shared.Interfaces.Dialogs
{
    public enum DialogResult
    {
        None,
        Ok,
        Cancel
    }

    public interface IRegisterDialogs
    {
        /// <summary>
        /// Dialogs shown for TViewModel are windows of type TDialog.
        /// </summary>
        void RegisterDialog<TViewModel, TDialog>() where TDialog : class, new();
    }

    public interface IDialogs
    {
        /// <summary>
        /// Creates the view model with the dialog's own dispose stack and the UI dispatcher, shows
        /// its registered window and returns the view model. Closing the window disposes the stack.
        /// </summary>
        T Show<T>(Func<(IDisposeStack DisposeStack, IDispatcher UIDispatcher), T> createViewModel) where T : class;

        /// <summary>
        /// Succeeds while a dialog of this view model type is open.
        /// </summary>
        Result IsShowing<T>();

        void CloseAllDialogs();
    }

    public interface IDialogContext
    {
        bool TopMost { get; set; }

        /// <summary>
        /// Raised when the view model asks its window to close.
        /// </summary>
        INotification<DialogResult> CloseRequested { get; }

        /// <summary>
        /// Completes with the result once the window has closed.
        /// </summary>
        Task<DialogResult> WhenClosed { get; }

        /// <summary>
        /// Called by the dialog host when the window has closed.
        /// </summary>
        void OnClosed();
    }

    public interface IMainWindow
    {
        void StartProgressIndication();

        void StopProgressIndication();
    }
}

namespace Core.Shared.Utilities.Dialogs
{
    using Core.Shared.Utilities.MVVM;

    public abstract class DialogContext<T> : ViewModelBase, IDialogContext
    {
        private readonly Notification<DialogResult> closeRequested = new Notification<DialogResult>(nameof(IDialogContext.CloseRequested));
        private readonly TaskCompletionSource<DialogResult> closed = new TaskCompletionSource<DialogResult>(TaskCreationOptions.RunContinuationsAsynchronously);

        protected DialogContext()
        {
        }

        protected DialogContext(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDialogs dialogs)
            : base(disposeStack, uiDispatcher)
        {
        }

        public IDialogContext DialogContextItf => this;

        public bool TopMost
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public bool TopMostAllowed
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public DialogResult DialogResult
        {
            get => GetProperty<DialogResult>();
            private set => SetProperty(value);
        }

        INotification<DialogResult> IDialogContext.CloseRequested => closeRequested;

        Task<DialogResult> IDialogContext.WhenClosed => closed.Task;

        void IDialogContext.OnClosed() => closed.TrySetResult(DialogResult);

        /// <summary>
        /// Sets the result and asks the window to close.
        /// </summary>
        protected void CloseDialog(DialogResult dialogResult)
        {
            DialogResult = dialogResult;
            UIDispatcher.PostWhenNotOnYourThread(() => closeRequested.Raise(dialogResult));
        }

        protected abstract void ShowOnOwnUIThread(IDialogs dialogs);
    }
}
