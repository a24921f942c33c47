// Stand-in for Prism.Navigation's PageNavigationService and INavigationServiceExtensions (Prism.Forms) and
// Prism.Plugin.Popups' PopupExtensions: navigation by registered name and by URI over Xamarin.Forms pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Mvvm;
using Prism.Unity;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// Bound to one page (the one whose view model asked for it), or to the application when it has none.
    /// "/A/B?x=1" replaces MainPage with A holding B (a flyout's Detail, a navigation page's pushed page, else a modal);
    /// "A/B" goes on from the bound page: pushed on its NavigationPage, else modal. Each segment gets its own query
    /// plus the given parameters. Pages deriving from Rg.Plugins.Popup's PopupPage open as popups above everything.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        static readonly ConditionalWeakTable<Page, string> Names = new ConditionalWeakTable<Page, string>();
        static readonly ConditionalWeakTable<Page, Page> PopupHosts = new ConditionalWeakTable<Page, Page>();
        static readonly ConditionalWeakTable<object, object> Initialized = new ConditionalWeakTable<object, object>();
        readonly Page _page;

        public PageNavigationService() { }

        internal PageNavigationService(Page page) => _page = page;

        static PrismApplication App => (PrismApplication)Application.Current;

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null, null, true);

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters) => NavigateAsync(name, parameters, null, true);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters, bool? useModalNavigation, bool animated)
        {
            try
            {
                var app = App;
                parameters = parameters ?? new NavigationParameters();
                var segments = UriParsingHelper.GetUriSegments(name);
                if (segments.Count == 0) throw new ArgumentException($"No page in navigation URI '{name}'.", nameof(name));
                var absolute = name.StartsWith("/") || app.MainPage == null;
                var left = absolute ? CurrentPage() : _page ?? CurrentPage();
                var parent = left;
                if (left != null && PopupHosts.TryGetValue(left, out var host))
                {
                    // From a popup the next page goes where the popup was opened; a closed popup is no longer left.
                    parent = host;
                    if (!app.Popups.Contains(left)) left = Descend(host);
                }
                var created = new List<(Page page, INavigationParameters parameters)>();
                var shown = !absolute;
                foreach (var segment in segments)
                {
                    var segmentParameters = UriParsingHelper.GetSegmentParameters(segment, parameters);
                    var page = CreatePage(app, UriParsingHelper.GetSegmentName(segment), segmentParameters);
                    if (created.Count > 0 || !absolute)
                    {
                        // A page above a content page is modal, so the new root has to be on screen first.
                        if (!shown && !(parent is FlyoutPage || parent is NavigationPage)) { await SetMainPage(app, created[0].page); shown = true; }
                        await Show(app, parent, page, created.Count == 0 ? useModalNavigation : null, animated);
                    }
                    created.Add((page, segmentParameters));
                    parent = page;
                }
                if (!shown) await SetMainPage(app, created[0].page);
                if (left != null) Invoke<INavigationAware>(left, a => a.OnNavigatedFrom(parameters));
                // A page inside a later segment's page (a flyout's Detail, a pushed page) hears only its own segment.
                var claimed = new List<object>();
                var arrivals = new List<(List<INavigationAware> targets, INavigationParameters parameters)>();
                for (var i = created.Count - 1; i >= 0; i--)
                {
                    var targets = Targets<INavigationAware>(created[i].page).Where(t => !claimed.Contains(t)).ToList();
                    claimed.AddRange(targets);
                    arrivals.Insert(0, (targets, created[i].parameters));
                }
                foreach (var (targets, segmentParameters) in arrivals) foreach (var a in targets) a.OnNavigatedTo(segmentParameters);
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                // Prism hands the failure back in the result; it is also printed, as a device's log would show it.
                Console.WriteLine($"[navigation] {name} failed: {ex}");
                return new NavigationResult { Exception = ex };
            }
        }

        public Task<INavigationResult> GoBackAsync() => GoBackAsync(null);

        /// <summary>Pops the bound page (or the page on top) from its NavigationPage, else closes it if it is modal.</summary>
        public async Task<INavigationResult> GoBackAsync(INavigationParameters parameters)
        {
            try
            {
                var app = App;
                parameters = parameters ?? new NavigationParameters();
                var page = Descend(_page) ?? CurrentPage();
                var navigationPage = page?.Parent as NavigationPage;
                var modals = app.MainPage.Navigation.ModalStack;
                if (navigationPage != null && navigationPage.Navigation.NavigationStack.Count > 1)
                    await navigationPage.PopAsync(true);
                else if (modals.Count > 0 && modals[modals.Count - 1] == (navigationPage ?? page))
                {
                    await app.MainPage.Navigation.PopModalAsync(true);
                    app.Popups.Remove(page);
                }
                else
                    throw new InvalidOperationException($"There is no page to go back to from {page?.GetType().Name}.");
                Invoke<INavigationAware>(page, a => a.OnNavigatedFrom(parameters));
                Invoke<INavigationAware>(CurrentPage(), a => a.OnNavigatedTo(parameters));
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
        }

        /// <summary>Creates the page through the container, gives it its view model unless its XAML did, initializes it.</summary>
        static Page CreatePage(PrismApplication app, string name, INavigationParameters parameters)
        {
            if (!app.ContainerExtension.Pages.TryGetValue(name, out var viewType))
                throw new KeyNotFoundException($"No page is registered for navigation as '{name}'.");
            var page = (Page)app.ContainerExtension.Resolve(viewType);
            Names.Add(page, name);
            if (page.BindingContext == null && !page.IsSet(ViewModelLocator.AutowireViewModelProperty)) ViewModelLocator.Autowire(page);
            Invoke<IInitialize>(page, i =>
            {
                if (Initialized.TryGetValue(i, out _)) return;
                Initialized.Add(i, null);
                i.Initialize(parameters);
            });
            return page;
        }

        static async Task Show(PrismApplication app, Page parent, Page page, bool? useModalNavigation, bool animated)
        {
            if (IsPopup(page))
            {
                PopupHosts.Add(page, parent);
                app.Popups.Add(page);
                await app.MainPage.Navigation.PushModalAsync(page, animated);
            }
            else if (useModalNavigation == true) await app.MainPage.Navigation.PushModalAsync(page, animated);
            else if (parent is NavigationPage navigationPage) await navigationPage.PushAsync(page, animated);
            else if (parent is FlyoutPage flyout) { flyout.Detail = page; flyout.IsPresented = false; }
            else if (parent?.Parent is NavigationPage parentNavigation) await parentNavigation.PushAsync(page, animated);
            else await app.MainPage.Navigation.PushModalAsync(page, animated);
        }

        static bool IsPopup(Page page)
        {
            for (var type = page.GetType(); type != null; type = type.BaseType) if (type.Name == "PopupPage") return true;
            return false;
        }

        /// <summary>Closes the modal pages and popups of the old MainPage, then shows the new one.</summary>
        static async Task SetMainPage(PrismApplication app, Page page)
        {
            while (app.MainPage != null && app.MainPage.Navigation.ModalStack.Count > 0) await app.MainPage.Navigation.PopModalAsync(false);
            app.Popups.Clear();
            app.MainPage = page;
        }

        /// <summary>The page the user sees: the top modal page or MainPage, down through flyout Detail and NavigationPage.</summary>
        internal static Page CurrentPage()
        {
            var main = Application.Current.MainPage;
            var modals = main?.Navigation.ModalStack;
            return Descend(modals?.Count > 0 ? modals[modals.Count - 1] : main);
        }

        static Page Descend(Page page) =>
            page is FlyoutPage flyout && flyout.Detail != null ? Descend(flyout.Detail)
            : page is NavigationPage navigation && navigation.CurrentPage != null ? Descend(navigation.CurrentPage)
            : page;

        /// <summary>Runs the action on the page and its view model, and on those of a flyout's pages or a NavigationPage's page.</summary>
        static void Invoke<T>(Page page, Action<T> action) where T : class
        {
            foreach (var target in Targets<T>(page)) action(target);
        }

        static List<T> Targets<T>(Page page) where T : class
        {
            var targets = new List<T>();
            void Collect(Page p)
            {
                if (p == null) return;
                foreach (var target in new[] { p as T, p.BindingContext as T })
                    if (target != null && !targets.Contains(target)) targets.Add(target);
                if (p is FlyoutPage flyout) { Collect(flyout.Flyout); Collect(flyout.Detail); }
                if (p is NavigationPage navigation) Collect(navigation.CurrentPage);
            }
            Collect(page);
            return targets;
        }

        /// <summary>"/Main/Detail/Pushed/Modal?useModalNavigation=true/..." for what is on screen now.</summary>
        internal static string GetNavigationUriPath()
        {
            var path = new StringBuilder();
            void Append(Page page, bool modal)
            {
                if (page == null) return;
                var name = Names.TryGetValue(page, out var n) ? n : App.ContainerExtension.NameOf(page.GetType());
                path.Append('/').Append(name).Append(modal ? "?useModalNavigation=true" : "");
                if (page is FlyoutPage flyout) Append(flyout.Detail, false);
                else if (page is NavigationPage navigation) foreach (var child in navigation.Navigation.NavigationStack) Append(child, false);
            }
            var main = Application.Current.MainPage;
            Append(main, false);
            if (main != null) foreach (var modal in main.Navigation.ModalStack) Append(modal, true);
            return path.ToString();
        }

        /// <summary>Closes the open popups, newest first; the page they were opened from is navigated to again.</summary>
        internal static async Task<INavigationResult> ClearPopupStackAsync(INavigationParameters parameters, bool animated)
        {
            try
            {
                var app = App;
                parameters = parameters ?? new NavigationParameters();
                var popups = app.Popups.ToList();
                if (popups.Count == 0) return new NavigationResult { Success = true };
                PopupHosts.TryGetValue(popups[0], out var host);
                for (var i = popups.Count - 1; i >= 0; i--)
                {
                    var modals = app.MainPage.Navigation.ModalStack;
                    if (modals.Count > 0 && modals[modals.Count - 1] == popups[i]) await app.MainPage.Navigation.PopModalAsync(animated);
                    app.Popups.Remove(popups[i]);
                    Invoke<INavigationAware>(popups[i], a => a.OnNavigatedFrom(parameters));
                }
                var current = CurrentPage();
                if (current == Descend(host)) Invoke<INavigationAware>(current, a => a.OnNavigatedTo(parameters));
                return new NavigationResult { Success = true };
            }
            catch (Exception ex)
            {
                return new NavigationResult { Exception = ex };
            }
        }
    }

    public static class INavigationServiceExtensions
    {
        /// <summary>The path of the pages on screen, e.g. "/MXMasterDetailPage/BaseNavigationPage/MasterCarousel".</summary>
        public static string GetNavigationUriPath(this INavigationService navigationService) => PageNavigationService.GetNavigationUriPath();
    }

    public static class PopupExtensions
    {
        public static Task<INavigationResult> ClearPopupStackAsync(this INavigationService navigationService, INavigationParameters parameters = null, bool animated = true) =>
            PageNavigationService.ClearPopupStackAsync(parameters, animated);

        public static Task<INavigationResult> ClearPopupStackAsync(this INavigationService navigationService, string key, object param, bool animated = true) =>
            PageNavigationService.ClearPopupStackAsync(new NavigationParameters { { key, param } }, animated);
    }
}
