/*
 * Builds the recipes page in code as a three-row grid: a 44-unit header, the recipe list, and a
 * 52-unit tab bar, with a translucent busy overlay spanning all three rows. Every control binds by
 * property name to the page's binding context, so the view model must expose the bound properties
 * and commands used here. The header shows either the category strip or the search bar, depending
 * on IsSearchVisible.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using FormsToolkit;

namespace EvleDor
{
    public partial class RecipesPage : CustomContentPage
    {
        Grid grdMain;
        /// <summary>
        /// Horizontal row inside the header scroll view; nothing is added to it here.
        /// </summary>
        StackLayout stCategories;

        private void InitializeComponent()
        {
            this.SetBinding(TitleProperty, "Title");
            this.SetBinding(IsBusyProperty, "IsBusy");
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var searchItem = new ToolbarItem
            {
                Text = "Fav",
                IconImageSource = "ic_search"
            };
            searchItem.SetBinding(MenuItem.CommandProperty, "CommandSearch");
            ToolbarItems.Add(searchItem);

            grdMain = new Grid { RowSpacing = 0 };
            grdMain.RowDefinitions.Add(new RowDefinition { Height = 44 });
            grdMain.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            grdMain.RowDefinitions.Add(new RowDefinition { Height = 52 });

            grdMain.Children.Add(new BoxView
            {
                HeightRequest = 44,
                BackgroundColor = Color.FromHex("#F3F3F3")
            });

            stCategories = new StackLayout { Orientation = StackOrientation.Horizontal };
            var categoriesScroll = new ScrollView
            {
                HeightRequest = 44,
                Orientation = ScrollOrientation.Horizontal,
                Content = stCategories
            };
            categoriesScroll.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsSearchVisible", converter: FindResource<IValueConverter>("InvertedBooleanConverter")));
            grdMain.Children.Add(categoriesScroll);

            var searchGrid = new Grid { HeightRequest = 44 };
            searchGrid.SetBinding(VisualElement.IsVisibleProperty, "IsSearchVisible");
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 48 });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 48 });

            searchGrid.Children.Add(new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 20,
                Source = "ic_searchrecipe",
                Aspect = Aspect.AspectFit
            });

            var searchLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#7E7D7D"),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = FindResource<double>("FontSizeMedium"),
                FontFamily = SegoeFont()
            };
            Grid.SetColumn(searchLabel, 1);
            searchLabel.SetBinding(Label.TextProperty, "SearchText");
            searchGrid.Children.Add(searchLabel);

            var resetImage = new CachedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 35,
                DownsampleToViewSize = true,
                Source = "ic_resetfilter",
                Aspect = Aspect.AspectFit
            };
            Grid.SetColumn(resetImage, 2);
            var resetTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            resetTap.SetBinding(TapGestureRecognizer.CommandProperty, "CancelCommand");
            resetImage.GestureRecognizers.Add(resetTap);
            searchGrid.Children.Add(resetImage);

            grdMain.Children.Add(searchGrid);

            var recipesView = new CollectionView { SelectionMode = SelectionMode.Single };
            recipesView.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedRecipe", BindingMode.TwoWay);
            Grid.SetRow(recipesView, 1);
            recipesView.Margin = new Thickness(5, 0);
            recipesView.SetBinding(ItemsView.ItemsSourceProperty, "Recipes");
            recipesView.ItemTemplate = CreateRecipeItemTemplate();
            grdMain.Children.Add(recipesView);

            var tabBar = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                BackgroundColor = Color.FromHex("#444041")
            };
            Grid.SetRow(tabBar, 2);
            tabBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabBar.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
            tabBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            tabBar.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
            tabBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            tabBar.Children.Add(CreateSeparator(1));
            tabBar.Children.Add(CreateSeparator(3));
            tabBar.Children.Add(CreateTab(0, "0", "ImageAllRecipes", "ColorAllRecipes", "RecipesTabRecipes"));
            tabBar.Children.Add(CreateTab(2, "2", "ImageMyFavorites", "ColorMyFavorites", "RecipesTabMyFavorites"));
            tabBar.Children.Add(CreateTab(4, "3", "ImageMyCreations", "ColorMyCreations", "RecipesTabMyCreations"));
            grdMain.Children.Add(tabBar);

            var busyOverlay = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            busyOverlay.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            Grid.SetRowSpan(busyOverlay, 3);
            busyOverlay.Children.Add(new BoxView
            {
                Opacity = 0.3,
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            });
            busyOverlay.Children.Add(new ActivityIndicator
            {
                Color = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                IsRunning = true,
                IsVisible = true
            });
            grdMain.Children.Add(busyOverlay);

            Content = grdMain;
        }

        private static BoxView CreateSeparator(int column)
        {
            var separator = new BoxView
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 1,
                HeightRequest = 22,
                BackgroundColor = Color.FromHex("#77787B")
            };
            Grid.SetColumn(separator, column);
            return separator;
        }

        /// <summary>
        /// Tabs sit in the even star columns between separators. The parameter sent to
        /// CommandTabSelection is separate from the column: column 4 sends "3". Two star rows
        /// around the two auto rows keep the icon and label centred vertically.
        /// </summary>
        private static Grid CreateTab(int column, string parameter, string imagePath, string colorPath, string textKey)
        {
            var tab = new Grid
            {
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 80
            };
            Grid.SetColumn(tab, column);

            var tap = new TapGestureRecognizer
            {
                CommandParameter = parameter,
                NumberOfTapsRequired = 1
            };
            tap.SetBinding(TapGestureRecognizer.CommandProperty, "CommandTabSelection");
            tab.GestureRecognizers.Add(tap);

            tab.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            tab.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            tab.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            tab.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var icon = new Image
            {
                WidthRequest = 22,
                HeightRequest = 22,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(icon, 1);
            icon.SetBinding(Image.SourceProperty, imagePath);
            tab.Children.Add(icon);

            var label = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = FindResource<double>("FontSizeSmall"),
                Text = Translate(textKey),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.End,
                FontFamily = SegoeFont()
            };
            Grid.SetRow(label, 2);
            label.SetBinding(Label.TextColorProperty, colorPath);
            tab.Children.Add(label);

            return tab;
        }

        /// <summary>
        /// Casts the application resource directly, so a missing key or a value of another type
        /// throws while the layout is built.
        /// </summary>
        private static T FindResource<T>(string key)
        {
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        /// <summary>
        /// Android needs the font file name before '#'. Other platforms get null, which leaves the
        /// default font.
        /// </summary>
        private static string SegoeFont()
        {
            if (Device.RuntimePlatform == Device.iOS)
                return "Segoe UI";
            if (Device.RuntimePlatform == Device.Android)
                return "segoeui.ttf#Segoe UI";
            return null;
        }
    }
}
