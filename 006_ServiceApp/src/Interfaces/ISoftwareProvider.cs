/*
 * Contract for managing one software type: a status check, lifecycle operations returning
 * SoftwareResponse, and a custom directory.
 */
using ServiceApp.Models.Enums;
using ServiceApp.Models;

namespace ServiceApp.Interfaces;

public interface ISoftwareProvider
{
    SoftwareType Type { get; }
    Task<Models.Software> CheckAsync();

    Task<SoftwareResponse> InstallAsync();

    Task<SoftwareResponse> UninstallAsync();

    Task<SoftwareResponse> RestartAsync();

    Task<SoftwareResponse> StartAsync();

    /// <summary>
    /// Implementers that do not override this report failure, because the parameterless
    /// SoftwareResponse sets IsSuccess to false.
    /// </summary>
    Task<SoftwareResponse> StopAsync()
    {
        return Task.FromResult(new SoftwareResponse());
    }

    Task<SoftwareResponse> UpdateAsync();
    void SetCustomDirectory(string path);
}
