namespace ServiceApp.Models;

/// <summary>
/// Информация о модуле, полученная от сервера.
/// </summary>
public class ModuleInfo
{
    /// <summary>
    /// Module identifier and display name as received from the server.
    /// </summary>
    public string AssemblyId { get; set; }
    public string Name { get; set; }
    public string? SettingsJson { get; set; }

    /// <summary>
    /// Ожидаемый путь установки для OldModule (например "UTM/2.0.6"). Если задан — модуль устанавливается только если папка по этому пути существует на диске.
    /// </summary>
    public string? OldModuleInstallPath { get; set; }
}
