/*
 * Shows the choices for a form select list, loaded either from the repository by question id or
 * from a JSON "items" parameter. In the first case the title is the question text and the options
 * come from JSON stored for that id; in the second case the caller supplies the title.
 * DoItemSelected goes back to the previous page with the chosen item's fields as navigation
 * parameters. An item with id "cpd" returns only its name and value. A navigation analytics event
 * is pushed as soon as the view model is created.
 */
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Models.Analytic;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels
{
    public class SelectListPageViewModel: BaseViewModel
    {
        // Variables.

        private IPageDialogService _dialogService;
        private Repository _contentRepository;
        private readonly IAnalytics _analytics;

        public const string PAGE_NAME = "SelectListPage"; // Same name as page.
        private string _title;
        private List<SelectListItem> _items;
        /// <summary>
        /// Set only on the "id" path. For lists passed as "items" it keeps its initial value, and
        /// that value is what goes back as selectListQuestionId.
        /// </summary>
        private string SelectListQuestionId = string.Empty;

        // Constructor.

        public SelectListPageViewModel(INavigationService navigationService, IPageDialogService dialogService, Repository contentRepository, IAnalytics analytics) : base(navigationService)
        {
            _dialogService = dialogService;
            _contentRepository = contentRepository;
            _analytics = analytics;
            _dialogService = dialogService;

            ClosePage = new DelegateCommand(DoClosePage);

            // Because this runs in the constructor, the event is logged before Initialize, even
            // when the list later fails to load.
            PushEvent();
        }

        // Properties.

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public List<SelectListItem> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public DelegateCommand ClosePage { get; set; }

        // Functions.

        public override void Initialize(INavigationParameters parameters)
        {
            // "id" takes precedence: when it is present, the method returns before any "items"
            // parameter is looked at.
            if (parameters != null && parameters.ContainsKey("id"))
            {
                SelectListQuestionId = (string)parameters["id"];
                Title = _contentRepository.GetFormQuestionTextById(SelectListQuestionId);
                InitSelectListItems(SelectListQuestionId);
                return;
            }

            // We also need to pass a title through parameters as they're not passed in the db.
            if (parameters != null && parameters.ContainsKey("items"))
            {
                // This path also reads "title", casting its value to string.
                var items = JsonConvert.DeserializeObject<List<SelectListItem>>((string)parameters["items"]);
                Title = (string)parameters["title"];
                this.Items = items;
            }
        }

        /// <summary>
        /// Blank options return early, and a JSON parse error is caught; either way Items keeps its
        /// previous value.
        /// </summary>
        private void InitSelectListItems(string id)
        {
            try
            {
                string options = _contentRepository.GetFormSelectListOptionsForId(id);
                if (string.IsNullOrWhiteSpace(options))
                {
                    return;
                }

                this.Items = JsonConvert.DeserializeObject<List<SelectListItem>>(options);
            }
            catch (System.Exception e)
            {         
            }
        }

        /// <summary>
        /// The name is escaped, and a null name is sent as empty, so a name such as "A &amp; B"
        /// travels as "A%20%26%20B" instead of splitting the query. The id and value are inserted
        /// unescaped.
        /// </summary>
        public async void DoItemSelected(SelectListItem selectedItem)
        {
            // If cpd selected.
            if (selectedItem.Id == "cpd")
            {
                var navigationParametersForCpd = new NavigationParameters(
                    $"selectedItemName={Uri.EscapeDataString(selectedItem.Name ?? string.Empty)}&selectedItemValue={selectedItem.Value}");
                // Going back with these parameters hands the selection to the page that opened
                // this list.
                await _navigationService.GoBackAsync(navigationParametersForCpd);
                return;
            }

            var navigationParameters = new NavigationParameters(
                $"selectListQuestionId={SelectListQuestionId}&selectedItemId={selectedItem.Id}&selectedItemName={Uri.EscapeDataString(selectedItem.Name ?? string.Empty)}&selectListQuestionValue={selectedItem.Value}");
            await _navigationService.GoBackAsync(navigationParameters);
        }

        private void DoClosePage()
        {
            // The page closes without a selection, and GoBackAsync is not awaited.
            _navigationService.GoBackAsync();
        }

        #region Analytics

        /// <summary>
        /// Sends an "opened_page" navigation event with the value "opened_page_selectlist" and the
        /// current user's id.
        /// </summary>
        private void PushEvent()
        {
            var analyticEvent = new AnalyticsEvent();
            analyticEvent.Key = "opened_page";
            analyticEvent.Value = "opened_page_selectlist";
            analyticEvent.UserInfoKey = "user_authentication_id";
            analyticEvent.UserInfoValue = _contentRepository.GetCurrentUserId();
            _analytics.PushNavigationEvent(analyticEvent);
        }

        #endregion Analytics
    }
}
