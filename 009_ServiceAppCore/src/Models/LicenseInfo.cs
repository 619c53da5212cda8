/*
 * Holds an immutable record of a library the app uses and its licence; the constructor sets every
 * part once.
 */
namespace ServiceApp.Core.Models
{
    /// <summary>A library the app uses, with its licence.</summary>
    public class LicenseInfo
    {
        /// <summary>
        /// Takes four strings; both URLs stay plain strings and are not parsed.
        /// </summary>
        public LicenseInfo(string libraryName, string licenseName, string libraryUrl, string licenseUrl)
        {
            LibraryName = libraryName;
            LicenseName = licenseName;
            LibraryUrl = libraryUrl;
            LicenseUrl = licenseUrl;
        }

        public string LibraryName { get; }
        public string LicenseName { get; }
        public string LibraryUrl { get; }
        public string LicenseUrl { get; }
    }
}
