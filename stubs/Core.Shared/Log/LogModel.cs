// Stand-in for the maker's shared library: log entries, the cache of their texts and the logging settings.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.MVVM;
using Core.Shared.Utilities.Dispose;

namespace Core.Shared.Utilities.Log
{
    public class LogModel : Empty, ILogModel, IRaiseNotifyPropertyChanged
    {
        public LogModel()
        {
        }

        public LogModel(int fileNameIndex, DateTime timeStamp)
        {
            FileNameIndex = fileNameIndex;
            TimeStamp = timeStamp;
        }

        /// <summary>
        /// Where every entry looks up its file name, originator, category and class name.
        /// </summary>
        public static ILogModelCache LogModelCache { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Index { get; set; }
        public DateTime TimeStamp { get; }
        public int FileNameIndex { get; }
        public string FileName => Text(FileNameIndex);
        public int OriginatorIndex { get; set; }
        public string Originator => Text(OriginatorIndex);
        public int CategoryIndex { get; set; }
        public string Category => Text(CategoryIndex);
        public int ClassNameIndex { get; set; }
        public string ClassName => Text(ClassNameIndex);
        public string Audience { get; set; } = string.Empty;
        public Severity Severity { get; set; }
        public int ProcessId { get; set; }
        public int ThreadId { get; set; }
        public string Message { get; private set; } = string.Empty;
        public bool Flagged { get; set; }

        public IRaiseNotifyPropertyChanged RaiseNotifyPropertyChangedItf => this;

        /// <summary>
        /// Adds a line to the message.
        /// </summary>
        public void AppendMessage(string text) => Message = Message.Length == 0 ? text : Message + Environment.NewLine + text;

        public void RaisePropertyChangedEvent(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private static string Text(int index) => LogModelCache?.GetText(index) ?? string.Empty;
    }

    /// <summary>
    /// Texts by index, held in memory.
    /// </summary>
    public sealed class DummyIndexedFileCache
    {
        private readonly List<string> texts = new List<string>();

        /// <summary>
        /// Stores the text and returns its index.
        /// </summary>
        public int Add(string text)
        {
            texts.Add(text);
            return texts.Count - 1;
        }

        public string this[int index] => index >= 0 && index < texts.Count ? texts[index] : string.Empty;

        public void Clear() => texts.Clear();
    }

    public sealed class LogModelCache : ILogModelCache
    {
        private readonly Dictionary<string, int> indexes = new Dictionary<string, int>();
        private readonly DummyIndexedFileCache texts;

        /// <summary>
        /// The cache is cleared when the dispose stack unwinds.
        /// </summary>
        public LogModelCache(IDisposeStack disposeStack, DummyIndexedFileCache indexedFileCache)
        {
            texts = indexedFileCache;
            Clear();
            disposeStack.Push(new DisposableAction(Clear));
        }

        public int GetIndex(string text)
        {
            text ??= string.Empty;
            lock (indexes)
            {
                if (!indexes.TryGetValue(text, out var index))
                    indexes.Add(text, index = texts.Add(text));

                return index;
            }
        }

        public string GetText(int index)
        {
            lock (indexes)
            {
                return texts[index];
            }
        }

        /// <summary>
        /// Forgets every text but the empty one, which keeps index 0.
        /// </summary>
        public void Clear()
        {
            lock (indexes)
            {
                indexes.Clear();
                texts.Clear();
                indexes.Add(string.Empty, texts.Add(string.Empty));
            }
        }
    }

    public sealed class LogModelFactory : ILogModelFactory
    {
        public LogModel Create(int fileNameIndex, DateTime timeStamp) => new LogModel(fileNameIndex, timeStamp);
    }

    public sealed class LoggingConfigurationModel
    {
        /// <summary>
        /// Longer fields of a log entry are cut to this many characters.
        /// </summary>
        public int MaxColumnSize { get; set; } = 4096;

        /// <summary>
        /// Keeps the clock time of a time stamp as written, ignoring its offset.
        /// </summary>
        public bool IgnoreTimeZone { get; set; }
    }
}
