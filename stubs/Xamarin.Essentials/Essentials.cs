// Stand-in for Xamarin.Essentials (no registry serves it): the file system, sharing, the display and the OS version.
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        // A real folder: SYROFEN_CACHE, else one under the temp folder; made when missing.
        public static string CacheDirectory =>
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("SYROFEN_CACHE") is string dir && dir != "" ? dir : Path.Combine(Path.GetTempPath(), "syrofen-cache")).FullName;
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        // Handed to the phone, which shows the share sheet with the title and the file.
        public static Task RequestAsync(ShareFileRequest request)
        {
            ActivityThread.Notes.Add($"share: {request.Title} {request.File?.FullPath}");
            return Task.CompletedTask;
        }
    }

    public enum DisplayOrientation { Portrait, Landscape }

    public struct DisplayInfo
    {
        public DisplayInfo(double height, DisplayOrientation orientation) { Height = height; Orientation = orientation; }
        public double Height { get; }
        public DisplayOrientation Orientation { get; }
    }

    public class DisplayInfoChangedEventArgs : EventArgs
    {
        public DisplayInfo DisplayInfo { get; }
    }

    public static class DeviceDisplay
    {
        // One portrait display that never turns: nothing changes it.
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(2340, DisplayOrientation.Portrait);
        public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
    }

    public static class DeviceInfo
    {
        public static string VersionString => Android.OS.Build.VERSION.Release;
    }
}
