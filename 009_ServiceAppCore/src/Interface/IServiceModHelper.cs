/*
 * Declares the shared base for service module helpers, whose only member is Dispose.
 */
namespace ServiceApp.Core.Interface
{
    public interface IServiceModHelper
    {
        void Dispose();
    }
}
