/*
 * Builds the log viewer's window-level state once the model stage is ready. It creates the primary
 * and secondary viewer view models over shared services from the platform and model stages, and
 * wraps them with a snapshot model in a LogViewerViewModels that becomes the main window's data
 * context. It also wires keyboard shortcuts and window events, pushing each registration onto the
 * dispose stack passed to Execute. DeExecute later writes configuration, session, window state and
 * bounds back, then minimizes the window and clears its data context; it relies on Execute having
 * set MainWindow and LogViewerViewModels first.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Core.Shared.Interfaces.Configuration;
using Core.Shared.Interfaces.Deployment;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Interactors;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.Notifications;
using Core.Shared.Interfaces.Snapshot;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Presentation.Configuration;
using Core.Shared.Presentation.Controls;
using Core.Shared.Presentation.Interactors;
using Core.Shared.Presentation.Snapshot;
using Core.Shared.Presentation.Tasks;
using Core.Shared.Utilities;
using Core.Shared.Utilities.Browse;
using Core.Shared.Utilities.Configuration;
using Core.Shared.Utilities.Deployment;
using Core.Shared.Utilities.Dialogs;
using Core.Shared.Utilities.Dispatchers;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.Process;
using Core.Shared.Utilities.Security;
using Core.Shared.Utilities.Settings;
using Core.Shared.Utilities.Snapshot;
using Core.Shared.Utilities.UserMessages.Input;
using Core.Shared.Utilities.UserMessages.MessageBox;
using Core.Shared.Utilities.UserMessages.Progress;
using Core.Tools.LogViewer.Configuration;
using Core.Tools.LogViewer.Session;
using Core.Tools.LogViewer.Controls;
using Core.Tools.LogViewer.Interfaces;
using Core.Tools.LogViewer.ViewModels;
using Core.Shared.Translations;

namespace Core.Tools.LogViewer.Deployment
{
    public class StageCreateViewModel
        : DeploymentStage
    {
        /// <summary>
        /// Static so that the static helper CreateWiggler can reach the window; it is set at the
        /// start of Execute and read by DeExecute and the event handlers.
        /// </summary>
        private static MainWindow MainWindow { get; set; }

        private StagePlatformDeployment StagePlatformDeployment { get; }
        private StageCreateModel StageCreateModel { get; }

        /// <summary>
        /// This stage takes its input only from StageCreateModel, whose repositories, caches and
        /// viewer models Execute uses.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<IDeploymentStage> InputStages
        {
            get
            {
                yield return StageCreateModel;
            }
        }

        /// <summary>
        /// Null until Execute assigns it, so DeExecute and the window event handlers depend on
        /// Execute having run.
        /// </summary>
        public ViewModels.LogViewerViewModels LogViewerViewModels
        {
            get;
            private set;
        }

        public StageCreateViewModel(DeploymentStageTarget deploymentStageTarget,
                                    StagePlatformDeployment stagePlatformDeployment,
                                    StageCreateModel stageCreateModel)
            : base(deploymentStageTarget)
        {
            StagePlatformDeployment = stagePlatformDeployment;
            StageCreateModel = stageCreateModel;
        }

        protected override Result Execute(IDisposeStack disposeStack)
        {
            // The cast throws InvalidCastException if the application's main window is not a
            // MainWindow.
            MainWindow = (MainWindow)System.Windows.Application.Current.MainWindow;

            // Fresh global key and text input sources are installed before the main window is
            // attached to them below.
            GlobalShortcut.KeyEvents = new KeyEventsSource();
            GlobalShortcut.TextInput = new TextInputSource();

            // Pushes a pair of callbacks onto the dispose stack: one adds MainWindow to the global
            // key events source and the other removes it again.
            disposeStack.Push(new DisposableAction(
                onDispose: () =>
                {
                    GlobalShortcut.KeyEvents.AddWindow(MainWindow);
                },
                onDeExecute: () =>
                {
                    GlobalShortcut.KeyEvents.RemoveWindow(MainWindow);
                }
            ));

            // The same pairing for the global text input source.
            disposeStack.Push(new DisposableAction(
                onDispose: () =>
                    {
                        GlobalShortcut.TextInput.AddWindow(MainWindow);
                    },
                    onDeExecute: () =>
                    {
                        GlobalShortcut.TextInput.RemoveWindow(MainWindow);
                    }
            ));

            // Configuration updates reach OnUpdatedConfiguration through an association held by
            // this dispose stack.
            ConfigurationNotifier<LogViewerConfigurationModel>.Updated.Associate(disposeStack, OnUpdatedConfiguration);

            var logViewerConfigurationModel = GetConfiguration<LogViewerConfigurationModel>();
            var logViewerSessionModel = GetSession<LogViewerSessionModel>();

            #region LogViewerViewModel Primary

            // Only unrecognized command-line arguments that name existing files are kept as files
            // to open.
            string[] unknownFiles = CommandLineArguments.UnrecognizedArguments.Where(x => RepresentsFileName(x)).ToArray();

            // The saved primary session is restored only when RememberLastSession is on and no
            // file came from the command line. Launching with an existing a.log opens just a.log
            // even when sessions are remembered, and with RememberLastSession off and no files the
            // primary viewer starts with an empty file list.
            ViewerSessionModel logViewerViewModelPrimarySessionModel = logViewerConfigurationModel.RememberLastSession && unknownFiles.IsNullOrEmpty()
                ? logViewerSessionModel.Primary.CloneTo<ViewerSessionModel>()
                : new ViewerSessionModel { Files = unknownFiles };

            #endregion
            // The secondary viewer always starts from an empty session.
            ViewerSessionModel secondarySessionModel = new ViewerSessionModel();

            // A single MTA dispatcher serves favorites for both viewers.
            Dispatcher dispatcherForFavorites = new Dispatcher(disposeStack, "DispatcherForFavorites", "Favorites from FileRepository", System.Threading.ApartmentState.MTA);
            // Both viewers share the dispatchers, dialogs, repositories, counter, cache, factory,
            // configuration and temp directory; they differ only in tab name, viewer model,
            // preview provider and session.
            LogViewerViewModel logViewerViewModelPrimary
                = new LogViewerViewModel(
                    tabName: Constants.Primary,
                    disposeStack: disposeStack,
                    uiDispatcher: MainDispatcher,
                    dispatcherForNotifications: DispatcherForNotifications,
                    dispatcherForFavorites: dispatcherForFavorites,
                    dialogs: StagePlatformDeployment.Dialogs,
                    fileRepository: StagePlatformDeployment.FileRepository,
                    recentFilesRepository: StagePlatformDeployment.RecentFilesRepository,
                    activeLogFilesRepository: StageCreateModel.ActiveLogFilesRepository,
                    favoriteFilesModels: StagePlatformDeployment.AllFavoriteFiles,
                    logViewerModel: StageCreateModel.PrimaryLogViewerModels,
                    activeLogModelsCounter: StageCreateModel.ActiveLogModelsCounter,
                    logModelCache: StageCreateModel.LogModelCache,
                    logModelFactory: StageCreateModel.LogModelFactory,
                    previewProviderItf: StageCreateModel.PrimaryLogViewerModels,
                    configurationModel: logViewerConfigurationModel,
                    tempDirectory: StageCreateModel.TempDirectory,
                    recentFilesProvider: StagePlatformDeployment.RecentFiles,
                    session: logViewerViewModelPrimarySessionModel);
            LogViewerViewModel logViewerViewModelSecondary
                = new LogViewerViewModel(
                    tabName: Constants.Secondary,
                    disposeStack: disposeStack,
                    uiDispatcher: MainDispatcher,
                    dispatcherForNotifications: DispatcherForNotifications,
                    dispatcherForFavorites: dispatcherForFavorites,
                    dialogs: StagePlatformDeployment.Dialogs,
                    fileRepository: StagePlatformDeployment.FileRepository,
                    recentFilesRepository: StagePlatformDeployment.RecentFilesRepository,
                    activeLogFilesRepository: StageCreateModel.ActiveLogFilesRepository,
                    favoriteFilesModels: StagePlatformDeployment.AllFavoriteFiles,
                    logViewerModel: StageCreateModel.SecondaryLogViewerModels,
                    activeLogModelsCounter: StageCreateModel.ActiveLogModelsCounter,
                    logModelCache: StageCreateModel.LogModelCache,
                    logModelFactory: StageCreateModel.LogModelFactory,
                    previewProviderItf: StageCreateModel.SecondaryLogViewerModels,
                    configurationModel: logViewerConfigurationModel,
                    tempDirectory: StageCreateModel.TempDirectory,
                    recentFilesProvider: StagePlatformDeployment.RecentFiles,
                    session: secondarySessionModel);

            ISnapshotModel snapshot= CreateSnapshotModel(disposeStack, logViewerConfigurationModel.Snapshot);
            // Snapshots capture the window's root content element.
            ISnapshotAreaProvider snapshotAreaProvider = new SnapshotAreaProvider { SnapshotElement = (FrameworkElement)MainWindow.Content };

            LogViewerViewModels
                = new LogViewerViewModels(
                    disposeStack: disposeStack,
                    uiDispatcher: MainDispatcher,
                    dialogs: StagePlatformDeployment.Dialogs,
                    snapshotModel: snapshot,
                    snapshotAreaProvider: snapshotAreaProvider,
                    logModelCache: StageCreateModel.LogModelCache,
                    securityDetailsProvider: new SecurityDetailsProvider(),
                    logViewerViewModelPrimary,
                    logViewerViewModelSecondary,
                    configuration: logViewerConfigurationModel,
                    session: logViewerSessionModel
                );

            // Makes the snapshot model reachable through GlobalShortcut.Screenshot.
            GlobalShortcut.Screenshot = LogViewerViewModels.Snapshot;
           
            LogViewerViewModels.ApplyConfiguration();

            // The three Alt shortcuts act only while a data grid has focus, while Ctrl+S, Ctrl+R
            // and F11 always act. Alt+S and Ctrl+S use the same key but different modifiers, so
            // they are separate shortcuts.
            new KeyInteractor(disposeStack, Key.Up, KeyState.Down, ModifierKeys.Alt, () => LogViewerViewModels.AnyDataGridHasFocus, () => LogViewerViewModels.OtherScrollPrevious());
            new KeyInteractor(disposeStack, Key.Down, KeyState.Down, ModifierKeys.Alt, () => LogViewerViewModels.AnyDataGridHasFocus, () => LogViewerViewModels.OtherScrollNext());
            new KeyInteractor(disposeStack, Key.S, KeyState.Down, ModifierKeys.Alt, () => LogViewerViewModels.AnyDataGridHasFocus, () => LogViewerViewModels.SynchronizeTimeStampAsync());
            new KeyInteractor(disposeStack, Key.S, KeyState.Down, ModifierKeys.Control, () => { return true; }, () => LogViewerViewModels.Snapshot.TakeSnapshotCommand.Execute(null));
            new KeyInteractor(disposeStack, Key.R, KeyState.Down, ModifierKeys.Control, () => { return true; }, ToggleRenderMode);
            new KeyInteractor(disposeStack, Key.F11, KeyState.Down, ModifierKeys.None, () => { return true; }, ToggleFullScreen);

            GlobalShortcut.UISettings.AddZoomFactorInteractors(disposeStack);
            // Any zoom factor change closes open popups.
            GlobalShortcut.UISettings.AssociatePropertyChanged(DisposeStack, nameof(UISettings.ZoomFactor), _ => LogViewerViewModels.ClosePopups());

            // Moving, resizing or changing the state of the main window reaches the view models
            // through the handlers at the end of this class, each registered as an add and remove
            // pair on the dispose stack.
            disposeStack.Push(new DisposableAction(
                onDispose:
                    () =>
                    {
                        MainWindow.LocationChanged += OnLocationOrSizeChanged;
                    },
                onDeExecute:
                    () =>
                    {
                        MainWindow.LocationChanged -= OnLocationOrSizeChanged;
                    }
                ));

            disposeStack.Push(new DisposableAction(
                onDispose:
                    () =>
                    {
                        MainWindow.SizeChanged += OnLocationOrSizeChanged;
                    },
                onDeExecute:
                    () =>
                    {
                        MainWindow.SizeChanged -= OnLocationOrSizeChanged;
                    }
                ));

            disposeStack.Push(new DisposableAction(
                onDispose:
                    () =>
                    {
                        MainWindow.StateChanged += OnStateChanged;
                    },
                onDeExecute:
                    () =>
                    {
                        MainWindow.StateChanged -= OnStateChanged;
                    }
                ));

            // The wiggler watches the Busy and Activity flags of both viewers.
            CreateWiggler(disposeStack, MainDispatcher, StagePlatformDeployment.Dialogs, new[] { logViewerViewModelPrimary, logViewerViewModelSecondary });

            // The data context is assigned only after the view models, shortcuts and window
            // handlers are in place.
            MainWindow.DataContext = LogViewerViewModels;

            ProcessUtils.ActivateMe();

            return Result.OK();
        }

        protected override Result DeExecute()
        {
            // Open dialogs are closed before configuration and session are written back.
            StagePlatformDeployment.Dialogs.CloseAllDialogs();

            LogViewerViewModels.UpdateConfiguration();
            LogViewerViewModels.UpdateSession();

            // A minimized window leaves the previously saved state untouched. This check must run
            // before the window is minimized below, or the current state would never be saved.
            if (MainWindow.WindowState != WindowState.Minimized)
            {
                GetConfiguration<UIConfigurationModel>().UI.WindowState = MainWindow.WindowState.FromWPFWindowState();
            }

            // The saved bounds combine the window's private _actualLeft and _actualTop fields with
            // its actual width and height.
            double actualLeft = MainWindow.GetPrivateFieldValue<Window, double>("_actualLeft");
            double actualTop = MainWindow.GetPrivateFieldValue<Window, double>("_actualTop");
            GetConfiguration<LogViewerConfigurationModel>().UI.Bounds = new Rect(actualLeft,
                                                                                 actualTop,
                                                                                 MainWindow.ActualWidth,
                                                                                 MainWindow.ActualHeight);

            MainWindow.WindowState = WindowState.Minimized;
            // Clearing the data context unbinds the window from the view models that Execute
            // built.
            MainWindow.DataContext = null;

            return Result.OK();
        }


        /// <summary>
        /// Snapshots use the configured file format and the full path of the current working
        /// directory, with the title string, stripped of special characters, as the last argument.
        /// </summary>
        private ISnapshotModel CreateSnapshotModel(IDisposeStack disposeStack,
                                                   SnapshotConfigurationModel configuration)
        {
            return new SnapshotModel(disposeStack,
                                     new SnapshotCreatorFactory(),
                                     new SnapshotSaverFactory(),
                                     configuration.FileFormat,
                                     System.IO.Path.GetFullPath("."),
                                     Strings.string_Title_LogViewer.RemoveSpecialCharacters());
        }

        /// <summary>
        /// True only when File.Exists accepts the path; any exception counts as not a file.
        /// </summary>
        private static bool RepresentsFileName(string x)
        {
            try
            {
                return System.IO.File.Exists(x);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Flips the whole process between software-only and default rendering and posts the new
        /// mode's name, for example SoftwareOnly after switching from Default.
        /// </summary>
        private void ToggleRenderMode()
        {
            RenderOptions.ProcessRenderMode = RenderOptions.ProcessRenderMode == RenderMode.SoftwareOnly ? RenderMode.Default : RenderMode.SoftwareOnly;

            GlobalShortcut.LocalUserMessages.PostInformationalWithConfirmation((Participants.Me,
                                                                                nameof(Strings.string_Title_Info),
                                                                                nameof(Strings.string_SwitchedRenderMode)),
                                                                               RenderOptions.ProcessRenderMode.ToString());
        }

        private static void ToggleFullScreen()
        {
            GlobalShortcut.UISettings.FullScreen = !GlobalShortcut.UISettings.FullScreen;
        }

        /// <summary>
        /// Creates a wiggler over MainWindow with a five-minute span. A change of Busy or Activity
        /// on any of the given viewers calls Defer while either flag is true; a change that leaves
        /// both flags false does not.
        /// </summary>
        private static void CreateWiggler(IDisposeStack disposeStack, IDispatcher dispatcher, IDialogs dialogs, System.Collections.Generic.IEnumerable<LogViewerViewModel> items)
        {
            var wiggler = new Wiggler(disposeStack, dispatcher, MainWindow, dialogs, TimeSpan.FromMinutes(5.0));

            foreach (var item in items)
            {
                item.AssociatePropertyChanged(disposeStack, nameof(LogViewerViewModel.Busy), viewModel => { if (viewModel.Busy || viewModel.Activity) wiggler.Defer(); });
                item.AssociatePropertyChanged(disposeStack, nameof(LogViewerViewModel.Activity), viewModel => { if (viewModel.Busy || viewModel.Activity) wiggler.Defer(); });
            }
        }

        /// <summary>
        /// Only the second tuple item is read: its UI.TopMost is applied to the dialog context
        /// through MainDispatcher.PostWhenNotOnYourThread.
        /// </summary>
        private void OnUpdatedConfiguration((LogViewerConfigurationModel, LogViewerConfigurationModel, bool) args)
        {
            MainDispatcher.PostWhenNotOnYourThread(() => LogViewerViewModels.DialogContextItf.TopMost = args.Item2.UI.TopMost);
        }

        /// <summary>
        /// Any move or resize of the main window closes open popups.
        /// </summary>
        private void OnLocationOrSizeChanged(object sender, EventArgs e)
        {
            LogViewerViewModels.ClosePopups();
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            // The WPF window state is converted before it is passed to the view models.
            LogViewerViewModels.OnWindowStateChanged(MainWindow.WindowState.FromWPFWindowState());
        }
    }
}
