/*
 * Carries a loader color string, set by the constructor and changeable afterwards.
 */
namespace ServiceApp.Core.Model
{
    public class LoaderPopupPageModel
    {
        public LoaderPopupPageModel(string _loaderColor)
        {
            LoaderColor = _loaderColor;
        }

        public string LoaderColor { get; set; }
    }
}
