/*
 * Backs a page where the user types an email address twice and returns it to the previous page.
 * Initialize takes the question id and starting text from navigation parameters and uses the id to
 * look up the page title. The SaveText command first checks the format of EditorText, then checks
 * that it equals ConfirmEditorText. It either shows a validation message or navigates back
 * carrying the id and the address. Creating the view model also records one analytics event for
 * opening the page.
 */
using System;
using System.Text.RegularExpressions;


using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.Models.Analytic;

namespace BRINOFEN.Base.ViewModels
{
    public class EmailEditorPageViewModel : MasterDetailRoot.BaseViewModel
    {
        private IPageDialogService _dialogService;
        private Repository _contentRepository;
        private readonly IAnalytics _analytics;
        private readonly IErrorLog _errorLog;

        public const string PAGE_NAME = "EmailEditorPage";

        /// <summary>
        /// Stays empty unless Initialize receives both parameters, so a save without them sends
        /// back an empty id.
        /// </summary>
        private string TestQuestionId = string.Empty;
        private string _editorText;
        private string _confirmEditorText;
        private bool _showValidationMessage;
        private string _validationMessage;
        /// <summary>
        /// The editor starts 250 units tall until the view sets a new height.
        /// </summary>
        private double _editorHeight = 250;
        private string Text = string.Empty;

        public EmailEditorPageViewModel(INavigationService navigationService, IPageDialogService dialogService, Repository contentRepository, IAnalytics analytics, IErrorLog errorLog) : base(navigationService)
        {
            _dialogService = dialogService;
            _contentRepository = contentRepository;
            _analytics = analytics;
            _dialogService = dialogService;
            _errorLog = errorLog;

            SaveText = new DelegateCommand<String>(DoSaveText);
            ClosePage = new DelegateCommand(DoClosePage);

            PushEvent();
        }

        public string EditorText
        {
            get => _editorText;
            set => SetProperty(ref _editorText, value);
        }

        public string ConfirmEditorText
        {
            get => _confirmEditorText;
            set => SetProperty(ref _confirmEditorText, value);
        }

        public bool ShowValidationMessage
        {
            get => _showValidationMessage;
            set => SetProperty(ref _showValidationMessage, value);
        }

        public string ValidationMessage
        {
            get => _validationMessage;
            set => SetProperty(ref _validationMessage, value);
        }

        public double EditorHeight
        {
            get => _editorHeight;
            set => SetProperty(ref _editorHeight, value);
        }

        public DelegateCommand ClosePage { get; set; }

        public DelegateCommand<string> SaveText { get; set; }

        public override void Initialize(INavigationParameters parameters)
        {
            // Both "id" and "text" must be present; if either is missing, nothing is set and the
            // title keeps its prior value.
            if (parameters != null && parameters.ContainsKey("id") && parameters != null && parameters.ContainsKey("text"))
            {
                TestQuestionId = (string)parameters["id"];
                // The page title is the form question text found by the passed id, not a fixed
                // string.
                Title = _contentRepository.GetFormQuestionTextById(TestQuestionId);
                EditorText = (string)parameters["text"];
            }
        }

        public bool ValidateEmail(string email)
        {
            // The domain part must end in a dot and at least two letters, so an address like
            // "a@host" without a top-level part is rejected. A dot or hyphen must be followed by a
            // letter or digit; each character is matched once, so a long address without an at
            // sign fails at once instead of backtracking.
            Regex regex = new Regex("^[A-Za-z0-9\"_](?:[a-zA-Z0-9\\+\"_]|[\\.\\-](?=[a-zA-Z0-9\\+\"_]))*@[A-Za-z0-9](?:[A-Za-z0-9]|[\\.\\-](?=[A-Za-z0-9]))*\\.[A-Za-z]{2,}$");

            try
            {
                // Null, empty and whitespace-only input return false before the pattern runs.
                if (string.IsNullOrWhiteSpace(email))
                {
                    return false;
                }
                return regex.IsMatch(email);
            }
            catch (Exception exception)
            {
                // A failure is logged through the repository and reported as an invalid address
                // rather than thrown.
                _errorLog.PostErrorMessage(_contentRepository, exception.Message, exception.StackTrace);
                return false;
            }
            finally
            {
                regex = null;
            }
        }

        public async void DoSaveText(string selectedItem)
        {
            if (!ValidateEmail(EditorText))
            {
                ValidationMessage = "Please add a valid email address.";
                ShowValidationMessage = true;
            }
            else if (EditorText != ConfirmEditorText)
            {
                ValidationMessage = "The email doesn't match.";
                ShowValidationMessage = true;
            }
            else
            {
                // The previous page reads the result under the keys "testQuestionId" and
                // "emailText".
                var dataToPass = new NavigationParameters();
                dataToPass.Add("testQuestionId", TestQuestionId);
                dataToPass.Add("emailText", EditorText);
                await _navigationService.GoBackAsync(dataToPass);
            }

        }

        private void DoClosePage()
        {
            // Goes back without parameters, so the previous page gets no address and any typed
            // text is dropped.
            _navigationService.GoBackAsync();
        }

        #region Analytics
        /// <summary>
        /// Runs from the constructor, before Initialize, so the event tags only the current user id
        /// and not the question.
        /// </summary>
        private void PushEvent()
        {
            // Track event
            AnalyticsEvent analyticsEvent = new AnalyticsEvent();
            analyticsEvent.Key = "opened_page";
            analyticsEvent.Value = "opened_page_emaileditor";
            analyticsEvent.UserInfoKey = "user_authentication_id";
            analyticsEvent.UserInfoValue = _contentRepository.GetCurrentUserId();
            _analytics.PushNavigationEvent(analyticsEvent);
        }
        #endregion
    }
}
