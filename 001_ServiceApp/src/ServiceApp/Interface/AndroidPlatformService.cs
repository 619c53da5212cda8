/*
 * Android implementation of the shared platform service: file paths under the app's personal
 * folder, package version data, thread ids, preference storage and a formatted current date. Every
 * preference getter and setter opens the same private preferences file named by a shared constant.
 * A value saved by one Save method is read back by the matching Get method, which defaults to
 * false, 0 or an empty string. Download paths and local cleanup both work inside a Downloads
 * subfolder of the personal folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Provider;
using SharedUtils;
using ServiceApp.Interface;

namespace ServiceApp.Interface
{
    public class AndroidPlatformService : PlatformServiceBase
    {
        private readonly object syncLock = new object();
        /// <summary>
        /// Returns the Java thread id narrowed to int, so an id above int.MaxValue wraps.
        /// </summary>
        public override int GetThreadId()
        {
            var thread = Java.Lang.Thread.CurrentThread();
            var n = thread.Name;
            var p = thread.Priority;
            var g = thread.ThreadGroup.Name;
            var id = thread.Id;

            return (int)id;
        }

        public override string GetGifDirectory()
        {
            return "file:///android_asset/";
        }

        public override string GetDBLocalPath(string filename)
        {
            // MyDocuments maps to the app's private files folder on Android, so the path is
            // app-local.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), filename);
        }
        public override string VersionCode()
        {
            var context1 = Application.Context;
            return context1.PackageManager.GetPackageInfo(context1.PackageName, 0).VersionCode.ToString();
        }
        public override string VersionName()
        {
            var context1 = Application.Context;
            return context1.PackageManager.GetPackageInfo(context1.PackageName, 0).VersionName;
        }

        /// <summary>
        /// Makes sure Downloads/fileType exists and deletes any file already at the target, so the
        /// caller gets a free path. For example, fileType "pdf" and filename "a.pdf" give
        /// personal/Downloads/pdf/a.pdf; model is not used.
        /// </summary>
        public override string GetLocalDownloadPath(string model, string filename, string fileType)
        {
            var localFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), Core.Common.Constants.Downloads, fileType);
            if (!Directory.Exists(localFilePath))
            {
                Directory.CreateDirectory(localFilePath);
            }

            if (File.Exists(Path.Combine(localFilePath, filename)))
            {
                File.Delete(Path.Combine(localFilePath, filename));
            }

            return Path.Combine(localFilePath, filename);
        }

        public override void DeleteLocalFiles()
        {
            var filePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            var downLoadFilePath = Path.Combine(filePath, Core.Common.Constants.Downloads);
            // Cleanup only happens when Downloads is missing; if the folder exists, nothing is
            // deleted.
            if (!Directory.Exists(downLoadFilePath))
            {
                DeleteDirectory(filePath);
                Directory.CreateDirectory(downLoadFilePath);
            }
        }

        /// <summary>
        /// The foreach variable holds file paths. Only top-level files whose path contains the user
        /// DB name are deleted, other top-level files stay, and every subfolder is removed
        /// recursively.
        /// </summary>
        void DeleteDirectory(string path)
        {
            foreach (string directory in Directory.GetFiles(path))
            {
                if (directory.Contains(Core.Common.Constants.USER_DB))
                {
                    File.Delete(directory);
                }
            }

            foreach (string directory in Directory.GetDirectories(path))
            {
                Directory.Delete(directory, true);
            }
        }

        public override string GetImagePath(string imageName)
        {
            return string.Empty;
        }

        public override void Restart()
        {
        }

        public override bool GetBoolPreference(string key)
        {
            // A missing key reads as false.
            return Android.App.Application.Context.GetSharedPreferences(Core.Common.Constants.LOCAL_DB, FileCreationMode.Private).GetBoolean(key, false);
        }

        public override int GetIntPreference(string key)
        {
            return Android.App.Application.Context.GetSharedPreferences(Core.Common.Constants.LOCAL_DB, FileCreationMode.Private).GetInt(key, 0);
        }

        public override string GetStringPreference(string key)
        {
            return Android.App.Application.Context.GetSharedPreferences(Core.Common.Constants.LOCAL_DB, FileCreationMode.Private).GetString(key, "");
        }

        public override void SaveBoolPreference(string key, bool value)
        {
            var editor = Android.App.Application.Context.GetSharedPreferences(Core.Common.Constants.LOCAL_DB, FileCreationMode.Private).Edit();
            editor.PutBoolean(key, value);
            // Apply commits to memory at once and writes to disk asynchronously.
            editor.Apply();
        }

        public override void SaveIntPreference(string key, int value)
        {
            var editor = Android.App.Application.Context.GetSharedPreferences(Core.Common.Constants.LOCAL_DB, FileCreationMode.Private).Edit();
            editor.PutInt(key, value);
            editor.Apply();
        }

        public override void SaveStringPreference(string key, string value)
        {
            var editor = Android.App.Application.Context.GetSharedPreferences(Core.Common.Constants.LOCAL_DB, FileCreationMode.Private).Edit();
            editor.PutString(key, value);
            editor.Apply();
        }

        public override string GetApplicationDBPath()
        {
            return GetDBLocalPath(Core.Common.Constants.APP_DB);
        }

        public override string GetGlobalDate()
        {
            // Local time formatted with the en-US general pattern (month/day/year, 12-hour time
            // with AM/PM) regardless of device culture; the result is logged before it is
            // returned.
            var dateFormatRaw = string.Format(new CultureInfo("en-US"), "{0}", DateTime.Now);

            Core.Common.AppFactory.Resolve<Core.Interface.ILoggerService>().LogInfo("GetGlobalDate fn raw format: " + dateFormatRaw);
            return dateFormatRaw;
        }

        public override int GetSettingsFileTimeout()
        {
            return 20000;
        }
    }
}
