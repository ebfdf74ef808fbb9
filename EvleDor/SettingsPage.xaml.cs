/*
 * Sets up a settings page and places a scanner control in its main grid. On anything but a phone,
 * it also adds a 400-unit side panel with a thin dark divider. While the page is visible, a
 * "machinescan" message runs the scanner view model's connect command.
 */
using System;
using Xamarin.Forms;

namespace EvleDor
{
	public partial class SettingsPage : CustomContentPage
	{
		SettingsViewModel vm;
		ScannerControl sc;
		SolrerenControl solreren;

		public SettingsPage()
		{
			BindingContext = vm = new SettingsViewModel();

			InitializeComponent();

			sc = new ScannerControl
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			grdMain.Children.Add(sc);

			if (Device.Idiom != TargetIdiom.Phone)
			{
				grdMain.ColumnSpacing = 0;
				// Star-sized main column for the scanner (column 0), an 8-unit divider column,
				// then the fixed-width panel column.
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

			MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinescan", (obj) =>
			{
				(sc.BindingContext as ScannerViewModel).ConnectToDeviceCommand();
			});
        }

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Pairs with the subscription in OnAppearing, so each appearance adds only one
			// handler.
			MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinescan");
		}
	}
}
