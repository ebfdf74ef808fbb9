/*
 * Login menu page that hides its navigation bar, binds a new view model, and shows either the
 * guest button or the cancel button. The page's height is copied into the view model whenever
 * layout assigns a size and when the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginMenuPage : ContentPage
    {
        LoginMenuViewModel vm;
        public LoginMenuPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            // The binding context is set before InitializeComponent, so the XAML bindings are
            // created against this view model.
            BindingContext = vm = new LoginMenuViewModel();
            InitializeComponent();

            // A null user takes the else branch, so only the guest button shows.
            if (Helpers.Settings.Current.User != null && Helpers.Settings.Current.User.IsGuest)
            {
                btnGuest.IsVisible = false;
                btnCancel.IsVisible = true;
            }
            else
            {
                btnGuest.IsVisible = true;
                btnCancel.IsVisible = false;
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            vm.PageHeight = Height;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (Xamarin.Forms.Application.Current as App).CurrentPage = this;
            // A later OnSizeAllocated call overwrites this value with the laid-out height.
            vm.PageHeight = Height;
        }
    }
}
