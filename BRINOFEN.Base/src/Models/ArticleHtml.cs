using System;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Messages;
using Prism.Events;
using SQLite;
using Xamarin.Forms;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// An HTML article, stored in the table "ArticleHtml", and its page in a carousel. Id and
    /// IsFreeContent are columns too, inherited from NodeBase.
    /// </summary>
    [Table("ArticleHtml")]
    public class ArticleHtml : NodeBase, IContentNode
    {
        private const string TextSizeStyle = "<style>.font-regular{font-size:100%}.font-medium{font-size:115%}.font-large{font-size:130%}.font-extra-large{font-size:150%}</style>";
        private readonly IEventAggregator _eventAggregator;
        private readonly IFileAccessService _fileAccessService;
        private double _lastScrollY;

        public ArticleHtml()
        {
        }

        public ArticleHtml(string id) : this(id, null, null)
        {
        }

        public ArticleHtml(string id, IEventAggregator eventAggregator, IFileAccessService fileAccessService)
        {
            Id = id;
            _eventAggregator = eventAggregator;
            _fileAccessService = fileAccessService;
        }

        public string Name { get; set; }
        public string Summary { get; set; }
        public string ImageId { get; set; }
        public string PublishedDate { get; set; }
        /// <summary>
        /// The article's address on the web, used when it is shared.
        /// </summary>
        public string WebLink { get; set; }
        /// <summary>
        /// The article body.
        /// </summary>
        public string Html { get; set; }

        /// <summary>
        /// Reads the stored row (so IsFreeContent is known once the page is built) and shows its HTML
        /// in a body of the text size chosen in Settings (the "TextSize" property, one of the four
        /// class names below), with the downloaded images as the base folder. Scrolling down hides
        /// the carousel's bar and scrolling up shows it again (the "ScrollMessage" the carousel page
        /// listens to).
        /// </summary>
        public override View LoadSelf()
        {
            var stored = MXRepo.Repository.GetObject<ArticleHtml>(Id);
            if (stored != null)
            {
                Name = stored.Name;
                Summary = stored.Summary;
                ImageId = stored.ImageId;
                PublishedDate = stored.PublishedDate;
                WebLink = stored.WebLink;
                Html = stored.Html;
                IsFreeContent = stored.IsFreeContent;
            }

            var webView = new MXWebView
            {
                OverrideUrls = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Source = new HtmlWebViewSource { Html = TextSizeStyle + "<body class=\"" + Application.Current.Properties["TextSize"] + "\">" + Html + "</body>", BaseUrl = "file://" + _fileAccessService?.GetLocalFilePath("Images") + "/" }
            };
            webView.LinkClicked += OnLinkClicked;

            var scrollView = new ScrollView { Content = webView };
            scrollView.Scrolled += (sender, e) =>
            {
                MessagingCenter.Send(this, "ScrollMessage", e.ScrollY <= 0 || e.ScrollY < _lastScrollY);
                _lastScrollY = e.ScrollY;
            };
            return scrollView;
        }

        /// <summary>
        /// Routes a link of MXConstants.SPECIAL_BEHAVIOR_LINKS to its subscribers. Reference, gallery and
        /// video links carry their value after the marker ("localReference_r1", "imageGalleryHref=img-1",
        /// "videoLink=https://…"), so they are told apart before the plain web links.
        /// </summary>
        private void OnLinkClicked(LinkClickedEventArgs args)
        {
            var link = args.Link;
            if (link.Contains("localReference_"))
                _eventAggregator.GetEvent<LoadReferenceEvent>().Publish(new LoadReferenceMessage { ArticleId = Id, ReferenceId = ValueAfter(link, "localReference_") });
            else if (link.Contains("imageGalleryHref"))
                _eventAggregator.GetEvent<OpenImageGalleryEvent>().Publish(new ImageGalleryArticleAndSelectedImageIdsMessage { ArticleId = Id, SelectedImageId = ValueAfter(link, "imageGalleryHref") });
            else if (link.Contains("videoLink"))
                _eventAggregator.GetEvent<OpenVideoPlayerPageEvent>().Publish(ValueAfter(link, "videoLink"));
            else if (link.StartsWith("mailto:"))
                Device.OpenUri(new Uri(link));
            else if (link.Contains(".pdf"))
                _eventAggregator.GetEvent<OpenExternalContentInNativeBrowserEvent>().Publish(link);
            else
                _eventAggregator.GetEvent<LoadExternalWebContentEvent>().Publish(link);
        }

        private static string ValueAfter(string link, string marker) => link.Substring(link.IndexOf(marker) + marker.Length).TrimStart('=', '_');
    }
}
