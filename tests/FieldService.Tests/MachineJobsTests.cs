/*
 * Drives the Machines tab through console commands after starting the app against a test backend
 * as the "tester" user, then checks both the rendered screen text and the data the backend stored.
 * Each test gets its own ExampleHost, and Dispose ends it, so no app state carries over between
 * tests. OpenMachine is the shared way into machine A100001's details; the logbook tests first
 * write a picture into the user's Pictures folder so that the gallery step can pick it by file
 * name. Upload failures are set up on app.Proxy just before the save that should hit them.
 * Downloads are checked by reading the file the platform was told to open.
 */
using System.Text.Json.Nodes;
using ConsoleForms;
using ServiceApp.Core.ViewModels;
using TestHelpers;
using Xunit;

namespace FieldService.Tests
{
    /// <summary>The Machines tab's jobs, from the app's start on the console platform against the backend stand-in.</summary>
    public class MachineJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so every test starts its own
        /// app here and ends it in Dispose.
        /// </summary>
        private readonly ExampleHost app = new ExampleHost();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// The order matters: the machine is tapped only after "Punch 5000" shows that the overview
        /// has loaded, and the method returns only once the details text is on screen, so callers
        /// can act on the details at once.
        /// </summary>
        private void OpenMachine()
        {
            app.StartOnServer("tester");
            ExampleHost.WaitFor("Punch 5000");
            ConsolePlatform.Execute("tap A100001");
            ExampleHost.WaitFor("Collision of the cutting head");
        }

        /// <summary>The file that the command has the platform open.</summary>
        private static string OpenedFile(string command) =>
            ExampleHost.Opened(command).Split('\n').Single(l => l.StartsWith("[open attachment] ")).Substring("[open attachment] ".Length).Trim();

        /// <summary>
        /// Sets both filters, then leaves the overview for Settings and comes back, which reloads
        /// it; the location pick must survive that reload.
        /// </summary>
        [Fact]
        public void TheOverviewGroupsTheMachinesAndFiltersThemByTechnologyAndLocationOverARefresh()
        {
            app.StartOnServer("tester");
            // Waiting for the full grouped row ensures the overview has loaded before the laser
            // group is read straight from the current screen.
            ExampleHost.WaitFor("- Technology punching | <TechnologyPunching> | Punch 5000");
            Assert.Contains("- Technology co2laser | <TechnologyCo2Laser> | Laser 3030", ConsolePlatform.Screen());

            var screen = ConsolePlatform.Execute("pick TechnologyFilterPicker = Technology punching");

            // With the punching filter set, the punching machine A100002 stays and A100001, the
            // laser machine, is gone.
            Assert.Contains("Punch 5000 | <ChevronRight> | A100002", screen);
            Assert.DoesNotContain("A100001", screen);

            ConsolePlatform.Execute("pick LocationFilterPicker = Hall 2");
            ConsolePlatform.Execute("tap Settings");
            ConsolePlatform.Execute("back");
            // Returning from Settings reloads the overview; this polls for up to 5000 ms until the
            // shown view model stops refreshing, so the screen is read only after the reload.
            Assert.True(Poll.Until(() => !ExampleHost.Shown<MachineOverviewViewModel>().IsRefreshing, 5000));
            // The location picker must still show "Hall 2" after the refresh.
            Assert.Contains("pick : Hall 2 (", ConsolePlatform.Screen());
        }

        [Fact]
        public void TheDetailsShowTheMachineAndItsCalls()
        {
            OpenMachine();
            // The screen prints each value on an indented line under its label, so the label and
            // value are matched together.
            Assert.Contains("Machine year\n        2019", ConsolePlatform.Screen());

            var screen = ConsolePlatform.Execute("tap Calls");

            Assert.Contains("Case number 4711004", screen);
            Assert.Contains("Case number 4711000", screen);
            // A100002 must be absent because the calls are limited to the open machine.
            Assert.DoesNotContain("A100002", screen);
        }

