/*
 * Gives each log viewer test a fresh temporary folder, a list that collects posted user messages,
 * and a log model cache that is also set as LogModel's static cache. The constructor builds all of
 * this, and Dispose tears it down: first everything registered on Stack, then the folder and its
 * files. Tests write tab-separated entries with Line and WriteFile. They then call
 * CreateLogViewerModels to join a normal and a debug viewer model into one LogViewerModels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.Process;
using Core.Shared.Interfaces.UserMessageService;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Generics;
using Core.Shared.Utilities.Global;
using Core.Shared.Utilities.Log;
using Core.Tools.LogViewer;
using Core.Tools.LogViewer.Models;
using Xunit;

// The log model cache and the user messages are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tools.LogViewer.Tests
{
    /// <summary>
    /// A temporary folder for log files, the posted user messages, and the models joined as
    /// StageCreateModel joins them.
    /// </summary>
    public abstract class LogTestBase : IDisposable
    {
        protected LogTestBase()
        {
            // The folder is created before any file is written, and CreateDirectory also succeeds
            // if the folder already exists.
            Directory.CreateDirectory(Folder);
            GlobalShortcut.LocalUserMessages.Posted.Associate(Stack, Messages.Add);
            LogModelCache = new LogModelCache(Stack, new DummyIndexedFileCache());
            // LogModel.LogModelCache is static, so each new test instance replaces the cache that
            // the previous instance set.
            LogModel.LogModelCache = LogModelCache;
        }

        protected DisposeStack Stack { get; } = new DisposeStack();
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each test instance gets its own
        /// folder name.
        /// </summary>
        protected string Folder { get; } = Path.Combine(Path.GetTempPath(), "LogViewerTests" + Guid.NewGuid().ToString("N"));
        protected List<UserMessage> Messages { get; } = new List<UserMessage>();
        protected ILogModelCache LogModelCache { get; }
        protected ILogModelFactory LogModelFactory { get; } = new LogModelFactory();
        protected CompositeCounter Counter { get; } = new CompositeCounter { Limit = 1000 };

        public void Dispose()
        {
            Stack.Dispose();
            // The second argument makes the delete recursive, so it removes every file that
            // WriteFile wrote.
            Directory.Delete(Folder, true);
        }

        /// <summary>
        /// One entry in the format LogViewerModel reads.
        /// </summary>
        protected static string Line(string timeStamp, string severity, string message)
            => $"{timeStamp}\tService\tNetwork\tConnector\tUser\t{severity}\t12\t7\t{message}";

        protected string WriteFile(string name, params string[] lines)
        {
            var fileName = Path.Combine(Folder, name);
            // Each line gets a trailing "\n", including the last one, and passing no lines writes
            // an empty file.
            File.WriteAllText(fileName, string.Concat(lines.Select(x => x + "\n")));
            return fileName;
        }

        protected LogViewerModels CreateLogViewerModels(out LogViewerModel logViewerModel, out DebugLogViewerModel debugLogViewerModel)
        {
            logViewerModel = new LogViewerModel(Stack, Constants.Primary, Counter, 100, false);
            debugLogViewerModel = new DebugLogViewerModel(Stack, Constants.Primary, Counter, new DebugMonitor(Stack), 100, false);
            return new LogViewerModels(Stack, Constants.Primary, LogModelCache, LogModelFactory, new ILogViewerModel[] { logViewerModel, debugLogViewerModel });
        }
    }
}
