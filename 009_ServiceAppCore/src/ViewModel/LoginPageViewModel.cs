/*
 * Runs a sign-in from the bound login form. Login checks the inputs and whether the server can be
 * reached, Authenticate posts the credentials and returns the server's answer, and StoreLogin
 * writes the session and user to the database, the preferences and AppState. Login then opens Home
 * or the EULA page. Field values live in ViewModelBase's property store, so each set raises
 * PropertyChanged only when the value changes. Every failure path ends in ShowError, and the
 * finally block restores the loading and button state.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using ServiceApp.Core.Resources.Strings;
using ServiceApp.Core.Utils;
using Xamarin.Forms;

namespace ServiceApp.Core.ViewModel
{
    /// <summary>
    /// Signs the technician in: the user name and password go to the login server, whose session
    /// is kept encoded in the AppLogin table for the downloads. Remember me keeps the login for the
    /// next starts (30 days); the EULA page follows until it has been accepted, then Home.
    /// </summary>
    public class LoginPageViewModel : ViewModelBase
    {
        /// <summary>
        /// GetValue&lt;bool&gt; yields false for a property that was never set, so without this the
        /// login button would start disabled.
        /// </summary>
        public LoginPageViewModel()
        {
            IsLoginBtnEnable = true;
        }

        public string UserName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Password
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool IsRememberMe
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// IsLoading and IsLoginBtnEnable move as a pair. Login sets them to true and false while a
        /// sign-in runs, and its finally block reverses both.
        /// </summary>
        public bool IsLoading
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool IsLoginBtnEnable
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string LoginErrorMessage
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Cleared at the start of each attempt that passes the input check, and set again with a
        /// new message by ShowError.
        /// </summary>
        public bool IsErrorMsgDisplay
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The localized texts are read from LocalizationResource on every get rather than stored.
        /// </summary>
        public string UsernamePlaceHolder => LocalizationResource.UsernamePlaceHolderText;
        public string PasswordPlaceHolder => LocalizationResource.PasswordPlaceHolderText;
        public string RemembermeText => LocalizationResource.RemembermeText;
        public string LoginButton => LocalizationResource.LoginButtonText;
        public string UserInformation => LocalizationResource.UserInformation;

        public ICommand Login_Click => new Command(async () => await Login());

        private async Task Login()
        {
            // The user name needs a non-space character, but the password only has to be
            // non-empty. A password of three spaces passes, while a user name of three spaces is
            // rejected. This return comes before the try, so the loading state is never touched.
            if (string.IsNullOrWhiteSpace(UserName) || string.IsNullOrEmpty(Password))
            {
                ShowError(LocalizationResource.LoginEmptyInputErrorMessage);
                return;
            }
            IsErrorMsgDisplay = false;
            IsLoading = true;
            IsLoginBtnEnable = false;
            try
            {
                // Returns inside the try still run the finally block, so the spinner is hidden and
                // the button re-enabled on each path.
                if (!await AppFactory.Resolve<NetworkServiceBase>().IsServerReachable(true))
                {
                    ShowError(LocalizationResource.InternetErrorMessageText);
                    return;
                }
                LoginUserDetail user = await Authenticate();
                // Three outcomes count as a refused login: null from Authenticate (a non-success
                // status or a body that deserializes to null), valid false, or no session string.
                // A timeout or network failure throws instead and ends in the catch.
                if (user == null || !user.valid || string.IsNullOrEmpty(user.session))
                {
                    ShowError(LocalizationResource.LoginErrorMessage);
                    return;
                }
                // The session is stored before the EULA check, so AppState already holds the login
                // when either page opens.
                await StoreLogin(user.session);
                // InitEula is awaited before IsEulaEnabled is read. True opens Home and false
                // opens the EULA page.
                await AppFactory.InitEula();
                if (AppFactory.IsEulaEnabled)
                {
                    await AppFactory.Resolve<INavigationService>().SetToHomePage();
                }
                else
                {
                    await AppFactory.Resolve<INavigationService>().SetEulaPage();
                }
            }
            catch (Exception ex)
            {
                AppFactory.Resolve<ILoggerService>().LogError("LoginPageViewModel::Login(), Exception", ex);
                ShowError(LocalizationResource.LoginExceptionMessage);
            }
            finally
            {
                IsLoading = false;
                IsLoginBtnEnable = true;
            }
        }

        /// <summary>
        /// Posts the user name and password; the server answers with the session and whether the
        /// user is valid. A refused request gives null.
        /// </summary>
        private async Task<LoginUserDetail> Authenticate()
        {
            using (HttpClient httpClient = new HttpClient())
            {
                // The timeout is Settings.LoginServerTimeout in seconds. When it elapses,
                // PostAsync throws, and Login's catch turns that into LoginExceptionMessage.
                httpClient.Timeout = TimeSpan.FromSeconds(Settings.LoginServerTimeout);
                httpClient.DefaultRequestHeaders.Add(Constants.APIKeyName, Constants.LoginAPIKey);
                // The request body reuses LoginUserDetail with only username and password filled.
                // The answer is deserialized into the same type.
                string body = JsonConvert.SerializeObject(new LoginUserDetail { username = UserName, password = Password });
                HttpResponseMessage response = await httpClient.PostAsync(Constants.LoginUrl, new StringContent(body, Encoding.UTF8, "application/json"));
                // The status code is logged for every answer, whether or not it succeeded.
                AppFactory.Resolve<ILoggerService>().LogInfo("LoginPageViewModel::Authenticate(), StatusCode : " + response.StatusCode);
                if (!response.IsSuccessStatusCode)
                {
                    return null;
                }
                return JsonConvert.DeserializeObject<LoginUserDetail>(await response.Content.ReadAsStringAsync());
            }
        }

        private async Task StoreLogin(string session)
        {
            IDb db = AppFactory.GetDb();
            // The stored login is deleted before the new row is inserted. AppState is filled only
            // after the insert, so AppLoginId is read afterwards.
            await db.DeleteLoginUserDetail();
            // User name and session are stored encoded with CryptAnalytics.Encode, while AppState
            // below keeps them in plain form for this run. FailedAttempts restarts at "0" and the
            // error fields are blanked.
            var login = new AppLogin
            {
                AppLoginName = CryptAnalytics.Encode(UserName),
                TokenId = CryptAnalytics.Encode(session),
                LastLoggedDate = DateTime.Now,
                FailedAttempts = "0",
                LastError = string.Empty,
                LastErrorDate = DateTime.MinValue,
                Remarks = string.Empty
            };
            // The insert returns the row count; the new row's id is set on the object, as
            // AppFactory.PopulateUserDetails reads it back on the next start.
            await db.InsertLoginUserDetail(login);
            AppState.AppLoginId = login.AppLoginId;
            AppState.UserName = UserName;
            AppState.UserSession = session;
            await db.InsertPreference(Constants.LOGIN_DATE, AppFactory.Resolve<IPlatformService>().GetGlobalDate());
            // Remember me is saved as the Constants.TRUE or Constants.FALSE preference, next to
            // the login date taken from the platform service.
            await db.InsertPreference(Constants.LOGIN_SCREEN, IsRememberMe ? Constants.TRUE : Constants.FALSE);
        }

        private void ShowError(string message)
        {
            LoginErrorMessage = message;
            IsErrorMsgDisplay = true;
        }
    }
}
