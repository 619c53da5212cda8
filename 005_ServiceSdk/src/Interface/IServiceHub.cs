/*
 * Holds client connections keyed by client id, plus a shared secret and two known client ids.
 * GetConnectionAsync may yield null, so callers must check the result.
 */
using Service.Sdk.Models.ServiceHub;

namespace Service.Sdk.Interface;

public interface IServiceHub : IDisposable
{
    string SharedSecret { get; }
    
    string IikoPluginClientId { get; }
    
    string ServiceClientId { get; }
    
    Task<ClientConnection?> GetConnectionAsync(string clientId, int timeoutMs, CancellationToken cancellationToken = default);
    Task<bool> IsClientConnectedAsync(string clientId, int timeoutMs, CancellationToken cancellationToken = default);
    void RemoveConnection(string clientId);
}
