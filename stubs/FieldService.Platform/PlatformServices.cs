// Stand-ins for the platform services of the field-service app's Android/iOS projects, for a host
// off a device: the camera is the console platform's code scanner, the media library is the user's
// Pictures and Videos folders (a file is chosen on the console), a contact of the address book is
// typed in, and there is no push service or launcher badge (the image search: NyrisSearcherService.cs). Analytics events go to the log; media
// and attachments are uploaded through the app's own upload services in the background, as the
// platform's uploader does; an attachment is "opened" by writing its path to standard output; the
// country is that of this machine's region.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.Plugin.Messenger;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Infrastructure;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ServiceApp.Core.Services;
using Xamarin.Forms;

namespace ServiceApp.Platform
{
    public class DeviceInfo : IDeviceInfo
    {
        public string GetCountryCode() => RegionInfo.CurrentRegion.TwoLetterISORegionName;
    }

    /// <summary>No push service here: registering and unregistering do nothing.</summary>
    public class PlatformPushService : IPlatformPushService
    {
        public Task RegisterForPushNotifications() => Task.CompletedTask;

        public Task UnregisterForPushNotifications() => Task.CompletedTask;
    }

    /// <summary>No launcher icon: the badge count is only kept.</summary>
    public class BadgeCountService : IBadgeCountService
    {
        public int Count { get; private set; }

        public void SetBadge(int count) => Count = count;
    }

    /// <summary>Analytics events and user properties written to the log (debug level) instead of being sent.</summary>
    public class LogAnalyticsService : AnalyticsService
    {
        private readonly ILogger logger;
        private bool enabled;

        public LogAnalyticsService(ILoggerFactory loggerFactory, IAppEnvironment appEnvironment) : base(loggerFactory, appEnvironment)
        {
            logger = loggerFactory.CreateLogger("Analytics");
        }

        protected override void Configure(bool enabled) => this.enabled = enabled;

        protected override void Log(string eventName, IDictionary<string, string> parameters)
        {
            if (enabled)
            {
                logger.LogDebug("{Event} {Parameters}", eventName, string.Join(", ", parameters?.Select(p => p.Key + "=" + p.Value) ?? Enumerable.Empty<string>()));
            }
        }

        protected override void SetUserIdProperty(string userId) => logger.LogDebug("user {UserId}", userId);

        protected override void SetMachineCountUserProperty(int count) => logger.LogDebug("machines {Count}", count);

        protected override void SetMachineFilterEnabledUserProperty(bool enabled) => logger.LogDebug("machine filter {Enabled}", enabled);
    }

    /// <summary>
    /// The camera is the console platform's scanner, which reads codes typed in (the scan page, the
    /// image search); it takes no photos or videos: taking media ends in a read error. The media
    /// library is the user's Pictures (Videos) folder: the file is chosen from an action sheet and
    /// copied as the app's media file. A photo is stored from its image source.
    /// </summary>
    public class MediaCapture : IMediaCapture
    {
        private readonly IMvxMessenger messenger;

        public MediaCapture(IMvxMessenger messenger)
        {
            this.messenger = messenger;
        }

        public bool HasCamera() => true;

        public void TakePhoto(string fileName) => NoMedia();

        public void TakeVideo(string fileName) => NoMedia();

        public void ShowLibrary(string[] fileNames) => ChooseFromLibrary(Environment.SpecialFolder.MyPictures, fileNames[0], MediaType.Image, Constants.FileEnding.Image);

        public void ShowVideoLibrary(string fileName) => ChooseFromLibrary(Environment.SpecialFolder.MyVideos, fileName, MediaType.Video, Constants.FileEnding.Video);

        public async Task StorePhoto(string fileName, ImageSource imageSource)
        {
            switch (imageSource)
            {
                case FileImageSource file:
                    File.Copy(file.File, fileName, true);
                    break;
                case StreamImageSource stream:
                    using (var source = await stream.Stream(System.Threading.CancellationToken.None))
                    using (var target = File.Create(fileName))
                    {
                        await source.CopyToAsync(target);
                    }
                    break;
                default:
                    throw new NotSupportedException($"Cannot store an image of {imageSource?.GetType().Name}");
            }
        }

