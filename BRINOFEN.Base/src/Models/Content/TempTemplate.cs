/*
 * Builds a Xamarin.Forms accordion view for one folder, identified by ParentId. LoadSelf queries
 * the repository for the folder, its menu items and each menu item's children. It lays out a
 * header with the folder's name and subtitle, then a scrollable list of coloured section headers,
 * each followed by its child rows. Tapping a child row publishes an ItemTappedMessage through the
 * event aggregator. Tapping a section header animates that section's child list open or closed.
 * ParentId must be set before LoadSelf runs.
 */
using System;
using BRINOFEN.Base.Services;
using Prism.Events;
using Xamarin.Forms;

namespace BRINOFEN.Base.Models.Content
{
    public class TempTemplate : NodeBase
    {
        #region properties
        IEventAggregator _eventAggregator;
        Repository _contentRepository;
        StringsManager _stringsManager;

        /// <summary>
        /// Used by LoadSelf both for the folder lookup and for fetching the top-level menu items.
        /// </summary>
        public string ParentId { get; set; }
        #endregion
        public TempTemplate(IEventAggregator eventAggregator, Repository contentRepository, StringsManager stringsManager)
        {
            _eventAggregator = eventAggregator;
            _contentRepository = contentRepository;
            _stringsManager = stringsManager;
        }

        /// <summary>
        /// Builds a new view tree on every call. Nothing is cached, so each call queries the
        /// repository again.
        /// </summary>
        public override View LoadSelf()
        {
            var folder = _contentRepository.GetFolder(ParentId);
            // Without a folder, an empty layout is returned and no menu items are fetched.
            if (folder == null)
                return new StackLayout();


            var stackHolder = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            var headerContainer = new StackLayout()
            {
                Padding = new Thickness(30, 15),
                HorizontalOptions = LayoutOptions.Start
            };
            var latestIssueLabel = new Label()
            {
                Text = "LATEST ISSUE",
                TextColor = Color.FromHex("#006bb1"),
                FontSize = 24,
                HorizontalTextAlignment = TextAlignment.Start
            };
            var blueBarView = new BoxView()
            {
                HeightRequest = 2,
                Color = Color.FromHex("#006bb1"),
                WidthRequest = 300
            };
            var nameLabel = new Label()
            {
                Text = folder.Name,
                TextColor = Color.Black,
                FontSize = 22,
                HorizontalTextAlignment = TextAlignment.Start
            };
            var descriptionLabel = new Label()
            {
                Text = folder.Subtitle,
                TextColor = Color.Black,
                FontSize = 18,
                HorizontalTextAlignment = TextAlignment.Start
            };

            // Only phones show the "LATEST ISSUE" caption and blue bar. Other idioms show just the
            // folder name and subtitle.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                headerContainer.Children.Add(latestIssueLabel);
                headerContainer.Children.Add(blueBarView);
            }
            headerContainer.Children.Add(nameLabel);
            headerContainer.Children.Add(descriptionLabel);

            stackHolder.Children.Add(headerContainer);

            var menuItems = _contentRepository.GetMenuItems(ParentId);
            StackLayout contentHollder = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            // Position of the current section. Section 0 gets an up arrow and starts expanded;
            // every later section gets a down arrow and starts hidden.
            int index = 0;
            foreach (var menuItem in menuItems)
            {
                StackLayout menuItemContainer = new StackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    BackgroundColor = Color.FromHex(GetColorByNodeId(menuItem.NodeId)),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = Device.Idiom == TargetIdiom.Phone ? 100 : 60
                };

                var menuItemtitle = new Label()
                {
                    Text = menuItem.NodeName.ToUpper(),
                    FontSize = 22,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(Device.Idiom == TargetIdiom.Phone ? 40 : 20, 0)
                };

                var arrowIcon = new Image()
                {
                    Source = index == 0 ? "arrow_up.png" : "arrow_down.png",
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    WidthRequest = 32,
                    Margin = new Thickness(Device.Idiom == TargetIdiom.Phone ? 40 : 20, 0),
                };

                menuItemContainer.Children.Add(menuItemtitle);
                menuItemContainer.Children.Add(arrowIcon);
                contentHollder.Children.Add(menuItemContainer);

                // Each section's children are fetched separately. The tap handler captures this
                // list and reads its Count when computing the animation height.
                var childItems = _contentRepository.GetMenuChildItems(menuItem.NodeId);
                StackLayout itemsContainer = new StackLayout() { Spacing = 0 };

                foreach (var item in childItems)
                {
                    // This row height, plus the 1-high divider below it, is also used as the
                    // multiplier in the expand and collapse animations.
                    StackLayout container = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = Device.Idiom == TargetIdiom.Phone ? 100 : 50
                    };

