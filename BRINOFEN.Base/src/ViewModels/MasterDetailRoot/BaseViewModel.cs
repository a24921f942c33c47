/*
 * Shared base for the app's view models: it holds the Prism navigation service, a bindable Title,
 * and a string-driven NavigateCommand. It implements Prism's navigation-aware and initialize hooks
 * as empty virtual methods so subclasses override only what they need.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace BRINOFEN.Base.ViewModels.MasterDetailRoot
{
    public class BaseViewModel : BindableBase, INavigationAware, IInitialize
    {
        protected readonly INavigationService _navigationService;
        private string _title;

        public DelegateCommand<string> NavigateCommand { get; set; }

        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public BaseViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            NavigateCommand = new DelegateCommand<string>(Navigate);
            Title = string.Empty;
        }

        /// <summary>
        /// async void wrapper so the command can navigate by page name; failures are not surfaced
        /// to the caller.
        /// </summary>
        public async void Navigate(string name)
        {
            await _navigationService.NavigateAsync(name);
        }

        public async void NavigateBack()
        {
            await _navigationService.GoBackAsync();
        }

        public virtual void OnNavigatedFrom(INavigationParameters parameters) { }

        public virtual void OnNavigatedTo(INavigationParameters parameters) { }

        public virtual void Initialize(INavigationParameters parameters) { }
    }
}
