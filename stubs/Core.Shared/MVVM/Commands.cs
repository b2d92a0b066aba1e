// Stand-in for the maker's shared library: commands and observable collections for view models.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Core.Shared.Interfaces.MVVM
{
    public interface ICommandEx : ICommand
    {
        void RaiseCanExecuteChanged();
    }

    public interface IRaiseNotifyPropertyChanged
    {
        void RaisePropertyChangedEvent(string propertyName);
    }

    /// <summary>
    /// A view model property reached from elsewhere, with a notification of its changes.
    /// </summary>
    public interface IViewModelProperty<T>
    {
        T Value { get; set; }

        Core.Shared.Interfaces.Notifications.INotification<T> ValueChanged { get; }
    }

    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
                Items.Add(item);

            RaiseReset();
        }

        /// <summary>
        /// Replaces the content with one reset notification.
        /// </summary>
        public void ClearAndAddRange(IEnumerable<T> items)
        {
            Items.Clear();
            AddRange(items);
        }

        private void RaiseReset()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}

namespace Core.Shared.Utilities.MVVM
{
    using Core.Shared.Interfaces.MVVM;

    /// <summary>
    /// A command over a delegate; a task-returning delegate runs without blocking, and a failure
    /// is traced rather than thrown into the view.
    /// </summary>
    public sealed class DelegateCommand<T> : ICommandEx
    {
        private readonly Func<T, Task> execute;
        private readonly Func<bool> canExecute;

        public DelegateCommand(Func<T, Task> execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        public void Execute(object parameter)
        {
            _ = ExecuteAsync(parameter is T value ? value : default);
        }

        public async Task ExecuteAsync(T parameter)
        {
            try
            {
                await execute(parameter);
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception);
            }
        }

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
