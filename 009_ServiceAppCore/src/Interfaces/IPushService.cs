/*
 * Registers and unregisters for push notifications, asynchronously.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IPushService
    {
        Task RegisterForPushNotifications();
        Task UnregisterForPushNotifications();
    }
}
