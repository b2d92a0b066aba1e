// Stand-in for the maker's shared library: capture of the system's debug output as log entries.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Dispose;
using Core.Shared.Interfaces.Generics;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.MediaService.Models;
using Core.Shared.Interfaces.Notifications;
using Core.Shared.Interfaces.Process;
using Core.Shared.Interfaces.Progress;
using Core.Shared.Translations;
using Core.Shared.Utilities.Dispose;
using Core.Shared.Utilities.Generics;
using Core.Shared.Utilities.Lambdas;
using Core.Shared.Utilities.Notifications;

namespace Core.Shared.Interfaces.Process
{
    /// <summary>
    /// Reads the debug output of the processes of this session (Windows: the DBWIN buffer and its
    /// events). Start and Stop are counted: the first Start begins reading, the last Stop ends it.
    /// </summary>
    public sealed class DebugMonitor : IDisposable
    {
        private const int BufferSize = 4096;
        private readonly Notification<(int ProcessId, string Text)> output = new Notification<(int ProcessId, string Text)>(nameof(Output));
        private readonly object gate = new object();
        private int users;
        private ManualResetEvent stop;

        public DebugMonitor(IDisposeStack disposeStack)
        {
            disposeStack.Push(this);
        }

        /// <summary>
        /// Raised on the monitor's own thread for each piece of output.
        /// </summary>
        public INotification<(int ProcessId, string Text)> Output => output;

        public Result Start()
        {
            lock (gate)
            {
                if (users > 0)
                {
                    users++;
                    return Result.OK();
                }

                if (!OperatingSystem.IsWindows())
                    return Result.Failed(Strings.string_DebugOutputNeedsWindows);

                try
                {
                    var bufferReady = new EventWaitHandle(false, EventResetMode.AutoReset, "DBWIN_BUFFER_READY", out var createdNew);
                    if (!createdNew)
                    {
                        bufferReady.Dispose();
                        return Result.Failed(Strings.string_DebugOutputInUse);
                    }

                    var dataReady = new EventWaitHandle(false, EventResetMode.AutoReset, "DBWIN_DATA_READY");
                    var buffer = MemoryMappedFile.CreateOrOpen("DBWIN_BUFFER", BufferSize);
                    stop = new ManualResetEvent(false);
                    new Thread(() => ReadOutput(bufferReady, dataReady, buffer, stop)) { IsBackground = true, Name = nameof(DebugMonitor) }.Start();
                }
                catch (Exception x)
                {
                    return Result.Failed(x.Message);
                }

                users = 1;
                return Result.OK();
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                if (users > 0 && --users == 0)
                    stop.Set();
            }
        }

        public void Dispose()
        {
            lock (gate)
            {
                if (users > 0)
                    stop.Set();
                users = 0;
            }
        }

        private void ReadOutput(EventWaitHandle bufferReady, EventWaitHandle dataReady, MemoryMappedFile buffer, ManualResetEvent stopped)
        {
            using (bufferReady)
            using (dataReady)
            using (buffer)
            using (stopped)
            using (var view = buffer.CreateViewAccessor(0, BufferSize, MemoryMappedFileAccess.Read))
            {
                var bytes = new byte[BufferSize - sizeof(int)];
                bufferReady.Set();
                while (WaitHandle.WaitAny(new WaitHandle[] { dataReady, stopped }) == 0)
                {
                    var processId = view.ReadInt32(0);
                    view.ReadArray(sizeof(int), bytes, 0, bytes.Length);
                    var length = Array.IndexOf(bytes, (byte)0);
                    var text = Encoding.UTF8.GetString(bytes, 0, length < 0 ? bytes.Length : length);
                    bufferReady.Set();
                    output.Raise((processId, text.TrimEnd('\r', '\n')));
                }
            }
        }
    }
}

namespace Core.Shared.Utilities.Log
{
    /// <summary>
    /// Entries from the debug monitor while started (severity Debug, originator the process name),
    /// as one pseudo file; started on its own (DelayedStart).
    /// </summary>
    public sealed class DebugLogViewerModel : LogViewerModel
    {
        private readonly ConcurrentQueue<string> pending = new ConcurrentQueue<string>();
        private readonly DebugMonitor debugMonitor;
        private DisposeStack capture;

        public DebugLogViewerModel(IDisposeStack disposeStack, string id, CompositeCounter activeLogModelsCounter, DebugMonitor debugMonitor, int maxColumnSize, bool ignoreTimeZone)
            : base(disposeStack, id, activeLogModelsCounter, maxColumnSize, ignoreTimeZone)
        {
            this.debugMonitor = debugMonitor;
        }

        public override string Description => Strings.string_DebugOutput;
        public override bool DelayedStart => true;
        public override bool CanReturnActiveFiles => false;

        public override bool IsFileCompatible(string fileName) => false;

        /// <summary>
        /// When the system offers no debug output, the start fails with the reason and the model stays stopped.
        /// </summary>
        public override Task<LogFilesDetails> StartAsync(ILogModelCache logModelCache, ILogModelFactory logModelFactory, ICollection<string> folders, string tempDirectory, Action<ProgressDetails> setProgress)
        {
            this.logModelCache = logModelCache;
            this.logModelFactory = logModelFactory;
            if (Started)
                return Task.FromResult(LogFilesDetails.Empty);

            var result = debugMonitor.Start();
            if (!result.Succeeded)
                return Task.FromException<LogFilesDetails>(new InvalidOperationException(result.Message));

            capture = new DisposeStack();
            debugMonitor.Output.Associate(capture, x => pending.Enqueue(ToLine(x.ProcessId, x.Text)));
            capture.Push(new DisposableAction(debugMonitor.Stop));
            Started = true;
            return Task.FromResult(LogFilesDetails.Empty);
        }

        public override Task StopAsync()
        {
            capture?.Dispose();
            capture = null;
            Started = false;
            return Task.CompletedTask;
        }

        public override Task<LogFilesDetails> RefreshAsync(Func<bool> cancel)
            => Task.FromResult(Read(new[] { Strings.string_DebugOutput }, _ => TakePending(), ActionPresets.NoProgress, cancel, true, true));

        public override Task ResetAsync()
        {
            pending.Clear();
            return base.ResetAsync();
        }

        public override Task DeleteLogFilesAsync() => ResetAsync();

        public override Result<PreviewModel> GetPreview(string fileName, Func<bool> cancel) => Result.Failed(Strings.string_NoCompatiblePlugin.FormatInvariant(fileName));

        protected override void OnDispose()
        {
            StopAsync();
            base.OnDispose();
        }

        /// <summary>
        /// The output in the format the base class reads.
        /// </summary>
        private static string ToLine(int processId, string text)
        {
            string processName;
            try
            {
                processName = System.Diagnostics.Process.GetProcessById(processId).ProcessName;
            }
            catch (Exception)
            {
                processName = processId.ToString();
            }

            return $"{DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture)}\t{processName}\t\t\t\t{Severity.Debug}\t{processId}\t0\t{text}";
        }

        private string TakePending()
        {
            var text = new StringBuilder();
            while (pending.TryDequeue(out var line))
                text.Append(line).Append('\n');

            return text.ToString();
        }
    }
}
