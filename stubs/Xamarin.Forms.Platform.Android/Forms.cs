// Stand-in for Xamarin.Forms.Platform.Android (no registry serves it): Forms.Init, the platform services and the activity.
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            // The bundle is ignored and only Device.PlatformServices is set up here; the library's
            // Init also sets up the rest of the Android platform.
            Device.PlatformServices = new Platform.Android.PlatformServices(activity);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    // Device's work on the phone: the UI thread, its timers, and alerts and action sheets as Android dialogs.
    sealed class PlatformServices : IPlatformServices
    {
        readonly Activity activity;

        public PlatformServices(Activity activity) { this.activity = activity; }

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            void Tick()
            {
                if (callback())
                    Looper.MainLooper.PostDelayed(Tick, (long)interval.TotalMilliseconds);
            }
            Looper.MainLooper.PostDelayed(Tick, (long)interval.TotalMilliseconds);
        }

        // A page of an application started again since is no longer on the screen: it shows nothing.
        static bool OnScreen(Element element)
        {
            while (element.Parent != null)
                element = element.Parent;
            return element == Application.Current;
        }

        public Task DisplayAlert(Page page, string title, string message, string cancel)
        {
            var result = new TaskCompletionSource();
            if (!OnScreen(page))
                return result.Task;
            activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(activity).SetTitle(title).SetMessage(message);
                if (cancel != null)
                    builder.SetNegativeButton(cancel, (s, e) => result.TrySetResult());
                builder.Create().Show();
            });
            return result.Task;
        }

        public Task<string> DisplayActionSheet(Page page, string title, string cancel, string destruction, string[] buttons)
        {
            var result = new TaskCompletionSource<string>();
            buttons = buttons ?? new string[0];
            if (!OnScreen(page))
                return result.Task;
            activity.RunOnUiThread(() =>
            {
                var builder = new AlertDialog.Builder(activity).SetTitle(title).SetItems(buttons, (s, e) => result.TrySetResult(buttons[e.Which]));
                if (destruction != null)
                    builder.SetPositiveButton(destruction, (s, e) => result.TrySetResult(destruction));
                if (cancel != null)
                    builder.SetNegativeButton(cancel, (s, e) => result.TrySetResult(cancel));
                builder.Create().Show();
            });
            return result.Task;
        }
    }

    // Runs a Forms Application: its start the first time the activity starts, its sleep when the activity leaves the
    // screen, its resume when it comes back from sleep (not on the first resume).
    public class FormsApplicationActivity : Activity
    {
        Application application;
        bool started, asleep;

        public void LoadApplication(Application application)
        {
            this.application = application;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application?.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (asleep)
            {
                asleep = false;
                application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            Sleep();
        }

        protected override void OnStop()
        {
            base.OnStop();
            Sleep();
        }

        void Sleep()
        {
            if (!asleep)
            {
                asleep = true;
                application?.SendSleep();
            }
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() != true)
                base.OnBackPressed();
        }
    }
}
