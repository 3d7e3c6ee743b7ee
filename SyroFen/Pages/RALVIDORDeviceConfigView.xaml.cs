/*
 * Shows and edits one RALVIDOR device's settings: mode, output range, force unit and the numeric
 * values filter, system force, full-scale output, offset and gain. Edits go through the shared
 * RALVIDORDeviceSettings object. Each change triggers RefreshDisplay(true), which reloads from the
 * device and then redraws every cell through RefreshWithoutLoading. Settings stay visible but the
 * Share and Calibrate toolbar items are withheld until a four-character code is entered in the
 * password overlay. Leaving the page commits any pending edit and then calls SaveToFlash, so every
 * edit made here is persisted on exit.
 */
using SyroFen.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;

namespace SyroFen
{
    
    public partial class RALVIDORDeviceConfigView : ContentPage
    {
        /// <summary>
        /// Shared with the calibrate page, so changes made there show up here once it is refreshed.
        /// </summary>
        private readonly RALVIDORDeviceSettings ralvidorDeviceSettings;

        /// <summary>
        /// Entry whose value has not been written yet; it is flushed before another entry is
        /// written and when the page disappears.
        /// </summary>
        private EntryCell dirtyCell = null;
        /// <summary>
        /// Set when the calibrate page is pushed so OnAppearing reloads from the device instead of
        /// only redrawing cached values.
        /// </summary>
        private bool refreshFromCalibrate = false;

        /// <summary>
        /// Plain title kept for the shared file, because the Android title below has the back label
        /// prefixed to it.
        /// </summary>
        private string deviceIdTitle;

        public RALVIDORDeviceConfigView(RALVIDORDeviceSettings ralvidorDeviceSettings, string title)
        {
            InitializeComponent();
            deviceIdTitle = title;

            this.Title = title;
            if(Device.OS == TargetPlatform.Android)
            {
                this.Title = RALVIDORRes.Back + "   |   " + title;  //ugly hack to get back button at least somewhat visible since .net app bar can't be found
            }
            NavigationPage.SetBackButtonTitle(this, RALVIDORRes.Back);

            this.ralvidorDeviceSettings = ralvidorDeviceSettings;

            CalibrateButton.Clicked += (sender, e) =>
            {
                // The same settings instance is passed on, so calibration results land in the
                // object this page displays.
                var calibratePage = new RALVIDORCalibrateView(ralvidorDeviceSettings, title);
                Navigation.PushAsync(calibratePage);
                refreshFromCalibrate = true;
            };

            modeDisplay.Tapped += async (sender, e) =>
            {
                string actionF = RALVIDORRes.MODE_FORCE;
                string actionV = RALVIDORRes.MODE_VOLTAGE;
                // Any answer, including cancel or dismiss, falls through to RefreshDisplay(true),
                // so the device is re-read even when nothing was chosen.
                string result = await DisplayActionSheet(RALVIDORRes.MODE_SELECT, RALVIDORRes.Cancel, null, actionF, actionV);

                if (actionF.Equals(result))
                {
                    ralvidorDeviceSettings.SetMode(RALVIDORDeviceSettings.DeviceModes.ForceGauge);
                }
                else if (actionV.Equals(result))
                {
                    ralvidorDeviceSettings.SetMode(RALVIDORDeviceSettings.DeviceModes.VoltageGauge);
                }

                RefreshDisplay(true);
            };

            outputDisplay.Tapped += async (sender, e) =>
            {
                string actionFrom0 = RALVIDORRes.MODE_020;
                string actionTo420 = RALVIDORRes.MODE_420;
                string result = await DisplayActionSheet(RALVIDORRes.MODE_SELECT, RALVIDORRes.Cancel, null, actionFrom0, actionTo420);

                if (actionFrom0.Equals(result))
                {
                    ralvidorDeviceSettings.SetOutput(RALVIDORDeviceSettings.OutputModes.Mode020);
                }
                else if (actionTo420.Equals(result))
                {
                    ralvidorDeviceSettings.SetOutput(RALVIDORDeviceSettings.OutputModes.Mode420);
                }

                RefreshDisplay(true);
            };

            unitDisplay.Tapped += async (sender, e) =>
            {
                // One option per enum value below NumberOfUnits; with NumberOfUnits equal to 3 the
                // sheet offers units 0, 1 and 2, and the chosen index is cast back to the enum.
                var actions = new string[(int)RALVIDORDeviceSettings.ForceUnit.NumberOfUnits];
                for (int i  = 0; i < actions.Length; i++)
                {
                    actions[i] = ((RALVIDORDeviceSettings.ForceUnit)i).ToLocalizedString();
                }

                var result = await DisplayActionSheet(RALVIDORRes.UNIT_SELECT, RALVIDORRes.Cancel, null, actions);

                for (int i = 0; i < actions.Length; i++)
                {
                    if (actions[i].Equals(result))
                    {
                        ralvidorDeviceSettings.SetUnit((RALVIDORDeviceSettings.ForceUnit)i);
                    }
                }

                RefreshDisplay(true);
            };

            // Adds or removes the force-only cells before the first draw so the table matches the
            // current mode.
            UpdateCellVisibility();
            RefreshUnitLabels();

            // Without the code the toolbar is cleared; with it, the overlay is hidden and the
            // toolbar is left as loaded, since addCalibrate is false and nothing is re-added.
            if (!ralvidorDeviceSettings.PasswordEntered)
            {
                HideSettings();
            }
            else
            {
                HidePassword(false);
            }
        }


