/*
 * Builds the app's AppConfig, taking the API and identity servers from environment variables and
 * using fixed values for the rest.
 */
using System;
using ServiceApp.Core.Models;

namespace ServiceApp.Core.Infrastructure
{
    using Resources = ServiceApp.Core.Resources.AppSpecifics;

    public static class Configs
    {
        /// <summary>
        /// A new AppConfig is built, and the environment read again, on every access; settings not
        /// assigned here keep AppConfig's own defaults.
        /// </summary>
        public static AppConfig Current => new AppConfig
        {
            // A deployment (or a run against local stand-ins) sets the servers in the environment.
            ApiBaseUrl = Environment.GetEnvironmentVariable("ApiBaseUrl") ?? "https://api.service.example",
            IdentityBaseUrl = Environment.GetEnvironmentVariable("IdentityBaseUrl") ?? "https://identity.service.example",
            RegistrationUrl = Resources.url_mytrumpf_registration,
            ShopUrl = "https://shop.service.example",
            ClientId = "YOUR_CLIENT_ID",

            AppCenterAndroidKey = "YOUR_APPCENTER_ANDROID_KEY",
            AppCenterIosKey = "YOUR_APPCENTER_IOS_KEY",

            TrackCrashesAndAnalytics = true
        };
    }
}
