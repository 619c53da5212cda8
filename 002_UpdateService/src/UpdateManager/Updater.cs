/*
 * Finds, downloads and installs either the newest or a chosen release of a plugin library from a
 * CDN repository. Both public install paths first run MakeBaseUrl, which reads repository.json,
 * picks the plugin and license and fills ApplicationName, License and ApplicationCurrentVersion on
 * applicationInfo. They then read <plugin>/<license>/releases.json, choose an Assembling and hand
 * it to UpdateLib. UpdateLib saves the current configuration, moves the old files aside, unpacks
 * the download, carries the configuration into it and moves it into place, putting the old files
 * back on failure. All network calls go through ServerRequest, and every step logs to one shared
 * file.
 */
using System.Collections;
using System.IO.Compression;
using Newtonsoft.Json;
using UpdateService.Exceptions;
using UpdateService.Interfaces;
using UpdateService.Logger.Implementations;
using UpdateService.Logger.Models.Enums;
using UpdateService.Models;
using UpdateService.Models.DTOs;
using UpdateService.Models.Enums;
using UpdateService.UpdateManager.Helper;
using FileSystem = UpdateService.UpdateManager.Helper.FileSystem;

namespace UpdateService.UpdateManager;

public class Updater : IUpdater
{
    /// <summary>
    /// Static, so every Updater instance writes to the same log file.
    /// </summary>
    private static readonly Log Log = new("UpdateServiceLog.log");

    /// <summary>
    /// Sends a GET for endPoint relative to baseUrl with a new HttpClient per call and deserializes
    /// a successful body into T. A non-success status does not throw: the method returns default,
    /// null for reference types, which callers treat as nothing received. Any exception, including
    /// a failed deserialization, is logged and rethrown as a ServerException with ServerError.
    /// </summary>
    private async Task<T> ServerRequest<T>(string baseUrl, string endPoint)
    {
        string responseString = string.Empty;
        HttpResponseMessage httpResponse;
        try
        {
            using var client = new HttpClient();
            client.BaseAddress = new Uri(baseUrl);

            Log.LogData("Starting update service request", LogStatus.Info);
            Log.LogData($"----- {HttpMethod.Get} REQUEST [{client.BaseAddress}{endPoint}] -----", LogStatus.Info);
            Log.LogData("----- HEADERS -----", LogStatus.Info);
            // Only the first value of each default header is logged.
            foreach (KeyValuePair<string, IEnumerable<string>> header in client.DefaultRequestHeaders)
            {
                Log.LogData(header.Key + ": " + header.Value.First(), LogStatus.Info);
            }

            using var request = new HttpRequestMessage(HttpMethod.Get, endPoint);
            httpResponse = await client.SendAsync(request);
            responseString = await httpResponse.Content.ReadAsStringAsync();

            if (httpResponse.IsSuccessStatusCode)
            {
                Log.LogData($"Request completed successfully: {httpResponse.StatusCode}", LogStatus.Info);
                Log.LogData("----- RESPONSE -----", LogStatus.Info);
                Log.LogData("----- BODY -----", LogStatus.Info);
                Log.LogData(responseString, LogStatus.Info);

                return JsonConvert.DeserializeObject<T>(responseString)!;
            }
        }
        catch (Exception e)
        {
            var message = $"Error while getting updates from server {e}";
            Log.LogData(message, LogStatus.Error);
            throw new ServerException(message, ResponseStatus.ServerError, e);
        }

        return default!;
    }

    public async Task<Repository> GetRepository(string baseUrl)
    {
        return await ServerRequest<Repository>(baseUrl, "repository.json");
    }

