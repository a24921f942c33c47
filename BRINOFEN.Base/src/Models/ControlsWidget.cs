/*
 * Builds a one-row grid of icon-and-label controls whose count, styles and tap parameters all come
 * from app resources, and turns each tap into navigation. For column i, every resource key carries
 * the suffix i, so the resource dictionary needs a matching entry for each index from zero up to
 * controlsColumnCount minus one. Each tap runs ChildItemSelected with that column's parameter
 * string. The string is first checked through AuthService and then mapped to a profile page, a
 * member card page or an external web page.
 */
using BRINOFEN.Base.Models.Structure;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BRINOFEN.Base.Models
{
    internal class ControlsWidget : WidgetBase, IAuthorizableContent
    {
        private IEventAggregator _eventAggregator;
        private Repository _contentRepository;
        private StringsManager _stringsManager;
        private INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;
        public ControlsWidget(IEventAggregator eventAggregator, Repository contentRepository, StringsManager stringsManager, INavigationService navigationService, IPageDialogService dialogService, IErrorLog errorLog)
        {
            _eventAggregator = eventAggregator;
            _contentRepository = contentRepository;
            _stringsManager = stringsManager;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _errorLog = errorLog;

            // The command must exist before LoadSelf runs, since each tap recognizer binds to it.
            ChildItemSelected = new DelegateCommand<string>(DoChildItemSelected);
        }

        public DelegateCommand<string> ChildItemSelected { get; set; }


        public override View LoadSelf()
        {
            Grid grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Style = (Style)Application.Current.Resources["controlsGridStyle"]
            };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Each column takes an equal star share of the grid width.
            int totalControlColumns = (int)Application.Current.Resources["controlsColumnCount"];
            for (int i = 0; i < totalControlColumns; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            for (int i = 0; i < totalControlColumns; i++)
            {
                StackLayout parent_stack = new StackLayout
                {
                    Style = (Style)Application.Current.Resources[string.Format("ParentContolStack_{0}", i)]
                };
                // Tablets stack the icon above the label, while phones place them side by side.
                StackLayout child_stack = new StackLayout
                {
                    Orientation = (Device.Idiom == TargetIdiom.Tablet) ? StackOrientation.Vertical : StackOrientation.Horizontal,
                    Style = (Style)Application.Current.Resources[string.Format("OptionStack_{0}", i)]
                };

                Xamarin.Forms.Image controlsImage = new Xamarin.Forms.Image
                {
                    Style = (Style)Application.Current.Resources[string.Format("ControlIcon_{0}", i)]
                };
                Label controlLabel = new Label
                {
                    Style = (Style)Application.Current.Resources[string.Format("ControlLabel_{0}", i)]
                };
                // One recognizer is shared by the label, the image and the outer stack, so a tap
                // on any of them sends the same parameter.
                TapGestureRecognizer controlTapGestureRecognizer = new TapGestureRecognizer
                {
                    Command = ChildItemSelected,
                    CommandParameter = (string)Application.Current.Resources[string.Format("ControlLabel_{0}_param", i)]
                };

                controlLabel.GestureRecognizers.Add(controlTapGestureRecognizer);
                controlsImage.GestureRecognizers.Add(controlTapGestureRecognizer);
                parent_stack.GestureRecognizers.Add(controlTapGestureRecognizer);

                child_stack.Children.Add(controlsImage);
                child_stack.Children.Add(controlLabel);
                parent_stack.Children.Add(child_stack);
                grid.Children.Add(parent_stack, i, 0);
            }

            return grid;
        }

        /// <summary>
        /// The parameter also serves as the node id for authorization. "cpd" and "membershipcard"
        /// open fixed pages, with Prism's modal flag on and animation off. Any other value is
        /// appended to the platform URL stored in settings, so a stored value V becomes
        /// V&amp;path=value. Nothing happens when that setting is missing or empty.
        /// </summary>
        private async void DoChildItemSelected(string redirectUrl)
        {
            if (!await HandleUserAuthorizationAsync(redirectUrl))
            {
                return;
            }

            if (redirectUrl == "cpd")
            {
                await _navigationService.NavigateAsync("ProfilePage", null, true,false);
            }
            else if (redirectUrl == "membershipcard")
            {
                await _navigationService.NavigateAsync("MemberCardPage", null, true, false);
            }
            else
            {
                Settings settings = _contentRepository.GetSettingsForKey((string)Application.Current.Resources["brivolinPlatformKey"]);
                if (settings != null && !string.IsNullOrEmpty(settings.Value))
                {
                    string url = settings.Value + "&path=" + redirectUrl;
                    NavigationParameters navigationParameters = new NavigationParameters
                {
                    { "url", url}
                };
                await _navigationService.NavigateAsync("ExternalWebContentPage", navigationParameters);
                }
            }
        }

        /// <summary>
        /// Creates a fresh AuthService for each check and returns its result for the given id.
        /// </summary>
        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            AuthService authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
            return await authService.HandleUserAuthorizationAsync(nodeId);
        }

        public override void Cleanup()
        {
        }
    }
}
