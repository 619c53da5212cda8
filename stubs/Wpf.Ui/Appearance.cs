// Stand-in for WPF-UI's Wpf.Ui.Appearance: the application theme the converters read.
namespace Wpf.Ui.Appearance
{
    public enum ApplicationTheme
    {
        Unknown,
        Dark,
        Light,
        HighContrast
    }

    /// <summary>
    /// The stand-in draws with WPF's own light templates, so the theme is Light until Apply changes it.
    /// </summary>
    public static class ApplicationThemeManager
    {
        private static ApplicationTheme _theme = ApplicationTheme.Light;

        public static ApplicationTheme GetAppTheme() => _theme;

        public static void Apply(ApplicationTheme theme) => _theme = theme;
    }
}
