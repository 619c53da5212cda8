namespace ServiceApp.Models;

/// <summary>
/// Результат разового чтения PID-ключа КриптоПро из реестра.
/// </summary>
public class CryptoProPidKeyReadResult
{
    /// <summary>
    /// Признак, что доступ к реестру КриптоПро был выполнен без внутренней ошибки
    /// чтения ветки &quot;1.5.0 / Install&quot; или её PID-параметра.
    /// </summary>
    public bool IsRegistryAvailable { get; init; }

    /// <summary>
    /// Признак успешного чтения ключа...
    /// </summary>
    public bool IsSuccess { get; init; }

    /// <summary>
    /// Считанный PID-ключ КриптоПро...
    /// </summary>
    public string PidKey { get; init; } = string.Empty;

    /// <summary>
    /// Причина, по которой чтение завершилось без ключа или с внутренней ошибкой.
    /// </summary>
    public string Reason { get; init; } = string.Empty;
}
