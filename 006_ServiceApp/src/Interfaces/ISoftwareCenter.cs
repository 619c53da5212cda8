/*
 * Central contract that checks all software and runs install, uninstall, update, restart, start or
 * stop for one SoftwareType, each returning a SoftwareResponse.
 */
using ServiceApp.Models;
using ServiceApp.Models.Enums;

namespace ServiceApp.Interfaces
{
    public interface ISoftwareCenter
    {
        Task<IReadOnlyList<Software>> CheckAllAsync();
        Task<SoftwareResponse> InstallAsync(SoftwareType type);
        Task<SoftwareResponse> UninstallAsync(SoftwareType type);
        Task<SoftwareResponse> UpdateAsync(SoftwareType type);
        Task<SoftwareResponse> RestartAsync(SoftwareType type);
        Task<SoftwareResponse> StartAsync(SoftwareType type);
        Task<SoftwareResponse> StopAsync(SoftwareType type);
        /// <summary>
        /// Unlike the other members this is synchronous; it sets a directory path for the given
        /// type.
        /// </summary>
        void SetCustomDirectory(SoftwareType type, string path);
    }
}
