/*
 * Shows the install element only when the bound value is a SoftwareStatus equal to NotInstalled,
 * and collapses it for every other status.
 */
using ServiceApp.Models.Enums;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ServiceApp.Views.Pages.Resources;

public class SoftwareStatusToInstallVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Non-status values, including null, give Hidden rather than Collapsed, so the element
        // keeps its layout space while invisible.
        if(!(value is SoftwareStatus))
        {
            return Visibility.Hidden;
        }

        SoftwareStatus status = (SoftwareStatus)value;
        return status switch
        {
            SoftwareStatus.Success => Visibility.Collapsed,
            SoftwareStatus.NotInstalled => Visibility.Visible,
            SoftwareStatus.Warning => Visibility.Collapsed,
            _ => Visibility.Collapsed,
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
