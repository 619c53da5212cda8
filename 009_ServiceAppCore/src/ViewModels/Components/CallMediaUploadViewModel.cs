/*
 * Adapts the shared media upload component to a service call, allowing both images and videos.
 * Prepare takes the call, and for a draft it refills the slots from the repository's pending
 * media, rebuilding an image source or a video thumbnail at each stored counter. Slot files live
 * in numbered subfolders under the call's pending media path, so Prepare must set ServiceCall
 * before GetMediaFolder runs. Filled slots are either read out as ServiceCallMedia by
 * GetUploadMedia, or handed to the uploader and cleared by UploadMediaInBackground.
 */
using System.Collections.Generic;
using System.IO;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Infrastructure.Messages;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.ViewModels.ViewModelParameters;
using Acr.UserDialogs;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace ServiceApp.Core.ViewModels.Components
{
    public sealed class CallMediaUploadViewModel : MediaUploadViewModel, IMvxViewModel<ServiceCall>
    {
        private readonly IServiceCallFileSystem fileSystem;
        private readonly IServiceCallMediaRepository mediaRepository;
        private readonly IMediaUploader mediaUploader;

        private ServiceCall serviceCall;

        public ServiceCall ServiceCall
        {
            get => serviceCall;
            set => SetProperty(ref serviceCall, value);
        }

        public CallMediaUploadViewModel(IServiceCallMediaRepository serviceCallImageRepo,
            IServiceCallFileSystem fileSystem, IMediaCapture mediaCapture, IMediaUploader mediaUploader,
            IMvxMessenger messenger, IUserDialogs userDialogs) : base(fileSystem, mediaCapture, messenger, userDialogs)
        {
            this.fileSystem = fileSystem;
            mediaRepository = serviceCallImageRepo;
            this.mediaUploader = mediaUploader;
        }

        public override bool CanSelectVideo => true;

        public void Prepare(ServiceCall parameter)
        {
            ServiceCall = parameter;
            InitializeMediaSources();
        }

        private void InitializeMediaSources()
        {
            // A non-draft call starts with empty slots; pending media is restored only for drafts.
            if (!ServiceCall.IsDraft)
            {
                return;
            }

            RestoreMedia();
            // Raised once after every slot is filled, because the slots are filled through methods
            // on MediaSources rather than by assigning the property.
            RaisePropertyChanged(() => MediaSources);
        }

        /// <summary>
        /// This is a lazy iterator: the slots are read when the caller enumerates, and they are not
        /// cleared.
        /// </summary>
        public IEnumerable<ServiceCallMedia> GetUploadMedia()
        {
            foreach (var mediaSource in MediaSources.AllMediaSources)
            {
                if (mediaSource.HasMedia)
                {
                    yield return new ServiceCallMedia(mediaSource.Path);
                }
            }
        }

        protected override string GetMediaFolder(int index)
        {
            // Reads the serviceCall field, so a call before Prepare fails on null.
            var pendingMediaFolder = Path.Combine(fileSystem.GetServiceCallPendingMediaPath(serviceCall.CallId), index.ToString());
            fileSystem.GuardPath(pendingMediaFolder);
            return pendingMediaFolder;
        }

        private ICollection<ServiceCallMedia> GetPendingMedia()
        {
            return mediaRepository.GetPendingMedia(serviceCall);
        }

        public void UploadMediaInBackground()
        {
            foreach (var mediaSource in MediaSources.AllMediaSources)
            {
                if (mediaSource.HasMedia)
                {
                    // The slot is cleared as soon as UploadMedia returns, without waiting on any
                    // result.
                    mediaUploader.UploadMedia(new ServiceCallMedia(mediaSource.Path));
                    mediaSource.ResetMedia();
                }
            }
        }

        private void RestoreMedia()
        {
            foreach (ServiceCallMedia media in GetPendingMedia())
            {
                // Media types other than Image and Video match no case and are skipped. Counter
                // picks the slot that receives each restored item.
                switch (media.MediaType)
                {
                    case Models.Enums.MediaType.Image:
                        var imageSource = new Xamarin.Forms.FileImageSource
                        {
                            File = media.FilePath
                        };
                        MediaSources.SetImage(imageSource, media.FilePath, media.Counter);
                        break;
                    case Models.Enums.MediaType.Video:
                        var videoSource = MediaCapture.CreateVideoThumbnail(media.FilePath);
                        MediaSources.SetVideo(videoSource, media.FilePath, media.Counter);
                        break;
                }
            }
        }
    }
}
