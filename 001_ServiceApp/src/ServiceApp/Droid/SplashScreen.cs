/*
 * Launcher activity that shows the splash theme, starts MainActivity and then finishes itself.
 * Because NoHistory is set, it leaves no back-stack entry, so Back from MainActivity does not
 * return to the splash.
 */
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace ServiceApp.Droid
{
    [Activity(Label = "Service Tool", Icon = "@drawable/icon1", MainLauncher = true, NoHistory = true, Theme = "@style/Theme.Splash",
      ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var intent = new Intent(this, typeof(MainActivity));
            StartActivity(intent);
            Task.Delay(300);
            Finish();
        }
    }
}
