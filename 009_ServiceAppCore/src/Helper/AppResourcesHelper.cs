using Xamarin.Forms;

namespace ServiceApp.Core.Helper
{
    public static class AppResourcesHelper
    {
        /// <summary>A colour of the application's resources (App.xaml), e.g. "BlueColor"; the default colour when there is none.</summary>
        public static Color GetColor(string key)
        {
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out var value) && value is Color color
                ? color
                : Color.Default;
        }
    }
}
