/*
 * Contract with one asynchronous call that checks plugins and updates them.
 */
namespace ServiceApp.Interfaces
{
    public interface IModulesUpdateService
    {
        Task CheckAndUpdatePlugins();
    }
}
