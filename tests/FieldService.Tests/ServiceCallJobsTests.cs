/*
 * Runs the service-call screens through console commands as the seed's customer and checks both
 * the screen text and the calls that app.Server stores. The constructor starts the app, opens the
 * Calls tab and waits for a seeded call, so every test begins on the call list with a fresh host.
 * Calls takes a snapshot of the stored calls under a lock on app.Server.Data. Call, Entries and
 * TypeOfEntry read that snapshot, and a call's actionLogEntries is where amendments, handled chat
 * items, error numbers and uploads appear. Failures are set up with app.Proxy.FailNext just before
 * the step that should fail.
 */
using System.Text.Json.Nodes;
using ConsoleForms;
using Xunit;

namespace FieldService.Tests
{
    /// <summary>
    /// The service-call jobs from the app's start on the console platform, signed in as the seed's
    /// customer, against the backend stand-in: the call list, a call's details and action log, the
    /// chat, creating (also from a machine's code), amending, closing a call, a callback and visual
    /// assistance.
    /// </summary>
    public class ServiceCallJobsTests : IDisposable
    {
        private readonly ExampleHost app = new ExampleHost();

        /// <summary>
        /// The steps run in order: the tabs must be there before the Calls tab is picked, and the
        /// seeded "Cutting head collision" call must be listed before any test taps on the list.
        /// </summary>
        public ServiceCallJobsTests()
        {
            app.StartOnServer("tester");
            ExampleHost.WaitFor("tabs:");
            Run("tab Calls");
            ExampleHost.WaitFor("Cutting head collision");
        }

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Returns the screen text after the command, which is what most assertions read.
        /// </summary>
        private static string Run(string command) => ConsolePlatform.Execute(command);

        /// <summary>
        /// First throws when no stored call has that case id, so a missing call fails the test
        /// right here.
        /// </summary>
        private JsonObject Call(string sisCaseId) => Calls().First(c => (string)c["sisCaseId"] == sisCaseId);

        private List<JsonObject> Calls()
        {
            // The lock keeps the backend from changing the calls section while it is being read.
            lock (app.Server.Data)
            {
                // DeepClone copies each call, so the list stays unchanged even if the backend
                // later changes its data.
                return app.Server.Section("calls").OfType<JsonObject>().Select(c => (JsonObject)c.DeepClone()).ToList();
            }
        }

        /// <summary>
        /// Each log entry is reduced to its type and description, so tests can check for exact
        /// pairs such as ("HmiError", "6010").
        /// </summary>
        private static List<(string Type, string Description)> Entries(JsonObject call) =>
            call["actionLogEntries"].AsArray().Select(e => ((string)e["type"], (string)e["description"])).ToList();

        /// <summary>
        /// Finds an entry by its numeric id; First throws if the id is absent. For example, id 4 in
        /// call 4711001 is the chat document that becomes ChatAttachmentHandled once it is opened.
        /// </summary>
        private static string TypeOfEntry(JsonObject call, int id) => (string)call["actionLogEntries"].AsArray().First(e => (int)e["id"] == id)["type"];

        [Fact]
        public void TheCallListFiltersByStateAndMachine()
        {
            // Screen reads the current screen without running a command, so the unfiltered list is
            // checked first.
            var all = ConsolePlatform.Screen();
            Assert.Contains("Case number 4711000 | State closed", all);
            Assert.Contains("Started in the portal", all);

            var closed = Run("pick CallStateFilterPicker = State closed");
            Assert.Contains("Protective glass cracked", closed);
            Assert.DoesNotContain("Cutting head collision", closed);

            // The state filter is set back to all first, so the machine check does not depend on
            // the earlier closed-state pick.
            Run("pick CallStateFilterPicker = State all");
            var punching = Run("pick MachineFilterPicker = A100002");
            Assert.Contains("Punching head does not lower", punching);
            Assert.DoesNotContain("Cutting head collision", punching);
        }

