/*
 * Routes software actions to the provider registered for each SoftwareType and gathers the check
 * results of all providers. Each action method looks up the first provider whose Type matches;
 * when none matches it returns a new default SoftwareResponse, or does nothing for
 * SetCustomDirectory, and does not throw. CheckAllAsync runs each provider's check in turn and
 * orders the results by status.
 */
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;

namespace ServiceApp.Services;

/// <inheritdoc/>
public class SoftwareCenter : ISoftwareCenter
{
    private readonly IEnumerable<ISoftwareProvider> _providers;

    public SoftwareCenter(IEnumerable<ISoftwareProvider> providers) => _providers = providers;

    /// <summary>
    /// If several providers share a type, the first registered one wins; the providers are
    /// enumerated again on every call.
    /// </summary>
    private ISoftwareProvider Get(SoftwareType type) => _providers.FirstOrDefault(p => p.Type == type);

    /// <summary>
    /// The ?? fallback covers only a missing provider; a provider's own failures come back through
    /// its task.
    /// </summary>
    public Task<SoftwareResponse> RestartAsync(SoftwareType type) => Get(type)?.RestartAsync() ?? Task.FromResult(new SoftwareResponse());

    public Task<SoftwareResponse> StartAsync(SoftwareType type) => Get(type)?.StartAsync() ?? Task.FromResult(new SoftwareResponse());

    public Task<SoftwareResponse> StopAsync(SoftwareType type) => Get(type)?.StopAsync() ?? Task.FromResult(new SoftwareResponse());

    public void SetCustomDirectory(SoftwareType type, string path) => Get(type)?.SetCustomDirectory(path);

    public async Task<IReadOnlyList<Software>> CheckAllAsync()
    {
        var result = new List<Software>();

        // Checks run one after another, not in parallel, and an exception from any provider aborts
        // the whole call. OrderBy is stable, so results of equal rank keep provider order, and
        // null results rank last with unlisted statuses.
        foreach (var provider in _providers)
            result.Add(await provider.CheckAsync());

        // Сортировка: сначала "Не установлен", потом "Требует внимания", затем остальные
        return result.OrderBy(s => s?.Status switch
        {
            SoftwareStatus.NotInstalled => 0,
            SoftwareStatus.Warning => 1,
            SoftwareStatus.Success => 2,
            _ => 3
        }).ToList();
    }

    public Task<SoftwareResponse> InstallAsync(SoftwareType type) => Get(type)?.InstallAsync() ?? Task.FromResult(new SoftwareResponse());

    public Task<SoftwareResponse> UninstallAsync(SoftwareType type) => Get(type)?.UninstallAsync() ?? Task.FromResult(new SoftwareResponse());

    public Task<SoftwareResponse> UpdateAsync(SoftwareType type) => Get(type)?.UpdateAsync() ?? Task.FromResult(new SoftwareResponse());
}
