/*
 * Provider for the CryptoPro browser plugin that only supports checking. CheckAsync passes the
 * directory given to SetCustomDirectory to the injected checker, or calls the checker's default
 * Check when no directory is set. Install, uninstall, start, restart and update each return a new
 * default SoftwareResponse and do nothing else.
 */
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using ServiceApp.Services.SoftwareServices.Checkers;

namespace ServiceApp.Services.SoftwareServices.Providers;

/// <inheritdoc/>
public class CryptoProBrowserPluginProvider : ISoftwareProvider
{
    private readonly ISoftwareChecker _checker;
    /// <summary>
    /// Null selects the checker's default lookup; an empty string still counts as set, and passing
    /// null again restores the default.
    /// </summary>
    private string _customPath = null;

    public SoftwareType Type => SoftwareType.CryptoProBrowserPlugin;

    public CryptoProBrowserPluginProvider(CryptoProBrowserPluginChecker checker) => _checker = checker;

    public void SetCustomDirectory(string path) => _customPath = path;

    public Task<Software> CheckAsync()
        => _customPath is not null
            ? _checker.Check(_customPath)
            : _checker.Check();

    public Task<SoftwareResponse> InstallAsync()
        => Task.FromResult(new SoftwareResponse());

    public Task<SoftwareResponse> UninstallAsync()
        => Task.FromResult(new SoftwareResponse());

    public Task<SoftwareResponse> StartAsync()
        => Task.FromResult(new SoftwareResponse());

    public Task<SoftwareResponse> RestartAsync()
        => Task.FromResult(new SoftwareResponse());

    public Task<SoftwareResponse> UpdateAsync()
        => Task.FromResult(new SoftwareResponse());
}
