/*
 * Returns a text brush for the status keyword passed as the converter parameter, based on the
 * application theme read at the time of the call. The bound value is ignored, and each call
 * creates a new brush.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

using Wpf.Ui.Appearance;

namespace ServiceApp.Views.Pages.Resources
{
    public class ThemeToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            ApplicationTheme theme = ApplicationThemeManager.GetAppTheme();

            SolidColorBrush color;

            if (theme.Equals(ApplicationTheme.Light))
            {
                // Light theme: Error, Warning and Success each get their own brush, and any other
                // parameter, including null, gets the Success colour.
                color = parameter switch
                {
                    "Error" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#B71C1C")),
                    "Warning" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#8C6D1F")),
                    "Success" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#256029")),
                    _ => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#256029")),
                };
            }
            else if (theme.Equals(ApplicationTheme.Dark))
            {
                // Dark theme: an unmatched parameter gets a colour different from Success, unlike
                // in the light branch.
                color = parameter switch
                {
                    "Error" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E07E75")),
                    "Warning" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C0A770")),
                    "Success" => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#91C6A1")),
                    _ => new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2D4B3F")),
                };
            }
            else
            {
                // Any theme other than Light or Dark ignores the parameter and uses the light
                // theme's Success colour.
                color = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#256029"));
            }

            return color;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: returning Binding.DoNothing leaves the source value untouched.
            return Binding.DoNothing;
        }
    }
}
