/*
 * Builds an account page that keeps the birthday and family size chosen in two pickers in its view
 * model. It adds a scanner control and, on anything but a phone, a three-column layout with a
 * SolrerenControl on the right and a divider between. Focus handlers load each picker from the
 * view model and then focus it. Leaving a picker moves focus on, from birthday to family size to
 * location. OnAppearing makes this the app's current page, clears both password fields and
 * subscribes to "machinescan", which OnDisappearing unsubscribes.
 */
using System;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyAccountPage : CustomContentPage
    {
        MyAccountViewModel vm;
        SolrerenControl solreren;
        ScannerControl sc;

        public MyAccountPage()
        {
            BindingContext = vm = new MyAccountViewModel();
            InitializeComponent();

            sc = new ScannerControl { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            grdMain.Children.Add(sc);

            // Only non-phone idioms get the side panel, so on phones solreren stays null and later
            // calls check for null.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                grdMain.ColumnSpacing = 0;
                grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                // The main content takes the star-sized column 0, the 8-unit divider sits in
                // column 1 and the fixed 400-unit panel in column 2.
                grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(400) });
                solreren = new SolrerenControl();
                Grid.SetColumn(solreren, 2);
                grdMain.Children.Add(solreren);

                var boxView = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.FromRgb(68, 64, 65)
                };
                Grid.SetColumn(boxView, 1);
                grdMain.Children.Add(boxView);
            }

            // Birthday Picker
            pickerBDay.Unfocused += (sender, e) =>
            {
                // The focus change is posted to the main thread, so it runs after the Unfocused
                // handler returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    txtFamilySize.Focus();
                });
            };

            pickerBDay.DateSelected += (sender, e) =>
            {
                vm.Birthday = e.NewDate;
            };

            // Family Size Picker
            for (int i = 1; i <= 12; i++)
                pickerFamilySize.Items.Add(i.ToString());

            pickerFamilySize.Unfocused += (sender, e) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    txtLocation.Focus();
                });
            };

            pickerFamilySize.SelectedIndexChanged += (sender, e) =>
            {
                // Setting Family Size
                vm.FamilySize = pickerFamilySize.SelectedIndex + 1;
            };

            NavigationPage.SetBackButtonTitle(this, "");
        }

        void Handle_Focused(object sender, FocusEventArgs e)
        {
            // DateTime.MinValue means no birthday is set yet, so the picker keeps its current
            // date.
            if (vm.Birthday != DateTime.MinValue)
            {
                pickerBDay.Date = vm.Birthday;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                pickerBDay.Focus();
            });
        }

        void Handle_FamilySizeFocused(object sender, FocusEventArgs e)
        {
            // A size of zero or less leaves the picker's current selection unchanged.
            if (vm.FamilySize > 0)
            {
                pickerFamilySize.SelectedIndex = vm.FamilySize - 1;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                pickerFamilySize.Focus();
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            (Application.Current as App).CurrentPage = this;

            vm.Password = null;
            vm.ConfirmPassword = null;

            solreren?.OnAppearing();

            // The handler asks the scanner control's view model to connect, and only while the
            // page is showing.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinescan", (m) =>
            {
                var svm = this.sc.BindingContext as ScannerViewModel;
                svm.ConnectToDeviceCommand();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinescan");

            solreren?.OnDisappearing();
        }

        public override bool BackKeyPressed()
        {
            if (solreren != null && solreren.BackKeyPressed())
                return true;

            // Returning false leaves the back press unhandled, which is also the outcome on
            // phones, where there is no panel.
            return false;
        }
    }
}
