/*
 * Detects the CAdES browser extension by scanning the profile folders of Chrome, Edge, Opera and
 * Yandex on disk, and reports the result as one Software record. Check runs CheckBrowsers on a
 * thread-pool thread. CheckBrowsers walks each browser's base folder, treats each top-level
 * subfolder as a profile, and looks under Extensions for each known extension ID. For every
 * version folder it reads manifest.json and compares the manifest name with the accepted names.
 * The resulting map from browser name to version folder name drives both the per-browser status
 * list and the labels. The path-taking overload returns a completed task with null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using System.Collections.ObjectModel;

namespace ServiceApp.Services.SoftwareServices.Checkers;

/// <summary>
/// Класс для проверки плагина для работы с ЭП в браузере
/// </summary>
public class CryptoProBrowserPluginChecker : ISoftwareChecker
{
    /// <summary>
    /// Папка, в которой хранятся расширения
    /// </summary>
    private const string _extensionsFolderName = "Extensions";

    /// <summary>
    /// Manifest-файла
    /// </summary>
    private const string _manifestFileName = "manifest.json";

    /// <summary>
    /// ID расширения CryptoPro
    /// </summary>
    private readonly string[] _knownExtensionIds =
    [
        "pfhgbfnnjiafkhfdkmpiflachepdcjod",
        "pbifbeomocdbbbmgenllonijconbnmal",
        "epebfcehmdedogndhlcacafjaacknbcm",
        "iifmhohicgfieeojiibjokclnebeoknd",
        "iifchhfnnmpdbibifmljnfjhpififfog"
    ];

    /// <summary>
    /// Полное имя расширения
    /// </summary>
    private readonly string[] _targetExtensionNames =
    [
        "Extension for CAdES Browser Plug-in",
        "Extension for CAdES Browser Plugin"
    ];

    /// <summary>
    /// Список браузеров с путями и иконками
    /// </summary>
    private readonly (string Name, string BasePath, string IconFile)[] _browsers =
    [
        ("Chrome", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google\\Chrome\\User Data"), "chrome-icon.png"),
        ("Edge", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Microsoft\\Edge\\User Data"), "edge-icon.png"),
        ("Opera", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Opera Software\\Opera Stable"), "opera-icon.png"),
        ("Yandex", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Yandex\\YandexBrowser\\User Data"), "yandex-icon.png")
    ];

    /// <summary>
    /// Метод для проверки, установлен ли плагин для работы с ЭП
    /// </summary>
    public async Task<ServiceApp.Models.Software> Check()
    {
        // The scan is synchronous file I/O, so it runs on the thread pool; the returned task
        // completes once the Software record is built.
        return await Task.Run(() =>
        {
            var results = CheckBrowsers();
            // One status is built per entry of _browsers, in that order, so every browser appears
            // even when its folder is missing. IsInstalled reflects only whether CheckBrowsers
            // stored that browser's name as a key.
            var browserStatuses = _browsers.Select(browser => new BrowserPluginStatus
            {
                BrowserName = browser.Name,
                IconPath = GetBrowserIconPath(browser.IconFile),
                IsInstalled = results.ContainsKey(browser.Name)
            }).ToList();
            var isAnyInstalled = results.Count > 0;
            // Labels are the browser names where the extension was found, for example Chrome and
            // Yandex. With no hit the list is empty and the status below becomes Warning.
            var labels = isAnyInstalled ? results.Keys.ToList() : [];
            return new ServiceApp.Models.Software()
            {
                Type = SoftwareType.CryptoProBrowserPlugin,
                Class = SoftwareClass.Software,
                Name = "КриптоПро Browser Plugin",
                Description = "Плагин для работы с ЭП в браузерах",
                Labels = new ObservableCollection<string>(labels),
                BrowserStatuses = new ObservableCollection<BrowserPluginStatus>(browserStatuses),
                InstallationIsPossible = false,
                AvailableActions = SoftwareAction.None,
                Status = isAnyInstalled ? SoftwareStatus.Success :  SoftwareStatus.Warning,
            };
        });
    }

    public Task<ServiceApp.Models.Software> Check(string customPath)
    {
        // This checker takes no custom location; callers get an already completed task whose
        // result is null.
        return Task.FromResult<ServiceApp.Models.Software>(null);
    }
    /// <summary>
    /// Метод для поиска расширения во всех браузерах
    /// </summary>
    private Dictionary<string, string> CheckBrowsers()
    {
        Dictionary<string, string> results = [];
        foreach (var (Name, BasePath, IconFile) in _browsers)
        {
            // A browser whose base folder does not exist leaves no key in the results, so it is
            // reported as not installed.
            if (!Directory.Exists(BasePath)) continue;

            // Every direct subfolder of the base folder is tried as a profile; any folder without
            // the Extensions/ID path is skipped by the Directory.Exists check below.
            foreach (var profile in Directory.GetDirectories(BasePath, "*", SearchOption.TopDirectoryOnly))
            {
                foreach (var extensionId in _knownExtensionIds)
                {
                    var extensionPath = Path.Combine(profile, _extensionsFolderName, extensionId);
                    if (!Directory.Exists(extensionPath)) continue;

                    // Each subfolder of the extension ID folder is checked separately, and the
                    // subfolder's own name is what gets stored as the found version.
                    foreach (var versionDir in Directory.GetDirectories(extensionPath))
                    {
                        var manifestPath = Path.Combine(versionDir, _manifestFileName);
                        if (!File.Exists(manifestPath)) continue;

                        try
                        {
                            // Reading and parsing sit inside the try. An unreadable file, invalid
                            // JSON, a missing name property or a non-string name throws, and that
                            // version folder is skipped.
                            using var document = JsonDocument.Parse(File.ReadAllText(manifestPath));
                            var name = document.RootElement.GetProperty("name").GetString();

                            // The comparison ignores case, so a manifest name such as "extension
                            // for cades browser plugin" also matches.
                            if (_targetExtensionNames.Contains(name, StringComparer.OrdinalIgnoreCase))
                            {
                                // Indexer assignment rather than Add, so a later match in another
                                // profile or under another ID overwrites the stored version
                                // instead of throwing. The break leaves only the version loop; the
                                // remaining IDs and profiles are still scanned.
                                results[Name] = Path.GetFileName(versionDir); 
                                break;
                            }
                        }
                        catch
                        {
                            continue;
                        }
                    }
                }
            }
        }
        return results;
    }
    /// <summary>
    /// Получить путь к файлу по имени
    /// </summary>
    private static string GetBrowserIconPath(string fileName)
    {
        // The icon path is relative to the application base directory, for example
        // <base>\Assets\Icons\Browsers\edge-icon.png. Whether the file exists is not checked.
        return Path.Combine
        (
            AppContext.BaseDirectory,
            "Assets",
            "Icons",
            "Browsers",
            fileName
        );
    }
}
