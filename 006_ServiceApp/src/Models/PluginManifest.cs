namespace ServiceApp.Models;

/// <summary>
/// Модель описания плагина
/// </summary>
public class PluginManifest
{
    /// <summary>
    /// Имя плагина
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// Имя файла
    /// </summary>
    public required string FileName { get; set; }
    /// <summary>
    /// Является ли главной страницей
    /// </summary>
    public required bool IsMainPage { get; set; }

    /// <summary>
    /// Иконка страницы
    /// </summary>
    public required string PageIconName { get; set; }

    /// <summary>
    /// Полное имя класса точки входа, реализующего
    /// <see cref="ServiceApp.Interfaces.IServiceEntryPoint"/> в сборке плагина...
    /// </summary>
    public required string EntryTypeName { get; set; }
}
