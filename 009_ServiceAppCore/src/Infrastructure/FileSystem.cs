/*
 * Thin wrapper over System.IO for the app's files. Write and delete calls swallow exceptions and
 * report failure as false, while reads and size lookups let exceptions through. Directory listings
 * return an empty array for a missing folder.
 */
using System;
using System.IO;
using System.Linq;
using ServiceApp.Core.Interfaces;

namespace ServiceApp.Core.Infrastructure
{
    public class FileSystem : IFileSystem
    {
        /// <summary>
        /// Both folder paths are resolved once, when the class is first used.
        /// </summary>
        private static readonly string CacheFolderPath = Xamarin.Essentials.FileSystem.CacheDirectory;
        private static readonly string DataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public bool SaveJsonToDisk(string filePath, string json)
        {
            try
            {
                // Creates or overwrites the file; a missing folder or any other error yields
                // false.
                File.WriteAllText(filePath, json);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike saving, a missing or unreadable file throws here.
        /// </summary>
        public string LoadJsonFromDisk(string filePath) => File.ReadAllText(filePath);

        public bool DeleteFile(string filePath)
        {
            try
            {
                // A file that is already absent still counts as success.
                if (FileExists(filePath))
                {
                    File.Delete(filePath);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DeleteDirectory(string filePath)
        {
            try
            {
                if (DirectoryExists(filePath))
                {
                    // Recursive, so contents and subfolders are removed too.
                    Directory.Delete(filePath, true);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DirectoryExists(string filePath) => Directory.Exists(filePath);

        public bool FileExists(string filePath) => File.Exists(filePath);

        /// <summary>
        /// Creates the folder and any missing parents; an existing folder is left as it is.
        /// </summary>
        public void GuardPath(string filePath) => Directory.CreateDirectory(filePath);

        /// <summary>
        /// Throws if the file does not exist.
        /// </summary>
        public long GetFileSize(string filePath) => new FileInfo(filePath).Length;

        /// <summary>
        /// Lists only direct children, as full paths.
        /// </summary>
        public string[] GetDirectories(string filePath) => DirectoryExists(filePath)
            ? Directory.EnumerateDirectories(filePath).ToArray()
            : Array.Empty<string>();

        public string[] GetFiles(string filePath) => DirectoryExists(filePath)
            ? Directory.EnumerateFiles(filePath).ToArray()
            : Array.Empty<string>();

        public string GetCachePath() => CacheFolderPath;

        public string GetDataPath() => DataFolderPath;
    }
}
