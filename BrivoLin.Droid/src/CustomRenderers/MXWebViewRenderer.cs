/*
 * Renders MXWebView. On attach it can install a client that intercepts certain links, then turns
 * on cookies (including third-party and file-scheme cookies), JavaScript and DOM storage. On every
 * element property change it re-subscribes the touch and scroll handlers. The touch handler
 * records where a gesture starts and logs movement without consuming the event. The client keeps
 * only a weak reference to the renderer. URLs containing any configured special substring are
 * forwarded to the element and are not loaded.
 */
using System.ComponentModel;
using System.Linq;
using System.Net;
using Android.Content;
using Android.Webkit;
using Android.Views;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Infrastructure;
using BrivoLin.Droid.CustomRenderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MXWebView), typeof(MXWebViewRenderer))]
namespace BrivoLin.Droid.CustomRenderers
{
    public class MXWebViewRenderer : WebViewRenderer
    {
        private static CookieContainer _cookieContainer = new CookieContainer();
        private int oldScroll;
        private static CookieManager _cookieManager = CookieManager.Instance;
        WebView _webView;
        MXWebView _mxWebView;

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)

        {
            base.OnElementChanged(e);

            _mxWebView = (MXWebView)Element;        

            if (e.NewElement != null)
            {
                // The client is installed only if OverrideUrls is true at attach time. Later
                // changes to the flag are not observed here.
                if (_mxWebView.OverrideUrls)
                {
                    Control.SetWebViewClient(new Client(this));
                }

                // Third-party cookie acceptance is set per WebView instance. Accepting cookies and
                // file-scheme cookies goes through the CookieManager singleton and static methods,
                // so it applies process-wide.
                var cookieManager = CookieManager.Instance;
                cookieManager.AcceptThirdPartyCookies(Control);
                cookieManager.SetAcceptThirdPartyCookies(Control, true);

                cookieManager.SetAcceptCookie(true);
                cookieManager.AcceptCookie();

                CookieManager.SetAcceptFileSchemeCookies(true);
                CookieManager.AllowFileSchemeCookies();

                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.DomStorageEnabled = true;
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null)
            {                
                // Removing before adding keeps exactly one subscription, even though this runs on
                // every property change.
                Control.Touch -= ExtendedWebViewRenderer_Touch;
                Control.Touch += ExtendedWebViewRenderer_Touch;
                Control.ScrollChange -= Control_ScrollChange;
                Control.ScrollChange += Control_ScrollChange;
                System.Console.WriteLine("CHANGING SOURCE: "+ e.PropertyName);
            }
        }

        /// <summary>
        /// Called by Client to pass an intercepted URL on to the Forms element.
        /// </summary>
        public void SendLinkClicked(string url) {
            _mxWebView.SendLinkClicked(url);
        }

        void Control_ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
        }

        public MXWebViewRenderer(Context context) : base(context)
        {

        }

        float _startEventY;
        float _heightChange;
        void ExtendedWebViewRenderer_Touch(object sender, TouchEventArgs e)
        {
            System.Console.WriteLine("ExtendedWebViewRenderer_Touch");
            var motionEvent = e.Event;
            oldScroll = ScrollY;


            // The mask strips pointer-index bits, so multi-touch Down and Move events still match
            // these cases.
            switch (motionEvent.Action & MotionEventActions.Mask) {
                case MotionEventActions.Down:
                    _startEventY = motionEvent.GetY();
                    _heightChange = 0;
                    System.Console.WriteLine("START start ", _startEventY);
                    break;
                case MotionEventActions.Move:
                    var delta = motionEvent.GetY() - _startEventY;
                    var deltaWitHeightChange = (motionEvent.GetY() + _heightChange) - _startEventY;
                    System.Console.WriteLine("scrolling delta is {0}, change {1}, start {2}", deltaWitHeightChange, _heightChange, _startEventY);
                    break;
            }
            // Leaving the event unhandled lets the WebView still scroll and follow taps.
            e.Handled = false;
        }


    }

    internal class Client : WebViewClient {
        /// <summary>
        /// A weak reference, so the Java-held client does not keep the renderer alive.
        /// </summary>
        private readonly System.WeakReference<MXWebViewRenderer> _webViewRenderer;

        public Client(MXWebViewRenderer webViewRenderer) {
            _webViewRenderer = new System.WeakReference<MXWebViewRenderer>(webViewRenderer);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url) {
            MXWebViewRenderer renderer;
            // If the renderer has been collected, default URL handling is used.
            bool isRendererAlive = _webViewRenderer.TryGetTarget(out renderer);
            if (!isRendererAlive) {
                return base.ShouldOverrideUrlLoading(view, url);
            }

            // Matches by substring anywhere in the URL. Returning true stops the WebView from
            // loading the URL; returning false lets it load normally.
            if (MXConstants.SPECIAL_BEHAVIOR_LINKS.Any(x => url.Contains(x)))
            {
                renderer.SendLinkClicked(url);
                return true;
            }
            return false;
        }
    }
}
