/*
 * Tests loading log files end to end through the ILogViewerModels built by the base class,
 * checking parsing, counts, refresh, unwatching, the entry limit, previews, the active-files
 * repository and the debug output start. Each test writes files into Folder, awaits the models,
 * then checks the returned LogFilesDetails together with the base class's Counter and the user
 * messages collected in Messages. xUnit creates a new instance for each test, so every test starts
 * with freshly started models and an empty counter.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Log;
using Core.Shared.Interfaces.MediaService;
using Core.Shared.Translations;
using Core.Shared.Utilities.Lambdas;
using Core.Shared.Utilities.Log;
using Core.Tools.LogViewer.Interfaces;
using Core.Tools.LogViewer.Models;
using Xunit;

namespace Core.Tools.LogViewer.Tests
{
    public sealed class FileLoadingTests : LogTestBase
    {
        private readonly ILogViewerModels models;
        private readonly LogViewerModel logViewerModel;
        private readonly DebugLogViewerModel debugLogViewerModel;

        public FileLoadingTests()
        {
            // The out arguments keep the concrete file and debug models, which later tests compare
            // against or start directly.
            models = CreateLogViewerModels(out logViewerModel, out debugLogViewerModel);
            // A constructor cannot await, so Wait blocks until the models have started with no
            // files; every test then adds its own files.
            models.StartAsync(Array.Empty<string>(), Folder, ActionPresets.NoProgress).Wait();
        }

        /// <summary>
        /// Adds files with no progress reporting and no stop request, so the whole load always
        /// runs.
        /// </summary>
        private Task<LogFilesDetails> AddAsync(params string[] fileNames) => models.AddLogFilesAsync(fileNames, ActionPresets.NoProgress, FunctionPresets.NoStop);

        [Fact]
        public async Task TwoFilesGiveTheirEntriesAndCounts()
        {
            // The first file holds one entry each of Info, Warning and Error, and the second holds
            // Fatal and Warn, giving the counts checked below.
            var first = WriteFile("first.log", Line("2026-12-01T10:00:00.100", "Info", "started"), Line("2026-12-01T10:00:01.000", "Warning", "slow"), Line("2026-12-01T10:00:02.000", "Error", "failed"));
            var second = WriteFile("second.log", Line("2026-12-01T11:00:00.000", "Fatal", "crashed"), Line("2026-12-01T11:00:01.000", "Warn", "retry"));

            var result = await AddAsync(first, second);

            // An initial add is not a delta; only a refresh returns appended entries.
            Assert.False(result.ContainsDelta);
            // Entries come back in file order and then line order within each file.
            Assert.Equal(new[] { "started", "slow", "failed", "crashed", "retry" }, result.LogModels.Select(x => x.Message));
            var details = result.LogFiles.Single(x => x.FileName == first);
            // Three entries with one Warning and one Error give (3, 1, 1, 0).
            Assert.Equal((3, 1, 1, 0), (details.NrOfLogModels, details.NrOfWarnings, details.NrOfErrors, details.NrOfFatals));
            Assert.Equal((new DateTime(2026, 12, 1, 10, 0, 0, 100), new DateTime(2026, 12, 1, 10, 0, 2)), (details.MinimumTimeStamp, details.MaximumTimeStamp));
            details = result.LogFiles.Single(x => x.FileName == second);
            // "Warn" counts as a warning just as "Warning" does, so the second file gives (2, 1,
            // 0, 1).
            Assert.Equal((2, 1, 0, 1), (details.NrOfLogModels, details.NrOfWarnings, details.NrOfErrors, details.NrOfFatals));
            Assert.Equal(logViewerModel.Id, details.Publisher);
            Assert.Equal(second, result.LogModels.Last().FileName);
            // The counter holds the total across both files: 3 + 2 = 5.
            Assert.Equal(5, Counter.Count);
            Assert.Empty(Messages);
        }

        [Fact]
        public async Task LineWithoutTimeStampContinuesTheMessage()
        {
            var fileName = WriteFile("stack.log", Line("2026-12-01T10:00:00", "Error", "boom"), "   at Run()");

            var result = await AddAsync(fileName);

            // A line with no time stamp is appended to the previous entry's message with
            // Environment.NewLine instead of starting a new entry.
            Assert.Equal("boom" + Environment.NewLine + "   at Run()", result.LogModels.Single().Message);
        }

        [Theory]
        [InlineData("missing", nameof(Strings.string_FileNotExist))]
        [InlineData("empty", nameof(Strings.string_FileIsEmpty))]
        [InlineData("zeros", nameof(Strings.string_FileIsEmpty))]
        public async Task InvalidFilesAreReportedAndSkipped(string kind, string key)
        {
            var fileName = Path.Combine(Folder, kind);
            // A file named "missing" is never written, "empty" gets 0 bytes and "zeros" gets 20
            // zero bytes; the test expects "zeros" to be reported as empty, the same as the 0-byte
            // file.
            if (kind != "missing")
                File.WriteAllBytes(fileName, new byte[kind == "empty" ? 0 : 20]);

            var result = await AddAsync(fileName);

            Assert.Empty(result.LogModels);
            // Exactly one message is posted; it holds the looked-up reason text and the file name.
            Assert.Contains(Strings.Lookup(key), Messages.Single().Text);
            Assert.Contains(fileName, Messages.Single().Text);
        }

        [Fact]
        public async Task FileNoPluginReadsIsReported()
        {
            var fileName = WriteFile("notes.txt", "just some text");

            var result = await AddAsync(fileName);

            // A file that no plugin reads gets no LogFiles entry at all, not an entry with zero
            // counts.
            Assert.Empty(result.LogFiles);
            Assert.Contains(Strings.string_NoPluginFound, Messages.Single().Text);
        }

        [Fact]
        public async Task RefreshReturnsOnlyAppendedEntries()
        {
            var fileName = WriteFile("live.log", Line("2026-12-01T10:00:00", "Info", "one"));
            await AddAsync(fileName);
            // Each appended line ends with "\n", so both lines are complete when the refresh reads
            // them.
            File.AppendAllText(fileName, Line("2026-12-01T10:00:05", "Error", "two") + "\n" + Line("2026-12-01T10:00:06", "Info", "three") + "\n");

            var result = await models.RefreshAsync(FunctionPresets.NoStop);
            var nothingNew = await models.RefreshAsync(FunctionPresets.NoStop);

            Assert.True(result.ContainsDelta);
            Assert.Equal(new[] { "two", "three" }, result.LogModels.Select(x => x.Message));
            // NrOfLogModels is the file's running total (1 original + 2 appended = 3), while
            // LogModels holds only the two new entries.
            Assert.Equal((3, 1), (result.LogFiles.Single().NrOfLogModels, result.LogFiles.Single().NrOfErrors));
            Assert.Empty(nothingNew.LogModels);
            // A refresh that finds nothing new lists no files, so files that have not changed are
            // left out of the result.
            Assert.Empty(nothingNew.LogFiles);
        }

        [Fact]
        public async Task LineWrittenInTwoPartsArrivesAsOneEntry()
        {
            var fileName = WriteFile("half.log", Line("2026-12-01T10:00:00", "Info", "one"));
            await AddAsync(fileName);
            var line = Line("2026-12-01T10:00:05", "Info", "Hello world");

            // Writes everything except the last eight characters, with no newline, so the first
            // refresh sees an unfinished line.
            File.AppendAllText(fileName, line[..^8]);
            var firstPart = await models.RefreshAsync(FunctionPresets.NoStop);
            File.AppendAllText(fileName, line[^8..] + "\n");
            var secondPart = await models.RefreshAsync(FunctionPresets.NoStop);

            // An unterminated line is held back and returned only once the rest of it and its
            // newline have arrived.
            Assert.Empty(firstPart.LogModels);
            Assert.Equal("Hello world", secondPart.LogModels.Single().Message);
        }

        [Fact]
        public async Task UnwatchedFileIsNoLongerRefreshedNorCounted()
        {
            var fileName = WriteFile("gone.log", Line("2026-12-01T10:00:00", "Info", "one"));
            await AddAsync(fileName);

            await models.UnwatchFileAsync(fileName);
            File.AppendAllText(fileName, Line("2026-12-01T10:00:05", "Info", "two") + "\n");

            Assert.Empty((await models.RefreshAsync(FunctionPresets.NoStop)).LogModels);
            // Unwatching also removes the file's one entry from the counter, not just future
            // refreshes.
            Assert.Equal(0, Counter.Count);
        }

        [Fact]
        public async Task CounterLimitCapsTheEntries()
        {
            // With a limit of 2, the third line of the file is dropped and a single message naming
            // the file is posted.
            Counter.Limit = 2;
            var fileName = WriteFile("big.log", Line("2026-12-01T10:00:00", "Info", "1"), Line("2026-12-01T10:00:01", "Info", "2"), Line("2026-12-01T10:00:02", "Info", "3"));

            var result = await AddAsync(fileName);

            Assert.Equal(2, result.LogModels.Count);
            Assert.Contains(fileName, Messages.Single().Text);
        }

        [Fact]
        public async Task PreviewShowsTheFirstLines()
        {
            var fileName = WriteFile("preview.log", Line("2026-12-01T10:00:00", "Info", "hello"), "  continued");
            var other = WriteFile("other.txt", "plain text");
            var previewProvider = (IPreviewProvider)models;

            var preview = await previewProvider.GetPreviewForAsync(fileName, FunctionPresets.NoStop);
            var noPreview = await previewProvider.GetPreviewForAsync(other, FunctionPresets.NoStop);

            // The preview holds the raw first lines joined with Environment.NewLine, including the
            // continuation line, and does not parse them into entries.
            Assert.Equal(Line("2026-12-01T10:00:00", "Info", "hello") + Environment.NewLine + "  continued", preview.Value.Text);
            // For a file no plugin reads, the preview fails with string_NoCompatiblePlugin
            // formatted with the file name.
            Assert.Equal(Strings.string_NoCompatiblePlugin.FormatInvariant(other), noPreview.Message);
        }

        [Fact]
        public async Task ActiveFilesRepositoryListsTheWatchedFiles()
        {
            var fileName = WriteFile("active.log", Line("2026-12-01T10:00:00", "Info", "one"));
            await AddAsync(fileName);
            IFileRepository repository = new ActiveFilesRepository(new ILogViewerModel[] { logViewerModel });

            // Asking for RootPath lists the watched files of the given models; asking for a real
            // folder gives an empty list.
            var files = await repository.GetFilesAsync(ActiveFilesRepository.RootPath);
            var elsewhere = await repository.GetFilesAsync(Folder);

            Assert.Equal(fileName, files.Value.Single().FullName);
            Assert.Empty(elsewhere.Value);
        }

        [Fact]
        public async Task DebugOutputFailsToStartWhereTheSystemOffersNone()
        {
            // On Windows the test returns at once, so this check runs only on other systems.
            if (OperatingSystem.IsWindows())
                return;

            var exception = await Assert.ThrowsAsync<InvalidOperationException>(() => models.StartAsync<DebugLogViewerModel>(Folder));

            Assert.Equal(Strings.string_DebugOutputNeedsWindows, exception.Message);
            // A failed start leaves the debug model not started.
            Assert.False(debugLogViewerModel.Started);
        }
    }
}
