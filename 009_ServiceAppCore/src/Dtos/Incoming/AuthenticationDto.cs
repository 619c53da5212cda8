/*
 * Holds a token string, bound to JSON by property name.
 */
namespace ServiceApp.Core.Dtos.Incoming
{
    public class AuthenticationDto
    {
        public string Token { get; set; }
    }
}
