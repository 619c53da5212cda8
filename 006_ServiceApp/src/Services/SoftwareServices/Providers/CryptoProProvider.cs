/*
 * Adapts a CryptoPro CSP service and checker to the ISoftwareProvider contract. Detection goes
 * through the checker, using the directory from an earlier SetCustomDirectory call if one was
 * made. Install, uninstall and update pass to the service and wrap its outcome in a
 * SoftwareResponse, while start and restart do nothing.
 */
using ServiceApp.Aspects;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using ServiceApp.Services.SoftwareServices.Checkers;

namespace ServiceApp.Services.SoftwareServices.Providers;

public class CryptoProProvider(ICryptoProService service, CryptoProCspChecker checker) : ISoftwareProvider
{
    private readonly ICryptoProService _service = service;
    private readonly ISoftwareChecker _checker = checker;
    /// <summary>
    /// Stays null until SetCustomDirectory is called, then applies to every later CheckAsync call.
    /// </summary>
    private string? _customPath;

    public SoftwareType Type { get => SoftwareType.CryptoProCsp; }

    public void SetCustomDirectory(string path) { _customPath = path; }

    public Task<Software?> CheckAsync()
    {
        if (_customPath != null)
            return _checker.Check(_customPath);
        return _checker.Check();
    }

    [ExceptionsHandling("Ошибка при установке", ExceptionMode.Response)]
    public async Task<SoftwareResponse> InstallAsync()
    {
        bool result = await _service.Install();
        // Only the success flag is reported; the message is always empty.
        return new SoftwareResponse(result, string.Empty);
    }

    [ExceptionsHandling("Ошибка при удалении", ExceptionMode.Response)]
    public async Task<SoftwareResponse> UninstallAsync()
    {
        bool result = await _service.Delete();
        return new SoftwareResponse(result, string.Empty);
    }

    public Task<SoftwareResponse> StartAsync()
    {
        // No-op that returns a default response, as RestartAsync below also does.
        return Task.FromResult(new SoftwareResponse());
    }

    public Task<SoftwareResponse> RestartAsync()
    {
        return Task.FromResult(new SoftwareResponse());
    }

    /// <summary>
    /// Выполняет обновление КриптоПро CSP.
    /// </summary>
    [ExceptionsHandling("Ошибка при обновлении", ExceptionMode.Response)]
    public async Task<SoftwareResponse> UpdateAsync()
    {
        CryptoProUpdateResult? result = await _service.CheckForUpdates();
        // A null update result becomes a failed response with a fixed message.
        if (result == null)
            return new SoftwareResponse(false, "Не удалось обновить КриптоПро.");

        // The MSI log path from the service is exposed as ExternalLogPath.
        return new SoftwareResponse(result.IsSuccess, result.Message)
        {
            RebootRequired = result.RebootRequired,
            WorkflowLogPath = result.WorkflowLogPath,
            ExternalLogPath = result.MsiLogPath,
            WarningMessage = result.WarningMessage
        };
    }
}
