/*
 * Maps an ApplicationTheme value to true when it equals the theme named by the binding parameter,
 * and maps back to that named theme, so an option control can be bound to the current theme.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Wpf.Ui.Appearance;

namespace ServiceApp.Views.Pages.Resources;

/// <summary>
/// Переключатель
/// </summary>
public class EnumToBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter is not string enumString)
        {
            throw new ArgumentException("ExceptionEnumToBooleanConverterParameterMustBeAnEnumName");
        }
        if (!Enum.IsDefined(typeof(ApplicationTheme), value))
        {
            throw new ArgumentException("ExceptionEnumToBooleanConverterValueMustBeAnEnum");
        }
        // Parses the parameter and compares it with the value: parameter "Dark" with value Dark
        // gives true, with value Light gives false.
        return Enum.Parse(typeof(ApplicationTheme), enumString).Equals(value);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter is not string enumString)
        {
            throw new ArgumentException("ExceptionEnumToBooleanConverterParameterMustBeAnEnumName");
        }

        // The incoming boolean is ignored, so the result is always the parameter's theme.
        return Enum.Parse(typeof(ApplicationTheme), enumString);
    }
}
