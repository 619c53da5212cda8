/*
 * Holds a form's three fixed media slots and turns each position-based call into a call on the
 * slot at that position: 0 to 2 pick MediaSource1 to MediaSource3, and any other position,
 * negative ones included, finds no slot, so the query gives false and the change does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceApp.Core.Models.Enums;
using Xamarin.Forms;

namespace ServiceApp.Core.Models
{
    /// <summary>The three media slots of a form (positions 0 to 2).</summary>
    public class MediaSources
    {
        public MediaSource MediaSource1 { get; } = new MediaSource();
        public MediaSource MediaSource2 { get; } = new MediaSource();
        public MediaSource MediaSource3 { get; } = new MediaSource();

        /// <summary>
        /// A new array on each read, but always of the same three slot objects, because the slot
        /// properties are get-only.
        /// </summary>
        public IEnumerable<MediaSource> AllMediaSources => new[] { MediaSource1, MediaSource2, MediaSource3 };

        /// <summary>The slot at the position; null past the last slot.</summary>
        public MediaSource GetMediaSource(int position) => AllMediaSources.ElementAtOrDefault(position);

        public bool HasMedia(int position) => GetMediaSource(position)?.HasMedia == true;

        public void RemoveMedia(int position) => GetMediaSource(position)?.ResetMedia();

        public void SetImage(ImageSource image, string path, int position) => GetMediaSource(position)?.SetMedia(image, path, MediaType.Image);

        public void SetVideo(ImageSource thumbnail, string path, int position) => GetMediaSource(position)?.SetMedia(thumbnail, path, MediaType.Video);

        public int GetMediaCount() => AllMediaSources.Count(m => m.HasMedia);
        /// <summary>
        /// Counts only slots whose path is set: SetImage with a null path stores the Image kind but
        /// leaves HasMedia false, so that slot adds 0 here.
        /// </summary>
        public int GetImageCount() => AllMediaSources.Count(m => m.HasMedia && m.MediaType == MediaType.Image);
        public int GetVideoCount() => AllMediaSources.Count(m => m.HasMedia && m.MediaType == MediaType.Video);
    }
}
