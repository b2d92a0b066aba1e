// Stand-in for the maker's shared library: notifications that handlers associate with for the life of a dispose stack.
using System;
using System.Collections.Generic;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Utilities.Dispose;

namespace Core.Shared.Interfaces.Notifications
{
    public interface INotification<T>
    {
        /// <summary>
        /// The handler is called on every raise until the dispose stack unwinds.
        /// </summary>
        void Associate(IDisposeStack disposeStack, Action<T> handler);

        IRaiseNotification<T> RaiseNotificationItf { get; }
    }

    public interface IRaiseNotification<T>
    {
        void Raise(T value);

        /// <summary>
        /// Calls the handlers in turn until stop returns true.
        /// </summary>
        void Raise(T value, Func<bool> stop);
    }
}

namespace Core.Shared.Utilities.Notifications
{
    using Core.Shared.Interfaces.Notifications;

    public sealed class Notification<T> : INotification<T>, IRaiseNotification<T>
    {
        private readonly List<Action<T>> handlers = new List<Action<T>>();

        public Notification(string name)
        {
        }

        public IRaiseNotification<T> RaiseNotificationItf => this;

        public void Associate(IDisposeStack disposeStack, Action<T> handler)
        {
            lock (handlers)
            {
                handlers.Add(handler);
            }

            disposeStack.Push(new DisposableAction(() =>
            {
                lock (handlers)
                {
                    handlers.Remove(handler);
                }
            }));
        }

        public void Raise(T value) => Raise(value, () => false);

        public void Raise(T value, Func<bool> stop)
        {
            Action<T>[] current;
            lock (handlers)
            {
                current = handlers.ToArray();
            }

            foreach (var handler in current)
            {
                if (stop())
                    return;
                handler(value);
            }
        }
    }
}
