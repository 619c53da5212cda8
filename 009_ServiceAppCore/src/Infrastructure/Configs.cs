using ServiceApp.Core.Models;
using Resources = ServiceApp.Core.Resources.AppSpecifics;

namespace ServiceApp.Core.Infrastructure
{
    public static class Configs
    {
        public static AppConfig Current => new AppConfig
        {
            ApiBaseUrl = "https://api.service.example",
            IdentityBaseUrl = "https://identity.service.example",
            RegistrationUrl = Resources.url_mytrumpf_registration,
            ShopUrl = "https://shop.service.example",
            ClientId = "YOUR_CLIENT_ID",

            AppCenterAndroidKey = "YOUR_APPCENTER_ANDROID_KEY",
            AppCenterIosKey = "YOUR_APPCENTER_IOS_KEY",

            TrackCrashesAndAnalytics = true
        };
    }
}
