// Stand-in for the maker's shared library: sources of a window's keys and text, and the window states kept in the configuration.
namespace Core.Shared.Interfaces.Interactors
{
    public enum KeyState
    {
        Down
    }

    /// <summary>
    /// The keys pressed in the windows added (UI elements, given as object so that this needs no WPF).
    /// </summary>
    public interface IKeyEvents
    {
        void AddWindow(object window);

        void RemoveWindow(object window);
    }

    /// <summary>
    /// The text typed in the windows added.
    /// </summary>
    public interface ITextInput
    {
        void AddWindow(object window);

        void RemoveWindow(object window);
    }
}

namespace Core.Shared.Interfaces.Windows
{
    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized
    }
}