        [Fact]
        public void CallDetailsShowTheActionLogAndOpenItsDocument()
        {
            var details = Run("item Cutting head collision");
            // Opening the item must land on the details of case 4711001, with the chat text from
            // its action log.
            Assert.StartsWith("== Case number 4711001 ==", details);
            Assert.Contains("Please send a photo of the nozzle.", details);

            // Opening the document must both hand the platform a PDF and mark log entry 4 as
            // handled on the backend.
            var opened = ExampleHost.Opened("tap nozzle-guide.pdf");

            // Takes the text after the open marker; indexing [1] throws if the marker is missing.
            var path = opened.Split("[open attachment] ")[1].Trim();
            Assert.StartsWith("%PDF", File.ReadAllText(path));
            Assert.Equal("ChatAttachmentHandled", TypeOfEntry(Call("4711001"), 4));
        }

        [Fact]
        public void ADraftOfThePortalIsDeleted()
        {
            // The delete button is offered on this portal draft.
            Assert.Contains("[Delete call]", Run("item Started in the portal"));

            Run("tap Delete call");

            // After the delete the app goes back to the list, and the draft must be gone both from
            // the screen and from the backend.
            ExampleHost.WaitFor("== Calls ==");
            Assert.DoesNotContain("Started in the portal", ConsolePlatform.Screen());
            Assert.DoesNotContain(Calls(), c => (string)c["description"] == "Started in the portal");
        }

        [Fact]
        public void ACallThatFailedToSendIsKeptAndResent()
        {
            Run("tap Create service call");
            Run("pick Call reason = Machine fault");
            Run("pick Machine = Punch 5000");
            Run("type Error description = Sheet jams at the unloading station.");
            // The next createcase request answers 503, so the first submit fails.
            app.Proxy.FailNext("/servicecall/createcase", 503);
            Run("tap Submit call");
            ExampleHost.WaitFor("-- alert");
            Run("tap OK");
            // After the alert the failed call is still listed in the app, but the backend has no
            // call with that description.
            ExampleHost.WaitFor("Sheet jams at the unloading station.");
            Assert.DoesNotContain(Calls(), c => (string)c["description"] == "Sheet jams at the unloading station.");

            Run("item Sheet jams");
            // The retry starts from the call's details and also ends in an alert that must be
            // dismissed.
            Run("tap Retry call send");
            ExampleHost.WaitFor("-- alert");
            Run("tap OK");

            // Exactly one backend call must exist after the retry, and it carries A100002 because
            // Punch 5000 was picked.
            var call = Assert.Single(Calls(), c => (string)c["description"] == "Sheet jams at the unloading station.");
            ExampleHost.WaitFor("== Case number " + call["sisCaseId"]);
            Assert.Equal("A100002", (string)call["product"]);
        }

        [Fact]
        public void AChatMessageIsAnsweredAndMarkedHandled()
        {
            Run("item Punching head does not lower");
            // The first tap opens the reply input and the second tap sends it.
            Run("tap Reply message");
            Run("type Callback message = A round punch of 10 mm.");

            var details = Run("tap Reply message");

            Assert.StartsWith("== Case number 4711002 ==", details);
            var call = Call("4711002");
            // Answering marks chat entry 6 as handled and adds a CaseAmended entry that ends with
            // the reply text.
            Assert.Equal("ChatMessageHandled", TypeOfEntry(call, 6));
            Assert.Contains(Entries(call), e => e.Type == "CaseAmended" && e.Description.EndsWith("A round punch of 10 mm."));
        }

        [Fact]
        public void AChatMessageIsAcknowledged()
        {
            Run("item Cutting head collision");

            Run("tap Acknowledge");

            // Acknowledging marks chat entry 3 of the same call as handled, with no text typed.
            Assert.Equal("ChatMessageHandled", TypeOfEntry(Call("4711001"), 3));
        }

