/*
 * Checks the controller through the checker's own CheckAsync and forwards install, start and stop
 * to the service, wrapping each result in a SoftwareResponse. Uninstall, restart and update return
 * a default response.
 */
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using ServiceApp.Services.SoftwareServices.Checkers;

namespace ServiceApp.Services.SoftwareServices.Providers;

public class ServiceSystemControllerProvider(
    ServiceSystemControllerChecker checker,
    IServiceSystemControllerService service)
    : ISoftwareProvider
{
    /// <summary>
    /// Held as the concrete checker type, so its CheckAsync can be called directly.
    /// </summary>
    private readonly ServiceSystemControllerChecker _checker = checker;
    private readonly IServiceSystemControllerService _service = service;
    
    public SoftwareType Type => SoftwareType.ServiceSystemController;

    
    public async Task<Software> CheckAsync()
        => await _checker.CheckAsync();

    public async Task<SoftwareResponse> InstallAsync()
        => new(await _service.InstallAsync());

    public Task<SoftwareResponse> UninstallAsync()
        => Task.FromResult(new SoftwareResponse());

    public Task<SoftwareResponse> RestartAsync()
        => Task.FromResult(new SoftwareResponse());

    public async Task<SoftwareResponse> StartAsync()
        => new(await _service.StartAsync());

    /// <summary>
    /// Forwarded to the service in the same way as StartAsync.
    /// </summary>
    public async Task<SoftwareResponse> StopAsync()
        => new(await _service.StopAsync());

    public Task<SoftwareResponse> UpdateAsync()
        => Task.FromResult(new SoftwareResponse());

    
    /// <summary>
    /// The given path is not stored, so it has no effect on CheckAsync.
    /// </summary>
    public void SetCustomDirectory(string path)
    {

    }
}
