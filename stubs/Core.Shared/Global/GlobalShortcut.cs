// Stand-in for the maker's shared library: process-wide services.
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Utilities.Settings;

namespace Core.Shared.Utilities.Global
{
    public static class GlobalShortcut
    {
        public static IUserMessages LocalUserMessages { get; set; } = new UserMessages();

        public static UISettings UISettings { get; set; } = new UISettings();
    }
}
