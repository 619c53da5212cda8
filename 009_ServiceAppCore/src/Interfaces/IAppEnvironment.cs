using System;

namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// Values that differ between build environments.
    /// </summary>
    public interface IAppEnvironment
    {
        // where this app is running (appcenter, dev vm, live server)
        string ApiBaseUrl { get; }

        // application version that is show on the login page
        string AppVersion { get; }

        string AppVersionLabel { get; }

        // app store link for reviewing
        Uri AppStoreRatingUrl { get; }

        Uri AppStoreUrl { get; }

        // key for nyris is different for appcenter and local build
        string NyrisApiKey { get; }
        string AppCenterKey { get; }

        // will this app show a nag screen for rating
        bool IsRatingEnabled { get; }

        // will any analytics and crash reports be sent
        bool IsAnalyticsEnabled { get; }
        bool IsCrashReportingEnabled { get; }

        // will ssl certificate errors be ignored
        bool IgnoreInvalidCertificate { get; }

        // client id for oauth
        string ClientId { get; }
        string IdentityBaseUrl { get; }

        // shop url for article links
        Uri ShopUrl { get; }

        // url for forgot passwort link in the web redirect
        string RegistrationUrl { get; }

        bool IsChina { get; }
    }
}
