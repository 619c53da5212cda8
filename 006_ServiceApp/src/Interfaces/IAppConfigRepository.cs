/*
 * Contract for loading and saving the application's AppConfig settings object.
 */
using ServiceApp.Models;

namespace ServiceApp.Interfaces
{
    public interface IAppConfigRepository
    {
        AppConfig Load();
        void Save(AppConfig settings);
    }
}
