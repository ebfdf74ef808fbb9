/*
 * Platform hook that reads the current culture and applies the app's locale.
 */
using System.Globalization;

namespace EvleDor
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale();
    }
}
