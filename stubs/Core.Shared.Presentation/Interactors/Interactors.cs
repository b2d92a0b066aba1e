// Stand-in for the maker's shared library: keys and text typed in a window, and the key shortcuts acting on them.
using System;
using System.Windows;
using System.Windows.Input;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Interactors;
using Core.Shared.Interfaces.Notifications;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.Notifications;
using Core.Shared.Utilities.Settings;

namespace Core.Shared.Presentation.Interactors
{
    /// <summary>
    /// Raises the keys pressed in the windows added, before their elements see them, until one handler handles a key.
    /// </summary>
    public sealed class KeyEventsSource : IKeyEvents
    {
        private readonly Notification<KeyEventArgs> keyDown = new Notification<KeyEventArgs>(nameof(KeyDown));

        public INotification<KeyEventArgs> KeyDown => keyDown;

        public void AddWindow(object window) => ((UIElement)window).PreviewKeyDown += OnKeyDown;

        public void RemoveWindow(object window) => ((UIElement)window).PreviewKeyDown -= OnKeyDown;

        private void OnKeyDown(object sender, KeyEventArgs e) => keyDown.Raise(e, () => e.Handled);
    }

    /// <summary>
    /// The text typed in the windows added; nothing in the program reads it.
    /// </summary>
    public sealed class TextInputSource : ITextInput
    {
        public void AddWindow(object window)
        {
        }

        public void RemoveWindow(object window)
        {
        }
    }

    /// <summary>
    /// A shortcut of GlobalShortcut.KeyEvents: the key pressed with exactly these modifiers, while the
    /// condition holds, runs the action and is handled. It lasts until the stack unwinds.
    /// </summary>
    public sealed class KeyInteractor
    {
        public KeyInteractor(IDisposeStack disposeStack, Key key, KeyState keyState, ModifierKeys modifierKeys, Func<bool> condition, Action action)
        {
            var source = (KeyEventsSource)GlobalShortcut.KeyEvents;
            source.KeyDown.Associate(disposeStack, e =>
            {
                // With Alt held, WPF reports the key as Key.System and the key itself as SystemKey.
                var pressed = e.Key == Key.System ? e.SystemKey : e.Key;
                if (pressed != key || Keyboard.Modifiers != modifierKeys || !condition())
                    return;

                action();
                e.Handled = true;
            });
        }
    }

    public static class ZoomFactorInteractors
    {
        public const double Step = 1.1;
        public const double Minimum = 0.25;
        public const double Maximum = 4;

        /// <summary>
        /// Ctrl and + zooms in, Ctrl and - zooms out, Ctrl and 0 resets the zoom.
        /// </summary>
        public static void AddZoomFactorInteractors(this UISettings settings, IDisposeStack disposeStack)
        {
            void Add(Key key, Action action) => new KeyInteractor(disposeStack, key, KeyState.Down, ModifierKeys.Control, () => true, action);

            void ZoomIn() => settings.ZoomFactor = Math.Min(Maximum, settings.ZoomFactor * Step);
            void ZoomOut() => settings.ZoomFactor = Math.Max(Minimum, settings.ZoomFactor / Step);
            void Reset() => settings.ZoomFactor = 1;

            Add(Key.OemPlus, ZoomIn);
            Add(Key.Add, ZoomIn);
            Add(Key.OemMinus, ZoomOut);
            Add(Key.Subtract, ZoomOut);
            Add(Key.D0, Reset);
            Add(Key.NumPad0, Reset);
        }
    }
}
