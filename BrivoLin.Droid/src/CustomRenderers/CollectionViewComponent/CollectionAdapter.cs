/*
 * RecyclerView reads ItemCount and then binds rows by position from Items on every call, so Items
 * must not change without the adapter being told. Each cell comes from the CollectionViewCell
 * layout, and its holder receives OnItemClick and the button listener.
 */
using System;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Xamarin.Forms;
using CollectionView = BRINOFEN.Base.CustomRenderers.CollectionView;

namespace BrivoLin.Droid.CustomRenderers.CollectionViewComponent
{
    /// <summary>
    /// Binds the element's items (TemplateWidgetNodes) into collection cells: title, subtitle, image at the height
    /// the renderer stored under RecyclerViewHeight, and the download overlay on items not downloaded. A tapped cell
    /// raises the element's ItemSelected; with canSelectItems the tapped cell also stays selected.
    /// </summary>
    public class CollectionAdapter : RecyclerView.Adapter
    {
        private readonly CollectionView _collectionView;
        private readonly bool _canSelectItems;
        private readonly Action<object, int> _buttonClickListener;
        /// <summary>
        /// The one cell currently drawn as selected. RecyclerView reuses cell views, so the
        /// highlight stays with the view, not with an item position.
        /// </summary>
        private Android.Views.View _selectedCell;

        public CollectionAdapter(CollectionView collectionView, bool canSelectItems, Action<object, int> buttonClickListener)
        {
            _collectionView = collectionView;
            _canSelectItems = canSelectItems;
            _buttonClickListener = buttonClickListener;
        }

        /// <summary>
        /// A null Items list shows an empty collection.
        /// </summary>
        public override int ItemCount => _collectionView.Items?.Count ?? 0;

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.CollectionViewCell, parent, false);
            var holder = new CollectionViewHolder(itemView, OnItemClick, _buttonClickListener);
            // The height must be stored in Application.Current.Properties before the first cell is
            // created. A missing key throws KeyNotFoundException, and a value that is not an int
            // fails on the unboxing cast.
            holder.Image.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, (int)Application.Current.Properties["RecyclerViewHeight"]);
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var cell = (CollectionViewHolder)holder;
            var item = _collectionView.Items[position];
            cell.Title.Text = item.Title;
            cell.SubTitle.Text = item.SubTitle;
            cell.Image.SetImageURI(Android.Net.Uri.Parse(item.ImagePath));
            // Downloaded items hide the overlay as Gone, so it takes no space; all other items
            // show it.
            cell.DownloadedImageOverlay.Visibility = item.IsDownloaded ? ViewStates.Gone : ViewStates.Visible;
        }

        private void OnItemClick(object sender, int position)
        {
            if (_canSelectItems)
            {
                // Clears the previous cell before marking the new one, so at most one cell shows
                // as selected; tapping the same cell again leaves it selected.
                if (_selectedCell != null)
                {
                    _selectedCell.Selected = false;
                }
                _selectedCell = (Android.Views.View)sender;
                _selectedCell.Selected = true;
            }
            // The element is told of every tap, whether or not selection is kept.
            _collectionView.SendItemSelected(position);
        }
    }
}
