// Stand-in for the maker's shared library: configuration and session models and the notice of a changed configuration.
using System.IO;
using System.Text.Json.Serialization;
using Core.Shared.Interfaces.Notifications;
using Core.Shared.Utilities.Notifications;

namespace Core.Shared.Interfaces.Configuration
{
    /// <summary>
    /// Base of a program's configuration, kept as JSON in Folder.
    /// </summary>
    public class ConfigurationModel
    {
        [JsonIgnore]
        public string Folder { get; set; }
    }

    /// <summary>
    /// Base of a program's session, kept as JSON beside the configuration.
    /// </summary>
    public class SessionModel
    {
        /// <summary>
        /// True for the first running instance of the program; later instances must leave shared state alone.
        /// </summary>
        [JsonIgnore]
        public bool IsMaster { get; set; }

        [JsonIgnore]
        public string Folder { get; private set; }

        /// <summary>
        /// Called once the session has been read from fileName (or created there with defaults).
        /// </summary>
        public virtual void OnLoaded(string fileName) => Folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
    }
}

namespace Core.Shared.Utilities.Configuration
{
    public static class ConfigurationNotifier<T>
    {
        /// <summary>
        /// Raised after a configuration of type T changed: (before, after, restart needed).
        /// </summary>
        public static INotification<(T, T, bool)> Updated { get; } = new Notification<(T, T, bool)>(typeof(T).Name + nameof(Updated));
    }
}
