/*
 * Builds a product details page bound to a view model made from the given product, with a scanner
 * control overlaid on the main grid; non-phone devices also get a 400-wide side panel behind a
 * dark divider. Focus moves from the date picker to the serial number field, and a picked date is
 * copied into the view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class ProductDetailsPage : CustomContentPage
    {
        ProductDetailsViewModel vm;
        SolrerenControl solreren;
        ScannerControl sc;

        private void Handle_Focused (object sender, FocusEventArgs e)
		{
            // Queues the focus change on the main thread instead of changing focus inside the
            // focus event itself.
            Device.BeginInvokeOnMainThread(() =>
            {
                this.pickerDate.Focus();
            });
        }

        public ProductDetailsPage (DBUserProduct product)
		{
			// The binding context is set before InitializeComponent, so the XAML bindings resolve
			// against this view model as they are created.
			this.BindingContext = vm = new ProductDetailsViewModel (product);
            InitializeComponent ();


            this.sc = new ScannerControl() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                
            grdMain.Children.Add(sc);
            Grid.SetRowSpan(sc,3);



            if (Device.Idiom != TargetIdiom.Phone)
			{
				grdMain.ColumnSpacing = 0;
				// Columns become flexible content, an 8-unit divider and a 400-unit panel; row
				// spans of 3 cover the grid's rows.
				grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
				grdMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(400) });

				solreren = new SolrerenControl ();

				grdMain.Children.Add (solreren);
				Grid.SetColumn (solreren, 2);
				Grid.SetRowSpan (solreren, 3);

				BoxView b = new BoxView ();
				b.HorizontalOptions = LayoutOptions.Fill;
				b.VerticalOptions = LayoutOptions.Fill;
				b.BackgroundColor = Color.FromRgb (68, 64, 65);
				Grid.SetColumn (b, 1);
				Grid.SetRowSpan (b, 3);
				grdMain.Children.Add (b);
			}


			this.pickerDate.Unfocused += (object sender, FocusEventArgs e) => {
				Device.BeginInvokeOnMainThread (() => {
					this.txtSerialNumber.Focus ();
				});
			};

			this.pickerDate.DateSelected += (object sender, DateChangedEventArgs e) => {
				vm.Purchased = e.NewDate;
			};

			NavigationPage.SetBackButtonTitle (this, "");
		}
        /// <summary>
        /// Records this page as the app's current page each time it appears.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (Xamarin.Forms.Application.Current as EvleDor.App).CurrentPage = this;
        }
    }
}
