/*
 * Generic result wrapper holding a payload, a message and a status. Status starts as Success and
 * IsNeedToRestartApp as false.
 */
using UpdateService.Models.Enums;

namespace UpdateService.Models
{
    public class Response<T>()
    {
        public T? Data { get; set; }
        public string? Message { get; set; }
        public ResponseStatus Status { get; set; }
        public bool IsNeedToRestartApp { get; set; } = false;
    }
}
