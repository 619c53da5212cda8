/*
 * Keeps the details and country configuration of the logged-in user in memory after fetching them
 * from the authenticated API. It also copies the username, country and roles into the settings
 * service, so they can still be read when no user has been fetched. FetchUserDetailsFromMyValdano
 * and FetchUserCountryConfiguration must run before the in-memory getters return anything but null
 * or defaults. Reset clears both and the analytics user state, while the LastLoggedIn getters read
 * only from settings and so still answer after Reset.
 */
using ServiceApp.Core.Dtos.Incoming;
using ServiceApp.Core.Dtos.Outgoing;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ServiceApp.Core.Services
{
    public class UserService : IUserService
    {
        private readonly IApiClient apiClient;
        private readonly IAnalyticsService analyticsService;
        private readonly ISettingsService settingsService;

        /// <summary>
        /// Null until FetchUserDetailsFromMyValdano gets a user and again after Reset; every getter
        /// that reads it uses null-conditional access and returns null in that case.
        /// </summary>
        private ServiceApp.Core.Models.User user;
        private UserCountryConfigurationDto countryConfiguration;

        /// <summary>
        /// Fallback role set, so GetUserRoles yields ServiceFull instead of null when settings hold
        /// no roles.
        /// </summary>
        private static readonly UserRole[] DefaultUserRoles = new[] { UserRole.ServiceFull };
        private const string DefaultUserName = "Unknown";

        public UserService(IApiClient apiClient, IAnalyticsService analyticsService, ISettingsService settingsService)
        {
            this.apiClient = apiClient;
            this.analyticsService = analyticsService;
            this.settingsService = settingsService;
        }

        public ServiceApp.Core.Models.User GetUserDetails()
        {
            return user;
        }

        public IEnumerable<UserRole> GetUserRoles()
        {
            var storedRoles = settingsService.Get<UserRole[]>("LastLoggedInUserRoles");
            return storedRoles ?? DefaultUserRoles;
        }

        public async Task FetchUserDetailsFromMyValdano()
        {
            // A null response leaves user null and skips every Store below, so the last-logged-in
            // values from an earlier login stay as they were.
            this.user = await apiClient.PostRequestAuthenticated<ServiceApp.Core.Models.User, BaseRequest>("/user/getuserdetails", new BaseRequest());
            if (this.user != null)
            {
                // Store the username of the logged in user in the settings service so that the settings for the 
                // last logged in user can be accessed when the app is started without network availability and 
                // without active login session.
                settingsService.Store("LastLoggedInUserName", this.user.Username);

                // Store country of last logged in user for being able to show changelog of the last logged in user
                settingsService.Store("LastLoggedInUserCountry", this.user.Country);

                // Unknown roles are dropped before storing; if the user has no role list, null is
                // stored.
                var userRoles = this.user?.UserRoles?.Where(r => r != UserRole.Unknown)?.ToArray();
                settingsService.Store("LastLoggedInUserRoles", userRoles);

                analyticsService.SetUser(this.user);
            }
        }

        public async Task FetchUserCountryConfiguration()
        {
            this.countryConfiguration = await apiClient.PostRequestAuthenticated<UserCountryConfigurationDto, BaseRequest>("/user/getcountryconfiguration", new BaseRequest());
        }

        public MyValdanoType GetMyValdanoType()
        {
            // None while no configuration has been fetched or after Reset.
            return countryConfiguration?.MyValdanoType ?? MyValdanoType.None;
        }

        public string GetUserCountry()
        {
            // Uppercased, e.g. "de" becomes "DE", whereas GetLastLoggedInCountry returns the
            // stored value unchanged.
            return user?.Country?.ToUpper();
        }

        public string GetLastLoggedInCountry()
        {
            return settingsService.Get<string>("LastLoggedInUserCountry");
        }

        public string GetUserLanguage()
        {
            return user?.Language?.ToLower();
        }

        public string GetUserName()
        {
            return user?.Username;
        }

        public string GetLastLoggedInUserName()
        {
            return settingsService.Get<string>("LastLoggedInUserName") ?? DefaultUserName;
        }

        public string GetUserStatus()
        {
            return user?.Status;
        }

        public bool IsActivated()
        {
            var status = GetUserStatus();
            // Only these two exact, case-sensitive strings count as activated; with no user loaded
            // the status is null and the result is false.
            return status == "Activated" || status == "Confirmed";
        }

        public void Reset()
        {
            // Settings entries are not touched, so stored names, country and roles remain
            // available after Reset.
            this.user = null;
            this.countryConfiguration = null;
            analyticsService.SetUser(null);
            analyticsService.SetMachineCount(0);
            analyticsService.SetMachineFilter(false);
        }
    }
}
