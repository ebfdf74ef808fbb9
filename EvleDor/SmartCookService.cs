/*
 * Keeps the app's model of one connected cooker in step with the device in both directions. Device
 * events arrive as MessagingCenter messages. Status frames are copied into the Program,
 * Temperature, Speed, Power, Timer and Status properties. Changes the app makes to those
 * properties are sent back as short byte commands through the device service, and
 * _isUpdatingStatusFrame keeps values just read from a frame from being echoed. A recipe, with its
 * steps read from the local database and its current step kept in Settings, is worked through one
 * step at a time: setting RecipeStep applies a coded step's settings and shows the step dialog. An
 * app-side one-second countdown started by StartTimer is paused on sleep and caught up on resume.
 */
using EvleDor.Resx;
using MvvmHelpers;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using EvleDor.Helpers;
using System.Linq;

namespace EvleDor
{
    /// <summary>
    /// Derives from BaseViewModel, whose SetProperty returns true only when the stored value
    /// actually changes; the Speed, Temperature, Power, Timer, Program, Status and Recipe setters
    /// rely on that to broadcast and send commands only on a real change.
    /// </summary>
    public class SmartCookService : BaseViewModel, ISmartCookService
    {

        #region Services
        /// <summary>
        /// Both services are resolved once through DependencyService when the instance is built;
        /// the data service supplies the database connection used to read recipe steps, and the
        /// notification service plays and stops sounds and manages local notifications.
        /// </summary>
        public IDataService DataService { get; } = DependencyService.Get<IDataService>();
        public INotificationService NotificationService { get; } = DependencyService.Get<INotificationService>();

        /// <summary>
        /// The device link: every command method checks its CurrentConnectionState before sending,
        /// and OnConnectionChanged reads it to detect a disconnect.
        /// </summary>
        IDeviceService Cooker { get; } = DependencyService.Get<IDeviceService>();
        #endregion

        /// <summary>
        /// Program catalogue filled by InitPrograms. A program's position in this list plus one is
        /// the program number exchanged with the device, so reordering entries changes which
        /// program number each entry maps to.
        /// </summary>
        List<Program> _programs = new List<Program>();
        /// <summary>
        /// True until the first status frame after start or after a disconnect has been handled;
        /// that frame, if the machine is stopped, makes the app push its own settings and may
        /// re-apply the current recipe step.
        /// </summary>
        bool _firstDeviceFrame = true;
        public SmartCookService()
        {
            // InitPrograms runs before Init, so Programs is filled before any subscribed handler
            // can index it.
            InitPrograms();
            Init();
        }

        public void Init()
        {
            Subscribe();
            _firstDeviceFrame = true;

            // The persisted recipe state is restored by writing the backing fields directly, so
            // none of the Recipe or RecipeStep setter effects (broadcasts, device commands, step
            // dialogs) run at start-up.
            _recipe = Settings.Current.Recipe;
            _recipeStep = Settings.Current.RecipeCurrentStep;

            if (_recipe != null)
            {

                // A loaded recipe with no current step (-1) starts at its first step, and that
                // choice is persisted.
                if (_recipeStep == -1)
                {
                    _recipeStep = 0;
                    Settings.Current.RecipeCurrentStep = 0;
                }

                // Steps are loaded in ascending Step order, so list index and step order agree;
                // Wait blocks the calling thread until the query finishes, and a failing query
                // surfaces here as an AggregateException.
                var task = DataService.DbConn.Table<DBRecipeSteps>().Where(c => c.RecipeId == _recipe.Id).OrderBy(c => c.Step).ToListAsync();
                task.Wait();
                RecipeSteps = task.Result;
            }
            
        }


        /// <summary>
        /// Steps of the current recipe, or null when no recipe is set. RecipeStep values run from 0
        /// to RecipeSteps.Count, where Count itself means the recipe is finished.
        /// </summary>
        public List<DBRecipeSteps> RecipeSteps { get; set; }

