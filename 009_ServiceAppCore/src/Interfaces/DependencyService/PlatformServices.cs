using System.Threading.Tasks;
using ServiceApp.Core.Models;
using Xamarin.Forms;

namespace ServiceApp.Core.DependencyService
{
    // What each platform (the host of the app) supplies.

    public interface IDeviceInfo
    {
        /// <summary>The device's two-letter country code.</summary>
        string GetCountryCode();
    }

    public interface IPlatformPushService
    {
        Task RegisterForPushNotifications();
        Task UnregisterForPushNotifications();
    }

    /// <summary>
    /// Camera and gallery. Taking or choosing media only starts it: the file, saved under the
    /// given name, comes back through a MediaSelectedMessage.
    /// </summary>
    public interface IMediaCapture
    {
        bool HasCamera();
        void TakePhoto(string fileName);
        void TakeVideo(string fileName);
        void ShowLibrary(string[] fileNames);
        void ShowVideoLibrary(string fileName);
        Task StorePhoto(string fileName, ImageSource imageSource);
        ImageSource CreateVideoThumbnail(string videoPath);
        void ShowErrorMessage(string message);
    }

    /// <summary>Uploads in the background; a call's media reports back through a MediaUploadedMessage.</summary>
    public interface IMediaUploader
    {
        Task UploadMedia(ServiceCallMedia media);
        Task UploadAttachment(int logbookId, string filePath);
    }

    /// <summary>Lets the user pick a contact, which comes back through a ContactSelectedMessage.</summary>
    public interface IContactCapture
    {
        void ChooseContact();
    }

    public interface IOpenAttachmentService
    {
        Task Open(string filePath);
    }
}
