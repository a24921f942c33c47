/*
 * Shows the stored MCQ outcome for one article. OnNavigatedTo reads the article id, then loads the
 * title and the saved MCQ user content. That content's JSON supplies the pass flag, the percentage
 * and the percentage as a fraction. The IsFromMcq flag read on arrival decides whether closing
 * rebuilds the navigation stack back to the article or simply goes back.
 */
using System;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Navigation;

namespace BRINOFEN.Base.ViewModels.Auxiliary.Cpd
{
    public class McqResultPageViewModel : BaseViewModel
    {
        private readonly Repository contentRepository;

        public const string KEY_ARTICLE_ID = "a_id";
        public const string KEY_IS_FROM_MCQ = "IsFromMcq";
        public const string PAGE_NAME = "McqResultPage";

        private int _testResult;
        private bool _testPassed;
        /// <summary>
        /// Holds TestResult divided by 100, so a score of 67 becomes 0.67.
        /// </summary>
        private decimal _testResultDouble;

        public bool IsFromMcq { get; set; }
        public McqResult McqResult { get; set; }
        public int TestResult
        {
            get => _testResult;
            set => SetProperty(ref _testResult, value);
        }

        public decimal TestResultDouble { 
            get => _testResultDouble;
            set =>SetProperty(ref _testResultDouble, value);
        }

        public bool TestPassed
        {
            get => _testPassed;
            set => SetProperty(ref _testPassed, value);
        }

        public string ArticleId { get; private set; }

        public DelegateCommand GoBackToArticle { get; set; }
        public DelegateCommand ClosePage { get; set; }

        public McqResultPageViewModel(INavigationService navigationService, Repository contentRepository) : base(
            navigationService)
        {
            GoBackToArticle = new DelegateCommand(ReturnToArticle);
            ClosePage = new DelegateCommand(DoClosePage);
            this.contentRepository = contentRepository;

            Title = String.Empty;
        }

        private async void DoClosePage()
        {
            // The quiz page pushed this page, so a plain back from here would land on the quiz
            // again; the stack is rebuilt instead.
            if (IsFromMcq)
            {
                ReturnToArticle();
            }
            else
            {
                await _navigationService.GoBackAsync();
            }
        }

        private async void ReturnToArticle()
        {
            // A path starting with "/" replaces the whole navigation stack, and goToarticleId is
            // passed as a query parameter to the carousel page.
            await _navigationService.NavigateAsync($"/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?goToarticleId={ArticleId}");
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.ContainsKey(KEY_ARTICLE_ID))
            {
                this.ArticleId = (string)parameters[KEY_ARTICLE_ID];
                // Title and result load only when an article id arrives; otherwise the page keeps
                // an empty title and default result values.
                GetNeededInfo();
                GetTestResult();
            }

            if (parameters.ContainsKey(KEY_IS_FROM_MCQ))
            {
                this.IsFromMcq = (bool) parameters[KEY_IS_FROM_MCQ];
            }
        }

        private void GetNeededInfo()
        {
            Title = contentRepository.GetTitleForArticleHtml(ArticleId);
        }

        private void GetTestResult()
        {
            // If there is no MCQ record, or its Content deserialises to null, the result
            // properties keep their defaults.
            var userContent = contentRepository.GetUserContentOfTypeForArticleId(ArticleId, FormType.MCQ);

            if (userContent != null)
            {
                McqResult = JsonConvert.DeserializeObject<McqResult>(userContent.Content);
                if (McqResult != null)
                {
                    TestPassed = McqResult.TestIsPassed;
                    TestResult = McqResult.TestScore;
                    // Casting to decimal before dividing keeps the fraction; integer division
                    // would give 0 for any score below 100.
                    TestResultDouble = ((decimal)TestResult) / 100;
                }
            }
        }
    }
}
