/*
 * Narrows UpdaterException to failures on the server side. Every constructor forwards its
 * arguments unchanged to the matching base constructor, so Status stays UnknownError unless a
 * ResponseStatus is passed in.
 */
using UpdateService.Models.Enums;

namespace UpdateService.Exceptions
{
    public class ServerException : UpdaterException
    {
        public ServerException(Exception innerException) : base(innerException)
        {
        }

        /// <summary>
        /// The status passed here replaces the UnknownError fallback that the overloads without a
        /// status use.
        /// </summary>
        public ServerException(Exception innerException, ResponseStatus status) : base(innerException, status)
        {
        }

        public ServerException(string? message) : base(message)
        {
        }

        public ServerException(string? message, ResponseStatus status) : base(message, status)
        {
        }

        public ServerException(string? message, ResponseStatus status, Exception? innerException) : base(message, status, innerException)
        {
        }

        public ServerException(string? message, Exception? innerException) : base(message, innerException)
        {
        }
    }
}
