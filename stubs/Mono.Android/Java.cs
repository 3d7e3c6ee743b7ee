// Stand-in for Mono.Android (Xamarin.Android, no registry serves it): Java.*, Android.Runtime, Android.Manifest, Android.Resource.
using System;
using System.Globalization;

namespace Java.Lang
{
    public class Object { }

    public class Exception : System.Exception
    {
        public Exception(string message) : base(message) { }
        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        readonly string name;
        Locale(string name) { this.name = name; }
        // This machine's culture, e.g. "en_US" (the invariant culture reads as en_US, as no phone has none).
        public static Locale Default => new Locale(CultureInfo.CurrentCulture.Name is var n && n != "" ? n.Replace('-', '_') : "en_US");
        public override string ToString() => name;
    }
}

namespace Android.OS
{
    public class Binder : Java.Lang.Object, IBinder { }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing here, while Xamarin.Android updates the resource ids of referenced
        /// libraries.
        /// </summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        }
    }

    public static class Resource
    {
        public static class Color
        {
            public const int Transparent = 17170445;
        }

        public static class Drawable
        {
            public const int IcDialogInfo = 17301659;
        }
    }
}
