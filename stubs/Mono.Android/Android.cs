// Stand-in for Mono.Android's Android.Runtime, Android.OS, Android.Content, Android.App and Android.Locations
// namespaces: the members the app names, behaving as Android does for an app that runs alone on the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.OS;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// Does nothing here; in Xamarin.Android it sets the resource ids of referenced libraries
        /// to the app's values.
        /// </summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { Lollipop = 21, M = 23, S = 31 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level this device reports; a test may set another.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.S;
        }
    }

    public interface IParcelable { }

    public sealed class ParcelUuid : Java.Lang.Object, IParcelable
    {
        public Java.Util.UUID Uuid { get; private set; }

        public static ParcelUuid FromString(string uuid) => new ParcelUuid { Uuid = Java.Util.UUID.FromString(uuid) };
    }

    public class Bundle : Java.Lang.Object { }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action) { Action = action; }

        public string Action { get; }

        // Only the pairing request, which the app never sends, carries extras or flags; nothing reads them.
        public Intent PutExtra(string name, IParcelable value) => this;

        public Intent PutExtra(string name, int value) => this;

        public Intent SetFlags(ActivityFlags flags) => this;
    }

    /// <summary>
    /// The app's context. Its package is the one in the AndroidManifest.xml that the app carries.
    /// </summary>
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public virtual string PackageName => PM.PackageManager.Manifest?.Attribute("package")?.Value;

        public virtual PM.PackageManager PackageManager { get; } = new PM.PackageManager();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case "bluetooth": return Bluetooth.SimulatedMachine.Current.Manager;
                case "location": return Locations.LocationManager.Instance;
                case NotificationService: return App.NotificationManager.Instance;
                default: return null;
            }
        }

        /// <summary>
        /// Every intent other than the request to switch Bluetooth on is ignored here, where
        /// Android would start the matching activity or throw ActivityNotFoundException.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            // The user accepts the request to switch Bluetooth on.
            if (intent.Action == Bluetooth.BluetoothAdapter.ActionRequestEnable)
                Bluetooth.SimulatedMachine.Current.AdapterState = Bluetooth.State.On;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum PackageInfoFlags { MetaData = 128 }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode;
        public string VersionName;
    }

    public class PackageManager : Java.Lang.Object
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        /// <summary>
        /// The AndroidManifest.xml embedded in a loaded assembly, as the installed package's.
        /// </summary>
        internal static XElement Manifest
        {
            get
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                {
                    using (var stream = assembly.GetManifestResourceStream("AndroidManifest.xml"))
                        if (stream != null)
                            return XElement.Load(stream);
                }
                return null;
            }
        }

        public class NameNotFoundException : Exception { }

        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = Manifest;
            if (manifest == null || manifest.Attribute("package")?.Value != packageName)
                throw new NameNotFoundException();
            return new PackageInfo
            {
                VersionCode = int.Parse(manifest.Attribute(android + "versionCode")?.Value ?? "0"),
                VersionName = manifest.Attribute(android + "versionName")?.Value
            };
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
    }

    /// <summary>
    /// An activity. The system (the launcher, or a test) drives its lifecycle through the
    /// Perform methods, on the main thread.
    /// </summary>
    public class Activity : Android.Content.Context
    {
        /// <summary>What the user answers to a permission request; a test may set Denied.</summary>
        public static Android.Content.PM.Permission PermissionAnswer { get; set; } = Android.Content.PM.Permission.Granted;

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }

        public virtual void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // No dialog is shown here: every requested permission gets the same PermissionAnswer,
            // and the result is posted to the main looper, whereas Android asks the user and
            // answers each permission on its own.
            var answers = permissions.Select(p => PermissionAnswer).ToArray();
            Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, answers));
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }
    }

    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    /// <summary>
    /// The notifications posted by the app, as the status bar would show them.
    /// </summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static NotificationManager Instance { get; } = new NotificationManager();

        readonly Dictionary<int, Notification> posted = new Dictionary<int, Notification>();

        public IReadOnlyList<Notification> Posted
        {
            get { lock (posted) return posted.Values.ToList(); }
        }

        /// <summary>
        /// Always true here; on Android it is false when the user has turned off the app's
        /// notifications.
        /// </summary>
        public bool AreNotificationsEnabled() => true;

        public void Notify(int id, Notification notification)
        {
            lock (posted) posted[id] = notification;
        }

        public void CancelAll()
        {
            lock (posted) posted.Clear();
        }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string SubText { get; private set; }
        public string Text { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Android.Content.Context context) { }

            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetSubText(string text) { notification.SubText = text; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// Ignored here; on Android it makes a tap on the notification remove it.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) { return this; }
            public Notification Build() => notification;
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Alarm = 4 }

    public class Ringtone : Java.Lang.Object
    {
        public bool IsPlaying { get; private set; }
        public void Play() => IsPlaying = true;
        public void Stop() => IsPlaying = false;
    }

    public static class RingtoneManager
    {
        static readonly Ringtone alarm = new Ringtone();

        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => new Android.Net.Uri("content://settings/system/alarm_alert");

        /// <summary>
        /// The uri is ignored and the one shared Ringtone is given each time, so IsPlaying is
        /// shared by all callers; Android builds a Ringtone for the uri.
        /// </summary>
        public static Ringtone GetRingtone(Android.Content.Context context, Android.Net.Uri uri) => alarm;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        public Uri(string text) { this.text = text; }

        public override string ToString() => text;
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        internal static LocationManager Instance { get; } = new LocationManager();

        /// <summary>
        /// True for any provider here; Android reports whether the user has that provider switched
        /// on.
        /// </summary>
        public virtual bool IsProviderEnabled(string provider) => true;
    }
}
