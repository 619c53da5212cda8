/*
 * Hosts the Xamarin.Forms app in a single activity. OnCreate stores the instance, fixes the
 * orientation from a device list, sets the tab and toolbar layouts, keeps the screen on and
 * enables TLS protocols. It then initialises the base activity, popups, Forms and the user
 * database, and loads App, in that order. Permission results are passed to the permissions plugin,
 * and each start asks for camera permission again if it is not granted.
 */
using System.Net;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Views;
using ServiceApp.Common;
using ServiceApp.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms.Android;
using Rg.Plugins.Popup;
using Plugin.Permissions;

namespace ServiceApp.Droid
{
    [Activity(Theme = "@style/MainTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// Static handle to the activity, replaced by each new instance's OnCreate.
        /// </summary>
        internal static MainActivity Instance { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            Instance = this;
            // Runs first, so ConfigValue.LandscapeDevices is filled before the check reads it and
            // before the app loads.
            SetOrientation();
            // Assigned before base.OnCreate and LoadApplication so that Forms inflates these
            // layouts.
            FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            Window.SetFlags(WindowManagerFlags.KeepScreenOn, WindowManagerFlags.KeepScreenOn);

            // Process-wide setting that applies to every later ServicePointManager-based
            // connection.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            base.OnCreate(bundle);
            Popup.Init(this, bundle);
            Forms.Init(this, bundle);
            UserDB.Initialize();
            LoadApplication(new App());
        }

        private void SetOrientation()
        {
            ConfigValue.LandscapeDevices = this.Resources.GetStringArray(Resource.Array.LandscapeDevices);
            // The key is the upper-cased "Brand - Device". For example, brand "acme" and device
            // "tab7" give "ACME - TAB7", which must exactly match an array entry.
            if (ConfigValue.IsLanscape((Android.OS.Build.Brand + " - " + Android.OS.Build.Device).ToUpperInvariant()))
            {
                RequestedOrientation = ScreenOrientation.Landscape;
            }
            else
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            // The plugin is told first, so its pending permission requests complete before the
            // base handling.
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (ContextCompat.CheckSelfPermission(this,Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
            {
                 // Request code 0; the result comes back through OnRequestPermissionsResult.
                 ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.Camera }, 0);
            }
        }
    }
}
