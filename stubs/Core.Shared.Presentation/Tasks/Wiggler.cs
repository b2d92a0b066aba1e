// Stand-in for the maker's shared library: a redraw of an idle window.
using System;
using System.Threading;
using System.Windows;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Utilities.UserMessages.Progress;
using Core.Shared.Utilities.UserMessages.Progress.TransitionState;

namespace Core.Shared.Presentation.Tasks
{
    /// <summary>
    /// Each interval in which nothing deferred it and no please-wait or progress dialog showed, it
    /// redraws the window where it is. That makes the window render anew after a long idle time.
    /// </summary>
    public sealed class Wiggler : IDisposable
    {
        private readonly Timer timer;
        private long deferredAt;

        public Wiggler(IDisposeStack disposeStack, IDispatcher dispatcher, Window window, IDialogs dialogs, TimeSpan interval)
        {
            deferredAt = DateTime.UtcNow.Ticks;
            timer = new Timer(_ =>
            {
                var busy = dialogs.IsShowing<PleaseWaitViewModel>().Succeeded || dialogs.IsShowing<ProgressDialogViewModel>().Succeeded;
                if (busy || DateTime.UtcNow.Ticks - Interlocked.Read(ref deferredAt) < interval.Ticks)
                    return;

                dispatcher.Post(window.InvalidateVisual);
            }, null, interval, interval);
            disposeStack.Push(this);
        }

        /// <summary>
        /// No wiggle for a whole interval from now.
        /// </summary>
        public void Defer() => Interlocked.Exchange(ref deferredAt, DateTime.UtcNow.Ticks);

        public void Dispose() => timer.Dispose();
    }
}
