/*
 * Backs the full-length text editor for answering a form question. It follows the same flow as the
 * short editor: the constructor wires commands and pushes an "opened page" analytics event, and
 * Initialize reads the question id, text and optional limit and sets the title from the
 * repository. Saving enforces a fixed 15000-character ceiling. Text within the ceiling is returned
 * to the previous page through navigation parameters, and longer text is refused with an alert.
 * Reaching the editor limit shows a dialog rather than setting a flag.
 */
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System;

namespace BRINOFEN.Base.ViewModels
{
    public class TextEditorPageViewModel : BaseViewModel
    {
        IPageDialogService _dialogService = null;
        Repository _contentRepository;
        private readonly IAnalytics _analytics;
        private readonly IErrorLog _errorLog;
        /// <summary>
        /// Has the same value as TextEditorPageShortViewModel.PAGE_NAME.
        /// </summary>
        public const string PAGE_NAME = "TextEditorPage";

        /// <summary>
        /// Set from the "id" parameter and returned on save; stays empty unless Initialize received
        /// both id and text.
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
        /// Filled from the optional "textLimit" parameter and 0 otherwise. DoSaveText checks
        /// against 15000, not against this value.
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

        public TextEditorPageViewModel(INavigationService navigationService,
                                       IPageDialogService dialogService,
                                       Repository contentRepository,
                                       IAnalytics analytics,
                                       IErrorLog errorLog) : base(navigationService)
        {
            _dialogService = dialogService;
            _contentRepository = contentRepository;
            _analytics = analytics;
            _dialogService = dialogService;
            _errorLog = errorLog;
            SaveText = new DelegateCommand<string>(DoSaveText);
            MaxLimitReached = new DelegateCommand<string>(DoMaxLimitReached);
            ClosePage = new DelegateCommand(DoClosePage);
            // Runs in the constructor, so each instance pushes one analytics event before
            // Initialize is called.
            PushEvent();
        }

        public override void Initialize(INavigationParameters parameters)
        {
            // Both keys are required together. With only one of them, the title, text and limit
            // all keep their defaults.
            if (
                parameters != null &&
                parameters.ContainsKey("id") &&
                parameters != null &&
                parameters.ContainsKey("text"))
            {
                TestQuestionId = (string)parameters["id"];
                // The title shown is the question text looked up in the repository by id.
                Title = _contentRepository.GetFormQuestionTextById(TestQuestionId);
                PlainText = (string)parameters["text"];
                if (parameters.ContainsKey("textLimit"))
                {
                    // The stored value must be an int for this cast.
                    EditorTextLimit = (int)parameters["textLimit"];
                }
            }
        }

        /// <summary>
        /// The maxLength string is inserted directly into the message: "20" produces "...character
        /// limit - 20!".
        /// </summary>
        private async void DoMaxLimitReached(string maxLength)
        {
            await _dialogService.DisplayAlertAsync("Max Length",
                   "You have reached the maxinmum character limit - " + maxLength + "!",
                   "OK");
        }

        public async void DoSaveText(string selectedItem)
        {
            // Exactly 15000 characters passes. 15001 characters shows the alert and keeps the page
            // open. Null text bypasses the check.
            if (PlainText != null && PlainText.Length > 15000)
            {
                await _dialogService.DisplayAlertAsync("Max Length Exceeded",
                                                       $"You have added {PlainText.Length} characters. The limit is {15000}",
                                                       "OK");
            }
            else
            {
                // These keys, "testQuestionId" and "editorText", carry the answer back to the page
                // that opened the editor.
                var paramList = new NavigationParameters()
                    {
                        {"testQuestionId", TestQuestionId },
                        {"editorText", PlainText }
                    };

                await _navigationService.GoBackAsync(paramList);
            }
        }
        /// <summary>
        /// Leaves without parameters, so nothing is saved back to the previous page; the task is
        /// not awaited.
        /// </summary>
        private void DoClosePage()
        {
            _navigationService.GoBackAsync();
        }

        private void PushEvent()
        {
            // The event marks the page opening and carries the current user id from the
            // repository.
            var analyticsEvent = new AnalyticsEvent();
            analyticsEvent.Key = "opened_page";
            analyticsEvent.Value = "opened_page_texteditor";
            analyticsEvent.UserInfoKey = "user_authentication_id";
            analyticsEvent.UserInfoValue = _contentRepository.GetCurrentUserId();
            _analytics.PushNavigationEvent(analyticsEvent);
        }
    }
}
