// Stand-in for Android's part in starting the app: finds the activity marked MainLauncher in the app, runs its
// lifecycle on the main-thread looper, prints each page (and dialog) that comes to the front with its title, and on
// end of input puts the app to sleep and stops.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.OS;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

var app = Assembly.Load("EvleDor");
var activityType = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
var looper = Looper.MainLooper;

static string Texts(Element element) => string.Join(" | ", element.Descendants().OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrWhiteSpace(t)));

void Print(Page page)
{
    if (page is PopupPage popup)
        Console.WriteLine($"dialog: {Texts(popup)}");
    else if (!(page is NavigationPage || page is FlyoutPage))
        Console.WriteLine($"page: {page.GetType().Name} \"{page.Title}\"");
}

var activity = await looper.InvokeAsync(() =>
{
    var created = (Activity)Activator.CreateInstance(activityType);
    created.PerformCreate(null);
    Xamarin.Forms.Application.Current.PageAppearing += (s, page) => Print(page);
    created.PerformStart();
    created.PerformResume();
    return created;
});

while (Console.ReadLine() != null)
{
}

await looper.InvokeAsync(() =>
{
    activity.PerformPause();
    activity.PerformStop();
});
Console.WriteLine("sleep");
