/*
 * Decides whether update information should be shown and finds a reachable localized page for it.
 * The last checked app version is kept in user settings. IsFirstStartAfterUpdate therefore stays
 * true on every start until MarkAppVersionAsChecked stores the current AppVersion.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Services
{
    public class UpdateInfoService : IUpdateInfoService
    {
        private readonly IAppEnvironment appEnvironment;
        private readonly ICultureHelper cultureHelper;
        private readonly IUserSettingsService userSettingsService;

        public UpdateInfoService(IAppEnvironment appEnvironment, ICultureHelper cultureHelper, IUserSettingsService userSettingsService)
        {
            this.appEnvironment = appEnvironment;
            this.cultureHelper = cultureHelper;
            this.userSettingsService = userSettingsService;
        }

        public bool IgnoreUpdateInfo()
        {
            return userSettingsService.Get<bool>("IgnoreUpdateInfo");
        }

        public bool IsFirstStartAfterUpdate()
        {
            var lastVersionCheck = userSettingsService.Get<string>("LastVersionUpdateInfoCheck");
            // A missing or empty stored value counts as a first start, as does any stored version
            // that differs from AppVersion by exact string comparison.
            return string.IsNullOrEmpty(lastVersionCheck) || (lastVersionCheck != appEnvironment.AppVersion);
        }

        public void MarkAppVersionAsChecked()
        {
            userSettingsService.Store("LastVersionUpdateInfoCheck", appEnvironment.AppVersion);
        }

        /// <summary>
        /// Reads the URL from the resources for the given culture, or the UI culture when none is
        /// given, and returns it if reachable. Otherwise it tries the en-US resource and returns
        /// null when neither is reachable.
        /// </summary>
        public async Task<string> GetUrlIfAccessible(string resourceName, CultureInfo culture = null)
        {
            var url = GetWebsiteUrl(resourceName, culture ?? cultureHelper.GetUICulture());
            if (await WebRequestHelper.IsWebsiteAccessible(url))
            {
                return url;
            }

            var fallbackUrl = GetWebsiteUrl(resourceName, new CultureInfo("en-US"));
            if (await WebRequestHelper.IsWebsiteAccessible(fallbackUrl))
            {
                return fallbackUrl;
            }

            return null;
        }

        private static string GetWebsiteUrl(string resourceName, CultureInfo culture) 
        {
            // ResourceManager.GetString falls back through parent cultures to the neutral
            // resources when a culture has no entry for the name.
            return AppSpecifics.ResourceManager.GetString(resourceName, culture);
        }
    }
}
