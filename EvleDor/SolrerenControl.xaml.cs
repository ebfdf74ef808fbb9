/*
 * Hosts the cooking controls for a smart cooking service: a speed picker, a temperature picker, a
 * timer control and a rotating dial image, with the tablet or phone layout picked in the
 * constructor. OnAppearing subscribes to broadcaster messages that open a picker or the timer, and
 * to machine status messages that start or stop the dial. OnDisappearing removes those
 * subscriptions and picker handlers, so the two are meant to be called in pairs. Picker choices
 * are parsed back to integers and written into the service, and a temperature choice also sets the
 * power level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Math = System.Math;

namespace EvleDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SolrerenControl : ContentView
    {
        /// <summary>
        /// Holds the same instance that the constructor assigns to BindingContext.
        /// </summary>
        public SolrerenControlViewModel vm;
        /// <summary>
        /// Shared by StartStopAnimation and StopAnimation; while it is set, a second status message
        /// cannot start another dial loop.
        /// </summary>
        bool _isAnimating = false;
        /// <summary>
        /// Records which picker the last openpicker message asked for; it is only written here.
        /// </summary>
        PickerType CurrentPickerType { get; set; }
        public SolrerenControl()
        {

            SmartCookService = Xamarin.Forms.DependencyService.Get<ISmartCookService>();
			InitializeComponent();
			
			// Both layouts are declared in the XAML; the one not used on this idiom is removed
			// from grdControlMain, and the other is made visible.
			if (Device.Idiom == TargetIdiom.Tablet)
			{
				grdControlMain.Children.Remove(grdTab);
				grdControlsTablet.IsVisible = true;
			}
			else
			{
                grdControlMain.Children.Remove(grdControlsTablet);
				grdTab.IsVisible = true;
			}
            BindingContext = vm = new SolrerenControlViewModel();
		}

        public ISmartCookService SmartCookService { get; }

        public void OnAppearing()
        {
            // Both subscriptions use the name "openpicker" but differ by argument type. A TimeSpan
            // message hides the timer control, and a PickerType message opens a picker.
            // TimeSpan.MaxValue hides the timer without changing the service's value.
            MessagingCenter.Subscribe<MessageBroadcaster, TimeSpan>(this, "openpicker", (m, v) =>
            {
                if (v != TimeSpan.MaxValue)
                {
                    SmartCookService.Timer = v;
                }
                timerControl.IsVisible = false;

            });
            MessagingCenter.Subscribe<MessageBroadcaster, PickerType>(this, "openpicker", (m, val) =>
            {
                CurrentPickerType = val;
                switch (val)
                {
                    case PickerType.Speed:
                        {
                            pickerSpeed.Title = Resx.AppResources.LabelSpeed;
                            pickerSpeed.Items.Clear();
                            if (SmartCookService.Program != null)
                            {
                                // Speed options run from the program's minimum up to its maximum,
                                // capped at 10; for example, MinSpeed 2 and MaxSpeed 12 give items
                                // "2" through "10".
                                for (int i = SmartCookService.Program.MinSpeed; i <= Math.Min(10, SmartCookService.Program.MaxSpeed); i++)
                                {
                                    pickerSpeed.Items.Add(i.ToString());
                                }
                                pickerSpeed.Focus();
                                break;
                            }
                            else if (SmartCookService.Program == null && SmartCookService.Recipe == null)
                            {
                                // With neither a program nor a recipe, the full range 0 to 10 is
                                // offered; with only a recipe, the cleared list stays empty.
                                for (int i = 0; i <= 10; i++)
                                {
                                    pickerSpeed.Items.Add(i.ToString());
                                }
                            }
                            // This focus is posted to the main thread, while the program branch
                            // focuses directly and breaks before reaching it.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                pickerSpeed.Focus();
                            });
                            break;
                        }
                    case PickerType.Temperature:
                        {
                            pickerTemperature.Title = Resx.AppResources.LabelTemp;
                            pickerTemperature.Items.Clear();
                            if (SmartCookService.Program != null)
                            {
                                // Temperature options are the program's range clamped to 37–120;
                                // for example, a program range of 30–150 gives "37" through "120".
                                for (int i = Math.Max(37, SmartCookService.Program.MinTemperature); i <= Math.Min(120, SmartCookService.Program.MaxTemperature); i++)
                                {
                                    pickerTemperature.Items.Add(i.ToString());
                                }
                                pickerTemperature.Focus();
                                break;
                            }
                            else if (SmartCookService.Program == null && SmartCookService.Recipe == null)
                            {
                                for (int i = 37; i <= 120; i++)
                                {
                                    pickerTemperature.Items.Add(i.ToString());
                                }
                            }
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                pickerTemperature.Focus();
                            });
                            break;
                        }
                    case PickerType.Timer:
                        {
                            timerControl.CurrentTime = SmartCookService.Timer;
                            timerControl.MinimumTime = TimeSpan.FromSeconds(0);
                            // The default upper limit is 23:59:59; a loaded program's MinTimer and
                            // MaxTimer replace both bounds.
                            timerControl.MaximumTime = TimeSpan.FromHours(23).Add(TimeSpan.FromMinutes(59)).Add(TimeSpan.FromSeconds(59));

                            if (SmartCookService.Program != null)
                            {
                                timerControl.MinimumTime = SmartCookService.Program.MinTimer;
                                timerControl.MaximumTime = SmartCookService.Program.MaxTimer;
                            }
                            timerControl.IsVisible = true;
                            break;
                        }
                    // Power has no picker of its own; the temperature handler sets it.
                    case PickerType.Power:
                        break;
                }
            });
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinetstatus", (s) =>
            {
                // Called without await, so the handler returns while the dial loop keeps running.
                StartStopAnimation();
            });
            pickerSpeed.SelectedIndexChanged += PickerSpeed_SelectedIndexChanged;
            pickerTemperature.SelectedIndexChanged += PickerTemperature_SelectedIndexChanged;

            (BindingContext as SolrerenControlViewModel).OnAppearing();
            (BindingContext as SolrerenControlViewModel).IsVisible = true;
            (BindingContext as SolrerenControlViewModel).Refresh();
            StartStopAnimation();
        }

        void PickerTemperature_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A selection of -1 means nothing is selected; returning here keeps Items from being
            // indexed with -1.
            if (((Picker)sender).SelectedIndex == -1)
            {
                return;
            }
            SmartCookService.Temperature = int.Parse(((Picker)sender).Items[((Picker)sender).SelectedIndex]);
            // Power rises with temperature. Below 40 gives 2, then 40s give 4, 50s give 5, 60s
            // give 6, 70s give 7 and 80s give 8, while 90 or more gives 10; for example, 65 sets
            // power 6.
            if (SmartCookService.Temperature < 40)
            {
                SmartCookService.Power = 2;
            }
            else if (SmartCookService.Temperature < 50)
            {
                SmartCookService.Power = 4;
            }
            else if (SmartCookService.Temperature < 60)
            {
                SmartCookService.Power = 5;
            }
            else if (SmartCookService.Temperature < 70)
            {
                SmartCookService.Power = 6;
            }
            else if (SmartCookService.Temperature < 80)
            {
                SmartCookService.Power = 7;
            }
            else if (SmartCookService.Temperature < 90)
            {
                SmartCookService.Power = 8;
            }
            else
            {
                SmartCookService.Power = 10;
            }
        }

        void PickerSpeed_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (((Picker)sender).SelectedIndex != -1)
            {
                SmartCookService.Speed = int.Parse(((Picker)sender).Items[((Picker)sender).SelectedIndex]);
            }
        }

        /// <summary>
        /// Turns the dial by -60 degrees each second for as long as the flag stays set. Clearing the
        /// flag also cancels the turn in progress, so the loop ends at once and the dial snaps back
        /// to 0 before a new loop can start.
        /// </summary>
        async Task StartStopAnimation()
        {
            // Only TimerMode spins the dial; any other status stops it.
            if (SmartCookService.Status == MachineStatus.TimerMode)
            {
                if (!_isAnimating)
                {
                    _isAnimating = true;
                    while (_isAnimating)
                    {
                        // Each pass adds -60 degrees to the current rotation, so six passes make
                        // one full turn; the flag is checked again after each pass.
                        await imgDialer.RelRotateTo(-60.0, 1000, Easing.Linear);
                    }
                    await imgDialer.RotateTo(0.0, 0);
                }
            }
            else
            {
                StopAnimation();
            }
        }

        /// <summary>
        /// Clears the flag and cancels the dial's animations; the running loop then sees the flag
        /// cleared when its awaited rotation returns.
        /// </summary>
        void StopAnimation()
        {
            _isAnimating = false;
            imgDialer.CancelAnimations();
        }

        public void OnDisappearing()
        {
            // The dial stops turning while hidden; OnAppearing starts it again.
            StopAnimation();

            // Unsubscribing needs the same sender type, argument type and name that OnAppearing
            // subscribed with, so both openpicker subscriptions are removed separately.
            MessagingCenter.Unsubscribe<MessageBroadcaster, PickerType>(this, "openpicker");
            MessagingCenter.Unsubscribe<MessageBroadcaster, TimeSpan>(this, "openpicker");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinetstatus");
            // Removing the handlers keeps a later OnAppearing from attaching them a second time.
            pickerSpeed.SelectedIndexChanged -= PickerSpeed_SelectedIndexChanged;
            pickerTemperature.SelectedIndexChanged -= PickerTemperature_SelectedIndexChanged;

            (BindingContext as SolrerenControlViewModel).OnDisappearing();
            (BindingContext as SolrerenControlViewModel).IsVisible = false;
        }




        /// <summary>
        /// Returns true when an open timer control was hidden and the back key has been handled;
        /// false leaves the key to the caller.
        /// </summary>
        public bool BackKeyPressed()
        {
            if (timerControl.IsVisible)
            {
                timerControl.IsVisible = false;
                return true;
            }

            return false;
        }
    }
}
