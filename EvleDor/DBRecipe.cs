using System;
using EvleDor.Resx;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace EvleDor
{
    /// <summary>
    /// A recipe as kept in SQLite; WPRecipe is its server shape. List fields are stored as the
    /// joined text that the lists show, and Ingredients as a JSON array. The image members are
    /// computed, so neither SQLite nor the JSON in Settings stores them.
    /// </summary>
    public class DBRecipe
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string UserId { get; set; }
        public string Name { get; set; }
        public string Author { get; set; }
        public string ImageLink { get; set; }
        public string Ingredients { get; set; }
        public bool CodedRecipe { get; set; }
        public bool IsFavorite { get; set; }
        public int FavoriteCount { get; set; }
        public double Rating { get; set; }
        public string Course { get; set; }
        public string Cuisine { get; set; }
        public string ReadyIn { get; set; }
        public string SkillLevel { get; set; }
        public string NrPersons { get; set; }

        [JsonIgnore]
        public ImageSource UriImage => string.IsNullOrEmpty(ImageLink) ? null : new UriImageSource { CachingEnabled = true, Uri = new Uri(ImageLink) };

        [JsonIgnore]
        public ImageSource Star1Image => StarImage(1);
        [JsonIgnore]
        public ImageSource Star2Image => StarImage(2);
        [JsonIgnore]
        public ImageSource Star3Image => StarImage(3);
        [JsonIgnore]
        public ImageSource Star4Image => StarImage(4);
        [JsonIgnore]
        public ImageSource Star5Image => StarImage(5);

        /// <summary>
        /// Star n is full when the rating reaches n, half from n - 0.5, else empty.
        /// </summary>
        ImageSource StarImage(int n)
        {
            if (Rating >= n)
                return ImageSource.FromFile("ic_star_full.png");
            if (Rating >= n - 0.5)
                return ImageSource.FromFile("ic_star_half.png");
            return ImageSource.FromFile("ic_star_empty.png");
        }
    }

    public class DBCategory
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string Taxonomy { get; set; }
        public int Order { get; set; }

        /// <summary>
        /// The app's own text for this category's id where it has one, else the server's name.
        /// </summary>
        public string LocalizedName => (Id == null ? null : AppResources.ResourceManager.GetString(Id, AppResources.Culture)) ?? Name;
    }

    /// <summary>
    /// Which categories a recipe belongs to.
    /// </summary>
    public class DBRecipeCategories
    {
        public string RecipeId { get; set; }
        public string CategoryId { get; set; }
    }

    public class DBRecipeComments
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string RecipeId { get; set; }
        public string UserName { get; set; }
        public string ProfilePicture { get; set; }
        public string Comment { get; set; }
        public bool Approved { get; set; }
    }
}