        [Fact]
        public void ACallIsCreatedWithErrorNumbersApplicationOptionsMediaAndAContact()
        {
            // DoNotVerify returns the path even when the folder is missing, and CreateDirectory
            // then makes it, so the photo can be written on a fresh profile.
            var pictures = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify)).FullName;
            var photo = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
            File.WriteAllBytes(Path.Combine(pictures, "cut-edge.jpg"), photo);
            Run("tap Create service call");
            Run("pick Call reason = Programming");
            Run("pick Machine = Laser 3030");
            Run("pick Cutting = Cut quality");
            // The number typed into Optional is added to the list by Add, and it is stored as an
            // HmiError entry.
            Run("type Optional = 6010");
            Run("tap Add");
            Run("type Error description = Cut edges are rough since the lens change.");
            Run("tap AddMedia");
            Run("tap Valdano load image gallery");
            Run("tap cut-edge.jpg");
            Run("tap Address book");
            // The address book takes one text with semicolon-separated fields; the stored callback
            // contact shows that the second field lands as the last name.
            Run("type text = Anna; Operator; +49 711 555 0199; anna.operator@customer.example");
            Run("tap OK");
            Run("pick Salutation = Salutation female");

            Run("tap Submit call");

            ExampleHost.WaitFor("Valdano call created");
            var call = Assert.Single(Calls(), c => ((string)c["description"]).StartsWith("Cut edges are rough"));
            Assert.Contains((string)call["sisCaseId"], ConsolePlatform.Screen());
            Assert.Equal("A100001", (string)call["product"]);
            // With the Programming reason and the cut-quality topic, the stored call carries
            // notificationType 80 and application topic option 1.
            Assert.Equal(80, (int)call["notificationType"]);
            Assert.Equal(1, (int)call["applicationTopicOptions"][0]);
            Assert.Equal("Operator", (string)call["callBackContact"]["lastName"]);
            Assert.Contains(("HmiError", "6010"), Entries(call));
            Run("tap OK");
            // The image is uploaded after the call is created, so this polls the backend for up to
            // 5000 ms until an ImageUploaded entry appears; its base64 content must decode to the
            // photo's bytes.
            Assert.True(SpinWait.SpinUntil(() => Entries(Call((string)call["sisCaseId"])).Any(e => e.Type == "ImageUploaded"), 5000));
            var upload = Call((string)call["sisCaseId"])["actionLogEntries"].AsArray().First(e => (string)e["type"] == "ImageUploaded");
            Assert.Equal(photo, Convert.FromBase64String((string)upload["document"]["content"]));

