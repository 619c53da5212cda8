/*
 * Appends timestamped, status-tagged lines to a named log file under the user's application-data
 * folder, and rolls that file into a dated zip once it was created on an earlier day. Each LogData
 * call first compares the file's creation date with today and, if the file is older, archives and
 * deletes it. It then turns non-string data into JSON and appends one line while holding a lock
 * shared by every instance.
 */
using System.IO.Compression;
using Newtonsoft.Json;
using UpdateService.Logger.Interfaces;
using UpdateService.Logger.Models.Enums;

namespace UpdateService.Logger.Implementations
{
    internal class Log : ILogger
    {
        public Log(string fileName)
        {
            _fileName = Path.Combine(FileDirectory, fileName);
            // Only the folder is created here; the file itself is created on the first write.
            if (!Directory.Exists(FileDirectory)) Directory.CreateDirectory(FileDirectory);
        }

        /// <summary>
        /// Static, so writes from all Log instances in the process are serialized, even for
        /// different file names.
        /// </summary>
        private static readonly object Locker = new();

        private readonly string _fileName;

        private static readonly string FileDirectory =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio", "Logs", "UpdateService");

        public void LogData(object data, LogStatus logStatus = LogStatus.Info)
        {
            // Archiving deletes the file, so the write below recreates it with today's creation
            // time.
            if (ShouldArchive()) ArchiveFiles();

            // Strings are written as they are; any other object becomes its JSON text.
            var message = data is string
                ? data.ToString()
                : JsonConvert.SerializeObject(data);

            lock (Locker)
            {
                if (!File.Exists(_fileName))
                {
                    File.Create(_fileName).Close();
                    // The creation time is set explicitly because ShouldArchive decides rollover
                    // from it.
                    File.SetCreationTime(_fileName, DateTime.Now);
                }

                var formattedMessage = FormatMessage(message, logStatus);

                using var writer = new StreamWriter(_fileName, true);
                writer.WriteLine(formattedMessage);
            }
        }

        private void ArchiveFiles()
        {
            // Создаем zip-архив
            try
            {
                // The zip name carries today's date, and OpenOrCreate with Update mode adds to an
                // existing archive of that name, so each day has at most one zip file.
                using var fs =
                    new FileStream(Path.Combine(FileDirectory, $"UpdateServiceLogs-{DateTime.Now:yyyy-MM-dd}.zip"),
                        FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

                using var archive = new ZipArchive(fs, ZipArchiveMode.Update);

                // The entry is named after the bare log file, without its folder.
                archive.CreateEntryFromFile(_fileName, Path.GetFileName(_fileName));

                // Удаляем файл из локальной папки после добавления в архив
                File.Delete(_fileName);
            }
            catch (Exception ex)
            {
                // On failure the message only goes to the console; the log file is left in place
                // and keeps receiving lines.
                Console.WriteLine("Ошибка при архивировании файлов: " + ex.Message);
            }
        }

        private bool ShouldArchive()
        {
            var fileCreationTime = File.GetCreationTime(_fileName);

            // Only calendar dates are compared, so a file created at 23:59 the day before is
            // archived on the first call after midnight.
            return fileCreationTime.Date.Ticks < DateTime.Now.Date.Ticks;
        }

        private string FormatMessage(string message, LogStatus logStatus)
        {
            // The status is printed by its enum name, for example "[Warning]".
            return $"[{DateTime.Now}] [{logStatus}] - {message}";
        }
    }
}
