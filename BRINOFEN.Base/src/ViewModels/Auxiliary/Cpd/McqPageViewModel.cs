/*
 * Runs a true/false quiz for one article and records the outcome. OnNavigatedTo either sends the
 * user straight back to the article or loads the article's test, whose Questions JSON becomes the
 * questions list. CurrentQuestion is the shared cursor: DoProceed and GoBack move it,
 * OpenQuestionAtIndex shows the question under it and restores any earlier tick, and
 * SaveQuestionAnswer writes the tick back into the list. When the cursor passes the last question,
 * Finish scores the list, saves the result as user content, sends an analytics event and opens the
 * result page.
 */
using System.Collections.Generic;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using BRINOFEN.Base.Services.UserData;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels.Auxiliary.Cpd
{
    public class McqPageViewModel : BaseViewModel
    {
        public const string PAGE_NAME = "McqPage";
        public const string KEY_ARTICLE_ID = "a_id";
        public const string KEY_RETURN_TO_ARTICLE = "return_to_a";

        private bool _trueTicked;
        private bool _falseTicked;
        private bool _hasPreviousQuestions;
        private int _questionCount;
        /// <summary>
        /// Zero-based index into questions; the label shown to the user adds one to it.
        /// </summary>
        private int _currentQuestion;

        /// <summary>
        /// Holds the already formatted label, not the raw number handed to the setter.
        /// </summary>
        private string _questionFormat;

        private bool _correctAnswer;
        private string _question;

        /// <summary>
        /// Null until a test whose Questions JSON is non-empty has been loaded.
        /// </summary>
        private List<TestQuestion> questions;

        private readonly Repository _contentRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly IAnalytics _analytics;
        private readonly IErrorLog _errorLog;

        public string QuestionText
        {
            get => _question;
            private set => SetProperty(ref _question, value);
        }

        public bool CorrectAnswer
        {
            get => _correctAnswer;
            private set => SetProperty(ref _correctAnswer, value);
        }

        public DelegateCommand ClosePage { get; set; }
        public DelegateCommand OpenNextQuestion { get; set; }
        public DelegateCommand OpenPreviousQuestion { get; set; }
        public DelegateCommand<object> ToggleButton { get; set; }

        public int QuestionCount
        {
            get { return _questionCount; }
            set { SetProperty(ref _questionCount, value); }
        }

        public string QuestionNumber { get; set; }

        public bool TrueTicked
        {
            get => _trueTicked;
            set => SetProperty(ref _trueTicked, value);
        }

        public bool FalseTicked
        {
            get => _falseTicked;
            set => SetProperty(ref _falseTicked, value);
        }

        public DelegateCommand OnTrueClick { get; set; }
        public DelegateCommand OnFalseClick { get; set; }

        public int CurrentQuestion
        {
            get { return _currentQuestion; }
            set { SetProperty(ref _currentQuestion, value); }
        }

        public string QuestionFormat
        {
            get { return _questionFormat; }
            // The setter wraps whatever it is given, so assigning "2" with QuestionCount 5 stores
            // "Question 2/5", and the constructor's empty string gives "Question /0" before any
            // test loads.
            set { SetProperty(ref _questionFormat, $"Question {value}/{QuestionCount}"); }
        }

        public bool HasPreviousQuestions
        {
            get { return _hasPreviousQuestions; }
            set { SetProperty(ref _hasPreviousQuestions, value); }
        }

        public string ArticleId { get; private set; }
        public McqTest Test { get; private set; }

        public McqPageViewModel(INavigationService navigationService, Repository contentRepository,
            IEventAggregator eventAggregator, IAnalytics analytics, IErrorLog errorLog) : base(navigationService)
        {
            _analytics = analytics;
            _eventAggregator = eventAggregator;
            _contentRepository = contentRepository;
            _errorLog = errorLog;

            ClosePage = new DelegateCommand(DoClosePage);
            OpenNextQuestion = new DelegateCommand(DoProceed);
            OpenPreviousQuestion = new DelegateCommand(GoBack);
            OnTrueClick = new DelegateCommand(DoTickTrue);
            OnFalseClick = new DelegateCommand(DoTickFalse);

            QuestionText = string.Empty;
            QuestionFormat = string.Empty;
            Title = string.Empty;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Both keys must be present for the return shortcut. A true flag goes back with the
            // article id under "goToarticleId" and skips loading the test.
            if (parameters.ContainsKey(KEY_RETURN_TO_ARTICLE) && parameters.ContainsKey(KEY_ARTICLE_ID))
            {
                this.ArticleId = (string)parameters[KEY_ARTICLE_ID];

                if ((bool) parameters[KEY_RETURN_TO_ARTICLE])
                {
                    var returnParameters = new NavigationParameters
                    {
                        { "goToarticleId", ArticleId }
                    };
                    await _navigationService.GoBackAsync(returnParameters);
                    return;
                }
            }

            // Also reached when the return flag is false, in which case ArticleId is read a second
            // time and the test loads normally.
            if (parameters.ContainsKey(KEY_ARTICLE_ID))
            {
                ArticleId = (string) parameters[KEY_ARTICLE_ID];
                Title = _contentRepository.GetTitleForArticleHtml(ArticleId);

                Test = _contentRepository.GetTestForArticleId(ArticleId);
                SetQuestions(Test);
            }
        }

        private void GoBack()
        {
            // Moves the cursor back one and redisplays that question; OpenQuestionAtIndex restores
            // the tick saved for it.
            CurrentQuestion--;
            OpenQuestionAtIndex(CurrentQuestion);
        }

        private void DoTickFalse()
        {
            // Keeps the two ticks mutually exclusive; DoProceed and SaveQuestionAnswer both read
            // this pair of flags.
            FalseTicked = true;
            TrueTicked = false;
        }

        private void DoTickTrue()
        {
            TrueTicked = true;
            FalseTicked = false;
        }

        private void ClearAnswer()
        {
            TrueTicked = false;
            FalseTicked = false;
        }

        private void DoClosePage()
        {
            _navigationService.GoBackAsync();
        }

        private void DoProceed()
        {
            // hasn't answered
            if (!FalseTicked && !TrueTicked)
            {
                return;
            }

            // Trace with three questions: answering index 2 saves it and moves the cursor to 3,
            // which equals the count, so Finish runs instead of opening another question.
            if (CurrentQuestion < questions.Count)
            {
                SaveQuestionAnswer(CurrentQuestion);
                CurrentQuestion++;


                if (CurrentQuestion == questions.Count)
                {
                    Finish();
                    return;
                }

                OpenQuestionAtIndex(CurrentQuestion);
            }
        }

        private void OpenQuestionAtIndex(int index)
        {
            var question = (TestQuestion)questions.GetItem(index);

            QuestionText = question?.Text;
            // The label comes from CurrentQuestion rather than index; every caller passes
            // CurrentQuestion, so the two agree.
            QuestionFormat = (CurrentQuestion + 1).ToString();
            HasPreviousQuestions = index > 0;

            // A question answered earlier re-runs the matching tick command, which sets both flags
            // as they were. Otherwise both flags are cleared so the previous question's tick does
            // not carry over.
            if (question.UserHasAnswered)
            {
                (question.UserAnswer ? OnTrueClick : OnFalseClick).Execute();
            }
            else
            {
                ClearAnswer();
            }
        }

        private void SaveQuestionAnswer(int index)
        {
            var question = (TestQuestion)questions.GetItem(index);

            // TrueTicked alone decides the answer; false here means False was ticked, because
            // DoProceed returns early when neither is ticked.
            question.UserAnswer = TrueTicked;
            question.UserHasAnswered = true;
        }

        private void SetQuestions(McqTest test)
        {
            if (string.IsNullOrEmpty(test.Questions))
            {
                return;
            }

            // Questions must be a JSON array of TestQuestion. The cursor is not reset, so the
            // first question shown is whatever CurrentQuestion holds, which is zero on a fresh
            // page.
            var list = JsonConvert.DeserializeObject<List<TestQuestion>>(test.Questions);
            this.questions = list;

            QuestionCount = list.Count;
            OpenQuestionAtIndex(CurrentQuestion);
        }

        private void Finish()
        {
            // Counts questions whose saved answer equals the correct one. Reaching the end means
            // stepping forward through every index, and each step saves that index, so every
            // question has an answer here.
            var result = 0;
            foreach (var question in questions)
            {
                if (question.UserAnswer == question.CorrectAnswer)
                {
                    result++;
                }
            }

            var resultPercent = GetResultPercent(result);
            // Pass or fail compares the raw number correct with ScoreNeeded, not the percentage.
            var isPassed = result >= Test.ScoreNeeded;

            Test.IsPassed = isPassed;
            // These change the loaded Test object in memory; only the UserContent below is handed
            // to a user-data manager here.
            Test.CountTaken++;

            var mcqResult = new McqResult()
            {
                TestIsPassed = isPassed,
                TestScore = resultPercent
            };

            var mcqResultJson = JsonConvert.SerializeObject(mcqResult);
            // The result is stored as JSON in Content. McqResultPageViewModel reads it back for
            // this article and the MCQ type, and CpdOptionsPageViewModel treats its presence as
            // the MCQ being done.
            var userContent = new UserContent()
            {
                CpdGuid = Guid.NewGuid().ToString(),
                UserId = _contentRepository.GetCurrentUserId(),
                UpdateDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fffffff"),
                ContentType = FormType.MCQ.ToString(),
                ArticleId = this.ArticleId,
                Content = mcqResultJson,
                Name = this.Title
        };
            
            // One fixed RootParentId value selects a dedicated user-data manager; any other value
            // uses BaseUserDataManager, and both get the same content.
            if ((string)Application.Current.Resources["RootParentId"] == @"2958B82C-F178-4975-924A-D7E4572DF252")
            {
                var userDataManager = new VALMEMEXUserDataManager(_contentRepository, _eventAggregator, _errorLog);
                userDataManager.SaveUserContent(userContent);
            }
            else
            {
                var userDataManager = new BaseUserDataManager(_contentRepository, _eventAggregator, _errorLog);
                userDataManager.SaveUserContent(userContent);
            }

            PushEvent();
            
            // The result page receives only the article id and IsFromMcq and reloads the score
            // from the saved user content, so the percent and pass flag given here are not
            // forwarded.
            OpenTestResult(resultPercent, isPassed);
        }

        private async void OpenTestResult(int resultPercent, bool isPassed)
        {
            var parameters = new NavigationParameters
            {
                { KEY_ARTICLE_ID, ArticleId },
                { "IsFromMcq", true }
            };


            try
            {
                await _navigationService.NavigateAsync(McqResultPageViewModel.PAGE_NAME, parameters);
            }
            catch (Exception e)
            {
                // A navigation failure is caught here and goes no further; its message is kept
                // only in a local variable.
                var message = e.Message;
            }
        }

        private int GetResultPercent(int result)
        {
            // Math.Round rounds halves to even by default: 2 of 3 gives 66.67 and then 67, while 1
            // of 8 gives 12.5 and then 12.
            return (int)Math.Round(100 * result / (double)QuestionCount);
        }

        private void PushEvent()
        {
            var analyticsEvent = new AnalyticsEvent();
            analyticsEvent.Key = $"completed_user_content";
            analyticsEvent.Value = "multiple_choice_question";
            analyticsEvent.UserInfoKey = "user_authentication_id";
            analyticsEvent.UserInfoValue = _contentRepository.GetCurrentUserId();

            // Sent through PushNavigationEvent with the current user's id attached under
            // "user_authentication_id".
            _analytics.PushNavigationEvent(analyticsEvent);
        }
    }
}
