/*
 * Runs the login screen. Email and Password are bound inputs whose setters re-query the lazily
 * created commands, so the login and reset actions enable themselves as input becomes valid. Login
 * and reset both check connectivity, call DataService while IsBusy is set, and report through
 * DialogHelper alerts. A successful login closes the modal page, broadcasts "loggedin" through
 * MessagingCenter and asks DataService to sync.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Input;
using EvleDor.Helpers;
using EvleDor.Resx;
using MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    public class LoginViewModel : ViewModelBase
    {
        private string _email;
        private string _password;
        private Command _loginCommand;
        private Command _cancelCommand;
        private Command _resetCommand;

        public LoginViewModel()
        {
        }

        public string Email
        {
            get { return _email; }
            set
            {
                // SetProperty returns true only when the value actually changed. The null checks
                // are needed because each command is built on first read of its property, so its
                // field can still be null. ResetTextColor is computed from Email and is
                // re-announced by hand here.
                if (SetProperty<string>(ref _email, value, propertyName: "Email"))
                {
                    if (_loginCommand != null)
                        _loginCommand.ChangeCanExecute();
                    if (_resetCommand != null)
                        _resetCommand.ChangeCanExecute(); 
                    OnPropertyChanged("ResetTextColor");
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                // Password feeds only the login rule, so the reset command is not re-queried.
                if (SetProperty<string>(ref _password, value, propertyName: "Password"))
                {
                    if (_loginCommand != null)
                        _loginCommand.ChangeCanExecute();
                }
            }
        }

        /// <summary>
        /// Login is enabled only when Email passes ValidateEmail and Password is non-empty.
        /// </summary>
        public ICommand LoginCommand => _loginCommand ?? (_loginCommand = new Command(  async(o) =>
        {
            if (!Settings.Current.IsConnected)
            {
                await DialogHelper.AlertAsync(AppResources.MessageOfflineText, AppResources.MessageOfflineTitle, Application.Current.MainPage.Navigation);
                return;
            }
            this.IsBusy = true;
            var ret = await this.DataService.UserLogin(this.Email, this.Password);
            this.IsBusy = false;

            if (ret)
            {
                try
                {
                    // The modal is popped without animation. A failed pop is ignored, so the
                    // broadcast and sync still happen.
                    await Application.Current.MainPage.Navigation.PopModalAsync(false);
                }
                catch
                {

                }

                // The broadcast is queued onto the UI thread because subscribers may touch views.
                Device.BeginInvokeOnMainThread(() => { MessagingCenter.Send<MessageBroadcaster>(MessageBroadcaster.Instance, "loggedin"); });

                this.DataService.SyncDB(true);
            }

        }, (o) => { return ValidateEmail(Email) && !string.IsNullOrEmpty(Password); }));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Command(async (o) =>
        {
            try
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch
            {

            }
        }, (o) => { return true; }));

        /// <summary>
        /// Null or empty input returns false before any regex work.
        /// </summary>
        private bool ValidateEmail(string emailAddress)
        {
            if (string.IsNullOrEmpty(emailAddress))
                return false;
            // Braces are doubled because string.Format turns "{{" into "{". With no arguments, the
            // pattern passed to Regex has single braces.
            string pattern = string.Format(@"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{{\}}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{{1,3}}\.){{3}}\d{{1,3}}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{{0,22}}[a-z0-9]))$");
            Match m = Regex.Match(emailAddress, pattern);

            return m.Success;
        }
        /// <summary>
        /// The user confirms before the connectivity check, so an offline user still sees the
        /// question first. Reset needs only a valid Email.
        /// </summary>
        public ICommand ResetCommand => _resetCommand ?? (_resetCommand = new Command(async (o) =>
        {
            var confirm = await DialogHelper.ShowAsync(AppResources.MessageResetPasswordText, AppResources.LoginLinkResetPasswordText, Application.Current.MainPage.Navigation);

            if (confirm)
            {
                if (!Settings.Current.IsConnected)
                {
                    await DialogHelper.AlertAsync(AppResources.MessageOfflineText, AppResources.MessageOfflineTitle, Application.Current.MainPage.Navigation);
                    return;
                }

                this.IsBusy = true;
                var ret = await this.DataService.UserResetPassword(this.Email);
                // Only success gets a message. A false result just clears IsBusy.
                if (ret)
                {

                    await DialogHelper.AlertAsync(AppResources.MessageConfirmPasswordResetText, AppResources.MessageInfoTitle, Application.Current.MainPage.Navigation);

                }
                this.IsBusy = false;            
            }

        }, (o) => { return ValidateEmail(Email); }));


        /// <summary>
        /// This property has no backing field. Bindings learn of changes through the notification
        /// raised in the Email setter.
        /// </summary>
        public Color ResetTextColor
        {
            get
            {
                if (ValidateEmail(Email))
                    return Color.FromRgb(68, 64, 65);
                else
                    return Color.FromRgb(157, 159, 161);
            }
        }
    }
}
