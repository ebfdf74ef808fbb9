/*
 * Drives the control panel's kitchen timer and the products screen. The timer test runs countdowns
 * without a machine and checks several things: the dial stops turning while hidden but the
 * countdown goes on; a quick pause and resume leaves a single countdown; a stop finishes nothing;
 * a finished timer rings and shows a dialog; and in the background a notification is posted only
 * while notifications are on in settings. The product test marks a product as owned, checks that
 * the backend keeps it, and checks that an update failing offline leaves the product unchanged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using EvleDor.Helpers;
using Xunit;
using static EvleDor.Tests.RunningApp;

namespace EvleDor.Tests
{
    public class TimerProductTests
    {
        /// <summary>
        /// Read again on each use, so every check sees the notifications posted so far.
        /// </summary>
        static NotificationManager Notifications => (NotificationManager)Application.Context.GetSystemService("notification");

        [Fact]
        public async Task KitchenTimerWithoutAMachineNotifiesInTheBackgroundUnlessSwitchedOff()
        {
            Backend.Register("timer@example.org", "secret1");
            var app = await RunningApp.Start();
            await app.SignIn("timer@example.org", "secret1");
            await app.Menu(1);
            await app.Until(() => app.Front is MySolrerenPage, "the control panel");
            var panel = (SolrerenControlViewModel)app.Front.BindingContext;

            // Sets the duration on the panel, starts the timer and waits until the service reports
            // timer mode; every countdown below is started this way.
            async Task StartTimer(int seconds)
            {
                await app.SetTimer(panel, TimeSpan.FromSeconds(seconds));
                await app.Tap(panel, "CommandBeginResumePause");
                await app.Until(() => app.App.SmartCookService.Status == MachineStatus.TimerMode, "the running timer");
            }

            await StartTimer(30);
            var dial = await app.OnUi(() => (Xamarin.Forms.Image)app.Front.Descendants().OfType<SolrerenControl>().Single().FindByName("imgDialer"));
            await app.Until(() => dial.Rotation != 0, "the dial turning");
            await app.Menu(0);
            // Leaving the panel must stop the dial's rotate animation, and the test checks this
            // before it reads the angle.
            await app.Until(() => app.Front is HomePage && !Xamarin.Forms.AnimationExtensions.AnimationIsRunning(dial, "RotateTo"), "the hidden dial stopped");
            // The angle and the remaining time are read together on the UI thread, so both belong
            // to the same moment.
            var (rotation, left) = await app.OnUi(() => (dial.Rotation, app.App.SmartCookService.Timer));
            await app.Until(() => app.App.SmartCookService.Timer <= left - TimeSpan.FromSeconds(2), "2 s counted down");
            // The countdown went on for two seconds while the dial's angle did not move.
            Assert.Equal(rotation, await app.OnUi(() => dial.Rotation));
            await app.Menu(1);
            await app.Until(() => app.Front is MySolrerenPage && dial.Rotation != rotation, "the dial turning again");
            // Pause, then resume at once.
            await app.Tap(panel, "CommandBeginResumePause");
            await app.Tap(panel, "CommandBeginResumePause");
            await app.Until(() => app.App.SmartCookService.Status == MachineStatus.TimerMode, "the timer resumed at once");
            var watch = System.Diagnostics.Stopwatch.StartNew();
            var resumed = await app.OnUi(() => app.App.SmartCookService.Timer);
            await app.Until(() => app.App.SmartCookService.Timer <= resumed - TimeSpan.FromSeconds(4), "4 s counted down");
            // Four seconds of countdown taking more than 2.5 s of real time shows that one
            // countdown is running; two running together would take about 2 s.
            Assert.True(watch.ElapsedMilliseconds > 2500, "one countdown after the quick resume");
            await app.Tap(panel, "CommandStopReset");
            // Stopping asks for confirmation, which is answered yes.
            await app.Answer(Text("MessageButtonYes"));

            // A tick due after the countdown's pending one: the stop finished nothing.
            var ticked = new TaskCompletionSource();
            await app.OnUi(() => Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () => { ticked.SetResult(); return false; }));
            await ticked.Task;
            // The alarm sound, checked below for whether it is playing.
            var alarm = Android.Media.RingtoneManager.GetRingtone(Application.Context, null);
            Assert.False(await app.OnUi(() => app.Dialog != null || alarm.IsPlaying));
            await StartTimer(1);
            // When a one-second timer finishes, the alarm rings and the time-done dialog shows at
            // the same time.
            await app.Until(() => app.Dialog != null && alarm.IsPlaying, "the alarm with the time-done dialog");
            Assert.Contains(Text("MessageTimeDone"), await app.Answer(Text("MessageButtonOK")));
            // Dismissing the dialog silences the alarm.
            await app.Until(() => !alarm.IsPlaying, "the alarm stopped");

            await StartTimer(2);
            // With the app in the background, the finished timer posts a notification with the
            // local notification text.
            await app.Leave();
            await app.Until(() => Notifications.Posted.Any(n => n.Text == Text("MessageLocalNotificationText")), "the timer's notification");
            await app.Return();
            Assert.Contains(Text("MessageTimeDone"), await app.Answer(Text("MessageButtonOK")));
            // Returning to the app shows the dialog and clears the posted notification.
            Assert.Empty(Notifications.Posted);

            await app.Menu(5);
            await app.Until(() => app.Front is SettingsPage, "the settings");
            // The settings page has a single switch, and turning it off disables notifications.
            await app.OnUi(() => app.Front.Descendants().OfType<Xamarin.Forms.Switch>().Single().IsToggled = false);
            Assert.False(Settings.Current.EnableNotifications);
            await app.Menu(1);
            await app.Until(() => app.Front is MySolrerenPage, "the control panel again");
            await StartTimer(1);
            await app.Leave();
            // 1.5 s is longer than the one-second timer, so a notification would have been posted
            // by now.
            await Task.Delay(1500);
            Assert.Empty(Notifications.Posted);
            await app.Return();
            await app.Stop();
        }

        [Fact]
        public async Task RegisterAProductIOwnAndOpenItsPage()
        {
            Backend.Register("owner@example.org", "secret1");
            var app = await RunningApp.Start();
            await app.SignIn("owner@example.org", "secret1");
            await app.Menu(3);
            await app.Until(() => app.Front is MyProductsPage, "my products");
            var products = (MyProductsViewModel)app.Front.BindingContext;
            await app.Until(() => products.Products?.Count == 2, "the products");
            // The new account owns neither product at first.
            Assert.DoesNotContain(products.Products, p => p.UserHasProduct);

            await app.OnUi(() => products.SelectedProduct = products.Products.Single(p => p.Slug == "robot-cuiseur"));
            await app.Until(() => app.Front is ProductDetailsPage, "the product");
            var product = (ProductDetailsViewModel)app.Front.BindingContext;
            // Ownership, serial number and purchase date are set on the view model before the
            // update sends them.
            await app.OnUi(() =>
            {
                product.HasProduct = true;
                product.SerialNumber = "SN-42";
                product.Purchased = new DateTime(2026, 3, 1);
            });
            await app.Tap(product, "CommandUpdate");
            await app.Until(() => !product.IsBusy, "the update");
            await app.Tap(product, "CommandMoreInfo");
            Assert.Contains("https://www.smartkitchen.example/robot-cuiseur", Opened());

            Assert.True(await app.Back());
            await app.Until(() => app.Front is MyProductsPage && products.Products?.Count == 2, "my products again");
            var owned = products.Products.Single(p => p.UserHasProduct);
            // The purchase date comes back as a short date string in the current culture's format.
            Assert.Equal(("robot-cuiseur", "SN-42", new DateTime(2026, 3, 1).ToString("d")), (owned.Slug, owned.Machine_SN, owned.PurchaseDate));
            // A forced sync reloads the products from the backend, so the owned entry still being
            // there after it shows that the backend kept the update.
            await app.OnUi(() => app.App.DataService.SyncDB(true));
            await app.Until(() => products.Products?.SingleOrDefault(p => p.UserHasProduct)?.Machine_SN == "SN-42", "the product kept by the backend");

            // An update the backend never gets leaves the product as it was.
            await app.OnUi(() => products.SelectedProduct = products.Products.Single(p => p.UserHasProduct));
            await app.Until(() => app.Front is ProductDetailsPage, "the product again");
            product = (ProductDetailsViewModel)app.Front.BindingContext;
            await app.OnUi(() => product.SerialNumber = "SN-43");
            Backend.Stop();
            await app.Tap(product, "CommandUpdate");
            // With the backend stopped, the update reports that the app is offline.
            Assert.Contains(Text("MessageOfflineText"), await app.Answer(Text("MessageButtonOK")));
            await app.Until(() => !product.IsBusy, "the failed update");
            // The view model's product keeps the serial number saved earlier, not the one that was
            // just entered.
            Assert.Equal("SN-42", product.Product.Machine_SN);
            // The update command can be run again after the failure.
            Assert.True(await app.OnUi(() => product.CommandUpdate.CanExecute(null)));
            await app.Stop();
        }
    }
}
