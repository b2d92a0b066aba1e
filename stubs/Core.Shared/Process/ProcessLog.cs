// Stand-in for the maker's shared library: the log a running program writes about its own start and stop.
using System;
using System.Diagnostics;
using Core.Shared.Interfaces.Process;
using Core.Shared.Utilities.Dispose;

namespace Core.Shared.Interfaces.Process
{
    public interface IProcessLog
    {
        /// <summary>
        /// Writes the begin now and the end, with the time taken, when the result is disposed.
        /// </summary>
        IDisposable WriteBeginWithEnd(string text);

        void WriteInfo(string text);

        void WriteError(string text);
    }
}

namespace Core.Shared.Utilities.Process
{
    /// <summary>
    /// Writes to the trace listeners (the debug output); information only when writeInfo is set, errors always.
    /// </summary>
    public sealed class ProcessLog : IProcessLog
    {
        private readonly string name;
        private readonly bool writeInfo;

        public ProcessLog(string name, bool writeInfo)
        {
            this.name = name;
            this.writeInfo = writeInfo;
        }

        public IDisposable WriteBeginWithEnd(string text)
        {
            WriteInfo("Begin " + text);
            var stopwatch = Stopwatch.StartNew();
            return new DisposableAction(() => WriteInfo($"End {text} ({stopwatch.ElapsedMilliseconds} ms)"));
        }

        public void WriteInfo(string text)
        {
            if (writeInfo)
                Write("Info", text);
        }

        public void WriteError(string text) => Write("Error", text);

        private void Write(string kind, string text) => Trace.WriteLine($"{DateTime.Now:O}\t{name}\t{kind}\t{text}");
    }
}
