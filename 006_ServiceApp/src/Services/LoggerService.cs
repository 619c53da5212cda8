/*
 * Writes timestamped log lines to one file per calling assembly per local day and runs periodic
 * maintenance on the log directory. Each write first takes a per-path lock from the process-wide
 * LogFileLocks, so concurrent writers from any LoggerService instance serialize on a file.
 * LogMaintenance is handed the same AcquireFileLock delegate. A one-shot timer runs
 * TryArchiveFiles, which calls LogMaintenance.Run, trims the fallback file and re-arms itself with
 * LogMaintenance's next delay. Dispose cancels maintenance and stops the timer.
 */
using ServiceApp.Interfaces;
using Service.Sdk.Interface;
using Service.Sdk.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceApp.Services
{
    /// <summary>
    /// Один общий монитор потока на файл для всех экземпляров процесса.
    /// </summary>
    internal sealed class LogFileLocks
    {
        /// <summary>
        /// Lock object for one path. Users counts threads holding or waiting for it and is changed
        /// only under _gate.
        /// </summary>
        private sealed class Entry
        {
            internal int Users;
        }

        /// <summary>
        /// Handle returned by Acquire. It must be disposed on the acquiring thread, because
        /// Monitor.Exit throws SynchronizationLockException on any other thread.
        /// </summary>
        private sealed class Lease : IDisposable
        {
            private string _path;
            private Entry _entry;
            private LogFileLocks? _owner;

            public Lease(LogFileLocks owner, string path, Entry entry)
            {
                _path = path;
                _entry = entry;
                _owner = owner;
            }

            public void Dispose()
            {
                // Clearing the owner atomically makes a second Dispose a no-op instead of a double
                // release.
                var owner = Interlocked.Exchange(ref _owner, null);
                owner?.Release(_path, _entry);
            }
        }

        /// <summary>
        /// On Windows, paths compare case-insensitively, as its file system does, so two spellings
        /// of one path share a lock there.
        /// </summary>
        private readonly Dictionary<string, Entry> _entries = new(
            OperatingSystem.IsWindows() ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        private readonly object _gate = new();

        internal IDisposable Acquire(string path)
        {
            Entry entry;
            lock (_gate)
            {
                // Users is raised before waiting on the monitor. An entry with a waiter therefore
                // cannot be removed and replaced by a new object that a later thread would lock
                // separately.
                if (!_entries.TryGetValue(path, out entry!))
                {
                    _entries.Add(path, entry = new Entry());
                }
                entry.Users++;
            }

            // The wait happens outside _gate, so a busy file does not block requests for other
            // paths. Monitor is reentrant, so a thread may re-acquire a path it holds.
            Monitor.Enter(entry);
            return new Lease(this, path, entry);
        }

        private void Release(string path, Entry entry)
        {
            Monitor.Exit(entry);
            lock (_gate)
            {
                // The entry leaves the table when its last holder or waiter releases it.
                if (--entry.Users == 0)
                {
                    _entries.Remove(path);
                }
            }
        }
    }

    public class LoggerService : ILoggerService, IDisposable
    {
        private readonly string _filesDirectory;
        private readonly Timer _archiveTimer;
        private const string _fallbackFileName = "LoggerService_Fallback.log";
        private readonly LogMaintenance _maintenance;
        private readonly bool _timerEnabled;
        private readonly CancellationTokenSource _maintenanceCancellation = new();
        private int _disposed;
        private static readonly LogFileLocks _fileLocks = new();

        public LoggerService() : this(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio", "Logs"))
        {
        }

        public LoggerService(IAppConfigRepository configRepository)
            : this(
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRio", "Logs"),
                cleanupIntervalHours: configRepository.Load().LogCleanupIntervalHours)
        {
        }

        internal LoggerService(
            string directory,
            bool startTimer = true,
            TimeProvider? clock = null,
            Func<string, Stream>? openSource = null,
            int cleanupIntervalHours = 24)
        {
            _filesDirectory = directory;
            _timerEnabled = startTimer;
            Directory.CreateDirectory(_filesDirectory);
            _maintenance = new LogMaintenance(
                _filesDirectory,
                AcquireFileLock,
                ReportMaintenanceError,
                clock,
                openSource: openSource,
                cleanupIntervalHours: cleanupIntervalHours);
            // First run is one minute after construction, with no period; TryArchiveFiles re-arms
            // it. When startTimer is false, the infinite due time means it never fires.
            _archiveTimer = new Timer(
                _ => TryArchiveFiles(),
                null,
                startTimer ? TimeSpan.FromMinutes(1) : Timeout.InfiniteTimeSpan,
                Timeout.InfiniteTimeSpan
            );
        }

        private static IDisposable AcquireFileLock(string filePath) => _fileLocks.Acquire(filePath);

        /// <summary>
        /// NoInlining keeps a real stack frame here, so GetCallingAssembly returns the caller's
        /// assembly, which names the log file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Info(string data, LogStatuses status = LogStatuses.Info, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            if (data == null)
                return;
            var callingAssembly = Assembly.GetCallingAssembly();
            WriteInternal(callingAssembly, data, status, memberName, sourceFilePath, sourceLineNumber);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Error(string message, Exception ex, LogStatuses status = LogStatuses.Error, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            // A call is dropped only when both values are null. With ex null, the text still holds
            // empty Exception and StackTrace parts.
            if (message == null && ex == null)
                return;
            var callingAssembly = Assembly.GetCallingAssembly();
            var output = $"{message}\nException: {ex?.Message}\nStackTrace: {ex?.StackTrace}";
            WriteInternal(callingAssembly, output, status, memberName, sourceFilePath, sourceLineNumber);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void MeasureTime(string data, LogStatuses status = LogStatuses.MeasureTime, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            // Unlike Info, this also skips an empty string.
            if (string.IsNullOrEmpty(data))
                return;
            var callingAssembly = Assembly.GetCallingAssembly();
            WriteInternal(callingAssembly, data, status, memberName, sourceFilePath, sourceLineNumber);
        }

        private void WriteInternal(Assembly callingAssembly, string data, LogStatuses status, string memberName, string sourceFilePath, int sourceLineNumber)
        {
            var assemblyName = callingAssembly.GetName().Name;
            // Uses local time. An assembly named App writes App-yyyy-MM-dd.log and moves to a new
            // file after local midnight.
            var logFilePath = Path.Combine(_filesDirectory, $"{assemblyName}-{DateTime.Now:yyyy-MM-dd}.log");
            var callerInfo = $"{Path.GetFileNameWithoutExtension(sourceFilePath)}.{memberName}:{sourceLineNumber}";
            var message = FormatMessage(data, status, callerInfo);
            // The path lock is held across open, write and close, so concurrent lines never
            // interleave. Code taking the same lock waits for the write to finish.
            using var fileLock = AcquireFileLock(logFilePath);
            try
            {
                // Append creates a missing file. FileShare.Read lets readers open it during the
                // write.
                using var stream = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
                using var writer = new StreamWriter(stream);
                writer.WriteLine(message);
            }
            catch (Exception ex)
            {
                try
                {
                    // The fallback append takes no path lock. Its failures are swallowed, so a
                    // failed write does not throw to the caller.
                    File.AppendAllText(
                        Path.Combine(_filesDirectory, $"LoggerService_Fallback-{DateTime.Now:yyyy-MM-dd}.log"),
                        $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Ошибка записи лога: {ex}\n");
                }
                catch { }
            }
        }

        private void TryArchiveFiles()
        {
            if (Volatile.Read(ref _disposed) != 0)
            {
                return;
            }
            try
            {
                _maintenance.Run(_maintenanceCancellation.Token);
                if (!_maintenanceCancellation.IsCancellationRequested)
                {
                    CleanupFallbackFile();
                }
            }
            finally
            {
                // Re-arming sits in finally, so the schedule survives a throwing Run. It stops
                // after Dispose or when the timer was never started.
                if (_timerEnabled && Volatile.Read(ref _disposed) == 0)
                {
                    try
                    {
                        // Dispose can dispose the timer between the flag check and this call,
                        // hence the ObjectDisposedException catch.
                        _archiveTimer.Change(_maintenance.GetNextDelay(), Timeout.InfiniteTimeSpan);
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }
        }

        private void ReportMaintenanceError(Exception exception)
        {
            try
            {
                var fallbackPath = Path.Combine(_filesDirectory, _fallbackFileName);
                using var fileLock = AcquireFileLock(fallbackPath);
                // Only the exception type name is written. Nothing is written when IsSafePath
                // rejects the directory or an existing fallback file.
                if (!_maintenance.IsSafePath(_filesDirectory) ||
                    File.Exists(fallbackPath) && !_maintenance.IsSafePath(fallbackPath))
                {
                    return;
                }
                File.AppendAllText(
                    fallbackPath,
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] Ошибка обслуживания логов: {exception.GetType().Name}\n");
            }
            catch { }
        }

        private static string FormatMessage(string data, LogStatuses status, string callerInfo) =>
            $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss,fff}] [{status}] ({callerInfo}): {data}";

        private void CleanupFallbackFile()
        {
            try
            {
                var filePath = Path.Combine(_filesDirectory, _fallbackFileName);
                using var fileLock = AcquireFileLock(filePath);
                // Проверка после захвата замка: иначе она устаревает до удаления.
                if (!File.Exists(filePath) || !_maintenance.IsSafePath(filePath))
                {
                    return;
                }

                var fileInfo = new FileInfo(filePath);
                // 10485760 bytes is 10 MiB (10 × 1024 × 1024). A larger undated fallback file is
                // deleted whole.
                if (fileInfo.Length > 10485760)
                {
                    File.Delete(filePath);
                }
            }
            catch { }
        }

        public void Dispose()
        {
            // The exchange lets only the first Dispose call run the body, even when calls are
            // concurrent.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }
            _maintenanceCancellation.Cancel();
            // DisposeAsync completes once any running callback finishes, so the token source is
            // disposed only after TryArchiveFiles stops using it.
            var stopTimer = _archiveTimer.DisposeAsync().AsTask();
            stopTimer.ContinueWith(
                static (_, state) => ((CancellationTokenSource)state!).Dispose(),
                _maintenanceCancellation,
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            // Waits at most five seconds. A longer callback lets Dispose return, and the
            // continuation disposes the token source later.
            stopTimer.Wait(TimeSpan.FromSeconds(5));
        }
    }
}
