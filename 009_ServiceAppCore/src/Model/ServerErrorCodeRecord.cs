/*
 * Error record holding a global code, a sub-code and a message, under lowercase names.
 */
namespace ServiceApp.Core.Model
{
    public class ServerErrorCodeRecord
    { 
        public int globalCode { get; set; }

        public int subCode { get; set; }

        public string message { get; set; }
    }
}
