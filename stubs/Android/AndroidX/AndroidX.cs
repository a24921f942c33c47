// Stand-in for AndroidX.RecyclerView and AndroidX.ViewPager (Xamarin.AndroidX): a RecyclerView that lays out every item
// of its adapter as soon as it has an adapter and a layout manager (a view holder per position, created and bound by
// the adapter; nothing scrolls off a screen here, so none is recycled), its grid layout manager, and ViewPager's name.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        readonly List<ViewHolder> holders = new List<ViewHolder>();
        Adapter adapter;
        LayoutManager layout;

        public RecyclerView(Context context) : base(context) { }

        public void SetAdapter(Adapter adapter) { this.adapter = adapter; Relayout(); }
        public void SetLayoutManager(LayoutManager layout) { this.layout = layout; Relayout(); }

        void Relayout()
        {
            RemoveAllViews();
            holders.Clear();
            // The layout manager only has to be present. It neither measures nor positions items
            // here, so orientation and span count change nothing, whereas in AndroidX the layout
            // manager places every child.
            if (adapter == null || layout == null) return;
            for (var position = 0; position < adapter.ItemCount; position++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(position));
                holder.Position = position;
                adapter.OnBindViewHolder(holder, position);
                holders.Add(holder);
                AddView(holder.ItemView);
            }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            protected LayoutManager() { }
            protected LayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

            public virtual bool CanScrollVertically() => false;
        }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }
            public virtual int GetItemViewType(int position) => 0;
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) => ItemView = itemView;

            public View ItemView { get; }

            // The position it was last bound to (-1: none).
            public int Position { get; internal set; } = -1;
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0, Vertical = 1;

        /// <summary>
        /// reverseLayout is ignored; AndroidX lays the items out from the end when it is true.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) => Orientation = orientation;
        public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) => Orientation = Vertical;
        protected LinearLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int Orientation { get; }

        public override bool CanScrollVertically() => Orientation == Vertical;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : this(context, spanCount, Vertical, false) { }
        /// <summary>
        /// No attribute is read: the orientation is always vertical and the span count 1, whereas
        /// AndroidX takes both from the XML attributes.
        /// </summary>
        public GridLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) => SpanCount = 1;
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context, orientation, reverseLayout)
        {
            if (spanCount < 1) throw new ArgumentException("Span count should be at least 1. Provided " + spanCount);
            SpanCount = spanCount;
        }
        protected GridLayoutManager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int SpanCount { get; }
    }
}

namespace AndroidX.ViewPager.Widget
{
    public class ViewPager : ViewGroup
    {
        public ViewPager(Context context) : base(context) { }

        public interface IOnPageChangeListener : IJavaObject { }
    }
}
