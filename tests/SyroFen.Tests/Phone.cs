using System;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// One UI thread and one phone: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyroFen.Tests
{
    // Drives the app through the host, as the example does.
    public class Phone
    {
        /// <summary>
        /// The scan and connect permissions of newer Android sit beside the older Bluetooth ones.
        /// Location is needed for BLE scans.
        /// </summary>
        public static readonly string[] AllPermissions =
        {
            Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.Bluetooth, Android.Manifest.Permission.BluetoothAdmin,
            Android.Manifest.Permission.BluetoothScan, Android.Manifest.Permission.BluetoothConnect,
        };

        readonly Host host = new Host { MaxSettle = TimeSpan.FromSeconds(0.5) };

        public string Start(params string[] granted)
        {
            return host.Start<MainActivity>(granted);
        }

        public string Run(string command)
        {
            return host.Run(command);
        }

        // Waits up to ten seconds until the screen shows TEXT, and returns the screen.
        public string WaitFor(string text)
        {
            // Polls in 0.2 s steps. On timeout, the failure shows the last screen and the errors
            // the activity thread recorded.
            var clock = Stopwatch.StartNew();
            string screen = host.Screen();
            while (!screen.Contains(text) && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                screen = host.Run("wait 0.2");
            }
            Assert.True(screen.Contains(text), screen + "\nERRORS: " + string.Join("\n", Android.App.ActivityThread.Errors));
            return screen;
        }

        // Waits up to ten seconds until the screen matches PATTERN.
        public Match WaitFor(Regex pattern)
        {
            var clock = Stopwatch.StartNew();
            var match = pattern.Match(host.Screen());
            while (!match.Success && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                match = pattern.Match(host.Run("wait 0.2"));
            }
            Assert.True(match.Success, host.Screen());
            return match;
        }

        /// <summary>
        /// UI objects must be touched on the main looper. This runs FUNCTION there and returns its
        /// result.
        /// </summary>
        public static T OnUi<T>(Func<T> function)
        {
            return Looper.MainLooper.Invoke(function);
        }

        /// <summary>
        /// Throws when the main page is not a navigation page, as on the page shown without
        /// Bluetooth.
        /// </summary>
        public static NavigationPage Navigation => OnUi(() => (NavigationPage)Application.Current.MainPage);

        // Started with the permissions allowed, on the sensor list showing both sensors.
        public static Phone OnList()
        {
            var phone = new Phone();
            phone.Start(AllPermissions);
            // The list is sorted by serial, so 0517 comes first.
            phone.WaitFor("- 0517 | EMGZ310.ComACT\n- 1042 | EMGZ310.ComACT");
            return phone;
        }

        // On the live values of the sensor SERIAL.
        public static Phone OnSensor(string serial)
        {
            var phone = OnList();
            phone.Run("tap " + serial);
            // The sensor page is ready once its Start measurement button shows.
            phone.WaitFor("[Start measurement]");
            return phone;
        }
    }
}
