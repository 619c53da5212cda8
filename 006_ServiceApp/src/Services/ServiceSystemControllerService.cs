using ServiceApp.Aspects;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Services.SoftwareServices.Checkers;
using Service.Sdk.Interface;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServiceApp.Services;

/// <summary>
/// Установка и управление службой Service.System.Controller (SAControllerService).
/// </summary>
public class ServiceSystemControllerService(
    ServiceSystemControllerChecker checker,
    ILoggerService loggerService,
    IHttpClientFactory? httpClientFactory) : IServiceSystemControllerService
{
    private const string DownloadUrl = "https://cdn.vendor.example/updates/tools/service/Service.System.Controller.zip";
    private const string ServiceName = "SAControllerService";
    private const string ServiceExeName = "Service.System.Controller.exe";
    private const string AppFolderName = "PrivoRio";
    private const string ServiceFolderName = "ServiceSystemController";

    private readonly ILoggerService _loggerService = loggerService;
    private readonly ServiceSystemControllerChecker _checker = checker;
    private readonly IHttpClientFactory? _httpClientFactory = httpClientFactory;

    [OnlySysLog]
    public async Task<bool> InstallAsync()
    {
        // Always downloads and registers again without checking state first. Unlike the silent
        // path, exceptions reach the caller.
        return await InstallFreshAsync();
    }

    /// <summary>
    /// Идемпотентная установка и старт службы без диалоговых окон.
    ///
    /// 1. Проверка статуса через <see cref="ServiceSystemControllerChecker"/> (без повторной установки).
    /// 2. Если служба зарегистрирована и запущена — возврат <c>true</c> без обращения к SCM.
    /// 3. Если зарегистрирована, но останов — только <c>sc start</c> без скачивания и без <c>sc create</c>.
    /// 4. Если не установлена — создание <c>%ProgramData%\DocsInBox\ServiceSystemController\...</c>,
    ///    скачивание ZIP, распаковка, обновление <c>appsettings.json</c>, <c>sc create</c>, затем старт.
    /// </summary>
    public async Task<bool> EnsureInstalledAndRunningSilentAsync()
    {
        // Any exception from checking, downloading, extracting or registering is logged and turned
        // into false, so callers of the silent path never see a throw.
        try
        {
            var state = await _checker.CheckAsync();
            if (state.IsInstalled && state.IsRunning)
            {
                _loggerService.Info(
                    $"Служба {ServiceName} уже установлена и запущена (идемпотентный пропуск).");
                return true;
            }

            if (state.IsInstalled && !state.IsRunning)
            {
                _loggerService.Info(
                    $"Служба {ServiceName} установлена, но не запущена. Запуск (тихий режим)...");

                if (!await StartCoreAsync())
                    return false;

                // sc start can return while the service is still starting, so its real state is
                // re-read from the checker afterwards.
                await WaitForServiceRunningAsync(ServiceName, TimeSpan.FromSeconds(10));

                var after = await _checker.CheckAsync();
                return after.IsInstalled && after.IsRunning;
            }

            // Ветка 3: службы нет в SCM (или она не распознана checker'ом как Installed).
            _loggerService.Info(
                $"Служба {ServiceName} не найдена в SCM. Установка артефактов и регистрация (тихий режим)...");

            await DownloadAndExtractPayloadAsync();

            var targetExePath = GetServiceExePath();
            if (!File.Exists(targetExePath))
            {
                _loggerService.Error(
                    "Исполняемый файл службы не найден после распаковки.",
                    new FileNotFoundException(null, targetExePath));
                return false;
            }

            if (!IsRunningAsAdministrator())
            {
                // Без прав администратора sc create / sc start завершатся с Access Denied.
                // В идемпотентном тихом режиме шумный UAC не показываем — мягкий отказ.
                _loggerService.Info(
                    "Запуск SAControllerService прерван: текущее приложение не запущено от имени администратора.");
                return false;
            }

            // sc create exits non-zero when the name is already registered, so a false here is
            // rechecked in SCM before it counts as a failure.
            var registered = await TryCreateServiceInScmAsync(targetExePath);
            if (!registered)
            {
                // Мягкий успех проверяем только через SCM — без повторного CheckAsync/прогрева.
                var existsAfterCreateAttempt = await _checker.CheckAsync();
                if (!existsAfterCreateAttempt.IsInstalled)
                {
                    _loggerService.Info(
                        $"Не удалось зарегистрировать службу {ServiceName} и она по-прежнему отсутствует в SCM.");
                    return false;
                }

                // Дружественный успех: служба уже в SCM (повторная попытка/гонка).
                _loggerService.Info(
                    $"Служба {ServiceName} уже была зарегистрирована (повторная попытка / гонка).");
            }

            if (!await StartCoreAsync())
                return false;

            await WaitForServiceRunningAsync(ServiceName, TimeSpan.FromSeconds(10));

            var result = await _checker.CheckAsync();
            return result.IsInstalled && result.IsRunning;
        }
        catch (Exception ex)
        {
            _loggerService.Error("Ошибка идемпотентной установки службы (тихий режим).", ex);
            return false;
        }
    }

    /// <summary>
    /// Свежая установка: скачать ZIP -> распаковать -> sc create binPath= -> старт.
    /// </summary>
    private async Task<bool> InstallFreshAsync()
    {
        await DownloadAndExtractPayloadAsync();

        var targetExePath = GetServiceExePath();
        if (!File.Exists(targetExePath))
        {
            throw new FileNotFoundException(
                "Исполняемый файл службы не найден после распаковки.", targetExePath);
        }

        // Регистрация службы требует админских прав -> runas + cmd.exe.
        var createArgs = $"/c sc create {ServiceName} binPath= \"{targetExePath}\" start= auto && sc start {ServiceName}";

        var success = await RunElevatedAsync("cmd.exe", createArgs);

        if (!success)
        {
            return false;
        }

        await WaitForServiceRunningAsync(ServiceName, TimeSpan.FromSeconds(10));

        var state = await _checker.CheckAsync();
        return state.IsInstalled && state.IsRunning;
    }

    /// <summary>
    /// Скачать актуальный ZIP и распаковать его в каталог службы
    /// (общий для свежей установки и ветки частичной установки).
    /// </summary>
    private async Task DownloadAndExtractPayloadAsync()
    {
        var targetFolder = GetServiceFolderPath();
        // Fixed file name in the temp folder: Service.System.Controller.exe becomes
        // Service.System.Controller.zip, overwritten on each download.
        var tempZipPath = Path.Combine(Path.GetTempPath(), ServiceExeName.Replace(".exe", ".zip"));

        await DownloadFileAsync(DownloadUrl, tempZipPath);

        if (!File.Exists(tempZipPath))
        {
            throw new FileNotFoundException("Файл установки не найден после скачивания.", tempZipPath);
        }

        Directory.CreateDirectory(targetFolder);
        // With overwriteFiles, extracting over an earlier install replaces existing files instead
        // of throwing.
        ZipFile.ExtractToDirectory(tempZipPath, targetFolder, overwriteFiles: true);

        var appSettingsPath = Path.Combine(targetFolder, "appsettings.json");
        if (File.Exists(appSettingsPath))
        {
            UpdateServiceLogDirectory(appSettingsPath);
        }
    }

    /// <summary>
    /// Только регистрация существующей службы в SCM (<c>sc create</c>) —
    /// без скачивания, распаковки и запуска.
    /// </summary>
    private async Task<bool> TryCreateServiceInScmAsync(string targetExePath)
    {
        var createArgs = $"/c sc create {ServiceName} binPath= \"{targetExePath}\" start= auto";
        return await RunElevatedAsync("cmd.exe", createArgs);
    }

    /// <summary>
    /// <c>sc.exe start</c> без показа окна UAC при отсутствии прав администратора:
    /// идемпотентный тихий путь (<see cref="EnsureInstalledAndRunningSilentAsync"/>)
    /// передаёт <paramref name="allowElevationPrompt"/> = false — тогда без повышения
    /// прав отказываем молча.
    /// Явный старт (<see cref="StartAsync"/>) допускает
    /// запрос повышения через <see cref="RunElevatedAsync"/>.
    /// </summary>
    private async Task<bool> StartCoreAsync(bool allowElevationPrompt = false)
    {
        // Without admin rights and with prompting not allowed, this returns false before any UAC
        // window appears. An already elevated process runs runas without a prompt.
        if (!IsRunningAsAdministrator() && !allowElevationPrompt)
        {
            _loggerService.Info(
                $"Запуск {ServiceName} прерван: текущее приложение не запущено от имени администратора."
            );
            return false;
        }

        return await RunElevatedAsync("sc.exe", $"start \"{ServiceName}\"");
    }

    [SkipLogging]
    public async Task<bool> StartAsync()
    {
        // Явный UI/команда "Запустить": запрос повышения прав допустим.
        return await StartCoreAsync(allowElevationPrompt: true);
    }

    [OnlySysLog]
    public async Task<bool> StopAsync()
    {
        // Unlike the silent start, stop always allows a UAC prompt.
        return await RunElevatedAsync("sc.exe", $"stop \"{ServiceName}\"");
    }

    private static string GetServiceFolderPath()
    {
        // For example, with CommonApplicationData at C:\ProgramData this gives
        // C:\ProgramData\<AppFolderName>\ServiceSystemController.
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            AppFolderName,
            ServiceFolderName);
    }

    private static string GetServiceExePath()
    {
        return Path.Combine(GetServiceFolderPath(), ServiceExeName);
    }

    /// <summary>
    /// Прописать в <c>appsettings.json</c> службы каталог логов и путь к базе очереди.
    /// </summary>
    private void UpdateServiceLogDirectory(string appSettingsPath)
    {
        try
        {
            // ApplicationData is resolved for the user running this installer, and the absolute
            // paths are written into the file at install time.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var logDirectory = Path.Combine(appData, AppFolderName, "Logs");
            var databasePath = Path.Combine(appData, AppFolderName, "Entity", "sa-system-controller-queue.db");

            // Default parse options reject comments and trailing commas; such a file throws, is
            // caught below and left unchanged. A root that is not an object is also left
            // untouched.
            if (JsonNode.Parse(File.ReadAllText(appSettingsPath)) is not JsonObject root)
            {
                return;
            }

            // Other keys in an existing section are kept; only these two are set. A missing
            // section is created.
            var section = root["SASystemController"] as JsonObject ?? new JsonObject();
            section["LogDirectory"] = logDirectory;
            section["DatabasePath"] = databasePath;
            root["SASystemController"] = section;

            // The whole file is rewritten with indentation, so the original formatting is not
            // kept.
            File.WriteAllText(appSettingsPath, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception ex)
        {
            _loggerService.Error("Не удалось обновить путь логов в appsettings.json службы.", ex);
        }
    }

    private async Task DownloadFileAsync(string url, string destinationPath)
    {
        using var httpClient = _httpClientFactory != null
            ? _httpClientFactory.CreateClient(nameof(ServiceSystemControllerService))
            : new HttpClient { Timeout = TimeSpan.FromMinutes(5) };

        // Set again because a factory-created client may have its own timeout. It must be set
        // before the first request.
        httpClient.Timeout = TimeSpan.FromMinutes(5);
        // The whole archive is held in memory before it is written to disk.
        var bytes = await httpClient.GetByteArrayAsync(url);
        await File.WriteAllBytesAsync(destinationPath, bytes);
    }

    /// <summary>
    /// Запуск процесса с повышением прав (runas). Отказ пользователя в UAC — <c>false</c>.
    /// </summary>
    private async Task<bool> RunElevatedAsync(string fileName, string arguments)
    {
        try
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };

            using var process = Process.Start(startInfo);
            if (process == null)
            {
                return false;
            }

            await process.WaitForExitAsync();
            return process.ExitCode == 0;
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            _loggerService.Info("Запрос прав администратора (UAC) отклонён пользователем.");
            return false;
        }
    }

    private static async Task WaitForServiceRunningAsync(string serviceName, TimeSpan timeout)
    {
        // WaitForStatus blocks while polling, so it runs off the calling thread.
        await Task.Run(() =>
        {
            try
            {
                using var controller = new ServiceController(serviceName);
                controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (InvalidOperationException)
            {
            }
            catch (System.ServiceProcess.TimeoutException)
            {
            }
        });
    }

    private static bool IsRunningAsAdministrator()
    {
        using var identity = WindowsIdentity.GetCurrent();
        // Under UAC a filtered token is not in the Administrators role, so this is true only for
        // an elevated process.
        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
    }
}
