/*
 * Runs the account flows end to end through RunningApp: registering, logging in, resetting a
 * password, guest limits, editing the profile, logging out and deleting the account. Each test
 * starts the app on a fresh data folder, finds buttons and entries by their resource text, and
 * waits with Until because navigation and backend calls finish later on the main looper. Each ends
 * with Stop, which fails if the main thread caught an exception. Accounts a test needs in advance
 * go straight to the backend through Backend.Register.
 */
using System;
using System.Threading.Tasks;
using EvleDor.Helpers;
using Xunit;
using static EvleDor.Tests.RunningApp;

namespace EvleDor.Tests
{
    /// <summary>
    /// The tests share one backend process and the app's statics, which Start resets; the
    /// assembly's CollectionBehavior keeps them from running at the same time.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public async Task RegisterThenLogInWithTheNewAccount()
        {
            // A new temporary data folder holds no saved user, so the app opens on the welcome
            // screen.
            var app = await RunningApp.Start();
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen");

            await app.TapButton(Text("RegistrationButtonSignIn"));
            await app.Until(() => app.Front is LoginRegisterPage, "the registration form");
            await app.Enter(Text("RegistrationPlaceholderFirstName"), "Ana");
            await app.Enter(Text("RegistrationPlaceholderLastName"), "Lima");
            await app.Enter(Text("RegistrationPlaceholderUserName"), "ana");
            await app.Enter(Text("LoginPlaceholderEmail"), "ana@example.org");
            await app.Enter(Text("RegistrationPlaceholderPassword"), "secret1");
            await app.Enter(Text("RegistrationPlaceholderPasswordConfirm"), "secret1");
            await app.TapButton(Text("RegistrationButtonRegister"));
            // Answer waits for the popup, returns its labels' texts joined with " | " and taps OK,
            // so Contains finds the message among them.
            Assert.Contains(Text("MessageAccountCreated"), await app.Answer(Text("MessageButtonOK")));
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen again");

            await app.TapButton(Text("RegistrationButtonLogIn"));
            await app.Until(() => app.Front is LoginPage, "the login form");
            await app.Enter(Text("LoginPlaceholderEmail"), "ana@example.org");
            // A wrong password gives the not-valid message and leaves the login form in front, so
            // the password can be entered again without navigating.
            await app.Enter(Text("LoginPlaceholderPassword"), "wrong-password");
            await app.TapButton(Text("LoginButtonEnterText"));
            Assert.Contains(Text("MessageUserNotValid"), await app.Answer(Text("MessageButtonOK")));

            await app.Enter(Text("LoginPlaceholderPassword"), "secret1");
            await app.TapButton(Text("LoginButtonEnterText"));
            await app.Until(() => app.Front is HomePage, "the home page");
            // The login fills Settings.Current.User from the backend with the first name given at
            // registration, not as a guest.
            Assert.Equal("Ana", Settings.Current.User.Profile.FirstName);
            Assert.False(Settings.Current.User.IsGuest);
            await app.Stop();
        }
    
        [Fact]
        public async Task ResetAForgottenPassword()
        {
            // Made before Start with the profile name Test; Register also starts the backend
            // process if it isn't running.
            Backend.Register("reset@example.org", "secret1");
            var app = await RunningApp.Start();
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen");
            await app.TapButton(Text("RegistrationButtonLogIn"));
            await app.Until(() => app.Front is LoginPage, "the login form");

            await app.Enter(Text("LoginPlaceholderEmail"), "nobody@example.org");
            // ResetCommand runs straight from the page's view model, as a tap on its control
            // would; it asks for confirmation first, then reports the result in a second dialog.
            await app.Tap(app.Front.BindingContext, "ResetCommand");
            await app.Answer(Text("MessageButtonYes"));
            Assert.Contains(Text("MessageUserNotValid"), await app.Answer(Text("MessageButtonOK")));

            await app.Enter(Text("LoginPlaceholderEmail"), "reset@example.org");
            await app.Tap(app.Front.BindingContext, "ResetCommand");
            await app.Answer(Text("MessageButtonYes"));
            Assert.Contains(Text("MessageConfirmPasswordResetText"), await app.Answer(Text("MessageButtonOK")));

            await app.TapButton(Text("RegistrationButtonCancel"));
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen again");
            await app.Stop();
        }

        [Fact]
        public async Task GuestIsSentToTheWelcomeScreenForMemberOnlyPages()
        {
            var app = await RunningApp.Start();
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen");
            await app.TapButton(Text("RegistrationButtonGuest"));
            await app.Until(() => app.Front is HomePage, "the home page");
            Assert.True(Settings.Current.User.IsGuest);

            // Menu runs the flyout's menu command with the tag as a string; for a member tag 4
            // opens the account page, but for a guest the welcome screen comes over the app
            // instead.
            await app.Menu(4);
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen over the app");
            await app.TapButton(Text("RegistrationButtonCancel"));
            await app.Until(() => app.Front is HomePage, "the home page again");
            await app.Stop();
        }

