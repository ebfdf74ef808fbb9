/*
 * Runs the app against SimulatedMachine.Current and checks both sides: what the machine received
 * (speed, temperature, power, timer, program, status) and what the panel view model and
 * SmartCookService show. ControlPanel gives most tests a guest session with the machine connected
 * and the control panel in front; the recipe tests sign in instead. RunningApp.Start resets the
 * machine before each test. Waits poll both sides with Until, because writes to the machine and
 * its notifications back arrive asynchronously.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Xunit;
using static EvleDor.Tests.RunningApp;

namespace EvleDor.Tests
{
    public class MachineTests
    {
        static SimulatedMachine Machine => SimulatedMachine.Current;

        /// <summary>
        /// The order matters: ConnectMachine uses the root page's toolbar and waits for the scan
        /// permission, so it runs once the home page shows, and Menu(1) then opens the control
        /// panel whose view model is returned.
        /// </summary>
        static async Task<(RunningApp App, SolrerenControlViewModel Panel)> ControlPanel()
        {
            var app = await RunningApp.Start();
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen");
            await app.TapButton(Text("RegistrationButtonGuest"));
            await app.Until(() => app.Front is HomePage, "the home page");
            await app.ConnectMachine();
            await app.Menu(1);
            await app.Until(() => app.Front is MySolrerenPage, "the control panel");
            return (app, (SolrerenControlViewModel)app.Front.BindingContext);
        }

        [Fact]
        public async Task ScanConnectAndSetSpeedTemperatureAndTimer()
        {
            var (app, panel) = await ControlPanel();
            Assert.Equal(Machine.Address, EvleDor.Helpers.Settings.Current.Device.Address);

            await app.Tap(panel, "CommandSpeed");
            // Pick sets the SelectedIndex of the speed picker to the entry "5", as the wheel
            // would; the wait checks that the machine and the panel agree.
            await app.Pick(Text("LabelSpeed"), "5");
            await app.Until(() => Machine.Speed == 5 && panel.Speed == 5, "speed 5 on the machine");
            // A write the stack refuses fails, and the next commands still go.
            Machine.WritesToRefuse = 1;
            await app.Tap(panel, "CommandSpeed");
            await app.Pick(Text("LabelSpeed"), "3");
            // WritesToRefuse drops to 0 once the refused write has happened; the temperature write
            // that follows must still reach the machine.
            await app.Until(() => Machine.WritesToRefuse == 0, "the refused write");

            await app.Tap(panel, "CommandTemperature");
            await app.Pick(Text("LabelTemp"), "65");
            // Both 65 degrees and power 6 must show on the machine, and every panel button bound
            // to CommandPower must then read 6.
            await app.Until(() => Machine.Temperature == 65 && Machine.Power == 6, "65 degrees and power 6 on the machine");
            await app.Until(() => app.Front.Descendants().OfType<Xamarin.Forms.Button>().Where(b => b.Command == panel.CommandPower).All(b => b.Text == "6"), "power 6 on the panel");

            var timer = await app.SetTimer(panel, TimeSpan.FromMinutes(2));
            // The timer dialog hides itself once the machine has taken the time.
            await app.Until(() => Machine.Timer == TimeSpan.FromMinutes(2) && !timer.IsVisible, "the timer on the machine");
            await app.Stop();
            // Stop pauses and stops the activity, which leaves the machine disconnected.
            Assert.False(Machine.IsConnected);
        }

        [Fact]
        public async Task StartPauseStopAndTheMachinesErrorsAndProgramEnd()
        {
            var (app, panel) = await ControlPanel();
            // Waits for the machine's timer so each run below starts from the time just set.
            async Task SetTimer(TimeSpan time)
            {
                await app.SetTimer(panel, time);
                await app.Until(() => Machine.Timer == time, "the timer on the machine");
            }
            await app.Tap(panel, "CommandSpeed");
            await app.Pick(Text("LabelSpeed"), "3");
            await SetTimer(TimeSpan.FromMinutes(1));

            // Machine status 1, 2 and 0 pair with the service's Run, Pause and Stop;
            // CommandBeginResumePause toggles between the first two.
            await app.Tap(panel, "CommandBeginResumePause");
            await app.Until(() => Machine.Status == 1 && app.App.SmartCookService.Status == MachineStatus.Run, "the machine running");
            await app.Tap(panel, "CommandBeginResumePause");
            await app.Until(() => Machine.Status == 2 && app.App.SmartCookService.Status == MachineStatus.Pause, "the machine paused");
            await app.Tap(panel, "CommandStopReset");
            await app.Answer(Text("MessageButtonYes"));
            await app.Until(() => Machine.Status == 0 && app.App.SmartCookService.Status == MachineStatus.Stop, "the machine stopped");

            // A 2-second timer runs out within Answer's wait, so starting ends in the
            // program-ended dialog and the machine is back at status 0.
            await SetTimer(TimeSpan.FromSeconds(2));
            await app.Tap(panel, "CommandBeginResumePause");
            Assert.Contains(Text("SolreRenMessageProgramEnded"), await app.Answer(Text("MessageButtonOK")));
            Assert.Equal(0, Machine.Status);

            await SetTimer(TimeSpan.FromMinutes(1));
            await app.Tap(panel, "CommandBeginResumePause");
            await app.Until(() => Machine.Status == 1 && app.App.SmartCookService.Status == MachineStatus.Run, "the machine running again");
            await app.Tap(panel, "CommandStopReset");
            await app.Until(() => app.Dialog != null, "the stop confirmation");
            // The error is raised while the stop confirmation is open, giving two stacked popups.
            Machine.RaiseError(2);
            await app.Until(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count == 2, "the error over the confirmation");
            // A double tap on the error's OK closes the error alone.
            Assert.Contains(Text("E2Reason"), await app.Answer(Text("MessageButtonOK"), taps: 2));
            // With the error closed, the confirmation is in front again; No declines the stop, yet
            // the error alone takes the panel back to START.
            Assert.Contains(Text("SolreRenMessageConfirmStop"), await app.Answer(Text("MessageButtonNo")));
            await app.Until(() => panel.BeginPauseName == "START", "the panel stopped by the error");
            await app.Stop();
        }

        [Fact]
        public async Task PickAProgramThenDisconnect()
        {
            var (app, panel) = await ControlPanel();
            await app.Tap(panel, "NavigateToPrograms");
            await app.Until(() => app.Front is ProgramsPage, "the programs");
            var programs = (ProgramsViewModel)app.Front.BindingContext;
            // Programs are indexed from 0 while the machine numbers them from 1: index 6 shows as
            // program 7, index 0 as program 1.
            var knead = app.App.SmartCookService.Programs[6];
            await app.OnUi(() => programs.SelectedProgram = knead);
            await app.Until(() => app.Front is MySolrerenPage && Machine.Program == 7, "the program on the machine");
            Assert.EndsWith(knead.Name, panel.ProgramName);
            await app.Until(() => Machine.Speed == knead.DefaultSpeed && Machine.Timer == knead.DefaultTimer, "the program's preset on the machine");

            // One minute over MaxTimer is out of range: the dialog stays open with the not-valid
            // label, Cancel closes it, and the machine keeps the default timer.
            var timer = await app.SetTimer(panel, knead.MaxTimer.Add(TimeSpan.FromMinutes(1)));
            Assert.True(await app.OnUi(() => timer.IsVisible && timer.Descendants().OfType<Xamarin.Forms.Label>().Any(l => l.IsVisible && l.Text == Text("TimerControlValueNotValid"))));
            await app.OnUi(() => timer.Descendants().OfType<Xamarin.Forms.Button>().Single(b => b.Text == Text("MessageButtonCancel")).SendClicked());
            await app.Until(() => !timer.IsVisible, "the timer dialog closed");
            Assert.Equal(knead.DefaultTimer, Machine.Timer);

            await app.Tap(panel, "CommandStopReset");
            await app.Answer(Text("MessageButtonYes"));
            // The reset clears the program on the machine and brings back the programs shortcut.
            await app.Until(() => Machine.Program == 0 && panel.IsProgramRecipesVisible, "the programs shortcut after the reset");
            await app.Tap(panel, "NavigateToPrograms");
            await app.Until(() => app.Front is ProgramsPage, "the programs again");
            await app.OnUi(() => ((ProgramsViewModel)app.Front.BindingContext).SelectedProgram = app.App.SmartCookService.Programs[0]);
            await app.Until(() => app.Front is MySolrerenPage && Machine.Program == 1, "a second program on the machine");

            // DisconnectCommand on the scanner singleton ends the link and clears the saved
            // device.
            await app.OnUi(() => ScannerViewModel.Instance.DisconnectCommand.Execute(null));
            await app.Until(() => !Machine.IsConnected && !ScannerViewModel.Instance.IsDeviceSelected, "the machine disconnected");
            Assert.Null(EvleDor.Helpers.Settings.Current.Device);
            await app.Stop();
        }

        [Fact]
        public async Task AProgramPickedOnceConnectedDropsTheUncodedRecipeStartedBefore()
        {
            // The recipe is downloaded and started while no machine is connected; its first-step
            // dialog is answered with the set-timer button, which leads to the control panel.
            Backend.Register("salad@example.org", "secret1");
            var app = await RunningApp.Start();
            await app.SignIn("salad@example.org", "secret1");
            await app.OpenRecipe("3");
            var details = (RecipeDetailsPage)app.Front;
            await app.OnUi(() => details.CommandDownload.Execute(null));
            await app.Until(() => ((RecipeDetailsViewModel)details.BindingContext).IsDownloaded, "the downloaded steps");
            await app.Tap(details.BindingContext, "CommandStart");
            Assert.Contains("Cuire les lentilles 20 minutes.", await app.Answer(Text("ButtonSetTimer")));
            await app.Until(() => app.Front is MySolrerenPage, "the control panel");
            var panel = (SolrerenControlViewModel)app.Front.BindingContext;

            await app.ConnectMachine();
            await app.Tap(panel, "NavigateToPrograms");
            await app.Until(() => app.Front is ProgramsPage, "the programs");
            await app.OnUi(() => ((ProgramsViewModel)app.Front.BindingContext).SelectedProgram = app.App.SmartCookService.Programs[0]);
            await app.Until(() => app.Front is MySolrerenPage && Machine.Program == 1, "the program on the machine");
            // Picking a program once connected drops that recipe from SmartCookService.
            Assert.Null(app.App.SmartCookService.Recipe);
            await app.Stop();
        }

        [Fact]
        public async Task StartADownloadedRecipeAndRunItsStepsOnTheMachine()
        {
            Backend.Register("chef@example.org", "secret1");
            var app = await RunningApp.Start();
            await app.SignIn("chef@example.org", "secret1");
            // Here the machine is connected before the recipe starts, so its steps go to the
            // machine.
            await app.ConnectMachine();
            await app.OpenRecipe("1");
            var details = (RecipeDetailsPage)app.Front;
            await app.OnUi(() => details.CommandDownload.Execute(null));
            await app.Until(() => ((RecipeDetailsViewModel)details.BindingContext).IsDownloaded, "the downloaded steps");

            await app.Tap(details.BindingContext, "CommandStart");
            // OK on the first step's dialog starts it: program 4 at speed 6 runs, and the next
            // step's dialog follows.
            Assert.Contains("Mettre l'oignon dans le bol et hacher.", await app.Answer(Text("MessageButtonOK")));
            await app.Until(() => app.Front is MySolrerenPage && Machine.Status == 1, "the first step running");
            Assert.Equal((4, 6), (Machine.Program, Machine.Speed));
            // Cancel on the second step's dialog leaves RecipeStep at 1, counted from 0, and that
            // step's temperature, speed and timer still reach the machine.
            Assert.Contains("Ajouter le potiron et le bouillon, cuire.", await app.Answer(Text("MessageButtonCancel")));
            Assert.Equal(1, app.App.SmartCookService.RecipeStep);
            await app.Until(() => (Machine.Temperature, Machine.Speed, Machine.Timer) == (100, 2, TimeSpan.FromMinutes(25)), "the second step on the machine");

            var panel = (SolrerenControlViewModel)app.Front.BindingContext;
            await app.Tap(panel, "CommandRecipeNext");
            Assert.Contains("Mixer le velouté.", await app.Answer(Text("MessageButtonCancel")));
            // Next moves the saved step to 2; Previous then goes back to the second step, and OK
            // starts it.
            Assert.Equal(2, EvleDor.Helpers.Settings.Current.RecipeCurrentStep);
            await app.Tap(panel, "CommandRecipePrevious");
            Assert.Contains("Ajouter le potiron et le bouillon, cuire.", await app.Answer(Text("MessageButtonOK")));
            await app.Until(() => Machine.Status == 1 && app.App.SmartCookService.Status == MachineStatus.Run, "the second step running");
            // While a step runs, neither Previous nor Next can execute.
            Assert.False(await app.OnUi(() => panel.CommandRecipePrevious.CanExecute(null) || panel.CommandRecipeNext.CanExecute(null)));

            await app.OnUi(() => ScannerViewModel.Instance.DisconnectCommand.Execute(null));
            await app.Until(() => !Machine.IsConnected, "the machine disconnected");
            // With the machine gone, starting only shows the not-connected message.
            await app.Tap(panel, "CommandBeginResumePause");
            Assert.Contains(Text("SolreRenMessageDeviceNotConnected"), await app.Answer(Text("MessageButtonOK")));
            await app.Stop();
        }
    }
}