        /// <summary>
        /// The value from SerializeJSON is passed to ShareFile as the file to share, named after
        /// the device title rather than the page title.
        /// </summary>
        private async void OnShareButtonClicked(object sender, EventArgs args)
        {
            var request = new Xamarin.Essentials.ShareFileRequest
            {
                Title = this.Title,
                File = new Xamarin.Essentials.ShareFile(ralvidorDeviceSettings.SerializeJSON(this.deviceIdTitle))
            };
            await Xamarin.Essentials.Share.RequestAsync(request);
        }
        

        /// <summary>
        /// Acts only once exactly four characters are present; a wrong code shows an alert, which
        /// is not awaited, and clears the entry for another try.
        /// </summary>
        private void OnPWChanged(object sender, EventArgs e)
        {
            var entry = ((EntryCell)sender);

            if (entry.Text != null && entry.Text.Length == 4)
            {
                if ("0000".Equals(entry.Text))
                {
                    ralvidorDeviceSettings.PasswordEntered = true;
                    HidePassword(true);
                }
                else
                {
                    DisplayAlert(RALVIDORRes.INVALID_PASSWORD, "", "Ok");
                    entry.Text = "";
                }
            }
        }

        /// <summary>
        /// Removes Share and Calibrate until HidePassword(true) adds them back.
        /// </summary>
        private void HideSettings()
        {
            this.ToolbarItems.Clear();
        }

        /// <summary>
        /// Guarded by the overlay's visibility so the toolbar items are added only once, even if
        /// this runs again.
        /// </summary>
        private void HidePassword(bool addCalibrate)
        {
            if (pwView.IsVisible)
            {
                pwView.IsVisible = false;
                pwBgView.IsVisible = false;
                pwEntry.SetFocus(false);

                //ugly fix for android but no other available option
                if (Device.OS == TargetPlatform.Android)
                {
                    FixAndroid();
                }

                if (addCalibrate)
                {
                    this.ToolbarItems.Add(ShareButton);
                    this.ToolbarItems.Add(CalibrateButton);
                }
            }
        }

