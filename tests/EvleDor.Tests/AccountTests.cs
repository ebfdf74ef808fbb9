using System;
using System.Threading.Tasks;
using EvleDor.Helpers;
using Xunit;
using static EvleDor.Tests.RunningApp;

namespace EvleDor.Tests
{
    public class AccountTests
    {
        [Fact]
        public async Task RegisterThenLogInWithTheNewAccount()
        {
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
            Assert.Contains(Text("MessageAccountCreated"), await app.Answer(Text("MessageButtonOK")));
            await app.Until(() => app.Front is LoginMenuPage, "the welcome screen again");

            await app.TapButton(Text("RegistrationButtonLogIn"));
            await app.Until(() => app.Front is LoginPage, "the login form");
            await app.Enter(Text("LoginPlaceholderEmail"), "ana@example.org");
            await app.Enter(Text("LoginPlaceholderPassword"), "wrong-password");
            await app.TapButton(Text("LoginButtonEnterText"));
            Assert.Contains(Text("MessageUserNotValid"), await app.Answer(Text("MessageButtonOK")));

            await app.Enter(Text("LoginPlaceholderPassword"), "secret1");
            await app.TapButton(Text("LoginButtonEnterText"));
            await app.Until(() => app.Front is HomePage, "the home page");
            Assert.Equal("Ana", Settings.Current.User.Profile.FirstName);
            Assert.False(Settings.Current.User.IsGuest);
            await app.Stop();
        }
    }
}
