/*
 * Session data: a read-only TbdbToken string and a settable enum-typed property.
 */
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Interfaces
{
    public interface ISession
    {
        string TbdbToken { get; }
        MyValdanoType MyValdanoType { get; set; }
    }
}
