using Service.Sdk.Interface;
using ServiceApp.Interfaces;

namespace ServiceApp.Services.SoftwareServices;

/// <summary>
/// Installs the Saby desktop application (Saby Center): the installer is downloaded and started for
/// the user, who completes it.
/// </summary>
public class SabyService(IHttpClientFactory httpClientFactory, ILoggerService loggerService) : ISabyService
{
    private const string InstallerUrl = "saby/saby-setup.exe";

    public Task<bool> InstallAsync() =>
        InstallerRunner.InstallAsync(httpClientFactory, loggerService, InstallerUrl, "ServiceApp_Saby", "Не удалось установить Saby");
}
