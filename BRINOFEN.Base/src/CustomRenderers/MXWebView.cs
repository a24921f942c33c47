using System;
using Xamarin.Forms;

namespace BRINOFEN.Base.CustomRenderers
{
    public class LinkClickedEventArgs : EventArgs
    {
        /// <summary>
        /// The link's URL, or the page source when a page sends it.
        /// </summary>
        public string Link { get; set; }
    }

    /// <summary>
    /// A web view with cookies, JavaScript and DOM storage on. With OverrideUrls, its renderer
    /// stops the links of MXConstants.SPECIAL_BEHAVIOR_LINKS from loading and hands them to
    /// SendLinkClicked, which raises LinkClicked.
    /// </summary>
    public class MXWebView : WebView
    {
        public static readonly BindableProperty OverrideUrlsProperty = BindableProperty.Create(nameof(OverrideUrls), typeof(bool), typeof(MXWebView), false);

        public bool OverrideUrls
        {
            get => (bool)GetValue(OverrideUrlsProperty);
            set => SetValue(OverrideUrlsProperty, value);
        }

        public event Action<LinkClickedEventArgs> LinkClicked;

        public void SendLinkClicked(string url)
        {
            LinkClicked?.Invoke(new LinkClickedEventArgs { Link = url });
        }
    }
}
