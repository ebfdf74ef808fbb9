/*
 * Builds a page whose grid always holds a centered scanner control. On non-phone devices it also
 * adds a fixed 400-unit side panel, separated by an 8-unit dark divider column. While visible, the
 * page registers itself as the app's current page and forwards appear and disappear events to the
 * side panel. It also listens for "machinescan" messages, which trigger the scanner's connect
 * command.
 */
using System;
using FormsToolkit;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramsPage : CustomContentPage
    {
        ScannerControl sc;
        ProgramsViewModel vm;
        SolrerenControl solreren;

        public ProgramsPage()
        {
            // The view model is assigned before InitializeComponent, so bindings created while
            // loading the XAML already have a context.
            BindingContext = vm = new ProgramsViewModel();
            InitializeComponent();

            sc = new ScannerControl
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            grdMain.Children.Add(sc);

            // On phones no columns are added and solreren stays null, which the null checks in
            // OnAppearing and OnDisappearing depend on.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                grdMain.ColumnSpacing = 0;
                // Column 0 is the star-sized main area where the scanner sits by default, column 1
                // the divider and column 2 the side panel.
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

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            (Xamarin.Forms.Application.Current as App).CurrentPage = this;

            if (solreren != null)
            {
                solreren.OnAppearing();
            }

            // Paired with the Unsubscribe in OnDisappearing, so scan messages reach the scanner
            // only while this page is shown.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinescan", m =>
            {
                (sc.BindingContext as ScannerViewModel).ConnectToDeviceCommand();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinescan");

            if (solreren != null)
            {
                solreren.OnDisappearing();
            }
        }
    }
}