        [Fact]
        public void ALogbookEntryIsWrittenWithAPictureThatDownloadsAgain()
        {
            // The Create option makes the Pictures folder if it is missing, so the write also
            // works on a fresh profile.
            var picture = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create), "lens.jpg");
            // A small fixed content lets the downloaded copy be compared byte for byte at the end.
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 });
            OpenMachine();

            ConsolePlatform.Execute("tap Add machine log");
            ConsolePlatform.Execute("pick Logbook type = info");
            ConsolePlatform.Execute("type Logbook title = Lens cleaned");
            ConsolePlatform.Execute("type Logbook description = Cleaned the lens after the collision.");
            // Adding media goes through AddMedia, then the gallery, then the file by its name.
            ConsolePlatform.Execute("tap AddMedia");
            ConsolePlatform.Execute("tap Valdano load image gallery");
            ConsolePlatform.Execute("tap lens.jpg");
            ConsolePlatform.Execute("tap Logbook save");

            ExampleHost.WaitFor("Lens cleaned / Cleaned the lens after the collision.");
            Assert.Contains("Logbook type info\n", ConsolePlatform.Screen());
            // Single throws on zero matches and on duplicates, so a missing entry and an entry
            // written twice both fail here.
            var entry = app.Server.Section("logbook").OfType<JsonObject>().Single(e => (string)e["title"] == "Lens cleaned");
            Assert.Equal("A100001", (string)entry["machineNumber"]);
            // The entry's contact is taken from the signed-in seed user.
            Assert.Equal("Tom", (string)entry["contact"]["firstName"]);
            // Tapping the attachment icon opens the downloaded file, which must match the picture
            // exactly.
            Assert.Equal(File.ReadAllBytes(picture), File.ReadAllBytes(OpenedFile("tap file_blue")));
        }

        [Fact]
        public void AFailedAttachmentUploadKeepsTheEntryFormAndThePictureForAnotherTry()
        {
            var picture = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create), "glass.jpg");
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 4, 5, 6, 0xFF, 0xD9 });
            OpenMachine();
            ConsolePlatform.Execute("tap Add machine log");
            ConsolePlatform.Execute("pick Logbook type = event");
            ConsolePlatform.Execute("type Logbook title = Glass cracked");
            ConsolePlatform.Execute("type Logbook description = The protective glass cracked.");
            ConsolePlatform.Execute("tap AddMedia");
            ConsolePlatform.Execute("tap Valdano load image gallery");
            ConsolePlatform.Execute("tap glass.jpg");
            // Only the next request to the attachment endpoint answers 500, so the entry itself is
            // stored but its picture is not.
            app.Proxy.FailNext("/machinelogbook/addattachment", 500);

            var screen = ConsolePlatform.Execute("tap Logbook save");

            // The alert is shown while the save button is still on screen, so the form stays open
            // for another try.
            Assert.Contains("-- alert:", screen);
            Assert.Contains("[Logbook save]", screen);
            Assert.DoesNotContain("<AddMedia>\n        <AddMedia>\n        <AddMedia>", screen);
            var entry = app.Server.Section("logbook").OfType<JsonObject>().Single(e => (string)e["title"] == "Glass cracked");
            // The entry exists on the backend with an empty attachment list, which shows it was
            // stored before the upload failed.
            Assert.Empty(entry["attachments"].AsArray());
        }

        [Fact]
        public void SavingAgainAfterAFailedUploadWritesTheEntryOnce()
        {
            File.WriteAllBytes(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create), "spare-lens.jpg"), new byte[] { 0xFF, 0xD8, 7, 0xFF, 0xD9 });
            OpenMachine();
            ConsolePlatform.Execute("tap Add machine log");
            ConsolePlatform.Execute("pick Logbook type = info");
            ConsolePlatform.Execute("type Logbook title = Lens replaced");
            ConsolePlatform.Execute("type Logbook description = Replaced the lens.");
            ConsolePlatform.Execute("tap AddMedia");
            ConsolePlatform.Execute("tap Valdano load image gallery");
            ConsolePlatform.Execute("tap spare-lens.jpg");
            app.Proxy.FailNext("/machinelogbook/addattachment", 500);
            ConsolePlatform.Execute("tap Logbook save");
            // The alert must be dismissed with OK before the form takes the next save.
            ConsolePlatform.Execute("tap OK");

            // The second save must upload only the picture to the entry that is already stored:
            // Single on the entries proves that no second entry was written, and Single on the
            // attachments proves there is exactly one.
            ConsolePlatform.Execute("tap Logbook save");

            ExampleHost.WaitFor("Lens replaced / Replaced the lens.");
            var entry = app.Server.Section("logbook").OfType<JsonObject>().Single(e => (string)e["title"] == "Lens replaced");
            Assert.Single(entry["attachments"].AsArray());
        }

        [Fact]
        public void TheServiceReportsOfAMachineAndOfItsMissionDownload()
        {
            OpenMachine();
            // The machine's reports list shows the title, the PDF type and a download button for
            // each report.
            var screen = ConsolePlatform.Execute("tap Open service reports");
            Assert.Contains("- Title service report |", screen);
            Assert.Contains("| PDF | <Download> | <ChevronRight>", screen);

            // The file opened by the download must begin with a PDF header that names the
            // machine's report.
            Assert.StartsWith("%PDF-1.4\n% service report", File.ReadAllText(OpenedFile("tap Download")));

            // The chevron opens the report's mission; after its title appears, the mission's
            // reports list shows only the mission document and not the machine's report.
            ConsolePlatform.Execute("tap ChevronRight");
            ExampleHost.WaitFor("Annual maintenance of the cutting unit");
            screen = ConsolePlatform.Execute("tap Open service reports");
            Assert.Contains("- Wa assignments document", screen);
            Assert.DoesNotContain("Title service report", screen);
            Assert.StartsWith("%PDF-1.4\n% mission report M-4990", File.ReadAllText(OpenedFile("tap Download")));
        }
    }
}
