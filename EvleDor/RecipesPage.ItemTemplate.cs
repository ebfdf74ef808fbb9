/*
 * Builds, in code, a DataTemplate for recipe items whose cells bind to properties such as Name,
 * Author, UriImage and Star1Image to Star5Image. CreateRecipeItemTemplate lays out a grid with the
 * name on top and a bound recipe image over a fixed placeholder. Beside the image sit the author
 * with five star images, six icon and label pairs filled by AddInfoIcon and AddInfoLabel, and a
 * separator at the bottom. Font sizes come from FindResource, which checks the page's resources
 * before the application's. Font families come from SegoeUiFontFamily, chosen by platform.
 */
using FFImageLoading.Forms;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    public partial class RecipesPage : CustomContentPage
    {
        /// <summary>
        /// iOS takes the family name, while Android takes a font file name followed by "#" and the
        /// family. Any other platform gets null, so labels keep the default font.
        /// </summary>
        private static string SegoeUiFontFamily
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                    return "Segoe UI";
                if (Device.RuntimePlatform == Device.Android)
                    return "segoeui.ttf#Segoe UI";
                return null;
            }
        }

        private object FindResource(string key)
        {
            // A key defined on the page overrides the application one. A key found in neither
            // dictionary makes the application indexer throw. Callers cast the result to double,
            // so the stored value must be a double.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateRecipeItemTemplate()
        {
            // The factory runs for every cell the template creates, so each cell gets its own grid
            // and controls.
            return new DataTemplate(() =>
            {
                var grid = new Grid { ColumnSpacing = 6, RowSpacing = 0 };
                // Row 0 grows to fit the wrapped name, rows 1 to 4 hold the image and details, and
                // row 5 holds the 6-high separator. The columns are a 78-wide image column, then
                // two pairs of a 14-wide icon column and a star-sized text column.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(26) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(21) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(21) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(21) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(78) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(14) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var nameLabel = new Label
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    TextColor = Color.FromRgb(68, 64, 65),
                    FontSize = (double)FindResource("FontSizeLarge"),
                    FontFamily = SegoeUiFontFamily
                };
                // No row or column is set, so the label stays in row 0, column 0, and spans all
                // five columns.
                Grid.SetColumnSpan(nameLabel, 5);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                // This shares rows 1 to 4 of column 0 with recipeImage and is added first, so it
                // sits behind it.
                var placeholderImage = new CachedImage
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    Source = "placeholder.png",
                    DownsampleWidth = 73,
                    DownsampleHeight = 73,
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 73,
                    HeightRequest = 73
                };
                Grid.SetRow(placeholderImage, 1);
                Grid.SetRowSpan(placeholderImage, 4);
                grid.Children.Add(placeholderImage);

                // The downsample size equals the 73 by 73 requested size, so the decoded image
                // matches the displayed size.
                var recipeImage = new CachedImage
                {
                    LoadingPlaceholder = "placeholder.png",
                    Margin = new Thickness(0, 5, 0, 0),
                    DownsampleWidth = 73,
                    DownsampleHeight = 73,
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 73,
                    HeightRequest = 73
                };
                Grid.SetRow(recipeImage, 1);
                Grid.SetRowSpan(recipeImage, 4);
                recipeImage.SetBinding(CachedImage.SourceProperty, "UriImage");
                grid.Children.Add(recipeImage);

                var authorLabel = new Label
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Start,
                    TextColor = Color.FromRgb(167, 169, 171),
                    LineBreakMode = LineBreakMode.NoWrap,
                    FontSize = (double)FindResource("FontSizeMediumSmall"),
                    FontFamily = SegoeUiFontFamily
                };
                // Author and stars share row 1, columns 1 to 4. Start and End alignment push them
                // to opposite edges, and NoWrap keeps the author on one line.
                Grid.SetColumn(authorLabel, 1);
                Grid.SetRow(authorLabel, 1);
                Grid.SetColumnSpan(authorLabel, 4);
                authorLabel.SetBinding(Label.TextProperty, "Author");
                grid.Children.Add(authorLabel);

                var starsLayout = new StackLayout
                {
                    Margin = new Thickness(0, 8, 0, 0),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Start,
                    Orientation = StackOrientation.Horizontal
                };
                Grid.SetColumn(starsLayout, 1);
                Grid.SetRow(starsLayout, 1);
                Grid.SetColumnSpan(starsLayout, 4);
                // Each pass binds one image to a numbered property; for example, star 3 binds to
                // "Star3Image".
                for (int star = 1; star <= 5; star++)
                {
                    var starImage = new CachedImage { DownsampleToViewSize = true, HeightRequest = 10 };
                    starImage.SetBinding(CachedImage.SourceProperty, "Star" + star + "Image");
                    starsLayout.Children.Add(starImage);
                }
                grid.Children.Add(starsLayout);

                // Row 1 is taken by author and stars, so details fill rows 2 to 4. Icons go in
                // columns 1 and 3, with each label in the column to its right. For example,
                // ic_readyin lands at column 3, row 2, and its ReadyIn label at column 4, row 2.
                // The favorite icon is requested 12 high instead of 14.
                AddInfoIcon(grid, "ic_dish", 1, 2, 14);
                AddInfoLabel(grid, "Course", 2, 2);
                AddInfoIcon(grid, "ic_cuisine", 1, 3, 14);
                AddInfoLabel(grid, "Cuisine", 2, 3);
                AddInfoIcon(grid, "ic_readyin", 3, 2, 14);
                AddInfoLabel(grid, "ReadyIn", 4, 2);
                AddInfoIcon(grid, "ic_skilllevel", 3, 3, 14);
                AddInfoLabel(grid, "SkillLevel", 4, 3);
                AddInfoIcon(grid, "ic_nrpersons", 1, 4, 14);
                AddInfoLabel(grid, "NrPersons", 2, 4);
                AddInfoIcon(grid, "ic_favorite", 3, 4, 12);
                AddInfoLabel(grid, "FavoriteCount", 4, 4);

                // Row 5 is 6 high and End pins the box to its bottom edge.
                var separator = new BoxView
                {
                    Margin = new Thickness(0, 5, 0, 0),
                    VerticalOptions = LayoutOptions.End,
                    HeightRequest = 6,
                    BackgroundColor = Color.FromRgb(206, 206, 210)
                };
                Grid.SetColumnSpan(separator, 5);
                Grid.SetRow(separator, 5);
                grid.Children.Add(separator);

                return grid;
            });
        }

        /// <summary>
        /// The icon takes no binding; its image comes only from the given source name, scaled to
        /// the requested height.
        /// </summary>
        private static void AddInfoIcon(Grid grid, string source, int column, int row, double height)
        {
            var icon = new CachedImage
            {
                DownsampleToViewSize = true,
                HeightRequest = height,
                Source = source
            };
            Grid.SetColumn(icon, column);
            Grid.SetRow(icon, row);
            grid.Children.Add(icon);
        }

        /// <summary>
        /// This is not static because FindResource reads the page's own Resources. TailTruncation
        /// keeps long values to one line inside the fixed-height rows.
        /// </summary>
        private void AddInfoLabel(Grid grid, string path, int column, int row)
        {
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = (double)FindResource("FontSizeMediumSmall"),
                FontFamily = SegoeUiFontFamily
            };
            Grid.SetColumn(label, column);
            Grid.SetRow(label, row);
            label.SetBinding(Label.TextProperty, path);
            grid.Children.Add(label);
        }
    }
}
