/*
 * Contract that returns a description of the system as a single string.
 */
namespace ServiceApp.Interfaces
{
    public interface ISystemInfoProvider
    {
        string GetSystemInfo();
    }
}
