/*
 * Shows the shared CollectionView as a vertical grid RecyclerView. On attach it picks the column
 * count from the device idiom, stores a computed cell height under "RecyclerViewHeight" in
 * Application.Current.Properties, and installs a grid layout manager and a CollectionAdapter. A
 * later Items change rebuilds the adapter. A column-count or width change rebuilds the layout
 * manager and recomputes the stored height. A GridLayoutManager subclass that reports it cannot
 * scroll vertically is also defined.
 */
using System.ComponentModel;
using System;
using Xamarin.Forms.Platform.Android;
using Android.Util;
using BRINOFEN.Base.CustomRenderers;
using Android.Graphics.Drawables;
using AndroidX.RecyclerView.Widget;
using BrivoLin.Droid.CustomRenderers.CollectionViewComponent;
using BRINOFEN.Base.Infrastructure;
using Android.Views;
using Xamarin.Forms;
using Prism.Events;
using Android.Content;
using CollectionView = BRINOFEN.Base.CustomRenderers.CollectionView;

[assembly: ExportRenderer(typeof(CollectionView), typeof(CollectionViewRenderer))]
namespace BrivoLin.Droid.CustomRenderers.CollectionViewComponent
{
    public class CollectionViewRenderer : ViewRenderer<CollectionView, RecyclerView>
    {        
        /// <summary>
        /// Holds the new RecyclerView only during attach and is cleared afterwards. Later handlers
        /// reach the native view through Control instead.
        /// </summary>
        private RecyclerView recyclerView;        

        public CollectionViewRenderer() : base()
        {           
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CollectionView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                DisplayMetrics displayMetrics = Resources.DisplayMetrics;

                int dpWidth = ConvertPixelsToDp(displayMetrics.WidthPixels);
                int dpHeight = ConvertPixelsToDp(displayMetrics.HeightPixels);
                // At attach the column count comes only from the idiom constants. The element's
                // ColumnsCount is read only when it later changes.
                int column = Device.Idiom == TargetIdiom.Phone ? MXConstants.NUMBER_OF_COLUMNS_PHONE : MXConstants.NUMBER_OF_COLUMNS_TABLET;
                // This app-wide dictionary entry is shared state read outside this renderer. It is
                // overwritten on every attach and on every column or width change.
                Application.Current.Properties["RecyclerViewHeight"] = CalculateCellHeight(column);
                
                recyclerView = new RecyclerView(Android.App.Application.Context);
                // Keeps the RecyclerView out of nested scrolling with its parents.
                recyclerView.NestedScrollingEnabled = false;
                var layoutManager = new GridLayoutManager(Android.App.Application.Context, column, GridLayoutManager.Vertical, false);

                recyclerView.SetLayoutManager(layoutManager);

                var collView = e.NewElement;
                var adapter = new CollectionAdapter(collView, collView.CanSelectItems, collView.OnClickListener);
                recyclerView.SetAdapter(adapter);

                var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                recyclerView.LayoutParameters = layoutParams;
                // A 50 px bottom padding with clipping turned off lets the last row scroll up past
                // the padding rather than being cut at its edge.
                recyclerView.SetPadding(0, 0, 0, 50);
                recyclerView.SetClipToPadding(false);

                SetNativeControl(recyclerView);

                adapter = null;
                recyclerView = null;
                layoutManager = null;
                GC.Collect();
            }
        }      

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // The whole adapter is replaced rather than notified. Setting it to null first
            // detaches the old adapter before the new one is attached.
            if (e.PropertyName == CollectionView.ItemsProperty.PropertyName)
            {
                var source =  this.Element;
                var adapter = new CollectionAdapter(source, source.CanSelectItems, source.OnClickListener);
                Control.SetAdapter(null);
                Control.SetAdapter(adapter);

                adapter = null;
                GC.Collect();
            }
            else if (e.PropertyName == CollectionView.ColumnsCountProperty.PropertyName
                || e.PropertyName == CollectionView.CollectionWidthProperty.PropertyName)
            {
                var collView = this.Element;
                var layoutManager = new GridLayoutManager(Android.App.Application.Context, collView.ColumnsCount, GridLayoutManager.Vertical, false);
                // A width change is handled the same way, but CalculateCellHeight measures the
                // screen width, not CollectionWidth.
                Application.Current.Properties["RecyclerViewHeight"] = CalculateCellHeight(collView.ColumnsCount);
                Control.SetLayoutManager(null);
                Control.SetLayoutManager(layoutManager);

                layoutManager = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// Converts pixels to dp by dividing by density and truncating. For example, 1080 px at
        /// density 2.625 gives 411.
        /// </summary>
        private int ConvertPixelsToDp(float pixelValue)
        {
            return (int)(pixelValue / Resources.DisplayMetrics.Density);
        }

        /// <summary>
        /// Cell height is the cell width scaled by IMAGE_ASPECT and rounded to the nearest pixel.
        /// The cell width is the screen width less 60 px, split across the columns and shrunk by
        /// 0.9.
        /// </summary>
        private int CalculateCellHeight(int columnsCount)
        {
            DisplayMetrics displayMetrics = Resources.DisplayMetrics;
            var width = displayMetrics.WidthPixels;
            // Full width in pixels minus 60 px, e.g. 1080 - 60 = 1020.
            var xInset =  width - 60;
            // 1020 / 2 = 510, then 459 after the 0.9 factor.
            var cellWidth = (int)(Math.Round((double)xInset / columnsCount * 0.9) );
            return (int)Math.Round(cellWidth * MXConstants.IMAGE_ASPECT);
        }
    }


    /// <summary>
    /// A gridLayoutManager that doesn't include vertical scrolling.
    /// </summary>
    class NonScrollableLayoutManager : GridLayoutManager
    {
        public NonScrollableLayoutManager(Context context, int spanCount) : base(context, spanCount)
        {
        }

        public NonScrollableLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) :
            base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        public NonScrollableLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) :
            base(context, spanCount, orientation, reverseLayout)
        {
        }

        /// <summary>
        /// Constructor used by Xamarin.Android when wrapping an existing Java instance of this
        /// class.
        /// </summary>
        protected NonScrollableLayoutManager(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) :
            base(javaReference, transfer)
        {
        }

        /// <summary>
        /// With false here the RecyclerView never scrolls vertically under this manager. Rows are
        /// still laid out.
        /// </summary>
        public override bool CanScrollVertically()
        {
            return false;
        }
    }
}
