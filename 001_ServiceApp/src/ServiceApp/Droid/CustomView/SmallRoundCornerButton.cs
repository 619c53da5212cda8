/*
 * Renders SmallRoundButton on Android when the element is attached. It gets the normal button
 * drawable, no all-caps and no press animation. A button with an image gets left, vertically
 * centred text and a left padding derived from the screen width in dp, keeping the element's top
 * and bottom padding. Without an image, the text is centred.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ServiceApp.CustomControls;

[assembly: ExportRenderer(typeof(SmallRoundButton), typeof(ServiceApp.Droid.CustomView.SmallRoundCornerButton))]
namespace ServiceApp.Droid.CustomView
{
    class SmallRoundCornerButton : ButtonRenderer
    {
        public SmallRoundCornerButton(Context context) : base(context)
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
                button.SetAllCaps(false);
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 21)
                {
                    // Clearing the animator from API 21 on removes the default press elevation
                    // change.
                    button.StateListAnimator = null;
                }

                button.SetBackgroundResource(Resource.Drawable.Button);
                if (e.NewElement.Image != null)
                {
                    float cursorWidth = this.Resources.DisplayMetrics.Density;
                    var screenWidth = (int)(this.Resources.DisplayMetrics.WidthPixels / this.Resources.DisplayMetrics.Density);

                    float fontSizeInPixel = cursorWidth / 2;
                    // Integer division happens first: a screenWidth of 431 gives 215, not 215.5.
                    float centerAxis = screenWidth / 2;
                    float fontSizeInPt = button.TextSize;
                    float textLengthInPixel = fontSizeInPt / cursorWidth * (button.Text.Length) / 2;
                    float imageLengthinPixel = fontSizeInPt / cursorWidth;

                    button.Gravity = Android.Views.GravityFlags.Left | Android.Views.GravityFlags.CenterVertical;
                    // Example: WidthPixels 1080 at density 2.5 gives screenWidth 432 and
                    // centerAxis 216, so the left padding is 108 pixels.
                    UpdatePadding((int)centerAxis / 2);

                }
                else
                {
                    button.Gravity = Android.Views.GravityFlags.Center;
                }
            }
        }

        private void UpdatePadding(int left)
        {
            // If the element is not a SmallRoundButton, the padding is left as it was.
            SmallRoundButton item = this.Element as SmallRoundButton;
            if (item != null)
            {
                // Right padding is forced to 0, and the element's top and bottom Padding values
                // are cast straight to pixels without density scaling.
                Control.SetPadding(left, (int)item.Padding.Top, 0, (int)item.Padding.Bottom);
            }
        }
    }
}
