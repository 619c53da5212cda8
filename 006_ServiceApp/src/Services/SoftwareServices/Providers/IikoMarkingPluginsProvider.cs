/*
 * Reports the state of marking verification plugins through the checker, using a path from
 * SetCustomDirectory once one is set. Uninstall deletes the matching plugin folders under the
 * Plugins folder of the configured SoftwareConfig.IikoFrontPath. Install, restart, start and
 * update return a default response without doing any work.
 */
using System.Text.RegularExpressions;
using Service.Sdk.Interface;
using Service.Sdk.Models;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using ServiceApp.Services.SoftwareServices.Checkers;

namespace ServiceApp.Services.SoftwareServices.Providers;

public class IikoMarkingPluginsProvider(
    IikoMarkingPluginsChecker checker,
    IAppConfigRepository appConfigRepository,
    ILoggerService logger)
    : ISoftwareProvider
{
    public SoftwareType Type { get; } = SoftwareType.MarkingVerificationPlugin;

    private readonly ISoftwareChecker _checker = checker;
    private readonly IAppConfigRepository _appConfigRepository = appConfigRepository;
    private readonly ILoggerService _logger = logger;
    
    /// <summary>
    /// Null until SetCustomDirectory is called; after that, every CheckAsync passes it to the
    /// checker.
    /// </summary>
    private string? _customPath;
    
    public Task<Software> CheckAsync()
    {
        if (_customPath is not null)
            return _checker.Check(_customPath);
        
        return _checker.Check();
    }

    public Task<SoftwareResponse> InstallAsync()
    {
        return Task.FromResult(new SoftwareResponse());
    }

    public async Task<SoftwareResponse> UninstallAsync()
    {
        // The repository's Load is called on each uninstall, not cached in this class.
        var pluginsDir = Path.Combine(_appConfigRepository.Load().SoftwareConfig.IikoFrontPath, "Plugins");

        if (!Directory.Exists(pluginsDir))
            return new SoftwareResponse(false, "Не удается найти директорию");

        // Both patterns are plain substrings matched anywhere in the folder name, ignoring case,
        // so a folder named "XAlcoholMarkingPluginY" also matches.
        var regex = new Regex("OnlineMarkingVerificationPlugin", RegexOptions.IgnoreCase);
        var regex2 = new Regex("AlcoholMarkingPlugin", RegexOptions.IgnoreCase);
        var subDirs = Directory.GetDirectories(pluginsDir);
        foreach (var dir in subDirs)
        {
            var name = Path.GetFileName(dir);
            if (regex.IsMatch(name) || regex2.IsMatch(name))
                Directory.Delete(dir, true);
        }

        // Success is reported even when no folder matched.
        return new SoftwareResponse(true, string.Empty);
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

    public void SetCustomDirectory(string path)
    {
        _customPath = path;
    }
}
