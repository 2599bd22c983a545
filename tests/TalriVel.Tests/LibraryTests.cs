/*
 * Unit tests for the MilaTra model types, run without any server. SettingsModelTests checks that
 * ImportConfig survives an XmlSerializer round trip and how the six date-window properties
 * resolve. A set CSV date is returned as is; otherwise a month offset from today maps to the first
 * instant or the last second of that month; with neither set, reading the property throws
 * InvalidOperationException. ProgressStateTests pins how ProgressIndicator.Update and UpdateError
 * change percentage, status and completion.
 */
using MilaTra;
using MilaTra.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace TalriVel.Tests
{
    public class SettingsModelTests
    {
        /// <summary>
        /// Midnight on the first day of the month that lies months away from today; if today is
        /// 2025-03-17, -12 gives 2024-03-01 00:00:00.
        /// </summary>
        private static DateTime FirstOfMonth(int months) => new DateTime(DateTime.Today.AddMonths(months).Year, DateTime.Today.AddMonths(months).Month, 1);

        /// <summary>
        /// One second before the next month begins; if today is in March 2025, 0 gives 2025-03-31
        /// 23:59:59.
        /// </summary>
        private static DateTime LastSecondOfMonth(int months) => FirstOfMonth(months + 1).AddSeconds(-1);

        [Fact]
        public void ImportConfigRoundTripsThroughXml()
        {
            var config = new ImportConfig
            {
                Username = "user@users.example", PastStartDate = -12,
                DatasetFileList = new List<DataSetFile> { new DataSetFile { Filename = "waitlist.csv", GaldanexDataType = GaldanexDataType.GaldanexWaitList, FutWaitUnits = 'w' } },
                Reports = new List<Report> { new Report { ReportName = "Summary", FutureEnd = 12 } },
            };
            var serializer = new XmlSerializer(typeof(ImportConfig));
            var xml = new StringWriter();
            serializer.Serialize(xml, config);

            var read = (ImportConfig)serializer.Deserialize(new StringReader(xml.ToString()));

            // The Filename property is written as a FileName element, so this checks the
            // serialized element name and not only the round trip.
            Assert.Contains("<FileName>waitlist.csv</FileName>", xml.ToString());
            Assert.Equal("user@users.example", read.Username);
            Assert.Equal(-12, read.PastStartDate);
            Assert.Equal(GaldanexDataType.GaldanexWaitList, read.DatasetFileList[0].GaldanexDataType);
            Assert.Equal('w', read.DatasetFileList[0].FutWaitUnits);
            Assert.Equal("Summary", read.Reports[0].ReportName);
            Assert.Equal(12, read.Reports[0].FutureEnd);
        }

        [Fact]
        public void DateWindowsReturnTheCsvValueUnchanged()
        {
            var date = new DateTime(2024, 6, 15, 10, 30, 0);
            // The offsets are set as well, so the test proves that a CSV date wins over an offset.
            var config = new ImportConfig { PastStartDateCSV = date, PastEndDateCSV = date, PastStartDate = 1, PastEndDate = 1 };
            var file = new DataSetFile { PerformanceStartCSV = date, PerformanceEndCSV = date, PerformanceStart = 1, PerformanceEnd = 1 };
            var report = new Report { FutureStartDateCSV = date, FutureEndDateCSV = date, FutureStart = 1, FutureEnd = 1 };

            Assert.All(new[] { config.PastStartDateProp, config.PastEndDateProp, file.PerformanceStartDate, file.PerformanceEndDate, report.FutureStartDate, report.FutureEndDate },
                d => Assert.Equal(date, d));
        }

        [Fact]
        public void DateWindowsSnapTheMonthOffsetToTheMonthsBounds()
        {
            // Negative offsets reach into past months, 0 is the current month and positive offsets
            // reach forward.
            var config = new ImportConfig { PastStartDate = -12, PastEndDate = -1 };
            var file = new DataSetFile { PerformanceStart = -3, PerformanceEnd = 0 };
            var report = new Report { FutureStart = 1, FutureEnd = 12 };

            Assert.Equal(FirstOfMonth(-12), config.PastStartDateProp);
            Assert.Equal(LastSecondOfMonth(-1), config.PastEndDateProp);
            Assert.Equal(FirstOfMonth(-3), file.PerformanceStartDate);
            Assert.Equal(LastSecondOfMonth(0), file.PerformanceEndDate);
            Assert.Equal(FirstOfMonth(1), report.FutureStartDate);
            Assert.Equal(LastSecondOfMonth(12), report.FutureEndDate);
        }

        [Fact]
        public void DateWindowsWithoutOffsetOrCsvValueThrow()
        {
            var config = new ImportConfig();
            var file = new DataSetFile();
            var report = new Report();

            // Neither a CSV date nor an offset is set, so each property has nothing to resolve
            // from and must throw.
            Assert.Throws<InvalidOperationException>(() => config.PastStartDateProp);
            Assert.Throws<InvalidOperationException>(() => config.PastEndDateProp);
            Assert.Throws<InvalidOperationException>(() => file.PerformanceStartDate);
            Assert.Throws<InvalidOperationException>(() => file.PerformanceEndDate);
            Assert.Throws<InvalidOperationException>(() => report.FutureStartDate);
            Assert.Throws<InvalidOperationException>(() => report.FutureEndDate);
        }
    }

    public class ProgressStateTests
    {
        [Fact]
        public void UpdateAppliesTheIncreaseOverANewPercentage()
        {
            var progress = new ProgressIndicator(1, "Starting");

            progress.Update("Counting", newPercentage: 40);
            Assert.Equal(40m, progress.Percentage);

            // Per the assertions, an increase of 25 is added to the current 40 to give 65, and the
            // 90 is not applied; a null status replaces "Counting".
            progress.Update(null, 25, 90);
            Assert.Equal(65m, progress.Percentage);
            Assert.Null(progress.Status);
        }

        [Fact]
        public void UpdateErrorCopiesTheMessageAndOverwritesCompletion()
        {
            // IsCompleted starts true to show that UpdateError with two arguments turns it back to
            // false.
            var progress = new ProgressIndicator(1, "Starting") { IsCompleted = true };

            progress.UpdateError(new Exception("Data file missing"), 100);

            Assert.Equal("Data file missing", progress.Status);
            Assert.Equal("Data file missing", progress.ExceptionMessage);
            Assert.True(progress.IsException);
            Assert.False(progress.IsCompleted);
            Assert.Equal(100m, progress.Percentage);
        }
    }
}
