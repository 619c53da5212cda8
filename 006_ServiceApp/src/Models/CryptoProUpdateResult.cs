namespace ServiceApp.Models;

/// <summary>
/// Результат обновления вспомогательных компонентов КриптоПро (рабочий процесс CryptoProToolset).
/// </summary>
public class CryptoProUpdateResult
{
    /// <summary>
    /// Признак, что рабочий процесс CryptoProToolset завершился штатно
    /// (код выхода 0 — успех или 3010 — требуется перезагрузка согласно ADR).
    /// </summary>
    public bool IsSuccess { get; init; }

    /// <summary>
    /// Признак, что для завершения установки необходима перезагрузка ПК
    /// (код выхода 3010 рабочего процесса CryptoProToolset согласно ADR).
    /// </summary>
    public bool RebootRequired { get; init; }

    /// <summary>
    /// Текст сообщения для отображения в статусе плагина.
    /// </summary>
    public string Message { get; init; } = string.Empty;

    /// <summary>
    /// Опциональное предупреждение, например об отсутствии сертификата лицензии
    /// у временного ключа Trial / TrialExpired.
    /// </summary>
    public string WarningMessage { get; init; } = string.Empty;

    /// <summary>
    /// Полный путь к textual-логу рабочего процесса CryptoProToolset...
    /// </summary>
    public string WorkflowLogPath { get; init; } = string.Empty;

    /// <summary>
    /// Полный путь к binary MSI-логу рабочего процесса CryptoProToolset...
    /// </summary>
    public string MsiLogPath { get; init; } = string.Empty;
}