    /// <summary>
    /// Генерируем коненчый URL для доступа к лицензированному сервису на CDN платформе
    /// </summary>
    /// <param name="applicationInfo">Информация о приложении в котором установлен UpdateManager</param>
    /// <returns>BaseUrl</returns>
    /// <exception cref="UpdaterException">AssemblyId of library could not be found/license could not be found/can't find plugin on CDN-platform</exception>
    private async Task<string> MakeBaseUrl(ApplicationInfo applicationInfo)
    {
        // A null repository means the server answered with a non-success status, since
        // ServerRequest returns null then instead of throwing.
        Repository repository = await GetRepository(applicationInfo.BaseUrl) ?? throw new ServerException(
            "Repository could not be received from server",
            ResponseStatus.ServerError,
            new InvalidOperationException("Repository could not be received from server"));

        var licenseId = FileSystem.GetLicenseFromManifest(applicationInfo.PathToApplicationFolder, Log);
        var assemblyId = FileSystem.GetLibraryAssemblyId(applicationInfo, Log);
        // A LibraryAssemblyId set on applicationInfo wins over the one read from the library; only
        // when none is set must the read id exist.
        assemblyId = string.IsNullOrWhiteSpace(applicationInfo.LibraryAssemblyId)
            ? assemblyId ?? throw new UpdaterException("AssemblyId of library could not be found",
                ResponseStatus.AssemblyIdNotFound,
                new InvalidOperationException("AssemblyId of library could not be found"))
            : applicationInfo.LibraryAssemblyId;

        Plugin plugin = repository.Plugins.FirstOrDefault(x => x.Id.Equals(assemblyId)) ?? throw new UpdaterException(
            "Can't find plugin on CDN-platform",
            ResponseStatus.PluginsNotFoundOnCdn,
            new InvalidOperationException("Can't find plugin on CDN-platform"));

        // Repository license ids are strings and are parsed as integers to compare with the id
        // read from the manifest; a non-numeric id makes int.Parse throw.
        License? license = plugin.Licenses.FirstOrDefault(x => int.Parse(x.Id).Equals(licenseId));
        // A License set on applicationInfo is used directly as the path segment without the
        // repository lookup; the chosen path is written back so later calls reuse it.
        license = string.IsNullOrWhiteSpace(applicationInfo.License)
            ? license ?? throw new UpdaterException("License could not be found",
                ResponseStatus.LicenceIdNotFound,
                new InvalidOperationException("License could not be found"))
            : new License { Path = applicationInfo.License };
        applicationInfo.License = license.Path;

        // ApplicationName becomes the plugin name before GetCurrentAppVersion runs, and
        // ConfigManager later builds file names from it, so MakeBaseUrl must run before UpdateLib.
        applicationInfo.ApplicationName = plugin.Name;
        applicationInfo.ApplicationCurrentVersion =
            FileSystem.GetCurrentAppVersion(applicationInfo, Log);

        // Relative to BaseUrl, e.g. plugin MyLib with license path pro gives MyLib/pro, under
        // which releases.json and the archives are requested.
        return plugin.Name + "/" + license.Path;
    }

    /// <summary>
    /// The configuration is read from the application folder before busy files are moved aside, and
    /// written into the extracted copy before that copy replaces the old files, so current settings
    /// survive the update. Returns true or throws.
    /// </summary>
    private async Task<bool> UpdateLib(ApplicationInfo applicationInfo, string endPoint, Assembling assembling)
    {
        string swapPath = string.Empty;
        try
        {
            var configManager = new ConfigManager(applicationInfo);
            var config = configManager.GetConfig();

            swapPath = FileSystem.MoveBusyFilesToSubDirectory(applicationInfo, Log);

            var path = await FileSystem.DownloadFile(applicationInfo, endPoint, assembling, Log);
            var tempPath = FileSystem.ExtractArchive(applicationInfo, path, Log);

            configManager.WriteToConfig(config, tempPath);
            FileSystem.MoveToApplicationPath(tempPath, applicationInfo, Log);
        }
        catch (Exception e)
        {
            // Inner UpdaterExceptions are reported as ServerError and everything else, such as IO
            // errors, as FileManagementError.
            ResponseStatus status = e is UpdaterException
                ? ResponseStatus.ServerError
                : ResponseStatus.FileManagementError;
            var message = $"Error while updating file {applicationInfo.ApplicationName}, {e}";
            Log.LogData(message, LogStatus.Error);
            // Restores the moved files; swapPath is still empty if the failure came before
            // MoveBusyFilesToSubDirectory returned.
            FileSystem.SendPluginFilesBack(swapPath, applicationInfo.PathToApplicationFolder);
            throw new UpdaterException(message, status, e);
        }

        return true;
    }

    public async Task<Release> GetVersions(ApplicationInfo applicationInfo, string endPoint)
    {
        try
        {
            return await ServerRequest<Release>(applicationInfo.BaseUrl, endPoint);
        }
        catch (Exception e)
        {
            // The inner status is kept only for an UpdaterException; any other exception type is
            // reported as FileManagementError.
            var status = e is UpdaterException ex ? ex.Status : ResponseStatus.FileManagementError;
            var message = $"Error while get versions of {applicationInfo.ApplicationName}, {e}";
            Log.LogData(message, LogStatus.Error);

            throw new UpdaterException(message, status, e);
        }
    }


