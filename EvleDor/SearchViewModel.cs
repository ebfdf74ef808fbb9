using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using EvleDor.Resx;
using MvvmHelpers;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// The search page: text, the brand-only switch and one section of categories per taxonomy.
    /// OK copies the choices into the static SearchFilter, which RecipesViewModel turns into its
    /// query when the recipe list shows again.
    /// </summary>
    public class SearchViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so the choices outlast each page instance. The constructor and LoadCategories
        /// read it, and only OkCommand writes it.
        /// </summary>
        public static RecipeSearchFilter SearchFilter { get; } = new RecipeSearchFilter();

        /// <summary>
        /// Section title, the DBCategory taxonomy it lists, and the SearchFilter list it fills.
        /// </summary>
        static readonly (string Title, string Taxonomy, System.Func<RecipeSearchFilter, List<DBCategory>> Selected)[] Sections =
        {
            (AppResources.FilterProductTitle, "product", f => f.Product),
            (AppResources.FilterIngredientTitle, "ingredient", f => f.Ingredient),
            (AppResources.FilterCategoryTitle, "course", f => f.Course),
            (AppResources.FilterFoodTypeTitle, "cuisine", f => f.Cuisine),
            (AppResources.FilterDietTypeTitle, "calories", f => f.Calories),
            (AppResources.FilterDifficultyTitle, "skill_level", f => f.SkillLevel),
            (AppResources.FilterPreparationTimeTitle, "preparation_time", f => f.PreparationTime),
        };

        string _searchText;
        bool _isMinerexOnly;
        List<SearchSection> _filters;
        Command _cancelCommand, _resetCommand, _okCommand;

        public SearchViewModel()
        {
            Title = AppResources.SearchTitle;
            _searchText = SearchFilter.SearchText;
            _isMinerexOnly = SearchFilter.IsMinerexOnly;
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public bool IsMinerexOnly
        {
            get => _isMinerexOnly;
            set => SetProperty(ref _isMinerexOnly, value);
        }

        public List<SearchSection> Filters
        {
            get => _filters;
            set => SetProperty(ref _filters, value);
        }

        /// <summary>
        /// Builds the sections from the stored categories, with the filter's current choices
        /// ticked.
        /// </summary>
        public async Task LoadCategories()
        {
            IsBusy = true;
            // Each section keeps the Order sort. A category whose Taxonomy matches no section is
            // never listed.
            var categories = await DataService.DbConn.Table<DBCategory>().OrderBy(c => c.Order).ToListAsync();
            // A category is ticked when the filter already holds one with the same Id, so saved
            // choices match by Id, not by instance.
            Filters = Sections.Select(s => new SearchSection(s.Title,
                categories.Where(c => c.Taxonomy == s.Taxonomy).Select(c => new SearchOption(c, s.Selected(SearchFilter).Any(f => f.Id == c.Id))).ToList()))
                .ToList();
            IsBusy = false;
        }

        /// <summary>
        /// Only the text is cleared. The switch and ticks stay, and SearchFilter is not touched.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new Command(() => SearchText = null));

        public ICommand ResetCommand => _resetCommand ?? (_resetCommand = new Command(() =>
        {
            SearchText = null;
            IsMinerexOnly = false;
            // Filters is null until LoadCategories finishes, so there is nothing to untick yet.
            foreach (var option in Filters?.SelectMany(f => f.List) ?? Enumerable.Empty<SearchOption>())
                option.IsSelected = false;
        }));

        public ICommand OkCommand => _okCommand ?? (_okCommand = new Command(async () =>
        {
            // Blank text is stored as null and other text is trimmed, e.g. "  soup " becomes
            // "soup".
            SearchFilter.SearchText = string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim();
            SearchFilter.IsMinerexOnly = IsMinerexOnly;
            // Filters was built by Select over Sections in the same order, so Filters[i] belongs
            // to Sections[i]. Reordering one without the other writes ticks into the wrong filter
            // list.
            for (int i = 0; i < Sections.Length; i++)
            {
                var selected = Sections[i].Selected(SearchFilter);
                // The filter's lists are get-only, so they are cleared and refilled in place. If
                // Filters is still null, every list ends empty.
                selected.Clear();
                if (Filters != null)
                    selected.AddRange(Filters[i].List.Where(o => o.IsSelected).Select(o => o.Category));
            }
            await (Application.Current as App).CurrentPage.Navigation.PopAsync();
        }));
    }

    /// <summary>
    /// What the recipe list is filtered on: text matched in names and ingredients, the brand
    /// switch, and the chosen categories of each taxonomy.
    /// </summary>
    public class RecipeSearchFilter
    {
        public string SearchText { get; set; }
        public bool IsMinerexOnly { get; set; }
        public List<DBCategory> Product { get; } = new List<DBCategory>();
        public List<DBCategory> Ingredient { get; } = new List<DBCategory>();
        public List<DBCategory> Course { get; } = new List<DBCategory>();
        public List<DBCategory> Cuisine { get; } = new List<DBCategory>();
        public List<DBCategory> Calories { get; } = new List<DBCategory>();
        public List<DBCategory> SkillLevel { get; } = new List<DBCategory>();
        public List<DBCategory> PreparationTime { get; } = new List<DBCategory>();
    }

    /// <summary>
    /// One accordion section; Details sums up its ticked options.
    /// </summary>
    public class SearchSection : ObservableObject
    {
        public SearchSection(string title, List<SearchOption> list)
        {
            Title = title;
            List = list;
            foreach (var option in list)
                option.PropertyChanged += (s, e) => OnPropertyChanged(nameof(Details));
        }

        public string Title { get; }
        public List<SearchOption> List { get; }
        /// <summary>
        /// Ticked "Soup" and "Stew" give "Soup, Stew". Nothing ticked gives an empty string.
        /// </summary>
        public string Details => string.Join(", ", List.Where(o => o.IsSelected).Select(o => o.Name));
    }

    public class SearchOption : ObservableObject
    {
        bool _isSelected;

        public SearchOption(DBCategory category, bool isSelected)
        {
            Category = category;
            _isSelected = isSelected;
        }

        public DBCategory Category { get; }
        public string Name => Category.LocalizedName;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public ICommand ToggleCommand => new Command(() => IsSelected = !IsSelected);
    }
}
