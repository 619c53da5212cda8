/*
 * Client hello carrying an id, a UTC timestamp, a nonce and an HMAC, with strings defaulting to
 * empty.
 */
namespace ServiceApp.Models.ServiceHub;

public sealed class HelloMessage
{
    public string Type { get; set; } = string.Empty;
    public string ClientId { get; set; } = string.Empty;
    public DateTimeOffset TimestampUtc { get; set; }
    public string Nonce { get; set; } = string.Empty;
    public string Hmac { get; set; } = string.Empty;
}
