// Stand-in for Xamarin.Forms.Platform.Android.Forms (Forms.Init): the Forms platform of this device. It serves Device.*
// on a main loop, registers [assembly: Dependency]/[assembly: ExportRenderer] types, enables shown pages, gives each
// element of a shown page that has an exported renderer its renderer (Platform.GetRenderer), and answers
// page alerts. The console is the device's screen: each page shown and each alert is written to it, and kept for tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class Forms
    {
        static readonly object subscriber = new object();
        static MainLoop loop;
        static Application app;
        // The elements enabled so far, held weakly: a page that left the screen goes with its view model, as on a device.
        static ConditionalWeakTable<Element, object> hooked = new ConditionalWeakTable<Element, object>();
        static readonly object hookedLock = new object();
        static List<Page> shown = new List<Page>();
        internal static readonly List<string> shownPages = new List<string>(), alerts = new List<string>(), openedUris = new List<string>();

        // Page type names in the order they came on screen, the page now on top, alerts/action sheets as printed
        // ("title: message [accept/cancel]") and the URIs handed to the system.
        public static IReadOnlyList<string> ShownPages => Snapshot(shownPages);
        public static Page CurrentPage => shown.LastOrDefault();
        public static IReadOnlyList<string> Alerts => Snapshot(alerts);
        public static IReadOnlyList<string> OpenedUris => Snapshot(openedUris);

        // The user's answer to an alert; unset, the user taps the cancel button (false). Action sheets are cancelled.
        public static Func<AlertArguments, bool> AlertResponder { get; set; }

        // The activity the app runs in, the context of the renderers.
        internal static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            loop?.Close();
            loop = new MainLoop();
            SynchronizationContext.SetSynchronizationContext(loop);
            lock (hookedLock) { hooked = new ConditionalWeakTable<Element, object>(); shown = new List<Page>(); app = null; }
            foreach (var list in new[] { shownPages, alerts, openedUris }) lock (list) list.Clear();
            var services = new PlatformServices(loop, activity?.GetType().Assembly);
            Device.PlatformServices = services;
            Ticker.SetDefault(services.CreateTicker());
            Device.Info = new ScreenInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            var register = typeof(DependencyService).GetMethods().Single(m => m.Name == "Register" && m.GetGenericArguments().Length == 1);
            foreach (var assembly in services.GetAssemblies())
                foreach (var data in assembly.GetCustomAttributesData().Where(d => d.AttributeType == typeof(DependencyAttribute)))
                    register.MakeGenericMethod((Type)data.ConstructorArguments[0].Value).Invoke(null, null);
            MessagingCenter.Unsubscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) => OnAlert(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) => OnActionSheet(a));
        }

        // Pumps the main loop on the calling thread, which becomes the main thread, until cancelled or the app quits.
        public static void RunMainLoop(CancellationToken cancellationToken) =>
            Loop.Run(() => false, Timeout.InfiniteTimeSpan, cancellationToken);

        // Pumps the main loop until done() holds (true) or the timeout passes (false).
        public static bool RunMainLoopUntil(Func<bool> done, TimeSpan timeout) =>
            Loop.Run(done, timeout, CancellationToken.None);

        static MainLoop Loop => loop ?? throw new InvalidOperationException("Call Forms.Init first.");

        internal static void Record(List<string> list, string line) { lock (list) list.Add(line); }

        static IReadOnlyList<string> Snapshot(List<string> list) { lock (list) return list.ToArray(); }

        static void OnAlert(AlertArguments a)
        {
            var line = $"{a.Title}: {a.Message} [{string.Join("/", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]";
            Record(alerts, line);
            Console.WriteLine($"[alert] {line}");
            var answer = AlertResponder?.Invoke(a) ?? false;
            loop.Post(_ => a.SetResult(answer), null);
        }

        static void OnActionSheet(ActionSheetArguments a)
        {
            var buttons = (a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null);
            var line = $"{a.Title}: [{string.Join("/", buttons)}]";
            Record(alerts, line);
            Console.WriteLine($"[alert] {line}");
            loop.Post(_ => a.SetResult(a.Cancel), null);
        }

        // Called by FormsAppCompatActivity.LoadApplication: from now on the app's pages are shown.
        internal static void Show(Application application)
        {
            app = application;
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Refresh(); };
            application.ModalPushed += (s, e) => Refresh();
            application.ModalPopped += (s, e) => Refresh();
            Refresh();
        }

        // Works out the pages on screen (top modal, else MainPage, down through navigation/flyout/tab containers),
        // enables them, sends Disappearing/Appearing as the screen changes and prints the new top page.
        static void Refresh()
        {
            var root = app?.MainPage;
            if (root == null) return;
            Enable(root);
            var modals = root.Navigation.ModalStack;
            var chain = new List<Page>();
            for (var page = modals.Count > 0 ? modals[modals.Count - 1] : root; page != null; page = Inner(page))
            {
                chain.Add(page);
                Enable(page);
                if (page is FlyoutPage flyout && flyout.Flyout != null) Enable(flyout.Flyout);
            }
            var old = shown;
            shown = chain;
            foreach (var page in old.AsEnumerable().Reverse().Where(p => !chain.Contains(p))) page.SendDisappearing();
            var top = chain[chain.Count - 1];
            if (old.LastOrDefault() != top)
            {
                Record(shownPages, top.GetType().Name);
                Console.WriteLine(string.IsNullOrEmpty(top.Title) ? $"[screen] {top.GetType().Name}" : $"[screen] {top.GetType().Name} ({top.Title})");
            }
            // A page that navigates in OnAppearing has already shown the next screen: stop there.
            foreach (var page in chain) if (shown == chain) page.SendAppearing();
        }

        static Page Inner(Page page) =>
            page is FlyoutPage flyout ? flyout.Detail : page is IPageContainer<Page> container ? container.CurrentPage : null;

        static void Enable(Element element)
        {
            lock (hookedLock)
            {
                if (hooked.TryGetValue(element, out _)) return;
                hooked.Add(element, null);
            }
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                var renderer = Platform.Create(visual, Context);
                if (renderer != null)
                {
                    Platform.SetRenderer(visual, renderer);
                    renderer.ViewGroup.DispatchAttachedToWindow();
                }
            }
            if (element is Page page)
            {
                page.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "Flyout" || e.PropertyName == "Master")
                        Refresh();
                };
            }
            // What is added to a page, or to a list's row, later is enabled with it. A list's rows are realized when the
            // list is next drawn, after the change that gave them.
            if (element is Page || element is Cell) element.DescendantAdded += (s, e) => Enable(e.Element);
            if (element is ListView list)
            {
                var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                void Draw() => Device.BeginInvokeOnMainThread(() => { foreach (var row in rows.ToArray()) Enable(row); });
                rows.CollectionChanged += (s, e) => Draw();
                Draw();
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToArray()) Enable(child);
        }
    }

    // The screen of a common phone: 1080 x 1920 pixels at 2.625 pixels a dp (the device's DisplayMetrics).
    sealed class ScreenInfo : DeviceInfo
    {
        static global::Android.Util.DisplayMetrics Metrics => global::Android.App.Application.Context.Resources.DisplayMetrics;
        public override Size PixelScreenSize => new Size(Metrics.WidthPixels, Metrics.HeightPixels);
        public override Size ScaledScreenSize => new Size(Metrics.WidthPixels / ScalingFactor, Metrics.HeightPixels / ScalingFactor);
        public override double ScalingFactor => Metrics.Density;
    }
}
