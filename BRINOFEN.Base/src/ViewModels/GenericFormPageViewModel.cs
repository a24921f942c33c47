/*
 * Drives a form page where the user fills in a learning record, built from a stored form
 * definition, and saves it as user content that may be tied to an article and carry CPD points.
 * OnNavigatedTo reads the keys given on first arrival: form type, content id, article id and
 * whether the page came from an article. On later arrivals it takes the values handed back by the
 * select-list, text-editor and email-editor pages and writes them into the matching question in
 * Items. LoadForm picks the UserContent, fetches the Form for formType, builds Items with
 * InitQuestions, and then MapAnswers copies the saved answers into them. Saving rebuilds
 * UserAnswers from Items, serializes it into UserContent.Content and passes it to a user data
 * manager chosen by root node id. It then sends an analytics event and goes back with an update
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Services.UserData;
using BRINOFEN.Base.Models.Util;
using BRINOFEN.Base.Models.Analytic;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using PCLStorage;

namespace BRINOFEN.Base.ViewModels
{
    public class GenericFormPageViewModel : MasterDetailRoot.BaseViewModel
    {
        /// <summary>
        /// Navigation parameter keys and values. The KEY_ constants are read by OnNavigatedTo only
        /// on the first arrival, before IsInstantiated is set.
        /// </summary>
        public const string PAGE_NAME = "GenericFormPage";
        public const string KEY_FORM_TYPE = "key_form_type";
        public const string KEY_FORM_ID = "key_form_id";
        /// <summary>
        /// The value starts with a space, so senders must pass this constant for ContainsKey to
        /// match.
        /// </summary>
        public const string KEY_ARTICLE_ID = " key_article_id";
        public const string KEY_IS_REDIRECTED_FROM_ARTICLE = "key_is_from_article";

        /// <summary>
        /// Question type of a select list whose chosen value picks another form type; it is
        /// compared against repository question types in OnNavigatedTo and against input types in
        /// InitQuestions.
        /// </summary>
        public const string SELECTLIST_FORMTYPE = "SelectListFormType";

        /// <summary>
        /// Set from KEY_FORM_ID; when it is non-empty, LoadForm loads that stored content instead
        /// of looking one up by article.
        /// </summary>
        protected string _userContentId;
        protected List<FormQuestion> _items;
        protected Form _form;
        /// <summary>
        /// Selects the form definition, the ContentType written on save and the analytics event
        /// value sent by PushEvent.
        /// </summary>
        protected FormType formType;
        public string ArticleId { get; set; }
        protected bool _isRelatedToArticle;
        /// <summary>
        /// True unless the page was opened with KEY_IS_REDIRECTED_FROM_ARTICLE; it is combined with
        /// IsRelatedToArticle to decide whether a go-to-article button appears.
        /// </summary>
        protected bool _isNotRedirectedFromArticle;
        protected bool _canBeDeleted;
        protected bool _canRedirectToArticle;
        protected bool _showGoToArticleOnTop;
        protected bool _showGoToArticleBottom;
        protected bool _showPointsCalculator;

        protected readonly Repository _contentRepository;
        protected readonly IAnalytics _analytics;
        protected readonly IEventAggregator _eventAggregator;
        readonly IPageDialogService _dialogService;
        readonly ICPDManager _cpdManager;
        readonly IErrorLog _errorLog;

        public Form Form
        {
            get { return _form; }
            set
            {
                SetProperty(ref _form, value);
            }
        }
        public List<FormQuestion> Items
        {
            get { return _items; }
            set
            {
                SetProperty(ref _items, value);
            }
        }
        /// <summary>
        /// Filled by deserializing UserContent.Content in LoadForm and rebuilt from Items in
        /// SaveUserContent before it is serialized back.
        /// </summary>
        public List<LearningQuestionAnswer> UserAnswers { get; set; }

        public DelegateCommand SaveItems { get; set; }
        public DelegateCommand DeleteContent { get; set; }
        public DelegateCommand GoToArticle { get; set; }
        public DelegateCommand<string> OpenSelectListPage { get; set; }
        public DelegateCommand<QustionIdAndText> OpenTextEditorPage { get; set; }
        public DelegateCommand<QustionIdAndText> OpenEmailEditorPage { get; set; }
        public DelegateCommand<string> CalculatePoints { get; set; }
        public UserContent UserContent { get; set; }
        public DelegateCommand ClosePage { get; set; }
        public bool IsRelatedToArticle
        {
            get { return _isRelatedToArticle; }
            set
            {
                SetProperty(ref _isRelatedToArticle, value);
            }
        }
        public bool IsNotRedirectedFromArticle
        {
            get { return _isNotRedirectedFromArticle; }
            set
            {
                SetProperty(ref _isNotRedirectedFromArticle, value);
            }
        }
        public bool CanBeDeleted
        {
            get { return _canBeDeleted; }
            set
            {
                SetProperty(ref _canBeDeleted, value);
            }
        }
        public bool CanRedirectToArticle
        {
            get { return _canRedirectToArticle; }
            set
            {
                SetProperty(ref _canRedirectToArticle, value);
            }
        }
        public bool ShowGoToArticleOnTop 
        { 
            get { return _showGoToArticleOnTop; }
            set
            {
                SetProperty(ref _showGoToArticleOnTop, value);
            }        
        }
        public bool ShowGoToArticleBottom 
        { 
            get { return _showGoToArticleBottom; }
            set
            {
                SetProperty(ref _showGoToArticleBottom, value);
            } 
        }
        public bool ShowPointsCalculator 
        {
            get { return _showPointsCalculator; }
            set
            {
                SetProperty(ref _showPointsCalculator, value);
            }            
            
        }
        /// <summary>
        /// Sent back as key_update_sections when the page closes; it is set to true only after a
        /// save or a delete.
        /// </summary>
        public bool ShouldUpdateInfo { get; set; }
        /// <summary>
        /// Guards the first-arrival setup so that returns from the editor and select-list pages do
        /// not reload the form over the user's edits.
        /// </summary>
        public bool IsInstantiated { get; set; }
        /// <summary>
        /// Points are computed as UnitsCount times this value; it stays 0 until a select list
        /// supplies a positive value, so Points stays 0 until then.
        /// </summary>
        public float CPDPointsMultiplier { get; set; }
        protected float _points;
        public float Points
        {
            get { return _points; }
            set
            {
                SetProperty(ref _points, value);
            }            
        }
        protected float _unitsCount;
        public float UnitsCount
        {
            get { return _unitsCount; }
            set
            {
                SetProperty(ref _unitsCount, value);
            }
        }
        /// <summary>
        /// Bounds of the CPD year allowed for dates, set only in the constructor and only when CPD
        /// is supported; otherwise both keep the DateTime default.
        /// </summary>
        public DateTime MinDateForCPD { get; set; }
        public DateTime MaxDateForCPD { get; set; }

        public GenericFormPageViewModel(INavigationService navigationService, 
                                        Repository contentRepository, 
                                        IEventAggregator eventAggregator, 
                                        IPageDialogService dialogService, 
                                        IAnalytics analytics, 
                                        ICPDManager cpdManager, IErrorLog errorLog):base(navigationService)
        {
            _eventAggregator = eventAggregator;
            _contentRepository = contentRepository;
            _analytics = analytics;
            _dialogService = dialogService;
            _cpdManager = cpdManager;
            _errorLog = errorLog;
            InitCommands();

            Items = new List<FormQuestion>();
            CPDPointsMultiplier = 0f;
            Points = 0f;
            UnitsCount = 0f;

            if (_cpdManager.SupportCPD())
            {
                //GetCurrentUserActiveCPDYear returns a string that contains last year for users registration
                int currentCPDYear = 0;
                // A year string that does not parse falls back to the current UTC year.
                if (!int.TryParse(_contentRepository.GetCurrentUserActiveCPDYear(), out currentCPDYear))
                {
                    // currentCPDYear is 0, that means we could not parse a string from GetCurrentUserCPDYear above
                    // if this happens, the most likely default year is the current system year.
                    currentCPDYear = DateTime.UtcNow.Year;
                }

                // When review submission is not allowed, the range becomes the year before the
                // active one: active year Y gives 1 January to 31 December of Y-1. The return
                // skips the current-year range set below.
                if (!_cpdManager.CanSubmitCPDForReview())
                {
                    MinDateForCPD = new DateTime(currentCPDYear - 1, 1, 1);
                    MaxDateForCPD = new DateTime(currentCPDYear - 1, 12, 31);
                    return;
                }

                MinDateForCPD = new DateTime(currentCPDYear, 1, 1);
                MaxDateForCPD = new DateTime(currentCPDYear, 12, 31);
            }
        }
        /// <summary>
        /// Binds every command to its handler; it runs in the constructor, before any navigation
        /// parameters arrive.
        /// </summary>
        protected void InitCommands()
        {
            SaveItems = new DelegateCommand(DoSaveForm);
            DeleteContent = new DelegateCommand(DoDeleteContent);
            GoToArticle = new DelegateCommand(DoGoToArticle);
            ClosePage = new DelegateCommand(DoClosePage);
            OpenSelectListPage = new DelegateCommand<string>(DoOpenSelectListPage);
            OpenTextEditorPage = new DelegateCommand<QustionIdAndText>(DoOpenTextEditorPage);
            OpenEmailEditorPage = new DelegateCommand<QustionIdAndText>(DoOpenEmailEditorPage);
            CalculatePoints = new DelegateCommand<string>(DoCalculatePoints);

        }
        /// <summary>
        /// Routes the bound command through the same parsing and point calculation that code-behind
        /// uses.
        /// </summary>
        protected void DoCalculatePoints(string units)
        {
            SetUnitsCountForCPD(units);
        }

        /// <summary>
        /// Processes the blocks in a fixed order: a form-type switch from a select list, the
        /// multiplier, the selected option, the editor returns, and finally first-arrival setup.
        /// Any exception is logged, and the remaining blocks are skipped.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Handles a select list whose question type is SELECTLIST_FORMTYPE. The returned
                // value is a form type id, which is resolved to a name, parsed into FormType, and
                // then used to reload the form.
                if (parameters != null &&
                    parameters.ContainsKey("selectListQuestionId") &&
                    _contentRepository.GetFormQuestionTypeById((string)parameters["selectListQuestionId"]) == SELECTLIST_FORMTYPE)
                {
                    if (!parameters.ContainsKey("selectListQuestionValue")) { return; }
                    string formTypeName = _contentRepository.GetFormTypeById((string)parameters["selectListQuestionValue"]);

                    if (string.IsNullOrWhiteSpace(formTypeName)) { return; }

                    FormType type = FormType.NotConfigured;

                    if (Enum.TryParse<FormType>(formTypeName, out type))
                    {
                        formType = type;
                        // Reloading replaces Items with the questions of the new form type.
                        await LoadForm();

                        if (formType == FormType.Formal || formType == FormType.Informal)
                        {
                            ShowPointsCalculator = true;
                        }
                    }
                }

                // Any return that carries a select value, except from question "15", sets the
                // multiplier when the value is positive; zero or negative values keep the old one.
                // A non-numeric value throws here and lands in the catch.
                if (parameters != null && parameters.ContainsKey("selectListQuestionValue") && String.Equals((string)parameters["selectListQuestionId"], "15") == false)
                {
                    var value = float.Parse((string)parameters["selectListQuestionValue"]);
                    if (value > 0)
                    {
                        CPDPointsMultiplier = value;
                    }
                }

                // Writes the chosen option id and display name into the matching question, then
                // recomputes Points using the multiplier that may have just been set above.
                if (parameters != null &&
                parameters.ContainsKey("selectListQuestionId") &&
                parameters.ContainsKey("selectedItemId") &&
                parameters.ContainsKey("selectedItemName"))
                {
                    var result = Items.FirstOrDefault(x => x.Id == (string)parameters["selectListQuestionId"]);

                    result.SelectedOption = (string)parameters["selectedItemId"];
                    result.QuestionAnswer = (string)parameters["selectedItemName"];

                    CalculateCPDPoints();
                }

                // A return from the text editor carries the question id under testQuestionId and
                // the text under editorText.
                if (parameters != null &&
                parameters.ContainsKey("testQuestionId") && //testQuestionId is returned to this page from twoliner textbox page
                parameters.ContainsKey("editorText"))
                {
                    var result = Items.FirstOrDefault(x => x.Id == (string)parameters["testQuestionId"]);
                    result.QuestionAnswer = (string)parameters["editorText"];
                }

                // A return from the email editor uses the same question-id key but carries the
                // text under emailText.
                if (parameters != null &&
                parameters.ContainsKey("testQuestionId") && //testQuestionId is returned to this page from multiline textbox page
                parameters.ContainsKey("emailText"))
                {
                    var result = Items.FirstOrDefault(x => x.Id == (string)parameters["testQuestionId"]);
                    result.QuestionAnswer = (string)parameters["emailText"];
                }

                // Runs only on the first arrival; later arrivals are returns from child pages.
                if (!IsInstantiated)
                {
                    // Only the key's presence matters, not its value.
                    if (parameters.ContainsKey(KEY_IS_REDIRECTED_FROM_ARTICLE))
                    {
                        IsNotRedirectedFromArticle = false;
                    }
                    else
                    {
                        IsNotRedirectedFromArticle = true;
                    }
                    if (parameters.ContainsKey(KEY_FORM_TYPE))
                    {
                        formType = (FormType)parameters[KEY_FORM_TYPE];
                    }
                    if (parameters.ContainsKey(KEY_FORM_ID))
                    {
                        _userContentId = (string)parameters[KEY_FORM_ID];
                    }
                    if (parameters.ContainsKey(KEY_ARTICLE_ID))
                    {
                        ArticleId = (string)parameters[KEY_ARTICLE_ID];
                        // LoadForm below replaces Title with the form's name, so this article
                        // title lasts only until the load finishes.
                        Title = _contentRepository.GetTitleForArticleHtml(ArticleId);
                    }
                    await LoadForm();
                    // Set after the load, so an exception during loading leaves this false and the
                    // next navigation tries the setup again.
                    IsInstantiated = true;
                }

            }
            catch (Exception e)
            {
                await _errorLog.PostErrorMessage(_contentRepository, e.Message, e.StackTrace);
            }
        }       

        protected void DoOpenSelectListPage(string id)
        {
            // Sends the question id in a query-style parameter string; the result comes back to
            // OnNavigatedTo under selectListQuestionId.
            var p = new NavigationParameters($"id={id}");
            _navigationService.NavigateAsync("SelectListPage", p);

        }
        protected void DoOpenTextEditorPage(QustionIdAndText questionIdAndText)
        {
            // An application-wide flag blocks a second editor from opening, for example on a
            // double tap, while it stays true.
            if (Application.Current.Properties.ContainsKey("textEditorOpen") && (bool)Application.Current.Properties["textEditorOpen"] == true)
            {
                //make sure text editor is open only once
                return;
            }
            Application.Current.Properties["textEditorOpen"] = true;
            var p = new NavigationParameters();
            p.Add("id", questionIdAndText.Id);
            p.Add("text", questionIdAndText.Text);
            p.Add("textLimit", questionIdAndText.TextLimit);

            // The limit picks the editor: 250 or fewer characters opens TextEditorPageShort, and
            // 251 or more opens TextEditorPage.
            if (questionIdAndText.TextLimit <= 250)
            {
                _navigationService.NavigateAsync("TextEditorPageShort", p); 
            }
            else
            {
                _navigationService.NavigateAsync("TextEditorPage", p);
            }
        }
        private void DoOpenEmailEditorPage(QustionIdAndText questionIdAndText)
        {
            // Same single-open guard as the text editor, with its own flag; no text limit is
            // passed.
            if (Application.Current.Properties.ContainsKey("emailEditorOpen") && (bool)Application.Current.Properties["emailEditorOpen"] == true)
            {
                //make sure email editor is open only once
                return;
            }
            Application.Current.Properties["emailEditorOpen"] = true;
            var p = new NavigationParameters();
            p.Add("id", questionIdAndText.Id);
            p.Add("text", questionIdAndText.Text);

            _navigationService.NavigateAsync("EmailEditorPage", p);
        }
        
        /// <summary>
        /// Returns to the previous page with the update flag and the article id, which may be null.
        /// </summary>
        protected async void DoClosePage()
        {
            var p = new NavigationParameters();
            p.Add("key_update_sections", ShouldUpdateInfo);
            p.Add("goToarticleId", ArticleId);
            await _navigationService.GoBackAsync(p);
        }

        /// <summary>
        /// Goes to the article only when it has a master parent folder; otherwise it shows an alert
        /// and stops without saving.
        /// </summary>
        protected async void DoGoToArticle()
        {
            var masterParentFolderId = _contentRepository.GetMasterParentFolderId(ArticleId);

            if(string.IsNullOrWhiteSpace(masterParentFolderId))
            {
                await _dialogService.DisplayAlertAsync((string)Xamarin.Forms.Application.Current.Resources["GoToArticleMissingTitle"], (string)Xamarin.Forms.Application.Current.Resources["GoToArticleMissingMessage"], "OK");
                return;
            }

            try
            {
                // Saves before leaving. A save error is logged without stopping the navigation,
                // and the cancel result is not checked, so navigation goes ahead either way.
                await SaveUserContent();
            }
            catch (Exception e)
            {
                await _errorLog.PostErrorMessage(_contentRepository, e.Message, e.StackTrace);
            }
            // An absolute URI replaces the navigation stack with the carousel and passes the
            // article id.
            await _navigationService.NavigateAsync($"/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?goToarticleId={ArticleId}");
        }
        protected async void DoDeleteContent()
        {
            // ConfirmEvent returns false if the dialog itself fails, so a failing dialog also
            // cancels the delete.
            if (!await ConfirmEvent("Delete", "Are you sure you want to permanently delete this?", "Delete", "Cancel"))
            {
                return;
            }

            // The root node id chooses which user data manager marks the content deleted and
            // uploads it. The save path makes the same choice from the RootParentId resource
            // instead.
            if(_contentRepository.GetRootNodeId() == "2958B82C-F178-4975-924A-D7E4572DF252")
            {
                var userDataManager = new VALMEMEXUserDataManager(_contentRepository, _eventAggregator, _errorLog);
                userDataManager.MarkDeletedUserContent(UserContent.Id);
                userDataManager.UpploadUserContentToServer();
            }
            else
            {
                var userDataManager = new BaseUserDataManager(_contentRepository, _eventAggregator, _errorLog);
                userDataManager.MarkDeletedUserContent(UserContent.Id);
                userDataManager.UpploadUserContentToServer();
            }


            // Tells the previous page to refresh its sections after the delete.
            ShouldUpdateInfo = true;
            DoClosePage();
        }
        /// <summary>
        /// Returns true only when the user taps the yes word; it returns false on the no word or
        /// when the dialog throws.
        /// </summary>
        async Task<bool> ConfirmEvent(string header, string title, string yesWord, string noWord)
        {
            try
            {
                return await _dialogService.DisplayAlertAsync(header, title, yesWord, noWord);
            }
            catch (Exception ec)
            {
                await _errorLog.PostErrorMessage(_contentRepository, ec.Message, ec.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// To be called from a view model. Sets unit count for CPD from the given text, parses the text and calculates points.
        /// </summary>
        /// <param name="newUnitCount">Text entry</param>
        public void SetUnitsCountForCPD(string newUnitCount)
        {
            // Blank input is ignored without logging, and any text that fails integer parsing is
            // logged and changes nothing. For example, "3" with a multiplier of 1.5 sets
            // UnitsCount to 3 and Points to 4.5, while "2.5" is only logged.
            if (string.IsNullOrWhiteSpace(newUnitCount)) { return; }
            int units;
            if (Int32.TryParse(newUnitCount, out units))
            {
                UnitsCount = units;
                CalculateCPDPoints();
            }
            else
            {
                _errorLog.PostErrorMessage(_contentRepository, "Could not parse newUnitCount in SetUnitsCountForCPD()", "newUnitCount value is: " + newUnitCount);
            }
        }
        /// <summary>
        /// Calculates Points based on UnitsCount and CPDPointsMultiplier
        /// </summary>
        internal void CalculateCPDPoints()
        {
            // With the multiplier still 0, Points is 0 whatever the unit count.
            Points = UnitsCount* CPDPointsMultiplier;
        }
        /// <summary>
        /// To be called from xaml code behind. Recalculates Points based on info from text enty and CPDPointsMultiplier without affecting UnitsCount.
        /// </summary>
        /// <param name="newUnitCount"></param>
        public void RecalculatePointsForCPD(string newUnitCount)
        {
            // Unlike SetUnitsCountForCPD, this leaves UnitsCount as it was, so a later
            // CalculateCPDPoints (for example after a select-list return) goes back to the stored
            // count.
            if (string.IsNullOrWhiteSpace(newUnitCount)) { return; }

            int units;
            if (Int32.TryParse(newUnitCount, out units))
            {
                Points = units * CPDPointsMultiplier;
            }
            else
            {
                _errorLog.PostErrorMessage(_contentRepository, "Could not parse newUnitCount in RecalculatePointsForCPD()", "newUnitCount value is: " + newUnitCount);
            }
        }

        /// <summary>
        /// Resolves UserContent from one of three sources: the stored id, the existing content of
        /// this type for the article, or a new empty item. It then builds the questions and maps
        /// the answers onto them.
        /// </summary>
        protected async Task LoadForm()
        {
            if (!string.IsNullOrEmpty(_userContentId))
            {
                // A content id that still finds nothing after retrying shows an alert and
                // navigates back.
                UserContent = await TryLoadUserContent();
                if (UserContent == null)
                {
                    // An application-wide flag keeps a second "Missing content" alert from
                    // stacking while one is open; it is cleared once the alert is dismissed.
                    if (Application.Current.Properties.ContainsKey("IsFormPagePopupMessageOpen") && (bool)Application.Current.Properties["IsFormPagePopupMessageOpen"] == true)
                    {
                        //check if popup is open; if so dont open another
                        return;
                    }
                    Application.Current.Properties["IsFormPagePopupMessageOpen"] = true;
                    await _dialogService.DisplayAlertAsync("Missing content", "There was a problem loading this item.", "Go Back");
                    Application.Current.Properties["IsFormPagePopupMessageOpen"] = false;
                    await _navigationService.GoBackAsync();
                    return;
                }
                // The stored ContentType is parsed ignoring case and replaces formType; an unknown
                // name throws to the caller.
                formType = (FormType)Enum.Parse(typeof(FormType), UserContent.ContentType, true);
                if (formType == FormType.Formal || formType == FormType.Informal)
                {
                    ShowPointsCalculator = true;
                }
                ArticleId = UserContent.ArticleId;

                UserAnswers = JsonConvert.DeserializeObject<List<LearningQuestionAnswer>>(UserContent.Content);
            }
            else if (!string.IsNullOrEmpty(ArticleId))
            {
                // Returns null when the article has no content of this type yet, which leads to
                // the new-item branch below.
                UserContent = _contentRepository.GetUserContentOfTypeForArticleId(ArticleId, formType);
            }

            if (UserContent == null)
            {
                // A new item gets a fresh CpdGuid and empty Content.
                UserContent = new UserContent();
                UserContent.CpdGuid = Guid.NewGuid().ToString();
                UserContent.Content = string.Empty;
            }

            Form = _contentRepository.GetFormForType(formType);
            Title = Form?.Name;

            // Runs for all three sources. Empty Content deserializes to null, so MapAnswers
            // returns without mapping.
            UserAnswers = JsonConvert.DeserializeObject<List<LearningQuestionAnswer>>(UserContent.Content);
            CanBeDeleted = !string.IsNullOrEmpty(UserContent.Id);
            IsRelatedToArticle = !string.IsNullOrEmpty(ArticleId);
            // An article id counts as related only if it parses as a Guid other than Guid.Empty; a
            // non-Guid string makes IsRelatedToArticle false.
            if (IsRelatedToArticle)
            {
                Guid g;
                if (Guid.TryParse(ArticleId, out g) && g != Guid.Empty)
                {
                    IsRelatedToArticle = true;
                }
                else
                {
                    IsRelatedToArticle = false;
                }
            }
            // The go-to-article button needs both a valid article and a page that was not opened
            // from that article.
            CanRedirectToArticle = IsRelatedToArticle && IsNotRedirectedFromArticle;
            // The GoToArticleButtonIsOnTop resource places the button, so at most one of the top
            // and bottom flags is true.
            ShowGoToArticleOnTop = (bool)Xamarin.Forms.Application.Current.Resources["GoToArticleButtonIsOnTop"] && CanRedirectToArticle;
            ShowGoToArticleBottom = (bool)Xamarin.Forms.Application.Current.Resources["GoToArticleButtonIsOnTop"] == false && CanRedirectToArticle;
            // InitQuestions must run first, because MapAnswers writes into the Items it creates.
            InitQuestions();
            MapAnswers();
        }

        async Task<UserContent> TryLoadUserContent()
        {
            // After one immediate attempt fails, the loop makes up to 11 more, waiting 500 ms
            // after each miss: retry_count stops at 11, adding about 5.5 seconds at most. It
            // returns null if all attempts fail.
            UserContent userContent = _contentRepository.GetUserContentForId(_userContentId);
            int retry_count = 0;
            if (userContent == null)
            {
                do
                {
                    userContent = _contentRepository.GetUserContentForId(_userContentId);
                    retry_count++;
                    if (userContent == null)
                    {
                        await Task.Delay(500);
                    }
                }
                while (userContent == null && retry_count <= 10);
            }
            return userContent;
        }

        protected async void DoSaveForm()
        {
            try
            {
                // The page closes and the analytics event is sent only when the save was not
                // cancelled at the date warning. On an exception the error is logged and the page
                // stays open.
                var isCanceled = await SaveUserContent();
                if (!isCanceled)
                {
                    ShouldUpdateInfo = true;
                    PushEvent(UserContent);
                    DoClosePage();
                }
            }
            catch (Exception e)
            {
                await _errorLog.PostErrorMessage(_contentRepository, e.Message, e.StackTrace);
            }
        }

        /// <summary>
        /// Returns true when the user cancels the CPD date warning. In that case nothing is saved,
        /// but UserAnswers has already been partly rebuilt.
        /// </summary>
        async Task<bool> SaveUserContent()
        {
            bool isCanceled = false;
            string contentName = string.Empty;
            if (UserContent == null)
            {
                UserContent = new UserContent();
				UserContent.CpdGuid = Guid.NewGuid().ToString();
            }

            UserAnswers= new List<LearningQuestionAnswer>();
            foreach (FormQuestion question in Items)
            {
                // The answer to question "1" becomes the content's Name.
                if (string.Equals(question.Id, "1"))
                {
                    //get Content name
                    contentName = question.QuestionAnswer;
                }
                if (String.Equals(question.Id, "14")) // 14 is date for CPD points
                {
                    // An empty date defaults to today's UTC date in yyyy-MM-dd format and is
                    // written back into the question, so the saved answer holds it.
                    if (string.IsNullOrWhiteSpace(question.QuestionAnswer))
                    {
                        question.QuestionAnswer = DateTime.UtcNow.ToString("yyyy-MM-dd");
                    }

                    if (!DoesSelectedYearMatchCurrentCPDYear(question.QuestionAnswer))
                    {
                        if (!await _dialogService.DisplayAlertAsync("CPD date warning", "Selected date is different from current CPD year", "Continue", "Cancel"))
                        {
                            isCanceled = true;
                            return isCanceled;
                        }
                    }                    
                }
                var answer = new LearningQuestionAnswer() { Id = question.Id,QuestionText=question.QuestionText, Answer = question.QuestionAnswer };
                UserAnswers.Add(answer);
                // Each CPDPoints question is followed by an extra answer with Id "0" that holds
                // Points as text, for example "4.5". MapAnswers reads it back when restoring
                // question "21".
                if (question.InputType == "CPDPoints")
                {
                    var ptsAnswer = new LearningQuestionAnswer() { Id = "0", QuestionText="Points", Answer = string.Format("{0}", Points) };
                    UserAnswers.Add(ptsAnswer);
                }

            }

            UserContent.UserId = _contentRepository.GetCurrentUserId();
            UserContent.Content = JsonConvert.SerializeObject(UserAnswers);
            UserContent.ArticleId = ArticleId;
            UserContent.ContentType = formType.ToString();
            // The UTC timestamp is written with seven fractional-second digits.
            UserContent.UpdateDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff");
            UserContent.Name = contentName;
            UserContent.Deleted = false;

            // The root node comes from the RootParentId application resource here, while delete
            // asks the repository; a missing resource selects the base manager.
            var currentRootNode = Application.Current.Resources["RootParentId"];
            var supportValmemexUser = false;
            if (currentRootNode != null && (string)currentRootNode == "2958B82C-F178-4975-924A-D7E4572DF252")
            {
                supportValmemexUser = true;
            }

            if (supportValmemexUser)
            {
                var userDataManager = new VALMEMEXUserDataManager(_contentRepository, _eventAggregator, _errorLog);
                userDataManager.SaveUserContent(UserContent);
            }
            else
            {
                var userDataManager = new BaseUserDataManager(_contentRepository, _eventAggregator, _errorLog);
                userDataManager.SaveUserContent(UserContent);
            }
            return isCanceled;
        }
        private bool DoesSelectedYearMatchCurrentCPDYear(string questionAnswer)
        {
            // Returns false only when both the date and the active CPD year parse and their years
            // differ. An active year that does not parse counts as a match, and a date that does
            // not parse is logged and also counts as a match.
            bool dateMatchesCurrentCPDYear = true;
            DateTime dt = new DateTime();
            if (DateTime.TryParse(questionAnswer, out dt))
            {
                int currentCPDYear = 0;
                if (Int32.TryParse(_contentRepository.GetCurrentUserActiveCPDYear(), out currentCPDYear))
                {
                    if (dt.Year != currentCPDYear)
                    {
                        // year doesn't match
                        dateMatchesCurrentCPDYear = false;
                    }
                }
            }
            else
            {
                _errorLog.PostErrorMessage(_contentRepository, "Could not parse current year in DoesSelectedYearMatchCurrentCPDYear(string questionAnswer)", "_contentRepository.GetCurrentUserCPDYear() value is: " + _contentRepository.GetCurrentUserCPDYear());
            }
            return dateMatchesCurrentCPDYear;
        }
        protected void InitQuestions()
        {
            // Needs a non-null Form, whose Questions JSON supplies the question ids and any preset
            // answers.
            List<FormQuestion> questions = JsonConvert.DeserializeObject<List<FormQuestion>>(Form.Questions);
            Items = questions;
            foreach (var item in questions)
            {
                // Question text and input type come from the repository by id; ids that are not
                // found keep only what the form JSON held.
                var question = _contentRepository.GetQuestionForId(item.Id);
                if (question != null)
                {
                    item.QuestionText = question.QuestionText;
                    item.InputType = question.InputType;

                    // Unanswered select lists show the placeholder "Select from list" as their
                    // answer.
                    if ((question.InputType == "SelectList" || question.InputType == SELECTLIST_FORMTYPE) && string.IsNullOrWhiteSpace(item.QuestionAnswer))
                    {
                        item.QuestionAnswer = "Select from list";
                    }

                    if (String.Equals(item.Id, "1"))
                    {
                        //get Content name
                        if (ArticleId != null)
                        {
                            item.QuestionAnswer = _contentRepository.GetTitleForArticleHtml(ArticleId);
                        }
                    }
                }
            }
        }
        protected void MapAnswers()
        {
            // Nothing is mapped for new content, so the questions keep their defaults from
            // InitQuestions.
            if (UserAnswers == null)
            {
                return;
            }

            // Answer ids must be unique, because a repeated id makes Dictionary.Add throw to the
            // caller.
            Dictionary<string, string> answersById = new Dictionary<string, string>();
            foreach (var answer in UserAnswers)
            {
                answersById.Add(answer.Id, answer.Answer);
            }

            foreach (var question in Items)
            {
                if (answersById.ContainsKey(question.Id))
                {
                    question.QuestionAnswer = answersById[question.Id];
                    // Question "21" restores Points from the extra "0" answer written at save
                    // time; if that entry is missing, the lookup throws.
                    if (question.Id == "21") //points
                    {
                        Points = float.Parse(answersById["0"]);
                    }
                    // For select lists other than question "20", the multiplier is restored by
                    // matching the saved display name to an option name, and no match gives 0.
                    // Empty options return from the whole method, skipping the remaining questions
                    // and the recalculation below.
                    if (question.InputType == "SelectList" && question.Id != "20")
                    {
                        string options = _contentRepository.GetFormSelectListOptionsForId(question.Id);
                        if (string.IsNullOrWhiteSpace(options)) { return; }
                        var selectOptions = JsonConvert.DeserializeObject<List<SelectListItem>>(options);

                        CPDPointsMultiplier = selectOptions.FirstOrDefault(x => x.Name == question.QuestionAnswer)?.Value ?? 0;
                    }
                }
            }
            // Recomputes Points from the current UnitsCount and the restored multiplier.
            CalculateCPDPoints();
        }


        /// <summary>
        /// Sends a completed-content analytics event whose value names the form type; types not
        /// listed here send an empty value.
        /// </summary>
        protected void PushEvent(UserContent userContent)
        {
            string eventValue = string.Empty;
            switch (formType)
            {
                case FormType.PlannedLearning:
                    eventValue = "planned_learning";
                    break;
                case FormType.UnplannedLearning:
                    eventValue = "unplanned_learning";
                    break;
                case FormType.MCQ:
                    eventValue = "multiple_choice_question";
                    break;
                case FormType.ReflectiveAccount:
                    eventValue = "reflective_account";
                    break;
                case FormType.PeerDiscussion:
                    eventValue = "peer_discussion";
                    break;
                case FormType.NotesBookmarks:
                    // A note-bookmark needs every answer to be non-empty. One empty answer makes
                    // it "bookmark", and an empty answer list stays "bookmark_note".
                    bool isNote = true;
                    foreach (LearningQuestionAnswer answer in UserAnswers)
                    {
                        if (string.IsNullOrEmpty(answer.Answer))
                        {
                            isNote = false;
                        }
                    }
                    eventValue = isNote ? "bookmark_note" : "bookmark";
                    break;
                default:
                    break;
            }


            var log = new AnalyticsEvent
            {
                Key = "completed_user_content",
                Value = eventValue,
                UserInfoKey = "user_authentication_id",
                UserInfoValue = _contentRepository.GetCurrentUserId()
            };
            _analytics.PushNavigationEvent(log);
        }

    }
}
