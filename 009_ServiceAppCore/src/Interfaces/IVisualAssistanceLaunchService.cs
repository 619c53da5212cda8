using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// Starts a visual assistance session for a call.
    /// </summary>
    public interface IVisualAssistanceLaunchService
    {
        Task StartVisualAssistance(ServiceCall call);
        Task ShowNotification(string callId);
    }
}
