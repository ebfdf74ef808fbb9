/*
 * Hosts a SolrerenControl that fills the page's grid, with a centered ScannerControl over it, and
 * passes page lifecycle and back-key events to both. On appearing, it registers itself as the
 * app's current page, connects the scanner on each "machinescan" message, refreshes the scanner
 * view model and notifies the control.
 */
using System;
using Xamarin.Forms;

namespace EvleDor
{
    public partial class MySolrerenPage : CustomContentPage
    {
        ScannerControl sc;
        SolrerenControl ctrlSolreRen;

		public MySolrerenPage()
		{
            ctrlSolreRen = new SolrerenControl();
            ctrlSolreRen.VerticalOptions = LayoutOptions.Fill;
            ctrlSolreRen.HorizontalOptions = LayoutOptions.Fill;

            // The page uses the control's binding context, and it is set before
            // InitializeComponent builds the XAML content.
            this.BindingContext = ctrlSolreRen.BindingContext;

			InitializeComponent();

			grdMain.Children.Add(ctrlSolreRen);

            sc = new ScannerControl();
            sc.HorizontalOptions = LayoutOptions.Center;
            sc.VerticalOptions = LayoutOptions.Center;
            // The scanner is added after the control, so it is drawn on top of it in the grid.
            grdMain.Children.Add(sc);

			NavigationPage.SetBackButtonTitle(this, "");
		}

        protected override void OnAppearing()
        {
			base.OnAppearing();

            (Xamarin.Forms.Application.Current as App).CurrentPage = this;

			MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinescan", (m) =>
			{
				var scannerVm = sc.BindingContext as ScannerViewModel;
				scannerVm.ConnectToDeviceCommand();
			});

            var vm = sc.BindingContext as ScannerViewModel;
            vm.Refresh();

			ctrlSolreRen.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// This undoes the subscription made in OnAppearing, so scan messages reach this page
			// only while it is shown.
			MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinescan");
			ctrlSolreRen.OnDisappearing();
		}

        public override bool BackKeyPressed()
        {
            // While the scanner overlay is visible, back cancels the scan and counts as handled;
            // otherwise the control decides.
            if (sc.IsVisible)
            {
                var vm = sc.BindingContext as ScannerViewModel;
                vm.CancelCommand.Execute(null);

                return true;
            }
            else 
            {
                return ctrlSolreRen.BackKeyPressed();
            }
        }
	}
}
