/*
 * Shows and hides a progress dialog with a message on the UI thread of DroidCore's activity. The
 * dialog lives in a static field, so every instance shares it.
 */
using Android.App;

[assembly: Xamarin.Forms.Dependency(typeof(SyroFen.Droid.LoadingOverlay))]

namespace SyroFen.Droid
{
    // A plain progress dialog with the text.
    public class LoadingOverlay : ILoadingOverlay
    {
        static ProgressDialog dialog;

        public void Show(string text)
        {
            var activity = DroidCore.Current.MainActivity;
            activity.RunOnUiThread(() =>
            {
                // Dismissing the previous dialog first keeps a single dialog on screen when Show
                // is called twice without Hide in between.
                dialog?.Dismiss();
                dialog = new ProgressDialog(activity);
                dialog.SetMessage(text);
                dialog.Show();
            });
        }

        public void Hide()
        {
            DroidCore.Current.MainActivity.RunOnUiThread(() =>
            {
                dialog?.Dismiss();
                dialog = null;
            });
        }
    }
}
