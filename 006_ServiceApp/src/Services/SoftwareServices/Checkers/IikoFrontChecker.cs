/*
 * Locates the iikoFront installation, reads the executable's file version, and combines the result
 * with the marking-plugin check into one Software record. The parameterless Check searches in a
 * fixed order: the path saved in the app config, the folder of a running iikoFront process, the
 * registry install path, then a built-in default. Check(customPath) tests only the folder it is
 * given. Every successful path test writes the normalized path back to the config when it differs,
 * so later checks start from it. Each outcome is also published as a module event carrying the
 * serialized result.
 */
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ServiceApp.Services.SoftwareServices.Checkers;

public class IikoFrontChecker : ISoftwareChecker
{
    /// <summary>
    /// Both names are tried in this order, when looking for the file in a folder and, with the
    /// extension stripped, when listing processes by name.
    /// </summary>
    private static readonly string[] IikoFrontExecutableNames =
    [
        "iikoFront.Net.exe",
        "Resto.Front.Main.exe"
    ];
    private const string _defaultIikoFrontLocationPath = "C:\\Program Files\\iiko\\iikoRMS\\Front.Net";
    private IAppConfigRepository _appConfigRepository;
    private ISoftwareChecker _iikoPluginsChecker;
    /// <summary>
    /// The config is loaded in the constructor and reloaded at the start of FindIikoFrontFolder.
    /// CheckIikoFrontPath compares against and saves this cached copy, so the custom-path overload
    /// works on the config as it was last loaded.
    /// </summary>
    private AppConfig _appConfig;

    public IikoFrontChecker(IAppConfigRepository appConfigRepository, IikoMarkingPluginsChecker iikoMarkingPluginsChecker)
    {
        _appConfigRepository = appConfigRepository;
        _appConfig = _appConfigRepository.Load();
        _iikoPluginsChecker = iikoMarkingPluginsChecker;
    }

    public Task<ServiceApp.Models.Software> Check()
    {
        return Task.Run(async () =>
        {
            var result = FindIikoFrontFolder();
            // A failed search leaves Version null, so the placeholder text is shown in place of a
            // version.
            var version = result.Version ?? "Не удалось определить местоположение";
            // The plugin checker reloads the saved path from the config. FindIikoFrontFolder may
            // have just saved a new path, so this call must come after the search.
            var plugins = await _iikoPluginsChecker.Check();

            Software directorySoftware = null;
            // Only on failure is an extra entry added that asks the user to pick the folder; on
            // success the variable stays null.
            if (!result.Success)
            {
                directorySoftware = new Software
                {
                    Name = "Выберите директорию, в которой установлена iikoFront.Net",
                    Type = SoftwareType.IikoFront,
                    Class = SoftwareClass.Software,
                    IsExtension = true,
                    Description = "Для корректной работы укажите директорию, в которой установлена iikoFront.Net",
                    RequiresDirectorySelection = true,
                    Status = SoftwareStatus.NotInstalled,
                    AvailableActions = SoftwareAction.None
                };
            }

            // Publishing happens before the record is built and swallows its own errors, so event
            // failures do not change the returned result.
            PublishCheckResult(result);

            return new ServiceApp.Models.Software
            {
                Type = SoftwareType.IikoFront,
                Class = SoftwareClass.Software,
                Name = "iikoFront",
                Description = "Кассовая программа",
                Version = version,
                InstallationIsPossible = false,
                RequiresDirectorySelection = false,
                SoftwareExtensions = new List<Software>() { directorySoftware, plugins },
                AvailableActions = SoftwareAction.Manage,
                Status = result.Success ? SoftwareStatus.Success : SoftwareStatus.NotInstalled,
            };
        });
    }

