// Stand-in for Plugin.CurrentActivity: holds the activity that the app's MainActivity sets at start.
using System;
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        static readonly Lazy<ICurrentActivity> current = new Lazy<ICurrentActivity>(() => new CurrentActivityHolder());

        public static ICurrentActivity Current => current.Value;
    }

    class CurrentActivityHolder : ICurrentActivity
    {
        public Activity Activity { get; set; }
    }
}
