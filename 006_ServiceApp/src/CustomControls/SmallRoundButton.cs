/*
 * A Button whose constructor places any image left of its text, with a spacing chosen by platform,
 * and which carries a Padding value stored as a bindable property.
 */
using Xamarin.Forms;

namespace ServiceApp.CustomControls
{
    public class SmallRoundButton : Button
    {
        public SmallRoundButton()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                this.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 20);
            }
            // Android gets a wider image-to-text spacing than iOS (30 versus 20); other platforms
            // keep the default Button layout.
            if (Device.RuntimePlatform == Device.Android)
            {
                this.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 30);
            }
        }

        /// <summary>
        /// Defaults to zero thickness on every side.
        /// </summary>
        public static BindableProperty PaddingProperty =
            BindableProperty.Create(
                propertyName: "Padding",
                returnType: typeof(Thickness),
                declaringType: typeof(RoundCornerButton),
                defaultValue: default(Thickness),
                defaultBindingMode: BindingMode.OneWay);

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }
    }
}
