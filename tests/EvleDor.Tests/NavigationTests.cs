/*
 * Drives the running app through its side menu, where each entry is addressed by a numeric tag.
 * One test walks every tag that opens a page, checks both the page in front and the flyout's
 * selected entry, and then checks that the back key from About lands on home. The other covers the
 * tags that open web addresses and the About page's links, all read from the list of addresses the
 * app has opened.
 */
using System.Linq;
using System.Threading.Tasks;
using EvleDor.Helpers;
using Xunit;
using static EvleDor.Tests.RunningApp;

namespace EvleDor.Tests
{
    public class NavigationTests
    {
        [Fact]
        public async Task MenuOpensEachSectionAndBackReturnsHome()
        {
            Backend.Register("nav@example.org", "secret1");
            var app = await RunningApp.Start();
            await app.SignIn("nav@example.org", "secret1");

            // Tags 6 and 9 are left out because they open web addresses rather than pages, and tag
            // 0 comes last so the walk ends on home.
            var sections = new (int Tag, System.Type Page)[]
            {
                (1, typeof(MySolrerenPage)), (2, typeof(RecipesPage)), (3, typeof(MyProductsPage)),
                (4, typeof(MyAccountPage)), (5, typeof(SettingsPage)), (7, typeof(AboutPage)), (0, typeof(HomePage)),
            };
            foreach (var (tag, page) in sections)
            {
                await app.Menu(tag);
                await app.Until(() => app.Front.GetType() == page, page.Name);
                // The flyout's view model must follow the menu, so its SelectedMenu equals the tag
                // just tapped.
                Assert.Equal(tag, await app.OnUi(() => ((MenuPageViewModel)((Xamarin.Forms.FlyoutPage)app.App.MainPage).Flyout.BindingContext).SelectedMenu));
            }

            await app.Menu(7);
            await app.Until(() => app.Front is AboutPage, "the about page");
            Assert.True(await app.Back());
            await app.Until(() => app.Front is HomePage, "home after the back key");
            await app.Stop();
        }

        [Fact]
        public async Task WebPortalLinksCarryTheTokenAndAboutOpensItsAddresses()
        {
            Backend.Register("web@example.org", "secret1");
            var app = await RunningApp.Start();
            await app.SignIn("web@example.org", "secret1");
            var token = Settings.Current.User.Token;

            await app.Menu(6);
            await app.Menu(9);
            // Both portal addresses carry the signed-in user's token, so the wait is for exactly
            // two matching addresses.
            await app.Until(() => Opened().Count(u => u.Contains("token=" + token)) == 2, "the portal addresses");
            // In the username parameter, the @ of the email is URL-encoded as %40.
            Assert.Contains(Opened(), u => u.Contains("redirect=home") && u.Contains("username=web%40example.org"));
            Assert.Contains(Opened(), u => u.Contains("redirect=propose"));

            await app.Menu(7);
            await app.Until(() => app.Front is AboutPage, "the about page");
            var about = (AboutViewModel)app.Front.BindingContext;
            // Version and build number are shown together in one string.
            Assert.Equal("1.0 (1)", about.AppVersion);
            foreach (var command in new[] { "CommandMailSupport", "CommandOpenWebsite", "CommandOpenMinerex", "CommandOpenIxtanor", "CommandLegalNotice" })
                await app.Tap(about, command);
            var opened = Opened();
            Assert.Contains("mailto:" + ComeOutDataService.MailTo, opened);
            Assert.Contains(Text("LinkLegalNotices"), opened);
            Assert.Contains(opened, u => u.StartsWith(ComeOutDataService.WebsiteIxtanor));
            await app.Stop();
        }
    }
}
