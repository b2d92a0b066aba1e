// Stand-in for the maker's shared library: dispose stacks and disposable actions.
using System;
using System.Collections.Generic;

namespace Core.Shared.Interfaces.Dispose
{
    public interface IDisposeStack : IDisposable
    {
        /// <summary>
        /// Pushes the item, to be disposed last in, first out with the stack; returns the item.
        /// </summary>
        T Push<T>(T item) where T : IDisposable;

        /// <summary>
        /// Disposes the item now and takes it off the stack.
        /// </summary>
        void DisposeItem(IDisposable item);
    }
}

namespace Core.Shared.Utilities.Dispose
{
    using Core.Shared.Interfaces.Dispose;

    public class DisposeStack : IDisposeStack
    {
        private readonly List<IDisposable> items = new List<IDisposable>();

        public T Push<T>(T item) where T : IDisposable
        {
            lock (items)
            {
                items.Add(item);
            }

            return item;
        }

        public void DisposeItem(IDisposable item)
        {
            lock (items)
            {
                items.Remove(item);
            }

            item?.Dispose();
        }

        public void Dispose()
        {
            while (true)
            {
                IDisposable item;
                lock (items)
                {
                    if (items.Count == 0)
                        return;
                    item = items[items.Count - 1];
                    items.RemoveAt(items.Count - 1);
                }

                item?.Dispose();
            }
        }
    }

    /// <summary>
    /// A stack that keeps nothing and never disposes, for designer-only instances.
    /// </summary>
    public sealed class DummyDisposeStack : IDisposeStack
    {
        public static DummyDisposeStack Instance { get; } = new DummyDisposeStack();

        public T Push<T>(T item) where T : IDisposable => item;

        public void DisposeItem(IDisposable item) => item?.Dispose();

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// With one action, the action runs when the object is disposed. With two, the first runs at
    /// once and the second when the object is disposed (its stack unwinds).
    /// </summary>
    public sealed class DisposableAction : IDisposable
    {
        private Action atDispose;

        public DisposableAction(Action action)
        {
            atDispose = action;
        }

        public DisposableAction(Action onDispose, Action onDeExecute)
        {
            atDispose = onDeExecute;
            onDispose?.Invoke();
        }

        public DisposableAction(IDisposeStack disposeStack, Action onDispose, Action onDeExecute)
            : this(onDispose, onDeExecute)
        {
            disposeStack.Push(this);
        }

        public void Dispose()
        {
            var action = atDispose;
            atDispose = null;
            action?.Invoke();
        }
    }

    /// <summary>
    /// An object with its own dispose stack, which is disposed with the stack it was given.
    /// </summary>
    public abstract class DisposableObjectBase : IDisposable
    {
        protected DisposableObjectBase()
        {
        }

        protected DisposableObjectBase(IDisposeStack disposeStack)
        {
            disposeStack.Push(this);
        }

        protected IDisposeStack DisposeStack { get; } = new DisposeStack();

        public virtual void Dispose() => DisposeStack.Dispose();
    }
}
