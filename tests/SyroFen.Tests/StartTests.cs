/*
 * Covers startup and the sensor list: the permission prompt, missing or disabled Bluetooth or
 * location, rescans, localized texts and the landscape test page. Some tests set an environment
 * variable through WithSetting, or change the default culture, only around the part that needs it.
 * Both are restored in finally blocks, so a failing assertion cannot leave them set for later
 * tests.
 */
using System;
using System.Globalization;
using Android.Content.PM;
using SyroFen.Droid;
using Xunit;

namespace SyroFen.Tests
{
    public class StartTests
    {
        /// <summary>
        /// The variable holds only while action runs. It is cleared even when an assertion inside
        /// throws.
        /// </summary>
        static void WithSetting(string name, string value, Action action)
        {
            Environment.SetEnvironmentVariable(name, value);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable(name, null);
            }
        }

        [Fact]
        public void StartAsksPermissionShowsSplashThenSensorsSortedBySerial()
        {
            var phone = new Phone();
            // Starting with no permissions granted shows the permission prompt before any list.
            var screen = phone.Start();
            Assert.Contains("[Allow] [Deny]", screen);
            Assert.DoesNotContain("Sensors", screen);

            phone.Run("choose Allow");
            // Sensors are listed in serial order, 0517 before 1042, and the "HR Monitor" device is
            // left out.
            screen = phone.WaitFor("== Sensors ==\n[Rescan]\n- 0517 | EMGZ310.ComACT\n- 1042 | EMGZ310.ComACT");
            Assert.DoesNotContain("HR Monitor", screen);
        }

        [Theory]
        [InlineData("off", "Bluetooth is off. Turn it on to find sensors.")]
        [InlineData("missing", "This phone has no Bluetooth.")]
        [InlineData("nole", "This phone does not support Bluetooth LE.")]
        public void WithoutBluetoothTheStartSaysWhy(string bluetooth, string text)
        {
            WithSetting("SYROFEN_BLUETOOTH", bluetooth, () =>
            {
                var screen = new Phone().Start(Phone.AllPermissions);
                Assert.Contains(text, screen);
                // In each of the three cases the app's root page becomes BluetoothUnavailablePage
                // instead of the list.
                Assert.IsType<BluetoothUnavailablePage>(Phone.OnUi(() => Xamarin.Forms.Application.Current.MainPage));
            });
        }

        [Fact]
        public void DeniedPermissionLeadsToTheAppSettings()
        {
            var phone = new Phone();
            phone.Start();
            var screen = phone.Run("choose Deny");
            Assert.Contains("!! Bluetooth error | RALVIDOR ComACT requires location settings", screen);

            // From a denied permission the settings button opens the app's details screen. Going
            // back there brings the permission prompt up again.
            screen = phone.Run("choose Open location Settings");
            Assert.Contains("screen: android.settings.APPLICATION_DETAILS_SETTINGS package:", screen);

            screen = phone.Run("back");
            Assert.Contains("[Allow] [Deny]", screen);
        }

        [Fact]
        public void LocationOffLeadsToLocationSettingsThenToTheErrorDialog()
        {
            WithSetting("SYROFEN_LOCATION", "off", () =>
            {
                var phone = new Phone();
                var screen = phone.Start(Phone.AllPermissions);
                Assert.Contains("!! Bluetooth error | RALVIDOR ComACT requires location settings", screen);

                // With location off, the same button opens the location settings screen instead.
                // Coming back shows a warning that the app will not work properly.
                screen = phone.Run("choose Open location Settings");
                Assert.Contains("screen: android.settings.LOCATION_SOURCE_SETTINGS", screen);

                screen = phone.Run("back");
                Assert.Contains("RALVIDOR ComACT will not work properly", screen);
            });
        }

        [Fact]
        public void RescanAndPullToRefreshScanAgainAndTheScanEndStopsTheSpinner()
        {
            var phone = Phone.OnList();
            phone.WaitFor("Sensors");
            // Rescan clears the list at once, and the sensors then appear again as they are found.
            Assert.DoesNotContain("- 0517", phone.Run("tap Rescan"));
            phone.WaitFor("- 0517 | EMGZ310.ComACT\n- 1042");

            phone.Run("wait 4");
            Assert.Contains("(refreshing)", phone.Run("refresh"));
            var screen = phone.WaitFor("- 1042");
            // The spinner stays on while results arrive. It goes off only once the scan ends,
            // which the last wait of 4 s covers.
            Assert.Contains("(refreshing)", screen);
            Assert.DoesNotContain("(refreshing)", phone.Run("wait 4"));
        }

        [Fact]
        public void ScanningWithBluetoothTurnedOffSaysSo()
        {
            var phone = Phone.OnList();
            // Bluetooth is switched off only after the list has loaded, so the failure comes from
            // the rescan and not from startup.
            WithSetting("SYROFEN_BLUETOOTH", "off", () =>
            {
                Assert.Contains("!! Bluetooth is off. Turn it on to find sensors. | | [OK]", phone.Run("tap Rescan"));
            });
        }

        [Fact]
        public void TextsComeFromTheStringsInThePhonesLanguage()
        {
            var before = CultureInfo.DefaultThreadCurrentCulture;
            // The culture is set before the app starts so its resources load in German. The texts
            // are compared with RALVIDORRes values, so any translation passes.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                var phone = Phone.OnList();
                Assert.Equal("de-DE", RALVIDORRes.Culture.Name);
                Assert.Contains("== " + RALVIDORRes.DeviceListTitle + " ==", phone.WaitFor("- 1042"));
                phone.Run("tap 0517");
                phone.WaitFor("[" + RALVIDORRes.START_MEASUREMENT_BUTTON + "]");
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentCulture = before;
            }
        }

        [Fact]
        public void TestPageLoadsItsLayoutInLandscape()
        {
            Phone.OnList();
            // OnList runs first so the app is up. The page is then built on the UI thread, and its
            // initial force display reads "32 N".
            var page = Phone.OnUi(() => new TestPage());
            Assert.NotNull(Phone.OnUi(() => page.FindByName<Telerik.XamarinForms.Chart.RadCartesianChart>("chart")));
            Assert.Equal("32 N", Phone.OnUi(() => page.FindByName<Xamarin.Forms.Label>("forceDisplay").Text));
            Assert.Equal(ScreenOrientation.Landscape, DroidCore.Current.MainActivity.RequestedOrientation);
        }
    }
}