                    var itemTap = new TapGestureRecognizer();
                    // The handler captures this iteration's item, so each row publishes its own
                    // NodeId rather than the last one in the loop.
                    itemTap.Tapped += (s, e) =>
                    {
                        var message = new Messages.ItemTappedMessage() { NodeId = item.NodeId };
                        _eventAggregator.GetEvent<Events.MenuItemTappedEvent>().Publish(message);
                    };
                    container.GestureRecognizers.Add(itemTap);

                    var itemTitle = new Label()
                    {
                        Text = _stringsManager.TrunicateTitleForMenu(item.NodeName, 50, 25),
                        FontSize = Device.Idiom == TargetIdiom.Phone ? 22 : 16,
                        TextColor = Color.FromHex("#346eba"),
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        Margin = new Thickness(Device.Idiom == TargetIdiom.Phone ? 80 : 40, 0)
                    };

                    var itemIcon = new Image()
                    {
                        Source = "arrow_right.png",
                        WidthRequest = 32,
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        Margin = new Thickness(Device.Idiom == TargetIdiom.Phone ? 40 : 20, 0),
                    };

                    container.Children.Add(itemTitle);
                    container.Children.Add(itemIcon);

                    var divider = new BoxView()
                    {
                        HeightRequest = 1,
                        Color = Color.LightGray
                    };

                    itemsContainer.Children.Add(container);
                    itemsContainer.Children.Add(divider);
                }

                // Whether itemsContainer is visible is the only open/closed state; the arrow image
                // just follows it.
                TapGestureRecognizer menuItemContainerTap = new TapGestureRecognizer();
                menuItemContainerTap.Tapped += (s, e) =>
                {
                    // The arrow is swapped at once, while the height change runs as an animation.
                    if (itemsContainer.IsVisible)
                    {
                        arrowIcon.Source = "arrow_down.png";
                        // Collapses from the full height to 0 over 180 ms in 16 ms steps. For
                        // example, 3 child rows on a phone animate from 303 to 0. The section is
                        // hidden only after the animation ends.
                        new Animation(v => itemsContainer.HeightRequest = v, childItems.Count * ((Device.Idiom == TargetIdiom.Phone ? 100 : 50) + 1), 0).Commit(itemsContainer, "SimpleAnimation", 16, 180, Easing.Linear, (v, c) =>
                        {
                            itemsContainer.IsVisible = false;
                        }, () => false);
                    }
                    else
                    {

                        // Height is forced to 0 before the section is shown, so it grows from
                        // nothing instead of appearing at full height first. For example, 2 child
                        // rows on a tablet animate from 0 to 2 × (50 + 1) = 102.
                        arrowIcon.Source = "arrow_up.png";
                        itemsContainer.HeightRequest = 0;
                        itemsContainer.IsVisible = true;
                        // The end height must use the same per-row height as the child rows (100
                        // on phone, 50 otherwise) and their dividers, or the expanded section is
                        // clipped or padded.
                        new Animation(v => itemsContainer.HeightRequest = v, 0, childItems.Count * ((Device.Idiom == TargetIdiom.Phone ? 100 : 50) + 1)).Commit(itemsContainer, "SimpleAnimation", 16, 180, Easing.Linear, (v, c) =>
                        {
                            // The section was already made visible before the animation started;
                            // setting it again on completion leaves it visible.
                            itemsContainer.IsVisible = true;
                        }, () => false);
                    }


                };

                menuItemContainer.GestureRecognizers.Add(menuItemContainerTap);

                // The child list sits directly below its own header inside the shared vertical
                // stack, with no spacing between them.
                contentHollder.Children.Add(itemsContainer);

                // Hidden sections have no HeightRequest until their first expand. The first
                // section also has none until it is first collapsed.
                if (index > 0)
                    itemsContainer.IsVisible = false;

                index++;
            }
            // Only the menu sections scroll; the folder header above stays fixed.
            var scroll = new ScrollView();
            scroll.Content = contentHollder;
            stackHolder.Children.Add(scroll);

            return stackHolder;
        }

        /// <summary>
        /// Maps node ids "6" to "10" to header colours. Any other id, including null, falls through
        /// to default and gets the same colour as "6".
        /// </summary>
        string GetColorByNodeId(string nodeId)
        {
            switch(nodeId)
            {
                case "6":
                    return "#006bb1";
                case "7":
                    return "#6955a4";
                case "8":
                    return "#e82a2d";
                case "9":
                    return "#01b1b0";
                case "10":
                    return "#57caf5";
                default:
                    return "#006bb1";
            }
        }
    }
}
