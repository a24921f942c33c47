// Stand-in for Android.Webkit (Mono.Android): a WebView that loads the URLs it is given and, when the user taps a
// link in its page (ClickLink), asks its WebViewClient first as Android does; its settings; and the cookie manager.
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Views;

namespace Android.Webkit
{
    public class WebView : ViewGroup
    {
        WebViewClient client;

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();

        // The URL of the page loaded.
        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => this.client = client;

        public void LoadUrl(string url) => Url = url;

        // The user taps a link to url in the page: the client may take it over; otherwise the page loads here.
        public void ClickLink(string url)
        {
            if (client?.ShouldOverrideUrlLoading(this, url) != true) LoadUrl(url);
        }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        // False: the WebView loads the URL itself.
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    public abstract class CookieManager : Java.Lang.Object
    {
        static bool fileSchemeCookies;
        // Held weakly: a web view that is gone takes its setting with it.
        readonly ConditionalWeakTable<WebView, object> thirdParty = new ConditionalWeakTable<WebView, object>();
        bool acceptCookie = true;

        public static CookieManager Instance { get; } = new DeviceCookieManager();

        public bool AcceptThirdPartyCookies(WebView webview) => thirdParty.TryGetValue(webview, out _);
        public void SetAcceptThirdPartyCookies(WebView webview, bool accept) { thirdParty.Remove(webview); if (accept) thirdParty.Add(webview, null); }
        public void SetAcceptCookie(bool accept) => acceptCookie = accept;
        public bool AcceptCookie() => acceptCookie;
        public static void SetAcceptFileSchemeCookies(bool accept) => fileSchemeCookies = accept;
        public static bool AllowFileSchemeCookies() => fileSchemeCookies;

        sealed class DeviceCookieManager : CookieManager { }
    }
}
