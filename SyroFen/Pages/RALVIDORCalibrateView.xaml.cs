/*
 * Runs a Xamarin.Forms calibration page over a device settings object that is passed in. The
 * constructor keeps the weight entry in force gauge mode, or the voltage entry otherwise, and
 * removes the other one. Calibrate reads the kept entry, converts force values to newtons, scales
 * by 1000 and passes the integer to the settings object. Tapping the background logo three times
 * adds a serial section whose tappable cell sends an integer to SetSerial.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using System.ComponentModel;
using System.Globalization;
using XLabs.Forms.Controls;
using Xamarin.Forms.Xaml;

namespace SyroFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RALVIDORCalibrateView : ContentPage
    {

        /// <summary>
        /// Set once in the constructor and used by every handler; DeviceMode is read again in
        /// Calibrate, so it must match the entry kept at construction.
        /// </summary>
        readonly RALVIDORDeviceSettings ralvidorDeviceSettings;
        /// <summary>
        /// A cell whose edit is still pending; when not null it is passed to ValueChanged and
        /// cleared, either when a different cell changes or when the page disappears.
        /// </summary>
        EntryCell dirtyCell = null;
        EntryCell serialCell = null;
        /// <summary>
        /// Ensures the serial section is inserted at most once, because every tap from the third
        /// onward reaches this check.
        /// </summary>
        bool added = false;
        /// <summary>
        /// Never reset, so the taps need not be consecutive.
        /// </summary>
        int tapcount = 0;
        void Tapped()
        {
            tapcount++;
            if (tapcount >= 3)
            {
                if (!added)
                {
                    added = true;
                    var serialSection = new TableSection("Serial");
                    // The placeholder shows the device's current serial number, and Text starts
                    // empty so that number is visible.
                    serialCell = new MyEntryCell { Label = "Serial", Placeholder = RALVIDORDevice.CurrentDevice.SerialNumber, XAlign = TextAlignment.End, Keyboard = Keyboard.Numeric, Text = "", LabelColor = new Color(0.66666666666666663) };
                    serialSection.Add(serialCell);
                    var btn = new StackLayout { Padding = new Thickness(16, 0, 16, 0), Children =
                    {
                       new Label
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            Text = "> Set Serial",
                            TextColor = new Color(0.66666666666666663),
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        }
                    } };
                    var setSerialCell = new ViewCell { View = btn };
                    serialSection.Add(setSerialCell);
                    // The view cell acts as the "Set Serial" button through its Tapped event.
                    setSerialCell.Tapped += SerialButtonClicked;
                    listView.Root.Add(serialSection);
                }
            }
        }

        public RALVIDORCalibrateView(RALVIDORDeviceSettings ralvidorDeviceSettings, string title)
        {
            InitializeComponent();
            Title = title;
            if (Device.OS == TargetPlatform.Android)
            {
                // On Android the back label is put in front of the title.
                Title = RALVIDORRes.Back + "   |   " + title;
            }
            this.ralvidorDeviceSettings = ralvidorDeviceSettings;
            // The same mode test in Calibrate picks which entry to read, so only the entry left in
            // the section is ever used.
            if (ralvidorDeviceSettings.DeviceMode == RALVIDORDeviceSettings.DeviceModes.ForceGauge)
            {
                inputSection.Remove(voltageEntry);
                weightEntry.Label = string.Format(CultureInfo.InvariantCulture, RALVIDORRes.CalibrationWeight, ralvidorDeviceSettings.Unit.ToLocalizedString());
                weightEntry.Placeholder = "10";
                weightEntry.Text = "";
            }
            else
            {
                inputSection.Remove(weightEntry);
                voltageEntry.Placeholder = "10";
                voltageEntry.Text = "";
            }
            // Each tap on the logo calls Tapped; the third and later taps can show the serial
            // section.
            BackgroundView.Logo.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Tapped(); }) });
        }
        void SerialButtonClicked(object sender, EventArgs e) {
            try
            {
                // int.Parse throws on empty, non-numeric or out-of-range text, and the catch turns
                // that into an alert. On success the placeholder keeps the new serial and the
                // field is cleared.
                var newSerial = int.Parse(serialCell.Text);
                ralvidorDeviceSettings.SetSerial(newSerial);
                serialCell.Placeholder = serialCell.Text;
                serialCell.Text = "";
            }
            catch (Exception) { 
                DisplayAlert("Invalid Serial", "Please check your input", "OK");
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Flushes a pending edit so that it is not lost when leaving the page.
            if (dirtyCell != null)
            {
                ValueChanged(dirtyCell);
                dirtyCell = null;
            }
        }
        
        public void DoOffset(object o, EventArgs e)
        {
            ralvidorDeviceSettings.DoOffset();
            DisplayAlert(RALVIDORRes.Offsetabgleich, RALVIDORRes.Executed, RALVIDORRes.OK);

        }
        public void Calibrate(object o, EventArgs e)
        {
            double value;
            // Invariant culture means the decimal separator is always '.', whatever the phone's
            // language.
            if (double.TryParse(ralvidorDeviceSettings.DeviceMode == RALVIDORDeviceSettings.DeviceModes.ForceGauge ? weightEntry.Text : voltageEntry.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                if (ralvidorDeviceSettings.DeviceMode == RALVIDORDeviceSettings.DeviceModes.ForceGauge)
                {
                    value = RALVIDORDeviceSettings.ConvertUnitToN(value, ralvidorDeviceSettings.Unit);
                }
                //value is in N, device requests mN
                int uvalue = (int)(value * 1000);
                // The cast truncates toward zero, so 2.5 becomes 2500 and 0.0019 becomes 1.
                // Voltage input gets the same factor, so an entry of 10 sends 10000.
                ralvidorDeviceSettings.Calibrate(ralvidorDeviceSettings.DeviceMode, uvalue);
                if (ralvidorDeviceSettings.DeviceMode == RALVIDORDeviceSettings.DeviceModes.ForceGauge)
                {
                    // Shows the value actually sent, turned back into the user's unit with two
                    // decimals, so any truncation is visible.
                    weightEntry.Placeholder = string.Format(CultureInfo.InvariantCulture, "{0:f2}", RALVIDORDeviceSettings.ConvertNToUnit((float)uvalue / 1000.0f, ralvidorDeviceSettings.Unit));
                    weightEntry.Text = "";
                }
                else
                {
                    voltageEntry.Placeholder = string.Format(CultureInfo.InvariantCulture, "{0:f2}", (float)uvalue / 1000.0f);
                    voltageEntry.Text = "";
                }
                DisplayAlert(RALVIDORRes.Calibrate_Navbar, RALVIDORRes.Executed, RALVIDORRes.OK);
            }
            else
            {
                DisplayAlert(RALVIDORRes.Calibrate_Navbar, RALVIDORRes.InvalidInput, RALVIDORRes.OK);
            }
        }
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        void OnEntryChanged(object sender, EventArgs e)
        {
            // Reports the earlier pending cell before the current sender, so edits are passed on
            // in the order the cells were left.
            if (dirtyCell != null && dirtyCell != sender)
            {
                ValueChanged(dirtyCell);
                dirtyCell = null;
            }
            ValueChanged(sender);
        }

        void ValueChanged(object sender)
        {
        }
    }
}
