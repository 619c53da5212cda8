/*
 * Enumerates actions on software; each Description attribute holds Russian display text naming the
 * process.
 */
using System.ComponentModel;

namespace ServiceApp.Models.Enums
{
    /// <summary>
    /// Values are distinct powers of two, so actions combine bitwise: Install | Update is 1 + 4 =
    /// 5, and HasFlag tests each bit separately.
    /// </summary>
    [Flags]
    public enum SoftwareAction
    {
        None = 0,

        [Description("Процесс установки")]
        Install = 1,

        [Description("Процесс удаления")]
        Delete = 2,

        [Description("Процесс обновления")]
        Update = 4,

        [Description("Процесс копирования")]
        Copy = 8,

        [Description("Процесс перезапуска")]
        Restart = 16,

        [Description("Процесс редактирования")]
        Manage = 32,

        [Description("Процесс установки расширения")]
        InstallExtensions = 64,

        [Description("Процесс удаления расширения")]
        DeleteExtensions = 128,

        [Description("Процесс запуска")]
        Start = 256,

        [Description("Процесс остановки")]
        Stop = 512,

        /// <summary>
        /// Apart from None, this is the only member without a Description attribute.
        /// </summary>
        ShowDescription = 1024
    }
}