        public ImageSource CreateVideoThumbnail(string videoPath) => null;

        public void ShowErrorMessage(string message) => Console.Error.WriteLine(message);

        private void NoMedia() => messenger.Publish(new MediaSelectedMessage(this, MediaError.Read, new NotSupportedException("No camera or media library on this machine")));

        private void ChooseFromLibrary(Environment.SpecialFolder folder, string fileName, MediaType type, string fileEnding) => Device.BeginInvokeOnMainThread(async () =>
        {
            var library = Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify);
            var files = Directory.Exists(library) ? Directory.GetFiles(library).Select(Path.GetFileName).OrderBy(f => f).ToArray() : new string[0];
            if (files.Length == 0)
            {
                NoMedia();
                return;
            }
            var chosen = await Application.Current.MainPage.DisplayActionSheet(library, AppResources.alert_option_cancel, null, files);
            if (!files.Contains(chosen))
            {
                return;
            }
            var path = fileName + fileEnding;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(Path.Combine(library, chosen), path, true);
            messenger.Publish(new MediaSelectedMessage(this, type, path, type == MediaType.Image ? ImageSource.FromFile(path) : null));
        });
    }

    /// <summary>Uploads in the background through the app's upload services; a call's media is marked pending meanwhile and reported when done.</summary>
    public class MediaUploader : IMediaUploader
    {
        private readonly IMediaUploadService mediaUploadService;
        private readonly IMachineLogbookAttachmentService attachmentService;
        private readonly IUploadStatusService uploadStatusService;
        private readonly IMvxMessenger messenger;
        private readonly ILogger<MediaUploader> logger;

        public MediaUploader(IMediaUploadService mediaUploadService, IMachineLogbookAttachmentService attachmentService,
            IUploadStatusService uploadStatusService, IMvxMessenger messenger, ILogger<MediaUploader> logger)
        {
            this.mediaUploadService = mediaUploadService;
            this.attachmentService = attachmentService;
            this.uploadStatusService = uploadStatusService;
            this.messenger = messenger;
            this.logger = logger;
        }

        public Task UploadMedia(ServiceCallMedia media)
        {
            uploadStatusService.MarkMediaUploadAsPending(media);
            return Task.Run(async () =>
            {
                try
                {
                    await mediaUploadService.UploadMedia(media);
                }
                catch (Exception e)
                {
                    logger.LogWarning(e, "Upload of {File} failed", media.FilePath);
                }
                finally
                {
                    uploadStatusService.MarkMediaUploadAsNotPending(media);
                }
                messenger.Publish(new MediaUploadedMessage(this, media.CallId));
            });
        }

        public Task UploadAttachment(int logbookId, string filePath) => Task.Run(() => attachmentService.UploadAttachment(logbookId, filePath));
    }

    /// <summary>No address book: the contact is typed in on the console as "first name; surname; phone; e-mail".</summary>
    public class ContactCapture : IContactCapture
    {
        private readonly IMvxMessenger messenger;

        public ContactCapture(IMvxMessenger messenger)
        {
            this.messenger = messenger;
        }

        public void ChooseContact() => Device.BeginInvokeOnMainThread(async () =>
        {
            var text = await Application.Current.MainPage.DisplayPromptAsync(AppResources.label_address_book, null, AppResources.alert_option_ok,
                AppResources.alert_option_cancel, "first name; surname; phone; e-mail");
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }
            var parts = text.Split(';').Select(p => p.Trim()).ToArray();
            messenger.Publish(new ContactSelectedMessage(this, new User
            {
                FirstName = parts.ElementAtOrDefault(0),
                Surname = parts.ElementAtOrDefault(1),
                Phone = parts.ElementAtOrDefault(2),
                Mail = parts.ElementAtOrDefault(3)
            }));
        });
    }

    /// <summary>Opening an attachment writes its path to standard output (no viewer app here).</summary>
    public class OpenAttachmentService : IOpenAttachmentService
    {
        public Task Open(string filePath)
        {
            Console.Out.WriteLine($"[open attachment] {filePath}");
            return Task.CompletedTask;
        }
    }
}