        void Subscribe()
        {
            // Except for machineupdate, each handler is moved to the main thread, where the
            // property changes and dialogs it causes take place.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "connection", (m) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnConnectionChanged();
                });
            });

            MessagingCenter.Subscribe<MessageBroadcaster>(this, "program_ended", (m) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnProgramEnded();
                });
            });

            MessagingCenter.Subscribe<MessageBroadcaster, int>(this, "machineterror", (m, v) =>
            {
                // The error flag is set at once on the receiving thread, before the dialog is
                // queued, so a Stop frame handled afterwards does not count the interrupted step
                // as finished.
                _machineHadError = true;
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnMachineError(v);
                });
            });

            MessagingCenter.Subscribe<MessageBroadcaster, Program>(this, "set_program", (arg1, program) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnSetProgram(program);
                });

            });

            MessagingCenter.Subscribe<MessageBroadcaster, DBRecipe>(this, "set_recipe", (arg1, recipe) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnSetRecipe(recipe);
                });

            });

            // The frame handler is not moved to the main thread; it runs up to its first await on
            // the thread that delivers the message.
            MessagingCenter.Subscribe<MessageBroadcaster, DeviceFrame>(this, "machineupdate", async (obj, frame) =>
            {
                await OnReceivedDeviceFrame(frame);
            });
        }

        void OnConnectionChanged()
        {
            // A disconnect re-arms first-frame handling, so after reconnecting the app's settings
            // are pushed again to a stopped machine.
            if (Cooker.CurrentConnectionState == ConnectionState.Disconnected)
            {
                _firstDeviceFrame = true;
            }
        }

        /// <summary>
        /// Maps a device error code to a title and a message made of description and solution
        /// resources. Codes 1 to 5, 7 and 11 have their own texts; any other code, such as 0 or 6,
        /// gets the generic texts.
        /// </summary>
        async void OnMachineError(int error)
        {
            string errName = "";
            string errMessage = "";
            switch (error)
            {
                case 1:
                    errName = AppResources.E1Reason;
                    errMessage = AppResources.E1Description + Environment.NewLine + AppResources.E1Solution;
                    break;
                case 2:
                    errName = AppResources.E2Reason;
                    errMessage = AppResources.E2Description + Environment.NewLine + AppResources.E2Solution;
                    break;
                case 3:
                    errName = AppResources.E3Reason;
                    errMessage = AppResources.E3Description + Environment.NewLine + AppResources.E3Solution;
                    break;
                case 4:
                    errName = AppResources.E4Reason;
                    errMessage = AppResources.E4Description + Environment.NewLine + AppResources.E4Solution;
                    break;
                case 5:
                    errName = AppResources.E5Reason;
                    errMessage = AppResources.E5Description + Environment.NewLine + AppResources.E5Solution;
                    break;
                case 7:
                    errName = AppResources.E7Reason;
                    errMessage = AppResources.E7Description + Environment.NewLine + AppResources.E7Solution;
                    break;
                case 11:
                    errName = AppResources.E11Reason;
                    errMessage = AppResources.E11Description + Environment.NewLine + AppResources.E11Solution;
                    break;
                default:
                    errName = AppResources.MessageErrorTitle;
                    errMessage = AppResources.EGenericDescription + Environment.NewLine + AppResources.EGenericSolution;
                    break;
            }


            // The dialog is skipped when there is no current page or no navigation to show it on.
            if ((Application.Current as App).CurrentPage != null && (Application.Current as App).CurrentPage.Navigation != null)
            {
                await DialogHelper.AlertAsync(errMessage, errName, (Application.Current as App).CurrentPage.Navigation);
            }
        }

        /// <summary>
        /// Handles a program ending outside a recipe; with a recipe loaded it does nothing, and
        /// step progress comes from the Stop-frame logic in OnReceivedDeviceFrame.
        /// </summary>
        async void OnProgramEnded()
        {
            if (Recipe == null)
            {
                // The reset runs with _isUpdatingStatusFrame set, so the zeroed values are only
                // broadcast and are not sent back to the device as commands.
                _isUpdatingStatusFrame = true;
                Timer = TimeSpan.FromSeconds(0);
                if (Program != null)
                {
                    Program = null;
                }
                Status = MachineStatus.Stop;
                Speed = 0;
                Temperature = 0;
                Power = 0;
                _isUpdatingStatusFrame = false;
                await DialogHelper.AlertAsync(AppResources.SolreRenMessageProgramEnded, AppResources.MessageInfoTitle, (Application.Current as App).CurrentPage.Navigation);
            }

        }

        void OnSetProgram(Program program)
        {
            Program = program;
        }

        void OnSetRecipe(DBRecipe recipe)
        {
            // Goes through the Recipe setter, so the recipe's steps are loaded and the persisted
            // step is applied.
            Recipe = recipe;
        }

        /// <summary>
        /// Set while the app is writing settings to the device or applying a recipe step; a frame
        /// handled meanwhile does not copy its values into the properties.
        /// </summary>
        bool _isUpdatingMachine;
        /// <summary>
        /// Set by a machine error message and cleared when a step starts running or the countdown
        /// starts; while set, a Stop frame ends the running step without advancing RecipeStep.
        /// </summary>
        bool _machineHadError;

        /// <summary>
        /// One-shot flag set by DisableNextRecipePopup that suppresses the next step dialog.
        /// </summary>
        bool _noPopup;
        /// <summary>
        /// Set while values come from the device, so the property setters broadcast the change but
        /// send no command back.
        /// </summary>
        bool _isUpdatingStatusFrame;

        /// <summary>
        /// Handles one status frame in a fixed order: first-frame push of the app's settings,
        /// status copy, step-start detection, background resume, copy of the frame values, then
        /// step completion. While an uncoded recipe is loaded, frames are ignored entirely, so
        /// Status is not updated and first-frame handling stays pending.
        /// </summary>
        async Task OnReceivedDeviceFrame(DeviceFrame frame)
        {
            if (Recipe != null && !Recipe.CodedRecipe)
                return;

            // On the first frame with the machine stopped, the app's values win: each setting that
            // differs from the frame is sent. Example: app Temperature 100 and frame Temperature 0
            // sends SetTemperature(100).
            if (_firstDeviceFrame && frame.Status == MachineStatus.Stop)
            {
                _isUpdatingMachine = true;
                if (Program != null)
                {
                    // Program numbers are 1-based on the wire: the list entry at index 4 is
                    // program 5. A Program missing from the list gives IndexOf -1 and so the byte
                    // 0.
                    var tempProgram = (byte)(Programs.IndexOf(Program) + 1);
                    if (tempProgram != frame.Program)
                    {
                        await SetProgram(tempProgram);
                    }
                }

                if (Temperature != frame.Temperature)
                {
                    await SetTemperature((byte)Temperature);
                }

                if (Power != frame.Power)
                {
                    await SetPower((byte)Power);
                }

                if (Speed != frame.Speed)
                {
                    await SetSpeed((byte)Speed);
                }
                _isUpdatingMachine = false;
            }

            // Status is taken from every frame that gets past the uncoded-recipe check.
            Status = frame.Status;


            // With a recipe loaded, a step counts as running from its first Run frame; the running
            // flag is kept in Settings.Current and the error flag is cleared for the new step.
            if (Recipe != null && RecipeSteps != null && Status == MachineStatus.Run && !Settings.Current.IsStepRunning)
            {
                Settings.Current.IsStepRunning = true;
                _machineHadError = false;
            }

            // After AppOnSleep, the first Run frame sends the Run status command again and clears
            // the background flag.
            if (Status == MachineStatus.Run && _appInBackgroud)
            {
                _appInBackgroud = false;
                await SetStatus(MachineStatus.Run);
            }


            if (!_isUpdatingMachine)
            {
                _isUpdatingStatusFrame = true;
                Temperature = frame.Temperature;
                Timer = frame.Time;
                Power = frame.Power;
                Speed = frame.Speed;
                // A frame program number n selects Programs[n - 1], and 0 clears the selection;
                // with _isUpdatingStatusFrame set, the Program setter neither echoes the number
                // nor applies defaults. Example: frame.Program 6 selects Programs[5], the sixth
                // entry.
                if (frame.Program > 0 && Program != Programs[frame.Program - 1])
                {
                    Program = Programs[frame.Program - 1];
                }
                else if (frame.Program == 0 && Program != null)
                {
                    Program = null;
                }

                _isUpdatingStatusFrame = false;
            }



            // With a recipe loaded and the machine stopped, a step that was running has ended: the
            // flag is cleared and RecipeStep advances unless an error arrived during the step.
            // Example: step 1 running, a Stop frame without error, RecipeStep becomes 2 and that
            // step is applied through the setter.
            if (Recipe != null && RecipeSteps != null && Status == MachineStatus.Stop)
            {

                if (Settings.Current.IsStepRunning)
                {
                    Settings.Current.IsStepRunning = false;
                    if (!_machineHadError)
                        RecipeStep++;
                }
                else
                {
                    if (_firstDeviceFrame)
                    {
                        // The RecipeStep setter has no change check, so assigning the same value
                        // persists the step again, re-applies a coded step's settings and can show
                        // its dialog again; this happens only on the first frame after start or
                        // reconnection.
                        RecipeStep = RecipeStep;
                    }
                }

            }

            // Cleared only after a frame has been fully processed; a disconnect sets it again.
            _firstDeviceFrame = false;
        }

        /// <summary>
        /// Each command method follows the same pattern: it returns false without sending when the
        /// cooker is not connected, otherwise it returns what SendCommand reports. The first byte
        /// selects the command and the rest carry its values.
        /// </summary>
        public async Task<bool> Reset()
        {
            if (Cooker.CurrentConnectionState != ConnectionState.Connected)
            {
                return false;
            }
            return await Cooker.SendCommand(new byte[] { 1, 0 });
        }

        /// <summary>
        /// Time is sent as separate hour, minute and second bytes. Example: 5 h 30 min gives the
        /// bytes 3, 5, 30, 0.
        /// </summary>
        public async Task<bool> SetTimer(byte hour, byte minutes, byte seconds)
        {
            if (Cooker.CurrentConnectionState != ConnectionState.Connected)
            {
                return false;
            }

            return await Cooker.SendCommand(new byte[] { 3, hour, minutes, seconds });
        }

        public async Task<bool> SetSpeed(byte speed)
        {
            if (Cooker.CurrentConnectionState != ConnectionState.Connected)
            {
                return false;
            }

            return await Cooker.SendCommand(new byte[] { 4, speed });
        }

        public async Task<bool> SetTemperature(byte temperature)
        {
            if (Cooker.CurrentConnectionState != ConnectionState.Connected)
            {
                return false;
            }

            return await Cooker.SendCommand(new byte[] { 5, temperature });
        }

        public async Task<bool> SetPower(byte power)
        {
            if (Cooker.CurrentConnectionState != ConnectionState.Connected)
            {
                return false;
            }

            return await Cooker.SendCommand(new byte[] { 6, power });
        }

        public async Task<bool> SetStatus(MachineStatus NewStatus)
        {
            if (Cooker.CurrentConnectionState != ConnectionState.Connected)
            {
                return false;
            }

            // The status goes out as the byte value of the MachineStatus member.
            return await Cooker.SendCommand(new byte[] { 7, (byte)NewStatus });

        }

        public async Task<bool> SetProgram(byte program)
        {
            if (Cooker.CurrentConnectionState != ConnectionState.Connected)
            {
                return false;
            }

            return await Cooker.SendCommand(new byte[] { 8, program });
        }

        public List<Program> Programs
        {
            // Returns the live list rather than a copy.
            get { return _programs; }
        }

        DBRecipe _recipe;
        /// <summary>
        /// A change persists the recipe, loads its steps synchronously and assigns RecipeStep,
        /// which applies the step and shows its dialog. Setting null clears the steps and sets
        /// RecipeStep to -1. The machinerecipe broadcast is sent last, after all of this.
        /// </summary>
        public DBRecipe Recipe
        {
            get
            {
                return _recipe;
            }
            set
            {
                if (SetProperty(ref _recipe, value))
                {
                    Settings.Current.Recipe = value;

                    if (value != null)
                    {
                        var task = DataService.DbConn.Table<DBRecipeSteps>().Where(c => c.RecipeId == value.Id).OrderBy(c => c.Step).ToListAsync();
                        task.Wait();
                        RecipeSteps = task.Result;

                        // A persisted step above 0 is resumed; otherwise the recipe starts at 0.
                        // Example: persisted 2 resumes at index 2, persisted -1 or 0 starts at 0.
                        if (Settings.Current.RecipeCurrentStep > 0)
                        {
                            RecipeStep = Settings.Current.RecipeCurrentStep;
                        }
                        else
                        {
                            RecipeStep = 0;
                        }
                    }
                    else
                    {
                        RecipeSteps = null;
                        RecipeStep = -1;

                    }
                    MessagingCenter.Send(MessageBroadcaster.Instance, "machinerecipe");
                }
            }
        }

        /// <summary>
        /// Affects only the next step dialog: the flag is read and cleared by the next RecipeStep
        /// assignment whose value lies between 0 and RecipeSteps.Count.
        /// </summary>
        public void DisableNextRecipePopup()
        {
            _noPopup = true;
        }

        int _recipeStep;
        /// <summary>
        /// The setter has no change check, so every assignment, including one of the same value,
        /// persists the step, broadcasts set_recipe and, for an in-range value, queues step
        /// application and the dialog on the main thread.
        /// </summary>
        public int RecipeStep
        {
            get
            {
                return _recipeStep;
            }
            set
            {
                _recipeStep = value;

                Settings.Current.RecipeCurrentStep = value;

                // Sent without an argument, so it does not reach the set_recipe subscription in
                // Subscribe, which only receives sends carrying a DBRecipe.
                MessagingCenter.Send(MessageBroadcaster.Instance, "set_recipe");

                // Values from 0 to Count are handled; Count is the finished state, which applies
                // no settings but shows the finished message. Example: with 3 steps, 0 to 2 apply
                // a step and 3 finishes.
                if (value >= 0 && RecipeSteps != null && RecipeSteps.Count >= value)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (Recipe.CodedRecipe)
                        {
                            // On a stopped or standby machine, Stop is sent and the backing fields
                            // are reset without broadcasts; clearing _program makes the program
                            // assignment that follows count as a change, even when the step
                            // repeats the previous program.
                            if (Status == MachineStatus.Stop || Status == MachineStatus.Standby)
                            {
                                await SetStatus(MachineStatus.Stop);
                                _program = null;
                                _timer = TimeSpan.MinValue;
                                _speed = -1;
                                _power = -1;
                            }

                            if (RecipeSteps.Count > value)
                            {
                                _isUpdatingMachine = true;
                                // Assigning Program sends its number when connected and applies
                                // its defaults. The Program setter keeps the recipe because
                                // RecipeStep already holds this index and the step's program
                                // matches.
                                Program = RecipeSteps[value].Program.ToProgram(Programs);

                                // Zeroing the backing fields skips the setters, so nothing is
                                // broadcast or sent for them; a step value of 0 leaves that
                                // setting at 0 silently, while values above 0 go through the
                                // setters.
                                _timer = TimeSpan.FromSeconds(0);
                                _speed = 0;
                                _power = 0;
                                _temperature = 0;

                                // The step's time parts are summed into one Timer. Example: Hours
                                // 1, Minutes 30, Seconds 15 gives 1:30:15.
                                if (RecipeSteps[value].Minutes > 0 || RecipeSteps[value].Hours > 0 || RecipeSteps[value].Seconds > 0)
                                {
                                    TimeSpan tempTimer = TimeSpan.FromHours(RecipeSteps[value].Hours);
                                    tempTimer = tempTimer.Add(TimeSpan.FromMinutes(RecipeSteps[value].Minutes));
                                    Timer = tempTimer.Add(TimeSpan.FromSeconds(RecipeSteps[value].Seconds));
                                }
                                if (RecipeSteps[value].Speed > 0)
                                    Speed = RecipeSteps[value].Speed;
                                if (RecipeSteps[value].Temperature > 0)
                                    Temperature = RecipeSteps[value].Temperature;
                                if (RecipeSteps[value].Power > 0)
                                    Power = RecipeSteps[value].Power;

                                _isUpdatingMachine = false;
                            }
                        }
                        else
                        {
                            // Uncoded recipes only reset the timer; the Timer setter sends nothing
                            // while an uncoded recipe is loaded.
                            Timer = TimeSpan.FromSeconds(0);
                        }

                        if (!_noPopup)
                            await PopupRecipeStepMessage();

                        _noPopup = false;
                    });
                }
            }
        }
        bool _popupOpened;
        /// <summary>
        /// Shows the dialog for the current step, or the finished message when RecipeStep equals
        /// the step count. _popupOpened makes a second call return without showing anything while a
        /// dialog is open. Every exception inside is swallowed, and the flag is reset afterwards.
        /// </summary>
        public async Task PopupRecipeStepMessage()
        {
            if (Recipe == null || RecipeSteps == null)
            {
                return;
            }

            if (RecipeStep < 0 || RecipeStep > RecipeSteps.Count)
                return;

            if (_popupOpened)
                return;

            _popupOpened = true;

            try
            {



                if (RecipeStep == RecipeSteps.Count)
                {
                    await DialogHelper.AlertAsync(AppResources.MessageRecipeFinished, AppResources.MessageInfoTitle, (Application.Current as App).CurrentPage.Navigation);

                }
                else
                {


                    // The title is the SolreRenStep resource text followed by the step's Step
                    // number; the last argument tells the dialog whether the recipe is coded.
                    bool confirmed = await DialogHelper.ShowRecipeStepAsync(RecipeSteps[RecipeStep].Instructions, AppResources.SolreRenStep + " " + RecipeSteps[RecipeStep].Step, RecipeSteps[RecipeStep].Tool, $"{AppResources.RecipeTool}: {RecipeSteps[RecipeStep].ToolString}", (Application.Current as App).CurrentPage.Navigation, Recipe.CodedRecipe);

                    if (confirmed)
                    {
                        if (Recipe.CodedRecipe)
                        {
                            // A coded step with speed, temperature or a program starts the machine
                            // and stays current until a Stop frame advances it; a step without
                            // them, or any step of an uncoded recipe, advances as soon as it is
                            // confirmed. Example: with 3 steps, confirming step 2 sets RecipeStep
                            // to 3, the finished state.
                            if (RecipeSteps[RecipeStep].Speed > 0 || RecipeSteps[RecipeStep].Temperature > 0 || !string.IsNullOrEmpty(RecipeSteps[RecipeStep].Program))
                            {
                                var sucess = await SetStatus(MachineStatus.Run);
                                // Status is set locally only when the command succeeded; incoming
                                // frames also overwrite it.
                                if (sucess)
                                    Status = MachineStatus.Run;
                            }
                            else
                            {
                                if (RecipeStep + 1 <= RecipeSteps.Count)
                                    RecipeStep++;
                            }
                        }
                        else
                        {
                            if (RecipeStep + 1 <= RecipeSteps.Count)
                                RecipeStep++;
                        }
                    }
                }
                // Stops any sound still playing, such as the one started by FinishedTimer for a
                // recipe step.
                await NotificationService.SoundStop();
            }
            catch { }
            _popupOpened = false;

        }

        #region Machine Status Properties
        int _speed;
        /// <summary>
        /// Every change is broadcast. It is sent to the device only when it does not come from a
        /// frame, the cooker is connected, the machine is not running and the value differs from
        /// the program default. The command is not awaited, so its result is dropped.
        /// </summary>
        public int Speed
        {
            get
            {
                return _speed;
            }
            set
            {
                if (SetProperty(ref _speed, value))
                {
                    MessagingCenter.Send(MessageBroadcaster.Instance, "machinespeed");

                    if (_isUpdatingStatusFrame) return;
                    if (Cooker.CurrentConnectionState != ConnectionState.Connected) return;
                    if (Status == MachineStatus.Run) return;


                    // Skipping values equal to the program default means that applying a program's
                    // defaults sends only the program number, not each default.
                    if (Program != null && value == Program.DefaultSpeed) return;

                    var _ = SetSpeed((byte)Speed);
                }
            }
        }

        int _temperature;
        /// <summary>
        /// Follows the same rules as Speed: broadcast on change, sent only for non-frame,
        /// non-default changes while connected and not running.
        /// </summary>
        public int Temperature
        {
            get
            {
                return _temperature;
            }
            set
            {
                if (SetProperty(ref _temperature, value))
                {
                    MessagingCenter.Send(MessageBroadcaster.Instance, "machinetemperature");

                    if (_isUpdatingStatusFrame) return;
                    if (Cooker.CurrentConnectionState != ConnectionState.Connected) return;
                    if (Status == MachineStatus.Run) return;

                    if (Program != null && value == Program.DefaultTemperature) return;

                    var _ = SetTemperature((byte)Temperature);
                }
            }
        }

        int _power;
        /// <summary>
        /// Follows the same rules as Speed and Temperature.
        /// </summary>
        public int Power
        {
            get
            {
                return _power;
            }
            set
            {
                if (SetProperty(ref _power, value))
                {
                    MessagingCenter.Send(MessageBroadcaster.Instance, "machinepower");

                    if (_isUpdatingStatusFrame) return;
                    if (Cooker.CurrentConnectionState != ConnectionState.Connected) return;
                    if (Status == MachineStatus.Run) return;

                    if (Program != null && value == Program.DefaultPower) return;

                    var _ = SetPower((byte)Power);
                }
            }
        }

        TimeSpan _timer;
        /// <summary>
        /// Follows the Speed rules and also sends nothing while an uncoded recipe is loaded. During
        /// the app-side countdown Status is TimerMode, not Run, so each tick's new value can be
        /// sent while connected.
        /// </summary>
        public TimeSpan Timer
        {
            get
            {
                return _timer;
            }
            set
            {
                if (SetProperty(ref _timer, value))
                {
                    MessagingCenter.Send(MessageBroadcaster.Instance, "machinetimer");

                    if (Recipe != null && !Recipe.CodedRecipe) return;

                    if (_isUpdatingStatusFrame) return;
                    if (Cooker.CurrentConnectionState != ConnectionState.Connected) return;
                    if (Status == MachineStatus.Run) return;

                    if (Program != null && value == Program.DefaultTimer) return;

                    if (Recipe != null && !Recipe.CodedRecipe) return;

                    // Only the hour, minute and second components are sent; whole days are
                    // dropped. Example: 1:02:03 sends 1, 2, 3.
                    var _ = SetTimer((byte)Timer.Hours, (byte)Timer.Minutes, (byte)Timer.Seconds);
                }
            }
        }

        Program _program;
        /// <summary>
        /// A program chosen in the app is sent as its 1-based number when connected; if it is not
        /// the current recipe step's program, the recipe is dropped. Its defaults are then copied
        /// into the four settings, which by their own rules are not sent. A program set from a
        /// frame, or set to null, is only broadcast.
        /// </summary>
        public Program Program
        {
            get
            {
                return _program;
            }
            set
            {
                if (SetProperty(ref _program, value))
                {
                    if (value != null && !_isUpdatingStatusFrame)
                    {


                        if (Cooker.CurrentConnectionState == ConnectionState.Connected)
                        {
                            var _ = SetProgram((byte)(Programs.IndexOf(Program) + 1));
                        }

                        // Example: a recipe at step 2 whose program is the first entry; choosing
                        // the third entry by hand sets Recipe to null and RecipeStep to -1.
                        if (Recipe == null || RecipeSteps == null || RecipeStep < 0 || RecipeSteps.Count <= RecipeStep || RecipeSteps[RecipeStep].Program.ToProgram(Programs) != value)
                        {
                            Recipe = null;
                            RecipeStep = -1;
                        }
                        Temperature = _program.DefaultTemperature;
                        Speed = _program.DefaultSpeed;
                        Power = _program.DefaultPower;
                        Timer = _program.DefaultTimer;
                    }
                    MessagingCenter.Send(MessageBroadcaster.Instance, "machineprogram");
                }
            }
        }

        MachineStatus _status;
        /// <summary>
        /// Status changes are only broadcast; the device receives a status only through SetStatus.
        /// </summary>
        public MachineStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (SetProperty(ref _status, value))
                {
                    MessagingCenter.Send(MessageBroadcaster.Instance, "machinetstatus");
                }
            }
        }
        #endregion

        /// <summary>
        /// _isTimerRunnning says the countdown should advance; _isTimerLoopRunning says a
        /// Device.StartTimer loop is still scheduled. They differ after a pause, until the loop's
        /// next tick ends it.
        /// </summary>
        bool _isTimerRunnning;
        bool _isTimerLoopRunning;
        bool _resumeTimer;
        /// <summary>
        /// Set on sleep and cleared by the first Run frame afterwards; _suspendedAt holds the
        /// moment the countdown was paused for sleep.
        /// </summary>
        bool _appInBackgroud;
        DateTime _suspendedAt;

        /// <summary>
        /// Starts the app-side countdown from the current Timer value and returns false when it is
        /// already running. The machine error flag is cleared first, even when the call is refused.
        /// </summary>
        public bool StartTimer()
        {
            _machineHadError = false;
            if (_isTimerRunnning)
                return false;
            Status = MachineStatus.TimerMode;
            Settings.Current.IsStepRunning = true;
            _isTimerRunnning = true;
            // A loop whose pending tick has not yet seen a pause goes on counting.
            if (!_isTimerLoopRunning)
            {
                _isTimerLoopRunning = true;
                Device.StartTimer(TimeSpan.FromSeconds(1), OnTimerTick);
            }
            return true;
        }

        /// <summary>
        /// Only clears the running flag and shows Pause; the loop's next tick stops the loop and
        /// sets Status to Stop unless StartTimer ran in between. The return value is false in every
        /// case.
        /// </summary>
        public bool PauseStopTimer()
        {
            _isTimerRunnning = false;
            Status = MachineStatus.Pause;
            return false;
        }

        /// <summary>
        /// The return value tells Device.StartTimer whether to keep ticking. The countdown floors
        /// at zero. Reaching zero while running clears the running state and hands completion to
        /// FinishedTimer; a timer set to zero by a stop finishes nothing.
        /// </summary>
        public bool OnTimerTick()
        {
            if (_isTimerRunnning)
            {
                // Example: from 0:00:03 the ticks give 2, 1 and 0 seconds; the third tick also
                // ends the loop and queues FinishedTimer.
                var tempTimer = Timer.Subtract(TimeSpan.FromSeconds(1));
                if (tempTimer > TimeSpan.FromSeconds(0))
                    Timer = tempTimer;
                else
                    Timer = TimeSpan.FromSeconds(0);
            }

            if (!_isTimerRunnning || Timer == TimeSpan.FromSeconds(0))
            {
                Status = MachineStatus.Stop;
                _isTimerLoopRunning = false;

                if (_isTimerRunnning)
                {
                    _isTimerRunnning = false;
                    Settings.Current.IsStepRunning = false;
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await FinishedTimer();
                    });
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Plays the sound; without a recipe it shows the time-done alert and stops the sound once
        /// that closes, while with a recipe the sound plays until PopupRecipeStepMessage stops it.
        /// The step always advances, which without a recipe only persists the number, as
        /// RecipeSteps is then null.
        /// </summary>
        async Task FinishedTimer()
        {
            await NotificationService.SoundPlay();
            if (Recipe == null)
            {
                await DialogHelper.AlertAsync(AppResources.MessageTimeDone, AppResources.MessageInfoTitle, (Application.Current as App).CurrentPage.Navigation);
                await NotificationService.SoundStop();
            }

            RecipeStep++;
        }

        /// <summary>
        /// Fills the catalogue in device order, 19 entries, with entry n counted from 1 being
        /// program n on the device; Clear makes a repeated call rebuild the list instead of
        /// appending. Some entries whose timer is not adjustable, such as the twelfth, set no
        /// MinTimer or MaxTimer.
        /// </summary>
        void InitPrograms()
        {
            _programs.Clear();

            _programs.Add(new Program
            {
                Name = AppResources.Program1Name,
                Details = AppResources.Program1Details,
                DefaultPower = 0,
                DefaultSpeed = 10,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromSeconds(30),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromSeconds(30),
                MaxTimer = TimeSpan.FromMinutes(2),
                Image = ImageSource.FromFile("prog_smoothie.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program2Name,
                Details = AppResources.Program2Details,
                DefaultPower = 0,
                DefaultSpeed = 2,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromMinutes(20),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromMinutes(15),
                MaxTimer = TimeSpan.FromMinutes(60),
                Image = ImageSource.FromFile("prog_quicksoup.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program3Name,
                Details = AppResources.Program3Details,
                DefaultPower = 0,
                DefaultSpeed = 10,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromMinutes(30),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromMinutes(15),
                MaxTimer = TimeSpan.FromMinutes(60),
                Image = ImageSource.FromFile("prog_thicksoup.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program4Name,
                Details = AppResources.Program4Details,
                DefaultPower = 0,
                DefaultSpeed = 5,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromMinutes(1),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromSeconds(1),
                MaxTimer = TimeSpan.FromMinutes(6),
                Image = ImageSource.FromFile("prog_chop.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program5Name,
                Details = AppResources.Program5Details,
                DefaultPower = 10,
                DefaultSpeed = 0,
                DefaultTemperature = 105,
                DefaultTimer = TimeSpan.FromMinutes(20),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromMinutes(15),
                MaxTimer = TimeSpan.FromMinutes(60),
                Image = ImageSource.FromFile("prog_saute.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program6Name,
                Details = AppResources.Program6Details,
                DefaultPower = 10,
                DefaultSpeed = 2,
                DefaultTemperature = 100,
                DefaultTimer = TimeSpan.FromMinutes(30),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = true,
                IsSpeedAdjustable = true,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromMinutes(5),
                MaxTimer = TimeSpan.FromMinutes(60),
                MinSpeed = 0,
                MaxSpeed = 3,
                MinTemperature = 90,
                MaxTemperature = 120,
                Image = ImageSource.FromFile("prog_stir.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program7Name,
                Details = AppResources.Program7Details,
                DefaultPower = 0,
                DefaultSpeed = 3,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromMinutes(3),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = true,
                IsSpeedAdjustable = true,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromSeconds(20),
                MaxTimer = TimeSpan.FromMinutes(20),
                MinSpeed = 2,
                MaxSpeed = 3,
                MinTemperature = 0,
                MaxTemperature = 37,
                Image = ImageSource.FromFile("prog_knead.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program8Name,
                Details = AppResources.Program8Details,
                DefaultPower = 10,
                DefaultSpeed = 1,
                DefaultTemperature = 120,
                DefaultTimer = TimeSpan.FromMinutes(5),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromMinutes(1),
                MaxTimer = TimeSpan.FromMinutes(30),
                Image = ImageSource.FromFile("prog_steam.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program9Name,
                Details = AppResources.Program9Details,
                DefaultPower = 0,
                DefaultSpeed = 0,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromHours(3),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromHours(1),
                MaxTimer = TimeSpan.FromHours(12),
                Image = ImageSource.FromFile("prog_stew.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program10Name,
                Details = AppResources.Program10Details,
                DefaultPower = 0,
                DefaultSpeed = 0,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromMinutes(60),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromMinutes(1),
                MaxTimer = TimeSpan.FromMinutes(60),
                Image = ImageSource.FromFile("prog_warm.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program11Name,
                Details = AppResources.Program11Details,
                DefaultPower = 0,
                DefaultSpeed = 0,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromMinutes(30),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromMinutes(1),
                MaxTimer = TimeSpan.FromMinutes(60),
                Image = ImageSource.FromFile("prog_reheat.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program12Name,
                Details = AppResources.Program12Details,
                DefaultPower = 0,
                DefaultSpeed = 0,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromMinutes(30),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = false,
                Image = ImageSource.FromFile("prog_boil.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program13Name,
                Details = AppResources.Program13Details,
                DefaultPower = 0,
                DefaultSpeed = 0,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromHours(5.5),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromHours(3),
                MaxTimer = TimeSpan.FromHours(12),
                Image = ImageSource.FromFile("prog_yogurt.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program14Name,
                Details = AppResources.Program14Details,
                DefaultPower = 0,
                DefaultSpeed = 0,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromHours(1),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = false,
                Image = ImageSource.FromFile("prog_rice.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program15Name,
                Details = AppResources.Program15Details,
                DefaultPower = 0,
                DefaultSpeed = 0,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromHours(1),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromMinutes(30),
                MaxTimer = TimeSpan.FromMinutes(120),
                Image = ImageSource.FromFile("prog_porridge.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program16Name,
                Details = AppResources.Program16Details,
                DefaultPower = 0,
                DefaultSpeed = 0,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromHours(1),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = false,
                MinTimer = TimeSpan.FromMinutes(30),
                MaxTimer = TimeSpan.FromMinutes(120),
                Image = ImageSource.FromFile("prog_user1.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program17Name,
                Details = AppResources.Program17Details,
                DefaultPower = 0,
                DefaultSpeed = 0,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromHours(1),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = false,
                MinTimer = TimeSpan.FromMinutes(30),
                MaxTimer = TimeSpan.FromMinutes(120),
                Image = ImageSource.FromFile("prog_user2.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program18Name,
                Details = AppResources.Program18Details,
                DefaultPower = 0,
                DefaultSpeed = 0,
                DefaultTemperature = 0,
                DefaultTimer = TimeSpan.FromHours(1),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = false,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = false,
                MinTimer = TimeSpan.FromMinutes(30),
                MaxTimer = TimeSpan.FromMinutes(120),
                Image = ImageSource.FromFile("prog_user3.png")
            });

            _programs.Add(new Program
            {
                Name = AppResources.Program19Name,
                Details = AppResources.Program19Details,
                DefaultPower = 6,
                DefaultSpeed = 10,
                DefaultTemperature = 60,
                DefaultTimer = TimeSpan.FromMinutes(5),
                IsPowerAdjustable = false,
                IsTemperatureAdjustable = true,
                IsSpeedAdjustable = false,
                IsTimerAdjutable = true,
                MinTimer = TimeSpan.FromMinutes(1),
                MaxTimer = TimeSpan.FromMinutes(10),
                Image = ImageSource.FromFile("prog_clean.png")
            });
        }

        /// <summary>
        /// Before the app goes to the background, a local notification for the remaining Timer is
        /// scheduled when notifications are on and the machine runs or the countdown is active. A
        /// running app-side countdown is paused and the pause time kept, so AppOnResume can
        /// subtract the time spent asleep.
        /// </summary>
        public void AppOnSleep()
        {
            _appInBackgroud = true;
            if (Settings.Current.EnableNotifications)
            {
                if ((Status == MachineStatus.TimerMode || Status == MachineStatus.Run) && Timer > TimeSpan.FromSeconds(0))
                {
                    NotificationService.CreateNotification("Smart Cook", Recipe != null ? Recipe.Name : "", AppResources.MessageLocalNotificationText, Timer);
                }
            }
            if (Status == MachineStatus.TimerMode)
            {
                _resumeTimer = true;
                PauseStopTimer();
                _suspendedAt = DateTime.Now;
            }
            else
            {
                _resumeTimer = false;
            }
        }

        public async void AppOnResume()
        {
            if (_resumeTimer)
            {
                _resumeTimer = false;

                // The seconds spent asleep are rounded and subtracted, with the result floored at
                // 0. Example: 5:00 left and 130.4 s asleep leaves 2:50 and restarts the countdown;
                // 400 s asleep leaves 0.
                var timeElapsed = Timer - TimeSpan.FromSeconds(Math.Round((DateTime.Now - _suspendedAt).TotalSeconds));
                if (timeElapsed < TimeSpan.FromSeconds(0))
                    timeElapsed = TimeSpan.FromSeconds(0);

                Timer = timeElapsed;

                if (timeElapsed > TimeSpan.FromSeconds(0))
                {
                    StartTimer();
                }
                else
                {
                    // Matches a countdown reaching zero: the running flags are cleared, the step
                    // advances and the time-done alert is shown, but no sound is played.
                    _isTimerRunnning = false;
                    Settings.Current.IsStepRunning = false;
                    RecipeStep++;
                    await DialogHelper.AlertAsync(AppResources.MessageTimeDone, AppResources.MessageInfoTitle, (Application.Current as App).CurrentPage.Navigation);

                }
            }

            if (Settings.Current.EnableNotifications)
            {
                // Notifications are cleared on every resume while they are enabled, whether or not
                // a countdown was paused.
                NotificationService.ClearNotifications();
            }
        }
    }
}
