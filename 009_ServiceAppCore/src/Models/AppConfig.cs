/*
 * Plain settings holder with service URLs, the client id, a version suffix, per-platform analytics
 * keys and boolean switches; it has no logic, so how each value is applied lies with its users.
 */
namespace ServiceApp.Core.Models
{
    public class AppConfig
    {
        public string ApiBaseUrl { get; set; }
        public string IdentityBaseUrl { get; set; }
        public string RegistrationUrl { get; set; }
        public string ShopUrl { get; set; }
        public string ClientId { get; set; }
        public string VersionSuffix { get; set; }

        public string AppCenterAndroidKey { get; set; }
        public string AppCenterIosKey { get; set; }
        public bool TrackCrashesAndAnalytics { get; set; }
        public bool IgnoreInvalidCertificates { get; set; }

        public bool ForceChina { get; set; }
    }
}
