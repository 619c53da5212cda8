/*
 * Performs the file work of an update. It reads the installed plugin's version, assembly id and
 * manifest license, and parks the installed files in an OldVersionLibs folder. It then downloads a
 * build into a NewVersionLibs folder, checks its SHA-256 digest, unpacks it and moves the unpacked
 * files into the application folder. Folder names under the user's application data are built from
 * ApplicationName, License and the current or latest version in ApplicationInfo, so those must be
 * set before the matching call. File names taken from release data and archive entries are checked
 * to resolve inside their target folder; a failed check raises UpdaterException with
 * FileManagementError. Every step logs through the Log passed in.
 */
using System.IO.Compression;
using System.Xml.Linq;
using System.Security.Cryptography;

using UpdateService.Exceptions;
using UpdateService.Logger.Implementations;
using UpdateService.Logger.Models.Enums;
using UpdateService.Models;
using UpdateService.Models.Enums;

namespace UpdateService.UpdateManager.Helper
{
    internal class FileSystem
    {
        /// <summary>
        /// Moves every top-level file of currentPath into swapPath, replacing same-named files
        /// there. Subfolders are not moved, and nothing happens if either folder is missing.
        /// </summary>
        internal static void SendPluginFilesBack(string currentPath, string swapPath)
        {
            if (!Directory.Exists(currentPath)) return;

            if (!Directory.Exists(swapPath)) return;

            var files = Directory.GetFiles(currentPath);
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                var tempFilePath = Path.Combine(swapPath, fileName);

                // File.Move without the overwrite flag throws when the target exists, so any old
                // copy is deleted first.
                if (File.Exists(tempFilePath))
                    File.Delete(tempFilePath);

                File.Move(file, tempFilePath);
            }
            return;
        }

        /// <summary>
        /// Moves all top-level files of the application folder into
        /// OldVersionLibs/&lt;name&gt;/&lt;name&gt;-&lt;current version&gt; and returns that
        /// folder. For name Foo and version 1.2.0, the folder ends in Foo/Foo-1.2.0. A file whose
        /// delete or move throws is logged and left where it is, and the loop goes on, so the
        /// method returns normally even if some files stay behind.
        /// </summary>
        public static string MoveBusyFilesToSubDirectory(ApplicationInfo applicationInfo, Log log)
        {
            log.LogData("Moving busy files to subdirectory", LogStatus.Info);
            // ApplicationCurrentVersion must be set beforehand, because its text becomes part of
            // this folder name.
            var subDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio", "OldVersionLibs", applicationInfo.ApplicationName,
                $"{applicationInfo.ApplicationName}-{applicationInfo.ApplicationCurrentVersion}");
            if (!Directory.Exists(subDirectory))
            {
                log.LogData("There is no such directory " + subDirectory + ". Creating it.", LogStatus.Info);
                Directory.CreateDirectory(subDirectory);
            }

