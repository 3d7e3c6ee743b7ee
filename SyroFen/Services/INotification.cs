using System;

namespace SyroFen.Services
{
    public interface INotificationManager
    {
        // Used to raise events in the PCL. This allows the library dependent projects to react to notifications in Xamarin forms
        event EventHandler NotificationReceived;
        
        void Initialize();

        int ScheduleNotification(string title, string message);

        /// <summary>
        /// C# names are case-sensitive, so implementations must declare cancelAll with this exact
        /// casing.
        /// </summary>
        void cancelAll();
    }
}
