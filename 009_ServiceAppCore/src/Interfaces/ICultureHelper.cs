/*
 * Culture access: read the current culture and UI culture, set the culture, build one from
 * language and country, and get the user's culture and its region. It also updates language,
 * country and error-type country settings with a custom-selection flag.
 */
using System.Globalization;

namespace ServiceApp.Core.Interfaces
{
    public interface ICultureHelper
    {
        CultureInfo GetCulture();
        CultureInfo GetUICulture();
        void SetCulture(CultureInfo culture);
        CultureInfo CreateCulture(string language, string country);
        CultureInfo GetUserCulture();
        RegionInfo GetRegionByCulture(CultureInfo culture);
        void UpdateCultureSettings(string language, string country, string errorTypesCountry, bool isCustomSelection);
    }
}
