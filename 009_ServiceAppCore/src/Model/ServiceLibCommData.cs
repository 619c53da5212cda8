/*
 * Empty class that declares no members.
 */
namespace ServiceApp.Core.Model
{
    public class ServiceLibCommData
    {
    }
}
