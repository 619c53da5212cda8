using Microsoft.Win32;
using ServiceApp.Interfaces;
using ServiceApp.Models;

namespace ServiceApp.Services.SoftwareServices;

/// <summary>
/// Reads the PID key of an installed CryptoPro CSP from its "1.5.0 / Install" registry branch, in the
/// 64-bit view first, then the 32-bit one.
/// </summary>
public class CryptoProRegistryReader : ICryptoProRegistryReader
{
    private const string InstallKeyPath = @"SOFTWARE\Crypto Pro\1.5.0\Install";
    private const string PidValueName = "PID";

    public CryptoProPidKeyReadResult TryReadPidKey()
    {
        try
        {
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                using var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view);
                using var key = baseKey.OpenSubKey(InstallKeyPath);
                if (key?.GetValue(PidValueName) is string pidKey && !string.IsNullOrWhiteSpace(pidKey))
                {
                    return new CryptoProPidKeyReadResult
                    {
                        IsRegistryAvailable = true,
                        IsSuccess = true,
                        PidKey = pidKey.Trim()
                    };
                }
            }

            return new CryptoProPidKeyReadResult
            {
                IsRegistryAvailable = true,
                Reason = "PID-ключ КриптоПро в реестре не найден."
            };
        }
        catch (Exception ex)
        {
            return new CryptoProPidKeyReadResult
            {
                IsRegistryAvailable = false,
                Reason = "Ошибка чтения реестра КриптоПро: " + ex.Message
            };
        }
    }
}
