/*
 * Navigation page that, when built with a root page, takes that root's title and icon for itself
 * and shows white bar text.
 */
using Xamarin.Forms;

namespace EvleDor
{
    public class TorratecNavigationPage : NavigationPage
    {
        public TorratecNavigationPage(Page root) : base(root)
        {
            Init();

            Title = root.Title;
            Icon = root.Icon;

            BarTextColor = Color.White;
        }

        public TorratecNavigationPage() : base()
        {
            Init();
        }

        void Init()
        {

        }
    }
}
