// Stand-in for the maker's shared library: the plugin that reads tab-separated log files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.MediaService.Models;
using Core.Shared.Interfaces.Progress;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Translations;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Generics;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.Lambdas;

namespace Core.Shared.Utilities.Log
{
    /// <summary>
    /// Reads log files of one entry a line, nine tab-separated fields: time stamp (ISO 8601, offset
    /// optional), originator, category, class name, audience, severity, process id, thread id and
    /// message. A line that does not start with a time stamp continues the previous message. Each
    /// entry read counts on the shared counter until its file is forgotten.
    /// </summary>
    public class LogViewerModel : ILogViewerModel
    {
        private const int PreviewLines = 50;
        private static readonly string[] TimeStampFormats = { "yyyy-MM-dd'T'HH:mm:ss.FFFFFFFK", "yyyy-MM-dd'T'HH:mm:ssK" };
        private readonly Dictionary<string, WatchedFile> files = new Dictionary<string, WatchedFile>(StringComparer.OrdinalIgnoreCase);
        private protected ILogModelCache logModelCache;
        private protected ILogModelFactory logModelFactory;
        private bool limitReported;

        public LogViewerModel(IDisposeStack disposeStack, string id, CompositeCounter activeLogModelsCounter, int maxColumnSize, bool ignoreTimeZone)
        {
            Id = id + "." + GetType().Name;
            Counter = activeLogModelsCounter;
            MaxColumnSize = maxColumnSize;
            IgnoreTimeZone = ignoreTimeZone;
            disposeStack.Push(new DisposableAction(OnDispose));
        }

        public string Id { get; }
        public virtual string Description => Strings.string_LogFiles;
        public virtual bool DelayedStart => false;
        public bool Started { get; protected set; }
        public virtual bool CanReturnActiveFiles => true;
        private CompositeCounter Counter { get; }
        private int MaxColumnSize { get; }
        private bool IgnoreTimeZone { get; }
        private ILogModelCache LogModelCache => logModelCache ?? LogModel.LogModelCache;
        private ILogModelFactory LogModelFactory => logModelFactory ??= new LogModelFactory();

        /// <summary>
        /// A file is compatible when its first non-empty line is an entry.
        /// </summary>
        public virtual bool IsFileCompatible(string fileName)
        {
            try
            {
                using var reader = new StreamReader(Open(fileName));
                string line;
                while ((line = reader.ReadLine()) != null && line.Trim().Length == 0)
                {
                }

                return line != null && TryParse(line, out _, out _);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public virtual Task<LogFilesDetails> StartAsync(ILogModelCache logModelCache, ILogModelFactory logModelFactory, ICollection<string> folders, string tempDirectory, Action<ProgressDetails> setProgress)
        {
            this.logModelCache = logModelCache;
            this.logModelFactory = logModelFactory;
            Started = true;
            var fileNames = folders.Where(Directory.Exists).SelectMany(Directory.GetFiles).Where(IsFileCompatible).ToList();
            return AddLogFilesAsync(fileNames, setProgress, FunctionPresets.NoStop, true);
        }

        public virtual Task StopAsync()
        {
            Started = false;
            return Task.CompletedTask;
        }

        public virtual Task<LogFilesDetails> RefreshAsync(Func<bool> cancel)
            => Task.Run(() => Read(GetFileNames(), ReadAppendedText, ActionPresets.NoProgress, cancel, true, true));

        /// <summary>
        /// Without watch the files are read from the start and neither remembered nor counted.
        /// </summary>
        public Task<LogFilesDetails> AddLogFilesAsync(ICollection<string> fileNames, Action<ProgressDetails> setProgress, Func<bool> cancel, bool watch)
            => Task.Run(() => Read(fileNames, ReadAppendedText, setProgress, cancel, watch, false));

        public Task UnwatchFileAsync(string fileName)
        {
            lock (files)
            {
                if (files.Remove(fileName, out var file))
                    Counter.Decrement(file.Details.NrOfLogModels);
                limitReported = false;
            }

            return Task.CompletedTask;
        }

        public virtual Task ResetAsync()
        {
            Forget();
            return Task.CompletedTask;
        }

        public virtual Task DeleteLogFilesAsync()
        {
            foreach (var fileName in Forget())
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception x) when (x is IOException || x is UnauthorizedAccessException)
                {
                }
            }

            return Task.CompletedTask;
        }

        public Task ConsolidateDetailsAsync(ICollection<LogFileDetails> logFileDetails)
        {
            lock (files)
            {
                foreach (var details in logFileDetails)
                {
                    if (!files.TryGetValue(details.FileName, out var file))
                        continue;

                    Counter.Decrement(file.Details.NrOfLogModels - details.NrOfLogModels);
                    file.Details = details.Copy();
                }
            }

            return Task.CompletedTask;
        }

        public Task<ICollection<string>> GetActiveLogFilesAsync() => Task.FromResult<ICollection<string>>(GetFileNames());

        /// <summary>
        /// The first lines of the file as they are written.
        /// </summary>
        public virtual Result<PreviewModel> GetPreview(string fileName, Func<bool> cancel)
        {
            try
            {
                var lines = new List<string>();
                using var reader = new StreamReader(Open(fileName));
                string line;
                while (lines.Count < PreviewLines && !cancel() && (line = reader.ReadLine()) != null)
                    lines.Add(line);

                if (cancel())
                    return Result.Failed(Strings.string_Cancelled);

                return Result.OK(new PreviewModel { FileName = fileName, Text = string.Join(Environment.NewLine, lines) });
            }
            catch (Exception x)
            {
                return Result.Failed(x.Message);
            }
        }

