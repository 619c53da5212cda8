/*
 * Returns an enum value's Description attribute text, found by reflection on its field, or else
 * the value's name.
 */
using System.ComponentModel;
using System.Reflection;

namespace ServiceApp.Tools;

public static class EnumExtensions
{
    public static string GetDescription(this Enum value) =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
}
