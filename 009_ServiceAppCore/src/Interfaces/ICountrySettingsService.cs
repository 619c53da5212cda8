/*
 * Checks whether a country function is enabled and returns the current Country.
 */
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Interfaces
{
    public interface ICountrySettingsService
    {
        bool HasFunction(CountryFunctions countryFunctions);

        Country GetCountry();
    }
}
