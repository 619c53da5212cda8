/*
 * Checks the Plugins subfolder of an iikoFront folder for the online marking verification plugin
 * or the alcohol marking plugin. A plugin counts as found when a subfolder's name contains the
 * pattern and that subfolder holds a .dll whose name also contains it. Finding either plugin turns
 * the default Success record into a Warning that offers DeleteExtensions.
 */
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using System.Text.RegularExpressions;
using System.IO;
using System.Threading.Tasks;
using System;

namespace ServiceApp.Services.SoftwareServices.Checkers;

/// <summary>
/// Класс для проверки, установлены ли в iikoFront плагины для работы с маркировкой
/// </summary>
public class IikoMarkingPluginsChecker : ISoftwareChecker
{
    private IAppConfigRepository _appConfigRepository;

    public IikoMarkingPluginsChecker(IAppConfigRepository appConfigRepository)
    {
        _appConfigRepository = appConfigRepository;
    }
    /// <summary>
    /// Uses the saved path, loaded afresh for each check.
    /// </summary>
    public async Task<Models.Software> Check()
    {
        return await Check(_appConfigRepository.Load().SoftwareConfig.IikoFrontPath);
    }

    public async Task<Models.Software> Check(string customPath)
    {
        return await Task.Run(() =>
        {
            // The default record means nothing was found. It is also returned for an empty path or
            // a missing Plugins folder, so absence reads as Success.
            var result = new Models.Software
            {
                Name = "iiko Plugin",
                IsExtension = true,
                Description = "Плагины iiko не обнаружены.",
                AvailableActions = SoftwareAction.None,
                Status = SoftwareStatus.Success,
                Type = SoftwareType.MarkingVerificationPlugin,
                Class = SoftwareClass.Software,
            };
            if (string.IsNullOrEmpty(customPath))
                return result;

            var pluginsPath = Path.Combine(customPath, "Plugins");

            if (!Directory.Exists(pluginsPath))
                return result;

            // The patterns are plain text matched anywhere in the name, ignoring case. For
            // example, a folder named XOnlineMarkingVerificationPlugin_v2 and a file
            // onlinemarkingverificationplugin.dll both match.
            var regex = new Regex("OnlineMarkingVerificationPlugin", RegexOptions.IgnoreCase);
            var regexAlco = new Regex("AlcoholMarkingPlugin", RegexOptions.IgnoreCase);
            var hasMatchingFiles = false;

            foreach (var dir in Directory.GetDirectories(pluginsPath))
            {
                var dirName = Path.GetFileName(dir);

                if (regex.IsMatch(dirName))
                {
                    // Only the top level of a matching folder is searched for .dll files.
                    var dllFiles = Directory.GetFiles(dir, "*.dll");
                    foreach (var dllFile in dllFiles)
                    {
                        var fileName = Path.GetFileName(dllFile);
                        if (regex.IsMatch(fileName))
                        {
                            hasMatchingFiles = true;
                            break;
                        }
                    }
                }

                // This is tested independently of the first pattern, so a folder matching both
                // names is checked for both kinds of dll.
                if (regexAlco.IsMatch(dirName))
                {
                    var dllFiles = Directory.GetFiles(dir, "*.dll");
                    foreach (var dllFile in dllFiles)
                    {
                        var fileName = Path.GetFileName(dllFile);
                        if (regexAlco.IsMatch(fileName))
                        {
                            hasMatchingFiles = true;
                            break;
                        }
                    }
                }

                // Scanning stops at the first folder that produced a match; one hit is enough.
                if (hasMatchingFiles)
                    break;
            }

            if (hasMatchingFiles)
            {
                // Finding a match changes three fields of the default record.
                result.Description = "Требуется удаление, если используется плагин Privorio для маркировки.";
                result.Status = SoftwareStatus.Warning;
                result.AvailableActions = SoftwareAction.DeleteExtensions;
            }
            
            return result;
        });
    }
}
