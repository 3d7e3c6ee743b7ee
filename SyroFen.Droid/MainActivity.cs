/*
 * Runs the launcher activity: it starts Xamarin.Forms with the shared App, then on resume checks
 * the location and Bluetooth runtime permissions and whether device location is switched on.
 * Missing permissions are requested from the system. A denied location grant or disabled location
 * opens an alert leading to the app details page or the location settings screen. The
 * _doRequestPermission flag links these steps: OnResume consumes it, and each alert button sets it
 * again so the check reruns when the user returns from settings.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Robotics.Mobile.Core.Bluetooth.LE;
using System;
using System.Linq;

namespace SyroFen
{
    /// <summary>
    /// Rotation and screen size changes are declared as handled by the activity, so it is not
    /// recreated and OnCreate does not rerun on them; the screen is also locked to portrait.
    /// </summary>
    [Activity(Label = "RALVIDOR ComACT", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/RalvidorTheme")]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsApplicationActivity
    {
        /// <summary>
        /// Set in OnCreate to the most recently created activity, giving static access to it.
        /// </summary>
        public static MainActivity Instance;

        // permissions
        readonly int permissionsRequestCode = 1;
        /// <summary>
        /// Separates the return from the location settings screen from other results in
        /// OnActivityResult.
        /// </summary>
        readonly int locationSettingsRequestCode = 2;
        /// <summary>
        /// True until the first OnResume runs the check; the alert buttons set it back so the
        /// following resume checks again.
        /// </summary>
        bool _doRequestPermission = true;

        /// <summary>
        /// Order matters: OnRequestPermissionsResult reads only the first grant result, which
        /// belongs to fine location.
        /// </summary>
        private readonly string[] permissions = new string[]
        {
            Android.Manifest.Permission.AccessFineLocation,
            Android.Manifest.Permission.Bluetooth,
            Android.Manifest.Permission.BluetoothAdmin,
            Android.Manifest.Permission.BluetoothScan,
            Android.Manifest.Permission.BluetoothConnect,
        };

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Instance = this;

            global::Xamarin.Forms.Forms.Init(this, bundle);

            // Creates the adapter and passes it to the App constructor, which becomes the Forms
            // application shown by this activity.
            var adapter = new Adapter();
            LoadApplication(new App(adapter));
            ActionBar.SetIcon(Android.Resource.Color.Transparent);

            // Publishes the window and activity on the shared DroidCore object once the Forms app
            // is loaded.
            var droidCore = SyroFen.Droid.DroidCore.Current;
            droidCore.MainWindow = Window;
            droidCore.MainActivity = this;
        }

        protected override void OnResume()
        {
            base.OnResume();

            if (_doRequestPermission)
                CheckPermission();

            _doRequestPermission = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        private Dialog dialog;
        /// <summary>
        /// Stops a second location alert from opening while one is already up.
        /// </summary>
        private bool displayingDialog;

        /// <summary>
        /// Logs the OS version and each permission state, and requests all five together if any one
        /// is not granted. It then separately tests whether location is on, so a request and an
        /// alert can both start from one call; the request result arrives later in
        /// OnRequestPermissionsResult.
        /// </summary>
        private void CheckPermission()
        {
            var version = Xamarin.Essentials.DeviceInfo.VersionString;
            Console.WriteLine($"######## ANDROID VERSION: {version}");

            Android.Content.PM.Permission perm1 = this.CheckSelfPermission(permissions[0]);      // Android.Manifest.Permission.AccessFineLocation
            Console.WriteLine($"######## PERMISSION {permissions[0]}:{perm1}");
            Android.Content.PM.Permission perm2 = this.CheckSelfPermission(permissions[1]);      // Android.Manifest.Permission.Bluetooth
            Console.WriteLine($"######## PERMISSION {permissions[1]}:{perm2}");
            Android.Content.PM.Permission perm3 = this.CheckSelfPermission(permissions[2]);      // Android.Manifest.Permission.BluetoothAdmin
            Console.WriteLine($"######## PERMISSION {permissions[2]}:{perm3}");
            Android.Content.PM.Permission perm4 = this.CheckSelfPermission(permissions[3]);      // Android.Manifest.Permission.BluetoothScan
            Console.WriteLine($"######## PERMISSION {permissions[3]}:{perm4}");
            Android.Content.PM.Permission perm5 = this.CheckSelfPermission(permissions[4]);      // Android.Manifest.Permission.BluetoothConnect
            Console.WriteLine($"######## PERMISSION {permissions[4]}:{perm5}");

            // if any of the permissions is not granted, request permissions
            if (perm1 != Android.Content.PM.Permission.Granted || perm2 != Android.Content.PM.Permission.Granted
                || perm3 != Android.Content.PM.Permission.Granted || perm4 != Android.Content.PM.Permission.Granted
                || perm5 != Android.Content.PM.Permission.Granted)
            {
                Console.WriteLine($"######## REQUESTING PERMISSIONS");
                RequestPermissions(permissions, permissionsRequestCode);       // on result is called after this
            }

            // Location being off is checked whatever the permission state; false here opens the
            // alert that targets the system location settings.
            if (!IsLocationEnabled(this))
                ShowLocationAlert(false);

            Console.WriteLine("CheckPermission done");
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            Console.WriteLine($"######## ON PERMISSION RESULT - requestCode:{requestCode} " +
                $"permissions:{string.Join(",", permissions)} grantResults:{string.Join(",", grantResults.Select(r => r.ToString()))}");
            
            // Only the fine location result decides the outcome; if it was denied, the alert sends
            // the user to this app's details page to grant it by hand. Other denied permissions
            // raise no alert here.
            if (requestCode == permissionsRequestCode && grantResults.Length > 0)
            {
                if (grantResults[0] == Android.Content.PM.Permission.Denied)
                    ShowLocationAlert(true);
            }
        }


        /// <summary>
        /// appSettings picks the target: true opens this app's details page, false opens the
        /// location source settings and expects a result under locationSettingsRequestCode.
        /// </summary>
        private void ShowLocationAlert(bool appSettings)
        {
            if (displayingDialog)
                return;

            // Set before RunOnUiThread so a second call that arrives before the dialog is built
            // still returns early.
            displayingDialog = true;

            RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetTitle("Bluetooth error");
                builder.SetMessage("RALVIDOR ComACT requires location settings to be enabled to search for Bluetooth devices. Open the location settings and enable them.");
                builder.SetPositiveButton("Open location Settings", (senderAlert, args) =>
                {
                    if (appSettings)
                    {
                        Intent settingsIntent = new Intent();
                        settingsIntent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
                        Android.Net.Uri uri = Android.Net.Uri.FromParts("package", this.PackageName, null);
                        settingsIntent.SetData(uri);
                        StartActivity(settingsIntent);
                    }
                    else
                    {
                        Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                        StartActivityForResult(intent, locationSettingsRequestCode);
                    }

                    displayingDialog = false;
                    // Sets the check to run again on the next OnResume, which happens when the
                    // user comes back from settings.
                    _doRequestPermission = true;
                    dialog.Hide();
                });
                // Cancelling also sets the check to run again, then shows a plain warning that the
                // app will not work properly.
                builder.SetNegativeButton("Cancel", (senderAlert, args) =>
                {
                    displayingDialog = false;
                    _doRequestPermission = true;
                    dialog.Hide();
                    ShowLocationErrorDialog();
                });
                dialog = builder.Create();
                dialog.Show();
            });
        }

        /// <summary>
        /// Returns true when the device reports location as on. From API level 19 it reads the
        /// location mode setting, where 0 means off and a missing setting also counts as off. Older
        /// versions require a non-empty allowed providers string.
        /// </summary>
        public static bool IsLocationEnabled(Context context)
        {
            int locationMode = 0;

            if ((int)Android.OS.Build.VERSION.SdkInt >= 19)          // Android v4.4 (API level 19)
            {
                try
                {
                    locationMode = Settings.Secure.GetInt(context.ContentResolver, Android.Provider.Settings.Secure.LocationMode);
                }
                catch (Settings.SettingNotFoundException e)
                {
                    e.PrintStackTrace();
                    return false;
                }

                return locationMode != 0;
            }
            else
            {
                return !string.IsNullOrEmpty(
                     Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.LocationProvidersAllowed));
            }
        }

        /// <summary>
        /// Shows a warning with only an OK button; it replaces the dialog field but does not set
        /// displayingDialog, so it never blocks ShowLocationAlert.
        /// </summary>
        void ShowLocationErrorDialog()
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle("Bluetooth error");
            builder.SetMessage("RALVIDOR ComACT will not work properly. Please go to Settings -> Location in your device and enable them.");
            builder.SetPositiveButton("OK", (senderAlert, args) => { });
            dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Only the return from the location settings screen is handled: if location is still off
        /// afterwards, the warning dialog follows.
        /// </summary>
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            if (requestCode == locationSettingsRequestCode && !IsLocationEnabled(this))
                ShowLocationErrorDialog();
        }
    }
}
