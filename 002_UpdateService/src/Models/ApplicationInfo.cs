/*
 * Holds the state of one application that the update helpers read and update: install folder,
 * server base URL, name, optional license and assembly id, and the current and latest known
 * versions. The folder, URL and host version are fixed at construction. The setters for name,
 * license and assembly id skip blank values, and the latest-version setter skips null, so an empty
 * lookup result does not clear a known value. A null current version is stored as 0.0.0 instead.
 */
namespace UpdateService.Models
{
    public class ApplicationInfo
    {
        /// <summary>
        /// License and assembly id stay null here, so FileSystem builds its NewVersionLibs paths
        /// without a license folder.
        /// </summary>
        public ApplicationInfo(string pathToApplicationFolder, string baseUrl, string applicationName, Version mainAppVersion, List<string>? exceptConfigurationFields = null)
        {
            PathToApplicationFolder = pathToApplicationFolder;
            // Starts as the empty Version "0.0" until a release lookup sets it; FileSystem uses
            // its text in download folder names.
            _applicationLastAvailableVersion = new Version();
            BaseUrl = baseUrl;
            MainAppVersion = mainAppVersion;
            _applicationName = applicationName;
            // Null becomes an empty list, so a newly built instance never exposes a null list.
            _exceptConfigurationFields = exceptConfigurationFields ?? new List<string>();
        }

        /// <summary>
        /// A non-blank license given here adds a license folder level to FileSystem's download and
        /// unzip paths.
        /// </summary>
        public ApplicationInfo(string pathToApplicationFolder, string baseUrl, string applicationName, string license, string libraryAssemblyId, Version mainAppVersion, List<string>? exceptConfigurationFields = null)
        {
            _license = license;
            PathToApplicationFolder = pathToApplicationFolder;
            _applicationLastAvailableVersion = new Version();
            BaseUrl = baseUrl;
            MainAppVersion = mainAppVersion;
            _libraryAssemblyId = libraryAssemblyId;
            _applicationName = applicationName;
            _exceptConfigurationFields = exceptConfigurationFields ?? new List<string>();
        }

        public List<string> ExceptConfigurationFields
        {
            get => _exceptConfigurationFields;
            // Unlike the other setters, this one stores any value, including null.
            set => _exceptConfigurationFields = value;
        }



        private List<string> _exceptConfigurationFields;


        public string ApplicationName
        {
            get => _applicationName;
            set
            {
                // Only a non-blank name that differs from the current one is stored. The name
                // feeds the dll file name and every storage folder FileSystem builds.
                if (!value.Equals(_applicationName) && !string.IsNullOrWhiteSpace(value))
                {
                    _applicationName = value;
                }
            }
        }

        private string _applicationName;

        public string LibraryAssemblyId
        {
            get => _libraryAssemblyId;
            set
            {
                // Blank input is ignored, so an empty result from FileSystem.GetLibraryAssemblyId
                // keeps the previous id.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _libraryAssemblyId = value;
                }
            }
        }

        private string? _libraryAssemblyId;

        /// <summary>
        /// The folder whose top-level files are read, moved out and replaced by FileSystem.
        /// </summary>
        public string PathToApplicationFolder { get; }

        public Version ApplicationCurrentVersion
        {
            get => _applicationCurrentVersion;
            set
            {
                // Null is stored as 0.0.0 rather than null. Neither constructor assigns this
                // field, so the getter returns null until the setter is first called.
                if (value == null)
                {
                    _applicationCurrentVersion = new Version("0.0.0");
                    return;
                }
                
                if (!value.Equals(_applicationCurrentVersion))
                {
                    _applicationCurrentVersion = value;
                }
            }
        }

        private Version _applicationCurrentVersion;

        public string? License
        {
            get => _license;
            set
            {
                // Blank values are skipped, so a license cannot be cleared through this setter.
                if (!string.IsNullOrWhiteSpace(value) && !value.Equals(_license))
                {
                    _license = value;
                }
            }
        }

        private string? _license;

        public Version ApplicationLastAvailableVersion
        {
            get => _applicationLastAvailableVersion;
            set
            {
                // Null is ignored, so the last known latest version survives a lookup that returns
                // nothing.
                if (value != null && !value.Equals(_applicationLastAvailableVersion))
                {
                    _applicationLastAvailableVersion = value;
                }
            }
        }

        private Version _applicationLastAvailableVersion;

        public string BaseUrl { get; }
        /// <summary>
        /// Set only by the constructors; unlike ApplicationCurrentVersion, it is never read from
        /// the dll.
        /// </summary>
        public Version MainAppVersion { get; }
    }
}
