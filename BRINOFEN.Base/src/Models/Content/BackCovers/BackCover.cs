/*
 * Builds the closing page of a publication as a Xamarin.Forms view and wires its buttons to
 * navigation. LoadSelf asks the repository for the folder before this node. When one exists, it
 * stores that folder's id and name, shows its cover and adds a button to open it; otherwise the
 * title shows the end-of-publication text. The home button resets navigation to the master
 * carousel at the root node. The previous-issue button publishes Prism events built from the
 * fields LoadSelf stored, so LoadSelf must run first.
 */
using System;
using Xamarin.Forms;
using BRINOFEN.Base.Models.Interfaces;
using Prism.Navigation;
using Prism.Events;
using FFImageLoading.Forms;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Models.Structure;
using BRINOFEN.Base.Services;

namespace BRINOFEN.Base.Models.Content.BackCovers
{
    public class BackCover : NodeBase
    {
        private readonly INavigationService _navigationService;
        private readonly Repository _contentRepository;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDeviceInfo _deviceInfo;

        public BackCover(INavigationService navigationService, Repository contentRepository, IEventAggregator eventAggregator, IDeviceInfo deviceInfo)
        {
            _navigationService = navigationService;
            _contentRepository = contentRepository;
            _eventAggregator = eventAggregator;
            _deviceInfo = deviceInfo;
        }

        public string PreviousIssueId { get; set; }
        public string PreviousIssueName { get; set; }

        #region loading methods
        public override View LoadSelf()
        {
            // The lookup is keyed on this node's Id. A null result selects the end-of-publication
            // layout further down.
            Folder previousIssue = _contentRepository.GetPreviousFolder(Id);

            ScrollView scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0,0,0,50),
                Style = (Style)Application.Current.Resources["backCoverMainScrollParent"]
            };

            StackLayout mainStackLayout = new StackLayout
            {
                Style = (Style)Application.Current.Resources["backCoverWrapper"]
            };

            // This label's text is assigned only in the no-previous-issue branch below.
            Label titleLabel = new Label
            {
                Style = (Style)Application.Current.Resources["backCoverMainTitle"]
            };

            mainStackLayout.Children.Add(titleLabel);

            RoundedCornerButton goHomeButton = new RoundedCornerButton {
                Style = (Style)Application.Current.Resources["goHomeButton"]
            };
            goHomeButton.Clicked += OnGoToHomeClicked;

            StackLayout buttonsWrapper = new StackLayout
            {
                Style = (Style)Application.Current.Resources["buttonsWrapperStyle"]
            };

            if (previousIssue != null) {
                BRINOFEN.Base.Models.Structure.Image image = _contentRepository.GetImageLocationById(previousIssue.ImageId);

                // Kept on the instance so the click handler, which runs later, can build its
                // navigation message.
                PreviousIssueId = previousIssue.Id;
                PreviousIssueName = previousIssue.Name;

                // Falls back to cover_placeholder.png when the repository has no image record for
                // the previous folder's ImageId.
                CachedImage imageView = new CachedImage
                {
                    Source = image != null ? ImageHandler.GetImageLocation(image.Location, 0) : "cover_placeholder.png",
                    Style = (Style)Application.Current.Resources["backCoverImageStyle"]
                };

                RoundedCornerButton goToPreviousIssueButton = new RoundedCornerButton
                {
                    Style = (Style)Application.Current.Resources["goToNextIssueBtton"]
                };

                // This handler is attached only here, so the click path exists only when a
                // previous folder was found.
                goToPreviousIssueButton.Clicked += OnGoToPreviousIssueClicked;

                mainStackLayout.Children.Add(imageView);
                buttonsWrapper.Children.Add(goToPreviousIssueButton);
            } else {
                titleLabel.Text = Application.Current.Resources["endOfPublicationMessage"] as string;
            }

            // Added after the optional previous-issue button, so the home button is always the
            // last one in the wrapper.
            buttonsWrapper.Children.Add(goHomeButton);

            // One star column. Row 0 takes the remaining height for the title and cover; row 1 is
            // fixed at 300 units for the buttons.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            grid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(300)
            });

            grid.Children.Add(mainStackLayout, 0, 0);
            grid.Children.Add(buttonsWrapper, 0, 1);

            scrollView.Content = grid;

            return scrollView;
        }
        #endregion

        #region EventHandling
        /// <summary>
        /// The leading slash makes this an absolute Prism URI, which replaces the whole navigation
        /// stack with master-detail, navigation page and carousel. The root id is lowercased, the
        /// same way MXConstants.ROOT_NODE is.
        /// </summary>
        private async void OnGoToHomeClicked(object sender, EventArgs args)
        {
            await _navigationService.NavigateAsync($"/MXMasterDetailPage/BaseNavigationPage/MasterCarousel?nodeId={((string)Application.Current.Resources["RootParentId"]).ToLower()}");
        }

        private void OnGoToPreviousIssueClicked(object sender, EventArgs args)
        {
            // Compares exact runtime types, so a sender of a subclass of RoundedCornerButton is
            // also ignored.
            if (sender.GetType() != typeof(RoundedCornerButton))
            {
                return;
            }

            ContentNavigationMessage nodeMessage = new ContentNavigationMessage
            {
                NodeId = PreviousIssueId,
                NodeTitle = PreviousIssueName
            };

            // The menu navigation message is published first and the carousel index 0 second, so
            // subscribers receive them in that order.
            _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(nodeMessage);
            _eventAggregator.GetEvent<SetCarouselPositionByIndexEvent>().Publish(0);

            // Fetches the folder again by the stored id, only to read its Group.
            string groupName = _contentRepository.GetFolder(PreviousIssueId).Group;

            // Further carousel navigation is published only if the group is non-blank or the
            // ShouldReloadMenuItmes resource is true. For example, a group of " " with the flag
            // false publishes nothing more.
            if (!string.IsNullOrWhiteSpace(groupName) || (bool)Application.Current.Resources["ShouldReloadMenuItmes"]) {
                _eventAggregator.GetEvent<CarouselContentNavigationEvent>().Publish(nodeMessage);
            }
        }
        #endregion
    }
}
