// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity lifecycle drives
// Application.SendStart, SendSleep and SendResume, and the pages shown (main page, modal pages, a flyout's detail,
// a navigation page's top page) get their Appearing and Disappearing, and are laid out on the screen, as a renderer
// would do.
using System.Linq;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started, paused;

        protected override void OnCreate(Bundle savedInstanceState) { }

        protected void LoadApplication(Application app)
        {
            application = app;
            app.PropertyChanging += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && started && !paused)
                    Hide(Top);
            };
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage) && started && !paused)
                    Show(Top);
            };
            app.ModalPushing += (s, e) => { if (!paused) Hide(Top); };
            app.ModalPushed += (s, e) => { if (!paused) Show(e.Modal); };
            app.ModalPopped += (s, e) => { Hide(e.Modal); if (!paused) Show(Top); };
            app.PageAppearing += (s, page) => Follow(page);
        }

        /// <summary>The page in front: the top modal page, else the main page.</summary>
        Page Top => application?.MainPage == null ? null : application.MainPage.Navigation.ModalStack.LastOrDefault() ?? application.MainPage;

        void Show(Page page)
        {
            if (page == null)
                return;
            page.SendAppearing();
            if (page is FlyoutPage flyout)
                flyout.Detail?.SendAppearing();
            LayOut();
        }

        static void Hide(Page page)
        {
            if (page is FlyoutPage flyout)
                flyout.Detail?.SendDisappearing();
            page?.SendDisappearing();
        }

        /// <summary>Lays the page in front out on the whole screen, as its renderer would.</summary>
        void LayOut()
        {
            var top = Top;
            if (top == null)
                return;
            top.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            top.ForceLayout();
        }

        /// <summary>Containers that appear pass it on when what they show changes.</summary>
        void Follow(Page page)
        {
            if (page is FlyoutPage flyout && !flyout.IsSet(FollowedProperty))
            {
                flyout.SetValue(FollowedProperty, true);
                flyout.PropertyChanging += (s, e) => { if (e.PropertyName == nameof(FlyoutPage.Detail)) flyout.Detail?.SendDisappearing(); };
                flyout.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(FlyoutPage.Detail)) { flyout.Detail?.SendAppearing(); LayOut(); } };
            }
            if (page is NavigationPage navigation && !navigation.IsSet(FollowedProperty))
            {
                navigation.SetValue(FollowedProperty, true);
                Page shown = navigation.CurrentPage;
                navigation.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName != nameof(NavigationPage.CurrentPage) || navigation.CurrentPage == shown)
                        return;
                    shown?.SendDisappearing();
                    shown = navigation.CurrentPage;
                    shown?.SendAppearing();
                    LayOut();
                };
            }
        }

        static readonly BindableProperty FollowedProperty = BindableProperty.CreateAttached("Followed", typeof(bool), typeof(FormsAppCompatActivity), false);

        protected override void OnStart()
        {
            if (started)
                return;
            started = true;
            application?.SendStart();
            Show(Top);
        }

        protected override void OnResume()
        {
            if (!paused)
                return;
            paused = false;
            application?.SendResume();
            Show(Top);
        }

        protected override void OnPause()
        {
            paused = true;
            Hide(Top);
            application?.SendSleep();
        }
    }
}
