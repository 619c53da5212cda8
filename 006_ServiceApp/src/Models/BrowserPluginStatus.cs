namespace ServiceApp.Models;

/// <summary>
/// Модель описывает статус плагина браузера для отображения в UI.
/// </summary>
public class BrowserPluginStatus
{
    /// <summary>
    /// Название браузера.
    /// </summary>
    public string BrowserName { get; set; } = string.Empty;

    /// <summary>
    /// Путь к иконке браузера.
    /// </summary>
    public string IconPath { get; set; } = string.Empty;

    /// <summary>
    /// Признак установки плагина.
    /// </summary>
    public bool IsInstalled { get; set; }
}
