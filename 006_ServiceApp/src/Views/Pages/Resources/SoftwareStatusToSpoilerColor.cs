/*
 * Colors a spoiler background from a Software item's effective status and the current application
 * theme. GetCommonSoftwareStatus folds the extension statuses into one value, and Convert maps it
 * to one of six static brushes or to transparent. Unlike the badge converter, unmatched cases give
 * Brushes.Transparent instead of a success color.
 */
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Wpf.Ui.Appearance;

namespace ServiceApp.Views.Pages.Resources;

public class SoftwareStatusToSpoilerColor : IValueConverter
{
    private static readonly SolidColorBrush _lightErrorBrush = new((Color)ColorConverter.ConvertFromString("#FFEBEE")); // red
    private static readonly SolidColorBrush _lightWarningBrush = new((Color)ColorConverter.ConvertFromString("#FFF8E1")); // yellow
    private static readonly SolidColorBrush _lightSuccessBrush = new((Color)ColorConverter.ConvertFromString("#E8F5E9")); // green
    private static readonly SolidColorBrush _darkErrorBrush = new((Color)ColorConverter.ConvertFromString("#4A1E21")); // red
    private static readonly SolidColorBrush _darkWarningBrush = new((Color)ColorConverter.ConvertFromString("#473A17")); // yellow
    private static readonly SolidColorBrush _darkSuccessBrush = new((Color)ColorConverter.ConvertFromString("#1E3A24")); // green

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-Software values return Binding.DoNothing, so the target keeps its existing brush.
        if (value is not Software software)
        {
            return Binding.DoNothing;
        }

        var commonStatus = GetCommonSoftwareStatus(software);
        var appTheme = ApplicationThemeManager.GetAppTheme();

        // Stopped is mapped only in the Light branch, where it gets the success brush. In Dark, a
        // Stopped status, a null status and any other unlisted status fall through to Transparent,
        // as do themes other than Dark and Light.
        return appTheme switch
        {
            ApplicationTheme.Dark => commonStatus switch
            {
                SoftwareStatus.NotInstalled => _darkErrorBrush,
                SoftwareStatus.Warning => _darkWarningBrush,
                SoftwareStatus.Success => _darkSuccessBrush,
                _ => Brushes.Transparent
            },
            ApplicationTheme.Light => commonStatus switch
            {
                SoftwareStatus.NotInstalled => _lightErrorBrush,
                SoftwareStatus.Warning => _lightWarningBrush,
                SoftwareStatus.Success => _lightSuccessBrush,
                SoftwareStatus.Stopped => _lightSuccessBrush,
                _ => Brushes.Transparent
            },
            _ => Brushes.Transparent
        };
    }

    /// <summary>
    /// Precedence runs: own NotInstalled, then any NotInstalled extension, then any Warning
    /// extension, then the own status. Example: Status Stopped with one extension in Warning
    /// returns Warning, while Stopped with all extensions in Success returns Stopped.
    /// </summary>
    private static SoftwareStatus? GetCommonSoftwareStatus(Software software)
    {
        if (software.Status == SoftwareStatus.NotInstalled)
        {
            return SoftwareStatus.NotInstalled;
        }

        // A null or empty extension list leaves the item's own status unchanged.
        if (software.SoftwareExtensions == null ||
            !software.SoftwareExtensions.Any())
        {
            return software.Status;
        }

        if (software.SoftwareExtensions.Any(x => x?.Status == SoftwareStatus.NotInstalled))
        {
            return SoftwareStatus.NotInstalled;
        }

        if (software.SoftwareExtensions.Any(x => x?.Status == SoftwareStatus.Warning))
        {
            return SoftwareStatus.Warning;
        }

        return software.Status;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
