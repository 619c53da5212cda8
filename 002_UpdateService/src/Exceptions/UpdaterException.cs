/*
 * Carries a ResponseStatus with an ordinary exception, so callers can turn a failure into a status
 * code. Every constructor sets Status exactly once.
 */
using UpdateService.Models.Enums;

namespace UpdateService.Exceptions
{
    public class UpdaterException : Exception
    {
        /// <summary>
        /// Overloads without a status argument set this to UnknownError.
        /// </summary>
        public ResponseStatus Status { get; }

        public UpdaterException(string? message) : base(message)
        {
            Status = ResponseStatus.UnknownError;
        }

        public UpdaterException(string? message, Exception? innerException) : base(message, innerException)
        {
            Status = ResponseStatus.UnknownError;
        }

        /// <summary>
        /// Copies the inner exception's message as its own, so innerException must be non-null: its
        /// Message is read before the base constructor runs.
        /// </summary>
        public UpdaterException(Exception innerException) : base(innerException.Message, innerException)
        {
            Status = ResponseStatus.UnknownError;
        }

        public UpdaterException(string? message, ResponseStatus status) : base(message)
        {
            Status = status;
        }

        public UpdaterException(string? message, ResponseStatus status, Exception? innerException) : base(message, innerException)
        {
            Status = status;
        }

        public UpdaterException(Exception innerException, ResponseStatus status) : base(innerException.Message, innerException)
        {
            Status = status;
        }
    }
}
