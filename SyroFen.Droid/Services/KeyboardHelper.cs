/*
 * Hides the soft keyboard through the input method service of the activity in DroidCore, passing
 * the token of that activity's window decor view.
 */
using Android.Content;
using Android.Views.InputMethods;
using SyroFen.Services;

[assembly: Xamarin.Forms.Dependency(typeof(SyroFen.Droid.KeyboardHelper))]

namespace SyroFen.Droid
{
    public class KeyboardHelper : IKeyboardHelper
    {
        public void HideKeyboard()
        {
            // The activity is read at each call, so the request always targets the activity that
            // DroidCore holds at that moment.
            var activity = DroidCore.Current.MainActivity;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);
        }
    }
}
