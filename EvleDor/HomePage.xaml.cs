/*
 * Builds the home page around a view model and a scanner overlay. On phones it drops the program
 * list; on larger devices it drops the tile and adds a side panel with a divider. OnAppearing
 * attaches messaging-center subscriptions, the view-model handler and the side panel's lifecycle,
 * and OnDisappearing detaches them. Images are assigned only once their element has a size, so the
 * downsample size matches the layout. The view model refreshes on the first appearance and after
 * each sync message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : CustomContentPage
    {
        private HomeViewModel vm;
        private ScannerControl sc;
        private SolrerenControl solreren;

        private bool _loaded;
        private bool _subscribed;
        private bool _isVisible;

        public HomePage()
        {
            // Setting the binding context before InitializeComponent gives the XAML bindings their
            // source as soon as they are created.
            BindingContext = vm = new HomeViewModel();

            InitializeComponent();

            // Added after InitializeComponent and spanning all three rows, so it is laid over the
            // XAML content.
            sc = new ScannerControl { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Grid.SetRowSpan(sc, 3);
            grdMain.Children.Add(sc);

            if (Device.Idiom == TargetIdiom.Phone)
            {
                grdMain.Children.Remove(grdPrograms);
            }
            else
            {
                grdMain.ColumnSpacing = 0;
                // Columns are star-sized content, an 8-unit divider and a 400-unit panel; on a
                // 1024-unit-wide screen the content gets 616.
                grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
                grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(400) });

                solreren = new SolrerenControl();
                grdMain.Children.Add(solreren);

                Grid.SetColumn(solreren, 2);
                Grid.SetRowSpan(solreren, 3);

                var bv = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill,
                    BackgroundColor = Color.FromRgb(68, 64, 65)
                };
                Grid.SetColumn(bv, 1);
                Grid.SetRowSpan(bv, 3);

                grdMain.Children.Add(bv);
                // With the tile removed, its SizeChanged handler never runs on these devices.
                grdMain.Children.Remove(grdMySolreren);
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                Icon = (FileImageSource)ImageSource.FromFile("hamburgericon");
            }
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            (App.Current as App).CurrentPage = this;

            // Attached only until the tile's image is set, and detached in OnDisappearing.
            if (imgMySolreren.Source == null)
                grdMySolreren.SizeChanged += GrdMySolreren_SizeChanged;

            // Refreshes the view model after a sync, dispatched to the main thread.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "sync_completed", (m) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await vm.Refresh();
                });
            });

            MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinescan", (m) =>
            {
                (sc.BindingContext as ScannerViewModel).ConnectToDeviceCommand();
            });

            if (solreren != null)
                solreren.OnAppearing();

            vm.PropertyChanged += Vm_PropertyChanged;

            // Only the first appearance triggers this refresh; later ones rely on the sync
            // message.
            if (!_loaded)
            {
                _loaded = true;
                await vm.Refresh();
            }
        }

        private void GrdMySolreren_SizeChanged(object sender, EventArgs e)
        {
            // Detached first so the image is assigned on the first size change only.
            grdMySolreren.SizeChanged -= GrdMySolreren_SizeChanged;

            imgMySolreren.DownsampleWidth = (sender as Grid).Width;
            imgMySolreren.DownsampleHeight = (sender as Grid).Height;
            imgMySolreren.Source = "EvleDorConnect.jpg";
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ImageRecipe")
            {
                // A width of -1 means the image has not been laid out yet, so assignment waits for
                // its size.
                if (imgRecipe.Width == -1)
                {
                    // The flag keeps repeated ImageRecipe changes before layout from attaching the
                    // handler twice.
                    if (!_subscribed)
                    {
                        _subscribed = true;
                        imgRecipe.SizeChanged += ImgRecipe_SizeChanged;
                    }
                }
                else
                {
                    imgRecipe.DownsampleWidth = imgRecipe.Width;
                    imgRecipe.DownsampleHeight = imgRecipe.Height;
                    imgRecipe.Source = vm.ImageRecipe;
                }
            }
        }

        private void ImgRecipe_SizeChanged(object sender, EventArgs e)
        {
            imgRecipe.SizeChanged -= ImgRecipe_SizeChanged;
            _subscribed = false;

            imgRecipe.DownsampleWidth = imgRecipe.Width;
            imgRecipe.DownsampleHeight = imgRecipe.Height;
            // Reads ImageRecipe when the size arrives, so the latest value is shown.
            imgRecipe.Source = vm.ImageRecipe;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "sync_completed");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinescan");

            if (solreren != null)
                solreren.OnDisappearing();

            vm.PropertyChanged -= Vm_PropertyChanged;
            grdMySolreren.SizeChanged -= GrdMySolreren_SizeChanged;
        }

        /// <summary>
        /// Returns true when the press is handled: first by cancelling a visible scanner, then by
        /// the side panel.
        /// </summary>
        public override bool BackKeyPressed()
        {
            if (sc.IsVisible)
            {
                (sc.BindingContext as ScannerViewModel).CancelCommand.Execute(null);
                return true;
            }

            if (solreren != null && solreren.BackKeyPressed())
                return true;

            return false;
        }
    }
}
