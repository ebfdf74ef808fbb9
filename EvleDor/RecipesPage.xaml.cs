
/*
 * Builds a recipes screen whose view model drives a row of category tabs and a category filter,
 * with a scanner control overlaid on the main grid and, on non-phone devices, a side panel in a
 * fixed 400-unit column. Each time the view model reports a Categories change, the tab row is
 * rebuilt with an "all" tab first and selected. Tapping a tab highlights it and sets the view
 * model's filter. On appearing, the page subscribes to two messages, passes the event to the side
 * panel and refreshes the view model; on disappearing, it unsubscribes and passes that event on
 * too.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RecipesPage : CustomContentPage
	{
		RecipesViewModel vm;
		SolrerenControl solreren;
		ScannerControl sc;

		public RecipesPage()
		{
			BindingContext = vm = new RecipesViewModel();
			InitializeComponent();

			sc = new ScannerControl()
            {
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
            };

			grdMain.Children.Add(sc);
			// Spanning three rows lets the centred scanner overlay the full height of the grid.
			Grid.SetRowSpan(sc, 3);

			if (Device.Idiom != TargetIdiom.Phone)
            {
				grdMain.ColumnSpacing = 0;
				// Three columns: a star column for the main content, an 8-unit dark divider and a
				// 400-unit side panel.
				grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
				grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(8) });
				grdMain.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(400) });

				solreren = new SolrerenControl();
                grdMain.Children.Add(solreren);

                Grid.SetColumn (solreren, 2);
                Grid.SetRowSpan (solreren, 3);

				BoxView bv = new BoxView()
				{
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.Fill,
					BackgroundColor = Color.FromRgb (68, 64, 65),
				};
				Grid.SetColumn (bv, 1);
				Grid.SetRowSpan (bv, 3);
				grdMain.Children.Add(bv);
			}

			vm.PropertyChanged += (sender, e) => 
			{
				// Only Categories changes rebuild the tabs; other property changes are ignored.
				if (e.PropertyName == nameof(vm.Categories))
                {
					LoadCategoriesUI();
                }
			};

			Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, ""); // hide back button label
		}

        void LoadCategoriesUI()
        {
			List<DBCategory> categories = vm.Categories;

			if (categories == null)
            {
				categories = new List<DBCategory>();
            }

			// The "all" entry goes at index 0 so it is the first tab; later code recognises it by
			// Id "all" and by its name.
			categories.Insert(0, new DBCategory() { Name = EvleDor.Resx.AppResources.RecipesCategoryAll, Id = "all", Order = 0});

			stCategories.Children.Clear();

			lock (categories)
			{

				foreach (DBCategory category in categories)
				{
					// Each tab is a two-row grid with the label in the star row and a 2-high
					// marker in the 1-unit row; SelectCategory relies on this child order, reading
					// Children[0] as the Label and Children[1] as the BoxView.
					Grid grdCategory = new Grid
					{
						RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
					},
						RowSpacing = 0
					};

					grdCategory.Children.Add(new Label()
					{
						Text = category.LocalizedName.ToUpper(),
						TextColor = category.Name == EvleDor.Resx.AppResources.RecipesCategoryAll ? Color.FromRgb(68, 64, 65) : Color.FromRgb(157, 159, 161),
						Margin = new Thickness(5, 0),
						FontFamily = Device.OnPlatform("Segoe UI", "segoeui.ttf#Segoe UI", null),
						FontSize = 13,
						VerticalOptions = LayoutOptions.Center,
						HorizontalOptions = LayoutOptions.Center
					}, 0, 0);

					// The category is kept as the tab's binding context so the tap command can
					// recover it.
					grdCategory.BindingContext = category;

					// Only the "all" tab starts with a visible marker, matching the null filter
					// set after the loop.
					BoxView bvSelected = new BoxView()
					{
						BackgroundColor = Color.FromRgb(220, 0, 50),
						HeightRequest = 2,
						IsVisible = category.Name == EvleDor.Resx.AppResources.RecipesCategoryAll ? true : false,
					};

					grdCategory.Children.Add(bvSelected, 0, 0);
					Grid.SetRow(bvSelected, 1);

					// The tab grid itself is the command parameter, so the command can reach its
					// label and marker.
					grdCategory.GestureRecognizers.Add(new TapGestureRecognizer()
					{
						Command = SelectCategory,
						CommandParameter = grdCategory
					});

					stCategories.Children.Add(grdCategory);
				}

				vm.FilterCateg = null;
			}
		}

		Command _selectCategory;
		public Command SelectCategory
		{
			get
			{
				if (_selectCategory == null)
				{
					_selectCategory = new Command(p =>
					{
						Grid boxViewParent = p as Grid;
						// Tapping the already selected tab returns early and leaves the filter
						// unchanged.
						if ((boxViewParent.Children[1] as BoxView).IsVisible)
						{
							return;
						}
						
						lock (stCategories.Children)
						{
							// Every other tab gets the grey text and a hidden marker before the
							// tapped tab is highlighted, so afterwards only the tapped tab shows
							// as selected.
							for (int i = 0; i < stCategories.Children.Count; i++)
							{
								Grid child = stCategories.Children[i] as Grid;
								if (child != boxViewParent)
								{
									(child.Children[1] as BoxView).IsVisible = false;
									(child.Children[0] as Label).TextColor = Color.FromRgb(157, 159, 161);
								}
							}

							(boxViewParent.Children[1] as BoxView).IsVisible = true;
							(boxViewParent.Children[0] as Label).TextColor = Color.FromRgb(68, 64, 65);

							DBCategory category = boxViewParent.BindingContext as DBCategory;
							// The "all" tab maps to a null filter rather than to its own
							// placeholder category.
							if (category.Id == "all")
							{
								vm.FilterCateg = null;
							} else
							{
								vm.FilterCateg = category;
							}
						}
					}, o => true); // can always execute
				}
				return _selectCategory;
			}
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			(Application.Current as App).CurrentPage = this;

			// These subscriptions pair with the Unsubscribe calls in OnDisappearing, so the
			// handlers are attached only while the page is shown.
			MessagingCenter.Subscribe<MessageBroadcaster>(this, "sync_completed", async m =>
			{
					await vm.Refresh();
			});

			// solreren is created only on non-phone devices, so it is null on phones; hence the
			// null-conditional calls here and in OnDisappearing.
			solreren?.OnAppearing();

			// A "machinescan" message starts the scanner view model's device connection.
			MessagingCenter.Subscribe<MessageBroadcaster>(this, "machinescan", m =>
			{
				(sc.BindingContext as ScannerViewModel).ConnectToDeviceCommand();
			});


			// The refresh is awaited last, after both subscriptions and the side panel
			// notification.
			await vm.Refresh();
		}

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
			MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "sync_completed");
			MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "machinescan");

			solreren?.OnDisappearing();
		}
	}
}
