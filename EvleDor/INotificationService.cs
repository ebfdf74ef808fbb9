/*
 * Contract for local notifications scheduled with a TimeSpan fire value, for starting and stopping
 * sound playback, and for checking whether notifications are enabled.
 */
using System;
using System.Buffers.Text;
using System.Threading.Tasks;

namespace EvleDor
{
    public interface INotificationService
    {
        bool IsNotificationEnabled { get; }

        void ClearNotifications();

        Task<bool> CreateNotification(string title, string subtitle, string body, TimeSpan fire);

        Task SoundPlay();

        Task SoundStop();
    }
}
