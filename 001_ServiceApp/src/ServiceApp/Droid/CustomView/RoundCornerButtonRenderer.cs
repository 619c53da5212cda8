/*
 * Draws RoundCornerButton on Android with a drawable background that switches between a normal and
 * a grey resource. When the element is attached, it applies the normal background, turns off
 * all-caps and caches the element's text colour. On each later property change, it reapplies the
 * background for the native button's enabled state. Enabled buttons get the cached colour and
 * disabled ones get the element's current TextColor. Buttons with an image get left-aligned text
 * and fixed padding, while those without are centred.
 */
using System.ComponentModel;
using Android.Content;
using Android.Content.Res;
using ServiceApp.CustomControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(RoundCornerButton), typeof(ServiceApp.Droid.CustomView.RoundCornerButtonRenderer))]
namespace ServiceApp.Droid.CustomView
{
    class RoundCornerButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// Captured once at attach time, so later TextColor changes do not reach an enabled button.
        /// </summary>
        private Android.Graphics.Color _ButtonColor;

        public RoundCornerButtonRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                if (Control == null)
                {
                    return;
                }

                Android.Widget.Button button = Control;
                ButtonImagePositionChange(e.NewElement, button, Resource.Drawable.Button);
                button.SetAllCaps(false);
                _ButtonColor = e.NewElement.TextColor.ToAndroid();
            }
        }

        /// <summary>
        /// The left value is not used: any RoundCornerButton gets 30 px left, 0 top, 5 px right and
        /// 0 bottom padding.
        /// </summary>
        private void UpdatePadding(int left)
        {
            if (Element is RoundCornerButton)
            {
                Control.SetPadding(30, 0, 5, 0);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            Button xfButton = sender as Button;
            if (Control == null)
            {
                return;
            }

            Android.Widget.Button button = Control;

            // This runs for every property change, not only IsEnabled, so background and text
            // colour are reapplied each time.
            if (button.Enabled)
            {
                ButtonImagePositionChange(xfButton, button, Resource.Drawable.Button);
                button.SetTextColor(ColorStateList.ValueOf(_ButtonColor));
            }
            else
            {
                ButtonImagePositionChange(xfButton, button, Resource.Drawable.ButtonGray);
                button.SetTextColor(ColorStateList.ValueOf(xfButton.TextColor.ToAndroid()));
            }
        }

        private void ButtonImagePositionChange(Button buttonObj, Android.Widget.Button button, int buttonBg)
        {
            button.SetAllCaps(false);
            // StateListAnimator only exists from API 21; clearing it removes the default elevation
            // and press animation.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
            {
                button.StateListAnimator = null;
            }

            button.SetBackgroundResource(buttonBg);

            if (buttonObj.Image != null)
            {
                float cursorWidth = this.Resources.DisplayMetrics.Density;
                var screenWidth = (int)(this.Resources.DisplayMetrics.WidthPixels / this.Resources.DisplayMetrics.Density);

                float fontSizeInPixel = cursorWidth / 2;
                // Example: WidthPixels 1080 at density 2 gives screenWidth 540 and fontSizeInPixel
                // 1, so centerAxis is 270. With TextSize 28 and four characters of text, textWidth
                // is 28, and the value passed on is 270 - 14 = 256.
                var centerAxis = (screenWidth / 2) * fontSizeInPixel;
                int textWidth = (int)((float)((button.TextSize / cursorWidth) * (button.Text.Length) / 2));

                button.Gravity = Android.Views.GravityFlags.Left | Android.Views.GravityFlags.CenterVertical;
                UpdatePadding((int)centerAxis - (textWidth / 2));

            }
            else
            {
                // Without an image, the text is simply centred in the button.
                button.Gravity = Android.Views.GravityFlags.Center;
            }
        }
    }
}
