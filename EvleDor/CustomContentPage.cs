/*
 * Content page base that puts iOS content inside the safe area and gives subclasses an overridable
 * back-key hook.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace EvleDor
{
    public class CustomContentPage : ContentPage
    {
        public CustomContentPage() : base()
        {
            // Pads the page's content away from iOS notch and status bar regions.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        public virtual bool BackKeyPressed()
        {
            // Base implementation always returns false
            return false;
        }
    }
}
