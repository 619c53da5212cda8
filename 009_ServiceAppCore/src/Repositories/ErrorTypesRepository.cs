/*
 * Loads the error types for one country from the service and keeps them in a list that GetStored
 * hands out as it is. Refresh works out the country first: a stored user setting wins, and
 * otherwise the region of the app's current culture is used. RefreshIfEmpty fetches only while the
 * list is empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ServiceApp.Core.Infrastructure;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Repositories
{
    /// <summary>
    /// The error types (notification types) of the user's error-types country, kept until Reset;
    /// the country is the one chosen with the language, else that of the app's culture.
    /// </summary>
    public class ErrorTypesRepository : IErrorTypesRepository
    {
        private readonly IErrorTypesService errorTypesService;
        private readonly IUserSettingsService userSettingsService;
        private readonly ICultureHelper cultureHelper;
        private IList<ErrorType> errorTypes = new List<ErrorType>();

        public ErrorTypesRepository(IErrorTypesService errorTypesService, IUserSettingsService userSettingsService, ICultureHelper cultureHelper)
        {
            this.errorTypesService = errorTypesService;
            this.userSettingsService = userSettingsService;
            this.cultureHelper = cultureHelper;
        }

        public IEnumerable<ErrorType> GetStored() => errorTypes;

        /// <summary>
        /// Null when the types are not loaded yet or the list has no entry with the predictive id.
        /// </summary>
        public ErrorType GetPredictiveErrorType() => errorTypes.FirstOrDefault(e => e.Id == Constants.ErrorType.Predictive);

        public async Task Refresh()
        {
            // The culture fallback is used only when the setting is null; for example, a de-DE
            // culture gives the region code "DE".
            var country = userSettingsService.Get<string>(Constants.Settings.ErrorTypesCountry)
                          ?? cultureHelper.GetRegionByCulture(cultureHelper.GetCulture()).TwoLetterISORegionName;
            errorTypes = (await errorTypesService.GetAll(country)).ToList();
        }

        public async Task RefreshIfEmpty()
        {
            // If the service returns no types, the list stays empty and each later call here
            // fetches again.
            if (!errorTypes.Any())
            {
                await Refresh();
            }
        }

        /// <summary>
        /// Assigns a new list instead of clearing the old one, so a list returned by GetStored
        /// earlier keeps its entries.
        /// </summary>
        public void Reset() => errorTypes = new List<ErrorType>();
    }
}
