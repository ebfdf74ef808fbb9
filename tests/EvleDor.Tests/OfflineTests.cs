/*
 * Checks how the app behaves when the backend or the network is gone. The first test stops the
 * shared backend before a guest sign-in and expects an offline message, with no user stored. The
 * second drops the network after a sync and expects a warning, the recipes still listed from local
 * data and downloads refused; once the network returns, a sync runs and the same download then
 * works.
 */
using System.Threading.Tasks;
using EvleDor.Helpers;
using Plugin.Connectivity;
using Xunit;
using static EvleDor.Tests.RunningApp;

namespace EvleDor.Tests
{
    public class OfflineTests
    {
        [Fact]
        public async Task BackendOutOfReachIsReportedAsOffline()
        {
            var app = await RunningApp.Start();
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen");
            // Backend is static and shared with other tests, so the finally block restarts it even
            // when an assertion fails.
            Backend.Stop();
            try
            {
                await app.TapButton(Text("RegistrationButtonGuest"));
                Assert.Contains(Text("MessageOfflineText"), await app.Answer(Text("MessageButtonOK")));
                // The failed sign-in leaves the app on the welcome screen.
                Assert.True(app.Front is LoginMenuPage);
                Assert.Null(Settings.Current.User);
            }
            finally
            {
                Backend.EnsureStarted();
            }
            await app.Stop();
        }

        [Fact]
        public async Task GoingOfflineWarnsBlocksOnlineActionsAndComingBackSyncs()
        {
            var app = await RunningApp.Start();
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen");
            await app.TapButton(Text("RegistrationButtonGuest"));
            // Waiting for the first sync puts the four recipes in local storage before the network
            // goes away.
            await app.Until(() => app.Front is HomePage && app.App.DataService.IsSyncCompleted, "the synced home page");

            // Losing the network shows a dialog with the offline text, and it must be dismissed
            // before the test goes on.
            CrossConnectivity.SimulateNetwork(false);
            Assert.Contains(Text("MessageOfflineText"), await app.Answer(Text("MessageButtonOK")));
            Assert.False(Settings.Current.IsConnected);
            await app.Menu(2);
            await app.Until(() => app.Front is RecipesPage, "the recipes");
            var list = (RecipesViewModel)app.Front.BindingContext;
            // The recipes come from the local store, so all four are still listed while offline.
            await app.Until(() => list.Recipes?.Count == 4, "the recipes kept offline");
            await app.Tap(list, "CommandSearch");
            await app.Until(() => app.Front is SearchPage, "the search page");
            await app.Back();
            await app.Until(() => app.Front is RecipesPage, "the recipes again");

            await app.OnUi(() => list.SelectedRecipe = list.Recipes[0]);
            await app.Until(() => app.Front is RecipeDetailsPage, "a recipe");
            await app.OnUi(() => ((RecipeDetailsPage)app.Front).CommandDownload.Execute(null));
            Assert.Contains(Text("MessageOfflineText"), await app.Answer(Text("MessageButtonOK")));

            var synced = false;
            // The subscription is made before the network returns, so the sync_completed message
            // cannot be missed.
            Xamarin.Forms.MessagingCenter.Subscribe<MessageBroadcaster>(this, "sync_completed", m => synced = true);
            CrossConnectivity.SimulateNetwork(true);
            await app.Until(() => Settings.Current.IsConnected && synced && app.App.DataService.IsSyncCompleted, "the sync when back online");
            // After the sync, the same download that was refused now completes.
            await app.OnUi(() => ((RecipeDetailsPage)app.Front).CommandDownload.Execute(null));
            await app.Until(() => ((RecipeDetailsViewModel)app.Front.BindingContext).IsDownloaded, "the download once online");
            await app.Stop();
        }
    }
}
