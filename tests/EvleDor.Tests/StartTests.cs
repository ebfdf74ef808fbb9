/*
 * Checks start-up: a first launch opens the welcome screen, and a guest sign-in leads to the root
 * page with home in front. A second launch on the same data folder skips the welcome screen and
 * reconnects the machine connected in the first run.
 */
using System.Threading.Tasks;
using Xunit;

namespace EvleDor.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task OpensOnTheWelcomeScreenThenOnTheRootPageAndTheSavedMachineOnceSignedIn()
        {
            var app = await RunningApp.Start();
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen");

            await app.Tap(app.Front.BindingContext, "GuestCommand");
            await app.Until(() => app.App.MainPage is RootPage && app.Front is HomePage, "the home page");
            await app.ConnectMachine();
            await app.Stop();

            var again = await RunningApp.Start(app.DataFolder);
            await again.Until(() => again.Front is HomePage, "the home page after a restart");
            await again.Until(() => again.App.DeviceService.CurrentConnectionState == ConnectionState.Connected, "the saved machine reconnected");
            await again.Stop();
        }
    }
}
