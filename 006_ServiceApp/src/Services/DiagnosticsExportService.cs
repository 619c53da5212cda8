/*
 * Builds zip archives of diagnostic data in the user's Downloads folder, either for one chosen
 * calendar date or as a full report for the current moment. Both exports follow the same pipeline:
 * collect source paths, check the Downloads folder and its free space, copy everything into a
 * fresh temp folder, zip that folder, ask about oversize archives, then optionally select the zip
 * in Explorer. Per-file failures are gathered in a shared errors list and written into the zip as
 * a text entry instead of stopping the export. The full report also writes system, service, disk,
 * config, metrics and UTM output into the same temp folder before the logs are copied. A finally
 * block removes an unfinished zip and always tries to remove the temp folder.
 */
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using Service.Sdk.Interface;

namespace ServiceApp.Services;

/// <summary>
/// Сервис сборки логов диагностики за выбранную дату.
/// Собирает логи из AppData\DocsInBox\Logs и AppData\iiko\CashServer\Logs за дату, пишет в временную папку, упаковывает в zip в Downloads.
/// </summary>
public class DiagnosticsExportService : IDiagnosticsExportService
{
    /// <summary>
    /// 300 MiB, that is 314,572,800 bytes. A larger zip is not refused outright: it only triggers
    /// the confirmation callback, and without a callback it is kept.
    /// </summary>
    private const long SizeLimitBytes = 300L * 1024 * 1024;   // 300 МБ
    /// <summary>
    /// 1000 MiB, that is 1,048,576,000 bytes. The check runs before anything is copied and does not
    /// depend on how much data will be packed.
    /// </summary>
    private const long MinFreeSpaceBytes = 1000L * 1024 * 1024; // 1000 МБ свободно на диске Загрузки
    /// <summary>
    /// This entry sits at the zip root and is added only when at least one error was recorded.
    /// </summary>
    private const string ErrorsFileName = "Diag_log_errors.txt";
    /// <summary>
    /// The date export adds the chosen date as yyyy-MM-dd to this prefix.
    /// </summary>
    private const string ZipBaseName = "ServiceApp_Logs_";
    /// <summary>
    /// The full report adds the local time down to the second, so reports made within the same
    /// second differ only through GetUniqueFilePath.
    /// </summary>
    private const string ZipBaseNameDiagReport = "ServiceApp_DiagReport_";
    /// <summary>Подпапка в zip с логами за дату (для полного отчёта).</summary>
    private const string LogsSubdirInZip = "logs";
    /// <summary>Имена файлов системной диагностики внутри полного отчёта.</summary>
    private const string SystemInfoFileName = "systeminfo.txt";
    /// <summary>
    /// These files are written to the temp-folder root, and the config copy goes into its own
    /// subfolder, so they end up at the top of the full-report zip beside the logs folder.
    /// </summary>
    private const string ServicesFileName = "services.txt";
    private const string DiskFileName = "disk.txt";
    private const string ConfigSubdir = "config";
    private const string MetricsFileName = "metrics.json";
    /// <summary>Имя сборки плагина для поиска конфига в PluginConfigs.</summary>
    private const string ExciseStampsAssemblyName = "Get.Front.DxBxExciseStamps";
    /// <summary>Целевые службы для диагностики (кодир. отображаемые имена).</summary>
    private static readonly string[] TargetServiceDisplayNames = { "Транспорт", "Смарт-карта" };

    /// <summary>
    /// This is the roaming application-data folder of the current user, read once when the type is
    /// first used.
    /// </summary>
    private static readonly string AppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    private static readonly string DocsInBoxLogs = Path.Combine(AppData, "DocsInBox", "Logs");
    /// <summary>
    /// The archive folder sits inside the DocsInBox log folder. Its zips are picked only by a date
    /// in their file names, never by write time.
    /// </summary>
    private static readonly string DocsInBoxArchive = Path.Combine(DocsInBoxLogs, "ArchiveLog");
    /// <summary>
    /// This root also ends in "Logs", which is why entry names from the two roots can collide and
    /// need a prefix.
    /// </summary>
    private static readonly string IikoLogs = Path.Combine(AppData, "iiko", "CashServer", "Logs");

