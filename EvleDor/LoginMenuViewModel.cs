/*
 * Backs a login menu with four commands that are created on first use and cached. Login and
 * register open modal pages, and the login page gets PageHeight. Cancel closes the top modal page.
 * Guest checks connectivity, signs in through DataService, then broadcasts "loggedin" and syncs
 * the database.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using EvleDor.Helpers;
using EvleDor.Resx;

namespace EvleDor
{
	public class LoginMenuViewModel : ViewModelBase
	{
		private Command _loginCommand;
		private Command _registerCommand;
		private Command _guestCommand;
		private Command _cancelCommand;

		public LoginMenuViewModel()
		{
		}

		public ICommand LoginCommand
		{
			get
            {
                // PageHeight is read when the command runs, not when it is created, so it needs to
                // be set before the user taps login.
                return _loginCommand ?? (_loginCommand = new Command(async (o) =>
                {
                    await Application.Current.MainPage.Navigation.PushModalAsync(new LoginPage(PageHeight));
                }, (o) => true));
            }
		}

        public double PageHeight { get; set; }

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new Command(async (o) =>
                {

                    try
                    {
                        // Any exception from popping, such as when no modal page is open, is
                        // swallowed.
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    catch
                    {

                    }
                }, (o) => true));
            }
        }

		public ICommand RegisterCommand
		{
			get
			{
				return _registerCommand ?? (_registerCommand = new Command((o) =>
				{
					Application.Current.MainPage.Navigation.PushModalAsync(new LoginRegisterPage());
				}, (o) => true));
			}
		}

		public ICommand GuestCommand
		{
			get
			{
				return _guestCommand ?? (_guestCommand = new Command(async (o) =>
				{
					// When offline, only the alert is shown; IsBusy and the data service are left
					// untouched.
					if (!Settings.Current.IsConnected)
					{
						await DialogHelper.AlertAsync(AppResources.MessageOfflineText, AppResources.MessageOfflineTitle, Application.Current.MainPage.Navigation);
						return;
					}

					this.IsBusy = true;
					bool result = await this.DataService.UserLogin("guest@demo-app.example", "guest");

					this.IsBusy = false;

					// A failed login ends the command quietly, while a successful one notifies
					// subscribers before the forced sync starts.
					if (result)
					{
						MessagingCenter.Send(MessageBroadcaster.Instance, "loggedin");
						await this.DataService.SyncDB(true);
					}
                }, (o) => true));
            }
		}
    }
}
