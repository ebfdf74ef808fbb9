using System;
using EvleDor.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    /// <summary>
    /// {i18n:Translate Key} in XAML: the AppResources text for Key in AppResources.Culture. Code
    /// calls ProvideValue(null) directly.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;
            return AppResources.ResourceManager.GetString(Text, AppResources.Culture) ?? Text;
        }
    }
}
