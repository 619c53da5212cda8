/*
 * Extends the platform service contract with a settable network connection flag.
 */
using ServiceApp.Core.Interface;
using Xamarin.Forms;

namespace ServiceApp.Interface
{
    public interface IMobilePlatformService : IPlatformService
    {
        bool IsConnected {
            get;
            set;
        }
    }
}
