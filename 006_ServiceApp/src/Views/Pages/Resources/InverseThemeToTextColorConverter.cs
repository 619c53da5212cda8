/*
 * Produces a SolidColorBrush for a status label from the current application theme and a string
 * parameter. Dark and Light each have their own Error, Warning and Success colours plus a
 * fallback, and every other theme gets one fixed colour. Conversion back is disabled.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace ServiceApp.Views.Pages.Resources;

/// <summary>
/// Конвертер цвета текста, зависит от темы
/// </summary>
public class InverseThemeToTextColorConverter : IValueConverter
{
    /// <summary>
    /// Конвертирует метку в цвет текста
    /// Проверка темы, для близкого к нативному отображению значения.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The bound value is never read, so the brush depends only on the theme read here and on
        // the parameter.
        var currentTheme = Wpf.Ui.Appearance.ApplicationThemeManager.GetAppTheme();

        if (currentTheme.Equals(Wpf.Ui.Appearance.ApplicationTheme.Dark))
        {
            if (parameter is string param)
            {
                switch (param)
                {
                    case "Error":
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#66343B")); // тёмно-красный
                    case "Warning":
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#473C34")); // тёмно-оранжевый
                    case "Success":
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#315245")); // тёмно-зелёный
                }
            }
            // Reached under the dark theme when the parameter is missing, is not a string, or is
            // not one of the three names.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#307335")); // зелёный
        }
        else if (currentTheme.Equals(Wpf.Ui.Appearance.ApplicationTheme.Light))
        {
            if (parameter is string param)
            {
                switch (param)
                {
                    case "Error":
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F9D7D9")); // светло-красный
                    case "Warning":
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF3C9")); // светло-оранжевый
                    case "Success":
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0F0E4")); // светло-зелёный
                }
            }
            // The light fallback reuses the Success colour, so an unknown parameter looks like
            // success.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E0F0E4")); // светло-зелёный
        }
        else
        {
            // The parameter is not checked here, so every label gets the same brush under any
            // theme other than Dark or Light.
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString("#307335")); // высококонтрастная и прочие темы
        }
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Binding.DoNothing leaves the source unchanged, so the converter works in one direction
        // only.
        return Binding.DoNothing;
    }
}
