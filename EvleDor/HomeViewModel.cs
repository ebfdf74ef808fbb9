/*
 * Supplies the home screen with cached navigation commands, a randomly chosen recipe picture, a
 * program picture and a featured recipe. Most commands only broadcast a page index through
 * MessagingCenter for another listener to handle. The recipe-detail command instead pushes a page
 * directly onto the detail navigation stack. Refresh must run before the pictures or the featured
 * recipe hold anything. Until then they are null, and the detail command would open with a null
 * recipe.
 */
using EvleDor.Helpers;
using EvleDor.Resx;
using MvvmHelpers;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace EvleDor
{
    public class HomeViewModel : ViewModelBase
    {
        Command _navigateToMySolrerenCommand;
        Command _navigateToRecipes;
        Command _navigateToPrograms;
        Command _navigateToMyRecipeDetail;
        Command _navigateToBlog;

        ImageSource _imageRecipe;
        ImageSource _imageProgram;
        DBRecipe _recipeOfTheWeek;

        Random rnd = new Random();

        public HomeViewModel()
        {
            Title = "Smart Cook";
        }

        /// <summary>
        /// Each command is built on first read and cached in its field, so bindings get the same
        /// instance every time. Their can-execute delegates return true, so these commands are
        /// never disabled.
        /// </summary>
        public ICommand NavigateToMySolrerenCommand
            => _navigateToMySolrerenCommand ?? (_navigateToMySolrerenCommand = new Command((o) => MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.MySolreren), (o) => true));

        /// <summary>
        /// Assumes the main page is a MasterDetailPage whose Detail is a NavigationPage; any other
        /// shape makes the casts throw InvalidCastException when the command runs.
        /// </summary>
        public ICommand NavigateToMyRecipeDetail
             => _navigateToMyRecipeDetail ?? (_navigateToMyRecipeDetail = new Command(async (o) => await ((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).Navigation.PushAsync(new RecipeDetailsPage(RecipeOfTheWeek)), (o) => true));

        public ICommand NavigateToRecipes
            => _navigateToRecipes ?? (_navigateToRecipes = new Command((o) => MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.Recipes), (o) => true));

        public ICommand NavigateToPrograms
            => _navigateToPrograms ?? (_navigateToPrograms = new Command((o) => MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.Programs), (o) => true));

        public Command NavigateToBlog
            => _navigateToBlog ?? (_navigateToBlog = new Command((o) =>
            {
                // With no user, as for a guest, the plain blog opens; a signed-in user's token and
                // email are escaped into the query.
                if (Settings.Current.User == null || Settings.Current.User.IsGuest)
                {
                    Device.OpenUri(new Uri(ComeOutDataService.BlogAddress));
                }
                else
                {
                    Device.OpenUri(new Uri("https://www.recipeportal.example/authbytoken/?token=" + Uri.EscapeDataString(Settings.Current.User.Token) + "&username=" + Uri.EscapeDataString(Settings.Current.User.Email) + "&redirect=home"));
                }
            }, (o) => true));
        

        internal async Task Refresh()
        {
            // Picks one random recipe from the listed user ids that has a non-empty image link; an
            // empty result leaves ImageRecipe as it was.
            var recipes = await DataService.DbConn.QueryAsync<DBRecipe>($"SELECT * from DBRecipe Where UserId IN ('24','546','68','69','28') AND ImageLink IS NOT NULL AND ImageLink<>'' ORDER BY RANDOM () LIMIT 1");
            
            var recipe = recipes.FirstOrDefault();
            if (recipe != null)
            {
                ImageRecipe = new UriImageSource() { CachingEnabled = true, Uri = new Uri(recipe.ImageLink) };
            }

            // The program picture is drawn only on the first refresh and is then kept across later
            // refreshes.
            if (ImageProgram == null)
            {
                // Random.Next excludes its upper bound, so any program can be chosen.
                ImageProgram = SmartCookService.Programs[rnd.Next(SmartCookService.Programs.Count)].Image;
            }

            // This is a second, independent random draw, so the featured recipe need not be the
            // one whose picture is in ImageRecipe. With no matching row it becomes null.
            var rec = await DataService.DbConn.QueryAsync<DBRecipe>($"SELECT * from DBRecipe Where UserId IN ('24','546','68','69','28') AND ImageLink IS NOT NULL AND ImageLink<>'' ORDER BY RANDOM () LIMIT 1");
            RecipeOfTheWeek = rec.FirstOrDefault();
        }

        public ImageSource ImageRecipe
        {
            get { return _imageRecipe; }
            set { SetProperty(ref _imageRecipe, value); }
        }

        public ImageSource ImageProgram
        {
            get { return _imageProgram; }
            set { SetProperty(ref _imageProgram, value); }
        }

        public DBRecipe RecipeOfTheWeek
        {
            get { return _recipeOfTheWeek; }
            set { SetProperty(ref _recipeOfTheWeek, value); }
        }
    }
}
