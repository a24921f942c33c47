/*
 * Builds a Xamarin.Forms accordion menu from the repository children of ParentNodeId. Folder nodes
 * become a coloured, tappable header with a hidden container of child rows, which animates open or
 * shut on tap. Other nodes become single tappable rows. Any tapped leaf publishes a
 * MenuItemTappedEvent carrying its NodeId. On iPhone a 50-unit bottom margin is kept on whichever
 * element ends the list, and moves between the last header and its last child row as the group
 * opens or closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Services;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.CustomRenderers;

namespace BRINOFEN.Base.Models
{
    /// <summary>
    /// Accordion widget that renders folders as expandable groups; layout state such as
    /// contentNodes, contentMenu and the iPhone margin fields lives in AccordionWidgetBase and is
    /// written here.
    /// </summary>
    public class AccordionFolderContentBVA : AccordionWidgetBase
    {
        /// <summary>
        /// Passes every dependency straight to the base class and adds no state of its own.
        /// </summary>
        public AccordionFolderContentBVA(IEventAggregator eventAggregator, Repository contentRepository, StringsManager stringsManager, INavigationService navigationService, IPageDialogService dialogService, IErrorLog errorLog) : base(eventAggregator, contentRepository, stringsManager, navigationService, dialogService, errorLog)
        {

        }

        /// <summary>
        /// Rebuilds contentMenu from scratch on each call, stores it in the inherited field as well
        /// as returning it, and overwrites lastNodeId and lastItemHeightiPhoneCompensate when the
        /// iPhone last-item case applies.
        /// </summary>
        public override StackLayout BuildConentMenu()
        {

            // Only NodeId and TableName are filled at first; the next loop fills NodeName per
            // node, because the filter and the titles below depend on it.
            contentNodes = _contentRepository.GetChildrenNodeIdAndTableName(this.ParentNodeId);

            foreach (BRINOFEN.Base.Structure node in contentNodes)
            {
                node.NodeName = _contentRepository.GetNodeNameByIdAndTableName(node.NodeId, node.TableName);
            }

            contentMenu = new StackLayout { Spacing = 0 };
            contentMenu.VerticalOptions = LayoutOptions.FillAndExpand;
            // The 50-unit bottom padding keeps the last rows clear of the bottom edge.
            contentMenu.Padding = new Thickness(0, 0, 0, 50);
            int colorCounter = 0;
            int nodeCounter = 0;
            bool bottomMarginElementCreated = false;
            foreach (BRINOFEN.Base.Structure node in contentNodes)
            {
                nodeCounter++;
                // Only nodes whose TableName is exactly "Folder" become expandable groups; every
                // other table name falls through to a plain row.
                if (node.TableName == "Folder")
                {
                    // Names that contain "ad |" in any letter case are skipped entirely and add no
                    // element to the menu.
                    if (!node.NodeName.ToLower().Contains("ad |"))
                    {
                        if (colorCounter >= widgetSettings.GroupingColors.Count())
                        {
                            colorCounter = 0;
                        }
                        
                        // The header colour comes from the node name, not from colorCounter, so
                        // colorCounter's wrap against GroupingColors does not affect which colour
                        // is shown.
                        Color groupColor = MXGlobalInfo.GetInstance().GetHEXColorForNodeName(node.NodeName);
                        StackLayout groupItem = new StackLayout { Orientation = StackOrientation.Horizontal };
                        groupItem.BackgroundColor = Color.White;
                        // Headers are 100 high on tablets and 60 elsewhere, the same as child
                        // rows, and the tap animations rely on that height.
                        groupItem.HeightRequest = (Device.Idiom == TargetIdiom.Tablet) ? 100 : 60;
                        StackLayout itemsContainer = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.StartAndExpand, Spacing = 0 };

                        // On iOS phones, when this folder is the last node, its header carries the
                        // 50-unit bottom margin. Skipped nodes still count in nodeCounter, so the
                        // margin applies only when the folder is the last node in contentNodes
                        // overall.
                        if (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS && nodeCounter == contentNodes.Count)
                        {
                            groupItem.Margin = new Thickness(0, 0, 0, 50);
                            bottomMarginElementCreated = true;
                            // lastItemHeightiPhoneCompensate makes the expand animation grow 50
                            // units taller, leaving room for the margin that moves onto the last
                            // child row.
                            lastItemHeightiPhoneCompensate = 50;

                        }

                        Label groupTitle = new Label
                        {
                            Text = (bool)Application.Current.Resources["CapitaliseTitles"] == true ? node.NodeName.ToUpper() : node.NodeName,
                            TextColor = groupColor,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = new Thickness((Device.Idiom == TargetIdiom.Tablet) ? 40 : 10, 0),
                            LineBreakMode = LineBreakMode.TailTruncation
                        };
                        groupTitle.Style = (Style)Application.Current.Resources["AccordionGroupTitleStyle"];

                        Image arrowUp = new Image
                        {
                            Source = MXConstants.AccordionCollapsedGroupIcon,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            Margin = new Thickness(0, 0, 20, 0)
                        };
                        groupItem.Children.Add(groupTitle);
                        groupItem.Children.Add(arrowUp);

                        List<BRINOFEN.Base.Structure> childItems = new List<BRINOFEN.Base.Structure>();

                        // With SupportFlatPlan set, children keep repository order; otherwise they
                        // are sorted newest first by NodePublishedDateTime. The NodeId is
                        // lowercased before the lookup in both cases.
                        if ((bool)Application.Current.Resources["SupportFlatPlan"] == true)
                        {
                            childItems = _contentRepository.GetMenuChildItems(node.NodeId.ToLower())?.ToList();
                        }
                        else {
                            childItems = _contentRepository.GetMenuChildItems(node.NodeId.ToLower())?.OrderByDescending(x => x.NodePublishedDateTime).ToList();
                        }

                        int childCounter = 0;
                        foreach (BRINOFEN.Base.Structure child in childItems)
                        {
                            childCounter++;
                            // childCounter counts skipped children too, so the last-row check
                            // below matches only when the final child in childItems is itself
                            // shown.
                            if (!child.NodeName.ToLower().Contains("ad |"))
                            {

                                StackLayout childItem = new StackLayout { Orientation = StackOrientation.Horizontal };
                                childItem.HorizontalOptions = LayoutOptions.FillAndExpand;
                                childItem.VerticalOptions = LayoutOptions.FillAndExpand;
                                childItem.HeightRequest = (Device.Idiom == TargetIdiom.Tablet) ? 100 : 60;
                                var childTapGesture = new TapGestureRecognizer();
                                // The handler captures this child, so each row publishes its own
                                // NodeId rather than one shared value.
                                childTapGesture.Tapped += (s, e) =>
                                {
                                    ItemTappedMessage msg = new ItemTappedMessage { NodeId = child.NodeId };
                                    this._eventAggregator.GetEvent<MenuItemTappedEvent>().Publish(msg);
                                };
                                childItem.GestureRecognizers.Add(childTapGesture);

                                ConstrainedLabel childItemName = new ConstrainedLabel
                                {
                                    MaxLines = 2,
                                    Text = child.NodeName,
                                    FontSize = (Device.Idiom == TargetIdiom.Tablet) ? 22 : 16,
                                    TextColor = Color.Black,
                                    HorizontalOptions = LayoutOptions.Start,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    Margin = new Thickness((Device.Idiom == TargetIdiom.Tablet) ? 80 : 30, 0, 10, 0)
                                };
                                childItemName.Style = (Style)Application.Current.Resources["AccordionItemTitleStyle"];

                                // The last shown child of the last group inherits the 50-unit
                                // margin, and lastNodeId records it so the group tap handler can
                                // recognise this group later.
                                if (((Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS && childCounter == childItems.Count) && bottomMarginElementCreated))
                                {
                                    lastNodeId = child.NodeId;
                                    childItem.Margin = new Thickness(0, 0, 0, 50);
                                }

                                childItem.Children.Add(childItemName);

                                // Each row is preceded by a 1-high separator, which is why the
                                // animations use row height plus 1.
                                BoxView innerSeparator = new BoxView { HeightRequest = 1 };
                                innerSeparator.Color = Color.LightGray;

                                itemsContainer.Children.Add(innerSeparator);
                                itemsContainer.Children.Add(childItem);

                            }
                        }

                        var groupTapGesture = new TapGestureRecognizer();

                        // The handler treats itemsContainer.IsVisible as the open state and reads
                        // the group header through the sender s.
                        groupTapGesture.Tapped += (s, e) => {

                            if (itemsContainer.IsVisible)
                            {
                                arrowUp.Source = MXConstants.AccordionCollapsedGroupIcon;
                                var layoutParent = ((StackLayout)s);

                                // Collapsing the group that holds lastNodeId gives the 50-unit
                                // margin back to its header, because the last row is about to
                                // disappear.
                                if (childItems.Any(x => x.NodeId == lastNodeId))
                                {
                                    layoutParent.Margin = new Thickness(0, 0, 0, 50);
                                }
                                // The start height counts every entry in childItems, skipped ones
                                // included. For 4 children on a phone the container shrinks from 4
                                // × 61 = 244 to 0.
                                var animation = new Animation(v => itemsContainer.HeightRequest = v, childItems.Count * (((Device.Idiom == TargetIdiom.Tablet) ? 100 : 60) + 1), 0d);
                                // The animation runs in 16 ms steps over 180 ms. IsVisible is set
                                // to false only when it finishes, so the rows stay on screen while
                                // the container shrinks.
                                animation.Commit(itemsContainer, "SimpleAnimation", 16, 180, Easing.Linear, (v, c) => itemsContainer.IsVisible = false, () => false);

                            }
                            else
                            {

                                arrowUp.Source = MXConstants.AccordionExpanedGroupIcon;
                                // When the header holds the iPhone end margin, that margin is
                                // removed here, since the expanded last row now carries it.
                                if (((StackLayout)s).Margin.Bottom == 50)
                                {
                                    ((StackLayout)s).Margin = new Thickness(0);
                                }
                                // The container is made visible at height 0 first, so the rows
                                // grow into view instead of appearing at full size.
                                itemsContainer.HeightRequest = 0;
                                itemsContainer.IsVisible = true;
                                // Each child row is 60 (100 on tablets) high plus its 1-pixel separator.
                                int nodeHeight = ((Device.Idiom == TargetIdiom.Tablet) ? 100 : 60) + 1;
                                // The target height is rows × (60 + 1) on phones, plus 50 for the
                                // group holding lastNodeId. For example, 4 phone rows give 244, or
                                // 294 in that group.
                                var animation = new Animation(v => itemsContainer.HeightRequest = v, 0, (childItems.Any(x => x.NodeId == lastNodeId) ? lastItemHeightiPhoneCompensate : 0) + (childItems.Count * nodeHeight));
                                animation.Commit(itemsContainer, "SimpleAnimation", 16, 180, Easing.Linear, (v, c) => itemsContainer.IsVisible = true, () => false);
                            }
                        };

                        groupItem.GestureRecognizers.Add(groupTapGesture);
                        BoxView outerBoxLineSeperator = new BoxView { HeightRequest = 5 };
                        outerBoxLineSeperator.Color = groupColor;
                        outerBoxLineSeperator.Style = (Style)Application.Current.Resources["AccordionOuterBoxLineSeparatorStyle"];
                        contentMenu.Children.Add(outerBoxLineSeperator);
                        contentMenu.Children.Add(groupItem);
                        // Every group starts collapsed, matching the collapsed arrow icon given to
                        // arrowUp.
                        itemsContainer.IsVisible = false;
                        contentMenu.Children.Add(itemsContainer);
                        colorCounter++;
                    
                    }
                }
                else {

                    // Non-folder nodes use the same "ad |" filter and become a single tappable row
                    // with no grouping.
                    if (!node.NodeName.ToLower().Contains("ad |"))
                    {
                        StackLayout nodeItem = new StackLayout { Orientation = StackOrientation.Horizontal };
                        nodeItem.HorizontalOptions = LayoutOptions.FillAndExpand;
                        nodeItem.VerticalOptions = LayoutOptions.FillAndExpand;
                        // Plain rows are 50 high on phones, shorter than the 60 used for group
                        // headers and child rows, but 100 on tablets.
                        nodeItem.HeightRequest = (Device.Idiom == TargetIdiom.Tablet) ? 100 : 50;
                        var nodeTapGesture = new TapGestureRecognizer();
                        nodeTapGesture.Tapped += (s, e) =>
                        {
                            ItemTappedMessage msg = new ItemTappedMessage { NodeId = node.NodeId };
                            this._eventAggregator.GetEvent<MenuItemTappedEvent>().Publish(msg);
                        };
                        nodeItem.GestureRecognizers.Add(nodeTapGesture);
                        ConstrainedLabel childItemName = new ConstrainedLabel
                        {
                            MaxLines = 2,
                            Text = node.NodeName,
                            FontSize = (Device.Idiom == TargetIdiom.Tablet) ? 22 : 16,
                            TextColor = Color.FromHex(widgetSettings.ChildItemTitleColor),
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            Margin = new Thickness((Device.Idiom == TargetIdiom.Tablet) ? 40 : 20, 0, 10, 0)
                        };

                        // Both sides of the idiom check give 32, so the arrow width is the same on
                        // every device.
                        Image itemArrow = new Image { Source = MXConstants.AccordionItemIcon, WidthRequest = (Device.Idiom == TargetIdiom.Tablet) ? 32 : 32, HorizontalOptions = LayoutOptions.EndAndExpand };

                        nodeItem.Children.Add(childItemName);
                        nodeItem.Children.Add(itemArrow);
                        contentMenu.Children.Add(nodeItem);
                        BoxView innerSeparator = new BoxView { HeightRequest = 1 };
                        innerSeparator.Color = Color.LightGray;
                        contentMenu.Children.Add(innerSeparator);
                        colorCounter++;
                    }
                }
            }


            // A plain row contributes its row and then a separator, whereas group rows put the
            // separator before each child row.
            return contentMenu;
        }
    }
}
