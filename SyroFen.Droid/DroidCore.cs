using Android.App;
using Android.Views;

namespace SyroFen.Droid
{
    // The head's shared state: the activity and its window, which MainActivity sets in OnCreate.
    public class DroidCore
    {
        /// <summary>
        /// Both properties stay null until MainActivity.OnCreate assigns them.
        /// </summary>
        public static DroidCore Current { get; } = new DroidCore();

        public Window MainWindow { get; set; }

        public Activity MainActivity { get; set; }
    }
}
