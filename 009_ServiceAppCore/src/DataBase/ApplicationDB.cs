/*
 * Read-only SQLite access to the language and region tables. ApplicationDB holds one
 * SQLiteAsyncConnection opened from a file path. Each method logs through the ILoggerService
 * resolved from AppFactory, then returns the task of a parameterized query for the caller to
 * await. Lookups by id or short name still return a list, which is empty when no row matches.
 */
using ServiceApp.Core.Model;
using ServiceApp.Core.Interface;
using System.Collections.Generic;
using System.Threading.Tasks;
using SQLite;
using ServiceApp.Core.Common;

namespace ServiceApp.Core.DataBase
{
    public class ApplicationDB : IStaticDB
    {
        private readonly SQLiteAsyncConnection database;

        public ApplicationDB(string dbPath)
        {
            // The second argument is sqlite-net's storeDateTimeAsTicks, so DateTime columns such
            // as LoadDate are stored as ticks.
            database = new SQLiteAsyncConnection(dbPath, true);
        }

        public Task<List<LanguageModel>> GetAllLanguageAsync()
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("Getting AllLanguage info from database");
            // The bracketed table names match the class names LanguageModel and Region, which
            // sqlite-net uses as default table names.
            return database.QueryAsync<LanguageModel>("SELECT * FROM [LanguageModel]");
        }

        public Task<List<Region>> GetAllRegionAsync()
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("Getting AllRegion info from database");

            return database.QueryAsync<Region>("SELECT * FROM [Region]");
        }

        public Task<List<LanguageModel>> GetLanguageAsync(int id)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("Getting LanguageID from database : " + id);

            // The ? placeholder binds id as a parameter instead of splicing it into the SQL text.
            return database.QueryAsync<LanguageModel>("SELECT * FROM [LanguageModel] Where LangID = ?", id);
        }

        public Task<List<LanguageModel>> GetLanguageAsync(string shortName)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("Getting  LanguageShortname from database : " + shortName);

            // LangShortName has no unique attribute, so this list can hold more than one row.
            return database.QueryAsync<LanguageModel>("SELECT * FROM [LanguageModel] Where LangShortName = ?", shortName);
        }

        public Task<List<Region>> GetRegionAsync(int id)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("Getting RegionId info from database : " + id);

            return database.QueryAsync<Region>("SELECT * FROM [Region] Where RegionID = ?", id);
        }

        public Task<List<Region>> GetRegionAsync(string shortName)
        {
            AppFactory.Resolve<ILoggerService>().LogInfo("Getting RegionShortName info from database : " + shortName);

            return database.QueryAsync<Region>("SELECT * FROM [Region] Where RegionShortName = ?", shortName);
        }
    }
}
