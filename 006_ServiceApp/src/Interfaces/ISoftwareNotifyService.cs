/*
 * Contract that shows a notification for an action's response on a Software item.
 */
using ServiceApp.Models;
using ServiceApp.Models.Enums;

namespace ServiceApp.Interfaces
{
    public interface ISoftwareNotifyService
    {
        void ShowNotify(SoftwareAction action, Software software, SoftwareResponse response);
    }
}