            // Once the product report prompt is dismissed, two backs leave the call, and a new
            // form for the same machine again offers both cutting topics.
            ExampleHost.WaitFor("Txt product report");
            Run("tap OK");
            Run("back");
            Run("back");
            Run("tap Create service call");
            Run("pick Call reason = Programming");
            Assert.Contains("pick Please select:  (Cut quality | Piercing)", Run("pick Machine = Laser 3030"));
        }

        [Fact]
        public void ASoftwareCallNamesTheSoftwareAndItsProblem()
        {
            Run("tap Create service call");
            Run("pick Call reason = Software");
            Run("pick Software problem classification = Classification fault");
            Run("check Software license topic");
            Run("pick Software type = Programming system");
            Run("pick Software module = Nesting");
            Run("type Error description = Nesting stops at 90 percent.");
            Run("pick Salutation = Salutation male");

            Run("tap Submit call");

            ExampleHost.WaitFor("Valdano call created");
            var call = Assert.Single(Calls(), c => (string)c["description"] == "Nesting stops at 90 percent.");
            // A software call is stored with notificationType -100 and a software block holding
            // the product number and the license flag set by the checkbox.
            Assert.Equal(-100, (int)call["notificationType"]);
            Assert.Equal("S200001", (string)call["Software"]["ProductNo"]);
            Assert.True((bool)call["Software"]["IsLicenseIssue"]);
            // Dismissing the confirmation leads to a screen that names the chosen module.
            Assert.Contains("Nesting", Run("tap OK"));
        }

        [Fact]
        public void AMachinesCodeStartsACallForItWithItsLastMessages()
        {
            Run("tap Scan");
            // The scanned JSON names machine A100002 in EN and two messages in LM; the form then
            // opens with Punch 5000 already picked.
            var newCall = Run("scan {\"VER\":\"1\",\"EN\":\"A100002\",\"LM\":[\"1017\",\"2030.1\"],\"LMT\":[1741000000,1741003600]}");
            Assert.Contains("pick Please select: Punch 5000", newCall);
            Run("pick Call reason = Machine fault");
            Run("type Error description = Axis Y stops.");

            Run("tap Submit call");

            ExampleHost.WaitFor("Valdano call created");
            var call = Assert.Single(Calls(), c => (string)c["description"] == "Axis Y stops.");
            Assert.Equal("A100002", (string)call["product"]);
            // Each LM message becomes an HmiError entry, in the order in which it was scanned.
            Assert.Equal(new[] { "1017", "2030.1" }, Entries(call).Where(e => e.Type == "HmiError").Select(e => e.Description));
        }

        [Fact]
        public void ACallIsAmendedWithErrorNumbers()
        {
            Run("item Punching head does not lower");
            // The first tap opens the amend form; the second tap sends the message together with
            // the added error number.
            Run("tap Amend case");
            Run("type Callback message = The punch was replaced.");
            Run("type Optional = 1017");
            Run("tap Add");

            var details = Run("tap Amend case");

            Assert.StartsWith("== Case number 4711002 ==", details);
            var entries = Entries(Call("4711002"));
            // The amendment adds a CaseAmended entry with the message and an HmiError entry with
            // the number.
            Assert.Contains(("CaseAmended", "The punch was replaced."), entries);
            Assert.Contains(("HmiError", "1017"), entries);
        }

        [Fact]
        public void ATruControlNumberWithASpaceIsAdded()
        {
            Run("tap Create service call");
            Run("pick Call reason = Programming");
            Run("pick Machine = Laser 3030");
            Run("type Optional = A1B2 C3D4");

            // The number with an inner space must be added as one item.
            var screen = Run("tap Add");

            // After Add the input no longer holds the number, while the number is shown in the
            // list of added items.
            Assert.DoesNotContain("Optional: \"A1B2 C3D4\"", screen);
            Assert.Contains("A1B2 C3D4", screen);
        }

        [Fact]
        public void ACallIsClosed()
        {
            Run("item Cutting head collision");
            Run("tap Close call");
            Run("type Callback message = The nozzle was realigned.");

            var details = Run("tap Close call");

            Assert.StartsWith("== Case number 4711001 ==", details);
            // The close request is stored as a CloseRequest entry whose description ends with ": "
            // followed by the typed message.
            Assert.Contains(Entries(Call("4711001")), e => e.Type == "CloseRequest" && e.Description.EndsWith(": The nozzle was realigned."));
        }

        [Fact]
        public void ACallbackIsRequested()
        {
            Run("item Cutting head collision");
            Run("tap Request callback");
            Run("type Callback message = Please call before noon.");

            var details = Run("tap Request callback");

            Assert.StartsWith("== Case number 4711001 ==", details);
            // The callback request's description starts with the typed message.
            Assert.Contains(Entries(Call("4711001")), e => e.Type == "CallbackRequest" && e.Description.StartsWith("Please call before noon."));
        }

        [Fact]
        public void VisualAssistanceIsRequested()
        {
            Run("item Cutting head collision");
            Run("tap Request assistance");
            Run("type Callback message = The camera shows the nozzle.");

            var details = Run("tap Request assistance");

            Assert.StartsWith("== Case number 4711001 ==", details);
            // Visual assistance is stored as a VisualAssistanceRequested entry that contains the
            // typed message.
            Assert.Contains(Entries(Call("4711001")), e => e.Type == "VisualAssistanceRequested" && e.Description.Contains("The camera shows the nozzle."));
        }
    }
}
