// Stand-in for the maker's shared library: dispatchers that run posted work on their own thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Notifications;

namespace Core.Shared.Interfaces.Dispatchers
{
    public enum DispatcherPriority
    {
        Normal,
        AboveNormal,
        Send
    }

    public interface IDispatcher
    {
        bool IsOnMyThread { get; }

        void Post(Action action, DispatcherPriority priority = DispatcherPriority.Normal, string context = null);

        Task PostAsync(Action action, DispatcherPriority priority = DispatcherPriority.Normal, string context = null);

        Task<T> PostAsync<T>(Func<T> function, DispatcherPriority priority = DispatcherPriority.Normal, string context = null);

        /// <summary>
        /// Runs at once on the dispatcher's own thread, else posts.
        /// </summary>
        void PostWhenNotOnYourThread(Action action)
        {
            if (IsOnMyThread)
                action();
            else
                Post(action);
        }

        /// <summary>
        /// Drops the queued work posted with this context; its tasks are cancelled.
        /// </summary>
        void Revoke(string context);

        /// <summary>
        /// Raises the notification on this dispatcher.
        /// </summary>
        void Raise<T>(INotification<T> notification, T value) => Post(() => notification.RaiseNotificationItf.Raise(value));
    }
}

namespace Core.Shared.Utilities.Dispatchers
{
    using Core.Shared.Interfaces.Dispatchers;
    using Core.Shared.Interfaces.Dispose;

    /// <summary>
    /// Runs posted work on its own thread, highest priority first and, within a priority, first in
    /// first out.
    /// </summary>
    public class Dispatcher : IDispatcher, IDisposable
    {
        private sealed class WorkItem
        {
            public DispatcherPriority Priority;
            public long Sequence;
            public string Context;
            public Action Run;
            public Action Cancel;
        }

        private readonly List<WorkItem> queue = new List<WorkItem>();
        private readonly Thread thread;
        private long sequence;
        private bool stopped;

        public Dispatcher(IDisposeStack disposeStack, string name, string description, ApartmentState apartmentState)
            : this(disposeStack, name, description, apartmentState, false, false, false)
        {
        }

        protected Dispatcher(IDisposeStack disposeStack, string name, string description, ApartmentState apartmentState, bool newestFirst, bool highPriority, bool foreground)
        {
            Name = name;
            NewestFirst = newestFirst;
            thread = new Thread(Loop) { Name = name, IsBackground = !foreground, Priority = highPriority ? ThreadPriority.AboveNormal : ThreadPriority.Normal };
            thread.TrySetApartmentState(apartmentState);
            thread.Start();
            disposeStack.Push(this);
        }

        public string Name { get; }

        private bool NewestFirst { get; }

        public bool IsOnMyThread => Thread.CurrentThread == thread;

        public void Post(Action action, DispatcherPriority priority = DispatcherPriority.Normal, string context = null)
            => Enqueue(() =>
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Trace.WriteLine($"{Name}: {exception}");
                }
            }, null, priority, context);

        public Task PostAsync(Action action, DispatcherPriority priority = DispatcherPriority.Normal, string context = null)
            => PostAsync<object>(() =>
            {
                action();
                return null;
            }, priority, context);

        public Task<T> PostAsync<T>(Func<T> function, DispatcherPriority priority = DispatcherPriority.Normal, string context = null)
        {
            var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    completion.TrySetResult(function());
                }
                catch (Exception exception)
                {
                    completion.TrySetException(exception);
                }
            }, () => completion.TrySetCanceled(), priority, context);

            return completion.Task;
        }

        public void Revoke(string context)
        {
            List<WorkItem> revoked;
            lock (queue)
            {
                revoked = queue.FindAll(x => x.Context == context);
                queue.RemoveAll(x => x.Context == context);
            }

            revoked.ForEach(x => x.Cancel?.Invoke());
        }

        public void Dispose()
        {
            List<WorkItem> left;
            lock (queue)
            {
                stopped = true;
                left = new List<WorkItem>(queue);
                queue.Clear();
                Monitor.PulseAll(queue);
            }

            left.ForEach(x => x.Cancel?.Invoke());
            if (!IsOnMyThread)
                thread.Join(TimeSpan.FromSeconds(5));
        }

        private void Enqueue(Action run, Action cancel, DispatcherPriority priority, string context)
        {
            lock (queue)
            {
                if (stopped)
                {
                    cancel?.Invoke();
                    return;
                }

                queue.Add(new WorkItem { Priority = priority, Sequence = sequence++, Context = context, Run = run, Cancel = cancel });
                Monitor.PulseAll(queue);
            }
        }

        private WorkItem Take()
        {
            lock (queue)
            {
                while (queue.Count == 0 && !stopped)
                    Monitor.Wait(queue);

                if (stopped)
                    return null;

                var next = queue[0];
                foreach (var item in queue)
                {
                    if (item.Priority > next.Priority || (item.Priority == next.Priority && (NewestFirst ? item.Sequence > next.Sequence : item.Sequence < next.Sequence)))
                        next = item;
                }

                queue.Remove(next);
                return next;
            }
        }

        private void Loop()
        {
            for (var item = Take(); item != null; item = Take())
                item.Run();
        }
    }

    /// <summary>
    /// A dispatcher that takes the newest work of a priority first, so the latest request wins.
    /// </summary>
    public sealed class ReversedDispatcher : Dispatcher
    {
        public ReversedDispatcher(IDisposeStack disposeStack, string name, string description, ApartmentState apartmentState, bool highPriority, bool foreground)
            : base(disposeStack, name, description, apartmentState, true, highPriority, foreground)
        {
        }
    }

    /// <summary>
    /// Runs everything at once on the calling thread.
    /// </summary>
    public sealed class DummyDispatcher : IDispatcher
    {
        public static DummyDispatcher Instance { get; } = new DummyDispatcher();

        public bool IsOnMyThread => true;

        public void Post(Action action, DispatcherPriority priority = DispatcherPriority.Normal, string context = null) => action();

        public Task PostAsync(Action action, DispatcherPriority priority = DispatcherPriority.Normal, string context = null)
        {
            action();
            return Task.CompletedTask;
        }

        public Task<T> PostAsync<T>(Func<T> function, DispatcherPriority priority = DispatcherPriority.Normal, string context = null)
            => Task.FromResult(function());

        public void Revoke(string context)
        {
        }
    }
}
