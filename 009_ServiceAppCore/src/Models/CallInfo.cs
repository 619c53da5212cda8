/*
 * Carries a call id and a message text together.
 */
namespace ServiceApp.Core.Models
{
    public class CallInfo
    {
        public string CallId { get; set; }

        public string Message { get; set; }
    }
}
