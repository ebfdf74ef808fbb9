using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Activity = Android.App.Activity;
using ActivityAttribute = Android.App.ActivityAttribute;
using Android.OS;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvleDor.Tests
{
    static class TestData
    {
        /// <summary>Tests that use settings without starting the app get a data folder of their own too.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("evledor-").FullName);
            // The gallery the picture picker reads is this user's Pictures folder.
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("evledor-home-").FullName);
        }
    }

    /// <summary>
    /// The backend stand-in, started once for the test run on a free loopback port; the app's
    /// data service is pointed at it.
    /// </summary>
    static class Backend
    {
        static Process process;
        public static int Port { get; private set; }

        public static void EnsureStarted()
        {
            if (process != null && !process.HasExited)
                return;
            if (Port == 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Environment.SetEnvironmentVariable("EVLEDOR_BACKEND_URL", $"http://127.0.0.1:{Port}/");
            }
            var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Backend/bin",
                new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0/Backend.dll"));
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{Port}") { RedirectStandardOutput = true, UseShellExecute = false });
            process.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Stop();
            using var http = new HttpClient();
            for (var i = 0; i < 100; i++)
            {
                try { http.GetAsync($"http://127.0.0.1:{Port}/categories").Result.EnsureSuccessStatusCode(); return; }
                catch { System.Threading.Thread.Sleep(100); }
            }
            throw new InvalidOperationException("The backend stand-in did not start");
        }

        /// <summary>An account made on the backend, for tests whose job starts signed in.</summary>
        public static void Register(string email, string password)
        {
            EnsureStarted();
            using var http = new HttpClient();
            var body = new StringContent($"{{\"Email\":\"{email}\",\"Password\":\"{password}\",\"Profile\":{{\"FirstName\":\"Test\",\"DisplayName\":\"test\"}}}}", System.Text.Encoding.UTF8, "application/json");
            http.PostAsync($"http://127.0.0.1:{Port}/auth/register", body).Result.EnsureSuccessStatusCode();
        }

        /// <summary>Stops the backend's process, or lets it go on: meanwhile a request waits for its answer.</summary>
        public static void Hold(bool held) => Process.Start("kill", $"-{(held ? "STOP" : "CONT")} {process.Id}").WaitForExit();

        public static void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }
    }

    /// <summary>
    /// The app started as the launcher starts it: the MainLauncher activity's lifecycle on the
    /// main-thread looper, with its own data folder (settings and database) unless one is kept.
    /// </summary>
    sealed class RunningApp
    {
        static readonly Looper Ui = Looper.MainLooper;
        Activity activity;

        public static async Task<RunningApp> Start(string dataFolder = null)
        {
            Backend.EnsureStarted();
            var running = new RunningApp { DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("evledor-").FullName };
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", running.DataFolder);
            // On the main thread, where the last run's machine frames are still being delivered.
            await Ui.InvokeAsync(() => { NewProcess(); return true; });
            lock (Ui.UncaughtExceptions)
                Ui.UncaughtExceptions.Clear();
            while (PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAsync();
            var type = typeof(App).Assembly.GetTypes().Single(t => (Attribute.GetCustomAttribute(t, typeof(ActivityAttribute)) as ActivityAttribute)?.MainLauncher == true);
            running.activity = await Ui.InvokeAsync(() =>
            {
                var created = (Activity)Activator.CreateInstance(type);
                created.PerformCreate(null);
                created.PerformStart();
                created.PerformResume();
                return created;
            });
            return running;
        }

        /// <summary>
        /// What a new process of the app starts without: the statics its last run filled, and a
        /// machine just switched on.
        /// </summary>
        static void NewProcess()
        {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            typeof(EvleDor.Helpers.Settings).GetField("_current", flags).SetValue(null, null);
            typeof(MessagingCenter).GetMethod("ClearSubscribers", flags).Invoke(null, null);
            typeof(ScannerViewModel).GetField("_instance", flags).SetValue(null, null);
            EvleDor.Droid.MainActivity.DeviceConnectPermission = Xamarin.Essentials.PermissionStatus.Unknown;
            var filter = SearchViewModel.SearchFilter;
            filter.SearchText = null;
            filter.IsMinerexOnly = false;
            foreach (var list in new[] { filter.Product, filter.Ingredient, filter.Course, filter.Cuisine, filter.Calories, filter.SkillLevel, filter.PreparationTime })
                list.Clear();
            Android.Bluetooth.SimulatedMachine.Current.Reset();
            Plugin.Connectivity.CrossConnectivity.SimulateNetwork(true);
            ((Android.App.NotificationManager)Android.App.Application.Context.GetSystemService("notification")).CancelAll();
        }

        public string DataFolder { get; private set; }

        public App App => (App)Xamarin.Forms.Application.Current;

        /// <summary>The page in front: the top modal page, else the main page's shown page.</summary>
        public Page Front
        {
            get
            {
                var page = App.MainPage.Navigation.ModalStack.LastOrDefault() ?? App.MainPage;
                if (page is FlyoutPage flyout)
                    page = flyout.Detail;
                return page is NavigationPage navigation ? navigation.CurrentPage : page;
            }
        }

        public PopupPage Dialog => PopupNavigation.Instance.PopupStack.LastOrDefault();

        public static string Text(string key) => EvleDor.Resx.AppResources.ResourceManager.GetString(key);

        /// <summary>Runs the function on the main thread; a main thread blocked for 20 s fails the test.</summary>
        public async Task<T> OnUi<T>(Func<T> function)
        {
            var run = Ui.InvokeAsync(function);
            if (await Task.WhenAny(run, Task.Delay(20000)) != run)
                throw new TimeoutException("The main thread is blocked");
            return await run;
        }

        public Task OnUi(Action action) => OnUi(() => { action(); return true; });

        /// <summary>Waits until the condition, read on the main thread, holds.</summary>
        public async Task Until(Func<bool> condition, string what, int timeoutMs = 15000)
        {
            var watch = Stopwatch.StartNew();
            while (!await OnUi(condition))
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException($"Waited in vain for {what}; in front: {await OnUi(() => Front?.GetType().Name)}; {string.Join("\n", Ui.UncaughtExceptions)}");
                await Task.Delay(50);
            }
        }

        /// <summary>Types into the entry of the front page that shows that placeholder.</summary>
        public Task Enter(string placeholder, string text) => OnUi(() =>
            Front.Descendants().OfType<InputView>().First(e => (e as Entry)?.Placeholder == placeholder || (e as Editor)?.Placeholder == placeholder).Text = text);

        /// <summary>Taps the button of the front page with that text, as a user would.</summary>
        public Task TapButton(string text) => OnUi(() =>
            Front.Descendants().OfType<Button>().First(b => b.IsVisible && b.Text?.Trim() == text.Trim()).SendClicked());

        /// <summary>Runs a command the way a tap on its control does.</summary>
        public Task Tap(object bindingContext, string command, object parameter = null) => OnUi(() =>
        {
            var value = (System.Windows.Input.ICommand)bindingContext.GetType().GetProperty(command).GetValue(bindingContext);
            value.Execute(parameter);
        });

        /// <summary>Waits for a dialog and taps its button with that text, that many times at once.</summary>
        public async Task<string> Answer(string button, int taps = 1)
        {
            await Until(() => Dialog != null, "a dialog");
            return await OnUi(() =>
            {
                var dialog = Dialog;
                var text = string.Join(" | ", dialog.Descendants().OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrEmpty(t)));
                var tapped = dialog.Descendants().OfType<Button>().First(b => b.Text == button);
                for (var i = 0; i < taps; i++)
                    tapped.SendClicked();
                return text;
            });
        }

        /// <summary>Signs in from the welcome screen, through the login form.</summary>
        public async Task SignIn(string email, string password)
        {
            await Until(() => Front is LoginMenuPage, "the welcome screen");
            await TapButton(Text("RegistrationButtonLogIn"));
            await Until(() => Front is LoginPage, "the login form");
            await Enter(Text("LoginPlaceholderEmail"), email);
            await Enter(Text("LoginPlaceholderPassword"), password);
            await TapButton(Text("LoginButtonEnterText"));
            // The sync that the login starts has ended before the next step.
            await Until(() => Front is HomePage && App.DataService.IsSyncCompleted, "the synced home page");
        }

        /// <summary>Taps the side menu's entry with that tag.</summary>
        public Task Menu(int tag) => OnUi(() =>
            ((MenuPageViewModel)((FlyoutPage)App.MainPage).Flyout.BindingContext).CommandMenuSelected.Execute(tag.ToString()));

        /// <summary>Types into the dialog's text box, then taps its button with that text.</summary>
        public async Task AnswerWith(string text, string button)
        {
            await Until(() => Dialog != null, "a dialog");
            await OnUi(() => Dialog.Descendants().OfType<Editor>().Single().Text = text);
            await Answer(button);
        }

        /// <summary>Taps an element that reacts through its tap gesture.</summary>
        public Task TapGesture(View view) => OnUi(() =>
        {
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().First();
            tap.Command.Execute(tap.CommandParameter);
        });

        /// <summary>
        /// Taps the toolbar's machine icon, picks the simulated machine from the scan and connects.
        /// </summary>
        public async Task ConnectMachine()
        {
            var root = (RootPage)App.MainPage;
            await Until(() => EvleDor.Droid.MainActivity.DeviceConnectPermission == Xamarin.Essentials.PermissionStatus.Granted, "the scan permission");
            await OnUi(() => root.ToolbarItems[0].Command.Execute(null));
            var scanner = ScannerViewModel.Instance;
            await Until(() => scanner.IsVisible && scanner.Devices.Count > 0, "the machine in the scan");
            await OnUi(() =>
            {
                scanner.ConfirmCommand.CanExecute(null);
                scanner.SelectedDevice = scanner.Devices.Single();
                scanner.ConfirmCommand.Execute(null);
            });
            try { await Until(() => scanner.IsConnected && ((RootPageViewModel)root.BindingContext).IsConnected, "the connected machine"); }
            catch (TimeoutException e) { throw new TimeoutException(e.Message + " state " + App.DeviceService.CurrentConnectionState + " machine " + Android.Bluetooth.SimulatedMachine.Current.IsConnected + " scanner " + scanner.IsConnected); }
        }

        /// <summary>Picks a value in the picker with that title, as the wheel would.</summary>
        public Task Pick(string title, string value) => OnUi(() =>
        {
            var picker = Front.Descendants().OfType<Picker>().First(p => p.Title == title && p.Items.Contains(value));
            picker.SelectedIndex = picker.Items.IndexOf(value);
        });

        /// <summary>The user leaves the app (home key) and comes back to it.</summary>
        public Task Leave() => OnUi(() => { activity.PerformPause(); activity.PerformStop(); });

        public Task Return() => OnUi(() => { activity.PerformStart(); activity.PerformResume(); });

        /// <summary>Opens the timer dialog of the control panel, sets the time and taps OK.</summary>
        public async Task<TimerControl> SetTimer(SolrerenControlViewModel panel, TimeSpan time)
        {
            await Tap(panel, "CommandTimer");
            var timer = await OnUi(() => Front.Descendants().OfType<TimerControl>().Single());
            await OnUi(() => timer.CurrentTime = time);
            await OnUi(() => timer.Descendants().OfType<Button>().Single(b => b.Text == Text("MessageButtonOK")).SendClicked());
            return timer;
        }

        /// <summary>Opens the recipe list from the menu, once synced, and taps the recipe.</summary>
        public async Task<RecipesViewModel> OpenRecipe(string id)
        {
            await Menu(2);
            await Until(() => Front is RecipesPage, "the recipes");
            var list = (RecipesViewModel)Front.BindingContext;
            await Until(() => list.Recipes?.Count == 4, "all recipes");
            await OnUi(() => list.SelectedRecipe = list.Recipes.Single(r => r.Id == id));
            await Until(() => Front is RecipeDetailsPage, "the recipe");
            return list;
        }

        /// <summary>The hardware back key.</summary>
        public Task<bool> Back() => OnUi(() => App.MainPage.SendBackButtonPressed());

        /// <summary>The addresses opened so far in the browser or mail app.</summary>
        public static string[] Opened() { lock (Forms.OpenedUris) return Forms.OpenedUris.Select(u => u.ToString()).ToArray(); }

        public async Task Stop()
        {
            await OnUi(() =>
            {
                activity.PerformPause();
                activity.PerformStop();
            });
            Assert.Empty(Ui.UncaughtExceptions);
        }
    }
}
