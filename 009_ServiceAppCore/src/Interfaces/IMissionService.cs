/*
 * Loads a Mission for an action log entry or by mission number, and sends mission feedback.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IMissionService
    {
        Task<Mission> GetActionLogEntry(ActionLogEntry actionLogEntry);
        Task<Mission> GetById(string missionNumber);
        Task SendFeedback(MissionFeedback feedback);
    }
}
