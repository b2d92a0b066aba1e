// Stand-in for the maker's shared library: log entries, their severities and the contract of a log-format plugin.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.MediaService.Models;
using Core.Shared.Interfaces.MVVM;
using Core.Shared.Interfaces.Progress;
using Core.Shared.Utilities.Log;

namespace Core.Shared.Interfaces.Log
{
    public enum Severity
    {
        Unknown = 0,
        Debug,
        Info,
        Warning,
        Warn = Warning,
        Error,
        Fatal,
        Begin,
        End
    }

    /// <summary>
    /// One log entry. File name, originator, category and class name are kept once in the log model
    /// cache and referred to by their index.
    /// </summary>
    public interface ILogModel : INotifyPropertyChanged
    {
        int Index { get; set; }
        DateTime TimeStamp { get; }
        string FileName { get; }
        int FileNameIndex { get; }
        string Originator { get; }
        int OriginatorIndex { get; }
        string Category { get; }
        int CategoryIndex { get; }
        string ClassName { get; }
        int ClassNameIndex { get; }
        string Audience { get; }
        Severity Severity { get; }
        int ProcessId { get; }
        int ThreadId { get; }
        string Message { get; }
        bool Flagged { get; set; }
        bool IsEmpty { get; }
        IRaiseNotifyPropertyChanged RaiseNotifyPropertyChangedItf { get; }
    }

    /// <summary>
    /// Keeps each text once and hands out its index; index 0 is the empty text.
    /// </summary>
    public interface ILogModelCache
    {
        int GetIndex(string text);
        string GetText(int index);
        void Clear();
    }

    public interface ILogModelFactory
    {
        LogModel Create(int fileNameIndex, DateTime timeStamp);
    }

    /// <summary>
    /// A log-format plugin: reads the files it is compatible with and remembers them, so that a
    /// refresh returns only what was appended since.
    /// </summary>
    public interface ILogViewerModel
    {
        /// <summary>
        /// Unique per plugin instance; the Publisher of the LogFileDetails it returns.
        /// </summary>
        string Id { get; }
        string Description { get; }
        /// <summary>
        /// True when the plugin is not started with the others but on its own (StartAsync&lt;T&gt;).
        /// </summary>
        bool DelayedStart { get; }
        bool Started { get; }
        bool CanReturnActiveFiles { get; }
        bool IsFileCompatible(string fileName);
        /// <summary>
        /// Starts the plugin and reads the compatible files found in the folders.
        /// </summary>
        Task<LogFilesDetails> StartAsync(ILogModelCache logModelCache, ILogModelFactory logModelFactory, ICollection<string> folders, string tempDirectory, Action<ProgressDetails> setProgress);
        Task StopAsync();
        /// <summary>
        /// The entries appended since the last read, with the figures of the files that changed.
        /// </summary>
        Task<LogFilesDetails> RefreshAsync(Func<bool> cancel);
        /// <summary>
        /// Reads the files (a file read before: only what was appended since); with watch they are
        /// remembered for RefreshAsync.
        /// </summary>
        Task<LogFilesDetails> AddLogFilesAsync(ICollection<string> fileNames, Action<ProgressDetails> setProgress, Func<bool> cancel, bool watch);
        /// <summary>
        /// Forgets the file; its entries no longer count on the shared counter.
        /// </summary>
        Task UnwatchFileAsync(string fileName);
        /// <summary>
        /// Forgets every file.
        /// </summary>
        Task ResetAsync();
        /// <summary>
        /// Forgets every file and deletes it from disk.
        /// </summary>
        Task DeleteLogFilesAsync();
        /// <summary>
        /// Takes over the figures of its files as the caller holds them (e.g. fewer entries), and
        /// counts them so on the shared counter.
        /// </summary>
        Task ConsolidateDetailsAsync(ICollection<LogFileDetails> logFileDetails);
        Task<ICollection<string>> GetActiveLogFilesAsync();
        Result<PreviewModel> GetPreview(string fileName, Func<bool> cancel);
    }

    /// <summary>
    /// The figures of one file as read by one plugin (its Publisher); they cover every entry read from
    /// the file so far.
    /// </summary>
    public sealed class LogFileDetails
    {
        public string FileName { get; set; }
        public int FileNameIndex { get; set; }
        public int NrOfLogModels { get; set; }
        public int NrOfWarnings { get; set; }
        public int NrOfErrors { get; set; }
        public int NrOfFatals { get; set; }
        public DateTime MinimumTimeStamp { get; set; }
        public DateTime MaximumTimeStamp { get; set; }
        public string Publisher { get; set; }

        internal LogFileDetails Copy() => (LogFileDetails)MemberwiseClone();

        /// <summary>
        /// Counts one more entry of the file.
        /// </summary>
        public void Count(ILogModel logModel)
        {
            if (NrOfLogModels++ == 0 || logModel.TimeStamp < MinimumTimeStamp)
                MinimumTimeStamp = logModel.TimeStamp;
            if (NrOfLogModels == 1 || logModel.TimeStamp > MaximumTimeStamp)
                MaximumTimeStamp = logModel.TimeStamp;
            NrOfWarnings += logModel.Severity == Severity.Warning ? 1 : 0;
            NrOfErrors += logModel.Severity == Severity.Error ? 1 : 0;
            NrOfFatals += logModel.Severity == Severity.Fatal ? 1 : 0;
        }
    }

    /// <summary>
    /// The result of a read: the files' figures and the entries read. With ContainsDelta the entries
    /// are only those added since the previous read.
    /// </summary>
    public sealed class LogFilesDetails
    {
        /// <summary>
        /// A new, empty instance each time.
        /// </summary>
        public static LogFilesDetails Empty => new LogFilesDetails();

        public bool ContainsDelta { get; set; }

        public List<LogFileDetails> LogFiles { get; } = new List<LogFileDetails>();

        public IList<ILogModel> LogModels { get; } = new List<ILogModel>();

        /// <summary>
        /// Adds the other's entries; its file figures replace those of the same file and publisher.
        /// </summary>
        public void UpdateWith(LogFilesDetails other)
        {
            foreach (var logFileDetails in other.LogFiles)
            {
                LogFiles.RemoveAll(x => x.FileName == logFileDetails.FileName && x.Publisher == logFileDetails.Publisher);
                LogFiles.Add(logFileDetails);
            }

            ((List<ILogModel>)LogModels).AddRange(other.LogModels);
        }
    }
}
