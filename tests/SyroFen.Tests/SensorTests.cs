/*
 * Runs the connected-sensor flows end to end on the phone: live values, lost connection, protocol
 * errors, configuration behind a password, sharing, calibration and changing the serial. Each test
 * starts from Phone.OnSensor. Most assertions read the rendered screen text. Some also check
 * RALVIDORDevice.CurrentDevice and its settings to confirm what reached the sensor. ServiceOf lets
 * a test open its own RALVIDORCom to the same service the app has already discovered.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Robotics.Mobile.Core.Bluetooth.LE;
using Xamarin.Forms;
using Xunit;

namespace SyroFen.Tests
{
    public class SensorTests
    {
        // The RALVIDOR service of the listed sensor SERIAL, once the app has discovered it.
        public static IService ServiceOf(string serial)
        {
            // The list page and its items are UI objects, so they are read on the UI thread.
            return Phone.OnUi(() =>
            {
                // The device list is the root of the navigation stack, so it stays first even
                // while a sensor page is pushed on top.
                var list = (RALVIDORDeviceList)Phone.Navigation.Pages.First();
                // Services from every listed device are flattened. The first service whose ID
                // converts to the serial wins, and First throws if none matches.
                return list.FindByName<ListView>("listView").ItemsSource.Cast<IDevice>().SelectMany(d => d.Services)
                    .First(s => SerialConverter.ConvertString(s.ID.ToString()) == serial);
            });
        }

        [Fact]
        public void SensorPageShowsLiveValuesAndBackDisconnects()
        {
            var phone = Phone.OnSensor("0517");
            // Group 1 captures the first live value under the button. The other lines fix the
            // layout: three two-decimal values, their units N, V and mA, then the signed mV input.
            var values = new Regex(@"\[Start measurement\]\n *(\d+\.\d\d)\n *\d+\.\d\d\n *\d+\.\d\d\nN\nV\nmA\nInput\n-?\d+\.\d\d\nmV");
            var first = phone.WaitFor(values);
            // After one more second the captured value must have changed, which shows the values
            // are updating.
            Assert.NotEqual(first.Groups[1].Value, values.Match(phone.Run("wait 1")).Groups[1].Value);

            Assert.Contains("== Sensors ==", phone.Run("back"));
            // Going back both returns to the list and clears the current device.
            Assert.Null(RALVIDORDevice.CurrentDevice);
        }

        [Fact]
        public void LostConnectionGoesBackToTheList()
        {
            var phone = Phone.OnSensor("1042");
            // The test adapter reports true when it dropped the link to 1042. The app must then
            // leave the sensor page without any tap.
            Assert.True(((Adapter)App.Adapter).DropConnection(1042));
            phone.WaitFor("== Sensors ==");
        }

        [Fact]
        public void SensorErrorAnswerShowsAnAlertAndGoesBackToTheList()
        {
            var phone = Phone.OnSensor("0517");
            // This second RALVIDORCom talks to the same service as the app's own connection, so
            // its answers can be checked directly.
            var com = new RALVIDORCom();
            string error = null;
            int gain = 0;
            com.OnError += code => error = code;
            com.OnInitialized += (sender, e) => { };
            com.OnParameterChanged += (p, value) => { if (p == RALVIDORCom.Parameter.Gain) gain = value; };
            // The handlers are attached before Connect so that no answer is missed. The 0.3 s wait
            // lets the connection come up before the first request.
            Phone.OnUi(() => { com.Connect(ServiceOf("0517")); return true; });
            phone.Run("wait 0.3");

            Phone.OnUi(() => { com.GetParameter(RALVIDORCom.Parameter.Gain); return true; });
            phone.Run("wait 0.3");
            // A valid request answers through OnParameterChanged, here with gain 2000.
            Assert.Equal(2000, gain);

            // Asking for NumberOfParameters makes the sensor answer with an error. That error
            // reaches OnError with the code "Error_Protocol_2" and is also shown in the app's
            // alert.
            Phone.OnUi(() => { com.GetParameter(RALVIDORCom.Parameter.NumberOfParameters); return true; });
            var screen = phone.WaitFor("!! Error");
            Assert.Equal("Error_Protocol_2", error);
            Assert.Contains("!! Error | Bluetooth error: Error_Protocol_2 | [OK]", screen);
            // The test's own connection is closed before the alert is dismissed, and dismissing it
            // returns the app to the list.
            Phone.OnUi(() => { com.Disconnect(); return true; });
            phone.Run("choose OK");
            phone.WaitFor("== Sensors ==");
        }

        [Fact]
        public void ConfigureNeedsThePasswordThenWritesAndReadsBackTheSettings()
        {
            var phone = Phone.OnSensor("0517");
            phone.Run("tap Configure");
            // A wrong password only shows an alert. The right one, "0000", replaces the password
            // field with the share and calibrate buttons.
            Assert.Contains("!! Invalid password", phone.Run("type Password 1234"));
            phone.Run("choose Ok");
            var screen = phone.Run("type Password 0000");
            Assert.Contains("[share]\n[Calibrate]", screen);
            Assert.DoesNotContain("Password", screen);

            phone.Run("tap Mode");
            phone.Run("choose Voltage");
            // Voltage mode hides the force-only fields Unit and Sys F.
            screen = phone.WaitFor("Mode: Voltage");
            Assert.DoesNotContain("Unit:", screen);
            Assert.DoesNotContain("Sys F", screen);
            phone.Run("tap Output");
            phone.Run("choose 0-20 mA");
            phone.WaitFor("Output: 0-20 mA");
            // A comma is accepted as the decimal separator and shown as 2.5. "1.2.5" is shown as
            // 1.250.
            phone.Run("type Filter [Hz] 2,5");
            phone.WaitFor("Filter [Hz]: (2.5)");
            phone.Run("type Gain 1.2.5");
            phone.WaitFor("Gain: (1.250)");
            phone.Run("type Offset -12");
            phone.WaitFor("Offset: (-12)");

            // The screen alone could show unsaved input, so the device settings are read to prove
            // every change was written.
            var settings = RALVIDORDevice.CurrentDevice.GetDeviceSettings();
            Assert.Equal(RALVIDORDeviceSettings.DeviceModes.VoltageGauge, settings.DeviceMode);
            Assert.Equal(RALVIDORDeviceSettings.OutputModes.Mode020, settings.OutputMode);
            Assert.Equal(2.5f, settings.Filter);
            Assert.Equal(1.25f, settings.Gain);
            Assert.Equal(-12, settings.Offset);
        }

        [Fact]
        public void ShareWritesTheConfigurationFileAndSharesIt()
        {
            var phone = Phone.OnSensor("0517");
            phone.Run("tap Configure");
            phone.Run("type Password 0000");
            // The share line names the file that was written, and the group captures its absolute
            // path ending in _0517_Config.txt.
            var share = Regex.Match(phone.Run("tap share"), "share: Back   \\|   0517 (/.*_0517_Config.txt)");
            Assert.True(share.Success);
            var json = File.ReadAllText(share.Groups[1].Value);
            // The shared file holds exactly the settings JSON, with no extra wrapping.
            Assert.Equal(RALVIDORDevice.CurrentDevice.GetDeviceSettings().RawJSON(), json);
            // The sensor is a force gauge (0) with a 4-20 mA output (1).
            Assert.Contains("\"mode\" : {\"value\" : \"0\"", json);
            Assert.Contains("\"output\" : {\"value\" : \"1\"", json);
        }

        [Fact]
        public void CalibrateAdjustsTheOffsetAndCalibratesWithAWeight()
        {
            var phone = Phone.OnSensor("0517");
            phone.Run("tap Configure");
            phone.Run("type Password 0000");
            phone.Run("tap Unit");
            phone.Run("choose kg");
            phone.WaitFor("Unit: kg");
            phone.Run("tap Calibrate");
            // Offset adjustment answers at once with a Done alert. A non-numeric weight is
            // rejected before anything is sent.
            Assert.Contains("!! Offset adjustment | Done | [OK]", phone.Run("tap Adjust offset"));
            phone.Run("choose OK");

            phone.Run("type Weight [kg] abc");
            Assert.Contains("!! Calibrate | Invalid input | [OK]", phone.Run("tap Set value"));
            phone.Run("choose OK");

            var forces = new ArrayList();
            // The forces list itself is the subscriber key, so the same object is used to
            // unsubscribe below.
            MessagingCenter.Subscribe<RALVIDORDevice, DeviceData>(forces, "OnDataChanged", (sender, data) => forces.Add(data.force));
            var page = (RALVIDORCalibrateView)Phone.Navigation.CurrentPage;
            Phone.OnUi(() =>
            {
                // The entry is filled and the Calibrate handler is called directly on the UI
                // thread. StartData is then called so force readings flow after calibration.
                page.FindByName<MyEntryCell>("weightEntry").Text = "2";
                page.Calibrate(null, null);
                RALVIDORDevice.CurrentDevice.StartData();
                return true;
            });
            Assert.Contains("Weight [kg]: (2.00)\n[Set value]\n!! Calibrate | Done | [OK]", phone.WaitFor("!! Calibrate"));
            // This waits up to ten rounds of 0.3 s for the first reading, stopping as soon as one
            // arrives.
            for (int i = 0; i < 10 && forces.Count == 0; i++)
            {
                phone.Run("wait 0.3");
            }
            // Unsubscribing keeps later tests' data messages out of this list.
            MessagingCenter.Unsubscribe<RALVIDORDevice, DeviceData>(forces, "OnDataChanged");
            // 2 kg = 19.613 N, sent in mN: the present load now reads that.
            Assert.InRange((int)forces[0], 18800, 20400);
        }

        [Fact]
        public void LogoTappedThreeTimesSetsANewSerial()
        {
            var phone = Phone.OnSensor("1042");
            phone.Run("tap Configure");
            phone.Run("type Password 0000");
            phone.Run("tap Calibrate");
            phone.Run("tap logo");
            // The second tap still hides the field, and the third shows it with the current
            // serial.
            Assert.DoesNotContain("Serial", phone.Run("tap logo"));
            Assert.Contains("Serial: (1042)", phone.Run("tap logo"));

            phone.Run("type Serial 12x");
            // "12x" is rejected with an alert, while 777 is accepted and shown as typed.
            Assert.Contains("!! Invalid Serial", phone.Run("tap Set Serial"));
            phone.Run("choose OK");
            phone.Run("type Serial 777");
            Assert.Contains("Serial: (777)", phone.Run("tap Set Serial"));

            phone.Run("back");
            phone.Run("back");
            phone.Run("back");
            // Three backs leave calibrate, configure and the sensor page. The list then shows the
            // new serial padded to four digits as 0777.
            phone.WaitFor("- 0517 | EMGZ310.ComACT\n- 0777 | EMGZ310.ComACT");
        }
    }
}
