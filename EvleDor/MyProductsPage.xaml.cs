/*
 * Hosts the products page: it binds a MyProductsViewModel, adds a centered ScannerControl to
 * grdMain, and on non-phone idioms adds a 400-wide SolrerenControl with a divider. While the page
 * is shown it subscribes to "sync_completed" to refresh the view model and to "machinescan" to
 * start a scanner device connection. Both subscriptions are removed and the view model cleaned
 * when the page disappears.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProductsPage : CustomContentPage
    {
        MyProductsViewModel vm = null;
        SolrerenControl solreren;
        ScannerControl sc = null;

        public MyProductsPage ()
		{
			BindingContext = vm = new MyProductsViewModel();
            InitializeComponent();

            sc = new ScannerControl()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            // Added without a column, so it sits in column 0, the products area.
            grdMain.Children.Add(sc);

            if (Device.Idiom != TargetIdiom.Phone)
            {
                //b / w MyProducts grid & MachineControl
                grdMain.ColumnSpacing = 0;
                // Star width takes what the fixed columns leave: on a 1024-wide screen, 1024 - 8 -
                // 400 = 616 for the products.
                grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8) });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(400) });

                solreren = new SolrerenControl();
                grdMain.Children.Add(solreren);
                Grid.SetColumn(solreren, 2);

                BoxView bv = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.FromRgb(68,64,65)
                };
                Grid.SetColumn(bv, 1);
                grdMain.Children.Add(bv);
            }

            //if iOS, hide back button title
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, "");
			
		}

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            (Xamarin.Forms.Application.Current as App).CurrentPage = this;

            // Subscribing here and unsubscribing in OnDisappearing keeps one live handler per
            // appearance of the page.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "sync_completed", async (m) =>
            {
                await vm.Refresh();
            });

            // solreren is null on phones, because it is only created when the idiom is not Phone.
            if (solreren != null)
                solreren.OnAppearing();
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinescan", (m) =>
            {
                // The scanner is driven through its view model rather than the control itself.
                var sc_vm = this.sc.BindingContext as ScannerViewModel;
                sc_vm.ConnectToDeviceCommand();
            });
           
            // Runs after the subscriptions are set, so the data reloads on every appearance.
            await vm.Refresh();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm.CleanVM();
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "sync_completed");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinescan");
           
            if (solreren != null)
                solreren.OnDisappearing();
        }

        
    }
}
