using ServiceApp.Core.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interface
{
    public interface IStaticDB
    {
        /// <summary>
        /// To get the list of Region from DB
        /// </summary>
        /// <param name="id">Region database Id</param>
        /// <returns>List of Region</returns>
        Task<List<Region>> GetRegionAsync(int id);

        /// <summary>
        /// Overloads look up by database id or by short name.
        /// </summary>
        Task<List<LanguageModel>> GetLanguageAsync(int id);

        Task<List<LanguageModel>> GetLanguageAsync(string shortName);

        Task<List<Region>> GetRegionAsync(string shortName);

        Task<List<Region>> GetAllRegionAsync();

        Task<List<LanguageModel>> GetAllLanguageAsync();
    }
}
