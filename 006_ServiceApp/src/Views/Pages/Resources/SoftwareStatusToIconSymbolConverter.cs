/*
 * Maps a Software item's effective status to an icon symbol, using the same precedence as the
 * badge converter. A "static" parameter makes it ignore extensions, and any unresolved status
 * shows the checkmark.
 */
using ServiceApp.Models;
using ServiceApp.Models.Enums;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace ServiceApp.Views.Pages.Resources;

public class SoftwareStatusToIconSymbolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A ConverterParameter that is not a string becomes null, which behaves like no parameter.
        var effectiveStatus = ResolveEffectiveStatus(value, parameter as string);

        return effectiveStatus switch
        {
            SoftwareStatus.NotInstalled => SymbolRegular.Warning24,
            SoftwareStatus.Warning => SymbolRegular.AlertUrgent24,
            SoftwareStatus.Success => SymbolRegular.CheckmarkCircle24,
            _ => SymbolRegular.CheckmarkCircle24
        };
    }

    /// <summary>
    /// Throws, so bindings using this converter must be one-way.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Returns null for any value that is not a Software, and the discard arm in Convert turns that
    /// into CheckmarkCircle24.
    /// </summary>
    private static SoftwareStatus? ResolveEffectiveStatus(object value, string parameter)
    {
        if (value is Software software)
        {
            if (software.Status.Equals(SoftwareStatus.NotInstalled))
            {
                return SoftwareStatus.NotInstalled;
            }

            // The comparison is exact and case-sensitive, so only "static" applies. It runs after
            // the NotInstalled test, so a not-installed item still reports NotInstalled.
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
}
