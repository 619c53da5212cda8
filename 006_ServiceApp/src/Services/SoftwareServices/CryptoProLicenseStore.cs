using ServiceApp.Interfaces;
using ServiceApp.Models;

namespace ServiceApp.Services.SoftwareServices;

/// <summary>
/// The CryptoPro licence key as the app has read it, kept in the application's config.
/// </summary>
public class CryptoProLicenseStore(IAppConfigRepository appConfigRepository) : ICryptoProLicenseStore
{
    public string Get() => appConfigRepository.Load().SoftwareConfig?.CryptoProPidKey ?? string.Empty;

    public void Upsert(string pidKey, string source, DateTime updatedAtUtc)
    {
        var config = appConfigRepository.Load();
        config.SoftwareConfig ??= new SoftwareConfig();
        config.SoftwareConfig.CryptoProPidKey = pidKey;
        config.SoftwareConfig.CryptoProPidKeySource = source;
        config.SoftwareConfig.CryptoProPidKeyUpdatedAtUtc = updatedAtUtc;
        appConfigRepository.Save(config);
    }
}
