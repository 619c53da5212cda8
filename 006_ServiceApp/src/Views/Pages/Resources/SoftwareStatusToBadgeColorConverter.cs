/*
 * Picks a badge background brush by combining a Software item's own status with its extensions'
 * statuses, then mapping the result onto a palette chosen by the current application theme.
 * Convert reads the theme, and ResolveEffectiveStatus does the combining. The brushes are static,
 * so every binding shares the same instances, and the conversion runs one way only.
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

public class SoftwareStatusToBadgeColorConverter : IValueConverter
{
    private static readonly SolidColorBrush _lightErrorBrush = new((Color)ColorConverter.ConvertFromString("#FDECEA")); // red
    private static readonly SolidColorBrush _lightWarningBrush = new((Color)ColorConverter.ConvertFromString("#FFF8E1")); // yellow
    private static readonly SolidColorBrush _lightSuccessBrush = new((Color)ColorConverter.ConvertFromString("#E6F4EA")); // green

    private static readonly SolidColorBrush _darkErrorBrush = new((Color)ColorConverter.ConvertFromString("#5D2E34")); // red
    private static readonly SolidColorBrush _darkWarningBrush = new((Color)ColorConverter.ConvertFromString("#3C332C")); // yellow
    private static readonly SolidColorBrush _darkSuccessBrush = new((Color)ColorConverter.ConvertFromString("#2D4B3F")); // green

    /// <summary>
    /// The fallbacks reuse the success color strings, so a null or unlisted status renders the same
    /// as success.
    /// </summary>
    private static readonly SolidColorBrush _defaultLightBrush = new((Color)ColorConverter.ConvertFromString("#E6F4EA")); // green
    private static readonly SolidColorBrush _defaultDarkBrush = new((Color)ColorConverter.ConvertFromString("#2D4B3F")); // green

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Anything other than a Software, including null, yields Binding.DoNothing, which leaves
        // the target property at its current value.
        if (value is not Software software)
        {
            return Binding.DoNothing;
        }

        var effectiveStatus = ResolveEffectiveStatus(software);
        // The theme is read on every call, so the brush matches the theme in force when the
        // binding last evaluated. Themes other than Dark and Light fall back to the light default.
        var appTheme = ApplicationThemeManager.GetAppTheme();

        return appTheme switch
        {
            ApplicationTheme.Dark => effectiveStatus switch
            {
                SoftwareStatus.NotInstalled => _darkErrorBrush,
                SoftwareStatus.Warning => _darkWarningBrush,
                SoftwareStatus.Success => _darkSuccessBrush,
                _ => _defaultDarkBrush
            },
            ApplicationTheme.Light => effectiveStatus switch
            {
                SoftwareStatus.NotInstalled => _lightErrorBrush,
                SoftwareStatus.Warning => _lightWarningBrush,
                SoftwareStatus.Success => _lightSuccessBrush,
                _ => _defaultLightBrush
            },
            _ => _defaultLightBrush
        };
    }

    /// <summary>
    /// Precedence runs: the item's own NotInstalled, then any NotInstalled extension, then any
    /// Warning extension, otherwise the item's own status. Example: Status Success with extensions
    /// [Success, Warning] returns Warning, while Status NotInstalled returns NotInstalled whatever
    /// the extensions hold.
    /// </summary>
    private static SoftwareStatus? ResolveEffectiveStatus(Software software)
    {
        if (software.Status.Equals(SoftwareStatus.NotInstalled))
        {
            return SoftwareStatus.NotInstalled;
        }

        // A null or empty extension list leaves the item's own status in place, and the x?. checks
        // below skip null entries inside the list.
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
