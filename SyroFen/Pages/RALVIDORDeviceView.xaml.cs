/*
 * A Xamarin.Forms page connects to one Bluetooth LE device and shows its live force, voltage,
 * power and input-millivolt readings. The constructor starts the connection and subscribes to the
 * device's events. Once the device reports it is initialized, the page starts the data stream and
 * subscribes to "OnDataChanged" messages, which drive the display updates. Data is stopped before
 * the configuration page is pushed and restarted in OnAppearing. Popping this page, losing the
 * connection or a device error all go through RemoveListenersAndDisconnect, which unhooks every
 * handler and drops the device.
 */
using Robotics.Mobile.Core.Bluetooth.LE;
using System;
using System.Globalization;
using System.Linq;
using SyroFen.Pages;
using Xamarin.Forms;

namespace SyroFen
{
    public partial class RALVIDORDeviceView : ContentPage
    {
        /// <summary>
        /// Set to null on teardown, so code that runs afterwards must check it or be gated by
        /// m_initialized.
        /// </summary>
        RALVIDORDevice ralvidorDevice;
        /// <summary>
        /// True only between the device's initialized event and teardown, and it decides whether
        /// OnAppearing restarts the data stream.
        /// </summary>
        bool m_initialized = false;
        readonly RALVIDORDeviceList list;

        public RALVIDORDeviceView(IDevice btDevice, RALVIDORDeviceList list)
        {
            // Busy stays on until OnConnected clears it on the main thread.
            IsBusy = true;
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, RALVIDORRes.Back);
            this.list = list;
            ralvidorDevice = new RALVIDORDevice();
            ralvidorDevice.Connect(btDevice);
            ralvidorDevice.OnConnected += OnConnected;
            ralvidorDevice.OnInitialized += OnInitialized;
            ralvidorDevice.OnDisconnected += OnDisconnected;
            ralvidorDevice.OnError += OnError;

            MeasureButton.Clicked += (sender, e) => { PushMeasurementSettingsPage(); };
            // Shown only after OnInitialized, because measurement needs a running data stream.
            MeasureButton.IsVisible = false;

            ConfigureButton.Clicked += (sender, e) => { PushSettingsPage(); };

            // Disconnect when this page is popped from the navigation stack
            ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).Popped +=
                OnPoppedNavigation;
            // The readout areas stay hidden until OnInitialized, which also hides the loading
            // indicator.
            displays.IsVisible = false;
            displaysUnits.IsVisible = false;