    public Task<ServiceApp.Models.Software> Check(string customPath)
    {
        return Task.Run(async () =>
        {
            // Only the supplied folder is tested, with no fallback to the other sources.
            var result = CheckIikoFrontPath(customPath);
            var version = result.Version ?? "Не удалось определить местоположение";
            // The plugin check also uses the supplied folder here, not the saved one.
            var plugins = await _iikoPluginsChecker.Check(customPath);

            Software directorySoftware = null;
            if (!result.Success)
            {
                directorySoftware = new Software
                {
                    Name = "Выберите директорию, в которой установлена iikoFront.Net",
                    Type = SoftwareType.IikoFront,
                    Class = SoftwareClass.Software,
                    IsExtension = true,
                    Description = "Для корректной работы укажите директорию, в которой установлена iikoFront.Net",
                    RequiresDirectorySelection = true,
                    Status = SoftwareStatus.NotInstalled,
                    AvailableActions = SoftwareAction.None
                };
            }

            PublishCheckResult(result);

            return new ServiceApp.Models.Software
            {
                Type = SoftwareType.IikoFront,
                Class = SoftwareClass.Software,
                Name = "iikoFront",
                Description = "Кассовая программа",
                Version = version,
                InstallationIsPossible = false,
                RequiresDirectorySelection = false,
                SoftwareExtensions = new List<Software>() { directorySoftware, plugins },
                AvailableActions = SoftwareAction.Manage,
                Status = result.Success ? SoftwareStatus.Success : SoftwareStatus.NotInstalled,
            };
        });
    }

    private IikoFrontCheckResult FindIikoFrontFolder()
    {
        // Reloading picks up a path saved elsewhere since construction.
        _appConfig = _appConfigRepository.Load();
        var iikoFrontLocationPath = _defaultIikoFrontLocationPath;

        try
        {
            var savedPath = _appConfig.SoftwareConfig.IikoFrontPath;
            if (!string.IsNullOrWhiteSpace(savedPath))
            {
                // A saved path that no longer holds the executable falls through to the other
                // sources instead of ending the search.
                var savedResult = CheckIikoFrontPath(savedPath);
                if (savedResult.Success)
                    return savedResult;
            }

            var processResult  = FindIikoFrontFromRunningProcess();
            if (processResult.Success)
                return processResult;

            // The registry version is used only when the executable has no FileVersion. For
            // example, an exe without version info and a registry Version of 8.1 reports 8.1.
            var (registryPath, registryVersion) = GetIikoFrontFromRegistry();
            if (!string.IsNullOrWhiteSpace(registryPath))
            {
                var registryResult = CheckIikoFrontPath(registryPath);
                if (registryResult.Success)
                {
                    if (string.IsNullOrWhiteSpace(registryResult.Version) && !string.IsNullOrWhiteSpace(registryVersion))
                        registryResult.Version = registryVersion;

                    return registryResult;
                }
            }

            // The built-in default folder is the last resort.
            var defaultResult = CheckIikoFrontPath(iikoFrontLocationPath);
            if (defaultResult.Success)
                return defaultResult;

            return new IikoFrontCheckResult { Success = false };
        }
        catch (Exception)
        {
            // Any unexpected exception in the chain, such as a missing SoftwareConfig, is reported
            // as not found.
            return new IikoFrontCheckResult { Success = false };
        }
    }
    /// <summary>
    /// Поиск пути к iikoFront в реестре Windows
    /// </summary>
    private (string Path, string Version) GetIikoFrontFromRegistry()
    {
        // The plain path is tried before the WOW6432Node one. The first key with a non-blank Path
        // wins, even if that folder later fails validation in CheckIikoFrontPath.
        var registryPaths = new[]
        {
            @"SOFTWARE\iiko\RMS\Front",
            @"SOFTWARE\WOW6432Node\iiko\RMS\Front"
        };

        foreach (var keyPath in registryPaths)
        {
            // Errors on one key are ignored, so the other registry path is still tried.
            try
            {
                using var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
                if (key is null)
                    continue;

                var installPath = key.GetValue("Path")?.ToString();
                var version = key.GetValue("Version")?.ToString();

                if (!string.IsNullOrWhiteSpace(installPath))
                    return (installPath, version);
            }
            catch { }
        }

        // (null, null) means no registry entry with a usable path.
        return (null, null);
    }
    /// <summary>
    /// Получает список процессов iikoFront
    /// </summary>
    private IikoFrontCheckResult FindIikoFrontFromRunningProcess()
    {
        var processes = GetIikoFrontProcesses();

        foreach (var process in processes)
        {
            // Each inspected Process object is disposed when its iteration ends.
            using (process)
            {
                try
                {
                    // Reading MainModule can throw, for example for a process that cannot be
                    // accessed; such processes are skipped by the catch.
                    var processPath = process.MainModule?.FileName;
                    var directory = string.IsNullOrWhiteSpace(processPath) ? null : Path.GetDirectoryName(processPath);

                    if (string.IsNullOrWhiteSpace(directory))
                        continue;

                    var result = CheckIikoFrontPath(directory);
                    if (result.Success)
                        return result;
                }
                catch
                {
                    continue;
                }
            }
        }

        return new IikoFrontCheckResult { Success = false };
    }

