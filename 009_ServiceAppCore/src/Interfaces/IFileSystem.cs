namespace ServiceApp.Core.Interfaces
{
    /// <summary>
    /// File access below the app cache and data folders. Methods return false rather than throw
    /// where a bool is declared.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// Persists the given json at the specified path
        /// Automatically creates the directory if not present
        /// </summary>
        bool SaveJsonToDisk(string filePath, string json);

        /// <summary>
        /// Loads the json content of the file at the given path
        /// </summary>
        string LoadJsonFromDisk(string filePath);

        /// <summary>
        /// Deletes the file at the given path, if it exists
        /// </summary>
        bool DeleteFile(string filePath);

        /// <summary>
        /// Deletes the directory at the given path, if it exists
        /// </summary>
        bool DeleteDirectory(string filePath);

        /// <summary>
        /// Checks for the presence of a directory at the given path
        /// </summary>
        bool DirectoryExists(string filePath);

        /// <summary>
        /// Checks for the presence of a file at the given path
        /// </summary>
        bool FileExists(string filePath);

        /// <summary>
        /// Determines the size of a file at a given filepath in bytes
        /// </summary>
        long GetFileSize(string filePath);

        /// <summary>
        /// Checks for potential errors in the path name and creates it in the process if it is not present yet
        /// Useful in case the path is passed in as separate folder names
        /// </summary>
        void GuardPath(string filePath);

        /// <summary>
        /// Returns the paths of directories in the given media folder for specified callId
        /// </summary>
        string[] GetDirectories(string filePath);

        /// <summary>
        /// Returns the paths of files in the given media folder for specified callId
        /// </summary>
        string[] GetFiles(string filePath);

        /// <summary>
        /// Returns the base cache path for the service app
        /// </summary>
        string GetCachePath();

        /// <summary>
        /// Returns the base data path for the service app (folder is still recreated after a cache clear
        /// </summary>
        string GetDataPath();
    }
}
