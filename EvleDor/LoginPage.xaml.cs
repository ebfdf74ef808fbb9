/*
 * Shows a login page with no navigation bar, bound to a new view model, sizes its first grid row
 * from the caller, and records itself as the app's current page.
 */
using Xamarin.Forms;

namespace EvleDor
{
    public partial class LoginPage : ContentPage
    {
        private LoginViewModel vm;

        public LoginPage(double formHeight)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            this.BindingContext = vm = new LoginViewModel();
            InitializeComponent();
            // gridScroll exists only after InitializeComponent has loaded the XAML, so this line
            // must follow it.
            gridScroll.RowDefinitions[0].Height = formHeight;
        }

        protected override void OnAppearing() 
        {
            base.OnAppearing();
            var mainPage = Application.Current as App;
            mainPage.CurrentPage = this;
        }
    }
}
