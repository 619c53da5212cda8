/*
 * Analytics contract that logs screens by view model, menu openings, named events with optional
 * string parameters and service-call events. It also sets user, machine-count and machine-filter
 * properties; StartLoggingScreens runs asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Interfaces
{
    public interface IAnalyticsService
    {
        void LogScreen(IMvxViewModel viewModel);
        void SetUser(User user);
        void SetMachineCount(int numberOfMachines);
        void SetMachineFilter(bool enabled);
        void LogEvent(string eventName, IDictionary<string, string> parameters = null);
        void LogOpenMenu(string menuItem);
        void LogCall(string eventName, ServiceCall call);
        Task StartLoggingScreens();
    }
}
