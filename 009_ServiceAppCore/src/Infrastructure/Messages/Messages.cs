using System;
using MvvmCross.Plugin.Messenger;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;
using ServiceApp.Core.Resources;
using Xamarin.Forms;

namespace ServiceApp.Core.Infrastructure.Messages
{
    /// <summary>Why taking or choosing media failed.</summary>
    public enum MediaError
    {
        None,
        General,
        Read,
        Write,
        Compress,
        TooLarge
    }

    /// <summary>Media the platform took or picked (saved at MediaPath), or why that failed.</summary>
    public class MediaSelectedMessage : MvxMessage
    {
        public MediaSelectedMessage(object sender, MediaType type, string mediaPath, ImageSource image = null) : base(sender)
        {
            Success = true;
            Type = type;
            MediaPath = mediaPath;
            Image = image;
        }

        public MediaSelectedMessage(object sender, MediaError error, Exception exception = null) : base(sender)
        {
            Error = error;
            Exception = exception;
        }

        public bool Success { get; }
        public MediaType Type { get; }
        public string MediaPath { get; }
        public ImageSource Image { get; }
        public MediaError Error { get; }
        public Exception Exception { get; }

        /// <summary>The text to show for the failure; null when there is none.</summary>
        public string GetErrorMessage()
        {
            switch (Error)
            {
                case MediaError.General:
                    return AppResources.alert_error_media_file_general;
                case MediaError.Read:
                    return AppResources.alert_error_media_file_read;
                case MediaError.Write:
                    return AppResources.alert_error_media_file_write;
                case MediaError.Compress:
                    return AppResources.alert_error_media_file_compress;
                case MediaError.TooLarge:
                    return AppResources.alert_media_file_too_large;
                default:
                    return null;
            }
        }
    }

    /// <summary>Asks the calls tab to open a call (from a push notification).</summary>
    public class OpenCallMessage : MvxMessage
    {
        public OpenCallMessage(object sender, string callId) : base(sender)
        {
            CallId = callId;
        }

        public string CallId { get; }
    }

    /// <summary>A call's media upload ended.</summary>
    public class MediaUploadedMessage : MvxMessage
    {
        public MediaUploadedMessage(object sender, string callId) : base(sender)
        {
            CallId = callId;
        }

        public string CallId { get; }
    }

    public class ContactSelectedMessage : MvxMessage
    {
        public ContactSelectedMessage(object sender, User contact) : base(sender)
        {
            Contact = contact;
        }

        public User Contact { get; }
    }

    /// <summary>The outcome of pattern recognition for a call: an article and/or the scanned image.</summary>
    public class PatternRecognitionArticleSelectedMessage : MvxMessage
    {
        public PatternRecognitionArticleSelectedMessage(object sender, PatternRecognitionResult result) : base(sender)
        {
            Result = result;
        }

        public PatternRecognitionResult Result { get; }
    }

    /// <summary>The platform's push token, to register with the server or to unregister.</summary>
    public class DeviceTokenReceivedMessage : MvxMessage
    {
        public DeviceTokenReceivedMessage(object sender, string deviceToken, PushMessageServiceType serviceType, bool unregister = false) : base(sender)
        {
            DeviceToken = deviceToken;
            ServiceType = serviceType;
            Unregister = unregister;
        }

        public string DeviceToken { get; }
        public PushMessageServiceType ServiceType { get; }
        public bool Unregister { get; }
    }

    /// <summary>Video compression started (true) or ended (false).</summary>
    public class CompressMessage : MvxMessage
    {
        public CompressMessage(object sender, bool compressing) : base(sender)
        {
            Compressing = compressing;
        }

        public bool Compressing { get; }
    }

    /// <summary>The image search scanner has finished.</summary>
    public class ScanFinishedMessage : MvxMessage
    {
        public ScanFinishedMessage(object sender) : base(sender)
        {
        }
    }
}
