/*
 * Shows one item at a time from ItemsSource. A change to ItemsSource, to ItemTemplate or to the
 * bound collection goes through Reload, which drops the view cache and then either resets Position
 * or shows the item itself. When Position is reset, its property callback does the showing. Every
 * display ends by raising PositionSelected. Position itself is never clamped; the bounds are kept
 * by the swipe handlers and by Reload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using BRINOFEN.Base.Models;
using Xamarin.Forms;

namespace BRINOFEN.Base
{
    /// <summary>
    /// Pager showing the item of ItemsSource at Position: for a NodeBase the view its LoadSelf
    /// builds, otherwise the ItemTemplate's view bound to the item. A swipe moves one item.
    /// Setting Position or a new ItemsSource shows the item and raises PositionSelected.
    /// </summary>
    public class CarouselViewControl : ContentView
    {
        /// <summary>
        /// The callback gets both the old and the new value so the CollectionChanged subscription
        /// can move from one collection to the other.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl),
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        /// <summary>
        /// TwoWay, so a swipe's Position++ reaches a bound view model. The callback fires only when
        /// the value really changes, which is why Reload calls ShowPosition itself when Position
        /// stays the same.
        /// </summary>
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowPosition());
        /// <summary>
        /// A new template can change every item's view, so the cache is rebuilt.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl),
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).Reload());

        // Views already built for the current items, so an item shown again keeps its view.
        private readonly Dictionary<object, View> _views = new Dictionary<object, View>();

        /// <summary>
        /// Raised after every display with the shown index, even when Content became null.
        /// </summary>
        public event EventHandler<int> PositionSelected;

        public CarouselViewControl()
        {
            var next = new SwipeGestureRecognizer { Direction = SwipeDirection.Left };
            // Moves forward only while a next item exists; with no ItemsSource the count is 0 and
            // nothing happens.
            next.Swiped += (s, e) => { if (Position + 1 < (ItemsSource?.GetCount() ?? 0)) Position++; };
            var previous = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            // Stops at the first item.
            previous.Swiped += (s, e) => { if (Position > 0) Position--; };
            GestureRecognizers.Add(next);
            GestureRecognizers.Add(previous);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            // Detaching the old collection keeps its later changes from reloading this control
            // once it is replaced.
            if (oldItems is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (newItems is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            Reload();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Reload();

        // A position past the new items goes back to the first one.
        private void Reload()
        {
            // Every change drops all cached views, so an item that stays in the collection gets a
            // fresh view the next time it is shown.
            _views.Clear();
            // With 3 items and Position 5, Position becomes 0 and its callback shows item 0. With
            // Position 0 and no items, setting 0 would change nothing, so the else branch calls
            // ShowPosition directly.
            if (Position != 0 && Position >= (ItemsSource?.GetCount() ?? 0))
                Position = 0;
            else
                ShowPosition();
        }

        private void ShowPosition()
        {
            // A null ItemsSource leaves item null, which clears Content.
            var item = ItemsSource?.GetItem(Position);
            Content = item == null ? null : GetView(item);
            PositionSelected?.Invoke(this, Position);
        }

        private View GetView(object item)
        {
            // Keys use the item's own equality, so equal items share one view. A null view is
            // cached too and is not built again until the next Reload.
            if (!_views.TryGetValue(item, out var view))
            {
                if (item is NodeBase node)
                {
                    // NodeBase items build their own view and never use ItemTemplate.
                    view = node.LoadSelf();
                }
                else
                {
                    // A DataTemplateSelector chooses a template for each item; any other template
                    // is used as is, and with none set the item shows nothing.
                    var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                    // Content that is not a View, such as a Cell, gives null here.
                    view = template?.CreateContent() as View;
                    if (view != null)
                        view.BindingContext = item;
                }
                _views[item] = view;
            }
            return view;
        }
    }
}
