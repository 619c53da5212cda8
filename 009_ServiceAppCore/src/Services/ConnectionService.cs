/*
 * Reports a connection only when Xamarin.Essentials sees full internet access; local or
 * constrained access counts as none.
 */
using Microsoft.AppCenter.Crashes;
using ServiceApp.Core.Interfaces;
using Xamarin.Essentials;

namespace ServiceApp.Core.Services
{
    public class ConnectionService : IConnectionService
    {
        public bool HasConnection()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
