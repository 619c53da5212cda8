/*
 * Chooses a foreground brush for status text from a Software item's effective status and the
 * current theme. A "static" parameter makes the status ignore extensions. Unlike the background
 * converters, each call builds a new SolidColorBrush from a color string instead of reusing shared
 * instances.
 */
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using Wpf.Ui.Appearance;

namespace ServiceApp.Views.Pages.Resources;

public class SoftwareStatusToTextColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // For a non-Software value the status is null, so the result is the fallback brush of the
        // current theme rather than Binding.DoNothing.
        var effectiveStatus = ResolveEffectiveStatus(value, parameter as string);
        var appTheme = ApplicationThemeManager.GetAppTheme();

        // Themes are matched with when guards. A theme that is neither Dark nor Light gets the
        // same color string as the light success case.
        return appTheme switch
        {
            var theme when theme.Equals(ApplicationTheme.Dark) => effectiveStatus switch
            {
                SoftwareStatus.NotInstalled => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E07E75")),
                SoftwareStatus.Warning => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C0A770")),
                SoftwareStatus.Success => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#91C6A1")),
                _ => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#91C6A1"))
            },
            var theme when theme.Equals(ApplicationTheme.Light) => effectiveStatus switch
            {
                SoftwareStatus.NotInstalled => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#b71c1c")),
                SoftwareStatus.Warning => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8C6D1F")),
                SoftwareStatus.Success => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#256029")),
                _ => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#256029"))
            },
            _ => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#256029")),
        };
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Precedence runs: own NotInstalled first, then the exact, case-sensitive "static" parameter
    /// returns the own status, then any NotInstalled extension, then any Warning extension, then
    /// the own status. Example: Status Success with no parameter and extensions [null,
    /// NotInstalled] gives NotInstalled, and x?. skips the null entry.
    /// </summary>
    private static SoftwareStatus? ResolveEffectiveStatus(object value, string parameter)
    {
        if (value is Software software)
        {
            if (software.Status.Equals(SoftwareStatus.NotInstalled))
            {
                return SoftwareStatus.NotInstalled;
            }

            if (!string.IsNullOrEmpty(parameter) &&
                parameter.Equals("static"))
            {
                return software.Status;
            }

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

        return default;
    }

    /// <summary>
    /// This is the IValueConverter member; it returns Binding.DoNothing, so nothing is written back
    /// to the source.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
