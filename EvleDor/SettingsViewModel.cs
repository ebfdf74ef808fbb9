/*
 * Binds the settings page to values kept in Settings.Current and to two log actions. The log
 * commands only broadcast "share_log" or "clean_log" through MessagingCenter, with
 * MessageBroadcaster.Instance as sender, so the actual work happens in whatever subscribes to
 * those names. The boolean properties read and write Settings.Current directly, and only the two
 * notification properties raise change events.
 */
using System;
using System.Globalization;
using EvleDor.Helpers;
using EvleDor.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace EvleDor
{
    public class SettingsViewModel : ViewModelBase
    {
        public SettingsViewModel()
        {
            // Lower-cases the resource text and then title-cases it, so "SETTINGS" becomes
            // "Settings" under the current culture.
            Title = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(AppResources.MenuSettings.ToLower());
        }

        Command _share;
        public Command ShareLog => _share ?? (_share = new Command(
            (o) =>
            {
                MessagingCenter.Send(MessageBroadcaster.Instance, "share_log");
            }));

        Command _clear;
        public Command CleanLog => _clear ?? (_clear = new Command(
            (o) =>
            {
                MessagingCenter.Send(MessageBroadcaster.Instance, "clean_log");
            }));

        /// <summary>
        /// Passes straight through to Settings.Current and raises no change event.
        /// </summary>
        public bool IsBondRequired
        {
            set { Settings.Current.IsBondRequiered = value; }
            get { return Settings.Current.IsBondRequiered; }
        }

        public bool DebugMode
        {
            set
            {
                // Turning debug mode on starts a storage-write permission check on the main
                // thread. When the platform asks for a rationale, an alert is shown before the
                // request. The setting is saved at once, without waiting for the user's answer.
                if (value == true)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {

                        var status = await Xamarin.Essentials.Permissions.CheckStatusAsync<Permissions.StorageWrite>();
                        if (status != PermissionStatus.Granted)
                        {
                            if (Permissions.ShouldShowRationale<Permissions.StorageWrite>())
                            {
                                // Prompt the user with additional information as to why the permission is needed
                                await DialogHelper.AlertAsync("Need storage for debugging", "Need storage", Application.Current.MainPage.Navigation);
                            }

                            status = await Permissions.RequestAsync<Permissions.StorageWrite>();

                        }

                    });
                }
                Settings.Current.DebugMode = value;
            }
            get { return Settings.Current.DebugMode; }
        }

        public bool EnableNotifications
        {
            set
            {
                // Writes and notifies only on a real change, so binding the same value again does
                // nothing.
                if (value != Settings.Current.EnableNotifications)
                {
                    Settings.Current.EnableNotifications = value;
                    OnPropertyChanged(nameof(EnableNotifications));
                }
            }
            get { return Settings.Current.EnableNotifications; }
        }

        public bool EnableSoundNotifications
        {
            set
            {
                if (value != Settings.Current.EnableSoundNotifications)
                {
                    Settings.Current.EnableSoundNotifications = value;
                    OnPropertyChanged(nameof(EnableSoundNotifications));
                }
            }
            get { return Settings.Current.EnableSoundNotifications; }
        }
    }
}
