using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// RootPage's side menu: one entry per tag of MenuPageViewModel.CommandMenuSelected.
    /// </summary>
    public partial class MenuPage : ContentPage
    {
        public MenuPage()
        {
            InitializeComponent();
            BindingContext = new MenuPageViewModel();
        }
    }
}
