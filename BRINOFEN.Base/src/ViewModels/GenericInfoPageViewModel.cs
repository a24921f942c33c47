/*
 * Takes everything it shows from navigation parameters in Initialize and copies them into
 * properties that notify the bound page. OpenAction gives a parameter to the platform to open, and
 * ClosePage goes back.
 */
using System;
using BRINOFEN.Base.ViewModels.MasterDetailRoot;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Forms;

namespace BRINOFEN.Base.ViewModels
{
    /// <summary>
    /// Tells the user why something failed: the "key_title" and "key_message" it is given and up to two
    /// actions (HasPrimaryAction/PrimaryActionTitle/PrimaryActionParameter and the Secondary ones). An
    /// action opens its parameter, a web or mailto address; a bare e-mail address is mailed to.
    /// </summary>
    public class GenericInfoPageViewModel : BaseViewModel
    {
        private string _message, _primaryActionTitle, _primaryActionParameter, _secondaryActionTitle, _secondaryActionParameter;
        private bool _hasPrimaryAction, _hasSecondaryAction;

        public GenericInfoPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            OpenAction = new DelegateCommand<string>(DoOpenAction);
            ClosePage = new DelegateCommand(NavigateBack);
        }

        public DelegateCommand<string> OpenAction { get; set; }
        public DelegateCommand ClosePage { get; set; }

        public string Message { get => _message; set => SetProperty(ref _message, value); }
        public bool HasPrimaryAction { get => _hasPrimaryAction; set => SetProperty(ref _hasPrimaryAction, value); }
        public string PrimaryActionTitle { get => _primaryActionTitle; set => SetProperty(ref _primaryActionTitle, value); }
        public string PrimaryActionParameter { get => _primaryActionParameter; set => SetProperty(ref _primaryActionParameter, value); }
        public bool HasSecondaryAction { get => _hasSecondaryAction; set => SetProperty(ref _hasSecondaryAction, value); }
        public string SecondaryActionTitle { get => _secondaryActionTitle; set => SetProperty(ref _secondaryActionTitle, value); }
        public string SecondaryActionParameter { get => _secondaryActionParameter; set => SetProperty(ref _secondaryActionParameter, value); }

        /// <summary>
        /// Prism's parameter indexer gives null for a missing key, so an absent title, message or
        /// action text stays null.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            Title = (string)parameters["key_title"];
            Message = (string)parameters["key_message"];
            // "as bool? == true" turns a missing key or a non-bool value into false without
            // throwing; the string casts, by contrast, throw on a value that is not a string.
            HasPrimaryAction = parameters["HasPrimaryAction"] as bool? == true;
            PrimaryActionTitle = (string)parameters["PrimaryActionTitle"];
            PrimaryActionParameter = (string)parameters["PrimaryActionParameter"];
            HasSecondaryAction = parameters["HasSecondaryAction"] as bool? == true;
            SecondaryActionTitle = (string)parameters["SecondaryActionTitle"];
            SecondaryActionParameter = (string)parameters["SecondaryActionParameter"];
        }

        private void DoOpenAction(string parameter)
        {
            // A value with "@" and no colon counts as a bare e-mail address and gets the mailto:
            // scheme; a value that already has a scheme, mailto: or https, passes unchanged. A
            // string with no scheme makes the Uri constructor throw UriFormatException, and a null
            // parameter throws at Contains.
            Device.OpenUri(new Uri(parameter.Contains("@") && !parameter.Contains(":") ? "mailto:" + parameter : parameter));
        }
    }
}
