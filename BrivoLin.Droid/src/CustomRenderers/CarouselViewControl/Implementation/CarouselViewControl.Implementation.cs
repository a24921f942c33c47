/*
 * Declares a page-indicator contract: a Java object that listens for ViewPager page changes, can
 * be bound to a pager (optionally at a start position), moved to an item and refreshed.
 */
using AndroidX.ViewPager.Widget;

namespace BrivoLin.Droid.CustomRenderers.CarouselViewControl.Implementation
{

    public interface PageIndicator : ViewPager.IOnPageChangeListener, Android.Runtime.IJavaObject, global::System.IDisposable
    {       
        void SetViewPager(ViewPager view);       
        void SetViewPager(ViewPager view, int initialPosition);       
        void SetCurrentItem(int item);      
        void SetOnPageChangeListener(ViewPager.IOnPageChangeListener listener);        
        void NotifyDataSetChanged();       
    }
    
}
