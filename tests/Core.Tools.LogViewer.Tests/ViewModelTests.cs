/*
 * Exercises three view models without a real dispatcher. Each test builds one with a new
 * DisposeStack and DummyDispatcher, then changes a property, runs a command or feeds it data, and
 * checks the state a view would bind to.
 */
using System;
using System.ComponentModel;
using Core.Shared.Interfaces.Log;
using Core.Shared.Translations;
using Core.Shared.Utilities.Dispatchers;
using Core.Shared.Utilities.Dispose;
using Core.Tools.LogViewer.ViewModels;
using Xunit;

namespace Core.Tools.LogViewer.Tests
{
    /// <summary>
    /// The first commit's view models that run without WPF.
    /// </summary>
    public sealed class ViewModelTests
    {
        [Fact]
        public void TimeStampRangeOffersTheLastDayAndResetsToTheWholeRange()
        {
            var range = new TimeStampRangeViewModel(new DisposeStack(), DummyDispatcher.Instance, null)
            {
                OrgMinimumTimeStamp = new DateTime(2026, 11, 28, 9, 15, 0),
                OrgMaximumTimeStamp = new DateTime(2026, 12, 1, 17, 40, 0),
            };

            // LastDay takes the calendar day of the maximum timestamp: here from 2026-12-01 00:00
            // to one tick before 2026-12-02, not the 24 hours ending at 17:40.
            range.LastDayCommand.Execute(null);
            Assert.Equal((new DateTime(2026, 12, 1), new DateTime(2026, 12, 2).AddTicks(-1)), (range.MinimumTimeStamp, range.MaximumTimeStamp));

            // Reset copies the original bounds back, which undoes the last-day narrowing.
            range.ResetCommand.Execute(null);
            Assert.Equal((range.OrgMinimumTimeStamp, range.OrgMaximumTimeStamp), (range.MinimumTimeStamp, range.MaximumTimeStamp));
        }

        [Fact]
        public void SortingByAColumnTakesItsDirectionAndClearsTheOthers()
        {
            var sorting = new LogViewerSortingViewModel(new DisposeStack(), DummyDispatcher.Instance);

            sorting.OriginatorSortingDirection = ListSortDirection.Descending;

            // Setting Originator to Descending should make "Originator" the SortingKey with
            // Descending true, and leave the time stamp direction null.
            Assert.Equal((nameof(ILogModel.Originator), true), (sorting.SortingKey, sorting.Descending));
            Assert.Null(sorting.TimeStampSortingDirection);
            Assert.Equal(ListSortDirection.Descending, sorting.OriginatorSortingDirection);
        }

        [Fact]
        public void FileStatisticsLeaveOutZeroCounts()
        {
            var file = new FileViewModel(new DisposeStack());
            var firstLogging = new DateTime(2026, 12, 1, 10, 0, 0);
            // The minimum and maximum are the same moment and the error count is left unset, so
            // the statistics should start with items, warnings and the date.
            file.Update(new LogFileDetails { FileName = "a.log", NrOfLogModels = 120, NrOfWarnings = 3, MinimumTimeStamp = firstLogging, MaximumTimeStamp = firstLogging }, true);

            // ToShortDateString follows the current culture, so the expected text is built the
            // same way instead of being hard-coded.
            Assert.StartsWith($"120 {Strings.string_Items}, 3 {Strings.string_Warnings}, {firstLogging.ToShortDateString()}", file.Statistics);
            Assert.DoesNotContain(Strings.string_Errors, file.Statistics);
        }
    }
}