    public async Task<Response<Assembling>> InstallCurrentVersion(ApplicationInfo applicationInfo, Version version)
    {
        Release releases = new();

        // Called outside the try block, so repository, assembly-id and license failures propagate
        // as thrown rather than being rewrapped below.
        var endPoint = await MakeBaseUrl(applicationInfo);

        try
        {
            var releaseEndPoint = endPoint + "/releases.json";
            releases = await GetVersions(applicationInfo, releaseEndPoint) ?? new Release();
            if (releases.Assemblies != null && releases.Assemblies.Any())
            {
                // Matches by Version equality, so "1.2" matches Version 1.2 but not 1.2.0, because
                // a missing build number differs from 0.
                Assembling? currentVersion = releases.Assemblies
                    .FirstOrDefault(x => new Version(x.Version).Equals(version));

                if (currentVersion is not null)
                {
                    Log.LogData($"Updating library {applicationInfo.ApplicationName} to version {version} from {applicationInfo.ApplicationCurrentVersion}",
                        LogStatus.Info);

                    await UpdateLib(applicationInfo, $"{endPoint}/{currentVersion.File}", currentVersion);

                    return new Response<Assembling>
                    {
                        Data = currentVersion,
                        Status = ResponseStatus.Success,
                        Message = "Update completed",
                        IsNeedToRestartApp = true
                    };
                }
            }
        }
        catch (Exception e)
        {
            var status = e is UpdaterException ex ? ex.Status : ResponseStatus.FileManagementError;
            var message = $"Error while updating file {applicationInfo.ApplicationName}, {e}";
            Log.LogData(message, LogStatus.Error);
            throw new UpdaterException(message, status, e);
        }

        // Reached when releases.json is empty or lists no assembly equal to version; the caller
        // gets UnknownError and no restart request.
        return new Response<Assembling>
        {
            Data = releases.Assemblies?.FirstOrDefault(x => new Version(x.Version).Equals(version)) ?? new Assembling(),
            Status = ResponseStatus.UnknownError,
            Message = "Update not completed",
            IsNeedToRestartApp = false
        };
    }

    /// <summary>
    /// Проверяет наличие обновлений для приложения удаленного на сервере и производит обновление
    /// </summary>
    /// <param name="applicationInfo">Текущая информация о приложении</param>
    /// <returns>Обновленное Приложение или Исключительную ситуацию</returns>
    public async Task<Response<Assembling>> CheckForUpdates(ApplicationInfo applicationInfo)
    {
        Release releases = new();

        try
        {
            var endPoint = await MakeBaseUrl(applicationInfo);

            // Получаем список доступных сборок библиотеки
            var releaseEndPoint = endPoint + "/releases.json";
            releases = await GetVersions(applicationInfo, releaseEndPoint) ?? new Release();
            if (releases.Assemblies != null && releases.Assemblies.Any())
            {
                // Keeps releases whose MinimalSupportedVersion is at most MainAppVersion, a
                // missing minimum counting as 0.0.0, then sorts newest first. With MainAppVersion
                // 2.0, a release 1.5 needing 1.0 stays and a release 3.0 needing 2.5 is dropped,
                // so 1.5 becomes the last available version.
                List<Assembling> newVersions = releases.Assemblies
                    .Where(x => applicationInfo.MainAppVersion >= new Version(x.MinimalSupportedVersion ?? "0.0.0"))
                    .OrderByDescending(x => new Version(x.Version ?? "0.0.0")).ToList();

                // When no release qualifies this becomes 0.0.0, which is not greater than a known
                // installed version, so no update runs.
                applicationInfo.ApplicationLastAvailableVersion =
                    new Version(newVersions.FirstOrDefault()?.Version ?? "0.0.0");
                Log.LogData(
                    $"There are releases on platform for library {applicationInfo.ApplicationName}. Last available version: {applicationInfo.ApplicationLastAvailableVersion}",
                    LogStatus.Info);

                // Проверяем доступность последней версии
                if (applicationInfo.ApplicationLastAvailableVersion > applicationInfo.ApplicationCurrentVersion)
                {
                    Log.LogData(
                        $"Updating library {applicationInfo.ApplicationName} to version {applicationInfo.ApplicationLastAvailableVersion} from {applicationInfo.ApplicationCurrentVersion}",
                        LogStatus.Info);

                    // Only the newest qualifying release is installed; intermediate versions are
                    // not applied one by one.
                    await UpdateLib(applicationInfo, $"{endPoint}/{newVersions.FirstOrDefault()?.File}",
                        newVersions.FirstOrDefault() ?? new Assembling());

                    return new Response<Assembling>
                    {
                        Data = newVersions.FirstOrDefault(),
                        Status = ResponseStatus.Success,
                        Message = "Update completed",
                        IsNeedToRestartApp = true
                    };
                }
            }
        }
        catch (Exception e)
        {
            var status = e is UpdaterException ex ? ex.Status : ResponseStatus.FileManagementError;
            var message = $"Error while checking for updates {applicationInfo.ApplicationName}, {e}";
            Log.LogData(message, LogStatus.Error);
            throw new UpdaterException(message, status, e);
        }


        // Also returned when the installed version is already the newest, so UnknownError here
        // does not by itself mean a failure.
        return new Response<Assembling>
        {
            Data = new Assembling(),
            Status = ResponseStatus.UnknownError,
            Message = "Update not completed",
            IsNeedToRestartApp = false
        };
    }
}
