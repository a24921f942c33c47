/*
 * Reports the installed app's version by reading the package info for the app's own package.
 */
using BRINOFEN.Base.Models.Interfaces;

namespace BrivoLin.Droid.Helpers
{
    public class AppVersionProvider : IAppVersionProvider
    {
        public string AppVersion
        {
            get
            {
                var context = global::Android.App.Application.Context;
                var packageInfo = context.PackageManager.GetPackageInfo(context.PackageName, 0);
                // Version name and code are joined with a dot: name 2.1 and code 14 give 2.1.14.
                return packageInfo.VersionName + "." + packageInfo.VersionCode;
            }
        }
    }
}
