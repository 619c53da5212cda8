using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using ConsoleForms;
using ServiceApp;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Example;
using ServiceApp.View.DiagSequence;
using TestHelpers;
using ServiceModule;
using ServiceToolServer;
using Xamarin.Forms;
using Xunit;

namespace ServiceTool.Tests
{
    /// <summary>
    /// The device jobs in demo mode, switched on in Settings: the app's own mock service module and
    /// appliance answer, and a downloaded model's files (test script, setting file, firmware) are
    /// what the jobs work on.
    /// </summary>
    [Collection("ServiceTool")]
    public class DeviceJobsTests : IDisposable
    {
        /// <summary>
        /// The mock appliance answers a request of API 13, opcode 3 with a length byte and its model
        /// number "WEE750H0H"; the steps check it (the hex of the answer, or its text when
        /// monitored). INIT and DEINIT switch the diagnostic mode; the DTC entries read and clear
        /// the stored errors (three codes of three bytes from the second byte).
        /// </summary>
        const string ScriptTemplate = @"{'Model':'VSI','TestData':{
'INIT':[{'Request':{'Node':'3','API':'20','OPCode':'1','Bytes':'01'}}],
'DEINIT':[{'Request':{'Node':'3','API':'20','OPCode':'1','Bytes':'00'}}],
'DTC':[{'DtcDetails':{'TestName':'Read Error Codes'},'CommandorFBKorMonitor':'FBK','Request':{'Node':'3','API':'13','OPCode':'3'},'Response':{'API':'13','OPCode':'3','BytePosition':'2','ByteLength':'3'}},
 {'DtcDetails':{'TestName':'Clear Error Codes'},'CommandorFBKorMonitor':'FBK','Request':{'Node':'3','API':'33','OPCode':'1'},'Response':{'API':'33','OPCode':'1'}}],
'DTCTable':[{'DTCCode':'574545','DTCText':'DTC_DRAIN'}],
'TestScripts':[
 {'Step':1,'TestDetails':{'TestName':'MODNUM','DecriptionofTest':'Check the model number','TypeofAction':'Automatic-Automatic','TestTimeseconds':''},'ServiceTechAction':{'UserInstruction':''},
  'TestDisplay':{'TestPassDisplay':'Model number matches','TestFailDisplay':'Model number mismatch'},'AcceptanceCriteria':{'CheckType':'HEX','AcceptableValues':'MODEL_HEX'},
  'CommandorFBKorMonitor':'FBK','Request':{'API':'13','OPCode':'3'},'Response':{'API':'13','OPCode':'3','Feedbackvaluetype':'ASCII','BytePosition':'1','ByteLength':'9'}},
 {'Step':2,'TestDetails':{'TestName':'KEY','DecriptionofTest':'Power key','TypeofAction':'Manual-Automatic','TestTimeseconds':'5'},'ServiceTechAction':{'UserInstruction':'Press the power key'},
  'TestDisplay':{'TestPassDisplay':'Power key works','TestFailDisplay':'Power key fault'},'AcceptanceCriteria':{'CheckType':'HEX','AcceptableValues':'MODEL_HEX'},
  'CommandorFBKorMonitor':'FBK','Request':{'API':'13','OPCode':'3'},'Response':{'API':'13','OPCode':'3','Feedbackvaluetype':'ASCII','BytePosition':'1','ByteLength':'9'}},
 {'Step':3,'TestDetails':{'TestName':'LAMP','DecriptionofTest':'Drum lamp','TypeofAction':'Automatic-Manual','TestTimeseconds':''},'ServiceTechAction':{'UserInstruction':'Is the drum lamp on?'},
  'TestDisplay':{'TestPassDisplay':'Drum lamp works','TestFailDisplay':'Drum lamp fault'},'AcceptanceCriteria':{'CheckType':'','AcceptableValues':''},
  'CommandorFBKorMonitor':'CMD','Request':{'API':'11','OPCode':'1','Bytes':'01'},'Response':{}},
 {'Step':4,'TestDetails':{'TestName':'BUS','DecriptionofTest':'Model number on the bus','TypeofAction':'Automatic-MonitorAutomatic','TestTimeseconds':'5'},'ServiceTechAction':{'UserInstruction':'Wait for the model number'},
  'TestDisplay':{'TestPassDisplay':'Bus works','TestFailDisplay':'Bus fault'},'AcceptanceCriteria':{'CheckType':'','AcceptableValues':'WEE750H0H'},
  'CommandorFBKorMonitor':'FBK','Request':{'API':'13','OPCode':'3'},'Response':{'API':'13','OPCode':'3','Feedbackvaluetype':'ASCII','Valuename':'Model','BytePosition':'1','ByteLength':'9'}}]},
'LanguageData':[{'Language':'en-US','Data':[{'Key':'MODNUM','Value':'Model number'},{'Key':'DTC_DRAIN','Value':'Drain pump blocked'}]}]}";

        /// <summary>
        /// Accepted value of step 1's and step 2's HEX checks; Download substitutes it for
        /// MODEL_HEX in the script unless a test passes another value.
        /// </summary>
        const string ApplianceModelHex = "57-45-45-37-35-30-48-30-48";

        /// <summary>
        /// An Intel HEX record file with a gap: 01 02 at address 0 and 05 06 at address 4.
        /// </summary>
        const string FirmwareRecordFile = ":020000000102FB\n:020004000506EF\n:00000001FF\n";

        /// <summary>
        /// A setting file of 48 bytes: its first section names it (DW_ACU_SF, release SF-0002),
        /// then 0xFF up to its CRC.
        /// </summary>
        const string SettingFile = ":100000000001000B44575F4143555F534620534660\n:100010002D30303032202020010203001E003C0031\n"
            + ":10002000FFFFFFFFFFFFFFFFFFFFFFFF8D092C52C8\n:00000001FF\n";

        /// <summary>
        /// Tick count of the most recent Tap, shared by all tests in the class, so the next command
        /// can be delayed past the app's debounce window; read and written with Interlocked.
        /// </summary>
        private static long lastCommand;
        /// <summary>
        /// Captured when the instance is built, so Dispose can undo a test that shortens the
        /// connect timeout.
        /// </summary>
        private readonly int connectTimeout = Settings.ServiceModuleConnectTimeout;
        /// <summary>
        /// Service module firmware rows that were in the database before the test; Dispose puts
        /// them back.
        /// </summary>
        private readonly List<ServiceFirmupdateWallet> serviceModuleFirmware;

        /// <summary>
        /// Demo mode is off until a test switches it on in Settings, as at a first start, and no
        /// service module firmware is downloaded unless a test downloads it.
        /// </summary>
        public DeviceJobsTests()
        {
            // Each test starts with the real service library, so a test that needs demo mode has
            // to switch it on through Settings, as OpenInDemoMode does.
            Settings.UseMockServiceLib = false;
            // EMEA matches the region map that Download writes and the region named in the serial
            // number error message.
            ServiceToolApp.SetPreference(Constants.REGION, "EMEA");
            // Blocks on the query so the snapshot is complete before the next line deletes the
            // same rows.
            serviceModuleFirmware = AppFactory.GetDb().GetFirmwareFileDetails().Result;
            // With no firmware rows, connecting offers no service module update unless a test
            // inserts a row of its own, as the newer-firmware test does.
            ServiceToolApp.UserDatabase(db => db.DeleteAll<ServiceFirmupdateWallet>());
        }

        public void Dispose()
        {
            // Restores the settings in case a test changed them, so later tests in the collection
            // start from the same state.
            Settings.UseMockServiceLib = false;
            Settings.ServiceModuleConnectTimeout = connectTimeout;
            // Replaces whatever firmware rows the test left with the rows captured in the
            // constructor.
            ServiceToolApp.UserDatabase(db =>
            {
                db.DeleteAll<ServiceFirmupdateWallet>();
                return db.InsertAll(serviceModuleFirmware);
            });
        }

        /// <summary>
        /// Connecting through the mock leads from the connection page to the diagnosis menu, and
        /// the steps loaded are the ones in the downloaded script.
        /// </summary>
        [Fact]
        public void ConnectingToTheServiceModuleOpensTheDiagnosisMenuOfTheDownloadedScript()
        {
            // Each test downloads a model under its own number, so "item <number>" finds that
            // test's model in the shared database.
            Download("860000000001");
            OpenInDemoMode("860000000001");

            Tap("tap " + LocalizationResource.DiagnosticButtonText);
            // The screen returned by the OK tap already shows the connecting text.
            Assert.Contains(LocalizationResource.ConnectingLabelText, Tap("tap OK"));
            Assert.IsType<DeviceConnectionPage>(ServiceToolApp.Top());

            // Waits up to 20 seconds for the functional test button, which shows that the
            // diagnosis menu is open.
            ServiceToolApp.Expect(LocalizationResource.FunctionalTestButtonText, 20000);
            Assert.IsType<DiagPage>(ServiceToolApp.Top());
            // The connection page must have been removed from the stack, not just covered by the
            // menu.
            Assert.DoesNotContain(App.Navigation.NavigationStack, page => page is DeviceConnectionPage);
            // The four step numbers of ScriptTemplate, in script order.
            Assert.Equal(new[] { 1, 2, 3, 4 }, AppState.VSITestSteps.TestData.TestScripts.Select(step => step.Step));
        }

        [Fact]
        public void ConnectionTimeoutOpensTheConnectionErrorPage()
        {
            // Same setup as the successful connection, but the mock module is closed before
            // connecting, so the attempt has to time out.
            Download("860000000002");
            OpenInDemoMode("860000000002");
            // The service module is switched off (nothing in the app closes the mock's
            // connection), and the app waits for it one second only.
            IServiceModuleComm serviceModule = AppFactory.GetServiceModInstance();
            // Close is looked up by reflection on the instance's runtime type and invoked with no
            // arguments.
            serviceModule.GetType().GetMethod("Close").Invoke(serviceModule, null);
            // Dispose restores the timeout saved by the constructor.
            Settings.ServiceModuleConnectTimeout = 1;

            Tap("tap " + LocalizationResource.DiagnosticButtonText);
            Tap("tap OK");

            ServiceToolApp.Expect(LocalizationResource.ConnectionErrorText);
            Assert.IsType<DeviceConnectionErrorPage>(ServiceToolApp.Top());
            // The error page keeps the Diagnostics title, and the connection page is removed from
            // the stack as it is on success.
            Assert.Equal(LocalizationResource.DiagnosticsTitle, ServiceToolApp.Top().Title);
            Assert.DoesNotContain(App.Navigation.NavigationStack, page => page is DeviceConnectionPage);
        }

        [Fact]
        public void ReadErrorCodesListsTheStoredCodesWithTheTextsOfTheScript()
        {
            Download("860000000003");
            ConnectForDiagnosis("860000000003");

            // Reads the codes that the mock stores, using the DTC entry of the script.
            Tap("tap " + LocalizationResource.ReadErrorButtonText);
            // Waiting for one of the codes returns the screen once the list is shown; the other
            // codes are checked on that same screen.
            string errors = ServiceToolApp.Expect("483048");

            Assert.Contains("- 574545", errors);
            Assert.Contains("- 373530", errors);
            // This code has a DTCTable entry, and its text key DTC_DRAIN is translated through the
            // en-US LanguageData.
            Assert.Contains("Drain pump blocked", Tap("item 574545"));
            Tap("tap OK");
            // This code has no DTCTable entry, so its detail shows the NoData text.
            Assert.Contains(LocalizationResource.NoData, Tap("item 373530"));
            Tap("tap OK");
            Tap("tap " + LocalizationResource.CloseButtonText);
            Assert.IsType<DiagPage>(ServiceToolApp.Top());
        }

        [Fact]
        public void ClearErrorCodesIsConfirmedThenReported()
        {
            Download("860000000004");
            ConnectForDiagnosis("860000000004");

            // Clearing asks for confirmation with a warning first; the success message appears
            // only after OK.
            Tap("tap " + LocalizationResource.ClearErrorButtonText);
            ServiceToolApp.Expect(LocalizationResource.ClearErrorWarningMessage);
            Tap("tap OK");

            ServiceToolApp.Expect(LocalizationResource.ErrorClearSuccessMessage);
            Tap("tap OK");
            Assert.IsType<DiagPage>(ServiceToolApp.Top());
        }

        /// <summary>
        /// All four steps pass, each with the interaction its TypeofAction needs. Step 1
        /// (Automatic-Automatic) needs only Start. Step 2 (Manual-Automatic) shows the instruction
        /// and then needs Next. Step 3 (Automatic-Manual) sends the lamp command and waits for
        /// Success. Step 4 (Automatic-MonitorAutomatic) monitors until the value is accepted.
        /// </summary>
        [Fact]
        public void FunctionalTestRunsEveryStepAndSavesTheReport()
        {
            Download("860000000005");
            ConnectForDiagnosis("860000000005");
            StartFunctionalTest("Check the model number");

            Tap("tap " + LocalizationResource.StartButtonText);
            // The pass screen of step 1 also shows the value that was read.
            Assert.Contains("WEE750H0H", ServiceToolApp.Expect("Model number matches"));
            Tap("tap " + LocalizationResource.NextButtonText);
            Tap("tap " + LocalizationResource.StartButtonText);
            ServiceToolApp.Expect("Press the power key");
            Tap("tap " + LocalizationResource.NextButtonText);
            ServiceToolApp.Expect("Power key works");
            Tap("tap " + LocalizationResource.NextButtonText);
            Tap("tap " + LocalizationResource.StartButtonText);
            ServiceToolApp.Expect("Is the drum lamp on?");
            Tap("tap " + LocalizationResource.SuccessButtonText);
            ServiceToolApp.Expect("Drum lamp works");
            Tap("tap " + LocalizationResource.NextButtonText);
            Tap("tap " + LocalizationResource.StartButtonText);
            ServiceToolApp.Expect("Bus works");
            Tap("tap " + LocalizationResource.NextButtonText);

            // The report's last row is step 4; waiting for it returns the whole report.
            string report = ServiceToolApp.Expect("- BUS |");
            Assert.IsType<TestReport>(ServiceToolApp.Top());
            // One success marker for each of the four steps.
            Assert.Equal(4, Regex(report, "<status_success>").Count);
            // Pages pushed after the step list: each step adds a welcome page and a result page,
            // steps 2 to 4 each add one page between them (instruction, confirmation, property
            // display), and the report comes last. That gives 4 + 4 + 3 + 1 = 12 pages.
            var pages = App.Navigation.NavigationStack.SkipWhile(page => !(page is JumbingTestPage)).Skip(1).Select(page => page.GetType().Name);
            Assert.Equal(new[] { "DiagSequenceWelcomePage", "DiagSequenceResultPage", "DiagSequenceWelcomePage", "UserInstructionPage", "DiagSequenceResultPage",
                "DiagSequenceWelcomePage", "UserConfirmationPage", "DiagSequenceResultPage", "DiagSequenceWelcomePage", "PropertyDisplayPage", "DiagSequenceResultPage", "TestReport" }, pages);

            // Close returns to the home tabs; the report is kept in the database: the Reports tab opens it again.
            Tap("tap " + LocalizationResource.CloseButtonText);
            // Close leaves the report and goes back to the home tabs.
            Assert.IsType<ServiceApp.View.HomeDetailPage>(ServiceToolApp.Top());
            Tap("tab Reports");
            Tap("item 860000000005");
            // The reopened report still has four successes, so it was read back from the database
            // and not from the page that was closed.
            Assert.Equal(4, Regex(ServiceToolApp.Expect("- BUS |"), "<status_success>").Count);
        }

        /// <summary>
        /// With the accepted value changed, step 1 fails with its fail text, and steps 2 to 4 are
        /// skipped and reported as skipped.
        /// </summary>
        [Fact]
        public void FailingStepIsReportedWithItsFailTextAndSkippedStepsAsSkipped()
        {
            // Differs from ApplianceModelHex only in its last byte, so the HEX check of step 1
            // fails.
            Download("860000000006", acceptedModelHex: "57-45-45-37-35-30-48-30-49");
            ConnectForDiagnosis("860000000006");
            StartFunctionalTest("Check the model number");

            Tap("tap " + LocalizationResource.StartButtonText);
            Assert.Contains("<status_error.png>", ServiceToolApp.Expect("Model number mismatch"));
            Tap("tap " + LocalizationResource.NextButtonText);
            // Skips steps 2, 3 and 4, which gives three skip markers in the report.
            for (int step = 2; step <= 4; step++)
            {
                Tap("tap " + LocalizationResource.SkipButtonText);
            }

            string report = ServiceToolApp.Expect("- BUS |");
            // The report names step 1 by the LanguageData translation of its TestName key MODNUM.
            Assert.Matches(@"- Model number \|.*<status_error>", report);
            Assert.Equal(3, Regex(report, "<status_skip>").Count);
            // Tapping the failed row shows the fail text of that step.
            Assert.Contains("Model number mismatch", Tap("item Model number"));
        }

        /// <summary>
        /// Step 4 checked as FLOAT: the bytes "E750" of the model number read about 2931.3, not the
        /// accepted 1.5, so the step fails when its time runs out.
        /// </summary>
        [Fact]
        public void FloatCheckFailsAReadingOtherThanTheAcceptedValue()
        {
            Download("860000000015");
            // Local path of the model's first TS record, which is the script written by Download.
            string script = AppFactory.GetDb().GetFileRecordAsync("", "TS", Model("860000000015").ModelImportId).Result[0].LocalPath;
            // The search strings use double quotes because Download already turned the script's
            // single quotes into double quotes. The file is rewritten before connecting, so the
            // script that is loaded contains the change; if a string did not match, step 4 would
            // pass and "Bus fault" would never appear.
            File.WriteAllText(script, File.ReadAllText(script).Replace("\"CheckType\":\"\",\"AcceptableValues\":\"WEE750H0H\"", "\"CheckType\":\"FLOAT\",\"AcceptableValues\":\"1.5\"")
                .Replace("\"ASCII\",\"Valuename\":\"Model\",\"BytePosition\":\"1\",\"ByteLength\":\"9\"", "\"FLOAT\",\"Valuename\":\"Model\",\"BytePosition\":\"3\",\"ByteLength\":\"4\""));
            ConnectForDiagnosis("860000000015");
            StartFunctionalTest("Model number on the bus");

            Tap("tap " + LocalizationResource.StartButtonText);
            // The step fails only when its 5-second time runs out, so the wait is longer than the
            // default.
            ServiceToolApp.Expect("Bus fault", 20000);
        }

        /// <summary>
        /// Demo-mode setting file update: the confirmation shows both versions, and the success
        /// message names the downloaded part number.
        /// </summary>
        [Fact]
        public void SettingFileUpdateShowsBothVersionsThenUpdates()
        {
            Download("860000000007");
            OpenInDemoMode("860000000007");
            // The diagnosis home shows the setting file part number, "SF-" plus the model number,
            // as Download sets it.
            ServiceToolApp.Expect("SF-860000000007");

            Tap("tap " + LocalizationResource.SettingUpdateTitle);
            // Tapping the title also copies the part number to the console clipboard.
            Assert.Equal("SF-860000000007", ((ConsoleClipboardService)DependencyService.Get<IClipboardService>()).Text);
            Tap("tap OK");
            string versions = ServiceToolApp.Expect(LocalizationResource.SettingUpdateConfirmationMessage, 20000);
            // In demo mode the appliance's current version is shown as the demo label, followed by
            // the downloaded version.
            Assert.Matches(LocalizationResource.DemoLabelText + @"\s+.*\s+SF-860000000007", versions);
            Tap("tap OK");

            // The progress page appears as soon as the update is confirmed.
            Assert.IsType<UpdateProgressPage>(ServiceToolApp.Top());
            Assert.Contains("SF-860000000007", ServiceToolApp.Expect(LocalizationResource.SettingUpdateSuccessText));
            Tap("tap OK");
            Assert.IsType<DiagHomePage>(ServiceToolApp.Top());
        }

        /// <summary>
        /// Off demo mode the job goes through the device libraries and the app's MQTT broker to the
        /// service-module stand-in on this machine (lo stands for Wi-Fi), whose appliance keeps the
        /// file and reports the release number written in it.
        /// </summary>
        [Fact]
        public void SettingFileUpdateOffDemoModeWritesTheFileIntoTheApplianceBehindTheServiceModule()
        {
            Environment.SetEnvironmentVariable("WIFI_INTERFACE", "lo");
            using var module = new WifiServiceModule("2.0.4");
            // A real setting file replaces Download's placeholder text, so the appliance can read
            // a release number from it.
            Download("860000000014", settingFile: SettingFile);
            // Demo mode stays off as the constructor left it, so the job goes through the device
            // libraries.
            ServiceToolApp.StartAtHome();
            ServiceToolApp.WaitFor("860000000014");
            Tap("item 860000000014");
            Assert.IsType<DiagHomePage>(ServiceToolApp.Top());
            ServiceToolApp.Expect("SF-860000000014");

            Tap("tap " + LocalizationResource.SettingUpdateTitle);
            Tap("tap OK");
            // Before the write, the appliance reports SF-0000 next to the downloaded part number;
            // the real path gets up to a minute.
            Assert.Matches(@"SF-0000\s+.*\s+SF-860000000014", ServiceToolApp.Expect(LocalizationResource.SettingUpdateConfirmationMessage, 60000));
            Tap("tap OK");

            // After the write, the appliance reports the release number SF-0002 that is named in
            // the file's first section.
            Assert.Contains("SF-0002", ServiceToolApp.Expect(LocalizationResource.SettingUpdateSuccessText, 60000));
            Tap("tap OK");
        }

        /// <summary>
        /// Off demo mode with the service module's UDP port held by another program: the connect
        /// request is dropped, and the module, which joins the app's broker by itself, connects.
        /// </summary>
        [Fact]
        public void ConnectingOffDemoModeWhileTheConnectPortIsInUseOpensTheDiagnosisMenu()
        {
            Environment.SetEnvironmentVariable("WIFI_INTERFACE", "lo");
            // Bound before the module starts, so the port is already in use when the app sends its
            // connect request; it is disposed with the test.
            using var portInUse = new UdpClient(5551);
            using var module = new WifiServiceModule("2.0.4");
            Download("860000000031");
            ServiceToolApp.StartAtHome();
            ServiceToolApp.WaitFor("860000000031");
            Tap("item 860000000031");
            Tap("tap " + LocalizationResource.DiagnosticButtonText);
            Tap("tap OK");
            // Reaching the diagnosis menu shows that the connection was made by the module joining
            // the broker, not through the dropped request.
            ServiceToolApp.Expect(LocalizationResource.FunctionalTestButtonText, 60000);
        }

        /// <summary>
        /// The sample's NUCLEUS model, downloaded from the server stand-in, off demo mode: its
        /// steps read the appliance behind the service-module stand-in (its setting file, the door
        /// lock that step 2 switches on, and a water temperature that it does not hold).
        /// </summary>
        [Fact]
        public void NucleusFunctionalTestOffDemoModeReadsItsResultsFromTheApplianceBehindTheServiceModule()
        {
            Environment.SetEnvironmentVariable("WIFI_INTERFACE", "lo");
            // Serves the sample folder as the download server on the app's server port for the
            // length of the test.
            using var server = new ServiceToolWebServer(Path.Combine(AppContext.BaseDirectory, "sample"), ServiceToolApp.ServerPort);
            using var module = new WifiServiceModule("2.0.4");
            ServerJobsTests.LogInToHome();
            Tap("tab Automatic");
            Tap("scan 822222222222000000000000");
            // The diagnosis home shows the model's setting file part number once the download has
            // finished.
            ServiceToolApp.Expect(LocalizationResource.SettingUpdateTitle + " / WM-SF-0002");
            Tap("tap " + LocalizationResource.DiagnosticButtonText);
            Tap("tap OK");
            ServiceToolApp.Expect(LocalizationResource.FunctionalTestButtonText, 60000);
            StartFunctionalTest("Setting file", 30000);

            Tap("tap " + LocalizationResource.StartButtonText);
            // The setting file step shows both the latest part number and the one the appliance
            // reports.
            Assert.Contains(LocalizationResource.LatestSFPartNoText + "WM-SF-0002", ServiceToolApp.Expect(LocalizationResource.AcuSFPartNoText + "SF-0000"));
            Tap("tap " + LocalizationResource.NextButtonText);
            Tap("tap " + LocalizationResource.StartButtonText);
            Tap("tap " + LocalizationResource.SuccessButtonText);
            Tap("tap " + LocalizationResource.NextButtonText);
            Tap("tap " + LocalizationResource.StartButtonText);
            ServiceToolApp.Expect("The door is locked");
            Tap("tap " + LocalizationResource.NextButtonText);
            Tap("tap " + LocalizationResource.StartButtonText);
            ServiceToolApp.Expect("Wait while the water heats up");
            // The heater step is monitored; while it waits it shows Failed with Success and Failed
            // buttons, because the appliance holds no water temperature.
            Assert.Matches(@"\n\s+Failed\n", ServiceToolApp.Expect("[" + LocalizationResource.SuccessButtonText + "]", 20000));
            Tap("tap " + LocalizationResource.FaildButtonText);
            ServiceToolApp.Expect("The water did not heat up");
            Tap("tap " + LocalizationResource.NextButtonText);

            string report = ServiceToolApp.Expect("- Heater |");
            // Three steps pass and the heater step is reported as an error.
            Assert.Equal(3, Regex(report, "<status_success>").Count);
            Assert.Matches(@"- Heater \|.*<status_error>", report);
        }

        /// <summary>
        /// Firmware update from the advanced features works like the setting file update, using the
        /// FW part number set by Download.
        /// </summary>
        [Fact]
        public void ApplianceFirmwareUpdateFromTheAdvancedFeaturesShowsBothVersionsThenUpdates()
        {
            Download("860000000008");
            OpenInDemoMode("860000000008");

            Tap("tap " + LocalizationResource.AdvancedFeaturesText);
            ServiceToolApp.Expect("FW-860000000008");
            Tap("tap " + LocalizationResource.FirmwareUpdateTitle);
            Tap("tap OK");
            string versions = ServiceToolApp.Expect(LocalizationResource.FirmwareUpdateConfirmationMessage, 20000);
            // In demo mode the current version is shown as the demo label, followed by the
            // downloaded firmware version.
            Assert.Matches(LocalizationResource.DemoLabelText + @"\s+.*\s+FW-860000000008", versions);
            Tap("tap OK");

            Assert.IsType<UpdateProgressPage>(ServiceToolApp.Top());
            Assert.Contains("FW-860000000008", ServiceToolApp.Expect(LocalizationResource.FirmwareUpdateSuccessText));
            Tap("tap OK");
            Assert.IsType<DiagHomePage>(ServiceToolApp.Top());
        }

        /// <summary>
        /// Off demo mode the firmware update turns the downloaded record file into a binary image
        /// and serves its folder for the appliance to fetch (demo mode only fakes the progress);
        /// the server of one update gives way to the next.
        /// </summary>
        [Fact]
        public void FirmwareRecordFileIsServedAsABinaryImageOnThisMachine()
        {
            Download("860000000009");
            IPlatformService platform = AppFactory.Resolve<IPlatformService>();
            // Local path of the model's first flash record, which is the FW file written by
            // Download.
            string recordFile = AppFactory.GetDb().GetFlashByModel(Model("860000000009").ModelImportId).Result[0].LocalPath;

            // Converts the record file into a binary image and returns its path, start address and
            // size.
            FirmwareUpdateRecord firmware = platform.GetFirmwareFileDetails(recordFile, Constants.FirmwareBinFormate);
            string baseUrl = platform.StartWebService(Path.GetDirectoryName(firmware.BinaryFilePath), "127.0.0.1");
            try
            {
                // The server listens on port 8000 of the given address.
                Assert.Equal("http://127.0.0.1:8000/", baseUrl);
                // The records cover addresses 0 to 5, so the image starts at 0 and is 6 bytes
                // long.
                Assert.Equal((0u, 6d), (firmware.StartAddress, firmware.TotalBinFileSize));
                using var http = new HttpClient();
                byte[] served = http.GetByteArrayAsync(baseUrl + Path.GetFileName(firmware.BinaryFilePath)).Result;
                // The gap at addresses 2 and 3 is filled with 0xFF in the served image.
                Assert.Equal(new byte[] { 0x01, 0x02, 0xFF, 0xFF, 0x05, 0x06 }, served);

                // A later start (the service module's update, say) serves its own folder there.
                string folder = Directory.CreateTempSubdirectory("servicemodule").FullName;
                File.WriteAllText(Path.Combine(folder, "module.bin"), "module");
                // A second start returns the same base URL but serves the new folder.
                Assert.Equal(baseUrl, platform.StartWebService(folder, "127.0.0.1"));
                Assert.Equal("module", http.GetStringAsync(baseUrl + "module.bin").Result);
            }
            finally
            {
                // Stopped in finally, so a failed assert does not leave the server holding the
                // port.
                platform.StopWebService();
            }
            // A record file that does not exist gives null.
            Assert.Null(platform.GetFirmwareFileDetails(recordFile + ".missing", Constants.FirmwareBinFormate));
        }

        [Fact]
        public void ApplianceDataUpdateRefusesASerialNumberOfAnotherFormThenUpdatesBothBoards()
        {
            Download("860000000010");
            OpenInDemoMode("860000000010");
            Tap("tap " + LocalizationResource.AdvancedFeaturesText);
            Tap("tap " + LocalizationResource.ApplianceDataUpdate);
            Tap("tap OK");
            ServiceToolApp.Expect(LocalizationResource.EnterNewApplianceDataMessage, 20000);

            // A five-digit number is refused, and the message names the region that the
            // constructor set.
            Tap("type " + LocalizationResource.SerialNumberEntryPlaceHolder + " = 12345");
            Assert.Contains(LocalizationResource.RegionModelSerialNumberErrorMsg + "EMEA", Tap("tap " + LocalizationResource.UpdateButtonText));
            // A twelve-digit number is accepted, and both boards are then updated.
            Tap("type " + LocalizationResource.SerialNumberEntryPlaceHolder + " = 123456789012");
            Tap("tap " + LocalizationResource.UpdateButtonText);

            string result = ServiceToolApp.Expect(LocalizationResource.HMIUpdateText);
            Assert.Matches(LocalizationResource.ACUUpdateText + @"\s+" + LocalizationResource.SuccessButtonText + @"\s+<status_success.png>\s+"
                + LocalizationResource.HMIUpdateText + @"\s+" + LocalizationResource.SuccessButtonText + @"\s+<status_success.png>", result);
            // The app's appliance identity now holds the model number and the new serial number.
            Assert.Equal(("860000000010", "123456789012"), (AppState.AppIdent.ApplianceData.ApplianceModelNumber, AppState.AppIdent.ApplianceData.ApplianceSerialNumber));
            Tap("tap OK");
            Assert.IsType<DiagHomePage>(ServiceToolApp.Top());
        }

        [Fact]
        public void NewerServiceModuleFirmwareIsOfferedOnConnectingAndUpdatesOrWaits()
        {
            Download("860000000011");
            // The constructor emptied the firmware table, so this row is the only firmware known,
            // and connecting offers it as a newer version.
            AppFactory.GetDb().InsertFrimwareUpdateDetailsAsync(new ServiceFirmupdateWallet
            {
                FileName = "ServiceModule_10.1.0.bin",
                Version = "10.1.0",
                CRCHex = "1A2B3C4D",
                LocalPath = AppFactory.Resolve<IPlatformService>().GetLocalDownloadPath(Constants.ServiceModuleFileFolder, "ServiceModule_10.1.0.bin", Constants.ServiceModuleFileType),
                ServFrimDownloadDate = DateTime.Now,
                Status = true
            }).Wait();
            OpenInDemoMode("860000000011");

            Tap("tap " + LocalizationResource.DiagnosticButtonText);
            Tap("tap OK");
            ServiceToolApp.Expect(LocalizationResource.ServiceModuleUpdateConfirmationMessage, 20000);
            // Accepting the offer runs the update; after success the app returns to the diagnosis
            // home without connecting.
            Tap("tap OK");
            Assert.IsType<UpdateProgressPage>(ServiceToolApp.Top());
            ServiceToolApp.Expect(LocalizationResource.ServiceModuleUpdateSuccessMessage);
            Tap("tap OK");
            Assert.IsType<DiagHomePage>(ServiceToolApp.Top());

            // Later: the diagnosis goes on with the module's firmware as it is.
            Tap("tap " + LocalizationResource.DiagnosticButtonText);
            Tap("tap OK");
            // The offer appears again on the next connection; Later skips it and the connection
            // goes on.
            ServiceToolApp.Expect(LocalizationResource.LaterButtonText, 20000);
            Tap("tap " + LocalizationResource.LaterButtonText);
            ServiceToolApp.Expect(LocalizationResource.FunctionalTestButtonText, 20000);
            Assert.IsType<DiagPage>(ServiceToolApp.Top());
        }

        [Fact]
        public void ModelNumberIsCopiedFromTheDiagnosisHome()
        {
            Download("860000000012");
            OpenInDemoMode("860000000012");

            // Tapping the model number on the diagnosis home copies it to the clipboard.
            Tap("tap 860000000012");

            Assert.Equal("860000000012", ((ConsoleClipboardService)DependencyService.Get<IClipboardService>()).Text);
        }

        [Fact]
        public void AdvancedFeaturesOfAModelWithoutFirmwareOfferOnlyTheApplianceDataUpdate()
        {
            // No FW file or wallet row is written for this model.
            Download("860000000013", firmware: false);
            OpenInDemoMode("860000000013");
            Tap("tap " + LocalizationResource.AdvancedFeaturesText);

            // The firmware update control is shown as disabled.
            Assert.Contains("(disabled)", Tap("tap " + LocalizationResource.FirmwareUpdateTitle));
            Assert.Contains(LocalizationResource.GeneralDiagnosisMessage, Tap("tap " + LocalizationResource.ApplianceDataUpdate));
        }

        /// <summary>
        /// A model downloaded for EMEA, stored as the model download stores it: the model, its
        /// region, and its test script, setting file and (unless told) firmware, each in the
        /// download folder of its type with a wallet row.
        /// </summary>
        static void Download(string modelNo, string acceptedModelHex = ApplianceModelHex, bool firmware = true, string settingFile = null)
        {
            // Every downloaded model is a dishwasher with import status true and a fixed hash.
            var model = new ModelImport { ModelNo = modelNo, Description = "Dishwasher " + modelNo, Hash = "1", ImportStatus = true, ImportDate = DateTime.Now };
            // Blocks until the model is stored; the model's ModelImportId is used for the region
            // map and the wallet rows below.
            AppFactory.GetDb().InsertModelImportDataAsync(model).Wait();
            // The EMEA region map is what makes Model and the app's model list find the model.
            AppFactory.GetDb().InsertRegionModelMapAsync(new RegionModelMap { ModelImportId = model.ModelImportId, RegionID = (int)Constants.RegionId.EMEA, MapLoadDate = DateTime.Now }).Wait();
            var files = new List<(string Type, string Name, string Content)>
            {
                ("TS", modelNo + "_TS.json", ScriptTemplate.Replace('\'', '"').Replace("MODEL_HEX", acceptedModelHex)),
                ("SF", modelNo + "_SF.bin", settingFile ?? "settings of " + modelNo),
            };
            if (firmware)
            {
                files.Add(("FW", modelNo + "_FW.hex", FirmwareRecordFile));
            }
            foreach (var (type, name, content) in files)
            {
                // Each file goes into the download path for the model number, its name and its
                // type.
                string path = AppFactory.Resolve<IPlatformService>().GetLocalDownloadPath(modelNo, name, type);
                File.WriteAllText(path, content);
                var wallet = new TestScriptWallet { ModelImportId = model.ModelImportId, FileType = type, FileName = name, LocalPath = path, Status = true, Hash = "1", TestScripDownloadDate = DateTime.Now, ReleaseDate = new DateTime(2024, 5, 6) };
                // The part number, as the model download writes it.
                typeof(TestScriptWallet).GetProperty(nameof(TestScriptWallet.PartNumber)).SetValue(wallet, type + "-" + modelNo);
                AppFactory.GetDb().InsertFileRecordAsync(wallet).Wait();
            }
        }

        static ModelImport Model(string modelNo)
        {
            // Single throws unless exactly one EMEA model has this number.
            return AppFactory.GetDb().GetParticularModelusingModelNoAsync(modelNo, (int)Constants.RegionId.EMEA).Result.Single();
        }

        /// <summary>
        /// From the app's start at Home: demo mode switched on in Settings, then the model chosen
        /// from the Diagnostics list, which opens its diagnosis home.
        /// </summary>
        static void OpenInDemoMode(string modelNo)
        {
            ServiceToolApp.StartAtHome();
            Tap("menu");
            Tap("item Settings");
            // Toggling demo mode returns the settings screen with the switch shown as on.
            Assert.Contains("switch " + LocalizationResource.DemoMode + ": on", Tap("toggle " + LocalizationResource.DemoMode));
            // The UI switch must also have set the shared flag that Dispose resets.
            Assert.True(Settings.UseMockServiceLib);
            Tap("menu");
            Tap("item Home");
            // Waits until the model list on Home shows the downloaded model.
            ServiceToolApp.WaitFor(modelNo);
            Tap("item " + modelNo);
            Assert.IsType<DiagHomePage>(ServiceToolApp.Top());
        }

        static void ConnectForDiagnosis(string modelNo)
        {
            // Connecting in demo mode reaches the diagnosis menu through the mock; 20 seconds is
            // allowed for the menu.
            OpenInDemoMode(modelNo);
            Tap("tap " + LocalizationResource.DiagnosticButtonText);
            Tap("tap OK");
            ServiceToolApp.Expect(LocalizationResource.FunctionalTestButtonText, 20000);
        }

        /// <summary>
        /// The functional test's step list, and the step it starts from after the safety warning.
        /// </summary>
        static void StartFunctionalTest(string step, int timeoutMs = 10000)
        {
            Tap("tap " + LocalizationResource.FunctionalTestButtonText);
            // Dismisses the safety warning shown before the step list.
            Tap("tap OK");
            Tap("item " + step);
            // Confirms the chosen start step; the test is ready once the Start button is shown.
            Tap("tap OK");
            ServiceToolApp.Expect("[" + LocalizationResource.StartButtonText + "]", timeoutMs);
        }

        /// <summary>
        /// A command as a person gives it: the app ignores a second tap on the same control within
        /// half a second (EventDebouncer), and a control that the next page has not shown yet is
        /// tapped once it is there.
        /// </summary>
        static string Tap(string command)
        {
            // 550 ms is just past the half-second debounce: if the last command was 200 ms ago,
            // this waits 350 ms.
            long wait = 550 - (Environment.TickCount64 - Interlocked.Read(ref lastCommand));
            if (wait > 0)
            {
                Thread.Sleep((int)wait);
            }
            string screen = null;
            // Repeats the command for up to 10 seconds while the control or item is not yet on
            // screen; a command that found its target is not repeated.
            Poll.Until(() => !(screen = ConsolePlatform.Execute(command)).StartsWith("(not found:") && !screen.StartsWith("no such item:"), 10000);
            // The time is stored after the command, so the next wait counts from when this one
            // finished.
            Interlocked.Exchange(ref lastCommand, Environment.TickCount64);
            return screen;
        }

        static List<string> Regex(string text, string pattern)
        {
            // Returns every match of the pattern; tests count them to tally status markers in a
            // report.
            return System.Text.RegularExpressions.Regex.Matches(text, pattern).Select(match => match.Value).ToList();
        }
    }
}
