/*
 * Contract that attempts to read a CryptoPro PID key and returns a result object.
 */
using ServiceApp.Models;

namespace ServiceApp.Interfaces
{
    public interface ICryptoProRegistryReader
    {
        CryptoProPidKeyReadResult TryReadPidKey();
    }
}
