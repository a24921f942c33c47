/*
 * Holds the data for one menu row. Id, Title and the folder flags are plain properties; the
 * download and selection flags go through BindableBase.SetProperty, which raises PropertyChanged
 * only when a value actually differs, so bound row views update.
 */
using System;
using Prism.Mvvm;

namespace BRINOFEN.Base.Models.Menu
{
    /// <summary>
    /// A menu row under a category. The download state members change while the row is shown.
    /// </summary>
    public class ExpandableMenuItem : BindableBase
    {
        private bool _isDownloaded;
        /// <summary>
        /// The download button and the downloaded state start shown; the other flags start false.
        /// </summary>
        private bool _showDownloadButton = true;
        private bool _showDownloadedState = true;
        private bool _selected;
        private bool _showQueuedIcon;
        private bool _showProgressBar;

        public string Id { get; set; }
        public string Title { get; set; }
        public bool IsMasterFolder { get; set; }
        public bool IsTemplateProxy { get; set; }

        /// <summary>
        /// Format MXConstants.DATETIME_FORMAT, or shorter.
        /// </summary>
        public string PublishedDate { get; set; }

        /// <summary>
        /// Parses with the current culture. A date with no time gives midnight, and an empty or
        /// unreadable string gives DateTime.MinValue, which counts as the oldest.
        /// </summary>
        public DateTime PublishedDateTime => DateTime.TryParse(PublishedDate, out var date) ? date : DateTime.MinValue;

        public bool IsDownloaded { get => _isDownloaded; set => SetProperty(ref _isDownloaded, value); }
        public bool ShowDownloadButton { get => _showDownloadButton; set => SetProperty(ref _showDownloadButton, value); }
        public bool ShowDownloadedState { get => _showDownloadedState; set => SetProperty(ref _showDownloadedState, value); }
        public bool Selected { get => _selected; set => SetProperty(ref _selected, value); }
        public bool ShowQueuedIcon { get => _showQueuedIcon; set => SetProperty(ref _showQueuedIcon, value); }
        public bool ShowProgressBar { get => _showProgressBar; set => SetProperty(ref _showProgressBar, value); }
    }
}
