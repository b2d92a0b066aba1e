/*
 * Builds the log viewer's model layer during deployment: dialog launchers, a per-process temporary
 * folder, a shared log model cache and factory, and two sets of log viewer models, a primary and a
 * secondary one. Each set holds a plain model, a debug model and any plugin models found on disk,
 * and every model shares one counter whose limit comes from configuration. Most objects receive
 * the dispose stack passed to Execute. A disposable action pushed on that stack moves the last
 * session's primary files between a backup folder and the temporary folder. Other stages read the
 * results through the public properties set in Execute.
 */
namespace Core.Tools.LogViewer.Deployment;

using Core.Shared.Interfaces.Deployment;
using Core.Shared.Interfaces.Dialogs;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.MediaService;
using Core.Shared.Interfaces.Process;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Utilities.Deployment;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.FileAndDisk;
using Core.Shared.Utilities.Generics;
using Core.Shared.Utilities.Log;
using Core.Shared.Utilities.MediaService;
using Core.Shared.Utilities.Process;
using Core.Tools.LogViewer.Configuration;
using Core.Tools.LogViewer.Models;
using Core.Tools.LogViewer.Session;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

public class StageCreateModel : DeploymentStage
{
    private const string LogFileFavoritesFileName = "LogFileFavorites.json";

    public StageCreateModel(DeploymentStageTarget deploymentStageTarget, StagePlatformDeployment stagePlatformDeployment)
        : base(deploymentStageTarget)
    {
        this.StagePlatformDeployment = stagePlatformDeployment;
    }

    private StagePlatformDeployment StagePlatformDeployment { get; }

    /// <summary>
    /// The platform deployment stage is the only input, and Execute reads its Dialogs and
    /// AllFavoriteFiles.
    /// </summary>
    protected override IEnumerable<IDeploymentStage> InputStages
    {
        get
        {
            yield return this.StagePlatformDeployment;
        }
    }

    /// <summary>
    /// Shared by every primary, secondary and plugin model created in Execute; its Limit is the
    /// configured MaxLogModelsInMemory.
    /// </summary>
    public CompositeCounter ActiveLogModelsCounter { get; set; }

    public ILogModelCache LogModelCache
    {
        get;
        private set;
    }

    public ILogModelFactory LogModelFactory
    {
        get;
        private set;
    }

    public LogViewerModels PrimaryLogViewerModels
    {
        get;
        private set;
    }

    public LogViewerModels SecondaryLogViewerModels
    {
        get;
        private set;
    }

    public IFileRepository ActiveLogFilesRepository
    {
        get;
        private set;
    }

    public string TempDirectory
    {
        get;
        private set;
    }

