/*
 * Reports driver state through the checker and installs the driver through the service. CheckAsync
 * uses the path from SetCustomDirectory once one is set. Uninstall, restart, start and update
 * return a default response.
 */
using ServiceApp.Services.SoftwareServices.Checkers;
using Service.Sdk.Interface;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;

namespace ServiceApp.Services.SoftwareServices.Providers;

public class RutokenDriverProvider(
    RutokenDriverChecker checker,
    IRutokenService service)
    : ISoftwareProvider
{
    private readonly ISoftwareChecker _checker = checker;
    private readonly IRutokenService _service = service;
    
    /// <summary>
    /// While this is null, CheckAsync calls the checker's parameterless Check.
    /// </summary>
    private string? _customPath;

    public SoftwareType Type => SoftwareType.RutokenDriver;
    
    public void SetCustomDirectory(string path)
    {
        _customPath = path;
    }

    public Task<Software> CheckAsync()
    {
        if (_customPath is not null)
            return _checker.Check(_customPath);
        
        return _checker.Check();
    }

    public async Task<SoftwareResponse> InstallAsync()
    {
        // The service's result goes straight into the SoftwareResponse constructor.
        return new SoftwareResponse(await _service.InstallAsync());
    }

    public Task<SoftwareResponse> UninstallAsync()
    {
        return Task.FromResult(new SoftwareResponse());
    }

    public Task<SoftwareResponse> RestartAsync()
    {
        return Task.FromResult(new SoftwareResponse());
    }

    public Task<SoftwareResponse> StartAsync()
    {
        return Task.FromResult(new SoftwareResponse());
    }

    public Task<SoftwareResponse> UpdateAsync()
    {
        return Task.FromResult(new SoftwareResponse());
    }
}
