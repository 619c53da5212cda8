/*
 * Registers this renderer for the Forms Picker type, so the native picker's text is centred
 * horizontally.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Picker),typeof(ServiceApp.CustomView.CustomPicker))]
namespace ServiceApp.CustomView
{
    public class CustomPicker : PickerRenderer
    {
        public CustomPicker(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            // Control is null until the native view exists, so gravity is only set once it does.
            if (Control != null)
                Control.Gravity = GravityFlags.CenterHorizontal;
        }
    }
}
