/*
 * Outcome codes used by Response and UpdaterException. Success is zero, so a new Response reports
 * Success until its Status is set.
 */
namespace UpdateService.Models.Enums
{
    public enum ResponseStatus
    {
        Success = 0,
        ServerRequestError,
        FileManagementError,
        PluginsNotFoundOnCdn,
        AssemblyIdNotFound,
        LicenceIdNotFound,
        FileNotFound,
        ServerError,
        UnknownError
    }
}
