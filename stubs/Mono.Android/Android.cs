// Stand-in for Mono.Android's Android.Runtime, Android.Graphics, Android.OS, Android.Content, Android.App and
// Android.Locations namespaces: only the members the app names.
using System;
using System.Collections.Generic;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}

namespace Android.Graphics
{
    public class Typeface : Java.Lang.Object { }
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

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class Intent : Java.Lang.Object
    {
        public Intent(string action) { Action = action; }

        public string Action { get; }

        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public ActivityFlags Flags { get; private set; }

        public Intent PutExtra(string name, Android.OS.IParcelable value) { Extras[name] = value; return this; }

        public Intent PutExtra(string name, int value) { Extras[name] = value; return this; }

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
    }

    public class Context : Java.Lang.Object
    {
        public virtual string PackageName => "EvleDor";

        public virtual PM.PackageManager PackageManager => new PM.PackageManager();

        public virtual Java.Lang.Object GetSystemService(string name) => null;

        public virtual void StartActivity(Intent intent) { }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { MetaData = 128 }

    public class PackageInfo : Java.Lang.Object
    {
        public int VersionCode;
        public string VersionName;
    }

    public class PackageManager : Java.Lang.Object
    {
        public virtual PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionCode = 1, VersionName = "1.0" };
    }
}

namespace Android.App
{
    public class Activity : Android.Content.Context
    {
        public virtual void RunOnUiThread(Action action) => action();
    }

    public class Application : Android.Content.Context
    {
        public static Android.Content.Context Context { get; set; } = new Android.Content.Context();
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public virtual bool IsProviderEnabled(string provider) => true;
    }
}
