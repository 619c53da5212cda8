using Microsoft.Win32;
using Service.Sdk.Interface;
using ServiceApp.Interfaces;
using ServiceApp.Models;

namespace ServiceApp.Services.SoftwareServices;

/// <summary>
/// CryptoPro CSP: found through its uninstall record; installed, removed and updated with the files
/// downloaded from the tools server. The licence key goes to the installer only as the app has read
/// and stored it.
/// </summary>
public class CryptoProService(
    IHttpClientFactory httpClientFactory,
    ICryptoProLicenseStore licenseStore,
    ICryptoProRegistryReader registryReader,
    IAppConfigRepository appConfigRepository,
    ILoggerService loggerService) : ICryptoProService
{
    private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    private static readonly string[] DisplayNames = ["КриптоПро CSP", "CryptoPro CSP"];
    private const string DownloadFolder = "ServiceApp_CryptoPro";
    private const int RebootRequiredExitCode = 3010;

    public event Action<string> UpdateStageChanged;

    public Version TargetVersion { get; } = new(5, 0);

    public Task<bool> IsInstalled() => Task.Run(() => FindInstalledVersion() != null);

    public Task<string> GetVersion() => Task.Run(() => FindInstalledVersion() ?? string.Empty);

    public async Task<bool> Install()
    {
        try
        {
            UpdateStageChanged?.Invoke("Скачивание файлов КриптоПро");
            var cryptoProSetup = await InstallerRunner.DownloadAsync(httpClientFactory, "cryptopro/CSPSetup.exe", DownloadFolder);
            var certSetup = await InstallerRunner.DownloadAsync(httpClientFactory, "cryptopro/CertSetup.exe", DownloadFolder);

            UpdateStageChanged?.Invoke("Установка КриптоПро CSP");
            var pidKey = await GetSerialNumber();
            var arguments = "-silent -noreboot -nodlg" +
                            (string.IsNullOrWhiteSpace(pidKey) ? string.Empty : $" -args \"PIDKEY={pidKey}\"");
            var exitCode = await InstallerRunner.RunAsync(cryptoProSetup, arguments, GetInstallTimeout());
            if (exitCode is not (0 or RebootRequiredExitCode))
                return false;

            UpdateStageChanged?.Invoke("Установка сертификатов");
            return await InstallerRunner.RunAsync(certSetup, "-silent", GetInstallTimeout()) == 0;
        }
        catch (Exception ex)
        {
            loggerService.Error("Не удалось установить КриптоПро CSP", ex);
            return false;
        }
    }

    public async Task<bool> Delete()
    {
        try
        {
            UpdateStageChanged?.Invoke("Скачивание файлов КриптоПро");
            var uninstaller = await InstallerRunner.DownloadAsync(httpClientFactory, "cryptopro/cspclean.exe", DownloadFolder);

            UpdateStageChanged?.Invoke("Удаление КриптоПро CSP");
            return await InstallerRunner.RunAsync(uninstaller, string.Empty, GetInstallTimeout()) is 0 or RebootRequiredExitCode;
        }
        catch (Exception ex)
        {
            loggerService.Error("Не удалось удалить КриптоПро CSP", ex);
            return false;
        }
    }

    /// <summary>
    /// The stored licence key; when none is stored, the key found in the registry is stored and
    /// returned. Empty when there is neither.
    /// </summary>
    public Task<string> GetSerialNumber()
    {
        var pidKey = licenseStore.Get();
        if (!string.IsNullOrWhiteSpace(pidKey))
            return Task.FromResult(pidKey);

        var read = registryReader.TryReadPidKey();
        if (!read.IsSuccess)
        {
            loggerService.Info("Лицензионный ключ КриптоПро не прочитан: " + read.Reason);
            return Task.FromResult(string.Empty);
        }

        licenseStore.Upsert(read.PidKey, "registry", DateTime.UtcNow);
        return Task.FromResult(read.PidKey);
    }

    /// <summary>
    /// Runs the CryptoProToolset workflow, which updates CSP and its components and writes a text log
    /// and an MSI log. Exit code 0 is success, 3010 success that needs a reboot.
    /// </summary>
    public async Task<CryptoProUpdateResult> CheckForUpdates()
    {
        var logFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio", "Logs");
        var stamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        var workflowLog = Path.Combine(logFolder, $"CryptoProToolset_{stamp}.txt");
        var msiLog = Path.Combine(logFolder, $"CryptoProToolset_{stamp}_msi.log");
        try
        {
            UpdateStageChanged?.Invoke("Скачивание CryptoProToolset");
            var toolset = await InstallerRunner.DownloadAsync(httpClientFactory, "cryptopro/CryptoProToolset.exe", DownloadFolder);
            var pidKey = await GetSerialNumber();
            Directory.CreateDirectory(logFolder);

            UpdateStageChanged?.Invoke("Обновление КриптоПро CSP");
            var arguments = $"--log \"{workflowLog}\" --msi-log \"{msiLog}\"" +
                            (string.IsNullOrWhiteSpace(pidKey) ? string.Empty : $" --pidkey \"{pidKey}\"");
            var exitCode = await InstallerRunner.RunAsync(toolset, arguments, GetInstallTimeout());
            var isSuccess = exitCode is 0 or RebootRequiredExitCode;
            return new CryptoProUpdateResult
            {
                IsSuccess = isSuccess,
                RebootRequired = exitCode == RebootRequiredExitCode,
                Message = isSuccess
                    ? "КриптоПро CSP обновлён."
                    : $"Обновление КриптоПро CSP завершилось с кодом {exitCode?.ToString() ?? "таймаут"}.",
                WarningMessage = string.IsNullOrWhiteSpace(pidKey)
                    ? "Лицензионный ключ КриптоПро не найден: используется временная лицензия."
                    : string.Empty,
                WorkflowLogPath = workflowLog,
                MsiLogPath = msiLog
            };
        }
        catch (Exception ex)
        {
            loggerService.Error("Не удалось обновить КриптоПро CSP", ex);
            return new CryptoProUpdateResult { IsSuccess = false, Message = "Не удалось обновить КриптоПро: " + ex.Message };
        }
    }

    private TimeSpan GetInstallTimeout() =>
        TimeSpan.FromSeconds(appConfigRepository.Load().SoftwareConfig?.CryptoProInstallTimeoutSeconds ?? 180);

    /// <summary>
    /// DisplayVersion of the CSP uninstall record, in the 64-bit view first; null when there is none
    /// or the registry cannot be read.
    /// </summary>
    private static string FindInstalledVersion()
    {
        try
        {
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                using var uninstall = baseKey.OpenSubKey(UninstallKeyPath);
                if (uninstall == null)
                    continue;

                foreach (var name in uninstall.GetSubKeyNames())
                {
                    using var product = uninstall.OpenSubKey(name);
                    var displayName = product?.GetValue("DisplayName") as string;
                    if (displayName != null && DisplayNames.Any(n => displayName.StartsWith(n, StringComparison.OrdinalIgnoreCase)))
                        return product.GetValue("DisplayVersion") as string ?? string.Empty;
                }
            }
        }
        catch (Exception)
        {
            // An unreadable registry counts as not installed.
        }

        return null;
    }
}
