/*
 * Base for each platform's IPlatformService: subclasses supply versions, paths, preferences,
 * threading and restart, while this class gives shared file read and write helpers and forwards
 * firmware parsing, the local web server and service module creation to other shared classes.
 * GetCurrentFilePath is the hook for path mapping: ReadFile, ReadFileAsStream and DeleteFile pass
 * through it, and by default it returns the path unchanged. The two WriteFile overloads skip that
 * hook and share one lock, so writes through the same instance run one at a time.
 */
using System.Threading.Tasks;
using ServiceApp.Core.Interface;
using System.IO;
using ServiceApp.Core.Common;
using System;
using ProgramAgentLib;
using ServiceApp.Core.Model;
using TALVONIA.OpcodesResultData;
using System.Collections.Generic;

namespace SharedUtils
{
	public abstract class PlatformServiceBase : IPlatformService
	{
		/// <summary>
		/// Per instance; only the WriteFile overloads take it, so reads and deletes can run
		/// alongside a write.
		/// </summary>
		private readonly object syncLock = new object();

		#region Public Methods
		public abstract string VersionCode();
		public abstract string VersionName();

		public abstract int GetThreadId();

		public abstract string GetGifDirectory();

		public abstract string GetDBLocalPath(string filename);

		public abstract string GetLocalDownloadPath(string model, string filename, string filetype);
		public abstract string GetImagePath(string imageName);

		public abstract void InvokeOnMainThread(Action method);
		public abstract Task InvokeOnMainThread(Func<Task> method);

		public abstract void SaveStringPreference(string key, string value);

		public abstract void SaveIntPreference(string key, int value);

		public abstract void SaveBoolPreference(string key, bool value);

		public abstract string GetStringPreference(string key);

		public abstract int GetIntPreference(string key);

		public abstract bool GetBoolPreference(string key);

		public abstract void Restart();

		public abstract string GetApplicationDBPath();

		public abstract string GetGlobalDate();

		public abstract void DeleteLocalFiles();

        public abstract int GetSettingsFileTimeout();

        /// <summary>
        /// This method used to get service library instance.
        /// </summary>
        /// <param name="handler">Service Library Handler</param>
        /// <returns>Service Library Instance</returns>
        public IServiceModHelper GetServiceModInstance(HANDLER handler)
        {
            // Forwards to ServiceModuleFactory, so the handler value alone picks which helper is
            // returned.
            return ServiceModuleLibrary.ServiceModuleFactory.GetInstance(handler);
        }

        /// <summary>
        /// Method to write data into a file.
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <param name="writeContent">Content to write</param>
        /// <returns>True if success</returns>
        public virtual bool WriteFile(string filePath, string writeContent)
        {
            try
            {
                lock (syncLock)
                {
                    //Check parameters
                    if (!string.IsNullOrEmpty(filePath) && writeContent != null)
                    {
                        // File.Delete does nothing when the file is missing, so the append-mode
                        // writer below always starts an empty file. Writing "abc" leaves "abc"
                        // followed by one line break.
                        File.Delete(filePath);
                        using (StreamWriter writer = new StreamWriter(filePath, true))
                        {
                            writer.WriteLine(writeContent);
                        }
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                // Any failure reaches the caller as an exception; false means only that the
                // arguments were rejected.
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Method to write data into a file.
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <param name="content">Content to write</param> 
        /// <param name="needEncryption">Encryption flag</param>
        /// <returns>True if success</returns>
        public virtual bool WriteFile(string filePath, Stream content, bool needEncryption)
        {
            try
            {
                lock (syncLock)
                {
                    //Check parameters
                    if (!string.IsNullOrEmpty(filePath) && content != null)
                    {
                        File.Delete(filePath);
                        // Rewinds so the whole stream is copied even if the caller already read
                        // from it; a stream that cannot seek throws here.
                        content.Position = 0;
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                        {
                            content.CopyTo(fileStream);
                        }
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return false;
        }

        /// <summary>
        /// Method to read file data
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <param name="filename">File Name</param>
        /// <param name="fileType">Type of the file</param>
        public virtual string ReadFile(string filePath, string filename, string fileType)
        {
            // The path is mapped first, so an override of GetCurrentFilePath changes which file is
            // read. A missing file is logged and gives null, not an exception.
            filePath = GetCurrentFilePath(filePath, filename, fileType);
            if (File.Exists(filePath) == false)
            {
                AppFactory.Resolve<ILoggerService>().LogInfo("ReadFile(), File not available");
                return null;
            }
            return File.ReadAllText(filePath);
        }

        /// <summary>
        /// Method to read file data as stream
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <param name="filename">File Name</param>
        /// <param name="fileType">Type of the file</param>
        public virtual Stream ReadFileAsStream(string filePath, string filename, string fileType)
        {
            Stream stream = null;
            filePath = GetCurrentFilePath(filePath, filename, fileType);
            if (File.Exists(filePath))
            {
                // Copies into memory so the file handle is closed before return; the caller owns
                // and disposes the MemoryStream.
                stream = new MemoryStream();
                using (FileStream file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    file.CopyTo(stream);
                }
                // Rewinds so the caller reads from the first byte.
                stream.Position = 0;
            }
            return stream;
        }

        /// <summary>
        /// Default mapping ignores filename and fileType and returns filePath as given.
        /// </summary>
        public virtual string GetCurrentFilePath(string filePath, string filename, string fileType)
        {
            return filePath;
        }

        /// <summary>
        /// This method is used to Delete File.
        /// </summary>
        /// <param name="filePath">File path</param>
        /// <param name="filename">File Name</param>
        /// <param name="fileType">Type of the file</param>
        public virtual void DeleteFile(string filePath, string filename, string fileType)
		{
            filePath = GetCurrentFilePath(filePath, filename, fileType);
            // File.Delete does not throw when the mapped file is already gone.
            File.Delete(filePath);
		}

		public virtual FirmwareUpdateRecord GetFirmwareFileDetails(string filePath, string changeFormat)
		{
			// Returns null when the file is missing, as WPBinaryFileReader does.
			return WPBinaryFileReader.GetFirmwareFileDetails(filePath, changeFormat);
		}

		public virtual string StartWebService(string localFolderPath, string connectedIPAddress)
		{
			// Returns the URL being served, or null when the folder or a local address cannot be
			// found.
			return WebService.StartWebService(localFolderPath, connectedIPAddress);
		}

		public virtual void StopWebService()
		{
			WebService.StopWebService();
		}
		#endregion
	}
}
