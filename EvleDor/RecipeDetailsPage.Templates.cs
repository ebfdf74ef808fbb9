/*
 * Builds in code the two item templates for the recipe details page. An ingredient row is a single
 * label bound to the item itself. A recipe step is a vertical stack of bound labels followed by a
 * divider line. Font sizes are looked up by key, with page resources tried before application
 * resources, and the font family is chosen per platform.
 */
using Xamarin.Forms;

namespace EvleDor
{
    public partial class RecipeDetailsPage : CustomContentPage
    {
        /// <summary>
        /// On Android the value names the font asset file and, after '#', the family inside it;
        /// platforms other than iOS and Android get null, which leaves the default font.
        /// </summary>
        private static string SegoeFontFamily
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

        /// <summary>
        /// Page resources win when they contain the key; otherwise the application dictionary's
        /// indexer is used, so a key missing from both throws instead of returning null.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        private DataTemplate CreateIngredientTemplate()
        {
            return new DataTemplate(() =>
            {
                var lblIngredientName = new Label();
                lblIngredientName.BackgroundColor = Color.White;
                // The cast requires the stored resource to be a double; any other type throws when
                // a row is created.
                lblIngredientName.FontSize = (double)GetResource("FontSizeLarge");
                lblIngredientName.LineBreakMode = LineBreakMode.CharacterWrap;
                lblIngredientName.TextColor = Color.Black;
                // Path "." binds to the list item itself, so each ingredient object is shown as
                // its own text.
                lblIngredientName.SetBinding(Label.TextProperty, ".");
                lblIngredientName.FontFamily = SegoeFontFamily;

                return lblIngredientName;
            });
        }

        private DataTemplate CreateRecipeStepTemplate()
        {
            return new DataTemplate(() =>
            {
                var stackLayout = new StackLayout();
                stackLayout.Spacing = 3;
                stackLayout.Orientation = StackOrientation.Vertical;
                stackLayout.BackgroundColor = Color.White;

                var lblInstructions = new Label();
                lblInstructions.Margin = new Thickness(0, 6, 0, 0);
                lblInstructions.FontSize = (double)GetResource("FontSizeLarge");
                // FormattedText is bound here, so the step property must supply formatted text
                // rather than a plain string.
                lblInstructions.SetBinding(Label.FormattedTextProperty, "StepStringInstructions");
                lblInstructions.FontFamily = SegoeFontFamily;
                stackLayout.Children.Add(lblInstructions);

                var lblToolProgram = new Label();
                // Rows whose flag is false hide this line, and the stack closes up around it.
                lblToolProgram.SetBinding(VisualElement.IsVisibleProperty, "ToolProgramVisible");
                lblToolProgram.FontSize = (double)GetResource("FontSizeMedium");
                lblToolProgram.SetBinding(Label.FormattedTextProperty, "ToolProgramString");
                lblToolProgram.FontFamily = SegoeFontFamily;
                stackLayout.Children.Add(lblToolProgram);

                var lblTimeSpeedTemp = new Label();
                lblTimeSpeedTemp.SetBinding(VisualElement.IsVisibleProperty, "TimeSpeedTempVisible");
                lblTimeSpeedTemp.FontSize = (double)GetResource("FontSizeMedium");
                lblTimeSpeedTemp.SetBinding(Label.FormattedTextProperty, "TimeSpeedTempString");
                lblTimeSpeedTemp.FontFamily = SegoeFontFamily;
                stackLayout.Children.Add(lblTimeSpeedTemp);

                // A one-unit-high box serves as the separator under each step, placed 7 units
                // below the last label.
                var boxView = new BoxView();
                boxView.HeightRequest = 1;
                boxView.Margin = new Thickness(0.0, 7, 0, 0);
                boxView.BackgroundColor = Color.FromRgba(206, 206, 210, 255);
                boxView.HorizontalOptions = LayoutOptions.Fill;
                stackLayout.Children.Add(boxView);

                return stackLayout;
            });
        }
    }
}
