// Stand-in for the maker's shared library: the start of a WPF program, from Main to its end.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Core.Shared.Interfaces.Configuration;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Presentation.Configuration;
using Core.Shared.Presentation.Controls;
using Core.Shared.Translations;
using Core.Shared.Utilities;
using Core.Shared.Utilities.Deployment;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.Json;
using Core.Shared.Utilities.Process;
using IDispatcher = Core.Shared.Interfaces.Dispatchers.IDispatcher;
using SharedDispatcherPriority = Core.Shared.Interfaces.Dispatchers.DispatcherPriority;

namespace Core.Shared.Presentation.Deployment
{
    /// <summary>
    /// Loads the configuration and the session, creates the App and the main window, runs the
    /// recipe's stages, shows the window and runs the App. When the window closes, the stages are
    /// de-executed and disposed in reverse order; then the configuration and, of the first instance, the
    /// session are saved.
    /// </summary>
    public sealed class TheMain<TConfiguration, TSession, TApp, TWindow, TRecipe>
        where TConfiguration : ConfigurationModel, new()
        where TSession : SessionModel, new()
        where TApp : Application, new()
        where TWindow : Window, new()
        where TRecipe : DeploymentRecipe, new()
    {
        public const int ErrorCodeException = 1;
        public const int ErrorCodeDeploymentFailed = 2;
        public const int ErrorCodeAlreadyRunning = 3;

        /// <summary>
        /// Runs the program. The configuration and the session are the files
        /// Configuration.v{configurationVersion}.json and Session.v{configurationVersion}.json in
        /// %APPDATA%\{folder}, so files of another version are left alone; saveOnExit writes them back
        /// at the end. writeInfoToLog adds the stages' information to the trace output, which always
        /// gets their errors.
        /// </summary>
        /// <returns>(0, null), or an error code and its message.</returns>
        public (int ErrorCode, string Message) Run(string[] args, string folder, int configurationVersion, Participants participant, bool saveOnExit, bool writeInfoToLog)
        {
            var log = new ProcessLog(typeof(TApp).Namespace, writeInfoToLog);
            try
            {
                return RunCore(args, folder, configurationVersion, saveOnExit, log);
            }
            catch (Exception exception)
            {
                log.WriteError(exception.ToString());
                return (ErrorCodeException, exception.Message);
            }
        }

        private static (int, string) RunCore(string[] args, string folder, int configurationVersion, bool saveOnExit, ProcessLog log)
        {
            CommandLineArguments.UnrecognizedArguments = args ?? Array.Empty<string>();

            var fullFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folder);
            Directory.CreateDirectory(fullFolder);
            var configurationFile = Path.Combine(fullFolder, $"Configuration.v{configurationVersion}.json");
            var sessionFile = Path.Combine(fullFolder, $"Session.v{configurationVersion}.json");
            var configuration = Load<TConfiguration>(configurationFile);
            configuration.Folder = fullFolder;
            var session = Load<TSession>(sessionFile);
            session.OnLoaded(sessionFile);

            // The first instance holds the mutex as long as it runs.
            using var instance = new Mutex(true, "Core.Shared.TheMain." + fullFolder.RemoveSpecialCharacters(), out var first);
            using var release = new DisposableAction(() =>
            {
                if (first)
                    instance.ReleaseMutex();
            });
            session.IsMaster = first;
            if (!first && !(configuration is UIConfigurationModel ui && ui.UI.AllowMultipleInstances))
                return (ErrorCodeAlreadyRunning, Strings.string_AlreadyRunning);

            using var disposeStack = new DisposeStack();
            var app = new TApp { ShutdownMode = ShutdownMode.OnMainWindowClose };
            // Work awaited on the UI thread comes back to it, also before the App runs.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(app.Dispatcher));
            var deploymentModel = new DeploymentModel
            {
                Configuration = configuration,
                Session = session,
                MainDispatcher = new UIDispatcher(app.Dispatcher),
                DispatcherForNotifications = new Core.Shared.Utilities.Dispatchers.Dispatcher(disposeStack, "DispatcherForNotifications", "Raises notifications", ApartmentState.MTA),
                Log = log
            };

            var window = new TWindow();
            app.MainWindow = window;
            GlobalShortcut.UISettings.ActOn(window, disposeStack);

            var recipe = new TRecipe();
            var deExecuted = false;
            var deExecution = Result.OK();
            void DeExecute()
            {
                if (deExecuted)
                    return;

                deExecuted = true;
                deExecution = recipe.DeExecute();
            }

            try
            {
                var execution = recipe.Execute(deploymentModel);
                if (!execution.Succeeded)
                    return (ErrorCodeDeploymentFailed, execution.Message);

                if (configuration is UIConfigurationModel uiConfiguration)
                    ApplyPlacement(window, uiConfiguration.UI);

                // Taken down while the window and the UI thread still work.
                window.Closing += (_, _) => DeExecute();
                window.Show();
                app.Run();
            }
            finally
            {
                DeExecute();
            }

            if (saveOnExit)
            {
                File.WriteAllText(configurationFile, JsonUtils.Serialize(configuration));
                if (session.IsMaster)
                    File.WriteAllText(sessionFile, JsonUtils.Serialize(session));
            }

            return deExecution.Succeeded ? (0, null) : (ErrorCodeDeploymentFailed, deExecution.Message);
        }

        private static T Load<T>(string fileName) where T : new()
            => File.Exists(fileName) ? JsonUtils.Deserialize<T>(File.ReadAllText(fileName)) ?? new T() : new T();

        private static void ApplyPlacement(Window window, UIModel ui)
        {
            if (!ui.Bounds.IsEmpty)
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = ui.Bounds.Left;
                window.Top = ui.Bounds.Top;
                window.Width = ui.Bounds.Width;
                window.Height = ui.Bounds.Height;
            }

            window.WindowState = ui.WindowState.ToWPFWindowState();
        }
    }

    /// <summary>
    /// The UI thread's dispatcher behind IDispatcher.
    /// </summary>
    internal sealed class UIDispatcher : IDispatcher
    {
        private readonly Dispatcher dispatcher;

        public UIDispatcher(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public bool IsOnMyThread => dispatcher.CheckAccess();

        public void Post(Action action, SharedDispatcherPriority priority = SharedDispatcherPriority.Normal, string context = null)
            => PostAsync(action, priority, context).ContinueWith(x => Trace.WriteLine(x.Exception), TaskContinuationOptions.OnlyOnFaulted);

        public Task PostAsync(Action action, SharedDispatcherPriority priority = SharedDispatcherPriority.Normal, string context = null)
            => dispatcher.InvokeAsync(action, Map(priority)).Task;

        public Task<T> PostAsync<T>(Func<T> function, SharedDispatcherPriority priority = SharedDispatcherPriority.Normal, string context = null)
            => dispatcher.InvokeAsync(function, Map(priority)).Task;

        /// <summary>
        /// Nothing is posted to the UI thread with a context, so there is nothing to revoke.
        /// </summary>
        public void Revoke(string context)
        {
        }

        private static DispatcherPriority Map(SharedDispatcherPriority priority)
            => priority == SharedDispatcherPriority.Normal ? DispatcherPriority.Normal : DispatcherPriority.Send;
    }
}
