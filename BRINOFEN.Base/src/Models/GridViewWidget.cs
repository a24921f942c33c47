/*
 * Shows the articles under the widget's parent node as a scrolling grid of framed tiles, each with
 * a coloured side bar and a tappable name. LoadSelf reads the widget record, fills the [NODE_ID]
 * placeholder in its data query with the parent node Id, and takes column count, row height and
 * styles from application resources. A tap sends the article Id to DoChildItemSelected, which
 * checks authorization through AuthService and then publishes a navigation message pointing at the
 * article's parent folder.
 */
using System;
using System.Collections.Generic;
using Prism.Events;
using Xamarin.Forms;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Events;
using Prism.Commands;
using BRINOFEN.Base.Services;
using Prism.Navigation;
using Prism.Services;
using BRINOFEN.Base.Services.Interfaces;
using System.Threading.Tasks;

namespace BRINOFEN.Base.Models
{
    class GridViewWidget : WidgetBase, IAuthorizableContent
    {
        IEventAggregator _eventAggregator;
        Repository _contentRepository;
        StringsManager _stringsManager;
        INavigationService _navigationService;
        private readonly IPageDialogService _dialogService;
        private readonly IErrorLog _errorLog;

        public DelegateCommand<string> ChildItemSelected { get; set; }

        public GridViewWidget(IEventAggregator eventAggregator, Repository contentRepository, StringsManager stringsManager, INavigationService navigationService, IPageDialogService dialogService, IErrorLog errorLog)
        {
            _eventAggregator = eventAggregator;
            _contentRepository = contentRepository;
            _stringsManager = stringsManager;
            _navigationService = navigationService;
            _dialogService = dialogService;
            _errorLog = errorLog;
            ChildItemSelected = new DelegateCommand<string>(DoChildItemSelected);
        }

        public override View LoadSelf()
        {
            Grid grid =new Grid{ Style = (Style)Application.Current.Resources["W_GV_GridStyle"] };
            var parentWidget = _contentRepository.GetWidgetById(this.Id);

            // With no widget record there is no query to run, so an empty styled grid is returned,
            // without the scroll wrapper the normal path adds.
            if (parentWidget == null)
            {
                return grid;
            }
            // The Id is wrapped in single quotes with any inner quote doubled, as in an SQL string
            // literal; e.g. a'b becomes 'a''b', and a null Id becomes ''.
            List<ArticleHtml> list = _contentRepository.GetArticleHtmlsByQuery(parentWidget.DataQuery.Replace("[NODE_ID]", "'" + this.ParentNodeId?.Replace("'", "''") + "'"));

            // Column count comes from resources, with one value for phones and another for any
            // other idiom.
            var columns = Device.Idiom == TargetIdiom.Phone ? (int)Application.Current.Resources["W_GV_ControlsColumnCount"] : (int)Application.Current.Resources["W_GV_ControlsColumnCountTablet"];

            for (int i = 0; i < columns; i++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            }

            // Ceiling division: 5 articles in 2 columns gives 2 rows plus 1 for the remainder, 3
            // in all.
            var rows = list.Count / columns;
            if (list.Count % columns > 0)
            {
                rows++;
            }
            for (int i = 0; i < rows; i++)
            {
                // Every row gets the same fixed height from resources, unlike the star-sized
                // columns, which share the width.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((int)Application.Current.Resources["W_GV_RowHeight"]) });
            }

            int k = 0;
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    // Ends the last row early once every article is placed.
                    if (k >= list.Count)
                        break;

                    Frame frame = new Frame { Style = (Style)Application.Current.Resources["formEditorFrame"] };

                    StackLayout stackLayout = new  StackLayout { Orientation = StackOrientation.Horizontal};

                    // The bar's style key ends in the number from GetStyleForName, so the
                    // resources must define W_GV_ParentStack_0 through W_GV_ParentStack_3.
                    var boxView = new BoxView { WidthRequest = 10, Style = (Style)Application.Current.Resources["W_GV_ParentStack_" + GetStyleForName(list[k].Name)] };

                    StackLayout templateItem = new StackLayout { Orientation = StackOrientation.Vertical , Style = (Style)Application.Current.Resources["W_GV_TitlesParent"]};

                    Label label = new Label { Text = list[k].Name, Style = (Style)Application.Current.Resources["W_GV_Label"]};

                    TapGestureRecognizer tapGestureRecognizerLabel = new TapGestureRecognizer();
                    tapGestureRecognizerLabel.Command = this.ChildItemSelected;
                    tapGestureRecognizerLabel.CommandParameter = list[k].Id;
                    label.GestureRecognizers.Add(tapGestureRecognizerLabel);

                    // The label's recognizer is shared with the row, so tapping the bar or the
                    // name sends the same article Id.
                    stackLayout.GestureRecognizers.Add(tapGestureRecognizerLabel);

                    templateItem.Children.Add(label);

                    stackLayout.Children.Add(boxView);
                    stackLayout.Children.Add(templateItem);

                    frame.Content = stackLayout;
                    grid.Children.Add(frame, j, i);
                    k++;
                }
            }

            return new ScrollView { Content = grid };
        }

        private async void DoChildItemSelected(string nodeId)
        {
            var userIsAuthorized = await HandleUserAuthorizationAsync(nodeId);
            if (userIsAuthorized == false)
            {
                return;
            }

            // Unlike the async lookup in the custom grid, this reads the parent folder
            // synchronously and sends its name as the title.
            var parentFolder = _contentRepository.GetParentFolderForNodeId(nodeId);
            ContentNavigationAndPositionMessage message = new ContentNavigationAndPositionMessage()
            {
                NodeId = parentFolder.Id,
                NodeTitle = parentFolder.Name,
                NodeIdForPosition = nodeId
            };
            _eventAggregator.GetEvent<ContentMenuNavigationAndPositionEvent>().Publish(message);
        }

        /// <summary>
        /// Case-insensitive keyword match checked in a fixed order, so the first keyword found
        /// wins: "Red or Green" gives 1, "Amber" gives 2, a name with none gives 0.
        /// </summary>
        private int GetStyleForName(string name)
        {
            if (name.ToLower().Contains("green"))
            {
                return 1;
            }
            else if (name.ToLower().Contains("amber"))
            {
                return 2;
            }
            else if (name.ToLower().Contains("red"))
            {
                return 3;
            }
            return 0;
        }

        /// <summary>
        /// Builds a plain navigation message from an Id and title and publishes it to both the menu
        /// and the carousel navigation events.
        /// </summary>
        void DoTemplateItemTapped(string id, string title)
        {
            ContentNavigationMessage message = new ContentNavigationMessage()
            {
                NodeId = id,
                NodeTitle = title
            };
            _eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(message);
            _eventAggregator.GetEvent<CarouselContentNavigationEvent>().Publish(message);
        }

        public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
        {
            // A fresh AuthService is built on each call; its answer decides whether
            // DoChildItemSelected goes on.
            var authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
            return await authService.HandleUserAuthorizationAsync(nodeId);
        }

        public override void Cleanup()
        {

        }
    }
}
