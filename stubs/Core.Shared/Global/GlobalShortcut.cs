// Stand-in for the maker's shared library: process-wide services.
using Core.Shared.Interfaces.Interactors;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Utilities.Settings;
using Core.Shared.Utilities.Snapshot;

namespace Core.Shared.Utilities.Global
{
    public static class GlobalShortcut
    {
        public static IUserMessages LocalUserMessages { get; set; } = new Core.Shared.Interfaces.UserMessageService.UserMessages();

        public static UISettings UISettings { get; set; } = new UISettings();

        public static IKeyEvents KeyEvents { get; set; }

        public static ITextInput TextInput { get; set; }

        /// <summary>
        /// The snapshot of the main window.
        /// </summary>
        public static SnapshotViewModel Screenshot { get; set; }
    }
}
