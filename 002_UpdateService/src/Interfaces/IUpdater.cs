/*
 * Declares the asynchronous update operations: loading the plugin repository, loading a release's
 * version list, installing a given version and checking for updates, the last two wrapped in
 * Response.
 */
using UpdateService.Models;
using UpdateService.Models.DTOs;

namespace UpdateService.Interfaces
{
    public interface IUpdater
    {
        Task<Repository> GetRepository(string baseUrl);

        Task<Release> GetVersions(ApplicationInfo applicationInfo, string endPoint);

        Task<Response<Assembling>> InstallCurrentVersion(ApplicationInfo applicationInfo, Version version);

        Task<Response<Assembling>> CheckForUpdates(ApplicationInfo applicationInfo);
    }
}
