/*
 * Renders Forms ProgressBar on Android with a fixed RGB tint on the progress drawable and a much
 * taller bar.
 */
using Android.Content;
using Android.Content.Res;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

[assembly: ExportRenderer(typeof(ProgressBar),typeof(ServiceApp.CustomView.CustomProgressBar))]
namespace ServiceApp.CustomView
{
    class CustomProgressBar : ProgressBarRenderer
    {
        public CustomProgressBar(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ProgressBar> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // FromRgb takes integer components from 0 to 255, and ToAndroid turns the result
                // into a native colour for the tint list.
                Control.ProgressTintList = ColorStateList.ValueOf(Color.FromRgb(1, 47, 96).ToAndroid());
                // ScaleY is a drawing transform, so the bar is drawn ten times taller without
                // changing its measured layout size.
                Control.ScaleY = 10f;
            }
        }
    }
}
