/*
 * Holds app-wide static state and a registry of services keyed by type, and lazily creates the
 * shared script parser, user database and static application database. InitApp runs startup. It
 * loads region data and starts table creation on a background task, then waits for it. It then
 * starts a second task that reads the EULA, login and login-date preferences into the static
 * flags, waits for that too, and picks the first page from those flags. Every service must be
 * passed to Register before anything calls Resolve for it, and GetDb and GetStaticDb both depend
 * on a registered IPlatformService.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using ServiceApp.Core.Controller;
using ServiceApp.Core.DataBase;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Utils;
using ServiceApp.Core.Resources.Strings;

namespace ServiceApp.Core.Common
{
    public class AppFactory
    {
        /// <summary>
        /// Built on the first GetScriptParser call and kept, so changing
        /// Settings.UseMockScriptParser afterwards has no effect.
        /// </summary>
        private static IScriptParser _scriptParser = null;
        /// <summary>
        /// Keyed by the generic argument given to Register, not by the object's runtime type:
        /// Register&lt;IFoo&gt;(x) is found only by Resolve&lt;IFoo&gt;().
        /// </summary>
        private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
        /// <summary>
        /// Assigned by InitDatabase; InitApp and PopulateUserDetails call Wait on it, so
        /// InitDatabase has to run before either of them.
        /// </summary>
        private static Task _mainTask = null;
        /// <summary>
        /// Assigned by InitFlags; InitApp waits on it before reading the flags below.
        /// </summary>
        private static Task _dBTask = null;
        private static IDb _db;
        private static IStaticDB _sDB;
        private static string _selectedLanguage = null;

        public static bool RegionTrue = false;
        public static bool IsLocalDbUpdated = false;

        /// <summary>
        /// These three flags are overwritten from stored preferences by InitFlags, and InitApp
        /// chooses the start page from them.
        /// </summary>
        public static bool IsEulaEnabled = false;
        public static bool IsLoginEnabled = false;
        public static bool IsUserActive = true;
        public static IDiag DiagObj = null;

        /// <summary>
        /// Works as both setter and getter: a non-null argument replaces the stored language, and
        /// either way the current value comes back, so Language() only reads it.
        /// </summary>
        public static string Language(string lang = null)
        {
            if (lang != null)
            {
                _selectedLanguage = lang;
            }
            return _selectedLanguage;
        }

        /// <summary>
        /// Forwards to the registered platform service and casts the result, so an object that does
        /// not implement IServiceModuleComm raises InvalidCastException.
        /// </summary>
        public static IServiceModuleComm GetServiceModInstance(HANDLER handler = HANDLER.SERVICEBOX_HANDLER)
        {
            return (IServiceModuleComm)Resolve<IPlatformService>().GetServiceModInstance(handler);
        }

        public static IScriptParser GetScriptParser()
        {
            if (_scriptParser == null)
            {
                // The mock or real parser is chosen once, on first use, and that choice is reused
                // for every later call.
                if (Settings.UseMockScriptParser)
                {
                    _scriptParser = new MockTestScriptParser();
                }
                else
                {
                    _scriptParser = new TestScriptParser();
                }
            }
            return _scriptParser;
        }

        public static IDb GetDb()
        {
            if (_db == null)
            {
                // The file path comes from the platform service, so this throws if
                // IPlatformService is not yet registered; the log line is written only when the
                // instance is created.
                _db = new PeltarenDB(Resolve<IPlatformService>().GetDBLocalPath(Constants.USER_DB));
                Resolve<ILoggerService>().LogInfo("Creating new peltaren database");
            }
            return _db;
        }
        public static IStaticDB GetStaticDb()
        {
            if (_sDB == null)
            {
                // Same lazy pattern as GetDb, without the log line.
                _sDB = new ApplicationDB(Resolve<IPlatformService>().GetApplicationDBPath());
            }
            return _sDB;
        }

        public static void Register<T>(T service)
        {
            // Registering the same type again replaces the earlier instance.
            _services[typeof(T)] = service;
        }

        public static T Resolve<T>()
        {
            if (_services.ContainsKey(typeof(T)))
            {
                return (T)_services[typeof(T)];
            }
            // An unregistered type throws rather than returning a default value.
            throw new Exception("Service is not registered.");
        }

        /// <summary>
        /// Returns the first page. Login flag false gives LoginPage. Login flag true with an active
        /// user gives Eula when the EULA flag is false and Home when it is true. Login flag true
        /// with an inactive user gives LoginPage.
        /// </summary>
        public static PageName InitApp()
        {
            RegionHandler.SetRegionData();

            // Has to come before the Wait below, because it is what assigns _mainTask.
            InitDatabase();  // Create tables
            
            // Tables must exist before InitFlags queries preferences from them.
            _mainTask.Wait();
            
            InitFlags(); // To initialize Eula, Login, User active flags from Database..
           
            // Blocks until all three flags are read, so the branch below sees stored values rather
            // than defaults.
            _dBTask.Wait();
            PageName pageName = PageName.LoginPage;
            if (!IsLoginEnabled)
            {
                pageName = PageName.LoginPage;
            }
            else
            {
                // PopulateUserDetails is async void and is not awaited, so the AppState user
                // fields may still be loading when the page is returned.
                PopulateUserDetails();
                pageName = PageName.Home;
                if (IsUserActive)
                {
                    if (!IsEulaEnabled)
                    {
                        pageName = PageName.Eula;
                    }
                    else
                    {
                        pageName = PageName.Home;
                    }
                }
                else
                {
                    pageName = PageName.LoginPage;
                }
            }
            return pageName;
        }

        /// <summary>
        /// Only starts the work; callers must wait on _dBTask. The reads run in order, so an
        /// exception leaves the flags that were not yet read at their previous values, then logs
        /// and shows a database error popup with AppClose as its callback.
        /// </summary>
        public static void InitFlags() 
        {
            _dBTask = Task.Run(async () =>
            {
                try
                {
                    IsEulaEnabled = await isEula();  // check whether the app need to show eula
                    IsLoginEnabled = await isLogin(); // check whether the app need to show login screen
                    IsUserActive = await isUserAlive(); // check the time interval between current time and user login time
                    await RegionHandler.InitializeRegion(); // initialize the region
                }
                catch (Exception ex)
                {
                    Resolve<ILoggerService>().LogError("Appfactory::InitFlags(), Database error with exception : " + ex.Message, null);
                    await Resolve<IPopupService>().ShowError(LocalizationResource.DatabaseTitle, LocalizationResource.DatabaseError, AppClose);
                }
                return;
            });
        }

        /// <summary>
        /// Only the first preference row counts: an exact, case-sensitive "True" gives true; any
        /// other value, an empty value or no row gives false.
        /// </summary>
        private static async Task<bool> isEula()
        {
            bool value = false;
            var list = await GetDb().GetPreferenceValue(Constants.EULA_SHOWED);
            if (list != null && list.Count > 0 && !list[0].Value.Equals(string.Empty))
            {
                if (list[0].Value.Equals(Constants.TRUE))
                {                    
                    value = true;
                }
                else
                {                    
                    value = false;
                }
            }
            return value;
        }

        /// <summary>
        /// Returns true only when v1 is strictly lower than v2. For example, "1.2" against "1.10"
        /// compares minor parts 2 and 10, so the result is true. Equal or higher versions give
        /// false, and a string that Version cannot parse is logged and also gives false.
        /// </summary>
        public static bool VersionCompare(string v1, string v2)
        {
            try
            {
                Version vb = new Version(ValidateVersionString(v1));
                Version vc = new Version(ValidateVersionString(v2));

                bool ret = true;
                int res = vb.CompareTo(vc);
                if (res > 0)
                {
                    ret = false; // v1 is greater than v2
                }
                else if (res < 0)
                {
                    ret = true; // v2 is greater than v1
                }
                else
                {
                    ret = false; // v1 & v2 are equal
                }
                return ret;
            }
            catch (Exception ex)
            {
                Resolve<ILoggerService>().LogError("Appfactory::VersionCompare(), Compare version Failed.", ex);
                return false;
            }
        }
        
        private static string ValidateVersionString(string ver)
        {
            string validateVer = "1.0";
            if (!string.IsNullOrEmpty(ver))
            {
                validateVer = ver;
                string[] arr = ver.Split('.');
                int arrInt = arr.Length;
                if (arrInt <= 1)
                {
                    validateVer = ver + ".0";
                }
                else if (arrInt >= 5)
                {
                    // System.Version accepts at most four components.
                    validateVer = String.Join(".", arr, 0, 4);  //Combine 0 to 3rd Index strings into string
                }
            }
            return validateVer;
        }
        
        /// <summary>
        /// Same rule as isEula, applied to the login preference.
        /// </summary>
        private static async Task<bool> isLogin()
        {
            bool value = false;
            var list = await GetDb().GetPreferenceValue(Constants.LOGIN_SCREEN);
            if (list != null && list.Count > 0 && !list[0].Value.Equals(string.Empty))
            {
                if (list[0].Value.Equals(Constants.TRUE))
                {                    
                    value = true;
                }
                else
                {                    
                    value = false;
                }
            }
            return value;
        }

        /// <summary>
        /// True only when the stored login date is strictly between 0 and 30 days before the
        /// platform's global date. For example, 10.5 days gives true, while 30 days or more, or a
        /// login date after the global date, gives false.
        /// </summary>
        private static async Task<bool> isUserAlive()
        {
            bool value = false;
            var list = await GetDb().GetPreferenceValue(Constants.LOGIN_DATE);
            if (list != null && list.Count > 0 && !list[0].Value.Equals(string.Empty))
            {
                // Both dates are parsed with en-US rules, so month and day order does not depend
                // on the device culture.
                CultureInfo list1 = new CultureInfo("en-US");
                DateTime dtNow = Convert.ToDateTime(Resolve<IPlatformService>().GetGlobalDate(), list1);
                DateTime value1 = Convert.ToDateTime(list[0].Value, list1);
                double resDate = (dtNow - value1).TotalDays;

                if (resDate < 30 && resDate > 0)
                {
                    value = true;
                }
            }
            return value;
        }

        /// <summary>
        /// Starts table creation in the background and returns at once; a failure is logged and
        /// shows the same database error popup as InitFlags.
        /// </summary>
        public static void InitDatabase()
        {
            _mainTask = Task.Run(async () =>
            {
                try
                {
                    await GetDb().CreateTablesAsync();
                }
                catch (Exception ex)
                {
                    Resolve<ILoggerService>().LogError("Appfactory::InitDatabase(), Create database error", ex);
                    await Resolve<IPopupService>().ShowError(LocalizationResource.DatabaseTitle, LocalizationResource.DatabaseError, AppClose);
                }
                return;
            });
        }

        private static void AppClose()
        {  
        }

        /// <summary>
        /// Re-reads only the EULA flag, outside the startup sequence.
        /// </summary>
        public static async Task InitEula()
        {
            IsEulaEnabled = await isEula();
        }

        /// <summary>
        /// Blocks the calling thread until table creation ends, then copies the first logged-in
        /// user row into AppState, passing the name and token through CryptAnalytics.Decode. An
        /// empty or null result leaves AppState unchanged.
        /// </summary>
        public static async void PopulateUserDetails()
        {
            _mainTask.Wait();
            var user = await GetDb().GetLoginUserDetailsAsync();
            if (user != null && user.Count > 0)
            {
                AppState.UserName = CryptAnalytics.Decode(user[0].AppLoginName);
                AppState.UserSession = CryptAnalytics.Decode(user[0].TokenId);
                AppState.AppLoginId = user[0].AppLoginId;
            }
        }
    }
}
