/*
 * Contract that supplies the numeric identifier of this service application as a long.
 */
namespace ServiceApp.Interfaces
{
    public interface IServiceAppIdProvider
    {
        long GetServiceAppId();
    }
}
