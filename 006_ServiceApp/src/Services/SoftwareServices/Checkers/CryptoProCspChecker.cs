/*
 * Reports whether CryptoPro CSP is installed and which version it has, using ICryptoProService. It
 * compares that version with the service's TargetVersion to choose the status and the allowed
 * actions.
 */
using ServiceApp.Interfaces;
using ServiceApp.Models.Enums;
using ServiceApp.Models;
using System.Threading.Tasks;
using System;

namespace ServiceApp.Services.SoftwareServices.Checkers;

/// <summary>
/// Класс для проверки криптопровайдера КриптоПро
/// </summary>
public class CryptoProCspChecker : ISoftwareChecker
{
    private readonly ICryptoProService _cryptoProService;

    public CryptoProCspChecker(ICryptoProService cryptoProService)
    {
        _cryptoProService = cryptoProService;
    }

    /// <summary>
    /// Метод для проверки, установлен ли криптопровайдер
    /// </summary>
    public Task<ServiceApp.Models.Software> Check()
    {
        return Task.Run(async () =>
        {
            // Both service calls are awaited one after the other; the version is fetched even when
            // the provider is not installed.
            bool isCryptoProCSPInstalled = await _cryptoProService.IsInstalled();
            string version = await _cryptoProService.GetVersion();

            var actions = isCryptoProCSPInstalled ? SoftwareAction.Delete : SoftwareAction.Install;
            var status = isCryptoProCSPInstalled ? SoftwareStatus.Success : SoftwareStatus.NotInstalled;

            // The version string is parsed only when the provider is installed, and new Version
            // throws on text it cannot parse. Example: installed 4.0 against a target of 5.0 gives
            // Warning with Delete and Update.
            if (isCryptoProCSPInstalled && new Version(version) < _cryptoProService.TargetVersion)
            {
                actions = SoftwareAction.Delete | SoftwareAction.Update;
                status = SoftwareStatus.Warning;
            }

            return new ServiceApp.Models.Software
            {
                Type = SoftwareType.CryptoProCsp,
                Class = SoftwareClass.Software,
                Name = "КриптоПро CSP",
                Description = "Криптографический провайдер",
                Version = version,
                AvailableActions = actions,
                Status = status,
            };
        });
    }

    public Task<ServiceApp.Models.Software> Check(string customPath)
    {
        // No custom location applies here; the result is a completed task with null.
        return Task.FromResult<ServiceApp.Models.Software>(null);
    }
}
