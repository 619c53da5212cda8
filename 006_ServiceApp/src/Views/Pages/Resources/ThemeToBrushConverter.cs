/*
 * Returns a status-style background brush chosen by the ConverterParameter and the current theme,
 * ignoring the bound value entirely. Its color strings match those of
 * SoftwareStatusToBadgeColorConverter, but it builds a new brush on every call.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Wpf.Ui.Appearance;

namespace ServiceApp.Views.Pages.Resources;

public class ThemeToBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var appTheme = ApplicationThemeManager.GetAppTheme();

        // Only the exact strings "Error", "Warning" and "Success" match. Any other parameter, or
        // one that is not a string, gets that theme's success color string. A theme other than
        // Light or Dark gets the light success string.
        return appTheme switch
        {
            var theme when theme.Equals(ApplicationTheme.Light) => (parameter as string) switch
            {
                "Error" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FDECEA")),
                "Warning" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF8E1")),
                "Success" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E6F4EA")),
                _ => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E6F4EA"))
            },
            var theme when theme.Equals(ApplicationTheme.Dark) => (parameter as string) switch
            {
                "Error" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5D2E34")),
                "Warning" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#3C332C")),
                "Success" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2D4B3F")),
                _ => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2D4B3F"))
            },
            _ => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E6F4EA")),
        };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Throws, so this converter supports only one-way bindings.
        throw new NotSupportedException();
    }
}