        protected virtual void OnDispose() => Forget();

        /// <summary>
        /// Reads the new text of each file (files read before are taken up where they were left) into
        /// entries. With delta only files with new entries are reported.
        /// </summary>
        private protected LogFilesDetails Read(ICollection<string> fileNames, Func<WatchedFile, string> readText, Action<ProgressDetails> setProgress, Func<bool> cancel, bool watch, bool delta)
        {
            var result = new LogFilesDetails { ContainsDelta = delta };
            var cutOff = new List<string>();
            var done = 0;
            foreach (var fileName in fileNames.TakeWhile(_ => !cancel()))
            {
                lock (files)
                {
                    if (!watch || !files.TryGetValue(fileName, out var file))
                        file = new WatchedFile { Details = new LogFileDetails { FileName = fileName, Publisher = Id } };

                    var before = file.Details.NrOfLogModels;
                    if (!AddEntries(file, readText(file), result.LogModels, watch))
                        cutOff.Add(fileName);
                    if (watch)
                        files[fileName] = file;
                    if (!delta || file.Details.NrOfLogModels != before)
                        result.LogFiles.Add(file.Details.Copy());
                }

                setProgress(new ProgressDetails { Percentage = 100.0 * ++done / fileNames.Count });
            }

            if (cutOff.Any() && !limitReported)
            {
                limitReported = true;
                GlobalShortcut.LocalUserMessages.PostInformationalWithConfirmation((Participants.Me, nameof(Strings.string_Title_LogViewer), Strings.string_LimitReached.FormatInvariant(Counter.Limit)), cutOff.ToArray());
            }

            return result;
        }

        /// <summary>
        /// Turns the text into entries; false when the counter's limit stopped it.
        /// </summary>
        private bool AddEntries(WatchedFile file, string text, IList<ILogModel> logModels, bool count)
        {
            // The cache may have been cleared since the file was first read.
            file.Details.FileNameIndex = LogModelCache.GetIndex(file.Details.FileName);
            foreach (var line in text.Split('\n').Select(x => x.TrimEnd('\r')).Where(x => x.Length > 0))
            {
                if (!TryParse(line, out var fields, out var timeStamp))
                {
                    if (file.Last != null)
                    {
                        var room = MaxColumnSize - file.Last.Message.Length - Environment.NewLine.Length;
                        if (room > 0)
                            file.Last.AppendMessage(Cut(line, room));
                        file.Last.RaisePropertyChangedEvent(nameof(ILogModel.Message));
                    }

                    continue;
                }

                if (count && !Counter.TryIncrement())
                {
                    file.Last = null;
                    return false;
                }

                var logModel = LogModelFactory.Create(file.Details.FileNameIndex, timeStamp);
                logModel.OriginatorIndex = LogModelCache.GetIndex(Cut(fields[1], MaxColumnSize));
                logModel.CategoryIndex = LogModelCache.GetIndex(Cut(fields[2], MaxColumnSize));
                logModel.ClassNameIndex = LogModelCache.GetIndex(Cut(fields[3], MaxColumnSize));
                logModel.Audience = Cut(fields[4], MaxColumnSize);
                logModel.Severity = Enum.TryParse<Severity>(fields[5], true, out var severity) ? severity : Severity.Unknown;
                logModel.ProcessId = int.TryParse(fields[6], out var processId) ? processId : 0;
                logModel.ThreadId = int.TryParse(fields[7], out var threadId) ? threadId : 0;
                logModel.AppendMessage(Cut(fields[8], MaxColumnSize));
                file.Details.Count(logModel);
                file.Last = logModel;
                logModels.Add(logModel);
            }

            return true;
        }

        /// <summary>
        /// The text appended since the last read, up to its last line end, where the next read goes
        /// on: a line still being written is read once it is complete. The first read takes the whole
        /// file, a last line without a line end too. A file that cannot be read has none.
        /// </summary>
        private static string ReadAppendedText(WatchedFile file)
        {
            try
            {
                using var stream = Open(file.Details.FileName);
                var start = stream.Position = Math.Min(file.Offset, stream.Length);
                var bytes = new byte[stream.Length - start];
                var read = stream.ReadAtLeast(bytes, bytes.Length, false);
                var length = start == 0 ? read : bytes.AsSpan(0, read).LastIndexOf((byte)'\n') + 1;
                file.Offset = start + length;
                using var reader = new StreamReader(new MemoryStream(bytes, 0, length), Encoding.UTF8, true);
                return reader.ReadToEnd();
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        private bool TryParse(string line, out string[] fields, out DateTime timeStamp)
        {
            fields = line.Split('\t', 9);
            timeStamp = default;
            if (fields.Length < 9 || !DateTimeOffset.TryParseExact(fields[0], TimeStampFormats, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var value))
                return false;

            timeStamp = IgnoreTimeZone ? value.DateTime : value.LocalDateTime;
            return true;
        }

        private static string Cut(string text, int length) => text.Length > length ? text.Substring(0, length) : text;

        private static FileStream Open(string fileName) => new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);

        private List<string> GetFileNames()
        {
            lock (files)
            {
                return files.Keys.ToList();
            }
        }

        private List<string> Forget()
        {
            lock (files)
            {
                var fileNames = files.Keys.ToList();
                Counter.Decrement(files.Values.Sum(x => x.Details.NrOfLogModels));
                files.Clear();
                limitReported = false;
                return fileNames;
            }
        }

        private protected sealed class WatchedFile
        {
            public LogFileDetails Details;
            public long Offset;
            public LogModel Last;
        }
    }
}
