/*
 * Reports the state of the Windows service SAControllerService. It checks whether the service
 * control manager knows the service, whether it is running, and, when it is running, whether the
 * optional IServiceSystemManager reports a hub connection. Check delegates to CheckAsync. Status
 * and allowed actions are derived from the installed and running pair; for example, installed but
 * stopped gives Stopped with Start.
 */
using ServiceApp.Models;
using System.ServiceProcess;
using System.Threading.Tasks;
using Service.Sdk.Interface;
using ServiceApp.Interfaces;

namespace ServiceApp.Services.SoftwareServices.Checkers;

public class ServiceSystemControllerChecker : ISoftwareChecker
{
    private IServiceSystemManager _serviceSystemManager;
    private const string ServiceName = "SAControllerService";
    
    /// <summary>
    /// The manager is optional; without it a running service is reported as NotConnectedToHub.
    /// </summary>
    public ServiceSystemControllerChecker(IServiceSystemManager serviceSystemManager = null)
    {
        _serviceSystemManager = serviceSystemManager;
    }

    public Task<ServiceApp.Models.Software> Check()
    {
        return CheckAsync();
    }

    public async Task<ServiceApp.Models.Software> CheckAsync()
    {
        var (installed, running) = GetScmState(ServiceName);

        Models.Enums.SoftwareStatus status;
        if (!installed)
            status = Models.Enums.SoftwareStatus.NotInstalled;
        else if (!running)
            status = Models.Enums.SoftwareStatus.Stopped;
        else
        {
            // The hub query runs only for a service that is installed and running.
            var connected = _serviceSystemManager != null;
            if (connected)
            {
                connected = await _serviceSystemManager.IsServiceConnectedAsync();
            }
            status = connected ? Models.Enums.SoftwareStatus.Success : Models.Enums.SoftwareStatus.NotConnectedToHub;
        }

        return new ServiceApp.Models.Software
        {
            Name = "Управляющая служба",
            Description = "Служба для корректной работы ServiceApp",
            Status = status,
            IsInstalled = installed,
            IsRunning = running,
            Type = Models.Enums.SoftwareType.ServiceSystemController,
            Class = Models.Enums.SoftwareClass.Utility,
            AvailableActions = GetAvailableActions(installed, running)
        };
    }

    public Task<ServiceApp.Models.Software> Check(string customPath)
    {
        // No custom location applies here; the result is a completed task with null.
        return Task.FromResult<ServiceApp.Models.Software>(null);
    }

    private static (bool Installed, bool Running) GetScmState(string serviceName)
    {
        try
        {
            // Creating the ServiceController does not check the name; reading Status does, and it
            // throws InvalidOperationException when no such service exists, which is reported as
            // not installed.
            using var sc = new ServiceController(serviceName);
            var running = sc.Status == ServiceControllerStatus.Running;
            return (true, running);
        }
        catch (System.InvalidOperationException)
        {
            return (false, false);
        }
        catch
        {
            // Any other failure while querying the service is also reported as not installed and
            // not running.
            return (false, false);
        }
    }

    /// <summary>
    /// Exactly one action is offered, chosen by precedence: Install when absent, Start when
    /// stopped, otherwise Stop.
    /// </summary>
    private static Models.Enums.SoftwareAction GetAvailableActions(bool installed, bool running)
    {
        if (!installed)
            return Models.Enums.SoftwareAction.Install;

        if (!running)
            return Models.Enums.SoftwareAction.Start;

        return Models.Enums.SoftwareAction.Stop;
    }
}
