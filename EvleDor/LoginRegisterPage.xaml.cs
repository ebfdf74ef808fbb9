/*
 * Binds the page to a new view model, chains focus from the birthday picker through family size to
 * location, and copies picker choices into the view model.
 */
using Xamarin.Forms;

namespace EvleDor
{
    public partial class LoginRegisterPage : ContentPage
    {
		LoginRegisterViewModel vm;

		public LoginRegisterPage()
        {
			NavigationPage.SetHasNavigationBar(this, false);
			BindingContext = vm = new LoginRegisterViewModel();

			InitializeComponent();

			pickerBDay.Unfocused += (sender, e) => Device.BeginInvokeOnMainThread(() => txtFamilySize.Focus());

			pickerBDay.DateSelected += (sender, e) =>
			{
				vm.Birthday = e.NewDate;
			};

			for (int i = 1; i <= 12; i++)
			{
				pickerFamilySize.Items.Add(i.ToString());
			}
			pickerFamilySize.Unfocused += (sender, e) => Device.BeginInvokeOnMainThread(() => txtLocation.Focus());
			pickerFamilySize.SelectedIndexChanged += (sender, e) =>
			{
				// Items run from 1 to 12, so index 0 maps to 1 and index 2 to 3; no selection (-1)
				// gives 0.
				vm.FamilySize = pickerFamilySize.SelectedIndex + 1;
			};

		}

		void Handle_Focused(object sender, Xamarin.Forms.FocusEventArgs e) => Device.BeginInvokeOnMainThread(() => pickerBDay.Focus());

		void Handle_FamilySizeFocused(object sender, Xamarin.Forms.FocusEventArgs e) => Device.BeginInvokeOnMainThread(() => pickerFamilySize.Focus());

		protected override void OnAppearing()
		{
			base.OnAppearing();
			(Application.Current as App).CurrentPage = this;
		}
	}
}
