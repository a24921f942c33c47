/*
 * The Search command runs DoSearch, which checks the user's access through a new AuthService and
 * then lets DoSearchAsync query the repository's local articles. The matches are de-duplicated by
 * title and published as a new SearchResults collection with a summary line. When there are
 * results, the trimmed term is stored in Application.Current.Properties["SearchTerm"]; DoClosePage
 * clears it again. Tapping a result opens SearchResultDisplayPage with its id, and each authorised
 * search with a non-blank term ends with a search analytics event.
 */
using BRINOFEN.Base.Infrastructure;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using BRINOFEN.Base.Models.Analytic;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using BRINOFEN.Base.Models.Util;

namespace BRINOFEN.Base.ViewModels
{
    public class SearchPageViewModel: BaseViewModel, IAuthorizableContent
    {
        // Variables.

        public const string PAGE_NAME = "SearchPage";

        private readonly IEventAggregator _eventAggregator;
        private readonly IAnalytics _analytics;
        private readonly Repository _contentRepository;
        private readonly IPageDialogService _dialogService;

        /// <summary>
        /// Set to true by the first search that passes the authorisation and blank checks; nothing
        /// in this class sets it back to false.
        /// </summary>
        private bool _isSearched;
        private string _searchQuery;
        private string _searchResultSummary;
        private string _inputSearchQuery;
        private ObservableCollection<SearchResultItem> _searchResults;
        private readonly IErrorLog _errorLog;

        public DelegateCommand<SearchResultItem> ItemClicked { get; set; }
        public DelegateCommand ClosePage { get; set; }
        public List<SearchResultItem> ResultItems { get; set; }

        public bool IsSearched
        {
            get { return _isSearched; }
            set { SetProperty(ref _isSearched, value); }
        }

        public DelegateCommand<string> Search{ get; set; }

        public string SearchQuery
        {
            get { return _searchQuery; }
            set { SetProperty(ref _searchQuery, value); }
        }

        public string SearchResultSummary
        {
            get { return _searchResultSummary; }
            set { SetProperty(ref _searchResultSummary, value); }
        }

        public string InputSearchQuery
        {
            get { return _inputSearchQuery; }
            set { SetProperty(ref _inputSearchQuery, value); }
        }

        public ObservableCollection<SearchResultItem> SearchResults
        {
            get { return _searchResults; }
            set { SetProperty(ref _searchResults, value); }
        }

        // Constructor.

        public SearchPageViewModel(INavigationService navigationService, Repository contentRepository,
            IEventAggregator eventAggregator, IAnalytics analytics, IPageDialogService dialogService, IErrorLog errorLog) : base(navigationService)
        {
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            _analytics = analytics;
            _dialogService = dialogService;
            _errorLog = errorLog;

            // SearchResults starts as an empty collection, not null, so the view can bind to it
            // before any search runs.
            SearchResults = new ObservableCollection<SearchResultItem>();

            ClosePage = new DelegateCommand(DoClosePage);
            Search = new DelegateCommand<string>(DoSearch);

            ItemClicked = new DelegateCommand<SearchResultItem>(DoItemClicked);

            Title = "Search";
        }

        /// <summary>
        /// Authorisation runs before the blank check, so even an empty term can start the auth
        /// flow. Blank terms then stop without touching the results. A search that throws is logged
        /// and shows no results, and the analytics event is still pushed.
        /// </summary>
        public async void DoSearch(string searchTerm)
        {
            var isAccessGranted = await HandleUserAuthorizationAsync(string.Empty);
            if (!isAccessGranted)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(searchTerm))
            {
                return;
            }

            IsSearched = true;
            // SearchQuery keeps the term exactly as typed, untrimmed. DoSearchAsync reads this
            // property rather than the argument it is given.
            SearchQuery = searchTerm;
            try
            {
                await DoSearchAsync(SearchQuery.Trim());
            }
            catch (System.Exception e)
            {
                SearchResults = new ObservableCollection<SearchResultItem>();
                SearchResultSummary = "No results found";
                await _errorLog.PostErrorMessage(_contentRepository, e.Message, e.StackTrace);
            }
            PushEvent();
        }

        public async Task DoSearchAsync(string searchTerm)
        {
            searchTerm = SearchQuery?.Trim();

            // Because the argument is replaced by the trimmed SearchQuery, results depend only on
            // the property. The repository receives the untrimmed text, while the summary and
            // stored term use the trimmed one. For example, typing "  heart " searches for "
            // heart " but shows Results for "heart".
            var localSearchResults = await _contentRepository.SearchLocalArticlesAsync(SearchQuery);

            var tempSearchResultsList = new ObservableCollection<SearchResultItem>();

            foreach (var result in localSearchResults)
            {
                // Only the first result with a given name is kept. For example, two matches named
                // "Anaemia" with ids 4 and 9 show up once, with id 4.
                if (tempSearchResultsList.Any(p => p.Title == result.Name))
                    continue;
                
                tempSearchResultsList.Add(new SearchResultItem()
                {
                    Id = result.Id,
                    Title = result.Name,
                });
            }

            // The whole collection is replaced rather than changed item by item, so the view gets
            // one property change.
            SearchResults = tempSearchResultsList;

            // SearchTerm is written only when there are matches, so a search with no results
            // leaves any earlier stored term in place.
            if (tempSearchResultsList.Count > 0)
            {
                // found articles.
                Application.Current.Properties["SearchTerm"] = searchTerm;                
                SearchResultSummary = $"Results for \"{searchTerm}\"";
            }
            else
            {
                SearchResultSummary = $"No results found";
            }
        }

        private void DoClosePage()
        {
            // Clearing SearchTerm before leaving means a stale term is not left behind for later
            // pages; the navigation is not awaited.
            Application.Current.Properties["SearchTerm"] = string.Empty;
            _navigationService.GoBackAsync();
        }

        private async void DoItemClicked(SearchResultItem resultItem)
        {
            // The Id goes into the query string unescaped, and
            // SearchResultDisplayPageViewModel.Initialize reads it back as "searchResultId".
            var navigationParameters = new NavigationParameters(
                $"searchResultId={resultItem.Id}");            
            await _navigationService.NavigateAsync("SearchResultDisplayPage",navigationParameters);            
        }

        private void PushEvent()
        {
            var analyticEvent = new AnalyticsEvent();
            analyticEvent.Key = "search";
            // The event records the untrimmed SearchQuery, even when the search itself threw.
            analyticEvent.Value = SearchQuery;
            analyticEvent.UserInfoKey = "user_authentication_id";
            analyticEvent.UserInfoValue = _contentRepository.GetCurrentUserId();
            _analytics.PushSearchEvent(analyticEvent);
        }

        /// <summary>
        /// A new AuthService is built from this view model's services on every call, and its answer
        /// decides whether DoSearch continues.
        /// </summary>
        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            var authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
            return await authService.HandleUserAuthorizationAsync(nodeId);
        }
    }
}
