/*
 * Contract that stores a PID key string with its source and UTC update time, and returns a stored
 * string.
 */
namespace ServiceApp.Interfaces
{
    public interface ICryptoProLicenseStore
    {
        string Get();
        void Upsert(string pidKey, string source, DateTime updatedAtUtc);
    }
}
