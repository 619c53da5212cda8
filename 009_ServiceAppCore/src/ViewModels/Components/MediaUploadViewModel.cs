/*
 * Manages three media slots, positions 0 to 2, that the user fills with photos or videos from the
 * camera or the gallery. Tapping a slot opens an action sheet, and the chosen action goes to
 * IMediaCapture along with generated file names. The result comes back as a MediaSelectedMessage,
 * which replaces the slot's content and raises a MediaSources change. CompressMessage drives a
 * loading overlay, and subclasses choose each slot's folder and whether video is offered.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Helper;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using ImageSource = Xamarin.Forms.ImageSource;

namespace ServiceApp.Core.ViewModels.Components
{
    public abstract class MediaUploadViewModel : MvxViewModel
    {
        private readonly IFileSystem fileSystem;
        private readonly IUserDialogs userDialogs;
        /// <summary>
        /// The tokens are kept in fields because MvvmCross messenger subscriptions are weak by
        /// default and end when their token is garbage collected.
        /// </summary>
        private readonly MvxSubscriptionToken mediaSelectedToken;
        private readonly MvxSubscriptionToken compressToken;
        private MediaSources mediaSources;
        protected readonly IMediaCapture MediaCapture;

        protected MediaUploadViewModel(IFileSystem fileSystem,
                                       IMediaCapture mediaCapture,
                                       IMvxMessenger messenger,
                                       IUserDialogs userDialogs)
        {
            this.fileSystem = fileSystem;
            this.userDialogs = userDialogs;
            MediaCapture = mediaCapture;
            MediaSources = new MediaSources();
            mediaSelectedToken = messenger.Subscribe<MediaSelectedMessage>(OnMediaSelected);
            compressToken = messenger.Subscribe<CompressMessage>(OnCompress);
        }

        public abstract bool CanSelectVideo { get; }

        public MediaSources MediaSources
        {
            get => mediaSources;
            set => SetProperty(ref mediaSources, value);
        }

        public IMvxAsyncCommand<int> SelectMediaCommand =>
            new MvxAsyncCommand<int>(SelectMedia);

        public IMvxAsyncCommand<string> AppendImageCommand =>
            new MvxAsyncCommand<string>(AppendImage, CanAppendImage);

        /// <summary>
        /// Uses the first empty slot. With slots 0 and 2 taken, the image is stored under a new
        /// name for slot 1 and the loop stops; with all three taken, nothing is stored.
        /// </summary>
        private async Task AppendImage(string filePath)
        {
            for (var position = 0; position < 3; position++)
            {
                if (!MediaSources.GetMediaSource(position).HasMedia)
                {
                    var generatedFileName = GetMediaFileName(position);
                    var imageSource = ImageSource.FromFile(filePath);
                    await MediaCapture.StorePhoto(generatedFileName, imageSource);
                    break;
                }
            }
        }

        /// <summary>
        /// Disables the command once three media are present; the path argument is not used.
        /// </summary>
        private bool CanAppendImage(string filePath)
        {
            return GetMediaCount() < 3;
        }

        private async Task SelectMedia(int index)
        {
            // The flag only decides whether the action sheet offers a remove button.
            var mediaSource = mediaSources.HasMedia(index);
            await ShowSelectionDialog(mediaSource, index);
        }

        /// <summary>
        /// Returns the tapped slot's name first, then a name for each empty slot after it. For
        /// example, index 1 with slots 0 and 2 empty gives names for slots 1 and 2; slot 0 is
        /// skipped because it comes before the index.
        /// </summary>
        private IEnumerable<string> FileNamesForSelectedMedia(int index)
        {
            var fileNames = new List<string>();

            for (var i = 0; i < 3; i++)
            {
                if ((!MediaSources.GetMediaSource(i).HasMedia && i > index) || index == i)
                {
                    var fileName = GetMediaFileName(i);
                    fileNames.Add(fileName);
                }
            }

            return fileNames;
        }

        private async Task ShowSelectionDialog(bool showDeleteButton, int index)
        {
            var fileNames = FileNamesForSelectedMedia(index).ToArray();
            // For an index from 0 to 2, the first name belongs to the tapped slot, because the
            // loop reaches that slot before any later one. This name is used for camera captures
            // and single video picks.
            var fileName = fileNames.First();

            var options = new List<string> {AppResources.alert_valdano_load_image_gallery};

            if (MediaCapture.HasCamera())
            {
                options.Add(AppResources.alert_valdano_load_image_camera);
            }

            if (CanSelectVideo && MediaCapture.HasCamera())
            {
                options.Add(AppResources.alert_valdano_load_video_camera);
                options.Add(AppResources.alert_valdano_load_video_gallery);
            }

            // The result is compared with the resource strings, so cancel or any unmatched result
            // leaves the slots unchanged.
            var result = await userDialogs.ActionSheetAsync(AppResources.alert_valdano_load_media_title,
                AppResources.alert_option_cancel,
                showDeleteButton ? AppResources.alert_valdano_load_media_remove : null, null,
                options.ToArray());

            if (result == AppResources.alert_valdano_load_image_camera)
            {
                MediaCapture.TakePhoto(fileName);
            }
            else if (result == AppResources.alert_valdano_load_video_camera)
            {
                MediaCapture.TakeVideo(fileName);
            }
            else if (result == AppResources.alert_valdano_load_image_gallery)
            {
                // The gallery photo option is the only one that gets every generated name, so
                // names for several empty slots are supplied at once.
                MediaCapture.ShowLibrary(fileNames);
            }
            else if (result == AppResources.alert_valdano_load_video_gallery)
            {
                MediaCapture.ShowVideoLibrary(fileName);
            }
            else if (result == AppResources.alert_valdano_load_media_remove)
            {
                RemoveMedia(index);
            }
        }

        /// <summary>
        /// Deletes the file behind each slot that has a path, but leaves the MediaSources entries
        /// themselves in place.
        /// </summary>
        public void DeleteAllMedia()
        {
            foreach (var mediaSource in MediaSources.AllMediaSources)
            {
                if (mediaSource.Path != null)
                {
                    fileSystem.DeleteFile(mediaSource.Path);
                }
            }
        }

        public int GetMediaCount()
        {
            return mediaSources.GetMediaCount();
        }

        public int GetImageCount()
        {
            return mediaSources.GetImageCount();
        }

        public int GetVideoCount()
        {
            return mediaSources.GetVideoCount();
        }

        protected abstract string GetMediaFolder(int index);

        private void RemoveMedia(int index)
        {
            // The path is read before the slot is cleared, so the file can still be deleted
            // afterwards.
            var source = MediaSources.GetMediaSource(index);
            var path = source?.Path;
            MediaSources.RemoveMedia(index);
            RaisePropertyChanged(nameof(MediaSources));

            if (path != null)
            {
                fileSystem.DeleteFile(path);
            }
        }

        private string GetMediaFileName(int index)
        {
            // A new GUID on each call gives every capture its own file; only the folder from
            // GetMediaFolder depends on the slot.
            var filenameGuid = System.Guid.NewGuid().ToString();
            return Path.Combine(GetMediaFolder(index), filenameGuid);
        }

        private void OnMediaSelected(MediaSelectedMessage message)
        {
            if (message.Success)
            {
                switch (message.Type)
                {
                    case MediaType.Image:
                        OnImageSelected(message);
                        break;
                    case MediaType.Video:
                        OnVideoSelected(message);
                        break;
                }

                // Raised after the type handlers have run, since they change slots inside the
                // existing MediaSources object, which the property setter never sees.
                RaisePropertyChanged(nameof(MediaSources));
            }
            else
            {
                if (message.Exception != null)
                {
                    // Failures that carry an exception are reported to App Center Crashes before
                    // any message is shown.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(message.Exception);
                }

                var errorMessage = message.GetErrorMessage();

                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // Hiding the loader and showing the error run together on the main thread. A
                    // failure with no error message only reaches the final HideLoading.
                    InvokeOnMainThread(() =>
                    {
                        userDialogs.HideLoading();
                        MediaCapture.ShowErrorMessage(errorMessage);
                    });
                }
            }

            // Runs after both success and failure, ending any loading overlay, such as the one
            // OnCompress shows.
            userDialogs.HideLoading();
        }

        private void OnImageSelected(MediaSelectedMessage message)
        {
            var path = message.MediaPath;
            // The slot is recovered from the returned path. An occupied slot is cleared first,
            // which deletes its old file before the new image is set.
            var position = MediaHelper.ExtractPosition(path);

            if (mediaSources.HasMedia(position))
            {
                RemoveMedia(position);
            }

            MediaSources.SetImage(message.Image, path, position);
        }

        private void OnVideoSelected(MediaSelectedMessage message)
        {
            var position = MediaHelper.ExtractPosition(message.MediaPath);

            if (mediaSources.HasMedia(position))
            {
                RemoveMedia(position);
            }

            var thumb = MediaCapture.CreateVideoThumbnail(message.MediaPath);
            MediaSources.SetVideo(thumb, message.MediaPath, position);
        }

        private void OnCompress(CompressMessage compress)
        {
            if (compress.Compressing)
            {
                // Showing the loader is sent to the main thread, while hiding it is called
                // directly.
                InvokeOnMainThread(() =>
                {
                    userDialogs.ShowLoading(AppResources.alert_waiting_for_video_compression);
                });
            }
            else
            {
                userDialogs.HideLoading();
            }
        }
    }
}
