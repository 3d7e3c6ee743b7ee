/*
 * Records force readings from a device into a CSV file and a live chart over a fixed duration,
 * with a countdown on screen. Device data messages are converted and added to two buffers. A
 * measurement timer at the chosen frequency reduces the file buffer to its most extreme value and
 * writes one row. A separate graph timer does the same for the chart, paced so that the whole run
 * gives about 4000 points. Recording ends when the duration elapses, when the stop button is
 * pressed or when the page disappears; then the timers end and the file can be shared.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Essentials;
using TrendRecording;
using Timer = System.Timers.Timer;
using SyroFen.Services;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using Telerik.XamarinForms.Chart;
using System.Collections.Generic;

namespace SyroFen.Pages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RALVIDORChartView : ContentPage {
        /// <summary>
        /// Target chart point count for a whole run; getGraphFrequency divides it by the duration
        /// in seconds to get the graph tick rate.
        /// </summary>
        private const int MAX_GRAPH_STORED_VALS = 4000;
        private RALVIDORDevice _ralvidorDevice;
        /// <summary>
        /// Last converted force, used when a tick has too few buffered values to reduce.
        /// </summary>
        private float _mostRecentMeasuredValue;

        /// <summary>
        /// The file and graph timers run at different periods and each clears only its own buffer,
        /// so every reading is added to both lists.
        /// </summary>
        private List<float> _accumulatedForcesGraph;
        private List<float> _accumulatedForcesFile;

        private int _durationSeconds;
        private Stopwatch _elapsedTimeStopwatch;
        public Recorder<MeasurementEntry> _recorder;

        private ObservableCollection<GraphEntry> _graphList;

        public ObservableCollection<GraphEntry> GraphList {
            get { return _graphList; }
            set {
                _graphList = value;
                OnPropertyChanged("GraphList");
            }
        }

        /// <summary>
        /// Set by StopRecording; the three timer callbacks return its negation, so they stop
        /// repeating, and OnDataChanged stops buffering once it is true.
        /// </summary>
        private bool _recordingFinished;

        public RALVIDORChartView(int durationMinutes, float frequencyHz, RALVIDORDevice ralvidorDevice, String title) {
            this.BindingContext = this;
            DependencyService.Get<INativeTasks>().ExecuteTask("screenorientationSensor", null);
            DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;

            _durationSeconds = durationMinutes * 60;
            _ralvidorDevice = ralvidorDevice;
            Title = title;
            if (Device.OS == TargetPlatform.Android) {
                Title = RALVIDORRes.Back + "   |   " + title;
            }

            InitializeComponent();
            if (DeviceDisplay.MainDisplayInfo.Height <= 2560) // small iPhones
            {
                ChartWrapper.HeightRequest = 200;
            }

            // Started before the timers, so CSV timestamps, chart minutes and the countdown all
            // measure from page construction.
            _elapsedTimeStopwatch = Stopwatch.StartNew();

            // Setup CSV Recording
            string dateTime = DateTime.Now.ToString("yyyy-M-d_dddd_HH:mm:ss");
            string csvFileName = "RALVIDOR EMGZ310.ComACT_" + _ralvidorDevice.SerialNumber + "_" + dateTime + ".csv";
            string csvFilePath = Path.Combine(FileSystem.CacheDirectory, csvFileName);
            string metadata = ralvidorDevice.GetDeviceSettings().RawJSON();
            // The converter receives the localized unit name and the recording receives the device
            // settings JSON as metadata.
            _recorder = Recorder<MeasurementEntry>.CreateNewRecording(new CSVMeasurementEntryConverter(ralvidorDevice.GetDeviceSettings().Unit.ToLocalizedString()), csvFilePath,
                metadata);

            GraphList = new ObservableCollection<GraphEntry>();
            _accumulatedForcesFile = new List<float>();
            _accumulatedForcesGraph = new List<float>();
            // All three subscriptions are removed again in OnDisappearing.
            MessagingCenter.Subscribe<RALVIDORDevice, DeviceData>(this, "OnDataChanged",
                OnDataChanged);
            MessagingCenter.Subscribe<App>(this, "OnSleep", OnSleep);
            MessagingCenter.Subscribe<App>(this, "OnResume", OnResume);

            ExportButton.IsVisible = false;
            StartSecondsTicker();
            // For example, 10 Hz gives a CSV row every 0.1 s.
            float measurementTickerPeriod = 1 / frequencyHz;
            StartMeasurementTicker(measurementTickerPeriod);
            StartGraphTicker(1 / getGraphFrequency(durationMinutes));

            UpdateDisplayTime();
        }

        /// <summary>
        /// For a 10 minute run this gives 4000 / 600 ≈ 6.67 Hz, so the graph timer fires about
        /// every 0.15 s regardless of the CSV frequency.
        /// </summary>
        private float getGraphFrequency(int measurementDurationMinutes) {
            float measurementDurationInSeconds = measurementDurationMinutes * 60f;
            return MAX_GRAPH_STORED_VALS / measurementDurationInSeconds;
        }

        /// <summary>
        /// Paired with OnResume, which cancels all notifications when the app returns.
        /// </summary>
        private void OnSleep(App obj) {
            DependencyService.Get<INotificationManager>().ScheduleNotification(RALVIDORRes.MEASURMENT_WILL_STOP, RALVIDORRes.OPEN_THE_APP_TO_CONTINUE_THE_MEASUREMENT);
        }

        private void OnResume(App obj) {
            DependencyService.Get<INotificationManager>().cancelAll();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Sends the "cannotSleep" native task; OnDisappearing sends "canSleep" to undo it.
            DependencyService.Get<INativeTasks>().ExecuteTask("cannotSleep", null);
            if (Device.RuntimePlatform == Device.iOS) {
                CrossDeviceOrientation.Current.UnlockOrientation();
            }
        }

        /// <summary>
        /// Orientations other than Portrait and Landscape leave the current layout unchanged.
        /// </summary>
        private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e) {
            var displayInfo = e.DisplayInfo;
            if (displayInfo.Orientation == DisplayOrientation.Portrait) {
                PortraitLayout();
            } else if (displayInfo.Orientation == DisplayOrientation.Landscape) {
                LandscapeLayout();
            }
        }

        private void PortraitLayout() {
            MainLayout.Margin = new Thickness(0, 57, 0, 0);
            LineTwo.IsVisible = true;
            LineThree.IsVisible = true;
            BackgroundView.Logo.IsVisible = true;
            MeasurementContainer.Direction = FlexDirection.Column;
            FlexLayout.SetGrow(ChartWrapper, 0.7f);
            MeasurementContainer.AlignItems = FlexAlignItems.Stretch;
            Thickness thickness = new Thickness(0);
            ChartWrapper.Margin = thickness;
            MeasurementContainer.Margin = thickness;
        }

        private void LandscapeLayout() {
            MainLayout.Margin = 0;
            LineTwo.IsVisible = false;
            LineThree.IsVisible = false;
            BackgroundView.Logo.IsVisible = false;
            MeasurementContainer.Direction = FlexDirection.Row;
            FlexLayout.SetGrow(ChartWrapper, 2);
            MeasurementContainer.AlignItems = FlexAlignItems.Center;
            // Set iPhone shape offset
            Thickness safeAreaInsets = this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
            // Uses the largest of the four safe-area insets on both the left and the right, so the
            // content clears the screen cutout whichever side it is on; insets of 0, 21, 44 and 0
            // give a 44 margin on both sides.
            double maxInset = Math.Max(Math.Max(Math.Max(safeAreaInsets.Top, safeAreaInsets.Bottom), safeAreaInsets.Left), safeAreaInsets.Right);
            Thickness thickness = new Thickness(maxInset, 0, maxInset, 0);
            ChartWrapper.Margin = thickness;
            MeasurementContainer.Margin = thickness;
        }

        private void OnDataChanged(RALVIDORDevice sender, DeviceData data) {
            // Called before the finished check, so the live readout keeps updating after recording
            // has stopped.
            UpdateForceUI(data.force);
            if (_recordingFinished) {
                return;
            }

            // The raw value is scaled by 1/1000 before unit conversion, the same as in
            // UpdateForceUI.
            double force = RALVIDORDeviceSettings.ConvertNToUnit(data.force / 1000f, _ralvidorDevice.GetDeviceSettings().Unit);
            _accumulatedForcesFile.Add((float)force);
            _accumulatedForcesGraph.Add((float)force);
            _mostRecentMeasuredValue = (float)force;
        }
        
        private void StartMeasurementTicker(float period) {
            // Device.StartTimer repeats while the callback returns true. The return value is read
            // before the queued main-thread work runs, so one more tick can fire after the stop;
            // the inner check ignores it.
            Device.StartTimer(TimeSpan.FromSeconds(period), () => {
                Device.BeginInvokeOnMainThread(() => {
                    if (_recordingFinished) {
                        return;
                    }
                    RecordLastMeasuredRawForce();

                    // The run stops on the first measurement tick at which the elapsed time
                    // reaches the duration, so it can end up to one period late.
                    if (_elapsedTimeStopwatch.ElapsedMilliseconds / 1000f >= _durationSeconds) {
                        StopRecording();
                    }
                });

                return !_recordingFinished;
            });
        }

        private void StartGraphTicker(float period) {
            Device.StartTimer(TimeSpan.FromSeconds(period), () => {
                Device.BeginInvokeOnMainThread(() => {
                    if (_recordingFinished) {
                        return;
                    }
                    RecordAccumulatedForceToGraph();
                });
                return !_recordingFinished;
            });
        }
        
        private void RecordLastMeasuredRawForce() {
            // Without settings the tick writes nothing and keeps the buffer, so its values join
            // the next row.
            if (_ralvidorDevice.GetDeviceSettings() == null) return;
            long ms = _elapsedTimeStopwatch.ElapsedMilliseconds;
            float measuredValue;
            // With no new reading since the last row, the previous force is written again, giving
            // one row per tick.
            if (this._accumulatedForcesFile.Count > 0) {
                measuredValue = getExtremeValue(this._accumulatedForcesFile);
            } else {
                measuredValue = _mostRecentMeasuredValue;
            }
            _recorder.AddToFile(new MeasurementEntry()
            {
                timestampMillis = ms,
                force = measuredValue,
            });
            _accumulatedForcesFile.Clear();
        }

        /// <summary>
        /// Returns the maximum or the minimum, whichever is farther from the mean, so a short spike
        /// is kept rather than averaged away. For [1, 2, 9] the mean is 4, and 9 − 4 = 5 &gt; 4 − 1
        /// = 3, so 9 is returned. For [1, 8, 9] the mean is 6, and 3 is not greater than 5, so 1 is
        /// returned; ties also go to the minimum. Average throws on an empty list, so callers check
        /// Count first.
        /// </summary>
        private static float getExtremeValue(List<float> values) {
            float average = values.Average();
            float highest = values.Max();
            float lowest = values.Min();
            bool highestIsMoreExtreme = highest - average > average - lowest;
            return highestIsMoreExtreme ? highest : lowest;
        }

        private void RecordAccumulatedForceToGraph() {
            float measuredValue;
            // With exactly one buffered value this gives the same result as the fallback, because
            // that value is also the most recent reading.
            if (this._accumulatedForcesGraph.Count > 1) {
                measuredValue = getExtremeValue(this._accumulatedForcesGraph);
            } else {
                measuredValue = _mostRecentMeasuredValue;
            }
            
            float timestampInMinutes = _elapsedTimeStopwatch.ElapsedMilliseconds / 1000f / 60;
            GraphList.Add(new GraphEntry() {
                timestampInMinutes = timestampInMinutes,
                force = measuredValue,
            });
            // The major step is the elapsed minutes over 10, rounded up; at 25 minutes it is 3,
            // which keeps about ten labelled ticks however long the run has gone.
            int majorStepFactor = 10; // 10 displayed ticks means 11 data lines
            int majorStep = (int)Math.Ceiling(timestampInMinutes / majorStepFactor);
            (chart.HorizontalAxis as NumericalAxis).MajorStep = majorStep;

            // Cleared after every graph point, so each point reflects only the readings since the
            // previous point.
            _accumulatedForcesGraph.Clear();
        }

        protected override void OnDisappearing() {
            // Stops and closes the recording before unsubscribing, so the file is complete even
            // when the user leaves mid-run.
            if (!_recordingFinished) {
                StopRecording();  // iOS walking away while recording triggers this
            }
            
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<RALVIDORDevice, DeviceData>(this,
                "OnDataChanged");
            MessagingCenter.Unsubscribe<App>(this, "OnSleep");
            MessagingCenter.Unsubscribe<App>(this, "OnResume");
            DeviceDisplay.MainDisplayInfoChanged -= OnMainDisplayInfoChanged;
            // Undoes the settings made at construction and in OnAppearing, returning the app to
            // portrait and allowing sleep again.
            DependencyService.Get<INativeTasks>().ExecuteTask("canSleep", null);
            DependencyService.Get<INativeTasks>().ExecuteTask("screenorientationPortrait", null);
            if (Device.RuntimePlatform == Device.iOS) {
                CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
            }
        }

        void UpdateForceUI(int rawForceData) {
            if (_ralvidorDevice.GetDeviceSettings() == null) return;
            // Formats with the invariant culture to two decimals, for example "12.35" followed by
            // the localized unit, whatever the device locale.
            forceDisplay.Text = string.Format(CultureInfo.InvariantCulture, "{0:f2}", RALVIDORDeviceSettings.ConvertNToUnit(rawForceData / 1000f, _ralvidorDevice.GetDeviceSettings().Unit)) + " " + _ralvidorDevice.GetDeviceSettings().Unit.ToLocalizedString();
        }
        private void StartSecondsTicker() {
            Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                Device.BeginInvokeOnMainThread(() => {
                    if (_recordingFinished) {
                        return;
                    }
                    UpdateDisplayTime();
                });
                return !_recordingFinished;
            });

        }

        private void StopRecordingClicked(object sender, EventArgs eventArgs) {
            StopRecording();
        }

        /// <summary>
        /// Refreshes the countdown before setting the flag, because the seconds ticker skips
        /// updates once the flag is true. The stop button is then swapped for the export button.
        /// </summary>
        private void StopRecording() {
            UpdateDisplayTime();
            _recordingFinished = true;
            StopRecordingButton.IsVisible = false;
            ExportButton.IsVisible = true;
            _recorder?.Close();
        }

        private void UpdateDisplayTime() {
            // With a 600 s duration and 12345 ms elapsed, the elapsed time truncates to 12 s,
            // leaving 588, shown as "00:09:48".
            int delta = _durationSeconds - (int)(_elapsedTimeStopwatch.ElapsedMilliseconds / 1000f);
            timeDisplay.Text = TimeSpan.FromSeconds(delta).ToString();
        }

        /// <summary>
        /// The export button appears only after StopRecording has closed the recorder, so the
        /// shared file is the finished CSV.
        /// </summary>
        private async void OnShareButtonClicked(object sender, EventArgs args) {
            var request = new ShareFileRequest {
                Title = "RALVIDOR EMGZ310.ComACT_" + Title,
                File = new ShareFile(_recorder.Filepath),
            };
            await Share.RequestAsync(request);
        }

        /// <summary>
        /// Zoom and pan are limited to the time axis when enabled, and both are turned off
        /// otherwise.
        /// </summary>
        private void EnableChartZoom(bool yes) {
            if(yes) {
                chartZoombehaviour.ZoomMode = ChartPanZoomMode.Horizontal;
                chartZoombehaviour.PanMode = ChartPanZoomMode.Horizontal;
            } else {
                chartZoombehaviour.ZoomMode = ChartPanZoomMode.None;
                chartZoombehaviour.PanMode = ChartPanZoomMode.None;
            }
        }
    }
}
