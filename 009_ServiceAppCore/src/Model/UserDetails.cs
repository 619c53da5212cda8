/*
 * Holds a user name, a session string and a login id in public fields.
 */
using System;
namespace ServiceApp.Core.Model
{
    public class UserDetails
    {
        public String UserName;
        public String UserSession;
        public int AppLoginId;
    }
}
