/*
 * Detects the Saby Center desktop application by searching the Uninstall registry keys under HKLM
 * for a DisplayName equal to the target name, ignoring case. CheckRegistryRecursive opens each
 * base path in the registry view chosen from App.Is64BitOperatingSystem and passes it to
 * CheckSubKeys. CheckSubKeys tests the key itself, then descends depth-first into every subkey and
 * stops at the first match.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using ServiceApp.Interfaces;
using ServiceApp.Models;
using ServiceApp.Models.Enums;

namespace ServiceApp.Services.SoftwareServices.Checkers;

/// <summary>
/// Класс для проверки десктопного приложения Saby
/// </summary>
public class SabyPluginChecker : ISoftwareChecker
{
    /// <summary>
    /// Both paths are opened in the same view; with the 64-bit view, the WOW6432Node path reaches
    /// 32-bit entries and the plain path reaches native ones.
    /// </summary>
    private string[] BaseRegistryPath = 
    [
        @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"
    ];

    /// <summary>
    /// Полное наименование для поиска
    /// </summary>
    private const string TargetDisplayName = "Saby Center";

    public async Task<ServiceApp.Models.Software> Check()
    {
        return await Task.Run(() =>
        {
            var isInstalled = CheckRegistryRecursive();

            return new ServiceApp.Models.Software
            {
                Type = SoftwareType.SabyPlugin,
                Class = SoftwareClass.Software,
                Name = "Saby",
                Description = "Десктопное приложение",
                Status = isInstalled ? SoftwareStatus.Success : SoftwareStatus.NotInstalled,
                AvailableActions = isInstalled ? SoftwareAction.None : SoftwareAction.Install,
                InstallationIsPossible = false,
            };
        });
    }

    public Task<ServiceApp.Models.Software> Check(string customPath)
    {
        // No custom location applies here; the result is a completed task with null.
        return Task.FromResult<ServiceApp.Models.Software>(null);
    }

    /// <summary>
    /// Метод для поиска подраздела среди разделов в реестре
    /// </summary>
    private bool CheckRegistryRecursive()
    {
        var isFound = false;
        try
        {
            foreach (var baseRegistry in BaseRegistryPath)
            {
                var view = App.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                using var subKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view)
                    .OpenSubKey(baseRegistry);
               
                if (subKey == null) continue;

                // isFound is overwritten for each path, so a miss in the first path does not block
                // the second.
                isFound = CheckSubKeys(subKey);
                if (isFound)
                {
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception here, such as denied access, reports the application as not installed.
            return false;
        }
        return isFound;
    }
    /// <summary>
    /// Метод для рекурсивного поиска в ключах DisplayName нужного имени software
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    private bool CheckSubKeys(RegistryKey key)
    {
        try
        {
            // The as cast gives null for a missing or non-string value, which the empty check
            // treats as no match.
            var displayName = key.GetValue("DisplayName") as string;
             
            if (!string.IsNullOrEmpty(displayName) && displayName.Equals(TargetDisplayName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // The search is recursive with no depth limit, so it walks the whole tree under each
            // Uninstall key until a match is found.
            foreach (var subKeyName in key.GetSubKeyNames())
            {
                using var subKey = key.OpenSubKey(subKeyName);
               
                if (subKey != null && CheckSubKeys(subKey))
                {
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
        }
        // Reached when neither this key nor any descendant matched, or when reading this key
        // threw. A failing branch therefore just returns false, and its parent goes on to the next
        // subkey.
        return false;
    }
}
