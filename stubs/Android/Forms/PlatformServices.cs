// Stand-in for Xamarin.Forms.Platform.Android's AndroidPlatformServices, AndroidTicker and ResourcesProvider: what
// Device.* and animations need from the platform, served on the main loop of this process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    sealed class PlatformServices : IPlatformServices
    {
        static readonly HttpClient http = new HttpClient();
        readonly Assembly appAssembly;

        public PlatformServices(MainLoop loop, Assembly appAssembly) { Loop = loop; this.appAssembly = appAssembly; }

        public MainLoop Loop { get; }
        public bool IsInvokeRequired => !Loop.OnMainThread;
        public string RuntimePlatform => Device.Android;
        /// <summary>
        /// Always light, whereas Xamarin.Forms reads the device's night mode from its
        /// configuration.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Loop.Post(_ => action(), null);

        public Ticker CreateTicker() => new LoopTicker(Loop);

        public Assembly[] GetAssemblies()
        {
            var all = AppDomain.CurrentDomain.GetAssemblies().ToList();
            if (appAssembly != null && !all.Contains(appAssembly)) all.Add(appAssembly);
            foreach (var name in appAssembly?.GetReferencedAssemblies() ?? new AssemblyName[0])
                if (!all.Any(a => AssemblyName.ReferenceMatchesDefinition(name, a.GetName())))
                    try { all.Add(Assembly.Load(name)); } catch (IOException) { }
            return all.Where(a => !a.IsDynamic).ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        // Android's text sizes in dp (14sp body text).
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Records and prints the URI instead of starting an activity to view it, as Xamarin.Forms
        /// does on Android.
        /// </summary>
        public void OpenUriAction(Uri uri) { Forms.Record(Forms.openedUris, uri.ToString()); Console.WriteLine($"[open] {uri}"); }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStore();

        public void QuitApplication() { Console.WriteLine("[quit]"); Loop.Quit(); }

        /// <summary>
        /// A fixed size, capped at 100 by 40, for any view, whereas Xamarin.Forms measures the
        /// view's native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));

        // Repeats on the main loop while the callback returns true, as a posted Handler callback does.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ =>
            {
                if (Loop.IsClosed) { timer.Dispose(); return; }
                Loop.Post(__ => { if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan); else timer.Dispose(); }, null);
            });
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }
    }

    // Drives animations at about 60 frames a second while any runs.
    sealed class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;
        int pending;

        public LoopTicker(MainLoop loop) => this.loop = loop;

        protected override void EnableTimer() =>
            timer = timer ?? new Timer(_ =>
            {
                if (loop.IsClosed) DisableTimer();
                else if (Interlocked.Exchange(ref pending, 1) == 0)
                    loop.Post(__ => { pending = 0; SendSignals(-1); }, null);
            }, null, 16, 16);

        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    // The device's system styles: none here, an empty dictionary.
    sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // The app's isolated storage, a folder in the app's local data.
    sealed class FolderStore : IIsolatedStorageFile
    {
        static string Root
        {
            get
            {
                var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var root = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "IsolatedStorage");
                Directory.CreateDirectory(root);
                return root;
            }
        }

        static string Full(string path) => Path.Combine(Root, path);

        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(Full(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) =>
            Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }
}
