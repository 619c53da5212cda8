using ServiceApp.Models.Enums;

namespace ServiceApp.Infrastructure
{
    /// <summary>
    /// Данные проверки сервиса sa_controller.
    /// </summary>
    /// <param name="QuerySucceeded">Запрос поиска сервиса прошел успешно без ошибок.</param>
    /// <param name="Installed">Сервис установлен в системе.</param>
    /// <param name="Running">Сервис запущен в системе.</param>
    /// <param name="Status">Статус ПО: не установлен, не запущен или запущен.</param>
    public readonly record struct SaControllerProbeResult(
        bool QuerySucceeded,
        bool Installed,
        bool Running,
        SoftwareStatus Status);
}
