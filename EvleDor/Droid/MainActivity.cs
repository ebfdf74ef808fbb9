using System.Linq;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace EvleDor.Droid
{
    /// <summary>
    /// The activity that starts the app: it sets up Xamarin.Forms, asks for the permission a
    /// scan needs, registers the services the shared code asks DependencyService for, and loads
    /// the app.
    /// </summary>
    [Activity(Label = "EvleDor", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        const int DeviceConnectRequest = 1;

        /// <summary>
        /// The answer to the Bluetooth (API 31 and above) or location permission request, which a
        /// scan needs.
        /// </summary>
        public static PermissionStatus DeviceConnectPermission { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Forms.Init(this, savedInstanceState);
            CrossCurrentActivity.Current.Activity = this;

            RequestPermissions(Build.VERSION.SdkInt >= BuildVersionCodes.S
                ? new[] { Manifest.Permission.BluetoothScan, Manifest.Permission.BluetoothConnect }
                : new[] { Manifest.Permission.AccessFineLocation }, DeviceConnectRequest);

            DependencyService.Register<ILocalize, LocalizeDroid>();
            DependencyService.Register<ISQLite, SQLiteDroid>();
            DependencyService.Register<INotificationService, NotificationServiceDroid>();
            DependencyService.Register<IImageResizer, ImageResizerDroid>();
            DependencyService.Register<IVersion, VersionDroid>();
            DependencyService.Register<IDataService, ComeOutDataService>();
            DependencyService.Register<IDeviceService, DeviceAndroid>();
            DependencyService.Register<ISmartCookService, SmartCookService>();

            LoadApplication(new App());
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == DeviceConnectRequest)
                DeviceConnectPermission = grantResults.All(r => r == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;
        }
    }
}
