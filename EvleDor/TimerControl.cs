using System;
using System.Linq;
using EvleDor.Resx;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// The timer dialog of the control panel: hours, minutes and seconds pickers. OK sends
    /// "openpicker" with the chosen TimeSpan when it lies between MinimumTime and MaximumTime,
    /// else shows why not; Cancel sends TimeSpan.MaxValue.
    /// </summary>
    public class TimerControl : ContentView
    {
        readonly Picker hours = NumberPicker(AppResources.TimeHours, 23);
        readonly Picker minutes = NumberPicker(AppResources.TimeMinutes, 59);
        readonly Picker seconds = NumberPicker(AppResources.TimeSeconds, 59);
        readonly Label message = new Label { TextColor = Color.FromRgb(220, 0, 50), IsVisible = false };

        public TimerControl()
        {
            var ok = new Button { Text = AppResources.MessageButtonOK };
            ok.Clicked += (s, e) => Confirm();
            var cancel = new Button { Text = AppResources.MessageButtonCancel };
            // Cancel reuses the "openpicker" message with TimeSpan.MaxValue as its marker. OK can
            // never send that, because the pickers top out at 23:59:59, so subscribers must test
            // for it.
            cancel.Clicked += (s, e) => MessagingCenter.Send(MessageBroadcaster.Instance, "openpicker", TimeSpan.MaxValue);

            BackgroundColor = Color.White;
            Content = new StackLayout
            {
                Padding = 20,
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { hours, minutes, seconds } },
                    message,
                    new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { cancel, ok } }
                }
            };
        }

        public TimeSpan MinimumTime { get; set; }

        public TimeSpan MaximumTime { get; set; }

        public TimeSpan CurrentTime
        {
            // SelectedIndex is -1 when nothing is picked, and Math.Max reads that as 0. Items run
            // from 0 upward, so an index equals its number.
            get => new TimeSpan(Math.Max(hours.SelectedIndex, 0), Math.Max(minutes.SelectedIndex, 0), Math.Max(seconds.SelectedIndex, 0));
            set
            {
                // Hides a message left from an earlier rejected OK.
                message.IsVisible = false;
                // The hours picker has 24 items. value.Hours excludes days, so 1.02:30:00 shows as
                // 02:30:00.
                hours.SelectedIndex = Math.Min(value.Hours, 23);
                minutes.SelectedIndex = value.Minutes;
                seconds.SelectedIndex = value.Seconds;
            }
        }

        void Confirm()
        {
            var time = CurrentTime;
            // Both bounds are inclusive. While neither is set, both are zero, so only 00:00:00
            // passes.
            if (time < MinimumTime || time > MaximumTime)
            {
                message.Text = AppResources.TimerControlValueNotValid;
                message.IsVisible = true;
                return;
            }
            MessagingCenter.Send(MessageBroadcaster.Instance, "openpicker", time);
        }

        static Picker NumberPicker(string title, int max)
        {
            var picker = new Picker { Title = title, WidthRequest = 70 };
            foreach (var n in Enumerable.Range(0, max + 1))
                picker.Items.Add(n.ToString("00"));
            return picker;
        }
    }
}
