using System.Globalization;
using ServiceApp.Core.Infrastructure;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Helper
{
    /// <summary>
    /// The app's culture: the user's language and country as kept in the user's settings (a
    /// language the user chose wins over the one of the user's profile), else the device's.
    /// </summary>
    public class CultureHelper : ICultureHelper
    {
        private const string CustomSelectionKey = "CustomCultureSelection";

        private readonly IUserSettingsService userSettingsService;

        public CultureHelper(IUserSettingsService userSettingsService)
        {
            this.userSettingsService = userSettingsService;
        }

        public CultureInfo GetCulture() => CultureInfo.CurrentCulture;

        public CultureInfo GetUICulture() => CultureInfo.CurrentUICulture;

        public void SetCulture(CultureInfo culture)
        {
            CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = culture;
            AppResources.Culture = culture;
        }

        /// <summary>The culture of language and country (e.g. "de", "CH" gives de-CH); en-US when there is no such culture.</summary>
        public CultureInfo CreateCulture(string language, string country)
        {
            try
            {
                return string.IsNullOrEmpty(language) ? new CultureInfo(Constants.FallbackCultureName) : new CultureInfo(string.IsNullOrEmpty(country) ? language : $"{language}-{country}");
            }
            catch (CultureNotFoundException)
            {
                return new CultureInfo(Constants.FallbackCultureName);
            }
        }

        public CultureInfo GetUserCulture()
        {
            var language = userSettingsService.Get<string>(Constants.Settings.CustomerLanguage);
            return string.IsNullOrEmpty(language)
                ? CultureInfo.CurrentCulture
                : CreateCulture(language, userSettingsService.Get<string>(Constants.Settings.CustomerCountry));
        }

        /// <summary>The region of the culture; that of en-US for a culture without one.</summary>
        public RegionInfo GetRegionByCulture(CultureInfo culture)
        {
            try
            {
                return new RegionInfo(culture.Name);
            }
            catch (System.ArgumentException)
            {
                return new RegionInfo(Constants.FallbackCultureName);
            }
        }

        /// <summary>Stores the language, country and error-types country; the profile's do not replace the user's own choice.</summary>
        public void UpdateCultureSettings(string language, string country, string errorTypesCountry, bool isCustomSelection)
        {
            if (!isCustomSelection && userSettingsService.Get<bool>(CustomSelectionKey))
            {
                return;
            }

            userSettingsService.Store(Constants.Settings.CustomerLanguage, language);
            userSettingsService.Store(Constants.Settings.CustomerCountry, country);
            userSettingsService.Store(Constants.Settings.ErrorTypesCountry, errorTypesCountry);
            userSettingsService.Store(CustomSelectionKey, isCustomSelection);
        }
    }
}