        [Fact]
        public async Task EditProfilePasswordAndPictureThenLogOutAndDeleteTheAccount()
        {
            Backend.Register("eva@example.org", "secret1");
            // TestData.Init points HOME at a temporary folder, so this is the run's own Pictures
            // folder; DoNotVerify returns the path even before CreateDirectory makes it.
            var pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.DoNotVerify);
            System.IO.Directory.CreateDirectory(pictures);
            // A blank 1200 by 800 PNG named me.png is the picture the picker finds there.
            using (var bitmap = new SkiaSharp.SKBitmap(1200, 800))
            using (var file = System.IO.File.Create(System.IO.Path.Combine(pictures, "me.png")))
                bitmap.Encode(file, SkiaSharp.SKEncodedImageFormat.Png, 100);

            var app = await RunningApp.Start();
            await app.SignIn("eva@example.org", "secret1");
            await app.Menu(4);
            await app.Until(() => app.Front is MyAccountPage, "my account");
            var account = app.Front.BindingContext;
            await app.OnUi(() => ((MyAccountViewModel)account).FirstName = "Eva");
            await app.OnUi(() => ((MyAccountViewModel)account).Password = "secret2");
            // A new password without its confirmation keeps UpdateCommand from executing.
            Assert.False(await app.OnUi(() => ((MyAccountViewModel)account).UpdateCommand.CanExecute(null)), "a password without its confirmation");
            await app.OnUi(() => ((MyAccountViewModel)account).ConfirmPassword = "secret2");
            await app.Tap(account, "PickImageCommand");
            await app.Until(() => ((MyAccountViewModel)account).ProfileImage is Xamarin.Forms.StreamImageSource, "the picked picture");
            await app.Tap(account, "UpdateCommand");
            Assert.Contains(Text("MessageProfileUpdated"), await app.Answer(Text("MessageButtonOK")));
            Assert.Equal("Eva", Settings.Current.User.Profile.FirstName);
            // The uploaded picture, fetched from the profile's address, comes back 640 pixels wide
            // rather than the 1200 of the file picked.
            using (var http = new System.Net.Http.HttpClient())
            using (var picture = SkiaSharp.SKBitmap.Decode(await http.GetByteArrayAsync(Settings.Current.User.Profile.ProfilePicture)))
                Assert.Equal(640, picture.Width);

            // A picture alone that the backend never gets is no update.
            await app.Tap(account, "PickImageCommand");
            await app.Until(() => ((MyAccountViewModel)account).ProfileImage is Xamarin.Forms.StreamImageSource, "the picture picked again");
            // With the backend process killed, the update must end not busy and show the offline
            // message.
            Backend.Stop();
            await app.Tap(account, "UpdateCommand");
            await app.Until(() => !((MyAccountViewModel)account).IsBusy && app.Dialog != null, "the failed update");
            Assert.Contains(Text("MessageOfflineText"), await app.Answer(Text("MessageButtonOK")));
            Assert.Null(await app.OnUi(() => app.Dialog));
            // Register starts a new backend process on the same port, since Port stays set, and
            // registers the account with the password the successful update set.
            Backend.Register("eva@example.org", "secret2");

            // Kept before logging out, because tag 8 logs out and clears Settings.Current.User.
            var user = Settings.Current.User;
            await app.Menu(8);
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen after logging out");
            Assert.Null(Settings.Current.User);
            // The sync's products request, sent just before the logout and refused after it, is no error.
            Backend.Hold(true);
            // Hold(true) suspends the backend process with SIGSTOP, so the request sent while the
            // user is briefly set stays unanswered until the user is cleared; Hold(false) lets it
            // answer, and it must yield null without an error dialog.
            var products = await app.OnUi(() =>
            {
                Settings.Current.User = user;
                var request = app.App.DataService.GetUserProducts();
                Settings.Current.User = null;
                return request;
            });
            Backend.Hold(false);
            Assert.Null(await products);
            Assert.Null(await app.OnUi(() => app.Dialog));
            await app.SignIn("eva@example.org", "secret2");

            await app.Menu(4);
            await app.Until(() => app.Front is MyAccountPage, "my account again");
            // DeleteAccountCommand asks for confirmation; afterwards logging in with the account's
            // last password must be refused.
            await app.Tap(app.Front.BindingContext, "DeleteAccountCommand");
            await app.Answer(Text("MessageButtonYes"));
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen after deleting the account");
            await app.TapButton(Text("RegistrationButtonLogIn"));
            await app.Until(() => app.Front is LoginPage, "the login form");
            await app.Enter(Text("LoginPlaceholderEmail"), "eva@example.org");
            await app.Enter(Text("LoginPlaceholderPassword"), "secret2");
            await app.TapButton(Text("LoginButtonEnterText"));
            Assert.Contains(Text("MessageUserNotValid"), await app.Answer(Text("MessageButtonOK")));
            await app.Stop();
        }
    }
}