            if (Device.OS == TargetPlatform.Android)
            {
                Title = RALVIDORRes.Back;
            }
        }

        private void PushSettingsPage()
        {
            // A null result means the device has not delivered its settings yet, so the user gets
            // an alert instead of the config page.
            RALVIDORDeviceSettings settings = ralvidorDevice.GetDeviceSettings();
            if (settings != null)
            {
                // The stream is paused while configuring, and OnAppearing restarts it when this
                // page is shown again.
                ralvidorDevice.StopData();
                var settingsView = new RALVIDORDeviceConfigView(settings, ralvidorDevice.SerialNumber);
                Navigation.PushAsync(settingsView);
            }
            else
            {
                DisplayAlert(RALVIDORRes.ConfigureDeviceNotReadyTitle, RALVIDORRes.ConfigureDeviceNotReadyText, RALVIDORRes.OK);
            }
        }
        private void PushMeasurementSettingsPage()
        {
            var settingsView = new RALVIDORMeasurementSettingsView(ralvidorDevice.SerialNumber, ralvidorDevice);
            Navigation.PushAsync(settingsView);
        }

        private void OnConnected(object sender, EventArgs e)
        {
            // Device events may arrive off the UI thread, so every UI change is marshalled to the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsBusy = false;
                serialNumber.Text = ralvidorDevice.SerialNumber;
                deviceName.Text = ralvidorDevice.Type;
            });
        }

        private void UpdateForceDisplay()
        {
            if (ralvidorDevice != null && ralvidorDevice.GetDeviceSettings() != null)
            {
                // Any mode other than these two leaves the force fields' visibility unchanged.
                switch (ralvidorDevice.GetDeviceSettings().DeviceMode)
                {
                    case RALVIDORDeviceSettings.DeviceModes.ForceGauge:
                        forceDisplay.IsVisible = true;
                        forceDisplayUnit.IsVisible = true;
                        break;
                    case RALVIDORDeviceSettings.DeviceModes.VoltageGauge:
                        forceDisplay.IsVisible = false;
                        forceDisplayUnit.IsVisible = false;
                        break;
                }
            }
        }

        public void OnPoppedNavigation(Object sender, NavigationEventArgs e)
        {
            // Popped fires for every page removed from the main navigation stack, so only the
            // removal of this page triggers teardown.
            if (e.Page.Equals(this))
            {
                RemoveListenersAndDisconnect();
            }
        }

        private void RemoveListenersAndDisconnect()
        {
            // Unregister the previous handler if it exists
            ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).Popped -=
                OnPoppedNavigation;
            if (ralvidorDevice != null)
            {
                // Unsubscribe from the forms message center so we do not get duplicate calls when this page
                // appears again
                ralvidorDevice.OnConnected -= OnConnected;
                ralvidorDevice.OnInitialized -= OnInitialized;
                ralvidorDevice.OnDisconnected -= OnDisconnected;
                ralvidorDevice.OnError -= OnError;
                MessagingCenter.Unsubscribe<RALVIDORDevice, DeviceData>(this, "OnDataChanged");

                // Unregister the previous handler if it exists
                ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).Popped -=
                    OnPoppedNavigation;

                // Stop the data flow from the device and stop data transfer.
                ralvidorDevice.StopData();
                ralvidorDevice.Disconnect();
                // Nulling the device makes a second call a no-op for the device part, and clearing
                // m_initialized stops OnAppearing from calling StartData on a null device.
                ralvidorDevice = null;
                m_initialized = false;
            }
        }

        bool _dissapearing = false;
        protected override void OnAppearing()
        {
            _dissapearing = false;
            // Runs on every appearance, so the force fields follow the device mode current at that
            // time.
            UpdateForceDisplay();

            if (m_initialized == true)
            {
                ralvidorDevice.StartData();
            }
        }

        protected override void OnDisappearing()
        {
            _dissapearing = true;
        }

        private void OnInitialized(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Data is started before the message subscription below is made, so any messages
                // sent before that subscription are not received here.
                ralvidorDevice.StartData();
                m_initialized = true;
                UpdateForceDisplay();
                displays.IsVisible = true;
                displaysUnits.IsVisible = true;
                loading.IsVisible = false;
                // A monospace font on each platform, together with PadLeft(8) in
                // OnDeviceDataChanged, keeps the digits right-aligned in fixed columns.
                var monoFont = Device.OnPlatform<string>("Menlo-Regular", "Droid Sans Mono", null);
                forceDisplay.FontFamily = monoFont;
                voltageDisplay.FontFamily = monoFont;
                powerDisplay.FontFamily = monoFont;
                forceDisplayUnit.FontFamily = monoFont;
                voltageDisplayUnit.FontFamily = monoFont;
                powerDisplayUnit.FontFamily = monoFont;
                MeasureButton.IsVisible = true;
                MessagingCenter.Subscribe<RALVIDORDevice, DeviceData>(this, "OnDataChanged", OnDeviceDataChanged);
            });
        }

        private void OnDisconnected(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Teardown comes first, which also unhooks OnPoppedNavigation, so the pops below
                // do not start a second teardown.
                RemoveListenersAndDisconnect();
                // Pop back to the root page if connection is lost.
                if(this.Navigation.NavigationStack.Count > 1)
                {
                    // The alert is shown only when the chart page is on top. Otherwise the stack
                    // is popped to the root without any message.
                    if (this.Navigation.NavigationStack.Last() is RALVIDORChartView)
                    {
                        await DisplayAlert(RALVIDORRes.TOO_FAR_AWAY, RALVIDORRes.CONNECTION_TO_DEVICE_INTERRUPTED, RALVIDORRes.OK);
                    }

                    await this.Navigation.PopToRootAsync();
                }
            });
        }

        private void OnError(string errorcode)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                RemoveListenersAndDisconnect();
                // Present an error message to the user and pop back
                // to the device list
                await DisplayAlert(RALVIDORRes.Error, string.Format(RALVIDORRes.BluetoothGeneralError, errorcode), RALVIDORRes.OK);
                // Unlike OnDisconnected, this pops even when the stack holds only the root page.
                await this.Navigation.PopToRootAsync();
            });
        }

        private void OnDeviceDataChanged(RALVIDORDevice sender, DeviceData data)
        {

            // Messages that arrive before settings exist are dropped, because unit conversion and
            // limits need them.
            if(ralvidorDevice.GetDeviceSettings() == null)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // Set text fields dependent on data from the device
                try
                {
                    // Raw values are divided by 1000 before conversion and formatting. For
                    // example, a force of 12345 becomes 12.345, is formatted as "12.35", and is
                    // padded to eight characters as "   12.35".
                    forceDisplay.Text = String.Format(CultureInfo.InvariantCulture, "{0:f2}", RALVIDORDeviceSettings.ConvertNToUnit((float)data.force / 1000, ralvidorDevice.GetDeviceSettings().Unit)).PadLeft(8);
                    voltageDisplay.Text = String.Format(CultureInfo.InvariantCulture, "{0:f2}", ralvidorDevice.GetDeviceSettings().LimitVoltage((float)data.voltage / 1000)).PadLeft(8);
                    powerDisplay.Text = String.Format(CultureInfo.InvariantCulture, "{0:f2}", ralvidorDevice.GetDeviceSettings().LimitPower((float)data.power / 1000)).PadLeft(8);
                    forceDisplayUnit.Text = String.Format(CultureInfo.InvariantCulture, "{0}", ralvidorDevice.GetDeviceSettings().Unit.ToLocalizedString());
                    voltageDisplayUnit.Text = String.Format(CultureInfo.InvariantCulture, "{0}", RALVIDORRes.RALVIDORDeviceViewVoltage);
                    powerDisplayUnit.Text = String.Format(CultureInfo.InvariantCulture, "{0}", RALVIDORRes.RALVIDORDeviceViewPowerMilliAmp);
                    // Runs inside the same try, so an exception here is caught along with those
                    // from the formatting above.
                    DislayCurrentInputmV(sender, data);
                }
                catch (Exception)
                {
                }
            });

        }

        /// <summary>
        /// The value is rebuilt from the force reading and the device's gain, offset and converted
        /// SysF rather than read from the device.
        /// </summary>
        private void DislayCurrentInputmV(RALVIDORDevice sender, DeviceData data)
        {
            // Recalculate mV input
            RALVIDORDeviceSettings settings = sender.GetDeviceSettings();
            // 1000: convert to grams
            double force_g = (double)data.force / 1000;
            // With gain and N as doubles, a zero product gives an infinite or NaN result instead
            // of throwing.
            double gain = settings.Gain;
            double N = RALVIDORDeviceSettings.ConvertUnitToN(settings.SysF, settings.Unit);
            double offset = settings.Offset;
            // 10000: convert to Kg
            // Voltage: Corresponding difference voltage at the instrumentation amplifier output in mV
            double Voltage = (force_g * 10000 / (gain * N) + offset) * 9 / 10000;
            mVInput.Text = String.Format(CultureInfo.InvariantCulture, "{0:f2}", Voltage);
        }
    }
}
