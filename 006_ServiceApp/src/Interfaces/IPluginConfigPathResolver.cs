/*
 * Contract that maps an assembly name to the path of its configuration.
 */
namespace ServiceApp.Interfaces
{
    public interface IPluginConfigPathResolver
    {
        string GetConfigPath(string assemblyName);
    }
}
