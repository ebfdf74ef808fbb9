using Android.App;
using Xamarin.Essentials;

namespace EvleDor.Droid
{
    /// <summary>
    /// The activity that starts the app.
    /// </summary>
    public class MainActivity : Activity
    {
        /// <summary>
        /// The answer to the Bluetooth (API 31 and above) or location permission request, which a
        /// scan needs.
        /// </summary>
        public static PermissionStatus DeviceConnectPermission { get; set; }
    }
}
