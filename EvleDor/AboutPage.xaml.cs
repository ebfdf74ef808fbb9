/*
 * Builds a page bound to an AboutViewModel, with a scanner control centred in the main grid. On
 * devices other than phones it adds a dark 8-unit divider and a fixed 400-unit side control to the
 * right of the scanner. While the page is shown, each "machinescan" message tells the scanner's
 * view model to connect. The subscription made in OnAppearing is removed in OnDisappearing.
 */
using System;

using Xamarin.Forms;

namespace EvleDor
{
    public partial class AboutPage : CustomContentPage
    {
        private AboutViewModel vm;
        private ScannerControl sc;
        private SolrerenControl solreren;

        public AboutPage()
        {
            InitializeComponent();

            BindingContext = vm = new AboutViewModel();

            //
            // Create and add our scanner control to AboutPage.
            //
            sc = new ScannerControl { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // No column is set, so the scanner stays in column 0, which is the star-sized column
            // on larger devices.
            grdMain.Children.Add(sc);

            //
            // Add the Solreren control beside the scanner when not running on a phone.
            //
            if (Device.Idiom != TargetIdiom.Phone)
            {
                // Zero spacing keeps the divider flush against both neighbouring columns.
                grdMain.ColumnSpacing = 0;

                // The star column takes the width left after 8 + 400 units, so a 1200-unit-wide
                // grid gives the scanner 792.
                grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(400) });

                solreren = new SolrerenControl();
                grdMain.Children.Add(solreren);
                Grid.SetColumn(solreren, 2);

                var b = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.FromRgb(68, 64, 65)
                };
                Grid.SetColumn(b, 1);
                grdMain.Children.Add(b);
            }

            // The empty title means pages pushed from here show no back-button text.
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            //
            // Start a machine scan whenever a machinescan message is received.
            //
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinescan", (m) =>
            {
                (sc.BindingContext as ScannerViewModel).ConnectToDeviceCommand();
            });

            // Remember the currently displayed page.
            (Application.Current as App).CurrentPage = this;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Removing the subscription stops the scan handler from running while the page is
            // hidden. It also stops subscriptions from piling up when the page appears again.
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinescan");
        }
    }
}
