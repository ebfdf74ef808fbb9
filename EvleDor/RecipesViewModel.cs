/*
 * Builds the recipe list shown by the recipes page, along with the tab, category and search state
 * around it. Refresh loads the recipes and then the course categories. After that, changes to
 * Filter or FilterCateg reload the list by themselves, and CancelCommand clears the search and
 * reloads. RefreshRecipes reads the static SearchViewModel.SearchFilter. If any criterion is set,
 * it builds one parameterized SQL query from them; otherwise it picks a fixed query by tab and
 * optional category. Results go into Recipes, which raises change notifications, and IsBusy is set
 * while the work runs.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using EvleDor.Helpers;
using EvleDor.Resx;
using SQLite;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Xamarin.Essentials;
using System.Text;

namespace EvleDor
{
    public class RecipesViewModel : ViewModelBase
    {
        private Command _commandTabSelection;
        private Command _commandSearch;
        bool _isSearchVisible;
        /// <summary>
        /// True while any search criterion is set; RefreshRecipes sets it together with SearchText.
        /// </summary>
        public bool IsSearchVisible
        {
            get { return _isSearchVisible; }
            set { SetProperty(ref _isSearchVisible, value); }
        }
        public string _searchText;
        /// <summary>
        /// A comma-joined summary of the active criteria, such as "soup, Minerex, Dessert".
        /// RefreshRecipes also checks whether it is empty to choose between the search query and
        /// the tab/category query.
        /// </summary>
        public string SearchText
        {
            get { return _searchText; }
            set { SetProperty(ref _searchText, value); }
        }

        private List<DBRecipe> _recipes;
        private List<DBCategory> _categories;
        /// <summary>
        /// The category picked in the category list; null means no category restriction. It has no
        /// effect while a search is active, because the search query never reads it.
        /// </summary>
        private DBCategory _filterCateg;
        /// <summary>
        /// The selected tab. It drives both the choice of query and the tab images and colors.
        /// </summary>
        private RecipeFilter _filter;
        public RecipesViewModel()
        {
            Title = AppResources.LabelRecipes;
        }

        /// <summary>
        /// Loads recipes first, then the categories offered for filtering; both results replace the
        /// bound lists.
        /// </summary>
        public async Task Refresh()
        {
            IsBusy = true;
            await RefreshRecipes();
            // Only categories whose Taxonomy is "course" are offered, sorted by their Order
            // column.
            var categ = await DataService.DbConn.Table<DBCategory>().Where(c => c.Taxonomy == "course").OrderBy(i=>i.Order).ToListAsync();
            Categories = categ;
            IsBusy = false;
        }
        /// <summary>
        /// Drops both lists; Refresh fills them again.
        /// </summary>
        public void CleanVM()
        {
            Categories = null;
            Recipes = null;
        }

        /// <summary>
        /// Narrows recipe ids by one criterion group. A recipe passes if it has any category of the
        /// group (OR within a group). When initialList is given, the recipe must also be in that
        /// list, so successive calls intersect the groups (AND across groups). category must hold
        /// at least one entry, and initialList, when not null, at least one id. An id can repeat
        /// when a recipe matches several categories of the group; the IN lists it later feeds
        /// accept repeats.
        /// </summary>
        async Task<List<string>> FilterApplyCategory(List<string> initialList, List<DBCategory> category)
        {
            List<DBRecipeCategories> recipeCategory;
            if (initialList == null)
            {
                if (category.Count > 1)
                {
                    // With categories 7 and 9, the SQL ends "Where( CategoryId = ? OR CategoryId =
                    // ? )" and the args are [7, 9]; Repeat adds one extra OR term per category
                    // after the first.
                    recipeCategory = await DataService.DbConn.QueryAsync<DBRecipeCategories>("SELECT * from DBRecipeCategories Where( CategoryId = ?" + String.Concat(Enumerable.Repeat(" OR CategoryId = ?", category.Count - 1)) + " )", category.Select(i => i.Id).ToArray());
                }
                else
                {
                    recipeCategory = await DataService.DbConn.QueryAsync<DBRecipeCategories>("SELECT * from DBRecipeCategories Where CategoryId = ?", category.First().Id);
                }
            }
            else
            {
                if (category.Count > 1)
                {
                    // Placeholders and args follow the same order, recipe ids first. With ids
                    // [a,b,c] and categories [x,y], the SQL is "RecipeId In (?,?,?) AND
                    // (CategoryId = ? OR CategoryId = ?)" and the args are [a,b,c,x,y]. Repeat
                    // yields count-1 "?," and the final "?" completes the list.
                    recipeCategory = await DataService.DbConn.QueryAsync<DBRecipeCategories>("SELECT * from DBRecipeCategories Where RecipeId In (" + String.Concat(Enumerable.Repeat("?,", initialList.Count - 1)) + "?" + ") AND (CategoryId = ?" + String.Concat(Enumerable.Repeat(" OR CategoryId = ?", category.Count - 1)) + ")", initialList.ToArray().Concat(category.Select(i => i.Id).ToArray()).ToArray());
                }
                else
                {
                    // A single category with a previous list applies the same filter through the
                    // Table query API instead of hand-built SQL.
                    var categoryId = category.First().Id;
                    recipeCategory = await DataService.DbConn.Table<DBRecipeCategories>().Where(i => initialList.Contains(i.RecipeId)).Where(i => i.CategoryId == categoryId).ToListAsync();
                }
            }
            // Only the recipe ids are kept; an empty list means nothing matched.
            return recipeCategory.Select(i => i.RecipeId).ToList();
        }
        /// <summary>
        /// Rebuilds Recipes in two steps. First it derives IsSearchVisible and SearchText from the
        /// static SearchFilter. Then it runs either the search query (SearchText non-empty) or the
        /// tab/category query. The property setters start it without awaiting it, so Recipes may
        /// change after a setter has returned.
        /// </summary>
        async Task RefreshRecipes()
        {
            IsBusy = true;
            // Any single set criterion turns the search on; it stays off only when there is no
            // text, the Minerex flag is false and every list is empty.
            if (!string.IsNullOrEmpty(SearchViewModel.SearchFilter.SearchText)
                || SearchViewModel.SearchFilter.IsMinerexOnly
                || SearchViewModel.SearchFilter.Calories.Count > 0
                || SearchViewModel.SearchFilter.Course.Count > 0
                || SearchViewModel.SearchFilter.Cuisine.Count > 0
                || SearchViewModel.SearchFilter.Ingredient.Count > 0
                || SearchViewModel.SearchFilter.PreparationTime.Count > 0
                || SearchViewModel.SearchFilter.Product.Count > 0
                || SearchViewModel.SearchFilter.SkillLevel.Count > 0)
            {
                IsSearchVisible = true;
                var text = new StringBuilder();
                if (!string.IsNullOrEmpty(SearchViewModel.SearchFilter.SearchText))
                {
                    text.Append(SearchViewModel.SearchFilter.SearchText + ", ");
                }
                if (SearchViewModel.SearchFilter.IsMinerexOnly)
                {
                    text.Append("Minerex, ");
                }
                foreach (var item in SearchViewModel.SearchFilter.Product)
                {
                    text.Append(item.LocalizedName + ", ");
                }
                foreach (var item in SearchViewModel.SearchFilter.Course)
                {
                    text.Append(item.LocalizedName + ", ");
                }
                foreach (var item in SearchViewModel.SearchFilter.SkillLevel)
                {
                    text.Append(item.LocalizedName + ", ");
                }
                foreach (var item in SearchViewModel.SearchFilter.PreparationTime)
                {
                    text.Append(item.LocalizedName + ", ");
                }
                foreach (var item in SearchViewModel.SearchFilter.Ingredient)
                {
                    text.Append(item.LocalizedName + ", ");
                }
                foreach (var item in SearchViewModel.SearchFilter.Cuisine)
                {
                    text.Append(item.LocalizedName + ", ");
                }
                foreach (var item in SearchViewModel.SearchFilter.Calories)
                {
                    text.Append(item.LocalizedName + ", ");
                }
                // Every appended piece ends in ", ", so the last two characters are trimmed:
                // "soup, Minerex, " becomes "soup, Minerex".
                if(text.Length>0)
                {
                    text.Remove(text.Length - 2, 2);
                    SearchText = text.ToString();
                }
            }
            else
            {
                IsSearchVisible = false;
                SearchText = null;
            }
            // SearchText was just rebuilt above, so a non-empty value here means at least one
            // criterion is set.
            if (!string.IsNullOrEmpty(SearchText))
            {
                // recipeId starts as null, so the first group applied queries all category links,
                // and each later group narrows that result.
                List<string> recipeId = null;
                string filterText = null;
                var idArgs = new List<object>();
                // Only the category groups need this id pre-filter; the free text and the Minerex
                // flag are applied in the final query.
                if (SearchViewModel.SearchFilter.Calories.Count > 0 
                    || SearchViewModel.SearchFilter.Course.Count > 0 
                    || SearchViewModel.SearchFilter.Cuisine.Count > 0 
                    || SearchViewModel.SearchFilter.Ingredient.Count>0 
                    || SearchViewModel.SearchFilter.Product.Count > 0 
                    || SearchViewModel.SearchFilter.PreparationTime.Count > 0 
                    || SearchViewModel.SearchFilter.SkillLevel.Count > 0 )
                {
                    // Groups are applied in a fixed order. As soon as one leaves no ids, the list
                    // is set empty, IsBusy is cleared and the method returns without running the
                    // final query.
                    if (SearchViewModel.SearchFilter.Calories.Count > 0)
                    {
                        recipeId = await FilterApplyCategory(recipeId, SearchViewModel.SearchFilter.Calories);
                        if (recipeId == null || recipeId.Count == 0)
                        {
                            Recipes = new List<DBRecipe>();
                            IsBusy = false;
                            return;
                        }
                    }
                    if (SearchViewModel.SearchFilter.Course.Count > 0)
                    {
                        recipeId = await FilterApplyCategory(recipeId, SearchViewModel.SearchFilter.Course);
                        if (recipeId == null || recipeId.Count == 0)
                        {
                            Recipes = new List<DBRecipe>();
                            IsBusy = false;
                            return;
                        }
                    }
                    if (SearchViewModel.SearchFilter.Cuisine.Count > 0)
                    {
                        recipeId = await FilterApplyCategory(recipeId, SearchViewModel.SearchFilter.Cuisine);
                        if (recipeId == null || recipeId.Count == 0)
                        {
                            Recipes = new List<DBRecipe>();
                            IsBusy = false;
                            return;
                        }
                    }
                    if (SearchViewModel.SearchFilter.Ingredient.Count > 0)
                    {
                        recipeId = await FilterApplyCategory(recipeId, SearchViewModel.SearchFilter.Ingredient);
                        if (recipeId == null || recipeId.Count == 0)
                        {
                            Recipes = new List<DBRecipe>();
                            IsBusy = false;
                            return;
                        }
                    }
                    if (SearchViewModel.SearchFilter.Product.Count > 0)
                    {
                        recipeId = await FilterApplyCategory(recipeId, SearchViewModel.SearchFilter.Product);
                        if (recipeId == null || recipeId.Count == 0)
                        {
                            Recipes = new List<DBRecipe>();
                            IsBusy = false;
                            return;
                        }
                    }
                    if (SearchViewModel.SearchFilter.SkillLevel.Count > 0)
                    {
                        recipeId = await FilterApplyCategory(recipeId, SearchViewModel.SearchFilter.SkillLevel);
                        if (recipeId == null || recipeId.Count == 0)
                        {
                            Recipes = new List<DBRecipe>();
                            IsBusy = false;
                            return;
                        }
                    }
                    if (SearchViewModel.SearchFilter.PreparationTime.Count > 0)
                    {
                        recipeId = await FilterApplyCategory(recipeId, SearchViewModel.SearchFilter.PreparationTime);
                        if (recipeId == null || recipeId.Count == 0)
                        {
                            Recipes = new List<DBRecipe>();
                            IsBusy = false;
                            return;
                        }
                    }
                    // recipeId is non-empty here, because each empty result returned early. With
                    // ids [4, 9], this yields "Id In (?,?)" and idArgs [4, 9]; the loop's trailing
                    // comma is removed before the closing parenthesis.
                    var sb = new StringBuilder("Id In (");
                    foreach (var item in recipeId)
                    {
                        sb.Append("?,");
                        idArgs.Add(item);
                    }
                    sb.Remove(sb.Length - 1, 1);
                    sb.Append(")");
                    filterText = sb.ToString();
                }

                // The tab still narrows search results for favorites and own creations; All and
                // MyDownload add no clause here.
                string filterFavorite = (Filter == RecipeFilter.MyFavorites ? "IsFavorite=1" : null);
                string filterOwner = (Filter == RecipeFilter.MyCreations ? "UserId=?" : null);
                string filterSearchText = null;
                var searchArgs = new List<object>();
                if (!string.IsNullOrEmpty(SearchViewModel.SearchFilter.SearchText))
                {
                    var sb = new StringBuilder("(");
                    // Each comma-separated term, trimmed, is matched against both Name and
                    // Ingredients, and every LIKE gets its own argument, so one term adds two
                    // placeholders and two arguments.
                    var searchArray = SearchViewModel.SearchFilter.SearchText.Split(',', StringSplitOptions.None);
                    foreach (var item in searchArray)
                    {
                        sb.Append("Name LIKE ? OR ");
                        searchArgs.Add("%" + item.Trim() + "%");
                        sb.Append("Ingredients LIKE ? OR ");
                        searchArgs.Add("%" + item.Trim() + "%");
                    }
                    // Drops the final "OR " but keeps the space before it, giving "(Name LIKE ? OR
                    // Ingredients LIKE ? )".
                    sb.Remove(sb.Length - 3, 3);
                    sb.Append(")");
                    filterSearchText = sb.ToString();
                }

                // Clauses are appended in the same order as their arguments are added to args,
                // which positional ? placeholders require: owner id first, then recipe ids, then
                // search terms. The Minerex and favorite clauses carry no arguments.
                var query = new StringBuilder("SELECT * from DBRecipe Where ");
                var args = new List<object>();
                if (SearchViewModel.SearchFilter.IsMinerexOnly)
                {
                    // The Minerex restriction is a literal list of UserId values inside the SQL,
                    // so it adds no argument.
                    query.Append("UserId IN ('24','546','68','69','28') AND ");
                }
                if (!string.IsNullOrEmpty(filterFavorite))
                {
                    query.Append(filterFavorite + " AND ");
                }
                if (!string.IsNullOrEmpty(filterOwner))
                {
                    query.Append(filterOwner + " AND ");
                    // The current user's id from Settings fills the UserId placeholder.
                    args.Add(Settings.Current.User.Profile.UserId);
                }
                if (!string.IsNullOrEmpty(filterText))
                {
                    query.Append(filterText + " AND ");
                    args.AddRange(idArgs);
                }
                if (!string.IsNullOrEmpty(filterSearchText))
                {
                    query.Append(filterSearchText + " AND ");
                    args.AddRange(searchArgs);
                }
                // Removes the trailing "AND " (4 characters). At least one clause is always
                // present here, since a non-empty SearchText means free text, Minerex or a
                // category group is set.
                query.Remove(query.Length - 4, 4);
                query.Append(" Order by Name");

                Recipes = await DataService.DbConn.QueryAsync<DBRecipe>(query.ToString(), args.ToArray());
            }
            else
            {
                // Without a search, the tab picks the query, and a chosen category adds a join on
                // DBRecipeCategories.
                if (_filterCateg == null)
                {
                    switch (Filter)
                    {
                        case RecipeFilter.All:
                            Recipes = await DataService.DbConn.QueryAsync<DBRecipe>("SELECT * from DBRecipe Order by Name");
                            break;
                        case RecipeFilter.MyFavorites:
                            Recipes = await DataService.DbConn.QueryAsync<DBRecipe>("SELECT * from DBRecipe WHERE IsFavorite=1 Order by Name");
                            break;
                        case RecipeFilter.MyCreations:
                            Recipes = await DataService.DbConn.QueryAsync<DBRecipe>("SELECT * from DBRecipe WHERE UserId=? Order by Name", Settings.Current.User.Profile.UserId);
                            break;
                        // MyDownload has no query here and lands in default, leaving Recipes as it
                        // was.
                        default:
                            break;
                    }
                }
                else
                {
                    switch (Filter)
                    {
                        case RecipeFilter.All:
                            // DISTINCT returns each recipe once, however many matching link rows
                            // the join produces.
                            Recipes = await DataService.DbConn.QueryAsync<DBRecipe>("SELECT DISTINCT DBRecipe.* from DBRecipe INNER JOIN DBRecipeCategories on DBRecipe.Id=DBRecipeCategories.RecipeId WHERE  DBRecipeCategories.CategoryId = ?  Order by DBRecipe.Name", _filterCateg.Id);
                            break;
                        case RecipeFilter.MyFavorites:
                            Recipes = await DataService.DbConn.QueryAsync<DBRecipe>("SELECT DISTINCT DBRecipe.* from DBRecipe INNER JOIN DBRecipeCategories on DBRecipe.Id=DBRecipeCategories.RecipeId WHERE  DBRecipe.IsFavorite=1 AND DBRecipeCategories.CategoryId = ?  Order by DBRecipe.Name", _filterCateg.Id);
                            break;
                        case RecipeFilter.MyCreations:
                            // Arguments follow placeholder order: user id, then category id.
                            Recipes = await DataService.DbConn.QueryAsync<DBRecipe>("SELECT DISTINCT DBRecipe.* from DBRecipe INNER JOIN DBRecipeCategories on DBRecipe.Id=DBRecipeCategories.RecipeId WHERE  DBRecipe.UserId=? AND DBRecipeCategories.CategoryId = ?  Order by DBRecipe.Name", Settings.Current.User.Profile.UserId, _filterCateg.Id);
                            break;
                        default:
                            break;
                    }
                }
            }


            IsBusy = false;
        }

        /// <summary>
        /// Changing the category reloads the list. Assigning the same category again does nothing,
        /// because SetProperty then returns false.
        /// </summary>
        public DBCategory FilterCateg
        {
            get { return _filterCateg; }
            set
            {
                if (SetProperty(ref _filterCateg, value))
                {
                    // Started without await, so the setter returns before the reload finishes.
                    RefreshRecipes();
                }
            }
        }
        public List<DBRecipe> Recipes
        {
            get { return _recipes; }
            set { SetProperty(ref _recipes, value); }
        }
        public List<DBCategory> Categories
        {
            get { return _categories; }
            set { SetProperty(ref _categories, value); }
        }
        /// <summary>
        /// The tab images and colors are computed from _filter, so each gets its own change
        /// notification before the list reloads. Setting the same tab again triggers neither.
        /// </summary>
        public RecipeFilter Filter
        {
            get { return _filter; }
            set
            {
                if (SetProperty(ref _filter, value))
                {
                    OnPropertyChanged(nameof(ImageAllRecipes));
                    OnPropertyChanged(nameof(ImageMyCreations));
                    OnPropertyChanged(nameof(ImageMyDownload));
                    OnPropertyChanged(nameof(ImageMyFavorites));

                    OnPropertyChanged(nameof(ColorAllRecipes));
                    OnPropertyChanged(nameof(ColorMyDownload));
                    OnPropertyChanged(nameof(ColorMyFavorites));
                    OnPropertyChanged(nameof(ColorMyCreations));

                    RefreshRecipes();
                }
            }
        }



        /// <summary>
        /// The selected tab shows white and every other tab one fixed RGB color; the same rule
        /// holds for all four color properties.
        /// </summary>
        public Color ColorAllRecipes
        {
            get { return (_filter == RecipeFilter.All ? Color.White : Color.FromRgb(157, 159, 161)); }
        }
        /// <summary>
        /// Each image getter returns the "_on" icon for the selected tab and the plain icon
        /// otherwise.
        /// </summary>
        public ImageSource ImageAllRecipes
        {
            get { return _filter == RecipeFilter.All ? ImageSource.FromFile("ic_sidebar_recipe_on.png") : ImageSource.FromFile("ic_sidebar_recipe.png"); }
        }

        public Color ColorMyDownload
        {
            get { return (_filter == RecipeFilter.MyDownload ? Color.White : Color.FromRgb(157, 159, 161)); }
        }
        public ImageSource ImageMyDownload
        {
            get { return _filter == RecipeFilter.MyDownload ? ImageSource.FromFile("ic_recipe_mydownload_on.png") : ImageSource.FromFile("ic_recipe_mydownload.png"); }
        }

        public Color ColorMyFavorites
        {
            get { return (_filter == RecipeFilter.MyFavorites ? Color.White : Color.FromRgb(157, 159, 161)); }
        }
        public ImageSource ImageMyFavorites
        {
            get { return _filter == RecipeFilter.MyFavorites ? ImageSource.FromFile("ic_recipe_myfavorites_on.png") : ImageSource.FromFile("ic_recipe_myfavorites.png"); }
        }

        public Color ColorMyCreations
        {
            get { return (_filter == RecipeFilter.MyCreations ? Color.White : Color.FromRgb(157, 159, 161)); }
        }
        public ImageSource ImageMyCreations
        {
            get { return _filter == RecipeFilter.MyCreations ? ImageSource.FromFile("ic_recipe_mycreations_on.png") : ImageSource.FromFile("ic_recipe_mycreations.png"); }
        }

        /// <summary>
        /// Selects the recipe list filter given by the tab parameter
        /// </summary>
        public ICommand CommandTabSelection => _commandTabSelection ?? (_commandTabSelection = new Command((o) => {
            // The command parameter must be the enum's numeric value as a string, for example "2";
            // int.Parse throws on null or non-numeric input.
            Filter = (RecipeFilter)int.Parse(o as string);
        }));

        /// <summary>
        /// Pushes the search page onto the detail navigation stack. It expects MainPage to be a
        /// flyout page whose Detail is a NavigationPage. RefreshRecipes reads the shared
        /// SearchViewModel.SearchFilter on the next reload.
        /// </summary>
        public ICommand CommandSearch => _commandSearch ?? (_commandSearch = new Command(async (o) => {
            await (((FlyoutPage)Application.Current.MainPage as MasterDetailPage).Detail as NavigationPage).Navigation.PushAsync(new SearchPage());
        }));
        /// <summary>
        /// The getter always returns null, so a bound list never keeps a selection; setting a
        /// recipe only opens its details page.
        /// </summary>
        public DBRecipe SelectedRecipe
        {
            get
            {
                return null;
            }
            set
            {
                if (value != null)
                {
                    var recipe = value;
                    // The notification and the navigation are queued on the main thread and run
                    // after the setter returns.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Clear selected item in order to allow selecting the same event after returning
                        OnPropertyChanged(nameof(SelectedRecipe));
                        await (((FlyoutPage)Application.Current.MainPage as MasterDetailPage).Detail as NavigationPage).Navigation.PushAsync(new RecipeDetailsPage(recipe));
                    });
                }
            }
        }

        Command _cancelCommand;
        /// <summary>
        /// Clears every criterion in the shared SearchFilter, then reloads. With nothing set,
        /// RefreshRecipes sets IsSearchVisible false, nulls SearchText and uses the tab/category
        /// query. The command can always execute.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Command(async o => {
            SearchViewModel.SearchFilter.SearchText = null;
            SearchViewModel.SearchFilter.IsMinerexOnly=false;
            SearchViewModel.SearchFilter.Calories.Clear();
            SearchViewModel.SearchFilter.Course.Clear();
            SearchViewModel.SearchFilter.Cuisine.Clear();
            SearchViewModel.SearchFilter.Ingredient.Clear();
            SearchViewModel.SearchFilter.Product.Clear();
            SearchViewModel.SearchFilter.SkillLevel.Clear();
            SearchViewModel.SearchFilter.PreparationTime.Clear();
            await RefreshRecipes();
        }, o => { return true; }));
    }
}
