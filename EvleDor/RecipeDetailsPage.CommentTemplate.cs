/*
 * Builds, in code, the view for one recipe comment: a two-column Grid whose children bind to
 * ProfilePicture, UserName, Approved and Comment on the item's binding context. LoadDataTemplate
 * creates each element and reads font sizes, a color and a converter through FindResource.
 * FindResource searches parentValues in order before falling back to the application's resources,
 * so parentValues must be filled before LoadDataTemplate is called.
 */
using Xamarin.Forms;

namespace EvleDor
{
    public partial class RecipeDetailsPage : CustomContentPage
    {
        private sealed partial class CommentTemplate
        {
            /// <summary>
            /// The elements above the template, nearest first, whose resources it may use.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Returns the first match found in parentValues, checking a VisualElement's own
            /// Resources or a ResourceDictionary entry directly; entries of any other type are
            /// skipped.
            /// </summary>
            object FindResource(string key)
            {
                // A null parentValues makes this loop throw, so the array is needed even when it
                // is empty.
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources.TryGetValue(key, out var value))
                        return value;
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out var dictionaryValue))
                        return dictionaryValue;
                }
                // The dictionary indexer throws KeyNotFoundException for an absent key instead of
                // returning null, and the casts at each call site throw if the stored value has
                // another type.
                return Application.Current.Resources[key];
            }

            internal object LoadDataTemplate()
            {
                var profileImage = new FFImageLoading.Forms.CachedImage
                {
                    Margin = new Thickness(0,5,0,5),
                    DownsampleToViewSize = true,
                    VerticalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFill,
                    WidthRequest = 80,
                    HeightRequest = 80
                };
                profileImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ProfilePicture");
                // Spanning rows 0 to 2 keeps the 80x80 image in column 0 beside the name, the
                // notice and the comment text.
                Grid.SetRowSpan(profileImage, 3);

                var userNameLabel = new Label
                {
                    Margin = new Thickness(0,5,0,0),
                    FontSize = (double)FindResource("FontSizeMedium"),
                    FontFamily = (string)new OnPlatform<string>{
                    // Android names the font by its file plus the family after '#', while iOS
                    // takes the family name alone.
                    iOS = "Segoe UI",
                    Android = "segoeui.ttf#Segoe UI"
                },
                   VerticalTextAlignment = Xamarin.Forms.TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap
                };
                userNameLabel.SetBinding(Label.TextProperty, "UserName");
                Grid.SetColumn(userNameLabel, 1);

                var underReviewLabel = new Label
                {
                    VerticalTextAlignment = Xamarin.Forms.TextAlignment.End,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = (Color)FindResource("TorratecRedColor"),
                    FontSize = (double)FindResource("FontSizeSmall"),
                    Text = (string)new TranslateExtension { Text = "LabelUnderReview" }.ProvideValue(null),
                    FontFamily = (string)new OnPlatform<string>{
                    iOS = "Segoe UI",
                    Android = "segoeui.ttf#Segoe UI"
                }
                };
                // Visibility comes from Approved passed through the InvertedBooleanConverter
                // resource, so this label shows or hides according to that converter's mapping.
                underReviewLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Approved", converter: (IValueConverter)FindResource("InvertedBooleanConverter")));
                Grid.SetRow(underReviewLabel, 1);
                Grid.SetColumn(underReviewLabel, 1);

                var commentLabel = new Label
                {
                    Margin = new Thickness(0,5,0,5),
                    FontSize = (double)FindResource("FontSizeMediumSmall"),
                    FontFamily = (string)new OnPlatform<string>{
                    iOS = "Segoe UI",
                    Android = "segoeui.ttf#Segoe UI"
                },
                    VerticalOptions = LayoutOptions.Fill,
                    VerticalTextAlignment = Xamarin.Forms.TextAlignment.Start
                };
                // The comment sits in the Star row, so it takes whatever height remains after the
                // two Auto rows above it.
                commentLabel.SetBinding(Label.TextProperty, "Comment");
                Grid.SetRow(commentLabel, 2);
                Grid.SetColumn(commentLabel, 1);

                var separator = new BoxView
                {
                    VerticalOptions = LayoutOptions.End,
                    MinimumHeightRequest=1,
                    HeightRequest = 1,
                    BackgroundColor = Color.FromRgb(206, 206, 210)
                };
                Grid.SetColumn(separator, 0);
                Grid.SetColumnSpan(separator, 2);
                // Row 3 is the one-unit-high row, and the two-column span draws the line under
                // both the image and the text.
                Grid.SetRow(separator, 3);

                // The rows are Auto, Auto, Star and then one unit for the separator. RowSpacing 0
                // keeps the separator directly under the comment, and ColumnSpacing 5 separates
                // the 80-wide image column from the text column. The Grid is returned as object.
                return new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(80) },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = new GridLength(1) }
                    },
                    RowSpacing = 0,
                    ColumnSpacing = 5,
                    Children =
                    {
                        profileImage,
                        userNameLabel,
                        underReviewLabel,
                        commentLabel,
                        separator,
                    }
                };
            }
        }
    }
}
