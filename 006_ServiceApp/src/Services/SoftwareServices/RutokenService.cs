using Service.Sdk.Interface;
using ServiceApp.Interfaces;

namespace ServiceApp.Services.SoftwareServices;

/// <summary>
/// Installs the Rutoken drivers: the vendor's installer is downloaded and its wizard is started for
/// the user, who completes it.
/// </summary>
public class RutokenService(IHttpClientFactory httpClientFactory, ILoggerService loggerService) : IRutokenService
{
    private const string InstallerUrl = "rutoken/rtDrivers.exe";

    public Task<bool> InstallAsync() =>
        InstallerRunner.InstallAsync(httpClientFactory, loggerService, InstallerUrl, "ServiceApp_Rutoken", "Не удалось установить драйверы Rutoken");
}
