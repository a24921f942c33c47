/*
 * Holds the views of one grid cell for a RecyclerView and turns a tap on the cell into a call of
 * the supplied item callback with the sender and the holder's position. The constructor finds the
 * title, subtitle, image and overlay views by resource id, sets one font on both text views and
 * sets the subtitle's visibility from a constant, so an adapter only fills in content when it
 * binds.
 */
using System;
using System.Runtime.ConstrainedExecution;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Widget;
using FFImageLoading.Views;
using BRINOFEN.Base.Infrastructure;
using Xamarin.Forms.Platform.Android;

namespace BrivoLin.Droid.CustomRenderers.CollectionViewComponent
{
    public class CollectionViewHolder : RecyclerView.ViewHolder
    {
        public ImageViewAsync Image { get; private set; }
        public ImageViewAsync DownloadedImageOverlay { get; private set; }

        public TextView Title { get; private set; }
        public TextView SubTitle { get; private set;}
        public Action<object, int> ItemClickAction { get; set; }
        public Action<object, int> ActorSelectBtnClickAction { get; set; }

        public CollectionViewHolder(View itemView, 
            Action<object, int> listener,
            Action<object, int> buttonClickListener) : base(itemView)
        {
            // The item layout must contain these ids, since Title and SubTitle are used below
            // without a null check.
            Title = itemView.FindViewById<TextView>(Resource.Id.collectionName);
            SubTitle = itemView.FindViewById<TextView>(Resource.Id.collectionSubTitle);
            Image = itemView.FindViewById<ImageViewAsync>(Resource.Id.collectionImage);
            DownloadedImageOverlay = itemView.FindViewById<ImageViewAsync>(Resource.Id.collectionImageDownloadStatus);
            ItemClickAction = listener;
            ActorSelectBtnClickAction = buttonClickListener;
            itemView.Click -= OnItemClick;
            itemView.Click += OnItemClick;            
            // The font is loaded from the app assets each time a holder is created.
            var tf = Android.Graphics.Typeface.CreateFromAsset(itemView.Context.Assets,
                        "Fonts/OpenSans-Regular.ttf");
            Title.SetTypeface(tf, Android.Graphics.TypefaceStyle.Normal);
            SubTitle.SetTypeface(tf, Android.Graphics.TypefaceStyle.Normal);
            // Gone, not Invisible, so a hidden subtitle takes no space in the cell.
            SubTitle.Visibility = MXConstants.TEMPLATE_HAS_SUBTITLE ? ViewStates.Visible : ViewStates.Gone;
        }

        private void OnItemClick(object sender, EventArgs position)
        {
            // Position is read at tap time, so a recycled holder reports the item it now shows;
            // the callback must not be null.
            ItemClickAction(sender, this.Position);
        }

        private void OnActorSelectBtnClick(object sender, EventArgs position)
        {
            ActorSelectBtnClickAction(sender, this.Position);
        }
    }
}
