/*
 * Builds a title widget's view tree entirely from styles looked up by key in the application
 * resources. LoadSelf creates two labels, two images and an underline box, groups the images in a
 * logo row and the labels in a text row, then stacks both rows and the underline inside an outer
 * container. No text or image source is set here, so anything shown comes from the styles.
 */
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Events;
using Prism.Common;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using Prism.Services;

namespace BRINOFEN.Base.Views.Widgets
{
    class TitleWidget : WidgetBase
    {
        #region Private Fields
        private readonly IEventAggregator _eventAggregator;
        private readonly Repository _contentRepository;
        private readonly StringsManager _stringsManager;
        private readonly INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;
        #endregion

        #region Constructors
        /// <summary>
        /// Keeps each injected service in a read-only field; none is checked for null.
        /// </summary>
        public TitleWidget(IEventAggregator eventAggregator,
            Repository contentRepository,
            StringsManager stringsManager,
            INavigationService navigationService,
            IPageDialogService dialogService,
            IErrorLog errorLog)
        {
            _eventAggregator = eventAggregator;
            _contentRepository = contentRepository;
            _stringsManager = stringsManager;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _errorLog = errorLog;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Each call returns a new tree not yet attached to any page. It needs Application.Current
        /// to be set, and a missing key throws from the resource indexer, as does a resource that
        /// is not a Style.
        /// </summary>
        public override View LoadSelf()
        {
            var container = new StackLayout
            {
                Style = (Style)Application.Current.Resources["labelWidgetContainerStyle"]
            };

            var labelContainer = new StackLayout
            {
                Style = (Style)Application.Current.Resources["labelWidgetTitleContainerStyle"],
            };

            var logoContainer = new StackLayout
            {
                Style = (Style)Application.Current.Resources["logoWidgetTitleContainerStyle"]
            };

            var label = new Label
            {
                Style = (Style)Application.Current.Resources["labelWidgetStyle"]
            };

            var labelSecond = new Label
            {
                Style = (Style)Application.Current.Resources["labelWidgetSecondStyle"]
            };

            var logoImage = new Image
            {
                Style = (Style)Application.Current.Resources["titleWidgetLogoStyle"]
            };

            var secondaryLogoImage = new Image
            {
                Style = (Style)Application.Current.Resources["titleWidgetSecondaryLogoStyle"]
            };

            var underlineBox = new BoxView
            {
                Style = (Style)Application.Current.Resources["titleWidgetnderlineBoxStyle"]
            };

            // Child order sets stacking order, so the primary logo comes before the secondary one.
            logoContainer.Children.Add(logoImage);
            logoContainer.Children.Add(secondaryLogoImage);

            labelContainer.Children.Add(label);
            labelContainer.Children.Add(labelSecond);

            // The underline is added last, so it sits after both the logos and the labels.
            container.Children.Add(logoContainer);
            container.Children.Add(labelContainer);
            container.Children.Add(underlineBox);

            return container;
        }

        /// <summary>
        /// Left empty because LoadSelf keeps no view references and makes no subscriptions, so
        /// there is nothing to release.
        /// </summary>
        public override void Cleanup()
        {

        }
        #endregion
    }
}
