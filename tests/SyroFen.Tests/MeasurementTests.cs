/*
 * Drives the app through text commands on the simulated phone to check the measurement flow for
 * sensor 0517: the settings page, recording with its live force line and chart, stopping, CSV
 * export, the force unit, the automatic end, and what sleep and resume do. Tests reach the
 * settings page through OnMeasurementSettings or start from the connected sensor, then assert on
 * the screen text that Run or WaitFor returns. Window flags and orientation are read from
 * DroidCore.Current, and device state is changed on the UI thread through Phone.OnUi.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content.PM;
using Android.Views;
using SyroFen.Droid;
using SyroFen.Pages;
using Xunit;

namespace SyroFen.Tests
{
    public class MeasurementTests
    {
        /// <summary>
        /// KeepScreenOn is one bit of the window flags; masking it out and comparing with zero
        /// tests that bit alone, whatever other flags are set.
        /// </summary>
        static bool ScreenKeptOn => (DroidCore.Current.MainWindow.Attributes.Flags & WindowManagerFlags.KeepScreenOn) != 0;

        /// <summary>
        /// The first tap opens the settings page, not the recording; a second "tap Start
        /// measurement" in a test starts recording. The default "Duration [min]: 30" line marks the
        /// settings page as shown.
        /// </summary>
        static Phone OnMeasurementSettings()
        {
            var phone = Phone.OnSensor("0517");
            phone.Run("tap Start measurement");
            phone.WaitFor("Duration [min]: 30");
            return phone;
        }

        [Fact]
        public void DurationComesFromASheetAndTheFrequencyIsClampedWithCommasAccepted()
        {
            var phone = OnMeasurementSettings();
            // The tap opens an action sheet, printed after "!!" with its buttons; "choose 45"
            // presses one of them.
            Assert.Contains("!! Select duration [min] | | [15] [30] [45] [60] [Cancel]", phone.Run("tap Duration [min]"));
            Assert.Contains("Duration [min]: 45", phone.Run("choose 45"));
            // Worked cases: 20 shows as 10; "0,001" shows as 0.01; "1,5.5" shows as 1.55; "abc"
            // leaves 1.55 in place. The trailing newline makes each match end at the value, so
            // "10" cannot match a longer number such as 100.
            Assert.Contains("Frequency [Hz]: 10\n", phone.Run("type Frequency [Hz] 20"));
            Assert.Contains("Frequency [Hz]: 0.01\n", phone.Run("type Frequency [Hz] 0,001"));
            Assert.Contains("Frequency [Hz]: 1.55\n", phone.Run("type Frequency [Hz] 1,5.5"));
            Assert.Contains("Frequency [Hz]: 1.55\n", phone.Run("type Frequency [Hz] abc"));
        }

        [Fact]
        public void MeasurementRecordsShowsAndExportsItsCsvAndLeavingStopsIt()
        {
            var phone = OnMeasurementSettings();
            phone.Run("type Frequency [Hz] 10");
            var screen = phone.Run("tap Start measurement");
            // Either 30:00 or 29:5x is accepted, since the countdown may already have ticked by
            // the time the screen is read.
            Assert.Matches(@"Measurement ends in\n00:(30:00|29:5\d)", screen);
            // The force, in newtons with two decimals, must be the line just above the Stop
            // button.
            Assert.Matches(@"\n\d+\.\d\d N\n\[Stop measurement\]", screen);
            Assert.True(ScreenKeptOn);
            Assert.Equal(ScreenOrientation.Sensor, DroidCore.Current.MainActivity.RequestedOrientation);

            // After one second of recording the chart must hold at least one point, and its last x
            // value must begin with 0.0.
            Assert.Matches(@"chart: [1-9]\d* points, last \(0\.0\d+, \d+\.?\d*\)", phone.Run("wait 1"));
            screen = phone.Run("tap Stop measurement");
            Assert.Contains("[Export]", screen);
            Assert.DoesNotContain("[Stop measurement]", screen);

            // The share title carries the device name and the serial; group 1 captures the path of
            // the exported CSV file.
            var share = Regex.Match(phone.Run("tap Export"), @"share: RALVIDOR EMGZ310.ComACT_Back   \|   0517 (/.*\.csv)");
            Assert.True(share.Success);
            var lines = File.ReadAllLines(share.Groups[1].Value);
            Assert.Equal(RALVIDORDevice.CurrentDevice.GetDeviceSettings().RawJSON(), lines[0]);
            Assert.Equal("timestamp(ms),force(N)", lines[1]);
            var rows = lines.Skip(2).Select(l => l.Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray()).ToList();
            // At 10 Hz the rows are about 100 ms apart, so the 50 to 200 ms bounds leave room for
            // timing jitter. The forces must lie between 15 and 25 N.
            Assert.InRange(rows.Count, 8, 40);
            Assert.All(rows.Zip(rows.Skip(1)), pair => Assert.InRange(pair.Second[0] - pair.First[0], 50, 200));
            Assert.All(rows, row => Assert.InRange(row[1], 15f, 25f));

            // Leaving the page must clear the keep-screen-on flag and lock the orientation back to
            // portrait.
            phone.Run("back");
            Assert.False(ScreenKeptOn);
            Assert.Equal(ScreenOrientation.Portrait, DroidCore.Current.MainActivity.RequestedOrientation);
        }

        [Fact]
        public void MeasurementShowsAndRecordsTheForceInTheSensorsUnit()
        {
            var phone = OnMeasurementSettings();
            // The unit is switched to kg before recording starts, so both the live line and the
            // CSV header must use kg.
            Phone.OnUi(() => { RALVIDORDevice.CurrentDevice.GetDeviceSettings().SetUnit(RALVIDORDeviceSettings.ForceUnit.KG); return true; });
            Assert.Matches(@"\n\d+\.\d\d kg\n\[Stop measurement\]", phone.Run("tap Start measurement"));
            phone.Run("tap Stop measurement");
            var share = Regex.Match(phone.Run("tap Export"), @"share: .* (/.*\.csv)");
            Assert.Equal("timestamp(ms),force(kg)", File.ReadAllLines(share.Groups[1].Value)[1]);
        }

        [Fact]
        public void MeasurementStopsByItselfAtTheEnd()
        {
            var phone = Phone.OnSensor("0517");
            // The chart page is pushed directly with 0 and 10, without the settings page; it must
            // end by itself, showing 00:00:00 and Export but no Stop button.
            Phone.OnUi(() => Phone.Navigation.PushAsync(new RALVIDORChartView(0, 10, RALVIDORDevice.CurrentDevice, "0517")));
            var screen = phone.WaitFor("[Export]");
            Assert.Contains("Measurement ends in\n00:00:00", screen);
            Assert.DoesNotContain("[Stop measurement]", screen);
        }

        [Fact]
        public void SleepDuringAMeasurementNotifiesAndResumeCancels()
        {
            var phone = OnMeasurementSettings();
            phone.Run("tap Start measurement");
            // Sleep during a measurement posts a notification and keeps the device connected.
            Assert.Contains("notification: The measurement will stop: Open the app to continue the measurement.", phone.Run("sleep"));
            Assert.NotNull(RALVIDORDevice.CurrentDevice);

            var screen = phone.Run("resume");
            Assert.DoesNotContain("notification:", screen);
            Assert.Contains("[Stop measurement]", screen);
        }

        [Fact]
        public void SleepOutsideAMeasurementDisconnectsAndResumeMakesThePagesAnew()
        {
            var phone = Phone.OnSensor("0517");
            // The navigation object before sleep is kept to prove after resume that the pages were
            // made anew.
            var before = Phone.Navigation;
            phone.Run("sleep");
            Assert.Null(RALVIDORDevice.CurrentDevice);

            phone.Run("resume");
            Assert.NotSame(before, Phone.Navigation);
            // "- " is the prefix the host gives list rows, so this waits until the sensor list
            // shows 1042 again.
            phone.WaitFor("- 1042");
        }
    }
}
