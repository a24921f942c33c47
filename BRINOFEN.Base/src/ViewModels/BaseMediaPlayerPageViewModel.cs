/*
 * Initialize picks the playlist: the one named by the "id", "title" and "imageUrl" navigation
 * parameters, or a default one read from application resources. Both paths build a tracks URL on
 * the PodcastDomain base and pass it to GetPlaylists, which maps the JSON response to
 * MediaPlayerItems and records next_href. Play then marks one loaded item as current, swaps in its
 * cover and title, points the player at its stream and logs an analytics event. Initialize saves
 * its parameters so the UpdateConnectionState command can reload the same playlist after
 * refreshing the connection flag.
 */
using FormsVideoLibrary;
using BRINOFEN.Base.Models.Structure;
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels.Auxiliary.MediaPlayer;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using System;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Services;
using Prism.Commands;
using Prism.Navigation;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using BRINOFEN.Base.Models.Analytic;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels
{
    using System.Linq;

    /// <summary>
    /// Drives the podcast player page. It fills MediaPlayerItems from a hosted playlist and points
    /// VideoSource at the stream of the chosen track.
    /// </summary>
    public class BaseMediaPlayerPageViewModel : BaseViewModel
    {
        private readonly INetworkService _networkService;
        /// <summary>
        /// Gives PodcastDomain.Get its base address, is handed to each HttpService and supplies the
        /// user id for analytics events.
        /// </summary>
        private readonly Repository _contentRepository;
        private readonly IAnalytics _analytics;
        private readonly IErrorLog _errorLog;
        public bool isLoading = false;
        private ObservableCollectionFast<MediaPlayerItem> mediaPlayerItems;
        private VideoSource _videoSource;
        private bool _areTransportControlsEnabled;
        private string _coverArtwork = "";
        private bool _isAndroid;
        /// <summary>
        /// Overwritten by each GetPlaylists call that gets past deserialisation: it holds the
        /// response's next_href, or string.Empty when that value is null or whitespace.
        /// </summary>
        public string NextPlaylistHref {get;set; }

        private double _playerHeight;
        private bool _hasConnection;
        /// <summary>
        /// Saved by Initialize so DoUpdateConnectionState can request the same playlist again;
        /// while it is null, a reload falls back to the default playlist.
        /// </summary>
        private INavigationParameters _parameters;

        
        /// <summary>
        /// HasConnection is sampled once here and changes afterwards only through the
        /// UpdateConnectionState command.
        /// </summary>
        public BaseMediaPlayerPageViewModel(INavigationService navigationService, INetworkService networkService, Repository contentRepository, IAnalytics analytics, IErrorLog errorLog) : base(navigationService)
        {
            _networkService = networkService;
            _analytics = analytics;
            _contentRepository = contentRepository;
            _errorLog = errorLog;
            HasConnection = _networkService.IsConnected();
            Title = "The JALBEREX Podcast";
            PlayerHeight = MXConstants.MEDIAPLAYER_HEIGHT;
            MediaPlayerItems = new ObservableCollectionFast<MediaPlayerItem>();
            ClosePage = new DelegateCommand(DoClosePage);
            UpdateConnectionState = new DelegateCommand(DoUpdateConnectionState);

            // On Android the transport controls are on from the start; on other platforms they
            // stay off until Play turns them on.
            if (Device.RuntimePlatform == "Android")
            {
                IsAndroid = true;
                AreTransportControlsEnabled = true;
            }
        }

        /// <summary>
        /// Refreshes the connection flag, then loads again the playlist the page was opened for, in
        /// place of the items shown.
        /// </summary>
        private void DoUpdateConnectionState()
        {
            HasConnection = _networkService.IsConnected();
            // Initialize appends with AddRange, so without this Clear every reload would show each
            // track twice.
            MediaPlayerItems.Clear();
            // Initialize is async void and is not awaited, so the list refills after this method
            // has already returned.
            Initialize(_parameters);
        }

        public DelegateCommand ClosePage { get; set; }
        public DelegateCommand UpdateConnectionState { get; set; }

        public ObservableCollectionFast<MediaPlayerItem> MediaPlayerItems
        {
            get { return mediaPlayerItems; }
            set { SetProperty(ref mediaPlayerItems, value); }
        }

        public VideoSource VideoSource
        {
            get { return _videoSource; }
            set { SetProperty(ref _videoSource, value); }
        }

        public string CoverArtwork
        {
            get { return _coverArtwork; }
            set { SetProperty(ref _coverArtwork, value); }
        }

        public bool AreTransportControlsEnabled
        {
            get { return _areTransportControlsEnabled; }
            set { SetProperty(ref _areTransportControlsEnabled, value); }
        }

        public bool IsAndroid
        {
            get
            {
                return _isAndroid;
            }
            set
            {
                SetProperty(ref _isAndroid, value);
            }
        }

        public double PlayerHeight
        {
            get { return _playerHeight; }
            set { SetProperty(ref _playerHeight, value); }
        }

        public bool HasConnection
        {
            get { return _hasConnection; }
            set { SetProperty(ref _hasConnection, value); }
        }

        /// <summary>
        /// The named playlist needs all three keys. For example, parameters with "id" and "title"
        /// but no "imageUrl" load the default playlist instead. Each value is cast to string.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            _parameters = parameters;
            if (parameters != null && parameters.ContainsKey("id") &&
                parameters.ContainsKey("title") && parameters.ContainsKey("imageUrl"))
            {
                Title = (string)parameters["title"];
                CoverArtwork = (string) parameters["imageUrl"];
                var playlistId = (string) parameters["id"];
                // This request has no limit, unlike the default playlist request; linked_partitioning
                // asks for the paged form (collection, next_href) that GetPlaylists reads.
                var playlistUrl = PodcastDomain.Get(_contentRepository) + "/playlists/" + playlistId + "/tracks?client_id=YOUR_SOUNDCLOUD_CLIENT_ID&linked_partitioning=1";
                // GetPlaylists catches its own errors and returns what it has mapped so far, so a
                // failed request adds nothing here.
                MediaPlayerItems.AddRange(await GetPlaylists(playlistUrl));
                
            }
            else
            {
                await LoadPlaylistItems();
            }
        }

        /// <summary>
        /// The title, artwork and playlist id come from the "PodcastPlaylistTitle",
        /// "PodcastPlaylistArtworkUrl" and "PodcastPlaylistId" resource keys. Unlike the named
        /// playlist, this request asks for at most 20 tracks.
        /// </summary>
        private async Task LoadPlaylistItems()
        {
            Title = (string)Application.Current.Resources["PodcastPlaylistTitle"];
            CoverArtwork = (string)Application.Current.Resources["PodcastPlaylistArtworkUrl"];
            var playlistId = (string)Application.Current.Resources["PodcastPlaylistId"];
            var playlistUrl = PodcastDomain.Get(_contentRepository) + "/playlists/" + playlistId + "/tracks?client_id=YOUR_SOUNDCLOUD_CLIENT_ID&limit=20&linked_partitioning=1";
            
            try
            {
                MediaPlayerItems.AddRange(await GetPlaylists(playlistUrl));
            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// The id must equal the Id of a loaded item, which GetPlaylists sets from the track id's
        /// string form. Every item's IsCurrent is cleared first, so at most one item is marked
        /// current afterwards.
        /// </summary>
        public void Play(string id)
        {
            var songUrl = PodcastDomain.Get(_contentRepository) + "/tracks/" + id + "/stream?client_id=YOUR_SOUNDCLOUD_CLIENT_ID";
            foreach (var item in MediaPlayerItems)
            {
                item.IsCurrent = false;
            }

            var playerItem = MediaPlayerItems.FirstOrDefault(x => x.Id == id);
            playerItem.IsCurrent = true;
            // Example: ".../abc-large.jpg" becomes ".../abc-t500x500.jpg". A track with no artwork
            // has no cover.
            CoverArtwork = playerItem.ImageUrl?.Replace("large", "t500x500");
            // The page Title becomes the track title, so it is the track title that reaches
            // LogCustomEvent below.
            Title = playerItem.Title;
            // Setting VideoSource raises a property change, which lets the bound player switch to
            // the new stream.
            VideoSource= VideoSource.FromUri(songUrl);
            // This turns the controls on for platforms where the constructor left them off.
            AreTransportControlsEnabled = true;

            LogCustomEvent(Title);
        }

        /// <summary>
        /// A new HttpService is created for each call. The response is read as PlaylistCollections,
        /// and each entry of its collection becomes a MediaPlayerItem with a string Id, a title and
        /// the artwork URL.
        /// </summary>
        public async Task<ObservableCollectionFast<MediaPlayerItem>> GetPlaylists(string url, int itemsToLoad = 20)
        {
            var playlists = new ObservableCollectionFast<MediaPlayerItem>();
            var httpService = new HttpService(_errorLog, _contentRepository);
            var collections = new PlaylistCollections();

            try
            {
                collections = JsonConvert.DeserializeObject<PlaylistCollections>(await httpService.GenericGetJsonRequest(url, ""));
                 if (String.IsNullOrWhiteSpace(collections.next_href))
                 {
                     NextPlaylistHref = string.Empty;
                 }
                 else
                 {
                     NextPlaylistHref = collections.next_href;
                 } 

                // Tracks are added in the order they appear in the response.
                foreach (var playlistTrack in collections.collection)
                {
                    var track = new MediaPlayerItem()
                    {
                        Id = playlistTrack.id.ToString(),
                        Title = playlistTrack.title,
                        ImageUrl = playlistTrack.artwork_url
                    };

                    playlists.Add(track);
                }

                return playlists;
            }
            catch (Exception exc)
            {
                // If an entry throws partway through the loop, the items mapped before it are
                // still returned.
                return playlists;
            }
            finally
            {
                // The return value has already been evaluated, so clearing these locals does not
                // empty the collection the caller receives.
                httpService = null;
                collections = null;
                playlists = null;
            }
        }

        private void DoClosePage()
        {
            // GoBackAsync is started but not awaited.
            _navigationService.GoBackAsync();
        }

        #region Analytics

        /// <summary>
        /// Sends a "podcasts_opened" event with the name under "podcast_name", together with the
        /// current user's id under "user_authentication_id".
        /// </summary>
        private void LogCustomEvent(string podcastName)
        {
            var analyticEvent = new AnalyticsEvent();
            analyticEvent.EventName = "podcasts_opened";
            analyticEvent.Key = "podcast_name";
            analyticEvent.Value= podcastName; 
            analyticEvent.UserInfoKey = "user_authentication_id";
            analyticEvent.UserInfoValue = _contentRepository.GetCurrentUserId();
            _analytics.LogCustomEvent(analyticEvent);
        }

        #endregion Analytics
    }
}
