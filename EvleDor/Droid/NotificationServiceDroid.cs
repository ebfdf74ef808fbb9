using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using EvleDor.Helpers;

namespace EvleDor.Droid
{
    /// <summary>
    /// The timer's notification, posted after its delay unless cleared first, and the alarm sound
    /// played when a timer ends (when sound notifications are on).
    /// </summary>
    public class NotificationServiceDroid : INotificationService
    {
        /// <summary>
        /// One fixed id, so a newly posted timer notification replaces the one shown before.
        /// </summary>
        const int TimerNotificationId = 1;
        /// <summary>
        /// Bumped by ClearNotifications; a delayed post shows only if this still matches the value
        /// it captured when scheduled.
        /// </summary>
        int generation;

        static NotificationManager Manager => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);

        static Ringtone Alarm => RingtoneManager.GetRingtone(Application.Context, RingtoneManager.GetDefaultUri(RingtoneType.Alarm));

        public bool IsNotificationEnabled => Manager.AreNotificationsEnabled();

        public void ClearNotifications()
        {
            generation++;
            // CancelAll removes shown notifications; the bump above stops pending ones from
            // appearing later.
            Manager.CancelAll();
        }

        public Task<bool> CreateNotification(string title, string subtitle, string body, TimeSpan fire)
        {
            var scheduled = generation;
            var notification = new Notification.Builder(Application.Context)
                .SetContentTitle(title).SetSubText(subtitle).SetContentText(body).SetAutoCancel(true).Build();
            new Handler(Looper.MainLooper).PostDelayed(() =>
            {
                if (scheduled == generation)
                    Manager.Notify(TimerNotificationId, notification);
            }, (long)fire.TotalMilliseconds);
            // Completes at once with true, before the delay has passed.
            return Task.FromResult(true);
        }

        public Task SoundPlay()
        {
            if (Settings.Current.EnableSoundNotifications)
                Alarm.Play();
            return Task.CompletedTask;
        }

        public Task SoundStop()
        {
            Alarm.Stop();
            return Task.CompletedTask;
        }
    }
}
