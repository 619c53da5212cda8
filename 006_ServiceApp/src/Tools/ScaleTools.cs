/*
 * Moves two old standalone programs over to plugin modules. TryScaleModules first runs
 * TryFindAppsInfo, which records an install path in _processesInfo for each program it finds,
 * taken from a running process or else from the current user's uninstall registry entry. For each
 * recorded program it installs the matching module through the Updater. If that succeeds, it
 * copies the old config.json into the ModuleInfo and appends a ModuleInformationEvent, then starts
 * the program's quiet uninstaller. ModuleInformationEvents collects these events for callers.
 */
using System.Diagnostics;
using Microsoft.Win32;
using Service.Sdk.Models.Events;
using ServiceApp.Models;
using UpdateService.Models;
using UpdateService.Models.DTOs;
using UpdateService.Models.Enums;
using UpdateService.UpdateManager;

namespace ServiceApp.Tools;

public class ScaleTools
{
    /// <summary>
    /// Only FileReadError and FileEmpty stop the uninstall; FileNotExist lets it go ahead.
    /// </summary>
    private enum ReadConfigurationResult
    {
        FileNotExist,
        FileEmpty,
        FileReadError,
        Success
    }

    /// <summary>
    /// Keyed by old program name. Entries are added or replaced but never removed, so a repeated
    /// TryScaleModules call also revisits programs found earlier.
    /// </summary>
    private readonly Dictionary<string, ModuleInfo> _processesInfo = new();