    private static Process[] GetIikoFrontProcesses()
    {
        try
        {
            // Executable names are reduced to process names, for example iikoFront.Net.exe becomes
            // iikoFront.Net, because GetProcessesByName expects names without the extension.
            return IikoFrontExecutableNames
                .Select(Path.GetFileNameWithoutExtension)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .SelectMany(Process.GetProcessesByName)
                .ToArray();
        }
        catch
        {
            // A failure in the process query is treated as no running instance.
            return Array.Empty<Process>();
        }
    }

    private IikoFrontCheckResult CheckIikoFrontPath(string iikoFrontLocationPath)
    {
        // A blank or non-existent folder fails before any file lookup.
        if (string.IsNullOrWhiteSpace(iikoFrontLocationPath) || !Directory.Exists(iikoFrontLocationPath))
            return new IikoFrontCheckResult { Success = false };

        var executablePath = FindIikoFrontExecutablePath(iikoFrontLocationPath);
        if (string.IsNullOrWhiteSpace(executablePath))
            return new IikoFrontCheckResult { Success = false };

        // FileVersion can be null when the file has no version resource; the result still counts
        // as Success.
        var fileVersion = FileVersionInfo.GetVersionInfo(executablePath).FileVersion;
        // The trailing separator keeps the stored value stable. For example, C:\iiko\Front.Net
        // becomes C:\iiko\Front.Net\, so checking the same folder again does not trigger another
        // save.
        var normalizedPath = EnsureTrailingDirectorySeparator(iikoFrontLocationPath);

        // The comparison ignores case and saves only on a real change; this write is a side effect
        // of every successful path test.
        if (!string.Equals(_appConfig.SoftwareConfig.IikoFrontPath, normalizedPath, StringComparison.OrdinalIgnoreCase))
        {
            _appConfig.SoftwareConfig.IikoFrontPath = normalizedPath;
            _appConfigRepository.Save(_appConfig);
        }

        return new IikoFrontCheckResult
        {
            Success = true,
            Path = normalizedPath,
            Version = fileVersion
        };
    }

    private static string FindIikoFrontExecutablePath(string iikoFrontLocationPath)
    {
        foreach (var executableName in IikoFrontExecutableNames)
        {
            var executablePath = Path.Combine(iikoFrontLocationPath, executableName);
            if (File.Exists(executablePath))
                return executablePath;
        }

        return null;
    }

    private static string EnsureTrailingDirectorySeparator(string path)
    {
        // Either separator counts as already terminated, so a path ending in / is kept unchanged.
        return path.EndsWith(Path.DirectorySeparatorChar) || path.EndsWith(Path.AltDirectorySeparatorChar)
            ? path
            : path + Path.DirectorySeparatorChar;
    }
    private static void PublishCheckResult(IikoFrontCheckResult result)
    {
        try
        {
            // The event carries an empty GUID string, the name iikoFrontCheckResult and the result
            // serialized with Newtonsoft.Json. Any publisher error is swallowed.
            Service.Sdk.ModuleContext.EventPublisher.Publish(new Service.Sdk.Models.Events.ModuleInformationEvent(
                Guid.Empty.ToString(), "iikoFrontCheckResult", null, null,
                Newtonsoft.Json.JsonConvert.SerializeObject(result), null));
        }
        catch { }
    }

    /// <summary>
    /// Результат проверки пути к iikoFront
    /// </summary>
    public class IikoFrontCheckResult
    {
        public bool Success { get; set; }
        /// <summary>
        /// Path and Version stay null when Success is false.
        /// </summary>
        public string Path { get; set; }
        public string Version { get; set; }
    }
}
