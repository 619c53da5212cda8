/*
 * Asynchronous contract to detect, query, install, delete and update-check CryptoPro. It reports
 * update stages as text through an event and exposes a target version.
 */
using ServiceApp.Models;

namespace ServiceApp.Interfaces
{
    public interface ICryptoProService
    {
        event Action<string> UpdateStageChanged;

        Task<bool> IsInstalled();
        Task<string> GetVersion();
        Task<bool> Install();
        Task<bool> Delete();
        Task<string> GetSerialNumber();
        Task<CryptoProUpdateResult> CheckForUpdates();

        Version TargetVersion { get; }
    }
}