    protected override Result Execute(IDisposeStack disposeStack)
    {
        CreateDialogLaunchers(disposeStack, this.StagePlatformDeployment.Dialogs);

        LogViewerConfigurationModel configuration = this.GetConfiguration<LogViewerConfigurationModel>();
        LogViewerSessionModel session = this.GetSession<LogViewerSessionModel>();

        int processId = ProcessUtils.GetProcessId();
        // There is one folder per process; for example, process id 4120 gives %TEMP%\CLVFiles4120.
        // Any existing folder with that name is deleted before it is created again.
        this.TempDirectory = Path.Combine(Environment.ExpandEnvironmentVariables("%TEMP%"), $"CLVFiles{processId}");
        IOUtils.DeleteDirectoryRecursive(this.TempDirectory, false);
        // If creation fails, temporary files go straight into %TEMP% itself.
        if (!TemporaryDir.Create(disposeStack, this.TempDirectory))
        {
            this.TempDirectory = Environment.ExpandEnvironmentVariables("%TEMP%");
        }

        // The restore action is passed first and the backup action second. Both act only on the
        // session's primary files and use TempDirectory, so TempDirectory must be settled before
        // this push.
        disposeStack.Push(new DisposableAction(
            () => this.RestoreLastUsedFiles(configuration, session),
            () => this.BackupLastUsedFiles(configuration, session)));

        this.LogModelCache = new LogModelCache(disposeStack, new DummyIndexedFileCache());
        this.LogModelFactory = new LogModelFactory();
        // This is a static assignment, so all LogModel instances share this cache. It is set
        // before any viewer model below is constructed.
        LogModel.LogModelCache = this.LogModelCache;
        this.ActiveLogModelsCounter = new CompositeCounter { Limit = configuration.MaxLogModelsInMemory };

        // One monitor is shared by the primary and the secondary debug models.
        var debugMonitor = new DebugMonitor(disposeStack);

        var primaryEntries = new List<ILogViewerModel>
        {
            new LogViewerModel(disposeStack, Constants.Primary, this.ActiveLogModelsCounter, configuration.Logging.MaxColumnSize, configuration.Logging.IgnoreTimeZone),
            new DebugLogViewerModel(disposeStack, Constants.Primary, this.ActiveLogModelsCounter, debugMonitor, configuration.Logging.MaxColumnSize, configuration.Logging.IgnoreTimeZone),
        };
        // Plugins are searched and instantiated separately for each set, so one plugin assembly
        // yields one model per set.
        primaryEntries.AddRange(this.GetCustomLogViewerModels(disposeStack, true, configuration));
        this.PrimaryLogViewerModels = new LogViewerModels(disposeStack, Constants.Primary, this.LogModelCache, this.LogModelFactory, primaryEntries);

        var secondaryEntries = new List<ILogViewerModel> {
            new LogViewerModel(disposeStack, Constants.Secondary, this.ActiveLogModelsCounter, configuration.Logging.MaxColumnSize, configuration.Logging.IgnoreTimeZone),
            new DebugLogViewerModel(disposeStack, Constants.Secondary, this.ActiveLogModelsCounter, debugMonitor, configuration.Logging.MaxColumnSize, configuration.Logging.IgnoreTimeZone),
        };
        secondaryEntries.AddRange(this.GetCustomLogViewerModels(disposeStack, false, configuration));
        this.SecondaryLogViewerModels = new LogViewerModels(disposeStack, Constants.Secondary, this.LogModelCache, this.LogModelFactory, secondaryEntries);

        // Favorites are read from the configuration folder, with the configuration assembly and
        // namespace also passed, and appended to the list owned by the platform stage.
        this.StagePlatformDeployment.AllFavoriteFiles.AddRange(
            FavoriteFiles.GetAllFavoriteFiles(
                LogFileFavoritesFileName,
                configuration.Folder,
                typeof(LogViewerConfigurationModel).Assembly,
                typeof(LogViewerConfigurationModel).Namespace));

        // Only the primary entries back the active files repository; the secondary set is not
        // included.
        this.ActiveLogFilesRepository = new ActiveFilesRepository(primaryEntries);

        // preload regex
        Task.Run(() => LogModelUtils.CreateExpression("Sample"));

        return Result.OK();
    }

    /// <summary>
    /// Nothing is undone here; the objects created in Execute were handed the dispose stack.
    /// </summary>
    protected override Result DeExecute()
    {
        return Result.OK();
    }

    private void RestoreLastUsedFiles(LogViewerConfigurationModel configuration, LogViewerSessionModel session)
    {
        // Applies only to the master session, and only when the configuration asks to remember the
        // last session.
        if (!session.IsMaster || !configuration.RememberLastSession)
        {
            return;
        }

        if (session.Primary.Files.IsNullOrEmpty())
        {
            return;
        }

        // Moves backed-up primary files back into TempDirectory. If any move fails, the whole
        // session is reset, and the backup folder is deleted in both cases.
        if (!MoveFiles(session.Primary, session.BackupFolder, this.TempDirectory))
        {
            session.Reset();
        }

        IOUtils.DeleteDirectoryRecursive(session.BackupFolder, false);
    }

    private void BackupLastUsedFiles(LogViewerConfigurationModel configuration, LogViewerSessionModel session)
    {
        if (!session.IsMaster || !configuration.RememberLastSession)
        {
            return;
        }

        if (session.Primary.Files.IsNullOrEmpty())
        {
            return;
        }

        // Moves files that are under TempDirectory into the session's backup folder and rewrites
        // their paths in the session; the result is ignored.
        MoveFiles(session.Primary, this.TempDirectory, session.BackupFolder);
    }

