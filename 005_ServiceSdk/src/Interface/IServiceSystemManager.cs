/*
 * Sends ServiceCommand objects on behalf of a client and tracks their outcome. The three Execute
 * methods take a timeout and return, in rising detail, a bool, a (Success, Task, Error) tuple, or
 * a ServiceCommandExecutionResult, whose FromDetailed takes that tuple's parts. SubmitAsync,
 * GetStatusAsync, GetClientResultsAsync and AckAsync match the RequestType members of the same
 * names and return a ServiceResponse.
 */
using Service.Sdk.Models.Metrics;
using Service.Sdk.Models.ServiceSystem;

namespace Service.Sdk.Interface;

public interface IServiceSystemManager
{
    Task<bool> ExecuteCommandAsync(ServiceCommand command, string clientId, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task<(bool Success, ServiceTaskInfo? Task, string? Error)> ExecuteCommandDetailedAsync(ServiceCommand command, string clientId, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task<ServiceCommandExecutionResult> ExecuteCommandWithResultAsync(ServiceCommand command, string clientId, TimeSpan timeout, CancellationToken cancellationToken = default);
    Task SendCommandAsync(ServiceCommand command, string clientId);
    Task<ServiceResponse> SubmitAsync(ServiceCommand command, string clientId);
    Task<ServiceResponse> GetStatusAsync(string operationId);
    Task<bool> IsServiceConnectedAsync();
    Task<ServiceResponse> GetClientResultsAsync(string clientId, DateTimeOffset? sinceUtc = null);
    Task<ServiceResponse> AckAsync(string operationId);
    Task<ServiceResponse> FetchAndAckResultsAsync(string clientId, DateTimeOffset? sinceUtc = null);
}
