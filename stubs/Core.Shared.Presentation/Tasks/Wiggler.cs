// Stand-in for the maker's shared library: a redraw of an idle window.
using System;
using System.Threading;
using System.Windows;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;

namespace Core.Shared.Presentation.Tasks
{
    /// <summary>
    /// Each interval in which nothing deferred it, it redraws the window where it is. That makes the
    /// window render anew after a long idle time.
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
                if (DateTime.UtcNow.Ticks - Interlocked.Read(ref deferredAt) < interval.Ticks)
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
