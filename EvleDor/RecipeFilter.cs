/*
 * Recipe list filters: everything, or the user's MyDownload, MyFavorites or MyCreations sets.
 */
namespace EvleDor
{
    public enum RecipeFilter
    {
        All, MyDownload, MyFavorites, MyCreations
    }
}
