// Stand-in for FFImageLoading.Forms (no build for this platform here): CachedImage as a Forms
// Image whose downloaded images are kept in Forms' own image cache for CacheDuration, and which
// shows ErrorPlaceholder when it has no source to show.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage),
            propertyChanged: (b, o, n) => ((CachedImage)b).ApplySource());
        public static readonly BindableProperty CacheDurationProperty = BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan), typeof(CachedImage), TimeSpan.FromDays(30),
            propertyChanged: (b, o, n) => ((CachedImage)b).ApplySource());
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public ImageSource ErrorPlaceholder
        {
            get => (ImageSource)GetValue(ErrorPlaceholderProperty);
            set => SetValue(ErrorPlaceholderProperty, value);
        }

        public TimeSpan CacheDuration
        {
            get => (TimeSpan)GetValue(CacheDurationProperty);
            set => SetValue(CacheDurationProperty, value);
        }

        /// <summary>Kept for the layout; scaling happens where the image is drawn.</summary>
        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == SourceProperty.PropertyName)
            {
                ApplySource();
            }
        }

        private void ApplySource()
        {
            if (Source is UriImageSource uriSource)
            {
                uriSource.CachingEnabled = true;
                uriSource.CacheValidity = CacheDuration;
            }
            else if (Source == null && ErrorPlaceholder != null)
            {
                Source = ErrorPlaceholder;
            }
        }
    }
}
