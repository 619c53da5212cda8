/*
 * Implements IPlatformService mostly by forwarding each call to the implementation
 * DependencyService.Get returns, fetched anew for every call. Version info, preferences, file
 * access, paths, the local web service and service-module helpers therefore come from platform
 * code. A few members are handled here instead. GetGlobalDate formats the current local time with
 * the en-US culture and logs it. GetImagePath returns its argument unchanged. The
 * InvokeOnMainThread overloads queue work on the UI thread through Device.BeginInvokeOnMainThread.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ServiceApp.Core.Common;
using ServiceApp.Core.Interface;
using ServiceApp.Core.Model;
using Xamarin.Forms;
using System.Globalization;

namespace ServiceApp.Interface
{
    public class PortablePlatformService : IPlatformService
    {

        public string VersionCode()
        {
            return DependencyService.Get<IPlatformService>().VersionCode();
        }

        public string VersionName()
        {
            return DependencyService.Get<IPlatformService>().VersionName();
        }

        public string GetApplicationDBPath()
        {
            return DependencyService.Get<IPlatformService>().GetApplicationDBPath();
        }
        /// <summary>
        /// Preference values are stored and read by the platform implementation; this class keeps
        /// no copy of them.
        /// </summary>
        public bool GetBoolPreference(string key)
        {
            return DependencyService.Get<IPlatformService>().GetBoolPreference(key);
        }
        public string GetDBLocalPath(string filename)
        {
            return DependencyService.Get<IPlatformService>().GetDBLocalPath(filename);
        }
        public string GetGifDirectory()
        {
            return DependencyService.Get<IPlatformService>().GetGifDirectory();
        }
        public string GetGlobalDate()
        {
            // A {0} format of a DateTime uses the general G pattern, which under en-US is M/d/yyyy
            // h:mm:ss tt. The text therefore has the same shape whatever the device culture is.
            var stringDateTime = string.Format(new CultureInfo("en-US"), "{0}", DateTime.Now);
            // The log call does something only when Settings.IsLogWrite is set.
            AppFactory.Resolve<ILoggerService>().LogInfo("GetGlobalDate fn raw format: "+ stringDateTime);
            return stringDateTime;
        }
        public string GetImagePath(string imageName)
        {
            // The name is used as it is, with no platform folder or extension added.
            return imageName;
        }
        public int GetIntPreference(string key)
        {
            return DependencyService.Get<IPlatformService>().GetIntPreference(key);
        }
        public IServiceModHelper GetServiceModInstance(HANDLER handler)
        {
            return DependencyService.Get<IPlatformService>().GetServiceModInstance(handler);
        }
        public string GetStringPreference(string key)
        {
            return DependencyService.Get<IPlatformService>().GetStringPreference(key);
        }
        public string GetLocalDownloadPath(string model, string filename, string fileType)
        {
            return DependencyService.Get<IPlatformService>().GetLocalDownloadPath(model, filename, fileType);
        }
        public int GetThreadId()
        {
            return DependencyService.Get<IPlatformService>().GetThreadId();
        }
        public Task InvokeOnMainThread(Func<Task> method)
        {
            // Returns an already completed task without waiting for method to run or finish. An
            // exception thrown inside method does not reach the caller through this task.
            Device.BeginInvokeOnMainThread(async () => await method());
            return Task.FromResult(0);
        }
        public void InvokeOnMainThread(Action method)
        {
            // Queues method on the main thread and returns without waiting for it.
            Device.BeginInvokeOnMainThread(method);
        }

        public string ReadFile(string filePath, string model, string filename)
        {

           return DependencyService.Get<IPlatformService>().ReadFile(filePath, model, filename);
        }

        public Stream ReadFileAsStream(string filePath, string model, string filename)
        {
           return DependencyService.Get<IPlatformService>().ReadFileAsStream(filePath, model, filename);
        }
        public void Restart()
        {

        }

        public void SaveBoolPreference(string key, bool value)
        {
            DependencyService.Get<IPlatformService>().SaveBoolPreference(key, value);
        }

        public void SaveIntPreference(string key, int value)
        {
            DependencyService.Get<IPlatformService>().SaveIntPreference(key, value);
        }

        public void SaveStringPreference(string key, string value)
        {
            DependencyService.Get<IPlatformService>().SaveStringPreference(key, value);
        }

        public bool WriteFile(string filePath, string content)
        {
            return DependencyService.Get<IPlatformService>().WriteFile(filePath, content);
        }

        /// <summary>
        /// needEncryption is passed on to the platform implementation.
        /// </summary>
        public bool WriteFile(string filePath, Stream content, bool needEncryption = false)
        {
            return DependencyService.Get<IPlatformService>().WriteFile(filePath, content, needEncryption);
        }

        public void WriteLog(string content)
        {
            throw new NotImplementedException();
        }

        public void DeleteLocalFiles()
        {
            DependencyService.Get<IPlatformService>().DeleteLocalFiles();
        }

        public void DeleteFile(string filePath, string filename, string fileType)
        {
            DependencyService.Get<IPlatformService>().DeleteFile(filePath, filename, fileType);
        }

        public FirmwareUpdateRecord GetFirmwareFileDetails(string filePath, string changeFormat)
        {
            return DependencyService.Get<IPlatformService>().GetFirmwareFileDetails(filePath, changeFormat);
        }

        /// <summary>
        /// Returns whatever string the platform reports when it starts the service. StopWebService
        /// is the matching call to stop it.
        /// </summary>
        public string StartWebService(string localFolderPath, string ipAddress)
        {
            return DependencyService.Get<IPlatformService>().StartWebService(localFolderPath, ipAddress);
        }


        public void StopWebService()
        {
             DependencyService.Get<IPlatformService>().StopWebService();
        }

        public string GetCurrentFilePath(string filePath, string model, string filename)
        {
            return DependencyService.Get<IPlatformService>().GetCurrentFilePath(filePath, model, filename);
        }

        public int GetSettingsFileTimeout()
        {
            return DependencyService.Get<IPlatformService>().GetSettingsFileTimeout();
        }
    }
}
