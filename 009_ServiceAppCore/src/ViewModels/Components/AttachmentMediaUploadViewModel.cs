/*
 * Adapts the shared media upload component to logbook attachments, which can be images only. Each
 * media slot keeps its file in a numbered subfolder under the temporary attachments path.
 * UploadAttachments sends the filled slots against an existing logbook's Id one at a time. It
 * waits for each upload to finish before it clears that slot.
 */
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Plugin.Messenger;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.ViewModels.Components
{
    public sealed class AttachmentMediaUploadViewModel : MediaUploadViewModel
    {
        private readonly IMachineLogbookFileSystem fileSystem;
        private readonly IMachineLogbookAttachmentService mediaUploader;

        public AttachmentMediaUploadViewModel(IMachineLogbookFileSystem fileSystem, IMediaCapture mediaCapture,
            IMachineLogbookAttachmentService mediaUploader,
            IMvxMessenger messenger, IUserDialogs userDialogs) : base(fileSystem, mediaCapture, messenger, userDialogs)
        {
            this.fileSystem = fileSystem;
            this.mediaUploader = mediaUploader;
        }

        public override bool CanSelectVideo => false;

        protected override string GetMediaFolder(int index)
        {
            // The slot index is the subfolder name, so index 2 maps to the temporary attachments
            // path plus "2". The path goes through GuardPath before the base class uses it.
            var pendingMediaFolder = Path.Combine(fileSystem.TemporaryAttachmentsPath(), index.ToString());
            fileSystem.GuardPath(pendingMediaFolder);
            return pendingMediaFolder;
        }

        public async Task UploadAttachments(Models.Logbook logbook)
        {
            foreach (MediaSource mediaSource in MediaSources.AllMediaSources)
            {
                if (mediaSource.HasMedia)
                {
                    await mediaUploader.UploadAttachment(logbook.Id, mediaSource.Path);
                    // A slot is reset only after its upload finishes. If an upload throws, that
                    // slot and every later slot keep their media, and another call sends them
                    // again.
                    mediaSource.ResetMedia();
                }
            }
        }
    }
}
