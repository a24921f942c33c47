/*
 * Builds an accordion-style widget for one folder: a cover image with a download overlay, progress
 * bar and status label, a title block, and a scrolling list of group banners that expand and
 * collapse their child rows. LoadSelf reads the widget record, its folder and the folder's child
 * nodes from the repository and builds the whole view in one pass. Tapping the cover authorizes
 * the user, downloads the folder through ContentManager and then publishes navigation messages.
 * The constructor subscribes to download progress events so the progress bar can animate, and
 * Cleanup drops that subscription when UnsubscribeEvents fires. When the folder is not yet
 * downloaded, LoadSelf starts the download itself, up to three attempts counted in
 * Application.Current.Properties under "DownloadAttemptsCount".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Transformations;
using BRINOFEN.Base.CustomRenderers;
using BRINOFEN.Base.Events;
using BRINOFEN.Base.Infrastructure;
using BRINOFEN.Base.Messages;
using BRINOFEN.Base.Models.Interfaces;
using BRINOFEN.Base.Models.Profile;
using BRINOFEN.Base.Models.Structure;
using BRINOFEN.Base.Services;
using BRINOFEN.Base.Services.Interfaces;
using BRINOFEN.Base.ViewModels;
using Newtonsoft.Json;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using CachedImage = FFImageLoading.Forms.CachedImage;
using Image = Xamarin.Forms.Image;
using Rectangle = Xamarin.Forms.Rectangle;

namespace BRINOFEN.Base.Models
{
	/// <summary>
	/// Uses its Id to find the widget record and its ParentNodeId to find both the folder to show
	/// and the child nodes to list.
	/// </summary>
	public class AccordionFolderContent : WidgetBase, IAuthorizableContent
	{
		#region - Private variables -

		private IEventAggregator _eventAggregator;
		private UISettings _uiSettings;
		private Repository _contentRepository;
		private StringsManager _stringsManager;
		private readonly IAnalytics analytics;
		private INavigationService _navigationService;
		private readonly IPageDialogService _dialogService;
		private readonly IErrorLog _errorLog;

		/// <summary>
		/// Kept in a field so the handler can detach and reattach itself, and so LoadSelf can call
		/// it directly to start a download.
		/// </summary>
		private EventHandler ImageTappedHandler;

		/// <summary>
		/// Token from the progress subscription; both UpdateDownloadProgress and Cleanup use it to
		/// unsubscribe.
		/// </summary>
		SubscriptionToken progressBarSubscriptionToken;
		/// <summary>
		/// Stays 0 unless the final top-level node is a folder on iPhone; it is then 50 and is
		/// added to that group's expand height.
		/// </summary>
		private double lastItemHeightiPhoneCompensate;
		/// <summary>
		/// NodeId of the remembered last row. The group tap handlers read it at tap time, after
		/// every group has been built, so all groups of this instance share one value.
		/// </summary>
		private string lastNodeId = string.Empty;
		#endregion

		#region - Constructors -

		/// <summary>
		/// Stores the services, creates the hidden progress bar that LoadSelf later places under
		/// the cover, and subscribes to events.
		/// </summary>
		public AccordionFolderContent(IEventAggregator eventAggregator, Repository contentRepository, StringsManager stringsManager,
										INavigationService navigationService,
			IPageDialogService dialogService,
			IErrorLog errorLog)
		{
			_eventAggregator = eventAggregator;
			_contentRepository = contentRepository;
			_stringsManager = stringsManager;
			_navigationService = navigationService;

			// Created here instead of being passed in like the other services.
			_uiSettings = new UISettings();

			_dialogService = dialogService;
			_errorLog = errorLog;

			ProgressBar = new ProgressBar
			{
				IsVisible = false,
				ProgressColor = (Color)Application.Current.Resources["baseAppColor"],
			};

			// Runs after ProgressBar is assigned, so a progress event arriving early still finds a
			// bar to animate.
			SubscribeEvents();
		}

		#endregion

		#region - Public properties -

		public bool IsDownloaded { get; set; }
		public ProgressBar ProgressBar { get; set; }
		#endregion

		#region - Private helpers -

		/// <summary>
		/// The progress subscription keeps its token so it can be removed later; the
		/// UnsubscribeEvents subscription routes to Cleanup.
		/// </summary>
		private void SubscribeEvents()
		{
			progressBarSubscriptionToken = _eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Subscribe(UpdateDownloadProgress);
			_eventAggregator.GetEvent<BRINOFEN.Base.Events.UnsubscribeEvents>().Subscribe(Cleanup);
		}

		/// <summary>
		/// Removes only the progress subscription; the UnsubscribeEvents subscription stays in
		/// place.
		/// </summary>
		public override void Cleanup()
		{
			_eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Unsubscribe(progressBarSubscriptionToken);
		}

		/// <summary>
		/// Animates the bar linearly to the reported fraction over 3000 ms. Once a value of exactly
		/// 1 arrives, this instance unsubscribes and ignores later progress values, including the 0
		/// published after a download run.
		/// </summary>
		private void UpdateDownloadProgress(double downloadProgress)
		{
			try
			{
				if (ProgressBar != null)
				{
					ProgressBar.ProgressTo(downloadProgress, 3000, Easing.Linear);

					if (downloadProgress == 1)
					{
						_eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Unsubscribe(progressBarSubscriptionToken);
					}
				}
			}
			catch (Exception ex)
			{
			}
		}

		#endregion



		/// <summary>
		/// Returns an empty StackLayout when the folder or its layout is missing, or when any
		/// exception escapes (it is logged first). Otherwise the container stacks the cover strip,
		/// the title block (only for a downloaded folder) and a scroll view of groups, with a 50
		/// bottom margin.
		/// </summary>
		public override View LoadSelf()
		{
			try
			{
				var widget = _contentRepository.GetWidgetById(Id);

				// The [NODE_ID] placeholder in the widget's query is replaced with the quoted
				// parent node id; for example, node abc becomes 'abc' inside the query.
				Folder contentFolder = _contentRepository.GetFolderByQuery(widget.DataQuery.Replace("[NODE_ID]", "'" + ParentNodeId + "'"));

				if (contentFolder == null)
				{
					return new StackLayout();
				}

				// Saved here so the end of LoadSelf can decide whether to start the download
				// automatically.
				IsDownloaded = contentFolder.IsDownloaded;
				var widgetLayout = _contentRepository.GetWidgetLayoutById(contentFolder.WidgetLayoutId);

				// A missing layout gives an empty view, the same as a missing folder.
				if (widgetLayout == null)
				{
					return new StackLayout();
				}

				WidgetSettings settings = null;
				// Supplies the underline colour, the cycling group colours and the title colours
				// used below.
				settings = InitWidgetSettings(widget.StyleProperties);

				var accordionWidgetContainer = new StackLayout
				{
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Spacing = 0,
					Margin = new Thickness(0, 0, 0, 50)
				};

				var coverImage = _contentRepository.GetImageById(contentFolder.ImageId);

				var topStripStack = new StackLayout
				{
					Style = (Style)Application.Current.Resources["accordionCoverImageStyle"]
				};

				// Shown during a download, and reused at the end of LoadSelf to show the failure
				// text after three attempts.
				var downloadingMessage = new Label
				{
					Text = "Downloading...",
					TextColor = (Color)Application.Current.Resources["accordionWidgetMessagingColor"],
					HorizontalTextAlignment = TextAlignment.Center,
					Margin = new Thickness(0, 20),
					IsVisible = false,
				};


				var cvr = new FFImageLoading.Forms.CachedImage
				{
					DownsampleToViewSize = true,
					Source = ImageHandler.GetImageLocation(coverImage.Location, 0),
					Aspect = Aspect.Fill,
				};


				// One recognizer is shared by the cover and the overlay, so when the handler
				// detaches from it, both stop responding to taps.
				var imgTapGestureRecognizer = new TapGestureRecognizer();
				// The handler detaches itself first so repeated taps cannot start a second
				// download while one is running. It is attached again when authorization fails
				// and when the run ends.
				ImageTappedHandler = async (sender, e) =>
				{
					imgTapGestureRecognizer.Tapped -= ImageTappedHandler;

					// An already downloaded folder skips straight to navigation.
					if (!contentFolder.IsDownloaded)
					{
						IDictionary<string, object> dictionary = Application.Current.Properties;
						// The key exists here because LoadSelf creates it whenever the folder is
						// not downloaded. The count goes up before authorization, so a failed
						// authorization still counts as an attempt.
						dictionary["DownloadAttemptsCount"] = (int)dictionary["DownloadAttemptsCount"] + 1;

						if (!await HandleUserAuthorizationAsync(contentFolder.Id))
						{
							imgTapGestureRecognizer.Tapped += ImageTappedHandler;
							return;
						}

						if (ProgressBar != null)
						{
							ProgressBar.IsVisible = true;
							downloadingMessage.IsVisible = true;
						}

						// Resolved through DependencyService for each run; the analytics field is
						// not used here.
						var analytics = DependencyService.Get<IAnalytics>();
						var contentManager = new ContentManager(_contentRepository, _eventAggregator, analytics, _dialogService, _errorLog);
						await contentManager.GetContent(contentFolder.Id);

						if (ProgressBar != null)
						{
							ProgressBar.IsVisible = false;
							downloadingMessage.IsVisible = false;
						}

						// Success is read back from the repository, not from contentFolder. The
						// counter is reset only on success, so failures add up across LoadSelf
						// calls toward the limit of 3.
						if (_contentRepository.GetFolderIsDownloaded(contentFolder.Id))
						{
							dictionary["DownloadAttemptsCount"] = 0;
						}
					}

					// Navigation is published after the download step whatever its outcome.
					DoTemplateItemTapped(contentFolder.Id, contentFolder.Name);

					// Publishes 0 so progress listeners start from an empty bar next time.
					_eventAggregator.GetEvent<CurrentDownloadProgressEvent>().Publish(0);
					imgTapGestureRecognizer.Tapped += ImageTappedHandler;
				};

				imgTapGestureRecognizer.Tapped += ImageTappedHandler;

                cvr.GestureRecognizers.Add(imgTapGestureRecognizer);

				// Visibility is fixed at build time: the overlay shows only when the resource flag
				// is set and the folder was not downloaded.
				var overlayImg = new Image
				{
					Opacity = 0.5,
					Source = "download_overlay.png",
					Aspect = Aspect.AspectFit,
					IsVisible = (bool)Application.Current.Resources["useOverlayOnAccordionTemplate"] && !contentFolder.IsDownloaded
				};

				overlayImg.GestureRecognizers.Add(imgTapGestureRecognizer);

				var rl = new RelativeLayout
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				// The cover spans the parent's width, and its height is the width times the
				// accordionCoveImageAspect resource; for example, a width of 400 with 0.75 gives
				// 300.
				rl.Children.Add(cvr,
				xConstraint: Constraint.Constant(0),
				yConstraint: Constraint.Constant(0),
				widthConstraint: Constraint.RelativeToParent(parent =>
			   {
				   return parent.Width;
			   }),
				heightConstraint: Constraint.RelativeToParent(parent =>
			   {
				   return parent.Width * (double)Application.Current.Resources["accordionCoveImageAspect"];
			   })
				);

				// Shared by the four overlay constraints. The x constraint computes it as 28% of
				// the cover width and the others read it, so they depend on x being evaluated
				// first. For example, a 400×300 cover gives a 112 square at x 288, y 188, in the
				// bottom-right corner.
				var overlaySize = 0d;
				rl.Children.Add(overlayImg,
				xConstraint: Constraint.RelativeToView(cvr, (parent, view) =>
			   {
				   overlaySize = view.Width * 0.28;
				   return view.Width - overlaySize;
			   }),
				yConstraint: Constraint.RelativeToView(cvr, (parent, view) =>
				{
					return view.Height - overlaySize;
				}),
				widthConstraint: Constraint.RelativeToView(cvr, (parent, view) =>
			   {
				   return overlaySize;
			   }),
				heightConstraint: Constraint.RelativeToView(cvr, (parent, view) =>
			   {
				   return overlaySize;
			   })
				);

				// Order in the strip: the cover with its overlay, then the progress bar, then the
				// status label.
				topStripStack.Children.Add(rl);
				topStripStack.Children.Add(ProgressBar);
				topStripStack.Children.Add(downloadingMessage);

				accordionWidgetContainer.Children.Add(topStripStack);

				#region Accordion title below cover image

				var accordionTitleBox = new StackLayout
				{
					Style = (Style)Application.Current.Resources["AccordionTitleStackStyle"]
				};

				var containerStaticTitleLabel = new Label
				{
					Style = (Style)Application.Current.Resources["AccordionStaticTitleStyle"]
				};

				var accordionTitleUnderlineStrip = new BoxView
				{
					HeightRequest = 2,
					Color = Color.FromHex(settings.StaticTitleUderlineColor),
					WidthRequest = 300
				};

				var containerParentTitle = new Label
				{
					Text = contentFolder.Name,
					HorizontalTextAlignment = TextAlignment.Start,
					Style = (Style)Application.Current.Resources["AccordionParentTitleStyle"]
				};

				var containerParentSubTitle = new Label
				{
					Text = contentFolder.Subtitle,
					HorizontalTextAlignment = TextAlignment.Start,
					Style = (Style)Application.Current.Resources["AccordionParentSubTitleStyle"]
				};

				accordionTitleBox.Children.Add(containerStaticTitleLabel);
				accordionTitleBox.Children.Add(containerParentTitle);
				accordionTitleBox.Children.Add(containerParentSubTitle);

				// Built every time but added only for a folder that was downloaded when LoadSelf
				// ran.
				if (contentFolder.IsDownloaded)
				{
					accordionWidgetContainer.Children.Add(accordionTitleBox);
				}
				#endregion

				// Children of the parent node, with each node's name filled in from its own table
				// before the loop below uses it.
				var groups = _contentRepository.GetChildrenNodeIdAndTableName(ParentNodeId);

				foreach (var node in groups)
				{
					node.NodeName = _contentRepository.GetNodeNameByIdAndTableName(node.NodeId, node.TableName);
				}

				var contentHollder = new StackLayout
				{
					Spacing = 0,
					VerticalOptions = LayoutOptions.FillAndExpand
				};

				// index picks the group colour and advances for every node that is built, folder
				// or not. k counts every node, including skipped ones, and detects the final node.
				int index = 0;
				int k = 0;

				var hasLastItem = false;

				foreach (BRINOFEN.Base.Structure node in groups)
				{
					k++;
					try
					{

						//Handle groups
						if (node.TableName == "Folder")
						{
							// Names containing "ad |", in any case, are skipped. They advance k
							// but not index.
							if (node.NodeName.ToLower().Contains("ad |"))
							{
								continue;
							}

							// Wraps the colour index; for example, with five colours the sixth
							// built node uses colour 0.
							if (index >= settings.GroupingColors.Count())
							{
								index = 0;
							}

							var groupBanner = new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								BackgroundColor = Color.FromHex(settings.GroupingColors[index]),
								HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 100 : 50
							};

							// On iPhone, the last node gets a 50 bottom margin. The same 50 is
							// stored for the instance and added to the expand height of the group
							// holding the remembered last row.
							if (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS && k == groups.Count)
							{
								groupBanner.Margin = new Thickness(0, 0, 0, 50);
								hasLastItem = true;
								lastItemHeightiPhoneCompensate = 50;
							}


							var name = new Label
							{
								Style = (Style)Application.Current.Resources["AccordionGroupTitleStyle"],
								Text = ((bool)Application.Current.Resources["CapitaliseTitles"]) ? node.NodeName.ToUpper() : node.NodeName,
								TextColor = Color.FromHex(settings.GroupingTitleColor),
								FontAttributes = FontAttributes.Bold,
								HorizontalTextAlignment = TextAlignment.Start,
								VerticalTextAlignment = TextAlignment.Center,
								HorizontalOptions = LayoutOptions.Start,
								VerticalOptions = LayoutOptions.FillAndExpand,
								Margin = new Thickness(Device.Idiom == TargetIdiom.Tablet ? 40 : 20, 0),
							};

							var arrow = new Image
							{
								Source = MXConstants.AccordionCollapsedGroupIcon,
								HorizontalOptions = LayoutOptions.EndAndExpand,
								WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 32 : 32
							};

							groupBanner.Children.Add(name);
							groupBanner.Children.Add(arrow);
							contentHollder.Children.Add(groupBanner);

							var childItems = new List<BRINOFEN.Base.Structure>();

							// With SupportFlatPlan set, the repository order is kept; otherwise
							// children are sorted newest published first.
							if ((bool)Application.Current.Resources["SupportFlatPlan"])
							{
								childItems = _contentRepository.GetMenuChildItems(node.NodeId.ToLower())?.ToList();
							}
							else
							{
								childItems = _contentRepository.GetMenuChildItems(node.NodeId.ToLower())?.OrderByDescending(x => x.NodePublishedDateTime).ToList();
							}

							var itemsContainer = new StackLayout
							{
								VerticalOptions = LayoutOptions.StartAndExpand,
								Spacing = 0
							};

							int childItemsCount = 0;
							var last = false;

							// childItemsCount also counts skipped items, so the last-row test
							// below matches only when the final child is not itself skipped.
							foreach (BRINOFEN.Base.Structure item in childItems)
							{
								childItemsCount++;

								if (item.NodeName.ToLower().Contains("ad |"))
								{
									continue;
								}

								var rowContainer = new StackLayout
								{
									Orientation = StackOrientation.Horizontal,
									HorizontalOptions = LayoutOptions.FillAndExpand,
									VerticalOptions = LayoutOptions.FillAndExpand,
									HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 100 : 50
								};

								var tg = new TapGestureRecognizer();
								// A row tap publishes MenuItemTappedEvent with that row's NodeId;
								// a non-folder top-level node does the same for its own banner.
								tg.Tapped += (s, e) =>
								{
									var msg = new ItemTappedMessage { NodeId = item.NodeId };

									_eventAggregator.GetEvent<MenuItemTappedEvent>().Publish(msg);
								};

								rowContainer.GestureRecognizers.Add(tg);

								var itemTitle = new ConstrainedLabel()
								{
									MaxLines = 2,
									Text = item.NodeName,
									FontSize = Device.Idiom == TargetIdiom.Tablet ? 22 : 16,
									TextColor = Color.FromHex(settings.ChildItemTitleColor),
									HorizontalOptions = LayoutOptions.Start,
									VerticalTextAlignment = TextAlignment.Center,
									Margin = new Thickness(Device.Idiom == TargetIdiom.Tablet ? 80 : 30, 0, 10, 0),
								};

								var image = new Image
								{
									Source = MXConstants.AccordionItemIcon,
									WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 32 : 32,
									HorizontalOptions = LayoutOptions.EndAndExpand
								};

								// Only the final child of the group flagged by hasLastItem on an
								// iPhone qualifies. That flag is set only when the final top-level
								// node is a folder, so this is the last row of the last group.
								if (Device.Idiom == TargetIdiom.Phone && Device.RuntimePlatform == Device.iOS && childItemsCount == childItems.Count && hasLastItem)
								{
									lastNodeId = item.NodeId;
									rowContainer.Margin = new Thickness(0, 0, 0, 50);
									last = true;
								}

								rowContainer.Children.Add(itemTitle);
								itemsContainer.Children.Add(rowContainer);

								// last is true only after the remembered row is built. The
								// separator is left out below it and, further down, the outer line
								// below its group.
								if (!last)
								{
									var lineSeparator = new BoxView
									{
										HeightRequest = 1,
										Color = (Color)Application.Current.Resources["accordionItemsLineSeparatorColor"]
									};

									itemsContainer.Children.Add(lineSeparator);
								}
							}

							var labelTap = new TapGestureRecognizer();
							// The sender is the group banner, because this recognizer is attached
							// only to the banner. The current visibility of the items decides
							// whether to collapse or expand.
							labelTap.Tapped += (s, e) =>
							{
								if (itemsContainer.IsVisible == true)
								{
									arrow.Source = MXConstants.AccordionCollapsedGroupIcon;

									StackLayout stack = (StackLayout)s;

									// When collapsing the group that holds the remembered row, the
									// 50 bottom margin moves back onto the banner.
									if (childItems.Any(x => x.NodeId == lastNodeId))
									{
										stack.Margin = new Thickness(0, 0, 0, 50);
									}
									// The collapse starts from item count times row height plus
									// its separator, including skipped items; for example, 4 items
									// on a phone give 204 down to 0 over 180 ms. Each group
									// animates on its own container, so starting one replaces only
									// that group's animation still running.
									new Animation(v =>
									{
										itemsContainer.HeightRequest = v;
									}, childItems.Count * ((Device.Idiom == TargetIdiom.Tablet ? 100 : 50) + 1), 0).Commit(itemsContainer, "SimpleAnimation", 16, 180, Easing.Linear, (v, c) =>
									{
										itemsContainer.IsVisible = false;
									}, () => false);
								}
								else
								{
									arrow.Source = MXConstants.AccordionExpanedGroupIcon;
									// When expanding, the banner's 50 margin is cleared, because
									// the expand height adds the same 50 to the items.
									if (((StackLayout)s).Margin.Bottom == 50)
									{
										((StackLayout)s).Margin = new Thickness(0);
									}
									itemsContainer.HeightRequest = 0;
									// The height is set to 0 before the container is shown, so the
									// animation grows it from nothing.
									itemsContainer.IsVisible = true;
									// Expand target: count times row height plus separator, and the
									// compensation for the group holding the remembered last row.
									// For example, the last iPhone group with 4 items gets 50 + 204
									// = 254.
									new Animation(v =>
									{
										itemsContainer.HeightRequest = v;
									}, 0, (childItems.Any(x => x.NodeId == lastNodeId) ? lastItemHeightiPhoneCompensate : 0) + childItems.Count * ((Device.Idiom == TargetIdiom.Tablet ? 100 : 50) + 1)).Commit(itemsContainer, "SimpleAnimation", 16, 180, Easing.Linear, (v, c) =>
									{
										itemsContainer.IsVisible = true;
									}, () => false);
								}
							};
							groupBanner.GestureRecognizers.Add(labelTap);

							var groupBox = new BoxView
							{
								HeightRequest = 1,
								Color = (Color)Application.Current.Resources["accordionItemsLineSeparatorColor"],
								Style = (Style)Application.Current.Resources["AccordionOuterBoxLineSeparatorStyle"]
							};

							contentHollder.Children.Add(groupBanner);

							if (!last)
							{
								contentHollder.Children.Add(groupBox);
							}
							// Groups start hidden, so the first tap on a banner takes the expand
							// branch.
							itemsContainer.IsVisible = false;
							contentHollder.Children.Add(itemsContainer);
							index++;
						}
						else
						{
							if (node.NodeName.ToLower().Contains("ad |"))
							{
								continue;
							}

							var groupBanner = new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								VerticalOptions = LayoutOptions.FillAndExpand,
								HeightRequest = Device.Idiom == TargetIdiom.Tablet ? 100 : 50
							};

							var tg = new TapGestureRecognizer();
							tg.Tapped += (s, e) =>
							{
								var msg = new ItemTappedMessage { NodeId = node.NodeId };

								_eventAggregator.GetEvent<MenuItemTappedEvent>().Publish(msg);
							};

							groupBanner.GestureRecognizers.Add(tg);

							var name = new ConstrainedLabel()
							{
								MaxLines = 2,
								Text = node.NodeName,
								FontSize = Device.Idiom == TargetIdiom.Tablet ? 22 : 16,
								TextColor = Color.FromHex(settings.ChildItemTitleColor),
								HorizontalOptions = LayoutOptions.Start,
								VerticalTextAlignment = TextAlignment.Center,
								Margin = new Thickness(Device.Idiom == TargetIdiom.Tablet ? 40 : 20, 0, 10, 0),
							};

							var image = new Image
							{
								Source = MXConstants.AccordionItemIcon,
								WidthRequest = Device.Idiom == TargetIdiom.Tablet ? 32 : 32,
								HorizontalOptions = LayoutOptions.EndAndExpand
							};

							groupBanner.Children.Add(name);
							contentHollder.Children.Add(groupBanner);

							var groupBox = new BoxView
							{
								HeightRequest = 1,
								Color = (Color)Application.Current.Resources["accordionItemsLineSeparatorColor"],
								Style = (Style)Application.Current.Resources["AccordionOuterBoxLineSeparatorStyle"]
							};

							contentHollder.Children.Add(groupBox);
							index++;
						}
					}
					catch (Exception ex)
					{
						// A failure while building one node is logged, and the loop moves on to
						// the next node.
						_errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
					}
				}

				var contentScroll = new ScrollView
				{
					Content = contentHollder
				};

				accordionWidgetContainer.Children.Add(contentScroll);

				// Auto-download for a folder that is not downloaded: the counter starts at 0 if
				// missing. Counts 0, 1 and 2 call the tap handler directly with null arguments; it
				// is not awaited, so LoadSelf returns while the download runs. At 3 the label
				// shows the failure text and the counter resets to 0, so the next load tries
				// again.
				if (!IsDownloaded)
				{
					if (!Application.Current.Properties.ContainsKey("DownloadAttemptsCount"))
						Application.Current.Properties["DownloadAttemptsCount"] = 0;
					if ((int)Application.Current.Properties["DownloadAttemptsCount"] < 3)
					{
						ImageTappedHandler.Invoke(null, null);
					}
					else
					{
						downloadingMessage.IsVisible = true;
						downloadingMessage.Text = "There was a problem downloading this issue. Please try again later.";
						Application.Current.Properties["DownloadAttemptsCount"] = 0;
					}
				}
				return accordionWidgetContainer;
			}
			catch (Exception ex)
			{
				_errorLog.PostErrorMessage(_contentRepository, ex.Message, ex.StackTrace);
				return new StackLayout();
			}
		}

		/// <summary>
		/// With AccordionWidgetUseLocalStyles set, returns fixed white text colours and five
		/// identical dark group colours. Otherwise it deserializes the widget's StyleProperties
		/// JSON into the same shape.
		/// </summary>
		private static WidgetSettings InitWidgetSettings(string styleProperties)
		{
			if ((bool)Application.Current.Resources["AccordionWidgetUseLocalStyles"])
			{
				return new WidgetSettings
				{
					StaticTitleText = "Contents",
					StaticTitleColor = "#ffffff",
					StaticTitleUderlineColor = "#ffffff",
					FolderTitleColor = "#ffffff",
					GroupingTitleColor = "#ffffff",
					ChildItemTitleColor = "#ffffff",
					GroupingColors = new string[] { "#1A1A1A", "#1A1A1A", "#1A1A1A", "#1A1A1A", "#1A1A1A" }
				};
			}
			else
			{
				return JsonConvert.DeserializeObject<WidgetSettings>(styleProperties);
			}
		}

		/// <summary>
		/// Uses the node's parent issue folder id when there is one, matches it against the five
		/// NodeId_n resources, and returns the paired ColorForNode_n colour. If none match, it
		/// returns baseAppColor.
		/// </summary>
		private Color SetBackgroundColor(string nodeId)
		{
			Folder parentIssueFolder = _contentRepository.GetParentFolderForNodeId(nodeId);

			if (parentIssueFolder != null)
			{
				nodeId = parentIssueFolder.Id;
			}

			if (nodeId == (string)Application.Current.Resources["NodeId_1"])
			{
				return (Color)Application.Current.Resources["ColorForNode_1"];
			}
			if (nodeId == (string)Application.Current.Resources["NodeId_2"])
			{
				return (Color)Application.Current.Resources["ColorForNode_2"];
			}
			if (nodeId == (string)Application.Current.Resources["NodeId_3"])
			{
				return (Color)Application.Current.Resources["ColorForNode_3"];
			}
			if (nodeId == (string)Application.Current.Resources["NodeId_4"])
			{
				return (Color)Application.Current.Resources["ColorForNode_4"];
			}
			if (nodeId == (string)Application.Current.Resources["NodeId_5"])
			{
				return (Color)Application.Current.Resources["ColorForNode_5"];
			}

			return (Color)Application.Current.Resources["baseAppColor"];
		}

		/// <summary>
		/// Publishes the same message on both the content menu and the carousel navigation events.
		/// </summary>
		private void DoTemplateItemTapped(string id, string title)
		{
			var contentMessage = new ContentNavigationMessage { NodeId = id, NodeTitle = title };

			_eventAggregator.GetEvent<ContentMenuNavigationEvent>().Publish(contentMessage);
			_eventAggregator.GetEvent<CarouselContentNavigationEvent>().Publish(contentMessage);
		}

		/// <summary>
		/// Returns false only when there is no authorized user and the content is not free, after
		/// navigating to LoginPage; in every other case it returns true.
		/// </summary>
		private async Task<bool> HandleAuthenticationRequiredEvent(bool isFreeContent)
		{
			bool success = true;

			var user = _contentRepository.GetCurrentUser();
			if (user == null || user.IsAuthorized == false)
			{
				if (!isFreeContent)
				{
					await _navigationService.NavigateAsync("LoginPage");
					success = false;
				}
			}

			return success;
		}

		/// <summary>
		/// Creates a new AuthService for each call and returns its result; the tap handler stops
		/// the download when this is false.
		/// </summary>
		public async Task<bool> HandleUserAuthorizationAsync(string nodeId)
		{
			AuthService authService = new AuthService(_contentRepository, _eventAggregator, _navigationService, _dialogService, _errorLog);
			bool isUserAuthorized = await authService.HandleUserAuthorizationAsync(nodeId);
			return isUserAuthorized;
		}
	}
}
