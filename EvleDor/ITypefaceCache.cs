/*
 * String-keyed cache of Android typefaces, with store, lookup and removal by key.
 */
namespace EvleDor
{
    public interface ITypefaceCache
    {
        void StoreTypeface(string key, Android.Graphics.Typeface typeface);

        void RemoveTypeface(string key);

        Android.Graphics.Typeface RetrieveTypeface(string key);
    }
}
