// Stand-in for Android.Content.Res.AssetManager (Mono.Android): read access to the app's bundled assets, which here
// are the files under <install dir>/Assets (Android.App.Application.InstallDir).
using System.IO;

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        readonly string root;

        internal AssetManager(string root) => this.root = root;

        // Opens the asset for reading; a missing asset throws (Java's FileNotFoundException, here .NET's).
        public Stream Open(string fileName) => File.OpenRead(Path.Combine(root, fileName));
    }
}
