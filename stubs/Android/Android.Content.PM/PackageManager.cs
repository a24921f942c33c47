// Stand-in for Android.Content.PM.PackageManager / PackageInfo (Mono.Android): what the device knows of the installed
// app, read from its AndroidManifest.xml in the install dir (Android.App.Application.InstallDir).
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.Content.PM
{
    // The details asked for besides the basic ones; callers here pass 0 (none).
    [Flags]
    public enum PackageInfoFlags { }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public abstract class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var info = Installed(Android.App.Application.InstallDir);
            if (info.PackageName != packageName) throw new NameNotFoundException(packageName);
            return info;
        }

        // The manifest's package, android:versionName and android:versionCode.
        internal static PackageInfo Installed(string installDir)
        {
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(Path.Combine(installDir, "AndroidManifest.xml")).Root;
            return new PackageInfo
            {
                PackageName = (string)manifest.Attribute("package"),
                VersionName = (string)manifest.Attribute(android + "versionName"),
                VersionCode = (int?)manifest.Attribute(android + "versionCode") ?? 0,
            };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    sealed class DevicePackageManager : PackageManager { }
}
