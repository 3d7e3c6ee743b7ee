// Stand-in for Mono.Android (Xamarin.Android, no registry serves it): Android.Content, .Content.PM, .Provider, .Net, .Views.
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views.InputMethods;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method", NotificationService = "notification";
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        /// <summary>
        /// Here the package name is the assembly's name in lower case; on Android it is the package
        /// the app is installed under.
        /// </summary>
        public string PackageName => GetType().Assembly.GetName().Name.ToLowerInvariant();

        // Denied until the user has allowed it.
        public Permission CheckSelfPermission(string permission) => ActivityThread.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
        /// <summary>
        /// Only the input method and notification names give a service here; any other name gives
        /// null, where Android serves many more.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) =>
            name == InputMethodService ? InputMethodManager.Instance : name == NotificationService ? NotificationManager.Instance : (Java.Lang.Object)null;
        public void StartActivity(Intent intent) => ActivityThread.Open(intent.ToString(), -1);
    }

    public class ContentResolver : Java.Lang.Object { }

    public class Intent : Java.Lang.Object
    {
        public Intent() { }
        public Intent(string action) { Action = action; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public override string ToString() => Data == null ? Action : Action + " " + Data;
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4 }
    [Flags] public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        string text;
        public static Uri FromParts(string scheme, string ssp, string fragment) => new Uri { text = scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment) };
        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

        public class SettingNotFoundException : Java.Lang.Exception
        {
            public SettingNotFoundException(string name) : base(name) { }
        }

        // The location setting comes from SYROFEN_LOCATION (on | off, default on), read at each call.
        public static class Secure
        {
            public const string LocationMode = "location_mode", LocationProvidersAllowed = "location_providers_allowed";
            static bool LocationOn => Environment.GetEnvironmentVariable("SYROFEN_LOCATION")?.Trim().ToLowerInvariant() != "off";

            /// <summary>
            /// Any setting but the location mode throws here, whereas Android returns the stored
            /// value of any setting that exists.
            /// </summary>
            public static int GetInt(ContentResolver resolver, string name) =>
                name == LocationMode ? (LocationOn ? 3 : 0) : throw new SettingNotFoundException(name);
            public static string GetString(ContentResolver resolver, string name) =>
                name == LocationProvidersAllowed ? (LocationOn ? "gps,network" : "") : null;
        }
    }
}

namespace Android.Views
{
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 128 }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; set; }
    }

    public class View : Java.Lang.Object
    {
        public IBinder WindowToken { get; } = new Binder();
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public View DecorView { get; } = new View();
        public void AddFlags(WindowManagerFlags flags) => Attributes.Flags |= flags;
        public void ClearFlags(WindowManagerFlags flags) => Attributes.Flags &= ~flags;
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    // The soft keyboard: nothing types on it here, so hiding it always succeeds.
    public class InputMethodManager : Java.Lang.Object
    {
        internal static readonly InputMethodManager Instance = new InputMethodManager();
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}
