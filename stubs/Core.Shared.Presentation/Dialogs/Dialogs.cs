// Stand-in for the maker's shared library: dialogs shown as modeless windows over the main window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Utilities.Dispose;

namespace Core.Shared.Presentation.Dialogs
{
    /// <summary>
    /// Each dialog gets its own dispose stack, its view model as DataContext and the main window as
    /// owner; it closes when its context asks and, once closed, its stack is disposed.
    /// </summary>
    public sealed class Dialogs : IDialogs, IRegisterDialogs
    {
        private readonly Dictionary<Type, Func<object>> registrations = new Dictionary<Type, Func<object>>();
        private readonly List<(Type ViewModelType, Window Window)> showing = new List<(Type, Window)>();
        private readonly IDispatcher uiDispatcher;
        private readonly IDispatcher dispatcherForNotifications;

        public Dialogs(IDisposeStack disposeStack, IDispatcher uiDispatcher, IDispatcher dispatcherForNotifications)
        {
            this.uiDispatcher = uiDispatcher;
            this.dispatcherForNotifications = dispatcherForNotifications;
            disposeStack.Push(new DisposableAction(CloseAllDialogs));
        }

        public IRegisterDialogs RegisterDialogsItf => this;

        public void RegisterDialog<TViewModel, TDialog>() where TDialog : class, new()
        {
            lock (registrations)
                registrations[typeof(TViewModel)] = () => new TDialog();
        }

        public T Show<T>(Func<(IDisposeStack DisposeStack, IDispatcher UIDispatcher), T> createViewModel) where T : class
        {
            if (!uiDispatcher.IsOnMyThread)
                return uiDispatcher.PostAsync(() => Show(createViewModel)).GetAwaiter().GetResult();

            Func<object> createWindow;
            lock (registrations)
            {
                if (!registrations.TryGetValue(typeof(T), out createWindow))
                    throw new InvalidOperationException($"No dialog is registered for {typeof(T).Name}.");
            }

            var disposeStack = new DisposeStack();
            Window window;
            T viewModel;
            try
            {
                viewModel = createViewModel((disposeStack, uiDispatcher));
                window = (Window)createWindow();
            }
            catch
            {
                disposeStack.Dispose();
                throw;
            }

            window.DataContext = viewModel;
            var owner = Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsLoaded)
                window.Owner = owner;

            var context = viewModel as IDialogContext;
            context?.CloseRequested.Associate(disposeStack, _ => uiDispatcher.PostWhenNotOnYourThread(window.Close));
            window.Closed += (_, _) =>
            {
                lock (showing)
                    showing.Remove((typeof(T), window));
                if (context != null)
                    dispatcherForNotifications.Post(context.OnClosed);
                disposeStack.Dispose();
            };

            lock (showing)
                showing.Add((typeof(T), window));
            window.Show();
            return viewModel;
        }

        public Result IsShowing<T>()
        {
            lock (showing)
                return showing.Any(x => x.ViewModelType == typeof(T)) ? Result.OK() : Result.Failed($"No {typeof(T).Name} dialog is showing.");
        }

        public void CloseAllDialogs()
        {
            Window[] windows;
            lock (showing)
                windows = showing.Select(x => x.Window).ToArray();

            uiDispatcher.PostWhenNotOnYourThread(() =>
            {
                foreach (var window in windows)
                    window.Close();
            });
        }
    }
}
