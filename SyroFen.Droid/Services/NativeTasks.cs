/*
 * Maps a task name to an Android call on DroidCore's activity or window. The three orientation
 * names set RequestedOrientation, and cannotSleep and canSleep add or clear the window's
 * keep-screen-on flag.
 */
using Android.Content.PM;
using Android.Views;
using SyroFen.Services;

[assembly: Xamarin.Forms.Dependency(typeof(SyroFen.Droid.NativeTasks))]

namespace SyroFen.Droid
{
    // The screen's orientation and whether the screen may turn off.
    public class NativeTasks : INativeTasks
    {
        /// <summary>
        /// param is never read, and names are matched exactly and case-sensitively. A name that
        /// matches no case, such as "cansleep", does nothing.
        /// </summary>
        public void ExecuteTask(string task, object param = null)
        {
            var core = DroidCore.Current;
            switch (task)
            {
                case "screenorientationSensor":
                    core.MainActivity.RequestedOrientation = ScreenOrientation.Sensor;
                    break;
                case "screenorientationPortrait":
                    core.MainActivity.RequestedOrientation = ScreenOrientation.Portrait;
                    break;
                case "screenorientationLandscape":
                    core.MainActivity.RequestedOrientation = ScreenOrientation.Landscape;
                    break;
                case "cannotSleep":
                    // These two tasks use MainWindow rather than MainActivity.Window, so
                    // MainWindow must be set before they run.
                    core.MainWindow.AddFlags(WindowManagerFlags.KeepScreenOn);
                    break;
                case "canSleep":
                    core.MainWindow.ClearFlags(WindowManagerFlags.KeepScreenOn);
                    break;
            }
        }
    }
}
