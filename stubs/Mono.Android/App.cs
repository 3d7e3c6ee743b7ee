// Stand-in for Mono.Android (Xamarin.Android, no registry serves it): Android.App, the activity and what the system shows.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Only Canceled is defined here, while Android also defines Ok as -1 and FirstUser as 1.
    /// </summary>
    public enum Result { Canceled = 0 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
    }

    public class ActionBar : Java.Lang.Object
    {
        /// <summary>
        /// Does nothing here, while Android sets the action bar's icon.
        /// </summary>
        public void SetIcon(int resId) { }
    }

    public class Activity : Context
    {
        public Window Window { get; } = new Window();
        public ActionBar ActionBar { get; } = new ActionBar();
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        // The lifecycle, called by ActivityThread on the UI thread.
        protected internal virtual void OnCreate(Bundle savedInstanceState) { }
        protected internal virtual void OnStart() { }
        protected internal virtual void OnResume() { }
        protected internal virtual void OnPause() { }
        protected internal virtual void OnStop() { }
        protected internal virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }
        // Back on the app's first screen: the app goes to the background.
        public virtual void OnBackPressed() => ActivityThread.Open("home", -1);

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        public void RequestPermissions(string[] permissions, int requestCode) => ActivityThread.RequestPermissions(this, permissions, requestCode);
        /// <summary>
        /// Starts no activity here: the intent's text is recorded as the screen over the app,
        /// whereas Android launches the activity the intent names.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode) => ActivityThread.Open(intent.ToString(), requestCode);
    }

    // The phone's side: the activity on screen and its lifecycle, what the system shows over it (dialogs, permission
    // requests, another app's screen, notifications), the permissions the user granted. The host drives it on the UI thread.
    public static class ActivityThread
    {
        public static Activity Current { get; private set; }
        public static readonly List<Dialog> Dialogs = new List<Dialog>();       // open ones, topmost last
        public static readonly SortedDictionary<int, Notification> Notifications = new SortedDictionary<int, Notification>();
        public static readonly HashSet<string> Granted = new HashSet<string>();
        public static readonly List<Exception> Errors = new List<Exception>();  // uncaught on the UI thread
        public static readonly List<string> Notes = new List<string>();         // shown until the next command: shares, errors
        public static string Opened { get; private set; }                       // the screen over the app; null: the app's own
        static int openedFor = -1;
        static bool resumed, stopped;

        // Android starts the app: a fresh phone for each launch, where the user has granted GRANTED.
        public static void Launch(Activity activity, params string[] granted)
        {
            if (Current != null)
                Background();
            Dialogs.Clear(); Notifications.Clear(); Granted.Clear(); Errors.Clear(); Notes.Clear();
            Granted.UnionWith(granted);
            Opened = null;
            Current = activity;
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            resumed = true;
            stopped = false;
        }

        public static void Background()
        {
            if (resumed) { resumed = false; Current.OnPause(); }
            if (!stopped) { stopped = true; Current.OnStop(); }
        }

        public static void Foreground()
        {
            Opened = null;
            if (stopped) { stopped = false; Current.OnStart(); }
            if (!resumed) { resumed = true; Current.OnResume(); }
        }

        // Android's back button: leaves the screen opened over the app (not home), else the app handles it.
        public static void Back()
        {
            if (Opened == "home")
                return;
            if (Opened == null)
            {
                Current.OnBackPressed();
                return;
            }
            int code = openedFor;
            Opened = null;
            if (code >= 0)
                Current.OnActivityResult(code, Result.Canceled, null);
            Foreground();
        }

        // Another screen comes over the app (settings, home): the activity pauses and stops once the caller returns.
        public static void Open(string screen, int requestCode)
        {
            Opened = screen;
            openedFor = requestCode;
            Looper.MainLooper.Post(Background);
        }

        // Presses the button TEXT (else one that differs only in case) of the topmost open dialog that has it.
        public static bool Choose(string text)
        {
            var button = Dialogs.AsEnumerable().Reverse().SelectMany(d => d.buttons).Where(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase))
                .OrderBy(b => b.Text != text).Select(b => b.Press).FirstOrDefault();
            button?.Invoke();
            return button != null;
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            void Answer(bool allow)
            {
                if (allow)
                    Granted.UnionWith(permissions);
                activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Granted.Contains(p) ? Permission.Granted : Permission.Denied).ToArray());
            }
            if (permissions.All(Granted.Contains))
            {
                Looper.MainLooper.Post(() => Answer(true));
                return;
            }
            var app = activity.GetType().GetCustomAttributes(typeof(ActivityAttribute), true).OfType<ActivityAttribute>().FirstOrDefault()?.Label;
            new AlertDialog.Builder(activity).SetTitle($"Allow {app ?? activity.PackageName}?")
                .SetMessage(string.Join(", ", permissions.Select(p => p.Substring(p.LastIndexOf('.') + 1))))
                .SetPositiveButton("Allow", (s, e) => Answer(true)).SetNegativeButton("Deny", (s, e) => Answer(false)).Create().Show();
        }

        public static void Crash(Exception e)
        {
            Errors.Add(e);
            Notes.Add($"error: {e.GetType().Name}: {e.Message}");
            Console.Error.WriteLine(e);
        }

        // What the system shows over the app, a line each.
        public static IEnumerable<string> Lines()
        {
            var lines = Dialogs.Select(d => d.ToString()).Concat(Notifications.Values.Select(n => n.ToString()));
            return (Opened == null ? lines : lines.Append("screen: " + Opened)).Concat(Notes).ToList();
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal string title, message;
        internal readonly List<(string Text, Action Press)> buttons = new List<(string Text, Action Press)>();

        public Dialog(Context context) { }
        public void Show() { if (!ActivityThread.Dialogs.Contains(this)) ActivityThread.Dialogs.Add(this); }
        public void Hide() => ActivityThread.Dialogs.Remove(this);
        public void Dismiss() => Hide();
        public override string ToString() =>
            string.Join(" | ", "!! " + title, message, string.Join(" ", buttons.Select(b => "[" + b.Text + "]"))).Replace("  ", " ").TrimEnd();
    }

    public class AlertDialog : Dialog
    {
        public AlertDialog(Context context) : base(context) { }
        public void SetMessage(string message) => this.message = message;

        // A button dismisses the dialog, then runs its handler.
        void Add(string text, int which, EventHandler<DialogClickEventArgs> handler) =>
            buttons.Add((text, () => { Dismiss(); handler?.Invoke(this, new DialogClickEventArgs(which)); }));

        public class Builder
        {
            readonly AlertDialog dialog;
            public Builder(Context context) { dialog = new AlertDialog(context); }
            public Builder SetTitle(string title) { dialog.title = title; return this; }
            public Builder SetMessage(string message) { dialog.SetMessage(message); return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                for (int i = 0; i < items.Length; i++)
                    dialog.Add(items[i], i, handler);
                return this;
            }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Add(text, -1, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.Add(text, -2, handler); return this; }
            public AlertDialog Create() => dialog;
        }
    }

    /// <summary>
    /// Shows no spinner here: it is an AlertDialog that only carries the message, unlike Android's
    /// progress dialog.
    /// </summary>
    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
    }

    public enum NotificationImportance { Default = 3 }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// Keeps none of its arguments here, unlike Android, whose channel holds the id, name and
        /// importance.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance) { }
    }

    public class Notification : Java.Lang.Object
    {
        string title, text;
        internal int icon;
        public override string ToString() => $"notification: {title}: {text}";

        public class Builder
        {
            readonly Notification notification = new Notification();
            /// <summary>
            /// Ignores the context and channel id, which Android's builder records on the
            /// notification.
            /// </summary>
            public Builder(Context context, string channelId) { }
            public Builder SetContentTitle(string title) { notification.title = title; return this; }
            public Builder SetContentText(string text) { notification.text = text; return this; }
            public Builder SetSmallIcon(int icon) { notification.icon = icon; return this; }
            public Notification Build() => notification;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        /// <summary>
        /// Registers nothing here, and Notify checks no channel, while Android 8 and later drops a
        /// notification posted to a channel that was never created.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }
        // As Android does, a notification without a small icon is refused.
        public void Notify(int id, Notification notification) => ActivityThread.Notifications[id] =
            notification.icon != 0 ? notification : throw new ArgumentException("Invalid notification (no valid small icon)");
        public void CancelAll() => ActivityThread.Notifications.Clear();
    }
}
