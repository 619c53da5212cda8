using System;
using System.Net;
using ServiceApp.Core.Infrastructure.Exceptions.Enums;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Infrastructure.Exceptions
{
    /// <summary>
    /// A failed API call: why it failed, the HTTP status when there was one, and as Message the
    /// response body (or the transport error's text).
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(ApiExceptionType type, string message, Exception innerException = null) : base(message, innerException)
        {
            Type = type;
        }

        public ApiException(ApiExceptionType type, HttpStatusCode statusCode, string message) : base(message)
        {
            Type = type;
            StatusCode = statusCode;
        }

        public ApiExceptionType Type { get; }

        public HttpStatusCode? StatusCode { get; }

        /// <summary>The kind of connection problem a transport error's text tells of.</summary>
        public static ApiExceptionType FindTypeByMessage(string message)
        {
            if (message?.IndexOf("refused", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return ApiExceptionType.ConnectionRefused;
            }

            return message?.IndexOf("timed out", StringComparison.OrdinalIgnoreCase) >= 0
                ? ApiExceptionType.ConnectionTimeout
                : ApiExceptionType.ConnectionError;
        }

        /// <summary>The text shown to the user for the failure.</summary>
        public static string GetMessage(ApiException exception)
        {
            switch (exception.Type)
            {
                case ApiExceptionType.ConnectionError:
                case ApiExceptionType.ConnectionRefused:
                case ApiExceptionType.ConnectionTimeout:
                    return AppResources.error_connection_message;
                case ApiExceptionType.JsonDeserializationFailed:
                    return AppResources.alert_error_deserialize_response;
                default:
                    return AppResources.alert_call_internal_error;
            }
        }
    }

    /// <summary>There is no session and none can be made: the user has to sign in again.</summary>
    public class SessionInvalidException : Exception
    {
    }

    /// <summary>The sign-in or the session was refused; Type says why.</summary>
    public class AuthenticationException : Exception
    {
        public AuthenticationException(AuthenticationExceptionType type) : base(type.ToString())
        {
            Type = type;
        }

        public AuthenticationExceptionType Type { get; }

        /// <summary>Maps the error body of a refused request (Constants.ResponseException) to its reason.</summary>
        public static AuthenticationExceptionType FetchAuthenticationExceptionTypeFromApiException(ApiException exception)
        {
            switch (exception.Message)
            {
                case Constants.ResponseException.ClientUpdateRequired:
                    return AuthenticationExceptionType.ClientVersionTooOld;
                case Constants.ResponseException.NotAvailableForCountry:
                    return AuthenticationExceptionType.NotAvailableForCountry;
                case Constants.ResponseException.InvalidCredentials:
                    return AuthenticationExceptionType.InvalidGrant;
                case Constants.ResponseException.InvalidEffectiveUser:
                    return AuthenticationExceptionType.InvalidEffectiveUser;
                case Constants.ResponseException.NotAllowedOci:
                    return AuthenticationExceptionType.NotAllowedOci;
                case Constants.ResponseException.NotAllowedMyValdano:
                    return AuthenticationExceptionType.NotAllowedMyValdano;
                case Constants.ResponseException.NoCustomerData:
                    return AuthenticationExceptionType.NoCustomerData;
                case Constants.ResponseException.ComplianceLock:
                    return AuthenticationExceptionType.ComplianceLock;
                case Constants.ResponseException.UserNotApproved:
                    return AuthenticationExceptionType.UserNotVerified;
                case Constants.ResponseException.MailUnconfirmed:
                    return AuthenticationExceptionType.UserMailNotConfirmed;
                default:
                    return AuthenticationExceptionType.Undefined;
            }
        }
    }
}