        /// <summary>
        /// Appends a blank 10-unit-high text cell to each section and asks the platform keyboard
        /// service to close the keyboard; nothing here awaits.
        /// </summary>
        private async void FixAndroid()
        {
            var dummyCell = new TextCell {Text=" ", Height = 10 };
            var dummyCell2 = new TextCell { Text = " ", Height = 10 };

            baseSection.Add(dummyCell);
            valueSection.Add(dummyCell2);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        protected override void OnAppearing()
        {
            if (!ralvidorDeviceSettings.PasswordEntered)
            {
                // Focuses the code entry so the keyboard opens straight away while the overlay is
                // up.
                pwEntry.SetFocus(true);
            }

            if (refreshFromCalibrate)
            {
                RefreshDisplay(true);
                refreshFromCalibrate = false;
            }
            else
            {
                RefreshDisplay(false);
            }
        }

        /// <summary>
        /// Also runs when the calibrate page is pushed, so values are saved before calibration
        /// begins.
        /// </summary>
        protected override void OnDisappearing()
        {
            if (dirtyCell != null)
            {
                CellValueChanged(dirtyCell);
                dirtyCell = null;
            }
            ralvidorDeviceSettings.SaveToFlash();
        }

        /// <summary>
        /// IsBusy shows the page's busy state while the overlay is up.
        /// </summary>
        private void OnStartLoading()
        {
            DependencyService.Get<ILoadingOverlay>().Show(RALVIDORRes.Loading);
            IsBusy = true;
        }

        private void OnStopLoading()
        {
            DependencyService.Get<ILoadingOverlay>().Hide();
            IsBusy = false;
        }

        private void RefreshUnitLabels()
        {
            // Both labels embed the current unit name via a format placeholder, so they must be
            // rebuilt whenever the unit changes.
            sysFEntry.Label = string.Format(CultureInfo.InvariantCulture, RALVIDORRes.SYS_F, ralvidorDeviceSettings.Unit.ToLocalizedString());
            fmOutEntry.Label = string.Format(CultureInfo.InvariantCulture, RALVIDORRes.FMOUT, ralvidorDeviceSettings.Unit.ToLocalizedString());
        }

        /// <summary>
        /// With delay false only cached values are redrawn; with true the device is read first. A
        /// failed read shows a timeout alert but the redraw still runs with the cached values.
        /// </summary>
        private async void RefreshDisplay(bool delay)
        {
            OnStartLoading();

            if (delay)
            {
                // The short pause lets the overlay appear before the device read starts.
                await Task.Delay(50); //show loading overlay bug workaround

                try
                {
                    await ralvidorDeviceSettings?.RefreshData();

                }
                catch (Exception e)
                {
                    await DisplayAlert("Timeout", "Kommunikations-Timeout", "OK");
                }
            }
            RefreshWithoutLoading();

            OnStopLoading();
        }

        /// <summary>
        /// Puts the UI update on the main thread. Each editable entry shows the current value as
        /// its placeholder and its text is cleared, so an empty entry means nothing is pending.
        /// </summary>
        private void RefreshWithoutLoading()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (ralvidorDeviceSettings.DeviceMode)
                {
                    case RALVIDORDeviceSettings.DeviceModes.ForceGauge:
                        modeDisplay.Detail = RALVIDORRes.MODE_FORCE;
                        break;
                    case RALVIDORDeviceSettings.DeviceModes.VoltageGauge:
                        modeDisplay.Detail = RALVIDORRes.MODE_VOLTAGE;
                        break;
                }

                switch (ralvidorDeviceSettings.OutputMode)
                {
                    case RALVIDORDeviceSettings.OutputModes.Mode020:
                        outputDisplay.Detail = RALVIDORRes.MODE_020;
                        break;
                    case RALVIDORDeviceSettings.OutputModes.Mode420:
                        outputDisplay.Detail = RALVIDORRes.MODE_420;
                        break;
                }

                // One decimal place in invariant culture, so a filter of 2.345 shows as "2.3".
                filterEntry.Placeholder = string.Format(CultureInfo.InvariantCulture, "{0:f1}", ralvidorDeviceSettings.Filter);
                filterEntry.Text = "";

                var isVisible = ralvidorDeviceSettings.DeviceMode == RALVIDORDeviceSettings.DeviceModes.ForceGauge;
                // Runs inside the queued update so the cell layout follows a mode change before
                // the force-only cells are filled.
                UpdateCellVisibility();

                if (isVisible)
                {
                    unitDisplay.Detail = ralvidorDeviceSettings.Unit.ToLocalizedString();
                    // Rounded to three places, so 1.23456 is shown as "1.235".
                    sysFEntry.Placeholder = Math.Round(ralvidorDeviceSettings.SysF, 3).ToString(CultureInfo.InvariantCulture);
                    sysFEntry.Text = "";
                    fmOutEntry.Placeholder = Math.Round(ralvidorDeviceSettings.FmOut, 3).ToString(CultureInfo.InvariantCulture);
                    fmOutEntry.Text = "";
                }

                offsetEntry.Placeholder = ralvidorDeviceSettings.Offset.ToString();
                offsetEntry.Text = "";
                gainEntry.Placeholder = string.Format(CultureInfo.InvariantCulture, "{0:f3}", ralvidorDeviceSettings.Gain);
                gainEntry.Text = "";

                RefreshUnitLabels();
            });
        }

        /// <summary>
        /// Whether unitDisplay is in the base section marks the state of all three force-only
        /// cells, which are always inserted and removed together. The fixed indices assume the base
        /// section holds at least three cells and the value section at least one.
        /// </summary>
        private void UpdateCellVisibility()
        {
            if (ralvidorDeviceSettings.DeviceMode == RALVIDORDeviceSettings.DeviceModes.ForceGauge)
            {
                if (!baseSection.Contains(unitDisplay))
                {
                    baseSection.Insert(3, unitDisplay);
                    valueSection.Insert(1, sysFEntry);
                    valueSection.Insert(2, fmOutEntry);
                }
            }
            else
            {
                if (baseSection.Contains(unitDisplay))
                {
                    baseSection.Remove(unitDisplay);
                    valueSection.Remove(sysFEntry);
                    valueSection.Remove(fmOutEntry);
                }
            }
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// A different pending entry is written first so two edits are not lost when focus moves
        /// between cells.
        /// </summary>
        private void OnEntryChanged(object sender, EventArgs e)
        {
            if (dirtyCell != null && dirtyCell != sender)
            {
                CellValueChanged(dirtyCell);
                dirtyCell = null;
            }

            CellValueChanged(sender);
        }

        /// <summary>
        /// Every write is followed by a full device reload, so the displayed value is what the
        /// device reports back.
        /// </summary>
        private void CellValueChanged(object sender)
        {
            WriteValue(sender);
            RefreshDisplay(true);
        }

        /// <summary>
        /// Commas become dots, only the first dot is kept and any minus sign not at the start is
        /// removed. For example "1,234.5" becomes "1.234.5", then "1.2345", and "-3-4" becomes
        /// "-34".
        /// </summary>
        private string CleanText(string text)
        {
            text = text.Replace(',', '.'); //hot fix? some device number lang settings use , as decimal separator

            // A leading dot gives index 0, so no duplicates are removed in that case.
            if (text.IndexOf(".") > 0) //clean multiple . and , from string
            {
                while (text.LastIndexOf(".") > text.IndexOf(".")) {
                    text = text.Remove(text.LastIndexOf("."), 1);
                }
                while (text.IndexOf(",") > text.IndexOf("."))
                {
                    text = text.Remove(text.IndexOf(","), 1);
                }
            }
            else if (text.IndexOf(",") > 0)
            {
                while (text.LastIndexOf(",") > text.IndexOf(","))
                {
                    text = text.Remove(text.LastIndexOf(","), 1);
                }
                while (text.IndexOf(".") > text.IndexOf(","))
                {
                    text = text.Remove(text.IndexOf("."), 1);
                }
            }
            while (text.LastIndexOf("-") > 0)
            {
                text = text.Remove(text.LastIndexOf("-"), 1);
            }
            return text;
        }

        /// <summary>
        /// Only the entry that raised the event is written, and only if its text is non-empty and
        /// parses in invariant culture; unparsable text is ignored and the refresh then clears it.
        /// </summary>
        private void WriteValue(object sender)
        {
            var entry = sender as EntryCell;

            if (entry.Equals(filterEntry) && !string.IsNullOrEmpty(filterEntry.Text))
            {
                if (float.TryParse(CleanText(filterEntry.Text), NumberStyles.Any, CultureInfo.InvariantCulture, out float value))
                {
                    ralvidorDeviceSettings.SetFilter(value);
                }
            }
            else if (entry.Equals(sysFEntry) && !string.IsNullOrEmpty(sysFEntry.Text))
            {
                if (float.TryParse(CleanText(sysFEntry.Text), NumberStyles.Any, CultureInfo.InvariantCulture, out float value))
                {
                    ralvidorDeviceSettings.SetSysF(value);
                }
            }
            else if (entry.Equals(fmOutEntry) && !string.IsNullOrEmpty(fmOutEntry.Text))
            {
                if (float.TryParse(CleanText(fmOutEntry.Text), NumberStyles.Any, CultureInfo.InvariantCulture, out float value))
                {
                    ralvidorDeviceSettings.SetFmOut(value);
                }
            }
            else if (entry.Equals(offsetEntry) && !string.IsNullOrEmpty(offsetEntry.Text))
            {
                // Offset is parsed as an integer; with NumberStyles.Any "12.0" gives 12, while
                // "12.5" fails and is dropped.
                if (int.TryParse(CleanText(offsetEntry.Text), NumberStyles.Any, CultureInfo.InvariantCulture, out int value))
                {
                    ralvidorDeviceSettings.SetOffset(value);
                }
            }
            else if (entry.Equals(gainEntry) && !string.IsNullOrEmpty(gainEntry.Text))
            {
                if (float.TryParse(CleanText(gainEntry.Text), NumberStyles.Any, CultureInfo.InvariantCulture, out float value))
                {
                    ralvidorDeviceSettings.SetGain(value);
                }
            }
        }
    }
}
