/*
 * Classifies API failures: JSON serialization or deserialization, non-success status, connection
 * error, refusal or timeout; Undefined is zero.
 */
namespace ServiceApp.Core.Infrastructure.Exceptions.Enums
{
    public enum ApiExceptionType
    {
        Undefined,
        JsonSerializationFailed,
        JsonDeserializationFailed,
        StatusCodeWasNotSuccess,
        ConnectionError,
        ConnectionRefused,
        ConnectionTimeout,
    }
}
