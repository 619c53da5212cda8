/*
 * Answers environment questions for the app by combining the AppConfig captured at construction
 * with device and platform information. Config-backed values come straight from that snapshot.
 * Platform-dependent values switch on Device.RuntimePlatform and throw
 * PlatformNotSupportedException outside Android and iOS. IsChina, derived from a config flag and
 * the device country code, picks the Android store link and turns rating off.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using ServiceApp.Core.DependencyService;
using ServiceApp.Core.Interfaces;
using ServiceApp.Core.Models;
using ServiceApp.Core.Models.Enums;

namespace ServiceApp.Core.Infrastructure
{
    using Resources = ServiceApp.Core.Resources.AppResources;

    public class AppEnvironment: IAppEnvironment
    {
        private readonly IDeviceInfo deviceInfo;
        /// <summary>
        /// Taken once from Configs.Current, which builds a new object on each access, so this
        /// instance keeps the values it saw at construction.
        /// </summary>
        private readonly AppConfig appConfig;

        private string appVersion;

        public AppEnvironment(IDeviceInfo deviceInfo)
        {
            this.deviceInfo = deviceInfo;
            appConfig = Configs.Current;
        }

        /// <summary>
        /// Read from AppInfo on first access and cached for later reads.
        /// </summary>
        public string AppVersion => appVersion ?? (appVersion = AppInfo.VersionString);

        public string AppVersionLabel
        {
            get
            {
                // Example: version "2.3.1" with suffix "beta" gives the formatted label followed
                // by " (beta)"; with no suffix the formatted label is returned alone.
                if (string.IsNullOrEmpty(appConfig.VersionSuffix))
                {
                    return string.Format(Resources.txt_app_version, AppVersion);
                }

                return string.Format(Resources.txt_app_version, AppVersion) + $" ({appConfig.VersionSuffix})";
            }
        }

        public string ApiBaseUrl => appConfig.ApiBaseUrl;

        /// <summary>
        /// A new Uri is built on each read, so a malformed ShopUrl throws UriFormatException here.
        /// </summary>
        public Uri ShopUrl => new Uri(appConfig.ShopUrl);

        public Uri AppStoreUrl => Device.RuntimePlatform switch
        {
            Device.Android => IsChina
                ? new Uri("https://www.vendor.example/index.php?id=6244&amp;L=30")
                : new Uri($"https://play.google.com/store/apps/details?id={AppInfo.PackageName}"),
            Device.iOS => new Uri("itms-apps://itunes.apple.com/app/service-app/id0000000000"),
            _ => throw new PlatformNotSupportedException()
        };

        public Uri AppStoreRatingUrl => Device.RuntimePlatform switch
        {
            Device.Android => AppStoreUrl,
            Device.iOS => new Uri("itms-apps://itunes.apple.com/app/service-app/id0000000000?action=write-review"),
            _ => throw new PlatformNotSupportedException()
        };

        public string NyrisApiKey => "YOUR_NYRIS_API_KEY";

        public string AppCenterKey => Device.RuntimePlatform switch
        {
            Device.Android => appConfig.AppCenterAndroidKey,
            Device.iOS => appConfig.AppCenterIosKey,
            _ => throw new PlatformNotSupportedException()
        };

        public bool IsRatingEnabled => !IsChina;

        /// <summary>
        /// The country code is queried up to twice and compared with the names of Country.CN and
        /// Country.HK.
        /// </summary>
        public bool IsChina => appConfig.ForceChina ||
                               deviceInfo.GetCountryCode() == Country.CN.ToString() ||
                               deviceInfo.GetCountryCode() == Country.HK.ToString();

        public bool IsAnalyticsEnabled => appConfig.TrackCrashesAndAnalytics;

        /// <summary>
        /// Shares one config flag with analytics, so the two are on or off together.
        /// </summary>
        public bool IsCrashReportingEnabled => appConfig.TrackCrashesAndAnalytics;

        public bool IgnoreInvalidCertificate => appConfig.IgnoreInvalidCertificates;

        public string ClientId => appConfig.ClientId;

        public string IdentityBaseUrl => appConfig.IdentityBaseUrl;

        public string RegistrationUrl => appConfig.RegistrationUrl;
    }
}
