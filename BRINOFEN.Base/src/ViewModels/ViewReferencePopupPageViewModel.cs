using System.Text.RegularExpressions;
using BRINOFEN.Base.Models;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Commands;
using Prism.Navigation;

namespace BRINOFEN.Base.ViewModels
{
    /// <summary>
    /// The popup of a reference tapped in an article: the content of the element of the article's
    /// HTML whose id is the reference id ("localReference_r1" links to id="r1").
    /// </summary>
    public class ViewReferencePopupPageViewModel : BaseViewModel
    {
        private readonly Repository _contentRepository;
        private string _referenceHtml;

        public ViewReferencePopupPageViewModel(INavigationService navigationService, Repository contentRepository) : base(navigationService)
        {
            _contentRepository = contentRepository;
            ClosePage = new DelegateCommand(NavigateBack);
            Title = "Reference";
        }

        public DelegateCommand ClosePage { get; set; }

        public string ReferenceHtml
        {
            get { return _referenceHtml; }
            set { SetProperty(ref _referenceHtml, value); }
        }

        public override void Initialize(INavigationParameters parameters)
        {
            var html = _contentRepository.GetObject<ArticleHtml>((string)parameters["articleId"])?.Html ?? string.Empty;
            var id = Regex.Escape((string)parameters["referenceId"] ?? string.Empty);
            ReferenceHtml = Regex.Match(html, "<(\\w+)[^>]*\\bid=[\"']" + id + "[\"'][^>]*>(.*?)</\\1>", RegexOptions.Singleline).Groups[2].Value;
        }
    }
}
