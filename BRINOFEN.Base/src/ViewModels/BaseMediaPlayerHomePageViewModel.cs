/*
 * Fetches a user's podcast playlists over HTTP and shows them as a list that opens the chosen
 * playlist in the player page. Initialize awaits GetPlaylists, which builds the request URL from
 * the repository's podcast domain, deserializes the JSON array into PlaylistInfo records and maps
 * each to a MediaPlayerItem. The result is assigned to MediaPlayerItems, whose setter raises
 * change notification for the bound view. LoadPlaylist passes the chosen item's id, title and
 * image URL to the player page as a query string.
 */
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System.Collections.Generic;
using System.Threading.Tasks;
using BRINOFEN.Base.ViewModels.Auxiliary.MediaPlayer;
using Newtonsoft.Json;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using System;
using System.Collections.ObjectModel;

namespace BRINOFEN.Base.ViewModels
{
    public class BaseMediaPlayerHomePageViewModel : BaseViewModel
    {

        private readonly Repository _contentRepository;
        private readonly BRINOFEN.Base.Services.Interfaces.IErrorLog _errorLog;
        private ObservableCollection<MediaPlayerItem> mediaPlayerItems;
        /// <summary>
        /// The title is fixed and does not depend on navigation parameters; ClosePage is the only
        /// command set up here.
        /// </summary>
        public BaseMediaPlayerHomePageViewModel(Repository contentRepository,
            BRINOFEN.Base.Services.Interfaces.IErrorLog errorLog,
            INavigationService navigationService) : base(navigationService)
        {

            _contentRepository = contentRepository;
            _errorLog = errorLog;
            Title = "All Podcasts";
            ClosePage = new DelegateCommand(DoClosePage);
        }

        public DelegateCommand ClosePage { get; set; }
        public ObservableCollection<MediaPlayerItem> MediaPlayerItems
        {
            get
            {
                return mediaPlayerItems;
            }
            set
            {
                SetProperty(ref mediaPlayerItems, value);
            }
        }

        /// <summary>
        /// Runs as async void, so MediaPlayerItems stays null until the fetch completes and the
        /// view only fills in once the setter fires.
        /// </summary>
        public override async void Initialize(INavigationParameters parameters)
        {
            MediaPlayerItems = await GetPlaylists();
        }
        
        public void LoadPlaylist(MediaPlayerItem playlist)
        {
            // Values are concatenated into the query string as they are; Prism parses it into the
            // id, title and imageUrl parameters that the player page reads.
            NavigationParameters np = new NavigationParameters("id=" + playlist.Id + "&title=" + playlist.Title + "&imageUrl=" + playlist.ImageUrl);
            _navigationService.NavigateAsync("BaseMediaPlayerPage", np);
        }
        
        /// <summary>
        /// Builds a fresh HttpService per call, which shares the error log and repository with this
        /// view model.
        /// </summary>
        async Task<ObservableCollection<MediaPlayerItem>> GetPlaylists()
        {
            var playlists = new ObservableCollection<MediaPlayerItem>();
            var httpService = new HttpService(_errorLog, _contentRepository);

            try
            {
                var url = PodcastDomain.Get(_contentRepository) + "/users/20761437/playlists?client_id=YOUR_SOUNDCLOUD_CLIENT_ID&representation=compact";
                var jsonResponse = await httpService.GenericGetJsonRequest(url, "");
                var list = JsonConvert.DeserializeObject<List<PlaylistInfo>>(jsonResponse);
                
                foreach (PlaylistInfo p in list)
                {
                    // Each playlist becomes one item, and the subtitle is derived from the track
                    // count, so a track_count of 12 gives "12 tracks".
                    var mediaPlayerItem = new MediaPlayerItem()
                    {
                        Title = p.title,
                        Subtitle = string.Format("{0} tracks", p.track_count),
                        ImageUrl = p.artwork_url,
                        Id = p.id.ToString(),
                    };
                    playlists.Add(mediaPlayerItem);
                }

                return playlists;
            }
            catch (Exception ex)
            {
                // On any exception, returns whatever items were added before the failure, which is
                // an empty collection if the request or parsing failed.
                return playlists;
            }
            finally
            {
                // The return value has already been chosen by this point, so nulling these locals
                // does not affect the collection the caller receives.
                httpService = null;
                playlists = null;
            }
        }

        private void DoClosePage()
        {
            _navigationService.GoBackAsync();
           
        }

    }
}
