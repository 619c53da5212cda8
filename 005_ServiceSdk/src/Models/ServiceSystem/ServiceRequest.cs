namespace Service.Sdk.Models.ServiceSystem;

public sealed class ServiceRequest
{
    public RequestType RequestType { get; set; }
    
    /// <summary>
    /// В зависимости от RequestType, Command может быть null, например, у запросов GetStatus, GetClientResults, Ack,
    /// </summary>
    public ServiceCommand? Command { get; set; }
    /// <summary>
    /// OperationId, ClientId and AuthToken default to empty strings rather than null.
    /// </summary>
    public string OperationId { get; set; } = string.Empty;
    public string ClientId { get; set; } = string.Empty;
    public DateTimeOffset? SinceUtc { get; set; }
    public string AuthToken { get; set; } = string.Empty;
}
