using System.Globalization;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// The "what is new" page shown once after an app update.
    /// </summary>
    public interface IUpdateInfoService
    {
        bool IgnoreUpdateInfo();
        bool IsFirstStartAfterUpdate();
        void MarkAppVersionAsChecked();
        Task<string> GetUrlIfAccessible(string resourceName, CultureInfo culture = null);
    }
}
