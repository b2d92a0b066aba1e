// Stand-in for the maker's shared library: the view models of the message, input, please-wait and progress dialogs.
using System;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.MVVM;
using Core.Shared.Presentation.ViewModels;
using Core.Shared.Utilities.Dialogs;
using Core.Shared.Utilities.MVVM;

namespace Core.Shared.Presentation.ViewModels
{
    /// <summary>
    /// The state of a progress bar: Progress from 0 to 100, or indeterminate.
    /// </summary>
    public sealed class ProgressViewModel : ViewModelBase
    {
        public ProgressViewModel()
        {
        }

        public ProgressViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher)
            : base(disposeStack, uiDispatcher)
        {
        }

        public bool IsIndeterminate
        {
            get => GetProperty<bool>();
            set => SetProperty(value);
        }

        public double Progress
        {
            get => GetProperty<double>();
            set => SetProperty(Math.Clamp(value, 0, 100));
        }
    }
}

namespace Core.Shared.Utilities.Dialogs
{
    /// <summary>
    /// A dialog with a title, a text and OK / Cancel.
    /// </summary>
    public abstract class SimpleDialogViewModel<T> : DialogContext<T>
    {
        protected SimpleDialogViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDialogs dialogs, string title, string message)
            : base(disposeStack, uiDispatcher, dialogs)
        {
            Title = title;
            Message = message;
            OkCommand = CreateCommand(() => CloseDialog(DialogResult.Ok));
            CancelCommand = CreateCommand(() => CloseDialog(DialogResult.Cancel));
        }

        public string Title { get; }

        public string Message { get; }

        public ICommandEx OkCommand { get; }

        public ICommandEx CancelCommand { get; }

        protected override void ShowOnOwnUIThread(IDialogs dialogs) => throw new NotSupportedException();
    }
}

namespace Core.Shared.Utilities.UserMessages.MessageBox
{
    public sealed class MessageBoxViewModel : SimpleDialogViewModel<MessageBoxViewModel>
    {
        public MessageBoxViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDialogs dialogs, string title, string message)
            : base(disposeStack, uiDispatcher, dialogs, title, message)
        {
        }
    }
}

namespace Core.Shared.Utilities.UserMessages.Input
{
    /// <summary>
    /// Asks for one line of text; Text holds the answer after OK.
    /// </summary>
    public sealed class InputViewModel : SimpleDialogViewModel<InputViewModel>
    {
        public InputViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDialogs dialogs, string title, string message)
            : base(disposeStack, uiDispatcher, dialogs, title, message)
        {
        }

        public string Text
        {
            get => GetProperty<string>();
            set => SetProperty(value);
        }
    }
}

namespace Core.Shared.Utilities.UserMessages.Progress
{
    /// <summary>
    /// Shows the progress of some work; Cancel closes it with DialogResult.Cancel.
    /// </summary>
    public sealed class ProgressDialogViewModel : SimpleDialogViewModel<ProgressDialogViewModel>
    {
        public ProgressDialogViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDialogs dialogs, string title, string message)
            : base(disposeStack, uiDispatcher, dialogs, title, message)
        {
            Progress = new ProgressViewModel(DisposeStack, uiDispatcher);
        }

        public ProgressViewModel Progress { get; }
    }
}

namespace Core.Shared.Utilities.UserMessages.Progress.TransitionState
{
    /// <summary>
    /// Shown while the program passes from one state to the next; the owner closes it with Close().
    /// </summary>
    public sealed class PleaseWaitViewModel : SimpleDialogViewModel<PleaseWaitViewModel>
    {
        public PleaseWaitViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDialogs dialogs, string title, string message)
            : base(disposeStack, uiDispatcher, dialogs, title, message)
        {
        }

        public void Close() => CloseDialog(DialogResult.Ok);
    }
}
