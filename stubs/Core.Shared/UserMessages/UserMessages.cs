// Stand-in for the maker's shared library: the user-message service that dialog launchers show.
using System;
using System.Linq;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Notifications;
using Core.Shared.Translations;
using Core.Shared.Utilities.Notifications;

namespace Core.Shared.Interfaces.UserMessageService
{
    /// <summary>
    /// Who a message is for; Me is the running program itself.
    /// </summary>
    public enum Participants
    {
        Me = 0,
        LogViewer
    }

    /// <summary>
    /// One posted message; Confirm() ends the task its poster awaits.
    /// </summary>
    public sealed class UserMessage
    {
        private readonly TaskCompletionSource<bool> confirmation = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public UserMessage((Participants Participant, string Title, string Message) header, string[] arguments)
        {
            Title = Strings.Lookup(header.Title);
            var parts = new[] { Strings.Lookup(header.Message) }.Concat(arguments ?? Array.Empty<string>()).Where(x => !string.IsNullOrEmpty(x));
            Text = string.Join(Environment.NewLine, parts);
        }

        public string Title { get; }

        public string Text { get; }

        public Task Confirmed => confirmation.Task;

        public void Confirm() => confirmation.TrySetResult(true);
    }

    public interface IUserMessages
    {
        /// <summary>
        /// Raised for every posted message; a launcher shows it and confirms it.
        /// </summary>
        INotification<UserMessage> Posted { get; }

        Task PostInformationalWithConfirmation((Participants Participant, string Title, string Message) header, params string[] arguments);

        Task PostErrorWithConfirmation((Participants Participant, string Title, string Message) header, params string[] arguments);
    }

    public sealed class UserMessages : IUserMessages
    {
        private readonly Notification<UserMessage> posted = new Notification<UserMessage>(nameof(Posted));

        public INotification<UserMessage> Posted => posted;

        public Task PostInformationalWithConfirmation((Participants Participant, string Title, string Message) header, params string[] arguments)
            => Post(new UserMessage(header, arguments));

        public Task PostErrorWithConfirmation((Participants Participant, string Title, string Message) header, params string[] arguments)
            => Post(new UserMessage(header, arguments));

        private Task Post(UserMessage message)
        {
            posted.Raise(message);
            return message.Confirmed;
        }
    }
}
