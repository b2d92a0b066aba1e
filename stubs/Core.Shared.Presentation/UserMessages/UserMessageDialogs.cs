// Stand-in for the maker's shared library: the message, input, please-wait and progress dialogs and the launchers that show user messages.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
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
    /// A small window: the view model's Title and Message, an optional body, and its buttons.
    /// </summary>
    public abstract class SimpleDialog : WindowEx
    {
        protected SimpleDialog(UIElement body, params Button[] buttons)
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
            if (body != null)
                panel.Children.Add(body);
            panel.Children.Add(CreateBar(buttons));
            Content = panel;
        }

        protected static Button OkButton() => CreateButton(Strings.string_OK, "OkCommand", true, false);

        protected static Button CancelButton() => CreateButton(Strings.string_Cancel, "CancelCommand", false, true);

        protected static ProgressBar ProgressBar(string progressPath, string isIndeterminatePath)
        {
            var bar = new ProgressBar { Height = 16, Margin = new Thickness(8), Minimum = 0, Maximum = 100 };
            if (progressPath != null)
                bar.SetBinding(RangeBase.ValueProperty, progressPath);
            if (isIndeterminatePath != null)
                bar.SetBinding(System.Windows.Controls.ProgressBar.IsIndeterminateProperty, isIndeterminatePath);
            else
                bar.IsIndeterminate = true;
            return bar;
        }
    }
}

namespace Core.Shared.Presentation.UserMessages.MessageBox
{
    public sealed class MessageBoxDialog : SimpleDialog
    {
        public MessageBoxDialog()
            : base(null, CreateButton(Strings.string_OK, "OkCommand", true, true))
        {
        }
    }

    /// <summary>
    /// Shows each user message posted for the participant (or for Participants.Me when the program
    /// runs as that participant) in a message box, and confirms the message once the box is closed.
    /// </summary>
    public sealed class MessageBoxDialogLauncher
    {
        public MessageBoxDialogLauncher(IDisposeStack disposeStack, IDialogs dialogs, Participants participant)
        {
            GlobalShortcut.LocalUserMessages.Posted.Associate(disposeStack, message =>
            {
                var me = message.Participant == Participants.Me ? GlobalShortcut.Participant : message.Participant;
                if (me != participant)
                    return;

                var viewModel = dialogs.Show(x => new MessageBoxViewModel(x.DisposeStack, x.UIDispatcher, dialogs, message.Title, message.Text));
                viewModel.DialogContextItf.WhenClosed.ContinueWith(_ => message.Confirm(), TaskScheduler.Default);
            });
        }
    }
}

namespace Core.Shared.Presentation.UserMessages.Input
{
    public sealed class InputDialog : SimpleDialog
    {
        public InputDialog()
            : base(TextBox(), OkButton(), CancelButton())
        {
        }

        private static TextBox TextBox()
        {
            var textBox = new TextBox { Margin = new Thickness(8) };
            textBox.SetBinding(System.Windows.Controls.TextBox.TextProperty, new Binding("Text") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return textBox;
        }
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
    public sealed class ProgressDialog : SimpleDialog
    {
        public ProgressDialog()
            : base(ProgressBar("Progress.Progress", "Progress.IsIndeterminate"), CancelButton())
        {
        }
    }

    public sealed class PleaseWaitDialog : SimpleDialog
    {
        public PleaseWaitDialog()
            : base(ProgressBar(null, null))
        {
        }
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
