/*
 * Builds a search screen around one SearchViewModel: an accordion of filter sections, a scanner
 * overlay and, on non-phone devices, a fixed-width side panel behind a divider. While the page is
 * visible, it listens for "machinescan" messages that start the scanner's device connection, and
 * it loads categories each time it appears.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchPage : CustomContentPage
    {
        SearchViewModel _vm;
        ScannerControl sc;
        SolrerenControl solreren;

        public SearchPage ()
        {
            // The instance is also kept in _vm, so OnAppearing can load categories without casting
            // BindingContext.
            BindingContext = _vm = new SearchViewModel();
            InitializeComponent();

            var template = new DataTemplate(typeof(DefaultTemplate));
            var accordion = new AccordionView (template);
            accordion.Margin = new Thickness(15, 0);
            // Each item in Filters becomes one section, whose Title, List and Details feed the
            // section template.
            accordion.SetBinding (AccordionView.ItemsSourceProperty, "Filters");
            accordion.Template.SetBinding (AccordionSectionView.TitleProperty, "Title");
            accordion.Template.SetBinding (AccordionSectionView.ItemsSourceProperty, "List");
            accordion.Template.SetBinding (AccordionSectionView.DetailsProperty, "Details");

            Grid.SetRow (accordion, 1);
            grdMain.Children.Add (accordion);


            sc = new ScannerControl()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            grdMain.Children.Add (sc);
            // Added after the accordion and spanning three rows, so it is drawn over the accordion
            // instead of sharing its row.
            Grid.SetRowSpan (sc, 3);

            if (Device.Idiom != TargetIdiom.Phone)
            {
                grdMain.ColumnSpacing = 0;
                // The three columns are a star column for content, an 8-unit divider and a
                // 400-unit side panel.
                grdMain.ColumnDefinitions.Add (new ColumnDefinition() { Width = new GridLength (1, GridUnitType.Star) });
                grdMain.ColumnDefinitions.Add (new ColumnDefinition() { Width = new GridLength (8) });
                grdMain.ColumnDefinitions.Add (new ColumnDefinition() { Width = new GridLength (400) });

                solreren = new SolrerenControl();
                grdMain.Children.Add (solreren);
                Grid.SetColumn (solreren, 2);
                Grid.SetRowSpan (solreren, 3);

                var divider = new BoxView();
                divider.HorizontalOptions = LayoutOptions.Fill;
                divider.VerticalOptions = LayoutOptions.Fill;
                divider.BackgroundColor = Color.FromRgb (68, 64, 65);
                Grid.SetColumn (divider, 1);
                Grid.SetRowSpan (divider, 3);
                grdMain.Children.Add (divider);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Subscribing here and unsubscribing in OnDisappearing limits the handler to the time
            // the page is shown.
            MessagingCenter.Subscribe<MessageBroadcaster> (this, "machinescan", m => {

                (sc.BindingContext as ScannerViewModel).ConnectToDeviceCommand();
            });

            (App.Current as App).CurrentPage = this;


            // Awaited last, so the subscription and current-page registration are already in place
            // while categories load.
            await _vm.LoadCategories();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<MessageBroadcaster> (this, "machinescan");
        }
    }
}
