/*
 * Hello reply: Type defaults to "HelloAck", Accepted carries the outcome, and strings default to
 * empty.
 */
namespace ServiceApp.Models.ServiceHub;

public sealed class HelloAckMessage
{
    public string Type { get; set; } = "HelloAck";
    public bool Accepted { get; set; }
    public string Message { get; set; } = string.Empty;
    public string SharedSecret { get; set; } = string.Empty;
}
