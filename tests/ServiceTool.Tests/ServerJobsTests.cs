/*
 * Runs the whole app through ConsolePlatform text commands ("type", "tap", "menu", "item", "tab",
 * "pick", "scan") against a ServiceToolWebServer started for each test on
 * ServiceToolApp.ServerPort. The server serves files from a fresh temporary folder that holds
 * users.json with the single account technician/service. Put and PutModel lay out packs under
 * regions/EMEA/models/<model>/<type> or under servicemodule. The tests then read what the app
 * stored through AppFactory.GetDb(), its preferences and its Downloads folder. Membership in the
 * "ServiceTool" collection keeps xUnit from running these tests in parallel with each other, since
 * they share the app's static state, database and port.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ConsoleForms;
using ServiceApp.Core.Common;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.View;
using ServiceApp.View.DiagSequence;
using ServiceToolServer;
using TestHelpers;
using Xamarin.Forms;
using Xunit;

namespace ServiceTool.Tests
{
    /// <summary>
    /// The jobs that talk to the web server, from the app's start, against the server stand-in
    /// that each test starts on the app's loopback port with its own model packs.
    /// </summary>
    [Collection("ServiceTool")]
    public class ServerJobsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty packs
        /// folder.
        /// </summary>
        readonly string packs = Directory.CreateTempSubdirectory("servicetool-server").FullName;
        /// <summary>
        /// This field is not readonly because the session test replaces the server mid-test.
        /// </summary>
        ServiceToolWebServer server;

        public ServerJobsTests()
        {
            // This is the only account the server knows. LogIn's default password matches it, and
            // any other password is rejected.
            File.WriteAllText(Path.Combine(packs, "users.json"), "{ \"technician\": \"service\" }");
            // Binding to the app's own port lets the app reach this server without any other
            // setup.
            server = new ServiceToolWebServer(packs, ServiceToolApp.ServerPort);
        }

        public void Dispose()
        {
            server.Dispose();
            // The recursive delete also removes every pack a test wrote.
            Directory.Delete(packs, true);
        }

        /// <summary>
        /// Puts a file of an EMEA model pack (TS, SF, FW) or of the service module (type "servicemodule") on the server.
        /// </summary>
        void Put(string type, string name, string content, string model = null)
        {
            // For example, Put("SF", "831_SF.bin", ..., "831") writes
            // packs/regions/EMEA/models/831/SF/831_SF.bin. For any type other than servicemodule a
            // model is required, because Path.Combine throws on null.
            string folder = type == "servicemodule" ? Path.Combine(packs, type) : Path.Combine(packs, "regions", "EMEA", "models", model, type);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, name), content);
        }

        /// <summary>
        /// Writes a TS json and an SF binary, then a model.json carrying the description and the SF
        /// file's part number and node address. The description is pasted into JSON unescaped, so
        /// it must not contain quotes or backslashes.
        /// </summary>
        void PutModel(string model, string description)
        {
            Put("TS", model + ".json", "{ \"Model\": \"VSI\" }", model);
            Put("SF", model + "_SF.bin", "settings of " + model, model);
            // The model folder already exists here because the Put calls above created its TS and
            // SF subfolders.
            File.WriteAllText(Path.Combine(packs, "regions", "EMEA", "models", model, "model.json"),
                "{ \"modelDescription\": \"" + description + "\", \"files\": { \"" + model + "_SF.bin\": { \"partNumber\": \"SF-" + model + "\", \"nodeAddress\": \"3\" } } }");
        }

        /// <summary>
        /// Downloads land under DataFolder/Downloads/&lt;type&gt;/&lt;name&gt;. The service module
        /// firmware goes under "SM".
        /// </summary>
        static string LocalFile(string type, string name) => Path.Combine(ServiceToolApp.DataFolder, Constants.Downloads, type, name);

        /// <summary>
        /// The model as the app has it downloaded in EMEA, or null.
        /// </summary>
        static ModelImport Model(string number) => AppFactory.GetDb().GetParticularModelusingModelNoAsync(number, (int)Constants.RegionId.EMEA).Result.SingleOrDefault();

        /// <summary>
        /// Single throws when the preference is missing, so an unset key fails loudly.
        /// </summary>
        static string Preference(string key) => AppFactory.GetDb().GetPreferenceValue(key).Result.Single().Value;

        /// <summary>
        /// The wait is up to 10000 in the unit Poll.Until takes; Shows returns false if the page
        /// never appears.
        /// </summary>
        static bool Shows<T>() => Poll.Until(() => ServiceToolApp.Top() is T, 10000);

        /// <summary>
        /// A start on the login page (no remembered login) with the given EULA and region preferences.
        /// </summary>
        static void StartAtLogin(string eula = "True", string region = "EMEA")
        {
            // With LOGIN_SCREEN false there is no remembered login, so the start stops at the
            // login page.
            ServiceToolApp.SetPreference(Constants.LOGIN_SCREEN, Constants.FALSE);
            ServiceToolApp.SetPreference(Constants.EULA_SHOWED, eula);
            // A null region deletes the preference outright, which leaves the app with no region
            // at all, as on a first run.
            if (region == null)
            {
                ServiceToolApp.UserDatabase(db => db.Execute("DELETE FROM Preference WHERE Key = ?", Constants.REGION));
            }
            else
            {
                ServiceToolApp.SetPreference(Constants.REGION, region);
            }
            ServiceToolApp.Start();
            // The check runs at once after Start, so the login page must be the first thing shown.
            Assert.IsType<LoginPage>(ServiceToolApp.Top());
        }

        static void LogIn(string password = "service")
        {
            ConsolePlatform.Execute("type User name = technician");
            ConsolePlatform.Execute("type Password = " + password);
            ConsolePlatform.Execute("tap Log in");
        }

        internal static void LogInToHome()
        {
            StartAtLogin();
            LogIn();
            // This waits for MainPage rather than Top(), because Home is the root page once login
            // succeeds.
            Assert.True(Poll.Until(() => Application.Current.MainPage is Home, 10000));
        }

        static void OpenDownloads(string tab)
        {
            ConsolePlatform.Execute("menu");
            ConsolePlatform.Execute("item Downloads");
            ConsolePlatform.Execute("tab " + tab);
        }

        /// <summary>
        /// A full download of the region from the Downloads page, to its end.
        /// </summary>
        static void DownloadRegion()
        {
            // Waiting for the UpdateRegion text ensures the tab has loaded before Download is
            // tapped.
            OpenDownloads("Full download");
            ServiceToolApp.WaitFor(LocalizationResource.UpdateRegion);
            ConsolePlatform.Execute("tap Download");
            // A full download gets up to 15000, longer than the other waits.
            ServiceToolApp.WaitFor(LocalizationResource.CompletedText, 15000);
        }

        [Fact]
        public void LogInAnswersEmptyFieldsAndAWrongPasswordThenOpensTheEulaAndIsRemembered()
        {
            // EULA_SHOWED is false, so a successful login leads to the EULA rather than Home.
            StartAtLogin(eula: Constants.FALSE);

            ConsolePlatform.Execute("type User name = technician");
            // Only the user name has been typed, so tapping Log in hits the empty-field check.
            Assert.Contains(LocalizationResource.LoginEmptyInputErrorMessage, ConsolePlatform.Execute("tap Log in"));
            LogIn("wrong");
            ServiceToolApp.Expect(LocalizationResource.LoginErrorMessage, 5000);
            Assert.IsType<LoginPage>(ServiceToolApp.Top());

            ConsolePlatform.Execute("type Password = service");
            // Remember me is what makes LOGIN_SCREEN true below.
            ConsolePlatform.Execute("toggle Remember me");
            ConsolePlatform.Execute("tap Log in");
            Assert.True(Shows<Eula>());
            Assert.Equal(Constants.TRUE, Preference(Constants.LOGIN_SCREEN));
            AppLogin login = AppFactory.GetDb().GetLoginUserDetailsAsync().Result.Single();
            Assert.Equal(login.AppLoginId, AppState.AppLoginId);
            // The stored row does not hold the user name as it was typed.
            Assert.NotEqual("technician", login.AppLoginName);

            // A start a second later (the login date is kept to the second) skips the login; the
            // user comes back from the AppLogin row.
            Thread.Sleep(1100);
            // Clearing the in-memory user forces the restore to come from the stored AppLogin row.
            AppState.UserName = AppState.UserSession = string.Empty;
            ServiceToolApp.Start();
            // The login is skipped, but the EULA was never accepted, so it opens first.
            Assert.IsType<Eula>(ServiceToolApp.Top());
            Assert.True(Poll.Until(() => AppState.UserName == "technician", 5000));
        }

        [Fact]
        public void AcceptingTheEulaOpensHomeAndIsKept()
        {
            StartAtLogin(eula: Constants.FALSE);
            LogIn();
            Assert.True(Shows<Eula>());

            ConsolePlatform.Execute("tap Accept");

            Assert.True(Poll.Until(() => Application.Current.MainPage is Home, 5000));
            Assert.Equal(Constants.TRUE, Preference(Constants.EULA_SHOWED));
        }

        [Fact]
        public void LogOutOpensTheLoginAndTheNextStartAsksForItAgain()
        {
            LogInToHome();
            ConsolePlatform.Execute("menu");
            ConsolePlatform.Execute("item Log out");

            Assert.True(Shows<LoginPage>());
            // Logging out resets the remembered-login preference, which is why the next Start
            // stops at the login page.
            Assert.Equal(Constants.FALSE, Preference(Constants.LOGIN_SCREEN));
            ServiceToolApp.Start();
            Assert.IsType<LoginPage>(ServiceToolApp.Top());
        }

        [Fact]
        public void FirstRunRegionChoiceDownloadsTheRegionWithTheServiceModuleFirmware()
        {
            // There are two models plus service module firmware with its version.txt.
            PutModel("831000000001", "Dishwasher D831");
            PutModel("831000000002", "Washing machine W831");
            Put("servicemodule", "ServiceModule_3.0.0.bin", "service module firmware 3.0.0");
            Put("servicemodule", "version.txt", "3.0.0");
            // A null region makes the app ask for one after login.
            StartAtLogin(region: null);
            LogIn();

            ServiceToolApp.WaitFor(LocalizationResource.SelectRegin);
            ConsolePlatform.Execute("item Europe, Middle East and Africa");
            ServiceToolApp.Expect(LocalizationResource.Synchronizelabel, 5000);
            ConsolePlatform.Execute("tap OK");
            string done = ServiceToolApp.WaitFor(LocalizationResource.CompletedText, 15000);

            // The pattern allows any spacing around the count and needs whitespace after it, so
            // "20" would not match.
            Assert.Matches(@"Files downloaded :\s+2\s", done);
            Assert.Equal("EMEA", Preference(Constants.REGION));
            // Single means exactly one firmware row, and its version comes from version.txt.
            ServiceFirmupdateWallet firmware = AppFactory.GetDb().GetFirmwareFileDetails().Result.Single();
            Assert.Equal(("ServiceModule_3.0.0.bin", "3.0.0"), (firmware.FileName, firmware.Version));
            Assert.Equal("service module firmware 3.0.0", File.ReadAllText(LocalFile("SM", "ServiceModule_3.0.0.bin")));
            Assert.Equal("settings of 831000000002", File.ReadAllText(LocalFile("SF", "831000000002_SF.bin")));
            // The part number from model.json is stored per settings file name.
            Assert.Equal("SF-831000000001", AppFactory.GetDb().GetSettingByName("831000000001_SF.bin").Result.Single().PartNumber);

            ConsolePlatform.Execute("tap OK");
            // Home lists models as "number | description".
            string home = ServiceToolApp.WaitFor("Washing machine W831");
            Assert.Contains("831000000001 | Dishwasher D831", home);
        }

        [Fact]
        public void SettingsRegionIsTheRegionTheDownloadsAskTheServerFor()
        {
            PutModel("831500000001", "Dishwasher D8315");
            LogInToHome();
            ConsolePlatform.Execute("menu");
            ConsolePlatform.Execute("item Settings");

            // Picking a region writes the preference at once.
            ConsolePlatform.Execute("pick Select region = North America");
            Assert.Equal("NAR", Preference(Constants.REGION));
            OpenDownloads("Full download");
            // The packs hold only EMEA models, so the NAR download finds none.
            ServiceToolApp.Expect(LocalizationResource.NoModelsAvailableForDownloadErrorText, 5000);

            ConsolePlatform.Execute("menu");
            ConsolePlatform.Execute("item Settings");
            ConsolePlatform.Execute("pick Select region = Europe, Middle East and Africa");
            OpenDownloads("Full download");
            ServiceToolApp.Expect(LocalizationResource.UpdateRegion, 5000);
        }

        [Fact]
        public void ModelNumbersAreAddedDeletedAndDownloaded()
        {
            PutModel("832000000001", "Dishwasher D832");
            LogInToHome();
            OpenDownloads("Model number");

            // This number does not exist on the server; it is added only to be deleted.
            ConsolePlatform.Execute("type Enter model number = 832000000009");
            ConsolePlatform.Execute("tap add");
            ConsolePlatform.Execute("tap delete");
            Assert.Contains(LocalizationResource.RemoveModelNumber, ServiceToolApp.WaitFor("-- popup --"));
            ConsolePlatform.Execute("tap OK");
            // After the confirmed delete, the list is empty again.
            Assert.DoesNotContain("832000000009", ServiceToolApp.WaitFor("No model found"));
            ConsolePlatform.Execute("type Enter model number = 832000000001");
            ConsolePlatform.Execute("tap add");
            // This number is also missing on the server, so its download ends in error.
            ConsolePlatform.Execute("type Enter model number = 832999999999");
            ConsolePlatform.Execute("tap add");
            ConsolePlatform.Execute("tap Download");

            // Polling the database shows the download of the existing model has finished.
            Assert.True(Poll.Until(() => Model("832000000001") != null, 10000));
            string screen = ServiceToolApp.WaitFor("status_error");
            Assert.Contains("832000000001 | <status_success>", screen);
            Assert.Contains("832999999999 | <status_error>", screen);
            Assert.Equal("Dishwasher D832", Model("832000000001").Description);
            Assert.True(File.Exists(LocalFile("TS", "832000000001.json")));
            // A failed model leaves no import row behind.
            Assert.Null(Model("832999999999"));
        }

        [Fact]
        public void ScannedBarcodeOfAModelNotDownloadedDownloadsItAndOpensIt()
        {
            PutModel("833000000001", "Dishwasher D833");
            LogInToHome();
            ConsolePlatform.Execute("tab Automatic");

            // The scanned code is 24 digits. Its first 12, 833000000001, become the model name, as
            // the asserts below check.
            ConsolePlatform.Execute("scan 833000000001000000000000");

            // An unknown model is downloaded first and then opened on DiagHomePage.
            Assert.True(Poll.Until(() => ServiceToolApp.Top() is DiagHomePage, 10000));
            Assert.Equal("833000000001", AppState.AppIdent.ModelName);
            Assert.Equal("Dishwasher D833", Model("833000000001").Description);
        }

        [Fact]
        public void ServiceTabListsTheDownloadedModelsAndSearchesNumbersAndDescriptions()
        {
            PutModel("834000000001", "Tumble dryer T834");
            PutModel("834000000002", "Cooker hood H834");
            LogInToHome();
            DownloadRegion();
            // This OK dismisses the completion message and returns to the model list.
            ConsolePlatform.Execute("tap OK");
            ServiceToolApp.WaitFor("Cooker hood H834");

            // "tumble dryer" matches "Tumble dryer", so the search ignores case.
            string found = ConsolePlatform.Execute("type Enter model number or description = tumble dryer");
            Assert.Contains("834000000001 | Tumble dryer T834", found);
            Assert.DoesNotContain("834000000002", found);
            // "4000000002" is a substring from the middle of 834000000002.
            found = ConsolePlatform.Execute("type Enter model number or description = 4000000002");
            Assert.Contains("834000000002 | Cooker hood H834", found);
            Assert.DoesNotContain("834000000001", found);
            // "83" occurs in both numbers, and the first is among the results.
            Assert.Contains("834000000001", ConsolePlatform.Execute("type Enter model number or description = 83"));
        }

        [Fact]
        public void ReportTabListsAStoredReportAndOpensItsSteps()
        {
            LogInToHome();
            var model = new ModelImport { ModelNo = "835000000001", Description = "Dishwasher D835", Hash = "1", ImportStatus = true, ImportDate = DateTime.Now };
            // The insert is expected to fill ModelImportId, which the diagnosis row refers to.
            AppFactory.GetDb().InsertModelImportDataAsync(model).Wait();
            // Stored as a diagnosis run stores its report: the master row, its steps, then its end date.
            var diag = new ModelDiag { AppLoginId = AppState.AppLoginId, ModelImportId = model.ModelImportId, DiagStartDate = DateTime.Now.AddMinutes(-5), DiagEndDate = DateTime.Now.AddMinutes(-5) };
            AppFactory.GetDb().InsertModelDiagAsync(diag).Wait();
            AppFactory.GetDb().InsertModelDiagDetailAsync(new ModelDiagDetail { ModelDiagId = diag.ModelDiagId, StepId = 1, StepName = "Drain pump", Status = "status_error", ErrorDetail = "The pump does not run.", StepDiagDate = DateTime.Now }).Wait();
            // The end date is written last, as an update, after the steps exist.
            diag.DiagEndDate = DateTime.Now;
            AppFactory.GetDb().UpdateModelDiagEndDateAsync(diag).Wait();

            ConsolePlatform.Execute("tab Reports");
            ConsolePlatform.Execute("item 835000000001");
            ServiceToolApp.Expect("Drain pump", 5000);
            // Tapping a step by name opens a popup with its ErrorDetail.
            ConsolePlatform.Execute("tap Drain pump");

            Assert.Contains("The pump does not run.", ServiceToolApp.WaitFor("-- popup --"));
        }

        [Fact]
        public void AStoredSuccessStepWithoutPassTextShowsItsResponseData()
        {
            LogInToHome();
            var model = new ModelImport { ModelNo = "835000000002", Description = "Dishwasher D835", Hash = "1", ImportStatus = true, ImportDate = DateTime.Now };
            AppFactory.GetDb().InsertModelImportDataAsync(model).Wait();
            var diag = new ModelDiag { AppLoginId = AppState.AppLoginId, ModelImportId = model.ModelImportId, DiagStartDate = DateTime.Now.AddMinutes(-5), DiagEndDate = DateTime.Now };
            AppFactory.GetDb().InsertModelDiagAsync(diag).Wait();
            // As a step whose script has no pass text is stored: the value read, no detail.
            AppFactory.GetDb().InsertModelDiagDetailAsync(new ModelDiagDetail { ModelDiagId = diag.ModelDiagId, StepId = 1, StepName = "Model number", Status = "status_success", ResponseData = "WEE750H0H", ErrorDetail = "", StepDiagDate = DateTime.Now }).Wait();

            ConsolePlatform.Execute("tab Reports");
            ConsolePlatform.Execute("item 835000000002");
            ServiceToolApp.Expect("Model number", 5000);
            // A success step with an empty ErrorDetail shows its ResponseData when its status is
            // tapped.
            ConsolePlatform.Execute("tap status_success");

            Assert.Contains("WEE750H0H", ServiceToolApp.WaitFor("-- popup --"));
        }

        [Fact]
        public void HelpShowsTheHelpTextAndBackReturnsHome()
        {
            LogInToHome();
            ConsolePlatform.Execute("menu");

            string help = ConsolePlatform.Execute("item Help");

            // Substring(0, 30) throws if HelpPage is shorter than 30 characters.
            Assert.Contains("web: " + LocalizationResource.HelpPage.Substring(0, 30), help);
            ConsolePlatform.Execute("back");
            // Back leaves Help and lands on HomeDetailPage as the top page.
            Assert.IsType<HomeDetailPage>(ServiceToolApp.Top());
        }

        [Fact]
        public void ASessionTheServerDoesNotKnowSendsTheUserBackToTheLogin()
        {
            PutModel("837000000001", "Dishwasher D837");
            LogInToHome();
            // The server restarts and forgets its sessions.
            server.Dispose();
            // The new server reads the same packs but holds none of the old sessions.
            server = new ServiceToolWebServer(packs, ServiceToolApp.ServerPort);
            OpenDownloads("Model number");
            ConsolePlatform.Execute("type Enter model number = 837000000001");
            ConsolePlatform.Execute("tap add");
            ConsolePlatform.Execute("tap Download");

            ServiceToolApp.Expect(LocalizationResource.InvalidSessionDescription, 5000);
            // An invalid session also clears the remembered login.
            Assert.Equal(Constants.FALSE, Preference(Constants.LOGIN_SCREEN));
            ConsolePlatform.Execute("tap OK");
            Assert.True(Shows<LoginPage>());
            // The download is abandoned, so no model row is written.
            Assert.Null(Model("837000000001"));
        }

        [Fact]
        public void FilesChangedOnTheServerAreDownloadedAgainWhenTheirHashNoLongerMatches()
        {
            PutModel("836000000001", "Dishwasher D836");
            Put("servicemodule", "ServiceModule.bin", "service module firmware 4.0.0");
            Put("servicemodule", "version.txt", "4.0.0");
            LogInToHome();
            DownloadRegion();
            ConsolePlatform.Execute("tap OK");
            // This is the hash recorded by the first full download, kept for comparison below.
            string modelHash = Model("836000000001").Hash;
            OpenDownloads("Full download");
            // With nothing changed, the full download tab reports the files as already downloaded.
            ServiceToolApp.Expect(LocalizationResource.FileAlreadyDownloaded, 5000);

            // Changing file contents changes their hash, which triggers the new download.
            Put("SF", "836000000001_SF.bin", "new settings", model: "836000000001");
            Put("servicemodule", "ServiceModule.bin", "service module firmware 4.1.0");
            Put("servicemodule", "version.txt", "4.1.0");
            OpenDownloads("Model number");
            DownloadRegion();

            Assert.Equal("new settings", File.ReadAllText(LocalFile("SF", "836000000001_SF.bin")));
            Assert.NotEqual(modelHash, Model("836000000001").Hash);
            // Single shows the firmware row was replaced rather than a second one added.
            Assert.Equal("4.1.0", AppFactory.GetDb().GetFirmwareFileDetails().Result.Single().Version);
            Assert.Equal("service module firmware 4.1.0", File.ReadAllText(LocalFile("SM", "ServiceModule.bin")));
        }
    }
}
