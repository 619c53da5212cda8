/*
 * Contract that builds one status text for a list of service display names.
 */
namespace ServiceApp.Interfaces
{
    public interface IServiceStatusProvider
    {
        string GetServiceStatusText(IReadOnlyList<string> displayNames);
    }
}
