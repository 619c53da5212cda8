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

    public async Task<bool> InstallAsync()
    {
        try
        {
            var installer = await InstallerRunner.DownloadAsync(httpClientFactory, InstallerUrl, "ServiceApp_Saby");
            return await InstallerRunner.RunAsync(installer, string.Empty, Timeout.InfiniteTimeSpan) == 0;
        }
        catch (Exception ex)
        {
            loggerService.Error("Не удалось установить Saby", ex);
            return false;
        }
    }
}
