/*
 * Lists CryptoPro states, from not installed and installed to installing, updating and deleting;
 * each member carries Russian display text in a Description attribute.
 */
using System.ComponentModel;

namespace ServiceApp.Models.Enums
{
    public enum CryptoProStatus
    {
        [Description("Утилита не установлена")]
        NotInstalled,

        [Description("Утилита установлена")]
        Installed,

        [Description("Производится установка КриптоПро")]
        Installing,

        [Description("Производится попытка обновления КриптоПро")]
        Updating,

        [Description("Производится удаление КриптоПро")]
        Deleting
    }
}
