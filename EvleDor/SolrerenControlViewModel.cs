/*
 * Drives the remote-control screen of a cooking machine. Its properties read the shared state in
 * SmartCookService (temperature, speed, power, timer, selected program or recipe, current recipe
 * step, machine status) and BleDeviceService's connection state, and turn it into command
 * enablement, labels, images and colors. OnAppearing subscribes to MessagingCenter messages from
 * MessageBroadcaster, and OnDisappearing must remove those subscriptions again. Each handler
 * re-evaluates the CanExecute of the affected commands and raises PropertyChanged for the
 * properties that depend on them. Machine status changes go through SmartCookService.SetStatus,
 * and the local Status is updated only after that call reports success. With no connection, or
 * with a recipe loaded, starting uses the service's local timer instead of the machine.
 */
using EvleDor.Resx;
using MvvmHelpers;
using System;
using Xamarin.Forms;
using System.Linq;
using EvleDor.Helpers;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace EvleDor
{
    /// <summary>
    /// Uses Title, OnPropertyChanged and SetProperty from ViewModelBase; none of its own state is
    /// stored here apart from IsTabletMode and the command instances.
    /// </summary>
    public class SolrerenControlViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing fields for lazily built commands: each property creates its Command on first
        /// read through ??, so later reads return the same instance and ChangeCanExecute reaches
        /// the control bound to it.
        /// </summary>
        private Command _navigateToRecipes, _navigateToPrograms, _navigateToBlog,
        _commandStopReset, _commandBeginResumePause, _commandTimer, _commandSpeed, _commandTemperature,
        _commandPower, _commandRecipeNext, _commandRecipePrevious;

        /// <summary>
        /// These pass-throughs keep no copy of their own, so the view only sees a new value when
        /// PropertyChanged is raised for the name, as the message handlers and Refresh do.
        /// </summary>
        public int Temperature => SmartCookService.Temperature;
        public DBRecipe Recipe => SmartCookService.Recipe;
        public int Power => SmartCookService.Power;
        public int Speed => SmartCookService.Speed;
        public TimeSpan Timer => SmartCookService.Timer;
        public Program Program => SmartCookService.Program;

        public SolrerenControlViewModel()
        {

            Title = AppResources.LabelMySolreRen;
            // Tablet and desktop share the tablet image set and colors chosen below; the value is
            // fixed once at construction.
            IsTabletMode = Device.Idiom == TargetIdiom.Tablet || Device.Idiom == TargetIdiom.Desktop;           
        }

        public bool IsTabletMode { get; private set; }

        bool _isUpdatingStatusFrame = false, _isUpdatingMachine = false;
        bool _isVisible;

        /// <summary>
        /// Subscribes with this instance as subscriber; pair every call with OnDisappearing so the
        /// handlers stop updating this view model once the page is gone. Property names are passed
        /// as strings, so renaming a property means updating them here and in Refresh.
        /// </summary>
        public void OnAppearing()
        {
            // A recipe change alters which pickers are allowed, so their commands and the images
            // and outline color derived from them are re-evaluated.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinerecipe", (a) =>
            {
                CommandSpeed.ChangeCanExecute();
                CommandPower.ChangeCanExecute();
                CommandTemperature.ChangeCanExecute();
                CommandTimer.ChangeCanExecute();

                OnPropertyChanged("SpeedImage");
                OnPropertyChanged("TempImage");
                OnPropertyChanged("IsProgramRecipesVisible");
                OnPropertyChanged("Recipe");
                OnPropertyChanged("ColorOutlineTime");
            });
            // A program change also affects TextCurrentStep, which falls back to the program name
            // when there are no recipe steps.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machineprogram", (a) =>
            {
                CommandSpeed.ChangeCanExecute();
                CommandPower.ChangeCanExecute();
                CommandTemperature.ChangeCanExecute();
                CommandTimer.ChangeCanExecute();

                OnPropertyChanged("SpeedImage");
                OnPropertyChanged("TempImage");
                OnPropertyChanged("ProgramName");
                OnPropertyChanged("IsProgramRecipesVisible");
                OnPropertyChanged("Program");
                OnPropertyChanged("TextCurrentStep");
                OnPropertyChanged("ColorOutlineTime");
            });
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinetimer", (a) =>
            {
                OnPropertyChanged("Timer");
            });
            // When connected, a speed above zero can enable CommandBeginResumePause, so the start
            // button state is re-evaluated with the value.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinespeed", (a) =>
            {
                OnPropertyChanged("Speed");

                CommandBeginResumePause.ChangeCanExecute();
                OnPropertyChanged("IsBeginResumeDisabled");
                OnPropertyChanged("StartColor");
            });
            // Temperature feeds the same start condition as speed, so the same refresh follows.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinetemperature", (a) =>
            {
                OnPropertyChanged("Temperature");

                CommandBeginResumePause.ChangeCanExecute();
                OnPropertyChanged("StartColor");
                OnPropertyChanged("IsBeginResumeDisabled");
            });
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinepower", (a) =>
            {
                OnPropertyChanged("Power");
            });
            // Status and connection changes alter almost every derived property, so they trigger a
            // full Refresh rather than a selective update.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinetstatus", (a) =>
            {
                Refresh();
            });

            // A step change affects the step texts, the tool image, the timer picker (disabled
            // once the recipe is finished) and both step buttons.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "set_recipe", (a) =>
            {
                OnPropertyChanged("TextCurrentStep");
                OnPropertyChanged("TextNextStep");
                OnPropertyChanged("ImageTool");

                CommandTimer.ChangeCanExecute();
                OnPropertyChanged("IsBeginResumeDisabled");

                CommandRecipePrevious.ChangeCanExecute();
                CommandRecipeNext.ChangeCanExecute();

                OnPropertyChanged("PreviousImage");
                OnPropertyChanged("NextImage");
                OnPropertyChanged("PreviousColor");
                OnPropertyChanged("NextColor");
            });
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "connection", (a) =>
            {
                Refresh();
            });
        }

        /// <summary>
        /// Removes every subscription made in OnAppearing; each message name must match the one
        /// used there exactly.
        /// </summary>
        public void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinerecipe");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machineprogram");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinetimer");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinespeed"); 
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinetemperature");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinepower");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinetstatus");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "set_recipe");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "connection");
        }

        /// <summary>
        /// Navigates by sending a page index through MessagingCenter, unlike NavigateToPrograms,
        /// which pushes a page itself.
        /// </summary>
        public Command NavigateToRecipes => _navigateToRecipes ?? (_navigateToRecipes = new Command((o) =>
        {
            MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.Recipes);
        }, (o) => true));

        public Command CommandRecipeNext => _commandRecipeNext ?? (_commandRecipeNext = new Command((o) =>
        {
            // Moves one step forward; RecipeStep equal to the step count is the finished state
            // shown by TextCurrentStep.
            SmartCookService.RecipeStep++;
        }, (o) =>
        {
            // A RecipeStep of -1 disables stepping in either direction.
            if (SmartCookService.RecipeStep == -1)
                return false;
            // A coded recipe on a connected machine can only be stepped while the machine is
            // stopped, and no recipe can be stepped while the local timer is counting.
            if (SmartCookService.Recipe != null && SmartCookService.Recipe.CodedRecipe && BleDeviceService.CurrentConnectionState == ConnectionState.Connected && SmartCookService.Status != MachineStatus.Stop)
            {
                return false;
            }
            else if (SmartCookService.Recipe != null && SmartCookService.Status == MachineStatus.TimerMode)
            {
                return false;
            }
            else if (SmartCookService.Recipe != null && SmartCookService.RecipeSteps.Count >= SmartCookService.RecipeStep + 1)
            {
                // Allows stepping up to one past the last step: with 3 steps at step 2, 3 >= 3 is
                // true and the step becomes 3 (finished); then 3 >= 4 is false and the button
                // disables.
                return true;
            }
            return false;
        }));

        public Command CommandRecipePrevious => _commandRecipePrevious ?? (_commandRecipePrevious = new Command((o) =>
        {
            // Moves one step back; CanExecute requires RecipeStep > 0, so this command never takes
            // the step below 0, for example from the finished index 3 back to step 2.
            SmartCookService.RecipeStep--;
        }, (o) =>
        {
            if (SmartCookService.RecipeStep == -1)
                return false;
            // As in Next, a coded recipe on a connected machine may only be stepped back while the
            // machine is stopped.
            if (SmartCookService.Recipe != null && BleDeviceService.CurrentConnectionState == ConnectionState.Connected && SmartCookService.Recipe.CodedRecipe && SmartCookService.Status != MachineStatus.Stop)
            {
                return false;
            }
            else if (SmartCookService.Recipe != null && SmartCookService.Status == MachineStatus.TimerMode)
            {
                return false;
            }
            else if (SmartCookService.Recipe != null && SmartCookService.RecipeStep > 0 && SmartCookService.RecipeSteps.Count > 0)
            {
                return true;
            }
            return false;
        }));

        public Command CommandTimer => _commandTimer ?? (_commandTimer = new Command((o) =>
        {
            // Opens the timer picker through a message; the picker itself is handled by whoever
            // subscribes to openpicker.
            MessagingCenter.Send(MessageBroadcaster.Instance, "openpicker", PickerType.Timer);
        },
        (o) =>
        {
            // The timer cannot be edited while the machine runs, while the local timer counts, or
            // once a recipe is finished (RecipeStep equal to the step count).
            if (SmartCookService.Status == MachineStatus.Run)
                return false;
            if (SmartCookService.Status == MachineStatus.TimerMode)
                return false;
            if (SmartCookService.RecipeSteps != null && SmartCookService.RecipeSteps.Count == SmartCookService.RecipeStep)
                return false;

            // Manual mode (no program, no recipe) and any recipe allow a timer; a program only if
            // its IsTimerAdjutable flag is set. There is no connection check, so the timer can be
            // set offline.
            if (SmartCookService.Program == null && SmartCookService.Recipe == null)
                return true;
            else if (SmartCookService.Program != null && SmartCookService.Program.IsTimerAdjutable)
                return true;
            else if (SmartCookService.Recipe != null)
                return true;
            return false;
        }));

        /// <summary>
        /// The outline shows only when the timer can be edited, since it reads the same CanExecute;
        /// handlers raise ColorOutlineTime right after calling ChangeCanExecute.
        /// </summary>
        public Color ColorOutlineTime => CommandTimer.CanExecute(null) ? Color.FromRgb(157, 159, 161) : Color.Transparent;

        public Command CommandSpeed => _commandSpeed ?? (_commandSpeed = new Command((o) =>
        {
            MessagingCenter.Send(MessageBroadcaster.Instance, "openpicker", PickerType.Speed);
        },
        (o) =>
        {
            // Speed needs a connection and a stopped or paused machine; with a recipe but no
            // program, neither branch matches and the result is false.
            if (BleDeviceService.CurrentConnectionState != ConnectionState.Connected)
                return false;
            if (SmartCookService.Status == MachineStatus.Run)
                return false;
            if (SmartCookService.Program == null && SmartCookService.Recipe == null)
                return true;
            else if (SmartCookService.Program != null && SmartCookService.Program.IsSpeedAdjustable)
                return true;
            return false;
        }));
        public Command CommandTemperature => _commandTemperature ?? (_commandTemperature = new Command((o) =>
        {
            MessagingCenter.Send(MessageBroadcaster.Instance, "openpicker", PickerType.Temperature);
        },
        (o) =>
        {
            // Same rules as speed, with the program's IsTemperatureAdjustable flag deciding when a
            // program is selected.
            if (BleDeviceService.CurrentConnectionState != ConnectionState.Connected)
                return false;
            if (SmartCookService.Status == MachineStatus.Run)
                return false;
            if (SmartCookService.Program == null && SmartCookService.Recipe == null)
                return true;
            else if (SmartCookService.Program != null && SmartCookService.Program.IsTemperatureAdjustable)
                return true;
            return false;
        }));

        /// <summary>
        /// Power is not editable from this screen: CanExecute returns false in every state.
        /// </summary>
        public Command CommandPower => _commandPower ?? (_commandPower = new Command((o) =>
        {
        }, (o) => false));

        public Command CommandBeginResumePause => _commandBeginResumePause ?? (_commandBeginResumePause = new Command(async (o) =>
        {
            // Without a connection an uncoded recipe runs on the local timer, so a zero timer is
            // rejected before anything starts; a coded recipe needs the machine.
            if (SmartCookService.Recipe != null && !SmartCookService.Recipe.CodedRecipe && BleDeviceService.CurrentConnectionState != ConnectionState.Connected)
            {
                if (SmartCookService.Timer == TimeSpan.FromSeconds(0))
                {
                    await DialogHelper.AlertAsync(AppResources.MessageErrorTimerNotSet, AppResources.MessageErrorTitle, Application.Current.MainPage.Navigation);
                    return;
                }
            }
            else if (SmartCookService.Recipe != null && SmartCookService.Recipe.CodedRecipe && BleDeviceService.CurrentConnectionState != ConnectionState.Connected) 
            {
                await DialogHelper.AlertAsync(AppResources.SolreRenMessageDeviceNotConnected, AppResources.MessageErrorTitle, Application.Current.MainPage.Navigation);
                return;
            }

            // Run asks the machine to pause. From Stop or Pause, manual mode on a connected
            // machine asks it to run; any loaded recipe, coded or not, and any disconnected state
            // start the local timer instead. TimerMode pauses or stops the local timer.
            switch (SmartCookService.Status)
            {
                case MachineStatus.Run:
                    bool resultPaused = await SmartCookService.SetStatus(MachineStatus.Pause);
                    if (resultPaused)
                    {
                        // Status is set only if SetStatus returned true, so a failed send leaves
                        // the button labels and images unchanged.
                        SmartCookService.Status = MachineStatus.Pause;
                    }
                    break;
                case MachineStatus.Stop:
                case MachineStatus.Pause:
                    if (Recipe == null && BleDeviceService.CurrentConnectionState == ConnectionState.Connected)
                    {
                        bool result = await SmartCookService.SetStatus(MachineStatus.Run);
                        if (result)
                        {
                            SmartCookService.Status = MachineStatus.Run;
                        }
                    }
                    else
                    {
                        SmartCookService.StartTimer();
                    }
                    break;
                case MachineStatus.TimerMode:
                    SmartCookService.PauseStopTimer();
                    break;

            }

        },
        (o) =>
        {
            // A finished recipe disables start. When connected, an uncoded recipe is enough;
            // otherwise it needs speed or temperature above zero or a program, so speed 0,
            // temperature 0 and no program gives false. Offline it is enabled, and the Execute
            // body then rejects a zero timer or a coded recipe with an alert.
            if (SmartCookService.RecipeSteps != null && SmartCookService.RecipeSteps.Count == SmartCookService.RecipeStep)
                return false;
            if (BleDeviceService.CurrentConnectionState == ConnectionState.Connected)
            {
                if (Recipe != null && !Recipe.CodedRecipe)
                {
                    return true;
                }

                if (SmartCookService.Speed > 0 || SmartCookService.Temperature > 0 || SmartCookService.Program != null)
                    return true;
                return false;
            }
            else
            {
                return true;
            }
        }));

        /// <summary>
        /// Inverted CanExecute for bindings; handlers raise it after ChangeCanExecute so both
        /// agree.
        /// </summary>
        public bool IsBeginResumeDisabled
        {
            get { return !CommandBeginResumePause.CanExecute(null); }
        }

        public bool IsStopResetDisabled
        {
            get { return !CommandStopReset.CanExecute(null); }
        }

        public Command CommandStopReset => _commandStopReset ?? (_commandStopReset = new Command(async (o) =>
        {
            // && binds tighter than ||, so the local path is taken when disconnected, or when an
            // uncoded recipe is loaded even on a connected machine.
            if (BleDeviceService.CurrentConnectionState != ConnectionState.Connected || SmartCookService.Recipe != null && !SmartCookService.Recipe.CodedRecipe)
            {
                // A paused or counting local timer is stopped after confirmation and zeroed; any
                // other status leads to the reset dialog, which clears the selection and every
                // setting.
                if (SmartCookService.Status == MachineStatus.Pause || SmartCookService.Status == MachineStatus.TimerMode)
                {
                    bool result = await DialogHelper.ShowAsync(AppResources.SolreRenMessageConfirmStop, AppResources.MessageConfirmTitle, Application.Current.MainPage.Navigation);
                    if (result)
                    {
                        	SmartCookService.PauseStopTimer();
                            SmartCookService.Status = MachineStatus.Stop;
                            SmartCookService.Timer = TimeSpan.FromSeconds(0);
                    }
                }
                else
                {
                    bool result = await DialogHelper.ShowAsync(AppResources.SolreRenMessageConfirmReset, AppResources.MessageConfirmTitle, Application.Current.MainPage.Navigation);
                    if (result)
                    {
                        SmartCookService.Program = null;
                        SmartCookService.Recipe = null;
                        SmartCookService.Timer = TimeSpan.FromSeconds(0);
                        SmartCookService.Temperature = 0;
                        SmartCookService.Power = 0;
                        SmartCookService.Speed = 0;

                        // Refresh is called so the view shows the cleared values; the connected
                        // reset path below does not call it.
                        Refresh();
                    }
                }
                return;
            }

            // On the machine path, any status other than Stop or Standby is treated as stop, and
            // those two as reset, matching StopResetName.
            if (SmartCookService.Status != MachineStatus.Stop &&
                SmartCookService.Status != MachineStatus.Standby)
            {
                bool result = await DialogHelper.ShowAsync(AppResources.SolreRenMessageConfirmStop, AppResources.MessageConfirmTitle, Application.Current.MainPage.Navigation);
                if (result)
                {
                    // The settings are captured before the stop so they can be written back to the
                    // machine after it.
                    var program = SmartCookService.Program;
                    var temperature = SmartCookService.Temperature;
                    var power = SmartCookService.Power;
                    var speed = SmartCookService.Speed;

                    // IsStepRunning is cleared before the stop is sent and restored below if the
                    // machine does not accept it.
                    var isRunning = Settings.Current.IsStepRunning;
                    Settings.Current.IsStepRunning = false;
                    bool pausedSuccessfully = await SmartCookService.SetStatus(MachineStatus.Stop);
                    if (pausedSuccessfully)
                    {
                        SmartCookService.Status = MachineStatus.Stop;

                        if (SmartCookService.Recipe == null)
                        {
                            if (program != null)
                            {
                                // The program is sent as its position in Programs plus one, so the
                                // first program is sent as 1; the byte casts keep only the low 8
                                // bits, so values are expected to fit 0 to 255.
                                await SmartCookService.SetProgram((byte)(SmartCookService.Programs.IndexOf(program) + 1));
                            }
                            await SmartCookService.SetTemperature((byte)temperature);
                            await SmartCookService.SetPower((byte)power);
                            await SmartCookService.SetSpeed((byte)speed);
                        }
                        else
                        {
                            // With a recipe loaded, the stored settings are not re-sent; the
                            // recipe stays on its current step instead.
                            SmartCookService.DisableNextRecipePopup();
                            SmartCookService.RecipeStep = SmartCookService.RecipeStep;
                        }
                             
                    }
                    else
                    {
                        Settings.Current.IsStepRunning = isRunning;
                    }

                }
                else
                {
                    // A cancelled dialog leaves everything as it was.
                    return;
                }
            }
            else
            {
                // Reset on a connected machine sends Stop first and clears the local selection and
                // settings only if the machine accepts it.
                bool result = await DialogHelper.ShowAsync(AppResources.SolreRenMessageConfirmReset, AppResources.MessageConfirmTitle, Application.Current.MainPage.Navigation);
                if (result)
                {
                    bool pausedSuccessfully = await SmartCookService.SetStatus(MachineStatus.Stop);
                    if (pausedSuccessfully)
                    {
                        SmartCookService.Program = null;
                        SmartCookService.Recipe = null;
                        SmartCookService.Timer = TimeSpan.FromSeconds(0);
                        SmartCookService.Temperature = 0;
                        SmartCookService.Power = 0;
                        SmartCookService.Speed = 0;
                    }
                }
            }

        }, (o) => true));

        /// <summary>
        /// The program and recipe chooser appears only when connected and nothing is selected yet.
        /// </summary>
        public bool IsProgramRecipesVisible
        {
            get
            {
                if (BleDeviceService.CurrentConnectionState != ConnectionState.Connected)
                    return false;
                if (SmartCookService.Program != null || SmartCookService.Recipe != null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// The machine controls are hidden only for an uncoded recipe; a coded recipe or no recipe
        /// shows them.
        /// </summary>
        public bool IsMachineControlVisible
        {
            get
            {
                if (SmartCookService.Recipe != null && !SmartCookService.Recipe.CodedRecipe)
                {
                    return false;
                }
                if (SmartCookService.Recipe != null)
                {
                    return true;
                }
                return true;
            }
        }

        /// <summary>
        /// Pushes ProgramsPage unless it is already the current page; this requires MainPage to be
        /// a MasterDetailPage whose Detail is a NavigationPage, and the current application to be
        /// App.
        /// </summary>
        public Command NavigateToPrograms => _navigateToPrograms ?? (_navigateToPrograms = new Command(async (o) =>
        {
            var app = Application.Current as App;
            if (app.CurrentPage.GetType() != typeof(ProgramsPage))
                await ((Application.Current.MainPage as MasterDetailPage).Detail as NavigationPage).Navigation.PushAsync(new ProgramsPage());
        }, (o) => true));


        /// <summary>
        /// RESET at Stop or Standby and STOP otherwise, the same split CommandStopReset uses on a
        /// connected machine.
        /// </summary>
        public string StopResetName
        {
            get
            {
                if (SmartCookService.Status == MachineStatus.Stop ||
                    SmartCookService.Status == MachineStatus.Standby)
                {
                    return "RESET";
                }
                else return "STOP";
            }
        }
        /// <summary>
        /// TimerMode counts as running here and shows PAUSE, while BeginPauseImage shows the pause
        /// image only for Run.
        /// </summary>
        public string BeginPauseName
        {
            get
            {
                if (SmartCookService.Status == MachineStatus.Run || SmartCookService.Status == MachineStatus.TimerMode)
                {
                    return "PAUSE";
                }
                else if (SmartCookService.Status == MachineStatus.Pause)
                    return "RESUME";
                else return "START";
            }
        }

        public ImageSource BeginPauseImage
        {
            get
            {
                if (SmartCookService.Status == MachineStatus.Run)
                {
                    return IsTabletMode ? ImageSource.FromFile("tablet_pause.png") : ImageSource.FromFile("ic_remote_pause.png");
                }
                else
                {
                     return IsTabletMode ? ImageSource.FromFile("tablet_play.png") : ImageSource.FromFile("ic_remote_start.png");
                }
            }
        }
        public ImageSource StopImage
        {
            get
            {                 
                // CommandStopReset's CanExecute returns true in every state, so the on variant is
                // the one shown.
                if (CommandStopReset.CanExecute(null))
                {
                    return IsTabletMode ? ImageSource.FromFile("tablet_reset_on.png") : ImageSource.FromFile("ic_remote_stop.png");
                }
                else
                    return IsTabletMode ? ImageSource.FromFile("tablet_reset_off.png") : ImageSource.FromFile("ic_remote_stop_off.png");
            }
        }

        public Color StopColor
        {
            get
            {

                if (CommandStopReset.CanExecute(null))
                {
                    return IsTabletMode ? Color.FromRgb(157, 159, 161) : Color.White;
                }
                else
                    return Color.FromRgb(119, 120, 123);
            }
        }

        /// <summary>
        /// The enabled color depends on the idiom; the disabled color is the same on phone and
        /// tablet.
        /// </summary>
        public Color StartColor
        {
            get
            {

                if (CommandBeginResumePause.CanExecute(null))
                {
                    return IsTabletMode ? Color.FromRgb(157, 159, 161) : Color.White;
                }
                else
                    return Color.FromRgb(119, 120, 123);
            }
        }

        public ImageSource TempImage => CommandTemperature.CanExecute(null) ? ImageSource.FromFile("temp_on.png") : ImageSource.FromFile("temp_off.png");
        public ImageSource SpeedImage => CommandSpeed.CanExecute(null) ? ImageSource.FromFile("speed_on.png") : ImageSource.FromFile("speed_off.png");

        /// <summary>
        /// Previous and next images and colors follow the step commands and are raised together
        /// with them in the set_recipe handler and in Refresh.
        /// </summary>
        public ImageSource PreviousImage
        {
            get
            {

                if (CommandRecipePrevious.CanExecute(null))
                {
                    return IsTabletMode ? ImageSource.FromFile("tablet_prev_on.png") : ImageSource.FromFile("ic_previous_on.png");
                }
                else
                {
                    return IsTabletMode ? ImageSource.FromFile("tablet_prev_off.png") : ImageSource.FromFile("ic_previous_off.png");
                }
            }     
        }

        public ImageSource NextImage
        {
            get
            {

                if (CommandRecipeNext.CanExecute(null))
                {
                     return IsTabletMode ? ImageSource.FromFile("tablet_next_on.png") : ImageSource.FromFile("ic_next_on.png");
                }
                else
                {
                     return IsTabletMode ? ImageSource.FromFile("tablet_next_off.png") : ImageSource.FromFile("ic_next_off.png");
                }
            }
        }

        public Color PreviousColor
        {
            get
            {

                if (CommandRecipePrevious.CanExecute(null))
                {
                    return IsTabletMode ? Color.FromRgb(157, 159, 161) : Color.White;
                }
                else
                    return Color.FromRgb(119, 120, 123);
            }
        }

        public Color NextColor
        {
            get
            {

                if (CommandRecipeNext.CanExecute(null))
                {
                    return IsTabletMode ? Color.FromRgb(157, 159, 161) : Color.White;
                }
                else
                    return Color.FromRgb(119, 120, 123);
            }
        }
        /// <summary>
        /// A coded recipe, or no recipe while connected, uses the remote image, which is on only
        /// while connected and in Run or Pause. An uncoded recipe, or no recipe offline, uses the
        /// timer image, which is on only in TimerMode; an uncoded recipe in TimerMode therefore
        /// gives circle_timer_on.
        /// </summary>
        public ImageSource ImageRunning
        {
            get
            {
                bool needConnection = false;
                bool isCoded = false;
                if (SmartCookService.Recipe != null)
                {
                    isCoded = SmartCookService.Recipe.CodedRecipe;
                    if (isCoded)
                    {
                        needConnection = true;
                    }
                }
                else if (BleDeviceService.CurrentConnectionState == ConnectionState.Connected)
                {
                    needConnection = true;
                }

                if (needConnection)
                {
                    if (BleDeviceService.CurrentConnectionState == ConnectionState.Connected)
                    {
                        if (SmartCookService.Status == MachineStatus.Run || SmartCookService.Status == MachineStatus.Pause)
                        {
                            return ImageSource.FromFile("circle_remote_on.png");
                        }
                    }

                    return ImageSource.FromFile("circle_remote_off.png");
                }
                else
                {
                    if (SmartCookService.Status == MachineStatus.TimerMode)
                    {
                        return ImageSource.FromFile("circle_timer_on.png");
                    }
                }

                return ImageSource.FromFile("circle_timer_off.png");
            }
        }

        /// <summary>
        /// Null when no program is selected, so the bound label gets no text.
        /// </summary>
        public string ProgramName
        {
            get
            {
                if (SmartCookService.Program == null)
                    return null;
                return $"{AppResources.RecipeProgram}: {SmartCookService.Program.Name}";
            }
        }

        public ImageSource ImageTool
        {
            get
            {
                // These guards cover an unset step, a missing recipe or step list, and the
                // finished index (RecipeStep equal to the count) before the list is indexed.
                if (SmartCookService.RecipeStep == -1 || SmartCookService.Recipe == null || SmartCookService.RecipeSteps == null)
                    return null;
                if (SmartCookService.RecipeStep >= SmartCookService.RecipeSteps.Count)
                {
                    return null;
                }
                var toolValue = SmartCookService.RecipeSteps[SmartCookService.RecipeStep].Tool;
                // Maps the step's Tool number to an icon through the Tools values; any value
                // without a case gives no image.
                switch (toolValue)
                {
                    case (int)Tools.Butterfly:
                        return ImageSource.FromFile("ic_butterfly.png");
                    case (int)Tools.Steamer:
                        return ImageSource.FromFile("ic_steamer.png");
                    case (int)Tools.FilterBasket:
                        return ImageSource.FromFile("ic_filter_basket.png");
                    case (int)Tools.Spatula:
                        return ImageSource.FromFile("ic_spatula.png");
                    case (int)Tools.Kneading:
                        return ImageSource.FromFile("ic_kneading_.png");
                    case (int)Tools.MeasuringCup:
                        return ImageSource.FromFile("ic_measuring_cup.png");
                    case 7:
                        return ImageSource.FromFile("ic_4knife.png");
                }
                return null;
            }
        }

        /// <summary>
        /// Transparent while the machine runs or the local timer counts; otherwise the color comes
        /// from the application resource dictionary.
        /// </summary>
        public Color ColorBeginPause
        {
            get
            {
                if (SmartCookService.Status == MachineStatus.Run || SmartCookService.Status == MachineStatus.TimerMode)
                    return Color.Transparent;
                Application.Current.Resources.TryGetValue("TorratecGreenColor", out var data);
                return (Color)data;
            }
        }

        /// <summary>
        /// Re-evaluates every command, then raises every derived property. It runs on status and
        /// connection messages and after a local reset, so any new derived property must be added
        /// here to update on those events.
        /// </summary>
        public void Refresh()
        {
            CommandTimer.ChangeCanExecute();
            CommandPower.ChangeCanExecute();
            CommandTemperature.ChangeCanExecute();
            CommandSpeed.ChangeCanExecute();
            CommandBeginResumePause.ChangeCanExecute();
            CommandStopReset.ChangeCanExecute();
            CommandRecipeNext.ChangeCanExecute();
            CommandRecipePrevious.ChangeCanExecute();
            NavigateToRecipes.ChangeCanExecute();
            NavigateToPrograms.ChangeCanExecute();

            OnPropertyChanged("ProgramName");
            OnPropertyChanged("ColorBeginPause");
            OnPropertyChanged("ImageTool");
            OnPropertyChanged("ImageRunning");


            OnPropertyChanged("BeginPauseImage");
            OnPropertyChanged("BeginPauseName");
            OnPropertyChanged("StopResetName");
            OnPropertyChanged("IsProgramRecipesVisible");
            OnPropertyChanged("IsMachineControlVisible");
            OnPropertyChanged("IsStopResetDisabled");
            OnPropertyChanged("StartColor");
            OnPropertyChanged("IsBeginResumeDisabled");
            OnPropertyChanged("Program");
            OnPropertyChanged("Timer");
            OnPropertyChanged("Speed");
            OnPropertyChanged("Recipe");
            OnPropertyChanged("Temperature");
            OnPropertyChanged("Power");
            OnPropertyChanged("TextCurrentStep");
            OnPropertyChanged("TextNextStep");

            OnPropertyChanged("PreviousImage");
            OnPropertyChanged("NextImage");
            OnPropertyChanged("PreviousColor");
            OnPropertyChanged("NextColor");

            OnPropertyChanged("StopColor");
            OnPropertyChanged("StopImage");

            OnPropertyChanged("SpeedImage");
            OnPropertyChanged("TempImage");

            OnPropertyChanged("ColorOutlineTime");
        }

        /// <summary>
        /// Three cases: a step in range gives an optional bold program line, a bold step number and
        /// the instructions; RecipeStep equal to the count gives the finished message; otherwise
        /// the program name, or null. With 3 steps, RecipeStep 1 shows entry 1, and RecipeStep 3
        /// shows finished.
        /// </summary>
        public FormattedString TextCurrentStep
        {
            get
            {
                if (SmartCookService.RecipeSteps != null && SmartCookService.RecipeSteps.Count > SmartCookService.RecipeStep)
                {
                    var formattedString = new FormattedString();

                    if (!string.IsNullOrEmpty(SmartCookService.RecipeSteps[SmartCookService.RecipeStep].ProgramString))
                    {
                        // Device.OnPlatform picks the font per platform: iOS gets the family name,
                        // Android a font file reference, and the third platform null.
                        formattedString.Spans.Add(new Span
                        {
                            Text = $"{AppResources.RecipeProgram}: {SmartCookService.RecipeSteps[SmartCookService.RecipeStep].ProgramString}{Environment.NewLine}",
                            FontAttributes = FontAttributes.Bold,
                            FontSize = 14, 
                            FontFamily = Device.OnPlatform("Segoe UI", "segoeui.ttf#Segoe UI", null)});
                    }

                    formattedString.Spans.Add(new Span
                    {
                        Text = $"{AppResources.SolreRenStep} {SmartCookService.RecipeSteps[SmartCookService.RecipeStep].Step} : ",
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 14, 
                        FontFamily = Device.OnPlatform("Segoe UI", "segoeui.ttf#Segoe UI", null)
                    });

                    formattedString.Spans.Add(new Span
                    {
                        Text = SmartCookService.RecipeSteps[SmartCookService.RecipeStep].Instructions,
                        FontSize = 14,
                        FontFamily = Device.OnPlatform("Segoe UI", "segoeui.ttf#Segoe UI", null)
                    });

                    return formattedString;
                }
                else if (SmartCookService.RecipeSteps != null && SmartCookService.RecipeSteps.Count == SmartCookService.RecipeStep)
                {
                    var formattedString = new FormattedString();
                    formattedString.Spans.Add(new Span { Text = AppResources.MessageRecipeFinished, FontAttributes = FontAttributes.Bold, FontSize = 14, FontFamily = Device.OnPlatform("Segoe UI", "segoeui.ttf#Segoe UI", null)});
                    return formattedString;
                }
                else if (SmartCookService.Program != null)
                {
                    var formattedString = new FormattedString();
                    formattedString.Spans.Add(new Span { Text = SmartCookService.Program.Name, FontAttributes = FontAttributes.Bold, FontSize = 14, FontFamily = Device.OnPlatform("Segoe UI", "segoeui.ttf#Segoe UI", null)});
                    return formattedString;
                }
                return null;
            }
        }
        /// <summary>
        /// Shows the following entry only while RecipeStep + 1 is below the count; with 3 steps at
        /// step 2 there is no next step, so the result is null.
        /// </summary>
        public FormattedString TextNextStep
        {
            get
            {
                if (SmartCookService.RecipeSteps != null && SmartCookService.RecipeSteps.Count > SmartCookService.RecipeStep + 1)
                {
                    var formattedString = new FormattedString();
                    formattedString.Spans.Add(new Span
                    {
                        FontFamily = Device.OnPlatform("Segoe UI", "segoeui.ttf#Segoe UI", null),
                        Text = $"{AppResources.SolreRenStep} {SmartCookService.RecipeSteps[SmartCookService.RecipeStep + 1].Step} : ",
                        FontAttributes = FontAttributes.Bold,
                        FontSize = 14
                    });
                    formattedString.Spans.Add(new Span
                    {
                        FontFamily = Device.OnPlatform("Segoe UI", "segoeui.ttf#Segoe UI", null),
                        Text = SmartCookService.RecipeSteps[SmartCookService.RecipeStep + 1].Instructions,
                        FontSize = 14
                    });
                    return formattedString;
                }
                return null;
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            // SetProperty raises PropertyChanged only when the value actually changes.
            set { SetProperty(ref _isVisible, value);}
        }
    }
}
