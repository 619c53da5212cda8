/*
 * Connects iikoFront to the provider layer. CheckAsync goes to IikoFrontChecker and uses the
 * custom folder once SetCustomDirectory has set one. Install, uninstall, start, restart and update
 * do nothing and return an empty SoftwareResponse.
 */
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using System;
using System.Threading.Tasks;

namespace ServiceApp.Services.SoftwareServices.Checkers;

/// <summary>
/// Провайдер для iikoFront.
/// </summary>
public class IikoFrontProvider : ISoftwareProvider
{
    private readonly ISoftwareChecker _checker;
    /// <summary>
    /// This stays null until SetCustomDirectory is called. After that, every CheckAsync tests only
    /// this folder; setting null brings back the full search.
    /// </summary>
    private string _customPath;

    public SoftwareType Type => SoftwareType.IikoFront;

    public IikoFrontProvider(IikoFrontChecker checker)
    {
        _checker = checker;
    }
    /// <summary>
    /// Установить свой путь к директории iikoFront
    /// </summary>
    public void SetCustomDirectory(string path)
    {
        _customPath = path;
    }
    public Task<Software> CheckAsync()
    {
        if (_customPath != null)
        {
            return _checker.Check(_customPath);
        }
        return _checker.Check();
    }
    /// <summary>
    /// These operations are not implemented for iikoFront; each returns a completed task with a
    /// new, empty response.
    /// </summary>
    public Task<SoftwareResponse> InstallAsync() => Task.FromResult(new SoftwareResponse());
    public Task<SoftwareResponse> UninstallAsync() => Task.FromResult(new SoftwareResponse());
    public Task<SoftwareResponse> StartAsync() => Task.FromResult(new SoftwareResponse());
    public Task<SoftwareResponse> RestartAsync() => Task.FromResult(new SoftwareResponse());
    public Task<SoftwareResponse> UpdateAsync() => Task.FromResult(new SoftwareResponse());
}
