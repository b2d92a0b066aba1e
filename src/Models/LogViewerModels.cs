/*
 * Fans log operations out to a set of plugin models and merges what they return. Start, stop,
 * refresh, reset, delete and file additions run the plugins concurrently with Task.WhenAll. Every
 * returned LogFilesDetails is then folded into one with UpdateWith, and per-plugin progress is fed
 * through a CombinedProgress to the caller's setProgress. Files being added are first validated
 * and grouped by the first plugin that accepts them. Previews run on a separate dispatcher, where
 * a new request for a file revokes the pending one. The public members are explicit interface
 * implementations that forward to private methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Dispatchers;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.MediaService;
using Core.Shared.Interfaces.MediaService.Models;
using Core.Shared.Interfaces.Progress;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Translations;
using Core.Shared.Utilities.Dispatchers;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.Lambdas;
using Core.Shared.Utilities.Progress;
using Core.Tools.LogViewer.Interfaces;

namespace Core.Tools.LogViewer.Models
{
    public sealed class LogViewerModels : DisposableObjectBase, ILogViewerModels, IPreviewProvider
    {
        /// <summary>
        /// Plugins in the order supplied; that order decides which one wins whenever several match
        /// a file or a type.
        /// </summary>
        private List<ILogViewerModel> Items { get; } = new List<ILogViewerModel>();
        private ILogModelCache LogModelCache { get; }
        private ILogModelFactory LogModelFactory { get; }
        private IDispatcher PreviewDispatcher { get; }

        /// <summary>
        /// Leaves the cache, the factory and the preview dispatcher null and Items empty.
        /// </summary>
        public LogViewerModels()
        {
        }
        public LogViewerModels(IDisposeStack disposeStack, string id,
            ILogModelCache logModelCache, ILogModelFactory logModelFactory, IEnumerable<ILogViewerModel> items) : base(disposeStack)
        {
            LogModelCache = logModelCache;
            LogModelFactory = logModelFactory;
            Items.AddRange(items);
            // The dispatcher is registered on the dispose stack, and the id makes its names
            // distinct for each instance.
            PreviewDispatcher = new ReversedDispatcher(DisposeStack, "PreviewGenerator" + id, id + " Preview Generator", ApartmentState.MTA, false, false);
        }

        public bool SupportsPreview => true;
        public override string ToString() => Items.Select(x => x.Description).ToDelimitedString(", ");
        /// <summary>
        /// Returns null when no plugin accepts the file; otherwise returns the earliest match in
        /// Items.
        /// </summary>
        private ILogViewerModel GetCompatibleLogViewerModel(string fileName) => Items.FirstOrDefault(x => x.IsFileCompatible(fileName));
        private async Task<LogFilesDetails> StartAsync(ICollection<string> folders, string tempDirectory, Action<ProgressDetails> setProgress)
        {
            var logFilesDetailsTasks = new List<Task<LogFilesDetails>>();
            var combinedProgressDetails = new CombinedProgress<ILogViewerModel>(setProgress);
            // Plugins with DelayedStart are skipped here and in StopAsync; StartAsync<T> and
            // StopAsync<T> can reach them by type.
            foreach (var logViewerModel in Items.Where(logViewerModel => !logViewerModel.DelayedStart))
            {
                combinedProgressDetails.AddItem(logViewerModel);
                logFilesDetailsTasks.Add(logViewerModel.StartAsync(LogModelCache, LogModelFactory,
                    folders, tempDirectory, progress => combinedProgressDetails.Update(logViewerModel, (int)progress.Percentage)));
            }

            var results = await Task.WhenAll(logFilesDetailsTasks);
            // File starts and additions begin from ContainsDelta false, while RefreshAsync begins
            // from true.
            var logFilesDetails = new LogFilesDetails { ContainsDelta = false };
            foreach (var result in results)
                logFilesDetails.UpdateWith(result);

            return logFilesDetails;
        }
        private async Task StopAsync() => await Task.WhenAll(Items.Where(logViewerModel => !logViewerModel.DelayedStart).Select(x => x.StopAsync()));
        private async Task<LogFilesDetails> StartAsync<T>(string tempFolder) where T: ILogViewerModel
        {
            // Takes the first plugin assignable to T, even one with DelayedStart; with none,
            // nothing starts and LogFilesDetails.Empty is returned.
            var logViewerModel = Items.FirstOrDefault(x => x is T);
            return logViewerModel == null? LogFilesDetails.Empty: await logViewerModel.StartAsync(LogModelCache, LogModelFactory, Array.Empty<string>(), tempFolder, ActionPresets.NoProgress);
        }
        private async Task StopAsync<T>() where T: ILogViewerModel
        {
            var logViewerModel = Items.FirstOrDefault(x => x is T);
            if (logViewerModel == null)
                return;
            await logViewerModel.StopAsync();
        }

        private async Task<LogFilesDetails> RefreshAsync(Func<bool> cancel)
        {
            // Only plugins reporting Started are refreshed, and each receives the same cancel
            // callback.
            var results = await Task.WhenAll(Items.Where(x => x.Started).Select(x => x.RefreshAsync(cancel)));
            var logFilesDetails = new LogFilesDetails { ContainsDelta = true };
            foreach (var result in results)
                logFilesDetails.UpdateWith(result);

            return logFilesDetails;
        }

        private async Task<LogFilesDetails> AddLogFilesAsync(ICollection<string> fileNames, Action<ProgressDetails> setProgress, Func<bool> cancel)
        {
            // Groups files so that each plugin receives one batch; for example, a.log and b.log
            // accepted by plugin P and c.txt by Q give P: [a.log, b.log] and Q: [c.txt].
            var logViewerModelsToUse = new Dictionary<ILogViewerModel, List<string>>();
            foreach (var fileName in fileNames)
            {
                var result = ValidFile(fileName);
                // An invalid file is reported to the user with its name and dropped, and the
                // remaining files are still processed.
                if (!result.Succeeded)
                    GlobalShortcut.LocalUserMessages.PostInformationalWithConfirmation((Participants.Me, nameof(Strings.string_Title_LogViewer), result.Message), fileName);
                else
                {
                    var logViewerModel = GetCompatibleLogViewerModel(fileName);
                    if (logViewerModel == null)
                        GlobalShortcut.LocalUserMessages.PostInformationalWithConfirmation((Participants.Me, nameof(Strings.string_Title_LogViewer), nameof(Strings.string_NoPluginFound)), fileName);
                    else
                    if (logViewerModelsToUse.ContainsKey(logViewerModel))
                        logViewerModelsToUse[logViewerModel].Add(fileName);
                    else
                        logViewerModelsToUse.Add(logViewerModel, new List<string> {fileName});
                }
            }

            var combinedProgressDetails = new CombinedProgress<ILogViewerModel>(setProgress);
            var logFilesDetailsTasks = new List<Task<LogFilesDetails>>();
            // TakeWhile calls cancel before each plugin is handed its batch; once it returns true,
            // no further plugins start, but the ones already started keep running.
            foreach (var logViewerModel in logViewerModelsToUse.Keys.TakeWhile(e=>!cancel()))
            {
                combinedProgressDetails.AddItem(logViewerModel);
                logFilesDetailsTasks.Add(logViewerModel.AddLogFilesAsync(
                    logViewerModelsToUse[logViewerModel], progress => combinedProgressDetails.Update(logViewerModel, (int)progress.Percentage), cancel, true));
            }

            var results = await Task.WhenAll(logFilesDetailsTasks);
            var logFilesDetails = new LogFilesDetails { ContainsDelta = false };
            foreach (var result in results)
            {
                // Only requested files that produced zero log models are collected, giving one
                // combined message for each plugin result.
                var fileNamesWithoutLogging = result.LogFiles.Where(x => fileNames.Contains(x.FileName) && x.NrOfLogModels == 0).Select(x => x.FileName).ToList();
                if (fileNamesWithoutLogging.Any())
                    GlobalShortcut.LocalUserMessages.PostInformationalWithConfirmation(
                        (Participants.Me, nameof(Strings.string_Title_LogViewer), nameof(Strings.string_NoLogging)), fileNamesWithoutLogging.ToDelimitedString(", "));
                logFilesDetails.UpdateWith(result);
            }

            return logFilesDetails;
        }

        /// <summary>
        /// Fails when the file is missing or empty, or when its first bytes (at most 10) are all
        /// zero; any exception, such as a denied access, becomes a failure carrying the exception
        /// message.
        /// </summary>
        private static Result ValidFile(string fileName)
        {
            try
            {
                if (!System.IO.File.Exists(fileName))
                    return Result.Failed(nameof(Strings.string_FileNotExist));

                // FileShare.ReadWrite lets the check open a file that another process still has
                // open for writing.
                using (var stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))

                {
                    if (stream.Length == 0)
                        return Result.Failed(nameof(Strings.string_FileIsEmpty));

                    // For example, a 4-byte file yields a 4-byte buffer, which is compared against
                    // 4 zero bytes; a 1 MB file is judged by its first 10 bytes.
                    var buffer = new byte[Math.Min(10, stream.Length)];
                    // ReSharper disable once MustUseReturnValue
                    stream.Read(buffer, 0, buffer.Length);
                    return buffer.ContentIsSameAs(new byte[buffer.Length]) ? Result.Failed(Strings.string_FileIsEmpty) : Result.OK();
                }
            }
            catch (Exception x)
            {
                return Result.Failed(x.Message);
            }
        }

        /// <summary>
        /// Unlike the other fan-out operations, plugins are awaited one after another, in Items
        /// order.
        /// </summary>
        private async Task UnwatchFileAsync(string fileName)
        {
            foreach (var item in Items)
                await item.UnwatchFileAsync(fileName);
        }
        /// <summary>
        /// Reset and delete reach every plugin, including delayed and unstarted ones.
        /// </summary>
        private async Task ResetAsync() => await Task.WhenAll(Items.Select(x => x.ResetAsync()));
        private async Task DeleteAsync() => await Task.WhenAll(Items.Select(x => x.DeleteLogFilesAsync()));

        private async Task ConsolidateDetailsAsync(ICollection<LogFileDetails> logFileDetails)
        {
            foreach (var item in Items)
            {
                // Each plugin receives only the details whose Publisher equals its Id; a plugin
                // with no match is not called.
                var matching = logFileDetails.Where(x => x.Publisher == item.Id).ToList();
                if (matching.Any())
                    await item.ConsolidateDetailsAsync(matching);
            }
        }

        Task<Result<PreviewModel>> IPreviewProvider.GetPreviewForAsync(string fileName, Func<bool> cancel)
        {
            // Keying the work item by file name lets Revoke drop a preview of the same file that
            // is still queued, before the new request is posted.
            var id = "Preview_" + fileName;
            PreviewDispatcher.Revoke(id);
            // Posted at AboveNormal priority under the same id, so CancelPreview can revoke it
            // while it is still waiting.
            return PreviewDispatcher.PostAsync<Result<PreviewModel>>(() =>
            {
                // Checked again when the work actually runs, because cancellation may have been
                // requested while the item was queued.
                if (cancel())
                    return Result.Failed(Strings.string_Cancelled);
                var logViewerModel = GetCompatibleLogViewerModel(fileName);
                if (logViewerModel == null)
                    return Result.Failed(Strings.string_NoCompatiblePlugin.FormatInvariant(fileName));

                var resultPreview = logViewerModel.GetPreview(fileName, cancel);
                if (!resultPreview.Succeeded)
                    return Result.Failed(resultPreview.Message);

                return Result.OK<PreviewModel>(resultPreview.Value);
            }, DispatcherPriority.AboveNormal, id);
        }
        void IPreviewProvider.CancelPreview(string fileName)
        {
            // Must build the id exactly as GetPreviewForAsync does, or the pending preview would
            // not be found.
            var id = "Preview_" + fileName;
            PreviewDispatcher.Revoke(id);
        }

        /// <summary>
        /// Returns plugin descriptions in Items order.
        /// </summary>
        string[] ILogViewerModels.Plugins => Items.Select(x => x.Description).ToArray();
        Task<LogFilesDetails> ILogViewerModels.StartAsync(ICollection<string> folders, string tempFolder, Action<ProgressDetails> setProgress) => StartAsync(folders, tempFolder, setProgress);
        Task<LogFilesDetails> ILogViewerModels.StartAsync<T>(string tempFolder) => StartAsync<T>(tempFolder);
        Task ILogViewerModels.StopAsync() => StopAsync();
        Task ILogViewerModels.StopAsync<T>() => StopAsync<T>();
        Task<LogFilesDetails> ILogViewerModels.RefreshAsync(Func<bool> cancel) => RefreshAsync(cancel);
        Task ILogViewerModels.ResetAsync() => ResetAsync();
        Task<LogFilesDetails> ILogViewerModels.AddLogFilesAsync(ICollection<string> fileNames, Action<ProgressDetails> setProgress, Func<bool> cancel) => AddLogFilesAsync(fileNames, setProgress, cancel);
        Task ILogViewerModels.UnwatchFileAsync(string fileName) => UnwatchFileAsync(fileName);
        Task ILogViewerModels.DeleteAsync() => DeleteAsync();
        Task ILogViewerModels.ConsolidateDetailsAsync(ICollection<LogFileDetails> logFileDetails) => ConsolidateDetailsAsync(logFileDetails);
    }
}
