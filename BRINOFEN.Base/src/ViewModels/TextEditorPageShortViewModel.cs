/*
 * Backs a short text editor for answering a form question. The constructor wires the commands and
 * immediately pushes an "opened page" analytics event tagged with the current user id. Initialize
 * takes the question id, the initial text and an optional limit, and looks up the question text as
 * the page title. Saving rejects text longer than 250 characters with an alert. Otherwise it
 * navigates back, passing the question id and the text to the previous page. Reaching the limit
 * only raises a bindable flag.
 */
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;
using Prism.Services;
using System;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Events;
using BRINOFEN.Base.Events;

namespace BRINOFEN.Base.ViewModels
{
    public class TextEditorPageShortViewModel : BaseViewModel
    {
        IPageDialogService _dialogService = null;
        Repository _contentRepository;
        private readonly IAnalytics _analytics;
        public const string PAGE_NAME = "TextEditorPage";

        /// <summary>
        /// Set from the "id" parameter in Initialize and sent back on save. It stays empty if
        /// Initialize did not receive both id and text.
        /// </summary>
        string TestQuestionId = string.Empty;
        string Text = string.Empty;

        #region -BindableProperties-

        private string _editorText;
        public string EditorText
        {
            get => _editorText;
            set
            {
                SetProperty(ref _editorText, value);
            }
        }

        private string _plainText;
        public string PlainText
        {
            get => _plainText;
            set
            {
                SetProperty(ref _plainText, value);
            }
        }

        /// <summary>
        /// Taken from the optional "textLimit" parameter and left at 0 when it is absent. The save
        /// check below compares against a fixed 250, independent of this value.
        /// </summary>
        private int _editorTextLimit;
        public int EditorTextLimit
        {
            get => _editorTextLimit;
            set
            {
                SetProperty(ref _editorTextLimit, value);
            }
        }
        /// <summary>
        /// Set to true by DoMaxLimitReached; nothing in this class sets it back to false.
        /// </summary>
        private bool _reachedMaxLimit;
        public bool ReachedMaxLimit
        {
            get => _reachedMaxLimit;
            set
            {
                SetProperty(ref _reachedMaxLimit, value);
            }
        }

        private double _editorHeight = 250;
        public double EditorHeight
        {
            get => _editorHeight;
            set
            {
                SetProperty(ref _editorHeight, value);
            }
        }

        public DelegateCommand ClosePage { get; set; }
        public DelegateCommand<string> SaveText { get; set; }
        public DelegateCommand<string> MaxLimitReached { get; set; }
        #endregion

        public TextEditorPageShortViewModel(
            INavigationService navigationService, 
            IPageDialogService dialogService,
            Repository contentRepository,
            IAnalytics analytics) : base(navigationService)
        {
            _dialogService = dialogService;
            _contentRepository = contentRepository;
            _analytics = analytics;
            _dialogService = dialogService;

            SaveText = new DelegateCommand<string>(DoSaveText);
            MaxLimitReached = new DelegateCommand<string>(DoMaxLimitReached);
            ClosePage = new DelegateCommand(DoClosePage);
            // Runs during construction, so the analytics event is pushed once per instance, before
            // Initialize.
            PushEvent();
        }

        public override void Initialize(INavigationParameters parameters)
        {
            // Both "id" and "text" must be present. If either is missing, nothing is set and the
            // editor starts empty with no title.
            if(
                parameters != null && 
                parameters.ContainsKey("id") &&
                parameters != null && 
                parameters.ContainsKey("text"))
            {
                TestQuestionId = (string)parameters["id"];
                // The page title is the question's text, fetched from the repository by id.
                Title = _contentRepository.GetFormQuestionTextById(TestQuestionId);
                PlainText = (string)parameters["text"]; 
                if(parameters.ContainsKey("textLimit"))
                {
                    // The cast requires the stored value to be an int.
                    EditorTextLimit = (int)parameters["textLimit"]; 
                }
            }
        }

        /// <summary>
        /// Only raises ReachedMaxLimit for the view to react to; no dialog is shown here.
        /// </summary>
        private async void DoMaxLimitReached(string maxLength)
        {
            ReachedMaxLimit = true;
        }

        public async void DoSaveText(string selectedItem)
        {
            // Exactly 250 characters is accepted. At 300 characters the alert reads "You have
            // added 300 characters. The limit is 250" and the page stays open. Null text skips the
            // check and is sent back as is.
            if (PlainText != null && PlainText.Length > 250)
            {
                await _dialogService.DisplayAlertAsync("Max Length Exceeded",
                                                       $"You have added {PlainText.Length} characters. The limit is {250}",
                                                       "OK");
            }
            else
            {
                // The previous page receives the answer under the keys "testQuestionId" and
                // "editorText".
                var paramList = new NavigationParameters()
                    {
                        {"testQuestionId", TestQuestionId },
                        {"editorText", PlainText }
                    };

                await _navigationService.GoBackAsync(paramList);
            }
        }

        /// <summary>
        /// Navigates back without parameters, so the previous page gets no text.
        /// </summary>
        private void DoClosePage()
        {
            _navigationService.GoBackAsync();
        }

        private void PushEvent()
        {
            // The event records the page opening under "opened_page" and identifies the user by
            // the repository's current user id.
            var analyticsEvent = new AnalyticsEvent();
            analyticsEvent.Key = "opened_page";
            analyticsEvent.Value = "opened_page_texteditor";
            analyticsEvent.UserInfoKey = "user_authentication_id";
            analyticsEvent.UserInfoValue = _contentRepository.GetCurrentUserId();
            _analytics.PushNavigationEvent(analyticsEvent);
        }
    }
}
