using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Models
{
    /// <summary>
    /// Holds the token given at creation, which cannot change; the MyValdanoType can be changed
    /// later.
    /// </summary>
    internal class Session : ISession
    {
        public string TbdbToken { get; }
        public MyValdanoType MyValdanoType { get; set; }

        public Session(string tbdbToken)
        {
            TbdbToken = tbdbToken;
        }
    }
}
