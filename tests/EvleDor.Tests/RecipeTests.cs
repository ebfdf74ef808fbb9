/*
 * Walks the recipe screens of a signed-in user against the test backend: the home page's featured
 * recipe; the list with its category strip, tabs and search page; and a recipe's details with the
 * download of its steps, comments and favourites. View models are read directly and commands are
 * run through the app helpers. Loading is asynchronous, so each step waits until the screen shows
 * the result before checking it.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using static EvleDor.Tests.RunningApp;

namespace EvleDor.Tests
{
    public class RecipeTests
    {
        /// <summary>
        /// Returns null while the list has not loaded, so a wait such as Length == 4 compares null
        /// and reads false until the recipes arrive.
        /// </summary>
        static string[] Names(RecipesViewModel vm) => vm.Recipes?.Select(r => r.Name).ToArray();

        [Fact]
        public async Task HomeAndTheRecipeListWithCategoryTabAndSearchFilters()
        {
            Backend.Register("list@example.org", "secret1");
            var app = await RunningApp.Start();
            await app.SignIn("list@example.org", "secret1");
            var home = (HomeViewModel)app.Front.BindingContext;
            await app.Until(() => home.RecipeOfTheWeek != null, "the recipe of the day");
            Assert.Contains(home.RecipeOfTheWeek.Author, new[] { "Minerex" });
            Assert.NotNull(home.ImageRecipe);

            await app.Menu(2);
            await app.Until(() => app.Front is RecipesPage, "the recipes");
            var page = app.Front;
            var vm = (RecipesViewModel)page.BindingContext;
            await app.Until(() => Names(vm)?.Length == 4, "all recipes");
            // The list is expected in alphabetical order of names.
            Assert.Equal(new[] { "Pain de campagne", "Salade de lentilles", "Tiramisu", "Velouté de potiron" }, Names(vm));

            // Category tiles are found by the DBCategory bound to each Grid, so the lookup does
            // not depend on layout, and the tap goes through the tile's gesture recognizer.
            var soups = await app.OnUi(() => page.Descendants().OfType<Grid>().First(g => g.BindingContext is DBCategory c && c.Id == "soupes"));
            await app.TapGesture(soups);
            await app.Until(() => Names(vm)?.SequenceEqual(new[] { "Velouté de potiron" }) == true, "the soups");
            var all = await app.OnUi(() => page.Descendants().OfType<Grid>().First(g => g.BindingContext is DBCategory c && c.Id == "all"));
            await app.TapGesture(all);
            await app.Until(() => Names(vm)?.Length == 4, "all recipes again");

            // Tab "2" shows favourites, and a new account has none; tab "0" is the full list.
            await app.Tap(vm, "CommandTabSelection", "2");
            await app.Until(() => Names(vm)?.Length == 0, "no favourites yet");
            await app.Tap(vm, "CommandTabSelection", "0");
            await app.Until(() => Names(vm)?.Length == 4, "the all tab");

            await app.Tap(vm, "CommandSearch");
            await app.Until(() => app.Front is SearchPage, "the search page");
            var search = (SearchViewModel)app.Front.BindingContext;
            // The search page builds its seven filter sections asynchronously, so the test waits
            // before entering text or ticking options.
            await app.Until(() => search.Filters?.Count == 7, "the search sections");
            await app.Enter(Text("SearchPlaceholder"), "lentilles");
            // Two courses, then a section with one tick after them.
            await app.OnUi(() => search.Filters.SelectMany(f => f.List).Where(o => new[] { "plats", "desserts", "facile" }.Contains(o.Category.Id)).ToList().ForEach(o => o.IsSelected = true));
            // A section's Details sums up its ticked options; here that is the single option
            // ticked in the difficulty section.
            Assert.Equal("Facile", await app.OnUi(() => search.Filters.Single(f => f.List.Any(o => o.Category.Id == "facile")).Details));
            await app.TapButton(Text("MessageButtonOK"));
            // The search text and the ticked filters combine to leave only the lentil salad, and
            // the list then shows that a search is active.
            await app.Until(() => app.Front is RecipesPage && Names(vm)?.SequenceEqual(new[] { "Salade de lentilles" }) == true, "the search result");
            Assert.True(vm.IsSearchVisible);

            // Cancelling the search restores all four recipes and hides the search bar.
            await app.Tap(vm, "CancelCommand");
            await app.Until(() => Names(vm)?.Length == 4 && !vm.IsSearchVisible, "the list without the search");

            // Each term after a comma and a space also matches a name that starts with it.
            await app.Tap(vm, "CommandSearch");
            await app.Until(() => app.Front is SearchPage, "the search page again");
            await app.Enter(Text("SearchPlaceholder"), "potiron, salade");
            await app.TapButton(Text("MessageButtonOK"));
            // "potiron" and "salade" each match one recipe, and the result keeps alphabetical
            // order.
            await app.Until(() => app.Front is RecipesPage && Names(vm)?.SequenceEqual(new[] { "Salade de lentilles", "Velouté de potiron" }) == true, "the two terms' recipes");
            await app.Stop();
        }

        [Fact]
        public async Task RecipeDetailsDownloadCommentAndFavourite()
        {
            Backend.Register("cook@example.org", "secret1");
            var app = await RunningApp.Start();
            await app.SignIn("cook@example.org", "secret1");
            // OpenRecipe returns the list's view model, which is used later to pick another recipe
            // and to read the favourites tab.
            var list = await app.OpenRecipe("4");
            var tiramisu = (RecipeDetailsPage)app.Front;
            await app.OnUi(() => tiramisu.CommandDownload.Execute(null));
            // Recipe "4" has no steps, so the wait is only for the busy flag to drop; its download
            // button stays enabled afterwards.
            await app.Until(() => !((RecipeDetailsViewModel)tiramisu.BindingContext).IsBusy, "the download of a recipe without steps");
            Assert.True(await app.OnUi(() => tiramisu.ToolbarItems.Single(i => i.Command == tiramisu.CommandDownload).IsEnabled));
            Assert.True(await app.Back());
            await app.Until(() => app.Front is RecipesPage, "the list");
            await app.OnUi(() => list.SelectedRecipe = list.Recipes.Single(r => r.Id == "1"));
            await app.Until(() => app.Front is RecipeDetailsPage p && p != tiramisu, "the recipe");
            var page = app.Front;
            var vm = (RecipeDetailsViewModel)page.BindingContext;
            // Ingredients come back as one bulleted string per ingredient.
            Assert.Equal(new[] { "• 600 g de potiron", "• 1 oignon", "• 50 cl de bouillon" }, vm.Ingredients);
            await app.Until(() => vm.Comments?.Count == 1, "the approved comment");

            var download = await app.OnUi(() => page.ToolbarItems.Single(i => i.Command == ((RecipeDetailsPage)page).CommandDownload));
            await app.OnUi(() => download.Command.Execute(null));
            // A finished download gives three operations and removes the download button from the
            // toolbar.
            await app.Until(() => vm.Operations?.Count == 3 && !page.ToolbarItems.Contains(download), "the downloaded steps");
            Assert.True(vm.IsDownloaded);
            var chop = vm.Operations[0];
            Assert.Equal("Étape 1 : Mettre l'oignon dans le bol et hacher.", chop.StepStringInstructions.ToString());
            // Tool and program are joined by three spaces, and the program's name is the entry at
            // index 3 of SmartCookService.Programs.
            Assert.Equal($"{Text("RecipeTool")} {Text("RecipeTool4Knife")}   {Text("RecipeProgram")} {app.App.SmartCookService.Programs[3].Name}", chop.ToolProgramString.ToString());
            // The three-second time is written with the seconds unit text, and the speed as a bare
            // number.
            Assert.Equal($"{Text("RecipeTime")} 3 {Text("TimeSeconds")}   {Text("RecipeSpeed")} 6", chop.TimeSpeedTempString.ToString());
            await app.Tap(vm, "CommandTabSelection", "1");
            Assert.Equal(DetailTab.Operations, vm.CurrentTab);

            await app.Tap(vm, "CommandAddComment");
            // The spaces around the comment are trimmed before it is stored, and a new comment
            // shows as not yet approved.
            await app.AnswerWith("  Très bon !  ", Text("MessageButtonYes"));
            await app.Until(() => vm.Comments?.Count == 2, "my comment");
            Assert.Contains(vm.Comments, c => c.Comment == "Très bon !" && !c.Approved);

            await app.Tap(vm, "CommandFavorite");
            await app.Until(() => !vm.IsBusy && ((FileImageSource)vm.IconFavorite).File == "ic_header_like.png", "the favourite mark");
            // After marking the favourite, the recipe's favourite count reads 13.
            Assert.Equal(13, vm.Recipe.FavoriteCount);
            Assert.True(await app.Back());
            await app.Until(() => app.Front is RecipesPage, "the list again");
            await app.Tap(list, "CommandTabSelection", "2");
            // Back on the list, the favourites tab now holds only the recipe just marked.
            await app.Until(() => list.Recipes?.Select(r => r.Id).SequenceEqual(new[] { "1" }) == true, "my favourites");
            await app.Stop();
        }
    }
}