    private readonly ILoggerService _logger;
    private readonly IPluginConfigPathResolver _configPathResolver;
    private readonly ISystemInfoProvider _systemInfoProvider;
    private readonly IServiceStatusProvider _serviceStatusProvider;
    private readonly IMetricsSnapshotProvider _metricsSnapshotProvider;
    private readonly IUtmDiagnosticsClient _utmDiagnosticsClient;
    private readonly IFileSystem _fileSystem;
    /// <summary>
    /// Both exports write their zips here. The path is the user-profile folder plus "Downloads" and
    /// is fixed at construction.
    /// </summary>
    private readonly string _downloadsFolder;

    public DiagnosticsExportService(
        ILoggerService logger,
        IPluginConfigPathResolver configPathResolver,
        ISystemInfoProvider systemInfoProvider,
        IServiceStatusProvider serviceStatusProvider,
        IMetricsSnapshotProvider metricsSnapshotProvider,
        IUtmDiagnosticsClient utmDiagnosticsClient,
        IFileSystem fileSystem)
    {
        _logger = logger;
        _configPathResolver = configPathResolver;
        _systemInfoProvider = systemInfoProvider;
        _serviceStatusProvider = serviceStatusProvider;
        _metricsSnapshotProvider = metricsSnapshotProvider;
        _utmDiagnosticsClient = utmDiagnosticsClient;
        _fileSystem = fileSystem;
        // The user-profile path comes from the injected file system, so a substitute IFileSystem
        // also changes where archives are saved.
        _downloadsFolder = Path.Combine(fileSystem.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
    }

    /// <inheritdoc />
    public Task<bool> HasLogsForDateAsync(DateTime date, CancellationToken cancellationToken = default)
    {
        // Only the day part of the date counts. The scan runs synchronously, the same way as in
        // ExportLogsAsync, and its result is wrapped in a completed task.
        var dateOnly = date.Date;
        var files = CollectLogFilesForDate(dateOnly);
        return Task.FromResult(files.Count > 0);
    }

    /// <summary>
    /// Apart from EnsureDownloadsFolder, GetUniqueFilePath and CopyDirectory, this export calls
    /// System.IO directly rather than IFileSystem. That includes the scan, the free-space check and
    /// zip creation.
    /// </summary>
    public async Task<DiagnosticsExportResult> ExportLogsAsync(
        DateTime date,
        IProgress<DiagnosticsExportProgress>? progress,
        Func<long, Task<bool>>? confirmOverSizeAsync,
        bool isNeedToOpen = true,
        CancellationToken cancellationToken = default)
    {
        progress?.Report(new DiagnosticsExportProgress { Stage = "Сканирование", Value = 0 });

        var dateOnly = date.Date;
        var filesToPack = CollectLogFilesForDate(dateOnly);

        // Nothing is created on disk before this point, so an empty scan returns with no cleanup
        // to do.
        if (filesToPack.Count == 0)
        {
            return DiagnosticsExportResult.NoLogsFound($"Логи за {date:dd.MM.yyyy} не найдены.");
        }

        cancellationToken.ThrowIfCancellationRequested();
        progress?.Report(new DiagnosticsExportProgress { Stage = "Сканирование", Value = 0.25 });

        if (!EnsureDownloadsFolder())
        {
            return DiagnosticsExportResult.Failed("Не удалось создать папку Загрузки.");
        }

        // These checks run before the try block, so an exception here reaches the caller instead
        // of becoming a Failed result.
        var downloadsDrive = new DriveInfo(Path.GetPathRoot(_downloadsFolder)!);
        if (downloadsDrive.AvailableFreeSpace < MinFreeSpaceBytes)
        {
            return DiagnosticsExportResult.Failed("Недостаточно свободного места на диске (требуется не менее 1000 МБ).");
        }

        // Eight hex characters from a new GUID keep parallel exports from sharing a temp folder.
        var tempDir = Path.Combine(Path.GetTempPath(), "ServiceApp_Diag_" + Guid.NewGuid().ToString("N")[..8]);
        string? zipPath = null;
        var exportSucceeded = false;

        try
        {
            Directory.CreateDirectory(tempDir);
            progress?.Report(new DiagnosticsExportProgress { Stage = "Копирование", Value = 0.35 });

            var errors = new List<string>();
            // Each source is copied on its own, so one locked or vanished file only adds an error
            // line and the loop goes on.
            foreach (var (sourcePath, entryName) in filesToPack)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    var destPath = Path.Combine(tempDir, entryName);
                    var destDir = Path.GetDirectoryName(destPath);
                    if (!string.IsNullOrEmpty(destDir) && !Directory.Exists(destDir))
                    {
                        Directory.CreateDirectory(destDir);
                    }

                    // The collector lists files only; the directory branch lets an entry name a
                    // whole folder, which is then copied recursively.
                    if (File.Exists(sourcePath))
                    {
                        // A file that the scan listed twice under one entry name is copied onto
                        // itself, and because the zip is built from the temp folder it appears
                        // only once in the archive.
                        File.Copy(sourcePath, destPath, overwrite: true);
                    }
                    else if (Directory.Exists(sourcePath))
                    {
                        CopyDirectory(sourcePath, destPath, errors);
                    }
                }
                catch (Exception ex)
                {
                    errors.Add($"{sourcePath}: {ex.Message}");
                    _logger.Info($"Диагностика: пропуск файла {sourcePath}: {ex.Message}");
                }
            }

            progress?.Report(new DiagnosticsExportProgress { Stage = "Архивация", Value = 0.6 });

            // For example, the chosen date yields ServiceApp_Logs_ plus the date as yyyy-MM-dd
            // plus .zip. GetUniqueFilePath adds _1, _2 and so on if that name is taken.
            var zipName = ZipBaseName + dateOnly.ToString("yyyy-MM-dd") + ".zip";
            // zipPath is set before the zip is opened, so from here on the finally block can
            // delete a partial archive.
            zipPath = GetUniqueFilePath(_downloadsFolder, zipName);

            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (var file in Directory.EnumerateFiles(tempDir, "*", SearchOption.AllDirectories))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Entry names are relative to the temp folder, so subfolders such as
                    // DocsInBox_ArchiveLog are kept inside the zip.
                    var entryNameInZip = Path.GetRelativePath(tempDir, file);
                    zip.CreateEntryFromFile(file, entryNameInZip, CompressionLevel.Optimal);
                }