            var files = Directory.GetFiles(applicationInfo.PathToApplicationFolder);
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                var targetPath = Path.Combine(subDirectory, fileName);
                try
                {
                    // A copy left from an earlier run with the same version is replaced.
                    if (File.Exists(targetPath))
                    {
                        log.LogData("File " + fileName + " already exists in target directory. Deleting it.", LogStatus.Info);
                        File.Delete(targetPath);
                    }
                    log.LogData("Moving file " + subDirectory, LogStatus.Info);
                    File.Move(file, targetPath);
                }
                catch (Exception ex)
                {
                    log.LogData("Error moving file " + fileName + ": " + ex.Message, LogStatus.Info);
                }
            }

            return subDirectory;
        }

        /// <summary>
        /// Downloads BaseUrl + uri into
        /// NewVersionLibs/&lt;name&gt;[/&lt;license&gt;]/&lt;name&gt;-&lt;latest
        /// version&gt;/&lt;assembling.File&gt; and returns the saved path. The file is kept only if
        /// its SHA-256 digest matches assembling.Sha256; otherwise UpdaterException is thrown with
        /// FileManagementError.
        /// </summary>
        public static async Task<string> DownloadFile(ApplicationInfo applicationInfo, string uri, Assembling assembling, Log log)
        {
            log.LogData("Downloading file " + applicationInfo.ApplicationName + " from " + uri, LogStatus.Info);

            // A non-blank license adds one folder level. For example, name Foo, license 7 and
            // latest version 2.0.1 give …/NewVersionLibs/Foo/7/Foo-2.0.1. ExtractArchive builds
            // the same path, so both calls must see the same ApplicationInfo values.
            var locationFile = !string.IsNullOrWhiteSpace(applicationInfo.License) 
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio", "NewVersionLibs", applicationInfo.ApplicationName, applicationInfo.License,
                    $"{applicationInfo.ApplicationName}-{applicationInfo.ApplicationLastAvailableVersion}") 
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio", "NewVersionLibs", applicationInfo.ApplicationName,
                $"{applicationInfo.ApplicationName}-{applicationInfo.ApplicationLastAvailableVersion}");
            
            if (!Directory.Exists(locationFile)) Directory.CreateDirectory(locationFile);

            var downloadDirectory = locationFile;
            locationFile = Path.Combine(locationFile, assembling.File);
            // assembling.File comes from release data. A rooted name makes Path.Combine return
            // that name alone, and ".." segments climb upward, so the full path is checked before
            // anything is deleted or written.
            if (!IsWithinDirectory(downloadDirectory, locationFile))
            {
                var exception = new InvalidDataException("File name points outside the download directory: " + assembling.File);
                throw new UpdaterException("Invalid file name in release data", ResponseStatus.FileManagementError, exception);
            }

            // An earlier download with the same name is removed before the new one is written.
            if (File.Exists(locationFile))
            {
                File.Delete(locationFile);
            }

            // Загружаем новую версию библиотеки
            using (var client = new HttpClient())
            {
                // The whole body is read into memory first. uri is joined to BaseUrl by plain
                // concatenation, so exactly one of them must supply the separating slash.
                var data = await client.GetByteArrayAsync(applicationInfo.BaseUrl + uri);

                // Сохраняем библиотеку
                using (var fileStream = new FileStream(locationFile, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    await fileStream.WriteAsync(data, 0, data.Length);
                }
            }

            // Both sides are lowercased, so the uppercase hex from GetSha256Hash matches a
            // lowercase digest. On a mismatch the downloaded file stays on disk.
            if (!GetSha256Hash(locationFile).ToLower().Equals(assembling.Sha256.ToLower()))
            {
                var exception = new InvalidDataException("File hash mismatch");
                throw new UpdaterException("While download file was damaged", ResponseStatus.FileManagementError, exception);
            }

            log.LogData("File downloaded to " + locationFile, LogStatus.Info);

            return locationFile;
        }
        /// <summary>
        /// Resolves both paths to full form and tests whether one is a prefix of the other,
        /// ignoring case. The separator added to the base stops a sibling such as …/Foo-2.0.1x from
        /// passing as inside …/Foo-2.0.1.
        /// </summary>
        private static bool IsWithinDirectory(string baseDirectory, string path)
        {
            var basePath = Path.GetFullPath(baseDirectory);
            if (!Path.EndsInDirectorySeparator(basePath)) basePath += Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns the file's 32-byte SHA-256 digest as 64 uppercase hex characters, two per byte
        /// through the "X2" format.
        /// </summary>
        private static string GetSha256Hash(string filePath)
        {
            using (var stream = File.OpenRead(filePath))
            using (var sha256 = SHA256.Create())
            {
                var hashBytes = sha256.ComputeHash(stream);
                var sb = new System.Text.StringBuilder();
                foreach (var b in hashBytes)
                {
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Unpacks archivePath into an "unzip" folder inside the download folder that DownloadFile
        /// uses, and returns that folder's path. Any earlier unzip folder is deleted first so files
        /// from a previous extraction are not mixed in.
        /// </summary>
        public static string ExtractArchive(ApplicationInfo applicationInfo, string archivePath, Log log)
        {
            log.LogData("Extracting archive for " + applicationInfo.ApplicationName, LogStatus.Info);
            var unzipDirectory = Path.Combine(!string.IsNullOrWhiteSpace(applicationInfo.License)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio", "NewVersionLibs", applicationInfo.ApplicationName, applicationInfo.License,
                    $"{applicationInfo.ApplicationName}-{applicationInfo.ApplicationLastAvailableVersion}")
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio", "NewVersionLibs", applicationInfo.ApplicationName,
                $"{applicationInfo.ApplicationName}-{applicationInfo.ApplicationLastAvailableVersion}"), "unzip");
            
            if (Directory.Exists(unzipDirectory)) Directory.Delete(unzipDirectory, true);

            using (ZipArchive archive = ZipFile.OpenRead(archivePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string entryPath =  Path.Combine(unzipDirectory, entry.FullName);

                    // An entry that resolves outside the unzip folder stops the extraction with
                    // FileManagementError; entries already written stay on disk.
                    if (!IsWithinDirectory(unzipDirectory, entryPath))
                    {
                        var exception = new InvalidDataException("Archive entry points outside the target directory: " + entry.FullName);
                        throw new UpdaterException("Archive contains an invalid entry", ResponseStatus.FileManagementError, exception);
                    }

                    // Zip directory entries end in a separator, and for these only the folder is
                    // created.
                    if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\")) // Если это папка
                    {
                        Directory.CreateDirectory(entryPath);
                    }
                    else
                    {
                        // Parent folders are created because a file entry can come before, or
                        // without, its folder entry; existing files are overwritten.
                        Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                        entry.ExtractToFile(entryPath, true);
                    }
                }
            }
            log.LogData("Archive for " + applicationInfo.ApplicationName + " extracted to " + unzipDirectory, LogStatus.Info);
            return unzipDirectory;
        }

        /// <summary>
        /// Expects the unpacked content to have a top-level folder named after the application. The
        /// files directly in subDirectory/&lt;name&gt; are moved into the application folder,
        /// replacing same-named files; folders nested inside it are not moved.
        /// </summary>
        public static void MoveToApplicationPath(string subDirectory, ApplicationInfo applicationInfo, Log log)
        {
            var currentProgram = Path.Combine(subDirectory, applicationInfo.ApplicationName);
            log.LogData("Moving files from subDirectory:" + currentProgram + " to rootPath:" + applicationInfo.PathToApplicationFolder, LogStatus.Info);

            // A missing subDirectory is reported as UpdaterException with FileManagementError.
            if (!Directory.Exists(subDirectory)) throw new UpdaterException("There is no such directory.", ResponseStatus.FileManagementError,
                new DirectoryNotFoundException("Directory not found: " + subDirectory));


            var files = Directory.GetFiles(currentProgram);
            // Перемещаем файлы обратно
            foreach (var file in files)
            {
                var fileName = Path.GetFileName(file);
                var targetPath = Path.Combine(applicationInfo.PathToApplicationFolder, fileName);
                if (File.Exists(targetPath))
                {
                    File.Delete(targetPath);
                }
                log.LogData("Moving file " + fileName, LogStatus.Info);
                File.Move(file, targetPath);
            }
            log.LogData("Move to root directory successfully completed", LogStatus.Info);
            
        }

        /// <summary>
        /// Reads the integer in the LicenseModuleId element under the root of path/Manifest.xml. It
        /// returns -1 when the file is missing, the element is absent or its text is not an
        /// integer. XML that fails to load throws to the caller.
        /// </summary>
        public static int GetLicenseFromManifest(string path, Log log)
        {
            var parentDir = Path.Combine(path, "Manifest.xml");

            if (string.IsNullOrWhiteSpace(parentDir))
            {
                log.LogData("Manifest file not found.", LogStatus.Info);
                return -1;
            }

            log.LogData("Getting license from manifest from " + parentDir, LogStatus.Info);

            if (File.Exists(parentDir))
            {
                var xmlDoc = XDocument.Load(parentDir);
                var licenseValue = xmlDoc.Root?.Element("LicenseModuleId")?.Value;
                log.LogData("License id " + licenseValue, LogStatus.Info);
                if (int.TryParse(licenseValue, out int licenseId))
                {
                    return licenseId;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the value AssemblyMetadataHelper.GetAssemblyGuidFromDll reads from
        /// &lt;folder&gt;/&lt;name&gt;.dll. It returns string.Empty when the folder or dll is
        /// missing or when the read throws; such errors are logged, not rethrown. An empty result
        /// leaves ApplicationInfo.LibraryAssemblyId unchanged if passed to its setter.
        /// </summary>
        public static string GetLibraryAssemblyId(ApplicationInfo applicationInfo, Log log)
        {
            var libraryAssemblyId = string.Empty;
            var mainDllPath = Path.Combine(applicationInfo.PathToApplicationFolder, $"{applicationInfo.ApplicationName}.dll");

            if (!Directory.Exists(applicationInfo.PathToApplicationFolder) || !File.Exists(mainDllPath))
            {
                return string.Empty;
            }

            try
            {
                libraryAssemblyId = AssemblyMetadataHelper.GetAssemblyGuidFromDll(mainDllPath);
            }
            catch (Exception ex)
            {
                log.LogData($"Ошибка при извлечении AssemblyId из {applicationInfo.ApplicationName}.dll: {ex}", LogStatus.Info);
            }

            log.LogData($"Получено значение AssemblyId = {libraryAssemblyId} для плагина {applicationInfo.ApplicationName}", LogStatus.Info);
            return libraryAssemblyId;
        }

        public static Version GetCurrentAppVersion(ApplicationInfo applicationInfo, Log log)
        {
            var appPath = Path.Combine(applicationInfo.PathToApplicationFolder, $"{applicationInfo.ApplicationName}.dll");

            if (Directory.Exists(applicationInfo.PathToApplicationFolder))
            {
                log.LogData("Getting current app version from " + appPath, LogStatus.Info);
                if (File.Exists(appPath)) return new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(appPath).FileVersion);
            }
            else
            {
                Directory.CreateDirectory(applicationInfo.PathToApplicationFolder);
            }

            return new Version("0.0.0");
        }
    }
}