    /// <summary>
    /// Moves each file whose path contains the source folder and rewrites its entry in the session
    /// array to the new path. A file that cannot be moved keeps its entry and the rest are still
    /// moved; false when any move failed.
    /// </summary>
    private static bool MoveFiles(ViewerSessionModel sessionModel, string sourceFolder, string targetFolder)
    {
        // Stays true for an empty array, since nothing has failed.
        bool moved = true;
        string[] files = sessionModel.Files;
        for (int index = 0; index < files.Length; index++)
        {
            var file = files[index];
            // This is a substring match on the full path, so files outside the source folder are
            // left untouched.
            if (file.Contains(sourceFolder))
            {
                // If the target folder cannot be created, false is returned at once and files
                // after this one are not attempted.
                if (!IOUtils.CreateDirectory(targetFolder, false))
                {
                    return false;
                }

                // Only the file name is kept; for example, ...\CLVFiles4120\a.log moved to the
                // backup folder becomes backup folder\a.log. A second file with the same name
                // makes File.Move throw, and that is counted as a failure.
                string targetFile = Path.Combine(targetFolder, Path.GetFileName(file));
                try
                {
                    File.Move(file, targetFile);
                    // The entry is rewritten only after a successful move, so a file that failed
                    // keeps its old path.
                    files[index] = targetFile;
                }
                catch
                {
                    moved = false;
                }
            }
        }

        return moved;
    }

    private static void CreateDialogLaunchers(IDisposeStack disposeStack, IDialogs dialogs)
    {
        // Each launcher is constructed with the dispose stack and the dialogs service, and no
        // reference is kept here.
        new Core.Shared.Presentation.UserMessages.MessageBox.MessageBoxDialogLauncher(disposeStack, dialogs, Participants.LogViewer);
        new Core.Shared.Presentation.UserMessages.Input.InputDialogLauncher(disposeStack, dialogs, Participants.LogViewer);
        new Core.Shared.Presentation.UserMessages.Progress.ProgressDialogLauncher(disposeStack, dialogs, Participants.LogViewer);
    }

    private IEnumerable<ILogViewerModel> GetCustomLogViewerModels(IDisposeStack disposeStack, bool primary, LogViewerConfigurationModel configuration)
    {
        using var log = this.Log.WriteBeginWithEnd($"GetCustomLogViewerModels(primary({primary}))");

        List<ILogViewerModel> customModels = new();
        try
        {
            // Resolved against the current working directory.
            string pluginsFolder = Path.Combine(Path.GetFullPath("."), "Plugins");
            string[] plugins = Directory.GetFiles(pluginsFolder, "*LogViewerPlugin.dll");
            this.Log.WriteInfo($"Found {plugins.Length} plugin(s) in {pluginsFolder}.");
            // A resolver for the plugins folder is created on every call, once for each set, and
            // receives the dispose stack.
            _ = new AssemblyResolver(disposeStack, new[] { pluginsFolder });
            var id = primary ? Constants.Primary : Constants.Secondary;
            // A plugin that fails to load yields null from GetPluginLogViewerModel and is skipped,
            // so the loop continues with the next file.
            foreach (string plugin in plugins)
            {
                var pluginModel = this.GetPluginLogViewerModel(disposeStack, plugin, id, this.ActiveLogModelsCounter, configuration.Logging.MaxColumnSize, configuration.Logging.IgnoreTimeZone);
                if (pluginModel != null)
                {
                    customModels.Add(pluginModel);
                }
            }
        }
        catch (Exception ex)
        {
            // Reached, for example, when the Plugins folder does not exist; models already added
            // are still returned.
            this.Log.WriteError($"Error while looking for plugins.{Environment.NewLine}{ex}.");
        }

        return customModels;
    }

    private ILogViewerModel? GetPluginLogViewerModel(IDisposeStack disposeStack, string plugin, string id, CompositeCounter activeLogModelsCounter, int maxColumnSize, bool ignoreTimeZone)
    {
        try
        {
            // Takes the first type whose interfaces, inherited ones included, contain
            // ILogViewerModel; other types in the assembly are ignored.
            Type pluginType = Assembly.LoadFile(plugin).GetTypes().FirstOrDefault(x => x.GetInterfaces().Contains(typeof(ILogViewerModel)));
            if (pluginType != null)
            {
                // The plugin type needs a constructor taking the dispose stack, id, counter, max
                // column size and time-zone flag in that order. Otherwise CreateInstance throws
                // and the error is logged.
                if (Activator.CreateInstance(pluginType, new object[] { disposeStack, id, activeLogModelsCounter, maxColumnSize, ignoreTimeZone }) is ILogViewerModel pluginModel)
                {
                    return pluginModel;
                }
            }
        }
        catch (Exception ex)
        {
            this.Log.WriteError($"Error while loading plugin {plugin}.{Environment.NewLine}{ex}.");
        }

        // Null covers a missing matching type, a failed load and a failed construction.
        return null;
    }
}
