using System.Threading.Tasks;

namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// Service for saving secured values.
    /// </summary>
    public interface IKeyVaultService
    {
        void SaveValue(string key, string value);
        /// <summary>
        /// False means either the key has no stored value or the check failed.
        /// </summary>
        Task<bool> HasValue(string key);
        Task<string> GetValue(string key);
        void RemoveValue(string key);
    }
}
