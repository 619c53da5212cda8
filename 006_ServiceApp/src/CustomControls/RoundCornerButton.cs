/*
 * A Button that puts its image left of the text with a 20-unit gap on iOS or a 30-unit gap on
 * Android, and exposes a bindable Thickness Padding.
 */
using Xamarin.Forms;

namespace ServiceApp.CustomControls
{
    public class RoundCornerButton : Button
    {
        public RoundCornerButton()
        {
            // Other platforms keep the base ContentLayout.
            if (Device.RuntimePlatform == Device.iOS)
            {
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 20);
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 30);
            }
        }

        /// <summary>
        /// No default value is given, so an unset Padding reads as the default Thickness.
        /// </summary>
        public static BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(RoundCornerButton));

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }
    }
}
