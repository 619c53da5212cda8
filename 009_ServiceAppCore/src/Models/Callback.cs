/*
 * Groups a call id, a message and the user to be contacted.
 */
namespace ServiceApp.Core.Models
{
    public class Callback
    {
        public string CallId { get; set; }

        public string Message { get; set; }

        public User Contact { get; set; }
    }
}
