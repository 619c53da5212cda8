/*
 * Software settings: a path, a key with its source and UTC update time, and an install timeout
 * defaulting to 180 seconds.
 */
namespace ServiceApp.Models;

public class SoftwareConfig
{
    public string IikoFrontPath { get; set; } = string.Empty;
    public string CryptoProPidKey { get; set; } = string.Empty;
    public string CryptoProPidKeySource { get; set; } = string.Empty;
    public DateTime? CryptoProPidKeyUpdatedAtUtc { get; set; }
    public int CryptoProInstallTimeoutSeconds { get; set; } = 180;
}
