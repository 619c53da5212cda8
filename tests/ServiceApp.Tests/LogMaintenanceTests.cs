/*
 * Tests LogMaintenance over a temporary folder, with a clock fixed at ten at night UTC, an error
 * list and an optional opener for source files. Run zips past days' dated logs into a Logs archive
 * per day and removes them. It keeps today's and undated logs, deletes Logs archives older than
 * the interval and reports a log it cannot read while still archiving the others. GetNextDelay
 * picks the next pass, and IsSafePath accepts only the folder and its direct files, not links.
 */
using System.IO.Compression;
using ServiceApp.Services;

namespace ServiceApp.Tests
{
    public class LogMaintenanceTests
    {
        /// <summary>
        /// Both now and the local time zone are UTC, so day boundaries don't depend on the
        /// machine's zone.
        /// </summary>
        sealed class FixedClock(DateTimeOffset now) : TimeProvider
        {
            public override DateTimeOffset GetUtcNow() => now.ToUniversalTime();
            public override TimeZoneInfo LocalTimeZone => TimeZoneInfo.Utc;
        }

        /// <summary>
        /// Two hours before midnight UTC, which gives the 2 h 1 min delay at 473.
        /// </summary>
        private static readonly DateTimeOffset Now = new(2025, 3, 10, 22, 0, 0, TimeSpan.Zero);
        private readonly string _logs = Directory.CreateTempSubdirectory("serviceapp-logs").FullName;
        private readonly List<Exception> _errors = new();

        /// <summary>
        /// Errors go to _errors through the callback, so tests can assert on what Run reported.
        /// </summary>
        private LogMaintenance Maintenance(Func<string, Stream> openSource = null, int intervalHours = 24) =>
            new(_logs, _ => new MemoryStream(), _errors.Add, new FixedClock(Now), openSource, intervalHours);

        private string Log(string name, string text = "line")
        {
            var path = Path.Combine(_logs, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void PastDaysLogsMoveIntoTheirDaysArchiveAndTodaysStay()
        {
            Log("ServiceApp-2025-03-09.log", "yesterday");
            Log("Module-2025-03-09.log");
            var today = Log("ServiceApp-2025-03-10.log");
            var undated = Log("LoggerService_Fallback.log");

            Maintenance().Run(CancellationToken.None);

            Assert.Empty(_errors);
            // The app's log and the module's log of the same day end up in one archive, named by
            // the date in their file names.
            Assert.Equal(["Module-2025-03-09.log", "ServiceApp-2025-03-09.log"],
                ZipFile.OpenRead(Path.Combine(_logs, "Logs-2025-03-09.zip")).Entries.Select(e => e.FullName).Order());
            Assert.False(File.Exists(Path.Combine(_logs, "ServiceApp-2025-03-09.log")));
            Assert.True(File.Exists(today));
            Assert.True(File.Exists(undated));
        }

        [Fact]
        public void ArchivesOlderThanTheIntervalAreDeleted()
        {
            var old = Log("Logs-2025-03-01.zip");
            var fresh = Log("Logs-2025-03-09.zip");
            var other = Log("Other-2025-03-01.zip");
            // At 48 hours the 49-hour-old archive is deleted and the 47-hour one is kept. The
            // 30-day-old Other archive is kept too, so only Logs-named archives are purged.
            File.SetLastWriteTimeUtc(old, Now.UtcDateTime.AddHours(-49));
            File.SetLastWriteTimeUtc(fresh, Now.UtcDateTime.AddHours(-47));
            File.SetLastWriteTimeUtc(other, Now.UtcDateTime.AddDays(-30));

            Maintenance(intervalHours: 48).Run(CancellationToken.None);

            Assert.False(File.Exists(old));
            Assert.True(File.Exists(fresh));
            Assert.True(File.Exists(other));
        }

        [Fact]
        public void AnUnreadableLogIsReportedKeptAndTheOthersAreStillArchived()
        {
            var locked = Log("A-2025-03-08.log");
            Log("B-2025-03-08.log");

            // The opener throws for one path. That IOException is reported once, the file stays,
            // and B is archived alone.
            Maintenance(path => path == locked ? throw new IOException("in use") : File.OpenRead(path)).Run(CancellationToken.None);

            Assert.IsType<IOException>(Assert.Single(_errors));
            Assert.True(File.Exists(locked));
            Assert.Equal("B-2025-03-08.log", Assert.Single(ZipFile.OpenRead(Path.Combine(_logs, "Logs-2025-03-08.zip")).Entries).FullName);
        }

        [Fact]
        public void NextPassIsAtTheDaysEndOrAfterTheIntervalWhicheverComesFirst()
        {
            // With the default 24 hours, midnight is 2 hours away, plus one minute, so 2:01. With
            // a 1-hour interval the interval comes first.
            Assert.Equal(TimeSpan.FromHours(2) + TimeSpan.FromMinutes(1), Maintenance().GetNextDelay());
            Assert.Equal(TimeSpan.FromHours(1), Maintenance(intervalHours: 1).GetNextDelay());
        }

        [Fact]
        public void OnlyTheFolderAndItsOwnFilesAreSafeAndNoLink()
        {
            var outside = Path.Combine(Directory.CreateTempSubdirectory("serviceapp-outside").FullName, "x.log");
            File.WriteAllText(outside, "x");
            // The link lives in the folder and carries a past date in its name, but points to a
            // file outside.
            var link = Path.Combine(_logs, "link-2025-03-01.log");
            File.CreateSymbolicLink(link, outside);
            var maintenance = Maintenance();

            Assert.True(maintenance.IsSafePath(_logs));
            Assert.True(maintenance.IsSafePath(Path.Combine(_logs, "new.log")));
            Assert.False(maintenance.IsSafePath(outside));
            // A path in a subfolder is refused; only direct children of the folder count.
            Assert.False(maintenance.IsSafePath(Path.Combine(_logs, "sub", "a.log")));
            Assert.False(maintenance.IsSafePath(link));

            // Run leaves the link in place and the outside file unchanged.
            maintenance.Run(CancellationToken.None);
            Assert.True(File.Exists(link));
            Assert.Equal("x", File.ReadAllText(outside));
        }
    }
}
