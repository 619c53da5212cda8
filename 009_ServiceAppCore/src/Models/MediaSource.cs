using MvvmCross.ViewModels;
using ServiceApp.Core.Models.Enums;
using Xamarin.Forms;

namespace ServiceApp.Core.Models
{
    /// <summary>One media slot of a form: the file (Path), its kind and the picture shown for it (an empty slot
    /// shows the "AddMedia" picture, tapped to add media).</summary>
    public class MediaSource : MvxNotifyPropertyChanged
    {
        private ImageSource image = ImageSource.FromFile("AddMedia");

        public ImageSource Image
        {
            get => image;
            private set => SetProperty(ref image, value);
        }

        public string Path { get; private set; }
        public MediaType MediaType { get; private set; }
        public bool HasMedia => Path != null;

        public void SetMedia(ImageSource picture, string path, MediaType mediaType)
        {
            Path = path;
            MediaType = mediaType;
            Image = path == null ? ImageSource.FromFile("AddMedia") : picture;
        }

        public void ResetMedia() => SetMedia(null, null, MediaType.None);
    }
}
