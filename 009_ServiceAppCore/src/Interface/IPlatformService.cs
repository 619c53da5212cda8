using ServiceApp.Core.Model;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ServiceApp.Core.Interface
{
    /// <summary>
    /// To get the platform specific service
    /// </summary>
    public interface IPlatformService
    {
        /// <summary>
        /// To get an instance for a particular Programmer
        /// </summary>
        /// <param name="handler">Serial /Bt/Wifi</param>
        /// <returns></returns>
        IServiceModHelper GetServiceModInstance(HANDLER handler);

        /// <summary>
        /// To get current thread Id
        /// </summary>
        /// <returns>Thread Id</returns>
        int GetThreadId();

        /// <summary>
        /// To get the gif file path
        /// </summary>
        /// <returns></returns>
        string GetGifDirectory();

        /// <summary>
        /// To get database file path
        /// </summary>
        /// <param name="filename">Database file name</param>
        /// <returns></returns>
        string GetDBLocalPath(string filename);

        /// <summary>
        /// The path is built from model, file name and file type, the same three keys ReadFile and
        /// DeleteFile use.
        /// </summary>
        string GetLocalDownloadPath(string model, string filename, string filetype);

        bool WriteFile(string filePath, string content);

        /// <summary>
        /// needEncruption defaults to false, so content is written as given unless asked otherwise.
        /// </summary>
        bool WriteFile(string filePath, Stream content, bool needEncruption = false);

        string VersionCode();

        string VersionName();

        /// <summary>
        /// Must be given the same filePath, filename and fileType used when writing, or the file is
        /// not found.
        /// </summary>
        string ReadFile(string filePath, string filename, string fileType);

        Stream ReadFileAsStream(string filePath, string filename, string fileType);

        string GetImagePath(string imageName);

        /// <summary>
        /// UI work started from a background thread must pass through here.
        /// </summary>
        void InvokeOnMainThread(System.Action method);

        /// <summary>
        /// Overload for async work, so the caller can await completion on the main thread.
        /// </summary>
        Task InvokeOnMainThread(Func<Task> method);

        string GetCurrentFilePath(string filePath, string filename, string fileType);

        /// <summary>
        /// Removes all local files, not just one model's.
        /// </summary>
        void DeleteLocalFiles();

        void DeleteFile(string filePath, string filename, string fileType);

        void SaveStringPreference(string key, string value);

        void SaveIntPreference(string key, int value);

        void SaveBoolPreference(string key, bool value);

        string GetStringPreference(string key);

        int GetIntPreference(string key);

        bool GetBoolPreference(string key);

        /// <summary>
        /// Restarts the app, so unsaved state is lost.
        /// </summary>
        void Restart();

        string GetApplicationDBPath();

        string GetGlobalDate();
        FirmwareUpdateRecord GetFirmwareFileDetails(string filePath, string changeFormat);


        /// <summary>
        /// To start the Web Service for HTTP Firmware dowload
        /// </summary>
        /// <param name="localFolderPath">Local firmware file folder path</param>
        /// <param name="connectedIPAddress">Connected HTTP Interface</param>
        /// <returns>IP address:Port</returns>
        string StartWebService(string localFolderPath, string connectedIPAddress);

        ///<summary>
        /// To stop the Web Service for HTTP Firmware dowload
        /// </summary>
        void StopWebService();

        /// <summary>
        /// Timeout used for settings-file downloads, passed to SettingFileDownload.
        /// </summary>
        int GetSettingsFileTimeout();
    }
}
