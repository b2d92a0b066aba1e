// Stand-in for the maker's shared library: the view model base with its property bag.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.MVVM;
using Core.Shared.Interfaces.Notifications;
using Core.Shared.Utilities.Dispatchers;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.Notifications;
using Core.Shared.Utilities.Settings;

namespace Core.Shared.Utilities.MVVM
{
    /// <summary>
    /// Keeps its properties in a bag keyed by property name; change is raised only on a real change.
    /// Its dispose stack is its own and is disposed with the stack it was given.
    /// </summary>
    public class ViewModelBase : Empty, INotifyPropertyChanged, IRaiseNotifyPropertyChanged, IDisposable
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        private readonly List<ICommandEx> commands = new List<ICommandEx>();
        private readonly HashSet<string> readOnlyProperties = new HashSet<string>();

        public ViewModelBase()
            : this(DummyDisposeStack.Instance, DummyDispatcher.Instance)
        {
        }

        public ViewModelBase(IDisposeStack disposeStack)
            : this(disposeStack, DummyDispatcher.Instance)
        {
        }

        public ViewModelBase(IDisposeStack disposeStack, IDispatcher uiDispatcher)
        {
            UIDispatcher = uiDispatcher;
            disposeStack.Push(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected IDisposeStack DisposeStack { get; } = new DisposeStack();

        protected IDispatcher UIDispatcher { get; }

        protected UISettings UISettings => GlobalShortcut.UISettings;

        public IRaiseNotifyPropertyChanged RaiseNotifyPropertyChangedItf => this;

        public virtual void Dispose() => DisposeStack.Dispose();

        public void RaisePropertyChangedEvent(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected void RaiseAllPropertiesChangedEvent() => RaisePropertyChangedEvent(string.Empty);

        protected T GetProperty<T>([CallerMemberName] string propertyName = null) => GetProperty(false, default(T), propertyName);

        /// <summary>
        /// The stored value, or defaultValue while none is stored; storeDefault keeps that default.
        /// </summary>
        protected T GetProperty<T>(bool storeDefault, T defaultValue, [CallerMemberName] string propertyName = null)
        {
            lock (properties)
            {
                if (properties.TryGetValue(propertyName, out var value))
                    return (T)value;

                if (storeDefault)
                    properties[propertyName] = defaultValue;

                return defaultValue;
            }
        }

        protected T SetProperty<T>(T value, [CallerMemberName] string propertyName = null) => SetProperty(value, null, null, propertyName);

        protected T SetProperty<T>(T value, Action<(T oldValue, T newValue)> onChanged, [CallerMemberName] string propertyName = null)
            => SetProperty(value, null, onChanged, propertyName);

        [OverloadResolutionPriority(1)]
        protected T SetProperty<T>(T value, Action<(T oldValue, T newValue)> onChanging, Action<(T oldValue, T newValue)> onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!TryChange(value, propertyName, out var args, onChanging))
                return value;

            onChanged?.Invoke(args);
            return value;
        }

        protected async Task<T> SetPropertyAsync<T>(T value, Func<(T oldValue, T newValue), Task> onChanging, Func<(T oldValue, T newValue), Task> onChanged, [CallerMemberName] string propertyName = null)
        {
            var old = GetProperty<T>(propertyName);
            if (EqualityComparer<T>.Default.Equals(old, value))
                return value;

            if (onChanging != null)
                await onChanging((old, value));

            TryChange(value, propertyName, out var args, null);
            if (onChanged != null)
                await onChanged(args);

            return value;
        }

        /// <summary>
        /// Evaluates a computed property; InvalidateProperties raises change for every one read so.
        /// </summary>
        protected T ReadOnlyProperty<T>(Func<T> getValue, [CallerMemberName] string propertyName = null)
        {
            lock (readOnlyProperties)
            {
                readOnlyProperties.Add(propertyName);
            }

            return getValue();
        }

        protected void InvalidateProperties()
        {
            string[] names;
            lock (readOnlyProperties)
            {
                names = new string[readOnlyProperties.Count];
                readOnlyProperties.CopyTo(names);
            }

            foreach (var name in names)
                RaisePropertyChangedEvent(name);
        }

        protected void InvalidateCommands()
        {
            ICommandEx[] current;
            lock (commands)
            {
                current = commands.ToArray();
            }

            UIDispatcher.PostWhenNotOnYourThread(() =>
            {
                foreach (var command in current)
                    command.RaiseCanExecuteChanged();
            });
        }

        protected ICommandEx CreateCommand(Action execute, Func<bool> canExecute = null)
            => AddCommand(new DelegateCommand<object>(_ =>
            {
                execute();
                return Task.CompletedTask;
            }, canExecute));

        protected ICommandEx CreateCommand(Func<Task> execute, Func<bool> canExecute = null)
            => AddCommand(new DelegateCommand<object>(_ => execute(), canExecute));

        protected ICommandEx CreateCommand<T>(Action<T> execute, Func<bool> canExecute = null)
            => AddCommand(new DelegateCommand<T>(parameter =>
            {
                execute(parameter);
                return Task.CompletedTask;
            }, canExecute));

        protected ICommandEx CreateCommand<T>(Func<T, Task> execute, Func<bool> canExecute = null)
            => AddCommand(new DelegateCommand<T>(execute, canExecute));

        /// <summary>
        /// Hands out one of this view model's properties: getter and setter default to the property itself.
        /// </summary>
        public IViewModelProperty<T> WrapViewModelProperty<T>(IDisposeStack disposeStack, string propertyName, Func<T> getter, Action<T> setter)
        {
            var property = GetType().GetProperty(propertyName);
            var wrapper = new ViewModelProperty<T>(
                getter ?? (() => (T)property.GetValue(this)),
                setter ?? (value => property.SetValue(this, value)));

            this.AssociatePropertyChanged(disposeStack, propertyName, _ => wrapper.Changed.Raise(wrapper.Value));

            return wrapper;
        }

        private bool TryChange<T>(T value, string propertyName, out (T oldValue, T newValue) args, Action<(T oldValue, T newValue)> onChanging)
        {
            var old = GetProperty<T>(propertyName);
            args = (old, value);
            if (EqualityComparer<T>.Default.Equals(old, value))
                return false;

            onChanging?.Invoke(args);
            lock (properties)
            {
                properties[propertyName] = value;
            }

            RaisePropertyChangedEvent(propertyName);
            return true;
        }

        private ICommandEx AddCommand(ICommandEx command)
        {
            lock (commands)
            {
                commands.Add(command);
            }

            return command;
        }

        private sealed class ViewModelProperty<T> : IViewModelProperty<T>
        {
            private readonly Func<T> getter;
            private readonly Action<T> setter;

            public ViewModelProperty(Func<T> getter, Action<T> setter)
            {
                this.getter = getter;
                this.setter = setter;
            }

            public Notification<T> Changed { get; } = new Notification<T>(nameof(ValueChanged));

            public T Value
            {
                get => getter();
                set => setter(value);
            }

            public INotification<T> ValueChanged => Changed;
        }
    }
}

namespace Core.Shared.Interfaces.Dispose
{
    public static class NotifyPropertyChangedExtensions
    {
        /// <summary>
        /// Calls the handler with the source each time the property changes, until the stack unwinds.
        /// </summary>
        public static void AssociatePropertyChanged<T>(this T source, IDisposeStack disposeStack, string propertyName, Action<T> handler) where T : INotifyPropertyChanged
        {
            PropertyChangedEventHandler onChanged = (_, args) =>
            {
                if (args.PropertyName == propertyName || string.IsNullOrEmpty(args.PropertyName))
                    handler(source);
            };
            source.PropertyChanged += onChanged;
            disposeStack.Push(new DisposableAction(() => source.PropertyChanged -= onChanged));
        }
    }
}
