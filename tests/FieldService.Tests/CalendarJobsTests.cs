/*
 * Drives the Missions tab with console commands after a signed-in start and checks the calendar
 * rows, the assignment type filter and a mission's feedback. OpenMissions waits for the tab strip
 * and then for the first mission's row, so each test starts from a loaded list. Feedback is
 * checked in the server's stored missions, not on the screen.
 */
using System.Text.Json.Nodes;
using ConsoleForms;
using Xunit;

namespace FieldService.Tests
{
    /// <summary>The Missions tab's jobs, from the app's start on the console platform against the backend stand-in.</summary>
    public class CalendarJobsTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        private string OpenMissions()
        {
            app.StartOnServer("tester");
            ExampleHost.WaitFor("tabs:");
            ConsolePlatform.Execute("tab Missions");
            ExampleHost.WaitFor("Laser 3030 - A100001");
            return ConsolePlatform.Screen();
        }

        [Fact]
        public void TheAppointmentsShowByMonthAndByAssignmentType()
        {
            var screen = OpenMissions();

            // the seed's missions start 5 days before and 25 days after the backend's start
            var maintenance = DateTime.UtcNow.Date.AddDays(-5);
            var repair = DateTime.UtcNow.Date.AddDays(25);
            // Each row reads month and year, weekday, day, assignment type, and machine with case
            // number, separated by bars.
            Assert.Contains($"- {repair:MMMM yyyy} | {repair:ddd} | {repair:dd} | Rw assignments | Punch 5000 - A100002", screen);
            Assert.Contains($"{maintenance:MMMM yyyy}", screen);
            Assert.Contains($"{maintenance:ddd} | {maintenance:dd} | Wa assignments | Laser 3030 - A100001", screen);

            // Picking Rw assignments leaves only the repair mission, and the maintenance mission's
            // case number disappears.
            screen = ConsolePlatform.Execute("pick AssignmentTypeFilterPicker = Rw assignments");

            Assert.Contains("Rw assignments | Punch 5000 - A100002", screen);
            Assert.DoesNotContain("A100001", screen);
        }

        [Fact]
        public void AMissionShowsItsDetailsAndTakesFeedback()
        {
            OpenMissions();

            var screen = ConsolePlatform.Execute("tap Laser 3030 - A100001");
            Assert.StartsWith("== Action case mission M-4990 ==", screen);
            Assert.Contains("Annual maintenance of the cutting unit", screen);
            Assert.Contains("Max Mechanic", screen);
            Assert.Contains("Case number: 4711004", screen);

            ConsolePlatform.Execute("tap Send feedback");
            ConsolePlatform.Execute("type Comment = Quick and clean");
            // The server stores tapping like as the rating Good.
            ConsolePlatform.Execute("tap like");
            ConsolePlatform.Execute("tap Send");

            // Waiting for the mission page to show again makes sure the send has finished before
            // the server is read.
            ExampleHost.WaitFor("== Action case mission M-4990 ==");
            var mission = app.Server.Section("missions").OfType<JsonObject>().Single(m => (string)m["sisMissionId"] == "M-4990");
            Assert.Equal("Good", (string)mission["feedback"]["rating"]);
            Assert.Equal("Quick and clean", (string)mission["feedback"]["text"]);
        }
    }
}
