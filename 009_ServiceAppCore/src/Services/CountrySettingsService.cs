/*
 * Decides which features are switched on for the current country. The country comes from the
 * user's country, else the last logged-in country, else the device culture's region, parsed into
 * the Country enum. GetFunctions maps that country to a fixed set of flags, and HasFunction tests
 * against it. Nothing is cached, so each call resolves the country again.
 */
using System.Globalization;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Services
{
    public class CountrySettingsService : ICountrySettingsService
    {
        private readonly ICultureHelper cultureHelper;
        private readonly IUserService userService;

        public CountrySettingsService(
            ICultureHelper cultureHelper,
            IUserService userService)
        {
            this.cultureHelper = cultureHelper;
            this.userService = userService;
        }

        public bool HasFunction(CountryFunctions countryFunctions)
        {
            CountryFunctions currentCountryFunctions = GetFunctions();

            // HasFlag is true only when every bit of the argument is set. For a US user,
            // RequestVisualAssistance gives true, while for CH it gives false.
            return currentCountryFunctions.HasFlag(countryFunctions);
        }

        private string GetCultureRegion()
        {
            CultureInfo cultureInfo = cultureHelper.GetCulture();

            return cultureHelper.GetRegionByCulture(cultureInfo).TwoLetterISORegionName;
        }

        public Country GetCountry()
        {
            // Only null falls through the chain, so an empty string from the user service stops
            // here and later parses to Unknown.
            string userRegion = userService.GetUserCountry() ?? userService.GetLastLoggedInCountry() ?? GetCultureRegion();

            // This TryParse overload is case-sensitive, so "de" does not match DE and gives
            // Unknown.
            return System.Enum.TryParse(userRegion, out Country country) ? country : Country.Unknown;
        }

        /// <summary>
        /// The returned value is the whole feature set for the country; combined cases join several
        /// flags with a bitwise OR.
        /// </summary>
        private CountryFunctions GetFunctions()
        {
            switch (GetCountry())
            {
                case Country.AT:
                    return CountryFunctions.RequestVisualAssistance;
                case Country.CA:
                    return CountryFunctions.AllowChangingLanguage
                          | CountryFunctions.RequestVisualAssistance;
                case Country.CH:
                    return CountryFunctions.AllowChangingLanguage;
                case Country.CN:
                    return CountryFunctions.ShowDataUsageHint;
                case Country.CZ:
                    return CountryFunctions.EnableShop;
                case Country.DE:
                    return CountryFunctions.EnableShop
                        | CountryFunctions.RequestVisualAssistance
                        | CountryFunctions.ShowApplicationOptions;
                case Country.ES:
                    return CountryFunctions.EnableShop
                        | CountryFunctions.ShowServiceAgreementInformation;
                case Country.FR:
                    return CountryFunctions.EnableShop;
                case Country.GB:
                    return CountryFunctions.DisableOrderTabPatternRecognition;
                case Country.IT:
                    return CountryFunctions.EnableShop;
                case Country.MX:
                    return CountryFunctions.RequestVisualAssistance;
                case Country.NL:
                    return CountryFunctions.EnableShop;
                case Country.TR:
                    return CountryFunctions.RequestVisualAssistance;
                case Country.US:
                    return CountryFunctions.HideClosedCallsAfter30Days
                        | CountryFunctions.MaxTwoOpenCasesPer48Hours
                        | CountryFunctions.RequestVisualAssistance;
                case Country.JP:
                    return CountryFunctions.DisablePatternRecognition;
                case Country.TW:
                    return CountryFunctions.DisableOrderTabPatternRecognition;
                // Unknown and every country without a case get no features.
                default:
                    return CountryFunctions.None;
            }
        }
    }
}
