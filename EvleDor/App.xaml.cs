/*
 * Sets up a Xamarin.Forms application: it starts on the login menu or the root page depending on
 * whether a saved user exists. OnStart initializes the media plugin and then runs OnResume.
 * OnResume subscribes to messaging-center messages and the connectivity event, records the
 * connection state, syncs data when online with a user, and reconnects a saved device. OnSleep
 * undoes those registrations and disconnects the device, guarded by the registered flag. Error and
 * offline alerts dereference CurrentPage.Navigation, so CurrentPage must be non-null by then.
 */
using System;
using System.Threading.Tasks;
using FormsToolkit;
using EvleDor.Helpers;
using EvleDor.Resx;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Plugin.Media;
using Xamarin.Forms;

namespace EvleDor
{
    public partial class App : Xamarin.Forms.Application
    {
        /// <summary>
        /// True from the end of OnResume until the next OnSleep; when false, OnSleep skips
        /// unsubscribing and disconnecting.
        /// </summary>
        private bool registered;
        private RootPage root;

        public IDataService DataService { get; } = DependencyService.Get<IDataService>();
        public IDeviceService DeviceService { get; } = DependencyService.Get<IDeviceService>();
        public ISmartCookService SmartCookService { get; } = DependencyService.Get<ISmartCookService>();

        public App()
        {
            // Culture is set before InitializeComponent so resource strings resolved afterwards
            // use the device culture.
            AppResources.Culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
            InitializeComponent();

            // A null saved user means nobody is logged in, so the login menu becomes the root
            // page.
            if (Settings.Current.User == null)
            {
                MainPage = new LoginMenuPage();
            }
            else
            {
                MainPage = new RootPage();
            }
        }

        protected override async void OnStart()
        {
          
            await CrossMedia.Current.Initialize();
            // First launch reuses OnResume so subscriptions, sync and device reconnect happen
            // exactly as on later resumes.
            OnResume();
        }

        protected override void OnSleep()
        {

            // The smart-cook service is notified even when registered is false.
            if (SmartCookService != null)
            {
                SmartCookService.AppOnSleep();
            }

            if (!registered)
                return;

            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "navigate_login");
            MessagingCenter.Unsubscribe<MessageBroadcaster, string>(this, "error");
            MessagingCenter.Unsubscribe<MessageBroadcaster>(this, "loggedin");

            registered = false;
            // Removing the handler keeps the += in the next OnResume from stacking a second
            // subscription.
            CrossConnectivity.Current.ConnectivityChanged -= ConnectivityChanged;

            var service = DependencyService.Get<IDeviceService>();

            if (service != null && service.IsDeviceSelected)
            {
                service.Disconnect();
            }

        }

        protected override async void OnResume()
        {
            if (SmartCookService != null)
            {
                SmartCookService.AppOnResume();
            }

            // With the login menu as root, a successful login swaps in RootPage; otherwise the
            // login page was pushed modally by navigate_login and is popped, and any failure of
            // that pop is ignored.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "loggedin", async (m) =>
            {
                if (MainPage != null && MainPage is LoginMenuPage)
                {
                    MainPage = new RootPage();
                }
                else
                {
                    try
                    {
                        await MainPage.Navigation.PopModalAsync(false);
                    }
                    catch { }
                }
            });


            // Closes the flyout before showing the login modally; when the root is not a RootPage
            // the message does nothing.
            MessagingCenter.Subscribe<MessageBroadcaster>(this, "navigate_login", (m) =>
            {
                if (MainPage != null && MainPage is RootPage)
                {
                    (MainPage as RootPage).IsPresented = false;
                    MainPage.Navigation.PushModalAsync(new LoginMenuPage());

                }
            });

            MessagingCenter.Subscribe<MessageBroadcaster, string>(this, "error", async (m, p) =>
            {
                await DialogHelper.AlertAsync(p, AppResources.MessageErrorTitle, CurrentPage.Navigation);
            });

            // Stores the current state so ConnectivityChanged can tell an online-to-offline
            // transition.
            Settings.Current.IsConnected = CrossConnectivity.Current.IsConnected;

            if (Settings.Current.IsConnected)
            {
                if (Settings.Current.User != null)
                {
                    DataService.SyncDB(false);
                }
                
            }

            CrossConnectivity.Current.ConnectivityChanged += ConnectivityChanged;
            registered = true;

            // On iOS the reconnect waits two seconds on a background task, then runs on the main
            // thread; other platforms connect at once.
            if (Xamarin.Forms.Device.RuntimePlatform == Device.iOS)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromSeconds(2));

                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (DeviceService != null && !DeviceService.IsDeviceSelected && Settings.Current.Device != null)
                        {
                            await DeviceService.Connect(Settings.Current.Device.Address);
                        }
                    });
                });
            }
            else
            {
                if (DeviceService != null && !DeviceService.IsDeviceSelected && Settings.Current.Device != null)
                {
                    await DeviceService.Connect(Settings.Current.Device.Address);
                }
            }
        }

        public Page CurrentPage { get; set; }

        protected async void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Example: true then false shows the offline alert; false then true only syncs, and
            // only with a saved user; true then true syncs again.
            var wasConnected = Settings.Current.IsConnected;
            Settings.Current.IsConnected = e.IsConnected;

            if (wasConnected && !e.IsConnected)
            {
                await DialogHelper.AlertAsync(AppResources.MessageOfflineText, AppResources.MessageOfflineTitle, CurrentPage.Navigation);
            }

            if (e.IsConnected)
            {
                if (Settings.Current.User != null)
                {
                    DataService.SyncDB(false);
                }
            }
        }
    }
}
