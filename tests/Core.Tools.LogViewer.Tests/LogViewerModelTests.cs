using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Core.Shared.Interfaces.Log;
using Core.Shared.Utilities.Lambdas;
using Core.Shared.Utilities.Log;
using Xunit;

namespace Core.Tools.LogViewer.Tests
{
    /// <summary>
    /// The reading rules of the tab-separated log files.
    /// </summary>
    public sealed class LogViewerModelTests : LogTestBase
    {
        private LogViewerModel Create(int maxColumnSize = 100, bool ignoreTimeZone = false)
        {
            var logViewerModel = new LogViewerModel(Stack, Constants.Primary, Counter, maxColumnSize, ignoreTimeZone);
            logViewerModel.StartAsync(LogModelCache, LogModelFactory, Array.Empty<string>(), Folder, ActionPresets.NoProgress).Wait();
            return logViewerModel;
        }

        private static async Task<IList<ILogModel>> ReadAsync(LogViewerModel logViewerModel, string fileName)
            => (await logViewerModel.AddLogFilesAsync(new[] { fileName }, ActionPresets.NoProgress, FunctionPresets.NoStop, true)).LogModels;

        [Fact]
        public async Task LinesWithoutTimeStampContinueTheMessage()
        {
            var logViewerModel = Create();
            var fileName = WriteFile("stack.log", Line("2026-12-01T10:00:00", "Error", "boom"), "   at Run()", Line("2026-12-01T10:00:01", "Info", "next"));
            var logModels = await ReadAsync(logViewerModel, fileName);
            var changed = new List<string>();
            logModels[1].PropertyChanged += (_, args) => changed.Add(args.PropertyName);

            File.AppendAllText(fileName, "   later\n");
            var refreshed = await logViewerModel.RefreshAsync(FunctionPresets.NoStop);

            Assert.Equal(2, logModels.Count);
            Assert.Equal("boom" + Environment.NewLine + "   at Run()", logModels[0].Message);
            Assert.Empty(refreshed.LogModels);
            Assert.Equal("next" + Environment.NewLine + "   later", logModels[1].Message);
            Assert.Equal(new[] { nameof(ILogModel.Message) }, changed);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task OffsetIsConvertedToLocalTimeUnlessIgnored(bool ignoreTimeZone)
        {
            var fileName = WriteFile("zone.log", Line("2026-12-01T10:00:00.250+05:00", "Info", "with offset"), Line("2026-12-01T11:00:00", "Info", "without"));

            var logModels = await ReadAsync(Create(ignoreTimeZone: ignoreTimeZone), fileName);

            var withOffset = ignoreTimeZone ? new DateTime(2026, 12, 1, 10, 0, 0, 250) : new DateTimeOffset(2026, 12, 1, 10, 0, 0, 250, TimeSpan.FromHours(5)).LocalDateTime;
            Assert.Equal(new[] { withOffset, new DateTime(2026, 12, 1, 11, 0, 0) }, logModels.Select(x => x.TimeStamp));
        }

        [Fact]
        public async Task FieldsLongerThanMaxColumnSizeAreCut()
        {
            var fileName = WriteFile("long.log", Line("2026-12-01T10:00:00", "Info", "abcdefgh", "Originator"), "continued");

            var logModel = (await ReadAsync(Create(maxColumnSize: 5), fileName)).Single();

            Assert.Equal(("Origi", "Netwo", "Conne", "abcde"), (logModel.Originator, logModel.Category, logModel.ClassName, logModel.Message));
        }

        [Theory]
        [InlineData(true, "", "  ", "2026-12-01T10:00:00\tA\tB\tC\tD\tInfo\t1\t2\tM")]
        [InlineData(false, "Log of 2026-12-01", "2026-12-01T10:00:00\tA\tB\tC\tD\tInfo\t1\t2\tM")]
        [InlineData(false, "2026-12-01T10:00:00\tA\tB\tC\tD\tInfo\t1\t2")]
        [InlineData(false, "01/12/2026 10:00:00\tA\tB\tC\tD\tInfo\t1\t2\tM")]
        public void FileIsCompatibleWhenItsFirstNonEmptyLineIsAnEntry(bool compatible, params string[] lines)
            => Assert.Equal(compatible, Create().IsFileCompatible(WriteFile("any.log", lines)));
    }
}
