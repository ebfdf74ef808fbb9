/*
 * Hosts the app's master-detail shell, with a menu page as master and one cached navigation page
 * per menu section as detail. A "navigate_to_page_index" message re-sends "select_menu_index" to
 * keep the menu highlight in step, closes the flyout and runs NavigateAsync on the main thread.
 * NavigateAsync builds a section's page once, stores it in the pages dictionary and reuses it
 * later. The back-key handler and the program and recipe messages read and write that same
 * dictionary, and Logout drops the subscriptions and replaces the application's main page.
 */
using Plugin.CurrentActivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace EvleDor
{
    public class RootPage : MasterDetailPage
    {
        private bool isRunning = false;

        /// <summary>
        /// Cache of section navigation pages keyed by menu entry; each key holds one page, which
        /// keeps its own navigation stack while other sections are shown.
        /// </summary>
        private Dictionary<AppPage, TorratecNavigationPage> pages;
        private RootPageViewModel vm;

        public RootPage()
        {
            Padding = new Thickness(0, 0, 0, 0);
            Title = "Torratec mix Pro Connect";

            pages = new Dictionary<AppPage, TorratecNavigationPage>();
            Master = new MenuPage();
            // Assigned here so the toolbar item's bindings to IsConnected and
            // ConnectToDeviceCommand below resolve against this view model.
            BindingContext = vm = new RootPageViewModel();

            pages.Add(AppPage.Home, new TorratecNavigationPage(new HomePage()));

            // Home is created up front, so OnBackButtonPressed can look it up with
            // pages[AppPage.Home] without a key check.
            Detail = pages[AppPage.Home];

            if (Xamarin.Forms.Device.Idiom != TargetIdiom.Phone)
            {
                // On tablets and desktops the menu sits beside the detail instead of sliding over
                // it.
                MasterBehavior = MasterBehavior.Split;
                IsPresented = false;
            }

            MessagingCenter.Subscribe<MessageBroadcaster, Program>(this, "set_program", (arg1, program) =>
            {
                        
                // On non-phone layouts the MySolreren section is built as soon as a program or
                // recipe is chosen, so it exists before the user opens it; the key check keeps
                // Dictionary.Add from throwing on a second message.
                if (Xamarin.Forms.Device.Idiom != TargetIdiom.Phone)
                {
                    if (!pages.ContainsKey(AppPage.MySolreren))
                    {
                        pages.Add(AppPage.MySolreren, new TorratecNavigationPage(new MySolrerenPage()));
                    }
                }
            });

            // Does the same pre-building as the set_program handler, triggered by choosing a
            // recipe instead of a program.
            MessagingCenter.Subscribe<MessageBroadcaster, DBRecipe>(this, "set_recipe", (arg1, recipe) =>
            {
                        
                if (Xamarin.Forms.Device.Idiom != TargetIdiom.Phone)
                {
                    if (!pages.ContainsKey(AppPage.MySolreren))
                    {
                        pages.Add(AppPage.MySolreren, new TorratecNavigationPage(new MySolrerenPage()));
                    }
                }
            });

            NavigationPage.SetBackButtonTitle(this, "");

            // Toolbar button whose icon follows the connection state through the converter and
            // whose tap runs the view model's connect command.
            var c = new ToolbarItem();
            c.SetBinding(MenuItem.IconProperty, new Binding
            {
                Path = "IsConnected",
                Converter = new ConnectionStateToImageConverter()
            });
            c.SetBinding(MenuItem.CommandProperty, new Binding
            {
                Path = "ConnectToDeviceCommand"
            });

            this.ToolbarItems.Add(c);

            MessagingCenter.Subscribe<MessageBroadcaster, AppPage>(this, "navigate_to_page_index", (m, idx) =>
            {
                        
                // Logout has no menu entry to highlight, so only the other targets update the menu
                // selection.
                if (idx != AppPage.Logout)
                {
                    MessagingCenter.Send<MessageBroadcaster, AppPage>(MessageBroadcaster.Instance, "select_menu_index", idx);
                }

                if (IsPresented)
                    IsPresented = false;
                        
                // Queued on the main thread so the Detail change runs on the UI thread whichever
                // thread sent the message.
                Device.BeginInvokeOnMainThread(async () => { await NavigateAsync(idx); });
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed while the page is shown and removed in OnDisappearing, so connection
            // messages refresh both view models only while this page is on screen.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "connection", (a) =>
            {
                vm.Refresh();
                ScannerViewModel.Instance.Refresh();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "connection");
        }

        protected override bool OnBackButtonPressed()
        {
            // Finds the visible content page, which is either the current page of a wrapping
            // navigation page or Detail itself when it is a CustomContentPage; any other Detail
            // gives null and the default back handling.
            var page = Detail is TorratecNavigationPage pg ? pg.CurrentPage as CustomContentPage : Detail is CustomContentPage ? Detail as CustomContentPage : null;
            if (page == null)
                return base.OnBackButtonPressed();

            // Let the page handle the back key itself first
            if (page.BackKeyPressed())
                return true;

            // Back the navigation, if there is something to return from
            if (page.Navigation.NavigationStack.Count > 1)
                return base.OnBackButtonPressed();

            //Check if the page is already on the Home Page
            if (page is HomePage)
                return base.OnBackButtonPressed();

            //If we havent navigated to the homepage yet, do it, after that nothing happens
            Detail = pages[AppPage.Home];
            // Keeps the menu highlight on Home after the back key switched to it, and returning
            // true consumes the key so the app stays open.
            MessagingCenter.Send<MessageBroadcaster, AppPage>(MessageBroadcaster.Instance, "select_menu_index", AppPage.Home);
            return true;
        }


        public async Task Logout()
        {
            vm.IsBusy = true;
            // IsBusy brackets the logout call; if UserLogout throws, IsBusy stays true and the
            // unsubscribes and page switch below do not run.
            await vm.DataService.UserLogout(false);
            vm.IsBusy = false;
            // The next sign-in builds a new root page; this one stops handling messages.
            MessagingCenter.Unsubscribe<MessageBroadcaster, AppPage>(this, "navigate_to_page_index");
            MessagingCenter.Unsubscribe<MessageBroadcaster, Program>(this, "set_program");
            MessagingCenter.Unsubscribe<MessageBroadcaster, DBRecipe>(this, "set_recipe");
            Application.Current.MainPage = new LoginMenuPage();
        }

        public async Task NavigateAsync(AppPage menuId)
        {
            // Blog and ProposeARecipe are ignored here, so the current detail stays as it is.
            if (menuId == AppPage.Blog || menuId == AppPage.ProposeARecipe)
                return;

            //Menu Item Logout
            if (menuId == AppPage.Logout)
            {
                await Logout();
                return;
            }

            TorratecNavigationPage newPage = null;

            if (!pages.ContainsKey(menuId))
            {
                // For example, the first request for AppPage.Programs builds a ProgramsPage and
                // caches it, and a later request takes the same instance from the else branch.
                switch (menuId)
                {
                    case AppPage.Home:
                        newPage = new TorratecNavigationPage(new HomePage());
                        break;

                    case AppPage.MySolreren:
                        newPage = new TorratecNavigationPage(new MySolrerenPage());
                        break;

                    case AppPage.Programs:
                        newPage = new TorratecNavigationPage(new ProgramsPage());
                        break;

                    case AppPage.Recipes:
                        newPage = new TorratecNavigationPage(new RecipesPage());
                        break;

                    case AppPage.MyProducts:
                        newPage = new TorratecNavigationPage(new MyProductsPage());
                        break;

                    case AppPage.MyAccount:
                        newPage = new TorratecNavigationPage(new MyAccountPage());
                        break;

                    case AppPage.Settings:
                        newPage = new TorratecNavigationPage(new SettingsPage());
                        break;

                    case AppPage.About:
                        newPage = new TorratecNavigationPage(new AboutPage());
                        break;
                }

                //Cache the pages
                pages.Add(menuId, newPage);
            }
            else
            {
                newPage = pages[menuId];
            }

            //If the page has pages pushed on it, go back to its root
            if (newPage.Navigation.NavigationStack.Count > 1)
            {
                // A re-selected section returns to its root, so choosing a menu entry shows its
                // top-level page; for example, Recipes with a detail pushed goes back to the
                // recipe list.
                await newPage.Navigation.PopToRootAsync();
            }

            Detail = newPage;
        }
    }
}