                // The error list is complete at this point because every copy has finished. It is
                // written last, inside the same archive handle.
                if (errors.Count > 0)
                {
                    var errorsText = string.Join(Environment.NewLine, errors);
                    var errorsEntry = zip.CreateEntry(ErrorsFileName, CompressionLevel.Optimal);
                    using (var stream = errorsEntry.Open())
                    using (var writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        await writer.WriteAsync(errorsText).ConfigureAwait(false);
                    }
                }
            }

            var fileInfo = new FileInfo(zipPath);
            // The size is measured after the zip is closed, so the whole archive has already been
            // written before the user is asked.
            if (fileInfo.Length > SizeLimitBytes && confirmOverSizeAsync != null)
            {
                var confirmed = await confirmOverSizeAsync(fileInfo.Length).ConfigureAwait(false);
                if (!confirmed)
                {
                    // The zip is deleted here as well as in the finally block, which then finds no
                    // file and does nothing.
                    try { File.Delete(zipPath); } catch { /* ignore */ }
                    return DiagnosticsExportResult.SizeRejected();
                }
            }

            progress?.Report(new DiagnosticsExportProgress { Stage = "Сохранение", Value = 1 });

            // The success flag is set before Explorer opens, so a failure to open the folder
            // cannot make the finally block delete a finished archive.
            exportSucceeded = true;
            if (isNeedToOpen)
                OpenExplorerAndSelect(zipPath);
            _logger.Info($"Диагностика: архив создан {zipPath}");
            return DiagnosticsExportResult.Success(zipPath);
        }
        catch (OperationCanceledException)
        {
            // Cancellation while copying or zipping lands here, and the finally block removes the
            // partial zip and the temp folder.
            return DiagnosticsExportResult.Cancelled();
        }
        catch (Exception ex)
        {
            _logger.Error("Ошибка при сборке логов диагностики", ex);
            return DiagnosticsExportResult.Failed(ex.Message);
        }
        finally
        {
            // The zip is deleted only when a path was chosen and the export did not finish. This
            // covers errors, cancellation and a rejected size.
            if (zipPath != null && !exportSucceeded)
            {
                try
                {
                    if (File.Exists(zipPath))
                    {
                        File.Delete(zipPath);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Info($"Не удалось удалить неполный архив {zipPath}: {ex.Message}");
                }
            }

            // The temp folder is removed in every outcome; a failure here is only logged.
            try
            {
                if (Directory.Exists(tempDir))
                    Directory.Delete(tempDir, recursive: true);
            }
            catch (Exception ex)
            {
                _logger.Info($"Не удалось удалить временную папку {tempDir}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Собирает список файлов, относящихся к указанной дате: активные логи (дата модификации или имя с датой), файлы из таргетных папок по имени с датой.
    /// </summary>
    private List<(string sourcePath, string entryName)> CollectLogFilesForDate(DateTime dateOnly)
    {
        // Each item pairs a source path with its relative name in the temp folder and the zip.
        var list = new List<(string sourcePath, string entryName)>();
        // The pattern matches the first yyyy-MM-dd run in a file name. It is built again on each
        // call and passed to TryParseDateFromFileName.
        var datePattern = new Regex(@"(\d{4})-(\d{2})-(\d{2})", RegexOptions.Compiled);

        var logBases = new[] { DocsInBoxLogs, IikoLogs };
        foreach (var logBase in logBases)
        {
            if (!Directory.Exists(logBase)) continue;

            // The last folder name, for example "Logs", becomes the prefix. Both roots end in
            // "Logs", so a name the other root already took also gets the parent folder's name.
            var folderName = Path.GetFileName(logBase.TrimEnd(Path.DirectorySeparatorChar)) ?? "Logs";

            // Only .log files directly in each root are scanned. Subfolders such as ArchiveLog are
            // handled separately below.
            foreach (var file in Directory.EnumerateFiles(logBase, "*.log", SearchOption.TopDirectoryOnly))
            {
                var name = Path.GetFileName(file);
                var entryName = folderName + "_" + name;
                if (list.Any(e => e.entryName == entryName))
                    entryName = Path.GetFileName(Path.GetDirectoryName(logBase)) + "_" + entryName;
                // A log counts for the date if it was last written that day or if its name holds
                // that date.
                var lastWrite = File.GetLastWriteTime(file).Date;

                if (lastWrite.Equals(dateOnly))
                {
                    list.Add((file, entryName));
                }

                // When both tests pass, the file is added a second time with the same entry name;
                // the copy step collapses the two into one zip entry.
                if (TryParseDateFromFileName(name, datePattern, out var fileDate) && fileDate == dateOnly)
                {
                    list.Add((file, entryName));
                }
            }
        }

        // Archived DocsInBox logs are taken only when the first date in the zip name equals the
        // chosen day.
        if (Directory.Exists(DocsInBoxArchive))
        {
            foreach (var file in Directory.EnumerateFiles(DocsInBoxArchive, "*.zip", SearchOption.TopDirectoryOnly))
            {
                var name = Path.GetFileName(file);
                if (!TryParseDateFromFileName(name, datePattern, out var fileDate) || fileDate != dateOnly)
                    continue;
                // Archived files go into a separate zip subfolder, so their names cannot collide
                // with active logs.
                list.Add((file, Path.Combine("DocsInBox_ArchiveLog", name)));
            }
        }

        if (Directory.Exists(IikoLogs))
        {
            foreach (var file in Directory.EnumerateFiles(IikoLogs, "*.zip", SearchOption.TopDirectoryOnly))
            {
                var name = Path.GetFileName(file);
                if (!TryParseDateFromFileName(name, datePattern, out var fileDate) || fileDate != dateOnly)
                    continue;
                // Zips in the iiko log root itself get their own zip subfolder, iiko_Logs.
                list.Add((file, Path.Combine("iiko_Logs", name)));
            }
        }

        return list;
    }

    /// <summary>
    /// Returns false and sets date to default when the name has no date or its numbers do not form
    /// a real day.
    /// </summary>
    private static bool TryParseDateFromFileName(string fileName, Regex datePattern, out DateTime date)
    {
        date = default;
        var match = datePattern.Match(fileName);
        // Only the first match is used, so a valid date that appears later in the same name is
        // ignored.
        if (!match.Success) return false;
        // In .NET, \d also matches non-ASCII digits, which int.TryParse does not accept, so this
        // check can fail even after the match succeeded.
        if (!int.TryParse(match.Groups[1].Value, out var y) ||
            !int.TryParse(match.Groups[2].Value, out var m) ||
            !int.TryParse(match.Groups[3].Value, out var d))
            return false;
        // Digits that are out of range, such as month 13 or day 00, make the DateTime constructor
        // throw, and that becomes false.
        try
        {
            date = new DateTime(y, m, d);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Unlike the date export, an empty log scan does not stop this report, because the system
    /// diagnostics are always packed. All file operations go through IFileSystem.
    /// </summary>
    public async Task<DiagnosticsExportResult> ExportFullDiagnosticsAsync(
        IProgress<DiagnosticsExportProgress>? progress,
        Func<long, Task<bool>>? confirmOverSizeAsync,
        bool isNeedToOpenFolder = true,
        CancellationToken cancellationToken = default)
    {
        // The temp path is computed before the try block but created only after the space check,
        // so early failures leave nothing to delete.
        var tempDir = Path.Combine(Path.GetTempPath(), "ServiceApp_Diag_" + Guid.NewGuid().ToString("N")[..8]);
        string? zipPath = null;
        var exportSucceeded = false;
        var errors = new List<string>();

        try
        {
            progress?.Report(new DiagnosticsExportProgress { Stage = "Сканирование", Value = 0 });

            // Only today's logs are included here, picked by last write time alone, and they are
            // placed under the logs subfolder.
            var filesToPack = CollectTodayLogFiles();

            cancellationToken.ThrowIfCancellationRequested();
            progress?.Report(new DiagnosticsExportProgress { Stage = "Сканирование", Value = 0.25 });

            if (!EnsureDownloadsFolder())
            {
                return DiagnosticsExportResult.Failed("Не удалось создать папку Загрузки.");
            }

            // Early returns below still run the finally block. zipPath is null and the temp folder
            // does not exist yet, so it does nothing.
            var freeSpace = _fileSystem.GetAvailableFreeSpace(Path.GetPathRoot(_downloadsFolder)!);
            if (freeSpace < MinFreeSpaceBytes)
            {
                return DiagnosticsExportResult.Failed("Недостаточно свободного места на диске (требуется не менее 1000 МБ).");
            }

            _fileSystem.CreateDirectory(tempDir);
            progress?.Report(new DiagnosticsExportProgress { Stage = "Копирование", Value = 0.35 });

            // System data is written before the logs are copied, and everything the UTM client
            // writes into tempDir is also packed, because the zip takes every file in the folder.
            await WriteSystemDiagnosticsAsync(tempDir, errors, cancellationToken).ConfigureAwait(false);

            // The copy loop matches the one in ExportLogsAsync but works through IFileSystem, and
            // every entry name starts with the logs subfolder.
            foreach (var (sourcePath, entryName) in filesToPack)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    var destPath = Path.Combine(tempDir, entryName);
                    var destDir = Path.GetDirectoryName(destPath);
                    if (!string.IsNullOrEmpty(destDir) && !_fileSystem.DirectoryExists(destDir))
                    {
                        _fileSystem.CreateDirectory(destDir);
                    }

                    if (_fileSystem.FileExists(sourcePath))
                    {
                        _fileSystem.Copy(sourcePath, destPath, overwrite: true);
                    }
                    else if (_fileSystem.DirectoryExists(sourcePath))
                    {
                        CopyDirectory(sourcePath, destPath, errors);
                    }
                }
                catch (Exception ex)
                {
                    errors.Add($"{sourcePath}: {ex.Message}");
                    _logger.Info($"Диагностика: пропуск файла {sourcePath}: {ex.Message}");
                }
            }

            progress?.Report(new DiagnosticsExportProgress { Stage = "Архивация", Value = 0.6 });

            // The local time down to the second, for example ServiceApp_DiagReport_ followed by
            // yyyy-MM-dd_HH-mm-ss and .zip.
            var timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            var zipName = ZipBaseNameDiagReport + timestamp + ".zip";
            zipPath = GetUniqueFilePath(_downloadsFolder, zipName);

            // The zip is created and filled through IFileSystem, and the error entry is added
            // through the returned archive handle.
            using (var zip = _fileSystem.CreateZipArchive(zipPath))
            {
                foreach (var file in _fileSystem.EnumerateFiles(tempDir, "*", SearchOption.AllDirectories))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var entryNameInZip = Path.GetRelativePath(tempDir, file);
                    _fileSystem.AddFileToZipArchive(zip, file, entryNameInZip);
                }

                if (errors.Count > 0)
                {
                    var errorsText = string.Join(Environment.NewLine, errors);
                    var errorsEntry = zip.CreateEntry(ErrorsFileName, CompressionLevel.Optimal);
                    using (var stream = errorsEntry.Open())
                    using (var writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        await writer.WriteAsync(errorsText).ConfigureAwait(false);
                    }
                }
            }

            // The length is read after the using block has closed the archive, so it is the final
            // size on disk.
            var fileLength = _fileSystem.GetFileLength(zipPath);
            if (fileLength > SizeLimitBytes && confirmOverSizeAsync != null)
            {
                var confirmed = await confirmOverSizeAsync(fileLength).ConfigureAwait(false);
                if (!confirmed)
                {
                    try { _fileSystem.DeleteFile(zipPath); } catch { /* ignore */ }
                    return DiagnosticsExportResult.SizeRejected();
                }
            }

            progress?.Report(new DiagnosticsExportProgress { Stage = "Сохранение", Value = 1 });

            exportSucceeded = true;
            if (isNeedToOpenFolder)
                OpenExplorerAndSelect(zipPath);
            _logger.Info($"Диагностика: полный отчёт создан {zipPath}");
            return DiagnosticsExportResult.Success(zipPath);
        }
        catch (OperationCanceledException)
        {
            return DiagnosticsExportResult.Cancelled();
        }
        catch (Exception ex)
        {
            _logger.Error("Ошибка при сборке полного диагностического отчёта", ex);
            return DiagnosticsExportResult.Failed(ex.Message);
        }
        finally
        {
            // The cleanup follows the same rules as in ExportLogsAsync, done through IFileSystem.
            if (zipPath != null && !exportSucceeded)
            {
                try
                {
                    if (_fileSystem.FileExists(zipPath))
                    {
                        _fileSystem.DeleteFile(zipPath);
                    }
                }
                catch (Exception ex)
                {
                    _logger.Info($"Не удалось удалить неполный архив {zipPath}: {ex.Message}");
                }
            }

            try
            {
                if (_fileSystem.DirectoryExists(tempDir))
                {
                    _fileSystem.DeleteDirectory(tempDir, recursive: true);
                }
            }
            catch (Exception ex)
            {
                _logger.Info($"Не удалось удалить временную папку {tempDir}: {ex.Message}");
            }
        }
    }

    /// <summary>
    /// Выполняет запрос диагностики в УТМ, затем записывает локальные системные данные,
    /// список служб, диск, конфиг плагина и снимок метрик в tempDir.
    /// </summary>
    private async Task WriteSystemDiagnosticsAsync(string tempDir, List<string> errors, CancellationToken cancellationToken)
    {
        try
        {
            var requestUid = Guid.NewGuid().ToString();
            // A new GUID identifies each UTM request, and the client writes its results into
            // tempDir and adds its own errors to the list.
            await _utmDiagnosticsClient.RequestDiagnosticsAsync(requestUid, tempDir, errors, cancellationToken).ConfigureAwait(false);

            // The local steps run in a fixed order inside one try block, so an exception that
            // escapes one step skips all later steps. Most steps catch their own errors; the
            // provider calls in WriteSystemInfo and CopyPluginConfig are not wrapped.
            WriteSystemInfo(tempDir, errors);
            WriteServicesStatus(tempDir, errors);
            WriteDiskInfo(tempDir, errors);
            CopyPluginConfig(tempDir, errors);
            await WriteMetricsSnapshotAsync(tempDir, errors, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A cancellation thrown by the UTM client or a provider is also caught here and
            // recorded as an error. The caller notices the token at its next
            // ThrowIfCancellationRequested.
            errors.Add($"Системная диагностика: {ex.Message}");
            _logger.Error("Диагностика: ошибка сбора системных данных", ex);
        }
    }

    private void WriteSystemInfo(string tempDir, List<string> errors)
    {
        var path = Path.Combine(tempDir, SystemInfoFileName);
        var output = _systemInfoProvider.GetSystemInfo();
        // A null output adds an error line and writes no file; an empty string is still written as
        // an empty file.
        if (output == null)
        {
            errors.Add("systeminfo: не удалось получить вывод.");
            return;
        }

        try
        {
            _fileSystem.WriteAllText(path, output, Encoding.UTF8);
        }
        catch (Exception ex)
        {
            errors.Add($"systeminfo: {ex.Message}");
        }
    }

    private void WriteServicesStatus(string tempDir, List<string> errors)
    {
        var path = Path.Combine(tempDir, ServicesFileName);
        try
        {
            // Only the two display names listed in TargetServiceDisplayNames are queried, and the
            // provider's text is written as it is.
            var content = _serviceStatusProvider.GetServiceStatusText(TargetServiceDisplayNames);
            _fileSystem.WriteAllText(path, content, Encoding.UTF8);
        }
        catch (Exception ex)
        {
            errors.Add($"Службы (ServiceController): {ex.Message}");
        }
    }

    private void WriteDiskInfo(string tempDir, List<string> errors)
    {
        var path = Path.Combine(tempDir, DiskFileName);
        try
        {
            // Integer division gives whole MiB. For example, 5,368,709,120 free bytes divided by
            // 1,048,576 gives 5120.
            var free = _fileSystem.GetAvailableFreeSpace("C") / (1024 * 1024);
            var total = _fileSystem.GetDriveTotalSize("C") / (1024 * 1024);
            var content = $"Диск C:\\{Environment.NewLine}Свободно: {free} МБ{Environment.NewLine}Всего:     {total} МБ{Environment.NewLine}";
            _fileSystem.WriteAllText(path, content, Encoding.UTF8);
        }
        catch (Exception ex)
        {
            errors.Add($"Диск C:: {ex.Message}");
        }
    }

    private void CopyPluginConfig(string tempDir, List<string> errors)
    {
        var configPath = _configPathResolver.GetConfigPath(ExciseStampsAssemblyName);
        // A missing or unresolved config is skipped silently, without an error line.
        if (string.IsNullOrEmpty(configPath) || !_fileSystem.FileExists(configPath))
        {
            return;
        }

        try
        {
            var configDestDir = Path.Combine(tempDir, ConfigSubdir);
            // The config keeps its file name inside the config subfolder of the report.
            _fileSystem.CreateDirectory(configDestDir);
            var destPath = Path.Combine(configDestDir, Path.GetFileName(configPath));
            _fileSystem.Copy(configPath, destPath, overwrite: true);
        }
        catch (Exception ex)
        {
            errors.Add($"Конфиг {ExciseStampsAssemblyName}: {ex.Message}");
        }
    }

    private async Task WriteMetricsSnapshotAsync(string tempDir, List<string> errors, CancellationToken cancellationToken)
    {
        try
        {
            var json = await _metricsSnapshotProvider.GetSnapshotJsonAsync(cancellationToken).ConfigureAwait(false);
            // A null or empty snapshot means no metrics.json and no error line.
            if (string.IsNullOrEmpty(json))
            {
                return;
            }

            var path = Path.Combine(tempDir, MetricsFileName);
            await _fileSystem.WriteAllTextAsync(path, json, Encoding.UTF8, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            errors.Add($"Метрики (snapshot): {ex.Message}");
        }
    }

    /// <summary>
    /// Собирает все .log из активных папок логов, у которых дата модификации = сегодня (только они включаются в полный отчёт).
    /// </summary>
    private List<(string sourcePath, string entryName)> CollectTodayLogFiles()
    {
        // Unlike CollectLogFilesForDate, no file-name dates and no archived zips are checked, so
        // each file is added at most once.
        var list = new List<(string sourcePath, string entryName)>();

        var logBases = new[] { DocsInBoxLogs, IikoLogs };
        foreach (var logBase in logBases)
        {
            if (!_fileSystem.DirectoryExists(logBase)) continue;

            var folderName = Path.GetFileName(logBase.TrimEnd(Path.DirectorySeparatorChar)) ?? "Logs";
            foreach (var file in _fileSystem.EnumerateFiles(logBase, "*.log", SearchOption.TopDirectoryOnly))
            {
                var lastWrite = _fileSystem.GetLastWriteTime(file).Date;
                // DateTime.Now is read for each file, so a scan that runs past midnight compares
                // the remaining files with the new day.
                if (!lastWrite.Equals(DateTime.Now.Date)) continue;

                var name = Path.GetFileName(file);
                // DocsInBox is scanned first, so on a clash only the iiko file is renamed: app.log
                // in both roots becomes logs/Logs_app.log and logs/CashServer_Logs_app.log.
                var entryName = Path.Combine(LogsSubdirInZip, folderName + "_" + name);
                // A name the other root already took also gets the parent folder's name.
                if (list.Any(e => e.entryName == entryName))
                    entryName = Path.Combine(LogsSubdirInZip, Path.GetFileName(Path.GetDirectoryName(logBase)) + "_" + folderName + "_" + name);
                list.Add((file, entryName));
            }
        }

        return list;
    }

    /// <summary>
    /// Recursive copy in which a failing file adds an error line and copying goes on. A failure to
    /// list a folder is not caught here and reaches the caller's catch, which skips the whole
    /// source.
    /// </summary>
    private void CopyDirectory(string sourceDir, string destDir, List<string> errors)
    {
        _fileSystem.CreateDirectory(destDir);

        // Files are copied before subfolders are descended, and the destination folder is created
        // first so each copy has a target.
        foreach (var file in _fileSystem.EnumerateFiles(sourceDir, "*", SearchOption.TopDirectoryOnly))
        {
            try
            {
                var destFile = Path.Combine(destDir, Path.GetFileName(file));
                _fileSystem.Copy(file, destFile, overwrite: true);
            }
            catch (Exception ex)
            {
                errors.Add($"{file}: {ex.Message}");
            }
        }

        // Each subfolder keeps its name under destDir, so the tree structure is kept.
        foreach (var subDir in _fileSystem.EnumerateDirectories(sourceDir))
        {
            CopyDirectory(subDir, Path.Combine(destDir, Path.GetFileName(subDir)), errors);
        }
    }

    /// <summary>
    /// Any exception from the check or from creating the folder becomes false, which both exports
    /// turn into a Failed result.
    /// </summary>
    private bool EnsureDownloadsFolder()
    {
        try
        {
            if (!_fileSystem.DirectoryExists(_downloadsFolder))
            {
                _fileSystem.CreateDirectory(_downloadsFolder);
            }
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The base name is returned if it is free, otherwise the first free name among _1 to _999
    /// before the extension; for example, X.zip becomes X_1.zip.
    /// </summary>
    private string GetUniqueFilePath(string directory, string baseFileName)
    {
        var path = Path.Combine(directory, baseFileName);
        if (!_fileSystem.FileExists(path)) return path;

        var nameWithoutExt = Path.GetFileNameWithoutExtension(baseFileName);
        var ext = Path.GetExtension(baseFileName);
        for (var i = 1; i < 1000; i++)
        {
            path = Path.Combine(directory, $"{nameWithoutExt}_{i}{ext}");
            if (!_fileSystem.FileExists(path)) return path;
        }
        // When all 999 numbered names are taken, a full GUID suffix is used without checking
        // whether that name exists.
        return Path.Combine(directory, nameWithoutExt + "_" + Guid.NewGuid() + ext);
    }

    private static void OpenExplorerAndSelect(string filePath)
    {
        try
        {
            // With /select, Explorer opens the containing folder with the archive highlighted. The
            // path is quoted so that spaces do not split the argument.
            Process.Start(new ProcessStartInfo
            {
                FileName = "explorer.exe",
                Arguments = $"/select,\"{filePath}\"",
                UseShellExecute = true
            });
        }
        catch (Exception)
        {
            // Игнорируем ошибку открытия папки — отчёт всё равно создан
        }
    }
}
