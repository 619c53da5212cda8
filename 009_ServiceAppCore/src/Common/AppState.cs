/*
 * Process-wide mutable state with no locking, read and written from anywhere in the app.
 * AppFactory.PopulateUserDetails fills the user fields, and RegionDownloader reads RegionId when
 * filtering models. Each field keeps its default until something assigns it.
 */
using ServiceApp.Core.Model;

namespace ServiceApp.Core.Common
{
    public static class AppState
    {
        public static ApplianceIdentifier AppIdent;
        public static PopupInfo PopInfo;
        public static string UserName = string.Empty;
        public static string UserSession = string.Empty;
        public static int AppLoginId = 1;
        public static int RegionId = 1;
        public static int LangId = 1;
        public static string Region = "NAR";
        public static int ModelDiagId = 1;
        public static int ModelImportId = 1;
        public static TestScriptsModel TestScriptType;
        public static bool IsSuperNova = false;
        public static string Barcode = string.Empty;
        public static int TestStep = 0;
        public static VSITestScripts VSITestSteps;
        public static SuperNovaTestScripts SNTestSteps;
    }
}
