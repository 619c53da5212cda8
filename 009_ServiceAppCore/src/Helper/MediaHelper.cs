/*
 * Helpers for service call media files. They read the position and the call id from a media path
 * laid out as callId/pending/index/file, map file extensions to media and content types, and
 * decide whether media may be uploaded. The user is asked about uploading only when there is a
 * video, the stored AlwaysUploadMedia setting is off, and no WiFi profile is active. Answering
 * Always stores that setting, so later calls skip the prompt.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Acr.UserDialogs;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;

namespace ServiceApp.Core.Helper
{
    public static class MediaHelper
    {
        public static int ExtractPosition(string mediaPath)
        {
            var indexFolder = new DirectoryInfo(mediaPath).Parent;
            if (indexFolder == null)
            {
                throw new ArgumentNullException(nameof(indexFolder), "No index folder in service call path");
            }

            // The parent of the file is the index folder, whose name must be an integer, or
            // int.Parse throws. For example, ".../7/photo.jpg" gives 7.
            return int.Parse(indexFolder.Name);
        }

        public static string ExtractCallId(string mediaPath)
        {
            var indexFolder = new DirectoryInfo(mediaPath).Parent;
            if (indexFolder == null)
            {
                throw new ArgumentNullException(nameof(indexFolder), "No index folder in service call path");
            }

            var pendingFolder = indexFolder.Parent;
            if (pendingFolder == null)
            {
                throw new ArgumentNullException(nameof(pendingFolder), "No pending folder in service call path");
            }

            // The call id folder sits three levels above the file. For "c1/p/3/x.jpg" the result
            // is "c1".
            var callIdFolder = pendingFolder.Parent;
            if (callIdFolder == null)
            {
                throw new ArgumentNullException(nameof(callIdFolder), "No call id folder in service call path");
            }

            return callIdFolder.Name;
        }

        public static MediaType GetMediaType(string mediaPath)
        {
            // The extension match is exact and case-sensitive, so ".JPG" or ".jpeg" give
            // Undefined.
            switch (Path.GetExtension(mediaPath))
            {
                case ".jpg":
                    return MediaType.Image;
                case ".mp4":
                    return MediaType.Video;
                default:
                    return MediaType.Undefined;
            }
        }

        public static string GetContentType(MediaType mediaType)
        {
            switch (mediaType)
            {
                case MediaType.Image:
                    return "image/jpeg";
                case MediaType.Video:
                    return "video/mp4";
                default:
                    // Undefined and any other type fall back to a generic binary content type.
                    return "application/octet-stream";
            }
        }

        public static async Task<UploadMedia> ShouldUploadMedia(IUserDialogs userDialogs, IUserSettingsService userSettings, System.Collections.Generic.IEnumerable<ServiceCallMedia> media)
        {
            // If there are no videos, including an empty collection, the upload goes ahead without
            // asking.
            if (media.All(mediaItem => mediaItem.MediaType != MediaType.Video))
            {
                return UploadMedia.Yes;
            }

            if (userSettings.Get<bool>("AlwaysUploadMedia"))
            {
                return UploadMedia.Yes;
            }

            // Any active WiFi profile counts, even when cellular is active too.
            if (Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
            {
                return UploadMedia.Yes;
            }

            switch (await MediaUploadOnCellular(userDialogs))
            {
                case UploadCellular.Always:
                    // Storing the flag makes the check above return Yes on every later call.
                    userSettings.Store("AlwaysUploadMedia", true);
                    return UploadMedia.Yes;
                case UploadCellular.Yes:
                    return UploadMedia.Yes;
                case UploadCellular.No:
                    return UploadMedia.No;
                // Cancel and any unexpected answer abort the upload.
                default:
                    return UploadMedia.Cancel;
            }
        }

        private static async Task<UploadCellular> MediaUploadOnCellular(IUserDialogs userDialogs)
        {
            // The action sheet returns the text of the chosen button, so the answer is matched
            // against the same resource strings. Cancel, or any other result, maps to Cancel.
            var answer = await userDialogs.ActionSheetAsync(AppResources.alert_upload_on_cellular_title, AppResources.alert_option_cancel, null, null, new[]
            {
                AppResources.alert_upload_on_cellular_yes,
                AppResources.alert_upload_on_cellular_no,
                AppResources.alert_upload_on_cellular_always
            });

            if (answer == AppResources.alert_upload_on_cellular_yes)
            {
                return UploadCellular.Yes;
            }

            if (answer == AppResources.alert_upload_on_cellular_no)
            {
                return UploadCellular.No;
            }

            if (answer == AppResources.alert_upload_on_cellular_always)
            {
                return UploadCellular.Always;
            }

            return UploadCellular.Cancel;
        }
    }
}
