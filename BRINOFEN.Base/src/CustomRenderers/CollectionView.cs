using System;
using System.Collections.Generic;
using BRINOFEN.Base.Models.Templates;
using Xamarin.Forms;

namespace BRINOFEN.Base.CustomRenderers
{
    /// <summary>
    /// Grid of template cells (title, subtitle, image) drawn by the platform renderer from Items.
    /// A tapped cell comes back through SendItemSelected and raises ItemSelected with its node.
    /// </summary>
    public class CollectionView : View
    {
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(List<TemplateWidgetNode>), typeof(CollectionView));
        public static readonly BindableProperty ColumnsCountProperty = BindableProperty.Create(nameof(ColumnsCount), typeof(int), typeof(CollectionView), 1);
        public static readonly BindableProperty CollectionWidthProperty = BindableProperty.Create(nameof(CollectionWidth), typeof(double), typeof(CollectionView), 0d);

        public List<TemplateWidgetNode> Items
        {
            get => (List<TemplateWidgetNode>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public int ColumnsCount
        {
            get => (int)GetValue(ColumnsCountProperty);
            set => SetValue(ColumnsCountProperty, value);
        }

        public double CollectionWidth
        {
            get => (double)GetValue(CollectionWidthProperty);
            set => SetValue(CollectionWidthProperty, value);
        }

        /// <summary>
        /// "Feed" or "Issue": the cell layout.
        /// </summary>
        public string CellType { get; set; }
        public int CellHeight { get; set; }
        public float ImageAspect { get; set; }
        public bool CanSelectItems { get; set; }

        /// <summary>
        /// Called by a cell's own button with the cell and its position.
        /// </summary>
        public Action<object, int> OnClickListener { get; set; }

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public void SendItemSelected(int position)
        {
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(Items[position], position));
        }
    }
}
