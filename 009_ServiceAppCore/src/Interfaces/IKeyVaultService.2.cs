/*
 * Key-value store with synchronous save and remove but asynchronous existence checks and reads.
 */
using System.Threading.Tasks;

namespace ServiceApp.Core.Interfaces
{
    public interface IKeyVaultService
    {
        void SaveValue(string key, string value);
        Task<bool> HasValue(string key);
        Task<string> GetValue(string key);
        void RemoveValue(string key);
    }
}