    /// <summary>
    /// Each name is used as a process name and as an uninstall registry key name, and must also be
    /// a key in the ModulesMapper dictionary.
    /// </summary>
    private readonly string[] _targetApps = { "LanroVelWinAgent", "LanroVelPluginUpdater" };
    private readonly string _baseUrl = new AppConfig().PluginBaseUrl;
    private readonly Updater _updater = new();
    /// <summary>
    /// Passed to ApplicationInfo as the host version, with "0.0.0" as the fallback when the
    /// assembly reports none.
    /// </summary>
    private readonly Version _mainAppVersion = System.Reflection.Assembly.GetExecutingAssembly()
        ?.GetName().Version ?? new Version("0.0.0");
    private readonly string _oldConfigPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "PrivoRio"
    );
    
    public readonly List<ModuleInformationEvent> ModuleInformationEvents = [];
    
    /// <summary>
    /// Problems with single modules are only logged, so the result is true whenever the method
    /// returns.
    /// </summary>
    public async Task<bool> TryScaleModules()
    {
        TryFindAppsInfo();
        
        foreach (var (oldAppName, moduleInfo) in _processesInfo)
        {
            // The module is installed before anything else, so an old program is never removed
            // unless its replacement reported success.
            var isInstalled = await TryInstallNewModule(oldAppName,moduleInfo);
            if (!isInstalled)
            {
                App.Logger.Info($"Модуль {moduleInfo.Name} не установлен. Приложение {oldAppName} не будет удалено.");
                continue;
            }
            
            var readConfigResult = TryReadOldAppConfiguration(oldAppName, moduleInfo);
            // A missing config file is not in this list, so the program is still uninstalled; only
            // a config that exists but is empty or unreadable keeps it.
            if (new[] { ReadConfigurationResult.FileReadError, ReadConfigurationResult.FileEmpty }.Contains(readConfigResult))
            {
                App.Logger.Info($"Не удалось обработать файл конфигурации для приложения {oldAppName}, удаление не будет выполнено.");
                continue;
            }
            
            // Starts the uninstaller without waiting for it to finish.
            TryUninstallOldApplication(oldAppName);
        }

        return true;
    }

    /// <summary>
    /// Must run after TryInstallNewModule, which sets the AssemblyId and Name that are copied into
    /// the event. The event is created after the try block, so only the Success path appends one.
    /// </summary>
    private ReadConfigurationResult TryReadOldAppConfiguration(string oldAppName, ModuleInfo moduleInfo)
    {
        // Expected layout: ApplicationData\PrivoRio\<program name>\Release\config.json.
        var configFilePath = Path.Combine(_oldConfigPath, oldAppName, "Release", "config.json");
        
        if (!File.Exists(configFilePath))
        {
            App.Logger.Info($"Файл конфигурации для приложения {oldAppName} не существует");
            return ReadConfigurationResult.FileNotExist;
        }

        try
        {
            var configJson = File.ReadAllText(configFilePath);
            
            // A file holding only whitespace is not treated as empty and is stored as the
            // settings.
            if (string.IsNullOrEmpty(configJson))
            {
                App.Logger.Info($"Файл конфигурации для приложения {oldAppName} пустой");
                return ReadConfigurationResult.FileEmpty;
            }
            
            moduleInfo.SettingsJson = configJson;
        }
        catch (Exception e)
        {
            App.Logger.Error($"Ошибка чтения конфигурации приложения {oldAppName}", e);
            return ReadConfigurationResult.FileReadError;
        }
        
        var moduleInformationEvent = ModulesMapper.MapOldModuleInfoToModuleInformationEvent(moduleInfo);
        ModuleInformationEvents.Add(moduleInformationEvent);

        return ReadConfigurationResult.Success;
    }
    
    /// <summary>
    /// Both the native and WOW6432Node uninstall paths under the current user are checked. Each one
    /// with a non-empty QuietUninstallString launches its command, so the uninstaller can be
    /// started twice. The exit code is not checked.
    /// </summary>
    private void TryUninstallOldApplication(string oldAppName)
    {
        string[] uninstallKeys = 
        [
            $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{oldAppName}",
            $@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{oldAppName}"
        ];

        foreach (var path in uninstallKeys)
        {
            using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(path);
            if (key == null) continue;

            var uninstallCmd = key.GetValue("QuietUninstallString") as string;
            if (string.IsNullOrEmpty(uninstallCmd)) continue;
            
            try
            {
                // Running the stored command through cmd /C lets a quoted exe path followed by
                // arguments run exactly as it is stored.
                Process.Start(new ProcessStartInfo
                {
                    FileName = "cmd.exe", 
                    Arguments = $"/C {uninstallCmd}", 
                    UseShellExecute = false,
                    CreateNoWindow = true
                });

                App.Logger.Info($"Запущен деинсталлятор для {oldAppName}");
            }
            catch (Exception e)
            {
                App.Logger.Error($"Ошибка запуска деинсталлятора для { oldAppName}", e);
            }
        }
    }

    /// <summary>
    /// Returns true only when CheckForUpdates answers Success. An empty old install path returns
    /// false before the repository is queried, and any exception is logged and also gives false.
    /// </summary>
    private async Task<bool> TryInstallNewModule(string oldAppName, ModuleInfo moduleInfo)
    {
        var isInstalled = false;
        
        try
        {
            if (string.IsNullOrEmpty(moduleInfo.OldModuleInstallPath))
            {
                return isInstalled;
            }
            
            var moduleName = ModulesMapper.GetModuleName(oldAppName);
            
            var selectedRepository = await _updater.GetRepository(_baseUrl);
            if (selectedRepository == null)
            {
                App.Logger.Info($"Модуль {moduleName} не будет установлен: не найден репозиторий.");
                return isInstalled;
            }

            // The first plugin whose name matches exactly is chosen.
            var selectedPlugin = selectedRepository.Plugins.FirstOrDefault(p => p.Name == moduleName);
            if (selectedPlugin == null)
            {
                App.Logger.Info($"Модуль {moduleName} не будет установлен: модуль не найден в репозитории.");
                return isInstalled;
            }
            
            // These repository values overwrite the ModuleInfo and are later copied into the
            // ModuleInformationEvent.
            moduleInfo.AssemblyId = selectedPlugin.Id;
            moduleInfo.Name = selectedPlugin.Name;

            // The install target is Plugins\<moduleName> under the application's base directory.
            var application = new ApplicationInfo(
                Path.Combine(AppContext.BaseDirectory, "Plugins", moduleName),
                _baseUrl,
                moduleName,
                "default",
                selectedPlugin.Id,
                _mainAppVersion
            );

            var response = await _updater.CheckForUpdates(application);
            if (response.Status.Equals(ResponseStatus.Success))
            {
                isInstalled = true;
            }
        }
        catch (Exception e)
        {
            App.Logger.Error($"Ошибка при установке модуля при масштабировании", e);
        }

        return isInstalled;
    }

    /// <summary>
    /// Each target program has its own try block, so an error with one program does not stop the
    /// search for the next.
    /// </summary>
    private void TryFindAppsInfo()
    {
        foreach (var targetApp in _targetApps)
        {
            try
            {
                string? path = string.Empty;
                // Reading MainModule can throw, for example for processes the service cannot
                // inspect. The filter counts those as unusable and picks the first process whose
                // path can be read.
                var proc = Process.GetProcessesByName(targetApp ?? "")
                    .FirstOrDefault(p =>
                    {
                        try
                        {
                            return !string.IsNullOrEmpty(p.MainModule?.FileName);
                        }
                        catch
                        {
                            return false;
                        }
                    });

                if (proc != null)
                {
                    try
                    {
                        path = proc.MainModule?.FileName;
                        App.Logger.Info($"Найден запущенный процесс {targetApp}. Путь: {path}");
                    }
                    catch (Exception e)
                    {
                        App.Logger.Error($"Ошибка получения пути процесса {targetApp}", e);
                    }
                }

                // Also reached when reading the path failed above, because path is then null.
                if (string.IsNullOrEmpty(path))
                {
                    var installPath = TryGetInstallPathByAppId(targetApp);
                    if (!string.IsNullOrEmpty(installPath))
                    {
                        var candidate = Path.Combine(installPath, $"{targetApp}.exe");
                        // Example: an installPath of C:\Apps\X gives C:\Apps\X\<program>.exe when
                        // that file exists; otherwise the folder itself is stored, so
                        // OldModuleInstallPath can be either an exe or a directory.
                        path = File.Exists(candidate) ? candidate : installPath;
                        App.Logger.Info($"Путь найден через реестр по AppId {targetApp}: {path}");
                    }
                    else
                    {
                        App.Logger.Info($"Не удалось найти путь {targetApp} через AppId {targetApp}.");
                    }
                }

                if (!string.IsNullOrEmpty(path))
                {
                    _processesInfo[targetApp] = new ModuleInfo { OldModuleInstallPath = path };
                }
            }
            catch (Exception e)
            {
                App.Logger.Error($"Ошибка обработки приложения {targetApp}", e);
            }
        }
    }
    
    /// <summary>
    /// Prefers InstallLocation when it names an existing directory. Otherwise it reads
    /// UninstallString as an exe path and returns that file's folder. It returns null when neither
    /// registry view gives a usable value.
    /// </summary>
    private string? TryGetInstallPathByAppId(string appId)
    {
        string[] uninstallKeys = 
        [
            $@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{appId}",
            $@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{appId}"
        ];

        foreach (var path in uninstallKeys)
        {
            using var key = Registry.CurrentUser.OpenSubKey(path);
            if (key == null) continue;

            // 1. InstallLocation — если есть
            if (key.GetValue("InstallLocation") is string folder && !string.IsNullOrEmpty(folder) && Directory.Exists(folder))
                return folder;

            // 2. UninstallString → извлечь путь к exe
            if (key.GetValue("UninstallString") is string uninstallStr && !string.IsNullOrEmpty(uninstallStr))
            {
                try
                {
                    var exePath = uninstallStr.Trim('"'); // убрать кавычки
                    if (File.Exists(exePath))
                        return Path.GetDirectoryName(exePath);
                }
                catch
                {
                    // игнорируем ошибки
                }
            }
        }

        return null;
    }
}
