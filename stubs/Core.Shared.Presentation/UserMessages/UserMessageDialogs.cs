// Stand-in for the maker's shared library: the message, input, please-wait and progress dialogs and the launchers that show user messages.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Presentation.Dialogs;
using Core.Shared.Translations;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.UserMessages.MessageBox;

namespace Core.Shared.Presentation.Dialogs
{
    /// <summary>
    /// A small window: the view model's Title and Message, and its buttons.
    /// </summary>
    public abstract class SimpleDialog : WindowEx
    {
        protected SimpleDialog(params Button[] buttons)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            MinWidth = 300;
            SetBinding(TitleProperty, "Title");

            var message = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 600, Margin = new Thickness(8) };
            message.SetBinding(TextBlock.TextProperty, "Message");
            var panel = new StackPanel { Margin = new Thickness(8) };
            panel.Children.Add(message);
            panel.Children.Add(CreateBar(buttons));
            Content = panel;
        }
    }
}

namespace Core.Shared.Presentation.UserMessages.MessageBox
{
    public sealed class MessageBoxDialog : SimpleDialog
    {
        public MessageBoxDialog()
            : base(CreateButton(Strings.string_OK, "OkCommand", true, true))
        {
        }
    }

    /// <summary>
    /// Shows each posted user message in a message box, and confirms the message once the box is closed.
    /// </summary>
    public sealed class MessageBoxDialogLauncher
    {
        public MessageBoxDialogLauncher(IDisposeStack disposeStack, IDialogs dialogs, Participants participant)
        {
            GlobalShortcut.LocalUserMessages.Posted.Associate(disposeStack, message =>
            {
                var viewModel = dialogs.Show(x => new MessageBoxViewModel(x.DisposeStack, x.UIDispatcher, dialogs, message.Title, message.Text));
                viewModel.DialogContextItf.WhenClosed.ContinueWith(_ => message.Confirm(), TaskScheduler.Default);
            });
        }
    }
}

namespace Core.Shared.Presentation.UserMessages.Input
{
    /// <summary>
    /// Registered for InputViewModel; no input is ever asked for.
    /// </summary>
    public sealed class InputDialog : WindowEx
    {
    }

    /// <summary>
    /// Would show the requests for input posted for the participant; no user message of this kind exists.
    /// </summary>
    public sealed class InputDialogLauncher
    {
        public InputDialogLauncher(IDisposeStack disposeStack, IDialogs dialogs, Participants participant)
        {
        }
    }
}

namespace Core.Shared.Presentation.UserMessages.Progress
{
    /// <summary>
    /// Registered for ProgressDialogViewModel; no progress is ever shown in a dialog.
    /// </summary>
    public sealed class ProgressDialog : WindowEx
    {
    }

    /// <summary>
    /// Registered for PleaseWaitViewModel; no please-wait dialog is ever shown.
    /// </summary>
    public sealed class PleaseWaitDialog : WindowEx
    {
    }

    /// <summary>
    /// Would show the progress reports posted for the participant; no user message of this kind exists.
    /// </summary>
    public sealed class ProgressDialogLauncher
    {
        public ProgressDialogLauncher(IDisposeStack disposeStack, IDialogs dialogs, Participants participant)
        {
        }
    }
}
