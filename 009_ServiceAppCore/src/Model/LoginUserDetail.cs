/*
 * Holds a username, password, session string and validity flag, under lowercase property names.
 */
namespace ServiceApp.Core.Model
{
    public class LoginUserDetail
    {
        public string username { get; set; }

        public string password  { get; set; }

        public string session { get; set; }

        public bool valid { get; set; }
    }
}
