/*
 * Presents one stored recipe on a details screen, with its ingredients, steps and comments under
 * three tabs, and commands to start cooking, mark it as a favorite and add a comment. The
 * constructor stores the recipe and calls Init. Init fills Comments and Operations from the local
 * database first. When the device is connected, it then replaces the comments with the server's,
 * and replaces the steps too if some already exist locally. Guest users who try to start, comment,
 * favorite or open the Operations tab get a "navigate_login" message instead. IsBusy brackets each
 * network call, and the favorite command's can-execute check reads it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using EvleDor.Helpers;
using EvleDor.Resx;
using Newtonsoft.Json;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;

namespace EvleDor
{
    public class RecipeDetailsViewModel : ViewModelBase
    {
        /// <summary>
        /// Init, Ingredients, IconFavorite and IsDownloaded all dereference this recipe, so the
        /// constructor argument must not be null.
        /// </summary>
        private DBRecipe _recipe;
        private Command _commandTabSelection;
        private Command _commandFavorite;
        private Command _commandAddComment;
        private Command _commandStart;
        private DetailTab _currentTab;
        private DBRecipeSteps _selectedOperation;

        private List<DBRecipeComments> _comments;
        private List<DBRecipeSteps> _operations;
        /// <summary>
        /// Cached answer for IsDownloaded, where null means not yet queried. The count query
        /// therefore runs only on a read made while this is null.
        /// </summary>
        private bool? _isDownloaded;

        public RecipeDetailsViewModel(DBRecipe Recipe)
        {
            _recipe = Recipe;
            Title = "";
            // Init is async void and is not awaited, so the constructor can return while the
            // queries are still pending. Comments and Operations stay null until the local reads
            // complete.
            Init();
        }

        async void Init()
        {
            var comments = await DataService.DbConn.Table<DBRecipeComments>().Where(c => c.RecipeId == _recipe.Id).ToListAsync();
            Comments = comments;
            var operations = await DataService.DbConn.Table<DBRecipeSteps>().Where(c => c.RecipeId == _recipe.Id).OrderBy(c => c.Step).ToListAsync();
            Operations = operations;

            // IsBusy is raised only after the local reads, so it covers just the network refresh.
            IsBusy = true;

            if (Settings.Current.IsConnected)
            {
                // The server list replaces the local comments wholesale. Unlike the steps below,
                // no fallback to the local list is applied here.
                Comments = await DataService.GetRecipeComments(_recipe.Id);

                // Steps are refreshed only for recipes that already have steps stored locally; a
                // failed fetch keeps them.
                if (IsDownloaded)
                {
                    Operations = await DataService.GetRecipeSteps(_recipe.Id) ?? Operations;
                }
            }

            IsBusy = false;
        }

        /// <summary>
        /// The parameter is the tab number as a string, so "1" becomes (DetailTab)1. A non-string
        /// or non-numeric parameter makes int.Parse throw.
        /// </summary>
        public ICommand CommandTabSelection => _commandTabSelection ?? (_commandTabSelection = new Command(o =>
        {
            var tab = (DetailTab)int.Parse(o as string);
            CurrentTab = tab;
        }));

        /// <summary>
        /// Guests are sent to login. A coded recipe cannot start while the Bluetooth machine is
        /// connected and its status is anything other than Stop; the user gets an alert instead.
        /// Otherwise the saved run state is cleared, the recipe is broadcast, and on phones only
        /// the app also navigates to the MySolreren page.
        /// </summary>
        public ICommand CommandStart => _commandStart ?? (_commandStart = new Command(async o =>
        {
            if (Settings.Current.User != null && Settings.Current.User.IsGuest)
            {
                Device.BeginInvokeOnMainThread(() =>
                   {
                       MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_login");
                   });
                return;
            }

            if (_recipe.CodedRecipe && BleDeviceService.CurrentConnectionState == ConnectionState.Connected && SmartCookService.Status != MachineStatus.Stop)
            {
                await DialogHelper.AlertAsync(AppResources.MessageMachineIsRunning, AppResources.MessageErrorTitle, Application.Current.MainPage.Navigation);
                return;
            }

            // The reset comes before the synchronous "set_recipe" send, so handlers of that
            // message read an empty run state: no recipe, step -1 and not running.
            Settings.Current.Recipe = null;
            Settings.Current.RecipeCurrentStep = -1;
            Settings.Current.IsStepRunning = false;

            MessagingCenter.Send(MessageBroadcaster.Instance, "set_recipe", _recipe);

            if (Device.Idiom == TargetIdiom.Phone)
            {
                MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_to_page_index", AppPage.MySolreren);
            }
        }));


        public ICommand CommandAddComment => _commandAddComment ?? (_commandAddComment = new Command(async o =>
        {
            if (Settings.Current.User != null && Settings.Current.User.IsGuest)
            {
                Device.BeginInvokeOnMainThread(() =>
                   {
                       MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_login");
                   });
                return;
            }

            // Null or empty input does nothing. The offline check runs only after the dialog, so
            // an offline user types the text before seeing the alert.
            var inputText = await DialogHelper.InputAsync(AppResources.RecipeDetailsAddComment, Application.Current.MainPage.Navigation);

            if (!string.IsNullOrEmpty(inputText))
            {
                if (!Settings.Current.IsConnected)
                {
                    await DialogHelper.AlertAsync(AppResources.MessageOfflineText, AppResources.MessageOfflineTitle, Application.Current.MainPage.Navigation);
                    return;
                }

                IsBusy = true;
                // Only spaces are trimmed, not tabs or newlines, so "  good " uploads "good". On
                // success the whole comment list is reloaded from the server; on failure the list
                // is left unchanged.
                if (await DataService.UploadComment(_recipe.Id, inputText.TrimStart(' ').TrimEnd(' ')))
                {
                    Comments = await DataService.GetRecipeComments(_recipe.Id);
                }

                IsBusy = false;

            }
        }));

        public DetailTab CurrentTab
        {
            get => _currentTab;
            set
            {
                // When a guest selects Operations, the value is dropped, the current tab stays as
                // it is, and a login is requested.
                if (Settings.Current.User != null && Settings.Current.User.IsGuest && value == DetailTab.Operations)
                {
                    Device.BeginInvokeOnMainThread(() =>
                   {
                       MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_login");
                   });
                    return;
                }

                // All six tab highlight getters depend on _currentTab, so every one of them is
                // re-raised whenever the tab actually changes.
                if (SetProperty(ref _currentTab, value))
                {
                    OnPropertyChanged("ColorIngredients");
                    OnPropertyChanged("ImageIngredients");
                    OnPropertyChanged("ColorOperations");
                    OnPropertyChanged("ImageOperations");
                    OnPropertyChanged("ColorComments");
                    OnPropertyChanged("ImageComments");
                }
            }
        }

        /// <summary>
        /// The active tab is white and the others are gray (157, 159, 161). The other Color getters
        /// follow the same rule for their own tabs.
        /// </summary>
        public Color ColorComments
        {
            get
            {
                if (_currentTab == DetailTab.Comments) return Color.White;
                else return Color.FromRgb(157, 159, 161);
            }
        }

        public ImageSource ImageComments
        {
            get
            {
                if (_currentTab == DetailTab.Comments) return ImageSource.FromFile("ic_comments_on");
                else return ImageSource.FromFile("ic_comments");
            }
        }

        public Color ColorOperations
        {
            get
            {
                if (_currentTab == DetailTab.Operations) return Color.White;
                else return Color.FromRgb(157, 159, 161);
            }
        }

        public ImageSource ImageOperations
        {
            get
            {
                if (_currentTab == DetailTab.Operations) return ImageSource.FromFile("ic_operations_on.png");
                else return ImageSource.FromFile("ic_operations.png");
            }
        }

        /// <summary>
        /// The ingredients are stored as a JSON array string. Each read deserializes it again and
        /// prefixes a bullet, so ["salt","egg"] becomes ["• salt","• egg"]. A null column yields
        /// null.
        /// </summary>
        public string[] Ingredients
        {
            get
            {
                if (_recipe.Ingredients == null)
                    return null;
                var ingredients = JsonConvert.DeserializeObject<string[]>(_recipe.Ingredients);
                for (int i = 0; i < ingredients.Length; i++)
                {
                    ingredients[i] = "• " + ingredients[i];
                }
                return ingredients;
            }
        }

        public Color ColorIngredients
        {
            get
            {
                if (_currentTab == DetailTab.Ingredients) return Color.White;
                else return Color.FromRgb(157, 159, 161);
            }
        }

        public ImageSource ImageIngredients
        {
            get
            {
                if (_currentTab == DetailTab.Ingredients) return ImageSource.FromFile("ic_ingredients_on.png");
                else return ImageSource.FromFile("ic_ingredients.png");
            }
        }

        public DBRecipe Recipe
        {
            get => _recipe;
            set => SetProperty(ref _recipe, value);
        }

        /// <summary>
        /// Follows the recipe's current IsFavorite value. CommandFavorite raises the change
        /// notification for it after both the toggle and any revert.
        /// </summary>
        public ImageSource IconFavorite
        {
            get
            {
                if (_recipe.IsFavorite)
                    return ImageSource.FromFile("ic_header_like.png");
                else
                    return ImageSource.FromFile("ic_header_like_outline.png");
            }
        }

        /// <summary>
        /// The first read counts local step rows and blocks on Wait until the query finishes. The
        /// result is true when at least one step row exists for the recipe, and it is then cached.
        /// </summary>
        public bool IsDownloaded
        {
            get
            {
                if (!_isDownloaded.HasValue)
                {
                    var task = DataService.DbConn.Table<DBRecipeSteps>().Where(s => s.RecipeId == _recipe.Id).CountAsync();
                    task.Wait();
                    _isDownloaded = task.Result > 0;
                }
                return _isDownloaded.Value;
            }
            set => SetProperty(ref _isDownloaded, value);
        }

        /// <summary>
        /// The favorite flag is flipped before the request so the icon updates at once. If
        /// UpdateRecipeStatistics reports failure, the flag is flipped back, and the final
        /// IconFavorite notification shows whichever state remains.
        /// </summary>
        public ICommand CommandFavorite => _commandFavorite ?? (_commandFavorite = new Command(async o =>
        {
            if (Settings.Current.User != null && Settings.Current.User.IsGuest)
            {
                Device.BeginInvokeOnMainThread(() =>
                   {
                       MessagingCenter.Send(MessageBroadcaster.Instance, "navigate_login");
                   });
                return;
            }

            if (!Settings.Current.IsConnected)
            {
                await DialogHelper.AlertAsync(AppResources.MessageOfflineText, AppResources.MessageOfflineTitle, Application.Current.MainPage.Navigation);
                return;
            }

            IsBusy = true;
            // The command becomes non-executable while IsBusy is true, which stops a second tap
            // from toggling the flag again during the request.
            _commandFavorite.ChangeCanExecute();

            _recipe.IsFavorite = !_recipe.IsFavorite;
            OnPropertyChanged("IconFavorite");

            var isSuccess = await DataService.UpdateRecipeStatistics(_recipe);
            if (!isSuccess)
            {
                _recipe.IsFavorite = !_recipe.IsFavorite;
            }

            IsBusy = false;

            _commandFavorite.ChangeCanExecute();

            OnPropertyChanged("IconFavorite");

        },
           o => { if (IsBusy) { return false; } return true; }));

        /// <summary>
        /// The list is replaced as a whole rather than modified in place, so each refresh assigns a
        /// new reference that SetProperty can notify about.
        /// </summary>
        public List<DBRecipeComments> Comments
        {
            get => _comments;
            set => SetProperty(ref _comments, value);
        }

        public List<DBRecipeSteps> Operations
        {
            get => _operations;
            set => SetProperty(ref _operations, value);
        }

        public DBRecipeSteps SelectedOperation
        {
            get => _selectedOperation;
            set => OnPropertyChanged("SelectedOperation");
        }
    }
}
