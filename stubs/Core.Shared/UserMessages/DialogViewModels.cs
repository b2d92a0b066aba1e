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
    /// A dialog with a title, a text and OK.
    /// </summary>
    public abstract class SimpleDialogViewModel<T> : DialogContext<T>
    {
        protected SimpleDialogViewModel(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDialogs dialogs, string title, string message)
            : base(disposeStack, uiDispatcher, dialogs)
        {
            Title = title;
            Message = message;
            OkCommand = CreateCommand(() => CloseDialog(DialogResult.Ok));
        }

        public string Title { get; }

        public string Message { get; }

        public ICommandEx OkCommand { get; }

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
    /// The input dialog's registration key; no input is ever asked for.
    /// </summary>
    public sealed class InputViewModel
    {
    }
}

namespace Core.Shared.Utilities.UserMessages.Progress
{
    /// <summary>
    /// The progress dialog's registration key; no progress is ever shown in a dialog.
    /// </summary>
    public sealed class ProgressDialogViewModel
    {
    }
}

namespace Core.Shared.Utilities.UserMessages.Progress.TransitionState
{
    /// <summary>
    /// The please-wait dialog's registration key; no please-wait dialog is ever shown.
    /// </summary>
    public sealed class PleaseWaitViewModel
    {
    }
}
