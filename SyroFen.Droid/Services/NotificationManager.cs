/*
 * Posts each message through the system NotificationManager of DroidCore's current activity, under
 * an id one higher than the last. The channel is created on first use if Initialize was not
 * called, and cancelAll removes every posted notification.
 */
using System;
using Android.App;
using Android.Content;
using SyroFen.Services;

[assembly: Xamarin.Forms.Dependency(typeof(SyroFen.Droid.AndroidNotificationManager))]

namespace SyroFen.Droid
{
    // Posts Android notifications on one channel.
    public class AndroidNotificationManager : INotificationManager
    {
        const string channelId = "default";
        /// <summary>
        /// Set by Initialize. ScheduleNotification calls Initialize itself while this is false, so
        /// calling Initialize beforehand is optional.
        /// </summary>
        bool channelInitialized;
        /// <summary>
        /// Counts per instance. The first ScheduleNotification call returns 1, the second 2, and so
        /// on.
        /// </summary>
        int messageId;

        // No notification is delivered back to the app here.
        public event EventHandler NotificationReceived { add { } remove { } }

        /// <summary>
        /// The manager is fetched from the activity at each use, so it follows whatever activity
        /// DroidCore holds.
        /// </summary>
        static NotificationManager Manager => (NotificationManager)DroidCore.Current.MainActivity.GetSystemService(Context.NotificationService);

        public void Initialize()
        {
            // Android accepts creating a channel whose id already exists, so repeated Initialize
            // calls are allowed.
            Manager.CreateNotificationChannel(new NotificationChannel(channelId, "RALVIDOR ComACT", NotificationImportance.Default));
            channelInitialized = true;
        }

        public int ScheduleNotification(string title, string message)
        {
            if (!channelInitialized)
                Initialize();
            // The id is incremented before use, so ids start at 1 and each call posts a new
            // notification instead of replacing an earlier one.
            messageId++;
            var notification = new Notification.Builder(DroidCore.Current.MainActivity, channelId)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetSmallIcon(Android.Resource.Drawable.IcDialogInfo)
                .Build();
            Manager.Notify(messageId, notification);
            return messageId;
        }

        public void cancelAll()
        {
            Manager.CancelAll();
        }
    }
}
