/*
 * Contract for a set of log sources. Starting, refreshing and adding files each return
 * LogFilesDetails. Starting takes either folders, a temp directory and a progress callback, or
 * just a temp directory for one ILogViewerModel type T, and each form has a matching StopAsync
 * overload. Refresh and add accept a Func<bool> cancel callback.
 */
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.Progress;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Tools.LogViewer.Interfaces
{
    public interface ILogViewerModels
    {
        string[] Plugins { get; }
        Task<LogFilesDetails> StartAsync(ICollection<string> folders, string tempDirectory, Action<ProgressDetails> setProgress);
        Task<LogFilesDetails> StartAsync<T>(string tempDirectory) where T : ILogViewerModel;
        Task StopAsync();
        Task StopAsync<T>() where T : ILogViewerModel;
        Task<LogFilesDetails> RefreshAsync(Func<bool> cancel);
        Task ResetAsync();
        Task<LogFilesDetails> AddLogFilesAsync(ICollection<string> fileNames, Action<ProgressDetails> setProgress, Func<bool> cancel);
        Task UnwatchFileAsync(String fileName);
        Task DeleteAsync();
        Task ConsolidateDetailsAsync(ICollection<LogFileDetails> allLogFileDetails);
    }
}
