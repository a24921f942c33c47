/*
 * Offers a menu of CPD activity choices for one article and turns each choice into navigation.
 * OnNavigatedTo reads the article id and asks the repository whether the MCQ option applies. The
 * four learning-form commands all go through OpenFormForType, which passes a form type and the
 * article id to a shared generic form page. The MCQ command opens the quiz page, and Cancel only
 * closes the popup stack. Every command reads the ArticleId that was set on arrival.
 */
using System;
using BRINOFEN.Base.Models.Analytic;
using BRINOFEN.Base.Models.Content.Learning;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels.Auxiliary.Cpd
{
    public class CpdOptionsPageViewModel : BaseViewModel
    {
        public const string PAGE_NAME = "CpdOptionsPage";
        public const string KEY_ARTICLE_ID = " key_article_id";

        /// <summary>
        /// Backs ArticleHasMcq; SetProperty raises change notification, so bound views follow every
        /// update of the flag.
        /// </summary>
        private bool _articleHasMcq;

        public DelegateCommand Cancel { get; set; }
        public DelegateCommand OpenMcq { get; set; }
        public DelegateCommand OpenPeerDiscussion { get; set; }
        public DelegateCommand OpenPlannedLearning { get; set; }
        public DelegateCommand OpenReflectiveAccount { get; set; }
        public DelegateCommand OpenUnplannedLearning { get; set; }

        public string ArticleId { get; set; }

        public bool ArticleHasMcq
        {
            get => _articleHasMcq; set => SetProperty(ref _articleHasMcq, value);
        }

        private readonly Repository contentRepository;

        public CpdOptionsPageViewModel(INavigationService navigationService, Repository contentRepository) : base(navigationService)
        {
            ArticleHasMcq = false;

            OpenPlannedLearning = new DelegateCommand(DoOpenPlannedLearning);
            OpenUnplannedLearning = new DelegateCommand(DoOpenUnplannedLearningAsync);
            OpenMcq = new DelegateCommand(DoOpenMcq);
            OpenPeerDiscussion = new DelegateCommand(DoOpenPeerDiscussionAsync); ;
            OpenReflectiveAccount = new DelegateCommand(DoOpenReflectiveAccount);
            Cancel = new DelegateCommand(DoCancelPageAsync);

            this.contentRepository = contentRepository;
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Without an article id, ArticleId keeps its previous value and ArticleHasMcq stays
            // false as the constructor set it.
            if (parameters.ContainsKey(KEY_ARTICLE_ID))
            {
                ArticleId = (string)parameters[KEY_ARTICLE_ID];

                // True only when the article has a test and no MCQ result is stored for it yet, so
                // once McqPage saves a result this reads false.
                ArticleHasMcq =
                    contentRepository.GetTestForArticleId(ArticleId) != null &&
                    contentRepository.GetUserContentOfTypeForArticleId(ArticleId, FormType.MCQ) == null;
            }
        }

        private async void DoOpenMcq()
        {
            // The "a_id" key matches McqPageViewModel.KEY_ARTICLE_ID, which the quiz page reads to
            // load the article's test.
            var navigationParameters = new NavigationParameters
            {
                { "a_id", ArticleId }
            };
            
            await _navigationService.NavigateAsync(McqPageViewModel.PAGE_NAME, navigationParameters);
            // Popups are cleared only after the MCQ page has been pushed.
            await _navigationService.ClearPopupStackAsync();
        }

        private void DoOpenUnplannedLearningAsync()
        {
            OpenFormForType(FormType.UnplannedLearning);
        }

        private void DoOpenPlannedLearning()
        {
            OpenFormForType(FormType.PlannedLearning);
        }

        private void DoOpenPeerDiscussion()
        {
            OpenFormForType(FormType.PeerDiscussion);
        }

        private void DoOpenReflectiveAccount()
        {
            OpenFormForType(FormType.ReflectiveAccount);
        }

        private void DoOpenPeerDiscussionAsync()
        {
            OpenFormForType(FormType.PeerDiscussion);
        }

        /// <summary>
        /// Only closes popups, so the page beneath stays as it was and nothing is passed back.
        /// </summary>
        private async void DoCancelPageAsync()
        {
            await _navigationService.ClearPopupStackAsync();
        }

        /// <summary>
        /// Shared by the four learning-form commands. The form type always travels, but the article
        /// id is added only when one was received, so the generic form page can get a form type
        /// with no article id.
        /// </summary>
        private async void OpenFormForType(FormType formType)
        {
            var navigationParameters = new NavigationParameters
            {
                { "key_form_type", formType }
            };

            if (ArticleId != null)
            {
                navigationParameters.Add(KEY_ARTICLE_ID, ArticleId);
            }

            _navigationService.ClearPopupStackAsync(null, false);
            await _navigationService.NavigateAsync("GenericFormPage", navigationParameters);
        }
    }
}
