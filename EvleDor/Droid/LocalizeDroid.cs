using System.Globalization;
using System.Threading;

namespace EvleDor.Droid
{
    /// <summary>
    /// The culture of the device's locale; one .NET does not know gives the invariant culture,
    /// so the default texts show.
    /// </summary>
    public class LocalizeDroid : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            try
            {
                return new CultureInfo(Java.Util.Locale.Default.ToLanguageTag().Replace('_', '-'));
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        public void SetLocale()
        {
            var culture = GetCurrentCultureInfo();
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
