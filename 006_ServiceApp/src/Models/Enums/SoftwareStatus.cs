/*
 * Lists software states, each with Russian display text, covering installed, not installed,
 * needing attention, stopped and not connected to the hub.
 */
using System.ComponentModel;

namespace ServiceApp.Models.Enums
{
    public enum SoftwareStatus
    {
        [Description("Установлено")]
        Success,

        [Description("Не установлено")]
        NotInstalled,

        [Description("Требует внимания")]
        Warning,

        [Description("Остановлено")]
        Stopped,

        [Description("Не подключено")]
        NotConnectedToHub
    }
}
