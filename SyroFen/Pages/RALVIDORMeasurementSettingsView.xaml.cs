/*
 * Lets the user pick a measurement duration and sampling frequency, then opens a chart page for
 * the given device. The duration comes from an action sheet of fixed options. The frequency is
 * typed in, normalised by CleanText, parsed with invariant culture and clamped to 0.01–10.
 * Completing the entry or leaving it commits the value, and RefreshDisplay writes the stored
 * values back into the cells, so rejected input is replaced by the last accepted value.
 * StartMeasurement commits once more and passes both values to the chart page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyroFen
{
    public partial class RALVIDORMeasurementSettingsView : ContentPage
    {
        private const float MAXIMUM_FREQ = 10f;
        private const float MINIMUM_FREQ = 0.01f;

        /// <summary>
        /// Duration choices; the constructor picks index 1, so the default is 30.
        /// </summary>
        private readonly int[] _minuteOptionsInt = new int[] { 15, 30, 45, 60 };

        private int _duration;
        private RALVIDORDevice _ralvidorDevice;
        private float _frequency = 1;
        private string _title;
        private int counter;

        public RALVIDORMeasurementSettingsView(string title, RALVIDORDevice ralvidorDevice)
        {
            InitializeComponent();
            frequencyCell.Label.Text = RALVIDORRes.FREQUENCY;
            frequencyCell.Entry.PropertyChanged += OnPropertyChanged;
            frequencyCell.Entry.Completed += OnEntryChanged;
            frequencyCell.Entry.Unfocused += OnEntryChanged;
            _duration = _minuteOptionsInt[1];
            _ralvidorDevice = ralvidorDevice;
            _title = title;
            Title = title;

            if (Device.OS == TargetPlatform.Android)
            {
                Title = RALVIDORRes.Back + "   |   " + title;
            }

            durationCell.Tapped += async (sender, e) =>
            {
                var minuteOptionsString = _minuteOptionsInt.Select(x => x.ToString()).ToArray();
                var result = await DisplayActionSheet(RALVIDORRes.SELECT_DURATION, RALVIDORRes.Cancel, null, minuteOptionsString);
                if (result != null)
                {
                    // The text returned by the sheet is matched back to its index, so a null or
                    // unmatched result leaves _duration as it was.
                    for (var i = 0; i < minuteOptionsString.Length; i++)
                        if (result.Equals(minuteOptionsString[i]))
                        {
                            _duration = _minuteOptionsInt[i];
                            break;
                        }
                }

                RefreshDisplay();
            };

            RefreshDisplay();
        }

        public void TappedFrequencyLine(object sender, EventArgs e)
        {
            frequencyCell.Entry.Focus();
            // Clearing is harmless: if the entry is left empty, CheckAndSaveInterval skips parsing
            // and RefreshDisplay puts the previous frequency back.
            frequencyCell.Entry.Text = "";
        }

        private void RefreshDisplay()
        {
            durationCell.Detail = _duration.ToString();
            // Invariant culture shows a dot as the decimal separator, the same form
            // CheckAndSaveInterval parses.
            frequencyCell.Entry.Text = _frequency.ToString(CultureInfo.InvariantCulture);
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        private void OnEntryChanged(object sender, System.EventArgs e)
        {
            if (sender.Equals(frequencyCell.Entry))
            {
                CheckAndSaveInterval();
            }
        }

        private void CheckAndSaveInterval()
        {
            if (!string.IsNullOrEmpty(frequencyCell.Entry.Text))
                if (float.TryParse(CleanText(frequencyCell.Entry.Text), NumberStyles.Any, CultureInfo.InvariantCulture,
                    out var value))
                {
                    // Clamps into [MINIMUM_FREQ, MAXIMUM_FREQ], so 25 becomes 10 and 0.001 becomes
                    // 0.01; unparsable text keeps the old value.
                    _frequency = value < MINIMUM_FREQ ? MINIMUM_FREQ : value > MAXIMUM_FREQ ? MAXIMUM_FREQ : value;
                }

            RefreshDisplay();
        }

        private void StartMeasurement(object sender, EventArgs e)
        {
            // Commits text still being edited, since Completed or Unfocused may not have fired
            // before the button was pressed.
            CheckAndSaveInterval();
            var ralvidorChartView = new Pages.RALVIDORChartView(_duration, _frequency, _ralvidorDevice, _title);
            Navigation.PushAsync(ralvidorChartView);
        }

        private string CleanText(string text)
        {
            // Every comma becomes a dot; then, when the first dot is past position 0, only that
            // dot is kept, e.g. "1,2.5" becomes "1.2.5" and then "1.25".
            text = text.Replace(',', '.');
            if (text.IndexOf(".") > 0 && text.LastIndexOf(".") > text.IndexOf("."))
                while (text.LastIndexOf(".") > text.IndexOf(".")) text = text.Remove(text.LastIndexOf("."), 1);
            if (text.IndexOf(".") > 0 && text.IndexOf(",") > text.IndexOf("."))
                while (text.IndexOf(",") > text.IndexOf(".")) text = text.Remove(text.IndexOf(","), 1);
            if (text.IndexOf(",") > 0 && text.LastIndexOf(",") > text.IndexOf(","))
                while (text.LastIndexOf(",") > text.IndexOf(",")) text = text.Remove(text.LastIndexOf(","), 1);
            if (text.IndexOf(",") > 0 && text.IndexOf(".") > text.IndexOf(","))
                while (text.IndexOf(".") > text.IndexOf(",")) text = text.Remove(text.IndexOf("."), 1);
            while (text.LastIndexOf("-") > 0) text = text.Remove(text.LastIndexOf("-"), 1);
            // Minus signs after position 0 have been removed, so "-1-2" becomes "-12", which the
            // clamp later raises to 0.01.
            return text;
        }
    }
}
