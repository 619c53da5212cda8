/*
 * Returns the camera permission status, asking the user only when it is not already granted. The
 * result may still be denied, so callers must check for Granted.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ServiceApp.Core.Helper
{
    public static class PermissionHelper
    {
        public static async Task<PermissionStatus> CheckAndRequestCameraPermission() 
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }

            return status;
        }   
    }
}
