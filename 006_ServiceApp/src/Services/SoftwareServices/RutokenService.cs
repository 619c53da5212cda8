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

    public async Task<bool> InstallAsync()
    {
        try
        {
            var installer = await InstallerRunner.DownloadAsync(httpClientFactory, InstallerUrl, "ServiceApp_Rutoken");
            return await InstallerRunner.RunAsync(installer, string.Empty, Timeout.InfiniteTimeSpan) == 0;
        }
        catch (Exception ex)
        {
            loggerService.Error("Не удалось установить драйверы Rutoken", ex);
            return false;
        }
    }
}
