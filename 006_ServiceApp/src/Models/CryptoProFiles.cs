namespace ServiceApp.Models;

/// <summary>
/// Пути к файлам, скачанным с сервера КриптоПро:
/// основной установщик, установщик сертификатов и скрипт удаления.
/// </summary>
public class CryptoProFiles
{
    /// <summary>
    /// Полный путь к основному установщику КриптоПро.
    /// </summary>
    public string CryptoProSetup { get; set; } = string.Empty;

    /// <summary>
    /// Полный путь к установщику корневых и пользовательских сертификатов.
    /// </summary>
    public string CertSetup { get; set; } = string.Empty;

    /// <summary>
    /// Полный путь к скрипту удаления завершения работы КриптоПро.
    /// </summary>
    public string Uninstaller { get; set; } = string.Empty;

    /// <summary>
    /// Признак успешной подготовки всех обязательных файлов.
    /// </summary>
    public bool AllDownloaded =>
        !string.IsNullOrWhiteSpace(CryptoProSetup) &&
        !string.IsNullOrWhiteSpace(CertSetup) &&
        !string.IsNullOrWhiteSpace(Uninstaller);
}
