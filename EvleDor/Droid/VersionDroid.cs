/*
 * Reports the app's version name and build number from package info read once when the object is
 * created.
 */
using System;
using Android.App;
using Android.Content.PM;
using PM = Android.Content.PM.PackageManager;

namespace EvleDor.Droid
{

    public class VersionDroid : IVersion
    {
        PackageInfo pi;

        public VersionDroid()
        {
            // Any failure is swallowed and leaves pi null, so both properties then return an empty
            // string.
            try
            {
                pi = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, PackageInfoFlags.MetaData);
            }catch
            {}
        }

        public string Build
        {
            get
            {
                if (pi != null)
                    return pi.VersionCode.ToString();

                return string.Empty;
            }
        }
        public string Version
        {
            get
            {
                if(pi != null)
                return pi.VersionName;

                return string.Empty;
            }
        }
}
}
